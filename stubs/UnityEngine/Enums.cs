// Part of the stand-in for Unity: the enums the project names (only the members it uses).
namespace UnityEngine
{
	/// <summary>
	/// In this stub the members are numbered 0, 1, 2 in order. Unity's values differ (Escape is 27
	/// there), so casts between ints and keys don't match.
	/// </summary>
	public enum KeyCode
	{
		None,
		Escape,
		UpArrow,
		DownArrow,
		RightArrow,
		LeftArrow,
		Menu,
		JoystickButton0,
		JoystickButton1,
		JoystickButton2,
		JoystickButton3,
		JoystickButton4,
		JoystickButton5,
		JoystickButton13,
		JoystickButton14,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public enum SystemLanguage
	{
		English,
		Japanese,
		Unknown,
	}

	public enum RuntimePlatform
	{
		WindowsPlayer,
		WindowsWebPlayer,
		OSXPlayer,
		OSXWebPlayer,
		LinuxPlayer,
		Android,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork,
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	public enum CameraClearFlags
	{
		SolidColor,
		Nothing,
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
	}

	public enum TextAnchor
	{
		UpperCenter,
		MiddleCenter,
	}

	public enum PrimitiveType
	{
		Sphere,
		Quad,
	}

	public enum FilterMode
	{
		Point,
	}

	public enum RenderTextureFormat
	{
		ARGB32,
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}
}
