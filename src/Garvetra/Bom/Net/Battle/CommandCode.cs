/*
 * Further battle IDs in the same scheme as Command, as a uint enum: each PUBLISH member uses the
 * send-only digit 4 and its plain-named partner the notice digit 8, as with
 * BATTLE_BOMB_THROW_PUBLISH 0x22400042 and BATTLE_BOMB_THROW 0x22800042. BATTLE_BOMB_SET also has
 * request and response forms, like Command's join family.
 */
namespace Garvetra.Bom.Net.Battle {

    /// <summary>
    /// バトルコマンドのID
    /// 0x22 バトル / 1 要求 / 2 応答 / 4 送信のみ / 8 通知
    /// </summary>
    public enum CommandCode : uint {
        BATTLE_INIT_REQ                 = 0x22100011,   // 初期化要求(サーバから)
        BATTLE_INIT_RES                 = 0x22200011,   // 初期化応答(クライアントから)
        BATTLE_DEATH_PUBLISH            = 0x22400026,
        BATTLE_DEATH                    = 0x22800026,
        BATTLE_CROWN_TAKE_PUBLISH       = 0x2240002A,
        BATTLE_CROWN_TAKE               = 0x2280002A,
        BATTLE_BOMB_SET_REQ             = 0x22100040,
        BATTLE_BOMB_SET_RES             = 0x22200040,
        BATTLE_BOMB_SET                 = 0x22800040,
        BATTLE_BOMB_THROW_PUBLISH       = 0x22400042,
        BATTLE_BOMB_THROW               = 0x22800042,
        BATTLE_BOMB_STOP_PUBLISH        = 0x22400045,
        BATTLE_BOMB_STOP                = 0x22800045,
        BATTLE_ITEM_BOUND_PUBLISH       = 0x22400053,
        BATTLE_ITEM_BOUND               = 0x22800053,
        DEBUG_BATTLE_COMMAND_PUBLISH    = 0x224000FF,
        DEBUG_BATTLE_COMMAND            = 0x228000FF,
    }
}
