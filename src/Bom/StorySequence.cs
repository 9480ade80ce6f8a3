/*
 * Shows a multi-page story as horizontally swiped pages loaded from StoryAssetData by asset id.
 * OnInitialize reads ParamsInfo, using an empty one if none is given, builds the UI and hooks the
 * scroll, arrow and button handlers. OnInitializePages then creates one page per entry, sets the
 * page indicators and starts the scene. Paging works in normalized scroll position: page p of n
 * sits at p/(n-1), and drag releases or arrow taps set m_autoScrollX, which OnUpdate eases toward
 * each frame. Only the current page's frame animation plays at full speed.
 */
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using UnityEngine.UI;

namespace Bom
{
	/// <summary>
	/// ストーリー用シーケンス
	/// </summary>
	public class StorySequence : BomSequenceBase
	{
		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM,
		};

		/// <summary>
		/// With no param, every field takes its default: asset id 0, no callback, buttons hidden,
		/// condition 0 (CONDITION_INIT) and no BGM.
		/// </summary>
		public class ParamsInfo
		{
			public int assetId;
			public System.Action callback;
			public bool showOk;
			public bool showSkip;
			public int condition;
			public string bgm;
			public int blindOrder = -1;	// ブラインドの何番目に開く
		}

		/// <summary>
		/// Condition values are passed to the UI condition parameters; escape closes the story only
		/// when the condition is not CONDITION_INIT.
		/// </summary>
		public static readonly int CONDITION_INIT = 0;
		public static readonly int CONDITION_SETTING = 1;

		// 進行用のパラメータ
		ParamsInfo m_paramsInfo;

		// ＵＩ
		BomUIController m_uiController;
		UICanvas m_storyUI;

		UIComponent m_scrollArea;
		UIComponent m_scrollContent;
		UIComponent m_iconSwipeL;
		UIComponent m_iconSwipeR;
		UIComponentList m_pagePositions;
		UIComponentList m_currentItems;
		UIComponent m_buttonOk;
		UIComponent m_buttonSkip;

		ScrollRect m_scrollRect;

		// ストーリーデータ
		StoryAssetData m_storyAssetData;

		// スクロールデータ
		float m_autoScrollX = -1f;
		/// <summary>
		/// Unrounded page index at pointer-down; OnScrollUp uses it to limit a drag to one page.
		/// </summary>
		float m_autoScrollS = 0f;
		int m_maxPages = 0;
		/// <summary>
		/// One entry per page, null where the page frame has no animator; the indices match the
		/// page indices.
		/// </summary>
		List<UIComponent> m_animations = new List<UIComponent>();

		// タスク管理
		TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		public StorySequence()
			: base(null)
		{
		}

		public StorySequence(System.Object tParam)
			: base(tParam)
		{
		}

		public void OnInitializePages()
		{
			// Each page is sized to the scroll viewport, so that one page fills it exactly.
			Rect parentSize = m_scrollArea.GetRectTransform().rect;

			// ページを読む
			m_maxPages = m_storyAssetData.storyPageList.Length;
			for (int i = 0; i < m_maxPages; i++)
			{
				StoryAssetData.PageItem pageItem = m_storyAssetData.storyPageList[i];
				UICanvas page = m_uiController.Instantiate(pageItem.pagePrefab, null) as UICanvas;

				LayoutElement le = page.gameObject.GetComponent<LayoutElement>();
				le.preferredWidth = parentSize.width;
				le.preferredHeight = parentSize.height;

				page.transform.SetParent(m_scrollContent.transform, false);
				page.transform.localScale = Vector3.one;

				page.SetConditionParameter(m_paramsInfo.condition);

				UIComponent btnOk = page.GetUIComponent("button.Ok");
				if (btnOk != null)
				{
					btnOk.AddDecideEventListener(OnButtonOk);
				}

				UIComponent frameAni = page.GetUIComponent("Image_frame");
				// Frames with an animator are rewound and almost frozen at speed 0.001 until
				// StartAnimation plays their page.
				if (frameAni.GetAnimator() != null)
				{
					frameAni.SetAnimationNormalizedTime(0f);
					frameAni.GetAnimator().speed = 0.001f;
				}
				else
				{
					frameAni = null;
				}
				m_animations.Add(frameAni);
			}

			m_pagePositions.SetQuantity(m_maxPages);
			m_currentItems.SetQuantity(m_maxPages);
			// Select is 1-based, so this marks page 0.
			m_currentItems.Select(1);

			// 強制リビルド
			m_storyUI.SetVisibility(false);
			m_storyUI.SetVisibility(true);

			// 初期位置に合わせる
			SetNormalizedScrollPosition(0f);

			// BGM再生
			if (m_paramsInfo.bgm != null)
			{
				BomGameEngine.GetInstance().GetSoundEngine().Play(m_paramsInfo.bgm, 0.0f);
			}

			// ブラインド解除
			StartScene(0.5f, () =>
			{
				StartAnimation(0);
			});
		}

