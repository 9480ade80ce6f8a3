namespace Garvetra.Bom.Net.Battle
{
    /// <summary>
    /// バトル参加の応答コード(1バイト)
    /// JOIN, RECOVER 以外は参加拒否
    /// </summary>
    public enum BattleJoinResult : byte
    {
        /// <summary>
        /// Wire byte values; any value other than 1 or 2 means the join was refused.
        /// </summary>
        JOIN = 1,       // 参加
        RECOVER = 2,    // 復帰
    }
}
