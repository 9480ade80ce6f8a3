using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Bomber news user data.
		///  +-------------+-------------+------+-----+---------+----------------+
		///| Field      | Type    | Null | Key | Default | Extra          |
		///+-------------+---------+------+-----+---------+----------------+
		///| news_id | int(11) |         |     |               |     |
		///| kind    | int(11) |         |     |               |     |
		///| player_id  | varchar(16)  | NO   |     | 0       |                |
		///| name        | varchar(8)  | YES  |     | NULL    |                |
		///| user_rank | int(11) | NO   |     | 0       |                |
        ///| user_rank_type | int(11) | NO   |     | 0       |                |
        ///| user_rank_var | int(11) | NO   |     | 0       |                |
		///| avatar_id | int(11) | NO   |     | 0       |                |
		///| avatar_asset_id  | int(8)  | NO   |     | 0       |                |
		///| caption | varchar(16) |         |     |               |     |
		///+-------------+-------------+------+-----+---------+----------------+
		/// create_at & update_at are in ServerDataBase
		/// id is start from 1
		/// </summary>
		[System.Serializable]
		public class BomberNewsUserData : ServerDataBase
		{
				//	csv				//----------------------	

				public string playerId = string.Empty;
				public string name = string.Empty;
				public int userRank = 0;
				public int userRankType = 0;
				public int userRankVar = 0;
				public int avatarId = 0;
				public int avatarAssetId = 0;
				public string caption = string.Empty;
                
				/// <summary>
				///  ユーザーデータを取り込む
				/// </summary>
				/// <param name='dict'>
				/// Dict.
				/// </param>
				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						// Each key must match a column name in the table above, such as player_id
						// or avatar_asset_id.
						TryImportString (dict, "player_id", ref playerId);
                        TryImportString(dict, "name", ref name);
                        TryImportInt(dict, "user_rank", ref userRank);
                        TryImportInt(dict, "user_rank_type", ref userRankType);
                        TryImportInt(dict, "user_rank_var", ref userRankVar);
                        TryImportInt(dict, "avatar_id", ref avatarId);
                        TryImportInt(dict, "avatar_asset_id", ref avatarAssetId);
                        TryImportString(dict, "caption", ref caption);
                        
						// Chains to the base class so it imports its own fields too.
						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						// Every field goes back to its initializer value, so a cleared instance
						// matches a freshly built one. A new field needs a line here and in the
						// import above.
						playerId = string.Empty;
						name = string.Empty;
						userRank = 0;
                        userRankType = 0;
						userRankVar = 0;
						avatarId = 0;
						avatarAssetId = 0;
						caption = string.Empty;
						base.ExecuteClear ();
				}
		}
}
