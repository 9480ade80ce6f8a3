namespace Garvetra.Wt
{
	/// <summary>
	/// WebApi.ExecuteAsync の結果を受け取るコールバック(通信スレッドから呼ばれる)
	/// </summary>
	public delegate void WebApiExecuteAsyncCallback(WebApiCommandResult commandResult, object tag);
}
