// The stand-in for the game's battle server (Garvetra.Bom.Net.Battle, the client's BattleSocketClient), on 127.0.0.1.
// The matching server opens a room for each group it completes; its players join it with their web API session.
// The room keeps its BattleInfo and steps it: INITIALIZING2 when all have joined (the owner's client is asked for
// the stage it built from the room's seed), CONNECT_WAIT with that stage, READY_WAIT, START_WAIT when all are ready,
// BATTLING at the start time, CLOSE_WAIT when one player or none is left alive (or the time is up), then the results.
// Each client's moves, bombs (set, kicked, caught, thrown, bounced, stopped), items (got, thrown, bounced), deaths,
// stuns, skulls, keys, crowns, warps and stamps are relayed to the others as notices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Garvetra.Absoc;
using Garvetra.Bom.Net;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Battle.Commands;

namespace GameServer
{
	public class BattleServer : AbsocServer
	{
		private const int BATTLE_TIME = 180 * 1000;		// ミリ秒
		private const int START_WAIT_TIME = 3 * 1000;
		private const int CONNECT_WAIT_TIME = 30 * 1000;
		private const int TICK = 100;

		private readonly Dictionary<ulong, Room> m_rooms = new Dictionary<ulong, Room>();
		private ulong m_nextRoomId = 1;

		public BattleServer(WebApi webApi) : base(webApi)
		{
			new Thread(Tick) { IsBackground = true }.Start();
		}

		public class Member
		{
			public Player player;
			public Connection connection;
			public sbyte index;
			public byte[] joinParams = new byte[4];
			public bool ready;
			public bool dead;
			public bool left;
			public int deadTime;
			public int kills;
			public float x, y;
			public sbyte cellX, cellY;
			public byte fire = 2, speed = 1, bomb = 1;
			public BattleResultType result;
		}

		public class Room
		{
			public ulong id;
			public long createTime;
			public BattleType type;
			public uint map;
			public BattleSequence sequence = BattleSequence.INITIALIZING1;
			public long sequenceTime;
			public long startTime;
			public ushort nextBombId;
			public HashSet<ushort> blasted = new HashSet<ushort>();	// 爆発した爆弾の ID
			public List<Member> members = new List<Member>();
			public byte[] stage = new byte[3];		// 爆弾・アイテム・ソフトブロック(数と中身): オーナーのクライアントが作ったもの
		}

		/// <summary>A room for a completed group (called by the matching server)</summary>
		public Room CreateRoom(List<Player> players, BattleType type, uint map)
		{
			lock (this)
			{
				Room room = new Room { id = m_nextRoomId++, createTime = Now(), type = type, map = map };
				foreach (Player player in players)
				{
					room.members.Add(new Member { player = player, index = (sbyte)room.members.Count });
				}
				room.sequenceTime = room.createTime;
				m_rooms[room.id] = room;
				return room;
			}
		}

		/// <summary>Closes a player's battle socket, as a lost connection does</summary>
		public void Drop(Player player)
		{
			lock (this)
			{
				foreach (Room room in m_rooms.Values)
				{
					foreach (Member member in room.members)
					{
						if (member.player == player && member.connection != null)
						{
							member.connection.Close();
						}
					}
				}
			}
		}

