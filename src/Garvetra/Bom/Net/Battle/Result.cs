namespace Garvetra.Bom.Net.Battle
{
  /// <summary>
  /// 結果の通知コマンドのID
  /// </summary>
  public static class Result
  {
    /// <summary>
    /// Compared against header command ids; must match the peer exactly.
    /// </summary>
    public const uint Recover = 0x22800027;  // 復帰通知
  }
}
