/*
 * Prepares a matched online or friend battle and shows the matching result while the stage loads
 * and the connection is made. ChangeSequence writes the match settings into the shared PlayData,
 * builds a BattleParameter, registers it as the only stage in the level flow and switches to this
 * sequence. OnInitialize hides the scene block, queues the tasks and builds the player list UI.
 * Each OnUpdate runs the task queues in TASK_TYPE order; the SYSTEM queue holds a one-second wait,
 * connect-ready, stage load, a five-frame wait, connect, GC and fade-out to NetGameSequence. A
 * connection failure replaces every queued task with Task_Error, which shows a popup and returns
 * home.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{

	//-----------------------------------------------------------------
	// シーケンス
	//-----------------------------------------------------------------


	// 対戦ロードシーケンス
	public class NetGameLoadingSequence : BomSequenceBase
	{
		//-------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------

		enum TASK_TYPE
		{
			/// <summary>
			/// OnUpdate executes queue indices from 0 up to MAX_NUM - 1, so each frame SYSTEM tasks
			/// run before UPDATE_UI ones. MAX_NUM is the queue count, not a queue of its own.
			/// </summary>
			SYSTEM = 0,
			UPDATE,
			UPDATE_UI,
			MAX_NUM,
		}
		/// <summary>
		/// Owns every task of this sequence; Task_Connect empties it and refills it with Task_Error
		/// on failure.
		/// </summary>
		TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		private BomUIController m_uiController = null;
		private UICanvas m_matchingUI = null;
		private UIComponentList m_players;
		private UIComponentList m_imagePlayers;
		private UIComponentList m_textPlayerNames;
		private UIComponentList m_textPlayerLevels;
		private UIComponentList m_imagePrizeWinners;
		private UIComponent m_imageRemainingTime;
		private UIComponent m_textRemainingTime;
		/// <summary>
		/// A negative value means no countdown is shown. SetRemainingTime shows or hides the
		/// countdown widgets only when the value crosses between negative and non-negative.
		/// </summary>
		private int m_remainingTime = -1;
		private SceneBlock m_sceneBlock;


		//-------------------------------------------------------------
		// 定数
		//-------------------------------------------------------------

		public class PoolInfo
		{
			public int stageNumber;
			public string path;
			public int num;
		}

		// マッチングで決まった対戦の準備情報
		public class PrepareInfo
		{
			/// <summary>
			/// Compared with FRIEND_HOST to set PlayData.isFriendRoomParent.
			/// </summary>
			public NetGameType.PlayerType playerType;
			public string assetPathName;		// ステージヘッダーのパス
			public StageType stageType;
			public Garvetra.Bom.Net.BattleType battleType;
			/// <summary>
			/// Becomes the battle scene id; FriendMatchingSequence.RANDOM_SITUATION_ID marks a
			/// random friend stage.
			/// </summary>
			public int situationId;
			public Garvetra.Bom.Net.Matching.MatchingGroup matchingGroup;
			public RoomData roomData;
			/// <summary>
			/// Feeds both PlayData.canUseExplosionScope and BattleParameter.useExplosionScope.
			/// </summary>
			public bool fireRader;
		}


		//-------------------------------------------------------------
		// シーケンス基本動作
		//-------------------------------------------------------------

		// コンストラクタ
		public NetGameLoadingSequence() : this( null )
		{
		}

		// コンストラクタ
		public NetGameLoadingSequence( object tParam ) : base( tParam )
		{
		}

		// マッチングの結果から対戦のステージを用意して、ロードシーケンスへ
		public static void ChangeSequence( PrepareInfo prepareInfo )
		{
			BomGameEngine hEngine = BomGameEngine.GetInstance();
			CommonWork hWork = BomGameEngine.GetCommonWork();
			PlayData playData = hWork.PlayData;
			playData.matchingGroup = prepareInfo.matchingGroup;
			playData.isRandomStage = ( prepareInfo.stageType == StageType.RANDOM );
			playData.canUseExplosionScope = prepareInfo.fireRader;
			// Captures the avatar selected at the moment the match starts.
			playData.avatarData = hWork.ServerData.userAvatarData.GetCurrentAvatarData();
			playData.friendRoomData = prepareInfo.roomData;
			playData.isFriendRoomParent = ( prepareInfo.playerType == NetGameType.PlayerType.FRIEND_HOST );
			playData.isFriendRandomStage = ( prepareInfo.situationId == FriendMatchingSequence.RANDOM_SITUATION_ID );

			// A null header falls back to an empty StageHeaderData when the parameter is built
			// below.
			StageHeaderAssetData hHeader = StageHeaderAssetData.Load( prepareInfo.assetPathName, hEngine.GetResourceManager() );
			BattleParameter battleParameter = new BattleParameter();
			// FRIEND_NORMAL and FRIEND_TREAT map to a Friend battle; every other type maps to
			// Online.
			bool isFriend = ( prepareInfo.battleType == Garvetra.Bom.Net.BattleType.FRIEND_NORMAL || prepareInfo.battleType == Garvetra.Bom.Net.BattleType.FRIEND_TREAT );
			battleParameter.battleType = isFriend ? BattleParameter.BattleType.Friend : BattleParameter.BattleType.Online;
			battleParameter.sceneName = "NStage";
			battleParameter.sceneId = prepareInfo.situationId;
			battleParameter.stageData = new ComBattleStageDetailData();
			battleParameter.stageHeaderData = ( hHeader != null ) ? hHeader.stageHeaderData : new StageHeaderAssetData.StageHeaderData();
			// Glass, suit and special slot flags come from the existing PlayData, not from
			// prepareInfo.
			battleParameter.useGlass = playData.canUseGlass;
			battleParameter.useSuit = playData.canUseInvincible;
			battleParameter.useSpecialSlot = playData.canUseSpSlot;
			battleParameter.useExplosionScope = prepareInfo.fireRader;

			GameLevelFlow hGameLevelFlow = hEngine.GetGameLevelFlow();
			// The flow is reset before AddStage so it holds only this stage, which Task_LevelLoad
			// then loads with Next().
			hGameLevelFlow.ResetFlow();
			hGameLevelFlow.AddStage( battleParameter.sceneName, battleParameter.sceneId, battleParameter );
			// prepareInfo is handed to the new sequence as its parameter.
			hEngine.GetSequenceManager().Change( new NetGameLoadingSequence( prepareInfo ) );
		}

		// 初期化
		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine hBomGameEngine = BomGameEngine.GetInstance();
			CommonWork hWork = BomGameEngine.GetCommonWork();
			ClearStageData();
			hBomGameEngine.DisableApplicationExceptionHandler();
			base.OnInitialize(tPreSeq);
			// The scene block stays inactive until the first run of Task_LevelLoad reactivates it.
			m_sceneBlock = GameObject.FindObjectOfType<SceneBlock>();
			if( m_sceneBlock != null ) {
				m_sceneBlock.gameObject.SetActive( false );
			}
		// タスクを登録
		m_taskManager.Add( (int)TASK_TYPE.UPDATE_UI, new TaskManager.Task(Task_UpdateUI), null );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_StartLoading), null );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_ConnectReady), null );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_LevelLoad), null );
		// A parameter of 5 makes Task_WaitFrame finish on its sixth execution.
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_WaitFrame), 5 );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Connect), null );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_GC), null );
		m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_NextSequence), null );
		// コンポーネント取得
		m_uiController = hBomGameEngine.GetUIController();
		// The event layout is used when an event online battle was entered.
		m_matchingUI = InstantiateSceneUI( BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd ? "UI.NEventMatchingResult" : "UI.NMatchingResult" );
		m_players = m_matchingUI.GetUIComponentList( "player");
		m_imagePlayers = m_matchingUI.GetUIComponentList( "image.player" );
		m_textPlayerNames = m_matchingUI.GetUIComponentList( "text.playerName" );
		m_textPlayerLevels = m_matchingUI.GetUIComponentList( "text.playerLevel" );
		m_imagePrizeWinners = m_matchingUI.GetUIComponentList( "image.Prizewinner" );
		m_imageRemainingTime = m_matchingUI.GetUIComponent( "image.remaining_time" );
		m_textRemainingTime = m_matchingUI.GetUIComponent( "text.remaining_time" );
		// Both countdown widgets start hidden, matching the initial m_remainingTime of -1.
		m_imageRemainingTime.SetVisibility( false );
		m_textRemainingTime.SetVisibility( false );
		m_imagePrizeWinners.Select(0);
		InitializeItemConditionUI(m_matchingUI);
		InitializeBattleInfoUI( m_matchingUI , false );
		// Fills the player slots immediately from PlayData.matchingGroup set by ChangeSequence.
		OnUpdateSceneUI();
		// スプライトキャッシュを削除
		hWork.SpriteContainer.ClearCache();
		// AD用のUIを表示しない
		AdManager.SetAllHidden();
		// UIのブラインドを有効にする
		m_uiController.EnableBg();
		StartScene();
		}

		// マッチングしたプレイヤーの表示
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			m_matchingUI.UpdateUI();
			Garvetra.Bom.Net.Matching.MatchingGroup matchingGroup = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
			// With no matching group the player count is 0 and every slot is hidden.
			int nPlayerNum = ( matchingGroup != null ) ? matchingGroup.Players.Count : 0;
			long myPlayerId = BomGameEngine.GetCommonWork().ServerData.userAuthData.GetPlayerIdLong();
			// All lists are indexed with the same i up to m_players.Count, so they need at least
			// that many entries; players beyond the slot count are not shown.
			for( int i = 0; i < m_players.Count; i++ ) {
				bool isIn = ( i < nPlayerNum );
				m_imagePlayers[i].SetVisibility( isIn );
				m_textPlayerNames[i].SetVisibility( isIn );
				m_textPlayerLevels[i].SetVisibility( isIn );
				m_imagePrizeWinners[i].SetVisibility( isIn );
				UnityEngine.UI.Image image = m_players[i].GetImage();
				if( image != null ) {
					// isIn is checked first, so matchingGroup is never read when it is null; the
					// local player's slot gets COLOR_ME.
					image.color = ( isIn && matchingGroup.Players[i].BasicParams.PlayerID == myPlayerId ) ? BomType.DATA.COLOR_ME : BomType.DATA.COLOR_DEFAULT;
				}
				// The slot colour is reset before hidden slots are skipped.
				if( !isIn ) {
					continue;
				}
				Garvetra.Bom.Net.Matching.MatchingPlayer player = matchingGroup.Players[i];
				AvatarAssetData asset = AvatarAssetData.GetAsset( player.Status.AvatarAssetID );
				if( asset != null ) {
					m_imagePlayers[i].SetImage( asset.smallAvatarImage );
				}
				m_textPlayerNames[i].SetText( player.BasicParams.Name );
				m_textPlayerLevels[i].SetText( GetUtility.GetRankName( player.BasicParams.RankType, player.BasicParams.RankVar ) );
				BomUIComponent icon = m_imagePrizeWinners[i] as BomUIComponent;
				if( icon != null ) {
					icon.SetPlayerIconImage( player.BasicParams.IconID );
				}
			}
		}

		// 更新
		public override void OnUpdate()
		{
			// Runs every queue once per frame, in index order.
			int nUpdateNum = (int)TASK_TYPE.MAX_NUM;
			for( int n = 0; n < nUpdateNum; n++ ) {
				m_taskManager.Execute( n );
			}
		}

		// パラレル用更新
		public override void OnParallelUpdate()
		{
		}

		// 描画
		public override void OnGUI()
		{
		}

		// パラレル用描画
		public override void OnParallelOnGUI()
		{
		}

		// 終了
		public override void OnTerminate()
		{
			base.OnTerminate();
		}

		// スリープ時処理
		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);
		}

		// 復帰時処理
		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn(tChildSeq);
		}

		// メッセージ受信
		public override void OnMessage(object tMes)
		{
		}

		// エスケープ処理
		public override void OnEscape()
		{
		}

		//-------------------------------------------------------------
		// 便利関数
		//-------------------------------------------------------------

		void SetRemainingTime( int time )
		{
			// Repeated values are ignored, so the "Tick" trigger fires once per change.
			if( m_remainingTime == time ) {
				return;
			}
			// For example -1 to 30 shows the widgets, 30 to -1 hides them, and 30 to 29 only
			// updates the text.
			if( m_remainingTime < 0 && time >= 0 ) {
				m_textRemainingTime.SetVisibility( true );
				m_imageRemainingTime.SetVisibility( true );
			} else if( m_remainingTime >= 0 && time < 0 ) {
				m_textRemainingTime.SetVisibility( false );
				m_imageRemainingTime.SetVisibility( false );
			}
			m_remainingTime = time;
			if( m_remainingTime >= 0 ) {
				m_textRemainingTime.SetText( m_remainingTime.ToString() );
				m_imageRemainingTime.SetTrigger( "Tick" );
			}
		}

		// 遊技シーケンスへ
		void GotoGameSequence()
		{
			BomGameEngine hBomGameEngine = BomGameEngine.GetInstance();
			hBomGameEngine.GetSequenceManager().Change( new NetGameSequence() );
		}

		//-------------------------------------------------------------
		// タスク
		//-------------------------------------------------------------

		// Task_StartLoading
		bool Task_StartLoading( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// 演出時間
			if( fExecSec < 1.0f ) {
				// Keeps the matching result on screen for at least one second.
				return false;
			}
			return true;
		}

		// Task_ConnectReady
		bool Task_ConnectReady( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			NetBattleManager hBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Runs once, before the stage load; the actual Connect call comes later in
			// Task_Connect.
			hBattleManager.ConnectReady();
			return true;
		}

		// Task_Connect
		bool Task_Connect( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			NetBattleManager hBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Connect is issued only on the first execution; later executions poll the connect
			// state.
			if( nExecNum == 1 ) {
				hBattleManager.Connect( false );
			}
			NetBattleManager.ConnectInfo hConnectInfo = hBattleManager.GetConnectInfo();
			// Any state ordered at or after ERROR counts as failure. Plain ERROR keeps the
			// manager's message, while later states get a fixed message.
			if( NetBattleManager.CONNECT_STATE.ERROR <= hConnectInfo.connectState ) {
				string errorMessage = hConnectInfo.errorMessage;
				if( hConnectInfo.connectState != NetBattleManager.CONNECT_STATE.ERROR ) {
					errorMessage = "バトルの準備が整いませんでした。";
				}
				// Removes the UI task and the remaining SYSTEM tasks, so only Task_Error runs
				// afterwards.
				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Error), errorMessage );
				return true;
			}
			// The task finishes only when the stage is synced, the room is joined and the state is
			// READY_WAIT, START_WAIT or GAME.
			if( hConnectInfo.syncStage && hConnectInfo.roomJoin ) {
				if(	hConnectInfo.connectState == NetBattleManager.CONNECT_STATE.READY_WAIT ||
					hConnectInfo.connectState == NetBattleManager.CONNECT_STATE.START_WAIT ||
					hConnectInfo.connectState == NetBattleManager.CONNECT_STATE.GAME ) {
					return true;
				}
			}
			return false;
		}
		
		// Task_LevelLoad
		bool Task_LevelLoad( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			BomGameEngine hEngine = BomGameEngine.GetInstance();
			GameLevelFlow hGameLevelFlow = hEngine.GetGameLevelFlow();
		
			// The first execution reactivates the scene block and starts loading the stage added
			// in ChangeSequence, then returns false so later executions poll.
			if( nExecNum == 1 ) {
				if( m_sceneBlock != null ) {
					m_sceneBlock.gameObject.SetActive( true );
				}
				hGameLevelFlow.Next();
				return false;
			}
		
			if( !hGameLevelFlow.IsLoaded() ) {
				return false;
			}
			
			CommonWork hWork = BomGameEngine.GetCommonWork();
			// Keeps waiting while any UnitEvent under the main background is still initializing.
			IList<GameUnit> hEvents = hWork.MainBackGround.GetComponentsInChildren<UnitEvent>();
			foreach( UnitEvent hEvent in hEvents ) {
				if( hEvent.IsInitializeEvent() ) {
					return false;
				}
			}
			
			// ステージ演出用のイベントは最初に直接作る処理（→BomEventManager.Initialize）が
			// あり、貼り付きイベントの初期化前に作られる可能性があるため
			// 念のためここで再度無効にする
			SetEventEnable<PlayerPopEvent>(false);
			SetEventEnable<CharacterPopEvent>(false);
			return true;
		}

		// Task_GC
		bool Task_GC( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			System.GC.Collect();
			return true;
		}

		// Task_NextSequence
		bool Task_NextSequence( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Waits until the UI blind is gone before starting the fade.
			if( !m_uiController.IsNotBlinded() ) {
				return false;
			}
			List<Player>	aSubPlayer = BomGameEngine.GetCommonWork().SubPlayer;
			foreach(var tPlayer in aSubPlayer){
				if (tPlayer == null){			continue;}
				// Hides sub-player graphics before the fade, skipping null entries.
				tPlayer.SetGraphicsEnable(false);
			}
			// The sequence change happens in the fade callback, after the 0.5 second fade-out.
			StartFadeOut( 0.5f, () => {
				GotoGameSequence();
			} );
			return true;
		}

		// Task_UpdateUI
		bool Task_UpdateUI( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			NetBattleManager hBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			float fLimitTime = hBattleManager.GetConnectLimitTime();
			// The cast truncates toward zero, so for example 12.7 shows as 12 and 0.4 becomes 0
			// and is not shown.
			int nLimitTime = (int)fLimitTime;
			if( nLimitTime == 0 ) {	// ごちゃつくので時間が0の時は表示しない事
				return false;
			}
			SetRemainingTime( nLimitTime );
			// Always false, so the task stays queued for the whole loading sequence.
			return false;
		}

		// エラー
		bool Task_Error( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			string text = "通信エラー";
			// tParam is the message queued by Task_Connect; without one the default text is used.
			if( tParam != null ) {
				text = (string)tParam;
			}
			// After the popup is closed, a blind runs, the connection is closed, stage data is
			// cleared and the sequence changes to HomeSequence.
			PopupSequence.OpenErrorPopup( text, () => {
				StartBlind( () => {
					NetBattleManager hManager = BomGameEngine.GetInstance().GetNetBattleManager();
					if( hManager != null ) {
						hManager.DisConnect( true );
					}
					SequenceManager hSequenceManager = BomGameEngine.GetInstance().GetSequenceManager();
					ClearStageData();	//ステージ関係データを削除
					hSequenceManager.Change( new HomeSequence() );
				} );
			});
			NetBattleManager hBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Disconnects right away as well, so DisConnect(true) runs once here and again in the
			// popup callback.
			hBattleManager.DisConnect( true );
			return true;
		}

		// Task_WaitFrame
		bool Task_WaitFrame( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Defaults to one frame. With 5, executions 1 to 5 return false and the sixth returns
			// true.
			int nNum = 1;
			if( tParam != null ) {
				nNum = (int)tParam;
			}
			if( nExecNum <= nNum ) {
				return false;
			}
			return true;
		}
	}
}
