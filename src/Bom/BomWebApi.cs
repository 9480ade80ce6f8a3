/*
 * Sends web API commands and routes each outcome back to the caller on the game's response-action
 * queue. Request turns alternating name/value arguments into a dictionary, stops early when the
 * network is unreachable, and gives WebApi.ExecuteAsync a Response record as its tag.
 * OnExecuteAsyncResult puts that record on the BomWebApiController queue, where OnResponse handles
 * maintenance, forced update, expired sign-in (one automatic retry) and fatal errors. On success
 * it updates GA state, checks the resource token, syncs server time, imports "result" into
 * ServerData.Instance and passes "command_result" to the callback. BomWebApiError carries the
 * message, popup title, debug text and result code used by these paths.
 */
using System;
using System.Collections.Generic;
using Garvetra.Wt;

namespace Bom
{
    /// <summary>
    /// WebAPIからのエラーオブジェクト
    /// </summary>
    public class BomWebApiError
    {
        /// <summary>エラーメッセージ</summary>
        private string m_message;
        /// <summary>ポップアップのタイトル</summary>
        private string m_title;
        /// <summary>デバッグ用エラー情報</summary>
        private string m_debugMessage;
        /// <summary>結果コード</summary>
        private WebApiResultCodes m_resultCode;

        
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public BomWebApiError()
        {
            // Every constructor without a result-code parameter sets OTHER, so errors built
            // locally, such as the no-connection and missing-result errors below, carry OTHER.
            m_message = null;
            m_title = null;
            m_debugMessage = null;
            m_resultCode = WebApiResultCodes.OTHER;
        }

        /// <summary>
        /// エラーメッセージを指定するコンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public BomWebApiError(string message)
        {
            m_message = message;
            m_title = null;
            m_debugMessage = null;
            m_resultCode = WebApiResultCodes.OTHER;
        }

        /// <summary>
        /// エラーメッセージとタイトルを指定するコンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="title">ポップアップタイトル</param>
        public BomWebApiError(string message, string title)
        {
            m_message = message;
            m_title = title;
            m_debugMessage = null;
            m_resultCode = WebApiResultCodes.OTHER;
        }

        /// <summary>
        /// エラーメッセージと結果コードを指定するコンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="resultCode">結果コード</param>
        public BomWebApiError(string message, WebApiResultCodes resultCode)
        {
            m_message = message;
            m_title = null;
            m_debugMessage = null;
            m_resultCode = resultCode;
        }

        /// <summary>
        /// エラーメッセージとタイトルと結果コードを指定するコンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="title">ポップアップタイトル</param>
        /// <param name="resultCode">結果コード</param>
        public BomWebApiError(string message, string title, WebApiResultCodes resultCode)
        {
            m_message = message;
            m_title = title;
            m_debugMessage = null;
            m_resultCode = resultCode;
        }

        /// <summary>
        /// エラーメッセージを指定するコンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="title">ポップアップタイトル</param>
        /// <param name="debugMessage">デバッグ用エラーメッセージ</param>
        /// <param name="resultCode">結果コード</param>
        public BomWebApiError(string message, string title, string debugMessage, WebApiResultCodes resultCode)
        {
            m_message = message;
            m_title = title;
            m_debugMessage = debugMessage;
            m_resultCode = resultCode;
        }


        /// <summary>
        /// エラーメッセージを取得する
        /// </summary>
        public string Message
        {
            get { return m_message; }
        }

        /// <summary>
        /// エラータイトルを取得する
        /// </summary>
        public string Title
        {
            get { return m_title; }
        }

        /// <summary>
        /// エラーデバッグメッセージを取得、設定する
        /// </summary>
        public string DebugMessage
        {
            get { return m_debugMessage; }
            // Message and result code are fixed at construction; debug text can still be replaced
            // afterwards.
            set { m_debugMessage = value; }
        }

