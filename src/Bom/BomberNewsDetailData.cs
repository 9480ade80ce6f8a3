using System.Collections.Generic;
using System;

namespace Bom
{
		/// <summary>
		/// Bomber news detail data.
		///  +-------------+-------------+------+-----+---------+----------------+
		/// | Field       | Type        | Null | Key | Default | Extra          |
		/// +-------------+-------------+------+-----+---------+----------------+
		/// | id          | int(11)     | NO   | PRI | NULL    | auto_increment |
		/// | date        | datetime    | NO   |     | NULL    |                |
		/// | headline_text | text | NO   |     | NULL    |                |
		/// +-------------+-------------+------+-----+---------+----------------+
		/// create_at & update_at are in ServerDataBase
		/// id is start from 1
		/// </summary>
		[System.Serializable]
		public class BomberNewsDetailData : ServerDataBase
		{
				//	csv				//----------------------	
				public int id;
				/// <summary>
				/// Unix time 0 stands for "no date"; ExecuteClear sets the same value back, so a
				/// cleared instance matches a fresh one. Change both together.
				/// </summary>
				public DateTime date = BomWebApi.FromUnixTime(0L);
				public string headlineText = string.Empty;
				public List<BomberNewsUserData> headlineUserList = new List<BomberNewsUserData>();
				public List<BomberNewsUserData> rankupUserList = new List<BomberNewsUserData>();
                
				/// <summary>
				///  ユーザーデータを取り込む
				/// </summary>
				/// <param name='dict'>
				/// Dict.
				/// </param>
				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						// Keys are the server's snake_case field names. The two user lists are
						// read as lists of BomberNewsUserData.
						TryImportInt (dict, "id", ref id);
						TryImportDateTime (dict, "date", ref date);
                        TryImportString(dict, "headline_text", ref headlineText);
                        TryImportObjectList<BomberNewsUserData>(dict, "headline_user_list", ref headlineUserList);
                        TryImportObjectList<BomberNewsUserData>(dict, "rankup_user_list", ref rankupUserList);

						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						id = 0;
						date = BomWebApi.FromUnixTime (0L);
						headlineText = string.Empty;
                        // The lists are emptied in place, not replaced, so any code holding these
                        // list references sees them empty.
                        headlineUserList.Clear();
                        rankupUserList.Clear();
						
						base.ExecuteClear ();
				}
		}
}
