/*
 * Tests a task manager that keeps one queue per category and, on each Execute call for a category,
 * runs only that queue's head task. Each task is a delegate that gets its id, its run number, the
 * seconds since it started and its parameter. Each test gets a new manager and log, and the
 * constructor first runs a 0.1 s frame so that each Execute adds 0.1 to a task's seconds. The
 * tests check finishing and removal, inserting ahead of the head, the four kinds of pause, local
 * data and lookups, and a queue that is over its limit.
 */
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The per-category cooperative task queue, driven by Time.deltaTime (a frame of 0.1 s).
	[Collection("Engine")]
	public class TaskManagerTests
	{
		readonly TaskManager m_tm = new TaskManager(10, 50, 1000);
		readonly List<string> m_log = new List<string>();

		/// <summary>
		/// GlobalPause is static and one test sets it, so it is cleared here to keep that state
		/// from reaching the next test.
		/// </summary>
		public TaskManagerTests() { PlayerLoop.RunFrame(0.1f); TaskManager.GlobalPause(false); }

		// A task that logs "name:execNum" and is done after `runs` executions.
		TaskManager.Task Logged(string name, int runs)
		{
			// n starts at 1, so with runs = 2 the task logs "A:1" and then "A:2" and returns true
			// on its second run.
			return (id, n, sec, p) => { m_log.Add(name + ":" + n); return n >= runs; };
		}

		void Run(int cat, int frames, bool removeFinished = true)
		{
			// Each Execute runs only the head of that one category, so queues in other categories
			// stay as they are.
			for (int i = 0; i < frames; i++) m_tm.Execute(cat, removeFinished);
		}

		[Fact]
		public void HeadRunsUntilTrueThenNextStarts_CategoriesIndependent()
		{
			m_tm.Add(0, Logged("A", 2));
			m_tm.Add(0, Logged("B", 1));
			m_tm.Add(1, Logged("X", 1));
			// Frame 1 logs A:1 and A stays; frame 2 logs A:2 and A finishes; frame 3 logs B:1 and
			// B finishes; frame 4 finds the queue empty. X in category 1 never runs, so the queue
			// is not yet empty overall.
			Run(0, 4);
			Assert.Equal(new[] { "A:1", "A:2", "B:1" }, m_log);
			Assert.True(m_tm.IsEmpty(0));
			Assert.False(m_tm.IsEmpty());
			Run(1, 1);
			Assert.True(m_tm.IsEmpty());
		}

		[Fact]
		public void ExecNumFromOneAndSecondsSinceStart()
		{
			var seen = new List<float>();
			TaskManager.ID id = m_tm.Add(0, (t, n, sec, p) => { seen.Add(sec); return false; });
			Run(0, 3);
			// The seconds are 0 on a task's first run and grow by 0.1 each frame after that.
			// Rounding to 3 places hides float drift such as 0.20000002.
			Assert.Equal(new[] { 0f, 0.1f, 0.2f }, seen.ConvertAll(s => (float)System.Math.Round(s, 3)));
			Assert.Equal(0.2f, m_tm.GetTaskTime(id), 3);
		}

		[Fact]
		public void ExecuteFalse_KeepsTaskUntilItRemovesItself()
		{
			// With removeFinished false, returning true does not remove A, so A stays at the head
			// until its own Remove call on run 3 lets B run on frame 4.
			m_tm.Add(0, (t, n, sec, p) => { m_log.Add("A:" + n); if (n == 3) m_tm.Remove(t); return true; });
			m_tm.Add(0, Logged("B", 1));
			Run(0, 4, false);
			Assert.Equal(new[] { "A:1", "A:2", "A:3", "B:1" }, m_log);
		}

		[Fact]
		public void RemovingRunningTaskFromInside_LeavesTheRest()
		{
			m_tm.Add(0, (t, n, sec, p) => { m_tm.Remove(t); return true; });
			m_tm.Add(0, Logged("B", 2));
			m_tm.Add(1, (t, n, sec, p) => { m_tm.RemoveAll(); m_tm.Add(2, Logged("C", 1)); return true; });
			// In frame 1 the first task removes itself and returns true, and B is left queued. In
			// frame 2 B logs B:1. Category 1's task then clears every queue, including B and
			// itself, before adding C, which runs alone in category 2.
			Run(0, 2);
			Run(1, 1);
			Run(2, 1);
			Assert.Equal(new[] { "B:1", "C:1" }, m_log);
			Assert.True(m_tm.IsEmpty());
		}

		[Fact]
		public void InsertAtZeroInterrupts_AddNextKeepsCallOrderAfterHead()
		{
			m_tm.Add(0, Logged("A", 2));
			m_tm.Add(0, Logged("Z", 1));
			Run(0, 1);
			m_tm.Insert(0, 0, Logged("I", 1));
			m_tm.AddNext(0, Logged("N1", 1));
			m_tm.AddNext(0, Logged("N2", 1));
			Run(0, 6);
			// I interrupts A; N1, N2 follow the head (I) in call order; then A resumes at its second run.
			Assert.Equal(new[] { "A:1", "I:1", "N1:1", "N2:1", "A:2", "Z:1" }, m_log);
		}

		[Fact]
		public void TaskFinishingAfterAnInsertBeforeIt_RemovesOnlyItself()
		{
			m_tm.Add(0, (t, n, sec, p) => { m_tm.Insert(0, 0, Logged("I", 1)); return true; });
			Run(0, 2);
			Assert.Equal(new[] { "I:1" }, m_log);
			Assert.True(m_tm.IsEmpty(0));
		}

		[Fact]
		public void Pause_TaskCategoryManagerAndGlobal_StallWithoutTime()
		{
			TaskManager.ID a = m_tm.Add(0, Logged("A", 9));
			m_tm.Add(0, Logged("B", 1));
			m_tm.Pause(a);
			Run(0, 2);
			// A is the head and paused, so B behind it does not run either.
			Assert.Empty(m_log);
			m_tm.Pause(a, false);
			m_tm.PauseCategory(0, true);
			Run(0, 1);
			m_tm.PauseCategory(0, false);
			m_tm.PauseAll(true);
			Run(0, 1);
			m_tm.PauseAll(false);
			TaskManager.GlobalPause(true);
			Run(0, 1);
			TaskManager.GlobalPause(false);
			Assert.Empty(m_log);
			Run(0, 1);
			Assert.Equal(new[] { "A:1" }, m_log);
			// A's run after all the pauses is its first, and its time is still 0 because paused
			// frames add no time.
			Assert.Equal(0f, m_tm.GetTaskTime(a));
		}

		[Fact]
		public void LocalDataParamAndLookups()
		{
			TaskManager.Task wait = (t, n, sec, p) =>
			{
				// The limit is set on the first run as twice the parameter. For first, 0.1 gives
				// 0.2, so it finishes on its third frame (seconds 0, 0.1, 0.2). For second, the
				// limit is 10.
				if (n == 1) m_tm.SetLocalData(t, (float)p * 2);
				return sec >= (float)m_tm.GetLocalData(t);
			};
			TaskManager.ID first = m_tm.Add(0, wait, 0.1f);
			TaskManager.ID second = m_tm.Add(0, wait, 5f);
			Assert.True(m_tm.IsTaskType(0, wait));
			// The index counts only tasks with this delegate, so 1 is the second wait task and 2
			// matches nothing.
			Assert.Same(second, m_tm.GetTaskId(0, wait, 1));
			Assert.Null(m_tm.GetTaskId(0, wait, 2));
			Assert.Equal(5f, m_tm.GetParam(second));
			Assert.Equal(1, m_tm.GetTaskIndex(second));
			Run(0, 3);
			Assert.Equal(-1, m_tm.GetTaskIndex(first));
			Assert.Equal(0, m_tm.GetTaskIndex(second));
			m_tm.RemoveCategoryTask(0, wait);
			Assert.True(m_tm.IsEmpty(0));
			Assert.False(m_tm.IsTaskType(0, wait));
		}

		[Fact]
		public void AddWithExecute_RunsAtOnceOnlyAsHead_AndOverTheMaxFails()
		{
			// A is the head, so it runs at once and finishes. B then becomes the head, runs once
			// and stays. C is queued behind B, so it does not run.
			m_tm.Add(0, Logged("A", 1), null, true);
			m_tm.Add(0, Logged("B", 2), null, true);
			m_tm.Add(0, Logged("C", 1), null, true);
			Assert.Equal(new[] { "A:1", "B:1" }, m_log);
			var small = new TaskManager(1, 1, 1);
			Assert.NotNull(small.Add(5, Logged("D", 1)));
			Assert.Null(small.Add(5, Logged("E", 1)));
		}
	}
}
