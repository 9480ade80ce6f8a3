/*
 * Holds off until CommonWork has a player whose GameObject is active and a map, and IsUtility
 * reports block popping finished. Only then does it queue an update task, which reports done
 * immediately without doing anything. OnEventStart queues the initialization task. OnEventUpdate
 * executes only the INITIALIZE slot while that slot holds a task, returning early. After that it
 * honors pause and runs the UPDATE slot.
 */
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// ゲーム開始前におこなうイベント.
	/// </summary>
    public class DoorPopEvent : UnitEvent
    {
        /// <summary>
        /// タスク管理用.
        /// </summary>
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );

        /// <summary>
        /// タスク定義.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            UPDATE,
            MAX_NUM,
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void OnEventStart()
        {
            base.OnEventStart();

            m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null );
        }
        /// <summary>
        /// 更新.
        /// </summary>
        protected override void OnEventUpdate()
        {
            // 初期化
            if ( ! m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }

            // ポーズ
            if ( IsPause() ){ return; }

            //  ビジーループの制限
            for ( int execNum = (int)TASK_TYPE.MAX_NUM, i = (int)TASK_TYPE.INITIALIZE + 1; i < execNum; ++i )
                m_taskManager.Execute( i );

        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="tThis">タスクID.</param>
        /// <param name="nExecNum">子タスク数</param>
        /// <param name="fExecSec">生成からの時間.</param>
        /// <param name="tParam">引数.</param>
        /// <returns></returns>
        private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Any missing piece returns false, leaving the task queued so the check repeats on the
            // next update.
            CommonWork cWork = BomGameEngine.GetCommonWork();

            //  初期化待ち
            if ( cWork == null ||
                cWork.Player == null || 
                ! cWork.Player.gameObject.activeSelf ||
                cWork.Map == null ||
                ! IsUtility.IsBlockPopEventFinished() )
            { return ( false ); }
            // The UPDATE slot stays empty until every readiness condition above has held at once.
            m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Update, null );

            return ( true );
        }

         /// <summary>
        /// タスク実行.
        /// </summary>
        /// <param name="tThis">タスクID.</param>
        /// <param name="nExecNum">子タスク数</param>
        /// <param name="fExecSec">生成からの時間.</param>
        /// <param name="tParam">引数.</param>
        /// <returns></returns>
        private bool Task_Update( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Does no work and returns true straight away.
            return ( true );
        }
    }
}
