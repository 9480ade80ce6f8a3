using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The practice battle (修行) from the home screen's practice button (campaign 907): its popup, the practice stage,
	// the continue popup's rewarded video, the result with the high score kept in SaveData, retry and quit.
	[Collection("Engine")]
	public class PracticeTests : HostTestBase
	{
		const string RESULT = "UI.Practice.Result(Clone)/";
		const string CONTINUE = "UI.PracticeContinuePopup(Clone)/";

		static CommonWork Work() { return BomGameEngine.GetCommonWork(); }

		static bool Playing()
		{
			// The stage counts as playable only in a GameSequence with the game started, the bomb
			// button shown and the player alive.
			return BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && Work().PlayData.isGameStart
				&& GameObject.Find("UI.Game(Clone)/Bom") != null && !Work().Player.IsDead();
		}

		// a bomb set where the player stands, and the player stays on it
		void BombAndStay()
		{
			// The player does not move after the tap, so the blast reaches it.
			PlayerLoop.Tap(GameObject.Find("UI.Game(Clone)/Bom"));
			RunUntil(() => Work().Player.IsDead());
		}

		// until the result's count-up is over and its buttons take a tap
		void WaitEnabled(string path)
		{
			RunUntil(() => GameObject.Find(path) != null && GameObject.Find(path).GetComponent<LORBERIA.UIComponent>().GetComponentInteractable());
		}

		[Fact]
		public void Practice_ContinuedOnceAfterTheVideo_NewHighScoreKept_RetryWithALowerOne_Quit()
		{
			FirstBootToHome();
			Tap("UI.Home.EventButton_Practice");
			Tap("button.PracticeBattle.NoGuide");
			RunUntil(Playing);

			// the bomb takes the enemy beside the player and the player: the continue popup's video lets the player go on
			BombAndStay();
			Tap(CONTINUE + "button.Practice.Video");
			RunUntil(Playing);
			// The kill made by the first bomb still counts after the continue.
			Assert.Equal(1, Work().PlayData.deadEnemyCount);
			// The next bomb is set only once the barrier is off.
			RunUntil(() => !Work().Player.GetStatusData().equipBarrier);

			// a second loss ends the practice (a practice is continued once): stage.EndBattle, the kills as the new high score
			BombAndStay();
			WaitEnabled(RESULT + "button.Retry");
			Assert.Equal("1", GameObject.Find(RESULT + "text.HiscoreNum").GetComponent<Text>().text);
			Assert.Equal(1, SaveData.Load().practiceHighScore);
			// After the result, the server's practice flag is off.
			Assert.False(m_server.FindSession(Garvetra.Wt.WebApi.SessionID).practice);
			Tap(RESULT + "button.Retry");

			// again, away from the enemy: no kill, the continue declined; the high score stays
			RunUntil(Playing);
			// A drag from x 300 to 200 walks the player left until its cell x is 3, and one frame
			// runs between Began and Moved.
			PlayerLoop.Touch(TouchPhase.Began, 300, 360);
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Moved, 200, 360);
			RunUntil(() => Work().Player.GetCellPosition().x == 3);
			PlayerLoop.Touch(TouchPhase.Ended, 200, 360);
			BombAndStay();
			Tap(CONTINUE + "button.Cancel");
			WaitEnabled(RESULT + "button.Quit");
			Assert.Equal("1", GameObject.Find(RESULT + "text.HiscoreNum").GetComponent<Text>().text);
			// No new-record label appears when the score is below the record.
			Assert.Null(GameObject.Find(RESULT + "text.UpdateHiscore"));
			Assert.Equal(1, SaveData.Load().practiceHighScore);
			Tap(RESULT + "button.Quit");
			RunUntil(IsHome);
		}
	}
}
