/*
 * Keeps the password string returned by the server; it stays empty until a response with a
 * password key arrives, and Clear empties it again.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// account.ResetPassword の結果(新しい引き継ぎパスワード).
	/// </summary>
	[System.Serializable]
	public class ResetPassword : ServerDataBase
	{
		public string password = string.Empty;

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportString(dict, "password", ref password);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			password = string.Empty;

			base.ExecuteClear();
		}
	}
}
