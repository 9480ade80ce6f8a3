// The stand-in for the game's server: what the debug menu's cheats read of a player.
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		public int CoinMax
		{
			get { return COIN_MAX; }
		}

		// every avatar there is
		public static IEnumerable<int> AvatarIds
		{
			get { return AVATARS.Keys; }
		}
	}
}
