/*
 * Shows a popup for a player with no hearts, chooses one of two prefabs from online-battle coins
 * and stage progress, and wires up its buttons. Restore either opens the diamond shop or asks for
 * confirmation and sends a profile.FillHeart web request; only a successful response closes the
 * popup and runs restoreCallback. Cancel and escape fade the popup out, remove the sequence and
 * run cancelCallback. The online battle button blinds the screen, clears all sequences and goes to
 * matching after a notice. OnInitialize must run before any handler, since the handlers use the
 * popup and parameters it sets.
 */
using System;
using LORBERIA;
using UnityEngine;

namespace Bom
{
	public class NoHeartPopupSequence : BomSequenceBase
	{
		/// <summary>
		/// Holds the optional callbacks and a reusable canvas, passed to the constructor; any
		/// callback left null is skipped.
		/// </summary>
		public class ParamsInfo
		{
			public UICanvas popupUI = null;			//	ポップアップしているUIを再利用したいとき
			public Action restoreCallback = null;	//	回復を選択したとき
			public Action cancelCallback = null;	//	キャンセルを選択したとき
			public Action onlineBattleCallback = null;
			public Action otherGameCallback = null;
		}
		
		private BomUIController m_uiController	= null;
		private ParamsInfo m_paramsInfo			= null;

		private UICanvas m_popupUI			= null;
		private UIComponent m_buttonRestore = null;
		private UIComponent m_buttonCancel	= null;
		private UIComponent m_buttonGame = null;
		private UIComponent m_buttonOnlineBattle = null;
		
		//---------------------------------------------------------------
		//	コンストラクタ
		public NoHeartPopupSequence() : base(null) { }
		public NoHeartPopupSequence( ParamsInfo tParam ) : base(tParam) { }

		//---------------------------------------------------------------
		//	初期化
		public override void OnInitialize(Sequence tPreSeq)
		{
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			// A missing or wrongly typed parameter becomes an empty ParamsInfo, so later callback
			// checks never dereference a null container.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

			//----------------
			//	進行方向
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			bool isJewelForOnlineBattle = BomUIComponent.HasCoinForOnlineBattle();
			// The test is strictly greater than 10: a lastUnlockedStage of 10 gives false, and 11
			// gives true.
			bool isCrearedOpeningStage = userProfileData.lastUnlockedStage > 10;
			// Both conditions must hold to get UI.NoHeartPopup; otherwise UI.NoHeartAndCoinPopup
			// is instantiated.
			string prefabPath = (isJewelForOnlineBattle && isCrearedOpeningStage) ? "UI.NoHeartPopup" : "UI.NoHeartAndCoinPopup";
			
			//	UI作成
			m_popupUI = m_paramsInfo.popupUI ?? InstantiateSceneUI(prefabPath);
			// Ok and Cancel are used below without null checks, so every prefab or passed canvas
			// needs them; Game and OnlineBattle are optional.
			m_buttonRestore	= m_popupUI.GetUIComponent("button.Ok");
			m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");
			m_buttonGame = m_popupUI.GetUIComponent("button.Game");
			m_buttonOnlineBattle = m_popupUI.GetUIComponent("button.OnlineBattle");
			
			//	ボタン
			//----------------
			//	回復
			m_buttonRestore.AddDecideEventListener(OnButtonRestore);
			
			//----------------
			//	キャンセル
			m_buttonCancel.AddDecideEventListener(OnButtonCancel);
			
			//----------------
			//	アプリ広告
			if ( m_buttonGame != null )
			{
				bool isEnable = BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().IsADAvailable(BomType.AD_LOCATION.AdPopup);
				// When no ad is available for this location, the button stays visible but cannot
				// be pressed.
				m_buttonGame.SetComponentInteractable(isEnable);
				m_buttonGame.AddDecideEventListener(OnButtonGame);
			}
			if ( m_buttonOnlineBattle != null )
			{
				m_buttonOnlineBattle.AddDecideEventListener(OnButtonOnlineBattle);
			}

			OnUpdateSceneUI();
		}

		//---------------------------------------------------------------
		//	UI更新
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			m_popupUI.UpdateUI();
		}
		
		//---------------------------------------------------------------
		//	シーケンス終了：回復
		private void EndSequenceWithRestore()
		{
			// The sequence is removed only after the disappear animation completes, and
			// restoreCallback runs after that removal.
			m_popupUI.Disappear(()=>{
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
				if(m_paramsInfo.restoreCallback != null)
				{
					m_paramsInfo.restoreCallback.Invoke();
				}
			});
		}		
		
		//---------------------------------------------------------------
		//	シーケンス終了：キャンセル
		private void EndSequenceWithCancel()
		{
			m_popupUI.Disappear(()=>{
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
				if(m_paramsInfo.cancelCallback != null)
				{
					m_paramsInfo.cancelCallback.Invoke();
				}
			});
		}
		
