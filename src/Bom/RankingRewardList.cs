/*
 * Holds the player's current and previous ranking positions and, for each period, the reward bands
 * read from the server. Each band names a range of ranks and the items and quantities given for
 * it. All three classes import through the ServerDataBase helpers, so keys missing from a response
 * leave the existing values in place.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// ランキング報酬の一覧(今回と前回、自分の順位と順位帯ごとの報酬).
	/// </summary>
	[System.Serializable]
	public class RankingRewardList : ServerDataBase
	{
		public int currentRank;
		public int beforeRank;
		public List<RankingRewardData> currentRewards = new List<RankingRewardData>();
		public List<RankingRewardData> beforeRewards = new List<RankingRewardData>();

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "current_rank", ref currentRank);
			TryImportInt(dict, "before_rank", ref beforeRank);
			// The existing list object is kept and its contents are swapped for freshly built
			// entries; array elements that are not JSON objects are skipped.
			TryImportObjectList<RankingRewardData>(dict, "current_rewards", ref currentRewards);
			TryImportObjectList<RankingRewardData>(dict, "before_rewards", ref beforeRewards);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			currentRank = 0;
			beforeRank = 0;
			currentRewards.Clear();
			beforeRewards.Clear();

			base.ExecuteClear();
		}
	}

	/// <summary>
	/// 順位帯(rankFrom～rankTo)の報酬
	/// </summary>
	[System.Serializable]
	public class RankingRewardData : ServerDataBase
	{
		[System.Serializable]
		public class Reward : ServerDataBase
		{
			/// <summary>
			/// itemId and quantity keep their previous values when their keys are absent or fail to
			/// convert to int.
			/// </summary>
			public int itemId;
			public int quantity;

			protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
			{
				TryImportInt(dict, "item_id", ref itemId);
				TryImportInt(dict, "quantity", ref quantity);

				base.ExecuteImportDictionary(dict);
			}

			protected override void ExecuteClear()
			{
				itemId = 0;
				quantity = 0;

				base.ExecuteClear();
			}
		}

		public int rankFrom;
		public int rankTo;
		public List<Reward> rewards = new List<Reward>();

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "rank_from", ref rankFrom);
			TryImportInt(dict, "rank_to", ref rankTo);
			TryImportObjectList<Reward>(dict, "rewards", ref rewards);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			rankFrom = 0;
			rankTo = 0;
			rewards.Clear();

			base.ExecuteClear();
		}
	}
}
