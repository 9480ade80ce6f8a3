/*
 * Describes a bound of a bomb with its landing and next cell, in three forms picked by the header
 * command: a request with the bomb and two positions, and OK and NG forms that prefix those with a
 * player index byte and a result byte. SetRequestValues prepares the request; Deserialize clears
 * every field and then fills the ones the received command carries. Size depends on
 * Header.Command, so it is only meaningful once the command is set or parsed.
 */
using System;
using System.IO;
using Garvetra.Absoc;
using Garvetra.Bom.Net.Battle;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class BombBoundCommand : SocketCommand
  {
    public const uint REQUEST = BOMB_BOUND;
    public const uint RESPONSE = BOMB_BOUND_OK;
    public const uint PUBLISH = BOMB_BOUND_NG;

    private const int HEADER_SIZE = 44;
    private const uint BOMB_BOUND = 0x22100043u;
    private const uint BOMB_BOUND_OK = 0x22200043u;
    private const uint BOMB_BOUND_NG = 0x22800043u;

    /// <summary>
    /// PlayerIndex -1 and Result FAILED are the defaults that Deserialize restores before each
    /// parse, so a rejected message reads as no player and a failed result.
    /// </summary>
    public BombBoundCommand() : base() {
      PlayerIndex = -1;
      Result = ResultCode.FAILED;
      Bomb = new Bomb();
      LandPosition = new CellPosition();
      NextPosition = new CellPosition();
    }

    public sbyte PlayerIndex { get; set; }
    public ResultCode Result { get; private set; }
    public Bomb Bomb { get; private set; }
    public CellPosition LandPosition { get; private set; }
    public CellPosition NextPosition { get; private set; }

    /// <summary>
    /// Payload length without the header. With 2-byte cell positions the request is Bomb.Size + 4
    /// and both reply forms are Bomb.Size + 6; an unknown command gives 0.
    /// </summary>
    public override uint Size {
      get {
        uint size = 0;
        if (this.Header.Command == BOMB_BOUND)
          size = this.Bomb.Size + LandPosition.Size + NextPosition.Size;
        else if (this.Header.Command == BOMB_BOUND_OK)
          size = 2 + this.Bomb.Size + LandPosition.Size + NextPosition.Size;
        else if (this.Header.Command == BOMB_BOUND_NG)
          size = 2 + this.Bomb.Size + LandPosition.Size + NextPosition.Size;
        return size;
      }
    }

    /// <summary>
    /// Resets the header, then sets the request command; the bomb and positions are copied into
    /// this command's own objects, not shared with the caller.
    /// </summary>
    public void SetRequestValues(Bomb bomb, CellPosition land_pos, CellPosition next_pos) {
      Header.Reset();
      Header.Command = BOMB_BOUND;
      this.Bomb.Reset(bomb);
      LandPosition.Reset(land_pos);
      NextPosition.Reset(next_pos);
    }

    /// <summary>
    /// Clearing all fields first means a short or unknown message leaves the defaults rather than
    /// values from an earlier parse.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length) {
      Header.Reset();
      this.PlayerIndex = -1;
      this.Result = ResultCode.FAILED;
      this.Bomb.Reset();
      LandPosition.Reset();
      NextPosition.Reset();
      int temp_size = 0;
      if ((length - offset - temp_size) >= HEADER_SIZE) {
        temp_size += this.Header.Deserialize(buffer, offset + temp_size, length);
        if (temp_size > 0) {
          // Size is read here, after Header.Deserialize, because it depends on the command just
          // parsed.
          if ((length - offset - temp_size) >= this.Size) {
            if (this.Header.Command == BOMB_BOUND) {
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += LandPosition.Deserialize(buffer, offset + temp_size, length);
              temp_size += NextPosition.Deserialize(buffer, offset + temp_size, length);
            } else if (this.Header.Command == BOMB_BOUND_OK) {
              // The reply forms begin with two bytes: the player index, then the result code.
              // Enum.ToObject accepts any byte value without checking it against ResultCode.
              using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  this.PlayerIndex = reader.ReadSByte();
                  temp_size++;
                  this.Result = (ResultCode)(Enum.ToObject(typeof(ResultCode), reader.ReadByte()));
                  temp_size++;
                }
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += LandPosition.Deserialize(buffer, offset + temp_size, length);
              temp_size += NextPosition.Deserialize(buffer, offset + temp_size, length);
            } else if (this.Header.Command == BOMB_BOUND_NG) {
              using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  this.PlayerIndex = reader.ReadSByte();
                  temp_size++;
                  this.Result = (ResultCode)(Enum.ToObject(typeof(ResultCode), reader.ReadByte()));
                  temp_size++;
                }
              temp_size += this.Bomb.Deserialize(buffer, offset + temp_size, length);
              temp_size += LandPosition.Deserialize(buffer, offset + temp_size, length);
              temp_size += NextPosition.Deserialize(buffer, offset + temp_size, length);
            } else {
              Header.Reset();
            }
          } else {
            Header.Reset();
          }
        }
      }
      // The consumed count, header included, is returned only when Header.Command is positive; the
      // short-payload and unknown-command paths above reset the header first.
      return (Header.Command > 0) ? temp_size : 0;
    }

    /// <summary>
    /// Writes the header, then the payload for the current command if it fits; when the buffer is
    /// too small after the header, only the header's bytes are counted.
    /// </summary>
    public override int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset - temp_size >= HEADER_SIZE) {
        temp_size += Header.Serialize(buffer, offset + temp_size);
        if (buffer.Length - offset - temp_size >= Size) {
          if (Header.Command == BOMB_BOUND) {
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += LandPosition.Serialize(buffer, offset + temp_size);
            temp_size += NextPosition.Serialize(buffer, offset + temp_size);
          } else if (Header.Command == BOMB_BOUND_OK) {
            // PlayerIndex and Result are written only in the reply forms, in the order Deserialize
            // reads them.
            using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(this.PlayerIndex);
                temp_size++;
                writer.Write((Byte)this.Result);
                temp_size++;
              }
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += LandPosition.Serialize(buffer, offset + temp_size);
            temp_size += NextPosition.Serialize(buffer, offset + temp_size);
          }if (Header.Command == BOMB_BOUND_NG) {
            using (MemoryStream stream = new MemoryStream(buffer, temp_size + offset, 2, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(this.PlayerIndex);
                temp_size++;
                writer.Write((Byte)this.Result);
                temp_size++;
              }
            temp_size += this.Bomb.Serialize(buffer, offset + temp_size);
            temp_size += LandPosition.Serialize(buffer, offset + temp_size);
            temp_size += NextPosition.Serialize(buffer, offset + temp_size);
          }
        }
      }
      return temp_size;
    }
  }
}
