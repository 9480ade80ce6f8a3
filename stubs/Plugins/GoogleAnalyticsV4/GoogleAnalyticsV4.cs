// Stand-in for the Google Analytics plugin's GoogleAnalyticsV4 component, written from the game's callers.
// It sends and records nothing: each call writes one log line.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public string bundleVersion;

	public void StartSession() { Debug.Log("GoogleAnalyticsV4: StartSession " + bundleVersion); }

	public void StopSession() { Debug.Log("GoogleAnalyticsV4: StopSession"); }

	public void SetUserIDOverride(string userId) { Debug.Log("GoogleAnalyticsV4: SetUserIDOverride " + userId); }

	public void DispatchHits() { Debug.Log("GoogleAnalyticsV4: DispatchHits"); }

	public void LogScreen(string title) { Debug.Log("GoogleAnalyticsV4: LogScreen " + title); }

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GoogleAnalyticsV4: LogEvent " + eventCategory + " " + eventAction + " " + eventLabel + " " + value);
	}
}