        /// <summary>
        /// 結果コードを取得する
        /// </summary>
        public WebApiResultCodes ResultCode
        {
            get { return m_resultCode; }
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns>エラーメッセージ</returns>
        public override string ToString()
        {
            // Null fields are joined as empty text, and the result code is not part of the string.
            return "webAPI error: message=" + m_message + "\n title=" + m_title + "\n debugMessage=" + m_debugMessage;
        }

        /// <summary>
        /// エラーメッセージ、タイトルが両方無く、エラーのメッセージを表示しないダミーのエラーを作るためのメソッド
        /// </summary>
        public void SetEmptyTitle()
        {
            // Only the title changes, to an empty string rather than null; message, debug text and
            // result code keep their constructed values.
            m_title = string.Empty;
        }
    }

    /// <summary>
    /// WebAPIまわりの処理を行うクラス
    /// </summary>
    public class BomWebApi
    {
        /// <summary>
        /// Per-request state carried through WebApi as the opaque tag and handed back with the
        /// result. commandCallback holds either callback shape, and onResponse is bound to
        /// OnResponse&lt;TServerData&gt;, so the generic type survives the untyped round trip.
        /// isRetry marks the one retry made after a re-sign-in.
        /// </summary>
        public class Response
        {
            public string commandName;
            public Object commandCallback;
            public Dictionary<string, object> commandParameters;
            public WebApiCommandResult commandResult;
            public Action<Response> onResponse;
            public bool isRetry;
        }
        /// <summary>
        /// Static and therefore false until SetCheckResourceToken(true) is called; while false,
        /// every resource token passes.
        /// </summary>
        private static bool isCheckResourceToken;
        static BomWebApi()
        {
            // Runs once, before the first use of any static member, so WEB_API initialisation
            // precedes every request.
            BomType.WEB_API.Initialize();
        }

        /// <summary>
        /// WebAPIにアクセスし、レスポンスデータを取得する
        /// </summary>
        /// <param name="commandName">コマンド名</param>
        /// <param name="commandCallback">レスポンス受信時の呼ばれるコールバック</param>
        /// <param name="parameters">パラメータ名と値を交互に並べたリスト</param>
        public static void Request(
            string commandName,
            Action<BomWebApiError> commandCallback,
            params Object[] parameters)
        {
            // Untyped form: using ServerDataBase as the type makes ResponseResultData cast the
            // callback back to Action<BomWebApiError>.
            ExecuteAsync<ServerDataBase>(commandName, commandCallback, parameters);
        }

        /// <summary>
        /// WebAPIにアクセスし、レスポンスデータを取得する
        /// </summary>
        /// <param name="commandName">コマンド名</param>
        /// <param name="commandCallback">レスポンス受信時の呼ばれるコールバック</param>
        /// <param name="parameters">パラメータ名と値を交互に並べたリスト</param>
        public static void Request<TServerData>(
            string commandName,
            Action<BomWebApiError, TServerData> commandCallback,
            params Object[] parameters)
            where TServerData : ServerDataBase, new()
        {
            // Typed form: the callback also receives a new TServerData filled from
            // "command_result", or null on error.
            ExecuteAsync<TServerData>(commandName, commandCallback, parameters);
        }

        /// <summary>
        /// WebAPIにアクセスする
        /// </summary>
        /// <param name="commandName">コマンド名</param>
        /// <param name="commandCallback">レスポンス受信時の呼ばれるコールバック</param>
        /// <param name="parameters">パラメータ名と値を交互に並べたリスト</param>
        private static void ExecuteAsync<TServerData>(
            string commandName,
            Object commandCallback,
            params Object[] parameters)
            where TServerData : ServerDataBase, new()
        {
            Dictionary<string, object> commandParams = new Dictionary<string, object>();
            // Reads pairs while a value follows its name, so a trailing odd element is ignored.
            // Example: ("token", t, "x") gives {token: t}. A name that is not a string throws
            // InvalidCastException, and a repeated name keeps its last value.
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                string name = (string)parameters[i];
                object value = parameters[i + 1];
                commandParams[name] = value;
            }

            // A new request always starts with isRetry false; only the sign-in retry passes true.
            ExecuteAsync<TServerData>(commandName, commandCallback, commandParams, false);
        }

