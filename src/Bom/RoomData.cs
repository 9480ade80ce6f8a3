/*
 * Stores the room settings returned by the server for a friend battle: where to connect, the codes
 * identifying the room, the owner, and the allowed stages and level. Each field is copied only
 * when its key is present and converts to the field's type.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// フレンドバトルの部屋.
	/// </summary>
	[System.Serializable]
	public class RoomData : ServerDataBase
	{
		public string lobbyHost = string.Empty;		// マッチングサーバー
		public int lobbyPort;
		public long passCode;
		public string passPhrase = string.Empty;	// 画面に出す部屋番号
		public int isTreat;							// おごり部屋
		public int areYouOwner;
		public List<int> maps = new List<int>();	// 選べるステージのシチュエーションID
		public int maxLevel;
		public string ownerName = string.Empty;
		public int ownerAssetId;

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportString(dict, "lobby_host", ref lobbyHost);
			TryImportInt(dict, "lobby_port", ref lobbyPort);
			// pass_code is read as a long, so values beyond the int range are kept intact.
			TryImportLong(dict, "pass_code", ref passCode);
			TryImportString(dict, "pass_phrase", ref passPhrase);
			TryImportInt(dict, "is_treat", ref isTreat);
			TryImportInt(dict, "are_you_owner", ref areYouOwner);
			// The maps list object is kept and refilled; entries that cannot convert to int are
			// dropped.
			TryImportIntList(dict, "maps", ref maps);
			TryImportInt(dict, "max_level", ref maxLevel);
			TryImportString(dict, "owner_name", ref ownerName);
			TryImportInt(dict, "owner_asset_id", ref ownerAssetId);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			lobbyHost = string.Empty;
			lobbyPort = 0;
			passCode = 0;
			passPhrase = string.Empty;
			isTreat = 0;
			areYouOwner = 0;
			maps.Clear();
			maxLevel = 0;
			ownerName = string.Empty;
			ownerAssetId = 0;

			base.ExecuteClear();
		}
	}
}
