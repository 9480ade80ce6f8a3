/*
 * Gives screen sequences a common base that owns their scene UI canvases, covers and uncovers the
 * screen around transitions, and starts battles by queuing a stage in the level flow before adding
 * or swapping in a loading sequence. Presentation is built from task functions that a TaskManager
 * keeps calling until they return true; one cancel flag lets a tap end waits and count-ups early.
 * Task_Information works through a queue of popups fed partly by server notices held in a static
 * list shared across sequences, showing one at a time and handing task-based entries back to the
 * task manager. Item toggles mirror the selection flags, and lock flags force a toggle off without
 * changing the selection.
 */
using System;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;

namespace Bom {
	// ==============================================================================
	//!	Bom のシーケンスの基底クラス
	/*!
	 *	シーン UI の生成と破棄、ブラインド・フェードを使ったシーンの開始と遷移、
	 *	演出タスク (待ち・カウントアップ・インフォメーション)、アイテム選択 UI、
	 *	ゲーム (COM 対戦・オンライン対戦など) の開始をまとめています。
	 */
	// ==============================================================================
	public class BomSequenceBase : Sequence {

		//! シーケンスに送られるメッセージ
		public enum MESSAGE_ID {
			ON_APPLICATION_PAUSE_TRUE,	//!< アプリケーションの中断
			ON_APPLICATION_PAUSE_FALSE,	//!< アプリケーションの再開
			ON_APPLICATION_ESCAPE,		//!< 戻るキー
		}

		//! インフォメーションを表示する場所 (NotifyData.PLACE_* のビット)
		protected enum InformationPlace {
			/// <summary>
			/// Each value is a NotifyData place bit, so a Task_Information parameter can combine
			/// several places with OR, and a notice is taken when any of its place bits match.
			/// </summary>
			COM_RESULT		= NotifyData.PLACE_SINGLE_RESULT,			//!< COM 対戦の結果
			STAGE_SELECT	= NotifyData.PLACE_SINGLE_BATTLE_SELECT,	//!< COM 対戦のステージ選択
		}

		//! タスクで表示するインフォメーションの種類
		protected enum TASK_INFORMATION_TYPE {
			STATUS_AVATAR_LEV	= 1 << 24,			//!< アバターのレベル演出
			MAX					= int.MaxValue,		//!< すべての場所
		}

		//! カウントアップ演出の情報 (Task_CountUp のパラメータ)
		public class CountUpInfo {
			public int start;				//!< 開始値
			public int end;					//!< 終了値
			public int current;				//!< 現在値
			public float countTime;			//!< 数え終わるまでの秒数
			public float countTick;			//!< 値を更新する間隔 (0 なら毎フレーム)
			public string countSound;		//!< 値が変わるたびに鳴らす音
			public float normalizedTime;	//!< 演出の進み具合 (0～1)
			public Action callback;			//!< 値が変わった時の処理
		}

		//! ブラインドの標準時間 (秒)
		public const float DEFAULT_BLIND_TIME = 0.3f;

		//! インフォメーション中のユーザーステータス操作禁止キー
		private const string INFORMATION_LOCK = "Information";

		//! アイテム UI の名前
		private const string ITEM_TOGGLE_GLASS			= "toggle.Glass";
		private const string ITEM_TOGGLE_SUIT			= "toggle.Suit";
		private const string ITEM_TOGGLE_SPECIAL_SLOT	= "toggle.SpecialSlot";

		//! ボーナスステージ
		private const int BONUS_STAGE_ID_BASE = 9000;

		//======================================================================
		// インフォメーション

		//! 表示待ちのインフォメーション
		private class InformationInfo {
			/// <summary>
			/// An entry uses either open, for popups queued by AddInformation, or taskManager and
			/// task, for entries queued by AddTaskedInformation; Task_Information checks task first
			/// to tell the two apart.
			/// </summary>
			public Action<Action> open;			//!< 表示処理 (閉じたら引数を呼ぶ)
			/// <summary>
			/// Set only by the callback handed to open; Task_Information polls it while this entry
			/// is m_currentInformation.
			/// </summary>
			public bool isClosed;				//!< 閉じたか
			public TaskManager taskManager;		//!< タスクで表示する場合のタスクマネージャー
			public TaskManager.Task task;		//!< タスクで表示する場合のタスク
		}

		//! タスクで表示したインフォメーションの後に再開する印
		private class InformationResume {
			/// <summary>
			/// Carries the place bits into the Task_Information queued after a task-based entry, so
			/// the resumed run skips registration but keeps the same place.
			/// </summary>
			public int place;
		}

		//! どのシーケンスでも表示されていないサーバーからのお知らせ
		private static List<NotifyData> s_notifyList = new List<NotifyData>();

		//======================================================================
		// メンバー

		private List<UICanvas>		m_sceneUIList = new List<UICanvas>();
		/// <summary>
		/// Scroll views registered by SetSceneScrollComponent; StopSceneScroll halts their movement
		/// when a blind or fade starts or when a screen stacked above calls InterruptLastSequence.
		/// </summary>
		private List<UIComponent>	m_sceneScrollList = new List<UIComponent>();
		/// <summary>
		/// Set by OnTerminate and cleared by OnInitialize; Invoke callbacks, the ad restore in
		/// StartScene and the scene loading condition check it, and a sequence stacked above reads
		/// it on this one in ResumeLastSequence.
		/// </summary>
		private bool				m_isTerminated;
		/// <summary>
		/// Raised by CancelTaskWait and read by Task_CancellableWait and Task_CountUp; it stays
		/// raised until ResetTaskWait, Task_CancelStop or the next OnInitialize clears it.
		/// </summary>
		private bool				m_isCancelTaskWait;
		/// <summary>
		/// True from Task_StartSceneLoading until Task_EndSceneLoading or OnTerminate; the loading
		/// display's condition reads it.
		/// </summary>
		private bool				m_isSceneLoading;
		/// <summary>
		/// Records that this sequence holds the INFORMATION_LOCK key, so the key is released at
		/// most once per lock, by Task_Information when its queue empties or by OnTerminate.
		/// </summary>
		private bool				m_isUserStatusLocked;
		/// <summary>
		/// Set by StartOptionBattle and consumed by the next OnReturn.
		/// </summary>
		private Action				m_optionBattleReturn;

		/// <summary>
		/// First in, first out: Task_Information always takes index 0, so entries show in the order
		/// they were added.
		/// </summary>
		private List<InformationInfo>	m_informationList = new List<InformationInfo>();
		/// <summary>
		/// The popup entry now open; while it is set and not closed, Task_Information returns false
		/// and opens nothing else.
		/// </summary>
		private InformationInfo			m_currentInformation;

