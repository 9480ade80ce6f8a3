/*
 * Drives an enemy that wanders one map cell at a time and sometimes sets off a hidden bomb on its
 * own cell. All of its behaviour runs as TaskManager tasks in three categories: initialize, AI and
 * cooldown. Update runs only the initialize category until that category is empty, then, unless
 * paused, runs the AI and cooldown categories each frame. AI tasks chain by queueing their
 * successor: the main task picks an attack or a move, and the attack passes through wind-up,
 * attack animation, explosion and a one-second wait. Most AI tasks call ExecuteEvent first, so a
 * pending kill replaces the whole queue with the death task.
 */
using UnityEngine;
using System;
using LORBERIA;
using USnd;
namespace Bom
{
	/// <summary>
	/// ばくだ
	/// </summary>
	public class Bakuda : Enemy
	{
		/// <summary>
		/// The values double as TaskManager category indices. Update runs every category from AI up
		/// to MAX_NUM - 1 each frame, so a new per-frame category must be placed before MAX_NUM.
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE	= 0,		//初期化
			AI,							//AI
			COOL_TIME,					//クールタイム
			MAX_NUM, //最大数
		};

		/// <summary>
		/// One tuning entry per enemy level, chosen by GetStatus. speed is the number of seconds
		/// taken to cross one cell, so a larger value is slower. coolTime is the number of seconds
		/// after initialization or an attack before another attack may be chosen.
		/// </summary>
		[Serializable]
		protected	class BakudaStatus
		{
			public float speed         = 2.0f;						//移動速度
			public BomType.BOMB_TYPE bombType     = BomType.BOMB_TYPE.NORMAL;
			public float coolTime      = 8.0f;						//クールタイム
			public int	 bombPow       = 1;							//爆弾の威力
			/// <summary>
			/// An attack is chosen only when a roll of 0 to 99 is greater than this value. At 30,
			/// rolls 31 to 99 win, so 69 of 100 main-task runs attack while the cooldown category
			/// is empty.
			/// </summary>
			public int	 attackLotty   = 30;							//攻撃抽選
		};

		private EnemyAnimationController	m_animCtrl = null;
		/// <summary>
		/// Created hidden during the attack wind-up; Task_Attack explodes it, or Task_AiStateDead
		/// destroys it.
		/// </summary>
		private Bomb						m_bomb     = null;

		[SerializeField]
		private	BakudaStatus[]			m_levelStatusList = new BakudaStatus[1];

