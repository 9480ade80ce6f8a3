// Part of the stand-in for Unity: the base of every engine object (name, identity, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceId;

		int m_instanceId = ++s_nextInstanceId;
		string m_name = string.Empty;
		internal bool m_destroyed;

		public string name
		{
			get
			{
				Component component = this as Component;
				if (component != null) { return component.gameObject.name; }
				return m_name;
			}
			set
			{
				Component component = this as Component;
				if (component != null) { component.gameObject.name = value; return; }
				m_name = value;
			}
		}

		public int GetInstanceID() { return m_instanceId; }

		internal Object CloneShallow()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = ++s_nextInstanceId;
			return copy;
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_destroyed); }
		public override int GetHashCode() { return m_instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull) { return aNull && bNull; }
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		//------------------------------------------------
		// 破棄: フレームの終わり (t 秒後) に行う
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) { return; }
			PlayerLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) { return; }
			PlayerLoop.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		//------------------------------------------------
		// 複製: オブジェクトツリーを深くコピーする
		public static Object Instantiate(Object original)
		{
			return Instancer.Instantiate(original, null, false, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instancer.Instantiate(original, null, false, tr => { tr.position = position; tr.rotation = rotation; });
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Instancer.Instantiate(original, parent, false, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Instancer.Instantiate(original, parent, instantiateInWorldSpace, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		//------------------------------------------------
		// 検索: シーン上の有効なオブジェクトから
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = PlayerLoop.FindObjects(type);
			Array array = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; ++i) { array.SetValue(found[i], i); }
			return (Object[])array;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = PlayerLoop.FindObjects(type);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
