/*
 * Loads a banner prefab under this object when the Applilink setup hook runs, and keeps that
 * banner's visibility in step with this component. The object destroys itself if the Applilink
 * manager is not initialized when it wakes up, or if the prefab cannot be loaded.
 */
using UnityEngine;
using USnd;
using UnityEngine.Events;
using LORBERIA;

namespace Bom
{
    public class ADBannerAssetComponent : ApplilinkComponentBase
    {
        private BomGameEngine m_gameEngine;
        UIComponent m_bannerObject;

        protected override void Awake()
        {
            base.Awake();
            m_gameEngine = BomGameEngine.GetInstance();

            // Initialized() also issues another plugin initialize call when it is still false, so
            // this check can start initialization even while it destroys this object.
            if (!BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().Initialized())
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

            if (m_bannerObject)
            {
                m_bannerObject.SetVisibility(IsVisibility());
            }
        }

        private void SetPrefab(bool flag)
        {
            if (!flag)
            {
                return;
            }

            // An earlier banner is destroyed first, so repeated calls leave a single instance.
            if (m_bannerObject != null)
            {
                Destroy(m_bannerObject.gameObject);
                m_bannerObject = null;
            }

            m_bannerObject = m_gameEngine.GetUIController().Instantiate(BomType.ASSET_BUNDLES.AD.GetPrefabPath("panel.Banner"), gameObject);
            if (m_bannerObject == null)
            {
                Destroy(gameObject);
                return;
            }

            OnUpdateVisibility();
        }


        protected override void ApplilinkInitialize()
        {
            SetPrefab(true);
        }
    }
}
