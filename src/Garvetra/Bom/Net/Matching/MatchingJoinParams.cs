/*
 * Holds the parameters sent with a join request — battle type, pass code and debug map — as a
 * fixed 9-byte block: one battle-type byte followed by two little-endian 4-byte values. Reset
 * clears the fields and Reset(src) copies them from another instance. Deserialize clears the
 * fields first and, like Serialize, returns 0 when fewer than 9 bytes remain past offset.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching
{
    public class MatchingJoinParams : IAbsocSerializable
    {
        public MatchingJoinParams()
        {
            BattleType = Net.BattleType.EMPTY;
        }

        public BattleType BattleType { get; set; }
        public uint PassCode { get; set; }
        public uint DebugMap { get; set; }
        public uint Size
        {
            get
            {
                // 1 byte for BattleType plus 4 each for PassCode and DebugMap, giving 9.
                uint size = 1 +
                    sizeof(uint) +
                    sizeof(uint);

                return size;
            }
        }

        public void Reset()
        {
            BattleType = Net.BattleType.EMPTY;
            PassCode = 0;
            DebugMap = 0;
        }

        public void Reset(MatchingJoinParams src)
        {
            BattleType = src.BattleType;
            PassCode = src.PassCode;
            DebugMap = src.DebugMap;
        }

        public int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Reset();
            if (length - offset >= Size)
            {
                using (MemoryStream ms = new MemoryStream(buffer, offset + read, (int)Size, false))
                using (BinaryReader r = new BinaryReader(ms))
                {
					// The battle type travels as one byte; Enum.ToObject keeps values that have no
					// named member.
					BattleType = (BattleType)Enum.ToObject(typeof(BattleType), r.ReadByte());
					read += sizeof(byte);

					PassCode = r.ReadUInt32();
                    read += sizeof(uint);

					DebugMap = r.ReadUInt32();
                    read += sizeof(uint);
                }
            }

            return read;
        }

        public int Serialize(byte[] buffer, int offset)
        {
            int write = 0;
            if (buffer.Length - offset >= Size)
            {
                using (MemoryStream ms = new MemoryStream(buffer, offset + write, (int)Size, true))
                using (BinaryWriter w = new BinaryWriter(ms))
                {
					// Writes the low byte of BattleType, matching the single-byte read in
					// Deserialize.
					w.Write((byte)BattleType);
					write += sizeof(byte);

					w.Write(PassCode);
                    write += sizeof(uint);

					w.Write(DebugMap);
                    write += sizeof(uint);
                }
            }

            return write;
        }
    }
}
