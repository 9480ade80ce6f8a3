/*
 * Runs the settings screen. OnInitialize creates the "UI.Setting" canvas, looks up its controls by
 * name, attaches handlers, fills four face-icon scrollers and opens the Controller tab.
 * OnUpdateSceneUI is the one redraw routine: it sets tab buttons, container visibility and control
 * values from the shared SaveData and the server profile. It runs again on a tab change, a sound
 * reset, a nickname change, a password reissue and server data updates. Most handlers write their
 * change straight into SaveData and call Save. The inited flag, set only at the end of
 * OnInitialize, keeps handlers silent while setup pushes the first values into the controls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORBERIA;
using Jp.Garvetra.Unity;

namespace Bom
{
    /// <summary>
    /// Sequence behind the settings menu. It owns the UI components it looks up and the two
    /// server-data listeners it registers, and releases the listeners in OnTerminate.
    /// </summary>
    public class SettingsSequence : BomSequenceBase
    {
        /// <summary>
        /// The four pages of the screen. GetTabButton and GetTabContainer pair each value with one
        /// tab button and one content container.
        /// </summary>
        enum SettingsTab
        {
            Sound,      /// サウンド設定
            Controller, /// コントローラ設定
            FaceIcon,         /// スタンプ設定
            UserInfo,         /// ユーザー情報
        };

        
        /// <summary>
        /// Tab on screen now. Only SetTab writes it, and OnUpdateSceneUI reads it to pick the
        /// disabled tab button and the visible container.
        /// </summary>
        private SettingsSequence.SettingsTab m_nowTab;

        /// <summary>
        /// SaveData reference cached from common work in OnInitialize. Handlers change its fields
        /// and call Save, and OnUpdateSceneUI reads it back to fill the controls.
        /// </summary>
        private SaveData saveData = null;
        /// <summary>
        /// Stays false until OnInitialize finishes. Handlers check it so that value changes made
        /// during setup play no sound effect; saving still happens.
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// Faces the player may choose, built on the first InitScroll call and shared by all four
        /// scrollers. It holds base assets with itemId below USERDATA_THRESHOLD, then the enabled
        /// chat icons.
        /// </summary>
        private List<FaceAssetData.ItemData> hasFaceList = null;


        //UI
        // UI共通
        private BomUIController m_uiController;
        private LORBERIA.UICanvas m_SettingUI;
        private LORBERIA.UIComponent m_buttonNews;
        private LORBERIA.UIComponent m_buttonOther;
        private LORBERIA.UIComponent m_buttonBack;

        // コンテンツ切り替えボタン
        private LORBERIA.UIComponent m_buttonTabSound;
        private LORBERIA.UIComponent m_buttonTabController;
        private LORBERIA.UIComponent m_buttonTabFaceIcon;
        private LORBERIA.UIComponent m_buttonTabUserInfo;

        // コンテンツ
        private LORBERIA.UIComponent m_ContainerSound;
        private LORBERIA.UIComponent m_ContainerController;
        private LORBERIA.UIComponent m_ContainerFaceIcon;
        private LORBERIA.UIComponent m_ContainerUserInfo;

        // サウンド系
        private LORBERIA.UIComponent m_buttonReset;
        private LORBERIA.UIComponent m_sliderBgm;
        private LORBERIA.UIComponent m_sliderSE;
        private LORBERIA.UIComponent m_togglePushNotification;
        private LORBERIA.UIComponent m_toggleOnlineName;
        private LORBERIA.UIComponent m_toggleVibration;
        private LORBERIA.UIComponent m_iconBGM;
        private LORBERIA.UIComponent m_iconSE;

        // バイブレーション対応のニコ生用
        private LORBERIA.UIComponent m_textVibrationForNico;


        // ゲーム設定
        private LORBERIA.UIComponent m_toggleBombGuide;
        private LORBERIA.UIComponent m_toggleFingerPad;
        private LORBERIA.UIComponent m_textFingerPad;

        // コントローラ設定
        private LORBERIA.UIComponent m_sliderSensitivity;
        /// <summary>
        /// Per-layout arrays indexed by controller type (0 to 3). An entry is null when the UI has
        /// no component of that name, so every use checks for null.
        /// </summary>
        UIComponent[] m_buttonControllers;
        UIComponent[] m_textControllers;
        UIComponent[] m_buttonPadHelps;
        private LORBERIA.UIComponent m_buttonControllerTestPlay;

        // 顔アイコン設定用
        private UIComponent m_scrollArea1;
        private UIComponent m_scrollArea2;
        private UIComponent m_scrollArea3;
        private UIComponent m_scrollArea4;

        // ユーザー情報
        private UIComponent m_textNickName;
        private UIComponent m_buttonChangeNickName;
        private UIComponent m_textChangeNickName;
        private UIComponent m_textPlayerCode;
        private UIComponent m_textTakeOverCode;
        private UIComponent m_buttonReissue;


        // ==============================================================
        // Public functions
        // ==============================================================
        public SettingsSequence() : base(null) { }
        public SettingsSequence(System.Object tParam) : base(tParam) { }


        // ==============================================================
        // Inherited functions
        // ==============================================================
        /// <summary>
        /// 初期化処理時に動作する関数
        /// </summary>
        /// <param name="tPreSeq"></param>
        public override void OnInitialize(Sequence tPreSeq)
        {
            BomGameEngine bge = BomGameEngine.GetInstance();

            base.OnInitialize(tPreSeq);

            // 保存データ
            saveData = BomGameEngine.GetCommonWork().SaveData;

            m_uiController = bge.GetUIController();

            // UIのインスタンス生成
            m_SettingUI = InstantiateSceneUI("UI.Setting");

            // 共通ボタン
            m_buttonNews = m_SettingUI.GetUIComponent("button.news");
            m_buttonOther = m_SettingUI.GetUIComponent("button.other");
            m_buttonBack = m_SettingUI.GetUIComponent("button.back");

            // 各コンテンツ切り替えボタン
            m_buttonTabSound = m_SettingUI.GetUIComponent("button.Sound");
            m_buttonTabController = m_SettingUI.GetUIComponent("button.Controller");
            m_buttonTabFaceIcon = m_SettingUI.GetUIComponent("button.FaceIcon");
            m_buttonTabUserInfo = m_SettingUI.GetUIComponent("button.UserInfo");

            // 各コンテンツ
            m_ContainerSound = m_SettingUI.GetUIComponent("Sound");
            m_ContainerController = m_SettingUI.GetUIComponent("Controller");
            m_ContainerFaceIcon = m_SettingUI.GetUIComponent("FaceIcon");
            m_ContainerUserInfo = m_SettingUI.GetUIComponent("UserInfo");

            // サウンド系UIコンポーネント取得
            m_sliderBgm = m_SettingUI.GetUIComponent("slider.bgm");
            m_sliderSE = m_SettingUI.GetUIComponent("slider.se");
            m_buttonReset = m_SettingUI.GetUIComponent("button.reset");
            m_togglePushNotification = m_SettingUI.GetUIComponent("toggle.PushNotification");
            m_toggleOnlineName = m_SettingUI.GetUIComponent("toggle.OnlineName");
            m_toggleVibration = m_SettingUI.GetUIComponent("toggle.Vibration");
            m_iconBGM = m_SettingUI.GetUIComponent("icon.Bgm.Volume");
            m_iconSE = m_SettingUI.GetUIComponent("icon.Se.Volume");

            // バイブレーション対応のニコ生用
            m_textVibrationForNico = m_SettingUI.GetUIComponent("text.VibrationForNico");

            // 爆弾ガイド設定UIコンポーネント取得
            m_toggleBombGuide = m_SettingUI.GetUIComponent("toggle.BombGuide");

            // タッチパッド表示設定
            m_toggleFingerPad = m_SettingUI.GetUIComponent("toggle.fingerPad");
            m_textFingerPad = m_SettingUI.GetUIComponent("text.fingerPad");

            // コントローラー設定UIコンポーネント取得
            m_sliderSensitivity = m_SettingUI.GetUIComponent("slider.Sensitivity");

            // One slot per controller layout. Index i maps to UI names with suffix i + 1; for
            // example, index 0 reads "button.Pad1", "object.Pad1" and "button.Padhelp1".
            m_buttonControllers = new LORBERIA.UIComponent[4];
            m_textControllers = new LORBERIA.UIComponent[4];
            m_buttonPadHelps = new LORBERIA.UIComponent[4];

            for (int i = 0; i < m_buttonControllers.Length; i++)
            {
                int padId = i + 1;
                m_buttonControllers[i] = m_SettingUI.GetUIComponent("button.Pad" + padId);
                m_textControllers[i] = m_SettingUI.GetUIComponent("object.Pad" + padId);
                m_buttonPadHelps[i] = m_SettingUI.GetUIComponent("button.Padhelp" + padId);
            }

            m_buttonControllerTestPlay = m_SettingUI.GetUIComponent("button.PadAdjustment");

            // スクロールエリアコンポーネント取得
            m_scrollArea1 = m_SettingUI.GetUIComponent("UI.Story.ScrollArea1");
            m_scrollArea2 = m_SettingUI.GetUIComponent("UI.Story.ScrollArea2");
            m_scrollArea3 = m_SettingUI.GetUIComponent("UI.Story.ScrollArea3");
            m_scrollArea4 = m_SettingUI.GetUIComponent("UI.Story.ScrollArea4");

            // ニックネーム取得
            m_textNickName = m_SettingUI.GetUIComponent("text.Nickname");
            m_buttonChangeNickName = m_SettingUI.GetUIComponent("button.ChangeNickname");
            m_textChangeNickName = m_SettingUI.GetUIComponent("text.ChangeNickname");

            // プレイヤーID取得
            m_textPlayerCode = m_SettingUI.GetUIComponent("text.PlayerCode");
            m_textTakeOverCode = m_SettingUI.GetUIComponent("text.TakeOverCode");
            m_buttonReissue = m_SettingUI.GetUIComponent("button.Reissue");

            // イベントリスナー登録
            m_buttonNews.AddDecideEventListener(this.OnButtonNews);
            m_buttonOther.AddDecideEventListener(this.OnButtonOther);
            m_buttonBack.AddDecideEventListener(this.OnButtonBack);
            // 各コンテンツ切り替えボタン
            m_buttonTabSound.AddPointerDownEventListener(OnButtonTabSound);
            m_buttonTabController.AddPointerDownEventListener(OnButtonTabController);
            m_buttonTabFaceIcon.AddPointerDownEventListener(OnButtonTabFaceIcon);
            m_buttonTabUserInfo.AddPointerDownEventListener(OnButtonTabUserInfo);
            // サウンド設定
            m_buttonReset.AddPointerClickEventListener(this.OnButtonReset);
            // Each volume slider has two hooks. onValueChanged applies the volume live while
            // dragging, and the pointer-up handler stores the final value in SaveData.
            m_sliderBgm.GetSlider().onValueChanged.AddListener(this.OnBGMValueChanged);
            m_sliderBgm.AddPointerUpEventListener(ChangeValueOfBgm);
            m_sliderSE.GetSlider().onValueChanged.AddListener(this.OnSEValueChanged);
            m_sliderSE.AddPointerUpEventListener(ChangeValueOfSE);
            // Toggles save as soon as their value changes.
            m_togglePushNotification.SetOnToggleValueChangedEvent(ChangeValueOfPushNotification);
            m_toggleOnlineName.SetOnToggleValueChangedEvent(ChangeValueOfOnlineName);
            m_toggleVibration.SetOnToggleValueChangedEvent(ChangeValueOfVibration);

            // バトル設定
            m_toggleBombGuide.SetOnToggleValueChangedEvent(ChangeValueOfBombGuide);
            m_toggleFingerPad.SetOnToggleValueChangedEvent(ChangeValueOfFingerPad);
                

            // コントローラー設定
            m_sliderSensitivity.AddPointerUpEventListener(ChangeValueOfSensitivity);
            // Layouts missing a button or help component get no listener.
            for (int i = 0; i < m_buttonControllers.Length; i++)
            {
                if (m_buttonControllers[i] != null)
                {
                    m_buttonControllers[i].AddPointerClickEventListener(OnControllerPressed);
                }
                if (m_buttonPadHelps[i] != null)
                {
                    m_buttonPadHelps[i].AddPointerClickEventListener(OnPadHelpPressed);
                }
            }
            if (m_buttonControllerTestPlay != null)
            {
                m_buttonControllerTestPlay.AddPointerClickEventListener(OnControllerTestPlayPressed);
            }

            // 顔アイコン書き込み
            InitScroll(m_scrollArea1, saveData.face1, 1);
            InitScroll(m_scrollArea2, saveData.face2, 2);
            InitScroll(m_scrollArea3, saveData.face3, 3);
            InitScroll(m_scrollArea4, saveData.face4, 4);
            m_buttonChangeNickName.AddDecideEventListener(OnClickChangeNickName, 0f, DEFAULT_BLIND_TIME, null);
            m_buttonReissue.AddDecideEventListener(OnClickReissue, 0f, DEFAULT_BLIND_TIME, null);
            // タブの切り替え
            SetTab(SettingsTab.Controller);

            // BGじゃない方を表示
            m_uiController.EnableBg();

            // ユーザーステータスを非表示
            m_uiController.DisableUserStatus();

            // クリック時のエフェクトを削除
            m_uiController.ClearClickEffect();

            // ヒントのロード
            m_uiController.LoadTips(10);

            // データ更新時のコールバック設定
            BomGameEngine.GetCommonWork().ServerData.homeData.AddUpdateListener(OnUpdateSceneUI);
            BomGameEngine.GetCommonWork().ServerData.userProfileData.AddUpdateListener(OnUpdateSceneUI);

            // The scene starts only after the first redraw, so its first visible frame already
            // shows saved values.
            StartScene(null);

			// Set last, after the first redraw and the scroller setup, so only later user changes
			// play sounds.
			inited = true;

        }

        /// <summary>
        /// 毎フレーム実行する処理
        /// </summary>
        public override void OnUpdate()
        {
            
        }

        /// <summary>
        /// 終了処理時に実行する処理
        /// </summary>
        public override void OnTerminate()
        {
            // Removes the listeners added in OnInitialize before base cleanup, so server updates
            // stop calling OnUpdateSceneUI after the sequence ends.
            BomGameEngine.GetCommonWork().ServerData.homeData.RemoveUpdateListener(OnUpdateSceneUI);
            BomGameEngine.GetCommonWork().ServerData.userProfileData.RemoveUpdateListener(OnUpdateSceneUI);
            base.OnTerminate();
        }

        /// <summary>
        /// 子シーケンスからのリターンを受け取った時の処理です。
        /// </summary>
        public override void OnReturn(Sequence tChildSeq)
        {
            base.OnReturn(tChildSeq);
            // After a child sequence returns, this re-enables the canvas and background. Nothing
            // at all happens when the canvas is null.
            Canvas canvas = m_SettingUI.GetCanvas();
            if (canvas != null)
            {
                canvas.enabled = true;
                m_uiController.EnableBg();
                // When the child was a GameSequence, the menu BGM is restarted twice: once after a
                // 0.2 second delay, and again in the callback of EndBlind.
                if (tChildSeq is GameSequence)
                {
                    Invoke(0.2f, () =>
                    {
                        m_uiController.StopBGM();
                        m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);
                    });
                    EndBlind(() =>
                    {
                        m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);
                    });
                }
            }
        }
      
        /// <summary>
        /// シーン情報とビューの情報をバインドする処理
        /// </summary>
        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            // ボタンの状態を変更する
            GetTabButton(SettingsTab.Sound).SetButtonEnable(m_nowTab != SettingsTab.Sound);
            GetTabButton(SettingsTab.Controller).SetButtonEnable(m_nowTab != SettingsTab.Controller);
            GetTabButton(SettingsTab.FaceIcon).SetButtonEnable(m_nowTab != SettingsTab.FaceIcon);
            GetTabButton(SettingsTab.UserInfo).SetButtonEnable(m_nowTab != SettingsTab.UserInfo);

            // コンテナのひょうじ状態を変更する
            m_ContainerSound.SetVisibility(m_nowTab == SettingsTab.Sound);
            m_ContainerController.SetVisibility(m_nowTab == SettingsTab.Controller);
            m_ContainerFaceIcon.SetVisibility(m_nowTab == SettingsTab.FaceIcon);
            m_ContainerUserInfo.SetVisibility(m_nowTab == SettingsTab.UserInfo);

            // サウンド設定初期化
            m_sliderBgm.GetSlider().value = saveData.bgmVolume * 10;
            m_sliderSE.GetSlider().value = saveData.seVolume * 10;
            m_togglePushNotification.SetOn(saveData.usePushNotification);
            m_toggleOnlineName.SetOn(saveData.useOnlineName);
            m_toggleVibration.SetOn(saveData.useVibration);

            // The cast truncates, so a saved 0.75 gives 7.5 and the trigger receives 7.
            m_iconBGM.SetTrigger("volume", (int)(saveData.bgmVolume * 10));
            m_iconSE.SetTrigger("volume", (int)(saveData.seVolume * 10));

            // バイブレーション対応のニコ生用
            m_textVibrationForNico.SetVisibility(BomGameEngine.GetInstance().GetNicoManger().IsPublishing());

            // 爆弾ガイド設定初期化
            m_toggleBombGuide.SetOn(saveData.useBombGuide);

            // タッチパッド表示
            m_toggleFingerPad.SetOn(saveData.showFingerPad);

            // コントローラー設定初期化
            _setControllerButtonsVisibility();
            m_sliderSensitivity.GetSlider().value = saveData.inputSensitivity;

            // ユーザー設定初期化
            if (BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
            {
                m_textPlayerCode.SetText("*** *** ***");
                m_textTakeOverCode.SetText("******");
            }
            else
            {
                m_textPlayerCode.SetText(saveData.playerId);
                m_textTakeOverCode.SetText(saveData.password);
            }

            // A null or empty nickname shows localized placeholder keys (the "lang:" prefix) for
            // both the name and the change button label.
            string nickName = BomGameEngine.GetCommonWork().ServerData.userProfileData.nickname;

            if (string.IsNullOrEmpty(nickName))
            {
                m_textChangeNickName.SetText("lang:Setting.UserInfo.text.ChangeNicknameNon");
                m_textNickName.SetText("lang:Setting.UserInfo.text.nonName");
            }
            else
            {
                m_textChangeNickName.SetText("lang:Setting.UserInfo.text.ChangeNickname");
                m_textNickName.SetText(nickName);
            }
        }

        /// <summary>
        /// タブの表示の切り替えを行う
        /// </summary>
        /// <param name="newTab"></param>
        void SetTab(SettingsTab newTab)
        {
            // Changing the tab redraws the whole screen, which also reloads all controls from
            // SaveData.
            m_nowTab = newTab;
            // 画面の更新
            OnUpdateSceneUI();
        }

        /// <summary>
        /// タブに対応したボタン取得
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        UIComponent GetTabButton(SettingsTab tab)
        {
            // Returns null for a value outside the four members; OnUpdateSceneUI calls it only
            // with the four named members.
            switch (tab)
            {
                case SettingsTab.Sound:
                    return m_buttonTabSound;
                case SettingsTab.Controller:
                    return m_buttonTabController;
                case SettingsTab.FaceIcon:
                    return m_buttonTabFaceIcon;
                case SettingsTab.UserInfo:
                    return m_buttonTabUserInfo;
            }

            return null;
        }

        /// <summary>
        /// タブに対応したコンテナ取得
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        UIComponent GetTabContainer(SettingsTab tab)
        {
            // Same mapping as GetTabButton, but to the content containers; it returns null outside
            // the four members.
            switch (tab)
            {
                case SettingsTab.Sound:
                    return m_ContainerSound;
                case SettingsTab.Controller:
                    return m_ContainerController;
                case SettingsTab.FaceIcon:
                    return m_ContainerFaceIcon;
                case SettingsTab.UserInfo:
                    return m_ContainerUserInfo;
            }

            return null;
        }

        // ==============================================================
        // UI Event functions
        // ==============================================================

        private void InitScroll(UIComponent uiComponent, int itemId, int id)
        {
            if(hasFaceList == null)
            {
                hasFaceList = new List<FaceAssetData.ItemData>();

                UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;

                // First pass: base face assets whose itemId is below USERDATA_THRESHOLD, skipping
                // null entries.
                for (int i = 0; i < FaceAssetData.GetMaxSize(); ++i)
                {
                    FaceAssetData.ItemData itemData = FaceAssetData.GetAsset(i);
                    if (itemData != null && itemData.itemId < FaceAssetData.USERDATA_THRESHOLD)
                        hasFaceList.Add(itemData);
                }

                // Second pass: for each of the 64 chat-icon slots the profile enables, the asset
                // id is the slot plus USERDATA_THRESHOLD. For example, slot 3 loads GetAsset(3 +
                // USERDATA_THRESHOLD), and a null asset is skipped.
                for (int i = 0; i < 64; ++i)
                {
                    if (userProfileData.IsEnableChatIcon(i))
                    {
                        FaceAssetData.ItemData itemData = FaceAssetData.GetAsset(i + FaceAssetData.USERDATA_THRESHOLD);
                        if (itemData != null)
                            hasFaceList.Add(itemData);
                    }
                }
            }

            // The Unity object check means a component that is missing or destroyed leaves this
            // scroller without callbacks.
            InfiniteScroll infinityScroll = uiComponent.GetComponent<InfiniteScroll>();
            if (infinityScroll)
            {
                // Finds where the saved face sits in the list, with the last match winning. If the
                // saved id is not in the list, the position stays 0, the first face.
                int savePos = 0;
                for (int i = 0; i < hasFaceList.Count; i++)
                {
                    if (hasFaceList[i].itemId == itemId)
                        savePos = i;
                }
                infinityScroll.MoveSelectItem(savePos, true);//save

                // Runs when the scroller draws an item. pos can be any integer, including
                // negative, so it is wrapped into the list.
                infinityScroll.onUpdateItem = (pos, gameObj) =>
                {
                    UIComponent uiButtons = gameObj.GetComponent<UIComponent>();
                    UIComponent image = uiButtons.GetUIComponent("image.Face");
                    // With an empty list the image is cleared and no click handler is added.
                    if (hasFaceList.Count <= 0)
                    {
                        image.SetImage(null);
                        return;
                    }

                    // Clearing first keeps a single click handler on the image when the callback
                    // runs again for the same item object.
                    image.ClearEventListeners();
                    image.AddPointerClickEventListener((data) =>
                    {
                        infinityScroll.MoveSelectItem(pos, false);
                    }
                    );

                    // The while loop lifts negative positions before the modulo. With 5 faces, pos
                    // -7 becomes -2, then 3, and 3 % 5 = 3. A positive pos 12 needs no loop and
                    // gives 12 % 5 = 2.
                    int index = pos;
                    // アイテム数が可変するので剰余を使っても負の数にはなりうるので、それの救済策
                    while (index < 0)
                        index += hasFaceList.Count;

                    image.SetImage(hasFaceList[index % hasFaceList.Count].itemImage);
                };
                // Runs when the selection settles. It maps the wrapped position to a face id,
                // writes it into the slot chosen by id, saves, and after setup plays the stop
                // sound.
                infinityScroll.onChangeValue = (pos) =>
                {
                    if (hasFaceList.Count <= 0)
                        return;

                    // Same wrapping as in onUpdateItem; for example, with 4 faces, pos -1 becomes
                    // 3.
                    while (pos < 0)
                        pos += hasFaceList.Count;

                    int faceId = hasFaceList[pos % hasFaceList.Count].itemId;

                    // An id outside 1 to 4 changes no field, but Save still runs below.
                    switch (id)
                    {
                        case 1:
                            saveData.face1 = faceId;
                            break;
                        case 2:
                            saveData.face2 = faceId;
                            break;
                        case 3:
                            saveData.face3 = faceId;
                            break;
                        case 4:
                            saveData.face4 = faceId;
                            break;
                    }

                    saveData.Save();
					if (inited)
						BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_FACE_STOP);
                };
            }
        }

        private void OnButtonTabSound(UIEventData data)
        {
            SetTab(SettingsTab.Sound);
        }

        private void OnButtonTabController(UIEventData data)
        {
            SetTab(SettingsTab.Controller);
        }

        private void OnButtonTabFaceIcon(UIEventData data)
        {
            SetTab(SettingsTab.FaceIcon);
        }

        private void OnButtonTabUserInfo(UIEventData data)
        {
            SetTab(SettingsTab.UserInfo);
        }

        private void OnButtonNews(UIEventData data)
        {
            BomberNewsSequence.StartSequence(true);
        }


        /// <summary>
        /// After the blind closes, this sequence is replaced by SettingOtherSequence; it is not
        /// stacked on top.
        /// </summary>
        private void OnButtonOther(UIEventData data)
        {
            StartBlind(() =>
            {
                BomGameEngine.GetInstance().GetSequenceManager().Change(new SettingOtherSequence());
            });
        }

        /// <summary>
        /// BGMVolumeの値を更新した際の処理
        /// </summary>
        /// <param name="bgmVolume"></param>
        private void OnBGMValueChanged(float bgmVolume)
        {
            // 音量に反映(スライダーの数値を1/10した値が実際の音量になる)
            BomGameEngine.GetInstance().GetSoundEngine().SetBGMVolume(bgmVolume / 10);
            m_iconBGM.SetTrigger("volume", (int)bgmVolume);
        }

        /// <summary>
        /// SEVolumeの値を更新した際の処理
        /// </summary>
        /// <param name="SEVolume"></param>
        private void OnSEValueChanged(float SEVolume)
        {
            // 音量に反映(スライダーの数値を1/10した値が実際の音量になる)
            BomGameEngine.GetInstance().GetSoundEngine().SetSEVolume(SEVolume / 10);
            m_iconSE.SetTrigger("volume", (int)SEVolume);
			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_CONFIG);
		}

        /// <summary>
        /// BGMのスライダー値を変更した時に呼ばれる
        /// </summary>
        /// <param name="data"></param>
        private void ChangeValueOfBgm(UIEventData data)
        {
            float value = m_sliderBgm.GetValue();
            OnBGMValueChanged(value);
            saveData.bgmVolume = value / 10;
            saveData.Save();
        }

        /// <summary>
        /// SEのスライダー値を変更した時に呼ばれる
        /// </summary>
        /// <param name="data"></param>
        private void ChangeValueOfSE(UIEventData data)
        {
            // The SE version of ChangeValueOfBgm. Because it goes through OnSEValueChanged,
            // releasing the slider also plays the sample sound once setup is done.
            float value = m_sliderSE.GetValue();
            OnSEValueChanged(value);
            saveData.seVolume = value / 10;
            saveData.Save();
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="data"></param>
        private void OnButtonReset(UIEventData data)
        {
            saveData.ResetSoundSettings();
            saveData.Save();
            OnUpdateSceneUI();
        }

        /// <summary>
        /// プッシュ通知のトグル値が変更した時に呼ばれる
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeValueOfPushNotification(bool flag)
        {
            saveData.usePushNotification = flag;
            saveData.Save();

			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01);

            if (flag)
            {
                // GCMキーの取得リクエスト
                NativeUtils.GetDeviceToken(BomGameEngine.GetInstance(), "YOUR_GCM_SENDER_ID", (key) =>
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        BomWebApi.Request("account.RegistDeviceToken", null, "device_token", key);
                    }
                });
            }
            else
            {
                BomWebApi.Request("account.UnregistDeviceToken", null);
            }
        }

        /// <summary>
        /// オンライン名のトグル値が変更した時に呼ばれる
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeValueOfOnlineName(bool flag)
        {
            saveData.useOnlineName = flag;
            saveData.Save();

			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01);
        }

        /// <summary>
        /// バイブレーションのトグル値が変更した時に呼ばれる
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeValueOfVibration(bool flag)
        {
            saveData.useVibration = flag;
            saveData.Save();
			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01);
            GetUtility.Vibrate(100);
        }

        /// <summary>
        /// 端末のバックキーを押された際の処理
        /// </summary>
        public override void OnEscape()
        {
            if (!m_uiController.IsLockedAll())
            {
                StartFadeOut(() =>
                {
                    BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
                });
            }
        }

        private void OnButtonBack(UIEventData data)
        {
            OnEscape();
        }

        /// <summary>
        /// 爆弾ガイドのトグル値が変更した時に呼ばれる
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeValueOfBombGuide(bool flag)
        {
            saveData.useBombGuide = flag;
            saveData.Save();
			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01);
        }

        /// <summary>
        /// タッチパッド表示のトグル値が変更した時に呼ばれる
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeValueOfFingerPad(bool flag)
        {
            saveData.showFingerPad = flag;
            saveData.Save();
			if (inited)
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01);
        }

        /// <summary>
        /// コントローラレイアウトのスライダー値を変更した時に呼ばれる
        /// </summary>
        /// <param name="data"></param>
        private void ChangeValueOfSensitivity(UIEventData data)
        {
            float value = m_sliderSensitivity.GetValue();

            saveData.inputSensitivity = value;
            saveData.Save();
        }

        /// <summary>
        /// コントローラレイアウトボタンが押された時に呼ばれる
        /// </summary>
        /// <param name="data"></param>
        private void OnControllerPressed(UIEventData data)
        {
            SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
            int index = (int)saveData.controllerType;
            for (int i = 0; i < m_buttonControllers.Length; i++)
            {
                index = (index + 1) % m_buttonControllers.Length;
                if (m_buttonControllers[index] != null)
                {
                    saveData.controllerType = (BomController.INPUT_TYPE)index;
                    saveData.Save();
                    break;
                }
            }

            // Redraws which layout's button, text and help are shown, and the finger pad toggle.
            _setControllerButtonsVisibility();
        }

        /// <summary>
        /// 試験プレイ開始プレス
        /// </summary>
        /// <param name="data"></param>
        private void OnControllerTestPlayPressed(UIEventData data)
        {
            GotoOptionBattleSequence();
        }

        /// <summary>
        /// コントローラー設定ボタンが押された時に(デバッグオンリー)何もしないハンドラ
        /// </summary>
        /// <param name="data"></param>
        private void OnControllerPressedDummy(UIEventData data)
        {

        }

        /// <summary>
        /// コントローラ操作の解説をプレスした時に起動される
        /// </summary>
        /// <param name="data"></param>
        private void OnPadHelpPressed(UIEventData data)
        {
            SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
            int index = (int)saveData.controllerType;
            if (m_buttonPadHelps[index] != null)
            {
                BomUIParameter param = m_buttonPadHelps[index].GetComponent<BomUIParameter>();
                if (param != null && param.value != null && param.value != string.Empty)
                {
                    return;
                }
                else
                {
                    WebViewSequence.ParamsInfo info = new WebViewSequence.ParamsInfo();
                    info.initURL = BomType.WEB_API.FAQ_OPTION_CONTROLLER_URL;
                    BomGameEngine.GetInstance().GetSequenceManager().Add(new WebViewSequence(info));
                }
            }
        }

        /// <summary>
        /// Clamps a saved type outside 0 to 3 back to 0 and saves it, then shows only that layout's
        /// button, text and help. The finger pad toggle and its text are hidden for types 0 and 2
        /// and shown for types 1 and 3.
        /// </summary>
        private void _setControllerButtonsVisibility()
        {
            int controllerType = (int)BomGameEngine.GetCommonWork().SaveData.controllerType;
            if (controllerType < 0 || m_buttonControllers.Length <= controllerType)
            {
                controllerType = 0;
                SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
                saveData.controllerType = (BomController.INPUT_TYPE)controllerType;
                saveData.Save();
            }
            for (int i = 0; i < m_buttonControllers.Length; ++i)
            {
                bool visible = (i == controllerType);
                if (m_buttonControllers[i] != null)
                {
                    m_buttonControllers[i].SetVisibility(visible);
                }
                if (m_textControllers[i] != null)
                {
                    m_textControllers[i].SetVisibility(visible);
                }
                if (m_buttonPadHelps[i] != null)
                {
                    m_buttonPadHelps[i].SetVisibility(visible);
                }
            }
            if (controllerType == 2 || controllerType == 0)
            {
                m_toggleFingerPad.SetVisibility(false);
                m_textFingerPad.SetVisibility(false);
            }
            else
            {
                m_toggleFingerPad.SetVisibility(true);
                m_textFingerPad.SetVisibility(true);
            }
        }

        /// <summary>
        /// ニックネーム変更を元に情報更新
        /// </summary>
        /// <param name="data"></param>
        private void OnClickChangeNickName(UIEventData data)
        {
            // Opens the nickname popup on top of this sequence. The screen redraws on close only
            // when the popup reports a change.
            BomGameEngine.GetInstance().GetSequenceManager().Add(new EditNicknamePopupSequence(new EditNicknamePopupSequence.ParamsInfo()
            {
                _onClose = (isChanged, nickName) =>
                {
                    if (isChanged)
                        OnUpdateSceneUI();
                }
            }));
        }

        /// <summary>
        /// パスワード変更
        /// </summary>
        /// <param name="data"></param>
        private void OnClickReissue(UIEventData data)
        {
            // Disables the button until the response arrives, so repeat taps send no extra
            // requests. OnRequestResetPassWordEnd enables it again on both paths.
            m_buttonReissue.SetButtonEnable(false);
            BomWebApi.Request<ResetPassword>( "account.ResetPassword"
                                            , OnRequestResetPassWordEnd
                                            );
        }

        private void OnRequestResetPassWordEnd(BomWebApiError error, ResetPassword data)
        {
            // On success the new password is saved and shown. On error the message is only logged
            // and the saved password stays as it was.
            if (error == null)
            {
                saveData.password = data.password;
                saveData.Save();
                OnUpdateSceneUI();
            }
            else
            {
                Debug.LogError(error.ToString());
            }
            m_buttonReissue.SetButtonEnable(true);
        }

        /// <summary>
        /// OStageシーケンスに遷移
        /// </summary>
        void GotoOptionBattleSequence()
        {
            // Picks scene 1 or 2 for the test battle. Scene 2 is used when the last unlocked stage
            // exceeds both comGloveUls and comKickUls, or when rank reaches onOstage2Rank. For
            // example, with thresholds 10 and 12, stage 13 gives 2, while stage 11 stays 1 unless
            // rank qualifies.
            UserProfileData profile = BomGameEngine.GetCommonWork().ServerData.userProfileData;
            ServerParams sp = BomGameEngine.GetCommonWork().ServerData.serverParams;
            int lastUnlockdStage = profile.lastUnlockedStage;
            int rank = profile.rank;
            int sceneID = 1;

            if (lastUnlockdStage > sp.comGloveUls && lastUnlockdStage > sp.comKickUls)
            {
                sceneID = 2;
            }
            if (rank >= sp.onOstage2Rank)
            {
                sceneID = 2;
            }
            GotoOptionBattleSequence(sceneID);
        }

        /// <summary>
        /// Loads the "OStage" header for sceneId asynchronously. On failure it starts the scene
        /// with an error popup naming the file and stops there; on success it builds the battle
        /// parameters from the header.
        /// </summary>
        void GotoOptionBattleSequence(int sceneId)
        {
            string sceneName = "OStage";
            StageHeaderAssetData.GetAsset(sceneName, sceneId, (isError, stageHeaderAsset) =>
            {
                if (isError)
                {
                    string errMesg = GraphUtil.Format("ERROR:failed to load \"{0}/header_{1}.bdat\".", sceneName, sceneId);
                    StartScene(() =>
                    {
                        PopupSequence.OpenErrorPopup(errMesg);
                    });
                    return;
                }

                BomGameEngine bge = BomGameEngine.GetInstance();
                // Battle開始に必要な情報をparamsに渡す
                BomberUtil.HeaderParam headerParam = new BomberUtil.HeaderParam();
                headerParam.sceneId = sceneId;
                headerParam.subStgID = 1;
                headerParam.inGameWorldId = 1;
                headerParam.maxPlayerNum = stageHeaderAsset.maxPlayerNum;
                headerParam.scriptMaxID = stageHeaderAsset.scriptMaxID;
                headerParam.scriptBeginIndex = stageHeaderAsset.scriptBeginIndex;
                headerParam.mapDataName = stageHeaderAsset.mapDataName;
                headerParam.bgmLabel = stageHeaderAsset.BGM;
                headerParam.shareBgmLabel = stageHeaderAsset.battleBGM;
                headerParam.stageType = (BomberUtil.STAGE_TYPE)stageHeaderAsset.stageType;
                headerParam.timeBasedChangeGrowth = (BomberUtil.TimeBasedChangeGrowth)stageHeaderAsset.growthT;
                // These header fields are ints: exactly 1 gives true, and any other value gives
                // false.
                headerParam.isFieldMissions = (stageHeaderAsset.fieldMissions == 1) ? true : false;
                headerParam.isBonusStop = (stageHeaderAsset.bonusStop == 1) ? true : false;
                headerParam.isBonusAppear = (stageHeaderAsset.bonusAppear == 1) ? true : false;
                var battleParams = new GameSequence.ParamsInfo();
                battleParams.baseScene = headerParam.sceneId;
                battleParams.inGameScene = headerParam.subStgID;
                // バトル開始シーケンスに飛ばす (ステージを読み込んでから GameSequence)
                BattleParameter battleParameter = new BattleParameter();
                battleParameter.sceneName = sceneName;
                battleParameter.sceneId = sceneId;
                battleParameter.stageData = new ComBattleStageDetailData();
                battleParameter.stageData.userData = new ComBattleStageDetailData.UserData();
                battleParameter.stageData.heart = 5;
                battleParameter.stageHeaderData = stageHeaderAsset.stageHeaderData;
                StartOptionBattle(battleParameter, null);
            });
        }
    }
}
