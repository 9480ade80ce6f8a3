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
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			Tap("button.friendBattle");
			Tap("UI.NGameNotice(Clone)/button.Skip");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);
		}

		// a normal room made: its number on the share screen
		string CreateRoom()
		{
			AtPreparation();
			Tap("UI.FMatchingPreparation(Clone)/button.createRoom");
			Tap("UI.FMatchingCreateRoomPopup(Clone)/button.Ok");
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

		[Fact]
		public void RoomCreated_JoinedByItsNumber_StageChanged_PlayedToTheResult()
		{
			string roomNo = CreateRoom();
			Tap("UI.FMatchingShareRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName1", "ボンバー"));

			string ssid = Regist("ともだち");
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["result"])["command_result"];
			Assert.Equal(0L, room["are_you_owner"]);
			Assert.Equal("ボンバー", room["owner_name"]);
			var member = new MatchingSocketClient();
			MatchingGroup group = null;
			member.OnEntry += (sender, e) => group = e.Command.Group;
			member.JoinParams.BattleType = BattleType.FRIEND_NORMAL;
			member.JoinParams.PassCode = (uint)(long)room["pass_code"];
			member.Connect((string)room["lobby_host"], Convert.ToUInt16(room["lobby_port"]), ssid);
			RunUntil(() => Shows("UI.FMatching(Clone)/text.playerName2", "ともだち"));
			Assert.Equal(2, group.Players.Count);
			MatchingGroup begun = null;
			member.OnMapChange += (sender, e) => group = e.Command.Group;
			member.OnBeginBattle += (sender, e) => begun = e.Command.Group;

			// the owner changes the stage to the random one: told to the member
			Tap("UI.FMatching(Clone)/button.ChangeStage");
			Tap("UI.FMatchingSelectStage.Item(Clone)");
			Tap("UI.FMatchingSelectStage(Clone)/button.Ok");
			RunUntil(() => Shows("UI.FMatching(Clone)/text.Stage", "ランダム") && group.MapSituationID == 0);

			// the owner begins: both get the battle server's room, on a stage of the room's
			Tap("UI.FMatching(Clone)/button.Ok");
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
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendBattleResultSequence && Shows("UI.FGameResult(Clone)/text.playerName1", "ボンバー"));
			bomber.Dispose();
			var users = (List<object>)((Dictionary<string, object>)((Dictionary<string, object>)Call("onlinebattle.GetFriendResult", ssid)["result"])["command_result"])["friend_battle_users"];
			Assert.Equal(2, users.Count);
			// a normal room: each paid fr_coin (100 of the 100 a new player has)
			Assert.Equal(0, m_server.FindSession(ssid).coin);
			Assert.Equal(0, m_server.FindSession(Garvetra.Wt.WebApi.SessionID).coin);

			// back: the room is cleared, the preparation again
			Tap("UI.FGameResult(Clone)/button.Back");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);
			Assert.Equal("ROOM_NOT_FOUND", Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["errorCode"]);
		}

		// a number no room has: the server's error, on the input screen
		[Fact]
		public void WrongRoomNumber_ShowsTheError()
		{
			AtPreparation();
			Tap("UI.FMatchingPreparation(Clone)/button.JoinRoom");
			RunUntil(() => GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField") != null);
			GameObject.Find("UI.FMatchingInputRoomNo(Clone)/InputField").GetComponent<InputField>().text = "12345";
			Tap("UI.FMatchingInputRoomNo(Clone)/button.Ok");
			RunUntil(() => Shows("UI.ErrorPopup(Clone)/text.Message", "その部屋番号の部屋はありません。"));
			Tap("UI.ErrorPopup(Clone)/button.Ok");
			RunUntil(() => GameObject.Find("UI.ErrorPopup(Clone)") == null);
			Assert.IsType<FriendMatchingInputRoomNoSequence>(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence());
		}

		// the owner backs out of the share screen: the room is cleared, its number and pass code let no one in
		[Fact]
		public void RoomClearedByItsOwner_NoLongerJoined()
		{
			string roomNo = CreateRoom();
			string ssid = Regist("ともだち");
			var room = (Dictionary<string, object>)((Dictionary<string, object>)Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}")["result"])["command_result"];
			Tap("UI.FMatchingShareRoomNo(Clone)/button.back");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is FriendMatchingPreparationSequence);

			Dictionary<string, object> reply = Call("friendbattle.GetRoom", ssid, "{\"pass_phrase\":\"" + roomNo + "\"}");
			Assert.Equal("ROOM_NOT_FOUND", reply["errorCode"]);
			var member = new MatchingSocketClient();
			EntryFailState? failed = null;
			member.OnEntryFailed += (sender, e) => failed = e.Command.State;
			member.JoinParams.BattleType = BattleType.FRIEND_NORMAL;
			member.JoinParams.PassCode = (uint)(long)room["pass_code"];
			member.Connect((string)room["lobby_host"], Convert.ToUInt16(room["lobby_port"]), ssid);
			Assert.True(SpinWait.SpinUntil(() => failed != null, 5000));
			member.Dispose();
		}
	}
}
