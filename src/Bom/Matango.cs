/*
 * Runs an enemy that walks the map one cell at a time and sometimes spits out an item, using a
 * TaskManager whose numbered categories act as parallel queues. Update runs only the INITIALIZE
 * category until it empties, then, unless paused, runs INPUT, AI and COOL_TIME in that order each
 * frame. AI tasks chain one another: the main state picks a free neighbouring cell and queues
 * either a move or a throw, each followed by a short wait. A KILL control, checked at the start of
 * the wait, main, move and throw steps, clears every task and queues the dead state. Per-level
 * tuning comes from m_levelStatusList, picked by the enemy level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class Matango : Enemy
	{
		/// <summary>
		/// Values are category indices into m_taskManager; Update runs from INPUT up to but not
		/// including MAX_NUM, so a new category must sit before MAX_NUM to be executed.
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE,
			INPUT,
			AI,
			COOL_TIME,
			MAX_NUM,
		}

		private EnemyAnimationController m_animCtrl = null;

		/// <summary>
		/// speed is seconds per cell (speed 1 crosses one cell per second), throwItemRottery is a
		/// percent chance per decision, throwItemMaxNum caps this unit's throws, coolTime is the
		/// seconds between throws.
		/// </summary>
		[System.Serializable]
		protected class MatangoStatus
		{
			public float				speed			= 1f;
			public BomType.ITEM_TYPE	throwItem		= BomType.ITEM_TYPE.SKUL;
			public int					throwItemRottery= 20;
			public int					throwItemMaxNum	= 3;
			public float				coolTime		= 15f;
		}

		[SerializeField]
		private MatangoStatus[] m_levelStatusList = new MatangoStatus[1];

		private TaskManager	m_taskManager = new TaskManager(10, 50, 1000);
		private int m_throwItemCount = 0;
		/// <summary>
		/// Set during initialization when any HatenaItemEvent unit exists; thrown items are then
		/// wrapped in a HATENA item.
		/// </summary>
		private bool m_hatena = false;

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
			lock( this )
			{
				base.Update();

				// While initialization is pending nothing else runs, so AI never sees a missing
				// animation controller or map.
				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
					return;
				}

				// A pause stops the AI and cool-time categories but lets initialization keep
				// going.
				if( IsPause() )
				{
					return;
				}

				for( int i = (int)TASK_TYPE.INPUT; i < (int)TASK_TYPE.MAX_NUM; i++ )
				{
					m_taskManager.Execute( i, true );
				}
			}
		}

		public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
		{
			base.OnUnitCollisionEnter2D(colData);
		}

		public override void DestroyUnitGameObject()
		{
			// Returns the object to the pool for reuse instead of destroying it.
			PrefabPool.DestroyReuse(gameObject);
		}

		public override void InitGameUnit()
		{	
			base.InitGameUnit();

			// The initialization task repeats every frame until map, enemy base and pop are all
			// ready.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
		}

		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			// Dropping every queued task lets a pooled unit start clean on its next InitGameUnit.
			m_taskManager.RemoveAll();
		}

		public override void SetPause(bool enable)
		{
			base.SetPause(enable);

			m_taskManager.PauseAll( enable );
		}

		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true )
		{
			bool bChanged = base.ChangeCharacterDir( dir, move );

			// Facing only changes when the base reports a new direction, but walk state and
			// animation refresh on every call.
			if( bChanged && m_animCtrl != null )
			{
				m_animCtrl.SetStateDir( dir );
			}

			if( m_animCtrl != null )
			{
				m_animCtrl.SetStateWalk( move );
				m_animCtrl.ChangeAnimation( true );
			}
			return bChanged;
		}

		public override void CallbackCharacterDead( GameUnit killerUnit )
		{
			lock( this )
			{
				// Once the dead state is queued, repeat deaths are ignored so the base callback
				// and KILL control run once.
				if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, Task_AiStateDead ) )
				{
					return;
				}
				base.CallbackCharacterDead( killerUnit );

				Control( CONTROL_TYPE.KILL );
			}
		}

		public override void SetSpeed( float speed )
		{
			// Non-positive speeds are ignored because speed divides the frame delta in
			// Task_AiStateMove.
			if( speed <= 0 )
			{
				return;
			}
			GetStatus().speed = speed;
		}

		public override float GetSpeed()
		{
			return GetStatus().speed;
		}

		public override void ResetAI()
		{
			lock( this )
			{
				base.ResetAI();

				m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
			}
		}

		public override void LoadCacheData()
		{
			if( IsCacheLoaded() )
			{
				return;
			}
			base.LoadCacheData();

			MatangoStatus status = GetStatus();

			// Preloads up to throwItemMaxNum of the thrown item type so throws can draw from the
			// cache.
			Item.CacheItem( status.throwItem, status.throwItemMaxNum );
		}

		/// <summary>
		/// Clamps the level into the list: with 3 entries, level 5 uses index 2 and a negative
		/// level uses index 0; an empty list yields fresh defaults each call, so SetSpeed has no
		/// lasting effect then.
		/// </summary>
		protected MatangoStatus GetStatus()
		{
			if( m_levelStatusList.Length == 0 )
			{
				return new MatangoStatus();
			}
			int level = (int)m_enemyBaseParam.enemyLevel;
			if( level < 0 )
			{
				level = 0;
			}
			else if( m_levelStatusList.Length <= level )
			{
				level = m_levelStatusList.Length - 1;
			}
			return m_levelStatusList[level];
		}

		protected bool ExecuteEvent()
		{
			if( GetNowControl( CONTROL_TYPE.KILL ) != 0 )
			{
				// All tasks, cool time included, are dropped; callers return true to end their own
				// task.
				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateDead );
				return true;
			}

			return false;
		}

		protected MapPath CreateNextMovePath()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;

			MapCell.Position myPos = GetCellPosition();
			Vector3[] dirs = BomType.GAME_BASE_PARAM.DIR_LIST;
			// Starts at a random direction and rotates: with dirStart 2 and four directions, it
			// checks 2, 3, 0, 1 and takes the first passable cell without another Enemy.
			int dirStart = Random.Range( 0, 4 );
			MapCell nextCell = null;

			for( int i = 0; i < dirs.Length; i++ )
			{
				int check = (dirStart+i) % dirs.Length;
				Vector3 dir = dirs[check];
				MapCell.Position nextPos = myPos + dir;
				MapCell cell = map.GetCell( nextPos );
				if( cell == null )
				{
					continue;
				}
				if( !cell.IsMoveStatus( GetMoveFilter() ) )
				{
					continue;
				}
				if( cell.IsUnit<Enemy>() )
				{
					continue;
				}
				nextCell = cell;
				break;
			}
			if( nextCell == null )
			{
				return null;
			}
			// The path is just two points, the current cell and the chosen neighbour.
			MapPath path = new MapPath( map, 10 );
			path.Add( myPos );

			path.Add( nextCell.GetPosition() );
			return path;
		}

		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this )
			{
				if( IsInitialized() )
				{
					return true;
				}
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if( commonWork == null || commonWork.Map == null )
				{
					return false;
				}
				if( !IsEnemyBaseInitialized() )
				{
					return false;
				}
				if( !IsPoped() )
				{
					return false;
				}
				GameObject check = GetUnitGraphics2DObject();
				// The controller is fetched once and kept across pool reuse.
				if( m_animCtrl == null )
				{
					m_animCtrl = check.GetComponent<EnemyAnimationController>();
				}
				m_animCtrl.ClearState();
				// Faces down without walking.
				ChangeCharacterDir( Vector3.down, false );

				IList<GameUnit> event_list = commonWork.UnitContainer.GetTypeListFilter<HatenaItemEvent>( BomType.UNIT_TYPE.EVENT );
				m_hatena = (event_list.Count!=0);

				// AI and cool time start together, so the first throw must wait coolTime after
				// spawning.
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
				m_taskManager.Add( (int)TASK_TYPE.COOL_TIME, Task_CheckCoolTime );

				InitializeFinished();

				return true;
			}
		}

		private bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			float waitSec = 0f;
			if( tParam != null )
			{
				waitSec = (float)tParam;
			}
			bool isEvent = ExecuteEvent();
			if( isEvent )
			{
				return true;
			}
			// tParam is the wait in seconds; the task keeps running until fExecSec reaches it,
			// then the next queued AI task follows.
			if( fExecSec < waitSec )
			{
				return false;
			}
			return true;
		}

		private bool Task_AiStateMain( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this )
			{
				bool isEvent = ExecuteEvent();
				if( isEvent )
				{
					return true;
				}
				MapPath path = CreateNextMovePath();
				if( path != null )
				{
					MatangoStatus m = GetStatus();
					// Random.Range(0, 100) gives 0 to 99, so a rottery of 20 throws on values 0 to
					// 19, a 20% chance, provided cool time is over and the throw cap is not
					// reached.
					bool isThrow = Random.Range( 0, 100 ) < m.throwItemRottery;
					if( m_taskManager.IsEmpty( (int)TASK_TYPE.COOL_TIME ) && m_throwItemCount < m.throwItemMaxNum && isThrow )
					{
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateThrowItem );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.5f );
						m_taskManager.Add( (int)TASK_TYPE.COOL_TIME, Task_CheckCoolTime );
					}
					else
					{
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMove, path );
						m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.25f );
					}
					return true;
				}
				// With no free neighbour the task stays and retries next frame.
				return false;
			}
		}

		private bool Task_AiStateMove( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this )
			{
				bool isEvent = ExecuteEvent();
				if( isEvent )
				{
					return true;
				}
				if( tParam == null )
				{
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return true;
				}
				MapPath path = (MapPath)tParam;
				MapPath.Info nowInfo = path.GetNowInfo();
				if( nowInfo == null )
				{
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
					return true;
				}
				MapPath.Info nexInfo = path.GetNextInfo();
				if( nexInfo != null )
				{
					// On the first run a blocked next cell means picking a new path; after walking
					// has begun the path is reversed and reset so the unit walks back.
					if( nExecNum <= 1 )
					{
						if( !nexInfo.cell.IsMoveStatus( GetMoveFilter() ) )
						{
							MapPath newPath = CreateNextMovePath();
							// newPath can be null, in which case the next move task hands back to
							// Task_AiStateMain.
							m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, newPath );
							return true;
						}
					}
					else if( !nexInfo.cell.IsMoveStatus( GetMoveFilter() ) )
					{
						path.Reverse();
						path.Reset();
						MapPath newPath = path;
						m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, newPath );
						return true;
					}
				}

				MatangoStatus m = GetStatus();
				if( m.speed <= 0 )
				{
					return false;
				}
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				float execSec = commonWork.GameTimer.GetDeltaTime();
				// A frame delta of 0.5 seconds or more moves nothing, so the unit never jumps past
				// cells after a stall.
				if( 0.5f <= execSec )
				{
					return false;
				}
				// With speed 1 and a delta of 0.02 seconds the unit moves 2% of the segment this
				// frame.
				Vector3 tempVec = nowInfo.nextWorldVec * (execSec/m.speed);
				ChangeCharacterDir( tempVec );

				Vector3 endPos = nowInfo.coreWorldPos+nowInfo.nextWorldVec;
				SetCorePosition( GetCorePosition() + tempVec );
				Vector3 moveVec = endPos - GetCorePosition();

				// While the remaining vector still points the segment's way the end is not
				// reached; once it flips the unit snaps onto endPos.
				if( GetUtility.GetDirType((Vector2)nowInfo.nextWorldVec) == GetUtility.GetDirType((Vector2)moveVec) )
				{
					return false;
				}
				SetCorePosition( endPos );

				// More segments queue another move task; otherwise control returns to the main
				// state.
				bool nextFollow = path.Next();
				if( nextFollow )
				{
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, path );
				}
				else
				{
					m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain );
				}
				return true;
			}
		}

		private bool Task_AiStateThrowItem( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool isEvent = ExecuteEvent();
			if( isEvent )
			{
				return true;
			}
			// The first run creates and throws the item and locks the attack animation; later runs
			// wait for the animation to finish, then unlock it.
			if( nExecNum == 1 )
			{
				MatangoStatus m = GetStatus();
				Item item = null;
				if( m_hatena )
				{
					HatenaItem hItem = (HatenaItem)Item.CreateItemCell( BomType.ITEM_TYPE.HATENA, GetCellPosition(), 0 );
					if( hItem != null )
					{
						hItem.SetItemType( m.throwItem );
						hItem.SetItemParam( new Item.Param( m.throwItem ) );
						item = hItem;
					}
				}
				else
				{
					item = Item.CreateItemCell( m.throwItem, GetCellPosition(), 0 );
				}
				// If no item could be created, the throw is abandoned and the main state resumes
				// at once.
				if( item == null )
				{
					m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
					return true;
				}
				item.ThrowRandom( Vector2.zero, 0.5f, 2, 0.5f );
				m_throwItemCount++;
				m_animCtrl.PlayAttack( BomType.DIR_TYPE.NON );
				m_animCtrl.SetLock( true );
				BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_DOKURO_SPITOUT, 0f, 0);
				return false;
			}
			if( !m_animCtrl.IsAnimationFinished( false ) )
			{
				return false;
			}
			m_animCtrl.SetLock( false );
			m_animCtrl.ChangeAnimation(false);

			m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain );
			return true;
		}

		private bool Task_AiStateDead( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this )
			{
				// The first run plays the death animation and turns off collisions; the object is
				// pooled only after the animation ends.
				if( nExecNum == 1 )
				{
					m_animCtrl.PlayDead();
					m_animCtrl.SetLock( true );
					SetCollisionEnableAll( false );
					return false;
				}
				if( !m_animCtrl.IsAnimationFinished( false ) )
				{
					return false;
				}
				DestroyUnitGameObject();
				return true;
			}
		}

		private bool Task_CheckCoolTime( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// The COOL_TIME category stays non-empty until coolTime seconds pass, which
			// Task_AiStateMain checks to gate throws.
			if( fExecSec < GetStatus().coolTime )
			{
				return false;
			}
			return true;
		}
	}
}
