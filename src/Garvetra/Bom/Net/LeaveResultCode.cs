namespace Garvetra.Bom.Net {

    /// <summary>
    /// 退出の応答コード(1バイト)
    /// </summary>
    public enum LeaveResultCode : byte {
        /// <summary>
        /// Zero value; any later member takes 1 on the wire.
        /// </summary>
        EMPTY,
    }
}
