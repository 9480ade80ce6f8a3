// The stand-in for the game's server: a player's purchases (age category, bills begun, receipts taken) and the ads'
// rewards and login bonus.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		public int ageCategory;		// 0: まだ聞いていない
		public Dictionary<string, int> billTags = new Dictionary<string, int>();	// BeginBill のタグ → billing_item_id
		public HashSet<string> receipts = new HashSet<string>();	// ダイヤにしたレシート
		public long loginDay;			// 最後にログインボーナスを出した日(UTC の 1970-01-01 からの日数)
		public int loginDays;			// 続けてログインした日数
		public long loginBonusAdDay;	// ログインボーナスの動画の報酬を出した日
		public int loginSlotItem;		// その日のログインスロットのアイテム
		public long loginSlotAdDay;		// ログインスロットをもう 1 回回した日

		// ダイヤを使う(無償から). 足りなければ使わない
		public bool UseDiamond(int num)
		{
			if (diamondFree + diamondPaid < num)
			{
				return false;
			}
			int free = Math.Min(diamondFree, num);
			diamondFree -= free;
			diamondPaid -= num - free;
			return true;
		}

		public void FillHeart(long now)
		{
			heart = HEART_MAX;
			heartRestoreStart = now;
		}

		// アイテムを足す(BomType.GIFT.ItemID)
		public void AddItem(int itemId, int num)
		{
			switch (itemId)
			{
			case ITEM_DIA_FREE: diamondFree += num; break;
			case ITEM_COIN: coin = Math.Min(coin + num, COIN_MAX); break;
			case ITEM_HEART: heart = Math.Min(heart + num, HEART_MAX); break;
			case ITEM_GLASSES: glasses += num; break;
			case ITEM_BARRIER: barrier += num; break;
			case ITEM_SPECIAL_SLOT_TICKET: specialSlotTicket += num; break;
			case ITEM_ONLINE_BATTLE_TICKET: battleTicket += num; break;
			case ITEM_FRIEND_BATTLE_TICKET: friendTicket += num; break;
			}
		}
	}
}
