using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// スロットアイテムの画像に関するデータ
    /// </summary>
    public class SlotItemAssetData : ScriptableObjectProcessor<SlotItemAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(SlotItemAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<int, ItemData> cache = ResourceManager.CreateAssetCache<int, ItemData>();

        private static SlotItemAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class ItemData
        {
            public int itemId;
            public Sprite itemImage;
            public string itemName;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public ItemData[] itemList;

        /// <summary>
        /// IDから ItemData を取得する
        /// </summary>
        /// <param name="itemId">ID</param>
        /// <returns>ItemData</returns>
        public static ItemData GetAsset(int itemId)
        {
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(itemId))
            {
                return cache[itemId];
            }

            ItemData result = null;
            foreach (var item in GetCacheData().itemList)
            {
                if (item.itemId == itemId)
                {
                    result = item;
                }
            }

            // キャッシュの保存
            cache[itemId] = result;

            return result;
        }

        private static SlotItemAssetData GetCacheData()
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
