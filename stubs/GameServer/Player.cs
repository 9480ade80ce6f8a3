// The stand-in for the game's server: one player's state, kept in memory, and its export in the keys
// the client's ServerData parts import (UserAuthData, UserProfileData, UserAvatarData, GiftListData, HomeData).
using System.Collections.Generic;

namespace GameServer
{
	public partial class Player
	{
		// A new player's profile
		private const int HEART_MAX = 5;
		private const int HEART_RESTORE_INTERVAL = 30 * 60;	// 秒
		private const int COIN_MAX = 99999;
		private const int START_COIN = 100;
		private const int MAX_STAGE = 200;

		public string playerId;		// 9 桁の数字(引き継ぎ画面では 3 桁ずつ "-" で区切って入力する)
		public string token;
		public string password;		// 引き継ぎパスワード(クライアントは SHA1 で送る)
		public string deviceToken = string.Empty;
		public int platform;
		public string nickname = string.Empty;

		public int rank = 1;
		public int lastUnlockedStage = 1;
		public int coin = START_COIN;
		public int heart = HEART_MAX;
		public long heartRestoreStart;
		public int diamondFree;
		public int diamondPaid;
		public int rareMedal;
		public int glasses;
		public int barrier;
		public int specialSlotTicket;
		public int battleTicket;
		public int friendTicket;

		public List<Avatar> avatars = new List<Avatar>();
		public List<Gift> gifts = new List<Gift>();
		public Dictionary<int, Achievement> achievements = new Dictionary<int, Achievement>();	// achievement_id ごと
		public HashSet<string> readNews = new HashSet<string>();

		public Player() { }	// read back from the state file

		public Player(string playerId, string token, string password, int platform, long now)
		{
			this.playerId = playerId;
			this.token = token;
			this.password = password;
			this.platform = platform;
			heartRestoreStart = now;
			// 最初のアバター(永久、使用中)
			avatars.Add(new Avatar { avatarId = 1, assetId = 0, avatarCode = "0000", selected = true });
			GiveStartGifts(now);
		}

		public Dictionary<string, object> ExportAuth()
		{
			return new Dictionary<string, object> {
				{ "token", token },
				{ "player_id", playerId },
				{ "password", password },
			};
		}

		public Dictionary<string, object> ExportProfile(long rankingExpire)
		{
			return new Dictionary<string, object> {
				{ "nickname", nickname },
				{ "rank", rank },
				{ "rank_type", RankType() },
				{ "rank_var", RankVar() },
				{ "rank_asset_id", 0 },
				{ "last_unlocked_stage", lastUnlockedStage },
				{ "max_stage", MAX_STAGE },
				{ "battle_result", battleRoomId != 0 && friendRoom == null },	// ログイン時に再送するのはオンライン対戦の結果だけ
				{ "coin", coin },
				{ "coin_max", COIN_MAX },
				{ "coin_restore_interval", 0 },
				{ "coin_restore_limit", COIN_MAX },
				{ "heart", heart },
				{ "heart_max", HEART_MAX },
				{ "heart_restore_interval", HEART_RESTORE_INTERVAL },
				{ "heart_restore_start", heartRestoreStart },
				{ "diamond", diamondFree + diamondPaid },
				{ "diamond_free", diamondFree },
				{ "diamond_paid", diamondPaid },
				{ "rare_medal", rareMedal },
				{ "glasses", glasses },
				{ "barrier", barrier },
				{ "special_slot_ticket", specialSlotTicket },
				{ "battle_ticket", battleTicket },
				{ "friend_ticket", friendTicket },
				{ "ranking_entry", bp > 0 ? 1 : 0 },
				{ "ranking_expire", rankingExpire },
			};
		}

		// カタログのすべてのアバター(持っていないものは未発見)
		public Dictionary<string, object> ExportAvatars()
		{
			List<object> list = new List<object>();
			foreach (int avatarId in AVATARS.Keys)
			{
				Avatar avatar = avatars.Find(a => a.avatarId == avatarId);
				list.Add(avatar != null ? avatar.Export() : NewAvatar(avatarId, 0).Export(false));
			}
			return new Dictionary<string, object> { { "avatar_list", list } };
		}

		public Dictionary<string, object> ExportGifts()
		{
			List<object> list = new List<object>();
			foreach (Gift gift in gifts)
			{
				list.Add(gift.Export());
			}
			return new Dictionary<string, object> { { "gift_list", list } };
		}
	}

	public class Avatar
	{
		public int avatarId;
		public int assetId;
		public string avatarCode;
		public int level = 1;
		public bool selected;
		public long expire;		// レンタルの期限(永久なら 0)

		public Dictionary<string, object> Export(bool isDiscovered = true)
		{
			AvatarMaster master = Player.Catalogue(avatarId);
			return new Dictionary<string, object> {
				{ "avatar_id", avatarId },
				{ "asset_id", assetId },
				{ "avatar_code", avatarCode },
				{ "name", master.name },
				{ "description", master.description },
				{ "skill_description", master.skillDescription },
				{ "bom_group", master.bomGroup },
				{ "rent_price_coin", master.rentPriceCoin },
				{ "rent_sec_coin", master.rentSecCoin },
				{ "rent_price_diamond", master.rentPriceDiamond },
				{ "rent_sec_diamond", master.rentSecDiamond },
				{ "is_discovered", isDiscovered },
				{ "level", level },
				{ "level_cap", level },
				{ "max_level", level },
				{ "selected", selected ? 1 : 0 },
				{ "expire", expire },
				{ "default_fire", 2 },
				{ "default_bomb", 1 },
				{ "default_speed", 1 },
				{ "max_fire", 8 },
				{ "max_bomb", 8 },
				{ "max_speed", 8 },
			};
		}
	}

	// カタログのアバター
	public class AvatarMaster
	{
		public int assetId;
		public string name;
		public int bomGroup;		// 0: ボンバー 1: 派生ボンバー 2: コラボ
		public string description;
		public string skillDescription = "なし";
		public int rentPriceCoin;
		public int rentSecCoin;
		public int rentPriceDiamond;
		public int rentSecDiamond;
	}

	public class Achievement
	{
		public int value;		// 進み具合
		public int rank;		// 達成したランク
		public int receivedRank;	// 報酬を受け取ったランク
	}

	public class Gift
	{
		public int giftId;
		public int itemId;		// BomType.GIFT.ItemID
		public int detailId;	// アバターならアバター ID
		public int amount;
		public string description = string.Empty;
		public long created;
		public long expire;

		public Dictionary<string, object> Export()
		{
			return new Dictionary<string, object> {
				{ "gift_id", giftId },
				{ "item_id", itemId },
				{ "detail_id", detailId },
				{ "amount", amount },
				{ "description", description },
				{ "created", created },
				{ "expire", expire },
			};
		}
	}
}
