namespace Garvetra.Absoc {

    /// <summary>
    /// 送受信データのシリアライズ／デシリアライズを行うインターフェース
    /// </summary>
    public interface IAbsocSerializable {

        /// <summary>
        /// シリアライズ後のバイト数
        /// </summary>
        uint Size {
            // Lets callers check buffer room before Serialize, which reports a shortage by
            // returning 0.
            get;
        }

        /// <summary>
        /// バイナリデータを読み込む
        /// </summary>
        /// <returns>読み込んだバイト数。不足時は0</returns>
        int Deserialize(byte[] buffer, int offset, int length);

        /// <summary>
        /// バイナリデータに書き込む
        /// </summary>
        /// <returns>書き込んだバイト数。不足時は0</returns>
        int Serialize(byte[] buffer, int offset);
    }
}
