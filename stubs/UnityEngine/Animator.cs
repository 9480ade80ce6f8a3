// Part of the stand-in for Unity: the Animator keeps the current state per layer and advances its normalizedTime
// (one second a state). Its states come from the asset: "states": [ { "name": "Base Layer.Appear", "loop": false }, ... ];
// a name without a layer belongs to "Base Layer", and the first state of a layer is where the layer starts.
// A state's events ("events": [ { "time": 0.5, "function": "Message", "parameter": "Fix" } ]) call the function on the
// object's scripts as its normalizedTime passes their time. Parameters and triggers are stored; there are no transitions.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[Serializable]
		internal class State
		{
			public string name;
			public bool loop;
			public Event[] events = new Event[0];
		}

		[Serializable]
		internal class Event
		{
			public float time;
			public string function;
			public string parameter;
		}

		class Layer
		{
			public string name;
			public State current;
			public float normalizedTime;
			public float weight;
		}

		[SerializeField] State[] states = new State[0];
		[SerializeField] float m_speed = 1f;

		Layer[] m_layers;
		readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		readonly HashSet<int> m_triggers = new HashSet<int>();

		public float speed { get { return m_speed; } set { m_speed = value; } }

		public static int StringToHash(string name)
		{
			// FNV-1a
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
			{
				hash = (hash ^ b) * 16777619;
			}
			return (int)hash;
		}

		static string FullName(State state) { return state.name.IndexOf('.') < 0 ? "Base Layer." + state.name : state.name; }
		static string LayerName(State state) { string full = FullName(state); return full.Substring(0, full.IndexOf('.')); }
		static string ShortName(State state) { string full = FullName(state); return full.Substring(full.LastIndexOf('.') + 1); }

		Layer[] Layers()
		{
			if (m_layers == null)
			{
				List<Layer> layers = new List<Layer> { new Layer { name = "Base Layer", weight = 1f } };
				foreach (State state in states)
				{
					if (state == null || string.IsNullOrEmpty(state.name)) { continue; }
					string layerName = LayerName(state);
					Layer layer = layers.Find(l => l.name == layerName);
					if (layer == null) { layer = new Layer { name = layerName }; layers.Add(layer); }
					if (layer.current == null) { layer.current = state; }
				}
				m_layers = layers.ToArray();
			}
			return m_layers;
		}

		State FindState(int layerIndex, int hash)
		{
			Layer layer = Layers()[layerIndex];
			foreach (State state in states)
			{
				if (state == null || string.IsNullOrEmpty(state.name) || LayerName(state) != layer.name) { continue; }
				if (StringToHash(FullName(state)) == hash || StringToHash(ShortName(state)) == hash) { return state; }
			}
			return null;
		}

		public bool HasState(int layerIndex, int stateID)
		{
			return layerIndex >= 0 && layerIndex < Layers().Length && FindState(layerIndex, stateID) != null;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (stateName == null)
			{
				Layer target = Layers()[layer < 0 ? 0 : layer];
				if (target.current != null && !float.IsNegativeInfinity(normalizedTime)) { target.normalizedTime = normalizedTime; }
				return;
			}
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			Layer[] layers = Layers();
			for (int i = 0; i < layers.Length; ++i)
			{
				if (layer >= 0 && i != layer) { continue; }
				State state = FindState(i, stateNameHash);
				if (state == null) { continue; }
				if (!float.IsNegativeInfinity(normalizedTime)) { layers[i].normalizedTime = normalizedTime; }
				else if (layers[i].current != state) { layers[i].normalizedTime = 0f; }
				layers[i].current = state;
				return;
			}
			Debug.LogWarning("Animator.Play: state could not be found (" + name + ")");
		}

		public int layerCount { get { return Layers().Length; } }

		/// <summary>
		/// The weight is stored but read nowhere here, so it changes nothing, where Unity blends
		/// the layer's output by it.
		/// </summary>
		public void SetLayerWeight(int layerIndex, float weight) { Layers()[layerIndex].weight = weight; }

		/// <summary>Empty (fullPathHash 0): there are no transitions, so never a next state.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Layer layer = Layers()[layerIndex];
			if (layer.current == null) { return new AnimatorStateInfo(); }
			return new AnimatorStateInfo(FullName(layer.current), ShortName(layer.current), layer.normalizedTime, layer.current.loop);
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { m_triggers.Add(id); }
		/// <summary>
		/// Any name is accepted and stored, where Unity logs that a parameter the controller lacks
		/// does not exist; a Get of an unset or differently typed parameter gives false, 0 or 0f.
		/// </summary>
		public void SetBool(string name, bool value) { m_parameters[StringToHash(name)] = value; }
		public void SetInteger(string name, int value) { m_parameters[StringToHash(name)] = value; }
		public void SetFloat(string name, float value) { m_parameters[StringToHash(name)] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { object v; return m_parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { object v; return m_parameters.TryGetValue(id, out v) && v is int ? (int)v : 0; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { object v; return m_parameters.TryGetValue(id, out v) && v is float ? (float)v : 0f; }

		// PlayerLoop: オブジェクトが無効になった: 次に有効になると初めのステートの先頭から
		internal void ResetState() { m_layers = null; }

		// PlayerLoop: 有効な Animator の時間を進める
		internal static void UpdateAll(float deltaTime)
		{
			foreach (Object o in PlayerLoop.FindObjects(typeof(Animator)))
			{
				Animator animator = (Animator)o;
				if (!animator.enabled) { continue; }
				foreach (Layer layer in animator.Layers())
				{
					if (layer.current == null) { continue; }
					State state = layer.current;
					float from = layer.normalizedTime;
					layer.normalizedTime += deltaTime * animator.m_speed;
					// Event times are compared with the unwrapped normalizedTime, so an event at
					// 0.5 fires when 0.4 becomes 0.6 but not when 1.4 becomes 1.6; a looping
					// state's events fire on its first pass only, where Unity fires them on every
					// loop.
					foreach (Event e in state.events)
					{
						if (e != null && from <= e.time && e.time < layer.normalizedTime && layer.current == state)
						{
							Messages.Send(animator.gameObject, e.function, e.parameter);
						}
					}
				}
			}
		}
	}

	public struct AnimatorStateInfo
	{
		readonly int m_fullPath;
		readonly int m_shortName;
		readonly float m_normalizedTime;
		readonly bool m_loop;

		internal AnimatorStateInfo(string fullPath, string shortName, float normalizedTime, bool loop)
		{
			m_fullPath = Animator.StringToHash(fullPath);
			m_shortName = Animator.StringToHash(shortName);
			m_normalizedTime = normalizedTime;
			m_loop = loop;
		}

		public int fullPathHash { get { return m_fullPath; } }
		/// <summary>
		/// Always 0 in this stub, where Unity gives the hash of the state's tag.
		/// </summary>
		public int tagHash { get { return 0; } }
		public float normalizedTime { get { return m_normalizedTime; } }
		/// <summary>
		/// Always 1 in this stub, where Unity gives the length in seconds of the state's clip.
		/// </summary>
		public float length { get { return 1f; } }
		public bool loop { get { return m_loop; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_fullPath || hash == m_shortName;
		}
	}
}
