/*
 * Encodes and decodes a player's death in two layouts selected by the header's command code. Both
 * begin with the dead player's index byte, the killer's index byte, a CharacterPosition and a
 * CellPosition. The second layout appends a full BattlePlayer record. SetPublishValues fills the
 * shorter layout, and Player is only filled by Deserialize. Deserialize resets the header and
 * every field before reading, so an early return leaves -1 indices and reset positions.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// プレイヤーが死亡、要蘇生処理した時のコマンド。
	/// </summary>
	public class DeathCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_DEATH_PUBLISH;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_DEATH;

		public DeathCommand()
		{
			// Both indices start at -1, the values Deserialize restores, so an unset command and a
			// failed parse look the same.
			PlayerIndex = -1;
			KillerIndex = -1;
			DeadPosition = new CharacterPosition();
			DeadCellPosition = new CellPosition();
			Player = new BattlePlayer();
		}

		public sbyte PlayerIndex
		{
			get;
			private set;
		}

		public sbyte KillerIndex
		{
			get;
			private set;
		}

		public CharacterPosition DeadPosition
		{
			get;
			private set;
		}

		public CellPosition DeadCellPosition
		{
			get;
			private set;
		}

		public BattlePlayer Player
		{
			get;
			private set;
		}

		public override uint Size
		{
			get
			{
				uint size = 0;

				if( Header.Command == ( uint )CommandCode.BATTLE_DEATH_PUBLISH )
				{
					// The two 1s are the player and killer index bytes; with, say, a 12-byte
					// character position and an 8-byte cell, the body is 22 bytes, and the longer
					// layout adds Player.Size.
					size = 1 + 1 + DeadPosition.Size + DeadCellPosition.Size;
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_DEATH )
				{
					size = 1 + 1 + DeadPosition.Size + DeadCellPosition.Size + Player.Size;
				}

				return( size );
			}
		}

		/// <summary>
		/// 布告用の値を設定。
		/// </summary>
		public void SetPublishValues(
			sbyte player_index,
			sbyte killer_index,
			CharacterPosition dead_position,
			CellPosition dead_cell_position
		)
		{
			// The header is reset before its code is set so nothing from an earlier use remains in
			// it.
			Header.Reset();

			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_DEATH_PUBLISH;

			PlayerIndex = player_index;
			KillerIndex = killer_index;
			// The positions are applied through Reset on the objects the constructor created once.
			DeadPosition.Reset( dead_position );
			DeadCellPosition.Reset( dead_cell_position );
		}

		public override int Deserialize( byte[] buffer, int offset, int length )
		{
			// バッファサイズの確認。
			Header.Reset();

			PlayerIndex = -1;
			KillerIndex = -1;
			DeadPosition.Reset();
			DeadCellPosition.Reset();

			Player.Reset();

			int used_size = 0;

			// length acts as an end position: the header must fit between offset and length.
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
				// The body length announced in the header must fit before any field is read;
				// otherwise the header is cleared and 0 returned.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_DEATH_PUBLISH )
			{
				// The two-byte read-only window covers only the index bytes; the positions are
				// read afterward through their own Deserialize.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						PlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );

						KillerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );
					}
				}

				used_size += DeadPosition.Deserialize( buffer, offset + used_size, length );
				used_size += DeadCellPosition.Deserialize( buffer, offset + used_size, length );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_DEATH )
			{
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						PlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );

						KillerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );
					}
				}

				// The character position comes before the cell position in both layouts, matching
				// the write order in Serialize.
				used_size += DeadPosition.Deserialize( buffer, offset + used_size, length );
				used_size += DeadCellPosition.Deserialize( buffer, offset + used_size, length );

				// Player comes last, so it is only read after both positions have reported their
				// sizes.
				used_size += Player.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				Header.Reset();
			}

			// A code of 0 here is reported as 0 bytes consumed.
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
				// When the body does not fit, only the header's byte count is returned.
				return( used_size );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_DEATH_PUBLISH )
			{
				// アプリ向け送信データをシリアライズ。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						// Write order mirrors Deserialize: player index, killer index, then the
						// two positions.
						writer.Write( PlayerIndex );
						used_size += sizeof( sbyte );

						writer.Write( KillerIndex );
						used_size += sizeof( sbyte );
					}
				}

				used_size += DeadPosition.Serialize( buffer, offset + used_size );
				used_size += DeadCellPosition.Serialize( buffer, offset + used_size );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_DEATH )
			{
				// アプリ向け送信データをシリアライズ。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ) + sizeof( sbyte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						writer.Write( PlayerIndex );
						used_size += sizeof( sbyte );

						writer.Write( KillerIndex );
						used_size += sizeof( sbyte );
					}
				}

				used_size += DeadPosition.Serialize( buffer, offset + used_size );
				used_size += DeadCellPosition.Serialize( buffer, offset + used_size );

				// The player record is appended only in the longer layout, matching Size.
				used_size += Player.Serialize( buffer, offset + used_size );
			}

			return( used_size );
		}
	};
}
