/*
 * Shows a scrollable list of achievements fetched from the server and lets the player claim
 * rewards for ones that have reached their target. OnInitialize builds the screen and requests
 * "achievement.GetList". The reply builds one AchievementInfo per entry, and OnUpdateSceneUI then
 * draws each row as completed, claimable or in progress. Claiming sends "achievement.Receive",
 * swaps in the returned data for that achievement and redraws. Other buttons open the BomSocial
 * achievements UI, open a record web view, or resume the previous sequence and then run the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using LORBERIA;

namespace Bom {
public class AchievementSequence : BomSequenceBase
{
	public class ParamsInfo {
		public Action callback;
	}

	/// <summary>
	/// Pairs one achievement's data with the UI parts of its list row. After a successful claim the
	/// data is replaced, while the components stay bound to the same row.
	/// </summary>
	public class AchievementInfo {
		public AchievementData data;
		public UIComponent listItem;
		public UIComponent panelProgress;
		public UIComponent panelFull;
		public UIComponent panelCompleted;
		public UIComponent textMissionTitle;
		public UIComponent textMissionLevel;
		public UIComponent textProgress;
		public UIComponent sliderProgress;
		public UIComponent imageItemIcon;
		public UIComponent textItemAmount;
		public UIComponent buttonReceiveReward;
		public UIComponent imageRewardItemIcon;
		public UIComponent textRewardItemAmount;
	}

	private BomUIController m_uiController;
	private ParamsInfo m_paramsInfo;
	private UICanvas m_achieveUI;
	private UIComponent m_buttonPfReward;
	private UIComponent m_buttonPfRewardIos;
	private UIComponent m_imageGoogleLogin;
	private UIComponent m_imageGoogleLogoff;
	private UIComponent m_buttonRecord;
	private UIComponent m_itemList;
	private UIComponent m_buttonBack;

	private List<AchievementInfo> m_achievementList;
	/// <summary>
	/// StartConnecting is given a delegate that reads this field rather than its current value, so
	/// setting it false later is visible to that check. Both the list request and the BomSocial
	/// achievements button use it.
	/// </summary>
	private bool m_isConnecting = false;

	public AchievementSequence() : base(null) {}
	public AchievementSequence(object tParam) : base(tParam) {}

	public static void StartSequence(Action callback = null) {
		ParamsInfo info = new ParamsInfo {
			callback = callback,
		};
		BomGameEngine.GetInstance().GetSequenceManager().Add(new AchievementSequence(info));
	}

	public override void OnInitialize(Sequence tPreSeq)
	{
		var gameEngine = BomGameEngine.GetInstance();

		// A missing parameter or one of another type yields an empty ParamsInfo, so callback is
		// null and GotoLastSequence then only resumes the previous sequence.
		m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

		// base.(with out scene ui)
		base.OnInitialize(tPreSeq);

		InterruptLastSequence();

		// Get Components.
		m_uiController = gameEngine.GetUIController();

		// init scene ui
		m_achieveUI = InstantiateSceneUI("UI.Achievement");
		// These lookups must run before the listeners are attached and before RequestGetList,
		// whose reply fills m_itemList.
		m_buttonPfRewardIos = m_achieveUI.GetUIComponent("button.pf_reward_ios");
		m_buttonPfReward = m_achieveUI.GetUIComponent("button.pf_reward");
		m_buttonRecord = m_achieveUI.GetUIComponent("button.record");
		m_itemList = m_achieveUI.GetUIComponent("itemList");
		m_buttonBack = m_achieveUI.GetUIComponent("button.Back");
		m_imageGoogleLogin = m_achieveUI.GetUIComponent("Image.google.login");
		m_imageGoogleLogoff = m_achieveUI.GetUIComponent("Image.google.logoff");

		SetSceneScrollComponent(m_achieveUI);

		// Add events.
		m_buttonPfReward.AddPointerDownEventListener(OnButtonPfReward);
		m_buttonPfRewardIos.AddPointerDownEventListener(OnButtonPfReward);
		m_buttonRecord.AddPointerDownEventListener(OnButtonRecord);
		m_buttonBack.AddPointerDownEventListener(OnButtonBack);

		// request api
		RequestGetList ();
	}

	public override void OnTerminate()
	{
		// base
		base.OnTerminate();

		SetLastSceneUIVisibility(true);
	}

	public override void OnUpdateSceneUI()
	{
		base.OnUpdateSceneUI();

		m_uiController.EnableBg();
		m_uiController.EnableUserStatus();

		// Stays null until the first list reply succeeds, so earlier calls only set the background
		// and the status bar.
		if (m_achievementList == null) {
			return;
		}

		UpdatePFAchievement ();

		foreach (var info in m_achievementList) {
			var data = info.data;

			info.textMissionLevel.SetText(data.rank.ToString());
			info.textMissionTitle.SetText(data.conditionText);

			// Each row is in exactly one of three states: already claimed, target reached but not
			// yet claimed (the claim panel), or still in progress. The completed flag takes
			// priority even if value is below requiredValue.
			if(data.isCompleted){
				info.panelCompleted.SetVisibility(true);
				info.panelFull.SetVisibility(false);
				info.panelProgress.SetVisibility(false);
			} else if(data.value >= data.requiredValue) {
				info.panelCompleted.SetVisibility(false);
				info.panelFull.SetVisibility(true);
				info.panelProgress.SetVisibility(false);
				// Only the first reward item is shown; with no items the icon and amount are
				// hidden instead. If the asset lookup returns null, the icon keeps its previous
				// image.
				if(data.itemList.Count > 0) {
					var item = data.itemList[0];
					var itemData = GiftAssetData.GetAsset(item.ItemID);
					if(itemData != null) {
						info.imageRewardItemIcon.SetImage(itemData.itemImage);
					}
					info.textRewardItemAmount.SetText(item.quantity.ToString());
				}else {
					info.imageRewardItemIcon.SetVisibility(false);
					info.textRewardItemAmount.SetVisibility(false);
				}
			} else {
				info.panelCompleted.SetVisibility(false);
				info.panelFull.SetVisibility(false);
				info.panelProgress.SetVisibility(true);
				// Fill ratio computed in float, e.g. value 3 of requiredValue 10 gives 0.3.
				info.sliderProgress.SetValue((float)data.value / (float)data.requiredValue);
				info.textProgress.SetFormatText("lang:Achievement.Text.Progress", data.value, data.requiredValue);
				if(data.itemList.Count > 0) {
					var item = data.itemList[0];
					var itemData = GiftAssetData.GetAsset(item.ItemID);
					if(itemData != null) {
						info.imageItemIcon.SetImage(itemData.itemImage);
					}
					info.textItemAmount.SetText(item.quantity.ToString());
				} else {
					info.imageItemIcon.SetVisibility(false);
					info.textItemAmount.SetVisibility(false);
				}
			}
		}
	}

	private void UpdatePFAchievement()
	{
		// update portal button visiblility
		if (BomSocial.Authenticated) {
			// Exactly one of the two login images is visible, following BomSocial.Authenticated.
			// The iOS reward button is kept hidden and the other reward button shown.
			m_imageGoogleLogin.SetVisibility (false);
			m_imageGoogleLogoff.SetVisibility (true);
		} else {
			m_imageGoogleLogin.SetVisibility (true);
			m_imageGoogleLogoff.SetVisibility (false);
		}
		m_buttonPfReward.SetVisibility(true);
		m_buttonPfRewardIos.SetVisibility(false);
	}

	/// <summary>
	/// Instantiates one row under list, caches its parts and appends it to achievementList. The
	/// claim listener captures this info, so a claim always refers to this row.
	/// </summary>
	private void AddAchievementData(List<AchievementInfo> achievementList, AchievementData data, UIComponent list) {
		var info = new AchievementInfo();
		info.data = data;
		info.listItem = InstantiateComponentUI("UI.Achievement.Item", list);
		info.panelProgress = info.listItem.GetUIComponent("panel.Achievement_progress");
		info.panelFull = info.listItem.GetUIComponent("panel.Achievement_full");
		info.panelCompleted = info.listItem.GetUIComponent("panel.Achievement_completed");
		info.textMissionTitle = info.listItem.GetUIComponent("text.mission_title");
		info.textMissionLevel = info.listItem.GetUIComponent("text.Mission_lv");
		info.textProgress = info.listItem.GetUIComponent("text.progress");
		info.sliderProgress = info.listItem.GetUIComponent("Slider");
		info.imageItemIcon = info.listItem.GetUIComponent("image.item_icon");
		info.textItemAmount = info.listItem.GetUIComponent("text.item_amount");
		info.buttonReceiveReward = info.listItem.GetUIComponent("button.receive_reward");
		info.imageRewardItemIcon = info.listItem.GetUIComponent("image.receive_item_icon");
		info.textRewardItemAmount = info.listItem.GetUIComponent("text.receive_item_amount");

		// Add events.
		info.buttonReceiveReward.AddDecideEventListener(buttonData => OnButtonReceiveReward(buttonData, info));

		achievementList.Add(info);
	}

	private void GotoLastSequence()
	{
		// The callback runs only after the previous sequence has been resumed.
		ResumeLastSequence(() => {
			if(m_paramsInfo.callback != null) {
				m_paramsInfo.callback();
			}
		});
	}

	private void GotoRecord() {
		StartFadeOut(() => {
			var param = new WebViewSequence.ParamsInfo();
			param.initURL = BomType.WEB_API.RECORD_URL;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new WebViewSequence(param));
		});
	}

	/// <summary>
	/// Removes every sequence before changing to the gift screen, so backing out of it does not
	/// return here.
	/// </summary>
	private void GotoGift() {
		StartBlind(() => {
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
			BomGameEngine.GetInstance().GetSequenceManager().Change(new GiftSequence());
		});
	}

	public override void OnEscape()
	{
		// Ignored while the UI controller is fully locked. The back button goes through here, so
		// it obeys the same lock.
		if(!m_uiController.IsLockedAll()) {
			GotoLastSequence();
		}
	}

	private void OnButtonBack(UIEventData data)
	{
		OnEscape();
	}

	private void OnButtonPfReward(UIEventData data) {
		m_isConnecting = true;
		m_uiController.StartConnecting(() => m_isConnecting);

		// On failure an OK popup is shown. In either case the connecting flag is cleared and the
		// login images are refreshed, since the authentication state may have changed.
		BomSocial.ShowAchievementsUI(isSuccess => {
			if (!isSuccess) {
				PopupSequence.OpenOkPopup("lang:bomSocial.Login.Failed");
			}
			m_isConnecting = false;
			UpdatePFAchievement();
		});
	}

	private void OnButtonRecord(UIEventData data)
	{
		GotoRecord();
	}

	private void OnButtonReceiveReward(UIEventData data, AchievementInfo info)
	{
		RequestReceive (info);
	}

	private void RequestGetList()
	{
		m_isConnecting = true;
		m_uiController.StartConnecting(() => m_isConnecting);

		BomWebApi.Request<AchievementList>("achievement.GetList", OnRequestGetListEnd);
	}

	/// <summary>
	/// On error, closing the popup returns to the previous sequence. On success the old rows are
	/// removed and the list is rebuilt in server order before drawing. StartScene runs only on this
	/// path.
	/// </summary>
	private void OnRequestGetListEnd(BomWebApiError err, AchievementList achievementList)
	{
		m_isConnecting = false;
		if(err != null) {
			PopupSequence.OpenErrorPopup(err, GotoLastSequence);
		} else {
			m_itemList.RemoveChildren();
			m_achievementList = new List<AchievementInfo>();
			foreach (var data in achievementList.list) {
				AddAchievementData(m_achievementList, data, m_itemList);
			}
			OnUpdateSceneUI ();
			StartScene();
		}
	}

	public void RequestReceive(AchievementInfo info)
	{
		// network
		bool isConnecting = true;
		// The lambda captures the local isConnecting rather than m_isConnecting, so each claim
		// request tracks its own connecting state.
		BomGameEngine.GetInstance().GetUIController().StartConnecting(() => isConnecting);
		BomWebApi.Request<AchievementReceiveData>("achievement.Receive", (err, data) => {
			isConnecting = false;
			OnRequestReceiveEnd(err, data, info);
		}, "achievement_id", info.data.achievementId, "rank", info.data.rank);
	}

	public void OnRequestReceiveEnd(BomWebApiError err, AchievementReceiveData data, AchievementInfo info)
	{
		if(err != null) {
			PopupSequence.OpenErrorPopup(err);
		} else {
			// The confirm popup names the first reward item, and its Gift button goes to the gift
			// screen. With no reward items no popup opens, but the row is still refreshed below.
			if(info.data.itemList.Count > 0) {
				var itemData = info.data.itemList[0];
				var conditionText = info.data.conditionText;
				var itemName = GetUtility.GetItemName(itemData.ItemID);
				var itemUnit = GetUtility.GetItemUnit(itemData.ItemID);
				var numItems = itemData.quantity;
				var title = m_uiController.GetFormatText("lang:Achievement.Text.ReceiveTitle", conditionText);
				var text = m_uiController.GetFormatText("lang:Achievement.Text.ReceiveConfirm", itemName, numItems, itemUnit);

				PopupSequence.OpenYesNoPopup(text, title, GotoGift, null, null, "lang:text.Gift", "lang:text.Ok");
			}

			// refresh the received achievement
			for(var i = 0; i < m_achievementList.Count; i++) {
				// Every row whose achievementId matches the returned achievement takes the new
				// data, so the redraw reflects the server's state, such as the completed flag.
				if(data.achievementInfo.achievementId == m_achievementList[i].data.achievementId) {
					m_achievementList[i].data = data.achievementInfo;
				}
			}
			OnUpdateSceneUI();
		}
	}
}

} // namespace Bom
