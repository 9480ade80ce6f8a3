// Stand-in for the studio's web-view plugin jp.garvetra.unity.utils.WebView, written from the game's callers.
// Nothing is drawn or fetched: the view is "created" on Start; loadURL asks m_shouldStartLoading and, when allowed,
// raises m_onLoadStarted and m_didFinishLoading at once.
using System;
using UnityEngine;

namespace jp.garvetra.unity.utils
{
	public class WebView : MonoBehaviour
	{
		public Camera WebViewCamera;

		public Action m_webviewCreated;
		public Func<string, bool> m_shouldStartLoading;
		public Action<string> m_onLoadStarted;
		public Action<string> m_didFinishLoading;
		public Action<int, string> m_didFailLoading;

		void Start()
		{
			if (m_webviewCreated != null) m_webviewCreated();
		}

		public void setVisibility(bool visible) {}

		public void AddExtraHeader(string name, string value) {}

		public void loadURL(string url)
		{
			if (m_shouldStartLoading != null && !m_shouldStartLoading(url)) return;
			Debug.Log("WebView: " + url);
			if (m_onLoadStarted != null) m_onLoadStarted(url);
			if (m_didFinishLoading != null) m_didFinishLoading(url);
		}
	}
}
