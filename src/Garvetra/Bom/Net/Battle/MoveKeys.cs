/*
 * One-byte move key; UP is 1, while DIR_TYPE.UP is 3.
 */
namespace Garvetra.Bom.Net.Battle
{
    /// <summary>
    /// 移動キー(1バイト)
    /// </summary>
    public enum MoveKeys : byte
    {
        EMPTY,
        UP,
        DOWN,
        LEFT,
        RIGHT,
    }
}
