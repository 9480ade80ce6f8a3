/*
 * Keeps system-level values from the server, such as the terms version, the service-close flag and
 * the asset bundle location, version and size. Import reads each key into its field and then
 * defers to the base class, and clear restores zeros, false and empty strings. The document URLs
 * are private and reachable only through the getter methods, while the other values are public
 * fields.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// サーバーのシステム情報(system.GetSystemInfo など).
	/// </summary>
	[System.Serializable]
	public class ServerSystemData : ServerDataBase
	{
		public int aggver;					// 利用規約のバージョン
		public bool isAr;					// 審査中
		public int serviceCloseFlag;		// 1:ショップ終了 2:サービス終了
		public string storeUrl = string.Empty;
		public string officialUrl = string.Empty;
		public string assetBundlesUrl = string.Empty;
		public string assetBundlesVer = string.Empty;
		public long assetBundlesSize;
		/// <summary>
		/// These strings start as string.Empty and ExecuteClear restores string.Empty, so the
		/// getters return an empty string rather than null before any import.
		/// </summary>
		private string eulaUrl = string.Empty;
		private string licenceUrl = string.Empty;
		private string shikinUrl = string.Empty;
		private string diamondUrl = string.Empty;
		private string googleAnalyticsUrl = string.Empty;

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportInt(dict, "aggver", ref aggver);
			TryImportBool(dict, "is_ar", ref isAr);
			TryImportInt(dict, "service_close_flag", ref serviceCloseFlag);
			TryImportString(dict, "store_url", ref storeUrl);
			TryImportString(dict, "official_url", ref officialUrl);
			TryImportString(dict, "asset_bundles_url", ref assetBundlesUrl);
			TryImportString(dict, "asset_bundles_ver", ref assetBundlesVer);
			// Read with the long helper to match the field type, so sizes past int.MaxValue still
			// fit.
			TryImportLong(dict, "asset_bundles_size", ref assetBundlesSize);
			TryImportString(dict, "eula_url", ref eulaUrl);
			TryImportString(dict, "licence_url", ref licenceUrl);
			TryImportString(dict, "shikin_url", ref shikinUrl);
			TryImportString(dict, "diamond_url", ref diamondUrl);
			TryImportString(dict, "google_analytics_url", ref googleAnalyticsUrl);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			aggver = 0;
			isAr = false;
			serviceCloseFlag = 0;
			storeUrl = string.Empty;
			officialUrl = string.Empty;
			assetBundlesUrl = string.Empty;
			assetBundlesVer = string.Empty;
			assetBundlesSize = 0;
			eulaUrl = string.Empty;
			licenceUrl = string.Empty;
			shikinUrl = string.Empty;
			diamondUrl = string.Empty;
			googleAnalyticsUrl = string.Empty;

			base.ExecuteClear();
		}

		public string GetEulaUrl()
		{
			return eulaUrl;
		}

		public string GetLicenceUrl()
		{
			return licenceUrl;
		}

		/// <summary>
		/// Returns the value imported from the "shikin_url" key.
		/// </summary>
		public string GetShinkinUrl()
		{
			return shikinUrl;
		}

		public string GetDiamondUrl()
		{
			return diamondUrl;
		}

		public string GetGoogleAnalyticsUrl()
		{
			return googleAnalyticsUrl;
		}
	}
}