		/// <summary>
		/// In the tasks below, a false return means the step is unfinished, and a true return means
		/// it is done.
		/// </summary>
		private TaskManager m_taskManager  = new TaskManager(10, 50, 1000);

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
		}

		//============================================================================================
		/**
		 * 更新
		 */
		protected override void Update()
		{
			// Monitor locks are re-entrant, so the task methods' own lock(this) blocks nest inside
			// this one on the same thread.
			lock(this) {
				base.Update();

				//初期化処理が終わっているか
				if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
					//初期化処理
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
					// Nothing else runs until Task_Initialize succeeds, and the pause check is
					// skipped while initializing.
					return;
				}else if(IsPause()){
					//ポーズ中
					return;
				}

				//通常タスク実行
				for(int i = (int)TASK_TYPE.AI, imax = (int)TASK_TYPE.MAX_NUM; i < imax; ++i)
				{
					m_taskManager.Execute(i, true);
				}
			}
		}

		//============================================================================================
		/**
		 * Unitが自身のCollider2Dに衝突している間毎フレーム通知
		 */
		public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
		{
			base.OnUnitCollisionEnter2D(colData); 
		}

		//============================================================================================
		/*
		 * ゲームオブジェクトをゲームから削除
		 */
		public override void DestroyUnitGameObject()
		{
			PrefabPool.DestroyReuse(gameObject);
		}

		//============================================================================================
		/*
		 * 処理関連初期化
		 */
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			// Prevents a second Task_Initialize being queued when InitGameUnit is called again
			// before the first one finishes.
			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize));
			}
		}
		//============================================================================================
		/*
		 * 処理・変数リセット
		 */
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			// Clears every category, including a pending initialize task, so InitGameUnit has to
			// queue initialization again before the unit acts.
			m_taskManager.RemoveAll();
		}

		//============================================================================================
		public override void LoadCacheData()
		{
			// Caching is done once per unit; later calls return before the base cache or the bomb
			// cache is touched.
			if(IsCacheLoaded() == true)
			{
				return;
			}

			base.LoadCacheData();

			// Pre-caches one normal bomb, which matches the default bombType used by
			// Task_AttackWait.
			Bomb.CacheBomb(BomType.BOMB_TYPE.NORMAL, 1);
		}

		//======================================================================
		//Pause
		public override void SetPause(bool enable)
		{
			base.SetPause(enable);
			m_taskManager.PauseAll(enable);
		}
		//============================================================================================
		//キャラクターの向き変更
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
		{
			// The base result decides whether the facing changed, and only then is the animation
			// direction updated. The walk flag and the animation refresh happen on every call,
			// including move=false calls that leave the unit standing facing down.
			bool bRt = base.ChangeCharacterDir(dir, move);
			if(bRt == true){
				if(m_animCtrl != null){
					m_animCtrl.SetStateDir(dir);
				}
			}

			if(m_animCtrl != null){
				m_animCtrl.SetStateWalk(move);
				m_animCtrl.ChangeAnimation(true);
			}

			return bRt;
		}

		//======================================================================
		//主人公に当たった事
		public override void CallbackCharacterDead(GameUnit killerUnit)
		{
			lock(this) {
				// When the first AI task is already the death task, the unit is dying, so repeated
				// hits are ignored and the kill is not requested twice.
				if(m_taskManager.IsTaskType((int)TASK_TYPE.AI, 0, 
						new TaskManager.Task(Task_AiStateDead)) == true){
					//Dead中だった
					return;
				}

				base.CallbackCharacterDead(killerUnit);

				// Only requests the kill. The next AI task that calls ExecuteEvent sees the
				// request and switches to the death sequence.
				Control((int)CONTROL_TYPE.KILL);	//死亡する
			}
		}

		//======================================================================
		//速度変更
		public override void SetSpeed(float speed)
		{
			// Rejecting non-positive values keeps the division by speed in Task_AiStateMove away
			// from zero and negative numbers.
			if(speed <= 0.0f){
				//0以下に設定できない
				return;
			}

			GetStatus().speed = speed;
		}

		public override float GetSpeed()
		{
			return GetStatus().speed;
		}

		//======================================================================
		public override void ResetAI()
		{
			lock(this) {
				base.ResetAI();

				// Only the AI category is cleared. A running cooldown task stays, so the next
				// attack still waits for it.
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);

				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));
			}
		}


		//======================================================================
		protected BakudaStatus GetStatus()
		{
			// With no entries configured, a new default entry is returned on each call.
			if(m_levelStatusList.Length == 0){
				return new BakudaStatus();	//仮
			}
			
			// The level is clamped into the list. With 3 entries, level -1 uses entry 0 and level
			// 5 uses entry 2.
			int index = m_enemyBaseParam.enemyLevel;
			if(index < 0){
				index = 0;
			}else if(m_levelStatusList.Length <= index){
				index = m_levelStatusList.Length - 1;
			}

			return m_levelStatusList[index];
		}

		//============================================================================================
		//イベント起動
		protected bool ExecuteEvent()
		{
			// Any non-zero KILL control counts as a kill request.
			if(GetNowControl(CONTROL_TYPE.KILL) == 0){
				return false;
			}

			//AI削除
			m_taskManager.RemoveAll();

			//死亡
			m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateDead));
			// Callers return true right after this. RemoveAll also emptied the cooldown category,
			// so the death task is the only queued work.
			return true;
		}
		//============================================================================================
		//次移動経路作成
		protected MapPath CreateNextMovePath()
		{
			CommonWork cWork =	BomGameEngine.GetCommonWork();
			Map 	   map   =	cWork.Map;

			MapCell.Position	curPos    = GetCellPosition();
			Vector3[]			dirList   = BomType.GAME_BASE_PARAM.DIR_LIST;

			// The random start index randomizes the scan order while still trying each direction
			// once. For example, a start of 2 over four directions tries 2, 3, 0 and then 1.
			int			dirIndex  = UnityEngine.Random.Range(0, 4);
			MapCell		cell      = null;
			for(int i = 0; i < dirList.Length; ++i)
			{
				int dirIndex2 = (dirIndex + i) % (dirList.Length);
				Vector3 dir = dirList[dirIndex2];

				MapCell.Position pos  = curPos + dir;
				MapCell          cell2= map.GetCell(pos);
				if(cell2 == null){
					//範囲外
					continue;
				}
				if(cell2.IsMoveStatus(GetMoveFilter()) == false){
					//移動できない
					continue;
				}

				// Cells already holding an Enemy are skipped, so enemies do not step onto one
				// another.
				if(cell2.IsUnit<Enemy>() == true){
					continue;
				}

				cell      = cell2;
				break;
			}

			if(cell == null){
				//次の経路なし
				return null;
			}

			// The path holds only the current cell and the chosen neighbour, so each path moves
			// the unit a single cell.
			MapPath path = new MapPath(map, 10);
			path.Add(curPos);
			path.Add(cell.GetPosition());

			return path; 
		}

		//============================================================================================
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				// An initialized unit finishes at once, so setup never runs twice.
				if(IsInitialized()){
					return true;
				}

				CommonWork cWork =	BomGameEngine.GetCommonWork();
				// Each unmet prerequisite below returns false, so the task tries again on a later
				// frame.
				if((cWork == null) || (cWork.Map == null)){
					//ワーク等未準備
					return false;
				}
				if(IsEnemyBaseInitialized() == false){
					//敵の基本情報未準備
					return false;
				}
				if(IsPoped() == false){
					//ポップしていない
					return false;
				}

				GameObject graphics2dObj = GetUnitGraphics2DObject();

				if(m_animCtrl == null){
					m_animCtrl = graphics2dObj.GetComponent<EnemyAnimationController>();
				}
				m_animCtrl.ClearState();

				SetDarkScreenLightEnable(false);		//暗幕の効果を受けない
				ChangeCharacterDir(Vector3.down, false);


				//タスク生成
				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));
				// Because a cooldown task is queued at start, no attack can be chosen until
				// coolTime seconds after initialization, which is 8 s by default.
				m_taskManager.Add((int)TASK_TYPE.COOL_TIME, new TaskManager.Task(Task_CheckCoolTime));

				InitializeFinished();

				return true;
			}
		}

		//============================================================================================
		//Wait処理
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// tParam is a boxed float number of seconds, and null means no wait. After an
			// explosion it is 1.0, which keeps the unit invincible for that long before
			// Task_SetInvincible clears it.
			float waitTime = 0.0f;
			if(tParam != null){
				waitTime = (float)tParam;
			}
			//==========
			bool execRt = ExecuteEvent();
			if(execRt == true){
				return true;
			}

			if(fExecSec < waitTime){
				return false;
			}

			return true;
		}

		//============================================================================================
		//Move待機
		private bool Task_MoveWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			//イベント起動
			bool execRt = ExecuteEvent();
			// Finishes once the AI category holds no Task_AiStateMove.
			if(execRt == true){
				return true;
			}

			//==========
			if(m_taskManager.IsTaskType((int)TASK_TYPE.AI, 
					new TaskManager.Task(Task_AiStateMove)) == true){
				//移動中
				return false;
			}

			//移動終了
			return true;
		}

		//============================================================================================
		//AI処理メイン
		private bool Task_AiStateMain(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				//イベント起動
				bool execRt = ExecuteEvent();
				if(execRt == true){
					return true;
				}

				// Both the lottery roll and an empty cooldown category are needed; if either
				// fails, the unit moves instead.
				if((GetStatus().attackLotty < UnityEngine.Random.Range(0, 100)) &&
				   (m_taskManager.IsEmpty((int)TASK_TYPE.COOL_TIME))){
					//攻撃
					m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AttackWait));
				}else{
					//移動
					MapPath movePath = CreateNextMovePath();
					// Returning false keeps the main task queued, so it rolls again on the next
					// run while every neighbour is blocked.
					if(movePath == null){
						//次の経路なし

						return false;
					}

					m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMove), movePath);
				}

				return true;
			}
		}

		//============================================================================================
		//移動
		private bool Task_AiStateMove(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				//イベント起動
				bool execRt = ExecuteEvent();
				if(execRt == true){
					return true;
				}

				// A null path, which CreateNextMovePath returns when the unit is boxed in, hands
				// control back to the main task.
				if(tParam == null){
					//無し
					m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));
					return true;
				}

				MapPath path = (MapPath)tParam;
				MapPath.Info nowInfo = path.GetNowInfo();
				if(nowInfo == null){
					//無し
					m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));
					return true;
				}

				MapPath.Info nextInfo = path.GetNextInfo();
				if(nextInfo != null){
					// On the first run, a blocked next cell means the path is stale, so a new path
					// replaces it. The new path can be null, and the null check above then handles
					// it.
					if(nExecNum <= 1){
						//最初は経路を作り直す
						if(nextInfo.cell.IsMoveStatus(GetMoveFilter()) == false){
							//次の 経路は塞がっている
							MapPath newPath = CreateNextMovePath();
							m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMove), newPath);
							return true;
						}
					}else if(nextInfo.cell.IsMoveStatus(GetMoveFilter()) == false){
						//移動中に塞がれたので引き返す
						path.Reverse();
						path.Reset();
						m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMove), path);
						return true;
					}
				}

				BakudaStatus status = GetStatus();
				if(status.speed <= 0.0f){
					//移動なし
					return false;
				}

				CommonWork cWork =	BomGameEngine.GetCommonWork();
				float  deltaTime = cWork.GameTimer.GetDeltaTime();
				// Frames with a delta of 0.5 s or more move nothing.
				if(0.5f <= deltaTime){
					//処理なし
					return false;
				}

				// speed is seconds per cell. With speed 2.0 and a 0.02 s frame, the unit moves 1%
				// of nextWorldVec, so it reaches the next cell in about 100 frames.
				Vector3 sub = nowInfo.nextWorldVec * (deltaTime / status.speed);
				ChangeCharacterDir(sub);

				//調整
				Vector3 nextCorePos = nowInfo.coreWorldPos + nowInfo.nextWorldVec;
				SetCorePosition(GetCorePosition() + sub);
				Vector3 beforeSub = nextCorePos - GetCorePosition();
				// While the remaining vector still points the same way as the step, the unit keeps
				// moving. Once the position passes the target, the direction types differ and the
				// unit is snapped onto the target.
				if(GetUtility.GetDirType(nowInfo.nextWorldVec) == GetUtility.GetDirType(beforeSub)){
					//移動待ち
					return false;
				}

				//到着
				SetCorePosition(nextCorePos);

				//次のMapPath
				bool nextFlag = path.Next();
				// true means another cell remains, so the same path is queued again. Otherwise the
				// main task chooses the next action.
				if(nextFlag == true){
					m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMove), path);
				}else{
					//次は移動側
					m_taskManager.AddNext((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));
				}

				return true;
			}
		}

		//============================================================================================
		//攻撃待機
		private bool Task_AttackWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				//イベント起動
				bool execRt = ExecuteEvent();
				if(execRt == true){
					return true;
				}

				// The first run is the wind-up. The bomb is created on the unit's cell, scaled to
				// zero, given the level's power and removed from the map's element list, and then
				// the fuse sound plays. The bomb is created only inside the controller check, so
				// without a controller no bomb exists.
				if(nExecNum == 1){
					SetDarkScreenLightEnable(true);				//暗幕の効果を受ける

					if(m_animCtrl != null){
						m_animCtrl.PlayAttackWait(BomType.DIR_TYPE.NON, string.Empty);
						m_animCtrl.SetLock(true);
						
						BakudaStatus status = GetStatus();
						
						m_bomb = Bomb.CreateBomb(this, status.bombType, GetCellPosition());
						if(m_bomb != null)
						{
							m_bomb.SetParam(new Bomb.Param(status.bombPow, 10000.0f));
							m_bomb.gameObject.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);	//表示しない
							m_bomb.SetFireRadarEnable(true);
							
							BomGameEngine.GetCommonWork().Map.RemoveElement(m_bomb);
						}
					}
	
					//SE再生(火打ち石)
					BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_FUSE);

					return false;
				}

				// Later runs wait for the wind-up animation to end before queueing the attack
				// animation.
				if(m_animCtrl.IsAnimationFinished(false) == false){
					return false;
				}

				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AttackWaitFinish));
				return true;
			}

		}
		private bool Task_AttackWaitFinish(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				//イベント起動
				bool execRt = ExecuteEvent();
				if(execRt == true){
					return true;
				}

				// The first run starts the attack animation; later runs wait for it to finish.
				if(nExecNum == 1){
					if(m_animCtrl != null){
						m_animCtrl.PlayAttack(BomType.DIR_TYPE.NON, string.Empty);
						m_animCtrl.SetLock(true);
					}

					return false;
				}

				if(m_animCtrl.IsAnimationFinished(false) == false){
					return false;
				}

				// The darkening effect is turned off before the explosion is queued.
				SetDarkScreenLightEnable(false);			//暗幕の効果等上書きする

				//爆発
				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_Attack), m_bomb);
				return true;
			}
		}

		//============================================================================================
		//攻撃
		private bool Task_Attack(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				//イベント起動
				bool execRt = ExecuteEvent();
				if(execRt == true){
					return true;
				}
				// Without a bomb, the unit returns straight to idle, the main task and a new
				// cooldown, skipping the explosion and the invincible window.
				if(m_bomb == null){
					//無し
					m_animCtrl.SetLock(false);
					ChangeCharacterDir(Vector3.down, false);
					m_animCtrl.ChangeAnimation(false);

					m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));

					//クールダウン
					m_taskManager.Add((int)TASK_TYPE.COOL_TIME, new TaskManager.Task(Task_CheckCoolTime));
					return true;
				}

				// The explosion happens once, on the first run. m_bomb is cleared so that the
				// death task no longer finds it.
				if(nExecNum == 1){
					SetInvincible(true);		//無敵状態にする
					
					m_bomb.Explosion(GetStatus().bombPow, true);
					m_bomb = null;

					SystemEffect.StartBlinkEffect(gameObject, 1.0f, 0.08f);
					
					//SE再生(爆発)
					BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_ENE_BOMB_EXP_01);

				}
				// Restoring idle and queueing the follow-up run in the same call as the explosion,
				// because this task then returns true.
				m_animCtrl.SetLock(false);
				ChangeCharacterDir(Vector3.down, false);
				m_animCtrl.ChangeAnimation(false);

				// Queued in order: one second of waiting, then invincibility off, then the main
				// task. A fresh cooldown starts in its own category at the same time.
				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_Wait), 1.0f);
				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_SetInvincible), false);

				m_taskManager.Add((int)TASK_TYPE.AI, new TaskManager.Task(Task_AiStateMain));

				//クールダウン
				m_taskManager.Add((int)TASK_TYPE.COOL_TIME, new TaskManager.Task(Task_CheckCoolTime));

				return true;
			}
		}

		//============================================================================================
		//死亡
		private bool Task_AiStateDead(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this) {
				// The first run starts the death animation, destroys any bomb still held from an
				// interrupted attack, and turns off collisions so that no further hits arrive.
				if(nExecNum == 1){
					m_animCtrl.PlayDead();
					m_animCtrl.SetLock(true);
					if(m_bomb != null){
						m_bomb.DestroyUnitGameObject();
						m_bomb = null;
					}
					SetCollisionEnableAll(false);

					return false;
				}

				if(m_animCtrl.IsAnimationFinished(false) == false){
					return false;
				}

				// The unit is returned to the pool only after the death animation ends.
				DestroyUnitGameObject();
				return true;
			}
		}

		//========================================
		//無敵にする
		private bool Task_SetInvincible(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null parameter turns invincibility off.
			bool param = false;
			if(tParam != null){
				param = (bool)tParam;
			}
			SetInvincible(param);
			return true;
		}
		//========================================
		//グラフィックの表示・非表示にする
		private bool Task_SetGraphicsEnable(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null parameter shows the graphics.
			bool param = true;
			if(tParam != null){
				param = (bool)tParam;
			}
			SetGraphicsEnable(param);
			return true;
		}

		//============================================================================================
		//クールタイム確認
		private bool Task_CheckCoolTime(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Finishes once the task has run for coolTime seconds. Until then COOL_TIME is not
			// empty, and Task_AiStateMain will not attack.
			if(fExecSec < GetStatus().coolTime){
				return false;
			}

			return true;
		}

	}
}
