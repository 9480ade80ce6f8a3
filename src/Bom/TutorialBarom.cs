/*
 * Drives a tutorial enemy that either stands still or shuttles back and forth along one axis of
 * the map, one cell at a time, through a category-based task manager. Update runs the
 * initialization category on its own until it is empty, then runs the input, high-speed and AI
 * categories in that order on each unpaused frame. The AI category holds one state at a time: the
 * main state plans a two-cell path, the move state walks it and hands control back, and the death
 * state plays out the kill. The death callback only raises a kill control; ExecuteEvent, called
 * from the running state, sees that control and replaces every task with the death state.
 * Per-level settings come from an inspector array indexed by the enemy level.
 */
using UnityEngine;

namespace Bom
{ // begin namespace Bom

    /**
     * @class   チュートリアル用バロム
     * @brief   動きパターンは横移動と縦移動、停止の３パターン。リスポーン地点に戻る移動は行わない
     *
     * executeEvent()内で下記はチェックしているので、これらをステート追加する場合は
     * executeEvent()内に新たに条件を追加のこと
     * ・キル
     */
    public class TutorialBarom : Enemy
    {// クラスの始まり

        // チュートリアル用バロムのステータス
        [System.Serializable]
        protected class TutorialBaromStatus
        {
            public MOVE_DIR moveDir;            //! 移動方向
            /// <summary>
            /// Used as a divisor in the move task, so one cell takes speed / m_speedRatio seconds:
            /// 1.0 crosses a cell in one second and 2.0 takes two, so larger values are slower.
            /// </summary>
            public float speed = 1.0f;          //! スピード
            /// <summary>
            /// Copied into m_speedRatio while the high-speed task runs; with speed 1.0 a value of
            /// 2.0 makes a cell take half a second.
            /// </summary>
            public float highSpeedRatio = 2.0f; //! 高速移動する時の倍率
        }

        #region ■ 定義

        /// 移動方向
        protected enum MOVE_DIR
        {
            /// <summary>
            /// A fresh status, which GetStatus returns when the level array is empty, leaves
            /// moveDir at this first value; CreateNextMovePath then returns null, so the unit never
            /// moves.
            /// </summary>
            NON,            //! 動かない
            VERTICAL,       //! 縦移動
            HORIZONTAL,     //! 横移動
        };

        /// <summary>
        /// Task manager categories whose numbers also set execution order: Update runs INITIALIZE
        /// on its own, then every value from INPUT up to but excluding MAX_NUM.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,         //! 初期化
            INPUT,                  //! 入力
            HI_SPEED_MODE,          //! 高速化モード

            AI,                     //! 思考

            /// <summary>
            /// Serves only as the loop bound in Update, so any category declared above it is run
            /// every frame.
            /// </summary>
            MAX_NUM                 // 最大数
        }
        #endregion // ■ 定義

        #region ■ 変数

        // Animation
        private EnemyAnimationController m_animCtrl;

        // インスペクターから設定
        [SerializeField]
        private TutorialBaromStatus[] m_levelStatusList = new TutorialBaromStatus[1];

        // AI用タスク
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

        /// <summary>
        /// Multiplies the movement step, with 1.0 as normal pace; Task_HighSpeedMode and
        /// ResetGameUnit both set it back to 1.0.
        /// </summary>
        private float m_speedRatio = 1.0f;

        #endregion // ■ 変数

        #region ■ 関数

        /// 起動
        protected override void Awake()
        {
            // 基本処理
            base.Awake();
        }

        /// 開始
        protected override void Start()
        {
            base.Start();
        }

