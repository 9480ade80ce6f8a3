/*
 * Shows scripted messages in the UI message window when their switches fire. OnEventStart queues
 * an init task, and until it finishes each update runs it alone. Once the map is ready, that task
 * queues one Task_Message per configured entry in the SYSTEM group. Each message task starts its
 * switches on its first run and waits until any of them is enabled. It then either adds its text
 * and puts a wait-for-input task at the front of the group, or, for an empty text, closes an open
 * window.
 */
using System;

using UnityEngine;

namespace Bom
{
    //========================================================================================
    /*! イベント制御クラス */
    //========================================================================================
    public class MessageEvent : UnitEvent
    {
        /// <summary>
        /// Task group ids; every group from SYSTEM up to MAX_NUM is run on each update once
        /// initialization is done.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,   //!< 初期化
            SYSTEM,
            MAX_NUM
        }

        //------------------------------------------------------------
        /*! 定数設定クラス */
        [Serializable]
        public class MessageData
        {
            /// <summary>
            /// Any one enabled switch triggers the message; a null or empty array ends the task
            /// without showing anything.
            /// </summary>
            public Switch[] eventSwitch = null;             //!< 再生スイッチ一覧
            /// <summary>
            /// An empty string closes the window if one is open, instead of adding a line.
            /// </summary>
            public string   message     = string.Empty;     //!< メッセージ

            public MessageData() { }
        }

        //------------------------------------------------------------
        [SerializeField]
        private MessageEvent.MessageData[] m_messageList = null;    //!< メッセージ情報一覧

        private BomUIController m_uiController = null;  //!< UIController

        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

        //========================================
        /*! 開始時処理 */
        protected override void OnEventStart()
        {
            m_uiController = BomGameEngine.GetInstance().GetUIController();

            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize));
        }

        //========================================
        /*! 更新時処理 */
        protected override void OnEventUpdate()
        {
            // Initialization is run before the pause check, so it can complete while paused; the
            // message tasks wait for it.
            if( !m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) )
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }

            //------------------------------------
            if (IsPause())
                return;

            //------------------------------------
            for( int i = (int)TASK_TYPE.SYSTEM, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i )
                m_taskManager.Execute(i);
        }

        //========================================
        /*! 初期化処理 */
        private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // Returning true ends the task; false keeps it for the next update.
            if( IsInitialized() )
                return true;

            //--------------------------------------------------
            // コモン情報参照可能かを調べる
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if( commonWork == null || commonWork.Map == null )
                return false;
            //--------------------------------------------------

            foreach (MessageEvent.MessageData data in m_messageList)
            {
                // The entry is passed as the task parameter that Task_Message reads back.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Message), data);
            }

            InitializeFinished();
            return true;
        }

        //========================================
        /*! メッセージ表示 */
        private bool Task_Message(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            if (tParam == null)
                return true;

            MessageEvent.MessageData data = (MessageEvent.MessageData)tParam;
            if (data.eventSwitch == null || data.eventSwitch.Length == 0)
                return true;

            // StartCheck is called only on the task's first run.
            if( nExecNum == 1 )
            {
                foreach (Switch check in data.eventSwitch)
                {
                    check.StartCheck();
                }
            }

            foreach (Switch check in data.eventSwitch)
            {
                if( !check.IsSwitchEnable() )
                    continue;

                //----------
                // メッセージ表示
                if( data.message != null && !data.message.Equals(string.Empty) )
                {
                    if (!m_uiController.IsMessageBegan())
                        m_uiController.BeginMessage(BomUIController.MessageType.M);

                    m_uiController.AddMessage(data.message);

                    // Inserted at index 0 so it runs ahead of the remaining message tasks and
                    // holds them back while the window waits for input.
                    m_taskManager.Insert((int)TASK_TYPE.SYSTEM, 0, new LORBERIA.TaskManager.Task(Task_WaitMessage));
                }
                else if( m_uiController.IsMessageBegan() )
                {
                    m_uiController.EndMessage();
                }

                return true;
            }

            // No switch is enabled yet, so the task runs again on the next update.
            return false;
        }

        //========================================
        /*! メッセージ終了待ち */
        private bool Task_WaitMessage(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            if( m_uiController.IsMessageWaitInput() )
                return false;

            return true;
        }
    }
}
