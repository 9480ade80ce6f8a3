/*
 * Carries the four one-byte values a player joins a battle with and converts them to and from a
 * fixed 4-byte block: the bet value, then the three flags. Deserialize clears the fields first, so
 * a too-short buffer leaves them all zero and returns 0. BattlePlayer writes this block right
 * after its own 13 scalar bytes.
 */
namespace Garvetra.Bom.Net.Battle {
	using System.IO;
	using Garvetra.Absoc;

	public class BattlePlayerJoinParams: IAbsocSerializable {
		public BattlePlayerJoinParams() {
		}
		public byte BetValue {
			get;
			set;
		}
		public bool UseGlasses {
			get;
			set;
		}
		public bool UseSPSlot {
			get;
			set;
		}
		public bool UseFireSuit {
			get;
			set;
		}
		public uint Size {
			get {
				uint size = 1 +		// BetValue
						1 +			// UseGlasses;
						1 +			// UseSPSlot
						1;			// UseFireSuit
				return size;
			}
		}
		public void Reset() {
			this.BetValue = 0;
			this.UseGlasses = false;
			this.UseSPSlot = false;
			this.UseFireSuit = false;
		}
		public void Reset(BattlePlayerJoinParams src) {
			this.BetValue = src.BetValue;
			this.UseGlasses = src.UseGlasses;
			this.UseSPSlot = src.UseSPSlot;
			this.UseFireSuit = src.UseFireSuit;
		}
		public int Deserialize(byte[] buffer, int offset, int length) {
			int size = 0;
			this.Reset();
			// length is an end position, as in BattlePlayer: at offset 10 with length 14, exactly
			// four bytes remain and the read goes ahead.
			if (length - offset >= this.Size) {
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, (int)this.Size, false)) {
					using (BinaryReader reader = new BinaryReader(stream)) {
						this.BetValue = reader.ReadByte();			size += 1;
						this.UseGlasses = reader.ReadBoolean();		size += 1;
						this.UseSPSlot = reader.ReadBoolean();		size += 1;
						this.UseFireSuit = reader.ReadBoolean();	size += 1;
					}
				}
			}
			return size;
		}
		public int Serialize(byte[] buffer, int offset) {
			int size = 0;
			// Either all four bytes are written or none; the return value tells the caller how far
			// to advance.
			if (buffer.Length - offset >= this.Size) {
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, (int)this.Size, true)) {
					using (BinaryWriter writer = new BinaryWriter(stream)) {
						writer.Write(this.BetValue);		size += 1;
						writer.Write(this.UseGlasses);		size += 1;
						writer.Write(this.UseSPSlot);		size += 1;
						writer.Write(this.UseFireSuit);		size += 1;
					}
				}
			}
			return size;
		}
	}
}
