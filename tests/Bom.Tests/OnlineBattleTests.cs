using System;
using System.Collections.Generic;
using System.Threading;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Matching;
using MiniJSON;
using Xunit;

namespace Bom.Tests
{
	// The online battle's rules on the stand-in matching and battle servers, through the game's own socket clients
	// (MatchingSocketClient, BattleSocketClient) with two signed-in players: matched into one room, the battle's
	// sequence, a bomb set by one appearing for the other, a death deciding the winner, a dropped connection.
	public class OnlineBattleTests
	{
		const int TIMEOUT = 5000;

		static OnlineBattleTests()
		{
			// the clients block pool threads while they wait (leave, unentry)
			ThreadPool.SetMinThreads(16, 16);
		}

		readonly GameServer.WebApi m_server = new GameServer.WebApi("http://127.0.0.1:1/");

		static void WaitFor(Func<bool> condition)
		{
			Assert.True(SpinWait.SpinUntil(condition, TIMEOUT));
		}

		Dictionary<string, object> Call(string command, string ssid, string parameters = "{}")
		{
			var reply = (Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":" + parameters + "}"));
			return reply;
		}

		// a registered player who has cleared the stages that unlock the online battle
		string Regist(string nickname)
		{
			var result = (Dictionary<string, object>)Call("account.Regist", "", "{\"platform\":2}")["result"];
			string ssid = (string)result["ssid"];
			GameServer.Player player = m_server.FindSession(ssid);
			player.nickname = nickname;
			player.lastUnlockedStage = 21;
			return ssid;
		}

		sealed class Bomber
		{
			public readonly BattleSocketClient client = new BattleSocketClient();
			public readonly List<BattleSequence> sequences = new List<BattleSequence>();
			public Garvetra.Bom.Net.Battle.Commands.BombSetCommand bombSet;
			public Garvetra.Bom.Net.Battle.Commands.ResultCommand result;
			public sbyte index = -1;
			public int leaves;

			public Bomber(MatchingGroup group, string ssid)
			{
				client.OnReceiveJoinResponse += (sender, e) => index = e.Command.PlayerIndex;
				client.OnReceiveInitRequest += (sender, e) => client.SendInitData(client.BattleInfo);
				client.OnReceiveSequenceUpdate += (sender, e) => { lock (sequences) { sequences.Add(e.Command.BattleInfo.Sequence); } };
				client.OnReceiveBombSet += (sender, e) => bombSet = e.Command;
				client.OnReceiveResult += (sender, e) => result = e.Command;
				client.OnReceiveLeave += (sender, e) => leaves++;
				client.Connect(group.Host, group.Port, ssid);
			}

			public bool Reached(BattleSequence sequence)
			{
				lock (sequences) { return sequences.Contains(sequence); }
			}
		}

		// two players matched (the random group of two) and joined into the battle, both ready: the battle starts
		void MatchAndStart(out string[] ssids, out Bomber[] bombers)
		{
			ssids = new[] { Regist("ひとり"), Regist("ふたり") };
			var groups = new MatchingGroup[2];
			var matching = new MatchingSocketClient[2];
			for (int i = 0; i < 2; ++i)
			{
				var info = (Dictionary<string, object>)((Dictionary<string, object>)Call("onlinebattle.GetMatchingConnectionInfo", ssids[i])["result"])["command_result"];
				var connection = (Dictionary<string, object>)info["connection_info"];
				int n = i;
				matching[i] = new MatchingSocketClient();
				matching[i].OnMatchingComplete += (sender, e) => groups[n] = e.Command.Group;
				matching[i].Connect((string)connection["host"], Convert.ToUInt16(connection["port"]), ssids[i]);
			}
			WaitFor(() => groups[0] != null && groups[1] != null);
			Assert.Equal(groups[0].RoomID, groups[1].RoomID);
			Assert.Equal(2, groups[0].Players.Count);
			Assert.Equal("127.0.0.1", groups[0].Host);
			foreach (MatchingSocketClient client in matching) { client.Dispose(); }

			bombers = new[] { new Bomber(groups[0], ssids[0]), new Bomber(groups[1], ssids[1]) };
			Bomber[] both = bombers;
			WaitFor(() => both[0].Reached(BattleSequence.READY_WAIT) && both[1].Reached(BattleSequence.READY_WAIT));
			Assert.Equal(2, bombers[1].client.BattleInfo.Players.Count);
			Assert.Contains(bombers[1].client.BattleInfo.Players, p => p.BasicParams.Name == "ひとり");
			foreach (Bomber bomber in bombers) { bomber.client.Ready(); }
			WaitFor(() => both[0].Reached(BattleSequence.BATTLING) && both[1].Reached(BattleSequence.BATTLING));
		}

