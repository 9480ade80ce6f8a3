using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The test scenes' start (TestGameStart with a start sequence name, through the host) and the debug sequences it
	// starts, against the stand-in game server.
	[Collection("Engine")]
	public class DebugTests : HostTestBase
	{
		[Fact]
		public void DebugSequence_SignsInTheSavedPlayer_ReachesHome()
		{
			FirstBootToHome();
			lock (m_results) { m_results.Clear(); }

			Boot("DebugSequence");
			RunUntil(IsHome);

			Assert.Equal(BomType.GAME_TITLE.TEST, BomGameEngine.GetInstance().GetGameName());
			Assert.Equal(SaveData.Load().token, IssuedAuth("account.SignIn")["token"]);
		}
	}
}
