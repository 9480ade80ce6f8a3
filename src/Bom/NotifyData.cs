/*
 * Describes one server notification: its id, a type, an asset id, a place value, and title and
 * message strings. The typed properties reuse those two strings, reading a rank from title and an
 * item amount or coin count from message, and return 0 when the text is not a plain whole number.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class NotifyData : ServerDataBase {

        /// <summary>
        /// notifyType is imported as a raw int and is not checked against these values.
        /// </summary>
        public const int TYPE_NONE					= 0;
		public const int TYPE_BOMBER_NEWS			= 1;
		public const int TYPE_ACHIEVEMENT			= 2;
		public const int TYPE_ONLINE_RESULT			= 3;
		public const int TYPE_POPUP					= 4;
		public const int TYPE_RANKING				= 5;
		public const int TYPE_LOGIN_BONUS			= 6;
		public const int TYPE_RANKIN				= 7;
        public const int TYPE_AD                    = 8;
        public const int TYPE_REVIEW                = 9;
        public const int TYPE_RANK                  = 10;
        public const int TYPE_UNLOCK                = 11;
        public const int TYPE_LOGIN_SLOT            = 12;

        /// <summary>
        /// The place values are single distinct bits, 1 through 64 and then 65536 and 131072, so
        /// several of them can be held in one int without overlap.
        /// </summary>
        public const int PLACE_HOME                         =     1;
        public const int PLACE_SINGLE_RESULT                =     2;
        public const int PLACE_ONLINE_RESULT                =     4;
        public const int PLACE_FRIEND_RESULT                =     8;
        public const int PLACE_SINGLE_BATTLE_SELECT         =    16;
        public const int PLACE_AFTER_MOVIE                  =    32;
        public const int PLACE_PRACTICE_RESULT              =    64;
        public const int PLACE_ONLINE_PREPARATION           = 65536;
        public const int PLACE_FRIEND_PREPARATION           = 131072;

        public int      notifyId;
		public int 		notifyType;
		public int 		assetId;
        public int      place;
        public string   title   = string.Empty;
        public string   message = string.Empty;

// 通知に順位が入る。
		public int Rank { 
			get { int result = 0; int.TryParse(this.title, out result); return result; }
		}
		
		public int ItemAssetId {
			get { return this.assetId; }
		}
		
		/// <summary>
		/// ItemAmount and LoginBonusCoin parse the same message string in the same way, so both
		/// always return the same value, and 0 when message is not a plain int.
		/// </summary>
		public int ItemAmount {
			get { int result = 0; int.TryParse(this.message, out result); return result; }
		}

		public int LoginBonusCoin {
			get { int result = 0; int.TryParse(this.message, out result); return result; }
		}

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportInt(dict, "notify_id",    ref this.notifyId);
            TryImportInt(dict, "notify_type",  ref this.notifyType);
            TryImportInt(dict, "asset_id",     ref this.assetId);
            TryImportInt(dict, "place",        ref this.place);
            TryImportString(dict, "title",     ref this.title);
            TryImportString(dict, "message",   ref this.message);
            
            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.notifyId       = 0;
            this.notifyType     = 0;
            this.assetId        = 0;
            this.place          = 0;
            this.title          = string.Empty;
            this.message        = string.Empty;
            base.ExecuteClear();
        }
	}
}