		protected override void OnCommand(Connection connection, uint command, byte[] data)
		{
			if (command == JoinCommand.REQUEST)
			{
				Join(connection, data);
				return;
			}
			Room room;
			Member member = Find(connection, out room);
			if (member == null)
			{
				return;
			}
			switch (command)
			{
				case LeaveCommand.REQUEST:
					connection.Send(LeaveCommand.RESPONSE, new byte[] { (byte)member.index, 0 });
					Leave(room, member);
					break;

				case InitCommand.RESPONSE:
					ReadStage(room, data);
					ChangeSequence(room, BattleSequence.CONNECT_WAIT);
					ChangeSequence(room, BattleSequence.READY_WAIT);
					break;

				case ReadyCommand.REQUEST:
					member.ready = true;
					Publish(room, null, ReadyCommand.PUBLISH, Concat(new byte[] { (byte)member.index }, PlayerBytes(room, member)));
					if (room.sequence == BattleSequence.READY_WAIT && room.members.TrueForAll(m => m.ready || m.left))
					{
						room.startTime = Now() + START_WAIT_TIME;
						ChangeSequence(room, BattleSequence.START_WAIT);
					}
					break;

				case MoveKeyChangeCommand.REQUEST:
					// キー(1), 位置(8), マス(2), 向き(8)
					member.x = BitConverter.ToSingle(data, 1);
					member.y = BitConverter.ToSingle(data, 5);
					member.cellX = (sbyte)data[9];
					member.cellY = (sbyte)data[10];
					Publish(room, member, MoveKeyChangeCommand.PUBLISH, Concat(new byte[] { (byte)member.index }, data));
					break;

				case SetStatusCommand.REQUEST:
					member.fire = data[0];
					member.speed = data[1];
					member.bomb = data[2];
					Publish(room, member, SetStatusCommand.PUBLISH, Concat(new byte[] { (byte)member.index }, data, PlayerBytes(room, member)));
					break;

				case BombSetCommand.REQUEST:
					// 爆弾: ID(2), 撤去種別(1), プレイヤー(1), 種類(1), マス(2), 火力(1), 設置時間(4), ...
					byte[] bomb = (byte[])data.Clone();
					BitConverter.GetBytes(++room.nextBombId).CopyTo(bomb, 0);
					bomb[3] = (byte)member.index;
					BitConverter.GetBytes(BattleTime(room)).CopyTo(bomb, 8);
					byte[] reply = Concat(new byte[] { (byte)member.index, (byte)Garvetra.Bom.Net.Battle.ResultCode.SUCCESS }, bomb);
					connection.Send(BombSetCommand.RESPONSE, reply);
					Publish(room, member, BombSetCommand.PUBLISH, reply);
					break;

				case BombBlastCommand.REQUEST:
					Blast(room, data);
					break;

				case ObjectRemoveCommand.REQUEST:
				case MoveObjectCommand.REQUEST:
					// 撤去・移動は送られたとおりに他の人へ
					Publish(room, member, command == ObjectRemoveCommand.REQUEST ? ObjectRemoveCommand.PUBLISH : MoveObjectCommand.PUBLISH, data);
					break;

				case ItemGetCommand.REQUEST:
					byte[] got = Concat(new byte[] { (byte)member.index, (byte)Garvetra.Bom.Net.Battle.ResultCode.SUCCESS }, data, PlayerBytes(room, member));
					connection.Send(ItemGetCommand.RESPONSE, got);
					Publish(room, member, ItemGetCommand.PUBLISH, got);
					break;

				case DeathCommand.REQUEST:
					// 死んだプレイヤー(1), 倒したプレイヤー(1), 位置(8), マス(2)
					Member dead = room.members.Find(m => m.index == (sbyte)data[0]) ?? member;
					Member killer = room.members.Find(m => m.index == (sbyte)data[1]);
					if (!dead.dead)
					{
						dead.dead = true;
						dead.deadTime = BattleTime(room);
						if (killer != null && killer != dead) { killer.kills++; }
					}
					Publish(room, null, DeathCommand.PUBLISH, Concat(data, PlayerBytes(room, dead)));
					CheckEnd(room);
					break;

				case BombKickCommand.REQUEST:
				case BombCatchCommand.REQUEST:
				case BombBoundCommand.REQUEST:
					// 蹴る・つかむ・跳ね返って着地する: 送り主は受けた結果で動かし、他の人へは同じものを
					byte[] done = Concat(new byte[] { (byte)member.index, (byte)Garvetra.Bom.Net.Battle.ResultCode.SUCCESS }, data);
					connection.Send(EXCHANGES[command][0], done);
					Publish(room, member, EXCHANGES[command][1], done);
					break;

				case BombThrowCommand.REQUEST:
				case WarpCommand.REQUEST:
				case MapItemChangeCommand.REQUEST:
					// 送り主はもう済ませているので、他の人へ誰のものかを付けて
					Publish(room, member, EXCHANGES[command][1], Concat(new byte[] { (byte)member.index }, data));
					break;

				case BombStopCommand.REQUEST:
					// 爆弾(サイズ), 止まる候補の数(1), 候補のマス(2 ずつ): 最後の候補で止める. 蹴られた爆弾はどのクライアントでも
					// これを待って(止めた位置から導火線を再開する)いるので、送り主も含めてみんなに
					int bombSize = new Garvetra.Bom.Net.Battle.Bomb().Deserialize(data, 0, data.Length);
					byte[] stop = new byte[bombSize + 2];
					Array.Copy(data, stop, bombSize);
					Array.Copy(data, data.Length - 2, stop, bombSize, 2);
					Publish(room, null, BombStopCommand.PUBLISH, stop);
					break;

				case ItemThrowCommand.REQUEST:
					Publish(room, member, ItemThrowCommand.PUBLISH, Concat(data, PlayerBytes(room, member)));
					break;

				case ItemBoundCommand.REQUEST:
					// 数(1), アイテム(数だけ) の後に、結果(数だけ: 着地できた)を挟む
					int itemsEnd = 1;
					for (int i = 0; i < data[0]; ++i)
					{
						itemsEnd += new BattleItem().Deserialize(data, itemsEnd, data.Length);
					}
					byte[] results = new byte[data[0]];
					for (int i = 0; i < results.Length; ++i) { results[i] = (byte)Garvetra.Bom.Net.Battle.ResultCode.SUCCESS; }
					byte[] items = new byte[itemsEnd];
					Array.Copy(data, items, itemsEnd);
					byte[] positions = new byte[data.Length - itemsEnd];
					Array.Copy(data, itemsEnd, positions, 0, positions.Length);
					Publish(room, member, ItemBoundCommand.PUBLISH, Concat(items, results, positions));
					break;

				case StunCommand.REQUEST:
				case SkulTransCommand.REQUEST:
				case KeyTakeCommand.REQUEST:
				case CrownTakeCommand.REQUEST:
					// スタン(気絶した人, 投げた人)、ドクロ・カギ・王冠(渡した人, 受けた人): 送り主も含めてみんなに、その人たちの状態で
					Member first = room.members.Find(m => m.index == (sbyte)data[0]) ?? member;
					Member second = room.members.Find(m => m.index == (sbyte)data[1]) ?? member;
					Publish(room, null, EXCHANGES[command][1], command == StunCommand.REQUEST ? PlayerBytes(room, first) : Concat(PlayerBytes(room, first), PlayerBytes(room, second)));
					break;

				case SyncCommand.REQUEST:
					connection.Send(SyncCommand.PUBLISH, Info(room));
					break;

				case ResultCommand.REQUEST:
					connection.Send(ResultCommand.RESPONSE, Results(room));
					break;

				case (uint)AbsocCommand.CHAT_PUBLISH:
					Publish(room, member, SystemCommand.SC_CHAT_PUBLIC, data);
					break;

				default:
					Console.WriteLine("BattleServer: command {0:X8} not handled", command);
					break;
			}
		}

