/*
 * Drives an enemy that walks the map one cell at a time, keeping its heading and turning only when
 * the way ahead is closed. Behaviour lives in a LORBERIA.TaskManager: Update runs the INITIALIZE
 * category alone until it empties, then, unless paused, executes the remaining TASK_TYPE
 * categories in order each frame. Task_AiStateMain picks the next cell and queues
 * Task_AiStateMove, which slides the unit there and then either queues itself again or hands back
 * for a new choice. Any task that calls ExecuteEvent can switch the unit to its death sequence.
 */
using UnityEngine;

// ゲームボム用の名前空間
namespace Bom
{
	/// <summary>
	/// 敵キャラクター［Pass].
	/// <summary>
	public class Pass : Enemy
	{
		/// <summary>
		/// 敵のレベズールごとのステータス構造体
		/// </summary>
		[System.Serializable]
		protected class PassStatus
		{
			/// <summary>
			/// Seconds per cell at m_speedRatio 1, used as the divisor in Task_AiStateMove; larger
			/// values mean a slower enemy.
			/// </summary>
			public float		speed = 1.0f;	//指定速度
			public float		highSpeedRatio = 1.3f;	// 高速化モード間の速度倍率
			public int			highSpeedSpeedLevelMax = 3;	// 高速化モードで基準にするプレイヤーのスピードレベルの上限
			/// <summary>
			/// Length of the Task_Wait that Task_AiStateMain queues before a step whose direction
			/// differs from the current cell facing.
			/// </summary>
			public float		moveWaitTime = 1.0f;	//進む方向が変わる際に待機する時間(秒単位)
		}
		
		/// <summary>
		/// 敵のタスク種別用列挙型
		/// <summary>
		private enum TASK_TYPE
		{
			/// <summary>
			/// Update runs INITIALIZE alone, then the members from INPUT up to MAX_NUM in
			/// declaration order; MAX_NUM must stay last because it is the loop bound.
			/// </summary>
			INITIALIZE,
			INPUT,      // 入力
			HI_SPEED_MODE,	// 指定時間だけ速くなるモード
			AI,         // AI思考
			MAX_NUM,    // 種別数
		}
		
		private EnemyAnimationController m_animCtrl = null;
		/// <summary>
		/// One status entry per enemy level, set in the Inspector; GetStatus clamps the level into
		/// this array.
		/// </summary>
		[SerializeField]
		private PassStatus []m_levelStatusList = new PassStatus[1];
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );
		// 移動速度比
		private float m_speedRatio = 1.0f;

		//----.Unity用.-----
		/// <summary>
		/// プレイヤーが開始する最初のタイミングで１回よばれる初期化関数.
		/// <summary>
		protected override void Awake()
		{
			base.Awake();
			// Task_Initialize で初期化する
		}

