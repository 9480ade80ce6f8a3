// The stand-in for the game's server: single-player stages (stage.*). The stage list and each player's progress
// (ComBattleStageSelectSequence), a battle's begin and end with its hearts, items, slot, coins, stars and the next
// stage's unlock (GameLoadingSequence, ComBattleResultSequence), the continue (BomUIController.OpenContinuePopup)
// and the fortune (FortuneSequence).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
	public partial class WebApi
	{
		private const int STAGES_IN_SECTION = 10;		// ComBattleStageSelectSequence.NUM_STAGE
		private const int BONUS_STAGE_BASE = 9000;		// ボーナスステージは 9001 から (BomSequenceBase.BONUS_STAGE_ID_BASE)
		private const int COIN_VALUE = 10;				// アイテムのコイン 1 枚
		private const int COIN_BIG_VALUE = 50;			// 大きいコイン
		private const int SLOT_COIN = 10;				// スロットのコインの当たり 1 つ
		private const int TIME_BONUS = 10;				// クリアの評価 1 つごとのコイン
		private const int BOX_RATE = 20;				// クリアしたステージでプレゼントボックスが出る % (金はそのうちの 1/4)

		// BomType.END_STATUS
		private const int END_CLEAR = 1;
		private const int END_GAME_OVER = 2;
		private const int END_RETIRE = 3;

		// ComBattleStageDetailData.RULE_*
		private const int RULE_NORMAL = 1;
		private const int RULE_STAR = 2;
		private const int RULE_CROWN = 3;
		private const int RULE_ESCAPE = 4;

		// ステージの表 (サーバーの csv の代わり): { シーン, ルール, 制限時間(秒), スロット }. 載っていないステージはシーンがステージ ID と同じ
		// (AssetBundle/Stage/Data/Stage<id>, Stage/header_<id>. SCENES に無ければ通常のシーン 6〜9 をくりかえす)、通常ルールで 180 秒、スロットあり.
		// 爆弾ひとつで遊ぶ小さいシーン 10 はスロットなし. おめでとうの演出が出る 100 と 200 もそのシーン
		private static readonly Dictionary<int, int[]> STAGE_TABLE = new Dictionary<int, int[]> {
			{ 5, new[] { 5, RULE_CROWN, 90, 1 } },
			{ 10, new[] { 10, RULE_NORMAL, 60, 0 } },
			{ 11, new[] { 11, RULE_STAR, 90, 1 } },
			{ 12, new[] { 12, RULE_ESCAPE, 180, 1 } },
			{ 100, new[] { 10, RULE_NORMAL, 60, 0 } },
			{ 200, new[] { 10, RULE_NORMAL, 60, 0 } },
		};
		private static readonly int[] SCENES = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 36, 61, 76, 136 };
		// セクションの 10 番目(ステージ選択の object.bgVsBomber)はボンバー(EnemyBomberMan)と戦うシーン 20
		private const int VS_BOMBER_SCENE = 20;

		// BomType.ITEM_TYPE の名前 (play_data の item_details のキー)
		private const string ITEM_COIN = "COIN";
		private const string ITEM_COIN_BIG = "COIN_BIG";

		partial void AddStageCommands()
		{
			m_sessionCommands["stage.GetSectionData"] = GetSectionData;
			m_sessionCommands["stage.GetStageData"] = GetStageData;
			m_sessionCommands["stage.BeginBattle"] = BeginBattle;
			m_sessionCommands["stage.EndBattle"] = EndBattle;
			m_sessionCommands["stage.ContinueBattle"] = ContinueBattle;
			m_sessionCommands["stage.FortuneUsed"] = FortuneUsed;
		}

		// セクション(10 ステージごとの背景) offset から count 個
		private Dictionary<string, object> GetSectionData(Player player, Dictionary<string, string> p)
		{
			int offset = Int(p, "offset", -1);
			int count = Int(p, "count", 0);
			if (offset < 0 || count <= 0)
			{
				return Error(ResultCode.USER_ERROR, "BAD_PARAMS", "ステージの情報を読めませんでした。", "offset: " + offset + ", count: " + count);
			}
			List<object> sections = new List<object>();
			for (int sectionId = offset + 1; sectionId <= offset + count && SectionFirstStage(sectionId) <= player.MaxStage; sectionId++)
			{
				sections.Add(new Dictionary<string, object> { { "section_id", sectionId }, { "fg", 1 }, { "bg", 1 } });
			}
			return StageOk(player, new Dictionary<string, object> { { "section_list", sections } });
		}

		// セクションのステージと、そのプレイヤーの記録
		private Dictionary<string, object> GetStageData(Player player, Dictionary<string, string> p)
		{
			List<int> sectionIds;
			try
			{
				sectionIds = JsonSerializer.Deserialize<List<int>>(Get(p, "section_id_list") ?? "null");
			}
			catch (JsonException)
			{
				sectionIds = null;
			}
			if (sectionIds == null || sectionIds.Count == 0)
			{
				return Error(ResultCode.USER_ERROR, "BAD_PARAMS", "ステージの情報を読めませんでした。", "section_id_list: " + Get(p, "section_id_list"));
			}
			List<object> stages = new List<object>();
			foreach (int sectionId in sectionIds)
			{
				for (int stageId = SectionFirstStage(sectionId); stageId < SectionFirstStage(sectionId + 1) && stageId <= player.MaxStage; stageId++)
				{
					if (stageId >= 1)
					{
						stages.Add(StageData(player, stageId));
					}
				}
			}
			return StageOk(player, new Dictionary<string, object> {
				{ "stage_data", stages },
				{ "unlocked_count", player.lastUnlockedStage },
				{ "start_index", SectionFirstStage(sectionIds[0]) },
				{ "last_unlocked", player.lastUnlockedStage },
			});
		}

		private Dictionary<string, object> BeginBattle(Player player, Dictionary<string, string> p)
		{
			int stageId = Int(p, "stage_id", 0);
			bool bonus = IsBonusStage(stageId);
			if (!bonus && (stageId < 1 || stageId > player.MaxStage))
			{
				return Error(ResultCode.USER_ERROR, "STAGE_NOT_FOUND", "このステージはありません。", "stage_id: " + stageId);
			}
			if (!bonus && stageId > player.lastUnlockedStage)
			{
				return Error(ResultCode.USER_ERROR, "STAGE_LOCKED", "このステージはまだ遊べません。", "stage_id: " + stageId + ", last_unlocked_stage: " + player.lastUnlockedStage);
			}
			bool useGlass = !bonus && Get(p, "use_glasses") == "true";
			bool useBarrier = !bonus && Get(p, "use_barrier") == "true";
			bool useSpecialSlot = !bonus && Get(p, "use_spslot") == "true";
			int heart = bonus ? 0 : 1;
			int stars = (int)SERVER_PARAMS["bonus_stage_star"];
			long now = Now();

			// ComBattleBeginData.ERROR_*
			int errorCode = 0;
			if (player.GetHeart(now) < heart)
			{
				errorCode = 1;
			}
			else if (useGlass && (player.glasses <= 0 || !IsUnlocked(player, "com_glasses_uls")))
			{
				errorCode = 2;
			}
			else if (useSpecialSlot && (player.specialSlotTicket <= 0 || !IsUnlocked(player, "com_slot_uls")))
			{
				errorCode = 3;
			}
			else if (useBarrier && (player.barrier <= 0 || !IsUnlocked(player, "com_barrier_uls")))
			{
				errorCode = 4;
			}
			else if (player.avatars.Exists(a => a.selected && a.expire != 0 && a.expire < now))
			{
				errorCode = 5;
			}
			else if (bonus && player.bonusStarTotal - player.bonusStarUsed < stars)
			{
				errorCode = 6;
			}
			if (errorCode != 0)
			{
				return StageOk(player, new Dictionary<string, object> { { "error_cd", errorCode } });
			}

			player.UseHeart(heart, now);
			player.glasses -= useGlass ? 1 : 0;
			player.barrier -= useBarrier ? 1 : 0;
			player.specialSlotTicket -= useSpecialSlot ? 1 : 0;
			if (bonus)
			{
				player.bonusStarUsed += stars;
			}
			else
			{
				RecordOf(player, stageId).challenge++;
			}

			// スロット: SlotResultData のアイテム ID (10 以下ははずれ, 11 炎, 12 ボム, 13 スピード, 14 コイン). スペシャルスロットは全部当たり
			int[] reels = new int[3];
			if (useSpecialSlot || (!bonus && StageRow(stageId).slotEnable != 0 && IsUnlocked(player, "com_slot_uls")))
			{
				for (int i = 0; i < reels.Length; i++)
				{
					reels[i] = useSpecialSlot ? m_random.Next(11, 15) : m_random.Next(1, 15);
				}
			}
			int[] hits = new int[15];
			foreach (int reel in reels)
			{
				hits[reel]++;
			}
			// プレゼントボックス (InsertBoxEvent が箱をソフトブロックに入れる): 1 箱, 2 金の箱. クリアしたことのあるステージだけ
			int box = (!bonus && RecordOf(player, stageId).clear > 0) ? m_random.Next(100) : 100;
			// ボンバーとの遭遇 (GameSequence.Task_EntryBomEnemy が最後の EnemyBomberMan をそのアバターに替えてカットインを出す):
			// ボンバーのいるシーンで avatar_encount_percent の確率. 出会うのは今日のたすけで出たアバター、まだなければその候補から 1 人
			int bomEnemy = 0;
			if (!bonus && StageRow(stageId).sceneId == VS_BOMBER_SCENE && m_random.Next(100) < player.AvatarEncountPercent)
			{
				bomEnemy = (player.fortuneAvatarId != 0) ? player.fortuneAvatarId : DrawFortuneAvatar(player);
			}
			player.battle = new Battle { stageId = stageId, bonus = bonus, heart = heart, slotCoin = hits[14] * SLOT_COIN };
			player.endGuid = null;
			player.endResult = null;
			return StageOk(player, new Dictionary<string, object> {
				{ "error_cd", 0 },
				{ "use_glass", useGlass },
				{ "use_spslot", useSpecialSlot },
				{ "slot_result", new Dictionary<string, object> { { "reel1", reels[0] }, { "reel2", reels[1] }, { "reel3", reels[2] } } },
				{ "slot_values", new Dictionary<string, object> { { "coin", player.battle.slotCoin }, { "fire", hits[11] }, { "bomb", hits[12] }, { "speed", hits[13] } } },
				{ "bom_enemy", bomEnemy },
				{ "box_rare", (box < BOX_RATE / 4) ? 2 : (box < BOX_RATE) ? 1 : 0 },
			});
		}

		// バトルの終わり: play_data からコイン、評価(星)、ベストタイム、次のステージの解放を決める.
		// 同じ request_guid の再送には同じ答えを返す(二度数えない)
		private Dictionary<string, object> EndBattle(Player player, Dictionary<string, string> p)
		{
			string guid = Get(p, "request_guid");
			if (guid != null && guid == player.endGuid)
			{
				return StageOk(player, new Dictionary<string, object>(player.endResult));
			}
			Battle battle = player.battle;
			if (battle == null)
			{
				return Error(ResultCode.USER_ERROR, "NO_BATTLE", "バトルが始まっていません。", "request_guid: " + guid);
			}
			int endStatus = Int(p, "end_status", 0);
			int playTime;
			Dictionary<string, int> items;
			if ((endStatus != END_CLEAR && endStatus != END_GAME_OVER && endStatus != END_RETIRE) || !ReadPlayData(Get(p, "play_data"), out playTime, out items))
			{
				return Error(ResultCode.USER_ERROR, "BAD_PARAMS", "バトルの結果を読めませんでした。", "end_status: " + endStatus + ", play_data: " + Get(p, "play_data"));
			}
			int itemCoin;
			int bigCoin;
			items.TryGetValue(ITEM_COIN, out itemCoin);
			items.TryGetValue(ITEM_COIN_BIG, out bigCoin);
			itemCoin = itemCoin * COIN_VALUE + bigCoin * COIN_BIG_VALUE;

			bool clear = (endStatus == END_CLEAR);
			int grade = 0;
			int bestTime = 0;
			bool isBestTime = false;
			bool onlineUnlock = false;
			int slotCoin = 0;
			if (!battle.bonus)
			{
				StageRecord record = RecordOf(player, battle.stageId);
				if (clear)
				{
					StageInfo row = StageRow(battle.stageId);
					grade = (playTime <= row.evaluateTime3 * 1000) ? 3 : (playTime <= row.evaluateTime2 * 1000) ? 2 : 1;
					record.clear++;
					record.g1 += (grade == 1) ? 1 : 0;
					record.g2 += (grade == 2) ? 1 : 0;
					record.g3 += (grade == 3) ? 1 : 0;
					player.bonusStarTotal += Math.Max(grade - record.clearRank, 0);
					record.clearRank = Math.Max(grade, record.clearRank);
					isBestTime = (record.bestTime == 0 || playTime < record.bestTime);
					record.bestTime = isBestTime ? playTime : record.bestTime;
					if (battle.stageId == player.lastUnlockedStage && player.lastUnlockedStage < player.MaxStage)
					{
						player.lastUnlockedStage++;
						onlineUnlock = (player.lastUnlockedStage == (int)SERVER_PARAMS["com_online_uls"] + 1);
					}
					slotCoin = battle.slotCoin;
					// 勝てばハートは戻る
					player.UseHeart(-battle.heart, Now());
				}
				else
				{
					record.miss++;
				}
				bestTime = record.bestTime;
			}
			int timeBonus = grade * TIME_BONUS;
			int coinBefore = player.coin;
			player.AddCoin(itemCoin + slotCoin + timeBonus);

			Dictionary<string, object> result = new Dictionary<string, object> {
				{ "error_cd", 0 },
				{ "play_time", playTime },
				{ "best_time", bestTime },
				{ "is_best_time", isBestTime },
				{ "grade", grade },
				{ "coin", itemCoin + slotCoin + timeBonus },
				{ "coin_before", coinBefore },
				{ "coin_details", new Dictionary<string, object> { { "slot", slotCoin }, { "item", itemCoin }, { "time_bonus", timeBonus }, { "avatar_bonus", 0 } } },
				{ "online_unlock", onlineUnlock },
				{ "avatar_state", 0 },
				{ "movie_url", string.Empty },
			};
			player.battle = null;
			player.endGuid = guid;
			player.endResult = result;
			return StageOk(player, new Dictionary<string, object>(result));
		}

		// 負けたバトルをダイヤで続ける
		private Dictionary<string, object> ContinueBattle(Player player, Dictionary<string, string> p)
		{
			int stageId = Int(p, "stage_id", 0);
			if (player.battle == null || player.battle.stageId != stageId)
			{
				return Error(ResultCode.USER_ERROR, "NO_BATTLE", "バトルが始まっていません。", "stage_id: " + stageId);
			}
			int price = (int)SERVER_PARAMS["continue_diamond"];
			if (player.diamondFree + player.diamondPaid < price)
			{
				return StageOk(player, new Dictionary<string, object> { { "error_cd", 1 } });
			}
			// 無料のダイヤから使う
			int free = Math.Min(player.diamondFree, price);
			player.diamondFree -= free;
			player.diamondPaid -= price - free;
			player.battle.continues++;
			return StageOk(player, new Dictionary<string, object> { { "error_cd", 0 } });
		}

		// 今日のたすけ: コインで、ルーレットの候補から 1 人
		private Dictionary<string, object> FortuneUsed(Player player, Dictionary<string, string> p)
		{
			int price = (int)SERVER_PARAMS["fortune_coin"];
			if (player.coin < price)
			{
				return StageOk(player, new Dictionary<string, object> { { "error_cd", 1 } });
			}
			player.coin -= price;
			player.fortuneAvatarId = DrawFortuneAvatar(player);
			return StageOk(player, new Dictionary<string, object> { { "error_cd", 0 }, { "fortune_avatar_id", player.fortuneAvatarId } });
		}

		// ルーレットと同じ候補(最初のアバターは除く。発見済み(持っている)か bom_group 2)から 1 人. いなければ 0
		private int DrawFortuneAvatar(Player player)
		{
			List<int> avatars = new List<int>(Player.AvatarIds).FindAll(id => id != 1 && (Player.Catalogue(id).bomGroup == 2 || player.avatars.Exists(a => a.avatarId == id)));
			return avatars.Count > 0 ? avatars[m_random.Next(avatars.Count)] : 0;
		}

		//---------------- stages

		private Dictionary<string, object> StageOk(Player player, Dictionary<string, object> commandResult)
		{
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportStageProfile(RankingExpire()) },
				{ "command_result", commandResult },
			});
		}

		private Dictionary<string, object> StageData(Player player, int stageId)
		{
			StageInfo row = StageRow(stageId);
			StageRecord record;
			player.stages.TryGetValue(stageId, out record);
			Dictionary<string, object> stage = new Dictionary<string, object> {
				{ "stage_id", stageId },
				{ "stage_name", string.Empty },
				{ "section_id", (stageId - 1) / STAGES_IN_SECTION + 1 },
				{ "scene_id", row.sceneId },
				{ "rule", row.rule },
				{ "limit_time", row.limitTime },
				{ "slot_enable", row.slotEnable },
				{ "evaluate_time3", row.evaluateTime3 },
				{ "evaluate_time2", row.evaluateTime2 },
				{ "evaluate_time1", row.limitTime },
				{ "heart", 1 },
				{ "fire_radar_enable", 0 },
				{ "difficulty", 0 },
				{ "bom_enemy_int", 0 },
				{ "seed", 0 },
				{ "enemies", 0 },
				{ "unlocked", stageId <= player.lastUnlockedStage },
				{ "is_New", stageId == player.lastUnlockedStage && record == null },
			};
			if (record != null)
			{
				stage["stage_user_data"] = record.Export();
			}
			return stage;
		}

		// 表の行. 星 3 つは制限時間の 1/3 まで、2 つは 2/3 までのクリア
		private static StageInfo StageRow(int stageId)
		{
			int[] row;
			if (!STAGE_TABLE.TryGetValue(stageId, out row))
			{
				row = new[] { Array.IndexOf(SCENES, stageId) >= 0 ? stageId : (stageId % STAGES_IN_SECTION == 0) ? VS_BOMBER_SCENE : 6 + stageId % 4, RULE_NORMAL, 180, 1 };
			}
			return new StageInfo { sceneId = row[0], rule = row[1], limitTime = row[2], slotEnable = row[3], evaluateTime3 = row[2] / 3, evaluateTime2 = row[2] * 2 / 3 };
		}

		private class StageInfo
		{
			public int sceneId;
			public int rule;
			public int limitTime;
			public int slotEnable;
			public int evaluateTime3;
			public int evaluateTime2;
		}

		private static StageRecord RecordOf(Player player, int stageId)
		{
			StageRecord record;
			if (!player.stages.TryGetValue(stageId, out record))
			{
				record = new StageRecord();
				player.stages[stageId] = record;
			}
			return record;
		}

		private static bool IsBonusStage(int stageId)
		{
			return stageId > BONUS_STAGE_BASE && stageId <= BONUS_STAGE_BASE + (int)SERVER_PARAMS["bonus_stage_max"];
		}

		// *_uls のステージをクリアしていれば使える (BomUIComponent.Is*Unlocked)
		private static bool IsUnlocked(Player player, string uls)
		{
			return player.lastUnlockedStage > (int)SERVER_PARAMS[uls];
		}

		private static int SectionFirstStage(int sectionId)
		{
			return (sectionId - 1) * STAGES_IN_SECTION + 1;
		}

		// BattleResultData.ExportComBattleResult: play_time (ミリ秒) と item_details (アイテムの名前ごとの数)
		private static bool ReadPlayData(string json, out int playTime, out Dictionary<string, int> items)
		{
			playTime = 0;
			items = new Dictionary<string, int>();
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json ?? "null"))
				{
					JsonElement playData = document.RootElement;
					JsonElement value;
					if (playData.ValueKind != JsonValueKind.Object || !playData.TryGetProperty("play_time", out value) || !value.TryGetInt32(out playTime) || playTime < 0)
					{
						return false;
					}
					if (playData.TryGetProperty("item_details", out value) && value.ValueKind == JsonValueKind.Object)
					{
						foreach (JsonProperty item in value.EnumerateObject())
						{
							int num;
							items[item.Name] = item.Value.TryGetInt32(out num) ? num : 0;
						}
					}
					return true;
				}
			}
			catch (JsonException)
			{
				return false;
			}
		}

		private static int Int(Dictionary<string, string> p, string name, int defaultValue)
		{
			int value;
			return int.TryParse(Get(p, name), out value) ? value : defaultValue;
		}
	}
}
