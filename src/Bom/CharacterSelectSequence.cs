/*
 * Runs a character-selection screen as a sequence: StartSequence packs a callback and an
 * auto-close flag into ParamsInfo and adds a new instance to the sequence manager. OnInitialize
 * interrupts the previous sequence, binds the screen's UI parts and queues a chain of loading
 * steps on the SYSTEM task lane, which OnUpdate drives every frame. Task_LoadCharacters builds one
 * list item per avatar into m_characterItemMap, and Task_UpdateScene then sets m_isSceneReady,
 * refreshes the view, starts a periodic timer and scrolls to the current avatar. Tapping a
 * discovered item opens a detail popup whose change callback updates the map and either returns to
 * the previous sequence or scrolls. OnUpdateSceneUI reads the shared map and the
 * m_isDiscoveredOnly filter, and skips list work until m_isSceneReady is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.UI;

using LORBERIA;


namespace Bom {
    public class CharacterSelectSequence : BomSequenceBase {

        /// <summary>
        /// OnUpdate executes lanes 0 through MAX_NUM - 1, so any new lane must be declared before
        /// MAX_NUM or it never runs.
        /// </summary>
        private enum TASK_TYPE : int {
            SYSTEM = 0,
            MAX_NUM,
        }

        #region 外部からのパラメータ定義
        /// <summary>
        /// callback receives the current avatar when this screen returns through GotoLastSequence;
        /// isAutoClose makes a successful avatar change return at once instead of staying on the
        /// list.
        /// </summary>
        public class ParamsInfo {
            public Action<AvatarData> callback;
            public bool isAutoClose;
        }
        #endregion


        #region フィールド
        private ParamsInfo m_paramsInfo;
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        private BomUIController m_uiController;
        private UICanvas m_characterSelectUI;
        private UIComponent m_scroll;
        private UIComponent m_scrollContainer;
        private UIComponent m_buttonDiscovered;
        private UIComponent m_buttonAll;
        private UIComponent m_buttonBack;

        /// <summary>
        /// False shows every item; true hides undiscovered avatars. The two filter buttons toggle
        /// it and are shown in inverse of it.
        /// </summary>
        private bool m_isDiscoveredOnly;
        private ScrollRect m_scrollRect;
        /// <summary>
        /// Stays false until Task_UpdateScene runs; before then m_characterItemMap is still null,
        /// so OnUpdateSceneUI must return before touching it.
        /// </summary>
        private bool m_isSceneReady;


        // キャラクターボタンからアバターデータへのマッピング用連想配列
        private Dictionary<UIComponent, AvatarData> m_characterItemMap;
        #endregion

        #region コンストラクタ、デストラクタ
        /// <summary>
        /// A null parameter is replaced in OnInitialize by a default ParamsInfo with no callback
        /// and auto-close off.
        /// </summary>
        public CharacterSelectSequence() : base(null) { }

        public CharacterSelectSequence(object tParam) : base(tParam) { }
        #endregion

        /// <summary>
        /// The ParamsInfo built here is what OnInitialize later reads back through GetParam.
        /// </summary>
        public static void StartSequence(Action<AvatarData> callback = null, bool isAutoClose = false) {
            ParamsInfo paramsInfo = new ParamsInfo();
            paramsInfo.callback = callback;
            paramsInfo.isAutoClose = isAutoClose;
            BomGameEngine.GetInstance().GetSequenceManager().Add(new CharacterSelectSequence(paramsInfo));
        }

        public static void StartSequenceWithAutoClose(Action<AvatarData> callback = null) {
            StartSequence(callback, true);
        }

        #region シーケンスメソッドのオーバーライド
        /// <summary>
        /// このシーケンスの初期化
        /// </summary>
        /// <param name="tPreSeq"></param>
        public override void OnInitialize(Sequence tPreSeq) {
            BomGameEngine bomGameEngine = BomGameEngine.GetInstance();

            // Any parameter that is null or not a ParamsInfo falls back to defaults, so later
            // reads of m_paramsInfo never hit null.
            m_paramsInfo = GetParam() as ParamsInfo;
            if (m_paramsInfo == null) m_paramsInfo = new ParamsInfo();

            //親初期化（シーン開始）
            base.OnInitialize(tPreSeq);

            // Paired with ResumeLastSequence in GotoLastSequence, which brings the interrupted
            // sequence back when this screen closes.
            InterruptLastSequence();

            //UI関連
            m_uiController = bomGameEngine.GetUIController();

            m_characterSelectUI = InstantiateSceneUI("UI.CharacterSelect");
            m_scroll = m_characterSelectUI.GetUIComponent("UI.CharacterSelect.Scroll");
            m_scrollContainer = m_characterSelectUI.GetUIComponent("UI.CharacterSelect.Scroll.Container");
            m_buttonDiscovered = m_characterSelectUI.GetUIComponent("button.Discovered");
            m_buttonAll = m_characterSelectUI.GetUIComponent("button.All");
            m_buttonBack = m_characterSelectUI.GetUIComponent("button.Back");

            m_isDiscoveredOnly = false;

            SetSceneScrollComponent(m_scroll);
            // The ScrollRect is cached so AutoScroll can set its normalized position directly.
            m_scrollRect = m_scroll.GetScrollRect();

            //ボタンイベントの登録
            m_buttonDiscovered.AddPointerDownEventListener(OnButtonDiscovered);
            // The filter buttons react on pointer down, while Back uses the decide event like the
            // character items.
            m_buttonAll.AddPointerDownEventListener(OnButtonAll);
            m_buttonBack.AddDecideEventListener(OnButtonBack);

            m_uiController.ClearClickEffect();
            m_uiController.EnableUserStatusInteractable("CharacterDetail");

            //ローディングタスクとして登録
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.1f);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartSceneLoading);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.3f);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LoadCharacters);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.3f);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LoadResources);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.3f);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_EndSceneLoading);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.2f);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_UpdateScene);
            m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartScene);
        }

        /// <summary>
        /// このシーケンスの処理
        /// </summary>
        public override void OnUpdate() {
            // With MAX_NUM equal to 1, this runs only lane 0, the SYSTEM lane.
            for (int i = 0, length = (int)TASK_TYPE.MAX_NUM; i < length; i++) {
                m_taskManager.Execute(i, true);
            }
        }

        /// <summary>
        /// このシーケンスの開放
        /// </summary>
        public override void OnTerminate() {
            base.OnTerminate();

            // Removes the listener added in Task_UpdateScene so UpdatePeriodicUI stops being
            // called once the sequence has ended.
            m_uiController.RemoveTimerListener(UpdatePeriodicUI);
        }

        /// <summary>
        /// このページに関するUIの更新
        /// </summary>
        public override void OnUpdateSceneUI() {
            base.OnUpdateSceneUI();

            //コモンワーク取得
            ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
            UserAvatarData userAvatarData = serverData.userAvatarData;

            // The background and user status are enabled even before the scene is ready, so they
            // appear during loading.
            m_uiController.EnableBg();
            m_uiController.EnableUserStatus();

            if (!m_isSceneReady) {
                return;
            }

            // When all items are shown, only the Discovered button is visible, and when filtering,
            // only All is visible, so each button switches to the other mode.
            m_buttonDiscovered.SetVisibility(!m_isDiscoveredOnly);
            m_buttonAll.SetVisibility(m_isDiscoveredOnly);

            AvatarData selectAvatarData = userAvatarData.GetCurrentAvatarData();
            foreach (KeyValuePair<UIComponent, AvatarData> pair in m_characterItemMap) {
                // When filtering, undiscovered items are hidden and skipped; every item that stays
                // visible gets its selection marker refreshed.
                if (m_isDiscoveredOnly && !pair.Value.isDiscovered) {
                    pair.Key.SetVisibility(false);
                    continue;
                }

                // The marker is shown only on the item whose avatarId matches the user's current
                // avatar.
                pair.Key.GetUIComponent("object.Selected").SetVisibility(selectAvatarData.avatarId == pair.Value.avatarId);
                pair.Key.SetVisibility(true);
            }

            // Running the periodic refresh here keeps the expiry dimming current after every full
            // refresh, not only on timer ticks.
            UpdatePeriodicUI();
        }


        /// <summary>
        /// 定期的に更新するUI
        /// </summary>
        private void UpdatePeriodicUI() {
            foreach (KeyValuePair<UIComponent, AvatarData> pair in m_characterItemMap) {
                UIComponent uiComponent = pair.Key;
                AvatarData avatarData = pair.Value;

                UIComponent uiComponentCharacter = uiComponent.GetUIComponent("image.Character");
                Image imageCharacter = uiComponentCharacter.GetImage();
                Color imageColor = imageCharacter.color;
                // Expired avatars are drawn at half alpha. Only alpha changes, so the black tint
                // on undiscovered avatars keeps its RGB.
                imageColor.a = avatarData.IsExpired() ? 0.5f : 1.0f;
                imageCharacter.color = imageColor;
            }
        }

        /// <summary>
        /// Linear search over the map that returns the first item with a matching avatarId, or null
        /// if there is none.
        /// </summary>
        private UIComponent GetAvatarButton(int avatarId) {
            foreach (KeyValuePair<UIComponent, AvatarData> pair in m_characterItemMap) {
                if (pair.Value.avatarId != avatarId) {
                    continue;
                }

                return pair.Key;
            }

            return null;
        }

        private void AutoScroll(int avatarId) {
            UIComponent characterButton = GetAvatarButton(avatarId);

            if (characterButton == null) {
                return;
            }

            RectTransform contentTransform = this.m_scrollContainer.GetRectTransform();
            RectTransform characterButtonTransform = characterButton.GetRectTransform();

            float buttonHeight = characterButtonTransform.sizeDelta.y;
            // Maps the item's local y to a normalized position where 1 is the top. For example,
            // content height 1000, button height 100 and y = -300 give 1 + (-200 / 800) = 0.75,
            // while y = -100 gives 1.0. The clamp keeps items near either end within 0 to 1.
            float scrollPosition = 1f + (characterButtonTransform.localPosition.y + buttonHeight) / (contentTransform.sizeDelta.y - (buttonHeight * 2));
            m_scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollPosition, 0f, 1f);
        }

        /// <summary>
        /// シーケンススキップ（戻る）
        /// </summary>
        private void GotoLastSequence() {
            // The current avatar is read inside the resume callback, so the caller gets whatever
            // avatar is current at that moment, changed or not.
            ResumeLastSequence(() => {
                if (m_paramsInfo.callback != null) {
                    AvatarData avatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData();
                    m_paramsInfo.callback(avatarData);
                }
            });
        }

        /// <summary>
        /// シーケンススキップ（ホーム画面）
        /// </summary>
        private void GotoHomeSequence() {
            // Unlike the popup, which is added on top, the home screen replaces the current
            // sequence through Change after the fade-out finishes.
            StartFadeOut(
                () => {
                    BomGameEngine bomGameEngine = BomGameEngine.GetInstance();
                    bomGameEngine.GetSequenceManager().Change(new HomeSequence());
                }
            );
        }


        /// <summary>
        /// キャラクター詳細ページ表示
        /// </summary>
        private void GotoCharacterDetailPopupSequence(int avatarId = 0, Action<int> changeCallback = null, Action cancelCallback = null) {
            // Only the change callback is used by this screen; avatarId defaults to 0 when none is
            // given.
            CharacterDetailPopupSequence.ParamsInfo paramsInfo = new CharacterDetailPopupSequence.ParamsInfo();
            paramsInfo.avatarId = avatarId;
            paramsInfo.changeCallback = changeCallback;
            paramsInfo.cancelCallback = cancelCallback;
            BomGameEngine.GetInstance().GetSequenceManager().Add(new CharacterDetailPopupSequence(paramsInfo));
        }

        /// <summary>
        /// キャラクターボタンのリスナ
        /// </summary>
        private void OnButtonCharacterItem(UIEventData data) {
            // Ignores events from senders that are not character items in the current map.
            if (!m_characterItemMap.ContainsKey(data.sender)) {
                return;
            }

            AvatarData selectedAvatarData = m_characterItemMap[data.sender];
            // Undiscovered items are already made non-interactable at load time; this check is a
            // second guard against opening their details.
            if (!selectedAvatarData.isDiscovered) {
                return;
            }

            // No cancel callback is passed, so closing the popup without a change leaves this
            // screen as it is.
            GotoCharacterDetailPopupSequence(selectedAvatarData.avatarId, OnChangeAvatar);
            OnUpdateSceneUI();
        }

        private void OnButtonDiscovered(UIEventData data) {
            this.m_isDiscoveredOnly = true;
            OnUpdateSceneUI();
        }

        private void OnButtonAll(UIEventData data) {
            this.m_isDiscoveredOnly = false;
            OnUpdateSceneUI();
        }


        public override void OnEscape() {
            // Escape and the Back button do nothing while the UI controller reports everything
            // locked.
            if (m_uiController.IsLockedAll()) return;
            GotoLastSequence();
        }

        /// <summary>
        /// 戻るボタンのリスナ
        /// </summary>
        private void OnButtonBack(UIEventData data) { OnEscape(); }


        /// <summary>
        /// アバター変更リスナ
        /// </summary>
        private void OnChangeAvatar(int avatarId) {
            UIComponent targetItem = null;
            // The loop does not break, so if several items share an avatarId, the last one wins.
            foreach (KeyValuePair<UIComponent, AvatarData> pair in m_characterItemMap) {
                if (pair.Value.avatarId == avatarId) {
                    targetItem = pair.Key;
                }
            }

            if (targetItem != null) {
                // The map entry is replaced with the AvatarData now held in server data, so later
                // refreshes use its updated fields. ToList takes a snapshot of the values before
                // the loop runs.
                foreach (AvatarData avatarData in BomGameEngine.GetCommonWork().ServerData.userAvatarData.avatarList.Values.ToList<AvatarData>()) {
                    if (avatarData.avatarId == avatarId) {
                        m_characterItemMap[targetItem] = avatarData;
                    }
                }
            }

            OnUpdateSceneUI();

            // With auto-close, the change ends the screen; otherwise the list stays open and
            // scrolls to the changed avatar.
            if (m_paramsInfo.isAutoClose) {
                GotoLastSequence();
            } else {
                AutoScroll(avatarId);
            }
        }
        private bool Task_LoadCharacters(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
            ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
            UserAvatarData userAvatarData = serverData.userAvatarData;
            string componentItemPath = BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.CharacterSelect.Item");

            // Old items are removed and the map is recreated, so rebuilding never leaves stale
            // buttons as keys.
            this.m_scrollContainer.RemoveChildren();
            this.m_characterItemMap = new Dictionary<UIComponent, AvatarData>();
            foreach (AvatarData avatarData in userAvatarData.avatarList.Values) {
                UIComponent uiComponent = m_uiController.Instantiate(componentItemPath, m_scrollContainer.gameObject);
                UIComponent uiComponentCharacter = uiComponent.GetUIComponent("image.Character");
                UIComponent uiComponentLevel = uiComponent.GetUIComponent("text.Level");
                UIComponent uiComponentRankLv = uiComponent.GetUIComponent("slider.Rank.Lv");

                // The scale is reset after the item is instantiated under the container, so each
                // item appears at its prefab size.
                uiComponent.GetRectTransform().localScale = Vector3.one;

                uiComponentCharacter.SetImage(avatarData.GetAvatarCatalogueAssetData(true).avatarImage);
                uiComponentLevel.SetFormatText("lang:format.AvatarLevel", avatarData.level);
                uiComponentLevel.SetVisibility(avatarData.isDiscovered);
                uiComponent.AddDecideEventListener(OnButtonCharacterItem);
                // Undiscovered avatars get a non-interactable button, a hidden level text and a
                // black-tinted image.
                uiComponent.SetComponentInteractable(avatarData.isDiscovered);
                uiComponentRankLv.SetVisibility(false);

                if (!avatarData.isDiscovered) {
                    Image image = uiComponentCharacter.GetImage();
                    if (image != null) {
                        image.color = Color.black;
                    }
                    uiComponentRankLv.SetVisibility(false);
                }

                this.m_characterItemMap[uiComponent] = avatarData;
            }

            return true;
        }


        /// <summary>
        /// 超火力の読み込み
        /// </summary>
        /// <param name="tThis"></param>
        /// <param name="nExecNum"></param>
        /// <param name="fExecSec"></param>
        /// <param name="tParam"></param>
        /// <returns></returns>
        private bool Task_LoadResources(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
            // UI作成
            BomUIController uiController = BomGameEngine.GetInstance().GetUIController();

            // Loads the super bomb sprites through the UI controller as a separate loading step.
            uiController.LoadSuperBombSprites();

            return true;
        }

        /// <summary>
        /// シーンの更新
        /// </summary>
        /// <param name="tThis"></param>
        /// <param name="nExecNum"></param>
        /// <param name="fExecSec"></param>
        /// <param name="tParam"></param>
        /// <returns></returns>
        private bool Task_UpdateScene(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
            // The flag is set before the refresh; otherwise OnUpdateSceneUI would return early and
            // leave the list unfiltered.
            this.m_isSceneReady = true;

            OnUpdateSceneUI();

            // The timer listener is registered only here, after the map exists, and OnTerminate
            // removes it.
            m_uiController.AddTimerListener(this.UpdatePeriodicUI);

            // Scrolls the list so the user's current avatar is in view once the screen is ready.
            this.AutoScroll(BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData().avatarId);

            return true;
        }

        #endregion
    }
}
