/*
 * Holds the server's list of time-limited items and answers whether a kind is active, how strong
 * it is and how long it has left. OnImport fills the list from a raw array, with each element read
 * by LimitItem's own import, and ExecuteClear empties it. Every query goes through GetEnableItem,
 * which compares each expiry with GameTime.Now, so an expired item reads as absent while staying
 * in the list.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ユーザーの持っている期限付きアイテムの一覧(配列で届く).
	/// </summary>
	[System.Serializable]
	public class UserLimitItemList : ServerDataBase
	{
		public enum LimitItemType
		{
			Premium,		// 広告なし
			EncountUp,		// アバター遭遇率アップ
			CoinUp,			// コインアップ
			AvatarExpUp,	// アバター経験値アップ
		}

		[System.Serializable]
		public class LimitItem : ServerDataBase
		{
			public int itemType;
			public int power;		// 効果(%)
			public DateTime expire = BomWebApi.FromUnixTime(0);

			protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
			{
				TryImportInt(dict, "item_type", ref itemType);
				TryImportInt(dict, "power", ref power);
				TryImportDateTime(dict, "expire", ref expire);

				base.ExecuteImportDictionary(dict);
			}

			protected override void ExecuteClear()
			{
				itemType = 0;
				power = 0;
				expire = BomWebApi.FromUnixTime(0);

				base.ExecuteClear();
			}
		}

		private List<LimitItem> items = new List<LimitItem>();

		protected override void OnImport(IList<object> list)
		{
			TryImportObjectList<LimitItem>(list, ref items);
		}

		protected override void ExecuteClear()
		{
			items.Clear();

			base.ExecuteClear();
		}

		/// <summary>
		/// 期限内のアイテムを返す. 無ければ null
		/// </summary>
		private LimitItem GetEnableItem(LimitItemType type)
		{
			DateTime now = GameTime.Now;
			// Find returns the first match, so when two live items share a type, the earlier one's
			// power is used; with no match it returns null.
			return items.Find(item => item.itemType == (int)type && now < item.expire);
		}

		public bool IsEnableItem(LimitItemType type)
		{
			return GetEnableItem(type) != null;
		}

		public int GetItemPower(LimitItemType type)
		{
			LimitItem item = GetEnableItem(type);
			return (item != null) ? item.power : 0;
		}

		/// <summary>
		/// 残り時間の文字列. langKey の書式に 日, 時, 分 を入れる. 期限切れなら空
		/// </summary>
		public string GetRemainTimesString(LimitItemType type, string langKey)
		{
			LimitItem item = GetEnableItem(type);
			if (item == null)
			{
				return string.Empty;
			}
			TimeSpan t = item.expire - GameTime.Now;
			// Days, Hours and Minutes are TimeSpan components, not totals: 1 day 2 hours 30
			// minutes fills the format with 1, 2 and 30.
			return string.Format(LORBERIA.UIController.GetLang(langKey), t.Days, t.Hours, t.Minutes);
		}
	}
}
