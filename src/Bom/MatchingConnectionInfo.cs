/*
 * Gathers what the server sends for matching: a connection endpoint, the user's battle score, the
 * current rank's conditions, bet and rank-reward lists, a required-BP list, and coin and ticket
 * costs. Each nested type imports and clears only its own fields. The outer import fills the three
 * nested objects, then the two costs, then the three lists, and finally the base class. GetBetList
 * later filters the imported bets by a rank.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class MatchingConnectionInfo : ServerDataBase {

		[System.Serializable]
		public class ConnectionInfo : ServerDataBase {

			public int serverId;
			/// <summary>
			/// Both address strings and a host name are kept side by side, and nothing in this
			/// class chooses between them.
			/// </summary>
			public string addressV4 = string.Empty;
			public string addressV6 = string.Empty;
			public string host = string.Empty;
			public int port;

            protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
            {
                TryImportInt(dict, "server_id", ref this.serverId);
                TryImportString(dict, "address_v4", ref this.addressV4);
                TryImportString(dict, "address_v6", ref this.addressV6);
                TryImportString(dict, "host", ref this.host);
                TryImportInt(dict, "port", ref this.port);

                base.ExecuteImportDictionary(dict);
            }

            protected override void ExecuteClear()
            {
                this.serverId = 0;
                this.addressV4  = string.Empty;
                this.addressV6  = string.Empty;
                this.host = string.Empty;
                this.port = 0;

                base.ExecuteClear();
            }
		}

		[System.Serializable]
		public class UserBattleScore : ServerDataBase {
			public int rankingGroupId;
			/// <summary>
			/// Starts at the same FromUnixTime(0) value that ExecuteClear restores, so an unset
			/// score and a cleared score look alike.
			/// </summary>
			public DateTime rankingGroupExpire = BomWebApi.FromUnixTime(0);
			public int bp;
			public int bpTotal;
			public int flags;
			public int flagsTotal;
			public int todayWins;
			public int wins;
			/// <summary>
			/// The plain, raw and max variants of wins and losses are separate server keys, and
			/// none of them is derived from another here.
			/// </summary>
			public int winsRaw;
			public int winsMax;
			public int losses;
			public int lossesRaw;
			public int lossesMax;

            protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
            {
                TryImportInt(dict,      "ranking_group_id",     ref this.rankingGroupId);
                TryImportDateTime(dict, "ranking_group_expire", ref this.rankingGroupExpire);
                TryImportInt(dict,      "bp",       ref this.bp);
                TryImportInt(dict,      "bp_total", ref this.bpTotal);
                TryImportInt(dict,      "flags",        ref this.flags);
                TryImportInt(dict,      "flags_total", ref this.flagsTotal);
                TryImportInt(dict,      "today_wins",   ref this.todayWins);
                TryImportInt(dict,      "wins",         ref this.wins);
                TryImportInt(dict,      "wins_raw",     ref this.winsRaw);
                TryImportInt(dict,      "wins_max",     ref this.winsMax);
                TryImportInt(dict,      "losses",     ref this.losses);
                TryImportInt(dict,      "losses_raw",       ref this.lossesRaw);
                TryImportInt(dict,      "losses_max",       ref this.lossesMax);
                base.ExecuteImportDictionary(dict);
            }

            /// <summary>
            /// Every counter returns to 0 and the expiry returns to its initial value, mirroring
            /// the field initializers.
            /// </summary>
            protected override void ExecuteClear()
            {
                this.rankingGroupId = 0;
                this.rankingGroupExpire = BomWebApi.FromUnixTime(0);
                this.bp = 0;
                this.bpTotal = 0;
                this.flags = 0;
                this.flagsTotal = 0;
                this.todayWins = 0;
                this.wins   = 0;
                this.winsRaw  = 0;
                this.winsMax  = 0;
                this.losses = 0;
                this.lossesRaw = 0;
                this.lossesMax = 0;
                base.ExecuteClear();
            }
		}

		[System.Serializable]
		public class RankCondition : ServerDataBase {
			public int currentRank;
			/// <summary>
			/// up and down are imported as strings, unlike the numeric thresholds beside them, and
			/// they clear to the empty string.
			/// </summary>
			public string up = string.Empty;
			public string down = string.Empty;
			public int upBp;
			public int upFlag;
			public int getWinsPerFlag;
			public int lostLossesPerFlag;


            protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
            {
                TryImportInt(dict,      "current_rank",             ref this.currentRank);
                TryImportString(dict,   "up",                       ref this.up);
                TryImportString(dict,   "down",                     ref this.down);
                TryImportInt(dict,      "up_bp",                    ref this.upBp);
                TryImportInt(dict,      "up_flag",                  ref this.upFlag);
                TryImportInt(dict,      "get_wins_per_flag",        ref this.getWinsPerFlag);
                TryImportInt(dict,      "lost_losses_per_flag",     ref this.lostLossesPerFlag);
                base.ExecuteImportDictionary(dict);
            }

            protected override void ExecuteClear()
            {
                this.currentRank         = 0;
                this.up                  = string.Empty;
                this.down                = string.Empty;
                this.upBp                = 0;
                this.upFlag              = 0;
                this.getWinsPerFlag      = 0;
                this.lostLossesPerFlag   = 0;
                base.ExecuteClear();
            }
		}

		[System.Serializable]
		public class PlayerRankAchievement : ServerDataBase {

			/// <summary>
			/// Each entry pairs a rank with an item id, a detail id and a quantity, and these
			/// entries fill playerRankAchievements.
			/// </summary>
			public int rank;
			public int itemId;
			public int detailId;
			public int quantity;
            protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
            {
                TryImportInt(dict, "rank",      ref this.rank);
                TryImportInt(dict, "item_id",    ref this.itemId);
                TryImportInt(dict, "detail_id", ref this.detailId);
                TryImportInt(dict, "quantity",  ref this.quantity);
                base.ExecuteImportDictionary(dict);
            }

            protected override void ExecuteClear()
            {
                this.rank       = 0;
                this.itemId     = 0;
                this.detailId   = 0;
                this.quantity   = 0;
                base.ExecuteClear();
            }
		}

		/// <summary>
		/// Filled from bet_list. The rankFrom and rankTo of each entry drive GetBetList.
		/// </summary>
		public List<BetInfo> betList = new List<BetInfo>();
		/// <summary>
		/// These three nested objects start out null, and ExecuteClear sets them back to null
		/// rather than clearing them in place, so readers must null-check them.
		/// </summary>
		public ConnectionInfo connectionInfo;
		public UserBattleScore userBattleScore;
		public RankCondition rankCondition;
		/// <summary>
		/// Unlike the nested objects, the lists keep their instances, because ExecuteClear empties
		/// them in place.
		/// </summary>
		public List<PlayerRankAchievement> playerRankAchievements = new List<PlayerRankAchievement>();
		public List<RequireBp> requireBpList = new List<RequireBp>();
		public int coinNeeded;
		public int ticketNeeded;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportObject<ConnectionInfo>(dict,       "connection_info", ref this.connectionInfo);
            TryImportObject<UserBattleScore>(dict,    "user_battle_score",      ref this.userBattleScore);
            TryImportObject<RankCondition>(dict,          "rank_condition",       ref this.rankCondition);
            // coin_needed and ticket_needed are plain ints that ExecuteClear sets back to 0.
            TryImportInt(dict,    "coin_needed",      ref this.coinNeeded);
            TryImportInt(dict,    "ticket_needed",    ref this.ticketNeeded);

            TryImportObjectList<BetInfo>(dict,                   "bet_list",                   ref this.betList);
            TryImportObjectList<PlayerRankAchievement>(dict,     "player_rank_achievements",   ref this.playerRankAchievements);
            TryImportObjectList<RequireBp>(dict,                 "require_bp_list",            ref this.requireBpList);

            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.connectionInfo = null;
            this.userBattleScore = null;
            this.rankCondition   = null;
            this.coinNeeded   = 0;
            this.ticketNeeded = 0;
            this.betList .Clear();
            this.playerRankAchievements.Clear();
            this.requireBpList.Clear();
            base.ExecuteClear();
        }

        /// <summary>
        /// Returns a new list of the bets whose half-open range [rankFrom, rankTo) contains rank,
        /// kept in betList order. For rankFrom 3 and rankTo 6, ranks 3, 4 and 5 match and 6 does
        /// not. When nothing matches, an empty list comes back rather than null, and changes to the
        /// result do not touch betList.
        /// </summary>
        public List<BetInfo> GetBetList(int rank) {
            var result = new List<BetInfo>();
            foreach(var item in this.betList) {
                // A bet whose rankTo equals its rankFrom matches no rank at all, and bets with
                // overlapping ranges can both be returned.
                if ( item.rankFrom <= rank && rank < item.rankTo ) {
                    result.Add(item);
                }
            }

            return result;
        }
	}
}
