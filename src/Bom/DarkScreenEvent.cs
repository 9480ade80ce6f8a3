/*
 * Adds a DarkScreenRender component to the game camera once the shared map exists, and removes
 * that component when the event is destroyed. Start queues the initialization task. OnEventUpdate
 * runs the INITIALIZE slot and returns early while that slot still holds a task. After that it
 * checks pause and runs the slots above INITIALIZE, but MAX_NUM is INITIALIZE + 1, so that loop
 * has no slots to run.
 */
using UnityEngine;
namespace Bom
{
    /// <summary>
    /// フィールド外の画面を暗転させるイベント. (黒幕の描画)
    /// </summary>
    public class DarkScreenEvent : UnitEvent
    {
        /// <summary>
        /// 黒幕の描画制御.
        /// </summary>
		private DarkScreenRender m_darkScreenRender = null;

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
            MAX_NUM,
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // Task初期化
            m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null );
        }

        /// <summary>
        /// 削除時の処理.
        /// </summary>
        protected override void OnDestroy()
        {
            // The render component lives on the camera's GameObject rather than on this event, so
            // it has to be destroyed explicitly here. The field is still null if initialization
            // never got past its readiness check.
            Destroy( m_darkScreenRender );
            base.OnDestroy();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        protected override void OnEventUpdate()
        {
            // 初期化
            if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }
            // ポーズ
            if ( IsPause() ){ return; }

            // 実行
            for( int execNum = (int)TASK_TYPE.MAX_NUM, i = (int)TASK_TYPE.INITIALIZE + 1; i < execNum; ++i )
            {
                // MAX_NUM equals 1 here, so i starts at 1 and the loop body never runs.
                m_taskManager.Execute( i );
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        public bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            lock( this )
            {
                // 初期化終了してたら
                if( IsInitialized() ){ return( true ); }
                CommonWork cWork = BomGameEngine.GetCommonWork();
                // Returning false keeps the task queued, so it is retried on each update until
                // CommonWork and its Map exist.
                if( cWork == null || cWork.Map == null ){ return( false ); }

                // リソースロード
                Camera camera   = null;
                // Prefers the engine's game camera. Camera.main is only used when the engine
                // instance is missing or returns no camera.
                if ( BomGameEngine.GetInstance() != null ){ camera = BomGameEngine.GetInstance().GetGameCamera(); }
                if ( camera == null ){ camera = Camera.main; } 
                
                // Attaches the component to the camera object so the dark screen is drawn from
                // that camera. The reference is kept so OnDestroy can remove it.
                m_darkScreenRender = camera.gameObject.AddComponent<DarkScreenRender>();
                InitializeFinished();
            }
            return( true );
        }
    }
}
