// Stand-in for the Google Play Games plugin (PlayGamesClientConfiguration, PlayGamesPlatform), written from the
// game's callers. Activate makes it Social.Active; the player is never signed in: Authenticate and ReportProgress
// answer false on the next frame, and the achievements screen is not shown.
using System;
using GooglePlayGames.BasicApi;
using Plugins;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;

		readonly LocalUser m_localUser = new LocalUser();

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			s_instance = new PlayGamesPlatform();
		}

		public static void Activate()
		{
			if (s_instance == null)
			{
				s_instance = new PlayGamesPlatform();
			}
			Social.Active = s_instance;
		}

		public ILocalUser localUser { get { return m_localUser; } }

		public void SignOut() {}

		public void ShowAchievementsUI() {}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null) NativeCallbacks.Post(() => callback(false));
		}

		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("PlayGamesPlatform: not signed in");
				if (callback != null) NativeCallbacks.Post(() => callback(false));
			}
		}
	}
}
