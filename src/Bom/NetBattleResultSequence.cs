/*
 * Shows the outcome of an online battle. On start it builds the result UI and asks the web API for
 * the result; a constructor given an OnlineBattleEvidence switches this to a test request and
 * takes the users from that object. OnGetResultEnd turns the reply into point count-ups and queues
 * a chain of tasks in the SYSTEM slot of m_taskManager, which OnUpdate runs every frame. The chain
 * runs waits, count sounds, the count-ups, a class or rank popup and information tasks, and ends
 * by enabling OK. m_result, the CountUpInfo fields and m_bTaskEnded carry state between the reply
 * handler, the tasks and the popups' per-frame callbacks. OK (or escape) may first show a
 * questionnaire, then GotoNextSequence runs the caller's callback, or an interstitial ad followed
 * by matching.
 */
using System.Collections.Generic;
using System.Linq;
using Garvetra.Bom.Net.Matching;
using LORBERIA;
using UnityEngine;
using USnd;
using System;

namespace Bom
{
    /**
     * 対戦結果シーケンス
     */
    public partial class NetBattleResultSequence : BomSequenceBase
    {
        /**
         * パラメータ情報
         */
        public class ParamsInfo
        {
            /// メニューから遷移したか
            public bool isFromMenuSequence;
            /// メニューから遷移したときのコールバック
            public System.Action callback;
        }
        /// <summary>
        /// Task slots, run in index order each frame by OnUpdate. MAX_NUM is the slot count, so a
        /// value added before it is executed with no change to OnUpdate.
        /// </summary>
        enum TASK_TYPE
        {
            /// システムタスク
            SYSTEM = 0,
            /// インフォメーションタスク
            INFORMATION,
            /// タスク数
            MAX_NUM
        }
        /// <summary>
        /// Duration assigned to the countTime of each count-up (base, avatar bonus and bet bonus)
        /// built in OnGetResultEnd.
        /// </summary>
        public const float COUNT_UP_TIME = 2.5f;
        ParamsInfo m_paramsInfo;
        /// <summary>
        /// Task queue owned by this sequence. OnGetResultEnd fills it, OnUpdate executes slots 0 to
        /// MAX_NUM-1, and CancelTaskWait is called on it when there is any input.
        /// </summary>
        LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
        BomUIController m_uiController;
        UICanvas m_resultUI;
        UIComponentList m_player;
        UIComponentList m_playerIn;
        UIComponentList m_playerBgBlack;
        UIComponentList m_playerBgRed;
        UIComponentList m_playerBgBlue;
        UIComponentList m_imageNRanks;
        UIComponentList m_imagePlayers;
        UIComponentList m_imageWinners;
        UIComponentList m_textPlayerNames;
        UIComponentList m_textPlayerLevels;
        UIComponent m_textTotalPoint;
        UIComponent m_textTotalBp;
        UIComponentList m_textPointNames;
        UIComponentList m_textPointValues;
        UIComponent m_textComment;
        UIComponent m_textCommentDetail;
        UIComponent m_objectBalloon;
        UIComponent m_buttonShareVideos;
        UIComponent m_buttonOk;
        NumberAssetData m_numberAssetData;
        List<OnlineBattleUser> m_users;
        OnlineBattleResult m_result;
        /// <summary>
        /// The three count-ups start as instances, so UpdateCountUI and the task chain can read
        /// them even when a bonus is not positive. OnGetResultEnd replaces an instance only when
        /// its value qualifies.
        /// </summary>
        CountUpInfo m_baseCountUp = new CountUpInfo();
        CountUpInfo m_betBonusCountUp = new CountUpInfo();
        CountUpInfo m_avatarBonusCountUp = new CountUpInfo();
        /// <summary>
        /// Read by the StartConnecting lambda to keep the connecting indicator up. Set to true just
        /// before each request and cleared first thing in OnGetResultEnd, on the error path as
        /// well.
        /// </summary>
        bool m_isConnecting;

        /// <summary>
        /// Filled from the RANKING_UP skill effect when the reply arrives. A positive value makes
        /// the avatar bonus count-up run and lets its row be shown, even for a zero bonus.
        /// </summary>
        float m_avatarPower = 0;
        string m_avatarPowerText = "-";
        /// <summary>
        /// Lets _addClassRankInformation queue the class or rank popup task at most once.
        /// </summary>
        bool m_bRankUpTaskAdded = false;
        /// <summary>
        /// Set only by the constructor when its parameter is an OnlineBattleEvidence. When set,
        /// RequestGetResult calls the dummy API and OnGetResultEnd takes m_users from it.
        /// </summary>
        OnlineBattleEvidence m_dummyResultData = null;
        /// <summary>
        /// Shared completion flag for Task_StatusClass, Task_StatusRank and Task_AvatarLevel. The
        /// popup's per-frame callback sets it, and the task returns it on every later execution, so
        /// the task finishes only when the popup's animation does.
        /// </summary>
        bool m_bTaskEnded;
        
        /**
         * コンストラクタ
         */
        public NetBattleResultSequence()
            : base(null)
        {
        }

        /**
         * コンストラクタ
         */
        public NetBattleResultSequence(object tParam)
            : base(tParam)
        {
            // テスト用 結果を外部から指定
            if(null != tParam && tParam is OnlineBattleEvidence)
            {
                // A ParamsInfo parameter skips this branch, so test mode is entered only through
                // this constructor with evidence data.
                m_dummyResultData = (OnlineBattleEvidence)tParam;
            }
        }

        /**
         * シーケンス開始
         */
        public static void StartSequence(bool isFromMenuSequence = false, System.Action callback = null)
        {
            // Wraps the arguments in a ParamsInfo so OnInitialize can read them back through
            // GetParam. Passing a ParamsInfo rather than evidence keeps m_dummyResultData null.
            ParamsInfo param = new ParamsInfo();
            param.isFromMenuSequence = isFromMenuSequence;
            param.callback = callback;
            BomGameEngine.GetInstance().GetSequenceManager().Change(new NetBattleResultSequence(param));
        }

