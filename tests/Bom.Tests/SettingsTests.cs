/*
 * Drives the client's settings screens from home through the host's frame loop, then checks what
 * the screens show against what the test server or the saved data hold. Each test starts a new
 * player at home, opens the settings and moves on by taps and RunUntil waits on GameObject paths.
 * Profile and Transit send commands straight to m_server with no screen, to see the server's side,
 * while tabs and push choices are read back through SaveData.Load.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The settings from the home screen, through the host's frame loop, against the stand-in game server: the four tabs
	// saved and read back by a later boot, the nickname (refused empty by the popup and too long by the server, then
	// kept by the server), the reissued take-over password, the push toggle, the bomber news, and the other settings
	// (web views, the story, the terms fetched from the server, the purchase history).
	[Collection("Engine")]
	public class SettingsTests : HostTestBase
	{
		/// <summary>
		/// Null when no object has the path, so a RunUntil on this text keeps waiting instead of
		/// failing while a screen is still loading.
		/// </summary>
		static string TextOf(string path) => GameObject.Find(path)?.GetComponent<Text>().text;

		void RunUntilText(string path, string text) => RunUntil(() => TextOf(path) == text);

		void NewPlayerAtHome()
		{
			FirstBootToHome();
			PassHomePopups();
		}

		void OpenSettings()
		{
			Tap("button.Settings");
			RunUntil(() => GameObject.Find("UI.Setting(Clone)") != null);
		}

		void OpenOtherSettings()
		{
			OpenSettings();
			Tap("button.other");
			RunUntil(() => GameObject.Find("UI.SettingOther(Clone)") != null);
		}

		// the player's profile on the stand-in server, as home.GetData answers the client
		Dictionary<string, object> Profile()
		{
			// Uses the session id the client signed in with, so the reply is this player's profile
			// as the server now keeps it, not what the screens show.
			Dictionary<string, object> reply = (Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"home.GetData\",\"ssid\":\"" + Garvetra.Wt.WebApi.SessionID + "\",\"params\":{\"data_type\":1}}"));
			return (Dictionary<string, object>)((Dictionary<string, object>)reply["result"])["user_profile_data"];
		}

		void SlideTo(string path, float value)
		{
			Tap(path);	// the tab's fade ends first
			GameObject.Find(path).GetComponent<Slider>().value = value;
			PlayerLoop.Tap(GameObject.Find(path));
		}

		[Fact]
		public void Tabs_SoundControllerFaceIcon_SavedAndReadBackByALaterBoot()
		{
			NewPlayerAtHome();
			OpenSettings();
			Tap("button.Sound");
			SlideTo("slider.bgm", 3);
			// One tap turns vibration off, which the later boot reads back as the toggle not on.
			Tap("toggle.Vibration");
			Tap("button.Controller");
			// Tapping the shown pad button steps to the next controller type; after Pad2 it is
			// MOVE_PAD, which the later boot shows as object.Pad3.
			Tap("button.Pad2");
			Tap("button.FaceIcon");
			Tap("UI.Story.ScrollArea2/item3/image.Face");
			// The face choice is waited for in the common work before rebooting, so the boot below
			// starts only after the client has taken it.
			RunUntil(() => BomGameEngine.GetCommonWork().SaveData.face2 == 3);

			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			OpenSettings();

			Assert.True(GameObject.Find("object.Pad3") != null);
			Assert.Equal(BomController.INPUT_TYPE.MOVE_PAD, BomGameEngine.GetCommonWork().SaveData.controllerType);
			Tap("button.Sound");
			Assert.Equal(3f, GameObject.Find("slider.bgm").GetComponent<Slider>().value);
			Assert.False(GameObject.Find("toggle.Vibration").GetComponent<Toggle>().isOn);
			Assert.Equal(3, SaveData.Load().face2);
		}

		[Fact]
		public void Nickname_EmptyRefusedByThePopupTooLongByTheServer_ThenKeptAndShown()
		{
			NewPlayerAtHome();
			OpenSettings();
			Tap("button.UserInfo");
			// The button's label while the player has no nickname; the test checks at its end that
			// it changes once the server keeps one.
			RunUntilText("text.ChangeNickname", "ニックネームを登録");
			Tap("button.ChangeNickname");
			Tap("input.Nickname");
			// Whitespace only, answered by an OkPopup; the too long name below comes back instead
			// as an ErrorPopup.
			GameObject.Find("input.Nickname").GetComponent<InputField>().text = "  ";
			Tap("UI.EditNicknamePopup(Clone)/button.Ok");
			RunUntilText("UI.OkPopup(Clone)/text.Message", "ニックネームを入力してください。");
			Tap("UI.OkPopup(Clone)/button.Ok");
			GameObject.Find("input.Nickname").GetComponent<InputField>().text = "ボンバーマンボンバーマン";
			Tap("UI.EditNicknamePopup(Clone)/button.Ok");
			RunUntilText("UI.ErrorPopup(Clone)/text.Message", "ニックネームは1〜10文字で入力してください。");
			Tap("UI.ErrorPopup(Clone)/button.Ok");
			// Neither refused name reached the profile, where a new player's nickname is the empty
			// string.
			Assert.Equal(string.Empty, Profile()["nickname"]);

			GameObject.Find("input.Nickname").GetComponent<InputField>().text = "ボンバー";
			Tap("UI.EditNicknamePopup(Clone)/button.Ok");

			RunUntilText("text.Nickname", "ボンバー");
			Assert.Equal("ニックネームを変更", TextOf("text.ChangeNickname"));
			Assert.Equal("ボンバー", Profile()["nickname"]);
		}

		[Fact]
		public void ReissuePassword_TheNewOneTakesOverAndTheOldOneNoLonger()
		{
			NewPlayerAtHome();
			SaveData saved = SaveData.Load();
			OpenSettings();
			Tap("button.UserInfo");
			Tap("button.Reissue");

			// Waits until the shown code differs from the saved password, that is until the
			// reissue has come back.
			RunUntil(() => TextOf("text.TakeOverCode") != saved.password);
			string reissued = TextOf("text.TakeOverCode");
			Assert.Equal(reissued, SaveData.Load().password);
			// The old password now gets resultCode 1 from account.Transit and the reissued one
			// gets 0.
			Assert.Equal(1L, Transit(saved.playerId, saved.password)["resultCode"]);
			Assert.Equal(0L, Transit(saved.playerId, reissued)["resultCode"]);
		}

		Dictionary<string, object> Transit(string playerId, string password)
		{
			// Sent as the uppercase hexadecimal SHA-1 of the password's UTF-8 bytes; this command
			// carries no ssid.
			string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
			return (Dictionary<string, object>)Json.Deserialize(m_server.Execute("{\"command_name\":\"account.Transit\",\"params\":{\"player_id\":\""
				+ playerId + "\",\"password\":\"" + hash + "\",\"platform\":2}}"));
		}

		[Fact]
		public void PushToggle_UnregistersThenRegistersTheDeviceToken()
		{
			NewPlayerAtHome();
			OpenSettings();
			Tap("button.Sound");
			Tap("toggle.PushNotification");
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("account.UnregistDeviceToken"); } });
			Assert.False(SaveData.Load().usePushNotification);

			// Drops any RegistDeviceToken answer left from signing up, so the next wait is met
			// only by the call the second tap makes.
			lock (m_results) { m_results.Remove("account.RegistDeviceToken"); }
			Tap("toggle.PushNotification");
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("account.RegistDeviceToken"); } });
			Assert.True(SaveData.Load().usePushNotification);
		}

		[Fact]
		public void BomberNewsAndOtherSettings_WebViewStoryAndTermsFetchedFromTheServer_EachReturns()
		{
			NewPlayerAtHome();
			OpenSettings();
			Tap("button.news");
			RunUntil(() => GameObject.Find("UI.BomberNews(Clone)") != null);
			Tap("UI.BomberNews(Clone)/button.back");
			RunUntil(() => GameObject.Find("UI.BomberNews(Clone)") == null);
			Tap("button.other");
			RunUntil(() => GameObject.Find("UI.SettingOther(Clone)") != null);

			Tap("button.help");
			RunUntil(() => GameObject.Find("UI.WebView(Clone)") != null);
			Tap("UI.WebView(Clone)/button.Back");
			RunUntil(() => GameObject.Find("UI.WebView(Clone)") == null);

			Tap("button.how_to_play");
			RunUntil(() => GameObject.Find("UI.Story(Clone)") != null);
			Tap("UI.Story(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.SettingOther(Clone)") != null);

			Tap("button.act_on_settlement");
			// The terms text must equal the page the server serves for terms/shikin, which shows
			// it was fetched and not built in.
			RunUntilText("UI.Terms(Clone)/text.Terms", m_server.Page("terms/shikin"));
			Tap("UI.Terms(Clone)/button.back");
			RunUntil(() => GameObject.Find("UI.Terms(Clone)") == null && GameObject.Find("UI.SettingOther(Clone)") != null);

			Tap("button.back");
			RunUntil(() => GameObject.Find("UI.Setting(Clone)") != null);
			Tap("button.back");
			RunUntil(IsHome);
		}

		[Fact]
		public void PurchaseHistory_ShowsTheFreeAndPaidDiamondsFromTheServer()
		{
			NewPlayerAtHome();
			// The player object the server keeps for the client's session; changing its fields
			// changes what the server answers next.
			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			player.diamondFree = 12;
			player.diamondPaid = 30;
			OpenSettings();
			Tap("button.back");	// the home reads the player's profile again
			RunUntil(IsHome);
			PassHomePopups();
			OpenOtherSettings();

			Tap("button.purchase_history");

			// 12 free and 30 paid, exactly as set on the server, each shown in its own text.
			RunUntilText("text.tdFree", "12");
			Assert.Equal("30", TextOf("text.tdPaid"));
			Tap("UI.PurchaseHistory(Clone)/button.back");
			RunUntil(() => GameObject.Find("UI.SettingOther(Clone)") != null);
		}
	}
}
