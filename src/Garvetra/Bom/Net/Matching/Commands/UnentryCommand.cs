/*
 * Handles withdrawal from a battle in three forms chosen by the header's command:
 * UNENTRY_BATTLE_RQ with no body, UNENTRY_BATTLE with one player record, and
 * UNENTRY_BATTLE_COMPELETE with a player record followed by a matching group. Size, Deserialize
 * and Serialize all branch on the same three opcodes, so adding a form means changing all three
 * together. Deserialize resets header, player and group before parsing and returns 0 when
 * Header.Command is 0 at the end.
 */
using Garvetra.Absoc;
using Garvetra.Bom.Net;

namespace Garvetra.Bom.Net.Matching.Commands
{
	public class UnentryCommand : SocketCommand
    {
        public UnentryCommand()
            : base()
        {
            Player = new MatchingPlayer();
			Group = new MatchingGroup();
        }

        public MatchingPlayer Player { get; private set; }
		public MatchingGroup Group { get; private set; }
        public override uint Size
        {
            get
            {
                uint size = 0;
                if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_RQ)
                {

                }
                else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE)
                {
                    size += Player.Size;
                }
                else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_COMPELETE)
                {
                    size += Player.Size;
                    size += Group.Size;
                }

                return size;
            }
        }

        /// <summary>
        /// Sets the request opcode on a cleared header; the request has no body, so Serialize
        /// writes only the header.
        /// </summary>
        public void SetRequestValues()
        {
            Header.Reset();
            Header.Command = (uint)Opcode.UNENTRY_BATTLE_RQ;
        }

        public override int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            Header.Reset();
            Player.Reset();
			Group.Reset();
            if (length - (offset + read) >= 44)
            {
                read += Header.Deserialize(buffer, offset + read, length);
                if (read > 0)
                {
                    // Size is read after the header so it matches the form; for the completion
                    // form Group was reset above, so Group.Size counts its 187 fixed bytes and
                    // none of the group's player records.
                    if (length - (offset + read) >= Size)
                    {
                        if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_RQ)
                        {

                        }
                        else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE)
                        {
                            read += Player.Deserialize(buffer, offset + read, length);
                        }
                        else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_COMPELETE)
                        {
                            // Group starts where the player record ended, so Player.Deserialize's
                            // return must equal the bytes it consumed; a 0 would make Group read
                            // from the player's position.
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
                if (buffer.Length - (offset + write) >= Size)
                {
                    if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_RQ)
                    {

                    }
                    else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE)
                    {
                        write += Player.Serialize(buffer, offset + write);
                    }
                    else if (Header.Command == (uint)Opcode.UNENTRY_BATTLE_COMPELETE)
                    {
                        // Order matches Deserialize: player first, then the group at the offset
                        // the player's write advanced to.
                        write += Player.Serialize(buffer, offset + write);
                        write += Group.Serialize(buffer, offset + write);
                    }

                }

            }

            return write;
        }
    }
}
