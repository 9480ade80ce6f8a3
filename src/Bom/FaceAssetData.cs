/*
 * Provides face images by item id from one list asset loaded once into dataCache. GetAsset scans
 * the list itself instead of using FindItem and stores every result in the per-id cache.
 * GetMaxSize works out one past the highest built-in face id, ignoring ids from USERDATA_THRESHOLD
 * upward.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// 顔画像に関するデータ
    /// </summary>
	public partial class FaceAssetData : ScriptableObjectProcessor<FaceAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(FaceAssetData).Name;

        public static readonly int USERDATA_THRESHOLD = 100;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<int, ItemData> cache = ResourceManager.CreateAssetCache<int, ItemData>();

        private static FaceAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class ItemData
        {
            public int itemId;
            public Sprite itemImage;
        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public ItemData[] itemList;

        /// <summary>
        /// -1 means not yet computed; GetMaxSize fills it in from the list.
        /// </summary>
        private static int MaxSize = -1;

        public void Reset()
        {
            // Fills the list with 25 blank entries whose ids run from 1 to 25, with images left
            // unset.
            itemList = new ItemData[25];

            for (var i = 0; i < 25; i++)
            {
                itemList[i] = new ItemData();
                itemList[i].itemId = (1 + i);
            }
        }

        /// <summary>
        /// アイテムIDから　ItemData を取得する
        /// </summary>
        /// <param name="itemId">アイテムID</param>
        /// <returns>ItemData</returns>
        public static ItemData GetAsset(int itemId)
        {
            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(itemId))
            {
                return cache[itemId];
            }

            ItemData item = null;
            foreach (var items in GetCacheData().itemList)
            {
                // The scan has no break, so with duplicate ids the last matching entry wins; an id
                // not in the list gives null, and that null is stored in the cache too.
                if (items.itemId == itemId)
                {
                    item = items;
                }
            }

            // キャッシュの保存
            cache[itemId] = item;

            return item;
        }

        /// <summary>
        /// 組み込みの顔画像(アイテムID が USERDATA_THRESHOLD 未満)のアイテムIDの上限+1
        /// </summary>
        public static int GetMaxSize()
        {
            if (MaxSize < 0)
            {
                foreach (var items in GetCacheData().itemList)
                {
                    // Running maximum that does not depend on list order: for ids 3, 1 and 150, id
                    // 3 sets MaxSize to 4, id 1 fails the >= test, and 150 is skipped as user
                    // data, giving 4. If no id is below 100, MaxSize stays -1 and the scan repeats
                    // on every call.
                    if (items.itemId < USERDATA_THRESHOLD && items.itemId >= MaxSize)
                    {
                        MaxSize = items.itemId + 1;
                    }
                }
            }

            return MaxSize;
        }

        /// <summary>
        /// データを読み込んで返す(一度読んだらキャッシュ)
        /// </summary>
        private static FaceAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
