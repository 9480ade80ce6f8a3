/*
 * Represents one news item from the server: an id string, an ordering number, a kind, a revision,
 * a subject and body, start, end and modified times, and a read flag. Import reads each field by
 * snake_case key before the base import. ExecuteClear puts each field back to its initializer
 * value before the base clear.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class NewsData : ServerDataBase {

		/// <summary>
		/// These constants are not applied during import: kind is stored as whatever int arrives,
		/// including values outside this set.
		/// </summary>
		public const int UNKNOW = 0;
		public const int INFORMATION = 1;
		public const int IMPORTANT = 2;
		public const int MAINTENANCE = 3;
		public const int TOPNEWS = 99;

        public string id = string.Empty;
		public int orderNo;
		public int kind;
		public int rev;
		public string subject = string.Empty;
		public string body = string.Empty;
		public DateTime startTime = BomWebApi.FromUnixTime(0);
		public DateTime endTime = BomWebApi.FromUnixTime(0);
		public DateTime modified = BomWebApi.FromUnixTime(0);
		/// <summary>
		/// Imported from the read key and reset to false on clear. Nothing in this class sets it
		/// any other way.
		/// </summary>
		public bool read;

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportString(dict,   "id",       ref this.id);
            TryImportInt(dict,      "order_no", ref this.orderNo);
            TryImportInt(dict,      "kind",     ref this.kind);
            TryImportInt(dict,      "rev",      ref this.rev);
            TryImportString(dict,   "subject",  ref this.subject);
            TryImportString(dict,   "body",     ref this.body);
            TryImportDateTime(dict, "start_time",  ref this.startTime);
            TryImportDateTime(dict, "end_time",    ref this.endTime);
            TryImportDateTime(dict, "modified",    ref this.modified);
            TryImportBool(dict,     "read",     ref this.read);
            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.id     = string.Empty;
            this.orderNo    = 0;
            this.kind       = 0;
            this.rev        = 0;
            this.subject = string.Empty;
            this.body = string.Empty;
            this.startTime = BomWebApi.FromUnixTime(0);
            this.endTime = BomWebApi.FromUnixTime(0);
            this.modified = BomWebApi.FromUnixTime(0);
            this.read   = false;
            base.ExecuteClear();
        }
	}
}
