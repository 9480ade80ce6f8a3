using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The player's hand in a stage: each controller type of the settings moves the player in the settings' pad
	// adjustment (OStage), and back home from the settings; the pause's retry.
	[Collection("Engine")]
	public class StageControlTests : HostTestBase
	{
		static CommonWork Work { get { return BomGameEngine.GetCommonWork(); } }

		static object NowSequence() { return BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence(); }

		// the settings' controller tab shows the type chosen (button.Pad1-4); its button goes on to the next type
		[Theory]
		[InlineData(BomController.INPUT_TYPE.MOVE_JOYSTICK)]
		[InlineData(BomController.INPUT_TYPE.JOYSTICK)]
		[InlineData(BomController.INPUT_TYPE.MOVE_PAD)]
		[InlineData(BomController.INPUT_TYPE.FIX_JOYSTICK)]
		public void PadAdjustment_EachControllerTypeOfTheSettingsMovesThePlayer(BomController.INPUT_TYPE type)
		{
			FirstBootToHome();
			PassHomePopups();
			Tap("button.Settings");
			Tap("button.Controller");
			// the type's button is button.Pad(type + 1); whichever pad is shown is tapped and a
			// frame run until the wanted one shows.
			while (GameObject.Find("button.Pad" + ((int)type + 1)) == null)
			{
				GameObject pad = null;
				// the inner loop ends only once some pad button exists.
				for (int i = 1; pad == null; ++i) { pad = GameObject.Find("button.Pad" + i); }
				PlayerLoop.Tap(pad);
				m_host.RunFrame();
			}
			Tap("button.PadAdjustment");
			// the pad adjustment starts a stage in which the chosen type is played.
			RunUntil(() => NowSequence() is GameSequence && Work.PlayData.isGameStart);
			Assert.Equal("OStage", BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().sceneName);
			Assert.Equal(type, Work.Player.GetContorollerType());

			// a drag on the left of the screen, to the right
			float x = Work.Player.GetCorePosition().x;
			// x 300 is on the left of the screen; the player must move at least one unit to the
			// right.
			PlayerLoop.Touch(TouchPhase.Began, 300, 300);
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Moved, 400, 300);
			RunUntil(() => Work.Player.GetCorePosition().x >= x + 1f);
			PlayerLoop.Touch(TouchPhase.Ended, 400, 300);

			// the pause asks "やめる？": yes is the cancel button; the settings again, and their back goes home
			Tap("UI.Game(Clone)/Pause");
			Tap("UI.Pause(Clone)/button.Cancel");
			RunUntil(() => NowSequence() is SettingsSequence);
			Tap("UI.Setting(Clone)/button.back");
			RunUntil(IsHome);
		}
	

		// the pause's retry, offered in the practice stage only (GameSequence: a "Stage" of 10000 and over): the stage played
		// again from its start through QuickRetryGameSequence
		[Fact]
		public void PauseRetry_InThePracticeStage_PlaysTheStageAgain()
		{
			FirstBootToHome();
			Tap("UI.Home.EventButton_Practice");
			Tap("button.PracticeBattle.NoGuide");
			RunUntil(() => NowSequence() is GameSequence && Work.PlayData.isGameStart);
			Player first = Work.Player;
			Tap("UI.Game(Clone)/Pause");
			Tap("UI.Pause(Clone)/button.Retry");
			RunUntil(() => NowSequence() is QuickRetryGameSequence);
			RunUntil(() => NowSequence() is GameSequence && Work.PlayData.isGameStart);
			// 10000 is the practice stage's scene id.
			Assert.Equal(10000, BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().sceneId);
			// a new Player: the retry builds the stage again rather than resetting the old one.
			Assert.NotSame(first, Work.Player);
			Assert.True(Work.PlayData.isQuickRetry);
		}
	}
}
