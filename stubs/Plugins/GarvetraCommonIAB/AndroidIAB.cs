// Stand-in for the studio's in-app billing plugin GarvetraCommonIAB (AndroidIAB, Result, ProductInfo, Purchase),
// written from the game's callers. Nothing is ever paid: payments can be made and item details come back for the
// ids asked that the store lists (with the price it shows), but a purchase answers not successful, and the inventory
// is empty unless a test puts a purchase in (AddToInventory). Answers come on the next frame.
using System;
using System.Collections.Generic;
using MiniJSON;
using Plugins;
using UnityEngine;

namespace GarvetraCommonIAB
{
	public class Result
	{
		readonly bool m_success;

		internal Result(bool success) { m_success = success; }

		public bool isSuccess() { return m_success; }
	}

	public class ProductInfo
	{
		public string productId;
		public string displayedPrice = string.Empty;
	}

	public class Purchase
	{
		readonly string m_receipt;
		readonly string m_signature;

		public Purchase(string receipt, string signature) { m_receipt = receipt; m_signature = signature; }

		/// <summary>JSON with "receipt" and "signature".</summary>
		public string getReceipt()
		{
			return Json.Serialize(new Dictionary<string, object> { { "receipt", m_receipt }, { "signature", m_signature } });
		}
	}

	public static class AndroidIAB
	{
		static readonly List<Purchase> s_inventory = new List<Purchase>();

		// the store's listing of the game's products (as set in the store's console): product id, the price it shows
		static readonly Dictionary<string, string> s_prices = new Dictionary<string, string> {
			{ "bom.diamond.10", "¥120" }, { "bom.diamond.50", "¥600" }, { "bom.diamond.100", "¥1,200" },
		};

		public static bool canMakePayment() { return true; }

		public static void getItemDetails(string[] productIds, Action<Result, List<ProductInfo>> callback)
		{
			var list = new List<ProductInfo>();
			foreach (string id in productIds)
			{
				if (s_prices.ContainsKey(id)) { list.Add(new ProductInfo { productId = id, displayedPrice = s_prices[id] }); }
			}
			NativeCallbacks.Post(() => callback(new Result(true), list));
		}

		public static void buyItem(ProductInfo product, string developerPayload, Action<Result, Purchase> callback)
		{
			Debug.Log("AndroidIAB: purchase of " + product.productId + " not made (nothing is paid here)");
			NativeCallbacks.Post(() => callback(new Result(false), null));
		}

		public static void consumeItem(Purchase purchase, Action<Result, Purchase> callback)
		{
			bool owned = s_inventory.Remove(purchase);
			NativeCallbacks.Post(() => callback(new Result(owned), purchase));
		}

		public static void getInventory(Action<Result, List<Purchase>> callback)
		{
			var list = new List<Purchase>(s_inventory);
			NativeCallbacks.Post(() => callback(new Result(true), list));
		}

		/// <summary>For tests: puts a purchase in the inventory, as a purchase left unconsumed.</summary>
		public static void AddToInventory(Purchase purchase) { s_inventory.Add(purchase); }
	}
}
