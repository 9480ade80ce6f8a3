/*
 * Looks up battle situation entries, each with a rule name, a rule-name image and a stage
 * thumbnail, by situation id. The whole list is loaded once into dataCache, and FindItem resolves
 * each id through the per-id cache, reading the list only through the callback it is given.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// 条件情報
    /// </summary>
    public class BattleSituationAssetData : ScriptableObjectProcessor<BattleSituationAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(BattleSituationAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<int, SituationData> cache = ResourceManager.CreateAssetCache<int, SituationData>();

        /// <summary>
        /// Holds the loaded list asset after the first GetCacheData call; null before that.
        /// </summary>
        private static BattleSituationAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class SituationData
        {
            public int situationId;
            /// <summary>
            /// Initializer value for entries whose rule name is not set.
            /// </summary>
            public string ruleName = "ノーマル";

            public Sprite ruleNameImage;
            public Sprite stageThumbnail;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public SituationData[] situationList;

        /// <summary>
        /// シチュエーションIDから　SituationData を取得する
        /// </summary>
        /// <param name="situationId">シチュエーションID</param>
        /// <returns>SituationData</returns>
        public static SituationData GetAsset(int situationId)
        {
            // Matches on situationId, so this cache is keyed by int rather than by string like the
            // avatar catalogue.
            return FindItem(cache, situationId, () => GetCacheData().situationList, item => item.situationId);
        }

        /// <summary>
        /// データを読み込んで返す(一度読んだらキャッシュ)
        /// </summary>
        private static BattleSituationAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
