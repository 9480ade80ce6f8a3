/*
 * Holds one participant of an online battle as sent by the server: ids, name, level, placement and
 * result figures, kills, rank fields and icon. Each is imported by snake_case key and reset to
 * zero or the empty string on clear.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class OnlineBattleUser : ServerDataBase {
		/// <summary>
		/// playerId is an int here, whereas RankingData keeps its playerId as a string.
		/// </summary>
		public int playerId;
		public int rank;
		public string name = string.Empty;
		/// <summary>
		/// avatarId and avatarAssetId are separate keys, and only avatarAssetId feeds
		/// GetAvatarAssetData.
		/// </summary>
		public int avatarId;
		public int level;
		public int playerIndex;
		public int battleResult;
		public int playTime;
		public int battleRank;
		public int kills;
		public int rankType;
		public int rankVar;
		public int avatarAssetId;
		public int iconId;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportInt(dict, "player_id",     ref this.playerId);
            TryImportInt(dict, "rank",          ref this.rank);
            TryImportString(dict, "name",       ref this.name);
            TryImportInt(dict, "avatar_id",     ref this.avatarId);
            TryImportInt(dict, "level",         ref this.level);
            TryImportInt(dict, "player_index",  ref this.playerIndex);
            TryImportInt(dict, "battle_result", ref this.battleResult);
            TryImportInt(dict, "play_time",     ref this.playTime);
            TryImportInt(dict, "battle_rank",   ref this.battleRank);
            TryImportInt(dict, "kills",         ref this.kills);
            TryImportInt(dict, "rank_type",     ref this.rankType);
            TryImportInt(dict, "rank_var",      ref this.rankVar);
            TryImportInt(dict, "avatar_asset_id",    ref this.avatarAssetId);
            TryImportInt(dict, "icon_id",       ref this.iconId);
            
            base.ExecuteImportDictionary(dict);
        }

        /// <summary>
        /// Each field returns to 0 or the empty string, matching its initializer, so a cleared user
        /// equals a newly built one.
        /// </summary>
        protected override void ExecuteClear()
        {
            this.playerId       = 0;
            this.rank           = 0;
            this.name           = string.Empty;
            this.avatarId       = 0;
            this.level          = 0;
            this.playerIndex    = 0;
            this.battleResult   = 0;
            this.playTime       = 0;
            this.battleRank     = 0;
            this.kills          = 0;
            this.rankType       = 0;
            this.rankVar        = 0;
            this.avatarAssetId  = 0;
            this.iconId         = 0;
            base.ExecuteClear();
        }

        /// <summary>
        /// Looks the asset up through AvatarAssetData.GetAsset on every call, so nothing is cached
        /// here. After a clear, the lookup is made with id 0.
        /// </summary>
        public AvatarAssetData GetAvatarAssetData() {
            return AvatarAssetData.GetAsset(this.avatarAssetId);
        }
	}
}
