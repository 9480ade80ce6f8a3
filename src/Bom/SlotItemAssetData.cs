/*
 * Resolves a slot item id to its sprite and name from a ScriptableObject table in the UI asset
 * bundle. The lookup runs through FindItem with a per-type cache and a deferred source for
 * itemList. GetCacheData loads the table through LoadCache into a static field that later lookups
 * reuse.
 */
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
            // The list source is a lambda, so the table is not loaded until FindItem calls it.
            return FindItem(cache, itemId, () => GetCacheData().itemList, item => item.itemId);
        }

        private static SlotItemAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
