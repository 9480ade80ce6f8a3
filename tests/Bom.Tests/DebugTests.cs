/*
 * Boots the game through the host with a named start sequence and drives the debug screens by
 * tapping rows found by their label text. After each step a test waits for the menu caption and
 * checks the JSON results recorded from the game server under their command names. Most tests
 * first go through a full first boot so that a saved player exists; the sound, popup, portal and
 * loading tests boot without one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using USnd;
using Xunit;

namespace Bom.Tests
{
	// The test scenes' start (TestGameStart with a start sequence name, through the host) and the debug sequences it
	// starts, against the stand-in game server: each after a first boot, as a tester's device has its player.
	[Collection("Engine")]
	public class DebugTests : HostTestBase
	{
		/// <summary>
		/// The debug menu's caption, which shows each action's progress and its success or failure
		/// text; the tests poll it.
		/// </summary>
		const string CAPTION = "UI.DebugMenu2(Clone)/Caption";

		[Fact]
		public void DebugSequence_SignsInTheSavedPlayer_ReachesHome()
		{
			FirstBootToHome();
			// Clearing the recorded results means the sign-in token checked below comes from this
			// boot, not from the first one.
			lock (m_results) { m_results.Clear(); }

			Boot("DebugSequence");
			RunUntil(IsHome);

			Assert.Equal(BomType.GAME_TITLE.TEST, BomGameEngine.GetInstance().GetGameName());
			// The token saved on the device must be the one the server issued at sign-in.
			Assert.Equal(SaveData.Load().token, IssuedAuth("account.SignIn")["token"]);
		}

		[Fact]
		public void DebugMenu_RankCheat_ChangesThePlayerOnTheServerAndTheMenuShowsIt()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			TapRow("パラメータ");
			TapRow("ランク");
			TapRow("+5ランク");

			// The server result is read only once the caption reports success, so the rank change
			// has been recorded.
			RunUntil(() => Text(CAPTION) == "成功!");
			Dictionary<string, object> profile;
			lock (m_results) { profile = (Dictionary<string, object>)m_results["debug.profile.SetPlayerRank"]["user_profile_data"]; }
			Assert.Equal(5L, profile["rank"]);
			Assert.NotNull(Row("現在：5"));
		}

		[Fact]
		public void DebugMenu_ConsumingMoreDiamondsThanHeld_ShowsTheServersRefusal()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			TapRow("パラメータ");
			TapRow("ダイア");
			TapRow("-10");

			// The server refuses the consume; the caption shows its message and the row's diamond
			// count stays 0.
			RunUntil(() => Text(CAPTION).StartsWith("失敗"));
			Assert.Contains("ダイヤが足りません。", Text(CAPTION));
			Assert.NotNull(Row("ダイア : 0"));
		}

		[Fact]
		public void DebugMenu_DiamondsDistributedThenReceived_AndAllAvatars_ReachThePlayer()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			TapRow("パラメータ");
			TapRow("ダイア");
			TapRow("+10(有償)");
			RunUntil(() => Text(CAPTION) == "成功!");
			TapRow("プレゼントを全て貰う");
			// Each action is awaited first at its progress caption and then at success, so the
			// earlier success text still on screen is not mistaken for the new one.
			RunUntil(() => Text(CAPTION) == "ギフトを受け取っています...");
			RunUntil(() => Text(CAPTION) == "成功!");
			TapRow("ボンキャラ全解放");
			RunUntil(() => Text(CAPTION) == "アバタ全取得中...");
			RunUntil(() => Text(CAPTION) == "成功!");

			Dictionary<string, object> profile;
			List<object> avatars;
			lock (m_results)
			{
				profile = (Dictionary<string, object>)m_results["gift.Accept"]["user_profile_data"];
				avatars = (List<object>)((Dictionary<string, object>)m_results["debug.avatar.GetAll"]["user_avatar_data"])["avatar_list"];
			}
			Assert.Equal(10L, profile["diamond_paid"]);
			Assert.NotNull(Row("ダイア : " + profile["diamond"]));
			// The avatar list returned by the server has as many entries as there are avatar ids.
			Assert.Equal(new List<int>(GameServer.Player.AvatarIds).Count, avatars.Count);
		}

		[Fact]
		public void DebugMenu_SaveFlagCheck_IsSaved()
		{
			FirstBootToHome();
			bool before = SaveData.Load().appTutorial;
			Boot("DebugMenuSequence");
			TapRow("パラメータ");
			TapRow("セーブデータ");
			TapRow("初回のアプリ説明");

			// The test waits for the toggle to flip, then checks that the flag was written to the
			// save data.
			RunUntil(() => Row("初回のアプリ説明").GetComponent<Toggle>().isOn != before);
			Assert.Equal(!before, SaveData.Load().appTutorial);
		}

		[Fact]
		public void DebugMenu_BomberNewsOpensOverTheMenu()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			TapRow("シーン遷移");
			TapRow("ボンバーニュースを開く");

			RunUntil(() => GameObject.Find("UI.BomberNews(Clone)/button.back") != null);
			Assert.NotNull(GameObject.Find("UI.DebugMenu2(Clone)"));
		}

		[Fact]
		public void SoundTest_PlaysTheTouchedLabel_AndBackLeavesIt()
		{
			Boot("DebugMenuSequence");
			// The sound test is opened only after the sound engine has loaded, so its labels can
			// be played.
			RunUntil(() => !BomGameEngine.GetInstance().GetSoundEngine().IsLoading());
			TapRow("サウンドテスト");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is SoundTestSequence);

			TouchGuiButton("SE_OP_LOGO:0");
			Assert.True(Object.FindObjectOfType<AudioManager>().IsPlayingLabel("SE_OP_LOGO"));
			TouchGuiButton("Back Menu");
			Assert.IsType<DebugMenuSequence>(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence());
		}

		[Fact]
		public void UserRegist_RegistersTheTypedNickname()
		{
			FirstBootToHome();
			Boot("UserRegistSequence");
			Tap("UI.UserRegist(Clone)/button.RegistNickname");
			RunUntil(() => GameObject.Find("UI.UserRegistPopup(Clone)/input.Nickname") != null);
			GameObject.Find("UI.UserRegistPopup(Clone)/input.Nickname").GetComponent<InputField>().text = "ボンバー";
			Tap("UI.UserRegistPopup(Clone)/button.Ok");

			RunUntil(() => Text("UI.UserRegist(Clone)/text.Nickname") == "ボンバー");
			Assert.Equal(SaveData.Load().playerId, Text("UI.UserRegist(Clone)/text.UserID"));
			lock (m_results) { Assert.Equal("ボンバー", ((Dictionary<string, object>)m_results["RegistNickname"]["user_profile_data"])["nickname"]); }
		}

		[Fact]
		public void NicoPopup_ShowsItsTermsAndClosesOnOk()
		{
			Boot("NicoPopupSequence");
			Tap("UI.NicoPopup(Clone)/button.TermsOfNico");
			// Waits until the terms button's decide is over before the next tap, as TapRow does.
			RunUntil(() => BomGameEngine.GetInstance().GetUIController().GetDecidedComponent() == null);
			Tap("UI.NicoPopup(Clone)/button.Ok");

			RunUntil(() => GameObject.Find("UI.NicoPopup(Clone)") == null);
			Assert.Null(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence());
		}

		[Fact]
		public void NicoPortal_OnADesktopClosesAtOnce()
		{
			Boot("NicoPortalSequence");
			// A single frame is enough for the portal sequence to end, leaving no current
			// sequence.
			m_host.RunFrame();

			Assert.Null(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence());
		}

		[Fact]
		public void LoadingSequence_LoadsTheDownloadedSoundLabels_ThenTheTitle()
		{
			Boot("LoadingSequence");
			RunUntil(() => GameObject.Find("UI.Title(Clone)") != null);

			// After the loading sequence the downloaded BG_MENU label plays.
			BomGameEngine.GetInstance().GetSoundEngine().Play("BG_MENU");
			Assert.True(Object.FindObjectOfType<AudioManager>().IsPlayingLabel("BG_MENU"));
		}

		[Fact]
		public void OldStageSelect_ListsTheUnlockedStagesOfStageGetData_AndPagesAfterAnUnlock()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			TapRow("ステージ");
			TapRow("+10 ステージ");
			TapRow("+ ステージ");
			TapRow("ステージ 21 まで開放");
			RunUntil(() => Text(CAPTION) == "成功!");

			Boot("ComBattleStageSelectSequenceObsolated");
			Tap("button.Next10");
			// Two pages of ten move from stage 1 to the page starting at 21.
			Tap("button.Next10");	// the page of stage 21, the last unlocked

			RunUntil(() => GameObject.Find("UI.ComBattleStageSelect(Clone)/object.Loading") == null && GameObject.Find("text.Name") != null);
			Dictionary<string, object> page;
			lock (m_results) { page = (Dictionary<string, object>)m_results["stage.GetData"]["command_result"]; }
			// The page starts at stage 21 and lists only that stage, and the next-page button is
			// gone since no unlocked stage follows.
			Assert.Equal(21L, page["start_index"]);
			Assert.Single((List<object>)page["stage_data"]);	// no locked stage listed
			Assert.Null(GameObject.Find("button.Next10"));
		}

		// the debug menu's row (folder, event or check) showing that text
		static GameObject Row(string text)
		{
			// Matches on both the text and the name text.Label and returns the row, the label's
			// parent. The first match wins; the result is null when no label matches.
			foreach (Text label in Object.FindObjectsOfType<Text>())
			{
				if (label.text == text && label.name == "text.Label") { return label.transform.parent.gameObject; }
			}
			return null;
		}

		// once the last tap's decide is over (the UI takes one decide at a time)
		void TapRow(string text)
		{
			// Waits until the row exists and no decide is in progress, since a tap during a decide
			// would not be taken.
			RunUntil(() => Row(text) != null && BomGameEngine.GetInstance().GetUIController().GetDecidedComponent() == null);
			PlayerLoop.Tap(Row(text));
			// One frame lets the UI take the tap before the caller goes on.
			m_host.RunFrame();
		}

		static string Text(string path)
		{
			// GameObject.Find returns null for a missing path, so this throws rather than
			// returning an empty string.
			return GameObject.Find(path).GetComponent<Text>().text;
		}

		// a touch on the immediate-mode GUI's button, let go on the next frame, then the frame that sees it
		void TouchGuiButton(string text)
		{
			RunUntil(() => PlayerLoop.GuiButtons().Exists(b => b.Value == text));
			Rect rect = PlayerLoop.GuiButtons().Find(b => b.Value == text).Key;
			// GUI rects have y growing downward and touches have y growing upward, so the y
			// coordinate is flipped against the screen height.
			PlayerLoop.Touch(TouchPhase.Began, rect.center.x, Screen.height - rect.center.y);
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Ended, rect.center.x, Screen.height - rect.center.y);
			m_host.RunFrame();
		}
	}
}
