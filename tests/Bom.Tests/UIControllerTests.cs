/*
 * Wires an event manager, which reads touches through a camera, to a UI controller and checks when
 * a tapped button fires its decide event. RunFor steps the player loop, then the event manager,
 * then the controller, once per frame.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// A tapped button decides after 0.3 s, and the controller takes no other decision until 1 s later.
	[Collection("Engine")]
	public class UIControllerTests
	{
		readonly UIEventManager m_events = new UIEventManager();
		readonly UIController m_controller = new UIController();

		public UIControllerTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
			m_events.Initialize(new GameObject("Camera").AddComponent<Camera>());
			m_controller.Initialize(m_events, new ResourceManager(), new LanguageManager(), null);
		}

		void RunFor(float seconds)
		{
			// Subtracting 0.001 keeps float error in t from adding an extra frame.
			for (float t = 0f; t < seconds - 0.001f; t += PlayerLoop.DefaultFrameTime)
			{
				PlayerLoop.RunFrame();
				m_events.UpdateSystem();
				m_controller.UpdateSystem();
			}
		}

		[Fact]
		public void Tap_DecidesAfterTheActionTime_AndIgnoresTapsUntilRestored()
		{
			UIComponent canvas = m_controller.Instantiate("UI/UI.Test");
			GameObject button = canvas.GetUIComponent("button.Start").gameObject;
			int decided = 0;
			canvas.GetUIComponent("button.Start").AddDecideEventListener(data => ++decided);
			RunFor(1.5f);	// appeared (an appearing canvas clears the decision)

			PlayerLoop.Tap(button);
			m_events.UpdateSystem();
			Assert.True(m_events.HasInput());
			// At 0.2 s after the tap nothing has fired, and by 0.4 s the 0.3 s action time has
			// passed and the decide event has fired once.
			RunFor(0.2f);
			Assert.Equal(0, decided);
			RunFor(0.2f);
			Assert.Equal(1, decided);

			PlayerLoop.Tap(button);
			// A second tap during the 1 s after the decision is ignored. A third tap after that
			// decides again 0.3 s later.
			RunFor(1f);
			Assert.Equal(1, decided);

			PlayerLoop.Tap(button);
			RunFor(0.4f);
			Assert.Equal(2, decided);
		}
	}
}
