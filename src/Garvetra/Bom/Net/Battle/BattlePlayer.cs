/*
 * Holds one battle player's state and turns it into a flat byte layout and back. The nested parts
 * (basic params, status, score, join params, position, cell, direction and each item) write their
 * own bytes. The player's own scalars sit in a 13-byte block between the score and the join
 * params. Serialize and Deserialize walk the same order, and the running byte count becomes the
 * offset for each next part. Size adds up the same pieces so a caller can size a buffer first, and
 * the two Reset overloads clear or copy the state in place without replacing the nested objects.
 */
namespace Garvetra.Bom.Net.Battle {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Garvetra.Absoc;

	public class BattlePlayer: IAbsocSerializable {
		// CONST
		public const int PLAYER_NAME_SIZE = 32;

		public BattlePlayer() {
			this.BasicParams = new PlayerBasicParams();
			this.Status = new PlayerStatus();
			this.BattleScore = new BattleScore();
			this.Index = -1;
			this.NetState = NetworkState.EMPTY;
			this.IsDead = false;
			this.DeadTime = 0;
			this.SlotReel1 = 0;
			this.SlotReel2 = 0;
			this.SlotReel3 = 0;
			this.JoinParams = new BattlePlayerJoinParams();
			this.Position = new CharacterPosition();
			this.CellPosition = new CellPosition();
			this.Direction = new Direction();
			this.Items = new List<BattleItem>();
		}
		public PlayerBasicParams BasicParams {
			get;
			private set;
		}
		public PlayerStatus Status {
			get;
			private set;
		}
		public BattleScore BattleScore {
			get;
			private set;
		}
		public sbyte Index {
			get;
			private set;
		}
		public NetworkState NetState {
			get;
			private set;
		}
		public bool IsReady {
			get;
			private set;
		}
		public bool IsDead {
			get;
			private set;
		}
		public int DeadTime {
			get;
			private set;
		}
		public byte SlotReel1 {
			get;
			private set;
		}
		public byte SlotReel2 {
			get;
			private set;
		}
		public byte SlotReel3 {
			get;
			private set;
		}
		public bool IsOwner {
			get;
			private set;
		}
		public BattlePlayerJoinParams JoinParams {
			get;
			private set;
		}
		public CharacterPosition Position {
			get;
			private set;
		}
		public CellPosition CellPosition {
			get;
			private set;
		}
		public Direction Direction {
			get;
			private set;
		}
		public List<BattleItem> Items {
			get;
			private set;
		}
		/// <summary>
		/// Current encoded length: 13 bytes for the player's own fields plus whatever each nested
		/// part reports, plus every item's own Size, so the value grows with Items; for example,
		/// two items of 5 bytes each add 10 bytes.
		/// </summary>
		public uint Size {
			get {
				uint size =
						this.BasicParams.Size +
						this.Status.Size +
						this.BattleScore.Size +
						1 +					// Index
						1 +					// NetState
						1 +					// IsReady
						1 +					// IsDead
						4 +					// DeadTime
						1 +					// SlotReel1
						1 +					// SlotReel2
						1 +					// SlotReel3
						1 +					// IsOwner
						1 +					// Items.Count
						this.JoinParams.Size +
						this.Position.Size +
						this.CellPosition.Size +
						this.Direction.Size;
				foreach (BattleItem item in this.Items) {
					size += item.Size;
				}
				return size;
			}
		}
		/// <summary>
		/// Clears every nested part in place instead of replacing it, so references other code
		/// holds to BasicParams, Status and the rest stay valid.
		/// </summary>
		public void Reset() {
			this.BasicParams.Reset();
			this.Status.Reset();
			this.BattleScore.Reset();
			this.Index = -1;
			this.NetState = NetworkState.EMPTY;
			this.IsReady = false;
			this.IsDead = false;
			this.DeadTime = 0;
			this.SlotReel1 = 0;
			this.SlotReel2 = 0;
			this.SlotReel3 = 0;
			this.IsOwner = false;
			this.JoinParams.Reset();
			this.Position.Reset();
			this.CellPosition.Reset();
			this.Direction.Reset();
			this.Items.Clear();
		}
		/// <summary>
		/// Copies src field by field into the existing objects; the nested parts are reset from
		/// their counterparts rather than shared.
		/// </summary>
		public void Reset(BattlePlayer src) {
			this.BasicParams.Reset(src.BasicParams);
			this.Status.Reset(src.Status);
			this.BattleScore.Reset(src.BattleScore);
			this.Index = src.Index;
			this.NetState = src.NetState;
			this.IsReady = src.IsReady;
			this.IsDead = src.IsDead;
			this.DeadTime = src.DeadTime;
			this.SlotReel1 = src.SlotReel1;
			this.SlotReel2 = src.SlotReel2;
			this.SlotReel3 = src.SlotReel3;
			this.IsOwner = src.IsOwner;
			this.JoinParams.Reset(src.JoinParams);
			this.Position.Reset(src.Position);
			this.CellPosition.Reset(src.CellPosition);
			this.Direction.Reset(src.Direction);
			// With equal counts each existing item is reset from the matching src item, so no list
			// entries are added or removed.
			if (this.Items.Count == src.Items.Count) {
				for (int i = 0; i < this.Items.Count; i++) {
					this.Items[i].Reset(src.Items[i]);
				}
			} else if (this.Items.Count < src.Items.Count) {
				// When src has more items, the first this.Items.Count entries are reset in place
				// and the extra ones are appended as they appear in src, instead of calling Reset
				// on new instances; with 2 local items and 5 in src, indexes 0 and 1 are reset and
				// 2 to 4 are added.
				for (int i = 0; i < src.Items.Count; i++) {
					if (this.Items.Count <= i) {
						this.Items.Add(src.Items[i]);
					} else {
						this.Items[i].Reset(src.Items[i]);
					}
				}
			} else {
				// When the local list is longer, it is emptied and refilled with src's elements as
				// they appear in src, so the result has exactly src's count.
				this.Items.Clear();
				this.Items.AddRange(src.Items);
			}
		}
		/// <summary>
		/// Returns the number of bytes consumed, or 0 when the fixed part does not fit; length is
		/// compared with offset, so it acts as an end position in buffer, and the same length goes
		/// to every nested call.
		/// </summary>
		public int Deserialize(byte[] buffer, int offset, int length) {
			int size = 0;
			// Resetting first empties Items, which also means a buffer that is too short leaves a
			// cleared player rather than stale values.
			this.Reset();
			// Because Items is empty here, this check covers only the fixed part; item bytes are
			// bounded only by each BattleItem's own Deserialize.
			if (length - offset >= (long)this.Size) {
				byte itemsCount = 0;
				size += this.BasicParams.Deserialize(buffer, offset + size, length);
				size += this.Status.Deserialize(buffer, offset + size, length);
				size += this.BattleScore.Deserialize(buffer, offset + size, length);
				// The read-only window covers exactly the 13 scalar bytes after the score, so
				// reading past it would throw instead of running into the join params.
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, 13 /* 1+1+1+1+4+1+1+1+1+1 */, false)) {
					using (BinaryReader reader = new BinaryReader(stream)) {
						this.Index = reader.ReadSByte();			size += 1;
						// Enum.ToObject accepts any byte, including one with no named NetworkState
						// member, without throwing.
						this.NetState = (NetworkState)Enum.ToObject(typeof(NetworkState), reader.ReadByte());		size += 1;
						this.IsReady = reader.ReadBoolean();		size += 1;
						this.IsDead = reader.ReadBoolean();			size += 1;
						this.DeadTime = reader.ReadInt32();			size += 4;
						this.SlotReel1 = reader.ReadByte();			size += 1;
						this.SlotReel2 = reader.ReadByte();			size += 1;
						this.SlotReel3 = reader.ReadByte();			size += 1;
						this.IsOwner = reader.ReadBoolean();		size += 1;
						itemsCount = reader.ReadByte();				size += 1;
					}
				}
				size += this.JoinParams.Deserialize(buffer, offset + size, length);
				size += this.Position.Deserialize(buffer, offset + size, length);
				size += this.CellPosition.Deserialize(buffer, offset + size, length);
				size += this.Direction.Deserialize(buffer, offset + size, length);
				// The count prefix is one byte, so between 0 and 255 items are read, each starting
				// where the previous one ended.
				for (byte i = 0; i < itemsCount; i++) {
					BattleItem item = new BattleItem();
					size += item.Deserialize(buffer, offset + size, length);
					this.Items.Add(item);
				}
			}
			return size;
		}
		/// <summary>
		/// Writes the same order Deserialize reads and returns the bytes written, or 0 and nothing
		/// written when buffer lacks room from offset for the full Size, items included.
		/// </summary>
		public int Serialize(byte[] buffer, int offset) {
			int size = 0;
			if (buffer.Length - offset >= (long)this.Size) {
				// Only the low byte of the count is written; 300 items would write 44 while still
				// serializing all 300.
				byte itemsCount = (byte)this.Items.Count;
				size += this.BasicParams.Serialize(buffer, offset + size);
				size += this.Status.Serialize(buffer, offset + size);
                size += this.BattleScore.Serialize(buffer, offset + size);
				// A writable 13-byte window over buffer at the current offset; BinaryWriter stores
				// DeadTime in little-endian order and each bool as one byte.
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, 13 /* 1+1+1+1+4+1+1+1+1+1 */, true)) {
					using (BinaryWriter writer = new BinaryWriter(stream)) {
						writer.Write(this.Index);		size += 1;
						writer.Write((byte)this.NetState);		size += 1;
						writer.Write(this.IsReady);		size += 1;
						writer.Write(this.IsDead);		size += 1;
						writer.Write(this.DeadTime);	size += 4;
						writer.Write(this.SlotReel1);	size += 1;
						writer.Write(this.SlotReel2);	size += 1;
						writer.Write(this.SlotReel3);	size += 1;
						writer.Write(this.IsOwner);		size += 1;
						writer.Write(itemsCount);		size += 1;
					}
				}
				size += this.JoinParams.Serialize(buffer, offset + size);
				size += this.Position.Serialize(buffer, offset + size);
				size += this.CellPosition.Serialize(buffer, offset + size);
				size += this.Direction.Serialize(buffer, offset + size);
				foreach (BattleItem item in this.Items) {
					size += item.Serialize(buffer, offset + size);
				}
			}
            return size;
        }
    }
}
