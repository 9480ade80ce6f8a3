/*
 * Represents one avatar as the server reports it, covering catalogue facts such as skills, stat
 * limits and rental prices, and the player's own state such as level, discovery and rental expiry.
 * AvatarData fills every field from the server dictionary and restores the field initializers on
 * clear. Its helpers derive display values from those fields: the remaining rental time string,
 * the catalogue and image assets to show, and skill effects looked up by skill type. Rental state
 * depends on GameTime.Now, so the same object can move from rented to expired without any new
 * import. AvatarItemData pairs two AvatarData snapshots with a state code.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using LORBERIA;

    [Serializable]
    public class AvatarData :
        ServerDataBase
    {
        /// <summary>
        /// Asset code used for both the catalogue and the image lookups whenever the avatar is not
        /// discovered and the caller does not ask to ignore that.
        /// </summary>
        public const string UNDISCOVERED_AVATAR_ASSET_CODE = "hathena";
        public const int BOM_GROUP_COM = 2;

        public int            avatarId;             // アバターID
        public string         name                 = string.Empty;                                 // アバター名
        public string         description          = string.Empty;                                 // アバター説明文
        public int            assetId;              // アセット cd
        public int            bomGroup;             // ボムグループ   ※ 0：ボンバー 1：派生ボンバー 2：コラボ
        public int            prob;                 // ガチャ確率     ※サーバー返却値は付加された素材ごと確率から計算された値
        public int            defaultLevel        = 1;            // デフォルトレベル
        public int            defaultLevelCap;                    // 初期レベル解放値
        public int            maxLevel            = 1;            // 最大レベル
        public int            maxCnt;               // 排出最大値
        public string         skillDescription    = string.Empty; // スキル説明文
        public int            skill1;               // スキルタイプ
        public int            skill2;               // スキルタイプ
        public int            skill3;               // スキルタイプ
        public int            skill4;               // スキルタイプ
        public int            skill5;               // スキルタイプ
        public bool           isDiscovered;         // 発見フラグ
        public int            level               = 1;            // 現在レベル
        public int            levelCap;             // 現在レベル解放値
        public int            bp;                   // BP
        public DateTime       expire              = BomWebApi.FromUnixTime(0);                    // 有効期限Epoch時刻  ※レンタルアバターのみ、それ以外は「0」固定
        public int            selected;             // 使用中フラグ
        public int            isNew;                // N表記フラグ
        public int            avatarCnt;            // バトル中、場に出ている同一avatar最大数
        public int            rentCount;            // スロットから排出されたaddlNum
        public int            startBp;              // 今のランクのbpが含まれる範囲のbp
        public int            nextBp;               // 次のランクのbp
        public int            rentPriceCoin;        // レンタル価格
        public int            rentSecCoin;          // レンタル秒数
        public int            rentPriceDiamond;     // レンタル価格
        public int            rentSecDiamond;       // レンタル秒数
        public int            defaultFire;          // 初期炎力
        public int            defaultBomb;          // 初期ボム数
        public int            defaultSpeed;         // 初期移動速度
        public int            maxFire;              // 炎力上限
        public int            maxBomb;              // ボム数上限
        public int            maxSpeed;             // 移動速度上限
        public float          skill1Effect;         // スキル1効力
        public float          skill2Effect;         // スキル2効力
        public float          skill3Effect;         // スキル3効力
        public float          skill4Effect;         // スキル4効力
        public float          skill5Effect;         // スキル5効力
        public string         avatarCode            = "0010";

        /// <summary>
        /// Each key maps to the field with the matching snake_case name. expire goes through
        /// TryImportDateTime and the five skill effects go through TryImportFloat; every other
        /// field is read as an int, bool or string.
        /// </summary>
        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt		(dict , "avatar_id"            , ref avatarId);
            TryImportInt		(dict , "asset_id"             , ref assetId);
            TryImportString	    (dict , "name"                 , ref name);
            TryImportString	    (dict , "description"          , ref description);
            TryImportInt		(dict , "bom_group"            , ref bomGroup);
            TryImportInt		(dict , "prob"                 , ref prob);
            TryImportInt		(dict , "default_level"        , ref defaultLevel);
            TryImportInt		(dict , "default_level_cap"    , ref defaultLevelCap);
            TryImportInt		(dict , "max_level"            , ref maxLevel);
            TryImportInt		(dict , "max_cnt"              , ref maxCnt);
            TryImportString	    (dict , "skill_description"    , ref skillDescription);
            TryImportInt		(dict , "skill1"               , ref skill1);
            TryImportInt		(dict , "skill2"               , ref skill2);
            TryImportInt		(dict , "skill3"               , ref skill3);
            TryImportInt		(dict , "skill4"               , ref skill4);
            TryImportInt		(dict , "skill5"               , ref skill5);
            TryImportBool	    (dict , "is_discovered"        , ref isDiscovered);
            TryImportInt		(dict , "level"                , ref level);
            TryImportInt		(dict , "level_cap"            , ref levelCap);
            TryImportInt		(dict , "bp"                   , ref bp);
            TryImportDateTime    (dict , "expire"               , ref expire);
            TryImportInt		(dict , "selected"             , ref selected);
            TryImportInt		(dict , "is_new"               , ref isNew);
            TryImportInt		(dict , "avatar_cnt"           , ref avatarCnt);
            TryImportInt		(dict , "rent_count"           , ref rentCount);
            TryImportInt		(dict , "start_bp"             , ref startBp);
            TryImportInt		(dict , "next_bp"              , ref nextBp);
            TryImportInt		(dict , "rent_price_coin"      , ref rentPriceCoin);
            TryImportInt		(dict , "rent_sec_coin"        , ref rentSecCoin);
            TryImportInt		(dict , "rent_price_diamond"   , ref rentPriceDiamond);
            TryImportInt		(dict , "rent_sec_diamond"     , ref rentSecDiamond);
            TryImportInt		(dict , "default_fire"         , ref defaultFire);
            TryImportInt		(dict , "default_bomb"         , ref defaultBomb);
            TryImportInt		(dict , "default_speed"        , ref defaultSpeed);
            TryImportInt		(dict , "max_fire"             , ref maxFire);
            TryImportInt		(dict , "max_bomb"             , ref maxBomb);
            TryImportInt		(dict , "max_speed"            , ref maxSpeed);
            TryImportFloat   (dict , "skill1_effect"        , ref skill1Effect);
            TryImportFloat   (dict , "skill2_effect"        , ref skill2Effect);
            TryImportFloat   (dict , "skill3_effect"        , ref skill3Effect);
            TryImportFloat   (dict , "skill4_effect"        , ref skill4Effect);
            TryImportFloat   (dict , "skill5_effect"        , ref skill5Effect);
            TryImportString  (dict , "avatar_code"          ,ref avatarCode);

            base.ExecuteImportDictionary (dict);
        }

        /// <summary>
        /// Every field goes back to its initializer value, so a cleared avatar matches a newly
        /// constructed one in these fields: level, defaultLevel and maxLevel return to 1,
        /// avatarCode returns to its default string and expire returns to FromUnixTime(0).
        /// </summary>
        protected override void ExecuteClear()
        {
            avatarId              = 0;
            assetId               = 0;
            name                  = string.Empty;
            description           = string.Empty;
            bomGroup              = 0;
            prob                  = 0;
            defaultLevel          = 1;
            defaultLevelCap       = 0;
            maxLevel              = 1;
            maxCnt                = 0;
            skillDescription      = string.Empty;
            skill1                = 0;
            skill2                = 0;
            skill3                = 0;
            skill4                = 0;
            skill5                = 0;
            isDiscovered          = false;
            level                 = 1;
            levelCap              = 0;
            bp                    = 0;
            expire                = BomWebApi.FromUnixTime(0);
            selected              = 0;
            isNew                 = 0;
            avatarCnt             = 0;
            rentCount             = 0;
            startBp               = 0;
            nextBp                = 0;
            rentPriceCoin         = 0;
            rentSecCoin           = 0;
            rentPriceDiamond      = 0;
            rentSecDiamond        = 0;
            defaultFire           = 0;
            defaultBomb           = 0;
            defaultSpeed          = 0;
            maxFire               = 0;
            maxBomb               = 0;
            maxSpeed              = 0;
            skill1Effect          = 0;
            skill2Effect          = 0;
            skill3Effect          = 0;
            skill4Effect          = 0;
            skill5Effect          = 0;
            avatarCode             = "0010";

            base.ExecuteClear();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The fields declared here are value types, DateTime
        /// or immutable strings, so editing them on the copy leaves the original untouched;
        /// base-class fields are copied the same shallow way.
        /// </summary>
        public AvatarData Clone()
        {
            return (AvatarData) this.MemberwiseClone ();
        }

        /// <summary>
        /// Converts rentSecCoin through GetUtility.GetDaysFromSeconds on every read; nothing is
        /// cached.
        /// </summary>
        public int rentDaysCoin
        {
            get
            {
                return GetUtility.GetDaysFromSeconds (rentSecCoin);
            }
        }

        /// <summary>
        /// Applies the same conversion to rentSecDiamond.
        /// </summary>
        public int rentDaysDiamond
        {
            get
            {
                return GetUtility.GetDaysFromSeconds (rentSecDiamond);
            }
        }

        // 永久排出アバターなら true
        public bool IsParmanent()
        {
            // Only avatarId 1 counts as permanent; this check ignores expire entirely.
            return avatarId == 1;
        }

        // 期限切れレンタルアバターなら true
        public bool IsExpired()
        {
            // Permanent avatars are never expired. For any other avatar, expiry is reached once
            // GameTime.Now is strictly past expire, so at the exact expiry instant the avatar
            // still counts as active.
            return (IsParmanent() == false && expire < GameTime.Now);
        }

        // レンタルの残り秒数を返す
        public TimeSpan GetRentalRemainTime()
        {
            // The result turns negative once expire has passed, and it is computed for permanent
            // avatars too. For that reason GetRentalRemainTimeString checks IsParmanent and
            // IsExpired before using it.
            return expire - GameTime.Now;
        }

        // 表示に適したレンタル残り時間文字列を返す
        public string GetRentalRemainTimeString( bool withColorTag = false )
        {
            string lang = null;
            string colorLang = null;

            // Branches are checked in order: permanent first, then expired, then the largest
            // nonzero unit of the remaining time.
            if( IsParmanent() ) {
                lang      = UIController.GetLang("lang:permanent");
                colorLang = UIController.GetLang("lang:timeColor.parmanent");
            } else if( IsExpired() ) {
                lang      = UIController.GetLang("lang:expired");
                colorLang = UIController.GetLang("lang:timeColor.expired");
            } else {
                // TimeSpan.Days, Hours and Minutes are components, not totals, so only the largest
                // nonzero one is shown; 26 hours shows as 1 day, not 26 hours.
                var t = GetRentalRemainTime();
                // Example: 1 day 3 hours left uses the day format with 1. 5 minutes 20 seconds
                // left uses the minute format with 5 and 20, and 45 seconds uses the second format
                // with 45. A span of exactly zero, reached at the expiry instant, uses the second
                // format with 0.
                if( t.Days > 0 ) {
                    lang      = string.Format( UIController.GetLang("lang:shortDateString.d"), t.Days );
                    colorLang = UIController.GetLang("lang:timeColor.d");
                } else if( t.Hours > 0 ) {
                    lang      = string.Format( UIController.GetLang("lang:shortDateString.h"), t.Hours );
                    colorLang = UIController.GetLang("lang:timeColor.h");
                } else if( t.Minutes > 0 ) {
                    lang      = string.Format( UIController.GetLang("lang:shortDateString.ms"), t.Minutes, t.Seconds );
                    colorLang = UIController.GetLang("lang:timeColor.ms");
                } else {
                    lang      = string.Format( UIController.GetLang("lang:shortDateString.s"), t.Seconds );
                    colorLang = UIController.GetLang("lang:timeColor.s");
                }
            }

            // Wraps the text in a Unity rich-text color tag only when the caller asked for one and
            // a non-empty color string was found; otherwise the plain text is returned.
            if( withColorTag && string.IsNullOrEmpty(colorLang) == false ) {
                lang = "<color=" + colorLang + ">" + lang + "</color>";
            }
            return lang;
        }

        // アバターのカタログ用アセットデータを返す
        public AvatarCatalogueAssetData.ItemData GetAvatarCatalogueAssetData(bool isIgnoreDiscovered = false)
        {
            // A discovered avatar, or any avatar when the caller ignores discovery, looks up its
            // own assetId, and a null result falls back to asset 0. Otherwise the lookup uses
            // UNDISCOVERED_AVATAR_ASSET_CODE.
            if(isIgnoreDiscovered || isDiscovered) {
                var cat = AvatarCatalogueAssetData.GetAsset((int)assetId);
                if(cat != null) {
                    return cat;
                } else {
                    return AvatarCatalogueAssetData.GetAsset(0);
                }
            } else {
                return AvatarCatalogueAssetData.GetAsset(UNDISCOVERED_AVATAR_ASSET_CODE);
            }
        }

        // アバターの画像アセットデータを返す
        public AvatarAssetData GetAvatarAssetData(bool isIgnoreDiscovered = false)
        {
            // Uses the same discovery rule as the catalogue lookup but has no fallback: a null
            // from AvatarAssetData.GetAsset is returned as is.
            if(isIgnoreDiscovered || isDiscovered) {
                return AvatarAssetData.GetAsset(assetId);
            } else {
                return AvatarAssetData.GetAsset(UNDISCOVERED_AVATAR_ASSET_CODE);
            }
        }

        // スキルのタイプを指定して、スキルの効力を返す
        public float GetSkillValue( BomType.SKIL_TYPE skillType )
        {
            // Checks the five slots in order and returns the effect of the first slot whose type
            // matches. If skill2 and skill4 both held the requested type, skill2Effect would be
            // returned. When nothing matches, the result is 0.
            if(skill1 == (int)skillType) {
                return skill1Effect;
            } else if(skill2 == (int)skillType) {
                return skill2Effect;
            } else if(skill3 == (int)skillType) {
                return skill3Effect;
            } else if(skill4 == (int)skillType) {
                return skill4Effect;
            } else if(skill5 == (int)skillType) {
                return skill5Effect;
            }
            return 0;
        }

        // コインボーナスを返す
        public float bonusCoin
        {
            // Each of the four bonus properties reads one skill type through GetSkillValue, so it
            // is 0 for an avatar that lacks that skill.
            get
            {
                return GetSkillValue(BomType.SKIL_TYPE.COIN_UP);
            }
        }

        // ボーナスポイントボーナスを返す
        public float bonusBp
        {
            get
            {
                return GetSkillValue(BomType.SKIL_TYPE.RANKING_UP);
            }
        }

        // バリア延長ボーナスを返す
        public float bonusBarrierTime
        {
            get
            {
                return GetSkillValue(BomType.SKIL_TYPE.BARRIER_TIME_UP);
            }
        }

        // 気絶軽減ボーナスを返す
        public float bonusSickTime
        {
            get
            {
                return GetSkillValue(BomType.SKIL_TYPE.SKUL_TIME_DOWN);
            }
        }

        /// <summary>
        /// Both hooks are left empty; all field handling for this type happens in
        /// ExecuteImportDictionary and ExecuteClear.
        /// </summary>
        protected override void OnImportDictionary ()
        {
        }

	    protected override void OnClear ()
	    {
	    }
    }

    [Serializable]
    public class AvatarItemData :
        ServerDataBase
    {
        public int               avatarState;
        public AvatarData        avatarBefore;           // アバター取得前アバター
        public AvatarData        avatarAfter;            // アバター取得後アバター

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt  (dict , "avatar_state"           , ref avatarState);
            // The before and after snapshots are separate AvatarData objects, each imported
            // through the full AvatarData key set.
            this.TryImportObject<AvatarData>(dict, "avatar_before", ref avatarBefore);
            this.TryImportObject<AvatarData>(dict, "avatar_after" , ref avatarAfter);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            avatarState           = 0;
            // Clear drops both snapshots to null instead of clearing them, so readers need a null
            // check.
            avatarBefore          = null;
            avatarAfter           = null;

            base.ExecuteClear();
        }
    }

}
