using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LORBERIA;
using UnityEngine;
using Xunit;
using Host = Player.Host;

namespace Bom.Tests
{
	// The host starts GameMain: boot, logo, then the title screen with the buttons of a first or a later boot.
	// No game server: the logo's system.GetSystemInfo fails, and the logo goes on to the title all the same.
	[Collection("Engine")]
	public class TitleTests
	{
		Host m_host;

		void Boot(string playerId)
		{
			// Each boot starts from a fresh temp directory, so no save data left by an earlier
			// test is found and the first boot really is a first boot.
			PlayerLoop.Reset();
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "bom-title-" + Path.GetRandomFileName());
			// The save data held in memory is dropped too, so nothing from an earlier boot carries
			// over.
			SaveData.instance = null;
			ServerData.Instance.Clear();
			if (playerId != null) {
				// as a sign-in does: the server's user_auth_data is kept in the save data
				ServerData.Instance.userAuthData.ImportDictionary(new Dictionary<string, object> { { "player_id", playerId } });
			}
			m_host = new Host(Host.FindAssets());
			m_host.Start();
		}

		// frames until done (at most 60 s of game time; the web request, which fails after two retries 0.5 s apart,
		// runs in real time)
		void RunUntil(Func<bool> done)
		{
			for (int frame = 0; frame < 1800 && !done(); ++frame) {
				m_host.RunFrame();
				Thread.Sleep(2);
			}
			// Checked once more after the loop, so running out of frames fails the test.
			Assert.True(done());
		}

		void RunFor(float seconds)
		{
			for (float t = 0f; t < seconds; t += PlayerLoop.DefaultFrameTime) { m_host.RunFrame(); }
		}

		static bool IsTitle()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			return engine != null && engine.GetSequenceManager().GetNowSequence() is TitleSequence;
		}

		static bool Shown(string name)
		{
			return GameObject.Find(name) != null;
		}

		[Fact]
		public void FirstBoot_ParentalConsentThenTitle_WithAgreeTermsAndTakeOver()
		{
			Boot(null);
			RunUntil(() => Shown("UI.OkPopup(Clone)/button.Ok"));
			// Until the popup's OK is tapped the boot does not reach the title.
			Assert.False(IsTitle());
			// A canvas that is still appearing clears a decision, so the popup gets a second to
			// appear before the tap.
			RunFor(1f);
			PlayerLoop.Tap(GameObject.Find("UI.OkPopup(Clone)/button.Ok"));
			RunUntil(IsTitle);

			Assert.True(Shown("button.AgreeTerms"));
			Assert.True(Shown("button.TakeOverData"));
			Assert.False(Shown("button.Start"));
			Assert.False(Shown("button.ClearCache"));
			m_host.Quit();
		}

		[Fact]
		public void LaterBoot_TitleWithStartAndClearCache_ClearCachePopupCancels()
		{
			Boot("1001");
			// The player id is in the save data before the host runs its first frame.
			Assert.Equal("1001", SaveData.Load().playerId);
			RunUntil(IsTitle);

			Assert.True(Shown("button.Start"));
			Assert.True(Shown("button.ClearCache"));
			Assert.False(Shown("button.AgreeTerms"));
			Assert.False(Shown("button.TakeOverData"));
			Assert.Equal("ID:1001", GameObject.Find("text.UserId").GetComponent<UnityEngine.UI.Text>().text);

			// Lets the title finish appearing, for the same reason as above.
			RunFor(1f);
			PlayerLoop.Tap(GameObject.Find("button.ClearCache"));
			RunFor(1f);
			Assert.True(Shown("UI.DeleteCachePopup(Clone)/button.Cancel"));
			PlayerLoop.Tap(GameObject.Find("UI.DeleteCachePopup(Clone)/button.Cancel"));
			RunFor(1f);
			Assert.False(Shown("UI.DeleteCachePopup(Clone)"));
			Assert.True(IsTitle());
			m_host.Quit();
		}
	}
}
