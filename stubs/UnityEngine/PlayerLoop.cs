// Part of the stand-in for Unity: the frame loop, and the host hook.
//
// The host (stubs/Player) and the tests drive the engine through this class only:
//   PlayerLoop.assetsPath = ".../src/Assets";   where Resources, AssetBundle and WWW bundles read plain assets
//   PlayerLoop.RunFrame();                       one frame (1/30 s; RunFrame(seconds) for another step)
//   PlayerLoop.KeyDown("z") / KeyUp("z")         keys (Unity key names or KeyCode), seen from the next frame
//   PlayerLoop.Touch(TouchPhase.Began, x, y)     touch 0 and mouse button 0, seen from the next frame
//   PlayerLoop.Tap(gameObject)                   pointer enter, down, up, click and exit on a UI object (EventSystems)
//   PlayerLoop.SetScreenSize(width, height)
//   PlayerLoop.GuiButtons()                      the immediate-mode GUI buttons of the last frame (GUI.Button)
//   PlayerLoop.Reset()                           destroys every scene object and clears time, input and asset caches;
//                                                the random numbers start again from one seed
//
// One frame: Start of new scripts, FixedUpdate steps with 2D triggers, Update, Invoke, coroutines, Animator,
// LateUpdate, OnGUI, then destruction (OnDisable, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal class InvokeEntry
		{
			public string methodName;
			public float time;
		}

		class DestroyEntry
		{
			public Object target;
			public float time;
		}

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<MonoBehaviour> s_invokers = new List<MonoBehaviour>();
		static readonly List<DestroyEntry> s_destroyQueue = new List<DestroyEntry>();
		static float s_fixedTime;

		public const float DefaultFrameTime = 1f / 30f;

		/// <summary>The folder of the plain assets (src/Assets).</summary>
		public static string assetsPath
		{
			get { return AssetLoader.Root; }
			set { AssetLoader.Root = value; }
		}

		/// <summary>True once Application.Quit has been called.</summary>
		public static bool quitRequested { get; internal set; }

		//------------------------------------------------
		// host: frames
		public static void RunFrame() { RunFrame(DefaultFrameTime); }

		public static void RunFrame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			Input.BeginFrame();

			RunStarts();

			s_fixedTime += Time.deltaTime;
			int steps = 0;
			// At most 10 fixed steps run per frame here, and any time beyond them stays in
			// s_fixedTime for later frames; Unity bounds the catch-up with Time.maximumDeltaTime
			// instead of a step count.
			while (s_fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps < 10)
			{
				s_fixedTime -= Time.fixedDeltaTime;
				++steps;
				CallAll("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
			}

			CallAll("Update");
			RunInvokes();
			RunCoroutines();
			Animator.UpdateAll(Time.deltaTime);
			CallAll("LateUpdate");
			GUI.s_buttons.Clear();
			// OnGUI runs once per frame here, while Unity calls it once for each GUI event
			// (layout, repaint, input), often several times a frame.
			CallAll("OnGUI");
			RunDestroys();
		}

		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.m_transform.m_parent == null) { DestroyNow(go); }
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_invokers.Clear();
			s_destroyQueue.Clear();
			s_fixedTime = 0f;
			quitRequested = false;
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Physics2D.Reset();
			Random.Reset();
			EventSystem.current = null;
			GUI.s_buttons.Clear();
			AssetLoader.Clear();
		}

		//------------------------------------------------
		// host: input
		public static void KeyDown(string key) { Input.Queue(key.ToLowerInvariant(), true); }
		public static void KeyUp(string key) { Input.Queue(key.ToLowerInvariant(), false); }
		public static void KeyDown(KeyCode key) { Input.Queue(Input.KeyName(key), true); }
		public static void KeyUp(KeyCode key) { Input.Queue(Input.KeyName(key), false); }

		public static void Touch(TouchPhase phase, float x, float y) { Input.QueueTouch(phase, new Vector2(x, y)); }

		public static void Tap(GameObject target) { EventSystem.Tap(target); }

		public static void SetScreenSize(int width, int height) { Screen.SetSize(width, height); }

		public static List<KeyValuePair<Rect, string>> GuiButtons() { return new List<KeyValuePair<Rect, string>>(GUI.s_buttons); }

		//------------------------------------------------
		// frame phases
		static void RunStarts()
		{
			List<MonoBehaviour> deferred = new List<MonoBehaviour>();
			for (int round = 0; round < 100 && s_pendingStart.Count > 0; ++round)
			{
				MonoBehaviour[] list = s_pendingStart.ToArray();
				s_pendingStart.Clear();
				foreach (MonoBehaviour behaviour in list)
				{
					if (behaviour.m_destroyed || behaviour.m_started) { continue; }
					if (!behaviour.isActiveAndEnabled) { deferred.Add(behaviour); continue; }
					behaviour.m_started = true;
					Messages.Call(behaviour, "Start");
				}
			}
			s_pendingStart.AddRange(deferred);
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_destroyed || !behaviour.m_started || !behaviour.isActiveAndEnabled) { continue; }
				Messages.Call(behaviour, message);
			}
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour behaviour in s_invokers.ToArray())
			{
				if (behaviour.m_destroyed || behaviour.m_invokes.Count == 0) { s_invokers.Remove(behaviour); continue; }
				if (!behaviour.gameObject.activeInHierarchy) { continue; }
				foreach (InvokeEntry entry in behaviour.m_invokes.ToArray())
				{
					if (Time.time < entry.time || !behaviour.m_invokes.Contains(entry)) { continue; }
					behaviour.m_invokes.Remove(entry);
					Messages.Call(behaviour, entry.methodName);
					if (behaviour.m_destroyed) { break; }
				}
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) { continue; }
				if (co.m_owner.m_destroyed) { Finish(co); continue; }
				if (IsReady(co)) { Step(co); }
			}
		}

		static bool IsReady(Coroutine co)
		{
			object wait = co.m_waitFor;
			if (wait is WaitForSeconds) { return Time.time >= co.m_resumeTime && Time.frameCount > co.m_frame; }
			if (wait is Coroutine) { return ((Coroutine)wait).m_done; }
			if (wait is AsyncOperation) { return ((AsyncOperation)wait).isDone; }
			// Any other yielded value resumes on a later frame after Update here, and that
			// includes WaitForEndOfFrame and WaitForFixedUpdate; Unity resumes those at the end of
			// the frame and after a fixed step.
			return Time.frameCount > co.m_frame;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_stack.Push(routine);
			owner.m_coroutines.Add(co);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (true)
			{
				if (co.m_owner.m_destroyed) { Finish(co); return; }
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					co.m_stack.Push((IEnumerator)current);
					continue;
				}
				co.m_waitFor = current;
				co.m_frame = Time.frameCount;
				if (current is WaitForSeconds) { co.m_resumeTime = Time.time + ((WaitForSeconds)current).m_Seconds; }
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			co.m_owner.m_coroutines.Remove(co);
			s_coroutines.Remove(co);
		}

		static void StopCoroutines(MonoBehaviour behaviour)
		{
			foreach (Coroutine co in behaviour.m_coroutines.ToArray()) { Finish(co); }
		}

		internal static void InvokeAdded(MonoBehaviour behaviour)
		{
			if (!s_invokers.Contains(behaviour)) { s_invokers.Add(behaviour); }
		}

		//------------------------------------------------
		// scene
		internal static void AddObject(GameObject go) { s_objects.Add(go); }

		internal static List<GameObject> SceneObjects()
		{
			return s_objects.FindAll(go => !go.m_destroyed);
		}

		internal static List<Object> FindObjects(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy) { continue; }
				if (type.IsInstanceOfType(go)) { found.Add(go); continue; }
				foreach (Component component in go.m_components)
				{
					if (!component.m_destroyed && type.IsInstanceOfType(component)) { found.Add(component); }
				}
			}
			return found;
		}

		//------------------------------------------------
		// life cycle
		internal static void ComponentAdded(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null || !component.m_gameObject.m_inScene || !component.m_gameObject.activeInHierarchy) { return; }
			Awaken(behaviour);
		}

		static void Awaken(MonoBehaviour behaviour)
		{
			behaviour.m_awoken = true;
			s_behaviours.Add(behaviour);
			Messages.Call(behaviour, "Awake");
			if (behaviour.m_destroyed) { return; }
			Enable(behaviour);
			s_pendingStart.Add(behaviour);
		}

		static void Enable(MonoBehaviour behaviour)
		{
			if (behaviour.enabled && !behaviour.m_onEnableCalled && behaviour.gameObject.activeInHierarchy)
			{
				behaviour.m_onEnableCalled = true;
				Messages.Call(behaviour, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour behaviour)
		{
			if (behaviour.m_onEnableCalled)
			{
				behaviour.m_onEnableCalled = false;
				Messages.Call(behaviour, "OnDisable");
			}
		}

		// go が activeInHierarchy になった: 起きていないスクリプトは Awake、有効なものは OnEnable
		internal static void ActivateTree(GameObject go)
		{
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour == null || behaviour.m_destroyed) { continue; }
				if (!go.activeInHierarchy) { return; }
				if (!behaviour.m_awoken) { Awaken(behaviour); }
				else { Enable(behaviour); }
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) { ActivateTree(child.m_gameObject); }
			}
		}

		static void DeactivateTree(GameObject go)
		{
			foreach (Component component in go.m_components.ToArray())
			{
				if (component is Animator) { ((Animator)component).ResetState(); }
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour == null || behaviour.m_destroyed) { continue; }
				Disable(behaviour);
				StopCoroutines(behaviour);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf) { DeactivateTree(child.m_gameObject); }
			}
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (!go.m_inScene || go.m_destroyed) { return; }
			bool active = go.activeInHierarchy;
			if (active && !wasActive) { ActivateTree(go); }
			else if (!active && wasActive) { DeactivateTree(go); }
		}

		internal static void EnabledChanged(Behaviour component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null || !behaviour.m_awoken || behaviour.m_destroyed) { return; }
			if (behaviour.enabled) { Enable(behaviour); }
			else { Disable(behaviour); }
		}

		internal static void ParentChanged(Transform transform, bool wasActive)
		{
			GameObject go = transform.m_gameObject;
			if (!go.m_inScene || go.m_destroyed) { return; }
			SendParentChanged(go);
			ActiveChanged(go, wasActive);
		}

		static void SendParentChanged(GameObject go)
		{
			if (!go.activeInHierarchy) { return; }
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.m_awoken && !behaviour.m_destroyed) { Messages.Call(behaviour, "OnTransformParentChanged"); }
			}
			foreach (Transform child in go.m_transform.m_children.ToArray()) { SendParentChanged(child.m_gameObject); }
		}

		//------------------------------------------------
		// destruction
		internal static void ScheduleDestroy(Object target, float delay)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null && !go.m_inScene)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			s_destroyQueue.Add(new DestroyEntry { target = target, time = Time.time + delay });
		}

		static void RunDestroys()
		{
			for (int round = 0; round < 10; ++round)
			{
				List<DestroyEntry> due = s_destroyQueue.FindAll(e => e.time <= Time.time);
				if (due.Count == 0) { return; }
				s_destroyQueue.RemoveAll(e => e.time <= Time.time);
				foreach (DestroyEntry entry in due) { DestroyNow(entry.target); }
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (target.m_destroyed) { return; }
			GameObject go = target as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			// Destroying a Transform destroys its whole game object here; Unity refuses and logs
			// an error instead.
			if (target is Transform) { DestroyGameObject(((Transform)target).gameObject); return; }
			Component component = target as Component;
			if (component != null) { DestroyComponent(component); return; }
			target.m_destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_destroyed) { return; }
			SendDestroy(go);
			Transform parent = go.m_transform.m_parent;
			if (parent != null) { parent.m_children.Remove(go.m_transform); }
			MarkDestroyed(go);
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour == null || behaviour.m_destroyed) { continue; }
				Disable(behaviour);
				if (behaviour.m_awoken) { Messages.Call(behaviour, "OnDestroy"); }
			}
			foreach (Transform child in go.m_transform.m_children.ToArray()) { SendDestroy(child.m_gameObject); }
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			s_objects.Remove(go);
			foreach (Component component in go.m_components)
			{
				Forget(component);
			}
			foreach (Transform child in go.m_transform.m_children) { MarkDestroyed(child.m_gameObject); }
		}

		static void DestroyComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				Disable(behaviour);
				if (behaviour.m_awoken) { Messages.Call(behaviour, "OnDestroy"); }
			}
			component.m_gameObject.m_components.Remove(component);
			Forget(component);
		}

		static void Forget(Component component)
		{
			component.m_destroyed = true;
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null) { return; }
			StopCoroutines(behaviour);
			behaviour.m_invokes.Clear();
			s_behaviours.Remove(behaviour);
			s_pendingStart.Remove(behaviour);
			s_invokers.Remove(behaviour);
		}
	}
}
