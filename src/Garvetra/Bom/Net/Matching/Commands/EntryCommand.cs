/*
 * Decodes and encodes the ENTRY_BATTLE reply: a result byte, a failure-state byte, one player
 * record and a matching group, in that order after the header. Deserialize starts from FAILED and
 * EMPTY and resets the player and group, so a message that doesn't parse leaves a failure visible
 * to the caller. Only ENTRY_BATTLE carries a body; for any other command Size is 0 and Serialize
 * emits the header alone.
 */
using System;
using System.IO;
using Garvetra.Absoc;
using Garvetra.Bom.Net;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class EntryCommand : SocketCommand
    {
        public EntryCommand()
            : base()
        {
            Player = new MatchingPlayer();
			Group = new MatchingGroup();
        }

		public ResultCode Result { get; private set; }
		public EntryFailState State { get; private set; }
        public MatchingPlayer Player { get; private set; }
		public MatchingGroup Group { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.ENTRY_BATTLE)
                {
                    size += sizeof(ResultCode);
                    size += sizeof(EntryFailState);
                    size += Player.Size;
					size += Group.Size;
                }

                return size;
            }
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Header.Reset();
			Result = ResultCode.FAILED;
			State = EntryFailState.EMPTY;
            Player.Reset();
			Group.Reset();
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
					// Here the remaining bytes are checked against the header's DataSize rather
					// than this command's Size, so the bound comes from the header as received.
					if(length - (offset + read) >= Header.DataSize)
                    {
                        if (Header.Command == (uint)Opcode.ENTRY_BATTLE)
                        {
							using(MemoryStream stream = new MemoryStream(buffer, offset + read, sizeof(ResultCode) + sizeof(EntryFailState), false))
							using(BinaryReader reader = new BinaryReader(stream))
							{
								// Each enum is read as a single byte and converted with
								// Enum.ToObject, which accepts values without a named member, so
								// an unknown code is kept as its number.
								Result = (ResultCode)Enum.ToObject(typeof(ResultCode), reader.ReadByte());
                                read += sizeof(ResultCode);

								State = (EntryFailState)Enum.ToObject(typeof(EntryFailState), reader.ReadByte());
                                read += sizeof(EntryFailState);
							}
							
                            // Player is read first and Group right after it, each at the offset
                            // advanced by the previous record's returned length, so a record
                            // returning 0 leaves the next one reading from the same place.
                            read += Player.Deserialize(buffer, offset + read, length);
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
                // The opcode is tested together with space, so a header for another command is
                // written with no body after it.
                if (buffer.Length - (offset + write) >= Size && Header.Command == (uint)Opcode.ENTRY_BATTLE)
                {
					using(MemoryStream stream = new MemoryStream(buffer, offset + write, sizeof(ResultCode) + sizeof(EntryFailState), true))
					using(BinaryWriter writer = new BinaryWriter(stream))
					{
						// Each enum goes out as its low byte, matching the single-byte reads in
						// Deserialize.
						writer.Write((byte)Result);
						write += sizeof(ResultCode);

						writer.Write((byte)State);
						write += sizeof(EntryFailState);
					}

                    write += Player.Serialize(buffer, offset + write);
                    write += Group.Serialize(buffer, offset + write);
                }
            }

            return write;
        }
    }

}
