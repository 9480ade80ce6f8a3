/*
 * Runs the online-battle preparation screen. OnInitialize builds the preparation canvas, wires its
 * buttons and asks the web API for matching connection info. When the response arrives it is
 * stored, the bet list is built, and OnUpdateSceneUI redraws win counts, the rank medal, bet cost
 * and rank or trophy conditions, and sets up the EXP slider that OnUpdate then animates each
 * frame. After the scene starts, tasks are added to the single SYSTEM slot that OnUpdate executes:
 * trial battle prompt, information, nickname entry and video-ad tutorial. The OK button checks
 * avatar and coins before opening the matching popup, sometimes after an event-rule popup; leaving
 * goes to the home sequence.
 */
using UnityEngine;
using LORBERIA;
using Bom;
using USnd;
using System.Collections.Generic;


namespace Bom
{
    //-----------------------------------------------------
    /// <summary>
    /// オンライン対戦シーケンスクラス
    /// </summary>
    /// 
    //-----------------------------------------------------
    public class NetMatchingSequence : BomSequenceBase
    {
        public const float CONNECTION_TIMEOUT = 600f; //接続待機時間

        /// <summary>
        /// Set in OnInitialize from GetParam, falling back to a new instance so
        /// m_isFromResultSequence reads false when no ParamsInfo was passed.
        /// </summary>
        ParamsInfo m_paramsInfo = null;
        /// <summary>
        /// Fetched from the engine in OnInitialize; decides the video-ad button location in
        /// OnUpdateSceneUI and the interstitial shown on the way home.
        /// </summary>
        AdManager m_adManager = null;
        /// <summary>
        /// OnUpdate executes slot 0 (TASK_TYPE.SYSTEM) of this manager every frame; tasks are added
        /// only after the scene starts or after a video ad finishes.
        /// </summary>
        TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        // PreparationUI
        BomUIController m_uiController = null;
        /// <summary>
        /// Instantiated from "UI.NMatchingPreparation"; every UIComponent field below is looked up
        /// by name in this canvas, and most later uses guard against a lookup that came back null.
        /// </summary>
        UICanvas m_prepareUI = null;
        UIComponent m_buttonBack = null;
        UIComponent m_buttonOk = null;
        UIComponent m_objectWin = null;
        UIComponent m_textWinNum = null;
        UIComponent m_textTodayWin = null;
        UIComponent m_textgetBP = null;
        /// <summary>
        /// Re-parented in SetEXPSlider under the slider anchor that matches the number of full
        /// segments.
        /// </summary>
        UIComponent m_imageExpAvater = null;         //自分のアバター
        /// <summary>
        /// Slider segments; UpdateExpSlider fills segment i with the animated value minus i,
        /// clamped to a full segment.
        /// </summary>
        UIComponentList m_sliderEXP = null;         //経験値スライダー
        /// <summary>
        /// Anchor points per level; SetEXPSlider indexes them by rank level to place the avatar and
        /// achievement markers, so the list must cover the highest level shown.
        /// </summary>
        UIComponentList m_sliderPos = null;         //経験値スライダーの位置
        /// <summary>
        /// Labels for the slider segments, text set per rank type in SetEXPSlider.
        /// </summary>
        UIComponentList m_TextSliderName = null;    //経験値スライダーのテキスト
        UIComponent m_objectBetUnlock = null;
        UIComponent m_textBetNum = null;
        UIComponent m_textBetCoin = null;
        UIComponent m_buttonL = null;
        UIComponent m_buttonR = null;
        UIComponent m_buttonOpenShotItemPopup = null;
        UIComponent m_buttonShortcutSlot = null;
        UIComponent m_buttonShortcutSearch = null;
        UIComponent m_buttonShortcutBarrier = null;
        UIComponent m_UIPopupDani = null;
        UIComponent m_buttonPopupDaniClose = null;
        UIComponent m_textMedal = null;
        UIComponent m_textTrophyWinNum = null;           //勝利数
        UIComponent m_textExpirationDate = null;         //現在の維持条件
        UIComponent m_textRank = null;                   //ダンの情報
        UIComponent m_textUpConditions = null;           //現在の維持条件
        UIComponent m_textDownConditions = null;         //降格条件
        UIComponent m_objectUpConditions = null;//現在の維持条件
        UIComponent m_objectDownConditions = null;       //降格条件
        UIComponent m_textTotalBp = null;                //保有するBP
        UIComponent m_imageUpTrophy = null;              //現在の維持条件
        UIComponent m_imageDownTrophy = null;            //降格条件
        UIComponent m_objectTrophy = null;               //降格条件・予備条件を含めたオブジェクト
        UIComponent m_sliderWin = null;                  //勝利条件スライダー
        UIComponent m_textSupplementaryOnWin = null;     //予備条件テキスト
        UIComponent m_sliderLose = null;                 //敗北条件スライダー
        UIComponent m_textSupplementaryOnLose = null;    //予備条件テキスト
        UIComponent m_textLoseNum = null;                //敗北数         
        UIComponent m_textPossessedTrophyNum = null;     //現在の所有トロフィー数
        UIComponent m_objectMedalPoint = null;
        UIComponent m_medal = null;                      //ダン
        //ポップアップショップアイテム
        UIComponent m_UIPopupShotItem = null;
        UIComponent m_buttonOpenRankPoup = null;
        UIComponent m_buttonPopupItemClose = null;
        UIComponent m_buttonDebug = null;

        /// <summary>
        /// Server response for this screen; null until OnRequestMatchingConnectionInfo succeeds,
        /// and OnUpdateSceneUI returns before the rank section while it is null.
        /// </summary>
        MatchingConnectionInfo m_matchingConnectionInfo = null;
        /// <summary>
        /// Current animated slider position, eased each frame toward m_numSliderFull +
        /// m_numSliderExp.
        /// </summary>
        float m_animSliderNum = 0f;
        /// <summary>
        /// Set inside the StartScene callback; UpdateExpSlider does nothing before then, so the
        /// fill animation starts only once the scene has started.
        /// </summary>
        bool m_isStartScened = false;
        /// <summary>
        /// Polled through a lambda by the loading indicator; true while the connection info request
        /// is outstanding.
        /// </summary>
        bool m_isLoading = false;
        /// <summary>
        /// Bet options built from the response; m_betIndex selects one, and the L/R buttons are
        /// made interactable only while the index can still move within 0..Count-1.
        /// </summary>
        List<BetInfo> m_betList = null;
        int m_betIndex = 0;
        /// <summary>
        /// Video-ad button; its finish callback adds the information task again.
        /// </summary>
        VideoADsButton m_VideoAds = null;
        /// <summary>
        /// Whole slider segments to fill (the current rank level), computed in SetEXPSlider.
        /// </summary>
        int m_numSliderFull = 0;
        /// <summary>
        /// Fraction of the next segment, clamped at 0 for the class path.
        /// </summary>
        float m_numSliderExp = 0.0f;
        /// <summary>
        /// Achievement markers created by SetEXPSlider; destroyed and cleared at the start of each
        /// call so repeated redraws don't stack copies.
        /// </summary>
        List<UICanvas> m_playerRankAchievements = new List<UICanvas>();
        /// <summary>
        /// Becomes true when the user accepts the trial battle popup; Task_StartDummyBattle keeps
        /// running until then.
        /// </summary>
        bool m_hasStartDummyBattleTask = false;
        /// <summary>
        /// True while nickname entry is pending; cleared by the nickname callback so
        /// Task_EditNickName can finish.
        /// </summary>
        bool m_hasEditNickNameTask = false;
        /// <summary>
        /// True while the video-ad tutorial popup waits for its positive button.
        /// </summary>
        bool m_hasVideoAdsTutorialTask = false;

