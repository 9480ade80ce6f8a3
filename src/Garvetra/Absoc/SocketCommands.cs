/*
 * Defines the socket commands exchanged with the server. Each command is a SocketCommand whose
 * constructor stamps its header with a command code and the default protocol. Header-only commands
 * carry no body, so their Size is 0 and they read or write just the header when there is room.
 * ChatCommand and UserAuthCommand add a body after the header: a ChatMessage, or a session ID
 * padded to 64 bytes. Their Deserialize treats length as an end index in the buffer and reads the
 * body only if enough room remains after the header. It returns 0 whenever the header's command
 * ends up 0.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

namespace Garvetra
{
	namespace Absoc
	{
		namespace Commands
		{
			#region Commands

			// 0x00000001:PING
			public class PingCommand : HeaderOnlyCommand
			{
				// constructor
				public PingCommand()
				{
					this.Header.Command = (uint)AbsocCommand.PING;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x2040F001:クライアントへの送信データ
			public class ChatCommand : SocketCommand
			{
				// constructor
				public ChatCommand()
				{
					this.Header.Command = (uint)AbsocCommand.CHAT_PUBLISH;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
					// The body object is created once and kept; Deserialize resets and refills it
					// in place.
					ChatMessage = new ChatMessage();
				}

				// プロパティ
				public override uint Size { get { return ChatMessage.Size; } }
				public ChatMessage ChatMessage { get; private set; }

				// プロパティ(パブリッシュチャット操作用)
				public void SetPublishValues(ChatType type, ushort message_cd)
				{
					// This overload sets type and message code but leaves Message as it was, so a
					// reused command still carries its earlier text.
					this.Header.Command = (uint)AbsocCommand.CHAT_PUBLISH;							// Command(0x2040F001)
					this.ChatMessage.ChatType = type;												// ChatType(チャットタイプ)
					this.ChatMessage.MessageCD = message_cd;										// MessageCD(ステータス)
				}

				// プロパティ(ダイレクト送信用)
				public void SetPublishValues(ChatType type, string message)
				{
					this.Header.Command = (uint)AbsocCommand.CHAT_PUBLISH;							// Command(0x2040F001)
					this.ChatMessage.ChatType = type;												// ChatType(チャットタイプ)
					// Sending text always clears the message code to 0.
					this.ChatMessage.MessageCD = 0;													// MessageCD(ステータス)
					this.ChatMessage.Message = message;												// Message(メッセージ)
				}

				// バイナリ変換(リトルエンディアン)
				public override int Deserialize(byte[] buffer, int offset, int length)
				{
					int bytes = 0;
					// The body is reset first, so a rejected read leaves it at defaults.
					ChatMessage.Reset();
					if( (length - (offset + bytes)) < Header.SIZE) return 0;						// サイズ確認用
					bytes += Header.Deserialize(buffer, offset + bytes, length);					// Header
					if(bytes > 0)
					{
						// Size here is the reset body's 47 bytes, so at least that much must
						// follow the header before length; otherwise the header is reset.
						if((length - (offset + bytes)) < Size) 										// サイズ確認用
						{
							Header.Reset();
						}
						else
						{
							bytes +=  ChatMessage.Deserialize(buffer, offset + bytes, length);		// ChatMessage(可変)
						}
					}
					// A command of 0 after these steps turns the result into 0, so a caller sees
					// either the consumed byte count or 0.
					return (Header.Command == 0) ? 0 : bytes;
				}
				
				// バイナリ変換(リトルエンディアン)
				public override int Serialize(byte[] buffer, int offset)
				{
					int bytes = 0;
					
					if((buffer.Length - (offset + bytes)) < Header.SIZE) return 0;					// サイズ確認用

					bytes += Header.Serialize(buffer, offset + bytes);								// Header
					// If the header fits but the body doesn't, only the header is written. A
					// result below Header.SIZE + Size therefore means the body is missing.
					if((buffer.Length - (offset + bytes)) < Size) return bytes;						// サイズ確認用

					bytes += this.ChatMessage.Serialize(buffer, offset + bytes);							// ChatMessage(可変)

					return bytes;
				}
			}

			#endregion
			#region from KBEServer.jar

			// Headerのみ
			public abstract class HeaderOnlyCommand : SocketCommand
			{
				// constructor
				public HeaderOnlyCommand()
				{
				}

				// プロパティ
				public override uint Size { get { return 0; } }
				
				// バイナリ変換(リトルエンディアン)
				public override int Deserialize(byte[] buffer, int offset, int length)
				{
					int bytes = 0;
					// With no body, only the header is read, and only if Header.SIZE bytes lie
					// between offset and length; otherwise 0 is returned.
					if( (length - offset) >= Header.SIZE)
					{
						bytes += Header.Deserialize(buffer, offset + bytes, length);
					}
					return bytes;
				}
				
				// バイナリ変換(リトルエンディアン)
				public override int Serialize(byte[] buffer, int offset)
				{
					int bytes = 0;
					if( (buffer.Length - (offset + bytes)) >= Header.SIZE)
					{
						bytes += Header.Serialize(buffer, offset);
					}
					return bytes;
				}
			}

			// 0x10100020:サーバーからの受付
			public class SystemAcceptCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemAcceptCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_ACCEPT;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10100008:サーバーからの認証要求
			public class SystemAuthCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemAuthCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_AUTH;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10100001:サーバーからの混雑エラー
			public class SystemBusyCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemBusyCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_BUSY;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10100004:サーバーからの挨拶
			public class SystemHelloCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemHelloCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_HELLO;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10100002:サーバーからのメンテナンスエラー
			public class SystemMaintenanceCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemMaintenanceCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_MAINTENANCE;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10100010:サーバーからの拒否
			public class SystemRejectCommand : HeaderOnlyCommand
			{
				// constructor
				public SystemRejectCommand()
				{
					this.Header.Command = (uint)AbsocCommand.SYSTEM_REJECT;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}

			// 0x10200008:クライアントからの認証
			public class UserAuthCommand : SocketCommand
			{
				/// <summary>
				/// The body is a fixed 64-byte field, matching the 64 that Size returns.
				/// </summary>
				private const int SESSION_ID_SIZE = 64;

				// constructor
				public UserAuthCommand()
				{
					this.Header.Command = (uint)AbsocCommand.USER_AUTH;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}

				// プロパティ
				public override uint Size { get { return 64; } }
				public string SessionID { get; private set; }

				// プロパティ
				public void SetRequestValues(string sessionid)
				{
					SessionID = sessionid;
				}

				// バイナリ変換(リトルエンディアン)
				public override int Deserialize(byte[] buffer, int offset, int length)
				{
					int bytes = 0;
					if( (length - (offset + bytes)) < Header.SIZE) return 0;							// サイズ確認用
					bytes += Header.Deserialize(buffer, offset + bytes, length);							// Header
					if(bytes > 0)
					{
						if((length - (offset + bytes)) < Size)
						{
							Header.Reset();
						}
						else
						{
							// データレンジの確認
							if(Header.Command == (uint)AbsocCommand.USER_AUTH)
							{
								using (MemoryStream ms = new MemoryStream(buffer, offset + bytes, (int)Size))
								using (BinaryReader reader = new BinaryReader(ms))
								{
									byte[] sid = reader.ReadBytes(SESSION_ID_SIZE);															// VarString[64]
									// Trailing NUL padding is trimmed, so a short ID reads back as
									// its own text.
									SessionID = Encoding.UTF8.GetString(sid).Trim('\0');
									bytes += SESSION_ID_SIZE;
								}
							}
							else
							{
								// A header with any other command code is reset, which makes the
								// method return 0.
								Header.Reset();
							}
						}
					}
					return (Header.Command == 0) ? 0 : bytes;
				}
				
				// バイナリ変換(リトルエンディアン)
				public override int Serialize(byte[] buffer, int offset)
				{
					int bytes = 0;

					if((buffer.Length - (offset + bytes)) < Header.SIZE) return 0;						// サイズ確認用

					bytes += Header.Serialize(buffer, offset + bytes);									// Header
					if((buffer.Length - (offset + bytes)) < Size) return bytes;							// サイズ確認用
					
					// データレンジの確認
					if(Header.Command == (uint)AbsocCommand.USER_AUTH)
					{
						// The body is written only after a USER_AUTH header; with any other code,
						// only the header's bytes are returned.
						using (MemoryStream ms = new MemoryStream(buffer, offset + bytes, (int)Size))
						using (BinaryWriter writer = new BinaryWriter(ms))
						{
							// The zeroed 64-byte array pads short IDs with NULs. SessionID must be
							// set and its UTF-8 form must fit in 64 bytes, or GetBytes throws.
							byte[] sid = new byte[SESSION_ID_SIZE];
							Encoding.UTF8.GetBytes(this.SessionID, 0, SessionID.Length, sid, 0);								// VarString[64]
							writer.Write(sid);
							bytes += SESSION_ID_SIZE;
						}
					}
					return bytes;
				}
			}

			// 0x10200004:クライアントからの挨拶
			public class UserHelloCommand : HeaderOnlyCommand
			{
				// constructor
				public UserHelloCommand()
				{
					this.Header.Command = (uint)AbsocCommand.USER_HELLO;
					this.Header.Protocol = (uint)AbsocProtocol.DEFAULT;
				}
			}
			#endregion
		}
	}

}
