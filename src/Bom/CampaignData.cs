/*
 * Describes a server campaign row and also acts as the container for a list of such rows in items,
 * which OnImport fills. The query methods filter items by kind and keep only entries where
 * IsRunning is true. IsRunning checks the enable flag, the inclusive repeatStart–repeatEnd range,
 * a weekday bitmask, an hour bitmask and a minute window, all against one time value. That time is
 * GameTime.Now unless a time is passed in. After filling items, OnImport schedules a device
 * notification for each KIND_LOCAL_NOTIFICATION row, using GetNearDateByAfterHour to pick when it
 * fires.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Jp.Garvetra.Unity;

namespace Bom
{
    /// <summary>
    /// Campaign data.
    /// +-------------+-------------+------+-----+---------+-------+
    /// | Field       | Type        | Null | Key | Default | Extra |
    /// +-------------+-------------+------+-----+---------+-------+
    /// | id | int(11)     | NO   | PRI | NULL    |       |
    /// | description | text |  | NO  |  NULL  |       |
    /// | kind | int(11)     | NO   | PRI | NULL    |       |
    /// | value1_type | varchar(16) |  | NO  |     |       |
    /// | value1 | text |  | NO  |  NULL  |       |
    /// | value2_type | varchar(16) |  | NO  |     |       |
    /// | value2 | text |  | NO  |  NULL  |       |
    /// | value3_type | varchar(16) |  | NO  |     |       |
    /// | value3 | text |  | NO  |  NULL  |       |
    /// | value4_type | varchar(16) |  | NO  |     |       |
    /// | value4 | text |  | NO  |  NULL  |       |
    /// | value5_type | varchar(16) |  | NO  |     |       |
    /// | value5 | text |  | NO  |  NULL  |       |
    /// | dayofweek | int(11) |  | NO  |  0  |       |
    /// | hours | int(11) |  | NO  |  0  |       |
    /// | start_minutes | int(11) | | NO | 0 | |
    /// | end_minutes | int(11) | | NO | 60 | |
    /// | minutes_flag | int(11) | | NO | 0 | |
    /// | repeat_start | datetime     | NO   |     | NULL    |                |
    /// | repeat_end | datetime     | NO   |     | NULL    |                |
    /// | priority | int(11) |  | NO  | 0   |       |
    /// | enable | int(11) |  | NO  | 1   |       |
    /// | marquee | text |  | NO  |  NULL  | |
    /// +-------------+-------------+------+-----+---------+-------+
    /// 
    /// create_at & update_at are in ServerDataBase
    /// id is start from 1
    /// </summary>
    [System.Serializable]
    public class CampaignData : ServerDataBase
    {
        /// <summary>
        /// These kind codes are compared with the kind field by the filter methods. Only
        /// KIND_LOCAL_NOTIFICATION (801) is acted on inside this class, by OnImport.
        /// </summary>
        public const int KIND_LOGIN_BONUS = 101;
        public const int KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        public const int KIND_EVENT_LOGIN_BONUS = 103;
        public const int KIND_ITEM_SHOP_SALE = 201;
        public const int KIND_ONLINE_BATTLE = 501;
        public const int KIND_FRIEND_BATTLE = 502;
        public const int KIND_LOCAL_NOTIFICATION = 801;
        public const int KIND_EVENT_ONLINE_BATTLE_DISP = 901; //イベント開始のお知らせ表示
        public const int KIND_EVENT_SWITCH = 902; //表示切り替え用スイッチ
        public const int KIND_ENQUETE = 903; //アンケートバナー表示
        public const int KIND_EVENT_ONLINE_BATTLE_MAP = 904; //イベント開始のお知らせ表示
        public const int KIND_EVENT_SINGLE_BATTLE_COINS = 905; //ボーナスステージボムコインスカウター
        public const int KIND_EVENT_ONLINE_BATTLE_BP = 906; //アンリミテッドドロップ倍率
        public const int KIND_EVENT_PRACTICE_BATTLE = 907; //練習対戦フラグ

        //	csv
        public int id = 0;
        /// <summary>
        /// 表示期間のメモ.
        /// </summary>
        public string description = string.Empty;
        /// <summary>
        /// キャンペーン種別.
        /// </summary>
        public int kind = 0;
        /// <summary>
        /// 値の型種類1.
        /// </summary>
        public string value1Type = string.Empty;
        /// <summary>
        /// 値1.
        /// </summary>
        public string value1 = string.Empty;
        /// <summary>
        /// 値の型種類2.
        /// </summary>
        public string value2Type = string.Empty;
        /// <summary>
        /// 値2.
        /// </summary>
        public string value2 = string.Empty;
        /// <summary>
        /// 値の型種類3.
        /// </summary>
        public string value3Type = string.Empty;
        /// <summary>
        /// 値3.
        /// </summary>
        public string value3 = string.Empty;
        /// <summary>
        /// 値の型種類4.
        /// </summary>
        public string value4Type = string.Empty;
        /// <summary>
        /// 値4.
        /// </summary>
        public string value4 = string.Empty;
        /// <summary>
        /// 値の型種類5.
        /// </summary>
        public string value5Type = string.Empty;
        /// <summary>
        /// 値5.
        /// </summary>
        public string value5 = string.Empty;
        /// <summary>
        /// 曜日フラグ.
        /// </summary>
        public int dayofweek = 0;
        /// <summary>
        /// 時刻(＋時刻)フラグ.
        /// </summary>
        public int hours = 0;
        /// <summary>
        /// 開始分時.
        /// </summary>
        public int startMinutes = 0;
        /// <summary>
        /// 終了分時.
        /// </summary>
        public int endMinutes = 0;
        /// <summary>
        /// 分時フラグ.
        /// </summary>
        public int minutesFlag = 0;
        /// <summary>
        /// 開始日時.
        /// </summary>
        public DateTime repeatStart = BomWebApi.FromUnixTime(0L);
        /// <summary>
        /// 終了日時.
        /// </summary>
        public DateTime repeatEnd = BomWebApi.FromUnixTime(0L);
        /// <summary>
        /// 優先度.
        /// </summary>
        public int priority = 0;
        /// <summary>
        /// 有効フラグ.
        /// </summary>
        public int enable = 0;
        /// <summary>
        /// 流れる電光文字.
        /// </summary>
        public string marquee = string.Empty;

        /// <summary>
        /// The container's child rows, filled by OnImport from a list. The rows are CampaignData
        /// too, but their own items list stays empty unless a list is imported into them.
        /// </summary>
        public List<CampaignData> items = new List<CampaignData>();

        /// <summary>
        /// ユーザーデータを取り込む
        /// </summary>
        /// <param name='dict'>
        /// Dict.
        /// </param>
        protected override void ExecuteImportDictionary(Dictionary<string, System.Object> dict)
        {
            TryImportInt(dict, "id", ref id);
            TryImportString(dict, "description", ref description);
            TryImportInt(dict, "kind", ref kind);
            TryImportString(dict, "value1_type", ref value1Type);
            TryImportString(dict, "value1", ref value1);
            TryImportString(dict, "value2_type", ref value2Type);
            TryImportString(dict, "value2", ref value2);
            TryImportString(dict, "value3_type", ref value3Type);
            TryImportString(dict, "value3", ref value3);
            TryImportString(dict, "value4_type", ref value4Type);
            TryImportString(dict, "value4", ref value4);
            TryImportString(dict, "value5_type", ref value5Type);
            TryImportString(dict, "value5", ref value5);
            // dayofweek is a bitmask read through toDayofweekFlag: bit 0 is Monday through bit 6
            // is Sunday. For example, 31 means Monday to Friday.
            TryImportInt(dict, "dayofweek", ref dayofweek);
            // hours is a bitmask read through toHourFlag, where bit n is hour n of the day. For
            // example, 1<<9 | 1<<21 = 2097664 allows 9:xx and 21:xx.
            TryImportInt(dict, "hours", ref hours);
            TryImportInt(dict, "start_minutes", ref startMinutes);
            TryImportInt(dict, "end_minutes", ref endMinutes);
            // minutesFlag matters only in IsRunning. When it is non-zero, the whole-hour and
            // wrap-around minute cases are turned off, and only startMinutes <= minute <=
            // endMinutes can match.
            TryImportInt(dict, "minutes_flag", ref minutesFlag);
            TryImportDateTime(dict, "repeat_start", ref repeatStart);
            TryImportDateTime(dict, "repeat_end", ref repeatEnd);
            TryImportInt(dict, "priority", ref priority);
            // IsRunning rejects the row only when enable is exactly 0, so any other value counts
            // as enabled.
            TryImportInt(dict, "enable", ref enable);
            TryImportString(dict, "marquee", ref marquee);

            base.ExecuteImportDictionary(dict);
        }

        /// <summary>
        /// Resets every row field, including enable to 0, so a cleared row never counts as running.
        /// items is not touched here, so a cleared container keeps its list.
        /// </summary>
        protected override void ExecuteClear()
        {
            id = 0;
            description = string.Empty;
            kind = 0;
            value1Type = string.Empty;
            value1 = string.Empty;
            value2Type = string.Empty;
            value2 = string.Empty;
            value3Type = string.Empty;
            value3 = string.Empty;
            value4Type = string.Empty;
            value4 = string.Empty;
            value5Type = string.Empty;
            value5 = string.Empty;
            dayofweek = 0;
            hours = 0;
            startMinutes = 0;
            endMinutes = 0;
            minutesFlag = 0;
            repeatStart = BomWebApi.FromUnixTime(0L);
            repeatEnd = BomWebApi.FromUnixTime(0L);
            priority = 0;
            enable = 0;
            marquee = string.Empty;
            base.ExecuteClear();
        }

        /// <summary>
        /// 指定のキャンペーンだけ抜き出し.
        /// </summary>
        /// <returns>
        /// 
        /// </returns>
        /// <param name='kindFilter'>指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;
        ///　-1の場合はフィルターしない</param>
        public List<CampaignData> GetCampaignByKind(int kindFilter = -1)
        {
            // With -1 the live items list itself is returned, so anything the caller adds or
            // removes changes items. Any other value returns a new filtered list.
            if (kindFilter == -1)
            {
                return this.items;
            }
            return this.items.Where(data => data.kind == kindFilter).ToList();
        }

        /// <summary>
        /// 指定のキャンペーンの複数を抜き出し.
        /// </summary>
        /// <returns></returns>
        /// <param name="kindFilters">指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;</param>
        public List<CampaignData> GetCampaignByKinds(int[] kindFilters)
        {
            // Array.IndexOf scans kindFilters for each row. An empty array gives an empty result,
            // and a null array makes Array.IndexOf throw ArgumentNullException.
            return this.items.Where(data => Array.IndexOf(kindFilters, data.kind) != -1).ToList();
        }

        /// <summary>
        /// 指定のキャンペーンで実施中のものだけだし抜く.
        /// </summary>
        /// <returns> 指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;
        ///　-1の場合はフィルターしない</returns>
        /// <param name='kindFilter'>
        /// Kind filter.
        /// </param>
        public List<CampaignData> GetRunningCampaign(int kindFilter = -1)
        {
            // Both branches return a new list. The kind-filtered branch builds one list in
            // GetCampaignByKind and then filters it again.
            if (kindFilter == -1)
            {
                return this.items.Where(data => data.IsRunning()).ToList();
            }
            else
            {
                return GetCampaignByKind(kindFilter).Where(data => data.IsRunning()).ToList();
            }
        }

        /// <summary>
        /// 指定のキャンペーンの複数実施中のものだけだし抜く.
        /// </summary>
        /// <returns>
        /// 
        /// </returns>
        /// <param name="kindFilters">指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;</param>
        public List<CampaignData> GetRunningCampaigns(int[] kindFilters)
        {
            // Same as GetRunningCampaign but for several kinds; the kind match is done by
            // GetCampaignByKinds.
            return GetCampaignByKinds(kindFilters).Where(data => data.IsRunning()).ToList();
        }


        /// <summary>
        /// 指定したタイプのキャンペーンが実施中かどうかを返す.
        /// </summary>
        /// <returns>指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;
        ///　-1の場合はフィルターしない</returns>
        /// <param name='kindFilter'>
        /// Kind filter.
        /// </param>
        public bool HasRunningCampaign(int kindFilter = -1)
        {
            // The kind filter is passed into IsRunning, so each row checks its own kind. The loop
            // stops at the first running match, and an empty items list gives false.
            foreach (var data in items)
            {
                if (data.IsRunning(kindFilter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// このキャンペーンが実施中かどうかを返す
        /// ローカルの時計で判定.
        /// </summary>
        /// <returns>The running.</returns>
        /// <param name='kindFilter'>指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;
        ///　-1の場合はフィルターしない。</param>
        public bool IsRunning(int kindFilter = -1)
        {
            // Uses GameTime.Now as the time to test, with all checks done in the overload below.
            return this.IsRunning(GameTime.Now, kindFilter);
        }

        /// <summary>
        /// このキャンペーンが実施中かどうかを返す.
        /// </summary>
        /// <returns>The running.</returns>
        /// <param name='t'>判定させたい時間。ローカル.</param>
        /// <param name='kindFilter'>指定のキャンペーン KIND_LOGIN_BONUS = 101;
        /// KIND_CONSECUTIVE_LOGIN_BONUS = 102;
        /// KIND_EVENT_LOGIN_BONUS = 103;
        /// KIND_ITEM_SHOP_SALE = 201;
        /// KIND_ONLINE_BATTLE = 501;
        /// KIND_FRIEND_BATTLE = 502;
        ///　-1の場合はフィルターしない</param>
        public bool IsRunning(DateTime t, int kindFilter = -1)
        {
            // The kind test comes first, so a row of another kind is rejected before any time
            // checks.
            if (kindFilter != -1)
            {
                if (this.kind != kindFilter)
                {
                    return false;
                }
            }

            if (this.enable == 0)
            {
                return false;
            }
            
            // Both ends are inclusive. A row whose repeat dates were never imported keeps the
            // FromUnixTime(0) values from the initializer.
            if (repeatStart <= t &&
                t <= repeatEnd)
            {
                // All three copies are the same t, so the Now, Start and End flags are equal. Once
                // the check below passes, their day and hour terms inside bBegin and bEnd are
                // always true.
                var tNow = t;
                var tStart = t;
                var tEnd = t;
                var flagNow = this.toDayofweekFlag(tNow);
                var flagStart = this.toDayofweekFlag(tStart);
                var flagEnd = this.toDayofweekFlag(tEnd);
                var hourNow = this.toHourFlag(tNow);
                var hourStart = this.toHourFlag(tStart);
                var hourEnd = this.toHourFlag(tEnd);
                // Both t's weekday bit and hour bit must be set. For example, a Wednesday at 14:xx
                // gives a day flag of 1<<2 = 4 and an hour flag of 1<<14 = 16384.
                if ((dayofweek & flagStart) != 0 &&
                    (hours & hourStart) != 0)
                {
                    // Given the check above, this reduces to minutesFlag == 0 && startMinutes ==
                    // 0, which means the window opens at the top of the hour.
                    bool bBegin = minutesFlag == 0 && startMinutes == 0 && (dayofweek & flagNow) != 0 && (hours & hourNow) != 0;
                    // Likewise this reduces to minutesFlag == 0 && endMinutes == 59, which means
                    // the window runs to the end of the hour.
                    bool bEnd = minutesFlag == 0 && endMinutes == 59 && (dayofweek & flagEnd) != 0 && (hours & hourEnd) != 0;
                    if (!bBegin)
                    {
                        // When endMinutes < startMinutes the window wraps past the hour. Both
                        // bBegin and bEnd are then set, so each half can be tested below.
                        bBegin = minutesFlag == 0 && (dayofweek & flagNow) != 0 && (hours & hourNow) != 0 && endMinutes < startMinutes;
                    }
                    if (!bEnd)
                    {
                        bEnd = minutesFlag == 0 && (dayofweek & flagEnd) != 0 && (hours & hourEnd) != 0 && endMinutes < startMinutes;
                    }
                    // Start 0, end 59 and minutesFlag 0 cover the whole hour, so any minute
                    // matches.
                    if (bBegin && bEnd && startMinutes <= endMinutes)
                    {
                        return true;
                    }
                    // This is the plain inclusive window. For example, start 10 and end 20 match
                    // 14:10 through 14:20.
                    if (startMinutes <= tStart.Minute && tStart.Minute <= endMinutes)
                    {
                        return true;
                    }
                    // This is the early half of a wrapped window. With start 50 and end 10, 14:05
                    // matches here because 5 <= 10.
                    if (bBegin && tStart.Minute <= endMinutes)
                    {
                        return true;
                    }
                    // This is the late half of a wrapped window. With start 50 and end 10, 14:55
                    // matches here because 50 <= 55, while 14:30 fails every test and returns
                    // false.
                    if (bEnd && startMinutes <= tStart.Minute)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// この時刻から何時間後以降の適用時刻で一番直近のものを返す.
        /// </summary>
        /// <returns>The near date by after hour.</returns>
        /// <param name='hour'>Hour.</param>
        public DateTime GetNearDateByAfterHour(float hour)
        {
            // A zero mask allows no day or no hour, so MaxValue is returned as the value meaning
            // no time found.
            if (this.dayofweek == 0 || this.hours == 0)
            {
                return DateTime.MaxValue;
            }

            // The search starts hour hours from now, and fractions count: 1.5 adds 90 minutes.
            var nextUpdate = GameTime.Now.AddHours(hour);

            //何分に動かすか.
            var okMinuteLoopCount = 0;
            // This steps one minute at a time until the minute is inside [startMinutes,
            // endMinutes]. For example, 10:45 with window 0–15 reaches 11:00 after 15 steps. A
            // wrapped window (start > end) can never match, so it returns MaxValue after 61 steps.
            while (startMinutes > nextUpdate.Minute || nextUpdate.Minute > endMinutes)
            {
                nextUpdate = nextUpdate.AddMinutes(1.0);
                okMinuteLoopCount++;
                if (okMinuteLoopCount > 60)
                {
                    //見つからなかった場合
                    return DateTime.MaxValue;
                }
            }

            //何時に動かすか.
            var okHourLoopCount = 0;
            // Adding whole hours leaves the minute unchanged, so the minute window stays met while
            // the search looks for an allowed hour. It gives up after 25 tries.
            while ((this.hours & this.toHourFlag(nextUpdate)) == 0)
            {
                nextUpdate = nextUpdate.AddHours(1.0);
                okHourLoopCount++;
                if (okHourLoopCount > (24))
                {
                    //見つからなかった場合
                    return DateTime.MaxValue;
                }
            }

            //何曜日に動かすか.
            var okDayLoopCount = 0;
            // Adding whole days leaves the hour and minute unchanged, so the returned time meets
            // the minute window, the hour mask and the day mask. It gives up after 8 tries.
            while ((this.dayofweek & toDayofweekFlag(nextUpdate)) == 0)
            {
                nextUpdate = nextUpdate.AddDays(1.0);
                okDayLoopCount++;
                if (okDayLoopCount > 7)
                {
                    //見つからなかった場合
                    return DateTime.MaxValue;
                }
            }

            // Neither enable nor repeatStart/repeatEnd is consulted, so the result can fall
            // outside the campaign's date range.
            return nextUpdate;
        }

        #region カレンダーチェック

        /// <summary>
        /// 時間の曜日をフラグに変換する.
        /// </summary>
        /// <returns>The dayofweek flag.</returns>
        /// <param name='dt'>Dt.</param>
        protected int toDayofweekFlag(DateTime dt)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6. Sunday is moved to 7, so the result
            // is Monday → 1 up to Sunday → 1<<6 = 64.
            var dayOfWeek = (int)dt.DayOfWeek;
            if( dayOfWeek == 0 )
            {
                dayOfWeek = 7; //日曜だけは７にしたい
            }

            if (1 <= dayOfWeek && dayOfWeek <= 7)
            {
                return (1 << (dayOfWeek-1));
            }
            return 0;
        }

        /// <summary>
        /// 時間の時間をフラグに変換する.
        /// </summary>
        /// <returns>The hour flag.</returns>
        /// <param name='dt'>Dt.</param>
        protected int toHourFlag(DateTime dt)
        {
            // The hour is 0–23, giving flags from 1 up to 1<<23 = 8388608, which fits in an int.
            var hour = dt.Hour;
            if (0 <= hour && hour <= 23)
            {
                return (1 << hour);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// This fills items first, because GetCampaignByKind below reads it.
        /// </summary>
        protected override void OnImport(IList<object> list)
        {
            this.TryImportObjectList<CampaignData>(list, ref items);
            var campaigns = this.GetCampaignByKind(KIND_LOCAL_NOTIFICATION);
            foreach (var campaign in campaigns)
            {
                // For notification rows, value1 is the message text, value2 is the hours-from-now
                // offset and value3 is the notification id.
                var message = campaign.value1;
                float afterHourFloat;
                // float.TryParse here uses the current culture, so the decimal separator follows
                // the device locale. A row that fails to parse is skipped without scheduling.
                if (!float.TryParse(campaign.value2, out afterHourFloat))
                {
                    continue;
                }
                int id;
                if (!int.TryParse(campaign.value3, out id))
                {
                    continue;
                }
                // If no slot is found, this is DateTime.MaxValue, and it is passed on to
                // SetNotification unchanged.
                var nextUpdate = campaign.GetNearDateByAfterHour(afterHourFloat);
                // Any pending notification with this id is removed before it is set again, so each
                // import reschedules it.
                NativeUtils.RemoveNotification(id);
                NativeUtils.SetNotification(id, string.Empty, message, nextUpdate);
            }
        }
    }
}
