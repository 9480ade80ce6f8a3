/*
 * Covers leaving a group: LEAVE_GROUP_RQ is a header with no body, and the LEAVE_GROUP reply adds
 * one LeaveResultCode after the header. Deserialize clears the header and sets ResultCode to EMPTY
 * before parsing, so a failed or request-only parse leaves EMPTY. SetRequestValues must run before
 * Serialize so that Size and the chosen branch follow the request opcode.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class LeaveCommand : SocketCommand
    {
        public LeaveCommand()
            : base()
        {
            ResultCode = LeaveResultCode.EMPTY;
        }

        public LeaveResultCode ResultCode { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.LEAVE_GROUP_RQ)
                {

                }
                else if (Header.Command == (uint)Opcode.LEAVE_GROUP)
                {
                    size = sizeof(LeaveResultCode);
                }

                return size;
            }
        }

        /// <summary>
        /// Only the header is prepared; the request carries no fields, so Serialize writes just the
        /// header.
        /// </summary>
        public void SetRequestValues()
        {
            Header.Reset();
            Header.Command = (uint)Opcode.LEAVE_GROUP_RQ;
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            Header.Reset();
            ResultCode = LeaveResultCode.EMPTY;
            int read = 0;
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    // Checked after the header so Size reflects it: 0 for the request,
                    // sizeof(LeaveResultCode) for the reply.
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.LEAVE_GROUP_RQ)
                        {

                        }
                        else if (Header.Command == (uint)Opcode.LEAVE_GROUP)
                        {
                            // The stream window is (int)Size, which for LEAVE_GROUP equals
                            // sizeof(LeaveResultCode) just checked, so the reader stays inside it.
                            using (MemoryStream stream = new MemoryStream(buffer, offset + read, (int)Size, false))
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // Enum.ToObject keeps unnamed values as numbers, so an unexpected
                                // reply code is stored rather than rejected.
                                ResultCode = (LeaveResultCode)Enum.ToObject(typeof(LeaveResultCode), reader.ReadByte());
                                read += sizeof(LeaveResultCode);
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
                if (buffer.Length - (offset + write) >= Size)
                {
                    if (Header.Command == (uint)Opcode.LEAVE_GROUP_RQ)
                    {

                    }
                    else if (Header.Command == (uint)Opcode.LEAVE_GROUP)
                    {
                        // Same window length on write; only the low byte of ResultCode goes out,
                        // matching the single ReadByte above.
                        using (MemoryStream stream = new MemoryStream(buffer, offset + write, (int)Size, true))
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            writer.Write((byte)ResultCode);
                            write += sizeof(LeaveResultCode);
                        }
                    }
                }
            }

            return write;
        }
    }

}
