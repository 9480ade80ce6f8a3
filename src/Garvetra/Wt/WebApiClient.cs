/*
 * Converts a JSON string into request bytes, optionally encrypted with Rijndael from
 * WebApiClientConfig, and sends them through the configured web client. It then turns the response
 * bytes back into a string. Request fills a WebData from config, posts synchronously and decrypts
 * ResponseData. RequestAsync fills the same fields and passes RequestAsyncCompleted to AsyncPost,
 * with the caller's callback and state packed into an array. Encrypt and Decrypt read the same
 * UseEncription flag, so requests and responses always share one mode.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace Garvetra.Wt
{
	/// <summary>
	/// Web-API用クライアント低レイヤ-クラス
	/// </summary>
	internal static class WebApiClient
	{
		/* Const Values */
		private const int BUFFER_SIZE				= 4096;

		/// <summary>
		/// 文字列を暗号化する
		/// </summary>
		private static byte[] Encrypt(string s)
		{
			// Null or empty input yields null, so an empty JSON string is sent with null
			// RequestData.
			if ((s == null) || (s.Length <= 0))
			{
				return null;
			}

			byte[] encrypted = null;
			// Falls back to UTF-8 when no encoding is configured; Decrypt applies the same rule,
			// so both directions agree.
			var encoding = (WebApiClientConfig.Encoding != null) ? WebApiClientConfig.Encoding : Encoding.UTF8;

			if (WebApiClientConfig.UseEncription)
			{
				var buffer = new byte [BUFFER_SIZE];

				var cryptrize = new RijndaelManaged();
				cryptrize.Padding = PaddingMode.PKCS7;
				cryptrize.Mode = CipherMode.CBC;
				cryptrize.KeySize = 256;
				// A 256-bit block means 32-byte blocks, so RequestIVBin must be 32 bytes for
				// CreateEncryptor to accept it.
				cryptrize.BlockSize = 256;

				using (var byte_array_stream = new MemoryStream(encoding.GetBytes(s)))
				using (var encryptor = cryptrize.CreateEncryptor(WebApiClientConfig.RequestKeyBin, WebApiClientConfig.RequestIVBin))
				using (var encrypted_stream = new MemoryStream())
				using (var cryptraze = new CryptoStream(encrypted_stream, encryptor, CryptoStreamMode.Write))
				{
					/////////////
					//　暗号化
					///////////
					int read = 0;
					// Copies the plaintext into the CryptoStream in chunks of at most 4096 bytes.
					while ((read = byte_array_stream.Read(buffer, 0, BUFFER_SIZE)) > 0)
					{
						cryptraze.Write(buffer, 0, read);
					}
					// Writes the final PKCS7-padded block; for example, 40 plaintext bytes become
					// 64 encrypted bytes.
					cryptraze.FlushFinalBlock();

					//　ここまでの処理で、MemoryStreamに暗号化された文字列が入っている

					//　MemoryStreamの位置を先頭に戻して、バイト配列に変換
					encrypted_stream.Position = 0;
					encrypted = encrypted_stream.ToArray();
				}
			}
			else
			{
				encrypted = encoding.GetBytes(s);

			}
			return encrypted;
		}

		/// <summary>
		/// バイト配列を復号化する
		/// </summary>
		private static string Decrypt(byte[] b)
		{
			// Unlike Encrypt, null or empty input returns an empty string rather than null.
			if ((b == null) || (b.Length <= 0))
			{
				return string.Empty;
			}

			string decrypted_string = null;
			var encoding = (WebApiClientConfig.Encoding != null) ? WebApiClientConfig.Encoding : Encoding.UTF8;

			if (WebApiClientConfig.UseEncription)
			{
				var buffer = new byte [BUFFER_SIZE];

				var cryptrize = new RijndaelManaged();
				cryptrize.Padding = PaddingMode.PKCS7;
				cryptrize.Mode = CipherMode.CBC;
				cryptrize.KeySize = 256;
				cryptrize.BlockSize = 256;

				var b_length = b.Length;
				// Rounds the length up to a multiple of 32 so the decryptor reads whole blocks;
				// for example, 70 bytes become 96, with 26 trailing zero bytes.
				if ((b_length % 32) != 0)
				{
					b_length = b_length + 32 - (b_length % 32);
				}
				var tmp_array = new byte[b_length];
				Array.Copy(b, 0, tmp_array, 0, b.Length);

				using (var decrypted_stream = new MemoryStream())
				using (var encrypted_stream = new MemoryStream(tmp_array, false))
				using (var decryptor = cryptrize.CreateDecryptor(WebApiClientConfig.ResponseKeyBin, WebApiClientConfig.ResponseIVBin))
				using (var cryptraze = new CryptoStream(encrypted_stream, decryptor, CryptoStreamMode.Read))
				{
					/////////////
					//　復号化
					///////////
					int read = 0;
					// Reading through the CryptoStream decrypts and strips the PKCS7 padding at
					// the end; a wrong key or bad padding throws here.
					while ((read = cryptraze.Read(buffer, 0, BUFFER_SIZE)) > 0)
					{
						decrypted_stream.Write(buffer, 0, read);
					}
					decrypted_stream.Flush();

					//　ここまでの処理で、MemoryStreamに復号化された文字列が入っている

					//　MemoryStreamの位置を先頭に戻して、バイト配列に変換
					//byte[]型の情報を文字列に戻す
					decrypted_stream.Position = 0;
					decrypted_string = encoding.GetString(decrypted_stream.ToArray());
				}
			}
			else
			{
				decrypted_string = encoding.GetString(b);
			}
			return decrypted_string;
		}

		/// <summary>
		/// 指定したJsonを要求し、結果を同期的に受取ります。
		/// </summary>
		internal static string Request(string json)
		{
			var webData = new WebData();
			webData.Url = WebApiClientConfig.Url;
			// The user agent has the form AppName/AppVersion,EnvironmentCode,PlatformName.
			webData.UserAgent = WebApiClientConfig.AppName + "/" + WebApiClientConfig.AppVersion + "," + WebApiClientConfig.EnvironmentCode +  "," + WebApiClientConfig.PlatformName;
			webData.ConnectionTimeout = WebApiClientConfig.ConnectionTimeout;
			webData.Timeout = WebApiClientConfig.Timeout;
			webData.RequestData = Encrypt(json);
			webData.Proxy = WebApiClientConfig.Proxy;
			// The content type follows the encryption flag: raw bytes when encrypted, JSON
			// otherwise.
			if (WebApiClientConfig.UseEncription)
			{
				webData.ContentType = "application/octet-stream";
			}
			else
			{
				webData.ContentType = "application/json";
			}
			// With no web client nothing is sent, and the method returns null whenever
			// ResponseData is null.
			if (WebApiClientConfig.WebClient != null)
			{
				//webデータポストして
				WebApiClientConfig.WebClient.Post(webData);
			}

			if (webData.ResponseData != null)
			{
				// Any decryption exception propagates to the caller on this synchronous path.
				return Decrypt(webData.ResponseData);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// 指定したJsonを要求し、結果を非同期で受取ります。
		/// </summary>
		internal static void RequestAsync(string json, WebApiRequestAsyncCallback callBack, object state)
		{
			var webData = new WebData();
			webData.Url = WebApiClientConfig.Url;
			webData.UserAgent = WebApiClientConfig.AppName + "/" + WebApiClientConfig.AppVersion + "," + WebApiClientConfig.EnvironmentCode +  "," + WebApiClientConfig.PlatformName;
			webData.ConnectionTimeout = WebApiClientConfig.ConnectionTimeout;
			webData.Timeout = WebApiClientConfig.Timeout;
			webData.RequestData = Encrypt(json);
			webData.Proxy = WebApiClientConfig.Proxy;
			if (WebApiClientConfig.UseEncription)
			{
				webData.ContentType = "application/octet-stream";
			}
			else
			{
				webData.ContentType = "application/json";
			}
			if (WebApiClientConfig.WebClient != null)
			{
				// RequestAsyncCompleted unpacks the callback and state from this array by
				// position; without a web client the callback never runs.
				WebApiClientConfig.WebClient.AsyncPost(webData, RequestAsyncCompleted, new object[] {callBack, state});
			}
		}

		private static void RequestAsyncCompleted(WebData data, object state)
		{
			var stateArray = state as object[];
			// A missing or wrongly typed entry gives null, and then no callback is made.
			var callBack = (stateArray != null) && (stateArray.Length > 0) ? stateArray[0] as WebApiRequestAsyncCallback : null;
			var callbackState = (stateArray != null) && (stateArray.Length > 1) ? stateArray[1] : null;
			if (callBack != null)
			{
				string responseJson = null;
				// If decryption fails, responseJson stays null, but the callback still receives
				// the raw WebData.
				try
				{
					responseJson = Decrypt(data.ResponseData);
				}
				catch (Exception)
				{}
				callBack(data, responseJson, callbackState);
			}
		}
	}
}
