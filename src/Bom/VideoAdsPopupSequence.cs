/*
 * Shows a popup that offers a reward video, with a cancel button. OnInitialize reads a ParamsInfo,
 * or uses defaults, then wires the two buttons and fills in the texts. The ad button plays the
 * video and, when the reward matches the expected item, records it and closes with the OK
 * callback. Cancel and escape close with the cancel callback, and every close removes this
 * sequence from the sequence manager.
 */
#define SEQUENCE_UNIT //多重起動禁止機能の有効化

using LORBERIA;

namespace Bom
{
	public class VideoAdsPopupSequence : BomSequenceBase
	{
		private BomUIController m_uiController;
		private ServerData m_serverData;

		public class ParamsInfo
		{
			/// <summary>
			/// When set, this existing canvas is used instead of instantiating the default popup.
			/// </summary>
			public UICanvas popupUI = null;
			public string title = null;
			public string message = null;
			public BomType.GIFT.ItemID itemID = BomType.GIFT.ItemID.HEART;
			public BomType.AD_LOCATION adLocation = BomType.AD_LOCATION.AdSingleResult;
			public System.Action okCallback = null;
			public System.Action cancelCallback = null;
		}
		private ParamsInfo m_paramsInfo;

		private UICanvas			m_popupUI = null;
		private UIComponent			m_textTitle = null;
		private UIComponent			m_textMessage = null;
		private UIComponent			m_textQuit = null;
		private UIComponent			m_buttonCancel = null;
		private UIComponent			m_buttonAd = null;

		//======================================================================
		// public

		public VideoAdsPopupSequence() : base()
		{
		}

		public VideoAdsPopupSequence(VideoAdsPopupSequence.ParamsInfo tParam) : base(tParam)
		{
		}

		/// <summary>
		/// Passed to IsLockedExcludes in OnEscape.
		/// </summary>
		private static readonly BomUIController.Lock[] lockExcludes = new BomUIController.Lock[] {
			BomUIController.Lock.Fade,
			BomUIController.Lock.Blind,
		};

		public override void OnInitialize(Sequence tPreSeq)
		{
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			m_serverData = BomGameEngine.GetCommonWork().ServerData;
			// A missing or wrong-typed parameter falls back to the defaults: HEART item,
			// AdSingleResult location, and no title, message or callbacks.
			m_paramsInfo = this.GetParam() as VideoAdsPopupSequence.ParamsInfo ?? new VideoAdsPopupSequence.ParamsInfo();

			if (m_uiController.IsLocked(BomUIController.Lock.Fade) ||
			    m_uiController.IsLocked(BomUIController.Lock.Blind)) {
				// Closes before any UI is built, so it takes the close path that does not call
				// Disappear on the popup.
				this.EndSequenceWithClose();
				return;
			}

			m_popupUI = m_paramsInfo.popupUI ?? InstantiateSceneUI("UI.PracticeContinuePopup");
			m_textTitle = m_popupUI.GetUIComponent("text.Practice.Info.Titlle");
			m_textMessage = m_popupUI.GetUIComponent("text.Description.Practice.Info");
			m_textQuit = m_popupUI.GetUIComponent("text.Quit");
			m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");
			m_buttonAd = m_popupUI.GetUIComponent("button.Practice.Video");

			m_buttonCancel.AddDecideEventListener(OnButtonCancel);
			m_buttonAd.AddDecideEventListener(OnButtonAd);
			m_popupUI.SetInteractableControl(true);
			// An empty title or message leaves the popup's own text in place.
			if (m_textTitle != null && !string.IsNullOrEmpty(m_paramsInfo.title)) {
				m_textTitle.SetText(m_paramsInfo.title);
			}
			if (m_textMessage != null && !string.IsNullOrEmpty(m_paramsInfo.message)) {
				m_textMessage.SetText(m_paramsInfo.message);
			}
			if (m_textQuit != null) {
				m_textQuit.SetText("lang:text.Close");
			}

			this.OnUpdateSceneUI();
		}

		private void EndSequenceWithOk()
		{
			var engine = BomGameEngine.GetInstance();
			engine.GetUIController().UpdateBattleElapsedTime(-1);

			// The sequence is removed and the callback runs only after the disappear animation
			// completes.
			m_popupUI.Disappear(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
				if (m_paramsInfo.okCallback != null) {
					m_paramsInfo.okCallback();
				}
			});
		}

		private void EndSequenceWithCancel()
		{
			m_popupUI.Disappear(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
				if (m_paramsInfo.cancelCallback != null) {
					m_paramsInfo.cancelCallback();
				}
			});
		}

		private void EndSequenceWithClose()
		{
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			if (m_paramsInfo.cancelCallback != null) {
				m_paramsInfo.cancelCallback();
			}
		}

 		private void OnButtonAd(UIEventData data)
        {
			BomType.AD_LOCATION loc = m_paramsInfo.adLocation;
			BomType.GIFT.ItemID itemID = m_paramsInfo.itemID;

			BomGameEngine.GetInstance().GetAdManager().PlayRewardVideo(loc, (item) =>
			{
				// Any other item keeps the popup open; an error popup appears unless the result is
				// ItemID.NULL.
				if (item != itemID) {
					if (item != BomType.GIFT.ItemID.NULL) {
						PopupSequence.OpenErrorPopup("lang:VideoAds.text.noItem");
					}
					return;
				}

				SaveData save = BomGameEngine.GetCommonWork().SaveData;
				save.gotReward = true;
				// The reward flag is saved before the popup closes, so it is stored before the OK
				// callback runs.
				save.Save();

				this.EndSequenceWithOk();
			});
        }

		public override void OnEscape()
		{
			// Escape is ignored while IsLockedExcludes reports a lock; the cancel button goes
			// through here, so it is ignored in the same case.
			if (m_uiController.IsLockedExcludes(lockExcludes)) {
				return;
			}

			this.EndSequenceWithCancel();
		}

		private void OnButtonCancel(UIEventData data)
		{
			this.OnEscape();
		}
	}
}
