// Stand-in for the Applilink ad SDK's UnityApplilinkPlugin and its enums, written from the game's callers.
// Each answer is the callback message the caller names, sent on the next frame to the object of that name:
// Initialize answers "success"; the recommend banner is off and its area shows nothing; the unread count is 0;
// an interstitial or the recommend list answers "opened" then "closed"; an interstitial movie "opened",
// "movieFinished" then "closed".
using Plugins;
using UnityEngine;

public static class UnityApplilinkPlugin
{
	public enum Env
	{
		Sandbox,
	}

	public enum AdModel
	{
		Sandbox,
		Production,
	}

	public enum AdVerticalAlign
	{
		Bottom,
	}

	public static void UnusedInStore() {}

	public static void Initialize(string appId, Env env, string gameObjectName, string methodName)
	{
		NativeCallbacks.PostMessage(gameObjectName, methodName, "success");
	}

	public static void Resume() {}

	public static void SetUserId(string userId) {}

	public static void IsEnableRecommendBanner(AdModel model, string gameObjectName, string methodName)
	{
		NativeCallbacks.PostMessage(gameObjectName, methodName, "off");
	}

	public static void OpenRecommendAdArea(AdModel model, string adsKey, int x, int y, int width, int height, AdVerticalAlign align, string gameObjectName, string methodName) {}

	public static void CloseRecommendAdArea() {}

	public static void SetRecommendAdAreaVisible(int visible) {}

	public static void GetRecommendUnreadCount(AdModel model, string adsKey, string gameObjectName, string methodName)
	{
		NativeCallbacks.PostMessage(gameObjectName, methodName, "success=0");
	}

	public static void OpenRecommendInterstitial(string adsKey, int x, int y, int width, AdVerticalAlign align, string gameObjectName, string methodName)
	{
		Debug.Log("Applilink: interstitial shown: " + adsKey);
		NativeCallbacks.PostMessage(gameObjectName, methodName, "opened");
		NativeCallbacks.PostMessage(gameObjectName, methodName, "closed");
	}

	public static void CloseRecommendInterstitial() {}

	public static void OpenRecommendInterstitialMovie(string adsKey, string gameObjectName, string methodName)
	{
		Debug.Log("Applilink: interstitial movie shown: " + adsKey);
		NativeCallbacks.PostMessage(gameObjectName, methodName, "opened");
		NativeCallbacks.PostMessage(gameObjectName, methodName, "movieFinished");
		NativeCallbacks.PostMessage(gameObjectName, methodName, "closed");
	}

	public static void OpenRecommendList(AdModel model, string adsKey, string gameObjectName, string methodName)
	{
		Debug.Log("Applilink: recommend list shown: " + adsKey);
		NativeCallbacks.PostMessage(gameObjectName, methodName, "opened");
		NativeCallbacks.PostMessage(gameObjectName, methodName, "closed");
	}
}
