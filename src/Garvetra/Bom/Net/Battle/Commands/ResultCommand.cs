/*
 * Handles the battle result message: a header followed by a one-byte count and that many
 * BattleResult records. SetRequestValues prepares an outgoing request with an empty list, which
 * still serializes its zero count byte. Deserialize rebuilds Results from the buffer and stops at
 * the first record that reads nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class ResultCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.Result;
    public const uint RESPONSE = 0x22200014u;
    public const uint PUBLISH = 0x22800014u;

    public ResultCommand()
    {
      this.Results = new List<BattleResult>();
    }

    public List<BattleResult> Results { get; private set; }

    /// <summary>
    /// One count byte plus each result's size, so an empty list gives 1.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        size++;
        foreach (BattleResult each in this.Results)
        {
          size += each.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Only the command is set; other header fields keep their current values.
    /// </summary>
    public void SetRequestValues()
    {
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.Result;

      this.Results.Clear();
    }

    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;

      this.Results.Clear();

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // Results was cleared above, so Size is 1 here, and this check only ensures the count
          // byte is present. It does not check that the records themselves fit.
          if ((length - (offset + pos)) >= this.Size)
          {
            byte count = 0;
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, false))
            {
              using (BinaryReader br = new BinaryReader(ms))
              {
                count = br.ReadByte();
                pos++;
              }
            }

            this.Results.Clear();
            for (byte i = 0; i < count; ++i)
            {
              BattleResult each = new BattleResult();

              int read = each.Deserialize(buffer, offset + pos, length);
              // A record that reads zero or fewer bytes resets the header and stops the loop.
              // Results keeps the records read so far, but the method then returns 0 if the
              // header's command is 0.
              if (read <= 0)
              {
                this.Header.Reset();
                break;
              }
              pos += read;

              this.Results.Add(each);
            }
          }
          else
          {
            this.Header.Reset();
          }
        }
      }

      return this.Header.Command == 0 ? 0 : pos;
    }

    public override int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((buffer.Length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Serialize(buffer, offset + pos);
        if ((buffer.Length - (offset + pos)) >= this.Size)
        {
          using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, true))
          {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
              // The count is cast to byte, so only lists of up to 255 entries round-trip.
              bw.Write((byte)this.Results.Count);
              pos++;
            }
          }

          foreach (BattleResult each in this.Results)
          {
            pos += each.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
