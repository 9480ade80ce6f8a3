// Stand-in for the Unity player: what the player does for the game, and no more. It points the engine at the plain
// assets (src/Assets), creates the start object holding GameMain as the game's first scene would (or TestGameStart
// with a start sequence name, as a test scene would), runs frames, and takes the commands of standard input
// (Program.cs reads them):
//   tap NAME                  pointer down, up and click on the active object of that name or path (NAME#N: the Nth
//                             of the active objects of that name or path in screen's order, as screen numbers rows)
//   type NAME TEXT            sets the text of the input field of that name or path, as typed
//   slide NAME VALUE          drags the slider of that name or path to VALUE and lets go (pointer down, up, click)
//   key KEYCODE               a key pressed and released (KeyCode name, e.g. Escape)
//   touch down|move|up X Y    touch 0 (and mouse button 0) at screen position X Y
//   wait SECONDS              that many seconds of frames before the next command
//   url LINK                  the link the app was opened with (vsbomber://HOST?...), as the game's activity keeps it
//                             until the game pops it (the home screen does); BOM_URL_SCHEME gives one at start
//   screen                    prints the active UI objects with their texts (toggles and sliders with their values,
//                             images with their sprites), the game world's sprites with their position, the
//                             immediate-mode GUI's buttons with the position a touch takes, and the sounds playing
//   quit                      OnApplicationQuit, then the scene is torn down
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using USnd;

namespace Player
{
	public class Host
	{
		const string POP_URL_SCHEME = "jp.garvetra.vsbomber.lib.VsBomberActivity.popURLScheme";

		int m_waitFrames;
		bool m_quit;
		string m_urlScheme = Environment.GetEnvironmentVariable("BOM_URL_SCHEME");

		public Host(string assetsPath)
		{
			PlayerLoop.assetsPath = assetsPath;
			AndroidJavaClass.statics[POP_URL_SCHEME] = args => { string url = m_urlScheme; m_urlScheme = null; return url; };
		}

		/// <summary>True while a wait command still has frames to run.</summary>
		public bool waiting { get { return m_waitFrames > 0; } }

		/// <summary>True after the quit command or Application.Quit.</summary>
		public bool quitRequested { get { return m_quit || PlayerLoop.quitRequested; } }

		/// <summary>src/Assets, found upward from the program's folder, else from the current folder.</summary>
		public static string FindAssets()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string path = Path.Combine(dir.FullName, "src", "Assets");
					if (Directory.Exists(path)) { return path; }
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets");
		}

		/// <summary>Loads the first scene: one object holding GameMain, or, given a start sequence name, a test scene's
		/// object holding TestGameStart set to that name (its fields are set before it wakes).</summary>
		public void Start(string startSequenceName = null)
		{
			if (startSequenceName == null) { new GameObject("GameMain").AddComponent<GameMain>(); return; }
			GameObject go = new GameObject("TestGameStart");
			go.SetActive(false);
			go.AddComponent<TestGameStart>().SetStartSequenceName(startSequenceName);
			go.SetActive(true);
		}

		public void RunFrame()
		{
			PlayerLoop.RunFrame();
			if (m_waitFrames > 0) { --m_waitFrames; }
		}

