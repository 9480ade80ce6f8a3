/*
 * Registers asset bundle download locations with a ResourceManager for two lists, main and ad,
 * each built from a server-supplied base URL. The hash of that URL acts as a version. When the
 * hash differs from the value saved for that list, the saved value is replaced, and for the main
 * list the whole bundle cache is cleaned first. Every list entry is then added to the manager with
 * its URL and version.
 */
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;
using System;

namespace Bom
{
    /// <summary> アセットバンドル管理
    /// </summary>
    public class BomAssetBundle : SystemBase
    {
		public BomAssetBundle()
		{
		}

        /// <summary>
        /// <para> リソースマネージャを初期化（コンストラクトタイミング）
        /// </para>
        /// </summary>
		public static void InitializeResourceManager( ResourceManager rm )
		{
			// 全部クリア
			rm.ClearAssetBundleInfo();

			UpdateResourceManagerForMain( rm );
			UpdateResourceManagerForAd( rm );
		}

		public static void UpdateResourceManagerForMain( ResourceManager rm )
		{
			string baseURL = BomGameEngine.GetCommonWork().ServerData.serverSystemData.assetBundlesUrl;
			UpdateResourceManager( rm, baseURL, false );

			// The server's bundle version string is saved as the resource token only after the
			// main entries have been registered.
			string token = BomGameEngine.GetCommonWork().ServerData.serverSystemData.assetBundlesVer;
			SaveData sd = BomGameEngine.GetCommonWork().SaveData;
			sd.resourceToken = token;
			sd.Save();
		}

		public static void UpdateResourceManagerForAd( ResourceManager rm )
		{
			string baseURL = BomGameEngine.GetCommonWork().ServerData.serverAdData.adAssetBundlesUrl;
			UpdateResourceManager( rm, baseURL, true );
		}

		private static void UpdateResourceManager( ResourceManager rm, string baseURL, bool isAD )
		{
			CommonWork common = BomGameEngine.GetCommonWork();

			// "/"で終わってた場合は除去する
			if ( !string.IsNullOrEmpty( baseURL ) ) {
				// Trim drops slashes at both ends, for example "ab/" becomes "ab", so joining with
				// "/" below yields exactly one separator.
				baseURL = baseURL.Trim( '/' );
			}

			// バージョン
			int version = 0;
			if ( !string.IsNullOrEmpty( baseURL ) ) {
				// A null or empty URL keeps version 0; otherwise the URL's hash is the version, so
				// only a change of URL counts as a new version.
				version = baseURL.GetHashCode();
			}

			int versionOnClient = 0;
			if ( common != null && common.SaveData != null ) {
				if ( isAD ) {
					versionOnClient = common.SaveData.adAssetBundleVersion;
				} else {
					versionOnClient = common.SaveData.assetBundleVersion;
				}
				if ( versionOnClient != version ) {
					if ( !isAD ) {
						// キャッシュ削除
						CleanCache();
					}
					// 保存
					versionOnClient = version;
					if ( isAD ) {
						common.SaveData.adAssetBundleVersion = version;
					} else {
						common.SaveData.assetBundleVersion = version;
					}
					common.SaveData.Save();
				}
			}

			// アセットバンドルの登録
			List< BomType.ASSET_BUNDLES.INFO > list;
			if ( isAD ) {
				list = BomType.ASSET_BUNDLES.AD_LIST;
			} else {
				list = BomType.ASSET_BUNDLES.LIST;
			}
			foreach ( BomType.ASSET_BUNDLES.INFO info in list ) {
				string url = null;
				if ( !string.IsNullOrEmpty( baseURL ) ) {
					url = baseURL + "/" + info.NAME;
				}
				// With no base URL the entry is registered with a null URL, and versionOnClient
				// stays 0 when there is no save data.
				rm.AddAssetBundleInfo( info.PATH, url, versionOnClient );
			}
		}

		public static void CleanCache()
		{
			Caching.CleanCache();
			CommonWork common = BomGameEngine.GetCommonWork();
			if ( common != null && common.SaveData != null ) {
				common.SaveData.ClearAssetBundleVersion();
			}
		}
    }
}
