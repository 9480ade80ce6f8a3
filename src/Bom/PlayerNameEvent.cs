/*
 * Shows name plates over players and keeps them on screen until a chosen moment, then removes them
 * and its own object. SetPlayer builds one plate per player number with colour, rank icon, an
 * optionally hidden name and a rank suffix. Start queues the init task, and Update runs it alone
 * until the local player is active. That task queues a wait task followed by Task_Finish in the
 * FINISH group and a repeating position task in the UPDATE group. The wait type set by the last
 * SetPlayer call before initialization decides when the plates go away.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Bom
{
    //========================================================================================
    /*! プレーヤー名表示制御クラス */
    //========================================================================================
    public class PlayerNameEvent : UnitEvent
    {
        //------------------------------------------------------------

        private enum TASK_TYPE
        {
            INITIALIZE = 0,   //!< 初期化
            UPDATE,
            FINISH,
            MAX_NUM
        }

        /// <summary>
        /// How long plates stay: until game start, game end, all registered players erased, or 3 or
        /// 5 seconds; MAX_NUM falls back to 3 seconds.
        /// </summary>
        public enum WAIT_TYPE
        {
            GAME_START = 0,
            GAME_END,
            PLAYER_ERASE,
            TIME_3,
            TIME_5,
            MAX_NUM
        }

        /// <summary>
        /// Read only once, when Task_Initialize queues the finish wait, so a SetPlayer call after
        /// that no longer changes when plates close.
        /// </summary>
        private PlayerNameEvent.WAIT_TYPE m_waitType = WAIT_TYPE.GAME_START;
        
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
        /// <summary>
        /// Plates keyed by player number; a second SetPlayer for the same number is ignored.
        /// </summary>
        private System.Collections.Generic.Dictionary<int ,BomUIComponent> m_plateContainer = new System.Collections.Generic.Dictionary<int, BomUIComponent>(4);

        //========================================
        /*! 初期化直前処理 */
        protected override void Start()
        {
            base.Start();

            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize));
        }

        //========================================
        /*! 更新時処理 */
        protected override void Update ()
        {
            base.Update();

            // Initialization is run before the pause check, and until it is done no other group
            // runs.
            if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) )
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }

            if (IsPause())
                return;

            for( int i = (int)TASK_TYPE.UPDATE, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i )
                m_taskManager.Execute(i);
        }

        //========================================
        /*! プレーヤーUIを設定する処理 */
        public void SetPlayer(Player player, WAIT_TYPE waitType = WAIT_TYPE.GAME_START)
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
            // A player that already has a plate is left alone, including its wait type.
            if( m_plateContainer.ContainsKey(player.GetPlayerNo()) )
                return;

            //----------
            BomUIComponent tempPlate = uiController.CreateMessagePlate();
            uiController.SetMessagePlateVisibility(tempPlate, true);

            // The local player (commonWork.Player) gets the PlayerSelf colour, everyone else the
            // Player colour.
            if( commonWork.Player == player )
                uiController.SetMessagePlateColor(tempPlate, BomUIController.PlateColor.PlayerSelf);
            else
                uiController.SetMessagePlateColor(tempPlate, BomUIController.PlateColor.Player);

            // プレイヤーアイコン
            uiController.SetBattlePlayerIcon(player.GetPlayerNo(), player.GetPlayerRank());
            uiController.SetMessagePlateIcon(tempPlate, player.GetPlayerRank());

            // プレイヤー名
            string playerName = player.GetPlayerName();
            bool useOnlineName = commonWork.SaveData.useOnlineName;

            // ネームを隠す処理を入れる
            if( useOnlineName )
            {
                // The colours of the target and of the local player are passed to
                // GetUtility.GetHidedOnlineName together with the name.
                int targetColor = player.GetStatusData().playerColor;
                int mineColor = commonWork.Player.GetStatusData().playerColor;

                playerName = GetUtility.GetHidedOnlineName(playerName, targetColor, mineColor);
            }

            // 追加したい処理
            foreach (var eventSwitchValue in commonWork.EventSwitchList)
            {
                // The rank name is appended after a space only when an event switch has value1
                // "PlayerNameRank"; with several such switches it is appended once per match.
                string tempValue1 = eventSwitchValue.value1;

                // ランク表示
                if( "PlayerNameRank".Equals( tempValue1 ) )
                {
                    string rankName = GetUtility.GetRankName(player.GetPlayerRankType(), player.GetPlayerRankVar());
                    if(!string.IsNullOrEmpty(rankName))
                        playerName += " " + rankName;
                }
            }

            // プレーヤー名設定
            uiController.SetMessagePlateText( tempPlate, playerName );
            m_plateContainer.Add(player.GetPlayerNo(), tempPlate);

            // The plate is placed at once, before the UPDATE task starts moving it.
            SetPopMessagePosition(tempPlate, player.GetCorePosition());

            // The last call wins for the wait type.
            m_waitType = waitType;
        }

        //========================================
        /*! ポップメッセージの現在位置を調整する処理 */
        protected void SetPopMessagePosition( BomUIComponent plate, Vector3 pos )
        {
            BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
            Camera camera = BomGameEngine.GetInstance().GetGameCamera();

            // Viewport coordinates run from 0 to 1 starting at the bottom left; y is flipped so
            // the plate position counts from the top. Example: viewport (0.25, 0.8) becomes (0.25,
            // 0.2), and depth is dropped.
            Vector3 playerPos = camera.WorldToViewportPoint( pos );
            playerPos = new Vector3( playerPos.x, 1.0f - playerPos.y, 0.0f);

            uiController.SetMessagePlatePosition(plate, (Vector2)playerPos );
        }

        //========================================
        /*! 初期化処理 */
        private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            if( IsInitialized() )
                return true;

            //--------------------------------------------------
            // コモン情報参照可能かを調べる
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // Waits until the local player exists and its object is active; false keeps the task
            // for the next update.
            if (commonWork == null || commonWork.Player == null || !commonWork.Player.gameObject.activeSelf )
                return false;

            //--------------------------------------------------
            switch (m_waitType)
            {
                case WAIT_TYPE.GAME_START:  m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_WaitGameStart)  ); break;
                case WAIT_TYPE.GAME_END:    m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_WaitGameEnd)  ); break;
                case WAIT_TYPE.PLAYER_ERASE:m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_WaitPlayerErase)); break;

                // The wait time in seconds travels as the task parameter that Task_Wait reads.
                case WAIT_TYPE.TIME_3:      m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_Wait), 3.0f  ); break;
                case WAIT_TYPE.TIME_5:      m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_Wait), 5.0f  ); break;

                default:                    m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_Wait), 3.0f  ); break;
            }

            // Queued after the wait task in the same group, so plates are removed only once the
            // wait ends.
            m_taskManager.Add((int)TASK_TYPE.FINISH, new LORBERIA.TaskManager.Task(Task_Finish));
            {
                // Returns false on every run, so it repeats each update until the object is
                // destroyed.
                m_taskManager.Add((int)TASK_TYPE.UPDATE, new LORBERIA.TaskManager.Task(Task_UpdatePosition));
            }

            InitializeFinished();
            return true;
        }

        //========================================
        /*! 位置更新 */
        private bool Task_UpdatePosition(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            foreach(var pair in m_plateContainer)
            {
                int playerNo = pair.Key;
                BomUIComponent plate = pair.Value;

                Player player = GetUtility.GetPlayer(playerNo);
                // Missing or inactive players are skipped, leaving their plate where it was last
                // placed.
                if(player == null || !player.gameObject.activeSelf)
                    continue;

                // プレーヤーの座標を送る
                SetPopMessagePosition(plate, player.GetCorePosition() );
            }

            return false;
        }

        //========================================
        /*! 待ち */
        private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            if (tParam == null)
                return true;

            // 指定秒数待ち
            float waitSec = (float)tParam;
            // Ends once fExecSec reaches waitSec; a null parameter ends it at once.
            if (fExecSec < waitSec)
                return false;

            return true;
        }

        //========================================
        /*! ゲーム開始を待つ処理 */
        private bool Task_WaitGameStart(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (!commonWork.PlayData.isGameStart)
                return false;

            return true;
        }

        //========================================
        /*! ゲーム終了を待つ処理 */
        private bool Task_WaitGameEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (!commonWork.PlayData.isGameEnd)
                return false;

            return true;
        }
		
        //========================================
        /*! プレーヤー消失を待つ処理 */
        private bool Task_WaitPlayerErase(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            foreach(var pair in m_plateContainer)
            {
                int playerNo = pair.Key;

                Player player = GetUtility.GetPlayer(playerNo);
                // Done only when every registered player is missing or erased; an empty container
                // finishes at once.
                if(player == null || player.IsErase())
                    continue;

                return false;
            }

            return true;
        }

        //========================================
        /*! 終了処理 */
        private bool Task_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            BomUIController uiController = BomGameEngine.GetInstance().GetUIController();

            // メッセージの削除
            foreach (BomUIComponent plate in m_plateContainer.Values)
            {
                // Every plate is destroyed here; the container keeps its entries and the object
                // itself is destroyed right after.
                uiController.DestroyMessagePlate(plate);
            }

            // 自身を削除
            DestroyUnitGameObject();
            return true;
        }
    }
}
