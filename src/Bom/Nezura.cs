/*
 * Drives an enemy that wanders the tile map one cell at a time and, when the player lines up with
 * it within attack range, charges along that row or column with its damage hitbox switched on. All
 * behaviour runs as tasks in a LORBERIA.TaskManager split by TASK_TYPE. Update runs INITIALIZE
 * alone until it empties, then, unless paused, executes every other category each frame, so the AI
 * queue (waiting, moving) and the ATTACK queue (colour, sound, hitbox) advance side by side. Tasks
 * return false to stay pending and true to finish. Any task calling ExecuteEvent can switch the
 * unit to its death sequence.
 */
using UnityEngine;

// ゲームボム用の名前空間
namespace Bom
{
	/// <summary>
	/// 敵キャラクター［Nezura］(ネズラ).
	/// <summary>
	public class Nezura : Enemy
	{
		/// <summary>
		/// 敵のレベズールごとのステータス構造体
		/// </summary>
		[System.Serializable]
		protected class NezuraStatus
		{
			/// <summary>
			/// Root object whose child DamageCollision components SetDamageEnable switches; when
			/// null, damage switching does nothing.
			/// </summary>
			public GameObject	damageObject;	//ダメージポイントのゲームオブジェクト
			/// <summary>
			/// Seconds needed to cross one cell at m_speedRatio 1, because Task_AiStateMove scales
			/// each step by delta / speed; a larger value means a slower enemy.
			/// </summary>
			public float		speed = 1.0f;	//指定速度
			public float		attackWaitTime = 1.0f;	//攻撃する前に待機する時間(秒単位)
			public float		coolTime = 0.5f;	//硬直時間(秒単位)
			/// <summary>
			/// Compared against Length() of the cell offset to the player in Task_AiStateMain
			/// before a charge is considered.
			/// </summary>
			public int			attackRange = 99;	//攻撃できる距離(マップ単位)
			/// <summary>
			/// Copied into m_speedRatio for a charge, which divides the time per cell: with speed 1
			/// and ratio 5 a cell takes 0.2 seconds.
			/// </summary>
			public float		chargeSpeedRatio = 5.0f;
		}
		private EnemyAnimationController m_animCtrl = null;
		/// <summary>
		/// One entry per enemy level, set in the Inspector; GetStatus clamps the level into this
		/// array.
		/// </summary>
		[SerializeField]
		private NezuraStatus []m_levelStatusList = new NezuraStatus[1];
		/// <summary>
		/// Holds every queued task of this unit, keyed by TASK_TYPE; ResetGameUnit and a death
		/// event clear it completely.
		/// </summary>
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
				// While an INITIALIZE task remains, only it runs and the pause check below is
				// never reached, so Task_Initialize keeps retrying every frame until it returns
				// true.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
				return;
			}

			if( IsPause() )
			{
				return;
			}