		// 要求ごとの、送り主への結果と他の人への布告
		private static readonly Dictionary<uint, uint[]> EXCHANGES = new Dictionary<uint, uint[]> {
			{ BombKickCommand.REQUEST, new[] { BombKickCommand.RESPONSE, BombKickCommand.PUBLISH } },
			{ BombCatchCommand.REQUEST, new[] { BombCatchCommand.RESPONSE, BombCatchCommand.PUBLISH } },
			{ BombBoundCommand.REQUEST, new[] { BombBoundCommand.RESPONSE, BombBoundCommand.PUBLISH } },
			{ BombThrowCommand.REQUEST, new[] { 0u, BombThrowCommand.PUBLISH } },
			{ WarpCommand.REQUEST, new[] { 0u, WarpCommand.PUBLISH } },
			{ MapItemChangeCommand.REQUEST, new[] { 0u, MapItemChangeCommand.PUBLISH } },
			{ StunCommand.REQUEST, new[] { 0u, StunCommand.PUBLISH } },
			{ SkulTransCommand.REQUEST, new[] { 0u, SkulTransCommand.PUBLISH } },
			{ KeyTakeCommand.REQUEST, new[] { 0u, KeyTakeCommand.PUBLISH } },
			{ CrownTakeCommand.REQUEST, new[] { 0u, CrownTakeCommand.PUBLISH } },
		};

