/*
 * Encodes a stun event. The Stun request carries two signed bytes, the stunned player's index and
 * the thrower's index. The StunResult form carries only a BattlePlayer record. SetPublishValues
 * builds the request, and Deserialize decodes either form by checking the header command.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class StunCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.Stun;
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Command.StunResult;

    public StunCommand()
    {
      this.PlayerIndex = -1;
      this.ThrowerIndex = -1;
      this.Player = new BattlePlayer();
    }

    public sbyte PlayerIndex { get; private set; }
    public sbyte ThrowerIndex { get; private set; }
    public BattlePlayer Player { get; private set; }

    /// <summary>
    /// 2 for Stun, Player.Size for StunResult, and 0 for any other command.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        if ((uint)Garvetra.Bom.Net.Battle.Command.Stun == this.Header.Command)
        {
          size = 1 +
            1;
        }
        else if (
          (uint)Garvetra.Bom.Net.Battle.Command.StunResult == this.Header.Command)
        {
          size = this.Player.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Clears the header before setting the Stun command, then stores both indices for Serialize.
    /// </summary>
    public void SetPublishValues(sbyte player_index, sbyte thrower_index)
    {
      this.Header.Reset();
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.Stun;

      this.PlayerIndex = player_index;
      this.ThrowerIndex = thrower_index;
    }

    /// <summary>
    /// Indices go back to -1 and Player is reset before reading, so fields from the other form
    /// never carry over.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;
      this.PlayerIndex = -1;
      this.ThrowerIndex = -1;
      this.Player.Reset();

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          if ((length - (offset + pos)) >= this.Header.DataSize)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Command.Stun ==
              this.Header.Command)
            {
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.PlayerIndex = br.ReadSByte(); pos++;
                  this.ThrowerIndex = br.ReadSByte(); pos++;
                }
              }
            }
            else if (
              (uint)Garvetra.Bom.Net.Battle.Command.StunResult == this.Header.Command)
            {
              // In the result form PlayerIndex and ThrowerIndex stay -1, because only Player is
              // present on the wire.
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
    /// Writes the two index bytes for Stun or the Player record for StunResult after the header.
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
          if ((uint)Garvetra.Bom.Net.Battle.Command.Stun == this.Header.Command)
          {
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.PlayerIndex); pos++;
                bw.Write(this.ThrowerIndex); pos++;
              }
            }
          }
          else if ((uint)Garvetra.Bom.Net.Battle.Command.StunResult == this.Header.Command)
          {
            pos += Player.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
