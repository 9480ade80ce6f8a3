// Stand-in for Unity's Application: answers as a desktop player.
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_persistentDataPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Raised by Debug.Log*.</summary>
		public static event LogCallback logMessageReceived;

		/// <summary>A folder for save data (BOM_DATA_PATH, else ~/.bom).</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string path = System.Environment.GetEnvironmentVariable("BOM_DATA_PATH");
					if (string.IsNullOrEmpty(path)) path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".bom");
					Directory.CreateDirectory(path);
					s_persistentDataPath = path;
				}
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isEditor { get { return false; } }
		/// <summary>The player's version: the stand-in's own, 1.0.</summary>
		public static string version { get { return "1.0"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		/// <summary>From the host's UI culture: Japanese, English, else Unknown.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
				case "ja": return SystemLanguage.Japanese;
				case "en": return SystemLanguage.English;
				}
				return SystemLanguage.Unknown;
			}
		}

		/// <summary>Opens nothing: logs the URL.</summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Asks the host to stop (PlayerLoop.quitRequested).</summary>
		public static void Quit() { PlayerLoop.quitRequested = true; }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null) { callback(condition, stackTrace, type); }
		}
	}
}
