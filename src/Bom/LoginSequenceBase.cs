/*
 * Runs the startup login flow as a chain of callbacks, from a blind and loading indicator through
 * the system info request, device and storage checks, sign-in or registration, home data, asset
 * bundle download and a queued initialization task list, ending in EndBoot. Any server, download
 * or cache error short-circuits to EndBoot with an error, which shows a boot error popup. Shared
 * flags drive the UI: m_isLoading feeds the loading indicator through a lambda, and the download
 * flags let OnUpdate show progress and enforce a timeout. Subclasses start the chain by calling
 * Boot.
 */
using LORBERIA;
using USnd;
using UnityEngine;

// ============================================================================
// 起動祭に使うシークエンス
// ============================================================================

namespace Bom
{
	public class LoginSequenceBase : BomSequenceBase
	{
		/// <summary>
		/// Passed as the blind order of the first-run story sequence.
		/// </summary>
		private const int TUTORIAL_BLIND_ORDER = 10000;
		/// <summary>
		/// Download timeout in seconds (1800), counted down per frame in OnUpdate.
		/// </summary>
		private const float DOWNLOAD_TIMEOUT = 30f * 60;  // 30m

		/// <summary>
		/// Read by the loading indicator's visibility lambda, so clearing it hides the indicator
		/// without another call.
		/// </summary>
		private bool m_isLoading;
		/// <summary>
		/// True while the hand tutorial flag in save data is unset; it enables the storage check,
		/// the tips screen and the first-boot download text.
		/// </summary>
		private bool m_isFirstBoot;
		/// <summary>
		/// Previous-frame copy of m_isDownloading, used by OnUpdate to show the "downloaded" text
		/// once when downloading stops.
		/// </summary>
		private bool m_isDownloading;
		private bool m_isDownloadingLast;
		private float m_progress;
		/// <summary>
		/// Remaining timeout seconds; OnUpdate only counts down while the value is above zero.
		/// </summary>
		private float m_downloadTime;
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		public LoginSequenceBase() : base()
		{
		}

		public LoginSequenceBase(object tParam) : base(tParam)
		{
		}

		public override void OnUpdate ()
		{
			// The SYSTEM channel is the only task type, so this loop ticks one channel per frame.
			const int num = (int)TASK_TYPE.MAX_NUM;
			for (int nIndex = 0; nIndex < num; nIndex++)
			{
				m_taskManager.Execute(nIndex, true);
			}

			// Progress text and the timeout only run while downloads are active.
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			if (m_isDownloading && resourceManager != null)
			{
				m_isDownloadingLast = m_isDownloading;
				float progress = resourceManager.Progress;
				// The text is rebuilt only when progress changes; for example, a progress of 0.456
				// is shown as 45 percent.
				if (m_progress != progress)
				{
					m_progress = progress;
					string key = m_isFirstBoot ? "lang:downloading_first" : "lang:downloading";
					string langString = UIController.GetLang(key);
					string msg = string.Format(langString, (int)(m_progress * 100));
					BomGameEngine.GetInstance().GetUIController().SetLoadingText(msg);
				}
				if (m_downloadTime > 0.0f)
				{
					m_downloadTime -= Time.deltaTime;
					// When the countdown reaches zero, the flow is cancelled with a timeout error,
					// which stops every download.
					if (m_downloadTime <= 0.0f)
					{
						OnDownloadEndWithError(ResourceManager.ErrorCode.TimeoutError);
					}
				}
			}
			else if (!m_isDownloading && m_isDownloadingLast)
			{
				m_isDownloadingLast = false;
				BomGameEngine.GetInstance().GetUIController().SetLoadingText("lang:downloaded");
			}
		}

		protected void Boot()
		{
			this.StartBoot();
		}

		protected void GotoLogoSequence()
		{
			BomGameEngine.GetInstance().GetSequenceManager().Change(new LogoSequence());
		}

