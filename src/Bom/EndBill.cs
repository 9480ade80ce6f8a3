/*
 * Holds only the error code returned when a billing step ends. It is read from "error_cd" and
 * reset to 0 on clear.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// 課金終了結果.
		/// </summary>
		[System.Serializable]
		public class EndBill : ServerDataBase
		{
				//課金終了結果
				public int errorCode = 0;

			protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
			{
						TryImportInt (dict, "error_cd", ref errorCode);
					
				base.ExecuteImportDictionary (dict);
			}
        
			protected override void ExecuteClear ()
			{
						errorCode = 0;
						
				base.ExecuteClear ();
			}
		}
}
