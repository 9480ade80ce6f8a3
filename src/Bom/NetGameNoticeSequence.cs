/*
 * Shows a notice screen before an online match and hands control back to the caller. StartSequence
 * wraps an optional finish callback in ParamsInfo and switches to this sequence; OnInitialize
 * reads it back, or uses empty params if none were given, builds the notice UI and wires the skip
 * button. Skipping fades out and then invokes the callback, while escape fades out to the home
 * sequence when the UI is not locked.
 */
using UnityEngine;
using USnd;

using LORBERIA;
using System;

namespace Bom
{
	public class NetGameNoticeSequence : BomSequenceBase
	{
		public class ParamsInfo
		{
			public Action onFinish;
		}

		public const float FIXED_WAIT_TIME		= 0.5f;
		public const float CANCELLABLE_WAIT_TIME = 10f;

		NetGameNoticeSequence.ParamsInfo m_paramsInfo;
		BomUIController m_uiController;
		UICanvas m_noticeUI;
		UIComponent m_buttonSkip;

		public NetGameNoticeSequence() : base() { }
		public NetGameNoticeSequence(object tParam) : base(tParam) { }

		public static void StartSequence(Action _onFinish = null)
		{
			ParamsInfo para = new ParamsInfo()
			{
				onFinish = _onFinish,
			};
			BomGameEngine.GetInstance().GetSequenceManager().Change(new NetGameNoticeSequence(para));
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			base.OnInitialize(tPreSeq);

			BomGameEngine engine = BomGameEngine.GetInstance();
			m_paramsInfo = GetParam() as NetGameNoticeSequence.ParamsInfo ?? new NetGameNoticeSequence.ParamsInfo();
			m_uiController = engine.GetUIController();
			// The skip button must exist in this UI, since the listener is added without a check.
			m_noticeUI = InstantiateSceneUI("UI.NGameNotice");
			m_buttonSkip = m_noticeUI.GetUIComponent("button.Skip");

			m_buttonSkip.AddDecideEventListener(OnSkip);
			m_uiController.PlayBGM(USndDefine.Label.BG_MENU);
			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			StartScene();
		}

		public void GotoNetMachingSequence()
		{
			StartFadeOut(() =>
			{
				// With no callback the fade still runs, but no next sequence is started here.
				if (m_paramsInfo.onFinish != null)
				{
					m_paramsInfo.onFinish();
				}
			});
		}

		public override void OnEscape()
		{
			if (!m_uiController.IsLockedAll())
			{
				StartFadeOut(() =>
				{
					BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
				});
			}
		}

		private void OnSkip(UIEventData data)
		{
			GotoNetMachingSequence();
		}

	}
}
