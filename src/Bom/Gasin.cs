/*
 * Drives an enemy that wanders the grid and swallows bombs and items in neighbouring cells. All of
 * its behaviour runs as TaskManager tasks. After a separate initialization phase, each category
 * runs once per frame in enum order. A task that returns true is finished, and one that returns
 * false stays for the next frame, so behaviours are built by queuing waits, moves and bites in
 * sequence. The AI category alternates between choosing an action and walking a two-cell MapPath.
 * ATTACK and ITEM run the bite and the eating, and a permanent ANGER task bites a player standing
 * in the same cell.
 */
using UnityEngine;
using System;
using USnd;
using LORBERIA;

namespace Bom
{
	public class Gasin : Enemy
	{
		/// <summary>
		/// Per-level tuning entry. speed is the seconds taken to cross one cell and also the length
		/// of a bite, so a larger value means a slower unit.
		/// </summary>
		[System.Serializable]
		protected class GasinStatus
		{
			/// <summary>
			/// Root whose DamageCollision children SetDamageEnable switches on and off; when null,
			/// no bite colliders are touched.
			/// </summary>
			public GameObject damageObject = null;
			public float speed = 1.0f;
		};



		// タスクタイプ
		private enum TASK_TYPE
		{
			/// <summary>
			/// These values double as TaskManager category indices. Update runs 1 through MAX_NUM-1
			/// in this order each frame, so ATTACK runs before ITEM and ANGER is checked last.
			/// </summary>
			INITIALIZE = 0,	// 初期化
			INPUT,			// 入力
			AI,				// AI
			ATTACK,			// 攻撃
			ITEM,			// アイテム獲得
			ANGER,			// 怒り
			MAX_NUM
		}
	
		// アニメーションコントローラ
		private EnemyAnimationController	m_animCtrl = null;

		// ガシンのレベルごとのパラメータ
		[SerializeField]
		private GasinStatus[] m_levelStatusList = new GasinStatus[1];
		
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
			// C# locks are reentrant, so tasks that lock(this) again while Update holds the lock
			// do not block.
			lock(this)
			{
				base.Update();

				// While an initialization task is queued, only that category runs and pause is not
				// checked, so tasks added during initialization first run on a later frame.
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
			// The object goes back through PrefabPool.DestroyReuse instead of Object.Destroy.
			PrefabPool.DestroyReuse(this.gameObject);

			return;
		}



		// ゲームユニット初期化
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			// The guard keeps repeated InitGameUnit calls from queuing a second initialization
			// task.
			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == true)
			{
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
			}


			// Bite colliders start disabled; Task_Attack is the only place that turns them on.
			SetDamageEnable(false);

