/*
 * Loads medal gimmick data, a list of medal names with their prefabs, as one asset per medal group
 * from the UI asset bundle. Each loaded group is kept in a static cache keyed by the group string.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// メダルギミックに関するデータ
    /// </summary>
    public class MedalAssetData : ScriptableObjectProcessor<MedalAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(MedalAssetData).Name + ".{0}";

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<string, MedalAssetData> cache = ResourceManager.CreateAssetCache<string, MedalAssetData>();

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class MedalInfo
        {
            public string medalName;
            public GameObject medalPrefab;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public MedalInfo[] medalList;



        /// <summary>
        /// medalGroupIDから　MedalAssetData を取得する
        /// </summary>
        /// <param name="medalGroup">medalGroupID</param>
        /// <returns>MedalAssetData</returns>
        public static MedalAssetData GetAsset(string medalGroup)
        {
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(medalGroup))
            {
                // A group that is already loaded is returned without touching the resource
                // manager.
                return cache[medalGroup];
            }

            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager resourceManager = gameEngine.GetResourceManager();

            // For example, group "A" becomes "MedalAssetData.A" before the UI bundle path is
            // built.
            string fileName = string.Format(FILENAME_FORMAT, medalGroup);
            string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(fileName);

            // Whatever Load returns is stored under the group as it is and returned, so later
            // calls for that group are served from the cache.
            MedalAssetData result = Load(filePath, resourceManager);

            // キャッシュの保存
            cache[medalGroup] = result;

            return result;
        }

    }

}
