/*
 * Header protocol version; DEFAULT, value 0, is the only member.
 */
namespace Garvetra
{
	namespace Absoc
	{
		// ヘッダのプロトコルバージョン
		public enum AbsocProtocol : uint
		{
			DEFAULT,
		}
	}
}
