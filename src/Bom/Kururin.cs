/*
 * Drives a spinning enemy that walks one random cell at a time and charges straight at a bomb
 * lying next to it, kicking any idle bomb it stands on to one side. Its TaskManager runs
 * categories in enum order each frame. The AI category moves the unit, while the ATTACK category,
 * filled at the same time, tints it, enables its damage collisions, plays the spin sound and kicks
 * bombs for the length of the charge. The decision task waits while ATTACK holds tasks, so a new
 * decision starts only after the whole charge sequence ends. m_speedRatio scales walking speed and
 * is shared by the decision, move and speed-ratio tasks. A KILL control noticed by ExecuteEvent
 * replaces every task with the death task, which returns the object to the prefab pool.
 */
using UnityEngine;
using System;

using LORBERIA;


using USnd;
using static USnd.USndDefine;



namespace Bom
{
	//======================================================
	//敵キャラクターのクラス
	//======================================================
	public class Kururin : Enemy
	{
        //--------------------------------------------------------
        //パラメータ定義.
        [Serializable]
		protected class KururinStatus
		{
			/// <summary>
			/// Root object searched by SetDamageEnable for DamageCollision components; when it is
			/// null, damage toggling does nothing.
			/// </summary>
			public GameObject damageObject = null;

			/// <summary>
			/// Seconds per cell at normal speed. Task_AiStateMove divides by it, so a larger value
			/// is slower.
			/// </summary>
			public float speed = 1f;			//移動速度.
            /// <summary>
            /// Number of cells a kicked bomb is thrown sideways from its own cell.
            /// </summary>
            public int throwPow = 2;            //投げられた距離
            /// <summary>
            /// Copied into m_speedRatio during a charge; with 3, each cell takes a third of speed
            /// seconds.
            /// </summary>
            public float chargeSpeedRatio = 3f;	//攻撃時の速度倍率比.
		}

		//タスクカテゴリ.
		private enum TASK_TYPE
		{
			INITIALIZE = 0,		//初期化処理.
			INPUT,				//入力解析.
			AI,					//AI.
            /// <summary>
            /// ATTACK tasks run in the same frame as AI tasks, after them.
            /// </summary>
            ATTACK,             //攻撃処理.
            ANGER,              //怒っている.
            MAX_NUM
		}
		//--------------------------------------------------------
		//メンバー変数.
		EnemyAnimationController		m_animCtrl			= null;		//! アニメーションコントローラー.
		[SerializeField]
		private KururinStatus[]		m_levelStatusList	= new KururinStatus[1];									//! レベル別ステータスリスト.
		LORBERIA.TaskManager				m_taskManager		= new LORBERIA.TaskManager(10, 50, 1000);	//! タスクマネージャー.

        /// <summary>
        /// Multiplies the per-frame step in Task_AiStateMove. It is raised to chargeSpeedRatio when
        /// a charge is planned, and set back to 1 by the last ATTACK task or by ResetGameUnit.
        /// </summary>
        private float                   m_speedRatio        = 1f;                                                       //! 速度変更倍率.
        //--------------------------------------------------------
        //関数定義.

        //! [GameObject]関数が始まる前に1度だけ呼ばれる.
        protected override void Awake()
		{
			base.Awake();
		}

		//Unity上でこのゲームオブジェクトがスタートする直前に呼ばれます.
		//Awakeが呼ばれた後に呼ばれます.
		//1度だけ呼ばれます.
		protected override void Start()
		{
			base.Start();
		}

		//! [GameObject]更新処理.
		protected override void Update ()
		{
			// Task methods run from here take the same re-entrant lock again on this thread.
			lock(this)
			{
				base.Update();

				//初期化タスクの処理を済ませる.
				if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
				{
					// No other category runs until Task_Initialize has finished.
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
					return;
				}

				//ポーズ中.
				if(IsPause() )
				{
					return;
				}

				for(int i = ((int)TASK_TYPE.INITIALIZE + 1); i < (int)TASK_TYPE.MAX_NUM; ++i)
				{
					m_taskManager.Execute(i);
				}
			}
		}

		//衝突した時の処理（１番最初の衝突）.
		public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
		{
			base.OnUnitCollisionEnter2D(colData);
		}

		//Unityのゲームオブジェクトの削除処理.
		public override void DestroyUnitGameObject()
		{
			// The object goes back to PrefabPool and returns later through InitGameUnit.
			PrefabPool.DestroyReuse(this.gameObject);
		}

