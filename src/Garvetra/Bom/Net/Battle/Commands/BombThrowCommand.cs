/*
 * Encodes and decodes bomb-throw messages, where the header's command code selects one of two
 * layouts. The first is the Bomb, the cell the throw started from and the landing cell. The second
 * puts a one-byte player index before those same three parts. SetPublishValues fills the first
 * layout, and PlayerIndex is only set by Deserialize when it reads the second. Size, Serialize and
 * Deserialize branch on the same code with the same field order, so a change to one layout must be
 * made in all three.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// プレイヤーが爆弾を投げた時に、クライアントが送るコマンド。
	/// </summary>
	public class BombThrowCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_BOMB_THROW_PUBLISH;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_BOMB_THROW;

		#region 構築

		/// <summary>
		/// デフォルトコンストラクタ。
		/// </summary>
		/// <remarks>
		/// サーバ側。
		/// </remarks>
		public BombThrowCommand()
		{
			// PlayerIndex is not assigned here and so starts at 0.
			Bomb = new Bomb();
			ThrowPosition = new CellPosition();
			LandPosition = new CellPosition();
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 爆弾投下プレイヤーの番号。
		/// </summary>
		public sbyte PlayerIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// 新規爆弾の情報。
		/// </summary>
		public Bomb Bomb
		{
			get;
			private set;
		}

		/// <summary>
		/// 投げる直前の基点（キャラの現在位置座標におけるセル座標、スタンしてから投げた場合は、キャラが気絶した位置におけるセル座標）。
		/// </summary>
		public CellPosition ThrowPosition
		{
			get;
			private set;
		}

		/// <summary>
		/// 爆弾が着弾した位置のセル座標（スタートからここに行くまでのパスを作る）。
		/// </summary>
		public CellPosition LandPosition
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

				// If, say, the Bomb were 10 bytes and each cell 8, this body would be 26 bytes,
				// and the other layout 27 because of its leading index byte.
				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW_PUBLISH )
				{
					// 新規爆弾の情報。
					size = Bomb.Size;

					// 爆弾を投げる直前のセル座標。
					size += ThrowPosition.Size;

					// 爆弾の着地点のセル座標。
					size += LandPosition.Size;
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW )
				{
					// 爆弾投下プレイヤーの番号。
					size = 1;

					// 新規爆弾の情報。
					size += Bomb.Size;

					// 爆弾を投げる直前のセル座標。
					size += ThrowPosition.Size;

					// 爆弾の着地点のセル座標。
					size += LandPosition.Size;
				}

				return( size );
			}
		}

		/// <summary>
		/// 布告用の値を設定。
		/// </summary>
		public void SetPublishValues(
			Bomb bomb,
			CellPosition throw_pos,
			CellPosition land_pos
		)
		{
			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_BOMB_THROW_PUBLISH;

			// The header is not reset here, so only its command code changes; the three values are
			// applied to the existing objects through their Reset methods.
			Bomb.Reset( bomb );
			ThrowPosition.Reset( throw_pos );
			LandPosition.Reset( land_pos );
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
			// No field is cleared before parsing, so on an early return the previous values
			// remain.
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
			if( Size > ( length - ( offset + used_size ) ) )
			{
				// Size is taken for the code just read from the header; if the remaining space is
				// smaller, the header is cleared and 0 returned before any body byte is read.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW_PUBLISH )
			{
				// 新規爆弾の情報。
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );

				// 爆弾を投げる直前のセル座標。
				used_size += ThrowPosition.Deserialize( buffer, offset + used_size, length );

				// 爆弾の着地点のセル座標。
				used_size += LandPosition.Deserialize( buffer, offset + used_size, length );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW )
			{
				// 爆弾投下プレイヤーの番号。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ), writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						// The one-byte read-only window holds exactly the player index, which
						// comes first in this layout.
						PlayerIndex = reader.ReadSByte();
						used_size += sizeof( sbyte );
					}
				}

				// 新規爆弾の情報。
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );

				// 爆弾を投げる直前のセル座標。
				used_size += ThrowPosition.Deserialize( buffer, offset + used_size, length );

				// 爆弾の着地点のセル座標。
				used_size += LandPosition.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				// An unrecognised code clears the header and reads nothing.
				Header.Reset();
			}

			// A code of 0 here gives a 0 result, the same signal as a buffer that is too short.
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

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW_PUBLISH )
			{
				// 新規爆弾の情報。
				used_size += Bomb.Serialize( buffer, offset + used_size );

				// 爆弾を投げる直前のセル座標。
				used_size += ThrowPosition.Serialize( buffer, offset + used_size );

				// 爆弾の着地点のセル座標。
				used_size += LandPosition.Serialize( buffer, offset + used_size );
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_THROW )
			{
				// 爆弾投下プレイヤーの番号。
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( sbyte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						// PlayerIndex is written first, matching the read order in Deserialize.
						writer.Write( PlayerIndex );
						used_size += sizeof( sbyte );
					}
				}

				// 新規爆弾の情報。
				used_size += Bomb.Serialize( buffer, offset + used_size );

				// 爆弾を投げる直前のセル座標。
				used_size += ThrowPosition.Serialize( buffer, offset + used_size );

				// 爆弾の着地点のセル座標。
				used_size += LandPosition.Serialize( buffer, offset + used_size );
			}

			return( used_size );
		}

		#endregion
	}
}
