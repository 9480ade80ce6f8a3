/*
 * Central UI controller built on UIController: it lazily instantiates prefab canvases from the
 * BOOT and UI asset bundles, sets their sorting order and drives them from UpdateSystem every
 * frame. Blind and fade overlays move their opacity toward a target in real time and release
 * queued callbacks on arrival. Loading and connecting indicators stay shown while any registered
 * condition returns true. A queued message script advances item by item and pauses on input waits,
 * and battle pops run timed animations that report completion. Most popup openers hand work to
 * SequenceManager sequences or web requests and report back through callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;
using USnd;

namespace Bom
{
	//-----------------------------------------
	// UIコントローラクラス.
	// ブラインド・フェード、ローディング・通信中表示、チップス、背景とユーザーステータス、
	// バトル用 UI (バトルポップ、メッセージ、メッセージプレート、HUD) と、画面から開くポップアップをまとめます.
	//-----------------------------------------
	public class BomUIController : UIController
	{
		//-----------------------------------------
		// @brief  UIロックの種類.
		//-----------------------------------------
		public enum Lock
		{
			Fade,			// フェード中.
			Blind,			// ブラインド中.
			Escape,			// 登録したオブジェクトの表示状態で戻るキーを止める.
			EscapeButton,	// 戻るキーの代わりのボタンの表示状態で戻るキーを止める.
		}

		//-----------------------------------------
		// @brief  UI の重なり (FrontOf のずらし量).
		//-----------------------------------------
		public enum DepthType
		{
			Blind_Window = 10,	// ブラインドの前に出すウィンドウ.
		}

		//-----------------------------------------
		// @brief  メッセージウィンドウの種類.
		//-----------------------------------------
		public enum MessageType
		{
			M,			// 中.
			Long,		// 長文.
		}

		//-----------------------------------------
		// @brief  メッセージのキャラクター.
		//-----------------------------------------
		public enum MessageCharaType
		{
			Default,
		}

		//-----------------------------------------
		// @brief  メッセージプレートの色.
		//-----------------------------------------
		public enum PlateColor
		{
			Player,			// 他のプレイヤー.
			PlayerSelf,		// 自分.
		}

		//-----------------------------------------
		// @brief  バトルポップ (バトル中の演出) の種類.
		//-----------------------------------------
		public enum BattlePopType
		{
			WaitingPlayer,	// 対戦相手待ち (EndBattlePop まで続く).
			StageStart,
			BonusStart,
			AvaterCutin,
			TutorialMove,
			TutorialBomb,
			StageClear,
			GameOver,
			Draw,
			TimeUp,
			Hurry,
			GameResult1,
			GameResult2,
			GameResult3,
			GameResult4,
		}

		//-----------------------------------------
		// @brief  通信対戦の接続状態の表示.
		//-----------------------------------------
		public enum BattleNetworkState
		{
			Good,
			Bad,
			Disconnected,
		}

		//-----------------------------------------
		// @brief  通信対戦のプレイヤーの状態の表示.
		//-----------------------------------------
		public enum BattlePlayerState
		{
			Normal,
		}

		//-----------------------------------------
		// UI プレハブ (BOOT アセットバンドル).
		//-----------------------------------------
		private const string UI_BLIND			= "UI.Blind";
		private const string UI_FADE			= "UI.Fade";
		private const string UI_LOADING			= "UI.Loading";
		private const string UI_CONNECTING		= "UI.Connecting";
		private const string UI_TIPS			= "UI.Tips";
		private const string UI_BG				= "UI.Common.Bg";
		private const string UI_USER_STATUS		= "UI.UserStatus";
		private const string UI_CLICK_EFFECT	= "UI.ClickEffect";

		//-----------------------------------------
		// UI プレハブ (UI アセットバンドル).
		//-----------------------------------------
		private const string UI_MESSAGE			= "UI.Message";
		private const string UI_MESSAGE_PLATE	= "UI.MessagePlate";
		private const string UI_BATTLE_POP		= "UI.BattlePop";
		private const string UI_EXIT			= "UI.Exit";
		private const string UI_SYSTEM_MESSAGE	= "UI.SystemMessage";
		private const string UI_CONTINUE_POPUP	= "UI.ContinuePopup";

		//-----------------------------------------
		// 重なり順 (Canvas.sortingOrder).
		//-----------------------------------------
		private const int BG_ORDER				= -100;
		private const int USER_STATUS_ORDER		= 100;
		private const int BATTLE_POP_ORDER		= 200;
		/// <summary>
		/// Message windows sit at 300, with the plate canvas one below at 299 and the exit and
		/// continue popups one above at 301; all of them are below the overlays at 1000.
		/// </summary>
		private const int MESSAGE_ORDER			= 300;
		/// <summary>
		/// Tips sit at 1050, above the blind and fade at 1000, so they stay readable during a
		/// blind; loading at 1100 and connecting at 20000 cover both, and the click effect uses
		/// 20001 to stay on top of everything.
		/// </summary>
		private const int TIPS_ORDER			= 1050;
		private const int FADE_ORDER			= 1000;
		private const int BLIND_ORDER			= 1000;
		private const int LOADING_ORDER			= 1100;
		private const int CONNECTING_ORDER		= 20000;

		//-----------------------------------------
		// その他.
		//-----------------------------------------
		private const float TIMER_INTERVAL		= 1.0f;		// タイマーリスナーを呼ぶ間隔.
		private const float CLICK_EFFECT_TIME	= 0.5f;		// クリックエフェクトを出しておく時間.
		private const int STAGE_TIPS_CATEGORY	= 1;		// ステージ専用のチップスが無い時のチップス.
		/// <summary>
		/// Child component names inside the user status canvas, looked up for the heart listener
		/// and for per-button interactability.
		/// </summary>
		private const string USER_STATUS_HEART		= "button.Heart";
		private const string USER_STATUS_DIAMOND	= "button.Diamond";

		//-----------------------------------------
		// @brief  ブラインド・フェード.
		//-----------------------------------------
		private class Transition
		{
			/// <summary>
			/// State for one full-screen overlay; blind and fade each own an instance. order is the
			/// current sorting order and can differ from defaultOrder until ResetBlindOrder.
			/// </summary>
			public string		prefabName;
			public int			defaultOrder;
			public int			order;
			public UICanvas		ui;
			public float		alpha;			// 現在の不透明度.
			public float		target;			// 目標の不透明度.
			public float		speed;			// 1秒あたりの変化量.
			/// <summary>
			/// Callbacks waiting for alpha to reach target; both directions share the list, so
			/// whichever target is reached next releases all of them.
			/// </summary>
			public List<Action>	callbacks = new List<Action>();

			/// <summary>
			/// Counts as visible while alpha is above 0 or while heading toward opacity, so a blind
			/// that was just started is visible even at alpha 0.
			/// </summary>
			public bool IsVisible() { return alpha > 0.0f || target > 0.0f; }
		}

		//-----------------------------------------
		// @brief  ローディング・通信中表示.
		//-----------------------------------------
		private class Indicator
		{
			/// <summary>
			/// A loading-style overlay that stays shown while any condition in conditions returns
			/// true; each condition is polled every frame and dropped once it returns false.
			/// </summary>
			public string			prefabName;
			public int				defaultOrder;
			public UICanvas			ui;
			public List<Func<bool>>	conditions = new List<Func<bool>>();
		}

		//-----------------------------------------
		// @brief  メッセージの表示内容.
		//-----------------------------------------
		private enum MessageItemType
		{
			Text,
			WaitInput,
			Flush,
		}

		private class MessageItem
		{
			/// <summary>
			/// One queued step of a message script: Text appends a localized string, WaitInput
			/// pauses until a tap, Flush empties the shown text; callback runs with param after the
			/// step completes.
			/// </summary>
			public MessageItemType	type;
			public string			text;
			public Action<object>	callback;
			public object			param;
		}

		//-----------------------------------------
		// @brief  バトルポップの状態.
		//-----------------------------------------
		private class BattlePopInfo
		{
			/// <summary>
			/// Timing of one battle pop: time advances by scaled delta times speed, and a
			/// non-looping pop finishes when time reaches duration.
			/// </summary>
			public UICanvas		ui;
			public bool			isStarted;
			public float		time;
			public float		duration;
			public float		speed = 1.0f;
			public bool			isLoop;
			public Action		onFinished;
		}

		//-----------------------------------------
		// @brief  戻るキーのロック.
		//-----------------------------------------
		private class LockInfo
		{
			public GameObject	target;
			public bool			isLockWhenHidden;	// true: 非表示の間ロック. false: 表示の間ロック.
		}

		// ブラインド・フェード・ローディング.
		private Transition	m_blind		= new Transition() { prefabName = UI_BLIND, defaultOrder = BLIND_ORDER, order = BLIND_ORDER };
		private Transition	m_fade		= new Transition() { prefabName = UI_FADE, defaultOrder = FADE_ORDER, order = FADE_ORDER };
		private Indicator	m_loading		= new Indicator() { prefabName = UI_LOADING, defaultOrder = LOADING_ORDER };
		private Indicator	m_connecting	= new Indicator() { prefabName = UI_CONNECTING, defaultOrder = CONNECTING_ORDER };
		/// <summary>
		/// Only Escape and EscapeButton are read from here; Fade and Blind locks are answered from
		/// the overlays in IsLocked.
		/// </summary>
		private Dictionary<Lock, LockInfo> m_locks = new Dictionary<Lock, LockInfo>();
		/// <summary>
		/// Set while an error halt is in progress so that repeated HaltByError calls are ignored;
		/// cleared only inside the blind callback that restarts from the logo.
		/// </summary>
		private bool		m_isHalting;

		// チップス.
		private UICanvas		m_tipsUI;
		/// <summary>
		/// Language keys found by CollectTips, replaced on every LoadTips or LoadStageTips call.
		/// </summary>
		private List<string>	m_tipsKeys = new List<string>();
		private int				m_tipsIndex;
		/// <summary>
		/// Used only to pick a tip when OpenTips gets a negative index.
		/// </summary>
		private System.Random	m_random = new System.Random();

		// 背景・ユーザーステータス・クリックエフェクト.
		private UICanvas		m_bgUI;
		private string			m_bgName;
		/// <summary>
		/// Background and user status start disabled, so they stay hidden after loading until
		/// EnableBg or EnableUserStatus is called.
		/// </summary>
		private bool			m_isBgEnable;
		private UICanvas		m_userStatusUI;
		private bool			m_isUserStatusEnable;
		/// <summary>
		/// Keys of callers that currently forbid touching the user status; the canvas is
		/// interactable only while the set is empty.
		/// </summary>
		private HashSet<string>	m_userStatusLocks = new HashSet<string>();
		private bool			m_isHeartButtonEnable = true;
		private bool			m_isDiamondButtonEnable = true;
		private UICanvas		m_clickEffectUI;
		private bool			m_isClickEffectEnable = true;
		/// <summary>
		/// Remaining real seconds before the click effect is hidden; 0 means nothing is pending.
		/// </summary>
		private float			m_clickEffectTime;

		// タイマー.
		private List<Action>	m_timerListeners = new List<Action>();
		/// <summary>
		/// Real seconds accumulated toward the next one-second tick.
		/// </summary>
		private float			m_timer;
		/// <summary>
		/// Time.realtimeSinceStartup at the previous UpdateSystem; it starts at 0, so the first
		/// frame's delta is the whole time since startup.
		/// </summary>
		private float			m_lastRealTime;

		// メッセージ.
		private UICanvas			m_messageUI;
		private UICanvas			m_messageWindow;
		private List<MessageItem>	m_messageItems = new List<MessageItem>();
		/// <summary>
		/// Accumulated text currently shown in the window, built from Text items and emptied by
		/// Flush or BeginMessage.
		/// </summary>
		private string				m_messageText = string.Empty;
		private bool				m_isMessageBegan;
		private bool				m_isMessageClosing;
		/// <summary>
		/// m_isMessageWaitInput is true while a WaitInput item is at the head of the queue;
		/// m_isMessageInput records a tap received during that wait.
		/// </summary>
		private bool				m_isMessageWaitInput;
		private bool				m_isMessageInput;

		// メッセージプレート.
		private UICanvas		m_messagePlateUI;
		/// <summary>
		/// Hidden plate inside the plate canvas that CreateMessagePlate clones.
		/// </summary>
		private BomUIComponent	m_messagePlateTemplate;

		// バトルポップ.
		private UICanvas		m_battlePopUI;
		/// <summary>
		/// One entry per BattlePopType after LoadBattlePops; GetBattlePop also adds entries on
		/// demand.
		/// </summary>
		private Dictionary<BattlePopType, BattlePopInfo> m_battlePops = new Dictionary<BattlePopType, BattlePopInfo>();

		// バトル UI.
		private UICanvas		m_battleUI;
		/// <summary>
		/// Per-player component lists from the battle canvas, indexed by player number through
		/// GetListItem.
		/// </summary>
		private UIComponentList	m_textPlayerNames;
		private UIComponentList	m_imagePlayerIcons;
		private UIComponentList	m_imagePlayerAvatars;
		private UIComponentList	m_textPlayerItemNums;
		private UIComponentList	m_imagePlayerStates;
		private UIComponentList	m_buttonStamps;
		/// <summary>
		/// Called with the stamp's index when a stamp button is pressed; it may be set after
		/// LoadBattleUI because the button handlers read it at press time.
		/// </summary>
		private Action<int>		m_stampListener;
		private UIComponent		m_buttonPause;
		/// <summary>
		/// Persists across battle canvases and is reapplied whenever the pause button or battle UI
		/// is set.
		/// </summary>
		private bool			m_isControlEnable = true;

		// 対戦から抜ける UI・システムメッセージ.
		private UICanvas		m_exitUI;
		/// <summary>
		/// Action run after the exit confirmation closes with OK; cleared on cancel so it cannot
		/// run later.
		/// </summary>
		private Action			m_exitCallback;
		private UICanvas		m_systemMessageUI;

		// スロット.
		private SlotSequence	m_slotSequence;

		//-----------------------------------------
		// @brief  コンストラクタ.
		//-----------------------------------------
		public BomUIController()
		{
		}

		//-----------------------------------------
		// @brief  更新 (BomGameEngine.LateUpdate から毎フレーム).
		//-----------------------------------------
		public override bool UpdateSystem()
		{
			base.UpdateSystem();

			// ブラインドとタイマーはポーズ中も実時間で進める
			float now = Time.realtimeSinceStartup;
			// Max keeps the delta from going negative. Overlays, click effect and timer use this
			// unscaled delta, while battle pops below use the scaled Time.deltaTime and therefore
			// stop when the time scale is 0.
			float realDeltaTime = Mathf.Max(0.0f, now - m_lastRealTime);
			m_lastRealTime = now;

			// Overlays update before the message queue, so a blind callback that queues messages
			// has them processed in the same frame.
			UpdateTransition(m_blind, realDeltaTime);
			UpdateTransition(m_fade, realDeltaTime);
			UpdateIndicator(m_loading);
			UpdateIndicator(m_connecting);
			UpdateMessage();
			UpdateBattlePops(Time.deltaTime);
			UpdateClickEffect(realDeltaTime);
			UpdateTimer(realDeltaTime);

			return true;
		}

		//-----------------------------------------
		// @brief  クリア (BomGameEngine.Shutdown から).
		//-----------------------------------------
		public override void Clear()
		{
			// Drops pending overlay callbacks, indicator conditions, timer listeners, queued
			// messages and escape locks without calling any of them; overlay alpha, canvases and
			// the other state are left as they are.
			m_blind.callbacks.Clear();
			m_fade.callbacks.Clear();
			m_loading.conditions.Clear();
			m_connecting.conditions.Clear();
			m_timerListeners.Clear();
			m_messageItems.Clear();
			m_locks.Clear();
			base.Clear();
		}

		//=========================================
		// ブラインド・フェード.
		//=========================================

		//-----------------------------------------
		// @brief  ブラインドを開始し、完全に隠れたら callback を呼ぶ.
		// @param[in] order ブラインドの重なり順 (負なら今のまま).
		//-----------------------------------------
		public void StartBlind(Action callback, int order = -1)
		{
			StartBlind(BomSequenceBase.DEFAULT_BLIND_TIME, callback, order);
		}

		//-----------------------------------------
		// @brief  指定の時間でブラインドを開始し、完全に隠れたら callback を呼ぶ.
		//-----------------------------------------
		public void StartBlind(float time, Action callback, int order = -1)
		{
			StartTransition(m_blind, time, callback, order);
		}

		//-----------------------------------------
		// @brief  指定の時間でブラインドを開け、開けきったら callback を呼ぶ.
		//-----------------------------------------
		public void EndBlind(float time, Action callback)
		{
			// The callback is queued, not run, so it fires from UpdateSystem once alpha reaches 0
			// together with anything else still queued; the canvas is not loaded here, so with no
			// canvas only the alpha value moves.
			EndTransition(m_blind, time, callback);
		}

		//-----------------------------------------
		// @brief  指定の時間でフェードアウトし、完全に隠れたら callback を呼ぶ.
		//-----------------------------------------
		public void StartFadeOut(float time, Action callback)
		{
			// The fade always keeps its own sorting order, since -1 is passed.
			StartTransition(m_fade, time, callback, -1);
		}

		//-----------------------------------------
		// @brief  指定の時間でフェードを開け、開けきったら callback を呼ぶ.
		//-----------------------------------------
		public void EndFadeOut(float time, Action callback)
		{
			EndTransition(m_fade, time, callback);
		}

		//-----------------------------------------
		// @brief  ブラインドの UI を取得する (前に出すウィンドウの基準).
		//-----------------------------------------
		public UICanvas GetBlindUI()
		{
			// Creates the blind canvas on first use, so callers can place windows in front of it
			// before any blind has run.
			LoadTransitionUI(m_blind);
			return m_blind.ui;
		}

		//-----------------------------------------
		// @brief  ブラインドもフェードも出ていないか.
		//-----------------------------------------
		public bool IsNotBlinded()
		{
			// A blind or fade that is still fading in or out counts as blinded, so this is true
			// only once both are fully transparent with target 0.
			return !m_blind.IsVisible() && !m_fade.IsVisible();
		}

		//-----------------------------------------
		// @brief  ブラインドの重なり順を標準に戻す.
		//-----------------------------------------
		public void ResetBlindOrder()
		{
			// Undoes an order passed to StartBlind, which otherwise sticks for every later blind.
			m_blind.order = m_blind.defaultOrder;
			if (m_blind.ui != null) {
				m_blind.ui.SetSortingOrder(m_blind.order);
			}
		}

		//=========================================
		// ロック.
		//=========================================

		//-----------------------------------------
		// @brief  オブジェクトの表示状態でかかるロックを設定する.
		// @param[in] target 状態を見るオブジェクト.
		// @param[in] isLockWhenHidden true なら target が非表示の間、false なら表示の間ロックする.
		//-----------------------------------------
		public void SetLock(Lock lockType, GameObject target, bool isLockWhenHidden)
		{
			// Replaces any earlier registration for the lock type; Fade and Blind can be stored
			// but IsLocked never reads them.
			m_locks[lockType] = new LockInfo() { target = target, isLockWhenHidden = isLockWhenHidden };
		}

		//-----------------------------------------
		// @brief  ロック中か.
		//-----------------------------------------
		public bool IsLocked(Lock lockType)
		{
			switch (lockType) {
			case Lock.Fade:
				// Fade and Blind lock while their overlay is visible or still fading, as decided
				// by Transition.IsVisible.
				return m_fade.IsVisible();
			case Lock.Blind:
				return m_blind.IsVisible();
			}

			LockInfo info;
			// An unregistered type, or a target that was destroyed (Unity's == null), counts as
			// unlocked.
			if (!m_locks.TryGetValue(lockType, out info) || info.target == null) {
				return false;
			}
			// activeInHierarchy is used, so a target hidden by an inactive parent counts as
			// hidden. Example: isLockWhenHidden true with an inactive target returns true.
			bool isVisible = info.target.activeInHierarchy;
			return info.isLockWhenHidden ? !isVisible : isVisible;
		}

		//-----------------------------------------
		// @brief  何かのロック中か (ローディング・通信中を含む).
		//-----------------------------------------
		public bool IsLockedAll()
		{
			// With no excludes, every lock type is checked along with both indicators.
			return IsLockedExcludes();
		}

		//-----------------------------------------
		// @brief  指定したもの以外のロック中か (ローディング・通信中を含む).
		//-----------------------------------------
		public bool IsLockedExcludes(params Lock[] excludes)
		{
			// Any registered indicator condition locks everything regardless of excludes; the
			// count reflects the last UpdateIndicator pass, so a condition that just turned false
			// still locks until the next frame.
			if (m_loading.conditions.Count > 0 || m_connecting.conditions.Count > 0) {
				return true;
			}
			// Each remaining Lock value is tested through IsLocked, so
			// IsLockedExcludes(Lock.Blind) still reports a running fade.
			foreach (Lock lockType in Enum.GetValues(typeof(Lock))) {
				if (Array.IndexOf(excludes, lockType) >= 0) {
					continue;
				}
				if (IsLocked(lockType)) {
					return true;
				}
			}
			return false;
		}

		//=========================================
		// ローディング・通信中・チップス.
		//=========================================

		//-----------------------------------------
		// @brief  isLoading が true の間ローディングを表示する.
		//-----------------------------------------
		public void StartLoading(Func<bool> isLoading, int order = -1)
		{
			// A negative order uses the default 1100; because the canvas is shared, the order from
			// the latest call wins.
			StartIndicator(m_loading, isLoading, order);
		}

		//-----------------------------------------
		// @brief  isConnecting が true の間通信中を表示する.
		//-----------------------------------------
		public void StartConnecting(Func<bool> isConnecting)
		{
			StartIndicator(m_connecting, isConnecting, -1);
		}

		//-----------------------------------------
		// @brief  ローディングの文字を設定する.
		//-----------------------------------------
		public void SetLoadingText(string text)
		{
			// Loads the canvas if needed but does not show it; visibility follows the registered
			// conditions.
			LoadIndicatorUI(m_loading);
			SetText(m_loading.ui, "text.Loading", text);
		}

		//-----------------------------------------
		// @brief  ローディング・通信中・チップスをすべて止める (エラーで止まる時など).
		//-----------------------------------------
		public void StopAllLoading()
		{
			// Conditions are cleared and the indicators updated at once, so both hide during this
			// call rather than on the next frame.
			m_loading.conditions.Clear();
			m_connecting.conditions.Clear();
			UpdateIndicator(m_loading);
			UpdateIndicator(m_connecting);
			CloseTips();
		}

		//-----------------------------------------
		// @brief  チップスを読み込む ("lang:tips.<category>.<n>").
		//-----------------------------------------
		public void LoadTips(int category)
		{
			// The key prefix ends with a dot, e.g. category 3 searches lang:tips.3.1,
			// lang:tips.3.2 and so on.
			CollectTips("lang:tips." + category + ".");
		}

		//-----------------------------------------
		// @brief  ステージのチップスを読み込む ("lang:tips.stage<stageId>.<n>"、無ければ標準).
		//-----------------------------------------
		public void LoadStageTips(int stageId)
		{
			CollectTips("lang:tips.stage" + stageId + ".");
			// The stage search has already replaced the list; if it found nothing, the default
			// category fills it instead.
			if (m_tipsKeys.Count <= 0) {
				LoadTips(STAGE_TIPS_CATEGORY);
			}
		}

		//-----------------------------------------
		// @brief  チップスを開く.
		// @param[in] index 表示するチップス (負ならランダム).
		//-----------------------------------------
		public void OpenTips(int index)
		{
			// With no collected tips nothing opens, so LoadTips or LoadStageTips must run first.
			if (m_tipsKeys.Count <= 0) {
				return;
			}
			if (m_tipsUI == null) {
				// The canvas is created on first open and then reused; CloseTips only hides it.
				m_tipsUI = InstantiateBootUI(UI_TIPS, TIPS_ORDER);
			}
			// A negative index picks a random tip, and other values wrap: with 3 tips, index 5
			// shows the third (5 % 3 = 2).
			m_tipsIndex = (index < 0) ? m_random.Next(m_tipsKeys.Count) : (index % m_tipsKeys.Count);
			ShowTips();
		}

		//-----------------------------------------
		// @brief  次のチップスを表示する.
		//-----------------------------------------
		public void NextTips()
		{
			if (m_tipsKeys.Count <= 0 || m_tipsUI == null) {
				return;
			}
			// Wraps to the first tip after the last; does nothing until OpenTips has created the
			// canvas.
			m_tipsIndex = (m_tipsIndex + 1) % m_tipsKeys.Count;
			ShowTips();
		}

		//-----------------------------------------
		// @brief  チップスを閉じる.
		//-----------------------------------------
		public void CloseTips()
		{
			if (m_tipsUI != null) {
				// Only hides the canvas; the collected keys and the current index remain for the
				// next OpenTips or NextTips.
				m_tipsUI.SetVisibility(false);
			}
		}

		//-----------------------------------------
		// @brief  エラーでゲームを止める.
		// @param[in] showError エラーを知らせる処理 (引数を呼ぶとロゴからやり直す). null ならすぐにやり直す.
		//-----------------------------------------
		public void HaltByError(Action<Action> showError = null)
		{
			// Re-entry guard: while a halt is running, later error halts are ignored, and if
			// showError never calls its argument the guard stays set.
			if (m_isHalting) {
				return;
			}
			m_isHalting = true;
			StopAllLoading();

			// Restart path: cover the screen with the blind, then remove every sequence and switch
			// to LogoSequence; the guard is released only once the blind is fully shown.
			Action next = () => {
				StartBlind(() => {
					m_isHalting = false;
					SequenceManager sequenceManager = BomGameEngine.GetInstance().GetSequenceManager();
					sequenceManager.RemoveAll();
					sequenceManager.Change(new LogoSequence());
				});
			};
			if (showError != null) {
				// showError receives the restart action and must call it for the restart to
				// happen.
				showError(next);
			} else {
				next();
			}
		}

		//-----------------------------------------
		// @brief  アプリケーションを終了する.
		//-----------------------------------------
		public void QuitApplication()
		{
			Application.Quit();
		}

		//=========================================
		// 背景・ユーザーステータス・クリックエフェクト・タイマー.
		//=========================================

		//-----------------------------------------
		// @brief  標準の背景を読み込む (BOOT).
		//-----------------------------------------
		public void LoadBg()
		{
			// Loads the BOOT background once; later calls keep whatever background is current.
			if (m_bgUI != null) {
				return;
			}
			m_bgUI = InstantiateBootUI(UI_BG, BG_ORDER);
			m_bgName = UI_BG;
			UpdateBgVisibility();
		}

		//-----------------------------------------
		// @brief  背景を変える (UI アセットバンドルのプレハブ名).
		//-----------------------------------------
		public void ChangeBg(string name)
		{
			// Empty names are ignored, and so is the current name while a background exists;
			// LoadBg records the BOOT name, so passing that same name here changes nothing.
			if (string.IsNullOrEmpty(name) || (name == m_bgName && m_bgUI != null)) {
				return;
			}
			// The new canvas is created before the old one is destroyed, so a failed load keeps
			// the previous background.
			UICanvas bgUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(name), BG_ORDER);
			if (bgUI == null) {
				return;
			}
			if (m_bgUI != null) {
				GameObject.Destroy(m_bgUI.gameObject);
			}
			m_bgUI = bgUI;
			m_bgName = name;
			UpdateBgVisibility();
		}

		public void EnableBg()
		{
			m_isBgEnable = true;
			UpdateBgVisibility();
		}

		public void DisableBg()
		{
			m_isBgEnable = false;
			UpdateBgVisibility();
		}

		//-----------------------------------------
		// @brief  ユーザーステータス (ハート・コイン・ダイヤ) を読み込む.
		// @return 読み込めたら true.
		//-----------------------------------------
		public bool LoadUserStatus()
		{
			// Created once; false is returned only when instantiation fails, and the heart
			// listener is attached only at creation, so it is not added twice.
			if (m_userStatusUI == null) {
				m_userStatusUI = InstantiateBootUI(UI_USER_STATUS, USER_STATUS_ORDER);
				if (m_userStatusUI == null) {
					return false;
				}
				m_userStatusUI.SetInteractableControl(true);
				UIComponent heart = m_userStatusUI.GetUIComponent(USER_STATUS_HEART);
				if (heart != null) {
					// ハートが無ければハート不足ポップアップ (ダイヤで回復)
					heart.AddDecideEventListener((data) => { CheckHeart(); });
				}
				UpdateUserStatus();
			}
			return true;
		}

		public void EnableUserStatus()
		{
			m_isUserStatusEnable = true;
			UpdateUserStatus();
		}

		public void DisableUserStatus()
		{
			m_isUserStatusEnable = false;
			UpdateUserStatus();
		}

		//-----------------------------------------
		// @brief  key のユーザーステータスの操作禁止を解く (すべて解けたら操作できる).
		//-----------------------------------------
		public void EnableUserStatusInteractable(string key)
		{
			// Removing a key that was never added does nothing; interactability returns only when
			// every key has been removed.
			m_userStatusLocks.Remove(key);
			UpdateUserStatus();
		}

		//-----------------------------------------
		// @brief  key でユーザーステータスを操作できなくする.
		//-----------------------------------------
		public void DisableUserStatusInteractable(string key)
		{
			// The set ignores duplicates, so two disables with the same key are undone by one
			// enable.
			m_userStatusLocks.Add(key);
			UpdateUserStatus();
		}

		public void EnableHeartButtonInteractable()
		{
			// The heart and diamond flags apply to their buttons on their own, apart from the
			// key-based lock on the whole canvas.
			m_isHeartButtonEnable = true;
			UpdateUserStatus();
		}

		public void DisableHeartButtonInteractable()
		{
			m_isHeartButtonEnable = false;
			UpdateUserStatus();
		}

		public void EnableDiamondButtonInteractable()
		{
			m_isDiamondButtonEnable = true;
			UpdateUserStatus();
		}

		public void DisableDiamondButtonInteractable()
		{
			m_isDiamondButtonEnable = false;
			UpdateUserStatus();
		}

		//-----------------------------------------
		// @brief  ユーザーステータスのコインのパーティクルを出す・消す.
		//-----------------------------------------
		public void SetParticleCoin(bool isVisible)
		{
			if (m_userStatusUI != null) {
				SetVisibility(m_userStatusUI, "particle.Coin", isVisible);
			}
		}

		//-----------------------------------------
		// @brief  ハートが減った演出をユーザーステータスで再生する.
		//-----------------------------------------
		public void SendLostHeart()
		{
			if (m_userStatusUI == null) {
				return;
			}
			UIComponent heart = m_userStatusUI.GetUIComponent(USER_STATUS_HEART);
			if (heart != null) {
				// Fires the LostHeart animator trigger on the heart button; nothing happens when
				// the user status is not loaded.
				heart.SetTrigger("LostHeart");
			}
		}

		//-----------------------------------------
		// @brief  クリックエフェクトを読み込む.
		//-----------------------------------------
		public void LoadClickEffet()
		{
			if (m_clickEffectUI == null) {
				// Sorted at 20001, one above the connecting indicator, so taps still show an
				// effect over it.
				m_clickEffectUI = InstantiateBootUI(UI_CLICK_EFFECT, CONNECTING_ORDER + 1);
				// Starts hidden with no pending timer.
				ClearClickEffect();
			}
		}

		public void SetClickEffect(bool isEnable)
		{
			m_isClickEffectEnable = isEnable;
			// Disabling also hides an effect already showing; enabling shows nothing until the
			// next press.
			if (!isEnable) {
				ClearClickEffect();
			}
		}

		public void ClearClickEffect()
		{
			m_clickEffectTime = 0.0f;
			if (m_clickEffectUI != null) {
				SetVisibility(m_clickEffectUI, "effect.Click", false);
			}
		}

		//-----------------------------------------
		// @brief  1秒ごとに呼ぶ処理を登録する.
		//-----------------------------------------
		public void AddTimerListener(Action listener)
		{
			// Null and already-registered listeners are ignored, so adding the same delegate twice
			// still calls it once per tick.
			if (listener != null && !m_timerListeners.Contains(listener)) {
				m_timerListeners.Add(listener);
			}
		}

		public void RemoveTimerListener(Action listener)
		{
			m_timerListeners.Remove(listener);
		}

		//=========================================
		// サウンド.
		//=========================================

		//-----------------------------------------
		// @brief  鳴っている BGM を止めて BGM を再生する (NON なら止めるだけ).
		//-----------------------------------------
		public void PlayBGM(USndDefine.Label label)
		{
			// The BGM category is stopped first, so NON works as a plain stop; the label is passed
			// to the sound engine by its enum name.
			StopBGM();
			if (label == USndDefine.Label.NON) {
				return;
			}
			BomGameEngine.GetInstance().GetSoundEngine().Play(label.ToString());
		}

		public void StopBGM()
		{
			BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USndDefine.Category.BGM);
		}

		public void PlaySE(USndDefine.Label label)
		{
			// Unlike PlayBGM, nothing is stopped first.
			BomGameEngine.GetInstance().GetSoundEngine().Play(label.ToString());
		}

		//=========================================
		// 文字列.
		//=========================================

		//-----------------------------------------
		// @brief  言語キーの文字列に値を埋め込む.
		//-----------------------------------------
		public string GetFormatText(string key, params object[] args)
		{
			// The key is localized by GetLang before formatting; a placeholder index at or beyond
			// args.Length makes string.Format throw.
			return string.Format(GetLang(key), args);
		}

		//=========================================
		// 画面から開くポップアップ・確認.
		//=========================================

		//-----------------------------------------
		// @brief  ダイヤショップを開く.
		// @param[in] callback 閉じた時 (買ったら true).
		// @param[in] isGame バトル中から開くか.
		//-----------------------------------------
		public void OpenDiamondShop(Action<bool> callback = null, bool isGame = false)
		{
			// The shop sequence is added only after the blind fully covers the screen, and
			// callback is handed to it unchanged.
			StartBlind(() => {
				DiamondShopSequence.ParamsInfo param = new DiamondShopSequence.ParamsInfo();
				param.callback = callback;
				param.isGame = isGame;
				BomGameEngine.GetInstance().GetSequenceManager().Add(new DiamondShopSequence(param));
			});
		}

		//-----------------------------------------
		// @brief  アイテムショップを開く.
		//-----------------------------------------
		public void OpenItemShop(Action<bool> callback)
		{
			StartBlind(() => {
				ItemShopSequence.StartSequence(callback);
			});
		}

		//-----------------------------------------
		// @brief  ダイヤでショップのアイテムを買う (確認して、足りなければダイヤショップへ).
		// @param[in] callback 終了時 (買ったら true).
		// @param[in] parent 確認ポップアップを前に出す UI.
		//-----------------------------------------
		public void BuyShopItem(BomType.GIFT.ItemID itemId, Action<bool> callback, UICanvas parent)
		{
			ShopItem shopItem = BomGameEngine.GetCommonWork().ServerData.shopItemList.GetShopItem(itemId);
			// A missing shop entry is reported as a connection error, and the callback gets false.
			if (shopItem == null) {
				PopupSequence.OpenErrorPopup("lang:WebApi.connectionError", () => { InvokeCallback(callback, false); });
				return;
			}

			string title = "lang:shop.buy.title";
			// The message fills in item name, amount, unit and diamond price, in that order.
			string message = GetFormatText("lang:shop.buy.message", GetUtility.GetItemName(itemId), shopItem.amount, GetUtility.GetItemUnit(itemId), shopItem.vmPrice);
			PopupSequence.OpenYesNoPopup(message, title, () => {
				// Diamonds are checked when Yes is pressed; if short, the diamond shop opens and
				// the callback gets false whether or not diamonds are bought there, so the
				// purchase has to be started again.
				if (BomUIComponent.GetDiamondNum() < shopItem.vmPrice) {
					// ダイヤが足りない
					OpenDiamondShop((isBought) => { InvokeCallback(callback, false); }, false);
					return;
				}
				// A local flag captured by the indicator condition keeps the connecting display up
				// until the response handler clears it; the display then hides on the next
				// UpdateSystem.
				bool isConnecting = true;
				StartConnecting(() => isConnecting);
				// The purchase is sent as shop.BuyItem with item_id set to the enum's integer
				// value.
				BomWebApi.Request("shop.BuyItem", (BomWebApiError err) => {
					isConnecting = false;
					if (err != null) {
						// Server errors show an error popup and report false through that popup's
						// callback.
						PopupSequence.OpenErrorPopup(err, () => { InvokeCallback(callback, false); });
						return;
					}
					InvokeCallback(callback, true);
				}, "item_id", (int)itemId);
			}, () => {
				// Choosing No reports false without any request.
				InvokeCallback(callback, false);
			}, (canvas) => {
				if (parent != null) {
					canvas.FrontOf(parent, 5);
				}
			});
		}

		//-----------------------------------------
		// @brief  コインが足りない (簡易版) ポップアップを開く.
		//-----------------------------------------
		public void OpenNoCoinSimplePopup()
		{
			NoCoinPopupSequence.ParamsInfo param = new NoCoinPopupSequence.ParamsInfo();
			param.isSimple = true;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new NoCoinPopupSequence(param));
		}

		//-----------------------------------------
		// @brief  レンタルのコインが足りないポップアップを開く.
		//-----------------------------------------
		public void OpenNoCoinForRentalPopup()
		{
			NoCoinPopupSequence.ParamsInfo param = new NoCoinPopupSequence.ParamsInfo();
			param.isRental = true;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new NoCoinPopupSequence(param));
		}

		//-----------------------------------------
		// @brief  動画広告でアイテムをもらうポップアップを開く.
		//-----------------------------------------
		public void OpenVideoAdsPopup(string message, string title, BomType.GIFT.ItemID itemID, BomType.AD_LOCATION adLocation, Action okCallback)
		{
			VideoAdsPopupSequence.ParamsInfo param = new VideoAdsPopupSequence.ParamsInfo();
			param.message = message;
			param.title = title;
			param.itemID = itemID;
			param.adLocation = adLocation;
			param.okCallback = okCallback;
			// Every argument is passed through unchanged to the video ads sequence.
			BomGameEngine.GetInstance().GetSequenceManager().Add(new VideoAdsPopupSequence(param));
		}

		//-----------------------------------------
		// @brief  練習ステージの続行ポップアップを開く.
		//-----------------------------------------
		public void OpenPracticeContinuePopup(Action continueCallback, Action cancelCallback)
		{
			PracticeContinuePopupSequence.ParamsInfo param = new PracticeContinuePopupSequence.ParamsInfo();
			param.continueCallback = continueCallback;
			param.cancelCallback = cancelCallback;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new PracticeContinuePopupSequence(param));
		}

		//-----------------------------------------
		// @brief  COM 対戦のコンティニュー (ダイヤを使う) ポップアップを開く.
		// @param[in] isVsChara ボムキャラと対戦中か.
		//-----------------------------------------
		public void OpenContinuePopup(bool isVsChara, Action continueCallback, Action cancelCallback)
		{
			// Sorted at 301, above the message canvas; if the prefab cannot be created, the cancel
			// callback runs at once.
			UICanvas popup = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_CONTINUE_POPUP), MESSAGE_ORDER + 1);
			if (popup == null) {
				InvokeCallback(cancelCallback);
				return;
			}
			// Shows the current continue price and, only against a bomb character, the VsChara
			// text.
			SetText(popup, "text.Price", BomUIComponent.GetDiamondNumForContinue().ToString());
			SetVisibility(popup, "text.VsChara", isVsChara);

			// close plays the disappear animation, destroys the popup and then runs the given
			// callback, so continue and cancel end the popup the same way.
			Action<Action> close = (callback) => {
				popup.Disappear(() => {
					GameObject.Destroy(popup.gameObject);
					InvokeCallback(callback);
				});
			};

			UIComponent buttonContinue = popup.GetUIComponent("button.Continue");
			if (buttonContinue != null) {
				buttonContinue.AddDecideEventListener((data) => {
					// Too few diamonds opens the diamond shop and leaves this popup open for
					// another try.
					if (!BomUIComponent.HasDiamondForContinue()) {
						OpenDiamondShop(null, true);
						return;
					}
					bool isConnecting = true;
					StartConnecting(() => isConnecting);
					BattleParameter param = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
					// Stage id 0 is sent when no battle parameter or stage data is available.
					int stageId = (param != null && param.stageData != null) ? param.stageData.stageId : 0;
					BomWebApi.Request<ContinueBattle>("stage.ContinueBattle", (BomWebApiError err, ContinueBattle result) => {
						isConnecting = false;
						if (err != null) {
							// A transport error shows an error popup and keeps the continue popup
							// open without running any callback.
							PopupSequence.OpenErrorPopup(err);
							return;
						}
						// A nonzero server error code is handled the same way as a diamond
						// shortage.
						if (result.errorCode != 0) {
							OpenDiamondShop(null, true);
							return;
						}
						close(continueCallback);
					}, "stage_id", stageId);
				});
			}
			UIComponent buttonCancel = popup.GetUIComponent("button.Cancel");
			if (buttonCancel != null) {
				// Cancel closes without any request.
				buttonCancel.AddDecideEventListener((data) => { close(cancelCallback); });
			}
			// Appear is called after all listeners are in place.
			popup.Appear();
		}

		//-----------------------------------------
		// @brief  アバターを使えるか確認する (使えなければ期限切れを知らせる).
		//-----------------------------------------
		public bool CheckAvatar(Action<bool> callback = null)
		{
			// Returns true at once when the avatar can be used; otherwise it opens the expiry
			// popup with callback and returns false, so callback is used only on that path.
			if (BomUIComponent.CanUseAvatar()) {
				return true;
			}
			AvatarData avatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData();
			AvatarPopupSequence.StartSequence(AvatarPopupSequence.Type.Expire, avatarData.avatarId, callback);
			return false;
		}

		//-----------------------------------------
		// @brief  ハートがあるか確認する (無ければハート不足ポップアップ).
		//-----------------------------------------
		public bool CheckHeart()
		{
			if (BomUIComponent.HasHeart()) {
				return true;
			}
			// A fresh no-heart popup sequence is added on every failing call.
			BomGameEngine.GetInstance().GetSequenceManager().Add(new NoHeartPopupSequence(new NoHeartPopupSequence.ParamsInfo()));
			return false;
		}

		//-----------------------------------------
		// @brief  コインかオンライン対戦チケットがあるか確認する (無ければ不足ポップアップ).
		//-----------------------------------------
		public bool CheckCoin(int coin)
		{
			// Either enough coins or any online battle ticket passes; e.g. 0 coins with a ticket
			// returns true.
			if (BomUIComponent.GetCoinNum() >= coin || BomUIComponent.HasOnlineBattleTicket()) {
				return true;
			}
			BomGameEngine.GetInstance().GetSequenceManager().Add(new NoCoinPopupSequence(new NoCoinPopupSequence.ParamsInfo()));
			return false;
		}

		//-----------------------------------------
		// @brief  フレンド対戦の部屋を作るコインかチケットがあるか確認する.
		// @param[in] isTreat おごり部屋か.
		//-----------------------------------------
		public bool CheckCreateFriendRoomCoin(bool isTreat)
		{
			// Treat rooms need a treat ticket or treat coins, normal rooms a normal ticket or
			// coins; both fall through to the friend no-coin popup.
			bool hasCoin = isTreat
				? (BomUIComponent.HasGochiFriendBattleTicket() || BomUIComponent.HasGochiCoinForFriendBattle())
				: (BomUIComponent.HasFriendBattleTicket() || BomUIComponent.HasCoinForFriendBattle());
			return CheckFriendRoomCoin(hasCoin);
		}

		//-----------------------------------------
		// @brief  フレンド対戦の部屋に入るコインかチケットがあるか確認する (おごり部屋は不要).
		//-----------------------------------------
		public bool CheckJoinFriendRoomCoin(bool isTreat)
		{
			// Joining a treat room always passes; other rooms need a friend battle ticket or
			// coins.
			bool hasCoin = isTreat || BomUIComponent.HasFriendBattleTicket() || BomUIComponent.HasCoinForFriendBattle();
			return CheckFriendRoomCoin(hasCoin);
		}

		//-----------------------------------------
		// @brief  スーパーボムの画像を読み込んでおく (キャラクター選択用).
		//-----------------------------------------
		public void LoadSuperBombSprites()
		{
			// Only walks the user's avatars and logs a warning for each whose asset has no bomb
			// image; no sprite is loaded or kept here.
			foreach (AvatarData avatarData in BomGameEngine.GetCommonWork().ServerData.userAvatarData.avatarList.Values) {
				AvatarAssetData assetData = AvatarAssetData.GetAsset(avatarData.assetId);
				if (assetData != null && assetData.avatarBombImage == null) {
					Debug.LogWarning("BomUIController: no super bomb sprite for avatar " + avatarData.assetId);
				}
			}
		}

		//-----------------------------------------
		// @brief  ランクのメダルを生成する.
		//-----------------------------------------
		public UIComponent CreateMedal(int rankAssetId, int rankVar, GameObject parent)
		{
			// The rank asset is looked up by the id's decimal string; a missing asset, an empty
			// list or a missing prefab returns null.
			MedalAssetData medalAsset = MedalAssetData.GetAsset(rankAssetId.ToString());
			if (medalAsset == null || medalAsset.medalList == null || medalAsset.medalList.Length <= 0) {
				return null;
			}
			// rankVar is clamped into the list: with 3 medals, 5 gives the last and -1 the first.
			int index = Mathf.Clamp(rankVar, 0, medalAsset.medalList.Length - 1);
			GameObject prefab = medalAsset.medalList[index].medalPrefab;
			if (prefab == null) {
				return null;
			}
			return Instantiate(prefab, parent);
		}

		//-----------------------------------------
		// @brief  スロットを開始する.
		//-----------------------------------------
		public void StartSlot(SlotResultData slotResultData, Action callback)
		{
			SlotSequence.Param param = new SlotSequence.Param();
			param.slotResultData = slotResultData;
			param.callback = callback;
			// Kept so that IsSlot and CancelSlot can find the sequence in the manager later.
			m_slotSequence = new SlotSequence(param);
			BomGameEngine.GetInstance().GetSequenceManager().Add(m_slotSequence);
		}

		//-----------------------------------------
		// @brief  スロット中か.
		//-----------------------------------------
		public bool IsSlot()
		{
			if (m_slotSequence == null) {
				return false;
			}
			// A sequence no longer found in the manager is treated as ended, and the reference is
			// dropped.
			if (BomGameEngine.GetInstance().GetSequenceManager().GetSequenceIndex(m_slotSequence) < 0) {
				m_slotSequence = null;
				return false;
			}
			return true;
		}

		//-----------------------------------------
		// @brief  スロットを閉じる.
		//-----------------------------------------
		public void CancelSlot()
		{
			if (IsSlot()) {
				// RemoveAt is called only for a sequence still in the manager; the reference is
				// cleared either way.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(m_slotSequence);
			}
			m_slotSequence = null;
		}

		//=========================================
		// メッセージ.
		//=========================================

		//-----------------------------------------
		// @brief  メッセージの UI を読み込む.
		//-----------------------------------------
		public void LoadMessageUI()
		{
			// Loaded once and kept until UnloadMessageUI; BeginMessage and BeginMessageChara call
			// this on demand.
			if (m_messageUI != null) {
				return;
			}
			m_messageUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_MESSAGE), MESSAGE_ORDER);
			if (m_messageUI == null) {
				return;
			}
			// Every window and character starts hidden; BeginMessage and BeginMessageChara show
			// the one needed.
			foreach (MessageType type in Enum.GetValues(typeof(MessageType))) {
				SetVisibility(m_messageUI, GetMessageWindowName(type), false);
			}
			foreach (MessageCharaType type in Enum.GetValues(typeof(MessageCharaType))) {
				SetVisibility(m_messageUI, GetMessageCharaName(type), false);
			}
			UIComponent input = m_messageUI.GetUIComponent("button.Input");
			if (input != null) {
				// Input is taken on pointer down rather than on decide.
				input.AddPointerDownEventListener(OnMessageInput);
			}
		}

		public void UnloadMessageUI()
		{
			if (m_messageUI != null) {
				GameObject.Destroy(m_messageUI.gameObject);
			}
			m_messageUI = null;
			m_messageWindow = null;
			m_messageItems.Clear();
			m_isMessageBegan = false;
			m_isMessageClosing = false;
			// m_isMessageInput is not reset here, but BeginMessage resets it before any new wait.
			m_isMessageWaitInput = false;
		}

		//-----------------------------------------
		// @brief  メッセージを始める (ウィンドウを開く).
		//-----------------------------------------
		public void BeginMessage(MessageType type)
		{
			LoadMessageUI();
			// If the UI failed to load or has no window of this type, the queue still runs but
			// nothing is shown.
			UICanvas window = (m_messageUI != null) ? m_messageUI.GetUICanvas(GetMessageWindowName(type)) : null;
			// Switching window type hides the previous window at once, without its disappear
			// animation.
			if (m_messageWindow != null && m_messageWindow != window) {
				m_messageWindow.SetVisibility(false);
			}
			m_messageWindow = window;
			// Beginning again discards queued items without calling them and clears the text and
			// input state.
			m_messageItems.Clear();
			m_messageText = string.Empty;
			m_isMessageBegan = true;
			m_isMessageClosing = false;
			m_isMessageWaitInput = false;
			m_isMessageInput = false;
			if (m_messageWindow != null) {
				m_messageWindow.SetVisibility(true);
				m_messageWindow.Appear();
				SetText(m_messageWindow, "text.Message", string.Empty);
				SetVisibility(m_messageWindow, "icon.WaitInput", false);
			}
		}

		//-----------------------------------------
		// @brief  メッセージを追加する.
		//-----------------------------------------
		public void AddMessage(string text, Action<object> callback = null)
		{
			// Items are only queued; UpdateMessage handles them on the next UpdateSystem, and only
			// while a message has begun.
			m_messageItems.Add(new MessageItem() { type = MessageItemType.Text, text = text, callback = callback });
		}

		//-----------------------------------------
		// @brief  入力待ちを追加する.
		//-----------------------------------------
		public void AddMessageWaitInput(Action<object> callback = null)
		{
			// Queues a pause until the next tap; its callback runs after the tap is consumed.
			m_messageItems.Add(new MessageItem() { type = MessageItemType.WaitInput, callback = callback });
		}

		//-----------------------------------------
		// @brief  表示中の文字を消す処理を追加する.
		//-----------------------------------------
		public void AddMessageFlush(Action<object> callback = null, object param = null)
		{
			// param is handed to callback after the flush; Text and WaitInput items always pass
			// null.
			m_messageItems.Add(new MessageItem() { type = MessageItemType.Flush, callback = callback, param = param });
		}

		//-----------------------------------------
		// @brief  メッセージを始めているか.
		//-----------------------------------------
		public bool IsMessageBegan()
		{
			return m_isMessageBegan;
		}

		//-----------------------------------------
		// @brief  追加したメッセージをすべて処理したか.
		//-----------------------------------------
		public bool IsMessageEnd()
		{
			// Also true before anything is added, so wait on this only after queuing.
			return m_messageItems.Count <= 0;
		}

		//-----------------------------------------
		// @brief  入力待ちか.
		//-----------------------------------------
		public bool IsMessageWaitInput()
		{
			return m_isMessageWaitInput;
		}

		//-----------------------------------------
		// @brief  ウィンドウが閉じきるのを待っているか.
		//-----------------------------------------
		public bool IsMessageWaitEnd()
		{
			return m_isMessageClosing;
		}

		//-----------------------------------------
		// @brief  メッセージを終える (ウィンドウを閉じる).
		//-----------------------------------------
		public void EndMessage()
		{
			// Queued items are dropped without calling their callbacks. With no window,
			// m_isMessageClosing is never set, so IsMessageWaitEnd is false at once.
			if (!m_isMessageBegan) {
				return;
			}
			m_isMessageBegan = false;
			m_isMessageWaitInput = false;
			m_messageItems.Clear();

			UICanvas window = m_messageWindow;
			m_messageWindow = null;
			if (window == null) {
				return;
			}
			m_isMessageClosing = true;
			window.Disappear(() => {
				m_isMessageClosing = false;
			});
		}

		//-----------------------------------------
		// @brief  メッセージのキャラクターを出す.
		//-----------------------------------------
		public void BeginMessageChara(MessageCharaType type)
		{
			LoadMessageUI();
			if (m_messageUI != null) {
				// Several characters can be shown at once; EndMessageChara hides them all.
				SetVisibility(m_messageUI, GetMessageCharaName(type), true);
			}
		}

		//-----------------------------------------
		// @brief  メッセージのキャラクターを消す.
		//-----------------------------------------
		public void EndMessageChara()
		{
			if (m_messageUI == null) {
				return;
			}
			foreach (MessageCharaType type in Enum.GetValues(typeof(MessageCharaType))) {
				SetVisibility(m_messageUI, GetMessageCharaName(type), false);
			}
		}

		//-----------------------------------------
		// @brief  メッセージへの入力 (画面タップ・戻るキー).
		//-----------------------------------------
		public void OnMessageInput(UIEventData data)
		{
			// Taps outside a wait are ignored, so an early tap cannot skip the next wait.
			if (m_isMessageWaitInput) {
				m_isMessageInput = true;
			}
		}

		//-----------------------------------------
		// @brief  ボタン入力の代わり (ゲームパッドの決定ボタン).
		//-----------------------------------------
		public void Click()
		{
			// SetInput comes from the base controller; the message input is then fed as if the
			// screen had been tapped.
			SetInput();
			OnMessageInput(null);
		}

		//=========================================
		// メッセージプレート (キャラクターの上の名前・吹き出し).
		//=========================================

		public void LoadMessagePlateUI()
		{
			if (m_messagePlateUI != null) {
				return;
			}
			m_messagePlateUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_MESSAGE_PLATE), MESSAGE_ORDER - 1);
			if (m_messagePlateUI == null) {
				return;
			}
			// The child named plate serves as a hidden template; if it is missing or not a
			// BomUIComponent, CreateMessagePlate returns null.
			m_messagePlateTemplate = m_messagePlateUI.GetUIComponent("plate") as BomUIComponent;
			if (m_messagePlateTemplate != null) {
				m_messagePlateTemplate.SetVisibility(false);
			}
		}

		public void UnloadMessagePlateUI()
		{
			if (m_messagePlateUI != null) {
				GameObject.Destroy(m_messagePlateUI.gameObject);
			}
			m_messagePlateUI = null;
			m_messagePlateTemplate = null;
		}

		//-----------------------------------------
		// @brief  メッセージプレートを作る (最初は非表示).
		//-----------------------------------------
		public BomUIComponent CreateMessagePlate()
		{
			LoadMessagePlateUI();
			// If the canvas loaded but has no template, every call returns null; a missing canvas
			// is retried on each call.
			if (m_messagePlateTemplate == null) {
				return null;
			}
			// Each copy is parented to the plate canvas, so UnloadMessagePlateUI destroys all
			// plates along with it.
			BomUIComponent plate = Instantiate(m_messagePlateTemplate.gameObject, m_messagePlateUI.gameObject) as BomUIComponent;
			if (plate != null) {
				plate.SetVisibility(false);
			}
			return plate;
		}

		public void DestroyMessagePlate(BomUIComponent plate)
		{
			if (plate != null) {
				// Destroys only the given plate; the template and canvas stay.
				GameObject.Destroy(plate.gameObject);
			}
		}

		public void SetMessagePlateText(BomUIComponent plate, string text)
		{
			// Falls back to the plate itself when it has no text.Message child.
			if (plate != null) {
				(plate.GetUIComponent("text.Message") ?? plate).SetText(text);
			}
		}

		//-----------------------------------------
		// @brief  メッセージプレートをワールド座標 position に置く.
		//-----------------------------------------
		public void SetMessagePlatePosition(BomUIComponent plate, Vector2 position)
		{
			if (plate != null) {
				Vector3 current = plate.transform.position;
				// Only x and y come from position; the plate's z is kept.
				plate.transform.position = new Vector3(position.x, position.y, current.z);
			}
		}

		public void SetMessagePlateVisibility(BomUIComponent plate, bool isVisible)
		{
			if (plate != null) {
				plate.SetVisibility(isVisible);
			}
		}

		public void SetMessagePlateColor(BomUIComponent plate, PlateColor color)
		{
			if (plate == null) {
				return;
			}
			UIComponent image = plate.GetUIComponent("image.Plate") ?? plate;
			// The player's own plate is tinted (1, 0.85, 0.2) and every other plate is set to
			// white, so a plate can be switched back and forth.
			image.SetImageColor(color == PlateColor.PlayerSelf ? new Color(1.0f, 0.85f, 0.2f, 1.0f) : Color.white);
		}

		//-----------------------------------------
		// @brief  メッセージプレートにランクのアイコンを出す.
		//-----------------------------------------
		public void SetMessagePlateIcon(BomUIComponent plate, int rank)
		{
			if (plate == null) {
				return;
			}
			UIComponent icon = plate.GetUIComponent("image.Icon");
			if (icon != null) {
				// rank is used as a player icon asset id; an unknown id leaves the image
				// unchanged.
				SetIconImage(icon, rank);
			}
		}

		//=========================================
		// バトルポップ.
		//=========================================

		//-----------------------------------------
		// @brief  バトルポップを読み込む.
		// @param[in] isBossByRule ボス戦か (開始ポップが変わる).
		// @param[in] isRushByRule ラッシュ戦か (開始ポップが変わる).
		//-----------------------------------------
		public void LoadBattlePops(BattleParameter.BattleType battleType, bool isBossByRule, bool isRushByRule)
		{
			// Reloading first destroys the previous canvas and forgets all pop states, including
			// running pops whose onFinished then never runs.
			UnloadBattlePops();
			m_battlePopUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_BATTLE_POP), BATTLE_POP_ORDER);
			if (m_battlePopUI == null) {
				return;
			}
			foreach (BattlePopType type in Enum.GetValues(typeof(BattlePopType))) {
				string name = "pop." + type;
				UICanvas pop = null;
				// StageStart uses the .Boss child when isBossByRule, else the .Rush child when
				// isRushByRule; a missing variant falls back to the plain pop.StageStart, not to
				// the other variant.
				if (type == BattlePopType.StageStart && isBossByRule) {
					pop = m_battlePopUI.GetUICanvas(name + ".Boss");
				} else if (type == BattlePopType.StageStart && isRushByRule) {
					pop = m_battlePopUI.GetUICanvas(name + ".Rush");
				}
				if (pop == null) {
					pop = m_battlePopUI.GetUICanvas(name);
				}
				if (pop != null) {
					pop.SetVisibility(false);
				}
				// Every type gets an entry even without a canvas, so timing and onFinished still
				// work for pops absent from the prefab.
				m_battlePops[type] = new BattlePopInfo() { ui = pop };
			}
		}

		public void UnloadBattlePops()
		{
			if (m_battlePopUI != null) {
				GameObject.Destroy(m_battlePopUI.gameObject);
			}
			m_battlePopUI = null;
			m_battlePops.Clear();
		}

		//-----------------------------------------
		// @brief  バトルポップを開始する.
		// @param[in] onFinished 最後まで再生した時.
		// @param[in] avatarId アバターのカットインに出すボムキャラ.
		//-----------------------------------------
		public void StartBattlePop(BattlePopType type, Action onFinished = null, int avatarId = 0)
		{
			// GetBattlePop creates the entry if needed, so a pop can run even before
			// LoadBattlePops.
			BattlePopInfo info = GetBattlePop(type);
			info.isStarted = true;
			info.time = 0.0f;
			// Restarting resets time and speed and replaces onFinished; the earlier onFinished is
			// dropped without being called.
			info.speed = 1.0f;
			info.duration = GetBattlePopDuration(type);
			// WaitingPlayer loops and never finishes on its own; UpdateBattlePops never calls its
			// onFinished, and EndBattlePop must stop it.
			info.isLoop = (type == BattlePopType.WaitingPlayer);
			info.onFinished = onFinished;

			if (info.ui != null) {
				info.ui.SetVisibility(true);
				info.ui.Appear();
				// The touch block is shown on every start; SetBattlePopTouchBlock can turn it off
				// afterwards.
				SetVisibility(info.ui, "image.TouchBlock", true);
				// The cutin image is replaced only for a nonzero avatarId; otherwise the prefab's
				// current image stays.
				if (type == BattlePopType.AvaterCutin && avatarId != 0) {
					AvatarAssetData assetData = AvatarAssetData.GetAsset(avatarId);
					UIComponent image = info.ui.GetUIComponent("image.Avatar");
					if (assetData != null && image != null) {
						image.SetImage(assetData.cutInAvatarImage);
					}
				}
			}
		}

		//-----------------------------------------
		// @brief  バトルポップを途中で終える (onFinished は呼ばない).
		//-----------------------------------------
		public void EndBattlePop(BattlePopType type)
		{
			BattlePopInfo info;
			if (m_battlePops.TryGetValue(type, out info)) {
				StopBattlePop(info);
			}
		}

		public void EndBattlePopAll()
		{
			foreach (BattlePopInfo info in m_battlePops.Values) {
				StopBattlePop(info);
			}
		}

		public bool IsStartBattlePop(BattlePopType type)
		{
			BattlePopInfo info;
			return m_battlePops.TryGetValue(type, out info) && info.isStarted;
		}

		//-----------------------------------------
		// @brief  どれかのバトルポップを再生中か.
		//-----------------------------------------
		public bool IsStartBattlePop()
		{
			// True while any pop, including a looping WaitingPlayer, has started and not been
			// stopped.
			foreach (BattlePopInfo info in m_battlePops.Values) {
				if (info.isStarted) {
					return true;
				}
			}
			return false;
		}

		//-----------------------------------------
		// @brief  バトルポップの進み具合 (0～1).
		//-----------------------------------------
		public float GetBattlePopTime(BattlePopType type)
		{
			BattlePopInfo info;
			// Unknown, stopped or zero-length pops report 0.
			if (!m_battlePops.TryGetValue(type, out info) || !info.isStarted || info.duration <= 0.0f) {
				return 0.0f;
			}
			if (info.isLoop) {
				// Looping pops report the position inside the current cycle: duration 2 and time 5
				// give (5 % 2) / 2 = 0.5; other pops clamp, so time 4.5 of 3 gives 1.
				return (info.time % info.duration) / info.duration;
			}
			return Mathf.Clamp01(info.time / info.duration);
		}

		//-----------------------------------------
		// @brief  バトルポップの再生速度 (0 で止める).
		//-----------------------------------------
		public void SetBattlePopAnimationSpeed(BattlePopType type, float speed)
		{
			BattlePopInfo info = GetBattlePop(type);
			// speed scales both the internal timer and the Animator, so 0 freezes a pop and delays
			// onFinished, and 2 halves the remaining time; it lasts until the next StartBattlePop.
			info.speed = speed;
			if (info.ui != null && info.ui.GetAnimator() != null) {
				info.ui.GetAnimator().speed = speed;
			}
		}

		//-----------------------------------------
		// @brief  バトルポップの間、下の画面へのタッチを止めるか.
		//-----------------------------------------
		public void SetBattlePopTouchBlock(BattlePopType type, bool isBlock)
		{
			BattlePopInfo info = GetBattlePop(type);
			if (info.ui != null) {
				// Only affects the pop's TouchBlock image; the next StartBattlePop shows it again.
				SetVisibility(info.ui, "image.TouchBlock", isBlock);
			}
		}

		public void SetBattlePopVisibility(bool isVisible)
		{
			// Hides or shows the whole pop canvas without stopping any pop's timer.
			if (m_battlePopUI != null) {
				m_battlePopUI.SetVisibility(isVisible);
			}
		}

		//-----------------------------------------
		// @brief  バトルポップのパーティクルを止める.
		//-----------------------------------------
		public void DisableBattlePopParticles()
		{
			if (m_battlePopUI == null) {
				return;
			}
			foreach (ParticleSystem particle in m_battlePopUI.GetComponentsInChildren<ParticleSystem>(true)) {
				// Stops new emission on every particle system, inactive ones included; particles
				// already emitted play out.
				particle.enableEmission = false;
			}
		}

		//-----------------------------------------
		// @brief  バトルポップの音を鳴らす.
		//-----------------------------------------
		public void PlayBattlePopSound(BattlePopType type)
		{
			USndDefine.Label label;
			switch (type) {
			case BattlePopType.StageStart:	label = USndDefine.Label.SE_BATTLE_START_01;	break;
			case BattlePopType.BonusStart:	label = USndDefine.Label.SE_BATTLE_START_02;	break;
			case BattlePopType.AvaterCutin:	label = USndDefine.Label.SE_CUTIN;				break;
			case BattlePopType.Hurry:		label = USndDefine.Label.SE_ALERT_TIME;			break;
			case BattlePopType.TimeUp:
			case BattlePopType.Draw:		label = USndDefine.Label.SE_GONG;				break;
			case BattlePopType.StageClear:	label = USndDefine.Label.BG_JIN_CLEAR;			break;
			case BattlePopType.GameResult1:	label = USndDefine.Label.BG_JIN_WIN;			break;
			case BattlePopType.GameOver:
			case BattlePopType.GameResult2:
			case BattlePopType.GameResult3:
			case BattlePopType.GameResult4:	label = USndDefine.Label.BG_JIN_LOSE;			break;
			// Types without a case, such as WaitingPlayer and the tutorials, play nothing;
			// StartBattlePop never plays sound itself.
			default:
				return;
			}
			PlaySE(label);
		}

		//=========================================
		// バトル UI (HUD).
		//=========================================

		//-----------------------------------------
		// @brief  シーケンスが作ったバトル UI を使う.
		//-----------------------------------------
		public void LoadBattleUI(UICanvas battleUI, BattleParameter.BattleType battleType, int battleLevel)
		{
			// The canvas belongs to the calling sequence; UnloadBattleUI only forgets the
			// references and never destroys it. battleUI and its button.Stamp list are used
			// without null checks.
			m_battleUI = battleUI;
			m_textPlayerNames = battleUI.GetUIComponentList("text.PlayerName");
			m_imagePlayerIcons = battleUI.GetUIComponentList("image.PlayerIcon");
			m_imagePlayerAvatars = battleUI.GetUIComponentList("image.PlayerAvatar");
			m_textPlayerItemNums = battleUI.GetUIComponentList("text.PlayerItemNum");
			m_imagePlayerStates = battleUI.GetUIComponentList("image.PlayerState");
			m_buttonStamps = battleUI.GetUIComponentList("button.Stamp");
			for (int i = 0; i < m_buttonStamps.Count; i++) {
				// Each handler captures its own copy of the index and reads m_stampListener at
				// press time.
				int index = i;
				m_buttonStamps[i].AddDecideEventListener((data) => {
					if (m_stampListener != null) {
						m_stampListener(index);
					}
				});
			}
			// A level of 0 or less leaves the level text empty.
			SetBattleText("text.Level", battleLevel > 0 ? battleLevel.ToString() : string.Empty);

			// COM 対戦には接続状態が無い
			if (battleType == BattleParameter.BattleType.Com || battleType == BattleParameter.BattleType.Bonus) {
				// In Com and Bonus battles every network icon is hidden once;
				// SetBattleNetworkState would show one again.
				foreach (BattleNetworkState state in Enum.GetValues(typeof(BattleNetworkState))) {
					SetVisibility(battleUI, "image.Network." + state, false);
				}
			}
			// Applies the persisting control enable state to the new Bom and stamp buttons.
			UpdateControlUI();
		}

		public void UnloadBattleUI()
		{
			m_battleUI = null;
			m_textPlayerNames = null;
			m_imagePlayerIcons = null;
			m_imagePlayerAvatars = null;
			m_textPlayerItemNums = null;
			m_imagePlayerStates = null;
			m_buttonStamps = null;
			m_stampListener = null;
			m_buttonPause = null;
		}

		//-----------------------------------------
		// @brief  残り時間 (秒).
		//-----------------------------------------
		public void UpdateBattleTime(int time)
		{
			SetBattleText("text.Time", FormatTime(time));
		}

		//-----------------------------------------
		// @brief  経過時間 (秒. 負なら消す).
		//-----------------------------------------
		public void UpdateBattleElapsedTime(int time)
		{
			SetBattleText("text.ElapsedTime", time < 0 ? string.Empty : FormatTime(time));
		}

		//-----------------------------------------
		// @brief  残りの敵の数 (倒した数).
		//-----------------------------------------
		public void UpdateBattleEnemy(int enemyNum)
		{
			SetBattleText("text.Enemy", enemyNum.ToString());
		}

		public void UpdateBattleStage(int stageId)
		{
			SetBattleText("text.Stage", stageId.ToString());
		}

		//-----------------------------------------
		// @brief  倒した数を数えるステージか.
		//-----------------------------------------
		public void UpdateBattleKillMode(bool isKillMode)
		{
			if (m_battleUI != null) {
				SetVisibility(m_battleUI, "image.KillMode", isKillMode);
			}
		}

		//-----------------------------------------
		// @brief  プレイヤーの能力 (火力・スピード・ボム数) を表示する.
		// @param[in] player null なら自分.
		//-----------------------------------------
		public void UpdateBattlePlayerStatus(Player player = null)
		{
			if (player == null) {
				// Falls back to the local player; if there is none, nothing is updated.
				player = BomGameEngine.GetCommonWork().Player;
			}
			if (player == null) {
				return;
			}
			Player.StatusData status = player.GetStatusData();
			SetBattleText("text.Power", status.powerLevel.ToString());
			SetBattleText("text.Speed", status.speedLevel.ToString());
			SetBattleText("text.Bomb", status.bombLevel.ToString());
		}

		//-----------------------------------------
		// @brief  全プレイヤーの名前とアイテム数を表示する (通信対戦).
		//-----------------------------------------
		public void UpdateAllBattlePlayerStatus()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// The own player is put first, then the sub players; slots are chosen by each player's
			// number, not by list position.
			List<Player> players = new List<Player>(commonWork.SubPlayer);
			players.Insert(0, commonWork.Player);
			foreach (Player player in players) {
				if (player == null) {
					continue;
				}
				Player.StatusData status = player.GetStatusData();
				SetBattlePlayerName(player.GetPlayerNo(), status.playerName);
				// The item count shown is the status star value.
				SetBattlePlayerItemNum(player.GetPlayerNo(), status.star);
			}
			UpdateBattlePlayerStatus();
		}

		public void SetBattleNetworkState(BattleNetworkState state)
		{
			if (m_battleUI == null) {
				return;
			}
			foreach (BattleNetworkState value in Enum.GetValues(typeof(BattleNetworkState))) {
				// Exactly one network icon is shown, the one matching state; all others are
				// hidden.
				SetVisibility(m_battleUI, "image.Network." + value, value == state);
			}
		}

		public void SetBattlePlayerName(int playerNo, string playerName)
		{
			UIComponent text = GetListItem(m_textPlayerNames, playerNo);
			if (text != null) {
				text.SetText(playerName);
			}
		}

		//-----------------------------------------
		// @brief  プレイヤーのランクのアイコン.
		//-----------------------------------------
		public void SetBattlePlayerIcon(int playerNo, int rank)
		{
			UIComponent icon = GetListItem(m_imagePlayerIcons, playerNo);
			if (icon != null) {
				SetIconImage(icon, rank);
			}
		}

		//-----------------------------------------
		// @brief  プレイヤーのアバターの画像.
		//-----------------------------------------
		public void SetBattlePlayerAvatarId(int playerNo, int playerType)
		{
			UIComponent image = GetListItem(m_imagePlayerAvatars, playerNo);
			// playerType is used as the avatar asset id, and the small avatar image is shown.
			AvatarAssetData assetData = AvatarAssetData.GetAsset(playerType);
			if (image != null && assetData != null) {
				image.SetImage(assetData.smallAvatarImage);
			}
		}

		public void SetBattlePlayerItemNum(int playerNo, int itemNum)
		{
			UIComponent text = GetListItem(m_textPlayerItemNums, playerNo);
			if (text != null) {
				text.SetText(itemNum.ToString());
			}
		}

		public void SetBattlePlayerState(int playerNo, BattlePlayerState state)
		{
			UIComponent image = GetListItem(m_imagePlayerStates, playerNo);
			if (image != null) {
				// The animator trigger is the enum name, e.g. Normal.
				image.SetTrigger(state.ToString());
			}
		}

		//-----------------------------------------
		// @brief  クリアランクの基準時間 (秒).
		//-----------------------------------------
		public void SetBattleClearRankTimes(int[] times)
		{
			if (m_battleUI == null) {
				return;
			}
			UIComponentList texts = m_battleUI.GetUIComponentList("text.ClearRankTime");
			// Only as many entries as both lists share are filled; times must not be null.
			for (int i = 0; i < texts.Count && i < times.Length; i++) {
				texts[i].SetText(FormatTime(times[i]));
			}
		}

		//-----------------------------------------
		// @brief  チャットスタンプを押した時の処理 (スタンプの番号).
		//-----------------------------------------
		public void SetBattleStampEventListener(Action<int> listener)
		{
			// Replaces the earlier listener; null silences the stamp buttons.
			m_stampListener = listener;
		}

		//-----------------------------------------
		// @brief  チャットスタンプの顔アイコン.
		//-----------------------------------------
		public void SetFaceIcon(int index, int faceId)
		{
			UIComponent stamp = GetListItem(m_buttonStamps, index);
			// The face id selects a FaceAssetData item; unknown ids or stamp indexes change
			// nothing.
			FaceAssetData.ItemData itemData = FaceAssetData.GetAsset(faceId);
			if (stamp != null && itemData != null) {
				stamp.SetImage(itemData.itemImage);
			}
		}

		//-----------------------------------------
		// @brief  ボムボタンの表示 (今ボムを置けるか).
		//-----------------------------------------
		public void SetBomButton(bool isAvailable)
		{
			if (m_battleUI == null) {
				return;
			}
			UIComponent button = m_battleUI.GetUIComponent("Bom");
			if (button != null) {
				// Only tints the button gray or white; whether it takes input is set separately by
				// UpdateControlUI.
				button.SetImageColor(isAvailable ? Color.white : Color.gray);
			}
		}

		//-----------------------------------------
		// @brief  ゲームパッドがつながっている表示.
		//-----------------------------------------
		public void SetMfiConnectEnable(bool isEnable)
		{
			if (m_battleUI != null) {
				SetVisibility(m_battleUI, "image.Mfi", isEnable);
			}
		}

		//-----------------------------------------
		// @brief  録画中の表示.
		//-----------------------------------------
		public void SetRecordBattle(bool isRecord)
		{
			if (m_battleUI != null) {
				SetVisibility(m_battleUI, "image.Record", isRecord);
			}
		}

		//-----------------------------------------
		// @brief  ポーズボタンを登録する.
		//-----------------------------------------
		public void SetPauseButton(UIComponent button)
		{
			m_buttonPause = button;
			// The newly registered button takes the current control enable state right away.
			UpdateControlUI();
		}

		public void SetPauseButtonVisibility(bool isVisible)
		{
			if (m_buttonPause != null) {
				m_buttonPause.SetVisibility(isVisible);
			}
		}

		//-----------------------------------------
		// @brief  バトルの操作 UI (ポーズ・ボム・スタンプ) を有効にする.
		//-----------------------------------------
		public void EnableControlUI()
		{
			m_isControlEnable = true;
			UpdateControlUI();
		}

		public void DisableControlUI()
		{
			m_isControlEnable = false;
			UpdateControlUI();
		}

		//=========================================
		// 対戦から抜ける UI・システムメッセージ.
		//=========================================

		public void LoadExitUI()
		{
			if (m_exitUI != null) {
				return;
			}
			// Loaded hidden at 301, above messages; OpenExitUI shows it.
			m_exitUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_EXIT), MESSAGE_ORDER + 1);
			if (m_exitUI == null) {
				return;
			}
			m_exitUI.SetVisibility(false);
			UIComponent buttonOk = m_exitUI.GetUIComponent("button.Ok");
			if (buttonOk != null) {
				buttonOk.AddDecideEventListener((data) => {
					// The callback is taken and cleared before the animation, so repeated OK taps
					// run it at most once, after the window has disappeared.
					Action callback = m_exitCallback;
					m_exitCallback = null;
					m_exitUI.Disappear(() => {
						InvokeCallback(callback);
					});
				});
			}
			UIComponent buttonCancel = m_exitUI.GetUIComponent("button.Cancel");
			if (buttonCancel != null) {
				buttonCancel.AddDecideEventListener((data) => {
					// Cancel drops the pending callback, so onExit never runs for this opening.
					m_exitCallback = null;
					m_exitUI.Disappear();
				});
			}
		}

		public void UnloadExitUI()
		{
			if (m_exitUI != null) {
				GameObject.Destroy(m_exitUI.gameObject);
			}
			m_exitUI = null;
			m_exitCallback = null;
		}

		//-----------------------------------------
		// @brief  対戦から抜けるか確認する (抜けたら onExit).
		//-----------------------------------------
		public void OpenExitUI(Action onExit)
		{
			LoadExitUI();
			if (m_exitUI == null) {
				// If the confirmation cannot be loaded, onExit runs at once without asking.
				InvokeCallback(onExit);
				return;
			}
			// Reopening replaces any earlier pending callback.
			m_exitCallback = onExit;
			m_exitUI.SetVisibility(true);
			m_exitUI.Appear();
		}

		public void LoadSystemMessageUI()
		{
			if (m_systemMessageUI == null) {
				// Loaded hidden; nothing here shows it.
				m_systemMessageUI = InstantiateUI(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_SYSTEM_MESSAGE), MESSAGE_ORDER);
				if (m_systemMessageUI != null) {
					m_systemMessageUI.SetVisibility(false);
				}
			}
		}

		public void UnloadSystemMesageUI()
		{
			if (m_systemMessageUI != null) {
				GameObject.Destroy(m_systemMessageUI.gameObject);
			}
			m_systemMessageUI = null;
		}

		//=========================================
		// private
		//=========================================

		//-----------------------------------------
		// @brief  UI を生成してトップオブジェクトの子にする.
		//-----------------------------------------
		private UICanvas InstantiateUI(string path, int order)
		{
			// Every canvas is parented to the controller's top object; a failed load is logged and
			// returns null, which the callers treat as having no UI.
			UICanvas ui = Instantiate(path, GetTopGameObject()) as UICanvas;
			if (ui == null) {
				Debug.LogError("BomUIController: failed to instantiate " + path);
				return null;
			}
			ui.SetSortingOrder(order);
			return ui;
		}

		private UICanvas InstantiateBootUI(string name, int order)
		{
			// BOOT prefabs resolve through the BOOT bundle path; every other canvas here goes
			// through the UI bundle.
			return InstantiateUI(BomType.ASSET_BUNDLES.BOOT.GetPrefabPath(name), order);
		}

		private void LoadTransitionUI(Transition transition)
		{
			if (transition.ui == null) {
				transition.ui = InstantiateBootUI(transition.prefabName, transition.order);
				if (transition.ui != null) {
					// A canvas created mid-transition starts at the current alpha and visibility,
					// so it matches the state already reached.
					transition.ui.SetCanvasGroupAlpha(transition.alpha);
					transition.ui.SetVisibility(transition.IsVisible());
				}
			}
		}

		private void StartTransition(Transition transition, float time, Action callback, int order)
		{
			// 指定が無ければ前の重なり順のまま (ResetBlindOrder で標準に戻す)
			if (order >= 0) {
				transition.order = order;
			}
			LoadTransitionUI(transition);
			if (transition.ui != null) {
				// The canvas is re-sorted and shown before opacity changes, so a canvas hidden at
				// alpha 0 becomes visible for the fade-in.
				transition.ui.SetSortingOrder(transition.order);
				transition.ui.SetVisibility(true);
			}
			transition.target = 1.0f;
			// speed is opacity per real second: time 0.5 gives 2, about 0.033 per frame at 60 fps,
			// so roughly 30 frames; time 0 or less gives float.MaxValue, which completes on the
			// first update with a nonzero delta.
			transition.speed = (time > 0.0f) ? (1.0f / time) : float.MaxValue;
			if (callback != null) {
				transition.callbacks.Add(callback);
			}
		}

		private void EndTransition(Transition transition, float time, Action callback)
		{
			transition.target = 0.0f;
			// Same speed rule as StartTransition; the canvas stays visible until alpha reaches 0.
			transition.speed = (time > 0.0f) ? (1.0f / time) : float.MaxValue;
			if (callback != null) {
				transition.callbacks.Add(callback);
			}
		}

		//-----------------------------------------
		// @brief  不透明度を目標へ進め、着いたら待っている処理を呼ぶ.
		//-----------------------------------------
		private void UpdateTransition(Transition transition, float deltaTime)
		{
			if (transition.alpha != transition.target) {
				float move = transition.speed * deltaTime;
				// Snaps to target once the remaining distance fits in this frame's step, so alpha
				// never overshoots.
				if (Mathf.Abs(transition.target - transition.alpha) <= move) {
					transition.alpha = transition.target;
				} else {
					transition.alpha += (transition.target > transition.alpha) ? move : -move;
				}
				if (transition.ui != null) {
					transition.ui.SetCanvasGroupAlpha(transition.alpha);
				}
			}
			// Still moving, so callbacks wait for a later frame.
			if (transition.alpha != transition.target) {
				return;
			}
			// Reaching 0 hides the canvas; reaching 1 leaves it shown.
			if (transition.target <= 0.0f && transition.ui != null && transition.ui.GetVisibility()) {
				transition.ui.SetVisibility(false);
			}
			if (transition.callbacks.Count <= 0) {
				return;
			}
			// Callbacks are copied and the list cleared before any runs, so a callback may start a
			// new transition; callbacks it adds wait for the next arrival instead of running now.
			Action[] callbacks = transition.callbacks.ToArray();
			transition.callbacks.Clear();
			foreach (Action callback in callbacks) {
				callback();
			}
		}

		private void LoadIndicatorUI(Indicator indicator)
		{
			if (indicator.ui == null) {
				// Indicators take their default order at creation and start hidden until a
				// condition is added.
				indicator.ui = InstantiateBootUI(indicator.prefabName, indicator.defaultOrder);
				if (indicator.ui != null) {
					indicator.ui.SetVisibility(false);
				}
			}
		}

		private void StartIndicator(Indicator indicator, Func<bool> condition, int order)
		{
			if (condition == null) {
				return;
			}
			LoadIndicatorUI(indicator);
			// The same condition can be added more than once; each copy is removed when it returns
			// false.
			indicator.conditions.Add(condition);
			if (indicator.ui != null) {
				indicator.ui.SetSortingOrder((order >= 0) ? order : indicator.defaultOrder);
				indicator.ui.SetVisibility(true);
			}
		}

		//-----------------------------------------
		// @brief  終わった条件を外し、無くなったら表示を消す.
		//-----------------------------------------
		private void UpdateIndicator(Indicator indicator)
		{
			// Every condition is invoked each frame, and those returning false are removed.
			indicator.conditions.RemoveAll((condition) => !condition());
			if (indicator.conditions.Count <= 0 && indicator.ui != null && indicator.ui.GetVisibility()) {
				indicator.ui.SetVisibility(false);
			}
		}

		private void CollectTips(string prefix)
		{
			// The list is cleared first, so a failed or empty search leaves no tips.
			m_tipsKeys.Clear();
			LanguageManager languageManager = GetLanguageManager();
			if (languageManager == null) {
				return;
			}
			// Counts up from 1 and stops at the first missing key: with tips .1, .2 and .4, only
			// two are kept.
			for (int n = 1; languageManager.HasLang(prefix + n); n++) {
				m_tipsKeys.Add(prefix + n);
			}
		}

		private void ShowTips()
		{
			if (m_tipsUI == null) {
				return;
			}
			// The language key itself is passed to the text component.
			SetText(m_tipsUI, "text.Tips", m_tipsKeys[m_tipsIndex]);
			m_tipsUI.SetVisibility(true);
		}

		private void UpdateBgVisibility()
		{
			if (m_bgUI != null) {
				m_bgUI.SetVisibility(m_isBgEnable);
			}
		}

		private void UpdateUserStatus()
		{
			if (m_userStatusUI == null) {
				return;
			}
			m_userStatusUI.SetVisibility(m_isUserStatusEnable);
			// Whole-canvas interactability follows the lock keys; the heart and diamond buttons
			// also follow their own flags.
			m_userStatusUI.SetInteractable(m_userStatusLocks.Count <= 0);
			UIComponent heart = m_userStatusUI.GetUIComponent(USER_STATUS_HEART);
			if (heart != null) {
				heart.SetComponentInteractable(m_isHeartButtonEnable);
			}
			UIComponent diamond = m_userStatusUI.GetUIComponent(USER_STATUS_DIAMOND);
			if (diamond != null) {
				diamond.SetComponentInteractable(m_isDiamondButtonEnable);
			}
		}

		private void UpdateClickEffect(float deltaTime)
		{
			if (m_clickEffectUI == null) {
				return;
			}
			// The effect hides after 0.5 real seconds; each new press restarts that time and moves
			// the effect to the pointer position.
			if (m_clickEffectTime > 0.0f) {
				m_clickEffectTime -= deltaTime;
				if (m_clickEffectTime <= 0.0f) {
					ClearClickEffect();
				}
			}
			if (m_isClickEffectEnable && Input.GetMouseButtonDown(0)) {
				UIComponent effect = m_clickEffectUI.GetUIComponent("effect.Click");
				if (effect != null) {
					effect.SetVisibility(true);
					effect.SetPosition(Input.mousePosition);
					m_clickEffectTime = CLICK_EFFECT_TIME;
				}
			}
		}

		private void UpdateTimer(float deltaTime)
		{
			m_timer += deltaTime;
			if (m_timer < TIMER_INTERVAL) {
				return;
			}
			// Reset to zero rather than reduced by the interval, so overshoot is lost and ticks
			// come slightly more than a second apart, with at most one tick per frame.
			m_timer = 0.0f;
			// Iterates a copy, so a listener can remove itself or add others during the tick.
			foreach (Action listener in m_timerListeners.ToArray()) {
				listener();
			}
		}

		//-----------------------------------------
		// @brief  メッセージを先頭から処理する.
		//-----------------------------------------
		private void UpdateMessage()
		{
			// Handles as many items as possible in one frame, stopping only at a WaitInput without
			// a tap, an empty queue, or when a callback ends the message. Example: text a, wait,
			// flush, text b shows a with the wait icon; after a tap, the next frame clears it and
			// shows b.
			while (m_isMessageBegan && m_messageItems.Count > 0) {
				MessageItem item = m_messageItems[0];
				switch (item.type) {
				case MessageItemType.Text:
					// Text items are localized through GetLang and appended, so several Text items
					// in a row build up one block of text.
					m_messageText += GetLang(item.text);
					break;
				case MessageItemType.WaitInput:
					// The first visit to a wait shows the icon and discards any stale tap; the
					// loop then returns every frame until OnMessageInput sets the flag.
					if (!m_isMessageWaitInput) {
						m_isMessageWaitInput = true;
						m_isMessageInput = false;
						SetMessageWaitIcon(true);
					}
					if (!m_isMessageInput) {
						return;
					}
					m_isMessageWaitInput = false;
					m_isMessageInput = false;
					SetMessageWaitIcon(false);
					break;
				case MessageItemType.Flush:
					m_messageText = string.Empty;
					break;
				}
				if (m_messageWindow != null) {
					// The window text is refreshed after every item, waits included, so it matches
					// m_messageText after each step.
					SetText(m_messageWindow, "text.Message", m_messageText);
				}
				// The item is removed before its callback runs, so items a callback adds go after
				// those still queued.
				m_messageItems.RemoveAt(0);
				if (item.callback != null) {
					item.callback(item.param);
				}
			}
		}

		private void SetMessageWaitIcon(bool isVisible)
		{
			if (m_messageWindow != null) {
				SetVisibility(m_messageWindow, "icon.WaitInput", isVisible);
			}
		}

		private void UpdateBattlePops(float deltaTime)
		{
			// Iterates a copy because onFinished may start, stop or reload pops, which changes the
			// dictionary.
			foreach (BattlePopInfo info in new List<BattlePopInfo>(m_battlePops.Values)) {
				if (!info.isStarted) {
					continue;
				}
				info.time += deltaTime * info.speed;
				if (info.isLoop || info.time < info.duration) {
					continue;
				}
				// onFinished is read first because StopBattlePop clears it; it runs after the
				// stop, so it may restart the same pop.
				Action onFinished = info.onFinished;
				StopBattlePop(info);
				InvokeCallback(onFinished);
			}
		}

		private BattlePopInfo GetBattlePop(BattlePopType type)
		{
			BattlePopInfo info;
			if (!m_battlePops.TryGetValue(type, out info)) {
				// Missing types get a fresh entry with no canvas, speed 1 and not started.
				info = new BattlePopInfo();
				m_battlePops[type] = info;
			}
			return info;
		}

		private void StopBattlePop(BattlePopInfo info)
		{
			// Stopping clears onFinished, so a stopped pop never reports completion later.
			info.isStarted = false;
			info.onFinished = null;
			if (info.ui != null) {
				info.ui.SetVisibility(false);
			}
		}

		//-----------------------------------------
		// @brief  バトルポップの長さ (秒).
		//-----------------------------------------
		private static float GetBattlePopDuration(BattlePopType type)
		{
			switch (type) {
			case BattlePopType.StageStart:
			case BattlePopType.BonusStart:
				// Fixed lengths in seconds; any type not listed, including WaitingPlayer as its
				// loop period, TimeUp, Draw and the tutorials, gets 2.
				return 2.5f;
			case BattlePopType.AvaterCutin:
			case BattlePopType.StageClear:
			case BattlePopType.GameOver:
			case BattlePopType.GameResult1:
			case BattlePopType.GameResult2:
			case BattlePopType.GameResult3:
			case BattlePopType.GameResult4:
				return 3.0f;
			case BattlePopType.Hurry:
				return 1.5f;
			default:
				return 2.0f;
			}
		}

		private void UpdateControlUI()
		{
			if (m_buttonPause != null) {
				// The pause, Bom and stamp buttons all follow the single control flag.
				m_buttonPause.SetComponentInteractable(m_isControlEnable);
			}
			if (m_battleUI != null) {
				UIComponent bom = m_battleUI.GetUIComponent("Bom");
				if (bom != null) {
					bom.SetComponentInteractable(m_isControlEnable);
				}
			}
			if (m_buttonStamps != null) {
				foreach (UIComponent stamp in m_buttonStamps) {
					stamp.SetComponentInteractable(m_isControlEnable);
				}
			}
		}

		private void SetBattleText(string name, string text)
		{
			if (m_battleUI != null) {
				SetText(m_battleUI, name, text);
			}
		}

		private bool CheckFriendRoomCoin(bool hasCoin)
		{
			if (hasCoin) {
				return true;
			}
			// The friend variant of the no-coin popup is queued when neither coins nor tickets
			// suffice.
			NoCoinPopupSequence.ParamsInfo param = new NoCoinPopupSequence.ParamsInfo();
			param.isFriend = true;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new NoCoinPopupSequence(param));
			return false;
		}

		private static void SetIconImage(UIComponent icon, int iconId)
		{
			PlayerIconAssetData.IconData iconData = PlayerIconAssetData.GetAsset(iconId);
			if (iconData != null) {
				icon.SetImage(iconData.iconImage);
			}
		}

		private static UIComponent GetListItem(UIComponentList list, int index)
		{
			// Null lists and out-of-range indexes return null, so setters for an absent player
			// slot do nothing.
			if (list == null || index < 0 || list.Count <= index) {
				return null;
			}
			return list[index];
		}

		private static string GetMessageWindowName(MessageType type)
		{
			// Child names are built from enum names, e.g. window.Long and chara.Default, so
			// renaming an enum member needs a matching rename of the prefab child.
			return "window." + type;
		}

		private static string GetMessageCharaName(MessageCharaType type)
		{
			return "chara." + type;
		}

		private static string FormatTime(int time)
		{
			time = Mathf.Max(0, time);
			// Minutes and zero-padded seconds: 125 gives 2:05, 3600 gives 60:00, and negatives
			// show 0:00.
			return string.Format("{0}:{1:00}", time / 60, time % 60);
		}

		private static void SetText(UIComponent ui, string name, string text)
		{
			// A missing child is skipped, so a prefab without the named component makes the call
			// do nothing.
			UIComponent component = ui.GetUIComponent(name);
			if (component != null) {
				component.SetText(text);
			}
		}

		private static void SetVisibility(UIComponent ui, string name, bool isVisible)
		{
			UIComponent component = ui.GetUIComponent(name);
			if (component != null) {
				component.SetVisibility(isVisible);
			}
		}

		private static void InvokeCallback(Action callback)
		{
			if (callback != null) {
				callback();
			}
		}

		private static void InvokeCallback(Action<bool> callback, bool result)
		{
			if (callback != null) {
				callback(result);
			}
		}
	}
}
