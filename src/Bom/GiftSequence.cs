/*
 * Shows the player's pending gifts and lets them accept one or all. OnInitialize subscribes
 * OnUpdateSceneUI to giftListData and requests gift.GetData behind a connecting indicator;
 * OnTerminate removes that subscription. Each redraw rebuilds the rows from giftListData. Each
 * row's receive button, like receive-all, first checks item caps with IsItemLimit and may confirm
 * through OpenLimitPopup before GiftReceive sends gift.Accept. The accept callback then walks the
 * accepted avatars one popup at a time through OpenAvatarGetPopup and ends with a completion
 * popup.
 */
using UnityEngine;
using LORBERIA;
using System;
using System.Collections.Generic;

namespace Bom
{
	///<summary>
    /// プレゼントシーケンス
    ///</summary>
    public class GiftSequence : BomSequenceBase
    {

        /// <summary>
        /// Count at which the pending number turns red; it is also formatted into the notice text.
        /// </summary>
        private const int MAX_HISTORY = 99;

        private BomUIController m_uiController;

        private LORBERIA.UICanvas m_GiftUI;
        private LORBERIA.UIComponent m_scrollArea;
        private LORBERIA.UIComponent m_buttonBack;
        private LORBERIA.UIComponent m_buttonHistory;
        private LORBERIA.UIComponent m_buttonReceiveAll;

        private LORBERIA.UIComponent m_textCurrentNum;
        private LORBERIA.UIComponent m_textNotice;
        private LORBERIA.UIComponent m_ItemList;
        private LORBERIA.UIComponent m_panleNoGift;

        /// <summary>
        /// Returned by the predicate given to StartConnecting; it is set true before each request
        /// and false in each callback, including on error.
        /// </summary>
        private bool isConnecting = true;

        public GiftSequence() : base(null) {}

		public override void OnInitialize( LORBERIA.Sequence tPreSeq )
		{
			base.OnInitialize( tPreSeq );

            BomGameEngine engine = BomGameEngine.GetInstance();

            //UIコントローラ初期化
            m_uiController = engine.GetUIController();

            //UI初期化
            m_GiftUI         = InstantiateSceneUI("UI.Gift");
            m_scrollArea     = m_GiftUI.GetUIComponent("scrollArea"    );
            m_buttonBack     = m_GiftUI.GetUIComponent("button.back"   );
            m_buttonHistory  = m_GiftUI.GetUIComponent("button.history");
            m_buttonReceiveAll = m_GiftUI.GetUIComponent("button.receive_all");
            m_panleNoGift    = m_GiftUI.GetUIComponent("panel.no_gift" );
            m_textCurrentNum = m_GiftUI.GetUIComponent("text.current_num" );
            m_textNotice     = m_GiftUI.GetUIComponent("text.notice" );
            m_ItemList       = m_GiftUI.GetUIComponent("ItemList");

            m_textCurrentNum.SetText(string.Empty);

            SetSceneScrollComponent( m_scrollArea );

            m_buttonBack       .AddDecideEventListener( OnButtonBack);
            m_buttonHistory    .AddDecideEventListener( OnButtonHistory );
            m_buttonReceiveAll .AddDecideEventListener( OnButtonReceiveAll );

            // Each update of giftListData calls OnUpdateSceneUI; OnTerminate removes the same
            // handler, so registration and removal stay paired.
            BomGameEngine.GetCommonWork().ServerData.giftListData.AddUpdateListener(OnUpdateSceneUI);

            isConnecting = true;
            m_uiController.StartConnecting(()=>{
                return isConnecting;
            });

            // The callback only handles errors; rows are drawn by OnUpdateSceneUI through the
            // listener above.
            BomWebApi.Request("gift.GetData", OnRequestGiftGetDataEnd);

            //フェードイン開始
            StartScene();
        }

        /// <summary>
        /// 各フレーム更新
        /// </summary>
        public override void OnUpdate()
        {
        }

        /// <summary>
        /// シーケンス終了
        /// </summary>
        public override void OnTerminate()
        {
            BomGameEngine.GetCommonWork().ServerData.giftListData.RemoveUpdateListener(OnUpdateSceneUI);

            base.OnTerminate();
        }

        /// <summary>
        /// UI更新
        /// </summary>
        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            m_uiController.EnableUserStatus();

            m_textNotice.SetFormatValue(MAX_HISTORY);

            GiftListData giftList = BomGameEngine.GetCommonWork().ServerData.giftListData;
            int giftNum = giftList.giftList.Count;

            m_textCurrentNum.SetText( giftNum + string.Empty );
            // At 99 or more pending gifts the count is drawn red; below that, it is dark grey.
            if (giftNum >= MAX_HISTORY)
            {
                m_textCurrentNum.SetTextColor(new Color32(255, 50, 69, 255));
            }
            else
            {
                m_textCurrentNum.SetTextColor(new Color32(50, 50, 50, 255));
            }
                
            m_panleNoGift.SetVisibility( giftNum <= 0 );

