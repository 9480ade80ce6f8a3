/*
 * Imitates network delivery of move and bomb-placement commands for debugging. Instead of sending,
 * SendMove and SendBomb build the command and queue a random wait of 0.05 to 0.2 seconds on task
 * ID 0. They then queue a task that hands the command to the matching receive delegate given at
 * construction. Moves are computed on a half-transparent ghost copy of the sender, created once
 * per sender and reused, and the ghost's position, cell and facing go into the command.
 * UpdateSystem must be called every frame for the waits to elapse and the commands to arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;
using Garvetra.Absoc;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Battle.Commands;

namespace Bom
{
    /// <summary>
    /// 通信デバック用、受け取りメソッドを等価する
    /// </summary>
    public class NetBattleSendEmulator : SystemBase
    {
        #region define
        /// <summary>
        /// タスクID
        /// </summary>
        private enum TASK_TYPE
        {
            SYSTEM,		            //! システム

            MAX_NUM,
        }

        /// <summary>
        /// MOVEキー通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void OnReceiveMoveKeyChangeDelegate( object sender, SocketReceiveEventArgs<MoveKeyChangeCommand> e );
        /// <summary>
        /// 設置爆弾通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void OnReceiveBombSetDelegate( object sender, SocketReceiveEventArgs<BombSetCommand> e );

        /// <summary>
        /// 通信用デリゲート
        /// </summary>
        public struct SendDelegate
        {
            /// <summary>
            /// Either delegate may be left null; the matching send task then drops its command.
            /// </summary>
            public OnReceiveMoveKeyChangeDelegate onReceiveMoveKeyChange;
            public OnReceiveBombSetDelegate onReceiveBombSet;
        }

        /// <summary>
        /// ゴーストプレイヤー情報
        /// </summary>
        private class GostInfo
        {
            /// <summary>
            /// Keyed by the sender's GetHashCode, holding one ghost per sending player.
            /// </summary>
            public Dictionary<int,Player> playerList = new Dictionary<int, Player>();
        }
        #endregion //! define


        #region field
        /// <summary>
        /// ブロードキャスト送信用デリゲート
        /// </summary>
        private SendDelegate m_sendDelegate = new SendDelegate();
        //! ゴーストプレイヤー情報
        private GostInfo m_gostInfo = new GostInfo();

        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);


        /// <summary>
        /// ディレイ - 最小時間(sec)
        /// </summary>
        private float m_delayMin = 0.05f;
        /// <summary>
        /// ディレイ - 最大時間(sec)
        /// </summary>
        private float m_delayMax = 0.2f;

        #endregion //! field


        #region constructor/destructor
        /// <summary>
        /// SendDelegate is a struct and is copied here, so later changes to the caller's copy of
        /// its fields do not reach this instance.
        /// </summary>
        public NetBattleSendEmulator( SendDelegate del )
        {
            m_sendDelegate = del;
        }
        #endregion //! constructor/destructor


        #region method
        /// <summary>
        /// 更新
        /// </summary>
        public void UpdateSystem()
        {
            // TASK_TYPE has only SYSTEM, so this executes task ID 0, which holds every queued wait
            // and send.
            for ( int i = 0, num = (int)TASK_TYPE.MAX_NUM; i < num; i++ )
            {
                m_taskManager.Execute( i, true );
            }
        }

        /// <summary>
        /// 移動
        /// </summary>
        /// <param name="sendPlayer">送信者プレイヤー</param>
        /// <param name="key">キー</param>
        public void SendMove( Player sendPlayer, BomType.DIR_TYPE key )
        {
            lock( this )
            {
                // 遅延時間取得
                float delay = UnityEngine.Random.Range( m_delayMin, m_delayMax );

                // MOVEコマンド作成
                MoveKeys tMoveKey = MoveKeys.EMPTY;
                // NON maps to MoveKeys.EMPTY, and so does any direction not listed below.
                switch( key )
                {
                    case BomType.DIR_TYPE.NON:                                  break;
                    case BomType.DIR_TYPE.LEFT:     tMoveKey = MoveKeys.LEFT;   break;
                    case BomType.DIR_TYPE.RIGHT:    tMoveKey = MoveKeys.RIGHT;  break;
                    case BomType.DIR_TYPE.UP:       tMoveKey = MoveKeys.UP;     break;
                    case BomType.DIR_TYPE.DOWN:     tMoveKey = MoveKeys.DOWN;   break;
                }

                Player tGostPlayer = null;
                int tHashCode = sendPlayer.GetHashCode();
                m_gostInfo.playerList.TryGetValue( tHashCode, out tGostPlayer );
                if ( tGostPlayer == null )
                {
                    tGostPlayer = CreateGostPlayer( sendPlayer );
                    m_gostInfo.playerList.Add( tHashCode, tGostPlayer );
                }
                // A NON key turns the ghost's DRIVING control off; any other key turns it on with
                // that direction.
                bool bEnable = ( key == BomType.DIR_TYPE.NON ) ? false : true;
                tGostPlayer.ControlSwitch( (int)Player.CLIP_STATE.DRIVING, bEnable, key );
                // The state is read after ControlSwitch, so the command carries the ghost's state
                // right after the key change.
                Vector2 tPosition = tGostPlayer.GetCorePosition();
                Vector2 tCharaDir = tGostPlayer.GetCharacterDir();
                MapCell.Position tCellPosition = tGostPlayer.GetCellPosition();

                // The player number and cell coordinates are cast to sbyte, so they must lie
                // within -128 to 127.
                MoveKeyChangeCommand command = new MoveKeyChangeCommand( (sbyte)sendPlayer.GetPlayerNo() );
                // Position and facing come from the ghost, not from the sender, so receivers see
                // the emulated movement.
                command.SetPublishValues( tMoveKey, tPosition.x, tPosition.y, (sbyte)tCellPosition.x, (sbyte)tCellPosition.y, tCharaDir.x, tCharaDir.y );

                SocketReceiveEventArgs<MoveKeyChangeCommand> eventArgs = new SocketReceiveEventArgs<MoveKeyChangeCommand>( command, (int)command.Size );
                // The wait carries the random delay as its parameter, and the send task is queued
                // behind it on the same ID 0. UnityEngine.Random.Range with floats can return
                // either end of the 0.05 to 0.2 range.
                m_taskManager.Add( 0, Task_Wait, delay, true );
                m_taskManager.Add( 0, Task_SendMove, eventArgs, false );
            }
        }

        /// <summary>
        /// 爆弾
        /// </summary>
        /// <param name="sendPlayer">送信者プレイヤー</param>
        /// <param name="pos">設置位置</param>
        /// <param name="type">爆弾タイプ</param>
        public void SendBomb( Player sendPlayer, MapCell.Position pos, BomType.BOMB_TYPE type )
        {
            lock( this )
            {
                // 遅延時間取得
                float delay = UnityEngine.Random.Range( m_delayMin, m_delayMax );

                BombSetCommand command = new BombSetCommand( (sbyte)sendPlayer.GetPlayerNo() );
                command.SetRequestValues( new CellPosition( (sbyte)pos.x, (sbyte)pos.y ) );
                // SetTime is in milliseconds and is stamped half the delay ahead. With the clock
                // at 12.3 s and a delay of 0.1 s, it is (12.3 + 0.05) * 1000, about 12350.
                command.Bomb.SetTime = (int)( ( BomGameEngine.GetCommonWork().GameTimer.GetNowTime() + delay * 0.5f ) * 1000 );

                SocketReceiveEventArgs<BombSetCommand> eventArgs = new SocketReceiveEventArgs<BombSetCommand>( command, (int)command.Size );
                // This is the same wait-then-send pair as in SendMove, but bomb commands use no
                // ghost player.
                m_taskManager.Add( 0, Task_Wait, delay, true );
                m_taskManager.Add( 0, Task_SendBomb, eventArgs, false );
            }
        }

        /// <summary>
        /// ゴーストプレイヤー取得（無ければ作る）
        /// </summary>
        /// <param name="sendPlayer">送信者プレイヤー</param>
        public Player GetGostPlayer( Player sendPlayer )
        {
            // Uses the same lookup-or-create as SendMove under the same lock, so a ghost created
            // here is reused by later moves.
            lock ( this )
            {
                Player tGostPlayer = null;
                int tHashCode = sendPlayer.GetHashCode();
                m_gostInfo.playerList.TryGetValue( tHashCode, out tGostPlayer );
                if ( tGostPlayer == null )
                {
                    tGostPlayer = CreateGostPlayer( sendPlayer );
                    m_gostInfo.playerList.Add( tHashCode, tGostPlayer );
                }
                return tGostPlayer;
            }
        }

        #region private
        /// <summary>
        /// ゴーストプレイヤー作成
        /// </summary>
        /// <param name="sendPlayer">送信者プレイヤー</param>
        protected Player CreateGostPlayer( Player sendPlayer )
        {
            ResourceManager rm = BomGameEngine.GetInstance().GetResourceManager();
            UnityEngine.GameObject pPlayerPrefab = (UnityEngine.GameObject)rm.LoadAsset(
                BomType.ASSET_BUNDLES.CHARACTER.GetPrefabPath("Player"));

            // 実体化処理
            UnityEngine.GameObject tPlayerObj = BomGameEngine.GetCommonWork().MainBackGround.Instantiate2D( pPlayerPrefab, sendPlayer.transform.position );
            Player pPlayer = tPlayerObj.GetComponent<Player>();
            // A prefab without a Player component yields no ghost; the stray instance is destroyed
            // before null is returned.
            if ( pPlayer == null )
            {
                UnityEngine.Object.DestroyObject( tPlayerObj );
                return null;
            }

            // アルファ値を下げる
            pPlayer.SetGraphicsColor( new UnityEngine.Color( 1.0f, 1.0f, 1.0f, 0.5f ) );

            // 名称を設定
            pPlayer.name = "GostPlayer_" + sendPlayer.GetPlayerNo();

            return pPlayer;
        }
        #endregion //! private

        #endregion //! method


        #region task
        /// <summary>
        /// 待ち
        /// </summary>
        private bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            float waitTime = 0.0f;
            // The parameter is the boxed float delay; a null parameter means no wait.
            if ( tParam != null )
            {
                waitTime = (float)tParam;
            }
            // 待ち時間が経過したか
            if ( fExecSec < waitTime )
            {
                // Returning false keeps this wait running; once fExecSec reaches the delay it
                // returns true.
                return false;
            }

            return true;
        }

        /// <summary>
        /// ブロードキャスト送信タスク
        /// </summary>
        private bool Task_SendMove( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // With no delegate the task still returns true, so the command is dropped rather than
            // retried.
            if ( m_sendDelegate.onReceiveMoveKeyChange == null )
            {
                return true;
            }
            SocketReceiveEventArgs<MoveKeyChangeCommand> pMoveKeyChangeCommand = (SocketReceiveEventArgs<MoveKeyChangeCommand>)tParam;
            // The sender argument passed to the receiver is null.
            m_sendDelegate.onReceiveMoveKeyChange( null, pMoveKeyChangeCommand );

            return true;
        }
        /// <summary>
        /// Mirrors Task_SendMove for bomb-placement commands.
        /// </summary>
        private bool Task_SendBomb( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            if ( m_sendDelegate.onReceiveBombSet == null )
            {
                return true;
            }
            SocketReceiveEventArgs<BombSetCommand> pBombSetCommand = (SocketReceiveEventArgs<BombSetCommand>)tParam;
            m_sendDelegate.onReceiveBombSet( null, pBombSetCommand );

            return true;
        }
        #endregion //! task
    }
}
