/*
 * Handles the FAIL message, whose body is one byte holding the matching failure state. Deserialize
 * clears the header and sets State to EMPTY first, so State stays EMPTY unless a complete FAIL
 * message is read. Serialize writes the header and then, only for FAIL and when a byte remains,
 * the state byte.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class FailedCommand : SocketCommand
    {
        public FailedCommand()
            : base()
        {

        }

		public MatchingFailState State { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.FAIL)
                {
                    size += sizeof(MatchingFailState);
                }

                return size;
            }
        }
		
        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Header.Reset();
			State = MatchingFailState.EMPTY;
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    // Size is 1 only once the header has set FAIL; for any other command it is 0,
                    // the check passes and the else branch below resets the header.
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.FAIL)
                        {
							using(MemoryStream stream = new MemoryStream(buffer, offset + read, sizeof(MatchingFailState), false))
							using(BinaryReader reader = new BinaryReader(stream))
							{
								// The byte is cast through Enum.ToObject without a range check, so
								// values outside the named states keep their number.
								State = (MatchingFailState)Enum.ToObject(typeof(MatchingFailState), reader.ReadByte());
                                read += sizeof(MatchingFailState);
							}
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
                if (buffer.Length - (offset + write) >= Size && Header.Command == (uint)Opcode.FAIL)
                {
					using(MemoryStream stream = new MemoryStream(buffer, offset + write, sizeof(MatchingFailState), true))
					using(BinaryWriter writer = new BinaryWriter(stream))
					{
						// Only the low byte of State is written, the same single byte Deserialize
						// reads back.
						writer.Write((byte)State);
						write += sizeof(MatchingFailState);
					}
                }

            }

            return write;
        }
    }
}