        /// <summary>
        /// Steps run in order: engine setup, parameter read, level unload behind a blind, UI
        /// lookup, then the result request. The request comes last because its handler writes into
        /// the components looked up here.
        /// </summary>
        public override void OnInitialize(Sequence tPreSeq)
        {
            var engine = BomGameEngine.GetInstance();
            engine.EnableApplicationExceptionHandler();
            BomGameEngine.GetInstance().GetGAManager().SetSending(true);
            base.OnInitialize(tPreSeq);
            BomGameEngine.GetInstance().GetAdManager().SetGamePlayed();

            BomGameEngine.GetInstance().SetSleepEnable(true);

            // A sequence built without ParamsInfo (the parameterless constructor or the evidence
            // one) gets a default instance. Later reads of isFromMenuSequence and callback then
            // need no null check.
            m_paramsInfo = GetParam() as ParamsInfo;
            if (m_paramsInfo == null)
            {
                m_paramsInfo = new ParamsInfo();
            }

            // After a 0.5 blind, the level player from the battle is unloaded inside the callback.
            StartBlind(0.5f, () =>
            {
                var levelPlayer = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
                levelPlayer.Unload();
            });

            m_uiController = engine.GetUIController();
            // The event layout is loaded when the play data marks an event online battle entry,
            // otherwise the normal result layout.
            m_resultUI = InstantiateSceneUI(BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd ? "UI.NEventGameResult" : "UI.NGameResult");

            m_player = m_resultUI.GetUIComponentList("player");
            m_playerIn = m_resultUI.GetUIComponentList("player-in");
            m_playerBgBlack = m_resultUI.GetUIComponentList("image.playerBg.Black");
            m_playerBgRed = m_resultUI.GetUIComponentList("image.playerBg.Red");
            m_playerBgBlue = m_resultUI.GetUIComponentList("image.playerBg.Blue");
            m_imageNRanks = m_resultUI.GetUIComponentList("image.NRank");
            m_imagePlayers = m_resultUI.GetUIComponentList("image.player");
            m_imageWinners = m_resultUI.GetUIComponentList("image.Prizewinner");
            m_textPlayerNames = m_resultUI.GetUIComponentList("text.playerName");
            m_textPlayerLevels = m_resultUI.GetUIComponentList("text.playerLevel");
            m_textTotalPoint = m_resultUI.GetUIComponent("text.TotalPoint");
            m_textTotalBp = m_resultUI.GetUIComponent("text.TotalBp");
            m_textPointNames = m_resultUI.GetUIComponentList("text.Name");
            m_textPointValues = m_resultUI.GetUIComponentList("text.Point");
            m_textComment = m_resultUI.GetUIComponent("text.Comment");
            m_textCommentDetail = m_resultUI.GetUIComponent("text.Comment_detail");
            m_objectBalloon = m_resultUI.GetUIComponent("Balloon");
            m_buttonShareVideos = m_resultUI.GetUIComponent("button.ShareVideos");
            m_buttonOk = m_resultUI.GetUIComponent("button.Ok");

            // OK goes through OnEscape, so the button and the back key share the questionnaire and
            // exit path.
            m_buttonOk.AddDecideEventListener(OnButtonOk);

            m_textPointNames.Select(-1);
            m_textPointValues.Select(-1);

            // OK stays disabled until Task_Finish, the last SYSTEM task queued after the result
            // arrives.
            m_buttonOk.SetComponentInteractable(false);

            m_numberAssetData = NumberAssetData.GetAsset("NRank");

            m_uiController.PlayBGM(USndDefine.Label.BG_RESULT);

            // Starts the request; everything from here on happens in OnGetResultEnd.
            RequestGetResult();
        }

        /// <summary>
        /// Each frame, every task slot is advanced in order, then any UI input calls
        /// CancelTaskWait.
        /// </summary>
        public override void OnUpdate()
        {
            for (int i = 0; i < (int)TASK_TYPE.MAX_NUM; i++)
            {
                m_taskManager.Execute(i);
            }

            if (m_uiController.HasInput())
            {
                CancelTaskWait();
            }

        }
        /// <summary>
        /// Total shown = sum of current values, and the header BP = afterBpTotal minus what is
        /// still left to count. Example: base end 100 at current 40, avatar end 20 at 0, bet end 30
        /// at 0 gives bp 40 and end 150. With afterBpTotal 1000 the header shows 1000 - 110 = 890,
        /// reaching 1000 once all counts finish.
        /// </summary>
        private void UpdateCountUI()
        {
            int bp = m_baseCountUp.current + m_avatarBonusCountUp.current + m_betBonusCountUp.current;
            int end = m_baseCountUp.end + m_avatarBonusCountUp.end + m_betBonusCountUp.end;

            m_textTotalPoint.SetFormatText("lang:format.BP", bp);
            m_textTotalBp.SetFormatText("lang:format.BP", m_result.afterBpTotal - (end - bp));

            // Row 0 (base) appears once its count passes zero, and row 2 (bet) does the same. Row
            // 1 (avatar) instead needs avatar power and any started time, so it can show a zero
            // bonus.
            if (m_baseCountUp.current > 0)
            {
                m_textPointNames[0].SetVisibility(true);
                m_textPointValues[0].SetVisibility(true);
                m_textPointValues[0].SetFormatText("lang:format.BP", m_baseCountUp.current);
            }

            if (m_avatarPower > 0 && m_avatarBonusCountUp.normalizedTime > 0.0f)
            {
                m_textPointNames[1].SetVisibility(true);
                m_textPointNames[1].SetFormatValue(m_avatarPowerText);
                m_textPointValues[1].SetVisibility(true);
                m_textPointValues[1].SetFormatText("lang:format.BP", m_avatarBonusCountUp.current);
            }

            if (m_betBonusCountUp.current > 0)
            {
                m_textPointNames[2].SetVisibility(true);
                m_textPointValues[2].SetVisibility(true);
                m_textPointValues[2].SetFormatText("lang:format.BP", m_betBonusCountUp.current);
            }
        }

