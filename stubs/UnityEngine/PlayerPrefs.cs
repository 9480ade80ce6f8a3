// Stand-in for Unity's PlayerPrefs: string values kept in PlayerPrefs.json under Application.persistentDataPath.
// The file is read when the folder is first used (or changes) and written by Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object s_lock = new object();
		static Dictionary<string, string> s_values;
		static string s_folder;

		static string FilePath { get { return Path.Combine(s_folder, "PlayerPrefs.json"); } }

		// The values of the current persistentDataPath, read from its file the first time.
		static Dictionary<string, string> Values
		{
			get
			{
				string folder = Application.persistentDataPath;
				if (s_values == null || s_folder != folder)
				{
					s_folder = folder;
					s_values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return s_values;
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_lock)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock) { Values[key] = value; }
		}

		public static void DeleteKey(string key)
		{
			lock (s_lock) { Values.Remove(key); }
		}

		public static void Save()
		{
			lock (s_lock)
			{
				var values = Values;
				Directory.CreateDirectory(s_folder);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
			}
		}
	}
}
