/*
 * Runs the first tutorial stage as queues of tasks, one queue per TASK_TYPE value. Each task is a
 * callback that returns false to run again on the next frame, or true to let its queue move on.
 * OnEventStart queues only the initializer. OnEventUpdate runs that queue on its own until it is
 * empty; then, unless the event is paused, it runs the STEP, DEAD_CHECK, TIMEOVER_CHECK,
 * BOMB_DENGER and INPUT_CHECK queues once each per frame, in that order. When the player dies or
 * the timer runs out, the death and time-up watchers insert a recovery task at the front of STEP,
 * which holds the current step until the player is revived or the timer is reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;

namespace Bom {
	/// <summary>
	/// Task_Initialize captures the player, unit container and controller into fields, and the step
	/// tasks read those fields. The steps therefore depend on initialization having finished first.
	/// </summary>
	public class TutorialEvent1 : TutorialEvent {
		
		/// <summary>
		/// Each value is the index of one task queue. OnEventUpdate runs STEP through INPUT_CHECK
		/// in declaration order, so a new queue must go before MAX_NUM to be executed.
		/// </summary>
		enum TASK_TYPE {
			INITIALIZE = 0,
			STEP,
			DEAD_CHECK,
			TIMEOVER_CHECK,
			BOMB_DENGER,
			INPUT_CHECK,
			MAX_NUM,
		}
		//-------------------------------------------
		// メンバ変数.
		//-------------------------------------------
		private Player m_player = null;
		/// <summary>
		/// Stays null until Task_Initialize passes all of its readiness checks.
		/// </summary>
		private UnitContainer m_unitContainer = null;
		private BomController m_bomCtrl = null;
		/// <summary>
		/// Found as soon as the game UI exists, so it can be hidden before the other checks pass.
		/// Task_Step4 shows it again.
		/// </summary>
		private UIComponent m_bombButtonUI = null;

		/// <summary>
		/// All tutorial flow lives in this manager. Task_Dead and Task_TimeOver clear it with
		/// RemoveAll before leaving for game over.
		/// </summary>
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );

		//プレハブ
		//爆弾危険率
		GameObject m_dengerPopPrefab = null;

		public TutorialEvent1() {

		}

		//-------------------------------------------
		// コールバック関数.
		//-------------------------------------------
		// イベント開始.
		protected override void OnEventStart() {
			// Only the initializer is queued here. Task_Initialize fills the other queues once the
			// engine is ready.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
		}

		// イベント更新.
		protected override void OnEventUpdate() {
			base.OnEventUpdate();

			// Until Task_Initialize returns true, no other queue runs, even if it already holds
			// tasks.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) == false ){
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
				return;
			}

			// The pause check comes after initialization, so setup keeps polling while the game is
			// paused.
			if( IsPause() ){ return; }

			int maxTask = (int)TASK_TYPE.MAX_NUM;
			// STEP runs before the watchers in each frame. A task that a watcher inserts at the
			// front of STEP first runs on the next frame.
			for( int i = (int)TASK_TYPE.STEP; i < maxTask; i++ ){
				m_taskManager.Execute( i );
			}
		}

		//-------------------------------------------
		// タスク.
		//-------------------------------------------
		// 初期化
		bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Once initialization has been marked finished, a repeat call ends at once and adds no
			// second set of tasks.
			if( IsInitialized() ){ return true; }
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork == null ){ return false; }
			// The bomb button is hidden on the first frame the game UI exists, whatever the state
			// of the later checks.
			if( m_bombButtonUI == null && cWork.GameUI != null ) {
				m_bombButtonUI = cWork.GameUI.GetReference<UIComponent>( "Bom" );
				m_bombButtonUI.gameObject.SetActive( false );
			}
			// Each failed check returns false, so the task polls again next frame until the map,
			// active player, initialized controller, UI controller, scene block and game start are
			// all ready.
			if( cWork.Map == null){ return false;}
			if( cWork.Player == null || cWork.Player.gameObject.activeSelf == false ) { return false; }
			if( cWork.BomController == null ) { return false; }
			if( !cWork.BomController.IsInitialized() ) { return false; }
			if( BomGameEngine.GetInstance().GetUIController() == null ) { return false; }
			if( BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock() == null ){ return false; }
			if( cWork.PlayData.isGameStart == false ) { return false; }
			
			m_player = cWork.Player;
			m_unitContainer = cWork.UnitContainer;
			m_bomCtrl = cWork.BomController;

			// Input stays off until the STEP queue reaches Task_ChangeControllerEnable with true,
			// after the intro pop has finished.
			BomGameEngine.GetInstance().SetInputEnable( false );

			// These watchers run in parallel with the steps for the rest of the tutorial.
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, Task_DeadCheck );
			m_taskManager.Add( (int)TASK_TYPE.TIMEOVER_CHECK, Task_TimeOverCheck );
			m_taskManager.Add( (int)TASK_TYPE.INPUT_CHECK, Task_InputWarningMessage );

			// Steps run strictly one after another. The Task_DeleteMessageAndTarget entries clear
			// the pop messages, messages and target markers that the step before them left behind.
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_StartBattlePopWait );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step1 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_ChangeControllerEnable, true );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step2 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_DeleteMessageAndTarget );

			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step3 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_DeleteMessageAndTarget );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step4 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_DeleteMessageAndTarget );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step5 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_DeleteMessageAndTarget );

			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step6 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step7 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step8, null );
			// Keeps the Step8 messages on screen for one second after all enemies are dead before
			// they are cleared.
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Wait, 1.0f );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_DeleteMessageAndTarget );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step9 );
			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_GameClear, null );

			// The warning prefab is loaded here, and one pooled instance is reserved for
			// Task_BombDenger.
			ResourceManager resMgr = BomGameEngine.GetInstance().GetResourceManager();
			m_dengerPopPrefab = resMgr.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( "Tutorial_Warning" ) ) as GameObject;
			PrefabPool.ReserveAsync( m_dengerPopPrefab, 1 );

			// This is what makes the IsInitialized check at the top return true.
			InitializeFinished();
			return true;
		}

		//決められた時間待つ
		bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// tParam holds the wait in seconds. With null the wait is 0, so the task ends on its
			// first call; with 1.0f it returns false until fExecSec reaches 1.0.
			float tm = 0.0f;
			if( tParam != null){
				tm = (float)tParam;
			}
			if( fExecSec < tm ){ return false; }
			return true;
		}

		//決められた時間と幅が押されたら次へ
		bool Task_TouchWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			float tm = 0.0f;
			if( tParam != null){
				tm = (float)tParam;
			}
			if( fExecSec < tm ){ return false; }
			// Besides the minimum time, the controller area must also report a touch.
			if( !m_bomCtrl.IsAreaTouched() ){ return false; }
			return true;
		}

		//プレイヤー操作のON/OFF
		bool Task_ChangeControllerEnable( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// With a null tParam, input is switched on.
			bool enable = true;
			if( tParam != null){
				enable = (bool)tParam;
			}
			BomGameEngine.GetInstance().SetInputEnable( enable );
			return true;
		}

		//プレイヤーが生きているかチェック
		bool Task_DeadWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			// Holds the DEAD_CHECK queue until the player exists, is active and is no longer dead,
			// so that Task_DeadCheck does not see the old death again.
			if( cWork.Player == null || cWork.Player.gameObject.activeSelf == false ||
				cWork.Player.IsDead() == true ){ return false; }
			return true;
		}

		// ターゲットとメッセージの削除
		bool Task_DeleteMessageAndTarget( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Used as a separator between steps, so each step starts with no leftover message, pop
			// message or target.
			DeleteTarget();
			DeleteMessage();
			DeletePopMessageAll();
			return true;
		}

		//バトルポップ再生終了待ち
		bool Task_StartBattlePopWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			// Holds the STEP queue while the stage-start pop is still playing.
			if( uiCtrl.IsStartBattlePop( BomUIController.BattlePopType.StageStart ) ) { return false; }

			return true;
		}

		// Step1 開始.
		bool Task_Step1( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.TutorialMove;

			// First call only: joystick, fixed-joystick and fixed-button players get the movement
			// pop, and the controller and player stay paused while it plays. Other controller
			// types skip the pop.
			if( nExecNum == 1 ){
				CommonWork cWork = BomGameEngine.GetCommonWork();
				// 操作の仕方ポップ表示.
				if( cWork.Player.GetContorollerType() == BomController.INPUT_TYPE.JOYSTICK ||
					cWork.Player.GetContorollerType() == BomController.INPUT_TYPE.FIX_JOYSTICK ||
					cWork.Player.GetContorollerType() == BomController.INPUT_TYPE.FIX_BUTTON ){
					uiCtrl.StartBattlePop( popType );
					m_bomCtrl.SetPause( true );
					m_player.SetPause( true );
				}
				// The controller touch area is the whole screen, (0,0)-(1,1). Task_Step4 later
				// narrows it.
				m_bomCtrl.SetControllerAreaRect( new Rect( 0.0f, 0.0f, 1.0f, 1.0f ) );
				Player player = BomGameEngine.GetCommonWork().Player;
				if( player != null ) {
					if( player.gameObject.activeSelf == false ) {
						player.gameObject.SetActive( true );
					}
					player.SetGraphicsEnable( true );
				}
			}
			// Both pauses are lifted together once the movement pop is no longer playing.
			if( uiCtrl.IsStartBattlePop( popType ) == true ){ return false; }

			m_bomCtrl.SetPause( false );
			m_player.SetPause( false );
			return true;
		}

		// Step2-1 開始.
		bool Task_Step2( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			MapCell.Position walkPos = new MapCell.Position( 6, 1 );

			// The message key follows the controller type: MOVE_PAD and FIX_BUTTON each have their
			// own text, and the rest use the default key.
			string lang = "lang:tutorial.1_1";
			if( cWork.Player.GetContorollerType() == BomController.INPUT_TYPE.MOVE_PAD ){
				lang = "lang:tutorial.1_1_c";
			}else if( cWork.Player.GetContorollerType() == BomController.INPUT_TYPE.FIX_BUTTON ){
				lang = "lang:tutorial.1_1_b";
			}
		
			// The first call only shows the pad graphic and the message at the controller, then
			// yields for a frame.
			if( nExecNum == 1 ){
				m_bomCtrl.SetControllerPadGraphicEnable( true, new Vector3( 0.2f, 0.2f, 0.0f ) );
				SetPopMessage( lang, m_bomCtrl.transform.position );
				return false;
			}

			Vector2 touchPos = m_bomCtrl.GetInputWorldPosition();
			// The pop message follows the touch point, except when the input position is exactly
			// zero.
			if( touchPos != Vector2.zero ) {
				UpdatePopMessagePosition( lang, touchPos );
			}

			// メッセージ表示が終わるまで操作禁止
			if( IsMessageEnd() == false ){ return false; } 
			// Input is switched on each frame once the message has finished.
			BomGameEngine.GetInstance().SetInputEnable( true );

			// The step ends when the player stands on cell (6,1).
			if( m_player.GetCellPosition() != walkPos ){ return false; }

			DeletePopMessageAll();
			return true;
		} // Step2 終了.

		// Step2-2 開始.
		bool Task_Step3( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			MapCell.Position walkPos = new MapCell.Position( 12, 1 );

			if( nExecNum == 1 ){
				//フォーカスを消す
				DeleteFocus();
				// The message sits at the centre of target cell (12,1), the same cell that is
				// marked and that the step waits for.
				SetPopMessage( "lang:tutorial.1_2", cWork.Map.GetCellCenterWorldPos( walkPos ) );
				SetTarget( walkPos );

				return false;
			}
			if( m_player.GetCellPosition() != walkPos ){ return false; }

			return true;
		}// Step2-2 終了.

		// Step4 開始.
		bool Task_Step4( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.TutorialBomb;
			MapCell.Position walkPos = new MapCell.Position( 12, 1 );

			// The bomb pop is shown and the player is paused. The step then waits for the pop to
			// end.
			if( nExecNum == 1 ){
				uiCtrl.StartBattlePop( popType );
				cWork.Player.SetPause( true );
				SetTarget( walkPos );
				return false;
			}
			if( uiCtrl.IsStartBattlePop( popType ) == true ){ return false; }
			// On the first frame the player is on (12,1) with the bomb button hidden, the button
			// is shown, the player unpaused, and the controller area cut to the left 70% of the
			// screen so that touches there do not reach the stick. The step then waits a frame.
			if( m_player.GetCellPosition() == walkPos ){
				if( m_bombButtonUI != null ) {
					if( m_bombButtonUI.gameObject.activeSelf == false ) {
						m_bombButtonUI.gameObject.SetActive( true );
						cWork.Player.SetPause( false );
						m_bomCtrl.SetControllerAreaRect( new Rect( 0.0f, 0.0f, 0.7f, 1.0f ) );
						uiCtrl.SetPauseButtonVisibility( true );

						return false;
					}
				}
			}
			// The local data works as a once-only flag: the focus ring is placed on the bomb
			// button a single time, once the button is active.
			object data = m_taskManager.GetLocalData( tThis );
			if( data == null ){
				if( m_bombButtonUI != null ) {
					if( m_bombButtonUI.gameObject.activeSelf == true ) {
						Rect pos = m_bombButtonUI.GetWorldRect( BomGameEngine.GetInstance().GetGameCamera() );

						SetFocus( pos );
						m_taskManager.SetLocalData( tThis, true );
					}
				}
			}
			Bomb bomb = null;
			// The step ends only when some bomb lies on cell (12,1).
			IList<GameUnit> bombList = m_unitContainer.GetTypeList( BomType.UNIT_TYPE.BOMB );
			foreach( Bomb bm in bombList ){
				if( walkPos != bm.GetCellPosition() ){ continue; }
				bomb = bm;
				break;
			}
			if( bomb == null ){ return false; }

			return true;
		} // Step4 終了.

		//5.壊せる壁に注目させる
		bool Task_Step5( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			IList<GameUnit> blockList = m_unitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );

			string lang = "lang:tutorial.1_3";
			// First call: a message at the player, an arrow on the player, and removal of the
			// bomb-button focus.
			if( nExecNum == 1 ){
				SetPopMessage( lang, cWork.Player.GetCorePosition() );
				SetAllow( m_player.gameObject );
				DeleteFocus();
				return false;
			}

			// Each frame the message follows the player, offset by PLAYER_POP_MSG_VECTOR.
			UpdatePopMessagePosition( lang, cWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR );
			//3つ右にブロックが移動したらメッセージを消す
			if( new MapCell.Position( 9, 1 ) == m_player.GetCellPosition() && m_taskManager.GetLocalData( tThis ) == null ) {
				// The arrow is removed once when the player reaches (9,1), and the local flag
				// stops the removal from repeating.
				DeleteAllow();
				m_taskManager.SetLocalData( tThis, true );
			}

			// The step waits while exactly three soft blocks remain. For example, when one is
			// destroyed and the count drops to 2, the arrow is cleared and the step ends.
			if( blockList.Count == 3 ){ return false; }
			DeleteAllow();
			return true;
		}// Step5 終了

		//6. 全部壊したら終わり
		bool Task_Step6( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			IList<GameUnit> blockList = m_unitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );

			string lang = "lang:tutorial.1_4";
			if( nExecNum == 1 ){
				// First call: all remaining soft blocks are marked as targets, the message is
				// placed at the first one if any exist, and the block count at this moment is
				// stored.
				List<GameObject> markObj = new List<GameObject>( 5 );
				foreach( Block blk in blockList ){
					markObj.Add( blk.gameObject );
				}
				if( 0 < blockList.Count ) {
					SetPopMessage( lang, blockList[0].GetCorePosition() );
				}
				SetTarget( markObj.ToArray() );
				m_taskManager.SetLocalData( tThis, markObj.Count );
				return false;
			}
			int cnt = (int)m_taskManager.GetLocalData( tThis );
			// The step ends as soon as the soft-block count differs from the stored count. For
			// example, if it started with 2, it ends when the count becomes 1.
			if( cnt == blockList.Count ){ return false; }
			DeletePopMessageAll();
			return true;
		}

		//7左下の入り口を通って中央へのルートを教える
		bool Task_Step7( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			MapCell.Position walkPos = new MapCell.Position( 12, 4 );

			// The step only waits for the player to reach cell (12,4).
			if( m_player.GetCellPosition() != walkPos ){ return false; }

			return true;
		}

		//8.ゴールを見つけた敵と戦う
		bool Task_Step8( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			IList<GameUnit> enemyList = m_unitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );

			string lang = "lang:tutorial.1_5";
			Vector3 enemyPos = Vector3.zero;
			if ( 0 < enemyList.Count ) {
				// The message is anchored slightly up and right of the first enemy. With no
				// enemies the anchor stays zero, and the first call shows no message.
				enemyPos = enemyList[0].GetCorePosition() + new Vector3(0.1f, 0.1f, 0.0f);
			}
			if( nExecNum == 1 ){
				DeleteMessage();
				List<GameObject> markObj = new List<GameObject>(5);
				foreach ( Enemy enm in enemyList )
				{
					markObj.Add(enm.gameObject);
				}
				
				// Every enemy is marked as a target on the first call.
				if( enemyPos != Vector3.zero ) {
					SetPopMessage( lang, enemyPos );
				}
				SetTarget( markObj.ToArray() );
				return false;
			}
			UpdatePopMessagePosition( lang, enemyPos );

			// With enemies present, the step keeps running while any one of them is not dead. Only
			// when all are dead does it clear the pop messages and end.
			if( 0 < enemyList.Count ){
				bool life = true;
				foreach( Enemy enm in enemyList ){
					if( enm.IsDead() ){ continue; }
					life = false;
					break;
				}
				if( !life ){ return false; }
			}else{
				// With no enemies left in the list, the step ends at once and leaves the pop
				// messages for the next delete task.
				return true;
			}
			DeletePopMessageAll();
			return true;
		}

		bool Task_Step9(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if (cWork.Player == null) { return false; }
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.StageClear;

			if (nExecNum == 1) {
				// First call: the clear sequence is started, the timer stopped, the game put in
				// end-pause, and the play data marked as ended, so the time-up watcher has no
				// running timer to trip on.
				StartGameClear("lang:tutorial.1_clear");

				cWork.GameTimer.StopTimer();
				SetGameEndPause(true);
				cWork.PlayData.isGameEnd = true;
				return false;
			}
			// The step waits for the clear pop and the message to finish. After that,
			// DeleteMessage is called every frame, and the step stays while IsMessageDeleteEnd
			// reports true.
			if (uiCtrl.IsStartBattlePop(popType) == true || !IsMessageEnd()) { return false; }

			DeleteMessage();
			if (IsMessageDeleteEnd()) {
				return false;
			}
			return true;
		}

		//ゲームクリア
		bool Task_GameClear( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			GotoGameClear();
			return true;
		}

		//プレイヤーが死んだよチェック処理
		bool Task_DeadCheck(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			// Queue index 1 is the STEP value. No new recovery is started while the player is
			// alive or while Task_Dead is in that queue.
			if (m_player.IsDead() == false || m_taskManager.IsTaskType(1, Task_Dead) == true ) { return false; }

			// The recovery is placed at the front of STEP so the current step is held until it
			// finishes. Returning true removes this watcher; Task_DeadContinue adds it back later.
			m_taskManager.Insert( (int)TASK_TYPE.STEP, 0, Task_DeadContinue );

			return true;
		}

		//プレイヤーが死んだ後に呼ばれる処理
		bool Task_DeadContinue(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			//プレイヤーが死んだらチュートリアルメッセージを消す
			if ( nExecNum == 1) {
				//最後にだされていたメッセージを覚えて消す
				m_taskManager.SetLocalData( tThis, GetMessageTag() );
				// First call: the current message tag is saved, and a death message chosen by what
				// killed the player is shown, for enemy, explosion or any other cause.
				DeleteMessage();
				if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY ) {
					SetMessage("lang:tutorial.dead_enemy", BomUIController.MessageType.Long, true);
				} else if (m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION) {
					SetMessage("lang:tutorial.dead_explosion", BomUIController.MessageType.Long, true);
				} else {
					SetMessage("lang:tutorial.dead", BomUIController.MessageType.Long, true);
				}
				return false;
			}
			// メッセージ表示が終わるまで操作禁止
			if( IsMessageEnd() == false ){ return false; }
			// Revival happens only after the death message has ended and its deletion has run, the
			// same wait pattern used by the other end tasks.
			DeleteMessage();
			if ( IsMessageDeleteEnd()) {
				return false;
			}

			// The player is revived with a barrier item and the current BGM is restarted.
			m_player.Control( Player.CONTROL_TYPE.REBORN );
			m_player.SetItem( BomType.ITEM_TYPE.BARRIER, new Item.Param( 3.0f, 1 ), false, new Item.NetInfo() );
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();

			string repeatMessage = (string)m_taskManager.GetLocalData( tThis );
			// The message that was showing before the death is shown again, unless the saved tag
			// is empty.
			if ( string.Empty.Equals(repeatMessage) == false) {
				DeleteMessage();
				SetMessage( repeatMessage, false );
			}

			//フェードアウト待つ
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, Task_DeadWait );
			//リスポン完了してから死亡監視開始
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, Task_DeadCheck );
			// Task_DeadWait and then Task_DeadCheck have been appended to DEAD_CHECK, so death
			// watching resumes only after the respawned player is alive.
			return true;
		}

		//タイムアウトチェック
		bool Task_TimeOverCheck(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			// As with the death watcher, nothing is done while Task_TimeOver sits in queue index
			// 1, or after the player has won.
			if (m_taskManager.IsTaskType(1, Task_TimeOver) == true ) {
				return false;
			}

			if ( true == cWork.Player.IsWin() ) {
				return false;
			}

			string hurryMessage = "lang:tutorial.hurry";
			// Once the remaining time falls under 30 seconds, the hurry pop appears above the
			// timer UI. This happens once, because the local data is non-null afterwards.
			if( cWork.GameTimer.GetRemainingTime() < 30.0f && m_taskManager.GetLocalData(tThis) == null ){
				UIComponent time = BomGameEngine.GetCommonWork().GameUI.GetReference<UIComponent>("Time");
				if( time != null ){
					Vector3 pos = time.GetRectTransform().position;
					SetPopMessage( hurryMessage, new Vector3( pos.x, pos.y + 0.4f, pos.z ) );
				}
				// The current message tag is kept so it can be shown again after the time-over
				// message, and the main message is then cleared.
				m_taskManager.SetLocalData( tThis, GetMessageTag() );
				DeleteMessage();
			}

			// The watcher keeps running until the game timer reports its limit.
			if( cWork.GameTimer.IsTimeLimit() == false){ return false; }
		

			string repeatMessage = (string)m_taskManager.GetLocalData( tThis );
			// The saved message tag is passed as the recovery task's parameter. It can be null if
			// the hurry branch never ran.
			m_taskManager.Insert( (int)TASK_TYPE.STEP, 0, Task_TimeOverContinue, repeatMessage );
			DeletePopMessage( hurryMessage );

			return true;
		}

		bool Task_TimeOverContinue(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }

			// If the player wins meanwhile, the task stays here and does nothing.
			if ( true == cWork.Player.IsWin() ) {
				return false;
			}

			// First call: the player is paused, the character portrait is turned off, and the
			// time-over message is shown.
			if (nExecNum == 1) {
				cWork.Player.SetPause( true );
				SetMessageChara( false );
				DeleteMessage();
				SetMessage( "lang:tutorial.timeover", BomUIController.MessageType.Long, true );
				return false;
			}

			// メッセージ表示が終わるまで操作禁止
			if( IsMessageEnd() == false ){ return false; }

			DeleteMessage();
			if ( IsMessageDeleteEnd()) {
				return false;
			}
			// After the time-over message, the message saved by the watcher comes back, unless it
			// is null or empty.
			if (tParam != null) {
				string repeatMessage = (string)tParam;
				if (string.Empty.Equals(repeatMessage) == false) {
					DeleteMessage();
					SetMessage(repeatMessage, false);
				}
			}
			cWork.Player.SetPause( false );
			// The timer is reset and the watcher re-added, so a second time-out triggers the same
			// recovery.
			cWork.GameTimer.ResetTimer();
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();

			m_taskManager.Add(
				(int)TASK_TYPE.TIMEOVER_CHECK, Task_TimeOverCheck
				);
			return true;
		}

		//プレイヤー死亡処理
		bool Task_Dead(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.GameOver;
			// First call: the game-over pop is started. When its callback runs, it swaps in the
			// death message, stops the BGM category and plays the pop sound.
			if (nExecNum == 1) {
				SetMessageChara( false );
				// 死亡演出.
				uiCtrl.StartBattlePop( popType, delegate() {
					//最後にだされていたメッセージを覚えて消す
					m_taskManager.SetLocalData( tThis, GetMessageTag() );
					DeleteMessage();
					if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY ) {
						SetMessage("lang:tutorial.dead_enemy", BomUIController.MessageType.Long, true);
					} else if (m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION) {
						SetMessage("lang:tutorial.dead_explosion", BomUIController.MessageType.Long, true);
					} else {
						SetMessage("lang:tutorial.dead", BomUIController.MessageType.Long, true);
					}
					BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM, -1 );
					BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( popType );
				} );
				return false;
			}
			// メッセージ表示が終わるまで操作禁止
			if( uiCtrl.IsStartBattlePop( popType ) == true || IsMessageEnd() == false ){ return false; }
			// After the pop and message end, DeleteMessage runs each frame, and the task stays
			// while IsMessageDeleteEnd reports true.
			DeleteMessage();
			if ( IsMessageDeleteEnd()) {
				return false;
			}
			// Every queue is cleared before leaving for game over, so no step or watcher runs
			// after this.
			m_taskManager.RemoveAll();

			GotoGameOver();
			return true;
		}

		//タイムアウト処理
		bool Task_TimeOver(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork.Player == null ){ return false; }
			if ( true == cWork.Player.IsWin() ) {
				return false;
			}
			BomUIController uiCtrl = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType popType = BomUIController.BattlePopType.TimeUp;
			// Unlike Task_Dead, this task stops the BGM and plays the pop sound at once rather
			// than in the pop callback. The callback shows the time-over message and puts the
			// player in the time-up state.
			if (nExecNum == 1) {
				SetMessageChara( false );
				// 時間切れ演出
				uiCtrl.StartBattlePop( popType, delegate() {
					DeleteMessage();
					SetMessage("lang:tutorial.timeover", BomUIController.MessageType.Long,true);
					m_player.Control( Player.CONTROL_TYPE.TIME_UP );
				} );
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM, -1 );
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( popType );
				return false;
			}

			// メッセージ表示が終わるまで操作禁止
			if( uiCtrl.IsStartBattlePop( popType ) == true || IsMessageEnd() == false ){ return false; }
			DeleteMessage();
			if ( IsMessageDeleteEnd()) {
				return false;
			}
			// Every queue is cleared before game over, as in Task_Dead.
			m_taskManager.RemoveAll();

			GotoGameOver();
			return true;
		}

		bool Task_BombDenger( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Each bomb that has no BombDengerEffect child gets one instance of the warning prefab
			// at its own cell, so no bomb gets a second one.
			IList<GameUnit> bombList = m_unitContainer.GetTypeList( BomType.UNIT_TYPE.BOMB );
			foreach( Bomb bomb in bombList ){
				if ( bomb.GetComponentInChildren<BombDengerEffect>() != null ) { continue; }

				bomb.InstantiateChildCell( m_dengerPopPrefab, bomb.GetCellPosition() );
			}
			// Always false, so the task stays at the head of its queue and checks new bombs every
			// frame.
			return false;
		}
	}
}
