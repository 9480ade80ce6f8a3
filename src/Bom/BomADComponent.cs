//----------------------------------
// BomADComponent.cs
// Description : 広告表示コンポーネント
//----------------------------------

using UnityEngine;
using LORBERIA;

namespace Bom{
	/// <summary>
	/// In Start, picks an ad component for the location parsed from m_adName, and swaps to a
	/// premium banner if the user later becomes premium. Each path with nothing to show calls
	/// Remove, which destroys this component or, with m_isDelete set, the whole object.
	/// </summary>
	public class BomADComponent : ObjectBase {
		// 広告位置
		[SerializeField] private string m_adName = string.Empty;
		// Remove以外の場合にGameObjectをデリートするか(default=FALSE:Component)
		[SerializeField] private bool m_isDelete = false;

		// 位置
		private BomType.AD_LOCATION adLocation;
		// ADComponent
		private ADComponentBase adComponent = null;

		/// <summary>
		/// Set in Awake only when common work and server data exist. Its update listener is
		/// registered there and removed in OnDestroy.
		/// </summary>
		private UserLimitItemList userLimitItemList = null;

		//初期化したか
		private bool isInited = false;
		
		// シーケンスごとの描画
		private bool sequenceVisibility = false;


		// プレミアム
		private bool isPremiumBanner = false;

		private UIComponent nicoBanner = null;//ニコ広バナー
		private UIComponent premiumBanner = null;
		/// <summary>
		/// 初期化
		/// </summary>
		void Awake()
		{
			if ( BomGameEngine.GetCommonWork () != null && BomGameEngine.GetCommonWork ().ServerData != null ) {
				userLimitItemList = BomGameEngine.GetCommonWork ().ServerData.userLimitItemList;
				userLimitItemList.AddUpdateListener (OnUpdateUserLimitItemList);
			}
		}
		/// <summary>
		/// 初期化（時間差で、実行、次のフレームで実行しているため）
		/// </summary>
		void Start()
		{
			// Set first, so list updates arriving between Awake and Start are ignored.
			isInited = true;

			ServerData serverData = BomGameEngine.GetCommonWork ().ServerData;
			UserAuthData userAuthData = serverData.userAuthData;

			if (string.IsNullOrEmpty(userAuthData.GetPlayerIdString())) {
				Remove ();
				return;
			}

			if (!EnumCommon.TryParse<BomType.AD_LOCATION>(m_adName, out adLocation)) {
				Remove ();
				return;
			}
			// While publishing, the ad lookup is skipped. A location whose enum name contains
			// "Bottom" gets the Nico banner, and any other location is removed.
			if (BomGameEngine.GetInstance ().GetNicoManger ().IsPublishing ()) {
				if (adLocation.ToString ().IndexOf ("Bottom") >= 0) {
					AddNicoBanner ();
				} else {
					Remove ();
				}
				return;
			}
			// ADTypeData取得
			ADTypeData adTypeData = AdManager.GetADTypeDataByRate (adLocation);
			// NULL removes according to m_isDelete, while DELETE destroys the whole GameObject
			// either way.
			if (adTypeData == null || adTypeData.GetADType()== ADTypeData.ADType.NULL) {
				Remove ();
				return;
			}
			if(adTypeData.GetADType() == ADTypeData.ADType.DELETE){
				RemoveGameObject();
				return;
			}
			bool isPremiumUser = userLimitItemList.IsEnableItem (UserLimitItemList.LimitItemType.Premium);

			// プレミアムユーザーで、下のバナーの時、プレミアムバナー表示
			if (isPremiumUser) {
				if (adLocation.ToString ().IndexOf ("Bottom") >= 0) {
					// For the Applilink and AdMob cases the premium prefab is instantiated but
					// null comes back, so the final else calls Remove. With m_isDelete false only
					// this component goes, and the banner stays as a child.
					adComponent = AddPremiumBanner (adTypeData.GetADType ());
				} else {
					Remove ();
				}
			} else {
				adComponent = InitADByADType(gameObject , adTypeData.GetADType(),adTypeData.GetSubADType());
			}
			// Replays any visibility flag stored by SetSequenceVisibility before the ad component
			// existed.
			if (adComponent != null) {
				adComponent.ADLocation = adLocation;
				adComponent.IsDelete = m_isDelete;
				SetSequenceVisibility (sequenceVisibility);
			} else {
				Remove ();
			}
		}
		void OnDestroy()
		{
			if (userLimitItemList != null) {
				userLimitItemList.RemoveUpdateListener (OnUpdateUserLimitItemList);
			}
		}
		// プレミアリストアップデート
		public void OnUpdateUserLimitItemList(){
			// プレミアムユーザーに変更時
			if (isInited && !isPremiumBanner && userLimitItemList.IsEnableItem (UserLimitItemList.LimitItemType.Premium)) {
				// プレミアムユーザーで、下のバナーの時、プレミアムバナー表示
				if (adLocation.ToString ().IndexOf ("Bottom") >= 0) {
					// Before the swap, every child object and the current ad component are
					// destroyed. The Applilink_banner request then instantiates the premium prefab
					// and returns null, leaving adComponent null.
					if (adComponent != null && adComponent.gameObject != null) {
						foreach (Transform child in this.transform) {
							Destroy(child.gameObject);
						}
						Destroy (adComponent);	// コンポーネントを破棄
					}
					adComponent = AddPremiumBanner (ADTypeData.ADType.Applilink_banner);
				} else {
					Remove ();
				}
			}
		}
		// シーケンスごとの描画
		public void SetSequenceVisibility(bool flag){
			// Stored even without an ad component, so Start can apply it later.
			sequenceVisibility = flag;
			if (adComponent != null) {
				adComponent.SetSequenceVisibility (flag);
			}
		}
		// UI更新
		public void OnUpdateVisibility(){
			if (adComponent != null) {
				adComponent.OnUpdateVisibility ();
			}
			// Checked again on each call. A Bottom location gains the Nico banner while
			// publishing, and any Nico banner is deleted once publishing stops.
			if (BomGameEngine.GetInstance ().GetNicoManger ().IsPublishing ()) {
				if (adLocation.ToString ().IndexOf ("Bottom") >= 0) {
					AddNicoBanner ();
				}
			} else {
				DeleteNicoBanner ();
			}
		}

