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

		void StartStage(string sceneName, int sceneId)
		{
			ComBattleStageDetailData stageData = new ComBattleStageDetailData();
			stageData.stageId = sceneId;
			stageData.sceneId = sceneId;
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
		public void Stage5_TheBomButtonSetsABombThatBreaksSoftBlocks()
		{
			FirstBootToHome();
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = 5;
			StartStage("Stage", 5);
			Assert.Equal(2, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY).Count);
			int blocks = Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count;

			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 1);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count < blocks);
		}
	}
}
