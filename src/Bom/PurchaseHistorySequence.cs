/*
 * Shows the player's free and paid diamond counts on a scene canvas and returns to the
 * settings-other sequence on back or escape. OnInitialize builds the canvas, looks up the two text
 * fields and the back button, and wires the button to the same path as the escape key. It then
 * fills the counts and starts the scene. The counts are read from the shared server user profile
 * each time OnUpdateSceneUI runs.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class PurchaseHistorySequence : LoginSequenceBase
	{
		private BomUIController m_uiController;
		private UICanvas m_purchaseHistory;
		private UIComponent m_textTdFree;
		private UIComponent m_textTdPaid;
		private UIComponent m_buttonBack;
		
		//================================================================================
		// 初期化
		//================================================================================
		
		public PurchaseHistorySequence() : base(null)
		{
		}

		public PurchaseHistorySequence(object tParam) : base(tParam)
		{
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine bomGameEngine = BomGameEngine.GetInstance();
			
			base.OnInitialize(tPreSeq);

			m_uiController = bomGameEngine.GetUIController();

			m_purchaseHistory = InstantiateSceneUI("UI.PurchaseHistory");
			
			m_textTdFree = m_purchaseHistory.GetUIComponent("text.tdFree");
			m_textTdPaid = m_purchaseHistory.GetUIComponent("text.tdPaid");
			m_buttonBack = m_purchaseHistory.GetUIComponent("button.back");
			
			m_buttonBack.AddDecideEventListener(new Action<UIEventData>(this.OnButtonBack));
						
			// Must run after the text components are looked up above, because it writes the counts
			// into them.
			this.OnUpdateSceneUI();
			this.StartScene();
		}

		
		//================================================================================
		// 更新
		//================================================================================

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.EnableBg ();
			m_uiController.EnableUserStatus ();
			
			// Appending an empty string turns the numeric count into its text form.
			m_textTdFree.SetText(BomGameEngine.GetCommonWork().ServerData.userProfileData.diamondFree + "");
			m_textTdPaid.SetText(BomGameEngine.GetCommonWork().ServerData.userProfileData.diamondPaid + "" );
		}

		private void GotoSettingOtherSequence()
		{
			// The sequence change runs inside the fade-out completion callback, so the switch
			// happens only after the fade finishes.
			this.StartFadeOut(
				delegate() {
					BomGameEngine.GetInstance().GetSequenceManager().Change(new SettingOtherSequence());
				}
			);
		}

		public override void OnEscape()
		{
			// While the UI controller reports everything locked, escape and back do nothing.
			if (!m_uiController.IsLockedAll())
			{
				this.GotoSettingOtherSequence();
			}
		}
		
		private void OnButtonBack(UIEventData data)
		{
			// The back button goes through OnEscape so it obeys the same lock check as the escape
			// key.
			OnEscape();
		}
	}
}
