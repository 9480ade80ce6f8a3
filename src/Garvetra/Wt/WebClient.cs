/*
 * Sends a WebData request body as an HTTP POST and writes the status, response bytes and error
 * details back into the same WebData object. Post runs on the caller's thread. AsyncPost packs
 * data, callback and state into an array and hands it to a thread-pool worker. The worker runs
 * Post and then the callback. Post retries up to three times in total whenever the status is not
 * 200.
 */
namespace Garvetra.Wt
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;

	// WebClient
	public abstract class WebClient
	{
		public abstract void Post( WebData data );
		public abstract void AsyncPost( WebData data, WebClientPostCallBack callback, object state );
	}

	// PC用のWebClient
	public class WebClientPC : WebClient
	{
		private const int BUFFER_SIZE = 4096;

		public WebClientPC() {}

		/// <summary>
		/// Accepts a server certificate only when the SSL policy check reports no errors.
		/// </summary>
		private static bool OnRemoteCertificateValidationCallback(
			Object sender, X509Certificate certificate,X509Chain chain, SslPolicyErrors sslPolicyErrors )
		{
			return sslPolicyErrors == SslPolicyErrors.None; 
		}

		// 非同期通信
		private void PostWorker( object o )
		{
			object[] objs;

			objs = o as object[];

			// Unpacks the array in the order AsyncPost builds it: data, callback, state. A missing
			// slot becomes null.
			WebData			data			= objs != null  && 0 < objs.Length ? objs[ 0 ] as WebData					: null;
			WebClientPostCallBack callback	= objs != null  && 1 < objs.Length ? objs[ 1 ] as WebClientPostCallBack	: null;
			object			state			= objs != null  && 2 < objs.Length ? objs[ 2 ]								: null;
			
			// 結果を入れて呼び出し側に返す
			if( data != null )
			{
				// Exceptions are discarded so that the callback still runs; Post already records
				// its own errors in data.
				try
				{
					Post( data );
				}
				catch{}
			}
			
			// 終了コールバックを呼ぶ
			if( callback != null )
			{
				try
				{
					// The callback receives the same WebData, now holding the result. It runs on a
					// thread-pool thread, and any exception it throws is discarded.
					callback( data, state );
				}
				catch{}
			}

			return;
		}

		// 通信
		public override void Post( WebData data )
		{
			if( data == null ) 
			{
				return;
			}

			// Counts failed attempts for the retry check at the end of the loop.
			int		count		= 0;
			bool retry = false;
			do
			{
				retry = false;

				try
				{
					// HTTPS 有効
					ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback( OnRemoteCertificateValidationCallback );

					HttpWebRequest request = WebRequest.Create( @data.Url ) as HttpWebRequest;

					// キャッシュしない。
					request.Headers.Add("Pragma", "no-cache");
					request.Headers.Add("Cache-Control","no-cache");

					request.UserAgent					= data.UserAgent;
					request.Timeout						= data.Timeout;
					request.Method						= "POST";
					request.ContentType					= data.ContentType;
					request.ContentLength				= data.RequestData != null ? data.RequestData.Length : 0;
					request.Credentials					= CredentialCache.DefaultCredentials;
					request.Proxy						= data.Proxy;

					// Resets the result fields on every attempt so that values from a failed
					// earlier attempt do not remain.
					data.StatusCode = 0;
					data.ErrorCode = 0;
					data.ErrorMessage = string.Empty;

					// 送信するデータの書き込み
					if( data.RequestData != null )
					{
						using( Stream reqStr = request.GetRequestStream() ) 
						{
							reqStr.Write( data.RequestData, 0, data.RequestData.Length );
						}
					}

					// WebResponseを取得
					HttpWebResponse response = null;
					// Closes the response even when reading the body throws.
					try
					{
						// WebResponseを取得
						using ( WebResponse webResponse = request.GetResponse() ) 
						{
							response = webResponse as HttpWebResponse;
							if (response != null)
							{
								data.StatusCode = (int) response.StatusCode;
								// Webページを読み込む
								using( MemoryStream buffer = new MemoryStream() ) 
								{
									using( Stream resStr = response.GetResponseStream() ) 
									{
										int		size;

										byte[]	buff	= new byte[ BUFFER_SIZE ];
										while( 0 < (size = resStr.Read( buff, 0, BUFFER_SIZE )) )
										{
											buffer.Write( buff, 0, size );
										}
									}

									buffer.Position = 0;

									data.ResponseData = buffer.ToArray();
								}
							}
						}
					} finally {
						if( response != null ) response.Close();
					}
				}
				catch( WebException e )
				{
					// A WebException can carry an HTTP response (for example 404), so the real
					// status is still recorded before ErrorCode is set.
					if ( e.Response != null )
					{
						HttpWebResponse response = e.Response as HttpWebResponse;
						if ( response != null )
						{
							data.StatusCode = (int) response.StatusCode;
						}
						e.Response.Close();
					}
					// 501 marks a WebException and 502 marks any other exception. Both messages
					// include the URL, user agent and timeout.
					data.ErrorCode = 501;
					data.ErrorMessage = string.Format( "リクエスト処理中に例外が発生しました。(CODE:{0}, URL:{1}, UserAgent:{2}, TimeOut:{3}) : {4}", data.ErrorCode, data.Url, data.UserAgent, data.Timeout, e.Message );
				}
				catch( Exception e )
				{
					data.ErrorCode = 502;
					data.ErrorMessage = string.Format( "リクエスト処理中に例外が発生しました。(CODE:{0}, URL:{1}, UserAgent:{2}, TimeOut:{3}) : {4}", data.ErrorCode, data.Url, data.UserAgent, data.Timeout, e.Message );
				}

				// Any status other than 200 retries, including 0 after a connection failure. The
				// post-increment allows two retries: count goes 0, then 1, then 2, and stops
				// there. That makes three attempts, with 500 ms between them.
				if (data.StatusCode != 200)
				{
					if (count++ <= 1)
					{
						retry = true;
						Thread.Sleep( 500 );
					}
				}
			}
			while( retry );

			return;
		}

		public override void AsyncPost( WebData data, WebClientPostCallBack callback, object state )
		{
			// Returns at once. The result is only available once the callback has run.
			ThreadPool.QueueUserWorkItem( new WaitCallback( PostWorker ), new object[] { data, callback, state } );
			
			return;
		}
	}
}
