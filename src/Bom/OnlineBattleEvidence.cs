/*
 * Bundles one online battle's result object with the list of users in it. The users are imported
 * before the result, and the base data last.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class OnlineBattleEvidence : ServerDataBase {
		public OnlineBattleResult onlineBattleResult;
		public List<OnlineBattleUser> onlineBattleUsers = new List<OnlineBattleUser>();

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportObjectList<OnlineBattleUser>(dict, "online_battle_users", ref this.onlineBattleUsers);
            TryImportObject<OnlineBattleResult>(dict, "online_battle_result",  ref this.onlineBattleResult);
            base.ExecuteImportDictionary(dict);
        }
        /// <summary>
        /// The result is set back to null while the users list is emptied in place, so readers must
        /// null-check onlineBattleResult.
        /// </summary>
        protected override void ExecuteClear()
        {
            this.onlineBattleUsers.Clear();
            this.onlineBattleResult = null;
            base.ExecuteClear();
        }
	}
}
