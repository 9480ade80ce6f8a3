namespace Garvetra.Bom.Net {

    /// <summary>
    /// ランキンググループの範囲(1バイト)
    /// </summary>
    public enum RankingRange : byte {
        /// <summary>
        /// Zero value; later members would renumber from 1 upward.
        /// </summary>
        EMPTY,
    }
}
