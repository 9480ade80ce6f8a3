// Part of the stand-in for Unity: WWW. HTTP goes to 127.0.0.1/localhost only (other hosts answer an error);
// LoadFromCacheOrDownload answers at once with the plain assets folder as the bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		readonly string m_url;
		volatile bool m_isDone;
		byte[] m_bytes = new byte[0];
		string m_error;
		AssetBundle m_assetBundle;
		Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) {}
		public WWW(string url, byte[] postData) : this(url, postData, null) {}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				Finish(null, "Malformed URL: " + url);
				return;
			}
			if (uri.IsFile)
			{
				// A file URL is read at once, so the request is done before the constructor
				// returns; Unity's finishes on a later frame.
				try { Finish(File.ReadAllBytes(uri.LocalPath), null); }
				catch (Exception e) { Finish(null, e.Message); }
				return;
			}
			if (!uri.IsLoopback)
			{
				Finish(null, "Cannot resolve destination host (the stand-in reaches 127.0.0.1 only): " + uri.Host);
				return;
			}
			Task.Run(() => Send(uri, postData, headers));
		}

		WWW(string url, AssetBundle bundle)
		{
			m_url = url;
			m_assetBundle = bundle;
			m_isDone = true;
		}

		async Task Send(Uri uri, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				string contentType = null;
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = header.Value; }
						else { request.Headers.TryAddWithoutValidation(header.Key, header.Value); }
					}
				}
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = await s_client.SendAsync(request))
				{
					Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
					responseHeaders["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var h in response.Headers) { responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value); }
					foreach (var h in response.Content.Headers) { responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value); }
					m_responseHeaders = responseHeaders;
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			}
			catch (Exception e)
			{
				Finish(null, e.Message);
			}
		}

		void Finish(byte[] bytes, string error)
		{
			m_bytes = bytes ?? new byte[0];
			m_error = error;
			m_isDone = true;
		}

		public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s); }

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			// version and crc are ignored here; Unity uses the version to choose a cached copy and
			// the crc to check the download.
			return new WWW(url, new AssetBundle());
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_isDone; } }
		/// <summary>
		/// Jumps from 0 to 1; Unity's WWW reports partial download progress.
		/// </summary>
		public float progress { get { return m_isDone ? 1f : 0f; } }
		public string error { get { return m_isDone ? m_error : null; } }
		public byte[] bytes { get { return m_isDone ? m_bytes : new byte[0]; } }
		public string text { get { return m_isDone ? new UTF8Encoding(false).GetString(m_bytes) : string.Empty; } }
		public AssetBundle assetBundle { get { return m_assetBundle; } }
		public Dictionary<string, string> responseHeaders { get { return m_responseHeaders; } }
		public override bool keepWaiting { get { return !m_isDone; } }

		public void Dispose() {}
	}

	/// <summary>No caller adds a field: the form is empty.</summary>
	public class WWWForm
	{
		public byte[] data { get { return new byte[0]; } }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}

	/// <summary>An empty bundle cache with room (4 GB): bundles are read from the assets folder, never stored.</summary>
	public static class Caching
	{
		const long Room = 4L * 1024 * 1024 * 1024;

		public static bool ready { get { return true; } }
		public static bool enabled { get { return true; } }
		public static int expirationDelay { get { return 150 * 24 * 60 * 60; } }
		public static long maximumAvailableDiskSpace { get { return Room; } }
		public static long spaceOccupied { get { return 0; } }
		public static long spaceFree { get { return Room - spaceOccupied; } }

		public static bool CleanCache() { return true; }
	}
}
