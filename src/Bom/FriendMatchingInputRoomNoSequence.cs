/*
 * Screen where the player types or pastes a friend-match room ID and joins that room. It is
 * entered through ChangeSequence with the PrepareInfo from the preparation screen, and that same
 * object is passed on to the match or back to the preparation screen. OK validates the ID, checks
 * the avatar, asks the server for the room and checks coins; for a treat room it confirms through
 * a popup before changing to FriendMatchingSequence. Paste reads the clipboard through a callback,
 * writes a trimmed value into the field on the main thread, and queues a task that fades the field
 * colour from yellow to white.
 */
using LORBERIA;

namespace Bom
{
    /// <summary>
    ///	フレンド対戦のルームを入力する
    /// </summary>
    public class FriendMatchingInputRoomNoSequence : BomSequenceBase
    {
        // 変数
        private ParamsInfo m_paramsInfo;
        private BomUIController m_uiController = null;
        private UICanvas m_prepareUI;
        private UIComponent m_inputField;
        private UIComponent m_buttonOk;
        private UIComponent m_buttonBack;
        private UIComponent m_buttonPaste;

        /// <summary>
        /// Used only for the paste colour-fade task.
        /// </summary>
        TaskManager m_taskManager = new TaskManager(10, 50, 1000);
        /// <summary>
        /// Length in seconds of the yellow-to-white fade after a paste.
        /// </summary>
        readonly float MaxTime = 0.8f;

        public FriendMatchingInputRoomNoSequence() : base() { }
        public FriendMatchingInputRoomNoSequence(object tParam) : base(tParam) { }

