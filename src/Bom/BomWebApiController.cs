/*
 * Queues response actions from any thread and runs them later on the main thread, and wraps the
 * server requests the screens use. AddResponseAction appends to a lock-guarded add list. A hidden
 * Updater component's Update calls UpdateSystem, which moves that list into a main-thread list,
 * counts each delay down in real time and runs the actions that are due. Each wrapped request
 * raises a shared counter that keeps the connecting indicator up while any request is pending.
 * Shared handlers turn errors into popups before calling back. Initialize must run first, because
 * it creates the Updater that drives the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// WebAPI コントローラ
	/// </summary>
	/// <remarks>
	/// 別スレッドで受け取った WebAPI の応答をメインスレッドの Update で処理します。
	/// 画面から使う WebAPI のリクエストもここにまとめています。
	/// </remarks>
	public class BomWebApiController : SystemBase
	{
		/// <summary>
		/// 応答処理の予約情報
		/// </summary>
		private class ResponseActionInfo
		{
			/// <summary>
			/// Runs on the main thread once the delay has elapsed.
			/// </summary>
			public Action action;
			/// <summary>
			/// Remaining delay in seconds. UpdateSystem decreases it in place each frame and runs
			/// the action once it reaches zero or below.
			/// </summary>
			public float time;
		}

		/// <summary>
		/// 応答処理をゲームの Update で回すためのコンポーネント
		/// </summary>
		private class Updater : MonoBehaviour
		{
			/// <summary>
			/// Set by Initialize; while it is null, Update does nothing.
			/// </summary>
			public BomWebApiController m_controller;

			private void Update()
			{
				if( m_controller != null ) {
					m_controller.UpdateSystem();
				}
			}
		}

		// -------------------
		// パブリックメソッド
		// -------------------

		/// <summary>初期化</summary>
		/// <returns>true = 成功</returns>
		public bool Initialize()
		{
			// Uses the same lock as AddResponseAction, so a background thread cannot add an action
			// halfway through the reset; any action still pending is discarded.
			lock( this ) {
				m_isActionAdded = false;
				m_actionAddList.Clear();
			}
			m_actionList.Clear();
			// The connecting indicator's predicate reads this counter, so resetting it to zero
			// lets that indicator end.
			m_requestCount = 0;

			// The Updater is created only once and reused on later calls. It is parented under the
			// engine's top object when one exists, otherwise it stays at the scene root.
			if( m_updater == null ) {
				GameObject obj = new GameObject( "WebApiController" );
				BomGameEngine engine = BomGameEngine.GetInstance();
				if( engine != null && engine.GetTopGameObject() != null ) {
					obj.transform.SetParent( engine.GetTopGameObject().transform, false );
				}
				m_updater = obj.AddComponent<Updater>();
				m_updater.m_controller = this;
			}
			return true;
		}

		/// <summary>
		/// 応答処理を予約します。どのスレッドから呼んでもかまいません。
		/// </summary>
		/// <param name="action">メインスレッドで実行する処理</param>
		/// <param name="time">実行までの秒数</param>
		public void AddResponseAction( Action action, float time )
		{
			// A null action is dropped without an error.
			if( action == null ) {
				return;
			}
			// Only the add list is shared across threads; m_actionList is touched only on the main
			// thread.
			lock( this ) {
				m_isActionAdded = true;
				m_actionAddList.Add( new ResponseActionInfo(){ action = action, time = time } );
			}
		}

		/// <summary>
		/// ログをサーバーに記録します。
		/// </summary>
		/// <param name="logKey">ログの種類</param>
		public void RequestLog( string logKey )
		{
			// Fire-and-forget: there is no callback and no connecting indicator.
			BomWebApi.Request( "system.WriteLog", null, "log_key", logKey );
		}

		/// <summary>
		/// アバターを選択(0)、コインで延長(1)、ダイヤで延長(2)します。
		/// </summary>
		/// <param name="avatarId">アバターID</param>
		/// <param name="chooseType">0=選択 1=コインで延長 2=ダイヤで延長</param>
		/// <param name="callback">成功したら true</param>
		public void RequestChoose( int avatarId, int chooseType, Action<bool> callback )
		{
			BeginRequest();
			// EndRequest runs before the handler, so the counter drops before any error popup or
			// callback.
			BomWebApi.Request( "avatar.Choose", ( BomWebApiError err ) => {
				EndRequest();
				OnResultResponse( err, callback );
			}, "avatar_id", avatarId, "choose_type", chooseType );
		}

		/// <summary>
		/// フレンド対戦の部屋を作ります。
		/// </summary>
		/// <param name="isTreat">おごり部屋か</param>
		/// <param name="callback">作った部屋。失敗したら null</param>
		public void RequestCreateFriendRoom( bool isTreat, Action<RoomData> callback )
		{
			BeginRequest();
			// The bool is sent to the server as 1 or 0.
			BomWebApi.Request<RoomData>( "friendbattle.CreateRoom", ( BomWebApiError err, RoomData roomData ) => {
				EndRequest();
				OnRoomResponse( err, roomData, callback );
			}, "is_treat", isTreat ? 1 : 0 );
		}

		/// <summary>
		/// 部屋番号からフレンド対戦の部屋を探します。
		/// </summary>
		/// <param name="passPhrase">部屋番号</param>
		/// <param name="callback">見つかった部屋。失敗したら null</param>
		public void RequestGetFriendRoom( string passPhrase, Action<RoomData> callback )
		{
			BeginRequest();
			BomWebApi.Request<RoomData>( "friendbattle.GetRoom", ( BomWebApiError err, RoomData roomData ) => {
				EndRequest();
				OnRoomResponse( err, roomData, callback );
			}, "pass_phrase", passPhrase );
		}

		/// <summary>
		/// フレンド対戦の部屋を片付けます。
		/// </summary>
		/// <param name="callback">終了時の処理</param>
		/// <param name="isShowError">失敗をポップアップで知らせるか</param>
		/// <param name="terminate">終了処理中に呼ぶ場合 true (通信中表示もエラー表示もしない)</param>
		public void RequestClearFriendRoom( Action callback, bool isShowError = true, bool terminate = false )
		{
			// During termination both BeginRequest and EndRequest are skipped, so the counter
			// stays balanced and no indicator starts.
			if( !terminate ) {
				BeginRequest();
			}
			BomWebApi.Request( "friendbattle.ClearRoom", ( BomWebApiError err ) => {
				if( !terminate ) {
					EndRequest();
				}
				// A popup is shown only on error with isShowError set and terminate false, and the
				// callback runs after the popup. In every other case, errors included, the
				// callback runs directly.
				if( err != null && isShowError && !terminate ) {
					PopupSequence.OpenErrorPopup( err, callback );
					return;
				}
				if( callback != null ) {
					callback();
				}
			} );
		}

		/// <summary>
		/// ランキング報酬の一覧を取得します。失敗の表示は呼び出し側で行います。
		/// </summary>
		/// <param name="callback">取得した一覧。失敗したら null</param>
		public void RequestGetRankingRewardList( Action<RankingRewardList> callback )
		{
			BeginRequest();
			BomWebApi.Request<RankingRewardList>( "onlinebattle.GetRankingRewardList", ( BomWebApiError err, RankingRewardList list ) => {
				EndRequest();
				if( callback != null ) {
					// On failure the callback gets null and no popup is shown here.
					callback( err != null ? null : list );
				}
			} );
		}

		/// <summary>
		/// ストアレビューへ進んだことを記録します。
		/// </summary>
		/// <param name="callback">成功したら true</param>
		public void RequestReview( Action<bool> callback )
		{
			BeginRequest();
			BomWebApi.Request( "profile.Review", ( BomWebApiError err ) => {
				EndRequest();
				OnResultResponse( err, callback );
			} );
		}

		// -------------------
		// プライベートメソッド
		// -------------------

		/// <summary>
		/// システム処理（Update で常時実行）
		/// </summary>
		private void UpdateSystem()
		{
			// 予約一時処理
			if( m_isActionAdded ) {
				// The flag is first read without the lock as a cheap check. An action added just
				// after that read stays flagged and is picked up next frame.
				lock( this ) {
					m_isActionAdded = false;
					m_actionList.AddRange( m_actionAddList );
					m_actionAddList.Clear();
				}
			}

			// When idle, the timestamp is refreshed so the next batch's first delta is one frame.
			// For example, after a 10-second idle period, a 0.5 s delay is not consumed instantly.
			if( m_actionList.Count <= 0 ) {
				m_lastTime = Time.realtimeSinceStartup;
				return;
			}

			// 予約順に実行する (ポーズ中も実時間で進める)
			float now = Time.realtimeSinceStartup;
			// realtimeSinceStartup ignores time scale, so delays keep running while the game is
			// paused.
			float deltaTime = now - m_lastTime;
			m_lastTime = now;
			List<ResponseActionInfo> execList = null;
			// The index only advances when nothing is removed. Example: [A 0.1, B 0.5] with a
			// delta of 0.2 removes A at n=0; B slides to n=0 and drops to 0.3, then n becomes 1
			// and the loop ends.
			for( int n = 0; n < m_actionList.Count; ) {
				ResponseActionInfo info = m_actionList[n];
				info.time -= deltaTime;
				if( info.time <= 0.0f ) {
					m_actionList.RemoveAt( n );
					if( execList == null ) {
						execList = new List<ResponseActionInfo>();
					}
					execList.Add( info );
					continue;
				}
				++n;
			}
			// Due actions run only after the scan, so an action that queues further actions cannot
			// disturb the iteration; those new actions run on a later frame at the earliest.
			if( execList != null ) {
				foreach( ResponseActionInfo info in execList ) {
					info.action();
				}
			}
		}

		/// <summary>
		/// 通信中表示を開始します。
		/// </summary>
		private void BeginRequest()
		{
			// Only the step from 0 to 1 starts the indicator, and its predicate keeps it visible
			// while any request is outstanding.
			++m_requestCount;
			if( m_requestCount == 1 ) {
				BomGameEngine.GetInstance().GetUIController().StartConnecting( () => m_requestCount > 0 );
			}
		}

		/// <summary>
		/// 通信中表示を終了します。
		/// </summary>
		private void EndRequest()
		{
			// The counter never goes below zero, even if Initialize reset it while requests were
			// still in flight.
			if( m_requestCount > 0 ) {
				--m_requestCount;
			}
		}

		/// <summary>
		/// 成否だけを返す応答処理 (失敗はポップアップで知らせてから false)
		/// </summary>
		private void OnResultResponse( BomWebApiError err, Action<bool> callback )
		{
			// The caller receives false only after the error popup closes.
			if( err != null ) {
				PopupSequence.OpenErrorPopup( err, () => {
					if( callback != null ) {
						callback( false );
					}
				} );
				return;
			}
			if( callback != null ) {
				callback( true );
			}
		}

		/// <summary>
		/// 部屋の応答処理
		/// </summary>
		private void OnRoomResponse( BomWebApiError err, RoomData roomData, Action<RoomData> callback )
		{
			// A missing room counts as a failure; if err is null, an error with the
			// connection-error language key is built for the popup.
			if( err != null || roomData == null ) {
				PopupSequence.OpenErrorPopup( err ?? new BomWebApiError( "lang:WebApi.connectionError" ), () => {
					if( callback != null ) {
						callback( null );
					}
				} );
				return;
			}
			if( callback != null ) {
				callback( roomData );
			}
		}

		// -------------------
		// メンバー変数
		// -------------------

		private bool m_isActionAdded;
		/// <summary>
		/// Filled from any thread under the lock and emptied by UpdateSystem.
		/// </summary>
		private List<ResponseActionInfo> m_actionAddList = new List<ResponseActionInfo>();
		private List<ResponseActionInfo> m_actionList = new List<ResponseActionInfo>();
		private int m_requestCount;
		/// <summary>
		/// Real time of the previous UpdateSystem call, used to measure each delta.
		/// </summary>
		private float m_lastTime;
		private Updater m_updater;
	}
}
