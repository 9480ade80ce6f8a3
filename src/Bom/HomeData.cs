/*
 * Keeps a string-to-int badge map from badge_info and a ranking expiry from ranking_expire. It
 * compares that expiry with GameTime.Now to tell whether ranking is over and to build a localized
 * string of the time that remains.
 */
using System;
using System.Collections.Generic;

namespace Bom {
    [System.Serializable]
    public class HomeData : ServerDataBase {

        public Dictionary<string, int> badgeMap = new Dictionary<string, int>();
        public DateTime rankingExpireTime = BomWebApi.FromUnixTime(0);

        protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
        {
            TryImportIntDictionary(dict, "badge_info",     ref this.badgeMap, true);
            TryImportDateTime(dict, "ranking_expire", ref this.rankingExpireTime);

            base.ExecuteImportDictionary(dict);
        }

        protected override void ExecuteClear()
        {
            this.badgeMap .Clear();
            this.rankingExpireTime = BomWebApi.FromUnixTime(0);

            base.ExecuteClear();
        }

        /// <summary>
        /// Only an expiry strictly earlier than GameTime.Now counts as expired, so an expiry equal
        /// to now is still live.
        /// </summary>
        public bool IsRankingExpired() {
            return (this.rankingExpireTime < GameTime.Now);
        }

        public System.TimeSpan GetRankingRemainTime()
        {
            return (this.rankingExpireTime - GameTime.Now);
        }

        public string GetRankingRemainTimeString() {

            string result;

            if ( this.IsRankingExpired() ) {
                result = string.Format(LORBERIA.UIController.GetLang("lang:rankingDateString"), 0, 0);
            } else {
                TimeSpan timeLeft = this.GetRankingRemainTime();
                // TotalHours folds whole days into the hour figure and is truncated to an int,
                // while Minutes is only the minute part. For example, 1 day 2 h 30 min left gives
                // 26 and 30.
                result = string.Format( LORBERIA.UIController.GetLang("lang:rankingDateString"), (int)timeLeft.TotalHours, (int)timeLeft.Minutes );
            }

            return result;
        }

        /// <summary>
        /// A missing key yields 0 instead of throwing.
        /// </summary>
        public int GetBadge(string key) {
            if ( this.badgeMap.ContainsKey(key) ) {
                return this.badgeMap[key];
            }

            return 0;
        }

        /// <summary>
        /// These hooks are empty overrides with no base call, so any base-class behaviour for them
        /// is skipped in HomeData.
        /// </summary>
        protected override void OnImportDictionary()
        {
        }

        protected override void OnClear()
        {
        }
    }
}
