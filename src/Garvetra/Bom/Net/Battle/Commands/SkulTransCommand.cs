/*
 * Carries a transfer between two players. The SkulTrans request holds a from index and a to index
 * as signed bytes. The SkulTransResult publish form holds two full BattlePlayer records and no
 * index bytes. Which layout Size, Serialize and Deserialize use is decided by Header.Command.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class SkulTransCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.SkulTrans;
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Command.SkulTransResult;

    public SkulTransCommand()
    {
      this.FromPlayerIndex = -1;
      this.ToPlayerIndex = -1;
      this.FromPlayer = new BattlePlayer();
      this.ToPlayer = new BattlePlayer();
    }

    public sbyte FromPlayerIndex { get; private set; }
    public sbyte ToPlayerIndex { get; private set; }
    public BattlePlayer FromPlayer { get; private set; }
    public BattlePlayer ToPlayer { get; private set; }

    /// <summary>
    /// 2 for the request, FromPlayer.Size + ToPlayer.Size for the result, and 0 otherwise.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        if ((uint)Garvetra.Bom.Net.Battle.Command.SkulTrans == this.Header.Command)
        {
          size = 1 +
            1;
        }
        else if (
          (uint)Garvetra.Bom.Net.Battle.Command.SkulTransResult == this.Header.Command)
        {
          size += FromPlayer.Size;
          size += ToPlayer.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Resets the header before setting the request command and the two indices.
    /// </summary>
    public void SetPublishValues(sbyte from, sbyte to)
    {
      this.Header.Reset();
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.SkulTrans;
      this.FromPlayerIndex = from;
      this.ToPlayerIndex = to;
    }

    /// <summary>
    /// The indices and both player records are reset at entry, but the header is not reset until it
    /// is read or rejected.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;
      this.FromPlayerIndex = -1;
      this.ToPlayerIndex = -1;
      this.FromPlayer.Reset();
      this.ToPlayer.Reset();

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // Checks the remaining bytes against the header's declared DataSize before reading
          // either layout.
          if ((length - (offset + pos)) >= this.Header.DataSize)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Command.SkulTrans ==
              this.Header.Command)
            {
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.FromPlayerIndex = br.ReadSByte(); pos++;
                  this.ToPlayerIndex = br.ReadSByte(); pos++;
                }
              }
            }
            else if (
              (uint)Garvetra.Bom.Net.Battle.Command.SkulTransResult == this.Header.Command)
            {
              // The from-player record is always read before the to-player record; Serialize
              // writes them in that same order.
              pos += this.FromPlayer.Deserialize(buffer, offset + pos, length);
              pos += this.ToPlayer.Deserialize(buffer, offset + pos, length);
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
    /// For any other command only the header is written.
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
          if ((uint)Garvetra.Bom.Net.Battle.Command.SkulTrans == this.Header.Command)
          {
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.FromPlayerIndex); pos++;
                bw.Write(this.ToPlayerIndex); pos++;
              }
            }
          }
          else if ((uint)Garvetra.Bom.Net.Battle.Command.SkulTransResult == this.Header.Command)
          {
            pos += this.FromPlayer.Serialize(buffer, offset + pos);
            pos += this.ToPlayer.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
