// The stand-in for the game's server: a player's single-player progress (each stage's record, the bonus stars,
// the fortune's avatar, the battle begun and not yet ended) and the hearts as the client counts them.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		public Dictionary<int, StageRecord> stages = new Dictionary<int, StageRecord>();	// stage_id ごと(遊んだステージだけ)
		public int bonusStarTotal;		// 取った星の合計(ステージごとの最高評価の和)
		public int bonusStarUsed;		// ボーナスステージで使った星
		public int fortuneAvatarId;		// 今日のたすけで出たアバター(0 はなし)
		public Battle battle;			// stage.BeginBattle から stage.EndBattle まで
		public string endGuid;			// 最後の stage.EndBattle の request_guid と、その答え(同じ guid の再送には同じ答え)
		public Dictionary<string, object> endResult;

		public int MaxStage
		{
			get { return MAX_STAGE; }
		}

		// ボンバーに出会う確率: 取った星 1 つで 1%
		public int AvatarEncountPercent
		{
			get { return Math.Min(bonusStarTotal, 100); }
		}

		// コインを足す(上限まで)
		public void AddCoin(int num)
		{
			coin = Math.Min(coin + num, COIN_MAX);
		}

		// 時間で回復した分を含めたハート (UserProfileData.GetHeart と同じ数え方)
		public int GetHeart(long now)
		{
			if (heart >= HEART_MAX)
			{
				return heart;
			}
			return (int)Math.Min(heart + Math.Max(now - heartRestoreStart, 0L) / HEART_RESTORE_INTERVAL, HEART_MAX);
		}

		// ハートを使う. 回復の途中の時間は持ち越し、満タンから減ったらそこから数える
		public void UseHeart(int num, long now)
		{
			int current = GetHeart(now);
			if (current >= HEART_MAX)
			{
				heartRestoreStart = now;
			}
			else
			{
				heartRestoreStart += (current - heart) * (long)HEART_RESTORE_INTERVAL;
			}
			heart = current - num;
		}

		public Dictionary<string, object> ExportStageProfile(long rankingExpire)
		{
			Dictionary<string, object> profile = ExportProfile(rankingExpire);
			profile["bonus_star_total"] = bonusStarTotal;
			profile["bonus_star_used"] = bonusStarUsed;
			profile["fortune_avatar_id"] = fortuneAvatarId;
			profile["avatar_encount_percent"] = AvatarEncountPercent;
			return profile;
		}
	}

	// ComBattleStageDetailData.UserData
	public class StageRecord
	{
		public int challenge;
		public int miss;
		public int clear;
		public int g1;
		public int g2;
		public int g3;
		public int clearRank;	// 最高評価(星 1-3)
		public int bestTime;	// ミリ秒

		public Dictionary<string, object> Export()
		{
			return new Dictionary<string, object> {
				{ "challenge", challenge }, { "miss", miss }, { "clear", clear },
				{ "g1", g1 }, { "g2", g2 }, { "g3", g3 },
				{ "clear_rank", clearRank }, { "best_time", bestTime },
			};
		}
	}

	public class Battle
	{
		public int stageId;
		public bool bonus;
		public int heart;		// 負けたら失うハート
		public int slotCoin;	// スロットで当たったコイン(クリアでもらえる)
		public int continues;
	}
}
