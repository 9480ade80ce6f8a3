/*
 * Defines the binary form of a matched player and a client that runs the matching-server protocol
 * on top of the base socket client. MatchingPlayer writes and reads its three nested parameter
 * blocks, followed by an 18-byte tail holding the entry number, entry time, group byte and dealer
 * flag. MatchingSocketClient turns incoming header codes into command objects, changes state on
 * join and leave responses, and passes received commands on to typed events. The entry, cancel,
 * friend-close and leave waits each block on a ManualResetEvent with a timeout, and the receive
 * path sets these events. When an entry, cancel or friend-close wait runs out, the client switches
 * to TIMEOUT and disconnects.
 */
using Garvetra.Bom.Net.Matching.Commands;
using Garvetra.Absoc;
using System;
using System.Threading;

namespace Garvetra.Bom.Net.Matching
{
	/// <summary>
	/// プレイヤー情報。
	/// </summary>
	public class MatchingPlayer :
		IAbsocSerializable
	{
		#region プロパティ
		/// <summary>
		/// プレイヤー基本情報を取得する。
		/// </summary>
		/// <value>プレイヤー基本情報。</value>
		public PlayerBasicParams BasicParams { get; private set; }
	
		/// <summary>
		/// プレイヤー状態を取得する。
		/// </summary>
		/// <value>プレイヤー状態。</value>
		public PlayerStatus Status { get; private set; }

		/// <summary>
		/// バトルスコアを取得する。
		/// </summary>
		/// <value>バトルスコア。</value>
		public BattleScore BattleScore { get; private set; }

		/// <summary>
		/// エントリーNoを取得する。
		/// </summary>
		/// <value>エントリーNo。</value>
		public UInt64 EntryNo { get; private set; }

		/// <summary>
		/// エントリー時間を取得する。
		/// </summary>
		/// <value>エントリー時間。</value>
		public Int64 EntryTime { get; private set; }
		
		/// <summary>
		/// マッチンググループIDを取得する。
		/// </summary>
		/// <value>マッチンググループID。</value>
		public MatchingGroupType MatchingGroup { get; private set; }
		
		/// <summary>
		/// ディーラーモードを取得する。
		/// </summary>
		/// <value>ディーラーモード。</value>
		public bool IsDealer { get; private set; }

		/// <summary>
		/// シリアライズ後のデータサイズを取得する。
		/// </summary>
		/// <value>バッファサイズ。</value>
		public UInt32 Size {
			// Adds the three nested blocks' sizes to 18 fixed bytes: 8 for EntryNo, 8 for
			// EntryTime, 1 for the group byte and 1 for the flag, since sizeof(bool) is 1 in C#.
			// For example, nested blocks of 40, 12 and 20 bytes give 90.
			get {
				UInt32 size = 0;
				size += this.BasicParams.Size;
				size += this.Status.Size;
				size += this.BattleScore.Size;
				size += sizeof(UInt64);	// EntryNo
				size += sizeof(Int64);	// EntryTime
				size += sizeof(byte);	// MatchingGroup
				size += sizeof(bool);	// IsDealer
				return size;
			}
		}
		#endregion

		#region 初期化/終了処理
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public MatchingPlayer()
		{
			// The nested objects are created only here; both Reset overloads and Deserialize reuse
			// them in place, so they are never null afterwards.
			this.BasicParams = new PlayerBasicParams();
			this.Status = new PlayerStatus();
			this.BattleScore = new BattleScore();
		}

		/// <summary>
		/// データを初期化する。
		/// </summary>
		public void Reset()
		{
			this.BasicParams.Reset();
			this.Status.Reset();
			this.BattleScore.Reset();
			this.EntryNo = 0;
			this.EntryTime = 0;
			this.MatchingGroup = MatchingGroupType.EMPTY;
			this.IsDealer = false;
		}

		/// <summary>
		/// 参照元インスタンスのデータで初期化する。
		/// </summary>
		/// <param name="src">参照元インスタンス。</param>
		public void Reset(MatchingPlayer src)
		{
			// Copies field by field into this instance's existing nested objects; src must not be
			// null.
			this.BasicParams.Reset(src.BasicParams);
			this.Status.Reset(src.Status);
			this.BattleScore.Reset(src.BattleScore);
			this.EntryNo = src.EntryNo;
			this.EntryTime = src.EntryTime;
			this.MatchingGroup = src.MatchingGroup;
			this.IsDealer = src.IsDealer;
		}
		#endregion

		#region シリアライズ処理
		/// <summary>
		/// 指定されたバッファからデータを読み込む。
		/// </summary>
		/// <param name="buffer">バッファ。</param>
		/// <param name="offset">バッファ先頭オフセット。</param>
		/// <param name="length">バッファ長。</param>
		/// <returns>読み込んだバイト数。サイズ不足時には0を返す。</returns>
		public int Deserialize(byte[] buffer, int offset, int length)
		{
			int readSize = 0;
			// Reset runs first, so when the size check fails the instance keeps its cleared
			// defaults and 0 is returned.
			this.Reset();
			// Compares length minus offset with Size, so length acts as an end position in buffer:
			// length 100 and offset 10 leave 90 bytes, which is enough only if Size is at most 90.
			// The same length is then passed to each nested Deserialize.
			if (length - offset >= this.Size) {
				// Each nested block returns its byte count, which moves the read position forward
				// for the next block.
				readSize += this.BasicParams.Deserialize(buffer, offset + readSize, length);
				readSize += this.Status.Deserialize(buffer, offset + readSize, length);
				readSize += this.BattleScore.Deserialize(buffer, offset + readSize, length);
				// The stream window covers only the 18-byte tail after the nested blocks; 2 *
				// sizeof(byte) counts the group byte and the dealer flag.
				using (var ms = new System.IO.MemoryStream(buffer, offset + readSize, (int)sizeof(UInt64) + sizeof(Int64) + 2 * sizeof(byte))) {
					using (var r = new System.IO.BinaryReader(ms)) {
						// BinaryReader reads little-endian, which matches the BinaryWriter used in
						// Serialize.
						this.EntryNo = r.ReadUInt64();
						readSize += sizeof(UInt64);
						this.EntryTime = r.ReadInt64();
						readSize += sizeof(Int64);
						// The group is stored as one byte; Enum.ToObject accepts a byte that
						// matches no named member without throwing.
						this.MatchingGroup = (MatchingGroupType)Enum.ToObject(typeof(MatchingGroupType), r.ReadByte());
						readSize += sizeof(byte);
						// ReadBoolean consumes one byte and treats any nonzero byte as true.
						this.IsDealer = r.ReadBoolean();
						readSize += sizeof(byte);
					}
				}
			}
			return readSize;
		}

		/// <summary>
		/// 指定されたバッファにデータを書き込む。
		/// </summary>
		/// <param name="buffer">バッファ。</param>
		/// <param name="offset">バッファ先頭オフセット。</param>
		/// <returns>書き込んだバイト数。サイズ不足時には0を返す。</returns>
		public int Serialize(byte[] buffer, int offset)
		{
			int writeSize = 0;
			// Checks against buffer.Length, unlike Deserialize; if the buffer is too small,
			// nothing is written and 0 is returned.
			if (buffer.Length - offset >= this.Size) {
				writeSize += this.BasicParams.Serialize(buffer, offset + writeSize);
				writeSize += this.Status.Serialize(buffer, offset + writeSize);
				writeSize += this.BattleScore.Serialize(buffer, offset + writeSize);
				// A writable MemoryStream over the caller's buffer lets BinaryWriter write
				// straight into it at this position, capped at the 18-byte tail.
				using (var ms = new System.IO.MemoryStream(buffer, offset + writeSize, (int)sizeof(UInt64) + sizeof(Int64) + 2 * sizeof(byte), true)) {
					using (var w = new System.IO.BinaryWriter(ms)) {
						w.Write(this.EntryNo);
						writeSize += sizeof(UInt64);
						w.Write(this.EntryTime);
						writeSize += sizeof(Int64);
						w.Write((byte)this.MatchingGroup);
						writeSize += sizeof(byte);
						// Write(bool) writes one byte, 1 for true and 0 for false.
						w.Write(this.IsDealer);
						writeSize += sizeof(byte);
					}
				}
			}
			return writeSize;
		}
		#endregion
	}

