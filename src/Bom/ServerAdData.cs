/*
 * Holds where to fetch the ad asset bundles and one AdDisplayData per named ad placement.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// 広告の設定(広告アセットバンドルの取得先と、広告表示位置ごとの表示設定).
	/// </summary>
	[System.Serializable]
	public class ServerAdData : ServerDataBase
	{
		public string adAssetBundlesUrl = string.Empty;
		public Dictionary<string, AdDisplayData> adDisplaySettings = new Dictionary<string, AdDisplayData>();	// BomType.AD_LOCATION の名前ごと

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			TryImportString(dict, "ad_asset_bundles_url", ref adAssetBundlesUrl);

			object obj;
			// The settings are keyed by arbitrary names, so they are walked by hand instead of
			// through a fixed-key helper. A missing or non-object value leaves the current
			// dictionary untouched.
			var settings = dict.TryGetValue("ad_display_settings", out obj) ? obj as IDictionary<string, object> : null;
			if (settings != null)
			{
				adDisplaySettings.Clear();
				foreach (var pair in settings)
				{
					// Starting from null makes TryImportObject create a new AdDisplayData for each
					// entry; entries whose value is neither an object nor an array are left out.
					AdDisplayData data = null;
					if (TryImportObject<AdDisplayData>(settings, pair.Key, ref data))
					{
						adDisplaySettings[pair.Key] = data;
					}
				}
			}

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			adAssetBundlesUrl = string.Empty;
			adDisplaySettings.Clear();

			base.ExecuteClear();
		}
	}
}
