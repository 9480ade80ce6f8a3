namespace Bom
{
	// ランクの情報
	public class RankData
	{
		// ランクの種類 (UserProfileData.rankType)
		public enum Type
		{
			/// <summary>
			/// Values start at 1, so 0 matches neither type.
			/// </summary>
			Class	= 1,	// クラス (ランク 1～10)
			Stage	= 2,	// 段 (ランク 11～)
		}
	}
}
