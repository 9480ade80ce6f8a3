/*
 * Runs a wandering enemy that steps between neighbouring grid cells at random, speeds up for a
 * while when it stands on the player's cell, and scatters coins when it dies. Its work is split
 * into task categories of one LORBERIA.TaskManager: Update runs the INITIALIZE category alone
 * until it empties, then, unless paused, runs each remaining category in enum order every frame.
 * The AI category chains states by having each task add the next one: main picks a one-cell path,
 * move walks it, and dead plays out the death. ExecuteEvent, called at the top of most tasks,
 * replaces everything with the dead state once a kill control is set, and GetStatus supplies the
 * per-level tuning all of them read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bom
{
    public class Bonus : Enemy
    {
        /// <summary>
        /// Category indices for m_taskManager; Update loops from 1 up to MAX_NUM, so any new
        /// category must sit before MAX_NUM to run.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            INPUT,
            HI_SPEED_MODE,
            AI,
            MAX_NUM
        }

        [System.Serializable]
        protected class BonusStatus
        {
            /// <summary>
            /// Seconds to cross one cell at normal pace; Task_AiStateMove divides it by
            /// m_speedRatio, so a larger value means slower movement.
            /// </summary>
            public float speed = 1f;
            /// <summary>
            /// Written into m_speedRatio by Task_HighSpeedMode; with speed 1 and ratio 5 a cell
            /// takes 0.2 seconds.
            /// </summary>
            public float highSpeedRatio = 5f;
            /// <summary>
            /// Lower bound, in seconds per cell, on the divided speed, so high-speed mode cannot
            /// move faster than this.
            /// </summary>
            public float speedMax = 0.1f;
            public int dropCoinNum = 5;
            // コインになる確率(100分率)
            public int bigCoinLotty = 20;
        }

        /// <summary>
        /// Fetched from the graphics object in Task_Initialize; ChangeCharacterDir skips all
        /// animation updates while it is null.
        /// </summary>
        private EnemyAnimationController    m_animCtrl = null;
        /// <summary>
        /// One status entry per enemy level; GetStatus clamps the level into this array.
        /// </summary>
        [SerializeField]
        BonusStatus[]                       m_levelStatusList = new BonusStatus[1];

        LORBERIA.TaskManager                    m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
        /// <summary>
        /// Divides the status speed in Task_AiStateMove; Task_HighSpeedMode raises it temporarily
        /// and ResetGameUnit puts it back to 1.
        /// </summary>
        float                               m_speedRatio = 1f;

        //------------------------------------------------------------------------
        //  MonoBehaviour
        //------------------------------------------------------------------------
        //! 初期化
        protected override void Awake()
        {
            base.Awake();
        }
        //! 開始
        protected override void Start()
        {
            base.Start();
        }
        //! 更新
        protected override void Update()
        {
            lock (this)
            {
                base.Update();
                // While any INITIALIZE task remains, nothing else runs, even when unpaused.
                if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
                {
                    m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                    return;
                }
                if (IsPause()) return;
                // Starts at 1 to skip INITIALIZE, so INPUT, HI_SPEED_MODE and AI run in that order
                // each frame.
                for (int i = 1; i < (int)TASK_TYPE.MAX_NUM; ++i)
                {
                    m_taskManager.Execute(i);
                }
            }
        }

        //------------------------------------------------------------------------
        //  ユニット系
        //------------------------------------------------------------------------
        public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
        {
            base.OnUnitCollisionEnter2D(colData);
        }
        public override void DestroyUnitGameObject()
        {
            PrefabPool.DestroyReuse(gameObject);
        }


        //------------------------------------------------------------------------
        //  キャラ系
        //------------------------------------------------------------------------
        //! 初期化
        public override void InitGameUnit()
        {
            base.InitGameUnit();
            // Queues initialisation; Update then runs no other category until it finishes.
            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
        }
        //! 状態リセット
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();
            // Drops every queued task and the speed multiplier so a reused unit carries no
            // leftover state.
            m_taskManager.RemoveAll();
            m_speedRatio = 1f;
        }

        //! ポーズ設定
        public override void SetPause(bool enable)
        {
            base.SetPause(enable);
            m_taskManager.PauseAll(enable);
        }
        //! 方向変更
        protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
        {
            // The facing animation changes only when the base accepts the direction, but the walk
            // flag and animation refresh apply on every call, so passing move false switches to
            // the idle pose.
            bool result = base.ChangeCharacterDir(dir, move);

            if (result && m_animCtrl != null)
            {
                m_animCtrl.SetStateDir(dir);
            }

            if (m_animCtrl != null)
            {
                m_animCtrl.SetStateWalk(move);
                m_animCtrl.ChangeAnimation(true);
            }
            return result;
        }
        //! 死亡コールバック
        public override void CallbackCharacterDead(GameUnit killerUnit)
        {
            lock (this)
            {
                // Returns early once Task_AiStateDead is the AI task, so a repeated callback does
                // not throw coins again.
                if (m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateDead)) return;

                CommonWork work = BomGameEngine.GetCommonWork();
                if (work == null) return;
                BonusStatus status = GetStatus();
                // Collects the centre cell plus each cell a coin was thrown to, and hands the
                // whole set to every later ThrowRandomArea call together with a 5 by 5 area size.
                List<MapCell.Position> throwPosList = new List<MapCell.Position>(status.dropCoinNum);
                MapCell.Position centerPos = GetCellPosition();
                throwPosList.Add(centerPos);
                for (int i = 0; i < status.dropCoinNum; ++i)
                {
                    Item item = null;
                    // Random.Range(0, 100) yields 0 to 99, so bigCoinLotty 20 gives a big coin on
                    // 20 of every 100 rolls and 0 never does.
                    if (Random.Range(0, 100) < status.bigCoinLotty)
                    {
                        item = Item.CreateItemCell(BomType.ITEM_TYPE.COIN_BIG, centerPos);
                    }
                    else
                    {
                        item = Item.CreateItemCell(BomType.ITEM_TYPE.COIN, centerPos);
                    }
                    // A failed creation skips that coin without recording a cell, so fewer than
                    // dropCoinNum coins can appear.
                    if (item == null) continue;

                    MapCell.Position p = item.ThrowRandomArea(
                        centerPos, new MapCell.Position(5, 5),
                        throwPosList.ToArray());
                    throwPosList.Add(p);
                }

                SetPositionZ(-45f);
                BomGameEngine.GetInstance().GetSoundEngine().Play(
                    GetMainBody().GetSoundInfo().destroy);

                Control((int)CONTROL_TYPE.DEAD, null);
            }
        }
        //! 指定変更
        public override void SetSpeed(float speed)
        {
            // Non-positive speeds are ignored. The value goes into the current level's status
            // entry; with an empty list GetStatus returns a fresh object each call, so the write
            // is lost.
            if (speed <= 0f) return;
            GetStatus().speed = speed;
        }
        //! 情報取得
        public override float GetSpeed()
        {
            return GetStatus().speed;
        }
        //! AIリセット
        public override void ResetAI()
        {
            lock (this)
            {
                base.ResetAI();
                // Replaces whatever AI task was running with a fresh main state, leaving the other
                // categories alone.
                m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
            }
        }

        protected BonusStatus GetStatus()
        {
            // An empty list yields a new default status on every call.
            if (m_levelStatusList.Length == 0) return new BonusStatus();

            // Clamps the level: with two entries, level 5 uses index 1 and level -1 uses index 0.
            int lv = m_enemyBaseParam.enemyLevel;
            if (lv < 0) lv = 0;
            else if (m_levelStatusList.Length <= lv ) lv = m_levelStatusList.Length - 1;
            return m_levelStatusList[lv];
        }

        //! AI：外部イベント処理
        protected bool ExecuteEvent()
        {
            // 死んでたらおわり(状態遷移)
            if (GetNowControl(CONTROL_TYPE.KILL) != 0)
            {
                // Clears every category, a running high-speed mode included, and queues only the
                // dead state; callers return true at once when this reports true.
                m_taskManager.RemoveAll();
                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateDead);
                return true;
            }
            return false;
        }

        //! AI：次の移動先生成
        protected MapPath CreateNextMovePath()
        {
            CommonWork work = BomGameEngine.GetCommonWork();
            Map map = work.Map;

            MapCell.Position centerPos = GetCellPosition();
            Vector3[] DIR_LIST = BomType.GAME_BASE_PARAM.DIR_LIST;
            // Scanning starts at a random index from 0 to 3 and wraps with the modulo, so each
            // direction is tried once in a rotated order.
            int dirIdx = Random.Range(0, 4);
            MapCell nextTarget = null;
            for (int i = 0; i < DIR_LIST.Length; ++i )
            {
                int idx = (dirIdx + i) % DIR_LIST.Length;
                Vector3 dir = DIR_LIST[idx];
                MapCell.Position p = centerPos + dir;
                MapCell cell = map.GetCell(p);
                // 存在しないか、移動不可なら移動候補対象外
                if( cell == null || !cell.IsMoveStatus( GetMoveFilter() ) || cell.IsUnit<Enemy>()) continue;
                // A valid cell is kept even when it lies straight back, but the loop stops only on
                // one that is not behind; a later valid cell overwrites it, so turning back
                // happens only when it is the sole way out.
                nextTarget = cell;
                if (dir != -GetCharacterDir()) break;
            }

            // Boxed in: no path, and Task_AiStateMain stays queued to retry next frame.
            if (nextTarget == null) return null;

            // The path holds just two points, the current cell and one neighbour, so each move
            // covers a single cell.
            MapPath path = new MapPath(map);
            path.Add(centerPos);
            path.Add(nextTarget.GetPosition());

            return path;
        }

        //! タスク：初期化
        private bool Task_Initialize(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                // An already initialised unit finishes the task at once.
                if (IsInitialized()) return true;

                CommonWork work = BomGameEngine.GetCommonWork();
                if (work == null || work.Map == null)
                {
                    return false;
                }
                // Returning false leaves the task queued, so it is retried every frame until the
                // map exists and the enemy base is initialised and popped.
                if (!IsEnemyBaseInitialized() || !IsPoped()) return false;

                GameObject ggo = GetUnitGraphics2DObject();
                // Looked up once and kept across later reinitialisations.
                if (m_animCtrl == null)
                {
                    m_animCtrl = ggo.GetComponent<EnemyAnimationController>();
                }

                m_animCtrl.ClearState();
                // Faces down without walking, which through ChangeCharacterDir also sets the idle
                // animation.
                ChangeCharacterDir(Vector3.down, false);

                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
                InitializeFinished();
                return true;
            }
        }

        //! タスク：待機
        private bool Task_Wait(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            // Waits until the task's elapsed seconds reach the float parameter (0 when none),
            // ending early if ExecuteEvent switched to the dead state.
            float wait = 0f;
            if( tParam != null) wait = (float)tParam;
            bool isEvent = ExecuteEvent();
            if (isEvent)
            {
                return true;
            }

            if (fExecSec < wait)
            {
                return false;
            }
            return true;
        }

        //! タスク：AI・メイン
        private bool Task_AiStateMain(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                bool isEvent = ExecuteEvent();
                if (isEvent)
                {
                    return true;
                }

                // With no free neighbour the task returns false and stays queued, so the search
                // repeats next frame.
                MapPath path = CreateNextMovePath();
                if (path != null)
                {
                    m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMove, path);
                    return true;
                }
                return false;
            }
        }

        //! タスク：AI・移動中
        private bool Task_AiStateMove(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                CommonWork work = BomGameEngine.GetCommonWork();
                // Without a player the unit does not move this frame; the task stays queued.
                if (work.Player == null) return false;

                bool isEvent = ExecuteEvent();
                if (isEvent)
                {
                    return true;
                }

                // A null path, which CreateNextMovePath can hand over, goes straight back to the
                // main state.
                if (tParam == null)
                {
                    m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);
                    return true;
                }
                MapPath path = (MapPath)tParam;
                MapPath.Info info = path.GetNowInfo();

                // A null current info means the path is used up, so control returns to the main
                // state.
                if (info == null)
                {
                    m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);
                    return true;
                }

                MapPath.Info nextInfo = path.GetNextInfo();
                if (nextInfo != null)
                {
                    // 1度目の移動、且つ、進行予定先が移動不可なら別の道探す
                    if (nExecNum <= 1)
                    {
                        // On the first run of a step, a blocked target gets a new path instead;
                        // that path may be null, which the null check above then routes to the
                        // main state.
                        if (!nextInfo.cell.IsMoveStatus(GetMoveFilter()))
                        {
                            MapPath nextPath = CreateNextMovePath();
                            m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, nextPath);
                            return true;
                        }
                    }
                    // 2度目以降の移動、且つ、進行予定先が移動不可、あるいはユニットが既にいるなら、反転移動に戻して再直
                    else if (!nextInfo.cell.IsMoveStatus(GetMoveFilter()) || 1 < nextInfo.cell.GetUnitNum<Enemy>() )
                    {
                        // On later runs, a target that became blocked or holds more than one Enemy
                        // makes the unit turn round: Reverse then Reset replay the same two-cell
                        // path from its old end.
                        path.Reverse();
                        path.Reset();
                        MapPath rPath = path;
                        m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, rPath);
                        return true;
                        
                    }
                }

                // プレイヤーを捕捉？
                if( GetCellPosition() == work.Player.GetCellPosition() && m_taskManager.IsEmpty((int)TASK_TYPE.HI_SPEED_MODE))
                {
                    // Standing on the player's cell starts a one-second speed-up, but only when
                    // none is running, so staying there does not stack them.
                    m_taskManager.Add((int)TASK_TYPE.HI_SPEED_MODE, Task_HighSpeedMode, 1f);
                }
                // 移動処理
                BonusStatus status = GetStatus();
                if (status.speed <= 0f) return false;
                float tekitou = work.GameTimer.GetDeltaTime();
                // Frames with a delta of half a second or more are skipped, so one long frame
                // cannot push the unit far along the step.
                if (0.5f <= tekitou) return false;
                // Seconds per cell: speed 1 at ratio 1 gives 1; at ratio 5 it is 0.2, raised to
                // speedMax if that is larger. Each frame moves nextWorldVec scaled by delta over
                // moveTimer, so at 60 frames per second and 1 second per cell a frame covers one
                // sixtieth of the step.
                float moveTimer = status.speed / m_speedRatio;
                if (moveTimer < status.speedMax) moveTimer = status.speedMax;
                Vector3 forceVec = info.nextWorldVec * (tekitou / moveTimer);
                ChangeCharacterDir(forceVec, true);

                // End point of the current step.
                Vector3 convertNowPos = info.coreWorldPos + info.nextWorldVec;
                SetCorePosition(GetCorePosition() + forceVec);

                Vector3 checkNowPos = convertNowPos - GetCorePosition();
                // While the remaining vector still points the same way as the step, the end is not
                // reached and the task runs again; once it points elsewhere the unit has arrived
                // or overshot and is snapped onto the end point.
                if (GetUtility.GetDirType(info.nextWorldVec) == GetUtility.GetDirType(checkNowPos))
                {
                    return false;
                }
                SetCorePosition(convertNowPos);

                // A further path point keeps this task going with the same path; otherwise the
                // main state picks a new direction.
                bool isNext = path.Next();
                if (isNext)
                {
                    m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMove, path);
                }
                else
                {
                    m_taskManager.AddNext((int)TASK_TYPE.AI, Task_AiStateMain);
                }
                return true;
            }
        }

        //! タスク：AI・死亡
        private bool Task_AiStateDead(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                // The first run plays the death animation, locks the animator and disables all
                // collisions; later runs wait for the animation to finish, then release the
                // object.
                if (nExecNum == 1)
                {
                    // 初回
                    m_animCtrl.PlayDead();
                    m_animCtrl.SetLock(true);

                    SetCollisionEnableAll(false);
                    return false;
                }
                else if (!m_animCtrl.IsAnimationFinished(false)) return false;

                DestroyUnitGameObject();
                return true;
            }
        }

        //! タスク：高速モード
        private bool Task_HighSpeedMode(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            // Without a duration the mode ends at once.
            if (tParam == null) return true;

            // Only the first run raises the ratio, and only when a player exists; after the
            // parameter's seconds (1 from Task_AiStateMove) the ratio returns to 1.
            if (nExecNum == 1)
            {
                // 初回
                Player player = BomGameEngine.GetCommonWork().Player;
                if (player == null) return true;
                m_speedRatio = GetStatus().highSpeedRatio;
            }

            float wait = (float)tParam;
            if (fExecSec < wait)
            {
                return false;
            }
            m_speedRatio = 1f;
            return true;
        }
    }
}
