/*
 * Holds the result of using a fortune: an error code compared with SUCCESS and ERROR_NO_COIN, and
 * the id of the avatar obtained. Clear sets both back to 0.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// おみくじ使用結果.
		/// </summary>
		[System.Serializable]
		public class FortuneUsed : ServerDataBase
		{
				/// <summary>
				/// おみくじ結果コード
				/// </summary>
				public const int SUCCESS = 0; //成功
				/// <summary>
				/// ERROR_NO_COIN (1) reports a coin shortage, and SUCCESS (0) is what errorCode
				/// holds on success and after clear.
				/// </summary>
				public const int ERROR_NO_COIN = 1; //コイン不足

				//おみくじエラー結果
				public int errorCode = 0;
				//おみくじチケットで出たアバター
				public int fortuneAvatarId = 0;
			
				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportInt (dict, "error_cd", ref errorCode);
					
						TryImportInt (dict, "fortune_avatar_id", ref fortuneAvatarId);

						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						errorCode = 0;
						fortuneAvatarId = 0;
						base.ExecuteClear ();
				}
		}
}
