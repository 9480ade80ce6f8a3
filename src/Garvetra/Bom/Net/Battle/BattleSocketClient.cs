/*
 * Keeps a client-side copy of one battle's state in step with a battle server, on top of the
 * socket handling in SocketClient. Incoming headers are turned into typed command objects by
 * CreateCommandObject. Join and leave responses can move the connection state in ChangeState, and
 * OnPreReceive applies each command to BattleInfo under lockObject before raising the matching
 * OnReceive event. The public send methods build outgoing commands and send them only while the
 * state is ROOM_JOINED. Three ManualResetEvents link the blocking waits to the receive path, and
 * syncEventLock holds back other incoming commands while a sync is outstanding.
 */
namespace Garvetra.Bom.Net.Battle
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using Absoc;
    using Bom.Net.Battle.Commands;

    /// <summary>
    /// Overrides the SocketClient hooks for connect, accept, disconnect, command creation, state
    /// change and receive, and adds battle-specific events and send methods on top of them.
    /// </summary>
    public class BattleSocketClient : SocketClient
    {
        /// <summary>
        /// Milliseconds OnDisconnect waits for the server to answer a leave request, because
        /// WaitOne(int) takes milliseconds; 3000 is three seconds.
        /// </summary>
        private const int LEAVE_TIMEOUT = 3000;
        /// <summary>
        /// Milliseconds OnConnectStart blocks waiting for a join response before it gives up with
        /// TIMEOUT; 20000 is twenty seconds.
        /// </summary>
        private const int JOIN_TIMEOUT = 20000;
        /// <summary>
        /// Milliseconds the thread-pool watcher started by RequestSync waits for a sync publish
        /// before it disconnects; 10000 is ten seconds.
        /// </summary>
        private const int SYNC_TIMEOUT = 10000;

        /// <summary>
        /// A plain flag rather than a lock. It is set by RequestSync and cleared by a
        /// SyncCommand.PUBLISH or by OnSyncRequest, and while it is true OnPreReceive drops every
        /// command except SyncCommand.PUBLISH.
        /// </summary>
        private bool syncEventLock;
        /// <summary>
        /// Signalled by ChangeState on a LeaveCommand.RESPONSE, and reset and waited on by
        /// OnDisconnect.
        /// </summary>
        private ManualResetEvent leaveDone = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by OnPreReceive on any JoinCommand.RESPONSE, whatever its result code, and
        /// reset and waited on by OnConnectStart.
        /// </summary>
        private ManualResetEvent joinDone = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by OnPreReceive on SyncCommand.PUBLISH, reset by RequestSync just before
        /// sending, and waited on by OnSyncRequest.
        /// </summary>
        private ManualResetEvent syncDone = new ManualResetEvent(false);
        /// <summary>
        /// Guards every change OnPreReceive makes to BattleInfo. It is exposed through LockObject
        /// so outside readers can take the same lock.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// JoinParams and BattleInfo are created once here and, with private setters, are never
        /// reassigned in this class. Later updates go through Reset/ResetEx on the same instances,
        /// so references callers hold stay current.
        /// </summary>
        public BattleSocketClient()
        {
            // Filled by callers before connecting, because OnAccept sends these values in the join
            // request.
            this.JoinParams = new BattlePlayerJoinParams();
            this.BattleInfo = new BattleInfo();
        }

        /// <summary>
        /// Each OnReceive event is raised from OnPreReceive after any BattleInfo update for that
        /// command. Names ending in Response fire for the server's RESPONSE code, and the others
        /// fire mostly for PUBLISH codes.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<JoinCommand>> OnReceiveJoin;
        /// <summary>
        /// Raised for every join response, including rejections. BattleInfo is only replaced when
        /// the result is JOIN or RECOVER.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<JoinCommand>> OnReceiveJoinResponse;
        public event EventHandler<SocketReceiveEventArgs<LeaveCommand>> OnReceiveLeave;
        public event EventHandler<SocketReceiveEventArgs<BattleSequenceUpdateCommand>> OnReceiveSequenceUpdate;

        /// <summary>
        /// Raised after the listed bombs, items and soft blocks have already been removed from
        /// BattleInfo.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<ObjectRemoveCommand>> OnReceiveObjectRemove;
        public event EventHandler<SocketReceiveEventArgs<MoveObjectCommand>> OnReceiveMoveObject;
        /// <summary>
        /// Raised after the sync publish has cleared syncEventLock and reloaded BattleInfo through
        /// ResetEx.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<SyncCommand>> OnReceiveSync;

        /// <summary>
        /// Raised for both InitCommand.REQUEST and InitCommand.RESPONSE, after BattleInfo has been
        /// reloaded from the command.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<InitCommand>> OnReceiveInitRequest;
        /// <summary>
        /// Raised after the sending player's entry in BattleInfo.Players has been reset from the
        /// command.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<ReadyCommand>> OnReceiveReady;
        public event EventHandler<SocketReceiveEventArgs<MapItemChangeCommand>> OnReceiveChangeMapItem;

        /// <summary>
        /// Death, recover, stun and status events follow the same pattern: one player entry is
        /// updated by index, then the event fires.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<DeathCommand>> OnReceiveDeath;
        public event EventHandler<SocketReceiveEventArgs<RecoverCommand>> OnReceiveRecover;
        public event EventHandler<SocketReceiveEventArgs<SkulTransCommand>> OnReceiveSkulTrans;
        public event EventHandler<SocketReceiveEventArgs<StunCommand>> OnReceiveStun;
        public event EventHandler<SocketReceiveEventArgs<CrownTakeCommand>> OnReceiveTakeCrown;
        public event EventHandler<SocketReceiveEventArgs<KeyTakeCommand>> OnReceiveTakeKey;
        /// <summary>
        /// Raised for both RESPONSE and PUBLISH. OnPreReceive applies nothing to BattleInfo for
        /// results, so handlers must process them.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<ResultCommand>> OnReceiveResult;

        /// <summary>
        /// Move-key and warp events pass the command straight through, with no change to
        /// BattleInfo.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<MoveKeyChangeCommand>> OnReceiveMoveKeyChange;
        public event EventHandler<SocketReceiveEventArgs<WarpCommand>> OnReceiveWarp;

        public event EventHandler<SocketReceiveEventArgs<SetStatusCommand>> OnReceiveStatusChange;

        /// <summary>
        /// Raised for every set response; the bomb is stored in BattleInfo only when Result is
        /// SUCCESS.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<BombSetCommand>> OnReceiveBombSetResponse;
        public event EventHandler<SocketReceiveEventArgs<BombSetCommand>> OnReceiveBombSet;
        public event EventHandler<SocketReceiveEventArgs<BombCatchCommand>> OnReceiveBombCatchResponse;
        public event EventHandler<SocketReceiveEventArgs<BombCatchCommand>> OnReceiveBombCatch;
        public event EventHandler<SocketReceiveEventArgs<BombThrowCommand>> OnReceiveBombThrow;
        public event EventHandler<SocketReceiveEventArgs<BombBoundCommand>> OnReceiveBombBoundResponse;
        public event EventHandler<SocketReceiveEventArgs<BombBoundCommand>> OnReceiveBombBound;
        public event EventHandler<SocketReceiveEventArgs<BombKickCommand>> OnReceiveBombKickResponse;
        public event EventHandler<SocketReceiveEventArgs<BombKickCommand>> OnReceiveBombKick;
        public event EventHandler<SocketReceiveEventArgs<BombStopCommand>> OnReceiveBombStop;
        public event EventHandler<SocketReceiveEventArgs<BombBlastCommand>> OnReceiveBombBlastResponse;
        public event EventHandler<SocketReceiveEventArgs<BombBlastCommand>> OnReceiveBombBlast;

        /// <summary>
        /// Raised for every get response. The player is always updated, and the item is removed
        /// only on SUCCESS.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<ItemGetCommand>> OnReceiveItemGetResponse;
        public event EventHandler<SocketReceiveEventArgs<ItemGetCommand>> OnReceiveItemGet;
        public event EventHandler<SocketReceiveEventArgs<ItemThrowCommand>> OnReceiveItemThrow;
        /// <summary>
        /// Raised after only those target items whose matching entry in Results is SUCCESS have
        /// been updated.
        /// </summary>
        public event EventHandler<SocketReceiveEventArgs<ItemBoundCommand>> OnReceiveItemBound;

        /// <summary>
        /// Request values for the join command that OnAccept sends once the socket reaches
        /// ACCEPTED.
        /// </summary>
        public BattlePlayerJoinParams JoinParams
        {
            get;
            private set;
        }

        /// <summary>
        /// Shared battle snapshot that OnPreReceive mutates under lockObject. Callers that need a
        /// consistent view should lock LockObject while reading it.
        /// </summary>
        public BattleInfo BattleInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Time left in the connect-wait phase, in the same units as ServerTime, and never
        /// negative.
        /// </summary>
        public int ConnectWaitRemainingTime
        {
            get
            {
                int remaining = 0;
                // Before CONNECT_WAIT the full wait is reported. Once the sequence has moved past
                // CONNECT_WAIT, neither branch runs and the result stays 0. This relies on
                // BattleSequence values being ordered.
                if (this.BattleInfo.Sequence < BattleSequence.CONNECT_WAIT)
                {
                    remaining = this.BattleInfo.MaxConnectWaitTime;
                }
                else if (this.BattleInfo.Sequence == BattleSequence.CONNECT_WAIT)
                {
                    // Deadline minus now. Example: SequenceUpdateTime 5000, MaxConnectWaitTime
                    // 30000 and ServerTime 20000 give 15000.
                    remaining = (int)(this.BattleInfo.SequenceUpdateTime + this.BattleInfo.MaxConnectWaitTime - ServerTime);
                }
                // Clamps an overrun. With ServerTime 40000 in the example above the sum is -5000,
                // and the property returns 0.
                if (remaining < 0)
                {
                    remaining = 0;
                }
                return remaining;
            }
        }

        /// <summary>
        /// Same object that OnPreReceive locks around every BattleInfo change.
        /// ConnectWaitRemainingTime reads BattleInfo without taking it.
        /// </summary>
        public object LockObject
        {
            get
            {
                return this.lockObject;
            }
        }

        /// <summary>
        /// True from RequestSync until a sync publish arrives or the sync watcher finishes waiting.
        /// Incoming non-sync commands are discarded during that time.
        /// </summary>
        public bool IsSyncing
        {
            get
            {
                return this.syncEventLock;
            }
        }

        /// <summary>
        /// Blocks the calling thread for up to JOIN_TIMEOUT until OnPreReceive signals joinDone. It
        /// returns normally if the join answer arrives in time; otherwise it marks TIMEOUT and
        /// disconnects.
        /// </summary>
        protected override void OnConnectStart(EventArgs e)
        {
            // Clears the previous battle's data so nothing from an earlier connection leaks into
            // this one.
            BattleInfo.Reset();
            // Drops any sync hold left from a previous connection; otherwise OnPreReceive would
            // discard every command, including the join response.
            this.syncEventLock = false;

            // The reset must come before the wait, so a signal left from an earlier join cannot
            // satisfy this one.
            this.joinDone.Reset();
            // A false result means no join response came within twenty seconds, since a response
            // of any result code sets joinDone.
            if (!this.joinDone.WaitOne(JOIN_TIMEOUT))
            {
                //状態の変更
                this.State = SocketClientState.TIMEOUT;

                //サーバへの切断要求
                this.Disconnect();
                OnPreStateChanged(e);
            }
        }
        #region send data and receive event

        /// <summary> SYNCのタイムアウト待ち受け </summary>
        private void OnSyncRequest(object obj)
        {
            //無応答
            if (!this.syncDone.WaitOne(SYNC_TIMEOUT))
            {
                //状態の変更
                this.State = SocketClientState.DISCONNECTED;

                //サーバへの切断要求
                this.Disconnect();
                // Runs in OnSyncRequest on a thread-pool thread queued by RequestSync. After a
                // SYNC_TIMEOUT with no sync publish, the connection is marked DISCONNECTED and
                // torn down. In both outcomes syncEventLock is then cleared so OnPreReceive stops
                // discarding commands.
                OnPreStateChanged(new EventArgs());
            }

            //ブロック解除
            this.syncEventLock = false;
        }

        #endregion send data and receive event

        #region Overrides of Server/Client communication
        /// <summary>
        /// Maps a header's command code to an empty command object of the right type for the socket
        /// layer to fill. The REQUEST, RESPONSE and PUBLISH codes of one command share a single
        /// class, and any code not listed yields null.
        /// </summary>
        protected override SocketCommand CreateCommandObject(SocketCommandHeader header)
        {
            SocketCommand cmd = null;
            switch (header.Command)
            {
            #region join

                // Join uses all three directions, so the same JoinCommand class parses requests,
                // responses and publishes.
                case Commands.JoinCommand.REQUEST:
                case Commands.JoinCommand.RESPONSE:
                case Commands.JoinCommand.PUBLISH:
                    cmd = new Commands.JoinCommand();
                    break;
            #endregion join

            #region leave

                case Commands.LeaveCommand.REQUEST:
                case Commands.LeaveCommand.RESPONSE:
                case Commands.LeaveCommand.PUBLISH:
                    cmd = new Commands.LeaveCommand();
                    break;
            #endregion leave

                // Sequence updates only ever arrive as PUBLISH, so only that code is mapped.
                case Commands.BattleSequenceUpdateCommand.PUBLISH:
                    cmd = new Commands.BattleSequenceUpdateCommand();
                    break;

                case Commands.ObjectRemoveCommand.REQUEST:
                case Commands.ObjectRemoveCommand.PUBLISH:
                    cmd = new Commands.ObjectRemoveCommand();
                    break;

                case Commands.MoveObjectCommand.REQUEST:
                case Commands.MoveObjectCommand.PUBLISH:
                    cmd = new Commands.MoveObjectCommand();
                    break;

                case Commands.SyncCommand.REQUEST:
                case Commands.SyncCommand.PUBLISH:
                    cmd = new Commands.SyncCommand();
                    break;

                // Init has REQUEST and RESPONSE codes, and OnPreReceive handles both the same way.
                case Commands.InitCommand.REQUEST:
                case Commands.InitCommand.RESPONSE:
                    cmd = new Commands.InitCommand();
                    break;

                case Commands.ReadyCommand.REQUEST:
                case Commands.ReadyCommand.PUBLISH:
                    cmd = new Commands.ReadyCommand();
                    break;

                case Commands.MapItemChangeCommand.REQUEST:
                case Commands.MapItemChangeCommand.PUBLISH:
                    cmd = new Commands.MapItemChangeCommand();
                    break;

                case Commands.DeathCommand.REQUEST:
                case Commands.DeathCommand.PUBLISH:
                    cmd = new Commands.DeathCommand();
                    break;

                case Commands.RecoverCommand.PUBLISH:
                    cmd = new Commands.RecoverCommand();
                    break;

                case Commands.SkulTransCommand.REQUEST:
                case Commands.SkulTransCommand.PUBLISH:
                    cmd = new Commands.SkulTransCommand();
                    break;

                case Commands.StunCommand.REQUEST:
                case Commands.StunCommand.PUBLISH:
                    cmd = new Commands.StunCommand();
                    break;

                case Commands.CrownTakeCommand.REQUEST:
                case Commands.CrownTakeCommand.PUBLISH:
                    cmd = new Commands.CrownTakeCommand();
                    break;

                case Commands.KeyTakeCommand.REQUEST:
                case Commands.KeyTakeCommand.PUBLISH:
                    cmd = new Commands.KeyTakeCommand();
                    break;

                case Commands.ResultCommand.REQUEST:
                case Commands.ResultCommand.RESPONSE:
                case Commands.ResultCommand.PUBLISH:
                    cmd = new Commands.ResultCommand();
                    break;

            #region moveKeyChange

                case Commands.MoveKeyChangeCommand.REQUEST:
                case Commands.MoveKeyChangeCommand.PUBLISH:
                    // Built with the same constructor argument UpdateMoveKyes uses when sending,
                    // so parsed and sent objects are set up alike.
                    cmd = new Commands.MoveKeyChangeCommand(0);
                    break;
            #endregion moveKeyChange

                case Commands.WarpCommand.REQUEST:
                case Commands.WarpCommand.PUBLISH:
                    cmd = new Commands.WarpCommand();
                    break;

                case Commands.SetStatusCommand.REQUEST:
                case Commands.SetStatusCommand.PUBLISH:
                    cmd = new Commands.SetStatusCommand();
                    break;

            #region bomb

                case Commands.BombSetCommand.REQUEST:
                case Commands.BombSetCommand.RESPONSE:
                case Commands.BombSetCommand.PUBLISH:
                    // Built with the same constructor argument SetBomb uses when sending.
                    cmd = new Commands.BombSetCommand(-1);
                    break;

                case Commands.BombCatchCommand.REQUEST:
                case Commands.BombCatchCommand.RESPONSE:
                case Commands.BombCatchCommand.PUBLISH:
                    cmd = new Commands.BombCatchCommand();
                    break;

                case Commands.BombThrowCommand.REQUEST:
                case Commands.BombThrowCommand.PUBLISH:
                    cmd = new Commands.BombThrowCommand();
                    break;

                case Commands.BombBoundCommand.REQUEST:
                case Commands.BombBoundCommand.RESPONSE:
                case Commands.BombBoundCommand.PUBLISH:
                    cmd = new Commands.BombBoundCommand();
                    break;

                case Commands.BombKickCommand.REQUEST:
                case Commands.BombKickCommand.RESPONSE:
                case Commands.BombKickCommand.PUBLISH:
                    cmd = new Commands.BombKickCommand();
                    break;

                case Commands.BombStopCommand.REQUEST:
                case Commands.BombStopCommand.PUBLISH:
                    cmd = new Commands.BombStopCommand();
                    break;

                case Commands.BombBlastCommand.REQUEST:
                case Commands.BombBlastCommand.PUBLISH:
                    cmd = new Commands.BombBlastCommand();
                    break;
            #endregion bomb

            #region item

                case Commands.ItemGetCommand.REQUEST:
                case Commands.ItemGetCommand.RESPONSE:
                case Commands.ItemGetCommand.PUBLISH:
                    cmd = new Commands.ItemGetCommand();
                    break;

                case Commands.ItemThrowCommand.REQUEST:
                case Commands.ItemThrowCommand.PUBLISH:
                    cmd = new Commands.ItemThrowCommand();
                    break;

                case Commands.ItemBoundCommand.REQUEST:
                case Commands.ItemBoundCommand.PUBLISH:
                    cmd = new Commands.ItemBoundCommand();
                    break;

            #endregion item
            }
            // Null for any unmapped code. Callers of this override have to cope with that.
            return cmd;
        }

        /// <summary>
        /// Only join and leave responses change state here; every other command keeps currentState.
        /// </summary>
        protected override SocketClientState ChangeState(SocketClientState currentState, SocketCommand cmd)
        {
            var newState = currentState;
            switch (cmd.Header.Command)
            {
            #region join

                case Commands.JoinCommand.RESPONSE:
                    var joinResponse = cmd as Commands.JoinCommand;
                    // JOIN and RECOVER both count as entering the room. Any other result code, or
                    // a command that does not cast to JoinCommand, ends in ROOM_REJECTED.
                    if (joinResponse != null && (joinResponse.ResultCode == BattleJoinResult.JOIN || joinResponse.ResultCode == BattleJoinResult.RECOVER))
                    {
                        // ROOM_JOINED is the state every public send method checks before sending.
                        newState = SocketClientState.ROOM_JOINED;
                    }
                    else
                    {
                        newState = SocketClientState.ROOM_REJECTED;
                    }
                    break;
            #endregion join

            #region leave

                case Commands.LeaveCommand.RESPONSE:
                    // Releases OnDisconnect's wait as soon as the server confirms the leave,
                    // before the state becomes DISCONNECTED.
                    this.leaveDone.Set();
                    newState = SocketClientState.DISCONNECTED;
                    break;
            #endregion leave
            }
            return newState;
        }

        #region state changed event

        /// <summary>
        /// On reaching ACCEPTED, sends the join request built from JoinParams. Its response later
        /// sets joinDone and, through ChangeState, the room state.
        /// </summary>
        protected override void OnAccept(EventArgs e)
        {
            if (State == SocketClientState.ACCEPTED)
            {
                //ルームのJOINをリクエスト
                Commands.JoinCommand cmd = new Commands.JoinCommand();
                cmd.SetRequestValues(this.JoinParams);
                // Sent asynchronously; OnConnectStart is the code that waits for the answer.
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Before a joined client disconnects, tells the room it is leaving and waits briefly for
        /// the reply. Any exception is swallowed so the disconnect goes ahead regardless.
        /// </summary>
        protected override void OnDisconnect(EventArgs e)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                //ルームのLEAVEをリクエスト
                try
                {
                    // The reset comes before sending, so the Set from ChangeState on the leave
                    // response is not wiped out.
                    this.leaveDone.Reset();
                    Commands.LeaveCommand cmd = new Commands.LeaveCommand();
                    cmd.SetRequestValues();
                    SendAsync(cmd);
                    // The return value is ignored. After three seconds the disconnect continues
                    // whether or not the server answered.
                    this.leaveDone.WaitOne(LEAVE_TIMEOUT);
                }
                catch (Exception)
                {
                    //もうダメだぽ・・・ｗ
                }
            }
        }

        #endregion state changed event

        /// <summary>
        /// Applies each received command to BattleInfo under lockObject, then raises its event
        /// outside the lock, so handler code does not run while lockObject is held.
        /// </summary>
        protected override void OnPreReceive(SocketReceiveEventArgs<SocketCommand> e)
        {
            // A malformed or empty receive is ignored without raising anything.
            if (e == null || e.Command == null || e.Command.Header == null)
            {
                return;
            }
            // While a sync is outstanding, every command other than the sync publish is dropped
            // rather than queued, because the sync reply replaces the whole BattleInfo.
            if (this.syncEventLock == true && e.Command.Header.Command != Commands.SyncCommand.PUBLISH)
            {
                return;
            }

            // Codes that fall through every case, such as most REQUEST codes, are accepted
            // silently with no event.
            switch (e.Command.Header.Command)
            {
            #region join

                case Commands.JoinCommand.RESPONSE:
                    // Set before the result check, so OnConnectStart stops waiting for rejections
                    // too and does not report TIMEOUT.
                    this.joinDone.Set();
                    var joinResponse = e.Command as Commands.JoinCommand;
                    if (joinResponse != null)
                    {
                        // Only an accepted or recovered join replaces the stored battle; a
                        // rejection leaves BattleInfo as it is.
                        if (joinResponse.ResultCode == BattleJoinResult.JOIN || joinResponse.ResultCode == BattleJoinResult.RECOVER)
                        {
                            lock (this.lockObject)
                            {
                                //バトル情報を保管する
                                BattleInfo.Reset(joinResponse.BattleInfo);
                            }
                        }
                        if (OnReceiveJoinResponse != null)
                        {
                            this.OnReceiveJoinResponse(this, new SocketReceiveEventArgs<Commands.JoinCommand>(joinResponse, e.Size));
                        }
                    }
                    break;

                // Another player's join is only forwarded. The local BattleInfo is updated by
                // later sequence or sync commands.
                case Commands.JoinCommand.PUBLISH:
                    if (OnReceiveJoin != null)
                    {
                        this.OnReceiveJoin(this, new SocketReceiveEventArgs<Commands.JoinCommand>(e.Command as Commands.JoinCommand, e.Size));
                    }
                    break;
            #endregion join

            #region leave

                case Commands.LeaveCommand.PUBLISH:
                    if (OnReceiveLeave != null)
                    {
                        this.OnReceiveLeave(this, new SocketReceiveEventArgs<Commands.LeaveCommand>(e.Command as Commands.LeaveCommand, e.Size));
                    }
                    break;
            #endregion leave

                // Sequence updates carry a full BattleInfo. Entering CONNECT_WAIT reloads it
                // through ResetEx, and every other sequence uses Reset.
                case Garvetra.Bom.Net.Battle.Commands.BattleSequenceUpdateCommand.PUBLISH:
                    var sequenceCmd = e.Command as Commands.BattleSequenceUpdateCommand;
                    if (sequenceCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            if (sequenceCmd.BattleInfo.Sequence == BattleSequence.CONNECT_WAIT)
                            {
                                this.BattleInfo.ResetEx(sequenceCmd.BattleInfo);
                            }
                            else
                            {
                                BattleInfo.Reset(sequenceCmd.BattleInfo);
                            }
                        }
                        if (OnReceiveSequenceUpdate != null)
                        {
                            this.OnReceiveSequenceUpdate(this, new SocketReceiveEventArgs<Commands.BattleSequenceUpdateCommand>(sequenceCmd, e.Size));
                        }
                    }
                    break;

            #region remove object

                // Removals are applied to the dictionaries first, so handlers already see the
                // objects gone.
                case Commands.ObjectRemoveCommand.PUBLISH:
                    var removeCmd = e.Command as Commands.ObjectRemoveCommand;
                    if (removeCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            // Each Delete helper ignores nulls and unknown IDs, so removing an
                            // object that was never known is harmless.
                            foreach (var bomb in removeCmd.Bombs)
                            {
                                this.DeleteBomb(bomb);
                            }
                            foreach (var item in removeCmd.Items)
                            {
                                this.DeleteItem(item);
                            }
                            foreach (var sb in removeCmd.SoftBlocks)
                            {
                                this.DeleteSoftBlock(sb);
                            }
                        }
                        if (OnReceiveObjectRemove != null)
                        {
                            this.OnReceiveObjectRemove(this, new SocketReceiveEventArgs<Commands.ObjectRemoveCommand>(removeCmd, e.Size));
                        }
                    }
                    break;
            #endregion remove object

                // Moves are applied only to bombs and items already present in BattleInfo. Other
                // unit types and unknown IDs are skipped, but the event still carries the whole
                // list.
                case Commands.MoveObjectCommand.PUBLISH:
                    var moveCmd = e.Command as Commands.MoveObjectCommand;
                    if (moveCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            foreach (var move in moveCmd.Objects)
                            {
                                // UnitType is compared as an int because the move record stores
                                // the unit type as a number.
                                if (move.UnitType == (int)Garvetra.Absoc.UnitType.BOMB)
                                {
                                    if (this.BattleInfo.Bombs.ContainsKey(move.ID))
                                    {
                                        this.BattleInfo.Bombs[move.ID].Position.Reset(move.CellPosition);
                                    }
                                }
                                else if (move.UnitType == (int)Garvetra.Absoc.UnitType.ITEM)
                                {
                                    if (this.BattleInfo.Items.ContainsKey(move.ID))
                                    {
                                        this.BattleInfo.Items[move.ID].Position.Reset(move.CellPosition);
                                    }
                                }
                            }
                        }
                        if (OnReceiveMoveObject != null)
                        {
                            this.OnReceiveMoveObject(this, new SocketReceiveEventArgs<Commands.MoveObjectCommand>(moveCmd, e.Size));
                        }
                    }
                    break;

                // The sync publish is the one command let through during syncEventLock, and it
                // ends the hold.
                case Commands.SyncCommand.PUBLISH:
                    // Releases the OnSyncRequest watcher so it does not disconnect after its
                    // timeout.
                    this.syncDone.Set();
                    // Cleared here as well as in OnSyncRequest, so commands after this one are
                    // processed without waiting for the watcher thread.
                    this.syncEventLock = false;
                    var syncCmd = e.Command as Commands.SyncCommand;
                    if (syncCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.BattleInfo.ResetEx(syncCmd.BattleInfo);
                        }
                        if (OnReceiveSync != null)
                        {
                            this.OnReceiveSync(this, new SocketReceiveEventArgs<Commands.SyncCommand>(syncCmd, e.Size));
                        }
                    }
                    break;

                // Init REQUEST and RESPONSE both reload BattleInfo from the command and raise
                // OnReceiveInitRequest.
                case Commands.InitCommand.REQUEST:
                case Commands.InitCommand.RESPONSE:
                    var initCmd = e.Command as Commands.InitCommand;
                    if (initCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.BattleInfo.ResetEx(initCmd.BattleInfo);
                        }
                        if (OnReceiveInitRequest != null)
                        {
                            this.OnReceiveInitRequest(this, new SocketReceiveEventArgs<Commands.InitCommand>(initCmd, e.Size));
                        }
                    }
                    break;

                // Ready, death, recover, stun and status publishes each carry one player, stored
                // by that player's Index through UpdatePlayer.
                case Commands.ReadyCommand.PUBLISH:
                    var readyCmd = e.Command as Commands.ReadyCommand;
                    if (readyCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            // A player whose Index is outside the Players collection is ignored by
                            // UpdatePlayer, and the event is still raised.
                            this.UpdatePlayer(readyCmd.Player);
                        }
                        if (OnReceiveReady != null)
                        {
                            this.OnReceiveReady(this, new SocketReceiveEventArgs<Commands.ReadyCommand>(readyCmd, e.Size));
                        }
                    }
                    break;

                // A changed map item is updated in place, or added when its ID is not yet known.
                case Commands.MapItemChangeCommand.PUBLISH:
                    var changeCmd = e.Command as Commands.MapItemChangeCommand;
                    if (changeCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateItem(changeCmd.Item);
                        }
                        if (OnReceiveChangeMapItem != null)
                        {
                            this.OnReceiveChangeMapItem(this, new SocketReceiveEventArgs<Commands.MapItemChangeCommand>(changeCmd, e.Size));
                        }
                    }
                    break;

                case Commands.DeathCommand.PUBLISH:
                    var deathCmd = e.Command as Commands.DeathCommand;
                    if (deathCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(deathCmd.Player);
                        }
                        if (OnReceiveDeath != null)
                        {
                            this.OnReceiveDeath(this, new SocketReceiveEventArgs<Commands.DeathCommand>(deathCmd, e.Size));
                        }
                    }
                    break;

                case Commands.RecoverCommand.PUBLISH:
                    var revoverCmd = e.Command as Commands.RecoverCommand;
                    if (revoverCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(revoverCmd.Player);
                        }
                        if (OnReceiveRecover != null)
                        {
                            this.OnReceiveRecover(this, new SocketReceiveEventArgs<Commands.RecoverCommand>(revoverCmd, e.Size));
                        }
                    }
                    break;

                // A skull transfer changes two players, so both the giver and the receiver are
                // updated in the same locked block.
                case Commands.SkulTransCommand.PUBLISH:
                    var skulTransCmd = e.Command as Commands.SkulTransCommand;
                    if (skulTransCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(skulTransCmd.FromPlayer);
                            this.UpdatePlayer(skulTransCmd.ToPlayer);
                        }
                        if (OnReceiveSkulTrans != null)
                        {
                            this.OnReceiveSkulTrans(this, new SocketReceiveEventArgs<Commands.SkulTransCommand>(skulTransCmd, e.Size));
                        }
                    }
                    break;

                case Commands.StunCommand.PUBLISH:
                    var stunCmd = e.Command as Commands.StunCommand;
                    if (stunCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(stunCmd.Player);
                        }
                        if (OnReceiveStun != null)
                        {
                            this.OnReceiveStun(this, new SocketReceiveEventArgs<Commands.StunCommand>(stunCmd, e.Size));
                        }
                    }
                    break;

                // Crown and key takes likewise update the giving and the receiving player
                // together.
                case Commands.CrownTakeCommand.PUBLISH:
                    var crownTakeCmd = e.Command as Commands.CrownTakeCommand;
                    if (crownTakeCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(crownTakeCmd.FromPlayer);
                            this.UpdatePlayer(crownTakeCmd.ToPlayer);
                        }
                        if (OnReceiveTakeCrown != null)
                        {
                            this.OnReceiveTakeCrown(this, new SocketReceiveEventArgs<Commands.CrownTakeCommand>(crownTakeCmd, e.Size));
                        }
                    }
                    break;

                case Commands.KeyTakeCommand.PUBLISH:
                    var keyTakeCmd = e.Command as Commands.KeyTakeCommand;
                    if (keyTakeCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(keyTakeCmd.FromPlayer);
                            this.UpdatePlayer(keyTakeCmd.ToPlayer);
                        }
                        if (OnReceiveTakeKey  != null)
                        {
                            this.OnReceiveTakeKey(this, new SocketReceiveEventArgs<Commands.KeyTakeCommand>(keyTakeCmd, e.Size));
                        }
                    }
                    break;

                // Results are not stored; handlers receive them as they arrive.
                case Commands.ResultCommand.RESPONSE:
                case Commands.ResultCommand.PUBLISH:
                    var resultCmd = e.Command as Commands.ResultCommand;
                    if (resultCmd != null)
                    {
                        //結果はサーバから送られてくるので、各プレイヤーがそれぞれ処理する

                        if (OnReceiveResult != null)
                        {
                            this.OnReceiveResult(this, new SocketReceiveEventArgs<Commands.ResultCommand>(resultCmd, e.Size));
                        }
                    }
                    break;

            #region move key change

                // Move-key changes are forwarded as cast, with no BattleInfo update and no null
                // check on the cast.
                case Commands.MoveKeyChangeCommand.PUBLISH:
                    if (this.OnReceiveMoveKeyChange != null)
                    {
                        this.OnReceiveMoveKeyChange(this, new SocketReceiveEventArgs<Commands.MoveKeyChangeCommand>(e.Command as Commands.MoveKeyChangeCommand, e.Size));
                    }
                    break;
            #endregion move key change

                case Commands.WarpCommand.PUBLISH:
                    if (this.OnReceiveWarp != null)
                    {
                        this.OnReceiveWarp(this, new SocketReceiveEventArgs<Commands.WarpCommand>(e.Command as Commands.WarpCommand, e.Size));
                    }
                    break;

                // A status change updates the player's entry, then notifies.
                case Commands.SetStatusCommand.PUBLISH:
                    var statusCmd = e.Command as Commands.SetStatusCommand;
                    if (statusCmd != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(statusCmd.Player);
                        }
                        if (OnReceiveStatusChange != null)
                        {
                            this.OnReceiveStatusChange(this, new SocketReceiveEventArgs<Commands.SetStatusCommand>(statusCmd, e.Size));
                        }
                    }
                    break;

            #region bomb

                // A failed set response leaves BattleInfo untouched, but handlers still get the
                // response so they can react to the failure.
                case Commands.BombSetCommand.RESPONSE:
                    var setResponse = e.Command as Commands.BombSetCommand;
                    if (setResponse != null)
                    {
                        if (setResponse.Result == ResultCode.SUCCESS)
                        {
                            lock (this.lockObject)
                            {
                                this.UpdateBomb(setResponse.Bomb);
                            }
                        }
                        if (OnReceiveBombSetResponse != null)
                        {
                            this.OnReceiveBombSetResponse(this, new SocketReceiveEventArgs<Commands.BombSetCommand>(setResponse, e.Size));
                        }
                    }
                    break;

                // Set publishes from other players are also filtered on SUCCESS before the bomb is
                // stored.
                case Commands.BombSetCommand.PUBLISH:
                    var setPublish = e.Command as Commands.BombSetCommand;
                    if (setPublish != null)
                    {
                        if (setPublish.Result == ResultCode.SUCCESS)
                        {
                            lock (this.lockObject)
                            {
                                this.UpdateBomb(setPublish.Bomb);
                            }
                        }
                        if (OnReceiveBombSet != null)
                        {
                            this.OnReceiveBombSet(this, new SocketReceiveEventArgs<Commands.BombSetCommand>(setPublish, e.Size));
                        }
                    }
                    break;

                // Only a successful catch response updates the bomb; catch publishes below are
                // applied without checking Result.
                case Commands.BombCatchCommand.RESPONSE:
                    var catchResponse = e.Command as Commands.BombCatchCommand;
                    if (catchResponse != null)
                    {
                        if (catchResponse.Result == ResultCode.SUCCESS)
                        {
                            lock (this.lockObject)
                            {
                                this.UpdateBomb(catchResponse.Bomb);
                            }
                        }
                        if (OnReceiveBombCatchResponse != null)
                        {
                            this.OnReceiveBombCatchResponse(this, new SocketReceiveEventArgs<Commands.BombCatchCommand>(catchResponse, e.Size));
                        }
                    }
                    break;

                // The caught bomb is stored regardless of Result.
                case Commands.BombCatchCommand.PUBLISH:
                    var catchPublish = e.Command as Commands.BombCatchCommand;
                    if (catchPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(catchPublish.Bomb);
                        }
                        if (OnReceiveBombCatch != null)
                        {
                            this.OnReceiveBombCatch(this, new SocketReceiveEventArgs<Commands.BombCatchCommand>(catchPublish, e.Size));
                        }
                    }
                    break;

                // Throw, bound, kick and stop commands are each applied through UpdateBomb without
                // a result check.
                case Commands.BombThrowCommand.PUBLISH:
                    var throwPublish = e.Command as Commands.BombThrowCommand;
                    if (throwPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(throwPublish.Bomb);
                        }
                        if (OnReceiveBombThrow != null)
                        {
                            this.OnReceiveBombThrow(this, new SocketReceiveEventArgs<Commands.BombThrowCommand>(throwPublish, e.Size));
                        }
                    }
                    break;

                // Bound and kick responses update the bomb the same way their publishes do.
                case Commands.BombBoundCommand.RESPONSE:
                    var boundResponse = e.Command as Commands.BombBoundCommand;
                    if (boundResponse != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(boundResponse.Bomb);
                        }
                        if (OnReceiveBombBoundResponse != null)
                        {
                            this.OnReceiveBombBoundResponse(this, new SocketReceiveEventArgs<Commands.BombBoundCommand>(boundResponse, e.Size));
                        }
                    }
                    break;

                case Commands.BombBoundCommand.PUBLISH:
                    var boundPublish = e.Command as Commands.BombBoundCommand;
                    if (boundPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(boundPublish.Bomb);
                        }
                        if (OnReceiveBombBound != null)
                        {
                            this.OnReceiveBombBound(this, new SocketReceiveEventArgs<Commands.BombBoundCommand>(boundPublish, e.Size));
                        }
                    }
                    break;

                case Commands.BombKickCommand.RESPONSE:
                    var kickResponse = e.Command as Commands.BombKickCommand;
                    if (kickResponse != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(kickResponse.Bomb);
                        }
                        if (OnReceiveBombKickResponse != null)
                        {
                            this.OnReceiveBombKickResponse(this, new SocketReceiveEventArgs<Commands.BombKickCommand>(kickResponse, e.Size));
                        }
                    }
                    break;

                case Commands.BombKickCommand.PUBLISH:
                    var kickPublish = e.Command as Commands.BombKickCommand;
                    if (kickPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(kickPublish.Bomb);
                        }
                        if (OnReceiveBombKick != null)
                        {
                            this.OnReceiveBombKick(this, new SocketReceiveEventArgs<Commands.BombKickCommand>(kickPublish, e.Size));
                        }
                    }
                    break;

                case Commands.BombStopCommand.PUBLISH:
                    var stopPublish = e.Command as Commands.BombStopCommand;
                    if (stopPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdateBomb(stopPublish.Bomb);
                        }
                        if (OnReceiveBombStop != null)
                        {
                            this.OnReceiveBombStop(this, new SocketReceiveEventArgs<Commands.BombStopCommand>(stopPublish, e.Size));
                        }
                    }
                    break;

                // A blast is handled in two locked phases around the event: the bombs are updated,
                // handlers run, and only then are the bombs removed.
                case Commands.BombBlastCommand.PUBLISH:
                    var blastPublish = e.Command as Commands.BombBlastCommand;
                    if (blastPublish != null)
                    {
                        // Storing the final bomb state first means handlers can still find each
                        // blasting bomb in BattleInfo.Bombs.
                        lock (this.lockObject)
                        {
                            foreach (var bomb in blastPublish.BlastBombs)
                            {
                                this.UpdateBomb(bomb);
                            }
                        }
                        if (OnReceiveBombBlast != null)
                        {
                            this.OnReceiveBombBlast(this, new SocketReceiveEventArgs<Commands.BombBlastCommand>(blastPublish, e.Size));
                        }

                        // After handlers return, the blasted bombs are removed. Handlers must not
                        // expect them in BattleInfo afterwards.
                        lock (this.lockObject)
                        {
                            foreach (var bomb in blastPublish.BlastBombs)
                            {
                                this.DeleteBomb(bomb);
                            }
                        }
                    }
                    break;
            #endregion bomb

            #region item

                // The player is updated whether or not the get succeeded, because the response
                // carries that player's current state either way.
                case Commands.ItemGetCommand.RESPONSE:
                    var getResponse = e.Command as Commands.ItemGetCommand;
                    if (getResponse != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(getResponse.Player);

                            // The item leaves the map only when the server accepted the pickup.
                            if (getResponse.Result == ResultCode.SUCCESS)
                            {
                                this.DeleteItem(getResponse.Item);
                            }
                        }
                        if (OnReceiveItemGetResponse != null)
                        {
                            this.OnReceiveItemGetResponse(this, new SocketReceiveEventArgs<Commands.ItemGetCommand>(getResponse, e.Size));
                        }
                    }
                    break;

                // Another player's pickup follows the same rule as the response above.
                case Commands.ItemGetCommand.PUBLISH:
                    var getPublish = e.Command as Commands.ItemGetCommand;
                    if (getPublish != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(getPublish.Player);
                            if (getPublish.Result == ResultCode.SUCCESS)
                            {
                                this.DeleteItem(getPublish.Item);
                            }
                        }
                        if (OnReceiveItemGet != null)
                        {
                            this.OnReceiveItemGet(this, new SocketReceiveEventArgs<Commands.ItemGetCommand>(getPublish, e.Size));
                        }
                    }
                    break;

                // A thrown item stays on the map, so each target is updated or added rather than
                // removed.
                case Commands.ItemThrowCommand.PUBLISH:
                    var throwPublish2 = e.Command as Commands.ItemThrowCommand;
                    if (throwPublish2 != null)
                    {
                        lock (this.lockObject)
                        {
                            this.UpdatePlayer(throwPublish2.Player);

                            foreach (var item in throwPublish2.TargetItems)
                            {
                                this.UpdateItem(item);
                            }
                        }
                        if (OnReceiveItemThrow != null)
                        {
                            this.OnReceiveItemThrow(this, new SocketReceiveEventArgs<Commands.ItemThrowCommand>(throwPublish2, e.Size));
                        }
                    }
                    break;

                case Commands.ItemBoundCommand.PUBLISH:
                    var boundPublish2 = e.Command as Commands.ItemBoundCommand;
                    if (boundPublish2 != null)
                    {
                        lock (this.lockObject)
                        {
                            // Count is read through ICollection. A null Results counts as zero, so
                            // no item is updated.
                            int resultCount = boundPublish2.Results != null ? ((ICollection)boundPublish2.Results).Count : 0;
                            // Pairs TargetItems[i] with Results[i] up to the shorter list. With 3
                            // items and 2 results, only the first two are considered.
                            for (int i = 0; i < boundPublish2.TargetItems.Count && i < resultCount; ++i)
                            {
                                // Items whose bound failed keep their previous state in
                                // BattleInfo.
                                if (boundPublish2.Results[i] == ResultCode.SUCCESS)
                                {
                                    this.UpdateItem(boundPublish2.TargetItems[i]);
                                }
                            }
                        }
                        if (OnReceiveItemBound != null)
                        {
                            this.OnReceiveItemBound(this, new SocketReceiveEventArgs<Commands.ItemBoundCommand>(boundPublish2, e.Size));
                        }
                    }
                    break;

            #endregion item
            }
        }
        #endregion Overrides of Server/Client communication


        #region actions

        /// <summary> 爆弾情報の更新 </summary>
        private void UpdateBomb(Bomb bomb)
        {
            // A null bomb is ignored. An existing non-null entry is reset in place, so other
            // holders of that Bomb object see the new values.
            if (bomb != null && this.BattleInfo.Bombs.ContainsKey(bomb.ID) && this.BattleInfo.Bombs[bomb.ID] != null)
            {
                this.BattleInfo.Bombs[bomb.ID].Reset(bomb);
            }
            else if (bomb != null && this.BattleInfo.Bombs.ContainsKey(bomb.ID))
            {
                // The key exists but maps to null, so the incoming object takes the slot.
                this.BattleInfo.Bombs[bomb.ID] = bomb;
            }
            else if (bomb != null)
            {
                // An unknown ID is added, so a publish about a bomb this client never saw still
                // registers it.
                this.BattleInfo.Bombs.Add(bomb.ID, bomb);
            }
        }

        /// <summary> 爆弾情報の削除 </summary>
        private void DeleteBomb(Bomb bomb)
        {
            // Unknown IDs and null bombs are skipped, so repeated deletes of the same bomb do
            // nothing.
            if (bomb != null && this.BattleInfo.Bombs.ContainsKey(bomb.ID))
            {
                this.BattleInfo.Bombs.Remove(bomb.ID);
            }
        }

        /// <summary> アイテム情報の追加 </summary>
        private void AddItem(BattleItem item)
        {
            // Adds a new item or resets an existing one in place. It reaches the same end state as
            // UpdateItem with the checks in the opposite order.
            if (item != null && !this.BattleInfo.Items.ContainsKey(item.ID))
            {
                this.BattleInfo.Items.Add(item.ID, item);
            }
            else if (item != null && this.BattleInfo.Items.ContainsKey(item.ID))
            {
                this.BattleInfo.Items[item.ID].Reset(item);
            }
        }

        /// <summary> アイテム情報の更新 </summary>
        private void UpdateItem(BattleItem item)
        {
            // Updates an existing item in place, keeping the stored object's identity, or stores
            // the incoming object when the ID is new.
            if (item != null && this.BattleInfo.Items.ContainsKey(item.ID))
            {
                //更新
                this.BattleInfo.Items[item.ID].Reset(item);
            }
            else if (item != null)
            {
                //更新であるにもかかわらずListに登録されていないので、登録する
                this.BattleInfo.Items.Add(item.ID, item);
            }
        }

        /// <summary> アイテム情報の削除 </summary>
        private void DeleteItem(BattleItem item)
        {
            // Removing a null or unknown item does nothing.
            if (item != null && this.BattleInfo.Items.ContainsKey(item.ID))
            {
                this.BattleInfo.Items.Remove(item.ID);
            }
        }

        /// <summary> ソフトブロック情報の削除 </summary>
        private void DeleteSoftBlock(SoftBlock sb)
        {
            // Soft blocks are only ever removed here; no method in this class adds them, so they
            // come from Reset/ResetEx of BattleInfo.
            if (sb != null && this.BattleInfo.SoftBlocks.ContainsKey(sb.ID))
            {
                this.BattleInfo.SoftBlocks.Remove(sb.ID);
            }
        }


        /// <summary> プレイヤー情報の更新 </summary>
        private void UpdatePlayer(BattlePlayer player)
        {
            // Players are addressed by Index, not ID. An Index below zero or not less than the
            // collection count, or a null Players, is ignored. With four players, Index 4 is
            // skipped.
            if (player != null && player.Index >= 0 && this.BattleInfo.Players != null
                && player.Index < ((ICollection)this.BattleInfo.Players).Count)
            {
                // Reset copies into the existing entry rather than replacing it, so references to
                // that player stay live.
                this.BattleInfo.Players[player.Index].Reset(player);
            }
        }
        #endregion actions

        #region send cmd

        /// <summary>
        /// Sends this client's view of the battle as an init response, using the supplied info or,
        /// when it is null, the stored BattleInfo. Nothing is sent unless the room is joined.
        /// </summary>
        public void SendInitData(BattleInfo battle_info)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.InitCommand cmd = new Commands.InitCommand();
                // Null is allowed and means the client's current BattleInfo is sent.
                if (battle_info != null)
                {
                    cmd.SetResponseValues(battle_info);
                }
                else
                {
                    cmd.SetResponseValues(this.BattleInfo);
                }
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Every send method below checks ROOM_JOINED and otherwise does nothing, with no error.
        /// Local BattleInfo changes only when a matching command is received in OnPreReceive.
        /// </summary>
        public void Ready()
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ReadyCommand cmd = new Commands.ReadyCommand();
                cmd.SetPublishValues();
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// A null item is dropped together with the out-of-room case.
        /// </summary>
        public void ChangeMapItem(BattleItem item)
        {
            if (item != null && State == SocketClientState.ROOM_JOINED)
            {
                Commands.MapItemChangeCommand cmd = new Commands.MapItemChangeCommand();
                cmd.SetPublishValues(item);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// The single-list and two-list overloads all forward to the three-list form, passing null
        /// for the kinds of object they omit.
        /// </summary>
        public void RemoveObject(List<Bomb> bombs)
        {
            this.RemoveObject(bombs, null, null);
        }
        public void RemoveObject(List<BattleItem> items)
        {
            this.RemoveObject(null, items, null);
        }
        public void RemoveObject(List<SoftBlock> soft_blocks)
        {
            this.RemoveObject(null, null, soft_blocks);
        }
        public void RemoveObject(List<BattleItem> items, List<SoftBlock> soft_blocks)
        {
            this.RemoveObject(null, items, soft_blocks);
        }
        public void RemoveObject(List<Bomb> bombs, List<SoftBlock> soft_blocks)
        {
            this.RemoveObject(bombs, null, soft_blocks);
        }
        public void RemoveObject(List<Bomb> bombs, List<BattleItem> items)
        {
            this.RemoveObject(bombs, items, null);
        }
        /// <summary>
        /// The three lists are passed on to the command as given, nulls included, and sent as one
        /// removal publish.
        /// </summary>
        public void RemoveObject(List<Bomb> bombs, List<BattleItem> items, List<SoftBlock> soft_blocks)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ObjectRemoveCommand cmd = new Commands.ObjectRemoveCommand();
                cmd.SetPublishValues(bombs, items, soft_blocks);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes positions for bombs and items. Receivers apply them only to objects they
        /// already know.
        /// </summary>
        public void MoveObject(List<MoveObject> objects)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.MoveObjectCommand cmd = new Commands.MoveObjectCommand();
                cmd.SetPublishValues(objects);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Indices are sbyte, matching how player Index is used to address BattleInfo.Players on
        /// receipt.
        /// </summary>
        public void NotifyDeath(sbyte player_index, sbyte killer_index, CharacterPosition dead_position, CellPosition dead_cell_position)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.DeathCommand cmd = new Commands.DeathCommand();
                cmd.SetPublishValues(player_index, killer_index, dead_position, dead_cell_position);
                SendAsync(cmd);
            }
        }
        /// <summary>
        /// Publishes a skull transfer between two player indices; receivers update both players.
        /// </summary>
        public void NotifySkulTrans(sbyte from, sbyte to)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.SkulTransCommand cmd = new Commands.SkulTransCommand();
                cmd.SetPublishValues(from, to);
                SendAsync(cmd);
            }
        }
        public void NotifyStun(sbyte player_index, sbyte thrower_index)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.StunCommand cmd = new Commands.StunCommand();
                cmd.SetPublishValues(player_index, thrower_index);
                SendAsync(cmd);
            }
        }
        public void NotifyTakeCrown(sbyte player_index, sbyte thrower_index)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.CrownTakeCommand cmd = new Commands.CrownTakeCommand();
                cmd.SetPublishValues(player_index, thrower_index);
                SendAsync(cmd);
            }
        }

        public void NotifyTakeKey(sbyte player_index, sbyte thrower_index)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.KeyTakeCommand cmd = new Commands.KeyTakeCommand();
                cmd.SetPublishValues(player_index, thrower_index);
                SendAsync(cmd);
            }
        }


        /// <summary>
        /// Asks the server for results. The answer arrives as ResultCommand.RESPONSE and raises
        /// OnReceiveResult.
        /// </summary>
        public void RequestResult()
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ResultCommand cmd = new Commands.ResultCommand();
                cmd.SetRequestValues();
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes the pressed keys with position, cell and direction values. Receivers only
        /// forward it through OnReceiveMoveKeyChange.
        /// </summary>
        public void UpdateMoveKyes(MoveKeys keys, float px, float py, sbyte cx, sbyte cy, float dx, float dy)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                // Same constructor argument as CreateCommandObject uses for this command.
                Commands.MoveKeyChangeCommand cmd = new Commands.MoveKeyChangeCommand(0);
                cmd.SetPublishValues(keys, px, py, cx, cy, dx, dy);
                SendAsync(cmd);
            }
        }
        /// <summary>
        /// Publishes a warp from one cell to another; receivers forward it without changing
        /// BattleInfo.
        /// </summary>
        public void Warp(sbyte from_x, sbyte from_y, sbyte to_x, sbyte to_y)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.WarpCommand cmd = new Commands.WarpCommand();
                cmd.SetPublishValues(from_x, from_y, to_x, to_y);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes the local player's three status values; receivers store the returned player
        /// through UpdatePlayer.
        /// </summary>
        public void SetStatus(sbyte fire, sbyte speed, sbyte bomb)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.SetStatusCommand cmd = new Commands.SetStatusCommand();
                cmd.SetPublishValues(fire, speed, bomb);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Sent as a request. The bomb reaches BattleInfo only when a SUCCESS response or publish
        /// comes back.
        /// </summary>
        public void SetBomb(CellPosition pos)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombSetCommand cmd = new Commands.BombSetCommand(-1);
                cmd.SetRequestValues(pos);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Requests a catch; a successful response updates the bomb through UpdateBomb.
        /// </summary>
        public void CatchBomb(Bomb bomb)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombCatchCommand cmd = new Commands.BombCatchCommand();
                cmd.SetRequestValues(bomb);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Throws are published directly with no response step, and receivers store the bomb as
        /// given.
        /// </summary>
        public void ThrowBomb(Bomb bomb, CellPosition throw_pos, CellPosition land_pos)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombThrowCommand cmd = new Commands.BombThrowCommand();
                cmd.SetPublishValues(bomb, throw_pos, land_pos);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Bounds are sent as requests, and both the response and the publish update the bomb
        /// unconditionally.
        /// </summary>
        public void BoundBomb(Bomb bomb, CellPosition land_pos, CellPosition next_pos)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombBoundCommand cmd = new Commands.BombBoundCommand();
                cmd.SetRequestValues(bomb, land_pos, next_pos);
                SendAsync(cmd);
            }
        }

        public void KickBomb(Bomb bomb, Direction d)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombKickCommand cmd = new Commands.BombKickCommand();
                cmd.SetRequestValues(bomb, d);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes the bomb together with candidate stop cells for receivers to handle.
        /// </summary>
        public void StopBomb(Bomb bomb, List<CellPosition> stop_candidates)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombStopCommand cmd = new Commands.BombStopCommand();
                cmd.SetPublishValues(bomb,  stop_candidates);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes a blast. Receivers update, notify and then delete every listed bomb.
        /// </summary>
        public void BlastBomb(List<Bomb> bombs)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.BombBlastCommand cmd = new Commands.BombBlastCommand();
                cmd.SetPublishValues(bombs);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Requests a pickup. The response always updates the player and removes the item only on
        /// SUCCESS.
        /// </summary>
        public void ItemGet(BattleItem item)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ItemGetCommand cmd = new Commands.ItemGetCommand();
                cmd.SetRequestValues(item);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes thrown items with their throw and land positions; receivers update or add each
        /// item.
        /// </summary>
        public void ThrowItem(sbyte player_index, List<BattleItem> target_items, List<CellPosition> throw_positions, List<CellPosition> land_positions)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ItemThrowCommand cmd = new Commands.ItemThrowCommand();
                cmd.SetPublishValues(player_index, target_items, throw_positions, land_positions);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Publishes bounces for several items. Receivers apply each one only where the returned
        /// Results entry is SUCCESS.
        /// </summary>
        public void BoundItem(List<BattleItem> target_items, List<CellPosition> land_positions, List<CellPosition> next_positions)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                Commands.ItemBoundCommand cmd = new Commands.ItemBoundCommand();
                cmd.SetPublishValues(target_items, land_positions, next_positions);
                SendAsync(cmd);
            }
        }

        /// <summary>
        /// Starts a full resync and holds back other incoming commands until the reply. A
        /// thread-pool watcher disconnects if no reply comes within SYNC_TIMEOUT.
        /// </summary>
        public void RequestSync()
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                //サーバへSyncリクエスト
                var cmd = new Commands.SyncCommand();
                // Sync is sent with publish values, and its reply is matched on
                // SyncCommand.PUBLISH in OnPreReceive.
                cmd.SetPublishValues();

                //ロック
                this.syncEventLock = true;

                //Sync処理
                this.syncDone.Reset();
                // The flag set and the syncDone reset happen before this send, so a fast reply's
                // Set is not erased afterwards and stale commands are not processed in between.
                SendAsync(cmd);

                // The wait runs on a pool thread so this method returns at once; OnSyncRequest
                // owns the timeout and the final flag clear.
                ThreadPool.QueueUserWorkItem(new WaitCallback(OnSyncRequest));
            }
        }

        /// <summary>
        /// Publishes a debug record tagged with the battle category, the numeric code and two
        /// values, only while in the room.
        /// </summary>
        public void SendDebug(BattleDebugCode code, int value1, float value2)
        {
            if (State == SocketClientState.ROOM_JOINED)
            {
                var cmd = new Commands.DebugCommand();
                // The category is narrowed to sbyte and the code widened to int to fit the
                // command's parameters.
                cmd.SetPublishValues((sbyte)Commands.DebugCommand.CATEGORY.BATTLE, (int)code, value1, value2);
                SendAsync(cmd);
            }
        }
        #endregion send cmd
    }
}