		// アイテム UI
		protected bool enableGlass;				//!< グラスを使う
		protected bool enableSuit;				//!< スーツを使う
		protected bool enableSlot;				//!< スペシャルスロットを使う
		protected bool m_lockGlass;				//!< グラスはロック中 (未解放・ルール)
		protected bool m_lockSuit;				//!< スーツはロック中 (未解放・ルール)
		protected bool m_lockSpecialSlot;		//!< スペシャルスロットはロック中 (未解放・ルール)
		protected bool m_lockGlassFriend;		//!< グラスはフレンド対戦でロック中
		protected bool m_lockSuitFriend;		//!< スーツはフレンド対戦でロック中
		protected bool m_lockSpecialSlotFriend;	//!< スペシャルスロットはフレンド対戦でロック中
		protected bool m_disableGlass;			//!< グラスはこの画面で使えない
		protected bool m_disableSuit;			//!< スーツはこの画面で使えない
		protected bool m_disableSpecialSlot;	//!< スペシャルスロットはこの画面で使えない
		/// <summary>
		/// Read only in ResetItemUI, where it forces all three lock flags on.
		/// </summary>
		private bool		m_isItemTrainingLock;
		/// <summary>
		/// True while UpdateItemUI writes toggle states, so the value-changed listeners from
		/// SetItemToggleListener ignore changes made by code.
		/// </summary>
		private bool		m_isItemUIUpdating;
		/// <summary>
		/// Found by name in InitializeItemUI; any of them can be null when the canvas lacks it, and
		/// every use skips a null toggle.
		/// </summary>
		private UIComponent	m_toggleGlass;
		private UIComponent	m_toggleSuit;
		private UIComponent	m_toggleSpecialSlot;

		//======================================================================
		// public

		public BomSequenceBase() : this( null ) {
		}

		public BomSequenceBase( object tParam ) : base( tParam ) {
		}

		//! 初期化関数
		public override void OnInitialize( Sequence tPreSeq ) {
			// Both flags are reset here, so waits, count-ups and Invoke callbacks work from the
			// start of each run of the sequence.
			base.OnInitialize( tPreSeq );
			m_isTerminated = false;
			m_isCancelTaskWait = false;
		}

		//! 終了関数： シーン UI を破棄します
		public override void OnTerminate() {
			base.OnTerminate();
			// Set before the UI is destroyed, so pending Invoke callbacks and the ad restore in
			// StartScene are skipped from now on.
			m_isTerminated = true;

			// Destroys every canvas made through InstantiateUI; canvases already destroyed
			// elsewhere compare equal to null under Unity's overloaded equality and are skipped.
			foreach( UICanvas ui in m_sceneUIList ) {
				if( ui != null ) {
					GameObject.Destroy( ui.gameObject );
				}
			}
			m_sceneUIList.Clear();
			m_sceneScrollList.Clear();

			// Clearing the flag makes the Task_StartSceneLoading condition false, and a still-held
			// INFORMATION_LOCK is released so the user status is not left disabled after this
			// screen ends.
			m_isSceneLoading = false;
			if( m_isUserStatusLocked ) {
				m_isUserStatusLocked = false;
				GetUIController().EnableUserStatusInteractable( INFORMATION_LOCK );
			}
		}

		//! 子シーケンスから戻った時の処理
		public override void OnReturn( Sequence tChildSeq ) {
			base.OnReturn( tChildSeq );

			// オプション対戦から戻った
			if( m_optionBattleReturn != null ) {
				// The field is cleared before the call so the action runs once, and the action may
				// itself start another option battle that stores a new one.
				Action action = m_optionBattleReturn;
				m_optionBattleReturn = null;
				action();
			}
		}

		//! メッセージ受信： MESSAGE_ID を振り分けます
		public override void OnMessage( object tMes ) {
			base.OnMessage( tMes );

			// Messages of any other type are handled by the base class only.
			if( !( tMes is MESSAGE_ID ) ) {
				return;
			}
			switch( (MESSAGE_ID)tMes ) {
			case MESSAGE_ID.ON_APPLICATION_PAUSE_TRUE:
				OnApplicationPauseTrue();
				break;
			case MESSAGE_ID.ON_APPLICATION_PAUSE_FALSE:
				OnApplicationPauseFalse();
				break;
			case MESSAGE_ID.ON_APPLICATION_ESCAPE:
				OnEscape();
				break;
			}
		}

		//! 戻るキー： 標準ではアプリの終了を確認します
		public virtual void OnEscape() {
			BomUIController uiController = GetUIController();
			// While the UI controller reports everything locked the back key does nothing;
			// otherwise a popup opens whose callback quits the application.
			if( uiController.IsLockedAll() ) {
				return;
			}
			PopupSequence.OpenEscapePopup( () => {
				BomGameEngine.GetInstance().GetUIController().QuitApplication();
			} );
		}

		//! ブラインドを開始し、完全に隠れたら callback を呼びます
		public void StartBlind( Action callback, int order = -1 ) {
			StartBlind( DEFAULT_BLIND_TIME, callback, order );
		}

		//! 指定の時間でブラインドを開始し、完全に隠れたら callback を呼びます
		public void StartBlind( float time, Action callback, int order = -1 ) {
			// Ads are hidden and registered scrolls halted before the screen is covered;
			// StartScene shows the ads again once the blind opens. The order value is passed to
			// the UI controller unchanged.
			SetADSequenceVisivility( false );
			StopSceneScroll();
			GetUIController().StartBlind( time, callback, order );
		}

		//! フェードアウトし、完全に隠れたら callback を呼びます
		public void StartFadeOut( Action callback ) {
			StartFadeOut( DEFAULT_BLIND_TIME, callback );
		}

		//! 指定の時間でフェードアウトし、完全に隠れたら callback を呼びます
		public void StartFadeOut( float time, Action callback ) {
			// Same preparation as StartBlind, then a fade instead of a blind; StartScene ends
			// both, so either can be used before it.
			SetADSequenceVisivility( false );
			StopSceneScroll();
			GetUIController().StartFadeOut( time, callback );
		}

		//! シーン UI の広告を表示・非表示にします
		public void SetADSequenceVisivility( bool isVisible ) {
			// Searches each live scene canvas including inactive children, so ads on hidden
			// objects also receive the flag.
			foreach( UICanvas ui in m_sceneUIList ) {
				if( ui == null ) {
					continue;
				}
				foreach( BomADComponent ad in ui.GetComponentsInChildren<BomADComponent>( true ) ) {
					ad.SetSequenceVisibility( isVisible );
				}
			}
		}

		//! ボーナスステージを開始します
		/*!
		 *	@param[in] onError 開始できなかった時、エラー表示の後に呼ばれる (null ならこの画面に戻る)
		 */
		public void StartBonusBattle( Action onError = null ) {
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// The total is clamped to at least 1 so the modulo below never divides by zero.
			int stageMax = Mathf.Max( 1, BomUIComponent.GetBonusStageTotalNum() );
			// Rounds cycle through the bonus stages: with bonusStageRound 4 and three stages, 4 %
			// 3 = 1 gives scene id 9000 + 1 + 1 = 9002; round 5 gives 9003 and round 6 wraps back
			// to 9001.
			int sceneId = BONUS_STAGE_ID_BASE + ( saveData.bonusStageRound % stageMax ) + 1;
			string sceneName = "Stage";

			StageHeaderAssetData.GetAsset( sceneName, sceneId, ( bool isError, StageHeaderAssetData assetData ) => {
				// A failure reopens this screen with StartScene first and then shows the error
				// popup, whose close calls onError; the same callback is passed on for loading
				// failures.
				Action<string> errorCallback = ( string errMesg ) => {
					StartScene( () => {
						PopupSequence.OpenErrorPopup( errMesg, onError );
					} );
				};
				if( isError || assetData == null ) {
					errorCallback( "lang:singleBattleSelect.Failed" );
					return;
				}

				ComBattleStageDetailData stageData = new ComBattleStageDetailData();
				stageData.stageId = sceneId;
				stageData.sceneId = sceneId;
				stageData.rule = ComBattleStageDetailData.RULE_BONUS;
				stageData.userData = new ComBattleStageDetailData.UserData();

				BattleParameter param = new BattleParameter();
				param.battleType = BattleParameter.BattleType.Bonus;
				param.sceneName = sceneName;
				param.sceneId = sceneId;
				param.stageData = stageData;
				param.stageHeaderData = assetData.stageHeaderData;

				PlayData playData = BomGameEngine.GetCommonWork().PlayData;
				// All three items are turned off for bonus stages; PlayData is not cleared first
				// here, unlike StartPracticeBattle, so its other fields keep their values.
				playData.canUseGlass = false;
				playData.canUseInvincible = false;
				playData.canUseSpSlot = false;

				// 次回は次のボーナスステージ
				saveData.bonusStageRound++;
				// The round advances only after the stage header loaded and is saved before
				// loading starts, so a later loading failure still moves on to the next stage.
				saveData.Save();

				StartGameLoading( param, errorCallback );
			} );
		}

