/*
 * One-byte reply to a matching join: EMPTY is 0, SUCCESS 1.
 */
namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// マッチング参加の応答コード(1バイト)
    /// </summary>
    public enum MatchingJoinResult : byte
    {
        EMPTY,
        SUCCESS,
    }
}
