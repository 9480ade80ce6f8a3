/*
 * Runs an abstract TCP client that connects asynchronously, reads the byte stream into a fixed 16
 * KB buffer and splits it into commands by header. Each command's SHA1 checksum and sequence
 * number are checked, and system commands are handled here: handshake replies, ping latency, and
 * disconnecting on busy, maintenance or reject. Any other command type, and the state change it
 * causes, is left to the subclass through CreateCommandObject and ChangeState. Outgoing commands
 * go through a synchronized queue, with at most one BeginSend outstanding at a time; SendCompleted
 * restarts the drain. Once the state becomes ROOM_JOINED, a timer pings the server and drops the
 * connection if no reply comes back. DeleteState tears the socket down and resets the buffers,
 * counters, timer and stopwatch, and Connect calls it before opening a new socket.
 */
using Garvetra.Absoc.Commands;
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace Garvetra.Absoc
{
    /// <summary>
    /// ソケット通信のクライアントクラス
    /// </summary>
    public abstract class SocketClient : IDisposable
    {
        /// <summary>
        /// Period of ping_timer_, which UpdateState creates on entering ROOM_JOINED with a due time
        /// of 0, so the first ping goes out at once and then every 5 seconds.
        /// </summary>
        const int PING_INTERVAL = 5000;     // PINGを送信する間隔 (ミリ秒)
        /// <summary>
        /// Sets both the length of receive_buffer_ and the socket's ReceiveBufferSize, so one
        /// command (header plus data) larger than this can never be fully assembled.
        /// </summary>
        const int RECEIVE_BUFFER_SIZE = 1024 * 16;
        /// <summary>
        /// SendAsync serializes each whole command at offset 0 of send_buffer_, so every outgoing
        /// command must fit in this many bytes.
        /// </summary>
        const int SEND_BUFFER_SIZE = 1024 * 16;

        /// <summary>
        /// PingTimerTick blocks its pool thread for up to this long waiting for pingDone. Because
        /// 15 s is longer than the 5 s interval, ticks that arrive during the wait return early
        /// through m_bPingLocked.
        /// </summary>
        const int PING_TIMEOUT = 15 * 1000; // PINGを送信後のタイムアウト時間 (ミリ秒)

        /// <summary>
        /// ServerTime and ReceivePingResponse use this to turn DateTime.UtcNow into milliseconds
        /// since the Unix epoch, the unit they compare with header.ServerTime.
        /// </summary>
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unparsed data always starts at index 0: ParseReceiveData moves any leftover bytes to the
        /// front after consuming each command.
        /// </summary>
        byte[] receive_buffer_ = new byte[RECEIVE_BUFFER_SIZE];
        byte[] send_buffer_ = new byte[SEND_BUFFER_SIZE];
        /// <summary>
        /// receive_offset_ is where the next BeginReceive writes. receive_length_ is the count of
        /// unparsed bytes. After each parsed command the offset is set equal to the length.
        /// </summary>
        int receive_offset_ = 0;
        int receive_length_ = 0;

        /// <summary>
        /// Synchronized because commands are enqueued from user threads, receive callbacks and the
        /// ping timer, while SendAsync and SendCompleted dequeue on other threads.
        /// </summary>
        Queue send_queue_ = Queue.Synchronized(new Queue());

        SocketClientState state_ = SocketClientState.DISCONNECTED;
        /// <summary>
        /// Exists only from entering ROOM_JOINED until DeleteState disposes it.
        /// </summary>
        System.Threading.Timer ping_timer_ = null;
        /// <summary>
        /// Times the ping round trip. It is non-null only between ROOM_JOINED and DeleteState, and
        /// every access holds stop_watch_lock_.
        /// </summary>
        Stopwatch sw_ = null;
        /// <summary>
        /// Reset before each ping, set by ExecSystemCommands when a PING arrives, and waited on by
        /// PingTimerTick to detect a timeout.
        /// </summary>
        System.Threading.ManualResetEvent pingDone = new ManualResetEvent(false);

        /// <summary>
        /// While true, ReceiveAsync stops re-arming, SendAsync stops sending and Disconnect skips
        /// OnDisconnect. DeleteState sets it at the start of teardown and clears it at the end.
        /// </summary>
        bool disconnecting_ = false;
        /// <summary>
        /// True while a BeginSend is outstanding. It keeps send_buffer_ from being overwritten by a
        /// second send before SendCompleted runs.
        /// </summary>
        bool sending_ = false;

        /// <summary>
        /// A null socket_ means there is no connection; IsDisconnected and SendAsync both test for
        /// it.
        /// </summary>
        Socket socket_ = null;

        public event EventHandler<EventArgs> OnLatencyUpdate;
        public event EventHandler<SocketErrorEventArgs> OnError;
        public event EventHandler<SocketReceiveEventArgs<SocketCommand>> OnReceive;
        public event EventHandler<SocketSendEventArgs> OnSend;
        public event EventHandler<EventArgs> OnStateChanged;
        public event EventHandler<SocketReceiveEventArgs<ChatCommand>> OnChatReceived;
        /// <summary>
        /// Raised only for a gap in header.CommandNumber. Gaps do not go through OnError and do not
        /// discard the received data.
        /// </summary>
        public event EventHandler<SocketErrorEventArgs> OnDataLostDetected;

        /// <summary>
        /// Guards m_bPingLocked so that only one PingTimerTick runs at a time.
        /// </summary>
        object ping_lock_ = new object();
        /// <summary>
        /// Guards assigning and clearing socket_ and the calls made through it, so DeleteState
        /// cannot null it mid-call.
        /// </summary>
        object socket_lock_ = new object();
        /// <summary>
        /// Guards sending_ so that exactly one thread wins the right to start a BeginSend.
        /// </summary>
        object state_send_lock_ = new object();
        /// <summary>
        /// Guards sw_, which is created, started, stopped and cleared from different threads.
        /// </summary>
        object stop_watch_lock_ = new object();

        /// <summary>
        /// Created once in the constructor and reused for every BeginSend and BeginReceive, instead
        /// of building a new delegate on each call.
        /// </summary>
        AsyncCallback m_sendAsyncCallback;
        AsyncCallback m_receiveAsyncCallback;

        public SocketClient()
        {
            this.SessionID = String.Empty;
            this.Latency = 0;
            this.CommandNumberOld = 0;

            m_sendAsyncCallback = new AsyncCallback(this.SendCompleted);
            m_receiveAsyncCallback = new AsyncCallback(this.ReceiveCompleted);
        }

        /// <summary>
        /// Runs Dispose from the finalizer thread. That means Disconnect, the OnDisconnect hook and
        /// any error events can run there.
        /// </summary>
        ~SocketClient()
        {
            Dispose();
        }

        public string SessionID { get; set; }

        /// <summary>
        /// ゲームの状態の取得と設定
        /// </summary>
        public SocketClientState State
        {
            get { return this.state_; }
            protected set { this.state_ = value; }
        }

        /// <summary>
        /// SocketClientの通信が可能かどうかを返す
        /// </summary>
        public bool IsDisconnected
        {
            // Any state outside this list counts as live only while socket_ is non-null. SendAsync
            // refuses to queue commands whenever this is true.
            get { return (this.state_ == SocketClientState.DISCONNECTED
                || this.state_ == SocketClientState.REJECTED
                || this.state_ == SocketClientState.ROOM_REJECTED
                || this.state_ == SocketClientState.BUSY
                || this.state_ == SocketClientState.MAINTENANCE
                || this.state_ == SocketClientState.TIMEOUT
                || this.socket_ == null); }
        }

        public bool IsSocketAvailable()
        {
            return !(this.socket_==null);
        }

        /// <summary>
        /// サーバの現在時刻を返す
        /// </summary>
        public long ServerTime
        {
            // Client Unix milliseconds plus ServerTimeDiff. For example, a client clock of
            // 1,000,000 with a diff of 250 gives 1,000,250.
            get { return (long)(DateTime.UtcNow.Subtract(UnixEpoch).TotalMilliseconds) + this.ServerTimeDiff; }
        }

        /// <summary>
        /// サーバのタイムスタンプとクライアントのタイムスタンプの差
        /// </summary>
        public long ServerTimeDiff { get; private set; }
        /// <summary>
        /// サーバとクライアント間の往復レイテンシ(単位はミリ秒)
        /// </summary>
        public long Latency { get; private set; }

        /// <summary>
        /// 受信した最後のコマンド番号
        /// </summary>
        public uint CommandNumberOld { get; private set; }

		#region 各イベント取得用
		/// <summary>
		/// Queued onto the thread pool by Connect, so OnConnectStart runs off the caller's thread
		/// and may run before or after ConnectCompleted.
		/// </summary>
		private void OnConnect(object obj)
        {
            // スレッドでやらないとエディタ上で通らない。
            OnConnectStart(new EventArgs());
        }

        /// <summary>
        /// Hook for subclasses, called from a thread-pool thread. Its order relative to the connect
        /// completion is not fixed.
        /// </summary>
        protected virtual void OnConnectStart(EventArgs e)
        {

        }

        /// <summary>
        /// ソケットの接続が完了した時の通知を受け取る
        /// </summary>
        protected virtual void OnAccept(EventArgs e)
        {

        }

        /// <summary>
        /// Hook that Disconnect calls only when no teardown is in progress. An exception thrown
        /// here is reported through OnError, and teardown still proceeds.
        /// </summary>
        protected virtual void OnDisconnect(EventArgs e)
        {

        }

        /// <summary>
        /// エラー時の通知を受け取る
        /// </summary>
        protected virtual void OnPreError(SocketErrorEventArgs e)
        {

        }

        /// <summary>
        /// 受信時の通知を受け取る
        /// </summary>
        protected virtual void OnPreReceive(SocketReceiveEventArgs<SocketCommand> e)
        {

        }

        /// <summary>
        /// 送信時の通知を受け取る
        /// </summary>
        protected virtual void OnPreSend(SocketSendEventArgs e)
        {

        }

        /// <summary>
        /// 状態が変化した時の通知を受け取る
        /// </summary>
        protected virtual void OnPreStateChanged(EventArgs e)
        {
            // Overrides that do not call the base method suppress the public OnStateChanged event.
            if (this.OnStateChanged != null) { this.OnStateChanged(this, e); }
        }
		#endregion

		#region 通信処理
		/// <summary>
		/// このクラスのResourceを破棄する
		/// </summary>
		
		public void Dispose()
        {
            // Disconnect already ends with DeleteState. The second call finds socket_ null and
            // only resets counters, the timer and latency again.
            this.Disconnect();
            this.DeleteState();
        }

        /// <summary>
        /// ソケットにを開いて接続する
        /// </summary>
        public void Connect(string address, ushort port, string session_id)
        {
            // Clears any previous socket, ping timer, stopwatch and buffered data, so a reconnect
            // starts from empty buffers and a CommandNumberOld of 0.
            this.DeleteState();

            // The null check under the lock stops a concurrent Connect from creating a second
            // socket.
            lock (this.socket_lock_)
            {
                if (this.socket_ == null)
                {
                    // Clears leftovers from a previous session so the receive and send paths are
                    // not blocked from the start.
                    this.disconnecting_ = false;
                    this.sending_ = false;
                    this.SessionID = session_id;

                    // Listeners are notified of CONNECTING before the socket exists, so
                    // IsDisconnected is still true during that callback.
                    this.State = SocketClientState.CONNECTING;
                    this.OnPreStateChanged(new EventArgs());

                    // IPv4 TCP only. Nagle is turned off so small commands such as pings go out
                    // without delay.
                    this.socket_ = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    this.socket_.ReceiveBufferSize = RECEIVE_BUFFER_SIZE;
                    this.socket_.NoDelay = true;
                    // Completion runs ConnectCompleted, which starts the receive loop only if
                    // EndConnect succeeds.
                    this.socket_.BeginConnect(address, port, new AsyncCallback(this.ConnectCompleted), null);

                    // Runs OnConnectStart in parallel with the pending connect.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OnConnect));
                }
            }
        }

        /// <summary>
        /// 接続が完了した時の処理
        /// </summary>
        void ConnectCompleted(IAsyncResult ar)
        {
            try
            {
                // If DeleteState has already cleared socket_, EndConnect is skipped. ReceiveAsync
                // then finds no socket and starts nothing.
                lock (this.socket_lock_)
                {
                    if (this.socket_ != null && ar != null)
                    {
                        this.socket_.EndConnect(ar);
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // On a failed connect the socket is torn down before OnError fires, so handlers
                // see socket_ as null.
                this.DeleteState();

                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.ConnectCompleted)", e.ErrorCode, e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
                return;
            }
            catch (Exception e)
            {
                this.DeleteState();

                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.ConnectCompleted)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
                return;
            }

            // データ受信開始
            this.ReceiveAsync();
        }

        /// <summary>
        /// ソケットの接続を閉じる
        /// </summary>
        public void Disconnect()
        {
            // OnDisconnect runs only once per teardown. A nested Disconnect, for example one
            // raised from a hook, skips it because disconnecting_ is already true.
            if (!this.disconnecting_)
            {
                try
                {
                    this.OnDisconnect(new EventArgs());
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.Disconnect)", e.ErrorCode, e.ToString()), e);
                    this.OnPreError(args);
                    if (this.OnError != null) { this.OnError(this, args); }
                }
                catch (Exception e)
                {
                    SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.Disconnect)", e.ToString()), e);
                    this.OnPreError(args);
                    if (this.OnError != null) { this.OnError(this, args); }
                }
            }
            // Set before the socket call so a receive completing now does not start another
            // BeginReceive.
            this.disconnecting_ = true;

            try
            {
                // Errors from Socket.Disconnect are swallowed, because DeleteState below still
                // runs Shutdown and Close.
                lock (this.socket_lock_)
                {
                    if (this.socket_ != null)
                    {
                        try
                        {
                            this.socket_.Disconnect(false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.Disconnect)", e.ErrorCode, e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
            }
            catch (Exception e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.Disconnect)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
            }

            // DeleteState leaves disconnecting_ false again, which allows a later Connect.
            this.DeleteState();
        }

        /// <summary>
        /// データ受信を準備する
        /// </summary>
		private void ReceiveAsync()
        {
            try
            {
                if (!this.disconnecting_)
                {
                    // Clamps a corrupted offset. A negative value, or one at the buffer end,
                    // discards any partial command rather than issuing an invalid BeginReceive.
                    if (this.receive_offset_ < 0)
                    {
                        this.receive_length_ = 0;
                        this.receive_offset_ = 0;
                    }

                    if (this.receive_offset_ >= SocketClient.RECEIVE_BUFFER_SIZE)
                    {
                        this.receive_length_ = 0;
                        this.receive_offset_ = 0;
                    }
                    // 受信がすぐ終わるとコールバック(受信したコマンドの処理)はこのスレッドで呼ばれるので、ソケットのロックの外で始める
                    Socket socket;
                    lock (this.socket_lock_)
                    {
                        // Only the reference is copied under the lock. If DeleteState clears
                        // socket_ afterwards, the receive is still begun on the old object and the
                        // exception is handled below.
                        socket = this.socket_;
                    }
                    if (socket != null)
                    {
                        // The count is the buffer's free space. Because the offset equals the
                        // length after parsing, this fills the buffer exactly. For example, with
                        // 100 bytes pending the socket may write up to 16,284 bytes starting at
                        // index 100.
                        socket.BeginReceive(this.receive_buffer_, this.receive_offset_, RECEIVE_BUFFER_SIZE - this.receive_length_, SocketFlags.None,  m_receiveAsyncCallback, socket);
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // The aborted, reset and not-connected codes are treated as an ordinary closed
                // connection: no OnError, only teardown.
                switch (e.ErrorCode)
                {
                    case 10053: // WSAECONNABORTED [Software caused connection abort.]
                    case 10054: // WSAECONNRESET [Connection reset by peer.]
                    case 10057: // WSAENOTCONN [Socket is not connected.]
                        break;

                    default:
                        SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.ReceiveCompleted)", e.ErrorCode, e.ToString()), e);
                        this.OnPreError(args);
                        if (this.OnError != null) { this.OnError(this, args); }

                        break;
                }

                this.DeleteState();
            }
            catch (Exception e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.ReceiveCompleted)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }

                this.DeleteState();
            }
        }

        private void ReceiveCompleted(IAsyncResult ar)
        {
            int received_size = 0;

            try
            {
                // The socket travels as the async state, so the callback can tell whether it
                // belongs to the current socket_ or to one already replaced.
                Socket socket = ar.AsyncState as Socket;
                // Stays NotSocket when the state is not a socket. That case is reported as an
                // error and handled as a zero-byte read.
                SocketError errorCode = SocketError.NotSocket;
                if (socket != null)
                {
                    try
                    {
                        // This overload returns socket errors through errorCode instead of
                        // throwing SocketException. A clean zero-byte read on the current socket
                        // ends the connection.
                        received_size = socket.EndReceive(ar , out errorCode);
                        // 0バイトの受信はサーバからの切断
                        if (received_size == 0 && errorCode == SocketError.Success && socket == this.socket_) { this.DeleteState(); return; }
                    }
                    catch (InvalidOperationException)
                    {
                        //定期的にここを通ります　エラーとならずに続行します
                        errorCode = SocketError.Success;
                        // The completion is treated as empty and successful, so parsing and
                        // re-arming go on as usual.
                        received_size = 0;
                    }
                }

                // 受信に失敗した時、エラーを利用者に通知します。
                if (errorCode != SocketError.Success)
                {
                    // A failed read is only reported here. Parsing and the next receive still
                    // follow.
                    SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("SOCKET_ERROR_CODE:{0} (SocketClient.ReceiveCompleted)", errorCode), null);
                    this.OnPreError(args);
                    if (this.OnError != null) { this.OnError(this, args); }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                switch (e.ErrorCode)
                {
                    case 10053: // WSAECONNABORTED [Software caused connection abort.]
                    case 10054: // WSAECONNRESET [Connection reset by peer.]
                    case 10057: // WSAENOTCONN [Socket is not connected.]
                        break;

                    default:
                        SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.ReceiveCompleted)", e.ErrorCode, e.ToString()), e);
                        this.OnPreError(args);
                        if (this.OnError != null) { this.OnError(this, args); }

                        break;
                }

                this.DeleteState();
            }
            catch (Exception e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.ReceiveCompleted)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
            }

            // Runs even after an error with received_size 0, so any complete commands already
            // buffered are still delivered.
            this.ParseReceiveData(received_size);

            // 次のデータ受信を開始
            if (null != ar)
            {
                if (null != ar)
                {
                    // Re-arms reading after every processed completion. ReceiveAsync itself does
                    // nothing once disconnecting_ is set or socket_ is null.
                    if(ar.CompletedSynchronously || ar.IsCompleted)
                    {
                        this.ReceiveAsync();
                        return;
                    }
                }
            }

            // Reached only when neither completion flag is set on ar. The error is reported and no
            // new receive is started.
            SocketErrorEventArgs errorArgs = new SocketErrorEventArgs(String.Format("SOCKET INCOMPLETED CompletedSynchronously:{0} IsCompleted:{1}", ar.CompletedSynchronously, ar.IsCompleted), null);
            this.OnPreError(errorArgs);
            if (this.OnError != null) { this.OnError(this, errorArgs); }

        }

        /// <summary>
        /// 受信したデータを解析する
        /// </summary>
        private void ParseReceiveData(int received_size)
        {
            // Nothing new arrived and nothing is pending, so there is no header to try.
            if (this.receive_length_ + received_size == 0)
            {
                return;
            }

            try
            {
                // Bytes that would exceed the buffer are not counted. BeginReceive already limits
                // reads to the free space, so this path needs length and offset to be out of step.
                if (this.receive_length_ + received_size > RECEIVE_BUFFER_SIZE)
                {
                    SocketErrorEventArgs args = new SocketErrorEventArgs("WARNING:受信バッファがいっぱいです。", null);
                    this.OnPreError(args);
                    if (this.OnError != null) { this.OnError(this, args); }
                }
                else
                {
                    this.receive_length_ += received_size;
                    this.receive_offset_ += received_size;
                }

                // The following clamps keep length and offset within 0 to RECEIVE_BUFFER_SIZE
                // before the parse loop reads from index 0.
                if (this.receive_length_ > RECEIVE_BUFFER_SIZE)
                {
                    this.receive_length_ = 0;
                }

                if (this.receive_offset_ > RECEIVE_BUFFER_SIZE)
                {
                    this.receive_offset_ = 0;
                }

                if (this.receive_length_ < 0)
                {
                    this.receive_length_ = 0;
                }

                if (this.receive_offset_ < 0)
                {
                    this.receive_offset_ = 0;
                }

                // Consumes as many complete commands as the buffer holds, each time reading a
                // header from index 0. A partial command stays in the buffer for the next read.
                while (this.receive_length_ >= SocketCommandHeader.Size)
                {
                    // A header that cannot be parsed throws away everything buffered, because
                    // there is no way to find the next command boundary.
                    SocketCommandHeader header = SocketCommandHeader.Parse(this.receive_buffer_ , 0);
                    if (header == null)
                    {
                        this.receive_length_ = 0;
                        this.receive_offset_ = 0;
                        break;
                    }

                    // ヘッダの長さ分と実際のデータがデータ長まで受信できていない場合、受信終了する
                    if (this.receive_length_ < SocketCommandHeader.Size + header.DataSize)
                    {
                        // Waits for more data. For example, with DataSize 100 and only the header
                        // plus 40 bytes present, the loop stops and the next BeginReceive appends
                        // at receive_offset_.
                        break;
                    }

                    // ハッシュを使った受信物の検査を追加
                    System.Security.Cryptography.SHA1CryptoServiceProvider hash = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    // The hash covers only the data section after the header. WriteBufferEx stores
                    // the same SHA1 into the header at byte 24 when sending.
                    byte[] computed = hash.ComputeHash(this.receive_buffer_, SocketCommandHeader.Size, (int)header.DataSize);
                    // Both hashes are compared as upper-case hex strings without dashes, so a
                    // header checksum of a different length never matches.
                    string computedCheckSum = BitConverter.ToString(computed).Replace("-", string.Empty).ToUpper();

                    string headerCheckSum = BitConverter.ToString(header.CheckSum).Replace("-", string.Empty).ToUpper();
                    if (computedCheckSum != headerCheckSum)
                    {
                        // A mismatch is reported, DeleteState drops the connection and all
                        // buffered data, and parsing stops.
                        SocketErrorEventArgs errorArgs = new SocketErrorEventArgs(String.Format("ERROR:チェックサムの比較に失敗しました。\n(COMMAND:{0:X}, DATA:{1}, HEADER:{2}, RECEIVE-SIZE:{3} DATA-SIZE:{4} SERVER-TIME:{5})"
                                                                                        , header.Command, computedCheckSum, headerCheckSum, this.receive_length_, header.DataSize, header.ServerTime)
                                                                                , null);

                        this.OnPreError(errorArgs);
                        if (this.OnError != null) { this.OnError(this, errorArgs); }

                        // 受信データ破棄
                        // 理由：サーバから切断される　もしくはセッションの受け取りをやめます。　
                        this.DeleteState();

                        break;
                    }

                    // System commands are built here. Every other command ID goes to the subclass,
                    // and a null result discards the buffer below.
                    SocketCommand command = CreateCommandByHeader(header);

                    if (command != null)
                    {
                        // The length before deserializing is kept for the warning texts.
                        int receive = this.receive_length_;
                        // Deserialize reads from index 0, header included, and returns the bytes
                        // it consumed, which the checks below compare to header size plus
                        // DataSize.
                        int read = command.Deserialize(this.receive_buffer_, 0, this.receive_length_);

                        bool is_recv_invalid = false;

                        // Only the first failing check reports. Any of the three invalid cases
                        // throws away the whole buffer instead of delivering the command.
                        if (header.Command != command.Header.Command)
                        {
                            is_recv_invalid = true;
                            SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("WARNING:受信に失敗した可能性があります。(COMMAND:{0:X}, PARSED:{1}, RECEIVE:{2}, READ:{3}, DATA-SIZE:{4})",
                                header.Command, command.Header.Command, receive, read, header.DataSize + SocketCommandHeader.Size), null);
                            this.OnPreError(args);
                            if (this.OnError != null) { this.OnError(this, args); }
                        }
                        else if (receive < read)
                        {
                            is_recv_invalid = true;
                            SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("WARNING:受信サイズより大きくReadされました。(COMMAND:{0:X}, RECEIVE:{1}, READ:{2}, DATA-SIZE:{3})",
                                header.Command, receive, read, header.DataSize + SocketCommandHeader.Size), null);
                            this.OnPreError(args);
                            if (this.OnError != null) { this.OnError(this, args); }
                        }
                        else if (read != SocketCommandHeader.Size + header.DataSize)
                        {
                            is_recv_invalid = true;
                            SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("WARNING:コマンドサイズとReadサイズが異なります。(COMMAND:{0:X}, RECEIVE:{1}, READ:{2}, DATA-SIZE:{3})",
                                header.Command, receive, read, header.DataSize + SocketCommandHeader.Size), null);
                            this.OnPreError(args);
                            if (this.OnError != null) { this.OnError(this, args); }
                        }
                        else if (header.CommandNumber != 0 && this.CommandNumberOld != 0 && CommandNumberOld + 1 != header.CommandNumber)
                        {
                            // A gap is detected only when both numbers are non-zero. For example,
                            // 5 followed by 7 raises OnDataLostDetected but still delivers the
                            // command. After DeleteState the stored number is 0, so the first
                            // command after a reconnect is never flagged.
                            SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("WARNING:受信データの欠落を検知しました。(LAST-RECEIVE-NUMBER:{0:X} -> RECEIVE-NUMBER:{1})",
                                this.CommandNumberOld, header.CommandNumber), null);

                            if (this.OnDataLostDetected != null) { this.OnDataLostDetected(this, args); }
                        }
                        // Updated even for a command that failed validation, so the next gap check
                        // compares against this header.
                        this.CommandNumberOld = header.CommandNumber;

                        if (is_recv_invalid)
                        {
                            // After an invalid command nothing buffered is trusted, and the next
                            // read starts at index 0.
                            this.receive_length_ = 0;
                            this.receive_offset_ = 0;
                        }
                        else
                        {
                            // Every valid command updates ServerTimeDiff from its header time.
                            // Only a PING also stops the stopwatch and updates Latency.
                            ReceivePingResponse(header.ServerTime, header.Command == SystemCommand.PING);

                            // The state changes before OnReceive, so receive handlers already see
                            // the new State. ExecSystemCommands runs after them, so HELLO and AUTH
                            // replies are queued after the listeners have run.
                            this.UpdateState(command);
                            SocketReceiveEventArgs<SocketCommand> args = new SocketReceiveEventArgs<SocketCommand>(command, this.receive_length_);

                            this.OnPreReceive(args);
                            if (this.OnReceive != null) { this.OnReceive(this, args); }

                            // UpdateState or this call may run DeleteState, which resets
                            // receive_length_ to 0. The subtraction below then goes negative and
                            // the clamp at 607 restores 0.
                            this.ExecSystemCommands(command);

                            if (this.receive_length_ - read > 0)
                            {
                                // Moves leftover bytes to the front. For example, with 300 bytes
                                // buffered and 120 read, bytes 120 to 299 move to index 0, and
                                // length and offset both become 180.
                                Buffer.BlockCopy(this.receive_buffer_, read, this.receive_buffer_, 0, this.receive_length_ - read);
                            }

                            this.receive_length_ -= read;

                            if (this.receive_length_ < 0)
                            {
                                this.receive_length_ = 0;
                            }

                            this.receive_offset_ = this.receive_length_;
                        }
                    }
                    else
                    {
                        // The subclass returned no command for this ID, so its size is unknown and
                        // all buffered data is dropped.
                        this.receive_length_ = 0;
                        this.receive_offset_ = 0;
                        break;
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.ReceiveCompleted)", e.ErrorCode, e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }

                this.DeleteState();
            }
            catch (Exception e)
            {
                // Unlike the SocketException path, other exceptions are only reported. The
                // connection stays up and the buffer keeps its current state.
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.ReceiveCompleted)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
            }
        }

        /// <summary>
        /// 受信したヘッダから受信したコマンドのインスタンスを生成する
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private SocketCommand CreateCommandByHeader(SocketCommandHeader header)
        {
            SocketCommand cmd = null;

            switch (header.Command)
            {
                case SystemCommand.PING:
                    cmd = new PingCommand();
                    break;

                case SystemCommand.HELLO:
                    cmd = new SystemHelloCommand();
                    break;

                case SystemCommand.AUTH:
                    cmd = new SystemAuthCommand();
                    break;

                case SystemCommand.REJECT:
                    cmd = new SystemRejectCommand();
                    break;

                case SystemCommand.ACCEPT:
                    cmd = new SystemAcceptCommand();
                    break;

                case SystemCommand.BUSY:
                    cmd = new SystemBusyCommand();
                    break;

                case SystemCommand.MAINT:
                    cmd = new SystemMaintenanceCommand();
                    break;

                case SystemCommand.SC_CHAT_PUBLIC:
                case SystemCommand.SC_CHAT_PRIVATE:
                    cmd = new ChatCommand();
                    break;

                default:
                    // Any ID not listed above goes to the subclass. Returning null there makes
                    // ParseReceiveData discard the receive buffer.
                    cmd = this.CreateCommandObject(header);

                    break;
            }

            return cmd;
        }

        /// <summary>
        /// The subclass builds the command object for a non-system header, or returns null when it
        /// does not know the ID.
        /// </summary>
        protected abstract SocketCommand CreateCommandObject(SocketCommandHeader header);

        /// <summary>
        /// Called from UpdateState for non-system commands. Returning a state that IsDisconnected
        /// counts triggers DeleteState, and returning ROOM_JOINED starts the ping timer.
        /// </summary>
        protected abstract SocketClientState ChangeState(SocketClientState currentState, SocketCommand cmd);

        /// <summary>
        /// 受信したインスタンス毎に処理を行う
        /// </summary>
        private void ExecSystemCommands(SocketCommand cmd)
        {
            switch (cmd.Header.Command)
            {
                case SystemCommand.BUSY:
                case SystemCommand.MAINT:
                case SystemCommand.REJECT:
                    // UpdateState has already stored BUSY, MAINTENANCE or REJECTED and run
                    // DeleteState. This call adds the OnDisconnect hook and a second teardown,
                    // which finds socket_ null.
                    this.Disconnect();
                    break;

                case SystemCommand.PING:
                    // Releases PingTimerTick's wait so the ping does not time out.
                    this.pingDone.Set();
                    break;

                case SystemCommand.HELLO:
                    // HELLO is answered at once. UpdateState has already set CONNECTED, so
                    // SendAsync accepts the reply while the socket exists.
                    this.SendAsync(new UserHelloCommand());
                    break;

                case SystemCommand.AUTH:
                    UserAuthCommand reply = new UserAuthCommand();
                    // The AUTH reply carries the session id that Connect stored.
                    reply.SetRequestValues(this.SessionID);
                    this.SendAsync(reply);
                    break;

                case SystemCommand.ACCEPT:
                    break;

                case SystemCommand.SC_CHAT_PUBLIC:
                case SystemCommand.SC_CHAT_PRIVATE:
                    ChatCommand chat = cmd as ChatCommand;
                    if (chat != null && this.OnChatReceived != null)
                    {
                        this.OnChatReceived(this, new SocketReceiveEventArgs<ChatCommand>(chat, chat.Header.SIZE + SocketCommandHeader.Size));
                    }
                    break;
            }
        }

        /// <summary>
        /// 非同期で送信する
        /// 送信処理だけはメソッドでの呼び出しにする
        /// </summary>
        protected void SendAsync(SocketCommand cmd)
        {
            // Commands are dropped silently when null or when the client counts as disconnected;
            // the caller is not notified.
            if (!this.IsDisconnected)
            {
                if (null != cmd)
                {
                    this.send_queue_.Enqueue(cmd);
                    this.SendAsync();
                }
            }
        }

        private void SendAsync()
        {
            // Set once a BeginSend starts, so the loop sends one command per round. The rest wait
            // for SendCompleted to call back in.
            bool is_skip = false;

            lock (this.socket_lock_)
            {
                // No socket, or a teardown in progress: queued commands stay queued.
                if (this.socket_ == null || this.disconnecting_)
                {
                   return;
                }
            }

            // Only one thread claims sending_. A second caller returns at once, and its command,
            // already queued, is sent after the current send completes.
            lock (this.state_send_lock_)
            {
                if (!this.sending_ )
                {
                    this.sending_ = true;
                }
                else
                {
                    return;
                }
            }

            while (this.send_queue_.Count > 0 && !is_skip)
            {
                SocketCommand cmd = this.send_queue_.Dequeue() as SocketCommand;
                if (cmd != null)
                {
                    int length = 0;
                    try
                    {
                        length = 0;
                        // Serializes header and data at offset 0 and writes the SHA1 into the
                        // header. This overwrites send_buffer_, which is why only one send may be
                        // outstanding.
                        length += cmd.WriteBufferEx(this.send_buffer_, length);

                        if (length > 0)
                        {
                            lock (this.socket_lock_)
                            {
                                // If the socket vanished, the dequeued command is lost and the
                                // loop moves on to the next one.
                                if(this.socket_ != null)
                                {
                                    this.socket_.BeginSend(this.send_buffer_, 0, length, SocketFlags.None,
                                        m_sendAsyncCallback, new object[] { cmd });
                                    is_skip = true;
                                }
                            }
                        }
                        else
                        {
                            // A command that serializes to 0 bytes is reported and skipped, and
                            // draining continues.
                            SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("このコマンドは送信されませんでした。(COMMAND:{0} DESERIALIZE-SIZE:{1})", cmd.GetType().Name, length), null);
                            this.OnPreError(args);
                            if (this.OnError != null) { this.OnError(this, args); }

                            continue;
                        }
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        int errorCode = e.ErrorCode;
                        SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.SendAsync())", e.ErrorCode, e.ToString()), e);
                        this.OnPreError(args);
                        if (this.OnError != null) { this.OnError(this, args); }

                        // DeleteState also clears sending_, so a later Connect can send again.
                        this.DeleteState();
                    }
                    catch (System.ObjectDisposedException)
                    {
                      
                        this.DeleteState();
                    }
                    catch (Exception e)
                    {
                        SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.SendAsync())", e.ToString()), e);
                        this.OnPreError(args);
                        if (this.OnError != null) { this.OnError(this, args); }
                    }
                }
            }

            // Nothing was sent, so the flag is released here. Otherwise SendCompleted releases it.
            if (!is_skip)
            {
                lock (this.state_send_lock_)
                {
                    this.sending_ = false;
                }
            }
        }

        private void SendCompleted(IAsyncResult ar)
        {
            // Recovers the command placed in the state array by SendAsync. It is null if the state
            // has another shape.
            object[] obj = ar != null ? ar.AsyncState as object[] : null;
            SocketCommand cmd = obj != null && obj.Length >= 1 ? obj[0] as SocketCommand : null;

            int length = 0;

            try
            {
                length = 0;
                lock (this.socket_lock_)
                {
                    if (this.socket_ != null && ar != null)
                    {
                        // Bytes actually sent. This stays 0 when the socket was cleared before
                        // completion.
                        length = this.socket_.EndSend(ar);
                    }
                }

                if (cmd != null)
                {
                    SocketSendEventArgs args = new SocketSendEventArgs(cmd, length);
                    this.OnPreSend(args);
                    if (this.OnSend != null) { this.OnSend(this, args); }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int errCode = e.ErrorCode;
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - ERROR_CODE:{0} MESSAGE:{1} (SocketClient.SendCompleted)", e.ErrorCode, e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }

                this.DeleteState();
            }
            catch (Exception e)
            {
                SocketErrorEventArgs args = new SocketErrorEventArgs(String.Format("- EXCEPTION - MESSAGE:{0} (SocketClient.SendCompleted)", e.ToString()), e);
                this.OnPreError(args);
                if (this.OnError != null) { this.OnError(this, args); }
            }

            // If DeleteState has already cleared sending_, the drain stops. Otherwise the flag is
            // released and SendAsync sends the next queued command.
            lock (this.state_send_lock_)
            {
                if (this.sending_)
                {
                    this.sending_ = false;
                }
                else
                {
                    return;
                }
            }

            this.SendAsync();
        }
		#endregion
		/// <summary>
		/// PINGを送信する
		/// </summary>
		/// 
		private volatile bool m_bPingLocked;
        /// <summary>
        /// Timer callback that sends one ping, measures the round trip with sw_ and blocks up to
        /// PING_TIMEOUT for the reply.
        /// </summary>
        private void PingTimerTick(object state)
        {
            lock (this.ping_lock_)
            {
                // An earlier tick is still waiting for its reply, so this tick does nothing.
                if (m_bPingLocked)
                {
                    return;
                }
                m_bPingLocked = true;
            }
            bool is_sent = false;

            lock (this.stop_watch_lock_)
            {
                if (this.sw_ != null)
                {
                    // The stopwatch and event are reset before sending so an old reply is not
                    // counted. Holding stop_watch_lock_ through Start makes a fast reply's
                    // ReceivePingResponse wait until the watch is running.
                    this.sw_.Reset();
                    this.pingDone.Reset();
                    // While disconnected, SendAsync drops the ping, and the wait below runs to its
                    // timeout.
                    this.SendAsync(new PingCommand());
                    this.sw_.Start();

                    is_sent = true;
                }
            }

            // No PING arrived within 15 seconds, so the link is considered dead.
            if (is_sent == true && this.pingDone.WaitOne(PING_TIMEOUT, false) == false)
            {
                // The state is set before Disconnect, so hooks and DeleteState already see
                // DISCONNECTED. Listeners are notified afterwards.
                this.State = SocketClientState.DISCONNECTED;
                this.Disconnect();
                this.OnPreStateChanged(new EventArgs());
            }
            lock (this.ping_lock_)
            {
                m_bPingLocked = false;
            }
        }

        /// <summary>
        /// PINGの応答を受けた時、サーバ時間を設定する
        /// </summary>
        private void ReceivePingResponse(long server_time, bool sw = false)
        {
            // サーバからのデータを受診したら、往復レイテンシを計算する
            if (sw)
            {
                lock (this.stop_watch_lock_)
                {
                    if (this.sw_ != null && this.sw_.IsRunning)
                    {
                        // Only a running stopwatch is read, so a duplicate PING reply does not
                        // overwrite Latency with a stale value.
                        this.sw_.Stop();
                        this.Latency = this.sw_.ElapsedMilliseconds;
                    }
                }
            }

            // サーバとクライアントの時刻のズレを計算し補正を行う
            long client_time = (long)(DateTime.UtcNow.Subtract(UnixEpoch).TotalMilliseconds);
            // Half the round trip is added as the one-way delay. For example, a server time of
            // 10,000, a client time of 9,800 and a latency of 40 give a diff of 220. Non-PING
            // commands reuse the last Latency.
            this.ServerTimeDiff = server_time - client_time + (this.Latency / 2);

            if (sw)
            {
                // 外部にイベントを伝搬する
                if (this.OnLatencyUpdate != null) { this.OnLatencyUpdate(this, new EventArgs()); }
            }
        }
		#region 内部利用のメソッドを一纏め
		/// <summary>
		/// 送信時と受信を行った時、ゲームの状態を更新する
		/// </summary>
		private void UpdateState(SocketCommand cmd)
        {
            // The state is left unchanged for a null command. Listeners and side effects fire only
            // on a real change.
            SocketClientState prev_state = this.State;
            SocketClientState post_state = this.State;

            if (cmd != null)
            {
                switch (cmd.Header.Command)
                {
                    case SystemCommand.HELLO:
                    case SystemCommand.AUTH:
                        // HELLO and AUTH both mean the handshake is under way, and both map to
                        // CONNECTED.
                        post_state = SocketClientState.CONNECTED;
                        break;

                    case SystemCommand.REJECT:
                        post_state = SocketClientState.REJECTED;
                        break;

                    case SystemCommand.ACCEPT:
                        post_state = SocketClientState.ACCEPTED;
                        break;

                    case SystemCommand.BUSY:
                        post_state = SocketClientState.BUSY;
                        break;

                    case SystemCommand.MAINT:
                        post_state = SocketClientState.MAINTENANCE;
                        break;

                    default:
                        // All non-system commands decide the next state in the subclass.
                        post_state = this.ChangeState(prev_state, cmd);
                        break;
                }
            }

            if (prev_state != post_state)
            {
                this.State = post_state;

                // A state counted as disconnected tears the socket down before listeners are
                // notified.
                if (this.IsDisconnected)
                {
                    this.DeleteState();
                }
                else if (post_state == SocketClientState.ACCEPTED)
                {
                    // Hook for subclasses. It runs on the receive thread before OnReceive fires
                    // for the ACCEPT command.
                    this.OnAccept(new EventArgs());
                }
                else if (post_state == SocketClientState.ROOM_JOINED)
                {
                    // 送受信の差を計算するためのタイマーを起動する
                    lock (this.stop_watch_lock_)
                    {
                        // A fresh stopwatch for each ROOM_JOINED entry. PingTimerTick sends pings
                        // only while it is non-null.
                        this.sw_ = new System.Diagnostics.Stopwatch();
                    }
                    // Due time 0 sends the first ping immediately. DeleteState disposes this
                    // timer.
                    this.ping_timer_ = new System.Threading.Timer(this.PingTimerTick, null, 0, SocketClient.PING_INTERVAL);
                }

                EventArgs args = new EventArgs();
                // Fires after the side effects above, so listeners see the socket already closed
                // or the ping timer already running.
                this.OnPreStateChanged(args);
            }
        }

        /// <summary>
        /// ソケット接続状態を削除する
        /// </summary>
        private void DeleteState()
        {
            // Set first so that receive and send callbacks finishing during teardown do not
            // restart I/O.
            this.disconnecting_ = true;
            this.sending_ = false;

            lock (this.socket_lock_)
            {
                if (this.socket_ != null)
                {
                    try
                    {
                        // Shutdown, Disconnect and Close each sit in their own try, so one failing
                        // does not skip the rest.
                        this.socket_.Shutdown(SocketShutdown.Both);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                if (this.socket_ != null)
                {
                    try
                    {
                        this.socket_.Disconnect(false);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                if (this.socket_ != null)
                {
                    try
                    {
                        this.socket_.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }

                if (this.socket_ != null)
                {
                    try
                    {
                        // Clearing the reference is what the rest of the class tests to decide
                        // that no connection exists.
                        this.socket_ = null;
                        System.GC.Collect();
                     }
                    catch (System.Exception)
                    {
                    }
                }
            }

            if (!this.IsDisconnected)
            {
                this.State = SocketClientState.DISCONNECTED;
                try
                {
                    EventArgs args = new EventArgs();
                    this.OnPreStateChanged(args);
                }
                catch (Exception)
                {
                }
            }

            // Resets the per-session values so the next Connect starts with an empty buffer, no
            // sequence check, no ping timer and a Latency of 0.
            this.disconnecting_ = false;
            this.receive_length_ = 0;
            this.receive_offset_ = 0;
            this.CommandNumberOld = 0;
            // This is reached from PingTimerTick through Disconnect as well, which disposes the
            // timer whose callback is currently running.
            if (this.ping_timer_ != null) { this.ping_timer_.Dispose(); this.ping_timer_ = null; }
            lock(stop_watch_lock_){
                if (this.sw_ != null) { this.sw_.Stop(); this.sw_.Reset(); this.sw_ = null; }
            }
            this.Latency = 0;
        }
		#endregion

		#region 通信クラスの為、こいつのAPIをここに追加
		public void SendChat(ChatType type, ushort message_cd)
        {
            // Chat is sent only while the state is ROOM_JOINED. In any other state the call does
            // nothing.
            if (this.State == SocketClientState.ROOM_JOINED)
            {
                ChatCommand cmd = new ChatCommand();
                cmd.SetPublishValues(type, message_cd);
                this.SendAsync(cmd);
            }
        }

        /// <summary>
        /// Same as the message-code overload, but the chat carries free text.
        /// </summary>
        public void SendChat(ChatType type, string message)
        {
            if (this.State == SocketClientState.ROOM_JOINED)
            {
                ChatCommand cmd = new ChatCommand();
                cmd.SetPublishValues(type, message);
                this.SendAsync(cmd);
            }
        }
		#endregion

	}
}