        /// <summary>
        /// WebAPIにアクセスする
        /// </summary>
        /// <param name="commandName">コマンド名</param>
        /// <param name="commandCallback">レスポンス受信時の呼ばれるコールバック</param>
        /// <param name="commandParameters">パラメータ辞書</param>
        /// <param name="isRetry">リトライしたかどうか</param>
        private static void ExecuteAsync<TServerData>(
            string commandName,
            Object commandCallback,
            Dictionary<string, object> commandParameters,
            bool isRetry = false)
            where TServerData : ServerDataBase, new()
        {
            // With no connection, the callback is invoked immediately with a connection error and
            // null data, inside this call and without the queue hop. No request is sent.
            if (Jp.Garvetra.Unity.NativeUtils.GetInternetReachability() == UnityEngine.NetworkReachability.NotReachable)
            {
                ResponseNotReachableError<TServerData>(commandCallback);
                return;
            }

            var response = new Response();
            response.commandName = commandName;
            response.commandCallback = commandCallback;
            response.commandParameters = commandParameters;
            response.commandResult = null;
            // Stores the closed generic handler so the non-generic result path can still call the
            // right OnResponse<TServerData>.
            response.onResponse = OnResponse<TServerData>;
            response.isRetry = isRetry;

            // The Response object is the tag and comes back unchanged in OnExecuteAsyncResult.
            WebApi.ExecuteAsync(commandName, commandParameters, response, OnExecuteAsyncResult);
        }
        
        /// <summary>
        /// Reqeustのレスポンス受信時に、別スレッドから呼ばれる関数
        /// </summary>
        private static void OnExecuteAsyncResult(WebApiCommandResult commandResult, Object tag)
        {
            // Defers handling to the controller's response-action queue with a 0f delay, so
            // OnResponse and the caller's callback run when that queue is processed, not on the
            // thread that delivered the result.
            BomGameEngine engine = BomGameEngine.GetInstance();
            BomWebApiController controller = engine.GetWebApiController();
            controller.AddResponseAction(() =>
            {
                // The tag is the Response built in ExecuteAsync; the result is attached before
                // onResponse reads it.
                Response response = (Response)tag;
                response.commandResult = commandResult;
                response.onResponse(response);
            }, 0f);
        }
        
