/*
 * Holds the list of rewards accepted from gifts, built from the "accepted_avatar_list" entries as
 * AvatarItemData objects. Clear empties that list in place.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// GiftGetData.
		/// </summary>
		[System.Serializable]
		public class GiftGetData : ServerDataBase
		{
				/// <summary>
				/// 受け取り報酬情報一覧.
				/// </summary>
				public List<AvatarItemData> acceptedAvatarList = new List<AvatarItemData> ();

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportObjectList (dict, "accepted_avatar_list", ref acceptedAvatarList);

						base.ExecuteImportDictionary (dict);
				}
           
				protected override void ExecuteClear ()
				{
						acceptedAvatarList.Clear ();

						base.ExecuteClear ();
				}
		}
}
