/*
 * Maps a stage situation id to its rule name and icon from a ScriptableObject table in the UI
 * asset bundle. GetAsset hands FindItem a per-type cache, a lambda that yields situationList only
 * when invoked, and the id selector. GetCacheData loads the table through LoadCache and keeps it
 * in a static field for later calls.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ステージのルール(シチュエーション)に関するデータ
    /// </summary>
    public class StageSituationAssetData : ScriptableObjectProcessor<StageSituationAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(StageSituationAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<int, SituationData> cache = ResourceManager.CreateAssetCache<int, SituationData>();

        /// <summary>
        /// LoadCache fills this through the ref in GetCacheData, and every later lookup reuses it.
        /// </summary>
        private static StageSituationAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class SituationData
        {
            public int situationId;
            public string ruleName;
            public Sprite ruleIcon;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public SituationData[] situationList;

        /// <summary>
        /// IDから SituationData を取得する
        /// </summary>
        /// <param name="situationId">ID</param>
        /// <returns>SituationData</returns>
        public static SituationData GetAsset(int situationId)
        {
            return FindItem(cache, situationId, () => GetCacheData().situationList, item => item.situationId);
        }

        private static StageSituationAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
