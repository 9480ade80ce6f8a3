/*
 * Carries per-mode settings for online and friend battles. Each mode is a nested object with its
 * own enabled int, read from the enabled key under online_battle or friend_battle.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class PlayModeData : ServerDataBase {

		[System.Serializable]
		public class OnlineBattle : ServerDataBase {
			/// <summary>
			/// enabled starts at 1 and ExecuteClear puts it back to 1, not 0, so a cleared mode
			/// object still holds its default. FriendBattle follows the same rule.
			/// </summary>
			public int enabled = 1;

	        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
	        {
	            TryImportInt(dict, "enabled",   ref this.enabled);

	            base.ExecuteImportDictionary(dict);
	        }

	        protected override void ExecuteClear()
	        {
	            this.enabled = 1;

	            base.ExecuteClear();
	        }
		}

		[System.Serializable]
		public class FriendBattle : ServerDataBase {
			public int enabled = 1;

	        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
	        {
	            TryImportInt(dict, "enabled",   ref this.enabled);

	            base.ExecuteImportDictionary(dict);
	        }

	        protected override void ExecuteClear()
	        {
	            this.enabled = 1;

	            base.ExecuteClear();
	        }
		}

		public OnlineBattle onlineBattle;
		public FriendBattle friendBattle;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportObject<OnlineBattle>(dict, "online_battle", ref this.onlineBattle);
            TryImportObject<FriendBattle>(dict, "friend_battle", ref this.friendBattle);

            base.ExecuteImportDictionary(dict);
        }

        /// <summary>
        /// The outer clear drops both nested objects to null instead of resetting them. The default
        /// of 1 only exists while an object is present, so readers must null-check both.
        /// </summary>
        protected override void ExecuteClear()
        {
            this.onlineBattle = null;
            this.friendBattle = null;
            base.ExecuteClear();
        }
	}
}
