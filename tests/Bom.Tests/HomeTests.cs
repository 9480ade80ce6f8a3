using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Host = Player.Host;

namespace Bom.Tests
{
	// The two ways from GameMain to the home screen, through the host's frame loop, against the stand-in game server
	// (GameServer.WebApi) served on 127.0.0.1 by the test: a first boot (agree to the terms, registration, the story,
	// home) and a later boot (start, sign in, home); and the take-over's error popup for a wrong password.
	[Collection("Engine")]
	public class HomeTests : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly GameServer.WebApi m_server;
		readonly Dictionary<string, Dictionary<string, object>> m_results = new Dictionary<string, Dictionary<string, object>>();
		readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "bom-home-" + Path.GetRandomFileName());
		Host m_host;

		public HomeTests()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/";
			m_server = new GameServer.WebApi(url);
			m_listener.Prefixes.Add(url);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			// the game reads BOM_WEB_API_URL once a process (BomWebApi's static constructor)
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", url);
			Garvetra.Wt.WebApiClientConfig.Url = url;
			Garvetra.Wt.WebApi.SessionID = string.Empty;
		}

		public void Dispose()
		{
			if (m_host != null) { m_host.Quit(); }
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", null);
			m_listener.Close();
		}

		// the server's replies, the last "result" of each command kept
		void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = m_listener.GetContext();
					string request;
					using (var reader = new StreamReader(context.Request.InputStream)) { request = reader.ReadToEnd(); }
					string reply = m_server.Execute(request);
					var json = (Dictionary<string, object>)Json.Deserialize(reply);
					lock (m_results) { m_results[(string)json["commandName"]] = (Dictionary<string, object>)json["result"]; }
					byte[] body = Encoding.UTF8.GetBytes(reply);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}
			catch (Exception) { }	// the listener was closed
		}

		Dictionary<string, object> IssuedAuth(string command)
		{
			lock (m_results) { return (Dictionary<string, object>)m_results[command]["user_auth_data"]; }
		}

		void Boot()
		{
			if (m_host != null) { m_host.Quit(); }
			PlayerLoop.Reset();
			Application.persistentDataPath = m_dataPath;
			SaveData.instance = null;
			ServerData.Instance.Clear();
			// as a new process's UserAuthData does: the saved player
			SaveData saved = SaveData.Load();
			UserAuthData auth = ServerData.Instance.userAuthData;
			auth.token = saved.token;
			auth.playerId = saved.playerId;
			auth.password = saved.password;
			m_host = new Host(Host.FindAssets());
			m_host.Start();
		}

		// frames until done (at most 120 s of game time; the web requests run in real time)
		void RunUntil(Func<bool> done)
		{
			for (int frame = 0; frame < 3600 && !done(); ++frame)
			{
				m_host.RunFrame();
				Thread.Sleep(1);
			}
			Assert.True(done());
		}

		void Tap(string path)
		{
			RunUntil(() => GameObject.Find(path) != null);
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }	// the screen's fade and locks end
			PlayerLoop.Tap(GameObject.Find(path));
		}

		static bool IsHome()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			return engine != null && engine.GetSequenceManager().GetNowSequence() is HomeSequence && GameObject.Find("UI.Home(Clone)") != null;
		}

		void FirstBootToHome()
		{
			Boot();
			Tap("UI.OkPopup(Clone)/button.Ok");
			Tap("button.AgreeTerms");
			Tap("UI.TermsAgreement(Clone)/button.Ok");
			Tap("UI.Story(Clone)/button.Skip");
			RunUntil(IsHome);
		}

		[Fact]
		public void FirstBoot_AgreeTermsRegistStory_ReachesHomeWithTheIssuedPlayer()
		{
			FirstBootToHome();

			Dictionary<string, object> issued = IssuedAuth("account.Regist");
			SaveData saved = SaveData.Load();
			Assert.Equal(issued["player_id"], saved.playerId);
			Assert.Equal(issued["token"], saved.token);
			Assert.True(GameObject.Find("UI.TutorialHome(Clone)") != null);
			Assert.Equal("1", GameObject.Find("text.stageNum").GetComponent<Text>().text);
		}

		[Fact]
		public void LaterBoot_StartSignsIn_ReachesHomeWithTheTakeOverNotice()
		{
			FirstBootToHome();
			string playerId = (string)IssuedAuth("account.Regist")["player_id"];

			Boot();
			Tap("button.Start");
			RunUntil(IsHome);

			Dictionary<string, object> issued = IssuedAuth("account.SignIn");
			SaveData saved = SaveData.Load();
			Assert.Equal(playerId, issued["player_id"]);
			Assert.Equal(issued["player_id"], saved.playerId);
			Assert.Equal(issued["token"], saved.token);
			RunUntil(() => GameObject.Find("UI.TransitNoticePopup(Clone)") != null);
			Assert.Equal(playerId, GameObject.Find("UI.TransitNoticePopup(Clone)/text.PlayerCode").GetComponent<Text>().text);
		}

		[Fact]
		public void TakeOver_WrongPasswordShowsTheErrorPopup()
		{
			Dictionary<string, object> registered = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(
				m_server.Execute("{\"command_name\":\"account.Regist\",\"params\":{\"platform\":2}}")))["result"];
			string playerId = (string)((Dictionary<string, object>)registered["user_auth_data"])["player_id"];

			Boot();
			Tap("UI.OkPopup(Clone)/button.Ok");
			Tap("button.TakeOverData");
			RunUntil(() => GameObject.Find("UI.TransitPopup(Clone)/input.Code") != null);
			for (int i = 0; i < 3; ++i)
			{
				GameObject.Find("UI.TransitPopup(Clone)/input.PlayerCode" + (i + 1)).GetComponent<InputField>().text = playerId.Substring(i * 3, 3);
			}
			GameObject.Find("UI.TransitPopup(Clone)/input.Code").GetComponent<InputField>().text = "wrong";
			Tap("UI.TransitPopup(Clone)/button.Ok");

			RunUntil(() => GameObject.Find("UI.BootErrorPopup(Clone)/text.Message") != null);
			Assert.Equal("プレイヤーIDまたはパスワードが違います。", GameObject.Find("UI.BootErrorPopup(Clone)/text.Message").GetComponent<Text>().text);
			Assert.Null(SaveData.Load().playerId);
		}
	}
}
