/*
 * Drives a map enemy that wanders one cell at a time and, when its cooldown has ended, fires
 * bullets in the DIR_LIST directions or, by a random roll, along the cross directions, all through
 * a per-category task queue. Update runs the initialization category alone until it is empty,
 * then, unless paused, runs the other categories in enum order. Task_AiStateMain is the decision
 * point: it needs a free neighbouring cell, then queues either an attack chain or a one-cell move,
 * and each chain ends by running Task_AiStateMain again. The COOL_TIME category serves as the
 * cooldown flag: attacks are considered only while it is empty, and each finished attack fills it
 * again. A kill request is picked up by ExecuteEvent, which clears all queues and queues the death
 * task.
 */
using UnityEngine;
using LORBERIA;
using ID = LORBERIA.TaskManager.ID;
using USnd;

namespace Bom
{
	public class Bobo : Enemy
	{
		private EnemyAnimationController m_animCtrl = null;

		[System.Serializable]
		protected class BoboStatus
		{
			/// <summary>
			/// Percent chance per decision: the cross shot fires when Random.Range(0, 100) is below
			/// this value, so 0 never fires it and 100 always does once the straight shot was not
			/// taken. LoadCacheData also caches ENERGY bullets only when this is above 0.
			/// </summary>
			public int crossAttackLotty = 0;
			/// <summary>
			/// Seconds per cell, used as the divisor in Task_AiStateMove, so a larger value is
			/// slower.
			/// </summary>
			public float speed = 0.5f;
			/// <summary>
			/// Seconds of wind-up passed to Task_AttackWait and Task_AttackXWait before the shot.
			/// </summary>
			public float attackWaitTime = 1.0f;
			/// <summary>
			/// Seconds Task_CheckCoolTime waits before the COOL_TIME category empties and attacks
			/// become possible again.
			/// </summary>
			public float coolTime = 1.0f;
			/// <summary>
			/// Largest player distance, as given by the cell offset's Length, at which a straight
			/// shot is considered; also passed to IsFireLineEnable.
			/// </summary>
			public int attackRange = 99;
			/// <summary>
			/// Passed to Bullet.Fire for every bullet of both attack kinds.
			/// </summary>
			public float bulletSpeed = 0.3f;
		}
		/// <summary>
		/// One entry per enemy level; GetStatus clamps the level into this array and returns the
		/// entry itself.
		/// </summary>
		[SerializeField]
		private BoboStatus[] m_levelStatusList = new BoboStatus[1];


		// タスク種別数
		private enum TASK_TYPE
		{
			INITIALIZE = 0,	// 初期化処理

			INPUT,			// プレイヤーの入力

			AI,				// AI処理
			BOMB_ATTACK,	// 爆弾攻撃.
			COOL_TIME,		// クールタイム.
			/// <summary>
			/// Update runs categories from INITIALIZE + 1 up to but not including this value, in
			/// the order INPUT, AI, BOMB_ATTACK, COOL_TIME, so a new category must be placed before
			/// MAX_NUM.
			/// </summary>
			MAX_NUM,
		}
		// タスク制御クラス
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		//=========================================================================
		// メンバメソッド
		//=========================================================================

		// インスタンス初期化(AddComponentで生成する直前に呼ばれる関数)
		protected override void Awake()
		{
			base.Awake();
		}

		//----------------------------------------------
		protected override void Start()
		{
			base.Start();
		}

