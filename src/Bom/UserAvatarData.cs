/*
 * Indexes the user's avatars by avatar id, rebuilt from the "avatar_list" array on import. A
 * missing id gives null.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ユーザーの持っているアバター(アバターIDごと).
	/// </summary>
	[System.Serializable]
	public class UserAvatarData : ServerDataBase
	{
		public Dictionary<int, AvatarData> avatarList = new Dictionary<int, AvatarData>();

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			List<AvatarData> list = null;
			// The map is rebuilt only when the list is imported; for a duplicate id, the last
			// entry wins.
			if (TryImportObjectList<AvatarData>(dict, "avatar_list", ref list))
			{
				avatarList.Clear();
				foreach (AvatarData avatar in list)
				{
					avatarList[avatar.avatarId] = avatar;
				}
			}

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			avatarList.Clear();

			base.ExecuteClear();
		}

		public AvatarData GetAvatarData(int avatarId)
		{
			AvatarData avatar;
			avatarList.TryGetValue(avatarId, out avatar);
			return avatar;
		}

		/// <summary>
		/// 使用中のアバター
		/// </summary>
		public AvatarData GetCurrentAvatarData()
		{
			// If several are selected, the one returned depends on the Dictionary's enumeration
			// order.
			foreach (AvatarData avatar in avatarList.Values)
			{
				if (avatar.selected != 0)
				{
					return avatar;
				}
			}
			return null;
		}
	}
}
