/*
 * Runs a slot-style roulette that cycles avatar images, asks the server for the fortune result,
 * then slows down and settles on the returned avatar before passing its id to the caller.
 * StartSequence adds the sequence with a ParamsInfo, and OnInitialize builds the UI and the
 * candidate sprite list and queues six tasks in the SYSTEM group, which OnUpdate executes every
 * frame. The tasks share m_rollTime and m_rollDelay for the image cycling, m_result for the server
 * answer, and the flags m_isRequestDone, m_isRollingDone and m_isCancelled. Both the success path
 * and the error popups end in GotoNextSequence, which invokes the callback with m_result and
 * removes the sequence.
 */
using System.Collections.Generic;
using LORBERIA;
using USnd;

namespace Bom
{
    /// <summary>
    /// 今日のたすけシーケンス
    /// </summary>
    public class FortuneSequence : BomSequenceBase
    {
        // --- Consts
        // 認識遅延対策で時間は余裕を持たせてます(本来3.3s)
        public const float ROLLING_TIME = 3f;
        /// <summary>
        /// Seconds the fixed result stays on screen before Task_Next runs; input seen by
        /// CheckCancel shortens this to 0.5 s.
        /// </summary>
        public const float STOPPED_TIME = 3f;

        // --- Variables
        TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        // --- Members
        private ParamsInfo m_paramsInfo;
        private BomUIController m_uiController = null;
        private UICanvas m_fortuneUI;
        private UIComponent m_imageFortuneChar;
        private UIComponent m_imageFortuneActive;
        private UIComponent m_animatorFortune;
        /// <summary>
        /// Candidate sprites for the spinning image, filled once in OnInitialize; RollImage picks
        /// from it by index.
        /// </summary>
        private List<UnityEngine.Sprite> m_avatarImageList = new List<UnityEngine.Sprite>();
        /// <summary>
        /// Avatar id from a successful response; if the request fails it is never set, so the
        /// callback receives 0.
        /// </summary>
        private int m_result = 0;
        /// <summary>
        /// Set true only by a successful response; Task_Request returns it, so that stage ends only
        /// when a result has arrived.
        /// </summary>
        private bool m_isRequestDone = false;
        private bool m_isRollingDone = false;// ロールが終了したか
        /// <summary>
        /// Skip flag set by OnEscape or by input seen in CheckCancel, and cleared again on the
        /// first call of each task that uses CheckCancel.
        /// </summary>
        private bool m_isCancelled = false;
        /// <summary>
        /// Time accumulated by IsRoll since the last image change; it is shared by the three
        /// rolling tasks, so the rhythm carries over from one stage to the next.
        /// </summary>
        private float m_rollTime = 0f;
        /// <summary>
        /// Grows by 0.02 on each image change in Task_RouletteStopping, giving gaps of 0.05, 0.07,
        /// 0.09 s and so on.
        /// </summary>
        private float m_rollDelay = 0.05f;// 画像が切り替わる速度
        /// <summary>
        /// Index of the last sprite shown, which RollImage tries to avoid repeating.
        /// </summary>
        private int m_lastIndex = 0;

        // --- Functions
        public FortuneSequence() : base() { }
        public FortuneSequence(object tParam) : base(tParam) { }

