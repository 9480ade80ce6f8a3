/*
 * Holds one bomb's battle state and converts it to and from a fixed-order little-endian byte
 * layout. Serialize and Deserialize walk the same sequence: a 5-byte block of ID, RemoveType,
 * PlayerIndex and Type, then Position, then a 12-byte block of fire, timing and state fields, then
 * the throw, bound and kick sub-objects. Each sub-object advances the shared offset by the bytes
 * it reports. Size adds up that same sequence and gates both directions, so all three must change
 * together. Reset(Bomb) and Clone copy values into this instance's own nested objects.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle
{
  public class Bomb : ICloneable, IAbsocSerializable
  {
    /// <summary>
    /// The nested objects are created once here; their setters are private, so later copies go
    /// through their Reset methods rather than replacing the references.
    /// </summary>
    public Bomb() {
      Position = new CellPosition();
      State = BombState.NONE;
      ThrowFrom = new CellPosition();
      ThrowTo = new CellPosition();
      BoundFrom = new CellPosition();
      BoundTo = new CellPosition();
      KickDirection = new Direction();
    }

    public ushort ID { get; private set; }
    public byte RemoveType { get; set; }
    public sbyte PlayerIndex { get; set; }
    public sbyte Type { get; set; }
    public CellPosition Position { get; private set; }
    public byte FireLevel { get; private set; }
    public int SetTime { get; set; }
    public BombState State { get; private set; }
    public sbyte StateChangePlayer { get; private set; }
    public int StateChangeTime { get; private set; }
    public byte StateID { get; private set; }
    public CellPosition ThrowFrom { get; private set; }
    public CellPosition ThrowTo { get; private set; }
    public CellPosition BoundFrom { get; private set; }
    public CellPosition BoundTo { get; private set; }
    public Direction KickDirection { get; private set; }

    /// <summary>
    /// Uses the ID as the key, so two bombs with the same ID collide in any dictionary keyed this
    /// way.
    /// </summary>
    public ushort DictionaryKey { get { return ID; } }

    /// <summary>
    /// Must match the byte order in Serialize and Deserialize: 5 for the first block, and
    /// 1+4+1+1+4+1 = 12 for the second. With 2-byte cell positions this is 5 + 2 + 12 + 4×2 = 27
    /// bytes plus KickDirection.Size.
    /// </summary>
    public uint Size {
      get {
        return 5U + Position.Size + 1U + 4U + 1U + 1U + 4U + 1U + ThrowFrom.Size + ThrowTo.Size + BoundFrom.Size + BoundTo.Size + KickDirection.Size;
      }
    }

    public void Reset() {
      ID = 0;
      RemoveType = 0;
      PlayerIndex = 0;
      Type = 0;
      Position.Reset();
      FireLevel = 0;
      SetTime = 0;
      State = BombState.NONE;
      StateChangePlayer = 0;
      StateChangeTime = 0;
      StateID = 0;
      ThrowFrom.Reset();
      ThrowTo.Reset();
      BoundFrom.Reset();
      BoundTo.Reset();
      KickDirection.Reset();
    }
  
    /// <summary>
    /// Copies every field; nested objects are updated through their own Reset, so this bomb keeps
    /// its own CellPosition instances instead of taking the source's.
    /// </summary>
    public void Reset(Bomb src) {
      ID = src.ID;
      RemoveType = src.RemoveType;
      PlayerIndex = src.PlayerIndex;
      Type = src.Type;
      Position.Reset(src.Position);
      FireLevel = src.FireLevel;
      SetTime = src.SetTime;
      State = src.State;
      StateChangePlayer = src.StateChangePlayer;
      StateChangeTime = src.StateChangeTime;
      StateID = src.StateID;
      ThrowFrom.Reset(src.ThrowFrom);
      ThrowTo.Reset(src.ThrowTo);
      BoundFrom.Reset(src.BoundFrom);
      BoundTo.Reset(src.BoundTo);
      KickDirection.Reset(src.KickDirection);
    }

    /// <summary>
    /// length is treated as the end index of valid data, not a count: the check uses length -
    /// offset, and every nested call receives the same length with an advanced offset. When fewer
    /// than Size bytes remain, nothing is read, 0 is returned and all fields stay unchanged.
    /// </summary>
    public int Deserialize(Byte[] buffer, int offset, int length) {
      int temp_size = 0;
      if ((length - offset) >= Size) {
        // A 5-byte window over the buffer; BinaryReader reads the ushort ID little-endian.
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 5, false, true))
          using (BinaryReader reader = new BinaryReader(stream)) {
            ID = reader.ReadUInt16();
            temp_size += 2;
            RemoveType = reader.ReadByte();
            temp_size += 1;
            PlayerIndex = reader.ReadSByte();
            temp_size += 1;
            Type = reader.ReadSByte();
            temp_size += 1;
          }
        // Position advances the running offset by whatever it consumed, so the second block starts
        // right after it.
        temp_size += Position.Deserialize(buffer, offset + temp_size, length);
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 12, false, true))
          using (BinaryReader reader = new BinaryReader(stream)) {
            FireLevel = reader.ReadByte();
            temp_size += 1;
            SetTime = reader.ReadInt32();
            temp_size += 4;
            // Enum.ToObject accepts any byte, including values with no named BombState member.
            State = (BombState)(Enum.ToObject(typeof(BombState), reader.ReadByte()));
            temp_size += 1;
            StateChangePlayer = reader.ReadSByte();
            temp_size += 1;
            StateChangeTime = reader.ReadInt32();
            temp_size += 4;
            StateID = reader.ReadByte();
            temp_size += 1;
          }
        // The four cell positions and the direction follow in this fixed order, matching
        // Serialize.
        temp_size += ThrowFrom.Deserialize(buffer, offset + temp_size, length);
        temp_size += ThrowTo.Deserialize(buffer, offset + temp_size, length);
        temp_size += BoundFrom.Deserialize(buffer, offset + temp_size, length);
        temp_size += BoundTo.Deserialize(buffer, offset + temp_size, length);
        temp_size += KickDirection.Deserialize(buffer, offset + temp_size, length);
      }
      return temp_size;
    }

    /// <summary>
    /// Writes nothing and returns 0 unless the whole Size fits between offset and the end of
    /// buffer; otherwise returns the bytes written by both blocks and every nested Serialize.
    /// </summary>
    public int Serialize(Byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset >= Size) {
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 5, true, true))
          using (BinaryWriter writer = new BinaryWriter(stream)) {
            writer.Write(ID);
            temp_size += 2;
            writer.Write(RemoveType);
            temp_size += 1;
            writer.Write(PlayerIndex);
            temp_size += 1;
            writer.Write(Type);
            temp_size += 1;
          }
        temp_size += Position.Serialize(buffer, offset + temp_size);
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 12, true, true))
          using (BinaryWriter writer = new BinaryWriter(stream)) {
            writer.Write(FireLevel);
            temp_size += 1;
            writer.Write(SetTime);
            temp_size += 4;
            // The state goes out as a single byte, mirroring the byte read in Deserialize.
            writer.Write((byte)State);
            temp_size += 1;
            writer.Write(StateChangePlayer);
            temp_size += 1;
            writer.Write(StateChangeTime);
            temp_size += 4;
            writer.Write(StateID);
            temp_size += 1;
          }
        temp_size += ThrowFrom.Serialize(buffer, offset + temp_size);
        temp_size += ThrowTo.Serialize(buffer, offset + temp_size);
        temp_size += BoundFrom.Serialize(buffer, offset + temp_size);
        temp_size += BoundTo.Serialize(buffer, offset + temp_size);
        temp_size += KickDirection.Serialize(buffer, offset + temp_size);
      }
      return temp_size;
    }

		/// <summary>
		/// Builds a fresh Bomb and copies this one into it via Reset(Bomb), so the clone gets its
		/// own nested cell positions.
		/// </summary>
		public object Clone() {
			Bomb new_obj = new Bomb();
			new_obj.Reset(this);
			return new_obj;
		}
	}
}
