/*
 * Lets the player pick one stage from a room's map list and reports the choice back to the
 * sequence that opened it. OnInitialize builds one StageItem per situation id in roomData.maps and
 * marks the initial id as selected. It then queues tasks that scroll the selected item into view
 * and start the scene, and OnUpdate runs those tasks each frame. Clicking an item only moves the
 * highlight. OK or back resumes the previous sequence and passes the callback whether the id
 * changed and which id is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using LORBERIA;
using System.Linq;

namespace Bom {

public class BattleStageSelectSequence : BomSequenceBase
{
	public class ParamsInfo
	{
		public int situationId;
		public RoomData roomData;
		public Action<bool, int> callback;
	}

	public class StageItem
	{
		public UIComponent itemUI;
		public UIComponent imageSelected;
		public UIComponent imageThumbnail;
		public UIComponent textStageName;

		public int situationId;
	}

	/// <summary>
	/// MAX_NUM is the number of task queues. OnUpdate executes queue indices 0 to MAX_NUM - 1,
	/// which here covers only SYSTEM.
	/// </summary>
	private enum TASK_TYPE : int
	{
		SYSTEM,
		MAX_NUM,
	};

	private ParamsInfo m_paramsInfo;
	private BomUIController m_uiController;
	private UICanvas m_selectUI;
	private UIComponent m_scroll;
	private UIComponent m_scrolltgt;
	private UIComponent m_buttonOk;
	private UIComponent m_buttonBack;

	private ScrollRect m_scrollRect;
	private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

	private List<StageItem> m_stageList;

	/// <summary>
	/// Both start at the caller's situationId. The first stays fixed so a change can be detected;
	/// the second follows the clicks.
	/// </summary>
	private int m_lastSituationId = -1;
	private int m_selectedSituationId = -1;

	public BattleStageSelectSequence() : base(null) {}
	public BattleStageSelectSequence(object tParam) : base(tParam) {}

	public static void StartSequence(int situationId, RoomData roomData, Action<bool, int> callback = null)
	{
		ParamsInfo info = new ParamsInfo {
			situationId = situationId,
			roomData = roomData,
			callback = callback
		};
		BomGameEngine.GetInstance().GetSequenceManager().Add(new BattleStageSelectSequence(info));
	}

	public override void OnInitialize(Sequence tPreSeq)
	{
		var gameEngine = BomGameEngine.GetInstance();

		m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

		// base.(with out scene ui)
		base.OnInitialize(tPreSeq);

		InterruptLastSequence ();

		// Get Components.
		m_uiController = gameEngine.GetUIController();

		// init scene ui
		m_selectUI = InstantiateSceneUI("UI.FMatchingSelectStage");
		m_scroll = m_selectUI.GetUIComponent("scroll");
		m_scrolltgt = m_selectUI.GetUIComponent("scrolltgt");
		m_buttonOk = m_selectUI.GetUIComponent("button.Ok");
		m_buttonBack = m_selectUI.GetUIComponent("button.Back");
		m_buttonOk.AddDecideEventListener(OnButtonOk);
		m_buttonBack.AddDecideEventListener(OnButtonBack);
		m_scrollRect = m_scroll.GetComponent<ScrollRect>();

		// create map list
		m_scrolltgt.RemoveChildren();
		m_stageList = new List<StageItem>();
		// Items are created in the order of roomData.maps, and AutoScroll relies on that order to
		// find the first and last items.
		foreach (var situationId in m_paramsInfo.roomData.maps) {
			var item = new StageItem();
			item.itemUI = InstantiateComponentUI("UI.FMatchingSelectStage.Item", m_scrolltgt);
			item.imageSelected = item.itemUI.GetUIComponent("image.Selected");
			item.imageThumbnail = item.itemUI.GetUIComponent("image.Thumbnail");
			item.textStageName = item.itemUI.GetUIComponent("text.StageName");
			item.situationId = situationId;

			var data = BattleSituationAssetData.GetAsset(item.situationId);
			item.imageThumbnail.SetImage(data.stageThumbnail);
			item.textStageName.SetText(data.ruleName);
			// The lambda captures this item, so each click selects that item's own situation id.
			item.itemUI.AddPointerClickEventListener(data2 => OnSelectStage(data2, item));

			m_stageList.Add(item);
		}

		// Update scene ui.
		m_lastSituationId = m_paramsInfo.situationId;
		m_selectedSituationId = m_paramsInfo.situationId;
		OnUpdateSceneUI();

		// task management.
		m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);
		// These follow a first 0.1 wait on the SYSTEM queue: the scroll, another 0.1 wait, then
		// StartScene. This positions the list before the scene starts.
		m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_AutoScroll);
		m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);
		m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartScene);

	}

	public override void OnTerminate()
	{
		// base
		base.OnTerminate();
	}

	public override void OnUpdate()
	{
		int nMaxNum = (int)TASK_TYPE.MAX_NUM;
		for(int i = 0; i < nMaxNum; ++i)
		{
			m_taskManager.Execute( i );
		}
	}

	public override void OnUpdateSceneUI()
	{
		base.OnUpdateSceneUI();

		// UI setting.
		m_uiController.EnableBg();
		m_uiController.DisableUserStatus();

		foreach (var stageItem in m_stageList) {
			// Only the item whose id equals the selection is highlighted; if no item matches, none
			// is.
			stageItem.imageSelected.SetVisibility(m_selectedSituationId == stageItem.situationId);
		}
	}

	private StageItem GetStageItem(int situationId) {
		foreach (var item in m_stageList) {
			if (item.situationId == situationId) {
				return item;
			}
		}
		return null;
	}

	private void AutoScroll(int situationId) {
		var item = GetStageItem(situationId);
		if (item == null) {
			return;
		}
		// A list of one item cannot scroll, and with first and last being the same item the
		// formula below would divide by zero.
		if (m_stageList.Count <= 1) {
			return;
		}
		var firstItem = m_stageList.First();
		var lastItem = m_stageList.Last();
		var itemRect = item.itemUI.GetRectTransform();
		var firstItemRect = firstItem.itemUI.GetRectTransform();
		var lastItemRect = lastItem.itemUI.GetRectTransform();
		// Maps the item's x offset to 0..1 between the first and last items. For example, first at
		// 0, last at 400 and item at 100 gives 0.25.
		var scrollPos = (itemRect.anchoredPosition.x - firstItemRect.anchoredPosition.x) / (lastItemRect.anchoredPosition.x - firstItemRect.anchoredPosition.x);
		m_scrollRect.horizontalNormalizedPosition = scrollPos;
	}

	private void GotoLastSequence(bool isChanged, int situationId)
	{
		ResumeLastSequence(() => {
			if(m_paramsInfo.callback != null) {
				m_paramsInfo.callback(isChanged, situationId);
			}
		});
	}

	private void GotoHomeSequence()
	{
		StartFadeOut( () => {
			BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
		} );
	}

	private void OnSelectStage(UIEventData data, StageItem item) {
		m_selectedSituationId = item.situationId;
		OnUpdateSceneUI();
	}

	private void OnButtonOk(UIEventData data)
	{
		// True only if the selection differs from the id passed in; choosing 5 when 5 was passed
		// in gives false.
		var isChanged = m_lastSituationId != m_selectedSituationId;
		GotoLastSequence(isChanged, m_selectedSituationId);
	}
		
	public override void OnEscape()
	{
		if(!m_uiController.IsLockedAll()) {
			// Escape and back always report no change, but still pass the current selection.
			GotoLastSequence(false, m_selectedSituationId);
		}
	}

	private void OnButtonBack(UIEventData data)
	{
		OnEscape();
	}

	bool Task_AutoScroll(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
	{
		AutoScroll(m_selectedSituationId);
		return true;
	}

}

} // namespace Bom
