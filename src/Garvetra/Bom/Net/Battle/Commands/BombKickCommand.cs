/*
 * Describes a kick of a bomb in a given direction, in three forms picked by the header command: a
 * request with the bomb and direction, and OK and NG forms that put a player index byte and a
 * result byte in front. SetRequestValues builds the request; Deserialize clears every field,
 * parses the header, then reads the parts of whichever form the command names. Size tracks
 * Header.Command, so it is valid only after the command is set or parsed.
 */
using System;
using System.IO;
using Garvetra.Absoc;
using Garvetra.Bom.Net.Battle;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class BombKickCommand : SocketCommand
  {
    public const uint REQUEST = BOMB_KICK;
    public const uint RESPONSE = BOMB_KICK_OK;
    public const uint PUBLISH = BOMB_KICK_NG;

    private const int HEADER_SIZE = 44;
    private const uint BOMB_KICK = 0x22100044u;
    private const uint BOMB_KICK_OK = 0x22200044u;
    private const uint BOMB_KICK_NG = 0x22800044u;

    /// <summary>
    /// These defaults are restored at the start of each Deserialize, so a failed parse reports no
    /// player and a failed result.
    /// </summary>
    public BombKickCommand() : base() {
      PlayerIndex = -1;
      Result = ResultCode.FAILED;
      Bomb = new Bomb();
      Direction = new Direction();
    }

    public sbyte PlayerIndex { get; set; }
    public ResultCode Result { get; private set; }
    public Bomb Bomb { get; private set; }
    public Direction Direction { get; private set; }

    /// <summary>
    /// Payload length, header excluded: Bomb.Size + Direction.Size for the request, two more bytes
    /// for each reply form, 0 for any other command.
    /// </summary>
    public override uint Size {
      get {
        uint size = 0;
        if (this.Header.Command == BOMB_KICK)
          size = this.Bomb.Size + this.Direction.Size;
        else if (this.Header.Command == BOMB_KICK_OK)
          size = 2 + this.Bomb.Size + this.Direction.Size;
        else if (this.Header.Command == BOMB_KICK_NG)
          size = 2 + this.Bomb.Size + this.Direction.Size;
        return size;
      }
    }

    /// <summary>
    /// Resets the header and sets the request command, then copies the bomb into this command's own
    /// Bomb and updates its own Direction from the given one.
    /// </summary>
    public void SetRequestValues(Bomb bomb, Direction direction) {
      Header.Reset();
      Header.Command = BOMB_KICK;
      this.Bomb.Reset(bomb);
      this.Direction.Reset(direction);
    }

    /// <summary>
    /// The returned count includes the 44 header bytes and is returned only when Header.Command is
    /// positive after parsing; the short-payload and unknown-command paths reset the header.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length) {
      Header.Reset();
      this.PlayerIndex = -1;
      this.Result = ResultCode.FAILED;
      this.Bomb.Reset();
      this.Direction.Reset();
      int temp_size = 0;
      if ((length - offset - temp_size) >= HEADER_SIZE) {
        temp_size += this.Header.Deserialize(buffer, offset + temp_size, length);
        if (temp_size > 0) {
          // Checked after the header is read, because Size depends on the command it carries.
          if ((length - offset - temp_size) >= this.Size) {
            if (this.Header.Command == BOMB_KICK) {
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += this.Direction.Deserialize(buffer, offset + temp_size, length);
            } else if (this.Header.Command == BOMB_KICK_OK) {
              // Reply prefix: player index, then a result byte converted to ResultCode without
              // range checking.
              using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  this.PlayerIndex = reader.ReadSByte();
                  temp_size++;
                  this.Result = (ResultCode)(Enum.ToObject(typeof(ResultCode), reader.ReadByte()));
                  temp_size++;
                }
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += this.Direction.Deserialize(buffer, offset + temp_size, length);
            } else if (this.Header.Command == BOMB_KICK_NG) {
              using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  this.PlayerIndex = reader.ReadSByte();
                  temp_size++;
                  this.Result = (ResultCode)(Enum.ToObject(typeof(ResultCode), reader.ReadByte()));
                  temp_size++;
                }
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += this.Direction.Deserialize(buffer, offset + temp_size, length);
            } else {
              Header.Reset();
            }
          } else {
            Header.Reset();
          }
        }
      }
      return (Header.Command > 0) ? temp_size : 0;
    }

    /// <summary>
    /// Header.Serialize is called whenever 44 bytes fit; the payload follows only if Size bytes
    /// also fit after it.
    /// </summary>
    public override int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset - temp_size >= HEADER_SIZE) {
        temp_size += Header.Serialize(buffer, offset + temp_size);
        if (buffer.Length - offset - temp_size >= Size) {
          if (Header.Command == BOMB_KICK) {
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += this.Direction.Serialize(buffer, offset + temp_size);
          } else if (Header.Command == BOMB_KICK_OK) {
            // The prefix order matches Deserialize: player index first, then the result as one
            // byte.
            using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(this.PlayerIndex);
                temp_size++;
                writer.Write((Byte)this.Result);
                temp_size++;
              }
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += this.Direction.Serialize(buffer, offset + temp_size);
          }if (Header.Command == BOMB_KICK_NG) {
            using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(this.PlayerIndex);
                temp_size++;
                writer.Write((Byte)this.Result);
                temp_size++;
              }
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += this.Direction.Serialize(buffer, offset + temp_size);
          }
        }
      }
      return temp_size;
    }
  }
}
