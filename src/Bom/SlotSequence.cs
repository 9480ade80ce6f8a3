/*
 * Shows a slot result screen whose reels spin by animation and whose timeline runs as a queue of
 * tasks on one TaskManager lane. OnInitialize takes the callback and result data from Param, or
 * falls back to play data and the battle type. It then builds the UI, hooks reel messages, gives
 * each reel a shuffled start offset and queues the tasks with AddTasks; OnUpdate runs them each
 * frame. Reel animations send "stop" and "stopped" messages, which raise counters that
 * Task_WaitReel polls. Login slots end by showing info and buttons, while other slots fade out and
 * end by themselves. The ad button plays a video, asks the server for a new login result and
 * replays the reels with it through RestartSlot.
 */
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// スロット用シーケンス
	/// </summary>
	public class SlotSequence : BomSequenceBase
	{
		/// <summary>
		/// Only the SYSTEM lane is used; MAX_NUM sets how many lanes OnUpdate executes.
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM,
		};

		// ＵＩ
		BomUIController m_uiController;
		/// <summary>
		/// The prefab is chosen in OnInitialize: "UI.Slot.Login" for login places, "UI.Slot"
		/// otherwise.
		/// </summary>
		UICanvas m_slotUI;
		/// <summary>
		/// Markers named "image.Get", shown only over positions whose result is not a miss; their
		/// messages also go to OnReelMessage.
		/// </summary>
		UIComponentList m_imageGetList;
		/// <summary>
		/// One entry per reel column ("verticalLayout"); its count sizes every per-reel array and
		/// is the threshold for the stop and end counters.
		/// </summary>
		BomUIComponentList m_reelList;
		/// <summary>
		/// For reel i, the images named "image.Item{i+1}_"; the image at index 1 shows the result
		/// and the others show the place's item for that column.
		/// </summary>
		BomUIComponentList[] m_reelImageList;
		UIComponent m_imageInfo;
		UIComponent m_textInfo;
		/// <summary>
		/// Both buttons start hidden and appear through OpenButtonControl; m_buttonAd is destroyed
		/// and set to null once the ad reward is granted, and the visibility helpers check for
		/// that.
		/// </summary>
		UIComponent m_buttonOk;
		UIComponent m_buttonAd;

		// スロットデータ
		float[] m_reelLoopPatternList;
		/// <summary>
		/// Counts "stop" messages; when it reaches the reel count, the spin sound is stopped.
		/// Task_StartReel resets it.
		/// </summary>
		int m_reelStopCount;
		/// <summary>
		/// Counts "stopped" messages; Task_WaitReel completes only when it reaches the reel count.
		/// Task_StartReel resets it.
		/// </summary>
		int m_reelEndCount;

		// パラメータ
		SlotResultData m_slotData;
		/// <summary>
		/// Invoked at most once, because EndSequence clears it after calling it.
		/// </summary>
		System.Action m_callback = null;
		/// <summary>
		/// Chooses which item set fills the reel images that are not the result; ResetSlotData sets
		/// it.
		/// </summary>
		SlotResultData.SLOT_PLACE m_slotPlace = SlotResultData.SLOT_PLACE.DEFAULT;
		/// <summary>
		/// True for LOGIN and LOGIN_AD; it picks the prefab and the task path in AddTasks.
		/// </summary>
		bool m_isLoginSlot;

		// タスク管理
		TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		/// <summary>
		/// Wait durations in seconds, passed as the parameter of the wait tasks queued in AddTasks.
		/// </summary>
		public const float REEL_WAIT_TIME = 0f;
		public const float BASE_WAIT_TIME = 1f;
		public const float OPEN_WAIT_TIME = 0.3f;
		public const float TUTO_WAIT_TIME = 1f;
		public const float NEXT_WAIT_TIME = 1.5f;

		public SlotSequence()
			: base(null)
		{
		}

		public SlotSequence(System.Object tParam)
			: base(tParam)
		{
		}

		/// <summary>
		/// Either field may be null; a null slotResultData makes ResetSlotData fall back to the
		/// play data result.
		/// </summary>
		public class Param
		{
			public System.Action callback;
			public SlotResultData slotResultData;
		}

		#region  <<<< Sequence実装 >>>>

		/// <summary>
		/// 最初の１回だけ実行される初期化
		/// </summary>
		/// <param name="tPreSeq">過去のシーケンス</param>
		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			GameObject sceneRoot = engine.GetTopGameObject();

			System.Action callback = null;
			SlotResultData slotResultData = null;

			// With no param, or one of another type, the callback and data both stay null.
			Param param = GetParam() as Param;
			if (param != null)
			{
				// パラメータを取り出す
				callback = param.callback;
				slotResultData = param.slotResultData;
			}
			m_callback = callback;

			// Must run before the prefab is chosen, because it sets m_isLoginSlot and m_slotData,
			// which the later steps read.
			ResetSlotData(slotResultData);

			m_uiController = engine.GetUIController();
			string ui_route = m_isLoginSlot ? "UI.Slot.Login" : "UI.Slot";
			m_slotUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath(ui_route), sceneRoot) as UICanvas;
			// A pointer press anywhere on the canvas cancels the current wait; Task_WaitReel
			// reacts to that by jumping the reels forward.
			m_slotUI.AddPointerDownEventListener((UIEventData data) =>
			{
				// キャンセル待ちの時にタップやクリックをされたらスキップする
				CancelTaskWait();
			});
			m_slotUI.Appear();

			m_imageInfo = m_slotUI.GetUIComponent("Image.ItemInfoPlate");
			m_textInfo = m_slotUI.GetUIComponent("text.ItemInfo");
			m_buttonOk = m_slotUI.GetUIComponent("button.Ok");
			m_buttonAd = m_slotUI.GetUIComponent("button.share");

			if (m_imageInfo != null)
			{
				m_imageInfo.SetVisibility(false);
			}
			if (m_textInfo != null)
			{
				m_textInfo.SetVisibility(false);
			}
			if (m_buttonOk != null)
			{
				m_buttonOk.SetVisibility(false);
				m_buttonOk.AddPointerClickEventListener(OnButtonOk);
			}
			if (m_buttonAd != null)
			{
				m_buttonAd.SetVisibility(false);
				m_buttonAd.AddPointerClickEventListener(OnButtonAd);
			}

			// ResetGetImages reads m_slotData through IsMiss, so it depends on ResetSlotData
			// having run.
			m_imageGetList = m_slotUI.GetUIComponentList("image.Get", 1);
			ResetGetImages();

			m_reelList = new BomUIComponentList();
			m_slotUI.GetUIComponentList(m_reelList, "verticalLayout", 1);

			int len = m_reelList.Count;
			for (int i = 0; i < len; i++)
			{
				// Copy of the loop index, so that each closure captures its own reel number.
				int count = i;
				m_reelList[count].AddMessageEventListener((UIEventData data) =>
				{
					// 何かしら起きたら
					OnReelMessage(data, count);
				});
			}

			m_reelImageList = new BomUIComponentList[len];
			for (int i = 0; i < len; i++)
			{
				m_reelImageList[i] = new BomUIComponentList();
				// Names are 1-based: reel 0 looks up "image.Item1_", reel 1 looks up
				// "image.Item2_".
				m_slotUI.GetUIComponentList(m_reelImageList[i], "image.Item" + (i + 1) + "_", 1);
			}
			ResetReelImages();

			// リールループパターンをリセット
			List<float> reelLoopPatternList = new List<float>();
			for (int i = 0; i < len; i++)
			{
				// Three reels give the offsets 0, 0.15 and 0.30.
				reelLoopPatternList.Add((float)i * 0.15f);
			}

			// リールループパターンの乱数化
			m_reelLoopPatternList = new float[len];
			for (int i = 0; i < len; i++)
			{
				// Drawn without replacement, so each offset goes to exactly one reel; three reels
				// might get 0.30, 0 and 0.15.
				int random = UnityEngine.Random.Range(0, reelLoopPatternList.Count);
				m_reelLoopPatternList[i] = reelLoopPatternList[random];
				reelLoopPatternList.RemoveAt(random);
			}

			// シーン用のＵＩ更新
			OnUpdateSceneUI();

			// Tasks are queued last, because they read the UI references and offsets set above.
			AddTasks();
		}

		/// <summary>
		/// タスク管理
		/// </summary>
		public override void OnUpdate()
		{
			// Runs every lane in index order; only SYSTEM exists.
			int taskManagerNum = (int)TASK_TYPE.MAX_NUM;
			for (int i = 0; i < taskManagerNum; ++i)
			{
				// システムタスク
				m_taskManager.Execute(i, true);
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void OnTerminate()
		{
			if (m_slotUI != null)
			{
				// Destroys the canvas instantiated in OnInitialize.
				GameObject.Destroy(m_slotUI.gameObject);
			}
		}

		/// <summary>
		/// シーン専用のUIを更新
		/// 時間経過しないとわからないものは、１フレーム処理の
		/// LateUpdateでやらないとフレーム遅れしてズレるので使って下さい
		/// </summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
		}

		// =========================================
		// ↓↓ここからゲーム専用処理↓↓
		// =========================================

		/// <summary>
		/// シーケンスを終了
		/// </summary>
		void EndSequence()
		{
			// The callback runs before the sequence is removed; clearing it makes a repeated
			// EndSequence call skip the callback.
			if (m_callback != null)
			{
				m_callback();
				m_callback = null;
			}

			// シーケンス終了
			BomGameEngine engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().RemoveAt(this);
		}

		int GetSlotResultItemId(int position)
		{
			// Positions wrap modulo 3 onto left, center and right, so index 3 maps to the left
			// result; a negative position leaves a negative remainder and returns 0.
			position = position % 3;
			int itemId = 0;
			if (position == 0)
			{
				itemId = m_slotData.GetSlotResultLeft();
			}
			else if (position == 1)
			{
				itemId = m_slotData.GetSlotResultCenter();
			}
			else if (position == 2)
			{
				itemId = m_slotData.GetSlotResultRight();
			}
			return itemId;
		}

		int GetSlotItemId(int position, SlotResultData.SLOT_PLACE slotPlace)
		{
			// Same column mapping as GetSlotResultItemId, but reads the item set for the given
			// place instead of the result.
			position = position % 3;
			int itemId = 0;
			if (position == 0)
			{
				itemId = m_slotData.GetSlotItemLeft(slotPlace);
			}
			else if (position == 1)
			{
				itemId = m_slotData.GetSlotItemCenter(slotPlace);
			}
			else if (position == 2)
			{
				itemId = m_slotData.GetSlotItemRight(slotPlace);
			}
			return itemId;
		}

		bool IsMiss(int position)
		{
			// Ids of 10 or below count as a miss: a result id of 10 hides that position's get
			// marker, while 11 shows it.
			return GetSlotResultItemId(position) <= 10;
		}

		UnityEngine.Sprite GetSlotResultImage(int position)
		{
			int itemId = GetSlotResultItemId(position);
			SlotItemAssetData.ItemData data = SlotItemAssetData.GetAsset(itemId);
			// An id with no asset yields null rather than a sprite.
			if (data == null)
			{
				return null;
			}
			return data.itemImage;
		}

		string GetSlotResultName(int position)
		{
			int itemId = GetSlotResultItemId(position);
			SlotItemAssetData.ItemData data = SlotItemAssetData.GetAsset(itemId);
			if (data == null)
			{
				// A null name here, together with an empty server message, makes OpenInfoControl
				// show nothing.
				return null;
			}
			return data.itemName;
		}

		UnityEngine.Sprite GetSlotItemImage(int position, SlotResultData.SLOT_PLACE slotPlace)
		{
			int itemId = GetSlotItemId(position, slotPlace);
			SlotItemAssetData.ItemData data = SlotItemAssetData.GetAsset(itemId);
			if (data == null)
			{
				return null;
			}
			return data.itemImage;
		}

		/// <summary>
		/// Fills every image of one reel with the place's item for that column, then overwrites
		/// index 1 with the result; a reel with fewer than two images never shows the result.
		/// </summary>
		void ResetReelImages(BomUIComponentList reelImages, int position, SlotResultData.SLOT_PLACE slotPlace)
		{
			for (int i = 0; i < reelImages.Count; i++)
			{
				reelImages[i].SetImage(GetSlotItemImage(position, m_slotPlace));
			}
			if (reelImages.Count >= 2)
			{
				reelImages[1].SetImage(GetSlotResultImage(position));
			}
		}

		void ResetReelImages()
		{
			int len = m_reelImageList.Length;
			for (int i = 0; i < len; i++)
			{
				BomUIComponentList reelImages = m_reelImageList[i];
				// The reel index doubles as the column position, so GetSlotItemId and
				// GetSlotResultItemId map it through modulo 3.
				ResetReelImages(reelImages, i, m_slotPlace);
			}
		}

		void ResetSlotData(SlotResultData slotResultData)
		{
			m_slotData = slotResultData;
			// Explicit data takes priority, and its place comes from the data itself. Otherwise
			// the play data result is used, and the battle type of the current level maps Friend
			// to FRIEND, Online to ONLINE and anything else to DEFAULT.
			if (m_slotData != null)
			{
				m_slotPlace = m_slotData.GetSlotPlace();
			}
			else
			{
				// パラメータが無いならプレイデータの結果を使う
				PlayData playData = BomGameEngine.GetCommonWork().PlayData;
				m_slotData = playData.slotResult;

				BomGameEngine engine = BomGameEngine.GetInstance();
				GameLevelFlow levelFlow = engine.GetGameLevelFlow();
				BattleParameter battleParam = levelFlow.GetNowLevelParameter<BattleParameter>();
				switch (battleParam.battleType)
				{
					case BattleParameter.BattleType.Friend:
						m_slotPlace = SlotResultData.SLOT_PLACE.FRIEND;
						break;
					case BattleParameter.BattleType.Online:
						m_slotPlace = SlotResultData.SLOT_PLACE.ONLINE;
						break;
					default:
						m_slotPlace = SlotResultData.SLOT_PLACE.DEFAULT;
						break;
				}
			}

			// Derived after both branches, so it always reflects the final place.
			m_isLoginSlot = m_slotPlace == SlotResultData.SLOT_PLACE.LOGIN
				|| m_slotPlace == SlotResultData.SLOT_PLACE.LOGIN_AD;
		}

		/// <summary>
		/// Markers at miss positions are hidden. The others are rewound to the start of their
		/// animation and given a fresh listener.
		/// </summary>
		void ResetGetImages()
		{
			// get
			for (int i = 0; i < m_imageGetList.Count; i++)
			{
				int count = i;
				bool isMiss = IsMiss(i);
				m_imageGetList[count].SetVisibility(!isMiss);
				if (!isMiss)
				{
					m_imageGetList[count].SetAnimationNormalizedTime(0.0f);
					// Clearing first keeps a restart from stacking a second handler on the same
					// marker.
					m_imageGetList[count].ClearEventListeners();
					m_imageGetList[count].AddMessageEventListener((UIEventData data) =>
					{
						// 何かしら起きたら
						OnReelMessage(data, count);
					});
				}
			}
		}

		/// <summary>
		/// Order matters: data comes first, because the images, the markers and the login flag
		/// depend on it. AddTasks then replaces the task manager, which discards any tasks still
		/// queued.
		/// </summary>
		void RestartSlot(SlotResultData slotData)
		{
			ResetSlotData(slotData);
			ResetReelImages();
			ResetGetImages();
			ResetTaskWait();
			CloseControl();
			AddTasks();
		}

		void OpenInfoControl()
		{
			// The server message takes priority, then the name of the left result item; with
			// neither of them, the info plate stays hidden.
			string slotMessage = m_slotData.GetMessage();
			if (string.IsNullOrEmpty(slotMessage))
			{
				slotMessage = GetSlotResultName(0);
				if (string.IsNullOrEmpty(slotMessage))
				{
					return;
				}
			}
			if (m_imageInfo != null)
			{
				m_imageInfo.SetVisibility(true);
			}
			if (m_textInfo != null)
			{
				m_textInfo.SetText(slotMessage);
				m_textInfo.SetVisibility(true);
			}
		}

		void CloseInfoControl()
		{
			if (m_imageInfo != null)
			{
				m_imageInfo.SetVisibility(false);
			}
			if (m_textInfo != null)
			{
				m_textInfo.SetVisibility(false);
			}
		}

		void OpenButtonControl()
		{
			if (m_buttonOk != null)
			{
				m_buttonOk.SetVisibility(true);
			}
			if (m_buttonAd != null)
			{
				m_buttonAd.SetVisibility(true);
			}
		}

		void CloseButtonControl()
		{
			if (m_buttonOk != null)
			{
				m_buttonOk.SetVisibility(false);
			}
			if (m_buttonAd != null)
			{
				m_buttonAd.SetVisibility(false);
			}
		}

		void OpenControl()
		{
			OpenInfoControl();
			OpenButtonControl();
		}

		void CloseControl()
		{
			CloseInfoControl();
			CloseButtonControl();
		}

		/// <summary>
		/// ハードウェアキーリスナー エスケープ
		/// </summary>
		public override void OnEscape()
		{
			// キャンセル待ちの時にタップやクリックをされたらスキップする
			CancelTaskWait();
		}

		void OnReelMessage(UIEventData data, int index)
		{
			// "stop" comes once per reel as it lands, "stopped" comes when its animation ends, and
			// "get" comes from the markers.
			switch (data.message)
			{
				case "stop":
					m_reelStopCount += 1;
					BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SLOT_STOP, 0.0f);
					// Once every reel has sent "stop", the spin sound started in Task_StartReel is
					// stopped.
					if (m_reelStopCount >= m_reelList.Count)
					{
						BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_SLOT_START);
					}
					break;
				case "stopped":
					m_reelEndCount += 1;
					break;
				case "get":
					BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SLOT_STOP_02, 0.0f);
					break;
			}
		}

		void OnButtonOk(UIEventData data)
		{
			// The sequence ends only in the completion callback of the disappear animation.
			m_slotUI.Disappear(() =>
			{
				EndSequence();
			});
		}

		void OnButtonAd(UIEventData data)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			AdManager adManager = engine.GetAdManager();
			// OnFinishVideoAd receives whether the video succeeded.
			adManager.PlayVideo(BomType.AD_LOCATION.AdLoginSlot, OnFinishVideoAd);
		}

		void OnFinishVideoAd(bool success)
		{
			// A false result requests nothing and leaves the screen as it is.
			if (!success)
			{
				return;
			}

			//広告が終わったら通信する
			RequestLoginSlot();
		}

		void RequestLoginSlot()
		{
			int itemId = 0;
			if (m_slotData != null)
			{
				// If all three results match, that item id is sent as without_item_no, so 7, 7, 7
				// sends 7; a mismatch or missing data sends 0.
				if (m_slotData.GetSlotResultLeft() == m_slotData.GetSlotResultCenter()
					&& m_slotData.GetSlotResultCenter() == m_slotData.GetSlotResultRight())
				{
					itemId = m_slotData.GetSlotResultCenter();
				}
			}
			RequestLoginSlot(itemId);
		}
		void RequestLoginSlot(int withoutItemNo)
		{
			BomWebApi.Request<LoginSlotData>("ad.LoginSlot", OnLoginSlotEnd, "without_item_no", withoutItemNo);
		}

		void OnLoginSlotEnd(BomWebApiError err, LoginSlotData loginSlotData)
		{
			if (err != null)
			{
				// The retry popup calls the parameterless RequestLoginSlot, which works out the
				// excluded item again.
				PopupSequence.OpenRetryPopup(err.Message, string.Empty, "lang:RetryPopup.Text.Attention.Ad", RequestLoginSlot, null);
				return;
			}

			// ダイアログを開く
			PopupSequence.OpenOkPopup("lang:loginSlot.Text.ADFinish", null,
				() =>
				{
					// 広告ボタンを消す
					m_buttonAd.SetButtonEnable(false);
					// The reward is one-time: the button is destroyed and the field cleared, so
					// later visibility toggles skip it.
					GameObject.Destroy(m_buttonAd.gameObject);
					m_buttonAd = null;

					// 再度スロットを開始する
					SlotResultData slotData = new SlotResultData();
					// The returned item fills all three columns, and LOGIN_AD keeps the restart on
					// the login path and the login prefab.
					slotData.SetData(SlotResultData.SLOT_TYPE.NORMAL, SlotResultData.SLOT_PLACE.LOGIN_AD, loginSlotData.itemNo, loginSlotData.itemNo, loginSlotData.itemNo, loginSlotData.message);
					RestartSlot(slotData);
				});
		}

		// =========================================
		// ↓↓ここからタスク処理↓↓
		// =========================================
		void AddTasks()
		{
			// A fresh manager on each call drops any tasks left over from an earlier run.
			m_taskManager = new TaskManager(10, 50, 1000);

			// 最初の待機
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, REEL_WAIT_TIME);
			// リールを開く
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartReel);
			// リールが開いたか待つ
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_WaitReel);
			// Login slots stop after showing info and buttons, and the OK button ends the
			// sequence. Other slots fade out and end by themselves after the timed waits.
			if (m_isLoginSlot)
			{
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, OPEN_WAIT_TIME);
				// 操作説明を出す
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_OpenControl);
			}
			else
			{
				// 待機
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, BASE_WAIT_TIME);
				// リール演出を待つ
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CancellableWait, NEXT_WAIT_TIME);
				// 消す
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Disappear);
				// 遷移する
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_EndSequence);
			}
		}

		/// <summary>
		/// Returns true, so it finishes in one call. It resets both counters so that a restart
		/// counts afresh, then starts each reel at its shuffled offset.
		/// </summary>
		bool Task_StartReel(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// リセット
			m_reelStopCount = 0;
			m_reelEndCount = 0;
			for (int i = 0; i < m_reelLoopPatternList.Length; i++)
			{
				float pattern = m_reelLoopPatternList[i];
				m_reelList[i].SetAnimationNormalizedTime(pattern);
			}
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SLOT_START, 0.0f);
			return true;
		}

		bool Task_WaitReel(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// キャンセルされた
			if (IsCancelTaskWait())
			{
				// After a tap or escape, every reel below 0.75 of its animation jumps to 0.75. The
				// stop sound plays once for each reel that jumps.
				foreach (BomUIComponent reel in m_reelList)
				{
					if (reel.GetAnimationNormalizedTime() < 0.75f)
					{
						reel.SetAnimationNormalizedTime(0.75f);
						BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_SLOT_START);
						BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SLOT_STOP, 0.0f);
					}
				}
				// Get markers jump to the same point, so they stay in step with the reels.
				foreach (UIComponent reel in m_imageGetList)
				{
					if (reel.GetAnimationNormalizedTime() < 0.75f)
					{
						reel.SetAnimationNormalizedTime(0.75f);
					}
				}
			}

			// 全部終わったか
			if (m_reelEndCount < m_reelList.Count)
			{
				// Returning false keeps the task queued, so it polls every frame until each reel
				// has sent "stopped".
				return false;
			}

			// Info is shown here on both paths; the login path adds the buttons afterwards.
			OpenInfoControl();

			// 演出が終わった
			return true;
		}

		bool Task_OpenControl(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			OpenControl();

			return true;
		}

		bool Task_Disappear(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// On the call where nExecNum is 1, the fade starts and the task returns false; later
			// calls finish once IsDisappeared is true.
			if (nExecNum == 1)
			{
				// 消す
				m_slotUI.Disappear();
				return false;
			}

			return m_slotUI.IsDisappeared();
		}

		bool Task_EndSequence(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			EndSequence();
			return true;
		}
		#endregion  // Sequence実装
	}
}
