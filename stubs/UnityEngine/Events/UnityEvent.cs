// Part of the stand-in for Unity: serializable events (listeners added in code).
using System;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		UnityAction<T0> m_calls;

		public void AddListener(UnityAction<T0> call) { m_calls += call; }
		public void Invoke(T0 arg0) { if (m_calls != null) { m_calls(arg0); } }
	}
}
