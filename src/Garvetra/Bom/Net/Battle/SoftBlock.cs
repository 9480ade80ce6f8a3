/*
 * Holds one soft block's ID, removal type and cell position, and converts it to and from bytes: a
 * 2-byte ID, a 1-byte removal type, then the position's own bytes. Both directions return 0 and do
 * nothing when fewer than Size bytes remain past offset.
 */
using Garvetra.Bom.Net.Battle;
using System.IO;
using Garvetra.Bom.Net;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Battle
{
    public class SoftBlock : IAbsocSerializable
    {
		public SoftBlock()
		{
			Position = new CellPosition();
		}

		public ushort ID { get; set; }
		public byte RemoveType { get; set; }
		public CellPosition Position { get; private set; }
        public ushort DictionaryKey { get { return ID; } }

		public uint Size
        {
			get
			{
				uint size = 0;
				size += sizeof(ushort);
				size += sizeof(byte);
				size += Position.Size;

				return size;
			}
		}

		public void Reset()
		{
			ID = 0;
			RemoveType = 0;
			Position.Reset();
		}

		/// <summary>
		/// Copies field by field; Position keeps its own instance and is filled from src's position
		/// through its own Reset.
		/// </summary>
		public void Reset(SoftBlock src)
		{
			ID = src.ID;
			RemoveType = src.RemoveType;
			Position.Reset(src.Position);
		}

		public int Deserialize(byte[] buffer, int offset, int length)
		{
			int read = 0;
			if(length - offset >= Size)
			{
				// The stream window covers only the 3 bytes of ID and RemoveType; Position is then
				// read straight from the buffer at offset + 3.
				using(MemoryStream s = new MemoryStream(buffer, offset + read, sizeof(ushort) + sizeof(byte), false))
				using(BinaryReader r = new BinaryReader(s))
				{
					ID = r.ReadUInt16();
					read += sizeof(ushort);

					RemoveType = r.ReadByte();
					read += sizeof(byte);
				}

				read += Position.Deserialize(buffer, offset + read, length);
			}

			return read;
		}

		public int Serialize(byte[] buffer, int offset)
		{
			int write = 0;

			if(buffer.Length - offset >= Size)
			{
				using(MemoryStream s = new MemoryStream(buffer, offset + write, sizeof(ushort) + sizeof(byte), true))
				using(BinaryWriter w = new BinaryWriter(s))
				{
					w.Write(ID);
					write += sizeof(ushort);

					w.Write(RemoveType);
					write += sizeof(byte);
				}

				write += Position.Serialize(buffer, offset + write);
			}

			return write;
		}
    }
}
