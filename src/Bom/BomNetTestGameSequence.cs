/*
 * Runs the network test battle. OnInitialize builds the in-game UI, sets up the bomb button, turns
 * off pop and tutorial events and starts the scene; no task is queued until the scene start
 * callback OnStartScene runs. Each frame OnUpdate executes the ERROR, UPDATE, CHAT_ICON and
 * BOMB_UI categories in that order. The UPDATE category carries the opening: players pop in, an
 * optional slot runs, the stage start popup plays and can be frozen until the connection reaches
 * GAME, then the game state is set up and Task_Main handles input for the rest of the battle.
 * Task_CheckError watches the connection and on error clears every task and blinds back to
 * HomeSequence.
 */
using System.Collections.Generic;

using UnityEngine;

using LORBERIA;

namespace Bom
{
	public class BomNetTestGameSequence : BomBattleSequenceBase 
	{
//---------------------------------------------------------------------------
// 定数
//---------------------------------------------------------------------------
		/// <summary>
		/// ローカルタスク
		/// </summary>
		private enum TASK_TYPE
		{
			ERROR		= 0,

			UPDATE		= 1,

			CHAT_ICON	= 2,

			BOMB_UI		= 3,

			//---------------
			MAX_NUM,
		}



//---------------------------------------------------------------------------
// メンバ変数
//---------------------------------------------------------------------------
		private BomUIController m_uiController;
		/// <summary>
		/// Canvas created from the UI.NGame prefab under the top game object and also stored as
		/// CommonWork.GameUI.
		/// </summary>
		private UICanvas m_gameUI;
		/// <summary>
		/// Bomb button of that canvas; Task_Main checks IsDown on it every frame.
		/// </summary>
		private UIComponent		m_buttonBom;

		/// <summary>
		/// Empty until OnStartScene queues tasks, so OnUpdate does nothing while the scene is
		/// starting.
		/// </summary>
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );


//---------------------------------------------------------------------------
// 初期化処理
//---------------------------------------------------------------------------
		public BomNetTestGameSequence() : base()
		{

		}

		public BomNetTestGameSequence( object tParam ) : base( tParam )
		{

		}

		protected override void OnButtonStamp( int index )
		{
			// Drops any pending chat icon task before queuing the new one, so several presses
			// before the task runs send only the last index; for example stamps 2 then 5 in one
			// frame send only 5.
			m_taskManager.RemoveCategory( (int)TASK_TYPE.CHAT_ICON );

			m_taskManager.Add( (int)TASK_TYPE.CHAT_ICON, Task_ChatIcon, index );
		}


