/*
 * Parses the reward_items array into RewordItemData entries and lets callers read them one at a
 * time by position, returning null for positions outside the list.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ad.Recognize の結果(動画広告を見て受け取ったアイテム).
	/// </summary>
	[System.Serializable]
	public class RecognizeData : ServerDataBase
	{
		[System.Serializable]
		public class RewordItemData : ServerDataBase
		{
			public BomType.GIFT.ItemID itemId;
			public int quantity;

			protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
			{
				// The enum is read through an int local because TryImportInt works on int. It is
				// cast back only on success, so a missing or invalid item_id leaves itemId
				// unchanged.
				int id = (int)itemId;
				if (TryImportInt(dict, "item_id", ref id))
				{
					itemId = (BomType.GIFT.ItemID)id;
				}
				TryImportInt(dict, "quantity", ref quantity);

				base.ExecuteImportDictionary(dict);
			}

			protected override void ExecuteClear()
			{
				itemId = default(BomType.GIFT.ItemID);
				quantity = 0;

				base.ExecuteClear();
			}
		}

		private List<RewordItemData> rewordItems = new List<RewordItemData>();

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportObjectList<RewordItemData>(dict, "reward_items", ref rewordItems);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			rewordItems.Clear();

			base.ExecuteClear();
		}

		/// <summary>
		/// index 番目に受け取ったアイテム. 無ければ null
		/// </summary>
		public RewordItemData GetRewordItemData(int index)
		{
			if (index < 0 || index >= rewordItems.Count)
			{
				return null;
			}
			return rewordItems[index];
		}
	}
}