		protected void GotoStorySequence()
		{
			StorySequence.ParamsInfo paramInfo = new StorySequence.ParamsInfo();
			paramInfo.assetId = 0;
			// The story sequence returns to home when it finishes, so the tutorial story leads
			// into the normal home screen.
			paramInfo.callback = this.GotoHomeSequence;
			paramInfo.blindOrder = TUTORIAL_BLIND_ORDER;
			paramInfo.showSkip = true;
			paramInfo.bgm = USndDefine.LabelString.BG_PRE_BATTLE;
			paramInfo.condition = StorySequence.CONDITION_INIT;
			BomGameEngine.GetInstance().GetSequenceManager().Change(new StorySequence(paramInfo));
		}

		protected void GotoHomeSequence()
		{
			// The application exception handler is enabled only when home is reached.
			BomGameEngine.GetInstance().EnableApplicationExceptionHandler();
			BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
		}

		protected void GotoTitleSequence()
		{
			BomGameEngine.GetInstance().GetSequenceManager().Change(new TitleSequence());
		}

		protected void GotoTermsAgreeSequence()
		{
			BomGameEngine.GetInstance().GetSequenceManager().Change(new TermsAgreementSequence());
		}

		private void StartBoot()
		{
			// The loading state is set inside the blind callback, so server requests start only
			// after the blind is up.
			this.StartBlind(0.1f, delegate
			{
				m_isLoading = true;

				BomGameEngine.GetInstance().GetUIController().ClearDecide();
				BomGameEngine.GetInstance().GetUIController().StartLoading(() => m_isLoading, -1);

				// サーバーからデータ取得処理
				Setup();
			});
		}

		/// <summary>
		/// Terminal step of the boot chain; a null error means success. With an error, the tips are
		/// closed, the blind is lowered over one second and a boot error popup is shown with a
		/// default title if none was given.
		/// </summary>
		private void EndBoot(BomWebApiError err = null)
		{
			m_isLoading = false;
			BomGameEngine.GetInstance().GetUIController().CloseTips();

			if (err != null)
			{
				string title = err.Title ?? "lang:Title.text.BootErrorTitle";
				string message = err.Message;
				EndBlind(1.0f, delegate
				{
					PopupSequence.OpenBootErrorPopup(message, title);
				});
				return;
			}

			// アプリチュートリアル判定
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// On the first run, the app tutorial flag is saved before the story is shown, so a
			// restart skips the story.
			if (saveData.appTutorial == false)
			{
				saveData.appTutorial = true;
				saveData.Save();
				Invoke(0.5f, this.GotoStorySequence);
			}
			else
			{
				StartHomeSequence();
			}
		}

		private void StartHomeSequence()
		{
			UserProfileData profileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			// When the profile has a pending battle result, it is sent before home is entered, and
			// home is reached through that sequence's callback.
			if (profileData.battleResult == true)
			{
				// 戦績記録失敗データ送信処理
				NetBattleResultSequence.StartSequence(true, this.GotoHomeSequence);
			}
			else
			{
				GotoHomeSequence();
			}
		}

		private void StartTermsAgreementSequence()
		{
			m_isLoading = false;
			BomGameEngine.GetInstance().GetUIController().CloseTips();
			GotoTermsAgreeSequence();
		}

		/// <summary>
		/// Analytics are enabled before the first server request so later steps can report.
		/// </summary>
		private void Setup()
		{
			GAManager gameAnalytics = BomGameEngine.GetInstance().GetGAManager();
			gameAnalytics.SetEnable(true, this);

			RequestSystemData();
		}

		private void RequestSystemData()
		{
			BomWebApi.Request("system.GetSystemInfo", OnRequestSystemDataEnd);
		}

