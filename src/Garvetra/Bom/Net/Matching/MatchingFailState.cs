/*
 * One-byte reason for a matching failure; only EMPTY is defined.
 */
namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// マッチング失敗の理由(1バイト)
    /// </summary>
    public enum MatchingFailState : byte
    {
        EMPTY,
    }
}
