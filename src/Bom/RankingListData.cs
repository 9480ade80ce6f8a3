/*
 * Receives a ranking response from the server and keeps the ranking type, three lists of ranking
 * entries and four period boundaries. ExecuteImportDictionary fills only the keys present in the
 * response. The four getters turn each stored boundary into short local display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bom
{
	/// <summary>
	/// onlinebattle.GetRanking の結果(今回と前回の順位表と、それぞれの集計期間).
	/// </summary>
	[System.Serializable]
	public class RankingListData : ServerDataBase
	{
		private const string TIME_FORMAT = "M/d H:mm";

		public int rankingType;
		public List<RankingData> currentRanking = new List<RankingData>();
		public List<RankingData> currentUserRanking = new List<RankingData>();	// 自分の前後
		public List<RankingData> beforeRanking = new List<RankingData>();
		/// <summary>
		/// Period times start at whatever BomWebApi.FromUnixTime(0) returns. They are then set by
		/// TryImportDateTime, which builds UTC times from UNIX seconds.
		/// </summary>
		private DateTime currentStartTime = BomWebApi.FromUnixTime(0);
		private DateTime currentEndTime = BomWebApi.FromUnixTime(0);
		private DateTime beforeStartTime = BomWebApi.FromUnixTime(0);
		private DateTime beforeEndTime = BomWebApi.FromUnixTime(0);

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "ranking_type", ref rankingType);
			TryImportObjectList<RankingData>(dict, "current_ranking", ref currentRanking);
			TryImportObjectList<RankingData>(dict, "current_user_ranking", ref currentUserRanking);
			TryImportObjectList<RankingData>(dict, "before_ranking", ref beforeRanking);
			TryImportDateTime(dict, "current_start_time", ref currentStartTime);
			TryImportDateTime(dict, "current_end_time", ref currentEndTime);
			TryImportDateTime(dict, "before_start_time", ref beforeStartTime);
			TryImportDateTime(dict, "before_end_time", ref beforeEndTime);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			rankingType = 0;
			// The lists are cleared in place instead of replaced, so references handed out earlier
			// stay valid and simply become empty.
			currentRanking.Clear();
			currentUserRanking.Clear();
			beforeRanking.Clear();
			currentStartTime = BomWebApi.FromUnixTime(0);
			currentEndTime = BomWebApi.FromUnixTime(0);
			beforeStartTime = BomWebApi.FromUnixTime(0);
			beforeEndTime = BomWebApi.FromUnixTime(0);

			base.ExecuteClear();
		}

		public string GetCurrentStartTimeString()
		{
			// Converts to the device's local time zone and formats with the invariant culture:
			// month and day without leading zeros, a 24-hour hour without a leading zero, and
			// two-digit minutes, separated by a slash, a space and a colon.
			return currentStartTime.ToLocalTime().ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
		}

		public string GetCurrentEndTimeString()
		{
			return currentEndTime.ToLocalTime().ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
		}

		public string GetBeforeStartTimeString()
		{
			return beforeStartTime.ToLocalTime().ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
		}

		public string GetBeforeEndTimeString()
		{
			return beforeEndTime.ToLocalTime().ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