		private void OnRequestSystemDataEnd(BomWebApiError err)
		{
			// レスポンスチェック
			if (err != null)
			{
				EndBoot(err);
				return;
			}

			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// The first-boot decision is made once here, before the hand tutorial flag is set by
			// OpenTips.
			m_isFirstBoot = !saveData.handTutorial;
			int aggver = BomGameEngine.GetCommonWork().ServerData.serverSystemData.aggver;

			// ver 更新
			if (aggver > 0 && saveData.aggver != aggver)
			{
				if (this is TitleSequence)
				{
					StartTermsAgreementSequence();
					return;
				}
				saveData.aggver = aggver;
				saveData.Save();
			}

			// On unsupported devices a warning is shown unless the server flag allows them. The
			// loading indicator is hidden while the popup is open, and pressing OK restarts it and
			// continues with the storage check.
			if (BomGameEngine.GetInstance().IsSupporteDevice() == false && BomGameEngine.GetCommonWork().ServerData.serverSystemData.isAr == false)
			{
				// 警告表示

				m_isLoading = false;
				PopupSequence.OpenOkPopup(
					"lang:MobileDevice.NotSupported",
					null,
					() =>
					{
						m_isLoading = true;
						BomGameEngine.GetInstance().GetUIController().ClearDecide();
						BomGameEngine.GetInstance().GetUIController().StartLoading(() => m_isLoading, -1);
						CheckAvailableSize();
					},
					uiCanvas =>
					{
						UICanvas blindUi = BomGameEngine.GetInstance().GetUIController().GetBlindUI();
						if (blindUi != null)
						{
							// コールバックはpop,ドメインマネージャーがnextで直接破棄するのでnextの全体ブラインドより前に配置する
							uiCanvas.FrontOf(blindUi, (int)BomUIController.DepthType.Blind_Window);
						}
					}
				);
				return;
			}
			CheckAvailableSize();
		}

		private void CheckAvailableSize()
		{
			// 最初の起動時の場合のみ空き容量のチェックを行い、空き容量が足りない場合はブートエラーを出す
			if (m_isFirstBoot)
			{
				long storageAvailableSize = Jp.Garvetra.Unity.NativeUtils.GetStorageAvailableSize();
				long occupiedSize = Caching.spaceOccupied;
				long shouldRequireSize = BomGameEngine.GetCommonWork().ServerData.serverSystemData.assetBundlesSize;

				// The required space is the total bundle size minus what the cache already holds.
				// For example, with 500 MB total, 100 MB cached and 300 MB free, 300 is less than
				// 400, so a shortfall of 100 MB is reported.
				if (storageAvailableSize < shouldRequireSize - occupiedSize)
				{
					m_isLoading = false;
					long comMB = (shouldRequireSize - occupiedSize - storageAvailableSize) / 1024 / 1024;
					string message = string.Format(UIController.GetLang("lang:MobileDevice.OutOfDiskSpace"), comMB);
					PopupSequence.OpenOkPopup(
						message,
						null,
						() =>
						{
							// After this popup the boot chain is not resumed; the only action is
							// lowering the blind.
							EndBlind(1.0f, null);
						},
						uiCanvas =>
						{
							UICanvas blindUi = BomGameEngine.GetInstance().GetUIController().GetBlindUI();
							if (blindUi != null)
							{
								// コールバックはpop,ドメインマネージャーがnextで直接破棄するのでnextの全体ブラインドより前に配置する
								uiCanvas.FrontOf(blindUi, (int)BomUIController.DepthType.Blind_Window);
							}
						}
					);
					return;
				}
			}
			LoadTips();
		}

		private void LoadTips()
		{
			if (m_isFirstBoot)
			{
				// Tips are only loaded and shown on first boot; later boots go straight to
				// sign-in.
				BomGameEngine.GetInstance().GetUIController().LoadTips(0);
				// 演出用にウエイトを入れて、チュートリアルレイの方を先にやるようにする
				Invoke(0.5f, this.OpenTips);
			}
			else
			{
				RequestSignIn();
			}
		}

		private void OpenTips()
		{
			BomGameEngine.GetInstance().GetUIController().OpenTips(-1);
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// Setting the hand tutorial flag here ends first-boot behaviour for later launches.
			saveData.handTutorial = true;
			saveData.Save();

			RequestSignIn();
		}

		private void RequestSignIn()
		{
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			UserAuthData userAuthData = serverData.userAuthData;

			// Without a stored token a new account is registered; otherwise the stored token is
			// used to sign in.
			if (userAuthData.HasToken() == false)
			{
				RequestRegist();
				return;
			}

			BomWebApi.Request("account.SignIn", OnRequestSignInEnd,
				"token", userAuthData.token);
		}