			return;
		}

		// ゲームユニット再初期化
		public override void ResetGameUnit()
		{ // 初期化してやり直したい時に
			base.ResetGameUnit();

			// Clears every category, including the permanent anger check.
			m_taskManager.RemoveAll();

			return;
		}

		// ポーズ設定
		public override void SetPause(bool enable)
		{ // タスクマネージャを止める
			base.SetPause(enable);

			// Pausing the tasks as well as the base state stops their time; Update also returns
			// early on IsPause once initialization is done.
			m_taskManager.PauseAll(enable);

			return;
		}

		// キャラクタ向きの変更
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
		{
			bool result = base.ChangeCharacterDir(dir, move);

			// The animator's direction changes only when the base accepts the new direction. The
			// walk flag and animation refresh happen on every call, so move false shows the idle
			// pose in the current facing.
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

			// Writes into the entry GetStatus returns for the current level; with an empty list
			// that entry is a temporary object and the value is not kept.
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

				// Drops any queued AI steps, including an eat approach in progress, and restarts
				// from choosing an action; ATTACK and ITEM tasks are left as they are.
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);


				return;
			}
		}

		// 自身のパラメータの取得
		protected GasinStatus GetStatus()
		{
			// An empty list yields a new default entry on each call.
			if(m_levelStatusList.Length == 0)
			{
				return new GasinStatus();
			}


			// The level is clamped into the list: with three entries, level 5 uses index 2 and
			// level -1 uses index 0.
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
			// Returning true tells the calling task to stop at once, because the whole queue has
			// just been replaced by the death sequence.
			if(GetNowControl(Character.CONTROL_TYPE.KILL) != 0)
			{ // キャラクタが倒された
				// An immortal item waiting in Task_ThrowItem is hidden. Making it visible here
				// keeps it from staying invisible once the queue is cleared.
				TaskManager.ID tid = m_taskManager.GetTaskId((int)TASK_TYPE.ITEM, Task_ThrowItem, 0);

				if(tid != null)
				{ // アイテム投げ中
					object param = m_taskManager.GetParam(tid);

					if(param != null && param is Item)
					{
						Item headItem = (Item)param;

						headItem.SetGraphicsEnable(true);
					}
				}

				

				// 初期化
				m_taskManager.RemoveAll();
				// Death runs in the AI category, the one CallbackCharacterDead checks.
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateDead);


				return true;
			}

			return false;
		}

		// たまごの場合の次の移動先計算
		protected MapPath CreateNextMovePath()
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
			MapCell.Position nowPos = GetCellPosition();


			int i;

			Vector3[] dirList = new Vector3[4];

			Vector3 nowV = GetCharacterDir();

			// Candidate order: current facing and one perpendicular in random order, then the
			// other perpendicular, then straight back. Facing (0,-1) gives (-1,0) and (0,-1) in
			// either order, then (1,0), then (0,1).
			if(UnityEngine.Random.Range(0, 2) == 0)
			{
				dirList[0] = new Vector3(nowV.y, -nowV.x);
				dirList[1] = nowV;
			}
			else
			{
				dirList[0] = nowV;
				dirList[1] = new Vector3(nowV.y, -nowV.x);
			}

			dirList[2] = new Vector3(-nowV.y, nowV.x);
			dirList[3] = new Vector3(-nowV.x, -nowV.y);


			MapCell nextCell = null;

			// The first candidate that is on the map, passable under the current move filter and
			// free of any Enemy is chosen.
			for(i = 0; i < 4; i++)
			{
				Vector3 tmpV = dirList[i];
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

				break;
			}

			// Returning null when boxed in makes Task_AiStateMove hand control back to
			// Task_AiStateMain, which retries on the next frame.
			if(nextCell == null)
			{ // 全方向移動不可能
				return null;
			}


			// The path always holds exactly two cells: the current one and the chosen neighbour.
			MapPath path = new MapPath(map);

			path.Add(nowPos);
			path.Add(nextCell.GetPosition());

			return path;
		}

		// 攻撃時のダメージ当たり判定の有効設定
		protected void SetDamageEnable(bool enable)
		{
			// Uses the current level's damage object, and the components are looked up again on
			// every call.
			GasinStatus status = GetStatus();

			if(status.damageObject != null)
			{
				DamageCollision[] dc = status.damageObject.GetComponentsInChildren<DamageCollision>();

				foreach(DamageCollision one in dc)
				{
					one.SetCollisionEnable(enable);
				}
			}
			
			return;
		}



		// 初期化
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// An already initialized unit finishes without adding AI and anger tasks again.
				if(IsInitialized() == true)
				{ // 初期化済み
					return true;
				}


				// マップ情報初期化完了待ち
				CommonWork work = BomGameEngine.GetCommonWork();

				// Returning false keeps this task and retries each frame until the map exists,
				// base enemy setup is done and the unit has popped.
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
					// The controller is cached after the first lookup and is expected on the 2D
					// graphics object.
					m_animCtrl = gfx2d.GetComponent<EnemyAnimationController>();
				}

				m_animCtrl.ClearState();
				// Facing down with move false shows the idle pose before any AI runs.
				ChangeCharacterDir(Vector3.down, false);


				// 動作パターン
				m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);

				// 怒りチェック
				m_taskManager.Add((int)TASK_TYPE.ANGER, Task_CheckAnger);


				InitializeFinished();


				return true;
			}
		}

		// 時間経過
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The parameter is the delay in seconds, measured by fExecSec from when this task
			// started. Null means zero, so the task finishes on its first run. The kill check
			// comes first, so a wait never delays death.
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

		// 吸い込むを行うかどうかの設定
		private bool Task_EatMoveFilterEnable(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// true stores the BOMB no-move bit as the movement filter and false resets the filter
			// to 0. The eat approach wraps its one-cell move in a true/false pair. The task
			// finishes in one call.
			bool enable = false;

			if(tParam != null)
			{
				enable = (bool)tParam;
			}

			if(enable == true)
			{
				m_charaStatus.moveFilter = MapCell.STATE_NO_MOVE_BIT.BOMB;
			}
			else
			{
				m_charaStatus.moveFilter = 0;
			}

			return true;
		}

		// 色を変更する
		private bool Task_SetColor(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null colour leaves the graphics unchanged.
			if(tParam == null)
			{
				return true;
			}


			Color color = (Color)tParam;
			SetGraphicsColor(color);

			return true;
		}

		// AI時のポーズ
		private bool Task_PauseAiState(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if(tParam == null)
			{
				return true;
			}


			bool pause = (bool)tParam;


			// Only the AI category is paused, so the ATTACK sequence that queued this keeps
			// running while the unit stands still.
			m_taskManager.PauseCategory((int)TASK_TYPE.AI, pause);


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


				MapPath path = CreateNextMovePath();
				Map map = BomGameEngine.GetCommonWork().Map;
				MapCell.Position nowPos = GetCellPosition();
				Vector3[] dirV = BomType.GAME_BASE_PARAM.DIR_LIST;
				MapCell.Position eatPos = MapCell.Position.minus;


				// Scans the four neighbours in DIR_LIST order. The first neighbour holding an item
				// or a bomb sets eatPos, and an item is looked for before a bomb in the same cell.
				foreach(Vector3 dir in dirV)
				{ // 吸い込むをするか
					MapCell checkCell = map.GetCell(nowPos + dir);

					if(checkCell == null)
					{
						continue;
					}

					// アイテムチェック
					Item item = checkCell.GetUnit<Item>();

					if(item != null)
					{
						eatPos = item.GetCellPosition();

						break;
					}

					// 爆弾チェック
					Bomb bomb = checkCell.GetUnit<Bomb>();

					if(bomb != null)
					{
						eatPos = bomb.GetCellPosition();

						break;
					}
				}

				// Starts three tracks side by side. ATTACK waits 0.5 s and then bites for speed
				// seconds. ITEM eats whatever is in the unit's cell until ATTACK empties. AI
				// switches the filter, waits 0.5 s, walks onto eatPos, waits again and resets the
				// filter. With speed 1.0, both the bite and the step run from about 0.5 s to 1.5
				// s.
				if(eatPos != MapCell.Position.minus)
				{ // 吸い込む
					// 溜め
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Wait, 0.5f);
					// 攻撃
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Attack, GetStatus().speed);
					// 吸い込む
					m_taskManager.Add((int)TASK_TYPE.ITEM, Task_EatCell, eatPos);



					// 攻撃移動
					MapPath atkPath = new MapPath(map);

					atkPath.Add(GetCellPosition());
					atkPath.Add(eatPos);

					// 吸い込むが可能
					m_taskManager.Add((int)TASK_TYPE.AI, Task_EatMoveFilterEnable, true);

					// 溜め
					m_taskManager.Add((int)TASK_TYPE.AI, Task_Wait, 0.5f);


					// 移動
					m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMove, atkPath);

					// 溜め
					m_taskManager.Add((int)TASK_TYPE.AI, Task_Wait, 0.5f);

					// 吸い込むが不可能
					m_taskManager.Add((int)TASK_TYPE.AI, Task_EatMoveFilterEnable, false);
					
					
					return true;
				}


				// With nothing to eat, the unit walks the chosen path. With no path either,
				// returning false keeps this task to try again next frame.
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

				// On the first run, a blocked next cell gets a freshly chosen path, which may be
				// null. Once movement has begun, the same path is reversed and restarted so the
				// unit walks back to the cell it left.
				if(nextInfo != null)
				{
					if(nExecNum <= 1)
					{
						if(nextInfo.cell.IsMoveStatus(GetMoveFilter()) == false)
						{ // 動けない
							MapPath nextPath = CreateNextMovePath();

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
				GasinStatus status = GetStatus();
		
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

				// speed is seconds per cell: with speed 0.5 and dTime 0.02, each frame covers 4%
				// of nextWorldVec, about 25 frames per cell.
				Vector3 move = nowInfo.nextWorldVec * (dTime / status.speed);

				ChangeCharacterDir(move);

				Vector3 checkPos = nowInfo.coreWorldPos + nowInfo.nextWorldVec;

				SetCorePosition(GetCorePosition() + move);

				Vector3 checkVec = checkPos - GetCorePosition();


				// While the remaining vector to the target centre still points the same way as the
				// step, the centre is not reached. Once it flips, the unit has passed the centre
				// and is snapped back onto it.
				if(GetUtility.GetDirType(nowInfo.nextWorldVec) == GetUtility.GetDirType(checkVec))
				{ // 同方向移動
					return false;
				}


				// マップ中心線超過
				SetCorePosition(checkPos);

				// Next either chains another segment of the same path or returns to choosing an
				// action.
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



		// 怒りチェック
		private bool Task_CheckAnger(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			
			// Returns false in every case, so this task stays queued for good. While any ATTACK
			// task exists it does nothing, which also stops the sequence below from being queued
			// twice.
			if(m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK) == false)
			{ // 何かの攻撃中
				return false;
			}


			// 怒り中
			Player player = BomGameEngine.GetCommonWork().Player;

			if(player != null && player.IsDead() == false)
			{
				bool status = player.GetStatusData().equipBarrier;

				// Only a living player without a barrier, standing in the same cell, triggers the
				// bite.
				if(status == false && GetCellPosition() == player.GetCellPosition())
				{ // プレイヤーとの当たり判定
					Vector2 noMoveDir = GetUtility.GetLongDirNormal(player.GetCorePosition() - GetCorePosition());
					MapCell.Position nowPos = GetCellPosition();
					Map map = BomGameEngine.GetCommonWork().Map;
					MapPath path = new MapPath(map);


					path.Add(nowPos);
					path.Add(nowPos + noMoveDir);


					// Sequence: freeze AI, anger colour, 0.2 s, bite for speed seconds, 0.5 s,
					// white, unfreeze AI.
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_PauseAiState, true);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_SetColor, Enemy.ANGER_COLOR);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Wait, 0.2f);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Attack, GetStatus().speed);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_Wait, 0.5f);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_SetColor, Color.white);
					m_taskManager.Add((int)TASK_TYPE.ATTACK, Task_PauseAiState, false);
				}
			}


			return false;
		}

		// 攻撃
		private bool Task_Attack(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			bool exec = ExecuteEvent();
			if(exec == true)
			{
				return true;
			}
			
			if(tParam == null)
			{
				return true;
			}


			float speed = (float)tParam;

			// The first run starts the bite. Later runs wait until fExecSec reaches the passed
			// duration, so a level speed of 1.0 keeps the damage colliders on for about one
			// second.
			if(nExecNum == 1)
			{ // 攻撃開始

				SetDamageEnable(true);

				if(m_animCtrl != null)
				{
					BomType.DIR_TYPE dirType = GetUtility.GetDirType(GetCharacterDir());

					m_animCtrl.PlayAttack(dirType);

					// The animation stays locked until the bite ends, when it is unlocked and
					// changed again below.
					m_animCtrl.SetLock(true);
				}


				// サウンド再生
				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BITE);
			}
			else
			{ // 攻撃終了
				if(fExecSec < speed)
				{
					return false;
				}

				
				if(m_animCtrl != null)
				{
					m_animCtrl.SetLock(false);
					
					m_animCtrl.ChangeAnimation(false);
				}


				SetDamageEnable(false);


				return true;
			}
			


			return false;
		}

		// 吸い込む
		private bool Task_EatCell(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			bool exec = ExecuteEvent();

			if(exec == true)
			{
				return true;
			}


			// 吸い込む
			Map map = BomGameEngine.GetCommonWork().Map;
			// Eats from the unit's own current cell, not from the eatPos parameter, so it only
			// finds something once the AI move has carried the unit onto the target.
			MapCell cell = map.GetCell(GetCellPosition());

			if(cell == null)
			{ // 変なところにいる？
				return true;
			}


			// 爆弾判定
			Bomb bomb = cell.GetUnit<Bomb>();

			if(bomb != null)
			{
				bomb.DestroyUnitGameObject();
				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BOMB_EAT);
			}

			Item item = cell.GetUnit<Item>();

			if(item != null)
			{
				// Immortal items are taken off the map and hidden, then spat out one second later
				// by Task_ThrowItem. Returning true ends the eating.
				if(item.IsImmortal() == true)
				{ // 無敵

					// アイテムを見えなくして永遠に残しておく
					CommonWork work = BomGameEngine.GetCommonWork();
					
					work.Map.RemoveElement(item);

					item.SetGraphicsEnable(false);

					m_taskManager.Add((int)TASK_TYPE.ITEM, Task_Wait, 1.0f);
					m_taskManager.Add((int)TASK_TYPE.ITEM, Task_ThrowItem, item);

					BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BOMB_EAT);

					return true;
				}
				else
				{
					item.DestroyUnitGameObject();
					BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BOMB_EAT);
				}
			}

		
			// 動作停止タスクかどうかは呼び元で設定
			

			// 吸い込む動作待ちの必要が出たら
			if(m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK) == false)
			{ // 攻撃中
				return false;
			}

			return true;
		}

		// アイテム放出
		private bool Task_ThrowItem(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			bool exec = ExecuteEvent();

			if(exec == true)
			{
				return true;
			}

			if(tParam == null)
			{
				return true;
			}


			Item item = (Item)tParam;

			// The item is shown again and placed at the unit before ThrowRandom launches it.
			item.SetGraphicsEnable(true);
			item.SetCorePosition(GetCorePosition());
			item.ThrowRandom(Vector2.zero, 0.5f, 2, 0.5f);

			BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_DOKURO_SPITOUT);
			

			return true;
		}


		// AI動作:死亡
		private bool Task_AiStateDead(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// The first run starts the death animation and turns off damage, collisions and
				// the anger colour. Later runs wait for the animation to end, then remove the
				// unit. This relies on m_animCtrl having been set during initialization.
				if(nExecNum == 1)
				{ // 死亡開始
					m_animCtrl.PlayDead();
					m_animCtrl.SetLock(true);

					SetDamageEnable(false);
					SetGraphicsColor(Color.white);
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
	} // class Gasin
} // namespace Bom
