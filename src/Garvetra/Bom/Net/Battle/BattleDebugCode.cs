namespace Garvetra.Bom.Net.Battle
{
    /// <summary>
    /// デバッグコマンドのコード
    /// </summary>
    public enum BattleDebugCode
    {
    }
}
