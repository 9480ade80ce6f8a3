/*
 * One-byte bomb state; NONE is 0 and so the default.
 */
namespace Garvetra.Bom.Net.Battle
{
  /// <summary>
  /// 爆弾の状態(1バイト)
  /// </summary>
  public enum BombState : byte
  {
    NONE,
    SET,
    THROW,
    BOUND,
    KICK,
    CATCH,
  }
}
