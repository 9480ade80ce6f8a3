/*
 * Starts the game engine for a test on a fresh player loop and runs it frame by frame. The
 * constructor resets the loop, points assets at the TestAssets folder and save data at a temporary
 * directory, starts the engine with the given sequence and runs one frame so its startup has taken
 * effect. RunFor then advances whole frames, and Dispose shuts the engine and the game system down
 * before one last frame.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;

namespace Bom.Tests
{
	// The game's engine started as GameMain starts it, with a test sequence at the bottom; frames of 1/30 s.
	public sealed class BomEngineFixture : IDisposable
	{
		class Game : UnityActionGame
		{
			public BomGameEngine Begin(Sequence start)
			{
				BomGameEngine engine = StartGameSystem<BomGameEngine>(BomType.GAME_TITLE.TEST);
				engine.Startup(start, new BomGameParam(), GetTopGameObject(), CreateGameCamera(), null);
				return engine;
			}

			public void End() { EndGameSystem(); }
		}

		/// <summary>
		/// The field is static, so every fixture in the test process shares one temporary
		/// directory.
		/// </summary>
		static readonly string s_dataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bom-" + Path.GetRandomFileName())).FullName;
		readonly Game m_game = new Game();
		public readonly BomGameEngine engine;

		public BomEngineFixture(Sequence start)
		{
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
			Application.persistentDataPath = s_dataPath;
			engine = m_game.Begin(start);
			PlayerLoop.RunFrame();
		}

		public void RunFor(float seconds)
		{
			// The 0.001 margin stops float drift from adding a frame. RunFor(0.5f) at 1/30 s runs
			// frames 0 to 14 (15 frames), and stops at t = 15/30 even if that sum lands just under
			// 0.5.
			for (float t = 0f; t < seconds - 0.001f; t += PlayerLoop.DefaultFrameTime)
			{
				PlayerLoop.RunFrame();
			}
		}

		public void Dispose()
		{
			engine.Shutdown();
			m_game.End();
			PlayerLoop.RunFrame();
		}
	}
}
