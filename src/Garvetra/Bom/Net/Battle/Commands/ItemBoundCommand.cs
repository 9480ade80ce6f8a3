/*
 * Encodes and decodes kicks of one or more items, where every list holds one entry per kicked
 * item. The body is a one-byte item count, then each BattleItem, then one result byte per item in
 * the second layout only, then a landing cell per item and finally a next cell per item.
 * SetPublishValues fills the first layout and accepts the lists only when all three are non-null
 * and equal in length. Results is only filled by Deserialize. Size, Serialize and Deserialize walk
 * the parts in the same order, so a change to one must be made in all three.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle.Commands
{
	/// <summary>
	/// アイテムを蹴る。
	/// 引数で指定した時間、そのアイテムは蹴るユーザの上に覆いかぶさる。
	/// 位置補正は先に蹴った方がいい。
    /// 複数を同時に蹴る事があるので パス情報は複数で引き渡す
	/// </summary>
	/// <remarks>
	/// ・応答はない。
	/// ・内容からして、設置ブロックの上に乗っているアイテムを蹴る事となるだろう。
	/// </remarks>
	public class ItemBoundCommand : SocketCommand
	{
		public const uint REQUEST = (uint)CommandCode.BATTLE_ITEM_BOUND_PUBLISH;
		public const uint PUBLISH = (uint)CommandCode.BATTLE_ITEM_BOUND;

		public ItemBoundCommand()
		{
            // All four lists are created once and reused; SetPublishValues and Deserialize replace
            // their contents.
            TargetItems = new List<BattleItem>();
            Results = new List<ResultCode>();
            LandPositions = new List<CellPosition>();
            NextPositions = new List<CellPosition>();
        }

		/// <summary>
		/// 蹴るアイテムのリスト。必要な情報はアイテム種類だけだった。
		/// </summary>
		public List<BattleItem> TargetItems
		{
			get;
			private set;
		}

		/// <summary>
		/// 実処理結果。
		/// </summary>
		/// <remarks>
		/// サーバ側のみ使用。
		/// </remarks>
		public List<ResultCode> Results
		{
			get;
			private set;
		}

		/// <summary>
		/// 蹴ったアイテムの着地位置。
		/// </summary>
		public List<CellPosition> LandPositions
		{
			get;
			private set;
		}

        /// <summary>
        /// 蹴ったアイテムが落下中に、そのセルに次に移動する事になるセル座標（パスの解決をしてくれる）。
        /// </summary>
        public List<CellPosition> NextPositions
        {
            get;
            private set;
        }

		public override uint Size
		{
			get
			{
				// For example, two 6-byte items with 8-byte cells give 1 + 12 + 16 + 16 = 45 bytes
				// in the first layout and 47 in the second, which adds two result bytes.
				uint size = 0;

				// ターゲット添字数。
				size ++;	// 1 BYTE

				// アイテム情報。
                foreach(BattleItem item in TargetItems )
                {
                    size += item.Size ;
                }

                // Result bytes count only in the second layout, matching the branches in Serialize
                // and Deserialize.
                if(Header.Command == (uint)CommandCode.BATTLE_ITEM_BOUND )
                {
				    // 実処理結果。
				    size += sizeof( byte ) * ( uint )Results.Count;
                }

                foreach(CellPosition cell_pos in LandPositions )
                {
                    size += cell_pos.Size ; 
                }

                foreach(CellPosition cell_pos in NextPositions )
                {
                    size += cell_pos.Size ; 
                }

				return( size );
			}
		}

		/// <summary>
		/// 布告用の値を設定。
		/// </summary>
		public void SetPublishValues(
			List<BattleItem> target_items,	// 蹴るアイテムのリスト。必要な情報はアイテム種類だけだった。
			List<CellPosition> land_positions,	// 蹴ったアイテムの着地位置。
            List<CellPosition> next_positions // 次の着地位置
		)
		{
			Header.Reset();

			// コマンドコードを設定。
			Header.Command = ( uint )CommandCode.BATTLE_ITEM_BOUND_PUBLISH;

            // If any list is null or the counts differ, nothing is copied and the lists keep their
            // current contents; the command code above is set either way.
            if( target_items != null && land_positions != null && next_positions != null )
            {
			    // Equal counts are required because the wire format carries one count that governs
			    // all three lists.
			    if( target_items.Count == land_positions.Count && target_items.Count == next_positions.Count)
			    {
                    TargetItems.Clear();
                    TargetItems.AddRange( target_items );

                    LandPositions.Clear();
                    LandPositions.AddRange( land_positions );

                    NextPositions.Clear();
                    NextPositions.AddRange( next_positions );
                }
            }
		}

        public override int Deserialize( byte[] buffer, int offset, int length )
        {
            // バッファサイズの確認。
            Header.Reset();
			// All lists are cleared first, so an early return leaves them empty rather than
			// holding an earlier message.
			TargetItems.Clear();
			Results.Clear();
            LandPositions.Clear();
            NextPositions.Clear();

            int used_size = 0;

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
                // The body length announced in the header must fit before anything is read;
                // otherwise the header is cleared and 0 returned.
                Header.Reset();
                return( 0 );
            }

            if( Header.Command == (uint)CommandCode.BATTLE_ITEM_BOUND_PUBLISH || Header.Command == (uint)CommandCode.BATTLE_ITEM_BOUND )
            {
                // ターゲット添字数。
				byte target_item_count = 0;
				// The one-byte window reads only the item count; a count of 0 leaves every later
				// loop and the result window empty.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ) + 0, writable: false ) )
				{
					using( BinaryReader reader = new BinaryReader( stream ) )
					{
                        // ターゲット添字数。
                        target_item_count = ( byte )reader.ReadByte();
                        used_size += sizeof( byte );
                    }
                }

                // ターゲット情報。
                for( byte i=0; i<target_item_count; i++ )
                {
                    // アイテム添字、蓄えている爆弾の数、爆弾の威力を取得する。

					// アプリ向け送信データをデシリアライズ。

                    BattleItem target_item = new BattleItem ();
                    // Each BattleItem reports the bytes it consumed, which moves used_size to the
                    // start of the next item.
                    used_size += target_item.Deserialize( buffer, offset + used_size, length );

                    TargetItems.Add( target_item );
                }

                // 実処理結果。
                if( Header.Command == (uint)CommandCode.BATTLE_ITEM_BOUND )
                {
                    // The window is exactly one byte per item, so for 3 items the reader sees 3
                    // result bytes and no more.
                    using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ) * target_item_count, writable: false ) )
                    {
                        using( BinaryReader reader = new BinaryReader( stream ) )
                        {
                            for( byte i=0; i<target_item_count; i++ )
                            {
                                ResultCode result = ResultCode.FAILED;

					            // The unboxing cast to byte only succeeds when ResultCode's
					            // underlying type is byte; any other underlying type throws
					            // InvalidCastException.
					            result = ( ResultCode)( byte )Enum.ToObject( typeof( ResultCode ), reader.ReadByte() );
                                used_size += sizeof( byte );

                                Results.Add( result );
                            }
                        }
                    }
                }

                // 着地位置座標。
                for( byte i=0; i<target_item_count; i++ )
                {
                    // Landing cells are read before next cells, the order Serialize writes them,
                    // and each list receives exactly target_item_count entries.
                    CellPosition cell_pos = new CellPosition();

                    used_size += cell_pos.Deserialize( buffer, offset + used_size, length );

                    LandPositions.Add( cell_pos );
                }
                // パス情報
                for( byte i = 0; i < target_item_count; i++ )
                {
                    CellPosition cell_pos = new CellPosition();

                    used_size += cell_pos.Deserialize( buffer, offset + used_size, length );

                    NextPositions.Add( cell_pos );
                }

            }
            else
            {
                Header.Reset();
            }

            return( ( Header.Command == 0 )? 0: used_size );
        }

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

			if( Header.Command == ( uint )CommandCode.BATTLE_ITEM_BOUND_PUBLISH || Header.Command == ( uint )CommandCode.BATTLE_ITEM_BOUND )
			{
				// The count is taken from TargetItems, so LandPositions, NextPositions and, in the
				// second layout, Results must have that many entries for Deserialize to read the
				// body back, and more than 255 items cannot be expressed in the byte.
				using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ), writable: true ) )
				{
					using( BinaryWriter writer = new BinaryWriter( stream ) )
					{
                        // ターゲット添字数。
						writer.Write( ( byte)TargetItems.Count );
						used_size += sizeof( byte );
					}
				}

                // ターゲット添字、蓄えている爆弾の数、爆弾の威力を設定する。
                foreach( BattleItem item in TargetItems )
                {
                    used_size += item.Serialize( buffer, offset + used_size );
                }

                // 実処理結果。
                if( Header.Command == (uint)CommandCode.BATTLE_ITEM_BOUND )
                {
                    // The writable window is one byte per target item, so Results must not hold
                    // more entries than TargetItems, or the fixed-size stream throws
                    // NotSupportedException on the extra writes.
                    using( MemoryStream stream = new MemoryStream( buffer, ( int )( offset + used_size ), sizeof( byte ) * TargetItems.Count, writable: true ) )
                    {
                        using( BinaryWriter writer = new BinaryWriter( stream ) )
                        {
					        foreach( ResultCode result in Results )
					        {
                                // 実処理結果。
						        writer.Write( ( byte)result );
						        used_size += sizeof( byte );
                            }
                        }
                    }
                }

                // 着地位置座標。
                foreach( CellPosition cell_pos in LandPositions )
                {
                    // Landing cells go before next cells, matching the read order in Deserialize.
                    used_size += cell_pos.Serialize( buffer, offset + used_size );
                }

                // パス情報
                foreach(CellPosition cell_pos in NextPositions )
                {
                    used_size += cell_pos.Serialize( buffer, offset + used_size );
                }


            }

            // The count covers the header and the whole body; an unrecognised code writes the
            // header alone.
            return( used_size );
		}
	};
}
