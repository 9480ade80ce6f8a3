/*
 * Holds the start and end times, subject and body of a maintenance notice, read from the
 * "mainteInfo" entry of a response dictionary.
 */
namespace Garvetra.Wt
{
    using System.Collections.Generic;

	//メンテナンス情報
	public class WebApiMainteInfo
	{
		public long startTime;		//開始時刻。
		public long endTime;		//終了時刻。
		public string subject = string.Empty;		//件名。
		public string body = string.Empty;		//本文。

		public WebApiMainteInfo() {}

		public long StartTime { get { return startTime; } }
		public long EndTime { get { return endTime; } }

		public string Subject { get { return subject; } }
		public string Body { get { return body; } }

		// @brief 生成
		public void SetMainteInfo( IDictionary<string, object> resultData )
		{
			if( resultData != null )
			{
				// If the entry is absent or is not a dictionary, the fields keep their earlier
				// values, which start at 0 and empty strings.
				if( resultData.ContainsKey( "mainteInfo" ) == true )
				{
					IDictionary<string,object> info		= resultData[ "mainteInfo" ] as IDictionary<string,object>;
					if( info != null)
					{
                        // All four keys must be present and non-null. The times go through
                        // ToString and long.Parse, so the stored values may be numbers or numeric
                        // strings.
                        startTime = long.Parse( info["start_time"].ToString());
                        endTime = long.Parse( info["end_time"].ToString());

						subject=info["subject"].ToString();
                        body = info["body"].ToString();
					}
				}
			}
		}
	}
}
