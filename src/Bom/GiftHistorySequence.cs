/*
 * Lists gifts the player has already accepted. OnInitialize raises the connecting indicator, which
 * polls isConnecting, and requests gift.GetAcceptHistory from offset 0 with a count of
 * MAX_HISTORY. OnRequestGiftHistoryEnd clears the flag, then either shows an error that leads home
 * or hands the data to UpdateUI, which rebuilds the item list row by row through AddGiftData. Back
 * and escape return to the gift screen rather than home.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	///<summary>
    /// プレゼント履歴シーケンス
    ///</summary>
    public class GiftHistorySequence : BomSequenceBase
    {
        /// <summary>
        /// Sent as the request's count and also formatted into the notice text.
        /// </summary>
        public readonly int MAX_HISTORY = 99;

        private BomUIController m_uiController;

        private LORBERIA.UICanvas m_GiftHistoryUI;
        private LORBERIA.UIComponent m_buttonBack;

        private LORBERIA.UIComponent m_textNotice;
        private LORBERIA.UIComponent m_scrollArea;
        private LORBERIA.UIComponent m_ItemList;
        private LORBERIA.UIComponent m_panleNoGift;

        /// <summary>
        /// Returned by the predicate passed to StartConnecting; the request callback sets it false
        /// on success and on error alike.
        /// </summary>
        private bool isConnecting = false;

        public GiftHistorySequence() : base(null) {}

		public override void OnInitialize( LORBERIA.Sequence tPreSeq )
		{
			base.OnInitialize( tPreSeq );

            BomGameEngine engine = BomGameEngine.GetInstance();

            //UIコントローラ初期化
            m_uiController = engine.GetUIController();

            //UI初期化
            m_GiftHistoryUI  = InstantiateSceneUI("UI.GiftHistory");
            m_buttonBack     = m_GiftHistoryUI.GetUIComponent("button.back"   );
            m_textNotice     = m_GiftHistoryUI.GetUIComponent("text.notice"   );
            m_panleNoGift    = m_GiftHistoryUI.GetUIComponent("panel.no_gift" );
            m_scrollArea     = m_GiftHistoryUI.GetUIComponent("scrollArea"    );
            m_ItemList       = m_GiftHistoryUI.GetUIComponent("ItemList");

            SetSceneScrollComponent( m_scrollArea );

            m_buttonBack     .AddDecideClickEventListener( OnButtonBack);

            isConnecting = true;

            m_uiController.StartConnecting(()=>{
                return isConnecting;
            });

            BomWebApi.Request<GiftListData>( "gift.GetAcceptHistory", OnRequestGiftHistoryEnd, 
                "offset",   0,
                "count",    MAX_HISTORY);

            //フェードイン開始
            StartScene();

            OnUpdateSceneUI();
        }

        /// <summary>
        /// 各フレーム更新
        /// </summary>
        public override void OnUpdate() {
        }

        /// <summary>
        /// シーケンス終了
        /// </summary>
        public override void OnTerminate() {
            base.OnTerminate();
        }

        /// <summary>
        /// UI更新
        /// </summary>
        public override void OnUpdateSceneUI() {
            base.OnUpdateSceneUI();

            m_uiController.EnableUserStatus();
        }

        /// <summary>
        /// Rebuilds the list from scratch, removing existing rows before adding, so repeated calls
        /// leave no duplicates. The no-gift panel follows the raw count, so gifts skipped in
        /// AddGiftData for lack of an asset still hide it.
        /// </summary>
        void UpdateUI( GiftListData data )
        {
            int giftNum = data.giftList.Count;

            m_textNotice.SetFormatValue( MAX_HISTORY );
            m_panleNoGift.SetVisibility( giftNum <= 0 );

            m_ItemList.RemoveChildren();

            foreach (var item in data.giftList)
            {
                AddGiftData(item);
            }
        }

        void AddGiftData( GiftListData.GiftData data)
        {
            // Entries whose ItemID has no GiftAssetData get no row at all.
            var assetData = GiftAssetData.GetAsset(data.ItemID);

            if (assetData == null)
            {
                return;
            }

            // Itemを表示
            string path = BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.GiftHistory.Item");
            UIComponent item = m_uiController.Instantiate( path, m_ItemList.gameObject );
            item.transform.localScale = Vector3.one;

            // item icon
            UIComponent icon = item.GetUIComponent("image.itemIcon");
            icon.SetImage(assetData.itemImage);

            // ItemName
            UIComponent ItemName = item.GetUIComponent("text.ItemName");
            var name = UIController.GetLang(assetData.itemName);
            // For avatar gifts, the avatar's name from the player's own avatar list is appended in
            // parentheses; if detailId is not found, the item name is left as is.
            if (data.ItemID == BomType.GIFT.ItemID.AVATAR)
            {
                AvatarData avatar;
                if (BomGameEngine.GetCommonWork().ServerData.userAvatarData.avatarList.TryGetValue(data.detailId, out avatar))
                {
                    name = name + "(" + avatar.name + ")";
                }
            }

            // An amount of 1 shows no count; amount 3 gives the name, a space, 3, then the
            // localized unit with no space before it.
            if (data.amount > 1)
            {
                name = name + " " + data.amount + UIController.GetLang(assetData.itemUnit);
            }
            ItemName.SetText(name);

            // Description
            string description = "<color=#888888>";
            description += data.created.ToLocalTime().ToString(UIController.GetLang("lang:text.dayFormat")) + " ";
            description += data.created.ToLocalTime().ToString(UIController.GetLang("lang:text.timeFormat"));
            description += "</color>";

            UIComponent desc = item.GetUIComponent("text.description");
            desc.SetText(data.description + description);
        }

        private void GotoHomeSequence()
        {
            StartFadeOut( ()=>{
                BomGameEngine.GetInstance().GetSequenceManager().Change( new HomeSequence() );
            });
        }

        private void GotoGiftSequence()
        {
            StartFadeOut(delegate () {
                BomGameEngine.GetInstance().GetSequenceManager().Change(new GiftSequence());
            });
        }

        #region Callback

        private void OnRequestGiftHistoryEnd( BomWebApiError error, GiftListData data)
        {
            isConnecting = false;

            // On failure, closing the popup leads to the home screen, not back to the gift screen.
            if ( error != null ){
                PopupSequence.OpenErrorPopup(error.Message, ()=>{
                    GotoHomeSequence();
                });
                return;
            }

            UpdateUI(data);
        }

        public override void OnEscape()
        {
            if ( !m_uiController.IsLockedAll() )
            {
                GotoGiftSequence();
            }
        }

        private void OnButtonBack(LORBERIA.UIEventData data)
        {
            OnEscape();
        }
        #endregion
    }
}
