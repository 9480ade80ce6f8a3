/*
 * Shows issues of a news sheet fetched from "home.GetBomberNews" one at a time, with headline
 * users and rank-up users. OnInitialize builds the page hidden and starts the request. The reply
 * either closes the screen when there are no issues, or draws issue 0 and plays the appear
 * animation. The previous button cycles through issues by making the page disappear, redrawing it
 * and making it reappear. Leaving removes this sequence and calls onFinish, while the ranking
 * button changes to a ranking screen from the sequence underneath. Ads are hidden during each
 * transition and shown again once the page has appeared.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom {
public class BomberNewsSequence : BomSequenceBase
{
	public class ParamsInfo
	{
		public Action onFinish;
		/// <summary>
		/// When true, an empty news list shows an OK popup before closing instead of closing
		/// silently.
		/// </summary>
		public bool isOpenNoNPopup;
	}

	private BomberNewsData m_bomberNewsList;
	/// <summary>
	/// Index into newsList of the issue being shown; it starts at 0.
	/// </summary>
	private int m_currentNewsNum;

	private BomUIController m_uiController;
	private ParamsInfo m_paramsInfo;
	private UICanvas m_newsUI;
	private UIComponent m_textDate;
	private UIComponent m_textSerialNo;
	private UIComponent m_imageTopNewsChar;
	private UIComponent m_textTopNewsTitle;
	private UIComponent m_textTopNewsName;
	private UIComponent m_imageSecondNewsChar;
	private UIComponent m_textSecondNewsTitle;
	private UIComponent m_textSecondNewsName;
	private UIComponentList m_textRankUpName;
	private UIComponentList	m_imageRankUpChar;
	private UIComponent m_buttonBack;
	private UIComponent m_buttonPrevious;
	private UIComponent m_textPrevious;
	private UIComponent m_buttonRanking;
	private UIComponent m_buttonHint;

	/// <summary>
	/// Starts true. StartConnecting reads it through a delegate, and it is cleared when the news
	/// reply arrives.
	/// </summary>
	private bool isConnecting = true;

	public BomberNewsSequence() : base(null) {}
	public BomberNewsSequence(object tParam) : base(tParam) {}

	public static void StartSequence(bool _isOpenNoNPopup = false, Action _onFinish = null) {
		ParamsInfo info = new ParamsInfo {
			onFinish = _onFinish,
			isOpenNoNPopup = _isOpenNoNPopup
		};
		BomGameEngine.GetInstance().GetSequenceManager().Add(new BomberNewsSequence(info));
	}

	public override void OnInitialize(Sequence tPreSeq)
	{
		var gameEngine = BomGameEngine.GetInstance();

		m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

		// base.(with out scene ui)
		base.OnInitialize(tPreSeq);

		// Get Components.
		m_uiController = gameEngine.GetUIController();

		// init scene ui
		m_newsUI = InstantiateSceneUI("UI.BomberNews");
		m_textDate = m_newsUI.GetUIComponent("text.Date");
		m_textSerialNo = m_newsUI.GetUIComponent("text.SerialNo");
		m_imageTopNewsChar = m_newsUI.GetUIComponent ("Image.TopNews.char");
		m_textTopNewsTitle = m_newsUI.GetUIComponent("Text.TopNews.Title");
		m_textTopNewsName = m_newsUI.GetUIComponent ("Text.TopNews.Name");
		m_imageSecondNewsChar = m_newsUI.GetUIComponent ("Image.SecondNews.char");
		m_textSecondNewsTitle = m_newsUI.GetUIComponent ("Text.SecondNews.Title");
		m_textSecondNewsName = m_newsUI.GetUIComponent ("Text.SecondNews.Name");
		// Rank-up images and names come as parallel lists; OnUpdateSceneUI fills them by index up
		// to the name list's count.
		m_imageRankUpChar = m_newsUI.GetUIComponentList ("Image.RankUp.char", 1);
		m_textRankUpName = m_newsUI.GetUIComponentList ("Text.RankUp.Name", 1);
		m_buttonBack = m_newsUI.GetUIComponent("button.back");
		m_buttonPrevious = m_newsUI.GetUIComponent("button.Previous");
		m_textPrevious = m_newsUI.GetUIComponent ("text.Previous");
		m_buttonRanking = m_newsUI.GetUIComponent("button.Ranking");
		m_buttonHint = m_newsUI.GetUIComponent ("button.Hint");
		// The page starts disappeared and stays hidden until the first successful reply calls
		// Appear.
		m_newsUI.Disappeared();

		SetADSequenceVisivility(false);

		// Add events.
		m_buttonBack.AddDecideEventListener(OnButtonBack);
		m_buttonPrevious.AddDecideEventListener(OnButtonPrevious);
		m_buttonRanking.AddDecideEventListener(OnButtonRanking);
		// The hint button may be absent from the layout, so every use of it is null-checked.
		if (m_buttonHint != null) {
			m_buttonHint.AddDecideEventListener (OnButtonHint);
		}

		//request api
		isConnecting = true;
		m_uiController.StartConnecting(() => isConnecting);

		RequestBomberNews();
		// Runs without waiting for the reply; the connecting indicator covers the wait.
		StartScene();
	}

	public override void OnTerminate()
	{
		// base
		base.OnTerminate();
	}

	public override void OnUpdateSceneUI()
	{
		base.OnUpdateSceneUI();
		m_newsUI.UpdateUI();

		// Nothing is drawn before data arrives or when the list is empty, which also keeps the
		// index below in range.
		if (m_bomberNewsList == null || m_bomberNewsList.newsList.Count <= 0) {
			return;
		}

		var news = m_bomberNewsList.newsList[m_currentNewsNum];
		m_textDate.SetText(news.date.ToLocalTime().ToString("yyyy/MM/dd"));
		m_textSerialNo.SetFormatValue(news.id);
		SetNewsUser(news.headlineUserList, 0, m_imageTopNewsChar, m_textTopNewsTitle, m_textTopNewsName);
		// Headline index 0 fills the top slot and index 1 the second; a missing user hides that
		// slot.
		SetNewsUser(news.headlineUserList, 1, m_imageSecondNewsChar, m_textSecondNewsTitle, m_textSecondNewsName);
		for (int i = 0; i < m_textRankUpName.Count; i++) {
			SetNewsUser(news.rankupUserList, i, m_imageRankUpChar[i], null, m_textRankUpName[i]);
		}

		// 前の号
		m_buttonPrevious.SetVisibility(m_bomberNewsList.newsList.Count > 1);
		// Paging is offered only when there is more than one issue.
		m_textPrevious.SetVisibility(m_bomberNewsList.newsList.Count > 1);
		if (m_buttonHint != null) {
			m_buttonHint.SetVisibility(!string.IsNullOrEmpty(m_bomberNewsList.movieUrl));
		}
	}

	// ニュースに載ったユーザーを表示する (いなければ隠す)
	private void SetNewsUser(System.Collections.Generic.List<BomberNewsUserData> users, int index, UIComponent imageChar, UIComponent textTitle, UIComponent textName)
	{
		// With two users, index 2 gives false and hides the slot. textTitle is null for rank-up
		// slots, which have no title.
		bool visible = (index < users.Count);
		imageChar.SetVisibility(visible);
		textName.SetVisibility(visible);
		if (textTitle != null) {
			textTitle.SetVisibility(visible);
		}
		if (!visible) {
			return;
		}

		var user = users[index];
		var asset = AvatarAssetData.GetAsset(user.avatarAssetId);
		if (asset != null) {
			imageChar.SetImage(asset.avatarImage);
		}
		textName.SetText(user.name);
		if (textTitle != null) {
			textTitle.SetText(user.caption);
		}
	}

	private void GotoLastSequence()
	{
		SetADSequenceVisivility(false);
		// ニュース送りSEを再生
		if (!m_newsUI.IsDisappeared()) {
			// The sound plays only if the page is currently shown, so not when an error occurs
			// before the first Appear.
			BomGameEngine.GetInstance ().GetSoundEngine ().Play (USnd.USndDefine.LabelString.SE_NEWS_PAGE, 0.0f, 0);
		}
		m_newsUI.Disappear(() => {
			// This sequence is removed before onFinish runs, so the callback sees the sequence
			// beneath it as current.
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			if(m_paramsInfo.onFinish != null) {
				m_paramsInfo.onFinish();
			}
		});
	}

	private void GotoRanking()
	{
		SetADSequenceVisivility(false);
		var manager = BomGameEngine.GetInstance().GetSequenceManager();
		m_newsUI.Disappear(() => {
			manager.RemoveAt(this);
			// After the removal, the current sequence is the one below this one; its blind
			// transition then changes to the ranking screen.
			var baseSeq = manager.GetNowSequence() as BomSequenceBase;
			baseSeq.StartBlind(() => {
				manager.Change(new RankingSequence());
			});
		});
		// ニュース送りSEを再生
		BomGameEngine.GetInstance ().GetSoundEngine ().Play (USnd.USndDefine.LabelString.SE_NEWS_PAGE, 0.0f, 0);
	}

	public override void OnEscape()
	{
		if(!m_uiController.IsLockedAll()) {
			GotoLastSequence();
		}
	}

	private void OnButtonBack(UIEventData data)
	{
		OnEscape();
	}

	private void OnButtonPrevious(UIEventData data)
	{
		SetADSequenceVisivility(false);
		m_newsUI.Disappear(() => {
			if (m_bomberNewsList != null) {
				// Advances the index and wraps at the end; with three issues the order is 0, 1, 2,
				// then 0 again.
				m_currentNewsNum++;
				if (m_bomberNewsList.newsList.Count <= m_currentNewsNum) {
					m_currentNewsNum = 0;
				}
			}
			OnUpdateSceneUI();
			m_newsUI.Appear(() => {
				SetADSequenceVisivility(true);
			});
			// ニュース送りSEを再生
			BomGameEngine.GetInstance ().GetSoundEngine ().Play (USnd.USndDefine.LabelString.SE_NEWS_PAGE, 0.0f, 0);
		});
		// ニュース送りSEを再生
		BomGameEngine.GetInstance ().GetSoundEngine ().Play (USnd.USndDefine.LabelString.SE_NEWS_PAGE, 0.0f, 0);
	}

	private void OnButtonRanking(UIEventData data)
	{
		GotoRanking();
	}

	private void OnButtonHint(UIEventData data)
	{
		// Opens the movie URL only when one is present.
		if (m_bomberNewsList != null && !string.IsNullOrEmpty(m_bomberNewsList.movieUrl)) {
			Application.OpenURL(m_bomberNewsList.movieUrl);
		}
	}

	private void RequestBomberNews()
	{
		m_newsUI.SetVisibility(false);
		BomWebApi.Request<BomberNewsData>("home.GetBomberNews", OnRequestBomberNewsEnd);
	}

	private void OnRequestBomberNewsEnd(BomWebApiError err, BomberNewsData bomberNewsList)
	{
		SetADSequenceVisivility(false);
		isConnecting = false;
		if(err != null) {
			// On error, closing the popup goes through GotoLastSequence. A null reply without an
			// error skips the empty check and draws nothing, since OnUpdateSceneUI returns early.
			PopupSequence.OpenErrorPopup(err, GotoLastSequence);
		} else {
			m_bomberNewsList = bomberNewsList;
			if (m_bomberNewsList != null && m_bomberNewsList.newsList.Count <= 0) {
				if (m_paramsInfo.isOpenNoNPopup) {
					PopupSequence.OpenOkPopup("lang:BomberNews.Text.Non", null, () => {
						GotoLastSequence();
					});
				} else {
					GotoLastSequence();
				}
				return;
			}
			OnUpdateSceneUI();
			m_newsUI.Appear(() => {
				SetADSequenceVisivility(true);
			});
			// ニュース送りSEを再生
			BomGameEngine.GetInstance ().GetSoundEngine ().Play (USnd.USndDefine.LabelString.SE_NEWS_PAGE, 0.0f, 0);
		}
	}
}

} // namespace Bom
