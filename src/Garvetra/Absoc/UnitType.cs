namespace Garvetra.Absoc
{
    /// <summary>
    /// MoveObjectのユニット種類
    /// 送信側は (byte)BomType.UNIT_TYPE を書くので、値はそれと揃えること
    /// </summary>
    public enum UnitType : byte
    {
        /// <summary>
        /// Backed by byte to fit a one-byte field. No member has the value 0.
        /// </summary>
        BOMB = 1,
        ITEM = 2,
    }
}