		// 爆発は誰かの導火線が尽きたとき(どのクライアントも知らせてくる): まだ爆発していない爆弾だけを、送り主も含めてみんなに
		private static void Blast(Room room, byte[] data)
		{
			MemoryStream blasts = new MemoryStream();
			byte count = 0;
			for (int offset = 1, i = 0; i < data[0]; ++i)
			{
				Garvetra.Bom.Net.Battle.Bomb bomb = new Garvetra.Bom.Net.Battle.Bomb();
				int size = bomb.Deserialize(data, offset, data.Length);
				if (room.blasted.Add(bomb.ID))
				{
					blasts.Write(data, offset, size);
					count++;
				}
				offset += size;
			}
			if (count > 0)
			{
				Publish(room, null, BombBlastCommand.PUBLISH, Concat(new byte[] { count }, blasts.ToArray()));
			}
		}

		protected override void OnClosed(Connection connection)
		{
			Room room;
			Member member = Find(connection, out room);
			if (member != null)
			{
				Leave(room, member);
			}
		}

		private void Join(Connection connection, byte[] data)
		{
			foreach (Room room in m_rooms.Values)
			{
				Member member = room.members.Find(m => m.player == connection.player && m.connection == null && !m.left);
				if (member == null || room.sequence >= BattleSequence.CLOSE_WAIT)
				{
					continue;
				}
				member.connection = connection;
				Array.Copy(data, member.joinParams, Math.Min(data.Length, member.joinParams.Length));
				connection.Send(JoinCommand.RESPONSE, Concat(new byte[] { (byte)member.index, (byte)BattleJoinResult.JOIN }, Info(room)));
				Publish(room, member, JoinCommand.PUBLISH, Concat(new byte[] { (byte)member.index, (byte)BattleJoinResult.JOIN }, PlayerBytes(room, member)));
				if (room.members.TrueForAll(m => m.connection != null))
				{
					// ステージはオーナー(最初のプレイヤー)のクライアントが作る
					room.sequence = BattleSequence.INITIALIZING2;
					room.sequenceTime = Now();
					room.members[0].connection.Send(InitCommand.REQUEST, Info(room));
				}
				return;
			}
			// 入れる部屋がない: 入室拒否
			connection.Send(JoinCommand.RESPONSE, Concat(new byte[] { unchecked((byte)-1), 0 }, Info(new Room())));
		}

		private void Leave(Room room, Member member)
		{
			if (member.left)
			{
				return;
			}
			member.left = true;
			member.connection = null;
			Publish(room, member, LeaveCommand.PUBLISH, new byte[] { (byte)member.index, 0 });
			if (!member.dead && room.sequence >= BattleSequence.INITIALIZING2 && room.sequence < BattleSequence.CLOSE_WAIT)
			{
				member.dead = true;
				member.deadTime = BattleTime(room);
			}
			CheckEnd(room);
		}

		// 生き残りがひとり以下になったら終わり
		private void CheckEnd(Room room)
		{
			if (room.sequence < BattleSequence.CLOSE_WAIT && room.sequence >= BattleSequence.INITIALIZING2
			 && room.members.FindAll(m => !m.dead).Count <= 1)
			{
				End(room);
			}
		}

		private void End(Room room)
		{
			List<Member> alive = room.members.FindAll(m => !m.dead);
			foreach (Member member in room.members)
			{
				member.result = alive.Count == 1 ? (member.dead ? BattleResultType.LOSE : BattleResultType.WIN) : BattleResultType.DRAW;
			}
			ChangeSequence(room, BattleSequence.CLOSE_WAIT);
			List<BattleRecord> records = new List<BattleRecord>();
			foreach (Member member in room.members)
			{
				records.Add(new BattleRecord {
					player = member.player, playerIndex = member.index, result = member.result, battleRank = Rank(room, member),
					playTime = member.dead ? member.deadTime : BattleTime(room), kills = member.kills,
				});
			}
			m_webApi.RecordBattle(room.id, records);
			// 結果はみんなに知らせる(死んだ人は退出時に自分でも聞く)
			Publish(room, null, ResultCommand.PUBLISH, Results(room));
		}

		// 順位: 勝者が 1 位, 後から死んだ人ほど上
		private static int Rank(Room room, Member member)
		{
			int rank = 1;
			foreach (Member other in room.members)
			{
				if (other != member && (!other.dead && member.dead || other.dead && member.dead && other.deadTime > member.deadTime))
				{
					rank++;
				}
			}
			return rank;
		}

