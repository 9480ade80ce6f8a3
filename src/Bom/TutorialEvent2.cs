/*
 * Runs the second tutorial stage as several task queues in a LORBERIA.TaskManager. An
 * initialization queue must finish first; after that, each event update ticks a main step queue
 * plus separate queues for death, time-over and item lessons. The main queue shows the player,
 * turns input back on, waits until every enemy is dead and then plays the stage-clear sequence.
 * The item queues point at speed, fire and bomb power-ups in turn, each waiting for the player's
 * matching status level to rise above the value captured at initialization. The death and
 * time-over watchers insert a recovery task at the front of the step queue, save the tutorial
 * message that was showing, and restore it afterwards.
 */
using UnityEngine;

namespace Bom {

	/// <summary>
	/// チュートリアルイベント
	/// </summary>
	public class TutorialEvent2 : TutorialEvent {

		// タスクの種類
		private enum TASK_TYPE {
			/// <summary>
			/// Each value is a queue index in m_taskManager; OnEventUpdate runs INITIALIZE alone
			/// until it empties, then every index from STEP up to but excluding MAX_NUM.
			/// </summary>
			INITIALIZE			= 0,	// 初期化
			STEP				= 1,	// 進行タスク
			DEAD_CHECK			= 2,	// 死亡チェック
			TIMEOVER_CHECK		= 3,	// タイムオーバー
			ITEM_STEP_SPEED		= 4,	// アイテム教える（スピード）
			ITEM_STEP_FIRE		= 5,	// アイテム教える（火力）
			ITEM_STEP_BOMB		= 6,	// アイテム教える（爆弾）
			/// <summary>
			/// Only a loop bound, never used as a queue.
			/// </summary>
			MAX_NUM				= 7,
		}

		/// <summary>
		/// Cached from the common work by Task_Initialize; the lesson and watcher tasks read these,
		/// so they are queued only after they are set.
		/// </summary>
		private Player			m_player;
		private UnitContainer	m_unitContainer;
		/// <summary>
		/// Status levels read once at initialization; an item lesson counts as done only when the
		/// current level is strictly greater than its baseline.
		/// </summary>
		private int				m_startFireStatus;
		private int				m_startSpeedStatus;
		private int				m_startBombStatus;

		/// <summary>
		/// Tasks in one queue are added in the order they should run; a task returning false is
		/// executed again on a later update, and one returning true lets the next task in its queue
		/// start, which the chained lessons below rely on.
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new	LORBERIA.TaskManager(
																10,
																50,
																1000
														);		// タスク管理

		/// <summary>
		/// イベント開始時
		/// </summary>
		protected override void OnEventStart() {

			// Only the initialization task is queued here; every other task is added by
			// Task_Initialize once the game is ready.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task( Task_Initialize ), null );

		}

		/// <summary>
		/// イベント更新時
		/// </summary>
		protected override void OnEventUpdate() {

			base.OnEventUpdate();

			// While the initialization queue still holds a task, it is the only one executed and
			// the update ends, so no other queue runs in the same update as setup.
			if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) {

				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );

				return;
			}

			// A pause freezes every queue after initialization, including the death and time-over
			// watchers.
			if ( IsPause() ) {
				return;
			}


