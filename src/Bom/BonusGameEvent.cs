/*
 * Runs a bonus game through a TaskManager. An initialize task runs first, before pause is checked.
 * It gives non-enemy players a barrier, loads the bonus enemy prefab and maxes the player's base
 * status, then registers the update task. Each unpaused frame, the update task moves
 * m_currentIndex forward as the game timer passes each stage's startTime and applies the new speed
 * to live bonus enemies. While fewer than enemyNum exist, it adds one enemy per frame on a free
 * cell more than 5 cells from the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
    public class BonusGameEvent : UnitEvent
    {
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            UPDATE,

            MAX_NUM,
        }

        [Serializable]
        private class BonusGameParam
        {
            /// <summary>
            /// Compared with the timer's remaining time; the stage starts once remaining time is at
            /// or below this, and 0 or less starts it at once.
            /// </summary>
            public float startTime = -1f;
            public int enemyNum = 5;
            public float enemySpeed = 1f;
        }

        //========================================================
        // SerializeField Fields
        [SerializeField]
        private BonusGameParam[] m_bonusParam = new BonusGameParam[1];

        //========================================================
        // Fields
        private GameObject m_bonusEnemyPrefab = null;

        /// <summary>
        /// Lanes are indexed by TASK_TYPE values.
        /// </summary>
        private TaskManager m_taskManager = new TaskManager(
            10, 50, 1000);

        /// <summary>
        /// -1 means no stage has started yet, so GetCurrentParam returns null and nothing spawns.
        /// </summary>
        private int m_currentIndex = -1;

        #region Unity Events

        protected override void OnEventStart()
        {
            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
        }

        protected override void OnEventUpdate()
        {
            // Initialization runs even while paused, and no update lane runs until its lane is
            // empty.
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                // イベント登録中
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }

            if (IsPause())
            {
                return;
            }

            // メインループ
            int len = (int)TASK_TYPE.MAX_NUM;
            // Starts at UPDATE so the initialize lane is never executed twice in a frame.
            for (int i = (int)TASK_TYPE.UPDATE; i < len; i++)
            {
                m_taskManager.Execute(i);
            }
        }

        #endregion

        private void CreateBonusEnemyRandom()
        {
            if (m_bonusEnemyPrefab == null)
            {
                // ファイルなし
                return;
            }

            MapCell.Position basePos = GetEnemyPopPosition();
            // Position.minus means no player or no usable cell, so no enemy is made this frame.
            if (basePos == MapCell.Position.minus)
            {
                return;
            }
            CommonWork comwork = BomGameEngine.GetCommonWork();
            Bonus unit = this.InstantiateSceneBlockChild<Bonus>(m_bonusEnemyPrefab,
                comwork.Map.GetCellCenterWorldPos(basePos));
            if (unit != null)
            {
                // The 1.5f is passed to the smoke pop animation as given.
                unit.StartPopAnimation(Character.POP_ANIM_TYPE.SMOKE, 1.5f);
                BonusGameParam data = GetCurrentParam();
                if (data != null)
                {
                    unit.SetSpeed(data.enemySpeed);
                }
            }
        }

        #region Private Methods

        private BonusGameParam GetCurrentParam()
        {
            // Null before the first stage (index -1) or past the end of the array.
            if (m_currentIndex < 0 || m_bonusParam.Length <= m_currentIndex)
            {
                return null;
            }
            return m_bonusParam[m_currentIndex];
        }

        private BonusGameParam GetNextParam()
        {
            int index = m_currentIndex + 1;
            if (index < 0 || m_bonusParam.Length <= index)
            {
                return null;
            }
            return m_bonusParam[index];
        }

        private MapCell.Position GetEnemyPopPosition()
        {
            CommonWork comwork = BomGameEngine.GetCommonWork();
            if (comwork.Player == null || !comwork.Player.gameObject.activeSelf)
            {
                return MapCell.Position.minus;
            }

            Map map = comwork.Map;
            int len = map.GetMapCellNum();
            List<MapCell.Position> posList = new List<MapCell.Position>(len);

            MapCell cell;
            MapCell[,] cellAll = map.GetCellAll();
            int length1 = cellAll.GetLength(0);
            int length2 = cellAll.GetLength(1);
            for (int i = 0; i < length1; i++)
            {
                for (int j = 0; j < length2; j++)
                {
                    cell = cellAll[i, j];
                    // Skips cells within 5 of the player, e.g. a cell at length 5 is rejected and
                    // one at 6 is kept.
                    if (comwork.Player.GetCellLength(cell.GetPosition()) <= 5)
                    {
                        continue;
                    }

                    if (!cell.IsMoveStatus())
                    {
                        continue;
                    }

                    posList.Add(cell.GetPosition());
                }
            }
            int num = posList.Count;
            if (num < 1)
            {
                return MapCell.Position.minus;
            }
            int index = UnityEngine.Random.Range(0, posList.Count);
            return posList[index];
        }

        /// <summary>
        /// Advances through every stage whose time has come, recursing until the next one is not
        /// due or none remain. For example, with startTimes [-1, 60, 30] and 45 s remaining, it
        /// goes from -1 to 1, since 30 &lt; 45 halts it. Returns true if it moved at least once.
        /// </summary>
        private bool UpdateCurrentIndex()
        {
            BonusGameParam nextData = GetNextParam();
            if (nextData == null)
            {
                return false;
            }
            CommonWork comwork = BomGameEngine.GetCommonWork();
            if( 0f < nextData.startTime &&
                nextData.startTime < comwork.GameTimer.GetRemainingTime())
            {
                return false;
            }

            ++m_currentIndex;
            // The recursive result is ignored because this call has already advanced.
            UpdateCurrentIndex();
            return true;
        }

        private bool IsBonusEnemyCreate()
        {
            CommonWork comwork = BomGameEngine.GetCommonWork();
            BonusGameParam data = GetCurrentParam();
            if (data == null)
            {
                return false;
            }

            IList<GameUnit> list = comwork.UnitContainer.GetTypeListFilter<Bonus>(BomType.UNIT_TYPE.ENEMY);
            // Caps the live bonus enemies at enemyNum; with no current stage, no enemy is made.
            if (data.enemyNum <= list.Count)
            {
                return false;
            }
            return true;
        }

        private void UpdateBonusEnemySpeed()
        {
            BonusGameParam data = GetCurrentParam();
            if (data == null)
            {
                return;
            }

            IList<GameUnit> enemyList = BomGameEngine.GetCommonWork().UnitContainer.GetTypeListFilter<Bonus>(BomType.UNIT_TYPE.ENEMY);
            // The cast to Enemy relies on Bonus units being Enemy instances.
            foreach (Enemy enemy in enemyList)
            {
                enemy.SetSpeed(data.enemySpeed);
            }
        }

        private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Already initialized: reports done without repeating the setup.
            if (IsInitialized())
            {
                return true;
            }
            CommonWork comwork = BomGameEngine.GetCommonWork();
            if (comwork == null || comwork.Player == null || !comwork.Player.gameObject.activeSelf)
            {
                // Returns false until the player exists and is active, leaving the initialize lane
                // non-empty so that the next frame retries.
                return false;
            }

            IList<GameUnit> playerList = comwork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
            foreach (Player player in playerList)
            {
                // Only players not typed as ENEMY get the barrier.
                if (player.GetUnitType() == BomType.UNIT_TYPE.ENEMY)
                {
                    continue;
                }
                // The 100000f barrier is given to every such player at the start of the bonus
                // game.
                player.SetItem(BomType.ITEM_TYPE.BARRIER, new Item.Param(100000f, 1));
            }

            // エネミーの生成データを先にロード
            ResourceManager manager = BomGameEngine.GetInstance().GetResourceManager();
            // Loaded here so that spawning later needs no load; if it fails,
            // CreateBonusEnemyRandom just does nothing.
            m_bonusEnemyPrefab = manager.LoadAsset(
                BomType.ASSET_BUNDLES.CHARACTER.GetPrefabPath(Enemy.GetPrefabName(BomType.ENEMY_TYPE.BONUS)), null) as GameObject;

            // 基本ステータスを設定
            Player.StatusData status = comwork.Player.GetStatusData();
            // Sets the base status to the player's own maximum power, speed and bomb levels.
            comwork.Player.InitializeBaseStatus(status.powerLevelMax, status.speedLevelMax, status.bombLevelMax);

            // メインループを登録
            m_taskManager.Add((int)TASK_TYPE.UPDATE, Task_Update);
            return true;
        }

        /// <summary>
        /// Always returns false. Each call may advance the stage and then spawns at most one enemy,
        /// so a gap of several enemies fills over several frames.
        /// </summary>
        private bool Task_Update(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (UpdateCurrentIndex())
            {
                UpdateBonusEnemySpeed();
            }
            if (!IsBonusEnemyCreate())
            {
                return false;
            }

            CreateBonusEnemyRandom();
            return false;
        }

        #endregion
    }
}
