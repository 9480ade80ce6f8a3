using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The two ways from GameMain to the home screen, through the host's frame loop, against the stand-in game server
	// (GameServer.WebApi) served on 127.0.0.1 by the test: a first boot (agree to the terms, registration, the story,
	// home) and a later boot (start, sign in, home); and the take-over's error popup for a wrong password.
	[Collection("Engine")]
	public class HomeTests : HostTestBase
	{
		[Fact]
		public void FirstBoot_AgreeTermsRegistStory_ReachesHomeWithTheIssuedPlayer()
		{
			FirstBootToHome();

			Dictionary<string, object> issued = IssuedAuth("account.Regist");
			SaveData saved = SaveData.Load();
			Assert.Equal(issued["player_id"], saved.playerId);
			Assert.Equal(issued["token"], saved.token);
			Assert.True(GameObject.Find("UI.TutorialHome(Clone)") != null);
			Assert.Equal("1", GameObject.Find("text.stageNum").GetComponent<Text>().text);
		}

		[Fact]
		public void LaterBoot_StartSignsIn_ReachesHomeWithTheTakeOverNotice()
		{
			FirstBootToHome();
			string playerId = (string)IssuedAuth("account.Regist")["player_id"];

			Boot();
			Tap("button.Start");
			RunUntil(IsHome);

			Dictionary<string, object> issued = IssuedAuth("account.SignIn");
			SaveData saved = SaveData.Load();
			Assert.Equal(playerId, issued["player_id"]);
			Assert.Equal(issued["player_id"], saved.playerId);
			Assert.Equal(issued["token"], saved.token);
			// the unread news come first, a page each
			Tap("UI.InformationPopup(Clone)/button.Ok");
			RunUntil(() => BomGameEngine.GetInstance().GetUIController().GetDecidedComponent() == null);
			Tap("UI.InformationPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.TransitNoticePopup(Clone)") != null);
			Assert.Equal(playerId, GameObject.Find("UI.TransitNoticePopup(Clone)/text.PlayerCode").GetComponent<Text>().text);
		}

		[Fact]
		public void TakeOver_WrongPasswordShowsTheErrorPopup()
		{
			Dictionary<string, object> registered = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(
				m_server.Execute("{\"command_name\":\"account.Regist\",\"params\":{\"platform\":2}}")))["result"];
			string playerId = (string)((Dictionary<string, object>)registered["user_auth_data"])["player_id"];

			Boot();
			Tap("UI.OkPopup(Clone)/button.Ok");
			Tap("button.TakeOverData");
			RunUntil(() => GameObject.Find("UI.TransitPopup(Clone)/input.Code") != null);
			for (int i = 0; i < 3; ++i)
			{
				GameObject.Find("UI.TransitPopup(Clone)/input.PlayerCode" + (i + 1)).GetComponent<InputField>().text = playerId.Substring(i * 3, 3);
			}
			GameObject.Find("UI.TransitPopup(Clone)/input.Code").GetComponent<InputField>().text = "wrong";
			Tap("UI.TransitPopup(Clone)/button.Ok");

			RunUntil(() => GameObject.Find("UI.BootErrorPopup(Clone)/text.Message") != null);
			Assert.Equal("プレイヤーIDまたはパスワードが違います。", GameObject.Find("UI.BootErrorPopup(Clone)/text.Message").GetComponent<Text>().text);
			Assert.Null(SaveData.Load().playerId);
		}
	}
}
