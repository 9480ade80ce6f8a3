/*
 * Turns a custom-scheme URL into an in-app action. Run parses the URL with System.Uri, checks the
 * scheme, maps the host to an EVENT member and dispatches to one handler; friend battle, web view
 * and browser also read the parsed query. Except OpenBrowser, each handler only queues a closure
 * on the web API controller's response-action queue. That closure passes the real transition to
 * the caller's preAction hook, which must call it to continue. A true result means the action was
 * recognised and scheduled (or, for a locked battle mode, deliberately ignored), not that it has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// URLスキーマによるアクション操作
    /// </summary>
    public class BomURLScheme
    {
        /// <summary>
        /// Uri.Scheme is returned in lowercase, so an upper-case scheme in the URL still matches
        /// this constant. Any other scheme makes Run return false before the host is examined.
        /// </summary>
        private const string BOM_SCHEME = "vsbomber";

        /// <summary>
        /// Each member name doubles as the URL host that selects it, so renaming a member changes
        /// which URLs are accepted. Every member has a case in Run's switch.
        /// </summary>
        private enum EVENT
        {
            escape,         // エスケープキー
            gotoHome,       // ホーム
            gotoInformation,// お知らせ
            gotoGift,       // プレゼントBOX
            gotoAchievement,// バトルレコード
            gotoSetting,    // 各種設定
            gotoShop,       // アイテムショップ
            gotoDiaShop,    // ダイヤショップ
            gotoRanking,    // ランキング
            gotoComBattle,  // COM対戦
            gotoOnline,     // オンライン対戦
            gotoFriend,     // 友達対戦
            openWebview,    // WEBビューの表示
            openBrowser     // ブラウザの表示
        }

        /// <summary>
        /// Holds no state; all work is done by static methods, so Run needs no instance.
        /// </summary>
        public BomURLScheme()
        {
        }

        /// <summary>
        /// プリアクションのデフォルト
        /// </summary>
        /// <param name="onFinish">処理終了コールバック</param>
        /// <param name="flag">フラグ（未使用）</param>
        private static void defaultPreAction(Action onFinish, bool flag)
        {
            // Runs the transition at once and ignores the flag, so without a caller hook every
            // queued handler simply performs its screen change.
            onFinish();
        }

        /// <summary>
        /// URLスキーマで渡された文字列に割り当てられた操作を実行する
        /// 操作が存在しない場合はfalseを返す
        /// </summary>
        /// <param name="urlString">操作文字列</param>
        /// <returns>操作可能ならtrue、存在しない場合はfalse</returns>
        public static bool Run(string urlString, Action<Action, bool> preAction = null)
        {
            // Replacing null here lets every handler call preAction without its own null check.
            if (preAction == null)
            {
                preAction = defaultPreAction;
            }

            // Any exception inside is swallowed and Run returns false. Examples are a malformed
            // URL, a query piece with no '=' (ParseQuery reads index 1 of the split) or a repeated
            // query key (ToDictionary rejects duplicates). A missing url parameter in OpenWebview
            // or OpenBrowser has the same result.
            try
            {
                Uri uri = new Uri(urlString);
                string host = uri.Host;
                // The query is parsed before the scheme check. Example: ?RoomID=12&url=a%3Db is
                // split on '?' and '&', and the empty piece before '?' is dropped, giving
                // RoomID→12 and url→a=b. The split on '=' comes before unescaping, so an encoded
                // %3D survives in the value.
                Dictionary<string, string> querys = ParseQuery(uri.Query);

                if (!uri.Scheme.Equals(BOM_SCHEME))
                {
                    return false;
                }

                EVENT target;
                // Only a host that EnumCommon.TryParse maps to an EVENT reaches the switch; any
                // other host falls through to the final return false.
                if (EnumCommon.TryParse(host, out target))
                {
                    switch (target)
                    {
                        case EVENT.escape:
                            return Escape(preAction);
                        case EVENT.gotoHome:
                            return GotoHome(preAction);
                        case EVENT.gotoInformation:
                            return GotoInformation(preAction);
                        case EVENT.gotoGift:
                            return GotoGift(preAction);
                        case EVENT.gotoAchievement:
                            return GotoAchievement(preAction);
                        case EVENT.gotoSetting:
                            return GotoSetting(preAction);
                        case EVENT.gotoShop:
                            return GotoStop(preAction);
                        case EVENT.gotoDiaShop:
                            return GotoDiaStop(preAction);
                        case EVENT.gotoRanking:
                            return GotoRanking(preAction);
                        case EVENT.gotoComBattle:
                            return GotoComBattle(preAction);
                        case EVENT.gotoOnline:
                            return GotoOnline(preAction);
                        case EVENT.gotoFriend:
                            return GotoFriend(querys, preAction);
                        case EVENT.openWebview:
                            return OpenWebview(querys, preAction);
                        case EVENT.openBrowser:
                            return OpenBrowser(querys, preAction);
                    }
                }
            }
            catch (Exception)
            {
                // 例外処理は無視
            }

            // Reached for an unknown host or after a swallowed exception; nothing has been
            // scheduled in either case.
            return false;
        }

        /// <summary>
        /// クエリ文字列をディクショナリに変換
        /// </summary>
        /// <param name="query">クエリ文字列</param>
        /// <returns>クエリディクショナリ</returns>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            // string.Split('=') は等号を含む値が取得できないが
            // SubStringやIndexOfで取得すると、
            // url.optionパラメータがurl.option=valueで渡されていない場合に、
            // 不正な値が入力され、ArgumentOutOfRangeExceptionを引き起こす
            return query.Split("?&".ToCharArray())
                        .Where(i => !string.IsNullOrEmpty(i))
                        .Select(i => i.Split('='))
                        .ToDictionary(i => Uri.UnescapeDataString(i[0])
                                    , i => Uri.UnescapeDataString(i[1]));
        }

        /// <summary>
        /// エスケープキー操作
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool Escape(Action<Action, bool> preAction)
        {
            // The transition is queued with a 0f delay on the same response-action queue BomWebApi
            // uses to deliver responses, so it runs when that queue is processed, not inside Run.
            // This handler passes false as the hook's flag, where the screen-change handlers pass
            // true.
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoEscape();
                    }, false);
                }, 0f);
            return true;
        }

        /// <summary>
        /// ホームに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoHome(Action<Action, bool> preAction)
        {
            // Same pattern as the other screen changes: the queued closure hands the transition to
            // preAction, and it runs only when the hook calls that action.
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoHome();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// インフォメーションに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoInformation(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoInformation();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// プレゼントボックスに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoGift(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoGift();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// 戦績に移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoAchievement(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoAchievement();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// 各種設定に移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoSetting(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoSetting();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// ショップに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoStop(Action<Action, bool> preAction)
        {
            // Reached from the gotoShop host and opens the item shop.
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoItemShop();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// ダイヤショップに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoDiaStop(Action<Action, bool> preAction)
        {
            // Reached from the gotoDiaShop host and opens the diamond shop.
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoDiamondShop();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// ランキングに移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoRanking(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoRanking();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// COM対戦に移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoComBattle(Action<Action, bool> preAction)
        {
            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoComBattle(false);
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// オンライン対戦に移行
        /// </summary>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoOnline(Action<Action, bool> preAction)
        {
            // When online battle is locked, true is returned without queuing anything. Run reports
            // the URL as handled, yet no screen changes and preAction is never called.
            if (BomUIComponent.IsOnlineBattleLocked())
            {
                return true;
            }

            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        BomUIComponent.GotoOnline();
                    }, true);
                }, 0f);
            return true;
        }

        /// <summary>
        /// 友達対戦
        /// </summary>
        /// <param name="querys">URLスキーマのクエリ</param>
        /// <returns>操作可能ならtrue</returns>
        private static bool GotoFriend(Dictionary<string, string> querys, Action<Action, bool> preAction)
        {
            // The same locked rule as online battle: true is returned and nothing is queued.
            if (BomUIComponent.IsFriendBattleLocked())
            {
                return true;
            }

            // Stays null when the query has no RoomID key; the dictionary lookup is
            // case-sensitive. The value is captured by the closures below and ends up in
            // PrepareInfo.roomID.
            string RoomID = null;
            if (querys.ContainsKey("RoomID"))
            {
                RoomID = querys["RoomID"];
            }

            BomGameEngine.GetInstance()
                .GetWebApiController()
                .AddResponseAction(() =>
                {
                    preAction(() =>
                    {
                        // Blinds the current sequence, then runs the net game notice sequence
                        // under that blind.
                        BomSequenceBase seq = BomUIComponent.GetCurrentSequence();
                        seq.StartBlind(() =>
                        {
                            NetGameNoticeSequence.StartSequence(() =>
                            {
                                // Re-read after the notice sequence, because the current sequence
                                // may have changed. When it is null the chain stops and the
                                // room-number input is never shown.
                                seq = BomUIComponent.GetCurrentSequence();

                                if (seq != null)
                                {
                                    seq.StartBlind(() =>
                                    {
                                        // Switches to room-number input with the glass, suit and
                                        // slot options off and the room ID from the URL, which may
                                        // be null.
                                        FriendMatchingInputRoomNoSequence.ChangeSequence(new FriendMatchingPreparationSequence.PrepareInfo()
                                        {
                                            useGlass = false,
                                            useSuit = false,
                                            useSlot = false,
                                            roomID = RoomID
                                        });
                                    }, -1);
                                }
                            });
                        }, -1);
                    }, true);
                }, 0f);

            return true;
        }

        /// <summary>
        /// WEBビューを表示する
        /// </summary>
        /// <param name="querys">URLスキーマのクエリ</param>
        /// <returns>操作可能ならtrue</returns>
        private static bool OpenWebview(Dictionary<string, string> querys, Action<Action, bool> preAction)
        {
            // ParseQuery has already unescaped the value once and UnEscapeURL unescapes it again,
            // so %2520 in the URL becomes a space. A missing url key throws here, and Run returns
            // false.
            string url = UnityEngine.WWW.UnEscapeURL(querys["url"]);
            // Only values starting with http, which includes https, are shown; anything else
            // returns false and nothing is queued.
            if (url.StartsWith("http"))
            {
                BomGameEngine.GetInstance()
                    .GetWebApiController()
                    .AddResponseAction(() =>
                    {
                        preAction(() =>
                        {
                            BomUIComponent.GotoWebView(url,false);
                        }, false);
                    }, 0f);

                return true;
            }
            return false;
        }

        /// <summary>
        /// ブラウザを表示する
        /// </summary>
        /// <param name="querys">URLスキーマのクエリ</param>
        /// <returns>操作可能ならtrue</returns>
        private static bool OpenBrowser(Dictionary<string, string> querys, Action<Action, bool> preAction)
        {
            // Unescaped twice, as in OpenWebview; a missing key again makes Run return false.
            string url = UnityEngine.WWW.UnEscapeURL(querys["url"]);
            // Unlike the other handlers, any non-empty value is opened at once with
            // Application.OpenURL. There is no queue, no preAction call and no http prefix check.
            if (!String.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
                return true;
            }
            return false;
        }
    }
}
