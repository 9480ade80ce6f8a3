/*
 * Shows group or total rankings for the current or previous period, fetched from a web API. Rows
 * are filled one at a time across frames. OnInitialize picks the ranking type from the player's
 * entry status and requests data. OnGetRankingEnd stores the reply and grows a reusable pool of
 * row UI items to fit it. OnUpdate calls UpdateRankingUI on throttled frames. Each call fills one
 * more row, and the first call after a reset assigns data to every row. Button handlers switch
 * type or page, reset the rows, and refetch for a type change. The my-rank button starts an eased
 * scroll to the player's row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LORBERIA;

namespace Bom
{
	public partial class RankingSequence : BomSequenceBase
	{
		/// <summary>
		/// For the first 40 frames after a reset, rows refresh every 2nd frame, then every 4th.
		/// That gives frames 2, 4, …, 38, then 40, 44, 48.
		/// </summary>
		public const int FAST_UPDATE_COUNT = 40;
		public const int FAST_DELAY_COUNT = 2;
		public const int SLOW_DELAY_COUNT = 4;
		/// <summary>
		/// Duration in seconds of the eased scroll started by the my-rank button.
		/// </summary>
		public const float AUTO_SCROLL_TIME = 0.5f;

		public enum RankingType
		{
			Group	= 0,
			Total	= 1,
		}

		public enum RankingPage
		{
			Current = 0,
			Before	= 1,
		}

		/// <summary>
		/// One pooled list row: its UI parts, cached Image components, and the ranking entry it
		/// currently shows. Rows are reused across type and page switches.
		/// </summary>
		public class RankingItem {
			public UIComponent		itemUI;
			public UIComponent		abridgement;
			public UIComponent		imagePrizeWinner;
			public UIComponent		imagePlayer;
			public UIComponent		textRank;
			public UIComponent		textPlayerName;
			public UIComponent		textPlayerLevel;
			public BomUIComponentList	imageChars;
			public UIComponent		imageBp;

			public Image			itemImage;
			public Image			playerImage;
			public Image			prizeWinnerImage;
			public Image			bpImage;

			public RankingData		itemData;
		
			public RankingItem() {
			}

			/// <summary>
			/// Puts the row back into its loading placeholder state: rank "?", blank texts, loading
			/// colour, icons hidden, abridgement marker hidden. It leaves itemData as it is; the
			/// next first fill pass reassigns it.
			/// </summary>
			public void ResetContent() {
				textRank.SetText("?");
				textPlayerName.SetText(string.Empty);
				textPlayerLevel.SetText(string.Empty);
				imageChars.SetNumberImageFormatText(string.Empty);
				itemImage.color = BomType.DATA.COLOR_LOADING;

				playerImage.enabled = false;
				prizeWinnerImage.enabled = false;
				bpImage.enabled = false;
				
				if (abridgement.GetVisibility()) {
					abridgement.SetVisibility(false);
				}
			}
		}

		private BomUIController m_uiController;
		private UICanvas m_rankingUI;
		private UIComponent m_headerTotal;
		private UIComponent m_headerGroup;
		private UIComponent m_balloon;
		private UIComponent m_textTime;

		private UIComponent m_textPeriod;
		private UIComponent m_list;
		private UIComponent m_loading;
		private UIComponent m_nodata;

		private UIComponent m_buttonGroup;
		private UIComponent m_buttonTotal;
		private UIComponent m_textTotal;
		private UIComponentList m_imageMedals;

		private UIComponent m_buttonThisTime;
		private UIComponent m_buttonLastTime;
		private UIComponent m_buttonRankingReward;
		private UIComponent m_buttonBack;
		private UIComponent m_buttonMyRank;

		/// <summary>
		/// Row pool; it grows only in OnGetRankingEnd and never shrinks, and unused rows are hidden
		/// by UpdateRankingUI.
		/// </summary>
		private List<RankingItem> m_currentRankingList = new List<RankingItem>();
		private RankingType m_currentRankingType;
		private RankingPage m_currentRankingPage;
		/// <summary>
		/// Index of the next row to fill; zero means the next UpdateRankingUI call performs the
		/// first pass that assigns data to all rows.
		/// </summary>
		private int m_currentRankingUpdateCount;
		/// <summary>
		/// Row used as the abridgement gap between the top list and the user's nearby rows; -1 when
		/// there is none.
		/// </summary>
		private int m_abridgeIndex = -1;
		/// <summary>
		/// Row showing the local player's own entry; -1 when the player is not in the shown page.
		/// </summary>
		private int m_playerIndex = -1;

		/// <summary>
		/// Each is null until its reply arrives, and RequestGetRanking clears it before a new
		/// request, so the list shows nothing meanwhile.
		/// </summary>
		private RankingListData m_groupRankingListData;
		private RankingListData m_totalRankingListData;

		/// <summary>
		/// Read by the connecting indicator's callback; the indicator stays up while this is true.
		/// </summary>
		private bool m_isConnecting;
		private string m_playerId;
		/// <summary>
		/// Frame counter for the fill throttle, reset together with the rows.
		/// </summary>
		private int m_updateCount;

		private ScrollRect m_scrollRect;
		/// <summary>
		/// A target below zero means no auto scroll is running; the values are ScrollRect
		/// normalized vertical positions.
		/// </summary>
		private float m_autoScrollTo = -1;
		private float m_autoScrollFrom = -1;
		private float m_autoScrollTime;


		public RankingSequence() : base(null) {

		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			base.OnInitialize(tPreSeq);

			m_uiController 	= BomGameEngine.GetInstance().GetUIController();
			m_rankingUI 	= InstantiateSceneUI("UI.Ranking");

			m_headerGroup 	= m_rankingUI.GetUIComponent("Header.Group");
			m_headerTotal 	= m_rankingUI.GetUIComponent("Header.Total");
			m_balloon 	= m_rankingUI.GetUIComponent("Ballon");
			m_textTime	= m_rankingUI.GetUIComponent("text.Time");
			m_textPeriod	= m_rankingUI.GetUIComponent("text.Period");
			m_list		= m_rankingUI.GetUIComponent("List");
			m_loading	= m_rankingUI.GetUIComponent("Loading");
			m_nodata	= m_rankingUI.GetUIComponent("Nodata");
			m_buttonGroup 	= m_rankingUI.GetUIComponent("button.Gourp");
			m_buttonTotal	= m_rankingUI.GetUIComponent("button.Total");
			m_textTotal	= m_rankingUI.GetUIComponent("text.Total");
			m_imageMedals	= m_rankingUI.GetUIComponentList("Image.medal", 1);
			m_buttonThisTime= m_rankingUI.GetUIComponent("button.ThisTime");
			m_buttonLastTime= m_rankingUI.GetUIComponent("button.LastTime");
			m_buttonRankingReward = m_rankingUI.GetUIComponent("button.RankingReward");
			m_buttonBack	= m_rankingUI.GetUIComponent("button.Back");
			m_buttonMyRank  = m_rankingUI.GetUIComponent("button.MyRank");

			m_buttonGroup.AddPointerDownEventListener(OnButtonGroup);
			m_buttonTotal.AddPointerDownEventListener(OnButtonTotal);
			m_buttonThisTime.AddPointerDownEventListener(OnButtonThisTime);
			m_buttonLastTime.AddPointerDownEventListener(OnButtonLastTime);
			m_buttonRankingReward.AddDecideEventListener(OnButtonRankingReward);
			m_buttonBack.AddDecideEventListener(OnButtonBack);

			SetSceneScrollComponent(m_rankingUI);

			m_loading.SetVisibility(false);
			m_nodata.SetVisibility(false);

			// The my-rank button is optional in the layout, so every use is null-checked.
			if (m_buttonMyRank != null) {
				m_buttonMyRank.AddDecideEventListener(OnButtonMyRank);
				m_buttonMyRank.SetVisibility(false);
			}

			m_scrollRect = m_rankingUI.GetScrollRect();

			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;

			// Players with a ranking entry start on the group ranking; others start on the total
			// ranking.
			if (userProfileData.IsRankingEntry()) {
				m_currentRankingType 	= RankingType.Group;
				m_currentRankingPage 	= RankingPage.Current;
			}
			else {
				m_currentRankingType 	= RankingType.Total;
				m_currentRankingPage 	= RankingPage.Current;
			}

			// Runs before any data exists, so the period text shows "-" placeholders until the
			// reply arrives.
			this.OnUpdateSceneUI();
			this.RequestGetRanking(m_currentRankingType);

			m_playerId = BomGameEngine.GetCommonWork().ServerData.userAuthData.playerId;

			// Refreshes the remaining-time text on each timer tick; the listener is removed again
			// in OnTerminate.
			m_uiController.AddTimerListener(UpdateTimeUI);

			this.StartScene();
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			m_updateCount++;
			// Fills at most one row per qualifying frame, using the throttle constants described
			// above.
			if ((m_updateCount < FAST_UPDATE_COUNT && m_updateCount % FAST_DELAY_COUNT == 0) || (m_updateCount >= FAST_UPDATE_COUNT && m_updateCount % SLOW_DELAY_COUNT == 0)) {
				this.UpdateRankingUI();
			}

			// Ease-out animation: progress is the elapsed time over 0.5 s, clamped to 1 and passed
			// through sin(π/2·t). At 0.25 s, t = 0.5 and sin(π/4) ≈ 0.707, so about 71% of the
			// distance is covered.
			if (m_autoScrollTo >= 0) {
				m_autoScrollTime += Time.deltaTime;
				float value = Mathf.Min(m_autoScrollTime / AUTO_SCROLL_TIME, 1.0f);
				float valueEasOutSine = Mathf.Sin(Mathf.PI / 2 * value);
				float scrollValue = (m_autoScrollTo - m_autoScrollFrom) * valueEasOutSine + m_autoScrollFrom;

				m_scrollRect.verticalNormalizedPosition = scrollValue;

				// Setting the target back to -1 stops the animation; the last frame has already
				// placed the view exactly at the target.
				if (m_autoScrollTime >= AUTO_SCROLL_TIME) {
					m_autoScrollTo = -1;
				}
			}
		}
		
		public override void OnTerminate()
		{
			base.OnTerminate();

			m_uiController.RemoveTimerListener(UpdateTimeUI);
		}

		
		//================================================================================
		// 更新
		//================================================================================

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			
			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			string startTimeString; string endTimeString;
			// The period text falls back to "-" while the data for the current type has not
			// arrived.
			if (this.GetRankingTimeString(m_currentRankingType, m_currentRankingPage, out startTimeString, out endTimeString)) {
				m_textPeriod.SetFormatValue(new System.Object[] { startTimeString, endTimeString });
			}
			else {
				m_textPeriod.SetFormatValue(new System.Object[] { "-", "-" });
			}

			// Only the group ranking can hide the previous-period button, when it has no previous
			// data; the total ranking always shows it.
			bool isExistBeforePage = true;
			if (m_currentRankingType == RankingType.Group) {
				if (m_groupRankingListData==null || m_groupRankingListData.beforeRanking==null || m_groupRankingListData.beforeRanking.Count==0) {
					isExistBeforePage = false;
				}
			}

			m_headerGroup.SetVisibility(m_currentRankingType == RankingType.Group);
			m_headerTotal.SetVisibility(m_currentRankingType == RankingType.Total);
			// The button for the page already shown is made non-interactable.
			m_buttonThisTime.SetComponentInteractable(m_currentRankingPage != RankingPage.Current);
			m_buttonLastTime.SetComponentInteractable(m_currentRankingPage != RankingPage.Before);
			m_buttonThisTime.SetVisibility(true);
			m_buttonLastTime.SetVisibility(isExistBeforePage);

			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			m_balloon.SetVisibility(userProfileData.IsRankingEntry());
		}

		private void UpdateTimeUI() {
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			m_textTime.SetText(userProfileData.GetRankingRemainTimeString(true));
		}

		private void UpdateRankingUI() {
			RankingListData rankingListData;
			// No reply yet for this type: hide both the list and the no-data message.
			if (!GetRankingListData(m_currentRankingType, out rankingListData)) {
				this.SetRankingListState(false, false);
				return;
			}

			List<RankingData> rankingPageData; List<RankingData> userRankingPageData;
			// The reply arrived but this page is empty: show the no-data message instead of the
			// list.
			if (!GetRankingPageData(rankingListData, m_currentRankingPage, out rankingPageData, out userRankingPageData)) {
				this.SetRankingListState(false, true);
				return;
			}

			this.SetRankingListState(true, false);

			int topListCount = (rankingPageData == null) ? 0 : rankingPageData.Count;
			int bottomListCount = (userRankingPageData == null) ? 0 : userRankingPageData.Count;

			// Top rows, user rows, and one abridgement row when user rows exist. With 10 top and 3
			// user rows, listCount is 14: rows 0–9 are top, row 10 is the gap, rows 11–13 are the
			// user's rows.
			int listCount = topListCount + bottomListCount + ((bottomListCount > 0) ? 1 : 0);
			// First pass after a reset: hide surplus rows, bind every visible row to its entry,
			// and find the gap and player rows. Those two rows are filled at once so they appear
			// before the one-per-frame fill reaches them.
			if (m_currentRankingUpdateCount == 0) {
				for (int i = 0 ; i < m_currentRankingList.Count ; i++) {
					RankingItem rankingItem = m_currentRankingList[i];
					if (i >= listCount) {
						if (rankingItem.itemUI.GetVisibility()) {
							rankingItem.itemUI.SetVisibility(false);
						}
					}
					else {
						if (!rankingItem.itemUI.GetVisibility() && !rankingItem.itemUI.GetVisibility()) {
							rankingItem.itemUI.SetVisibility(true);
						}
						
						if (i < topListCount) {
							rankingItem.itemData = rankingPageData[i];
						}
						else if (i == topListCount) {
							rankingItem.itemData = null;
							m_abridgeIndex = i;
						}
						else if (i >= topListCount + 1 && i < topListCount + 1 + bottomListCount) {
							rankingItem.itemData = userRankingPageData[i - (topListCount + 1)];
						}

						if (rankingItem.itemData != null && rankingItem.itemData.playerId == m_playerId) {
							m_playerIndex = i;
						}
					}
				}

				if (m_abridgeIndex >= 0) {
					this.SetRankingListData(m_currentRankingList, m_abridgeIndex, null);
				}

				if (m_playerIndex >= 0) {
					RankingData rankingData = m_currentRankingList[m_playerIndex].itemData;
					this.SetRankingListData(m_currentRankingList, m_playerIndex, rankingData);

					if (m_buttonMyRank != null)
					{
						m_buttonMyRank.SetVisibility(true);
					}
				}
			}
			
			// Fills one row per call. OnGetRankingEnd sized the pool to at least listCount, so
			// this index stays in range; with 14 rows, filling ends on frame 28.
			if (m_currentRankingUpdateCount < listCount) {
				RankingItem rankingItem = m_currentRankingList[m_currentRankingUpdateCount];
				this.SetRankingListData(m_currentRankingList, m_currentRankingUpdateCount, rankingItem.itemData);
				m_currentRankingUpdateCount++;
			}
		}

		/// <summary>
		/// Returns all rows to the loading state and restarts the fill, the frame throttle, and the
		/// gap and player tracking. The my-rank button is hidden until the player's row is found
		/// again.
		/// </summary>
		private void ResetRankingList() {
			foreach (RankingItem rankingItem in m_currentRankingList) {
				rankingItem.ResetContent();
			}
			m_currentRankingUpdateCount = 0;
			m_updateCount = 0;
			m_abridgeIndex = -1;
			m_playerIndex = -1;

			if (m_buttonMyRank != null)
			{
				m_buttonMyRank.SetVisibility(false);
			}
		}

		/// <summary>
		/// Returns false while the reply for that type has not arrived or was cleared by a new
		/// request.
		/// </summary>
		private bool GetRankingListData(RankingType rankingType, out RankingListData rankingListData) {
			switch (rankingType) {
			case RankingType.Group:
				rankingListData = m_groupRankingListData;
				break;
			case RankingType.Total:
				rankingListData = m_totalRankingListData;
				break;
			default:
				rankingListData = null;
				break;
			}

			if (rankingListData == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The previous page has no user rows, so it never gets an abridgement row. A null or empty
		/// top list counts as no data.
		/// </summary>
		private bool GetRankingPageData(RankingListData rankingListData, RankingPage rankingPage, out List<RankingData> rankingPageData, out List<RankingData> userRankingPageData) {
			switch (rankingPage) {
			case RankingPage.Before:
				rankingPageData = rankingListData.beforeRanking;
				userRankingPageData = null;
				break;
			case RankingPage.Current:
				rankingPageData = rankingListData.currentRanking;
				userRankingPageData = rankingListData.currentUserRanking;
				break;
			default:
				rankingPageData = null;
				userRankingPageData = null;
				break;
			}

			if (rankingPageData == null || rankingPageData.Count <= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false with null strings when no data has arrived for the type.
		/// </summary>
		private bool GetRankingTimeString(RankingType rankingType, RankingPage rankingPage, out string startTimeString, out string endTimeString) {
			RankingListData rankingListData;
			if (!GetRankingListData(rankingType, out rankingListData)) {
				startTimeString = null; endTimeString = null;
				return false;
			}

			switch (rankingPage) {
			case RankingPage.Before:
				startTimeString = rankingListData.GetBeforeStartTimeString();
				endTimeString = rankingListData.GetBeforeEndTimeString();
				break;
			case RankingPage.Current:
				startTimeString = rankingListData.GetCurrentStartTimeString();
				endTimeString = rankingListData.GetCurrentEndTimeString();
				break;
			default:
				startTimeString = null; endTimeString = null;
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Each visibility is changed only when it differs from the requested state.
		/// </summary>
		private void SetRankingListState(bool isShowList, bool isShowNodata) {
			if (m_list.GetVisibility() != isShowList) {
				m_list.SetVisibility(isShowList);
			}

			if (m_nodata.GetVisibility() != isShowNodata) {
				m_nodata.SetVisibility(isShowNodata);
			}
		}

		/// <summary>
		/// Switches to the home sequence after the fade-out completes; also used as the close
		/// action of the error popup.
		/// </summary>
		private void GotoHomeSequence()
		{
			StartFadeOut(
				delegate() {
					BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
				}
			);
		}

		
		//================================================================================
		// ボタンイベント
		//================================================================================

		private void OnButtonGroup(UIEventData data)
		{
			// Players without an entry get a popup, and the current type, page, and rows stay
			// unchanged.
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			if (!userProfileData.IsRankingEntry()) {
				PopupSequence.OpenOkPopup("lang:ranking.noEntryMessage", "lang:ranking.noEntryTitle");
				return;
			}

			m_currentRankingType 	= RankingType.Group;
			m_currentRankingPage 	= RankingPage.Current;

			this.ResetRankingList();
			this.OnUpdateSceneUI();
			// Switching type always refetches, because RequestGetRanking clears the stored data
			// for that type.
			this.RequestGetRanking(m_currentRankingType);
		}
		
		private void OnButtonTotal(UIEventData data)
		{
			m_currentRankingType 	= RankingType.Total;
			m_currentRankingPage 	= RankingPage.Current;

			this.ResetRankingList();
			this.OnUpdateSceneUI();
			this.RequestGetRanking(m_currentRankingType);
		}

		/// <summary>
		/// Switching page needs no request, because one reply holds both the current and previous
		/// lists.
		/// </summary>
		private void OnButtonThisTime(UIEventData data)
		{
			m_currentRankingPage 	= RankingPage.Current;

			this.ResetRankingList();
			this.OnUpdateSceneUI();
		}
		
		private void OnButtonLastTime(UIEventData data)
		{
			m_currentRankingPage 	= RankingPage.Before;
			
			this.ResetRankingList();
			this.OnUpdateSceneUI();
		}
		
		public override void OnEscape() {
			if (!m_uiController.IsLockedAll())
			{
				this.GotoHomeSequence();
			}
		}

		private void OnButtonBack(UIEventData data)
		{
			OnEscape();
		}

		/// <summary>
		/// Tells the reward popup whether the previous period is being viewed.
		/// </summary>
		private void OnButtonRankingReward(UIEventData data)
		{
			RankingRewardPopupSequence.StartSequence(m_currentRankingPage == RankingPage.Before, null);
		}

		/// <summary>
		/// Scrolls so the player's row lands near the top of the view. Positions are measured from
		/// the last row in the pool. Example: content height 1000, first row y −50, last row y
		/// −950, player row y −450, row height 100. Then bottomMargin is 900, the relative position
		/// is 500, and the target is (1000 − 900 + 500 − 200) / 1000 = 0.4.
		/// </summary>
		private void OnButtonMyRank (UIEventData data)
		{
			if (m_playerIndex < 0) {
				return;
			}

			int upperListIndex = m_playerIndex;
			int lowerListIndex = m_currentRankingList.Count - 1;
			
			float contentHeight = m_scrollRect.content.sizeDelta.y;
			float topListLocalPosY = m_currentRankingList[0].itemUI.GetRectTransform().localPosition.y;
			float bottomListLocalPosY = m_currentRankingList[lowerListIndex].itemUI.GetRectTransform().localPosition.y;
			float upperListLocalPosY = m_currentRankingList[upperListIndex].itemUI.GetRectTransform().localPosition.y;
			float upperListHeight = m_currentRankingList[upperListIndex].itemUI.GetRectTransform().sizeDelta.y;

			float bottomMargin = topListLocalPosY - bottomListLocalPosY;
			float upperListLocalPosY2 = upperListLocalPosY - bottomListLocalPosY;

			float scrollValue = (contentHeight - bottomMargin + upperListLocalPosY2 - upperListHeight*2) / contentHeight;
			// Five row heights as a fraction of the content height; 0.5 in the example above.
			float limitOffset = upperListHeight / contentHeight * 5;

			m_autoScrollFrom = m_scrollRect.verticalNormalizedPosition;
			m_autoScrollTo = scrollValue;
			m_autoScrollTime = 0.0f;

			// When the view is further than that from the target, the animation starts at target
			// plus the limit, so it covers at most five rows.
			if (Mathf.Abs(m_autoScrollFrom - scrollValue) > limitOffset) {
				m_autoScrollFrom = m_autoScrollTo + limitOffset;
			}
		}

		
		//================================================================================
		// 通信
		//================================================================================

		private void RequestGetRanking (RankingType rankingType) {
			// The server expects ranking_type 0 for group and 1 for total. Clearing the stored
			// data makes UpdateRankingUI hide the list until the reply arrives.
			int connectRankingType = 0;

			switch (rankingType) {
			case RankingType.Group:
				connectRankingType = 0;
				m_groupRankingListData = null;
				break;
			case RankingType.Total:
				connectRankingType = 1;
				m_totalRankingListData = null;
				break;
			default:
				return;
			}

			m_isConnecting = true;
			m_uiController.StartConnecting(delegate() {
				return m_isConnecting;
			});
				
			// The requested type is captured, so the reply is stored under that type even if the
			// player switches type before it arrives.
			BomWebApi.Request<RankingListData>("onlinebattle.GetRanking", delegate(BomWebApiError err, RankingListData data) {
				OnGetRankingEnd(err, rankingType, data);
			}, 
				"ranking_type", connectRankingType
			);
		}
		
		private void OnGetRankingEnd(BomWebApiError err, RankingType rankingType, RankingListData rankingListData) {
			m_isConnecting = false;
			// On error, the popup sends the player home when it closes, and no data is stored.
			if (err != null) {
				PopupSequence.OpenErrorPopup(err, new Action(GotoHomeSequence));
				return;
			}

			switch (rankingType) {
			case RankingType.Group:
				m_groupRankingListData = rankingListData;
				break;
			case RankingType.Total:
				m_totalRankingListData = rankingListData;
				break;
			}
		
			// Refreshes the period text and the previous-page button now that data exists.
			OnUpdateSceneUI();

			int topListCount = 0; int bottomListCount = 0;

			// The pool must fit whichever page is larger, plus the user rows and one abridgement
			// row. With 50 current, 30 previous, and 3 user rows, it needs 50 + 3 + 1 = 54 rows.
			topListCount = Mathf.Max(topListCount, (rankingListData.currentRanking == null ? 0 : rankingListData.currentRanking.Count));
			topListCount = Mathf.Max(topListCount, (rankingListData.beforeRanking == null ? 0 : rankingListData.beforeRanking.Count));

			bottomListCount = Mathf.Max(bottomListCount, (rankingListData.currentUserRanking == null ? 0 : rankingListData.currentUserRanking.Count));

			// 省略枠
			topListCount = topListCount + bottomListCount + 1;

			int nowListCount = m_currentRankingList.Count;
			// Only the missing rows are created; an already larger pool is kept as it is.
			int maxListCount = Mathf.Max(nowListCount, topListCount);
			
			//List作成
			for (int i = 0 ; i < maxListCount - nowListCount ; i++) {
			
				RankingItem rankingItem = new RankingItem();
				rankingItem.itemUI		= InstantiateComponentUI("UI.Ranking.Item", m_list);
				rankingItem.abridgement		= rankingItem.itemUI.GetUIComponent("Abridgement");
				rankingItem.imagePrizeWinner	= rankingItem.itemUI.GetUIComponent("image.PrizeWinner");
				rankingItem.imagePlayer		= rankingItem.itemUI.GetUIComponent("image.player");
				rankingItem.textRank		= rankingItem.itemUI.GetUIComponent("text.Rank");
				rankingItem.textPlayerName	= rankingItem.itemUI.GetUIComponent("text.playerName");
				rankingItem.textPlayerLevel	= rankingItem.itemUI.GetUIComponent("text.playerLevel");
				rankingItem.imageChars		= new BomUIComponentList();
				rankingItem.imageBp		= rankingItem.itemUI.GetUIComponent("image.bp");

				rankingItem.itemImage 		= rankingItem.itemUI.GetImage();
				rankingItem.playerImage		= rankingItem.imagePlayer.GetImage();
				rankingItem.prizeWinnerImage	= rankingItem.imagePrizeWinner.GetImage();
				rankingItem.bpImage 		= rankingItem.imageBp.GetImage();

				// Collects the item's "image.char" components into imageChars before the row is
				// reset.
				rankingItem.itemUI.GetUIComponentList(rankingItem.imageChars, "image.char", 1);
				rankingItem.ResetContent();

				m_currentRankingList.Add(rankingItem);
			}

			// Both components are optional; the response's rankingType selects the total-ranking
			// label and the matching medal.
			if (m_textTotal != null) {
				m_textTotal.SetFormatValue(new System.Object[] { GetUtility.GetRankingTypeName(rankingListData.rankingType) });
			}
			if (m_imageMedals != null) {
				m_imageMedals.Select(rankingListData.rankingType);
			}
		}
	}
}