	/// <summary>
	/// マッチングサーバに対してTCP通信を行うクライアント。
	/// </summary>
	public class MatchingSocketClient :
		SocketClient
	{
		/// <summary>
		/// 切断タイムアウト時間。
		/// </summary>
		private const int LEAVE_TIMEOUT = 3000;
		
		/// <summary>
		/// エントリータイムアウト時間。
		/// </summary>
		private const int ENTRY_TIMEOUT = 20000;
		
		/// <summary>
		/// キャンセルタイムアウト時間。
		/// </summary>
		private const int CANCEL_TIMEOUT = 20000;
		
		/// <summary>
		/// 対戦終了タイムアウト時間。
		/// </summary>
		private const int FRIEND_CLOSE_TIMEOUT = 10000;
		
		#region メンバ変数
		/// <summary>
		/// 切断完了通知。
		/// </summary>
		private ManualResetEvent leaveDone = new ManualResetEvent(false);
		
		/// <summary>
		/// マッチング開始完了通知。
		/// </summary>
		private ManualResetEvent entryDone = new ManualResetEvent(false);
		
		/// <summary>
		/// マッチングキャンセル完了通知。
		/// </summary>
		private ManualResetEvent cancelDone = new ManualResetEvent(false);
		
		/// <summary>
		/// 対戦終了完了通知。
		/// </summary>
		private ManualResetEvent friendCloseDone = new ManualResetEvent(false);
		
		/// <summary>
		/// ロックオブジェクト。
		/// </summary>
		private object lockObject = new object();
		#endregion
		
		#region 初期化/終了処理
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public MatchingSocketClient()
		{
			// The join request sent in OnAccept reads from this instance.
			this.JoinParams = new MatchingJoinParams();
		}
		#endregion
		
		#region イベント
		/// <summary>
		/// マッチング参加レスポンス受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.JoinCommand>> OnReceiveJoinResponse;
		
		/// <summary>
		/// マッチング開始受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.EntryCommand>> OnEntry;
		
		/// <summary>
		/// マッチング開始失敗受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.EntryCommand>> OnEntryFailed;
		
		/// <summary>
		/// マッチングキャンセル受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.UnentryCommand>> OnUnentry;
		
		/// <summary>
		/// マッチング成立受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.CompleteCommand>> OnMatchingComplete;
		
		/// <summary>
		/// マッチング失敗受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.FailedCommand>> OnMatchingFailed;
		
		/// <summary>
		/// ゲーム開始受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.BeginBattleCommand>> OnBeginBattle;
		
		/// <summary>
		/// マップ変更受信イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.ChangeMapCommand>> OnMapChange;
		
		/// <summary>
		/// 対戦終了イベント。
		/// </summary>
		public event EventHandler<SocketReceiveEventArgs<Garvetra.Bom.Net.Matching.Commands.CloseCommand>> OnClose;
		#endregion
		
		#region プロパティ
		/// <summary>
		/// マッチング参加条件を取得する。
		/// </summary>
		/// <value>マッチング参加条件。</value>
		public MatchingJoinParams JoinParams { get; private set; }
		
		/// <summary>
		/// ロックオブジェクトを取得する。
		/// </summary>
		/// <value>ロックオブジェクト。</value>
		public object LockObject {
			get {
				return this.lockObject;
			}
		}
		#endregion
		
		/// <summary>
		/// Blocks the calling thread for up to 20 seconds until OnPreReceive sees the entry command
		/// and sets entryDone. If the wait expires, the state becomes TIMEOUT, the base Disconnect
		/// runs and OnPreStateChanged is raised.
		/// </summary>
		protected override void OnConnectStart(EventArgs e)
		{
			this.entryDone.Reset();
			if (!this.entryDone.WaitOne(ENTRY_TIMEOUT, false)) {
				this.State = SocketClientState.TIMEOUT;
				base.Disconnect();
				this.OnPreStateChanged(e);
			}
		}
		
		/// <summary>
		/// Runs on a thread-pool thread queued by Unentry and waits up to 20 seconds for
		/// cancelDone, which the unentry, failed, complete, begin-battle and close replies all set.
		/// </summary>
		private void OnCancelStart(object e)
		{
			if (!this.cancelDone.WaitOne(CANCEL_TIMEOUT, false)) {
				this.State = SocketClientState.TIMEOUT;
				base.Disconnect();
				this.OnPreStateChanged(new EventArgs());
			}
		}
		
		/// <summary>
		/// Queued by CloseFriendBattle; only the close reply sets friendCloseDone, and after 10
		/// seconds without it the client times out and disconnects in the same way as
		/// OnCancelStart.
		/// </summary>
		private void OnFriendCloseStart(object e)
		{
			if (!this.friendCloseDone.WaitOne(FRIEND_CLOSE_TIMEOUT, false)) {
				this.State = SocketClientState.TIMEOUT;
				base.Disconnect();
				this.OnPreStateChanged(new EventArgs());
			}
		}
		
		/// <summary>
		/// Builds an empty command object for a received header code so the base class can fill it;
		/// several codes share one type, and any unlisted code yields null.
		/// </summary>
		protected override SocketCommand CreateCommandObject(SocketCommandHeader header)
		{
			SocketCommand cmd = null;
			switch (header.Command) {
				case 0x21100001:
				case 0x21200001:
					cmd = new JoinCommand();
					break;
				case 0x21100002:
				case 0x21200002:
					cmd = new LeaveCommand();
					break;
				case 0x21800010:
					cmd = new EntryCommand();
					break;
				case 0x21800011:
				case 0x21100011:
				case 0x21200011:
					cmd = new UnentryCommand();
					break;
				case 0x21800012:
					cmd = new FailedCommand();
					break;
				case 0x21800013:
					cmd = new CompleteCommand();
					break;
				case 0x21800014:
				case 0x21400014:
					cmd = new BeginBattleCommand();
					break;
				case 0x21800015:
				case 0x21400015:
					cmd = new ChangeMapCommand();
					break;
				case 0x21800018:
				case 0x21400018:
					cmd = new CloseCommand();
					break;
			}
			return cmd;
		}
		
		protected override SocketClientState ChangeState(
						SocketClientState currentState, 
						SocketCommand cmd)
		{
			// Only codes 0x21200001 and 0x21200002 change state; every other command returns
			// currentState unchanged.
			var nextState = currentState;
			switch (cmd.Header.Command) {
				// ルーム参加コマンド
				case 0x21200001:
					var joinCmd = cmd as JoinCommand;
					// A command that is not a JoinCommand counts as rejected, just like a result
					// code other than SUCCESS.
					if (joinCmd != null && joinCmd.ResultCode == MatchingJoinResult.SUCCESS) {
						// 成功
						nextState = SocketClientState.ROOM_JOINED;
					} else {
						// 失敗
						nextState = SocketClientState.ROOM_REJECTED;
					}
					break;
				// 切断コマンド
				case 0x21200002:
					// Releases the wait in OnDisconnect, then the state becomes DISCONNECTED.
					this.leaveDone.Set();
					nextState = SocketClientState.DISCONNECTED;
					break;
			}
			return nextState;
		}
		
		protected override void OnAccept(EventArgs e)
		{
			// The join request goes out only in the ACCEPTED state; in any other state, accepting
			// does nothing.
			if (State == SocketClientState.ACCEPTED) {
				var joinCmd = new JoinCommand();
				joinCmd.SetRequestValues(JoinParams);
				this.SendAsync(joinCmd);
			}
		}
		
		protected override void OnDisconnect(EventArgs e)
		{
			// Only a joined client sends a leave request; in other states the disconnect goes
			// ahead without one.
			if (State == SocketClientState.ROOM_JOINED) {
				try {
					// The event is reset before sending so that a fast leave reply still leaves it
					// set for the wait below; the wait's result is ignored, so the disconnect
					// continues after 3 seconds either way.
					this.leaveDone.Reset();
					var leaveCmd = new LeaveCommand();
					leaveCmd.SetRequestValues();
					this.SendAsync(leaveCmd);
					// 切断後にリスナを止めるとタイムアウトするので待つ
					this.leaveDone.WaitOne(LEAVE_TIMEOUT, false);
				}
				catch (Exception) {
					// 送れなくてもエラーにはしない
				}
			}
		}
		
		protected override void OnPreReceive(SocketReceiveEventArgs<SocketCommand> e)
		{
			// Incomplete receive arguments are ignored and raise no event.
			if (e == null || e.Command == null || e.Command.Header == null) {
				return;
			}
			
			// Codes that CreateCommandObject builds but that are not listed here, such as
			// 0x21400014 or 0x21100001, raise no event from this method.
			switch (e.Command.Header.Command) {
				// ルーム参加レスポンス受信
				case 0x21200001:
					var joinCmd = e.Command as JoinCommand;
					if (joinCmd != null && this.OnReceiveJoinResponse != null) {
						this.OnReceiveJoinResponse(this, new SocketReceiveEventArgs<JoinCommand>(joinCmd, e.Size));
					}
					break;
				// 切断レスポンス受信
				case 0x21200002:
					// なにもしない
					break;
				// エントリーコマンド受信
				case 0x21800010:
					var entryCmd = e.Command as EntryCommand;
					// entryDone is set before the result is checked, so a failed entry also ends
					// the wait in OnConnectStart without a timeout; results other than FAILED or
					// SUCCESS raise neither event.
					this.entryDone.Set();
					if (entryCmd != null && entryCmd.Result == ResultCode.FAILED && this.OnEntryFailed != null) {
						this.OnEntryFailed(this, new SocketReceiveEventArgs<EntryCommand>(entryCmd, e.Size));
					}
					else if (entryCmd != null && entryCmd.Result == ResultCode.SUCCESS && this.OnEntry != null) {
						this.OnEntry(this, new SocketReceiveEventArgs<EntryCommand>(entryCmd, e.Size));
					}
					break;
				// マッチング取消コマンド受信
				case 0x21800011:
				case 0x21200011:
					var unentryCmd = e.Command as UnentryCommand;
					// cancelDone is set even when no handler is attached, which ends
					// OnCancelStart's wait.
					this.cancelDone.Set();
					if (unentryCmd != null && this.OnUnentry != null) {
						this.OnUnentry(this, new SocketReceiveEventArgs<UnentryCommand>(unentryCmd, e.Size));
					}
					break;
				// マッチング失敗コマンド受信
				case 0x21800012:
					var failedCmd = e.Command as FailedCommand;
					// Failed, complete and begin-battle replies also set cancelDone, so any of
					// them ends a pending cancel wait.
					this.cancelDone.Set();
					if (failedCmd != null && this.OnMatchingFailed != null) {
						this.OnMatchingFailed(this, new SocketReceiveEventArgs<FailedCommand>(failedCmd, e.Size));
					}
					break;
				// マッチング成立コマンド受信
				case 0x21800013:
					var completeCmd = e.Command as CompleteCommand;
					this.cancelDone.Set();
					if (completeCmd != null && this.OnMatchingComplete != null) {
						this.OnMatchingComplete(this, new SocketReceiveEventArgs<CompleteCommand>(completeCmd, e.Size));
					}
					break;
				// ゲーム開始コマンド受信
				case 0x21800014:
					var beginBattleCmd = e.Command as BeginBattleCommand;
					this.cancelDone.Set();
					if (beginBattleCmd != null && this.OnBeginBattle != null) {
						this.OnBeginBattle(this, new SocketReceiveEventArgs<BeginBattleCommand>(beginBattleCmd, e.Size));
					}
					break;
				// マップ変更受信
				case 0x21800015:
					var changeMapCmd = e.Command as ChangeMapCommand;
					// A map change sets no event, so it ends no pending wait.
					if (changeMapCmd != null && this.OnMapChange != null) {
						this.OnMapChange(this, new SocketReceiveEventArgs<ChangeMapCommand>(changeMapCmd, e.Size));
					}
					break;
				// 対戦終了コマンド受信
				case 0x21800018:
					var closeCmd = e.Command as CloseCommand;
					// Close sets both events, which ends either a pending cancel wait or a pending
					// friend-close wait.
					this.cancelDone.Set();
					this.friendCloseDone.Set();
					if (closeCmd != null && this.OnClose != null) {
						this.OnClose(this, new SocketReceiveEventArgs<CloseCommand>(closeCmd, e.Size));
					}
					break;
			}
		}
		
		/// <summary>
		/// マッチングを取り消す。
		/// </summary>
		public void Unentry()
		{
			// Each request method below sends only in ROOM_JOINED; in any other state the call
			// does nothing.
			if (State == SocketClientState.ROOM_JOINED) {
				var unentryCmd = new UnentryCommand();
				unentryCmd.SetRequestValues();
				// The event is reset before SendAsync so that a reply arriving before the queued
				// worker starts waiting is not lost.
				this.cancelDone.Reset();
				this.SendAsync(unentryCmd);
				// The timeout wait runs on the thread pool, so Unentry returns at once.
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnCancelStart));
			}
		}
		
		/// <summary>
		/// 対戦開始を知らせる。
		/// </summary>
		public void BeginBattle()
		{
			// BeginBattle and ChangeMap wait for no reply and start no timeout.
			if (State == SocketClientState.ROOM_JOINED) {
				var beginBattleCmd = new BeginBattleCommand();
				beginBattleCmd.SetPublishValues();
				this.SendAsync(beginBattleCmd);
			}
		}
		
		/// <summary>
		/// マップ変更を知らせる。
		/// </summary>
		public void ChangeMap(UInt32 map_situation_id, SByte map_level, Boolean use_fire_radar)
		{
			if (State == SocketClientState.ROOM_JOINED) {
				var chagneMapCmd = new ChangeMapCommand();
				// The arguments are passed to the command unchanged.
				chagneMapCmd.SetPublishValues(map_situation_id, map_level, use_fire_radar);
				this.SendAsync(chagneMapCmd);
			}
		}

		/// <summary>
		/// 友達対戦を終了する。
		/// </summary>
		public void CloseFriendBattle()
		{
			if (State == SocketClientState.ROOM_JOINED) {
				var closeCmd = new CloseCommand();
				closeCmd.SetPublishValues();
				// Uses the same reset-before-send order as Unentry, with its own event and a
				// 10-second wait.
				this.friendCloseDone.Reset();
				this.SendAsync(closeCmd);
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnFriendCloseStart));
			}
		}
	}
}
