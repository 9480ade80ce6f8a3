namespace Garvetra.Absoc
{
    /// <summary>
    /// SocketClientの接続状態
    /// </summary>
    public enum SocketClientState
    {
        /// <summary>
        /// First member and value 0, so a field of this type that was never assigned reads as
        /// DISCONNECTED.
        /// </summary>
        DISCONNECTED,   // 切断
        CONNECTING,     // 接続中
        CONNECTED,      // 接続済み(認証待ち)
        ACCEPTED,       // 認証済み
        ROOM_JOINED,    // ルーム参加済み
        REJECTED,       // 認証拒否
        ROOM_REJECTED,  // ルーム参加拒否
        BUSY,           // サーバ混雑
        MAINTENANCE,    // メンテナンス中
        TIMEOUT,        // タイムアウト
    }
}
