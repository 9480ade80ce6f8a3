// The stand-in for the game's matching server (Garvetra.Bom.Net.Matching, the client's MatchingSocketClient), on 127.0.0.1.
// A player joins with MatchingJoinParams (battle type, pass code) and is entered into the open group of that type and
// code; each entry and unentry is told to the group. A random group (BattleType.EMPTY) is complete with GROUP_SIZE
// players; a friends' group begins when one of them says so. Then the battle server opens a room for the group and
// every member gets the group with the battle server's address and the room.
// A friends' group (a friend room's pass code, entered only while the web API keeps that room open) takes the stage its
// owner changes (CHANGE_MAP) and is closed by its owner (CLOSE: all are told and cut off).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvetra.Bom.Net;
using Garvetra.Bom.Net.Matching;

namespace GameServer
{
	public class MatchingServer : AbsocServer
	{
		private const int GROUP_SIZE = 2;			// ランダム対戦はふたりそろったら成立
		private const uint MAP_SITUATION_ID = 1;	// NStage の 1
		private const uint RANDOM_MAP_SITUATION_ID = 0;	// フレンド対戦のランダム
		private const int BATTLE_TIME = 180;			// 秒 (クライアントは MatchingGroup.BattleTime を秒で読む)

		private readonly BattleServer m_battleServer;
		private readonly List<Group> m_groups = new List<Group>();
		private ulong m_nextGroupId = 1;
		private ulong m_nextEntryNo = 1;

		private class Entry
		{
			public Connection connection;
			public ulong entryNo;
			public long entryTime;
		}

		private class Group
		{
			public ulong id;
			public BattleType type;
			public uint passCode;
			public long matchTime;
			public ulong roomId;
			public uint map = MAP_SITUATION_ID;
			public sbyte mapLevel = 1;
			public bool fireRadar;
			public List<Entry> entries = new List<Entry>();
		}

		public MatchingServer(WebApi webApi, BattleServer battleServer) : base(webApi)
		{
			m_battleServer = battleServer;
		}

		protected override void OnCommand(Connection connection, uint command, byte[] data)
		{
			Group group = m_groups.Find(g => g.entries.Exists(e => e.connection == connection));
			switch ((Opcode)command)
			{
				case Opcode.JOIN_BATTLE_RQ:
					// 対戦の種類(1), パスコード(4), デバッグマップ(4)
					connection.Send((uint)Opcode.JOIN_BATTLE, new byte[] { (byte)MatchingJoinResult.SUCCESS });
					Enter(connection, (BattleType)data[0], BitConverter.ToUInt32(data, 1));
					break;

				case Opcode.UNENTRY_BATTLE_RQ:
					if (group != null)
					{
						connection.Send((uint)Opcode.UNENTRY_BATTLE, PlayerBytes(group.entries.Find(e => e.connection == connection)));
						Remove(group, connection);
					}
					break;

				case Opcode.LEAVE_GROUP_RQ:
					connection.Send((uint)Opcode.LEAVE_GROUP, new byte[] { 0 });
					if (group != null) { Remove(group, connection); }
					break;

				case Opcode.BATTLE_BEGIN_RQ:
					if (group != null && group.roomId == 0) { Begin(group, Opcode.BATTLE_BEGIN); }
					break;

				case Opcode.CHANGE_MAP_RQ:
					// フレンド対戦の部屋のステージ: マップ(4), レベル(1), 火力ガイド(1)
					if (group != null && group.roomId == 0)
					{
						group.map = BitConverter.ToUInt32(data, 0);
						group.mapLevel = (sbyte)data[4];
						group.fireRadar = data[5] != 0;
						Tell(group, Opcode.CHANGE_MAPPING, GroupBytes(group));
					}
					break;

				case Opcode.BATTLE_CLOSE_RQ:
					// 部屋を作った人が閉じた: 全員に知らせて切る
					if (group != null)
					{
						m_groups.Remove(group);
						Tell(group, Opcode.BATTLE_CLOSE, GroupBytes(group));
						group.entries.ForEach(e => e.connection.Close());
					}
					break;

				default:
					Console.WriteLine("MatchingServer: command {0:X8} not handled", command);
					break;
			}
		}

		protected override void OnClosed(Connection connection)
		{
			Group group = m_groups.Find(g => g.entries.Exists(e => e.connection == connection));
			if (group != null)
			{
				Remove(group, connection);
			}
		}

