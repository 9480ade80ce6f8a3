// Stand-in for Unity's Time: the host's frame loop advances it.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime;
		public static float time;
		public static int frameCount;
	}
}