		private void Tick()
		{
			while (true)
			{
				Thread.Sleep(TICK);
				lock (this)
				{
					long now = Now();
					foreach (Room room in m_rooms.Values)
					{
						if (room.sequence == BattleSequence.START_WAIT && now >= room.startTime)
						{
							ChangeSequence(room, BattleSequence.BATTLING);
						}
						else if (room.sequence == BattleSequence.BATTLING && now >= room.startTime + BATTLE_TIME)
						{
							End(room);
						}
					}
				}
			}
		}

		private void ChangeSequence(Room room, BattleSequence sequence)
		{
			room.sequence = sequence;
			room.sequenceTime = Now();
			Publish(room, null, BattleSequenceUpdateCommand.PUBLISH, Info(room));
		}

		// 送り主(from)以外の、部屋にいる人へ
		private static void Publish(Room room, Member from, uint command, byte[] data)
		{
			foreach (Member member in room.members)
			{
				if (member != from && member.connection != null)
				{
					member.connection.Send(command, data);
				}
			}
		}

		private Member Find(Connection connection, out Room found)
		{
			foreach (Room room in m_rooms.Values)
			{
				Member member = room.members.Find(m => m.connection == connection);
				if (member != null)
				{
					found = room;
					return member;
				}
			}
			found = null;
			return null;
		}

		// オーナーが作ったステージ(BattleInfo): プレイヤーの出現位置と、爆弾・アイテム・ソフトブロック
		private static void ReadStage(Room room, byte[] data)
		{
			BattleInfo info = new BattleInfo();
			int read = info.Deserialize(data, 0, data.Length);
			int players = 0;
			foreach (BattlePlayer player in info.Players)
			{
				players += (int)player.Size;
				Member member = room.members.Find(m => m.index == player.Index);
				if (member == null) { continue; }
				member.x = player.Position.X;
				member.y = player.Position.Y;
				member.cellX = player.CellPosition.X;
				member.cellY = player.CellPosition.Y;
			}
			int stage = INFO_HEADER_SIZE + players;
			room.stage = new byte[read - stage];
			Array.Copy(data, stage, room.stage, 0, room.stage.Length);
		}

		//---------------- the wire forms the client reads (BattleInfo, BattlePlayer, BattleResult)

		private const int INFO_HEADER_SIZE = 54;

		private static byte[] Info(Room room)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(room.id);
			w.Write(room.createTime);
			w.Write((byte)room.type);
			w.Write(0u);				// SyncID
			w.Write((byte)room.sequence);
			w.Write(room.sequenceTime);
			w.Write(room.startTime);
			w.Write(BATTLE_TIME);
			w.Write(room.map);
			w.Write((sbyte)0);			// Rule
			w.Write((sbyte)1);			// Level
			w.Write(false);				// UseFireRadar
			w.Write(CONNECT_WAIT_TIME);
			w.Write((byte)room.members.Count);
			foreach (Member member in room.members)
			{
				w.Write(PlayerBytes(room, member));
			}
			w.Write(room.stage);
			return stream.ToArray();
		}

