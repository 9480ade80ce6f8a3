/*
 * Holds one ranking entry from the server: a long ranking id, the current and last rank, the
 * player's id and name, user rank fields, bp and an avatar asset id. Each is imported by
 * snake_case key before the base import.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class RankingData : ServerDataBase {
		/// <summary>
		/// ranking_id is the only value read with TryImportLong, and the other numbers are
		/// int-sized.
		/// </summary>
		public long rankingId;
		public int rank;
		public int lastRank;
		/// <summary>
		/// playerId is kept as a string here, unlike the int playerId of OnlineBattleUser.
		/// </summary>
		public string playerId = string.Empty;
		public string name = string.Empty;
		public int userRank;
		public int userRankType;
		public int userRankVar;
		public int bp;
		public int avatarAssetId;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportLong(dict, "ranking_id",     ref this.rankingId);
            TryImportInt(dict, "rank",          ref this.rank);
            TryImportInt(dict, "last_rank",     ref this.lastRank);
            TryImportString(dict, "player_id",  ref this.playerId);
            TryImportString(dict, "name",       ref this.name);
            TryImportInt(dict, "user_rank",     ref this.userRank);
            TryImportInt(dict, "user_rank_type",    ref this.userRankType);
            TryImportInt(dict, "user_rank_var",     ref this.userRankVar);
            TryImportInt(dict, "bp",            ref this.bp);
            TryImportInt(dict, "avatar_asset_id",    ref this.avatarAssetId);

            base.ExecuteImportDictionary(dict);
        }

        /// <summary>
        /// Every field goes back to its initializer value, 0 or the empty string, before the base
        /// clear runs.
        /// </summary>
        protected override void ExecuteClear()
        {
            this.rankingId      = 0;
            this.rank           = 0;
            this.lastRank       = 0;
            this.playerId       = string.Empty;
            this.name           = string.Empty;
            this.userRank       = 0;
            this.userRankType   = 0;
            this.userRankVar    = 0;
            this.bp             = 0;
            this.avatarAssetId  = 0;
            base.ExecuteClear();
        }
	}
}
