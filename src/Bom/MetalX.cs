/*
 * Drives an enemy that walks toward the player, runs a timed spark attack on a cooldown, and
 * teleports to a random cell when it is damaged, when IsUtility.IsNearBomb reports a bomb, or
 * after a warp cooldown. All behaviour runs as tasks queued in categories of a
 * LORBERIA.TaskManager. Update runs the initialization category alone until it finishes, then runs
 * every other category once per frame in enum order. A task returns false to be called again next
 * frame and true to finish, and tasks chain by adding further tasks to a category. Many tasks
 * first call ExecuteEvent, which turns a pending kill request into the death task after clearing
 * everything else.
 */
using UnityEngine;

namespace Bom {
//==============================================================================
/**
  @class MetalX
*///==============================================================

public class MetalX
		:	Enemy {
	/// <summary>
	/// ※詳細は各処理で解説
	/// </summary>
	private enum TASK_TYPE {
		/// <summary>
		/// Category indices into m_taskManager; Update runs every value after INITIALIZE and before
		/// MAX_NUM in this declaration order, so WARP tasks run before AI tasks in the same frame.
		/// </summary>
		INITIALIZE = 0, //!<初期化処理用タスクタイプ
		INPUT,
		WARP,
		WARP_CHECK,
		ATTACK,
		ATTACK_CHECK,
		AI,
		MOVE,
		/// <summary>
		/// Used only as the loop bound in Update, so any new category must be declared before it.
		/// </summary>
		MAX_NUM,
	}

	//! アニメーションコントローラー
	private EnemyAnimationController m_animCtrl = null;

	/// <summary>
	/// Per-level tuning set in the Inspector; GetStatus picks one entry by the enemy's level.
	/// </summary>
	[System.Serializable]
	protected class MetalXStatus {
		/// <summary>
		/// Parent object whose child DamageCollision components form the spark hitbox; if it is
		/// null, SetSparkDamageEnable does nothing and the spark attack deals no damage through it.
		/// </summary>
		public GameObject sparkDamageObject = null;
		//! 移動速度
		public float speed = 1.0f;
		//! 移動中の攻撃後待機時間
		public float attackWaitTime = 1.0f;
		//! スパーク攻撃のクールタイム
		public float coolTime = 5.0f;
		//! スパーク攻撃の基本時間
		public float sparkTime = 1.0f;
		//! ワープポイントまでのクールタイム
		public float warpCoolTime = 15.0f;
	}; //MetalXStatus

	/// <summary>
	/// レベル設定
	/// </summary>
	[SerializeField]
	protected MetalXStatus[] m_levelStatusList = new MetalXStatus[1];

	//! タスクマネージャー
	private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);


	#region Override
	/// <summary>
	/// 初期化処理。
	/// </summary>
	protected override void Awake() {
		// The spark hitbox starts disabled after base setup; only Task_AttackSpark turns it on,
		// halfway through an attack.
		base.Awake(); //※継承があるファイルのみ必要

		//--------
		SetSparkDamageEnable(false);
	} //Awake()

	/// <summary>
	/// 開始処理
	/// </summary>
	protected override void Start() {
		base.Start(); //※継承があるファイルのみ必要
	} //Start()

