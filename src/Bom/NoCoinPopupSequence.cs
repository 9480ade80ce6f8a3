/*
 * Shows a popup when the player lacks the coins or ticket to start a battle, and lets the player
 * buy a ticket, watch a video ad or go to another mode. OnInitialize reads ParamsInfo back from
 * the base class, picks one of four canvas layouts from its flags and wires whichever buttons that
 * layout contains. Every exit plays the disappear animation first. A completed purchase then
 * removes the sequence and runs startCallback; cancel, escape and a finished video ad run
 * cancelCallback; the two battle buttons clear every sequence and change to a new one. OnUpdate
 * drives a task manager used after cancelling.
 */
using System;
using UnityEngine;

namespace Bom
{
	///////////////////////////////////////////////////////////////////////////////////////
	///
	/// @class NoCoinPopupSequence
	/// @brief お金不足ダイアログシーケンス.
	///
	///////////////////////////////////////////////////////////////////////////////////////
	public class NoCoinPopupSequence : BomSequenceBase
	{
		// UI制御
		private BomUIController m_uiController = null;

		// タスク実行・管理
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		// AD 管理用
		private AdManager m_AdManager = null;

		// パラメーター
		private ParamsInfo m_paramsInfo = null;

		// UI
		private LORBERIA.UICanvas m_popupUI = null;
		/// <summary>
		/// Each of these components is optional: it is looked up by name and used only if the
		/// chosen layout contains it.
		/// </summary>
		private LORBERIA.UIComponent m_textPrice = null; //!< 金額表示テキスト
		private LORBERIA.UIComponent m_buttonBuyTicket = null;
		private LORBERIA.UIComponent m_buttonCancel = null; //!< キャンセル
		private LORBERIA.UIComponent m_buttonGame = null;
		private LORBERIA.UIComponent m_buttonComBattle = null; // コンピュータ対戦ボタン
		private LORBERIA.UIComponent m_buttonOnlineBattle = null; // オンライン対戦ボタン
		/// <summary>
		/// Created for every layout; its finish callback closes the popup through the cancel path.
		/// </summary>
		private VideoADsButton m_VideoAds = null;//!< 動画広告ボタン


		// タスクの種類
		private enum TASK_TYPE
		{
			/// <summary>
			/// Index of the only task slot; the information task is queued here after cancelling.
			/// </summary>
			SYSTEM = 0,
			MAX_NUM,
		}

		//======================================================================
		//
		//      サブクラス
		//
		//======================================================================
		/**
		* @brief パラメータ格納クラス.
		*/
		public class ParamsInfo
		{
			/// <summary>
			/// Chooses the price shown, the ticket item bought (friend battle ticket when true,
			/// online battle ticket otherwise) and the video ad location.
			/// </summary>
			public bool isFriend; //!< 友達対戦用かどうか
			public bool isRental = false;
			public bool isSimple = false; //!簡易版ポップアップかどうか
			public bool isRare;
			/// <summary>
			/// When set, this canvas is reused instead of instantiating one, and the resource name
			/// chosen from the flags is ignored.
			/// </summary>
			public LORBERIA.UICanvas popupUI; //!< ポップアップUI
			/// <summary>
			/// Runs after a successful ticket purchase, once the popup has disappeared and the
			/// sequence is removed.
			/// </summary>
			public System.Action startCallback = null; // 「できる」ときのコールバック
			/// <summary>
			/// Runs on cancel, escape or a finished video ad, before the information task is
			/// queued.
			/// </summary>
			public System.Action cancelCallback = null; // 「できない」ときのコールバック
			/// <summary>
			/// Runs inside the blind transition, before all sequences are removed.
			/// </summary>
			public System.Action comBattleCallback = null; // コンピュータ対戦ボタンを押したときのコールバック
			public System.Action onlineBattleCallback = null; // オンライン対戦ボタンを押したときのコールバック
		};

		//======================================================================
		//
		//      メインフロー
		//
		//======================================================================

		/**
		* デフォルトコンストラクタ.
		*/
		public NoCoinPopupSequence()
		: base(null)
		{
		}


		/**
		* コンストラクタ.
		* @param[in] システム情報
		*/
		public NoCoinPopupSequence(ParamsInfo tParam)
		: base(tParam)
		{
		}

		/**
		* 初期化.
		* @param[in]  tPreSeq 前のシーケンスへのポインタ
		*/
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			// システム情報などを取得
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			// The parameter constructor only passes the value to the base class, so it is read
			// back here. A default ParamsInfo sets every flag to false and every callback to null,
			// so the combined layout is used and all callbacks are skipped.
			m_paramsInfo = (GetParam() as ParamsInfo) ?? new ParamsInfo();
			m_AdManager = BomGameEngine.GetInstance().GetAdManager();

