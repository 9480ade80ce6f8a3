/*
 * Wraps the Applilink plugin behind IADManagerClient. Create builds a named GameObject so the
 * plugin's string callbacks reach this component, and Awake starts initialization and listens for
 * auth data updates. Requests are plugin calls whose results come back later as strings. Those
 * results update the shared flags m_initialized, m_isFailed and m_isEnableRecommendBanner, or run
 * the single stored callback for the current interstitial or video.
 */
using UnityEngine;
using System;

namespace Bom
{
	public class ApplilinkManager : MonoBehaviour,IADManagerClient
	{
		/// <summary>
		/// Plugin replies are sent by object name, so this must match the GameObject name set in
		/// Create and passed in each call.
		/// </summary>
		private static readonly string CALLBACK_OBJECT_NAME = "ApplilinkManager";
		public static ApplilinkManager Create()
		{
			var go = new GameObject();
			go.name = CALLBACK_OBJECT_NAME;
			var ret = go.AddComponent<ApplilinkManager>();

			// Nests under the SDK object when one exists; otherwise the object stays at the scene
			// root.
			var goSDK = GameObject.Find(BomType.GAME_TITLE.SDK);
			if ( goSDK != null)
			{
				go.transform.SetParent(goSDK.transform);
			}

			UnityApplilinkPlugin.UnusedInStore();

			// Awake runs inside AddComponent, so Init and the listener registration have already
			// happened before this first user id push.
			ret._UpdateUserID();

			return ret;
		}


		private bool m_isFailed = false;
		private bool m_initialized = false;
		private bool m_isEnableRecommendBanner = false;
		public System.Action InitAction = null;

		/// <summary>
		/// Each call made while false issues another Initialize request. True appears only after
		/// InitializeResult receives "success".
		/// </summary>
		public bool Initialized()
		{
			if (!m_initialized)
			{
				Init();
			}
			return m_initialized;
		}

		void Awake()
		{
			Init();
			BomGameEngine.GetCommonWork().ServerData.userAuthData.AddUpdateListener(_UpdateUserID);
		}

		private void Init()
		{
			UnityApplilinkPlugin.Initialize("110", UnityApplilinkPlugin.Env.Sandbox, CALLBACK_OBJECT_NAME, "InitializeResult");
		}

		void OnApplicationPause(bool isPause)
		{
			// resume時のみ処理(isPauseがfalseの場合はresume時)
			if (!isPause)
			{
				UnityApplilinkPlugin.Resume();
			}
		}

		/// <summary>
		/// Callbacks for the one interstitial or video in progress; a new request overwrites the
		/// earlier ones.
		/// </summary>
		private System.Action m_onOpened = null;
		private System.Action m_onFinish = null;
		private System.Action<bool> m_callbackf = null;


		/// <summary>
		/// 広告表示位置を指定して広告画面を表示
		/// </summary>
		/// <param name="adLocation">広告表示位置を指定する</param>
		public void OpenInterstitial(BomType.AD_LOCATION adLocation, System.Action onOpened, System.Action onFinish)
		{
            // AdPopup opens the recommend list instead, and its onOpened and onFinish are never
            // called.
            if (adLocation == BomType.AD_LOCATION.AdPopup)
            {
                _OpenIchioshi(adLocation);
                return;
            }
						
            string adsKey = BomType.APPLILINK.RECOMMEND_ADS[adLocation];

            // When not initialized, both callbacks run immediately and nothing is shown.
            if ( !Initialized() )
            {
				onOpened();
				onFinish();
                return;
            }

            UnityApplilinkPlugin.IsEnableRecommendBanner(UnityApplilinkPlugin.AdModel.Sandbox, CALLBACK_OBJECT_NAME, "IsEnableRecommendBannerResult");


            m_onOpened = onOpened;
            m_onFinish = onFinish;

            // Uses a centered square that is 90% of the shorter screen side. Example: on 1920x1080
            // the side is 1080*0.9 = 972, with offsets (1920-972)/2 = 474 and (1080-972)/2 = 54.
            int playWidth = 0;
			if (Screen.height < Screen.width)
			{
				playWidth = Screen.height;
			}
			else
			{
				playWidth = Screen.width;
			}
			double Width = playWidth * 0.9;
			playWidth = (int)(Width);
			int playOffsetX = (Screen.width - playWidth) / 2;
			int playOffsetY = (Screen.height - playWidth) / 2;


            UnityApplilinkPlugin.OpenRecommendInterstitial(adsKey, playOffsetX, playOffsetY, playWidth ,UnityApplilinkPlugin.AdVerticalAlign.Bottom, CALLBACK_OBJECT_NAME, "OpenInterstitialResult");

            // CloseInterstitial is scheduled for 30 seconds later whether or not the interstitial
            // has already closed.
            Invoke("CloseInterstitial", 30.0f );

        }

		public void CloseInterstitial()
		{
            UnityApplilinkPlugin.CloseRecommendInterstitial();
        }



        public bool ShowVideo( BomType.AD_LOCATION adLocation, System.Action<bool> onFinish)
        {
            string adsKey = BomType.APPLILINK.RECOMMEND_ADS[adLocation];

            m_callbackf = onFinish;

            // When not initialized, this reports false at once and returns false; otherwise the
            // outcome arrives in OpenInterstitialMovieResult.
            if (!Initialized())
            {
                m_callbackf(false);
                return false;
            }

            UnityApplilinkPlugin.OpenRecommendInterstitialMovie(adsKey, CALLBACK_OBJECT_NAME, "OpenInterstitialMovieResult");
            return true;
        }

