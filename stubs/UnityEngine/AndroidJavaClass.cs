// Part of the stand-in for Unity: a Java class, as on a desktop player: there is no Java, so every call answers
// the type's default (null, 0, false), but for the static methods the player itself answers ("class.method" in statics:
// the host's activity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		/// <summary>The static methods the player answers, by "class.method"</summary>
		public static readonly Dictionary<string, Func<object[], object>> statics = new Dictionary<string, Func<object[], object>>();

		readonly string m_className;

		public AndroidJavaClass(string className) { m_className = className; }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Func<object[], object> call;
			return statics.TryGetValue(m_className + "." + methodName, out call) ? (T)call(args) : default(T);
		}
		public T GetStatic<T>(string fieldName) { return default(T); }

		public void Dispose() {}
	}
}
