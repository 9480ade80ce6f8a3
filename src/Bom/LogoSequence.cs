/*
 * Shows the startup logo while asking the server for system info, then moves on to the title or
 * the parental consent sequence. OnInitialize sends the request, reads whether the logo was shown
 * before, and once the scene starts, queues a wait, a fade in, a wait that a tap can cut short, a
 * fade out, a wait, a sound wait and Task_NextSequence. Two flags gate the hand-off:
 * m_isLogoFinish is set after the final fade and m_isConnecting is cleared by the server reply.
 * Whichever of the two comes last triggers the change of sequence.
 */
#define SEQUENCE_UNIT //多重起動禁止機能の有効化

using LORBERIA;
using UnityEngine;
using UnityEngine.UI;

namespace Bom {
	// ==============================================================================
	//!	初回ロゴシーケンス
	/*!
	 *
	 */
	// ==============================================================================
	public class LogoSequence : BomSequenceBase {
		public const float FADE_IN_TIME   = 0.50f;  //!< フェードイン時間（秒）
		public const float FADE_OUT_TIME  = 0.50f;  //!< フェードアウト時間（秒）
		public const float WAIT_TIME      = 1.00f;  //!< 待ち時間（秒）
		public const float NEXT_WAIT_TIME = 0.50f;  //!< 次のシーケンスに行く前の待ち時間（秒）

		private enum TASK_TYPE {
			SYSTEM = 0,
			MAX_NUM, //管理タスク数
		}

		//======================================================================
		// private

		private BomUIController m_uiController;
		private UICanvas        m_garvetraLogoUI;
		private UIComponent     m_imageGarvetraLogo;
		private Image           m_uiImageGarvetraLogo;
		/// <summary>
		/// True until the logo has once run to the end and the save flag was stored; while true,
		/// tapping the logo cannot skip the wait.
		/// </summary>
		private bool			m_isFirstBoot;

		/// <summary>
		/// True from sending the request until its callback runs; while true, the Goto methods show
		/// a connecting indicator instead of changing sequence.
		/// </summary>
		private bool            m_isConnecting;
		private bool            m_isLogoFinish;

		private TaskManager m_taskManager = new TaskManager();

		//======================================================================
		// public

		public LogoSequence() : base() {
		}

		public LogoSequence(object tParam) : base(tParam) {
		}

