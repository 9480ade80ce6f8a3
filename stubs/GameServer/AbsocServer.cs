// The stand-in for the game's socket servers: the Absoc framing the client's Garvetra.Absoc.SocketClient speaks, on 127.0.0.1.
// A frame is a 44-byte header (command, protocol, server time in ms, command number, data size, SHA1 of the data)
// and the data. The handshake: the server says HELLO, the client USER_HELLO; the server asks AUTH, the client
// answers USER_AUTH with the web API's session id; the server ACCEPTs a signed-in player (else REJECTs).
// PINGs are answered at once; every other frame goes to the server's OnCommand, one at a time (under the server's lock).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Garvetra.Absoc;

namespace GameServer
{
	public abstract class AbsocServer
	{
		private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		protected readonly WebApi m_webApi;

		protected AbsocServer(WebApi webApi)
		{
			m_webApi = webApi;
			m_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public ushort Port { get { return (ushort)((IPEndPoint)m_listener.LocalEndpoint).Port; } }

		protected abstract void OnCommand(Connection connection, uint command, byte[] data);

		protected abstract void OnClosed(Connection connection);

		protected static byte[] Concat(params byte[][] parts)
		{
			MemoryStream stream = new MemoryStream();
			foreach (byte[] part in parts)
			{
				stream.Write(part, 0, part.Length);
			}
			return stream.ToArray();
		}

		protected static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		private void Accept()
		{
			while (true)
			{
				Socket socket;
				try
				{
					socket = m_listener.AcceptSocket();
				}
				catch (Exception)
				{
					return;
				}
				socket.NoDelay = true;
				new Thread(() => Serve(new Connection(socket))) { IsBackground = true }.Start();
			}
		}

		private void Serve(Connection connection)
		{
			try
			{
				connection.Send(SystemCommand.HELLO, null);
				uint command;
				byte[] data;
				while (connection.Receive(out command, out data))
				{
					switch (command)
					{
						case SystemCommand.PING:
							connection.Send(SystemCommand.PING, null);
							break;
						case (uint)AbsocCommand.USER_HELLO:
							connection.Send(SystemCommand.AUTH, null);
							break;
						case (uint)AbsocCommand.USER_AUTH:
							connection.player = m_webApi.FindSession(Encoding.UTF8.GetString(data).TrimEnd('\0'));
							connection.Send(connection.player != null ? SystemCommand.ACCEPT : SystemCommand.REJECT, null);
							break;
						default:
							if (connection.player == null) { return; }
							lock (this) { OnCommand(connection, command, data); }
							break;
					}
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				connection.Close();
				lock (this) { OnClosed(connection); }
			}
		}
	}

	// One client's socket
	public class Connection
	{
		private readonly Socket m_socket;
		private readonly object m_sendLock = new object();
		public Player player;

		public Connection(Socket socket)
		{
			m_socket = socket;
		}

		public void Send(uint command, byte[] data)
		{
			data = data ?? new byte[0];
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(command);
			writer.Write(0u);
			writer.Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			writer.Write(0u);		// コマンド番号 0: 欠落の検査はしない
			writer.Write((uint)data.Length);
			writer.Write(SHA1.HashData(data));
			writer.Write(data);
			try
			{
				lock (m_sendLock) { m_socket.Send(stream.ToArray()); }
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				// 切れた相手には送らない(受信側のスレッドが閉じる)
			}
		}

		public bool Receive(out uint command, out byte[] data)
		{
			command = 0;
			data = null;
			byte[] header = Read(SocketCommandHeader.Size);
			if (header == null) { return false; }
			command = BitConverter.ToUInt32(header, 0);
			data = Read((int)BitConverter.ToUInt32(header, 20));
			return data != null;
		}

		private byte[] Read(int size)
		{
			byte[] buffer = new byte[size];
			for (int read = 0; read < size; )
			{
				int n = m_socket.Receive(buffer, read, size - read, SocketFlags.None);
				if (n == 0) { return null; }
				read += n;
			}
			return buffer;
		}

		public void Close()
		{
			m_socket.Close();
		}
	}
}
