using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The home screen's menus played from GameMain through the host, against the stand-in game server: the gift box
	// (receive one, receive all, the avatar popup's choose, a gift received elsewhere), achievements, information,
	// bomber news, ranking, the home's start-up popups, campaign buttons and deep links.
	[Collection("Engine")]
	public class HomeMenuTests : HostTestBase
	{
		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<Text>().text;
		}

		static bool Shown(string path)
		{
			return GameObject.Find(path) != null;
		}

		static int Children(string path)
		{
			GameObject list = GameObject.Find(path);
			int count = 0;
			if (list != null)
			{
				foreach (Transform child in list.transform)
				{
					if (child.gameObject.activeSelf) { count++; }
				}
			}
			return count;
		}

		// a command sent to the server in the game's session, as another device of the same player would
		Dictionary<string, object> Send(string command, string parameters)
		{
			return (Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + Garvetra.Wt.WebApi.SessionID + "\",\"params\":{" + parameters + "}}"));
		}

		void TapOk(string popup)
		{
			Tap(popup + "(Clone)/button.Ok");
			RunUntil(() => !Shown(popup + "(Clone)"));
		}

		[Fact]
		public void Gift_ReceiveOneThenAll_FillsTheStatusAndChoosesTheAvatar()
		{
			FirstBootToHome();
			Tap("button.Present");
			RunUntil(() => Children("UI.Gift(Clone)/scrollArea/ItemList") == 4);
			Assert.Equal("4", TextOf("UI.Gift(Clone)/text.current_num"));

			// the coins
			Tap("UI.Gift(Clone)/scrollArea/ItemList/UI.Gift.ButtonItem(Clone)/button.receive");
			RunUntil(() => Shown("UI.OkPopup(Clone)"));
			TapOk("UI.OkPopup");
			RunUntil(() => TextOf("UI.UserStatus(Clone)/text.Coin") == "400");
			Assert.Equal(3, Children("UI.Gift(Clone)/scrollArea/ItemList"));

			// the rest: the hearts pass their maximum (the code asks first), the avatar's popup chooses it
			Tap("UI.Gift(Clone)/button.receive_all");
			TapOk("UI.YesNoPopup");
			Tap("UI.AvaterGetPopup(Clone)/button.Choose");
			Tap("UI.AvaterGetSettingRegist(Clone)/button.Ok");
			RunUntil(() => Shown("UI.OkPopup(Clone)"));
			TapOk("UI.OkPopup");

			RunUntil(() => TextOf("UI.UserStatus(Clone)/button.Diamond/text.Diamond") == "10");
			Assert.Equal("8", TextOf("UI.UserStatus(Clone)/button.Heart/text.Heart"));
			Assert.True(Shown("UI.Gift(Clone)/panel.no_gift"));
			AvatarData current = ServerData.Instance.userAvatarData.GetCurrentAvatarData();
			Assert.Equal(2, current.avatarId);

			Tap("UI.Gift(Clone)/button.history");
			RunUntil(() => Children("UI.GiftHistory(Clone)/scrollArea/ItemList") == 4);
			Tap("UI.GiftHistory(Clone)/button.back");
			RunUntil(() => Shown("UI.Gift(Clone)"));
			Tap("UI.Gift(Clone)/button.back");
			RunUntil(IsHome);
		}
	}
}