        /// <summary>
        /// Task slots; OnUpdate loops from 0 up to MAX_NUM, so any slot declared before MAX_NUM is
        /// executed every frame.
        /// </summary>
        private enum TASK_TYPE
        {
            SYSTEM = 0,
            MAX_NUM,
        };

        //-----------------------------------------------------
        // コンストラクタ       
        //------------------------------------------------------
        public NetMatchingSequence() : base(null)
        {
        }
        /// <summary>
        /// The object passed here is what GetParam returns during OnInitialize; StartSequence
        /// passes a ParamsInfo.
        /// </summary>
        public NetMatchingSequence(object tParam) : base(tParam)
        {
        }

        //-----------------------------------------------------
        // 開始
        //-----------------------------------------------------
        public static void StartSequence(bool isFromResultSequence = false)
        {
            // isFromResultSequence true stops OnRequestMatchingConnectionInfo from redirecting to
            // the result screen again, which would otherwise loop between the two sequences.
            var paramsInfo = new ParamsInfo()
            {
                m_isFromResultSequence = isFromResultSequence,
            };
            // Change replaces the current sequence rather than stacking on top of it.
            BomGameEngine.GetInstance().GetSequenceManager().Change(new NetMatchingSequence(paramsInfo));
        }

        //-----------------------------------------------------
        // 初期化            
        //-----------------------------------------------------
        public override void OnInitialize(Sequence tPreSeq)
        {
            // Engine singleton, reused for the ad manager and UI controller below.
            BomGameEngine tBomGameEngine = BomGameEngine.GetInstance();

            m_adManager = tBomGameEngine.GetAdManager();

            tBomGameEngine.EnableApplicationExceptionHandler();

            base.OnInitialize(tPreSeq);

            //-----------------------------------------------------
            // パラメータ取得
            //-----------------------------------------------------
            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            SanityDestroyNGameUI();
            BomGameEngine.GetInstance().SetSleepEnable(false);
            // PlayData is cleared here; OnUpdateSceneUI later writes the consecutive win and loss
            // fields back into it from the server response.
            BomGameEngine.GetCommonWork().PlayData.Clear(true);


            // UIControllerを取得
            m_uiController = tBomGameEngine.GetUIController();

            // ローカルの前準備UIの作成
            m_prepareUI = InstantiateSceneUI("UI.NMatchingPreparation");

            // コンポーネントの取得
            m_objectWin = m_prepareUI.GetUIComponent("object.Win");
            // Each lookup is by component name in the canvas; the handler registration below
            // checks for null before using most of these.
            m_textWinNum = m_prepareUI.GetUIComponent("text.WinNum");
            m_buttonOpenRankPoup = m_prepareUI.GetUIComponent("button.OpenRankPopup");
            m_textTodayWin = m_prepareUI.GetUIComponent("text.todaywin");
            m_textgetBP = m_prepareUI.GetUIComponent("text.getbp");
            m_imageExpAvater = m_prepareUI.GetUIComponent("image.exp.avater");
            m_objectMedalPoint = m_prepareUI.GetUIComponent("object.MedalPoint");
            m_textRank = m_prepareUI.GetUIComponent("text.Rank");
            // The three list lookups supply the slider segments, their level anchors and their
            // labels, all indexed together by segment number in SetEXPSlider.
            m_sliderEXP = m_prepareUI.GetUIComponentList("Slider.Exp", 1);
            m_sliderPos = m_prepareUI.GetUIComponentList("charpoint.Lv", 1);
            m_TextSliderName = m_prepareUI.GetUIComponentList("text.sliderName", 1);
            m_objectBetUnlock = m_prepareUI.GetUIComponent("BetUnlock");
            m_textBetNum = m_prepareUI.GetUIComponent("text.BetNum");
            m_textBetCoin = m_prepareUI.GetUIComponent("text.BetCoin");
            m_buttonL = m_prepareUI.GetUIComponent("button.L");
            m_buttonR = m_prepareUI.GetUIComponent("button.R");
            m_buttonBack = m_prepareUI.GetUIComponent("button.Back");
            m_buttonOk = m_prepareUI.GetUIComponent("button.Ok");
            m_buttonOpenShotItemPopup = m_prepareUI.GetUIComponent("button.openShotItemPopup");
            m_buttonShortcutSlot = m_prepareUI.GetUIComponent("button.shortcut.slot");
            m_buttonShortcutSearch = m_prepareUI.GetUIComponent("button.shortcut.search");
            m_buttonShortcutBarrier = m_prepareUI.GetUIComponent("button.shortcut.barrier");
            m_UIPopupDani = m_prepareUI.GetUIComponent("UI.Popup.Dani");
            m_buttonPopupDaniClose = m_prepareUI.GetUIComponent("button.Popup.Dani.Close");
            m_textMedal = m_prepareUI.GetUIComponent("text.Medal");
            m_textUpConditions = m_prepareUI.GetUIComponent("text.UpConditions");
            m_textTrophyWinNum = m_prepareUI.GetUIComponent("text.TrophyWinNum");
            m_textDownConditions = m_prepareUI.GetUIComponent("text.DownConditions");
            m_objectUpConditions = m_prepareUI.GetUIComponent("UpConditions");
            m_objectDownConditions = m_prepareUI.GetUIComponent("DownConditions");
            m_textTotalBp = m_prepareUI.GetUIComponent("text.TotalBp");
            m_imageUpTrophy = m_prepareUI.GetUIComponent("image.UpTrophy");
            m_imageDownTrophy = m_prepareUI.GetUIComponent("image.DownTrophy");
            m_objectTrophy = m_prepareUI.GetUIComponent("object.Trophy");
            m_sliderWin = m_prepareUI.GetUIComponent("slider.Win");
            m_textSupplementaryOnWin = m_prepareUI.GetUIComponent("text.SupplementaryOnWin");
            m_sliderLose = m_prepareUI.GetUIComponent("slider.Lose");
            m_textSupplementaryOnLose = m_prepareUI.GetUIComponent("text.SupplementaryOnLose");
            m_textLoseNum = m_prepareUI.GetUIComponent("text.LoseNum");
            m_textPossessedTrophyNum = m_prepareUI.GetUIComponent("text.TrophyNum");

            // ポップアップショップアイテム
            m_UIPopupShotItem = m_prepareUI.GetUIComponent("UI.Popup.ShotItem");
            m_buttonPopupItemClose = m_prepareUI.GetUIComponent("button.Popup.ShopItem.Close");
            m_buttonDebug = m_prepareUI.GetUIComponent("button.Debug");

            // Handlers are attached only to components that were found; Back and Ok use the decide
            // event while the others react on pointer down or click.
            if (m_buttonOpenRankPoup != null)
            {
                m_buttonOpenRankPoup.AddPointerClickEventListener(OnButtonOpenRankPopup);
            }
            if (m_buttonOpenShotItemPopup != null)
            {
                m_buttonOpenShotItemPopup.AddPointerDownEventListener(OnButtonOpenShotItemPopup);
            }
            if (m_buttonL != null)
            {
                m_buttonL.AddPointerDownEventListener(OnButtonL);
            }
            if (m_buttonR != null)
            {
                m_buttonR.AddPointerDownEventListener(OnButtonR);
            }
            if (m_buttonBack != null)
            {
                m_buttonBack.AddDecideEventListener(OnButtonBack);
            }
            if (m_buttonShortcutSlot != null)
            {
                m_buttonShortcutSlot.AddPointerDownEventListener(OnButtonShortcutSlot);
            }
            if (m_buttonShortcutSearch != null)
            {
                m_buttonShortcutSearch.AddPointerDownEventListener(OnButtonShortcutSearch);
            }
            if (m_buttonShortcutBarrier != null)
            {
                m_buttonShortcutBarrier.AddPointerDownEventListener(OnButtonShortcutBarrier);
            }
            // Registered with no null check, so the canvas must contain "button.Ok".
            m_buttonOk.AddDecideEventListener(OnButtonOk);
            if (m_buttonPopupDaniClose != null)
            {
                m_buttonPopupDaniClose.AddPointerDownEventListener(OnButtonCloseDani);
            }
            if (m_buttonPopupItemClose != null)
            {
                m_buttonPopupItemClose.AddPointerDownEventListener(OnButtonCloseShopItem);
            }
            // Both popups start hidden; OnEscape checks their visibility to decide whether Escape
            // closes a popup or leaves the screen.
            if (m_UIPopupDani != null)
            {
                m_UIPopupDani.SetVisibility(false);
            }
            if (m_UIPopupShotItem != null)
            {
                m_UIPopupShotItem.SetVisibility(false);
            }

            // Builds the video-ad button inside the canvas; when a video finishes,
            // OnFinishVideoAds adds the information task.
            m_VideoAds = VideoADsButton.Create(this, m_prepareUI, OnFinishVideoAds);

            //-----------------------------------------------------
            // アイテムUIの作成            
            //------------------------------------------------------
            InitializeItemUI(m_prepareUI);
            // Item UI is reset after InitializeItemUI has built it; the base class owns the item
            // toggles used by the shortcut buttons.
            ResetItemUI(true, checkLockShotItem: false);
            // Hidden unconditionally, without a null check.
            m_buttonDebug.SetVisibility(false);

            // BGM再生
            m_uiController.PlayBGM(USndDefine.Label.BG_MENU);
            // 接続情報のリクエスト
            RequestMatchingConnectionInfo();
        }

