/*
 * Holds the callback, command name and caller tag for one asynchronous call; Dispose clears the
 * callback and tag references.
 */
namespace Garvetra.Wt
{
	using System;

	// 非同期実行時の状態
	internal class WebApiExecuteState : IDisposable
	{
		public WebApiExecuteState()
		{
			CallBack			= null;
			CommandName			= string.Empty;
			Tag					= null;
		}

		public WebApiExecuteAsyncCallback					CallBack						{ get; set; }
		public string										CommandName						{ get; set; }
		public Object										Tag								{ get; set; }
		
		public void Dispose()
		{
			Tag				= null;
			CallBack		= null;
		}
	}
}
