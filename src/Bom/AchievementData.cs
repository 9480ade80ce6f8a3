/*
 * Models achievement progress sent by the server. Each achievement carries its current value,
 * rank, target, reward set and a nested list of reward items, and two wrapper types carry either a
 * whole list or a single updated achievement. Every type fills its fields from a key-value
 * dictionary in ExecuteImportDictionary and restores defaults in ExecuteClear, handling its own
 * fields before passing the call on to ServerDataBase. Nested objects are built through
 * TryImportObjectList and TryImportObject, so an AchievementList import reaches AchievementData
 * and then AchievementItem in turn.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using UnityEngine.Events;

    [Serializable]
    public class AchievementData :
        ServerDataBase
    {
        public int                    achievementId;                    // 実績ID
        public int                    value;                            // 現在の値
        public int                    rank;                             // ランク
        public int                    requiredValue;                    // 目標値
        public int                    itemSetId;                        // プレゼントするアイテムのセットID
        public bool                   hasGift;                          // 受取可能なアイテムが存在しているかどうか
        public bool                   showPopup;                        // ランクアップのポップアップを表示可能かどうか
        public bool                   isCompleted;                      // 達成しているか ※ サーバー側では現在使用していない
        public string                 conditionText = string.Empty;     // 条件表記用の文章
        public List<AchievementItem>  itemList      = new List<AchievementItem>();

        /// <summary>
        /// The server keys are snake_case strings that differ from the field names, so a field can
        /// be renamed freely as long as its key string stays the same.
        /// </summary>
        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt    (dict , "achievement_id"   , ref achievementId);
            TryImportInt    (dict , "value"            , ref value);
            TryImportInt    (dict , "rank"             , ref rank);
            TryImportInt    (dict , "required_value"   , ref requiredValue);
            TryImportString (dict , "condition_text"   , ref conditionText);
            TryImportInt    (dict , "item_set_id"      , ref itemSetId);
            this.TryImportObjectList<AchievementItem>(dict, "item_list", ref itemList);
            TryImportBool   (dict , "has_gift"         , ref hasGift);
            TryImportBool   (dict , "show_popup"       , ref showPopup);
            TryImportBool   (dict , "is_completed"     , ref isCompleted);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            achievementId  = 0;
            value          = 0;
            rank           = 0;
            requiredValue  = 0;
            conditionText  = string.Empty;
            itemSetId      = 0;
            // Empties the existing list instead of replacing it, so any code holding a reference
            // to itemList sees it become empty.
            itemList.Clear();
            hasGift        = false;
            showPopup      = false;
            isCompleted    = false;

            base.ExecuteClear();
        }
    }

    [Serializable]
    public class AchievementItem :
        ServerDataBase
    {
        public int itemId;          // 対象となる item_cd
        public int detailId;        // 対象となる detail_id
        public int quantity;        // 数量

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            TryImportInt    (dict , "item_id"     , ref itemId);
            TryImportInt    (dict , "detail_id"   , ref detailId);
            TryImportInt    (dict , "quantity"    , ref quantity);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            itemId        = 0;
            detailId      = 0;
            quantity      = 0;

            base.ExecuteClear();
        }

        /// <summary>
        /// Casts the raw item_id to the GIFT.ItemID enum. C# allows the cast for any int, so an id
        /// with no matching member still comes through as an unnamed enum value.
        /// </summary>
        public BomType.GIFT.ItemID ItemID
        {
            get { return (BomType.GIFT.ItemID) itemId; }
        }
    }

    [Serializable]
    public class AchievementList :
        ServerDataBase
    {
        public List<AchievementData> list = new List<AchievementData>();

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            this.TryImportObjectList<AchievementData>(dict, "achievement_list", ref list);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            list.Clear();

            base.ExecuteClear();
        }
    }

    [Serializable]
    public class AchievementReceiveData :
        ServerDataBase
    {
        public AchievementData     achievementInfo;

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            // Reads the single updated achievement from achievement_info through the same
            // AchievementData import used for list entries.
            this.TryImportObject<AchievementData>(dict, "achievement_info", ref achievementInfo);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            // Clear sets the reference to null rather than clearing the object, so callers need a
            // null check after a clear or before a successful import.
            achievementInfo = null;

            base.ExecuteClear();
        }
    }
}
