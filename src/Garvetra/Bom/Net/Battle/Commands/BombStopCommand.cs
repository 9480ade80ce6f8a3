/*
 * Encodes and decodes the messages that stop a moving bomb, using two layouts chosen by the
 * header's command code. The first carries the Bomb, a one-byte count and that many candidate
 * cells. The second carries the Bomb and a single stop cell. SetPublishValues fills the first
 * layout, and within this class StopPosition is only filled by Deserialize. Size, Serialize and
 * Deserialize branch on the same code in the same field order, so a change to one layout must be
 * made in all three.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// 移動中の爆弾を停止させる。
	/// </summary>
	/// <remarks>
	/// ・キャラと異なり、爆弾は移動停止したら、最も近いセル中央に移動する。
	/// </remarks>
	public class BombStopCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_BOMB_STOP_PUBLISH;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_BOMB_STOP;

		#region 構築

		/// <summary>
		/// デフォルトコンストラクタ。
		/// </summary>
		/// <remarks>
		/// サーバ側。
		/// </remarks>
		public BombStopCommand()
		{
			// The three members are created once and reused; SetPublishValues and Deserialize
			// overwrite their contents rather than replacing them.
			Bomb = new Bomb();
			StopCandidates = new List<CellPosition>();
			StopPosition = new CellPosition();
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 対象となる爆弾の情報。
		/// </summary>
		public Bomb Bomb
		{
			get;
			private set;
		}

		/// <summary>
		/// 停止候補位置。
		/// </summary>
		public List<CellPosition> StopCandidates
		{
			get;
			private set;
		}

		/// <summary>
		/// 停止位置（サーバ側で決定した値を持たせる）。
		/// </summary>
		public CellPosition StopPosition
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

				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP_PUBLISH )
				{
					// 爆弾用の送信データ。
					size = Bomb.Size;
					// One byte holds the candidate count, so for example 3 candidates of 8 bytes
					// each add 1 + 24 bytes after the Bomb.
					size += sizeof( byte );	// 停止候補位置の数。
					foreach( CellPosition pos in StopCandidates )
					{
						size += pos.Size;
					}
				}
				else
				if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP )
				{
					// 爆弾用の送信データ。
					size = Bomb.Size;

					// 停止位置。
					size += StopPosition.Size;
				}

				return( size );
			}
		}

		/// <summary>
		/// 布告用の値を設定。
		/// </summary>
		public void SetPublishValues(
			Bomb bomb,
			List<CellPosition> stop_candidates	// 停止候補位置。
		)
		{
			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_BOMB_STOP_PUBLISH;

			Bomb.Reset( bomb );

			StopCandidates.Clear();
			// The list is cleared first so candidates from an earlier use do not pile up; at most
			// 255 entries fit, because the count goes on the wire as a single byte.
			StopCandidates.AddRange( stop_candidates );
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
			// No field is cleared here; StopCandidates is only cleared once the candidate count
			// has been read and checked, so early returns leave earlier values in place.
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
				// Size is evaluated after the header has been read, so it measures the body for
				// the code just received using the current field values.
				Header.Reset();
				return( 0 );
			}

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP_PUBLISH )
			{
				// 爆弾用の送信データ。
				byte count = 0;
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ), writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
						// 候補数。
						count = reader.ReadByte();
						used_size += sizeof( byte );
					}
				}

				// Candidate cells are taken to be a fixed length, that of a fresh CellPosition;
				// with 8-byte cells, a count of 4 needs 32 bytes after the count byte, or the
				// header is cleared and 0 returned.
				if( ( new CellPosition().Size * count ) > ( length - ( offset + used_size ) ) )
				{
					Header.Reset();
					return( 0 );
				}

				StopCandidates.Clear();
				// A byte index is enough because count is at most 255, so i never wraps before the
				// loop ends.
				for( byte i=0; i < count; i++ )
				{
					CellPosition cell_pos = new CellPosition();

					used_size += cell_pos.Deserialize( buffer, offset + used_size, length );

					StopCandidates.Add( cell_pos );
				}
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP )
			{
				// 爆弾用の送信データ。
				used_size += Bomb.Deserialize( buffer, offset + used_size, length );

				// 停止位置。
				used_size += StopPosition.Deserialize( buffer, offset + used_size, length );
			}
			else
			{
				// Any other code clears the header and no body is read.
				Header.Reset();
			}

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

			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP_PUBLISH )
			{
				// 爆弾用の送信データ。
				used_size += Bomb.Serialize( buffer, offset + used_size );

				// The one-byte writable window confines the writer to the count byte; the cells
				// follow through their own Serialize.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
						// 候補数。
						writer.Write( ( byte )StopCandidates.Count );
						used_size += sizeof( byte );
					}
				}

				foreach( CellPosition pos in StopCandidates )
				{
					used_size += pos.Serialize( buffer, offset + used_size );
				}
			}
			else
			if( Header.Command == ( uint )CommandCode.BATTLE_BOMB_STOP )
			{
				// 爆弾用の送信データ。
				used_size += Bomb.Serialize( buffer, offset + used_size );

				// 停止位置。
				used_size += StopPosition.Serialize( buffer, offset + used_size );
			}

			// The count covers the header and this branch's body; an unrecognised code writes the
			// header alone.
			return( used_size );
		}

		#endregion
	}
}
