namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// アイテムの状態(1バイト)
    /// </summary>
    public enum ItemState : byte {
        /// <summary>
        /// Zero value, so a default or reset field reads as NONE.
        /// </summary>
        NONE,
    }
}
