/*
 * Keeps per-platform string settings from the server in two dictionaries, one for Android and one
 * for iOS. Each is filled from its own key on import and emptied in place on clear.
 */
namespace Bom
{
	using System.Collections.Generic;
	using System;

	[System.Serializable]
	public class AdConfig : ServerDataBase
	{
		public const string AppID = "app";
		public const string ADColony = "ad_colony";

		public Dictionary<string, string> android = new Dictionary<string, string> ();
		public Dictionary<string, string> ios = new Dictionary<string, string> ();

		protected override void ExecuteImportDictionary (Dictionary<string, object> dict)
		{
			TryImportStringDictionary (dict , "android" , ref android , true );
			TryImportStringDictionary (dict , "ios"     , ref ios , true );

			base.ExecuteImportDictionary (dict);
		}

		protected override void ExecuteClear ()
		{
			android.Clear();
			ios.Clear();

			base.ExecuteClear ();
		}
	}
}