		//! 練習ステージを開始します
		/*!
		 *	@param[in] useFireRadar 爆炎ガイドを使うか
		 *	@param[in] sceneId 練習ステージのシーン番号 (10000 以上)
		 */
		public void StartPracticeBattle( bool useFireRadar, int sceneId ) {
			string sceneName = "Stage";
			StageHeaderAssetData.GetAsset( sceneName, sceneId, ( bool isError, StageHeaderAssetData assetData ) => {
				if( isError || assetData == null ) {
					StartScene( () => {
						PopupSequence.OpenErrorPopup( "lang:singleBattleSelect.Failed" );
					} );
					return;
				}

				ComBattleStageDetailData stageData = new ComBattleStageDetailData();
				stageData.stageId = sceneId;
				stageData.sceneId = sceneId;
				// The stage data stores the radar choice as 1 or 0, while BattleParameter and
				// PlayData take the same choice as a bool.
				stageData.fireRadarEnable = useFireRadar ? 1 : 0;
				stageData.userData = new ComBattleStageDetailData.UserData();

				BattleParameter param = new BattleParameter();
				param.battleType = BattleParameter.BattleType.Com;
				param.sceneName = sceneName;
				param.sceneId = sceneId;
				param.stageData = stageData;
				param.stageHeaderData = assetData.stageHeaderData;
				param.useExplosionScope = useFireRadar;

				PlayData playData = BomGameEngine.GetCommonWork().PlayData;
				// PlayData is cleared before the item flags are written, so the clear cannot undo
				// these assignments.
				playData.Clear( true );
				playData.canUseGlass = false;
				playData.canUseInvincible = false;
				playData.canUseSpSlot = false;
				playData.canUseExplosionScope = useFireRadar;

				// エラーは GameLoadingSequence がポップアップで知らせてホームへ戻る
				StartGameLoading( param, null );
			} );
		}

		//! アイテム選択をセーブデータに保存します
		public void SaveItemUI() {
			// Stores the selection as chosen even when a lock currently shows a toggle off,
			// because locks never change the enable flags.
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			saveData.useGlass = enableGlass;
			saveData.useSuit = enableSuit;
			saveData.useSlot = enableSlot;
			saveData.Save();
		}

		//! セーブデータのアイテム選択を UI に反映します (動画広告でアイテムを得た後など)
		public void SetItemUIBySave() {
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// Only the selection is reloaded; lock and disable flags stay as they are, unlike
			// ResetItemUI.
			enableGlass = saveData.useGlass;
			enableSuit = saveData.useSuit;
			enableSlot = saveData.useSlot;
			UpdateItemUI();
		}

		//======================================================================
		// protected： 仮想関数

		//! アプリケーションが中断された
		protected virtual void OnApplicationPauseTrue() {
		}

		//! アプリケーションが再開された
		protected virtual void OnApplicationPauseFalse() {
		}

		//! 隠していたシーン UI を再表示する時の補正
		protected virtual void FixSceneUI() {
		}

		//! 下のシーケンスの UI を表示・非表示にした時の処理
		protected virtual void OnSetLastSceneUIVisibility( bool isVisible ) {
		}

		//! インフォメーションを登録する前の処理
		protected virtual void OnAddInformationsPre( int place ) {
		}

		//! インフォメーションを登録した後の処理
		protected virtual void OnAddInformationsLast( int place ) {
		}

		//! サーバーからのお知らせをインフォメーションにする処理
		protected virtual void OnAddNotifyData( NotifyData notifyData ) {
			// ItemAmount is read once here and captured by the lambdas below, while the other
			// notice properties are read when each popup opens. Each case queues one entry whose
			// popup gets next as its close callback, so Task_Information moves on only after it
			// closes.
			int itemAmount = notifyData.ItemAmount;
			switch( notifyData.notifyType ) {
			case NotifyData.TYPE_BOMBER_NEWS:
				AddInformation( ( next ) => { BomberNewsSequence.StartSequence( false, next ); } );
				break;
			case NotifyData.TYPE_ACHIEVEMENT:
				AddInformation( ( next ) => { PopupSequence.OpenAchievementNotificationPopup( notifyData.title, next ); } );
				break;
			case NotifyData.TYPE_RANKING:
				AddInformation( ( next ) => { PopupSequence.OpenRankingPopup( notifyData.Rank, notifyData.ItemAssetId, itemAmount, next ); } );
				break;
			case NotifyData.TYPE_RANKIN:
				AddInformation( ( next ) => { PopupSequence.OpenRankingRankinPopup( notifyData.Rank, notifyData.ItemAssetId, itemAmount, next ); } );
				break;
			case NotifyData.TYPE_LOGIN_BONUS:
				AddInformation( ( next ) => { PopupSequence.OpenLoginBonusPopup( notifyData.LoginBonusCoin, next ); } );
				break;
			case NotifyData.TYPE_AD:
				AddInformation( ( next ) => { PopupSequence.OpenAdRewardPopup( (BomType.GIFT.ItemID)notifyData.ItemAssetId, itemAmount, next ); } );
				break;
			case NotifyData.TYPE_REVIEW:
				AddInformation( ( next ) => { PopupSequence.StartReview( next ); } );
				break;
			case NotifyData.TYPE_UNLOCK:
				// Unlock notices go through AddUnlockInformation, keyed by the notice's asset id.
				AddUnlockInformation( (UnlockAssetData.Id)notifyData.assetId );
				break;
			case NotifyData.TYPE_LOGIN_SLOT:
				// ログインスロット: 当たったアイテムが 3 つ揃う
				SlotResultData slotData = new SlotResultData();
				// The notice's asset id is passed as all three slot results, and its message goes
				// along as the last argument.
				slotData.SetData( SlotResultData.SLOT_TYPE.NORMAL, SlotResultData.SLOT_PLACE.LOGIN, notifyData.assetId, notifyData.assetId, notifyData.assetId, notifyData.message );
				AddInformation( ( next ) => { GetUIController().StartSlot( slotData, next ); } );
				break;
			default:
				if( !string.IsNullOrEmpty( notifyData.message ) ) {
					AddInformation( ( next ) => { PopupSequence.OpenOkPopup( notifyData.message, notifyData.title, next ); } );
				}
				break;
			}
		}

		//! アイテム UI の表示を更新します
		protected virtual void UpdateItemUI() {
			// The flag brackets the three updates so SetOn does not re-enter the OnToggle handlers
			// and copy a lock's forced-off state into enableGlass and the others; without it a
			// lock would overwrite the selection that SaveItemUI stores.
			m_isItemUIUpdating = true;
			UpdateItemToggle( m_toggleGlass, enableGlass, IsItemLocked( m_lockGlass, m_lockGlassFriend, m_disableGlass ) );
			UpdateItemToggle( m_toggleSuit, enableSuit, IsItemLocked( m_lockSuit, m_lockSuitFriend, m_disableSuit ) );
			UpdateItemToggle( m_toggleSpecialSlot, enableSlot, IsItemLocked( m_lockSpecialSlot, m_lockSpecialSlotFriend, m_disableSpecialSlot ) );
			m_isItemUIUpdating = false;
		}

