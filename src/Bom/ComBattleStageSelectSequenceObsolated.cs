/*
 * Runs the stage-select screen for computer battles. It builds one page of NUM_STAGE stage buttons
 * and a detail popup, pages through stages fetched from the "stage.GetData" web API, and starts a
 * battle from the chosen stage. Each fetch sets m_comBattleStageData to null first, and
 * OnUpdateSceneUI, which redraws the list, paging buttons and popup, treats null as loading and
 * hides them. Picking a stage stores its data in m_battleParameter, opens the popup and loads the
 * stage header asset; Play becomes interactable only once that header has arrived. The back button
 * and OnEscape fade out to HomeSequence.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORBERIA;

namespace Bom {
	public class ComBattleStageSelectSequenceObsolated : BomSequenceBase {
		public ComBattleStageSelectSequenceObsolated() { }
		public ComBattleStageSelectSequenceObsolated(object tParam) : base(tParam) { }

		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		/// <summary>
		/// Rows per page; also the step of the Prev10/Next10 buttons and the count sent with every
		/// fetch.
		/// </summary>
		public const int NUM_STAGE = 10;

		private BomUIController m_uiController;

		private UICanvas m_selectUI;
		private UIComponent m_container;
		private UIComponent m_objectLoading;

		private UIComponent m_buttonBack;

		private UIComponent m_buttonPrev10;
		private UIComponent m_buttonPrev100;
		private UIComponent m_buttonPrev1000;
		private UIComponent m_buttonNext10;
		private UIComponent m_buttonNext100;
		private UIComponent m_buttonNext1000;

		private UICanvas m_stagePopupUI;
		private UIComponent m_textStageName;
		private UIComponent m_textStageEnemy;
		private UIComponent m_textStageAbout;
		private UIComponentList m_objectStageRules;
		private UIComponent m_textStageBestTime;
		private UIComponentList m_imageStageClearRanks;
		private UIComponent m_buttonStagePlay;
		private UIComponent m_buttonStageClose;

		/// <summary>
		/// One entry per instantiated row, in display order; row i shows stageData[i] of the
		/// current page.
		/// </summary>
		private List<StageItem> m_stageList;
		/// <summary>
		/// Built once in OnInitialize and reused; it carries the selected stage, its header and the
		/// item flags into StartComBattle.
		/// </summary>
		private BattleParameter m_battleParameter;

		/// <summary>
		/// Current page from the server, or null before the first reply and while a fetch is
		/// pending; null makes OnUpdateSceneUI hide the rows and paging buttons and makes
		/// OnButtonPage ignore presses.
		/// </summary>
		private ComBattleStageData m_comBattleStageData = null;
		/// <summary>
		/// Header of the selected stage, or null until its asset loads; a non-null value is what
		/// enables the Play button.
		/// </summary>
		private StageHeaderAssetData.StageHeaderData m_stageHeaderData = null;

		/// <summary>
		/// Cached child components of one row button plus the detail data it currently shows; data
		/// is set to null for rows past the end of the page.
		/// </summary>
		public class StageItem {
			public UIComponent stageItemUI;
			public UIComponent objectCurrent;
			public UIComponent objectNew;
			public UIComponent textName;
			public UIComponentList objectRules;
			public UIComponentList imageClearRank;
			public ComBattleStageDetailData data;
		}

		private enum TASK_TYPE {
			SYSTEM,
			MAX_NUM,
		}

		public override void OnInitialize(Sequence tPreSeq) {
			BomGameEngine lorberiaEngine = BomGameEngine.GetInstance();
			GameObject lorberiaTopGameObject = lorberiaEngine.GetTopGameObject();
			m_uiController = lorberiaEngine.GetUIController();

			BomGameEngine.GetCommonWork().PlayData.Clear();

			// stage select
			m_selectUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.ComBattleStageSelect"), lorberiaTopGameObject) as UICanvas;

			m_container = m_selectUI.GetUIComponent("UI.StageSelect.Container");
			m_objectLoading = m_selectUI.GetUIComponent("object.Loading");

			m_buttonBack = m_selectUI.GetUIComponent("button.Back");

			m_buttonPrev10 = m_selectUI.GetUIComponent("button.Prev10");
			m_buttonPrev100 = m_selectUI.GetUIComponent("button.Prev100");
			m_buttonPrev1000 = m_selectUI.GetUIComponent("button.Prev1000");

			m_buttonNext10 = m_selectUI.GetUIComponent("button.Next10");
			m_buttonNext100 = m_selectUI.GetUIComponent("button.Next100");
			m_buttonNext1000 = m_selectUI.GetUIComponent("button.Next1000");

			m_buttonBack.AddDecideEventListener(OnButtonBack);

			// Paging reacts on pointer-down rather than the decide event, so a fetch starts as
			// soon as the button is pressed; each offset is relative to the page's
			// CurrentStageIndex.
			m_buttonPrev10.AddPointerDownEventListener(data => OnButtonPage(data, -NUM_STAGE));
			m_buttonPrev100.AddPointerDownEventListener(data => OnButtonPage(data, -100));
			m_buttonPrev1000.AddPointerDownEventListener(data => OnButtonPage(data, -1000));

			m_buttonNext10.AddPointerDownEventListener(data => OnButtonPage(data, NUM_STAGE));
			m_buttonNext100.AddPointerDownEventListener(data => OnButtonPage(data, 100));
			m_buttonNext1000.AddPointerDownEventListener(data => OnButtonPage(data, 1000));

			m_objectLoading.SetVisibility(false);

			string stagePrefabPath = BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.ComBattleStageSelect.Button");
			// Removes any rows already in the container so it holds exactly NUM_STAGE fresh rows,
			// matching m_stageList index for index.
			m_container.RemoveChildren();
			m_stageList = new List<StageItem>();
			for (int i = 0; i < NUM_STAGE; i++) {
				UIComponent item = m_uiController.Instantiate(stagePrefabPath, m_container.gameObject);
				item.transform.localScale = Vector3.one;
				item.AddPointerDownEventListener(OnButtonStageSelect);

				StageItem stageItem = new StageItem();
				stageItem.stageItemUI = item;
				stageItem.objectNew = item.GetUIComponent("object.New");
				stageItem.objectCurrent = item.GetUIComponent("object.Current");
				stageItem.textName = item.GetUIComponent("text.Name");
				stageItem.objectRules = item.GetUIComponentList("object.Rule", 1);
				stageItem.imageClearRank = item.GetUIComponentList("image.ClearRank", 1);
				m_stageList.Add(stageItem);
			}

			// stage popup
			m_stagePopupUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.ComBattleStageSelectPopup"), lorberiaTopGameObject) as UICanvas;
			m_textStageName = m_stagePopupUI.GetUIComponent("text.SelectStage");
			m_textStageEnemy = m_stagePopupUI.GetUIComponent("text.Enemy");
			m_textStageAbout = m_stagePopupUI.GetUIComponent("text.About");
			m_objectStageRules = m_stagePopupUI.GetUIComponentList("object.Rule", 1);
			m_textStageBestTime = m_stagePopupUI.GetUIComponent("text.BestTime");
			m_imageStageClearRanks = m_stagePopupUI.GetUIComponentList("image.ClearRank", 1);
			m_buttonStagePlay = m_stagePopupUI.GetUIComponent("button.Play");
			m_buttonStageClose = m_stagePopupUI.GetUIComponent("button.Close");

			// The item options start switched off; OnButtonStageSelect enables them from the
			// loaded stage header.
			InitializeItemUI(m_stagePopupUI);
			ResetItemUI(false, false);

			m_buttonStagePlay.AddDecideEventListener(OnButtonStagePlay, 1, -1);
			m_buttonStageClose.AddPointerDownEventListener(OnButtonStageClose);

			// The popup is created hidden and is shown only when a stage row is pressed.
			m_stagePopupUI.Disappeared();

			m_battleParameter = new BattleParameter();

			m_uiController.ClearClickEffect();

			// The first page starts at offset 0; the rows stay hidden until the reply arrives.
			RequestComBattleStageData(0, NUM_STAGE);

			StartScene(0.15f, 1.2f);
		}
		public override void OnUpdate() {
			// Only task slot 0, the value of TASK_TYPE.SYSTEM, is executed each frame.
			const int _NUM_TASK= 1;
			for (int task = 0; task < _NUM_TASK; task++) {
				m_taskManager.Execute(task);
			}
		}

		public override void OnTerminate() {
			if (m_selectUI != null) {
				GameObject.Destroy(m_selectUI.gameObject);
			}
			if (m_stagePopupUI != null) {
				GameObject.Destroy(m_stagePopupUI.gameObject);
			}
		}

		public override void OnSleep(Sequence tChildSeq) {
			base.OnSleep(tChildSeq);

			// Both canvases are hidden while a child sequence runs on top; OnReturn shows the list
			// again but keeps the popup closed.
			if (m_selectUI != null) {
				m_selectUI.SetVisibility(false);
			}
			if (m_stagePopupUI != null) {
				m_stagePopupUI.SetVisibility(false);
			}
		}

		public override void OnReturn(Sequence tChildSeq) {
			base.OnReturn(tChildSeq);
			if (m_selectUI != null) {
				m_selectUI.SetVisibility(true);
			}
			if (m_stagePopupUI != null) {
				m_stagePopupUI.SetVisibility(false);
			}

			StartScene();

			OnUpdateSceneUI();
		}

		public override void OnUpdateSceneUI() {
			base.OnUpdateSceneUI();
			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			UpdateItemUI();

			// Null data means loading: every row and paging button is hidden and the method
			// returns before the popup fields are touched.
			if (m_comBattleStageData == null) {
				foreach (var stageItem in m_stageList) {
					stageItem.stageItemUI.SetVisibility(false);
				}

				m_buttonPrev10.SetVisibility(false);
				m_buttonPrev100.SetVisibility(false);
				m_buttonPrev1000.SetVisibility(false);
				m_buttonNext10.SetVisibility(false);
				m_buttonNext100.SetVisibility(false);
				m_buttonNext1000.SetVisibility(false);
				return;
			}

			int stageIndex = m_comBattleStageData.CurrentStageIndex;
			int max = m_comBattleStageData.MaxStageIndex;

			// A paging button appears only when its jump stays within 0..max-1. For example,
			// CurrentStageIndex 20 with MaxStageIndex 45 shows Prev10 (10 >= 0) and Next10 (30 <
			// 45) but hides the 100 and 1000 jumps.
			m_buttonPrev10.SetVisibility(stageIndex - NUM_STAGE >= 0);
			m_buttonPrev100.SetVisibility(stageIndex - 100 >= 0);
			m_buttonPrev1000.SetVisibility(stageIndex - 1000 >= 0);
			m_buttonNext10.SetVisibility(stageIndex + NUM_STAGE < max);
			m_buttonNext100.SetVisibility(stageIndex + 100 < max);
			m_buttonNext1000.SetVisibility(stageIndex + 1000 < max);

			for (int i = 0; i < NUM_STAGE; i++) {
				var stageItem = m_stageList[i];
				// A short last page leaves the trailing rows hidden with their data cleared.
				if (i >= m_comBattleStageData.stageData.Count) {
					stageItem.stageItemUI.SetVisibility(false);
					stageItem.data = null;
					continue;
				}

				ComBattleStageDetailData detailData = m_comBattleStageData.stageData[i];
				// -1 when no stage is selected, so no row gets the current marker.
				int currentStageId = m_battleParameter.stageData != null ? m_battleParameter.stageData.stageId : -1;

				stageItem.stageItemUI.SetVisibility(true);
				stageItem.objectCurrent.SetVisibility(detailData.stageId == currentStageId);
				stageItem.textName.SetText(detailData.GetStageName());
				stageItem.objectNew.SetVisibility(detailData.isNew);
				stageItem.objectRules.Select(detailData.rule);
				// Stages without user data show zero clear-rank icons.
				if (detailData.userData != null) {
					stageItem.imageClearRank.SetQuantity(detailData.userData.clearRank);
				} else {
					stageItem.imageClearRank.SetQuantity(0);
				}
				stageItem.data = detailData;
			}

			// Popup fields are reset to placeholders first, so values from a previous stage do not
			// linger when the new one has no user data.
			m_textStageName.SetText("-");
			m_objectStageRules.Select(0);
			m_textStageBestTime.SetText("-");
			m_imageStageClearRanks.SetQuantity(0);

			if (m_battleParameter.stageData != null) {
				string stageName = m_battleParameter.stageData.GetStageName();
				int rule = m_battleParameter.stageData.rule;

				m_textStageName.SetText(stageName);
				m_objectStageRules.Select(rule);

				if (m_battleParameter.stageData.userData != null) {
					int bestTime = m_battleParameter.stageData.userData.bestTime;
					int clearRank = m_battleParameter.stageData.userData.clearRank;
					// bestTime counts seconds and is shown as minutes and seconds, so 125 gives
					// "02:05".
					m_textStageBestTime.SetText(new System.DateTime().AddSeconds(bestTime).ToString("mm:ss"));
					m_imageStageClearRanks.SetQuantity(clearRank);
				}
			}

			// Enemy count and description come from the stage header, and Play stays disabled
			// until that header has loaded.
			if (m_stageHeaderData != null) {
				m_textStageEnemy.SetText(m_stageHeaderData.numEnemy.ToString());
				m_textStageAbout.SetText(m_stageHeaderData.description);
				m_buttonStagePlay.SetComponentInteractable(true);
			} else {
				m_buttonStagePlay.SetComponentInteractable(false);
			}
		}

		private void GotoHomeSequence() {
			// The sequence switch runs only after the fade-out finishes.
			System.Action callback = () => {
				BomGameEngine lorberiaEngine = BomGameEngine.GetInstance();
				SequenceManager m_sequenceManager = lorberiaEngine.GetSequenceManager();
				m_sequenceManager.Change(new HomeSequence());
			};
			StartFadeOut(callback);
		}

		private void GotoComBattleSequence() {
			// A selected stage is required here. A seed of 0 picks the "Stage" scene name, and any
			// other seed picks "RStage".
			int sceneId = m_battleParameter.stageData.sceneId;
			int seed = m_battleParameter.stageData.seed;
			m_battleParameter.sceneName = (seed == 0) ? "Stage" : "RStage";
			m_battleParameter.sceneId = sceneId;

			// The item flags are read at launch time and overwrite the values set when the header
			// loaded.
			m_battleParameter.useGlass = GetUseGlass();
			m_battleParameter.useGlass = GetUseGlass();
			m_battleParameter.useSuit = GetUseSuit();
			m_battleParameter.useSpecialSlot = GetUseSpecialSlot();

			StartComBattle(m_battleParameter, null);
		}

		//*
		// Button Events
		//*/
		private void OnButtonStageSelect(UIEventData data) {
			// Finds the row whose component raised the event. Selecting clears the header and item
			// flags, so the previous stage's settings are not carried over while the new header
			// loads.
			for (int i = 0; i < NUM_STAGE; i++) {
				var stageItem = m_stageList[i];
				if (stageItem.stageItemUI == data.sender) {
					m_battleParameter.stageData = stageItem.data;
					m_battleParameter.stageHeaderData = null;
					m_battleParameter.useGlass = false;
					m_battleParameter.useSuit = false;
					m_battleParameter.useSpecialSlot = false;
					m_battleParameter.useExplosionScope = false;

					ResetItemUI(false, false);
					m_battleParameter.stageHeaderData = null;
					m_stageHeaderData = null;
					OnUpdateSceneUI();
					m_stagePopupUI.Appear();

					// The header asset is fetched asynchronously by sceneId; on error the callback
					// returns early, leaving the header null and Play disabled.
					StageHeaderAssetData.GetAsset("Stage", stageItem.data.sceneId, (bool isError, StageHeaderAssetData assetData) => {
						if (isError) {
							return;
						}
						m_stageHeaderData = assetData.stageHeaderData;
						m_battleParameter.stageHeaderData = m_stageHeaderData;
						m_battleParameter.useGlass = false;
						m_battleParameter.useSuit = false;
						m_battleParameter.useSpecialSlot = false;
						// Once a header is known, useExplosionScope is switched on while the other
						// items reset to off.
						m_battleParameter.useExplosionScope = true;

						// Each item is offered only when the header does not disable it.
						bool enabledGlass = !m_stageHeaderData.disableGlass;
						bool enabledSuit = !m_stageHeaderData.disableSuit;
						bool enabledSlot = !m_stageHeaderData.disableSlot;
						ResetItemUI(enabledGlass, enabledSuit, enabledSlot, false);
						OnUpdateSceneUI();
					});
					break;
				}
			}
			// The screen is refreshed even when no row matched the sender.
			OnUpdateSceneUI();
		}

		private void OnButtonStagePlay(UIEventData data) {
			GotoComBattleSequence();
		}

		private void OnButtonStageClose(UIEventData data) {
			m_stagePopupUI.Disappear();
		}

		public override void OnEscape() {
			// Escape is ignored while the UI controller reports everything locked, and the back
			// button goes through the same check.
			if (m_uiController.IsLockedAll()) {
				return;
			}
			GotoHomeSequence();
		}

		private void OnButtonBack(UIEventData data) {
			OnEscape();
		}

		/// <summary>
		/// num is a signed jump in stages: at CurrentStageIndex 100, Prev10 requests offset 90 with
		/// count NUM_STAGE. Presses made while a fetch is pending are dropped because the page is
		/// null then.
		/// </summary>
		private void OnButtonPage(UIEventData data, int num) {
			if (m_comBattleStageData == null) {
				return;
			}
			int stageIndex = m_comBattleStageData.CurrentStageIndex;
			RequestComBattleStageData(stageIndex + num, NUM_STAGE);
		}

		private void RequestComBattleStageData(int offset = 0, int count = 10) {
			// Shows the loading object and clears the page before sending, so the list stays
			// hidden until OnRequestComBattleStageDataEnd runs.
			m_objectLoading.SetVisibility(true);

			m_comBattleStageData = null;
			OnUpdateSceneUI();

			BomWebApi.Request<ComBattleStageData>("stage.GetData", OnRequestComBattleStageDataEnd,
				"offset", offset.ToString(),
				"count", count.ToString());
		}

		private void OnRequestComBattleStageDataEnd(BomWebApiError err, ComBattleStageData data) {
			// Hides the loading object, stores the reply as the current page and redraws the list
			// and popup.
			m_objectLoading.SetVisibility(false);

			m_comBattleStageData = data;
			OnUpdateSceneUI();
		}

	}
}
