/*
 * Drives an enemy unit through its own TaskManager, whose categories run in enum order every frame
 * once initialization has finished. Each task method returns false to run again on a later frame
 * and true when it is done, and it queues the next step of the AI. A decision task picks a random
 * neighbouring cell. It then either walks there or, when the player is in range, on the same row
 * or column and in the line of fire, turns, waits, shoots a bubble bullet and rests. A COOL_TIME
 * task blocks further shots while it is queued. A kill request set through Control is noticed by
 * ExecuteEvent inside the running task, which replaces every task with the death task; that task
 * ends by returning the object to the prefab pool.
 */
using UnityEngine;
using System;

using LORBERIA;


using USnd;


namespace Bom
{
	//======================================================
	//敵キャラクターのクラス
	//======================================================
	public class Kondoria : Enemy
	{
		//--------------------------------------------------------
		//パラメータ定義.
		[Serializable]
		protected class KondoriaStatus
		{
			/// <summary>
			/// Optional firing points, one per direction. GetFirePosition uses the one that matches
			/// the facing direction and falls back to the core position when it is null.
			/// </summary>
			public GameObject upFirePoint = null;
            public GameObject downFirePoint = null;
            public GameObject leftFirePoint = null;
            public GameObject rightFirePoint = null;

			/// <summary>
			/// Task_AiStateMove divides by this value, so it acts as seconds per cell step rather
			/// than distance per second. With 1.2 the unit crosses one cell in 1.2 seconds, so a
			/// larger value is slower.
			/// </summary>
			public float speed = 1.2f;			//移動速度.
			/// <summary>
			/// Seconds Task_Wait holds after the unit turns toward the player and before
			/// Task_Attack fires.
			/// </summary>
			public float attackWaitTime = 1f;	//攻撃前待機時間.
			/// <summary>
			/// Seconds the COOL_TIME task stays queued; while it is queued, Task_AiStateMain only
			/// walks.
			/// </summary>
			public float coolTime = 1f;		//攻撃クールタイム.
			/// <summary>
			/// Compared against the Length of the cell offset to the player, and also passed to
			/// IsFireLineEnable.
			/// </summary>
			public int attackRange = 99;		//攻撃範囲.
			/// <summary>
			/// Passed to Bullet.Fire together with the facing direction.
			/// </summary>
			public float bulletSpeed = 1f;		//バブルの移動速度.
		}

		//タスクカテゴリ.
		private enum TASK_TYPE
		{
			/// <summary>
			/// Update runs this category alone until it is empty. The later categories then run in
			/// ascending order, so AI tasks execute before BOMB_ATTACK and COOL_TIME within the
			/// same frame.
			/// </summary>
			INITIALIZE = 0,		//初期化処理.
			INPUT,				//入力解析.
			AI,					//AI.
            BOMB_ATTACK,        //爆弾攻撃.
            COOL_TIME,          //クールタイム処理.
            /// <summary>
            /// Loop bound for Update, not a category of its own.
            /// </summary>
            MAX_NUM
		}
		//--------------------------------------------------------
		//メンバー変数.
		EnemyAnimationController		m_animCtrl			= null;		//! アニメーションコントローラー.
		/// <summary>
		/// Indexed by enemyLevel through GetStatus, which clamps levels that fall outside the list.
		/// </summary>
		[SerializeField]
		private KondoriaStatus[]		m_levelStatusList	= new KondoriaStatus[1];									//! レベル別ステータスリスト.

		/// <summary>
		/// Holds every queued task of this instance; ResetGameUnit and ExecuteEvent clear all of it
		/// at once.
		/// </summary>
		LORBERIA.TaskManager				m_taskManager		= new LORBERIA.TaskManager(10, 50, 1000);	//! タスクマネージャー.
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
			// Task methods run from here take the same lock again; C# monitors are re-entrant on
			// one thread, so this does not block.
			lock(this)
			{
				base.Update();

                //初期化タスクの処理を済ませる.
                if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
				{
					// Task_Initialize returns false until the map and the base enemy are ready,
					// and no other category runs before it has finished.
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
					return;
				}

				//ポーズ中.
				if(IsPause() )
				{
					// While paused, no AI, attack or cool-down task advances.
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
			// The object goes back to PrefabPool and returns later through InitGameUnit, which
			// queues initialization again.
			PrefabPool.DestroyReuse(this.gameObject);
		}

		//ゲームユニットの初期化処理.
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			// The guard stops a second Task_Initialize from being queued when InitGameUnit runs
			// again before the first one has finished.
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
		}

