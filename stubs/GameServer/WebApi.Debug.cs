// The stand-in for the game's server: the debug menu's cheats (debug.*, DebugMenuSequence). Each sets or takes what
// it names in the player's state and answers the changed profile; a value the state cannot take is refused.
// And the old stage select's list (stage.GetData, ComBattleStageSelectSequenceObsolated), count stages from offset.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		partial void AddDebugCommands()
		{
			m_sessionCommands["stage.GetData"] = GetStageList;
			m_sessionCommands["debug.stage.Unlock"] = DebugStageUnlock;
			m_sessionCommands["debug.avatar.GetAll"] = DebugAvatarGetAll;
			m_sessionCommands["debug.gift.Distribute"] = DebugGiftDistribute;
			m_sessionCommands["debug.profile.ConsumeDiamond"] = DebugConsumeDiamond;
			m_sessionCommands["debug.profile.SetCoin"] = (player, p) => DebugSet(p, "value", 0, player.CoinMax, value => player.coin = value, player);
			m_sessionCommands["debug.profile.SetRareMedal"] = (player, p) => DebugSet(p, "value", 0, int.MaxValue, value => player.rareMedal = value, player);
			m_sessionCommands["debug.profile.SetStar"] = (player, p) => DebugSet(p, "value", player.bonusStarUsed, int.MaxValue, value => player.bonusStarTotal = value, player);
			m_sessionCommands["debug.profile.SetPlayerRank"] = (player, p) => DebugSet(p, "new_rank", 1, RANK_MAX, value => player.rank = value, player);
			m_sessionCommands["debug.profile.SetBattleTicket"] = (player, p) => DebugSet(p, "value", 0, int.MaxValue, value => player.battleTicket = value, player);
			m_sessionCommands["debug.profile.SetFriendTicket"] = (player, p) => DebugSet(p, "value", 0, int.MaxValue, value => player.friendTicket = value, player);
			m_sessionCommands["debug.profile.SetHeart"] = (player, p) => DebugSet(p, "value", 0, int.MaxValue, value => {
				player.heart = value;
				player.heartRestoreStart = Now();
			}, player);
		}

		// offset のステージ(0 は最初から)から count 個, 解禁済みのものだけ(一覧に鍵の印はない). 古いステージ選択は先頭のステージ ID を次の offset にする
		private Dictionary<string, object> GetStageList(Player player, Dictionary<string, string> p)
		{
			int offset = Int(p, "offset", -1);
			int count = Int(p, "count", 0);
			if (offset < 0 || offset > player.MaxStage || count <= 0)
			{
				return Error(ResultCode.USER_ERROR, "BAD_PARAMS", "ステージの情報を読めませんでした。", "offset: " + offset + ", count: " + count);
			}
			int first = Math.Max(offset, 1);
			List<object> stages = new List<object>();
			for (int stageId = first; stageId < first + count && stageId <= player.lastUnlockedStage; stageId++)
			{
				stages.Add(StageData(player, stageId));
			}
			return StageOk(player, new Dictionary<string, object> {
				{ "stage_data", stages },
				{ "unlocked_count", player.lastUnlockedStage + 1 },	// 古いステージ選択は 先頭のステージ ID + 10 < unlocked_count で次のページを出す
				{ "start_index", first },
				{ "last_unlocked", player.lastUnlockedStage },
			});
		}

		// そのステージまで開放する
		private Dictionary<string, object> DebugStageUnlock(Player player, Dictionary<string, string> p)
		{
			return DebugSet(p, "stage", 1, player.MaxStage, value => player.lastUnlockedStage = value, player);
		}

		// まだ持っていないアバターをすべて持たせる
		private Dictionary<string, object> DebugAvatarGetAll(Player player, Dictionary<string, string> p)
		{
			foreach (int avatarId in Player.AvatarIds)
			{
				if (!player.avatars.Exists(a => a.avatarId == avatarId))
				{
					player.avatars.Add(Player.NewAvatar(avatarId, Now()));
				}
			}
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportStageProfile(RankingExpire()) },
				{ "user_avatar_data", player.ExportAvatars() },
			});
		}

		// プレゼントボックスに入れる (期限なし). アバターはあるものだけ
		private Dictionary<string, object> DebugGiftDistribute(Player player, Dictionary<string, string> p)
		{
			int itemId = Int(p, "item_id", 0);
			int detailId = Int(p, "detail_id", 0);
			int quantity = Int(p, "quantity", 0);
			if (itemId <= 0 || quantity <= 0 || (itemId == Player.ITEM_AVATAR && !new List<int>(Player.AvatarIds).Contains(detailId)))
			{
				return Error(ResultCode.USER_ERROR, "BAD_GIFT", "配布できないプレゼントです。", "item_id: " + itemId + ", detail_id: " + detailId + ", quantity: " + quantity);
			}
			player.GiveGift(itemId, detailId, quantity, "デバッグ配布", Now(), 0);
			return Ok(new Dictionary<string, object> {
				{ "gift_list_data", player.ExportGifts() },
				{ "home_data", HomeData(player, RankingExpire()) },
			});
		}

		// 無償から先にダイヤを使う
		private Dictionary<string, object> DebugConsumeDiamond(Player player, Dictionary<string, string> p)
		{
			int value = Int(p, "value", -1);
			if (value < 0 || value > player.diamondFree + player.diamondPaid)
			{
				return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_DIAMOND", "ダイヤが足りません。", "value: " + Get(p, "value"));
			}
			int free = Math.Min(value, player.diamondFree);
			player.diamondFree -= free;
			player.diamondPaid -= value - free;
			return DebugOk(player);
		}

		// 範囲内の値を設定する
		private Dictionary<string, object> DebugSet(Dictionary<string, string> p, string name, int min, int max, Action<int> set, Player player)
		{
			int value = Int(p, name, min - 1);
			if (value < min || value > max)
			{
				return Error(ResultCode.USER_ERROR, "BAD_VALUE", "設定できない値です。", name + ": " + Get(p, name) + " (" + min + "-" + max + ")");
			}
			set(value);
			return DebugOk(player);
		}

		private Dictionary<string, object> DebugOk(Player player)
		{
			return Ok(new Dictionary<string, object> { { "user_profile_data", player.ExportStageProfile(RankingExpire()) } });
		}
	}
}
