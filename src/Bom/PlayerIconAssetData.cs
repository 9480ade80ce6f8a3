/*
 * Looks up a player icon sprite by its numeric ID from a ScriptableObject asset found under the UI
 * asset bundle data path. GetAsset gives FindItem the per-ID cache, a delegate that loads the
 * asset's whole iconList, and iconId as the key. The asset is therefore loaded only when FindItem
 * invokes that delegate.
 */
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
            return FindItem(cache, iconId, () => GetCacheData().iconList, item => item.iconId);
        }

        private static PlayerIconAssetData GetCacheData()
        {
            // dataCache is passed by reference so LoadCache can store the loaded asset there and
            // reuse it on later calls.
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
