// The stand-in server's player: online battle points, rank, wins and losses, and the battle whose result waits
// for onlinebattle.GetResult (the client asks again at the next login while it waits).
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		public int bp;
		public int bpTotal;
		public int wins;
		public int losses;
		public ulong battleRoomId;		// 結果を受け取っていない対戦(なければ 0)
		public List<string> logs = new List<string>();	// system.WriteLog

		public Dictionary<string, object> ExportBattleScore()
		{
			return new Dictionary<string, object> {
				{ "bp", bp }, { "bp_total", bpTotal }, { "wins", wins }, { "wins_raw", wins }, { "losses", losses }, { "losses_raw", losses },
			};
		}

		public void AddBp(int add, int bpPerRank, int rankMax)
		{
			bp += add;
			bpTotal += add;
			rank = System.Math.Min(rankMax, 1 + bpTotal / bpPerRank);
		}

		// ランクの名前(種類と段): ランク r は種類 1 (クラス) の 11 - r 段 (NetBattleResultSequence の表示と同じ)
		public int RankType() { return 1; }
		public int RankVar() { return 11 - rank; }

		// 結果の前後の値(OnlineBattleResult の before_* / after_*)
		public Dictionary<string, object> Before()
		{
			return new Dictionary<string, object> {
				{ "before_rank", rank }, { "before_rank_type", RankType() }, { "before_rank_var", RankVar() }, { "before_coin", coin }, { "before_battle_ticket", battleTicket },
				{ "before_bp", bp }, { "before_bp_total", bpTotal }, { "before_wins", wins }, { "before_losses", losses },
			};
		}

		public void After(Dictionary<string, object> result, ulong roomId, int resultType, int playTime, int kills, int bpGot)
		{
			result["room_id"] = (long)roomId;
			result["result_type"] = resultType;
			result["play_time"] = playTime;
			result["kills"] = kills;
			result["bp_total"] = bpGot;
			result["after_rank"] = rank;
			result["after_rank_type"] = RankType();
			result["after_rank_var"] = RankVar();
			result["after_coin"] = coin;
			result["after_battle_ticket"] = battleTicket;
			result["after_bp"] = bp;
			result["after_bp_total"] = bpTotal;
			result["after_wins"] = wins;
			result["after_losses"] = losses;
		}
	}
}
