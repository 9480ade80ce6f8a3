/*
 * One-byte response code; SUCCESS is 0, so a zeroed byte reads as success.
 */
namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// 要求の応答コード(1バイト)
    /// </summary>
    public enum ResultCode : byte {
        SUCCESS,
        FAILED,
    }
}
