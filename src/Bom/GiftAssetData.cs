/*
 * Provides gift item data, an image plus name, unit, description and how-to-get text, looked up by
 * gift item id. The list asset is loaded once into dataCache, and each id resolves through
 * FindItem with the per-id cache.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// ギフト画像に関するデータ
    /// </summary>
    public class GiftAssetData : ScriptableObjectProcessor<GiftAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(GiftAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<BomType.GIFT.ItemID, ItemData> cache = ResourceManager.CreateAssetCache<BomType.GIFT.ItemID, ItemData>();

        /// <summary>
        /// Null until the first GetCacheData call loads the list.
        /// </summary>
        private static GiftAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class ItemData
        {
            /// <summary>
            /// Lookup key; GetAsset matches it against the requested BomType.GIFT.ItemID value.
            /// </summary>
            public BomType.GIFT.ItemID itemId;
            public Sprite itemImage;

            public string itemName;
            public string itemUnit;
            public string itemDesc;
            public string itemGet;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public ItemData[] itemList;

        /// <summary>
        /// アイテムIDから　ItemData を取得する
        /// </summary>
        /// <param name="itemId">アイテムID</param>
        /// <returns>ItemData</returns>
        public static ItemData GetAsset(BomType.GIFT.ItemID itemId)
        {
            // The list is passed as a callback rather than read here, so the asset is loaded only
            // when FindItem invokes it.
            return FindItem(cache, itemId, () => GetCacheData().itemList, item => item.itemId);
        }

        /// <summary>
        /// データを読み込んで返す(一度読んだらキャッシュ)
        /// </summary>
        private static GiftAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
