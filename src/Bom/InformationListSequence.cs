/*
 * Shows the news list. OnInitialize builds the screen and requests the list from the server, and
 * OnGetNewsListEnd rebuilds one row per entry in orderNo order. OnUpdateSceneUI refreshes each
 * row's subject, local date and badges from its NewsData. Tapping a row opens the popup with that
 * single entry and OnUpdateSceneUI as its close callback. The popup sets read on the same NewsData
 * object, so the New badge is gone on return.
 */
using System.Collections.Generic;
using System.Linq;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// お知らせ一覧画面
	/// </summary>
	public class InformationListSequence : BomSequenceBase
	{
		/// <summary>
		/// Holds one row's NewsData and the UI parts that OnUpdateSceneUI rewrites.
		/// </summary>
		public class NewsItem
		{
			public NewsData data;
			public UIComponent itemUI;
			public UIComponent textSubject;
			public UIComponent textDate;
			public UIComponent imageNew;
			public UIComponent imageImportant;
		}

		private BomUIController m_uiController;
		private UICanvas m_informationUI;
		private UIComponent m_itemList;
		private UIComponent m_nodata;
		private UIComponent m_buttonBack;

		private List<NewsItem> m_newsItems = new List<NewsItem>();
		private bool m_isConnecting;

		public InformationListSequence() : base(null)
		{
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			base.OnInitialize(tPreSeq);

			m_uiController = BomGameEngine.GetInstance().GetUIController();
			m_informationUI = InstantiateSceneUI("UI.Information");
			m_itemList = m_informationUI.GetUIComponent("itemList");
			m_nodata = m_informationUI.GetUIComponent("Nodata");
			m_buttonBack = m_informationUI.GetUIComponent("button.Back");

			m_buttonBack.AddDecideEventListener(OnButtonBack);
			SetSceneScrollComponent(m_informationUI);

			// Template rows are cleared and the no-data label is hidden until the response
			// arrives.
			m_itemList.RemoveChildren();
			m_nodata.SetVisibility(false);

			OnUpdateSceneUI();
			RequestNewsList();

			StartScene();
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			m_informationUI.UpdateUI();

			foreach (NewsItem item in m_newsItems)
			{
				item.textSubject.SetText(item.data.subject);
				// The start time is shown in the device's local time zone, to the day.
				item.textDate.SetText(item.data.startTime.ToLocalTime().ToString("yyyy/MM/dd"));
				item.imageNew.SetVisibility(!item.data.read);
				// The important badge depends only on kind matching NewsData.IMPORTANT. The New
				// badge depends only on the read flag.
				item.imageImportant.SetVisibility(item.data.kind == NewsData.IMPORTANT);
			}
		}

		public override void OnEscape()
		{
			// Ignored while IsLockedAll is true.
			if (!m_uiController.IsLockedAll())
			{
				GotoHomeSequence();
			}
		}

		private void GotoHomeSequence()
		{
			StartFadeOut(() =>
			{
				BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
			});
		}

		private void OnButtonBack(UIEventData data)
		{
			OnEscape();
		}

		// お知らせを開く
		private void OnButtonNewsItem(NewsItem item)
		{
			BomGameEngine.GetInstance().GetSequenceManager().Add(
				new InformationPopupSequence(
					new InformationPopupSequence.ParamsInfo
					{
						newsDatas = new List<NewsData> { item.data },
						onClose = OnUpdateSceneUI,
					}));
		}

		//================================================================================
		// 通信
		//================================================================================

		private void RequestNewsList()
		{
			m_isConnecting = true;
			// The lambda reads m_isConnecting each time it is called, so it returns false once
			// OnGetNewsListEnd clears the flag.
			m_uiController.StartConnecting(() => m_isConnecting);

			BomWebApi.Request<NewsListData>("home.GetNewsList", OnGetNewsListEnd);
		}

		private void OnGetNewsListEnd(BomWebApiError err, NewsListData data)
		{
			// Cleared before the error check, so the connecting lambda turns false on failure as
			// well.
			m_isConnecting = false;
			if (err != null)
			{
				// On failure, closing the error popup returns to the home screen and the list
				// stays empty.
				PopupSequence.OpenErrorPopup(err, GotoHomeSequence);
				return;
			}

			// Rows and items are rebuilt from scratch, so a repeated response does not duplicate
			// rows.
			m_itemList.RemoveChildren();
			m_newsItems.Clear();
			// OrderBy is a stable sort, so entries with equal orderNo keep the server's order.
			foreach (NewsData news in data.newsList.OrderBy(news => news.orderNo))
			{
				NewsItem item = new NewsItem();
				item.data = news;
				item.itemUI = InstantiateComponentUI("UI.Information.Item", m_itemList);
				item.textSubject = item.itemUI.GetUIComponent("text.Subject");
				item.textDate = item.itemUI.GetUIComponent("text.Date");
				item.imageNew = item.itemUI.GetUIComponent("image.New");
				item.imageImportant = item.itemUI.GetUIComponent("image.Important");
				// item is declared inside the loop, so each listener captures its own row.
				item.itemUI.AddDecideEventListener((eventData) => OnButtonNewsItem(item));
				m_newsItems.Add(item);
			}
			// The no-data label shows only when the server returned zero entries.
			m_nodata.SetVisibility(m_newsItems.Count <= 0);

			OnUpdateSceneUI();
		}
	}
}
