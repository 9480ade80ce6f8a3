// The stand-in for the game's server: the web API the client reaches through BomWebApi (one URL, every command a POST),
// and the plain pages of its web views and terms (GET), on 127.0.0.1 only. Usage: GameServer [port].
// Stops on "quit" on standard input, or when ended.
// With BOM_SERVER_STATE naming a file, the players are read from it at start and written to it after each request.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		// The same as BomType.WEB_API's default URL (http://127.0.0.1:8080/)
		private const int DEFAULT_PORT = 8080;

		public static int Main(string[] args)
		{
			int port = DEFAULT_PORT;
			if (args.Length > 1 || (args.Length == 1 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535)))
			{
				Console.Error.WriteLine("usage: GameServer [port]   (default " + DEFAULT_PORT + ")");
				return 2;
			}

			string url = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			try
			{
				listener.Start();
			}
			catch (HttpListenerException e)
			{
				Console.Error.WriteLine("GameServer: cannot listen on " + url + ": " + e.Message);
				return 1;
			}

			WebApi webApi = new WebApi(url);
			string state = Environment.GetEnvironmentVariable("BOM_SERVER_STATE");
			if (state == string.Empty) { state = null; }
			if (state != null) { webApi.Load(state); }
			Thread thread = new Thread(() => Serve(listener, webApi, state));
			thread.IsBackground = true;
			thread.Start();
			Console.WriteLine("GameServer: listening on " + url);

			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
			}
			if (line == null)
			{
				// No input (started in the background): run until ended
				Thread.Sleep(Timeout.Infinite);
			}
			listener.Stop();
			return 0;
		}

		// One request at a time: the players' state is only touched here
		private static void Serve(HttpListener listener, WebApi webApi, string state)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				HttpListenerResponse response = context.Response;
				try
				{
					if (context.Request.HttpMethod == "GET")
					{
						ServePage(response, webApi.Page(context.Request.Url.AbsolutePath.TrimStart('/')));
						continue;
					}
					if (context.Request.HttpMethod != "POST")
					{
						response.StatusCode = 404;
						continue;
					}
					string request;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						request = reader.ReadToEnd();
					}
					byte[] body = Encoding.UTF8.GetBytes(webApi.Execute(request));
					response.ContentType = "application/json; charset=utf-8";
					response.ContentLength64 = body.Length;
					response.OutputStream.Write(body, 0, body.Length);
					if (state != null) { webApi.Save(state); }
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + e);
				}
				finally
				{
					response.Close();
				}
			}
		}

		// A plain page (the web views' and the terms' URLs), or 404
		private static void ServePage(HttpListenerResponse response, string page)
		{
			if (page == null)
			{
				response.StatusCode = 404;
				return;
			}
			byte[] body = Encoding.UTF8.GetBytes(page);
			response.ContentType = (page.StartsWith("<") ? "text/html" : "text/plain") + "; charset=utf-8";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
