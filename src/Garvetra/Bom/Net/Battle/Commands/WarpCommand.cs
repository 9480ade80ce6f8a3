/*
 * Carries a warp between two cells. The Warp request holds From and To cell positions. The
 * WarpResult form puts a signed player index byte before the same two positions. SetPublishValues
 * fills the request coordinates. Serialize and Deserialize keep the order index (result only),
 * From, To.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class WarpCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.Warp;
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Command.WarpResult;

    public WarpCommand()
    {
      this.PlayerIndex = -1;
      this.From = new CellPosition();
      this.To = new CellPosition();
    }

    public sbyte PlayerIndex { get; private set; }
    public CellPosition From { get; private set; }
    public CellPosition To { get; private set; }

    /// <summary>
    /// Warp gives From.Size + To.Size; WarpResult adds 1 for the index byte; any other command
    /// gives 0.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        if ((uint)Garvetra.Bom.Net.Battle.Command.Warp == this.Header.Command)
        {
          size = this.From.Size +
            this.To.Size;
        }
        else if ((uint)Garvetra.Bom.Net.Battle.Command.WarpResult == this.Header.Command)
        {
          size = 1 +
            this.From.Size +
            this.To.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Writes the coordinates into the existing From and To objects. The header is not reset, so
    /// other header fields keep their current values.
    /// </summary>
    public void SetPublishValues(
      sbyte from_x,
      sbyte from_y,
      sbyte to_x,
      sbyte to_y)
    {
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.Warp;

      this.From.X = from_x;
      this.From.Y = from_y;
      this.To.X = to_x;
      this.To.Y = to_y;
    }

    /// <summary>
    /// PlayerIndex is not reset here, so after a Warp request it keeps its previous value.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // Compares the bytes left with this.Size, which already depends on the command decoded
          // from the header.
          if ((length - (offset + pos)) >= this.Size)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Command.Warp ==
              this.Header.Command)
            {
              pos += this.From.Deserialize(buffer, offset + pos, length);
              pos += this.To.Deserialize(buffer, offset + pos, length);
            }
            else if (
              (uint)Garvetra.Bom.Net.Battle.Command.WarpResult == this.Header.Command)
            {
              // The index byte is read in a one-byte window, before the two positions.
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.PlayerIndex = br.ReadSByte(); pos++;
                }
              }

              pos += this.From.Deserialize(buffer, offset + pos, length);
              pos += this.To.Deserialize(buffer, offset + pos, length);
            }
            else
            {
              this.Header.Reset();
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

    /// <summary>
    /// The request writes From then To; the result writes the index byte first. For any other
    /// command only the header is written.
    /// </summary>
    public override int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((buffer.Length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Serialize(buffer, offset + pos);
        if ((buffer.Length - (offset + pos)) >= this.Size)
        {
          if ((uint)Garvetra.Bom.Net.Battle.Command.Warp == this.Header.Command)
          {
            pos += From.Serialize(buffer, offset + pos);
            pos += To.Serialize(buffer, offset + pos);
          }
          else if ((uint)Garvetra.Bom.Net.Battle.Command.WarpResult == this.Header.Command)
          {
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 2, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.PlayerIndex); pos++;
              }
            }

            pos += From.Serialize(buffer, offset + pos);
            pos += To.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
