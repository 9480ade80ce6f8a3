/*
 * Checks SequenceManager's stack through LoggedSequence, which writes each lifecycle call with its
 * argument into one shared log. The expected log fixes the order of calls. The outgoing sequence
 * terminates before its replacement initializes. The parent is told to sleep before the child
 * initializes. On Remove, the parent returns after the child terminates.
 */
using System.Collections.Generic;
using LORBERIA;
using Xunit;

namespace Bom.Tests
{
	// The sequence stack: Add pushes (the parent sleeps), Change replaces the top, Remove pops (the parent returns).
	public class SequenceManagerTests
	{
		readonly List<string> m_log = new List<string>();

		/// <summary>
		/// ToString returns the name, so a null argument concatenates as nothing: the first Add
		/// logs "Home.OnInitialize()".
		/// </summary>
		class LoggedSequence : Sequence
		{
			readonly string m_name;
			readonly List<string> m_log;

			public LoggedSequence(string name, List<string> log) { m_name = name; m_log = log; }

			public override string ToString() { return m_name; }
			public override void OnInitialize(Sequence tPreSeq) { m_log.Add(m_name + ".OnInitialize(" + tPreSeq + ")"); }
			public override void OnSleep(Sequence tChildSeq) { m_log.Add(m_name + ".OnSleep(" + tChildSeq + ")"); }
			public override void OnReturn(Sequence tChildSeq) { m_log.Add(m_name + ".OnReturn(" + tChildSeq + ")"); }
			public override void OnTerminate() { m_log.Add(m_name + ".OnTerminate()"); }
			public override void OnUpdate() { m_log.Add(m_name + ".OnUpdate()"); }
			public override void OnParallelUpdate() { m_log.Add(m_name + ".OnParallelUpdate()"); }
		}

		[Fact]
		public void AddChangeRemove_CallTheEventsInOrder()
		{
			var manager = new SequenceManager();
			var home = new LoggedSequence("Home", m_log);
			var shop = new LoggedSequence("Shop", m_log);
			var gift = new LoggedSequence("Gift", m_log);

			Assert.True(manager.Add(home));
			Assert.True(manager.Add(shop));
			// Adding the instance already on top returns false and adds nothing to the log.
			Assert.False(manager.Add(shop));
			// Change replaces Shop with Gift, so Gift is initialized with Shop as its previous
			// sequence and Home is not woken.
			Assert.True(manager.Change(gift));
			Assert.True(manager.Remove());

			Assert.Equal(new[] {
				"Home.OnInitialize()", "Home.OnSleep(Shop)", "Shop.OnInitialize(Home)",
				"Shop.OnTerminate()", "Gift.OnInitialize(Shop)",
				"Gift.OnTerminate()", "Home.OnReturn(Gift)",
			}, m_log);
			Assert.Same(home, manager.GetNowSequence());
			Assert.Equal(1, manager.GetSequenceNum());
		}

		[Fact]
		public void UpdateSystem_UpdatesTheTopAndRunsEveryParallelUpdate()
		{
			var manager = new SequenceManager();
			manager.Add(new LoggedSequence("Home", m_log));
			manager.Add(new LoggedSequence("Popup", m_log));
			// The log is cleared to drop the Add calls, leaving only one update's calls.
			m_log.Clear();

			manager.UpdateSystem();

			// Only the top sequence gets OnUpdate. After that, every stacked sequence gets
			// OnParallelUpdate, from the bottom up.
			Assert.Equal(new[] { "Popup.OnUpdate()", "Home.OnParallelUpdate()", "Popup.OnParallelUpdate()" }, m_log);
		}
	}
}
