// Part of the stand-in for Unity: message methods (Awake, Update, OnDestroy, BroadcastMessage and trigger targets...) found by name,
// private ones too, the most-derived one called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!s_cache.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				s_cache[type] = methods;
			}
			MethodInfo found;
			if (methods.TryGetValue(name, out found)) { return found; }
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						found = m;
						if (m.GetParameters().Length == 0) { break; }
					}
				}
			}
			methods[name] = found;
			return found;
		}

		internal static bool Call(MonoBehaviour target, string name) { return Call(target, name, null); }

		internal static bool Call(MonoBehaviour target, string name, object argument)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null) { return false; }
			object result = null;
			try
			{
				result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { argument });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogError(target.GetType().Name + "." + name + ": " + e.Message);
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !target.m_destroyed && target.gameObject.activeInHierarchy)
			{
				PlayerLoop.StartCoroutine(target, routine);
			}
			return true;
		}

		// SendMessage: そのオブジェクトのすべてのスクリプトへ (無効なものにも)
		internal static bool Send(GameObject go, string name, object argument)
		{
			bool received = false;
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour == null || behaviour.m_destroyed) { continue; }
				received |= Call(behaviour, name, argument);
			}
			return received;
		}

		internal static IEnumerator CallForRoutine(MonoBehaviour target, string name)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null || method.GetParameters().Length > 0 || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType)) { return null; }
			return (IEnumerator)method.Invoke(target, null);
		}
	}
}
