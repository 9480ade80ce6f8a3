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
			new[] { Player.GIFT_GLASSES, 7, 3 },
			new[] { Player.GIFT_BARRIER, 7, 3 },
			new[] { Player.GIFT_SPECIAL_SLOT_TICKET, 7, 3 },
			new[] { Player.GIFT_ONLINE_BATTLE_TICKET, 9, 5 },
			new[] { Player.GIFT_FRIEND_BATTLE_TICKET, 9, 5 },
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

		// 広告の出し方: AD_LOCATION の名前ごとに rate(何回に 1 回), 動画ならもらえるアイテム
		private static readonly object[][] AD_SETTINGS = {
			new object[] { "AdPopup", 1, 0 },
			new object[] { "AdResultOut", 3, 0 },
			new object[] { "AdFriendsOut", 3, 0 },
			new object[] { "AdSingleToHome", 3, 0 },
			new object[] { "AdLoginSlot", 1, 0 },
			new object[] { "AdSingleHeart", 1, Player.GIFT_HEART },
			new object[] { "AdSingleStart", 1, Player.GIFT_GLASSES },
			new object[] { "AdSingleItem", 1, Player.GIFT_BARRIER },
			new object[] { "AdSingleResult", 1, Player.GIFT_COIN },
			new object[] { "AdOnlineStart", 1, Player.GIFT_ONLINE_BATTLE_TICKET },
			new object[] { "AdOnlineItem", 1, Player.GIFT_SPECIAL_SLOT_TICKET },
			new object[] { "AdFriendsStart", 1, Player.GIFT_FRIEND_BATTLE_TICKET },
		};

		partial void AddShopCommands()
		{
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
					{ "rate", ad[1] }, { "cnt", 0 }, { "enable", 1 }, { "limit_over", 0 }, { "item_id", ad[2] },
					{ "type", new List<object> { new Dictionary<string, object> { { "type_name", "AdMob" }, { "type_rate", 100 } } } },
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

		private static Dictionary<string, object> ProfileReply(Player player)
		{
			return Ok(new Dictionary<string, object> { { "user_profile_data", player.ExportProfile(RankingExpire()) } });
		}
	}
}
