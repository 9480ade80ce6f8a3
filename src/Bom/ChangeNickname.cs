/*
 * Holds the nickname returned by the server after a rename. It is read from the "nickname" key and
 * reset to an empty string on clear.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// ニックネーム変更結果.
		/// </summary>
		[System.Serializable]
		public class ChangeNickname : ServerDataBase
		{
				/// <summary>
				/// ニックネーム
				/// </summary>
				public string nickname = string.Empty;

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportString (dict, "nickname", ref nickname);
						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						nickname = string.Empty;
						base.ExecuteClear ();
				}
		}
}
