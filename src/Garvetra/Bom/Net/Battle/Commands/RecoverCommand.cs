/*
 * Decodes and encodes a recover notice, which has only a publish code and no request code. Its
 * payload is a signed player index byte, then a CharacterPosition, then a BattlePlayer, in that
 * fixed order. Deserialize clears every field before it reads, so a rejected message leaves
 * defaults behind rather than earlier data.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class RecoverCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Result.Recover;

    public RecoverCommand()
    {
      this.PlayerIndex = -1;
      this.Position = new CharacterPosition();
      this.Player = new BattlePlayer();
    }

    public sbyte PlayerIndex { get; private set; }

    public CharacterPosition Position { get; private set; }

    public BattlePlayer Player { get; private set; }

    /// <summary>
    /// Non-zero only when the header command is the Recover result code: 1 index byte plus the
    /// position and player sizes.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        if ((uint)Garvetra.Bom.Net.Battle.Result.Recover == this.Header.Command)
        {
          size = 1 +
            Position.Size +
            Player.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Resetting up front means that on any early exit PlayerIndex is -1 and the nested objects
    /// hold their reset values.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      this.Header.Reset();
      this.PlayerIndex = -1;
      this.Position.Reset();
      this.Player.Reset();

      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // The available bytes are checked against the length the header declares (DataSize), not
          // against this.Size.
          if ((length - (offset + pos)) >= this.Header.DataSize)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Result.Recover ==
              this.Header.Command)
            {
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.PlayerIndex = br.ReadSByte(); pos++;
                }
              }

              pos += this.Position.Deserialize(buffer, offset + pos, length);

              pos += this.Player.Deserialize(buffer, offset + pos, length);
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
    /// Writes the header, then the payload only if the remaining space holds this.Size bytes and
    /// the command is the Recover result code.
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
          if ((uint)Garvetra.Bom.Net.Battle.Result.Recover ==
            this.Header.Command)
          {
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.PlayerIndex); pos++;
              }
            }

            pos += this.Position.Serialize(buffer, offset + pos);

            pos += this.Player.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
