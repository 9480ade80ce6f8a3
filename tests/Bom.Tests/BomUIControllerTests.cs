/*
 * Exercises the BomUIController that a fresh engine creates, with an empty BomSequenceBase as its
 * sequence. The first test walks through each lock source in turn: fade, loading and a pair of
 * escape locks tied to objects. It checks IsLocked, IsLockedAll and IsLockedExcludes after each
 * step. The second test queues text, an input wait and a flush in the message window and reads the
 * shown text as frames pass.
 */
using System;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The game's UI controller, run by the engine each frame: what locks the back key, and the message window's queue.
	[Collection("Engine")]
	public class BomUIControllerTests : IDisposable
	{
		/// <summary>
		/// The field initializer runs before the constructor body, so the engine exists when the
		/// constructor asks it for the UI controller.
		/// </summary>
		readonly BomEngineFixture m_engine = new BomEngineFixture(new BomSequenceBase());
		readonly BomUIController m_ui;

		public BomUIControllerTests() { m_ui = m_engine.engine.GetUIController(); }

		public void Dispose() { m_engine.Dispose(); }

		[Fact]
		public void Locks_FadeBlindLoadingAndTheObjectsSet()
		{
			Assert.False(m_ui.IsLockedAll());

			m_ui.StartFadeOut(0.3f, null);
			Assert.True(m_ui.IsLocked(BomUIController.Lock.Fade));
			Assert.False(m_ui.IsLocked(BomUIController.Lock.Blind));
			Assert.True(m_ui.IsLockedAll());
			// Excluding Fade leaves nothing locked, so the fade-out sets only the Fade lock.
			Assert.False(m_ui.IsLockedExcludes(BomUIController.Lock.Fade));
			m_engine.RunFor(0.4f);
			m_ui.EndFadeOut(0.3f, null);
			m_engine.RunFor(0.2f);
			// The lock outlasts the 0.3 s fade-in until the screen is fully open; the next 0.2 s
			// (0.4 s in all) releases it.
			Assert.True(m_ui.IsLockedAll());	// until it has opened
			m_engine.RunFor(0.2f);
			Assert.False(m_ui.IsLockedAll());

			bool loading = true;
			// Loading stays locked while the callback returns true; one frame after it returns
			// false the lock is gone.
			m_ui.StartLoading(() => loading);
			Assert.True(m_ui.IsLockedExcludes(BomUIController.Lock.Fade, BomUIController.Lock.Blind));
			loading = false;
			m_engine.RunFor(0.1f);
			Assert.False(m_ui.IsLockedAll());

			var pause = new GameObject("Pause");
			var button = new GameObject("button.Pause");
			// The last argument chooses which state locks: false locks while the object is active,
			// true locks while it is inactive.
			m_ui.SetLock(BomUIController.Lock.Escape, pause, false);			// locked while shown
			m_ui.SetLock(BomUIController.Lock.EscapeButton, button, true);	// locked while hidden
			Assert.True(m_ui.IsLocked(BomUIController.Lock.Escape));
			Assert.False(m_ui.IsLocked(BomUIController.Lock.EscapeButton));
			pause.SetActive(false);
			button.SetActive(false);
			Assert.False(m_ui.IsLocked(BomUIController.Lock.Escape));
			// Once both objects are hidden, the escape lock is free and the escape-button lock
			// takes hold; excluding it leaves no lock.
			Assert.True(m_ui.IsLockedAll());
			Assert.False(m_ui.IsLockedExcludes(BomUIController.Lock.EscapeButton));
		}

		[Fact]
		public void Message_ShowsTextInOrder_WaitsForInput_FlushClears()
		{
			int waited = 0;
			m_ui.BeginMessage(BomUIController.MessageType.Long);
			m_ui.AddMessage("Hello");
			m_ui.AddMessage(", bomber");
			m_ui.AddMessageWaitInput(p => ++waited);
			m_ui.AddMessageFlush();
			m_ui.AddMessage("Go!");
			// The text component of the long message window, found under the controller's top
			// object by its clone path.
			UIComponent text = m_ui.GetTopGameObject().transform.Find("UI.Message(Clone)/window.Long/text.Message").GetComponent<UIComponent>();

			// The window shows the two added texts joined and stops at the input wait, without
			// calling its callback yet.
			m_engine.RunFor(0.5f);
			Assert.Equal("Hello, bomber", text.GetText());
			Assert.True(m_ui.IsMessageWaitInput());
			Assert.False(m_ui.IsMessageEnd());
			Assert.Equal(0, waited);

			// The input lets the queue go on. The callback runs once, and the flush clears the
			// window before "Go!" is shown.
			m_ui.OnMessageInput(null);
			m_engine.RunFor(0.1f);
			Assert.Equal(1, waited);
			Assert.Equal("Go!", text.GetText());
			Assert.True(m_ui.IsMessageEnd());
			Assert.False(m_ui.IsMessageWaitInput());
		}
	}
}
