namespace Bom
{
	// 通信対戦の種類
	public class NetGameType
	{
		// 対戦でのプレイヤーの立場
		public enum PlayerType
		{
			/// <summary>
			/// Only RANDOM is set in the shown code, by the matching popup's loading step.
			/// </summary>
			RANDOM,				// ランダムマッチング
			FRIEND_HOST,		// フレンド対戦の部屋を作った人
			FRIEND_MEMBER,		// フレンド対戦の部屋に入った人
		}
	}

	// 対戦ステージの作り方
	public enum StageType
	{
		RANDOM,		// ブロックの配置をランダムにする
	}
}
