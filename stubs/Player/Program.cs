// Stand-in for the Unity player: the program. Frames run at 30 a second in real time; a reader thread queues the
// lines of standard input, and the frame loop takes them between frames (none while a wait runs). The game's log
// (Debug) is on standard output. The end of input, the quit command or Application.Quit ends the program.
// Usage: Player [START_SEQUENCE]   (a sequence name, e.g. DebugMenuSequence: the test scene's start instead of GameMain)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Player
{
	static class Program
	{
		static int Main(string[] args)
		{
			// null: the end of input
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				do
				{
					line = Console.In.ReadLine();
					lines.Enqueue(line);
				} while (line != null);
			});
			reader.IsBackground = true;
			reader.Start();

			Host host = new Host(Host.FindAssets());
			host.Start(args.Length > 0 ? args[0] : null);

			Stopwatch clock = Stopwatch.StartNew();
			double frameMs = PlayerLoop.DefaultFrameTime * 1000.0;
			double next = 0.0;
			while (true)
			{
				string command;
				bool ended = false;
				while (!host.waiting && !host.quitRequested && !ended && lines.TryDequeue(out command))
				{
					if (command == null) { ended = true; }
					else { host.Command(command); }
				}
				if (ended || host.quitRequested) { break; }

				host.RunFrame();

				next += frameMs;
				double late = clock.Elapsed.TotalMilliseconds - next;
				if (late < 0) { Thread.Sleep(TimeSpan.FromMilliseconds(-late)); }
				else if (late > frameMs * 10) { next = clock.Elapsed.TotalMilliseconds; }
			}
			host.Quit();
			return 0;
		}
	}
}
