/*
 * Shows a clickable recommend button for the AdPopup location, with a new-badge icon driven by the
 * plugin's unread count. Awake destroys the object unless the manager reports that location
 * available. When Applilink setup runs, the prefab is built, visibility is applied and an
 * unread-count request is sent; its answer arrives later in UnReadResult. A click plays a sound
 * and asks the manager to open the AdPopup location, which shows the recommend list.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    public class ADIchioshiAssetComponent : ApplilinkComponentBase
    {
        private BomGameEngine m_gameEngine;
        UIComponent m_ichioshiObject;
        UIComponent m_icon;

        /// <summary>
        /// Last unread count parsed from the plugin; stays 0 until a success reply arrives.
        /// </summary>
        int m_unreadCount = 0;

        protected override void Awake()
        {
            base.Awake();
            m_gameEngine = BomGameEngine.GetInstance();
            if (!BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().IsADAvailable(BomType.AD_LOCATION.AdPopup))
            {
                Destroy(gameObject);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnUpdateVisibility()
        {
            base.OnUpdateVisibility();

            if (m_ichioshiObject)
            {
                m_ichioshiObject.SetVisibility(IsVisibility());
            }
        }

        private void SetPrefab()
        {
            if (m_ichioshiObject != null)
            {
                Destroy(m_ichioshiObject.gameObject);
                m_ichioshiObject = null;
            }

            m_ichioshiObject = m_gameEngine.GetUIController().Instantiate(BomType.ASSET_BUNDLES.AD.GetPrefabPath("AdTitleApplilinkRecommend"), gameObject);
            // The icon starts hidden and is shown only once a positive unread count comes back.
            m_icon = m_ichioshiObject.GetUIComponent("icon.ApplilinkNew");

            m_ichioshiObject.transform.localScale = Vector3.one;
            m_icon.SetVisibility(false);
            m_ichioshiObject.AddDecideClickEventListener(OnClickButtonEvent);

            UpdateUI();
        }

        protected void UpdateUI()
        {
            OnUpdateVisibility();
            UpdateUnReadCount();
        }

        protected void UpdateUnReadCount()
        {
            string adsKey = BomType.APPLILINK.RECOMMEND_ADS[BomType.AD_LOCATION.AdPopup];
            // The reply is delivered to UnReadResult on the GameObject that has this component's
            // name.
            UnityApplilinkPlugin.GetRecommendUnreadCount(UnityApplilinkPlugin.AdModel.Sandbox, adsKey, name, "UnReadResult");
        }

        protected void OnClickButtonEvent(UIEventData data)
        {

            BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_DECIDE_01);

            BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().OpenInterstitial(
                BomType.AD_LOCATION.AdPopup,
                () => {
                },
                () => {
                }
            );
        }

        protected override void ApplilinkInitialize()
        {
            SetPrefab();
        }

        public void UnReadResult(string result)
        {
            // Example: "success=3" parses to 3 and shows the icon, and "success=0" hides it. A
            // reply without the prefix leaves the count and the icon unchanged. int.Parse throws
            // FormatException if the text after the prefix is not a number.
            if (result.StartsWith("success="))
            {
                m_unreadCount = int.Parse(result.Substring(("success=").Length));
                if (m_ichioshiObject)
                {
                    m_icon.SetVisibility(m_unreadCount > 0);
                }
            }
            else
            {
            }
        }
    }
}
