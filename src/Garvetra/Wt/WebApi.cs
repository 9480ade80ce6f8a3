/*
 * Wraps a JSON command protocol over WebApiClient. CreateRequestMessage builds the request
 * envelope. Execute sends it and parses the reply on the calling thread, while ExecuteAsync hands
 * it to WebApiClient.RequestAsync with RequestAsyncCallback as the completion handler. Both paths
 * wrap the reply in a WebApiCommandResult and store any returned session ID through SessionID, so
 * later envelopes carry it. SessionID lives in WebApiClientConfig when UseGlobalSessionID is set
 * and in session_id_ otherwise. Failures are not thrown to callers; they come back as synthetic
 * results with resultCode 951.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Garvetra.Wt
{
	/// <summary>
	/// Web-API用ラッパークラス
	/// </summary>
	public static class WebApi
	{
		private const string REQ_MSG_COMMAND_NAME				= "command_name";
		private const string REQ_MSG_SESSION_ID					= "ssid";
		private const string REQ_MSG_REQUEST_GUID				= "request_guid";
		private const string REQ_MSG_PARAMETERS					= "params";

		private const string RES_MSG_RESULT						= "result";


		/// <summary>
		/// Starts the local session ID empty, so until a reply supplies one the envelope carries no
		/// ssid or request_guid.
		/// </summary>
		static WebApi()
		{
			session_id_ = string.Empty;
		}

		public static string SessionID
		{
			get
			{
				if (WebApiClientConfig.UseGlobalSessionID)
				{
					return WebApiClientConfig.SessionID;
				}
				return session_id_;
			}
			set
			{
				// The global path writes both stores, so after UseGlobalSessionID is switched off
				// the last ID is still in session_id_.
				if (WebApiClientConfig.UseGlobalSessionID)
				{
					WebApiClientConfig.SessionID = value;
					session_id_ = value;
				}
				else
				{
					session_id_ = value;
				}
			}
		}

		/// <summary>
		/// 下記のようなJsonを生成します。
		/// {
		///		command_name = "TestCommand",
		///		ssid = "TEST_SSID",
		///		request_guid = "TestRequestGuid",
		///		params = 
		///		{
		///			test_param = "TEST_PARAM",
		///		}
		/// }
		/// </summary>
		private static string CreateRequestMessage(string command_name, IDictionary<string, object> parameters)
		{
			var json = new Dictionary<string, object>();
			json.Add(REQ_MSG_COMMAND_NAME, command_name);
			// request_guid and ssid are added only once a non-empty session ID exists; before that
			// the envelope holds just command_name and params.
			if ((SessionID != null)
			 && (SessionID.Length > 0))
			{
				//cliant 側が　guid を設定していた場合はそちらを使用する
				if ((parameters != null)
				 && parameters.ContainsKey(REQ_MSG_REQUEST_GUID))
				{
					json.Add(REQ_MSG_REQUEST_GUID, parameters[REQ_MSG_REQUEST_GUID]);
				}
				else
				{
					// A new GUID is also written into the caller's dictionary, so passing that
					// same dictionary to a later call reuses the GUID instead of making another;
					// with null parameters the GUID goes only into the envelope.
					json.Add(REQ_MSG_REQUEST_GUID, Guid.NewGuid());
					if (parameters != null)
					{
						parameters.Add(REQ_MSG_REQUEST_GUID, json[REQ_MSG_REQUEST_GUID]);
					}
				}
				json.Add(REQ_MSG_SESSION_ID, SessionID);
			}
			// Null parameters still produce an empty params object, so the key is always present.
			json.Add(REQ_MSG_PARAMETERS, parameters != null ? parameters : new Dictionary<string, object>());
			return Json.Serialize(json);
		}

		/// <summary>
		/// Web-APIに指定したコマンドを要求し、結果を同期的に受取ります。
		/// </summary>
		public static WebApiCommandResult Execute(string command_name)
		{
			return Execute(command_name, null);
		}

		/// <summary>
		/// Web-APIに指定したコマンドを要求し、結果を同期的に受取ります。
		/// </summary>
		public static WebApiCommandResult Execute(string command_name, IDictionary<string, object> parameters)
		{
			try
			{
				// Building, sending and parsing all sit inside the try, so any exception there
				// comes back as a CODE:124 result instead of propagating.
				var message = CreateRequestMessage(command_name, parameters);

				var responseMessage = WebApiClient.Request(message);

				// A null reply or one that is not a JSON object makes the cast yield null and
				// leads to the CODE:125 branch.
				var result = Json.Deserialize(responseMessage) as IDictionary<string, object>;
				if (result != null)
				{
					var commandResult = new WebApiCommandResult(result);

					//　セッションIDを更新
					var ssid = commandResult.GetResultData(REQ_MSG_SESSION_ID, string.Empty);
					if (ssid.Length > 0)
					{
						SessionID = ssid;
					}

					//　アカウント引き継ぎのセッションIDを更新
					var user_auth_data = commandResult.GetResultData<IDictionary<string, object>>("user_auth_data", null);
					// Checked after the plain ssid, so when both are present the one inside
					// user_auth_data wins.
					if (user_auth_data != null && user_auth_data.ContainsKey(REQ_MSG_SESSION_ID))
					{
						SessionID = user_auth_data[REQ_MSG_SESSION_ID].ToString();
					}
					return commandResult;
				}
				else
				{
					// Shaped like a server reply, with empty gameState and result dictionaries so
					// code reading those keys still finds dictionaries.
					var error_json = new Dictionary<string, object>();
					error_json["commandName"] = command_name;
					error_json["httpStatusCode"] = 0;
					error_json["resultCode"] = 951;
					error_json["gameState"] = new Dictionary<string, object>();
					error_json[RES_MSG_RESULT] = new Dictionary<string, object>();
					error_json["errorMessage"] = "サーバーからの応答を受信できませんでした。 通信環境をご確認ください。 (CODE:125)";
					error_json["debugMessage"] = "暗号の複合またはjsonの変換に失敗しました。: " + ((responseMessage != null) ? responseMessage : string.Empty);
					return new WebApiCommandResult(error_json);
				}
			}
			catch (Exception e)
			{
				var error_json = new Dictionary<string, object>();
				error_json["commandName"] = command_name;
				error_json["resultCode"] = 951;
				error_json["gameState"] = new Dictionary<string, object>();
				error_json[RES_MSG_RESULT] = new Dictionary<string, object>();
				error_json["errorMessage"] = "サーバーに接続できませんでした。 通信環境をご確認ください。 (CODE:124)";
				error_json["debugMessage"] = ((e != null) ? e.ToString() : string.Empty);
				return new WebApiCommandResult(error_json);
			}
		}

		/// <summary>
		/// Web-APIに指定したコマンドを要求し、結果を非同期で受取ります。
		/// </summary>
		public static void ExecuteAsync(string command_name, IDictionary<string, object> parameters, object tag, WebApiExecuteAsyncCallback callBack)
		{
			// The state carries callback, command name and caller tag through RequestAsync to
			// RequestAsyncCallback, which gets it back from its tag argument.
			var state = new WebApiExecuteState();
			state.CallBack = callBack;
			state.CommandName = command_name;
			state.Tag = tag;

			// The envelope is built here, so it uses SessionID as of this call; an ID from an
			// earlier request whose reply has not yet arrived is not included.
			var message = CreateRequestMessage(command_name, parameters);

			WebApiClient.RequestAsync(message, RequestAsyncCallback, state);
		}

		/// <summary>
		/// Completion handler for ExecuteAsync with four outcomes. Status 200 with a JSON object is
		/// passed on as the server result. Status 200 with any other body gives CODE:128, null data
		/// or another status gives CODE:126, and an exception while processing gives CODE:127.
		/// </summary>
		private static void RequestAsyncCallback(WebData data, string responseJson, object tag)
		{
			var webApiExecuteState = tag as WebApiExecuteState;
			try
			{
				// A tag that is not a WebApiExecuteState leaves no callback to reach, so the reply
				// is dropped.
				if (webApiExecuteState != null)
				{
					if ((data != null)
					 && (data.StatusCode == 200))
					{
						var result = Json.Deserialize(responseJson) as IDictionary<string, object>;
						if (result != null)
						{
							// Transport details are merged into the server's own dictionary,
							// overwriting any keys of the same name.
							result["httpStatusCode"] = data.StatusCode;
							result["plugin_error_code"] = data.ErrorCode;
							result["plugin_error_message"] = data.ErrorMessage;
							var commandResult = new WebApiCommandResult(result);

							//　セッションIDを更新
							var ssid = commandResult.GetResultData(REQ_MSG_SESSION_ID, string.Empty);
							if ((ssid != null)
							 && (ssid.Length > 0))
							{
								SessionID = ssid;
							}

							//　アカウント引き継ぎのセッションIDを更新
							var user_auth_data = commandResult.GetResultData<IDictionary<string, object>>("user_auth_data", null);
							if (user_auth_data != null && user_auth_data.ContainsKey(REQ_MSG_SESSION_ID))
							{
								SessionID = user_auth_data[REQ_MSG_SESSION_ID].ToString();
							}

							if (webApiExecuteState.CallBack != null)
							{
								// Callback exceptions are caught here; otherwise the outer catch
								// would call the same callback a second time with a CODE:127
								// result.
								try
								{
									webApiExecuteState.CallBack(commandResult, webApiExecuteState.Tag);
								}
								catch(Exception)
								{}
							}
						}
						else if (webApiExecuteState.CallBack != null)
						{
							// With no callback a parse failure goes unreported; with one, the raw
							// response text is put in debugMessage.
							var error_json = new Dictionary<string, object>();
							error_json["commandName"] = webApiExecuteState.CommandName;
							error_json["httpStatusCode"] = (data != null) ? data.StatusCode : 0;
							error_json["resultCode"] = 951;
							error_json["gameState"] = new Dictionary<string, object>();
							error_json[RES_MSG_RESULT] = new Dictionary<string, object>();
							error_json["errorMessage"] = "サーバーに接続できませんでした。 通信環境をご確認ください。 (CODE:128)";
							error_json["debugMessage"] = "jsonの変換に失敗しました。: " + ((responseJson != null) ? responseJson : string.Empty);
							error_json["plugin_error_code"] = (data != null) ? data.ErrorCode : 0;
							error_json["plugin_error_message"] = (data != null) ? data.ErrorMessage : string.Empty;
							try
							{
								webApiExecuteState.CallBack(new WebApiCommandResult(error_json), webApiExecuteState.Tag);
							}
							catch(Exception)
							{}
						}
					}
					else if (webApiExecuteState.CallBack != null)
					{
						// For a status of 500, for example, this gives "StatusCode:500,
						// ErrorCode:" followed by the error code and message; with null data it
						// stays empty.
						string webErrorMessage = string.Empty;
						if (data != null)
						{
							webErrorMessage += "StatusCode:" + data.StatusCode;
							webErrorMessage += ", ErrorCode:" + data.ErrorCode;
							webErrorMessage += ", ErrorMessage:" + data.ErrorMessage;
						}
						var error_json = new Dictionary<string, object>();
						error_json["commandName"] = webApiExecuteState.CommandName;
						error_json["httpStatusCode"] = (data != null) ? data.StatusCode : 0;
						error_json["resultCode"] = 951;
						error_json["gameState"] = new Dictionary<string, object>();
						error_json[RES_MSG_RESULT] = new Dictionary<string, object>();
						error_json["errorMessage"] = "サーバーに接続できませんでした。 通信環境をご確認ください。 (CODE:126)";
						error_json["debugMessage"] = webErrorMessage;
						error_json["plugin_error_code"] = (data != null) ? data.ErrorCode : 0;
						error_json["plugin_error_message"] = (data != null) ? data.ErrorMessage : string.Empty;
						try
						{
							webApiExecuteState.CallBack(new WebApiCommandResult(error_json), webApiExecuteState.Tag);
						}
						catch(Exception)
						{}
					}
				}
			}
			catch (Exception e)
			{
				var error_json = new Dictionary<string, object>();
				// The state may be null here, so the name falls back to Unknown, and the callback
				// runs only when both the state and its callback exist.
				error_json["commandName"] = (webApiExecuteState != null) ? webApiExecuteState.CommandName : "Unknown";
				error_json["httpStatusCode"] = (data != null) ? data.StatusCode : 0;
				error_json["resultCode"] = 951;
				error_json["gameState"] = new Dictionary<string, object>();
				error_json[RES_MSG_RESULT] = new Dictionary<string, object>();
				error_json["errorMessage"] = "サーバーに接続できませんでした。 通信環境をご確認ください。 (CODE:127)";
				error_json["debugMessage"] = e.ToString();
				error_json["plugin_error_code"] = (data != null) ? data.ErrorCode : 0;
				error_json["plugin_error_message"] = (data != null) ? data.ErrorMessage : string.Empty;
				try
				{
					if (webApiExecuteState != null && webApiExecuteState.CallBack != null)
					{
						webApiExecuteState.CallBack(new WebApiCommandResult(error_json), webApiExecuteState.Tag);
					}
				}
				catch(Exception)
				{}
			}
		}

		private static string session_id_;	//　単体アプリが使うセッションID
	}
}
