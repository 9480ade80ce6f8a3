/*
 * Friend-match hub screen where the player sets item options and then creates a room, either paid
 * by self or as a treat, or moves to the room-number input screen; back returns home. OnInitialize
 * clears play data, builds the UI, restores item choices from an incoming PrepareInfo and, once
 * StartScene's callback runs, queues Task_Information and Task_Finish, which asks for a nickname
 * when none is set. Leaving for either room screen packs the current glass, suit and slot choices
 * into a new PrepareInfo, and OnTerminate saves the item UI state.
 */
using LORBERIA;

namespace Bom
{
    /// <summary>
    ///	フレンド対戦の準備をする
    /// </summary>
    public class FriendMatchingPreparationSequence : BomSequenceBase
    {
        // 変数
        private ParamsInfo m_paramsInfo;
        private BomUIController m_uiController = null;
        private UICanvas m_prepareUI;
        private UIComponent m_buttonCreateRoom;
        private UIComponent m_buttonJoinRoom;
        private UIComponent m_buttonBack;

        TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        public FriendMatchingPreparationSequence() : base() { }
        public FriendMatchingPreparationSequence(object tParam) : base(tParam) { }

        /// <summary>
        /// チェンジでできる
        /// </summary>
        public static void ChangeSequence( PrepareInfo prepareInfo = null)
        {
            ParamsInfo info = new ParamsInfo();
            // prepareInfo may be null, in which case OnInitialize keeps the state set by
            // ResetItemUI.
            info.prepareInfo = prepareInfo;

            BomGameEngine engine = BomGameEngine.GetInstance();
            engine.GetSequenceManager().Change(new FriendMatchingPreparationSequence(info));
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnInitialize(Sequence tPreSeq)
        {
            BomGameEngine engine = BomGameEngine.GetInstance();

            // 致命的
            engine.EnableApplicationExceptionHandler();// ゲーム内で例外終了した場合ポップアップを出す

            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            base.OnInitialize(tPreSeq);

            // プレイデータを初期化
            BomGameEngine.GetCommonWork().PlayData.Clear(true);

            m_uiController = engine.GetUIController();

            // UI画面を作成/データをセットする。
            m_prepareUI = InstantiateSceneUI("UI.FMatchingPreparation");
            m_buttonCreateRoom = m_prepareUI.GetUIComponent("button.createRoom");
            m_buttonJoinRoom = m_prepareUI.GetUIComponent("button.JoinRoom");
            m_buttonBack = m_prepareUI.GetUIComponent("button.Back");

            // タップで使用された場合のリスナを作成
            m_buttonBack.AddDecideEventListener(OnButtonBack);
            m_buttonCreateRoom.AddDecideEventListener(OnButtonCreateRoom);
            m_buttonJoinRoom.AddDecideEventListener(OnButtonJoinRoom);



            // アイテムUI初期化
            InitializeItemUI(m_prepareUI);
            // アイテムUI初期化(初期化処理)
            ResetItemUI(true, false);

            // 準備情報を取得
            // 飛んできた情報をセット
            if (m_paramsInfo.prepareInfo != null)
            {
                PrepareInfo prepareInfo = m_paramsInfo.prepareInfo;
                // Applied after ResetItemUI, so carried choices override the reset defaults.
                SetItemUI(prepareInfo.useGlass, prepareInfo.useSuit, prepareInfo.useSlot);
            }

            // メニューBGMを再生する
            m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

            // パネルの更新
            OnUpdateSceneUI();

            // 画面を初期化し、準備完了後の処理を開始する。
            StartScene(()=> {

                // Tasks are queued only inside this callback, so nothing in the SYSTEM group runs
                // before StartScene calls back.
                DisableUserStatusInteractable();

                // タスク登録
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 131072);
                // Task_Finish is queued after Task_Information.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Finish);

            });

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
            // Item choices are saved after base teardown, on every exit from this screen.
            SaveItemUI();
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

            // アイテム状態の更新
            UpdateItemUI();
        }

        // ============================================
        // private

        /// <summary>
        /// ユーザー名編集の遷移
        /// </summary>
        void GotoEditNicknamePopupSequence()
        {
            BomGameEngine engine = BomGameEngine.GetInstance();
            engine.GetSequenceManager().Add(new EditNicknamePopupSequence());
        }

        /// <summary>
        /// ホームの遷移
        /// </summary>
        void GotoHomeSequence()
        {
            // Uses a fade-out, unlike the blind used for the room screens.
            StartFadeOut(() =>
            {
                BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
            });
        }