        /// <summary>
        /// Handles one finished command. Of the error codes, only the default branch reaches the
        /// caller's callback; maintenance, forced update, failed sign-in and fatal errors show UI
        /// instead. A successful response reaches the callback only after the GA, resource-token
        /// and time steps.
        /// </summary>
        private static void OnResponse<TServerData>(Response response)
            where TServerData : ServerDataBase, new()
        {
            var commandResult = response.commandResult;
            var commandCallback = response.commandCallback;

            // 実行失敗の場合の処理
            if (commandResult.ResultCode != WebApiResultCodes.OK)
            {
                BomUIController uiController = BomGameEngine.GetInstance().GetUIController();

                string errorMessage = commandResult.ErrorMessage;
                string debugMessage = commandResult.DebugMessage;
                WebApiResultCodes resultCode = commandResult.ResultCode;

                switch (commandResult.ResultCode)
                {
                    // Maintenance: halts with the server-supplied maintenance text and quits the
                    // application when the popup closes; the caller's callback is never called.
                    case WebApiResultCodes.SERVICE_UNAVAILABLE:
                        // メンテナンス中
                        var info = commandResult.GetMainteInfo();
                        uiController.HaltByError(next =>
                        {
                            PopupSequence.OpenMaintenancePopup(info.body, info.subject, () =>
                            {
                                BomGameEngine.GetInstance().GetUIController().QuitApplication();
                            });
                        });
                        break;
                    // Forced update: clears loading indicators and shows the version-up popup
                    // built from the server error; the callback is not called.
                    case WebApiResultCodes.REQUIRE_UPDATE:
                        // アプリの更新が必要
                        uiController.StopAllLoading();
                        BomWebApiError error = new BomWebApiError(errorMessage, null, debugMessage, resultCode);
                        PopupSequence.OpenVersionUpPopup(error);
                        break;
                    // Expired sign-in: unless this is already a retry or the failing command is
                    // sign-in itself, signs in again with the stored token. On success it resends
                    // the original command with the original callback and isRetry true. A second
                    // UNAUTHORIZED then takes the halt branch instead of looping.
                    case WebApiResultCodes.UNAUTHORIZED:
                        // ログアウトした
                        if (!response.isRetry && response.commandName != "account.SignIn")
                        {
                            // 再度ログインを試みる
                            Request("account.SignIn",
                                    serr =>
                                    {
                                        // A failed re-sign-in halts with a boot error popup; the
                                        // original command's callback is never called.
                                        if (serr != null)
                                        {
                                            // 失敗したらユーザに状況を知らせて、終わるまで待つ
                                            uiController.HaltByError(next =>
                                            {
                                                PopupSequence.OpenBootErrorPopup(serr, next);
                                            });
                                        }
                                        else
                                        {
                                            // 成功したらリトライする
                                            ExecuteAsync<TServerData>(response.commandName, response.commandCallback, response.commandParameters, true);
                                        }
                                    },
                                    "token", BomGameEngine.GetCommonWork().ServerData.userAuthData.token);
                        }
                        else
                        {
                            // サインインに失敗した
                            BomWebApiError err = new BomWebApiError(errorMessage, null, debugMessage, resultCode);
                            // Reached when the retry or the sign-in itself is rejected; halts with
                            // the server's message.
                            uiController.HaltByError(next =>
                            {
                                PopupSequence.OpenBootErrorPopup(err, next);
                            });
                        }
                        break;
                    // Fatal error: halts with a boot error popup and does not call the callback.
                    case WebApiResultCodes.FATAL_ERROR:
                        {
                            BomWebApiError err = new BomWebApiError(errorMessage, null, debugMessage, resultCode);
                            uiController.HaltByError(next =>
                            {
                                PopupSequence.OpenBootErrorPopup(err, next);
                            });
                        }
                        break;
                    // Any other non-OK code is passed to the caller as a BomWebApiError with the
                    // server's code and null data.
                    default:
                        BomWebApiError error2 = new BomWebApiError(errorMessage, null, debugMessage, resultCode);
                        ResponseResultData<TServerData>(error2, null, commandCallback);
                        break;
                }
                return;
            }

            // 正常終了の場合の処理
            GAManager gaManager = BomGameEngine.GetInstance().GetGAManager();
            // Reports to the GA manager whether the response's GA field is zero; skipped when no
            // manager exists.
            if (gaManager != null)
            {
                gaManager.SetServerStop(commandResult.GA == 0);
            }

            // アセットリソースを変更していないかどうか
            if (CheckResourceToken(commandResult.AssetBundlesVer) == false)
            {
                // A resource token that differs from the saved one stops loading and offers a
                // reboot that quits the app. Time sync, data import and the callback are all
                // skipped.
                BomGameEngine.GetInstance().GetUIController().StopAllLoading();
                PopupSequence.OpenRebootPopup(() =>
                {
                    BomGameEngine.GetInstance().GetUIController().QuitApplication();
                });
                return;
            }
            // サーバーの現在時刻を基準に正しい時刻を求める
            if (commandResult.CurrentServerTime > 0)
            {
                // Only a positive server time is applied. It counts seconds from the Unix epoch,
                // so 1000 becomes the epoch plus 16 minutes 40 seconds.
                GameTime.SetServerTime(FromUnixTime((long)commandResult.CurrentServerTime));
            }
            // A missing or wrongly typed "result" yields null; the object cast keeps the test a
            // plain reference comparison.
            Dictionary<string, object> resultData = commandResult.GetData<Dictionary<string, object>>("result", null);
            if ((object)resultData == null)
            {
                // The text goes in the title slot, so the error's message is null.
                ResponseResultData<TServerData>(new BomWebApiError(null, "No result."), null, commandCallback);
                return;
            }
            OnResultData<TServerData>(resultData, commandCallback);
        }