		//ゲームユニットの初期化処理.
		public override void InitGameUnit()
		{
			// Damage collisions start off and are switched on only from Task_Attack.
			base.InitGameUnit();

			//ダメージ判定の無効化.
			SetDamageEnable(false);

			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) )
			{
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, this.Task_Initialize);
			}
		}

		//ゲームユニットのリセット処理.
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();

			//! [IMPORTANT] 関数呼び出し元を切りたいため、タスクリストをここでリセットする.
			m_taskManager.RemoveAll();
			// Clears a charge speed left over when the unit is reset during a charge.
			m_speedRatio = 1f;
		}

		//ゲームユニットのポーズ処理.
		public override void SetPause(bool enable)
		{
			base.SetPause(enable);

			m_taskManager.PauseAll(enable);

			//SE 回転.
			if(enable)
			{
				// The spin sound is paused and resumed by its label, together with the tasks.
				BomGameEngine.GetInstance().GetSoundEngine().OnPause(LabelString.SE_SPIN);
			}else{
				BomGameEngine.GetInstance().GetSoundEngine().OffPause(LabelString.SE_SPIN);
			}
		}

		//! キャラクターの向き・アニメーション変更処理.
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
		{
			// The facing animation follows only an accepted direction change; the walk flag and
			// the refresh are applied every time.
			bool ret = base.ChangeCharacterDir(dir, move);

			//向き変更成功.
			if(ret && m_animCtrl != null)
			{
				m_animCtrl.SetStateDir(dir);
			}

			if(m_animCtrl != null)
			{
				m_animCtrl.SetStateWalk(move);
				m_animCtrl.ChangeAnimation();
			}

			return ret;
		}

		//! [GameUnit]死亡時に呼び出される関数.
		public override void CallbackCharacterDead(GameUnit killerUnit)
		{
			lock(this)
			{
				//! [IMPORTANT] 死亡状態になったらカウントを抜ける.
				if(m_taskManager.IsTaskType(	(int)TASK_TYPE.AI,
												this.Task_AiStateDead ) )
				{
					// Repeated death callbacks return here once the death task is queued.
					return;
				}

				base.CallbackCharacterDead(killerUnit);

				//! キル状態で上書き.
				Control(CONTROL_TYPE.KILL);
			}
		}

		//移動速度設定.
		public override void SetSpeed(float speed)
		{
			// Non-positive speeds are ignored because Task_AiStateMove divides by speed.
			if(speed <= 0f)
			{
				return;
			}
			GetStatus().speed = speed;
		}

		//! 移動値の取得.
		public override float GetSpeed()
		{
			return GetStatus().speed;
		}

		//! AI管理の再設定.
		public override void ResetAI()
		{
			lock(this)
			{
				// Restarts the AI from the decision task; ATTACK tasks, the move filter and
				// m_speedRatio are left unchanged.
				base.ResetAI();

				//移動タスクを全削除.
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
				//初期行動設定.
				m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMain);
			}
		}

		//--------------------------------------------------------
		//メンバー関数.

		//!　ステータスの取得.
		protected KururinStatus GetStatus()
		{
			// An empty list gives a new default status on every call, so SetSpeed then has no
			// lasting effect.
			if(m_levelStatusList.Length <= 0)
			{
				return new KururinStatus();
			}

			// The level is clamped into the list; with two entries, level 4 uses index 1.
			int statusLv = m_enemyBaseParam.enemyLevel;
			if(statusLv < 0)
			{
				statusLv = 0;
			}
			else if(m_levelStatusList.Length <= statusLv)
			{
				statusLv = m_levelStatusList.Length - 1;
			}

			return m_levelStatusList[statusLv];
		}

		//! [Sound] 後片付け処理.
		protected override void OnDestroy()
		{
			base.OnDestroy();
			//SE 回転.
			if(BomGameEngine.GetInstance() != null)
			{
				SoundEngine se = BomGameEngine.GetInstance().GetSoundEngine();
				if(se != null)
				{
					se.Stop(LabelString.SE_SPIN);
				}
			}
		}

		//! イベント処理.
		protected bool ExecuteEvent()
		{
			//状態：死亡.
			if(GetNowControl(CONTROL_TYPE.KILL) != 0)
			{
				// This also removes any remaining ATTACK steps; Task_AiStateDead turns damage
				// collisions off itself.
				m_taskManager.RemoveAll();
				//死亡行動.
				m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateDead);
				return true;
			}

			return false;
		}

		//! 次の移動経路生成.
		protected MapPath CreateNextMovePath()
		{
			//イベントエンジン.
			CommonWork cw = BomGameEngine.GetCommonWork();
			Map map = cw.Map;
			//自身の座標.
			MapCell.Position basePos = GetCellPosition();

			//方向リスト対応.
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
			//乱数開始位置取得.
			int start = UnityEngine.Random.Range(0, 4);

			MapCell moveCell = null;
			// The scan starts at a random index and wraps. It keeps the last acceptable neighbour
			// and stops at the first one that is not the reverse of the facing direction.
			for(int i = 0; i < dirList.Length; ++i)
			{
				//ランダム開始.
				int index = (start + i) % dirList.Length;

				Vector3 dir = dirList[index];
				MapCell.Position movePos = basePos + dir;
				MapCell cell = map.GetCell(movePos);
				if(cell == null)	continue;
				//移動可能か.
				if(!cell.IsMoveStatus(GetMoveFilter())) {	continue; }
				//他の敵がいない.
				if(cell.IsUnit<Enemy>())	{	continue;	}
				//候補座標として保持.
				moveCell = cell;
				//逆方向以外なら採用.
				if(dir != -(GetCharacterDir()) )	break;
			}
			//移動次候補が見つからなかった.
			if(moveCell == null)
			{
				// Null when no neighbour is on the map, passable and free of enemies.
				return null;
			}

			//移動経路情報.
			MapPath path = new MapPath(map, 10);
			// A two-point path: the current cell and one neighbour.
			path.Add(basePos);
			//次の移動候補を追加.
			path.Add(moveCell.GetPosition() );
			return path;
		}

		//!　まっすぐ目的座標に向かうパス作成.
		protected MapPath CreateLineMovePath(Vector3 dir)
		{
			//イベントエンジン.
			CommonWork cw = BomGameEngine.GetCommonWork();
			Map map = cw.Map;

			//移動経路情報.
			MapPath path = new MapPath(map, 10);
			//自身の座標.
			MapCell checkCell = map.GetCell(GetCellPosition() );
			// Null when the unit's own cell is outside the map.
			if(checkCell == null)	{	return null;	}

			// The path grows one cell at a time in dir until a cell is missing or blocked by the
			// current move filter, so only the map limits its length. With three passable cells in
			// a row before a blocked one, it holds four points.
			path.Add(checkCell.GetPosition() );

			//移動チェック.
			while(true)
			{
				//指示された方向に対して移動できるか判定.
				MapCell cell = map.GetCell(checkCell.GetPosition() +dir);
				if(cell == null)	{	break;	}
				if(!cell.IsMoveStatus(GetMoveFilter() ) )	{	break;	}

				path.Add(cell.GetPosition() );
				checkCell = cell;
			}
			return path;
		}

		//! ダメージ判定の有効化.
		protected void SetDamageEnable(bool enable)
		{
			KururinStatus st = GetStatus();
			if(st.damageObject != null)
			{
				// Only components on active objects are found, since includeInactive is not
				// passed.
				DamageCollision[] dmgArray = st.damageObject.GetComponentsInChildren<DamageCollision>();
				foreach(DamageCollision dmg in dmgArray)
				{
					dmg.SetCollisionEnable(enable);
				}
			}
		}

		//! 足元の爆弾を蹴り飛ばす.
		private void ThrowFootBomb()
		{
			Map map = BomGameEngine.GetCommonWork().Map;
			MapCell cell = map.GetCell(GetCellPosition() );
			if(cell == null)
			{
				return;
			}

			// Only the first bomb in the cell is considered.
			Bomb bomb = cell.GetUnit<Bomb>(0);
			if(bomb == null)
			{
				return;
			}

			//爆弾がスタンドバイ以外だったら.
			if(	bomb.IsExplosion() ||
				bomb.IsKick() ||
				bomb.IsThrow()	)
			{
				// Bombs that are exploding, kicked or thrown are left alone.
				return;
			}

            Vector2 dir = GetCharacterDir();
            // Swapping the components turns an axis direction sideways: facing right (1,0) gives
            // (0,1), and the random sign then picks either side. With throwPow 2, the target is
            // two cells above or below the bomb.
            dir = new Vector2(dir.y, dir.x);
            int swich = UnityEngine.Random.Range(0, 2);
            if( swich == 0)
            {
                dir = -dir;
            }
            Bomb.ThrowParam param = new Bomb.ThrowParam(bomb.GetCellPosition() + dir * GetStatus().throwPow, dir);
			//掴みを優先にする.
			bomb.Grasb();
			//投力設定.
			bomb.Throw(param);

            BomGameEngine.GetInstance().GetSoundEngine().Play(LabelString.SE_BOMB_KICK_PLY);
        }

        //--------------------------------------------------------
        //Taskツリー呼び出し用関数.

        //! 初期化タスク.
        private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Returns false, and is retried every frame, until the map, the base enemy and the pop
			// are ready.
			lock(this)
			{
				//初期化済み.
				if(IsInitialized())
				{
					return true;
				}

				//有効な情報に触れるまで待つ.
				CommonWork cw = BomGameEngine.GetCommonWork();
				if(cw == null || cw.Map == null)
				{
					return false;
				}

				if(!IsEnemyBaseInitialized() )	{	return false; }
				//ポップされたら.
				if(!IsPoped() )
				{
					return false;
				}

				//NOTE : 向き変更アニメ設定.
				GameObject goImage = GetUnitGraphics2DObject();
				if(m_animCtrl == null)
				{
					m_animCtrl = goImage.GetComponent<EnemyAnimationController>();
				}
				m_animCtrl.ClearState();
				ChangeCharacterDir(Vector3.down, false);

				m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMain);

				//初期化完了.
				InitializeFinished();

				return true;
			}
		}

		//! [GameTask]待機.
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null parameter means no wait, apart from the death check.
			float waitTime = 0f;
			if(tParam != null)
			{
				waitTime = (float)tParam;
			}

			//! [GameTask]イベントの終了判定.
			bool ret = ExecuteEvent();
			//イベント終了時処理がある場合は終了.
			if(ret)
			{
				return true;
			}

			//! [GameTask]待機時間.
			if(fExecSec < waitTime)
			{
				//待機中.
				return false;
			}
			return true;
		}

		//攻撃待機関数.
		private bool Task_WaitAttack(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Stays queued until the ATTACK category is empty.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK) )
			{
				return false;
			}

			return true;
		}

        //! [GameTask]色設定.
        private bool Task_SetColor(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if(tParam == null)
			{
				return true;
			}
			// A null colour finishes without any change.
			Color color = (Color)tParam;
			SetGraphicsColor(color);
			return true;
		}

		//! [GameTask]速度変更.
		private bool Task_SetMoveSpeedRatio(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if(tParam == null)
			{
				return true;
			}

			// Takes effect at once; the charge sequence queues this last with 1 to end the charge
			// speed.
			float speedRatio = (float)tParam;
			m_speedRatio = speedRatio;
			return true;
		}

		//! [GameTask]AIのポーズ設定.
		private bool Task_PauseAiState(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if(tParam == null)
			{
				return true;
			}
			bool pause = (bool)tParam;
			m_taskManager.PauseCategory((int)TASK_TYPE.AI, pause);
			return true;
		}

		//! [GameTask]AIの待機状態.
		private bool Task_AiStateMain(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
                //イベントの終了判定.
                bool execEvent = ExecuteEvent();
                if (execEvent)
                {
                    return true;
                }

                //攻撃処理中なら待機.
                if (!m_taskManager.IsEmpty((int)TASK_TYPE.ATTACK) )
                {
                    // While a charge sequence is queued, this task returns false and retries every
                    // frame, so no new move is chosen until the sequence ends.
                    return false;
                }

                MapPath path = CreateNextMovePath();
				// With no passable neighbour, the decision is retried next frame.
				if(path == null)
				{
					//移動経路がなかったら行動終了.
					return false;
				}

                //次の移動先に爆弾が来そうだったら蹴る準備をする.
				Map map = BomGameEngine.GetCommonWork().Map;

                MapCell.Position cellPos = GetCellPosition();
				Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;
				Bomb hitBomb = null;
				// All four neighbours are checked for a bomb; when several hold one, the last in
				// DIR_LIST order is used.
				foreach(Vector3 dir in dirList)
				{
					MapCell cell = map.GetCell(cellPos +dir);
					if(cell == null)
					{	continue;	}

					Bomb bomb = cell.GetUnit<Bomb>(0);
					if(bomb == null)
					{	continue;	}

					hitBomb = bomb;
				}

				// The move filter is narrowed to the BOMB bit for the charge. It is restored in
				// the else branch below or by Task_AttackEnd.
				if(hitBomb != null)
				{
					//爆弾のみを避ける.
					m_charaStatus.moveFilter = MapCell.STATE_NO_MOVE_BIT.BOMB;

					//目的の座標.
					Vector3 destPos = (hitBomb.GetCellPosition() -cellPos).ToVector3();
					// The charge runs straight from the current cell toward the bomb, across as
					// many cells as CreateLineMovePath accepts.
					MapPath lineMovePath = CreateLineMovePath(destPos);
					if(1 < path.GetPathNum() )
					{
						KururinStatus st = GetStatus();
						//怒りモード.
						m_speedRatio = st.chargeSpeedRatio;
						m_taskManager.Add((int)TASK_TYPE.AI, this.Task_Wait, 0.2f);
						m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMove, lineMovePath);
						// Charge duration in seconds: each cell takes speed / chargeSpeedRatio
						// seconds. With speed 1, ratio 3 and a four-point line path, mlt = 3 × 1/3
						// = 1.0 seconds.
						float mlt = (lineMovePath.GetPathNum() -1) * (st.speed / st.chargeSpeedRatio);

						// ATTACK runs alongside AI. The 0.2-second anger tint matches the AI's
						// 0.2-second wait, then Task_Attack keeps damage on and kicks bombs for
						// mlt seconds while the line move runs. The sequence ends by resetting the
						// speed ratio.
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_SetColor, Enemy.ANGER_COLOR);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_Wait, 0.2f);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_SetColor, Color.white);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_Attack, mlt);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_AttackEnd);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_Wait, 0.2f);
						m_taskManager.Add((int)TASK_TYPE.ATTACK, this.Task_SetMoveSpeedRatio, 1f);

						return true;
					}
					else
					{
						// No charge takes place, so the default filter returns before the normal
						// walk.
						m_charaStatus.moveFilter = GetDefaultMoveFilter();
					}
				}

                //指定した経路を移動.
                m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMove, path);
				return true;
			}
		}

		//! [GameTask]AIによる移動処理.
		private bool Task_AiStateMove(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				//! [GameTask]イベントの終了判定.
				bool execEvent = ExecuteEvent();
				if(execEvent)
				{
					return true;
				}

				//! [GameTask]移動経路がなかったら行動終了.
				MapPath path = (MapPath)tParam;
				// A null path sends control back to the decision task.
				if(path == null)
				{
					m_taskManager.AddNext(	(int)TASK_TYPE.AI,
						this.Task_AiStateMain);
					return true;
				}

				//! [GameTask]移動座標を取得.
				MapPath.Info info = path.GetNowInfo();
				if(info == null)
				{
					m_taskManager.AddNext(	(int)TASK_TYPE.AI,
											this.Task_AiStateMain);
					return true;
				}
				//! [GameTask]次の移動座標を取得.
				MapPath.Info nextInfo = path.GetNextInfo();

				//! [GameTask]移動経路変更対応（経路初期確認以外）.
				if(nextInfo != null)
				{
					//移動対象の移動が不可だったら.
					if(nExecNum <= 1)
					{
						// On the first run, a blocked next cell replaces the path before any
						// movement; the replacement may be null.
						if(!nextInfo.cell.IsMoveStatus(GetMoveFilter() ) )
						{
							//他の移動経路を探す.
							MapPath otherPath = CreateNextMovePath();
							m_taskManager.AddNext(	(int)TASK_TYPE.AI,
													this.Task_AiStateMove,
													otherPath);
							return true;
						}
					}
					//移動開始済み.
					else
					{
						// Once moving, a blocked next cell reverses the same path and restarts it
						// from its first point.
						if(!nextInfo.cell.IsMoveStatus(GetMoveFilter() ) )
						{
							//移動方向を反転させる.
							path.Reverse();
							//移動最初に初めから移動を開始させる.
							path.Reset();

							//移動経路を切り替える.
							MapPath reverseMovePath = path;
							m_taskManager.AddNext(	(int)TASK_TYPE.AI,
													this.Task_AiStateMove,
													reverseMovePath);
							return true;
						}
					}
				}

				//! [GameTask]移動.
				CommonWork cw = BomGameEngine.GetCommonWork();
				//一度に動く距離.
				float dTimer = cw.GameTimer.GetDeltaTime();
				//1回の更新の動きが長すぎるのはバグ扱い（動かない）.
				if(dTimer >= 0.5f)	{	return false;	}

				// With speed 1, ratio 3 and a 0.02-second frame, the unit moves 6% of a cell step,
				// about a third of a second per cell. Frames of 0.5 seconds or more are skipped
				// above.
				Vector3 moveVec = info.nextWorldVec * ((dTimer *m_speedRatio) / GetStatus().speed);

				//向き変更.
				ChangeCharacterDir(moveVec);

				//移動を反映させる.
				Vector3 basePos = info.coreWorldPos;
				Vector3 targetPos = info.coreWorldPos + info.nextWorldVec;
				SetCorePosition(GetCorePosition() +moveVec);

				Vector3 afterMovePos = targetPos - GetCorePosition();
				// A remaining offset that still points the same way as the step means the target
				// is not reached yet; otherwise the unit is snapped onto it.
				if(GetUtility.GetDirType(info.nextWorldVec) == GetUtility.GetDirType(afterMovePos) )	{	return false;	}

				//座標を補正.
				SetCorePosition(targetPos);

				//座標を進める事ができなかった.
				if(path.Next())
				{
					// Next returns true while points remain, so the same path continues; otherwise
					// a new decision is queued.
					m_taskManager.AddNext(	(int)TASK_TYPE.AI,
						this.Task_AiStateMove,
						path);
				}
				else
				{
					m_taskManager.AddNext(	(int)TASK_TYPE.AI,
						this.Task_AiStateMain);
				}
				return true;
			}
		}

		//! クリル：爆弾攻撃処理.
		private bool Task_Attack(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			//! [GameTask]イベントの終了判定.
			bool execEvent = ExecuteEvent();
			if(execEvent)
			{
				return true;
			}

			// With the default 0, the task finishes on its second run after one kick.
			float ed = 0f;
			if(tParam != null)
			{
				ed = (float)tParam;
			}

			// The first run enables damage, locks the attack animation and starts the spin sound,
			// then returns; kicking starts on the next run.
			if(nExecNum == 1)
			{
				//ダメージを与えるコリジョンを有効にする.
				SetDamageEnable(true);

				//演出の開始.
				if(m_animCtrl != null)
				{
					m_animCtrl.PlayAttack();
					m_animCtrl.SetLock(true);
				}

				//SE 回転.
				BomGameEngine.GetInstance().GetSoundEngine().Play(LabelString.SE_SPIN);

				return false;
			}
			//爆弾を蹴る.
			ThrowFootBomb();

			// Every later run kicks any idle bomb under the unit until ed seconds have passed.
			if(fExecSec < ed)
			{
				return false;
			}

			return true;
		}

        //! クリル：爆弾攻撃処理終了.
        private bool Task_AttackEnd(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			//! [GameTask]イベントの終了判定.
			bool execEvent = ExecuteEvent();
			if(execEvent)
			{
				return true;
			}

			// The first run restores the default move filter, plays the locked end animation and
			// stops the spin sound.
			if(nExecNum == 1)
			{
				m_charaStatus.moveFilter = GetDefaultMoveFilter();

				//演出の終了.
				if(m_animCtrl != null)
				{
					m_animCtrl.PlayAttackEnd();
					m_animCtrl.SetLock(true);
				}

				//SE 回転.
				BomGameEngine.GetInstance().GetSoundEngine().Stop(LabelString.SE_SPIN);

				return false;
			}

			//爆弾を蹴る（念のため）.
			ThrowFootBomb();

			//待機モーションに戻す.
			float ed = 0.5f;

			// Idle bombs under the unit are still kicked for 0.5 seconds. After that the animation
			// lock is released and damage collisions are turned off.
			if(fExecSec < ed)
			{
				return false;
			}

			if(m_animCtrl != null)
			{
				m_animCtrl.SetLock(false);
				m_animCtrl.ChangeAnimation(false);
			}

			//ダメージを与えるコリジョンを無効にする.
			SetDamageEnable(false);

			return true;
		}

        //! [GameTask]敵の死亡行動.
        private bool Task_AiStateDead(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// The first run also turns damage collisions off, since a charge may have been
				// cleared while they were on.
				if(nExecNum == 1)
				{
					//! 死亡ステートへ備える.
					m_animCtrl.PlayDead();
					//最後まで再生.
					m_animCtrl.SetLock(true);
					//ダメージ判定の無効化.
					SetDamageEnable(false);
					//炎ダメージの色のリセット.
					SetGraphicsColor(Color.white);
					//すべての当たり判定を無視.
					SetCollisionEnableAll(false);

					return false;
				}

				//! 死亡ステート完了待ち.
				if(!m_animCtrl.IsAnimationFinished(false) )
				{
					return false;
				}

				//ゲームオブジェクト（GameUnit）削除.
				DestroyUnitGameObject();

				return true;
			}
		}
	}
}
