/*
 * Mirrors the user's profile as the server sends it: currencies, tickets, rank, stage progress and
 * ranking entry. Import reads snake_case keys into the public fields, and ExecuteClear resets
 * every field, the two private display offsets included. GetHeart and GetCoin add time-based
 * recovery on each call through GetRestored rather than storing it, so the imported counts stay as
 * the server sent them. The Display getters then subtract useHeart and useCoin, which callers set
 * through SetUseHeart and SetUseCoin to hold a change back on screen.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ユーザーのプロフィール(所持数、ランク、進行度).
	/// ハートとコインは restore_start の時刻から restore_interval 秒ごとに 1 つずつ回復する.
	/// </summary>
	[System.Serializable]
	public class UserProfileData : ServerDataBase
	{
		public string nickname = string.Empty;
		public int rank;
		public int rankType;
		public int rankVar;
		public int rankAssetId;
		public int lastUnlockedStage;
		public int maxStage;
		public bool battleResult;		// 送れなかった戦績がある
		public int fortuneAvatarId;
		public int avatarEncountPercent;
		public int avatarHorn;

		public int coin;
		public int coinMax;
		public int coinRestoreInterval;
		/// <summary>
		/// GetCoin caps recovery at this limit rather than at coinMax, and a coin count already at
		/// or above it is returned unchanged.
		/// </summary>
		public int coinRestoreLimit;
		public DateTime coinRestoreStart = BomWebApi.FromUnixTime(0);
		public int heart;
		public int heartMax;
		public int heartRestoreInterval;
		public DateTime heartRestoreStart = BomWebApi.FromUnixTime(0);
		public int diamond;
		public int diamondFree;
		public int diamondPaid;
		public int rareMedal;
		public int glasses;
		public int barrier;
		public int specialSlotTicket;
		public int battleTicket;
		public int friendTicket;
		public int bonusStarTotal;
		public int bonusStarUsed;
		public long chatIcon;			// 使えるチャットアイコンのビット
		public int rankingEntry;
		public DateTime rankingExpire = BomWebApi.FromUnixTime(0);

		// 演出のため、表示だけ後から増減させる量
		private int useCoin;
		private int useHeart;

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportString(dict, "nickname", ref nickname);
			TryImportInt(dict, "rank", ref rank);
			TryImportInt(dict, "rank_type", ref rankType);
			TryImportInt(dict, "rank_var", ref rankVar);
			TryImportInt(dict, "rank_asset_id", ref rankAssetId);
			TryImportInt(dict, "last_unlocked_stage", ref lastUnlockedStage);
			TryImportInt(dict, "max_stage", ref maxStage);
			TryImportBool(dict, "battle_result", ref battleResult);
			TryImportInt(dict, "fortune_avatar_id", ref fortuneAvatarId);
			TryImportInt(dict, "avatar_encount_percent", ref avatarEncountPercent);
			TryImportInt(dict, "avatar_horn", ref avatarHorn);
			TryImportInt(dict, "coin", ref coin);
			TryImportInt(dict, "coin_max", ref coinMax);
			TryImportInt(dict, "coin_restore_interval", ref coinRestoreInterval);
			TryImportInt(dict, "coin_restore_limit", ref coinRestoreLimit);
			TryImportDateTime(dict, "coin_restore_start", ref coinRestoreStart);
			TryImportInt(dict, "heart", ref heart);
			TryImportInt(dict, "heart_max", ref heartMax);
			TryImportInt(dict, "heart_restore_interval", ref heartRestoreInterval);
			TryImportDateTime(dict, "heart_restore_start", ref heartRestoreStart);
			TryImportInt(dict, "diamond", ref diamond);
			TryImportInt(dict, "diamond_free", ref diamondFree);
			TryImportInt(dict, "diamond_paid", ref diamondPaid);
			TryImportInt(dict, "rare_medal", ref rareMedal);
			TryImportInt(dict, "glasses", ref glasses);
			TryImportInt(dict, "barrier", ref barrier);
			TryImportInt(dict, "special_slot_ticket", ref specialSlotTicket);
			TryImportInt(dict, "battle_ticket", ref battleTicket);
			TryImportInt(dict, "friend_ticket", ref friendTicket);
			TryImportInt(dict, "bonus_star_total", ref bonusStarTotal);
			TryImportInt(dict, "bonus_star_used", ref bonusStarUsed);
			TryImportLong(dict, "chat_icon", ref chatIcon);
			TryImportInt(dict, "ranking_entry", ref rankingEntry);
			TryImportDateTime(dict, "ranking_expire", ref rankingExpire);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			nickname = string.Empty;
			rank = 0;
			rankType = 0;
			rankVar = 0;
			rankAssetId = 0;
			lastUnlockedStage = 0;
			maxStage = 0;
			battleResult = false;
			fortuneAvatarId = 0;
			avatarEncountPercent = 0;
			avatarHorn = 0;
			coin = 0;
			coinMax = 0;
			coinRestoreInterval = 0;
			coinRestoreLimit = 0;
			coinRestoreStart = BomWebApi.FromUnixTime(0);
			heart = 0;
			heartMax = 0;
			heartRestoreInterval = 0;
			heartRestoreStart = BomWebApi.FromUnixTime(0);
			diamond = 0;
			diamondFree = 0;
			diamondPaid = 0;
			rareMedal = 0;
			glasses = 0;
			barrier = 0;
			specialSlotTicket = 0;
			battleTicket = 0;
			friendTicket = 0;
			bonusStarTotal = 0;
			bonusStarUsed = 0;
			chatIcon = 0;
			rankingEntry = 0;
			rankingExpire = BomWebApi.FromUnixTime(0);
			// Resetting the offsets here keeps a cleared profile from showing a stale held-back
			// amount.
			useCoin = 0;
			useHeart = 0;

			base.ExecuteClear();
		}

		public bool HasNickname()
		{
			return !string.IsNullOrEmpty(nickname);
		}

		/// <summary>
		/// 時間で回復した分を含めたハート数
		/// </summary>
		public int GetHeart()
		{
			// Hearts recover up to heartMax and coins up to coinRestoreLimit; both read
			// GameTime.Now, so two calls can return different counts.
			return GetRestored(heart, heartMax, heartRestoreInterval, heartRestoreStart);
		}

		public int GetHeartMax()
		{
			return heartMax;
		}

		/// <summary>
		/// 時間で回復した分を含めたコイン数
		/// </summary>
		public int GetCoin()
		{
			return GetRestored(coin, coinRestoreLimit, coinRestoreInterval, coinRestoreStart);
		}

		public int GetDiamond()
		{
			return diamond;
		}

		public int GetRareMedal()
		{
			return rareMedal;
		}

		public int GetDisplayHeart()
		{
			// With 4 hearts held, useHeart -1 shows 5, hiding a spend, and useHeart 2 shows 2,
			// hiding a gain of two.
			return GetHeart() - useHeart;
		}

		public int GetDisplayCoin()
		{
			return GetCoin() - useCoin;
		}

		public int GetDisplayDiamond()
		{
			return GetDiamond();
		}

		/// <summary>
		/// 表示だけまだ減らさない(負なら増やさない)ハート数をセットする
		/// </summary>
		public void SetUseHeart(int num)
		{
			useHeart = num;
		}

		/// <summary>
		/// 表示だけまだ増やさないコイン数をセットする
		/// </summary>
		public void SetUseCoin(int num)
		{
			useCoin = num;
		}

		public bool IsEnableChatIcon(int index)
		{
			// The bit index counts from the lowest bit: index 3 tests 1L << 3 = 8, and a long
			// shift count is taken modulo 64.
			return (chatIcon & (1L << index)) != 0;
		}

		public bool IsRankingEntry()
		{
			return rankingEntry != 0;
		}

		/// <summary>
		/// ランキング集計の残り時間
		/// </summary>
		public string GetRankingRemainTimeString(bool withColorTag)
		{
			TimeSpan t = rankingExpire - GameTime.Now;
			string lang;
			string colorLang;
			// The largest nonzero component picks the unit: 1 day 5 hours shows days only, 3 hours
			// 20 minutes shows hours, 4 minutes 9 seconds shows both, and under a minute shows
			// seconds.
			if (t.Days > 0) {
				lang      = string.Format(LORBERIA.UIController.GetLang("lang:shortDateString.d"), t.Days);
				colorLang = LORBERIA.UIController.GetLang("lang:timeColor.d");
			} else if (t.Hours > 0) {
				lang      = string.Format(LORBERIA.UIController.GetLang("lang:shortDateString.h"), t.Hours);
				colorLang = LORBERIA.UIController.GetLang("lang:timeColor.h");
			} else if (t.Minutes > 0) {
				lang      = string.Format(LORBERIA.UIController.GetLang("lang:shortDateString.ms"), t.Minutes, t.Seconds);
				colorLang = LORBERIA.UIController.GetLang("lang:timeColor.ms");
			} else {
				// Once the expiry has passed, every component is zero or negative, so this branch
				// runs and the seconds are clamped to 0.
				lang      = string.Format(LORBERIA.UIController.GetLang("lang:shortDateString.s"), Math.Max(t.Seconds, 0));
				colorLang = LORBERIA.UIController.GetLang("lang:timeColor.s");
			}
			// An empty color entry leaves the text untagged even when withColorTag is true.
			if (withColorTag && string.IsNullOrEmpty(colorLang) == false) {
				lang = "<color=" + colorLang + ">" + lang + "</color>";
			}
			return lang;
		}

		// 上限未満なら start から interval 秒ごとに 1 つ回復する
		private static int GetRestored(int num, int limit, int interval, DateTime start)
		{
			// A count at or above the limit is returned as is, and a zero or negative interval
			// means no recovery, which also keeps the division below from being by zero.
			if (num >= limit || interval <= 0)
			{
				return num;
			}
			// Counts whole intervals since start, truncated by the cast: interval 300 with 1,000
			// seconds elapsed gives 3. A start in the future gives zero or a negative count, which
			// the next line clamps to 0.
			long restored = (long)((GameTime.Now - start).TotalSeconds / interval);
			// Adds, then caps: 2 hearts, limit 5 and 3 restored gives 5, and 10 restored also
			// gives 5.
			return (int)Math.Min(num + Math.Max(restored, 0L), limit);
		}
	}
}
