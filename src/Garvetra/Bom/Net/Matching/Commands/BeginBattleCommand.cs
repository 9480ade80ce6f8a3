/*
 * Reads and writes the battle-begin message: BATTLE_BEGIN_RQ is a header with no body, and
 * BATTLE_BEGIN adds a whole matching group after the header. The header's command picks the body,
 * so Size is only meaningful once the header is parsed or SetPublishValues has set the command.
 * Deserialize clears header and group, then returns the bytes consumed, or 0 when fewer than 44
 * bytes remain past offset, the header read yields nothing, or Header.Command is 0 at the end.
 */
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching.Commands
{
    public class BeginBattleCommand : SocketCommand
    {
        public BeginBattleCommand()
            : base()
        {
            Group = new MatchingGroup();
        }

        public MatchingGroup Group { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.BATTLE_BEGIN_RQ)
                {

                }
                else if (Header.Command == (uint)Opcode.BATTLE_BEGIN)
                {
                    size += Group.Size;
                }

                return size;
            }
        }

        /// <summary>
        /// Prepares an outgoing request: the header is cleared and given the request opcode, which
        /// has no body, so Serialize then writes only the header.
        /// </summary>
        public void SetPublishValues()
        {
            Header.Reset();
            Header.Command = (uint)Opcode.BATTLE_BEGIN_RQ;
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Header.Reset();
            Group.Reset();
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    // Size is read only after the header so it reflects the parsed command;
                    // because Group was just reset, Group.Size here counts its 187 fixed bytes and
                    // none of its player records.
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.BATTLE_BEGIN_RQ)
                        {

                        }
                        else if (Header.Command == (uint)Opcode.BATTLE_BEGIN)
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
                // When the body doesn't fit, the header bytes are still written and the returned
                // count covers only them.
                if (buffer.Length - (offset + write) >= Size)
                {
                    if (Header.Command == (uint)Opcode.BATTLE_BEGIN_RQ)
                    {

                    }
                    else if (Header.Command == (uint)Opcode.BATTLE_BEGIN)
                    {
                        write += Group.Serialize(buffer, offset + write);
                    }

                }

            }

            return write;
        }
    }
}
