/*
 * Holds one matched group — identity, battle and group types, match time, a server ID, two address
 * strings, host and port, room, battle time, map settings and a list of players — and converts it
 * to and from bytes. The layout is a 187-byte fixed block in BinaryWriter's little-endian order,
 * ending with a one-byte player count, followed by each player's record back to back. Several
 * command messages embed it and call Deserialize and Serialize at their own offsets.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Garvetra.Absoc;

namespace Garvetra.Bom.Net.Matching
{
    public class MatchingGroup : IAbsocSerializable
    {
		public MatchingGroup()
		{
			// Only Players is created here; every other property keeps its default until Reset,
			// Reset(src) or Deserialize assigns it.
			Players = new List<MatchingPlayer>();
		}

		public ulong GroupID { get; private set; }
        public BattleType BattleType { get; private set; }
		public MatchingGroupType GroupType { get; private set; }
        public long MatchTime { get; private set; }
		public uint ServerID { get; private set; }
		public string AddressV4 { get; private set; }
		public string AddressV6 { get; private set; }
		public string Host { get; private set; }
		public ushort Port { get; private set; }
		public ulong RoomID { get; private set; }
		public int BattleTime { get; private set; }
		public uint MapSituationID { get; private set; }
		public sbyte MapLevel { get; private set; }
		public bool FireRadar { get; private set; }

        public List<MatchingPlayer> Players { get; private set; }
        /// <summary>
        /// Fixed part: 8+1+1+8+4 bytes, text slots of 16, 64 and 64, then 2+8+4+4+1+1 and a 1-byte
        /// player count, 187 in all; each player's Size is added, so two 30-byte players give 247.
        /// </summary>
        public uint Size
        {
            get
            {
                uint size = 0;
                size += sizeof(ulong);
                size += sizeof(byte);
                size += sizeof(byte);
                size += sizeof(long);
                size += sizeof(uint);
				size += 16;
				size += 64;
				size += 64;
				size += 2;
				size += sizeof(ulong);
				size += sizeof(int);
				size += sizeof(uint);
				size += sizeof(sbyte);
				size += sizeof(bool);
				size += sizeof(byte);

                foreach (MatchingPlayer player in Players)
                {
                    size += player.Size;
                }

                return size;
            }
        }

        public void Reset()
        {
            GroupID = 0;
			BattleType = Net.BattleType.EMPTY;
			GroupType = MatchingGroupType.EMPTY;
            MatchTime = 0;
            ServerID = 0;
			AddressV4 = string.Empty;
			AddressV6 = string.Empty;
			Host = string.Empty;
            Port = 0;
            RoomID = 0;
            BattleTime = 0;
            MapSituationID = 0;
            // MapLevel resets to 1 rather than 0, the same default ChangeMapCommand applies.
            MapLevel = 1; 
            FireRadar = false;
            Players.Clear();
        }

        public void Reset(MatchingGroup src)
        {
            GroupID = src.GroupID;
			BattleType = src.BattleType;
			GroupType = src.GroupType;
            MatchTime = src.MatchTime;
            ServerID = src.ServerID;
			AddressV4 = src.AddressV4;
			AddressV6 = src.AddressV6;
			Host = src.Host;
            Port = src.Port;
            RoomID = src.RoomID;
            BattleTime = src.BattleTime;
            MapSituationID = src.MapSituationID;
            MapLevel = src.MapLevel;
            FireRadar = src.FireRadar;
            Players.Clear();
            // The list is rebuilt but holds the same MatchingPlayer objects as src, so a change
            // made to a player through one group shows in the other.
            Players.AddRange(src.Players);
        }

        public int Deserialize(byte[] buffer, int offset, int length)
        {
            int read = 0;
            // Reset empties Players first, so the Size checked here and used for the stream window
            // below is exactly the 187-byte fixed block.
            Reset();
            if (length - offset >= Size)
            {
                byte player_cnt = 0;
                using (MemoryStream ms = new MemoryStream(buffer, offset + read, (int)Size, false))
                using (BinaryReader r = new BinaryReader(ms))
                {
                    GroupID = r.ReadUInt64();
                    read += sizeof(ulong);

					BattleType = (BattleType)Enum.ToObject(typeof(BattleType), r.ReadByte());
					read += sizeof(byte);

					GroupType = (MatchingGroupType)Enum.ToObject(typeof(MatchingGroupType), r.ReadByte());
					read += sizeof(byte);

					MatchTime = r.ReadInt64();
                    read += sizeof(long);

					ServerID = r.ReadUInt32();
                    read += sizeof(uint);

					// Each text field fills a fixed slot; the bytes are decoded as UTF-8 and zero
					// padding is trimmed from both ends, so a value shorter than its slot comes
					// back without the padding.
					AddressV4 = Encoding.UTF8.GetString(r.ReadBytes(16)).Trim('\0');
					read += 16;

					AddressV6 = Encoding.UTF8.GetString(r.ReadBytes(64)).Trim('\0');
					read += 64;

					Host = Encoding.UTF8.GetString(r.ReadBytes(64)).Trim('\0');
					read += 64;

					Port = r.ReadUInt16();
					read += sizeof(ushort);

					RoomID = r.ReadUInt64();
                    read += sizeof(ulong);

					BattleTime = r.ReadInt32();
                    read += sizeof(int);

					MapSituationID = r.ReadUInt32();
					read += sizeof(uint);

					MapLevel = r.ReadSByte();
					read += sizeof(sbyte);

					FireRadar = r.ReadBoolean();
					read += sizeof(bool);

                    // The count is one byte, so at most 255 players follow; the loop below reads
                    // that many records, each starting where the previous one ended, and appends
                    // them in order.
                    player_cnt = r.ReadByte();
                    read += sizeof(byte);
                }

                for (byte player_idx = 0; player_idx < player_cnt; player_idx++)
                {
                    MatchingPlayer player = new MatchingPlayer();
                    read += player.Deserialize(buffer, offset + read, length);
                    Players.Add(player);
                }
            }

            return read;
        }

        public int Serialize(byte[] buffer, int offset)
        {
            int write = 0;
            if (buffer.Length - offset >= Size)
            {
				// Each text field is encoded into a zero-filled array of its slot size, so shorter
				// strings are padded with zeros; an encoding longer than the slot makes GetBytes
				// throw an ArgumentException.
				byte[] v4 = new byte[16];
				Encoding.UTF8.GetBytes(AddressV4, 0, AddressV4.Length, v4, 0);
				byte[] v6 = new byte[64];
				Encoding.UTF8.GetBytes(AddressV6, 0, AddressV6.Length, v6, 0);
				byte[] host = new byte[64];
				Encoding.UTF8.GetBytes(Host, 0, Host.Length, host, 0);
                // Size here includes the players, so the window reaches past the fixed block; the
                // writer fills only the first 187 bytes, and the players are then written directly
                // into the buffer after them.
                using (MemoryStream ms = new MemoryStream(buffer, offset + write, (int)Size, true))
                using (BinaryWriter w = new BinaryWriter(ms))
                {
                    w.Write(GroupID);
                    write += sizeof(ulong);

					w.Write((byte)BattleType);
					write += sizeof(byte);

					w.Write((byte)GroupType);
					write += sizeof(byte);

					w.Write(MatchTime);
                    write += sizeof(long);

					w.Write(ServerID);
                    write += sizeof(uint);

					w.Write(v4);
					write += 16;

					w.Write(v6);
					write += 64;

					w.Write(host);
					write += 64;

					w.Write(Port);
					write += sizeof(ushort);

					w.Write(RoomID);
                    write += sizeof(ulong);

					w.Write(BattleTime);
                    write += sizeof(int);

					w.Write(MapSituationID);
					write += sizeof(uint);

					w.Write(MapLevel);
					write += sizeof(sbyte);

					w.Write(FireRadar);
					write += sizeof(bool);

                    // The count is cast to byte, so a list of 256 players writes a count of 0
                    // while all 256 records still follow.
                    w.Write((byte)Players.Count);
                    write += sizeof(byte);
                }

                foreach (MatchingPlayer player in Players)
                {
                    write += player.Serialize(buffer, offset + write);
                }
            }

            return write;
        }
    }
}