		public bool IsADAvailable(BomType.AD_LOCATION location)
		{
			// AdPopup follows the last IsEnableRecommendBannerResult answer. Other locations stay
			// unavailable once an unrecognised movie result sets m_isFailed, which nothing here
			// resets.
			if (location == BomType.AD_LOCATION.AdPopup)
			{
				return Initialized() && m_isEnableRecommendBanner;
			}
			else
			{
				return Initialized() && !m_isFailed;
			}		
		}

		private void _OpenIchioshi(BomType.AD_LOCATION ADLocation)
        {
            // When offline, this shows the boot error popup and does not contact the plugin.
            if (Jp.Garvetra.Unity.NativeUtils.GetInternetReachability() == NetworkReachability.NotReachable)
            {
                var error = new BomWebApiError("lang:WebApi.connectionError");
                PopupSequence.OpenBootErrorPopup( error );
                return;
            }


            UnityApplilinkPlugin.IsEnableRecommendBanner(UnityApplilinkPlugin.AdModel.Sandbox, CALLBACK_OBJECT_NAME, "IsEnableRecommendBannerResult");

            string adsKey = BomType.APPLILINK.RECOMMEND_ADS[ADLocation];
            UnityApplilinkPlugin.OpenRecommendList( UnityApplilinkPlugin.AdModel.Sandbox, adsKey, CALLBACK_OBJECT_NAME, "OpenRecommendListResult" );
        }


        /// <summary>
        /// Prefers the server auth player id and falls back to the saved player id; with neither,
        /// no user id is sent. This also runs on each auth data update.
        /// </summary>
        private void _UpdateUserID() 
		{

            string userId = null;
            var cm = BomGameEngine.GetCommonWork();
            if (cm == null)
            {
                return;
            }

            var sd = cm.ServerData;
            if (sd != null)
            {
                userId = sd.userAuthData.GetPlayerIdString();
            }

            if (string.IsNullOrEmpty(userId))
            {
                var svData = cm.SaveData;
                if (svData != null)
                {
                    userId = svData.playerId;
                }
            }
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            UnityApplilinkPlugin.SetUserId(userId);
            
            UnityApplilinkPlugin.IsEnableRecommendBanner(UnityApplilinkPlugin.AdModel.Sandbox, CALLBACK_OBJECT_NAME, "IsEnableRecommendBannerResult");
        }








        void InitializeResult(string result)
        {
			// Only "success" marks the manager initialized and runs InitAction. "temp" and any
			// other reply leave m_initialized false, so Initialized() will call Init again.
			switch (result) {
				case "success":
					m_initialized = true;
					if (InitAction != null)
					{
						InitAction();
					}
					break;
				case "temp":
					break;
			}
		}

		public void OpenInterstitialResult(string result)
		{
			switch (result) {
				case "opened":
                    if (m_onFinish != null)
					    m_onOpened();
					break;
				case "loaded":
				case "soundUseStarted":
				case "soundUseFinished":
				case "movieFinished":
					break;
				// "closed" and any unrecognised reply run m_onFinish once and clear it, so a later
				// duplicate reply does nothing.
				case "closed":
                    if (m_onFinish != null)
                    {
                        m_onFinish();
                        m_onFinish = null;
                    }
					break;
				default:
                    if (m_onFinish != null)
                    {
                        m_onFinish();
                        m_onFinish = null;
                    }
					break;
			}
		}

        public void OpenInterstitialMovieResult(string result)
        {
            // "movieFinished" and "openRecommendInterstitialMovie" report true and "closed"
            // reports false, and each clears the callback after calling it. Unknown replies report
            // false and also set m_isFailed.
            switch (result)
            {
                case "opened":
                    break;
                case "loaded":
                    break;
                case "closed":
                    if (m_callbackf != null)
                    {
                        m_callbackf(false);
                        m_callbackf = null;
                    }
                    break;
                case "movieFinished":
                    if (m_callbackf != null)
                    {
                        m_callbackf(true);
                        m_callbackf = null;
                    }
                    break;
                case "soundUseStarted":
                    break;
                case "soundUseFinished":
                    break;
                case "openRecommendInterstitialMovie":
                    if (m_callbackf != null)
                    {
                        m_callbackf(true);
                        m_callbackf = null;
                    }
                    break;

                default:
                    if (m_callbackf != null)
                    {
                        m_callbackf(false);
                        m_callbackf = null;
                    }
                    m_isFailed = true;
                    break;
            }
        }

        public void OpenRecommendListResult(string result)
        {
            switch (result)
            {
                case "opened":
                    break;
                case "loaded":
                    break;
                case "closed":
                    break;
                case "movieFinished":
                    break;
                default:
                    // Any reply other than the four listed shows a network error and clears
                    // m_initialized, so the next Initialized() call initializes again.
                    PopupSequence.OpenErrorPopup("lang:text.network.error");
                    m_initialized = false;
                    break;
            }
        }

        public void IsEnableRecommendBannerResult(string result)
        {
            // Only the exact string "on" enables the banner; any other reply disables it.
            if (result == "on")
            {
                m_isEnableRecommendBanner = true;
            }
            else
            {
                m_isEnableRecommendBanner = false;
            }
        }
    }
}