		private void RequestRegist()
		{
			int platform = 2;

			BomWebApi.Request("account.Regist", OnRequestRegistEnd,
				"platform", platform);
		}

		private void OnRequestRegistEnd(BomWebApiError err)
		{
			// レスポンスチェック
			if (err != null)
			{
				EndBoot(err);
				return;
			}

			// 初回起動フラグ
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// After registration the three equipment flags are reset and saved.
			saveData.useGlass = false;
			saveData.useSuit = false;
			saveData.useSlot = false;
			// ユーザー登録時保存が必要なのは指定の三つだけ
			saveData.Save();

			// 広告の表示数制限のタイミングが前後しているので強制的に一度更新をかけておく
			BomGameEngine.GetInstance().GetAdManager().UpdateADShowInfo();

			SignInEnd();
		}

		private void OnRequestSignInEnd(BomWebApiError err)
		{
			// レスポンスチェック
			if (err != null)
			{
				EndBoot(err);
				return;
			}

			// ホームデータ取得処理
			SignInEnd();
		}

		/// <summary>
		/// Shared completion of the sign-in and registration paths: sets the crash-report and
		/// analytics user IDs from the player ID, then requests home data.
		/// </summary>
		private void SignInEnd()
		{
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			UserAuthData userAuthData = serverData.userAuthData;
			SmartBeat.SmartBeat.setUserId(userAuthData.GetPlayerIdString());
			BomGameEngine.GetInstance().GetGAManager().EnableUserId();

			RequestGetData();
		}

		private void RequestGetData()
		{
			BomWebApi.Request("home.GetData", OnRequestGetDataEnd);
		}

		private void OnRequestGetDataEnd(BomWebApiError err)
		{
			// レスポンスチェック
			if (err != null)
			{
				EndBoot(err);
				return;
			}

			RequestAssetBundle();
		}

		private void RequestAssetBundle()
		{
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			BomAssetBundle.InitializeResourceManager(resourceManager);

			// サーバー上にバージョンは上げないが更新が必要なファイルがある場合
			resourceManager.PrepareDownload();

			// Each bundle reports to OnDownloadEnd, which tracks completion through the count it
			// receives.
			resourceManager.Download(BomType.ASSET_BUNDLES.SOUND.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.CHARACTER.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.STAGE.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UI.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX01.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX02.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX03.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX04.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX05.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX06.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX07.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX08.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX09.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.UITEX10.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.EFFECT.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.GIMMICK.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.DATA.GetPath(), OnDownloadEnd);
			resourceManager.Download(BomType.ASSET_BUNDLES.AD.GetPath(), OnDownloadEnd);

			// The downloading state and the timeout are armed after all downloads are queued;
			// OnUpdate starts showing progress from the next frame.
			m_isDownloading = true;
			m_progress = 0.0f;
			m_downloadTime = DOWNLOAD_TIMEOUT;   // タイムアウト
		}

		private void OnDownloadEnd(ResourceManager.AssetBundleInfo info, int num)
		{
			// A null info has no error code, so NoError is passed, which leads to the generic
			// download error message.
			if (info == null || info.isError)
			{
				OnDownloadEndWithError(info != null ? info.errorCode : ResourceManager.ErrorCode.NoError);
				return;
			}

			// A count of zero or less is treated as the whole download batch having finished.
			if (0 >= num)
			{
				m_isDownloading = false;
				OnRequestAssetBundleEnd();
			}
		}

		private void OnDownloadEndWithError(ResourceManager.ErrorCode errorCode)
		{
			// Only the first error or timeout acts; later callbacks find the flag cleared and
			// return.
			if (!m_isDownloading)
			{
				return;
			}
			m_isDownloading = false;

			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			resourceManager.StopAllDownload();

			string key = "lang:Title.text.DownloadError";
			switch (errorCode)
			{
			// A cancelled download ends silently, with no boot error and no further step.
			case ResourceManager.ErrorCode.Cancelled:
				return;

			case ResourceManager.ErrorCode.TimeoutError:
			case ResourceManager.ErrorCode.ConnectionError:
				key = "lang:Title.text.DownloadTimeout";
				break;
			}

			EndBoot(new BomWebApiError(key));
		}

