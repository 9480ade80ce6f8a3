// The stand-in for the game's server: a player's practice battle (修行), begun and not yet ended.
namespace GameServer
{
	public partial class Player
	{
		public bool practice;		// 修行の stage.BeginBattle から stage.EndBattle まで
	}
}