        /// <summary>
        /// Behind a blind, a caller-supplied callback takes precedence and returns early, skipping
        /// the ad. Without one, the interstitial opens and matching starts whatever its success
        /// value.
        /// </summary>
        void GotoNextSequence()
        {
            StartBlind(() =>
            {
                if (null != m_paramsInfo.callback)
                {
                    m_paramsInfo.callback();
                    return;
                }

                BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(BomType.AD_LOCATION.AdOnlineOut, (success) =>
                {
                    NetMatchingSequence.StartSequence(true);
                });
            });
        }

        /// <summary>
        /// Does nothing while the UI is fully locked. Otherwise it proceeds, possibly through the
        /// questionnaire.
        /// </summary>
        public override void OnEscape()
        {
            if (!m_uiController.IsLockedAll())
            {
                SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
                ServerData serverData = BomGameEngine.GetCommonWork().ServerData;

                // アンケート
                List<CampaignData> campaginData = (serverData.campaignData.GetRunningCampaign((int)BomType.EVENT_NO_CAMPAIGN_RANGE.QUESTIONNARE));
                // With no running questionnaire campaign the sequence ends directly.
                if (campaginData == null || campaginData.Count <= 0)
                {
                    GotoNextSequence();
                }
                else
                {
                    int CAMPAIGN_WIN_COUNT = 0;
                    // A value1 that does not parse becomes -1, which the next check treats as no
                    // questionnaire.
                    if(!int.TryParse(campaginData[0].value1, out CAMPAIGN_WIN_COUNT))
                    {
                        CAMPAIGN_WIN_COUNT = -1;
                    }

                    if(CAMPAIGN_WIN_COUNT < 0)
                    {
                        GotoNextSequence();
                    }
                    else
                    {
                        // The questionnaire opens only when the saved online win count equals the
                        // campaign number and it was not shown before. Example: value1 "5" with
                        // nrOnlineWins 5 asks; nrOnlineWins 6 skips.
                        if (saveData.nrOnlineWins != CAMPAIGN_WIN_COUNT || saveData.bQuestionnaire)
                        {
                            GotoNextSequence();
                        }
                        else
                        {
                            // Yes leads to a review popup, which opens the store URL or goes back.
                            // No leads to an apology popup. Every branch ends in GotoNextSequence.
                            PopupSequence.OpenYesNoPopup
                            (
                                UIController.GetLang("lang:Questionnaire.Text.AreYouHavingFun"), UIController.GetLang("lang:Questionnaire.Text.ThankyouForPlaying"),
                                () =>
                                {
                                    PopupSequence.OpenYesNoPopup
                                    (
                                        UIController.GetLang("lang:Questionnaire.Text.PleaseReview"), UIController.GetLang("lang:Questionnaire.Text.ThankYou"),
                                        () =>
                                        {
                                            ServerSystemData ssData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
                                            Application.OpenURL(ssData.storeUrl);
                                            GotoNextSequence();
                                        },
                                        () =>
                                        {
                                            GotoNextSequence();
                                        },
                                        null,
                                        UIController.GetLang("lang:StoreReviewPopup.Button.Ok"), UIController.GetLang("lang:Questionnaire.Text.Back")
                                    );
                                },
                                () =>
                                {
                                    PopupSequence.OpenOkPopup(UIController.GetLang("lang:Questionnaire.Text.Apologize"), null, () =>
                                    {
                                        GotoNextSequence();
                                    });
                                },
                                null,
                                UIController.GetLang("lang:Questionnaire.Text.Yes"), UIController.GetLang("lang:Questionnaire.Text.No")
                            );
                            
                            // The flag is saved as soon as the popup opens, not when it is
                            // answered, so the questionnaire counts as shown whatever the reply.
                            saveData.bQuestionnaire = true;
                            saveData.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifications are ignored on this screen.
        /// </summary>
        protected override void OnAddNotifyData(NotifyData notifyData)
        {
        }

        private void OnButtonOk(UIEventData data)
        {
            OnEscape();
        }

        /// <summary>
        /// Both branches send the exported battle result and route the reply to OnGetResultEnd.
        /// Only the test branch calls the dummy endpoint, and only the live one sends a room id.
        /// </summary>
        void RequestGetResult()
        {
            if(null != m_dummyResultData)
            {
                // テスト用に、対戦結果をダミーデータから作成する
                PlayData playData = BomGameEngine.GetCommonWork().PlayData;
                Dictionary<string, object> data = playData.battleResult.ExportComBattleResult();

                m_isConnecting = true;
                m_uiController.StartConnecting(() => { return m_isConnecting; });
                BomWebApi.Request<OnlineBattleEvidence>("onlinebattle.GetDummyResult", OnGetResultEnd, new object[] { "play_data", data });
            }
            else
            {
                // The room id stays 0 when arriving from the menu or when there is no matching
                // group.
                long roomID = 0;
                if (!m_paramsInfo.isFromMenuSequence)
                {
                    MatchingGroup room = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
                    if (null != room)
                    {
                        roomID = (long)room.RoomID;
                    }
                }

                PlayData playData = BomGameEngine.GetCommonWork().PlayData;
                Dictionary<string, object> data = playData.battleResult.ExportComBattleResult();

                m_isConnecting = true;
                m_uiController.StartConnecting(() => { return m_isConnecting; });
                // The room id is sent narrowed to int.
                BomWebApi.Request<OnlineBattleEvidence>("onlinebattle.GetResult", OnGetResultEnd, new object[] { "room_id", (int)roomID, "play_data", data });
            }
        }

        /// <summary>
        /// A request error or a reply missing users or result shows an error popup and leaves the
        /// screen. Otherwise it prepares count-ups and information tasks, then starts the animated
        /// task chain once the scene starts.
        /// </summary>
        void OnGetResultEnd(BomWebApiError err, OnlineBattleEvidence data)
        {
            m_isConnecting = false;

            if (null != err)
            {
                PopupSequence.OpenErrorPopup(err.Message, () =>
                {
                    GotoNextSequence();
                });
                return;
            }

            // In test mode the users come from the evidence given to the constructor, while
            // m_result still comes from the server reply.
            if(null != m_dummyResultData)
            {
                // テスト用 ダミー結果をセットし直す
                m_users = m_dummyResultData.onlineBattleUsers;
            }
            else
            {
                m_users = data.onlineBattleUsers;
            }

            m_result = data.onlineBattleResult;

            if (null == m_users || null == m_result)
            {
                PopupSequence.OpenErrorPopup("lang:matching.DataError", () =>
                {
                    GotoNextSequence();
                });
                return;
            }

            // Users are ordered by battleRank ascending.
            m_users = m_users.OrderBy(i => i.battleRank).ToList();

            // A rank change queues the rank information with before and after values plus
            // afterRankVar.
            if (m_result.beforeRank != m_result.afterRank)
            {
                int beforeRank = m_result.beforeRank;
                int beforeRankType = m_result.beforeRankType;
                int afterRank = m_result.afterRank;
                int afterRankType = m_result.afterRankType;

                // ランクアップ演出
                int afterRankVar = m_result.afterRankVar;
                AddRankInformation(beforeRank, beforeRankType, afterRank, afterRankType, afterRankVar);
            }

            // ボーナス情報
            int avatarBonus = m_result.bpAvatarBonus;
            int betBonus = m_result.bpBetBonus;
            // The base portion is the total minus both bonuses. Example: bpTotal 150, avatar 20,
            // bet 30 gives base 100.
            int baseValue = m_result.bpTotal - avatarBonus - betBonus;

            //演出
            m_avatarPower = BomUIComponent.GetSkillEffect(BomType.SKIL_TYPE.RANKING_UP);
            m_avatarPowerText = BomUIComponent.GetSkillEffectText(BomType.SKIL_TYPE.RANKING_UP);

            // Each count-up runs from 0 to its value over COUNT_UP_TIME and calls UpdateCountUI as
            // it advances. Base and bet need a positive value, while the avatar one needs only
            // positive avatar power.
            if (baseValue > 0)
            {
                m_baseCountUp = new CountUpInfo();
                m_baseCountUp.start = 0;
                m_baseCountUp.end = baseValue;
                m_baseCountUp.countTime = COUNT_UP_TIME;
                m_baseCountUp.callback = UpdateCountUI;
            }

            if(m_avatarPower > 0)
            {
                m_avatarBonusCountUp = new CountUpInfo();
                m_avatarBonusCountUp.start = 0;
                m_avatarBonusCountUp.end = avatarBonus;
                m_avatarBonusCountUp.countTime = COUNT_UP_TIME;
                m_avatarBonusCountUp.callback = UpdateCountUI;
            }

            if (betBonus > 0)
            {
                m_betBonusCountUp = new CountUpInfo();
                m_betBonusCountUp.start = 0;
                m_betBonusCountUp.end = betBonus;
                m_betBonusCountUp.countTime = COUNT_UP_TIME;
                m_betBonusCountUp.callback = UpdateCountUI;

            }


            // UpdateCountUI runs once now so the totals show their starting state before any
            // count-up task runs.
            OnUpdateSceneUI();
            UpdateCountUI();

            BomSocial.Unlocking("ACHIEVEMENT_ID_PLACEHOLDER");

            SanityDestroyGameUI();

            // Queues the avatar level information before the StartScene callback adds the SYSTEM
            // chain.
            _addAvatarLevelInformation();

            // Chain order in the SYSTEM slot: short wait, count sound start, each count-up, sound
            // stop, short wait, class or rank popup, information, then Task_Finish. The count
            // sounds bracket the count-ups, so reordering them leaves the loop sound playing.
            StartScene(() =>
            {
                // 演出タスク
                DisableUserStatusInteractable();

                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);
                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CancelStop);
                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartCountSound);
                if (null != m_baseCountUp)
                {
                    this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CountUp, m_baseCountUp);
                }
                if (null != m_avatarBonusCountUp)
                {
                    this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CountUp, m_avatarBonusCountUp);
                }
                if (null != m_betBonusCountUp)
                {
                    this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CountUp, m_betBonusCountUp);
                }
                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StopCountSound);
                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CancelStop);
                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);

