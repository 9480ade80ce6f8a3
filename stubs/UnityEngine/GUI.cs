// Part of the stand-in for Unity: immediate-mode GUI. Nothing is drawn; a button is pressed when mouse button 0 (or
// touch 0) is let go inside it, in GUI coordinates (y down from the top of the screen). The buttons of the last OnGUI
// pass are kept for the host (PlayerLoop.GuiButtons).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		internal static readonly List<KeyValuePair<Rect, string>> s_buttons = new List<KeyValuePair<Rect, string>>();

		public static Color color { get; set; } = Color.white;

		public static bool Button(Rect position, string text)
		{
			s_buttons.Add(new KeyValuePair<Rect, string>(position, text));
			Vector3 mouse = Input.mousePosition;
			return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
		}
	}
}
