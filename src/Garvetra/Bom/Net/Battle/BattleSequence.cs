namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// 対戦の進行状態(1バイト)
    /// </summary>
    public enum BattleSequence : byte {
        /// <summary>
        /// Implicit values 0 to 8 go on the wire, so new states belong at the end.
        /// </summary>
        EMPTY,
        INITIALIZING1,  // 初期化中
        INITIALIZING2,  // 初期化中(InitCommandでステージ情報を返す)
        CONNECT_WAIT,   // 接続待ち
        READY_WAIT,     // 準備完了待ち
        START_WAIT,     // 開始待ち
        BATTLING,       // 対戦中
        CLOSE_WAIT,     // 終了待ち
        CLOSE,          // 終了
    }
}
