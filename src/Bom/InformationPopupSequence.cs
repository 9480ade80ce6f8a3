/*
 * Pops up the given news entries one at a time. OnInitialize normalizes the parameters, builds the
 * popup and shows entry 0. Each OK marks the current entry read and advances m_index, redrawing
 * until the last entry. EndSequence then plays the closing animation, removes the sequence and
 * calls onClose.
 */
using System;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// お知らせポップアップ (未読のお知らせを1件ずつ出す)
	/// </summary>
	public class InformationPopupSequence : BomSequenceBase
	{
		private const string UI_NAME = "UI.InformationPopup";

		public class ParamsInfo
		{
			public List<NewsData> newsDatas;	// 出すお知らせ
			public Action onClose;				// 全部閉じたとき
		}

		private BomUIController m_uiController;
		private ParamsInfo m_paramsInfo;

		private UICanvas m_popupUI;
		private UIComponent m_textTitle;
		private UIComponent m_textMessage;
		private UIComponent m_textDate;
		private UIComponent m_textPage;
		private UIComponent m_imageImportant;
		private UIComponent m_buttonOk;

		/// <summary>
		/// Index of the entry on screen. It equals the count once past the end.
		/// </summary>
		private int m_index;

		public InformationPopupSequence() : base(null)
		{
		}

		public InformationPopupSequence(ParamsInfo tParam) : base(tParam)
		{
		}

		/// <summary>
		/// ゲームのシーケンスからも開けるように UI を読み込んでおく
		/// </summary>
		public static void PreLoad()
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			uiController.Preload(BomType.ASSET_BUNDLES.UI.GetPrefabPath(UI_NAME));
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			// Parameters are normalized before base.OnInitialize, so a missing ParamsInfo or list
			// behaves as an empty list.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();
			if (m_paramsInfo.newsDatas == null)
			{
				m_paramsInfo.newsDatas = new List<NewsData>();
			}

			base.OnInitialize(tPreSeq);

			m_popupUI = InstantiateSceneUI(UI_NAME);
			m_textTitle = m_popupUI.GetUIComponent("text.Title");
			m_textMessage = m_popupUI.GetUIComponent("text.Message");
			m_textDate = m_popupUI.GetUIComponent("text.Date");
			m_textPage = m_popupUI.GetUIComponent("text.Page");
			m_imageImportant = m_popupUI.GetUIComponent("image.Important");
			m_buttonOk = m_popupUI.GetUIComponent("button.Ok");

			m_buttonOk.AddDecideEventListener(OnButtonOk);

			m_index = 0;
			OnUpdateSceneUI();

			m_popupUI.Appear();
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_popupUI.UpdateUI();

			// With no entry to show, the texts keep the prefab's contents, and a single OK closes
			// the popup.
			if (m_index >= m_paramsInfo.newsDatas.Count)
			{
				return;
			}

			NewsData news = m_paramsInfo.newsDatas[m_index];
			m_textTitle.SetText(news.subject);
			m_textMessage.SetText(GetUtility.NewLine(news.body));
			// Date, page and the important badge are optional in the prefab and are skipped when
			// absent.
			if (m_textDate != null)
			{
				m_textDate.SetText(news.startTime.ToLocalTime().ToString("yyyy/MM/dd"));
			}
			if (m_textPage != null)
			{
				// Pages are one-based: the second of three entries passes 2 and 3.
				m_textPage.SetFormatValue(m_index + 1, m_paramsInfo.newsDatas.Count);
			}
			if (m_imageImportant != null)
			{
				m_imageImportant.SetVisibility(news.kind == NewsData.IMPORTANT);
			}
		}

		public override void OnEscape()
		{
			if (!m_uiController.IsLockedAll())
			{
				EndSequence();
			}
		}

		private void EndSequence()
		{
			m_popupUI.Disappear(() =>
			{
				// onClose runs after this sequence is removed, so the caller redraws with the
				// popup gone.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
				if (m_paramsInfo.onClose != null)
				{
					m_paramsInfo.onClose();
				}
			});
		}

		// 次のお知らせ、なければ閉じる
		private void OnButtonOk(UIEventData data)
		{
			if (m_index < m_paramsInfo.newsDatas.Count)
			{
				// The flag is set on the caller's own NewsData objects, so the list screen sees
				// it.
				m_paramsInfo.newsDatas[m_index].read = true;
			}

			m_index++;
			if (m_index < m_paramsInfo.newsDatas.Count)
			{
				OnUpdateSceneUI();
				return;
			}

			EndSequence();
		}
	}
}
