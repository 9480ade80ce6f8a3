/*
 * Wraps a decoded response dictionary and reads typed values from it by fixed keys, using a
 * default when a key is missing or holds another type. Each property reads through GetData, so a
 * value is only checked when a caller asks for it. GetResultData does the same lookup inside the
 * nested "result" dictionary. GetMainteInfo builds a separate maintenance object from the same
 * dictionary.
 */
namespace Garvetra.Wt
{
	using System;
	using System.Collections.Generic;

	// レスポンスの結果
	public class WebApiCommandResult
	{
		private const string RKEY_COMMAND_NAME					= "commandName";
		private const string RKEY_HTTP_STATUS_CODE				= "httpStatusCode";
		private const string RKEY_RESULT_CODE					= "resultCode";
		private const string RKEY_ERROR_CODE					= "errorCode";
		private const string RKEY_ERROR_MESSAGE					= "errorMessage";
		private const string RKEY_DEBUG_MESSAGE					= "debugMessage";
		private const string RKEY_CURRENT_SERVER_TIME			= "currentServerTime";
		private const string RKEY_ASSET_BUNDLES_VER				= "asset_bundles_ver";

		// GA 表示許可フラグ
		private const string RKEY_GA							= "ga";
		
		/// <summary>
		/// Shared by every accessor. It may be null, in which case every lookup returns its
		/// default.
		/// </summary>
		private IDictionary<string, object> resultData_;

		private WebApiCommandResult() { }
		public WebApiCommandResult( IDictionary<string, object> responseData )
		{
			resultData_ = responseData;
		}

		private IDictionary<string, object> Raw { get { return resultData_; } }

		// 実行したコマンド名
		public string CommandName { get { return GetData<string>( RKEY_COMMAND_NAME, string.Empty ); } }
		// HTTP ステータスコード
		public int HttpStatusCode { get { return GetData<int>( RKEY_HTTP_STATUS_CODE, 0 ); } }
		// リザルトコード
		public WebApiResultCodes ResultCode { get { int value = Convert.ToInt32( GetData<object>( RKEY_RESULT_CODE, WebApiResultCodes.OTHER ) ); return Enum.IsDefined( typeof( WebApiResultCodes ), value ) ? (WebApiResultCodes)value : WebApiResultCodes.UNKNOWN; } }
		public int ResultCodeRaw { get { return (int)GetData<long>( RKEY_RESULT_CODE, 0 ); } }
		// サーバ独自のエラーコード
		public string ServerErrorCode { get { return GetData<string>( RKEY_ERROR_CODE, string.Empty ); } }
		// エラーメッセージ
		public string ErrorMessage { get { return GetData<string>( RKEY_ERROR_MESSAGE, string.Empty ); } }
		// デバッグメッセージ
		public string DebugMessage { get { return GetData<string>( RKEY_DEBUG_MESSAGE, string.Empty ); } }
		// リクエストの結果全体
		public string DebugJsonString { get { return MiniJSON.Json.Serialize( Raw ); } }
		// サーバーの時間
		public ulong CurrentServerTime { get { return (ulong) GetData<long>( RKEY_CURRENT_SERVER_TIME, 0 ); } }
		// バージョン
		public string AssetBundlesVer { get { return GetData<string>( RKEY_ASSET_BUNDLES_VER, string.Empty ); } }
		// GA表示許可フラグ
		public int GA { get { return (int)GetData<long>( RKEY_GA, 1 ); } }

		/// <summary>
		/// Builds a new object on each call, so changes to the returned object do not reach this
		/// result.
		/// </summary>
		public WebApiMainteInfo GetMainteInfo()
		{
			WebApiMainteInfo info = new WebApiMainteInfo();
			info.SetMainteInfo( resultData_ );
			return info;
		}

		// 結果(Responseのデータを返す。)
		public Object this[ string key ]
		{
			// Returns null both when the key is absent and when the stored value is null.
			get { return GetData<object>( key, null ); }
		}

		// Responseのデータを返す
		public T GetData<T>( String name, T defaultValue )
		{
			// The type test does no conversion: a value stored as long and requested as int
			// returns the default, and so does a stored null.
			if( resultData_ != null && resultData_.ContainsKey( name ) == true )
			{
				if( resultData_[ name ] is T )
				{
					return (T)resultData_[ name ];
				}
				return defaultValue;
			}
			return defaultValue;
		}

		// Responseのデータを返す
		// ResultDataのキーにデータが合ったら、連想配列(result)のkeyからデータを返す
		public T GetResultData<T>( String name, T defaultValue )
		{
			// Only the nested "result" dictionary is searched. If "result" is not a string-keyed
			// dictionary, the default is returned.
			if( resultData_ != null && resultData_.ContainsKey( "result" ) == true )
			{
				IDictionary<string, object> dict = ( resultData_[ "result" ] ) as IDictionary<string, object>;
				if( dict != null && dict.ContainsKey( name ) && dict[ name ] is T )
				{
					return (T)dict[ name ];
				}
				return defaultValue;
			}
			return defaultValue;
		}
	}
}
