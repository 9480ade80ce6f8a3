namespace Bom
{
	// 情報を出す状況
	public class BomTipStatus
	{
		public enum Condition
		{
			/// <summary>
			/// If this value changes, InformationPlace.COM_RESULT has to change to the same bit.
			/// </summary>
			GAME_END = 2,	// ゲーム終了後 (InformationPlace.COM_RESULT と同じビット)
		}
	}
}
