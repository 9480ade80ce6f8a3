// Part of the stand-in for Unity: game objects (components, active state, tags/layers, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		// false for the objects of a loaded prefab asset: they live outside the scene and get no messages
		internal bool m_inScene;

		/// <summary>
		/// In this stub the tag is a plain field that takes any string. Unity's tag setter throws
		/// when the tag is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			m_inScene = AssetLoader.s_loading == 0;
			if (m_inScene) { PlayerLoop.AddObject(this); }
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components) { AddComponent(type); }
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf) { return false; }
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) { return; }
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			PlayerLoop.ActiveChanged(this, wasActive);
		}

		//------------------------------------------------
		// コンポーネント
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) { return m_transform; }
			if (componentType == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform)) { ReplaceTransform(new RectTransform()); }
				return m_transform;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_gameObject = this;
			SerializedData.Normalize(component);
			m_components.Add(component);
			PlayerLoop.ComponentAdded(component);
			return component;
		}

		// RectTransform は Transform を置き換える
		internal void ReplaceTransform(Transform replacement)
		{
			Transform old = m_transform;
			replacement.m_gameObject = this;
			replacement.m_localPosition = old.m_localPosition;
			replacement.m_localRotation = old.m_localRotation;
			replacement.m_localScale = old.m_localScale;
			replacement.m_parent = old.m_parent;
			if (old.m_parent != null) { old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = replacement; }
			foreach (Transform child in old.m_children)
			{
				child.m_parent = replacement;
				replacement.m_children.Add(child);
			}
			old.m_children.Clear();
			m_components[0] = replacement;
			m_transform = replacement;
			old.m_destroyed = true;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (type.IsInstanceOfType(component) && !component.m_destroyed) { return component; }
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component component in m_components)
			{
				if (component.GetType().Name == type && !component.m_destroyed) { return component; }
			}
			return null;
		}

		public T[] GetComponents<T>() { return ListComponents(typeof(T)).ConvertAll(c => (T)(object)c).ToArray(); }

		public Component[] GetComponents(Type type) { return ListComponents(type).ToArray(); }

		List<Component> ListComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component component in m_components)
			{
				if (type.IsInstanceOfType(component) && !component.m_destroyed) { list.Add(component); }
			}
			return list;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			return list.ConvertAll(c => (T)(object)c).ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			Array array = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; ++i) { array.SetValue(list[i], i); }
			return array as Component[] ?? list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) { return; }
			list.AddRange(ListComponents(type));
			if (firstOnly && list.Count > 0) { return; }
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.CollectInChildren(type, includeInactive, list, firstOnly);
				if (firstOnly && list.Count > 0) { return; }
			}
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				Component component = t.m_gameObject.GetComponent(type);
				if (component != null) { return component; }
			}
			return null;
		}

		//------------------------------------------------
		// メッセージ
		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			bool received = Broadcast(methodName);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		bool Broadcast(string methodName)
		{
			if (!activeInHierarchy) { return false; }
			bool received = Messages.Send(this, methodName, null);
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				received |= child.m_gameObject.Broadcast(methodName);
			}
			return received;
		}

		//------------------------------------------------
		// 基本形状: メッシュとレンダラーを持つオブジェクト (クアッドは x, y に 1 x 1、球は直径 1)
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// This stub adds no collider. In Unity a primitive sphere gets a SphereCollider and a
			// primitive quad gets a MeshCollider.
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			mesh.m_bounds = new Bounds(Vector3.zero, type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : Vector3.one);
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}

		//------------------------------------------------
		// 検索
		public static GameObject Find(string name)
		{
			foreach (GameObject go in PlayerLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) { continue; }
				// This stub trims a leading slash, so "/A" finds an object named A at any depth.
				// In Unity a leading slash limits the search to root objects.
				if (name.IndexOf('/') < 0 ? go.name == name : ("/" + Transform.PathOf(go.m_transform)).EndsWith("/" + name.TrimStart('/'))) { return go; }
			}
			return null;
		}
	}
}
