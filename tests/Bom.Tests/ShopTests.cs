/*
 * Checks the shops, the heart and coin popups, billing and the ads from the client's side and, in
 * the Server_ tests, from the server's side alone. HomeWith prepares a player by editing the
 * server's saved state and booting the client again, so every value a test gives the player is
 * read at sign-in. Execute and Regist instead send commands straight to m_server with no client.
 * Screens are driven by Tap, RunUntilText and TapWhenEnabled, and LogOf collects the engine's log
 * so the AdMob interstitial lines can be counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The shops, their popups and the ads from the home screen, through the host's frame loop, against the stand-in
	// game server: the item shop (shop.BuyItem), the diamond shop (billing through the IAB stand-in, which never pays),
	// the no-heart, no-coin and video-ads popups, the login bonus and slot.
	[Collection("Engine")]
	public class ShopTests : HostTestBase
	{
		/// <summary>
		/// With IncludeFields, public fields of GameServer.Player are serialized as well as
		/// properties, so values kept in fields survive the round trip through state.json.
		/// </summary>
		static readonly JsonSerializerOptions STATE_OPTIONS = new JsonSerializerOptions { IncludeFields = true };

		// a new player at home, with what the test gives it on the server (kept in the server's state, read at sign-in)
		void HomeWith(Action<GameServer.Player> change, bool passPopups = true)
		{
			FirstBootToHome();
			// The server's whole state goes out to state.json, the player is changed and the state
			// is loaded back; Boot below then signs the client in again, reading the changed
			// values.
			string path = Path.Combine(m_dataPath, "state.json");
			m_server.Save(path);
			List<GameServer.Player> players = JsonSerializer.Deserialize<List<GameServer.Player>>(File.ReadAllText(path), STATE_OPTIONS);
			change(players[0]);
			File.WriteAllText(path, JsonSerializer.Serialize(players, STATE_OPTIONS));
			m_server.Load(path);
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			// Left false by the login bonus test, which taps through the home popups itself until
			// the bonus shows.
			if (passPopups)
			{
				PassHomePopups();
			}
		}

		// a command to the server alone, as the client sends it; its reply
		Dictionary<string, object> Execute(string ssid, string command, string parameters)
		{
			// The reply is parsed by MiniJSON, so objects become Dictionary<string, object> and
			// integers long, hence the 1L in the assertions.
			return (Dictionary<string, object>)MiniJSON.Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{" + parameters + "}}"));
		}

		string Regist()
		{
			// A null ssid concatenates as empty, so account.Regist goes without a session; the
			// ssid it answers with belongs to a new player that no client has signed in as.
			return (string)((Dictionary<string, object>)Execute(null, "account.Regist", "\"platform\":2")["result"])["ssid"];
		}

		static object Profile(Dictionary<string, object> reply, string key)
		{
			return ((Dictionary<string, object>)((Dictionary<string, object>)reply["result"])["user_profile_data"])[key];
		}

		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<Text>().text;
		}

		void RunUntilText(string path, string text)
		{
			// The object must exist before its text is read, since TextOf does not guard against a
			// missing one; when the wait fails, the host gets its screen command and the same
			// exception is rethrown.
			try { RunUntil(() => GameObject.Find(path) != null && TextOf(path) == text); }
			catch (Exception) { m_host.Command("screen"); throw; }
		}

		// from home: stage 10 played from the stage select and lost (a bomb set where the player stands), its continue declined
		void LoseStageTen()
		{
			Tap("button.comBattle");
			// Both the stage button and the absence of UI.Loading are waited for before the tap.
			RunUntil(() => GameObject.Find("UI.StageSelect.Container/UI.ComBattleStageSelect.Fg1(Clone)/button.Stage10") != null && GameObject.Find("UI.Loading(Clone)") == null);
			Tap("UI.StageSelect.Container/UI.ComBattleStageSelect.Fg1(Clone)/button.Stage10");
			TapWhenEnabled("UI.ComBattleStageSelectPopup(Clone)/button.Play");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
			Tap("UI.Game(Clone)/Bom");	// and stays on it
			// Declining the continue leads on to the lose result that the callers handle next.
			TapWhenEnabled("UI.ContinuePopup(Clone)/button.Cancel");
		}

		// the engine's log while the action runs
		static List<string> LogOf(Action run)
		{
			List<string> log = new List<string>();
			// Messages are added under a lock on the list, and the handler is taken off in
			// finally, so a failing run leaves no listener behind.
			Application.LogCallback onLog = (text, stackTrace, type) => { lock (log) { log.Add(text); } };
			Application.logMessageReceived += onLog;
			try
			{
				run();
			}
			finally
			{
				Application.logMessageReceived -= onLog;
			}
			return log;
		}

		// a button that the screen enables once its count-ups or loading are done
		void TapWhenEnabled(string path)
		{
			// The object has to exist and its LORBERIA.UIComponent report itself interactable
			// before the tap.
			RunUntil(() => GameObject.Find(path) != null && GameObject.Find(path).GetComponent<LORBERIA.UIComponent>().GetComponentInteractable());
			Tap(path);
		}

		[Fact]
		public void ItemShop_BuyGlassesWithDiamonds_CountsAndStatusBarUpdated()
		{
			// 10 diamonds, and the glasses cost 7 for 3, so afterwards the shop shows 3 owned and
			// the status bar 10 − 7 = 3.
			HomeWith(player => player.diamondFree = 10);

			Tap("button.Shop");
			RunUntilText("button.Glasses/text.Glasses.Price", "7");
			Assert.Equal("3", TextOf("button.Glasses/text.Glasses.Amount"));
			Assert.Equal("0", TextOf("button.Glasses/text.Glasses.Num"));
			Tap("button.Glasses");
			RunUntilText("UI.YesNoPopup(Clone)/text.Message", "グラスを3個、ダイヤ7個で買いますか？");
			Tap("UI.YesNoPopup(Clone)/button.Ok");

			RunUntilText("button.Glasses/text.Glasses.Num", "3");
			RunUntilText("UI.UserStatus(Clone)/button.Diamond/text.Diamond", "3");
		}

		[Fact]
		public void DiamondShop_BuyAsksTheAgeThenTheStoreNeverPays_NoDiamondAdded()
		{
			FirstBootToHome();

			Tap("UI.UserStatus(Clone)/button.Diamond");
			// The first item listed, 10 diamonds for ¥120, is the one bought; three items are
			// listed.
			RunUntilText("UI.DiamondShop.ButtonItem(Clone)/text.number_of_diamonds", "10");
			Assert.Equal(3, GameObject.Find("group.DiamondList").transform.childCount);
			Assert.Equal("¥120", TextOf("UI.DiamondShop.ButtonItem(Clone)/text.price"));
			Tap("UI.DiamondShop.ButtonItem(Clone)");
			RunUntilText("UI.YesNoPopup(Clone)/text.Message", "ダイヤ10個を購入しますか？");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			// The age answer comes before the store is asked; the store then pays nothing, so the
			// error popup appears and the diamonds stay at 0.
			Tap("UI.AgeVerificationPopup(Clone)/button.mt17");

			RunUntilText("UI.BootErrorPopup(Clone)/text.Message", "購入できませんでした。");
			Assert.Equal("0", TextOf("UI.UserStatus(Clone)/button.Diamond/text.Diamond"));
		}

		[Fact]
		public void DiamondShop_UnfinishedPurchaseIsRetried_EndBillAddsItsDiamonds()
		{
			FirstBootToHome();
			string receipt = "{\"productId\":\"bom.diamond.50\",\"orderId\":\"test-order-1\"}";
			// A bought but unconsumed purchase of bom.diamond.50 in the store's inventory; opening
			// the diamond shop is enough for the client to finish it through EndBill.
			GarvetraCommonIAB.AndroidIAB.AddToInventory(new GarvetraCommonIAB.Purchase(receipt, "test-signature"));

			Tap("UI.UserStatus(Clone)/button.Diamond");

			// From 0, the status bar must reach 55 with no further tap.
			RunUntilText("UI.UserStatus(Clone)/button.Diamond/text.Diamond", "55");
		}

		[Fact]
		public void ItemShop_TooFewDiamonds_OpensTheDiamondShop()
		{
			FirstBootToHome();

			Tap("button.Shop");
			// A new player has no diamonds, so confirming the barrier leads to the diamond shop,
			// and the barrier count stays 0.
			Tap("button.Barrier");
			Tap("UI.YesNoPopup(Clone)/button.Ok");

			RunUntil(() => GameObject.Find("UI.DiamondShop(Clone)/group.DiamondList/UI.DiamondShop.ButtonItem(Clone)") != null);
			Assert.Equal("0", TextOf("button.Barrier/text.Barrier.Num"));
		}

		[Fact]
		public void NoHeart_HeartButtonWithoutHearts_FillHeartWithDiamonds()
		{
			// No hearts, restoring just begun, and 6 diamonds; filling costs 5, so the bar ends at
			// 5 hearts and 1 diamond.
			HomeWith(player => { player.heart = 0; player.heartRestoreStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); player.diamondFree = 6; });
			Assert.Equal("0", TextOf("UI.UserStatus(Clone)/button.Heart/text.Heart"));

			Tap("UI.UserStatus(Clone)/button.Heart");
			RunUntilText("UI.NoHeartAndCoinPopup(Clone)/button.Ok/text.Price", "5");
			Tap("UI.NoHeartAndCoinPopup(Clone)/button.Ok");
			RunUntilText("UI.YesNoPopup(Clone)/text.Message", "ダイヤ5個でボムハートを満タンにしますか？");
			Tap("UI.YesNoPopup(Clone)/button.Ok");

			RunUntilText("UI.UserStatus(Clone)/button.Heart/text.Heart", "5");
			RunUntilText("UI.UserStatus(Clone)/button.Diamond/text.Diamond", "1");
			RunUntil(() => GameObject.Find("UI.NoHeartAndCoinPopup(Clone)") == null);
		}

		// the last heart lost on a stage: the lose result offers a heart for a video; that closed, the stage's next Play
		// opens the no-heart popup, whose diamonds fill the hearts (profile.FillHeart), and the stage starts
		[Fact]
		public void NoHeart_LastHeartLostOnAStage_NextPlayFillsTheHeartsWithDiamonds()
		{
			// One heart and 5 diamonds: losing stage 10 takes the last heart, filling takes all 5
			// diamonds, and starting the stage again takes one of the 5 hearts, leaving the server
			// at 4.
			HomeWith(player => { player.heart = 1; player.heartRestoreStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); player.lastUnlockedStage = 10; player.diamondFree = 5; });
			LoseStageTen();
			RunUntilText("UI.PracticeContinuePopup(Clone)/text.Practice.Info.Titlle", "ボムハートがなくなりました");
			// Declines the heart for a video, so the next Play finds no heart.
			Tap("UI.PracticeContinuePopup(Clone)/button.Cancel");
			TapWhenEnabled("UI.ComBattleLoseResult(Clone)/button.Ok");

			TapWhenEnabled("UI.ComBattleStageSelectPopup(Clone)/button.Play");
			Tap("UI.NoHeartAndCoinPopup(Clone)/button.Ok");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntilText("UI.UserStatus(Clone)/button.Heart/text.Heart", "5");
			Assert.Equal("0", TextOf("UI.UserStatus(Clone)/button.Diamond/text.Diamond"));
			TapWhenEnabled("UI.ComBattleStageSelectPopup(Clone)/button.Play");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence);
			Assert.Equal(4, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).heart);
		}

		[Fact]
		public void NoHeart_WithoutDiamonds_GoesToTheDiamondShop()
		{
			HomeWith(player => { player.heart = 0; player.heartRestoreStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });

			Tap("UI.UserStatus(Clone)/button.Heart");
			Tap("UI.NoHeartAndCoinPopup(Clone)/button.Ok");

			RunUntil(() => GameObject.Find("UI.DiamondShop(Clone)/group.DiamondList/UI.DiamondShop.ButtonItem(Clone)") != null);
			Assert.Equal("0", TextOf("UI.UserStatus(Clone)/button.Heart/text.Heart"));
		}

		[Fact]
		public void Server_PurchasesWithoutTheDiamondsAreRefused()
		{
			// A fresh player with no diamonds, made on the server alone.
			string ssid = Regist();

			Dictionary<string, object> buy = Execute(ssid, "shop.BuyItem", "\"item_id\":7");
			Dictionary<string, object> fill = Execute(ssid, "profile.FillHeart", "");

			// Both refusals come as resultCode 1 with errorCode NOT_ENOUGH_DIAMOND, for item 7 as
			// for the heart fill.
			Assert.Equal(1L, buy["resultCode"]);
			Assert.Equal("NOT_ENOUGH_DIAMOND", buy["errorCode"]);
			Assert.Equal(1L, fill["resultCode"]);
			Assert.Equal("NOT_ENOUGH_DIAMOND", fill["errorCode"]);
		}

		[Fact]
		public void Server_BillingAsksTheAgeOnceAndTakesEachReceiptOnce()
		{
			string ssid = Regist();
			// The receipt is JSON carried inside a JSON string, hence its escaped quotes.
			string receipt = "\"receipt\":\"{\\\"productId\\\":\\\"bom.diamond.10\\\",\\\"orderId\\\":\\\"1\\\"}\"";

			// age_category 0 first gets error_cd 1; once 3 has been sent, 0 gets error_cd 0, so
			// the server asks the age only until it knows one.
			Dictionary<string, object> ask = (Dictionary<string, object>)((Dictionary<string, object>)Execute(ssid, "shop.BeginBill", "\"bill_item_id\":1,\"age_category\":0")["result"])["command_result"];
			Execute(ssid, "shop.BeginBill", "\"bill_item_id\":1,\"age_category\":3");
			Dictionary<string, object> known = (Dictionary<string, object>)((Dictionary<string, object>)Execute(ssid, "shop.BeginBill", "\"bill_item_id\":1,\"age_category\":0")["result"])["command_result"];
			// The first EndBill of a receipt for bom.diamond.10 adds 10 diamonds; the same receipt
			// again gets USED_RECEIPT, and a receipt that is not this JSON gets INVALID_RECEIPT.
			Dictionary<string, object> first = Execute(ssid, "shop.EndBill", receipt);
			Dictionary<string, object> again = Execute(ssid, "shop.EndBill", receipt);
			Dictionary<string, object> forged = Execute(ssid, "shop.EndBill", "\"receipt\":\"paid\"");

			Assert.Equal(1L, ask["error_cd"]);
			Assert.Equal(0L, known["error_cd"]);
			Assert.Equal(10L, Profile(first, "diamond"));
			Assert.Equal("USED_RECEIPT", again["errorCode"]);
			Assert.Equal("INVALID_RECEIPT", forged["errorCode"]);
		}

		[Fact]
		public void LoginBonusAndSlot_NextDaysHome_VideosGiveTheirRewards()
		{
			// Whole days since the Unix epoch in UTC; a loginDay of today − 1 with one login day
			// makes this boot the next day's login.
			long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / (24 * 60 * 60);
			HomeWith(player => { player.loginDay = today - 1; player.loginDays = 1; }, false);
			// the news, the take-over notice and the bomber news come first
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			RunUntil(() => {
				GameObject button = GameObject.Find("UI.InformationPopup(Clone)/button.Ok") ?? GameObject.Find("UI.TransitNoticePopup(Clone)/button.Ok")
					?? GameObject.Find("UI.BomberNews(Clone)/button.back");
				// Taps whichever of the three buttons exists, and only while the controller has no
				// decided component and is not locked; the loop ends once the login bonus popup
				// exists.
				if (button != null && uiController.GetDecidedComponent() == null && !uiController.IsLockedAll()) { PlayerLoop.Tap(button); }
				return GameObject.Find("UI.LoginBonusPopup(Clone)") != null;
			});

			RunUntilText("UI.LoginBonusPopup(Clone)/Text.Coin", "100");
			Assert.True(BomUIComponent.GetCoinNum() >= 200);	// and the slot's prize, maybe coins
			int barrier = BomUIComponent.GetBarrierNum();
			Tap("UI.LoginBonusPopup(Clone)/button.loginAd");
			RunUntilText("UI.AdRewardPopup(Clone)/text.Message", "バリアスーツを1個もらいました！");
			// The login ad adds exactly one barrier suit to the count read before it.
			Assert.Equal(barrier + 1, BomUIComponent.GetBarrierNum());
			Tap("UI.AdRewardPopup(Clone)/button.Ok");

			// the reels spin and stop by their animation's events ("stop", "stopped"); only then the prize and the buttons
			RunUntil(() => GameObject.Find("UI.Slot.Login(Clone)/reels/verticalLayout3") != null);
			Assert.Null(GameObject.Find("UI.Slot.Login(Clone)/text.ItemInfo"));
			RunUntil(() => GameObject.Find("UI.Slot.Login(Clone)/button.share") != null);
			Func<int, string> middle = reel => GameObject.Find("UI.Slot.Login(Clone)/reels/verticalLayout" + reel + "/image.Item" + reel + "_2").GetComponent<Image>().sprite.name;
			// All three reels' middle images show the same sprite.
			Assert.Equal(middle(1), middle(2));
			Assert.Equal(middle(1), middle(3));
			Func<bool> flashes = () => Array.TrueForAll(new[] { 1, 2, 3 }, reel => GameObject.Find("UI.Slot.Login(Clone)/reels/image.Get" + reel) != null);
			Assert.True(flashes());	// a prize: the three "get" flashes
			string first = TextOf("UI.Slot.Login(Clone)/text.ItemInfo");
			// Sharing, then closing its OkPopup, gives a second prize: the share button goes, and
			// an ItemInfo text different from the first appears with the flashes.
			Tap("UI.Slot.Login(Clone)/button.share");
			Tap("UI.OkPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.Slot.Login(Clone)/button.share") == null && GameObject.Find("UI.Slot.Login(Clone)/text.ItemInfo") != null);
			Assert.NotEqual(first, TextOf("UI.Slot.Login(Clone)/text.ItemInfo"));
			Assert.True(flashes());
			Tap("UI.Slot.Login(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.Slot.Login(Clone)") == null);
		}

		[Fact]
		public void NoCoin_TooFewCoinsForABattle_VideoGivesAnOnlineTicket()
		{
			HomeWith(player => player.coin = 0);

			// as the online battle's matching checks the coins, once the lobby has had its video loaded
			RunUntil(() => BomGameEngine.GetInstance().GetAdManager().IsShowADVideoButton(BomType.AD_LOCATION.AdOnlineStart));
			// With 0 coins, CheckCoin(100) is false and opens UI.NoCoinAndTicketPopup, which the
			// wait below finds.
			Assert.False(BomGameEngine.GetInstance().GetUIController().CheckCoin(100));
			RunUntilText("UI.NoCoinAndTicketPopup(Clone)/button.BuyTicket/text.Price", "9");
			// Watching the video closes the popup and gives one online battle ticket.
			Tap("UI.NoCoinAndTicketPopup(Clone)/UI.VideoAds/UI.VideoAds/before/button");

			RunUntil(() => GameObject.Find("UI.NoCoinAndTicketPopup(Clone)") == null);
			Assert.Equal(1, BomUIComponent.GetOnlineBattleTicketNum());
		}

		[Fact]
		public void VideoAdsPopup_HeartsOut_VideoGivesAHeart()
		{
			HomeWith(player => { player.heart = 0; player.heartRestoreStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });

			// as a lost stage's result opens it when the hearts are out (it closes at once over a fade or a blind)
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			// Waits out the fade and blind locks that may still be held after booting.
			RunUntil(() => !uiController.IsLocked(BomUIController.Lock.Fade) && !uiController.IsLocked(BomUIController.Lock.Blind));
			uiController.OpenVideoAdsPopup("lang:VideoAds.text.heartMessage", "lang:VideoAds.text.heartTitle",
				BomType.GIFT.ItemID.HEART, BomType.AD_LOCATION.AdSingleResult, null);
			RunUntilText("UI.PracticeContinuePopup(Clone)/text.Description.Practice.Info", "動画を見るとボムハートを1個もらえます。");
			Tap("UI.PracticeContinuePopup(Clone)/button.Practice.Video");

			RunUntilText("UI.UserStatus(Clone)/button.Heart/text.Heart", "1");
			RunUntil(() => GameObject.Find("UI.PracticeContinuePopup(Clone)") == null);
			// gotReward is set in the saved data once the video's heart is given.
			Assert.True(SaveData.Load().gotReward);
		}

		[Fact]
		public void Interstitial_HomeWithoutCoinsAndHearts_ShownThroughTheAdMobStandIn()
		{
			List<string> log = LogOf(() => HomeWith(player => { player.coin = 0; player.heart = 0; player.heartRestoreStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }));

			// Exactly one interstitial line, from AdInterstitialMin, while home opens without
			// coins or hearts.
			Assert.Single(log, "GoogleMobileAds: interstitial shown: AdInterstitialMin");
		}

		// after a game, the result leaving for the stage select and the stage select leaving for home each show their
		// interstitial (counted per place from the server's cnt: the first time, then every rate-th)
		[Fact]
		public void Interstitial_LostStageResultToStageSelectToHome_ShownAtBothPlaces()
		{
			HomeWith(player => player.lastUnlockedStage = 10);

			List<string> log = LogOf(() => {
				LoseStageTen();
				TapWhenEnabled("UI.ComBattleLoseResult(Clone)/button.Ok");
				RunUntil(() => GameObject.Find("UI.ComBattleStageSelectPopup(Clone)/button.Play") != null);	// the stage played opens again
				Tap("button.Back");
				RunUntil(() => GameObject.Find("UI.ComBattleStageSelectPopup(Clone)/button.Play") == null);
				Tap("button.Back");
				RunUntil(IsHome);
			});

			// Only these two interstitial lines, in this order: AdResultOut when the result
			// leaves, AdSingleToHome when the stage select leaves for home.
			Assert.Equal(new[] { "GoogleMobileAds: interstitial shown: AdResultOut", "GoogleMobileAds: interstitial shown: AdSingleToHome" },
				log.FindAll(text => text.StartsWith("GoogleMobileAds: interstitial")));
		}

		[Fact]
		public void Banner_HomeAfterItsTutorial_AdMobBannerOfTheServersSettings()
		{
			HomeWith(player => { });

			// The banner component is added to panel.Banner after home opens, so its presence is
			// waited for before its ADLocation is read.
			RunUntil(() => GameObject.Find("UI.Home(Clone)/panel.Banner").GetComponent<ADBannerAdMobComponent>() != null);
			Assert.Equal(BomType.AD_LOCATION.AdBannerMin, GameObject.Find("UI.Home(Clone)/panel.Banner").GetComponent<ADBannerAdMobComponent>().ADLocation);
		}
	}
}
