/*
 * Component that runs a given coroutine on a UI component and destroys its own GameObject once
 * that coroutine finishes; Execute stores both and starts the wrapper by name.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LORBERIA
{
	public class UILoadingCoroutine : UILoadingObject
	{
		private UIComponent m_uiObject = null;
		private Func<UIComponent, IEnumerator> m_coroutine = null;

		public UILoadingCoroutine()
		{
		}

		/// <summary>コルーチンを使った非同期実行方式</summary>
		public void Execute(UIComponent uiComponent, Func<UIComponent, IEnumerator> coroutine)
		{
			m_uiObject = uiComponent;
			m_coroutine = coroutine;

			StartCoroutine("Coroutine");
		}

		private IEnumerator Coroutine()
		{
			yield return StartCoroutine(m_coroutine(m_uiObject));
			Destroy(this.gameObject);
		}

	} // UILoadingCoroutine
}
