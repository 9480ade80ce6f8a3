/*
 * Holds a list of news entries and a single movie URL from the server. The list is imported as
 * BomberNewsDetailData objects and emptied in place on clear, while the URL resets to empty.
 */
namespace Bom
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using UnityEngine.Events;

    [Serializable]
    public class BomberNewsData :
        ServerDataBase
    {
        public List<BomberNewsDetailData>    newsList = new List<BomberNewsDetailData> (); // 情報リスト
        public string                        movieUrl = string.Empty;                      // アクセスURL

        protected override void ExecuteImportDictionary( Dictionary<string, object> dict )
        {
            this.TryImportObjectList<BomberNewsDetailData>(dict, "news_list", ref newsList);
            TryImportString (dict , "movie_url"  , ref movieUrl);

            base.ExecuteImportDictionary (dict);
        }

        protected override void ExecuteClear()
        {
            newsList.Clear();
            movieUrl = string.Empty;

            base.ExecuteClear();
        }
    }
}
