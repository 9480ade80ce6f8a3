using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// Single-player from the home screen: the stage select with the sections and stages of the stand-in server's
	// player progress (stage.GetSectionData, stage.GetStageData), its stage popup, and the stages played from it.
	[Collection("Engine")]
	public class StageSelectTests : HostTestBase
	{
		const string FG = "UI.ComBattleStageSelect.Fg1(Clone)/";
		const string POPUP = "UI.ComBattleStageSelectPopup(Clone)/";

		[Fact]
		public void NewPlayer_StageSelectOpensStageOneOnly_ItsPopupShowsTheRule()
		{
			FirstBootToHome();
			OpenStageSelect();

			Assert.Equal("1", Text(FG + "button.Stage1/text.StageName"));
			Assert.True(Stage(1).GetComponentInteractable());
			Assert.False(Stage(2).GetComponentInteractable());
			Assert.NotNull(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));

			Tap(FG + "button.Stage1");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);
			Assert.Equal("てきをぜんぶたおせ", Text(POPUP + "text.Rule"));
			Assert.Equal("-", Text(POPUP + "text.BestTime"));
			Assert.Null(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));
		}

		// the pause menu's retire ends the stage as lost: the lose result (stage.EndBattle) shows the heart that
		// stage.BeginBattle took; its OK goes back to the stage select, whose back goes home
		// (stage 9, a normal stage: the tutorial's stage 1 shows the pause only from its bomb lesson on)
		[Fact]
		public void PlayStageNine_RetireFromPause_LoseResultKeepsTheHeartUsed_BackToSelectAndHome()
		{
			FirstBootToHome();
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = 9;
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			SelectAndPlay(9);
			BomUIController ui = BomGameEngine.GetInstance().GetUIController();
			RunUntil(() => !ui.IsLockedAll() && !ui.IsStartBattlePop() && !ui.IsMessageBegan());
			m_host.Command("key Escape");
			Tap("UI.Pause(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ComBattleLoseResult(Clone)/object.HeartEffect") != null);

			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			Assert.Equal(4, player.heart);
			Assert.Equal(9, player.lastUnlockedStage);
			Assert.Equal(1, player.stages[9].miss);
			RunUntil(() => Text("UI.UserStatus(Clone)/button.Heart/text.Heart") == "4");

			TapWhenEnabled("UI.ComBattleLoseResult(Clone)/button.Ok");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);	// the stage played opens again
			Tap("button.Back");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") == null);
			Tap("button.Back");
			RunUntil(IsHome);
		}

		// from home: the stage select, the stage's popup and its Play, until the stage has started
		void SelectAndPlay(int stageId)
		{
			OpenStageSelect();
			Tap(FG + "button.Stage" + stageId);
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
		}

		// from home: the stage select, once the server's stages are on it
		void OpenStageSelect()
		{
			Tap("button.comBattle");
			RunUntil(() => GameObject.Find(FG + "button.Stage1/text.StageName") != null && GameObject.Find("UI.Loading(Clone)") == null);
		}

		// a button that the screen enables once its count-ups or loading are done
		void TapWhenEnabled(string path)
		{
			RunUntil(() => GameObject.Find(path) != null && GameObject.Find(path).GetComponent<UIComponent>().GetComponentInteractable());
			Tap(path);
		}

		static UIComponent Stage(int stageId)
		{
			return GameObject.Find(FG + "button.Stage" + stageId).GetComponent<UIComponent>();
		}

		static string Text(string path)
		{
			return GameObject.Find(path).GetComponent<Text>().text;
		}
	}
}
