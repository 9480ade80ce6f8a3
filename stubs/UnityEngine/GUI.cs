// Part of the stand-in for Unity: immediate-mode GUI. Nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static bool Button(Rect position, string text) { return false; }
	}
}
