/*
 * Runs the diamond shop screen: it builds the item list from the server's billing items matched to
 * store product details, then carries a chosen item through BeginBill on the server, the store
 * purchase, EndBill with the receipt, and finishing and consuming the store transaction. Each step
 * is an asynchronous callback that starts the next one. EndBillInfo bundles a purchase with its
 * outcome callbacks, so RetryItems reuses the EndBill path for unfinished transactions found on
 * opening and before each new purchase. The flags m_isConnecting and m_itemBuying drive the
 * connecting indicator, and m_isBought is handed to the caller's callback on leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LORBERIA;
using Garvetra;
using Garvetra.Wt;
using MiniJSON;

namespace Bom
{
	/// <summary>
	/// ショップ画面のシーケンス
	/// </summary>
	public class DiamondShopSequence : BomSequenceBase
	{
		/// <summary>
		/// ショップ画面のパラメータ情報
		/// </summary>
		public class ParamsInfo
		{
			/// <summary>
			/// 戻るときのコールバック
			/// </summary>
			public Action<bool> callback;

			/// <summary>
			/// ゲーム中かどうか
			/// </summary>
			public bool isGame;
		}

		/// <summary>
		/// 購入アイテム情報
		/// </summary>
		public class Item
		{
			/// <summary>
			/// IAB課金情報
			/// </summary>
			public BillingItem billingItem;

			/// <summary>
			/// IAB商品情報
			/// </summary>
			public GarvetraCommonIAB.ProductInfo productInfo;
		}

		/// <summary>
		/// 課金終了の情報
		/// </summary>
		public class EndBillInfo
		{
			/// <summary>
			/// 購買情報
			/// </summary>
			public IABController.PurchaseInfo purchaseInfo;

			/// <summary>
			/// バックエンド課金用タグ
			/// </summary>
			public string tag;

			/// <summary>
			/// 成功時のコールバック
			/// </summary>
			public Action<EndBillInfo> successCallback;
			
			/// <summary>
			/// キャンセル時のコールバック
			/// </summary>
			public Action<EndBillInfo> cancelCallback;
			
			/// <summary>
			/// ユーザーエラー時のコールバック
			/// </summary>
			public Action<BomWebApiError, Action> userErrorCallback;
			
			/// <summary>
			/// エラー時のコールバック
			/// </summary>
			public Action<BomWebApiError, EndBillInfo> errorCallback;
		}

		/// <summary>
		/// ショップ画面のパラメータの情報（TClassで渡されるパラメータ）
		/// </summary>
		private ParamsInfo m_paramsInfo;

		/// <summary>
		/// UI制御のコントローラ
		/// </summary>
		private BomUIController m_uiController;

		/// <summary>
		/// ショップ品画面
		/// </summary>
		private UICanvas m_shopUI;

		/// <summary>
		/// ダイヤりすと
		/// </summary>
		private UIComponent m_groupDiamondList;

		/// <summary>
		/// 戻るボタン
		/// </summary>
		private UIComponent m_buttonBack;

		/// <summary>
		/// 報酬一覧ボタン
		/// </summary>
		private UIComponent m_buttonReword;

		/// <summary>
		/// 特定商取引法ボタン
		/// </summary>
		private UIComponent m_buttonTokutei;

		/// <summary>
		/// ダイヤ購入時の規約リンクボタン
		/// </summary>
		private UIComponent m_ButtonTerms;

		/// <summary>
		/// 年齢入力画面
		/// </summary>
		private LORBERIA.UICanvas m_ageUI;

		/// <summary>
		/// 17歳以上ボタン
		/// </summary>
		private UIComponent m_buttonME18;

		/// <summary>
		/// 18歳未満ボタン
		/// </summary>
		private UIComponent m_buttonL18;

		/// <summary>
		/// 15歳以下ボタン
		/// </summary>
		private UIComponent m_buttonLE15;
		
		/// <summary>
		/// キャンセルボタン
		/// </summary>
		private UIComponent m_buttonCancel;

		/// <summary>
		/// IABコントローラ
		/// </summary>
		private IABController m_iabController;

		/// <summary>
		/// サーバから受信した課金アイテム情報
		/// </summary>
		private BillingItemList m_billingItemList;

		/// <summary>
		/// IAB商品情報のリスト
		/// </summary>
		private List<GarvetraCommonIAB.ProductInfo> m_productList;
		
		/// <summary>
		/// ダイアモンドショップのアイテムリスト
		/// </summary>
		private List<Item> m_itemList;

		/// <summary>
		/// 購入中のアイテム情報
		/// </summary>
		private Item m_itemBuying;
		
		/// <summary>
		/// サーバから受信した課金開始情報
		/// </summary>
		private BeginBill m_beginBill;
		
		/// <summary>
		/// 購入情報
		/// </summary>
		private IABController.PurchaseInfo m_purchaseInfo;

		/// <summary>
		/// 年齢のカテゴリータグ
		/// </summary>
		private int m_ageCategory;

		/// <summary>
		/// 通信中フラグ
		/// </summary>
		private bool m_isConnecting;
		
		/// <summary>
		/// 課金終了フラグ
		/// </summary>
		private bool m_isBought;
		
		/// <summary>
		/// CreateInventoryのリトライフラグ
		/// </summary>
		private bool m_isDetailsRetry;
		
		
		/// <summary>
		/// Passes a null parameter, so OnInitialize falls back to a default ParamsInfo that is not
		/// in game and has no callback.
		/// </summary>
		public DiamondShopSequence() : base ((object)null)
		{
		}

		/// <summary>
		/// tParam is read as a ParamsInfo; OnInitialize treats any other object the same as null.
		/// </summary>
		public DiamondShopSequence(object tParam) : base (tParam)
		{
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス</param>
		public override void OnInitialize(Sequence tPreSeq)
		{
			var engine = BomGameEngine.GetInstance();
			m_uiController = engine.GetUIController();
			// The 'as' cast plus '??' gives a default ParamsInfo when the parameter is null or of
			// another type, so later reads of isGame and callback need no null checks.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();
			
			base.OnInitialize(tPreSeq);

			// 最上位のシーケンスを中断し、下のシーケンスに入る
			InterruptLastSequence();

			// ショップ画面
			m_shopUI = InstantiateSceneUI("UI.DiamondShop");
			m_groupDiamondList = m_shopUI.GetUIComponent("group.DiamondList");
			m_buttonBack = m_shopUI.GetUIComponent("button.back");
			m_buttonReword = m_shopUI.GetUIComponent("button.rwd");
			m_buttonTokutei = m_shopUI.GetUIComponent("button.tokutei");
			m_ButtonTerms = m_shopUI.GetUIComponent("button.TermsOfDiamonds");
			
			// Clears whatever children the list group holds in the prefab; the real items are
			// added only after loading finishes.
			m_groupDiamondList.RemoveChildren();
			m_buttonReword.SetVisibility(false);
			m_buttonBack.AddDecideEventListener(OnButtonBack);
			m_buttonTokutei.AddDecideEventListener(OnButtonTokutei);
			m_ButtonTerms.AddDecideEventListener(OnButtonTerms);
			
			// 年齢認証
			m_ageUI = InstantiateSceneUI("UI.AgeVerificationPopup");
			m_buttonME18 = m_ageUI.GetUIComponent("button.mt17");
			m_buttonL18 = m_ageUI.GetUIComponent("button.lt18");
			m_buttonLE15 = m_ageUI.GetUIComponent("button.lt16");
			m_buttonCancel = m_ageUI.GetUIComponent("button.Cancel");
			// The age popup stays hidden until BeginBill reports that an age category is needed.
			m_ageUI.Disappeared();

			// ユーザーのステータスを無効化
			m_uiController.DisableUserStatusInteractable("DiamondShop");
			
			// IABControllerを取得する
			m_iabController = BomGameEngine.GetInstance().GetIABController();

			// ダイアモンド購入IABを起動する
			StartDiamondShop();
			
			// Loading has already been started above; when the server flags the service as
			// closing, an OK popup is shown whose close handler leaves through OnEscape.
			var sysData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
			if ( sysData.serviceCloseFlag == 1 )
			{
				PopupSequence.OpenOkPopup("lang:iab.closingShop", null, OnEscape);
			}
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public override void OnTerminate()
		{
			// Clearing m_isConnecting makes the predicate given to StartConnecting return false,
			// so the connecting indicator ends even if loading was still running when the sequence
			// closed.
			base.OnTerminate();
			
			// 通信中を解除しておく
			m_isConnecting = false;
			
			// 下のシーケンスのUIを表示する
			SetLastSceneUIVisibility(true);
			
			// ユーザーのステータスを有効化
			m_uiController.EnableUserStatusInteractable("DiamondShop");
		}
		
		/// <summary>
		/// SceneUIの可視状態をセットする処理
		/// </summary>
		/// <param name="isVisible">SceneUIの可視状態</param>
		protected override void OnSetLastSceneUIVisibility(bool isVisible)
		{
			// Only a shop opened from gameplay hides or shows the battle UI; from other screens
			// nothing is toggled here.
			if (m_paramsInfo.isGame)
			{
				SetGameUIVisibility(isVisible);
			}
		}

		/// <summary>
		/// Scene更新処理
		/// </summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
 
			// 背景をセットする
			m_uiController.EnableBg();
			
			// In game the money status is hidden; on other screens it is shown.
			if (m_paramsInfo.isGame)
			{
				// ユーザーのステータスを無効化
				m_uiController.DisableUserStatus();
			}
			else
			{
				// 所持金を表示する
				m_uiController.EnableUserStatus();
			}
		}
		
		/// <summary>
		/// リストにダイヤモンド商品を追加する
		/// </summary>
		/// <param name="list">リスト</param>
		/// <param name="item">ダイヤモンドアイテム</param>
		private void AddItem (UIComponent list, Item item)
		{
			// ボタン追加し、各パーツのUIComponentを取得する
			var button = InstantiateComponentUI("UI.DiamondShop.ButtonItem", list);
			// The parts are looked up by fixed names inside the "UI.DiamondShop.ButtonItem"
			// prefab.
			var iconDiamond = button.GetUIComponent("image.diamond_icon");
			var objNum = button.GetUIComponent("text.number_of_diamonds");
			var objNumInfo = button.GetUIComponent("text.number_of_diamonds.info");
			var objPrice = button.GetUIComponent("text.price");
			var objDiscount = button.GetUIComponent("plate.discount");
			var objDiscountNum = button.GetUIComponent("text.discount");
			var objBallon = button.GetUIComponent("image.ballon_discount");

			// The lambda captures this call's item, so each button buys its own entry.
			button.AddDecideEventListener((data) => OnButtonBuy(data, item));
			
			// Worked example: with 100 paid and 20 free points the count shows "120", the info
			// line uses the info2 text with 100 and 20, and the bonus plate reads "+20" followed
			// by the free-diamond unit.
			int pay = item.billingItem.vmPaidPoint;
			int free = item.billingItem.vmFreePoint;
			string price = item.productInfo.displayedPrice;

			// 個数を設定する
			objNum.SetFormatValue(new object[]{(pay + free).ToString ()});
			// Zero or negative free points select the info1 text, which receives only the paid
			// count.
			if (free <= 0) {
				objNumInfo.SetFormatText ("lang:diamondShop.number_of_diamonds.info1", pay);
			} else {
				objNumInfo.SetFormatText ("lang:diamondShop.number_of_diamonds.info2", pay, free);
			}
			
			// 値段を設定する
			objPrice.SetText(price);
			
			// アイコンを設定する
			var item2 = ShopItemAssetData.GetAsset(item.billingItem.assetId);
			// When no asset is found for assetId, the icon keeps its prefab image.
			if (item2 != null && item2.itemImage != null) {
				iconDiamond.SetImage(item2.itemImage);
			}
			
			// ボーナスを設定する
			if (item.billingItem.vmFreePoint > 0)
			{
				string unit = GetUtility.GetItemUnit(BomType.GIFT.ItemID.DIA_FREE);
				
				objDiscount.SetVisibility(true);
				objDiscountNum.SetVisibility(true);
				// The balloon appears only when the bonus reaches the GetDiamondNumForOtoku
				// threshold; with a threshold of 50, a +20 bonus shows the plate but no balloon.
				objBallon.SetVisibility((item.billingItem.vmFreePoint >= BomUIComponent.GetDiamondNumForOtoku()));
				
				objDiscountNum.SetText("+" + item.billingItem.vmFreePoint + unit);
			}
			else
			{
				objDiscount.SetVisibility(false);
				objDiscountNum.SetVisibility(false);
				objBallon.SetVisibility(false);
			}
		}
		
		/// <summary>
		/// 直前のシーケンスに戻る
		/// </summary>
		private void GotoLastSequence()
		{
			// The caller's callback runs after the previous sequence resumes and receives
			// m_isBought, which is true once any purchase succeeded during this visit, since
			// nothing sets it back to false.
			ResumeLastSequence(() => {
				if (m_paramsInfo.callback != null) {
					m_paramsInfo.callback.Invoke(m_isBought);
				}
			});
		}
		
		/// <summary>
		/// ゲーム中に開かれているバトルUIの可視状態を設定する
		/// </summary>
		/// <param name="isVisible"></param>
		private void SetGameUIVisibility(bool isVisible) {
			// バトルUIの可視状態を設定する
			m_uiController.SetBattlePopVisibility(isVisible);
			
			// The level root is pushed to z = 1000 to hide it and set to z = 0 to show it; x and y
			// are kept, and any earlier z other than 0 is not restored.
			var level = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
			if (level.RootObject != null)
			{
				var pos = level.RootObject.transform.position;
				if (isVisible)
				{
					level.RootObject.transform.position = new Vector3(pos.x, pos.y, 0.0f);
				}
				else
				{
					level.RootObject.transform.position = new Vector3(pos.x, pos.y, 1000.0f);
				}
			}

			// 見た目の透過度も同じように透過させる
			if (!isVisible) {
				// The background is only disabled here; showing it again relies on OnUpdateSceneUI
				// calling EnableBg.
				m_uiController.DisableBg();
			}
		}

		/// <summary>
		/// ダイヤ購入処理スタート
		/// </summary>
		private void StartDiamondShop()
		{
			// 通信中を送る
			m_isConnecting = true;
			// The indicator polls this lambda, so it stays up until the success or error handler
			// sets m_isConnecting to false.
			m_uiController.StartConnecting(() => m_isConnecting);
			
			// IAB通信を開始する
			StartIAB();
		}
		
		/// <summary>
		/// スタートIAB成功時
		/// </summary>
		private void OnStartDiamondShopEnd()
		{
			// 通信終了
			m_isConnecting = false;
			
			// リスト項目を表示する
			m_groupDiamondList.RemoveChildren();
			// m_itemList is non-empty here because CheckItemList reaches this path only after
			// finding at least one match.
			foreach (var item in m_itemList) {
				AddItem(m_groupDiamondList, item);
			}
			
			// Refreshes the background and status display now that the list is built.
			OnUpdateSceneUI();
			
			// 未確定の課金が残っているかをチェックする
			m_iabController.GetRetryTransactions((code, retryPurchaseList) => {
				// シーケンスを遷移する
				StartScene(0.5f, () => {
					// Unfinished transactions are reprocessed after the 0.5 s scene start; the
					// shop stays open on success and is left only when the retry reports failure.
					if (retryPurchaseList != null && retryPurchaseList.Count > 0) {
						// リトライ処理を行う
						RetryBuyItem(retryPurchaseList, (isSuccess) => {
							if (!isSuccess) {
								// リトライにすべて失敗したため終了する
								GotoLastSequence();
							}
						});
					}
				});
			});
		}
		
		/// <summary>
		/// スタートIAB失敗時
		/// </summary>
		/// <param name="errorMessage">エラーメッセージ</param>
		private void OnStartDiamondShopEndWithError(string errorMessage)
		{
			// 通信終了
			m_isConnecting = false;

			// 戻るときのコールバック
			PopupSequence.OpenErrorPopup(errorMessage, () => GotoLastSequence());
		}

		/// <summary>
		/// 購入開始
		/// </summary>
		/// <param name="item"></param>
		private void Buy(Item item)
		{
			// 通信中を送る
			m_isConnecting = true;
			// Uses the same m_isConnecting indicator as loading; BuyItem adds its own indicator
			// tied to m_itemBuying.
			m_uiController.StartConnecting(() => m_isConnecting);

			// IAB通信を開始する
			BuyItem(item);
		}
		
		/// <summary>
		/// 購入成功時
		/// </summary>
		/// <param name="item"></param>
		private void OnBuyEnd(Item item)
		{
			// 通信終了
			m_isConnecting = false;
			
			// 購入できた
			m_isBought = true;
			
			// m_isBought, set above, is what GotoLastSequence later reports to the caller.
			PopupSequence.OpenOkPopup ("lang:iab.buyEnd");
		}

		/// <summary>
		/// 購入キャンセル時
		/// </summary>
		private void OnBuyCancel()
		{
			// 通信終了
			m_isConnecting = false;

			PopupSequence.OpenOkPopup ("lang:iab.buyCancel");
		}

		/// <summary>
		/// 購入失敗時
		/// </summary>
		/// <param name="errorMessage">エラーメッセージ</param>
		private void OnBuyEndWithError(string errorMessage)
		{
			// 通信終了
			m_isConnecting = false;

			// Purchase errors use the boot error popup and keep the shop open, while loading
			// errors use OpenErrorPopup and leave the shop.
			PopupSequence.OpenBootErrorPopup(errorMessage);
		}

		/// <summary>
		/// エスケープボタンが呼ばれたときの処理
		/// </summary>
		public override void OnEscape()
		{
			// When the UI controller reports a lock, with the EscapeButton lock excluded from the
			// check, the request is ignored and the shop stays open.
			if (m_uiController.IsLockedExcludes(BomUIController.Lock.EscapeButton))
			{
				return;
			}
			
			GotoLastSequence();
		}

		/// <summary>
		/// 戻るボタンを押したときの処理
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonBack(UIEventData data)
		{
			OnEscape();
		}
		
		/// <summary>
		/// 特定商取引法ボタン
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonTokutei(UIEventData data)
		{
			BomUIComponent.GotoTokutei();
		}
		
		/// <summary>
		/// ダイヤ購入の規約ボタン
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonTerms(UIEventData data)
		{
			BomUIComponent.GotoDiamond();
		}

		/// <summary>
		/// 購入ボタン
		/// </summary>
		/// <param name="data">イベントデータ</param>
		/// <param name="item">ダイヤモンドアイテム</param>
		private void OnButtonBuy(UIEventData data, Item item) {
			// 購入確認
			BuyItemConfirm(item);
		}
		
		//
		// IAB通信開始
		//
		
		/// <summary>
		/// IAB通信開始
		/// </summary>
		private void StartIAB()
		{
			// Clearing the three lists keeps a repeated start from using data from an earlier
			// load.
			m_billingItemList = null;
			m_productList = null;
			m_itemList = null;
			
			CheckCanMakePayment();
		}
		
		/// <summary>
		/// 支払い可能かどうかをチェック
		/// </summary>
		private void CheckCanMakePayment()
		{
			// When the store reports that payments can't be made, loading stops with the
			// cannotMakePayment error before any server request.
			if (!m_iabController.CanMakePayment()) {
				EndStartIABWithError(new BomWebApiError("lang:iab.cannotMakePayment"));
				return;
			}
			
			RequestBillingItemList();
		}
		
		/// <summary>
		/// 課金アイテム情報をリクエスト
		/// </summary>
		private void RequestBillingItemList()
		{
			BomWebApi.Request<BillingItemList>(
				"shop.GetBillingItemList",
				OnRequsetBillingItemListEnd
			);
		}

		/// <summary>
		/// 課金アイテム情報リクエスト終了時
		/// </summary>
		/// <param name="err">エラー情報</param>
		/// <param name="billingItemList">課金アイテム情報</param>
		private void OnRequsetBillingItemListEnd(BomWebApiError err, BillingItemList billingItemList)
		{
			// A server error ends loading through the shared error path, which shows a popup and
			// then returns to the previous sequence.
			if (err != null) {
				EndStartIABWithError(err);
				return;
			}
			
			m_billingItemList = billingItemList;
			// Resetting the flag gives each fresh billing list one retry of the product detail
			// request.
			m_isDetailsRetry = false;
			
			RequestItemDetails();
		}
		
		/// <summary>
		/// 商品情報をリクエスト
		/// </summary>
		private void RequestItemDetails()
		{
			// Product ids are sent in the server list's order; duplicates are passed as they are.
			string[] productIds = m_billingItemList.billingItemList.Select(item => item.productId).ToArray();
			m_iabController.GetItemDetails(productIds, OnRequestItemDetailsEnd);
		}
		
		/// <summary>
		/// 商品情報リクエスト終了時
		/// </summary>
		/// <param name="code">エラーコード</param>
		/// <param name="productList">インベントリー情報</param>
		private void OnRequestItemDetailsEnd(int code, List<GarvetraCommonIAB.ProductInfo> productList)
		{
			// A failure code, a null list and an empty list are treated alike: the first time the
			// request is repeated after one second, the second time loading ends with the no-data
			// error.
			if (code != IABController.SUCCESS ||
				productList == null || productList.Count <= 0)
			{
				if (!m_isDetailsRetry)
				{
					m_isDetailsRetry = true;
					Invoke(1.0f, RequestItemDetails); // 1秒待ってリトライ
					return;
				}
				
				EndStartIABWithError(new BomWebApiError("lang:iab.cannotStartPaymentWithNoDataError"));
				return;
			}
			
			m_productList = productList;
			
			CheckItemList();
		}
		
		/// <summary>
		/// アイテムリストをチェックする
		/// </summary>
		private void CheckItemList()
		{
			var itemList = new List<Item>();
			
			// Items follow the server's order and keep only products the store returned; server
			// ids A, B, C with store results B and A give items A then B, and C is dropped. An id
			// that matched two products would be added twice.
			foreach (var billingItem in m_billingItemList.billingItemList) {
				foreach (var productInfo in m_productList) {
					if (billingItem.productId == productInfo.productId) {
						var item = new Item();
						item.billingItem = billingItem;
						item.productInfo = productInfo;
						itemList.Add(item);
					}
				}
			}
			
			// No match means no product can be shown, so loading fails instead of showing an empty
			// list.
			if (itemList.Count <= 0) {
				// どのアイテムも表示できなかった
				EndStartIABWithError(new BomWebApiError("lang:iab.cannotStartPaymentWithDataError"));
				return;
			}
			
			m_itemList = itemList;
			
			EndStartIAB();
		}
		
		/// <summary>
		/// IAB通信開始終了
		/// </summary>
		private void EndStartIAB()
		{
			OnStartDiamondShopEnd();
		}
		
		/// <summary>
		/// IAB通信開始でエラー時
		/// </summary>
		/// <param name="err">エラー情報</param>
		private void EndStartIABWithError(BomWebApiError err)
		{
			// Only the message text is passed on to the error popup.
			OnStartDiamondShopEndWithError(err.Message);
		}

		/// <summary>
		/// 購入アイテムの確認
		/// </summary>
		/// <param name="item">アイテム</param>
		private void BuyItemConfirm(Item item)
		{
			// 未確定の課金が残っているかをチェックする
			m_iabController.GetRetryTransactions((code, retryPurchaseList) => {
				// Unfinished transactions are settled first; the new purchase starts only if all
				// of them succeeded, otherwise it is dropped after the failure popup.
				if (retryPurchaseList != null && retryPurchaseList.Count > 0) {
					// リトライ処理を行う
					RetryBuyItem(retryPurchaseList, (isSuccess) => {
						if (isSuccess) {
							// 購入処理を開始する
							StartBuyItem(item);
						}
					});
				}
				else {
					// 購入処理を開始する
					StartBuyItem(item);
				}
			});
		}

		/// <summary>
		/// アイテム購入開始
		/// </summary>
		/// <param name="item">アイテム</param>
		private void StartBuyItem(Item item)
		{
			var lang = m_uiController.GetLanguageManager();
			var title = lang.GetLang("lang:iab.diamondConfirmTitle");
			var text = lang.GetLang("lang:iab.diamondConfirmText");
			// The item name fills the placeholder in the localized confirm text; Yes starts
			// BuyItem and No goes to BuyItemCancel with no EndBillInfo.
			text = string.Format(text, item.billingItem.name);
			
			PopupSequence.OpenYesNoPopup(
				text, title,
				() => BuyItem(item),
				() => BuyItemCancel(null)
			);
		}
		
		/// <summary>
		/// アイテム購入
		/// </summary>
		/// <param name="item">アイテム</param>
		private void BuyItem(Item item)
		{
			// Only one purchase is tracked at a time; while m_itemBuying is set, a second request
			// goes to the alreadyBuying error path instead of starting.
			if (m_itemBuying != null)
			{
				// すでに実行中
				BuyItemEndWithError(new BomWebApiError("lang:iab.alreadyBuying"));
				return;
			}
			
			m_itemBuying = item;
			// Results from a previous attempt are cleared so the later steps only see this
			// attempt's BeginBill and purchase.
			m_beginBill = null;
			m_purchaseInfo = null;
			
			// 通信演出を表示する
			m_uiController.StartConnecting(() => m_itemBuying != null);
			
			RequestBeginBill();
		}
		
		/// <summary>
		/// BeginBillをリクエスト
		/// </summary>
		private void RequestBeginBill()
		{
			// Arguments are alternating key and value entries; age_category stays 0 until the user
			// picks one in the age popup.
			var args = new object[]{
				"bill_item_id", m_itemBuying.billingItem.billingItemId,
				"age_category", m_ageCategory
			};

			BomWebApi.Request<BeginBill>(
				"shop.BeginBill",
				OnRequestBeginBillEnd,
				args
			);
		}
		
		/// <summary>
		/// BeginBillリクエスト終了時
		/// </summary>
		/// <param name="err">エラー情報</param>
		/// <param name="beginBill">BeginBill</param>
		private void OnRequestBeginBillEnd(BomWebApiError err, BeginBill beginBill)
		{
			if (err != null) {
				BuyItemEndWithError(err);
				return;
			}

			// Category 0 means not yet chosen; with server errorCode 1 the age popup is shown
			// instead of buying, and each choice stores 3, 2 or 1 and repeats BeginBill. Once set,
			// the category is kept for later purchases in this sequence, and BeginBill results
			// then go straight to the purchase whatever their errorCode.
			if(m_ageCategory == 0 && beginBill.errorCode == 1)
			{
			
				// Listeners are cleared before adding so repeated prompts don't stack handlers
				// that would send BeginBill several times.
				m_buttonME18.ClearEventListeners ();
				m_buttonME18.AddDecideEventListener ((data) => {
					m_ageCategory = 3;
					m_ageUI.Disappear (()  => RequestBeginBill());
				});
			
				m_buttonL18.ClearEventListeners ();
				m_buttonL18.AddDecideEventListener ((data) => {
					m_ageCategory = 2;
					m_ageUI.Disappear (() =>  RequestBeginBill());
				});
			
				m_buttonLE15.ClearEventListeners ();
				m_buttonLE15.AddDecideEventListener ((data) => {
					m_ageCategory = 1;
					m_ageUI.Disappear (() => RequestBeginBill());
				});
				
				// キャンセルボタン
				m_buttonCancel.ClearEventListeners ();
				// Cancel hides the popup and ends the purchase through the buyItemFailed error,
				// which clears m_itemBuying.
				m_buttonCancel.AddDecideEventListener ((data) => {
					// 表示後、購入キャンセル処理
					m_ageUI.Disappear (()  => BuyItemEndWithError(new BomWebApiError("lang:iab.buyItemFailed")));
				}); 
				
				m_ageUI.Appear ();
			}
			else
			{
				// The stored BeginBill supplies the tag sent later with EndBill.
				m_beginBill = beginBill;
				
				RequestBuyItem();
			}
		}
		
		/// <summary>
		/// 課金アイテムを購入する
		/// </summary>
		private void RequestBuyItem()
		{
			// The player id from the auth data is passed to the store purchase as the session
			// argument.
			var sessionId = BomGameEngine.GetCommonWork().ServerData.userAuthData.playerId;
			
			// アイテムの購入開始
			m_iabController.BuyItem(m_itemBuying.productInfo, sessionId, OnRequestBuyItemEnd);
		}
		
		/// <summary>
		/// 課金アイテムを購入終了時
		/// </summary>
		/// <param name="code">購入結果コード</param>
		/// <param name="purchaseInfo">購入情報</param>
		private void OnRequestBuyItemEnd(int code, IABController.PurchaseInfo purchaseInfo)
		{
			// A non-success code or a purchase without data ends the attempt; nothing is sent to
			// the server.
			if (code != IABController.SUCCESS || purchaseInfo.purchase == null) {
				BuyItemEndWithError(new BomWebApiError("lang:iab.buyItemFailed"));
				return;
			}
			
			// 購入したので、課金終了処理を行う
			m_purchaseInfo = purchaseInfo;
			
			// These callbacks route the EndBill outcome back to handlers that clear m_itemBuying;
			// RetryItems fills the same type with its own callbacks.
			var endBillInfo = new EndBillInfo();
			endBillInfo.purchaseInfo = m_purchaseInfo;
			endBillInfo.tag = m_beginBill.tag;
			endBillInfo.successCallback = BuyItemEnd;
			endBillInfo.cancelCallback = BuyItemCancel;
			endBillInfo.userErrorCallback = BuyItemEndWithUserError;
			endBillInfo.errorCallback = BuyItemEndWithError;
			
			RequestEndBill(endBillInfo);
		}
		
		/// <summary>
		/// 課金アイテムを購入に成功した時
		/// </summary>
		/// <param name="endBillInfo">課金終了情報</param>
		private void BuyItemEnd(EndBillInfo endBillInfo)
		{
			// The item is copied before m_itemBuying is cleared, which also ends the connecting
			// indicator.
			var item = m_itemBuying;
			m_itemBuying = null;
			
			OnBuyEnd(item);
		}
		
		/// <summary>
		/// 課金アイテムの購入をキャンセルした時
		/// </summary>
		/// <param name="endBillInfo">課金終了情報</param>
		private void BuyItemCancel(EndBillInfo endBillInfo)
		{
			// Clearing the purchase slot lets a new purchase start, then the cancel popup is
			// shown.
			m_itemBuying = null;
			
			OnBuyCancel();
		}
		
		/// <summary>
		/// ユーザーエラー時
		/// </summary>
		/// <param name="err">エラー情報</param>
		private void BuyItemEndWithUserError(BomWebApiError err, Action next)
		{
			m_itemBuying = null;

			// Closing the popup runs next, which for EndBill is the finish-and-consume step.
			PopupSequence.OpenErrorPopup(err, next);
		}

		/// <summary>
		/// 課金アイテムの購入でエラーになった時
		/// </summary>
		/// <param name="err">エラー情報</param>
		private void BuyItemEndWithError(BomWebApiError err, EndBillInfo endBillInfo = null)
		{
			// endBillInfo is optional so this method fits errorCallback and can also be called
			// directly with only the error.
			m_itemBuying = null;

			OnBuyEndWithError(err.Message);
		}
		
		/// <summary>
		/// EndBillをリクエスト
		/// </summary>
		/// <param name="endBillInfo">課金終了情報</param>
		private void RequestEndBill(EndBillInfo endBillInfo)
		{
			var purchaseInfo = endBillInfo.purchaseInfo;
			var tag = endBillInfo.tag;
			
			string receipt = string.Empty;
			string signature = string.Empty;
			
			// Each check below reports through errorCallback when one is set and otherwise just
			// returns, so EndBill is never sent without a receipt.
			if (purchaseInfo == null || purchaseInfo.purchase == null) {
				if (endBillInfo.errorCallback != null) {
					string errorMessage = "lang:iab.buyItemFailedWithDataError";
					string errorFormat = "purchaseInfo=" + purchaseInfo;
					endBillInfo.errorCallback(new BomWebApiError(errorMessage, errorFormat), endBillInfo);
				}
				return;
			}
			
			// The store receipt string is parsed as a JSON object; a non-object or unparsable
			// string leaves receiptData null.
			var receiptData = Json.Deserialize (purchaseInfo.purchase.getReceipt ()) as Dictionary<string, object>;
			
			// receipt 存在チェック
			if (receiptData == null || !receiptData.ContainsKey ("receipt")) {
				if (endBillInfo.errorCallback != null) {
					string errorMessage = "lang:iab.buyItemFailedWithDataError";
					string errorFormat = "receiptData=" + receiptData;
					endBillInfo.errorCallback(new BomWebApiError(errorMessage, errorFormat), endBillInfo);
				}
				return;
			}
			
			// 集計用レシートと署名
			receipt = receiptData ["receipt"] as string;
			
			// receipt 取得チェック
			if (string.IsNullOrEmpty (receipt)) {
				if (endBillInfo.errorCallback != null) {
					string errorMessage = "lang:iab.buyItemFailedWithReceiptError";
					string errorFormat = "receipt key is null or empty?";
					endBillInfo.errorCallback(new BomWebApiError(errorMessage, errorFormat), endBillInfo);
				}
				return;
			}

			// The signature is optional and stays an empty string when the key is missing.
			if (receiptData.ContainsKey ("signature")) {
				signature = receiptData ["signature"] as string;
			}

			// A null tag, as in retried transactions, is sent as an empty string.
			object[] args = {
				"tag", tag ?? string.Empty,
				"receipt", receipt,
				"signature", signature,
			};
			
			// EndBill has no typed response body; only the error decides the next step.
			BomWebApi.Request(
				"shop.EndBill",
				(err) => OnRequestEndBillEnd(err, endBillInfo),
				args
			);
		}
		
		/// <summary>
		/// EndBillリクエスト終了時
		/// </summary>
		/// <param name="err">エラー情報</param>
		/// <param name="endBillInfo">課金終了情報</param>
		private void OnRequestEndBillEnd(BomWebApiError err, EndBillInfo endBillInfo)
		{
			if (err != null) {
				// USER_ERROR still finishes and consumes the purchase after the user closes the
				// error popup; any other error skips FinishTransaction, leaving the store
				// transaction unfinished.
				WebApiResultCodes errorCode = err.ResultCode;
				switch (errorCode) {
					case WebApiResultCodes.USER_ERROR:
						if (endBillInfo.userErrorCallback != null) {
							endBillInfo.userErrorCallback(err, () => {
								// 購入したものを消費する
								FinishTransaction(endBillInfo);
							});
						}
						break;
					default:
						// その他のエラー（通信エラーやサーバーエラーなど）
						if (endBillInfo.errorCallback != null) {
							endBillInfo.errorCallback(err, endBillInfo);
						}
						break;
				}
				return;
			}
			
			// 購入したものを消費する
			FinishTransaction (endBillInfo);
		}
		
		/// <summary>
		/// トランザクション確定処理
		/// </summary>
		/// <param name="endBillInfo">課金終了情報</param>
		private void FinishTransaction(EndBillInfo endBillInfo)
		{
			// 先にトランザクションを確定させる
			// ※ 確定させてもアイテムの消費をしない限りリストアできる
			m_iabController.FinishTransaction(endBillInfo.purchaseInfo);

			// 購入したアイテムを消費する
			ConsumeItem(endBillInfo);
		}
		
		/// <summary>
		/// 購入したアイテムを消費する
		/// </summary>
		/// <param name="endBillInfo">課金終了情報</param>
		private void ConsumeItem(EndBillInfo endBillInfo)
		{
			// The consume result is passed on with the original EndBillInfo so that request's own
			// callbacks fire.
			m_iabController.Consume(endBillInfo.purchaseInfo, (code2, purchaseInfo) => {
				OnConsumeItemEnd(code2, purchaseInfo, endBillInfo);
			});
		}
		
		/// <summary>
		/// 購入したアイテムを消費終了時
		/// </summary>
		/// <param name="code">消費結果コード</param>
		/// <param name="purchaseInfo">購入情報</param>
		/// <param name="endBillInfo">課金終了情報</param>
		private void OnConsumeItemEnd(int code, IABController.PurchaseInfo purchaseInfo, EndBillInfo endBillInfo)
		{
			// Failure here reports consumeItemFailed through errorCallback even though
			// FinishTransaction has already run.
			if (code != IABController.SUCCESS || purchaseInfo.purchase == null) {
				if (endBillInfo.errorCallback != null) {
					// アイテムの消費に失敗
					endBillInfo.errorCallback(new BomWebApiError("lang:iab.consumeItemFailed"), endBillInfo);
				}
				return;
			}
			
			if (endBillInfo.successCallback != null) {
				// 購入とアイテムの消費に成功
				endBillInfo.successCallback(endBillInfo);
			}
		}
		
		//
		// 未確定の課金リトライ処理
		//
		
		/// <summary>
		/// 課金アイテムの未確定リトライを処理
		/// </summary>
		/// <param name="retryPurchaseList">リトライする課金リスト</param>
		/// <param name="callback">コールバックの実装</param>
		private void RetryBuyItem(List<IABController.PurchaseInfo> retryPurchaseList, Action<bool> callback = null)
		{
			// These locals are captured by the lambdas: the retry result writes them, the popup
			// polls isRetryEnd to close, and the close handler reads isSuccess at that moment, so
			// it sees the final result.
			bool isRetryEnd = false;
			bool isSuccess = false;

			PopupSequence.OpenMessagePopup("lang:iab.processingUnfinishedBilling",
				() => OnRetryBuyItemEnd(isSuccess, callback),
				(uiCanvas) => {
					uiCanvas.Appear(() => {
						// リトライ処理を開始する
						RetryItems(retryPurchaseList,
							(result) => {
								isSuccess = result;
								isRetryEnd = true;
							}
						);
					});
				},
				() => isRetryEnd
			);
		}
		
		/// <summary>
		/// 課金アイテムの未確定リトライ完了を処理
		/// </summary>
		/// <param name="isSuccess">リトライに成功したかどうか</param>
		/// <param name="callback">コールバックの実装</param>
		private void OnRetryBuyItemEnd(bool isSuccess, Action<bool> callback)
		{
			// With no callback nothing is shown, not even the failure popup; otherwise a failure
			// shows errorUnfinishedBilling first and calls back with false once it is closed.
			if (callback != null) {
				if (!isSuccess) {
					var title = "lang:iab.errorUnfinishedBilling";
					PopupSequence.OpenOkPopup(title, null, () => callback(false));
				} else {
					callback(true);
				}
			}
		}
		
		/// <summary>
		/// 未確定課金を再処理する
		/// </summary>
		/// <param name="retryPurchaseList">リトライする課金リスト</param>
		/// <param name="callback">コールバックの実装</param>
		private void RetryItems(List<IABController.PurchaseInfo> retryPurchaseList, Action<bool> callback, int failCount = 0)
		{
			// Records are taken from the end and removed before EndBill, so the caller's list is
			// emptied; each EndBill outcome calls this method again for the next record.
			int recordCount = retryPurchaseList.Count;
			
			// リトライするレコードがない
			if (recordCount <= 0) {
				// リトライ処理を終了する
				if (callback != null) {
					// Success means no record reached errorCallback; three records with one
					// failing end with failCount 1 and a false result. Cancels are not counted,
					// and a user error counts only if the consume after it fails.
					bool isSuccess = (failCount <= 0);
					callback(isSuccess);
				}
				return;
			}
			
			// リストの最後のレコードを取り出し、削除しておく
			var record = retryPurchaseList[recordCount - 1];
			retryPurchaseList.RemoveAt(recordCount - 1);
			
			var endBillInfo = new EndBillInfo();
			endBillInfo.purchaseInfo = record;
			// These transactions have no BeginBill tag, so EndBill receives an empty one.
			endBillInfo.tag = null;
			endBillInfo.successCallback = (endBillInfo2) => {
				RetryItems(retryPurchaseList, callback, failCount);
			};
			endBillInfo.cancelCallback = (endBillInfo2) => {
				RetryItems(retryPurchaseList, callback, failCount);
			};
			// A server user error skips the popup and goes straight to finishing and consuming the
			// transaction.
			endBillInfo.userErrorCallback = (error, next2) => {
				next2();
			};
			endBillInfo.errorCallback = (err, endBillInfo2) => {
				RetryItems(retryPurchaseList, callback, failCount + 1);
			};
			
			RequestEndBill(endBillInfo);
		}
	}
}
