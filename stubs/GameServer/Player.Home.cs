// The stand-in for the game's server: a player's gift box (what is received goes into the profile, the items and the
// avatars) and its history, and the achievements' received ranks.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		// BomType.GIFT.ItemID
		public const int ITEM_DIA_FREE = 1;
		public const int ITEM_DIA_COMP = 2;
		public const int ITEM_COIN = 5;
		public const int ITEM_HEART = 6;
		public const int ITEM_GLASSES = 7;
		public const int ITEM_BARRIER = 8;
		public const int ITEM_SPECIAL_SLOT_TICKET = 9;
		public const int ITEM_ONLINE_BATTLE_TICKET = 11;
		public const int ITEM_FRIEND_BATTLE_TICKET = 12;
		public const int ITEM_AVATAR = 14;
		public const int ITEM_RARE_MEDAL = 16;

		private const long START_GIFT_EXPIRE = 30L * 24 * 60 * 60;	// 最初のプレゼントの期限(秒)

		// AvatarItemData.avatar_state
		private const int AVATAR_NEW = 1;
		private const int AVATAR_LEVEL_UP = 2;

		private const int DAY = 24 * 60 * 60;	// 秒

		// アバターのカタログ(アバター ID ごと). 最初のアバターのほかはレンタル
		private static readonly Dictionary<int, AvatarMaster> AVATARS = new Dictionary<int, AvatarMaster> {
			{ 1, new AvatarMaster { assetId = 0, name = "しろボン", description = "いつもいっしょのボンバーマン。" } },
			{ 2, new AvatarMaster { assetId = 1, name = "ドットボン", bomGroup = 1, description = "なつかしいドット絵のボンバーマン。",
				rentPriceCoin = 200, rentSecCoin = 3 * DAY, rentPriceDiamond = 5, rentSecDiamond = 7 * DAY } },
			{ 3, new AvatarMaster { assetId = 2, name = "スカートボン", bomGroup = 2, description = "スカートをはいたボンバーマン。",
				rentPriceCoin = 300, rentSecCoin = 3 * DAY, rentPriceDiamond = 10, rentSecDiamond = 7 * DAY } },
		};

		public int rankingPeriod;		// bp を数えている集計期間(年 * 12 + 月 - 1)
		public int beforeBp;			// 前の集計期間の bp

		public int lastGiftId;
		public List<Gift> acceptedGifts = new List<Gift>();	// 受け取ったプレゼント(新しい順、created は受け取った時刻)

		/// <summary>Puts a gift in the box</summary>
		public void GiveGift(int itemId, int detailId, int amount, string description, long now, long expire)
		{
			gifts.Add(new Gift {
				giftId = ++lastGiftId, itemId = itemId, detailId = detailId, amount = amount,
				description = description, created = now, expire = expire,
			});
		}

		// 新しいプレイヤーへのプレゼント
		private void GiveStartGifts(long now)
		{
			GiveGift(ITEM_COIN, 0, 300, "はじめてのプレゼント", now, now + START_GIFT_EXPIRE);
			GiveGift(ITEM_HEART, 0, 3, "はじめてのプレゼント", now, now + START_GIFT_EXPIRE);
			GiveGift(ITEM_DIA_FREE, 0, 10, "はじめてのプレゼント", now, now + START_GIFT_EXPIRE);
			GiveGift(ITEM_AVATAR, 2, 1, "はじめてのプレゼント", now, now + START_GIFT_EXPIRE);
		}

		/// <summary>The gifts still in the box (those past their expiry are dropped)</summary>
		public List<Gift> ShownGifts(long now)
		{
			gifts.RemoveAll(gift => gift.expire != 0 && gift.expire <= now);
			return gifts;
		}

		/// <summary>
		/// Receives a gift: its contents go into the player's state, it leaves the box for the history.
		/// An avatar received comes back as an AvatarItemData (new, or a level up of one the player has).
		/// </summary>
		public Dictionary<string, object> AcceptGift(Gift gift, long now)
		{
			gifts.Remove(gift);
			acceptedGifts.Insert(0, new Gift {
				giftId = gift.giftId, itemId = gift.itemId, detailId = gift.detailId, amount = gift.amount,
				description = gift.description, created = now,
			});
			switch (gift.itemId)
			{
				case ITEM_DIA_FREE: diamondFree += gift.amount; break;
				case ITEM_DIA_COMP: diamondPaid += gift.amount; break;
				case ITEM_COIN: coin = Math.Min(coin + gift.amount, COIN_MAX); break;
				case ITEM_HEART: heart += gift.amount; break;
				case ITEM_GLASSES: glasses += gift.amount; break;
				case ITEM_BARRIER: barrier += gift.amount; break;
				case ITEM_SPECIAL_SLOT_TICKET: specialSlotTicket += gift.amount; break;
				case ITEM_ONLINE_BATTLE_TICKET: battleTicket += gift.amount; break;
				case ITEM_FRIEND_BATTLE_TICKET: friendTicket += gift.amount; break;
				case ITEM_RARE_MEDAL: rareMedal += gift.amount; break;
				case ITEM_AVATAR:
					Avatar avatar = avatars.Find(a => a.avatarId == gift.detailId);
					if (avatar == null)
					{
						avatar = NewAvatar(gift.detailId, now);
						avatars.Add(avatar);
						return new Dictionary<string, object> { { "avatar_state", AVATAR_NEW }, { "avatar_after", avatar.Export() } };
					}
					Dictionary<string, object> before = avatar.Export();
					avatar.level += gift.amount;
					return new Dictionary<string, object> {
						{ "avatar_state", AVATAR_LEVEL_UP }, { "avatar_before", before }, { "avatar_after", avatar.Export() },
					};
			}
			return null;
		}

		/// <summary>A new avatar: the first one is permanent, any other a rental for its rent time</summary>
		public static Avatar NewAvatar(int avatarId, long now)
		{
			AvatarMaster master = AVATARS[avatarId];
			return new Avatar {
				avatarId = avatarId, assetId = master.assetId, avatarCode = master.assetId.ToString("0000"),
				expire = avatarId == 1 ? 0 : now + master.rentSecCoin,
			};
		}

		public static AvatarMaster Catalogue(int avatarId)
		{
			return AVATARS[avatarId];
		}

		/// <summary>A new ranking period: this period's points become the last one's</summary>
		public void UpdateRankingPeriod(int period)
		{
			if (rankingPeriod != 0 && rankingPeriod != period)
			{
				beforeBp = (rankingPeriod == period - 1) ? bp : 0;
				bp = 0;
			}
			rankingPeriod = period;
		}

		/// <summary>The received rank of an achievement (0 when none)</summary>
		public Achievement GetAchievement(int achievementId)
		{
			Achievement achievement;
			if (!achievements.TryGetValue(achievementId, out achievement))
			{
				achievement = new Achievement();
				achievements[achievementId] = achievement;
			}
			return achievement;
		}
	}
}
