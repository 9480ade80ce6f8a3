/*
 * Carries a map change: the CHANGE_MAP_RQ body is a 4-byte map situation ID, a signed map level
 * and a fire-radar flag, 6 bytes in all, while the CHANGE_MAPPING reply carries a full matching
 * group instead. The header's command picks which body Size, Deserialize and Serialize handle, so
 * the command must be set before Size or Serialize is used. Deserialize starts from fixed defaults
 * and overwrites only what the chosen body contains.
 */
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class ChangeMapCommand : SocketCommand
    {
        public ChangeMapCommand()
            : base()
        {
            Group = new MatchingGroup();
        }

        public uint MapSituationID { get; private set; }
        public sbyte MapLevel { get; private set; }
        public bool FireRadar { get; private set; }
        public MatchingGroup Group { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.CHANGE_MAP_RQ)
                {
                    size += sizeof(uint);
                    size += sizeof(sbyte);
                    size += sizeof(bool);
                }
                else if (Header.Command == (uint)Opcode.CHANGE_MAPPING)
                {
                    size += Group.Size;
                }

                return size;
            }
        }

        /// <summary>
        /// Header.Reset runs first and the request opcode is set after it, so Size becomes 6 for
        /// the Serialize call that follows.
        /// </summary>
        public void SetPublishValues(uint map_situation_id, sbyte map_level, bool use_fire_radar)
        {
            Header.Reset();
            Header.Command = (uint)Opcode.CHANGE_MAP_RQ;
            MapSituationID = map_situation_id;
            MapLevel = map_level;
            FireRadar = use_fire_radar;
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Header.Reset();
            // These defaults (map situation 10001, level 1, radar off) are what a caller sees
            // after a CHANGE_MAPPING reply or a failed parse, since only the request body
            // overwrites them.
            MapSituationID = 10001;
            MapLevel = 1;
            FireRadar = false;
            Group.Reset();
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    // Size depends on Header.Command, so this check must follow the header read;
                    // for CHANGE_MAPPING it covers only Group's fixed 187 bytes because Group was
                    // reset above.
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.CHANGE_MAP_RQ)
                        {
                            // The window is exactly the 6 request bytes; BinaryReader takes the
                            // integer little-endian, and the flag is one byte where any nonzero
                            // value reads as true.
                            using (MemoryStream stream = new MemoryStream(buffer, offset + read, sizeof(uint) + sizeof(sbyte) + sizeof(bool), false))
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                MapSituationID = reader.ReadUInt32();
                                read += sizeof(uint);

                                MapLevel = reader.ReadSByte();
                                read += sizeof(sbyte);

                                FireRadar = reader.ReadBoolean();
                                read += sizeof(bool);
                            }
                        }
                        else if (Header.Command == (uint)Opcode.CHANGE_MAPPING)
                        {
                            read += Group.Deserialize(buffer, offset + read, length);
                        }
                        else
                        {
                            Header.Reset();
                        }

                    }
                    else
                    {
                        Header.Reset();
                    }
                }
            }

            return (Header.Command == 0) ? 0 : read;
        }

        public override int Serialize(byte[] buffer, int offset)
        {
            int write = 0;

            if (buffer.Length - (offset + write) >= 44)
            {
                write += Header.Serialize(buffer, offset + write);
                if (buffer.Length - (offset + write) >= Size)
                {
                    if (Header.Command == (uint)Opcode.CHANGE_MAP_RQ)
                    {
                        // Writes the same 6 bytes in the same order, the flag as a single byte of
                        // 0 or 1.
                        using (MemoryStream stream = new MemoryStream(buffer, offset + write, sizeof(uint) + sizeof(sbyte) + sizeof(bool), true))
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            writer.Write(MapSituationID);
                            write += sizeof(uint);

                            writer.Write(MapLevel);
                            write += sizeof(sbyte);

                            writer.Write(FireRadar);
                            write += sizeof(bool);
                        }
                    }
                    else if (Header.Command == (uint)Opcode.CHANGE_MAPPING)
                    {
                        write += Group.Serialize(buffer, offset + write);
                    }

                }

            }

            return write;
        }
    }
}
