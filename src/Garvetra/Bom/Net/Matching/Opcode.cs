namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// マッチングコマンドのID
    /// 0x21 マッチング / 1 要求 / 2 応答 / 4 送信のみ / 8 通知
    /// </summary>
    public enum Opcode : uint
    {
        /// <summary>
        /// Low digits pair a request with its reply: JOIN_BATTLE_RQ 0x21100001 is answered by
        /// JOIN_BATTLE 0x21200001. Values must match the server exactly.
        /// </summary>
        JOIN_BATTLE_RQ = 0x21100001,            // 参加要求
        JOIN_BATTLE = 0x21200001,               // 参加応答
        LEAVE_GROUP_RQ = 0x21100002,            // 退出要求
        LEAVE_GROUP = 0x21200002,               // 退出応答
        ENTRY_BATTLE = 0x21800010,              // エントリー通知
        UNENTRY_BATTLE_RQ = 0x21100011,         // エントリー取消要求
        UNENTRY_BATTLE = 0x21200011,            // エントリー取消応答
        UNENTRY_BATTLE_COMPELETE = 0x21800011,  // エントリー取消通知
        FAIL = 0x21800012,                      // マッチング失敗通知
        BATTLE_COMPLETE = 0x21800013,           // マッチング成立通知
        /// <summary>
        /// Send-only ids get no reply. The matching notice shares the low digits, as 0x21400014
        /// does with 0x21800014.
        /// </summary>
        BATTLE_BEGIN_RQ = 0x21400014,           // 対戦開始
        BATTLE_BEGIN = 0x21800014,              // 対戦開始通知
        CHANGE_MAP_RQ = 0x21400015,             // マップ変更
        CHANGE_MAPPING = 0x21800015,            // マップ変更通知
        BATTLE_CLOSE_RQ = 0x21400018,           // 友達対戦終了
        BATTLE_CLOSE = 0x21800018,              // 友達対戦終了通知
    }
}
