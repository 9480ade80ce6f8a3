/*
 * A grid cell coordinate of two signed bytes, with value equality and a fixed 2-byte wire form, X
 * then Y, used inside larger messages.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle
{
  public class CellPosition : IAbsocSerializable
  {
    public CellPosition() {
      X = 0;
      Y = 0;
    }

    public CellPosition(sbyte x, sbyte y) {
      X = x;
      Y = y;
    }

    public sbyte X { get; set; }
    public sbyte Y { get; set; }

    public uint Size {
      get {
        return 2U;
      }
    }

    public void Reset() {
      X = 0;
      Y = 0;
    }

    public void Reset(CellPosition src) {
      X = src.X;
      Y = src.Y;
    }

    /// <summary>
    /// Reads X then Y when at least 2 bytes lie between offset and length (an end index) and
    /// returns 2; otherwise returns 0 and leaves the coordinates as they were.
    /// </summary>
    public int Deserialize(byte[] buffer, int offset, int length) {
      int temp_size = 0;
      if ((length - offset) >= Size) {
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, (int)Size, false, true))
          using (BinaryReader reader = new BinaryReader(stream)) {
            X = reader.ReadSByte();
            temp_size += 1;
            Y = reader.ReadSByte();
            temp_size += 1;
          }
      }
      return temp_size;
    }

    public int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset >= Size) {
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, (int)Size, true, true))
          using (BinaryWriter writer = new BinaryWriter(stream)) {
            writer.Write(X);
            temp_size ++;
            writer.Write(Y);
            temp_size ++;
          }
      }
      return temp_size;
    }

    /// <summary>
    /// Equal only to another CellPosition with the same X and Y; null or any other type gives
    /// false.
    /// </summary>
    public override bool Equals(object obj) {
      CellPosition pos = obj as CellPosition;
      if (pos != null) {
        return (pos.X == this.X && pos.Y == this.Y);
      }
      return false;
    }

    /// <summary>
    /// Places X's hash in the upper 32 bits and Y's in the lower, then hashes the 64-bit value, so
    /// positions equal under Equals also hash alike.
    /// </summary>
    public override int GetHashCode() {
      ulong data = (ulong)X.GetHashCode();
      data <<= 32;
      data |= (ulong)Y.GetHashCode();
      return data.GetHashCode();
    }
  }
}