		//ゲームユニットのポーズ処理.
		public override void SetPause(bool enable)
		{
			base.SetPause(enable);

			// Pauses the tasks of every category, in addition to the IsPause check in Update.
			m_taskManager.PauseAll(enable);
		}

		//! キャラクターの向き・アニメーション変更処理.
		protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
		{
			// The facing animation follows only a direction change that the base class accepted,
			// while the walk flag and the animation refresh are applied every time the controller
			// has been fetched.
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
												this.Task_AiStateDead) )
				{
					// Once the death task is queued, later death callbacks return here, so the
					// base death handling and the kill control are not applied twice.
					return;
				}

				// The KILL control is not acted on here; the next task that calls ExecuteEvent
				// sees it and switches to the death task.
				base.CallbackCharacterDead(killerUnit);

				//! キル状態で上書き.
				Control(CONTROL_TYPE.KILL);
			}
		}

		//移動速度設定.
		public override void SetSpeed(float speed)
		{
			// Zero or negative values would stop Task_AiStateMove, so they are ignored.
			if(speed <= 0f)
			{
				return;
			}
			// Writes into the entry for the current level. When the list is empty, GetStatus
			// returns a fresh instance and the value is not kept.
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
				// Drops any queued walk, attack or wait in the AI category and restarts from the
				// decision task. The COOL_TIME category is left as it is.
				base.ResetAI();

				//移動タスクを全削除.
				m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
				//初期行動設定.
				m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMain);
			}
		}

		//! キャッシュデータの読み込み.
		public override void LoadCacheData()
		{
			// Bubble bullets are registered with the bullet cache only on the first load.
			if(IsCacheLoaded() )	{	return; }

			base.LoadCacheData();

			//バブルのキャッシュ登録.
			Bullet.CacheBullet(BomType.BULLET_TYPE.BUBBLE, 10);
		}

		//--------------------------------------------------------
		//メンバー関数.

		//!　ステータスの取得.
		protected KondoriaStatus GetStatus()
		{
			// An empty list yields a new default KondoriaStatus on every call.
			if(m_levelStatusList.Length <= 0)
			{
				return new KondoriaStatus();
			}

			// The level is clamped into the list. With three entries, level 5 uses index 2 and
			// level -1 uses index 0.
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

		//! イベント処理.
		protected bool ExecuteEvent()
		{
			//状態：死亡.
			if(GetNowControl(CONTROL_TYPE.KILL) != 0)
			{
				// Clears every category, COOL_TIME included, so only the death task remains.
				m_taskManager.RemoveAll();
				//死亡行動.
				m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateDead);
				// True tells the calling task to finish at once; the death task then runs as the
				// next AI task.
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

            // Holds the last acceptable neighbour seen. The reverse of the facing direction is
            // kept only until a later acceptable direction replaces it and ends the loop, so
            // turning back happens only when no other neighbour passes the checks.
            MapCell moveCell = null;
			// The scan starts at a random index and wraps around; with start 2 and four directions
			// it checks indices 2, 3, 0, 1.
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
				// Null when every neighbour is off the map, blocked by the move filter or occupied
				// by an enemy.
				return null;
			}

			//移動経路情報.
			MapPath path = new MapPath(map, 10);
			// The path holds the current cell and one neighbour, so each decision moves the unit a
			// single cell.
			path.Add(basePos);
			//次の移動候補を追加.
			path.Add(moveCell.GetPosition() );
			return path;
		}

        //!  爆弾射出座標取得.
        protected Vector3 GetFirePosition(BomType.DIR_TYPE dirType)
        {
            //キャラのコアポジションがデフォルト.
            Vector3 pos = GetCorePosition();

            KondoriaStatus st = GetStatus();

            // A null firing point, or any direction type other than these four, keeps the core
            // position.
            switch (dirType)
            {
                case BomType.DIR_TYPE.LEFT:
                    if(st.leftFirePoint == null)
                    {
                        break;
                    }
                    pos = st.leftFirePoint.transform.position;
                    break;
                case BomType.DIR_TYPE.RIGHT:
                    if (st.rightFirePoint == null)
                    {
                        break;
                    }
                    pos = st.rightFirePoint.transform.position;
                    break;
                case BomType.DIR_TYPE.UP:
                    if (st.upFirePoint == null)
                    {
                        break;
                    }
                    pos = st.upFirePoint.transform.position;
                    break;
                case BomType.DIR_TYPE.DOWN:
                    if (st.downFirePoint == null)
                    {
                        break;
                    }
                    pos = st.downFirePoint.transform.position;
                    break;
            }
            return pos;
        }

        //--------------------------------------------------------
        //Taskツリー呼び出し用関数.

        //! 初期化タスク.
        private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Returning false keeps this task queued, so Update retries it every frame until the
			// map exists, the base enemy is ready and the unit has been popped.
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
					// The controller is fetched once and then kept, so a pooled unit reuses it on
					// later initializations.
					m_animCtrl = goImage.GetComponent<EnemyAnimationController>();
				}
                // Starts facing down and not walking.
                m_animCtrl.ClearState();
                ChangeCharacterDir(Vector3.down, false);

                m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMain);
				// Queuing a cool-down here delays the first possible shot by coolTime after the
				// unit starts.
				m_taskManager.Add((int)TASK_TYPE.COOL_TIME, this.Task_CheckCoolTime);

				//初期化完了.
				InitializeFinished();

				return true;
			}
		}

		//! [GameTask]待機.
		private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null parameter means no wait; the task still checks for death before it finishes.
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

		//! [GameTask]色設定.
		private bool Task_SetColor(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// A null colour finishes the task without changing the graphics.
			if(tParam == null)
			{
				return true;
			}
			Color color = (Color)tParam;
			SetGraphicsColor(color);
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
			// Pauses or resumes only the AI category.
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
				if(execEvent)
				{
					return true;
				}

				// The path is built before any attack check. When it is null, the task returns
				// false and the whole decision is retried next frame, even if the player is in
				// line.
				MapPath path = CreateNextMovePath();
				if(path == null)
				{
					//移動経路がなかったら行動終了.
					return false;
				}

                //攻撃クールタイム中は攻撃しない.
                if(!m_taskManager.IsEmpty((int)TASK_TYPE.COOL_TIME))
                {
                    // While a cool-down task is queued, the unit only walks.
                    m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMove, path);
                    return true;
                }

                CommonWork cw = BomGameEngine.GetCommonWork();
                //プレイヤーがいない、もしくは死んでいたら行動終了.
                if (cw.Player == null || cw.Player.IsDead())
                {
                    // With no living player, the task stays queued and is retried next frame.
                    return false;
                }

                MapCell.Position playerPos = cw.Player.GetCellPosition();
                MapCell.Position enemyPos = GetCellPosition();
                //攻撃ステータス取得.
                KondoriaStatus st = GetStatus();

                //敵とプレイヤーの距離.
                MapCell.Position dist = playerPos - enemyPos;
                // The player counts as in line only when exactly one component of the offset is
                // zero. A diagonal offset, or the same cell, falls through to walking.
                int distValue = dist.Length();
                //ステータス設定の範囲内だったら.
                if(distValue <= st.attackRange)
                {
                    //自機と攻撃位置のプレイヤーが一直線になっていたら.
                    if ((dist.x == 0) && (dist.y != 0) ||
                        (dist.x != 0) && (dist.y == 0) )
                    {
                        //自機の向きをプレイヤーに向ける.
                        ChangeCharacterDir(dist.ToVector3(), false);
                        //プレイヤーが見えてたら.
                        if (IsFireLineEnable(playerPos, st.attackRange) )
                        {
                            //狙っているように見せる.
                            m_taskManager.Add((int)TASK_TYPE.AI, this.Task_Wait, st.attackWaitTime);
                            //攻撃処理.
                            m_taskManager.Add((int)TASK_TYPE.AI, this.Task_Attack);
                            //攻撃硬直.
                            m_taskManager.Add((int)TASK_TYPE.AI, this.Task_Wait, 1f);
                            // The chain of aim wait, attack and 1-second rest ends with a new
                            // decision, so the unit reconsiders after every shot.
                            m_taskManager.Add((int)TASK_TYPE.AI, this.Task_AiStateMain);
                            return true;
                        }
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
				// A null path arrives when CreateNextMovePath found no neighbour, and control goes
				// back to the decision task.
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
						// movement. The replacement may be null, which the next run handles.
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
						// Once the unit is moving, a blocked next cell sends it back along the
						// same path reversed, starting again from the path's first point.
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

				KondoriaStatus st = GetStatus();
				//0以下だったら動かない.
				if(st.speed <= 0f) {	return false; }

				//! [GameTask]移動.
				CommonWork cw = BomGameEngine.GetCommonWork();
				//一度に動く距離.
				float dTimer = cw.GameTimer.GetDeltaTime();
				//1回の更新の動きが長すぎるのはバグ扱い（動かない）.
				if(dTimer >= 0.5f)	{	return false;	}

				// Moves a fraction of one cell step per frame. With speed 1.2 and a 0.016-second
				// frame, the unit moves about 1.3% of the step; frames of 0.5 seconds or more are
				// skipped above without moving.
				Vector3 moveVec = info.nextWorldVec * (dTimer / st.speed);

				//向き変更.
				ChangeCharacterDir(moveVec);

				//移動を反映させる.
				Vector3 basePos = info.coreWorldPos;
				Vector3 targetPos = info.coreWorldPos + info.nextWorldVec;
				SetCorePosition(GetCorePosition() +moveVec);

				Vector3 afterMovePos = targetPos - GetCorePosition();
				// While the remaining offset to the target still points the same way as the step,
				// the cell has not been reached and the task runs again. Otherwise the unit has
				// reached or passed it and is snapped onto the target below.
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

        //! バブル攻撃処理.
        private bool Task_Attack(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            //イベントの終了判定.
            bool execEvent = ExecuteEvent();
            if (execEvent)
            {
                return true;
            }

            // Seconds the attack task lasts after firing; 1 when no parameter is given, as
            // Task_AiStateMain queues it.
            float ed = 1f;
            if (tParam != null)
            {
                ed = (float)tParam;
            }

            // The bubble is fired only on the first run, in the facing direction that
            // Task_AiStateMain turned toward the player.
            if(nExecNum == 1)
            {
                //発射向き.
                Vector3 vecDir = GetCharacterDir();
                BomType.DIR_TYPE dirType = GetUtility.GetDirType((Vector2)vecDir);
                //バブル発射.
                Bullet bullet = Bullet.CreateBullet(this, BomType.BULLET_TYPE.BUBBLE, GetFirePosition(dirType));
                // CreateBullet may return null, and then only the sound plays.
                if (bullet != null)
                {
                    bullet.Fire(vecDir, GetStatus().bulletSpeed);
                }

				//SE 泡.
				BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_BUBBLE, 0f);

                return false;
            }
            // After ed seconds a cool-down is queued, which makes Task_AiStateMain walk instead of
            // attacking until coolTime has passed.
            if (fExecSec < ed)
            {
                return false;
            }

            //発射したらクールタイム開始.
            m_taskManager.Add((int)TASK_TYPE.COOL_TIME, this.Task_CheckCoolTime);

            return true;
        }

        //! [GameTask]敵の死亡行動.
        private bool Task_AiStateDead(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// The first run starts the locked death animation, restores white and turns off
				// all collisions. Later runs wait for the animation to end, then return the object
				// to the pool.
				if(nExecNum == 1)
				{
					//! 死亡ステートへ備える.
					m_animCtrl.PlayDead();
					//最後まで再生.
					m_animCtrl.SetLock(true);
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
		//! [GameTask]クールタイムのチェック.
		private bool Task_CheckCoolTime(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // Finishing this task empties COOL_TIME, which re-enables attacks in Task_AiStateMain.
            if (fExecSec < GetStatus().coolTime)
            {
                return false;
            }
            return true;
        }
    }
}
