/*
 * Runs the game on top of the shared engine base: it owns the per-game subsystems (level flow,
 * sound, UI, web API, invoke, net battle, billing, ads, analytics) and drives them from Unity's
 * lifecycle callbacks. Startup must run first. It records this engine in a static CommonWork,
 * fills that with the shared data singletons, initialises the base and then each subsystem, and
 * adds the first sequence last. Each frame, Update ticks net battle, invoke, sound and the prefab
 * pool, then task groups 0 to 2, and LateUpdate ticks the UI after that. Shutdown tears everything
 * down and clears the static CommonWork, which makes GetInstance return null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LORBERIA;


namespace Bom
{
	//-----------------------------------------
	// ゲームエンジンクラス.
	//-----------------------------------------
	public class BomGameEngine : GameEngine
	{
		/// <summary>
		/// Created near the end of Startup, not at construction like the subsystem fields below.
		/// </summary>
		protected NicoManager m_nicoManager;

		/// <summary>
		/// Written only by Pause and read through IsPause.
		/// </summary>
		protected bool m_isPause = false;

		/// <summary>
		/// True while LogMessageReceivedHandler is subscribed to Application.logMessageReceived, so
		/// enabling or disabling twice never adds or removes the handler a second time.
		/// </summary>
		protected bool m_isCatchException = false;

		protected GameLevelFlow m_gameLevelFlow = new GameLevelFlow();					// レベル(と集金額)管理.
		protected SoundEngine m_soundEngine = new SoundEngine();						// サウンドエンジン.
		protected BomUIController m_uiController = new BomUIController();				// UIコントローラ.
		protected BomWebApiController m_webApiController = new BomWebApiController();	// WebApiコントローラ.
		protected BomInvokeController m_invokeController = new BomInvokeController();   // インボークコントローラ.
		protected NetBattleManager m_netBattleManager = new NetBattleManager();			// 対戦通信マネージャ.
		protected IABController m_iabController = new IABController();					// In-App Billingコントローラ.
		protected AdManager m_adManager = new AdManager();								// Adマネージャ
		protected GAManager m_gaManager = new GAManager();								// GAマネージャ

		//-----------------------------------------
		// @brief  コンストラクタ.
		//-----------------------------------------
		public BomGameEngine()
		{
		}

		//-----------------------------------------
		// @brief  作業用クラス格納.
		//-----------------------------------------
		private static CommonWork m_commonWork = new CommonWork();

		//-----------------------------------------
		// @brief  作業用クラスを取得します.
		//-----------------------------------------
		public static CommonWork GetCommonWork()
		{
			// Static, so code without an engine reference can reach the shared data. It returns
			// null between Shutdown and the next Startup.
			return m_commonWork;
		}

		//-----------------------------------------
		// @brief  ゲームエンジンクラスを取得します.
		//-----------------------------------------
		public static BomGameEngine GetInstance()
		{
			// Null after Shutdown. The engine is otherwise found through the CommonWork that
			// Startup fills.
			if (m_commonWork == null) {
				return null;
			}
			return m_commonWork.GameEngine ;
		}

		//-----------------------------------------
		// @brief  Awake.
		//-----------------------------------------
		protected override void Awake()
		{
			base.Awake();
		}

		//-----------------------------------------
		// @brief  Start.
		//-----------------------------------------
		protected override void Start()
		{
			base.Start();
			// Ads start only after the base Start has run.
			m_adManager.Start();
		}

		//-----------------------------------------
		// @brief  Update.
		//-----------------------------------------
		protected override void Update()
		{
			// Update, OnApplicationEscape, Shutdown and Pause all lock this engine, so a frame's
			// subsystem updates cannot interleave with teardown or a pause change made under the
			// same lock.
			lock ( this ) {
				// All per-frame work, including the task groups, is skipped while the base reports
				// the engine disabled.
				if( !GetEnable() ) {
					return;
				}
				base.Update();

				// Network, invoke and sound update before the pool and the tasks, so tasks in this
				// frame see their updated state.
				m_netBattleManager.UpdateSystem();
				m_invokeController.UpdateSystem();
				m_soundEngine.UpdateSystem();

				PrefabPool.UpdateSystem();

				// Groups run in order 0, 1, 2. GlobalTask_UpdateLevelPlayer was added to group 1,
				// so the level flow updates after group 0 tasks and before group 2 tasks.
				for( int currentExecGroup = 0; currentExecGroup < 3; currentExecGroup++ ) {
					m_taskManager.Execute(currentExecGroup, false);
				}
			}
		}

		//-----------------------------------------
		// @brief  LateUpdate.
		//-----------------------------------------
		private void LateUpdate()
		{
			if( !GetEnable() ) {
				return;
			}

			// Unity calls LateUpdate after every Update, so the UI reflects this frame's task
			// results. This path takes no lock.
			m_uiController.UpdateSystem();
		}

		//-----------------------------------------
		// @brief  Pauseイベント用.
		//-----------------------------------------
		protected override void OnApplicationPause(bool isPause)
		{
			// Returns early when no sequence manager exists yet, so pause events before the base
			// systems are set up are ignored.
			if (m_sequenceManager == null) {
				return;
			}

			if (!GetEnable()) {
				return;
			}

			base.OnApplicationPause(isPause);

			// On pause, the sequence is told before sound is suspended. On resume, sound restarts
			// before the sequence is told, so the sequence's handlers run while sound is still or
			// already active.
			if (isPause) {
				m_sequenceManager.SendMessage(m_sequenceManager.GetNowSequence(), BomSequenceBase.MESSAGE_ID.ON_APPLICATION_PAUSE_TRUE);
				m_soundEngine.Suspend();
			} else {
				m_soundEngine.Resume();
				m_sequenceManager.SendMessage(m_sequenceManager.GetNowSequence(), BomSequenceBase.MESSAGE_ID.ON_APPLICATION_PAUSE_FALSE);
			}

			m_nicoManager.OnApplicationPause(isPause);
		}

		//-----------------------------------------
		// @brief  Backキー処理イベント用.
		//-----------------------------------------
		protected override void OnApplicationEscape()
		{
			lock ( this ) {
				if( !GetEnable() ) {
					return;
				}

				base.OnApplicationEscape();

				m_sequenceManager.SendMessage(m_sequenceManager.GetNowSequence(), BomSequenceBase.MESSAGE_ID.ON_APPLICATION_ESCAPE);
			}
		}

		//-----------------------------------------
		// @brief  立ち上げ.
		// @param[in] startSequence   起動時の初期シーケンス.
		// @param[in] param           起動時のパラメータ.
		// @param[in] topGameObject   GameObjectのトップ.
		// @param[in] camera          メインカメラ.
		// @param[in] bgCamera        BG用カメラ.
		//-----------------------------------------
		public new void Startup(Sequence startSequence, GameStartParam param ,GameObject topGameObject ,Camera camera ,Camera bgCamera)
		{
			// Shutdown sets the static work to null, so a later Startup builds a new one.
			if (m_commonWork==null) {
				m_commonWork = new CommonWork();
			}
			// Set before anything else, because subsystems initialised below call GetInstance.
			// GAManager.Initialize, for example, reaches the resource manager that way.
			m_commonWork.GameEngine = this ;

			// 画面用カメラ周りの調整システムを追加.
			camera.gameObject.AddComponent<BomCameraSize>();

			// The shared-data singletons are stored before the subsystems initialise, because
			// GAManager.Enable reads SaveData and ServerData during Initialize.
			m_commonWork.ExternalParam = param.externalParam;

			m_commonWork.PlayData = PlayData.Instance;

			m_commonWork.SaveData = SaveDataBase<SaveData, SaveData.SaveProfile>.Instance;

			m_commonWork.ServerData = ServerData.Instance;			  // サーバーデータ.
			m_commonWork.TempData = TempData.Instance;				  // テンポラリー.

			// デバッグデータ.
			m_commonWork.DebugData = DebugData.Instance;			  // デバッグ.

			// The base systems must exist before the resource, language, UI event, task and
			// sequence managers are used below.
			base.Initialize(topGameObject, new GameEngine.CameraSetting(camera, bgCamera), new GameEngine.SystemSetting(true, true, false, false, 30), param.gameCallback) ;

			// リソースの取得先.
			m_resourceManager.SetAssetBundleBasePath("Assets");

			m_soundEngine.Initialize();

			m_languageManager.SetLanguageData( BomType.LANGUAGE.BUILTIN_DATA );
			// The UI is initialised after the language data is selected, because it receives the
			// language manager.
			m_uiController.Initialize(m_uiEventManager, m_resourceManager, m_languageManager, topGameObject );

			m_webApiController.Initialize();
			m_invokeController.Initialize();

			// A separate root for SDK objects. The billing prefab, the crash-reporting behaviour,
			// the video-service prefab and analytics are all parented under it.
			GameObject sdkObj = new GameObject(BomType.GAME_TITLE.SDK) ;

			// In-App Billingコントローラ.
			string iabPrefabPath = BomType.ASSET_BUNDLES.BOOT.GetPrefabPath("InAppBilling");
			m_iabController.Initialize(m_resourceManager, iabPrefabPath, sdkObj.transform);

			// スマビ.
			GameObject smartb = new GameObject("smartbeat") ;
			smartb.transform.SetParent(sdkObj.transform) ;
			smartb.AddComponent<SmartBeat.SmartBeatBehaviour>() ;

			//ニコ動.
			string nicoNicoPrefabPath = BomType.ASSET_BUNDLES.BOOT.GetPrefabPath("NicoNicoRelease");
			// The parent and name are applied in the callback once the prefab instance exists.
			m_resourceManager.Instantiate(nicoNicoPrefabPath, (GameObject gobj) => {
				gobj.transform.SetParent(sdkObj.transform, false );
				gobj.name = "NicoNico";
			});

			// Analytics may start its session here if the saved settings allow it, so it comes
			// after SaveData and ServerData are set.
			m_gaManager.Initialize(sdkObj);

			// The pool's root is placed under the top object that base.Initialize set up.
			PrefabPool.CreateTopObject(GetTopGameObject());

			// レベルフロー再構築要求のチェック.
			m_taskManager.Add(1, GlobalTask_UpdateLevelPlayer);

			// Holds the GameTimer component that Pause stops and restarts.
			var obj = new GameObject("CommonSystem");
			obj.transform.parent = GetTopGameObject().transform;

			m_commonWork.GameTimer = obj.AddComponent<GameTimer>();

			m_nicoManager = new NicoManager();

			// Only landscape orientations may auto-rotate.
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;

			// GooglePlayServices初期化.
			GooglePlayGames.BasicApi.PlayGamesClientConfiguration config =
				new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
			// Google Play Games is initialised with a default configuration and then made the
			// active platform.
			GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
			GooglePlayGames.PlayGamesPlatform.Activate();

			// シーケンス開始.
			m_sequenceManager.Add(startSequence);
		}

		//-----------------------------------------
		// @brief  終了.
		//-----------------------------------------
		public void Shutdown()
		{
			// Running Shutdown a second time does nothing, because the first call leaves
			// m_commonWork null.
			lock ( this ) {
				if (m_commonWork==null) {
					return;
				}
				// The base is terminated first, then network, UI, pool, sound, billing and level
				// flow, in that order.
				base.Terminate() ;

				// 通信の切断.
				m_netBattleManager.DisConnect(true);

				// UIの解放.
				m_uiController.Clear();

				//キャッシュ解放.
				PrefabPool.Clear();

				m_soundEngine.Terminate();

				// IABコントローラの解放.
				m_iabController.Terminate();

				m_gameLevelFlow.ClearFlow();
				// Clearing this makes GetCommonWork and GetInstance return null and lets Startup
				// recreate the work later.
				m_commonWork = null;
			}
		}

		//-----------------------------------------
		// @brief  ゲーム中のポーズ.
		// @param[in] enable 実行フラグ.
		//-----------------------------------------
		public void Pause(bool enable)
		{
			lock ( this ) {
				// フラグは先に押しておかないと他の者が動けない.
				m_isPause = enable;

				CommonWork commonWork = GetCommonWork();
				// After Shutdown, only the flag, the global task pause and the pause callback take
				// effect.
				if( commonWork != null ) {
					if( enable == true ) {
						// A time scale of 0 freezes Unity's scaled time. The game timer and the
						// system timer are stopped separately.
						Time.timeScale = 0.0f;

						GameTimer timer = commonWork.GameTimer;
						if( timer != null ) {
							timer.StopTimer();
						}

						commonWork.SystemTimer.Stop();

						if( commonWork.BomController != null )
						{
							// The controller is reset only when pausing. Resuming restarts the
							// timers but does not touch the controller.
							commonWork.BomController.Reset();
						}

					} else {
						Time.timeScale = 1.0f;

						GameTimer timer = commonWork.GameTimer;
						if( timer != null ) {
							timer.StartTimer();
						}

						commonWork.SystemTimer.Start();
					}
				}

				// グローバルタスクの一時停止.
				TaskManager.GlobalPause(enable);

				// システムに対する一時停止のコールバック呼出し.
				CallbackPause(enable);
			}
		}

		//-----------------------------------------
		// @brief   入力操作を有効無効化.
		//-----------------------------------------
		public void SetInputEnable(bool enable)
		{
			// Input is disabled by pausing the controller, so the controller's pause flag is the
			// inverse of enable.
			BomController bomController = BomGameEngine.GetCommonWork().BomController;
			if( bomController != null ) {
				bomController.SetPause( !enable );
			}

			// UIの操作も有効化.
			BomUIController bomUIController = GetUIController();
			if( enable == true ) {
				bomUIController.EnableControlUI();
			} else {
				bomUIController.DisableControlUI();
			}
		}

		//-----------------------------------------
		// @brief   例外ハンドラを有効化.
		//-----------------------------------------
		public void EnableApplicationExceptionHandler()
		{
			// The guard prevents a second subscription, which would show the popup twice per
			// exception.
			if( m_isCatchException != true ) {
				m_isCatchException = true ;
				Application.logMessageReceived += LogMessageReceivedHandler ;
			}
		}

		//-----------------------------------------
		// @brief   例外ハンドラを無効化.
		//-----------------------------------------
		public void DisableApplicationExceptionHandler()
		{
			if( m_isCatchException == true ) {
				m_isCatchException = false ;
				Application.logMessageReceived -= LogMessageReceivedHandler ;
			}
		}

		//-----------------------------------------
		// @brief   例外ハンドラ.
		//-----------------------------------------
		public void LogMessageReceivedHandler(string log, string stackTrace, LogType type)
		{
			// Only messages of type Exception are handled. Errors, warnings and plain logs are
			// ignored.
			if( type == LogType.Exception ) {
				if( log != null ) {
					// 例外が起こったら、一度だけエラー表示をしてあとは無視する.
					m_isCatchException = false ;
					// The handler unsubscribes itself on the first exception, so only one popup
					// appears. Later exceptions pass silently until
					// EnableApplicationExceptionHandler is called again.
					Application.logMessageReceived -= LogMessageReceivedHandler ;

					BomUIController controller = GetUIController();
					if( controller != null )
					{
						// The popup text comes from the language table, not from the exception
						// message.
						string text = UIController.GetLang("lang:panic.resource" );
						PopupSequence.OpenExceptionPopup( text, string.Empty, null, false );
					}
				}
			}
		}

		//-----------------------------------------
		// @brief   レベルフロー管理クラスを取得します.
		//-----------------------------------------
		public GameLevelFlow GetGameLevelFlow()
		{
			return m_gameLevelFlow;
		}

		//-----------------------------------------
		// @brief   UIコントローラを取得します.
		//-----------------------------------------
		public BomUIController GetUIController()
		{
			return m_uiController;
		}

		//-----------------------------------------
		// @brief   WebApiコントローラを取得します.
		//-----------------------------------------
		public BomWebApiController GetWebApiController()
		{
			return m_webApiController;
		}

		//-----------------------------------------
		// @brief   インボークコントローラを取得します.
		//-----------------------------------------
		public BomInvokeController GetInvokeController()
		{
			return m_invokeController;
		}

		//-----------------------------------------
		// @brief   サウンドエンジンクラスを取得します.
		//-----------------------------------------
		public SoundEngine GetSoundEngine()
		{
			return m_soundEngine;
		}

		//-----------------------------------------
		// @brief   対戦通信マネージャクラスを取得します.
		//-----------------------------------------
		public NetBattleManager GetNetBattleManager()
		{
			return m_netBattleManager;
		}

		//-----------------------------------------
		// @brief   IABManagerを取得します.
		//-----------------------------------------
		public IABController GetIABController()
		{
			return m_iabController;
		}

		//-----------------------------------------
		// @brief   AdManagerを取得します.
		//-----------------------------------------
		public AdManager GetAdManager()
		{
			return m_adManager;
		}

		//-----------------------------------------
		// @brief   NicoManagerを取得します.
		//-----------------------------------------
		public NicoManager GetNicoManger()
		{
			return m_nicoManager ;
		}

		//-----------------------------------------
		// @brief   GAManagerを取得します.
		//-----------------------------------------
		public GAManager GetGAManager()
		{
			return m_gaManager;
		}

		//-----------------------------------------
		// @brief  ポーズの状態を取得します.
		//-----------------------------------------
		public bool IsPause()
		{
			return m_isPause;
		}

		//-----------------------------------------
		// @brief  サポート機種かどうかを判定する.
		//-----------------------------------------
		public bool IsSupporteDevice()
		{
			// Every device is reported as supported.
			return true;
		}

		//-----------------------------------------
		// @brief レベルフローを更新します.
		//-----------------------------------------
		bool GlobalTask_UpdateLevelPlayer( TaskManager.ID tThis , int nExecNum , float fExecSec , object tParam ) {
			// Runs as the group 1 global task each frame.
			m_gameLevelFlow.UpdateSystem();

			return ( true );
		}
	}
}