            // Receive-all is disabled when the list is empty, and OnButtonReceiveAll checks the
            // count again.
            m_buttonReceiveAll.SetButtonEnable(giftNum > 0);

            // Rows are removed before rebuilding, so each list update redraws every pending gift.
            m_ItemList.RemoveChildren();

            foreach (var item in giftList.giftList)
            {
                AddGiftData(item);
            }
        }

        void AddGiftData( GiftListData.GiftData data)
        {
            var assetData = GiftAssetData.GetAsset(data.ItemID);

            if (assetData == null)
            {
                return;
            }

            // Itemを表示
            string path = BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.Gift.ButtonItem");
            UIComponent item = m_uiController.Instantiate( path, m_ItemList.gameObject );
            item.transform.localScale = Vector3.one;

            // item icon
            UIComponent icon = item.GetUIComponent("image.itemIcon");
            if (icon != null)
            {
                icon.SetImage(assetData.itemImage);
            }

            // ItemName
            UIComponent ItemName = item.GetUIComponent("text.ItemName");
            var name = UIController.GetLang(assetData.itemName);
            // Unlike the history screen, an avatar that is not found in the player's list still
            // gets a fixed parenthesized label after the name.
            if (data.ItemID == BomType.GIFT.ItemID.AVATAR)
            {
                AvatarData avatar;
                if (BomGameEngine.GetCommonWork().ServerData.userAvatarData.avatarList.TryGetValue(data.detailId, out avatar))
                {
                    name = name + "(" + avatar.name + ")" ;
                }
                else
                {
                    name += "(不明)";
                }
            }
            if (data.amount > 1)
            {
                name = name + " " + data.amount + UIController.GetLang(assetData.itemUnit);
            }
            ItemName.SetText(name);

            // Description
            UIComponent desc = item.GetUIComponent("text.description");
            desc.SetText(data.description);

            UIComponent remain = item.GetUIComponent("text.remaining");

            // 期限はあったら表示する
            if ( data.expire == BomWebApi.FromUnixTime(0))
            {
                remain.SetVisibility(false);
            }
            else
            {
                remain.SetVisibility(true);
                TimeSpan val = data.expire - GameTime.Now;
                // Only the largest non-zero unit is shown: 1 day 5 hours gives the day format with
                // 1, and 0 days 3 hours 20 minutes gives the hour format with 3.
                if (val.Days > 0)
                {
                    remain.SetFormatValue(string.Format(UIController.GetLang("lang:shortDateString.d"), val.Days));
                }
                else if (val.Hours > 0)
                {
                    remain.SetFormatValue(string.Format(UIController.GetLang("lang:shortDateString.h"), val.Hours));
                }
                else if (val.Minutes > 0)
                {
                    remain.SetFormatValue(string.Format(UIController.GetLang("lang:shortDateString.m"), val.Minutes));
                }
                else if (val.Seconds > 0)
                {
                    remain.SetFormatValue(string.Format(UIController.GetLang("lang:shortDateString.s"), val.Seconds));
                }
                else if (val.Milliseconds > 0)
                {
                    remain.SetFormatValue(string.Format(UIController.GetLang("lang:shortDateString.ms"), val.Milliseconds));
                }
            }


            UIComponent userButton = item.GetUIComponent("button.receive");
            userButton.AddDecideClickEventListener((UIEventData eventData) =>
            {
                // Over the cap, this gift goes through the limit popup and is accepted only if
                // confirmed; otherwise it is accepted at once.
                if (IsItemLimit(data.ItemID, data.amount))
                {
                    OpenLimitPopup(new List<GiftListData.GiftData>() { data }, () =>
                    {
                        GiftReceive(data.giftId);
                    });
                }
                else
                {
                    GiftReceive(data.giftId);
                }

            }, 0.5f, 1.0f);
        }

        /// <summary>
        /// True when accepting addNum would exceed the cap: with a limit of 10 and 8 owned, 3 more
        /// gives 11 and returns true, while 2 more gives exactly 10 and returns false.
        /// </summary>
        private bool IsItemLimit(BomType.GIFT.ItemID itemID, int addNum)
        {
            int limit = BomUIComponent.GetItemMaxNum(itemID);
            int now = BomUIComponent.GetItemNum(itemID);
            return limit < (now + addNum);
        }

        private void GiftReceive( int giftId )
        {
            isConnecting = true;
            m_uiController.StartConnecting(()=>{
                return isConnecting;
            });

            BomWebApi.Request<GiftGetData>("gift.Accept", OnRequestGiftAcceptEnd, 
                "gift_id",  giftId);
        }

        private void OpenLimitPopup( List<GiftListData.GiftData> giftDatas, Action onAction)
        {
            // An empty list runs onAction at once, with no popup.
            if (giftDatas.Count <= 0)
            {
                if (onAction != null)
                {
                    onAction();
                }
                return;
            }

            // Item names are localized and deduplicated, so three over-cap gifts of two kinds
            // produce two names joined by a comma. The result goes into the localized limit
            // message, and onAction runs only on yes.
            HashSet<string> set = new HashSet<string>();
            foreach (var item in giftDatas)
            {
                var assetData = GiftAssetData.GetAsset(item.ItemID);
                set.Add(UIController.GetLang(assetData.itemName));
            }
            string itemText = string.Empty;
            bool isFirst = true;
            foreach(var item in set){

                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    itemText += ", ";
                }

                itemText += item;
            }

