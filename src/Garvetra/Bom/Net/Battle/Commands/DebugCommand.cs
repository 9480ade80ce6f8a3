using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// デバッグコマンド。
	/// </summary>
	/// <remarks>
	/// 開発用の機能を開放する。
	/// </remarks>
	public class DebugCommand : SocketCommand
	{
		/// <summary>
		/// デバッグコマンドの分類。
		/// </summary>
		public enum CATEGORY : sbyte
		{
			BATTLE,
		}

		public DebugCommand()
		{
		}

		/// <summary>
		/// Gets the type of the room.
		/// </summary>
		/// <value>The type of the room.</value>
		public int RoomType
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the code.
		/// </summary>
		/// <value>The code.</value>
		public int Code
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the value1.
		/// </summary>
		/// <value>The value1.</value>
		public int Value1
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the value2.
		/// </summary>
		/// <value>The value2.</value>
		public float Value2
		{
			get;
			private set;
		}

		//---------------------------------
		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <value>The size.</value>
		public override uint Size
		{
			get
			{
				// The size is a fixed 16 bytes for both codes: three 4-byte ints and one 4-byte
				// float. Their order is RoomType, Code, Value1, Value2.
				uint size = 0;

				// リクエスト、レスポンス共通項目。

				// 仮装ルームタイプ
				size += sizeof( int );

				// コードタイプ
				size += sizeof( int );

				//設定する値。
				size += sizeof( int );

				// 値２。
				size += sizeof( float );

				return( size );
			}
		}

		/// <summary>
		/// 布告用の値を設定。
		/// </summary>
		/// <param name="room_type">Room_type.</param>
		/// <param name="code">Code.</param>
		/// <param name="value1">Value1.</param>
		/// <param name="value2">Value2.</param>
		public void SetPublishValues(
			int room_type,	// ルームタイプ。
			int code,	// コードタイプ。
			int value1, // 値１。
			float value2 // 値２。
		)
		{
			// Only the publish code is set. The four values are stored as given, with no range
			// check.
			Header.Reset();

			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.DEBUG_BATTLE_COMMAND_PUBLISH;

			RoomType = room_type;
			Code = code;
			Value1 = value1;
			Value2 = value2;
		}

		/// <summary>
		/// デシリアライズ処理。
		/// </summary>
		/// <returns>使用したバッファサイズ。</returns>
		/// <param name="buffer">使用するバッファ。</param>
		/// <param name="offset">バッファの開始位置。</param>
		/// <param name="length">バッファの長さ。</param>
		public override int Deserialize( byte[] buffer, int offset, int length )
		{
			// None of the four values is reset before reading, so on a failed read they keep their
			// earlier contents.
			int used_size = 0;

			if( Header.SIZE > ( length - ( offset + used_size ) ) )
			{
				return( used_size );
			}

			// ヘッダをデシリアライズ。
			used_size += Header.Deserialize( buffer, offset + used_size, length );
			if( used_size == 0 )
			{
				return( used_size );
			}

			// アプリ向け送信データをデシリアライズ。
			if( Header.DataSize > ( length - ( offset + used_size ) ) )
			{
				Header.Reset();
				return( 0 );
			}

			// The publish code and DEBUG_BATTLE_COMMAND share one 16-byte layout.
			if( ( Header.Command == ( uint )CommandCode.DEBUG_BATTLE_COMMAND_PUBLISH ) || ( Header.Command == ( uint )CommandCode.DEBUG_BATTLE_COMMAND ) )
			{
				// The stream is limited to Header.DataSize, so DataSize must be at least 16. A
				// smaller value makes a read throw EndOfStreamException rather than read past the
				// body.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), ( int )Header.DataSize, writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						// RoomType
						RoomType = reader.ReadInt32();
						used_size += sizeof( int );

						// Code
						Code = reader.ReadInt32();
						used_size += sizeof( int );

						// Value1
						Value1 = reader.ReadInt32();
						used_size += sizeof( int );

						// Value2
						Value2 = reader.ReadSingle();
						used_size += sizeof( float );
					}
				}
			}
			else
			{
				Header.Reset();
			}

			// The unknown-code branch relies on Header.Reset clearing Command, so that case
			// returns 0.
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
				return( used_size );
			}

			if( ( Header.Command == ( uint )CommandCode.DEBUG_BATTLE_COMMAND_PUBLISH ) || ( Header.Command == ( uint )CommandCode.DEBUG_BATTLE_COMMAND ) )
			{
				// アプリ向け送信データをシリアライズ。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), ( int )Size, writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						// RoomType
						writer.Write( RoomType );
						used_size += sizeof( int );

						// Code
						writer.Write( Code );
						used_size += sizeof( int );

						// Value1
						writer.Write( Value1 );
						used_size += sizeof( int );

						// Value2
						writer.Write( Value2 );
						used_size += sizeof( float );
					}
				}
			}

			return( used_size );
		}
	};
}
