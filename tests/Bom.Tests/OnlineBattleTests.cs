using System;
using System.Collections.Generic;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Matching;
using MiniJSON;
using Xunit;

namespace Bom.Tests
{
	// The stand-in server keeps the online battle behind the stages that unlock it (com_online_uls)
	public class OnlineBattleTests
	{
		readonly GameServer.WebApi m_server = new GameServer.WebApi("http://127.0.0.1:1/");

		/// <summary>
		/// The request is built by concatenation, so command and ssid must not contain quotes or
		/// backslashes.
		/// </summary>
		Dictionary<string, object> Call(string command, string ssid)
		{
			return (Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{\"platform\":2}}"));
		}

		[Fact]
		public void MatchingBeforeTheUnlockingStageIsRefused()
		{
			// A newly registered player is below the unlocking stage, so matching is refused with
			// resultCode 1 and NOT_UNLOCKED.
			var result = (Dictionary<string, object>)Call("account.Regist", "")["result"];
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

		/// <summary>
		/// The second player's battle client exists only after BattleStarted, so it may be null,
		/// and it is disposed before the base cleanup.
		/// </summary>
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
			// The unlock and nickname are changed on the server for this game's session, and the
			// game is then booted again and started from its title.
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
			// A tap is only made once the UI is not locked, no component is mid-decision and the
			// button itself is enabled.
			RunUntil(() => UnityEngine.GameObject.Find(path) != null && !uiController.IsLockedAll() && uiController.GetDecidedComponent() == null
				&& UnityEngine.GameObject.Find(path).GetComponent<LORBERIA.UIComponent>().enabled);
			Tap(path);
		}

		/// <summary>
		/// Unlike Call, this returns only the reply's result.
		/// </summary>
		Dictionary<string, object> Send(string command, string ssid)
		{
			return (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(m_server.Execute(
				"{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{\"platform\":2}}")))["result"];
		}

		// home, the notice, the lobby's OK: the matching popup waits; a second player entering completes the group
		void MatchedFromHome()
		{
			UnlockedAtHome();
			// With 10 BP, the preparation screen's total reads "10BP" below.
			m_player.bpTotal = m_player.bp = 10;
			TapWhenFree("button.onlineBattle");
			TapWhenFree("UI.NGameNotice(Clone)/button.Skip");
			// m_results is read under its lock, as the host fills it.
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetMatchingConnectionInfo"); } });
			RunUntil(() => UnityEngine.GameObject.Find("UI.NMatchingPreparation(Clone)/text.TotalBp").GetComponent<UnityEngine.UI.Text>().text == "10BP");
			TapWhenFree("UI.NMatchingPreparation(Clone)/button.Ok");
			// An entry of "1" means only the host is waiting before the second player joins.
			RunUntil(() => UnityEngine.GameObject.Find("UI.NMatchingPopup(Clone)/text.Entry") != null
				&& UnityEngine.GameObject.Find("UI.NMatchingPopup(Clone)/text.Entry").GetComponent<UnityEngine.UI.Text>().text == "1");

			m_secondSsid = (string)Send("account.Regist", "")["ssid"];
			// The second player must also be past the unlocking stage, or its connection info
			// would be refused.
			m_server.FindSession(m_secondSsid).lastUnlockedStage = 21;
			var connection = (Dictionary<string, object>)((Dictionary<string, object>)Send("onlinebattle.GetMatchingConnectionInfo", m_secondSsid)["command_result"])["connection_info"];
			var matching = new MatchingSocketClient();
			matching.OnMatchingComplete += (sender, e) => m_group = e.Command.Group;
			// The second player's matching client uses its own ssid, and its group arrives through
			// OnMatchingComplete.
			matching.Connect((string)connection["host"], Convert.ToUInt16(connection["port"]), m_secondSsid);
			// Once both are matched the host moves to loading, and the second player's group must
			// be the host's room.
			RunUntil(() => Now is NetGameLoadingSequence);
			Assert.NotNull(m_group);
			Assert.Equal(m_group.RoomID, Work.PlayData.matchingGroup.RoomID);
			// The matching client is no longer needed, because the battle runs over a separate
			// BattleSocketClient.
			matching.Dispose();
		}

