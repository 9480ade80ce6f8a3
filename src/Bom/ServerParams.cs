/*
 * Holds server-tuned game numbers as plain public fields and fills them from a decoded key/value
 * dictionary. ExecuteImportDictionary maps each snake_case server key to one field through the
 * base-class TryImport helpers, which take the field by ref and write into it directly, and then
 * hands the same dictionary to the base class. ExecuteClear puts the fields back to their zero
 * values. Both overrides list the same fields in the same order, so a new parameter needs a field,
 * an import line and a reset line.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// サーバーが決めるゲームのパラメータ(価格、必要数、解放条件).
	/// *Uls はアンロックされるステージ、*Ull はアンロックされるレベル.
	/// </summary>
	[System.Serializable]
	public class ServerParams : ServerDataBase
	{
		/// <summary>
		/// The int fields below hold the raw numbers from the server; nothing in this class checks
		/// their range, so callers see the imported value, or 0 after a clear.
		/// </summary>
		public int heartDiamond;
		public int continueDiamond;
		public int onCoin;
		public int frCoin;
		public int ftCoin;
		public int onTicket;
		public int frTicket;
		public int ftTicket;
		public int bonusStageMax;
		public int bonusStageStar;
		public int fortuneCoin;
		public int adPopupFlag;
		public int adAlwazeWhenNoexist;
		public int onOstage2Rank;
		public int comAdUls;
		public int comFriendUls;
		public int comOnlineUls;
		public int comSlotUls;
		public int comGlassesUls;
		public int comBarrierUls;
		public int comFireRadarUls;
		public int comKickUls;
		public int comGloveUls;
		public int comWallThroughUls;
		public int comBombThroughUls;
		public int comSkulUls;
		public int onKickUll;
		public int onGloveUll;
		public int onWallThroughUll;
		public int onBombThroughUll;
		public int onSkulUll;
		public int onFireRadarUll;
		public bool urlSchemeEnable;
		/// <summary>
		/// ExecuteClear empties this dictionary in place instead of replacing it, but the import
		/// passes it by ref, so an import may swap in another instance.
		/// </summary>
		public Dictionary<string, int> itemLimit = new Dictionary<string, int>();	// アイテムID(文字列)ごとの所持上限

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "heart_diamond", ref heartDiamond);
			TryImportInt(dict, "continue_diamond", ref continueDiamond);
			TryImportInt(dict, "on_coin", ref onCoin);
			TryImportInt(dict, "fr_coin", ref frCoin);
			TryImportInt(dict, "ft_coin", ref ftCoin);
			TryImportInt(dict, "on_ticket", ref onTicket);
			TryImportInt(dict, "fr_ticket", ref frTicket);
			TryImportInt(dict, "ft_ticket", ref ftTicket);
			TryImportInt(dict, "bonus_stage_max", ref bonusStageMax);
			TryImportInt(dict, "bonus_stage_star", ref bonusStageStar);
			TryImportInt(dict, "fortune_coin", ref fortuneCoin);
			TryImportInt(dict, "ad_popup_flag", ref adPopupFlag);
			TryImportInt(dict, "ad_alwaze_when_noexist", ref adAlwazeWhenNoexist);
			TryImportInt(dict, "on_ostage2_rank", ref onOstage2Rank);
			TryImportInt(dict, "com_ad_uls", ref comAdUls);
			TryImportInt(dict, "com_friend_uls", ref comFriendUls);
			TryImportInt(dict, "com_online_uls", ref comOnlineUls);
			TryImportInt(dict, "com_slot_uls", ref comSlotUls);
			TryImportInt(dict, "com_glasses_uls", ref comGlassesUls);
			TryImportInt(dict, "com_barrier_uls", ref comBarrierUls);
			TryImportInt(dict, "com_fire_radar_uls", ref comFireRadarUls);
			TryImportInt(dict, "com_kick_uls", ref comKickUls);
			TryImportInt(dict, "com_glove_uls", ref comGloveUls);
			TryImportInt(dict, "com_wall_through_uls", ref comWallThroughUls);
			TryImportInt(dict, "com_bomb_through_uls", ref comBombThroughUls);
			TryImportInt(dict, "com_skul_uls", ref comSkulUls);
			TryImportInt(dict, "on_kick_ull", ref onKickUll);
			TryImportInt(dict, "on_glove_ull", ref onGloveUll);
			TryImportInt(dict, "on_wall_through_ull", ref onWallThroughUll);
			TryImportInt(dict, "on_bomb_through_ull", ref onBombThroughUll);
			TryImportInt(dict, "on_skul_ull", ref onSkulUll);
			TryImportInt(dict, "on_fire_radar_ull", ref onFireRadarUll);
			TryImportBool(dict, "url_scheme_enable", ref urlSchemeEnable);
			TryImportIntDictionary(dict, "item_limit", ref itemLimit, true);

			// Runs after this class's own keys, so the base class handles the same dictionary once
			// these fields are set.
			base.ExecuteImportDictionary(dict);
		}

		/// <summary>
		/// Resets each imported value to its default (0, false, empty dictionary) and then lets the
		/// base class clear its own state.
		/// </summary>
		protected override void ExecuteClear()
		{
			heartDiamond = 0;
			continueDiamond = 0;
			onCoin = 0;
			frCoin = 0;
			ftCoin = 0;
			onTicket = 0;
			frTicket = 0;
			ftTicket = 0;
			bonusStageMax = 0;
			bonusStageStar = 0;
			fortuneCoin = 0;
			adPopupFlag = 0;
			adAlwazeWhenNoexist = 0;
			onOstage2Rank = 0;
			comAdUls = 0;
			comFriendUls = 0;
			comOnlineUls = 0;
			comSlotUls = 0;
			comGlassesUls = 0;
			comBarrierUls = 0;
			comFireRadarUls = 0;
			comKickUls = 0;
			comGloveUls = 0;
			comWallThroughUls = 0;
			comBombThroughUls = 0;
			comSkulUls = 0;
			onKickUll = 0;
			onGloveUll = 0;
			onWallThroughUll = 0;
			onBombThroughUll = 0;
			onSkulUll = 0;
			onFireRadarUll = 0;
			urlSchemeEnable = false;
			itemLimit.Clear();

			base.ExecuteClear();
		}
	}
}
