namespace Garvetra
{
	namespace Absoc
	{
		// Absocのシステムコマンド
		public enum AbsocCommand : uint
		{
			/// <summary>
			/// Every member has an explicit value, so adding or reordering members never shifts the
			/// existing numbers.
			/// </summary>
			PING				= 0x00000001,	// PING(送受信)
			SYSTEM_BUSY			= 0x10100001,	// サーバーからの混雑エラー
			SYSTEM_MAINTENANCE	= 0x10100002,	// サーバーからのメンテナンスエラー
			SYSTEM_HELLO		= 0x10100004,	// サーバーからの挨拶
			SYSTEM_AUTH			= 0x10100008,	// サーバーからの認証要求
			SYSTEM_REJECT		= 0x10100010,	// サーバーからの拒否
			SYSTEM_ACCEPT		= 0x10100020,	// サーバーからの受付
			USER_HELLO			= 0x10200004,	// クライアントからの挨拶
			USER_AUTH			= 0x10200008,	// クライアントからの認証
			CHAT_PUBLISH		= 0x2040F001,	// クライアントからのチャット送信
		}
	}
}
