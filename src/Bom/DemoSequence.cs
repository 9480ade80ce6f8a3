/*
 * Shows one full-screen UI prefab as a sequence added on top of the current one, waits for any
 * input or escape, then blinds out, removes itself and runs the caller's callback. The static
 * starters build a ParamsInfo, which OnInitialize reads back through GetParam. The stage-100 and
 * stage-200 variants show the clear screen only the first time, record that in the save data, and
 * otherwise go straight to the callback.
 */
using UnityEngine;
using System;
using LORBERIA;

namespace Bom {
  public class DemoSequence : BomSequenceBase {
		public DemoSequence() { }
		public DemoSequence(object tParam) : base(tParam) { }

    /// <summary>
    /// Options passed as the sequence parameter; when soundLabel is set, it is played once on
    /// entry.
    /// </summary>
    public class ParamsInfo {
      public string uiName;
      public Action callback;
      public bool isEnableBg = true;
      public bool isEnableUserStatus = true;
      public string soundLabel;
    }

    private ParamsInfo m_paramsInfo;
    private BomUIController m_uiController;
    /// <summary>
    /// Set on the first input or escape, so GotoNextSequence runs only once.
    /// </summary>
    private bool m_isDone;

		public static void StartStage100ClearSequence(Action callback = null) {
			// With no callback given, play continues to ComBattleResultSequence.StartSequence.
			callback = callback ?? new Action(ComBattleResultSequence.StartSequence);

      SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
      if (saveData.stage100Clear) {
        callback();
        return;
      }
      // The flag is saved before the screen is shown, so for this save data the screen appears at
      // most once, even if it is left early.
      saveData.stage100Clear = true;
      saveData.Save();

      StartStageAllClearSequence(callback);
		}

		public static void StartStage200ClearSequence(Action callback = null) {
      callback = callback ?? new Action(ComBattleResultSequence.StartSequence);

      SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
      if (saveData.stage200Clear) {
        callback();
        return;
      }
      saveData.stage200Clear = true;
      saveData.Save();

      StartStageAllClearSequence(callback);
		}

    public static void StartStageAllClearSequence(Action callback = null) {
      // Stops background music so the clear jingle plays alone; both milestone variants use the
      // UI.Stage100Clear prefab with the background and user status hidden.
      BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USnd.USndDefine.Category.BGM);

      ParamsInfo paramsInfo = new ParamsInfo();
      paramsInfo.uiName = "UI.Stage100Clear";
      paramsInfo.callback = callback;
      paramsInfo.isEnableBg = false;
      paramsInfo.isEnableUserStatus = false;
      paramsInfo.soundLabel = USnd.USndDefine.LabelString.BG_JIN_CLEAR;

      BomGameEngine bomEngine = BomGameEngine.GetInstance();
      var seqManager = bomEngine.GetSequenceManager();
      seqManager.Add(new Bom.DemoSequence(paramsInfo));
    }

		public static void StartSequence(string uiName, Action callback = null, bool isEnableBg = true, bool isEnableUserStatus = true) {
			ParamsInfo paramsInfo = new ParamsInfo();
			paramsInfo.uiName = uiName;
			paramsInfo.callback = callback;
			paramsInfo.isEnableBg = isEnableBg;
			paramsInfo.isEnableUserStatus = isEnableUserStatus;

			BomGameEngine bomEngine = BomGameEngine.GetInstance();
			SequenceManager seqManager = bomEngine.GetSequenceManager();
			seqManager.Add(new Bom.DemoSequence(paramsInfo));
		}

    public override void OnInitialize(Sequence tPreSeq) {
      BomGameEngine lorberiaEngine = BomGameEngine.GetInstance();
      // Falls back to default options when the parameter is missing or is not a ParamsInfo.
      m_paramsInfo = (GetParam() as ParamsInfo) ?? new ParamsInfo();

      base.OnInitialize(tPreSeq);

      m_uiController = lorberiaEngine.GetUIController();

      InstantiateSceneUI(m_paramsInfo.uiName);
      // Clears pending input so the press that opened this screen does not close it on the first
      // update.
      m_uiController.ClearInput();

      OnUpdateSceneUI();

      if (!string.IsNullOrEmpty(m_paramsInfo.soundLabel)) {
        SoundEngine sndInterface = BomGameEngine.GetInstance().GetSoundEngine();
        sndInterface.Play(m_paramsInfo.soundLabel, 0, 0);
      }

      StartScene();
    }

    public override void OnUpdate() {
      if (!m_isDone && m_uiController.HasInput()) {
        m_isDone = true;
        GotoNextSequence();
      }
    }

    public override void OnEscape() {
      if (!m_isDone && !m_uiController.IsLockedAll()) {
        m_isDone = true;
        GotoNextSequence();
      }
    }

    public override void OnUpdateSceneUI() {
      base.OnUpdateSceneUI();

      if (m_paramsInfo.isEnableBg) {
        m_uiController.EnableBg();
      } else {
        m_uiController.DisableBg();
      }

      if (m_paramsInfo.isEnableUserStatus) {
        m_uiController.EnableUserStatus();
      } else {
        m_uiController.DisableUserStatus();
      }
		}

    private void GotoNextSequence() {
      // The sequence removes itself and runs the callback only after the blind has finished.
      StartBlind(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
				if (m_paramsInfo.callback != null) {
					m_paramsInfo.callback();
				}
			});
		}
	}
}
