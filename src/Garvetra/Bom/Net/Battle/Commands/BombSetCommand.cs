/*
 * Encodes and decodes the bomb-placement messages in three layouts selected by the header's
 * command code. A request's body is only a Bomb, while a response and a broadcast both carry a
 * player index byte, a result byte and then the Bomb. Size, Serialize and Deserialize all branch
 * on the code currently in the header, so the code must be set before the command is sized or
 * written. A client fills a request through SetRequestValues. Deserialize resets every field
 * first, so a failed or short parse leaves the defaults of -1 and FAILED.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// プレイヤーの現在地に爆弾を置く。
	/// </summary>
	/// <remarks>
	/// ・シンプルな処理
	/// </remarks>
	public class BombSetCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_BOMB_SET_REQ;
		public const uint RESPONSE = (uint)CommandCode.BATTLE_BOMB_SET_RES;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_BOMB_SET;

		#region 構築

		/// <summary>
		/// デフォルトコンストラクタ。
		/// </summary>
		/// <remarks>
		/// サーバ側。
		/// </remarks>
		public BombSetCommand( sbyte player_index = -1 )
		{
			// PlayerIndex starts at -1 and Result at FAILED, the same values Deserialize restores
			// before parsing, so an unfilled command and a failed parse look alike.
			PlayerIndex = player_index;
			Result = ResultCode.FAILED;
			Bomb = new Bomb();
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 爆弾設置プレイヤーの番号。
		/// </summary>
		public sbyte PlayerIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// 実行結果。
		/// </summary>
		public ResultCode Result
		{
			get;
			private set;
		}

		/// <summary>
		/// 対象となる爆弾の情報。
		/// </summary>
		public Bomb Bomb
		{
			get;
			private set;
		}

		#endregion

		#region メソッド

		/// <summary>
		/// データサイズを取得。
		/// </summary>
		public override uint Size
		{
			get
			{
				uint size = 0;

				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_REQ )
				{
					size = Bomb.Size;
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_RES )
				{
					// The two leading bytes are the sbyte player index and the byte result code;
					// if, say, Bomb.Size were 12, this body would be 14 bytes, and the broadcast
					// below uses the identical layout.
					size = 1 + 1 + Bomb.Size;
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET )
				{
					size = 1 + 1 + Bomb.Size;
				}

				return( size );
			}
		}

		/// <summary>
		/// 送出用の値を設定。
		/// </summary>
		public void SetRequestValues( CellPosition pos )
		{
			// The header is reset before its code is set so nothing from an earlier use stays in
			// it; PlayerIndex and Result are not part of a request and are left as they are.
			Header.Reset();

			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_BOMB_SET_REQ;

			// Only the position is applied to the existing Bomb object; its other fields keep
			// their current values and are serialized as they stand.
			Bomb.Position.Reset( pos );

		}//SetRequestValues()

		/// <summary>
		/// デシリアライズ処理。
		/// </summary>
		/// <returns>使用したバッファサイズ。</returns>
		/// <param name="buffer">使用するバッファ。</param>
		/// <param name="offset">バッファの開始位置。</param>
		/// <param name="length">バッファの長さ。</param>
		public override int Deserialize( byte[] buffer, int offset, int length )
		{
			// バッファサイズの確認。
			Header.Reset();

			// Every field is cleared before any length check, so each early return below leaves
			// the command in its default state rather than holding parts of an earlier message.
			PlayerIndex = -1;
			Result = ResultCode.FAILED;

			Bomb.Reset();

			int used_size = 0;

			// Remaining space is computed as length minus offset, so length acts as an end
			// position within buffer, not as a count of bytes after offset.
			if( Header.SIZE > ( length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			// ヘッダをデシリアライズ。
			used_size += Header.Deserialize( buffer, offset + used_size, length );
			// A zero from the header read is treated as failure and returned at once.
			if( used_size == 0 )
			{
				return( used_size );
			}

			// アプリ向け送信データをデシリアライズ。
			if( Header.DataSize > ( length - ( offset + used_size ) ) )
			{
				// The body length announced in the header must fit in the remaining space;
				// otherwise the header is cleared and 0 is returned before any body byte is read.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_REQ )
			{
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_RES )
			{
				// プレイヤー番号、実行結果。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), 2, writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						// The stream is a read-only two-byte window over the buffer, so the reader
						// cannot run past the index and result bytes; used_size is advanced by
						// hand to match.
						PlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );

						// Enum.ToObject returns a boxed ResultCode, and the unboxing cast to byte
						// only succeeds when ResultCode's underlying type is byte; any other
						// underlying type throws InvalidCastException here.
						Result = ( ResultCode )( byte )Enum.ToObject( typeof( ResultCode ), reader.ReadByte() );
						used_size += sizeof( byte );
					}
				}

				// The Bomb follows the two fixed bytes and adds whatever byte count its own
				// Deserialize reports.
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET )
			{
				// プレイヤー番号、実行結果。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), 2, writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						PlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );

						Result = ( ResultCode )( byte )Enum.ToObject( typeof( ResultCode ), reader.ReadByte() );
						used_size += sizeof( byte );
					}
				}

				used_size += Bomb.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				Header.Reset();
			}

			// A command code of 0 at this point is reported as 0 bytes consumed, the same result
			// as a buffer that is too short.
			return( ( Header.Command == 0 )? 0: used_size );
		}

		/// <summary>
		/// シリアライズ処理。
		/// </summary>
		/// <returns>使用したバッファサイズ。</returns>
		/// <param name="buffer">使用するバッファ。</param>
		/// <param name="offset">バッファの開始位置。</param>
		public override int Serialize( byte[] buffer, int offset )
		{
			// バッファサイズの確認。
			int used_size = 0;

			// ヘッダのバッファサイズの確認。
			if( Header.SIZE > ( buffer.Length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			// ヘッダをシリアライズ。
			used_size += Header.Serialize( buffer, offset + used_size );

			// アプリのバッファサイズの確認。
			if( Size > ( buffer.Length - ( offset + used_size ) ) )
			{
				// When the body does not fit, the header has already been written and only its
				// byte count is returned, which is less than header plus Size.
				return( used_size );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_REQ )
			{
				// アプリ向け送信データをシリアライズ。
				used_size += Bomb.Serialize( buffer, offset + used_size );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET_RES )
			{
				// プレイヤー番号、実行結果。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), 2, writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						// Write order must mirror Deserialize exactly: player index, then result
						// byte, then the Bomb.
						writer.Write( PlayerIndex );
						used_size += sizeof( sbyte );

						writer.Write( ( byte )Result );
						used_size += sizeof( byte );
					}
				}

				// アプリ向け送信データをシリアライズ。
				used_size += Bomb.Serialize( buffer, offset + used_size );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_SET )
			{
				// プレイヤー番号、実行結果。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), 2, writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						writer.Write( PlayerIndex );
						used_size += sizeof( sbyte );

						writer.Write( ( byte )Result );
						used_size += sizeof( byte );
					}
				}

				// アプリ向け送信データをシリアライズ。
				used_size += Bomb.Serialize( buffer, offset + used_size );
			}

			// The count covers the header plus this branch's body; an unrecognised code writes the
			// header alone, since Size is then 0.
			return( used_size );
		}

		#endregion
	}
}
