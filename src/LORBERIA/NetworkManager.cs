/*
 * Queues HTTP requests and runs them one at a time, oldest first. Callers build a PostRequest or
 * GetRequest, set its timeout and callbacks before it starts, Add it to the queue and call Start.
 * UpdateSystem, called each frame by its owner, then starts the head request, polls it and removes
 * it once it reports finished, so the next request begins on a later frame. A Request is
 * single-use: once started it stays started, and its WWW is disposed after the success or error
 * callback, on timeout or on cancel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA
{
	//-------------------------------------------------
	// UAGSゲーム用モジュールの通信でのサーバへのアクセス処理を実施するクラス
	//-------------------------------------------------
	public class NetworkManager : SystemBase
	{
		public class Request
		{
			public delegate void ConnectSuccessDelegate(UnityEngine.WWW www);
			public delegate void ConnectErrorDelegate(UnityEngine.WWW www, string message);

			/// <summary>
			/// Non-null only while a transfer is live; isFinished treats it becoming null after
			/// start as done.
			/// </summary>
			UnityEngine.WWW m_www;
			// タイムアウト
			float		m_timeOut	= 0;
			float		m_startTime	= 0;
			string		m_errorMessage;
			// コネクション
			private bool m_isStart = false;
			private ConnectSuccessDelegate	m_callbackSuccess;
			private ConnectErrorDelegate	m_callbackError;

			// 派生クラス
			protected Request()
			{

			}

			//-------------------------------------------------
			// 0.リクエスト送信開始
			public virtual bool Start()
			{
				// 派生先で実装
				return false;
			}

			//-------------------------------------------------
			// 1.タイムアウト時間設定(必要なら)
			public void SetTimeOut(float second)
			{
				// 始まってたらとりけす
				if ( m_isStart ) {
					return;
				}
				m_timeOut = second;
			}

			//------------------------------------------------
			// 2.コールバック設定
			public void SetCallback(ConnectSuccessDelegate success, ConnectErrorDelegate error = null)
			{
				// 始まってたらとりけす
				if ( m_isStart ) {
					return;
				}
				m_callbackSuccess = success;
				m_callbackError = error;
			}

			//-------------------------------------------------
			// 3.リクエストキャンセル
			public void Cancel()
			{
				// 始まっていなければとりけす
				if ( m_isStart == false || m_www == null ) {
					return;
				}
				// Cancel fires no callback; the message is only stored.
				m_errorMessage = "message=Cancel, url=" + m_www.url;
				DeleteConnection();

				// 予備
				m_startTime = 0;
			}

			//-------------------------------------------------
			// m_wwwを扱わないとデータ取得ができないので
			// 毎フレームこの関数呼ぶ
			// 扱うデータがないのに呼び出すのは勘弁
			// 例外的にm_www==nullを定数で1にした。
			public virtual bool Update()
			{
				// Returns true when the request has ended on this call or an earlier one, and
				// false before start or while the transfer is still running.
				if ( m_isStart == false ) {
					return false;
				}

				if ( m_www == null ) {
					return true;
				}

				// 実行中
				if ( m_www.isDone == false ) {
					// タイムアウトの取り扱い
					if ( 0 < m_timeOut && (Time.time - m_startTime) >= m_timeOut ) {
						// タイムアウトしました
						m_errorMessage = "message=TimeOut, url=" + m_www.url;
						// A zero timeout never expires. With m_timeOut 5 and a start at Time.time
						// 10, the first call at 15 or later lands here. Time.time is frame time,
						// so the check is only as fine as the frame rate.
						if ( m_callbackError != null ) {
							m_callbackError(m_www, m_errorMessage);
						}
						// コネクション停止
						DeleteConnection();
						// 終了
						return true;
					}
					return false;
				}

				// 完了
				if ( ( m_www.error == null || m_www.error.Equals(string.Empty) ) == false ) {
					// エラーの取り扱い
					m_errorMessage = "message=" + m_www.error + ", url=" + m_www.url;
					// エラーコールバック
					if ( m_callbackError != null ) {
						// Any non-empty WWW error picks the error path, and anything else counts
						// as success. Both callbacks run before DeleteConnection, so the WWW can
						// still be read inside them, but it is disposed right after, and callbacks
						// must not keep it.
						m_callbackError(m_www, m_errorMessage);
					}
				}
				else {
					// 成功コールバック
					if ( m_callbackSuccess != null ) {
						m_callbackSuccess(m_www);
					}
				}

				// コネクションを破棄
				DeleteConnection();
				return true;
			}

			//-------------------------------------------------
			// 4.リクエスト送信終了の確認
			public bool isFinished()
			{
				// 始まってないなら終わってる判定だめぽ
				if ( m_isStart == false ) {
					// A request that has not started does not count as finished, so one that never
					// starts never leaves the queue.
					return false;
				}
				return m_www == null;
			}

			public bool isStarted() { return m_isStart; }

			protected bool startRequest(string url, byte[] data, Dictionary<string, string> header)
			{
				// もう出発してたら駄目よ
				if ( m_isStart ) {
					return false;
				}

				// The timeout is measured from here, the moment the WWW is created.
				m_startTime = Time.time;

				// A null data array makes WWW issue a GET; headers are passed only when given.
				if ( header == null ) {
					m_www = new UnityEngine.WWW(url, data);
				}
				else {
					m_www = new UnityEngine.WWW(url, data, header);
				}

				// 通信開始
				m_isStart = true;

				return true;
			}

			private void DeleteConnection()
			{
				// コネクションの破壊
				m_www.Dispose();
				m_www = null;
			}
		} // public Request

		//-------------------------------------------------
		public class PostRequest : Request
		{
			// WWWに渡すための保持情報
			string m_url;
			byte[] m_data;
			Dictionary<string, string> m_header;

			// コンストラクタ
			public PostRequest(string url, WWWForm form, Dictionary<string, string> header = null) : base()
			{
				// Caller headers go in first and the form's headers after, so a key in both takes
				// the form's value. The body is read from form.data once, here.
				m_header = new Dictionary<string, string>();

				// ヘッダーがnull出ないなら最初に指定
				if ( header != null ) {
					foreach ( KeyValuePair<string, string> pair in header ) {
						m_header[pair.Key] = pair.Value;
					}
				}
				
				// フォームのヘッダーを追加する
				foreach ( KeyValuePair<string, string> pair in form.headers ) {
					m_header[System.Convert.ToString(pair.Key)] = System.Convert.ToString(pair.Value);
				}

				m_url = url;
				m_data = form.data;
			}


			// リクエスト送信開始
			override public bool Start()
			{
				return startRequest(m_url, m_data, m_header);
			}
		}

		//---------------------------------------------
		public class GetRequest : Request
		{
			// WWWに渡すための保持情報
			string m_url;
			Dictionary<string, string> m_header;

			// コンストラクタ
			public GetRequest(string url, Dictionary<string, string> header = null) : base()
			{
				m_url = url;
				m_header = header;
			}

			//-------------------------------------------------
			override public bool Start()
			{
				return startRequest(m_url, null, m_header);
			}
		} // public GetRequest

		//------------------------------------------
		// メンバ変数
		private	bool	m_isTransmission;
		private	List<Request>	m_requestQue = new List<Request>();
		
		//------------------------------------------
		// リクエスト登録
		public bool Add(Request req)
		{
			// Rejects requests that are already started or already queued, so one object is never
			// run twice.
			if ( req.isStarted() || m_requestQue.Contains(req) ) {
				// すでに転送済み
				return false;
			}
			// アドオンする
			m_requestQue.Add(req);
			return true;
		}

		//------------------------------------------
		public bool Clear()
		{
			if ( m_requestQue.Count < 1 ) {
				return false;
			}

			m_isTransmission = false;

			// Only the head can have started, since UpdateSystem starts nothing else, so
			// cancelling it is enough before the whole queue is dropped.
			Request req = m_requestQue[0];
			if ( req.isStarted() ) {
				req.Cancel();
			}
			// リクエストを全て消す
			m_requestQue.Clear();
			
			return true;
		}

		//-------------------------------------------
		// リクエストマネージャー動作開始!!!
		public bool Start()
		{
			// 転送中かリクエストがそもそもないなら処理しない
			if ( m_isTransmission || m_requestQue.Count == 0 ) {
				return false;
			}
			m_isTransmission = true;
			return true;
		}

		//------------------------------------------
		public void UpdateSystem()
		{
			if ( m_isTransmission == false ) {
				return;
			}

			// 先頭のリクエストを進めていく
			Request req = m_requestQue[0];
			// 動かしていないなら動かす
			if ( req.isStarted() == false ) {
				req.Start();
			}
			req.Update();
			if ( req.isFinished() ) {
				// 現在リストから削除

				m_requestQue.Remove(req);
				// 無くなったら停止
				if ( m_requestQue.Count == 0 ) {
					// 停止
					m_isTransmission = false;
				}
			}
		}
	} // public class NetworkManager
}