		private static byte[] PlayerBytes(Room room, Member member)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			WriteBasicParams(w, member.player);
			WriteStatus(w, member.player, member.fire, member.speed, member.bomb);
			WriteBattleScore(w, member.player);
			w.Write(member.index);
			w.Write((byte)0);			// NetState
			w.Write(member.ready);
			w.Write(member.dead);
			w.Write(member.deadTime);
			w.Write((byte)0);			// SlotReel1-3
			w.Write((byte)0);
			w.Write((byte)0);
			w.Write(member.index == 0);	// IsOwner
			w.Write((byte)0);			// Items
			w.Write(member.joinParams);
			w.Write(member.x);
			w.Write(member.y);
			w.Write(member.cellX);
			w.Write(member.cellY);
			w.Write(0f);				// Direction
			w.Write(0f);
			return stream.ToArray();
		}

		public static void WriteBasicParams(BinaryWriter w, Player player)
		{
			byte[] name = new byte[BattlePlayer.PLAYER_NAME_SIZE];
			byte[] nickname = Encoding.UTF8.GetBytes(player.nickname);
			Array.Copy(nickname, name, Math.Min(nickname.Length, name.Length));
			w.Write(long.Parse(player.playerId));
			w.Write(name);
			w.Write((ushort)player.rank);
			w.Write((byte)player.RankType());
			w.Write((ushort)player.RankVar());
			w.Write((ushort)0);			// IconID
			w.Write((uint)player.coin);
			w.Write(0u);				// CoinMax
			w.Write(0u);				// CoinRefillLimit
			w.Write(0L);				// CoinEstimatedTime
			w.Write((byte)player.glasses);
			w.Write((byte)player.barrier);
			w.Write((byte)player.specialSlotTicket);
			w.Write((byte)player.battleTicket);
			w.Write((byte)player.friendTicket);
			w.Write((byte)0);			// OpenTicket
		}

		// 使っているアバターの能力
		public static void WriteStatus(BinaryWriter w, Player player, byte fire, byte speed, byte bomb)
		{
			Avatar avatar = player.avatars.Find(a => a.selected) ?? player.avatars[0];
			w.Write((byte)avatar.avatarId);
			w.Write((byte)avatar.assetId);
			w.Write((byte)avatar.level);
			for (int i = 0; i < 5; ++i)
			{
				w.Write((byte)0);		// Skill
				w.Write(0f);
			}
			w.Write((byte)1);			// Fire: min, max, level
			w.Write((byte)8);
			w.Write(fire);
			w.Write((byte)1);			// Speed
			w.Write((byte)8);
			w.Write(speed);
			w.Write((byte)1);			// Bomb
			w.Write((byte)8);
			w.Write(bomb);
			w.Write((byte)0);			// BombType
			w.Write(false);				// IsCatchable, IsKickable, IsThroughBombs, IsThroughSoftBlocks
			w.Write(false);
			w.Write(false);
			w.Write(false);
			w.Write(0);					// Barrier, Skul, Stun start time
			w.Write(0);
			w.Write(0);
			w.Write((byte)0);			// Key, Door, Crown, Star
			w.Write((byte)0);
			w.Write((byte)0);
			w.Write((byte)0);
		}

		public static void WriteBattleScore(BinaryWriter w, Player player)
		{
			w.Write(0L);				// RankingGroupID
			w.Write((byte)0);
			w.Write(0L);				// RankingGroupExpire
			w.Write(0L);				// LastRankingGroupID
			w.Write((byte)0);
			w.Write((ushort)0);			// LastRankingGroupRank
			w.Write((uint)player.bp);
			w.Write((uint)player.bpTotal);
			w.Write((ushort)0);			// Flags, FlagsTotal
			w.Write((ushort)0);
			w.Write((ushort)player.wins);
			w.Write((ushort)player.wins);
			w.Write((ushort)player.wins);
			w.Write((ushort)player.losses);
			w.Write((ushort)player.losses);
			w.Write((ushort)player.losses);
			w.Write(0u);				// PenaltyDate, PenaltyCount, PenaltyCountTotal
			w.Write(0u);
			w.Write(0u);
		}

		private static byte[] Results(Room room)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write((byte)room.members.Count);
			foreach (Member member in room.members)
			{
				byte[] name = new byte[BattlePlayer.PLAYER_NAME_SIZE];
				byte[] nickname = Encoding.UTF8.GetBytes(member.player.nickname);
				Array.Copy(nickname, name, Math.Min(nickname.Length, name.Length));
				Avatar avatar = member.player.avatars.Find(a => a.selected) ?? member.player.avatars[0];
				w.Write(member.index);
				w.Write(long.Parse(member.player.playerId));
				w.Write(name);
				w.Write((byte)member.result);
				w.Write((byte)Rank(room, member));
				w.Write((ushort)member.player.rank);
				w.Write((byte)member.player.RankType());
				w.Write((ushort)member.player.RankVar());
				w.Write((byte)avatar.avatarId);
				w.Write((byte)avatar.assetId);
				w.Write(member.dead ? member.deadTime : BattleTime(room));
				w.Write((ushort)0);		// Coin
				w.Write((sbyte)member.kills);
				w.Write((uint)member.player.bpTotal);
				for (int i = 0; i < 7; ++i)
				{
					w.Write(0u);		// BP のボーナス(スロット, 順位, 時間, 撃破, ルール, アバター, ベット)
				}
				w.Write((ushort)member.player.wins);
				w.Write((ushort)member.player.losses);
				w.Write((ushort)0);		// FriendWins
			}
			return stream.ToArray();
		}

		private static int BattleTime(Room room)
		{
			return room.startTime == 0 ? 0 : (int)Math.Max(0, Now() - room.startTime);
		}
	}
}
