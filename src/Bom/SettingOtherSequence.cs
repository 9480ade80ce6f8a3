/*
 * Drives the "other settings" screen, a list of buttons for help, inquiry, how to play, legal
 * pages, purchase history, licenses and review. OnInitialize builds the "UI.SettingOther" canvas,
 * looks up each button by key and registers its handler. Each handler does one of three things:
 * opens a URL with Application.OpenURL, calls a static BomUIComponent helper, or fades or blinds
 * the screen and then hands control to another sequence through the engine's sequence manager. The
 * back button and the escape key share one path back to SettingsSequence, which is skipped while
 * the UI controller reports everything locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using LORBERIA;

namespace Bom
{
	public class SettingOtherSequence : BomSequenceBase
	{
		/// <summary>
		/// Shared controller fetched from the engine in OnInitialize. It is used by OnUpdateSceneUI
		/// and by the lock check in OnEscape, so it must be set before either runs.
		/// </summary>
		private BomUIController	m_uiController = null;
		private UICanvas m_settingOtherUI = null;

		/// <summary>
		/// Button handles found by key in m_settingOtherUI. Each one is used only to register its
		/// decide listener.
		/// </summary>
		private UIComponent m_buttonHelp = null;
		private UIComponent m_buttonInquiry = null;
		private UIComponent m_buttonHowToPlay = null;
		private UIComponent m_buttonTokutei = null;
		private UIComponent m_buttonTermsOfUse = null;
		private UIComponent m_buttonActOnSettlement = null;
		private UIComponent m_buttonTermsOfDiamonds = null;
		private UIComponent m_buttonPrivacyPolicy = null;
		private UIComponent m_buttonAdServices = null;
		private UIComponent m_buttonPurchaseHistory = null;
		private UIComponent m_buttonLicenses = null;
		private UIComponent m_buttonNotificationOfAdIdUse = null;
		private UIComponent m_buttonTermsOfUseOther = null;
		private UIComponent m_buttonReview = null;
		private UIComponent m_buttonBack = null;

		public SettingOtherSequence ( ) : base ( null ) { }

		public override void OnInitialize( Sequence tPreSeq )
		{
			// The base initialisation runs first, before this sequence instantiates its own
			// canvas.
			base.OnInitialize( tPreSeq );

			BomGameEngine network = BomGameEngine.GetInstance();
			m_uiController = network.GetUIController ();

			m_settingOtherUI = InstantiateSceneUI( "UI.SettingOther" );
			// Every key looked up here must exist in the "UI.SettingOther" canvas, because each
			// result is used without a null check when its listener is registered below.
			m_buttonHelp = m_settingOtherUI.GetUIComponent("button.help");
			m_buttonInquiry = m_settingOtherUI.GetUIComponent("button.inquiry");
			m_buttonHowToPlay = m_settingOtherUI.GetUIComponent("button.how_to_play");
			m_buttonTokutei = m_settingOtherUI.GetUIComponent("button.tokutei");
			m_buttonTermsOfUse = m_settingOtherUI.GetUIComponent("button.terms_of_use");
			m_buttonActOnSettlement = m_settingOtherUI.GetUIComponent("button.act_on_settlement");
			m_buttonTermsOfDiamonds = m_settingOtherUI.GetUIComponent("button.terms_of_diamonds");
			m_buttonPrivacyPolicy = m_settingOtherUI.GetUIComponent("button.privacy_policy");
			m_buttonAdServices = m_settingOtherUI.GetUIComponent("button.ad_services");
			m_buttonPurchaseHistory = m_settingOtherUI.GetUIComponent("button.purchase_history");
			m_buttonLicenses = m_settingOtherUI.GetUIComponent("button.licenses");
			m_buttonNotificationOfAdIdUse = m_settingOtherUI.GetUIComponent("button.notification_of_ad_id_use");
			m_buttonTermsOfUseOther = m_settingOtherUI.GetUIComponent("button.terms_of_other");
			m_buttonReview = m_settingOtherUI.GetUIComponent("button.review");
			m_buttonBack = m_settingOtherUI.GetUIComponent("button.back");

			m_buttonHelp.AddDecideEventListener(OnButtonHelp);
			m_buttonInquiry.AddDecideEventListener(OnButtonInquiry);
			m_buttonHowToPlay.AddDecideEventListener(OnButtonHowToPlay);
			m_buttonTokutei.AddDecideEventListener(OnButtonTokutei);
			m_buttonTermsOfUse.AddDecideEventListener(OnButtonTermsOfUse);
			m_buttonActOnSettlement.AddDecideEventListener(OnButtonActOnSettlement);
			m_buttonTermsOfDiamonds.AddDecideEventListener(OnButtonTermsOfDiamonds);
			m_buttonPrivacyPolicy.AddDecideEventListener(OnButtonPrivacyPolicy);
			m_buttonAdServices.AddDecideEventListener(OnButtonAdServices);
			m_buttonPurchaseHistory.AddDecideEventListener(OnButtonPurchaseHistory);
			m_buttonLicenses.AddDecideEventListener(OnButtonLicenses);
			m_buttonNotificationOfAdIdUse.AddDecideEventListener(OnButtonNotificationOfAdIdUse);
			m_buttonTermsOfUseOther.AddDecideEventListener(OnButtonTermsOfUseOther);
			m_buttonReview.AddDecideEventListener(OnButtonReview);
			m_buttonBack.AddDecideEventListener(OnButtonBack);
			
			// The UI is refreshed and the scene started only after every listener is wired, so no
			// button is live without a handler.
			OnUpdateSceneUI ();
			StartScene();
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI ();

			// After the base refresh, this screen shows the background and hides the user status
			// display.
			m_uiController.EnableBg ();
			m_uiController.DisableUserStatus ();
		}

		private void GotoSettingsSequence ()
		{
			// The settings sequence replaces this one only after the fade-out completes.
			StartFadeOut (() => 
			{
				BomGameEngine network = BomGameEngine.GetInstance();
				network.GetSequenceManager().Change( new SettingsSequence () );
			} );
		}
		
		/// <summary>
		/// Called with no fade, as the story sequence's callback, to return here as a fresh
		/// SettingOtherSequence.
		/// </summary>
		private void GotoSettingOtherSequence ()
		{
			BomGameEngine network = BomGameEngine.GetInstance();
			network.GetSequenceManager().Change( new SettingOtherSequence () );
		}

		private void GotoStorySequence ()
		{
			// After the blind effect, control goes to a story sequence in setting mode. That
			// sequence is given GotoSettingOtherSequence as its callback so the player comes back
			// to this screen.
			StartBlind (() => 
			{
				StorySequence.ParamsInfo storyParams = new StorySequence.ParamsInfo();
				storyParams.assetId = 0;
				storyParams.callback = GotoSettingOtherSequence;
				storyParams.showOk = true;
				storyParams.condition = StorySequence.CONDITION_SETTING;
				BomGameEngine network = BomGameEngine.GetInstance();
				network.GetSequenceManager().Change( new StorySequence (storyParams) );
			}, -1);
		}

		private void OnButtonHelp(LORBERIA.UIEventData data)
		{
			StartFadeOut(() => 
			{
				// Unlike the Change calls elsewhere in this class, the web view sequence is passed
				// to Add.
				WebViewSequence.ParamsInfo param = new WebViewSequence.ParamsInfo();
				param.initURL = BomType.WEB_API.FAQ_URL;
				BomGameEngine network = BomGameEngine.GetInstance();
				var sSeqMgr = network.GetSequenceManager();
				sSeqMgr.Add( new WebViewSequence(param) );
			});
		}

		private void OnButtonInquiry(LORBERIA.UIEventData data)
		{
			StartFadeOut(() => 
			{
				WebViewSequence.ParamsInfo param = new WebViewSequence.ParamsInfo();
				param.initURL = BomType.WEB_API.INQUIRY_URL;
				BomGameEngine network = BomGameEngine.GetInstance();
				var sSeqMgr = network.GetSequenceManager();
				sSeqMgr.Add( new WebViewSequence(param) );
			});
		}

		private void OnButtonHowToPlay(LORBERIA.UIEventData data)
		{
			GotoStorySequence ();
		}

		private void OnButtonTokutei(LORBERIA.UIEventData data)
		{
			// These handlers delegate entirely to static BomUIComponent helpers and do no fade
			// here.
			BomUIComponent.GotoTokutei ();
		}
		private void OnButtonTermsOfUse(LORBERIA.UIEventData data)
		{
			BomUIComponent.GotoEula ();
		}
		private void OnButtonActOnSettlement(LORBERIA.UIEventData data)
		{
			BomUIComponent.GotoShikin ();
		}
		private void OnButtonTermsOfDiamonds(LORBERIA.UIEventData data)
		{
			BomUIComponent.GotoDiamond ();
		}
		private void OnButtonPrivacyPolicy(LORBERIA.UIEventData data)
		{
			// Opens the address outside the game through Unity's Application.OpenURL. There is no
			// fade or sequence change.
			Application.OpenURL ("https://www.gamepublisher.example/games/privacy/");
		}
		private void OnButtonAdServices(LORBERIA.UIEventData data)
		{
			Application.OpenURL ("http://www.gamepublisher.example/game/terms/use_of_ad_services.html");
		}
		private void OnButtonPurchaseHistory(LORBERIA.UIEventData data)
		{
			// After the fade, the purchase history sequence replaces this one through Change.
			StartFadeOut (() => 
			{
				BomGameEngine network = BomGameEngine.GetInstance ();
				network.GetSequenceManager ().Change ( new PurchaseHistorySequence () );
			});
		}
		private void OnButtonLicenses(LORBERIA.UIEventData data)
		{
			BomUIComponent.GotoLicense ();
		}
		private void OnButtonNotificationOfAdIdUse(LORBERIA.UIEventData data)
		{
			Application.OpenURL ("http://www.gamepublisher.example/mobile/ad_attention/index_jp.html");
		}
		private void OnButtonTermsOfUseOther(LORBERIA.UIEventData data)
		{
			StartFadeOut(() => 
			{
				// Same flow as help and inquiry, but with the TERMS_OTHER address.
				WebViewSequence.ParamsInfo param = new WebViewSequence.ParamsInfo();
				param.initURL = BomType.WEB_API.TERMS_OTHER;
				BomGameEngine network = BomGameEngine.GetInstance();
				var sSeqMgr = network.GetSequenceManager();
				sSeqMgr.Add( new WebViewSequence(param) );
			});
		}
		private void OnButtonReview(LORBERIA.UIEventData data)
		{
			// The store address comes from server system data held in common work, so that data
			// must already be loaded.
			ServerSystemData serverSystemData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
			Application.OpenURL (serverSystemData.storeUrl);
		}

		public override void OnEscape()
		{
			// While the controller reports the whole UI locked, escape and back do nothing.
			if (!m_uiController.IsLockedAll ()) {
				GotoSettingsSequence ();
			}
		}
		private void OnButtonBack(LORBERIA.UIEventData data)
		{
			// The back button goes through OnEscape so that it is subject to the same lock check
			// as the escape key.
			OnEscape();
		}
	}
}
