using System.IO;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	public class TestSaveData : SaveDataBase<TestSaveData, TestSaveData.SaveProfile>
	{
		public string token = string.Empty;

		public class SaveProfile : SaveProfileBase
		{
			public SaveProfile() { prefsKey = "TestSaveData"; }
		}
	}

	// Save data kept in PlayerPrefs, in a file under Application.persistentDataPath.
	[Collection("Engine")]
	public class SaveDataBaseTests
	{
		static string NewFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "bom-save-" + Path.GetRandomFileName());
			Directory.CreateDirectory(path);
			return path;
		}

		[Fact]
		public void SaveIsReadBackAfterARestart()
		{
			string folder = NewFolder();
			Application.persistentDataPath = folder;
			// Clearing the static instance makes Instance load from the current persistentDataPath
			// instead of returning the cached object.
			TestSaveData.instance = null;
			var save = TestSaveData.Instance;
			save.token = "token-1";
			save.Save();

			// another player's folder holds nothing
			Application.persistentDataPath = NewFolder();
			// Load reads from the folder set now, and a new folder has no file, so token keeps its
			// empty default.
			Assert.Equal(string.Empty, TestSaveData.Load().token);

			// the first folder again, as after a restart
			Application.persistentDataPath = folder;
			TestSaveData.instance = null;
			Assert.Equal("token-1", TestSaveData.Instance.token);
		}
	}
}