		#region  <<<< Sequence実装 >>>>

		/// <summary>
		/// 初期化
		/// </summary>
		public override void OnInitialize(Sequence tPreSeq)
		{
			// A missing param, or one of another type, falls back to defaults instead of null.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();
			base.OnInitialize(tPreSeq);

			m_uiController = BomGameEngine.GetInstance().GetUIController();
			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			m_storyUI = InstantiateSceneUI("UI.Story");
			m_scrollArea = m_storyUI.GetUIComponent("UI.Story.Scroll");
			m_scrollContent = m_storyUI.GetUIComponent("UI.Story.Scroll.Container");
			m_iconSwipeL = m_storyUI.GetUIComponent("icon.SwipeL");
			m_iconSwipeR = m_storyUI.GetUIComponent("icon.SwipeR");
			m_pagePositions = m_storyUI.GetUIComponentList("image.PagePosition");
			m_currentItems = m_storyUI.GetUIComponentList("image.CurrentPage");
			m_buttonOk = m_storyUI.GetUIComponent("button.Ok");
			m_buttonSkip = m_storyUI.GetUIComponent("button.Skip");
			m_scrollRect = m_scrollArea.GetScrollRect();

			m_scrollArea.AddPointerDownEventListener(OnScrollDown);
			m_scrollArea.AddPointerUpEventListener(OnScrollUp);
			m_iconSwipeL.AddPointerClickEventListener(OnClickSwipeL);
			m_iconSwipeR.AddPointerClickEventListener(OnClickSwipeR);
			m_buttonOk.AddDecideEventListener(OnButtonOk);
			m_buttonSkip.AddDecideEventListener(OnButtonSkip);
			m_buttonOk.SetVisibility(m_paramsInfo.showOk);
			m_buttonSkip.SetVisibility(m_paramsInfo.showSkip);
			m_storyUI.SetConditionParameter(m_paramsInfo.condition);

			// ストーリーデータ
			string filePath = BomType.ASSET_BUNDLES.UI.GetDataPath(typeof(StoryAssetData).Name + "." + m_paramsInfo.assetId);
			m_storyAssetData = StoryAssetData.Load(filePath, BomGameEngine.GetInstance().GetResourceManager());

			// Needs both the loaded data and the UI references set above.
			OnInitializePages();
		}

