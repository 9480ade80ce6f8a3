/*
 * Carries a crown handover between two players in one of two layouts chosen by the header's
 * command code. The first is two signed player index bytes, and the second is two full
 * BattlePlayer records. SetPublishValues fills the index form, while the player records are only
 * filled by Deserialize. Deserialize sets both indices to -1 and resets both players before
 * reading, so a failed parse leaves them empty.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// 王冠取得。
	/// </summary>
	public class CrownTakeCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_CROWN_TAKE_PUBLISH;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_CROWN_TAKE;

		public CrownTakeCommand()
		{
			// Index -1 marks "no player" on both sides until values are set or read.
			FromPlayerIndex = -1;
			ToPlayerIndex = -1;
			FromPlayer = new BattlePlayer();
			ToPlayer = new BattlePlayer();
		}

		public sbyte FromPlayerIndex
		{
			get;
			private set;
		}

		public sbyte ToPlayerIndex
		{
			get;
			private set;
		}

		public BattlePlayer FromPlayer
		{
			get;
			private set;
		}

		public BattlePlayer ToPlayer
		{
			get;
			private set;
		}

		public override uint Size
		{
			get
			{
				uint size = 0;

				if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE_PUBLISH )
				{
					// The index layout is always two bytes, one sbyte for each side.
					size = 1 + 1;
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE )
				{
					// The record layout is the sum of both players' current sizes.
					size += FromPlayer.Size + ToPlayer.Size;
				}

				return( size );
			}
		}

		public void SetPublishValues( sbyte from, sbyte to )
		{
			Header.Reset();

			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_CROWN_TAKE_PUBLISH;

			// From goes on the wire first and To second.
			FromPlayerIndex = from;
			ToPlayerIndex = to;
		}//SetPublishValues()

		public override int Deserialize( byte[] buffer, int offset, int length )
		{
			int used_size = 0;

			// プレイヤーの情報を初期化。
			FromPlayerIndex = -1;
			ToPlayerIndex = -1;
			FromPlayer.Reset();
			ToPlayer.Reset();

			// Remaining space is length minus offset, so length acts as the buffer's end position.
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
				// This check uses the body length announced in the header, not Size.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE_PUBLISH )
			{
				// The two-byte read-only window confines the reader to the two index bytes.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						FromPlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );

						ToPlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );
					}
				}
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE )
			{
				// The records are read back to back with From first, so each Deserialize must
				// report exactly the bytes it consumed for the second record to start in the right
				// place.
				used_size += FromPlayer.Deserialize( buffer, offset + used_size, length );
				used_size += ToPlayer.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				Header.Reset();
			}

			return( ( Header.Command == 0 )? 0: used_size );
		}

		public override int Serialize( byte[] buffer, int offset )
		{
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
				// When the body does not fit, only the header is written and its byte count
				// returned.
				return( used_size );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE_PUBLISH )
			{
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						writer.Write( FromPlayerIndex );
						used_size += sizeof( sbyte );

						writer.Write( ToPlayerIndex );
						used_size += sizeof( sbyte );
					}
				}
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_CROWN_TAKE )
			{
				used_size += FromPlayer.Serialize( buffer, offset + used_size );
				used_size += ToPlayer.Serialize( buffer, offset + used_size );
			}

			return( used_size );
		}
	};
}
