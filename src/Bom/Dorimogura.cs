/*
 * Runs a grid enemy that walks one cell at a time and, when a soft block is next to it, drills
 * into that cell to break the block. Update first runs the INITIALIZE category until it is empty.
 * After that, unless paused, it runs the later categories each frame, so AI tasks queue behind one
 * another while the ITEM task runs alongside them. Task_Initialize starts Task_AiStateMain, which
 * queues either a plain move or an attack sequence. Each AI and ITEM task first calls
 * ExecuteEvent, so a kill replaces the whole queue with Task_AiStateDead, which returns the object
 * to the pool once the death animation ends.
 */
using UnityEngine;

using LORBERIA;

namespace Bom
{
	public class Dorimogura : Enemy
	{
		/// <summary>
		/// Per-level tuning chosen by GetStatus. speed is a divisor in Task_AiStateMove, so a
		/// larger value moves the unit more slowly. damageObject holds the DamageCollision children
		/// that SetDamageEnable switches.
		/// </summary>
		[System.Serializable]
		protected class DorimoguraStatus
		{
			public GameObject damageObject;
			public float speed = 1.2f;
		}

		/// <summary>
		/// The integer values are the category indexes. Update runs INPUT through ANGER in this
		/// order, and MAX_NUM only bounds that loop.
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE,
			INPUT,
			AI,
			ITEM,
			ANGER,

			MAX_NUM,
		}

		//----------------------------------------------------------
		// メンバー変数
		EnemyAnimationController m_animCtrl = null;
		/// <summary>
		/// Indexed by enemy level through GetStatus, which clamps the level into this array's
		/// range.
		/// </summary>
		[SerializeField] DorimoguraStatus[] m_levelStatusList = new DorimoguraStatus[1];

		/// <summary>
		/// Private to this class and separate from Enemy's queue, which holds only Enemy's own
		/// initialization task.
		/// </summary>
		TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		/// <summary>
		/// Scales each frame's movement in Task_AiStateMove. Task_Attack sets it to 3 while
		/// drilling, and Task_AttackEnd and ResetGameUnit put it back to 1.
		/// </summary>
		float m_speedRatio = 1.0f;

		//----------------------------------------------------------
		// 関数

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			// C# locks are reentrant on one thread, so the tasks run from here can take lock(this)
			// again without blocking.
			lock( this ){
				// Enemy's Update runs first and works through Enemy's initialization task.
				// Task_Initialize here waits on that task through IsEnemyBaseInitialized.
				base.Update();

				// Nothing else runs until initialization finishes. A Task_Initialize that returns
				// false stays queued and runs again next frame.
				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ){
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
					return;
				}
				
				if( IsPause() ){
					return;
				}
				
