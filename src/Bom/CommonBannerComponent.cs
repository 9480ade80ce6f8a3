/*
 * Builds a two-part banner at Start. It loads a canvas prefab, adds an ADIchioshiAssetComponent to
 * the right area and an AD component chosen by ad type to the left area, and gives both its
 * ADLocation. Visibility changes on this component are pushed to the canvas and both children.
 * SetAdID must be called before Start for the left side to use that type.
 */
using LORBERIA;
using UnityEngine;
using Bom;

namespace Bom
{
    public class CommonBannerComponent : ADComponentBase
    {
        private BomGameEngine m_gameEngine;

        UICanvas m_bannerCanvas;
        UIComponent m_leftArea;
        UIComponent m_rightArea;

        ADComponentBase m_leftBomAD;
        ADIchioshiAssetComponent m_rightBomAD;

        ADTypeData.ADType m_subTypeName;

        protected override void Awake()
        {
            base.Awake();
            m_gameEngine = BomGameEngine.GetInstance();
        }

        protected override void Start()
        {
            base.Start();
            SetPrefab(true);
        }

        public void SetAdID(ADTypeData.ADType subTypeName)
        {
            m_subTypeName = subTypeName;
        }

        public override void OnUpdateVisibility()
        {
            base.OnUpdateVisibility();

            if (m_bannerCanvas)
            {
                m_bannerCanvas.SetVisibility(IsVisibility());
                if (m_leftBomAD != null) { m_leftBomAD.SetSequenceVisibility(IsVisibility()); }
                if (m_rightBomAD != null) { m_rightBomAD.SetSequenceVisibility(IsVisibility()); }
            }
        }

        private void SetPrefab(bool flag)
        {
            if (!flag)
            {
                return;
            }

            if (m_bannerCanvas)
            {
                Destroy(m_bannerCanvas.gameObject);
                m_bannerCanvas = null;
            }

            // The as cast yields null when the prefab root is not a UICanvas, which takes the same
            // path as a failed load and destroys this object.
            m_bannerCanvas = m_gameEngine.GetUIController().Instantiate(BomType.ASSET_BUNDLES.AD.GetPrefabPath("UI.CommonBanner"), gameObject) as UICanvas;
            if (m_bannerCanvas != null)
            {
                m_bannerCanvas.transform.localScale = Vector3.one;
                m_rightArea = m_bannerCanvas.GetUIComponent("UI.RightBanner");
                m_leftArea = m_bannerCanvas.GetUIComponent("UI.LeftBanner");
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            InitContainer();
            OnUpdateVisibility();
        }

        private void InitContainer()
        {

            m_rightBomAD = m_rightArea.gameObject.AddComponent<ADIchioshiAssetComponent>();
            m_rightBomAD.ADLocation = ADLocation;

            // Applilink_banner is passed to InitADByADType as a further type argument; the result
            // can be null, and then the left area gets no ADLocation.
            m_leftBomAD = BomADComponent.InitADByADType(m_leftArea.gameObject, m_subTypeName, ADTypeData.ADType.Applilink_banner);
            if (m_leftBomAD != null)
            {
                m_leftBomAD.ADLocation = ADLocation;
            }
        }
    }
}