		public override void OnInitialize( Sequence tPreSeq )
		{
			CommonWork work = BomGameEngine.GetCommonWork();

			BomGameEngine eng = BomGameEngine.GetInstance();
			GameObject parent = eng.GetTopGameObject();

			m_uiController = eng.GetUIController();

			m_gameUI = m_uiController.Instantiate( BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.NGame"), parent ) as UICanvas;

            m_buttonBom = m_gameUI.GetUIComponent( "Bom" );
            m_buttonBom.SetInputEmulation( "z" );

			// Stored in common work before InitializeBattleSequence runs.
			work.GameUI = m_gameUI;

			InitializeBattleSequence( m_gameUI, false );

			// リプレイ演出抑制
			SetEventEnable< PlayerPopEvent >( false );
			SetEventEnable< CharacterPopEvent >( false );
			// TutorialEvent stays off for the whole sequence; Task_StartGame turns back on only
			// the two pop events.
			SetEventEnable<TutorialEvent>( false );

			// OnStartScene is the callback passed to StartScene, and it is the only place where
			// tasks are queued.
			StartScene( 1.2f, OnStartScene );


		}

		public override void OnUpdate()
		{
			int num = (int)TASK_TYPE.MAX_NUM;
			for( int i = 0; i < num; ++i )
			{
				m_taskManager.Execute(i);
			}
		}

		public override void OnFixedUpdate()
		{
		}

		public override void OnParallelUpdate()
		{
		}

		public override void OnGUI()
		{
		}

		public override void OnParallelOnGUI()
		{
		}

		public override void OnTerminate()
		{
			// Disconnects before the battle base is torn down; a null manager skips only the
			// disconnect.
			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
			if ( manager != null )
			{
				manager.DisConnect();
			}
			TerminateBattleSequence();
		}

		public override void OnSleep( Sequence tChildSeq )
		{
			base.OnSleep( tChildSeq );
		}

		public override void OnReturn( Sequence tChildSeq )
		{
			base.OnReturn( tChildSeq );
		}

//---------------------------------------------------------------------------
// ソース

		private void OnStartScene()
		{
			
			// The ERROR category runs first each frame, ahead of the opening and main tasks.
			m_taskManager.Add( (int)TASK_TYPE.ERROR, Task_CheckError );

			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_PlayerIn );
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_PlayerInWait );
			// 3f is passed in as the task parameter.
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Wait, 3f , false );
			// m_canUseSlot comes from the base class; when it is false the slot tasks are never
			// queued.
			if ( m_canUseSlot )
			{
				m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartSlot );
				m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_WaitSlot );
			}
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartBattleBegin );
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartBattleWait );
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartBattleEnd, null, false );
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartGame, null, false );
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_SetBarrier, null, false );
			// Task_Main never returns true, so it holds the UPDATE category for the rest of the
			// battle.
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Main );

			// Returns false on every call, so it runs every frame alongside the UPDATE chain.
			m_taskManager.Add( (int)TASK_TYPE.BOMB_UI, Task_UpdateBombUi );


		}

		
		/// <summary>
		/// プレイヤーのIN
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_PlayerIn( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			List< Player > playerList = BomGameEngine.GetCommonWork().SubPlayer;

			const float GAME_START_CALL_TIME = 3f;

			// On the first call a GameStartTargetEvent object is attached under the map's unit
			// event parent, if there is one.
			if ( nExecNum == 1 )
			{
				GameObject eventParent = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();
				if ( eventParent != null )
				{
					GameObject obj = null;
					obj = new GameObject( "GameStartTargetEvent" );
					obj.transform.parent = eventParent.transform;
					obj.AddComponent<GameStartTargetEvent>();
				}
			}

			// Waits three seconds of task time before the players pop; the same value is also
			// passed to the pop animation.
			if ( fExecSec < GAME_START_CALL_TIME )
			{
				return false;
			}
			foreach( Player player in playerList )
			{
				player.StartPopAnimation( Character.POP_ANIM_TYPE.SMOKE, GAME_START_CALL_TIME );
			}


			return true;
		}

		private bool Task_PlayerInWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			List< Player > playerList = BomGameEngine.GetCommonWork().SubPlayer;
			// Finishes only when every sub player reports popped; an empty list finishes at once.
			foreach( Player player in playerList )
			{
				if ( player.IsPoped() == false )
				{
					return false;
				}
			}
			return true;
		}

		private bool Task_StartSlot( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			m_uiController.StartSlot( null, null );
			return true;
		}

		private bool Task_WaitSlot( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// While the slot is running the task waits, unless the connection is already GAME, in
			// which case the slot is cancelled and the task finishes; once the slot has stopped
			// the task also finishes.
			if ( m_uiController.IsSlot() )
			{
				NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
				if ( manager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.GAME )
				{
					// すぐキャンセル
					m_uiController.CancelSlot();
					return true;
				}

				return false;
			}

			return true;
		}

		private bool Task_StartBattleBegin( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.StageStart;

			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
			// When the connection is already GAME the popup is never started, so
			// Task_StartBattleWait finds no popup and finishes at once.
			if ( manager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.GAME )
			{
				// すぐに演出終了
				return true;
			}

			m_uiController.StartBattlePop( popType );
			return true;
		}

		private bool Task_StartBattleWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.StageStart;

			// A popup that is not playing, whether it has ended or never started, ends the wait.
			if ( m_uiController.IsStartBattlePop( popType ) == false )
			{
				return true;
			}

			// 回線が繋がっている場合は早送り
			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
			if ( manager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.GAME )
			{
				return true;
			}


			// Once the popup time reaches 0.87 its animation speed is set to 0, holding it while
			// the connection is not yet GAME; the task keeps returning false until GAME arrives,
			// and Task_StartBattleEnd then sets speed 1 so the popup can finish.
			const float PAUSE_POINT = 0.87f;
			if ( PAUSE_POINT <= m_uiController.GetBattlePopTime( popType ) )
			{
				m_uiController.SetBattlePopAnimationSpeed( popType, 0f );
			}
			return false;
		}

		private bool Task_StartBattleEnd( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.StageStart;
			m_uiController.SetBattlePopAnimationSpeed( popType, 1f );
			return true;
		}

		private bool Task_StartGame( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			PlayData playData = work.PlayData;

			Player player = work.Player;
			StageHeaderAssetData.StageHeaderData headerData = GetStageHeaderData();

			// スロットの反映
			if ( CanUseSlot() && player != null )
			{
				SlotResultData data = GetSlotData();

				foreach( var info in data.GetPowerupItems() )
				{
				}

				// Refreshes the battle player status UI, passing null, after the slot result has
				// been read.
				m_uiController.UpdateBattlePlayerStatus( null );
			}

			// These flags decide below which event objects get attached.
			playData.canUseGlass		= UseGlass();
			playData.canUseInvincible	= UseSuit();

			// With no unit event parent none of the invincible, glass or radar events are created,
			// but the rest of the start-up still runs.
			GameObject eventParent = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();
			if ( eventParent != null )
			{
				GameObject obj = null;
				if ( playData.canUseInvincible )
				{
					// 無敵状態有効
					obj = new GameObject( "BarrierThroughEvent" );
					obj.transform.parent = eventParent.transform;
					obj.AddComponent<BarrierThroughEvent>();
				}

				if ( playData.canUseGlass )
				{
					// ガラス状態有効
					obj = new GameObject( "ThroughGlassEvent" );
					obj.transform.parent = eventParent.transform;
					obj.AddComponent<ThroughGlassEvent>();
				}

				obj = new GameObject( "FireRadarEvent" );
				obj.transform.parent = eventParent.transform;
				FireRadarEvent radar = obj.AddComponent<FireRadarEvent>();
				// The radar color comes from the stage header data.
				radar.SetColor( headerData.raderColor );
			}

			// Turns back on the pop events that OnInitialize turned off; TutorialEvent stays off.
			SetEventEnable< PlayerPopEvent >( true );
			SetEventEnable< CharacterPopEvent >( true );

			// 隠れてる場合は再開する
			GameObject topObject = BomGameEngine.GetInstance().GetTopGameObject();
			// A new CharacterPauseUpdater is added, then looked up and finished right away.
			topObject.AddComponent<CharacterPauseUpdater>();

			CharacterPauseUpdater pauseUpdater = topObject.GetComponent<CharacterPauseUpdater>();
			if ( pauseUpdater != null )
			{
				pauseUpdater.Finish();
			}

			PlayBgm();

			// Set last, after the events, the pause release and the BGM.
			work.PlayData.isGameStart = true;
			return true;
		}
		
		private bool Task_Main( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			// The battle base is updated every frame, even when the local player is missing or
			// inactive.
			UpdateBattleSequence();

			Player player = work.Player;
			if ( player == null || player.gameObject.activeSelf == false )
			{
				return false;
			}

			BomController controller = work.BomController;
			if ( controller != null )
			{
				// Only one direction is sent per frame, checked in the order up, down, left,
				// right; holding up and left moves up.
				if ( controller.IsInputed( BomController.INPUT_STATE.UP ) == true )
				{
					player.Control( (int)Character.CONTROL_TYPE.MOVE, (int)Player.MOVE_DIR.UP );
				}
				else if ( controller.IsInputed( BomController.INPUT_STATE.DOWN ) == true )
				{
					player.Control( (int)Character.CONTROL_TYPE.MOVE, (int)Player.MOVE_DIR.DOWN );
				}
				else if ( controller.IsInputed( BomController.INPUT_STATE.LEFT ) == true )
				{
					player.Control( (int)Character.CONTROL_TYPE.MOVE, (int)Player.MOVE_DIR.LEFT );
				}
				else if ( controller.IsInputed( BomController.INPUT_STATE.RIGHT ) == true )
				{
					player.Control( (int)Character.CONTROL_TYPE.MOVE, (int)Player.MOVE_DIR.RIGHT );
				}

				// The bomb check is separate from the direction chain, so a move and a bomb can
				// both be issued in the same frame.
				if ( m_buttonBom.IsDown() == true )
				{
					player.Control( (int)Character.CONTROL_TYPE.BOMB, null );
				}
			}


			// Always false, so this task keeps running until it is removed.
			return false;
		}


		private bool Task_SetBarrier( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 開始時にバリアを付ける
			CommonWork work = BomGameEngine.GetCommonWork();
			IList< GameUnit > list = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );

			Item.Param itemParam = new Item.Param( BomType.ITEM_TYPE.BARRIER );
			// The barrier time left is the item's default duration minus the elapsed game time;
			// for example a duration of 5 at game time 2 gives a 3 second barrier, and at time 5
			// or later no barrier is given.
			float restTime = ( itemParam.time - (float)work.GameTimer.GetNowTime() );
			if ( 0f < restTime )
			{
				// Applies to every unit of type PLAYER, using the item's default power.
				foreach( Player player in list )
				{
					player.SetItem( BomType.ITEM_TYPE.BARRIER, new Item.Param( restTime, itemParam.pow ) );
				}
			}

			return true;
		}

		private bool Task_CheckError( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			string message = string.Empty;
			BomUIController.BattleNetworkState uiState = BomUIController.BattleNetworkState.Bad;

			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
			NetBattleManager.ConnectInfo info = manager.GetConnectInfo();
			// Only the ERROR state produces a message, and its text decides whether the error path
			// runs.
			if ( info.connectState == NetBattleManager.CONNECT_STATE.ERROR )
			{
				message = info.errorMessage;
				uiState = BomUIController.BattleNetworkState.Bad;
			}

			// An ERROR state with an empty errorMessage is treated as no error, and polling goes
			// on.
			if ( message.Equals( string.Empty ) == true )
			{
				return false;
			}

			// Clears every task, the main loop included, before the switch to home.
			m_taskManager.RemoveAll();

			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			uiController.SetBattleNetworkState( uiState );

			BomGameEngine.GetInstance().GetUIController().StartBlind(
				delegate()
				{
					SequenceManager sm = BomGameEngine.GetInstance().GetSequenceManager();
					sm.Change( new HomeSequence() );
				} , -1);
			
			return true;
		}

		/// <summary>
		/// チャットアイコン検知用( 一応チャタリング対策 )
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_ChatIcon( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Index 0 is sent when no parameter is given.
			int index = 0;
			if ( tParam != null )
			{
				index = (int)tParam;
			}

			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Sent only during a network battle; the task finishes in either case.
			if ( manager != null && manager.IsNetworkBattle() )
			{
				manager.SendChatIcon( index );
			}
			return true;
		}

		/// <summary>
		/// ボムUIの更新
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_UpdateBombUi( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			const bool active = true;

			CommonWork work = BomGameEngine.GetCommonWork();

			// With no common work or player, it returns false and checks again next frame.
			if ( work == null || work.Player == null )
			{
				return false;
			}

			MapCell cell = work.Map.GetCell( work.Player.GetCellPosition() );
			// A bomb counts only when the player's current cell exists and holds a Bomb unit.
			bool overBomb = ( cell != null && cell.GetUnit<Bomb>() != null );


			// 「ボムセットボタン有効」 || 「掴み中」 || 「地球の欠片を持ち、下にボムがある」の条件で表示
			bool viewButton = ( ( work.Player.IsBombSetNumEnable() ||  work.Player.IsGrasb() ||
				work.Player.GetStatusData().equipGlobe && overBomb == active ) );

			// && binds tighter than ||, so equipGlobe with a bomb underfoot forms one case: the
			// button shows when setting a bomb is allowed, when grasping, or when the globe is
			// equipped over a bomb; overBomb == active is the same as overBomb.
			m_uiController.SetBomButton( viewButton );		
			return false;
		}
	}
}
