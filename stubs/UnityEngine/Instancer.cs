// Part of the stand-in for Unity: Instantiate, a deep copy of an object tree with its components' serialized fields;
// references inside the copied tree point at the copies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Instancer
	{
		internal static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace, Action<Transform> place)
		{
			if (original == null) { throw new ArgumentException("The Object you want to instantiate is null."); }

			GameObject sourceObject = original as GameObject;
			if (sourceObject == null && original is Component) { sourceObject = ((Component)original).gameObject; }
			if (sourceObject == null) { return CloneAsset(original); }

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(sourceObject, map);
			clone.name = sourceObject.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component) { SerializedData.CopyFields(pair.Key, pair.Value, map); }
			}

			if (parent != null)
			{
				clone.m_transform.m_parent = parent;
				parent.m_children.Add(clone.m_transform);
				if (instantiateInWorldSpace)
				{
					clone.m_transform.position = sourceObject.m_transform.position;
					clone.m_transform.rotation = sourceObject.m_transform.rotation;
				}
			}
			if (place != null) { place(clone.m_transform); }

			if (clone.activeInHierarchy) { PlayerLoop.ActivateTree(clone); }
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone.m_activeSelf = source.m_activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			if (source.m_transform is RectTransform) { clone.ReplaceTransform(new RectTransform()); }
			map[source.m_transform] = clone.m_transform;

			foreach (Component component in source.m_components)
			{
				if (component is Transform || component.m_destroyed) { continue; }
				Component copy = (Component)SerializedData.Create(component.GetType());
				copy.m_gameObject = clone;
				clone.m_components.Add(copy);
				map[component] = copy;
			}
			foreach (Transform child in source.m_transform.m_children)
			{
				GameObject childClone = CloneTree(child.m_gameObject, map);
				childClone.m_transform.m_parent = clone.m_transform;
				clone.m_transform.m_children.Add(childClone.m_transform);
			}
			return clone;
		}

		static Object CloneAsset(Object original)
		{
			Object copy;
			if (original is ScriptableObject)
			{
				copy = (Object)SerializedData.Create(original.GetType());
				SerializedData.CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			}
			else
			{
				// Other assets are copied field by field, so a material's value table is shared
				// with its copy, unlike Unity, where the copy holds its own values.
				copy = original.CloneShallow();
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
