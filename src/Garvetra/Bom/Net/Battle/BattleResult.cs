/*
 * Holds one player's result at the end of a battle and converts it to and from a fixed 95-byte
 * record. Serialize and Deserialize walk the fields in the same order, with the name stored as a
 * 32-byte zero-padded UTF-8 field. Each returns the bytes it handled, or 0 when the buffer has too
 * few bytes from offset. Fields with private setters change only through the Reset overloads and
 * Deserialize; the others can also be set by callers.
 */
namespace Garvetra.Bom.Net.Battle {
	using System;
	using System.IO;
	using System.Text;
	using Garvetra.Absoc;

	public class BattleResult: IAbsocSerializable {
		public BattleResult() {
			this.PlayerIndex = -1;
			this.PlayerID = 0;
			this.Name = string.Empty;
			this.ResultType = BattleResultType.EMPTY;
			this.Rank = 0;
			this.PlayerRank = 0;
			this.PlayerRankType = 0;
			this.PlayerRankVar = 0;
			this.AvatarID = 0;
			this.AvatarAssetID = 0;
			this.PlayTime = 0;
			this.Coin = 0;
			this.Kills = 0;
			this.BPTotal = 0;
			this.BPSlotBonus = 0;
			this.BPRankBonus = 0;
			this.BPTimeBonus = 0;
			this.BPKillBonus = 0;
			this.BPRuleBonus = 0;
			this.BPAvatarBonus = 0;
			this.BPBetBonus = 0;
			this.Wins = 0;
			this.Losses = 0;
		}
		public sbyte PlayerIndex {
			get;
			private set;
		}
		public long PlayerID {
			get;
			private set;
		}
		public string Name {
			get;
			private set;
		}
		public BattleResultType ResultType {
			get;
			private set;
		}
		public byte Rank {
			get;
			private set;
		}
		public ushort PlayerRank {
			get;
			set;
		}
		public byte PlayerRankType {
			get;
			set;
		}
		public ushort PlayerRankVar {
			get;
			set;
		}
		public byte AvatarID {
			get;
			private set;
		}
		public byte AvatarAssetID {
			get;
			set;
		}
		public int PlayTime {
			get;
			set;
		}
		public ushort Coin {
			get;
			private set;
		}
		public sbyte Kills {
			get;
			set;
		}
		// BP
		public uint BPTotal {
			get;
			private set;
		}
		public uint BPSlotBonus {
			get;
			private set;
		}
		public uint BPRankBonus {
			get;
			private set;
		}
		public uint BPTimeBonus {
			get;
			private set;
		}
		public uint BPKillBonus {
			get;
			private set;
		}
		public uint BPRuleBonus {
			get;
			private set;
		}
		public uint BPAvatarBonus {
			get;
			private set;
		}
		public uint BPBetBonus {
			get;
			private set;
		}

		public ushort Wins {
			get;
			set;
		}
		public ushort Losses {
			get;
			private set;
		}
		public ushort FriendWins {
			get;
			set;
		}

		/// <summary>
		/// Fixed sum of the field widths: 1 + 8 + 32 + 1 + 1 + 2 + 1 + 2 + 1 + 1 + 4 + 2 + 1 + 8×4
		/// + 2 + 2 + 2 = 95; adding, removing or resizing a field means changing this value,
		/// Deserialize and Serialize together.
		/// </summary>
		public uint Size {
			get {
				return 95;
			}
		}

		public void Reset() {
			this.PlayerIndex = -1;
			this.PlayerID = 0;
			this.Name = string.Empty;
			this.ResultType = BattleResultType.EMPTY;
			this.Rank = 0;
			this.PlayerRank = 0;
			this.PlayerRankType = 0;
			this.PlayerRankVar = 0;
			this.AvatarID = 0;
			this.AvatarAssetID = 0;
			this.PlayTime = 0;
			this.Coin = 0;
			this.Kills = 0;
			this.BPTotal = 0;
			this.BPSlotBonus = 0;
			this.BPRankBonus = 0;
			this.BPTimeBonus = 0;
			this.BPKillBonus = 0;
			this.BPRuleBonus = 0;
			this.BPAvatarBonus = 0;
			this.BPBetBonus = 0;
			this.Wins = 0;
			this.Losses = 0;
			this.FriendWins = 0;

		}
		/// <summary>
		/// Copies every field from src, including FriendWins; Name can be shared because strings
		/// are immutable.
		/// </summary>
		public void Reset(BattleResult src) {
			this.PlayerIndex = src.PlayerIndex;
			this.PlayerID = src.PlayerID;
			this.Name = src.Name;
			this.ResultType = src.ResultType;
			this.Rank = src.Rank;
			this.PlayerRank = src.PlayerRank;
			this.PlayerRankType = src.PlayerRankType;
			this.PlayerRankVar = src.PlayerRankVar;
			this.AvatarID = src.AvatarID;
			this.AvatarAssetID = src.AvatarAssetID;
			this.PlayTime = src.PlayTime;
			this.Coin = src.Coin;
			this.Kills = src.Kills;
			this.BPTotal = src.BPTotal;
			this.BPSlotBonus = src.BPSlotBonus;
			this.BPRankBonus = src.BPRankBonus;
			this.BPTimeBonus = src.BPTimeBonus;
			this.BPKillBonus = src.BPKillBonus;
			this.BPRuleBonus = src.BPRuleBonus;
			this.BPAvatarBonus = src.BPAvatarBonus;
			this.BPBetBonus = src.BPBetBonus;
			this.Wins = src.Wins;
			this.Losses = src.Losses;
			this.FriendWins = src.FriendWins;
		}