        /// <summary>
        /// シーケンス開始
        /// </summary>
        public static void StartSequence(System.Action<int> callback = null)
        {
            ParamsInfo info = new ParamsInfo();
            info.callback = callback;
            BomGameEngine engine = BomGameEngine.GetInstance();
            // The sequence is added rather than changed to, and GotoNextSequence later removes
            // only this one with RemoveAt.
            engine.GetSequenceManager().Add(new FortuneSequence(info));
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="tPreSeq"></param>
        public override void OnInitialize(Sequence tPreSeq)
        {
            BomGameEngine engine = BomGameEngine.GetInstance();

            // A missing or wrong-typed parameter falls back to defaults: the default UI name, no
            // sound and no callback.
            m_paramsInfo = (GetParam() as ParamsInfo) ?? new ParamsInfo();

            base.OnInitialize(tPreSeq);

            m_uiController = engine.GetUIController();

            // UI画面を作成/データをセットする。
            string uiName = m_paramsInfo.uiName ?? "UI.ComBattle.Fortune";
            m_fortuneUI = InstantiateSceneUI(uiName);
            m_imageFortuneChar = m_fortuneUI.GetUIComponent("image.Fortune.Char");
            m_imageFortuneActive = m_fortuneUI.GetUIComponent("Image.Fortune.active");
            m_animatorFortune = m_fortuneUI.GetUIComponent("Fortune.charselect");

            // 入力クリア
            m_uiController.ClearInput();

            // パネルの更新
            OnUpdateSceneUI();

            if (!string.IsNullOrEmpty(m_paramsInfo.soundLabel))
            {
                engine.GetSoundEngine().Play(m_paramsInfo.soundLabel);
            }

            // スロットで表示するアイコンを作成
            UserAvatarData userAvatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData;
            // The candidates are every owned avatar except id 1 and except undiscovered avatars
            // outside bomGroup 2; avatars whose catalogue sprite is null are also left out.
            foreach(var data in userAvatarData.avatarList.Values)
            {
                // 杏奈は除外
                if (data.avatarId == 1)
                {
                    continue;
                }

                // BomGroup2 はスカウトパレードにいないキャラのためパレードに出ていなくともロールの候補に入れる
                if (data.bomGroup != 2 && data.isDiscovered == false)
                {
                    continue;
                }

                UnityEngine.Sprite sprite = data.GetAvatarCatalogueAssetData().avatarImage;
                if(sprite != null)
                {
                    m_avatarImageList.Add(sprite);
                }
            }


            // 使用するタスクを登録 繰り返して使われるタスクはNewする必要なし
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RouletteStart);
            // The order matters: Task_Request keeps the images spinning until the response
            // arrives, the stopping and stopped stages show m_result, and Task_Next reports it.
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Request);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RouletteRolling);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RouletteStopping);// アニメーション再生に切り変る
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RouletteStopped);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Next);


        }

        /// <summary>
        /// 実行
        /// </summary>
        public override void OnUpdate()
        {
            // TASK_TYPE has only SYSTEM before MAX_NUM, so this executes group 0 once per frame.
            for (int i = 0, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
            {
                m_taskManager.Execute(i);
            }
        }

        // 入力
        public override void OnEscape()
        {
            // CheckCancel reads this on later calls; a task's first call clears it again.
            m_isCancelled = true;// スロット完了にする
        }

        /// <summary>
        /// 終了
        /// </summary>
        public override void OnTerminate()
        {
            // SE_SLOT_START is stopped again after the base call to cover exits where
            // Task_RouletteStopping never ran, such as an error popup closing the sequence.
            base.OnTerminate();

            // 止めていない場合はセットで書く
            BomGameEngine.GetInstance().GetSoundEngine().Stop(USndDefine.LabelString.SE_SLOT_START);
        }

        /// <summary>
        /// パネルの更新
        /// </summary>
        public override void OnUpdateSceneUI()
        {
            // 基底クラスの処理 後ろに処理を発行する
            base.OnUpdateSceneUI();
        }

        /// <summary>
        /// 次のシーケンスを呼ぶ
        /// </summary>
        void GotoNextSequence()
        {
            if(m_paramsInfo.callback != null)
            {
                // The callback runs before RemoveAt, while the sequence is still registered.
                m_paramsInfo.callback(m_result);
            }
            BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
        }

        /// <summary>
        /// キャンセルチェック
        /// </summary>
        /// <returns></returns>
        bool CheckCancel(int nExecNum)
        {
            // On a task's first call, pending input and the skip flag are cleared so that a tap
            // from the previous stage does not carry over.
            if (nExecNum == 1)
            {
                m_uiController.ClearInput();
                m_isCancelled = false;
            }
            else
            {
                // 入力があるならスキップ
                if (m_uiController.HasInput(false))
                {
                    m_isCancelled = true;// スロット完了にする
                }
            }
            // Once set during a task, the flag stays true for the rest of that task, because only
            // the first call resets it.
            return m_isCancelled;
        }

        /// <summary>
        /// 回すか
        /// </summary>
        /// <returns></returns>
        bool IsRoll(ref float time,float delay)
        {
            // Frame time accumulates, and the counter resets to 0 once it reaches the delay. With
            // a delay of 0.05 and frames of 0.033 s, the first frame gives 0.033 (false) and the
            // second 0.066 (true), so the image changes every second frame.
            time += UnityEngine.Time.deltaTime;
            if (time >= delay)
            {
                time = 0f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 画像をローリング
        /// </summary>
        void RollImage()
        {
            int max = m_avatarImageList.Count;
            int i = 0;
            int ramdom = 0;
            // Draws up to six times (i runs from 0 to 5) for an index different from m_lastIndex.
            // After that the last draw is kept even if it repeats, which always happens when the
            // list holds a single sprite. Random.Range excludes max.
            do
            {
                ramdom = UnityEngine.Random.Range(0, max);
                if(m_lastIndex != ramdom)
                {
                    break;
                }
            } while (i++ < 5);// 一定回数ループしたら決まり

            m_lastIndex = ramdom;
            m_imageFortuneChar.SetImage(m_avatarImageList[ramdom]);
        }

        /// <summary>
        /// 確定で決まった画像
        /// </summary>
        void FixImage(int avatarId)
        {
            // Falls back to avatar id 1 when the given id yields no data.
            AvatarData fortuneAvatar = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetAvatarData(avatarId);
            if(fortuneAvatar == null)
            {
                fortuneAvatar = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetAvatarData(1);
            }
            m_imageFortuneChar.SetImage(fortuneAvatar.GetAvatarCatalogueAssetData().avatarImage);
            m_imageFortuneActive.SetVisibility(false);
        }


        /// <summary>
        /// リクエスト送信
        /// </summary>
        void RequestFortune()
        {
            // Cleared before sending so that Task_Request finishes only on this request's
            // response.
            m_isRequestDone = false;

            BomWebApi.Request<FortuneUsed>("stage.FortuneUsed", OnRequestFortuneEnd);
        }

        /// <summary>
        /// リクエスト終了
        /// </summary>
        void OnRequestFortuneEnd(BomWebApiError err , FortuneUsed data)
        {
            // エラーは大きいエラー
            if (err != null)
            {
                // 失敗なら閉じる
                PopupSequence.OpenErrorPopup(err ,GotoNextSequence);
                // For a communication error, the popup removes the sequence when dismissed.
                // Meanwhile m_isRequestDone stays false, so Task_Request keeps spinning.
                return;
            }

            // A missing body or a nonzero errorCode is an application error; errorCode 1 gets its
            // own message and any other code gets the generic one.
            if (data == null || data.errorCode != 0)
            {
                int errCode = 0;
                string message = "lang:fortune.ERROR";
                if (data != null)
                {
                    errCode = data.errorCode;
                }


                switch (errCode)
                {
                    case 1:// コインが足りない
                        message = "lang:fortune.ERROR_NO_COIN";
                        break;
                }

                // 失敗なら閉じる
                PopupSequence.OpenErrorPopup(message, GotoNextSequence);

                return;
            }

            m_result = data.fortuneAvatarId;
            m_isRequestDone = true;
        }

        // ============================================
        // Task

        /// <summary>
        /// ルーレットスタート
        /// </summary>
        protected bool Task_RouletteStart(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // スロット音再生
            BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_SLOT_START);

            // Finishes on its first call after starting the slot sound, which
            // Task_RouletteStopping and OnTerminate stop.
            return true;
        }

        /// <summary>
        /// リクエスト送る
        /// </summary>
        protected bool Task_Request(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // The first call sends the request; later calls only change the image every
            // m_rollDelay seconds until the response flag is set.
            if(nExecNum == 1)
            {
                RequestFortune();
            }
            // 1回ローリング
            if (IsRoll(ref m_rollTime, m_rollDelay))
            {
                RollImage();
            }
            // リクエスト結果がきていたら終了
            return m_isRequestDone;
        }

        /// <summary>
        /// ルーレットローリング
        /// </summary>
        protected bool Task_RouletteRolling(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Evaluated on every call. Once a skip has been seen, the stage ends as soon as 0.5 s
            // have passed since it began instead of ROLLING_TIME; a skip at 1.0 s therefore ends
            // it on that same call.
            float time = CheckCancel(nExecNum) ? 0.5f : ROLLING_TIME;// スキップできるならできたときのほうがはやいので終了しやすくする

            // 1回ローリング
            if (IsRoll(ref m_rollTime, m_rollDelay))
            {
                RollImage();
            }

            // ローリングし終わったなら終了
            return (fExecSec >= time);
        }

        /// <summary>
        /// ルーレットストッピング
        /// </summary>
        protected bool Task_RouletteStopping(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // 初回アニメーション再生

            if (nExecNum == 1)
            {
                BomGameEngine.GetInstance().GetSoundEngine().Stop(USndDefine.LabelString.SE_SLOT_START);
                m_isRollingDone = false;
                m_animatorFortune.PlayAnimation("stopping");
                // Registered once. From here the animation's events drive the stage: Fix stops the
                // slowdown and shows the result, and the two white-out events play sounds.
                m_animatorFortune.AddMessageEventListener((UIEventData data) =>
                {
                    if ( data.message == "Fix")
                    {
                        m_isRollingDone = true;
                        FixImage(m_result);
                    }
                    if( data.message == "WhiteOutStart")
                    {
                        BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_URANAI);
                    }
                    if( data.message == "WhiteOutEnd")
                    {
                        BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_SPECIALLY_02);
                    }
                });
            }

            // まだ確定キャラを読み込んでいないならフリかえす
            if (!m_isRollingDone && IsRoll(ref m_rollTime, m_rollDelay))
            {
                // The gap lengthens after each change, so the spin visibly slows until the Fix
                // event sets m_isRollingDone. The task then waits for the normalized animation
                // time to reach 1.
                m_rollDelay += 0.02f;// だんだんゆっくり
                RollImage();
                BomGameEngine.GetInstance().GetSoundEngine().Play(USndDefine.LabelString.SE_SLOT_START_ONE);
            }

            // アニメーションが終わったら終了
            return m_isRollingDone && m_animatorFortune.GetAnimationNormalizedTime() >= 1f;
        }

        /// <summary>
        /// On entry it shows the result again, then holds it for STOPPED_TIME seconds, or 0.5 s
        /// once input is seen.
        /// </summary>
        protected bool Task_RouletteStopped(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // 初回
            if (nExecNum == 1)
            {
                // 画像決定
                FixImage(m_result);
            }

            float time = CheckCancel(nExecNum) ? 0.5f : STOPPED_TIME;
            return fExecSec >= time;
        }

        /// <summary>
        /// 次のシーケンスに進む
        /// </summary>
        protected bool Task_Next(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Completes on its first call.
            GotoNextSequence();
            return true;
        }

        // ============================================
        // private

        public class ParamsInfo
        {
            /// <summary>
            /// A null value falls back to the default fortune UI name.
            /// </summary>
            public string uiName;// 表示するUI名
            /// <summary>
            /// A null or empty value plays no sound on start.
            /// </summary>
            public string soundLabel;// サウンドラベル
            /// <summary>
            /// Receives the fortune avatar id, or 0 when the request failed.
            /// </summary>
            public System.Action<int> callback;
        }

        /// <summary>
        /// Task groups; MAX_NUM is the count that OnUpdate loops to, not a group of its own.
        /// </summary>
        private enum TASK_TYPE
        {
            SYSTEM = 0,
            MAX_NUM = 1,
        }
    }
}
