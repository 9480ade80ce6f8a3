/*
 * Component that passes a UI component to a given predicate on each Update after Execute, and
 * destroys its own GameObject once the predicate returns true.
 */
using System;
using UnityEngine;

namespace LORBERIA
{
	public class UILoadingAction : UILoadingObject
	{
		private UIComponent m_uiObject = null;

		private Func<UIComponent, bool> m_action = null;

		public UILoadingAction()
		{
		}

		private void Update()
		{
			if (m_action(m_uiObject)) {
				Destroy(this.gameObject);
			}
		}

		/// <summary>コルーチンを使わない同期実行方式</summary>
		public void Execute(UIComponent uiComponent, Func<UIComponent, bool> action)
		{
			m_uiObject = uiComponent;
			m_action = action;
		}
	} // UILoadingAction
}
