/*
 * Loads assets either from downloaded asset bundles or from Resources, caching results by path.
 * Bundles are registered with AddAssetBundleInfo under a path prefix, queued with Download, and
 * advanced by UpdateSystem, which must be called every frame: it handles one download at a time
 * with timeout and retry, then delivers finished asynchronous asset loads. LoadAsset and
 * LoadAssets check the cache first, then look for a registered downloadable bundle whose path
 * prefixes the asset path, and fall back to Resources when none matches. A static listener lets
 * every AssetCache made through CreateAssetCache be emptied together whenever assets are unloaded.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace LORBERIA
{
	//-----------------------------------------
	/// <summary>
	/// アセットリソースマネージャ
	/// </summary>
	//-----------------------------------------
	public class ResourceManager : SystemBase
	{
		/// <summary>
		/// Holds ClearAssetCache of every AssetCache ever constructed; nothing removes them, so
		/// this static delegate keeps each cache reachable.
		/// </summary>
		public static Action cleanAssetCacheListener;

		/// <summary>
		/// A dictionary that empties itself whenever CleanAssetCache runs, which Unload and
		/// UnloadUnusedAssets do.
		/// </summary>
		public class AssetCache<T1,T2> : Dictionary<T1,T2>
		{
			public AssetCache()
			{
				AddCleanAssetCacheListener(ClearAssetCache);
			}

			public void ClearAssetCache()
			{
				this.Clear();
			}
		}

		//
		// エラーコード.
		//
		public enum ErrorCode
		{
			NoError = 0,
			TimeoutError = 1,
			ConnectionError = 2,
			DownloadError = 3,
			Cancelled = 4,
		}

		//
		// リトライ回数.
		//
		static readonly int MaxRetry = 3;

		//
		// タイムアウト時間(秒).
		//
		static readonly float TimeoutSec = 300f; // 5分.

		/// <summary>
		/// Per-bundle state shared by Download, UpdateSystem and the loaders; isDone stays false
		/// until success, final failure, timeout or cancellation.
		/// </summary>
		public class AssetBundleInfo
		{
			//
			// アセットバンドルのパス
			//
			public string path;				// アセットバンドルのパス.

			public string url;				// ダウンロードURL.
			public int version;				// キャッシュバージョン.
			public uint crc;				// アセットバンドルのCRC.

			public WWW www;					// ダウンロード管理オブジェクト.

			public bool isDownloadable;		// ダウンロード可能モード
			public bool isDone;				// Flag to determine whether the download has been completed or failed.
			public bool isError;			// ダウンロードエラーフラグ.

			public ErrorCode errorCode;
			public string errorMsg;			// エラーメッセージ.

			//
			// ロードしたアセットバンドル.
			//
			public AssetBundle assetBundle;	// Asset bundle.

			/// <summary>
			/// Counts failed attempts; _StartDownload does not reset it.
			/// </summary>
			public int retryCount;			// リトライカウント.
			/// <summary>
			/// Seconds since progress last changed, accumulated by UpdateSystem.
			/// </summary>
			public float time;				// タイムアウトチェック用.
			public float lastProgress;		// 最後にチェックした進捗.

			/// <summary>
			/// Multicast: Download appends each caller's callback; the int passed is the number of
			/// listed downloads not yet done.
			/// </summary>
			public Action<AssetBundleInfo,int> finishCallback;	// 完了コールバック.
		}

		//
		// アセットバンドル管理オブジェクトのリスト.
		//
		Dictionary<string,AssetBundleInfo> m_assetBundleMap = new Dictionary<string, AssetBundleInfo>();

		//
		// ダウンロードリスト.
		//
		List<AssetBundleInfo> m_downloadList = new List<AssetBundleInfo>();

		//
		// キャッシュ.
		//
		Dictionary<string,UnityEngine.Object> m_assetCache = new Dictionary<string, UnityEngine.Object>();



		//
		// Asset読み込み管理.
		//
		public class AssetLoadInfo
		{
			public AssetBundleRequest request;
			public string resourcesPath;
			public Type resourcesType;
			public Action<bool,UnityEngine.Object> finishCallback;
		}

		//
		// Asset読み込み管理のリスト.
		//
		List<AssetLoadInfo> m_assetLoadList = new List<AssetLoadInfo>();



		//
		// Assets読み込み管理.
		//
		public class AssetsLoadInfo
		{
			public AssetBundleRequest request;
			public string resourcesPath;
			public Type resourcesType;
			public Action<bool,UnityEngine.Object[]> finishCallback;
		}

		//
		// Assets読み込み管理のリスト.
		//
		List<AssetsLoadInfo> m_assetsLoadList = new List<AssetsLoadInfo>();


		//
		// キャッシュ.
		//
		Dictionary<string,UnityEngine.Object[]> m_assetsCache = new Dictionary<string, UnityEngine.Object[]>();


		//
		// アセットバンドルのファイルがあるベースパス.
		//
		string m_assetBundleBasePath = "Assets";

		//-----------------------------------------
		public ResourceManager()
		{

		}


		//-----------------------------------------
		public void SetAssetBundleBasePath(string path)
		{
			m_assetBundleBasePath = path;
		}


		//-----------------------------------------
		/// <summary>
		/// アセットバンドルを登録します.
		/// </summary>
		/// <returns>登録したAssetBundleInfo</returns>
		/// <param name="resourcesPath">Resources path.</param>
		public AssetBundleInfo AddAssetBundleInfo(string resourcesPath,string url,int version,uint crc = 0)
		{
			// Registered with no type, so no extension is added: "UI" becomes "Assets/UI" with the
			// default base path, the prefix LoadAsset later matches against.
			string path = _GetAssetBundlePath(resourcesPath,null);

			AssetBundleInfo info = new AssetBundleInfo();
			info.path = path;
			info.url = url;
			info.version = version;
			info.crc = crc;
			// An empty url marks the bundle as not downloadable; UpdateSystem then marks it done
			// without fetching and LoadAsset falls back to Resources.
			info.isDownloadable = ((string.IsNullOrEmpty(url) == false));

			// Registering the same path again replaces the earlier info.
			m_assetBundleMap[path] = info;

			return info;
		}


		//-----------------------------------------
		/// <summary>
		/// アセットバンドルの情報をクリア
		/// </summary>
		public void ClearAssetBundleInfo()
		{
			// Cancels queued downloads, then unloads every bundle and forgets all registrations.
			Clear();
		}


		//-----------------------------------------
		/// <summary>
		/// ダウンロードを停止可能な状態にする
		/// </summary>
		public void PrepareDownload()
		{
			// Each unfinished download gets a Cancelled notice through its callback before the
			// list is emptied.
			lock(this)
			{
				// 未完了処理を中断
				foreach (AssetBundleInfo info in m_downloadList) {
					_StopDownload (info);
				}

				m_downloadList.Clear();
			}
		}


		//-----------------------------------------
		/// <summary>
		/// ダウンロードを全停止
		/// </summary>
		public void StopAllDownload()
		{
			lock(this)
			{
				// 未完了処理を中断
				foreach (AssetBundleInfo info in m_downloadList) {
					_StopDownload (info);
				}

				m_downloadList.Clear();
			}
		}


		//-----------------------------------------
		/// <summary>
		/// ダウンロード.
		/// </summary>
		/// <returns>AssetBundleInfo</returns>
		/// <param name="resourcesPath">Resources path.</param>
		/// <param name="callback">Callback.</param>
		public AssetBundleInfo Download(string resourcesPath,Action<AssetBundleInfo,int> finishCallback = null)
		{
			string path = _GetAssetBundlePath(resourcesPath,null);
			// Unregistered paths return null and nothing is queued.
			if( m_assetBundleMap.ContainsKey(path) == false)
			{
				return null;
			}

			AssetBundleInfo info = m_assetBundleMap[path];

			if (finishCallback != null)
			{
				info.finishCallback += finishCallback;
			}

			// ダウンロードリストに、既に登録されている.
			if (m_downloadList.IndexOf(info) >= 0)
			{
				// Already queued: a finished entry reports to the new callback at once and drops
				// it from the multicast; an unfinished one keeps it for UpdateSystem.
				if (info.isDone && finishCallback != null)
				{
					info.finishCallback -= finishCallback;
					finishCallback(info,_GetDownloadRemainCount());
				}
				return info;
			}

			// すでにダウンロード中か、ダウンロード済み.
			_StopDownload(info);

			// リストに追加.
			m_downloadList.Add(info);



			// The entry is now queued for UpdateSystem to start; the _StopDownload call above
			// disposed any WWW from an earlier attempt and, if that attempt was unfinished, sent
			// Cancelled to the attached callbacks, the one just added included, and cleared them.
			return info;
		}


		//-----------------------------------------
		UnityEngine.Object _LoadAssetCallback(Action<bool,UnityEngine.Object> callback,bool bCacheHit,UnityEngine.Object asset)
		{
			// With a callback the result goes only to the callback, invoked immediately, and null
			// is returned; without one the asset is returned.
			if (callback != null) {
				callback(bCacheHit,asset);
				return null;
			} else {
				return asset;
			}
		}


		//-----------------------------------------
		/// <summary>
		/// アセット（アセットバンドルORリソース）のロード.
		/// </summary>
		/// <returns>アセット</returns>
		/// <param name="resourcesPath">Resources path.</param>
		/// <param name="callback">Callback.</param>
		public UnityEngine.Object LoadAsset(string resourcesLoadPath,Action<bool,UnityEngine.Object> callback = null)
		{
			// Defaults to GameObject, so a path without a recognised extension is looked up as a
			// .prefab in bundles.
			return LoadAsset(resourcesLoadPath,typeof(UnityEngine.GameObject),callback);
		}


		//-----------------------------------------
		public UnityEngine.Object LoadAsset(string resourcesLoadPath,Type type,Action<bool,UnityEngine.Object> callback = null)
		{

			// 読み込みパスを取得
			string resourcesPath = _GetResourcesPath(resourcesLoadPath);

			// Example: "UI/Icon" with GameObject gives path "Assets/UI/Icon.prefab" and key
			// "Icon.prefab"; "UI/Logo.png" with Texture becomes resourcesPath "UI/Logo" and path
			// "Assets/UI/Logo.tga".
			string path = _GetAssetBundlePath(resourcesPath,type);
			string key  = System.IO.Path.GetFileName(path);

			UnityEngine.Object asset = null;

			// キャッシュを持っているかどうか
			if (resourcesPath != null && m_assetCache.ContainsKey(resourcesPath))
			{
				// The cache is keyed by the extension-stripped resources path, not by the bundle
				// path.
				asset = m_assetCache[resourcesPath];
				return _LoadAssetCallback(callback,true,asset);
			}



			AssetBundleInfo ret = null;

			// The first registered bundle whose path plus "/" prefixes the asset path wins: with
			// "Assets/UI" registered, "Assets/UI/Icon.prefab" matches but "Assets/UIx/Icon.prefab"
			// does not. Dictionary order decides between nested prefixes.
			foreach (KeyValuePair<string,AssetBundleInfo> elem in m_assetBundleMap)
			{
				// ダウンロードしなくていい場合はマッチしない.
				if (path.StartsWith(elem.Key + "/"))
				{
					ret = elem.Value;
					break;
				}
			}

			// Used as an if that can break: every branch returns on the first pass except the
			// not-downloadable case, which breaks out to Resources.
			while(ret != null)
			{
				if(ret.isDownloadable == false) break;
				// Bundle not ready: null is reported with the cache-hit flag set and nothing is
				// queued, so the caller has to ask again later.
				if(ret.isDone == false) return _LoadAssetCallback(callback,true,null);

				// ダウンロード失敗による 例外対策
				if(ret.assetBundle == null)
				{
					return _LoadAssetCallback(callback,true,null);
				}

				if (callback != null)
				{
					// プレハブ読み込み管理情報を追加
					AssetLoadInfo info = new AssetLoadInfo();

					// Asynchronous load by full path; UpdateSystem caches the asset and calls the
					// callback once the request finishes.
					info.request = ret.assetBundle.LoadAssetAsync(path, type);

					info.resourcesPath = resourcesPath;
					info.resourcesType = type;
					info.finishCallback = callback;

					m_assetLoadList.Add(info);

					// 戻り値はnull
					return null;
				}
				else
				{
					// The synchronous load looks the asset up by file name only.
					asset = ret.assetBundle.LoadAsset(key,type);
					m_assetCache[resourcesPath] = asset;

					return asset;
				}
			}

			asset = Resources.Load(resourcesPath,type);

			// A null result is cached too, so the same path keeps returning null until the caches
			// are cleared.
			if(resourcesPath != null)
			{
				m_assetCache[resourcesPath] = asset;
			}

			return _LoadAssetCallback(callback,false,asset);
		}


		//-----------------------------------------
		UnityEngine.Object[] _LoadAssetsCallback(Action<bool,UnityEngine.Object[]> callback,bool bCacheHit,UnityEngine.Object[] assets)
		{
			if (callback != null) {
				callback(bCacheHit,assets);
				return null;
			} else {
				return assets;
			}
		}


		//-----------------------------------------
		/// <summary>
		/// アセットバンドル.指定したPathのフォルダでアセットをロード　（アセットバンドルorResource）.
		/// </summary>
		/// <returns>PrefabのArray.</returns>
		/// <param name="resourcesPath">Resources path.</param>
		/// <param name="callback">Callback.</param>
		public UnityEngine.Object[] LoadAssets(string resourcesLoadPath,Action<bool,UnityEngine.Object[]> callback = null)
		{
			// Same lookup as LoadAsset, but each result is the asset with its sub-assets, cached
			// separately in m_assetsCache.
			return LoadAssets(resourcesLoadPath,typeof(UnityEngine.GameObject),callback);
		}


		//-----------------------------------------
		public UnityEngine.Object[] LoadAssets(string resourcesLoadPath,Type type,Action<bool,UnityEngine.Object[]> callback = null)
		{
			// 読み込みパスを取得
			string resourcesPath = _GetResourcesPath(resourcesLoadPath);

			string path = _GetAssetBundlePath(resourcesPath,type);
			string key  = System.IO.Path.GetFileName(path);

			UnityEngine.Object[] assets = null;

			// キャッシュを持っているかどうか
			if (resourcesPath != null && m_assetsCache.ContainsKey(resourcesPath))
			{
				assets = m_assetsCache[resourcesPath];
				return _LoadAssetsCallback(callback,true,assets);
			}

			AssetBundleInfo ret = null;

			foreach (KeyValuePair<string,AssetBundleInfo> elem in m_assetBundleMap)
			{
				// ダウンロードしなくていい場合はマッチしない.
				if (path.StartsWith(elem.Key + "/"))
				{
					ret = elem.Value;
					break;
				}
			}

			while(ret != null)
			{
				if(ret.isDownloadable == false) break;
				if(ret.isDone == false)	return _LoadAssetsCallback(callback,true,null); // ダウンロード中 or まだロードを始めていなかったらロード開始.

				// ダウンロード失敗による 例外対策
				if(ret.assetBundle == null)
				{
					return _LoadAssetsCallback(callback,true,null);
				}

				// 読み込み.

				if (callback != null)
				{
					// プレハブ読み込み管理情報を追加
					AssetsLoadInfo info = new AssetsLoadInfo();

					// Here the asynchronous request uses the file name and the synchronous one
					// below the full path, the reverse of LoadAsset.
					info.request = ret.assetBundle.LoadAssetWithSubAssetsAsync(key, type);
					info.resourcesPath = resourcesPath;
					info.resourcesType = type;
					info.finishCallback = callback;

					m_assetsLoadList.Add(info);
					return null;
				}
				else
				{
					assets = ret.assetBundle.LoadAssetWithSubAssets(path,type);
					m_assetsCache[resourcesPath] = assets;

					return assets;
				}
			}

			// Resources.LoadAll treats resourcesPath as a folder and returns everything of the
			// type under it.
			assets = Resources.LoadAll(resourcesPath,type);

			if(resourcesPath != null)
			{
				m_assetsCache[resourcesPath] = assets;
			}

			return _LoadAssetsCallback(callback,false,assets);
		}


		//-----------------------------------------
		/// <summary>
		/// 未使用アセットを解放.
		/// </summary>
		public void UnloadUnusedAssets()
		{
			// Empties both path caches and every AssetCache before asking Unity to drop assets
			// nothing references any more.
			m_assetCache.Clear();
			m_assetsCache.Clear();



			// キャッシュをクリアするのは、各マネージャが「どこからでもInstantiateで使われる」初期化前提なので、消極的だがこうしている。
			CleanAssetCache();

			Resources.UnloadUnusedAssets();

			// メモリから完全にクリアするためにGCを呼んでおく.
			GC.Collect();
		}


		//-----------------------------------------
		/// <summary>
		/// アセットをアンロード
		/// </summary>
		public void Unload(string path = null)
		{
			// 各マネージャが「どこからでもInstantiateで使われる」初期化前提なので、消極的だがこうしている。
			CleanAssetCache();

			// Null or empty path: unloads all bundles together with objects loaded from them and
			// forgets every registration, so AddAssetBundleInfo is needed again.
			if(string.IsNullOrEmpty(path))
			{
				// すべてアンロード.

				foreach (AssetBundleInfo info in m_assetBundleMap.Values)
				{
					if (info.assetBundle != null)
					{
						info.assetBundle.Unload(true);
					}
				}

				m_assetBundleMap.Clear();
				m_assetCache.Clear();
				m_assetsCache.Clear();
			}
			else
			{
				string path2 = _GetAssetBundlePath(path,null);
				// A registered bundle path: the bundle is unloaded and its state reset but it
				// stays registered, so Download can fetch it again; both caches are emptied whole
				// since cached assets may come from it.
				if(m_assetBundleMap.ContainsKey(path2) == true)
				{
					// リソースマップから指定したものをアンロード.

					AssetBundleInfo info = m_assetBundleMap[path2];

					if (info.www != null)
					{
						info.www.Dispose();
					}

					if (info.assetBundle != null)
					{
						info.assetBundle.Unload(true);
					}

					info.isDone = false;
					info.isError = false;
					info.errorMsg = null;
					info.errorCode = ErrorCode.NoError;

					info.assetBundle = null;
					info.www = null;

					// フルパス.
					m_assetCache.Clear();
					m_assetsCache.Clear();

					return;
				}
				else
				{
					//
					// 指定したファイル名のものをキャッシュから捨てる.
					//
					string path3 = _GetResourcesPath(path);

					// Otherwise only the cached entries for this resource path, extension
					// stripped, are dropped.
					if (m_assetCache.ContainsKey(path3) == true)
					{
						m_assetCache.Remove(path3);
					}

					if (m_assetsCache.ContainsKey(path3) == true)
					{
						m_assetsCache.Remove(path3);
					}
				}
			}
		}


		//-----------------------------------------
		/// <summary>
		/// アセットのリソース読み込みを全停止
		/// </summary>
		public void StopAllLoad()
		{
			// 未完了処理を中断
			for( int i = m_assetLoadList.Count -1; 0 <= i; i-- )
			{
				// Removed from the list before its callback runs, so a callback starting a new
				// load doesn't disturb this loop; each pending callback receives true and null.
				AssetLoadInfo info = m_assetLoadList[i];

				// リストの扱いは注意
				m_assetLoadList.RemoveAt(i);

				// 中断処理
				_StopLoad (info);
			}

			// 未完了処理を中断
			for( int i = m_assetsLoadList.Count -1; 0 <= i; i-- )
			{
				AssetsLoadInfo info = m_assetsLoadList[i];

				// リストの扱いは注意
				m_assetsLoadList.RemoveAt(i);

				// 中断処理
				_StopLoad (info);
			}
		}


		//-----------------------------------------
		/// <summary>
		/// ロードしてインスタンスの生成
		/// </summary>
		/// <returns>GameObject</returns>
		/// <param name="path">Path.</param>
		/// <param name="parent">Parent.</param>
		public GameObject Instantiate(string resourcesPath,GameObject parent = null)
		{
			// Typed as Object, which still maps to a .prefab bundle path; null comes back when the
			// asset is missing or its bundle not yet downloaded, and instance is null when the
			// asset is not a GameObject.
			UnityEngine.Object asset = LoadAsset(resourcesPath,typeof(UnityEngine.Object),null);
			if (asset == null)
			{
				return null;
			}

			// インスタンス化.
			GameObject instance = GameObject.Instantiate(asset) as GameObject;
			if( instance != null && parent != null)
			{
				// worldPositionStays false keeps the prefab's local position, rotation and scale
				// under the parent.
				instance.transform.SetParent(parent.transform,false);
			}

			return instance;
		}


		//-----------------------------------------
		/// <summary>
		/// インスタンスの生成　非同期
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="parent">Parent.</param>
		public void Instantiate(string resourcesPath,Action<GameObject> callback,GameObject parent = null)
		{
			// The callback runs at once on a cache hit, a Resources load or an unavailable bundle,
			// and later from UpdateSystem for an asynchronous bundle load; callback receives null
			// whenever no asset came back.
			LoadAsset(resourcesPath,
				typeof(UnityEngine.Object),
				delegate(bool isError, UnityEngine.Object prefab) {

					if(prefab == null)
					{
						if (callback != null)
						{
							callback(null);
						}
						return;
					}



					// インスタンス化.
					GameObject instance = GameObject.Instantiate(prefab) as GameObject;
					if( instance != null && parent != null)
					{
						instance.transform.SetParent(parent.transform,false);
					}

					//	コールバック.
					if(callback != null)
					{
						callback(instance);
					}
				}
			);
		}


		//-----------------------------------------
		/// <summary>
		/// Updates the system.
		/// </summary>
		public void UpdateSystem()
		{
			//
			// ダウンロード中.
			//

			// download list が変動するので後ろからチェック.
			for (int i = m_downloadList.Count - 1; i >= 0; i--)
			{
				// Walking from the end and breaking after any download that is started, waiting or
				// just finished means only one download is handled per frame, the most recently
				// queued unfinished one first.
				AssetBundleInfo elem = m_downloadList[i];


				// Check if downloading is ready
				if (Caching.ready == false)
				{
					// ループから抜けてロード待ち.
					break;
				}

				// Finished entries are skipped and stay listed until PrepareDownload or
				// StopAllDownload clears the list.
				if (elem.isDone)
				{
					continue;
				}

				// No url: counted as a successful download without a bundle, so loads under this
				// prefix fall back to Resources.
				if( elem.isDownloadable == false)
				{
					// リストアップしたが、ダウンロードリストを作った時にネットワーク確認が取れなかった等

					// ダウンロードしない、ダウンロード済み扱い.
					elem.isDone = true;
					elem.isError = false;

					elem.errorMsg = null;
					elem.errorCode = ErrorCode.NoError;

					if (elem.finishCallback != null)
					{
						elem.finishCallback(elem,_GetDownloadRemainCount());
						elem.finishCallback = null;
					}

					continue;
				}


				// ダウンロードをまだ開始していない場合は開始.
				if ( _IsDownloadStarted(elem) == false)
				{
					// ダウンロード開始.
					_StartDownload(elem);

					// ループから抜けてダウンロド待ち.
					break;
				}
				else
				{
					bool flag = elem.www.isDone;

					if( flag == false)
					{
						// Any change in progress resets the idle timer, so the timeout measures
						// time without progress: stuck at 0.4 for over 300 seconds gives
						// TimeoutError, while a slow but moving download never times out.
						if(elem.www.progress != elem.lastProgress)
						{
							// 進捗をしているので、タイムアウトカウントをクリア.
							elem.time = 0.0f;
							elem.lastProgress = elem.www.progress;
						}

						// タイムアウトチェック.
						elem.time += Time.deltaTime;
						// A timed-out entry ends done with an error and is not retried.
						if(elem.time > TimeoutSec)
						{
							// タイムアウト処理.
							elem.isDone = true;
							elem.isError = true;
							elem.errorMsg = "Download Timeout.";
							elem.errorCode = ErrorCode.TimeoutError;

							elem.assetBundle = null;

							if (elem.finishCallback != null)
							{
								elem.finishCallback(elem,_GetDownloadRemainCount());
							}
						}

						// ダウンロード待ち.
						break;
					}
					else if (elem.www.isDone)
					{
						// A non-empty WWW error is a failure: ConnectionError when the device has
						// no network, otherwise DownloadError.
						elem.isError  = !string.IsNullOrEmpty(elem.www.error);

						elem.errorMsg = elem.www.error;
						elem.errorCode = ErrorCode.NoError;

						elem.assetBundle = elem.www.assetBundle;

						// エラーコードの決定
						if (elem.isError) {
							elem.errorCode = ErrorCode.DownloadError;

							if( Application.internetReachability == NetworkReachability.NotReachable)
							{
								elem.errorCode = ErrorCode.ConnectionError;
							}
						}

						if (elem.isError)
						{
							// ダウンロード失敗.
							Debug.LogError("ResourceManager.UpdateSystem()." + ("ダウンロード" + i + ": 失敗 url:[" + elem.url + "] コード:" + elem.errorCode + " 詳細:[" + elem.errorMsg + "]"));

							// With MaxRetry 3, the first and second failures restart the download;
							// the third leaves it done with its error.
							elem.retryCount++;

							// リトライ回数.
							if (elem.retryCount < MaxRetry)
							{
								Debug.LogWarning("リトライ中(" + elem.retryCount + "回目)");

								_StartDownload(elem);

								// ループから抜けてロード待ち.
								break;
							}
						}

						// ダウンロード完了している.
						elem.isDone = true;

						// リトライ回数上限に達したのでエラー.

						// 完了通知.
						if (elem.finishCallback != null)
						{
							// Reached on success or after the last retry; the callback gets the
							// count of listed downloads still not done.
							elem.finishCallback(elem,_GetDownloadRemainCount());
						}

						break;
					}
				}

			}


			//
			// プレハブ読み込み待ち管理
			//
			for (int i = m_assetLoadList.Count - 1; i >= 0; i--)
			{
				// Only requests with a callback are queued here, so each finished one is cached
				// under its resources path and reported with false.
				AssetLoadInfo info =  m_assetLoadList[i];
				if (info.request.isDone)
				{
					// アセットバンドル読み込みが完了した.

					// プレハブ読み込み管理リストから外す
					m_assetLoadList.RemoveAt(i);

					// コールバック呼び出し( ヌルなら呼んでも意味がない )
					if(info.finishCallback != null)
					{
						// キャッシュ登録.
						m_assetCache[info.resourcesPath] = info.request.asset;

						// 呼び出し.
						info.finishCallback(false,info.request.asset);
					}
				}
			}

			//
			// プレハブ(複数)読み込み待ち管理.
			//
			for (int i = m_assetsLoadList.Count - 1; i >= 0; i--)
			{
				// Same as above for multi-asset requests, caching allAssets.
				AssetsLoadInfo info =  m_assetsLoadList[i];
				if (info.request.isDone)
				{
					// アセットバンドル読み込みが完了した.

					// プレハブ読み込み管理リストから外す
					m_assetsLoadList.RemoveAt(i);

					// コールバック呼び出し( ヌルなら呼んでも意味がない )
					if(info.finishCallback != null)
					{
						// キャッシュ登録.
						m_assetsCache[info.resourcesPath] = info.request.allAssets;

						// 呼び出し.
						info.finishCallback(false,info.request.allAssets);
					}
				}
			}
		}

		//-----------------------------------------
		/// <summary>
		/// システムクリア.
		/// </summary>
		public void Clear()
		{
			// Downloads are cancelled first so their callbacks receive Cancelled before the
			// bundles are unloaded.
			PrepareDownload();

			Unload(null);
		}


		//-----------------------------------------
		bool _IsDownloadStarted(AssetBundleInfo info)
		{
			return (info.www != null);
		}


		//-----------------------------------------
		void _StartDownload(AssetBundleInfo info)
		{
			// Unity's cache returns a stored bundle for the same url and version instead of
			// downloading it again.
			info.www = WWW.LoadFromCacheOrDownload (info.url, info.version,info.crc);
			info.isDone = false;
			info.isError = false;
			info.errorMsg = null;
			info.errorCode = ErrorCode.NoError;

			info.assetBundle = null;

			// タイムアウト用にクリア.
			info.time = 0;
			info.lastProgress = 0.0f;
		}


		//-----------------------------------------
		void _StopDownload(AssetBundleInfo info)
		{
			// Never started: nothing to stop and no callback fires.
			if (info.www == null)
				return;

			// Only an unfinished download reports Cancelled; a finished one keeps its result and
			// bundle while its WWW is disposed.
			if (!info.isDone)
			{
				// 中断通知.
				info.isDone = true;
				info.isError = true;
				info.errorMsg = "Download cancelled.";
				info.errorCode = ErrorCode.Cancelled;

				if (info.finishCallback != null)
				{
					info.finishCallback(info,_GetDownloadRemainCount());
					info.finishCallback = null;
				}
			}

			info.www.Dispose();

			info.www = null;
		}


		//-----------------------------------------
		void _StopLoad(AssetLoadInfo info)
		{
			// true with a null asset tells the caller the load was stopped.
			if (info.finishCallback != null)
			{
				// 呼び出し.
				info.finishCallback(true,null);
				info.finishCallback = null;
			}
		}


		//-----------------------------------------
		void _StopLoad(AssetsLoadInfo info)
		{

			if (info.finishCallback != null)
			{
				info.finishCallback(true,null);
				info.finishCallback = null;
			}
		}


		//-----------------------------------------
		int _GetDownloadRemainCount()
		{
			// Counts listed entries not yet done, including ones not yet started.
			int cnt = 0;
			foreach (AssetBundleInfo info in m_downloadList) {
				if (info.isDone == false) {
					cnt++;
				}
			}

			return cnt;
		}

		//-----------------------------------------
		string _GetResourcesPath(string resourcesLoadPath)
		{
			// Only .png and .txt are stripped: "Data/List.txt" becomes "Data/List", while
			// "Data/Map.json" stays as is.
			string extension = _GetResourcesLoadPathExtension(resourcesLoadPath);
			if(extension != null)
			{
				resourcesLoadPath = resourcesLoadPath.Remove(resourcesLoadPath.Length - extension.Length);
			}

			return resourcesLoadPath;
		}


		//-----------------------------------------
		string _GetResourcesLoadPathExtension(string resourcesLoadPath)
		{
			string extension = Path.GetExtension(resourcesLoadPath);

			switch (extension)
			{
				// 拡張子ヌルかアセットデータベース拡張子のみ対応.
			case ".png":
			case ".txt":
				return extension;
			}

			return null;
		}


		//-----------------------------------------
		string _GetAssetBundlePath(string resourcesPath,Type type = null)
		{
			// With a type, a path lacking .png or .txt gets the type's extension; without a type
			// nothing is added, which is how registered bundle prefixes are built.
			if(type != null)
			{
				// 指定したデータ型の拡張子をつける.

				string resourcesExtension = _GetResourcesLoadPathExtension(resourcesPath);
				if(resourcesExtension == null)
				{
					resourcesPath += _GetAssetDatabaseTypeExtension(type);
				}
			}


			return m_assetBundleBasePath + "/" + resourcesPath;
		}


		//-----------------------------------------
		string _GetAssetDatabaseTypeExtension(Type type)
		{
			// Object maps to .prefab like GameObject, which Instantiate relies on; Sprite is
			// checked on its own as it is not a Texture. Unlisted types return null, and appending
			// null adds nothing.
			if(type == typeof(UnityEngine.Object))
			{
				return ".prefab";
			}
			else if(type == typeof(GameObject) || type.IsSubclassOf(typeof(GameObject)))
			{
				return ".prefab";
			}
			else if(type == typeof(Texture) || type.IsSubclassOf(typeof(Texture)))
			{
				return ".tga";
			}
			else if(type == typeof(Sprite) || type.IsSubclassOf(typeof(Sprite)))
			{
				return ".tga";
			}
			else if(type == typeof(ScriptableObject) || type.IsSubclassOf(typeof(ScriptableObject)))
			{
				return ".asset";
			}
			else if(type == typeof(TextAsset) || type.IsSubclassOf(typeof(TextAsset)))
			{
				return ".xml";
			}

			return null;
		}


		//-----------------------------------------
		public float Progress
		{
			get
			{
				// Average WWW progress over listed downloads; entries not started count as 0. With
				// an empty list this is 0 divided by 0, which gives NaN for float.
				float progress = 0.0f;
				foreach(AssetBundleInfo info in m_downloadList)
				{
					if(info.www != null)
					{
						progress += info.www.progress;
					}
				}

				return progress / m_downloadList.Count;
			}
		}


		//-----------------------------------------
		public bool IsDone
		{
			get
			{
				// True for an empty list.
				foreach(AssetBundleInfo info in m_downloadList)
				{
					if(info.isDone == false)
					{
						// 一回でも未了ならダメ
						return false;
					}
				}

				// 全部完了
				return true;
			}
		}

		//-----------------------------------------
		public ErrorCode DownloadErrorCode
		{
			get
			{
				// Reports the first error in list order, cancellations included.
				foreach(AssetBundleInfo info in m_downloadList)
				{
					if(info.errorCode != ErrorCode.NoError)
					{
						return info.errorCode;
					}
				}

				return ErrorCode.NoError;
			}
		}


		//-----------------------------------------
		public bool IsDownloaded(string path)
		{
			// A not-downloadable entry is done but has no bundle, so it returns false.
			string path2 = _GetAssetBundlePath(path,null);
			if(m_assetBundleMap.ContainsKey(path2) == false)
			{
				return false;
			}

			AssetBundleInfo info = m_assetBundleMap[path2];

			return (info.isDone && info.assetBundle != null);
		}


		//-----------------------------------------
		public bool IsLoaded(string path)
		{
			// null asks whether no asynchronous loads are pending; a path is checked as given
			// against the single-asset cache only.
			if(path == null)
			{
				return (m_assetLoadList.Count == 0 && m_assetsLoadList.Count == 0);
			}

			return m_assetCache.ContainsKey(path);
		}





		//-----------------------------------------
		/// <summary>
		/// アセットキャッシュを生成する
		/// </summary>
		//-----------------------------------------
		public static AssetCache<T1,T2> CreateAssetCache<T1,T2>()
		{
			// The new cache registers itself with cleanAssetCacheListener in its constructor.
			return new AssetCache<T1,T2>();
		}


		//-----------------------------------------
		/// <summary>
		/// アセットキャッシュをクリーンアップするリスナーを追加する
		/// </summary>
		//-----------------------------------------
		public static void AddCleanAssetCacheListener(Action listener)
		{
			cleanAssetCacheListener += listener;
		}


		//-----------------------------------------
		/// <summary>
		/// アセットキャッシュをクリーンアップする
		/// </summary>
		//-----------------------------------------
		public static void CleanAssetCache()
		{
			if (cleanAssetCacheListener != null)
			{
				cleanAssetCacheListener();
			}
		}
	}
}
