using System;
using System.Collections.Generic;
using System.Threading;
using Garvetra.Bom.Net;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Matching;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The friend battle from the home screen, through the host and GameMain: a room made, shared and joined by its
	// number by a second player (friendbattle.*), the lobby on the matching server's group of the room's pass code,
	// a wrong number, a room cleared by its owner
	[Collection("Engine")]
	public class FriendBattleTests : HostTestBase
	{
		int m_startCoin = 100;

		static string TextOf(string path) => GameObject.Find(path).GetComponent<Text>().text;

		static bool Shows(string path, string text) => GameObject.Find(path) != null && TextOf(path) == text;

		// a player who has cleared the stages that unlock the friend battle, at the friend battle's preparation
		void AtPreparation()
		{
			FirstBootToHome();
			PassHomePopups();
			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			player.lastUnlockedStage = 11;
			player.nickname = "ボンバー";
			player.coin = m_startCoin;
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			Tap("button.friendBattle");
			Tap("UI.NGameNotice(Clone)/button.Skip");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);
		}

		// a normal or treat room made: its number on the share screen
		string CreateRoom(bool isTreat = false)
		{
			AtPreparation();
			Tap("UI.FMatchingPreparation(Clone)/button.createRoom");
			Tap(isTreat ? "UI.FMatchingCreateRoomPopup(Clone)/button.Alt" : "UI.FMatchingCreateRoomPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.FMatchingShareRoomNo(Clone)/text.RoomNo") != null);
			return TextOf("UI.FMatchingShareRoomNo(Clone)/text.RoomNo");
		}

		Dictionary<string, object> Call(string command, string ssid, string parameters = "{}")
		{
			return (Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":" + parameters + "}"));
		}

		// a second player, who has cleared the same stages
		string Regist(string nickname)
		{
			var result = (Dictionary<string, object>)Call("account.Regist", "", "{\"platform\":2}")["result"];
			string ssid = (string)result["ssid"];
			GameServer.Player player = m_server.FindSession(ssid);
			player.nickname = nickname;
			player.lastUnlockedStage = 11;
			return ssid;
		}

		// the owner's room (normal or treat) made and shared; a second player joins it by its number, the owner begins
		// (on the random stage if asked), both play: the owner wins and sees the result. The second player's session
		bool m_randomStage;

		string PlayedToTheResult(bool isTreat, out string roomNo)
		{
			roomNo = CreateRoom(isTreat);
			Tap("UI.FMatchingShareRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName1", "ボンバー"));
			// the owner's lobby has the host's title
			Assert.NotNull(GameObject.Find("UI.FMatching(Clone)/image.Title_host"));
			Assert.Null(GameObject.Find("UI.FMatching(Clone)/image.Title_member"));

			string ssid = Regist("ともだち");
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["result"])["command_result"];
			Assert.Equal(0L, room["are_you_owner"]);
			Assert.Equal("ボンバー", room["owner_name"]);
			var member = new MatchingSocketClient();
			MatchingGroup group = null;
			member.OnEntry += (sender, e) => group = e.Command.Group;
			member.JoinParams.BattleType = isTreat ? BattleType.FRIEND_TREAT : BattleType.FRIEND_NORMAL;
			member.JoinParams.PassCode = (uint)(long)room["pass_code"];
			member.Connect((string)room["lobby_host"], Convert.ToUInt16(room["lobby_port"]), ssid);
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName2", "ともだち"));
			Assert.Equal(2, group.Players.Count);
			MatchingGroup begun = null;
			member.OnMapChange += (sender, e) => group = e.Command.Group;
			member.OnBeginBattle += (sender, e) => begun = e.Command.Group;

			if (m_randomStage)
			{
				// the owner changes the stage to the random one: told to the member
				Tap("UI.FMatching(Clone)/Parent/button.ChangeStage");
				Tap("UI.FMatchingSelectStage.Item(Clone)");
				Tap("UI.FMatchingSelectStage(Clone)/button.Ok");
				RunUntil(() => Shows("UI.FMatching(Clone)/Parent/text.StageParent", "ランダム") && group.MapSituationID == 0);
			}

			// the owner begins: both get the battle server's room, on a stage of the room's
			Tap("UI.FMatching(Clone)/Parent/button.Ok");
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => begun != null && BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is NetGameLoadingSequence);
			Assert.Equal(1u, begun.MapSituationID);
			Assert.NotEqual(0ul, begun.RoomID);
			member.Dispose();

			// both in the battle: the member is beaten, the owner wins; both see the result
			var bomber = new BattleSocketClient();
			sbyte index = -1;
			bomber.OnReceiveJoinResponse += (sender, e) => index = e.Command.PlayerIndex;
			bomber.OnReceiveSequenceUpdate += (sender, e) => {
				if (e.Command.BattleInfo.Sequence == BattleSequence.READY_WAIT) { bomber.Ready(); }
				if (e.Command.BattleInfo.Sequence == BattleSequence.BATTLING) { bomber.NotifyDeath(index, index, new CharacterPosition(1, 1), new CellPosition(1, 1)); }
			};
			bomber.Connect(begun.Host, begun.Port, ssid);
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendBattleResultSequence && Shows("UI.FGameResult(Clone)/text.playerName1", "ボンバー")
				&& m_server.FindSession(Garvetra.Wt.WebApi.SessionID).battleRoomId == 0);	// its onlinebattle.GetFriendResult answered (the names show before)
			bomber.Dispose();
			var users = (List<object>)((Dictionary<string, object>)((Dictionary<string, object>)Call("onlinebattle.GetFriendResult", ssid)["result"])["command_result"])["friend_battle_users"];
			Assert.Equal(2, users.Count);
			return ssid;
		}

		[Fact]
		public void RoomCreated_JoinedByItsNumber_StageChanged_PlayedToTheResult_ContinuedInTheSameRoom()
		{
			m_startCoin = 200;
			m_randomStage = true;
			string roomNo;
			string ssid = PlayedToTheResult(false, out roomNo);
			// a normal room: each paid fr_coin (100)
			Assert.Equal(0, m_server.FindSession(ssid).coin);
			Assert.Equal(100, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).coin);

			// continue: the lobby of the same room again, its owner's
			Tap("UI.FGameResult(Clone)/button.Continue");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingSequence
				&& Shows("UI.FMatching(Clone)/text.playerName1", "ボンバー") && GameObject.Find("UI.FMatching(Clone)/Parent/button.Ok") != null);
			Assert.Equal(roomNo, TextOf("UI.FMatching(Clone)/text.RoomNo"));
		}

		// a treat room: only its owner pays, ft_coin (300); after the result's wait the owner, with enough coins left for
		// a normal room but too few for another treat room, is told so; back: the room is cleared, the preparation again
		[Fact]
		public void TreatRoom_TheOwnerPays_TooFewCoinsToContinue_BackClearsTheRoom()
		{
			m_startCoin = 400;
			string roomNo;
			string ssid = PlayedToTheResult(true, out roomNo);
			Assert.Equal(100, m_server.FindSession(ssid).coin);
			Assert.Equal(100, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).coin);

			RunUntil(() => GameObject.Find("UI.NoCoinAndTicketPopup(Clone)") != null);
			Assert.NotNull(GameObject.Find("UI.FGameResult(Clone)"));
			Tap("UI.NoCoinAndTicketPopup(Clone)/button.Cancel");
			Tap("UI.FGameResult(Clone)/button.Back");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);
			Assert.Equal("ROOM_NOT_FOUND", Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["errorCode"]);
		}

		// the owner copies the room's number and shares it, then backs out of the share screen: the room is cleared, its
		// pass code lets no one in, and its number pasted on the input screen is a number no room has: the server's
		// error, on the input screen
		[Fact]
		public void RoomNumberCopiedAndShared_RoomClearedByItsOwner_ItsNumberNoLongerJoined()
		{
			string roomNo = CreateRoom();
			string ssid = Regist("ともだち");
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["result"])["command_result"];
			Tap("UI.FMatchingShareRoomNo(Clone)/button.Copy");
			RunUntil(() => Shows("UI.OkPopup(Clone)/text.Message", "部屋番号をコピーしました。"));
			Tap("UI.OkPopup(Clone)/button.Ok");
			Tap("UI.FMatchingShareRoomNo(Clone)/button.share");
			RunUntil(() => Shows("UI.YesNoPopup(Clone)/text.Message", "部屋番号をシェアしますか？"));
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.YesNoPopup(Clone)") == null);
			Tap("UI.FMatchingShareRoomNo(Clone)/button.back");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);

			var member = new MatchingSocketClient();
			EntryFailState? failed = null;
			member.OnEntryFailed += (sender, e) => failed = e.Command.State;
			member.JoinParams.BattleType = BattleType.FRIEND_NORMAL;
			member.JoinParams.PassCode = (uint)(long)room["pass_code"];
			member.Connect((string)room["lobby_host"], Convert.ToUInt16(room["lobby_port"]), ssid);
			Assert.True(SpinWait.SpinUntil(() => failed != null, 5000));
			member.Dispose();

			Tap("UI.FMatchingPreparation(Clone)/button.JoinRoom");
			Tap("UI.FMatchingInputRoomNo(Clone)/Button.Paste");
			RunUntil(() => GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField").GetComponent<InputField>().text == roomNo);
			Tap("UI.FMatchingInputRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.ErrorPopup(Clone)/text.Message", "その部屋番号の部屋はありません。"));
			Tap("UI.ErrorPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ErrorPopup(Clone)") == null);
			Assert.IsType<FriendMatchingInputRoomNoSequence>(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence());
		}

		// a normal room's number, joined by a player without coins or tickets: the code's check offers them, a video's
		// reward (a friend battle ticket) lets the player in
		[Fact]
		public void JoinedWithoutCoins_TheVideosTicketLetsThePlayerIn()
		{
			m_startCoin = 0;
			AtPreparation();
			string owner = Regist("ともだち");
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.CreateRoom", owner, "{\"is_treat\":0}")["result"])["command_result"];
			Tap("UI.FMatchingPreparation(Clone)/button.JoinRoom");
			RunUntil(() => GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField") != null);
			GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField").GetComponent<InputField>().text = (string)room["pass_phrase"];
			RunUntil(() => BomGameEngine.GetInstance().GetAdManager().IsShowADVideoButton(BomType.AD_LOCATION.AdFriendsStart));	// its video loaded
			Tap("UI.FMatchingInputRoomNo(Clone)/button.Ok");
			Tap("UI.NoCoinAndTicketPopup(Clone)/UI.VideoAds/UI.VideoAds/before/button");
			RunUntil(() => GameObject.Find("UI.NoCoinAndTicketPopup(Clone)") == null && m_server.FindSession(Garvetra.Wt.WebApi.SessionID).friendTicket == 1);
			Tap("UI.FMatchingInputRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName1", "ボンバー"));
		}

		// the deep link gotoFriend?RoomID= from the activity: asked, then the room's number on the input screen, joined
		// (a treat room: joined without coins, through the popup that names its owner)
		[Fact]
		public void DeepLink_JoinsTheTreatRoomOfItsNumber()
		{
			FirstBootToHome();
			PassHomePopups();
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = 11;
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).nickname = "ボンバー";
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).coin = 0;
			string owner = Regist("ともだち");
			m_server.FindSession(owner).coin = 300;
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.CreateRoom", owner, "{\"is_treat\":1}")["result"])["command_result"];
			Boot();
			m_host.Command("url vsbomber://gotoFriend?RoomID=" + room["pass_phrase"]);
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups(() => GameObject.Find("UI.YesNoPopup(Clone)/text.Message") != null);
			Tap("UI.YesNoPopup(Clone)/button.Ok");
			Tap("UI.NGameNotice(Clone)/button.Skip");
			RunUntil(() => GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField") != null);
			Assert.Equal(room["pass_phrase"], GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField").GetComponent<InputField>().text);
			Tap("UI.FMatchingInputRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.GochiPopup(Clone)/text.OwnerName", "ともだち"));
			Tap("UI.GochiPopup(Clone)/button.Ok");
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName1", "ボンバー"));
			// a member: the room's stage shown, neither its change nor the begin button (the owner's)
			Assert.NotNull(GameObject.Find("UI.FMatching(Clone)/Child/text.Stage"));
			Assert.Null(GameObject.Find("UI.FMatching(Clone)/Parent"));
		}
	}
}
