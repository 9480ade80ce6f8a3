/*
 * Encodes and decodes a status change whose layout depends on the command. SetStatus carries fire,
 * speed and bomb levels as three signed bytes. SetStatusResult adds a player index byte first and
 * a BattlePlayer record last. SetPublishValues prepares the request form, and Deserialize fills
 * whichever form arrives.
 */
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class SetStatusCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.SetStatus;
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Command.SetStatusResult;

    /// <summary>
    /// -1 marks a level or index that has not been set or read.
    /// </summary>
    public SetStatusCommand()
    {
      this.PlayerIndex = -1;
      this.FireLevel = -1;
      this.SpeedLevel = -1;
      this.BombLevel = -1;
      this.Player = new BattlePlayer();
    }

    public sbyte PlayerIndex { get; private set; }
    public sbyte FireLevel { get; private set; }
    public sbyte SpeedLevel { get; private set; }
    public sbyte BombLevel { get; private set; }
    public BattlePlayer Player { get; private set; }

    /// <summary>
    /// 3 bytes for SetStatus, 4 + Player.Size for SetStatusResult, and 0 for any other command.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        if ((uint)Garvetra.Bom.Net.Battle.Command.SetStatus ==
          this.Header.Command)
        {
          size = 1 +
            1 +
            1;
        }
        else if (
          (uint)Garvetra.Bom.Net.Battle.Command.SetStatusResult ==
          this.Header.Command)
        {
          size = 1 +
            1 +
            1 +
            1 +
            Player.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Builds the SetStatus request form; PlayerIndex and Player are not written in that form.
    /// </summary>
    public void SetPublishValues(
      sbyte fire,
      sbyte speed,
      sbyte bomb)
    {
      this.Header.Reset();
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.SetStatus;

      this.FireLevel = fire;
      this.SpeedLevel = speed;
      this.BombLevel = bomb;
    }

    /// <summary>
    /// Every field is restored to its default first, so a rejected or partly read message never
    /// mixes with values from an earlier one.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      this.Header.Reset();
      this.PlayerIndex = -1;
      this.FireLevel = -1;
      this.SpeedLevel = -1;
      this.BombLevel = -1;
      this.Player.Reset();

      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // The available bytes are compared with the header's DataSize, which leaves the branch
          // chosen below to decide what is actually read.
          if ((length - (offset + pos)) >= this.Header.DataSize)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Command.SetStatus ==
              this.Header.Command)
            {
              // The stream window is exactly the three level bytes, so BinaryReader cannot read
              // past the request payload.
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1 + 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.FireLevel = br.ReadSByte(); pos++;
                  this.SpeedLevel = br.ReadSByte(); pos++;
                  this.BombLevel = br.ReadSByte(); pos++;
                }
              }
            }
            else if (
              (uint)Garvetra.Bom.Net.Battle.Command.SetStatusResult ==
              this.Header.Command)
            {
              // The result form is four bytes wide: the player index before the same three levels,
              // followed by the Player record outside this stream.
              using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1 + 1 + 1, false))
              {
                using (BinaryReader br = new BinaryReader(ms))
                {
                  this.PlayerIndex = br.ReadSByte(); pos++;
                  this.FireLevel = br.ReadSByte(); pos++;
                  this.SpeedLevel = br.ReadSByte(); pos++;
                  this.BombLevel = br.ReadSByte(); pos++;
                }
              }

              pos += this.Player.Deserialize(buffer, offset + pos, length);
            }
            else
            {
              // An unrecognised command resets the header.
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
    /// The written field order must match Deserialize: levels only for the request, and index,
    /// levels, then Player for the result.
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
          if ((uint)Garvetra.Bom.Net.Battle.Command.SetStatus ==
            this.Header.Command)
          {
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1 + 1, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.FireLevel); pos++;
                bw.Write(this.SpeedLevel); pos++;
                bw.Write(this.BombLevel); pos++;
              }
            }
          }
          else if ((uint)Garvetra.Bom.Net.Battle.Command.SetStatusResult ==
            this.Header.Command)
          {
            // Four bytes here; the index comes first, as in the result branch of Deserialize.
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1 + 1 + 1 + 1, true))
            {
              using (BinaryWriter bw = new BinaryWriter(ms))
              {
                bw.Write(this.PlayerIndex); pos++;
                bw.Write(this.FireLevel); pos++;
                bw.Write(this.SpeedLevel); pos++;
                bw.Write(this.BombLevel); pos++;
              }
            }

            pos += this.Player.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
