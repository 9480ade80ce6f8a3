/*
 * Server-to-client system command IDs as uint constants, cast from AbsocCommand so they can serve
 * as case labels against a raw uint ID; the two chat notices have no AbsocCommand member and are
 * given directly.
 */
namespace Garvetra.Absoc
{
    /// <summary>
    /// サーバから受信するシステムコマンド
    /// </summary>
    public static class SystemCommand
    {
        public const uint PING = (uint)AbsocCommand.PING;
        public const uint HELLO = (uint)AbsocCommand.SYSTEM_HELLO;
        public const uint AUTH = (uint)AbsocCommand.SYSTEM_AUTH;
        public const uint REJECT = (uint)AbsocCommand.SYSTEM_REJECT;
        public const uint ACCEPT = (uint)AbsocCommand.SYSTEM_ACCEPT;
        public const uint BUSY = (uint)AbsocCommand.SYSTEM_BUSY;
        public const uint MAINT = (uint)AbsocCommand.SYSTEM_MAINTENANCE;
        public const uint SC_CHAT_PUBLIC = 0x2080F001;     // 全体チャットの通知
        public const uint SC_CHAT_PRIVATE = 0x2080F002;    // 個別チャットの通知
    }
}
