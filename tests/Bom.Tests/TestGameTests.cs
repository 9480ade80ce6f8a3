using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The test game started as a tester would, from its test scene (src/Assets/Develop/Scene/BomTestGameSequence:
	// TestGameStart with the stage and its TestGameLevelSettings), the stage read through GameLevelFlow.DebugSetup.
	[Collection("Engine")]
	public class TestGameTests : HostTestBase
	{
		[Fact]
		public void BomTestGameSequence_PlaysTheTestScenesStageToItsEnd()
		{
			Boot("BomTestGameSequence");
			CommonWork work = BomGameEngine.GetCommonWork();
			RunUntil(() => work.PlayData.isGameStart);
			Assert.Equal(1, BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().stageData.stageId);

			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.True(work.Player.IsDead());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, work.PlayData.battleResult.endStatus);
		}
	}
}
