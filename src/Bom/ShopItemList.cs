/*
 * Holds the list of items bought with diamonds. The server sends it as an array, so the import
 * override is the list-based OnImport, and each element becomes a ShopItem parsed by its own
 * dictionary import. Lookup is a linear search by item id.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ダイアで買えるアイテムの一覧(配列で届く).
	/// </summary>
	[System.Serializable]
	public class ShopItemList : ServerDataBase
	{
		private List<ShopItem> items = new List<ShopItem>();

		protected override void OnImport(IList<object> list)
		{
			TryImportObjectList<ShopItem>(list, ref items);
		}

		protected override void ExecuteClear()
		{
			items.Clear();

			base.ExecuteClear();
		}

		public ShopItem GetShopItem(BomType.GIFT.ItemID itemId)
		{
			// List.Find returns the first match, or null when no item has that id, so callers must
			// handle a missing entry.
			return items.Find(item => item.itemId == (int)itemId);
		}
	}

	/// <summary>
	/// ダイアで買えるアイテム
	/// </summary>
	[System.Serializable]
	public class ShopItem : ServerDataBase
	{
		public int itemId;
		public int vmPrice;		// ダイア価格
		public int amount;		// 個数

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "item_id", ref itemId);
			TryImportInt(dict, "vm_price", ref vmPrice);
			TryImportInt(dict, "amount", ref amount);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			itemId = 0;
			vmPrice = 0;
			amount = 0;

			base.ExecuteClear();
		}
	}
}
