/*
 * Shows a friend-match room's passphrase so the player can pass it on, then moves to the match,
 * back to preparation, or home. ChangeSequence packs the room and preparation data into a
 * ParamsInfo, OnInitialize reads it back through GetParam, and every later handler reads the room
 * from it. When GetNicoManger reports publishing, the passphrase is masked on screen and can only
 * be seen as a toast; otherwise it is shown and the share button appears. Copying queues a short
 * colour task that OnUpdate drives each frame through m_taskManager.
 */
using UnityEngine;
using LORBERIA;
using Jp.Garvetra.Unity;

namespace Bom
{
    public class FriendMatchingShareRoomNoSequence : BomSequenceBase {

        /// <summary>
        /// Carries the arguments from ChangeSequence to OnInitialize; roomData supplies the
        /// passphrase and owner flag, and prepareInfo is handed on unchanged when leaving for
        /// preparation or the match.
        /// </summary>
        public class ParamsInfo
        {
            public RoomData roomData;
            public FriendMatchingPreparationSequence.PrepareInfo prepareInfo;
        }

        private ParamsInfo m_paramsInfo;
        private BomUIController m_uiController;

        private LORBERIA.UICanvas m_prepareUI;
        private LORBERIA.UIComponent m_inputField;
        private LORBERIA.UIComponent m_textRoomNo;
        private LORBERIA.UIComponent m_buttonShare;
        private LORBERIA.UIComponent m_buttonOk;
        private LORBERIA.UIComponent m_buttonBack;
        private LORBERIA.UIComponent m_buttonCopy;
        private LORBERIA.UIComponent m_buttonShowPW;

        /// <summary>
        /// Task channels for m_taskManager; MAX_NUM is the channel count, so OnUpdate runs channel
        /// 0 (SYSTEM) only.
        /// </summary>
        private enum TASK_TYPE {
            SYSTEM,
            MAX_NUM,
        }
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        /// <summary>
        /// Seconds the copy highlight takes to go from yellow toward white in
        /// Task_PasteChangeColor.
        /// </summary>
        private readonly float MaxTime = 0.8f;

        public FriendMatchingShareRoomNoSequence() : base(null) { }
		public FriendMatchingShareRoomNoSequence(object tParam) : base(tParam) { }

        /// <summary>
        /// Entry point for other sequences: switches the sequence manager to a new instance of this
        /// screen carrying the given room and preparation data.
        /// </summary>
        public static void ChangeSequence(RoomData roomData, FriendMatchingPreparationSequence.PrepareInfo prepareInfo)
        {
            var paramsInfo = new ParamsInfo(){
                roomData = roomData,
                prepareInfo = prepareInfo,
            };
            BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingShareRoomNoSequence(paramsInfo));
        }

        public override void OnInitialize(LORBERIA.Sequence tPreSeq)
        {
            BomGameEngine engine = BomGameEngine.GetInstance();

            //パラメータ取得
            m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

            //セクエンス初期化
            base.OnInitialize(tPreSeq);

            //UIコントローラ初期化
            m_uiController = engine.GetUIController();

            //UI初期化
            m_prepareUI         = InstantiateSceneUI("UI.FMatchingShareRoomNo");
            m_inputField        = m_prepareUI.GetUIComponent("InputField");
            m_textRoomNo        = m_prepareUI.GetUIComponent("text.RoomNo");
            m_buttonShare       = m_prepareUI.GetUIComponent("button.share");
            m_buttonOk          = m_prepareUI.GetUIComponent("button.Ok");
            m_buttonBack        = m_prepareUI.GetUIComponent("button.back");
            m_buttonCopy        = m_prepareUI.GetUIComponent("button.Copy");
            m_buttonShowPW      = m_prepareUI.GetUIComponent("button.ShowPassword");

            // The share button stays inert for the first second after the screen opens, and the
            // delayed callback re-enables it.
            m_buttonShare.SetButtonInteractive(false);
            Invoke(1.0f, ()=>{
                m_buttonShare.SetButtonInteractive(true);
            });

            m_buttonBack       .AddDecideEventListener( OnButtonBack );
            m_buttonOk         .AddDecideEventListener( OnButtonOk );
            m_buttonShare      .AddDecideEventListener( OnButtonShare);
            m_buttonShowPW     .AddDecideEventListener( OnButtonShowPassWord);
            // Copy is the only button registered with explicit timing arguments, passing
            // DEFAULT_BLIND_TIME.
            m_buttonCopy       .AddDecideEventListener( OnButtonCopy,0.0f, DEFAULT_BLIND_TIME);

            m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

            //最初のUI更新
            OnUpdateSceneUI();

            //フェードイン開始
            StartScene(()=>{
                //フェードイン中にやりたいので、UIの更新をここでもします
                OnUpdateSceneUI();
            });
        }

