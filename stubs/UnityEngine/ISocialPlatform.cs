// Part of the stand-in for Unity: what a social platform offers through Social.
using System;

namespace UnityEngine
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ShowAchievementsUI();
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}
}