		//! グラスのトグルが押された
		protected virtual void OnToggleGlass( UIEventData data ) {
			// Reads the toggle's new state into the selection, then redraws all three toggles.
			enableGlass = data.sender.IsOn();
			UpdateItemUI();
		}

		//! スーツのトグルが押された
		protected virtual void OnToggleSuit( UIEventData data ) {
			enableSuit = data.sender.IsOn();
			UpdateItemUI();
		}

		//! スペシャルスロットのトグルが押された
		protected virtual void OnToggleSpecialSlot( UIEventData data ) {
			enableSlot = data.sender.IsOn();
			UpdateItemUI();
		}

		//======================================================================
		// protected： シーン UI

		//! UI アセットバンドルのシーン UI を生成します。シーケンス終了時に破棄されます
		protected UICanvas InstantiateSceneUI( string name ) {
			// Goes through InstantiateUI, which records the canvas for destruction in OnTerminate
			// and returns null when the prefab does not yield a UICanvas.
			return InstantiateUI( BomType.ASSET_BUNDLES.UI.GetPrefabPath( name ) );
		}

		//! BOOT アセットバンドルのシーン UI を生成します。シーケンス終了時に破棄されます
		protected UICanvas InstantiateBootUI( string name ) {
			return InstantiateUI( BomType.ASSET_BUNDLES.BOOT.GetPrefabPath( name ) );
		}

		//! UI アセットバンドルの部品 UI を parent の子として生成します
		protected UIComponent InstantiateComponentUI( string name, UIComponent parent ) {
			// Unlike scene UI, the component is not recorded in m_sceneUIList, so OnTerminate does
			// not destroy it; its scale is reset to one after it is parented.
			UIComponent ui = GetUIController().Instantiate( BomType.ASSET_BUNDLES.UI.GetPrefabPath( name ), parent.gameObject );
			if( ui != null ) {
				ui.transform.localScale = Vector3.one;
			}
			return ui;
		}

		//! 遷移の間止めておくスクロールを登録します
		protected void SetSceneScrollComponent( UIComponent scroll ) {
			// Null and already registered scrolls are ignored.
			if( scroll != null && !m_sceneScrollList.Contains( scroll ) ) {
				m_sceneScrollList.Add( scroll );
			}
		}

		//! ゲーム画面の UI が残っていれば破棄します
		protected void SanityDestroyGameUI() {
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// GameUI is set to null even when it already was, then each battle-related UI piece is
			// unloaded and click effects are turned back on.
			if( commonWork.GameUI != null ) {
				GameObject.Destroy( commonWork.GameUI.gameObject );
			}
			commonWork.GameUI = null;

			BomUIController uiController = GetUIController();
			uiController.EndMessage();
			uiController.UnloadMessageUI();
			uiController.UnloadBattlePops();
			uiController.UnloadBattleUI();
			uiController.UnloadMessagePlateUI();
			uiController.UnloadExitUI();
			uiController.UnloadSystemMesageUI();
			uiController.SetClickEffect( true );
		}

		//! 通信対戦の画面の UI と接続が残っていれば破棄します
		protected void SanityDestroyNGameUI() {
			SanityDestroyGameUI();

			// When there is no net battle manager, only the UI cleanup above runs.
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if( netBattleManager != null ) {
				netBattleManager.DisConnect( true );
			}
		}

		//! インフォメーションが終わるまでユーザーステータスを操作できなくします
		protected void DisableUserStatusInteractable() {
			// Records the lock so Task_Information or OnTerminate can release the same key later;
			// calling this twice still leads to a single release.
			m_isUserStatusLocked = true;
			GetUIController().DisableUserStatusInteractable( INFORMATION_LOCK );
		}

		//! シーケンスの積み上げに T があるか
		protected bool IsOnSequence<T>() where T : Sequence {
			// Scans the whole stack from index 0, including this sequence itself.
			SequenceManager sequenceManager = BomGameEngine.GetInstance().GetSequenceManager();
			for( int i = 0, n = sequenceManager.GetSequenceNum(); i < n; ++i ) {
				if( sequenceManager.GetSequence( i ) is T ) {
					return true;
				}
			}
			return false;
		}

		//! 下のシーケンスを中断してその UI を隠します (上に積んだ画面の初期化で呼びます)
		protected void InterruptLastSequence() {
			// Hides the ads and halts the scrolls of the sequence below, then disables its
			// canvases; ResumeLastSequence shows the canvases again.
			BomSequenceBase last = GetLastSequence();
			if( last != null ) {
				last.SetADSequenceVisivility( false );
				last.StopSceneScroll();
			}
			SetLastSceneUIVisibility( false );
		}

		//! この画面を閉じて下のシーケンスに戻ります
		protected void ResumeLastSequence( Action callback, float time = DEFAULT_BLIND_TIME ) {
			// Every step below runs only after the blind has covered the screen.
			StartBlind( time, () => {
				// The sequence below is looked up and shown before RemoveAt, because both lookups
				// locate it through this sequence's own index in the stack.
				BomSequenceBase last = GetLastSequence();
				SetLastSceneUIVisibility( true );
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
				if( callback != null ) {
					callback();
				}
				// A live parent reopens the blind through its own StartScene, which also restores
				// its ads; when there is no Bom parent or it has terminated, only the blind is
				// opened.
				if( last != null && !last.m_isTerminated ) {
					last.StartScene( time, null );
				} else {
					EndBlind( time, null );
				}
			} );
		}

		//! 下のシーケンスのシーン UI を表示・非表示にします
		protected void SetLastSceneUIVisibility( bool isVisible ) {
			BomSequenceBase last = GetLastSequence();
			if( last != null ) {
				foreach( UICanvas ui in last.m_sceneUIList ) {
					if( ui == null ) {
						continue;
					}
					// Only the Canvas component is toggled, so objects and their state survive
					// while hidden; FixSceneUI runs only when showing.
					Canvas canvas = ui.GetCanvas();
					if( canvas != null ) {
						canvas.enabled = isVisible;
					}
				}
				if( isVisible ) {
					last.FixSceneUI();
				}
			}
			// The hook runs even when there is no sequence below.
			OnSetLastSceneUIVisibility( isVisible );
		}

		//======================================================================
		// protected： シーンの開始・遷移

		//! シーンを開始します (ブラインド・フェードを開けます)
		protected void StartScene() {
			StartScene( DEFAULT_BLIND_TIME, null );
		}

		//! シーンを開始し、開けきったら callback を呼びます
		protected void StartScene( Action callback ) {
			StartScene( DEFAULT_BLIND_TIME, callback );
		}

		//! 指定の時間でシーンを開始し、開けきったら callback を呼びます
		protected void StartScene( float time, Action callback ) {
			// Both the fade and the blind are ended so the screen opens whichever covered it; only
			// the blind's completion triggers the callback.
			GetUIController().EndFadeOut( time, null );
			GetUIController().EndBlind( time, () => {
				// Ads come back only while this sequence is alive, but the callback still runs
				// after termination.
				if( !m_isTerminated ) {
					SetADSequenceVisivility( true );
				}
				if( callback != null ) {
					callback();
				}
			} );
		}

