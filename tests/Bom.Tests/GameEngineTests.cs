/*
 * Starts a game system named "Test" with a counting sequence and drives it frame by frame with
 * PlayerLoop. It checks three things: each frame reaches the sequence's update and GUI calls,
 * Escape reaches the engine's OnApplicationEscape, and ending the game stops the calls and removes
 * its object.
 */
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The engine on the game's top object runs the sequences from the frame loop until the game ends.
	[Collection("Engine")]
	public class GameEngineTests
	{
		class Game : UnityActionGame
		{
			public TestEngine Begin()
			{
				TestEngine engine = StartGameSystem<TestEngine>("Test");
				// StartGameSystem only creates the engine on the "Test" object. Startup must run
				// before the first frame, since it calls Initialize with the camera from
				// CreateGameCamera.
				engine.Startup(CreateGameCamera());
				return engine;
			}

			public void End() { EndGameSystem(); }
		}

		class TestEngine : GameEngine
		{
			public int escapes;

			public void Startup(Camera camera)
			{
				Initialize(gameObject, new CameraSetting(camera, null), new SystemSetting(true, true, false, false, 30), new GameCallback());
			}

			protected override void OnApplicationEscape() { ++escapes; }
		}

		class CountingSequence : Sequence
		{
			public int updates, fixedUpdates, guis;

			public override void OnUpdate() { ++updates; }
			public override void OnFixedUpdate() { ++fixedUpdates; }
			public override void OnGUI() { ++guis; }
		}

		[Fact]
		public void FramesDriveTheSequence_EscapeReachesTheEngine_EndStopsIt()
		{
			PlayerLoop.Reset();
			var game = new Game();
			TestEngine engine = game.Begin();
			var sequence = new CountingSequence();
			engine.GetSequenceManager().Add(sequence);

			PlayerLoop.RunFrame();
			PlayerLoop.RunFrame();
			Assert.Equal(2, sequence.updates);
			Assert.Equal(2, sequence.guis);
			Assert.True(sequence.fixedUpdates > 0);
			Assert.NotNull(GameObject.Find("Test/EventSystem"));

			PlayerLoop.KeyDown(KeyCode.Escape);
			PlayerLoop.RunFrame();
			Assert.Equal(1, engine.escapes);

			game.End();	// destroyed at the end of the next frame
			PlayerLoop.RunFrame();
			PlayerLoop.RunFrame();
			// Two frames, the Escape frame and the first frame after End make 4 updates. The
			// second frame after End adds none, because the object is gone by then.
			Assert.Equal(4, sequence.updates);
			Assert.Null(GameObject.Find("Test"));
			Assert.False(engine.GetEnable());
		}
	}
}
