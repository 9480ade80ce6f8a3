/*
 * Builds the stage-select map from server section data. For each section it instantiates a
 * background and a foreground canvas, places them side by side, and creates NUM_STAGE StageItem
 * entries whose active, cleared and new state comes from the user's last unlocked stage. It then
 * aligns each section's exit route with the next section's first stage, widens the container to
 * fit every section and queues the star effects. RebuildSceneUI destroys those canvases and resets
 * the lists, maps, section index and scroll, so InitializeSection can be run again from a clean
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	// ステージ選択のセクション(10ステージで1枚の背景と前景)を組み立てる
	public partial class ComBattleStageSelectSequence
	{
		// 今のセクションの UI を捨てて作り直す準備をする
		private void RebuildSceneUI()
		{
			foreach (var section in m_stageSectionList) {
				if (section.fgUI != null) {
					Object.Destroy(section.fgUI.gameObject);
				}
				if (section.bgUI != null) {
					Object.Destroy(section.bgUI.gameObject);
				}
			}
			// Everything that pointed into the destroyed canvases is cleared, so stale UI
			// references cannot survive into the next build.
			m_stageSectionList.Clear();
			m_stageItemMap.Clear();
			m_stagePops.Clear();
			// -1 is outside every list index, so no section counts as current until one is chosen
			// again.
			m_currentSectionIndex = -1;
			m_autoScrollTime = 0;
			m_scrollRect.StopMovement();
		}

		// サーバーのセクション情報からセクションとステージのボタンを作る
		private void InitializeSection(ComBattleSectionData data)
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			int lastUnlockedStage = userProfileData.lastUnlockedStage;
			var sectionWidth = 0f;

			foreach (var sectionData in data.sectionList) {
				var section = new StageSection();
				section.sectionId = sectionData.sectionId;
				section.baseStageId = SectionIdToStageId(sectionData.sectionId);
				// The range is inclusive. For example, with NUM_STAGE of 10 and a base stage of
				// 21, the end stage is 30.
				section.endStageId = section.baseStageId + NUM_STAGE - 1;
				// A section is Locked when its first stage lies beyond the profile's maxStage.
				// Otherwise it is marked NeedLoad.
				section.state = (section.baseStageId > userProfileData.maxStage) ? SectionState.Locked : SectionState.NeedLoad;
				section.bgUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.ComBattleStageSelect.Bg" + sectionData.bg), m_container.gameObject) as UICanvas;
				section.fgUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.ComBattleStageSelect.Fg" + sectionData.fg), m_container.gameObject) as UICanvas;

				// 左から順に並べる
				sectionWidth = section.bgUI.GetRectTransform().sizeDelta.x;
				// Count is read before this section is added, so it equals the section's index.
				// Section k sits at x = width × k, which assumes every background prefab has the
				// same width.
				var position = new Vector3(sectionWidth * m_stageSectionList.Count, 0, 0);
				section.bgUI.GetRectTransform().localPosition = position;
				section.fgUI.GetRectTransform().localPosition = position;

				section.routes = section.fgUI.GetUIComponentList("object.Route");
				section.routesOff = section.fgUI.GetUIComponentList("object.RouteOff");
				var stageButtons = section.fgUI.GetUIComponentList("button.Stage");
				var stagePoints = section.fgUI.GetUIComponentList("point.Stage");

				section.items = new List<StageItem>();
				for (int i = 0; i < NUM_STAGE; i++) {
					var stageItem = new StageItem();
					stageItem.stageId = section.baseStageId + i;
					stageItem.sectionId = section.sectionId;
					stageItem.stageItemUI = stageButtons[i];
					stageItem.pointItemUI = stagePoints[i];
					stageItem.bgUI = section.bgUI;
					stageItem.textStageName = stageItem.stageItemUI.GetUIComponent("text.StageName");
					stageItem.imageNew = stageItem.stageItemUI.GetUIComponent("image.New");
					stageItem.imageSpark = stageItem.stageItemUI.GetUIComponent("image.Spark");
					stageItem.imageBgList = stageItem.stageItemUI.GetUIComponentList("image.Bg");
					stageItem.imageStarList = stageItem.stageItemUI.GetUIComponentList("image.Star");
					stageItem.imageBgRule = stageItem.stageItemUI.GetUIComponent("image.BgRule");
					stageItem.imageRule = stageItem.stageItemUI.GetUIComponent("image.Rule");
					stageItem.imageMessage = stageItem.stageItemUI.GetUIComponent("image.Message");
					stageItem.textMessage = stageItem.stageItemUI.GetUIComponent("text.Message");
					// With lastUnlockedStage 15: stages below 15 are active and cleared, stage 15
					// is active and new (its route stays off), and stages above 15 are inactive.
					stageItem.isActive = (stageItem.stageId <= lastUnlockedStage);
					stageItem.isCleared = (stageItem.stageId < lastUnlockedStage);
					stageItem.isNew = (stageItem.stageId == lastUnlockedStage);

					stageItem.textStageName.SetText(stageItem.stageId.ToString());
					stageItem.imageNew.SetVisibility(stageItem.isNew);
					stageItem.imageSpark.SetVisibility(stageItem.isNew);
					// BgState values are used as the index into the background image list.
					stageItem.imageBgList.Select(stageItem.isActive ? (int)BgState.Enabled : (int)BgState.Disabled);
					stageItem.imageStarList.Select(-1);
					if (stageItem.imageBgRule != null) {
						stageItem.imageBgRule.FixVisibility(false);
					}
					if (stageItem.imageRule != null) {
						stageItem.imageRule.FixVisibility(false);
					}
					if (stageItem.imageMessage != null) {
						stageItem.imageMessage.SetVisibility(false);
						// Each message image that exists is collected in m_stagePops so all of
						// them can be reached together later.
						m_stagePops.Add(stageItem.imageMessage);
					}
					stageItem.stageItemUI.SetComponentInteractable(stageItem.isActive);

					// 次のステージへの道 (セクションの最後は出口の道)
					if (i < NUM_STAGE - 1) {
						stageItem.objectRoute = section.routes[i];
						stageItem.objectRouteOff = section.routesOff[i];
						stageItem.objectRoute.FixVisibility(stageItem.isCleared);
						stageItem.objectRouteOff.FixVisibility(!stageItem.isCleared);
					} else {
						section.routes[i].FixVisibility(false);
						section.routesOff[i].FixVisibility(false);
					}
					section.items.Add(stageItem);
				}
				m_stageSectionList.Add(section);
			}

			// 出口の道を次のセクションの最初のステージの高さに合わせる
			for (int i = 0; i < m_stageSectionList.Count; i++) {
				var section = m_stageSectionList[i];
				// The last section has no next section, so it passes -1 instead of a stage height.
				var routeHeight = -1;
				if (i + 1 < m_stageSectionList.Count) {
					routeHeight = GetStageItemHeight(m_stageSectionList[i + 1].items[0].stageItemUI);
				}
				SetStageSectionExitRoute(section, routeHeight);
			}

			var containerSize = m_container.GetRectTransform().sizeDelta;
			// The width measured from the last section is multiplied by the section count. An
			// empty section list leaves the container width at 0.
			containerSize.x = sectionWidth * m_stageSectionList.Count;
			m_container.GetRectTransform().sizeDelta = containerSize;

			// クリアした星の演出
			AddEffectTasks();
		}

		// ショットアイテム(アイテムサーチ・バリア・スペシャルスロット)がこのステージで使えるか
		private bool IsEnableShotItem()
		{
			// Shot items are unavailable when there is no stage data or the stage is a tutorial.
			// Otherwise any one unlocked item is enough.
			if (m_battleParameter.stageData == null || m_battleParameter.stageData.rule == ComBattleStageDetailData.RULE_TUTORIAL) {
				return false;
			}
			return BomUIComponent.IsItemSearchUnlocked() || BomUIComponent.IsBarrierUnlocked() || BomUIComponent.IsSlotUnlocked();
		}
	}
}
