using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LORBERIA;
using MiniJSON;
using UnityEngine;
using Xunit;
using Host = Player.Host;

namespace Bom.Tests
{
	// The game run from GameMain through the host's frame loop, against the stand-in game server (GameServer.WebApi)
	// served on 127.0.0.1 by the test, with its own save data: the base of the tests that play a job from the start.
	[Collection("Engine")]
	public abstract class HostTestBase : IDisposable
	{
		protected readonly HttpListener m_listener;
		protected readonly GameServer.WebApi m_server;
		protected readonly Dictionary<string, Dictionary<string, object>> m_results = new Dictionary<string, Dictionary<string, object>>();
		protected readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "bom-host-" + Path.GetRandomFileName());
		protected Host m_host;
		int m_requests;		// the requests the server has taken
		int m_serving;		// of them, those not answered yet

		protected HostTestBase()
		{
			// a port the system has free; another process may take it before the listener does: then another one
			string url = null;
			for (int attempt = 1; m_listener == null; ++attempt)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				var listener = new HttpListener();
				listener.Prefixes.Add(url);
				try { listener.Start(); m_listener = listener; }
				catch (HttpListenerException) when (attempt < 10) { listener.Close(); }
			}
			m_server = new GameServer.WebApi(url);
			new Thread(Serve) { IsBackground = true }.Start();
			// the game reads BOM_WEB_API_URL once a process (BomWebApi's static constructor)
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", url);
			Garvetra.Wt.WebApiClientConfig.Url = url;
			Garvetra.Wt.WebApi.SessionID = string.Empty;
		}

		public virtual void Dispose()
		{
			Quit();
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", null);
			m_listener.Close();
		}

		// the game ends as at a quit, and the requests it still had on their way are answered (to no game) before the
		// next game starts or the server goes: a reply that came later would go to the next game (and set its session),
		// and a request that found no server would be retried and fail there
		void Quit()
		{
			if (m_host == null) { return; }
			m_host.Quit();
			m_host = null;
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			System.Diagnostics.Stopwatch quiet = System.Diagnostics.Stopwatch.StartNew();
			for (int requests = m_requests; quiet.ElapsedMilliseconds < 50 && watch.Elapsed.TotalSeconds < 10; Thread.Sleep(1))
			{
				if (requests != m_requests || m_serving > 0 || ThreadPool.PendingWorkItemCount > 0) { requests = m_requests; quiet.Restart(); }
			}
		}

		// the server's replies, the last "result" of each command kept
		void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = m_listener.GetContext();
					Interlocked.Increment(ref m_requests);
					Interlocked.Increment(ref m_serving);
					try { Answer(context); }
					finally { Interlocked.Decrement(ref m_serving); }
				}
			}
			catch (Exception) { }	// the listener was closed
		}

		void Answer(HttpListenerContext context)
		{
			if (context.Request.HttpMethod == "GET")
			{
				// the server's plain pages (terms, web views)
				string page = m_server.Page(context.Request.Url.AbsolutePath.TrimStart('/'));
				if (page == null) { context.Response.StatusCode = 404; }
				else { context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(page)); }
				context.Response.Close();
				return;
			}
			string request;
			using (var reader = new StreamReader(context.Request.InputStream)) { request = reader.ReadToEnd(); }
			string reply = m_server.Execute(request);
			var json = (Dictionary<string, object>)Json.Deserialize(reply);
			lock (m_results) { m_results[(string)json["commandName"]] = (Dictionary<string, object>)json["result"]; }
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		protected Dictionary<string, object> IssuedAuth(string command)
		{
			lock (m_results) { return (Dictionary<string, object>)m_results[command]["user_auth_data"]; }
		}

		// from GameMain, or given a start sequence name, from a test scene's TestGameStart
		protected void Boot(string startSequenceName = null)
		{
			Quit();
			PlayerLoop.Reset();
			Application.persistentDataPath = m_dataPath;
			SaveData.instance = null;
			ServerData.Instance.Clear();
			// as in a new process: the server data without the last run's listeners, the rewarded video without the
			// handlers that ADMobManager sets once a process
			typeof(ServerData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(ADMobManager).GetField("ms_bRewardBasedEventHandlerSet", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			foreach (FieldInfo handler in typeof(GoogleMobileAds.Api.RewardBasedVideoAd).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (typeof(Delegate).IsAssignableFrom(handler.FieldType)) { handler.SetValue(GoogleMobileAds.Api.RewardBasedVideoAd.Instance, null); }
			}
			// as a new process's UserAuthData does: the saved player
			SaveData saved = SaveData.Load();
			UserAuthData auth = ServerData.Instance.userAuthData;
			auth.token = saved.token;
			auth.playerId = saved.playerId;
			auth.password = saved.password;
			m_host = new Host(Host.FindAssets());
			m_host.Start(startSequenceName);
		}

		// frames until done (at most 120 s of game time, and 60 s of real time at the least: the web requests run in
		// real time, slower on a loaded machine)
		protected void RunUntil(Func<bool> done)
		{
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			for (int frame = 0; (frame < 3600 || watch.Elapsed.TotalSeconds < 60) && !done(); ++frame)
			{
				m_host.RunFrame();
				Thread.Sleep(1);
			}
			Assert.True(done());
		}

		protected void Tap(string path)
		{
			RunUntil(() => GameObject.Find(path) != null);
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }	// the screen's fade and locks end
			PlayerLoop.Tap(GameObject.Find(path));
		}

		protected static bool IsHome()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			return engine != null && engine.GetSequenceManager().GetNowSequence() is HomeSequence && GameObject.Find("UI.Home(Clone)") != null;
		}

		// the home's start-up popups closed as a player would, until the home has done its start-up work (or until
		// done): the unread news (a page each), the take-over notice, the bomber news
		protected void PassHomePopups(Func<bool> done = null)
		{
			string[] buttons = { "UI.InformationPopup(Clone)/button.Ok", "UI.TransitNoticePopup(Clone)/button.Ok", "UI.BomberNews(Clone)/button.back" };
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			FieldInfo tasks = typeof(HomeSequence).GetField("m_taskManager", BindingFlags.NonPublic | BindingFlags.Instance);
			Func<bool> homeDone = () => IsHome() && ((TaskManager)tasks.GetValue(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence())).IsEmpty();
			RunUntil(() => {
				GameObject button = null;
				foreach (string path in buttons) { button = button ?? GameObject.Find(path); }
				if (button != null && uiController.GetDecidedComponent() == null && !uiController.IsLockedAll())
				{
					PlayerLoop.Tap(button);
				}
				return done == null ? button == null && homeDone() : done();
			});
		}

		protected void FirstBootToHome()
		{
			Boot();
			Tap("UI.OkPopup(Clone)/button.Ok");
			Tap("button.AgreeTerms");
			Tap("UI.TermsAgreement(Clone)/button.Ok");
			Tap("UI.Story(Clone)/button.Skip");
			RunUntil(IsHome);
		}
	}
}
