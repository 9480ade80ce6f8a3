/*
 * Holds the opponents of a friend battle as OnlineBattleUser objects built from the
 * "friend_battle_users" entries. Clear empties that same list in place.
 */
using System.Collections.Generic;
using System;

namespace Bom
{
		/// <summary>
		/// Friend battle judge.
		/// </summary>
		[System.Serializable]
		public class FriendBattleEvidence : ServerDataBase
		{
				/// <summary>
				///対戦相手.
				/// </summary>
				public List<OnlineBattleUser> friendBattleUsers = new List<OnlineBattleUser>();

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportObjectList<OnlineBattleUser>(dict, "friend_battle_users", ref friendBattleUsers);
						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						friendBattleUsers.Clear ();
						base.ExecuteClear ();
				}
		}
}
