/*
 * Holds process-wide client settings as static properties. The static constructor gives defaults
 * to all of them except EnvironmentCode and Proxy, which start null. Each key and IV is held both
 * as a string and as a UTF-8 byte array. The byte-array setters are private, so the string setter
 * is the only way to refresh an array. WebApi.SessionID reads and writes SessionID here while
 * UseGlobalSessionID is true.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Net;

namespace Garvetra.Wt
{
	/// <summary>
	/// Web-APIのクライアント設定用情報
	/// </summary>
	[System.Serializable()]
	public static class WebApiClientConfig
	{
		static WebApiClientConfig()
		{
			AppName					= string.Empty;
			AppVersion				= string.Empty;
			PlatformName			= string.Empty;
			Url						= string.Empty;
			Encoding				= System.Text.Encoding.UTF8;
			// Values are in milliseconds: 30 seconds overall and 3 seconds to connect.
			Timeout					= 30000;
			ConnectionTimeout		= 3000;
			UseEncription			= false;
			SessionID				= string.Empty;
			// Keys and IVs are assigned through their setters so the byte arrays are filled from
			// the start instead of left null.
			RequestKey				= string.Empty;
			RequestIV				= string.Empty;
			ResponseKey				= string.Empty;
			ResponseIV				= string.Empty;
			UseGlobalSessionID		= true;
			WebClient				= new WebClientPC();
		}

		//　アプリの名称
		public static string AppName
		{
			get;
			set;
		}

		//　アプリのバージョン
		public static string AppVersion
		{
			get;
			set;
		}

		//　環境コード（本番,STGなど）
		public static string EnvironmentCode
		{
			get;
			set;
		}

		//　アプリケーションの実行環境（iOS, Android, OSX, SSP, WidevineSSPなど）
		public static string PlatformName
		{
			get;
			set;
		}

		//　暗号化フラグ
		public static bool UseEncription
		{
			get;
			set;
		}

		//　文字列エンコーディング
		public static System.Text.Encoding Encoding
		{
			get;
			set;
		}
		//　接続タイムアウト [msec]
		public static int ConnectionTimeout
		{
			get;
			set;
		}
		//　タイムアウト [msec]
		public static int Timeout
		{
			get;
			set;
		}
		//　URL（http://or/httpsから始まるフルパス）
		public static string Url
		{
			get;
			set;
		}
		//　プロキシ
		public static System.Net.IWebProxy Proxy
		{
			get;
			set;
		}
		//　セッションID（UseGlobalSessionID = trueの場合、アプリケーション毎でセッションIDを共有します）
		public static string SessionID
		{
			get;
			set;
		}
		//　リクエストキー
		public static string RequestKey
		{
			get
			{
				return _RequestKey;
			}
			set
			{
				// The value must not be null, because the UTF-8 conversion rejects null; the same
				// holds for the other three key and IV setters.
				_RequestKey = value;
				// Always converts with UTF-8, whatever the Encoding property says, so a
				// 16-character ASCII key yields a 16-byte array.
				RequestKeyBin = System.Text.Encoding.UTF8.GetBytes(_RequestKey);
			}
		}
		//　リクエストIV
		public static string RequestIV
		{
			get
			{
				return _RequestIV;
			}
			set
			{
				_RequestIV = value;
				RequestIVBin = System.Text.Encoding.UTF8.GetBytes(_RequestIV);
			}
		}
		//　リスポンスキー
		public static string ResponseKey
		{
			get
			{
				return _ResponseKey;
			}
			set
			{
				_ResponseKey = value;
				ResponseKeyBin = System.Text.Encoding.UTF8.GetBytes(_ResponseKey);
			}
		}
		//　リスポンスIV
		public static string ResponseIV
		{
			get
			{
				return _ResponseIV;
			}
			set
			{
				_ResponseIV = value;
				ResponseIVBin = System.Text.Encoding.UTF8.GetBytes(_ResponseIV);
			}
		}

		//　リクエストキー(Byte配列)
		internal static byte[] RequestKeyBin
		{
			get;
			private set;
		}
		//　リクエストIV(Byte配列)
		internal static byte[] RequestIVBin
		{
			get;
			private set;
		}
		//　リスポンスキー(Byte配列)
		internal static byte[] ResponseKeyBin
		{
			get;
			private set;
		}
		//　リスポンスIV(Byte配列)
		internal static byte[] ResponseIVBin
		{
			get;
			private set;
		}

		//　アプリ間でセッションIDを共有する
		public static bool UseGlobalSessionID
		{
			get;
			set;
		}

		//　通信ルーチン
		public static WebClient WebClient
		{
			get;
			set;
		}

		//　生キー
		private static string _RequestKey;
		//　生IV
		private static string _RequestIV;
		//　生キー
		private static string _ResponseKey;
		//　生IV
		private static string _ResponseIV;
	}
}
