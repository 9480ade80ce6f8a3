// The stand-in for the game's server: the shops and the ads. The item shop's prices and counts (shop_item_list),
// the diamond shop's billing items, the ads' settings per location (ad_display_settings, with the item a video gives)
// and the login bonus are kept here only, and each command answers from them and the player's state.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		// アイテムショップ: item_id, ダイヤの価格, 個数
		private static readonly int[][] SHOP_ITEMS = {
			new[] { Player.ITEM_GLASSES, 7, 3 },
			new[] { Player.ITEM_BARRIER, 7, 3 },
			new[] { Player.ITEM_SPECIAL_SLOT_TICKET, 7, 3 },
			new[] { Player.ITEM_ONLINE_BATTLE_TICKET, 9, 5 },
			new[] { Player.ITEM_FRIEND_BATTLE_TICKET, 9, 5 },
		};

		// ダイヤショップ: billing_item_id, product_id, 名前, 有償ダイヤ, おまけの無償ダイヤ
		private static readonly object[][] BILLING_ITEMS = {
			new object[] { 1, "bom.diamond.10", "ダイヤ10個", 10, 0 },
			new object[] { 2, "bom.diamond.50", "ダイヤ50個", 50, 5 },
			new object[] { 3, "bom.diamond.100", "ダイヤ100個", 100, 20 },
		};

		// 年齢の区分(BeginBill の age_category): 1 = 15 歳以下, 2 = 18 歳未満, 3 = それ以上
		private const int AGE_CATEGORY_MAX = 3;
		private const int BEGIN_BILL_NEED_AGE = 1;	// BeginBill.errorCode: 年齢の入力が要る

		// 広告の出し方: AD_LOCATION の名前ごとに rate(インタースティシャルは何回に 1 回、バナーと動画は出す % ), 動画ならもらえるアイテム,
		// 広告の種類(ADTypeData.ADType)
		private static readonly object[][] AD_SETTINGS = {
			new object[] { "AdPopup", 1, 0, "Applilink_interstitial" },
			new object[] { "AdBannerMin", 100, 0, "AdMob_banner" },
			new object[] { "AdInterstitialMin", 1, 0, "AdMob_interstitial" },
			new object[] { "AdResultOut", 3, 0, "AdMob_interstitial" },
			new object[] { "AdOnlineOut", 3, 0, "AdMob_interstitial" },
			new object[] { "AdOnlineToHome", 3, 0, "AdMob_interstitial" },
			new object[] { "AdShugyoToHome", 3, 0, "AdMob_interstitial" },
			new object[] { "AdFriendsOut", 3, 0, "AdMob_interstitial" },
			new object[] { "AdSingleToHome", 3, 0, "AdMob_interstitial" },
			new object[] { "AdLoginSlot", 100, 0, "AdMob_video" },
			new object[] { "AdSingleHeart", 100, Player.ITEM_HEART, "AdMob_video" },
			new object[] { "AdSingleStart", 100, Player.ITEM_GLASSES, "AdMob_video" },
			new object[] { "AdSingleItem", 100, Player.ITEM_BARRIER, "AdMob_video" },
			new object[] { "AdSingleResult", 100, Player.ITEM_HEART, "AdMob_video" },
			new object[] { "AdSingleResultGolden", 100, Player.ITEM_SPECIAL_SLOT_TICKET, "AdMob_video" },
			new object[] { "AdOnlineStart", 100, Player.ITEM_ONLINE_BATTLE_TICKET, "AdMob_video" },
			new object[] { "AdOnlineItem", 100, Player.ITEM_SPECIAL_SLOT_TICKET, "AdMob_video" },
			new object[] { "AdFriendsStart", 100, Player.ITEM_FRIEND_BATTLE_TICKET, "AdMob_video" },
		};

		// インタースティシャルの数えはじめ(cnt): rate - 1 から数えて、最初の 1 回目から出す
		private static int FirstCount(object[] ad)
		{
			return ((string)ad[3]).EndsWith("_interstitial") ? (int)ad[1] - 1 : 0;
		}

		// ログインボーナス: 続けてログインした日数(1 日目から、7 日で一巡)ごとのコイン、動画を見るともらえるアイテムと個数
		private static readonly int[][] LOGIN_BONUS = {
			new[] { 100, Player.ITEM_GLASSES, 1 },
			new[] { 100, Player.ITEM_BARRIER, 1 },
			new[] { 150, Player.ITEM_SPECIAL_SLOT_TICKET, 1 },
			new[] { 150, Player.ITEM_GLASSES, 2 },
			new[] { 200, Player.ITEM_BARRIER, 2 },
			new[] { 200, Player.ITEM_SPECIAL_SLOT_TICKET, 2 },
			new[] { 300, Player.ITEM_DIA_FREE, 5 },
		};

		// ログインスロット(1 日 1 回、動画を見るともう 1 回): スロットアイテム ID(10 以下ははずれ. 14 はバトルのスロットのコイン)、アイテムと個数
		private static readonly int[][] LOGIN_SLOT = {
			new[] { 14, Player.ITEM_COIN, 100 },
			new[] { 15, Player.ITEM_DIA_FREE, 1 },
			new[] { 16, Player.ITEM_HEART, 1 },
			new[] { 17, Player.ITEM_GLASSES, 1 },
			new[] { 18, Player.ITEM_BARRIER, 1 },
			new[] { 19, Player.ITEM_SPECIAL_SLOT_TICKET, 1 },
		};

		// NotifyData
		private const int NOTIFY_LOGIN_BONUS = 6;
		private const int NOTIFY_LOGIN_SLOT = 12;
		private const int NOTIFY_PLACE_HOME = 1;

		partial void AddShopCommands()
		{
			// その日の最初のホームで、ログインボーナスとログインスロットを知らせる
			Func<Player, Dictionary<string, string>, Dictionary<string, object>> getData = m_sessionCommands["home.GetData"];
			m_sessionCommands["home.GetData"] = (player, p) => AddLoginNotifies(player, getData(player, p));
			m_sessionCommands["ad.LoginBonus"] = LoginBonus;
			m_sessionCommands["ad.LoginSlot"] = LoginSlot;
			m_sessionCommands["ad.Recognize"] = Recognize;
			m_sessionCommands["shop.BuyItem"] = BuyItem;
			m_sessionCommands["shop.GetBillingItemList"] = GetBillingItemList;
			m_sessionCommands["shop.BeginBill"] = BeginBill;
			m_sessionCommands["shop.EndBill"] = EndBill;
			m_sessionCommands["profile.FillHeart"] = FillHeart;
		}

		private static List<object> ShopItemList()
		{
			List<object> list = new List<object>();
			foreach (int[] item in SHOP_ITEMS)
			{
				list.Add(new Dictionary<string, object> { { "item_id", item[0] }, { "vm_price", item[1] }, { "amount", item[2] } });
			}
			return list;
		}

		private static Dictionary<string, object> AdDisplaySettings()
		{
			Dictionary<string, object> settings = new Dictionary<string, object>();
			foreach (object[] ad in AD_SETTINGS)
			{
				settings[(string)ad[0]] = new Dictionary<string, object> {
					{ "rate", ad[1] }, { "cnt", FirstCount(ad) }, { "enable", true }, { "limit_over", false }, { "item_id", ad[2] },
					{ "type", new List<object> { new Dictionary<string, object> { { "type_name", ad[3] }, { "type_rate", 100 } } } },
				};
			}
			return settings;
		}

		// ダイヤでアイテムを買う
		private Dictionary<string, object> BuyItem(Player player, Dictionary<string, string> p)
		{
			int itemId;
			int.TryParse(Get(p, "item_id"), out itemId);
			int[] item = Array.Find(SHOP_ITEMS, i => i[0] == itemId);
			if (item == null)
			{
				return Error(ResultCode.USER_ERROR, "NO_SHOP_ITEM", "このアイテムは売っていません。", "item_id: " + itemId);
			}
			if (!player.UseDiamond(item[1]))
			{
				return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_DIAMOND", "ダイヤが足りません。", "item_id: " + itemId);
			}
			player.AddItem(itemId, item[2]);
			return ProfileReply(player);
		}

		// ダイヤでハートを満タンにする
		private Dictionary<string, object> FillHeart(Player player, Dictionary<string, string> p)
		{
			int price = (int)SERVER_PARAMS["heart_diamond"];
			if (!player.UseDiamond(price))
			{
				return Error(ResultCode.USER_ERROR, "NOT_ENOUGH_DIAMOND", "ダイヤが足りません。", "heart_diamond: " + price);
			}
			player.FillHeart(Now());
			return ProfileReply(player);
		}

		private Dictionary<string, object> GetBillingItemList(Player player, Dictionary<string, string> p)
		{
			List<object> list = new List<object>();
			foreach (object[] item in BILLING_ITEMS)
			{
				list.Add(new Dictionary<string, object> {
					{ "billing_item_id", item[0] }, { "product_id", item[1] }, { "name", item[2] }, { "description", string.Empty },
					{ "vm_paid_point", item[3] }, { "vm_free_point", item[4] }, { "asset_id", 0 },
				});
			}
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> { { "billing_item_list", list } } },
			});
		}

		// 課金の始まり: 年齢が分からなければ error_cd で聞き返し、分かればタグを出す
		private Dictionary<string, object> BeginBill(Player player, Dictionary<string, string> p)
		{
			int billItemId;
			int ageCategory;
			int.TryParse(Get(p, "bill_item_id"), out billItemId);
			int.TryParse(Get(p, "age_category"), out ageCategory);
			if (Array.Find(BILLING_ITEMS, i => (int)i[0] == billItemId) == null)
			{
				return Error(ResultCode.USER_ERROR, "NO_BILLING_ITEM", "このダイヤは売っていません。", "bill_item_id: " + billItemId);
			}
			if (ageCategory > 0 && ageCategory <= AGE_CATEGORY_MAX)
			{
				player.ageCategory = ageCategory;
			}
			if (player.ageCategory == 0)
			{
				return Ok(new Dictionary<string, object> {
					{ "command_result", new Dictionary<string, object> { { "error_cd", BEGIN_BILL_NEED_AGE } } },
				});
			}
			string tag = NewId();
			player.billTags[tag] = billItemId;
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> {
					{ "error_cd", 0 }, { "age_category", player.ageCategory }, { "billing_amount", 0 }, { "tag", tag },
				} },
			});
		}

		// 課金の終わり: レシートの商品のダイヤを足す. 同じレシートは一度だけ
		private Dictionary<string, object> EndBill(Player player, Dictionary<string, string> p)
		{
			string receipt = Get(p, "receipt") ?? string.Empty;
			object[] item = Array.Find(BILLING_ITEMS, i => (string)i[1] == ReceiptProductId(receipt));
			if (item == null)
			{
				return Error(ResultCode.USER_ERROR, "INVALID_RECEIPT", "購入の記録を確認できませんでした。", "receipt: " + receipt);
			}
			if (player.receipts.Contains(receipt))
			{
				return Error(ResultCode.USER_ERROR, "USED_RECEIPT", "この購入はすでに反映されています。", "receipt: " + receipt);
			}
			player.receipts.Add(receipt);
			player.billTags.Remove(Get(p, "tag") ?? string.Empty);
			player.diamondPaid += (int)item[3];
			player.diamondFree += (int)item[4];
			return ProfileReply(player);
		}

		// レシート(ストアの購入記録の JSON)の productId
		private static string ReceiptProductId(string receipt)
		{
			try
			{
				using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(receipt))
				{
					return Text(document.RootElement, "productId");
				}
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		// 前にログインした日の次の日からログインボーナス(登録した日は無し). 日付は UTC
		private Dictionary<string, object> AddLoginNotifies(Player player, Dictionary<string, object> reply)
		{
			long today = Now() / (24 * 60 * 60);
			if (player.loginDay == 0)
			{
				player.loginDay = today;	// 登録した日
			}
			if (today <= player.loginDay || (int)reply["resultCode"] != (int)ResultCode.OK)
			{
				return reply;
			}
			player.loginDays = (today == player.loginDay + 1) ? player.loginDays + 1 : 1;
			player.loginDay = today;
			int[] bonus = LOGIN_BONUS[(player.loginDays - 1) % LOGIN_BONUS.Length];
			player.AddItem(Player.ITEM_COIN, bonus[0]);
			int[] slot = LOGIN_SLOT[m_random.Next(LOGIN_SLOT.Length)];
			player.AddItem(slot[1], slot[2]);
			player.loginSlotItem = slot[0];
			Dictionary<string, object> result = (Dictionary<string, object>)reply["result"];
			result["notify_list"] = new List<object> {
				Notify(1, NOTIFY_LOGIN_BONUS, 0, bonus[0].ToString()),
				Notify(2, NOTIFY_LOGIN_SLOT, slot[0], SlotMessage(slot[1], slot[2])),
			};
			if (result.ContainsKey("user_profile_data"))
			{
				result["user_profile_data"] = player.ExportProfile(RankingExpire());
			}
			return reply;
		}

		private static Dictionary<string, object> Notify(int id, int type, int assetId, string message)
		{
			return new Dictionary<string, object> {
				{ "notify_id", id }, { "notify_type", type }, { "asset_id", assetId }, { "place", NOTIFY_PLACE_HOME },
				{ "title", string.Empty }, { "message", message },
			};
		}

		private static string SlotMessage(int itemId, int quantity)
		{
			return ITEM_NAMES[itemId] + "を" + quantity + "ゲット！";
		}

		private static readonly Dictionary<int, string> ITEM_NAMES = new Dictionary<int, string> {
			{ Player.ITEM_DIA_FREE, "ダイヤ" }, { Player.ITEM_COIN, "コイン" }, { Player.ITEM_HEART, "ボムハート" },
			{ Player.ITEM_GLASSES, "グラス" }, { Player.ITEM_BARRIER, "バリアスーツ" }, { Player.ITEM_SPECIAL_SLOT_TICKET, "スペシャルスロット" },
		};

		// ログインボーナスの動画を見たあと: 続けた日数のアイテム(その日 1 回)
		private Dictionary<string, object> LoginBonus(Player player, Dictionary<string, string> p)
		{
			if (player.loginDays <= 0 || player.loginBonusAdDay == player.loginDay)
			{
				return Error(ResultCode.USER_ERROR, "LOGIN_BONUS_RECEIVED", "今日のボーナスは受け取りました。", "login_day: " + player.loginDay);
			}
			player.loginBonusAdDay = player.loginDay;
			int[] bonus = LOGIN_BONUS[(player.loginDays - 1) % LOGIN_BONUS.Length];
			player.AddItem(bonus[1], bonus[2]);
			return LoginSlotReply(player, bonus[1], bonus[1], bonus[2]);
		}

		// ログインスロットの動画を見たあと: もう 1 回(その日 1 回). without_item_no の揃ったアイテムは出ない
		private Dictionary<string, object> LoginSlot(Player player, Dictionary<string, string> p)
		{
			if (player.loginSlotItem == 0 || player.loginSlotAdDay == player.loginDay)
			{
				return Error(ResultCode.USER_ERROR, "LOGIN_SLOT_PLAYED", "今日のスロットは回しました。", "login_day: " + player.loginDay);
			}
			int withoutItemNo;
			int.TryParse(Get(p, "without_item_no"), out withoutItemNo);
			List<int[]> slots = new List<int[]>(Array.FindAll(LOGIN_SLOT, s => s[0] != withoutItemNo));
			int[] slot = slots[m_random.Next(slots.Count)];
			player.loginSlotAdDay = player.loginDay;
			player.AddItem(slot[1], slot[2]);
			return LoginSlotReply(player, slot[0], slot[1], slot[2]);
		}

		// item_no: ログインボーナスはアイテム、ログインスロットはスロットアイテム ID
		private static Dictionary<string, object> LoginSlotReply(Player player, int itemNo, int itemId, int quantity)
		{
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> {
					{ "item_no", itemNo }, { "quantity", quantity }, { "message", SlotMessage(itemId, quantity) },
				} },
			});
		}

		// 動画広告を見たあと: その場所(zone)の設定のアイテムを 1 つ
		private Dictionary<string, object> Recognize(Player player, Dictionary<string, string> p)
		{
			string zone = Get(p, "zone") ?? string.Empty;
			object[] ad = Array.Find(AD_SETTINGS, a => (string)a[0] == zone);
			if (ad == null || (int)ad[2] == 0)
			{
				return Error(ResultCode.USER_ERROR, "NO_AD_REWARD", "この広告の報酬はありません。", "zone: " + zone);
			}
			player.AddItem((int)ad[2], 1);
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> {
					{ "reward_items", new List<object> { new Dictionary<string, object> { { "item_id", ad[2] }, { "quantity", 1 } } } },
				} },
			});
		}

		private static Dictionary<string, object> ProfileReply(Player player)
		{
			return Ok(new Dictionary<string, object> { { "user_profile_data", player.ExportProfile(RankingExpire()) } });
		}
	}
}