			// UI読み込み
			var resName = "UI.NoCoinAndTicketPopup";
			// The flags are checked in this order and the first true one wins. For example, with
			// both isRental and isRare true, UI.NoCoinForRentalPopup is loaded.
			if (m_paramsInfo.isRental) {
				resName = "UI.NoCoinForRentalPopup";
			}
			else if (m_paramsInfo.isSimple) {
				resName = "UI.NoCoinSimplePopup";
			}
			else if (m_paramsInfo.isRare) {
				resName = "UI.NoRareMedalPopup";
			}
			m_popupUI = (m_paramsInfo.popupUI) ?? InstantiateSceneUI(resName);
			m_textPrice = m_popupUI.GetUIComponent("text.Price");
			m_buttonBuyTicket = m_popupUI.GetUIComponent("button.BuyTicket");
			m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");
			m_buttonGame = m_popupUI.GetUIComponent("button.Game");
			m_buttonComBattle = m_popupUI.GetUIComponent("button.ComBattle");
			m_buttonOnlineBattle = m_popupUI.GetUIComponent("button.OnlineBattle");

			// つくるチケット消費金額設定
			if (m_textPrice != null) {
				// The price comes from the same isFriend choice that OnButtonBuyTicket uses for
				// the item, so the displayed and purchased tickets match.
				if (m_paramsInfo.isFriend) {
					// 友達用チケット
					m_textPrice.SetText(BomUIComponent.GetDiamondNumForFriendBattlTicket().ToString());
				}
				else {
					// 通常対戦用チケット
					m_textPrice.SetText(BomUIComponent.GetDiamondNumForOnlineBattlTicket().ToString());
				}
			}

			// ボタンコールバック登録
			if (m_buttonBuyTicket != null) {
				m_buttonBuyTicket.AddDecideEventListener(OnButtonBuyTicket);
			}
			if (m_buttonCancel != null) {
				m_buttonCancel.AddDecideEventListener(OnButtonCancel);
			}
			if (m_buttonGame != null) {
				// Availability is checked once, at load, for the popup ad location; the listener
				// is added even when the button starts non-interactive.
				var isADAvailable = m_AdManager.GetApplilinkManager().IsADAvailable(BomType.AD_LOCATION.AdPopup);
				m_buttonGame.SetButtonInteractive(isADAvailable);
				m_buttonGame.AddDecideEventListener(OnButtonGame);
			}
			if (m_buttonComBattle != null) {
				m_buttonComBattle.AddDecideEventListener(OnButtonComBattle);
			}
			if (m_buttonOnlineBattle != null) {
				// While online battle is locked, the button is hidden instead of wired.
				if (BomUIComponent.IsOnlineBattleUnlocked()) {
					m_buttonOnlineBattle.AddDecideEventListener(OnButtonOnlineBattle);
				}
				else {
					m_buttonOnlineBattle.SetVisibility(false);
				}
			}

