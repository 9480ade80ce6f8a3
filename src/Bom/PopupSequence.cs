/*
 * Shows modal popups by running each one as a sequence on the game's sequence manager. The static
 * Open* and Start* helpers pass their arguments to CreatePopup. CreatePopup packs them into a
 * ParamsInfo and adds a new PopupSequence. OnInitialize then builds the "UI.<type>Popup" canvas,
 * fills in its texts and attaches a handler to each button the prefab contains. Each handler
 * ignores the press while popupUI reports a front canvas. Otherwise it either closes the popup
 * through DestroyPopup and then runs the stored callback, or runs the callback with the popup left
 * open, as the isAutoClose flags choose. The heart and diamond buttons stay disabled from
 * OnInitialize until OnTerminate, and the Goto* methods leave the popup for other screens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Bom
{
    /// <summary>
    /// One instance drives one popup for its whole life. Its ParamsInfo is fixed in the
    /// constructor, its canvas and component references are filled in OnInitialize, and it removes
    /// itself from the sequence manager inside DestroyPopup.
    /// </summary>
    public class PopupSequence : BomSequenceBase
    {
        /// <summary>
        /// Each value's name picks the prefab: OnInitialize and InitializePopup both build "UI." +
        /// name + "Popup". For example, NoHeartAndCoin loads "UI.NoHeartAndCoinPopup", so renaming
        /// or adding a value needs a prefab with the matching name. The enum has 36 values, and
        /// InitializePopup preloads one prefab for each.
        /// </summary>
        public enum PopupType
        {
            Ok,
            YesNo,
            BootError,
            Error,
            Message,
            Store,
            Unlock,
            Continue,
            NoHeart,
            NoHeartAndCoin,
            NoCoin,
            CharacterExpire,
            Maintenance,
            VersionUp,
            Escape,
            FMatchingCreateRoom,
            Gochi,
            Empty,
            Retry,
            Ranking,
            RankingRankin,
            LoginBonus,
            AchievementNotification,
            MaxCoin,
            StoreReview,
            AdReward,
            Exception,
            Reboot,
            SelectNormalBattleRule,
            SelectPointBattleRule,
            SelectCrownBattleRule,
            SelectEscapeBattleRule,
            NGameResultStatus,
            NGameResultCharLv,
            BonusSelect,
            PracticeInfo,
        }

        /// <summary>
        /// Carries everything a popup needs from its static opener into the instance. CreatePopup
        /// sets every field, so the defaults written here only apply to a ParamsInfo built some
        /// other way.
        /// </summary>
        public class ParamsInfo
        {
            public PopupType type;
            /// <summary>
            /// OnInitialize writes message, attention and title only when they are non-null. A null
            /// value keeps the prefab's own text, while string.Empty blanks the label.
            /// </summary>
            public string message = string.Empty;
            public string attention = string.Empty;
            public string title = string.Empty;
            public Sprite image;
            /// <summary>
            /// Runs once at the end of OnInitialize, after all default bindings. Its changes to the
            /// canvas therefore win over anything set here.
            /// </summary>
            public System.Action<LORBERIA.UICanvas> initedCallback;
            /// <summary>
            /// Polled on every OnUpdate. The first time it returns true the field is cleared, the
            /// popup closes and okCallback runs with null event data.
            /// </summary>
            public System.Func<bool> closeCallback;
            /// <summary>
            /// Kept as object so that either an Action or an Action&lt;UIEventData&gt; can be
            /// stored. DoAction runs only those two delegate types and does nothing with anything
            /// else.
            /// </summary>
            public object okCallback;
            public object cancelCallback;
            public object altCallback;

            /// <summary>
            /// When true, the matching button first closes the popup and only then runs its
            /// callback. When false, the callback runs while the popup stays on screen.
            /// OpenVersionUpPopup and StartReview rely on false.
            /// </summary>
            public bool isAutoCloseOk = true;
            public bool isAutoCloseCancel = true;
            public bool isAutoCloseAlt = true;

            /// <summary>
            /// A null label keeps the prefab's text. string.Empty hides the Ok or Cancel button,
            /// although its listener is still attached. Any other value is written into "text.Ok"
            /// or "text.Cancel". For the Alt button, string.Empty is not special: it is written to
            /// "text.Alt" like any other text.
            /// </summary>
            public string textButtonOk;
            public string textButtonCancel;
            public string textButtonAlt;
        }

        /// <summary>
        /// Set once in the constructor and only read afterwards, apart from OnUpdate clearing
        /// closeCallback.
        /// </summary>
        private ParamsInfo m_infoParams = null;
        private BomUIController m_uiController;
        /// <summary>
        /// The canvas built in OnInitialize. Every button handler asks it for a front canvas before
        /// acting, and DestroyPopup is normally passed this canvas.
        /// </summary>
        private LORBERIA.UICanvas popupUI;
        /// <summary>
        /// Each component field below holds the result of a name lookup and may be null when the
        /// prefab lacks that name. Every use in OnInitialize and OnEscape checks for null first.
        /// </summary>
        private LORBERIA.UIComponent textTitle;
        private LORBERIA.UIComponent textMessage;
        private LORBERIA.UIComponent textAttention;
        private LORBERIA.UIComponent imageMain;
        private LORBERIA.UIComponent buttonOk;
        private LORBERIA.UIComponent buttonOkSmall;
        private LORBERIA.UIComponent buttonCancel;
        private LORBERIA.UIComponent buttonAlt;
        private LORBERIA.UIComponent buttonShare;
        private LORBERIA.UIComponent buttonGame;
        private LORBERIA.UIComponent buttonOnline;
        private LORBERIA.UIComponent buttonFriend;
        private LORBERIA.UIComponent buttonHome;
        private LORBERIA.UIComponent buttonBonus;
        private LORBERIA.UIComponent buttonPractice;
        private LORBERIA.UIComponent buttonPracticeRadar;

        /// <summary>
        /// Popup types in this list are built with InstantiateBootUI; every other type uses
        /// InstantiateSceneUI. OpenFatalErrorPopup reuses BootError, so it shares this boot path.
        /// </summary>
        private static readonly PopupType[] BootPopupTypes = new PopupType[]
        {
            PopupType.Ok,
            PopupType.BootError,
            PopupType.Maintenance,
            PopupType.VersionUp,
            PopupType.Escape,
            PopupType.Empty,
            PopupType.Exception,
        };

        /// <summary>
        /// The parameters go to the base sequence as well, and are also kept typed here for this
        /// class's own use.
        /// </summary>
        public PopupSequence(PopupSequence.ParamsInfo tParam) : base(tParam)
        {
            m_infoParams = tParam;
        }

        public override void OnInitialize(LORBERIA.Sequence tPreSeq)
        {
            // Base initialization runs before any UI is built, so base state is ready before the
            // Invoke call and the canvas work below.
            base.OnInitialize(tPreSeq);

            m_uiController = BomGameEngine.GetInstance().GetUIController();

            // For example, PopupType.Retry gives "UI.RetryPopup".
            string uiname = "UI." + m_infoParams.type.ToString() + "Popup";

            // Array.IndexOf returns -1 when the type is not in the list, so any non-negative
            // result selects the boot instantiation.
            if (Array.IndexOf(BootPopupTypes, m_infoParams.type) >= 0)
            {
                popupUI = InstantiateBootUI(uiname);
            }
            else
            {
                popupUI = InstantiateSceneUI(uiname);
            }

            // テキスト
            textTitle = popupUI.GetUIComponent("text.Title");
            // Lookups are by exact component name. A name missing from a particular popup prefab
            // simply leaves the field null.
            textMessage = popupUI.GetUIComponent("text.Message");
            textAttention = popupUI.GetUIComponent("text.Attention");

            // ボタン
            imageMain = popupUI.GetUIComponent("image.Main");
            buttonOk = popupUI.GetUIComponent("button.Ok");
            buttonOkSmall = popupUI.GetUIComponent("button.OkSmall");
            buttonCancel = popupUI.GetUIComponent("button.Cancel");
            buttonAlt = popupUI.GetUIComponent("button.Alt");
            // The lookup name here is lowercase "button.share", unlike the other button names.
            buttonShare = popupUI.GetUIComponent("button.share");
            buttonGame= popupUI.GetUIComponent("button.Game");
            buttonOnline = popupUI.GetUIComponent("button.Online");
            buttonFriend = popupUI.GetUIComponent("button.Friend");
            buttonHome = popupUI.GetUIComponent("button.Home");
            buttonBonus = popupUI.GetUIComponent("button.BonusSelect");
            buttonPractice = popupUI.GetUIComponent("button.PracticeBattle.NoGuide");
            buttonPracticeRadar = popupUI.GetUIComponent("button.PracticeBattle");

            // シェアボタンだけ無効化
            if (buttonShare != null)
            {
                // Stops the share button from being pressed as soon as the popup appears. The
                // lambda passed to Invoke with 1.0f turns it back on.
                buttonShare.SetButtonInteractive(false);
                Invoke(1.0f, () =>
                {
                    buttonShare.SetButtonInteractive(true);
                });
            }

            // Title text is written only when both the component and the title are non-null. The
            // empty else branch does nothing.
            if (textTitle != null && m_infoParams.title != null)
            {
                textTitle.SetText(m_infoParams.title);
            }
            else
            {
            }
            if (textMessage != null && m_infoParams.message != null)
            {
                textMessage.SetText(m_infoParams.message);
            }
            if (textAttention != null && m_infoParams.attention != null)
            {
                textAttention.SetText(m_infoParams.attention);
            }

            // A popup without an image in its parameters keeps whatever sprite the prefab already
            // shows.
            if (imageMain != null && m_infoParams.image != null)
            {
                imageMain.SetImage(m_infoParams.image);
            }

            if (buttonOk != null)
            {
                // The listener is attached before the label is decided, so a hidden Ok button
                // still carries OnOKButtonEvent.
                buttonOk.AddDecideEventListener(OnOKButtonEvent);
                if (m_infoParams.textButtonOk == String.Empty)
                {
                    buttonOk.SetVisibility(false);
                }
                else if (m_infoParams.textButtonOk != null)
                {
                    // The label component is fetched by name only here, when a label text was
                    // actually supplied.
                    popupUI.GetUIComponent("text.Ok").SetText(m_infoParams.textButtonOk);
                }
            }
            if (buttonOkSmall != null)
            {
                // The small Ok button shares OnOKButtonEvent, okCallback and isAutoCloseOk with
                // the normal one, but gets no label override.
                buttonOkSmall.AddDecideEventListener(OnOKButtonEvent);
            }
            if (buttonCancel != null)
            {
                // The same empty, null and other-value rule as the Ok button applies, using
                // textButtonCancel and "text.Cancel".
                buttonCancel.AddDecideEventListener(OnCancelButtonEvent);
                if (m_infoParams.textButtonCancel == String.Empty)
                {
                    buttonCancel.SetVisibility(false);
                }
                else if (m_infoParams.textButtonCancel != null)
                {
                    popupUI.GetUIComponent("text.Cancel").SetText(m_infoParams.textButtonCancel);
                }
            }
            if (buttonAlt != null)
            {
                // Alt has no hide-on-empty case: any non-null textButtonAlt, including
                // string.Empty, is written to "text.Alt".
                buttonAlt.AddDecideEventListener(OnAltButtonEvent);
                if (m_infoParams.textButtonAlt != null)
                {
                    popupUI.GetUIComponent("text.Alt").SetText(m_infoParams.textButtonAlt);
                }
            }
            if (buttonShare != null)
            {
                // The share handler is registered with the extra arguments 1f, 1f and null, unlike
                // the single-argument registrations of the other buttons.
                buttonShare.AddDecideEventListener(OnButtonShare, 1f, 1f, null);
            }
            if (buttonGame != null)
            {
                // ポップアップ広告を表示する
                bool isAvailable = BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().IsADAvailable(BomType.AD_LOCATION.AdPopup);
                // The button can be pressed only if an interstitial is available for the AdPopup
                // location at initialization time. Availability is not checked again later.
                buttonGame.SetComponentInteractable(isAvailable);
                buttonGame.AddDecideEventListener((data) =>
                {
                    // Both completion callbacks are empty, so the popup neither closes nor changes
                    // after the interstitial finishes or fails.
                    BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().OpenInterstitial(
                        BomType.AD_LOCATION.AdPopup,
                        () =>
                        {
                        },
                        () =>
                        {
                        }
                    );
                });
            }

            if (buttonOnline != null)
            {
                buttonOnline.AddDecideEventListener(OnOnlineButtonEvent);
            }
            if (buttonFriend != null)
            {
                buttonFriend.AddDecideEventListener(OnFriendButtonEvent);
            }
            if (buttonHome != null)
            {
                buttonHome.AddDecideEventListener(OnHomeButtonEvent);
            }
            if (buttonBonus != null)
            {
                buttonBonus.AddDecideEventListener(OnBonusButtonEvent);
            }
            if (buttonPractice != null)
            {
                buttonPractice.AddDecideEventListener(OnPracticeButtonEvent);
            }
            if (buttonPracticeRadar != null)
            {
                buttonPracticeRadar.AddDecideEventListener(OnPracticeRadarButtonEvent);
            }

            if (m_infoParams.initedCallback != null)
            {
                // Runs last, so the Setup* helpers passed in by the static openers can hide or
                // relabel buttons that the default bindings above have just configured.
                // SetupRetryPopup hiding Cancel is one example.
                m_infoParams.initedCallback(popupUI);
            }


            // ポップアップ中はハート・ダイヤの操作を禁止する
            m_uiController.DisableHeartButtonInteractable();
            // Disabled for as long as the popup sequence lives; OnTerminate turns both back on.
            m_uiController.DisableDiamondButtonInteractable();
        }

        // オーバーライド
        public override void OnTerminate()
        {
            // The null check on m_uiController covers a sequence that ends before OnInitialize
            // assigned it. In that case nothing was disabled, so nothing needs to be enabled
            // again.
            base.OnTerminate();

            // ハート・ダイヤの操作可能にする
            if (m_uiController != null)
            {
                m_uiController.EnableHeartButtonInteractable();
                m_uiController.EnableDiamondButtonInteractable();
            }
        }

        /// <summary>
        /// Maps the escape action to a button: Cancel first, then Ok, then the small Ok. The choice
        /// depends on whether the component exists, not whether it is visible. A Cancel button
        /// hidden by an empty label still takes the escape. Because the normal handlers run, the
        /// front-canvas guard and auto-close rules apply, and callbacks get null event data. A
        /// popup with none of the three buttons ignores escape.
        /// </summary>
        public override void OnEscape()
        {
            if (buttonCancel != null)
            {
                OnCancelButtonEvent(null);
            }
            else if (buttonOk != null)
            {
                OnOKButtonEvent(null);
            }
            else if (buttonOkSmall != null)
            {
                OnOKButtonEvent(null);
            }
        }

        /// <summary>
        /// Appends the popup type to the base text. For example, a YesNo popup gives
        /// "&lt;base&gt;[YesNo]". Without parameters only the base text is returned.
        /// </summary>
        public override string ToString()
        {
            string strBase = base.ToString();

            if (m_infoParams != null)
            {
                string strType = m_infoParams.type.ToString();
                return string.Format("{0}[{1}]", strBase, strType);
            }
            else
            {
                return strBase;
            }
        }


        // ----- Private Methods -----

        private void OnOKButtonEvent(LORBERIA.UIEventData data)
        {
            // A press is ignored while popupUI reports a front canvas, so a popup stacked over
            // this one blocks its buttons. The Cancel, Alt and other navigation handlers use the
            // same guard.
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // ポップアップ前面
            if (m_infoParams.isAutoCloseOk)
            {
                // With auto-close the callback runs inside DestroyPopup's onFinish. By then this
                // sequence has already been removed, so the callback sees the screen underneath as
                // the current sequence.
                DestroyPopup(popupUI, () =>
                {
                    DoAction(m_infoParams.okCallback, data);
                });
            }
            else
            {
                // Without auto-close the callback runs at once and the popup stays open.
                DoAction(m_infoParams.okCallback, data);
            }
        }

        private void OnCancelButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            if (m_infoParams.isAutoCloseCancel)
            {
                DestroyPopup(popupUI, () =>
                {
                    DoAction(m_infoParams.cancelCallback, data);
                });
            }
            else
            {
                DoAction(m_infoParams.cancelCallback, data);
            }
        }

        private void OnAltButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            if (m_infoParams.isAutoCloseAlt)
            {
                DestroyPopup(popupUI, () =>
                {
                    DoAction(m_infoParams.altCallback, data);
                });
            }
            else
            {
                DoAction(m_infoParams.altCallback, data);
            }
        }

        /// <summary>
        /// On an Unlock popup the Online button does not go straight to matchmaking; it asks first
        /// and starts a battle against a dummy opponent instead. That path does its own
        /// front-canvas check.
        /// </summary>
        private void OnOnlineButtonEvent(LORBERIA.UIEventData data)
        {
            // ダミーのオンラインマッチングとして、ダミーのボムチュー相手と戦闘する
            if (m_infoParams != null && m_infoParams.type == PopupType.Unlock)
            {
                OnOnlineButtonEventForDummyBattle(data);
                return;
            }

            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // The popup closes before navigation. GotoOnlineBattle then looks up the current
            // sequence, which is now the screen beneath, and runs its blind.
            DestroyPopup(this.popupUI, () =>
            {
                Action action = GotoOnlineBattle;
                DoAction(action, data);
            });
        }

        private void OnOnlineButtonEventForDummyBattle(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // Opens a YesNo confirmation with the Ok label "lang:text.Battle". Cancel's label is
            // string.Empty, which hides its button. Pressing Ok first auto-closes the YesNo popup
            // and then closes this Unlock popup before starting the dummy battle. Declining
            // through escape closes only the YesNo popup.
            OpenYesNoPopup(
                "lang:dummyNetBattleBegin.message",
                "lang:dummyNetBattleBegin.title",
                () =>
                {
                    DestroyPopup(this.popupUI, () =>
                    {
                        Action action = GotoDummyOnlineBattle;
                        DoAction(action, data);
                    });
                },
                null,
                null,
                "lang:text.Battle",
                string.Empty);
        }

        private void OnFriendButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // Closes the popup, then moves to friend matchmaking through GotoFriendBattle.
            DestroyPopup(this.popupUI, () =>
            {
                Action action = GotoFriendBattle;
                DoAction(action, data);
            });

        }

        private void OnHomeButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // Despite the Home name, this runs GotoHomeBattle, which clears every sequence and
            // changes to HomeSequence. SetupUnlockPopup uses this button for the OnlineBattle
            // unlock.
            DestroyPopup(this.popupUI, () =>
            {
                Action action = GotoHomeBattle;
                DoAction(action, data);
            });
        }

        private void OnBonusButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // Closes the popup, then hands over to the bonus battle start on the screen beneath.
            DestroyPopup(this.popupUI, () =>
            {
                Action action = GotoBonusBattle;
                DoAction(action, data);
            });
        }

        private void OnPracticeButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // The popup is closed before the avatar check. When CheckAvatar returns false, the
            // popup is already gone and no practice battle starts.
            DestroyPopup(this.popupUI, () =>
            {
                if (!BomGameEngine.GetInstance().GetUIController().CheckAvatar())
                {
                    return;
                }

                Action action = GotoPracticeBattle;
                DoAction(action, data);
            });
        }

        private void OnPracticeRadarButtonEvent(LORBERIA.UIEventData data)
        {
            if (popupUI.GetFrontCanvas() != null)
            {
                return;
            }

            // Same as the practice handler, but GotoPracticeBattleRadar passes true as the first
            // argument of StartPracticeBattle.
            DestroyPopup(this.popupUI, () =>
            {
                if (!BomGameEngine.GetInstance().GetUIController().CheckAvatar())
                {
                    return;
                }

                Action action = GotoPracticeBattleRadar;
                DoAction(action, data);
            });
        }

        /// <summary>
        /// The parameterless Action is tested first. A stored Action therefore runs without the
        /// event data, and only an Action&lt;UIEventData&gt; receives data, which is null when it
        /// comes from OnEscape or closeCallback. A null obj or any other delegate type, such as a
        /// Func, is silently skipped.
        /// </summary>
        private void DoAction(object obj, LORBERIA.UIEventData data)
        {
            if (obj != null)
            {
                if (obj is System.Action)
                {
                    (obj as Action)();
                }
                else if (obj is System.Action<LORBERIA.UIEventData>)
                {
                    (obj as Action<LORBERIA.UIEventData>)(data);
                }
            }
        }

        /// <summary>
        /// Picks the share text by popup type: the two ranking types and AchievementNotification
        /// have their own keys, and every other type uses the default message. It then asks for
        /// confirmation before sharing.
        /// </summary>
        private void OnButtonShare(LORBERIA.UIEventData data)
        {
            string message;

            switch (m_infoParams.type)
            {
                case PopupType.Ranking:
                    message = LORBERIA.UIController.GetLang("lang:share.ranking.ranking");
                    break;
                case PopupType.RankingRankin:
                    message = LORBERIA.UIController.GetLang("lang:share.ranking.rankin");
                    break;
                case PopupType.AchievementNotification:
                    message = LORBERIA.UIController.GetLang("lang:share.achievement");
                    break;
                default:
                    message = LORBERIA.UIController.GetLang("lang:share.DefaultMessage");
                    break;
            }

            OpenYesNoPopup(
                LORBERIA.UIController.GetLang("lang:share.messageScreenshot"),
                LORBERIA.UIController.GetLang("lang:share.title"),
                () =>
                {
                    // The text chosen above has already been looked up once and is passed through
                    // GetLang again before SNSShare receives it.
                    BomSocial.SNSShare(LORBERIA.UIController.GetLang(message));
                },
                null,
                (canvas) =>
                {
                    // Positions the confirmation with FrontOf relative to this popup's canvas,
                    // passing 5 as given.
                    canvas.FrontOf(popupUI, 5);
                }, null, null);
        }

        // static メソッド

        // --------------------------------------
        // 共通基本Popup
        // --------------------------------------

        // (0) OKボタンポップアップ
        public static void OpenOkPopup(
            string message,
            string title = null,
            Action okCallback = null,
            Action<LORBERIA.UICanvas> initedCallback = null,
            string textButtonOk = null)
        {
            // Positional order for CreatePopup is: type, message, title, attention, image, ok,
            // cancel, alt, three auto-close flags, inited, close, then the Ok, Cancel and Alt
            // labels. Here attention is null, so the prefab's attention text is left untouched.
            CreatePopup(
                PopupType.Ok,
                message,
                title,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                initedCallback,
                null,
                textButtonOk,
                null, null);
        }

        // (1) YesNoボタンポップアップ
        public static void OpenYesNoPopup(string message, string title, Action okCallback = null, Action noCallback = null,
            Action<LORBERIA.UICanvas> initedCallback = null, string textButtonOk = null, string textButtonCancel = null)
        {
            // okCallback goes to the Ok button and noCallback to Cancel. Both close the popup
            // before their callback runs.
            CreatePopup(
                PopupType.YesNo,
                message,
                title,
                null,
                null,
                okCallback,
                noCallback,
                null,
                true, true, true,
                initedCallback,
                null,
                textButtonOk,
                textButtonCancel,
                null);
        }

        // (2) 起動エラー時のポップアップ
        public static void OpenBootErrorPopup(string message, string title, Action okCallback = null)
        {
            // A null title or message falls back to the lang key strings here. An explicit
            // string.Empty is kept and clears the label.
            title = (title != null) ? title : "lang:bootErrorPopup.DefaultTitle";
            message = (message != null) ? message : "lang:bootErrorPopup.DefaultMessage";
            CreatePopup(
                PopupType.BootError,
                message,
                title,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                null,
                null,
                null,
                null,
                null
                );
        }
        /// <summary>
        /// The overloads only fill in nulls and end in the three-argument version, so the defaults
        /// above cover every variant.
        /// </summary>
        public static void OpenBootErrorPopup(string message, Action okCallback = null)
        {
            OpenBootErrorPopup(message, null, okCallback);
        }
        public static void OpenBootErrorPopup(Action okCallback = null)
        {
            OpenBootErrorPopup(null, null, okCallback);
        }
        /// <summary>
        /// Uses the error's Title and Message. If either is null, the defaults above are used
        /// instead.
        /// </summary>
        public static void OpenBootErrorPopup(BomWebApiError err, Action okCallback = null)
        {
            string title = err.Title;
            string message = err.Message;
            OpenBootErrorPopup(message, title, okCallback);
        }

        // (3) API通信エラー時のポップアップ
        public static void OpenErrorPopup(string message, string title, Action okCallback = null)
        {
            // Same null-to-default rule as the boot error popup, but with the errorPopup keys and
            // the Error type, which is built as scene UI rather than boot UI.
            title = (title != null) ? title : "lang:errorPopup.DefaultTitle";
            message = (message != null) ? message : "lang:errorPopup.DefaultMessage";
            CreatePopup(
                PopupType.Error,
                message,
                title,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                null,
                null,
                null,
                null,
                null);
        }

        public static void OpenErrorPopup(string message, Action okCallback = null)
        {
            OpenErrorPopup(message, null, okCallback);
        }

        public static void OpenErrorPopup(Action okCallback = null)
        {
            OpenErrorPopup(null, null, okCallback);
        }

        public static void OpenErrorPopup(BomWebApiError err, Action okCallback = null)
        {
            string title = err.Title;
            string message = err.Message;

            OpenErrorPopup(message, title, okCallback);
        }

        // (4) 致命的エラー時のポップアップ
        public static void OpenFatalErrorPopup(string message, string title)
        {
            // The Ok callback is fixed to HaltByError, so callers cannot continue after a fatal
            // popup. Its type is BootError, so it is built through the boot path.
            Action okCallback = () =>
            {
                BomGameEngine.GetInstance().GetUIController().HaltByError();
            };

            title = (title != null) ? title : "lang:fatalErrorPopup.DefaultTitle";
            message = (message != null) ? message : "lang:fatalErrorPopup.DefaultMessage";
            CreatePopup(
                PopupType.BootError,
                message,
                title,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        public static void OpenFatalErrorPopup(string message)
        {
            OpenFatalErrorPopup(message, null);
        }

        public static void OpenFatalErrorPopup()
        {
            OpenFatalErrorPopup(null, null);
        }

        public static void OpenFatalErrorPopup(BomWebApiError err)
        {
            string title = err.Title;
            string message = err.Message;

            OpenFatalErrorPopup(message, title);
        }

        // (5) exception ポップアップ
        public static void OpenExceptionPopup(string message, string title, Action okCallback = null, bool isLong = false)
        {
            title = (title != null) ? title : "lang:exceptionPopup.DefaultTitle";
            message = (message != null) ? message : "lang:exceptionPopup.DefaultMessage";

            // Boot画面にでているように、コンテンツのUIが壊れていても表示できるように高さを決めている
            string name = isLong ? "UI.ExceptionPopup" : "UI.BootErrorPopup";
            AssetPath ap = BomType.ASSET_BUNDLES.BOOT;
            string uiname = ap.GetPrefabPath(name);
            GameObject parent = BomGameEngine.GetInstance().GetTopGameObject();
            LORBERIA.UICanvas popup = BomGameEngine.GetInstance().GetUIController().Instantiate(uiname, parent) as LORBERIA.UICanvas;
            // If the prefab cannot be instantiated, or is not a UICanvas, okCallback runs
            // immediately so the caller's flow still continues.
            if (popup == null)
            {
                if (okCallback != null)
                {
                    okCallback();
                }
                return;
            }
            LORBERIA.UIComponent textTitle = popup.GetUIComponent("text.Title");
            LORBERIA.UIComponent textMessage = popup.GetUIComponent("text.Message");
            LORBERIA.UIComponent buttonOk = popup.GetUIComponent("button.Ok");

            if (textTitle != null)
            {
                textTitle.SetText(title);
            }

            if (textMessage != null)
            {
                textMessage.SetText(message);
            }

            if (buttonOk != null)
            {
                // The -1, -1 and null arguments are passed as they stand to this listener
                // registration.
                buttonOk.AddDecideEventListener((data) =>
                {
                    // The canvas GameObject is destroyed before okCallback runs. A callback that
                    // opens another exception popup will not stack it on this one.
                    GameObject.Destroy(popup.gameObject);
                    if (okCallback != null)
                    {
                        okCallback();
                    }
                }, -1, -1, null);
            }
        }

        public static void OpenExceptionPopup(string message, Action okCallback = null, bool isLong = false)
        {
            OpenExceptionPopup(message, null, okCallback, isLong);
        }

        public static void OpenExceptionPopup(Action okCallback = null, bool isLong = false)
        {
            OpenExceptionPopup(null, null, okCallback, isLong);
        }

        public static void OpenExceptionPopup(BomWebApiError err, Action okCallback = null, bool isLong = false)
        {
            string title = err.Title;
            string message = err.Message;

            OpenExceptionPopup(message, title, okCallback, isLong);
        }

        // (6) メッセージを表示するポップアップ。初期化完了時にコールバックを呼び出し可能
        public static void OpenMessagePopup(string message, Action okCallback, Action<LORBERIA.UICanvas> initAction, Func<bool> closeCallback)
        {
            // Has no title. A non-null closeCallback lets the caller close the popup from its own
            // state check; OnUpdate then runs okCallback.
            CreatePopup(
                PopupType.Message,
                message,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                initAction,
                closeCallback,
                null,
                null, null);
        }

        // (7) メンテナンスのお知らせ
        public static void OpenMaintenancePopup(string body, string subject, Action okCallback)
        {
            // The maintenance body becomes the message and the subject becomes the title.
            CreatePopup(
                PopupType.Maintenance,
                body,
                subject,
                null,
                null,
                okCallback,
                null,
                null,
                true,
                true,
                true,
                null,
                null,
                null,
                null,
                null);
        }

        // (8) バージョンアップのポップアップ
        public static void OpenVersionUpPopup(BomWebApiError err)
        {
            // All three auto-close flags are false, so neither button closes the popup. Ok runs
            // GotoStore, which opens the store URL and quits; Cancel runs Quit. The title is null,
            // so the prefab's title is kept.
            Action okCallback = GotoStore;
            Action cancelCallback = Quit;

            CreatePopup(
                PopupType.VersionUp,
                err.Message,
                null,
                null,
                null,
                okCallback,
                cancelCallback,
                null,
                false, false, false,
                null,
                null,
                null,
                null,
                null);
        }

        // (9) ゲーム強制終了確認のポップアップ
        public static void OpenEscapePopup(Action okCallback, Action cancelCallback = null)
        {
            string title = "lang:Escape.text.Title";
            string message = "lang:Escape.text.Message";

            CreatePopup(
                PopupType.Escape,
                message,
                title,
                null,
                null,
                okCallback,
                cancelCallback,
                null,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        // (10) フレンド対戦の部屋作成ポップアップ
        public static void OpenCreateRoomPopup(Action splitCallback, Action allCallback, Action cancelCallback)
        {
            // The three choices map to the button slots: split goes to Ok, all to Alt and cancel
            // to Cancel.
            CreatePopup(
                PopupType.FMatchingCreateRoom,
                null,
                null,
                null,
                null,
                splitCallback,
                cancelCallback,
                allCallback,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        // (10-2) フレンド対戦のおごり部屋に入るポップアップ
        public static void OpenGochiPopup(string ownerName, int ownerAssetId, Action okCallback)
        {
            // The owner name fills the {0} placeholder of the localized message. The setup then
            // also writes the name and the owner's avatar into dedicated components.
            CreatePopup(
                PopupType.Gochi,
                string.Format(LORBERIA.UIController.GetLang("lang:GochiPopup.text.Message"), ownerName),
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupGochiPopup(popupUI, ownerName, ownerAssetId);
                    }
                },
                null,
                null, null, null);
        }

        // (11) 空ポップアップ
        public static void OpenEmptyPopup(Action okCallback = null)
        {
            // closeCallback always returns true, so the first OnUpdate that polls it closes the
            // popup and then runs okCallback.
            CreatePopup(
                PopupType.Empty,
                null,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                null,
                () => { return true; },
                null, null, null);
        }

        // (12) リトライポップアップ
        public static void OpenRetryPopup(string message, string title, string attension, Action retryCallback = null, Action cancelCallback = null)
        {
            // "attension" is passed as the attention text. Cancel is hidden only when no
            // cancelCallback is given. An empty lambda, as RequestLoginBonus passes, keeps it
            // visible.
            CreatePopup(
                PopupType.Retry,
                message,
                title,
                attension,
                null,
                retryCallback,
                cancelCallback,
                null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupRetryPopup(popupUI, (cancelCallback != null));
                    }
                },
                null,
                null, null, null);
        }
        /// <summary>
        /// Supplies string.Empty as the title, which clears the prefab's title rather than keeping
        /// it. A call with three strings binds to the five-parameter overload above instead.
        /// </summary>
        public static void OpenRetryPopup(string message, string attension, Action retryCallback = null, Action cancelCallback = null)
        {
            OpenRetryPopup(message, string.Empty, attension, retryCallback, cancelCallback);
        }

        // (13) アイテムのランキングポップアップ
        public static void OpenRankingPopup(int rank, int itemAssetId, int itemAmount, Action okCallback = null)
        {
            // Both ranking openers share SetupRankingPopup and differ only in popup type, which
            // selects a different prefab and a different share text.
            CreatePopup(
                PopupType.Ranking,
                null,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupRankingPopup(popupUI, rank, itemAssetId, itemAmount);
                    }
                },
                null,
                null, null, null);
        }

        public static void OpenRankingRankinPopup(int rank, int itemAssetId, int itemAmount, Action okCallback = null)
        {
            CreatePopup(
                PopupType.RankingRankin,
                null,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupRankingPopup(popupUI, rank, itemAssetId, itemAmount);
                    }
                },
                null,
                null, null, null);
        }

        // (14) # ログインボーナス
        public static void OpenLoginBonusPopup(int coinAmount, Action okCallback = null)
        {
            // okCallback is given as both the Ok and the Cancel callback, so either button runs
            // it. That includes the cancel the ad path triggers after a reward.
            CreatePopup(
                PopupType.LoginBonus,
                null,
                null,
                null,
                null,
                okCallback,
                okCallback,
                null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupLoginBonusPopup(popupUI, coinAmount);
                    }
                },
                null,
                null, null, null);
        }

        public static void OpenAdRewardPopup(BomType.GIFT.ItemID itmeID, int quantity, Action okCallback = null)
        {
            // The first GetLang resolves the message pattern. The item name comes from
            // "lang:itemName." plus the enum name, and quantity is the second format argument.
            string message = string.Format(LORBERIA.UIController.GetLang("lang:AdRewardPopup.text.Message"), LORBERIA.UIController.GetLang("lang:itemName." + itmeID.ToString()), quantity);

            CreatePopup(
                PopupType.AdReward,
                message,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupADRewardPopup(popupUI, itmeID);
                    }
                },
                null,
                null, null, null);
        }


        // (15) アチーブメント達成ポップアップ
        public static void OpenAchievementNotificationPopup(string achievementName, Action okCallback = null)
        {
            // The achievement name is written by the setup helper, not passed as the message.
            CreatePopup(
                PopupType.AchievementNotification,
                null,
                null,
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupAchievementNotificationPopup(popupUI, achievementName);
                    }
                }, null, null, null, null);
        }

        // 再起動ポップアップ
        public static void OpenRebootPopup(Action callback = null)
        {
            CreatePopup(
                PopupType.Reboot,
                null,
                null,
                null,
                null,
                callback,
                null, null,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        // 解放ポップアップ
        public static void OpenUnlockPopup(UnlockAssetData.Id unlockId, Action onPositive = null, Action onNegative = null, Action onClose = null,
            string title = null, string cancel = null)
        {
            // Message and title keys are built from the unlock id's name; a non-null title
            // replaces the default title key. onClose goes to the Alt slot. The cancel label
            // follows the Cancel label rule: null keeps it, and empty hides the button.
            CreatePopup(
                PopupType.Unlock,
                "lang:UnlockPopup.text.Message." + unlockId.ToString(),
                (title != null) ? title : "lang:UnlockPopup.text.Title." + unlockId.ToString(),
                null,
                null,
                onPositive,
                onNegative,
                onClose,
                true, true, true,
                (popupUI) =>
                {
                    if (popupUI != null)
                    {
                        SetupUnlockPopup(popupUI, unlockId);
                    }
                },
                null,
                null, cancel, null);
        }

        /// <summary>
        /// The four Select*BattleRule openers are identical except for the type, which picks the
        /// prefab. Ok, Cancel and Alt each carry one callback.
        /// </summary>
        public static void OpenSelectNormalBattleRulePopup(Action okCallback = null, Action cancelCallback = null, Action altCallback = null)
        {
            CreatePopup(
                PopupType.SelectNormalBattleRule,
                null,
                null,
                null,
                null,
                okCallback,
                cancelCallback,
                altCallback,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        public static void OpenSelectPointBattleRulePopup(Action okCallback = null, Action cancelCallback = null, Action altCallback = null)
        {
            CreatePopup(
                PopupType.SelectPointBattleRule,
                null,
                null,
                null,
                null,
                okCallback,
                cancelCallback,
                altCallback,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        public static void OpenSelectCrownBattleRulePopup(Action okCallback = null, Action cancelCallback = null, Action altCallback = null)
        {
            CreatePopup(
                PopupType.SelectCrownBattleRule,
                null,
                null,
                null,
                null,
                okCallback,
                cancelCallback,
                altCallback,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        public static void OpenSelectEscapeBattleRulePopup(Action okCallback = null, Action cancelCallback = null, Action altCallback = null)
        {
            CreatePopup(
                PopupType.SelectEscapeBattleRule,
                null,
                null,
                null,
                null,
                okCallback,
                cancelCallback,
                altCallback,
                true, true, true,
                null,
                null,
                null, null, null);
        }

        // Nゲーム精算画面用
        public static void OpenNGameResultStatusPopup(string message, Action okCallback = null, Action<LORBERIA.UICanvas> initedCallback = null, Func<bool> closeCallback = null)
        {
            // Passing string.Empty as the title blanks the prefab's title text, because only a
            // null title is skipped.
            CreatePopup(
                PopupType.NGameResultStatus,
                message,
                string.Empty, // タイトルなし
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                initedCallback,
                closeCallback,
                null, null, null);
        }

        // Nゲーム精算画面用
        public static void OpenNGameResultCharLvPopup(string message, Action okCallback = null, Action<LORBERIA.UICanvas> initedCallback = null, Func<bool> closeCallback = null)
        {
            CreatePopup(
                PopupType.NGameResultCharLv,
                message,
                string.Empty, // タイトルなし
                null,
                null,
                okCallback,
                null, null,
                true, true, true,
                initedCallback,
                closeCallback,
                null, null, null);
        }

        public static void OpenBonusSelectPopup(string message, Action okCallback = null, Action cancelCallback = null)
        {
            CreatePopup(
                PopupType.BonusSelect,
                message,
                string.Empty,
                null, null,
                okCallback,
                cancelCallback,
                null,
                true, true, true,
                null, null,
                null, null, null);
        }

        /// <summary>
        /// Empty message and title skip the NewLine conversion in CreatePopup and blank both
        /// labels.
        /// </summary>
        public static void OpenPracticeInfoPopup(Action okCallback = null, Action cancelCallback = null)
        {
            CreatePopup(
                PopupType.PracticeInfo,
                string.Empty,
                string.Empty,
                null, null,
                okCallback,
                cancelCallback,
                null,
                true, true, true,
                null, null,
                null, null, null);
        }

        // 所持制限でアイテムが獲得できなかったことを伝えるポップアップ。
        public static void StartMaxCoin(System.Action callback = null)
        {
            // The callback is attached to Cancel, not Ok, so only the Cancel button, or an escape
            // when Cancel exists, runs it.
            CreatePopup(
                PopupType.MaxCoin,
                null,
                null,
                null,
                null,
                null,
                callback,
                null,
                true, true, true,
                null, null,
                null, null, null);
        }

        public static void StartReview(Action callback = null)
        {
            // With isAutoCloseOk false, Ok requests the store review and leaves the popup open.
            // Cancel closes it first and then runs callback.
            System.Action okCallback = () =>
            {
                GotoStoreReview();
            };

            CreatePopup(
                PopupType.StoreReview,
                null,
                null,
                null,
                null,
                okCallback,
                callback,
                null,
                false, true, true,
                null, null,
                null, null, null);
        }

        // --------------------------------------
        // 便利ポップアップ
        // --------------------------------------

        public static void OpenPopup(PopupType type, string message, string title, Sprite image, object okCallback = null, object cancelCallback = null, object altCallback = null,
            bool isAutoCloseOk = true, bool isAutoCloseCancel = true, bool isAutoCloseAlt = true)
        {
            // A general-purpose opener. Attention is null, and there are no init or close
            // callbacks and no label overrides.
            CreatePopup(type, message, title, null, image, okCallback, cancelCallback, altCallback, isAutoCloseOk, isAutoCloseCancel, isAutoCloseAlt, null, null);
        }

        // --------------------------------------
        // Instance Private Methods
        // --------------------------------------

        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            // DestroyPopup calls OnUpdateSceneUI on whichever sequence becomes current after a
            // popup is removed. This refreshes this canvas when a stacked popup above it closes.
            popupUI.UpdateUI();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // シチュエーションをみて、ポップアップを閉じる
            if (popupUI != null && m_infoParams.closeCallback != null)
            {
                // closeCallback is cleared before DestroyPopup starts. While the disappear
                // animation runs over later frames, this check cannot start another close.
                if (m_infoParams.closeCallback())
                {
                    m_infoParams.closeCallback = null;

                    DestroyPopup(popupUI, () =>
                    {
                        DoAction(m_infoParams.okCallback, null);
                    });
                }
            }
        }

        // 1. コールバックでポップアップを利用できるように
        // initedCallback: UIの初期化が完了した時にコールバックを呼び出す
        // closeCallback:  シチュエーションを見て、ポップアップを閉じる。条件がtrueになると、okCallbackが呼び出される
        private static void CreatePopup(
            PopupType _type,
            string _message,
            string _title,
            string _attention = "",
            Sprite _image = null,
            object _okCallback = null,
            object _cancelCallback = null,
            object _altCallback = null,
            bool _isAutoCloseOk = true,
            bool _isAutoCloseCancel = true,
            bool _isAutoCloseAlt = true,
            Action<LORBERIA.UICanvas> _initedCallback = null,
            Func<bool> _closeCallback = null,
            string _textButtonOk = null,
            string _textButtonCancel = null,
            string _textButtonAlt = null
        )
        {
            // Message text goes through GetUtility.NewLine only when it is non-empty. A null or
            // empty message is stored unchanged.
            if (!string.IsNullOrEmpty(_message))
            {
                _message = GetUtility.NewLine(_message);
            }

            ParamsInfo param = new ParamsInfo
            {
                type = _type,
                message = _message,
                attention = _attention,
                title = _title,
                image = _image,
                okCallback = _okCallback,
                cancelCallback = _cancelCallback,
                altCallback = _altCallback,
                isAutoCloseOk = _isAutoCloseOk,
                isAutoCloseCancel = _isAutoCloseCancel,
                isAutoCloseAlt = _isAutoCloseAlt,
                initedCallback = _initedCallback,
                closeCallback = _closeCallback,
                textButtonOk = _textButtonOk,
                textButtonCancel = _textButtonCancel,
                textButtonAlt = _textButtonAlt
            };

            // Only the sequence is created and added here. Callers get no reference back and see
            // the result through the callbacks in param.
            BomGameEngine.GetInstance().
                GetSequenceManager().
                Add(new PopupSequence(param));
        }

        /// <summary>
        /// Preloads the boot-bundle prefab path for every PopupType value, including types that
        /// OnInitialize later instantiates as scene UI. With 36 enum values this makes 36 Preload
        /// calls.
        /// </summary>
        public static void InitializePopup()
        {
            // 全ポップアップのUIを事前に読み込んでおく
            BomUIController uiCont = BomGameEngine.GetInstance().GetUIController();
            PopupType[] types = (PopupType[])Enum.GetValues(typeof(PopupType));
            foreach (PopupType type in types)
            {
                string uiname = "UI." + type.ToString() + "Popup";
                uiCont.Preload(BomType.ASSET_BUNDLES.BOOT.GetPrefabPath(uiname));
            }
        }

        /// <summary>
        /// The order matters. Once the canvas has finished disappearing, this sequence is removed
        /// first so that onFinish sees the screen underneath as current. onFinish runs next. Last,
        /// the sequence that is then current refreshes its UI.
        /// </summary>
        public void DestroyPopup(LORBERIA.UICanvas uicanvas, Action onFinish)
        {
            uicanvas.Disappear(() =>
            {
                BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
                if (onFinish != null)
                {
                    onFinish();
                }
                BomGameEngine.GetInstance().GetSequenceManager().
                    GetNowSequence().OnUpdateSceneUI();
            });
        }

        // ランキングポップアップの初期化
        private static void SetupRankingPopup(LORBERIA.UICanvas popup, int rank, int itemAssetId, int itemAmount)
        {
            // The component name "text.Lank" is used exactly as the prefab defines it.
            LORBERIA.UIComponent contRank = popup.GetUIComponent("text.Lank");
            if (contRank != null)
            {
                contRank.SetFormatValue(rank);
            }

            LORBERIA.UIComponent contItem = popup.GetUIComponent("image.Item");
            if (contItem != null)
            {
                // Any exception while resolving the item image is caught, and the image is cleared
                // instead.
                try
                {
                    Sprite itemImage = GetUtility.GetItemImage((BomType.GIFT.ItemID)itemAssetId);
                    contItem.SetImage(itemImage);
                }
                catch
                {
                    contItem.SetImage(null);
                }
            }

            LORBERIA.UIComponent contAmount = popup.GetUIComponent("text.ItemNum");
            if (contAmount != null)
            {
                // For example, an amount of 5 with unit string U gives "5 U". If the unit lookup
                // throws, only "5" is shown.
                try
                {
                    string itemUnit = GetUtility.GetItemUnit((BomType.GIFT.ItemID)itemAssetId);
                    contAmount.SetText(itemAmount + " " + itemUnit);
                }
                catch
                {
                    contAmount.SetText(itemAmount.ToString());
                }
            }
        }

        // ログインボーナスポップアップの初期化
        private static void SetupLoginBonusPopup(LORBERIA.UICanvas popup, int coinAmount)
        {
            // This lookup uses a capital T in "Text.Coin", unlike the lowercase "text." names
            // elsewhere.
            LORBERIA.UIComponent contCoin = popup.GetUIComponent("Text.Coin");
            if (contCoin != null)
            {
                contCoin.SetText(coinAmount.ToString());
            }

            // ログインボーナスはボタン
            LORBERIA.UIComponent contAd = popup.GetUIComponent("button.loginAd");
            // Watching the video leads to a reward. On success the login bonus is requested, and
            // the reward popup's Ok then cancels whatever PopupSequence is current by then. For a
            // login bonus popup, whose Cancel carries okCallback, that closes it and runs
            // okCallback.
            contAd.AddDecideEventListener((data) =>
            {
                BomGameEngine.GetInstance().GetAdManager().PlayVideo(BomType.AD_LOCATION.AdLoginSlot, (bool success) =>
                {
                    if (success)
                    {
                        RequestLoginBonus(() =>
                        {
                            // ポップアップ画面が閉じられていたら、キャンセルボタンイベントは無効
                            BomGameEngine bge = BomGameEngine.GetInstance();
                            // Each step returns quietly if the engine, the sequence manager or a
                            // current PopupSequence is missing, so nothing is cancelled in those
                            // cases.
                            if (bge == null)
                            {
                                return;
                            }
                            LORBERIA.SequenceManager sm = bge.GetSequenceManager();
                            if (sm == null)
                            {
                                return;
                            }
                            PopupSequence popupSeq = sm.GetNowSequence() as PopupSequence;
                            if (popupSeq == null)
                            {
                                return;
                            }
                            popupSeq.OnCancelButtonEvent(null);
                        });
                    }
                });
            });

            // When the server data flag isAr is set, the ad button is hidden, though its listener
            // stays attached.
            if (BomGameEngine.GetCommonWork().ServerData.serverSystemData.isAr)
            {
                contAd.SetVisibility(false); // CMを見て次へをdisableにする
            }
        }

        // ログインボーナス（継続日数分のアイテム）の取得API
        private static void RequestLoginBonus(Action onFinish)
        {
            // Requests the reward with the extra arguments "without_item_no" and 0 as given. A
            // server error, or an itemNo of 0, opens a Retry popup whose retry calls this method
            // again with the same onFinish. Its cancel does nothing, so onFinish never runs on
            // that path.
            BomWebApi.Request<LoginSlotData>("ad.LoginBonus", (err, loginSlotData) =>
            {
                if (err != null)
                {
                    OpenRetryPopup(err.Message, string.Empty, "lang:RetryPopup.Text.Attention.Ad", () =>
                    {
                        RequestLoginBonus(onFinish);
                    }, () =>
                    {
                        // キャンセルを押したらなにもしない
                    });
                    return;
                }

                if (loginSlotData.itemNo == 0)
                {
                    // 0アイテムの場合は、通常サーバで返ってくると思われるが、ドキュメントのエラーに書いていなかったため念のため
                    OpenRetryPopup("lang:VideoAds.text.noItem", string.Empty, "lang:RetryPopup.Text.Attention.Ad", () =>
                    {
                        RequestLoginBonus(onFinish);
                    }, () =>
                    {
                        // キャンセルを押したらなにもしない
                    });

                    return;
                }

                // Success shows the reward popup with onFinish as its Ok callback, so onFinish
                // runs only after the player confirms the reward.
                OpenAdRewardPopup((BomType.GIFT.ItemID)loginSlotData.itemNo, loginSlotData.quantity, onFinish);
            }, "without_item_no", 0
            );
        }

        // 実績ポップアップ
        private static void SetupAchievementNotificationPopup(LORBERIA.UICanvas popup, string achievementName)
        {
            LORBERIA.UIComponent contRank = popup.GetUIComponent("text.lead_achievement");
            if (contRank != null)
            {
                // The achievement name is given to SetFormatValue, which applies it to the
                // component's text.
                contRank.SetFormatValue(achievementName);
            }

            popup.SetInteractableControl(true);
            // Same control and delay setup as SetupUnlockPopup, using DEFAULT_BLIND_TIME.
            popup.SetInteractionDelay(PopupSequence.DEFAULT_BLIND_TIME);
        }

        // 広告リワードポップアップの初期化
        private static void SetupADRewardPopup(LORBERIA.UICanvas popup, BomType.GIFT.ItemID itemID)
        {
            // フレンド対戦
            LORBERIA.UIComponent buttonFriend = popup.GetUIComponent("image.FGameTicket");
            // Each of the seven images is shown only when it matches the item id exactly. An item
            // id with no image here leaves all seven hidden.
            if (buttonFriend != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET);
                buttonFriend.SetVisibility(visible);
            }

            // ネット対戦
            LORBERIA.UIComponent buttonOnline = popup.GetUIComponent("image.NGameTicket");
            if (buttonOnline != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET);
                buttonOnline.SetVisibility(visible);
            }

            // ハート
            LORBERIA.UIComponent contAd = popup.GetUIComponent("image.Heart");
            if (contAd != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.HEART);
                contAd.SetVisibility(visible);
            }

            // 炎レーダー
            LORBERIA.UIComponent contFireGuide = popup.GetUIComponent("image.FlameGuide");
            if (contFireGuide != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.FIRE_RADAR);
                contFireGuide.SetVisibility(visible);
            }

            // スペシャルスロット
            LORBERIA.UIComponent contEspSlot = popup.GetUIComponent("image.SlotOn");
            if (contEspSlot != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET);
                contEspSlot.SetVisibility(visible);
            }

            // アイテムサーチ
            LORBERIA.UIComponent contItemSearch = popup.GetUIComponent("image.ItemSearch");
            if (contItemSearch != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.GLASSED);
                contItemSearch.SetVisibility(visible);
            }

            // バリア
            LORBERIA.UIComponent contBarrierSearch = popup.GetUIComponent("image.BarrierSearch");
            if (contBarrierSearch != null)
            {
                bool visible = (itemID == BomType.GIFT.ItemID.BARRIER);
                contBarrierSearch.SetVisibility(visible);
            }
        }

        // おごり部屋ポップアップの初期化
        private static void SetupGochiPopup(LORBERIA.UICanvas popup, string ownerName, int ownerAssetId)
        {
            LORBERIA.UIComponent textOwner = popup.GetUIComponent("text.OwnerName");
            if (textOwner != null)
            {
                textOwner.SetText(ownerName);
            }

            LORBERIA.UIComponent imageOwner = popup.GetUIComponent("image.Owner");
            // The avatar image is set only when both the component and the asset data exist.
            // Otherwise the prefab's image stays.
            AvatarAssetData ownerAsset = AvatarAssetData.GetAsset(ownerAssetId);
            if (imageOwner != null && ownerAsset != null)
            {
                imageOwner.SetImage(ownerAsset.smallAvatarImage);
            }
        }

        // 解放ポップアップの初期化
        private static void SetupUnlockPopup(LORBERIA.UICanvas popup, UnlockAssetData.Id unlockId)
        {
            // Tracks whether any action button ended up visible. The back button then appears
            // either when none did, so the player always has a way out, or for the dummy battle.
            bool interactive = false;

            // ダミーオンラインバトル
            LORBERIA.UIComponent buttonDummyOnline = popup.GetUIComponent("button.Online");
            if (buttonDummyOnline != null)
            {
                // Worked case DummyOnlineBattle: Online is shown with the label "lang:text.Ok!",
                // Friend, Home and Ok stay hidden, and Cancel is shown with the label
                // "lang:text.Back".
                bool visible = (unlockId == UnlockAssetData.Id.DummyOnlineBattle);
                if (visible)
                {
                    LORBERIA.UIComponent textDummyOnline = popup.GetUIComponent("text.Online");
                    if (textDummyOnline != null)
                    {
                        textDummyOnline.SetText("lang:text.Ok!");
                    }
                }
                buttonDummyOnline.SetVisibility(visible);
                interactive |= visible;
            }

            // フレンド対戦
            LORBERIA.UIComponent buttonFriend = popup.GetUIComponent("button.Friend");
            if (buttonFriend != null)
            {
                bool visible = false;
                // The Friend button is hidden for every unlock id.
                buttonFriend.SetVisibility(visible);
                interactive |= visible;
            }

            // ネット対戦
            LORBERIA.UIComponent buttonOnline = popup.GetUIComponent("button.Home"); // ネット対戦だけホーム
            if (buttonOnline != null)
            {
                // Worked case OnlineBattle: the component looked up here is "button.Home", wired
                // to OnHomeButtonEvent. Only it is shown, and Cancel stays hidden.
                bool visible = (unlockId == UnlockAssetData.Id.OnlineBattle);
                buttonOnline.SetVisibility(visible);
                interactive |= visible;
            }

            // 次へ
            LORBERIA.UIComponent buttonNext = popup.GetUIComponent("button.Ok");
            if (buttonNext != null)
            {
                // FriendBattle and VideoADTutorial show only the Ok button. An id that matches
                // none of the cases leaves every action button hidden, so Cancel is shown.
                bool visible = (unlockId == UnlockAssetData.Id.FriendBattle || unlockId == UnlockAssetData.Id.VideoADTutorial);
                buttonNext.SetVisibility(visible);
                interactive |= visible;
            }

            // 戻る
            LORBERIA.UIComponent buttonBack = popup.GetUIComponent("button.Cancel");
            if (buttonBack != null)
            {
                bool visible = (!interactive) || (unlockId == UnlockAssetData.Id.DummyOnlineBattle);
                if (visible && unlockId == UnlockAssetData.Id.DummyOnlineBattle)
                {
                    LORBERIA.UIComponent textBack = popup.GetUIComponent("text.Cancel");
                    if (textBack != null)
                    {
                        textBack.SetText("lang:text.Back");
                    }
                }
                buttonBack.SetVisibility(visible);
            }

            popup.SetInteractableControl(true);
            popup.SetInteractionDelay(PopupSequence.DEFAULT_BLIND_TIME);
        }

        // リトライポップアップの初期化
        private static void SetupRetryPopup(LORBERIA.UICanvas popup, bool hasCancelCallback)
        {
            // Hides Cancel only when no cancel callback exists, so a Retry popup never shows a
            // button that does nothing unless the caller asked for one.
            if (!hasCancelCallback)
            {
                LORBERIA.UIComponent buttonCancel = popup.GetUIComponent("button.Cancel");
                if (buttonCancel != null)
                {
                    buttonCancel.SetVisibility(false);
                }
            }
        }

        // シーケンスの遷移

        // ダミーボットとのオンラインバトル（ボムチュー役が仕掛けてきたように見えるバトル）に移動
        public void GotoDummyOnlineBattle()
        {
            // Runs from DestroyPopup's onFinish, so the current sequence is the screen beneath the
            // closed popup, and its blind covers the transition. If that sequence is not a
            // BomSequenceBase, nothing happens.
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                popup.StartBlind(() =>
                {
                    // Inside the blind, every sequence is removed before the stage header for
                    // scene "Stage" with id 0 is loaded.
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();

                    string sceneName = "Stage";
                    int sceneId = 0;
                    StageHeaderAssetData.GetAsset(sceneName, sceneId, (isError, assetData) =>
                    {
                        // If loading fails or returns no data, a scene is started with an error
                        // popup. Its Ok clears all sequences again and changes to HomeSequence.
                        if (isError || assetData == null)
                        {
                            StartScene(() =>
                            {
                                OpenErrorPopup(() =>
                                {
                                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
                                    BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
                                });
                            });
                            return;
                        }
                        // The stage uses fixed values rather than server data, so changing the
                        // dummy battle means editing these assignments.
                        ComBattleStageDetailData stageData = new ComBattleStageDetailData();
                        stageData.bomEnemyInt = 0;
                        stageData.difficulty = 0;
                        stageData.enemies = 3;
                        stageData.evaluateTime1 = 0;
                        stageData.evaluateTime2 = 0;
                        stageData.evaluateTime3 = 0;
                        stageData.fireRadarEnable = 1;
                        stageData.heart = 5;
                        stageData.isNew = false;
                        stageData.limitTime = 90;
                        stageData.rule = 1;
                        stageData.stageId = 0;
                        stageData.seed = 0;
                        stageData.slotEnable = 1;
                        stageData.stageId = 0;
                        stageData.stageName = "オンラインバトル";
                        stageData.unlocked = false;
                        stageData.userData = new ComBattleStageDetailData.UserData();
                        stageData.sectionId = 0;

                        BattleParameter param = new BattleParameter();
                        param.sceneName = sceneName;
                        param.sceneId = sceneId;
                        param.stageData = stageData;
                        param.stageHeaderData = assetData.stageHeaderData;

                        PlayData playData = BomGameEngine.GetCommonWork().PlayData;
                        // The shared play data is cleared, and item use is limited: glasses,
                        // invincibility and the special slot are turned off, and the explosion
                        // scope is turned on.
                        playData.Clear(true);
                        playData.canUseGlass = false;
                        playData.canUseInvincible = false;
                        playData.canUseSpSlot = false;
                        playData.canUseExplosionScope = true;

                        // If the dummy battle fails to start, a scene is started that shows the
                        // returned error message in an error popup.
                        StartDummyBattle(param, (errMesg) =>
                        {
                            StartScene(() =>
                            {
                                OpenErrorPopup(errMesg);
                            });
                        });
                    });

                }, -1);
            }
        }

        // オンラインバトルに移動
        public void GotoOnlineBattle()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                // Inside the blind, all sequences are cleared, the net game notice runs first, and
                // only its callback changes to NetMatchingSequence.
                popup.StartBlind(() =>
                {
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();

                    NetGameNoticeSequence.StartSequence(() =>
                    {
                        BomGameEngine.GetInstance().GetSequenceManager().Change(new NetMatchingSequence());
                    });

                }, -1);
            }
        }

        // フレンド対戦に移動
        public void GotoFriendBattle()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                // Same flow as the online battle, but it ends in
                // FriendMatchingPreparationSequence.
                popup.StartBlind(() =>
                {
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
                    NetGameNoticeSequence.StartSequence(() =>
                    {
                        BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingPreparationSequence());
                    });

                }, -1);
            }
        }

        // ホームに移動
        public void GotoHomeBattle()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                // Clears all sequences and changes straight to HomeSequence, with no notice step.
                popup.StartBlind(() =>
                {
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
                    BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());

                }, -1);
            }
        }

        // ボーナスバトル（選択したボムチューとのバトル）に移動
        public void GotoBonusBattle()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                // Starts the bonus battle on the screen beneath. Its callback clears all sequences
                // and returns to HomeSequence.
                popup.StartBonusBattle(() =>
                {
                    BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
                    BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
                });
            }
        }

        public void GotoPracticeBattle()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                // The two practice variants differ only in the first argument: false here, true
                // for the radar version. Both pass 10000 as given.
                popup.StartPracticeBattle(false, 10000);
            }
        }

        public void GotoPracticeBattleRadar()
        {
            BomSequenceBase popup = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;

            if (popup != null)
            {
                popup.StartPracticeBattle(true, 10000);
            }
        }

        public static void GotoStoreReview()
        {
            // The store URL opens only when the review request reports success. On failure nothing
            // happens, and StartReview's popup stays open.
            BomGameEngine.GetInstance().GetWebApiController().RequestReview((isSuccess) =>
            {
                if (isSuccess)
                {
                    ServerSystemData sysData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
                    Application.OpenURL(sysData.storeUrl);
                }
            });
        }

        public static void GotoStore()
        {
            ServerSystemData sysData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
            // The store page is opened first and the application quits right after, which is why
            // the version-up popup never needs to close itself.
            GotoURL(sysData.storeUrl);
            Application.Quit();
        }

        public static void GotoURL(string url)
        {
            Application.OpenURL(url);
        }

        public static void Quit()
        {
            // Used as the version-up popup's Cancel callback and quits the application directly.
            Application.Quit();
        }
    }
}
