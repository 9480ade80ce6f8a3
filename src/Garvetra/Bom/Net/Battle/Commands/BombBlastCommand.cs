/*
 * Carries a list of bombs in one of two forms chosen by the header command: the BOMB_PREV_BLAST
 * form lists TargetBombs, the BOMB_BLAST form lists BlastBombs. Either payload is a one-byte count
 * followed by that many serialized bombs. Size, Serialize and Deserialize all branch on
 * Header.Command, so the command must be set before Size is read or Serialize is called;
 * SetPublishValues does this for the target list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvetra.Absoc;
using Garvetra.Bom.Net.Battle;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class BombBlastCommand : SocketCommand
  {
    public const uint REQUEST = BOMB_PREV_BLAST;
    public const uint PUBLISH = BOMB_BLAST;

    private const int HEADER_SIZE = 44;
    private const uint BOMB_PREV_BLAST = 0x22100048u;
    private const uint BOMB_BLAST = 0x22800048u;

    public BombBlastCommand() : base() {
      TargetBombs = new List<Bomb>();
      BlastBombs = new List<Bomb>();
    }

    public List<Bomb> TargetBombs { get; private set; }
    public List<Bomb> BlastBombs { get; private set; }

    /// <summary>
    /// One count byte plus the sizes of the bombs in the list that matches the command; any other
    /// command gives 0. For example, two target bombs give 1 + 2 × Bomb.Size.
    /// </summary>
    public override uint Size {
      get {
        uint size = 0;
        if (Header.Command == BOMB_PREV_BLAST) {
          size += 1;
          foreach (Bomb tb in TargetBombs)
            size += tb.Size;
        } else if (Header.Command == BOMB_BLAST) {
          size += 1;
          foreach (Bomb bb in BlastBombs)
            size += bb.Size;
        }
        return size;
      }
    }

    /// <summary>
    /// Sets the command and fills TargetBombs with the caller's Bomb objects themselves; AddRange
    /// stores the references, so later changes to those bombs show up here. Other header fields are
    /// left as they were.
    /// </summary>
    public void SetPublishValues(List<Bomb> target_bombs) {
      Header.Command = BOMB_PREV_BLAST;
      TargetBombs.Clear();
      TargetBombs.AddRange(target_bombs);
    }

    /// <summary>
    /// Both lists are emptied first, so a failed or partial parse never leaves bombs from an
    /// earlier message.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length) {
      int temp_size = 0;
      TargetBombs.Clear();
      BlastBombs.Clear();
      if ((length - offset - temp_size) >= HEADER_SIZE) {
        temp_size += Header.Deserialize(buffer, offset + temp_size, length);
        if (temp_size > 0) {
          // The remaining length is checked against Header.DataSize from the parsed header rather
          // than Size, which would count only the just-cleared lists.
          if ((length - offset - temp_size) >= Header.DataSize) {
            if (Header.Command == BOMB_PREV_BLAST) {
              byte target_count = 0;
              using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 1, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  target_count = reader.ReadByte();
                  temp_size += 1;
                }
              // The count is a byte, so at most 255 bombs are read; each is a new Bomb that
              // consumes Bomb.Size bytes when enough data remains, or 0 otherwise.
              for (byte t = 0; t < target_count; t++) {
                Bomb target = new Bomb();
                temp_size += target.Deserialize(buffer, offset + temp_size, length);
                TargetBombs.Add(target);
              }
            } else if (Header.Command == BOMB_BLAST) {
              byte blast_count = 0;
              using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 1, false, true))
                using (BinaryReader reader = new BinaryReader(stream)) {
                  blast_count = reader.ReadByte();
                  temp_size += 1;
                }
              for (byte b = 0; b < blast_count; b++) {
                Bomb blast = new Bomb();
                temp_size += blast.Deserialize(buffer, offset + temp_size, length);
                BlastBombs.Add(blast);
              }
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

    public override int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset - temp_size >= HEADER_SIZE) {
        temp_size += Header.Serialize(buffer, offset + temp_size);
        // Size is evaluated after the header is written, using whatever command the header holds.
        if (buffer.Length - offset - temp_size >= Size) {
          if (Header.Command == BOMB_PREV_BLAST) {
            using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 1, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                // One byte is written for the count, matching the byte that Deserialize reads
                // before its loop.
                writer.Write((byte)TargetBombs.Count);
                temp_size += 1;
              }
            foreach (Bomb bomb in TargetBombs) {
              temp_size += bomb.Serialize(buffer, offset + temp_size);
            }
          } else if (Header.Command == BOMB_BLAST) {
            using (MemoryStream stream = new MemoryStream(buffer, offset + temp_size, 1, true, true))
              using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write((byte)BlastBombs.Count);
                temp_size += 1;
              }
            foreach (Bomb bomb in BlastBombs) {
              temp_size += bomb.Serialize(buffer, offset + temp_size);
            }
          }
        }
      }
      return temp_size;
    }
  }
}
