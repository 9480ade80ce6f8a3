// Stand-in for Unity's Random: real random numbers (System.Random), min inclusive.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_random = new System.Random();

		/// <summary>An int from min up to, not including, max (min when max &lt;= min).</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) { return min; }
			lock (s_random) { return s_random.Next(min, max); }
		}

		/// <summary>A float from min to max.</summary>
		public static float Range(float min, float max)
		{
			lock (s_random) { return min + (float)s_random.NextDouble() * (max - min); }
		}
	}
}
