/*
 * Drives a slower grid-walking enemy that wanders cell by cell and now and then releases a timed
 * spark, with the same task layout as the basic spark enemy plus a damage-pause category. Update
 * runs the initialization category alone until it empties, then AI, attack and damage pause in
 * that order. The AI category alternates between Task_AiStateMain, which queues a random one-cell
 * step only while the attack chain is in its first wait, and Task_AiStateMove, which walks that
 * step. The attack chain is only wait, move wait and spark, and the spark plays its sound at half
 * its length but enables damage from 70% of it. Taking damage starts a one-second task that pauses
 * the current move task and resumes it afterwards.
 */
using UnityEngine;
 
namespace Bom
{
  public class SuperSparky : Enemy
  {
    //Animation Controller.
    private EnemyAnimationController	m_animCtrl		  = null;
    /// <summary>
    /// Per-level tuning that GetStatus picks by enemy level; the default array holds one entry.
    /// </summary>
    [SerializeField]
    private SuperSparkyStatus[]					  m_levelStatusList = new SuperSparkyStatus[1];

    //Task parameters.
    private LORBERIA.TaskManager m_taskManager  = new LORBERIA.TaskManager( 10, 50, 1000 );

    //! Task type.
    //---------------------------------------
    private enum TASK_TYPE
    {
      /// <summary>
      /// Category indices for the task manager; Update runs them in this order, with DAMAGE_PAUSE
      /// last in each frame.
      /// </summary>
      INITIALIZE	= 0,
      INPUT,
      AI,
      ATTACK,
      DAMAGE_PAUSE,

      MAX_NUM,
    }

    //! Status.
    //---------------------------------------
    [System.Serializable]
    protected class SuperSparkyStatus
    {
      /// <summary>
      /// Parent of the DamageCollision children switched during a spark; it may be null, in which
      /// case no collision is enabled.
      /// </summary>
      public GameObject		  sparkDamageObject	        = null;
      /// <summary>
      /// Seconds per cell: 0.75 crosses a cell in 0.75 seconds, because each frame moves the
      /// segment vector times deltaTime/speed.
      /// </summary>
      public float        speed                     = 0.75f;
      /// <summary>
      /// Wait before each later spark; the first wait after initialization is three times this, 4.5
      /// seconds with the default.
      /// </summary>
      public float        sparkInterval             = 1.5f;
      /// <summary>
      /// Spark length: the sound plays at 0.75 seconds, damage is on from 1.05 seconds, and the
      /// attack ends at 1.5 seconds with the default.
      /// </summary>
      public float        sparkTime                 = 1.5f;
    }
    
    //! Initialize.
    //---------------------------------------
    protected override void Awake()
    {
      base.Awake();

      //Attack collision disable.
      {
        // Starts with spark damage off before any task runs.
        SetSparkDamageEnable( false );
      }
    }
      
    //! Start.
    //---------------------------------------
    protected override void Start()
    {
      base.Start();
    }

    //! Update.
    //---------------------------------------
    protected override void Update()
    {
      // The lock is reentrant on the same thread, so tasks that lock again while run from Update
      // do not block.
      lock( this )
      {
	      base.Update();

        //Initialized task.
        if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
        {
          // Until initialization succeeds, nothing else runs and the frame ends here.
          m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
          return;
        }

        //ポーズ中は実行しない.
        if( IsPause() )
        {
          // Pause stops the action categories only; initialization keeps being retried.
          return;
        }
        
        //Execute action task.
        for( int nTaskNo = (int)TASK_TYPE.INITIALIZE+1; nTaskNo < (int)TASK_TYPE.MAX_NUM; ++nTaskNo )
        {
          // Runs INPUT, AI, ATTACK and DAMAGE_PAUSE in that order, so a damage pause starts after
          // this frame's AI step has already run.
          m_taskManager.Execute( nTaskNo );
        }
      }
    }


    //! Collision callback.
    //---------------------------------------
    public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
    {
      base.OnUnitCollisionEnter2D( colData );
    }

