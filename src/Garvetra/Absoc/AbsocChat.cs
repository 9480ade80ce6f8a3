/*
 * Holds one chat message and converts it to and from a little-endian byte layout. The layout is a
 * 47-byte fixed block (type, time, sender and recipient IDs, group and guild IDs, client ID,
 * message code and length) followed by the UTF-8 message bytes. Size computes that total from the
 * current Message. Serialize and Deserialize check buffer room against Size before writing or
 * reading, and return 0 when there is not enough. Deserialize resets every field first, so a
 * rejected read leaves defaults rather than partial data.
 */
using System;
using System.IO;
using System.Text;

namespace Garvetra
{
	namespace Absoc 
	{
		// チャットメッセージデータ
		public class ChatMessage : IAbsocSerializable
		{
			// constructor
			public ChatMessage()
			{
				ChatType = Garvetra.Absoc.ChatType.AREA;
				Message = string.Empty;
			}

			// プロパティ

			// チャットタイプ
			public ChatType ChatType{ get; set; }

			// 投稿時間
			public long Time { get; private set; }

			// 送信プレイヤーID
			public long FromPlayerID { get; private set; }

			// 宛先プレイヤーID
			public long ToPlayerID { get; set; }

			// ギルドID
			public uint GroupID { get; set; }

			// クランID
			public uint GuildID { get; set; }

			// 送信クライアントID
			public ulong ClientID { get; private set; }

			// CD値
			public ushort MessageCD { get; set; }

			// メッセージ(UTF-8)
			public string Message { get; set; }

			// サイズ(バイト) [属性]
			public uint Size
			{
				// Sums the fixed fields, 1 + 8 + 8 + 8 + 4 + 4 + 8 + 2 + 4 = 47 bytes, plus the
				// UTF-8 byte count of Message. For "hi" that gives 49; a multi-byte character adds
				// more than one. Message must not be null here, since GetBytes throws on null.
				get
				{
					uint size = 0;
					size += sizeof(byte);						// byte ChatType
					size += sizeof(long);						// long Time
					size += sizeof(long);						// long FromPlayerID
					size += sizeof(long);						// long ToPlayerID
					size += sizeof(uint);						// uint GroupID
					size += sizeof(uint);						// uint GuildID
					size += sizeof(ulong);						// ulong ClientID
					size += sizeof(ushort);						// ushort MessageCD
					size += sizeof(uint);						// uint MessageLength
					size += (uint)Encoding.UTF8.GetBytes(Message).Length;
					return size;
				}
			}

			// 初期化(デフォルト値に再設定)
			public void Reset()
			{
				// Clears every field, including Time, FromPlayerID and ClientID, whose private
				// setters leave only Reset and Deserialize able to change them.
				ChatType = Garvetra.Absoc.ChatType.AREA;
				Time = 0;
				FromPlayerID = 0;
				ToPlayerID = 0;
				GroupID = 0;
				GuildID = 0;
				ClientID = 0;
				MessageCD = 0;
				Message = string.Empty;
			}

			// 初期化(ソースから取得)
			public void Reset(ChatMessage src)
			{
				// Copies all fields, including the three privately set ones that callers can't
				// assign directly.
				ChatType = src.ChatType;
				Time = src.Time;
				FromPlayerID = src.FromPlayerID;
				ToPlayerID = src.ToPlayerID;
				GroupID = src.GroupID;
				GuildID = src.GuildID;
				ClientID = src.ClientID;
				MessageCD = src.MessageCD;
				Message = src.Message;
			}

			#region IAbsocSerializable

			// バイナリ変換(リトルエンディアン)
			public int Deserialize(byte[] buffer, int offset, int length)
			{
				int bytes = 0;
				// Because Reset runs before the size check, Message is empty and Size is exactly
				// 47. length is treated as an end index in buffer, so with offset 10 it must be at
				// least 57.
				Reset();
				
				if( (length - offset) < Size ) return 0;		// サイズ確認用

				// 固定長領域
				uint msglen = 0;
				// The reader is limited to the 47-byte fixed block that starts at offset.
				using (MemoryStream ms = new MemoryStream(buffer, offset + bytes, 47))
				using (BinaryReader reader = new BinaryReader(ms))
				{
					ChatType = (Garvetra.Absoc.ChatType)System.Enum.ToObject(typeof(ChatType), reader.ReadByte());										// ChatType
					bytes += sizeof(byte);
					Time = reader.ReadInt64();																							// Time
					bytes += sizeof(long);
					FromPlayerID = reader.ReadInt64();																					// FromPlayerID
					bytes += sizeof(long);
					ToPlayerID = reader.ReadInt64();																					// ToPlayerID
					bytes += sizeof(long);
					GroupID = reader.ReadUInt32();																						// GroupID
					bytes += sizeof(uint);
					GuildID = reader.ReadUInt32();																						// GuildID
					bytes += sizeof(uint);
					ClientID = reader.ReadUInt64();																						// ClientID
					bytes += sizeof(ulong);
					MessageCD = reader.ReadUInt16();																					// MessageCD
					bytes += sizeof(ushort);
					msglen = reader.ReadUInt16();																						// Message Length
					bytes += sizeof(uint);
				}

				// 可変長文字列取得
				if(msglen > (length - (offset + bytes)) || msglen > (buffer.Length - (offset + bytes)))
				{
					// A message length that runs past length or past the end of buffer clears all
					// fields and returns 0.
					Reset();
					return 0;																											// サイズ確認用
				}
				if(msglen > 0)
				{
					using (MemoryStream ms = new MemoryStream(buffer, offset + bytes, (int)msglen))
					using (BinaryReader reader = new BinaryReader(ms))
					{
						// Trim strips NUL characters from both ends of the decoded text.
						Message = Encoding.UTF8.GetString(reader.ReadBytes((int)msglen)).Trim('\0');									// message
						bytes += (int)msglen;
					}
				}

				return bytes;

			}

			// バイナリ変換(リトルエンディアン)
			public int Serialize(byte[] buffer, int offset)
			{
				int bytes = 0;

				// Exactly Size bytes are written. For "hi" that is the fixed block, including a
				// length field holding 2, then the two text bytes, 49 in all.
				if((buffer.Length - offset) < Size) return 0;		// サイズ確認用

				byte[] msg = Encoding.UTF8.GetBytes(Message);

				// The stream is capped at Size bytes, so the writes stay inside the room checked
				// above.
				using (MemoryStream ms = new MemoryStream(buffer, offset + bytes, (int)Size))
				using (BinaryWriter writer = new BinaryWriter(ms))
				{
					writer.Write((byte)ChatType);																						// ChatType
					bytes += sizeof(byte);
					writer.Write(Time);																									// Time
					bytes += sizeof(long);
					writer.Write(FromPlayerID);																							// FromPlayerID
					bytes += sizeof(long);
					writer.Write(ToPlayerID);																							// ToPlayerID
					bytes += sizeof(long);
					writer.Write(GroupID);																								// GroupID
					bytes += sizeof(uint);
					writer.Write(GuildID);																								// GuildID
					bytes += sizeof(uint);
					writer.Write(ClientID);																								// ClientID
					bytes += sizeof(ulong);
					writer.Write(MessageCD);																							// MessageCD
					bytes += sizeof(ushort);
					writer.Write((uint)msg.Length);																						// Message Length
					bytes += sizeof(uint);
					writer.Write(msg);																									// message
					bytes += msg.Length;
				}

				return bytes;
			}
			#endregion
		}
	}
}