	/// <summary>
	/// 定期処理。
	/// </summary>
	protected override void Update() {
		// The same lock is taken by the callbacks and most tasks, because all of them edit
		// m_taskManager.
		lock (this) {
			base.Update(); //※継承があるファイルのみ必要

			//初期化タスクがある場合は、そっちを優先して処理
			if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ) {
				// While an initialization task is queued it runs alone, and the return skips every
				// other category until Task_Initialize returns true.
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}

			//定期処理停止
			if( IsPause() ) {
				// Pausing skips all task categories except initialization, which was already
				// handled above.
				return;
			}

			//--------
			for( int i = (int)TASK_TYPE.INITIALIZE+1; i < (int)TASK_TYPE.MAX_NUM; ++i ) {
				// Each remaining category is executed once per frame in enum order, from INPUT to
				// MOVE.
				m_taskManager.Execute(i, true);
			}
		}
	} //Update()

	/// <summary>
	/// 当たり判定処理
	/// </summary>
	/// <param name="colData">当たった相手の情報</param>
	public override void OnUnitCollisionEnter2D(UnitCollisionData colData) {
		base.OnUnitCollisionEnter2D(colData); //※継承があるファイルのみ必要
	} //OnUnitCollisionEnter2D()

	/// <summary>
	/// ダメージ通知コールバック処理
	/// </summary>
	/// <param name="damageUnit">ダメージを与えたキャラクター(ダメージ無しの場合は自分)</param>
	public override void CallbackCharacterDamage(GameUnit damageUnit) {
		lock (this) {
			// After the base handles the hit, a warp is reserved below; ReserveWarp does nothing
			// if a warp is already queued, so repeated hits do not stack warps.
			base.CallbackCharacterDamage(damageUnit); //※継承があるファイルのみ必要

			//--------
			ReserveWarp();
		}
	} //CallbackCharacterDamage()

	/// <summary>
	/// ユニットObject破棄
	/// </summary>
	public override void DestroyUnitGameObject() {
		// The object goes back to PrefabPool for reuse instead of being destroyed, so InitGameUnit
		// and ResetGameUnit must fully restart its tasks.
		PrefabPool.DestroyReuse(this.gameObject);
	} //DestroyUnitGameObject()

	/// <summary>
	/// ユニットObject初期化
	/// </summary>
	public override void InitGameUnit() {
		base.InitGameUnit();

		//--------
		if( m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) ) {
			// The emptiness check keeps repeated InitGameUnit calls from queuing a second
			// initialization task.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize, null);
		}
	} //InitGameUnit()

	/// <summary>
	/// ユニットObjectリセット
	/// </summary>
	public override void ResetGameUnit() {
		// After the base reset, every queued task is discarded, including a pending
		// initialization, so InitGameUnit has to queue a new one before the unit works again.
		base.ResetGameUnit();

		//--------
		m_taskManager.RemoveAll();
	} //ResetGameUnit()

	/// <summary>
	/// ポース状態設定
	/// </summary>
	/// <param name="enable">状態</param>
	public override void SetPause(bool enable) {
		// Task timers are paused together with the unit, so waits such as the warp and attack
		// cooldowns do not advance while paused.
		base.SetPause(enable);

		//--------
		m_taskManager.PauseAll(enable);
	} //SetPause()

	/// <summary>
	/// 移動タスク制御を行った後の処理
	/// </summary>
	/// <param name="dir">向き</param>
	/// <param name="move">移動か</param>
	/// <returns>向きが変わったか</returns>
	protected override bool ChangeCharacterDir(Vector3 dir, bool move = true) {
		//--------
		bool chgDir = base.ChangeCharacterDir(dir, move);

		// The facing animation is updated only when the base reports a change of direction.
		if(chgDir && m_animCtrl != null) {
			m_animCtrl.SetStateDir(dir);
		}

		// Walk and idle state are refreshed on every call, so ChangeCharacterDir(dir, false) stops
		// the walk animation without turning.
		if( m_animCtrl != null ) {
			m_animCtrl.SetStateWalk(move);
			m_animCtrl.ChangeAnimation(true);
		}

		return chgDir;
	} //ChangeCharacterDir()

	/// <summary>
	/// 死亡判定コールバック処理
	/// </summary>
	/// <param name="killerUnit">キラーとなったキャラクター(自殺の可能性有り)</param>
	public override void CallbackCharacterDead(GameUnit killerUnit) {
		lock (this) {
			// If the first AI task is already the death task, the death is being handled, so a
			// second death callback returns before reaching the base or issuing another kill.
			if( m_taskManager.IsTaskType(
					(int)TASK_TYPE.AI,
					0,
					Task_AiStateDead) ) {
				return;
			}

			// Control(KILL) below sets the request that ExecuteEvent reads through GetNowControl;
			// the next task that calls ExecuteEvent then replaces all tasks with Task_AiStateDead.
			base.CallbackCharacterDead(killerUnit); //※継承があるファイルのみ必要

			//他の攻撃で倒された?
			Control(CONTROL_TYPE.KILL);
		}
	} //CallbackCharacterDead()

	/// <summary>
	/// 速度設定
	/// </summary>
	public override void SetSpeed(float speed) {
		// Zero or negative values are ignored. Task_AiStateMove divides by this value, using it as
		// the seconds needed to cross one path step, so a larger value moves the enemy more
		// slowly.
		if( speed <= 0.0f ) {
			return;
		}

		// Writes into the status entry of the current level, so the new speed applies to that
		// level's entry.
		GetStatus().speed = speed;
	} //SetSpeed()

	/// <summary>
	/// 速度取得
	/// </summary>
	/// <returns>速度</returns>
	public override float GetSpeed() {
		return GetStatus().speed;
	} //GetSpeed()

	/// <summary>
	/// AIリセット処理
	/// 	※戻りを利用して、次のAIに切り替える事も可能
	/// </summary>
	public override void ResetAI() {
		lock (this) {
			// After the base reset, all tasks are cleared and only the main AI is queued, so
			// attack and warp checks are not requeued here.
			base.ResetAI();

			//--------
			m_taskManager.RemoveAll();
			m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain, null);
		}
	} //ResetAI()

	/// <summary>
	/// デフォルトの移動フィルタ(侵入可否状態フラグ)を取得
	/// </summary>
	/// <returns>値</returns>
	public override int GetDefaultMoveFilter() {
		// Both no-move bits are combined with OR, so the default filter covers soft blocks and
		// fall blocks.
		return MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK | MapCell.STATE_NO_MOVE_BIT.FALL_BLOCK;
	} //GetDefaultMoveFilter()
	#endregion Override


	#region Framework
	/// <summary>
	/// 	ステータス取得処理
	/// </summary>
	/// <returns>現在のレベルのステータス</returns>
	protected MetalXStatus GetStatus() {
		// With an empty list, a new instance with the field defaults is returned on each call.
		if( m_levelStatusList.Length == 0 ) {
			return new MetalXStatus();
		}
		// The level is clamped into the list range; with three entries, level 5 uses index 2 and
		// level -1 uses index 0.
		int level = m_enemyBaseParam.enemyLevel;
		if( level < 0 ) {
			level = 0;
		}
		else if( m_levelStatusList.Length <= level ) {
			level = m_levelStatusList.Length-1;
		}
		return m_levelStatusList[level];
	} //GetStatus()

	/// <summary>
	/// 	イベント処理
	/// 	① 各種条件を元に、イベントのハンドリングを行う
	/// 	※戻り値に応じた処理の中断を行う(各処理参照)
	/// </summary>
	/// <returns>処理中断の有無(中断:true 継続:false)</returns>
	protected bool ExecuteEvent() {
		//--------
		// 死亡指示がある場合のイベント処理
		if( GetNowControl(CONTROL_TYPE.KILL) != 0 ) {
			// A kill request clears every category and leaves only the death task. Callers return
			// true, which finishes the task that detected it.
			m_taskManager.RemoveAll();
			m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateDead, null);
			return true;
		}
		// No event, so the calling task goes on with its own work.
		return false;
	} //ExecuteEvent()

	/// <summary>
	/// 移動経路の生成
	/// </summary>
	/// <returns>移動経路情報</returns>
	protected MapPath CreateNextMovePath() {
		CommonWork work = BomGameEngine.GetCommonWork();
		Map posMap = work.Map;

		// Searches from the enemy's cell to the player's cell with the current move filter.
		MapSearch search = new MapSearch(BomGameEngine.GetCommonWork().Map);
		search.SyncStart(
			GetCellPosition(),
			work.Player.GetCellPosition(),
			new MapSearch.Param(1, GetMoveFilter(), null, null, null, true, true));

		//経路情報取得
		MapCell[] route = search.GetRouteCell();

		// If there is no route to the player, the enemy takes a single random step instead, which
		// can also be null.
		if( route == null ) {
			return CreateRandomMovePath();
		}

		//取得した経路情報から、移動経路を作る
		MapPath path = new MapPath(posMap);
		// The path starts at the enemy's own cell, followed by the route cells in order.
		path.Add(GetCellPosition());

		foreach( MapCell cell in route ) {
			path.Add(cell.GetPosition());
		}

		return path;
	} //CreateNextMovePath()

	/// <summary>
	/// ランダム移動経路の生成
	/// </summary>
	/// <returns>移動経路情報</returns>
	protected MapPath CreateRandomMovePath() {
		CommonWork work = BomGameEngine.GetCommonWork();
		Map posMap = work.Map;
		// Without a map there is nowhere to step, so no path is returned.
		if( posMap == null ) {
			return null;
		}

		//移動経路領域作成
		Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;

		//移動先判定
		int start = Random.Range(0, 4); //0/1/2/3
		MapCell.Position pos = GetCellPosition();
		MapCell hitCell = null;
		// Directions are tried in a rotation that starts at a random index; with four directions
		// and start 2, the order is 2, 3, 0, 1.
		for( int i = 0; i < dirList.Length; ++i ) {
			//移動先候補(ランダムに決定した値を基準)
			int idx = (start+i) % dirList.Length;
			Vector3 dir = dirList[idx];
			//移動先
			MapCell.Position getPos = pos + dir;
			MapCell cell = posMap.GetCell(getPos);
			// A candidate is skipped if it lies off the map, is blocked by the move filter or
			// already holds an Enemy.
			if( cell == null || !cell.IsMoveStatus(GetMoveFilter()) || cell.IsUnit<Enemy>() ) {
				continue;
			}

			//------------------------------
			hitCell = cell;
			break;
		}

		//移動に失敗
		if( hitCell == null ) {
			// If all neighbours are rejected, null is returned and the main AI tries again next
			// frame.
			return null;
		}

		//取得した経路情報から、移動経路を作る
		MapPath path = new MapPath(posMap);
		path.Add(pos);
		path.Add(hitCell.GetPosition());

		return path;
	} //CreateRandomMovePath()

	/// <summary>
	/// スパーク攻撃中のダメージセット処理の設定
	/// </summary>
	/// <param name="enable">使用の有無</param>
	protected void SetSparkDamageEnable(bool enable) {
		// Every DamageCollision under the spark object is switched together, so the hitbox is
		// either fully on or fully off.
		if( GetStatus().sparkDamageObject != null ) {
			DamageCollision[] damageList = GetStatus().sparkDamageObject.GetComponentsInChildren<DamageCollision>();
			foreach( DamageCollision damage in damageList ) {
				damage.SetCollisionEnable(enable);
			}
		}
	} //SetSparkDamageEnable()
	#endregion Framework


	#region Task
	/// <summary>
	/// ワープ予約 
	/// </summary>
	private void ReserveWarp() {
		// Only reserves when no warp is queued. Clearing AI and MOVE stops walking during the
		// one-second lead-in; ExecuteWarp restarts the main AI.
		if( m_taskManager.IsEmpty((int)TASK_TYPE.WARP) ) {
			m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);

			// Queued in order in WARP: a one-second Task_Wait, then Task_ExecuteWarp.
			m_taskManager.Add((int)TASK_TYPE.WARP, Task_Wait, 1.0f);
			m_taskManager.Add((int)TASK_TYPE.WARP, Task_ExecuteWarp, null);
		}
	} //ReserveWarp()

	/// <summary>
	/// ワープ実行処理
	/// </summary>
	private void ExecuteWarp() {
		//------------------------------
		//ワープアウトが始まるためにキャンセル
		LORBERIA.TaskManager.ID id = m_taskManager.GetTaskId(
			(int)TASK_TYPE.ATTACK, Task_AttackSpark, 0);
		// Only the spark task is removed. Task_AttackSparkEnd stays queued in ATTACK and still
		// runs, turning off the hitbox, the dark screen and the animation lock.
		if( id != null ) {
			m_taskManager.Remove(id);
		}

		//通常移動を行わせるために Move/Warp 系の始動準備
		m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
		// The main AI restarts at once; it holds while any WARP task is queued, so walking only
		// resumes after the warp-in.
		m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain, null);

		//次にワープ出来るかをチェックするため始動準備
		m_taskManager.RemoveCategory((int)TASK_TYPE.WARP);
		// Warp sequence: disappear and hide, wait one second, then reappear at a random cell.
		m_taskManager.Add((int)TASK_TYPE.WARP, Task_WarpOut, null);
		m_taskManager.Add((int)TASK_TYPE.WARP, Task_Wait, 1.0f);
		m_taskManager.Add((int)TASK_TYPE.WARP, Task_WarpIn, null);

		//ワープチェックをやり直すために始動準備
		m_taskManager.RemoveCategory((int)TASK_TYPE.WARP_CHECK);
		// Replacing the check task restarts its elapsed time, so the warp cooldown counts from
		// this warp.
		m_taskManager.Add((int)TASK_TYPE.WARP_CHECK, Task_CheckWarp, null);
	} //ExecuteWarp()

	/// <summary>
	/// 初期化処理
	/// ①初期化処理が必要な時に指定のタスクを処理	
	/// ②初期化処理がすべて終わったら、初期化終了を通知する
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			// Already initialized, so this task finishes without repeating setup.
			if( IsInitialized() ) {
				return true;
			}

			CommonWork work = BomGameEngine.GetCommonWork();
			//前提の共通が無ければ失敗
			if( work == null || work.Map == null || work.Player == null ) {
				// Returning false keeps initialization queued and retries each frame until the
				// shared map and player exist.
				return false;
			}

			//生成が終わっていなければ失敗
			if( IsEnemyBaseInitialized() == false || IsPoped() == false ) {
				return false;
			}


			//============================================================
			//--------
			GameObject graphicsBase = GetUnitGraphics2DObject();

			//アニメ
			if( m_animCtrl == null ) {
				// The controller is looked up once and kept; a pooled object reuses it on later
				// initializations.
				m_animCtrl = graphicsBase.GetComponent<EnemyAnimationController>();
			}

			m_animCtrl.ClearState();
			// Faces down without walking and refreshes the animation from the cleared state.
			ChangeCharacterDir(Vector3.down, false);

			//--------
			SetDarkScreenLightEnable(false);

			//------------------------------
			//タスクの停止していたものが動けるように始動準備
			if( m_taskManager.IsEmpty((int)TASK_TYPE.AI) ) {
				// Each category is seeded only if empty, so tasks that survived from before are
				// not duplicated.
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain, null);
			}

			//攻撃チェック
			if( m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK_CHECK) ) {
				// The first attack check waits three cooldowns; with coolTime 5, the first spark
				// can start after 15 seconds.
				m_taskManager.Add((int)TASK_TYPE.ATTACK_CHECK, Task_Wait, GetStatus().coolTime*3);
				m_taskManager.Add((int)TASK_TYPE.ATTACK_CHECK, Task_AttackCheck, null);
			}

			//ワープチェック
			if( m_taskManager.IsEmpty((int)TASK_TYPE.WARP_CHECK) ) {
				// The warp check's elapsed time starts here, so the first timed warp comes after
				// warpCoolTime.
				m_taskManager.Add((int)TASK_TYPE.WARP_CHECK, Task_CheckWarp, null);
			}

			//------------------------------
			//初期化終了通知
			InitializeFinished();
			// Finishing this task lets Update run the other categories from the next frame.
			return true;
		}
	} //Task_Initialize()

	/// <summary>
	/// 指定時間の待機処理
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//--------
		float waitSec = 0.0f;
		// With no parameter the wait is 0 seconds, so the task ends on its first call.
		if( tParam != null ) {
			waitSec = (float)tParam;
		}

		//--------
		//戻り値を 中断:true 終了:false と逆にしておく
		bool exit = ExecuteEvent();
		if( exit ) {
			return true;
		}

		//--------
		if( fExecSec < waitSec ) {
			// Finishes once the elapsed time reaches waitSec; with 1.0, it runs about one second.
			return false;
		}
		return true;
	} //Task_Wait()

	/// <summary>
	/// 移動が終わるまでの待機処理
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_MoveWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//移動が終わったら終了
		bool exit = ExecuteEvent();
		if( exit ) {
			return true;
		}
		// Keeps waiting while the AI category's current task is a move step.
		if( m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateMove) ) {
			return false;
		}
		return true;
	} //Task_MoveWait()

	/// <summary>
	/// AIタスクのポーズ制御処理
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_PauseAiTask(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		bool enable = false;
		if( tParam != null ) {
			enable = (bool)tParam;
		}

		// Pauses or resumes only the AI category, per the bool parameter (false if null), and
		// finishes at once.
		m_taskManager.PauseCategory((int)TASK_TYPE.AI, enable);
		return true;
	} //Task_PauseAiTask()

	/// <summary>
	/// その時のAIに切り替えるタスク
	/// ①移動経路を取得し、移動タスクに切り替える
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AiStateMain(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//戻り値を 中断:true 終了:false と逆にしておく
			bool exit = ExecuteEvent();
			if( exit ) {
				return true;
			}

			//ワープしようとしている場合は、移動を止める
			if( m_taskManager.IsEmpty((int)TASK_TYPE.WARP) == false ) {
				// While any warp task is queued, the main AI stays queued and makes no new path.
				return false;
			}

			//移動経路
			MapPath path = CreateNextMovePath();
			// If a path exists, one move task is queued and this task ends; a null path means
			// trying again next frame.
			if( path != null ) {
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMove, path);
				return true;
			}

			//何もやる事が無ければ何度でもやる
			return false;
		}
	} //Task_AiStateMain()

	/// <summary>
	///  実際の移動処理
	///  ①経路に沿って一マスずつ移動
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AiStateMove(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//戻り値を 中断:true 終了:false と逆にしておく
			bool exit = ExecuteEvent();
			if( exit ) {
				return true;
			}

			//------------------------------
			//移動経路が無い場合は通常AI
			if( tParam == null ) {
				// A move task without a path hands control back to the main AI.
				m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain, null);
				return true;
			}

			MapPath path = (MapPath)tParam;
			MapPath.Info nowPathInfo = path.GetNowInfo();
			// A path with no current step is finished, so control returns to the main AI.
			if( nowPathInfo == null ) {
				m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain, null);
				return true;
			}

			//※先に、次に通る場所が安全か調べて、危険なら移動しない
			MapPath.Info nextPathInfo = path.GetNextInfo();
			if( nextPathInfo != null ) {
				//移動開始時なら、経路を作り直す
				if( nExecNum <= 1 ) {
					// If the next cell is blocked at the first call of this move step, a fresh
					// path is built. A null result makes the next move task fall back to the main
					// AI.
					if( nextPathInfo.cell.IsMoveStatus(GetMoveFilter()) == false ) {
						//移動経路の変更をして、やり直し
						MapPath chgPath = CreateNextMovePath();
						m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, chgPath);
						return true;
					}
				}
				else {
					// If the next cell becomes blocked during the step, the same path is reversed
					// and rewound, so the enemy walks back the way it came.
					if( nextPathInfo.cell.IsMoveStatus(GetMoveFilter()) == false ) {
						//移動経路を反転させて終了
						path.Reverse();
						path.Reset();
						MapPath reversePath = path; //復帰用
						m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, reversePath);
						return true;
					}
				}
			}

			//移動処理。
			MetalXStatus status = GetStatus();
			// A non-positive speed would stall or invert movement, so the step waits.
			if( status.speed <= 0.0f ) {
				return false;
			}
			CommonWork work = BomGameEngine.GetCommonWork();
			float deltaTime = work.GameTimer.GetDeltaTime();
			// Frames with a delta of half a second or more are skipped without moving.
			if( 0.5f <= deltaTime ) {
				return false;
			}
			// The fraction of the step covered this frame is deltaTime / speed; with speed 1.0 and
			// deltaTime 0.02, it is 2% of nextWorldVec, so the step takes about 50 frames.
			Vector3 dtAmnoutVec = nowPathInfo.nextWorldVec * (deltaTime / status.speed);

			//移動方向をセット
			ChangeCharacterDir(dtAmnoutVec);

			//移動ベクトルを暫定移動先座標に加算
			Vector3 corePos = nowPathInfo.coreWorldPos + nowPathInfo.nextWorldVec;
			//移動
			SetCorePosition(GetCorePosition() + dtAmnoutVec);
			//移動方向ベクトル
			Vector3 overShoot = corePos - GetCorePosition();
			// If the vector still left to the target points the same way as the step, the target
			// is not reached yet. A changed direction type means the target was reached or passed.
			if( GetUtility.GetDirType(nowPathInfo.nextWorldVec)
					== GetUtility.GetDirType(overShoot) ) {
				return false; //移動時間が足りないので、移動未完了とする
			}

			//------------------------------
			//移動完了
			SetCorePosition(corePos);

			//次の情報が無かったら、AIリセットして終了
			bool next = path.Next();
			if( next ) {
				// The same path object moves on to its next step as a fresh move task, so nExecNum
				// starts over for each cell.
				m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, path);
			}
			else {
				// At the end of the path the main AI runs again and searches toward the player's
				// new position.
				m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain, null);
			}

			return true;
		}
	} //Task_AiStateMove()

	/// <summary>
	/// 攻撃実行前の待機
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AttackWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//戻り値を 中断:true 終了:false と逆にしておく
		bool exit = ExecuteEvent();
		// The wait defaults to one second if no parameter is given.
		if( exit ) {
			return true;
		}

		//------------------------------
		float waitSpace = 1.0f;
		if( tParam != null ) {
			waitSpace = (float)tParam;
		}

		//------------------------------
		//アニメーション開始
		if( nExecNum == 1 ) {
			//攻撃前アニメーション
			if( m_animCtrl != null ) {
				// On the first call, the pre-attack animation starts and the animation lock is
				// set.
				m_animCtrl.PlayAttackWait();

				//操作ロック
				m_animCtrl.SetLock(true);
			}

			return false;
		}

		//------------------------------
		//全ての時間が経ったかの判定
		if( fExecSec < waitSpace ) {
			// Finishes once the elapsed time reaches the wait.
			return false;
		}
		return true;
	} //Task_AttackWait()

	/// <summary>
	/// スパーク攻撃を始めるタスク
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AttackSpark(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//戻り値を 中断:true 終了:false と逆にしておく
		bool exit = ExecuteEvent();
		if( exit ) {
			return true;
		}

		//============================================================
		//--------
		if( nExecNum == 1 ) {
			//攻撃アニメーション
			if( m_animCtrl != null ) {
				// On the first call: attack animation, animation lock, dark-screen light and spark
				// sound. The hitbox is not enabled yet.
				m_animCtrl.PlayAttack();

				//操作ロック
				m_animCtrl.SetLock(true);
			}

			SetDarkScreenLightEnable(true);
			// $METALX_SPARK$ 音声
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_METALX_SPARK);
			return false;
		}

		//------------------------------
		//ダメージ開始までの処理をする
		MetalXStatus status = GetStatus();
		// Local data marks that damage has been enabled, so this runs once per task. With
		// sparkTime 1.0, the hitbox turns on at 0.5 seconds.
		if (m_taskManager.GetLocalData(tThis) == null &&
			(status.sparkTime * 0.5f) <= fExecSec) {
			m_taskManager.SetLocalData(tThis, true);

			//通常ダメージ
			SetSparkDamageEnable(true);
		}

		//------------------------------
		if( fExecSec < status.sparkTime ) {
			// The spark ends at sparkTime; Task_AttackSparkEnd, queued next, turns the hitbox off.
			return false;
		}
		return true;
	} //Task_AttackSpark()

	/// <summary>
	/// スパーク攻撃が終わって通常状態に戻すタスク
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AttackSparkEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//操作ロック解除
		if( m_animCtrl != null ) {
			// Undoes the setup from Task_AttackSpark and finishes in a single call.
			m_animCtrl.SetLock(false);
			m_animCtrl.ChangeAnimation(false);
		}

		//------------------------------
		SetSparkDamageEnable(false);
		SetDarkScreenLightEnable(false);
		return true;
	} //Task_AttackSparkEnd()

	/// <summary>
	/// ワープアウト処理
	/// 	※自身を見えなくしたり、当たり判定や移動判定を持たなくする
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_WarpOut(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//継続が不可能な状態か判定
			bool exit = ExecuteEvent();
			if( exit ) {
				return true;
			}

			//------------------------------
			if( nExecNum == 1 ) {
				//消去アニメーション
				if( m_animCtrl != null ) {
					// On the first call, the disappear animation starts and all collisions turn
					// off at once, so the enemy cannot be hit while fading.
					m_animCtrl.Play("warp_disappear");

					//操作ロック
					m_animCtrl.SetLock(true);
				}

				SetCollisionEnableAll(false);
				// $METALX_WARP_OUT$ 音声
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_METALX_WARP_OUT);
				return false;
			}

			//------------------------------
			if( m_animCtrl.IsAnimationFinished() == false ) {
				return false;
			}

			// Graphics are hidden only after the disappear animation has ended.
			SetGraphicsEnable(false);
			return true;
		}
	} //Task_WarpOut()

	/// <summary>
	/// ワープイン
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_WarpIn(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//継続が不可能な状態か判定
			bool exit = ExecuteEvent();
			if( exit ) {
				return true;
			}

			//------------------------------
			if( nExecNum == 1 ) {
				//出現アニメーション
				if( m_animCtrl != null ) {
					// On the first call, the enemy is made visible, moved to a new cell and starts
					// the appear animation.
					m_animCtrl.Play("warp_appear");

					//操作ロック
					m_animCtrl.SetLock(true);
				}

				//次のワープ位置を設定
				CommonWork work = BomGameEngine.GetCommonWork();

				SetGraphicsEnable(true);

				MapCell.Position pos = MapCell.Position.zero;
				// Up to 100 random reachable cells are tried, and any cell within two cells of the
				// player is rejected. If every try fails, the last candidate is used anyway.
				for( int i = 0; i < 100; ++i ) {
					pos = GetUtility.GetRandomMapCellPosition(GetMoveFilter());

					if( work.Player != null ) {
						int length = work.Player.GetCellLength(pos);
						if( length <= 2 ) {
							continue;
						}
					}

					break;
				}
				// The enemy is placed at the centre of the chosen cell.
				Vector3 corePos = BomGameEngine.GetCommonWork().Map.GetCellCenterWorldPos(pos);
				SetCorePosition(corePos);
				// $METALX_WARP_IN$ 音声
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_METALX_WARP_IN);
				return false;
			}

			//------------------------------
			if( m_animCtrl.IsAnimationFinished() == false ) {
				return false;
			}

			// After the appear animation, the lock is released and collisions return.
			if( m_animCtrl != null ) {
				m_animCtrl.SetLock(false);
				m_animCtrl.ChangeAnimation(false);
			}

			SetCollisionEnableAll(true);
			return true;
		}
	} //Task_WarpIn()

	/// <summary>
	/// 攻撃処理を始めるかチェックして開始
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AttackCheck(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			Player player = BomGameEngine.GetCommonWork().Player;
			// With no player, the check stays queued and retries each frame.
			if( player == null ) {
				return false;
			}

			//------------------------------
			//前の攻撃が終わるまで、またはワープが終わるまでは発行しない。
			if( m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK) == false
					|| m_taskManager.IsEmpty((int)TASK_TYPE.WARP) == false ) {
				// No new attack while an attack or its cooldown is queued, or while a warp is
				// queued.
				return false;
			}

			// The attack sequence runs spark, then cleanup, then a coolTime wait, which keeps
			// ATTACK busy through the cooldown.
			m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_AttackSpark, null);
			m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_AttackSparkEnd, null);
			m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Wait, GetStatus().coolTime);
			// A new check is queued and this one finishes; the new check cannot start an attack
			// until ATTACK is empty again.
			m_taskManager.Add((int)TASK_TYPE.ATTACK_CHECK, Task_AttackCheck, null);
			return true;
		}
	} //Task_AttackCheck()

	/// <summary>
	/// 死亡後処理タスク
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_AiStateDead(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//--------
			if( nExecNum == 1 ) {
				//スパークダメージを停止
				SetSparkDamageEnable(false);

				// On the first call, the spark hitbox and collisions turn off and the death
				// animation plays under the lock.
				m_animCtrl.PlayDead();
				m_animCtrl.SetLock(true);

				SetCollisionEnableAll(false);
				return false;
			}

			//--------
			if( m_animCtrl.IsAnimationFinished() == false ) {
				// The object returns to the pool once the death animation has finished.
				return false;
			}

			//--------
			DestroyUnitGameObject();
			return true;
		}
	} //Task_AiStateDead()

	/// <summary>
	/// ワープ実行タスク
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_ExecuteWarp(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		//--------
		ExecuteWarp();
		// All of the work is in ExecuteWarp, so this task finishes after one call.
		return true;
	} //Task_ExecuteWarp()

	/// <summary>
	/// ワープのチェック処理
	/// ①近くに爆弾があるか、クールタイムが経過したらワープを予約する
	/// </summary>
	/// <param name="tThis">自インスタンスのID</param>
	/// <param name="nExecNum">実行回数</param>
	/// <param name="fExecSec">実行開始時(nExecNum=0時)からの経過秒数[s]</param>
	/// <param name="tParam">パラメータ</param>
	/// <returns>終了判定(継続:false 終了:true)</returns>
	private bool Task_CheckWarp(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
		lock (this) {
			//ワープ中は発行しない。
			if( m_taskManager.IsEmpty((int)TASK_TYPE.WARP) == false ) {
				// While a warp is queued the check waits, and its elapsed time keeps counting.
				return false;
			}

			//------------------------------
			//近くに爆弾が無ければ、クールタイムが経過するまで待つ
			bool near = IsUtility.IsNearBomb(GetCorePosition(),
					GetCharacterDir());
			// Warps at once if a bomb is near; otherwise only after warpCoolTime. With 15, the
			// warp comes 15 seconds after this check started.
			if( near == false && fExecSec < GetStatus().warpCoolTime ) {
				return false;
			}

			//必ずワープ
			ReserveWarp();
			// Finishing here leaves WARP_CHECK empty until ExecuteWarp queues a new check.
			return true;
		}
	} //Task_CheckWarp()
	#endregion Task
} //MetalX
} //namespace Bom