		//!  初期化関数
		public override void OnInitialize(Sequence tPreSeq) {
			BomGameEngine engine = BomGameEngine.GetInstance();

			BomWebApi.SetCheckResourceToken(false);

			//広告用の乱数シードを現在時刻で初期化する
			int now = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
			// now holds whole seconds since the Unix epoch truncated to int, so each launch seeds
			// the ad random generator with a different value.
			AdManager.ResetRandomSeed(now);

			base.OnInitialize(tPreSeq);
			m_uiController = engine.GetUIController();
			m_garvetraLogoUI = InstantiateBootUI("UI.GarvetraLogo");
			m_imageGarvetraLogo = m_garvetraLogoUI.GetUIComponent("image.GarvetraLogo");
			m_uiImageGarvetraLogo = m_imageGarvetraLogo.GetImage();
			m_garvetraLogoUI.AddPointerDownEventListener(OnLogoCancel);
			// Starts fully transparent so the fade in can raise the alpha from 0.
			m_uiImageGarvetraLogo.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

			//サーバーにリクエスト送る
			m_isConnecting = true;
			// The callback clears m_isConnecting and then tries a hand-off; while the logo is
			// still running, the Goto methods return early, and Task_NextSequence makes the real
			// call later.
			BomWebApi.Request("system.GetSystemInfo", err => {
				m_isConnecting = false;
				ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
				if (serverData.userAuthData.HasPlayerId()) {
					this.GotoTitleSequence();
				} else {
					this.GotoParentalConsentSequence();
				}
			});

			SaveData save = BomGameEngine.GetCommonWork().SaveData;
			// Stays true on every boot until Task_NextSequence stores the save flag.
			m_isFirstBoot = !save.garvetraLogo;

			m_uiController.PlayBGM(USnd.USndDefine.Label.NON);

			// シーン開始
			StartScene(() => {
				// タスクを登録
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CancelStop));
				// With the default times this is a 0.5 s wait, a 0.5 s fade in, a 1.0 s wait that
				// a tap may cancel, a 0.5 s fade out and a 0.5 s wait, about 3 s before the sound
				// wait when nothing is skipped.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), FADE_IN_TIME);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_FadeInLogo), FADE_IN_TIME);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_CancellableWait), WAIT_TIME);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_FadeOutLogo), FADE_OUT_TIME);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), NEXT_WAIT_TIME);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SoundLoadWait));
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_NextSequence));
			});
		}

		//! 更新関数： オーバーライドして下さい。
		public override void OnUpdate() {
			// タスクを実行
			for (int typeIndex = 0, maxType = (int)TASK_TYPE.MAX_NUM ; typeIndex < maxType ; ++typeIndex) {
				m_taskManager.Execute(typeIndex);
			}
		}

		//! 保護者同意シーケンスに遷移する
		public void GotoParentalConsentSequence()
		{
			// Before the logo ends this does nothing; Task_NextSequence calls it again once
			// m_isLogoFinish is set.
			if (!m_isLogoFinish) {
				return;
			}

			if (m_isConnecting) {
				// The indicator is given a condition that reads m_isConnecting; the request
				// callback calls this method again when the reply arrives, and then the popup
				// opens.
				m_uiController.StartConnecting(()=> m_isConnecting);
				return;
			}

			LORBERIA.LanguageManager langManager = m_uiController.GetLanguageManager();
			string strMessage = langManager.GetLang("lang:ParentalConsent.text.Message");
			string strButton = langManager.GetLang("lang:text.check");

			// The popup's OK action goes on to the title sequence, so consent always ends in
			// TitleSequence.
			PopupSequence.OpenOkPopup(strMessage, null, () => {
				GotoTitleSequence();
			}, null, strButton);
		}

		//! タイトルシーケンスに遷移する
		public void GotoTitleSequence()
		{
			if (!m_isLogoFinish) {
				return;
			}

			if (m_isConnecting) {
				// Same wait as in the parental consent path; the callback comes back here once the
				// server has answered.
				m_uiController.StartConnecting(()=> m_isConnecting);
			} else {
				m_uiController.LoadClickEffet();
				m_uiController.LoadBg();
				BomGameEngine.GetInstance().GetSequenceManager().Change(
					new TitleSequence()
				);
			}
		}

		//! 次のシーケンスに移行できるかどうか。
		public override void OnEscape() {
		}



		//! ロゴを押したとき
		private void OnLogoCancel(UIEventData data)
		{
			// Ignored on first boot, so the full logo timing always runs at least once.
			if (!m_isFirstBoot) {
				CancelTaskWait();
			}
		}



		//----------------------------------------------------------------------
		//! ロゴをフェードインで表示する
		private bool Task_FadeInLogo(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
			float time = 0.0f;

			// フェード時間があるか
			if (tParam != null && tParam is float) {
				time = (float)tParam;
			}
			
			// 実行時間が有効か
			if (time > 0.0f) {
				// 経過時間を増加係数とする
				float rate = fExecSec / time;

				// Alpha is elapsed time over fade time: with 0.5 s, alpha is 0.5 after 0.25 s, and
				// from 0.5 s on the rate reaches 1 and the step ends.
				m_uiImageGarvetraLogo.color = new Color(1.0f, 1.0f, 1.0f, rate);

				if (rate < 1.0f) {
					// まだフェードインが終了していない
					return false;
				}
			}

			// A missing, non-float or non-positive time ends the fade at once without changing the
			// alpha.
			return true;
		}

		//----------------------------------------------------------------------
		//! ロゴをフェードアウトで表示する
		private bool Task_FadeOutLogo(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
			float time = 0.0f;

			// フェード時間があるか
			if (tParam != null && tParam is float) {
				time = (float)tParam;
			}

			// 実行時間が有効か
			if (time > 0.0f) {
				// 経過時間を増加係数とする
				float rate = fExecSec / time;

				// Mirrors the fade in: alpha is 1 minus the rate, so 0.25 s into a 0.5 s fade
				// gives alpha 0.5.
				m_uiImageGarvetraLogo.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - rate);

				if (rate < 1.0f) {
					// まだフェードアウトが終了していない
					return false;
				}
			}

			return true;
		}

		//----------------------------------------------------------------------
		//! SEの読み込み終了待ち
		private bool Task_SoundLoadWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam) {
			SoundEngine soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			if (soundEngine.IsLoading() == true) {
				return false;
			}

			return true;
		}

		//----------------------------------------------------------------------
		//! 次のシーケンスに移行する
		private bool Task_NextSequence(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			SaveData save = BomGameEngine.GetCommonWork().SaveData;
			// Storing the flag here, once the logo has run to its end, is what lets later boots
			// skip the wait with a tap.
			if (!save.garvetraLogo) {
				save.garvetraLogo = true;
				save.Save();
			}

			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			if (serverData.userAuthData.HasPlayerId()) {
				// Both branches set m_isLogoFinish only after the 0.3 s fade-out, so a server
				// reply arriving during that fade still waits for it.
				StartFadeOut(0.3f, () => {
					m_isLogoFinish = true;
					GotoTitleSequence();
				});
			} else {
				StartFadeOut(0.3f, () => {
					m_isLogoFinish = true;
					GotoParentalConsentSequence();
				});
			}
			return true;
		}
	}
}