		//---------------------------------------------------------------
		//	シーケンス終了：ダイヤショップ
		private void EndSequenceWithDiamondShop(bool isBought)
		{
			// Runs as the diamond shop's close callback. It ignores isBought, so the sequence is
			// removed and cancelCallback runs either way. It calls no Disappear, because the popup
			// was hidden before the shop opened.
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
			if(m_paramsInfo.cancelCallback != null)
			{
				m_paramsInfo.cancelCallback.Invoke();
			}
		}
		
		//---------------------------------------------------------------
		private void GotoOnlineBattleSequence()
		{
			// onlineBattleCallback runs inside the blind and before RemoveAll. NetMatchingSequence
			// starts only once the notice sequence calls back.
			StartBlind(()=>{
				if( m_paramsInfo.onlineBattleCallback != null )
				{
					m_paramsInfo.onlineBattleCallback.Invoke();
				}
				
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
				NetGameNoticeSequence.StartSequence(()=>{
					BomGameEngine.GetInstance().GetSequenceManager().Change(new NetMatchingSequence());
				});
			});
		}
		//---------------------------------------------------------------
		//	大元への操作
		private void OnButtonRestore( UIEventData data )
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			// Without enough diamonds, the popup hides first and the shop opens when that
			// animation ends.
			if(!BomUIComponent.HasDiamondForFillHeart())
			{
				//	ダイヤが足りない場合はショップに進む
				m_popupUI.Disappear( ()=>{
					uiController.OpenDiamondShop(EndSequenceWithDiamondShop,false);
				});
			}else{
				//	ダイヤがある場合に確認し回復を行う
				string titleLanguageKey = "lang:noHeartPopup.ConfirmTitle";
				string messageLanguageKey = "lang:noHeartPopup.ConfirmMessage";
				int diamondNum = BomUIComponent.GetDiamondNumForFillHeart();
				// The diamond cost is formatted into the message, while the title is passed as a
				// raw language key.
				messageLanguageKey = uiController.GetFormatText(messageLanguageKey,diamondNum);

				PopupSequence.OpenYesNoPopup(
					messageLanguageKey,
					titleLanguageKey,
					RequestFillHeart,
					null,
					(UICanvas uicanvas)=>{
						// Draws the confirmation canvas in front of this popup.
						uicanvas.FrontOf(m_popupUI,5);
					}
				);
			}
		}

		//---------------------------------------------------------------
		//	ショップ終了後のプレイ可否を確認
		private void OnDiamondShopEnd(bool isBought)
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			// Returns without prompting unless a purchase happened and the diamonds now cover the
			// refill.
			if(!isBought || !BomUIComponent.HasDiamondForFillHeart()) return;

			//	購入後は直接回復を試みる
			string titleLanguageKey = "lang:noHeartPopup.ConfirmTitleAfterBought";
			string messageLanguageKey = "lang:noHeartPopup.ConfirmMessageAfterBought";
			int diamondNum = BomUIComponent.GetDiamondNumForFillHeart();
			messageLanguageKey = uiController.GetFormatText(messageLanguageKey,diamondNum);

			PopupSequence.OpenYesNoPopup(
				messageLanguageKey,
				titleLanguageKey,
				RequestFillHeart,
				null,
				(UICanvas uicanvas)=>{
					uicanvas.FrontOf(m_popupUI,5);
				}
			);
		}

		//---------------------------------------------------------------
		//	キャンセルへの操作
		public override void OnEscape()
		{
			// The cancel path does not run while the UI controller reports all input locked.
			if( m_uiController.IsLockedAll() )
			{
				return;
			}
			EndSequenceWithCancel();
		}
		private void OnButtonCancel( UIEventData data )
		{
			OnEscape();
		}
		private void OnButtonGame( UIEventData data )
		{
			// Both interstitial callbacks are empty, so this popup stays open and unchanged.
			BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().OpenInterstitial( BomType.AD_LOCATION.AdPopup, ()=>{}, ()=>{} );
		}
		private void OnButtonOnlineBattle( UIEventData data )
		{
			GotoOnlineBattleSequence();
		}
		//---------------------------------------------------------------
		//	成功時レスポンス
		private void RequestFillHeart()
		{
			// This is only reached through the Yes choice of a confirmation popup.
			BomWebApi.Request(
				"profile.FillHeart",
				OnRequestContinueBattleEnd
			);
		}
		private void OnRequestContinueBattleEnd( BomWebApiError err )
		{
			// On error the popup stays open behind the error popup, with its buttons still wired.
			if( err != null )
			{
				PopupSequence.OpenErrorPopup( err, (Action)null );
			}else
			{
				EndSequenceWithRestore();
			}
		}
	}
}