            string format = UIController.GetLang("lang:gift.limit");
            PopupSequence.OpenYesNoPopup(
                string.Format(format, itemText), "lang:text.check", onAction);
        }

        private void GotoHomeSequence()
        {
            StartFadeOut( ()=>{
                BomGameEngine.GetInstance().GetSequenceManager().Change( new HomeSequence() );
            });
        }

        private void GotoGiftHistorySequence()
        {
            StartFadeOut(delegate () {
                BomGameEngine.GetInstance().GetSequenceManager().Change(new GiftHistorySequence());
            });
        }

        #region Callback

        /// <summary>
        /// Success needs no handling here; on error, the popup leads home.
        /// </summary>
        private void OnRequestGiftGetDataEnd( BomWebApiError error)
        {
            isConnecting = false;
            if ( error != null ){
                PopupSequence.OpenErrorPopup(error.Message, ()=>{
                    GotoHomeSequence();
                });
                return;
            }
        }

        private void OnRequestGiftAcceptEnd( BomWebApiError error, GiftGetData giftGetData )
        {
            isConnecting = false;
            if ( error != null ){
                PopupSequence.OpenErrorPopup(error.Message, ()=>{
                    GotoHomeSequence();
                });
                return;
            }

            // Walks the accepted avatars from index 0; an empty list goes straight to the
            // completion popup.
            OpenAvatarGetPopup(giftGetData.acceptedAvatarList, 0);
        }

        /// <summary>
        /// Shows the popups one after another. Each popup's close callback calls this method with
        /// index + 1, and entries that lack the needed avatar data are skipped by calling it
        /// directly. State 2 shows a level-up popup from avatarBefore to avatarAfter; any other
        /// state shows a get-gift popup for avatarAfter. For example, three entries where the
        /// second has no avatarAfter give popups for the first and third, then completion.
        /// </summary>
        private void OpenAvatarGetPopup( List<AvatarItemData> list, int index ){

            if( index >= list.Count ){
                OnGiftAcceptEnd();
                return;
            }

            AvatarItemData data = list [index];
            if (data.avatarState != 2)
            {
                // アバターレベルアップなし
                if( data.avatarAfter == null ){
                    //次へ
                    OpenAvatarGetPopup(list, index + 1);
                    return;
                }

                AvatarPopupSequence.StartSequence( AvatarPopupSequence.Type.GetGift, data.avatarAfter, null, ( bool ok ) => {
                    OpenAvatarGetPopup(list, index + 1 );
                });
            }
            else
            {
                // アバターレベルアップあり
                if ((data.avatarAfter == null) || (data.avatarBefore == null))
                {
                    //次へ
                    OpenAvatarGetPopup(list, index + 1);
                    return;
                }

                AvatarPopupSequence.StartSequence( AvatarPopupSequence.Type.LevelUp, data.avatarAfter, data.avatarBefore, ( bool ok ) => {
                    OpenAvatarGetPopup(list, index + 1 );
                });
            }
        }

        private void OnGiftAcceptEnd()
        {
            PopupSequence.OpenOkPopup(UIController.GetLang("lang:gift.receiveComp"));
        }

        public override void OnEscape()
        {
            // Back and escape both lead home, and they are ignored while the UI is locked.
            if ( !m_uiController.IsLockedAll() )
            {
                GotoHomeSequence();
            }
        }

        private void OnButtonBack(LORBERIA.UIEventData data)
        {
            OnEscape();
        }

        private void OnButtonHistory(LORBERIA.UIEventData data)
        {
            GotoGiftHistorySequence();
        }

        private void OnButtonReceiveAll(LORBERIA.UIEventData data)
        {
            GiftListData giftList = BomGameEngine.GetCommonWork().ServerData.giftListData;
            if (giftList.giftList.Count <= 0)
            {
                // 取得できるギフトがありません
                return;
            }

            // Each gift is tested alone against the current count, so amounts of several gifts of
            // the same item are not added together.
            List<GiftListData.GiftData> limitList = new List<GiftListData.GiftData>();
            foreach (var item in giftList.giftList)
            {
                if (IsItemLimit(item.ItemID, item.amount))
                {
                    limitList.Add(item);
                }
            }
            
            // If any gift is over its cap, the limit popup replaces the normal confirmation.
            // Either way, confirming calls GiftReceive with id 0 rather than a single gift's id.
            if (limitList.Count > 0)
            {
                OpenLimitPopup(limitList, () =>
                    {
                        GiftReceive(0);
                    });
                return;
            }
            
            PopupSequence.OpenYesNoPopup(UIController.GetLang( "lang:GiftPopup.Text.CheckReceiveAll" ), UIController.GetLang( "lang:text.check" ), () =>
            {
                GiftReceive(0);
            });
        }
        #endregion
    }
}
