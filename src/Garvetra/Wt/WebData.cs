/*
 * Carries the settings for one HTTP request and receives its results. The caller fills Url,
 * headers, timeout and RequestData; after the post, the client sets StatusCode, ResponseData,
 * ErrorCode and ErrorMessage.
 */
namespace Garvetra.Wt
{
	using System.Net;

	// WebData
	public class WebData
	{
		/// <summary>
		/// UserAgent, Proxy and ConnectionTimeout are not set here and keep their type defaults.
		/// </summary>
		public WebData()
		{
			ErrorCode		= 0;
			ErrorMessage	= string.Empty;
			
			Url				= string.Empty;
			StatusCode		= 0;
			Timeout			= 0;
			ContentType		= string.Empty;
			
			RequestData		= null;
			ResponseData	= null;
		}

		// エラーコード(0... 正常, 0以外 ... 不正)
		public int		ErrorCode {get; set; }
		// エラーメッセージ(ErrorCode が 0の時は空文字列)
		public string	ErrorMessage {get; set; }

		// ユーザーエージェント
		public string	UserAgent {get; set; }
		// URL
		public string	Url {get; set; }
		// プロキシ
		public IWebProxy	Proxy {get; set; }
		
		// ステータスコード(HTTPのステータスコード)
		public int		StatusCode {get; set; }
		// 接続タイムアウト
		public int		ConnectionTimeout {get; set; }
		// タイムアウト
		public int		Timeout {get; set; }
		// RequestStreamのコンテンツタイプ
		public string	ContentType {get; set; }
		
		// RequestStreamに書き込む
		public byte[]	RequestData {get; set; }
		// ResponseStreamから取得する
		public byte[]	ResponseData {get; set; }
	}
}
