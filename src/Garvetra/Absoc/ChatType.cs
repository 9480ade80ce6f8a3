/*
 * Byte-sized chat type codes; other byte values cast here stay unnamed.
 */
namespace Garvetra
{
	namespace Absoc
	{
		// チャットタイプ(1バイト)
		public enum ChatType : byte
		{
			SYSTEM	= 1,	// システムメッセージ
			AREA	= 32,	// エリアチャット(スタンプは(ChatType)32で送信し、AREAで受信する)
		}
	}
}
