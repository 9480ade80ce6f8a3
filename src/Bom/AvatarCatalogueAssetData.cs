/*
 * Holds the single avatar catalogue: a list of entries pairing an avatar code with
 * selection-button, home and bomb sprites. The catalogue asset is loaded once into dataCache
 * through LoadCache. Each code lookup goes through FindItem, which is given the per-code cache, a
 * callback that supplies itemList, and a selector that reads avatarCode.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// アバタカタログに関するデータ
    /// </summary>
    public partial class AvatarCatalogueAssetData : ScriptableObjectProcessor<AvatarCatalogueAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(AvatarCatalogueAssetData).Name;

        /// <summary>
        /// キャッシュ
        /// </summary>
		private static AssetCache<string, ItemData> cache = ResourceManager.CreateAssetCache<string, ItemData>();

        /// <summary>
        /// Null until GetCacheData first loads the catalogue; LoadCache receives it by ref so it
        /// can keep the loaded instance here.
        /// </summary>
        private static AvatarCatalogueAssetData dataCache = null;

        /// <summary>
        /// 格納データの構造
        /// </summary>
        [System.Serializable]
        public class ItemData
        {
            [Tooltip("キャラクター選択画面などで使用する、アバタ選択ボタン用のアバタ画像をセットしてください。")]
            public Sprite avatarImage;

            [Tooltip("ホームに使用する大きいアバタ画像をセットしてください。")]
            public Sprite largeAvatarImage;

            [Tooltip("キャラクター選択画面などで使用する、アバタ説明ウインドウ用のアバタのボム画像をセットしてください。")]
            public Sprite avatarBombImage;

            /// <summary>
            /// GetAsset compares requested codes against this string; entries left at the
            /// initializer all carry "0000", the code AvatarAssetData falls back to.
            /// </summary>
            [Tooltip("0000 から始まる、アバタ番号を設定してください。")]
            public string avatarCode = "0000";

        }

        /// <summary>
        /// 格納データ
        /// </summary>
        public ItemData[] itemList;

        /// <summary>
        /// プレイヤータイプから AvatarCatalogueAssetData を取得する
        /// </summary>
        /// <param name="type">プレイヤータイプ</param>
        /// <returns>取得した AvatarCatalogueAssetData</returns>
		public static ItemData GetAsset(BomType.PLAYER_TYPE type)
		{
            // Converts the player type to a character id string and uses the string lookup.
            return GetAsset(GetUtility.GetCharacterId(type));
		}

        /// <summary>
        /// プレイヤータイプ(数値)から AvatarCatalogueAssetData を取得する
        /// </summary>
        /// <param name="typeId">プレイヤータイプ</param>
        /// <returns>取得した AvatarCatalogueAssetData</returns>
        public static ItemData GetAsset(int typeId)
        {
            return GetAsset(GetUtility.GetCharacterId(typeId));
        }

        /// <summary>
        /// アバタコードから AvatarCatalogueAssetData を取得する
        /// </summary>
        /// <param name="code">アバタコード</param>
        /// <returns>取得した AvatarCatalogueAssetData</returns>
        public static ItemData GetAsset(string code)
        {
            // The list is passed as a callback rather than read here, so GetCacheData, and with it
            // any asset load, runs only when FindItem invokes it.
            return FindItem(cache, code, () => GetCacheData().itemList, item => item.avatarCode);
        }

        /// <summary>
        /// データを読み込んで返す(一度読んだらキャッシュ)
        /// </summary>
        private static AvatarCatalogueAssetData GetCacheData()
        {
            return LoadCache(ref dataCache, BomType.ASSET_BUNDLES.UI.GetDataPath(FILENAME_FORMAT), BomGameEngine.GetInstance());
        }

    }

}
