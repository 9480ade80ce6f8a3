/*
 * Drives an enemy that wanders the grid and throws bombs lying in neighbouring cells. Its
 * behaviour runs as TaskManager tasks in INPUT and AI categories, executed each frame after a
 * separate initialization phase. A task returning true is finished, and false keeps it for the
 * next frame. Task_AiStateMain either queues a wind-up, a throw, a recovery wait and a new choice
 * that avoids the throw direction, or starts a one-cell walk. Task_AiStateMove chains further
 * walks or hands control back to Task_AiStateMain. ExecuteEvent, called by the waiting, moving and
 * throwing tasks, swaps the queue for the death sequence on a kill.
 */
using UnityEngine;
using System;
using USnd;
using LORBERIA;

namespace Bom
{
	public class Handy : Enemy
	{
		/// <summary>
		/// Per-level tuning: speed is seconds per cell, throwPow is how many cells past the bomb it
		/// lands, and throwCast is the wind-up before a throw, in seconds.
		/// </summary>
		[System.Serializable]
		protected class HandyStatus
		{
			public float speed = 1.0f;
			public int throwPow = 3;	// 射程
			public float throwCast = 1.0f;	// 投げる前のタメ時間
		};



		// タスクタイプ
		private enum TASK_TYPE
		{
			/// <summary>
			/// These values double as TaskManager category indices; Update runs INPUT and then AI
			/// each frame.
			/// </summary>
			INITIALIZE = 0,	// 初期化
			INPUT,			// 入力
			AI,				// AI
			MAX_NUM
		}
	
		// アニメーションコントローラ
		private EnemyAnimationController	m_animCtrl = null;

		// ハンディのレベルごとのパラメータ
		[SerializeField]
		private HandyStatus[] m_levelStatusList = new HandyStatus[1];
		
		// タスク
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		

		// Awake
		protected override void Awake()
		{
			base.Awake();

			return;
		}

		// Use this for initialization
		protected override void Start ()
		{
			base.Start();

			return;
		}
		
		// Update is called once per frame
		protected override void Update ()
		{
			// The lock is reentrant, so tasks that lock(this) again while Update holds it do not
			// block.
			lock(this)
			{
				base.Update();

				// Only initialization runs until that category empties, whatever the pause state.
				if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == false)
				{ // 初期化中
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);

					return;
				}

				if(IsPause() == true)
				{
					return;
				}


				// 初期化終了
				for(int i = (int)TASK_TYPE.INITIALIZE + 1; i < (int)TASK_TYPE.MAX_NUM; i++)
				{
					m_taskManager.Execute(i);
				}

