// The stand-in server's online battle: the matching and battle socket servers (started with the web API, on 127.0.0.1,
// on ports the system picks, handed to the client in GetMatchingConnectionInfo and in the matching group), and the
// web API's onlinebattle.* commands, answered from the player's battle points, rank, tickets and coins and from the
// results the battle server recorded.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Garvetra.Bom.Net.Battle;

namespace GameServer
{
	public partial class WebApi
	{
		private const int BP_PER_RANK = 100;			// ランクが上がるのに要る BP
		private const int RANK_MAX = 10;				// NetBattleResultSequence は 10 を最後のランクとする
		private const int WIN_BP = 30;
		private const int LOSE_BP = 5;
		private const int DUMMY_BP = 10;				// 体験バトル
		private const int DUMMY_KILL_BP = 10;

		private BattleServer m_battleServer;
		private MatchingServer m_matchingServer;
		private readonly Dictionary<ulong, List<BattleRecord>> m_battles = new Dictionary<ulong, List<BattleRecord>>();	// room_id ごと

		public BattleServer BattleServer { get { return m_battleServer; } }

		partial void AddBattleCommands()
		{
			m_battleServer = new BattleServer(this);
			m_matchingServer = new MatchingServer(this, m_battleServer);
			Console.WriteLine("GameServer: matching on 127.0.0.1:" + m_matchingServer.Port + ", battle on 127.0.0.1:" + m_battleServer.Port);
			m_sessionCommands["onlinebattle.GetMatchingConnectionInfo"] = GetMatchingConnectionInfo;
			m_sessionCommands["onlinebattle.GetResult"] = GetResult;
			m_sessionCommands["onlinebattle.GetDummyResult"] = GetDummyResult;
			m_sessionCommands["system.WriteLog"] = WriteLog;
		}

		/// <summary>The signed-in player of a web API session (the sockets authenticate with it)</summary>
		public Player FindSession(string ssid)
		{
			lock (m_sessions)
			{
				Player player;
				return ssid != null && m_sessions.TryGetValue(ssid, out player) ? player : null;
			}
		}

		/// <summary>A battle's end, from the battle server: each player's result waits for onlinebattle.GetResult</summary>
		public void RecordBattle(ulong roomId, List<BattleRecord> records)
		{
			lock (m_battles)
			{
				m_battles[roomId] = records;
				foreach (BattleRecord record in records)
				{
					record.player.battleRoomId = roomId;
				}
			}
		}

