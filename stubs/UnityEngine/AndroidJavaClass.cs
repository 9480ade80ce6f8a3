// Part of the stand-in for Unity: a Java class, as on a desktop player: there is no Java, so every call answers
// the type's default (null, 0, false).
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		public AndroidJavaClass(string className) {}

		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }

		public void Dispose() {}
	}
}