			// Queues run in enum order each update: STEP, DEAD_CHECK, TIMEOVER_CHECK, then the
			// three item queues, so a task a watcher inserts into STEP is first executed on a
			// following update.
			for ( int i = (int)TASK_TYPE.STEP; i < (int)TASK_TYPE.MAX_NUM; i++ ) {
				m_taskManager.Execute( i, true );
			}
		}

		//------------------------------------------------
		// 各タスク

		/// <summary>
		/// 初期化
		/// </summary>
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			// If setup already happened, the task finishes without queuing anything again.
			if ( IsInitialized() ) {
				return true;
			}

			var comWork	= BomGameEngine.GetCommonWork();

			// Returns false to retry on the next update until the common work, map, an active
			// player object and the bomb controller all exist.
			if ( comWork == null || comWork.Map == null || comWork.Player == null || !comWork.Player.gameObject.activeSelf || !comWork.BomController ) {
				return false;
			}
			if ( BomGameEngine.GetInstance().GetUIController() == null || !BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock() ) {
				return false;
			}

			// Even with everything loaded, setup waits for the game-start flag.
			if ( !comWork.PlayData.isGameStart ) {
				return false;
			}


			m_player		= comWork.Player;
			m_unitContainer	= comWork.UnitContainer;

			// Input stays off until Task_ChangeControllerEnable, queued with true, runs after
			// Task_Step0.
			BomGameEngine.GetInstance().SetInputEnable( false );

			// The STEP order is the tutorial script: show player, enable input, wait for all
			// enemies dead, clear message and target, clear sequence, game clear. The fire lesson
			// waits until no speed-up item remains, and the bomb lesson until no fire-up item
			// remains.
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task( Task_DeadCheck ), null );
			m_taskManager.Add( (int)TASK_TYPE.TIMEOVER_CHECK, new LORBERIA.TaskManager.Task( Task_TimeOverCheck ), null );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_Step0 ), null );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_ChangeControllerEnable ), true );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_Step1 ), null );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_DeleteMessageAndTarget ), null );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_Step2 ), null );
			m_taskManager.Add( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task( Task_GameClear ), null );
			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_SPEED, new LORBERIA.TaskManager.Task( Task_ItemStepSpeed ), null );
			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_FIRE, new LORBERIA.TaskManager.Task( Task_WaitSpeedItemZero ), null );
			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_FIRE, new LORBERIA.TaskManager.Task( Task_ItemStepFire ), null );
			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_BOMB, new LORBERIA.TaskManager.Task( Task_WaitFireItemZero ), null );
			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_BOMB, new LORBERIA.TaskManager.Task( Task_ItemStepBomb ), null );

			// Levels are read after queuing, but before any queued task runs, because the other
			// queues only execute on later updates.
			Player.StatusData	pd	= m_player.GetStatusData();
			m_startBombStatus	= pd.bombLevel;
			m_startSpeedStatus	= pd.speedLevel;
			m_startFireStatus	= pd.powerLevel;

			InitializeFinished();

			return true;
		}

		/// <summary>
		/// 待ち
		/// </summary>
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			// tParam must be a boxed float of seconds; null means zero, so the task ends on its
			// first call. With 2f it returns false until fExecSec reaches 2.
			float	wait	= 0f;
			if ( tParam != null ) {
				wait	= (float)tParam;
			}

			if ( fExecSec < wait ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 復活するまで待ち
		/// </summary>
		private bool Task_DeadWait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();
			// Holds the DEAD_CHECK queue until the player no longer reports dead, so the
			// Task_DeadCheck queued after it does not fire again for the same death.
			if ( comWork.Player == null ) {
				return false;
			}
			if ( m_player.IsDead() ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// メッセージとターゲット削除
		/// </summary>
		private bool Task_DeleteMessageAndTarget( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			DeleteTarget();
			DeleteMessage();
			return true;
		}

		/// <summary>
		/// コントローラー有効切り替え
		/// </summary>
		private bool Task_ChangeControllerEnable( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			// With a null tParam, input is enabled; Task_Initialize passes true.
			bool	enable	= true;
			if ( tParam != null ) {
				enable	= (bool)tParam;
			}

			BomGameEngine.GetInstance().SetInputEnable( enable );

			return true;
		}

		/// <summary>
		/// ステップ 0
		/// </summary>
		private bool Task_Step0( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var player = BomGameEngine.GetCommonWork().Player;

			if ( player != null ) {

				// Reactivates the player object if needed and shows its graphics; with no player,
				// the step still finishes.
				if ( !player.gameObject.activeSelf ) {
					player.gameObject.SetActive( true );
				}

				player.SetGraphicsEnable( true );
			}

			return true;
		}

		/// <summary>
		/// ステップ 1
		/// </summary>
		private bool Task_Step1( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			// With no enemies, the step ends at once; otherwise it waits while any listed enemy is
			// not dead. With three enemies and one alive, it returns false.
			var enemyList	= m_unitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
			if ( 0 < enemyList.Count ) {

				bool	check	= true;

				foreach ( Enemy enemy in enemyList ) {

					if ( enemy.IsDead() ) {
						continue;
					}

					check	= false;

					break;
				}

				if ( !check ) {
					return false;
				}
			}
			else {
				return true;
			}


			return true;
		}

		/// <summary>
		/// ステップ 2
		/// </summary>
		private bool Task_Step2( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork		= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			var uiContro	= BomGameEngine.GetInstance().GetUIController();
			var winType		= BomUIController.BattlePopType.StageClear;

			// The first call starts the clear presentation, stops the timer, applies the end pause
			// and sets isGameEnd, then returns. Later calls wait for the StageClear pop and the
			// message to finish.
			if ( nExecNum == 1 ) {

				StartGameClear( "lang:tutorial.2_clear" );

				comWork.GameTimer.StopTimer();
				SetGameEndPause( true );


				comWork.PlayData.isGameEnd	= true;

				return false;
			}

			if ( uiContro.IsStartBattlePop( winType ) || !IsMessageEnd() ) {
				return false;
			}

			DeleteMessage();

			if ( IsMessageDeleteEnd() ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// アイテムを教える（スピード）
		/// </summary>
		private bool Task_ItemStepSpeed( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			string	msg	= "lang:tutorial.2_s";


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				// Finds the speed-up item nearest the player by cell length. The first item seeds
				// the target, and a later item replaces it only when strictly closer, so ties keep
				// the earlier one. Only that item gets the pop; with zero items no pop appears,
				// but the task still waits on the speed level.
				var list	= m_unitContainer.GetTypeListFilter<SpeedUpItem>( BomType.UNIT_TYPE.ITEM );
				GameUnit	target	= null;

				foreach ( GameUnit item in list ) {

					if ( target == null ) {
						target	= item;

						continue;
					}

					var cellA	= comWork.Player.GetCellLength( target.GetCellPosition() );
					var cellB	= comWork.Player.GetCellLength( item.GetCellPosition() );

					if ( cellB < cellA ) {
						target	= item;
					}
				}

				if ( target != null ) {
					SetPopMessage( msg, target.GetCorePosition() );
				}

				// The starting item count is kept in this task's local data so later calls can
				// notice items disappearing.
				m_taskManager.SetLocalData( tThis, list.Count );
			}


			//--------------------------
			//	中継処理

			Player.StatusData	pd	= m_player.GetStatusData();

			// Waits while the speed level is at or below the baseline. If the item count differs
			// from the stored one (for example, 2 stored and 1 now), the pop is removed, but the
			// task keeps waiting for the level to rise.
			if ( pd.speedLevel <= m_startSpeedStatus ) {

				var list				= m_unitContainer.GetTypeListFilter<SpeedUpItem>( BomType.UNIT_TYPE.ITEM );
				var defaultItemCount	= (int)m_taskManager.GetLocalData( tThis );
				if ( list.Count != defaultItemCount ) {
					DeletePopMessage( msg );
				}

				return false;
			}

			// Once the level rises, the pop goes away and the follow-up is appended to this queue;
			// it runs after this task returns true.
			DeletePopMessage( msg );


			//--------------------------
			//	次のタスクへ

			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_SPEED, new LORBERIA.TaskManager.Task( Task_ItemStepSpeedGet ), null );

			return true;
		}

		/// <summary>
		/// アイテムを教える（スピードゲット）
		/// </summary>
		private bool Task_ItemStepSpeedGet( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			int			msgTag		= comWork.Player.GetHashCode();
			// The player's hash code tags the pop, so the first call's DeletePopMessage(msgTag)
			// clears any earlier pop tied to the player, such as another lesson's follow-up,
			// before showing this one.
			string		msg			= "lang:tutorial.2_sg";
			Vector3		popPos		= comWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR;


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				DeletePopMessage( msgTag );

				SetPopMessage( msg, popPos, msgTag );
			}

			// Repositioned every update at the player's core position plus PLAYER_POP_MSG_VECTOR,
			// so the message follows the player.
			UpdatePopMessagePosition( msg, popPos, msgTag );


			//--------------------------
			//	抜け出し

			if ( fExecSec < 5.0f ) {
				// The follow-up lasts 5 seconds of execution time, then removes its pop and
				// finishes.
				return false;
			}

			DeletePopMessage( msgTag );

			return true;
		}

		/// <summary>
		/// アイテムを教える（火力）
		/// </summary>
		private bool Task_ItemStepFire( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			string	msg	= "lang:tutorial.2_f";


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				// Unlike the speed lesson, every fire-up item gets its own pop.
				var list	= m_unitContainer.GetTypeListFilter<FireUpItem>( BomType.UNIT_TYPE.ITEM );

				foreach ( GameUnit item in list ) {
					SetPopMessage( msg, item.GetCorePosition() );
				}

				m_taskManager.SetLocalData( tThis, list.Count );
			}


			//--------------------------
			//	中継処理

			Player.StatusData	pd	= m_player.GetStatusData();

			// Same waiting rule as the speed lesson, using the power level against its baseline.
			if ( pd.powerLevel <= m_startFireStatus ) {

				var list				= m_unitContainer.GetTypeListFilter<FireUpItem>( BomType.UNIT_TYPE.ITEM );
				var defaultItemCount	= (int)m_taskManager.GetLocalData( tThis );
				if ( list.Count != defaultItemCount ) {
					DeletePopMessage( msg );
				}

				return false;
			}

			DeletePopMessage( msg );

			//--------------------------
			//	次のタスクへ

			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_FIRE, new LORBERIA.TaskManager.Task( Task_ItemStepFireGet ), null );

			// Returning true lets the appended Task_ItemStepFireGet run next in the fire queue.
			return true;
		}

		/// <summary>
		/// アイテムを教える（火力ゲット）
		/// </summary>
		private bool Task_ItemStepFireGet( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			int			msgTag		= comWork.Player.GetHashCode();
			string		msg			= "lang:tutorial.2_fg";
			Vector3		popPos		= comWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR;


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				DeletePopMessage( msgTag );

				SetPopMessage( msg, popPos, msgTag );
			}

			UpdatePopMessagePosition( msg, popPos, msgTag );


			//--------------------------
			//	抜け出し

			if ( fExecSec < 5.0f ) {
				return false;
			}

			DeletePopMessage( msgTag );

			return true;
		}

		/// <summary>
		/// アイテムを教える（爆弾）
		/// </summary>
		private bool Task_ItemStepBomb( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			string	msg	= "lang:tutorial.2_b";


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				// Every bomb-up item gets a pop, and the count is kept for the same disappearance
				// check.
				var list	= m_unitContainer.GetTypeListFilter<BombUpItem>( BomType.UNIT_TYPE.ITEM );

				foreach ( GameUnit item in list ) {
					SetPopMessage( msg, item.GetCorePosition() );
				}

				m_taskManager.SetLocalData( tThis, list.Count );
			}


			//--------------------------
			//	中継処理

			Player.StatusData	pd	= m_player.GetStatusData();

			// Waits until the bomb level exceeds its baseline, removing the pops if the item count
			// changes meanwhile.
			if ( pd.bombLevel <= m_startBombStatus ) {

				var list				= m_unitContainer.GetTypeListFilter<BombUpItem>( BomType.UNIT_TYPE.ITEM );
				var defaultItemCount	= (int)m_taskManager.GetLocalData( tThis );
				if ( list.Count != defaultItemCount ) {
					DeletePopMessage( msg );
				}

				return false;
			}

			DeletePopMessage( msg );


			//--------------------------
			//	次のタスクへ

			m_taskManager.Add( (int)TASK_TYPE.ITEM_STEP_BOMB, new LORBERIA.TaskManager.Task( Task_ItemStepBombGet ), null );

			// Returning true hands the bomb queue to the appended Task_ItemStepBombGet.
			return true;
		}

		/// <summary>
		/// アイテムを教える（爆弾ゲット）
		/// </summary>
		private bool Task_ItemStepBombGet( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			//--------------------------
			//	共通

			int			msgTag		= comWork.Player.GetHashCode();
			// Same player-tagged, five-second follow-up as the speed and fire versions.
			string		msg			= "lang:tutorial.2_bg";
			Vector3		popPos		= comWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR;


			//--------------------------
			//	1回目の処理

			if ( nExecNum == 1 ) {

				DeletePopMessage( msgTag );

				SetPopMessage( msg, popPos, msgTag );
			}

			UpdatePopMessagePosition( msg, popPos, msgTag );


			//--------------------------
			//	抜け出し

			if ( fExecSec < 5.0f ) {
				return false;
			}

			DeletePopMessage( msgTag );

			return true;
		}

		/// <summary>
		/// ゲームクリア
		/// </summary>
		private bool Task_GameClear( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			// Last task in STEP, reached only after Task_Step2 finishes.
			GotoGameClear();

			return true;
		}


		/// <summary>
		/// 速度アイテムの数が0になるまで待ち
		/// </summary>
		private bool Task_WaitSpeedItemZero( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			// Done only once no SpeedUpItem remains in the container, however the items left;
			// until then the fire lesson behind it cannot start.
			var list	= m_unitContainer.GetTypeListFilter<SpeedUpItem>( BomType.UNIT_TYPE.ITEM );
			if ( list.Count != 0 ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 火力アイテムの数が0になるまで待ち
		/// </summary>
		private bool Task_WaitFireItemZero( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			// Same gate for the bomb lesson, counting FireUpItem units.
			var list	= m_unitContainer.GetTypeListFilter<FireUpItem>( BomType.UNIT_TYPE.ITEM );
			if ( list.Count != 0 ) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// 死亡チェック
		/// </summary>
		private bool Task_DeadCheck( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			// Idles while the player is alive, or while IsTaskType reports Task_Dead for the STEP
			// queue.
			if ( !m_player.IsDead() || m_taskManager.IsTaskType( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Dead) ) ) {
				return false;
			}

			// Inserting at index 0 puts death handling ahead of whatever step is waiting, for
			// example Task_Step1 waiting on enemies. Returning true empties DEAD_CHECK until
			// Task_DeadContinue queues the watcher again.
			m_taskManager.Insert( (int)TASK_TYPE.STEP, 0, new LORBERIA.TaskManager.Task( Task_DeadContinue ), null );

			return true;
		}

		/// <summary>
		/// 死亡したときの処理
		/// </summary>
		private bool Task_DeadContinue( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			// The first call saves the current message tag in local data, then replaces the
			// message with one chosen by the cause-of-death unit type: enemy, explosion, or
			// anything else.
			if ( nExecNum == 1 ) {

				//--------------------------
				//	メッセージ

				m_taskManager.SetLocalData( tThis, GetMessageTag() );

				DeleteMessage();

				if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY )
				{

					SetMessage( "lang:tutorial.dead_enemy" ,BomUIController.MessageType.Long , true );
				}
				else if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION )
				{
					SetMessage( "lang:tutorial.dead_explosion" ,BomUIController.MessageType.Long , true );
				}
				else
				{
					SetMessage( "lang:tutorial.dead" ,BomUIController.MessageType.Long , true );
				}


				return false;
			}

			if ( !IsMessageEnd() ) {
				return false;
			}

			DeleteMessage();

			if ( IsMessageDeleteEnd() ) {
				return false;
			}


			// After the death message ends, the player is resurrected, given a barrier item, and
			// the current BGM restarts.
			m_player.Control( Player.CONTROL_TYPE.RESURRECTION );

			m_player.SetItem( BomType.ITEM_TYPE.BARRIER, new Item.Param( 3f, 1 ) );

			// BGM再生
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();



			// The tutorial message saved on the first call is shown again only when it is not
			// empty.
			string		newMessage	= (string)m_taskManager.GetLocalData( tThis );
			if ( !newMessage.Equals( string.Empty ) ) {
				DeleteMessage();
				SetMessage( newMessage, false );
			}



			// Task_DeadWait goes before Task_DeadCheck, so the next check starts only after the
			// player is no longer dead.
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task( Task_DeadWait ), null );
			m_taskManager.Add( (int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task( Task_DeadCheck ), null );

			return true;
		}

		/// <summary>
		/// タイムオーバーチェック
		/// </summary>
		private bool Task_TimeOverCheck( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}
			// Stays idle while IsTaskType reports Task_TimeOver for STEP or the player has won.
			if ( m_taskManager.IsTaskType( (int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_TimeOver) ) ) {
				return false;
			}
			if ( comWork.Player.IsWin() ) {
				return false;
			}

			//--------------------------
			//	大詰めメッセージ

			string			pt	= "lang:tutorial.hurry";
			// The hurry warning appears once: local data stays null until the remaining time first
			// drops below 30 seconds. Storing the message tag then marks it shown and remembers
			// what to restore. The pop sits 0.4 above the "Time" UI element and is skipped if that
			// element is not found.
			if ( comWork.GameTimer.GetRemainingTime() < 30.0f && m_taskManager.GetLocalData( tThis ) == null ) {

				// タイム取得
				var time	= BomGameEngine.GetCommonWork().GameUI.GetReference<LORBERIA.UIComponent>( "Time" );

				if ( time != null ) {

					var rect	= time.GetRectTransform();
					Vector3 timePos	= rect.position;

					SetPopMessage( pt, new Vector3( timePos.x, timePos.y + 0.4f, timePos.z ) );
				}

				m_taskManager.SetLocalData( tThis, GetMessageTag() );

				// The current tutorial message is removed so the hurry pop stands alone.
				DeleteMessage();
			}

			if ( !comWork.GameTimer.IsTimeLimit() ) {
				return false;
			}


			string	newMessage	= (string)m_taskManager.GetLocalData( tThis );
			// Time-over handling goes to the front of STEP, carrying the saved message as its
			// parameter (null when nothing was saved).
			m_taskManager.Insert( (int)TASK_TYPE.STEP, 0, new LORBERIA.TaskManager.Task( Task_TimeOverContinue ), newMessage );

			DeletePopMessage( pt );

			return true;
		}

		/// <summary>
		/// 時間切れの時の処理
		/// </summary>
		private bool Task_TimeOverContinue( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			if ( comWork.Player.IsWin() ) {
				return false;
			}

			if ( nExecNum == 1 ) {

				// The first call pauses the player, turns off the message character and shows the
				// time-over message.
				comWork.Player.SetPause( true );
				SetMessageChara( false );
				DeleteMessage();
				SetMessage( "lang:tutorial.timeover", BomUIController.MessageType.Long, true );

				return false;
			}

			if ( !IsMessageEnd() ) {
				return false;
			}

			DeleteMessage();

			if ( IsMessageDeleteEnd() ) {
				return false;
			}


			// Restores the tutorial message saved by the watcher when one was passed and it is not
			// empty.
			if ( tParam != null ) {
				string	newMessage	= (string)tParam;
				if ( !newMessage.Equals( string.Empty ) ) {
					DeleteMessage();
					SetMessage( newMessage, false );
				}
			}

			// The player is unpaused and the timer reset, so the stage continues with fresh time
			// and the current BGM restarted.
			comWork.Player.SetPause( false );

			// タイマーリセット
			comWork.GameTimer.ResetTimer();

			// BGM再生
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();


			// The watcher is added back as a new task, since this one finishes after returning
			// true.
			m_taskManager.Add( (int)TASK_TYPE.TIMEOVER_CHECK, new LORBERIA.TaskManager.Task( Task_TimeOverCheck ), null );

			return true;
		}

		/// <summary>
		/// 死亡したときのステップ
		/// </summary>
		private bool Task_Dead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			var uiContro	= BomGameEngine.GetInstance().GetUIController();
			var winType		= BomUIController.BattlePopType.GameOver;

			// The first call starts the GameOver pop, whose callback saves the message tag and
			// shows the cause-specific death message. The BGM category is stopped and the pop
			// sound played.
			if ( nExecNum == 1 ) {

				SetMessageChara( false );
				uiContro.StartBattlePop( winType, () => {
					//--------------------------
					//	メッセージ

					m_taskManager.SetLocalData( tThis, GetMessageTag() );

					DeleteMessage();

					if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY )
					{

						SetMessage( "lang:tutorial.dead_enemy" ,BomUIController.MessageType.Long , true );
					}
					else if ( m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION )
					{
						SetMessage( "lang:tutorial.dead_explosion" ,BomUIController.MessageType.Long , true );
					}
					else
					{
						SetMessage( "lang:tutorial.dead" ,BomUIController.MessageType.Long , true );
					}
				} );

				// BGM停止
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(
					USnd.USndDefine.Category.BGM,
					-1
				);

				// 戦績ポップ画面サウンド再生
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( winType );

				return false;
			}

			// Later calls wait for the pop and the message to finish before going on.
			if ( uiContro.IsStartBattlePop( winType ) || !IsMessageEnd() ) {
				return false;
			}

			DeleteMessage();

			if ( IsMessageDeleteEnd() ) {
				return false;
			}


			// Clearing every queue stops all watchers and lessons before the game-over transition.
			m_taskManager.RemoveAll(); // 以降のタスクは全て破棄する

			GotoGameOver();
			return true;
		}

		/// <summary>
		/// 時間切れの時のステップ
		/// </summary>
		private bool Task_TimeOver( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {

			var comWork	= BomGameEngine.GetCommonWork();

			if ( comWork.Player == null ) {
				return false;
			}

			// Does nothing while the player has won; otherwise it mirrors Task_Dead with the
			// TimeUp pop.
			if ( comWork.Player.IsWin() ) {
				return false;
			}

			var uiContro	= BomGameEngine.GetInstance().GetUIController();
			var winType		= BomUIController.BattlePopType.TimeUp;

			if ( nExecNum == 1 ) {

				SetMessageChara( false );
				// The callback shows the time-over message and puts the player into the TIMEOVER
				// control state.
				uiContro.StartBattlePop( winType, () => {
					//--------------------------
					//	メッセージ

					DeleteMessage();

					SetMessage( "lang:tutorial.timeover", BomUIController.MessageType.Long, true );

					// 時間切れポーズ
					m_player.Control( Player.CONTROL_TYPE.TIMEOVER );
				} );

				// BGM停止
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(
					USnd.USndDefine.Category.BGM,
					-1
				);

				// 戦績ポップ画面サウンド再生
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( winType );

				return false;
			}

			if ( uiContro.IsStartBattlePop( winType ) || !IsMessageEnd() ) {
				return false;
			}

			DeleteMessage();

			if ( IsMessageDeleteEnd() ) {
				return false;
			}


			// As in Task_Dead, every queue is emptied before the game-over transition, so nothing
			// runs after it.
			m_taskManager.RemoveAll(); // 以降のタスクは全て破棄する

			GotoGameOver();
			return true;
		}
	}
}
