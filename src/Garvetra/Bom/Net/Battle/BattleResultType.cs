/*
 * One-byte battle outcome; EMPTY is 0 and so the default.
 */
namespace Garvetra.Bom.Net.Battle {
	/// <summary>
	/// 対戦結果の種類(1バイト)
	/// </summary>
	public enum BattleResultType : byte {
		EMPTY,
		WIN,
		LOSE,
		DRAW,
		DEAD,
	}
}
