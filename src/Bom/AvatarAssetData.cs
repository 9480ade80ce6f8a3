/*
 * Supplies the per-avatar sprite set for cut-in, battle icon, result, rank and level-up screens,
 * one asset per avatar code loaded from the UI asset bundle. The GetAsset overloads turn a player
 * type into a code, may swap the NORMAL code for the DOT code while an "AprilFool" event switch is
 * active, then return the static cache entry or load the file and cache it. avatarImage,
 * largeAvatarImage and avatarBombImage are not stored here: each read looks up
 * AvatarCatalogueAssetData by catalogueAvatarCode and falls back to the "0000" catalogue entry.
 */
using System;
using UnityEngine;
using LORBERIA;
using static LORBERIA.ResourceManager;

namespace Bom
{
    /// <summary>
    /// アバタ画像に関するデータ
    /// </summary>
    public class AvatarAssetData : ScriptableObjectProcessor<AvatarAssetData>
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public static readonly string FILENAME_FORMAT = typeof(AvatarAssetData).Name + ".{0}";

        /// <summary>
        /// キャッシュ
        /// </summary>
        private static AssetCache<string, AvatarAssetData> cache = ResourceManager.CreateAssetCache<string, AvatarAssetData>();

        [Tooltip("キャラ登場時のカットインに使用する大きいアバタ画像をセットしてください。")]
        public Sprite cutInAvatarImage;

        [Tooltip("バトル画面中に上部に表示するアバタのアイコン画像をセットしてください。")]
        public Sprite smallAvatarImage;

        [Tooltip("かったときの画像をセットしてください。")]
        public Sprite avatarWinImage;

        [Tooltip("まけたときの画像をセットしてください。")]
        public Sprite avatarLoseImage;

        [Tooltip("昇格したときの画像をセットしてください。")]
        public Sprite avatarRankUp1Image;

        [Tooltip("降格したときの画像をセットしてください。")]
        public Sprite avatarRankDown1Image;

        [Tooltip("すごく昇格したときの画像をセットしてください。")]
        public Sprite avatarRankUp2Image;

        [Tooltip("すごく降格したときの画像をセットしてください。")]
        public Sprite avatarRankDown2Image;

        [Tooltip("レベルアップしたときの画像をセットしてください。")]
        public Sprite avatarLevelUpImage;

        /// <summary>
        /// When this is left empty, GetAsset writes the code it loaded with into it, after any
        /// event swap, so the catalogue lookups below use the same code as the file name.
        /// </summary>
        [Tooltip("カタログ上のアバタコードを設定してください。空欄にしておくとロード時に自動で入ります。")]
        public string catalogueAvatarCode;

        /// <summary>
        /// Each read repeats the catalogue lookup and returns null only when neither
        /// catalogueAvatarCode nor the "0000" fallback finds an entry; largeAvatarImage and
        /// avatarBombImage below work the same way.
        /// </summary>
        public Sprite avatarImage
        {
            get
            {
                AvatarCatalogueAssetData.ItemData item = GetCatalogueItemData(catalogueAvatarCode);
                if (item != null)
                {
                    return item.avatarImage;
                }
                return null;
            }
        }

        public Sprite largeAvatarImage
        {
            get
            {
                AvatarCatalogueAssetData.ItemData item = GetCatalogueItemData(catalogueAvatarCode);
                if (item != null)
                {
                    return item.largeAvatarImage;
                }
                return null;
            }
        }

        public Sprite avatarBombImage
        {
            get
            {
                AvatarCatalogueAssetData.ItemData item = GetCatalogueItemData(catalogueAvatarCode);
                if (item != null)
                {
                    return item.avatarBombImage;
                }
                return null;
            }
        }

        /// <summary>
        /// カタログデータを返す
        /// </summary>
        /// <param name="avatarCode">アバター番号</param>
        /// <returns>カタログデータ</returns>
        public AvatarCatalogueAssetData.ItemData GetCatalogueItemData(string avatarCode)
        {
            // A code not found in the catalogue yields null here, which triggers the "0000"
            // default below.
            AvatarCatalogueAssetData.ItemData item = AvatarCatalogueAssetData.GetAsset(avatarCode);

            // エラーの場合はデフォルトを返す
            if (item == null)
            {
                item = AvatarCatalogueAssetData.GetAsset("0000");
            }

            return item;
        }

        /// <summary>
        /// プレイヤータイプから AvatarAssetData を取得する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
		public static AvatarAssetData GetAsset(BomType.PLAYER_TYPE type)
        {
            // The enum and numeric overloads only map the player type to a character id through
            // GetUtility and defer to the string overload, so they share its event swap and cache.
            return GetAsset(GetUtility.GetCharacterId(type));
        }

        /// <summary>
        /// プレイヤータイプ(数値)から AvatarAssetData を取得する
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
		public static AvatarAssetData GetAsset(int typeId)
        {
            return GetAsset(GetUtility.GetCharacterId(typeId));
        }

        /// <summary>
        /// アバタコードから AvatarAssetData を取得する
        /// </summary>
        /// <param name="code">アバタコード</param>
        /// <returns>取得した AvatarAssetData</returns>
        public static AvatarAssetData GetAsset(string code)
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // Only the NORMAL character code is redirected: if any entry in the shared
            // EventSwitchList has value1 "AprilFool", the DOT code is used instead, and the loop
            // stops at the first match.
            if (code == GetUtility.GetCharacterId(BomType.PLAYER_TYPE.NORMAL))
            {
                foreach (CampaignData data in commonWork.EventSwitchList)
                {
                    string value1 = data.value1;
                    if ("AprilFool".Equals(value1))
                    {
                        code = GetUtility.GetCharacterId(BomType.PLAYER_TYPE.DOT);
                        break;
                    }
                }
            }

            // キャッシュがあればそちらを返して終了
            if (cache.ContainsKey(code))
            {
                // The swap happens before this check, so while the event is on the cache key is
                // the DOT code and no entry is stored under the NORMAL code.
                return cache[code];
            }

            BomGameEngine gameEngine = BomGameEngine.GetInstance();
            ResourceManager resourceManager = gameEngine.GetResourceManager();

            // For example, code "0005" becomes the file name "AvatarAssetData.0005", which is then
            // resolved to a path in the UI asset bundle.
            string fileName = string.Format(FILENAME_FORMAT, code);
            string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(fileName);

            AvatarAssetData asset = Load(filePath, resourceManager);

            // カタログ上のアバタコードが空欄の場合は自動で設定する
            if (string.IsNullOrEmpty(asset.catalogueAvatarCode))
            {
                // This edits the loaded instance itself, the same object stored in the cache and
                // returned to every later caller.
                asset.catalogueAvatarCode = code;
            }

            // キャッシュの保存
            cache[code] = asset;

            return asset;
        }

    }

}
