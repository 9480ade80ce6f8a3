/*
 * Carries lists of bombs, battle items and soft blocks in one battle message, after a header that
 * is checked for at least 44 bytes. SetPublishValues fills the three owned lists before sending.
 * Serialize writes the header, then each list as a one-byte count followed by its elements.
 * Deserialize reads the same three count-and-elements groups in the same order. Both methods track
 * a running pos and hand offset + pos to each element's own serializer, so the element Size values
 * must match what those serializers actually write.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class ObjectRemoveCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.ObjectRemove;
    public const uint PUBLISH = 0x22800024u;

    public ObjectRemoveCommand()
    {
      this.Bombs = new List<Bomb>();
      this.Items = new List<BattleItem>();
      this.SoftBlocks = new List<SoftBlock>();
    }

    public List<Bomb> Bombs { get; private set; }
    public List<BattleItem> Items { get; private set; }
    public List<SoftBlock> SoftBlocks { get; private set; }

    /// <summary>
    /// Payload length only, not counting the header: one count byte per list plus the size of every
    /// element. For example, 2 bombs, no items and 1 soft block give 3 + 2 × Bomb.Size +
    /// SoftBlock.Size.
    /// </summary>
    public override uint Size
    {
      get
      {
        uint size = 0;

        size++;
        foreach (Bomb bomb in this.Bombs)
        {
          size += bomb.Size;
        }

        size++;
        foreach (BattleItem item in this.Items)
        {
          size += item.Size;
        }

        size++;
        foreach (SoftBlock soft_block in this.SoftBlocks)
        {
          size += soft_block.Size;
        }

        return size;
      }
    }

    /// <summary>
    /// Copies the entries into the existing lists rather than keeping the caller's lists, so later
    /// changes to the arguments do not show up here. A null argument leaves that list empty, which
    /// serializes as a zero count byte.
    /// </summary>
    public void SetPublishValues(
      List<Bomb> bombs,
      List<BattleItem> items,
      List<SoftBlock> soft_blocks)
    {
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.ObjectRemove;

      this.Bombs.Clear();
      if (null != bombs)
      {
        this.Bombs.AddRange(bombs);
      }

      this.Items.Clear();
      if (null != items)
      {
        this.Items.AddRange(items);
      }

      this.SoftBlocks.Clear();
      if (null != soft_blocks)
      {
        this.SoftBlocks.AddRange(soft_blocks);
      }
    }

    /// <summary>
    /// Every bounds check subtracts an absolute position (offset + pos) from length, so length acts
    /// as an end index into buffer rather than a count starting at offset. The same length is
    /// passed unchanged to the header and to each element.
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
          // Three bytes is the smallest payload possible: the three count bytes when every list is
          // empty.
          if ((length - (offset + pos)) >= 3)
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

            // Besides count bombs, this also requires the two count bytes still to come. With
            // count 3 it needs 3 × Bomb.Size + 2 bytes left after the first count byte.
            if ((length - (offset + pos)) < count * new Bomb().Size + 2)
            {
              this.Header.Reset();
              return 0;
            }

            this.Bombs.Clear();
            for (byte i = 0; i < count; ++i)
            {
              Bomb bomb = new Bomb();
              // The element's return value is added without a check, so a short read only shifts
              // pos for the later fields.
              pos += bomb.Deserialize(buffer, offset + pos, length);

              this.Bombs.Add(bomb);
            }

            byte count2 = 0;
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, false))
            {
              using (BinaryReader br = new BinaryReader(ms))
              {
                count2 = br.ReadByte();
                pos++;
              }
            }

            // The extra byte covers the soft-block count that follows the items.
            if ((length - (offset + pos)) < count2 * new BattleItem().Size + 1)
            {
              this.Header.Reset();
              return 0;
            }

            this.Items.Clear();
            for (byte i = 0; i < count2; ++i)
            {
              BattleItem item = new BattleItem();
              pos += item.Deserialize(buffer, offset + pos, length);

              this.Items.Add(item);
            }

            byte count3 = 0;
            using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, false))
            {
              using (BinaryReader br = new BinaryReader(ms))
              {
                count3 = br.ReadByte();
                pos++;
              }
            }

            // No trailing byte is reserved here, because nothing follows the soft blocks.
            if ((length - (offset + pos)) < count3 * new SoftBlock().Size)
            {
              this.Header.Reset();
              return 0;
            }

            this.SoftBlocks.Clear();
            for (byte i = 0; i < count3; ++i)
            {
              SoftBlock soft_block = new SoftBlock();
              pos += soft_block.Deserialize(buffer, offset + pos, length);

              this.SoftBlocks.Add(soft_block);
            }
          }
          else
          {
            this.Header.Reset();
          }
        }
      }

      // Reports 0 when the header's command is 0. Otherwise it reports the header bytes plus every
      // payload byte read.
      return this.Header.Command == 0 ? 0 : pos;
    }

    public override int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((buffer.Length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Serialize(buffer, offset + pos);
        // If the payload does not fit, only the header is written and pos then counts just the
        // header bytes.
        if ((buffer.Length - (offset + pos)) >= this.Size)
        {
          using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, true))
          {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
              // The (byte) cast keeps only the low 8 bits of the count, so a list of 300 entries
              // would be written as count 44.
              bw.Write((byte)this.Bombs.Count);
              pos++;
            }
          }

          foreach (Bomb bomb in this.Bombs)
          {
            pos += bomb.Serialize(buffer, offset + pos);
          }

          using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, true))
          {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
              bw.Write((byte)this.Items.Count);
              pos++;
            }
          }

          foreach (BattleItem item in this.Items)
          {
            pos += item.Serialize(buffer, offset + pos);
          }

          using (MemoryStream ms = new MemoryStream(buffer, offset + pos, 1, true))
          {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
              bw.Write((byte)this.SoftBlocks.Count);
              pos++;
            }
          }

          foreach (SoftBlock soft_block in this.SoftBlocks)
          {
            pos += soft_block.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