		/// <summary>
		/// Unlike the other types here, no Reset happens first, so a buffer that is too short
		/// returns 0 and keeps the previous values.
		/// </summary>
		public int Deserialize(byte[] buffer, int offset, int length) {
			int size = 0;
			if (length - offset >= this.Size) {
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, (int)this.Size, false)) {
					using (BinaryReader reader = new BinaryReader(stream)) {
						this.PlayerIndex = reader.ReadSByte();				size += 1;
						this.PlayerID = reader.ReadInt64();					size += 8;
						// Reads all 32 name bytes and strips zero padding from both ends; a name
						// of 3 ASCII characters comes back from 3 bytes followed by 29 zeros.
						this.Name = Encoding.UTF8.GetString(reader.ReadBytes(32)).Trim('\0');
																			size += 32;
						// Any byte value is accepted as a BattleResultType, named member or not.
						this.ResultType = (BattleResultType)Enum.ToObject(typeof(BattleResultType), reader.ReadByte());
																			size += 1;
						this.Rank = reader.ReadByte();						size += 1;
						this.PlayerRank = reader.ReadUInt16();				size += 2;
						this.PlayerRankType = reader.ReadByte();			size += 1;
						this.PlayerRankVar = reader.ReadUInt16();			size += 2;
						this.AvatarID = reader.ReadByte();					size += 1;
						this.AvatarAssetID = reader.ReadByte();				size += 1;
						this.PlayTime = reader.ReadInt32();					size += 4;
						this.Coin = reader.ReadUInt16();					size += 2;
						this.Kills = reader.ReadSByte();					size += 1;
						this.BPTotal = reader.ReadUInt32();					size += 4;
						this.BPSlotBonus = reader.ReadUInt32();				size += 4;
						this.BPRankBonus = reader.ReadUInt32();				size += 4;
						this.BPTimeBonus = reader.ReadUInt32();				size += 4;
						this.BPKillBonus = reader.ReadUInt32();				size += 4;
						this.BPRuleBonus = reader.ReadUInt32();				size += 4;
						this.BPAvatarBonus = reader.ReadUInt32();			size += 4;
						this.BPBetBonus = reader.ReadUInt32();				size += 4;
						this.Wins = reader.ReadUInt16();					size += 2;
						this.Losses = reader.ReadUInt16();					size += 2;
						this.FriendWins = reader.ReadUInt16();				size += 2;
					}
				}
			}
			return size;
		}
		/// <summary>
		/// Writes inside a writable window of exactly 95 bytes, so a write past that window would
		/// throw rather than overrun into the next record.
		/// </summary>
		public int Serialize(byte[] buffer, int offset) {
			int size = 0;
			if (buffer.Length - offset >= this.Size) {
				using (MemoryStream stream = new MemoryStream(buffer, offset + size, (int)this.Size, true)) {
					using (BinaryWriter writer = new BinaryWriter(stream)) {
						writer.Write(this.PlayerIndex);				size += 1;
						writer.Write(this.PlayerID);				size += 8;
						// The fresh array starts zeroed, so bytes the name does not fill stay 0,
						// which is what Deserialize trims.
						byte[] nameBuffer = new byte[32];
						// GetBytes throws if the encoded name needs more than 32 bytes; ten ASCII
						// characters take 10 bytes, but eleven characters of 3 bytes each need 33.
						System.Text.Encoding.UTF8.GetBytes(this.Name, 0, this.Name.Length,
								nameBuffer, 0);
						writer.Write(nameBuffer);					size += 32;
						writer.Write((byte)this.ResultType);		size += 1;
						writer.Write(this.Rank);					size += 1;
						writer.Write(this.PlayerRank);				size += 2;
						writer.Write(this.PlayerRankType);			size += 1;
						writer.Write(this.PlayerRankVar);			size += 2;
						writer.Write(this.AvatarID);				size += 1;
						writer.Write(this.AvatarAssetID);			size += 1;
						writer.Write(this.PlayTime);				size += 4;
						writer.Write(this.Coin);					size += 2;
						writer.Write(this.Kills);					size += 1;
						writer.Write(this.BPTotal);					size += 4;
						writer.Write(this.BPSlotBonus);				size += 4;
						writer.Write(this.BPRankBonus);				size += 4;
						writer.Write(this.BPTimeBonus);				size += 4;
						writer.Write(this.BPKillBonus);				size += 4;
						writer.Write(this.BPRuleBonus);				size += 4;
						writer.Write(this.BPAvatarBonus);			size += 4;
						writer.Write(this.BPBetBonus);				size += 4;
						writer.Write(this.Wins);					size += 2;
						writer.Write(this.Losses);					size += 2;
						writer.Write(this.FriendWins);				size += 2;
					}
				}
			}
			return size;
		}
	}
}
