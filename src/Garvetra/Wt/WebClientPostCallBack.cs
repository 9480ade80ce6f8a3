namespace Garvetra.Wt
{
	// WebClient.AsyncPost の終了コールバック(通信スレッドから呼ばれる)
	public delegate void WebClientPostCallBack( WebData data, object state );
}