		//----------------------------------------------
		// [制約] this から GameObject に依存した使い方はできない
		protected override void Update()
		{
			lock( this){
			base.Update();
			// While any initialization task remains, only that category runs and the pause check
			// and the other categories are skipped for the frame.
			if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}
			//---
			if( IsPause())
			{
				// ポーズ中はとりあえず何もしない.
				return;
			}
			for( int category= (int)TASK_TYPE.INITIALIZE + 1; category < (int)TASK_TYPE.MAX_NUM; category++)
			{
				m_taskManager.Execute(category, true);
			}
			}
		}
		// 衝突イベント
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData)
		{
			base.OnUnitCollisionEnter2D( colData);
		}
		//-------------------------
		// このゲームユニットオブジェクトを破棄する.
		public override void DestroyUnitGameObject()
		{
			PrefabPool.DestroyReuse( this.gameObject);
		}

		//-------------------------
		// このゲームユニットオブジェクトを初期化する.
		public override void InitGameUnit()
		{
			base.InitGameUnit();
			// The IsEmpty check means repeated InitGameUnit calls leave just one initialization
			// task queued.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE))
			{
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_Initialize( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
			}
		}
		//-------------------------
		// ゲームユニットの遍歴初期化.
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
			// Clearing every category also drops any running cooldown.
			m_taskManager.RemoveAll();
		}

		//-------------------------
		//　キャッシュデータ読み込み.
		public override void LoadCacheData()
		{
			// The body runs once per object: 20 FIRE bullets are always cached, and 20 ENERGY
			// bullets only when the level entry GetStatus picks at this moment allows cross shots.
			if( IsCacheLoaded())
			{	// 生成完了?
				return;
			}
			base.LoadCacheData();
			// バレット生成処理の初期化を行う.
			Bullet.CacheBullet( BomType.BULLET_TYPE.FIRE, 20);
			//
			// レベルデータを1つにまとめればこの処理を消すこともできる.
			BoboStatus bosSt = GetStatus();
			if( 0 < bosSt.crossAttackLotty)
			{
				Bullet.CacheBullet( BomType.BULLET_TYPE.ENERGY, 20);
			}
		}
		//-------------------------
		// 一時停止用.
		public override void SetPause( bool enable)
		{
			base.SetPause( enable);
			m_taskManager.PauseAll( enable);
		}
		//-------------------------
		// 移動方向を変更する.
		// ※ 移動速度を設定していない場合は何もせず return する.
		// [戻り値: 実際に処理が実行された場合は true を返す]
		protected override bool ChangeCharacterDir( Vector3 dir, bool move = true)
		{
			// ※ワールド座標はUNITY空間となる.
			bool ret =  base.ChangeCharacterDir( dir, move);
			// The facing state changes only when the base accepted the direction, while the walk
			// flag and the animation refresh are applied either way, so move false turns the unit
			// without walking.
			if( ret && ( m_animCtrl != null))
			{
				m_animCtrl.SetStateDir( dir);
			}
			//
			if( m_animCtrl != null)
			{
				m_animCtrl.SetStateWalk( move);
				m_animCtrl.ChangeAnimation( true);
			}
			//
			return ret;
		}
		//-------------------------
		// キャラクター死亡時のコールバック.
		public override void CallbackCharacterDead( GameUnit killerUnit)
		{
			lock( this){
			// Once the AI category holds Task_AiStateDead, later kill notifications return here;
			// the switch itself happens when a task next calls ExecuteEvent.
			if( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, Task_AiStateDead))
			{	// すでに死亡済みとマークされている.
				return;
			}
			base.CallbackCharacterDead( killerUnit);
			Control( CONTROL_TYPE.KILL);
			}
		}
