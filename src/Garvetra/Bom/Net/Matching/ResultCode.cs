/*
 * One-byte entry result; unlike MatchingJoinResult, SUCCESS here is 0.
 */
namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// エントリーの結果コード(1バイト)
    /// </summary>
    public enum ResultCode : byte
    {
        SUCCESS,
        FAILED,
    }
}