		/// <summary>Sends OnApplicationQuit, then destroys the scene.</summary>
		public void Quit()
		{
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				if (go && go.transform.parent == null) { go.BroadcastMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver); }
			}
			PlayerLoop.Reset();
		}

		public void Command(string line)
		{
			string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) { return; }
			string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
			case "tap":
				GameObject target = arg.Length == 0 ? null : Find(arg);
				if (target == null) { Console.WriteLine("Player: no active object " + arg); return; }
				PlayerLoop.Tap(target);
				return;
			case "type":
				string[] field = arg.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
				GameObject input = field.Length == 0 ? null : Find(field[0]);
				if (input == null || input.GetComponent<InputField>() == null) { Console.WriteLine("Player: no active input field " + arg); return; }
				input.GetComponent<InputField>().text = field.Length > 1 ? field[1] : string.Empty;
				return;
			case "slide":
				string[] slide = arg.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
				GameObject slider = slide.Length == 0 ? null : GameObject.Find(slide[0]);
				float value;
				if (slider == null || slider.GetComponent<Slider>() == null) { Console.WriteLine("Player: no active slider " + arg); return; }
				if (slide.Length < 2 || !float.TryParse(slide[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { break; }
				slider.GetComponent<Slider>().value = value;
				PlayerLoop.Tap(slider);
				return;
			case "key":
				KeyCode code;
				if (Enum.TryParse(arg, true, out code) && !int.TryParse(arg, out int _)) { PlayerLoop.KeyDown(code); PlayerLoop.KeyUp(code); }
				else if (arg.Length > 0) { PlayerLoop.KeyDown(arg); PlayerLoop.KeyUp(arg); }
				return;
			case "touch":
				Touch(arg);
				return;
			case "wait":
				float seconds;
				if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { break; }
				m_waitFrames = (int)Math.Round(seconds / PlayerLoop.DefaultFrameTime);
				return;
			case "url":
				m_urlScheme = arg;
				return;
			case "screen":
				PrintScreen();
				return;
			case "quit":
				m_quit = true;
				return;
			}
			Console.WriteLine("Player: unknown command: " + line.Trim() + " (tap NAME, type NAME TEXT, slide NAME VALUE, key KEYCODE, touch down|move|up X Y, wait SECONDS, screen, quit)");
		}

		static void Touch(string arg)
		{
			string[] words = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			float x, y;
			if (words.Length != 3
				|| !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				Console.WriteLine("Player: touch down|move|up X Y");
				return;
			}
			switch (words[0])
			{
			case "down": PlayerLoop.Touch(TouchPhase.Began, x, y); return;
			case "move": PlayerLoop.Touch(TouchPhase.Moved, x, y); return;
			case "up": PlayerLoop.Touch(TouchPhase.Ended, x, y); return;
			}
			Console.WriteLine("Player: touch down|move|up X Y");
		}

		//------------------------------------------------
		// screen: the active UI objects (graphics, controls, canvases, pointer handlers), one a line, by path
		// (what tap takes; objects sharing a path numbered #N), with their texts
		static void PrintScreen()
		{
			Console.WriteLine("screen (" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s):");
			List<KeyValuePair<string, GameObject>> objects = ActiveObjects();
			Dictionary<string, int> count = new Dictionary<string, int>();
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (KeyValuePair<string, GameObject> entry in objects)
			{
				count[entry.Key] = count.ContainsKey(entry.Key) ? count[entry.Key] + 1 : 1;
			}
			foreach (KeyValuePair<string, GameObject> entry in objects)
			{
				seen[entry.Key] = seen.ContainsKey(entry.Key) ? seen[entry.Key] + 1 : 1;
				string line = Describe(entry.Value);
				if (line != null) { Console.WriteLine("  " + entry.Key + (count[entry.Key] > 1 ? "#" + seen[entry.Key] : string.Empty) + line); }
			}
			// the game world's sprites (drawn outside the canvases), with their world position
			foreach (SpriteRenderer sprite in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
			{
				if (!sprite.enabled || !sprite.gameObject.activeInHierarchy || sprite.GetComponentInParent<Canvas>() != null) { continue; }
				Transform unit = sprite.transform.parent != null && sprite.name.StartsWith("[") ? sprite.transform.parent : sprite.transform;
				Vector3 position = sprite.transform.position;
				Console.WriteLine("  sprite " + unit.name + " (" + position.x.ToString("0.00", CultureInfo.InvariantCulture) + " " + position.y.ToString("0.00", CultureInfo.InvariantCulture) + ")");
			}
			// the immediate-mode GUI's buttons, with the screen position a touch takes (y up from the bottom)
			foreach (KeyValuePair<Rect, string> button in PlayerLoop.GuiButtons())
			{
				Console.WriteLine("  GUI.Button \"" + Escape(button.Value) + "\" (touch " + (int)button.Key.center.x + " " + (int)(Screen.height - button.Key.center.y) + ")");
			}
			foreach (AudioManager audio in UnityEngine.Object.FindObjectsOfType<AudioManager>())
			{
				List<string> labels = audio.GetPlayingLabels();
				if (labels.Count > 0) { Console.WriteLine("  sound: " + string.Join(" ", labels)); }
			}
		}

		// the active objects by path, in screen's order
		static List<KeyValuePair<string, GameObject>> ActiveObjects()
		{
			List<KeyValuePair<string, GameObject>> objects = new List<KeyValuePair<string, GameObject>>();
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				if (go.transform.parent == null) { AddTree(objects, go.transform, go.name); }
			}
			return objects;
		}

		static void AddTree(List<KeyValuePair<string, GameObject>> objects, Transform transform, string path)
		{
			objects.Add(new KeyValuePair<string, GameObject>(path, transform.gameObject));
			foreach (Transform child in transform)
			{
				if (child.gameObject.activeSelf) { AddTree(objects, child, path + "/" + child.name); }
			}
		}

		// the active object of that name or path; NAME#N the Nth of them in screen's order
		static GameObject Find(string name)
		{
			int mark = name.LastIndexOf('#');
			int nth;
			if (mark < 0 || !int.TryParse(name.Substring(mark + 1), out nth)) { return GameObject.Find(name); }
			string path = "/" + name.Substring(0, mark).TrimStart('/');
			foreach (KeyValuePair<string, GameObject> entry in ActiveObjects())
			{
				if (("/" + entry.Key).EndsWith(path) && --nth == 0) { return entry.Value; }
			}
			return null;
		}

		static string Describe(GameObject go)
		{
			bool ui = false;
			StringBuilder values = new StringBuilder();
			foreach (Component component in go.GetComponents<Component>())
			{
				if (component is Text) { values.Append(" \"" + Escape(((Text)component).text) + "\""); }
				else if (component is InputField) { values.Append(" [" + Escape(((InputField)component).text) + "]"); }
				else if (component is Toggle) { values.Append(((Toggle)component).isOn ? " (on)" : " (off)"); }
				else if (component is Image && ((Image)component).sprite != null) { values.Append(" {" + ((Image)component).sprite.name + "}"); }
				else if (component is Slider) { values.Append(" <" + ((Slider)component).value.ToString(CultureInfo.InvariantCulture) + ">"); }
				ui |= component is Graphic || component is Selectable || component is Canvas || component is IEventSystemHandler;
			}
			return ui ? values.ToString() : null;
		}

		static string Escape(string text)
		{
			return text.Replace("\r", string.Empty).Replace("\n", "\\n");
		}
	}
}
