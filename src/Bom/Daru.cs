/*
 * Runs an enemy that hops across the grid: after a wait it picks a landing cell a couple of cells
 * away and flies there on an arc, with a shadow sliding along the ground and a timed window of
 * invincibility during the flight. While airborne it is taken off the map with its damage
 * collisions off; on landing it re-registers and re-enables damage if the cell allows a landing,
 * otherwise it bounces on with shorter, lower hops and, once the hop budget runs out, heads for a
 * randomly searched landable cell. Update runs the INITIALIZE category alone until it empties and
 * then each other category in enum order. The AI category chains main, throw and dead states, and
 * ExecuteEvent replaces everything with the dead state once a kill control is set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bom
{
    public class Daru : Enemy
    {
        /// <summary>
        /// Hop budget per jump: GetNextThrowParam subtracts one per failed landing and, when it
        /// reaches zero, redirects the hop to a landable cell.
        /// </summary>
        private const int POP_MAX_NUM = 10;
        /// <summary>
        /// Category indices for m_taskManager; Update runs 1 up to MAX_NUM, so INPUT, AI, ATTACK,
        /// SHADOW and INVINCIBLE execute in that order each frame.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            INPUT,
            AI,
            ATTACK,
            SHADOW,
            INVINCIBLE,
            MAX_NUM
        }

        [System.Serializable]
        protected class DaruStatus
        {
            /// <summary>
            /// Root object whose DamageCollision children SetDamageEnable switches.
            /// </summary>
            public GameObject   damageObject = null;
            /// <summary>
            /// Flight time in seconds of a jump started by Task_AiStateMain; bounces use it divided
            /// by jumpPow.
            /// </summary>
            public float        speed = 1.5f;
            /// <summary>
            /// Seconds Task_AiStateMain waits before each jump.
            /// </summary>
            public float        jumpWaitTime = 1.5f;
            /// <summary>
            /// Height of the arc, which also sets how much the sprite grows mid-flight.
            /// </summary>
            public float        jumpHeight = 0.8f;
            /// <summary>
            /// Divisor for bounces: 2 halves both their height and their flight time.
            /// </summary>
            public int          jumpPow = 2;
        }

        /// <summary>
        /// Per-flight parameters, boxed as the parameter of Task_Throw and Task_ThrowShadow; being
        /// a struct, each task unboxes its own copy.
        /// </summary>
        private struct ThrowParam
        {
            public MapCell.Position targetCellPos;
            public float            speed;
            public int              popNum;
            public float            throwPow;
            public int              throwLen;
            public Vector2          dir;
        }

        private EnemyAnimationController    m_animCtrl = null;
        /// <summary>
        /// Loaded once in Task_Initialize and moved by Task_ThrowShadow, which ends at once while
        /// this is null.
        /// </summary>
        private UnitEffect                  m_shadow = null;
        /// <summary>
        /// Landing effect, loaded in Task_Initialize and spawned on each successful landing.
        /// </summary>
        private GameObject                  m_stompEffectPrefab = null;

        [SerializeField]
        DaruStatus[]    m_levelStatusList = new DaruStatus[1];

        LORBERIA.TaskManager  m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);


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
                // Starts at 1 to skip INITIALIZE; SHADOW runs after AI within the same frame.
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
            // Damage collisions stay off until Task_Initialize turns them on.
            SetDamageEnable(false);
            // Queues a single initialisation task even if this runs again before it finishes.
            if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
            }
        }
        //! 状態リセット
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();
            // RemoveAll can cut the INVINCIBLE sequence before its off step, so the flag is
            // cleared here.
            m_charaStatus.invincible = false;
            m_taskManager.RemoveAll();
        }

        public override void LoadCacheData()
        {
            if (IsCacheLoaded()) return;
            base.LoadCacheData();

            // Reserves one pooled stomp effect only when the prefab is already set;
            // Task_Initialize is where it gets loaded.
            if (m_stompEffectPrefab != null)
            {
                PrefabPool.ReserveAsync(m_stompEffectPrefab, 1);
            }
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
                // Ignores the callback once the dead state is the AI task.
                if (m_taskManager.IsTaskType((int)TASK_TYPE.AI, Task_AiStateDead)) return;

                base.CallbackCharacterDead(killerUnit);
                Control((int)CONTROL_TYPE.DEAD, null);
            }
        }
        //! 指定変更
        public override void SetSpeed(float speed)
        {
            // Non-positive speeds are ignored; with an empty status list the write is lost on a
            // throwaway object.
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
                m_taskManager.RemoveCategory((int)TASK_TYPE.AI);
                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
            }
        }

        public override bool IsJump()
        {
            // Counts as jumping while Task_Throw is the AI task, as checked by IsTaskType with 0.
            return m_taskManager.IsTaskType((int)TASK_TYPE.AI, 0, Task_Throw);
        }

        protected DaruStatus GetStatus()
        {
            // An empty list yields a new default status on every call.
            if (m_levelStatusList.Length == 0) return new DaruStatus();

            // Clamps the level: with two entries, level 5 uses index 1 and level -1 uses index 0.
            int lv = m_enemyBaseParam.enemyLevel;
            if (lv < 0) lv = 0;
            else if (m_levelStatusList.Length <= lv ) lv = m_levelStatusList.Length - 1;
            return m_levelStatusList[lv];
        }

        //! 処理：外部イベント処理
        protected bool ExecuteEvent()
        {
            // 死んでたらおわり(状態遷移)
            if (GetNowControl(CONTROL_TYPE.KILL) != 0)
            {
                // Clears every category, shadow and invincibility included, then queues only the
                // dead state; callers return true at once.
                m_taskManager.RemoveAll();
                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateDead);
                return true;
            }
            return false;
        }

        //! 攻撃：ランダム投下
        public void ThrowRandom(Vector2 forceDir, float speed = 2f, int throwLen = 2)
        {
            CommonWork work = BomGameEngine.GetCommonWork();
            Map map = work.Map;
            // The starting cell comes from the core world position.
            MapCell.Position centerPos = map.GetCellPos(GetCorePosition());

            ThrowParam throwParam;
            throwParam = new ThrowParam();
            // Each jump starts with the full hop budget; flight time is the given speed and arc
            // height comes from jumpHeight.
            throwParam.popNum = POP_MAX_NUM;
            throwParam.speed = speed;
            throwParam.throwPow = GetStatus().jumpHeight;
            throwParam.throwLen = throwLen;
            throwParam.dir = GetThrowDir(forceDir, throwParam.throwLen);
            // Target lies throwLen cells along the chosen direction, two cells with the default
            // length.
            throwParam.targetCellPos = centerPos + throwParam.dir * throwLen;

            // 投下位置見つからない
            if (throwParam.dir == Vector2.zero)
            {
                // No direction found: the main state is queued again, so the wait starts over.
                m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
                return;
            }

            m_taskManager.Add((int)TASK_TYPE.AI, Task_Throw, throwParam);

            // The INVINCIBLE tasks wait speed/10, switch invincibility on, wait speed minus twice
            // that, then switch it off; run one after another with speed 1.5, that is on at 0.15
            // and off at 1.35 seconds of the 1.5-second flight.
            float speedSpace = speed / 10f;
            m_taskManager.Add((int)TASK_TYPE.INVINCIBLE, Task_Wait, speedSpace);
            m_taskManager.Add((int)TASK_TYPE.INVINCIBLE, Task_Invincible, true);
            m_taskManager.Add((int)TASK_TYPE.INVINCIBLE, Task_Wait, speed - (speedSpace * 2f));
            m_taskManager.Add((int)TASK_TYPE.INVINCIBLE, Task_Invincible, false);
        }

        //! 攻撃：次の移動先生成
        protected virtual Vector2 GetThrowDir(Vector2 forceDir, int length)
        {
            CommonWork work = BomGameEngine.GetCommonWork();
            Map map = work.Map;

            Vector2[] DIR_LIST = null;
            // A zero force picks among the four axis directions. Otherwise the candidates are the
            // normalised force, its components swapped, and swapped then negated: for (1, 0) that
            // is (1, 0), (0, 1) and (0, -1), so an axis-aligned bounce never reverses.
            forceDir = forceDir.normalized;

            if (forceDir == Vector2.zero)
            {
                DIR_LIST = new Vector2[]
                {
                    Vector3.left, Vector3.right, Vector3.up, -Vector3.up
                };
            }
            else
            {
                DIR_LIST = new Vector2[]
                {
                    new Vector2( forceDir.x, forceDir.y),
                    new Vector2( forceDir.y, forceDir.x),
                    new Vector2(-forceDir.y, -forceDir.x),
                };
            }

            List<Vector2> throwPosList = new List<Vector2>(DIR_LIST.Length);
            List<Vector2> noThrowPosList = new List<Vector2>(DIR_LIST.Length);

            MapCell.Position centerPos = map.GetCellPos(GetCorePosition());
            for (int i = 0; i < DIR_LIST.Length; ++i)
            {
                Vector2 dir = DIR_LIST[i];
                MapCell.Position p = centerPos + dir * length;
                MapCell cell = map.GetCell(p);
                // 存在しないなら候補対象外
                if (cell == null) continue;
                // Cells beyond the map are dropped; cells that exist but do not allow a landing
                // are kept as a fallback.
                if (!IsUtility.IsThrowDownEnable(cell))
                {
                    noThrowPosList.Add(dir);
                    continue;
                }

                throwPosList.Add(dir);
            }

            Vector2 throwPos = Vector2.zero;

            // Prefers a random landable direction, then a random non-landable one, which still
            // starts a flight that bounces on; zero comes back only when no candidate cell exists.
            if (throwPosList.Count == 0)
            {
                if (0 < noThrowPosList.Count)
                {
                    int idx = Random.Range(0, noThrowPosList.Count);
                    throwPos = noThrowPosList[idx];
                }
            }
            else
            {
                int idx = Random.Range(0, throwPosList.Count);
                throwPos = throwPosList[idx];
            }

            return throwPos;
        }

        //! 攻撃：投下可能な空きセル情報取得
        private MapCell GetEmptyCell()
        {
            CommonWork work = BomGameEngine.GetCommonWork();
            Map map = work.Map;
            MapCell.Position mapSize = map.GetMapSize();

            // Scans every cell once from a random start, wrapping both coordinates: the inner loop
            // advances y mapSize.y times, returning it to its start, before x moves on. On a 3 by
            // 3 map starting at (2, 1) the order begins (2, 1), (2, 2), (2, 0), (0, 1). Null means
            // no cell allows a landing.
            int x = Random.Range(0, mapSize.x);
            int y = Random.Range(0, mapSize.y);

            for (int i = 0; i < mapSize.x; ++i)
            {
                for (int j = 0; j < mapSize.y; ++j)
                {
                    MapCell cell = map.GetCell(new MapCell.Position(x, y));
                    if (IsUtility.IsThrowDownEnable(cell)) return cell;

                    ++y;
                    y = y % mapSize.y;
                }
                ++x;
                x = x % mapSize.x;
            }
            return null;
        }

        private ThrowParam GetEmptyCellThrowParam(ThrowParam throwParam, Vector2 targetPos)
        { 
            Map map = BomGameEngine.GetCommonWork().Map;
            MapCell cell = GetEmptyCell();
            // Without any landable cell it falls back to the map's centre cell, and if that is
            // missing too the parameters come back unchanged.
            if (cell == null)
            {
                cell = map.GetCell(new MapCell.Position(map.GetMapSize().x / 2, map.GetMapSize().y / 2));
                if (cell == null) return throwParam;
            }

            // Direction points from the current landing point toward the chosen cell's centre, and
            // the target moves there however far away it is.
            throwParam.dir = (cell.GetWorldRect().center - targetPos).normalized;
            throwParam.targetCellPos = cell.GetPosition();

            return throwParam;
        }

        private ThrowParam GetNextThrowParam(ThrowParam throwParam, Vector2 targetPos)
        {
            Map map = BomGameEngine.GetCommonWork().Map;
            DaruStatus status = GetStatus();

            // pow is 1/jumpPow, so with the defaults (jumpPow 2, jumpHeight 0.8, speed 1.5) a
            // bounce is 0.4 high and takes 0.75 seconds, whatever the previous flight used.
            float pow = 1f / status.jumpPow;

            ThrowParam tParam = new ThrowParam();
            tParam = throwParam;
            // Each bounce spends one hop and goes one cell: the direction comes from GetThrowDir
            // around the previous direction, checked at the previous length, and the target is one
            // cell from the landing point; a zero direction retargets the same cell.
            tParam.popNum -= 1;
            tParam.throwLen = 1;
            tParam.throwPow = status.jumpHeight * pow;
            tParam.speed = status.speed * pow;
            tParam.dir = GetThrowDir(throwParam.dir, throwParam.throwLen);
            tParam.targetCellPos = map.GetCellPos(targetPos) + (tParam.dir * tParam.throwLen);

            // Out of hops or outside the game area: aim for a landable cell instead with popNum
            // set to 1, so Task_Throw still queues the hop.
            if (tParam.popNum <= 0)
            {
                tParam = GetEmptyCellThrowParam(tParam, targetPos);
                tParam.popNum = 1;
            }
            else if (!map.IsInnerGameArea(tParam.targetCellPos))
            {
                tParam = GetEmptyCellThrowParam(tParam, targetPos);
                tParam.popNum = 1;
            }
            return tParam;
        }

        protected void SetDamageEnable(bool enable)
        {
            // Toggles every DamageCollision under the current level's damageObject; nothing
            // happens when it is unset.
            DaruStatus status = GetStatus();
            if (status.damageObject != null)
            {
                DamageCollision[] damages =
                    status.damageObject.GetComponentsInChildren<DamageCollision>();
                foreach (DamageCollision col in damages)
                {
                    col.SetCollisionEnable(enable);
                }
            }
        }

        //! タスク：初期化
        private bool Task_Initialize(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                if (IsInitialized()) return true;

                CommonWork work = BomGameEngine.GetCommonWork();
                if (work == null || work.Map == null)
                {
                    return false;
                }
                // Returning false leaves the task queued for a retry next frame.
                if (!IsEnemyBaseInitialized() || !IsPoped()) return false;

                GameObject ggo = GetUnitGraphics2DObject();
                if (m_animCtrl == null)
                {
                    m_animCtrl = ggo.GetComponent<EnemyAnimationController>();
                }

                m_animCtrl.ClearState();

                if (m_shadow == null)
                {
                    m_shadow = LoadShadow();
                }
                // The shadow stays hidden until a flight shows it.
                if(m_shadow != null) m_shadow.SetGraphicsEnable(false);

                SetDamageEnable(true);

                // Loaded once and kept across later reinitialisations.
                if (m_stompEffectPrefab == null)
                {
                    LORBERIA.ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
                    m_stompEffectPrefab = resourceManager.LoadAsset(
                        BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Landing"))as GameObject;
                }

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
            // Waits until elapsed seconds reach the float parameter, ending early if ExecuteEvent
            // switched to the dead state; the INVINCIBLE sequence uses it for its delays.
            float wait = 0f;
            if (tParam != null) wait = (float)tParam;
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

                // ジャンプ！
                DaruStatus status = GetStatus();

                // ジャンプ時間でない
                if (fExecSec < status.jumpWaitTime) return false;

                // Flight progress is elapsed time divided by speed, so a non-positive speed keeps
                // the unit waiting instead.
                if (status.speed <= 0f) return false;
                // Zero force lets GetThrowDir choose among all four axes, at the default distance
                // of 2 cells.
                ThrowRandom(Vector2.zero, status.speed);

                return true;
            }
        }

        #region AI：攻撃関係
        //! タスク：投下(処理単体)
        private bool Task_Throw(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                bool isEvent = ExecuteEvent();
                if (isEvent)
                {
                    return true;
                }

                // A missing parameter ends the flight at once.
                if (tParam == null) return true;
                ThrowParam throwParam = (ThrowParam)tParam;
                CommonWork work = BomGameEngine.GetCommonWork();
                Map map = work.Map;

                // 初回準備
                if (nExecNum == 1)
                {
                    //ハマっているケースがあるので怖いがとりあえずダメージ判定は消えておく
                    SetDamageEnable(false);
                    // First run: take the unit off the map, falling back to RemoveElementAll if
                    // direct removal fails, keep the start world position as task local data, lift
                    // it to z -50 and restart the shadow for this flight.
                    bool bRemove = work.Map.RemoveElement(this);
                    if (!bRemove) work.Map.RemoveElementAll(this, null);

                    m_taskManager.SetLocalData(tThis, (Vector2)GetCorePosition());
                    SetPositionZ(-50f);
                    m_taskManager.RemoveCategory((int)TASK_TYPE.SHADOW);
                    m_taskManager.Add((int)TASK_TYPE.SHADOW, Task_ThrowShadow, throwParam);
                }

                // Progress is elapsed seconds over flight time: 0.75 of 1.5 seconds gives 0.5.
                float rateSpace = fExecSec / throwParam.speed;
                Vector2 start = (Vector2)m_taskManager.GetLocalData(tThis);
                Vector2 end = map.GetWorldRect(throwParam.targetCellPos).center;
                // 投下完了
                if (1f <= rateSpace)
                {
                    // Arrival: snap onto the target cell centre and restore scale and depth.
                    SetCorePosition(end);
                    transform.localScale = new Vector3(1f, 1f, 1f);
                    SetPositionZ(0f);
                    MapCell cell = map.GetCell(throwParam.targetCellPos);
                    // A landable cell re-registers the unit, spawns the stomp effect, re-enables
                    // damage and returns to the main state; otherwise the next bounce is queued
                    // with AddNext.
                    if(IsUtility.IsThrowDownEnable(cell))
                    {
                        map.AddElement(this);
                        if (m_stompEffectPrefab != null)
                        {
                            InstantiateCell(m_stompEffectPrefab, throwParam.targetCellPos);
                        }
                        SetDamageEnable(true);
                        m_taskManager.Add((int)TASK_TYPE.AI, Task_AiStateMain);
                    }
                    else
                    {
                        ThrowParam nextParam = new ThrowParam();
                        nextParam = GetNextThrowParam(throwParam, end);
                        if (0 < nextParam.popNum)
                        {
                            m_taskManager.AddNext((int)TASK_TYPE.AI, Task_Throw, nextParam);
                        }
                        else
                        {
                            // 転生する
                            Control((int)CONTROL_TYPE.DEAD, null);
                        }
                    }
                    return true;
                }

                // The arc splits at 90 percent of the flight: before it the sine input climbs from
                // 0 to 1 and the sprite grows by throwPow times the vertical share of the
                // direction; in the last tenth the input goes from 1 to 2 and the scale falls back
                // to 1. A purely horizontal hop has targetDir.y 0 and never changes size.
                Vector2 targetDir = (start - end).normalized;
                float nowScale = 1f;
                float sinAngle = 0f;
                if (rateSpace < 0.9f)
                {
                    sinAngle = rateSpace / 0.9f;
                    nowScale = 1f + sinAngle * throwParam.throwPow * Mathf.Abs(targetDir.y);
                }
                else
                {
                    float rate = (rateSpace - 0.9f) / (1f - 0.9f);
                    sinAngle = 1f + rate;
                    nowScale = 1f + (1f - rate) * throwParam.throwPow * Mathf.Abs(targetDir.y);
                }
                // The sine of the input, scaled by R_PI_H, lifts the straight start-to-end line by
                // up to throwPow; at progress 0.45 the input is 0.5.
                sinAngle = Mathf.Sin(LORBERIA.Math2D.R_PI_H * sinAngle);
                Vector2 upPos = Vector2.up * (throwParam.throwPow) * sinAngle;
                Vector2 vec = (end - start) * rateSpace;
                Vector2 dPos = start + vec + upPos;
                // Keeps the current z, set to -50 on the first run, while moving in x and y.
                SetCorePosition(new Vector3(dPos.x, dPos.y, transform.position.z));
                transform.localScale = new Vector3(nowScale, nowScale, 1f);

                // まだ投下中
                return false;
            }
        }
        //! タスク：無敵時間
        private bool Task_Invincible(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            if (tParam == null) return true;
            // Sets or clears invincibility from the boxed bool and finishes in the same frame.
            m_charaStatus.invincible = (bool)tParam;

            return true;
        }
        //! タスク：AI・死亡
        private bool Task_AiStateDead(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            lock (this)
            {
                // The first run plays the death animation, locks the animator and disables damage
                // and all collisions; later runs wait for the animation to finish, then release
                // the object.
                if (nExecNum == 1)
                {
                    // 初回
                    m_animCtrl.PlayDead();
                    m_animCtrl.SetLock(true);
                    SetDamageEnable(false);
                    SetCollisionEnableAll(false);
                    return false;
                }
                else if (!m_animCtrl.IsAnimationFinished(false)) return false;

                DestroyUnitGameObject();
                return true;
            }
        }
        //! タスク：投下影
        private bool Task_ThrowShadow(LORBERIA.TaskManager.ID tThis,
            int nExecNum, float fExecSec, System.Object tParam)
        {
            Map map = BomGameEngine.GetCommonWork().Map;
            // Ends at once without a parameter or a shadow.
            if (tParam == null || m_shadow == null) return true;
            ThrowParam throwParam = (ThrowParam)tParam;

            if (nExecNum == 1)
            {
                // Starts from the centre of the cell the unit is on when this task first runs, and
                // shows the shadow.
                m_taskManager.SetLocalData(tThis, (Vector2)map.GetCellCenterWorldPos(GetCellPosition()));
                m_shadow.SetGraphicsEnable(true);
            }
            Vector3 start = (Vector3)(Vector2)m_taskManager.GetLocalData(tThis);

            // Same progress formula as Task_Throw, so with the same speed the shadow reaches the
            // target cell centre as the flight lands, then hides.
            float rateSpace = fExecSec / throwParam.speed;
            if (1f <= rateSpace)
            {
                m_shadow.SetGraphicsEnable(false);
                return true;
            }

            Vector3 end = (Vector3)map.GetCellCenterWorldPos(throwParam.targetCellPos);

            // Moves in a straight line on the ground, without the arc's lift.
            m_shadow.SetCorePosition(start + (end - start) * rateSpace);

            // まだ投下中
            return false;
        }
        #endregion
    }
}