		// オンライン対戦は com_online_uls のステージをクリアしてから
		private Dictionary<string, object> GetMatchingConnectionInfo(Player player, Dictionary<string, string> p)
		{
			if (player.lastUnlockedStage <= (int)SERVER_PARAMS["com_online_uls"])
			{
				return Error(ResultCode.USER_ERROR, "NOT_UNLOCKED", "オンライン対戦はまだ遊べません。", "last_unlocked_stage: " + player.lastUnlockedStage);
			}
			List<object> requireBp = new List<object>();
			for (int rank = 1; rank <= RANK_MAX; ++rank)
			{
				requireBp.Add(new Dictionary<string, object> { { "rank", rank }, { "min", (rank - 1) * BP_PER_RANK }, { "max", rank * BP_PER_RANK - 1 } });
			}
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> {
					{ "connection_info", new Dictionary<string, object> {
						{ "server_id", 1 }, { "address_v4", "127.0.0.1" }, { "host", "127.0.0.1" }, { "port", (int)m_matchingServer.Port },
					} },
					{ "user_battle_score", player.ExportBattleScore() },
					{ "rank_condition", new Dictionary<string, object> {
						{ "current_rank", player.rank }, { "up_bp", player.rank * BP_PER_RANK },
					} },
					{ "bet_list", new List<object> {
						new Dictionary<string, object> { { "bet_id", 1 }, { "coin", 0 }, { "scale", 1.0 }, { "rank_from", 1 }, { "rank_to", RANK_MAX + 1 } },
						new Dictionary<string, object> { { "bet_id", 2 }, { "coin", (int)SERVER_PARAMS["on_coin"] }, { "scale", 2.0 }, { "rank_from", 1 }, { "rank_to", RANK_MAX + 1 } },
					} },
					{ "require_bp_list", requireBp },
					{ "player_rank_achievements", new List<object>() },
					{ "coin_needed", (int)SERVER_PARAMS["on_coin"] },
					{ "ticket_needed", (int)SERVER_PARAMS["on_ticket"] },
				} },
			});
		}

		// 対戦の結果: 勝てば WIN_BP, 負けても LOSE_BP. 参加料はチケットがあればチケット、なければコイン
		private Dictionary<string, object> GetResult(Player player, Dictionary<string, string> p)
		{
			ulong roomId;
			ulong.TryParse(Get(p, "room_id"), out roomId);
			if (roomId == 0) { roomId = player.battleRoomId; }	// ログイン時の再送は room_id 0
			List<BattleRecord> records;
			BattleRecord mine = null;
			lock (m_battles)
			{
				if (m_battles.TryGetValue(roomId, out records))
				{
					mine = records.Find(r => r.player == player);
				}
			}
			if (mine == null || player.battleRoomId != roomId)
			{
				return Error(ResultCode.USER_ERROR, "RESULT_NOT_FOUND", "対戦の結果がありません。", "room_id: " + roomId);
			}
			Dictionary<string, object> result = player.Before();
			if (player.battleTicket >= (int)SERVER_PARAMS["on_ticket"])
			{
				player.battleTicket -= (int)SERVER_PARAMS["on_ticket"];
			}
			else
			{
				player.coin = Math.Max(0, player.coin - (int)SERVER_PARAMS["on_coin"]);
			}
			int bp = mine.result == BattleResultType.WIN ? WIN_BP : LOSE_BP;
			if (mine.result == BattleResultType.WIN) { player.wins++; } else if (mine.result != BattleResultType.DRAW) { player.losses++; }
			player.AddBp(bp, BP_PER_RANK, RANK_MAX);
			player.battleRoomId = 0;
			player.After(result, roomId, (int)mine.result, mine.playTime, mine.kills, bp);
			List<object> users = new List<object>();
			foreach (BattleRecord record in records)
			{
				users.Add(record.Export());
			}
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "online_battle_result", result }, { "online_battle_users", users } } },
			});
		}

		// クライアントのログ(体験バトルの開始 "Training" + 回数 など): プレイヤーごとに残す
		private Dictionary<string, object> WriteLog(Player player, Dictionary<string, string> p)
		{
			string key = Get(p, "log_key");
			if (string.IsNullOrEmpty(key))
			{
				return Error(ResultCode.USER_ERROR, "BAD_LOG_KEY", "ログを記録できませんでした。", "log_key");
			}
			player.logs.Add(key);
			return Ok(new Dictionary<string, object>());
		}

		// 体験バトル(CPU 相手)の結果: 倒した数に応じた BP
		private Dictionary<string, object> GetDummyResult(Player player, Dictionary<string, string> p)
		{
			int kills = 0;
			int playTime = 0;
			string playData = Get(p, "play_data");
			if (playData == null)
			{
				return Error(ResultCode.USER_ERROR, "BAD_PLAY_DATA", "対戦の結果がありません。", "play_data");
			}
			using (JsonDocument document = JsonDocument.Parse(playData))
			{
				JsonElement details;
				if (document.RootElement.TryGetProperty("enemy_kill_details", out details) && details.ValueKind == JsonValueKind.Object)
				{
					foreach (JsonProperty kill in details.EnumerateObject())
					{
						kills += kill.Value.GetInt32();
					}
				}
				JsonElement time;
				if (document.RootElement.TryGetProperty("play_time", out time)) { playTime = time.GetInt32(); }
			}
			Dictionary<string, object> result = player.Before();
			int bp = DUMMY_BP + DUMMY_KILL_BP * kills;
			player.AddBp(bp, BP_PER_RANK, RANK_MAX);
			player.After(result, 0, (int)(kills > 0 ? BattleResultType.WIN : BattleResultType.LOSE), playTime, kills, bp);
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "online_battle_result", result }, { "online_battle_users", new List<object>() } } },
			});
		}
	}

	// One player's line of a battle's results
	public class BattleRecord
	{
		public Player player;
		public int playerIndex;
		public BattleResultType result;
		public int battleRank;
		public int playTime;
		public int kills;

		public Dictionary<string, object> Export()
		{
			Avatar avatar = player.avatars.Find(a => a.selected) ?? player.avatars[0];
			return new Dictionary<string, object> {
				{ "player_id", long.Parse(player.playerId) }, { "rank", player.rank }, { "name", player.nickname },
				{ "avatar_id", avatar.avatarId }, { "avatar_asset_id", avatar.assetId }, { "level", avatar.level },
				{ "player_index", playerIndex }, { "battle_result", (int)result }, { "play_time", playTime },
				{ "battle_rank", battleRank }, { "kills", kills }, { "rank_type", player.RankType() }, { "rank_var", player.RankVar() }, { "icon_id", 0 },
			};
		}
	}
}
