/*
 * Looks up a shop item's sprite by asset id in a ScriptableObject table stored in the UI asset
 * bundle. GetAsset calls the shared FindItem helper with a per-type id cache, a deferred source
 * for the item array and the key selector. GetCacheData loads the table through LoadCache and
 * keeps it in a static field so later calls reuse it.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ショップアイテムの画像に関するデータ(課金アイテムの asset_id ごと)
    /// </summary>
    public class ShopItemAssetData : ScriptableObjectProcessor<ShopItemAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(ShopItemAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static ResourceManager.AssetCache<int, ItemData> cache = ResourceManager.CreateAssetCache<int, ItemData>();

        private static ShopItemAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class ItemData
        {
            public int assetId;
            public Sprite itemImage;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public ItemData[] itemList;

        /// <summary>
        /// IDから ItemData を取得する
        /// </summary>
        /// <param name="assetId">ID</param>
        /// <returns>ItemData</returns>
        public static ItemData GetAsset(int assetId)
        {
            // The list source is a lambda, so the table is not loaded until FindItem invokes it.
            return FindItem(cache, assetId, () => GetCacheData().itemList, item => item.assetId);
        }

        private static ShopItemAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