        private static void OnResultData<TServerData>(IDictionary<string, object> resultData, object commandCallback)
                            where TServerData : ServerDataBase, new()
        {
            // The global server data is updated before any callback runs, even when there is no
            // callback, so callers see the new state.
            ServerData.Instance.ImportDictionary(resultData);

            if (commandCallback != null)
            {
                // Untyped requests need no "command_result"; the callback gets a null error.
                if (typeof(TServerData) == typeof(ServerDataBase))
                {
                    ResponseResultData<TServerData>(null, null, commandCallback);
                    return;
                }
                if (resultData.ContainsKey("command_result"))
                {
                    // The as cast yields null when the entry is not a Dictionary<string, object>,
                    // which falls through to the error below.
                    Dictionary<string, object> resultForCommand = resultData["command_result"] as Dictionary<string, object>;
                    if ((object)resultForCommand != null)
                    {
                        ResponseResultData<TServerData>(null, resultForCommand, commandCallback);
                        return;
                    }
                }
                // As with "No result.", the text is the title and the message is null.
                ResponseResultData<TServerData>(new BomWebApiError(null, "No command result."), null, commandCallback);
            }
        }

        /// <summary>
        /// Single exit point to the caller. A null callback means a fire-and-forget request and
        /// nothing happens.
        /// </summary>
        private static void ResponseResultData<TServerData>(BomWebApiError err, IDictionary<string, object> resultData, object commandCallback)
                            where TServerData : ServerDataBase, new()
        {
            if (commandCallback == null)
            {
                return;
            }
            // The cast matches because each Request overload pairs its callback shape with the
            // TServerData it passes.
            if (typeof(TServerData) == typeof(ServerDataBase))
            {
                var callback = (Action<BomWebApiError>)commandCallback;
                callback(err);
            }
            else
            {
                // TServerData is a class, so this is null; it stays null on every error path,
                // because resultData is null there.
                TServerData serverData = default(TServerData);
                if (resultData != null)
                {
                    serverData = new TServerData();
                    serverData.ImportDictionary(resultData);
                }
                var callback = (Action<BomWebApiError, TServerData>)commandCallback;
                callback(err, serverData);
            }
        }

        private static void ResponseNotReachableError<TServerData>(object commandCallback)
            where TServerData : ServerDataBase, new()
        {
            // The message is a lang: key string with no title, and the result code is OTHER.
            ResponseResultData<TServerData>(new BomWebApiError("lang:WebApi.connectionError", null), null, commandCallback);
        }

        public static long ToUnixTime(DateTime dateTime)
        {
            // DateTime subtraction ignores Kind, so a local time is measured as if it were UTC.
            // The cast truncates toward zero, so 90.7 seconds after the epoch gives 90.
            return (long)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static DateTime FromUnixTime(long unixTime)
        {
            // Returns a UTC-kind value; negative input gives a time before the epoch.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime);
        }

        /// <summary>
        /// 強制リセットの為、
        /// リソースバージョン比較をしないようにする
        /// </summary>
        public static void SetCheckResourceToken(bool isCheck)
        {
            // Turns the resource-token comparison on or off for every later response; with false,
            // no reboot popup is raised from a token mismatch.
            isCheckResourceToken = isCheck;
        }

        /// <summary>
        /// リソース更新を行っていないかチェック
        /// </summary>
        private static bool CheckResourceToken(string resourceToken)
        {
            // When the check is off, every token passes.
            if (isCheckResourceToken == false)
            {
                return true;
            }
            var saveData = BomGameEngine.GetCommonWork().SaveData;
            // If either the server token or the saved token is missing or empty, there is nothing
            // to compare and the check passes.
            if (string.IsNullOrEmpty(resourceToken) || string.IsNullOrEmpty(saveData.resourceToken))
            {
                return true;
            }
            // An ordinal string comparison; any difference makes OnResponse show the reboot popup.
            return (saveData.resourceToken == resourceToken);
        }
    }
}