        public override void OnUpdate()
        {
            // Executes every task channel below MAX_NUM each frame; with the current enum that is
            // one pass for SYSTEM, which drives the copy highlight.
            for ( int i = 0, max = (int)TASK_TYPE.MAX_NUM ; i < max ; ++i )
            {
                m_taskManager.Execute(i);
            }
        }

        public override void OnTerminate() {
            base.OnTerminate();
        }

        /// <summary>
        /// UI更新
        /// </summary>
        public override void OnUpdateSceneUI() {
            base.OnUpdateSceneUI();

            m_uiController.EnableBg();
            m_uiController.EnableUserStatus();

            // While publishing, the real passphrase never reaches the text field: a mask is shown,
            // and the show-password button is offered instead of share.
            if (!BomGameEngine.GetInstance().GetNicoManger().IsPublishing() ){
                m_buttonShare    .SetVisibility(true);
                m_buttonShowPW   .SetVisibility(false);
                m_textRoomNo     .SetText( m_paramsInfo.roomData.passPhrase);
            }else{
                m_textRoomNo     .SetText( "*****" );
                m_buttonShare    .SetVisibility(false);
                m_buttonShowPW   .SetVisibility(true );
            }
        }

        private void GotoHomeSequence()
        {
            StartFadeOut(()=>{
                BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
            });
        }

        private void GotoFriendMatchingPreparationSequence()
        {
            StartFadeOut(()=>{
                FriendMatchingPreparationSequence.ChangeSequence(
                    m_paramsInfo.prepareInfo
                );
            });
        }

        private void GotoFriendMatchingSequence()
        {
            StartBlind(()=>{
                // Any non-zero areYouOwner marks this player as the room's maker for the match
                // sequence.
                bool isMaker = (m_paramsInfo.roomData.areYouOwner != 0);
                FriendMatchingSequence.ChangeSequence(
                    isMaker,
                    m_paramsInfo.roomData,
                    m_paramsInfo.prepareInfo
                );
            },-1);
        }

        public override void OnEscape()
        {
            // Back and the escape key both ask the server to clear the friend room first; the move
            // to preparation happens only in that request's callback. Nothing happens while the UI
            // is locked.
            if ( !m_uiController.IsLockedAll() )
            {
                BomGameEngine.GetInstance().GetWebApiController().RequestClearFriendRoom(GotoFriendMatchingPreparationSequence);
            }
        }

        #region コールバック
        /// <summary>
        /// 戻るボタン
        /// </summary>
        protected void OnButtonBack( UIEventData data )
        {
            OnEscape();
        }

        private void OnButtonOk( UIEventData data )
        {
            GotoFriendMatchingSequence();
        }

        private void OnButtonShare( UIEventData data )
        {
            // Confirming the yes/no popup shares a localized message through BomSocial, and
            // declining does nothing; the popup's canvas is placed in front of this screen's
            // canvas.
            PopupSequence.OpenYesNoPopup( UIController.GetLang("lang:share.messageRoomCode"),UIController.GetLang("lang:share.title"),()=>{
                BomSocial.SNSShare( UIController.GetLang("lang:share.friends.matching") );
            }, null,( UICanvas canvas)=>{
                canvas.FrontOf(m_prepareUI,5);
            } );
        }

        private void OnButtonShowPassWord( UIEventData data )
        {
            // Lets a publishing player see the passphrase as a toast without it being drawn in the
            // screen's text.
            NativeUtils.Toast( m_paramsInfo.roomData.passPhrase, true );
        }

        private void OnButtonCopy( UIEventData data )
        {
            // Copies the passphrase, starts the input-field highlight, and confirms with a popup;
            // each press queues another highlight task.
            NativeUtils.SetClipBoard( m_paramsInfo.roomData.passPhrase );

            m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_PasteChangeColor));

            PopupSequence.OpenOkPopup(UIController.GetLang("lang:copy.message"),null,null,( UICanvas canvas)=>{
                canvas.FrontOf(m_prepareUI,5);
            });
        }
        #endregion

        /// <summary>
        /// Sets the input field colour from yellow toward white: at fExecSec 0.4 the factor is 0.4
        /// / 0.8 = 0.5, halfway. Returns false while fExecSec is under MaxTime, and true once it is
        /// reached, without setting a colour on that call.
        /// </summary>
        private bool Task_PasteChangeColor( TaskManager.ID tThis
            ,int nExecNum
            ,float fExecSec
            ,object  tParam )
        {
            if ( MaxTime > fExecSec ){
                Color col = Color.Lerp( Color.yellow, Color.white, fExecSec / MaxTime );
                m_inputField.SetImageColor( col );
                return false;
            }
            return true;
        }
    }
}
