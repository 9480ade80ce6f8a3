// The stand-in for the game's server: the home screen's menus. The gift box (gift.*), choosing an avatar
// (avatar.Choose), the achievements computed from the player's state (achievement.*), the bomber news and the
// campaigns the home screen shows (901: the event's web view, 907: practice), all from the players' state.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		private const int GIFT_HISTORY_MAX = 99;
		private const int NEWS_IMPORTANT = 2;			// NewsData.IMPORTANT, TOPNEWS: 未読ならホームがポップアップで出す
		private const int NEWS_TOPNEWS = 99;
		private const long BOMBER_NEWS_WEEK = 7L * 24 * 60 * 60;
		private const int BOMBER_NEWS_ISSUES = 3;		// 載せる号(今週の号と前の号)
		private const int BOMBER_NEWS_RANKUP_USERS = 3;
		private const int RANKING_GROUP = 0;			// ranking_type: 同じランクのプレイヤー(その期間に対戦した人)
		private const int RANKING_TOP = 10;				// 上位の表示数. 圏外なら自分の前後も返す
		private const int CAMPAIGN_EVENT = 901;			// CampaignData.KIND_EVENT_ONLINE_BATTLE_DISP
		private const int CAMPAIGN_PRACTICE = 907;		// CampaignData.KIND_EVENT_PRACTICE_BATTLE
		private const int CAMPAIGN_ALL_DAYS = 127;		// dayofweek: 月～日
		private const int CAMPAIGN_ALL_HOURS = 0xFFFFFF;	// hours: 0～23 時

		// 実績: 条件の文(ランクの目標値が入る)、ランクごとの目標値、報酬(アイテムとランクごとの数)、進み具合
		private class AchievementMaster
		{
			public int id;
			public string text;
			public int[] required;
			public int itemId;
			public int[] quantity;
			public Func<Player, int> value;
		}

		private static readonly AchievementMaster[] ACHIEVEMENTS = {
			new AchievementMaster { id = 1, text = "ステージを{0}こクリアする", required = new[] { 1, 5, 10, 30, 50, 100, 200 },
				itemId = Player.ITEM_COIN, quantity = new[] { 100, 200, 300, 500, 500, 1000, 2000 }, value = p => p.lastUnlockedStage - 1 },
			new AchievementMaster { id = 2, text = "キャラクターを{0}体あつめる", required = new[] { 2, 3 },
				itemId = Player.ITEM_DIA_FREE, quantity = new[] { 5, 10 }, value = p => p.avatars.Count },
			new AchievementMaster { id = 3, text = "コインを{0}枚ためる", required = new[] { 100, 500, 1000, 5000 },
				itemId = Player.ITEM_HEART, quantity = new[] { 1, 2, 3, 5 }, value = p => p.coin },
		};

		partial void AddHomeCommands()
		{
			m_news.Add(new News {
				id = "2", kind = NEWS_IMPORTANT, startTime = Now(), endTime = Now() + 10L * 365 * 24 * 60 * 60,
				subject = "プレゼントをお届けしました", body = "はじめてのプレゼントをプレゼントボックスにお届けしました。\nホームの「プレゼント」から受け取ってください。",
			});
			m_news.Add(new News {
				id = "3", kind = NEWS_TOPNEWS, startTime = Now(), endTime = Now() + 10L * 365 * 24 * 60 * 60,
				subject = "ボンバー新聞 創刊！", body = "ランキング上位のプレイヤーを毎週ボンバー新聞で紹介します。",
			});
			// ウェブビューとブラウザで開くページ: イベント(キャンペーン 901)、戦績(BomType.WEB_API.RECORD_URL)、新聞のヒント動画
			m_pages["event"] = "<html><body><h1>イベント開催中！</h1></body></html>";
			m_pages["record"] = "<html><body><h1>バトルレコード</h1></body></html>";
			m_pages["hint"] = "<html><body><h1>ヒント動画</h1></body></html>";
			m_sessionCommands.Add("home.GetBomberNews", GetBomberNews);
			m_sessionCommands.Add("gift.GetData", GetGiftData);
			m_sessionCommands.Add("gift.Accept", AcceptGift);
			m_sessionCommands.Add("gift.GetAcceptHistory", GetGiftAcceptHistory);
			m_sessionCommands.Add("avatar.Choose", ChooseAvatar);
			m_sessionCommands.Add("achievement.GetList", GetAchievementList);
			m_sessionCommands.Add("achievement.Receive", ReceiveAchievement);
			m_sessionCommands.Add("onlinebattle.GetRanking", GetRanking);
			m_sessionCommands.Add("onlinebattle.GetRankingRewardList", GetRankingRewardList);
		}

		//---------------- gift

		private Dictionary<string, object> GetGiftData(Player player, Dictionary<string, string> p)
		{
			player.ShownGifts(Now());
			return Ok(new Dictionary<string, object> { { "gift_list_data", player.ExportGifts() } });
		}

		// gift_id 0 はすべて受け取る
		private Dictionary<string, object> AcceptGift(Player player, Dictionary<string, string> p)
		{
			long now = Now();
			int giftId;
			int.TryParse(Get(p, "gift_id"), out giftId);
			List<Gift> accepted = giftId == 0
				? new List<Gift>(player.ShownGifts(now))
				: player.ShownGifts(now).FindAll(gift => gift.giftId == giftId);
			if (accepted.Count == 0)
			{
				return Error(ResultCode.USER_ERROR, "GIFT_NOT_FOUND", giftId == 0 ? "受け取れるプレゼントがありません。" : "このプレゼントはもう受け取っています。", "gift_id: " + giftId);
			}
			List<object> avatars = new List<object>();
			foreach (Gift gift in accepted)
			{
				Dictionary<string, object> avatar = player.AcceptGift(gift, now);
				if (avatar != null)
				{
					avatars.Add(avatar);
				}
			}
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "user_avatar_data", player.ExportAvatars() },
				{ "gift_list_data", player.ExportGifts() },
				{ "home_data", HomeData(player, RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "accepted_avatar_list", avatars } } },
			});
		}

		private Dictionary<string, object> GetGiftAcceptHistory(Player player, Dictionary<string, string> p)
		{
			int offset;
			int count;
			int.TryParse(Get(p, "offset"), out offset);
			if (!int.TryParse(Get(p, "count"), out count) || count > GIFT_HISTORY_MAX)
			{
				count = GIFT_HISTORY_MAX;
			}
			List<object> list = new List<object>();
			for (int i = Math.Max(offset, 0); i < player.acceptedGifts.Count && list.Count < count; i++)
			{
				list.Add(player.acceptedGifts[i].Export());
			}
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> { { "gift_list", list } } },
			});
		}

		//---------------- avatar

		// choose_type 0: 使う(期限切れのレンタルは使えない) 1: コインで延長 2: ダイヤで延長(無償から).
		// 延長はレンタルの秒数を期限から(切れていれば今から)のばし、そのアバターを使う
		private Dictionary<string, object> ChooseAvatar(Player player, Dictionary<string, string> p)
		{
			long now = Now();
			int avatarId;
			int.TryParse(Get(p, "avatar_id"), out avatarId);
			Avatar avatar = player.avatars.Find(a => a.avatarId == avatarId);
			if (avatar == null)
			{
				return Error(ResultCode.USER_ERROR, "AVATAR_NOT_FOUND", "このキャラクターは持っていません。", "avatar_id: " + avatarId);
			}
			bool isExpired = avatarId != 1 && avatar.expire <= now;
			AvatarMaster master = Player.Catalogue(avatarId);
			string chooseType = Get(p, "choose_type");
			if (chooseType == "0")
			{
				if (isExpired)
				{
					return Error(ResultCode.USER_ERROR, "AVATAR_EXPIRED", "このキャラクターはレンタル期限が切れています。", "avatar_id: " + avatarId);
				}
			}
			else if (avatarId == 1)
			{
				return Error(ResultCode.USER_ERROR, "AVATAR_NOT_RENTAL", "このキャラクターは延長できません。", "avatar_id: " + avatarId);
			}
			else if (chooseType == "1")
			{
				if (player.coin < master.rentPriceCoin)
				{
					return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_COIN", "コインが足りません。", "avatar_id: " + avatarId);
				}
				player.coin -= master.rentPriceCoin;
				avatar.expire = (isExpired ? now : avatar.expire) + master.rentSecCoin;
			}
			else
			{
				if (!player.UseDiamond(master.rentPriceDiamond))
				{
					return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_DIAMOND", "ダイヤが足りません。", "avatar_id: " + avatarId);
				}
				avatar.expire = (isExpired ? now : avatar.expire) + master.rentSecDiamond;
			}
			foreach (Avatar a in player.avatars)
			{
				a.selected = (a == avatar);
			}
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "user_avatar_data", player.ExportAvatars() },
			});
		}

		//---------------- achievement

		// 各実績の進み具合と、達成したランク(HomeData の achievement バッジが数える)
		private static void UpdateAchievements(Player player)
		{
			foreach (AchievementMaster master in ACHIEVEMENTS)
			{
				Achievement achievement = player.GetAchievement(master.id);
				achievement.value = master.value(player);
				achievement.rank = 0;
				while (achievement.rank < master.required.Length && achievement.value >= master.required[achievement.rank])
				{
					achievement.rank++;
				}
			}
		}

		// AchievementData: 次に受け取るランク(すべて受け取ったら最後のランク)
		private static Dictionary<string, object> ExportAchievement(Player player, AchievementMaster master)
		{
			Achievement achievement = player.GetAchievement(master.id);
			bool completed = achievement.receivedRank >= master.required.Length;
			int index = Math.Min(achievement.receivedRank, master.required.Length - 1);
			return new Dictionary<string, object> {
				{ "achievement_id", master.id },
				{ "value", achievement.value },
				{ "rank", index + 1 },
				{ "required_value", master.required[index] },
				{ "condition_text", string.Format(master.text, master.required[index]) },
				{ "item_set_id", master.id * 100 + index + 1 },
				{ "item_list", new List<object> { new Dictionary<string, object> {
					{ "item_id", master.itemId }, { "detail_id", 0 }, { "quantity", master.quantity[index] } } } },
				{ "has_gift", !completed && achievement.value >= master.required[index] },
				{ "show_popup", false },
				{ "is_completed", completed },
			};
		}

		private Dictionary<string, object> GetAchievementList(Player player, Dictionary<string, string> p)
		{
			UpdateAchievements(player);
			List<object> list = new List<object>();
			foreach (AchievementMaster master in ACHIEVEMENTS)
			{
				list.Add(ExportAchievement(player, master));
			}
			return Ok(new Dictionary<string, object> {
				{ "home_data", HomeData(player, RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "achievement_list", list } } },
			});
		}

		// 報酬はプレゼントボックスに届く
		private Dictionary<string, object> ReceiveAchievement(Player player, Dictionary<string, string> p)
		{
			int achievementId;
			int rank;
			int.TryParse(Get(p, "achievement_id"), out achievementId);
			int.TryParse(Get(p, "rank"), out rank);
			AchievementMaster master = Array.Find(ACHIEVEMENTS, a => a.id == achievementId);
			if (master == null)
			{
				return Error(ResultCode.USER_ERROR, "ACHIEVEMENT_NOT_FOUND", "この実績はありません。", "achievement_id: " + achievementId);
			}
			UpdateAchievements(player);
			Achievement achievement = player.GetAchievement(master.id);
			if (rank != achievement.receivedRank + 1 || rank > master.required.Length)
			{
				return Error(ResultCode.USER_ERROR, "ACHIEVEMENT_RECEIVED", "この実績の報酬はもう受け取っています。", "rank: " + rank);
			}
			if (achievement.rank < rank)
			{
				return Error(ResultCode.USER_ERROR, "ACHIEVEMENT_NOT_REACHED", "この実績はまだ達成していません。", "rank: " + rank);
			}
			achievement.receivedRank = rank;
			player.GiveGift(master.itemId, 0, master.quantity[rank - 1],
				"実績「" + string.Format(master.text, master.required[rank - 1]) + "」の報酬", Now(), 0);
			return Ok(new Dictionary<string, object> {
				{ "gift_list_data", player.ExportGifts() },
				{ "home_data", HomeData(player, RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "achievement_info", ExportAchievement(player, master) } } },
			});
		}

		//---------------- ranking

		// ランキング報酬: 順位帯(rank_from～rank_to)と報酬(アイテム、数)
		private static readonly int[][] RANKING_REWARDS = {
			new[] { 1, 1, Player.ITEM_DIA_FREE, 50 },
			new[] { 2, 3, Player.ITEM_DIA_FREE, 30 },
			new[] { 4, 10, Player.ITEM_DIA_FREE, 10 },
			new[] { 11, 100, Player.ITEM_COIN, 1000 },
		};

		// 集計期間は月ごと(UTC): その番号
		private static int RankingPeriod(DateTime time)
		{
			return time.Year * 12 + time.Month - 1;
		}

		private static long RankingPeriodStart(int period)
		{
			return new DateTimeOffset(period / 12, period % 12 + 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
		}

		// 期間中に対戦した(bp のある)プレイヤーの順位表. グループはそのプレイヤーと同じランクの人だけ
		private List<Player> RankedPlayers(Player player, int rankingType, bool before)
		{
			int period = RankingPeriod(DateTime.UtcNow);
			List<Player> ranked = new List<Player>();
			foreach (Player other in m_players.Values)
			{
				other.UpdateRankingPeriod(period);
				if ((before ? other.beforeBp : other.bp) > 0 && (rankingType != RANKING_GROUP || other.rank == player.rank))
				{
					ranked.Add(other);
				}
			}
			ranked.Sort((a, b) => before ? b.beforeBp - a.beforeBp : b.bp - a.bp);
			return ranked;
		}

		private static Dictionary<string, object> ExportRanking(Player player, int rank, int lastRank, int bp)
		{
			Avatar avatar = player.avatars.Find(a => a.selected) ?? player.avatars[0];
			return new Dictionary<string, object> {
				{ "ranking_id", rank }, { "rank", rank }, { "last_rank", lastRank }, { "player_id", player.playerId },
				{ "name", player.nickname }, { "user_rank", player.rank }, { "user_rank_type", player.RankType() }, { "user_rank_var", player.RankVar() },
				{ "bp", bp }, { "avatar_asset_id", avatar.assetId },
			};
		}

		// 今回の上位と(圏外なら)自分の前後、前回の上位
		private Dictionary<string, object> GetRanking(Player player, Dictionary<string, string> p)
		{
			int rankingType;
			int.TryParse(Get(p, "ranking_type"), out rankingType);
			List<Player> current = RankedPlayers(player, rankingType, false);
			List<Player> before = RankedPlayers(player, rankingType, true);
			List<object> currentRanking = new List<object>();
			List<object> userRanking = new List<object>();
			List<object> beforeRanking = new List<object>();
			int mine = current.IndexOf(player);
			for (int i = 0; i < current.Count; i++)
			{
				Dictionary<string, object> row = ExportRanking(current[i], i + 1, before.IndexOf(current[i]) + 1, current[i].bp);
				if (i < RANKING_TOP)
				{
					currentRanking.Add(row);
				}
				else if (mine >= RANKING_TOP && Math.Abs(i - mine) <= 1)
				{
					userRanking.Add(row);
				}
			}
			for (int i = 0; i < before.Count && i < RANKING_TOP; i++)
			{
				beforeRanking.Add(ExportRanking(before[i], i + 1, 0, before[i].beforeBp));
			}
			int period = RankingPeriod(DateTime.UtcNow);
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> {
					{ "ranking_type", rankingType }, { "current_ranking", currentRanking },
					{ "current_user_ranking", userRanking }, { "before_ranking", beforeRanking },
					{ "current_start_time", RankingPeriodStart(period) }, { "current_end_time", RankingPeriodStart(period + 1) - 1 },
					{ "before_start_time", RankingPeriodStart(period - 1) }, { "before_end_time", RankingPeriodStart(period) - 1 },
				} },
			});
		}

		// 全国ランキングの今回と前回の自分の順位(圏外は 0)と、順位帯ごとの報酬
		private Dictionary<string, object> GetRankingRewardList(Player player, Dictionary<string, string> p)
		{
			List<object> rewards = new List<object>();
			foreach (int[] reward in RANKING_REWARDS)
			{
				rewards.Add(new Dictionary<string, object> {
					{ "rank_from", reward[0] }, { "rank_to", reward[1] },
					{ "rewards", new List<object> { new Dictionary<string, object> { { "item_id", reward[2] }, { "quantity", reward[3] } } } },
				});
			}
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> {
					{ "current_rank", RankedPlayers(player, 1, false).IndexOf(player) + 1 },
					{ "before_rank", RankedPlayers(player, 1, true).IndexOf(player) + 1 },
					{ "current_rewards", rewards }, { "before_rewards", rewards },
				} },
			});
		}

		//---------------- bomber news

		// 号は週ごと: 今週の号の番号(ホームの bomber_news バッジ. 変わるとホームが新聞を出す)
		private static int BomberNewsVersion()
		{
			return (int)(Now() / BOMBER_NEWS_WEEK);
		}

		// 今週の号と前の号. 一面は今月の bp の多いプレイヤー 2 人、ランクアップ欄はランクの上がったプレイヤー
		private Dictionary<string, object> GetBomberNews(Player player, Dictionary<string, string> p)
		{
			List<Player> top = new List<Player>(m_players.Values).FindAll(user => user.bp > 0);
			top.Sort((a, b) => b.bp - a.bp);
			List<Player> rankup = new List<Player>(m_players.Values).FindAll(user => user.rank > 1 && !top.GetRange(0, Math.Min(2, top.Count)).Contains(user));
			rankup.Sort((a, b) => b.rank - a.rank);
			List<object> headlineUsers = new List<object>();
			List<object> rankupUsers = new List<object>();
			for (int i = 0; i < top.Count && i < 2; i++)
			{
				headlineUsers.Add(ExportNewsUser(top[i], (i == 0 ? "今月のトップ！ " : "今月2位！ ") + top[i].bp + "BP"));
			}
			for (int i = 0; i < rankup.Count && i < BOMBER_NEWS_RANKUP_USERS; i++)
			{
				rankupUsers.Add(ExportNewsUser(rankup[i], "ランク" + rankup[i].rank));
			}
			List<object> issues = new List<object>();
			int version = BomberNewsVersion();
			for (int i = 0; i < BOMBER_NEWS_ISSUES; i++)
			{
				issues.Add(new Dictionary<string, object> {
					{ "id", version - i }, { "date", (version - i) * BOMBER_NEWS_WEEK },
					{ "headline_text", "ボンバー新聞 第" + (version - i) + "号" },
					{ "headline_user_list", headlineUsers }, { "rankup_user_list", rankupUsers },
				});
			}
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> { { "news_list", issues }, { "movie_url", m_url + "hint" } } },
			});
		}

		private static Dictionary<string, object> ExportNewsUser(Player user, string caption)
		{
			Avatar avatar = user.avatars.Find(a => a.selected) ?? user.avatars[0];
			return new Dictionary<string, object> {
				{ "player_id", user.playerId }, { "name", user.nickname }, { "user_rank", user.rank },
				{ "user_rank_type", user.RankType() }, { "user_rank_var", user.RankVar() }, { "avatar_id", avatar.avatarId },
				{ "avatar_asset_id", avatar.assetId }, { "caption", caption },
			};
		}

		//---------------- campaign

		// 開催中のキャンペーン: イベント(ホームのイベントボタンがウェブビューを開く)と練習
		private List<object> Campaigns()
		{
			long start = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeSeconds();
			return new List<object> {
				Campaign(CAMPAIGN_EVENT, "UI.Home.EventBg", m_url + "event", "UI.Home.EventButton", start),
				Campaign(CAMPAIGN_PRACTICE, string.Empty, string.Empty, string.Empty, start),
			};
		}

		private static Dictionary<string, object> Campaign(int kind, string value1, string value2, string value3, long start)
		{
			return new Dictionary<string, object> {
				{ "id", kind }, { "kind", kind }, { "description", string.Empty },
				{ "value1", value1 }, { "value2", value2 }, { "value3", value3 },
				{ "dayofweek", CAMPAIGN_ALL_DAYS }, { "hours", CAMPAIGN_ALL_HOURS }, { "start_minutes", 0 }, { "end_minutes", 59 },
				{ "minutes_flag", 0 }, { "repeat_start", start }, { "repeat_end", start + 365L * 24 * 60 * 60 },
				{ "priority", 0 }, { "enable", 1 },
			};
		}
	}
}
