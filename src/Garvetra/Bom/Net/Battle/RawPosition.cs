/*
 * Stores a raw X/Y float position with the same 8-byte wire layout as Direction: two little-endian
 * single-precision floats, X before Y. Reset zeroes both values, and Reset(src) copies them.
 * MoveObject embeds one of these and calls its serializers at the running offset.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle
{
  public class RawPosition : Garvetra.Absoc.IAbsocSerializable
  {
    public RawPosition()
    {
    }

    public RawPosition(float x, float y)
    {
      this.X = x;
      this.Y = y;
    }

    public float X { get; set; }
    public float Y { get; set; }

    /// <summary>
    /// Always 8 bytes: one 4-byte float each for X and Y.
    /// </summary>
    public uint Size
    {
      get
      {
        return 4 +
          4;
      }
    }

    public void Reset()
    {
      this.X = 0;
      this.Y = 0;
    }

    public void Reset(RawPosition src)
    {
      this.X = src.X;
      this.Y = src.Y;
    }

    /// <summary>
    /// Returns 8 after reading X and Y, or 0 if fewer than 8 bytes remain before length, in which
    /// case X and Y are unchanged.
    /// </summary>
    public int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;

      if ((length - offset) >= this.Size)
      {
        using (MemoryStream ms = new MemoryStream(buffer, offset + pos, (int)this.Size, false))
        {
          using (BinaryReader br = new BinaryReader(ms))
          {
            this.X = br.ReadSingle(); // x
            pos += 4;
            this.Y = br.ReadSingle();
            pos += 4;
          }
        }
      }

      return pos;
    }

    /// <summary>
    /// Returns 8 after writing, or 0 if buffer has fewer than 8 bytes from offset.
    /// </summary>
    public int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      if ((buffer.Length - offset) >= this.Size)
      {
        using (MemoryStream ms = new MemoryStream(buffer, offset + pos, (int)this.Size, true))
        {
          using (BinaryWriter bw = new BinaryWriter(ms))
          {
            bw.Write(this.X); // x
            pos += 4;
            bw.Write(this.Y);
            pos += 4;
          }
        }
      }

      return pos;
    }
  }
}