		// ADTypeData用
		public static ADComponentBase InitADByADType(GameObject gameObject ,ADTypeData.ADType adType ,ADTypeData.ADType SubadType = ADTypeData.ADType.Applilink_banner){
			// Applilink_banner and Applilink_icon4 share ADBannerComponent, and
			// Applilink_interstitial and AdMob_banner share the AdMob component. Common_banner
			// uses SubadType as its ID. Premium instantiates the prefab but returns null, as do
			// unlisted types such as NULL and DELETE.
			ADComponentBase addcomponent = null;
			switch (adType) {
			// Applilinkのバナー3種
			case ADTypeData.ADType.Applilink_banner:
			{
				ADBannerComponent component = gameObject.AddComponent< ADBannerComponent >();
				addcomponent = component;
				break;
			}
			case ADTypeData.ADType.Applilink_Asset:
			{
				addcomponent = gameObject.AddComponent< ADBannerAssetComponent >();
				break;
			}
			case ADTypeData.ADType.Applilink_Ichioshi:
			{
				addcomponent = gameObject.AddComponent< ADIchioshiAssetComponent >();
				break;
			}
			case ADTypeData.ADType.Applilink_icon4:
			{
				ADBannerComponent component = gameObject.AddComponent< ADBannerComponent >();
				addcomponent = component;
				break;
			}
			
				
			// AdMobのバナー GVC22種
			case ADTypeData.ADType.Applilink_interstitial:
			case ADTypeData.ADType.AdMob_banner:
			{
				addcomponent = gameObject.AddComponent< ADBannerAdMobComponent >();
				break;
			}
			// CommonBanner
			case ADTypeData.ADType.Common_banner:
			{
					CommonBannerComponent component = gameObject.AddComponent< CommonBannerComponent >();
					component.SetAdID (SubadType);
					addcomponent = component;
				break;
			}
			case ADTypeData.ADType.Premium:
				AddPremiumBanner (gameObject);
				break;
			}
			return addcomponent;
		}

		// プレミアムのバナー
		public static UIComponent AddPremiumBanner(GameObject gameObject){
			string tName = BomType.ASSET_BUNDLES.UI.GetPrefabPath ("UI.Premium.Banner");
			// Instantiated under the given object, with its scale reset to one.
			UIComponent uicom = BomGameEngine.GetInstance ().GetUIController ().Instantiate (tName, gameObject);
			uicom.transform.localScale = Vector3.one;
			
			return uicom;
		}


		// オブジェクト削除
		private void Remove(){
			if (m_isDelete) {
				RemoveGameObject ();
			} else {
				Destroy (this);	// コンポーネントを破棄
			}
		}
		// ゲームオブジェクト削除
		private void RemoveGameObject(){
			Destroy (gameObject);	// コンポーネントを破棄
		}

		// ニコ生バナー
		private void AddNicoBanner(){
			// Keeps repeated OnUpdateVisibility calls from stacking banners.
			if (nicoBanner != null) {
				return;
			}
			string objectName = BomType.ASSET_BUNDLES.AD.GetPrefabPath ("panel.NicoBanner");

			nicoBanner = BomGameEngine.GetInstance ().GetUIController ().Instantiate (objectName, gameObject);
		}
		private void DeleteNicoBanner(){
			if (nicoBanner == null) {
				return;
			}
			Destroy (nicoBanner.gameObject);
			// Cleared so a later AddNicoBanner can create a new one.
			nicoBanner = null;
		}

		private ADComponentBase AddPremiumBanner(ADTypeData.ADType adType){
			// Set before the switch, even when null is returned, so OnUpdateUserLimitItemList
			// never swaps banners a second time.
			isPremiumBanner = true;
			switch (adType) {
			// Applilinkのバナー3種
			case ADTypeData.ADType.Applilink_banner:
			case ADTypeData.ADType.Applilink_Asset:
			case ADTypeData.ADType.Applilink_Ichioshi:
			case ADTypeData.ADType.Applilink_icon4:
			// AdMobのバナー GVC22種
			case ADTypeData.ADType.Applilink_interstitial:
			case ADTypeData.ADType.AdMob_banner:
				// Only one premium prefab per object. A repeat request returns null without
				// instantiating.
				if(premiumBanner != null){
					return null;
				}
				premiumBanner = AddPremiumBanner(gameObject);

				break;
			// CommonBanner
			case ADTypeData.ADType.Common_banner:
			{
				// Common_banner keeps its component type and only switches its ID to Premium. The
				// component is returned so Start can configure it.
				CommonBannerComponent component = gameObject.AddComponent< CommonBannerComponent >();
				component.SetAdID (ADTypeData.ADType.Premium);
				return component;
			}
			}
			return null;
		}

	}
}
