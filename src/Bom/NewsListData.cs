/*
 * Wraps the news_list array as NewsData entries. Clearing empties that same list instance in place
 * and then runs the base clear.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
	[System.Serializable]
	public class NewsListData : ServerDataBase {
		public List<NewsData> newsList = new List<NewsData>();

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportObjectList<NewsData>(dict, "news_list", ref this.newsList);
            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.newsList.Clear();
            base.ExecuteClear();
        }
	}
}
