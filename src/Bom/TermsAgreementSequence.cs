/*
 * Shows the terms agreement screen during boot, and lifts the blind only after the system info
 * request succeeds. OK records the agreement in the save data and continues with Boot. Cancel, or
 * escape while the UI is not locked, blinds back to the title. A failed request opens a boot error
 * popup, which then returns to the title.
 */
using LORBERIA;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 利用規約同意用のシーケンス
	/// </summary>
	public class TermsAgreementSequence : LoginSequenceBase
	{
		// ＵＩ
		BomUIController m_uiController;
		UICanvas m_termsUI;

		UIComponent m_buttonOk;
		UIComponent m_buttonCancel;

		public TermsAgreementSequence()
			: base(null)
		{
		}

		public TermsAgreementSequence(System.Object tParam)
			: base(tParam)
		{
		}

		/// <summary>
		/// 最初の１回だけ実行される初期化
		/// </summary>
		/// <param name="tPreSeq">過去のシーケンス</param>
		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			base.OnInitialize(tPreSeq);

			m_uiController = engine.GetUIController();
			m_termsUI = InstantiateBootUI("UI.TermsAgreement");

			m_buttonOk = m_termsUI.GetUIComponent("button.Ok");
			m_buttonCancel = m_termsUI.GetUIComponent("button.Cancel");

			m_buttonOk.AddDecideEventListener(OnButtonOk);
			m_buttonCancel.AddDecideEventListener(OnButtonCancel);

			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			// The scene stays blinded until this request succeeds, because StartScene runs only in
			// its success handler.
			RequestSystemData();
		}

		void GotoLastSequence()
		{
			StartBlind(() =>
			{
				GotoTitleSequence();
			});
		}

		void OnButtonOk(UIEventData data)
		{
			// 利用規約に同意した
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			saveData.agreement = true;
			// Saved before Boot, so the agreement persists even if the later steps fail.
			saveData.Save();

			// 次へ
			Boot();
		}

		/// <summary>
		/// ハードウェアキーリスナー エスケープ
		/// </summary>
		public override void OnEscape()
		{
			if (!m_uiController.IsLockedAll())
			{
				GotoLastSequence();
			}
		}

		void OnButtonCancel(UIEventData data)
		{
			// Cancel goes through OnEscape, so it also does nothing while the UI is locked.
			OnEscape();
		}
		void RequestSystemData()
		{
			BomWebApi.Request("system.GetSystemInfo", OnRequestSystemDataEnd);
		}
		void OnRequestSystemDataEnd(BomWebApiError err)
		{
			// エラー
			if (err != null)
			{
				// GotoLastSequence is the popup's follow-up, so a failure leads back to the title.
				PopupSequence.OpenBootErrorPopup(err, GotoLastSequence);
				return;
			}

			// ブラインド解除
			StartScene();
		}
	}
}
