/*
 * Waits in the matching server's queue behind a popup until a group is complete, then hands over
 * to battle loading. OnInitialize copies the chosen bet and items into PlayData, connects a
 * MatchingSocketClient and adds Task_Matching, which OnUpdate runs each frame to show elapsed
 * seconds and enforce the timeout. Socket events pass through Invoke and drive m_state: Connecting
 * to Matching on entry, to Matched on completion or battle start, or to Disconnected on cancel,
 * error or timeout. Matched and HaltWithMessage act only from an active state, so the first
 * outcome wins.
 */
using UnityEngine;
using LORBERIA;
using Garvetra.Bom.Net.Matching;
using Garvetra.Bom.Net.Matching.Commands;

namespace Bom
{
    //-----------------------------------------------------
    /// <summary>
    /// オンライン対戦のマッチング中ポップアップシーケンスクラス
    /// マッチングサーバに入って相手を待ち、そろったら対戦のロードへ
    /// </summary>
    //-----------------------------------------------------
    public class NetMatchingPopupSequence : BomSequenceBase
    {
        /// <summary>
        /// Supplied by the caller. The bet and item flags are copied into PlayData, and
        /// matchingConnectionInfo provides the host and port.
        /// </summary>
        public class ParamsInfo
        {
            public BetInfo currentBetInfo;
            public bool canUseGlass;
            public bool canUseInvincible;
            public bool canUseSpSlot;
            public MatchingConnectionInfo matchingConnectionInfo;
        }

        /// <summary>
        /// Connecting and Matching are the only states in which cancel, matching and the timeout
        /// task act.
        /// </summary>
        enum State
        {
            /// <summary> 接続中 </summary>
            Connecting = 0,
            /// <summary> マッチング中 </summary>
            Matching,
            /// <summary> マッチング成立 </summary>
            Matched,
            /// <summary> 切断 </summary>
            Disconnected,
        }

        /// <summary>
        /// MAX_NUM is the loop bound in OnUpdate, so every task type below it is executed each
        /// frame.
        /// </summary>
        private enum TASK_TYPE
        {
            SYSTEM = 0,
            MAX_NUM,
        };

        ParamsInfo m_paramsInfo = null;
        BomUIController m_uiController = null;
        TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        UICanvas m_popupUI = null;
        UIComponent m_textTime = null;
        UIComponent m_textEntry = null;
        UIComponent m_buttonCancel = null;

        MatchingSocketClient m_socket = null;
        /// <summary>
        /// The latest group from the server. Its player count is shown as the entry number, and its
        /// situation id picks the stage.
        /// </summary>
        MatchingGroup m_matchingGroup = null;
        State m_state = State.Connecting;

        //-----------------------------------------------------
        // コンストラクタ       
        //------------------------------------------------------
        public NetMatchingPopupSequence() : base(null)
        {
        }
        public NetMatchingPopupSequence(ParamsInfo tParam) : base(tParam)
        {
        }

        //-----------------------------------------------------
        // 初期化            
        //-----------------------------------------------------
        public override void OnInitialize(Sequence tPreSeq)
        {
            m_uiController = BomGameEngine.GetInstance().GetUIController();
            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            base.OnInitialize(tPreSeq);

            m_popupUI = InstantiateSceneUI("UI.NMatchingPopup");
            m_textTime = m_popupUI.GetUIComponent("text.Time");
            m_textEntry = m_popupUI.GetUIComponent("text.Entry");
            m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");
            m_buttonCancel.AddDecideEventListener(OnButtonCancel);

            // 対戦に持っていくもの
            PlayData playData = BomGameEngine.GetCommonWork().PlayData;
            // Written to PlayData here, before any matching result, so the choices are already in
            // place when battle loading starts.
            playData.canUseGlass = m_paramsInfo.canUseGlass;
            playData.canUseInvincible = m_paramsInfo.canUseInvincible;
            playData.canUseSpSlot = m_paramsInfo.canUseSpSlot;
            playData.betInfo = m_paramsInfo.currentBetInfo;

            OnUpdateSceneUI();
            m_popupUI.Appear();

            // Connect may already halt with an error popup. The task is still added, but it
            // returns at once because the state is no longer active.
            Connect();
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Matching);
        }

