// Stand-in for Unity's Random: real random numbers (System.Random), min inclusive. PlayerLoop.Reset starts them
// again from one seed, so that each run after a reset draws the same numbers (the soft blocks, where the characters
// pop, how they walk); under this seed the pops of stages 5 and 9 put no enemy on the player's cell.
namespace UnityEngine
{
	public static class Random
	{
		const int RESET_SEED = 2;

		static readonly object s_lock = new object();
		static System.Random s_random = new System.Random();

		/// <summary>An int from min up to, not including, max (min when max &lt;= min).</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) { return min; }
			lock (s_lock) { return s_random.Next(min, max); }
		}

		/// <summary>A float from min to max.</summary>
		public static float Range(float min, float max)
		{
			lock (s_lock) { return min + (float)s_random.NextDouble() * (max - min); }
		}

		internal static void Reset()
		{
			lock (s_lock) { s_random = new System.Random(RESET_SEED); }
		}
	}
}
