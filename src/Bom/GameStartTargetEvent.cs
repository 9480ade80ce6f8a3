/*
 * Places an arrow effect on the player at game start and removes it, together with this event,
 * after a set time. This class overrides Update directly: it calls base.Update first, then runs
 * the INITIALIZE slot until it empties, then checks pause and runs the UPDATE slot. Initialization
 * waits for an active player, loads the arrow prefab and instantiates it as a child of the player.
 * It then queues, in order, three tasks in the UPDATE slot: wait for game start, wait m_drawTime
 * seconds, and finish.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// ゲーム開始時にプレイヤーへターゲットエフェクト（矢印）を表示するイベント.
	/// </summary>
    public class GameStartTargetEvent : UnitEvent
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
        /// ターゲットエフェクト（矢印）.
        /// </summary>
        private UnitEffect m_targetEffect;

        /// <summary>
        /// 表示する時間.
        /// </summary>
        private float m_drawTime;

        /// <summary>
        /// 開始.
        /// </summary>
        protected override void Start()
        {
            // Task初期化
            base.Start();
            m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null );
        }

        /// <summary>
        /// 更新.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            
            // 初期化
            if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }

            // ポーズ
            if ( IsPause() ){ return; }

            // ビジーループの制限
            for ( int execNum = (int)TASK_TYPE.MAX_NUM, i = (int)TASK_TYPE.INITIALIZE + 1; i < execNum; ++i ){ m_taskManager.Execute( i ); }
        }

		#region public

		/// <summary>
		/// 自分の作成時設定する. ターゲットエフェクトの再生時間.
		/// </summary>
		public void SetDrawTime( float time )
		{
			// Only a call made before Task_Initialize runs has any effect. Queuing the wait task
			// boxes a copy of m_drawTime as its parameter, so later changes are not seen.
			m_drawTime = time;
		}

		#endregion
		
		#region Task
		/// <summary>
	    /// 初期化.
	    /// </summary>
        private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // 初期化終了してたら
            if ( IsInitialized() ){ return ( true ); }
            CommonWork cWork = BomGameEngine.GetCommonWork();
            // Retries on each update until the player exists and its GameObject is active.
            if( cWork == null || cWork.Player == null || !cWork.Player.gameObject.activeSelf ){ return( false ); }
            Player player = cWork.Player;
            
            //　エフェクトを作成する.
            GameObject targetEfObj = (GameObject)BomGameEngine.GetInstance().GetResourceManager().LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( "Online_Arrow" ) );
            // If the prefab fails to load, no effect is created and m_targetEffect stays null.
            if ( targetEfObj != null )
            {
                // The effect is created as a child of the player at the player's core position, so
                // it follows the player.
                GameObject obj = player.InstantiateChild2D( targetEfObj, player.GetCorePosition() );
                m_targetEffect = (UnitEffect)obj.GetComponent<UnitEffect>();
            }

            m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_WaitGameStart, null );
            // The float is boxed into tParam here, and Task_Wait unboxes it.
            m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Wait, m_drawTime );
            m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Finish, null );

            // さぁ始めるぞ！準備はいいか！
            InitializeFinished();

            return( true );
        }

         /// <summary>
        /// ゲームスタートを待つタスク.
        /// </summary>
        private bool Task_WaitGameStart( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            CommonWork cWork = BomGameEngine.GetCommonWork();
            if( cWork != null )
            {
                // Without CommonWork the task counts as done without waiting for the game start.
                if( ! cWork.PlayData.isGameStart ){ return ( false ); }
            }

            return ( true );
        }

         /// <summary>
        /// 指定時間が経過するの待つ.
        /// </summary>
        private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // With no parameter there is nothing to wait for.
            if( tParam == null ){ return ( true ); }

            float waitSec = (float)tParam;
            // Task_Wait compares fExecSec with waitSec. For example, with waitSec 3, it returns
            // false while fExecSec is 2.5 and true once fExecSec reaches 3.
            if( fExecSec < waitSec )
            {
                return ( false );
            }

            return ( true );
        }

        /// <summary>
        /// 自身を破棄する.
        /// </summary>
        private bool Task_Finish( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // When no effect was created, the task ends here without calling either
            // DestroyUnitGameObject.
            if( m_targetEffect == null ){ return( true ); }
            m_targetEffect.DestroyUnitGameObject();
            DestroyUnitGameObject();
            return( true );
        }

		#endregion
    }
}
