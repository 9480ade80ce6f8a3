// Stand-in for Unity's Application: answers as a desktop player.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_persistentDataPath;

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
	}
}
