/*
 * Joins a battle: the JOIN_BATTLE_RQ body is a 9-byte MatchingJoinParams block, and the
 * JOIN_BATTLE reply body is a one-byte join result. SetRequestValues copies the caller's
 * parameters and sets the request opcode, after which Size reports 9 and Serialize emits header
 * plus parameters. Size follows Header.Command, so the command must be known before any Size check
 * in either direction.
 */
using System;
using System.IO;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class JoinCommand : SocketCommand
    {
        public JoinCommand()
            : base()
        {
            JoinParams = new MatchingJoinParams();
            ResultCode = MatchingJoinResult.EMPTY;
        }

        public MatchingJoinParams JoinParams { get; private set; }
        public MatchingJoinResult ResultCode { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.JOIN_BATTLE_RQ)
                {
                    size = JoinParams.Size;
                }
                else if (Header.Command == (uint)Opcode.JOIN_BATTLE)
                {
                    size = sizeof(MatchingJoinResult);
                }

                return size;
            }
        }

        /// <summary>
        /// Values are copied into this command's own JoinParams, so later changes to join_params
        /// don't alter what Serialize writes.
        /// </summary>
        public void SetRequestValues(MatchingJoinParams join_params)
        {
            Header.Reset();
            Header.Command = (uint)Opcode.JOIN_BATTLE_RQ;
            JoinParams.Reset(join_params);
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            // Header and ResultCode are not cleared first, so when the buffer is too short or the
            // command is neither opcode, ResultCode keeps whatever the constructor or a previous
            // parse left.
            int read = 0;
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.JOIN_BATTLE_RQ)
                        {
                            // JoinParams.Deserialize resets itself and, by its own check, reads
                            // nothing and returns 0 when fewer than 9 bytes remain.
                            read += JoinParams.Deserialize(buffer, offset + read, length);
                        }
                        else if (Header.Command == (uint)Opcode.JOIN_BATTLE)
                        {
                            using (MemoryStream stream = new MemoryStream(buffer, offset + read, sizeof(MatchingJoinResult), false))
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // The result byte goes through Enum.ToObject, which keeps values
                                // that have no named member.
                                ResultCode = (MatchingJoinResult)Enum.ToObject(typeof(MatchingJoinResult), reader.ReadByte());
                                read += sizeof(MatchingJoinResult);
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
                    if (Header.Command == (uint)Opcode.JOIN_BATTLE_RQ)
                    {
                        write += JoinParams.Serialize(buffer, offset + write);
                    }
                    else if (Header.Command == (uint)Opcode.JOIN_BATTLE)
                    {
                        using (MemoryStream stream = new MemoryStream(buffer, offset + write, sizeof(MatchingJoinResult), true))
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            // The result enum is written as its low byte, matching the single
                            // ReadByte used when parsing.
                            writer.Write((byte)ResultCode);
                            write += sizeof(MatchingJoinResult);
                        }
                    }
                }
            }

            return write;
        }
    }
}