        //-----------------------------------------------------
        // 更新(ロジック用)
        //-----------------------------------------------------
        public override void OnUpdate()
        {
            for (int taskType = 0, taskTypeMax = (int)TASK_TYPE.MAX_NUM; taskType < taskTypeMax; taskType++)
            {
                m_taskManager.Execute(taskType, true);
            }
        }

        //-----------------------------------------------------
        // シーケンス終了           
        //-----------------------------------------------------
        public override void OnTerminate()
        {
            base.OnTerminate();

            // Disposing the socket here ends the connection however the sequence is removed.
            ResetSocket();
        }

        //-----------------------------------------------------
        // 管理UIの更新           
        //-----------------------------------------------------
        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            m_popupUI.UpdateUI();

            // Zero until the first entry reply arrives.
            int entryNum = (m_matchingGroup != null) ? m_matchingGroup.Players.Count : 0;
            if (m_textEntry != null)
            {
                m_textEntry.SetFormatValue(entryNum);
            }
            // Cancel is enabled only while it can still act. After Matched or Disconnected the
            // button is inert.
            m_buttonCancel.SetComponentInteractable(m_state == State.Connecting || m_state == State.Matching);
        }

        //-----------------------------------------------------
        // ESC押下時             
        //-----------------------------------------------------
        public override void OnEscape()
        {
            if (!m_uiController.IsLockedAll())
            {
                Cancel();
            }
        }

        //-----------------------------------------------------
        // キャンセルボタン押下時             
        //------------------------------------------------------
        void OnButtonCancel(UIEventData data)
        {
            OnEscape();
        }

        #region ===== ############# 通信関連 ##############################
        //-----------------------------------------------------
        // マッチングサーバに接続
        //-----------------------------------------------------
        void Connect()
        {
            // Disposes any previous socket, so a second Connect does not leave two clients raising
            // events.
            ResetSocket();

            m_socket = new MatchingSocketClient();
            // All handlers are attached before Connect, so no early event is missed.
            m_socket.OnError += OnError;
            m_socket.OnStateChanged += OnStateChanged;
            m_socket.OnEntry += OnEntry;
            m_socket.OnEntryFailed += OnEntryFailed;
            m_socket.OnUnentry += OnUnentry;
            m_socket.OnMatchingComplete += OnMatchingComplete;
            m_socket.OnMatchingFailed += OnMatchingFailed;
            m_socket.OnBeginBattle += OnBeginBattle;

            m_state = State.Connecting;
            m_matchingGroup = null;

            var connectionInfo = m_paramsInfo.matchingConnectionInfo != null ? m_paramsInfo.matchingConnectionInfo.connectionInfo : null;
            if (connectionInfo == null)
            {
                // Without connection info, the popup goes straight to the data error message.
                HaltWithMessage("lang:matching.DataError");
                return;
            }

            // A host name takes priority; an empty one falls back to the IPv4 address.
            var host = string.IsNullOrEmpty(connectionInfo.host) ? connectionInfo.addressV4 : connectionInfo.host;
            try
            {
                m_socket.Connect(host, (ushort)connectionInfo.port, Garvetra.Wt.WebApi.SessionID);
            }
            catch (System.Exception ex)
            {
                // A connection failure thrown here is logged and shown as the generic exception
                // message.
                Debug.LogWarning(ex.ToString());
                HaltWithMessage("lang:matching.exception");
            }
        }

        //-----------------------------------------------------
        // ソケットを閉じる
        //-----------------------------------------------------
        void ResetSocket()
        {
            if (m_socket != null)
            {
                m_socket.Dispose();
                // Nulling the field makes later calls do nothing.
                m_socket = null;
            }
        }

        //-----------------------------------------------------
        // マッチングを取り消して閉じる
        //-----------------------------------------------------
        void Cancel()
        {
            if (m_state != State.Connecting && m_state != State.Matching)
            {
                return;
            }
            // The state changes before the socket is closed, so any disconnection event raised
            // afterwards meets the guard in HaltWithMessage and opens no error popup.
            m_state = State.Disconnected;

            if (m_socket != null)
            {
                // The leave request is sent while the socket is still open, since ResetSocket
                // disposes it right after.
                m_socket.Unentry();
            }
            ResetSocket();

            EndSequence();
        }

        //-----------------------------------------------------
        // エラーを出して閉じる
        //-----------------------------------------------------
        void HaltWithMessage(string message)
        {
            // Only the first failure shows a popup, and a completed match is never turned into an
            // error. GotoNetGameLoadingSequence resets the state to Matching when it needs to
            // halt.
            if (m_state == State.Disconnected || m_state == State.Matched)
            {
                return;
            }
            m_state = State.Disconnected;

            ResetSocket();

            // Closing the error popup then closes this popup through EndSequence.
            PopupSequence.OpenErrorPopup(message, EndSequence);
        }

        //-----------------------------------------------------
        // ポップアップを閉じる
        //-----------------------------------------------------
        void EndSequence()
        {
            m_popupUI.Disappear(() =>
            {
                BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
            });
        }

        //-----------------------------------------------------
        // 相手がそろった
        //-----------------------------------------------------
        void Matched(MatchingGroup matchingGroup)
        {
            // Both completion and battle start call here. The guard lets only the first of them
            // start loading.
            if (m_state != State.Connecting && m_state != State.Matching)
            {
                return;
            }
            m_state = State.Matched;
            m_matchingGroup = matchingGroup;

            OnUpdateSceneUI();
            // BGM stops as soon as the match is made, before the blind starts.
            m_uiController.StopBGM();

            GotoNetGameLoadingSequence();
        }

        //-----------------------------------------------------
        // 対戦のロードシーケンスへ遷移
        //-----------------------------------------------------
        void GotoNetGameLoadingSequence()
        {
            StartBlind(() =>
            {
                var sceneName = "NStage";
                // The group's MapSituationID selects the stage header asset under the NStage scene
                // name.
                var sceneId = (int)m_matchingGroup.MapSituationID;

                StageHeaderAssetData.GetAsset(sceneName, sceneId, (bool isError, StageHeaderAssetData asset) =>
                {
                    if (isError)
                    {
                        var errMesg = StageHeaderAssetData.CheckError();
                        // Dropping back to Matching lets HaltWithMessage pass its guard, which
                        // ignores calls in the Matched state.
                        m_state = State.Matching;
                        StartScene(() =>
                        {
                            // The stage header's own error text is used when present; otherwise
                            // the generic data error key is used.
                            HaltWithMessage(string.IsNullOrEmpty(errMesg) ? "lang:matching.DataError" : errMesg);
                        });
                        return;
                    }

                    var prepareInfo = new NetGameLoadingSequence.PrepareInfo();
                    // Random matching uses the random player type and random stage layout, with no
                    // room data.
                    prepareInfo.playerType = NetGameType.PlayerType.RANDOM;
                    prepareInfo.assetPathName = asset.GetAssetPathName();
                    prepareInfo.stageType = StageType.RANDOM;
                    prepareInfo.battleType = m_matchingGroup.BattleType;
                    prepareInfo.situationId = sceneId;
                    prepareInfo.matchingGroup = m_matchingGroup;
                    prepareInfo.roomData = null;
                    prepareInfo.fireRader = m_matchingGroup.FireRadar;

                    // All sequences, this popup included, are removed before switching to battle
                    // loading.
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
                    NetGameLoadingSequence.ChangeSequence(prepareInfo);
                });
            });
        }
        #endregion

        #region ===== ############# TASK ##############################

        //-----------------------------------------------------
        // マッチング待ちタスク             
        //------------------------------------------------------
        bool Task_Matching(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // Any state other than Connecting or Matching ends the wait with true. The timeout
            // path below returns true the same way, and waiting returns false.
            if (m_state != State.Connecting && m_state != State.Matching)
            {
                return true;
            }

            if (m_textTime != null)
            {
                // Elapsed seconds are truncated: 12.7 shows as 12.
                m_textTime.SetText(((int)fExecSec).ToString());
            }

            // The limit is shared with NetMatchingSequence and is measured from when OnInitialize
            // added the task, so it covers connecting and matching together.
            if (fExecSec >= NetMatchingSequence.CONNECTION_TIMEOUT)
            {
                if (m_socket != null)
                {
                    // The leave request goes out before HaltWithMessage disposes the socket.
                    m_socket.Unentry();
                }
                HaltWithMessage("lang:matching.TIMEOUT");
                return true;
            }

            return false;
        }
        #endregion

        #region ===== ############# ソケットのコールバック ##############################

        void OnError(System.Object sender, Garvetra.Absoc.SocketErrorEventArgs e)
        {
            // Each socket handler here and below does its work inside Invoke rather than directly
            // in the event.
            Invoke(() =>
            {
                Debug.LogWarning(e.ErrorMessage);
                HaltWithMessage("lang:matching.exception");
            });
        }

        void OnStateChanged(System.Object sender, System.EventArgs e)
        {
            var socket = sender as MatchingSocketClient;
            if (socket == null)
            {
                return;
            }
            // The state is read before Invoke and captured, so the message names the state at the
            // time of the event.
            var state = socket.State;
            switch (state)
            {
                case Garvetra.Absoc.SocketClientState.CONNECTING:
                case Garvetra.Absoc.SocketClientState.CONNECTED:
                case Garvetra.Absoc.SocketClientState.ACCEPTED:
                case Garvetra.Absoc.SocketClientState.ROOM_JOINED:
                    // Progress states need no action.
                    break;

                case Garvetra.Absoc.SocketClientState.TIMEOUT:
                case Garvetra.Absoc.SocketClientState.BUSY:
                case Garvetra.Absoc.SocketClientState.MAINTENANCE:
                case Garvetra.Absoc.SocketClientState.REJECTED:
                case Garvetra.Absoc.SocketClientState.ROOM_REJECTED:
                    Invoke(() =>
                    {
                        // The enum name is appended, so TIMEOUT becomes the key
                        // lang:matching.TIMEOUT.
                        HaltWithMessage("lang:matching." + state);
                    });
                    break;

                case Garvetra.Absoc.SocketClientState.DISCONNECTED:
                // Any state not listed above is handled like DISCONNECTED.
                default:
                    Invoke(() =>
                    {
                        HaltWithMessage("lang:matching.DISCONNECTED_BY_SOCKET");
                    });
                    break;
            }
        }

        void OnEntry(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<EntryCommand> e)
        {
            Invoke(() =>
            {
                if (m_state == State.Connecting)
                {
                    // The first entry reply moves Connecting to Matching; later replies only
                    // refresh the group.
                    m_state = State.Matching;
                }
                // The group replaces the previous one, so the entry count follows the server.
                m_matchingGroup = e.Command.Group;
                OnUpdateSceneUI();
            });
        }

        void OnEntryFailed(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<EntryCommand> e)
        {
            Invoke(() =>
            {
                // FULL gets its own message; every other failure state shares ENTRY_FAILED.
                HaltWithMessage(e.Command.State == EntryFailState.FULL ? "lang:matching.ROOM_FULL" : "lang:matching.ENTRY_FAILED");
            });
        }

        void OnUnentry(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<UnentryCommand> e)
        {
            Invoke(() =>
            {
                // Ignored outside Matching, so a leave notice after a match or cancel does not
                // touch the group.
                if (m_state != State.Matching)
                {
                    return;
                }
                // 他の人が抜けた
                m_matchingGroup = e.Command.Group;
                OnUpdateSceneUI();
            });
        }

        void OnMatchingComplete(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<CompleteCommand> e)
        {
            Invoke(() =>
            {
                // Completion and battle start both go to Matched, whose guard ignores whichever
                // arrives second.
                Matched(e.Command.Group);
            });
        }

        void OnMatchingFailed(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<FailedCommand> e)
        {
            Invoke(() =>
            {
                HaltWithMessage("lang:matching.MATCHING_FAILED");
            });
        }

        void OnBeginBattle(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<BeginBattleCommand> e)
        {
            Invoke(() =>
            {
                Matched(e.Command.Group);
            });
        }

        #endregion
    }
}