		private void Enter(Connection connection, BattleType type, uint passCode)
		{
			if (type != BattleType.EMPTY && !m_webApi.IsFriendRoomOpen(passCode))
			{
				// フレンド対戦の部屋がもうない
				connection.Send((uint)Opcode.ENTRY_BATTLE, Concat(new byte[] { (byte)Garvetra.Bom.Net.Matching.ResultCode.FAILED, (byte)EntryFailState.EMPTY },
					PlayerBytes(new Entry { connection = connection }), GroupBytes(new Group { type = type, passCode = passCode })));
				return;
			}
			Group group = m_groups.Find(g => g.roomId == 0 && g.type == type && g.passCode == passCode
				&& !g.entries.Exists(e => e.connection.player == connection.player));
			if (group == null)
			{
				group = new Group { id = m_nextGroupId++, type = type, passCode = passCode };
				m_groups.Add(group);
			}
			Entry entry = new Entry { connection = connection, entryNo = m_nextEntryNo++, entryTime = Now() };
			group.entries.Add(entry);
			// 結果(1), 失敗の理由(1), 入った人, グループ
			Tell(group, Opcode.ENTRY_BATTLE, Concat(new byte[] { (byte)Garvetra.Bom.Net.Matching.ResultCode.SUCCESS, (byte)EntryFailState.EMPTY }, PlayerBytes(entry), GroupBytes(group)));
			if (type == BattleType.EMPTY && group.entries.Count >= GROUP_SIZE)
			{
				Begin(group, Opcode.BATTLE_COMPLETE);
			}
		}

		private void Remove(Group group, Connection connection)
		{
			Entry entry = group.entries.Find(e => e.connection == connection);
			group.entries.Remove(entry);
			if (group.entries.Count == 0)
			{
				m_groups.Remove(group);
				return;
			}
			if (group.roomId == 0)
			{
				byte[] data = Concat(PlayerBytes(entry), GroupBytes(group));
				foreach (Entry member in group.entries)
				{
					member.connection.Send((uint)Opcode.UNENTRY_BATTLE_COMPELETE, data);
				}
			}
		}

		// 対戦の部屋を開いて、グループの全員に知らせる
		private void Begin(Group group, Opcode command)
		{
			List<Player> players = new List<Player>();
			foreach (Entry entry in group.entries)
			{
				players.Add(entry.connection.player);
			}
			group.matchTime = Now();
			if (group.map == RANDOM_MAP_SITUATION_ID) { group.map = MAP_SITUATION_ID; }	// ランダム: いまステージはひとつ
			group.roomId = m_battleServer.CreateRoom(players, group.type, group.map).id;
			byte[] data = GroupBytes(group);
			foreach (Entry entry in group.entries)
			{
				entry.connection.Send((uint)command, data);
			}
		}

		private static void Tell(Group group, Opcode command, byte[] data)
		{
			foreach (Entry entry in group.entries)
			{
				entry.connection.Send((uint)command, data);
			}
		}

		//---------------- the wire forms the client reads (MatchingPlayer, MatchingGroup)

		private static byte[] PlayerBytes(Entry entry)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			Player player = entry.connection.player;
			BattleServer.WriteBasicParams(w, player);
			BattleServer.WriteStatus(w, player, 2, 1, 1);
			BattleServer.WriteBattleScore(w, player);
			w.Write(entry.entryNo);
			w.Write(entry.entryTime);
			w.Write((byte)0);		// MatchingGroup
			w.Write(false);			// IsDealer
			return stream.ToArray();
		}

		private byte[] GroupBytes(Group group)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(group.id);
			w.Write((byte)group.type);
			w.Write((byte)0);		// GroupType
			w.Write(group.matchTime);
			w.Write(1u);			// ServerID
			w.Write(Fixed("127.0.0.1", 16));
			w.Write(Fixed(string.Empty, 64));
			w.Write(Fixed("127.0.0.1", 64));
			w.Write(group.roomId != 0 ? m_battleServer.Port : (ushort)0);
			w.Write(group.roomId);
			w.Write(BATTLE_TIME);
			w.Write(group.map);
			w.Write(group.mapLevel);
			w.Write(group.fireRadar);
			w.Write((byte)group.entries.Count);
			foreach (Entry entry in group.entries)
			{
				w.Write(PlayerBytes(entry));
			}
			return stream.ToArray();
		}

		private static byte[] Fixed(string text, int size)
		{
			byte[] bytes = new byte[size];
			Encoding.UTF8.GetBytes(text).CopyTo(bytes, 0);
			return bytes;
		}
	}
}