		/// <summary>
		/// タスク管理
		/// </summary>
		public override void OnUpdate()
		{
			int taskManagerNum = (int)TASK_TYPE.MAX_NUM;
			for (int i = 0; i < taskManagerNum; ++i)
			{
				// システムタスク
				m_taskManager.Execute(i, true);
			}

			// スクロール調整
			if (m_autoScrollX > -1f)
			{
				float value = GetNormalizedScrollPosition();
				float diff = value - m_autoScrollX;
				// Moves toward the target at five times the remaining distance per second, and at
				// least 0.002 per second. From 0 to 0.5 that is a step of 2.5 * deltaTime, about
				// 0.04 at 60 fps, and it snaps to the target and clears it on arrival.
				if (diff > 0f)
				{
					value -= Mathf.Max(0.002f, Mathf.Abs(diff) * 5f) * Time.deltaTime;
					if (value <= m_autoScrollX)
					{
						value = m_autoScrollX;
						m_autoScrollX = -1f;
					}
				}
				else if (diff < 0f)
				{
					value += Mathf.Max(0.002f, Mathf.Abs(diff) * 5f) * Time.deltaTime;
					if (value >= m_autoScrollX)
					{
						value = m_autoScrollX;
						m_autoScrollX = -1f;
					}
				}
				SetNormalizedScrollPosition(value);
			}

			// スクロールできるか制御
			float pageMax = (float)(m_maxPages - 1);
			// Rounds the position to the nearest page. With 3 pages, 0.4 becomes round(0.8) / 2 =
			// 0.5, so both arrows show; at 0 only the right arrow shows.
			float scroolValue = Mathf.Round(GetNormalizedScrollPosition() * pageMax) / pageMax;
			bool scrollCanL = scroolValue > 0f;
			bool scrollCanR = scroolValue < 1f;

			// Visibility is set only when it changes.
			if (scrollCanL != m_iconSwipeL.GetVisibility())
			{
				m_iconSwipeL.SetVisibility(scrollCanL);
			}
			if (scrollCanR != m_iconSwipeR.GetVisibility())
			{
				m_iconSwipeR.SetVisibility(scrollCanR);
			}
		}

		#endregion  // Sequence実装

		// =========================================
		// ↓↓ここからゲーム専用処理↓↓
		// =========================================

		/// <summary>
		/// シーケンスを終了
		/// </summary>
		void EndSequence()
		{
			// Only when a callback exists does the BGM stop and the blind close at blindOrder
			// before calling it; otherwise OK, skip and escape have no effect.
			if (m_paramsInfo.callback != null)
			{
				if (m_paramsInfo.bgm != null)
				{
					BomGameEngine.GetInstance().GetSoundEngine().Stop(m_paramsInfo.bgm);
				}
				// ブラインド
				StartBlind(() =>
				{
					m_paramsInfo.callback();
				}, m_paramsInfo.blindOrder);
			}
		}

		/// <summary>
		/// Plays the given page's frame from the start at speed 1, and rewinds and almost freezes
		/// every other page's frame.
		/// </summary>
		void StartAnimation(int page)
		{
			for (int i = 0; i < m_animations.Count; i++)
			{
				UIComponent anim = m_animations[i];
				if (anim != null)
				{
					if (i == page)
					{
						anim.GetAnimator().speed = 1f;
						anim.SetAnimationNormalizedTime(0f);
					}
					else
					{
						anim.SetAnimationNormalizedTime(0f);
						anim.GetAnimator().speed = 0.0001f;
					}
				}
			}
		}

		void SetPagePosition(int pageIndex)
		{
			// Converts the 0-based page to the 1-based selection, clamped to 1..m_maxPages.
			int currentPageIdx = Mathf.Clamp(pageIndex + 1, 1, m_maxPages);
			m_pagePositions.SetQuantity(m_maxPages);
			m_currentItems.SetQuantity(m_maxPages);
			m_currentItems.Select(currentPageIdx);
		}

		float GetNormalizedScrollPosition()
		{
			return m_scrollRect.horizontalNormalizedPosition;
		}
		void SetNormalizedScrollPosition(float ratio)
		{
			m_scrollRect.horizontalNormalizedPosition = ratio;
			// StopMovement drops the ScrollRect's inertia, so the set position holds.
			m_scrollRect.StopMovement();
		}

		void ScrollNext()
		{
			int maxPage = m_maxPages - 1;
			float value = GetNormalizedScrollPosition();
			// A new step is taken only when no auto-scroll is pending or the current one is within
			// 0.1 page of its target, so rapid taps don't run ahead of the easing.
			if (m_autoScrollX < 0f || Mathf.Abs(((value * maxPage) - (m_autoScrollX * maxPage))) < 0.1f)
			{
				float page = value * maxPage;
				// With 4 pages at 0.33: 0.33 * 3 = 1, plus 1 gives page 2, and the target is 2 /
				// 3, about 0.667.
				page = Mathf.Round(Mathf.Clamp(page + 1f, 0f, (float)maxPage));
				m_autoScrollX = page / maxPage;
				SetPagePosition((int)page);
				StartAnimation((int)page);
			}
		}