        /// <summary>
        /// ルーム共有番号発行シーケンス
        /// </summary>
        void GotoFriendMatchingShareRoomNoSequence(RoomData roomData)
        {
            StartBlind(() =>
            {
                PrepareInfo pi = new PrepareInfo();
                pi.useGlass = GetUseGlass();
                pi.useSuit = GetUseSuit();
                // The item choices are read inside the blind callback, that is, when the
                // transition fires rather than when the button was tapped; roomID keeps its empty
                // default.
                pi.useSlot = GetUseSpecialSlot();
                FriendMatchingShareRoomNoSequence.ChangeSequence(roomData , pi);
            });

        }

        /// <summary>
        /// ルーム入力シーケンスに行く
        /// </summary>
        void GotoFriendMatchingInputRoomNoSequence()
        {
            StartBlind(() =>
            {
                // roomID is left empty, so the input screen starts with a blank field.
                FriendMatchingInputRoomNoSequence.ChangeSequence(new PrepareInfo() { useGlass = GetUseGlass(), useSuit = GetUseSuit() , useSlot = GetUseSpecialSlot() });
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

            GotoHomeSequence();
        }

        /// <summary>
        /// バックボタンが押されたときのイベント
        /// </summary>
        protected void OnButtonBack(UIEventData data)
        {
            OnEscape();
        }

        /// <summary>
        /// ルーム作成が押されたときのイベント
        /// </summary>
        private void OnButtonCreateRoom(UIEventData data)
        {
            // Without a valid avatar no popup opens.
            if (m_uiController.CheckAvatar() == false)
            {
                return;
            }

            // ルーム作成時のコインチェック
            PopupSequence.OpenCreateRoomPopup(() => {

                // コインチェック
                if (m_uiController.CheckCreateFriendRoomCoin(isTreat: false) == false)
                {
                    // The first popup action creates a self-paid room and the second a treat room;
                    // each checks coins for its own mode before sending the request, and a failed
                    // check stops there.
                    return;
                }

                BomGameEngine.GetInstance().GetWebApiController().RequestCreateFriendRoom( false, (RoomData roomData) => {

                    // シーケンス起動
                    if (roomData != null)
                    {
                        // A null RoomData leaves the player on this screen.
                        GotoFriendMatchingShareRoomNoSequence(roomData);
                    }
                });
            }, () =>
            {
                // コインチェック
                if (m_uiController.CheckCreateFriendRoomCoin(isTreat: true) == false)
                {
                    return;
                }

                BomGameEngine.GetInstance().GetWebApiController().RequestCreateFriendRoom( true, (RoomData roomData) => {

                    // シーケンス起動
                    if (roomData != null)
                    {
                        GotoFriendMatchingShareRoomNoSequence(roomData);
                    }

                });
            }, () => {

                // Third popup action: clears the friend room with terminate set and no callback.
                BomGameEngine.GetInstance().GetWebApiController().RequestClearFriendRoom(null , terminate : true);
            });

        }

        /// <summary>
        /// ルーム参加が押されたときのイベント
        /// </summary>
        private void OnButtonJoinRoom(UIEventData data)
        {
            if (m_uiController.CheckAvatar() == false)
            {
                // Without a valid avatar the input screen is not opened.
                return;
            }

            // シーケンス起動
            GotoFriendMatchingInputRoomNoSequence();
        }

        /// <summary>
        /// 終了タスク
        /// </summary>
        private bool Task_Finish (TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            ServerData serverData = BomGameEngine.GetCommonWork().ServerData;

            // 取り消しできないので全員ニックネーム登録する
            if (string.IsNullOrEmpty(serverData.userProfileData.nickname))
            {
                // When the nickname is empty, ChangeNickname is called with GotoHomeSequence as
                // its second argument; either way the task finishes on this first call.
                this.ChangeNickname(null, GotoHomeSequence);
            }

            return true;
        }

        /// <summary>
        /// メンバ変数
        /// </summary>
        public class PrepareInfo
        {
            public bool useGlass = false;// めがね
            public bool useSuit = false;// スーツ
            public bool useSlot = false;// 特別スロット

            /// <summary>
            /// Room ID carried to the input screen; an empty value leaves its field blank.
            /// </summary>
            public string roomID = string.Empty;
        }

        /// <summary>
        /// メンバ変数
        /// </summary>
        public class ParamsInfo
        {
            // 飛んできた準備情報
            public PrepareInfo prepareInfo;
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