		/// <summary>
		/// 初めて動作する最初のタイミングで１回よばれる初期化関数.
		/// <summary>
		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// [Unity]アプリ起動から毎フレームよばれるupdate関数.
		/// <summary>
		protected override void Update()
		{
			lock(this){
			// とりあえず基底クラスのupdate関数を実行
			base.Update();

			// すべてのタスクを消化
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				// While an INITIALIZE task remains, only it runs and the pause check is never
				// reached, so Task_Initialize keeps retrying until it returns true.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
				return;
			}
			
			if( IsPause() )
			{
				return;
			}
			
			// 入力タスク開始
			for( int i=(int)TASK_TYPE.INPUT; i<(int)TASK_TYPE.MAX_NUM; i++ ){
				// Executes each category from INPUT onward once per unpaused frame.
				m_taskManager.Execute( i );
			}
			}
		}
		/// <summary>
		/// [Unity][OnTriggerEnter2D][OnCollisionEnter2D]通知.
		/// 当たり判定を通知.
		/// <summary>
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
		{
			base.OnUnitCollisionEnter2D(colData);
		}


		//----.各個データ.----
		/// <summary>
		/// ユニットが破棄されるときにオブジェクトをリセットしてプールに戻す.
		/// <summary>
		public override void DestroyUnitGameObject()
		{
			// このオブジェクトを再利用できるようにして PrefabPool に返す
			PrefabPool.DestroyReuse( this.gameObject );
		}
		
		/// <summary>
		/// ゲームユニット初期化処理.
		/// <summary>
		public override void InitGameUnit()
		{
			// Queues Task_Initialize, which Update then runs alone each frame until it succeeds.
			base.InitGameUnit();
			
			// 初期化を実行する
			// 初期化を実行するタスクを保存する
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize) );
		}
		
		/// <summary>
		/// ゲームユニットリセット処理.
		/// <summary>
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			// 全てのタスクを破棄する
			m_taskManager.RemoveAll();
			// Clearing all tasks and the speed ratio lets a pooled instance start over cleanly.
			m_speedRatio = 1.0f;
		}


		//----.制御.----
		/// <summary>
		/// 動作・表示を一時停止する.
		/// </summary>
		public override void SetPause( bool enable )
		{
			base.SetPause( enable );
			// すべてのタスクのポーズ
			m_taskManager.PauseAll( enable );
		}
		
		/// <summary>
		/// キャラクターの向きを変更して、向いている方向へ移動。
		/// </summary>
		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true )
		{
			// The direction animation changes only when the base reports a new facing, but the
			// walk flag and animation refresh run on every call, so move false shows a standing
			// pose.
			bool isChanged = base.ChangeCharacterDir( dir, move );
			
			if( isChanged && m_animCtrl != null ){
				m_animCtrl.SetStateDir( dir );
			}

			// 向く方向が0なら未移動(静止)と見なす
			if( m_animCtrl != null ){
				m_animCtrl.SetStateWalk( move );
				m_animCtrl.ChangeAnimation( true );
			}

			return isChanged;
		}

		/// <summary>
		/// キャラクター死亡が申請されたのでリアクションする.
		/// </summary>
		public override void CallbackCharacterDead( GameUnit killerUnit )
		{
			// The lock plus the check for an already queued Task_AiStateDead make a repeated death
			// report do nothing; otherwise the KILL control is raised, and ExecuteEvent in the
			// next running task switches to the death sequence.
			lock(this){
			// 倒される処理は 2 個同時は起こせない
			if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateDead) ) ){
				return ;
			}

			// まず基底クラスの死亡処理
			base.CallbackCharacterDead( killerUnit );
			// キャラクター独自の死亡演出を開始する。
			Control( (int)Character.CONTROL_TYPE.KILL );
			}
		}


		//----.能力.----
		/// <summary>
		/// 速度設定
		/// </summary>
		public override void SetSpeed( float speed )
		{
			// Zero or negative speeds are ignored because Task_AiStateMove divides by speed; the
			// value is stored in the current level's status entry.
			if( speed <= 0.0f ){
				return;
			}
			PassStatus status = GetStatus();
			status.speed = speed;
		}
		
		/// <summary>
		/// 速度取得
		/// </summary>
		public override float GetSpeed()
		{
			PassStatus status = GetStatus();
			return	status.speed;
		}


		//----.AI.----
		/// <summary>
		/// AI をリセット.
		/// </summary>
		public override void ResetAI()
		{
			// Only the AI queue is rebuilt, starting again from Task_AiStateMain.
			lock(this){
			// [記憶]AI状態をリセットする
			base.ResetAI();

			// タスクもリセット
			m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
			// Aiを開始する
			m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain) );
			}
		}
	
		/// <summary>
		/// [Protected]自キャラクターのステータスを取得
		/// <summary>
		protected PassStatus GetStatus()
		{
			// 保存してあるステータスが無かったら
			if( m_levelStatusList.Length==0 ){
				return new PassStatus();
			}
			// 設定上のレベルが最大数を超えている場合は最大数にする
			int enemyLevel = m_enemyBaseParam.enemyLevel;
			// Out-of-range levels clamp to the ends: with two entries, level 4 uses index 1 and
			// level -1 uses index 0.
			if( enemyLevel < 0 ){
				enemyLevel = 0;
			}else if( m_levelStatusList.Length <= enemyLevel ){
				enemyLevel = m_levelStatusList.Length-1;
			}
			return m_levelStatusList[enemyLevel];
		}
		
		/// <summary>
		/// [Protected]ゲーム進行イベントを実行
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		protected bool ExecuteEvent()
		{
			// 死ぬモード
			if( GetNowControl(Character.CONTROL_TYPE.KILL) != 0 ){
				// すべてのタスクを破棄して
				m_taskManager.RemoveAll();
				// 死ぬタスク
				m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateDead) );

				// Callers return true on this result, since every task has just been removed and
				// only the death task remains.
				return true;
			}
			return false;
		}

		/// <summary>
		/// [Protected]次の移動経路を作成.
		/// <summary>
		protected MapPath CreateNextMovePath()
		{
			// 自分の座標
			CommonWork work		= BomGameEngine.GetCommonWork();
			Map mapCtrl			= work.Map;
			MapCell.Position pos = GetCellPosition();
			

			// 移動する方角
			// 自分から見た場合の各方向
			int i;
			// Candidates relative to the facing, tried in order: forward, the two quarter turns,
			// then back. Facing up (0,1) gives (0,1), (1,0), (-1,0), (0,-1).
			Vector3	[]dirList = new Vector3[4];
			{
				// 前
				Vector3 charaDir = GetCharacterDir();
				dirList[0] = charaDir;
				// 左
				dirList[1] = new Vector3( charaDir.y, -charaDir.x, 0 );
				// 右
				dirList[2] = new Vector3( -charaDir.y, charaDir.x, 0 );
				// 後
				dirList[3] = new Vector3( -charaDir.x, -charaDir.y, 0 );
			}

			// 移動できる方向を探す
			MapCell moveCell = null;
			for( i=0; i<4; i++ ){
				Vector3 dir = dirList[i];
				// その方向のセルを取得
				MapCell.Position nextPos = pos + dir;
				MapCell nextCell = mapCtrl.GetCell( nextPos );
				// Skips cells off the map, cells impassable with the move filter, and cells
				// holding an Enemy; the first free candidate wins, so the unit keeps its heading
				// while it can and reverses only as a last resort.
				if( nextCell == null || !nextCell.IsMoveStatus( GetMoveFilter() ) || nextCell.IsUnit<Enemy>() ){
					continue;
				}
				// 移動できる候補が見つかったので保存
				moveCell = nextCell;
				break;
			}
			// 移動できーへん
			if( moveCell == null ){
				return null;
			}

			// 移動できる方向が見つかったので移動する
			MapPath movePath = new MapPath( mapCtrl, 10 );
			// The path has two points, the current cell and the chosen neighbour, so each move
			// covers one cell before planning again.
			movePath.Add( pos );	// 今いる座標を始点に
			movePath.Add( moveCell.GetPosition() );
			return	movePath;
		}
		
		//----.非公開処理(タスク).----
		
		/// <summary>
		/// 初期化ができるか１回試して、初期化済みならタスクを抜ける.
		/// <summary>
		/// @retval true 初期化完了してる
		/// @retval false まだ初期化でけへん
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock(this){
			if( IsInitialized() ){
				return true;
			}

			CommonWork work	= BomGameEngine.GetCommonWork();
			// Returns false to retry next frame until the map exists and the base enemy is
			// initialized and popped.
			if( work==null || work.Map==null ){
				return false;
			}
			if( !IsEnemyBaseInitialized() || !IsPoped() ){
				return false;
			}
			
			GameObject graphicsObj = GetUnitGraphics2DObject();
			
			if( m_animCtrl == null ){
				m_animCtrl = graphicsObj.GetComponent<EnemyAnimationController>();
			}
			m_animCtrl.ClearState();
			
			// 初期は下向き
			ChangeCharacterDir(Vector3.down, false);
			
			// タスク追加
			m_taskManager.Add( (int)TASK_TYPE.AI,	new LORBERIA.TaskManager.Task(Task_AiStateMain) );

			// 初期化完了
			InitializeFinished();

			// The animation controller is fetched once and kept across pool reuse; the unit starts
			// facing down without walking, with Task_AiStateMain queued.
			return true;
			}
		}
		
		/// <summary>
		/// 指定時間待機.
		/// <summary>
		/// @param tParam float 待機時間
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			float waitTime = 0.0f;
			if( tParam != null ){
				waitTime = (float)tParam;
			}
			
			// 死亡イベントとか開始するか？
			bool res = ExecuteEvent();
			if( res ){
				return true;
			}
			
			// With tParam 1.0 the task stays pending until fExecSec reaches 1.0; a null tParam
			// means 0 and finishes on the first run unless a death event takes over.
			if( fExecSec < waitTime ){
				return	false;
			}
			
			return	true;
		}
		
		/// <summary>
		/// AI支配:通常状態:移動先決定.
		/// <summary>
		private bool Task_AiStateMain( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock(this){
			// 死亡イベントとか開始するか？
			bool isProcessed = ExecuteEvent();
			if( isProcessed ){
				return	true;
			}

			// 移動経路を作成
			MapPath movePath = CreateNextMovePath();
			// When the chosen step's direction differs from the current cell facing, a
			// moveWaitTime Task_Wait is queued ahead of the move, so the unit pauses at every
			// turn. If no neighbour is open, returning false retries next frame.
			if( movePath != null ){
				// 移動可能方向が前回と違った場合は項点で悩んでいる可能性があるので停止させる
				if( movePath.GetNowInfo().nextCellVec != GetCharacterCellDir() ){
					m_taskManager.Add( (int)TASK_TYPE.AI,		new LORBERIA.TaskManager.Task(Task_Wait), GetStatus().moveWaitTime );
				}
				m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), movePath );
				return	true;
			}
			return false;
			}
		}
		
		/// <summary>
		/// AI支配:移動状態:移動.
		/// @note 移動できる時間を float数値で積分して足して、float の長整数値(動かせる移動量)を超えた時に
		/// int の整数値(実際に動かす単位)に加算して、float 側から増えた時間分を引く
		/// <summary>
		private bool Task_AiStateMove( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock(this){
			// 自分の座標
			CommonWork work		= BomGameEngine.GetCommonWork();
			// Without a player the task stays pending and does nothing this frame.
			if( work.Player == null ){
				// プレイヤー消えたなら行動終了
				return	false;
			}

			// 死亡イベントとか開始するか？
			bool isProcessed = ExecuteEvent();
			if( isProcessed ){
				return	true;
			}

			// 移動経路を作成していなかったら
			if( tParam == null ){
				// 前回の状態に戻って新しい経路計算しなおしてもらう
				m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain) );

				return	true;
			}
			MapPath movePath = (MapPath)tParam;
			MapPath.Info moveInfo = movePath.GetNowInfo();
			if( moveInfo == null ){
				// 前回の状態に戻って新しい経路計算しなおしてもらう
				m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain) );

				return	true;
			}

			var nextInfo = movePath.GetNextInfo();
			// On a task's first run, a blocked next cell triggers a fresh route from the current
			// cell. On later runs, when the unit is already moving, a blocked next cell or one
			// holding more than one Enemy reverses the path so the unit heads back toward the cell
			// it came from.
			if( nextInfo != null ){
				// １周目
				if( nExecNum <= 1 ){
					// 歩けなくなったら引き返さず回り道の経路作成
					if( !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){
						MapPath rerouteMovePath = CreateNextMovePath();
						m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), rerouteMovePath );
						// If CreateNextMovePath finds nothing, the queued task receives a null
						// path and hands control back to Task_AiStateMain.
						return true;
					}
				}else{
					// 歩けない場所か、他の敵がいる場所だったら引き返す
					bool isStopCell = (
								!nextInfo.cell.IsMoveStatus( GetMoveFilter() )
							||	(nextInfo.cell.GetUnitNum<Enemy>() > 1)
						);
					// 歩けなくなったから引き返す
					if( isStopCell ){
						// 逆走できるように移動経路の向きを逆転しておく
						movePath.Reverse();
						// 経路と動く位置とのずれを直しておく
						movePath.Reset();
						// 新しく移動経路取得するのではなく、
						// 座標ぴったりから移動確認まで詳しくやるために移動中タスクに差し替え
						m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), movePath );
						return	true;
					}
				}
			}

			// 目標速度が 0 以下
			PassStatus status = GetStatus();
			// Guards the division by speed below.
			if( status.speed <= 0.0f ){
				return	false;
			}
			
			// ゲームが一時停止中・時間未経過ならセルを移動しない
			float delta = work.GameTimer.GetDeltaTime();
			// A frame delta of 0.5 seconds or more moves nothing on that frame.
			if(0.5f <= delta){
				return false;
			}

			// フレームレートを考慮した移動量
			Vector3 moveVal = moveInfo.nextWorldVec * ((float)delta * m_speedRatio / status.speed) ;

			// 次に移動するならその方向を向かせる
			ChangeCharacterDir( moveVal );
			
			// 初期位置
			Vector3 firstPos = moveInfo.coreWorldPos + moveInfo.nextWorldVec;

			// 移動する
			SetCorePosition( GetCorePosition() + moveVal );
			
			// 目標地点の経過を確認
			Vector3 rp = firstPos - GetCorePosition();
			// Each step is nextWorldVec * delta * m_speedRatio / speed, so one cell takes speed /
			// m_speedRatio seconds. While the remaining vector to the target still points the same
			// way as the step, the unit keeps going; once it flips, for example from (0.02,0) to
			// (-0.01,0), the position snaps onto the target.
			if( GetUtility.GetDirType(moveInfo.nextWorldVec)==GetUtility.GetDirType(rp) ){
				// ラグでめりこんだ判定とかしないので次にとべー
				return	false;
			}
			// 終点に達したのでぴったりの座標まで補正
			SetCorePosition( firstPos );
			
			// 次に背も移動できるか確認
			bool res = movePath.Next();
			// Next advances the path. If a segment remains, the same path is queued again through
			// AddNext; otherwise Task_AiStateMain chooses the next step.
			if( res ){
				// 移動しようとする
				m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), movePath );
			}else{
				// 移動先が存在しない場合は移動先決定状態に戻ってもう一回
				m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMain) );
			}

			return	true;
			}
		}

		/// <summary>
		/// [Task]倒される演出の開始から終了を待つ.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_AiStateDead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock(this){
			// First run starts the locked death animation and turns off all collisions; later runs
			// wait for the animation to finish, then return the object to the pool.
			if( nExecNum==1 ){
				m_animCtrl.PlayDead();
				m_animCtrl.SetLock( true );
				// 他のユニットに当たらないように当たり判定を切る
				SetCollisionEnableAll( false );
				return false;
			}
			if( !m_animCtrl.IsAnimationFinished(false) ){
				return false;
			}
			
			// ユニットを破棄してPrefabPoolに戻す
			DestroyUnitGameObject();
			
			return true;
			}
		}

		/// <summary>
		/// [Task]高速化モードタスク.
		/// <summary>
		/// @param tParam float 高速化時間(秒単位)( nullの場合は何もしない )
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_HighSpeedMode( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 処理ができない場合
			if( tParam == null ){
				return true;
			}
			
			if( nExecNum==1 ){
				Player player	= BomGameEngine.GetCommonWork().Player;
				if( player == null ){
					return true;
				}
				
				PassStatus status	= GetStatus();
				float ratio = 1.0f;
				if( status.highSpeedSpeedLevelMax < player.GetStatusData().speedLevel ){
					ratio = status.speed / player.GetMoveSpeed( status.highSpeedSpeedLevelMax );
				}else{
					ratio = status.speed / player.GetMoveSpeed();
				}
				m_speedRatio = ratio * status.highSpeedRatio;
			}
			
			// 高速化する時間
			float standbyTime = (float)tParam;
			if( fExecSec < standbyTime ){
				return	false;
			}
			
			m_speedRatio = 1.0f;
			
			return	true;
		}
	}
}
