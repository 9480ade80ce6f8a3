// The stand-in server's friend battle: friendbattle.CreateRoom (a normal or a treat room, made by a player who has
// cleared the stages com_friend_uls names and can pay for it), friendbattle.GetRoom (a room by its number: whether the
// player can pay to join it, the client checks from the room it gets), friendbattle.ClearRoom (the owner's room
// closes; a member leaves it), and onlinebattle.GetFriendResult (the result of the battle the battle server recorded;
// a normal room's players each pay fr_ticket or fr_coin, a treat room's owner pays ft_ticket or ft_coin for all).
// The room's pass code is its group's key on the matching server.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		private const int FRIEND_MAX_LEVEL = 1;
		private static readonly int[] FRIEND_MAPS = { 0, 1 };	// 選べるステージ(NStage のシチュエーションID. 0 はランダム)

		private readonly Dictionary<string, FriendRoom> m_friendRooms = new Dictionary<string, FriendRoom>();	// 部屋番号ごと

		private class FriendRoom
		{
			public string passPhrase;
			public uint passCode;
			public bool isTreat;
			public Player owner;
		}

		partial void AddFriendCommands()
		{
			m_sessionCommands["friendbattle.CreateRoom"] = CreateFriendRoom;
			m_sessionCommands["friendbattle.GetRoom"] = GetFriendRoom;
			m_sessionCommands["friendbattle.ClearRoom"] = ClearFriendRoom;
			m_sessionCommands["onlinebattle.GetFriendResult"] = GetFriendResult;
		}

		/// <summary>Whether a friend room with this pass code is open (the matching server enters only those)</summary>
		public bool IsFriendRoomOpen(uint passCode)
		{
			lock (m_friendRooms)
			{
				foreach (FriendRoom room in m_friendRooms.Values)
				{
					if (room.passCode == passCode) { return true; }
				}
				return false;
			}
		}

		// フレンド対戦は com_friend_uls のステージをクリアしてから. 作る人は参加料を払えること
		private Dictionary<string, object> CreateFriendRoom(Player player, Dictionary<string, string> p)
		{
			bool isTreat = Int(p, "is_treat", 0) != 0;
			if (player.lastUnlockedStage <= (int)SERVER_PARAMS["com_friend_uls"])
			{
				return Error(ResultCode.USER_ERROR, "NOT_UNLOCKED", "フレンド対戦はまだ遊べません。", "last_unlocked_stage: " + player.lastUnlockedStage);
			}
			if (!CanPayFriendBattle(player, isTreat ? "ft" : "fr"))
			{
				return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_COIN", "コインが足りません。", "coin: " + player.coin);
			}
			lock (m_friendRooms)
			{
				LeaveFriendRoom(player);
				FriendRoom room = new FriendRoom { isTreat = isTreat, owner = player };
				do
				{
					room.passCode = (uint)m_random.Next(10000000, 100000000);
					room.passPhrase = room.passCode.ToString();
				} while (m_friendRooms.ContainsKey(room.passPhrase));
				m_friendRooms[room.passPhrase] = room;
				player.friendRoom = room.passPhrase;
				return Ok(new Dictionary<string, object> { { "command_result", ExportRoom(room, player) } });
			}
		}

		// 部屋番号の部屋に入る. 参加料を払えるかは部屋を見たクライアントが確かめる(おごり部屋は払わない)
		private Dictionary<string, object> GetFriendRoom(Player player, Dictionary<string, string> p)
		{
			string passPhrase = (Get(p, "pass_phrase") ?? string.Empty).Trim();
			lock (m_friendRooms)
			{
				FriendRoom room;
				if (!m_friendRooms.TryGetValue(passPhrase, out room))
				{
					return Error(ResultCode.USER_ERROR, "ROOM_NOT_FOUND", "その部屋番号の部屋はありません。", "pass_phrase: " + passPhrase);
				}
				if (room.owner != player)
				{
					LeaveFriendRoom(player);
				}
				player.friendRoom = room.passPhrase;
				return Ok(new Dictionary<string, object> { { "command_result", ExportRoom(room, player) } });
			}
		}

		private Dictionary<string, object> ClearFriendRoom(Player player, Dictionary<string, string> p)
		{
			lock (m_friendRooms)
			{
				LeaveFriendRoom(player);
			}
			return Ok(new Dictionary<string, object>());
		}

		// 部屋を出る. 作った人が出たら部屋はなくなる
		private void LeaveFriendRoom(Player player)
		{
			FriendRoom room;
			if (player.friendRoom != null && m_friendRooms.TryGetValue(player.friendRoom, out room) && room.owner == player)
			{
				m_friendRooms.Remove(room.passPhrase);
			}
			player.friendRoom = null;
		}

		// 参加料: チケット(fr_ticket / ft_ticket)があればチケット、なければコイン(fr_coin / ft_coin)
		private static bool CanPayFriendBattle(Player player, string kind)
		{
			return player.friendTicket >= (int)SERVER_PARAMS[kind + "_ticket"] || player.coin >= (int)SERVER_PARAMS[kind + "_coin"];
		}

		private static void PayFriendBattle(Player player, string kind)
		{
			if (player.friendTicket >= (int)SERVER_PARAMS[kind + "_ticket"])
			{
				player.friendTicket -= (int)SERVER_PARAMS[kind + "_ticket"];
			}
			else
			{
				player.coin = Math.Max(0, player.coin - (int)SERVER_PARAMS[kind + "_coin"]);
			}
		}

		private Dictionary<string, object> ExportRoom(FriendRoom room, Player player)
		{
			Avatar avatar = room.owner.avatars.Find(a => a.selected) ?? room.owner.avatars[0];
			return new Dictionary<string, object> {
				{ "lobby_host", "127.0.0.1" }, { "lobby_port", (int)m_matchingServer.Port },
				{ "pass_code", (long)room.passCode }, { "pass_phrase", room.passPhrase },
				{ "is_treat", room.isTreat ? 1 : 0 }, { "are_you_owner", room.owner == player ? 1 : 0 },
				{ "maps", new List<object>(Array.ConvertAll(FRIEND_MAPS, m => (object)m)) }, { "max_level", FRIEND_MAX_LEVEL },
				{ "owner_name", room.owner.nickname }, { "owner_asset_id", avatar.assetId },
			};
		}

		// フレンド対戦の結果: 対戦相手の一覧. 参加料はここで払う
		private Dictionary<string, object> GetFriendResult(Player player, Dictionary<string, string> p)
		{
			ulong roomId = player.battleRoomId;
			List<BattleRecord> records;
			lock (m_battles)
			{
				if (!m_battles.TryGetValue(roomId, out records) || !records.Exists(r => r.player == player))
				{
					return Error(ResultCode.USER_ERROR, "RESULT_NOT_FOUND", "対戦の結果がありません。", "room_id: " + roomId);
				}
			}
			lock (m_friendRooms)
			{
				FriendRoom room;
				m_friendRooms.TryGetValue(player.friendRoom ?? string.Empty, out room);
				if (room == null || !room.isTreat)
				{
					PayFriendBattle(player, "fr");
				}
				else if (room.owner == player)
				{
					PayFriendBattle(player, "ft");
				}
			}
			player.battleRoomId = 0;
			List<object> users = new List<object>();
			foreach (BattleRecord record in records)
			{
				users.Add(record.Export());
			}
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "friend_battle_users", users } } },
			});
		}
	}
}
