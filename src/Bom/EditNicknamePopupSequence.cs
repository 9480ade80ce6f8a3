/*
 * Runs a popup for setting the nickname. OnInitialize reads the optional ParamsInfo, builds the
 * popup, fills the input with the stored nickname and shows it. OK trims the input: empty text
 * opens a message popup, unchanged text closes without a request, and anything else sends
 * RegistNickname. While that request is pending, m_isConnecting blocks escape and repeated OK
 * presses. On success the profile nickname is updated and the popup closes with true; on error an
 * error popup opens and this popup stays. Every close hides the popup, removes the sequence and
 * then calls _onClose.
 */
using System;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ニックネームを登録・変更するポップアップシーケンス
    /// </summary>
    public class EditNicknamePopupSequence : BomSequenceBase
    {
        public class ParamsInfo
        {
            /// <summary>閉じたときのコールバック (変更したか, ニックネーム)</summary>
            public Action<bool, string> _onClose;
        }

        private BomUIController m_uiController;
        private ParamsInfo m_paramsInfo;

        private UICanvas m_popupUI;
        private UIComponent m_inputNickname;
        private UIComponent m_buttonOk;
        private UIComponent m_buttonCancel;

        private bool m_isConnecting;

        public EditNicknamePopupSequence() : base(null)
        {
        }

        public EditNicknamePopupSequence(ParamsInfo tParam) : base(tParam)
        {
        }

        public override void OnInitialize(Sequence tPreSeq)
        {
            m_uiController = BomGameEngine.GetInstance().GetUIController();
            // A missing or mistyped parameter becomes an empty ParamsInfo, so _onClose is simply
            // null and is never called.
            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            base.OnInitialize(tPreSeq);

            m_popupUI = InstantiateSceneUI("UI.EditNicknamePopup");
            m_inputNickname = m_popupUI.GetUIComponent("input.Nickname");
            m_buttonOk = m_popupUI.GetUIComponent("button.Ok");
            m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");

            m_buttonOk.AddDecideEventListener(OnButtonOk);
            m_buttonCancel.AddDecideEventListener(OnButtonCancel);

            // 今のニックネーム
            m_inputNickname.SetInputText(BomGameEngine.GetCommonWork().ServerData.userProfileData.nickname);

            OnUpdateSceneUI();

            m_popupUI.Appear();
        }

        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            m_popupUI.UpdateUI();
        }

        public override void OnEscape()
        {
            // Escape and Cancel are ignored while all UI is locked or a request is pending.
            if (m_uiController.IsLockedAll() || m_isConnecting)
            {
                return;
            }

            // Cancelling reports no change and returns the stored nickname.
            EndSequence(false, BomGameEngine.GetCommonWork().ServerData.userProfileData.nickname);
        }

        private void EndSequence(bool isChanged, string nickname)
        {
            m_popupUI.Disappear(() =>
            {
                // The sequence is removed only after the hide animation finishes. The close
                // callback runs after removal.
                BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
                if (m_paramsInfo._onClose != null)
                {
                    m_paramsInfo._onClose(isChanged, nickname);
                }
            });
        }

        private void OnButtonOk(UIEventData data)
        {
            if (m_isConnecting)
            {
                return;
            }

            string nickname = m_inputNickname.GetInputText();
            // For example, "  Bom " becomes "Bom". Null input becomes an empty string, so it takes
            // the empty-name path.
            nickname = (nickname != null) ? nickname.Trim() : string.Empty;
            if (string.IsNullOrEmpty(nickname))
            {
                PopupSequence.OpenOkPopup("lang:EditNicknamePopup.text.Empty", null, null, (canvas) =>
                {
                    // Places the message popup in front of this popup.
                    canvas.FrontOf(m_popupUI, 5);
                });
                return;
            }

            // 変わっていなければそのまま閉じる
            if (nickname == BomGameEngine.GetCommonWork().ServerData.userProfileData.nickname)
            {
                EndSequence(false, nickname);
                return;
            }

            RequestChangeNickname(nickname);
        }

        private void OnButtonCancel(UIEventData data)
        {
            OnEscape();
        }

        /// <summary>ニックネームの登録リクエストを送る</summary>
        private void RequestChangeNickname(string nickname)
        {
            m_isConnecting = true;
            // The connecting indicator stays up while the lambda returns true, which is until the
            // response callback clears the flag.
            m_uiController.StartConnecting(() => m_isConnecting);

            BomWebApi.Request<ChangeNickname>("RegistNickname", OnRequestChangeNicknameEnd, "nickname", nickname);
        }

        /// <summary>ニックネームの登録リクエストの完了コールバック</summary>
        private void OnRequestChangeNicknameEnd(BomWebApiError err, ChangeNickname data)
        {
            // The flag is cleared before the error check, so after a failure OK and escape work
            // again.
            m_isConnecting = false;

            if (err != null)
            {
                PopupSequence.OpenErrorPopup(err);
                return;
            }

            UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
            // The nickname returned by the server is stored and reported, rather than the text
            // that was typed.
            userProfileData.nickname = data.nickname;

            EndSequence(true, data.nickname);
        }
    }
}