                //ランク昇格演出追加
                _addClassRankInformation();

                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, (int)TASK_INFORMATION_TYPE.MAX);

                this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Finish);

            });

            // Runs at once, not inside the scene callback. A nonzero afterWins raises the saved
            // online win count that OnEscape compares against the questionnaire campaign.
            if (m_result.afterWins != 0)
            {
                BomGameEngine.GetCommonWork().SaveData.nrOnlineWins++;
                BomGameEngine.GetCommonWork().SaveData.Save();
            }
        }

        // 順番を守ってタスク追加
        private void _addClassRankInformation()
        {
            // beforeRank 9 or below gets the class popup, anything higher the rank popup. Example:
            // 5 gives Task_StatusClass, 12 gives Task_StatusRank.
            if (m_bRankUpTaskAdded)
            {
                return;
            }

            //新ランク、クラスの昇格演出
            if (m_result.beforeRank <= 9)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StatusClass, false);
            }
            else
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StatusRank, false);
            }
            m_bRankUpTaskAdded = true;
        }

        /// <summary>
        /// A missing avatarAfter is replaced by avatarBefore so the level comparison below has two
        /// values. Without avatarBefore no avatar task is queued at all.
        /// </summary>
        private void _addAvatarLevelInformation()
        {
            if(null == m_result.avatarAfter)
            {
                m_result.avatarAfter = m_result.avatarBefore;
            }

            if (null == m_result.avatarBefore)
            {
                return;
            }
            
            AddTaskedInformation(this.m_taskManager, (int)TASK_INFORMATION_TYPE.STATUS_AVATAR_LEV, Task_AvatarLevel);
            // AA上がり確認
            if (m_result.avatarBefore.level < m_result.avatarAfter.level)
            {
                AddAvatarLevelUpInformation(m_result.avatarAfter, m_result.avatarBefore);
            }
        }

        /// <summary>
        /// Returning false repeats the task next frame. While m_result is null it waits up to 2
        /// seconds of execution, then gives up. The loop sound starts only for a bpTotal above 1.
        /// </summary>
        bool Task_StartCountSound(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (null == m_result)
            {
                if (2 < fExecSec)
                {
                    return true;
                }

                return false;
            }

            if (m_result.bpTotal > 1)
            {
                BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_COUNT_01_LP);
            }

            return true;
        }

        /// <summary>
        /// Matches the start task. The loop is stopped only when it was started (bpTotal &gt; 1),
        /// and a single tick plays for any positive total. Example: bpTotal 1 plays SE_COUNT_01
        /// with no loop to stop.
        /// </summary>
        bool Task_StopCountSound(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (null == m_result)
            {
                if (2 < fExecSec)
                {
                    return true;
                }

                return false;
            }

            if (m_result.bpTotal > 0)
            {
                if (m_result.bpTotal > 1)
                {
                    BomGameEngine.GetInstance().GetSoundEngine().Stop(USndDefine.LabelString.SE_COUNT_01_LP);
                }
                BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_COUNT_01);
            }

            return true;
        }

        // クラスランクアップ演出
        bool Task_StatusClass(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (1 == nExecNum)
            {
                // 演出開始

                int bp = m_result.beforeBpTotal;
                int cls = m_result.beforeRank;
                if (m_result.afterBpTotal < bp || bp < 0)
                {
                    return true;
                }
                m_bTaskEnded = false;
                int step = 0;
                // 開始時の必要経験値検索
                RequireBp req_bp = m_result.requireBpList.Find(r => r.rank == cls && r.min < r.max);
                if (null == req_bp)
                {
                    return true;
                }

                // 以下演出ポップアップとの連携用データ
                UIComponent text = null;
                UIComponent text_bps = null;
                UIComponent slider = null;
                // 演出開始ウエイト完了時間
                float sec = Time.realtimeSinceStartup;
                PopupSequence.OpenNGameResultStatusPopup
                (
                    null,
                    null,
                    (popupUi) =>
                    {
                        text = popupUi.GetUIComponent("text.Class");
                        text_bps = popupUi.GetUIComponent("text.ClassBps");
                        slider = popupUi.GetUIComponent("slider.Class");
                        var player_class = popupUi.GetUIComponent("Player.Class");
                        player_class.SetVisibility(true);
                        var player_rank = popupUi.GetUIComponent("Player.Rank");
                        player_rank.SetVisibility(false);
                        slider.SetComponentInteractable(false);
                    },
                    () =>
                    {
                        // Step 0 waits one second, step 1 adds 2 BP per frame, step 2 stops the
                        // loop sound, and later steps hold 1.5 seconds before ending.
                        switch (step)
                        {
                            case 0:
                                if (1 < (Time.realtimeSinceStartup - sec))
                                {
                                    step = 1;
                                }
                                break;
                            case 1:
                                _playCount03SE();
                                // When BP reaches the row max, the next row must have rank cls + 1
                                // and start exactly at that max. Example: row 100..200 with bp 200
                                // moves to a row whose min is 200. No such row, or a current row
                                // rank of 10 or more, ends the count.
                                if (req_bp.max <= bp)
                                {
                                    // 次クラスのランク条件を検索
                                    RequireBp next = m_result.requireBpList.Find(r => r.rank == cls + 1 && r.min < r.max && r.min == req_bp.max);
                                    if (null == next || 10 <= req_bp.rank)
                                    {
                                        // 次ランクなし
                                        step = 2;
                                        break;
                                    }
                                    // 次クラス設定
                                    req_bp = next;
                                    ++cls;
                                }
                                // Clamps to the final total. Example: bp 198 with afterBpTotal 199
                                // first becomes 200, then the next frame sets 199 and moves to
                                // step 2, so the exact value is shown.
                                if (m_result.afterBpTotal <= bp)
                                {
                                    // bP設定
                                    bp = m_result.afterBpTotal;
                                    // 演出終了へ
                                    step = 2;
                                }
                                else
                                {
                                    // BP加算
                                    bp += 2;
                                }
                                break;
                            case 2:
                                _stopCount03SE();
                                sec = Time.realtimeSinceStartup;
                                step = 3;
                                break;
                            default:
                                if (1.5f < (Time.realtimeSinceStartup - sec))
                                {
                                    m_bTaskEnded = true;
                                    return true;
                                }
                                break;
                        }

                        // A skip jumps to the afterRank row and the final BP, then still renders
                        // this frame before ending. With no matching row it ends without
                        // rendering.
                        if (_checkSkip())
                        {
                            _stopCount03SE();
                            // 次クラスのランク条件を検索
                            req_bp = m_result.requireBpList.Find(r => r.rank == m_result.afterRank && r.min < r.max);
                            if (null == req_bp)
                            {
                                // 次ランクなし
                                m_bTaskEnded = true;
                                return true;
                            }
                            // bP設定
                            bp = m_result.afterBpTotal;
                            // クラス設定
                            cls = req_bp.rank;
                            m_bTaskEnded = true;
                        }
                        int next_bp = 0;
                        float cur = 0;
                        if (null != req_bp)
                        {
                            // next_bp is the BP left to the row max, never below 0, and cur maps
                            // progress onto 0..10. Example: row 100..200 at bp 150 gives next_bp
                            // 50 and cur 5.
                            next_bp = Mathf.Max(req_bp.max - bp, 0);
                            cur = (float)((bp - req_bp.min) * 10) / (float)(req_bp.max - req_bp.min);
                        }
                        // A final total equal to the row min shows a full bar.
                        if (m_result.afterBpTotal == req_bp.min)
                        {
                            cur = 10;
                        }
                        // 表示反映
                        if (0 == req_bp.rank)
                        {
                            text.SetFormatText(GetUtility.GetRankName(0, 0));
                        }
                        else
                        {
                            text.SetFormatText(GetUtility.GetRankName(1, 11 - cls));
                        }
                        text_bps.SetFormatText(LORBERIA.UIController.GetLang("lang:format.BP2"), next_bp);
                        slider.SetValue(cur);

                        return m_bTaskEnded;
                    }
                );
            }
            // Reached by every execution after the first, and by the first once the popup opened.
            // The task finishes only when the callback has set the flag.
            return m_bTaskEnded;
        }
        /// <summary>
        /// Animates the consecutive loss or win counter and any trophy change. It ends at once on
        /// negative flag data, a negative win or loss count (the OR of two ints is negative if
        /// either is), a zero threshold, or an unsupported result type.
        /// </summary>
        bool Task_StatusRank(TaskManager.ID tThis , int nExecNum, float fExecSec, object tParam)
        {
            if (1 == nExecNum)
            {
                // 演出開始
                PlayData play_data = BomGameEngine.GetCommonWork().PlayData;
                int flags = m_result.beforeFlag;
                if (0 > flags || 0 > m_result.afterFlag || 0 > (play_data.nrCurrentConsecutiveWins | play_data.nrCurrentConsecutiveLosses))
                {
                    return true;
                }

                // ここまでに荒いデータチェックOK
                int cwl = play_data.nrCurrentConsecutiveLosses;
                int after_cwl = cwl + 1;
                int nr_cwls_to_add_flag = play_data.nrConsecutiveLossesToLostFlag;
                if (nr_cwls_to_add_flag == 0)
                {
                    return true;
                }
                int add_flag = -1;
                // リザルトタイプ
                switch (m_result.resultType)
                {
                    case (int)ONLINE_BATTLE_RESULT_TYPE.CONCEDE_RESULT:  /// 投了結果
                    case (int)ONLINE_BATTLE_RESULT_TYPE.OUTGAME_RESULT:  /// アウトゲーム結果
                        break;
                    // A draw with no current losses switches to the win streak and its threshold.
                    // The animation for a draw then counts cwl down to zero instead of up.
                    case (int)ONLINE_BATTLE_RESULT_TYPE.DRAW_RESULT:     /// 引き分け結果
                        if (0 == cwl)
                        {
                            cwl = play_data.nrCurrentConsecutiveWins;
                            nr_cwls_to_add_flag = play_data.nrConsecutiveWinsToGetFlag;
                            add_flag = 1;
                        }
                        break;
                    // A freeze result counts one more win toward the win threshold, with +1
                    // trophy.
                    case (int)ONLINE_BATTLE_RESULT_TYPE.FREEZE_RESULT:   /// 凍結結果
                        cwl = play_data.nrCurrentConsecutiveWins;
                        after_cwl = cwl + 1;
                        nr_cwls_to_add_flag = play_data.nrConsecutiveWinsToGetFlag;
                        add_flag = 1;
                        break;
                    default:
                        return true;
                }

                if (nr_cwls_to_add_flag == 0)
                {
                    return true;
                }
                // A win counted while promotionFlags is -1 shows no popup.
                if (add_flag == 1 && BomGameEngine.GetCommonWork().PlayData.promotionFlags == -1)
                {
                    return true;  // エントリーで勝利した時は、演出しない
                }

                int cur_cwl = cwl;

                m_bTaskEnded = false;
                // 演出完了時間
                float sec = Time.realtimeSinceStartup;
                // Counts callback invocations, not time. It is reset to 20 after each count step,
                // so counting advances once every 21 frames.
                int past_ms = 0;
                int step = 0;

                // 以下演出ポップアップとの連携用データ
                UIComponent text_rank = null; // ランク名
                UIComponent text_nr_trophies = null; // トロフィー数
                UIComponent text_nr_consecutives = null; // 連勝/連敗数
                UIComponent slider = null; // ゲージ
                UIComponent text_supplementary = null; // 補足メッセージ

                PopupSequence.OpenNGameResultStatusPopup
                (
                    null,
                    null,
                    (popupUi) =>
                    {
                        var player_class = popupUi.GetUIComponent("Player.Class");
                        player_class.SetVisibility(false);
                        var player_rank = popupUi.GetUIComponent("Player.Rank");
                        player_rank.SetVisibility(true);
                        text_rank = popupUi.GetUIComponent("text.Rank");
                        bool bWin = false;
                        // add_flag -1 picks the Lose widgets, otherwise the Win ones, and the
                        // unused set is hidden.
                        if (add_flag == -1)
                        {
                            text_nr_consecutives = popupUi.GetUIComponent("text.LoseNum");
                            slider = popupUi.GetUIComponent("slider.Lose");
                            text_supplementary = popupUi.GetUIComponent("text.SupplementaryOnLose");
                        }
                        else
                        {
                            bWin = true;
                            text_nr_consecutives = popupUi.GetUIComponent("text.WinNum");
                            slider = popupUi.GetUIComponent("slider.Win");
                            text_supplementary = popupUi.GetUIComponent("text.SupplementaryOnWin");
                        }
                        var lose_slider = popupUi.GetUIComponent("slider.Lose");
                        lose_slider.SetVisibility(!bWin);
                        var win_slider = popupUi.GetUIComponent("slider.Win");
                        win_slider.SetVisibility(bWin);
                        var los_su = popupUi.GetUIComponent("text.SupplementaryOnLose");
                        los_su.SetVisibility(!bWin);
                        var win_su = popupUi.GetUIComponent("text.SupplementaryOnWin");
                        win_su.SetVisibility(bWin);
                        text_nr_trophies = popupUi.GetUIComponent("text.TrophyNum");

                        if (1 == m_result.beforeRankType)
                        {
                            text_rank.SetFormatText(UIController.GetLang("lang:format.RankType1"), "1");
                        }
                        else
                        {
                            text_rank.SetFormatText(UIController.GetLang("lang:format.RankType2"), UIController.GetLang("lang:format.RankVarStage" + m_result.beforeRankVar));
                        }
                        text_nr_consecutives.SetVisibility(true);
                        // A threshold of -1 hides the supplementary text.
                        if(nr_cwls_to_add_flag != -1)
                        {
                            text_supplementary.SetVisibility(true);
                            text_supplementary.SetFormatValue(nr_cwls_to_add_flag);
                        }
                        else
                        {
                            text_supplementary.SetVisibility(false);
                        }
                            
                        slider.SetVisibility(true);
                        slider.SetComponentInteractable(false);
                    },
                    () =>
                    {
                        switch (step)
                        {
                            case 0:
                                if (1 < (Time.realtimeSinceStartup - sec))
                                {
                                    ++step;
                                }
                                break;
                            case 1:
                                if (0 < past_ms)
                                {
                                    --past_ms;
                                }
                                else
                                {
                                    past_ms = 20;
                                    switch (m_result.resultType)
                                    {
                                        case (int)ONLINE_BATTLE_RESULT_TYPE.DRAW_RESULT:     /// 引き分け結果
                                            if (0 >= cwl)
                                            {
                                                ++step;
                                            }
                                            else
                                            {
                                                // 連勝/連敗数追加
                                                --cwl;
                                                BomGameEngine.GetInstance().GetSoundEngine().Play((add_flag == -1) ? USndDefine.LabelString.SE_COUNT_01 : USndDefine.LabelString.SE_COUNT_02);
                                            }
                                            break;
                                        default:
                                            // Counts up until after_cwl, then awards the trophy
                                            // change if the threshold is reached. Example: 2
                                            // losses, threshold 3: cwl goes to 3, the next tick
                                            // plays SE_ZANNEN and flags drops by 1.
                                            if (after_cwl <= cwl)
                                            {
                                                ++step;
                                                // トロフィー追加
                                                if (-1 != nr_cwls_to_add_flag && nr_cwls_to_add_flag <= cwl)
                                                {
                                                    BomGameEngine.GetInstance().GetSoundEngine().Play((add_flag == -1) ? USndDefine.LabelString.SE_ZANNEN : USndDefine.LabelString.SE_SPECIALLY_02);
                                                    // 連勝/連敗数で追加
                                                    flags += add_flag;
                                                }
                                            }
                                            else
                                            {
                                                // 連勝/連敗数追加
                                                ++cwl;
                                                BomGameEngine.GetInstance().GetSoundEngine().Play((add_flag == -1) ? USndDefine.LabelString.SE_COUNT_01 : USndDefine.LabelString.SE_COUNT_02);
                                            }
                                            break;
                                    }
                                }
                                break;
                            case 2:
                                sec = Time.realtimeSinceStartup;
                                step = 3;
                                break;
                            default:
                                if (1.5f < (Time.realtimeSinceStartup - sec))
                                {
                                    m_bTaskEnded = true;
                                    return true;
                                }
                                break;
                        }
                        // Input ends the task without jumping values: this frame renders what has
                        // been counted so far.
                        if(UnityEngine.Input.GetKey(KeyCode.Escape) || (Input.touchCount != 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0))
                        {
                            m_bTaskEnded = true;
                        }

                        // 各演出開始でデータが設定されるので、演出アニメでは色々更新する
                        if (-1 == BomGameEngine.GetCommonWork().PlayData.promotionFlags)
                        {
                            text_nr_trophies.SetFormatValue(flags, "-");
                        }
                        else
                        {
                            text_nr_trophies.SetFormatValue(flags, BomGameEngine.GetCommonWork().PlayData.promotionFlags);
                        }
                        if (-1 != nr_cwls_to_add_flag)
                        {
                            text_nr_consecutives.SetFormatValue(cwl, nr_cwls_to_add_flag);
                        }
                        else
                        {
                            text_nr_consecutives.SetFormatText(UIController.GetLang((add_flag == -1) ? "lang:NMatchingPreparation.text.LoseNum1" : "lang:NMatchingPreparation.text.WinNum1"), cwl);
                        }
                        // Integer division on a 0..10 scale. Example: cwl 2, threshold 3 gives 6.
                        // A threshold of -1 shows a full bar.
                        slider.SetValue((nr_cwls_to_add_flag == -1) ? 10 : ((cwl * 10) / nr_cwls_to_add_flag));

                        return m_bTaskEnded;
                    }
                );
            }
            return m_bTaskEnded;
        }

        /// <summary>
        /// Same pattern as Task_StatusClass for the avatar's BP. It also ends at once when the
        /// start BP already exceeds the current level row's max.
        /// </summary>
        bool Task_AvatarLevel(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (1 == nExecNum)
            {
                // 演出開始
                int bp = m_result.beforeAvatarBp;
                int lev = m_result.avatarBefore.level;
                if (m_result.afterAvatarBp < bp || bp < 0)
                {
                    return true;
                }

                // 開始時の必要経験値検索
                RequireAvatarBp req_bp = m_result.requireAvatarBpList.Find(r => r.level == lev && r.min < r.max);
                if (null == req_bp)
                {
                    return true;
                }
                if (req_bp.max < bp)
                {
                    return true;
                }
                m_bTaskEnded = false;
                int step = 0;

                // 以下演出ポップアップとの連携用データ
                UIComponent text = null;
                UIComponent text_bps = null;
                UIComponent slider = null;
                // The current avatar supplies the name in the level text and the level-up image.
                AvatarData avatar_data = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData();

                // 演出開始ウエイト完了時間
                float sec = Time.realtimeSinceStartup;

                PopupSequence.OpenNGameResultCharLvPopup
                (
                    null,
                    null,
                    (popupUi) =>
                    {
                        text = popupUi.GetUIComponent("text.Level");
                        text_bps = popupUi.GetUIComponent("text.Bps");
                        slider = popupUi.GetUIComponent("slider.Level");
                        slider.SetComponentInteractable(false);
                        var assetData = AvatarAssetData.GetAsset(avatar_data.assetId);
                        Sprite imageSprite = assetData.avatarLevelUpImage;
                        var imageComponent = popupUi.GetUIComponent("Image.Avatar");
                        imageComponent.SetImage(imageSprite);
                    },
                    () =>
                    {
                        switch (step)
                        {
                            case 0:
                                if (1 < (Time.realtimeSinceStartup - sec))
                                {
                                    step = 1;
                                }
                                break;
                            case 1:
                                _playCount03SE();
                                // Crossing a row max needs a row for level + 1 starting at that
                                // max. Unlike the class count there is no rank cap.
                                if (req_bp.max <= bp)
                                {
                                    // 次レベルのランク条件を検索
                                    RequireAvatarBp next = m_result.requireAvatarBpList.Find(r => r.level == lev + 1 && r.min < r.max && r.min == req_bp.max);
                                    if (null == next)
                                    {
                                        // 次レベルなし
                                        step = 2;
                                        break;
                                    }
                                    // 次レベル設定
                                    req_bp = next;
                                    ++lev;
                                }
                                if (m_result.afterAvatarBp <= bp)
                                {
                                    // bP設定
                                    bp = m_result.afterAvatarBp;
                                    // 演出終了へ
                                    step = 2;
                                }
                                else
                                {
                                    // BP加算
                                    bp += 2;
                                }
                                break;
                            case 2:
                                _stopCount03SE();
                                sec = Time.realtimeSinceStartup;
                                step = 3;
                                break;
                            default:
                                if (1.5f < (Time.realtimeSinceStartup - sec))
                                {
                                    m_bTaskEnded = true;
                                    return true;
                                }
                                break;
                        }

                        // A skip jumps to the row and BP of avatarAfter.level, or ends at once if
                        // that row is absent.
                        if (_checkSkip())
                        {
                            _stopCount03SE();
                            // AA上位終了条件
                            req_bp = m_result.requireAvatarBpList.Find(r => r.level == m_result.avatarAfter.level && r.min < r.max);
                            if (null == req_bp)
                            {
                                // 終了条件がないので演出完了
                                m_bTaskEnded = true;
                                return true;
                            }
                            // bP設定
                            bp = m_result.afterAvatarBp;
                            // 終了レベルに設定
                            lev = m_result.avatarAfter.level;
                            m_bTaskEnded = true;
                        }

                        text.SetFormatText(LORBERIA.UIController.GetLang("lang:format.AvatarNameLevel"), avatar_data.name, lev);
                        var next_bp = 0;
                        var cur = 0.0f;
                        // 終了していなければランク条件内であることが保障されている＝req_bpは必ず見つかる
                        if (null != req_bp)
                        {
                            next_bp = Mathf.Max(req_bp.max - bp, 0);
                            cur = (float)((bp - req_bp.min) * 10) / (float)(req_bp.max - req_bp.min);
                            if (m_result.afterAvatarBp == req_bp.min)
                            {
                                cur = 10;
                            }
                        }
                        // 終了時のレベルキャップ到達時は非表示へ
                        if (lev == m_result.avatarAfter.levelCap)
                        {
                            text_bps.SetVisibility(false);
                        }
                        text_bps.SetFormatText(LORBERIA.UIController.GetLang("lang:format.BP2"), next_bp);
                        slider.SetValue(cur);

                        return m_bTaskEnded;
                    }
                );
            }
            return m_bTaskEnded;
        }
        /// <summary>
        /// Loop count sound used by the class and avatar popups, started every counting frame and
        /// stopped on step 2 or on a skip.
        /// </summary>
        private void _playCount03SE()
        {
            BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_COUNT_03_LP);
        }
        private void _stopCount03SE()
        {
            BomGameEngine.GetInstance().GetSoundEngine().Stop(USndDefine.LabelString.SE_COUNT_03_LP);
        }
        /// <summary>
        /// True while escape is held, when the first touch begins this frame, or when the left
        /// mouse button goes down this frame.
        /// </summary>
        private bool _checkSkip()
        {
            return (UnityEngine.Input.GetKey(KeyCode.Escape) || (Input.touchCount != 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0));
        }

        /// <summary>
        /// Last SYSTEM task: enabling OK makes OnButtonOk, and through it OnEscape, reachable once
        /// the animations finish.
        /// </summary>
        bool Task_Finish(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            m_buttonOk.SetComponentInteractable(true);
            return true;
        }
    }
}
