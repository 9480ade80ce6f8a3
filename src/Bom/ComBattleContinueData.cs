/*
 * Holds only the error code from the server's reply to continuing a computer battle. It is read
 * from "error_cd" and reset to 0 on clear.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
		/// <summary>
		/// Com battle continue data.
		/// </summary>
		[System.Serializable]
		public class ComBattleContinueData : ServerDataBase
		{
				//コンティニュー結果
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