    //! ゲームユニット.
    //---------------------------------------
    public override void DestroyUnitGameObject()
    {
      // Releases the object through PrefabPool.DestroyReuse; the death task calls this last.
      PrefabPool.DestroyReuse( this.gameObject );
    }
    /// <summary>
    /// Queues Task_Initialize, which is retried every frame until setup succeeds.
    /// </summary>
    public override void	InitGameUnit()
    {
      base.InitGameUnit();

      //初期化処理タスク開始.
      m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize) );
    }
    /// <summary>
    /// Removes the tasks in every category, including any damage pause in progress.
    /// </summary>
    public override void	ResetGameUnit()
    {
      base.ResetGameUnit();

      //Reset task.
      m_taskManager.RemoveAll();
    }
    /// <summary>
    /// Pauses every task along with the base unit.
    /// </summary>
    public override void SetPause( bool enable )
    {
      base.SetPause( enable );

      //Pause all task.
      m_taskManager.PauseAll( enable );
    }

    //! Change directon.
    //---------------------------------------
    protected override bool ChangeCharacterDir( Vector3 dir, bool move=true )
    {
      // The facing animation follows only a reported direction change, while the walk flag and
      // refresh apply on every call, so move false stops the walk animation.
      bool isChanged = base.ChangeCharacterDir( dir, move );

      //Animation.
      if( isChanged && m_animCtrl != null )
      {
	      //State change.
	      m_animCtrl.SetStateDir( dir );
      }
      if( m_animCtrl != null )
      {
	      //State change.
	      m_animCtrl.SetStateWalk( move );

	      //Animation refresh.
	      m_animCtrl.ChangeAnimation();
      }
      return isChanged;
    }

    //--------------------------------------------------------------------
    // @accessor property.
    //--------------------------------------------------------------------
    public override void CallbackCharacterDead( GameUnit killerUnit )
    {
      // Ignores the callback when the death task is already in the AI category, so the base death
      // handling runs only once.
      lock( this )
      {
	      //データ削除.
	      if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, 0, new LORBERIA.TaskManager.Task(Task_AiStateDead) ) )
	      {
	        return;
	      }

	      //基底.
	      base.CallbackCharacterDead( killerUnit );

	      //行動削除.
	      Control( CONTROL_TYPE.DRIVE );
      }
    }
    public override void CallbackCharacterDamage( GameUnit damageUnit )
    {
	    // After the base handling, starts a damage pause if none is running.
	    lock( this )
      {
        //基底.
	      base.CallbackCharacterDamage( damageUnit );

        //Damage pause.
        if( m_taskManager.IsEmpty( (int)TASK_TYPE.DAMAGE_PAUSE ) )
        {
	        // Only one damage pause exists at a time, so hits during a pause neither stack nor
	        // extend it; hits at 0.0 and 0.6 seconds still resume movement at 1.0.
	        m_taskManager.Add( (int)TASK_TYPE.DAMAGE_PAUSE, new LORBERIA.TaskManager.Task( Task_DamagePause ), 1.0f );
        }
      }
    }

    // @override Enemy.
    //---------------------------------------
    public override void SetSpeed( float speed )
    {
      // Non-positive speeds are rejected; Task_AiStateMove stays still at such speeds.
      if( speed <= 0.0f )
      {
	      return;
      }

      // Changes the entry for the current level, so later reads at that level see it.
      GetStatus().speed = speed;
    }
    public override float	GetSpeed()
    {
      return GetStatus().speed;
    }
    public override void	ResetAI()
    {
      // Replaces whatever the AI category holds with a fresh Task_AiStateMain; the attack and
      // damage-pause categories are untouched.
      lock( this )
      {
	      //基底.
	      base.ResetAI();

	      //Resetタスク.
	      m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );

	      //AI始動タスク開始.
	      m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain) );
      }
    }

    // @override Character
    //---------------------------------------
    public override int		GetDefaultMoveFilter()
    {
      return MapCell.STATE_NO_MOVE_BIT.FALL_BLOCK;
    }

    //--------------------------------------------------------------------
    // @AI task.
    //--------------------------------------------------------------------
    //! ステータス取得.
    //---------------------------------------
    protected SuperSparkyStatus	GetStatus()
    {
      //Check Error.
      if( m_levelStatusList.Length == 0 )
      {
	      // An empty level list yields a new default status on each call, so writes such as
	      // SetSpeed are not kept.
	      return new SuperSparkyStatus();
      }

      //Check Status index.
      int nIndex = m_enemyBaseParam.enemyLevel;
      // Clamps the level: with two entries, level -2 uses entry 0 and level 4 uses entry 1.
      if( nIndex < 0 )
      {
	      nIndex = 0;
      }
      else if( m_levelStatusList.Length <= nIndex )
      {
	      nIndex = m_levelStatusList.Length-1;
      }
      return m_levelStatusList[nIndex];
    }

    //! Event.
    //---------------------------------------
    protected bool	ExecuteEvent()
    {  
      // When the kill control is set, all categories, damage pause included, are cleared and only
      // Task_AiStateDead remains; callers then return true.
      if( GetNowControl( CONTROL_TYPE.KILL ) != 0 )
      {
	      //Clear task.
	      m_taskManager.RemoveAll();

	      //Ai dead task.
	      m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateDead ) );
	      return true;
      }
      return false;
    }

    //! Make next move path.
    //---------------------------------------
    protected MapPath	CreateNextMovePath()
    {
      CommonWork  commonWork = BomGameEngine.GetCommonWork();
      Map					map				= commonWork.Map;

      //Get move path.
      MapCell.Position								myPos			= GetCellPosition();
	    Vector3[]     dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
      // The int overload excludes 4, so the start is 0 to 3; the modulo then tries each DIR_LIST
      // direction once, for example 3, 0, 1, 2.
      int						  startIndex  = Random.Range( 0, 4 );
      MapCell               moveCell       = null;
      for( int count=0; count < dirList.Length; ++count )
      {
	      //Random.
	      int index           = (startIndex+count)%dirList.Length;
	      Vector3 nextDirVec  = dirList[index];

        //Set position.
        MapCell.Position  nextPos     = myPos + nextDirVec;
	      MapCell           nextCell    = map.GetCell( nextPos );

	      //Check enable move.
	      if( nextCell == null || !nextCell.IsMoveStatus( GetMoveFilter() ) || nextCell.IsUnit<Enemy>() )
	      {
	        // Rejects cells off the map, cells blocked for this mover, and cells that already hold
	        // an Enemy.
	        continue;
        }

	      //This is goal point.
	      moveCell	= nextCell;
	      break;
      }

      //Next cell is nothing.
      if( moveCell == null )
      {
	      // Null when no neighbour qualifies; the AI tasks treat this as standing still.
	      return null;
      }

      //Create path.
      MapPath nextPath  = new MapPath( map, 10 );
      // A two-point path, current cell then neighbour, so each walk is one cell.
      nextPath.Add( myPos );
      nextPath.Add( moveCell.GetPosition() );

      return nextPath;
    }
    
    //! Set spark attack enable.
    //---------------------------------------
    protected void	SetSparkDamageEnable( bool enable )
    {
      // Works on the current level's spark object; with none assigned, nothing changes.
      SuperSparkyStatus status = GetStatus();
      if( status.sparkDamageObject != null )
      {
	      //Search child.
	      DamageCollision[]  childList = status.sparkDamageObject.GetComponentsInChildren<DamageCollision>();
	      foreach( var child in childList )
	      {
	        // Applies the flag to every DamageCollision found under the object.
	        child.SetCollisionEnable( enable );
        }
      }
    }


    //  Task.
    //---------------------------------------
    //! 初期化処理.
    //---------------------------------------
    private bool	Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // Retried each frame, returning false, until the map exists and the base enemy is
      // initialized and popped.
      lock( this )
      {
	      //Finish check.
	      if( IsInitialized() )	//Finish?
	      {
	        return true;
	      }

	      //Initialize enemy base.
	      CommonWork commonWork = BomGameEngine.GetCommonWork();
	      if( commonWork == null || commonWork.Map == null )
	      {
	        return false;
	      }
	      if( !IsEnemyBaseInitialized() || !IsPoped() )
	      {
		      return false;
	      }

        //Find 2DGameObject.
		GameObject gameObject2d = GetUnitGraphics2DObject();

	      //Get animator.
	      if( m_animCtrl == null )
	      {
	        // The controller is fetched from the 2D graphics object once and cached.
	        m_animCtrl = gameObject2d.GetComponent<EnemyAnimationController>();
	      }

	      //Setup animator.
	      m_animCtrl.ClearState();

	      //Set damage.
	      SetDarkScreenLightEnable( false );
	      // Light and spark damage start off.
	      SetSparkDamageEnable( false );

	      //Draw direction.
	      ChangeCharacterDir( Vector3.down, false );

	      //Ai task.
	      m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );

	      //Attack task.
	      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_Wait ), GetStatus().sparkInterval*3.0f );
	      // The chain is a wait of three intervals, a wait until no move task remains, then the
	      // spark; with no bomb check, the spark can fire next to a bomb.
	      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_MoveWait ) );
	      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_AttackSpark ) );

	      //Initialize finished.
	      InitializeFinished();
	      return true;
      }
    }

    //! 待機.
    //---------------------------------------
    private bool	Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // The wait length arrives through tParam from Add; without it the task finishes on its first
      // run.
      float waitTime = 0.0f;
      if( tParam != null )
      {
	      waitTime = (float)tParam;
      }

      //Event.
      bool isEvent = ExecuteEvent();
      if( isEvent )		//Event work.
      {
	      return true;
      }

      //Check wait time.
      if( fExecSec < waitTime )
      {
	      // Keeps waiting while elapsed seconds are below the wait; with the default interval, the
	      // post-spark wait lasts 1.5 seconds.
	      return false;
      }

      //Finish.
      return true;
    }

    //! Wait enable move.
    //---------------------------------------
    private bool	Task_MoveWait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      //Event.
      bool isEvent = ExecuteEvent();
      if( isEvent )		//Event work.
      {
        return true;
      }

      //Check move task.
      if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ) ) )
      {
	      // Blocks the attack while a Task_AiStateMove remains, so the spark never starts
	      // mid-step.
	      return false;
      }

      return true;
    }
    
    //! Ai state main.
    //---------------------------------------
    private bool	Task_AiStateMain( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // New steps are queued only while the attack chain holds Task_Wait; once the chain moves on
      // to its move wait, the unit finishes its current step and stays still through the spark.
      lock( this )
      {
	      //Event.
	      bool isEvent = ExecuteEvent();
	      if( isEvent )		//Event work.
	      {
	        return true;
	      }

	      //Waiting to attack.
	      if( m_taskManager.IsTaskType( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_Wait ) ) )
	      {

	        //Get move path.
	        MapPath nextPath  = CreateNextMovePath();

	        //Check enable move.
	        if( nextPath != null )
	        {
	          //Move task.
	          m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), nextPath );

	          //Continue.
	          return true;
          }
	      }

	      //Continue.
	      return false;
      }
    }

    //! Ai state move.
    //---------------------------------------
    private bool	Task_AiStateMove( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // Advances one path segment per frame; at the segment end it queues the next AI task with
      // AddNext and returns true to end this one.
      lock( this )
      {
	      //Event.
	      bool isEvent = ExecuteEvent();
	      if( isEvent )		//Event work.
	      {
	        return true;
	      }

        //Check move path.
        if( tParam == null )
	      {
	        //Main.
	        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
	        // A null path goes back to the main state without moving.
	        return true;
        }
        MapPath nextPath  = (MapPath)tParam;

	      //Check cell.
	      MapPath.Info	nowInfo	= nextPath.GetNowInfo();
	      if( nowInfo == null )
	      {
	        //Main.
	        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
	        return true;
        }

	      //Next check.
	      MapPath.Info	nextInfo	= nextPath.GetNextInfo();
	      if( nextInfo != null )
	      {
	        // Before the first movement, a blocked next cell picks a new neighbour; the new path
	        // may be null.
	        if( nExecNum <= 1 )		//Enable change target.
	        {
	          //Check can move.
	          if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) )
	          {
	            //Make new path.
	            MapPath	newNextPath = CreateNextMovePath();

              //Add next move task.
              m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), newNextPath );

              //Target change move.
              return true;
            }
          }
          else if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) )
          {
	          //Reverse cell.
	          nextPath.Reverse();
	          // Once under way, a blocked next cell reverses and restarts the path so the unit
	          // heads back.
	          nextPath.Reset();	//Reverse.

	          //Reset next move task.
	          m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), nextPath );
	          return true;
          }
        }

        //Check exist speed.
        SuperSparkyStatus	statusParam	= GetStatus();
        if( statusParam.speed <= 0.0f )
        {
	        // Does not move when the level speed is zero or negative.
	        return false;
        }

        //Time.
        CommonWork	commonWork	= BomGameEngine.GetCommonWork();
        float deltaTime	= commonWork.GameTimer.GetDeltaTime();
        if( 0.5f <= deltaTime )	//ラグがあり過ぎは動かさない.
        {
	        return false;
        }
        // With speed 0.75 and a 0.015-second frame, each frame covers 2% of the segment.
        Vector3	diffVec		= ( nowInfo.nextWorldVec )*( deltaTime/statusParam.speed );

	      //Rotate sprite direction.
	      ChangeCharacterDir( diffVec, true );

	      //Move.
	      Vector3	goalPos		= nowInfo.coreWorldPos + nowInfo.nextWorldVec;
	      SetCorePosition( GetCorePosition()+diffVec );

	      //Check direction.
	      Vector3	targetVec	= goalPos-GetCorePosition();
	      // A remainder still pointing along the segment means the goal is not yet reached; moving
	      // down toward y 2 from y 2.03 still leaves a downward remainder.
	      if( GetUtility.GetDirType( nowInfo.nextWorldVec ) == GetUtility.GetDirType( targetVec ) )
	      {
	        return false;
        }

	      //Goal position.
	      SetCorePosition( goalPos );

        //Goal.
        bool isFinish	= nextPath.Next();
	      // After the snap to the goal, the result of Next chooses between walking the path again
	      // and returning to the main state.
	      if( isFinish )
	      {
	        //Next move task.
	        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), nextPath );
        }
	      else
	      {
	        //Main.
	        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
        }
        return true;
      }
    }

    //! Attack.
    //---------------------------------------
    private bool	Task_AttackSpark( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      //Set animation.
      {
	      if( nExecNum == 1 )
	      {
          //Animation.
          if( m_animCtrl != null )
          {
	          // The first run starts the locked attack animation, the dark-screen light and the
	          // charge sound, all only when a controller exists, then waits a frame.
	          m_animCtrl.PlayAttack( BomType.DIR_TYPE.NON, string.Empty );
	          m_animCtrl.SetLock( true );
	          SetDarkScreenLightEnable( true );

            //SE.
            BomGameEngine.GetInstance().GetSoundEngine().Play(
	            USnd.USndDefine.LabelString.SE_SPARK_TAME,
	            0, 0
            );
          }

	        return false;
        }
      }

      //Get status.
      SuperSparkyStatus status = GetStatus();
      
      //Check start (SE).
      {
	      // Local data marks that the spark sound has played, so it plays once per attack.
	      if( m_taskManager.GetLocalData( tThis ) == null )
	      {
	        float sparkStartTiming = status.sparkTime*0.5f;
	        if( sparkStartTiming <= fExecSec )
	        {
	          m_taskManager.SetLocalData( tThis, true );

	          //SE.
	          BomGameEngine.GetInstance().GetSoundEngine().Play(
	            USnd.USndDefine.LabelString.SE_SPARK_02,
	            0, 0
	          );
          }
        }
      }
      
      //Check start (Attack).
      {
	      // Unlike the sound, this check has no flag, so damage is enabled again on every frame
	      // from 70% of sparkTime onward; with 1.5 seconds, that is from 1.05 seconds.
	      float sparkStartTiming = status.sparkTime*0.7f;
	      if( sparkStartTiming <= fExecSec )
	      {
	        //Enable spark.
	        SetSparkDamageEnable( true );
        }
      }

      //End.
      if( fExecSec < status.sparkTime )
      {
	      // Keeps running until the full sparkTime has passed.
	      return false;
      }

      //Animation.
      if( m_animCtrl != null )
      {
        // Releases the animation lock from the first run and refreshes the animation.
        m_animCtrl.SetLock( false );
        m_animCtrl.ChangeAnimation( false );
      }

      //Isolated enemies.
      SetSparkDamageEnable( false );
      // Spark damage and the light are turned off together.
      SetDarkScreenLightEnable( false );

      //Waiting to attack.
      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_Wait ), status.sparkInterval );
      // The re-added chain begins with a single-interval wait, so later cycles wait 1.5 seconds
      // with the default instead of 4.5.
      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_MoveWait ) );
      m_taskManager.Add( (int)TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task( Task_AttackSpark ) );

      //End.
      return true;
    }

    //! Ai state dead.
    //---------------------------------------
    private bool	Task_AiStateDead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // The first run turns off spark damage and all collisions and starts the locked death
      // animation; later runs wait for it to finish before releasing the object.
      lock( this )
      {
	      //最初.
	      if( nExecNum == 1 )
	      {
	        //Destroy spark.
	        SetSparkDamageEnable( false );

	        //Animation.
	        m_animCtrl.PlayDead();
	        m_animCtrl.SetLock( true );

	        //Collision disable.
	        SetCollisionEnableAll( false );

	        return false;
        }

	      //最終.
	      //Animation.
	      if( !m_animCtrl.IsAnimationFinished() )
	      {
	        return false;
        }

	      //Destroy unit.
	      DestroyUnitGameObject();
	      return true;
      }
    }
    //! Damage pause.
    //---------------------------------------
    private bool	Task_DamagePause( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
    {
      // tParam holds the pause length in seconds, which CallbackCharacterDamage sets to 1.0.
      lock( this )
      {
        //パラメータ無し.
        if( tParam == null )
        {
	        // Without a length, the pause ends at once.
	        return true;
        }

        //最初にAIを停止.
        if( nExecNum == 1 )
        {
	        //AI取得.
	        LORBERIA.TaskManager.ID taskId =
      	    m_taskManager.GetTaskId( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), 0 );
	        // Only a Task_AiStateMove is paused; if none exists when the hit lands, the task just
	        // waits out the time.
	        if( taskId != null )
	        {
	          m_taskManager.Pause( taskId );
	          // The paused task's ID is kept as local data so that exactly that task is resumed
	          // later.
	          m_taskManager.SetLocalData( tThis, taskId );
	        }
        }

        //Check time.
        float waitTime = (float)tParam;
        // Holds the pause until the set seconds have passed.
        if( fExecSec < waitTime )
        {
	        return false;
        }

        //AI再開.
        System.Object localData = m_taskManager.GetLocalData( tThis ); 
        if( localData != null )
        {
	        LORBERIA.TaskManager.ID taskId = (LORBERIA.TaskManager.ID)localData;
	        // Resumes the move task paused on the first run.
	        m_taskManager.Pause( taskId, false );
        }

        //Finish.
        return true;
      }
    }
  }
}
