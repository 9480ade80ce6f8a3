/*
 * Drives BattleSocketClient and MatchingSocketClient over loopback sockets against AbsocServer,
 * which accepts one connection, writes frames carrying a SHA-1 of the payload, reads the client's
 * frames, checks their hashes and answers PINGs. Each test calls Connect before Handshake, because
 * Handshake blocks in accept until the client arrives. The join, any notices and Leave then follow
 * in that order. Client events and states are set on the client's receiving thread, so tests poll
 * them with WaitFor. Besides the normal path, the tests cover a wrong checksum, the server
 * closing, and a frame cut short followed by a new Connect.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Battle.Commands;
using Garvetra.Bom.Net.Matching;
using Xunit;
using Matching = Garvetra.Bom.Net.Matching.Commands;

namespace Garvetra.Absoc.Tests
{
	// The clients against a server side written here: a TcpListener on 127.0.0.1 that frames, checks and answers.
	public class AbsocSocketClientTests
	{
		/// <summary>
		/// One limit in milliseconds serves the accept, the socket receive timeout, Receive's
		/// deadline, WaitFor and the leave task.
		/// </summary>
		const int TIMEOUT = 5000;

		// the clients block pool threads while they wait (connect, ping, leave): keep some free so that
		// the OnConnectStart each Connect queues runs before the join, as it does over a real network
		static AbsocSocketClientTests()
		{
			ThreadPool.SetMinThreads(16, 16);
		}

		sealed class Frame
		{
			public uint Command;
			public byte[] Payload;
		}

		sealed class AbsocServer : IDisposable
		{
			readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
			Socket m_socket;

			public AbsocServer()
			{
				m_listener.Start();
			}

			public ushort Port { get { return (ushort)((IPEndPoint)m_listener.LocalEndpoint).Port; } }

			// cutShort: the header and half the data, then the server stops sending (the connection drops mid-frame)
			public void Send(uint command, byte[] payload = null, bool wrongCheckSum = false, bool cutShort = false)
			{
				// The header written here is 44 little-endian bytes: command (4), zero (4),
				// milliseconds since the Unix epoch (8), zero (4), then payload length (4) at
				// offset 20 and the 20-byte SHA-1 at offset 24, which are the offsets Receive
				// reads back.
				payload = payload ?? new byte[0];
				byte[] checkSum = SHA1.HashData(payload);
				if (wrongCheckSum) checkSum[0] ^= 0xFF;
				var ms = new MemoryStream();
				var w = new BinaryWriter(ms);
				w.Write(command);
				w.Write(0u);
				w.Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
				w.Write(0u);
				w.Write((uint)payload.Length);
				w.Write(checkSum);
				w.Write(payload);
				// With cutShort, half the payload, rounded down, is withheld; the 57-byte
				// BattleInfo sent without head bytes loses its last 28. Shutting down the send
				// side then ends the stream, while the socket can still receive.
				m_socket.Send(ms.ToArray(), 0, (int)ms.Length - (cutShort ? payload.Length / 2 : 0), SocketFlags.None);
				if (cutShort) m_socket.Shutdown(SocketShutdown.Send);
			}

			// the next frame from the client, PINGs answered and skipped; null once the client has closed
			public Frame Receive()
			{
				// Each pass of the loop must start before the deadline. A PING is answered with an
				// empty PING and reading goes on, while a SocketException during that answer gives
				// null.
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(TIMEOUT);
				while (true)
				{
					Assert.True(DateTime.UtcNow < deadline);
					byte[] header = Read(SocketCommandHeader.Size);
					if (header == null) return null;
					var frame = new Frame { Command = BitConverter.ToUInt32(header, 0) };
					frame.Payload = Read((int)BitConverter.ToUInt32(header, 20)) ?? new byte[0];
					Assert.Equal(SHA1.HashData(frame.Payload), new ArraySegment<byte>(header, 24, 20).ToArray());
					if (frame.Command != SystemCommand.PING) return frame;
					try { Send(SystemCommand.PING); }
					catch (SocketException) { return null; }
				}
			}

			/// <summary>
			/// Reads until size bytes have arrived, and an orderly end or a reset connection gives
			/// null. Any other socket error, such as the receive timeout, throws and fails the
			/// test.
			/// </summary>
			byte[] Read(int size)
			{
				var buffer = new byte[size];
				for (int read = 0; read < size; )
				{
					int n;
					try { n = m_socket.Receive(buffer, read, size - read, SocketFlags.None); }
					catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { n = 0; }
					if (n == 0) return null;
					read += n;
				}
				return buffer;
			}

			// HELLO, AUTH with the session id, ACCEPT
			public void Handshake(string sessionId)
			{
				// Blocks until the client connects, so the client's Connect must already have been
				// called.
				Task<Socket> accept = m_listener.AcceptSocketAsync();
				Assert.True(accept.Wait(TIMEOUT));
				m_socket = accept.Result;
				m_socket.ReceiveTimeout = TIMEOUT;
				Send(SystemCommand.HELLO);
				Assert.Equal((uint)AbsocCommand.USER_HELLO, Receive().Command);
				Send(SystemCommand.AUTH);
				Frame auth = Receive();
				Assert.Equal((uint)AbsocCommand.USER_AUTH, auth.Command);
				// Trailing zero bytes are trimmed, so a zero-padded session field compares equal
				// to the id.
				Assert.Equal(sessionId, Encoding.UTF8.GetString(auth.Payload).TrimEnd('\0'));
				Send(SystemCommand.ACCEPT);
			}

			public void Dispose()
			{
				if (m_socket != null) m_socket.Close();
				m_listener.Stop();
			}
		}

		static void WaitFor(Func<bool> condition)
		{
			Assert.True(SpinWait.SpinUntil(condition, TIMEOUT));
		}

		// BattleInfo on the wire: 54 fixed bytes, then no players, bombs, items or soft blocks
		static byte[] BattleInfo(BattleSequence sequence, ulong roomId, params byte[] head)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			// head comes first. JoinBattle passes 0 and BattleJoinResult.JOIN, which puts two
			// bytes ahead of the room id in the join response, and notices pass no head bytes.
			w.Write(head);
			w.Write(roomId);
			w.Write(0L);
			w.Write((byte)Garvetra.Bom.Net.BattleType.FRIEND_NORMAL);
			w.Write(0u);
			w.Write((byte)sequence);
			w.Write(0L);
			w.Write(0L);
			w.Write(180000);
			w.Write(1u);
			w.Write((sbyte)0);
			w.Write((sbyte)1);
			w.Write(false);
			w.Write(30000);
			w.Write(new byte[4]);
			return ms.ToArray();
		}

		static BattleSocketClient JoinBattle(AbsocServer server)
		{
			var client = new BattleSocketClient();
			client.JoinParams.BetValue = 2;
			bool joined = false;
			client.OnReceiveJoinResponse += (sender, e) => joined = true;
			client.Connect("127.0.0.1", server.Port, "battle-session");
			server.Handshake("battle-session");
			Frame join = server.Receive();
			Assert.Equal(JoinCommand.REQUEST, join.Command);
			// The whole join payload must be BetValue 2 as a little-endian 32-bit value.
			Assert.Equal(new byte[] { 2, 0, 0, 0 }, join.Payload);
			server.Send(JoinCommand.RESPONSE, BattleInfo(BattleSequence.CONNECT_WAIT, 77, 0, (byte)BattleJoinResult.JOIN));
			WaitFor(() => joined);
			Assert.Equal(SocketClientState.ROOM_JOINED, client.State);
			return client;
		}

		static void Leave(SocketClient client, AbsocServer server, uint request, uint response, byte[] payload)
		{
			// Disconnect waits for the server's answer, so it runs on a pool task while this
			// thread plays the server.
			Task leaving = Task.Run(() => client.Disconnect());
			Assert.Equal(request, server.Receive().Command);
			server.Send(response, payload);
			Assert.True(leaving.Wait(TIMEOUT));
			// the receiving thread sets the state of the answer it has taken
			WaitFor(() => client.State == SocketClientState.DISCONNECTED);
		}

		[Fact]
		public void BattleClientJoinsTheRoomAndMirrorsItsNotices()
		{
			using (var server = new AbsocServer())
			{
				BattleSocketClient client = JoinBattle(server);
				Assert.Equal(77ul, client.BattleInfo.RoomID);
				BattleSequenceUpdateCommand update = null;
				client.OnReceiveSequenceUpdate += (sender, e) => update = e.Command;
				server.Send(BattleSequenceUpdateCommand.PUBLISH, BattleInfo(BattleSequence.BATTLING, 77));
				WaitFor(() => update != null);
				Assert.Equal(BattleSequence.BATTLING, client.BattleInfo.Sequence);
				Leave(client, server, LeaveCommand.REQUEST, LeaveCommand.RESPONSE, new byte[2]);
			}
		}

		[Fact]
		public void BattleClientDropsTheConnectionOnAWrongCheckSum()
		{
			using (var server = new AbsocServer())
			{
				BattleSocketClient client = JoinBattle(server);
				bool received = false;
				client.OnReceiveSequenceUpdate += (sender, e) => received = true;
				server.Send(BattleSequenceUpdateCommand.PUBLISH, BattleInfo(BattleSequence.BATTLING, 77), wrongCheckSum: true);
				// Receive returns null once the client has closed its end, which shows the bad
				// frame dropped the connection.
				Assert.Null(server.Receive());
				WaitFor(() => client.IsDisconnected);
				Assert.False(received);
				// The sequence is still CONNECT_WAIT from the join response, so the rejected
				// BATTLING frame never reached BattleInfo.
				Assert.Equal(BattleSequence.CONNECT_WAIT, client.BattleInfo.Sequence);
			}
		}

		[Fact]
		public void BattleClientNoticesTheServerClosing()
		{
			using (var server = new AbsocServer())
			{
				BattleSocketClient client = JoinBattle(server);
				server.Dispose();
				WaitFor(() => client.IsDisconnected);
			}
		}

		[Fact]
		public void BattleClientJoinsAgainAfterTheConnectionDroppedMidFrame()
		{
			using (var server = new AbsocServer())
			{
				BattleSocketClient client = JoinBattle(server);
				server.Send(BattleSequenceUpdateCommand.PUBLISH, BattleInfo(BattleSequence.BATTLING, 77), cutShort: true);
				WaitFor(() => client.IsDisconnected);
				using (var next = new AbsocServer())
				{
					// The same client connects again to a second server on another port and must
					// send a new join request. Room 78 in the response shows that the new
					// BattleInfo replaced the old one.
					client.Connect("127.0.0.1", next.Port, "battle-session");
					next.Handshake("battle-session");
					Assert.Equal(JoinCommand.REQUEST, next.Receive().Command);
					next.Send(JoinCommand.RESPONSE, BattleInfo(BattleSequence.BATTLING, 78, 0, (byte)BattleJoinResult.JOIN));
					WaitFor(() => client.BattleInfo.RoomID == 78);
					Leave(client, next, LeaveCommand.REQUEST, LeaveCommand.RESPONSE, new byte[2]);
				}
			}
		}

		[Fact]
		public void MatchingClientJoinsAndRaisesTheEntry()
		{
			using (var server = new AbsocServer())
			{
				var client = new MatchingSocketClient();
				client.JoinParams.PassCode = 1234;
				Matching.EntryCommand entry = null;
				client.OnEntry += (sender, e) => entry = e.Command;
				client.Connect("127.0.0.1", server.Port, "matching-session");
				server.Handshake("matching-session");
				Frame join = server.Receive();
				Assert.Equal((uint)Opcode.JOIN_BATTLE_RQ, join.Command);
				// The pass code sits at offset 1 of the join payload, as a little-endian 32-bit
				// value.
				Assert.Equal(1234u, BitConverter.ToUInt32(join.Payload, 1));
				server.Send((uint)Opcode.JOIN_BATTLE, new byte[] { (byte)MatchingJoinResult.SUCCESS });
				WaitFor(() => client.State == SocketClientState.ROOM_JOINED);

				// result, fail state, MatchingPlayer (213 bytes), MatchingGroup (187 bytes, battle server host at 102, port at 166)
				var payload = new byte[2 + 213 + 187];
				// The payload is 402 bytes. The zero-padded host starts at 2 + 213 + 102 = 317,
				// the port 7000 is a little-endian ushort at 2 + 213 + 166 = 381, and every other
				// byte is 0.
				payload[0] = (byte)Garvetra.Bom.Net.Matching.ResultCode.SUCCESS;
				Encoding.UTF8.GetBytes("127.0.0.1").CopyTo(payload, 2 + 213 + 102);
				BitConverter.GetBytes((ushort)7000).CopyTo(payload, 2 + 213 + 166);
				server.Send((uint)Opcode.ENTRY_BATTLE, payload);
				WaitFor(() => entry != null);
				Assert.Equal("127.0.0.1", entry.Group.Host);
				Assert.Equal(7000, entry.Group.Port);
				Leave(client, server, (uint)Opcode.LEAVE_GROUP_RQ, (uint)Opcode.LEAVE_GROUP, new byte[1]);
			}
		}
	}
}