				return;
			}
		}

		// 他のゲームユニットと衝突した時のコールバック
		public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
		{
			base.OnUnitCollisionEnter2D(colData);

			return;
		}
		
		// ゲームユニット削除
		public override void DestroyUnitGameObject()
		{
			PrefabPool.DestroyReuse(this.gameObject);

			return;
		}



		// ゲームユニット初期化
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			
			// Each call queues another initialization task. Any extra copy finishes at once,
			// because Task_Initialize returns true for a unit that is already initialized.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);

			return;
		}

		// ゲームユニット再初期化
		public override void ResetGameUnit()
		{ // 初期化してやり直したい時に
			base.ResetGameUnit();

			m_taskManager.RemoveAll();

			return;
		}

		// ポーズ設定
		public override void SetPause(bool enable)
		{ // タスクマネージャを止める
			base.SetPause(enable);

			m_taskManager.PauseAll(enable);

			return;
		}

		// キャラクタ向きの変更
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
		{
			// The facing on the animator changes only when the base accepts the direction; the
			// walk flag and animation refresh happen on every call.
			bool result = base.ChangeCharacterDir(dir, move);

			if(result == true && m_animCtrl != null)
			{
				m_animCtrl.SetStateDir(dir);
			}


			if(m_animCtrl != null)
			{
				m_animCtrl.SetStateWalk(move);
				m_animCtrl.ChangeAnimation(true);
			}


			return result;
		}
		
		// キャラクタの死亡コールバック
		public override void CallbackCharacterDead(GameUnit killerUnit = null)
		{
			lock (this)
			{
				// 更新停止中に呼ばれるため
				if(m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateDead) == true)
				{
					return;
				}

				base.CallbackCharacterDead(killerUnit);

				
				Control((int)Character.CONTROL_TYPE.EVENT);

				return;
			}
		}

		// 移動速度の設定
		public override void SetSpeed(float speed)
		{
			// Non-positive values are rejected because movement divides frame time by speed.
			if(speed <= 0.0f)
			{
				return;
			}

			GetStatus().speed = speed;

			return;
		}

		// 移動速度の取得
		public override float GetSpeed()
		{
			return GetStatus().speed;
		}



		// AI初期化
		public override void ResetAI()
		{
			lock(this)
			{
				base.ResetAI();

				// Drops the queued AI steps, including a pending throw, and restarts from choosing
				// an action.
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);


				return;
			}
		}

		// 自身のパラメータの取得
		protected HandyStatus GetStatus()
		{
			if(m_levelStatusList.Length == 0)
			{
				return new HandyStatus();
			}


			// The level is clamped into the list: with two entries, level 4 uses index 1 and level
			// -3 uses index 0.
			int level = m_enemyBaseParam.enemyLevel;

			if(level < 0)
			{
				level = 0;
			}
			else if(m_levelStatusList.Length <= level)
			{
				level = m_levelStatusList.Length - 1;
			}

			return m_levelStatusList[level];
		}

		// キャラクタのコントロールイベントの更新
		protected bool ExecuteEvent()
		{
			// On a kill the whole queue is replaced by the death task, and true makes the calling
			// task stop at once.
			if(GetNowControl(Character.CONTROL_TYPE.KILL) != 0)
			{ // キャラクタが倒された

				// 初期化
				m_taskManager.RemoveAll();
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateDead);


				return true;
			}
			

			return false;
		}





		// 通常の場合の次の移動先計算
		protected MapPath CreateNextMovePath(Vector3 noMoveDir)
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
			MapCell.Position nowPos = GetCellPosition();


			// Scans DIR_LIST cyclically from a random start; start 2 checks 2, 3, 0, 1.
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
			int startDir = UnityEngine.Random.Range(0, 4);

			// The excluded direction is reduced to one axis so it can be compared with the
			// DIR_LIST entries.
			noMoveDir = GetUtility.GetLongDirNormal(noMoveDir);

			MapCell nextCell = null;

			for(int i = 0; i < dirList.Length; i++)
			{
				int dirId = (startDir + i) % dirList.Length;
				Vector3 tmpV = dirList[dirId];
				MapCell.Position checkPos = nowPos + tmpV;
				MapCell checkCell = map.GetCell(checkPos);

				if(checkCell == null)
				{ // マップ外
					continue;
				}

				if(checkCell.IsMoveStatus(GetMoveFilter()) == false)
				{
					continue;
				}

				// zako他キャラチェック
				if(checkCell.IsUnit<Enemy>() == true)
				{
					continue;
				}

				nextCell = checkCell;

				// Every usable cell is remembered, but the scan stops only at one that is neither
				// straight back nor the excluded direction. If all usable cells are excluded, the
				// last one found is used, so the unit turns back only when nothing else is open.
				if(tmpV != (-GetCharacterDir()) && noMoveDir != tmpV)
				{
					break;
				}
			}

			// Returning null makes Task_AiStateMove return control to Task_AiStateMain.
			if(nextCell == null)
			{ // 全方向移動不可能
				return null;
			}
			


			MapPath path = new MapPath(map);

			path.Add(nowPos);
			path.Add(nextCell.GetPosition());

			return path;
		}



		// 初期化
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// An initialized unit finishes without queuing another AI task.
				if(IsInitialized() == true)
				{ // 初期化済み
					return true;
				}


				// マップ情報初期化完了待ち
				CommonWork work = BomGameEngine.GetCommonWork();

				// Returning false retries each frame until the map and base setup are ready and
				// the unit has popped.
				if(work == null || work.Map == null)
				{
					return false;
				}

				if(IsEnemyBaseInitialized() == false || IsPoped() == false)
				{ // 基本初期化が完了してない
					return false;
				}
				

				// キャラクタコントローラー設定
				GameObject gfx2d = GetUnitGraphics2DObject();

				if(m_animCtrl == null)
				{
					m_animCtrl = gfx2d.GetComponent<EnemyAnimationController>();
				}

				m_animCtrl.ClearState();
				ChangeCharacterDir(Vector3.down, false);


				// 動作パターン
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
				
				InitializeFinished();


				return true;
			}
		}

		// 時間経過
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The delay in seconds is measured by fExecSec; null means zero. The kill check runs
			// before the timer.
			float endTime = 0.0f;

			if(tParam != null)
			{
				endTime = (float)tParam;
			}

			
			// コントロールイベントの更新
			bool exec = ExecuteEvent();

			if(exec == true)
			{
				return true;
			}


			if(fExecSec < endTime)
			{
				return false;
			}

			return true;
		}





		// AI状態:基本
		private bool Task_AiStateMain(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// コントロールイベントの更新
				bool exec = ExecuteEvent();

				if(exec == true)
				{
					return true;
				}


				// 除外ベクトル
				Vector3 noMoveDir = Vector3.zero;

				// The direction of the previous throw, passed in by the choice queued after it;
				// zero when none.
				if(tParam != null)
				{
					noMoveDir = (Vector3)tParam;
				}


				Map map = BomGameEngine.GetCommonWork().Map;
				MapCell.Position nowPos = GetCellPosition();
				Vector3[] dirV = BomType.GAME_BASE_PARAM.DIR_LIST;
				

				// 投げるが判定
				Bomb throwBomb = null;

				foreach(Vector3 dir in dirV)
				{ // 爆弾チェック
					MapCell checkCell = map.GetCell(nowPos + dir);

					if(checkCell == null)
					{
						continue;
					}

					Bomb bomb = checkCell.GetUnit<Bomb>();

					if(bomb == null)
					{
						continue;
					}

					// 最も長い時間爆発しない爆弾を選択する
					if(throwBomb == null || throwBomb.GetBombTimeCount() < bomb.GetBombTimeCount())
					{
						throwBomb = bomb;
					}
				}

				// Queues the wind-up, the throw, a 0.5 s recovery and a new choice. With throwCast
				// 1.0 the next decision comes about 1.5 s later.
				if(throwBomb != null)
				{
					HandyStatus status = GetStatus();
					// The direction toward the bomb is passed to the next choice, so the walk
					// after a throw prefers other directions.
					Vector3 nowDir = (throwBomb.GetCellPosition() - GetCellPosition()).ToVector3().normalized;

					// 投げタメ
					m_taskManager.Add((int)TASK_TYPE.AI, Task_Wait, status.throwCast);
					// 爆弾投げ
					m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateThrow, throwBomb);

					// 隙発生タメ
					m_taskManager.Add((int)TASK_TYPE.AI, Task_Wait, 0.5f);
					// アイテム投げ終了後再抽選
					m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain, nowDir);

					
					
					return true;
				}
				
				MapPath path = CreateNextMovePath(noMoveDir);

				// With no bomb to throw, the unit walks; with no open cell, returning false
				// retries next frame.
				if(path != null)
				{ // 移動
					m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMove, path);
					
					return true;
				}
				


				// 動けない


				return false;
			}
		}

		// AI状態:移動
		private bool Task_AiStateMove(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// コントロールイベントの更新
				bool exec = ExecuteEvent();

				if(exec == true)
				{
					return true;
				}


				if(tParam == null)
				{ // 通路が無い
					m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);

					return true;
				}

			
				MapPath path = (MapPath)tParam;
				 
				MapPath.Info nowInfo = path.GetNowInfo();

				if(nowInfo == null)
				{ // 通路の在庫切れ
					m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);

					return true;
				}
				

				// 壁チェック
				MapPath.Info nextInfo = path.GetNextInfo();

				if(nextInfo != null)
				{
					// A blocked next cell gets a new path on the first run, which may be null.
					// Once movement has begun, the path is reversed and restarted so the unit goes
					// back.
					if(nExecNum <= 1)
					{
						if(nextInfo.cell.IsMoveStatus(GetMoveFilter()) == false)
						{ // 動けない
							MapPath nextPath = CreateNextMovePath(Vector2.zero);

							m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, nextPath);

							return true;
						}
					}
					else
					{
						if(nextInfo.cell.IsMoveStatus(GetMoveFilter()) == false)
						{ // 動けない
							path.Reverse();
							path.Reset();
							MapPath nextPath = path;

							m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, nextPath);

							return true;
						}
					}
				}
		
				// 移動
				HandyStatus status = GetStatus();
		
				// A speed of zero or less holds the unit in place.
				if(status.speed <= 0.0f)
				{
					return false;
				}

				CommonWork work = BomGameEngine.GetCommonWork();
				float dTime = work.GameTimer.GetDeltaTime();

				// 大きな隙間が出来ないように
				if(0.5f <= dTime)
				{ // ハイドチェック、最小限のフレーム数の削除
					// Frames of 0.5 s or longer move nothing, so a stall cannot jump the unit far.
					return false;
				}

				// speed is seconds per cell: with speed 1.0 and dTime 0.02, each frame covers 2%
				// of nextWorldVec.
				Vector3 move = nowInfo.nextWorldVec * (dTime / status.speed);

				ChangeCharacterDir(move);

				Vector3 checkPos = nowInfo.coreWorldPos + nowInfo.nextWorldVec;

				SetCorePosition(GetCorePosition() + move);

				Vector3 checkVec = checkPos - GetCorePosition();


				// Once the vector to the target centre stops pointing the same way as the step,
				// the unit has passed the centre and is snapped onto it.
				if(GetUtility.GetDirType(nowInfo.nextWorldVec) == GetUtility.GetDirType(checkVec))
				{ // 同方向移動
					return false;
				}


				// マップ中心線超過
				SetCorePosition(checkPos);

				bool next = path.Next();

				if(next == true)
				{ // 次の経路有り
					m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, path);
				}
				else
				{ // 移動終了
					m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);
				}
				

				return true;
			}
		}

		// 爆弾投げ
		private bool Task_AiStateThrow(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// コントロールイベントの更新
			bool exec = ExecuteEvent();

			if(exec == true)
			{
				return true;
			}


			// 投げるが
			if(nExecNum == 1)
			{ // 投げる
				if(tParam == null)
				{
					return true;
				}

				Bomb bomb = (Bomb)tParam;

				// 爆弾状態チェック
				if(bomb.IsAlive() == false || bomb.IsExplosion() == true || bomb.IsKick() == true || bomb.IsThrow() == true)
				{
					return true;
				}

				
				// ハンディが爆弾の方を向く
				Vector3 nowDir = (bomb.GetCellPosition() - GetCellPosition()).ToVector3().normalized;

				ChangeCharacterDir(nowDir, false);

				// 爆弾投げ
				Vector2 vDir = GetCharacterDir();
				// The target is the bomb's cell plus facing times throwPow: with throwPow 3, a
				// bomb at (4,5) and facing (1,0), the target is (7,5).
				Bomb.ThrowParam throwParam = new Bomb.ThrowParam(bomb.GetCellPosition() + vDir*GetStatus().throwPow, vDir);

				bomb.Grasb();
				bomb.Throw(throwParam);
					

				// サウンド再生
				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BOMB_THROW);

				// Returning false after the throw lets the second run finish the task, so the
				// throw takes two frames.
				return false;
			}


			return true;
		}


		// AI動作:死亡
		private bool Task_AiStateDead(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// The first run starts the death animation and disables collisions. Later runs
				// wait for it to end, then remove the unit. This relies on m_animCtrl having been
				// set during initialization.
				if(nExecNum == 1)
				{ // 死亡開始
					m_animCtrl.PlayDead();
					m_animCtrl.SetLock(true);

					SetCollisionEnableAll(false);

					return false;
				}

				// アニメ終了チェック
				if(m_animCtrl.IsAnimationFinished(false) == false)
				{ // 死亡中
					return false;
				}


				// 死亡完了
				DestroyUnitGameObject();


				return true;
			}
		}
	} // class Handy
} // namespace Bom
