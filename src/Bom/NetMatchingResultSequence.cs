/*
 * Shows the result screen after matchmaking and either returns home or starts the online battle.
 * OnInitialize clears play data, builds the UI, wires the Back and OK buttons and resets the item
 * UI; OnUpdate ticks its task channel each frame. OK stops the music, raises a blind and loads the
 * stage header asynchronously. On failure it reveals the scene and shows an error popup. On
 * success it fills a battle parameter and the play data item flags, then starts the online battle.
 */
using UnityEngine;
using LORBERIA;
using USnd;

namespace Bom
{
	public class NetMatchingResultSequence : BomSequenceBase
	{
		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM
		}

		BomUIController m_uiController;
		UICanvas m_resultUI;
		UIComponent m_buttonBack;
		UIComponent m_buttonOk;

		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		public NetMatchingResultSequence() : base() { }
		public NetMatchingResultSequence(object tParam) : base(tParam) { }

		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			base.OnInitialize(tPreSeq);

			// Play data is cleared first so item flags from an earlier battle do not carry over.
			BomGameEngine.GetCommonWork().PlayData.Clear(true);
			m_uiController = engine.GetUIController();
			m_resultUI = InstantiateSceneUI("UI.NMatchingResult");
			m_buttonBack = m_resultUI.GetUIComponent("button.Back");
			m_buttonOk = m_resultUI.GetUIComponent("button.Ok");

			m_buttonBack.AddDecideEventListener(OnButtonBack);
			m_buttonOk.AddDecideEventListener(OnButtonOk);

			InitializeItemUI(m_resultUI);
			ResetItemUI(true);
			m_resultUI.Appear();

			m_uiController.PlayBGM(USndDefine.Label.BG_RESULT);
			// Called once here so the background, user status and item UI are current before the
			// scene starts.
			OnUpdateSceneUI();

			StartScene();
		}

		public override void OnUpdate()
		{
			const int num = (int)TASK_TYPE.MAX_NUM;
			for (int nIndex = 0; nIndex < num; nIndex++)
			{
				m_taskManager.Execute(nIndex, true);
			}
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();
			UpdateItemUI();
		}

		private void GotoHomeSequence()
		{
			StartFadeOut(() =>
			{
				BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
			});
		}

		private void GotoNetGameLoadingSequence()
		{
			StartBlind(() =>
			{
				string scenaName = "NStage";
				int sceneId = 1;
				// The online stage is always scene "NStage" with id 1.
				StageHeaderAssetData.GetAsset(scenaName, sceneId, delegate (bool isError, StageHeaderAssetData assetData)
				{
					if (isError || assetData == null)
					{
						StartScene(() =>
						{
							PopupSequence.OpenErrorPopup("lang:matching.DataError");
						});
						return;
					}
					BattleParameter para = new BattleParameter();
					para.sceneName = scenaName;
					para.sceneId = sceneId;
					para.stageData = new ComBattleStageDetailData();
					para.stageData = new ComBattleStageDetailData();
					para.stageHeaderData = assetData.stageHeaderData;

					PlayData playData = BomGameEngine.GetCommonWork().PlayData;
					// Item permissions come from the current item selections; the explosion scope
					// is always enabled online.
					playData.canUseGlass = GetUseGlass();
					playData.canUseInvincible = GetUseSuit();
					playData.canUseSpSlot = GetUseSpecialSlot();
					playData.canUseExplosionScope = true;

					StartOnlineBattle(para);

				});
			});
		}

		public override void OnEscape()
		{
			if (!m_uiController.IsLockedAll())
			{
				m_uiController.StopBGM();
				GotoHomeSequence();
			}
		}

		protected void OnButtonBack(UIEventData data)
		{
			// The Back button shares the escape path, so it is ignored while the UI is fully
			// locked.
			OnEscape();
		}

		protected void OnButtonOk(UIEventData data)
		{
			m_uiController.StopBGM();
			GotoNetGameLoadingSequence();
		}

	}
}
