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
	// The online battle from the home screen, through the host and GameMain, against a second player who is the
	// game's own socket clients (MatchingSocketClient, BattleSocketClient) on the same stand-in servers
	[Collection("Engine")]
	public class OnlineBattleHostTests : HostTestBase
	{
		GameServer.Player m_player;
		string m_secondSsid;
		MatchingGroup m_group;
		BattleSocketClient m_second;
		Garvetra.Bom.Net.Battle.Commands.BombSetCommand m_secondSawBomb;

		static CommonWork Work { get { return BomGameEngine.GetCommonWork(); } }
		static object Now { get { return BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence(); } }

		public override void Dispose()
		{
			if (m_second != null) { m_second.Dispose(); }
			base.Dispose();
		}

		// a player who has cleared the stages that unlock the online battle, at home
		void UnlockedAtHome()
		{
			FirstBootToHome();
			PassHomePopups();
			m_player = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			m_player.lastUnlockedStage = 21;
			m_player.nickname = "ボンバー";
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
		}

		// the button tapped once the screen takes input and the button is enabled
		void TapWhenFree(string path)
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			RunUntil(() => UnityEngine.GameObject.Find(path) != null && !uiController.IsLockedAll() && uiController.GetDecidedComponent() == null
				&& UnityEngine.GameObject.Find(path).GetComponent<LORBERIA.UIComponent>().enabled);
			Tap(path);
		}

		Dictionary<string, object> Send(string command, string ssid)
		{
			return (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{\"platform\":2}}")))["result"];
		}

		// home, the notice, the lobby's OK: the matching popup waits; a second player entering completes the group
		void MatchedFromHome()
		{
			UnlockedAtHome();
			m_player.bpTotal = m_player.bp = 10;
			TapWhenFree("button.onlineBattle");
			TapWhenFree("UI.NGameNotice(Clone)/button.Skip");
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetMatchingConnectionInfo"); } });
			TapWhenFree("UI.NMatchingPreparation(Clone)/button.Ok");
			RunUntil(() => UnityEngine.GameObject.Find("UI.NMatchingPopup(Clone)/text.Entry") != null
				&& UnityEngine.GameObject.Find("UI.NMatchingPopup(Clone)/text.Entry").GetComponent<UnityEngine.UI.Text>().text == "1");

			m_secondSsid = (string)Send("account.Regist", "")["ssid"];
			m_server.FindSession(m_secondSsid).lastUnlockedStage = 21;
			var connection = (Dictionary<string, object>)((Dictionary<string, object>)Send("onlinebattle.GetMatchingConnectionInfo", m_secondSsid)["command_result"])["connection_info"];
			var matching = new MatchingSocketClient();
			matching.OnMatchingComplete += (sender, e) => m_group = e.Command.Group;
			matching.Connect((string)connection["host"], Convert.ToUInt16(connection["port"]), m_secondSsid);
			RunUntil(() => Now is NetGameLoadingSequence);
			Assert.NotNull(m_group);
			Assert.Equal(m_group.RoomID, Work.PlayData.matchingGroup.RoomID);
			matching.Dispose();
		}

		// the second player joins the battle and is ready as soon as the room waits for it: the battle starts
		void BattleStarted()
		{
			MatchedFromHome();
			m_second = new BattleSocketClient();
			m_second.OnReceiveSequenceUpdate += (sender, e) => { if (e.Command.BattleInfo.Sequence == BattleSequence.READY_WAIT) { m_second.Ready(); } };
			m_second.OnReceiveBombSet += (sender, e) => m_secondSawBomb = e.Command;
			m_second.Connect(m_group.Host, m_group.Port, m_secondSsid);
			RunUntil(() => Now is NetGameSequence);
			RunUntil(() => Work.PlayData.isGameStart);
			Assert.Equal(2, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER).Count);
		}

		[Fact]
		public void OnlineFromHome_MatchedIntoOneBattle_BombsOnBoth_DeathDecidesTheWinner_ResultBackToTheLobby()
		{
			BattleStarted();

			// the second player's bomb appears in the host's game and explodes there
			sbyte other = (sbyte)(1 - Work.Player.GetPlayerNo());
			BattlePlayer second = m_second.BattleInfo.Players[other];
			m_second.SetBomb(new CellPosition(second.CellPosition.X, second.CellPosition.Y));
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 1);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0);

			// the host's bomb appears for the second player
			TapWhenFree("UI.NGame(Clone)/Bom");
			RunUntil(() => m_secondSawBomb != null);
			Assert.Equal(Work.Player.GetPlayerNo(), m_secondSawBomb.Bomb.PlayerIndex);

			// the second player's death leaves the host the winner: the result, counted on the server
			m_second.NotifyDeath(other, other, new CharacterPosition(second.Position.X, second.Position.Y), new CellPosition(second.CellPosition.X, second.CellPosition.Y));
			RunUntil(() => Now is NetBattleResultSequence);
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetResult"); } });
			Assert.Equal(10 + 30, m_player.bpTotal);
			Assert.Equal(1, m_player.wins);
			// the second player's result waits on the server for its onlinebattle.GetResult
			Assert.Equal(m_group.RoomID, m_server.FindSession(m_secondSsid).battleRoomId);
			TapWhenFree("UI.NGameResult(Clone)/button.Ok");
			RunUntil(() => Now is NetMatchingSequence);
		}

		[Fact]
		public void ADroppedBattleConnectionEndsTheBattleWithTheErrorPopup()
		{
			BattleStarted();

			m_server.BattleServer.Drop(m_player);
			RunUntil(() => UnityEngine.GameObject.Find("UI.ErrorPopup(Clone)") != null);
			Assert.Equal("ネットワークから切断されました。", UnityEngine.GameObject.Find("UI.ErrorPopup(Clone)/text.Message").GetComponent<UnityEngine.UI.Text>().text);
			TapWhenFree("UI.ErrorPopup(Clone)/button.Ok");
			RunUntil(IsHome);
		}
	}
}
