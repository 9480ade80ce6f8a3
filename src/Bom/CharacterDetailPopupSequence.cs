/*
 * Shows a popup describing one avatar and lets the player switch to it. OnInitialize resolves the
 * avatar (the given id, or the current one when the id is 0), builds the UI, binds the buttons and
 * registers a timer listener that refreshes the rental time; OnTerminate removes that listener.
 * Choosing an expired avatar goes through the expire popup first; otherwise a choose request is
 * sent. Closing plays the disappear animation, removes the sequence, then fires the change or
 * cancel callback.
 */
using System;

using LORBERIA;


namespace Bom {
    /// <summary>
    /// キャラクター詳細ポップアップ（このキャラクターを使う）
    /// </summary>
    public class CharacterDetailPopupSequence : BomSequenceBase {

        #region 外部からのパラメータ定義
        /// <summary>
        /// Every field is optional; a missing ParamsInfo is replaced with a default one.
        /// </summary>
        public class ParamsInfo {
            public int avatarId;                // 0 なら使用中のアバター
            public Action<int> changeCallback;  // 使うアバターを変えたとき
            public Action cancelCallback;       // 変えずに閉じたとき
        }
        #endregion


        #region フィールド
        private ParamsInfo m_paramsInfo;
        private AvatarData m_avatarData;

        private BomUIController m_uiController;
        private UICanvas m_popupUI;
        private UIComponent m_imageCharacter;
        private UIComponent m_textName;
        private UIComponent m_textLevel;
        private UIComponent m_textDescription;
        private UIComponent m_textSkillDescription;
        private UIComponent m_textRemainTimes;
        private UIComponent m_objectSelected;
        private UIComponent m_buttonChange;
        private UIComponent m_buttonClose;
        #endregion

        #region コンストラクタ、デストラクタ
        public CharacterDetailPopupSequence() : base(null) { }

        public CharacterDetailPopupSequence(ParamsInfo tParam) : base(tParam) { }
        #endregion

        #region シーケンスメソッドのオーバーライド
        /// <summary>
        /// このシーケンスの初期化
        /// </summary>
        public override void OnInitialize(Sequence tPreSeq) {
            m_paramsInfo = GetParam() as ParamsInfo;
            // With no parameter, avatarId is 0, so the current avatar is shown and both callbacks
            // stay null.
            if (m_paramsInfo == null) m_paramsInfo = new ParamsInfo();

            base.OnInitialize(tPreSeq);

            m_uiController = BomGameEngine.GetInstance().GetUIController();

            UserAvatarData userAvatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData;
            // m_avatarData can be null; OnUpdateSceneUI and UpdatePeriodicUI check for that.
            m_avatarData = (m_paramsInfo.avatarId != 0) ? userAvatarData.GetAvatarData(m_paramsInfo.avatarId) : userAvatarData.GetCurrentAvatarData();

            m_popupUI = InstantiateSceneUI("UI.CharacterDetailPopup");
            m_imageCharacter = m_popupUI.GetUIComponent("image.Character");
            m_textName = m_popupUI.GetUIComponent("text.Name");
            m_textLevel = m_popupUI.GetUIComponent("text.Level");
            m_textDescription = m_popupUI.GetUIComponent("text.Description");
            m_textSkillDescription = m_popupUI.GetUIComponent("text.SkillDescription");
            m_textRemainTimes = m_popupUI.GetUIComponent("text.RemainTimes");
            m_objectSelected = m_popupUI.GetUIComponent("object.Selected");
            m_buttonChange = m_popupUI.GetUIComponent("button.Change");
            m_buttonClose = m_popupUI.GetUIComponent("button.Close");

            // OnButtonChange uses m_avatarData without a null check; the button is hidden whenever
            // the avatar is null.
            m_buttonChange.AddDecideEventListener(OnButtonChange);
            m_buttonClose.AddDecideEventListener(OnButtonClose);

            // The same method group is removed in OnTerminate, so the pair stays matched.
            m_uiController.AddTimerListener(UpdatePeriodicUI);

            // Filled before Appear, so the popup shows data from its first frame.
            OnUpdateSceneUI();

            m_popupUI.Appear();
        }

        /// <summary>
        /// このシーケンスの開放
        /// </summary>
        public override void OnTerminate() {
            base.OnTerminate();

            m_uiController.RemoveTimerListener(UpdatePeriodicUI);
        }

        /// <summary>
        /// このページに関するUIの更新
        /// </summary>
        public override void OnUpdateSceneUI() {
            base.OnUpdateSceneUI();

            m_popupUI.UpdateUI();

            // Without an avatar, only the change button is hidden and the other fields keep their
            // layout contents.
            if (m_avatarData == null) {
                m_buttonChange.SetVisibility(false);
                return;
            }

            AvatarData currentAvatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetCurrentAvatarData();
            // Compares ids. For example, if the current avatar is 12 and this popup shows 12, the
            // selected marker appears and the change button is hidden.
            bool isSelected = (currentAvatarData != null && currentAvatarData.avatarId == m_avatarData.avatarId);

            m_imageCharacter.SetImage(m_avatarData.GetAvatarCatalogueAssetData(true).largeAvatarImage);
            m_textName.SetText(m_avatarData.name);
            m_textLevel.SetFormatText("lang:format.AvatarLevel", m_avatarData.level);
            m_textDescription.SetText(m_avatarData.description);
            m_textSkillDescription.SetText(m_avatarData.skillDescription);
            m_objectSelected.SetVisibility(isSelected);
            m_buttonChange.SetVisibility(!isSelected);

            UpdatePeriodicUI();
        }

        public override void OnEscape() {
            // Back input is ignored while the UI controller reports everything locked.
            if (m_uiController.IsLockedAll()) return;
            EndSequence(false);
        }
        #endregion

        /// <summary>
        /// 定期的に更新するUI（レンタルの残り時間）
        /// </summary>
        private void UpdatePeriodicUI() {
            if (m_avatarData == null) {
                return;
            }

            m_textRemainTimes.SetText(m_avatarData.GetRentalRemainTimeString(true));
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        private void EndSequence(bool isChanged) {
            // The callbacks fire only after the disappear animation ends and the sequence is
            // removed from the manager.
            m_popupUI.Disappear(() => {
                BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
                if (isChanged) {
                    if (m_paramsInfo.changeCallback != null) {
                        // Passes the id of the avatar this popup shows.
                        m_paramsInfo.changeCallback(m_avatarData.avatarId);
                    }
                } else {
                    if (m_paramsInfo.cancelCallback != null) {
                        m_paramsInfo.cancelCallback();
                    }
                }
            });
        }

        /// <summary>
        /// 「このキャラを使う」ボタンのリスナ
        /// </summary>
        private void OnButtonChange(UIEventData data) {
            // レンタル切れは延長してから使う
            if (m_avatarData.IsExpired()) {
                // Only a successful result closes the popup as changed; on failure it stays open.
                AvatarPopupSequence.StartSequence(AvatarPopupSequence.Type.Expire, m_avatarData, null, (isSuccess) => {
                    if (isSuccess) {
                        EndSequence(true);
                    }
                }, m_popupUI);
                return;
            }

            // Choose type 0 means plain selection. On failure, RequestChoose has already shown the
            // error popup and this popup stays open.
            BomGameEngine.GetInstance().GetWebApiController().RequestChoose(m_avatarData.avatarId, 0, (isSuccess) => {
                if (isSuccess) {
                    EndSequence(true);
                }
            });
        }

        /// <summary>
        /// 閉じるボタンのリスナ
        /// </summary>
        private void OnButtonClose(UIEventData data) { OnEscape(); }
    }
}
