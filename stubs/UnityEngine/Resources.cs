// Part of the stand-in for Unity: Resources reads the plain assets folder (PlayerLoop.assetsPath).
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return AssetLoader.Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return AssetLoader.Load(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)AssetLoader.Load(path, typeof(T)); }

		public static Object[] LoadAll(string path, Type systemTypeInstance) { return AssetLoader.LoadAll(path, systemTypeInstance); }
		public static T[] LoadAll<T>(string path) where T : Object { return (T[])AssetLoader.LoadAll(path, typeof(T)); }

		/// <summary>
		/// Unloads nothing and returns an operation already done; Unity's completes over later
		/// frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_isDone = true }; }
	}
}
