using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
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

		// a list item's button, once the screen's fade and the last tap are over
		void TapObject(GameObject button)
		{
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }
			RunUntil(() => BomGameEngine.GetInstance().GetUIController().GetDecidedComponent() == null);
			PlayerLoop.Tap(button);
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
	
		[Fact]
		public void Gift_ReceivedElsewhere_ShowsTheServersErrorAndGoesHome()
		{
			FirstBootToHome();
			Tap("button.Present");
			RunUntil(() => Children("UI.Gift(Clone)/scrollArea/ItemList") == 4);
			Assert.Equal(0L, Send("gift.Accept", "\"gift_id\":1")["resultCode"]);
			Assert.Equal(1L, Send("gift.Accept", "\"gift_id\":1")["resultCode"]);

			Tap("UI.Gift(Clone)/scrollArea/ItemList/UI.Gift.ButtonItem(Clone)/button.receive");
			RunUntil(() => Shown("UI.ErrorPopup(Clone)/text.Message"));
			Assert.Equal("このプレゼントはもう受け取っています。", TextOf("UI.ErrorPopup(Clone)/text.Message"));
			TapOk("UI.ErrorPopup");
			RunUntil(IsHome);
		}

		[Fact]
		public void Achievement_ReceiveReached_RewardGoesToTheGiftBox()
		{
			FirstBootToHome();
			Tap("button.Achievement");
			RunUntil(() => Children("UI.Achievement(Clone)/itemList") == 3);
			// 100 coins: the first rank of "save coins" is reached, the others are in progress
			Transform coins = GameObject.Find("UI.Achievement(Clone)/itemList").transform.GetChild(2);
			Assert.Equal("コインを100枚ためる", coins.Find("text.mission_title").GetComponent<Text>().text);
			Assert.False(GameObject.Find("UI.Achievement(Clone)/itemList").transform.GetChild(0).Find("panel.Achievement_full").gameObject.activeSelf);

			TapObject(coins.Find("panel.Achievement_full/button.receive_reward").gameObject);
			RunUntil(() => Shown("UI.YesNoPopup(Clone)/text.Message"));
			Assert.Equal("ボムハート1個をプレゼントに送りました。プレゼントを見ますか？", TextOf("UI.YesNoPopup(Clone)/text.Message"));
			RunUntil(() => coins.Find("text.mission_title").GetComponent<Text>().text == "コインを500枚ためる");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => Children("UI.Gift(Clone)/scrollArea/ItemList") == 5);
			// the reward has no expiry
			Transform reward = GameObject.Find("UI.Gift(Clone)/scrollArea/ItemList").transform.GetChild(4);
			Assert.Equal("ボムハート", reward.Find("text.ItemName").GetComponent<Text>().text);
			Assert.False(reward.Find("text.remaining").gameObject.activeSelf);
		}

		[Fact]
		public void Achievement_ReceivedOrNotReached_TheServerRefusesAndTheErrorIsShown()
		{
			FirstBootToHome();
			Assert.Equal("ACHIEVEMENT_NOT_REACHED", Send("achievement.Receive", "\"achievement_id\":1,\"rank\":1")["errorCode"]);
			Tap("button.Achievement");
			RunUntil(() => Children("UI.Achievement(Clone)/itemList") == 3);
			Assert.Equal(0L, Send("achievement.Receive", "\"achievement_id\":3,\"rank\":1")["resultCode"]);

			Transform coins = GameObject.Find("UI.Achievement(Clone)/itemList").transform.GetChild(2);
			TapObject(coins.Find("panel.Achievement_full/button.receive_reward").gameObject);
			RunUntil(() => Shown("UI.ErrorPopup(Clone)/text.Message"));
			Assert.Equal("この実績の報酬はもう受け取っています。", TextOf("UI.ErrorPopup(Clone)/text.Message"));
		}

		[Fact]
		public void Information_OpenAPage_ReadAndBackHome()
		{
			FirstBootToHome();
			Assert.True(Shown("button.Information/image.InformationBadge"));
			Tap("button.Information");
			RunUntil(() => Children("UI.Information(Clone)/itemList") == 3);
			Transform first = GameObject.Find("UI.Information(Clone)/itemList").transform.GetChild(0);
			Assert.True(first.Find("image.New").gameObject.activeSelf);

			TapObject(first.gameObject);
			RunUntil(() => Shown("UI.InformationPopup(Clone)/text.Title"));
			Assert.Equal("お知らせ", TextOf("UI.InformationPopup(Clone)/text.Title"));
			TapOk("UI.InformationPopup");
			Assert.False(first.Find("image.New").gameObject.activeSelf);

			Tap("UI.Information(Clone)/button.Back");
			RunUntil(IsHome);
			// the news were read: the home's badge is off and no popup opens, the take-over notice does
			RunUntil(() => Shown("UI.TransitNoticePopup(Clone)"));
			Assert.False(Shown("button.Information/image.InformationBadge"));
		}

		[Fact]
		public void BomberNews_OnTheNextHome_PagesAndGoesToTheRanking()
		{
			FirstBootToHome();
			Tap("button.Information");
			Tap("UI.Information(Clone)/button.Back");
			RunUntil(IsHome);
			TapOk("UI.TransitNoticePopup");

			RunUntil(() => Shown("UI.BomberNews(Clone)/text.SerialNo"));
			string serial = TextOf("UI.BomberNews(Clone)/text.SerialNo");
			Tap("UI.BomberNews(Clone)/button.Previous");
			RunUntil(() => Shown("UI.BomberNews(Clone)/text.SerialNo") && TextOf("UI.BomberNews(Clone)/text.SerialNo") != serial);
			Tap("UI.BomberNews(Clone)/button.Ranking");
			RunUntil(() => Shown("UI.Ranking(Clone)/Header.Total"));
		}

		// the players changed on the server (kept in its state, read again at the next sign-in), then a later boot to
		// the home past its start-up popups
		void LaterBootWith(Action<GameServer.Player, List<GameServer.Player>> change)
		{
			string path = Path.Combine(m_dataPath, "state.json");
			m_server.Save(path);
			var options = new JsonSerializerOptions { IncludeFields = true };
			var players = JsonSerializer.Deserialize<List<GameServer.Player>>(File.ReadAllText(path), options);
			string me = SaveData.Load().playerId;
			change(players.Find(player => player.playerId == me), players.FindAll(player => player.playerId != me));
			File.WriteAllText(path, JsonSerializer.Serialize(players, options));
			m_server.Load(path);
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
		}

		[Fact]
		public void Gift_AnAvatarAlreadyHeld_LevelsItUp()
		{
			FirstBootToHome();
			LaterBootWith((me, others) => me.GiveGift(GameServer.Player.ITEM_AVATAR, 1, 1, "おまけ", 0, 0));
			Tap("button.Present");
			RunUntil(() => Children("UI.Gift(Clone)/scrollArea/ItemList") == 5);
			TapObject(GameObject.Find("UI.Gift(Clone)/scrollArea/ItemList").transform.GetChild(4).Find("button.receive").gameObject);

			RunUntil(() => Shown("UI.AvaterLevelUp(Clone)/text.Level"));
			Assert.Equal("Lv.1", TextOf("UI.AvaterLevelUp(Clone)/text.LevelBefore"));
			Assert.Equal("Lv.2", TextOf("UI.AvaterLevelUp(Clone)/text.Level"));
			TapOk("UI.AvaterLevelUp");
			RunUntil(() => Shown("UI.OkPopup(Clone)"));
			Assert.Equal(2, ServerData.Instance.userAvatarData.GetAvatarData(1).level);
		}

		// the ranking's rows shown, from the top: "rank name"
		static List<string> RankingRows()
		{
			List<string> rows = new List<string>();
			GameObject list = GameObject.Find("UI.Ranking(Clone)/List");
			if (list == null) { return rows; }
			foreach (Transform row in list.transform)
			{
				if (row.gameObject.activeSelf)
				{
					rows.Add(row.Find("text.Rank").GetComponent<Text>().text + " " + row.Find("text.playerName").GetComponent<Text>().text);
				}
			}
			return rows;
		}

		[Fact]
		public void Ranking_WithoutABattle_OnlyTheTotalAndTheGroupTabExplains()
		{
			FirstBootToHome();
			Tap("button.Ranking");
			RunUntil(() => Shown("UI.Ranking(Clone)/Nodata"));
			Assert.True(Shown("UI.Ranking(Clone)/Header.Total"));
			Tap("UI.Ranking(Clone)/button.Gourp");
			RunUntil(() => Shown("UI.OkPopup(Clone)/text.Message"));
			Assert.Equal("オンライン対戦で遊ぶとグループランキングに参加できます。", TextOf("UI.OkPopup(Clone)/text.Message"));
		}

		[Fact]
		public void Ranking_GroupTotalAndLastPeriod_FromThePlayersPoints()
		{
			FirstBootToHome();
			for (int i = 0; i < 2; i++) { m_server.Execute("{\"command_name\":\"account.Regist\",\"params\":{\"platform\":2}}"); }
			int period = DateTime.UtcNow.Year * 12 + DateTime.UtcNow.Month - 1;
			LaterBootWith((me, others) => {
				me.nickname = "わたし";
				me.bp = 30;
				others[0].nickname = "まえのトップ";
				others[0].bp = 70;
				others[0].rankingPeriod = period - 1;		// last period's points
				others[1].nickname = "トップ";
				others[1].bp = 50;
				others[1].rank = 3;							// in another group
			});

			Tap("button.Ranking");
			RunUntil(() => RankingRows().Count == 1 && RankingRows()[0] == "1 わたし");
			Assert.True(Shown("UI.Ranking(Clone)/Header.Group"));
			Tap("UI.Ranking(Clone)/button.Total");
			RunUntil(() => RankingRows().Count == 2 && RankingRows()[1] == "2 わたし");
			Assert.Equal("1 トップ", RankingRows()[0]);
			Tap("UI.Ranking(Clone)/button.LastTime");
			RunUntil(() => RankingRows().Count == 1 && RankingRows()[0] == "1 まえのトップ");

			Tap("UI.Ranking(Clone)/button.ThisTime");
			Tap("UI.Ranking(Clone)/button.RankingReward");
			RunUntil(() => Children("UI.RankingReward(Clone)/Content") == 4);
			Transform second = GameObject.Find("UI.RankingReward(Clone)/Content").transform.GetChild(1);
			Assert.Equal("2位～3位", second.Find("text.Rank").GetComponent<Text>().text);
			Assert.True(second.Find("image.You").gameObject.activeSelf);
			TapOk("UI.RankingReward");
			Tap("UI.Ranking(Clone)/button.Back");
			RunUntil(IsHome);
		}
	
		[Fact]
		public void Home_BadgesAndCampaignButtons_TheEventOpensItsWebView()
		{
			FirstBootToHome();
			Assert.True(Shown("button.Present/image.PresentBadge"));
			Assert.True(Shown("button.Information/image.InformationBadge"));
			Assert.True(Shown("button.Achievement/image.AchievementBadge"));
			Assert.False(Shown("button.Settings/image.SettingsBadge"));
			Assert.True(Shown("UI.Home(Clone)/UI.Home.EventButton_Practice"));

			Tap("UI.Home(Clone)/UI.Home.EventButton(Clone)");
			RunUntil(() => Shown("UI.WebView(Clone)/button.Back"));
			Tap("UI.WebView(Clone)/button.Back");
			RunUntil(() => !Shown("UI.WebView(Clone)") && IsHome());
			Tap("UI.Home(Clone)/UI.Home.EventButton_Practice");
			RunUntil(() => Shown("UI.PracticeInfoPopup(Clone)"));
		}

		[Fact]
		public void Home_DeepLinkFromTheActivity_AskedThenGoesToTheGifts()
		{
			FirstBootToHome();
			Boot();
			m_host.Command("url vsbomber://gotoGift");
			Tap("button.Start");
			RunUntil(IsHome);
			// after the news, the take-over notice and the bomber news
			PassHomePopups(() => Shown("UI.YesNoPopup(Clone)/text.Message"));
			Assert.Equal("画面を移動します。よろしいですか？", TextOf("UI.YesNoPopup(Clone)/text.Message"));
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => Children("UI.Gift(Clone)/scrollArea/ItemList") == 4);
		}

		[Fact]
		public void Home_DeepLinkToTheDiamondShop_OpensTheShopNotItsTerms()
		{
			FirstBootToHome();
			Boot();
			m_host.Command("url vsbomber://gotoDiaShop");
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups(() => Shown("UI.YesNoPopup(Clone)/text.Message"));
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => Children("UI.DiamondShop(Clone)/group.DiamondList") == 3);
			Assert.False(Shown("UI.Terms(Clone)"));
		}
	}
}
