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
		/// <summary>
		/// The stage select's paths start under its foreground clone, and the stage popup's under
		/// the popup clone; GameObject.Find takes the whole slash path.
		/// </summary>
		const string FG = "UI.ComBattleStageSelect.Fg1(Clone)/";
		const string POPUP = "UI.ComBattleStageSelectPopup(Clone)/";

		[Fact]
		public void NewPlayer_StageSelectOpensStageOneOnly_ItsPopupShowsTheRuleAndEnemies_ItsBackgroundClosesIt()
		{
			FirstBootToHome();
			OpenStageSelect();

			// A new player's first section shows stage 1 open and stage 2 closed, with the stage
			// select's tutorial notice over it.
			Assert.Equal("1", Text(FG + "button.Stage1/text.StageName"));
			Assert.True(Stage(1).GetComponentInteractable());
			Assert.False(Stage(2).GetComponentInteractable());
			Assert.NotNull(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));

			TapStage(1);
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);
			Assert.Equal("てきをぜんぶたおせ", Text(POPUP + "text.Rule"));
			// The enemy count fills in after the popup's Play button exists, so it is waited for
			// rather than read at once.
			RunUntil(() => Text(POPUP + "text.Enemy") == "1");
			Assert.Equal("-", Text(POPUP + "text.BestTime"));
			// Opening the popup has removed the tutorial notice.
			Assert.Null(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));
			Tap(POPUP + "UI.Popup/base");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") == null);
		}

		// the pause menu's retire (it offers no retry here) ends the stage as lost: the lose result (stage.EndBattle) shows
		// the heart that stage.BeginBattle took; its OK goes back to the stage select, whose back goes home
		// (stage 9, a normal stage: the tutorial's stage 1 shows the pause only from its bomb lesson on); a bomb set before
		// the retire goes with the stage
		[Fact]
		public void PlayStageNine_SetABombAndRetireFromPause_LoseResultKeepsTheHeartUsed_NoBombLeft_BackToSelectAndHome()
		{
			FirstBootToHome();
			// The session is edited before the second boot, so the home screen that follows loads
			// the changed progress.
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = 9;
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			SelectAndPlay(9);
			BomUIController ui = BomGameEngine.GetInstance().GetUIController();
			// Bom and Escape are used only once the start pop and the opening message are over and
			// the UI is unlocked.
			RunUntil(() => !ui.IsLockedAll() && !ui.IsStartBattlePop() && !ui.IsMessageBegan());
			// This sets the bomb that must be gone after the retire.
			Tap("UI.Game(Clone)/Bom");
			m_host.Command("key Escape");
			RunUntil(() => GameObject.Find("UI.Pause(Clone)/button.Ok") != null);
			Assert.Null(GameObject.Find("UI.Pause(Clone)/button.Retry"));	// a normal stage's pause offers no retry
			Tap("UI.Pause(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ComBattleLoseResult(Clone)/object.HeartEffect") != null);
			Assert.Empty(Object.FindObjectsOfType<Bomb>());

			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			// The new player's 5 hearts less the one BeginBattle took: 5 - 1 = 4, not given back
			// for a loss.
			Assert.Equal(4, player.heart);
			Assert.Equal(9, player.lastUnlockedStage);
			Assert.Equal(1, player.stages[9].miss);
			RunUntil(() => Text("UI.UserStatus(Clone)/button.Heart/text.Heart") == "4");

			TapWhenEnabled("UI.ComBattleLoseResult(Clone)/button.Ok");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);	// the stage played opens again
			// The first Back closes the popup, and the second leaves the stage select.
			Tap("button.Back");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") == null);
			Tap("button.Back");
			RunUntil(IsHome);
		}

		// a stage cleared: the result (stage.EndBattle) counts up its coins and stars, the server unlocks the next stage,
		// and the stage select shows it open with the cleared stage's rank
		[Fact]
		public void PlayStageTen_Clear_ResultWithStarsAndCoins_NextStageOpen()
		{
			AtHomeWith(player => player.lastUnlockedStage = 10);
			SelectAndPlay(10);
			// The player walks right to x ≈ 0 and sets the bomb there, then walks left to x ≈ -2
			// and up to y ≈ 0; the bounds leave 0.05 of slack for each stop.
			Walk(100, 0, p => p.x >= -0.05f);
			Tap("UI.Game(Clone)/Bom");
			Walk(-100, 0, p => p.x <= -1.95f);
			Walk(0, 100, p => p.y >= -0.05f);
			// The result shows before its stage text is filled, so the wait is for a non-empty
			// text.
			RunUntil(() => GameObject.Find("UI.ComBattleResult(Clone)/text.Stage") != null && Text("UI.ComBattleResult(Clone)/text.Stage") != "");

			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			Assert.Equal(11, player.lastUnlockedStage);
			Assert.Equal(3, player.stages[10].clearRank);
			Assert.Equal(5, player.heart);
			Assert.Equal(3, player.bonusStarTotal);
			Dictionary<string, object> end;
			// The recorded reply of stage.EndBattle is read under the lock on m_results.
			lock (m_results) { end = (Dictionary<string, object>)m_results["stage.EndBattle"]["command_result"]; }
			Dictionary<string, object> coins = (Dictionary<string, object>)end["coin_details"];
			Assert.Equal(30L, coins["time_bonus"]);	// three stars
			// Coins are the starting 100 plus the time bonus and the item coins; with an item sum
			// of 20 that gives 100 + 30 + 20 = 150.
			Assert.Equal(100 + (long)coins["time_bonus"] + (long)coins["item"], player.coin);
			Assert.Equal("ステージ10", Text("UI.ComBattleResult(Clone)/text.Stage"));
			string clearTime = Text("UI.ComBattleResult(Clone)/text.ClearTime");
			// On a first clear, the record is the clear time itself.
			Assert.Equal(clearTime, Text("UI.ComBattleResult(Clone)/text.RecordTime"));
			TapWhenEnabled("UI.ComBattleResult(Clone)/button.Ok");
			// This notice covers the stage select before the new stage's popup can be reached.
			CloseTutorial("UI.TutorialComBattleStageSelect.BomCharGet(Clone)");	// stage 11's notice of the bombers met in stages
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);	// the new stage's popup
			Assert.True(Stage(11).GetComponentInteractable());
			Assert.Equal("-", Text(POPUP + "text.BestTime"));
			// image.Bg3 is the mark for the clear rank of 3 asserted above.
			Assert.True(Stage(10).transform.Find("image.Bg3").gameObject.activeSelf);	// the cleared stage's rank
			Tap("button.Back");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") == null);
			// Stage 10 is reopened to see its best time, now the clear time.
			TapStage(10);
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);
			Assert.Equal(clearTime, Text(POPUP + "text.BestTime"));
		}

		// a lost stage offers the continue: with the diamonds for it, stage.ContinueBattle takes them and the player comes
		// back; lost again without diamonds, the player gives up and the lose result follows
		[Fact]
		public void LoseStageTen_ContinueWithDiamonds_LoseAgainAndGiveUp_LoseResult()
		{
			// The 5 diamonds are exactly what the continue takes (5 → 0).
			AtHomeWith(player => { player.lastUnlockedStage = 10; player.diamondFree = 5; });
			SelectAndPlay(10);
			Tap("UI.Game(Clone)/Bom");	// and stays on it
			TapWhenEnabled("UI.ContinuePopup(Clone)/button.Continue");
			// Both conditions are needed: the popup gone and the player alive again.
			RunUntil(() => GameObject.Find("UI.ContinuePopup(Clone)") == null && !BomGameEngine.GetCommonWork().Player.IsDead());
			GameServer.Player server = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			Assert.Equal(0, server.diamondFree);
			Assert.Equal(1, server.battle.continues);

			BomUIController ui = BomGameEngine.GetInstance().GetUIController();
			RunUntil(() => !ui.IsLockedAll() && !ui.IsStartBattlePop());
			Tap("UI.Game(Clone)/Bom");
			// Cancel is the giving up, and the lose result follows.
			TapWhenEnabled("UI.ContinuePopup(Clone)/button.Cancel");
			RunUntil(() => GameObject.Find("UI.ComBattleLoseResult(Clone)/object.HeartEffect") != null);
			// Two losses with one continue still cost one heart: 5 → 4.
			Assert.Equal(4, server.heart);
			Assert.Equal(1, server.stages[10].miss);
		}

		// stage 100 cleared: the game's congratulations come once before the result, and the server opens stage 101
		[Fact]
		public void ClearStageHundred_CongratulationsThenResult()
		{
			AtHomeWith(player => player.lastUnlockedStage = 100);
			SelectAndPlay(100);
			Walk(100, 0, p => p.x >= -0.05f);
			Tap("UI.Game(Clone)/Bom");
			Walk(-100, 0, p => p.x <= -1.95f);
			Walk(0, 100, p => p.y >= -0.05f);
			// The congratulations stay until touched, and the result comes only after them.
			Tap("UI.Stage100Clear(Clone)/image.Touch");
			RunUntil(() => GameObject.Find("UI.ComBattleResult(Clone)/text.Stage") != null && Text("UI.ComBattleResult(Clone)/text.Stage") == "ステージ100");
			Assert.Equal(101, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage);
			Assert.True(BomGameEngine.GetCommonWork().SaveData.stage100Clear);
		}

		// three stars earned open the bonus stage from the stage select: stage.BeginBattle uses them; retired, its result
		[Fact]
		public void BonusStageWithThreeStars_StarsUsed_BonusResult()
		{
			AtHomeWith(player => { player.lastUnlockedStage = 10; player.bonusStarTotal = 3; });
			OpenStageSelect();
			TapWhenEnabled("UI.ComBattleStageSelect.ButtonBonus(Clone)/button.BonusStage");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
			GameServer.Player server = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			// All 3 stars are used, and the battle runs as stage 9001.
			Assert.Equal(3, server.bonusStarUsed);
			Assert.Equal(9001, server.battle.stageId);

			BomUIController ui = BomGameEngine.GetInstance().GetUIController();
			RunUntil(() => !ui.IsLockedAll() && !ui.IsStartBattlePop() && !ui.IsMessageBegan());
			m_host.Command("key Escape");
			Tap("UI.Pause(Clone)/button.Ok");
			TapWhenEnabled("UI.BonusStageResult(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ComBattleStageSelect.ButtonBonus(Clone)/button.BonusStage") != null);
			// With all the stars used, the bonus button is shown disabled.
			Assert.False(GameObject.Find("UI.ComBattleStageSelect.ButtonBonus(Clone)/button.BonusStage").GetComponent<UIComponent>().GetComponentInteractable());
		}

		// stars earned raise the bombers' encounter: the stage select shows its notice on the next versus-bomber stage;
		// its fortune (stage.FortuneUsed) takes the coins on the server and shows the avatar drawn (its picture), one of
		// the roulette's: the player's avatar 2 or the undiscovered avatar 3 of bom_group 2 (shown as the unknown bomber)
		[Fact]
		public void FortuneFromTheAvatarNotice_CoinsSpent_AvatarDrawnShown()
		{
			AtHomeWith(player => {
				player.lastUnlockedStage = 12;
				player.bonusStarTotal = 20;
				player.coin = 150;
				player.avatars.Add(new GameServer.Avatar { avatarId = 2, assetId = 1, avatarCode = "0001" });
			});
			OpenStageSelect();
			TapWhenEnabled("UI.AvatarCutinNotice(Clone)/image.Fortune");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ComBattle.Fortune(Clone)") != null);
			RunUntil(() => GameObject.Find("UI.ComBattle.Fortune(Clone)") == null);

			GameServer.Player server = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			// The fortune costs 150 - 50 = 100 coins.
			Assert.Equal(50, server.coin);
			// The draw is random between the two avatars, so either one passes.
			Assert.Contains(server.fortuneAvatarId, new[] { 2, 3 });
			// The client's profile holds the same drawn avatar as the server.
			Assert.Equal(server.fortuneAvatarId, BomGameEngine.GetCommonWork().ServerData.userProfileData.fortuneAvatarId);
			Assert.True(GameObject.Find("UI.AvatarCutinNotice(Clone)/object.Selected").GetComponent<UIComponent>().GetVisibility());
			Assert.NotNull(GameObject.Find("UI.AvatarCutinNotice(Clone)/image.Character").GetComponent<Image>().sprite);
		}

		// the notice's stage (each section's tenth, the versus-bomber scene) begun with the encounter certain (100 stars):
		// stage.BeginBattle sends the fortune's avatar as bom_enemy, the cut-in shows its picture and the stage's CPU bomber
		// is that avatar's bomber (avatar 2: asset 1)
		[Fact]
		public void VsBomberStageWithTheEncounterCertain_CutinOfTheFortunesAvatar_ItsBomberInTheStage()
		{
			AtHomeWith(player => {
				player.lastUnlockedStage = 20;
				player.bonusStarTotal = 100;
				player.fortuneAvatarId = 2;
				player.avatars.Add(new GameServer.Avatar { avatarId = 2, assetId = 1, avatarCode = "0001" });
			});
			OpenStageSelect();
			TapStage(20);
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => GameObject.Find("UI.BattlePop(Clone)/pop.AvaterCutin/image.Avatar") != null);
			Assert.Equal(AvatarAssetData.GetAsset(1).cutInAvatarImage, GameObject.Find("UI.BattlePop(Clone)/pop.AvaterCutin/image.Avatar").GetComponent<Image>().sprite);
			RunUntil(() => BomGameEngine.GetCommonWork().PlayData.isGameStart);
			// The CPU bomber's playerType is the avatar's assetId, 1.
			Assert.Equal(1, Object.FindObjectOfType<EnemyBomberMan>().GetStatusData().playerType);
		}

		// an item chosen before it is unlocked: stage.BeginBattle refuses it and the stage select shows why
		[Fact]
		public void GlassesBeforeTheirStage_BeginRefused_ErrorPopupOnTheStageSelect()
		{
			AtHomeWith(player => { player.lastUnlockedStage = 10; player.glasses = 1; });
			OpenStageSelect();
			TapStage(10);
			// The glasses toggle and Play are used only once the popup has loaded and enabled
			// Play.
			RunUntil(() => GameObject.Find(POPUP + "toggle.Glass") != null && GameObject.Find(POPUP + "button.Play").GetComponent<UIComponent>().GetComponentInteractable());
			Tap(POPUP + "toggle.Glass");
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => GameObject.Find("UI.ErrorPopup(Clone)/text.Message") != null);
			Assert.Equal("アイテムが足りないか、まだ使えません。", Text("UI.ErrorPopup(Clone)/text.Message"));
			GameServer.Player server = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			// A refused begin takes nothing: the glasses stay at 1, there is no battle, and the
			// hearts stay at 5.
			Assert.Equal(1, server.glasses);
			Assert.Null(server.battle);
			Assert.Equal(5, server.heart);
		}

		// the glasses chosen once unlocked: stage.BeginBattle takes one and the soft blocks holding items stay marked
		[Fact]
		public void GlassesUsed_TheBlocksItemsStayMarked()
		{
			AtHomeWith(player => { player.lastUnlockedStage = 16; player.glasses = 1; });
			OpenStageSelect();
			TapStage(16);
			RunUntil(() => GameObject.Find(POPUP + "toggle.Glass") != null && GameObject.Find(POPUP + "button.Play").GetComponent<UIComponent>().GetComponentInteractable());
			Tap(POPUP + "toggle.Glass");
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => GameObject.Find("ThroughGlass(Clone)") != null);
			Assert.Equal(0, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).glasses);
			// The marks stay over 60 further frames and do not vanish after the start.
			for (int frame = 0; frame < 60; ++frame) { m_host.RunFrame(); }
			Assert.NotNull(GameObject.Find("ThroughGlass(Clone)"));
		}

		// a rental past its expiry: Play shows the expiry popup; extended with coins after the code's yes/no, the
		// server takes the rent price and the stage plays
		[Fact]
		public void ExpiredRental_ExtendedWithCoins_TheStagePlays()
		{
			AtHomeWith(player => {
				player.lastUnlockedStage = 9;
				player.coin = 500;
				// The avatar from GameServer.Player.NewAvatar(2, 0) replaces the first avatar as
				// the one selected, so Play meets its expiry.
				player.avatars[0].selected = false;
				player.avatars.Add(GameServer.Player.NewAvatar(2, 0));
				player.avatars[1].selected = true;
			});
			OpenStageSelect();
			TapStage(9);
			TapWhenEnabled(POPUP + "button.Play");
			Tap("UI.CharacterSelect.LimitPopup(Clone)/button.Coin");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			Tap("UI.AvaterExtendPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.CharacterSelect.LimitPopup(Clone)") == null);
			// The extension takes 500 - 300 = 200 coins.
			Assert.Equal(300, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).coin);

			// Play has to be tapped again after the extension, because the extension does not
			// start the stage.
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
		}

		// a player with the server's progress set, at home after a later boot
		void AtHomeWith(System.Action<GameServer.Player> set)
		{
			// The first boot creates the session; the changes are made to it, and a new boot
			// brings them home.
			FirstBootToHome();
			set(m_server.FindSession(Garvetra.Wt.WebApi.SessionID));
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
		}

		// a touch held on the left of the screen and moved from where it began (the joystick), until the player arrives
		void Walk(float dx, float dy, System.Func<Vector3, bool> arrived)
		{
			PlayerLoop.Touch(TouchPhase.Began, 300, 300);
			// One frame lets the Began touch register before the Moved one, so the offset from
			// (300, 300) works as the joystick.
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Moved, 300 + dx, 300 + dy);
			RunUntil(() => arrived(BomGameEngine.GetCommonWork().Player.GetCorePosition()));
			PlayerLoop.Touch(TouchPhase.Ended, 300 + dx, 300 + dy);
			// The frames after the release let the player stop before the next step.
			for (int i = 0; i < 10; ++i) { m_host.RunFrame(); }
		}

		// from home: the stage select, the stage's popup and its Play, until the stage has started
		void SelectAndPlay(int stageId)
		{
			OpenStageSelect();
			TapStage(stageId);
			TapWhenEnabled(POPUP + "button.Play");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
		}

		// from home: the stage select, once the server's stages are on it
		void OpenStageSelect()
		{
			Tap("button.comBattle");
			// The stage buttons can exist while the loading screen is still up, so the wait also
			// covers the loading screen's removal.
			RunUntil(() => GameObject.Find(FG + "button.Stage1/text.StageName") != null && GameObject.Find("UI.Loading(Clone)") == null);
		}

		// the stage select's tutorial notice closes on a tap, after its tap lock
		void CloseTutorial(string name)
		{
			RunUntil(() => GameObject.Find(name + "/image.Touch") != null);
			// Taps on the notice are ignored for its first 45 frames.
			for (int frame = 0; frame < 45; ++frame) { m_host.RunFrame(); }
			Tap(name + "/image.Touch");
			RunUntil(() => GameObject.Find(name) == null);
		}

		// a button that the screen enables once its count-ups or loading are done
		void TapWhenEnabled(string path)
		{
			RunUntil(() => GameObject.Find(path) != null && GameObject.Find(path).GetComponent<UIComponent>().GetComponentInteractable());
			Tap(path);
		}

		void TapStage(int stageId)
		{
			// 30 frames run before every stage tap, including one made right after a popup closes.
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }
			PlayerLoop.Tap(Stage(stageId).gameObject);
		}

		// the stage's button, in the section of the page that holds it
		static UIComponent Stage(int stageId)
		{
			foreach (Transform section in GameObject.Find("UI.StageSelect.Container").transform)
			{
				// Each section names its buttons Stage1 to Stage10: stage 11 is button.Stage1, and
				// stage 20 is button.Stage10. The text check picks the right section.
				Transform button = section.Find("button.Stage" + ((stageId - 1) % 10 + 1));
				if (button != null && button.Find("text.StageName").GetComponent<Text>().text == stageId.ToString())
				{
					return button.GetComponent<UIComponent>();
				}
			}
			// A stage that is not on the page gives null, and the callers then throw.
			return null;
		}

		static string Text(string path)
		{
			// This throws if the path is not found.
			return GameObject.Find(path).GetComponent<Text>().text;
		}
	}
}