				int nTaskMax = (int)TASK_TYPE.MAX_NUM;
				// Starts after INITIALIZE, so in each frame the AI category runs before ITEM.
				for( int nTask = (int)TASK_TYPE.INPUT; nTask < nTaskMax; nTask ++ ){
					m_taskManager.Execute( nTask );
				}
			}
		}

		//----------------------------------------------------------
		/*!
			@brief	パーツ同士の当たり判定通知
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
		{
			base.OnUnitCollisionEnter2D( colData );
		}

		public override void DestroyUnitGameObject()
		{
			// Hands the object back to PrefabPool for reuse; InitGameUnit and ResetGameUnit
			// prepare it again.
			PrefabPool.DestroyReuse( gameObject );
		}

		//----------------------------------------------------------
		/*!
			@brief	メンバー物を初期化
			@param	なし
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			// Prevents a second initialization task when InitGameUnit runs again before the first
			// task has finished.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ){
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
			}
			// Drill hit boxes start off; only Task_Attack switches them on.
			SetDamageEnable( false );
		}

		//----------------------------------------------------------
		/*!
			@brief	ユニットをリセット
			@param	なし
			@retval	なし
			@note	念のためリセットできるように
		*/
		//----------------------------------------------------------
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
			// Drops every queued task, including AI and ITEM, so a reused unit starts from an
			// empty queue.
			m_taskManager.RemoveAll();
			m_speedRatio = 1.0f;
		}

		//----------------------------------------------------------
		/*!
			@brief	ゲームのポーズ制御
			@retval	Non
		*/
		//----------------------------------------------------------
		public override void SetPause( bool enable )
		{
			base.SetPause( enable );
			// Pauses the queued tasks too, on top of Update's own IsPause check.
			m_taskManager.PauseAll( enable );
		}

		//----------------------------------------------------------
		/*!
			@brief	指定ディレクションに向く
			@param	向きたいディレクションの方向ベクトル
			@retval	アニメ―ション有効
		*/
		//----------------------------------------------------------
		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true )
		{
			// The base result decides whether the facing animation changes. The walk state is set
			// either way, so passing move false stops walking even when the direction does not
			// change.
			bool bRet = base.ChangeCharacterDir( dir, move );
			if( bRet && m_animCtrl != null ){
				m_animCtrl.SetStateDir( dir );
			}
			if( m_animCtrl != null ){
				m_animCtrl.SetStateWalk( move );
				m_animCtrl.ChangeAnimation( true );
			}

			return bRet;
		}

		//----------------------------------------------------------
		/*!
			@brief	死んだときのコールバック
			@param	killerUnit	殺したユニット
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void CallbackCharacterDead( GameUnit killerUnit )
		{
			lock( this ){
				// A unit that is already running its death task ignores further kills, so the base
				// death handling and KILL happen only once.
				if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, Task_AiStateDead ) ){
					return;
				}

				base.CallbackCharacterDead( killerUnit );

				// Does not switch tasks here: the next AI or ITEM task sees KILL in ExecuteEvent
				// and swaps in Task_AiStateDead.
				Control( CONTROL_TYPE.KILL );
			}
		}

		//----------------------------------------------------------
		/*!
			@brief	スピードを変更
			@param	speed	変更後のスピード
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void SetSpeed( float speed )
		{
			// Zero and negative values are ignored, which keeps the divisor in Task_AiStateMove
			// positive.
			if( speed <= 0.0f ){
				return;
			}
			// Writes into the current level's entry. With an empty list the value lands on a
			// throwaway instance and is lost.
			GetStatus().speed = speed;
		}

		//----------------------------------------------------------
		/*!
			@brief	スピードを取得
			@param	なし
			@retval	移動スピード
		*/
		//----------------------------------------------------------
		public override float GetSpeed()
		{
			return GetStatus().speed;
		}

		//----------------------------------------------------------
		/*!
			@brief	AIのリセット
			@param	なし
			@retval	なし
		*/
		//----------------------------------------------------------
		public override void ResetAI()
		{
			// Restarts the AI from Task_AiStateMain. It drops any queued move or attack steps but
			// leaves an ITEM task in place.
			lock( this ){
				base.ResetAI();

				//　AIタスクを全削除
				m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );

				// AIタスクを登録
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
			}
		}

		public override int GetDefaultMoveFilter()
		{
			return MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK;
		}

		protected DorimoguraStatus GetStatus()
		{
			// An empty list yields a new default instance on every call, with no damageObject and
			// speed 1.2.
			if( m_levelStatusList.Length == 0 ){
				return new DorimoguraStatus();
			}
			// Example: level 5 with three entries clamps to index 2, and level -1 clamps to index
			// 0.
			int level = m_enemyBaseParam.enemyLevel;
			if( level < 0 ){
				level = 0;
			} else if( m_levelStatusList.Length <= level ){
				level = m_levelStatusList.Length - 1;
			}
			return m_levelStatusList[level];
		}

		//---------------------------------------------------------------------------
		/*!
			@brief	イベント確認処理
			@param	なし
			@retval	処理継続しないか
		*/
		//---------------------------------------------------------------------------
		protected bool ExecuteEvent()
		{
			// Returning true tells the calling task to end at once, because the queue has just
			// been replaced.
			if( GetNowControl( CONTROL_TYPE.KILL ) != 0 ){
				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateDead );
				return true;
			}

			return false;
		}

		//----------------------------------------------------------
		/*!
			@brief  次の移動パスを作成
		*/
		//----------------------------------------------------------
		protected MapPath CreateNextMovePath()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;

			MapCell.Position nowPos = GetCellPosition();

			// 移動できるマスをランダムに選んで移動先を決める
			Vector3[] dirArray = BomType.GAME_BASE_PARAM.DIR_LIST;
			// Random start direction; the loop then tries each direction once and wraps around.
			// For example, offset 2 over four directions checks 2, 3, 0, 1.
			int offset = UnityEngine.Random.Range( 0, 4 );
			MapCell nextCell = null;
			for( int i = 0; i < dirArray.Length; i ++ ){
				int dir = (offset + i) % dirArray.Length;
				Vector3 v = dirArray[dir];
				MapCell.Position nextPos = nowPos + v;
				MapCell cell = map.GetCell( nextPos );
				// Skips cells off the map, cells blocked by the move filter, and cells that
				// already hold an Enemy.
				if( cell == null || !cell.IsMoveStatus( GetMoveFilter() ) || cell.IsUnit<Enemy>() ){
					continue;
				}
				nextCell = cell;
				break;
			}
			// Null means no neighbour can be entered.
			if( nextCell == null ){
				return null;
			}

			// Two points, the current cell and then the chosen neighbour, so each move covers one
			// cell.
			MapPath path = new MapPath( map, 10 );
			path.Add( nowPos );
			path.Add( nextCell.GetPosition() );
			return path;
		}

		//----------------------------------------------------------
		/*!
			@brief ダメージをループして有効にします
			@param enable ループするかどうか
			@retval なし
		*/
		//----------------------------------------------------------
		protected void SetDamageEnable( bool enable )
		{
			// Only the current level's damageObject is touched; if it is unset, nothing changes.
			DorimoguraStatus status = GetStatus();
			if( status.damageObject != null ){
				var drilList = status.damageObject.GetComponentsInChildren<DamageCollision>();
				foreach( var drill in drilList ){
					drill.SetCollisionEnable( enable );
				}
			}
		}

		/// <summary>
		/// Returning false keeps this task queued until the map, Enemy's initialization and the
		/// pop-in are all ready.
		/// </summary>
		bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this ){
				if( IsInitialized() ){
					return true;
				}

				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if( commonWork == null || commonWork.Map == null ){
					return false;
				}
				if( !IsEnemyBaseInitialized() || !IsPoped() ){
					return false;
				}

				GameObject mainBody = GetUnitGraphics2DObject();
				if( m_animCtrl == null ){
					// Fetched once and kept when the unit is reused.
					m_animCtrl = mainBody.GetComponent<EnemyAnimationController>();
				}

				// 初期化が終わるとAI開始
				m_animCtrl.ClearState();
				ChangeCharacterDir( Vector3.down, false );

				// Queuing this is what gives the categories after INITIALIZE any work to do.
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );

				InitializeFinished();
				return true;
			}
		}

		//----------------------------------------------------------
		/*!
			@brief  待機
		*/
		//----------------------------------------------------------
		bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// tParam is the wait in seconds, boxed as a float; with no value the wait ends on the
			// first run.
			float time = 0;
			if( tParam != null ){
				time = (float)tParam;
			}

			// ループ中の共通処理
			bool bEvent = ExecuteEvent();
			if( bEvent ){
				return true;
			}

			// Stays queued until fExecSec reaches the wait, for example half a second for the 0.5f
			// waits queued by Task_AiStateMain.
			if( fExecSec < time ){
				return false;
			}

			return true;
		}

		//----------------------------------------------------------
		/*!
			@brief  カラー処理
		*/
		//----------------------------------------------------------
		bool Task_SetColor( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// tParam must be a boxed Color; without one the task ends and does nothing.
			if( tParam == null ){
				return true;
			}

			Color color = (Color)tParam;
			SetGraphicsColor( color );
			return true;
		}

		//----------------------------------------------------------
		/*!
			@brief  ポーズ制御
		*/
		//----------------------------------------------------------
		bool Task_PauseAiState( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			if( tParam == null ){
				return true;
			}

			// tParam is a boxed bool that pauses or resumes the whole AI category.
			bool pause = (bool)tParam;
			m_taskManager.PauseCategory( (int)TASK_TYPE.AI, pause );
			return true;
		}

		//----------------------------------------------------------
		/*!
			@brief  AIメイン
		*/
		//----------------------------------------------------------
		bool Task_AiStateMain( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this ){
				// イベント確認
				bool bEvent = ExecuteEvent();
				if( bEvent ){
					return true;
				}

				// A move path is needed even for a drill attack. A unit boxed in on all sides
				// therefore returns false and tries again next frame.
				MapPath path = CreateNextMovePath();
				if( path != null ){
                    Map map = BomGameEngine.GetCommonWork().Map;
                    MapCell.Position nowPos = GetCellPosition();

					Vector3[] dirArray = BomType.GAME_BASE_PARAM.DIR_LIST;
					SoftBlock breakBlock = null;
					Vector3 dir = Vector3.zero;
					// Directions are scanned in a fixed order, so the first adjacent soft block
					// found is the one attacked.
					foreach( var v in dirArray ){
						MapCell nextCell = map.GetCell( nowPos + v );
						if( nextCell == null ){
							continue;
						}
						var softBlock = nextCell.GetUnit<SoftBlock>();
						if( softBlock == null ){
							continue;
						}
						breakBlock = softBlock;
						dir = v;
						break;
					}

					if( breakBlock != null ){
						ChangeCharacterDir( dir );
						// This ITEM task runs each frame beside the AI queue. It reads the unit's
						// own cell, not this position.
						m_taskManager.Add( (int)TASK_TYPE.ITEM, Task_DestroyBlock, breakBlock.GetCellPosition() );

						MapPath attackPath = new MapPath( map, 10 );
						attackPath.Add( GetCellPosition() );
						attackPath.Add( breakBlock.GetCellPosition() );

						// Queued sequence: pause, drill on, drive into the block cell at triple
						// speed, drill off, pause.
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.5f );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_Attack );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMove, attackPath );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_AttackEnd );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.5f );
					} else {
						// With no block next to it, the unit just walks one cell along the random
						// path.
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMove, path );
					}

					return true;
				}

				return false;
			}
		}

		//----------------------------------------------------------
		/*!
			@brief  AI移動用タスク
		*/
		//----------------------------------------------------------
		bool Task_AiStateMove( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this ){
				// イベント確認
				bool bEvent = ExecuteEvent();
				if( bEvent ){
					return true;
				}

				//　移動パスがない場合はもう一度Main処理へ
				if( tParam == null ){
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return true;
				}
				MapPath path = (MapPath)tParam;
				MapPath.Info nowInfo = path.GetNowInfo();
				if( nowInfo == null ){
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return true;
				}
				
				// 移動先が通行できないマスだった場合は違う角度から移動
				MapPath.Info nextInfo = path.GetNextInfo();
				if( nextInfo != null ){
					// On the first run, a blocked next cell means a new random neighbour is
					// picked. After that, the unit turns back by reversing and restarting the same
					// path.
					if( nExecNum <= 1 ){
						if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){
							MapPath movePath = CreateNextMovePath();
							// movePath may be null; the next run then returns control to
							// Task_AiStateMain.
							m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, movePath );
							return true;
						}
					} else{
						if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){
							path.Reverse();
							path.Reset();
							MapPath movePath = path;
							m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, movePath );
							return true;
						}
					}
				}

				DorimoguraStatus status = GetStatus();

				if( status.speed <= 0.0f ){
					return false;
				}

				CommonWork commonWork = BomGameEngine.GetCommonWork();
				float diffSec = commonWork.GameTimer.GetDeltaTime();
				// Frames of half a second or longer are skipped instead of moving in one large
				// jump.
				if( 0.5f <= diffSec ){
					return false;
				}

				// Example: with speed 1.2, ratio 1 and a 0.02 s frame, the unit moves 0.02/1.2,
				// about 1/60 of nextWorldVec, so one segment takes about 1.2 s. At ratio 3 it
				// takes about 0.4 s.
				Vector3 velocity = nowInfo.nextWorldVec * ( diffSec * m_speedRatio / status.speed );
				ChangeCharacterDir( velocity );

				// End point of the current segment.
				Vector3 nowWorldPos = nowInfo.coreWorldPos + nowInfo.nextWorldVec;
				SetCorePosition( GetCorePosition() + velocity );
				Vector3 resultVec = nowWorldPos - GetCorePosition();
				// While the remaining vector still points the same way as travel, the end is not
				// yet reached. A flipped or zero vector means the unit has arrived or overshot.
				if( GetUtility.GetDirType( nowInfo.nextWorldVec ) == GetUtility.GetDirType( resultVec ) ){
					return false;
				}

				// 次の目標地点に設定する
				SetCorePosition( nowWorldPos );
				// Snapping to the end point removes any overshoot first. If the path has another
				// segment this move is queued again; otherwise Task_AiStateMain takes over.
				bool bResult = path.Next();
				if( bResult ){
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, path );
				} else {
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
				}

				return true;
			}
		}

		//----------------------------------------------------------
		/*!
			@brief  攻撃
		*/
		//----------------------------------------------------------
		bool Task_Attack( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool bEvent = ExecuteEvent();
			if( bEvent ){
				return true;
			}

			// The setup happens only on the first run, and the task ends on its second run.
			if( nExecNum == 1 ){
				// ドリルオン
				SetDamageEnable( true );
				if( m_animCtrl != null ){
					BomType.DIR_TYPE dir = GetUtility.GetDirType( GetCharacterDir() );
					m_animCtrl.PlayAttack( dir );
					// The lock stays on until Task_AttackEnd calls SetLock(false).
					m_animCtrl.SetLock( true );
				}
				m_speedRatio = 3.0f;
				BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_DRILL );
				return false;
			}

			return true;
		}

		//----------------------------------------------------------
		/*!
			@brief  攻撃
		*/
		//----------------------------------------------------------
		bool Task_AttackEnd( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool bEvent = ExecuteEvent();
			if( bEvent ){
				return true;
			}

			if( m_animCtrl != null ){
				m_animCtrl.SetLock( false );
				m_animCtrl.ChangeAnimation( false );
			}

			// ドリルオフ
			SetDamageEnable( false );
			m_speedRatio = 1.0f;
			
			// Removes a Task_DestroyBlock that has not finished, so a block that was not reached
			// is not broken later.
			m_taskManager.RemoveCategory( (int)TASK_TYPE.ITEM );

			return true;
		}

		bool Task_DestroyBlock( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool bEvent = ExecuteEvent();
			if( bEvent ){
				return true;
			}

			Map map = BomGameEngine.GetCommonWork().Map;
			// The unit's own cell is checked, so this succeeds only after the attack move has
			// brought the unit into the block's cell. Until then it returns false and runs again.
			MapCell cell = map.GetCell( GetCellPosition() );
			var softBlock = cell.GetUnit<SoftBlock>();
			if( softBlock == null ){
				return false;
			}

			// Blocks with any drop other than SKUL get their item list reset to NON with count 0
			// before they take damage.
			if( softBlock.GetDropItem() != BomType.ITEM_TYPE.SKUL ){
				softBlock.ResetItemList( BomType.ITEM_TYPE.NON, 0 );
			}
			softBlock.SetDamage( this, 100 );

			BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_BLOCK_BREAK );
			
			return true;
		}

		//----------------------------------------------------------
		/*!
			@brief  死んだ場合の処理
		*/
		//----------------------------------------------------------
		bool Task_AiStateDead( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this ){
				// The first run plays the death animation and switches off drills, tint and
				// collisions. Later runs wait for the animation to end, then return the object to
				// the pool.
				if( nExecNum == 1 ){
					m_animCtrl.PlayDead();
					m_animCtrl.SetLock( true );
					SetDamageEnable( false );
					SetGraphicsColor( Color.white );
					SetCollisionEnableAll( false );
					return false;
				}

				if( !m_animCtrl.IsAnimationFinished( false ) ){
					return false;
				}

				DestroyUnitGameObject();

				return true;
			}
		}
	}
}
