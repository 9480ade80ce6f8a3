/*
 * Runs the client side of a networked battle. It opens the socket connection and retries it, turns
 * local actions into messages for the battle server, and applies server messages back to the
 * players, bombs, blocks and items on the map. Most socket event handlers do no game work
 * themselves: under lock(this) they queue a task that carries the event arguments into the SYSTEM
 * category of m_taskManager. UpdateSystem, called once per frame, then runs the task categories in
 * numeric order; a task that returns false stays queued and is tried again on a later pass.
 * m_connectInfo.connectState follows the server's BattleSequence and drops to ERROR on failures,
 * and many senders and tasks check it before they act.
 */
using Jp.Garvetra.Unity;
using Garvetra.Absoc;
using Garvetra.Absoc.Commands;
using Garvetra.Bom;
using Garvetra.Bom.Net;
using Garvetra.Bom.Net.Battle;
using Garvetra.Bom.Net.Battle.Commands;
using Garvetra.Wt;
using System;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// 対戦用通信管理クラス
    /// </summary>
    public class NetBattleManager : SystemBase
    {
        /// <summary>
        /// コネクト状態
        /// </summary>
        public enum CONNECT_STATE
        {
            /// <summary>
            /// States are declared in the order a battle moves through them. Task_OnStateChanged
            /// compares them as bytes (READY_WAIT or later), and Task_GameStartWait compares them
            /// with &lt; and &gt;, so inserting a new member shifts those ranges. NO_CONNECT is the
            /// value ConnectInfo.Reset returns to. GAME_READY is only a second name for
            /// START_WAIT's value, not a separate state.
            /// </summary>
            NO_CONNECT,
            /// <summary>読み込み完了待ち</summary>
            CONNECT_READY,
            /// <summary>通信確立・参戦中</summary>
            CONNECTING,
            /// <summary>ステージ読み込み～タイマー開始直前</summary>
            READY_WAIT,
            /// <summary>タイマー開始～ゲーム開始直前(タイマヨンデルカウント中)</summary>
            START_WAIT,
            /// <summary>ゲーム開始</summary>
            GAME,
            /// <summary>ゲーム終了</summary>
            GAME_END,
            /// <summary>結果取得まで完了</summary>
            FINISH,
            /// <summary>通信エラー状態</summary>
            ERROR,
            /// <summary>ゲーム開始準備完了（タイマー開始後）</summary>
            GAME_READY = START_WAIT,
        }

        /// <summary>
        /// 通信状態
        /// </summary>
        public enum LATENCY_STATE
        {
            /// <summary>
            /// GetLatencyState maps the socket client's Latency onto these two values with a single
            /// threshold of 50.
            /// </summary>
            NORMAL,
            WARNING,
        }


        /// <summary>
        /// コネクト情報
        /// </summary>
        public struct ConnectInfo
        {
            /// <summary>コネクト状態</summary>
            public CONNECT_STATE connectState;
            /// <summary>エラーメッセージ</summary>
            public string errorMessage;
            /// <summary>再接続回数（初回接続時の数）</summary>
            public int retryConnectCount;
            /// <summary>サーバタイム</summary>
            public float serverTime;
            /// <summary>ステージ同期したか</summary>
            public bool syncStage;
            /// <summary>ルーム入室したか</summary>
            public bool roomJoin;

            /// <summary>情報リセット</summary>
            /// <param name="resetRetryCount"></param>
            public void Reset(bool resetRetryCount = true)
            {
                // DisConnect calls this, so every disconnect and every new Connect starts again
                // from NO_CONNECT, with no error text, zero server time and both progress flags
                // cleared.
                connectState = CONNECT_STATE.NO_CONNECT;
                errorMessage = string.Empty;
                // The retry budget is refilled to 3 only on request. Connect passes !isRetry
                // through DisConnect, so a first Connect(false) starts at 3 and each later
                // Connect(true) lowers it by one (3, 2, 1, ...) without refilling it here.
                if (resetRetryCount) retryConnectCount = 3;
                serverTime = 0.0f;
                syncStage = false;
                roomJoin = false;
            }
        }



        /// <summary>
        /// タスクのカテゴリ
        /// </summary>
        enum TASK_TYPE
        {
            /// <summary>システムタスク(消さない)</summary>
            SYSTEM = 0,
            /// <summary>開始定時合わせ待ち</summary>
            GAME_START_WAIT = 1,
            /// <summary>プレイヤー更新更新</summary>
            UPDATE_PLAYER_STATUS = 2,
            ///<summary>アイテム送信（投げ）</summary>
            SEND_ITEM_THROW = 3,
            ///<summary>アイテム送信（跳ね）</summary>
            SEND_ITEM_BOUND = 4,
            ///<summary>ネットワークチェック</summary>
            CHECK_DISCONNECT = 5,
            ///<summary>ステージ再同期</summary>
            ALL_SYNC = 6,
            /// <summary>最大数</summary>
            MAX_NUM,
        };


        /// <summary>通信クライアント</summary>
        private BattleSocketClient m_socketClient = new BattleSocketClient();
        /// <summary>タスク管理</summary>
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
        /// <summary>コネクト情報（リトライ時は外部での格納は無効になるので、必ずgetterを経由すること）</summary>
        private ConnectInfo m_connectInfo = new ConnectInfo();

        /// <summary>
        /// Index of the local player in BattleInfo.Players, written by
        /// SocketClient_OnReceiveJoinResponse on a JOIN or RECOVER result. It stays -1 until then,
        /// and Task_CreateStage applies the own-player barrier only when it is 0 or greater.
        /// DisConnect does not reset it.
        /// </summary>
        private int m_myPlayerIndex = -1;

        /// <summary>
        /// Collects item moves so that several throws or bounces recorded before the flush task
        /// runs go out in one message. The three lists are parallel: index i of each list describes
        /// the same item, so entries are added only through Add and removed only through Clear,
        /// which keeps their lengths equal.
        /// </summary>
        public class ItemSendInfo
        {
            public List<BattleItem> battleItemList = new List<BattleItem>();
            public List<CellPosition> throwPositionList = new List<CellPosition>();
            public List<CellPosition> targetPositionList = new List<CellPosition>();

            /// <summary>
            /// Stores the item's network record and narrows both cells to sbyte, the width the
            /// CellPosition messages carry. A coordinate outside -128..127 would wrap in C#'s
            /// default unchecked cast.
            /// </summary>
            public void Add(Item.NetInfo item, MapCell.Position throwPos, MapCell.Position targetPos)
            {
                battleItemList.Add(item.itemInfo);
                throwPositionList.Add(new CellPosition((sbyte)throwPos.x, (sbyte)throwPos.y));
                targetPositionList.Add(new CellPosition((sbyte)targetPos.x, (sbyte)targetPos.y));
            }
            /// <summary>
            /// Runs after Task_SendItemThrow or Task_SendItemBound has sent the batch. The
            /// ItemSendInfo object stays in its dictionary and is reused for the same key.
            /// </summary>
            public void Clear()
            {
                battleItemList.Clear();
                throwPositionList.Clear();
                targetPositionList.Clear();
            }
        }

        /// <summary>
        /// Pending thrown items keyed by the thrower's player number, or by -1 when SendItemThrow
        /// got no player. Each key gets its own ThrowItem message when Task_SendItemThrow flushes.
        /// </summary>
        private Dictionary<int, ItemSendInfo> m_itemSendThrowInfoContainer = new Dictionary<int, ItemSendInfo>(5);
        /// <summary>
        /// Pending bounced items. SendItemBound always files them under key 0, so all bounces share
        /// one batch and produce one BoundItem message per flush.
        /// </summary>
        private Dictionary<int, ItemSendInfo> m_itemSendBoundInfoContainer = new Dictionary<int, ItemSendInfo>(5);


        /// <summary>コンストラクタ</summary>
        public NetBattleManager()
        {
            // The handlers wired here take lock(this) and mostly just queue a task that carries
            // the event arguments. The game objects therefore change later inside UpdateSystem,
            // not at the moment a message arrives.
            m_socketClient.OnStateChanged += SocketClient_OnStateChanged;
            m_socketClient.OnReceiveSequenceUpdate += SocketClient_OnReceiveSequenceUpdate;
            m_socketClient.OnReceiveJoinResponse += SocketClient_OnReceiveJoinResponse;
            m_socketClient.OnReceiveJoin += SocketClient_OnReceiveJoin;
            m_socketClient.OnReceiveLeave += SocketClient_OnReceiveLeave;
            m_socketClient.OnReceiveInitRequest += SocketClient_OnReceiveInitRequest;
            m_socketClient.OnReceiveMoveKeyChange += SocketClient_OnReceiveMoveKeyChange;
            m_socketClient.OnReceiveDeath += SocketClient_OnReceiveDeath;
            m_socketClient.OnReceiveItemGet += SocketClient_OnReceiveItemGet;
            m_socketClient.OnReceiveItemGetResponse += SocketClient_OnReceiveItemGetResponse;
            m_socketClient.OnReceiveItemBound += SocketClient_OnReceiveItemBound;
            m_socketClient.OnReceiveItemThrow += SocketClient_OnReceiveItemThrow;
            m_socketClient.OnReceiveBombBlast += SocketClient_OnReceiveBombBlast;
            m_socketClient.OnReceiveBombBlastResponse += SocketClient_OnReceiveBombBlastResponse;
            m_socketClient.OnReceiveBombCatch += SocketClient_OnReceiveBombCatch;
            m_socketClient.OnReceiveBombCatchResponse += SocketClient_OnReceiveBombCatchResponse;
            m_socketClient.OnReceiveBombBound += SocketClient_OnReceiveBombBound;
            m_socketClient.OnReceiveBombBoundResponse += SocketClient_OnReceiveBombBoundResponse;
            m_socketClient.OnReceiveBombThrow += SocketClient_OnReceiveBombThrow;
            m_socketClient.OnReceiveBombKick += SocketClient_OnReceiveBombKick;
            m_socketClient.OnReceiveBombKickResponse += SocketClient_OnReceiveBombKickResponse;
            m_socketClient.OnReceiveBombStop += SocketClient_OnReceiveBombStop;
            m_socketClient.OnReceiveBombSet += SocketClient_OnReceiveBombSet;
            m_socketClient.OnReceiveBombSetResponse += SocketClient_OnReceiveBombSetResponse;
            m_socketClient.OnReceiveChangeMapItem += SocketClient_OnReceiveChangeMapItem;
            m_socketClient.OnReceiveWarp += SocketClient_OnReceiveWarp;
            m_socketClient.OnReceiveMoveObject += SocketClient_OnReceiveMoveObject;
            m_socketClient.OnReceiveObjectRemove += SocketClient_OnReceiveObjectRemove;
            m_socketClient.OnReceiveRecover += SocketClient_OnReceiveRecover;
            m_socketClient.OnReceiveStun += SocketClient_OnReceiveStun;
            m_socketClient.OnReceiveSkulTrans += SocketClient_OnReceiveSkulTrans;
            m_socketClient.OnReceiveTakeKey += SocketClient_OnReceiveTakeKey;
            m_socketClient.OnReceiveTakeCrown += SocketClient_OnReceiveTakeCrown;
            // The reply to RequestSync, sent from Task_SendAllSync, arrives through this event.
            // Task_SyncAll then rebuilds the stage from it and lifts the pause that
            // Task_SendAllSync applied.
            m_socketClient.OnReceiveSync += SocketClient_OnReceiveSync;
            m_socketClient.OnChatReceived += SocketClient_OnChatReceived;
            // This is the answer to SendResult. Task_SetResult keeps retrying until the scene's
            // result object exists.
            m_socketClient.OnReceiveResult += SocketClient_OnReceiveResult;
            m_socketClient.OnError += SocketClient_OnError;
        }


        /// <summary>更新処理</summary>
        /// <remarks>一フレーム1回呼び出し</remarks>
        public void UpdateSystem()
        {
            // A handler that calls in while a pass is running waits for this lock until the pass
            // ends. Tasks that add tasks during the pass run on the same thread, and the
            // Monitor-based lock lets them re-enter.
            lock (this)
            {
                // Runs categories 0 through 6 in enum order on each pass. SYSTEM tasks, such as
                // state changes and stage creation, therefore run before the start wait, the
                // status refresh, the batched item sends, the disconnect check and the stage
                // resync in the same frame.
                for (int i = 0, l = (int)TASK_TYPE.MAX_NUM; i < l; i++)
                {
                    m_taskManager.Execute(i, true);
                }
            }
        }

        /// <summary>コネクト準備通知</summary>
        /// <remarks>ロードが完了した後に呼び出すことで通信を開始できる</remarks>
        public void ConnectReady()
        {
            lock (this)
            {
                // Only moves NO_CONNECT forward. In any other state, including ERROR, the call
                // does nothing. Connect itself does not check for CONNECT_READY.
                if (m_connectInfo.connectState == CONNECT_STATE.NO_CONNECT)
                {
                    m_connectInfo.connectState = CONNECT_STATE.CONNECT_READY;
                }
            }
        }


        /// <summary>コネクト開始</summary>
        /// <param name="isRetry">リトライ接続か</param>
        /// <remarks>isRetry=true時、内部でコネクト回数を減算する</remarks>
        public bool Connect(bool isRetry = false)
        {
            lock (this)
            {
                // Each retry spends one from the budget before anything else, even when the
                // reachability check below then fails.
                if (isRetry)
                {
                    m_connectInfo.retryConnectCount--;
                }

                // With no reachability the attempt ends at once as ERROR with the disconnected
                // message. The budget is zeroed, so callers that read retryConnectCount see no
                // retries left.
                if (Jp.Garvetra.Unity.NativeUtils.GetInternetReachability() == NetworkReachability.NotReachable)
                {
                    m_connectInfo.connectState = CONNECT_STATE.ERROR;
                    m_connectInfo.errorMessage = GetErrorMessage(SocketClientState.DISCONNECTED);
                    m_connectInfo.retryConnectCount = 0;
                    return false;
                }

                //既にコネクト中なら一度回線を切る
                DisConnect(!isRetry);

                // DisConnect has already reset the state to NO_CONNECT and removed every task.
                // Returning false from the checks below therefore leaves the manager idle in
                // NO_CONNECT rather than in ERROR.
                var playData = BomGameEngine.GetCommonWork().PlayData;
                if (playData == null || playData.matchingGroup == null || m_socketClient == null || m_socketClient.JoinParams == null)
                {
                    //必要情報がとれない場所定の場所にいないため接続できない
                    return false;
                }

                // The address and port come from the matching group and the auth string is the web
                // API session ID. The bet value is written only when bet information exists;
                // otherwise JoinParams keeps whatever BetValue it already holds.
                string addr = playData.matchingGroup.Host;
                ushort port = playData.matchingGroup.Port;
                string auth = WebApiClientConfig.SessionID;
                if (playData.betInfo != null)
                {
                    m_socketClient.JoinParams.BetValue = (byte)playData.betInfo.betId;
                }
                // These three flags copy what PlayData allows. The join response later writes the
                // server's accepted glasses and fire-suit flags back into PlayData.
                m_socketClient.JoinParams.UseFireSuit = playData.canUseInvincible;
                m_socketClient.JoinParams.UseGlasses = playData.canUseGlass;
                m_socketClient.JoinParams.UseSPSlot = playData.canUseSpSlot;

                // The state becomes CONNECTING before the socket connect, so a state change
                // reported for this attempt takes the CONNECTING branch of Task_OnStateChanged.
                m_connectInfo.connectState = CONNECT_STATE.CONNECTING;
                m_socketClient.Connect(addr, port, auth);
                // Clearing again after the socket Connect drops anything queued since DisConnect.
                // Only the two watchers below are then started; all other work is queued later by
                // socket events.
                m_taskManager.RemoveAll();

                // GAME_START_WAIT moves the state to GAME once the server time reaches the battle
                // start. CHECK_DISCONNECT turns a dropped socket into ERROR. Both return false
                // until their condition is met, so they are polled on every pass.
                m_taskManager.Add((int)TASK_TYPE.GAME_START_WAIT, new TaskManager.Task(Task_GameStartWait), null, false);
                m_taskManager.Add((int)TASK_TYPE.CHECK_DISCONNECT, new TaskManager.Task(Task_CheckDisconnect), null, false);

                return true;
            }
        }

        /// <summary>
        /// ネットワーク回線を切る
        /// </summary>
        /// <param name="resetRetryCount">リトライ接続回数を初期化するか</param>
        public void DisConnect(bool resetRetryCount = true)
        {
            lock (this)
            {
                // The socket is closed only when it is still open. The connection info, both item
                // batches and all tasks are reset in every case, so throws or bounces that were
                // not yet flushed are dropped.
                if (m_socketClient == null)
                {
                    return;
                }

                //コネクト中なら通信を閉じる
                if (!m_socketClient.IsDisconnected)
                {
                    m_socketClient.Disconnect();
                }

                // With resetRetryCount false the remaining retry budget survives, which is how
                // Connect(true) counts down across attempts.
                m_connectInfo.Reset(resetRetryCount);
                m_itemSendThrowInfoContainer.Clear();
                m_itemSendBoundInfoContainer.Clear();

                //Taskの内容も切る
                m_taskManager.RemoveAll();
            }
        }

        /// <summary>コネクト情報の取得</summary>
        /// <returns>コネクト情報</returns>
        public ConnectInfo GetConnectInfo()
        {
            // ConnectInfo is a struct, so callers get a copy taken at call time. They must call
            // again to see later changes, and writing to the copy does not change the manager.
            return m_connectInfo;
        }

        /// <summary>バトル情報の取得</summary>
        /// <returns>バトル情報</returns>
        public BattleInfo GetBattleInfo()
        {
            // Returns the socket client's BattleInfo, the same object the tasks read for players,
            // blocks, items, bombs and the battle start time.
            return m_socketClient.BattleInfo;
        }

        /// <summary>コネクト制限時間の取得</summary>
        /// <returns>残り時間（秒）</returns>
        public float GetConnectLimitTime()
        {
            // ConnectWaitRemainingTime is divided by 1000.0f, so a value of 2500 is returned as
            // 2.5 seconds.
            return (m_socketClient.ConnectWaitRemainingTime / 1000.0f);
        }

        /// <summary>ステージ決定に使用するランダムシードの取得</summary>
        /// <returns>ランダムシード</returns>
        public int GetRandomSeed()
        {
            // Returns the matching group's RoomID cast to int, so callers with the same room get
            // the same seed. With no common work or no matching group it returns 0.
            CommonWork work = BomGameEngine.GetCommonWork();
            if (work == null || work.PlayData.matchingGroup == null)
            {
                return 0;
            }

            return (int)work.PlayData.matchingGroup.RoomID;
        }

        /// <summary>現在の通信状態を取得する</summary>
        /// <returns>通信状態</returns>
        public LATENCY_STATE GetLatencyState()
        {
            //レイテンシーから
            long iLatency = m_socketClient.Latency;
            // Starts from WARNING and changes to NORMAL only below 50. A Latency of 49 gives
            // NORMAL, while 50 or any larger value gives WARNING.
            LATENCY_STATE iState = LATENCY_STATE.WARNING;
            if (iLatency < 50)
            {
                iState = LATENCY_STATE.NORMAL;
            }

            return iState;
        }

        /// <summary>ネットワークバトルかを判定</summary>
        /// <returns>ネットワークバトルならTRUE</returns>
        public bool IsNetworkBattle()
        {
            // True in every state from CONNECT_READY through FINISH, so a battle that ended
            // normally still counts as a network battle until DisConnect resets it. NO_CONNECT and
            // ERROR are the only false cases.
            return m_connectInfo.connectState != CONNECT_STATE.NO_CONNECT &&
                   m_connectInfo.connectState != CONNECT_STATE.ERROR;
        }

        /// <summary>Ready処理要求</summary>
        public void SendReady()
        {
            lock (this)
            {
                // Ready is sent only while the server sequence has put the manager in READY_WAIT;
                // earlier or later calls are ignored. A player joining during BATTLING bypasses
                // this check through Task_SendReady.
                if (m_connectInfo.connectState != CONNECT_STATE.READY_WAIT)
                {
                    return;
                }

                m_socketClient.Ready();
                // Local save data is told about the start in the same locked step, so it happens
                // exactly when Ready is sent.
                BomGameEngine.GetCommonWork().SaveData.PreGameStart();
            }
        }

        /// <summary>ステージ再同期要求</summary>
        public void SendAllSync()
        {
            lock (this)
            {
                // A resync is allowed only in GAME or GAME_END. Removing the ALL_SYNC category
                // first keeps at most one request queued, so several calls in one frame still lead
                // to a single RequestSync.
                if (m_connectInfo.connectState == CONNECT_STATE.GAME || m_connectInfo.connectState == CONNECT_STATE.GAME_END)
                {
                    m_taskManager.RemoveCategory((int)TASK_TYPE.ALL_SYNC);
                    m_taskManager.Add((int)TASK_TYPE.ALL_SYNC, new TaskManager.Task(Task_SendAllSync), null, false);
                }
            }
        }

        /// <summary>スタンプ送信</summary>
        /// <param name="iconId">アイコンID</param>
        public void SendChatIcon(int iconId)
        {
            lock (this)
            {
                // The stamp is shown on the local player at once, without waiting for the server
                // to echo it. Task_Chat shows stamps from other players.
                var player = BomGameEngine.GetCommonWork().Player;
                if (player != null)
                {
                    player.StartFaceChat(iconId);
                }

                m_socketClient.SendChat((ChatType)32, (ushort)iconId);
            }
        }

        /// <summary>ステータス更新要求</summary>
        /// <param name="player">プレイヤー</param>
        public void SendStatus(Player player)
        {
            lock (this) 
            {
                // Only the local player's status is sent; other players' levels come from the
                // server through Task_SyncPlayer and Task_UpdatePlayerStatus. The three levels are
                // narrowed to sbyte for the message.
                if (player == null)
                {
                    return;
                }

                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                if (player != commonWorkclass.Player)
                {
                    return;
                }

                Player.StatusData statusDataclass = player.GetStatusData();
                m_socketClient.SetStatus((sbyte)statusDataclass.powerLevel, (sbyte)statusDataclass.speedLevel, (sbyte)statusDataclass.bombLevel);
            }
        }


        /// <summary>移動情報更新要求</summary>
        /// <param name="sendPlayer">プレイヤー</param>
        /// <param name="key">動く方向</param>
        public void SendMove(Player sendPlayer, BomType.DIR_TYPE key)
        {
            lock (this)
            {
                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                // Remote players are moved by Task_MovePlayer from server messages, so calls for
                // them are ignored here.
                if (commonWorkclass.Player != sendPlayer)
                {
                    return;
                }

                Vector2 vPos = sendPlayer.GetCorePosition();
                Vector2 vDir = sendPlayer.GetCharacterDir();
                MapCell.Position iCellPos = sendPlayer.GetCellPosition();
                // Any direction other than the four arrows, such as none, is sent as EMPTY.
                // Task_MovePlayer maps EMPTY back to direction control off.
                MoveKeys emKey = MoveKeys.EMPTY;
                switch (key)
                {
                    case BomType.DIR_TYPE.LEFT:
                        emKey = MoveKeys.LEFT;
                        break;
                    case BomType.DIR_TYPE.RIGHT:
                        emKey = MoveKeys.RIGHT;
                        break;
                    case BomType.DIR_TYPE.UP:
                        emKey = MoveKeys.UP;
                        break;
                    case BomType.DIR_TYPE.DOWN:
                        emKey = MoveKeys.DOWN;
                        break;
                }

                // The key is sent together with the exact core position, the cell and the facing.
                // Task_MovePlayer snaps the player to the reported position before it applies the
                // key.
                m_socketClient.UpdateMoveKyes(emKey, vPos.x, vPos.y, (sbyte)iCellPos.x, (sbyte)iCellPos.y, vDir.x, vDir.y);
            }
        }


        /// <summary>リレーション：やられ情報</summary>
        /// <param name="killUnit">やったユニット（いない場合はnull）</param>
        public void SendDeth(Player sendPlayer, GameUnit killUnit)
        {
            lock (this)
            {
                if (sendPlayer == null)
                {
                    return;
                }

                // -1 marks a death with no player behind it: killUnit is null or another unit
                // type. A Player killer is sent by its player number.
                sbyte killIndex = -1;
                if (killUnit != null && killUnit is Player)
                {
                    Player player = (Player)killUnit;
                    killIndex = (sbyte)player.GetPlayerNo();
                }


                //誰がやられたか
                Vector2 vDeadPos = sendPlayer.GetCorePosition();
                MapCell.Position iDeadCellPos = sendPlayer.GetCellPosition();
                var deadPosition = new CharacterPosition(vDeadPos.x, vDeadPos.y);
                var deadCellPos = new CellPosition((sbyte)iDeadCellPos.x, (sbyte)iDeadCellPos.y);

                // The death is reported for any non-null player passed in, not only the local one,
                // unlike SendMove and SendBomb. Both the exact position and the cell are sent.
                m_socketClient.NotifyDeath((sbyte)sendPlayer.GetPlayerNo(), killIndex, deadPosition, deadCellPos);
            }
        }


        /// <summary>リレーション：スタン情報</summary>
        public void SendStun(Player sendPlayer)
        {
            lock (this)
            {
                if (sendPlayer == null)
                {
                    return;
                }
                // The second player index is fixed at -1, so only the stunned player is reported.
                m_socketClient.NotifyStun((sbyte)sendPlayer.GetPlayerNo(), -1);
            }
        }


        /// <summary>リレーション：ドクロプレゼント情報</summary>
        /// <param name="fromPlayer">おとす</param>
        /// <param name="toPlayer">うけとる</param>
        public void SendSkul(Player fromPlayer, Player toPlayer)
        {
            lock (this)
            {
                if (fromPlayer == null || toPlayer == null)
                {
                    return;
                }
                // SendSkul, SendKey and SendCrown send only the two player numbers.
                // Task_SkulTrans, Task_KeyTrans and Task_CrownTrans move the item between the
                // local Player objects when the messages come back.
                m_socketClient.NotifySkulTrans((sbyte)fromPlayer.GetPlayerNo(), (sbyte)toPlayer.GetPlayerNo());
            }
        }

        /// <summary>リレーション：カギプレゼント情報</summary>
        /// <param name="fromPlayer">おとす</param>
        /// <param name="toPlayer">うけとる</param>
        public void SendKey(Player fromPlayer, Player toPlayer)
        {
            lock (this)
            {
                if (fromPlayer == null || toPlayer == null)
                {
                    return;
                }
                m_socketClient.NotifyTakeKey((sbyte)fromPlayer.GetPlayerNo(), (sbyte)toPlayer.GetPlayerNo());
            }
        }

        /// <summary>リレーション：王冠プレゼント情報</summary>
        /// <param name="fromPlayer">おとす</param>
        /// <param name="toPlayer">うけとる</param>
        public void SendCrown(Player fromPlayer, Player toPlayer)
        {
            lock (this)
            {
                if (fromPlayer == null || toPlayer == null)
                {
                    return;
                }
                m_socketClient.NotifyTakeCrown((sbyte)fromPlayer.GetPlayerNo(), (sbyte)toPlayer.GetPlayerNo());
            }
        }


        /// <summary>爆弾設置情報</summary>
        public void SendBomb(Player sendPlayer, MapCell.Position pos, BomType.BOMB_TYPE type)
        {
            lock (this)
            {
                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                // Bombs of other players are created by Task_SetBomb when the server reports them.
                if (commonWorkclass.Player != sendPlayer)
                { //他プレイヤー
                    return;
                }

                //先に誰が置いたか送信
                m_socketClient.SetBomb(new CellPosition((sbyte)pos.x, (sbyte)pos.y));

                //先に擬似の爆弾を置いて、追従できるようにします
                System.Collections.Generic.IList<GameUnit> setBombs = commonWorkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
                // The request has already been sent even when a bomb stands on the cell; in that
                // case only the local ghost is skipped, and the server's response decides what
                // happens.
                foreach (Bomb b in setBombs)
                {
                    if (b.GetCellPosition() == pos)
                    { //すでにあったら、やめ
                        return;
                    }
                }

                //擬似の爆弾をおいて、爆弾に見た目を合わせる
                Bomb sBomb = Bomb.CreateBomb(commonWorkclass.Player, type, pos);
                // The ghost makes the bomb appear at once. Task_SetBomb removes ghosts on that
                // cell when the server confirms and creates the real bomb; Task_DeleteGhostBomb
                // removes them when the response is a failure.
                sBomb.SetGhost(true);
            }
        }


        /// <summary>爆弾爆発情報</summary>
        public void SendExplosion(Bomb bomb)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                // A bomb without bombInfo is not yet registered with the server, so there is
                // nothing to refer to and the call is dropped. The same guard opens each bomb
                // sender below.
                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }

                // GetButtleBombSendData first writes the bomb's current cell into its shared
                // bombInfo, so the blast is reported where the bomb stands now, not where it was
                // set.
                m_socketClient.BlastBomb(GetButtleBombSendData(bomb));
            }
        }

        /// <summary>爆弾をつかんだ情報</summary>
        public void SendBombCatch(Bomb bomb)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }

                // Only the bomb record is sent. On success,
                // SocketClient_OnReceiveBombCatchResponse writes the local player number into the
                // response before Task_CatchBomb applies it.
                m_socketClient.CatchBomb(bomb.GetNetInfo().bombInfo);
            }
        }

        /// <summary>爆弾を投げた情報</summary>
        public void SendBombThrow(Bomb bomb, MapCell.Position throwPos, Vector2 dir)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }

                // The target is the throw cell plus dir, each sum cast to sbyte. For throwPos
                // (3,4) and dir (1,0) the message carries (3,4) and (4,4). Fractional components
                // are truncated, so dir (0.7,0) gives target (3,4).
                m_socketClient.ThrowBomb(bomb.GetNetInfo().bombInfo,
                    new CellPosition((sbyte)throwPos.x, (sbyte)throwPos.y),
                    new CellPosition((sbyte)(throwPos.x + dir.x), (sbyte)(throwPos.y + dir.y)));
            }
        }


        /// <summary>爆弾をバウンドした情報</summary>
        public void SendBombBound(Bomb bomb, MapCell.Position throwPos, Vector2 dir)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }

                // The bomb is paused locally until the server answers. Task_BoundBomb unpauses it
                // and then places it or continues the bounce.
                bomb.SetPause(true);
                m_socketClient.BoundBomb(bomb.GetNetInfo().bombInfo,
                    new CellPosition((sbyte)throwPos.x, (sbyte)throwPos.y),
                    new CellPosition((sbyte)(throwPos.x + dir.x), (sbyte)(throwPos.y + dir.y)));
            }
        }


        /// <summary>爆弾をキックした情報</summary>
        public void SendBombKick(Bomb bomb, Vector2 dir)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }
                // Only the direction is sent. x is cast to sbyte and y to int for the Direction
                // constructor, so (-1,0) arrives as (-1,0) and fractions are truncated.
                m_socketClient.KickBomb(bomb.GetNetInfo().bombInfo, new Direction((sbyte)dir.x, (int)dir.y));
            }
        }


        /// <summary>爆弾のキックが終了した情報</summary>
        public void SendBombKickStop(Bomb bomb)
        {
            lock (this)
            {
                if (bomb == null)
                {
                    return;
                }

                if (bomb.GetNetInfo().bombInfo == null)
                {
                    return;
                }

                // kickMovePosList holds the cells the bomb has passed while kicked. Each cell is
                // converted to an sbyte CellPosition in the same order.
                List<CellPosition> stopPositions = new List<CellPosition>();
                List<MapCell.Position> positions = bomb.GetNetInfo().kickMovePosList;
                for (int i = 0; i < positions.Count; i++)
                {
                    stopPositions.Add(new CellPosition((sbyte)positions[i].x, (sbyte)positions[i].y));
                }

                // An empty list means no kick since the last stop, so nothing is sent and the list
                // is left as it is.
                if (stopPositions.Count == 0)
                {//キックしていない
                    return;
                }

                m_socketClient.StopBomb(bomb.GetNetInfo().bombInfo, stopPositions);
                // Clearing after the send makes the next kick start a fresh path. A second call
                // without another kick sends nothing.
                bomb.GetNetInfo().ClearKickMovePosList();
            }
        }


        /// <summary>魔法円のアイテム情報通知</summary>
        public void SendSpecialBarrierItemCreate(int playerNo, MapCell.Position cellPos)
        {
            lock (this)
            {

                // The barrier item record is built by hand, with ID 0 and the player number stored
                // in Value. Task_CreateStage skips drop items whose ID is 0 when it fills blocks.
                Item.Param param = new Item.Param(BomType.ITEM_TYPE.BARRIER);
                BattleItem battleItem = new BattleItem();
                CellPosition cPos = new CellPosition((sbyte)cellPos.x, (sbyte)cellPos.y);

                battleItem.ID = 0;
                battleItem.Position.Reset(cPos);
                battleItem.ItemType = (uint)BomType.ITEM_TYPE.BARRIER;
                // The time goes from seconds to milliseconds: a param.time of 5.0 gives 5000.
                // Receivers such as Task_GetItem divide by 1000 again.
                battleItem.Time = (int)(param.time * 1000.0f);
                battleItem.Value = playerNo;

                m_socketClient.ChangeMapItem(battleItem);
            }
        }

        /// <summary>アイテム情報送信</summary>
        /// <param name="player">プレイヤー</param>
        /// <param name="item">アイテム</param>
        public void SendItem(Player getPlayer, Item item)
        {
            lock (this)
            {
                if (item == null || getPlayer == null)
                {
                    return;
                }

                // Only the local player's pickup is reported; other pickups arrive as ItemGet
                // messages handled by Task_GetItem.
                if (getPlayer != BomGameEngine.GetCommonWork().Player)
                {
                    //他プレイヤー
                    return;
                }

                // An item that was never registered with the server cannot be claimed, so it is
                // removed locally with Lost instead of staying on the map.
                if (item.GetNetInfo().itemInfo == null)
                {
                    //セットされていなかったら拾ったことにできないので、消す
                    item.Lost(false, Vector2.zero);
                    return;
                }

                // The pickup is applied later, and only after a SUCCESS response has queued
                // Task_GetItem. Any other result leaves the item as it is on this client.
                m_socketClient.ItemGet(item.GetNetInfo().itemInfo);
            }
        }


        /// <summary>アイテムを投げた情報</summary>
        public void SendItemThrow(Player player, Item.NetInfo item, MapCell.Position throwPos, MapCell.Position targetPos)
        {
            lock (this) 
            {
                if (item.itemInfo == null)
                {
                    return;
                }

                // Without a player the batch is filed under -1, which Task_SendItemThrow sends as
                // player index -1 after its sbyte cast.
                int playerNo = -1;
                if (player != null)
                {
                    playerNo = player.GetPlayerNo();
                }

                ItemSendInfo info = null;
                // TryGetValue leaves info null for an unseen key, so the first throw for a player
                // creates and stores its batch. Later throws reuse that batch until a flush clears
                // it.
                m_itemSendThrowInfoContainer.TryGetValue(playerNo, out info);
                if (info == null)
                {
                    info = new ItemSendInfo();
                    m_itemSendThrowInfoContainer.Add(playerNo, info);
                }

                info.Add(item, throwPos, targetPos);
                // Removing and re-adding keeps exactly one flush task queued. It runs when
                // UpdateSystem next reaches SEND_ITEM_THROW, so every throw recorded before then
                // goes out as one ThrowItem call per player. Three throws by player 2 in one frame
                // become one message with three items.
                m_taskManager.RemoveCategory((int)TASK_TYPE.SEND_ITEM_THROW);
                m_taskManager.Add((int)TASK_TYPE.SEND_ITEM_THROW, new TaskManager.Task(Task_SendItemThrow), null, false);
            }
        }


        /// <summary>アイテムを跳ねかえした情報</summary>
        public void SendItemBound(Item.NetInfo item, MapCell.Position throwPos, MapCell.Position targetPos)
        {
            lock (this)
            {
                if (item.itemInfo == null)
                {
                    return;
                }

                // The key is fixed at 0, so all bounces share one batch whoever made them.
                // Task_SendItemBound sends no player index.
                int playerNo = 0;

                ItemSendInfo info = null;
                m_itemSendBoundInfoContainer.TryGetValue(playerNo, out info);
                if (info == null)
                {
                    info = new ItemSendInfo();
                    m_itemSendBoundInfoContainer.Add(playerNo, info);
                }

                info.Add(item, throwPos, targetPos);
                // Same single-flush scheme as SendItemThrow, in the SEND_ITEM_BOUND category,
                // which runs after SEND_ITEM_THROW within a pass.
                m_taskManager.RemoveCategory((int)TASK_TYPE.SEND_ITEM_BOUND);
                m_taskManager.Add((int)TASK_TYPE.SEND_ITEM_BOUND, new TaskManager.Task(Task_SendItemBound), null, false);
            }
        }

        /// <summary>ワープ情報</summary>
        /// <param name="p">プレイヤー</param>
        /// <param name="unit">ワープ台</param>
        public void SendWarp(GameUnit p, Warp unit)
        {
            lock (this) 
            {
                if (unit == null)
                {
                    return;
                }

                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                // Only the local player's warps are reported. The message carries the warp unit's
                // own cell and its destination cell, each narrowed to sbyte.
                if (commonWorkclass.Player != p)
                {
                    return;
                }

                MapCell.Position pos = unit.GetCellPosition();
                MapCell.Position warpPos = unit.GetWarpPosition();
                m_socketClient.Warp((sbyte)pos.x, (sbyte)pos.y, (sbyte)warpPos.x, (sbyte)warpPos.y);
            }
        }

        /// <summary>共有オブジェクトのモーション変更</summary>
        /// <param name="unit">対象ユニット</param>
        public void SendMoveObject(GameUnit unit)
        {
            lock (this) 
            {
                if (unit == null)
                {
                    return;
                }
                MapCell.Position pos = unit.GetCellPosition();
                Vector2 realPos = unit.GetCorePosition();

                // The MoveObject record is created once per unit and stored back on it with
                // SetNetMoveObject. Later calls reuse the same record, so its ID and unit type
                // stay fixed and only the positions are refreshed. Task_MoveObject on the
                // receiving side matches units by that unit type and net ID.
                MoveObject netInfo = unit.GetNetMoveObject();
                List<MoveObject> moveObject = new List<MoveObject>();
                if (netInfo == null)
                {
                    netInfo = new MoveObject();
                    netInfo.ID = (ushort)unit.GetNetId();
                    netInfo.UnitType = (byte)unit.GetUnitType();
                    unit.SetNetMoveObject(netInfo);
                }

                netInfo.CellPosition.X = (sbyte)pos.x;
                netInfo.CellPosition.Y = (sbyte)pos.y;

                netInfo.RawPosition.X = (float)realPos.x;
                netInfo.RawPosition.Y = (float)realPos.y;

                // The socket call takes a list, but this method always sends exactly one object.
                moveObject.Add(netInfo);

                m_socketClient.MoveObject(moveObject);
            }
        }

        /// <summary>ブロック・アイテム破壊要求</summary>
        /// <param name="unit">破壊対象</param>
        public void SendDestroy(GameUnit unit)
        {
            lock (this) 
            {
                if (unit == null)
                {
                    return;
                }

                // Each unit type sends its own record kind to RemoveObject. BLOCK units that are
                // not SoftBlock, and any other unit type, send nothing.
                BomType.UNIT_TYPE unitType = unit.GetUnitType();
                switch (unitType)
                {
                    case BomType.UNIT_TYPE.BLOCK:
                        if (!(unit is SoftBlock))
                        {
                            break;
                        }

                        SoftBlock block = (SoftBlock)unit;
                        Garvetra.Bom.Net.Battle.SoftBlock info = block.GetNetInfo().blockInfo;
                        if (info == null)
                        {
                            return;
                        }

                        // A key missing from the server's current SoftBlocks means the server has
                        // already removed the block, so no second request is sent. Items and bombs
                        // below use the same check against their own dictionaries.
                        if (!m_socketClient.BattleInfo.SoftBlocks.ContainsKey(info.DictionaryKey))
                        { //既に壊されている
                            return;
                        }

                        //疑似破壊要求は消滅アニメーションだけ
                        if (block.IsDead())
                        {
                            // RemoveType 1 asks receivers to play the removal as an animation.
                            // Task_RemoveObject turns it into SetDamage for blocks and the
                            // animated form of Lost for items. The field is written on the shared
                            // record.
                            info.RemoveType = 1;
                        }

                        List<Garvetra.Bom.Net.Battle.SoftBlock> removeSoftBlock = new List<Garvetra.Bom.Net.Battle.SoftBlock>();
                        removeSoftBlock.Add(info);
                        m_socketClient.RemoveObject(removeSoftBlock);
                        break;
                    case BomType.UNIT_TYPE.ITEM:
                        Item item = (Item)unit;
                        Garvetra.Bom.Net.Battle.BattleItem battleItem = item.GetNetInfo().itemInfo;
                        if (battleItem == null)
                        {
                            return;
                        }

                        if (!m_socketClient.BattleInfo.Items.ContainsKey(battleItem.DictionaryKey))
                        { //既に壊されている
                            return;
                        }

                        //疑似破壊要求は消滅アニメーションだけ
                        if (item.IsDestroyAnimation())
                        {
                            battleItem.RemoveType = 1;
                        }

                        List<BattleItem> removeItem = new List<BattleItem>();
                        removeItem.Add(battleItem);
                        m_socketClient.RemoveObject(removeItem);
                        break;
                    case BomType.UNIT_TYPE.BOMB:
                        Bomb bomb = (Bomb)unit;
                        Garvetra.Bom.Net.Battle.Bomb cBomb = bomb.GetNetInfo().bombInfo;
                        if (cBomb == null)
                        {
                            return;
                        }

                        if (!m_socketClient.BattleInfo.Bombs.ContainsKey(cBomb.DictionaryKey))
                        { //既に壊されている
                            return;
                        }

                        //ユーザ落下を疑似破壊送信
                        if (bomb.IsFall())
                        {
                            // A bomb that fell is sent with RemoveType 1 too. Task_RemoveObject
                            // destroys matching bombs whatever their RemoveType.
                            cBomb.RemoveType = 1;
                        }

                        List<Garvetra.Bom.Net.Battle.Bomb> bombs = new List<Garvetra.Bom.Net.Battle.Bomb>();
                        bombs.Add(cBomb);
                        m_socketClient.RemoveObject(bombs);
                        break;
                }
            }
        }



        /// <summary>リザルト取得要求</summary>
        public void SendResult()
        {
            lock (this)
            {
                // The server's answer comes back through SocketClient_OnReceiveResult and is
                // stored by Task_SetResult.
                m_socketClient.RequestResult();
            }
        }


        /// <summary>ユニットの一時停止制御</summary>
        protected void SyncUnitPause(bool pause)
        {
            lock (this)
            {
                // Pauses or resumes every player and bomb in the unit container; blocks and items
                // are left alone. Task_SendAllSync pauses while a resync is pending, and
                // Task_SyncAll resumes after the rebuild.
                CommonWork commonworkclass = BomGameEngine.GetCommonWork();
                IList<GameUnit> players = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                foreach (GameUnit player in players)
                {
                    player.SetPause(pause);
                }

                IList<GameUnit> bombs = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
                foreach (GameUnit bomb in bombs)
                {
                    bomb.SetPause(pause);
                }
            }
        }


        /// <summary>バトルでの爆弾送信データ作成</summary>
        protected List<Garvetra.Bom.Net.Battle.Bomb> GetButtleBombSendData(Bomb bomb)
        {
            lock (this)
            {
                // Always returns a list, which is empty when the bomb has no bombInfo and
                // otherwise holds exactly that one record.
                List<Garvetra.Bom.Net.Battle.Bomb> buttleBombs = new List<Garvetra.Bom.Net.Battle.Bomb>();
                Bomb.NetInfo netInfo = bomb.GetNetInfo();
                if (netInfo.bombInfo == null)
                {
                    //直置きされた爆弾はまだ通知されていない
                    return buttleBombs;
                }

                //位置修正
                MapCell.Position cellPos = bomb.GetCellPosition();
                // The shared bombInfo is updated in place with the bomb's current cell, so a
                // kicked or moved bomb is reported where it stands. The record keeps that position
                // afterwards.
                netInfo.bombInfo.Position.X = (sbyte)cellPos.x;
                netInfo.bombInfo.Position.Y = (sbyte)cellPos.y;
                buttleBombs.Add(netInfo.bombInfo);
                return buttleBombs;
            }
        }


        /// <summary>エラー文字列の取得</summary>
        protected string GetErrorMessage(SocketClientState state)
        {
            lock (this)
            {
                var langManager = BomGameEngine.GetInstance().GetLanguageManager();
                var langLabel = string.Empty;

                //デフォルト文言
                var defaultMsg = "ネットワークから切断されました";

                // Chooses a language label and a Japanese fallback for each socket state. States
                // not listed, such as REJECTED or TIMEOUT, get the default label with the
                // disconnected fallback text. A REJECTED failure therefore shows the same fallback
                // as a disconnect when no label is found.
                switch (state)
                {
                    default:
                        langLabel = "lang:netBattleErrorDefault";
                        break;
                    case SocketClientState.DISCONNECTED:
                        defaultMsg = "ネットワークから切断されました";
                        langLabel = "lang:netBattleErrorDisconnected";
                        break;
                    case SocketClientState.BUSY:
                        defaultMsg = "現在サーバーが混雑しております";
                        langLabel = "lang:netBattleErrorBusy";
                        break;
                    case SocketClientState.MAINTENANCE:
                        defaultMsg = "現在メンテナンス中です";
                        langLabel = "lang:netBattleErrorMainTenance";
                        break;
                    case SocketClientState.ROOM_REJECTED:
                        defaultMsg = "すでにバトルが終了しているため、入室に失敗しました";
                        langLabel = "lang:netBattleErrorRejected";
                        break;
                }

                // The fallback is replaced only when a language manager exists and knows the
                // label; otherwise the Japanese text is returned.
                if (langManager != null && langManager.HasLang(langLabel))
                {
                    defaultMsg = langManager.GetLang(langLabel);
                }

                return defaultMsg;
            }
        }


        /// <summary>ロード時のエラー文字列の取得</summary>
        protected string GetLoadErrorMessage()
        {
            lock (this)
            {
                // Uses the same label as GetErrorMessage's default case, so when that label exists
                // both methods show the same text; only the fallback differs.
                var langLabel = "lang:netBattleErrorDefault";
                var defaultMsg = "ネットワークに接続できませんでした";

                var langManager = BomGameEngine.GetInstance().GetLanguageManager();
                if (langManager != null && langManager.HasLang(langLabel))
                {
                    defaultMsg = langManager.GetLang(langLabel);
                }

                return defaultMsg;
            }
        }

        /// <summary>ソケットの通信状態が変化した時のTask</summary>
        private bool Task_OnStateChanged(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // The state is read when the task runs, not when the event fired, and the event
                // argument is not used. If the socket changed state twice before a pass, both
                // queued tasks see the latest state.
                SocketClientState state = m_socketClient.State;

                // Joining the room is progress, not a failure, so nothing changes here.
                // SocketClient_OnReceiveJoinResponse handles the join itself.
                if (state == SocketClientState.ROOM_JOINED)
                {
                    return true;
                }

                // While still connecting, a busy server, maintenance or a refusal is final. A
                // disconnect or a timeout starts another attempt.
                if (m_connectInfo.connectState == CONNECT_STATE.CONNECTING)
                {
                    switch (state)
                    {
                        default:
                            break;
                        case SocketClientState.BUSY:
                        case SocketClientState.MAINTENANCE:
                        case SocketClientState.REJECTED:
                        case SocketClientState.ROOM_REJECTED:
                            // Final failures zero the retry budget, so anything that reads
                            // retryConnectCount sees nothing left to try.
                            m_connectInfo.connectState = CONNECT_STATE.ERROR;
                            m_connectInfo.errorMessage = GetErrorMessage(state);
                            m_connectInfo.retryConnectCount = 0;
                            break;

                        case SocketClientState.DISCONNECTED:
                        case SocketClientState.TIMEOUT:
                            bool isRetry = true;
                            // Connect(true) spends one retry and, when it succeeds, removes every
                            // queued task and restarts the two watchers. When it returns false it
                            // has already reset or set the state, and the ERROR below replaces
                            // that with this socket state's message.
                            bool isSend = Connect(isRetry);
                            if (isSend == false)
                            {
                                //再送できないときはエラーにする
                                m_connectInfo.connectState = CONNECT_STATE.ERROR;
                                m_connectInfo.errorMessage = GetErrorMessage(state);
                                m_connectInfo.retryConnectCount = 0;
                            }
                            break;
                    }
                }
                else if ((byte)CONNECT_STATE.READY_WAIT <= (byte)m_connectInfo.connectState)
                {
                    // From READY_WAIT onward (byte value 3 and up, which also covers GAME_END,
                    // FINISH and ERROR) a disconnect is final as well, and only a timeout is
                    // retried. In NO_CONNECT and CONNECT_READY neither branch runs and every state
                    // is ignored.
                    switch (state)
                    {
                        default:
                            break;

                        case SocketClientState.DISCONNECTED:
                        case SocketClientState.BUSY:
                        case SocketClientState.MAINTENANCE:
                        case SocketClientState.REJECTED:
                        case SocketClientState.ROOM_REJECTED:
                            m_connectInfo.connectState = CONNECT_STATE.ERROR;
                            m_connectInfo.errorMessage = GetErrorMessage(state);
                            m_connectInfo.retryConnectCount = 0;
                            break;

                        case SocketClientState.TIMEOUT:
                            bool isRetry = true;
                            bool isSend = Connect(isRetry);
                            if (isSend == false)
                            {
                                //再送できないときはエラーにする
                                m_connectInfo.connectState = CONNECT_STATE.ERROR;
                                m_connectInfo.errorMessage = GetErrorMessage(state);
                                m_connectInfo.retryConnectCount = 0;
                            }
                            break;
                    }
                }

                return true;
            }
        }

        /// <summary>サーバーのシーケンスが変わったときのTask</summary>
        private bool Task_OnReceiveSequenceUpdate(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // The sequence is read from the command itself, not from the socket client's
                // BattleInfo.
                var args = (SocketReceiveEventArgs<BattleSequenceUpdateCommand>)tParam;
                BattleSequence bSeq = args.Command.BattleInfo.Sequence;

                // Once the manager is in ERROR, later sequence updates cannot move the state
                // again.
                if (m_connectInfo.connectState == CONNECT_STATE.ERROR)
                {
                    return true;
                }

                switch (bSeq)
                {
                    default:
                        break;

                    // Neither initializing step changes the state here. This client's stage data
                    // is collected by Task_InitializeStage when the init request arrives.
                    case BattleSequence.INITIALIZING1:
                        //初期化中
                        break;

                    case BattleSequence.INITIALIZING2:
                        //ロード処理開始
                        break;

                    // At CONNECT_WAIT this client builds its stage from the server's block and
                    // item lists. Task_CreateStage also queues the UI, player sync, load check and
                    // status refresh tasks.
                    case BattleSequence.CONNECT_WAIT:
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CreateStage), null, false);
                        break;

                    // READY_WAIT enables SendReady, the overlap correction in
                    // Task_UpdatePlayerStatus and the later branch of Task_OnStateChanged.
                    case BattleSequence.READY_WAIT:
                        m_connectInfo.connectState = CONNECT_STATE.READY_WAIT;
                        break;

                    // Only the state is set here. Task_GameStartWait, polled since Connect, moves
                    // START_WAIT to GAME once the server time reaches BattleStartTime.
                    case BattleSequence.START_WAIT:
                        m_connectInfo.connectState = CONNECT_STATE.START_WAIT;
                        break;


                    case BattleSequence.BATTLING:
                        // BATTLING sets GAME directly and passes the header's server time, boxed
                        // as object, to Task_StartTimer, so the game timer starts at the time
                        // already elapsed.
                        m_connectInfo.connectState = CONNECT_STATE.GAME;

                        //タイマー開始処理
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_StartTimer), args.Command.Header.ServerTime, false);
                        break;

                    // CLOSE_WAIT and CLOSE only move the state to GAME_END and FINISH; the result
                    // is requested separately through SendResult.
                    case BattleSequence.CLOSE_WAIT:
                        m_connectInfo.connectState = CONNECT_STATE.GAME_END;
                        break;

                    case BattleSequence.CLOSE:
                        m_connectInfo.connectState = CONNECT_STATE.FINISH;
                        break;
                }

                return true;
            }
        }

        /// <summary>全ステージ再送要求Task</summary>
        private bool Task_SendAllSync(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // Returning false keeps this task queued, so a new request waits until the
                // previous sync has finished.
                if (m_socketClient.IsSyncing)
                { //再送依頼に対して結果が戻ってきていない場合は待つ
                    return false;
                }

                m_socketClient.RequestSync();
                // Players and bombs stay paused from the request until Task_SyncAll rebuilds the
                // stage from the reply and resumes them.
                SyncUnitPause(true);
                return true;
            }
        }

        /// <summary>ソケット切断検知Task</summary>
        private bool Task_CheckDisconnect(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Polled on every pass in the CHECK_DISCONNECT category from Connect on. Returning
            // false keeps it queued while the socket is still open.
            if (m_socketClient.IsDisconnected == false)
            {
                return false;
            }

            // On this path the retry budget is zeroed and the task ends, so the ERROR state stays
            // until the next Connect or DisConnect.
            m_connectInfo.connectState = CONNECT_STATE.ERROR;
            m_connectInfo.errorMessage = GetErrorMessage(SocketClientState.DISCONNECTED);
            m_connectInfo.retryConnectCount = 0;
            return true;
        }

        /// <summary>リザルト結果セットTask</summary>
        private bool Task_SetResult(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Every return false below keeps the task queued, so the result is applied once the
            // common work, play data, local player and result object all exist.
            var args = (SocketReceiveEventArgs<ResultCommand>)tParam;

            CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
            if (commonWorkclass == null || commonWorkclass.PlayData == null)
            {
                //まだセットできていないので後でやり直し
                return false;
            }

            PlayData playDataclass = commonWorkclass.PlayData;
            if (commonWorkclass.Player == null)
            {
                //まだセットできていないので後でやり直し
                return false;
            }

            if (playDataclass.battleResult == null)
            {
                //他からの通知で入ってくるのでありえることにしておく
                return false;
            }

            // Stores the server results, then records which player number is the local one and
            // each player's type, taken from the players now in the unit container.
            playDataclass.battleResult.SetNetBattleData(args.Command.Results);
            playDataclass.battleResult.SetMyPlayerNo(commonWorkclass.Player.GetPlayerNo());

            IList<GameUnit> players = commonWorkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
            foreach (Player player in players)
            {
                playDataclass.battleResult.SetPlayerType(player.GetPlayerNo(), player.GetStatusData().playerType);
            }
            return true;
        }


        /// <summary>ゲーム開始待ちTask</summary>
        private bool Task_GameStartWait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // Before START_WAIT the task keeps waiting. After it, the sequence update has
                // already moved the state to GAME or later, so the task ends without touching the
                // state.
                if (m_connectInfo.connectState < CONNECT_STATE.START_WAIT)
                {
                    return false;
                }

                if (CONNECT_STATE.START_WAIT < m_connectInfo.connectState)
                {//すでにゲームは始まっているので抜ける
                    return true;
                }

                // With ServerTime 9950 and BattleStartTime 10000 the task keeps waiting; at 10000
                // or later it sets GAME.
                if (m_socketClient.ServerTime < GetBattleInfo().BattleStartTime)
                {
                    return false;
                }

                m_connectInfo.connectState = CONNECT_STATE.GAME;
                return true;
            }
        }


        /// <summary>アイテムを投げたTask</summary>
        private bool Task_SendItemThrow(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // Each player key gets one ThrowItem call with its three parallel lists. Empty
                // batches left from earlier flushes are skipped.
                foreach (KeyValuePair<int, ItemSendInfo> pair in m_itemSendThrowInfoContainer)
                {
                    ItemSendInfo info = pair.Value;
                    int playerNo = pair.Key;

                    if (info.battleItemList.Count == 0)
                    {
                        continue;
                    }

                    m_socketClient.ThrowItem((sbyte)playerNo, info.battleItemList, info.throwPositionList, info.targetPositionList);
                    // Clearing after each send keeps the dictionary entry for reuse and stops the
                    // same items from being sent again on the next flush.
                    info.Clear();
                }

                return true;
            }
        }


        /// <summary>アイテムを跳ねかえすTask</summary>
        private bool Task_SendItemBound(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // Bounce batches carry no player index, so only the three lists are sent.
                foreach (ItemSendInfo info in m_itemSendBoundInfoContainer.Values)
                {
                    if (info.battleItemList.Count == 0)
                    {
                        continue;
                    }

                    m_socketClient.BoundItem(info.battleItemList, info.throwPositionList, info.targetPositionList);
                    info.Clear();
                }
                return true;
            }
        }


        /// <summary>プレイヤー初期化Task</summary>
        private bool Task_InitializePlayer(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Holds both this manager's lock and the socket client's LockObject while it reads the
            // join command and BattleInfo.Players, so anything else that locks LockObject waits
            // until the loop is done.
            lock (this)
            {

            lock (m_socketClient.LockObject)
            {
                var args = (SocketReceiveEventArgs<JoinCommand>)tParam;

                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
                // Returning false waits until the main background exists, because every player is
                // instantiated under it.
                if (commonWorkclass == null || commonWorkclass.MainBackGround == null)
                {
                    return false;
                }

                MainBackGround mainBackgroundclass = commonWorkclass.MainBackGround;
                PlayerPopEvent popEvent = mainBackgroundclass.GetComponentInChildren<PlayerPopEvent>();

                //プレイヤーをセット
                Player player = commonWorkclass.Player;
                // With no local Player in the scene yet, one is instantiated from the character
                // prefab and stored as commonWork.Player, then placed at its pop position when a
                // PlayerPopEvent is found.
                if (player == null)
                {
                    string playerPrefab = BomType.ASSET_BUNDLES.CHARACTER.GetPrefabPath("Player");
                    GameObject prefabObject = (GameObject)resourceManager.LoadAsset(playerPrefab);
                    GameObject copy = commonWorkclass.MainBackGround.Instantiate2D(prefabObject, Vector3.zero);

                    player = copy.GetComponent<Player>();
                    commonWorkclass.Player = player;

                    if (popEvent != null)
                    {
                        Vector2 popPostion = popEvent.GetPlayerPopPosition(player, false);
                        player.SetCorePosition(popPostion);
                    }
                }

                //自分のレベルをセット
                player.SetLevel(args.Command.Player.Status.AvatarLevel);
                // The local player's number comes from the join command. It must be set before the
                // loop, because the loop compares every BattlePlayer.Index with it.
                player.SetPlayerNo(args.Command.PlayerIndex);
                player.SetNetPlayerStatus(args.Command.Player);

                foreach (BattlePlayer battlePlayer in GetBattleInfo().Players)
                {
                    Player broadPlayera = player;
                    // Entries other than the local player are looked up by index, and missing ones
                    // are created below as hidden sub players.
                    if (battlePlayer.Index != player.GetPlayerNo())
                    {
                        broadPlayera = GetUtility.GetPlayer(battlePlayer.Index);

                        if (broadPlayera == null)
                        {
                            string playerPrefab = BomType.ASSET_BUNDLES.CHARACTER.GetPrefabPath("Player");
                            GameObject prefabObject = (GameObject)resourceManager.LoadAsset(playerPrefab);
                            GameObject copy = commonWorkclass.MainBackGround.Instantiate2D(prefabObject, Vector3.zero);

                            broadPlayera = copy.GetComponent<Player>();

                            // Returning true here ends the whole task, so BattlePlayers after the
                            // failed one are not set up by this run.
                            if (broadPlayera == null)
                            {
                                //ありえないので念のためエラー処理
                                UnityEngine.Object.Destroy(copy);
                                return true;
                            }

                            // UnitContainer に入れずに sub 扱いにしているのは、MapBreakEvent が Player を通さずに床を抜くので、デフォルトの動きをさせないようにするため
                            commonWorkclass.SubPlayer.Add(broadPlayera);
                            // The new remote player goes into SubPlayer with graphics off.
                            // Task_MovePlayer searches SubPlayer when it applies remote moves.
                            broadPlayera.SetGraphicsEnable(false);

                            if (popEvent != null)
                            {
                                Vector2 popPostion = popEvent.GetPlayerPopPosition(broadPlayera, false);
                                broadPlayera.SetCorePosition(popPostion);
                            }
                        }

                        //サブプレレイヤーの実態にレベルを設定
                        broadPlayera.SetLevel(battlePlayer.Status.AvatarLevel);
                    }

                    int overRankID = battlePlayer.BasicParams.IconID;
                    broadPlayera.SetPlayerNo(battlePlayer.Index);
                    // An IconID of 0 passes the plain Rank. Any other IconID passes IconID plus
                    // 10000 and ignores Rank, so IconID 3 gives 10003.
                    broadPlayera.SetPlayerRank(overRankID == 0 ? battlePlayer.BasicParams.Rank : overRankID + 10000, battlePlayer.BasicParams.RankType, battlePlayer.BasicParams.RankVar);
                    broadPlayera.SetPlayerName(battlePlayer.BasicParams.Name);
                    // Base levels and their caps come from the server for every player, the local
                    // one included, so local values set before the join are overwritten.
                    broadPlayera.InitializeBaseStatus(battlePlayer.Status.FireLevel, battlePlayer.Status.SpeedLevel, battlePlayer.Status.BombLevel);
                    broadPlayera.SetBaseStatusMax(battlePlayer.Status.FireMax, battlePlayer.Status.SpeedMax, battlePlayer.Status.BombMax);

                    // battlePlayer.BasicParams.Character で kBomDefaultAssetId を引いた体のアセット ID（ハンディキャップアバター）を使用することになるので使わない
                    // preAvatar は AvatarController の SwitchAvator(int) で入力されるアバターごとの連番になり playerType は sex=0x100+avatar 番になるので使わない
                    broadPlayera.SetPlayerType(battlePlayer.Status.AvatarAssetID);

                    broadPlayera.SetNetPlayerStatus(battlePlayer);
                }
                return true;
            }
            }
        }


        /// <summary>ステージ同期Task</summary>
        private bool Task_InitializeStage(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (m_socketClient.LockObject)
            {

                // Stage data is collected only while the server is in INITIALIZING2. In any other
                // sequence the task ends without sending anything.
                if (m_socketClient.BattleInfo.Sequence != BattleSequence.INITIALIZING2)
                {
                    //すでにステージを生成済み
                    return true;
                }


                //初期化が始まったのでプレイヤー情報を残しておく
                BattleInfo backUpInfo = new BattleInfo();
                // A fresh BattleInfo is filled with the current players and this client's blocks
                // and items, and the whole of it is sent by SendInitData at the end.
                backUpInfo.Players.AddRange(m_socketClient.BattleInfo.Players);

                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                if (commonWorkclass == null)
                {
                    return false;
                }

                // Waits while the local player is missing or inactive or the main background is
                // absent, because the pop positions depend on them.
                if (commonWorkclass.Player == null
                      || !commonWorkclass.Player.gameObject.activeSelf
                      || commonWorkclass.MainBackGround == null)
                {
                    return false;
                }

                MainBackGround mainBackGround = commonWorkclass.MainBackGround;

                //プレイヤーの情報をセット
                IList<GameUnit> players = commonWorkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                foreach (Player player in players)
                {
                    Vector2 popPos = player.GetCorePosition();
                    PlayerPopEvent popEvent = mainBackGround.GetComponentInChildren<PlayerPopEvent>();
                    if (popEvent != null)
                    {
                        popPos = popEvent.GetPlayerPopPosition(player, false);
                    }

                    // backUpInfo.Players is indexed by player number, so it needs an entry for
                    // every number in the unit container. Each entry gets the pop position, or the
                    // current position when there is no pop event, plus the player's cell.
                    BattlePlayer info = backUpInfo.Players[player.GetPlayerNo()];
                    info.Position.Reset(new CharacterPosition(popPos.x, popPos.y));

                    MapCell.Position cellPos = player.GetCellPosition();
                    info.CellPosition.Reset(new CellPosition((sbyte)cellPos.x, (sbyte)cellPos.y));
                }

                //ブロックの情報を送信
                ushort softBlockID = 1;
                // Block IDs and item IDs both start at 1. blockItemID advances for every block
                // even when the block drops nothing, so a drop item's ID equals its block's ID.
                // With three blocks where only the second drops, that item gets ID 2 and loose
                // items then continue from 4.
                ushort blockItemID = 1;
                IList<GameUnit> allSoftBlocks = commonWorkclass.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
                foreach (SoftBlock block in allSoftBlocks)
                {
                    MapCell.Position pos = block.GetCellPosition();
                    Garvetra.Bom.Net.Battle.SoftBlock info = new Garvetra.Bom.Net.Battle.SoftBlock();
                    CellPosition realPos = new CellPosition((sbyte)pos.x, (sbyte)pos.y);

                    info.ID = softBlockID++;
                    info.Position.Reset(realPos);
                    backUpInfo.SoftBlocks.Add(info.ID, info);

                    BattleItem itemInfo = new BattleItem();
                    itemInfo.ID = blockItemID++;
                    itemInfo.Position.Reset(realPos);

                    BomType.ITEM_TYPE dropItem = block.GetDropItem();
                    // Only blocks with a drop item add an item record. The record carries the
                    // item's time in milliseconds and its power as Value.
                    if (dropItem != BomType.ITEM_TYPE.NON)
                    { //ハードブロックからのアイテムドロップ
                        itemInfo.ItemType = (uint)dropItem;
                        var param = new Item.Param(dropItem);
                        itemInfo.Time = (int)(param.time * 1000.0f);
                        itemInfo.Value = param.pow;

                        bool checkEvent = false; //アイテムイベントの判断

                        // An item already recorded on the same cell wins and the new one is
                        // skipped. The block itself was already added above, so only its item is
                        // dropped.
                        foreach (KeyValuePair<ushort, BattleItem> itemPair in backUpInfo.Items)
                        {//同じ位置にアイテムがセットされたら、イベントだからスルー
                            if (itemPair.Value.Position.Equals(realPos))
                            {
                                checkEvent = true;
                                break;
                            }
                        }

                        if (checkEvent == true)
                        {
                            continue;
                        }

                        backUpInfo.Items.Add(itemInfo.ID, itemInfo);
                    }
                    else
                    {
                        //アイテムなしはアイテムの情報もつけず送信(バトルでは魔法円が学校にセットされているため、この処理が肝になる)
                    }
                }

                //イベントで動作したアイテムを送信
                IList<GameUnit> allItem = commonWorkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                // Loose items on the map follow, numbered after all block items. Duplicates by
                // cell are skipped the same way, so a loose item lying where a block's drop is
                // recorded is not sent.
                foreach (Item item in allItem)
                {
                    MapCell.Position pos = item.GetCellPosition();

                    BattleItem bItem = new BattleItem();
                    CellPosition realPos = new CellPosition((sbyte)pos.x, (sbyte)pos.y);
                    bItem.ID = blockItemID++;
                    bItem.Position.Reset(realPos);

                    bItem.ItemType = (uint)item.GetItemType();

                    Item.Param dropItemParam = item.GetParam();
                    bItem.Time = (int)(dropItemParam.time * 1000.0f);
                    bItem.Value = dropItemParam.pow;

                    bool checkEvent = false; //アイテムイベントの判断

                    foreach (KeyValuePair<ushort, BattleItem> itemPair in backUpInfo.Items)
                    {//同じ位置にアイテムがセットされたら、イベントだからスルー
                        if (itemPair.Value.Position.Equals(realPos))
                        {
                            checkEvent = true;
                            break;
                        }
                    }

                    if (checkEvent == true)
                    {
                        continue;
                    }
                    backUpInfo.Items.Add(bItem.ID, bItem);
                }
                // Returning true after the send makes this a one-shot task.
                m_socketClient.SendInitData(backUpInfo);
                return true;
            }
        }


        /// <summary>UI情報セットTask</summary>
        private bool Task_InitializeUI(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                var uiContorller = BomGameEngine.GetInstance().GetUIController();
                // Returning false waits until the UI controller exists.
                if (uiContorller == null)
                {
                    return false;
                }

                IList<GameUnit> allPlayers = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                // With the online-name setting on, each name goes through GetHidedOnlineName with
                // that player's color and the local player's color; otherwise the raw name is
                // shown. Every player is then set up by number with its avatar type, name and the
                // Normal state.
                bool isUserOnlineName = commonWorkclass.SaveData.useOnlineName;

                foreach (Player player in allPlayers)
                {
                    Player.StatusData statusDataClass = player.GetStatusData();
                    string playerName = player.GetPlayerName();
                    int playerNo = player.GetPlayerNo();

                    if (isUserOnlineName)
                    {
                        //名前設定があるときはオンライン名を隠す
                        int pointerColor = player.GetStatusData().playerColor;
                        int targetColor = commonWorkclass.Player.GetStatusData().playerColor;
                        playerName = GetUtility.GetHidedOnlineName(playerName, pointerColor, targetColor);
                    }

                    uiContorller.SetBattlePlayerAvatarId(playerNo, statusDataClass.playerType);
                    uiContorller.SetBattlePlayerName(playerNo, playerName);
                    uiContorller.SetBattlePlayerState(playerNo, BomUIController.BattlePlayerState.Normal);
                }
                return true;
            }
        }


        /// <summary>ステージ作成Task</summary>
        private bool Task_CreateStage(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                Dictionary<ushort, Garvetra.Bom.Net.Battle.BattleItem> items = m_socketClient.BattleInfo.Items;
                Dictionary<ushort, Garvetra.Bom.Net.Battle.SoftBlock> softBlocks = m_socketClient.BattleInfo.SoftBlocks;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                //ブロック・アイテム削除
                IList<GameUnit> allSoftBlock = commonworkclass.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
                IList<GameUnit> allItem = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                // Every soft block and item this client created while loading is destroyed first,
                // so the stage below is built from the server's lists alone.
                foreach (GameUnit unit in allSoftBlock)
                {
                    unit.DestroyUnitGameObject();
                }

                foreach (GameUnit unit in allItem)
                {
                    unit.DestroyUnitGameObject();
                }

                SoftBlock blockPrefab = null;
                IList<GameUnit> softBlockPopEvents = commonworkclass.UnitContainer.GetTypeListFilter<BlockPopEvent>(BomType.UNIT_TYPE.EVENT);
                // The first BlockPopEvent that supplies a SoftBlock prefab decides the look of
                // every created block.
                foreach (BlockPopEvent popEvnet in softBlockPopEvents)
                {
                    blockPrefab = popEvnet.GetBlockPrefab<SoftBlock>();
                    if (blockPrefab != null)
                    {
                        break;
                    }
                }
                //ソフトブロック作成
                List<ushort> removeItemIndexes = new List<ushort>(softBlocks.Count);
                // Blocks are created from the server's SoftBlocks, with the server ID passed to
                // the create call. Task_RemoveObject later finds blocks by comparing GetNetId with
                // these IDs.
                foreach (KeyValuePair<ushort, Garvetra.Bom.Net.Battle.SoftBlock> softBlockPair in softBlocks)
                {//受け取った数より生成して良い数は多いかもしれないので最大数だけ生成
                    ushort mDicKey = softBlockPair.Value.DictionaryKey;

                    Garvetra.Bom.Net.Battle.SoftBlock block = null;
                    m_socketClient.BattleInfo.SoftBlocks.TryGetValue(mDicKey, out block);

                    MapCell.Position createPos = new MapCell.Position(block.Position.X, block.Position.Y);
                    SoftBlock cBlock = null;
                    // Without a prefab from a pop event, SoftBlock.CreateBlock(1, ...) builds the
                    // default block.
                    if (blockPrefab == null)
                    {
                        cBlock = SoftBlock.CreateBlock(1, createPos, block.ID);
                    }
                    else
                    {
                        //ソフトブロックの個性アセットがある場合はそれを生成
                        cBlock = (SoftBlock)Block.CreateBlock(blockPrefab.gameObject, createPos, block.ID);
                    }

                    //生成したブロックにアイテムを格納
                    cBlock.ResetItemList(BomType.ITEM_TYPE.NON, 0);
                    cBlock.SetNetInfo(new SoftBlock.NetInfo(block));

                    // The contents were emptied just above, so a block with no matching server
                    // item stays empty instead of keeping what was chosen locally. The drop item
                    // is the first server item on the block's cell.
                    BattleItem dropItemInfo = null;
                    //ドロップアイテムを一覧から探す（位置が同じアイテムを抽出）
                    foreach (KeyValuePair<ushort, Garvetra.Bom.Net.Battle.BattleItem> itemPair in m_socketClient.BattleInfo.Items)
                    {
                        if (itemPair.Value.Position.Equals(softBlockPair.Value.Position))
                        {
                            dropItemInfo = itemPair.Value;
                            break;
                        }
                    }

                    if (dropItemInfo == null)
                    {
                        //アイテムなし
                        continue;
                    }

                    // An ID 0 record is not added to removeItemIndexes, so the item loop below
                    // also tries to create it on the ground. It is skipped there only if
                    // CreateItemCell returns null.
                    if (dropItemInfo.ID == 0)
                    {
                        //バトルでは魔法円が学校にセットされているため
                        //アイテム情報があるがnullのケースのときがある。
                        continue;
                    }
                    cBlock.ResetItemList(dropItemInfo);
                    // Items placed inside blocks are remembered by key, so the item loop does not
                    // create them a second time on the ground.
                    removeItemIndexes.Add(dropItemInfo.DictionaryKey);
                }

                //アイテム作成
                //バトル開始に地面にあるアイテムを生成
                foreach (KeyValuePair<ushort, BattleItem> itemPair in items)
                {
                    ushort mDicKey = itemPair.Value.DictionaryKey;
                    if (removeItemIndexes.Contains(mDicKey)) //削除対象アイテムなら、作らない
                    {
                        continue;
                    }
                    
                    Garvetra.Bom.Net.Battle.BattleItem item = null;
                    m_socketClient.BattleInfo.Items.TryGetValue(mDicKey, out item);

                    MapCell.Position createPos = new MapCell.Position(item.Position.X, item.Position.Y);
                    // A null result from CreateItemCell skips the item, and it gets no network
                    // info.
                    Item cItem = Item.CreateItemCell((BomType.ITEM_TYPE)item.ItemType, createPos, item.ID);

                    if (cItem == null)
                    {
                        continue;
                    }
                    cItem.SetNetInfo(new Item.NetInfo(item));
                }

                //魔法円対応
                if (0 <= m_myPlayerIndex)
                {
                    // m_myPlayerIndex is set by the join response, so before that the barrier is
                    // skipped. When the local player joined with the fire suit, the barrier event
                    // runs at that player's server cell once the stage exists.
                    BattlePlayer player = m_socketClient.BattleInfo.Players[m_myPlayerIndex];
                    if (player.JoinParams.UseFireSuit)
                    {
                        BarrierThroughEvent.Execute(m_myPlayerIndex, new MapCell.Position(player.CellPosition.X, player.CellPosition.Y));
                    }
                }

                //ポップイベント削除
                MainBackGround mainBackGround = commonworkclass.MainBackGround;
                // The pop event is deactivated. Unity's GetComponentInChildren skips inactive
                // objects by default, so later lookups such as those in Task_InitializePlayer and
                // Task_InitializeStage find no pop event.
                PlayerPopEvent popEvent = mainBackGround.GetComponentInChildren<PlayerPopEvent>();
                if (popEvent != null)
                {
                    popEvent.gameObject.SetActive(false);
                }

                IList<GameUnit> allHatenaEvents = commonworkclass.UnitContainer.GetTypeListFilter<HatenaItemEvent>(BomType.UNIT_TYPE.EVENT);
                // Only the first Hatena event is reset.
                if (0 < allHatenaEvents.Count)
                {
                    HatenaItemEvent hatenaEvent = (HatenaItemEvent)allHatenaEvents[0];
                    hatenaEvent.ResetBlockItemHatena();
                }

                // Follow-up work is queued behind this task: UI setup, a one-time player sync with
                // positions (a null parameter means move), the load check, and the status refresh,
                // which stays queued in its own category.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_InitializeUI), null, false);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SyncPlayer), null, false);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CheckLoadSuccess), null, false);

                m_taskManager.Add((int)TASK_TYPE.UPDATE_PLAYER_STATUS, new TaskManager.Task(Task_UpdatePlayerStatus), null, false);
                // syncStage tells GetConnectInfo callers that the stage now comes from the server.
                m_connectInfo.syncStage = true;
                return true;
            }
        }


        /// <summary>ステージ同期Task（途中参加者用）</summary>
        private bool Task_SyncAll(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Rebuilds the whole stage from the server's BattleInfo under the socket client's
            // LockObject, not this manager's lock. Unlike Task_CreateStage it also rebuilds bombs,
            // does not skip ID 0 drop items, does not empty block contents before assigning drops,
            // and queues only a player sync.
            lock (m_socketClient.LockObject)
            {

                Dictionary<ushort, Garvetra.Bom.Net.Battle.BattleItem> items = m_socketClient.BattleInfo.Items;
                Dictionary<ushort, Garvetra.Bom.Net.Battle.SoftBlock> softBlocks = m_socketClient.BattleInfo.SoftBlocks;
                Dictionary<ushort, Garvetra.Bom.Net.Battle.Bomb> bombs = m_socketClient.BattleInfo.Bombs;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                // When a Hatena event exists, every ground item below is created as a HATENA item
                // that carries the real type and parameters inside it.
                IList<GameUnit> hatenaEvents = commonworkclass.UnitContainer.GetTypeListFilter<HatenaItemEvent>(BomType.UNIT_TYPE.EVENT);

                //ブロック・アイテム削除
                IList<GameUnit> allSoftBlock = commonworkclass.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
                IList<GameUnit> allItem = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                IList<GameUnit> allBomb = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                foreach (GameUnit unit in allSoftBlock)
                {
                    unit.DestroyUnitGameObject();
                }

                foreach (GameUnit unit in allItem)
                {
                    unit.DestroyUnitGameObject();
                }

                // Bombs are destroyed too, because the server's Bombs list replaces them below.
                foreach (GameUnit unit in allBomb)
                {
                    unit.DestroyUnitGameObject();
                }

                SoftBlock blockPrefab = null;
                IList<GameUnit> softBlockPopEvents = commonworkclass.UnitContainer.GetTypeListFilter<BlockPopEvent>(BomType.UNIT_TYPE.EVENT);
                foreach (BlockPopEvent popEvnet in softBlockPopEvents)
                {
                    blockPrefab = popEvnet.GetBlockPrefab<SoftBlock>();
                    if (blockPrefab != null)
                    {
                        break;
                    }
                }
                //ソフトブロック作成
                List<ushort> removeItemIndexes = new List<ushort>(softBlocks.Count);
                foreach (KeyValuePair<ushort, Garvetra.Bom.Net.Battle.SoftBlock> softBlockPair in softBlocks)
                {//受け取った数より生成して良い数は多いかもしれないので最大数だけ生成
                    ushort mDicKey = softBlockPair.Value.DictionaryKey;

                    Garvetra.Bom.Net.Battle.SoftBlock block = null;
                    m_socketClient.BattleInfo.SoftBlocks.TryGetValue(mDicKey, out block);

                    MapCell.Position createPos = new MapCell.Position(block.Position.X, block.Position.Y);
                    SoftBlock cBlock = null;
                    if (blockPrefab == null)
                    {
                        cBlock = SoftBlock.CreateBlock(1, createPos, block.ID);
                    }
                    else
                    {
                        //ソフトブロックの個性アセットがある場合はそれを生成
                        cBlock = (SoftBlock)Block.CreateBlock(blockPrefab.gameObject, createPos, block.ID);
                    }
                    cBlock.SetNetInfo(new SoftBlock.NetInfo(block));

                    BattleItem dropItemInfo = null;
                    //ドロップアイテムを一覧から探す（位置が同じアイテムを抽出）
                    foreach (KeyValuePair<ushort, Garvetra.Bom.Net.Battle.BattleItem> itemPair in m_socketClient.BattleInfo.Items)
                    {
                        if (itemPair.Value.Position.Equals(softBlockPair.Value.Position))
                        {
                            dropItemInfo = itemPair.Value;
                            break;
                        }
                    }

                    if (dropItemInfo == null)
                    {
                        //アイテムなし
                        continue;
                    }

                    cBlock.ResetItemList(dropItemInfo);
                    removeItemIndexes.Add(dropItemInfo.DictionaryKey);
                }

                //アイテム作成
                foreach (KeyValuePair<ushort, BattleItem> itemPair in items)
                {
                    ushort mDicKey = itemPair.Value.DictionaryKey;
                    if (removeItemIndexes.Contains(mDicKey)) //削除対象アイテムなら、作らない
                    {
                        continue;
                    }

                    Garvetra.Bom.Net.Battle.BattleItem item = null;
                    m_socketClient.BattleInfo.Items.TryGetValue(mDicKey, out item);

                    Item cItem = null;
                    MapCell.Position createPos = new MapCell.Position(item.Position.X, item.Position.Y);
                    if (0 < hatenaEvents.Count)
                    {
                        cItem = Item.CreateItemCell(BomType.ITEM_TYPE.HATENA, createPos, item.ID);
                        if (cItem != null && cItem is HatenaItem)
                        {
                            HatenaItem hatenaItem = (HatenaItem)cItem;
                            hatenaItem.SetItemParam(new Item.Param(item.Time, item.Value));
                            hatenaItem.SetItemType((BomType.ITEM_TYPE)item.ItemType);
                        }
                    }
                    else
                    {
                        cItem = Item.CreateItemCell((BomType.ITEM_TYPE)item.ItemType, createPos, item.ID);
                    }

                    if (cItem == null)
                    {
                        continue;
                    }
                    cItem.SetNetInfo(new Item.NetInfo(item));
                }

                if (0 < hatenaEvents.Count)
                {
                    HatenaItemEvent hatenaEvent = (HatenaItemEvent)hatenaEvents[0];
                    hatenaEvent.ResetBlockItemHatena();
                }

                //爆弾作成
                foreach (KeyValuePair<ushort, Garvetra.Bom.Net.Battle.Bomb> bPair in bombs)
                {
                    Garvetra.Bom.Net.Battle.Bomb bomb = bPair.Value;
                    Player player = GetUtility.GetPlayer(bomb.PlayerIndex);
                    if (player == null)
                    {
                        continue;
                    }

                    //爆弾のプレイヤーを作成
                    Player bombPlayer = GetUtility.GetPlayer(bomb.PlayerIndex);
                    if (bombPlayer == null)
                    {
                        continue;
                    }

                    //位置は仮入力
                    MapCell.Position mapPos = MapCell.Position.zero;

                    //爆弾のプレイヤーの力でパラメータを入力(爆発するまでの時間を算出)
                    float nowBattleTime = ((m_socketClient.ServerTime - GetBattleInfo().BattleStartTime) * 0.001f);
                    // Seconds left before the blast: the elapsed battle time minus the bomb's set
                    // time, both converted from milliseconds. With ServerTime - BattleStartTime =
                    // 30000 and SetTime 28500, 1.5 s have passed and the bomb gets EXPLOSION_TIME
                    // - 1.5. A negative result means the bomb has already exploded, so it is not
                    // created.
                    float explosionRemainTime = Bomb.EXPLOSION_TIME - (nowBattleTime - (bomb.SetTime * 0.001f));
                    if (explosionRemainTime < 0.0f)
                    {
                        //既に爆発しているはずなので生成しない
                        continue;
                    }

                    // The bomb is created at cell zero and given its net record, net ID and timer
                    // first. Its real cell is chosen by state below and applied once at the end.
                    Bomb cBomb = Bomb.CreateBomb(bombPlayer, (BomType.BOMB_TYPE)bomb.Type, mapPos);
                    cBomb.SetNetInfo(new Bomb.NetInfo(bomb));
                    cBomb.SetNetId(bomb.ID);
                    cBomb.Execute(new Bomb.Param(bomb.FireLevel, explosionRemainTime));

                    switch (bomb.State)
                    {
                        default:
                        case BombState.SET:
                            //投げも蹴りもキャッチもしていない：セットされたときと同じセリフ
                            mapPos = new MapCell.Position(bomb.Position.X, bomb.Position.Y);
                            break;

                        // A thrown bomb restarts its flight from ThrowFrom toward ThrowTo, with
                        // the direction as target minus start; from (2,2) to (5,2) that is (3,0).
                        // Grasb runs first so that Throw has a held bomb to release. Bounced bombs
                        // use BoundFrom and BoundTo the same way.
                        case BombState.THROW:
                            mapPos = new MapCell.Position(bomb.ThrowFrom.X, bomb.ThrowFrom.Y);

                            Player throwPlayer = GetUtility.GetPlayer(bomb.StateChangePlayer);
                            if (throwPlayer != null)
                            {
                                MapCell.Position target = new MapCell.Position(bomb.ThrowTo.X, bomb.ThrowTo.Y);
                                Bomb.ThrowParam throwParam = throwPlayer.GetBombThrowParam();
                                throwParam.targetCellPos = target;
                                throwParam.dir = (target - mapPos).ToVector2();

                                cBomb.Grasb();//プレイヤー側はつかんだ情報を持っていないので、あえてもたせる
                                cBomb.Throw(throwPlayer.GetBombThrowParam());
                            }
                            break;

                        case BombState.BOUND:
                            mapPos = new MapCell.Position(bomb.BoundFrom.X, bomb.BoundFrom.Y);

                            Player boundPlayer = GetUtility.GetPlayer(bomb.StateChangePlayer);
                            if (boundPlayer != null)
                            {
                                MapCell.Position target = new MapCell.Position(bomb.BoundTo.X, bomb.BoundTo.Y);
                                Bomb.ThrowParam throwParam = boundPlayer.GetBombThrowParam();
                                throwParam.targetCellPos = target;
                                throwParam.dir = (target - mapPos).ToVector2();

                                cBomb.Grasb();//プレイヤー側はつかんだ情報を持っていないので、あえてもたせる
                                cBomb.Throw(boundPlayer.GetBombThrowParam());
                            }
                            break;

                        case BombState.KICK:
                            mapPos = new MapCell.Position(bomb.Position.X, bomb.Position.Y);
                            Player kickPlayer = GetUtility.GetPlayer(bomb.StateChangePlayer);
                            if (kickPlayer != null)
                            {
                                kickPlayer.KickBomb(cBomb);//プレイヤー側はつかんだ情報を持っていないので、あえてもたせる
                            }
                            break;

                        // A caught bomb is handed to the catching player. If that player is
                        // missing, mapPos stays at cell zero.
                        case BombState.CATCH:
                            Player catchPlayer = GetUtility.GetPlayer(bomb.StateChangePlayer);
                            if (catchPlayer != null)
                            {
                                catchPlayer.GrasbBomb(cBomb);
                                mapPos = new MapCell.Position(bomb.Position.X, bomb.Position.Y);
                            }
                            break;
                    }

                    // Whichever state branch ran, the chosen cell is applied once here, after any
                    // Throw or KickBomb.
                    cBomb.SetBombPosition(mapPos, true);
                }

                // The player sync is queued with false, so statuses are refreshed but players keep
                // their current positions.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SyncPlayer), false, false);

                // Resumes the players and bombs that Task_SendAllSync paused.
                SyncUnitPause(false);
                return true;
            }
        }


        /// <summary>マップアイテムの変化通知Task</summary>
        private bool Task_ChangeMapItem(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<MapItemChangeCommand>)tParam;

                //その位置にあるものを削除する
                Map map = BomGameEngine.GetCommonWork().Map;

                Garvetra.Bom.Net.Battle.BattleItem battleItem = null;
                // The item is looked up in the socket client's Items by the command's key. If it
                // is not there, the task ends without retrying.
                m_socketClient.BattleInfo.Items.TryGetValue(args.Command.Item.DictionaryKey, out battleItem);
                if (battleItem == null)
                {
                    return true;
                }

                MapCell replaceCell = map.GetCell(new MapCell.Position(battleItem.Position.X, battleItem.Position.Y));
                if (replaceCell == null)
                {
                    return true;
                }

                // A soft block on the cell takes the item as its new contents. Otherwise any item
                // on the cell is destroyed and replaced by a new one built from the server record.
                SoftBlock block = replaceCell.GetUnit<SoftBlock>(0);
                if (block != null)
                {
                    //ブロックの中身変更
                    block.ResetItemList(battleItem);
                    return true;
                }

                Item item = replaceCell.GetUnit<Item>(0);
                if (item != null)
                {
                    item.DestroyUnitGameObject();
                }

                Item receiveItem = Item.CreateItemCell((BomType.ITEM_TYPE)battleItem.ItemType, replaceCell.GetPosition(), battleItem.ID);
                receiveItem.SetNetInfo(new Item.NetInfo(battleItem));

                return true;
            }
        }


        /// <summary>ワープTask</summary>
        private bool Task_Warp(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            return true;
        }


        /// <summary>階層扉モーションの変更結果Task</summary>
        private bool Task_MoveObject(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                var args = (SocketReceiveEventArgs<MoveObjectCommand>)tParam;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                // Each object is matched by unit type and net ID against this client's units;
                // objects with no local unit are skipped.
                foreach (MoveObject netMoveObject in args.Command.Objects)
                {
                    IList<GameUnit> units = commonworkclass.UnitContainer.GetTypeList((BomType.UNIT_TYPE)netMoveObject.UnitType);
                    int moveObjID = netMoveObject.ID;
                    GameUnit changeUnit = null;

                    foreach (GameUnit unit in units)
                    {
                        if (unit.GetNetId() != moveObjID)
                        { //ID検索
                            continue;
                        }
                        changeUnit = unit;
                        break;
                    }

                    if (changeUnit == null)
                    {
                        //持っていないので送信スルー
                        continue;
                    }

                    // The local player's own position is never taken from these messages.
                    if (commonworkclass.Player == changeUnit)
                    {//自分
                        continue;
                    }

                    // Map-bound units are removed from the map and added back, so their map
                    // registration is redone before the new core position is set.
                    if (changeUnit is MapGameUnit)
                    {
                        commonworkclass.Map.RemoveElementAll(changeUnit,null);
                        commonworkclass.Map.AddElement(changeUnit);
                    }
                    changeUnit.SetCorePosition(new Vector2(netMoveObject.RawPosition.X, netMoveObject.RawPosition.Y));
                    changeUnit.SetNetMoveObject(netMoveObject);
                    // The loop ends after the first object it applies, so later entries in the
                    // same command are not processed by this run.
                    break;
                }
                return true;
            }
        }


        /// <summary>アイテム・ブロック撤去Task</summary>
        private bool Task_RemoveObject(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<ObjectRemoveCommand>)tParam;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                List<Garvetra.Bom.Net.Battle.SoftBlock> softBlocks = args.Command.SoftBlocks;

                // Each listed block is found by net ID. RemoveType 1 applies one point of damage
                // through SetDamage; any other value destroys the block object at once.
                if (0 < softBlocks.Count)
                {
                    IList<GameUnit> blocks = commonworkclass.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
                    foreach (Garvetra.Bom.Net.Battle.SoftBlock removeBlock in softBlocks)
                    {
                        foreach (SoftBlock block in blocks)
                        {
                            if (block.GetNetId() != removeBlock.ID)
                            {
                                continue;
                            }

                            byte type = removeBlock.RemoveType;
                            switch (type)
                            {
                                default:
                                    block.DestroyUnitGameObject();
                                    break;
                                case 1:
                                    block.SetDamage(null, 1);
                                    break;
                            }
                            break;
                        }
                    }
                }

                List<BattleItem> items = args.Command.Items;

                if (0 < items.Count)
                {
                    IList<GameUnit> setItems = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                    // Items are removed with Lost. RemoveType 1 adds the extra true flag, the
                    // animated form that SendDestroy requests.
                    foreach (BattleItem removeItem in items)
                    {

                        foreach (Item item in setItems)
                        {
                            if (item.GetNetId() != removeItem.ID)
                            { //ID検索
                                continue;
                            }

                            byte type = removeItem.RemoveType;
                            switch (type)
                            {
                                default:
                                    item.Lost(false, Vector2.zero);
                                    break;
                                case 1:
                                    item.Lost(false, Vector2.zero, true);
                                    break;
                            }
                            break;
                        }

                        //まだソフトブロック持ってる場合も枯らしておかないと行けない
                        IList<GameUnit> allBlocks = commonworkclass.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);

                        // The removed item's ID is also cleared from the first block that still
                        // holds it as contents, so that block no longer carries the item.
                        foreach (SoftBlock block in allBlocks)
                        {
                            Item.NetInfo dropItem = block.GetDropItemNetInfo();//もってなければnullが入る

                            if (dropItem.itemInfo == null || dropItem.itemInfo.ID != removeItem.ID)
                            {//同じIDのアイテムでなければ処理を次に移す
                                continue;
                            }

                            Garvetra.Bom.Net.Battle.BattleItem deleteItem = null;
                            block.ResetItemList(deleteItem);
                            break;
                        }
                    }
                }

                List<Garvetra.Bom.Net.Battle.Bomb> bombs = args.Command.Bombs;

                if (0 < bombs.Count)
                {
                    // Bombs are destroyed whatever their RemoveType.
                    IList<GameUnit> setBombs = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
                    foreach (Garvetra.Bom.Net.Battle.Bomb removeBom in bombs)
                    {

                        foreach (Bomb bomb in setBombs)
                        {
                            if (bomb.GetNetId() != removeBom.ID)
                            { //ID検索
                                continue;
                            }
                            bomb.DestroyUnitGameObject();
                            break;
                        }
                    }
                }

                return true;
            }
        }


        /// <summary>プレイヤー情報同期Task </summary>
        private bool Task_SyncPlayer(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                bool moveSync = true;
                // A null parameter, as queued by Task_CreateStage, means positions are synced.
                // Task_SyncAll and Task_DethPlayer pass false to keep the current positions.
                if (tParam != null)
                {
                    moveSync = (bool)tParam;
                }

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();
                IList<GameUnit> allPlayers = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);

                foreach (Player player in allPlayers)
                {
                    // BattleInfo.Players is indexed by player number, so each player's number has
                    // to be a valid index in that list.
                    BattlePlayer battlePlayer = m_socketClient.BattleInfo.Players[player.GetPlayerNo()];
                    if (moveSync)
                    {//ゲーム開始でないと動かさないパターンは動きを同期しない
                        // The transform's z is kept, so only x and y come from the server.
                        player.SetCorePosition(new Vector3(battlePlayer.Position.X, battlePlayer.Position.Y, player.transform.position.z));
                    }

                    PlayerStatus status = battlePlayer.Status;
                    player.InitializeBaseStatus(status.FireLevel, status.SpeedLevel, status.BombLevel);

                    //アクション
                    if (battlePlayer.IsDead)
                    {
                        // A player the server reports dead gets the BARRIER control switched on.
                        // Task_Recover is where it is switched off.
                        player.ControlSwitch((int)Player.CTRL_TYPE.BARRIER, true);
                    }

                    //star
                    player.GetStatusData().star = battlePlayer.Status.Star;
                }//end:foreach
                return true;
            }
        }

        /// <summary>プレイヤー状態更新Task</summary>
        private bool Task_UpdatePlayerStatus(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                // Always returns false, so it stays queued in UPDATE_PLAYER_STATUS and runs on
                // every pass until all tasks are removed by Connect, DisConnect or a failed load
                // check.
                CommonWork commonworkclass = BomGameEngine.GetCommonWork();
                IList<GameUnit> allPlayers = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                // The overlap correction applies only before play, in READY_WAIT or START_WAIT.
                bool isWaitStart = m_connectInfo.connectState == CONNECT_STATE.START_WAIT || m_connectInfo.connectState == CONNECT_STATE.READY_WAIT;

                foreach (Player player in allPlayers)
                {
                    if (player == null)
                    {
                        continue;
                    }

                    int playerNo = player.GetPlayerNo();
                    // Player numbers outside BattleInfo.Players are skipped instead of indexing
                    // past the list.
                    if (playerNo < 0 || m_socketClient.BattleInfo.Players.Count <= playerNo)
                    {
                        continue;
                    }

                    BattlePlayer battlePlayer = m_socketClient.BattleInfo.Players[playerNo];
                    if (isWaitStart)
                    {//開始待ちの間は同じマスに重なったプレイヤーをサーバーの位置に戻す
                        // If any other player shares this player's cell, this player is put back
                        // at its server position. For players 0 and 1 both on cell (2,3), each one
                        // is moved back on its own turn in the outer loop.
                        foreach (Player other in allPlayers)
                        {
                            if (other == player)
                            {
                                continue;
                            }

                            if (other.GetCellPosition() == player.GetCellPosition())
                            {
                                player.SetCorePosition(new Vector3(battlePlayer.Position.X, battlePlayer.Position.Y, player.transform.position.z));
                            }
                        }
                    }

                    PlayerStatus status = battlePlayer.Status;
                    player.InitializeBaseStatus(status.FireLevel, status.SpeedLevel, status.BombLevel);

                    //アクション
                    if (battlePlayer.IsDead)
                    {
                        player.ControlSwitch((int)Player.CTRL_TYPE.BARRIER, true);
                    }

                    //star
                    player.GetStatusData().star = battlePlayer.Status.Star;
                }
                return false;
            }
        }

        /// <summary>ロード成功判定Task</summary>
        private bool Task_CheckLoadSuccess(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                bool success = true;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();
                if (commonworkclass == null)
                {
                    success = false;
                }

                IList<GameUnit> allPlayer = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                // The load counts as failed when the local player count differs from the server's
                // list.
                if (GetBattleInfo().Players == null || allPlayer.Count != GetBattleInfo().Players.Count)
                {
                    success = false;
                }

                if (success == true)
                {
                    IList<GameUnit> allSoftBlock = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK);
                    IList<GameUnit> allItem = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                    // Blocks of every kind plus items must total at least 20, and the map, main
                    // background and clear check event must all exist. For example, 15 blocks and
                    // 4 items give 19 and fail.
                    int AllCount = (allSoftBlock.Count + allItem.Count);

                    success = ((commonworkclass.Map != null && 
                                commonworkclass.MainBackGround != null &&
                                commonworkclass.ClearCheckEvent != null &&
                                20 <= AllCount));
                }
                
                // A failed load is final: the state becomes ERROR with the load message, the
                // budget is zeroed and every queued task is removed, including the status refresh
                // and the watchers.
                if (success == false)
                {//ロードデータが正常に取得できなかった
                    m_connectInfo.connectState = CONNECT_STATE.ERROR;
                    m_connectInfo.errorMessage = GetLoadErrorMessage();
                    m_connectInfo.retryConnectCount = 0;

                    //Taskをすべて処理を中止する
                    m_taskManager.RemoveAll();
                    return true;
                }

                // Returns true in both cases, so the check runs once each time it is queued.
                return true;
            }
        }

        /// <summary>
        /// Queued when joining during BATTLING. The state is already GAME, where SendReady would
        /// refuse, so Ready is sent here directly, without the READY_WAIT check or the lock.
        /// </summary>
        private bool Task_SendReady(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            m_socketClient.Ready();
            BomGameEngine.GetCommonWork().SaveData.PreGameStart();
            return true;
        }

        /// <summary>タイマー開始Task</summary>
        private bool Task_StartTimer(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var timer = BomGameEngine.GetCommonWork().GameTimer;
                // With no server time, the timer starts from its reset value.
                if (tParam == null)
                {//サーバタイムがもらえなければ１から起動
                    timer.ResetTimer();
                    timer.StartTimer();
                    return true;
                }
                
                long serverTime = (long)tParam;
                // The value passed to ResetTimer is the seconds elapsed since BattleStartTime: a
                // server time of 65000 and a start of 5000 give 60.0.
                float remainBattleTime = ((serverTime - GetBattleInfo().BattleStartTime) * 0.001f);

                timer.ResetTimer(remainBattleTime);
                timer.StartTimer();
                return true;
            }
        }


        /// <summary>プレイヤー移動情報変更Task</summary>
        private bool Task_MovePlayer(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<MoveKeyChangeCommand>)tParam;
                sbyte playerIdx = args.Command.PlayerIndex;
                MoveKeys keys = args.Command.Keys;
                CharacterPosition pos = args.Command.Position;

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();
                Player player = null;

                // Only SubPlayer is searched, so the local player is never moved by this task and
                // unknown numbers are ignored.
                foreach (Player tPlayer in commonworkclass.SubPlayer)
                {
                    if (tPlayer.GetPlayerNo() != playerIdx)
                    { //プレイヤー番号で検索
                        continue;
                    }
                    player = tPlayer;
                    break;
                }

                if (player == null)
                {
                    return true;
                }

                // The player is snapped to the sender's reported position, with z 0, before the
                // key is applied.
                player.SetCorePosition(new Vector3(pos.X, pos.Y, 0.0f));

                BomType.DIR_TYPE dir = BomType.DIR_TYPE.NON;
                bool isMove = false;
                // EMPTY or any other key switches direction control off with DIR_TYPE.NON.
                switch (keys)
                {
                    case MoveKeys.LEFT:
                        isMove = true;
                        dir = BomType.DIR_TYPE.LEFT;
                        break;
                    case MoveKeys.RIGHT:
                        isMove = true;
                        dir = BomType.DIR_TYPE.RIGHT;
                        break;
                    case MoveKeys.UP:
                        isMove = true;
                        dir = BomType.DIR_TYPE.UP;
                        break;
                    case MoveKeys.DOWN:
                        isMove = true;
                        dir = BomType.DIR_TYPE.DOWN;
                        break;
                }

                player.ControlSwitch((int)Player.CTRL_TYPE.DIRECTION, isMove, (int)dir);
                return true;
            }
        }

        /// <summary>プレイヤー生き返りTask</summary>
        private bool Task_Recover(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<RecoverCommand>)tParam;
                sbyte playerIdx = args.Command.PlayerIndex;

                Player player = GetUtility.GetPlayer(playerIdx);
                if (player == null)
                {
                    return true;
                }

                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                // The death barrier is switched off before RECOVER runs.
                player.ControlSwitch((int)Player.CTRL_TYPE.BARRIER, false);
                player.Control((int)Player.CTRL_TYPE.RECOVER);

                //魔法円で復活しました場合、そのパラメータをもらしておく
                float param = (float)commonworkclass.GameTimer.GetNowTime() - (args.Command.Player.Status.BarrierStartTime / 1000.0f);
                if (param < 0.0f)
                {
                    param = 0.0f;
                }
                var barrierDefault = new Item.Param(BomType.ITEM_TYPE.BARRIER);
                var barrierParam = new Item.Param(barrierDefault.time - param, 1);
                player.SetItem(BomType.ITEM_TYPE.BARRIER, barrierParam, false);
                return true;
            }
        }

        /// <summary>プレイヤー死亡Task</summary>
        private bool Task_DethPlayer(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<DeathCommand>)tParam;
                sbyte playerNo = args.Command.PlayerIndex;

                Player player = GetUtility.GetPlayer(playerNo);
                if (player == null)
                {
                    return true;
                }

                CommonWork cCommonWork = BomGameEngine.GetCommonWork();

                // The player is moved to the server's position for it before DETH runs.
                player.SetCorePosition(new Vector3(args.Command.Player.Position.X, args.Command.Player.Position.Y, player.transform.position.z));

                player.Control((int)Player.CTRL_TYPE.DETH);

                //決着がついた場合は消す
                if (cCommonWork.ClearCheckEvent.GetRuleType() == ClearCheckEvent.RULE_TYPE.TIME)
                {
                    // Under the TIME rule the dead player is erased with 3.0 as the first
                    // argument. Under other rules the player stays, and a sync that does not move
                    // players is queued.
                    player.ErasePlayer(3.0f, false);
                }
                else {
                    //ランクが変わっているかもしれないので状態を更新しておく
                    m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SyncPlayer), false, false);
                }
                return true;
            }
        }

        /// <summary>アイテムを拾ったTask</summary>
        private bool Task_GetItem(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<ItemGetCommand>)tParam;
                // The item is matched by the command's item ID against each local item's net ID. A
                // missing player ends the task.
                int mDicKey = args.Command.Item.ID;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);
                if (player == null)
                {
                    return true;
                }

                IList<GameUnit> items = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);

                foreach (Item item in items)
                {
                    if (item.GetNetId() != mDicKey)
                    { //IDで検索
                        continue;
                    }

                    // Time arrives in milliseconds and is divided by 1000, so 8000 becomes 8.0.
                    item.SetItemParam(new Item.Param(args.Command.Item.Time / 1000.0f, args.Command.Item.Value));
                    item.ExecutePlayerGetItem(player);

                    break;
                }
                return true;
            }
        }


        /// <summary>アイテムを投げたTask</summary>
        private bool Task_ThrowItem(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<ItemThrowCommand>)tParam;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);
                // Without a player, items already lying on the map are flung. TargetItems and
                // LandPositions are read by the same index, so both lists must be the same length.
                if (player == null)
                {
                    //プレイヤーがいない場合はユニット次第で処理を行う
                    int itemCount = args.Command.TargetItems.Count;
                    IList<GameUnit> setItems = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                    for (int i = 0; i < itemCount; i++)
                    {
                        Garvetra.Bom.Net.Battle.BattleItem item = args.Command.TargetItems[i];
                        Garvetra.Bom.Net.Battle.CellPosition targetPos = args.Command.LandPositions[i];

                        foreach (Item mapItem in setItems)
                        {
                            if (item == null || item.ID == 0)
                            { //個性できて、音の数はしっかり同じだが一部がバグ両方に含んでしまっているかも知れないため、対処
                                continue;
                            }

                            if (mapItem.GetNetId() != item.ID)
                            { //ID検索
                                continue;
                            }
                            MapCell.Position cellPos = new MapCell.Position(targetPos.X, targetPos.Y);

                            // Every flung item uses the same fixed throw arguments as a failed
                            // bounce in Task_BoundItem.
                            mapItem.Throw(cellPos, 0.5f, 2, 0.5f);
                            break;
                        }
                    }
                }
                else
                {//プレイヤーが投げた場合はプレイヤーの持ちものを削ればいい
                    // With a player, each item leaves that player's held items through LostItem,
                    // with AddTime converted from milliseconds and the item's own cell as the drop
                    // target.
                    foreach (Garvetra.Bom.Net.Battle.BattleItem item in args.Command.TargetItems)
                    {
                        if (item == null || item.ID == 0)
                        { //個性できて、音の数はしっかり同じだが一部がバグ両方に含んでしまっているかも知れないため、対処
                            continue;
                        }

                        //PlayerClass から LostItem(); と同じ
                        player.LostItem((BomType.ITEM_TYPE)item.ItemType, new Item.Param(item.AddTime * 0.001f, item.Value), new MapCell.Position(item.Position.X, item.Position.Y), new Item.NetInfo(item));
                    }
                }
                return true;
            }
        }


        /// <summary>アイテムを跳ねかえしたTask</summary>
        private bool Task_BoundItem(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<ItemBoundCommand>)tParam;

                // TargetItems, LandPositions, NextPositions and Results are read by the same
                // index, so all four must be at least as long as TargetItems.
                int itemCount = args.Command.TargetItems.Count;
                IList<GameUnit> setItems = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                for (int i = 0; i < itemCount; i++)
                {
                    Garvetra.Bom.Net.Battle.BattleItem item = args.Command.TargetItems[i];
                    Garvetra.Bom.Net.Battle.CellPosition landPos = args.Command.LandPositions[i];
                    Garvetra.Bom.Net.Battle.CellPosition nextPos = args.Command.NextPositions[i];
                    Garvetra.Bom.Net.Battle.ResultCode result = args.Command.Results[i];

                    foreach (Item mapItem in setItems)
                    {
                        if (mapItem.GetNetId() != item.ID)
                        { //ID検索
                            continue;
                        }
                        MapCell.Position landCellPos = new MapCell.Position(landPos.X, landPos.Y);
                        MapCell.Position nextCellPos = new MapCell.Position(nextPos.X, nextPos.Y);

                        // Each matched item is unpaused first. On SUCCESS it stays on the landing
                        // cell; otherwise it lands and is then thrown on toward the next cell.
                        mapItem.SetPause(false);
                        if (result == ResultCode.SUCCESS)
                        {
                            mapItem.SetItemPosition(landCellPos);
                            mapItem.SetNetInfo(new Item.NetInfo(item));
                        }
                        else
                        {
                            mapItem.SetItemPosition(landCellPos);
                            mapItem.SetNetInfo(new Item.NetInfo(item));
                            mapItem.Throw(nextCellPos, 0.5f, 2, 0.5f);
                        }
                        break;
                    }
                }

                return true;
            }
        }

        /// <summary>疑似爆弾削除Task</summary>
        private bool Task_DeleteGhostBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombSetCommand>)tParam;
                IList<GameUnit> allBombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                MapCell.Position setPosition = new MapCell.Position(args.Command.Bomb.Position.X, args.Command.Bomb.Position.Y);
                // Removes every ghost on the requested cell, as placed by SendBomb. Real bombs on
                // that cell stay.
                foreach (Bomb bomb in allBombs)
                {
                    if (!bomb.IsGhost())
                    {
                        continue;
                    }

                    if (bomb.GetCellPosition() != setPosition)
                    {
                        continue;
                    }

                    //このセル位置にGhostはセットされているので、打ち消す
                    bomb.DestroyUnitGameObject();
                }

                return true;
            }
        }


        /// <summary>爆弾セットTask</summary>
        private bool Task_SetBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombSetCommand>)tParam;
                CommonWork commonworkclass = BomGameEngine.GetCommonWork();

                //ghostを削除する
                MapCell.Position setPosition = new MapCell.Position(args.Command.Bomb.Position.X, args.Command.Bomb.Position.Y);
                IList<GameUnit> allBombs = commonworkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                // Ghosts on the cell are removed first, so the real bomb created below replaces
                // the placeholder from SendBomb.
                foreach (Bomb ghost in allBombs)
                {
                    if (!ghost.IsGhost())
                    {
                        continue;
                    }

                    if (ghost.GetCellPosition() != setPosition)
                    {
                        continue;
                    }

                    //このセル位置にGhostはセットされているので、打ち消す
                    ghost.DestroyUnitGameObject();
                }

                sbyte playerIdx = args.Command.Bomb.PlayerIndex;
                sbyte type = args.Command.Bomb.Type;
                int setTime = args.Command.Bomb.SetTime;

                // The bomb's fire level comes from this server entry for the setting player, read
                // by the command's player index.
                BattlePlayer battlePlayerInfo = m_socketClient.BattleInfo.Players[(int)playerIdx];

                if (commonworkclass.Map == null)
                {
                    return true;
                }

                Player player = GetUtility.GetPlayer(playerIdx);
                if (player == null)
                {
                    return true;
                }

                Bomb bomb = Bomb.CreateBomb(player, (BomType.BOMB_TYPE)type, setPosition);
                if (bomb == null)
                {
                    //自分がもっている爆弾ではなかった（既にサーバからは消されているのでスルーするだけ）
                    return true;
                }

                float nowBattleTime = ((m_socketClient.ServerTime - GetBattleInfo().BattleStartTime) * 0.001f);
                float explosionRemainTime = Bomb.EXPLOSION_TIME - (nowBattleTime - (setTime * 0.001f));

                // The remaining time is kept only between 80% and 100% of EXPLOSION_TIME; anything
                // above or below becomes the full EXPLOSION_TIME. If 10% of the fuse has passed
                // the bomb keeps 90%, but if half has passed it gets the full time again. A
                // negative elapsed time also gives the full time.
                if (Bomb.EXPLOSION_TIME < explosionRemainTime)
                {
                    explosionRemainTime = Bomb.EXPLOSION_TIME;
                }
                else if (explosionRemainTime < Bomb.EXPLOSION_TIME * 0.8f)
                {
                    explosionRemainTime = Bomb.EXPLOSION_TIME;
                }

                bomb.Execute(new Bomb.Param(battlePlayerInfo.Status.FireLevel, explosionRemainTime));

                Garvetra.Bom.Net.Battle.Bomb receivBomb = null;
                // If the server has no record for this bomb ID, the bomb stays without network
                // info and net ID.
                m_socketClient.BattleInfo.Bombs.TryGetValue(args.Command.Bomb.ID, out receivBomb);
                if (receivBomb == null)
                {
                    return true;
                }
                bomb.SetNetInfo(new Bomb.NetInfo(receivBomb));
                bomb.SetNetId(receivBomb.ID);
                return true;
            }
        }


        /// <summary>爆弾爆発Task</summary>
        private bool Task_BombExplosion(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombBlastCommand>)tParam;
                IList<GameUnit> allBombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                // For each blasted bomb, every local bomb with that net ID is moved to the
                // server's cell if needed and exploded with the server's fire level. The inner
                // loop does not stop at the first match.
                foreach (Garvetra.Bom.Net.Battle.Bomb dBomb in args.Command.BlastBombs)
                {
                    ushort dicKey = dBomb.ID;

                    foreach (Bomb bomb in allBombs)
                    {
                        if (bomb.GetNetId() != dicKey)
                        { //IDで検索
                            continue;
                        }

                        //位置ずれしていたら強制移動(これが実現できると押して動いている爆弾があっても、爆発先がずれなくなる)
                        MapCell.Position bombPosition = bomb.GetCellPosition();
                        if (bombPosition.x != dBomb.Position.X || bombPosition.y != dBomb.Position.Y)
                        {
                            bomb.SetBombPosition(new MapCell.Position(dBomb.Position.X, dBomb.Position.Y), true);
                        }

                        bomb.Explosion(dBomb.FireLevel, false);
                    }
                }
                return true;
            }
        }


        /// <summary>爆弾キャッチTask</summary>
        private bool Task_CatchBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombCatchCommand>)tParam;
                // The bomb is matched by net ID and handed to the player named in the command. For
                // this client's own catch, the response handler has already put the local player
                // number there.
                int mDicKey = args.Command.Bomb.ID;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);

                IList<GameUnit> bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                foreach (GameUnit unit in bombs)
                {
                    if (unit.GetNetId() != mDicKey)
                    { //IDで検索
                        continue;
                    }

                    player.GrasbBomb((Bomb)unit);
                    break;
                }
                return true;

            }
        }


        /// <summary>爆弾を投げたTask</summary>
        private bool Task_ThrowBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {
                var args = (SocketReceiveEventArgs<BombThrowCommand>)tParam;
                int bombDicKey = args.Command.Bomb.ID;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);

                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();

                IList<GameUnit> bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
                foreach (GameUnit unit in bombs)
                {
                    if (unit.GetNetId() != bombDicKey)
                    { //BombIDで検索
                        continue;
                    }

                    // The player is snapped to the center of the throw cell when standing
                    // elsewhere, then throws along the normalized landing direction. From (2,2) to
                    // (5,2) the direction is (3,0), normalized to (1,0).
                    MapCell.Position throwCellPos = new MapCell.Position(args.Command.ThrowPosition.X, args.Command.ThrowPosition.Y);
                    MapCell.Position landCellPos = new MapCell.Position(args.Command.LandPosition.X, args.Command.LandPosition.Y);
                    MapCell.Position dirCellPos = landCellPos - throwCellPos;

                    if(player.GetCellPosition() != throwCellPos)
                    {//位置ずれしていたら強制移動
                        player.SetCorePosition(commonWorkclass.Map.GetCellCenterWorldPos(throwCellPos));
                    }
                    player.ThrowBomb(new Vector2(dirCellPos.x,dirCellPos.y).normalized);
                    break;
                }
                return true;
            }
        }


        /// <summary>爆弾を弾いたTask</summary>
        private bool Task_BoundBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombBoundCommand>)tParam;
                int mDicKey = args.Command.Bomb.ID;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);

                IList<GameUnit> bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                foreach (Bomb unit in bombs)
                {
                    if (unit.GetNetId() != mDicKey)
                    { //IDで検索
                        continue;
                    }

                    MapCell.Position landCellPos = new MapCell.Position(args.Command.LandPosition.X, args.Command.LandPosition.Y);
                    MapCell.Position nextCellPos = new MapCell.Position(args.Command.NextPosition.X, args.Command.NextPosition.Y);
                    MapCell.Position dirCellPos = nextCellPos - landCellPos;

                    // Unpauses the bomb that SendBombBound paused.
                    unit.SetPause(false);
                    // SUCCESS places the bomb on the landing cell. Otherwise the bounce continues:
                    // the direction is next minus land, and the target is one normalized step from
                    // the landing cell. Land (4,4) and next (4,6) give direction (0,2) and target
                    // (4,5).
                    if (args.Command.Result == ResultCode.SUCCESS)
                    {
                        unit.SetBombPosition(landCellPos, true);
                    }
                    else
                    {
                        Bomb.ThrowParam throwParam = player.GetBombThrowParam();
                        throwParam.dir = dirCellPos.ToVector2();
                        throwParam.targetCellPos = landCellPos + new Vector2(dirCellPos.x, dirCellPos.y).normalized;

                        unit.SetBombPosition(landCellPos, true);
                        unit.Grasb();
                        unit.Throw(throwParam);
                    }
                    break;
                }
                return true;
            }
        }


        /// <summary>爆弾キックTask</summary>
        private bool Task_KickBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombKickCommand>)tParam;
                int mDicKey = args.Command.Bomb.ID;

                Player player = GetUtility.GetPlayer(args.Command.PlayerIndex);

                IList<GameUnit> bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                foreach (Bomb unit in bombs)
                {
                    if (unit.GetNetId() != mDicKey)
                    { //IDで検索
                        continue;
                    }

                    Vector2 dir = new Vector2(args.Command.Direction.X, args.Command.Direction.Y);
                    // A bomb already moving from a kick keeps its kick parameters with the new
                    // direction and is moved to the server's cell first. A resting bomb is kicked
                    // by the player named in the command.
                    if (unit.IsKick())
                    {
                        Bomb.KickParam kickParam = unit.GetNowKickParam();
                        kickParam.dir = dir;

                        unit.SetBombPosition(new MapCell.Position(args.Command.Bomb.Position.X, args.Command.Bomb.Position.Y), false);
                        unit.Kick(kickParam);
                    }
                    else
                    {
                        player.KickBomb(unit, dir);
                    }
                    break;
                }
                return true;
            }
        }


        /// <summary>爆弾のキック停止TaskT</summary>
        private bool Task_StopKickBomb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<BombStopCommand>)tParam;
                CommonWork commonWorkclass = BomGameEngine.GetCommonWork();
                int mDicKey = args.Command.Bomb.ID;

                IList<GameUnit> bombs = commonWorkclass.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);

                foreach (Bomb unit in bombs)
                {
                    if (unit.GetNetId() != mDicKey)
                    { //IDで検索
                        continue;
                    }

                    MapCell.Position stopCellPos = new MapCell.Position(args.Command.StopPosition.X, args.Command.StopPosition.Y);
                    // The bomb is placed on the server's stop cell, which ends the kick on this
                    // client.
                    unit.SetBombPosition(stopCellPos, false);
                    break;
                }
                return true;
            }
        }


        /// <summary>スタンTask</summary>
        private bool Task_Stun(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<StunCommand>)tParam;

                Player player = GetUtility.GetPlayer(args.Command.Player.Index);
                if (player != null)
                {
                    player.Control((int)Player.CTRL_TYPE.STUN);
                }
            }
            return true;
        }


        /// <summary>ドクロを渡したTask</summary>
        private bool Task_SkulTrans(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<SkulTransCommand>)tParam;

                Player fromPlayer = GetUtility.GetPlayer(args.Command.FromPlayer.Index);
                if (fromPlayer == null)
                {
                    return true;
                }

                // The receiver gets the skull with the sender's current remaining skull time, so
                // passing it on does not restart its timer.
                float nowTime = fromPlayer.GetSkulTime();
                Player toPlayer = GetUtility.GetPlayer(args.Command.ToPlayer.Index);
                if (toPlayer == null)
                {
                    return true;
                }

                toPlayer.SetItem(BomType.ITEM_TYPE.SKUL, new Item.Param(nowTime, 1), true);
                return true;
            }
        }


        /// <summary>カギを渡したTask</summary>
        private bool Task_KeyTrans(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<KeyTakeCommand>)tParam;
                
                Player fromPlayer = GetUtility.GetPlayer(args.Command.FromPlayer.Index);
                if (fromPlayer == null)
                {
                    return true;
                }

                Player toPlayer = GetUtility.GetPlayer(args.Command.ToPlayer.Index);
                if (toPlayer == null)
                {
                    return true;
                }
                // KEY is tried before KEY_SKUL, and only the first type the sender holds moves,
                // together with its network info.
                BomType.ITEM_TYPE[] keyTypes = {
                    BomType.ITEM_TYPE.KEY,
                    BomType.ITEM_TYPE.KEY_SKUL,
                    };

                foreach (BomType.ITEM_TYPE type in keyTypes)
                {
                    if (fromPlayer.GetDropItemNum(type) == 0)
                    {
                        //持っていないアイテム
                        continue;
                    }

                    Player.DropItemInfo data = fromPlayer.GetDropInfo(type, 0);
                    if (data.type != type)
                    {//持っていないアイテム
                        continue;
                    }

                    fromPlayer.LostItem(type, new Item.Param(), MapCell.Position.minus, new Item.NetInfo());
                    toPlayer.SetItem(type, new Item.Param(), true, data.netInfo);
                    break;
                }

                // After the loop a plain KEY is also taken from the sender and given to the
                // receiver, in addition to whatever the loop moved.
                fromPlayer.LostItem(BomType.ITEM_TYPE.KEY, new Item.Param(), MapCell.Position.minus, new Item.NetInfo());
                toPlayer.SetItem(BomType.ITEM_TYPE.KEY, new Item.Param(), true);
                return true;
            }
        }


        /// <summary>王冠を渡したTask</summary>
        private bool Task_CrownTrans(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<CrownTakeCommand>)tParam;

                Player fromPlayer = GetUtility.GetPlayer(args.Command.FromPlayer.Index);
                if (fromPlayer == null)
                {
                    return true;
                }

                Player toPlayer = GetUtility.GetPlayer(args.Command.ToPlayer.Index);
                if (toPlayer == null)
                {
                    return true;
                }

                // The first crown type the sender holds, in the order CROWN, CROWN_WARP,
                // CROWN_SPEED, moves with its network info; nothing else changes hands.
                BomType.ITEM_TYPE[] crownType = { BomType.ITEM_TYPE.CROWN, BomType.ITEM_TYPE.CROWN_WARP, BomType.ITEM_TYPE.CROWN_SPEED };

                foreach (BomType.ITEM_TYPE type in crownType)
                {
                    if (fromPlayer.GetDropItemNum(type) == 0)
                    {
                        //持っていないアイテム
                        continue;
                    }

                    Player.DropItemInfo data = fromPlayer.GetDropInfo(type, 0);
                    if (data.type != type)
                    {//持っていないアイテム
                        continue;
                    }

                    fromPlayer.LostItem(type, new Item.Param(), MapCell.Position.minus, new Item.NetInfo());
                    toPlayer.SetItem(type, new Item.Param(), true, data.netInfo);
                    break;
                }
                return true;
            }
        }

        /// <summary>チャットを受け取ったTask</summary>
        private bool Task_Chat(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            lock (this)
            {

                var args = (SocketReceiveEventArgs<ChatCommand>)tParam;

                // AREA messages are stamps and are shown on the sending player's face chat by
                // message code; the sender is looked up by FromPlayerID.
                switch (args.Command.ChatMessage.ChatType)
                {
                    default:
                        break;
                    case ChatType.AREA:
                        //エリアチャットはスタンプなので、画像を取り出して、ポップさせる処理を入れればいい
                        int fromPlayerID = (int)args.Command.ChatMessage.FromPlayerID;
                        Player player = GetUtility.GetPlayer(fromPlayerID);

                        if (player != null)
                        {
                            player.StartFaceChat(args.Command.ChatMessage.MessageCD);
                        }
                        break;

                    case ChatType.SYSTEM:
                        string systemMessage = args.Command.ChatMessage.Message;
                        if (systemMessage == null)
                        {
                            systemMessage = String.Empty;
                        }
                        break;
                }
            }
            return true;
        }


        /// <summary>ソケットの状態変化を通知</summary>
        private void SocketClient_OnStateChanged(object sender, EventArgs e)
        {
            lock (this)
            {
                // The event argument is passed along, but Task_OnStateChanged reads the socket
                // state itself when it runs.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_OnStateChanged), e, false);
            }
        }

        /// <summary>サーバーのシーケンスの変化を通知</summary>
        private void SocketClient_OnReceiveSequenceUpdate(object sender, SocketReceiveEventArgs<BattleSequenceUpdateCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_OnReceiveSequenceUpdate), e, false);
            }
        }


        /// <summary>ルームジョインレスポンスレスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveJoinResponse(object sender, SocketReceiveEventArgs<JoinCommand> e)
        {
            lock (this) {

                // roomJoin is set for any join response, including results other than JOIN or
                // RECOVER.
                m_connectInfo.roomJoin = true;

                BattleJoinResult result = e.Command.ResultCode;
                if (result == BattleJoinResult.JOIN ||
                    result == BattleJoinResult.RECOVER)
                {
                    // Only JOIN and RECOVER set up the battle. The index recorded here is what
                    // Task_CreateStage uses for the fire-suit barrier.
                    m_myPlayerIndex = e.Command.PlayerIndex;
                    BattlePlayer battlePlayer = m_socketClient.BattleInfo.Players[m_myPlayerIndex];

                    // The slot type and the glasses and fire-suit flags are copied from what the
                    // server accepted for this player.
                    SlotResultData.SLOT_TYPE type = SlotResultData.SLOT_TYPE.NORMAL;
                    if (battlePlayer.JoinParams.UseSPSlot == true)
                    {
                        type = SlotResultData.SLOT_TYPE.SPECIAL;
                    }

                    PlayData playData = BomGameEngine.GetCommonWork().PlayData;
                    playData.canUseGlass = battlePlayer.JoinParams.UseGlasses;
                    playData.canUseInvincible = battlePlayer.JoinParams.UseFireSuit;
                    BomGameEngine.GetCommonWork().PlayData.slotResult.SetData(type, battlePlayer.SlotReel1, battlePlayer.SlotReel2, battlePlayer.SlotReel3, null);

                    // Player setup is queued first. Then, if the numeric value of the server
                    // sequence is 3 or more, the stage is built from the server's lists at once.
                    // Below that only the load check is queued, and the stage is built when a
                    // sequence update reaches CONNECT_WAIT.
                    m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_InitializePlayer), e, false);

                    //ロード準備開始もしくは完了が来ているか判断(参加した時点でロードなのであとでロード中に来たら代入するなど措置が必要)
                    if (3 <= (byte)e.Command.BattleInfo.Sequence)
                    {
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CreateStage), null, false);
                    }
                    else
                    {
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CheckLoadSuccess), null, false);
                    }

                    // Joining during BATTLING skips READY_WAIT. The state goes straight to GAME,
                    // Ready is sent by Task_SendReady, and the timer starts at the time elapsed by
                    // the header's server time.
                    if (e.Command.BattleInfo.Sequence == BattleSequence.BATTLING)
                    {//ステージが生成済みならタイマーもスタートしているタイミング
                        m_connectInfo.connectState = CONNECT_STATE.GAME;
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SendReady), null, false);


                        //タイマー開始処理
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_StartTimer), e.Command.Header.ServerTime, false);
                    }
                }
            }
        }


        /// <summary>初期化依頼を通知</summary>
        private void SocketClient_OnReceiveInitRequest(object sender, SocketReceiveEventArgs<InitCommand> e)
        {
            lock (this)
            {
                // Task_InitializeStage sends this client's blocks, items and player positions, but
                // only while the server is in INITIALIZING2.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_InitializeStage), e, false);
            }
        }


        /// <summary>入室・退室を通知</summary>
        private void SocketClient_OnReceiveJoin(object sender, SocketReceiveEventArgs<JoinCommand> e)
        {
            lock (this)
            {
                //m_socketClient.BattleInfo.Players は更新されている前提
            }
        }
        private void SocketClient_OnReceiveLeave(object sender, SocketReceiveEventArgs<LeaveCommand> e)
        {
            lock (this)
            {
                //m_socketClient.BattleInfo.Players は更新されている前提
            }
        }

        /// <summary>リザルトレスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveResult(object sender, SocketReceiveEventArgs<ResultCommand> e)
        {
            lock (this)
            {

                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SetResult), e, false);
            }
        }


        /// <summary>マップアイテム情報変更通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveChangeMapItem(object sender, SocketReceiveEventArgs<MapItemChangeCommand> e)
        {
            lock (this)
            {

                //もってない場合はまだ来ていない場合があるのでTaskに渡して時間をおいて実行する
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_ChangeMapItem), e, false);
            }
        }


        /// <summary>ワープイベント通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveWarp(object sender, SocketReceiveEventArgs<WarpCommand> e)
        {
            lock (this)
            {

                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Warp), e, false);
            }
        }


        /// <summary>MoveObject変更通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveMoveObject(object sender, SocketReceiveEventArgs<MoveObjectCommand> args)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_MoveObject), args, false);
            }
        }


        /// <summary>Objeect削除通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveObjectRemove(object sender, SocketReceiveEventArgs<ObjectRemoveCommand> e)
        {
            lock (this)
            {

                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_RemoveObject), e, false);
            }
        }


        /// <summary>プレイヤー復活通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveRecover(object sender, SocketReceiveEventArgs<RecoverCommand> e)
        {
            lock (this)
            {
                //Taskの第一で停止中のPlayerのポーズを終わらせておかないと、生き返り処理が遅れて伝わってくるせいで、脳内ダッシュしてしまう
                m_taskManager.AddNext((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Recover), e, false);
            }
        }


        /// <summary>やられ通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveDeath(object sender, SocketReceiveEventArgs<DeathCommand> e)
        {
            lock (this)
            {
                Debug.Log("Death playerIdx:" + e.Command.PlayerIndex + " pos:(" + e.Command.DeadPosition.X + "," + e.Command.DeadPosition.Y);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DethPlayer), e, false);
            }
        }


        /// <summary>プレイヤー移動送受信変更通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveMoveKeyChange(object sender, SocketReceiveEventArgs<MoveKeyChangeCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_MovePlayer), e, false);
            }
        }

        /// <summary>アイテムセット通知を受信したときのイベント</summary>
        private void SocketClient_OnReceiveItemGet(object sender, SocketReceiveEventArgs<ItemGetCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_GetItem), e, false);
            }
        }


        /// <summary>アイテム取得を受信したときのイベント</summary>
        private void SocketClient_OnReceiveItemGetResponse(object sender, SocketReceiveEventArgs<ItemGetCommand> e)
        {
            lock (this)
            {

                // Only a SUCCESS response applies the pickup for this client; other results do
                // nothing here.
                Garvetra.Bom.Net.Battle.ResultCode code = e.Command.Result;
                switch (code)
                {
                    default:
                        //アイテムロスト
                        break;
                    case ResultCode.SUCCESS:
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_GetItem), e, false);
                        break;
                }
            }
        }


        /// <summary>アイテムを投げたことを受信したときのイベント</summary>
        private void SocketClient_OnReceiveItemThrow(object sender, SocketReceiveEventArgs<ItemThrowCommand> e)
        {
            lock (this)
            {

                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_ThrowItem), e, false);
            }
        }



        /// <summary>アイテムを跳ねかえしを受信したときのイベント</summary>
        private void SocketClient_OnReceiveItemBound(object sender, SocketReceiveEventArgs<ItemBoundCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_BoundItem), e, false);
            }
        }


        /// <summary>爆弾セットを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombSet(object sender, SocketReceiveEventArgs<BombSetCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SetBomb), e, false);
            }
        }

        /// <summary>爆弾セットレスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombSetResponse(object sender, SocketReceiveEventArgs<BombSetCommand> e)
        {
            lock (this)
            {

                // The response decides the fate of the ghost from SendBomb. A failure removes it;
                // a success removes it and creates the real bomb in its place.
                Garvetra.Bom.Net.Battle.ResultCode code = e.Command.Result;
                switch (code)
                {
                    default:
                        //送信できなかったのでGhostを削除
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DeleteGhostBomb), e, false);
                        break;
                    case ResultCode.SUCCESS:
                        //送信できたので、送信に使用した疑似の爆弾を削除して、実物を設置する
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SetBomb), e, false);
                        break;
                }
            }
        }

        /// <summary>爆弾爆発を受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombBlast(object sender, SocketReceiveEventArgs<BombBlastCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_BombExplosion), e, false);
            }
        }

        /// <summary>爆弾爆発レスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombBlastResponse(object sender, SocketReceiveEventArgs<BombBlastCommand> e)
        {
            // Blast responses are handled exactly like blast broadcasts.
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_BombExplosion), e, false);
            }
        }

        /// <summary>爆弾キャッチを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombCatch(object sender, SocketReceiveEventArgs<BombCatchCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CatchBomb), e, false);
            }
        }

        /// <summary>爆弾キャッチレスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombCatchResponse(object sender, SocketReceiveEventArgs<BombCatchCommand> e)
        {
            lock (this)
            {

                Garvetra.Bom.Net.Battle.ResultCode code = e.Command.Result;
                switch (code)
                {
                    default:
                        break;
                    case ResultCode.SUCCESS:
                        //速度武器でDB駆動時に自分にDBが戻ってくる不具合が合ったため暫定処置
                        e.Command.PlayerIndex = (sbyte)BomGameEngine.GetCommonWork().Player.GetPlayerNo();
                        m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CatchBomb), e, false);
                        break;
                }
            }
        }

        /// <summary>爆弾を投げたことを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombThrow(object sender, SocketReceiveEventArgs<BombThrowCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_ThrowBomb), e, false);
            }
        }

        /// <summary>爆弾を跳ねかえしれたことを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombBound(object sender, SocketReceiveEventArgs<BombBoundCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_BoundBomb), e, false);
            }
        }

        /// <summary>爆弾を跳ねかえしれたことを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombBoundResponse(object sender, SocketReceiveEventArgs<BombBoundCommand> e)
        {
            lock (this)
            {
                // Only a SUCCESS answer is applied. Nothing is queued on failure, so
                // Task_BoundBomb's non-success branch is reached only through
                // SocketClient_OnReceiveBombBound.
                if (e.Command.Result == ResultCode.SUCCESS)
                {
                    //来たコマンドがaresponceだと返ってくるIndexが常に0なので適当にごまかす
                    e.Command.PlayerIndex = (sbyte)BomGameEngine.GetCommonWork().Player.GetPlayerNo();
                    m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_BoundBomb), e, false);
                }
            }
        }

        /// <summary>爆弾キックを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombKick(object sender, SocketReceiveEventArgs<BombKickCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_KickBomb), e, false);
            }
        }

        /// <summary>爆弾キックレスポンスを受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombKickResponse(object sender, SocketReceiveEventArgs<BombKickCommand> e)
        {
            lock (this)
            {
                // Only SUCCESS queues the kick, with the player index set to the local player
                // first, as in the bound response.
                if (e.Command.Result == ResultCode.SUCCESS)
                {
                    //来たコマンドがaresponceだと返ってくるIndexが常に0なので適当にごまかす
                    e.Command.PlayerIndex = (sbyte)BomGameEngine.GetCommonWork().Player.GetPlayerNo();

                    m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_KickBomb), e, false);
                }
            }
        }

        /// <summary>爆弾停止を受信したときのイベント</summary>
        private void SocketClient_OnReceiveBombStop(object sender, SocketReceiveEventArgs<BombStopCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_StopKickBomb), e, false);
            }
        }

        /// <summary>スタン情報を受信したときのイベント</summary>
        private void SocketClient_OnReceiveStun(object sender, SocketReceiveEventArgs<StunCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Stun), e, false);
            }
        }

        /// <summary>ドクロプレゼントを受信したときのイベント</summary>
        private void SocketClient_OnReceiveSkulTrans(object sender, SocketReceiveEventArgs<SkulTransCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SkulTrans), e, false);
            }
        }

        /// <summary>カギプレゼントを受信したときのイベント</summary>
        private void SocketClient_OnReceiveTakeKey(object sender, SocketReceiveEventArgs<KeyTakeCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_KeyTrans), e, false);
            }
        }

        /// <summary>王冠プレゼントを受信したときのイベント</summary>
        private void SocketClient_OnReceiveTakeCrown(object sender, SocketReceiveEventArgs<CrownTakeCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CrownTrans), e, false);
            }
        }


        /// <summary>チャットを受信したときのイベント</summary>
        private void SocketClient_OnChatReceived(object sender, SocketReceiveEventArgs<ChatCommand> e)
        {
            lock (this)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Chat), e, false);
            }
        }


        /// <summary>エラーレスポンスを受信したときのイベント</summary>
        void SocketClient_OnError(object sender, SocketErrorEventArgs e)
        {
            lock (this) {
            }

        }


        /// <summary>全ステージ情報同期通知を受信したときのイベント</summary>
        void SocketClient_OnReceiveSync(object sender, SocketReceiveEventArgs<SyncCommand> e)
        {
            lock (this)
            {
                // Task_SyncAll rebuilds the stage from this message and resumes the units that
                // Task_SendAllSync paused.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SyncAll), e, false);
            }
        }
    }
}
