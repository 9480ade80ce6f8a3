// Stand-in for the AppLovin plugin's static AppLovin class, written from the game's callers.
// A rewarded video loads on the next frame; shown, it reports on the next frame that it was displayed, approved and
// hidden. Each event is the message onAppLovinEventReceived sent to the listener object named by SetUnityAdListener.
using Plugins;
using UnityEngine;

public static class AppLovin
{
	static string s_listenerName;
	static bool s_rewardedReady;
	static bool s_showing;

	public static void SetVerboseLoggingOn(string verbose) {}

	public static void InitializeSdk() {}

	public static void SetUnityAdListener(string gameObjectName) { s_listenerName = gameObjectName; }

	public static void LoadRewardedInterstitial()
	{
		NativeCallbacks.Post(() =>
		{
			s_rewardedReady = true;
			Send("LOADEDREWARDED");
		});
	}

	public static bool IsIncentInterstitialReady() { return s_rewardedReady; }

	public static void ShowRewardedInterstitial()
	{
		if (!s_rewardedReady) return;
		s_rewardedReady = false;
		s_showing = true;
		Debug.Log("AppLovin: rewarded video shown");
		NativeCallbacks.Post(() =>
		{
			Send("DISPLAYEDREWARDED");
			Send("REWARDAPPROVEDINFO");
			s_showing = false;
			Send("HIDDENREWARDED");
		});
	}

	public static bool IsInterstitialShowing() { return s_showing; }

	public static bool IsPreloadedInterstitialVideo() { return false; }

	static void Send(string ev) { NativeCallbacks.Send(s_listenerName, "onAppLovinEventReceived", ev); }
}
