/*
 * A continuous character position as two floats, written as 8 bytes, X then Y, each a 4-byte
 * little-endian single. Unlike CellPosition it defines no value equality.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle
{
  public class CharacterPosition : IAbsocSerializable
  {
    /// <summary>
    /// Leaves X and Y at their default of 0.
    /// </summary>
    public CharacterPosition() {
    }

    public CharacterPosition(float x, float y) {
      X = x;
      Y = y;
    }

    public float X { get; set; }
    public float Y { get; set; }

    public uint Size {
      get {
        return 8U;
      }
    }

    public void Reset() {
      X = 0.0f;
      Y = 0.0f;
    }

    public void Reset(CharacterPosition src) {
      X = src.X;
      Y = src.Y;
    }

    /// <summary>
    /// Reads only when 8 bytes remain before length, which acts as an end index; otherwise returns
    /// 0 and keeps the old values.
    /// </summary>
    public int Deserialize(byte[] buffer, int offset, int length) {
      int temp_size = 0;
      if ((length - offset) >= Size) {
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, (int)Size, false, true))
          using (BinaryReader reader = new BinaryReader(stream)) {
            X = reader.ReadSingle();
            temp_size += 4;
            Y = reader.ReadSingle();
            temp_size += 4;
          }
      }
      return temp_size;
    }

    /// <summary>
    /// Returns 8 on success, or 0 without writing when fewer than 8 bytes are left in buffer.
    /// </summary>
    public int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset >= Size) {
        using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, (int)Size, true, true))
          using (BinaryWriter writer = new BinaryWriter(stream)) {
            writer.Write(X);
            temp_size +=4;
            writer.Write(Y);
            temp_size +=4;
          }
      }
      return temp_size;
    }
  }
}
