/*
 * Drives a tank-type enemy through its own TaskManager, whose categories Update steps every frame.
 * An initialize task waits until the map, the enemy base and the pop-in are ready, then starts the
 * AI loop and a cool-time timer. The AI loop moves one cell at a time along a two-point path from
 * CreateNextMovePath. When no cool-time task is pending and the player is in a straight line
 * within range, it instead queues a wind-up, two fire shots and waits. Every AI task first calls
 * ExecuteEvent, so a KILL control issued by CallbackCharacterDead replaces all tasks with the
 * death task, which plays the explosion and hands the object back to PrefabPool.
 */
using UnityEngine;
using System;
using LORBERIA;
using USnd;

namespace Bom
{
	//====================================================
	// 戦車（赤）
	//====================================================
	public class SenshanRed : Enemy
	{
		//================================================
		// 定義
		//================================================
		//-------------------------------------------
		// タスク種別
		//-------------------------------------------
		private enum TASK_TYPE
		{
			/// <summary>
			/// Category values double as execution order: Update runs INITIALIZE alone until it
			/// empties, then every value from INPUT up to MAX_NUM - 1 in ascending order, so a new
			/// category must sit before MAX_NUM to be stepped.
			/// </summary>
			INITIALIZE = 0,
			INPUT,
			AI,
			BOMB_ATTACK,
			COOL_TIME,
			
			MAX_NUM,
		};

		//-------------------------------------------
		// ステータス情報
		//-------------------------------------------
		[System.Serializable]
		protected class SenshanRedStatus
		{
			/// <summary>
			/// Optional muzzle objects, one per facing; GetFirePosition falls back to the unit's
			/// core position when the one for the current direction is unassigned.
			/// </summary>
			public GameObject upFirePoint = null;
			public GameObject downFirePoint = null;
			public GameObject leftFirePoint = null;
			public GameObject rightFirePoint = null;
			/// <summary>
			/// Seconds needed to cross one cell, not a rate: Task_AiStateMove advances timer /
			/// speed of a cell per frame, and SetSpeed ignores values of zero or below.
			/// </summary>
			public float speed = 1.0f;
			/// <summary>
			/// Length of the wind-up before the first shot, passed as the parameter of
			/// Task_AttackWait.
			/// </summary>
			public float attackWaitTime = 1.0f;
			/// <summary>
			/// Seconds each cool-time task stays alive; the AI only considers attacking while the
			/// cool-time category is empty.
			/// </summary>
			public float coolTime = 1.0f;
			/// <summary>
			/// Upper bound on the player distance as returned by MapCell.Position.Length, and also
			/// the range handed to IsFireLineEnable.
			/// </summary>
			public int attackRange = 99;
			/// <summary>
			/// Passed to Bullet.Fire together with the current facing.
			/// </summary>
			public float bulletSpeed = 0.3f;
		};

		//================================================
		// 変数
		//================================================
		// アニメーションコントローラ
		private EnemyAnimationController m_animCtrl = null;
		// ステータス情報
		[SerializeField]
		private SenshanRedStatus[] m_levelStatusList = new SenshanRedStatus[1];
		
		// タスク管理
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );


		//================================================
		// MonoBehaviour
		//================================================
		/// <summary>
		/// 起動時処理.
		/// @return	なし.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// 初期化処理.
		/// @return	なし.
		/// </summary>
		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// 更新処理.
		/// </summary>
		/// <returns></returns>
		protected override void Update()
		{lock(this){
			base.Update();

			// ポーズ中のタスクは処理しない
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				// Initialization is stepped even while paused and blocks every other category
				// until its task ends, because of the early return.
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}

			// Once initialized, a paused unit skips every remaining category for the frame.
			if(IsPause()){
				return;
			}

			int category_num = (int)TASK_TYPE.MAX_NUM;
			// Steps INPUT, AI, BOMB_ATTACK and COOL_TIME in that order each frame.
			for( int category = (int)(TASK_TYPE.INPUT); category < category_num; category++ ){
				m_taskManager.Execute( category, true );
			}
		}}

		/// <summary>
		/// 衝突開始通知（コライダー／フレッシュ専用）.
		///
		/// @param[in]	colData：衝突データ.
		/// @return	なし.
		/// </summary>
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
		{
			// 親の処理
			base.OnUnitCollisionEnter2D( colData );
		}

		//================================================
		// GameUnit
		//================================================
		/// <summary>
		/// ユニットのゲームオブジェクトを破棄.
		/// 直ちに破棄する必要がある場合は Destroy, GameObject.DestroyImmediate など
		/// Unity 標準の関数を使用する.
		/// InstanceManager 経由で生成したゲームオブジェクトの場合は、そちらを使用
		/// しても良い。
		///
		/// @return	なし.
		/// </summary>
		public override void DestroyUnitGameObject()
		{
			// Returns the object to PrefabPool instead of destroying it; ResetGameUnit clears
			// every task so a reset instance starts with an empty task manager.
			PrefabPool.DestroyReuse( this.gameObject );
		}

		/// <summary>
		/// ゲームオブジェクト初期化処理.
		/// ゲームオブジェクト生成時の WrapperUnit.CreateUnit 内で
		/// 自動的にコールされる.
		///
		/// @return	なし.
		/// </summary>
		public override void InitGameUnit()
		{
			// 親の処理
			base.InitGameUnit();

			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				// Queued only when the initialize category is empty, so repeated InitGameUnit
				// calls do not stack duplicate initialize tasks.
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null );
			}
		}

		/// <summary>
		/// ゲームユニットのリセット.
		/// </summary>
		/// <returns></returns>
		public override void ResetGameUnit()
		{
			// 親の処理
			base.ResetGameUnit();

			// 全てのタスクの停止.
			m_taskManager.RemoveAll();
		}

		/// <summary>
		/// ポーズ状態の設定
		/// ポーズ状態時の挙動はゲームユニット毎に個別に設定する.
		///
		/// @param[in]	enable：ポーズON/OFF.
		/// @return	なし.
		/// </summary>
		public override void SetPause( bool enable )
		{
			base.SetPause( enable );

			// Pauses or resumes every task category together with the base unit state.
			m_taskManager.PauseAll( enable );
		}

		/// <summary>
		/// キャラクターの方向転換.
		/// </summary>
		/// <param name="dir">Dir.</param>
		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true )
		{
			// The animator's facing follows only when the base call returns true, but the walk
			// flag and the animation refresh are applied on every call, so passing move false also
			// puts the walk animation into its idle state.
			bool ret = base.ChangeCharacterDir( dir, move );

			if( ret && m_animCtrl != null ){
				m_animCtrl.SetStateDir( dir );
			}

			if( m_animCtrl != null ){
				m_animCtrl.SetStateWalk( move );
				m_animCtrl.ChangeAnimation( true );
			}

			return ret;
		}

		/// <summary>
		/// 死亡時のコールバック.
		/// </summary>
		/// <param name="killerUnit"></param>
		/// <returns></returns>
		public override void CallbackCharacterDead( GameUnit killerUnit )
		{lock(this){
			// A death task already in the AI category means the unit is dying, so a second hit is
			// ignored. Otherwise the KILL control stops nothing by itself: the next AI task that
			// calls ExecuteEvent sees it and switches to Task_AiStateDead.
			if( m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateDead) ){
				return;
			}

			// 親処理.
			base.CallbackCharacterDead( killerUnit );

			// 死亡処理.
			Control( CONTROL_TYPE.KILL, null );
		}}

		/// <summary>
		/// 移動速度を設定.
		/// 1メモリ移動するのに必要な秒数を指定する.
		/// 例：0.3f = 0.3秒で1メモリ移動する移動速度.
		/// 例：1.0f = 1秒で1メモリ移動する移動速度.
		///
		/// @param[in]	speed	：1メモリ移動するのに必要な秒数.
		/// @return	なし.
		/// </summary>
		public override void SetSpeed( float speed )
		{
			// Zero or negative values are rejected, matching the check in Task_AiStateMove, which
			// divides by speed. The value is written into the current level's status entry; with
			// an empty status list it goes into a throwaway instance and is lost.
			if(speed <= 0.0f){
				return;
			}

			this.GetStatus().speed = speed;
		}

		/// <summary>
		/// 移動速度を取得.
		/// 1メモリ移動するのに必要な秒数を返却する.
		/// 例：0.3f = 0.3秒で1メモリ移動する移動速度.
		/// 例：1.0f = 1秒で1メモリ移動する移動速度.
		///
		/// @param	なし.
		/// @return	1メモリ移動するのに必要な秒数.
		/// </summary>
		public override float GetSpeed()
		{
			return( this.GetStatus().speed );
		}

		/// <summary>
		/// 各行動ＡＩのリセット.
		/// </summary>
		/// <returns></returns>
		public override void ResetAI()
		{lock(this){
			base.ResetAI();

			// Dropping the whole AI category discards any queued move, wind-up or shot steps
			// before the main decision task is restarted.
			m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
			m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain, null );
		}}

		/// <summary>
		/// SE, MOD アセットのロードキャッシュ.
		/// </summary>
		/// <returns></returns>
		public override void LoadCacheData()
		{
			// Guarded so the fire-bullet cache used by Task_Attack is requested only once per
			// unit.
			if( IsCacheLoaded() ){
				return;
			}

			base.LoadCacheData();

			Bullet.CacheBullet( BomType.BULLET_TYPE.FIRE, 10 );
		}

		/// <summary>
		/// ステータスの取得.
		/// </summary>
		/// <returns></returns>
		protected SenshanRedStatus GetStatus()
		{
			// An empty list yields a new default instance on each call, so changes made to it are
			// not kept.
			if(m_levelStatusList.Length == 0){
				return( new SenshanRedStatus() );
			}

			// The level is clamped into the list: with three entries, level 5 uses index 2 and
			// level -1 uses index 0.
			int level = m_enemyBaseParam.enemyLevel;
			if(level < 0){
				level = 0;
			} else if( m_levelStatusList.Length <= level ){
				level = m_levelStatusList.Length - 1;
			}

			return( m_levelStatusList[level] );
		}

		/// <summary>
		/// イベントの実行.
		/// </summary>
		/// <returns></returns>
		protected bool ExecuteEvent()
		{
			// Called first by each AI task. On a KILL control it clears every category, including
			// cool time and any queued shots, then queues the death task. The true result tells
			// the caller to end itself.
			if( this.GetNowControl( CONTROL_TYPE.KILL ) != 0 ){
				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateDead, null );
				return( true );
			}

			return( false );
		}

		/// <summary>
		/// 移動パスの生成.
		/// </summary>
		/// <returns></returns>
		protected MapPath CreateNextMovePath()
		{
			// Builds a two-cell path to one neighbouring cell, or returns null when every
			// neighbour is off the map, not passable under the move filter, or holds an enemy.
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;

			// プレイヤーの座標を取得
			MapCell.Position myPos = this.GetCellPosition();

			// 方向定義
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;

			// 方向の決定（直前の方向を除いてランダム）
			int start_dir = UnityEngine.Random.Range( 0, 4 );

			// 移動先の座標
			MapCell nextCell = null;

			// 方向判定
			for( int i = 0; i < dirList.Length; i++ ){
				// Scanning starts at a random index and wraps: with four directions and start_dir
				// 2 the order is 2, 3, 0, 1.
				int dir = ( start_dir + i ) % dirList.Length;

				Vector3 nowDir = dirList[dir];
				MapCell.Position nextPos = myPos + nowDir;

				MapCell cell = map.GetCell( nextPos );
				if(cell == null){
					continue;
				}

				// ステータスの確認
				if( !cell.IsMoveStatus( this.GetMoveFilter() ) ){
					continue;
				}

				// エネミーが居る場合はスルー
				if( cell.IsUnit<Enemy>() ){
					continue;
				}

				// The reverse of the current facing is kept only as a fallback: it is stored, but
				// the loop continues, and any later usable direction overwrites it and stops the
				// scan, so the unit turns back only when that is the sole way out.
				nextCell = cell;

				// 直前の方向以外の経路が決まった段階で一旦抜ける.
				if( nowDir != -this.GetCharacterDir() ){
					break;
				}
			}

			// A null result makes Task_AiStateMain return false and try again on the next frame.
			if( nextCell == null ){
				// ルート確定できない
				return( null );
			}

			// ルート作成
			MapPath path = new MapPath( map, 10 );
			// The path holds the current cell and the chosen neighbour; Task_AiStateMove walks it
			// segment by segment.
			path.Add( myPos );
			path.Add( nextCell.GetPosition() );

			return( path );
		}

		/// <summary>
		/// 発射座標の取得.
		/// </summary>
		/// <param name="dirType"></param>
		/// <returns></returns>
		protected Vector3 GetFirePosition( BomType.DIR_TYPE dirType )
		{
			// Defaults to the core position; a direction type other than the four listed, or a
			// missing fire point for the facing, returns it unchanged.
			Vector3 corePos = this.GetCorePosition();
			SenshanRedStatus status = this.GetStatus();

			switch( dirType )
			{
			default:
				return( corePos );

			case BomType.DIR_TYPE.LEFT:
				if( status.leftFirePoint == null ){
					return( corePos );
				}
				corePos = status.leftFirePoint.transform.position;
				break;

			case BomType.DIR_TYPE.RIGHT:
				if( status.rightFirePoint == null ){
					return( corePos );
				}
				corePos = status.rightFirePoint.transform.position;
				break;

			case BomType.DIR_TYPE.UP:
				if( status.upFirePoint == null ){
					return( corePos );
				}
				corePos = status.upFirePoint.transform.position;
				break;

			case BomType.DIR_TYPE.DOWN:
				if( status.downFirePoint == null ){
					return( corePos );
				}
				corePos = status.downFirePoint.transform.position;
				break;
			}

			return( corePos );
		}


		//================================================
		// Task
		//================================================
		//-------------------------------------------
		// 初期化
		//-------------------------------------------
		/// <summary>
		/// Taskコールバック関数
		/// </summary>
		/// <param name="tThis">自タスク工具</param>
		/// <param name="nExecNum">実行回数</param>
		/// <param name="fExecSec">実行秒時</param>
		/// <param name="tParam">外部設定値</param>
		/// <returns>コールバック処理を終了するか</returns>
		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{lock(this){
			// Returning false keeps this task alive, so the checks below are retried each frame
			// until the map, the enemy base and the pop-in are all ready; once initialized, the
			// task ends at once.
			if( IsInitialized() )
			{
				return( true );
			}

			// マップの実体を所得できないなら処理できない
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if( commonWork == null || commonWork.Map == null ){
				return( false );
			}

			// 敵表示基底処理が初期化されていないなら、処理できない.
			if( !IsEnemyBaseInitialized() ){
				return( false );
			}

			// ポッピングが行われていないなら、処理できない.
			if( !IsPoped() ){
				return( false );
			}

			// GraphicsObjectを取得.
			GameObject graphics2DObject = GetUnitGraphics2DObject();

			// The animation controller is looked up only once and cached on the instance.
			if(m_animCtrl == null){
				// アニメーションコントローラを所得
				m_animCtrl = graphics2DObject.GetComponent<EnemyAnimationController>();
			}

			m_animCtrl.ClearState();
			SetDarkScreenLightEnable( false );

			// Facing down with move false also sets the idle walk state through
			// ChangeCharacterDir.
			ChangeCharacterDir( Vector3.down, false );

			// AIステート管理タスク起動.
			m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain, null );

			// クールタイムのタスク起動.
			m_taskManager.Add( (int)TASK_TYPE.COOL_TIME, Task_CheckCoolTime, null );

			// A cool-time task is already pending when initialization finishes, so the first
			// attack waits at least coolTime seconds of task time.
			InitializeFinished();

			return( true );
		}}

		//-------------------------------------------
		// 待機
		//-------------------------------------------
		/// <summary>
		/// 待機
		/// </summary>
		private bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// A null parameter means zero seconds, so the task ends on its first run.
			float wait_time = 0.0f;
			if(tParam != null){
				wait_time = (float)tParam;
			}

			bool ret = ExecuteEvent();
			if(ret){
				return( true );
			}

			// fExecSec is the task's own elapsed time; the 0.05 queued between the two shots keeps
			// the AI category in this task for 0.05 seconds.
			if( fExecSec < wait_time ){
				return( false );
			}

			return( true );
		}

		//-------------------------------------------
		// 色を設定
		//-------------------------------------------
		/// <summary>
		/// 色を設定
		/// </summary>
		private bool Task_SetColor( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Ends without effect when no Color was passed.
			if(tParam == null){
				return( true );
			}

			Color color = (Color)tParam;

			SetGraphicsColor( color );

			return( true );
		}

		//-------------------------------------------
		// AIステートの一時停止
		//-------------------------------------------
		/// <summary>
		/// AIステートの一時停止
		/// </summary>
		private bool Task_PauseAiState( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if(tParam == null){
				return( true );
			}

			// Pauses or resumes only the AI category; other categories keep running.
			bool enable = (bool)tParam;

			m_taskManager.PauseCategory( (int)TASK_TYPE.AI, enable );

			return( true );
		}

		//-------------------------------------------
		// AIステート：メイン処理
		//-------------------------------------------
		/// <summary>
		/// AIステート：メイン処理
		/// </summary>
		private bool Task_AiStateMain( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{lock(this){
			// Decides once and ends after queueing either an attack sequence or a move. It returns
			// false to retry next frame when no neighbour is free or the player is missing or
			// dead.
			bool ret = ExecuteEvent();
			if(ret){
				return( true );
			}

			// The path is built before the attack check, so a unit boxed in on all sides neither
			// moves nor fires.
			MapPath path = CreateNextMovePath();
			if(path == null){
				return( false );
			}

			// クールタイム中は攻撃をしない
			if( m_taskManager.IsEmpty((int)TASK_TYPE.COOL_TIME) )
			{
				// Only reached while no cool-time task exists; during cool time the player is not
				// checked and the unit just moves.
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if( commonWork.Player == null || commonWork.Player.IsDead() ){
					return( false );
				}

				// プレイヤーの座標を取得
				MapCell.Position playerPos = commonWork.Player.GetCellPosition();

				// 自分の座標
				MapCell.Position myPos = this.GetCellPosition();

				// ステータスの取得
				SenshanRedStatus status = GetStatus();

				// プレイヤーとの相対座標
				MapCell.Position playerDistPos = playerPos - myPos;

				// 攻撃判定
				int dist = playerDistPos.Length();
				// Fires only along a row or column: a relative offset of (0, 3) or (-2, 0)
				// qualifies, (2, 1) does not, and (0, 0) fails because the other axis must be
				// non-zero.
				if( dist <= status.attackRange ){
					if( (playerDistPos.x == 0 && playerDistPos.y != 0) || (playerDistPos.x != 0 && playerDistPos.y == 0) ){
						// Turns toward the player without walking before the line check, so the
						// wind-up and the shots use this facing.
						ChangeCharacterDir( playerDistPos.ToVector3(), false );

						// When the line is clear, the AI category gets these steps in order:
						// wind-up for attackWaitTime, first shot, 0.05 s gap, second shot, 1.0 s
						// pause, then a new main task. Each Task_Attack is queued with a null
						// parameter, so it holds for its default 1.0 second. When the line is
						// blocked, the unit keeps its new facing and falls through to the move.
						if(IsFireLineEnable( playerPos, status.attackRange )){
							// 予備動作を実行
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_AttackWait, status.attackWaitTime );
							// 攻撃
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_Attack, null );
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 0.05f );
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_Attack, null );
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_Wait, 1.0f );

							// 再度処理
							m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMain, null );
							// Ending here leaves the queued sequence to run; its last step
							// restarts the decision loop.
							return( true );
						}
					}
				}
			}

			// 移動処理
			m_taskManager.Add( (int)TASK_TYPE.AI, Task_AiStateMove, path );

			return( true );
		}}

		//-------------------------------------------
		// AIステート：移動
		//-------------------------------------------
		/// <summary>
		/// AIステート：移動
		/// </summary>
		private bool Task_AiStateMove( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{lock(this){
			// Each run advances one frame along the current segment. Returning false continues the
			// same segment next frame; returning true hands over to the task queued with AddNext.
			bool ret = ExecuteEvent();
			if(ret){
				return( true );
			}

			// Without a path, as after a re-plan in which CreateNextMovePath returned null,
			// control goes back to the main task.
			if( tParam == null ){
				m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain, null );
				return( true );
			}

			MapPath path = (MapPath)tParam;

			// 開始地点のノードを取得
			MapPath.Info startInfo = path.GetNowInfo();
			if( startInfo == null ){
				m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain, null );
				return( true );
			}

			// 次のノードを取得
			MapPath.Info nextInfo = path.GetNextInfo();
			if( nextInfo != null ){
				// ルートを作った直後は、次に移動する地点に移動できるか判定を行う
				// ただし、移動開始地点でない場合は、判定を行わない
				if(nExecNum <= 1){
					if( !nextInfo.cell.IsMoveStatus( this.GetMoveFilter() ) ){
						// 移動不可なので、次の移動経路を生成
						MapPath nextPath = CreateNextMovePath();
						m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, nextPath );
						return( true );
					}
				} else {
					// 移動不可になった場合は、戻って再度移動判定を行うようにする
					if( !nextInfo.cell.IsMoveStatus( this.GetMoveFilter() ) ){
						path.Reverse();
						path.Reset();

						MapPath rewMapPath = path;
						m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, rewMapPath );
						return( true );
					}
				}
			}

			// ステータスの取得
			SenshanRedStatus status = GetStatus();

			// 移動速度が0以下は停止処理
			if( status.speed <= 0.0f ){
				return( false );
			}

			// コマンド入力からの経過秒時を取得
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// Each frame moves timer / speed of the segment vector: with speed 1.0 and a 0.02 s
			// delta the unit covers 2% of a cell, about 50 frames per cell.
			float timer = commonWork.GameTimer.GetDeltaTime();

			// フレーム処理が大幅に遅延した際は１フレーム分の処理はキャンセルする
			if( 0.5f <= timer ){
				return( false );
			}

			// 移動量を計算
			Vector3 addPos = startInfo.nextWorldVec * ( timer / status.speed );

			// 方向変換
			ChangeCharacterDir( addPos, true );

			// 中心の座標はみ出たかどうかを判定するため先に設定しておく
			Vector3 nextCorePos = startInfo.coreWorldPos + startInfo.nextWorldVec;

			// 原点の座標
			SetCorePosition( GetCorePosition() + addPos );

			// 戻る方向に移動した際は処理を抜ける
			Vector3 returnDir = nextCorePos - GetCorePosition();
			// While the remaining vector to the target centre still points the same way as the
			// segment, the target is not yet reached and the task continues. Once it no longer
			// does, the position is snapped to the exact centre.
			if( GetUtility.GetDirType( startInfo.nextWorldVec ) == GetUtility.GetDirType( returnDir ) )
			{
				return( false );
			}

			// スナップ
			SetCorePosition( nextCorePos );

			// 移動先が無い場合は、終了
			if( path.Next() ){
				// When Next reports no further node, the main task takes over to pick a new
				// direction or attack.
				m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMove, path );
			} else {
				// ルートをクリア
				m_taskManager.AddNext( (int)TASK_TYPE.AI, Task_AiStateMain, null );
			}

			return( true );
		}}

		//-------------------------------------------
		// 攻撃時：予備動作
		//-------------------------------------------
		/// <summary>
		/// 攻撃時：予備動作
		/// </summary>
		private bool Task_AttackWait( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Defaults to 1.0 second when no duration is passed; Task_AiStateMain passes
			// attackWaitTime.
			float exec_time = 1.0f;
			if(tParam != null){
				exec_time = (float)tParam;
			}

			bool ret = ExecuteEvent();
			if(ret){
				return( true );
			}

			// The first run only starts the wind-up: it enables the dark-screen light, plays the
			// locked wind-up animation for the current facing and the charge sound, then returns
			// false so the wait counts from there.
			if( nExecNum == 1 )
			{
				SetDarkScreenLightEnable( true );

				if( m_animCtrl != null ){
					BomType.DIR_TYPE dirType = GetUtility.GetDirType( GetCharacterDir() );
					m_animCtrl.PlayAttackWait( dirType );
					m_animCtrl.SetLock( true );
				}

				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_TANK_TAME, 0, 0);
				return( false );
			}

			if( fExecSec < exec_time ){
				return( false );
			}

			return( true );
		}

		//-------------------------------------------
		// 攻撃実行
		//-------------------------------------------
		/// <summary>
		/// 攻撃実行
		/// </summary>
		private bool Task_Attack( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			float exec_time = 1.0f;
			if(tParam != null){
				exec_time = (float)tParam;
			}

			bool ret = ExecuteEvent();
			if(ret){
				return( true );
			}

			// The shot happens only on the first run. The task then stays alive until exec_time
			// seconds have passed, which is 1.0 for the null parameter used by Task_AiStateMain.
			if( nExecNum == 1 )
			{
				SenshanRedStatus status = GetStatus();
				Vector3 dir = GetCharacterDir();
				BomType.DIR_TYPE dirType = GetUtility.GetDirType( dir );

				// 攻撃モーションに変更
				if( m_animCtrl != null ){
					m_animCtrl.PlayAttack( dirType );
					m_animCtrl.SetLock( true );
				}

				// 炎を発射
				Bullet bullet = Bullet.CreateBullet( this, BomType.BULLET_TYPE.FIRE, GetFirePosition( dirType ) );
				// The bullet travels along the current facing from the direction's fire point;
				// when CreateBullet returns null no shot leaves, but the sound and timing still
				// run.
				if(bullet != null){
					bullet.Fire( dir, status.bulletSpeed );
				}

				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_TANK_SHOT, 0, 0);
				return( false );
			}

			if( fExecSec < exec_time ){
				return( false );
			}

			// After the hold, the animation lock is released and the dark-screen light is turned
			// off.
			if( m_animCtrl != null ){
				m_animCtrl.SetLock( false );
				m_animCtrl.ChangeAnimation( false );
			}

			SetDarkScreenLightEnable( false );

			// クールタイムのタスク起動.
			m_taskManager.Add( (int)TASK_TYPE.COOL_TIME, Task_CheckCoolTime, null );

			// A cool-time task is started after every shot, so each sequence queues two; while any
			// remains, Task_AiStateMain will not attack.
			return( true );
		}

		//-------------------------------------------
		// AIステート：死亡
		//-------------------------------------------
		/// <summary>
		/// AIステート：死亡
		/// </summary>
		private bool Task_AiStateDead( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{lock(this){
			// The first run switches to the locked explosion animation, resets the flash colour to
			// white and disables all collision. Later runs wait for the animation to finish before
			// handing the object back to the pool.
			if( nExecNum == 1 ){
				// 爆発に切り替え
				m_animCtrl.PlayDead();
				m_animCtrl.SetLock( true );

				// 点滅を解除
				SetGraphicsColor( Color.white );

				// 衝突判定を無効にする
				SetCollisionEnableAll( false );
				return( false );
			}

			// 爆発中はアニメーションは止める
			if( m_animCtrl.IsAnimationFinished() == false ){
				return( false );
			}

			// 死亡処理
			this.DestroyUnitGameObject();

			return( true );
		}}

		/// <summary>
		/// クールタイム.
		/// @memo 発射された弾道の弾道が消えるまでの間に戦車を消したら、
		///       弾道を消す為のタスクも消えてしまい、弾道が残ってしまうので、
		///       最後に弾道を発射してから、一定の秒数はタスクが破棄されない様に.
		///       するもの.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_CheckCoolTime( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Ends once the task's elapsed time reaches the current level's coolTime; with
			// coolTime 1.0 it finishes on the first run at or after one second.
			if( fExecSec < GetStatus().coolTime ){
				return( false );
			}

			return( true );
		}
	};
}
