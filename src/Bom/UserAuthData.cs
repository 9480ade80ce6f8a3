/*
 * Holds the login token, player id and password, seeded from SaveData when constructed and written
 * back after a server import. ExecuteImportDictionary reads the three keys, and the
 * OnImportDictionary hook copies them into SaveData and saves it, so SaveData mirrors the last
 * import. Clearing sets them to null without touching SaveData.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ユーザーの認証データ.
	/// サーバーから受け取ったらセーブデータに保存し、次の起動ではセーブデータから読み込む.
	/// </summary>
	[System.Serializable]
	public class UserAuthData : ServerDataBase
	{
		public string token;
		public string playerId;
		public string password;

		public UserAuthData()
		{
			SaveData saveData = SaveData.Instance;
			token = saveData.token;
			playerId = saveData.playerId;
			password = saveData.password;
		}

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportString(dict, "token", ref token);
			TryImportString(dict, "player_id", ref playerId);
			TryImportString(dict, "password", ref password);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			// The Has checks treat this null the same as an empty string.
			token = null;
			playerId = null;
			password = null;

			base.ExecuteClear();
		}

		protected override void OnImportDictionary()
		{
			SaveData saveData = SaveData.Instance;
			saveData.token = token;
			saveData.playerId = playerId;
			saveData.password = password;
			saveData.Save();
		}

		public bool HasToken()
		{
			return !string.IsNullOrEmpty(token);
		}

		public bool HasPlayerId()
		{
			return !string.IsNullOrEmpty(playerId);
		}

		public bool HasPassword()
		{
			return !string.IsNullOrEmpty(password);
		}

		public string GetPlayerIdString()
		{
			return playerId;
		}

		public long GetPlayerIdLong()
		{
			// "12345" gives 12345; null, empty, non-numeric or out-of-range text gives 0.
			long id;
			if (!long.TryParse(playerId, out id))
			{
				return 0;
			}
			return id;
		}
	}
}
