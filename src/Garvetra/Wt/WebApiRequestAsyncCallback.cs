namespace Garvetra.Wt
{
	/// <summary>
	/// WebApiClient.RequestAsync の結果を受け取るコールバック(復号したJsonを渡す)
	/// </summary>
	public delegate void WebApiRequestAsyncCallback(WebData data, string responseJson, object state);
}