			// Runs INPUT through COOL_TIME in enum order on each unpaused frame, so the AI and
			// ATTACK queues both progress within the same frame.
			for( int i=(int)TASK_TYPE.INPUT; i<(int)TASK_TYPE.MAX_NUM; i++ ){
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
			// Damage starts off, and the IsEmpty guard keeps repeated calls from stacking several
			// Task_Initialize entries.
			base.InitGameUnit();
			// 攻撃判定をなくしておく
			SetDamageEnable(false);

			// 初期化を実行する
			// 初期化を実行するタスクを保存する
			if( m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ){
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize) );
			}
		}
		
		/// <summary>
		/// ゲームユニットリセット処理.
		/// <summary>
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			// 全てのタスクを破棄する
			m_taskManager.RemoveAll();
			// Restores normal speed in case the unit was reset mid-charge, when m_speedRatio still
			// held chargeSpeedRatio.
			m_speedRatio = 1.0f;
		}


		//----.制御.----
		/// <summary>
		/// 動作・表示を一時停止する.
		/// </summary>
		public override void SetPause( bool enable )
		{
			// Tasks are paused along with the base pause state that Update checks.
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
			// walk flag and animation refresh run on every call, so passing move false, as on
			// spawn and when turning toward the player, shows a standing pose.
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
			// The lock plus the check for an already queued Task_AiStateDead make a second death
			// report do nothing; otherwise the KILL control is raised, and the next task that
			// calls ExecuteEvent switches to the death sequence.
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
			// Zero or negative speeds are ignored because Task_AiStateMove divides by speed. The
			// value is written into the status entry for the current level, so every later
			// GetStatus at this level sees it.
			if( speed <= 0.0f ){
				return;
			}
			NezuraStatus status = GetStatus();
			status.speed = speed;
		}
		
		/// <summary>
		/// 速度取得
		/// </summary>
		public override float GetSpeed()
		{
			NezuraStatus status = GetStatus();
			return	status.speed;
		}


		//----.AI.----
		/// <summary>
		/// AI をリセット.
		/// </summary>
		public override void ResetAI()
		{
			// Only the AI queue is replaced with a fresh Task_AiStateMain; ATTACK and COOL_TIME
			// tasks keep running.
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
		/// [Protected]自ネズラのステータスを取得
		/// <summary>
		protected NezuraStatus GetStatus()
		{
			// 保存してあるステータスが無かったら
			if( m_levelStatusList.Length==0 ){
				// With no configured levels, a status holding the field defaults is returned.
				return new NezuraStatus();
			}
			// 設定上のレベルが最大数を超えている場合は最大数にする
			int enemyLevel = m_enemyBaseParam.enemyLevel;
			// Out-of-range levels clamp to the ends: with three entries, level 5 uses index 2 and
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

				// Callers return true on this result and do nothing more, since every queued task
				// has just been removed and the death task is the only one left.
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
			
			Vector3	[]dirList	= BomType.GAME_BASE_PARAM.DIR_LIST;
			// 向く方向をランダムにするために、最初に確認しておくセルをランダムに絞る
			int firstNum = Random.Range(0, 4);
			// 移動できる方向を探す
			MapCell moveCell = null;
			// firstNum sets where the scan starts and the modulo wraps it: with firstNum 2 and
			// four directions the order checked is 2, 3, 0, 1, which randomizes the wander
			// direction.
			for( int i=0; i<dirList.Length; i++ ){
				// 方向リストをぐるっと回して、ランダムで切った最初から確認していく
				int id = (firstNum + i) % dirList.Length;
				Vector3 dir = dirList[id];
				// その方向のセルを取得
				MapCell.Position nextPos = pos + dir;
				MapCell nextCell = mapCtrl.GetCell( nextPos );
				// Cells off the map, not passable with this unit's move filter, or already holding
				// an Enemy are skipped.
				if( nextCell == null || !nextCell.IsMoveStatus( GetMoveFilter() ) || nextCell.IsUnit<Enemy>() ){
					continue;
				}
				// 移動できる候補が見つかったので保存
				moveCell = nextCell;
				// 今の方向じゃなかったらこのまま採用する
				if( dir != -GetCharacterDir() ){
					// A free cell opposite the current facing is kept only as a fallback; the loop
					// keeps looking and any later free cell replaces it, so the enemy turns back
					// only when no other neighbour is open.
					break;
				}
			}
			// 移動できーへん
			if( moveCell == null ){
				return null;
			}

			// 移動できる方向が見つかったので移動する
			MapPath movePath = new MapPath( mapCtrl, 10 );
			movePath.Add( pos );	// 今いる座標を始点に
			movePath.Add( moveCell.GetPosition() );
			return	movePath;
		}
		
		/// <summary>
		/// [Protected]指定方向の一直線の移動経路を作成.
		/// <summary>
		protected MapPath CreateLineMovePath( Vector3 dir )
		{
			// 自分の座標
			CommonWork work		= BomGameEngine.GetCommonWork();
			Map mapCtrl			= work.Map;

			MapPath movePath = new MapPath( mapCtrl, 10 );
			
			MapCell cell = mapCtrl.GetCell( GetCellPosition() );
			// Returns null when the unit's own cell cannot be found on the map.
			if( cell == null ){
				return null;
			}
			movePath.Add( cell.GetPosition() );	// 今いる座標を始点に

			// 移動できる方向が見つかったので移動する
			while( true ){
				// Extends the path cell by cell until the next cell is off the map or impassable;
				// no IsUnit<Enemy> check is made here. With two open cells ahead and a wall after
				// them, the path holds three points.
				MapCell moveCell = mapCtrl.GetCell( cell.GetPosition() + dir );
				if( moveCell == null || !moveCell.IsMoveStatus( GetMoveFilter() ) ){
					break;
				}
				movePath.Add( moveCell.GetPosition() );
				cell = moveCell;
			}
			return	movePath;
		}
		
		/// <summary>
		/// [Protected]ダメージポイントのコリジョンを切り替える.
		/// <summary>
		protected void SetDamageEnable( bool enable )
		{
			// Uses the damageObject of the current level's status and switches every
			// DamageCollision beneath it.
			NezuraStatus status = GetStatus();
			// 攻撃判定を切り替える
			if( status.damageObject != null ){
				var colList = status.damageObject.GetComponentsInChildren<DamageCollision>();
				foreach( var col in colList ){
					col.SetCollisionEnable( enable );
				}
			}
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
			// Returns false to retry next frame until the shared work and its map exist and the
			// base enemy is initialized and popped.
			if( work==null || work.Map==null ){
				return false;
			}
			
			if( !IsEnemyBaseInitialized() || !IsPoped() ){
				return false;
			}
			
			GameObject graphicsObj = GetUnitGraphics2DObject();
			
			// The animation controller is looked up once and kept, so a pooled instance reuses it;
			// ClearState then wipes animation state left from earlier use.
			if( m_animCtrl == null ){
				m_animCtrl = graphicsObj.GetComponent<EnemyAnimationController>();
			}
			m_animCtrl.ClearState();
			
			// 初期は下向き
			ChangeCharacterDir(Vector3.down, false);
			
			// タスク追加
			m_taskManager.Add( (int)TASK_TYPE.AI,		new LORBERIA.TaskManager.Task(Task_AiStateMain) );
			// The COOL_TIME entry receives 3.0 as tParam, which overrides status.coolTime in
			// Task_CoolTime.
			m_taskManager.Add( (int)TASK_TYPE.COOL_TIME,new LORBERIA.TaskManager.Task(Task_CoolTime), 3.0f );

			// 初期化完了
			InitializeFinished();
			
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
			// means 0 and finishes on the first run, unless a death event takes over first.
			if( fExecSec < waitTime ){
				return	false;
			}
			
			return	true;
		}
		
		/// <summary>
		/// [Task]攻撃中ではない間待機.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_WaitAttack( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.ATTACK ) ){
				return	false;
			}
			
			return	true;
		}
		
		/// <summary>
		/// [Task]色を変更.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_SetColor( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// A null parameter finishes the task without changing anything; otherwise the boxed
			// Color is applied in one run.
			if( tParam == null ){
				return true;
			}
			Color color = (Color)tParam;
			
			SetGraphicsColor( color );
			
			return	true;
		}
		
		/// <summary>
		/// [Task]SEを鳴らす.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_PlaySound( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// The sound label arrives as a string through tParam and is played once.
			if( tParam == null ){
				return true;
			}
			string label = (string)tParam;
			
			BomGameEngine.GetInstance().GetSoundEngine().Play( label, 0.0f, 0 );
			
			return	true;
		}
		
		/// <summary>
		/// [Task]移動速度比を変更.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_SetMoveSpeedRatio( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// The ratio is applied in one run and takes effect on the next step of
			// Task_AiStateMove.
			if( tParam == null ){
				return true;
			}
			float ratio = (float)tParam;
			
			m_speedRatio = ratio;
			
			return	true;
		}
		
		/// <summary>
		/// [Task]AI状態停止.
		/// @note 途中停止したり、演出中だったりするので [Immediate] 処理で使うこと.(条件強制執行)
		/// <summary>
		/// @param tParam bool 一時停止フラグ
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_PauseAiState( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			if( tParam == null ){
				return true;
			}
			bool isPause = (bool)tParam;
			
			m_taskManager.PauseCategory( (int)TASK_TYPE.AI,	isPause );
			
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

			// 攻撃中ならちょっと待つ
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.ATTACK ) ){
				// No new move is planned while the ATTACK queue still holds tasks; returning false
				// retries next frame.
				return false;
			}

			// 移動経路を作成
			MapPath movePath = CreateNextMovePath();
			if( movePath == null ){
				// No open neighbour: stay in place and try again next frame.
				return false;
			}

			// 自分の座標
			CommonWork work		= BomGameEngine.GetCommonWork();
			// Without a living player the enemy neither charges nor wanders; it simply retries
			// each frame.
			if( work.Player == null || work.Player.IsDead() ){
				return false;
			}
			MapCell.Position playerCellPos = work.Player.GetCellPosition();
			MapCell.Position myCellPos = GetCellPosition();
			
			NezuraStatus status = GetStatus();
			
			MapCell.Position dirCell = playerCellPos - myCellPos;
			int	distance	= dirCell.Length();
			// A charge is considered only within attackRange and when exactly one of x and y is
			// non-zero, meaning the player shares this row or column; a diagonal or zero offset
			// falls through to a normal step.
			if( distance <= status.attackRange ){
				// 敵が一直線の位置にいるかどうか判定
				if( ( dirCell.x == 0 && dirCell.y != 0 ) || ( dirCell.x != 0 && dirCell.y == 0 ) ){
					// 一直線状にいたら正面を向いておく
					ChangeCharacterDir( dirCell.ToVector3(), false );
					// 射線が通ってなかったら射線発射処理に入らないようにする
					if( IsFireLineEnable( playerCellPos, status.attackRange ) ){
						// The charge follows the facing just turned toward the player and runs as
						// far as open cells allow.
						Vector3 dir = GetCharacterDir();
						MapPath lineMovePath = CreateLineMovePath( dir );
						// 1マス突撃の場合は射線処理に入らず、通常の移動処理に流す
						if( 1 < movePath.GetPathNum() ){
							// The AI queue waits attackWaitTime, plays the move sound and runs the
							// line at chargeSpeedRatio. In the same frames the ATTACK queue shows
							// the anger colour, plays its sound, waits the same attackWaitTime,
							// turns white, keeps damage on for chargeWaitTime, ends the attack and
							// restores speed ratio 1, so the hitbox is live during the run.
							m_speedRatio = status.chargeSpeedRatio;
							// 攻撃までの待機
							m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_Wait), status.attackWaitTime );
							// 移動SEを鳴らす
							m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_PlaySound), USnd.USndDefine.LabelString.SE_MOUSE_MOVE );
							// 当たり判定セットまで移動
							m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), lineMovePath );
							// 突撃速度に合わせて待機時間を調整
							float chargeWaitTime = ( lineMovePath.GetPathNum() -1 ) * ( status.speed / status.chargeSpeedRatio );
							// 攻撃色に変更
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_SetColor), Enemy.ANGER_COLOR );
							// 攻撃SEを鳴らす
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_PlaySound), USnd.USndDefine.LabelString.SE_MOUSE_RED );
							// 残りの全体攻撃までの待機時間
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_Wait), status.attackWaitTime );
							// 元の色に戻す
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_SetColor), Color.white );
							// 当たり判定セット
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_Attack), chargeWaitTime );
							// 当たり判定リセット
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_AttackEnd) );
							// ランダム移動モードに戻す
							m_taskManager.Add( (int)TASK_TYPE.ATTACK,	new LORBERIA.TaskManager.Task(Task_SetMoveSpeedRatio), 1.0f );
							// 攻撃クールタイム
							m_taskManager.Add( (int)TASK_TYPE.COOL_TIME,new LORBERIA.TaskManager.Task(Task_CoolTime) );
							// The damage window chargeWaitTime is the run time, (points - 1) *
							// speed / chargeSpeedRatio: 4 points with speed 1 and ratio 5 give 3 *
							// 0.2 = 0.6 seconds. The move task queued above brings back
							// Task_AiStateMain when the line ends.
							return	true;
						}
					}
				}
			}
			
			// 通常の移動経路に乗せてやる
			m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task(Task_AiStateMove), movePath );
			// Default case: a single step to a random open neighbour.
			return	true;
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
			// 死亡イベントとか開始するか？
			bool isProcessed = ExecuteEvent();
			if( isProcessed ){
				return	true;
			}

			// Without a path, or once GetNowInfo reports none, control returns to Task_AiStateMain
			// to plan again.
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
			
			var status = GetStatus();
			
			// 歩けなくなったら引き返さず自分を中心に移動先決定から再計画を練り直す
			MapPath.Info nextInfo = movePath.GetNextInfo();
			// If the next cell has become blocked, any pending attack is cancelled, cleanup is
			// queued in ATTACK (white colour, hitbox off, a coolTime pause, speed ratio 1), and
			// planning restarts from the current cell instead of reversing.
			if( nextInfo!=null && !nextInfo.cell.IsMoveStatus( GetMoveFilter() ) ){
				m_taskManager.RemoveCategory( (int)TASK_TYPE.ATTACK );
				m_taskManager.Add( (int)TASK_TYPE.ATTACK,		new LORBERIA.TaskManager.Task(Task_SetColor), Color.white );
				m_taskManager.Add( (int)TASK_TYPE.ATTACK,		new LORBERIA.TaskManager.Task(Task_AttackEnd) );
				m_taskManager.Add( (int)TASK_TYPE.ATTACK,		new LORBERIA.TaskManager.Task(Task_Wait), status.coolTime );
				m_taskManager.Add( (int)TASK_TYPE.ATTACK,		new LORBERIA.TaskManager.Task(Task_SetMoveSpeedRatio), 1.0f );
				// 現在のタスクを抜けて、新しいタスクに切り替える
				m_taskManager.AddNext( (int)TASK_TYPE.AI,		new LORBERIA.TaskManager.Task(Task_AiStateMain) );
				return	true;
			}
			
			// 目標速度が 0 以下
			if( status.speed <= 0.0f ){
				// Guards the division by speed below.
				return	false;
			}
			
			CommonWork work		= BomGameEngine.GetCommonWork();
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
			// m_speedRatio seconds. Arrival is found by overshoot: stepping (1,0) with (0.02,0)
			// still remaining keeps the same direction and continues; after moving on, (-0.01,0)
			// remains, the direction flips, and the position snaps onto the target cell.
			if( GetUtility.GetDirType(moveInfo.nextWorldVec)==GetUtility.GetDirType(rp) ){
				// ネズラはラグでめりこんだ判定とかしないので次にとべー
				return	false;
			}
			// 終点に達したのでぴったりの座標まで補正
			SetCorePosition( firstPos );
			
			// 次に背も移動できるか確認
			bool res = movePath.Next();
			// Next advances the path. If another segment remains, the same path object is queued
			// again through AddNext; otherwise Task_AiStateMain is queued to choose a new step.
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
		/// 攻撃判定セットまで待機.
		/// <summary>
		/// @param tParam float 攻撃までの待機時間
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_Attack( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 演出中とかに呼ばれたら拒否
			bool isProcessed = ExecuteEvent();
			if( isProcessed ){
				return	true;
			}
			
			// 待機時間
			float waitTime = 0.0f;
			if( tParam != null ){
				waitTime = (float)tParam;
			}
			
			// On the first run it enables the hitbox and starts the locked attack animation for
			// the current facing; after that it stays pending until fExecSec reaches the seconds
			// passed in tParam.
			if( nExecNum==1 ){
				SetDamageEnable(true);
				// 攻撃アニメーション
				if( m_animCtrl != null ){
					BomType.DIR_TYPE eDirType = GetUtility.GetDirType( GetCharacterDir() );
					m_animCtrl.PlayAttack( eDirType, string.Empty );
					m_animCtrl.SetLock( true );
				}
				return false;
			}
			
			if( fExecSec < waitTime ){
				return	false;
			}
			
			return	true;
		}

		/// <summary>
		/// 攻撃判定リセットまで待機.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_AttackEnd( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 演出中とかに呼ばれたら拒否
			bool isProcessed = ExecuteEvent();
			if( isProcessed ){
				return	true;
			}
			// First run: clears the move filter, turns off the hitbox and plays the locked
			// attack-end animation. If the cell behind the facing is open, the AI queue is
			// replaced by a one-cell move backward.
			if( nExecNum==1 ){
				m_charaStatus.moveFilter = 0;
				SetDamageEnable(false);
				// 攻撃終了アニメーション
				if( m_animCtrl != null ){
					m_animCtrl.PlayAttackEnd( BomType.DIR_TYPE.NON );
					m_animCtrl.SetLock( true );
				}
				// 攻撃し終わって後退が可能なら後退して停止できる状態にもどる
				Map mapCtrl	= BomGameEngine.GetCommonWork().Map;
				MapCell nextCell = mapCtrl.GetCell( GetCellPosition() - GetCharacterDir() );
				if( nextCell!=null && nextCell.IsMoveStatus( GetMoveFilter() ) ){
					MapPath backMovePath = new MapPath( BomGameEngine.GetCommonWork().Map, 10 );
					backMovePath.Add( GetCellPosition() );	// 今いる場所(元の場所)を始点に
					backMovePath.Add( nextCell.GetPosition() );	// そこにあるキャラ向きの逆に移動可能な場所を検索
					// 移動先を通常の移動先決定に戻してこの経路に乗せてやる
					m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
					m_taskManager.Add( (int)TASK_TYPE.AI,		new LORBERIA.TaskManager.Task(Task_AiStateMove), backMovePath );
				}
				
				return false;
			}
			

			// Later runs wait for the animation to finish, then unlock it and refresh the
			// animation so walking poses resume.
			if( !m_animCtrl.IsAnimationFinished( false ) ){
				return false;
			}
			if( m_animCtrl != null ){
				m_animCtrl.SetLock( false );
				m_animCtrl.ChangeAnimation( false );
			}
			return	true;
		}

		/// <summary>
		/// [Task]倒される演出の開始から終了を待つ.
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_AiStateDead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock(this){
			// First run starts the locked death animation and turns off damage, the tint and all
			// collisions; later runs wait for the animation, then return the object to the pool.
			if( nExecNum==1 ){
				m_animCtrl.PlayDead();
				m_animCtrl.SetLock( true );
				SetDamageEnable( false );
				// 色を元に戻す
				SetGraphicsColor( Color.white );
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
		/// [Task]攻撃クールタイム.
		/// @note 攻撃し終わったあと指定秒間待機状態に入り、
		/// 待機時間が終わると状態移行
		/// <summary>
		/// @retval true 処理した
		/// @retval false 処理しなかった
		private bool Task_CoolTime( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			NezuraStatus status = GetStatus();
			
			// Waits status.coolTime seconds, or tParam seconds when a value is given, such as the
			// 3.0 queued by Task_Initialize.
			float waitTime = status.coolTime;
			if( tParam != null ){
				waitTime = (float)tParam;
			}
			
			if( fExecSec < waitTime ){
				return	false;
			}
			
			return	true;
		}
		
		// AI状態
		private enum TASK_TYPE
		{
			/// <summary>
			/// Update runs INITIALIZE alone, then every member from INPUT up to MAX_NUM in
			/// declaration order, so reordering changes which queue acts first within a frame;
			/// MAX_NUM must stay last because it is the loop bound.
			/// </summary>
			INITIALIZE, // 初期化
			INPUT,      // 入力
			AI,         // AI思考
			ATTACK,     // 攻撃
			ANGER,      // 怒ってるモード
			COOL_TIME,	// 攻撃硬直
			MAX_NUM,
		}
	}
}