		//! delay 秒待ってから、指定の時間でシーンを開始します
		protected void StartScene( float time, float delay ) {
			// Goes through Invoke, so nothing happens if the sequence terminated during the delay.
			Invoke( delay, () => {
				StartScene( time, null );
			} );
		}

		//! ブラインドを開け、開けきったら callback を呼びます
		protected void EndBlind( Action callback ) {
			EndBlind( DEFAULT_BLIND_TIME, callback );
		}

		//! 指定の時間でブラインドを開け、開けきったら callback を呼びます
		protected void EndBlind( float time, Action callback ) {
			GetUIController().EndBlind( time, callback );
		}

		//! 次のフレームで action を実行します (別スレッドからも呼べます)
		protected void Invoke( Action action ) {
			Invoke( 0.0f, action );
		}

		//! time 秒後に action を実行します (別スレッドからも呼べます)。シーケンスが終わっていれば実行しません
		protected void Invoke( float time, Action action ) {
			// 別スレッドからの呼び出しがゲームの終了(エンジンの破棄)より後に届くこともある
			BomGameEngine engine = BomGameEngine.GetInstance();
			if( engine == null ) {
				return;
			}
			// The terminated check happens when the action fires rather than when it is queued, so
			// a sequence terminated in between skips it; a null action is skipped too.
			engine.GetInvokeController().Invoke( time, () => {
				if( !m_isTerminated && action != null ) {
					action();
				}
			} );
		}

		//======================================================================
		// protected： 演出タスク

		//! 指定の秒数 (float) だけ待つタスク
		protected bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// Returns false until the elapsed time reaches the parameter, which may be a boxed
			// float, int or double; a null parameter ends the task on its first call.
			return fExecSec >= GetSeconds( tParam );
		}

