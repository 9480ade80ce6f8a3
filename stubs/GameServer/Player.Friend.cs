// The stand-in server's player: the friend battle's room the player made or joined (its room number), if any.
namespace GameServer
{
	public partial class Player
	{
		public string friendRoom;		// 部屋番号(pass_phrase). 部屋にいなければ null
	}
}
