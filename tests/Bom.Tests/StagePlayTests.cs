using System.Reflection;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// A stage played through GameLoadingSequence and GameSequence from the home screen, by the game's own start
	// (BomSequenceBase.StartComBattle with the stage's header, as stage select does), with the player's hand on the
	// Bom button and the touch controller.
	[Collection("Engine")]
	public class StagePlayTests : HostTestBase
	{
		static CommonWork Work { get { return BomGameEngine.GetCommonWork(); } }

		void StartStage(string sceneName, int sceneId, int limitTime = 180)
		{
			if (sceneName == "Stage") { m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = sceneId; }
			ComBattleStageDetailData stageData = new ComBattleStageDetailData();
			stageData.stageId = sceneId;
			stageData.sceneId = sceneId;
			stageData.limitTime = limitTime;
			stageData.userData = new ComBattleStageDetailData.UserData();
			BattleParameter param = new BattleParameter();
			param.sceneName = sceneName;
			param.sceneId = sceneId;
			param.stageData = stageData;
			object home = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence();
			bool started = false;
			StageHeaderAssetData.GetAsset(sceneName, sceneId, (isError, header) => {
				param.stageHeaderData = header.stageHeaderData;
				typeof(BomSequenceBase).GetMethod("StartComBattle", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(home, new object[] { param, null });
				started = true;
			});
			RunUntil(() => started);
			RunUntil(() => Work.PlayData.isGameStart);
		}

		void RunFrames(int frames)
		{
			for (int i = 0; i < frames; ++i) { m_host.RunFrame(); }
		}

		[Fact]
		public void Stage1_TheBomButtonSetsABombThatBreaksSoftBlocks()
		{
			FirstBootToHome();
			StartStage("Stage", 1);
			Assert.Equal(2, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY).Count);
			int blocks = Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count;

			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 1);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count < blocks);
		}

		// a touch held on the left of the screen and moved from where it began: the joystick's direction
		void Walk(float dx, float dy, System.Func<Vector3, bool> arrived)
		{
			PlayerLoop.Touch(TouchPhase.Began, 300, 300);
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Moved, 300 + dx, 300 + dy);
			RunUntil(() => arrived(Work.Player.GetCorePosition()));
			PlayerLoop.Touch(TouchPhase.Ended, 300 + dx, 300 + dy);
			RunFrames(10);
		}

		[Fact]
		public void Stage2_WalkBombTheEnemyAndEscape_Clear()
		{
			FirstBootToHome();
			StartStage("Stage", 2);
			Walk(100, 0, p => p.x >= -0.05f);
			Tap("UI.Game(Clone)/Bom");
			Walk(-100, 0, p => p.x <= -1.95f);
			Walk(0, 100, p => p.y >= -0.05f);
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			BattleResultData result = Work.PlayData.battleResult;
			Assert.Equal(BomType.END_STATUS.CLEAR, result.endStatus);
			Assert.Equal(1, result.enemyKillNum);
			Assert.Equal(1, result.bombSetCount);
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is ComBattleResultSequence);
		}

		[Fact]
		public void Stage2_StayingOnTheBomb_GameOver()
		{
			FirstBootToHome();
			StartStage("Stage", 2);
			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.True(Work.Player.IsDead());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, Work.PlayData.battleResult.endStatus);
		}

		[Fact]
		public void Stage2_TheTimeRunsOut_TimeUp()
		{
			FirstBootToHome();
			StartStage("Stage", 2, 5);
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.False(Work.Player.IsDead());
			Assert.True(Work.GameTimer.IsTimeLimit());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, Work.PlayData.battleResult.endStatus);
		}
	}
}