			// 動画広告ボタン
			m_VideoAds = VideoADsButton.Create(this, m_popupUI, OnFinishVideoAds);
			if (m_paramsInfo.isFriend) {
				// 友達用
				m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdFriendsStart);
			}
			else {
				// 通常対戦用
				m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdOnlineStart);
			}

			// 表示更新
			OnUpdateSceneUI();
		}

		public override void OnUpdateSceneUI()
		{
			// Refreshes the base scene UI first, then this canvas.
			base.OnUpdateSceneUI();
			m_popupUI.UpdateUI();
		}

		/**
		* @brief 更新.
		*/
		public override void OnUpdate()
		{
			// タスクの実行
			const int processMax = 1;
			// With processMax at 1, only slot 0 (SYSTEM) is executed each frame.
			for (int i = 0; i < processMax; ++i) {
				m_taskManager.Execute(i, true);
			}

			// 入力があればタスク待ちを解除する
			if ( m_uiController.HasInput() ) {
				// Any UI input cuts short a task that is waiting.
				CancelTaskWait();
			}
		}

		/**
		* @brief 終了
		*/
		private void EndSequenceWithStart()
		{
			// The sequence is removed before startCallback runs, so the callback can start new
			// sequences without this popup still registered.
			m_popupUI.Disappear(() => {
                //シーケンスの破棄
			    BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			    if( m_paramsInfo.startCallback != null )
			    {
				    m_paramsInfo.startCallback();
			    }
			});
		}

		/**
		* @brief 終了
		*/
		private void EndSequenceWithCancel()
		{
			m_popupUI.Disappear(() => {
				//シーケンスの破棄
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
				if( m_paramsInfo.cancelCallback != null )
				{
					m_paramsInfo.cancelCallback();
				}
				// インフォメーション表示
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 32, false);
				// Queues the information task and calls OnUpdate directly, so the task manager
				// gets an Execute pass within this callback.
				OnUpdate();
			});
		}

		/**
		* @brief コンピュータ対戦シーケンスへ移行する
		*/
		private void GotoComBattleSequence()
		{
			m_popupUI.Disappear(() => {
				// The blind covers the switch; RemoveAll clears every registered sequence before
				// Change starts stage selection.
				StartBlind(() => {
					if (m_paramsInfo.comBattleCallback != null) {
						m_paramsInfo.comBattleCallback();
					}

					// シーケンス開始
					BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
					BomGameEngine.GetInstance().GetSequenceManager().Change(new ComBattleStageSelectSequence());
				});
			});
		}

		private BomType.AD_LOCATION GetVideoAdLocation()
		{
			// 対戦モード動画広告で開放したつくるチケット
			var videoAdLocation = (m_paramsInfo.isFriend)
									? BomType.AD_LOCATION.COUNT
									: BomType.AD_LOCATION.AdOnlineStart;
			return videoAdLocation;
		}

		/**
		* @brief オンライン対戦シーケンスへ移行する.
		*/
		private void GotoOnlineBattleSequence()
		{
			m_popupUI.Disappear(() => {
				StartBlind(() => {
					if (m_paramsInfo.onlineBattleCallback != null) {
						m_paramsInfo.onlineBattleCallback();
					}

					// After all sequences are cleared, a notice sequence is started, and matching
					// begins only when that notice calls back.
					BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();

					// オンラインバトルポップアップ表示
					NetGameNoticeSequence.StartSequence(() => {
						// オンライン対戦シーケンスへ移行する
						// シーケンス開始
						BomGameEngine.GetInstance().GetSequenceManager().Change(new NetMatchingSequence());
					});
				});
			});
		}

		/**
		* つくるチケット購入ボタン押下コールバック.
		*/
		private void OnButtonBuyTicket(LORBERIA.UIEventData data)
		{
			// 購入先のチケット
			var itemId = (m_paramsInfo.isFriend)
				? BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET
				: BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET;

			// ショップ表示
			m_uiController.BuyShopItem(itemId, OnItemShopEnd, m_popupUI);
		}
		/// <summary>
		/// Called by the shop flow; returning without a purchase leaves the popup open so the
		/// player can choose again.
		/// </summary>
		private void OnItemShopEnd(bool isBought)
		{
			// 購入しないで戻ってきた場合
			if ( !isBought ) return;

			// 成功時の遷移
			EndSequenceWithStart();
		}

		override public void OnEscape()
		{
			// Ignored while the UI controller reports everything locked; otherwise it closes
			// through the cancel path.
			if (m_uiController.IsLockedAll() == false) {
				EndSequenceWithCancel();
			}
		}

		// 「できない」ボタン押下コールバック
		private void OnButtonCancel(LORBERIA.UIEventData data)
		{
			// Cancel goes through OnEscape, so it shares the lock check.
			OnEscape();
		}

		private void OnButtonGame(LORBERIA.UIEventData data)
		{
			// Both callbacks are empty, so the popup stays open and unchanged after the
			// interstitial.
			m_AdManager.GetApplilinkManager().OpenInterstitial(BomType.AD_LOCATION.AdPopup,
				() => {
					// ストアが表示された際のコールバック
					// 特に処理を行わない
				},
				() => {
					// ストアが消えた際のコールバック
					// 特に処理を行わない
				});
		}

		// コンピュータ対戦ボタン押下時
		private void OnButtonComBattle(LORBERIA.UIEventData data)
		{
			GotoComBattleSequence();
		}

		// オンライン対戦ボタン押下時
		private void OnButtonOnlineBattle(LORBERIA.UIEventData data)
		{
			GotoOnlineBattleSequence();
		}

		// 動画広告終了時のコールバック
		private void OnFinishVideoAds()
		{
			// ポップアップを閉じる
			EndSequenceWithCancel();
		}

		/**
		* つくるチケット補充リクエスト（課金を挟まない場合）.
		*/
		private void RequestBuyTicket()
		{
			// あったことにしてすすめる
			OnRequestTicketEnd(null);
		}
		private void OnRequestTicketEnd(BomWebApiError err)
		{
			EndSequenceWithStart();
		}
	};
}
