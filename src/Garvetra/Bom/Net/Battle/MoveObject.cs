/*
 * Serializes a moving object as a 5-byte fixed part (unit type byte, then update key and ID as
 * little-endian UInt16) followed by a RawPosition and a CellPosition. The nested position objects
 * are created once in the constructor and reused: Reset and Reset(src) change their values in
 * place instead of replacing them. Both serializers check the full Size up front and then delegate
 * the position parts.
 */
using System;
using System.IO;

namespace Garvetra.Bom.Net.Battle
{
  public class MoveObject : Garvetra.Absoc.IAbsocSerializable
  {
    public MoveObject()
    {
      this.UnitType = 0;
      this.UpdateKey = 0;
      this.ID = 0;
      this.CellPosition = new CellPosition();
      this.RawPosition = new RawPosition();
    }

    public byte UnitType { get; set; }
    public UInt16 UpdateKey { get; set; }
    public UInt16 ID { get; set; }
    public RawPosition RawPosition { get; private set; }
    public CellPosition CellPosition { get; private set; }

    /// <summary>
    /// 1 + 2 + 2 = 5 fixed bytes, plus 8 for RawPosition, plus CellPosition.Size.
    /// </summary>
    public uint Size
    {
      get
      {
        return 1 +
          2 +
          2 +
          this.RawPosition.Size +
          this.CellPosition.Size;
      }
    }

    public void Reset()
    {
      this.UnitType = 0;
      this.UpdateKey = 0;
      this.ID = 0;
      this.RawPosition.Reset();
      this.CellPosition.Reset();
    }

    /// <summary>
    /// Copies values into this object's own nested positions, so the two MoveObjects do not share
    /// position instances afterwards.
    /// </summary>
    public void Reset(MoveObject src)
    {
      this.UnitType = src.UnitType;
      this.UpdateKey = src.UpdateKey;
      this.ID = src.ID;
      this.RawPosition.Reset(src.RawPosition);
      this.CellPosition.Reset(src.CellPosition);
    }

    /// <summary>
    /// The whole record must fit between offset and length; otherwise nothing is read and 0 is
    /// returned.
    /// </summary>
    public int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;

      if ((length - offset) >= this.Size)
      {
        // The window covers just the five fixed bytes; the positions are read by their own
        // Deserialize afterwards.
        using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 2 + 2, false))
        {
          using (BinaryReader br = new BinaryReader(ms))
          {
            this.UnitType = br.ReadByte(); // unit_type
            pos += 1;
            this.UpdateKey = br.ReadUInt16(); // update_key 
            pos += 2;
            this.ID = br.ReadUInt16(); // id
            pos += 2;
          }
        }
        
        pos += this.RawPosition.Deserialize(buffer, offset + pos, length);
        pos += this.CellPosition.Deserialize(buffer, offset + pos, length);
      }

      return pos;
    }

    /// <summary>
    /// Write order must match Deserialize: fixed fields, then RawPosition, then CellPosition.
    /// </summary>
    public int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      if ((buffer.Length - offset) >= this.Size)
      {
        using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 2 + 2, true))
        {
          using (BinaryWriter bw = new BinaryWriter(ms))
          {
            bw.Write(this.UnitType); // unit_type
            pos += 1;
            bw.Write(this.UpdateKey); // update_key 
            pos += 2;
            bw.Write(this.ID); // id
            pos += 2;
          }
        }

        pos += this.RawPosition.Serialize(buffer, offset + pos);
        pos += this.CellPosition.Serialize(buffer, offset + pos);
      }

      return pos;
    }
  }
}
