using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// プレイヤーアイコン画像に関するデータ
    /// </summary>
    public class PlayerIconAssetData : ScriptableObjectProcessor<PlayerIconAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(PlayerIconAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<int, IconData> cache = ResourceManager.CreateAssetCache<int, IconData>();

        private static PlayerIconAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class IconData
        {
            public int iconId;
            public Sprite iconImage;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public IconData[] iconList;

        /// <summary>
        /// IDから IconData を取得する
        /// </summary>
        /// <param name="iconId">ID</param>
        /// <returns>IconData</returns>
        public static IconData GetAsset(int iconId)
        {
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(iconId))
            {
                return cache[iconId];
            }

            IconData result = null;
            foreach (var item in GetCacheData().iconList)
            {
                if (item.iconId == iconId)
                {
                    result = item;
                }
            }

            // キャッシュの保存
            cache[iconId] = result;

            return result;
        }

        private static PlayerIconAssetData GetCacheData()
        {
            if (dataCache == null)
            {
                BomGameEngine gameEngine = BomGameEngine.GetInstance();
                ResourceManager resourceManager = gameEngine.GetResourceManager();

                string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT);

                dataCache = Load(filePath, resourceManager);
            }

            return dataCache;
        }

    }

}
