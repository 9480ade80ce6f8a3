/*
 * Round-trip tests for the battle and matching socket commands, with every command run through
 * Pass and a few also reading one field back from the decoded copy. A command gets its code and
 * body either from its own SetRequestValues or SetPublishValues, or from As, which only overwrites
 * the header code. Before writing, ResetAll resets the nested players and groups in those default
 * bodies. Fresh builds the receiving instance by reflection, so one loop covers a whole list of
 * command types. Tests share no state, and each Pass call uses its own buffer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Battle.Commands;
using Garvetra.Bom.Net.Matching;
using Xunit;
using Matching = Garvetra.Bom.Net.Matching.Commands;

namespace Garvetra.Absoc.Tests
{
	// Each command is written with WriteBufferEx, its header read back with SocketCommandHeader and checked as
	// SocketClient checks a received frame (payload size, SHA-1, read size), then read by a fresh command.
	public class AbsocCommandTests
	{
		/// <summary>
		/// Both sides work on one buffer at offset 0, and the hash is taken over only the DataSize
		/// bytes after the header. A null received checks only the sender and returns null.
		/// Otherwise received must consume exactly the bytes written and keep the sender's command
		/// code. For example, a command with a 4-byte body must report SocketCommandHeader.Size + 4
		/// from WriteBufferEx and carry the SHA-1 of exactly those 4 bytes.
		/// </summary>
		static T Pass<T>(SocketCommand sent, T received) where T : SocketCommand
		{
			var buffer = new byte[1024 * 16];
			int written = sent.WriteBufferEx(buffer, 0);
			SocketCommandHeader header = SocketCommandHeader.Parse(buffer, 0);
			Assert.Equal(sent.Header.Command, header.Command);
			// WriteBufferEx returns the count it wrote, so a writer whose declared DataSize and
			// actual body length disagree fails here.
			Assert.Equal(SocketCommandHeader.Size + (int)header.DataSize, written);
			using (SHA1 sha1 = SHA1.Create())
			{
				Assert.Equal(sha1.ComputeHash(buffer, SocketCommandHeader.Size, (int)header.DataSize), header.CheckSum);
			}
			if (received != null)
			{
				Assert.Equal(written, received.Deserialize(buffer, 0, written));
				Assert.Equal(header.Command, received.Header.Command);
			}
			return received;
		}

		/// <summary>
		/// Only the command code changes, and no Set*Values call runs, so the body stays as the
		/// constructor left it. The same instance is returned so it can be built inline in a list.
		/// </summary>
		static T As<T>(T cmd, uint command) where T : SocketCommand
		{
			cmd.Header.Command = command;
			return cmd;
		}

		// a fresh command as the receiver makes it (some constructors take only optional arguments)
		static SocketCommand Fresh(SocketCommand cmd)
		{
			// The first public constructor is called with each parameter's DefaultValue. A
			// parameter without a default yields DBNull.Value, so the commands passed here must
			// take no parameters or only optional ones.
			ConstructorInfo ctor = cmd.GetType().GetConstructors()[0];
			return (SocketCommand)ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
		}

		// players and groups that a server fills in: strings set, lists empty
		static void ResetAll(SocketCommand cmd, params string[] properties)
		{
			// A name the command has no property for is skipped, so one list of names serves
			// commands that have only some of them. Reset runs on the object the property returns.
			// A property type without a public parameterless Reset makes GetMethod return null,
			// and the call then throws.
			foreach (string name in properties)
			{
				PropertyInfo property = cmd.GetType().GetProperty(name);
				if (property != null) property.PropertyType.GetMethod("Reset", System.Type.EmptyTypes).Invoke(property.GetValue(cmd), null);
			}
		}

		static BattlePlayer Player()
		{
			var player = new BattlePlayer();
			player.Reset();
			return player;
		}

		/// <summary>
		/// Only the position is set, and since CellPosition takes sbyte coordinates, each one lies
		/// in -128 to 127.
		/// </summary>
		static Bomb Bomb(sbyte x, sbyte y)
		{
			var bomb = new Bomb();
			bomb.Position.Reset(new CellPosition(x, y));
			return bomb;
		}

		/// <summary>
		/// Each command here gets its code and body from its own Set*Values call. Six of them also
		/// check one decoded value, and the rest only go through the checks in Pass.
		/// </summary>
		[Fact]
		public void BattleRequestsPassTheReceiverChecks()
		{
			var cells = new List<CellPosition> { new CellPosition(1, 2), new CellPosition(2, 2) };
			var items = new List<BattleItem> { new BattleItem { ID = 7 }, new BattleItem { ID = 8 } };
			var info = new BattleInfo();
			info.Players.Add(Player());
			info.Items.Add(7, items[0]);

			var join = new JoinCommand();
			join.SetRequestValues(new BattlePlayerJoinParams { BetValue = 3, UseGlasses = true });
			Pass(join, (JoinCommand)null);
			var init = new InitCommand();
			init.SetResponseValues(info);
			Assert.Single(Pass(init, new InitCommand()).BattleInfo.Players);
			var stop = new BombStopCommand();
			stop.SetPublishValues(Bomb(3, 4), cells);
			// Index 1 is the cell (2, 2), so X reads back as 2, which also shows the list order
			// survives.
			Assert.Equal(2, Pass(stop, new BombStopCommand()).StopCandidates[1].X);
			var key = new MoveKeyChangeCommand();
			key.SetPublishValues(MoveKeys.LEFT, 1.5f, 2.5f, 1, 2, -1f, 0f);
			Assert.Equal(MoveKeys.LEFT, Pass(key, new MoveKeyChangeCommand()).Keys);
			var set = new BombSetCommand();
			set.SetRequestValues(new CellPosition(4, 5));
			// The cell (4, 5) given to SetRequestValues ends up as the bomb's position, so Y reads
			// back as 5.
			Assert.Equal(5, Pass(set, new BombSetCommand()).Bomb.Position.Y);
			var bound = new ItemBoundCommand();
			bound.SetPublishValues(items, cells, cells);
			Assert.Equal(8, Pass(bound, new ItemBoundCommand()).TargetItems[1].ID);

			var leave = new LeaveCommand(); leave.SetRequestValues();
			var ready = new ReadyCommand(); ready.SetPublishValues();
			var sync = new SyncCommand(); sync.SetPublishValues();
			var result = new ResultCommand(); result.SetRequestValues();
			// The third argument is null here, and the command must still write and read back in
			// the loop below.
			var remove = new ObjectRemoveCommand(); remove.SetPublishValues(new List<Bomb> { Bomb(1, 1) }, items, null);
			var move = new MoveObjectCommand(); move.SetPublishValues(new List<MoveObject> { new MoveObject { ID = 2 } });
			var death = new DeathCommand(); death.SetPublishValues(1, 2, new CharacterPosition(), new CellPosition(3, 3));
			var status = new SetStatusCommand(); status.SetPublishValues(2, 3, 4);
			var warp = new WarpCommand(); warp.SetPublishValues(1, 1, 9, 9);
			var skul = new SkulTransCommand(); skul.SetPublishValues(0, 1);
			var stun = new StunCommand(); stun.SetPublishValues(0, 1);
			var crown = new CrownTakeCommand(); crown.SetPublishValues(0, 1);
			var keyTake = new KeyTakeCommand(); keyTake.SetPublishValues(0, 1);
			var catchBomb = new BombCatchCommand(); catchBomb.SetRequestValues(Bomb(2, 2));
			var throwBomb = new BombThrowCommand(); throwBomb.SetPublishValues(Bomb(2, 2), cells[0], cells[1]);
			var boundBomb = new BombBoundCommand(); boundBomb.SetRequestValues(Bomb(2, 2), cells[0], cells[1]);
			var kick = new BombKickCommand(); kick.SetRequestValues(Bomb(2, 2), new Direction());
			var blast = new BombBlastCommand(); blast.SetPublishValues(new List<Bomb> { Bomb(2, 2), Bomb(5, 5) });
			var itemGet = new ItemGetCommand(); itemGet.SetRequestValues(items[0]);
			var itemThrow = new ItemThrowCommand(); itemThrow.SetPublishValues(0, items, cells, cells);
			var change = new MapItemChangeCommand(); change.SetPublishValues(items[1]);
			var debug = new DebugCommand(); debug.SetPublishValues(0, 1, 2, 3f);
			var sent = new List<SocketCommand> { leave, ready, sync, result, remove, move, death, status, warp, skul, stun, crown, keyTake,
				catchBomb, throwBomb, boundBomb, kick, blast, itemGet, itemThrow, change, debug };
			foreach (SocketCommand cmd in sent)
			{
				Pass(cmd, Fresh(cmd));
			}
		}

		/// <summary>
		/// These commands get the codes a server sends through As. Their bodies stay at their
		/// defaults except where a field is filled below.
		/// </summary>
		[Fact]
		public void BattleNoticesPassTheReceiverChecks()
		{
			var sequence = Pass(As(new BattleSequenceUpdateCommand(), BattleSequenceUpdateCommand.PUBLISH), new BattleSequenceUpdateCommand());
			// Nothing was set on this BattleInfo, so the Level of 1 is the default that is written
			// and read back.
			Assert.Equal(1, sequence.BattleInfo.Level);
			var keyTake = As(new KeyTakeCommand(), KeyTakeCommand.PUBLISH);
			keyTake.FromPlayer.Reset();
			keyTake.ToPlayer.Reset();
			keyTake.ToPlayer.Items.Add(new BattleItem { ID = 4 });
			Assert.Equal(4, Pass(keyTake, new KeyTakeCommand()).ToPlayer.Items[0].ID);
			var bombSet = As(new BombSetCommand(), BombSetCommand.PUBLISH);
			bombSet.Bomb.PlayerIndex = 3;
			Assert.Equal(3, Pass(bombSet, new BombSetCommand()).Bomb.PlayerIndex);
			var bound = As(new ItemBoundCommand(), ItemBoundCommand.PUBLISH);
			bound.TargetItems.Add(new BattleItem { ID = 9 });
			bound.Results.Add(Garvetra.Bom.Net.Battle.ResultCode.SUCCESS);
			bound.LandPositions.Add(new CellPosition(1, 1));
			bound.NextPositions.Add(new CellPosition(1, 2));
			Assert.Equal(2, Pass(bound, new ItemBoundCommand()).NextPositions[0].Y);
			var results = As(new ResultCommand(), ResultCommand.PUBLISH);
			results.Results.Add(new BattleResult());
			Assert.Single(Pass(results, new ResultCommand()).Results);

			// Most codes here are PUBLISH. InitCommand goes as REQUEST, BombCatchCommand and
			// ItemGetCommand go as RESPONSE, and DebugCommand takes a CommandCode value cast to
			// uint.
			var sent = new List<SocketCommand> { As(new LeaveCommand(), LeaveCommand.PUBLISH), As(new SyncCommand(), SyncCommand.PUBLISH),
				As(new InitCommand(), InitCommand.REQUEST), As(new MoveKeyChangeCommand(), MoveKeyChangeCommand.PUBLISH),
				As(new ObjectRemoveCommand(), ObjectRemoveCommand.PUBLISH), As(new MoveObjectCommand(), MoveObjectCommand.PUBLISH),
				As(new WarpCommand(), WarpCommand.PUBLISH), As(new MapItemChangeCommand(), MapItemChangeCommand.PUBLISH),
				As(new BombCatchCommand(), BombCatchCommand.RESPONSE), As(new BombKickCommand(), BombKickCommand.PUBLISH),
				As(new BombBoundCommand(), BombBoundCommand.PUBLISH), As(new BombThrowCommand(), BombThrowCommand.PUBLISH),
				As(new BombStopCommand(), BombStopCommand.PUBLISH), As(new BombBlastCommand(), BombBlastCommand.PUBLISH),
				As(new DebugCommand(), (uint)CommandCode.DEBUG_BATTLE_COMMAND), As(new ReadyCommand(), ReadyCommand.PUBLISH),
				As(new RecoverCommand(), RecoverCommand.PUBLISH), As(new SetStatusCommand(), SetStatusCommand.PUBLISH),
				As(new StunCommand(), StunCommand.PUBLISH), As(new DeathCommand(), DeathCommand.PUBLISH),
				As(new ItemGetCommand(), ItemGetCommand.RESPONSE), As(new ItemThrowCommand(), ItemThrowCommand.PUBLISH),
				As(new CrownTakeCommand(), CrownTakeCommand.PUBLISH), As(new SkulTransCommand(), SkulTransCommand.PUBLISH) };
			foreach (SocketCommand cmd in sent)
			{
				ResetAll(cmd, "Player", "FromPlayer", "ToPlayer");
				Pass(cmd, Fresh(cmd));
			}
		}

		/// <summary>
		/// Two matching commands are checked for one decoded value each, then an entry whose group
		/// holds its own player. After that, the requests and the server codes are looped through
		/// Pass.
		/// </summary>
		[Fact]
		public void MatchingCommandsPassTheReceiverChecks()
		{
			var join = new Matching.JoinCommand();
			join.SetRequestValues(new MatchingJoinParams { BattleType = Garvetra.Bom.Net.BattleType.FRIEND_TREAT, PassCode = 1234 });
			Assert.Equal(1234u, Pass(join, new Matching.JoinCommand()).JoinParams.PassCode);
			var map = new Matching.ChangeMapCommand();
			map.SetPublishValues(10002, 3, true);
			Assert.True(Pass(map, new Matching.ChangeMapCommand()).FireRadar);
			var entry = As(new Matching.EntryCommand(), (uint)Opcode.ENTRY_BATTLE);
			entry.Player.Reset();
			entry.Group.Reset();
			// The group holds the same player object, so Assert.Single checks that exactly one
			// player is read back into the group.
			entry.Group.Players.Add(entry.Player);
			Assert.Single(Pass(entry, new Matching.EntryCommand()).Group.Players);

			var leave = new Matching.LeaveCommand(); leave.SetRequestValues();
			var unentry = new Matching.UnentryCommand(); unentry.SetRequestValues();
			var begin = new Matching.BeginBattleCommand(); begin.SetPublishValues();
			var close = new Matching.CloseCommand(); close.SetPublishValues();
			// UnentryCommand is sent under two codes, UNENTRY_BATTLE and UNENTRY_BATTLE_COMPELETE.
			var notices = new List<SocketCommand> { As(new Matching.JoinCommand(), (uint)Opcode.JOIN_BATTLE),
				As(new Matching.LeaveCommand(), (uint)Opcode.LEAVE_GROUP), As(new Matching.FailedCommand(), (uint)Opcode.FAIL),
				As(new Matching.UnentryCommand(), (uint)Opcode.UNENTRY_BATTLE), As(new Matching.UnentryCommand(), (uint)Opcode.UNENTRY_BATTLE_COMPELETE),
				As(new Matching.CompleteCommand(), (uint)Opcode.BATTLE_COMPLETE), As(new Matching.BeginBattleCommand(), (uint)Opcode.BATTLE_BEGIN),
				As(new Matching.ChangeMapCommand(), (uint)Opcode.CHANGE_MAPPING), As(new Matching.CloseCommand(), (uint)Opcode.BATTLE_CLOSE) };
			notices.AddRange(new SocketCommand[] { leave, unentry, begin, close });
			foreach (SocketCommand cmd in notices)
			{
				ResetAll(cmd, "Player", "Group");
				Pass(cmd, Fresh(cmd));
			}
		}
	}
}
