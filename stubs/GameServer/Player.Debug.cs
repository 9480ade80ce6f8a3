// The stand-in for the game's server: what the debug menu's cheats read of a player.
namespace GameServer
{
	public partial class Player
	{
		public int CoinMax
		{
			get { return COIN_MAX; }
		}
	}
}
