// Part of the stand-in for Unity: input, as the host feeds it through PlayerLoop (keys by name, touch 0 = mouse button 0).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<string> s_held = new HashSet<string>();
		static readonly HashSet<string> s_down = new HashSet<string>();
		static readonly HashSet<string> s_up = new HashSet<string>();
		static readonly List<KeyValuePair<string, bool>> s_keyQueue = new List<KeyValuePair<string, bool>>();

		static readonly List<KeyValuePair<TouchPhase, Vector2>> s_touchQueue = new List<KeyValuePair<TouchPhase, Vector2>>();
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mousePosition;
		static bool s_mouseHeld;
		static bool s_mouseDown;
		static bool s_mouseUp;

		internal static string KeyName(KeyCode key)
		{
			switch (key)
			{
			case KeyCode.UpArrow: return "up";
			case KeyCode.DownArrow: return "down";
			case KeyCode.LeftArrow: return "left";
			case KeyCode.RightArrow: return "right";
			}
			string name = key.ToString();
			if (name.StartsWith("JoystickButton")) { return "joystick button " + name.Substring("JoystickButton".Length); }
			return name.ToLowerInvariant();
		}

		internal static void Queue(string key, bool down) { s_keyQueue.Add(new KeyValuePair<string, bool>(key, down)); }

		internal static void QueueTouch(TouchPhase phase, Vector2 position) { s_touchQueue.Add(new KeyValuePair<TouchPhase, Vector2>(phase, position)); }

		// フレームの始めに、ホストから届いた入力を反映する (1 フレームに 1 件ずつ)
		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			List<string> changed = new List<string>();
			for (int i = 0; i < s_keyQueue.Count; )
			{
				KeyValuePair<string, bool> e = s_keyQueue[i];
				if (changed.Contains(e.Key)) { ++i; continue; }
				changed.Add(e.Key);
				s_keyQueue.RemoveAt(i);
				if (e.Value) { s_held.Add(e.Key); s_down.Add(e.Key); }
				else if (s_held.Remove(e.Key)) { s_up.Add(e.Key); }
			}

			s_mouseDown = false;
			s_mouseUp = false;
			if (s_touches.Length > 0 && (s_touches[0].phase == TouchPhase.Ended || s_touches[0].phase == TouchPhase.Canceled))
			{
				s_touches = new Touch[0];
			}
			if (s_touchQueue.Count > 0)
			{
				KeyValuePair<TouchPhase, Vector2> e = s_touchQueue[0];
				s_touchQueue.RemoveAt(0);
				s_touches = new Touch[] { new Touch { fingerId = 0, position = e.Value, phase = e.Key } };
				s_mousePosition = e.Value;
				if (e.Key == TouchPhase.Began) { s_mouseDown = !s_mouseHeld; s_mouseHeld = true; }
				else if (e.Key == TouchPhase.Ended || e.Key == TouchPhase.Canceled) { s_mouseUp = s_mouseHeld; s_mouseHeld = false; }
			}
			else if (s_touches.Length > 0)
			{
				Touch touch = s_touches[0];
				touch.phase = TouchPhase.Stationary;
				s_touches[0] = touch;
			}
		}

		internal static void Reset()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_keyQueue.Clear();
			s_touchQueue.Clear();
			s_touches = new Touch[0];
			s_mousePosition = Vector3.zero;
			s_mouseHeld = false;
			s_mouseDown = false;
			s_mouseUp = false;
		}

		public static bool GetKey(KeyCode key) { return s_held.Contains(KeyName(key)); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(KeyName(key)); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(KeyName(key)); }
		/// <summary>
		/// In this stub an unknown key name just gives false, while Unity throws an
		/// ArgumentException for it.
		/// </summary>
		public static bool GetKey(string name) { return s_held.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyDown(string name) { return s_down.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyUp(string name) { return s_up.Contains(name.ToLowerInvariant()); }

		// 矢印キーの軸 ("Horizontal", "Vertical")
		public static float GetAxis(string axisName)
		{
			// In this stub the axis jumps straight to -1, 0 or 1, like GetAxisRaw. Unity smooths
			// GetAxis over frames and throws for an axis name that is not set up, where this stub
			// returns 0.
			switch (axisName)
			{
			case "Horizontal": return (s_held.Contains("right") ? 1f : 0f) - (s_held.Contains("left") ? 1f : 0f);
			case "Vertical": return (s_held.Contains("up") ? 1f : 0f) - (s_held.Contains("down") ? 1f : 0f);
			}
			return 0f;
		}

		/// <summary>
		/// This stub always returns an empty list, while Unity names the connected joysticks.
		/// </summary>
		public static string[] GetJoystickNames() { return new string[0]; }

		/// <summary>
		/// In this stub only button 0 is ever pressed, so the right and middle buttons always read
		/// false, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_mouseUp; }
		public static Vector3 mousePosition { get { return s_mousePosition; } }

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_touches[index]; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
}