        //-----------------------------------------------------
        // 更新(ロジック用)
        //-----------------------------------------------------
        public override void OnUpdate()
        {
            //--- Taskの設定 ---
            for (int taskType = 0, taskTypeMax = (int)TASK_TYPE.MAX_NUM; taskType < taskTypeMax; taskType++)
            {
                // Runs every task currently in the slot; with MAX_NUM 1 this is only the SYSTEM
                // slot.
                m_taskManager.Execute(taskType, true);
            }

            // Runs after tasks each frame; returns at once until the scene has started.
            UpdateExpSlider();
        }

        //-----------------------------------------------------
        // シーケンス終了           
        //-----------------------------------------------------
        public override void OnTerminate()
        {
            // Base termination runs first, then the item toggles are persisted; OnButtonOk also
            // saves them before leaving for matching.
            base.OnTerminate();

            SaveItemUI();
        }

        //-----------------------------------------------------
        // 管理UIの更新           
        //-----------------------------------------------------
        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            // Background and user status are re-enabled on every redraw, not just the first.
            m_uiController.EnableBg();
            m_uiController.EnableUserStatus();

            // Refreshes the canvas itself before the data-driven parts below.
            m_prepareUI.UpdateUI();

            // Runs before the null check, so shortcut button colours refresh even while the
            // connection info is still loading.
            UpdateItemUI();

            // Everything below reads the connection info, so before the response (or after an
            // error) only the generic parts above are refreshed.
            if (m_matchingConnectionInfo == null)
            {
                return;
            }

            // Profile, score and rank conditions are read fresh on every redraw, including each
            // L/R press.
            var userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
            var userBattleScore = m_matchingConnectionInfo.userBattleScore;
            var rankCondition = m_matchingConnectionInfo.rankCondition;

            //-----------------------------------------------------
            // 戦績
            //------------------------------------------------------

            //-- 今日の勝利数表示
            // 戦績が２戦以上だったら「過去２戦の戦績」ではなく、今日の勝利数を表示する

            int winsRaw = userBattleScore.winsRaw;

            // With 0 or 1 raw wins the panel is hidden; with winsRaw 3 it is shown with the text
            // "3".
            if (winsRaw <= 1)
            {
                if (m_objectWin != null)
                {
                    m_objectWin.SetVisibility(false);
                }
            }
            else
            {
                if (m_objectWin != null)
                {
                    m_objectWin.SetVisibility(true);
                }

                if (m_textWinNum != null)
                {
                    m_textWinNum.SetText(winsRaw.ToString());
                }
            }

            //-----------------------------------------------------
            // 今日の順位
            //------------------------------------------------------

            //-- ダンを生成する
            if (m_objectMedalPoint != null)
            {
                // A medal is created on every redraw that reaches this point, and m_medal holds
                // the most recent one.
                m_medal = m_uiController.CreateMedal(userProfileData.rankAssetId, userProfileData.rankVar, m_objectMedalPoint.gameObject);
                // The anchor object's own image is switched off so only the created medal is
                // visible.
                m_objectMedalPoint.GetImage().enabled = false;

                if (m_medal != null)
                {
                    var rt = m_medal.GetRectTransform();
                    // With both anchors at (0.5, 0.5) and a zero offset, the medal sits centred on
                    // its anchor.
                    rt.anchoredPosition = Vector2.zero;

                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                }
            }


            //-- 今日の勝利数
            if (m_textTodayWin != null)
            {
                // Today's wins go through the component's format string rather than plain text.
                m_textTodayWin.SetFormatValue(userBattleScore.todayWins);
            }

            //-- 今日の勝利数ポイント
            if (m_textgetBP != null)
            {
                // Points earned today, also formatted by the component.
                m_textgetBP.SetFormatValue(userBattleScore.bp);
            }


            //-----------------------------------------------------
            // 経験値ゲージ
            //------------------------------------------------------
            SetEXPSlider(userBattleScore);

            //-----------------------------------------------------
            // BET
            //------------------------------------------------------
            m_objectBetUnlock.SetVisibility(userProfileData.rankType < 2);
            // Falls back to a 1.0 scale when no bet is selected.
            m_textBetNum.SetFormatValue(GetCurrentBetScale());
            // Red text when the total coin requirement exceeds the user's coins; see
            // GetCurrentBetCoinText.
            m_textBetCoin.SetFormatValue(GetCurrentBetCoinText());
            // With 3 bets: index 0 gives L off and R on, index 2 gives L on and R off; m_betList
            // is already set when this first runs, because the response handler assigns it before
            // calling this method.
            m_buttonL.SetComponentInteractable(m_betIndex > 0);
            m_buttonR.SetComponentInteractable(m_betIndex < m_betList.Count - 1);

            //-----------------------------------------------------
            // ランク
            //------------------------------------------------------

            //-- ダン名
            m_textMedal.SetText(GetUtility.GetRankName(userProfileData.rankType, userProfileData.rankVar));

            //-- 維持条件
            m_textUpConditions.SetText(rankCondition.up);

            //-- 降格条件
            m_textDownConditions.SetText(rankCondition.down);

            //-- BP
            m_textTotalBp.SetFormatText("lang:format.BP", userBattleScore.bpTotal.ToString());

            //-- ランク情報
            bool isRanku = false;
            // Home data may be absent, so both it and its badge map are checked before the lookup.
            HomeData homeData = BomGameEngine.GetCommonWork().ServerData.homeData;
            // The "class_mode" key in the badge map is what marks that rank battle info exists.
            if (homeData != null && homeData.badgeMap != null)
            {
                if (homeData.badgeMap.ContainsKey("class_mode"))
                {
                    isRanku = true;
                }
            }

            //ランクIDとバリエーション値取得
            int rankType = userProfileData.rankType;

