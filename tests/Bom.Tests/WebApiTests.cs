/*
 * Tests WebApi.ExecuteAsync against an HttpListener that the test runs on a free loopback port.
 * The constructor finds the port by briefly opening a TcpListener on port 0, then starts the
 * listener and a background thread that serves it, points the client's URL at it and clears the
 * session id. For each request the thread parses the JSON body into m_requests and replies with
 * m_status and m_reply, which each test sets before calling Execute. Execute turns the async
 * callback into a blocking call. Dispose closes the listener, which makes the blocked GetContext
 * throw and so ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garvetra.Wt;
using MiniJSON;
using Xunit;

namespace Bom.Tests
{
	// WebApi.ExecuteAsync against a web API server on 127.0.0.1 started by the test.
	[Collection("Engine")]
	public class WebApiTests : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly List<Dictionary<string, object>> m_requests = new List<Dictionary<string, object>>();
		int m_status = 200;
		string m_reply = "{}";

		public WebApiTests()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/api/";
			m_listener.Prefixes.Add(url);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			WebApiClientConfig.Url = url;
			WebApi.SessionID = string.Empty;
		}

		public void Dispose()
		{
			m_listener.Close();
		}

		void Serve()
		{
			try
			{
				while (true)
				{
					var context = m_listener.GetContext();
					using (var reader = new StreamReader(context.Request.InputStream))
					{
						// The lock is held while the serve thread adds to the list, and the test
						// thread reads the list after Execute returns.
						lock (m_requests) m_requests.Add((Dictionary<string, object>)Json.Deserialize(reader.ReadToEnd()));
					}
					byte[] body = Encoding.UTF8.GetBytes(m_reply);
					context.Response.StatusCode = m_status;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}
			catch (Exception) { }	// the listener was closed
		}

		static WebApiCommandResult Execute(string command, IDictionary<string, object> parameters)
		{
			WebApiCommandResult result = null;
			var done = new ManualResetEventSlim();
			WebApi.ExecuteAsync(command, parameters, null, (r, tag) => { result = r; done.Set(); });
			// The callback may come on another thread, so the test waits for it. It fails after 20
			// s with no reply instead of hanging.
			Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no reply from WebApi.ExecuteAsync");
			return result;
		}

		[Fact]
		public void ExecuteAsyncSendsTheEnvelopeAndKeepsTheSessionId()
		{
			m_reply = "{\"resultCode\":0,\"currentServerTime\":1500000000,\"result\":{\"ssid\":\"S-1\",\"command_result\":{\"item_no\":3}}}";
			var first = Execute("account.SignIn", new Dictionary<string, object> { { "token", "T-1" } });
			Execute("home.GetData", new Dictionary<string, object>());

			Assert.Equal("account.SignIn", m_requests[0]["command_name"]);
			Assert.Equal("T-1", ((Dictionary<string, object>)m_requests[0]["params"])["token"]);
			// The sign-in request is sent before any ssid is known, so it has none. The ssid "S-1"
			// from its reply is then sent with the next request.
			Assert.False(m_requests[0].ContainsKey("ssid"));
			Assert.Equal("home.GetData", m_requests[1]["command_name"]);
			Assert.Equal("S-1", m_requests[1]["ssid"]);
			// The request_guid is sent both at the top level and inside params, and the two must
			// match.
			Assert.Equal(m_requests[1]["request_guid"], ((Dictionary<string, object>)m_requests[1]["params"])["request_guid"]);

			Assert.Equal(WebApiResultCodes.OK, first.ResultCode);
			Assert.Equal(1500000000UL, first.CurrentServerTime);
			var commandResult = first.GetResultData<Dictionary<string, object>>("command_result", null);
			// The reply's item_no comes back from MiniJSON as a long, so the test compares it with
			// 3L.
			Assert.Equal(3L, commandResult["item_no"]);
			Assert.Equal("S-1", WebApiClientConfig.SessionID);
		}

		[Fact]
		public void WebApiSettingPointsTheClientAtThisMachineOrTheGivenServer()
		{
			string listener = WebApiClientConfig.Url;
			// With the variable unset, Initialize points the client at 127.0.0.1. Setting the
			// variable to the listener's URL points it there instead, which the request below
			// shows.
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", null);
			BomType.WEB_API.Initialize();
			Assert.StartsWith("http://127.0.0.1:", WebApiClientConfig.Url);

			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", listener);
			BomType.WEB_API.Initialize();
			Environment.SetEnvironmentVariable("BOM_WEB_API_URL", null);
			Execute("system.GetSystemInfo", null);
			Assert.Equal("system.GetSystemInfo", m_requests[0]["command_name"]);
		}

		[Fact]
		public void ReplyFromUserAuthDataSetsTheSessionId()
		{
			// The ssid can also come inside user_auth_data and still sets WebApi.SessionID.
			m_reply = "{\"resultCode\":0,\"result\":{\"user_auth_data\":{\"ssid\":\"S-2\"}}}";
			Execute("account.Transit", null);
			Assert.Equal("S-2", WebApi.SessionID);
		}

		[Fact]
		public void Non200IsRetriedThenReportedAsClientError()
		{
			m_status = 503;
			var result = Execute("home.GetData", null);

			// A 503 reply is sent three times, the first request and two retries, and then the
			// call is reported with the codes asserted below.
			Assert.Equal(3, m_requests.Count);
			Assert.Equal(951, result["resultCode"]);
			Assert.Equal(WebApiResultCodes.UNKNOWN, result.ResultCode);
			Assert.Equal(503, result.HttpStatusCode);
			Assert.Contains("(CODE:126)", result.ErrorMessage);
		}

		[Fact]
		public void ReplyThatIsNotJsonIsReportedAsClientError()
		{
			m_reply = "<html>";
			var result = Execute("home.GetData", null);

			// A reply that is not JSON is not retried, so there is only one request.
			Assert.Single(m_requests);
			Assert.Equal(WebApiResultCodes.UNKNOWN, result.ResultCode);
			Assert.Contains("(CODE:128)", result.ErrorMessage);
		}
	}
}
