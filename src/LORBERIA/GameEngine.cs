/*
 * Runs as a Unity component that owns one instance of each subsystem manager, drives them from
 * Unity's per-frame callbacks and wraps a game session in changes to global Unity settings.
 * Initialize must run first: it stores the top GameObject and the callbacks, picks the game camera
 * and hands it to GameSetting.Change, which saves the current screen, frame-rate and camera state
 * before applying the game's own. Update, FixedUpdate and OnGUI return at once until a top
 * GameObject is set, and again after Terminate or SetEnable(false). Terminate clears the managers
 * and calls GameSetting.Repair to put the saved Unity state back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA
{
	//------------------------------------------------
	/// <summary>
	/// ゲーム全体を管理するエンジン
	/// UAGSを利用する場合、このエンジンと派生を使用します。
	/// </summary>
	public class GameEngine : ObjectBase
	{
		/// <summary>
		/// Set in Initialize to the camera from CameraSetting, or to Camera.main when that is null;
		/// the same camera is passed to the input and UI managers.
		/// </summary>
		protected UnityEngine.Camera	m_camera;
		protected GameObject	m_topGameObject;
		protected InputManager	m_input			= new InputManager();
		protected NetworkManager	m_networkManager	= new NetworkManager();
		protected ResourceManager	m_resourceManager	= new ResourceManager();
		protected LanguageManager	m_languageManager	= new LanguageManager();
		protected SequenceManager	m_sequenceManager	= new SequenceManager();
		protected TaskManager	m_taskManager		= new TaskManager(10, 50, 1000);

		protected ObjectUI		m_objectUI			= new ObjectUI();
		protected UIEventManager	m_uiEventManager	= new UIEventManager();

		// ゲームシステム
		protected GameSetting	m_gameSetting	= new GameSetting();
		/// <summary>
		/// The default struct value has null delegates, so the Callback methods return false until
		/// Initialize stores a real set.
		/// </summary>
		protected GameCallback	m_gameCallback;
		//----------------------------------------------
		protected bool	m_isEnable	= true;

		/// <summary>
		/// ゲームコールバック
		/// </summary>
		public struct GameCallback
		{
			public delegate void GameFinishedDelegate();
			public delegate void GamePausedDelegate(bool isPause);
			public delegate void GameErrorDelegate(string errorCode);

			//-----------------------
			public GameFinishedDelegate	callbackFinished;
			public GamePausedDelegate	callbackPaused;
			public GameErrorDelegate	callbackError;

			public GameCallback(GameFinishedDelegate finished, GamePausedDelegate paused, GameErrorDelegate error)
			{
				callbackFinished = finished;
				callbackPaused = paused;
				callbackError = error;
			}
		}

		public struct CameraSetting
		{
			public UnityEngine.Camera gameCamera;
			public UnityEngine.Camera bgCamera;
			
			public CameraSetting(UnityEngine.Camera main, UnityEngine.Camera background)
			{
				gameCamera = main;
				bgCamera = background;
			}
		}

		//------------------------------------------------
		/// <summary>
		///  ゲームシステム
		/// </summary>
		public struct SystemSetting
		{
			public bool		autorotateToLandscapeLeft;
			public bool		autorotateToLandscapeRight;
			public bool		autorotateToPortrait;
			public bool		autorotateToPortraitUpsideDown;
			public int		targetFrameRate;
			public float	fixedDeltaTime;
			public float	maximumDeltaTime;

			public SystemSetting(bool LangscapeL, bool LandscapeR, bool portrait, bool portraitDown, int frameRate)
			{
				autorotateToLandscapeLeft = LangscapeL;
				autorotateToLandscapeRight = LandscapeR;
				autorotateToPortrait = portrait;
				autorotateToPortraitUpsideDown = portraitDown;
				targetFrameRate = frameRate;
				// Both Time limits come from the frame rate: frameRate 60 gives fixedDeltaTime
				// 1/60 ≈ 0.0167 s and maximumDeltaTime 1/30 ≈ 0.0333 s, twice the fixed step.
				// frameRate must be positive for these to be finite, since float division by zero
				// yields infinity.
				fixedDeltaTime = 1.0f/(float)targetFrameRate;
				maximumDeltaTime = 1.0f/( (float)targetFrameRate / 2.0f );
			}
		}

		//------------------------------------------------
		/// <summary>
		/// ゲーム制御
		/// </summary>
		protected class GameSetting
		{
			/// <summary>
			/// Holds the Unity values that SaveSystemSetting reads before Change overwrites them;
			/// RepairSystemSetting writes them back.
			/// </summary>
			private SystemSetting	m_systemSetting = new SystemSetting();
			/// <summary>
			/// Non-game cameras that were enabled when Change ran, so they can be switched off for
			/// the game and switched on again by Repair.
			/// </summary>
			private Dictionary<UnityEngine.Camera, bool>	m_externalEnableCameraMap = new Dictionary<UnityEngine.Camera, bool>();
			// カメラ
			private List<UnityEngine.Camera>	m_cameraList = new List<UnityEngine.Camera>();
			/// <summary>
			/// The enabled state each game camera had before Change forced it on; Repair restores
			/// from here.
			/// </summary>
			private Dictionary<UnityEngine.Camera, bool>	m_gameCameraEnableMap = new Dictionary<UnityEngine.Camera, bool>();

			public GameSetting()
			{
			}
			/// <summary>
			/// Order matters here. The game cameras go into m_cameraList before
			/// SaveExternalCameraList runs, so they are left out of the external set. Their own
			/// enabled flags are recorded last, just before they are forced on. Null entries in
			/// moreCamera are skipped, but gameCamera is added as given. Calling Change again
			/// appends to the list and overwrites the saved system values with whatever is current
			/// at that time.
			/// </summary>
			public void Change(UnityEngine.Camera gameCamera, SystemSetting systemSetting, params UnityEngine.Camera[] moreCamera)
			{
				m_cameraList.Add(gameCamera);
				if(moreCamera.Length > 0){
					foreach( UnityEngine.Camera mc in moreCamera ) {
						if ( mc == null ) {
							continue;
						}
						m_cameraList.Add(mc);
					}
				}
				// 初期値保存
				SaveSystemSetting();
				SaveExternalCameraList();

				// 外部カメラを無効に
				SetExternalCameraEnable(false);

				UnityEngine.Screen.autorotateToLandscapeLeft = systemSetting.autorotateToLandscapeLeft;
				UnityEngine.Screen.autorotateToLandscapeRight = systemSetting.autorotateToLandscapeRight;
				UnityEngine.Screen.autorotateToPortrait = systemSetting.autorotateToPortrait;
				UnityEngine.Screen.autorotateToPortraitUpsideDown= systemSetting.autorotateToPortraitUpsideDown;

				UnityEngine.Application.targetFrameRate = systemSetting.targetFrameRate;
				UnityEngine.Time.fixedDeltaTime = systemSetting.fixedDeltaTime;
				UnityEngine.Time.maximumDeltaTime = systemSetting.maximumDeltaTime;

				// UAGSカメラを有効に
				foreach( UnityEngine.Camera camera in m_cameraList ) {
					m_gameCameraEnableMap[camera] = camera.enabled;
					camera.enabled = true;
				}
			}

			/// <summary>
			/// Reverses Change: it restores the saved Unity settings, re-enables the external
			/// cameras and sets each game camera back to its recorded state. A camera destroyed
			/// since then fails Unity's null check and is skipped, and a camera with no record ends
			/// up disabled.
			/// </summary>
			public void Repair()
			{
				// システム情報を修復
				RepairSystemSetting();

				// 外部カメラを有効に
				SetExternalCameraEnable(true);

				// UAGSカメラを元の状態に
				foreach( UnityEngine.Camera camera in m_cameraList ) {
					if ( camera == null ) {
						continue;
					}
					bool prevEnable;
					camera.enabled = m_gameCameraEnableMap.TryGetValue(camera, out prevEnable) && prevEnable;
				}
			}

			void SaveSystemSetting()
			{
				m_systemSetting.autorotateToLandscapeLeft = UnityEngine.Screen.autorotateToLandscapeLeft;
				m_systemSetting.autorotateToLandscapeRight = UnityEngine.Screen.autorotateToLandscapeRight;
				m_systemSetting.autorotateToPortrait = UnityEngine.Screen.autorotateToPortrait;
				m_systemSetting.autorotateToPortraitUpsideDown = UnityEngine.Screen.autorotateToPortraitUpsideDown;
				m_systemSetting.targetFrameRate = UnityEngine.Application.targetFrameRate;
				m_systemSetting.fixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
				m_systemSetting.maximumDeltaTime = UnityEngine.Time.maximumDeltaTime;
			}

			void RepairSystemSetting()
			{
				UnityEngine.Screen.autorotateToLandscapeLeft = m_systemSetting.autorotateToLandscapeLeft;
				UnityEngine.Screen.autorotateToLandscapeRight = m_systemSetting.autorotateToLandscapeRight;
				UnityEngine.Screen.autorotateToPortrait = m_systemSetting.autorotateToPortrait;
				UnityEngine.Screen.autorotateToPortraitUpsideDown = m_systemSetting.autorotateToPortraitUpsideDown;
				UnityEngine.Application.targetFrameRate = m_systemSetting.targetFrameRate;
				UnityEngine.Time.fixedDeltaTime = m_systemSetting.fixedDeltaTime;
				UnityEngine.Time.maximumDeltaTime = m_systemSetting.maximumDeltaTime;
			}

			void SaveExternalCameraList()
			{
				if ( m_externalEnableCameraMap == null ) {
					m_externalEnableCameraMap = new Dictionary<UnityEngine.Camera, bool>();
				}
				m_externalEnableCameraMap.Clear();
				
				// Camera.allCameras lists only enabled cameras, so the enabled check below is a
				// second filter, and each stored value is true.
				UnityEngine.Camera[] cameras = UnityEngine.Camera.allCameras;
				foreach( UnityEngine.Camera camera in cameras ) {
					if ( m_cameraList.IndexOf(camera) >= 0 ) {
						continue;
					}
					if ( camera.enabled == false ) {
						continue;
					}
					m_externalEnableCameraMap[camera] = camera.enabled;
				}
			}

			void SetExternalCameraEnable(bool flag)
			{
				foreach( KeyValuePair<UnityEngine.Camera, bool> pair in m_externalEnableCameraMap ) {
					// Skips external cameras that were destroyed while the game ran.
					if ( pair.Key == null ) {
						continue;
					}
					pair.Key.enabled = flag;
				}
			}
		}

		//-----------------------------------------------
		// MonoBehaviour
		//-----------------------------------------------
		protected virtual void Awake()
		{
		}
		protected virtual void Start()
		{
		}
		/// <summary>
		/// Escape is checked before any manager updates, so OnApplicationEscape runs first in the
		/// frame; the managers then advance in this fixed order every frame.
		/// </summary>
		protected virtual void Update()
		{
			if ( GetEnable() == false ) {
				return;
			}

			if ( Input.GetKeyDown(KeyCode.Escape) ) {
				OnApplicationEscape();
			}

			m_input.UpdateSystem();

			m_sequenceManager.UpdateSystem();
			m_objectUI.UpdateSystem();

			m_uiEventManager.UpdateSystem();

			m_networkManager.UpdateSystem();
			m_resourceManager.UpdateSystem();
		}
		/// <summary>
		/// Only the sequence manager gets the fixed-step update, which runs at the fixedDeltaTime
		/// applied in Initialize.
		/// </summary>
		protected virtual void FixedUpdate()
		{
			if ( GetEnable() == false ) {
				return;
			}

			m_sequenceManager.UpdateFixedSystem();
		}
		protected virtual void OnApplicationPause(bool isPause)
		{
		}
		/// <summary>
		/// Unity can call OnGUI several times per frame, once per GUI event, so UpdateOnGUI runs at
		/// that rate.
		/// </summary>
		protected virtual void OnGUI()
		{
			if ( GetEnable() == false ) {
				return;
			}

			m_sequenceManager.UpdateOnGUI();
		}
		protected virtual void OnDestroy()
		{
		}

		//-------------------------------------
		// ゲーム管理
		//-------------------------------------
		protected virtual void Initialize(GameObject topGameObject, CameraSetting cameraSetting, SystemSetting systemSetting, GameCallback gameCallback)
		{
			m_gameCallback = gameCallback;
			m_topGameObject = topGameObject;

			m_camera = cameraSetting.gameCamera;
			m_isEnable = true;

			// Falls back to the enabled camera tagged MainCamera. Whichever camera results is the
			// one GameSetting records and the input and UI managers receive.
			if ( m_camera == null ) {
				m_camera = UnityEngine.Camera.main;
			}
			// bgCamera is passed as the params array, so a null background camera is dropped by
			// Change.
			m_gameSetting.Change(m_camera, systemSetting, cameraSetting.bgCamera);

			m_input.Initialize(m_camera);
			m_objectUI.Initialize(m_camera);
			m_uiEventManager.Initialize(m_camera, topGameObject);
		}
		/// <summary>
		/// The managers are cleared before Repair restores the Unity settings. Setting m_isEnable
		/// last stops the per-frame updates even though the top GameObject still exists.
		/// </summary>
		protected virtual void Terminate()
		{
			m_taskManager.RemoveAll();
			m_networkManager.Clear();
			m_sequenceManager.RemoveAll();
			m_resourceManager.Clear();
			m_languageManager.Clear();
			m_objectUI.Clear();
			m_uiEventManager.Clear();

			m_gameSetting.Repair();
			m_isEnable = false;
		}

		protected virtual void OnApplicationEscape()
		{
		}
		//--------------------------------------------
		/// <summary>
		/// ゲーム終了コールバックを呼び出します。
		/// </summary>
		/// <returns></returns>
		public bool CallbackFinished()
		{
			// Returns whether a delegate was present and invoked; the Pause and Error variants
			// below follow the same rule.
			if ( m_gameCallback.callbackFinished == null ) {
				return false;
			}
			m_gameCallback.callbackFinished();
			return true;
		}

		//--------------------------------------------
		/// <summary>
		/// ゲーム一時停止コールバックを呼び出します。
		/// </summary>
		/// <returns></returns>
		public bool CallbackPause(bool isPause)
		{
			if ( m_gameCallback.callbackPaused == null ) {
				return false;
			}
			m_gameCallback.callbackPaused(isPause);
			return true;
		}


		//--------------------------------------------
		/// <summary>
		/// ゲームのエラーコールバックを呼び出します。
		/// </summary>
		/// <returns></returns>
		public bool CallbackError(string errorCode)
		{
			if ( m_gameCallback.callbackError == null ) {
				return false;
			}
			m_gameCallback.callbackError(errorCode);
			return true;
		}

		/// <summary>
		/// 入力機能へのアクセスメソッドです
		/// </summary>
		/// <returns></returns>
		public InputManager GetInput()
		{
			return m_input;
		}

		/// <summary>
		/// ネットワーク機能へのアクセスメソッドです
		/// </summary>
		/// <returns></returns>
		public NetworkManager GetNetworkManager()
		{
			return m_networkManager;
		}

		/// <summary>
		/// UAGS用のタスクマネージャーです
		/// </summary>
		/// <returns></returns>
		public TaskManager GetGlobalTaskManager()
		{
			return m_taskManager;
		}

		/// <summary>
		/// リソース機能へのアクセスメソッドです
		/// </summary>
		/// <returns></returns>
		public ResourceManager GetResourceManager()
		{
			return m_resourceManager;
		}

		/// <summary>
		/// 言語機能へのアクセスメソッドです
		/// </summary>
		/// <returns></returns>
		public LanguageManager GetLanguageManager()
		{
			return m_languageManager;
		}

		/// <summary>
		/// シーケンス機能へのアクセスメソッドです
		/// </summary>
		/// <returns></returns>
		public SequenceManager GetSequenceManager()
		{
			return m_sequenceManager;
		}

		/// <summary>
		/// UAGS用UIマネージャー。
		/// </summary>
		/// <returns></returns>
		public ObjectUI GetObjectUI()
		{
			return m_objectUI;
		}

		/// <summary>
		/// UAGS用UIイベントマネージャー。
		/// </summary>
		/// <returns></returns>
		public UIEventManager GetUIEventManager()
		{
			return m_uiEventManager;
		}

		/// <summary>
		/// UAGS用のカメラ。
		/// </summary>
		/// <returns></returns>
		public UnityEngine.Camera GetGameCamera()
		{
			return m_camera;
		}
		/// <summary>
		/// UAGS用のトップゲームオブジェクト
		/// </summary>
		/// <returns></returns>
		public GameObject GetTopGameObject()
		{
			return m_topGameObject;
		}

		/// <summary>
		/// ゲームタイトルを取得する
		/// </summary>
		/// <returns></returns>
		public string GetGameName()
		{
			// Needs Initialize to have set the top GameObject; otherwise this dereference throws.
			return m_topGameObject.name;
		}

		//----------------------------------------------------
		/// <summary>
		/// ゲームシステムを起動するかの切り替えです
		/// </summary>
		/// <param name="enable"></param>
		public void SetEnable(bool enable)
		{
			m_isEnable = enable;
		}
		//----------------------------------------------------
		/// <summary>
		/// ゲームシステムが起動しているかの判定です
		/// </summary>
		/// <returns></returns>
		public bool GetEnable()
		{
			// Unity's overloaded == treats a destroyed GameObject as null, so destroying the top
			// object also stops the engine without Terminate.
			if ( m_topGameObject == null ) {
				return false;
			}
			return m_isEnable;
		}

		//----------------------------------------------------
		/// <summary>
		/// スリープの切り替えです
		/// </summary>
		/// <param name="enable"></param>
		public void SetSleepEnable(bool enable)
		{
			// true gives the timeout back to the device's own setting; false keeps the screen
			// awake.
			if ( enable ) {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			else {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
		}
	}
}