            //ランク戦情報フラグが作られていない場合は、ランク戦アイコンを表示しない
            if (!isRanku && userProfileData.rankType == 1 && userProfileData.rankVar == 1)
            {
                // Rank type 1 with variation 1 and no badge is displayed as type 2; only this
                // local copy changes, the profile is left as is.
                rankType = 2;
            }

            // Stays empty for type 2; the other branches fill it with a formatted rank line.
            string strRank = string.Empty;

            //-- クラス
            {
                // The server's win, loss and threshold values are copied into the shared PlayData
                // held by the common work object.
                PlayData pd = BomGameEngine.GetCommonWork().PlayData;
                pd.nrCurrentConsecutiveWins = userBattleScore.wins;
                pd.nrCurrentConsecutiveLosses = userBattleScore.losses;
                pd.nrConsecutiveWinsToGetFlag = rankCondition.getWinsPerFlag;
                pd.nrConsecutiveLossesToLostFlag = rankCondition.lostLossesPerFlag;
                pd.promotionFlags = rankCondition.upFlag;

                // Non-positive thresholds are normalised to -1, e.g. a getWinsPerFlag of 0 is
                // stored as -1, so one value marks a missing condition.
                if (pd.nrConsecutiveWinsToGetFlag <= 0) pd.nrConsecutiveWinsToGetFlag = -1;
                if (pd.nrConsecutiveLossesToLostFlag <= 0) pd.nrConsecutiveLossesToLostFlag = -1;
                if (pd.promotionFlags <= 0) pd.promotionFlags = -1;

                // Types 0 and 1 show the BP still needed: upBp 500 and bpTotal 320 format the text
                // with 180; all trophy elements are hidden.
                if (rankType <= 1)
                {
                    strRank = m_uiController.GetFormatText("lang:matching.RankInfo1", rankCondition.upBp - userBattleScore.bpTotal);

                    m_imageUpTrophy.SetVisibility(false);
                    m_imageDownTrophy.SetVisibility(false);
                    m_objectTrophy.SetVisibility(false);
                }
                else if (rankType == 2)
                {
                    // Type 2 shows trophy progress instead of a text line.
                    strRank = "";

                    m_imageUpTrophy.SetVisibility(true);
                    m_imageDownTrophy.SetVisibility(true);
                    m_objectTrophy.SetVisibility(true);

                    // With no win threshold the up-condition block is hidden; otherwise the plain
                    // up text set earlier is replaced with the trophy count format using upFlag.
                    if (rankCondition.getWinsPerFlag <= 0)
                    {
                        if (m_objectUpConditions != null)
                        {
                            m_objectUpConditions.SetVisibility(false);
                        }
                    }
                    else
                    {
                        if (m_objectUpConditions != null)
                        {
                            m_objectUpConditions.SetVisibility(true);
                        }

                        // Overwrites the text assigned to m_textUpConditions in the rank section
                        // above.
                        m_textUpConditions.SetFormatText("lang:NMatchingPreparation.text.TrophyNum", rankCondition.upFlag);
                    }

                    // The down block appears only when losses can cost a trophy, and its text is
                    // formatted with 0.
                    if (rankCondition.lostLossesPerFlag > 0)
                    {
                        m_objectDownConditions.SetVisibility(true);
                        // Replaces the plain down text set earlier in this method.
                        m_textDownConditions.SetFormatText("lang:NMatchingPreparation.text.TrophyNum", 0);
                    }
                    else
                    {
                        //ダウトロフィー条件を表示しない
                        m_objectDownConditions.SetVisibility(false);
                    }

                    // Without a score the whole trophy area is hidden.
                    if (userBattleScore != null)
                    {
                        // Loss progress is shown only when there is at least one loss and a loss
                        // threshold; in every other case the win progress branch runs.
                        if (userBattleScore.losses > 0 && rankCondition.lostLossesPerFlag > 0)
                        {
                            // The raw server upFlag is tested here, not the normalised PlayData
                            // copy; -1 is shown as "-" for the target.
                            if (rankCondition.upFlag == -1)
                            {
                                m_textPossessedTrophyNum.SetFormatValue(userBattleScore.flags, "-");
                            }
                            else
                            {
                                m_textPossessedTrophyNum.SetFormatValue(userBattleScore.flags, rankCondition.upFlag);
                            }
                            // The win slider and its text are hidden so only loss progress is
                            // visible.
                            m_sliderWin.SetVisibility(false);
                            m_textSupplementaryOnWin.SetVisibility(false);

                            m_sliderLose.SetVisibility(true);
                            m_textSupplementaryOnLose.SetVisibility(true);
                            // Supplementary text shows the loss threshold.
                            m_textSupplementaryOnLose.SetFormatValue(rankCondition.lostLossesPerFlag);
                            //敗北の予備条件構築
                            m_textLoseNum.SetFormatValue(userBattleScore.losses, rankCondition.lostLossesPerFlag);
                            // Slider value is the ratio times 10: 2 losses against a threshold of
                            // 5 give 4.0.
                            m_sliderLose.SetValue((float)userBattleScore.losses / (float)rankCondition.lostLossesPerFlag * 10.0f);
                            // Display only; the user can't drag it.
                            m_sliderLose.SetComponentInteractable(false);
                        }
                        else
                        {
                            // The win side is shown and the loss side hidden before the threshold
                            // check below may hide the win slider again.
                            m_sliderWin.SetVisibility(true);
                            m_textSupplementaryOnWin.SetVisibility(true);

                            m_sliderLose.SetVisibility(false);
                            m_textSupplementaryOnLose.SetVisibility(false);
                            //上がり下りの条件がなければ表示しない
                            if (rankCondition.getWinsPerFlag <= 0)
                            {
                                // With no win threshold, flags are shown as both current and
                                // target, wins with "-", and the slider with its text is hidden.
                                m_textPossessedTrophyNum.SetFormatValue(userBattleScore.flags, userBattleScore.flags);
                                m_textTrophyWinNum.SetFormatValue(userBattleScore.wins, "-");
                                m_sliderWin.SetVisibility(false);
                                m_textSupplementaryOnWin.SetVisibility(false);
                            }
                            else
                            {
                                // Flags against the promotion target and wins against the per-flag
                                // threshold.
                                m_textPossessedTrophyNum.SetFormatValue(userBattleScore.flags, rankCondition.upFlag);
                                m_textTrophyWinNum.SetFormatValue(userBattleScore.wins, rankCondition.getWinsPerFlag);
                                // 3 wins with a threshold of 4 give 3 / 4 * 10 = 7.5.
                                m_sliderWin.SetValue((float)userBattleScore.wins / (float)rankCondition.getWinsPerFlag * 10.0f);

                                //勝利の予備条件構築
                                m_textSupplementaryOnWin.SetFormatValue(rankCondition.getWinsPerFlag);
                            }
                            // Display only, as with the loss slider.
                            m_sliderWin.SetComponentInteractable(false);
                        }
                    }
                    else
                    {
                        m_objectTrophy.SetVisibility(false);
                    }
                }
                else if (rankType == 3)
                {
                    // A positive currentRank shows the placement text; 0 or less shows the "none"
                    // variant.
                    if (rankCondition.currentRank > 0)
                    {
                        strRank = m_uiController.GetFormatText("lang:matching.RankInfo3", rankCondition.currentRank);
                    }
                    else
                    {
                        strRank = m_uiController.GetFormatText("lang:matching.RankInfo3_None");
                    }
                    m_imageUpTrophy.SetVisibility(false);
                    m_imageDownTrophy.SetVisibility(false);
                    m_objectTrophy.SetVisibility(false);
                }
                else if (rankType >= 4)
                {
                    // Types 4 and above use the RankInfo4 texts with the same positive-rank test.
                    if (rankCondition.currentRank > 0)
                    {
                        strRank = m_uiController.GetFormatText("lang:matching.RankInfo4", rankCondition.currentRank);
                    }
                    else
                    {
                        strRank = m_uiController.GetFormatText("lang:matching.RankInfo4_None");
                    }
                    m_imageUpTrophy.SetVisibility(false);
                    m_imageDownTrophy.SetVisibility(false);
                    m_objectTrophy.SetVisibility(false);
                }
            }
            // Empty for type 2 and for types below 0 that match no branch.
            m_textRank.SetText(strRank);


            SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
            // The start location wins if its button may show; otherwise the item location is
            // chosen when any forced item setting is on, or its ad may show and losses have
            // reached the configured count. If neither holds, the location is not changed here.
            if (m_adManager.IsShowADVideoButton(BomType.AD_LOCATION.AdOnlineStart))
            {
                m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdOnlineStart);
            }
            else if (saveData.enableBarrierSearch || saveData.enableItemSearch || saveData.enableSlotOn ||
                (m_adManager.IsShowADVideoButton(BomType.AD_LOCATION.AdOnlineItem) && userBattleScore.losses >= AdManager.GetAdLocationCount(BomType.AD_LOCATION.AdOnlineItem)))
            {
                m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdOnlineItem);
            }

        }

        //-----------------------------------------------------
        // EXPスライダーセット          
        //------------------------------------------------------
        void SetEXPSlider(MatchingConnectionInfo.UserBattleScore userBattleScore)
        {
            //-- 値の取得
            var userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
            // Read from the stored response, so this must run only after m_matchingConnectionInfo
            // is set.
            var rankCondition = m_matchingConnectionInfo.rankCondition;
            int userRank = userProfileData.rank;
            int userRankType = userProfileData.rankType;

            // Rank type 1 at rank 10 is handled on the Stage path, matching the class path's limit
            // of ranks up to 10 for markers.
            if (userRankType == 1 && userRank == 10)
            {
                userRankType = (int)RankData.Type.Stage;
            }

            //-- スライダーの値計算と設定
            if (userRankType == (int)RankData.Type.Class)
            {
                // Class: full segments equal the rank, e.g. rank 4 fills 4 segments.
                m_numSliderFull = userRank;

                // An entry with this rank and min < max must be present, as its min and max are
                // read right away.
                var requireBp = m_matchingConnectionInfo.requireBpList.Find(
                    (r) => r.rank == userRank && r.min < r.max
                );

                // defBP is float, so the division is not integer: bpTotal 150 with min 100 and max
                // 200 gives 0.5; below min it is clamped to 0.
                float defBP = userBattleScore.bpTotal - requireBp.min;
                m_numSliderExp = defBP / (requireBp.max - requireBp.min);
                if (m_numSliderExp < 0)
                {
                    m_numSliderExp = 0f;
                }
            }
            else
            {
                // Stage: full segments are rank minus 10, e.g. rank 12 gives 2.
                m_numSliderFull = userRank - 10;
                // Fraction is flags/upFlag plus (wins/getWinsPerFlag)/upFlag: flags 1, upFlag 3,
                // wins 2, threshold 4 give 0.333 + 0.167 = 0.5.
                m_numSliderExp = ((1.0f) * (userBattleScore.flags)) / rankCondition.upFlag;
                m_numSliderExp += ((1.0f) / rankCondition.upFlag) * (userBattleScore.wins) / rankCondition.getWinsPerFlag;
            }

            //-- 反映
            for (int i = 0; i < m_TextSliderName.Count; i++)
            {
                if (userRankType == (int)RankData.Type.Class)
                {
                    // Class labels count down: segment 0 is labelled 10, segment 1 is labelled 9,
                    // and so on.
                    m_TextSliderName[i].SetText(string.Format(LORBERIA.UIController.GetLang("lang:NMatchingResult.text.sliderName.class"), (10 - i)));
                }
                else if (userRankType == (int)RankData.Type.Stage)
                {
                    // Stage labels use the language key with suffix i + 1, so segment 0 uses
                    // "RankVarStage1".
                    m_TextSliderName[i].SetText(string.Format(LORBERIA.UIController.GetLang("lang:NMatchingResult.text.sliderName.stage"), LORBERIA.UIController.GetLang("lang:format.RankVarStage" + (i + 1))));
                }
            }

            // In case the list was refreshed while these were alive/spawned (eg. after changing nickname, instantiation is disable for some reason and this try again to instantiate achievements)
            foreach (var playerRankAchivement in m_playerRankAchievements) { Object.Destroy(playerRankAchivement.gameObject); }
            // Clearing after the destroys keeps the list in step with the live markers.
            m_playerRankAchievements.Clear();

            //--　PlayerRankAchievement
            foreach (var playerRankAchivement in m_matchingConnectionInfo.playerRankAchievements)
            {
                // Achievements at or below the current rank are skipped, since there is nothing
                // left to show for them.
                if (playerRankAchivement.rank <= userRank) // The reward achievement was already reached (no more animation to do)
                {
                    continue;
                }
                else if (userRankType == (int)RankData.Type.Class && 10 < playerRankAchivement.rank)
                {
                    continue;
                }

                // Each marker is tracked so the next call can destroy it.
                UICanvas prefab = InstantiateSceneUI("UI.PlayerRankAchievements");
                m_playerRankAchievements.Add(prefab);

                if (userRankType == (int)RankData.Type.Class)
                {
                    // Class rank r goes under anchor r-1, e.g. rank 7 uses m_sliderPos[6].
                    prefab.transform.SetParent(m_sliderPos[(int)playerRankAchivement.rank - 1].transform);
                }
                else if (userRankType == (int)RankData.Type.Stage)
                {
                    // Stage rank r goes under anchor r-11, e.g. rank 13 uses m_sliderPos[2].
                    prefab.transform.SetParent(m_sliderPos[(int)playerRankAchivement.rank - 11].transform);
                }

                // Position and scale are reset after re-parenting so the marker sits on the anchor
                // at 1x.
                prefab.GetRectTransform().localPosition = Vector2.zero;
                prefab.GetRectTransform().localScale = Vector3.one;

                UIComponent itemImage = prefab.GetUIComponent("Image.Reward");
                // The reward image comes from the gift asset for the achievement's item id.
                GiftAssetData.ItemData item = GiftAssetData.GetAsset((BomType.GIFT.ItemID)playerRankAchivement.itemId);

                if (itemImage != null)
                {
                    itemImage.SetImage(item.itemImage);
                }
            }

            //-- アバターの表示
            if (m_imageExpAvater != null)
            {
                // Zero full segments hide the avatar; for example rank 10 of type 1 moves to the
                // Stage path and gives 10 - 10 = 0.
                if (m_numSliderFull <= 0)
                {
                    m_imageExpAvater.SetVisibility(false);
                }
                else
                {
                    m_imageExpAvater.SetVisibility(true);
                    // Placed on the anchor of the last full segment, e.g. 4 full segments use
                    // m_sliderPos[3].
                    m_imageExpAvater.transform.SetParent(m_sliderPos[(int)m_numSliderFull - 1].transform);
                    m_imageExpAvater.GetRectTransform().localPosition = Vector2.zero;
                }
            }

            //-- 経験値スライダーのリセット
            if (m_sliderEXP != null)
            {
                // Segments are reset to 0 with max 1; m_animSliderNum is not reset, so
                // UpdateExpSlider refills them from its current value.
                for (int i = 0; i < m_sliderEXP.Count; i++)
                {
                    m_sliderEXP[i].SetValue(0.0f);
                    m_sliderEXP[i].SetMaxValue(1.0f);
                }
            }
        }

        //-----------------------------------------------------
        // EXPスライダー更新          
        //------------------------------------------------------
        void UpdateExpSlider()
        {
            // No slider list means nothing to animate.
            if (m_sliderEXP == null)
            {
                return;
            }
            // Waits until the StartScene callback has run.
            if (!m_isStartScened)
            {
                return;
            }

            // Moves 1.5% of the remaining distance per frame: from 0 toward 4.5 the first frame
            // gives 0.0675.
            m_animSliderNum = Mathf.Lerp(m_animSliderNum, m_numSliderFull + m_numSliderExp, 0.015f);

            // At 2.4, segments 0 and 1 are set to 1.0, segment 2 to 0.4, and later segments keep
            // their reset value of 0.
            for (int i = 0; i < m_sliderEXP.Count; i++)
            {
                if (m_animSliderNum - i >= 1.0f)
                {
                    m_sliderEXP[i].SetValue(1.0f);
                }
                else
                if (m_animSliderNum - i > 0.0f)
                {
                    m_sliderEXP[i].SetValue(m_animSliderNum - i);
                }
            }
        }

        //-----------------------------------------------------
        // 現在のBet情報を取得             
        //-----------------------------------------------------
        BetInfo GetCurrentBetInfo()
        {
            // Null when there is no list or the index is out of range.
            if (m_betList != null && m_betIndex >= 0 && m_betIndex < m_betList.Count)
            {
                return m_betList[m_betIndex];
            }
            return null;
        }

        //-----------------------------------------------------
        // 現在のBetの倍率を取得             
        //-----------------------------------------------------
        float GetCurrentBetScale()
        {
            // Scale of the selected bet, or 1.0 when none is selected.
            BetInfo info = GetCurrentBetInfo();

            float scale = 1.0f;

            if (info != null)
            {
                scale = info.scale;
            }

            return scale;
        }

        //-----------------------------------------------------
        // 現在のBetQtdコインの数を取得             
        //-----------------------------------------------------
        int GetCurrentBetCoin()
        {
            BetInfo info = GetCurrentBetInfo();

            // Starts from the base online battle coin cost, used when no bet is selected.
            int coin = BomUIComponent.GetCoinNumForOnlineBattle();

            if (info != null)
            {
                coin = info.coin;
            }

            // Negative values are returned as 0.
            return Mathf.Max(0, coin);
        }

        //-----------------------------------------------------
        // Bet 필요 코인 수 계산
        //-----------------------------------------------------
        int GetRequiredCoin()
        {
            // Bet coins plus the base entry cost when tickets are short: a bet of 100, too few
            // tickets and an entry cost of 50 require 150.
            int requriedCoin = GetCurrentBetCoin();
            if (BomUIComponent.GetOnlineBattleTicketNum() < BomUIComponent.GetOnlineBattleTicketNumForOnlineBattle())
            {
                requriedCoin += BomUIComponent.GetCoinNumForOnlineBattle();
            }
            return requriedCoin;
        }

        //-----------------------------------------------------
        // 現在のBetQtdコインの数を文字列で取得             
        //-----------------------------------------------------
        string GetCurrentBetCoinText()
        {
            // Only the bet coins are shown, but the colour is decided by the full requirement from
            // GetRequiredCoin.
            int coin = GetCurrentBetCoin();

            int local_coin_num = BomUIComponent.GetCoinNum();

            if (GetRequiredCoin() > local_coin_num)
            {
                // Rich-text colour tag around the number.
                return "<Color=red>" + coin + "</Color>";
            }
            else
            {
                return coin.ToString();
            }
        }

        //-----------------------------------------------------
        // 名前登録ポップアップへ遷移             
        //-----------------------------------------------------
        void GotoEditNicknamePopupSequence()
        {
            // Add stacks the popup on top of this sequence instead of replacing it.
            BomGameEngine.GetInstance().GetSequenceManager().Add(new EditNicknamePopupSequence());
        }

        //-----------------------------------------------------
        // ホームシーケンスへ遷移             
        //-----------------------------------------------------
        void GotoHomeSequence()
        {
            // After a played game the flag is cleared first, then the screen fades, the
            // interstitial opens, and home starts in its callback whether or not the ad succeeded.
            if (m_adManager.IsGamePlayed())
            {
                m_adManager.ClearGamePlayed();
                StartFadeOut(() =>
                {
                    m_adManager.OpenInterstitial(BomType.AD_LOCATION.AdOnlineToHome, (success) =>
                    {
                        // ホームシーケンスへ
                        BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
                    });
                });
            }
            else
            {
                // Without a played game: fade out, then home, with no ad.
                StartFadeOut(() =>
                {
                    // ホームシーケンスへ
                    BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
                });
            }
        }

        //-----------------------------------------------------
        // ホームシーケンスへ遷移(エラー時)             
        //-----------------------------------------------------
        void GotoHomeSequenceByError()
        {
            // ホームシーケンスへ
            BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
        }

        //-----------------------------------------------------
        // ネットマッチングポップアップシーケンスを開く             
        //-----------------------------------------------------
        void OpenNetMatchingPopupSequence()
        {
            //ネットマッチングポップアップシーケンスを開く
            var param = new NetMatchingPopupSequence.ParamsInfo()
            {
                currentBetInfo = GetCurrentBetInfo(),
                canUseGlass = GetUseGlass(),
                canUseInvincible = GetUseSuit(),
                canUseSpSlot = GetUseSpecialSlot(),
                matchingConnectionInfo = m_matchingConnectionInfo,
            };

            // The popup receives the current bet (which may be null), the three item toggles and
            // the connection info; Add keeps this sequence underneath.
            BomGameEngine.GetInstance().GetSequenceManager().Add(new NetMatchingPopupSequence(param));
        }

        //動画を見た後の処理
        void OnFinishVideoAds()
        {
            // The information task is added again after the video ad so its results can be shown.
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 32, false);
        }

        //-----------------------------------------------------
        // Informationの追加前の処理           
        //------------------------------------------------------
        protected override void OnAddInformationsPre(int place)
        {
            // The tutorial unlock is added only on the first visit; the flag is saved before the
            // unlock so it appears once.
            SaveData saveData = BomGameEngine.GetCommonWork().SaveData;

            // 初回プレイチェック
            if (!saveData.onlineTutorial)
            {
                saveData.onlineTutorial = true;
                saveData.Save();

                AddUnlockInformation(UnlockAssetData.Id.OnlineTutorial);
            }
        }
        #region ===== ############# UI操作関連 ##############################
        //-----------------------------------------------------
        // Lボタン押下時             
        //------------------------------------------------------
        protected void OnButtonL(UIEventData data)
        {
            // The index isn't bounds-checked here; the L button is disabled at index 0, and the
            // redraw refreshes the bet text and button states.
            m_betIndex--;
            OnUpdateSceneUI();
        }

        //-----------------------------------------------------
        // Rボタン押下時             
        //------------------------------------------------------
        protected void OnButtonR(UIEventData data)
        {
            // Same as OnButtonL, in the other direction; R is disabled at the last index.
            m_betIndex++;
            OnUpdateSceneUI();
        }

        //-----------------------------------------------------
        // ESC押下時             
        //-----------------------------------------------------
        public override void OnEscape()
        {
            // ポップアップが開いていたら、閉じる
            if (m_UIPopupDani != null && m_UIPopupDani.GetVisibility())
            {
                // Escape closes one layer at a time: the Dani popup first, then the shop item
                // popup, and only then returns home.
                OnButtonCloseDani(null);
                return;
            }
            //ポップアップが開いていたら、閉じる
            if (m_UIPopupShotItem != null && m_UIPopupShotItem.GetVisibility())
            {
                OnButtonCloseShopItem(null);
                return;
            }
            // 戻る処理
            GotoHomeSequence();
        }

        //-----------------------------------------------------
        // 戻るボタン押下時             
        //------------------------------------------------------
        protected void OnButtonBack(UIEventData data)
        {
            // Back shares Escape's logic, so an open popup is closed before leaving.
            OnEscape();
        }

        //-----------------------------------------------------
        // アイテムUIの更新             
        //------------------------------------------------------
        protected override void UpdateItemUI()
        {
            // Without a profile the method returns before base.UpdateItemUI.
            UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;

            if (userProfileData == null)
            {
                return;
            }

            if (m_buttonShortcutSearch != null)
            {
                // White only when the toggle is on, no friend lock, lock or disable flag is set
                // and at least one glass is owned; otherwise dark translucent grey.
                if (this.enableGlass == true && m_lockGlassFriend == false && m_lockGlass == false && m_disableGlass == false && userProfileData.glasses > 0)
                {
                    m_buttonShortcutSearch.SetImageColor(Color.white);
                }
                else
                {
                    m_buttonShortcutSearch.SetImageColor(new Color(0.18f, 0.18f, 0.18f, 0.18f));
                }
            }

            //　スーツボタン
            if (m_buttonShortcutBarrier != null)
            {
                // Same rule for the suit button, using the barrier count.
                if (this.enableSuit == true && m_lockSuitFriend == false && m_lockSuit == false && m_disableSuit == false && userProfileData.barrier > 0)
                {
                    m_buttonShortcutBarrier.SetImageColor(Color.white);
                }
                else
                {
                    m_buttonShortcutBarrier.SetImageColor(new Color(0.18f, 0.18f, 0.18f, 0.18f));
                }
            }

            //　スペシャルスロットボタン
            if (m_buttonShortcutSlot != null)
            {
                // Same rule for the special slot button, using slot tickets.
                if (this.enableSlot == true && m_lockSpecialSlotFriend == false && m_lockSpecialSlot == false && m_disableSpecialSlot == false && userProfileData.specialSlotTicket > 0)
                {
                    m_buttonShortcutSlot.SetImageColor(Color.white);
                }
                else
                {
                    m_buttonShortcutSlot.SetImageColor(new Color(0.18f, 0.18f, 0.18f, 0.18f));
                }
            }

            // The base class updates the rest of the item UI after the shortcut colours.
            base.UpdateItemUI();
        }

        //-----------------------------------------------------
        // ショートカット.スロットボタン押下処理             
        //------------------------------------------------------
        protected void OnButtonShortcutSlot(UIEventData data)
        {
            //SaveDataのスペシャルスロットフラグを取得
            if (BomGameEngine.GetCommonWork().SaveData.enableSlotOn)
            {
                // When the save data forces the slot on, the toggle is set on and a notice popup
                // opens; otherwise each press flips it.
                enableSlot = true;
                PopupSequence.OpenOkPopup("lang:VideoAds.text.ForceMode.changeAction");
            }
            else
            {
                enableSlot = !enableSlot;
            }
            // Redraws so the button colour reflects the new toggle.
            UpdateItemUI();
        }

        //-----------------------------------------------------
        // ショートカット.サーチボタン押下処理             
        //------------------------------------------------------
        protected void OnButtonShortcutSearch(UIEventData data)
        {
            //SaveDataのグラスフラグを取得
            if (BomGameEngine.GetCommonWork().SaveData.enableItemSearch)
            {
                // Same forced-or-toggle rule for the glass item.
                enableGlass = true;
                PopupSequence.OpenOkPopup("lang:VideoAds.text.ForceMode.changeAction");
            }
            else
            {
                enableGlass = !enableGlass;
            }
            UpdateItemUI();
        }

        //-----------------------------------------------------
        // ショートカット.スーツボタン押下処理             
        //------------------------------------------------------
        protected void OnButtonShortcutBarrier(UIEventData data)
        {
            //SaveDataのスーツフラグを取得
            if (BomGameEngine.GetCommonWork().SaveData.enableBarrierSearch)
            {
                // Same forced-or-toggle rule for the suit item.
                enableSuit = true;
                PopupSequence.OpenOkPopup("lang:VideoAds.text.ForceMode.changeAction");
            }
            else
            {
                enableSuit = !enableSuit;
            }
            UpdateItemUI();
        }

        //-----------------------------------------------------
        // OKボタン押下時             
        //------------------------------------------------------
        protected void OnButtonOk(UIEventData data)
        {
            // Saved before the checks, so toggles persist even if a check stops here.
            SaveItemUI();

            // Avatar Check
            if (!m_uiController.CheckAvatar())
            {
                // The avatar check runs before the coin check.
                return;
            }

            // Coin Check
            if (!m_uiController.CheckCoin(GetRequiredCoin()))
            {
                // Checks against the full requirement, bet coins plus entry cost if tickets are
                // short.
                return;
            }

            // Reset on each press; set to true only in a rule popup's ok callback.
            BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd = false;

            // First running event campaign, or null.
            CampaignData campaignData = GetEventOnlineBattleDispCampaignData();

            // -1 opens matching directly; 1 to 4 open that rule's popup, and default shares case 1
            // though GetEventOnlineBattleRule returns only -1 or 1 to 4.
            switch (GetEventOnlineBattleRule(campaignData))
            {
                case -1:
                    OpenNetMatchingPopupSequence();
                    break;
                case 1:
                default:
                    // The alternative button opens matching without the event flag, ok opens it
                    // with the flag set, and cancel does nothing.
                    PopupSequence.OpenSelectNormalBattleRulePopup
                    (
                        altCallback: () => { OpenNetMatchingPopupSequence(); },
                        cancelCallback: null,
                        okCallback: () =>
                        {
                            BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd = true;
                            OpenNetMatchingPopupSequence();
                        }
                    );
                    break;
                case 2:
                    PopupSequence.OpenSelectPointBattleRulePopup
                    (
                        altCallback: () => { OpenNetMatchingPopupSequence(); },
                        cancelCallback: null,
                        okCallback: () =>
                        {
                            BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd = true;
                            OpenNetMatchingPopupSequence();
                        }
                    );
                    break;
                case 3:
                    PopupSequence.OpenSelectCrownBattleRulePopup
                    (
                        altCallback: () => { OpenNetMatchingPopupSequence(); },
                        cancelCallback: null,
                        okCallback: () =>
                        {
                            BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd = true;
                            OpenNetMatchingPopupSequence();
                        }
                    );
                    break;
                case 4:
                    PopupSequence.OpenSelectEscapeBattleRulePopup
                    (
                        altCallback: () => { OpenNetMatchingPopupSequence(); },
                        cancelCallback: null,
                        okCallback: () =>
                        {
                            BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd = true;
                            OpenNetMatchingPopupSequence();
                        }
                    );
                    break;
            }

        }
        //-----------------------------------------------------
        // 18ダン　Daniボタン押下時             
        //------------------------------------------------------
        protected void OnButtonOpenRankPopup(UIEventData data)
        {
            // Missing popup means the button does nothing.
            if (m_UIPopupDani == null)
                return;

            // OnEscape and the close button hide it again.
            m_UIPopupDani.SetVisibility(true);
        }
        //-----------------------------------------------------
        // 18ダンを消す　Daniボタン押下時             
        //------------------------------------------------------
        protected void OnButtonCloseDani(UIEventData data)
        {
            // Same null guard as the open handler.
            if (m_UIPopupDani == null)
                return;

            m_UIPopupDani.SetVisibility(false);
        }
        //-----------------------------------------------------
        // ショップ内アイテムを表示する
        //-----------------------------------------------------
        protected void OnButtonOpenShotItemPopup(UIEventData data)
        {
            //ショートカットアイテム数に関わらず表示
            m_UIPopupShotItem.SetVisibility(true);
        }

        //-----------------------------------------------------
        // ショップ内アイテムを消す
        //-----------------------------------------------------
        protected void OnButtonCloseShopItem(UIEventData data)
        {
            // Unlike the Dani handlers, there is no null check here.
            m_UIPopupShotItem.SetVisibility(false);
        }
        #endregion

        #region ===== ############# 通信関連 ##############################
        //-----------------------------------------------------
        // 接続情報のリクエスト              
        //-----------------------------------------------------
        void RequestMatchingConnectionInfo()
        {
            // ローディング開始
            m_isLoading = true;
            // The indicator polls m_isLoading and stops once the response handler clears it.
            m_uiController.StartLoading(() => m_isLoading);

            // 接続待機
            var api = "onlinebattle.GetMatchingConnectionInfo";
            // Sends "use_c" with the result of MFiController.CheckConnected; the handler runs when
            // the response or error arrives.
            BomWebApi.Request<MatchingConnectionInfo>(api, OnRequestMatchingConnectionInfo
                , "use_c", MFiController.CheckConnected()
                );
        }
        void OnRequestMatchingConnectionInfo(BomWebApiError err, MatchingConnectionInfo matchingConnectionInfo)
        {
            // Cleared before the error check so loading ends on success and failure alike.
            m_isLoading = false;

            if (err != null)
            {
                // Errors show a popup and leave the screen without storing data.
                OnRequestError(err);
                return;
            }

            // リザルトがあったらリザルトシーケンスへ
            UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
            // A pending battle result sends the user to the result screen first; on finish it
            // restarts this sequence with true, which skips this branch.
            if (userProfileData.battleResult && !(m_paramsInfo.m_isFromResultSequence))
            {
                NetBattleResultSequence.StartSequence(true, () =>
                {
                    StartSequence(true);
                });
                return;
            }

            // 一時的なもの　クラス戦の情報を代入するためのもの
            int setUserType = BomGameEngine.GetCommonWork().ServerData.userProfileData.rank;
            //-- 情報の設定
            m_matchingConnectionInfo = matchingConnectionInfo;
            //クラス戦IDでレートリストを作成
            m_betList = m_matchingConnectionInfo.GetBetList(setUserType);
            // Index reset to 0 so each response starts on the first bet; the list is built from
            // the profile's rank value.
            m_betIndex = 0;

            // First full redraw with the new data, before the scene starts.
            OnUpdateSceneUI();

            // シーン開始
            StartScene(0.5f, () =>
            {
                // User status stays non-interactable while this screen is active.
                DisableUserStatusInteractable();// ユーザーステータスは使用不可

                var userbattlescore = m_matchingConnectionInfo.userBattleScore;

                // A BP total of 0 or less adds the trial battle task ahead of the others.
                if (userbattlescore.bpTotal <= 0)
                {
                    //--- 体験タスクスタート
                    m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartDummyBattle, null, false);
                }

                // Information
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 65536, false);
                // Nickname and video-ad tutorial tasks are added after the information task.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_EditNickName, null, false);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_VideoAdsTutorial, null, false);

                // Enables the slider animation in UpdateExpSlider.
                m_isStartScened = true;
            });
        }

        //-----------------------------------------------------
        // リクエストエラー時
        //------------------------------------------------------
        void OnRequestError(BomWebApiError err)
        {
            // On close the popup goes home with no fade and no interstitial.
            PopupSequence.OpenBootErrorPopup(err, GotoHomeSequenceByError);
        }
        #endregion


        #region ===== ############# TASK ##############################

        //-----------------------------------------------------
        // 体験バトルタスク             
        //------------------------------------------------------
        bool Task_StartDummyBattle(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // The popup opens on the first execution only; later executions just report progress.
            if (nExecNum == 1)
            {
                PopupSequence.OpenUnlockPopup(UnlockAssetData.Id.DummyOnlineBattle,
                    onPositive: () =>
                    {
                        m_hasStartDummyBattleTask = true;
                    },
                    onNegative: GotoHomeSequence, onClose: null, title: null,
                    cancel: LORBERIA.UIController.GetLang("lang:text.Cancel")
                );
            }

            // True once the user has accepted; declining goes home instead.
            return m_hasStartDummyBattleTask;
        }

        //-----------------------------------------------------
        // 名前変更タスク             
        //------------------------------------------------------
        bool Task_EditNickName(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // Checked once, on the first execution; a non-empty nickname lets the task finish at
            // once.
            if (nExecNum == 1)
            {
                var serverData = BomGameEngine.GetCommonWork().ServerData;
                if (string.IsNullOrEmpty(serverData.userProfileData.nickname))
                {
                    // Set before opening entry so the task waits; cancelling goes home.
                    m_hasEditNickNameTask = true;

                    this.ChangeNickname(
                        (string name) =>
                        {
                            m_hasEditNickNameTask = false;
                        },
                        GotoHomeSequence
                    );
                }
            }

            // Done when no nickname entry is pending.
            return !m_hasEditNickNameTask;
        }

        //-----------------------------------------------------
        // VideoAdsチュートリアルタスク             
        //------------------------------------------------------
        bool Task_VideoAdsTutorial(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
        {
            // Shown only when the ad button is visible and the tutorial hasn't been seen.
            if (nExecNum == 1)
            {
                // オンライン対戦でチュートリアルを1回も見ていない + 状況が整っている
                SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
                if (m_VideoAds.IsVisibility() && !(saveData.videoadsTutorial))
                {
                    // The task waits until the positive button saves the seen flag.
                    m_hasVideoAdsTutorialTask = true;

                    // チュートリアル表示
                    PopupSequence.OpenUnlockPopup(UnlockAssetData.Id.VideoADTutorial,
                        onPositive: () =>
                        {
                            m_hasVideoAdsTutorialTask = false;
                            saveData.videoadsTutorial = true;
                            saveData.Save();
                        },
                        onNegative: null, onClose: null, title: null
                    );
                }
            }

            // Done when no tutorial popup is pending.
            return !m_hasVideoAdsTutorialTask;
        }
        #endregion

        //----------------------------------------------
        // オンライン対戦イベントのキャンペーンデータを取得
        //-----------------------------------------------
        public static CampaignData GetEventOnlineBattleDispCampaignData()
        {
            // Running campaigns for 901; only the first one is used.
            List<CampaignData> eventOnlineBattles = BomGameEngine.GetCommonWork().ServerData.campaignData.GetRunningCampaign(901);
            if (eventOnlineBattles.Count == 0)
            {
                return null;
            }
            else
            {
                return eventOnlineBattles[0];
            }
        }
        //-----------------------------------------------
        // オンライン対戦イベントで選択できるルールを返す
        //-----------------------------------------------
        public static int GetEventOnlineBattleRule(CampaignData campaignData)
        {
            // Needs value4Type "int" and a parsable value4: "3" returns 3, while "7" and
            // non-numeric text return -1.
            if (campaignData == null || campaignData.value4Type != "int")
            {
                return -1;
            }

            int rule = 0;
            if (!int.TryParse(campaignData.value4, out rule))
            {
                return -1;
            }

            switch (rule)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    return rule;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Passed through StartSequence and read in OnInitialize.
        /// </summary>
        public class ParamsInfo
        {
            /// <summary>
            /// True when this screen is reopened from the result sequence.
            /// </summary>
            public bool m_isFromResultSequence = false;
        }
    }
}