        /// 毎フレーム更新
        protected override void Update()
        {
            // The task callbacks lock the same instance again, which does not block because C#
            // monitors are re-entrant. The lock keeps CallbackCharacterDead and ResetAI on another
            // thread from changing the task lists mid-frame.
            lock ( this )
            {
                // 基本処理
                base.Update();
                // 初期化は最初に実行
                if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
                {
                    // While the initialization category still holds a task, returning here skips
                    // the pause check and every other category, so the AI never runs on an unready
                    // unit.
                    m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                    return;
                }

                // ポーズ更新
                if ( IsPause() ) { return; }

                // Runs INPUT, HI_SPEED_MODE and then AI (1, 2, 3), so a speed change made this
                // frame already affects the AI move step.
                for ( int i = (int)TASK_TYPE.INPUT, i_max = (int)TASK_TYPE.MAX_NUM; i < i_max; ++i )
                {
                    m_taskManager.Execute( i );
                }
            }
        }

        /// 当たった瞬間
        public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
        {
            base.OnUnitCollisionEnter2D( colData );
        }

        /// 削除前処理
        public override void DestroyUnitGameObject()
        {
            // プーリング
            PrefabPool.DestroyReuse( gameObject );
        }

        /// 初期化
        public override void InitGameUnit()
        {
            // Only queues Task_Initialize; the actual setup waits until the map, base parameters
            // and spawn are ready.
            base.InitGameUnit();

            // インスタンスが変わらない処理
            m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task( Task_Initialize ) );
        }

        /// リセット
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();

            // Clears every category, including any pending move or death task, and drops a
            // leftover high-speed multiplier.
            m_taskManager.RemoveAll();
            m_speedRatio = 1.0f;
        }

        /// ★ 入力一時停止
        public override void SetPause( bool enable )
        {
            base.SetPause( enable );

            // Pauses the tasks themselves, on top of the IsPause early return in Update.
            m_taskManager.PauseAll( enable );
        }

        /// <summary>
        /// Updates the animation direction only when the base class reports a change, but sets the
        /// walk flag and refreshes the animation on every call once the controller exists. Passing
        /// move as false shows the idle pose facing dir.
        /// </summary>
        protected override bool ChangeCharacterDir(Vector3 dir, bool move = true)
        {
            bool change = base.ChangeCharacterDir(dir, move);
            if (change && (m_animCtrl != null))
            {
                m_animCtrl.SetStateDir(dir);
            }
            
            if (m_animCtrl != null)
            {
                m_animCtrl.SetStateWalk(move);
                m_animCtrl.ChangeAnimation();
            }

            return change;
        }

        public override void CallbackCharacterDead( GameUnit killerUnit )
        {
            // A death task already in the AI category means the death is under way, so the check
            // returns before a second base callback or a second kill control can happen.
            lock ( this )
            {
                // 二重起動を防ぐ
                if ( m_taskManager.IsTaskType( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateDead ) ) ) { return; }

                // The KILL control is not handled here; ExecuteEvent, called by the next AI or
                // wait task that runs, picks it up and switches to the death state.
                base.CallbackCharacterDead( killerUnit );

                // 死亡info
                Control( (int)CONTROL_TYPE.KILL, null );
            }
        }

        /// <summary>
        /// Rejecting zero and negative values keeps the move step's divisor positive; the value is
        /// written into the status entry for the current level.
        /// </summary>
        public override void SetSpeed( float speed )
        {
            // 0以下にならないように
            if ( speed <= 0.0f ) { return; }

            GetStatus().speed = speed;
        }
        public override float GetSpeed()
        {
            return GetStatus().speed;
        }

        /// AIのリセット
        public override void ResetAI()
        {
            lock ( this )
            {
                base.ResetAI();

                // Drops whatever AI state is queued, including a move in progress, so the unit
                // restarts from planning at its current position.
                m_taskManager.RemoveCategory( (int)TASK_TYPE.AI );
                m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
            }
        }

        /**
         * ステータス取得
         */
        protected TutorialBaromStatus GetStatus()
        {
            // An empty list gives a new default status on each call: speed 1.0, ratio 2.0 and no
            // movement.
            if ( m_levelStatusList.Length == 0 ) { return new TutorialBaromStatus(); }

            // Clamps out-of-range levels: with three entries, level -1 uses index 0 and level 5
            // uses index 2.
            int level = m_enemyBaseParam.enemyLevel;
            if ( level < 0 ) {
                level = 0;
            } else if ( m_levelStatusList.Length <= level ) {
                level = m_levelStatusList.Length - 1;
            }

            return m_levelStatusList[level];
        }

        /// イベント処理
        protected bool ExecuteEvent()
        {
            // キル！
            if ( 0 != GetNowControl( CONTROL_TYPE.KILL ) )
            {
                // Clearing every category ensures no move or other task survives, leaving the
                // death state as the only AI task; returning true tells the calling task to
                // finish.
                m_taskManager.RemoveAll();
                m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateDead ) );
                return true;
            }

            return false;
        }

        #region ルートパス関連

        /// 次に移動するベースマップルート作成
        protected MapPath CreateNextMovePath()
        {
            if ( GetStatus().moveDir == MOVE_DIR.NON ) { return null; }

            // ゲームエンジンで保持しているマップ取得
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            Map map = commonWork.Map;

            // 現在地
            MapCell.Position nowCellPos = GetCellPosition();
            MapCell nowCell = map.GetCell( nowCellPos );

            // 方向
            Vector3 dirVec = GetCharacterDir();

            // 移動先
            MapCell.Position nextCellPos = nowCellPos + dirVec;
            MapCell nextCell = map.GetCell( nextCellPos );

            // 移動先が移動不可能なマスならキャラクターの方向を反転させる
            if ( nowCell == null || 
                 !nowCell.IsMoveStatus( GetMoveFilter() ) ||
                 nextCell == null || 
                 !nextCell.IsMoveStatus( GetMoveFilter() ) )
            {
                // 反転
                dirVec = -dirVec;
                // If the current cell or the cell ahead blocks movement, the opposite neighbour is
                // tried, so a unit walking into a wall turns around.
                nextCellPos = nowCellPos + dirVec;
                nextCell = map.GetCell( nextCellPos );

                // A reversed cell that holds an Enemy is accepted even if it is not walkable; the
                // move task's first frame checks walkability again and replans.
                if ( nextCell != null && ( nextCell.IsMoveStatus( GetMoveFilter() ) || nextCell.IsUnit<Enemy>() ) )
                {
                    ChangeCharacterDir( dirVec );
                }
                else
                {
                    nextCell = null;
                }
            }

            // 移動可能マスが無い場合は方向だけ反転させて移動しない
            if ( nextCell == null )
            {
                // nextCell can only be null here after the reversal branch has negated dirVec, so
                // -dirVec is the original facing. The unit keeps that facing, with the default
                // move flag, and no path is returned.
                ChangeCharacterDir( -dirVec );
                return null;
            }

            // 残りの移動ルートを作成して変更
            MapPath path = new MapPath( map, 10 );
            path.Add( nowCellPos );
            path.Add( nextCell.GetPosition() );

            return path;
        }
        #endregion 

        #region ▼ タスク

        /// 初期化
        private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            // Returning false retries on the next frame, because Update keeps executing this
            // category. Returning true when already initialized ends the task without queuing a
            // second AI state.
            lock ( this )
            {
                // インスタンスが変わらない処理
                if ( IsInitialized() ) { return true; }

                // ゲームエンジン
                CommonWork commonWork = BomGameEngine.GetCommonWork();
                if ( commonWork == null || commonWork.Map == null ) { return false; }

                // EnemyBaseParamの初期化
                if ( !IsEnemyBaseInitialized() ) { return false; }

                // 準備できてない場合は遅らせる
                // 初期化を遅らせるのは、タスクマネージャーが常に回っているのでそちらに任せます。
                if ( !IsPoped() ) { return false; }

                // オブジェクトのゲッティングと登録
                // オブジェクトが有効になる時に呼ばれるAwakeと連携してレベル毎にオブジェクトを切り替える
                GameObject graphicsObj = GetUnitGraphics2DObject();

                // アニメーションコンポーネント
                if (m_animCtrl == null)
                {
                    // Kept across pool reuse; ClearState below resets its state on every
                    // initialization.
                    m_animCtrl = graphicsObj.GetComponent<EnemyAnimationController>();
                }
                
                // Animation
                m_animCtrl.ClearState();
                // 方向
                switch ( GetStatus().moveDir )
                {
                    // NON and VERTICAL both face down and HORIZONTAL faces left, all with move
                    // false, so the idle pose shows before the first path is planned.
                    case MOVE_DIR.NON:
                        ChangeCharacterDir( Vector3.down, false );
                        break;
                    case MOVE_DIR.VERTICAL:
                        ChangeCharacterDir( Vector3.down, false );
                        break;
                    case MOVE_DIR.HORIZONTAL:
                        ChangeCharacterDir( Vector3.left, false );
                        break;
                    default:
                        ChangeCharacterDir( Vector3.down, false );
                        break;
                }

                // 基本処理
                m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );

                // ★ 初期化は最終に実行
                InitializeFinished();

                return true;
            }
        }

        /// 待機
        private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            // tParam is a wait in seconds. Without one the wait is zero and the task finishes on
            // its first run, after the kill check.
            float waitSec = 0.0f;
            if ( tParam != null ) { waitSec = (float)tParam; }

            // イベント処理
            bool isDest = ExecuteEvent();
            // イベントにより処理が終了した
            if ( isDest ) { return true; }

            // 待機
            if ( fExecSec < waitSec ) { return false; }

            return true;
        }

        /// AI
        private bool Task_AiStateMain( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            // Returns false while no path exists, so a standing unit, or one blocked on both
            // sides, re-runs this state every frame and still notices a kill.
            lock ( this )
            {
                // イベント処理
                bool isDest = ExecuteEvent();
                // イベントにより処理が終了した
                if ( isDest ) { return true; }

                // マップの移動ルートを作成
                MapPath nextMove = CreateNextMovePath();
                if ( nextMove != null )
                {
                    // 移動Stateへ
                    m_taskManager.Add( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), nextMove );

                    // Finishing this state leaves the move task, carrying the path as tParam, as
                    // the next task in the AI category.
                    return true;
                }

                return false;
            }
        }

        /// AI 移動
        private bool Task_AiStateMove( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            lock ( this )
            {
                // 例外処理
                CommonWork commonWork = BomGameEngine.GetCommonWork();
                // With no player the task returns false without moving or checking events, and
                // resumes once a player exists.
                if ( commonWork.Player == null ) { return false; }

                // イベント処理
                bool isDest = ExecuteEvent();
                // イベントにより処理が終了した
                if ( isDest ) { return true; }

                // ===============================

                if ( tParam == null )
                {
                    // イレギュラー処理
                    m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );

                    // A null path, for example from a first-frame replan that found no step, hands
                    // control back to the main state.
                    return true;
                }

                MapPath movePath = (MapPath)tParam;

                // 現在の座標点を取得
                MapPath.Info nowPathInfo = movePath.GetNowInfo();
                if ( nowPathInfo == null )
                {
                    // イレギュラー処理
                    m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
                    return true;
                }

                // 一つ先のマス
                MapPath.Info nextPathInfo = movePath.GetNextInfo();
                if ( nextPathInfo != null )
                {
                    // On the first frame the unit is still on its start cell, so a blocked target
                    // only triggers a new plan. The new path, which may be null, is queued as a
                    // fresh move task.
                    if ( nExecNum <= 1 )
                    {
                        // 移動不可能なら再探索
                        if ( !nextPathInfo.cell.IsMoveStatus( GetMoveFilter() ) )
                        {
                            MapPath nextMove = CreateNextMovePath();
                            m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), nextMove );
                            return true;
                        }
                    }
                    else
                    {
                        // 移動不可能 または 敵ユニット同士が重なっていたら移動方向と逆のルートを取る
                        if ( !nextPathInfo.cell.IsMoveStatus( GetMoveFilter() ) || 1 < nextPathInfo.cell.GetUnitNum<Enemy>() )
                        {
                            // Once the unit is under way, a blocked target or more than one Enemy
                            // on it reverses and resets the path, and a new move task walks it
                            // back toward the cell the unit left.
                            movePath.Reverse();
                            movePath.Reset();

                            MapPath nextMove = movePath;
                            m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), nextMove );
                            return true;
                        }
                    }
                }

                // ===============================

                // 移動処理
                if ( GetStatus().speed <= 0 ) { return false; }

                // ゲームタイマー取得
                float deltaTime = commonWork.GameTimer.GetDeltaTime();		// フレーム時間
                // 次のマスに行った時にオーバーシュートするのを防ぐ。
                // ポーズの解除が遅い時も強く効いてくる
                if ( 0.5f <= deltaTime ) { return false; }

                // 移動
                Vector3 addCorePos = nowPathInfo.nextWorldVec * ( deltaTime * m_speedRatio / GetStatus().speed );
                // The step is a fraction of the cell vector. With speed 1.0, ratio 1.0 and a 0.02
                // s frame, the unit covers 2% of the cell; nextPos is the target cell's core
                // position.
                Vector3 nextPos = nowPathInfo.coreWorldPos + nowPathInfo.nextWorldVec;
                SetCorePosition( GetCorePosition() + addCorePos );

                // 通り越した場合は補正を行います
                Vector3 nowVec = nextPos - GetCorePosition();
                // If the remaining vector no longer points the same way as the step, the unit has
                // reached or passed the target, so it is snapped onto it.
                if ( GetUtility.GetDirType( nowPathInfo.nextWorldVec ) != GetUtility.GetDirType( nowVec ) )
                {
                    SetCorePosition( nextPos );

                    // 次のマス目へ移動
                    bool moveFinish = movePath.Next();
                    // A true result keeps walking the same path in a new move task; false returns
                    // to the main state to plan the next cell.
                    if ( moveFinish )
                    {
                        // 引き続き移動
                        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMove ), movePath );
                    }
                    else
                    {
                        // 移動完了
                        m_taskManager.AddNext( (int)TASK_TYPE.AI, new LORBERIA.TaskManager.Task( Task_AiStateMain ) );
                    }

                    return true;
                }

                // Returning false keeps this move task running on the next frame.
                return false;
            }
        }

        /// 死亡
        private bool Task_AiStateDead( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            lock ( this )
            {
                // The first run starts the death animation, locks it and disables collisions.
                // Later runs wait for the animation to finish, then return the object to the pool
                // through DestroyUnitGameObject.
                if ( nExecNum == 1 )
                {
                    m_animCtrl.PlayDead();
                    m_animCtrl.SetLock(true);

                    // 当たり判定も除去
                    SetCollisionEnableAll( false );

                    return false;
                }
                else
                {
                    if ( !m_animCtrl.IsAnimationFinished())
                    {
                        return false;
                    }
                }

                // 削除
                DestroyUnitGameObject();

                return true;
            }
        }

        /// 高速モード
        private bool Task_HighSpeedMode( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
        {
            // tParam is a duration in seconds. The ratio is raised on the first run and restored
            // once that time has passed, so 3.0 doubles the pace for three seconds at the default
            // ratio.
            if ( tParam == null ) { return true; }

            if ( nExecNum == 1 )
            {
                // 高速化
                m_speedRatio = GetStatus().highSpeedRatio;
            }

            // 指定秒数まで待つ
            float waitSec = (float)tParam;
            if ( fExecSec < waitSec ) { return false; }

            // 普通に戻す
            m_speedRatio = 1.0f;

            return true;
        }
        #endregion // ▲ タスク

        #endregion // ■ 関数

    }

} // namespace Bom
