// Stand-in for the SmartBeat crash-reporting SDK (SmartBeatBehaviour, SmartBeat.setUserId), written from the game's
// callers. It reports and records nothing beyond a log line.
using UnityEngine;

namespace SmartBeat
{
	public class SmartBeatBehaviour : MonoBehaviour
	{
	}

	public static class SmartBeat
	{
		public static void setUserId(string userId) { Debug.Log("SmartBeat: setUserId " + userId); }
	}
}