		void ScrollPrev()
		{
			int maxPage = m_maxPages - 1;
			float value = GetNormalizedScrollPosition();
			if (m_autoScrollX < 0f || Mathf.Abs(((value * maxPage) - (m_autoScrollX * maxPage))) < 0.1f)
			{
				float page = value * maxPage;
				// Mirror of ScrollNext, clamped at page 0.
				page = Mathf.Round(Mathf.Clamp(page - 1f, 0f, (float)maxPage));
				m_autoScrollX = page / maxPage;
				SetPagePosition((int)page);
				StartAnimation((int)page);
			}
		}

		/// <summary>
		/// ハードウェアキーリスナー エスケープ
		/// </summary>
		public override void OnEscape()
		{
			// 設定からストーリを開かれた場合はスキップしない
			if (!m_uiController.IsLockedAll() && m_paramsInfo.condition != CONDITION_INIT)
			{
				// Acts like OK only when the UI is not fully locked and the condition is not
				// CONDITION_INIT.
				OnButtonOk(null);
			}
		}

		#region  <<<< UIControl実装 >>>>

		protected void OnScrollDown(UIEventData data)
		{
			int maxPage = m_maxPages - 1;
			// The starting page is stored, and any auto-scroll is cancelled so the drag is not
			// fought.
			m_autoScrollS = GetNormalizedScrollPosition() * maxPage;
			m_autoScrollX = -1f;
		}

		protected void OnScrollUp(UIEventData data)
		{
			int maxPage = m_maxPages - 1;
			float scrollPos = GetNormalizedScrollPosition() * maxPage;

			// A release moves at most one page from where the drag started. A drag beyond 0.02
			// page targets the next page in that direction; otherwise it snaps to the nearest
			// page. Starting at 1.0 and releasing at 1.3 gives round(2.3) = 2, which lies within
			// 0..2, so page 2 is the target.
			float limitedPosU = Mathf.Round(m_autoScrollS) + 1f;
			float limitedPosD = Mathf.Round(m_autoScrollS) - 1f;
			float diff = scrollPos - m_autoScrollS;

			if (diff < -0.02f)
			{
				scrollPos = Mathf.Clamp(Mathf.Round(scrollPos - 1f), limitedPosD, limitedPosU);
			}
			else if (diff > 0.02f)
			{
				scrollPos = Mathf.Clamp(Mathf.Round(scrollPos + 1f), limitedPosD, limitedPosU);
			}
			else
			{
				scrollPos = Mathf.Clamp(Mathf.Round(scrollPos), limitedPosD, limitedPosU);
			}
			// Keeps the target within the real pages, 0..maxPage.
			scrollPos = Mathf.Clamp(scrollPos, 0f, (float)maxPage);

			// The page animation restarts only when the page actually changes.
			if (scrollPos != Mathf.Round(m_autoScrollS))
			{
				StartAnimation((int)scrollPos);
			}
			SetPagePosition((int)scrollPos);
			m_autoScrollX = scrollPos / maxPage;

			// The page sound plays on every release, even when the page does not change.
			m_uiController.PlaySE(USnd.USndDefine.Label.SE_PAGE);
		}

		protected void OnClickSwipeL(UIEventData data)
		{
			m_uiController.PlaySE(USnd.USndDefine.Label.SE_PAGE);
			ScrollPrev();
		}

		protected void OnClickSwipeR(UIEventData data)
		{
			m_uiController.PlaySE(USnd.USndDefine.Label.SE_PAGE);
			ScrollNext();
		}

		protected void OnButtonOk(UIEventData data)
		{
			EndSequence();
		}

		protected void OnButtonSkip(UIEventData data)
		{
			// Skip behaves exactly like OK.
			OnButtonOk(data);
		}
		#endregion  // UIControl実装
	}
}
