/*
 * Battle command IDs as uint constants. Within a family the low part stays fixed and the digit
 * after 0x22 marks the role: BATTLE_JOIN_REQ 0x22100001, BATTLE_JOIN_RES 0x22200001 and
 * BATTLE_JOIN_NTC 0x22800001 share 00001, while Sync 0x22400013 and SyncResult 0x22800013 pair a
 * send-only ID with its notice.
 */
namespace Garvetra.Bom.Net.Battle
{
    /// <summary>
    /// バトルコマンドのID
    /// 0x22 バトル / 1 要求 / 2 応答 / 4 送信のみ / 8 通知
    /// </summary>
    public static class Command
    {
        public const uint BATTLE_JOIN_REQ = 0x22100001;
        public const uint BATTLE_JOIN_RES = 0x22200001;
        public const uint BATTLE_JOIN_NTC = 0x22800001;
        public const uint BATTLE_LEAVE_REQ = 0x22100002;
        public const uint BATTLE_LEAVE_RES = 0x22200002;
        public const uint BATTLE_LEAVE_NTC = 0x22800002;
        public const uint Ready = 0x22400012;
        public const uint ReadyResult = 0x22800012;
        public const uint Sync = 0x22400013;
        public const uint SyncResult = 0x22800013;
        public const uint Result = 0x22100014;
        public const uint BATTLE_MOVE_KEY_CHANGE_PUB = 0x22400021;
        public const uint BATTLE_MOVE_KEY_CHANGE_NTC = 0x22800021;
        public const uint Warp = 0x22400022;
        public const uint WarpResult = 0x22800022;
        public const uint SetStatus = 0x22400023;
        public const uint SetStatusResult = 0x22800023;
        public const uint ObjectRemove = 0x22400024;
        /// <summary>
        /// SkulTrans and Stun use 0x28 and 0x29, 0x2A belongs to
        /// CommandCode.BATTLE_CROWN_TAKE_PUBLISH and 0x2B to key take, so a new ID must be checked
        /// against both classes and against Result.Recover at 0x22800027.
        /// </summary>
        public const uint SkulTrans = 0x22400028;
        public const uint SkulTransResult = 0x22800028;
        public const uint Stun = 0x22400029;
        public const uint StunResult = 0x22800029;
        public const uint BATTLE_KEY_TAKE_PUB = 0x2240002B;
        public const uint BATTLE_KEY_TAKE_NTC = 0x2280002B;
        public const uint BATTLE_ITEM_GET_REQ = 0x22100051;
        public const uint BATTLE_ITEM_GET_RES = 0x22200051;
        public const uint BATTLE_ITEM_GET_NTC = 0x22800051;
        public const uint BATTLE_ITEM_THROW_PUB = 0x22400052;
        public const uint BATTLE_ITEM_THROW_NTC = 0x22800052;
        public const uint BATTLE_MAP_ITEM_CHANGE_PUB = 0x22400054;
        public const uint BATTLE_MAP_ITEM_CHANGE_NTC = 0x22800054;
    }
}