		// the second player joins the battle and is ready as soon as the room waits for it: the battle starts
		void BattleStarted()
		{
			MatchedFromHome();
			m_second = new BattleSocketClient();
			// Ready is sent from the sequence update when the room reaches READY_WAIT, not on
			// connect.
			m_second.OnReceiveSequenceUpdate += (sender, e) => { if (e.Command.BattleInfo.Sequence == BattleSequence.READY_WAIT) { m_second.Ready(); } };
			m_second.OnReceiveBombSet += (sender, e) => m_secondSawBomb = e.Command;
			m_second.Connect(m_group.Host, m_group.Port, m_secondSsid);
			RunUntil(() => Now is NetGameSequence);
			RunUntil(() => Work.PlayData.isGameStart);
			// There are two PLAYER units: the host and the second player.
			Assert.Equal(2, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER).Count);
		}

		[Fact]
		public void OnlineFromHome_MatchedIntoOneBattle_BombsOnBoth_DeathDecidesTheWinner_ResultBackToTheLobby()
		{
			BattleStarted();

			// the second player's bomb appears in the host's game, kicked by the second player it moves there (the
			// battle server's relay), and explodes there
			sbyte other = (sbyte)(1 - Work.Player.GetPlayerNo());
			BattlePlayer second = m_second.BattleInfo.Players[other];
			RunUntil(() => BomGameEngine.GetInstance().GetNetBattleManager().GetBattleInfo().Sequence == BattleSequence.BATTLING);
			Garvetra.Bom.Net.Battle.Bomb set = null;
			m_second.OnReceiveBombSetResponse += (sender, e) => set = e.Command.Bomb;
			m_second.SetBomb(new CellPosition(second.CellPosition.X, second.CellPosition.Y));
			// set is filled by the socket callback, so both the host's bomb unit and the server's
			// reply must have arrived.
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 1 && set != null);
			Bomb bomb = (Bomb)Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB)[0];
			// The host's bomb receives its net ID later, and the kick below sends the server's
			// bomb, so the two must match first.
			RunUntil(() => bomb.GetNetId() == set.ID);
			MapCell.Position from = bomb.GetCellPosition();
			// The bomb is kicked toward the first neighbouring cell that exists and can be moved
			// into, so it has room to move.
			MapCell.Position free = Array.Find(new[] { new MapCell.Position(1, 0), new MapCell.Position(-1, 0), new MapCell.Position(0, 1), new MapCell.Position(0, -1) },
				d => Work.Map.GetCell(from + d) != null && Work.Map.GetCell(from + d).IsMoveStatus());
			m_second.KickBomb(set, new Direction(free.x, free.y));
			RunUntil(() => bomb.GetCellPosition() != from);
			// The test waits for the explosion to appear and then to clear before the host sets
			// its own bomb.
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0);

			// the host's bomb appears for the second player
			TapWhenFree("UI.NGame(Clone)/Bom");
			RunUntil(() => m_secondSawBomb != null);
			Assert.Equal(Work.Player.GetPlayerNo(), m_secondSawBomb.Bomb.PlayerIndex);

			// the second player's death leaves the host the winner: the result, counted on the server, reaches 100 BP (rank 2)
			m_player.bpTotal = 70;
			// The second player reports its own death and names itself as the killer.
			m_second.NotifyDeath(other, other, new CharacterPosition(second.Position.X, second.Position.Y), new CellPosition(second.CellPosition.X, second.CellPosition.Y));
			RunUntil(() => Now is NetBattleResultSequence);
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetResult"); } });
			Assert.Equal(70 + 30, m_player.bpTotal);
			Assert.Equal(1, m_player.wins);
			// the second player's result waits on the server for its onlinebattle.GetResult
			Assert.Equal(m_group.RoomID, m_server.FindSession(m_secondSsid).battleRoomId);
			// the result's rank-up popup names the new rank, and the lobby's medal names the same
			RunUntil(() => UnityEngine.GameObject.Find("UI.RankUpPopup(Clone)/text.Rank") != null
				&& UnityEngine.GameObject.Find("UI.RankUpPopup(Clone)/text.Rank").GetComponent<UnityEngine.UI.Text>().text == "9級");
			TapWhenFree("UI.RankUpPopup(Clone)/button.Ok");
			TapWhenFree("UI.NGameResult(Clone)/button.Ok");
			RunUntil(() => Now is NetMatchingSequence && UnityEngine.GameObject.Find("UI.NMatchingPreparation(Clone)/text.Medal") != null
				&& UnityEngine.GameObject.Find("UI.NMatchingPreparation(Clone)/text.Medal").GetComponent<UnityEngine.UI.Text>().text != "");
			Assert.Equal("9級", UnityEngine.GameObject.Find("UI.NMatchingPreparation(Clone)/text.Medal").GetComponent<UnityEngine.UI.Text>().text);
			// the battle's players (made under the top object, not the stage) are gone with the stage
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Player>());
		}

		[Fact]
		public void ADroppedBattleConnectionEndsTheBattleWithTheErrorPopup()
		{
			BattleStarted();

			// Only the host's battle connection is dropped, and the game must show the disconnect
			// popup and return home.
			m_server.BattleServer.Drop(m_player);
			RunUntil(() => UnityEngine.GameObject.Find("UI.ErrorPopup(Clone)") != null);
			Assert.Equal("ネットワークから切断されました。", UnityEngine.GameObject.Find("UI.ErrorPopup(Clone)/text.Message").GetComponent<UnityEngine.UI.Text>().text);
			TapWhenFree("UI.ErrorPopup(Clone)/button.Ok");
			RunUntil(IsHome);
		}

		// the lobby's first notice (the online battle's unlock popup) closed by its とじる: the video's tutorial follows
		[Fact]
		public void Lobby_TheUnlockNoticeClosed_TheVideoTutorialFollows()
		{
			UnlockedAtHome();
			m_player.bpTotal = m_player.bp = 10;
			TapWhenFree("button.onlineBattle");
			TapWhenFree("UI.NGameNotice(Clone)/button.Skip");
			TapWhenFree("UI.UnlockPopup(Clone)/button.Cancel");
			TapWhenFree("UI.UnlockPopup(Clone)/button.Ok");
			// Closing the unlock notice leads on to the video tutorial, which is recorded in
			// SaveData.
			RunUntil(() => Work.SaveData.videoadsTutorial);
		}

		// a player without battle points is offered the training against CPU bombers in the lobby
		void TrainingStarted()
		{
			UnlockedAtHome();
			TapWhenFree("button.onlineBattle");
			TapWhenFree("UI.NGameNotice(Clone)/button.Skip");
			// No BP was given here, so the unlock popup offers the training instead of matching.
			TapWhenFree("UI.UnlockPopup(Clone)/button.Online");
			TapWhenFree("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => Now is DummyNetGameSequence);
			RunUntil(() => Work.PlayData.isGameStart);
		}

		// the CPU bombers, driven by PlayerAi, move and set bombs while the battle's time runs; all three dead (as a
		// blast kills them) is a win, and the result comes from onlinebattle.GetDummyResult
		[Fact]
		public void Training_FromTheLobbysUnlockPopup_TheCpuBombersDead_ResultThroughGetDummyResult()
		{
			TrainingStarted();
			Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<PlayerAi>().Length);
			// The first training is logged as Training0, and a retry logs Training1.
			Assert.Contains("Training0", m_player.logs);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count > 0);
			// Under 90 seconds remaining shows that the battle timer is running.
			Assert.True(Work.GameTimer.GetRemainingTime() < 90);

			// The three CPU players are killed directly through Control.
			foreach (Player cpu in Work.SubPlayer) { cpu.Control((int)Player.CTRL_TYPE.DETH); }
			RunUntil(() => Now is NetBattleResultSequence);
			RunUntil(() => { lock (m_results) { return m_results.ContainsKey("onlinebattle.GetDummyResult"); } });
			Assert.Equal(10, m_player.bpTotal);
			TapWhenFree("UI.NGameResult(Clone)/button.Ok");
			RunUntil(() => Now is NetMatchingSequence);
		}

		// the player's own death loses: the retry popup plays the training again (QuickRetryGameSequence)
		[Fact]
		public void Training_ThePlayersDeath_TheRetryPlaysItAgain()
		{
			TrainingStarted();
			// the barrier of the battle's start worn off
			RunUntil(() => Work.Player.GetStatusData().equipBarrier);
			RunUntil(() => !Work.Player.GetStatusData().equipBarrier);
			TapWhenFree("UI.NGame(Clone)/Bom");
			RunUntil(() => Work.Player.IsDead());
			RunUntil(() => UnityEngine.GameObject.Find("UI.YesNoPopup(Clone)/text.Message") != null
				&& UnityEngine.GameObject.Find("UI.YesNoPopup(Clone)/text.Message").GetComponent<UnityEngine.UI.Text>().text == "もう一度CPUのボンバーとバトルしますか?");
			TapWhenFree("UI.YesNoPopup(Clone)/button.Ok");
			RunUntil(() => Now is QuickRetryGameSequence);
			RunUntil(() => Now is DummyNetGameSequence && Work.PlayData.isGameStart);
			Assert.Contains("Training1", m_player.logs);
		}
	}
}