		[Fact]
		public void TwoPlayersMatched_BombRelayed_DeathDecidesTheWinnerAndTheResult()
		{
			string[] ssids;
			Bomber[] bombers;
			MatchAndStart(out ssids, out bombers);

			bombers[0].client.SetBomb(new CellPosition(3, 5));
			WaitFor(() => bombers[1].bombSet != null);
			Assert.Equal(bombers[0].index, bombers[1].bombSet.Bomb.PlayerIndex);
			Assert.Equal(3, bombers[1].bombSet.Bomb.Position.X);
			Assert.True(bombers[1].client.BattleInfo.Bombs.ContainsKey(bombers[1].bombSet.Bomb.ID));

			bombers[1].client.NotifyDeath(bombers[1].index, bombers[0].index, new CharacterPosition(1, 1), new CellPosition(1, 1));
			WaitFor(() => bombers[0].Reached(BattleSequence.CLOSE_WAIT) && bombers[1].Reached(BattleSequence.CLOSE_WAIT));
			bombers[1].client.RequestResult();
			WaitFor(() => bombers[1].result != null);
			BattleResult winner = bombers[1].result.Results.Find(r => r.PlayerIndex == bombers[0].index);
			Assert.Equal(BattleResultType.WIN, winner.ResultType);
			Assert.Equal(BattleResultType.LOSE, bombers[1].result.Results.Find(r => r.PlayerIndex == bombers[1].index).ResultType);

			var reply = (Dictionary<string, object>)((Dictionary<string, object>)Call("onlinebattle.GetResult", ssids[0], "{\"room_id\":0}")["result"])["command_result"];
			var result = (Dictionary<string, object>)reply["online_battle_result"];
			Assert.Equal((long)BattleResultType.WIN, result["result_type"]);
			Assert.Equal(30L, result["after_bp_total"]);
			// a result is taken once
			Assert.Equal(1L, Call("onlinebattle.GetResult", ssids[0], "{\"room_id\":0}")["resultCode"]);
			foreach (Bomber bomber in bombers) { bomber.client.Dispose(); }
		}

		[Fact]
		public void ADroppedConnectionLeavesTheRoomAndEndsTheBattle()
		{
			string[] ssids;
			Bomber[] bombers;
			MatchAndStart(out ssids, out bombers);

			m_server.BattleServer.Drop(m_server.FindSession(ssids[1]));
			WaitFor(() => bombers[1].client.IsDisconnected);
			WaitFor(() => bombers[0].leaves == 1 && bombers[0].Reached(BattleSequence.CLOSE_WAIT));
			bombers[0].client.Dispose();
		}

		[Fact]
		public void MatchingBeforeTheUnlockingStageIsRefused()
		{
			var result = (Dictionary<string, object>)Call("account.Regist", "", "{\"platform\":2}")["result"];
			Dictionary<string, object> reply = Call("onlinebattle.GetMatchingConnectionInfo", (string)result["ssid"]);
			Assert.Equal(1L, reply["resultCode"]);
			Assert.Equal("NOT_UNLOCKED", reply["errorCode"]);
		}
	}
}

namespace Bom.Tests
{
	// The online battle from the home screen, through the host and GameMain
	[Collection("Engine")]
	public class OnlineBattleHostTests : HostTestBase
	{
		// a player who has cleared the stages that unlock the online battle, at home
		void UnlockedAtHome()
		{
			FirstBootToHome();
			PassHomePopups();
			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			player.lastUnlockedStage = 21;
			player.nickname = "ボンバー";
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
		}

		// the lobby's OK enters the matching; a second player entering completes the group: the battle's loading
		// starts with the matching group that names the battle server's room
		[Fact]
		public void OnlineFromHome_NoticeLobbyMatching_MatchedIntoTheBattlesLoading()
		{
			UnlockedAtHome();
			GameServer.Player player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			player.bpTotal = player.bp = 10;
			Tap("button.onlineBattle");
			Tap("UI.NGameNotice(Clone)/button.Skip");
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetMatchingConnectionInfo"); } });
			Tap("UI.NMatchingPreparation(Clone)/button.Ok");
			RunUntil(() => UnityEngine.GameObject.Find("UI.NMatchingPopup(Clone)") != null);

			var result = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(
				m_server.Execute("{\"command_name\":\"account.Regist\",\"params\":{\"platform\":2}}")))["result"];
			string ssid = (string)result["ssid"];
			m_server.FindSession(ssid).lastUnlockedStage = 21;
			var info = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"onlinebattle.GetMatchingConnectionInfo\",\"ssid\":\"" + ssid + "\",\"params\":{}}")))["result"])["command_result"];
			var connection = (Dictionary<string, object>)info["connection_info"];
			MatchingGroup group = null;
			var second = new MatchingSocketClient();
			second.OnMatchingComplete += (sender, e) => group = e.Command.Group;
			second.Connect((string)connection["host"], Convert.ToUInt16(connection["port"]), ssid);

			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is NetGameLoadingSequence);
			Assert.NotNull(group);
			Assert.Equal(group.RoomID, BomGameEngine.GetCommonWork().PlayData.matchingGroup.RoomID);
			for (int i = 0; i < 600; ++i) { m_host.RunFrame(); System.Threading.Thread.Sleep(1); }
			second.Dispose();
		}
	}
}