        /// <summary>
        /// チェンジでできる
        /// </summary>
        public static void ChangeSequence(FriendMatchingPreparationSequence.PrepareInfo prepareInfo)
        {
            ParamsInfo info = new ParamsInfo();
            info.prepareInfo = prepareInfo;

            BomGameEngine engine = BomGameEngine.GetInstance();
            // Change swaps this screen in for the current sequence.
            engine.GetSequenceManager().Change(new FriendMatchingInputRoomNoSequence(info));
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnInitialize(Sequence tPreSeq)
        {
            BomGameEngine engine = BomGameEngine.GetInstance();

            // prepareInfo must be set by ChangeSequence, because its roomID is read below.
            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            base.OnInitialize(tPreSeq);

            m_uiController = engine.GetUIController();

            // UI画面を作成/データをセットする。
            m_prepareUI = InstantiateSceneUI("UI.FMatchingInputRoomNo");
            m_inputField = m_prepareUI.GetUIComponent("InputField");
            m_buttonOk = m_prepareUI.GetUIComponent("button.Ok");
            m_buttonBack = m_prepareUI.GetUIComponent("button.back");
            m_buttonPaste = m_prepareUI.GetUIComponent("Button.Paste");

            // タップで使用された場合のリスナを作成
            m_buttonOk.AddDecideEventListener(OnButtonOk);
            m_buttonBack.AddDecideEventListener(OnButtonBack);
            m_buttonPaste.AddDecideEventListener(OnButtonPaste, 0f, DEFAULT_BLIND_TIME);

            if (engine.GetNicoManger().IsPublishing())
            {
                var inputField = m_inputField.gameObject.GetComponent<UnityEngine.UI.InputField>();
                // While IsPublishing is true, the field masks the room ID as a password.
                inputField.inputType = UnityEngine.UI.InputField.InputType.Password;
            }

            // 飛んできた情報をセット
            if (string.IsNullOrEmpty(m_paramsInfo.prepareInfo.roomID) == false)
            {
                // Restores a room ID carried in PrepareInfo; an empty value leaves the field as it
                // is.
                m_inputField.SetInputText(m_paramsInfo.prepareInfo.roomID);
            }

            // メニューBGMを再生する
            m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

            // パネルの更新
            OnUpdateSceneUI();

            // 画面を初期化し、準備完了後の処理を開始する。
            StartScene(null);

        }

        /// <summary>
        /// 実行
        /// </summary>
        public override void OnUpdate()
        {
            for (int i = 0, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
            {
                m_taskManager.Execute(i);
            }
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
        }

        /// <summary>
        /// パネルの更新
        /// </summary>
        public override void OnUpdateSceneUI()
        {
            // 基底クラスの処理 後ろに処理を発行する
            base.OnUpdateSceneUI();

            // 背景の参照と表示を行う
            m_uiController.EnableBg();
            // ヘッダー・フッターの情報参照と表示を行う。
            m_uiController.EnableUserStatus();
        }

        // ============================================
        // private

        /// <summary>
        /// ホームへ
        /// </summary>
        void GotoHomeSequence()
        {
            StartBlind(() =>
            {
                BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
            });
        }

        /// <summary>
        /// 準備画面に戻る
        /// </summary>
        void GotoFriendMatchingPreparationSequence()
        {
            StartBlind(() =>
            {
                // The same PrepareInfo is passed back, so the preparation screen restores the item
                // choices made earlier.
                FriendMatchingPreparationSequence.ChangeSequence(m_paramsInfo.prepareInfo);
            });
        }

        /// <summary>
        /// フレンドマッチングシーケンス
        /// </summary>
        void GotoFriendMatchingSequence(  bool isParent , RoomData roomData , FriendMatchingPreparationSequence.PrepareInfo prepareInfo)
        {
            StartBlind(() =>
            {
                FriendMatchingSequence.ChangeSequence(isParent, roomData, prepareInfo);
            });

        }



        /// <summary>
        /// エスケープ(BackボタンやEnterなど)
        /// </summary>
        public override void OnEscape()
        {
            // 演出中は押しても無駄(ライン抑止)
            if (m_uiController.IsLockedAll())
            {
                // Ignored while the UI is fully locked.
                return;
            }

            GotoFriendMatchingPreparationSequence();
        }

        /// <summary>
        /// バックボタンが押されたときのイベント
        /// </summary>
        protected void OnButtonBack(UIEventData data)
        {
            // The back button shares OnEscape's lock check.
            OnEscape();
        }

        /// <summary>
        /// 決定が押されたときのイベント
        /// </summary>
        private void OnButtonOk(UIEventData data)
        {
            string roomID = m_inputField.GetInputText();

            // 入力必須
            if (string.IsNullOrEmpty(roomID))
            {
                // An empty ID shows a prompt and sends no request.
                PopupSequence.OpenOkPopup("lang:FMatchingStart.Text.InputRoomNo");
                return;
            }

            if (m_uiController.CheckAvatar() == false)
            {
                return;
            }

            // The request is asynchronous, and the rest runs in its callback. A null RoomData ends
            // the flow here with nothing more done.
            BomGameEngine.GetInstance().GetWebApiController().RequestGetFriendRoom(roomID , (RoomData roomData)=> {

                if (roomData == null)
                {
                    return;
                }

                // A nonzero areYouOwner is passed on as isParent.
                bool isParent = roomData.areYouOwner != 0;
                bool isTreat = roomData.isTreat != 0;// ゲストの奢り

                // 参加時のコインチェック
                if (m_uiController.CheckJoinFriendRoomCoin(isTreat) == false)
                {
                    // The coin check depends on whether the room is a treat; on failure the player
                    // stays on this screen.
                    return;
                }

                // 奢りならポップアップを挟む
                if (isTreat)
                {
                    // For a treat room, the match starts only from the popup's callback.
                    PopupSequence.OpenGochiPopup(roomData.ownerName, roomData.ownerAssetId, () =>
                    {
                        // シーケンス起動
                        GotoFriendMatchingSequence(isParent, roomData, m_paramsInfo.prepareInfo);
                    });

                    return;
                }

                // シーケンス起動
                GotoFriendMatchingSequence(isParent , roomData , m_paramsInfo.prepareInfo );
            });
        }

        /// <summary>
        /// 貼り付けが押されたときのイベント
        /// </summary>
        private void OnButtonPaste(UIEventData data)
        {
            // The colour fade below is queued on the tap itself, not when the clipboard text
            // arrives, so it can start before the text is filled in.
            Jp.Garvetra.Unity.NativeUtils.GetClipBoard((string message) => {

                // メインスレッドに戻す
                Invoke(() =>
                {
                    // 先頭10文字までにする
                    int length = UnityEngine.Mathf.Min(message.Length, 10);
                    string splitMessage = message.Substring(0, length);

                    // マルチバイト文字が混ざると文字列が保持できないので「.」に変更
                    char[] charCode = splitMessage.ToCharArray();
                    // Keeps at most 10 UTF-16 chars, then replaces each surrogate half with '.'. A
                    // pasted emoji becomes '..', and a pair cut at the tenth char leaves a single
                    // '.'.
                    for (int i = 0; i < charCode.Length; i++)
                    {
                        if (char.IsSurrogate(charCode[i]))
                        {
                            charCode[i] = '.';
                        }
                    }
                    splitMessage = new string(charCode);

                    m_inputField.SetInputText(splitMessage);
                });

            });

            // グラデーションの色を黄色から白に変える
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_PasteChangeColor);
        }

        /// <summary>
        /// ペーストで色を変更
        /// </summary>
        private bool Task_PasteChangeColor(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Interpolates by elapsed fraction: at 0.4 s of 0.8 the colour is halfway between
            // yellow and white. The task ends once fExecSec reaches MaxTime.
            if (MaxTime > fExecSec)
            {
                // 黄色から白に変える
                UnityEngine.Color color = UnityEngine.Color.Lerp(UnityEngine.Color.yellow, UnityEngine.Color.white, (fExecSec / MaxTime));
                m_inputField.SetImageColor(color);
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// メンバ変数
        /// </summary>
        public class ParamsInfo
        {
            // 飛んできた情報
            public FriendMatchingPreparationSequence.PrepareInfo prepareInfo;
        }

        /// <summary>
        /// Task groups; MAX_NUM is the loop bound in OnUpdate.
        /// </summary>
        private enum TASK_TYPE
        {
            SYSTEM = 0,
            MAX_NUM = 1,
        }
    }

}  // namespace Bom