		//! 指定の秒数 (float) だけ待つタスク。CancelTaskWait で打ち切ります
		protected bool Task_CancellableWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// Once cancelled, every cancellable wait ends on its next call until the flag is
			// reset.
			if( m_isCancelTaskWait ) {
				return true;
			}
			return fExecSec >= GetSeconds( tParam );
		}

		//! ここまでのキャンセルを取り消すタスク (以降の演出はキャンセルされるまで再生されます)
		protected bool Task_CancelStop( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// Placed in a task chain, it marks the point after which a tap must cancel again to
			// skip the remaining waits.
			ResetTaskWait();
			return true;
		}

		//! CountUpInfo の値を数え上げるタスク。CancelTaskWait で最後まで進めます
		protected bool Task_CountUp( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// A missing parameter, or one of another type, ends the task at once.
			CountUpInfo info = tParam as CountUpInfo;
			if( info == null ) {
				return true;
			}

			// The first call resets the value and the tick clock; the tick clock is a single field
			// of the sequence, shared by every count-up it runs.
			if( nExecNum == 1 ) {
				info.current = info.start;
				info.normalizedTime = 0.0f;
				m_countUpLastTick = 0.0f;
			}

			// Progress is elapsed time over countTime, clamped to 0..1, and a countTime of 0 or
			// less completes on the first call. Example: countTime 2 with 0.5 s elapsed gives
			// 0.25.
			float normalizedTime = ( info.countTime > 0.0f ) ? Mathf.Clamp01( fExecSec / info.countTime ) : 1.0f;
			if( m_isCancelTaskWait ) {
				normalizedTime = 1.0f;
			}

			// 間隔ごとに値を進める
			if( normalizedTime < 1.0f && info.countTick > 0.0f && nExecNum > 1 ) {
				// With a positive countTick, a call sooner than countTick after the last step
				// returns false without updating; the first call and the final step always go
				// through. Example: countTick 0.1 with the last step at 0.30 s skips a call at
				// 0.35 s.
				if( fExecSec - m_countUpLastTick < info.countTick ) {
					return false;
				}
			}
			m_countUpLastTick = fExecSec;

			// 数え始めてから 0 にならないように少し進めておく
			info.normalizedTime = Mathf.Max( normalizedTime, 0.0001f );
			// Example: start 0, end 100 and progress 0.25 give 25; counting down from 100 to 0
			// gives 100 + (int)(-25) = 75, since the cast truncates toward zero.
			int current = info.start + (int)( ( info.end - info.start ) * normalizedTime );
			// The sound plays only when the value differs from the previous step.
			if( current != info.current && !string.IsNullOrEmpty( info.countSound ) ) {
				BomGameEngine.GetInstance().GetSoundEngine().Play( info.countSound );
			}
			info.current = current;

			// The callback runs on every step that passes the tick check, whether or not the value
			// changed.
			if( info.callback != null ) {
				info.callback();
			}

			// The task finishes once progress reaches 1, which a cancel forces.
			return normalizedTime >= 1.0f;
		}

		//! インフォメーションを順に表示するタスク (パラメータは表示する場所 InformationPlace などのビット)
		protected bool Task_Information( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			InformationResume resume = tParam as InformationResume;
			// A resumed run gets its place from InformationResume; otherwise an int parameter
			// gives the place bits, and anything else gives 0, which matches no notice.
			int place = ( resume != null ) ? resume.place : ( ( tParam is int ) ? (int)tParam : 0 );

			// Registration runs once, on the first call of a fresh run: server notices move into
			// the static list, the pre hook runs, notices sharing a bit with this place are taken
			// out and turned into entries, then the post hook runs. Notices for other places stay
			// for a later screen.
			if( nExecNum == 1 && resume == null ) {
				// 登録
				AddInformations();
				OnAddInformationsPre( place );
				// Iterates over a copy because matching notices are removed from the list inside
				// the loop.
				foreach( NotifyData notifyData in s_notifyList.ToArray() ) {
					if( ( notifyData.place & place ) == 0 ) {
						continue;
					}
					s_notifyList.Remove( notifyData );
					OnAddNotifyData( notifyData );
				}
				OnAddInformationsLast( place );
				m_currentInformation = null;
			}

			// 表示中のものが閉じるまで待つ
			if( m_currentInformation != null ) {
				// While a popup is open each call returns false; once its close callback has run,
				// the slot is freed and the next entry is taken in the same call.
				if( !m_currentInformation.isClosed ) {
					return false;
				}
				m_currentInformation = null;
			}

			// 次のインフォメーション
			while( m_informationList.Count > 0 ) {
				InformationInfo info = m_informationList[0];
				m_informationList.RemoveAt( 0 );

				// A task-based entry is queued next in the category this task runs in, followed by
				// a new Task_Information carrying the place, and this run ends with true; the new
				// run continues the queue after the entry's task. If the category cannot be found,
				// the entry is dropped and the loop moves on.
				if( info.task != null ) {
					// タスクで表示して、終わったらこのタスクを再開する
					int category = FindTaskCategory( info.taskManager, tThis );
					if( category < 0 ) {
						continue;
					}
					info.taskManager.AddNext( category, info.task );
					info.taskManager.AddNext( category, Task_Information, new InformationResume() { place = place } );
					return true;
				}

				// A popup entry becomes current and its open action gets a callback that only
				// marks it closed; returning false keeps the task polling.
				m_currentInformation = info;
				info.open( () => { info.isClosed = true; } );
				return false;
			}

			// With the queue empty, a held INFORMATION_LOCK is released before the task finishes.
			if( m_isUserStatusLocked ) {
				m_isUserStatusLocked = false;
				GetUIController().EnableUserStatusInteractable( INFORMATION_LOCK );
			}
			return true;
		}

		//! シーンを開始し、開けきるまで待つタスク
		protected bool Task_StartScene( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// The first call opens the scene and later calls poll the flag its callback sets; that
			// flag is one field shared by all Task_StartScene runs on this sequence.
			if( nExecNum == 1 ) {
				m_isSceneStarted = false;
				StartScene( () => { m_isSceneStarted = true; } );
			}
			return m_isSceneStarted;
		}

		//! ブラインドの上にローディングを表示するタスク (Task_EndSceneLoading で消えます)
		protected bool Task_StartSceneLoading( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// The loading display gets a condition rather than a duration; it turns false once
			// Task_EndSceneLoading clears the flag or the sequence terminates. The task itself
			// finishes at once.
			m_isSceneLoading = true;
			GetUIController().StartLoading( () => m_isSceneLoading && !m_isTerminated );
			return true;
		}

		//! Task_StartSceneLoading のローディングを消すタスク
		protected bool Task_EndSceneLoading( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			m_isSceneLoading = false;
			return true;
		}

		//! 待ちとカウントアップを打ち切ります (画面タップなど)
		protected void CancelTaskWait() {
			m_isCancelTaskWait = true;
		}

		//! 打ち切られたか
		protected bool IsCancelTaskWait() {
			return m_isCancelTaskWait;
		}

		//! 打ち切りを取り消します
		protected void ResetTaskWait() {
			m_isCancelTaskWait = false;
		}

		//======================================================================
		// protected： インフォメーション

		//! サーバーから届いたお知らせを、表示する場所が来るまで預かります
		protected void AddInformations() {
			// Notices are copied into the static list shared across sequences, skipping any whose
			// notifyId is already there, and the server list is emptied so each is taken only
			// once.
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			foreach( NotifyData notifyData in serverData.notifyList ) {
				if( !s_notifyList.Exists( n => n.notifyId == notifyData.notifyId ) ) {
					s_notifyList.Add( notifyData );
				}
			}
			serverData.notifyList.Clear();
		}

		//! 機能解放の案内を登録します
		protected void AddUnlockInformation( UnlockAssetData.Id unlockId ) {
			// next is passed for all three of the popup's callbacks, so any way of closing it
			// continues the queue.
			AddInformation( ( next ) => { PopupSequence.OpenUnlockPopup( unlockId, next, next, next ); } );
		}

		//! コインが上限に達した案内を登録します (ホームに戻るまで一度だけ)
		protected void AddMaxCoinInformation() {
			TempData tempData = BomGameEngine.GetCommonWork().TempData;
			// The flag is set when the entry is queued, not when it is shown.
			if( tempData.isCheckedMaxCoin ) {
				return;
			}
			tempData.isCheckedMaxCoin = true;
			AddInformation( ( next ) => { PopupSequence.StartMaxCoin( next ); } );
		}

		//! ランクの昇格・降格の演出を登録します
		protected void AddRankInformation( int beforeRank, int beforeRankType, int afterRank, int afterRankType, int afterRankVar ) {
			// Equal ranks queue nothing; a change of two or more picks the two-step animation.
			// Examples: 3 to 5 gives RankUp2, 5 to 4 gives RankDown1, 6 to 2 gives RankDown2.
			if( beforeRank == afterRank ) {
				return;
			}
			bool isUp = afterRank > beforeRank;
			bool isTwo = Mathf.Abs( afterRank - beforeRank ) >= 2;
			AvatarPopupSequence.Type type = isUp
				? ( isTwo ? AvatarPopupSequence.Type.RankUp2 : AvatarPopupSequence.Type.RankUp1 )
				: ( isTwo ? AvatarPopupSequence.Type.RankDown2 : AvatarPopupSequence.Type.RankDown1 );
			AddInformation( ( next ) => {
				// The avatar is looked up when the popup opens, with id 1 used when there is no
				// current avatar; the popup's result is ignored and the queue continues either
				// way.
				AvatarData avatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData();
				int avatarId = ( avatarData != null ) ? avatarData.avatarId : 1;
				AvatarPopupSequence.StartSequence( type, avatarId, afterRankType, afterRankVar, ( ok ) => { next(); } );
			} );
		}

		//! アバターのレベルアップの演出を登録します
		protected void AddAvatarLevelUpInformation( AvatarData after, AvatarData before ) {
			AddInformation( ( next ) => {
				// The popup's result is ignored; closing it always moves to the next entry.
				AvatarPopupSequence.StartSequence( AvatarPopupSequence.Type.LevelUp, after, before, ( ok ) => { next(); } );
			} );
		}

		//! タスクで表示する演出を登録します
		/*!
		 *	@param[in] taskManager Task_Information を実行しているタスクマネージャー (表示の番が来たらその後に割り込みます)
		 *	@param[in] type 演出の種類 (TASK_INFORMATION_TYPE)
		 *	@param[in] task 演出のタスク
		 */
		protected void AddTaskedInformation( TaskManager taskManager, int type, TaskManager.Task task ) {
			// The entry keeps the task manager so Task_Information can find its own category
			// there; the task joins the same queue as popups and runs in turn.
			m_informationList.Add( new InformationInfo() { taskManager = taskManager, task = task } );
		}

		//======================================================================
		// protected： アイテム UI

		//! アイテム選択 UI (グラス・スーツ・スペシャルスロットのトグル) を設定します
		protected void InitializeItemUI( UICanvas ui ) {
			// Toggles stay null until found here, so UpdateItemUI shows nothing before this runs.
			// Each listener is wrapped so changes made by code are ignored.
			m_toggleGlass = ui.GetUIComponent( ITEM_TOGGLE_GLASS );
			m_toggleSuit = ui.GetUIComponent( ITEM_TOGGLE_SUIT );
			m_toggleSpecialSlot = ui.GetUIComponent( ITEM_TOGGLE_SPECIAL_SLOT );
			SetItemToggleListener( m_toggleGlass, OnToggleGlass );
			SetItemToggleListener( m_toggleSuit, OnToggleSuit );
			SetItemToggleListener( m_toggleSpecialSlot, OnToggleSpecialSlot );
		}

		//! アイテム選択をセーブデータから戻し、使えるアイテムを決めます
		/*!
		 *	@param[in] isEnableGlass グラスをこの画面で使えるか
		 *	@param[in] isEnableSuit スーツをこの画面で使えるか
		 *	@param[in] isEnableSlot スペシャルスロットをこの画面で使えるか
		 *	@param[in] checkLockShotItem 未解放のアイテムをロックするか
		 */
		protected void ResetItemUI( bool isEnableGlass = true, bool isEnableSuit = true, bool isEnableSlot = true, bool checkLockShotItem = true ) {
			// Disable flags come from this screen's arguments, lock flags from the training lock
			// or the unlock checks, and the selection from save data; UpdateItemUI then shows the
			// combination.
			m_disableGlass = !isEnableGlass;
			m_disableSuit = !isEnableSuit;
			m_disableSpecialSlot = !isEnableSlot;

			// The training lock locks each item even when checkLockShotItem is false.
			m_lockGlass = m_isItemTrainingLock || ( checkLockShotItem && BomUIComponent.IsItemSearchLocked() );
			m_lockSuit = m_isItemTrainingLock || ( checkLockShotItem && BomUIComponent.IsBarrierLocked() );
			m_lockSpecialSlot = m_isItemTrainingLock || ( checkLockShotItem && BomUIComponent.IsSlotLocked() );

			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			enableGlass = saveData.useGlass;
			enableSuit = saveData.useSuit;
			enableSlot = saveData.useSlot;

			UpdateItemUI();
		}

		//! アイテム選択を設定します
		protected void SetItemUI( bool useGlass, bool useSuit, bool useSlot ) {
			// Changes only the selection; locks still force the toggles off.
			enableGlass = useGlass;
			enableSuit = useSuit;
			enableSlot = useSlot;
			UpdateItemUI();
		}

		//! フレンド対戦のアイテムロックを設定します
		protected void SetItemFriendLock( bool isLock ) {
			// One argument sets the friend lock of all three items.
			m_lockGlassFriend = isLock;
			m_lockSuitFriend = isLock;
			m_lockSpecialSlotFriend = isLock;
			UpdateItemUI();
		}

		//! ルール (ボス戦など) によるアイテムロックを設定します。次の ResetItemUI で反映されます
		protected void SetItemTrainingLock( bool isLock ) {
			m_isItemTrainingLock = isLock;
		}

		//! グラスを使うか (動画広告で得た強制利用を含む)
		protected bool GetUseGlass() {
			// Combines every lock source for the glass; GetUseItem then weighs lock, forced use,
			// selection and item count.
			return GetUseItem( enableGlass, m_lockGlass || m_lockGlassFriend || m_disableGlass,
				BomUIComponent.GetGlassesNum(), BomGameEngine.GetCommonWork().SaveData.enableItemSearch );
		}

		//! スーツを使うか (動画広告で得た強制利用を含む)
		protected bool GetUseSuit() {
			return GetUseItem( enableSuit, m_lockSuit || m_lockSuitFriend || m_disableSuit,
				BomUIComponent.GetBarrierNum(), BomGameEngine.GetCommonWork().SaveData.enableBarrierSearch );
		}

		//! スペシャルスロットを使うか (動画広告で得た強制利用を含む)
		protected bool GetUseSpecialSlot() {
			return GetUseItem( enableSlot, m_lockSpecialSlot || m_lockSpecialSlotFriend || m_disableSpecialSlot,
				BomUIComponent.GetSpecialSlotNum(), BomGameEngine.GetCommonWork().SaveData.enableSlotOn );
		}

		//! 対戦で使うアイテムの表示 (マッチング画面など) を設定します
		protected void InitializeItemConditionUI( UICanvas ui ) {
			// Reads the PlayData permission flags rather than the toggle selection; a missing
			// image is skipped.
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			SetVisibility( ui, "image.Glass", playData.canUseGlass );
			SetVisibility( ui, "image.Suit", playData.canUseInvincible );
			SetVisibility( ui, "image.SpecialSlot", playData.canUseSpSlot );
			SetVisibility( ui, "image.FireRadar", playData.canUseExplosionScope );
		}

		//! 対戦の情報 (ステージ名・制限時間) の表示を設定します
		protected void InitializeBattleInfoUI( UICanvas ui, bool isComBattle ) {
			GameLevelFlow levelFlow = BomGameEngine.GetInstance().GetGameLevelFlow();
			// Uses the level currently playing and falls back to the queued next level when the
			// current one gives null.
			BattleParameter param = levelFlow.GetNowLevelParameter<BattleParameter>() ?? levelFlow.GetNextLevelParameter<BattleParameter>();

			int limitTime = 0;
			UIComponent textStageName = ui.GetUIComponent( "text.StageName" );
			// COM battles take the limit and the stage name from the stage data; other battles
			// take only the limit from the matching group, leaving the stage name text unchanged.
			if( isComBattle ) {
				if( param != null && param.stageData != null ) {
					limitTime = param.stageData.limitTime;
					if( textStageName != null ) {
						textStageName.SetText( param.stageData.stageName );
					}
				}
			} else {
				var matchingGroup = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
				if( matchingGroup != null ) {
					limitTime = matchingGroup.BattleTime;
				}
			}

			UIComponent textTimeLimit = ui.GetUIComponent( "text.TimeLimit" );
			// The limit is shown as minutes and zero-padded seconds, so 150 becomes 2:30; a limit
			// of 0 leaves the text as it was.
			if( textTimeLimit != null && limitTime > 0 ) {
				textTimeLimit.SetText( string.Format( "{0}:{1:00}", limitTime / 60, limitTime % 60 ) );
			}
		}

		//======================================================================
		// protected： ステージ

		//! 前のステージのデータ (プレイヤーの登録など) を消します。次のステージを読み込む前に呼びます
		protected void ClearStageData() {
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// 通信対戦のプレイヤーはトップオブジェクトの下、プールから出たユニット (爆弾など) はプールの下にあり、ステージと一緒には消えません
			foreach( Player player in new List<Player>( commonWork.SubPlayer ) { commonWork.Player } ) {
				// The loop runs over a new list holding SubPlayer's entries with Player appended
				// by the collection initializer, so every player is destroyed in one pass and null
				// entries are skipped.
				if( player != null ) {
					GameObject.Destroy( player.gameObject );
				}
			}
			// After the player objects are destroyed, every unit in the container is removed and
			// the shared references are cleared so nothing keeps pointing at the destroyed
			// players.
			commonWork.UnitContainer.DestroyAllUnit();
			commonWork.Player = null;
			commonWork.SubPlayer.Clear();
			commonWork.GameUI = null;
		}

		//! ステージにある T のイベントを動かす・止めます
		public void SetEventEnable<T>( bool isEnable ) where T : GameUnit {
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// Units returned for T under the event unit type are paused when isEnable is false and
			// resumed when it is true.
			foreach( GameUnit unit in commonWork.UnitContainer.GetTypeListFilter<T>( BomType.UNIT_TYPE.EVENT ) ) {
				unit.SetPause( !isEnable );
			}
		}

		//======================================================================
		// protected： ゲームの開始

		//! COM 対戦を開始します。読み込みに失敗したら errorCallback にメッセージが渡されます
		protected void StartComBattle( BattleParameter param, Action<string> errorCallback = null ) {
			// Forces the battle type to Com; without an errorCallback, a loading failure shows the
			// error and goes back home.
			param.battleType = BattleParameter.BattleType.Com;
			StartGameLoading( param, errorCallback ?? GotoHomeByError );
		}

		//! ダミーのオンライン対戦 (NPC との練習対戦) を開始します
		protected void StartDummyBattle( BattleParameter param, Action<string> errorCallback = null ) {
			// DummyNetGameLoadingSequence は失敗しないので errorCallback は呼ばれません
			StartBlind( () => {
				// The battle type is kept as given, and the loading sequence is swapped in with
				// Change rather than added above this one.
				QueueLevel( param );
				BomGameEngine.GetInstance().GetSequenceManager().Change( new DummyNetGameLoadingSequence() );
			} );
		}

		//! オプション対戦を開始します。終わってこの画面に戻ったら onReturn が呼ばれます
		protected void StartOptionBattle( BattleParameter param, Action onReturn, Action<string> errorCallback = null ) {
			// The battle type is left as the caller set it, and the stored action runs from the
			// next OnReturn.
			m_optionBattleReturn = onReturn;
			StartGameLoading( param, errorCallback ?? GotoHomeByError );
		}

		//! オンライン対戦を開始します (マッチング済み)
		protected void StartOnlineBattle( BattleParameter param ) {
			// Forces the battle type to Online, and after the blind queues the stage and swaps in
			// the network loading sequence with Change.
			param.battleType = BattleParameter.BattleType.Online;
			StartBlind( () => {
				QueueLevel( param );
				BomGameEngine.GetInstance().GetSequenceManager().Change( new NetGameLoadingSequence() );
			} );
		}

		//! ニックネームを変更します
		/*!
		 *	@param[in] onChanged 変更した時 (新しいニックネーム)
		 *	@param[in] onCancel 変更しなかった時
		 */
		protected void ChangeNickname( Action<string> onChanged, Action onCancel ) {
			EditNicknamePopupSequence.ParamsInfo param = new EditNicknamePopupSequence.ParamsInfo();
			// The close callback routes to onChanged with the new name or to onCancel, and either
			// may be null; the popup is added above this sequence.
			param._onClose = ( bool isChanged, string nickName ) => {
				if( isChanged ) {
					if( onChanged != null ) {
						onChanged( nickName );
					}
				} else if( onCancel != null ) {
					onCancel();
				}
			};
			BomGameEngine.GetInstance().GetSequenceManager().Add( new EditNicknamePopupSequence( param ) );
		}

		//======================================================================
		// private

		//! Task_StartScene のシーンが開けきったか
		private bool m_isSceneStarted;

		//! Task_CountUp で最後に値を進めた時間
		private float m_countUpLastTick;

		private BomUIController GetUIController() {
			return BomGameEngine.GetInstance().GetUIController();
		}

		private UICanvas InstantiateUI( string path ) {
			BomGameEngine engine = BomGameEngine.GetInstance();
			// Canvases go under the engine's top object and are recorded for OnTerminate; a prefab
			// that does not yield a UICanvas is logged and gives null without being recorded.
			UICanvas ui = engine.GetUIController().Instantiate( path, engine.GetTopGameObject() ) as UICanvas;
			if( ui == null ) {
				Debug.LogError( "BomSequenceBase: failed to instantiate " + path );
				return null;
			}
			m_sceneUIList.Add( ui );
			return ui;
		}

		//! 積み上げでこのシーケンスの下にあるシーケンス
		private BomSequenceBase GetLastSequence() {
			SequenceManager sequenceManager = BomGameEngine.GetInstance().GetSequenceManager();
			// An index of 0 or below gives null, as does a sequence below that is not a
			// BomSequenceBase.
			int index = sequenceManager.GetSequenceIndex( this );
			if( index <= 0 ) {
				return null;
			}
			return sequenceManager.GetSequence( index - 1 ) as BomSequenceBase;
		}

		//! 登録したスクロールを止めます
		private void StopSceneScroll() {
			// Destroyed entries are skipped, as are components without a ScrollRect.
			foreach( UIComponent scroll in m_sceneScrollList ) {
				if( scroll == null ) {
					continue;
				}
				UnityEngine.UI.ScrollRect scrollRect = scroll.GetScrollRect();
				if( scrollRect != null ) {
					scrollRect.StopMovement();
				}
			}
		}

		//! 閉じたら次へ進むインフォメーションを登録します
		private void AddInformation( Action<Action> open ) {
			m_informationList.Add( new InformationInfo() { open = open } );
		}

		//! tThis を実行しているカテゴリ
		private int FindTaskCategory( TaskManager taskManager, TaskManager.ID tThis ) {
			// Asks the task manager for the id of Task_Information in categories 0 through 31 and
			// returns the first that equals tThis; -1 means no manager or no match, and
			// Task_Information then drops the entry.
			if( taskManager == null ) {
				return -1;
			}
			for( int category = 0; category < 32; ++category ) {
				if( taskManager.GetTaskId( category, Task_Information, 0 ) == tThis ) {
					return category;
				}
			}
			return -1;
		}

		//! レベルフローに次のステージを積みます
		private void QueueLevel( BattleParameter param ) {
			GameLevelFlow levelFlow = BomGameEngine.GetInstance().GetGameLevelFlow();
			// The flow is reset first, so the stage added here is the only one queued.
			levelFlow.ResetFlow();
			levelFlow.AddStage( param.sceneName, param.sceneId, param );
		}

		//! ブラインドの後、ステージを積んで GameLoadingSequence を上に積みます (失敗したらこの画面に戻ります)
		private void StartGameLoading( BattleParameter param, Action<string> errorCallback ) {
			// The error callback travels inside the loading parameter, and the loading sequence is
			// added above this one, unlike the Change used for online and dummy battles.
			StartBlind( () => {
				QueueLevel( param );
				GameLoadingSequence.Param loadingParam = new GameLoadingSequence.Param();
				loadingParam.errorCallback = errorCallback;
				BomGameEngine.GetInstance().GetSequenceManager().Add( new GameLoadingSequence( loadingParam ) );
			} );
		}

		//! ゲームを開始できなかったことを知らせてホームへ戻ります
		private static void GotoHomeByError( string errMesg ) {
			// After the popup closes, the screen is covered, the whole stack is emptied and the
			// home sequence is changed in.
			PopupSequence.OpenErrorPopup( errMesg, () => {
				BomGameEngine.GetInstance().GetUIController().StartBlind( () => {
					SequenceManager sequenceManager = BomGameEngine.GetInstance().GetSequenceManager();
					sequenceManager.RemoveAll();
					sequenceManager.Change( new HomeSequence() );
				} );
			} );
		}

		//! 秒数のパラメータ
		private static float GetSeconds( object tParam ) {
			// Null counts as zero seconds; other values go through Convert.ToSingle, so boxed
			// float, int and double parameters all work.
			if( tParam == null ) {
				return 0.0f;
			}
			return Convert.ToSingle( tParam );
		}

		//! アイテムを使うか
		private static bool GetUseItem( bool isSelected, bool isLocked, int itemNum, bool isForced ) {
			// Locks win over everything, forced use wins over the item count, and a plain
			// selection also needs an item: locked gives false; unlocked and forced gives true
			// even with 0 items; selected with 0 gives false; selected with 2 gives true.
			if( isLocked ) {
				return false;
			}
			return isForced || ( isSelected && itemNum > 0 );
		}

		//! アイテムがロック中か
		private static bool IsItemLocked( bool isLock, bool isFriendLock, bool isDisable ) {
			return isLock || isFriendLock || isDisable;
		}

		//! アイテムのトグルの表示を更新します
		private static void UpdateItemToggle( UIComponent toggle, bool isOn, bool isLocked ) {
			if( toggle == null ) {
				return;
			}
			// A locked toggle is shown off and cannot be pressed, but the selection flag passed in
			// is not changed.
			toggle.SetOn( isOn && !isLocked );
			toggle.SetComponentInteractable( !isLocked );
		}

		//! アイテムのトグルが押された時の処理を設定します (表示の更新で切り替わった時は呼びません)
		private void SetItemToggleListener( UIComponent toggle, Action<UIEventData> listener ) {
			if( toggle == null ) {
				return;
			}
			// The raw toggle event becomes a click event with the toggle as sender, so the
			// OnToggle handlers read its state with IsOn.
			toggle.SetOnToggleValueChangedEvent( ( bool isOn ) => {
				if( !m_isItemUIUpdating ) {
					listener( new UIEventData() { ev = UIEvent.OnPointerClick, sender = toggle } );
				}
			} );
		}

		//! 子の UI の表示を設定します
		private static void SetVisibility( UICanvas ui, string name, bool isVisible ) {
			// A missing child is skipped.
			UIComponent component = ui.GetUIComponent( name );
			if( component != null ) {
				component.SetVisibility( isVisible );
			}
		}
	}
}
