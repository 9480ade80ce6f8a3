namespace Garvetra.Bom.Net
{
    /// <summary>
    /// 対戦の種類(1バイト)
    /// </summary>
    public enum BattleType : byte
    {
        /// <summary>
        /// Implicit values from 0; reordering changes what the byte means.
        /// </summary>
        EMPTY,
        FRIEND_NORMAL,  // 友達対戦
        FRIEND_TREAT,   // 友達対戦(おごり)
    }
}