//-------------------------
		// スピードを設定する.
		public override void SetSpeed( float speed)
		{
			// Zero or negative values are ignored, keeping the divisor in Task_AiStateMove
			// positive; with an empty level list the write lands on a new object and does not
			// persist.
			if( speed <= 0.0f)
			{
				return;
			}
			this.GetStatus().speed = speed;
		}
		// スピードを取得する.
		public override float GetSpeed()
		{
			return this.GetStatus().speed;
		}
		//----------------------------------------------------
		// AIリセット.
		public override void ResetAI()
		{
			lock( this){
			base.ResetAI();
			// Only the AI category is rebuilt, so a running cooldown continues.
			m_taskManager.RemoveCategory( (int)TASK_TYPE.AI);
			m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
			}
		}

		protected BoboStatus GetStatus()
		{
			// With three entries, level 5 uses index 2 and level -1 uses index 0; an empty list
			// gives default values in a new object each call.
			if( m_levelStatusList.Length == 0)
			{
				return new BoboStatus();
			}
			//
			int index = m_enemyBaseParam.enemyLevel;
			if( index < 0)
			{
				index = 0;
			}
			else if ( m_levelStatusList.Length <= index)
			{
				index = m_levelStatusList.Length - 1;
			}
			return m_levelStatusList[ index];
		}
		//
		// ゲームイベント中か判定し、
		// タスク初期化処理を行い、タスク制御機能に入る必要がある場合は true.
		protected bool ExecuteEvent()
		{
			// ゲームイベント中 or Playerを捉え済みの場合.
			if( GetNowControl(CONTROL_TYPE.KILL) != 0)
			{
				// 死亡したのでAI処理終了、死亡処理へ移行.
				m_taskManager.RemoveAll();
				// Every category, the cooldown included, is emptied and only the death task is
				// queued; callers return true so their own task ends.
				m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateDead( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
				return true;
			}
			//
			return false;
		}

		// 次に移動するパスを作成する.
		// [戻り値: 正常に作成できた場合はパス, そうでない場合は null]
		protected MapPath CreateNextMovePath()
		{
			CommonWork cw = BomGameEngine.GetCommonWork();
			Map map = cw.Map;
			MapCell.Position startPos = GetCellPosition();
			//
			Vector3[] dirs = BomType.GAME_BASE_PARAM.DIR_LIST;
			// Starts at a random one of indices 0 to 3 and wraps with the modulo; with four
			// directions and a start of 2 the order tried is 2, 3, 0, 1.
			int startIndex = Random.Range( 0, 4);
			MapCell nextCell = null;
			for( var count = 0; count < dirs.Length; count++)
			{
				// The first neighbour that exists, passes the move filter and holds no Enemy is
				// chosen.
				int index = ( startIndex + count) % dirs.Length;
				Vector3 dir = dirs[ index];
				MapCell.Position cellPos = startPos + dir;
				MapCell checkCell = map.GetCell( cellPos);
				if( checkCell == null)
				{
					continue;
				}
				if( !checkCell.IsMoveStatus( GetMoveFilter()))
				{
					continue;
				}
				// ***どのゲームユニットも、「移動可能」とするので、複数の味方ユニットが重なる.
				if( checkCell.IsUnit<Enemy>())
				{
					continue;
				}
				nextCell = checkCell;
				break;
			}
			//
			if( nextCell == null)
			{
				// Null when every direction is refused.
				return null;
			}
			// The path holds only the current cell and the chosen neighbour, so each move covers a
			// single cell.
			MapPath mPath =  new MapPath( map, 10);
			mPath.Add( startPos);
			mPath.Add( nextCell.GetPosition());
			return mPath;
		}

		/// <summary>
		/// Bullets of both attack kinds spawn at the unit's core position.
		/// </summary>
		protected Vector3 GetFirePosition()
		{
			Vector3 pos = GetCorePosition();
			//
			return pos;
		}

		//-------------------------
		// [タスク処理]何かタスクが存在する場合にまず最初に行う処理とタスク終了を待機する.
		private bool Task_Initialize( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock( this){
			if( IsInitialized())
			{	// 初期化済み
				return true;
			}
			// 初期化
			CommonWork cw = BomGameEngine.GetCommonWork();
			// Each false return keeps the task queued for another try next frame; the checks run
			// in the order map, enemy parameters, spawn.
			if( ( cw == null) || ( cw.Map == null))
			{	// マップが準備できていない
				return false;
			}
			//
			if( !IsEnemyBaseInitialized())
			{	// パラメーターが受け渡されていない.
				return false;
			}
			if( !IsPoped())
			{
				return false;
			}
			GameObject goCharacterGraphics = GetUnitGraphics2DObject();
			if( m_animCtrl == null)
			{
				// The controller is kept once found, and ClearState resets it on every
				// initialization.
				m_animCtrl = goCharacterGraphics.GetComponent<EnemyAnimationController>();
			}
			m_animCtrl.ClearState();
			//
			ChangeCharacterDir( Vector3.down, false);
			//
			m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
			// Starting a cooldown here means the first attack can come no sooner than coolTime
			// seconds after initialization.
			m_taskManager.Add((int)TASK_TYPE.COOL_TIME, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_CheckCoolTime( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
			//
			// (必須)初期化処理の完了を通知.
			InitializeFinished();
			//
			return true;
			}
		}

		// [タスク処理]指定時間分だけ処理をブロックする.
		private bool Task_Wait( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// In the attack chains this is always called with 1.0f; a null parameter means no
			// wait, so the task ends on its first run, and a pending kill ends it through
			// ExecuteEvent.
			float fWaitSec = 0.0f;
			if( tParam != null)
			{
				fWaitSec = (float)tParam;
			}

			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}
			if( fExecSec < fWaitSec)
			{
				return false;
			}
			return true;
		}



		//-------------------------
		// [タスク処理]色を変える.
		private bool Task_SetColor( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if( tParam == null)
			{
				return true;
			}
			//
			Color effectColor = (Color)tParam;
			SetGraphicsColor( effectColor);
			return true;
		}

		//-------------------------
		// [タスク処理]AI処理の一時停止を切り替える.
		private bool Task_PauseAiState( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if( tParam == null)
			{
				return true;
			}
			var bDisplay = (bool)tParam;
			m_taskManager.PauseCategory( (int)TASK_TYPE.AI, bDisplay);
			//
			return true;
		}


		//------
		// [タスク処理]AIステータス["なにもしない"]
		private bool Task_AiStateMain( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock( this){
			// ExecuteEvent is checked first in the AI tasks so a pending kill takes over before
			// any decision.
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}

			// 次に移動するパスを作成する.
			MapPath mPath = CreateNextMovePath();
			// Without a free neighbour the unit neither moves nor attacks; this task stays queued
			// and retries next frame.
			if( mPath == null)
			{
				return false;
			}
			// 「移動」or「射撃」の仕分けを行う.
			// クールタイムが明けていれば射撃を検討.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.COOL_TIME))
			{
				CommonWork cw = BomGameEngine.GetCommonWork();
				if( cw.Player == null)
				{
					return false;
				}
				if( ( cw.Player == null) || cw.Player.IsDead())
				{
					return false;
				}
				MapCell.Position pPos = cw.Player.GetCellPosition();
				MapCell.Position myPos = GetCellPosition();
				MapCell.Position p2mVec = pPos - myPos;
				int dist = p2mVec.Length();
				Bobo.BoboStatus st = GetStatus();
				// A straight shot needs the player within attackRange and exactly one offset
				// component at zero, that is on the same row or column: an offset of (3, 0)
				// qualifies, while (2, 1) and (0, 0) do not.
				if( dist <= st.attackRange)
				{	// 攻撃可能な場合.
					if(( p2mVec.x == 0 && p2mVec.y != 0)
					|| ( p2mVec.x != 0 && p2mVec.y == 0 ) )
					{
						// The unit turns to face the player without walking even if the fire-line
						// check then fails, in which case the decision falls through to the
						// cross-shot roll.
						ChangeCharacterDir( p2mVec.ToVector3(), false);
						if( IsFireLineEnable( pPos, st.attackRange))
						{
							// Queued in this order so they run one after another: wind-up for
							// attackWaitTime, the shot, a one-second pause, then a new decision.
							m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AttackWait( _tThis, _nExecNum, _fExecSec, _tParam);}, st.attackWaitTime, false);
							m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_Attack( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
							m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_Wait( _tThis, _nExecNum, _fExecSec, 1.0f);}, null, false);
							//
							m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
							return true;
						}
					}
				}

				// クロスショット攻撃の抽選.
				if( Random.Range( 0, 100) < st.crossAttackLotty)
				{
					m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AttackXWait( _tThis, _nExecNum, _fExecSec, _tParam);}, st.attackWaitTime, false);
					m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AttackX( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
					m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_Wait( _tThis, _nExecNum, _fExecSec, 1.0f);}, null, false);
					//
					m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
					return true;
				}
			}
			// Otherwise the path built above is walked.
			m_taskManager.Add((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMove( _tThis, _nExecNum, _fExecSec, _tParam);}, mPath, false);
			return true;
			}
		}

		//------
		// [タスク処理]AIステータス["移動"]
		private bool Task_AiStateMove( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock( this){
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}

			if( tParam == null)
			{	// 引数エラー.
				m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
				return true;
			}
			MapPath mPath = (MapPath)tParam;
			MapPath.Info info = mPath.GetNowInfo();
			if( info == null)
			{	// RESET.
				m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
				return true;
			}
			MapPath.Info infoNext = mPath.GetNextInfo();
			if( infoNext != null)
			{
				// On the first run the target cell's movability is rechecked, and if it is blocked
				// a fresh path is planned; a null result makes the new move task return to
				// Task_AiStateMain.
				if( nExecNum <= 1)
				{	// パスが設定された後、最初のチェック.
					// 移動できなくなっている場合は移動先を再考する.
					if( !infoNext.cell.IsMoveStatus( GetMoveFilter()))
					{
						MapPath mPath2 = CreateNextMovePath();
						m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMove( _tThis, _nExecNum, _fExecSec, _tParam);}, mPath2, false);
						return true;
					}
				}
				else
				{	// 通常処理.
					// 移動できなくなっている場合は逆走する.
					if( !infoNext.cell.IsMoveStatus( GetMoveFilter()))
					{
						mPath.Reverse();
						mPath.Reset();
						MapPath _mPath = mPath;
						m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMove( _tThis, _nExecNum, _fExecSec, _tParam);}, _mPath, false);
						return true;
					}
				}
			}
			//
			Bobo.BoboStatus st = GetStatus();
			if( st.speed <= 0.0f)
			{
				return false;
			}
			CommonWork cw = BomGameEngine.GetCommonWork();
			float fDeltaTime = cw.GameTimer.GetDeltaTime();
			// A frame delta of 0.5 s or more skips movement for that frame.
			if( 1.0f / 2.0f <= fDeltaTime)
			{	// FPSが×2以下となったら処理を停止.
				return false;
			}
			// Example: speed 0.5 and a delta of 0.02 s move 0.04 of the cell vector, so one cell
			// takes 25 frames.
			Vector3 moveVec = info.nextWorldVec * ( fDeltaTime / st.speed);
			ChangeCharacterDir( moveVec, true);
				// 座標を移動させると
				// セルを飛び越え移動、

			Vector3 nextCellWorldPos = info.coreWorldPos + info.nextWorldVec;
			SetCorePosition( GetCorePosition() + moveVec);
			//
			Vector3 backupVec = nextCellWorldPos - GetCorePosition();
			// While the vector left to the target has the same direction type as the step, the
			// unit is short of the cell; once that changes it has reached or passed it and is
			// snapped onto the cell.
			if( GetUtility.GetDirType( backupVec) == GetUtility.GetDirType( info.nextWorldVec))
			{	// 向かうセルに到達していない場合.
				return false;
			}
			// セルの移動処理.
			SetCorePosition( nextCellWorldPos);
			// Next advances along the path; true queues this move task again with the same path,
			// false hands control back to Task_AiStateMain.
			bool nextRs = mPath.Next();

			if( nextRs)
			{	// 移動を続ける場合は再度このタスクを.
				m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMove( _tThis, _nExecNum, _fExecSec, _tParam);}, mPath, false);
			}
			else
			{	// 移動を終えた場合は、状態設定タスクに移る.
				m_taskManager.AddNext((int)TASK_TYPE.AI, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_AiStateMain( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);
			}

			return true;
			}
		}



		//------
		// [タスク処理]発射前準備処理.
		private bool Task_AttackWait( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}
			//
			float fWaitSec = 1.0f;
			if( tParam != null)
			{
				fWaitSec = (float)tParam;
			}
			//--
			if( nExecNum == 1)
			{
				//----
				// 攻撃アニメーション再生.
				if( m_animCtrl != null)
				{
					m_animCtrl.PlayAttackWait( BomType.DIR_TYPE.NON, string.Empty);
					m_animCtrl.SetLock( true);
				}

				//----
				//
				return false;
			}
			if( fExecSec < fWaitSec)
			{
				return false;
			}
			return true;
		}
		//------
		// [タスク処理]発射前準備処理.
		private bool Task_AttackXWait( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}
			//
			float fWaitSec = 1.0f;
			if( tParam != null)
			{
				fWaitSec = (float)tParam;
			}
			//--
			if( nExecNum == 1)
			{
				//----
				// 攻撃アニメーション再生.
				if( m_animCtrl != null)
				{
					m_animCtrl.PlayAttackWait( BomType.DIR_TYPE.NON, "x");
					m_animCtrl.SetLock( true);
				}

				//----
				//
				return false;
			}
			if( fExecSec < fWaitSec)
			{
				return false;
			}
			return true;
		}
		//------
		// [タスク処理]AIステータス["爆弾攻撃"]
		private bool Task_Attack( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}
			//--
			if( nExecNum == 1)
			{
				//----
				// 攻撃アニメーション再生.
				if( m_animCtrl != null)
				{
					m_animCtrl.PlayAttack( BomType.DIR_TYPE.NON, string.Empty);
					m_animCtrl.SetLock( true);
				}

				//----
				// 通常攻撃(バレットで攻撃する処理)
				Vector3[] dirs = BomType.GAME_BASE_PARAM.DIR_LIST;
				// One FIRE bullet per DIR_LIST entry; a null from CreateBullet skips that
				// direction, and the sound plays once either way.
				foreach( Vector3 fireDir in dirs)
				{
					Bullet bullet = Bullet.CreateBullet( this, BomType.BULLET_TYPE.FIRE, GetFirePosition());
					if( bullet != null)
					{
						bullet.Fire( fireDir, GetStatus().bulletSpeed);
					}
				}
				//
				BomGameEngine.GetInstance().GetSoundEngine().Play( USndDefine.LabelString.SE_BOBO_FIRE, 0.0f, 0);
				//
				return false;
			}
			// The attack pose is held for one second, then the animation is unlocked and a new
			// cooldown starts, which keeps Task_AiStateMain from attacking again until coolTime
			// has passed.
			if( fExecSec < 1.0f)
			{
				return false;
			}
			//
			if( m_animCtrl != null)
			{
				m_animCtrl.SetLock( false);
				m_animCtrl.ChangeAnimation( false);
			}

			//
			m_taskManager.Add((int)TASK_TYPE.COOL_TIME, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_CheckCoolTime( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);

			//
			return true;
		}
		//------
		// [タスク処理]AIステータス["ｘ爆弾攻撃"]
		private bool Task_AttackX( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool rs = ExecuteEvent();
			if( rs)
			{	// イベント発行済み
				return true;
			}
			//--
			if( nExecNum == 1)
			{
				//----
				// 攻撃アニメーション再生.
				if( m_animCtrl != null)
				{
					m_animCtrl.PlayAttack( BomType.DIR_TYPE.NON, "x");
					m_animCtrl.SetLock( true);
				}

				//----
				// 斜め攻撃(バレットで攻撃する処理)
				Vector3[] dirs = BomType.GAME_BASE_PARAM.DIR_LIST_CROSS;
				// ENERGY bullets go along DIR_LIST_CROSS, and here the sound plays once for each
				// bullet actually created.
				foreach( Vector3 fireDir in dirs)
				{
					Bullet bullet = Bullet.CreateBullet( this, BomType.BULLET_TYPE.ENERGY, GetFirePosition());
					if( bullet != null)
					{
						bullet.Fire( fireDir, GetStatus().bulletSpeed);
						BomGameEngine.GetInstance().GetSoundEngine().Play( USndDefine.LabelString.SE_BOBO_FIRE_02, 0.0f, 0);
					}
				}
				//
				return false;
			}
			// The pose is held for one second before the animation is released and the cooldown
			// restarts.
			if( fExecSec < 1.0f)
			{
				return false;
			}
			//
			if( m_animCtrl != null)
			{
				m_animCtrl.SetLock( false);
				m_animCtrl.ChangeAnimation( false);
			}

			//
			m_taskManager.Add((int)TASK_TYPE.COOL_TIME, (ID _tThis, int _nExecNum, float _fExecSec, object _tParam)=>{return Task_CheckCoolTime( _tThis, _nExecNum, _fExecSec, _tParam);}, null, false);

			//
			return true;
		}



		//------
		// [タスク処理]AIステータス["撃破された"]
		private bool Task_AiStateDead( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock( this){
			// The first run starts the death animation, locks it, resets the graphics colour to
			// white and turns off collisions; later runs wait for the animation to end, then pass
			// the object to DestroyUnitGameObject.
			if( nExecNum == 1)
			{	// 状態「死」に変更.
				m_animCtrl.PlayDead();
				m_animCtrl.SetLock(true);
				SetGraphicsColor( Color.white);
				// 死亡しているので、互いに衝突しない状態にしておく.
				SetCollisionEnableAll( false);
				return false;
			}

			if( !m_animCtrl.IsAnimationFinished())
			{
				return false;
			}
			DestroyUnitGameObject();
			return true;
			}
		}



		//-----
		// [タスク処理]クールタイムがたまるまで待つ.
		private bool Task_CheckCoolTime( ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// coolTime is read again on every run, so a change to the level entry affects a
			// cooldown already running; finishing empties COOL_TIME and lets Task_AiStateMain
			// consider an attack.
			float fCoolTime = GetStatus().coolTime;
			if( fExecSec < fCoolTime)
			{
				return false;
			}
			return true;
		}
	}
}