		private void OnRequestAssetBundleEnd()
		{
			// These tasks run in queue order on the SYSTEM channel. A task returning false is run
			// again on a later tick, and Task_Wait entries with the given values sit between the
			// steps. Task_EndBoot is last, so boot completes only after every step.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_InitializeContext);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RegisterDeviceID);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 1.0f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CacheInitWait);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.2f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_SoundInitWait);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.2f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LoadLanguages);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.2f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LoadUserStatus);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.2f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_EnableUserStatus);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.5f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ShaderReImport);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.5f);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_EndBoot);
		}

		private bool Task_InitializeContext(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BomWebApi.SetCheckResourceToken(true);
			return true;
		}

		private bool Task_CacheInitWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Blocks the chain until the asset cache reports ready.
			return Caching.ready;
		}

		private bool Task_SoundInitWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			SoundEngine soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			// The sound load starts only on the first execution; later ticks only poll until
			// loading finishes.
			if (nExecNum == 1)
			{
				soundEngine.LoadSoundResource(BomType.ASSET_BUNDLES.SOUND, null, null, BomType.SOUND_INFO.XML_NAME_DL);
			}
			if (soundEngine.IsLoading())
			{
				return false;
			}
			return true;
		}

		private bool Task_LoadLanguages(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			BomLanguageData.InitializeLanguageData(resourceManager);
			return true;
		}

		private bool Task_LoadUserStatus(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool result = BomGameEngine.GetInstance().GetUIController().LoadUserStatus();
			if (result)
			{
				return true;
			}

			// Clearing the queue stops Task_EndBoot from running after this error; returning true
			// ends this task.
			m_taskManager.RemoveAll();
			string title = "lang:Title.text.BootErrorTitle";
			string key = "lang:Title.text.CacheError";
			EndBoot(new BomWebApiError(key, title));
			return true;
		}

		private bool Task_EnableUserStatus(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// The user status UI is enabled only once the app tutorial has been seen.
			if (saveData.appTutorial)
			{
				BomGameEngine.GetInstance().GetUIController().EnableUserStatus();
			}
			return true;
		}

		private bool Task_ShaderReImport(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			
			// Each named material from the effect and UI bundles gets its shader reassigned by
			// name; missing materials are skipped.
			Material mat = null;
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetMaterialPath("Mat_ItemGetDown"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Bom/AdditiveSprite");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetMaterialPath("Mat_ThroughGlass01"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Bom/AdditiveSprite");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetMaterialPath("Mat_TankFire01"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Mobile/Particles/AlphaBlended");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetMaterialPath("additive_sprite"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Bom/AdditiveSprite");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.UI.GetMaterialPath("UI_Common_Additive"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Bom/AdditiveSprite");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.UI.GetMaterialPath("UI_Game_terop_waterdrop_mat"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("Unlit/Transparent");
			}
			mat = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.UI.GetMaterialPath("UI_Common_Stripe"), typeof(Material), null) as Material;
			if (mat != null)
			{
				mat.shader = Shader.Find("UI/Unlit/Detail");
			}
			return true;
		}

		private bool Task_RegisterDeviceID(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// Runs only when push notifications are enabled. The token is fetched asynchronously
			// and sent only if it is non-empty, the response is ignored, and the task returns at
			// once so the chain does not wait.
			if (saveData.usePushNotification)
			{
				Jp.Garvetra.Unity.NativeUtils.GetDeviceToken(BomGameEngine.GetInstance(), "YOUR_PUSH_SENDER_ID", delegate (string key)
				{
					if (!string.IsNullOrEmpty(key))
					{
						BomWebApi.Request("account.RegistDeviceToken", delegate (BomWebApiError error)
						{
						}, "device_token", key);
					}
				});
			}
			return true;
		}

		private bool Task_EndBoot(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			EndBoot();
			return true;
		}

		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM,
		}
	}
}
