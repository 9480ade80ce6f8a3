/*
 * Drives BomSequenceBase's wait, count-up and blind tasks through a subclass whose OnUpdate runs
 * its own task manager, so every engine frame steps them. Each helper queues its task on channel 0
 * and then a marker task that logs a name. The log shows the order and the moment each task ended.
 * The tests advance time with the fixture and check the log and the count-up values between steps.
 */
using System;
using System.Collections.Generic;
using LORBERIA;
using Xunit;

namespace Bom.Tests
{
	// The waits, count-ups and blind of the game's sequence base, run from the sequence's own task manager as the screens run them.
	[Collection("Engine")]
	public class BomSequenceBaseTests : IDisposable
	{
		class TaskSequence : BomSequenceBase
		{
			public readonly TaskManager tasks = new TaskManager();
			public readonly List<string> log = new List<string>();

			/// <summary>
			/// The engine calls OnUpdate once per frame, and tasks advance only through this call.
			/// </summary>
			public override void OnUpdate() { tasks.Execute(0); }

			public void Wait(float seconds, string then) { tasks.Add(0, Task_Wait, seconds); Mark(then); }
			/// <summary>
			/// The stop task is queued ahead of the wait on the same channel, which is what lets
			/// Cancel end the wait early.
			/// </summary>
			public void CancellableWait(float seconds, string then) { tasks.Add(0, Task_CancelStop); tasks.Add(0, Task_CancellableWait, seconds); Mark(then); }
			public void CountUp(CountUpInfo info, string then) { tasks.Add(0, Task_CancelStop); tasks.Add(0, Task_CountUp, info); Mark(then); }
			public void Cancel() { CancelTaskWait(); }

			/// <summary>
			/// The marker returns true, so it logs once and is done; the tests' exact single-entry
			/// logs rely on that.
			/// </summary>
			void Mark(string name) { tasks.Add(0, (id, n, sec, p) => { log.Add(name); return true; }); }
		}

		readonly TaskSequence m_sequence = new TaskSequence();
		readonly BomEngineFixture m_engine;

		public BomSequenceBaseTests() { m_engine = new BomEngineFixture(m_sequence); }

		public void Dispose() { m_engine.Dispose(); }

		[Fact]
		public void Wait_TakesTheSecondsGiven_CancellableWaitEndsOnCancel()
		{
			m_sequence.Wait(0.5f, "waited");
			// 0.4 s is 12 frames, short of the 0.5 s wait; the next 0.2 s takes the total to 0.6
			// s, past it.
			m_engine.RunFor(0.4f);
			Assert.Empty(m_sequence.log);
			m_engine.RunFor(0.2f);
			Assert.Equal(new[] { "waited" }, m_sequence.log);

			m_sequence.CancellableWait(10f, "cancelled");
			// After 1 s of a 10 s wait nothing has been logged; the cancel then ends it within the
			// next 0.1 s.
			m_engine.RunFor(1f);
			m_sequence.Cancel();
			m_engine.RunFor(0.1f);
			Assert.Equal(new[] { "waited", "cancelled" }, m_sequence.log);
		}

		[Fact]
		public void CountUp_CountsOverItsTime_AndJumpsToTheEndOnCancel()
		{
			var info = new BomSequenceBase.CountUpInfo { start = 100, end = 200, countTime = 1f };
			m_sequence.CountUp(info, "counted");
			// Halfway through a 1 s count from 100 to 200 the value is about 150; the range allows
			// for frame rounding.
			m_engine.RunFor(0.5f);
			Assert.InRange(info.current, 140, 160);
			m_engine.RunFor(0.6f);
			Assert.Equal(200, info.current);
			Assert.Equal(new[] { "counted" }, m_sequence.log);

			var second = new BomSequenceBase.CountUpInfo { start = 0, end = 50, countTime = 10f };
			m_sequence.CountUp(second, "jumped");
			m_engine.RunFor(0.2f);
			// 0.2 s of a 10 s count over 0 to 50 is about 1.
			Assert.InRange(second.current, 0, 2);
			m_sequence.Cancel();
			m_engine.RunFor(0.1f);
			Assert.Equal(50, second.current);
			Assert.Equal(new[] { "counted", "jumped" }, m_sequence.log);
		}

		[Fact]
		public void StartBlind_CallsBackWhenTheBlindHasClosed()
		{
			BomUIController ui = m_engine.engine.GetUIController();
			int closed = 0;
			// The blind lock is set at once. The callback fires between 0.2 s and 0.4 s for a 0.3
			// s blind, and the screen then stays blinded.
			m_sequence.StartBlind(0.3f, () => ++closed);
			Assert.True(ui.IsLocked(BomUIController.Lock.Blind));
			m_engine.RunFor(0.2f);
			Assert.Equal(0, closed);
			m_engine.RunFor(0.2f);
			Assert.Equal(1, closed);
			Assert.False(ui.IsNotBlinded());
		}
	}
}
