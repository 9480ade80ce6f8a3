using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The game's countdown: frame time counts toward the limit; an animated add spreads its time over 0.5 s.
	[Collection("Engine")]
	public class GameTimerTests
	{
		[Fact]
		public void CountsFrameTime_AddAnimationReachesTheLimit()
		{
			PlayerLoop.Reset();
			GameTimer timer = new GameObject("GameTimer").AddComponent<GameTimer>();
			timer.SetTimeLimit(2f);
			timer.StartTimer();

			for (int i = 0; i < 30; ++i) { PlayerLoop.RunFrame(); }
			Assert.Equal(1.0, timer.GetNowTime(), 2);
			Assert.Equal(1f, timer.GetRemainingTime(), 2);

			timer.AddTimerAnimation(1f);
			for (int i = 0; i < 8; ++i) { PlayerLoop.RunFrame(); }
			Assert.False(timer.IsTimeLimit());
			for (int i = 0; i < 10; ++i) { PlayerLoop.RunFrame(); }
			Assert.True(timer.IsTimeLimit());
			Assert.Equal(0f, timer.GetRemainingTime());
		}
	}
}
