namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// エントリー失敗の理由(1バイト)
    /// </summary>
    public enum EntryFailState : byte
    {
        /// <summary>
        /// EMPTY is zero; FULL is 1 on the wire.
        /// </summary>
        EMPTY,
        FULL,   // 満員
    }
}
