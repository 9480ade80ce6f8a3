/*
 * Drives AppLovin rewarded videos through IADManagerClient. The constructor initializes the SDK,
 * creates the listener object that receives its events, preloads a video, and loads another each
 * time a video is hidden.
 */
using LORBERIA;
using System;
using UnityEngine;

namespace Bom
{
	public class ApplovinManager : LORBERIA.SystemBase,IADManagerClient
	{
		private GameObject m_CallbackObject;
		readonly string CALLBACK_OBJECT_NAME = "Applovin";
		private AppLovinListener m_callbackListener;
		public ApplovinManager()
		{

			AppLovin.SetVerboseLoggingOn("false");
		    AppLovin.InitializeSdk();
			
            m_CallbackObject = new GameObject();
            m_CallbackObject.name = CALLBACK_OBJECT_NAME;
			m_callbackListener = m_CallbackObject.AddComponent<AppLovinListener>();
            AppLovin.SetUnityAdListener(CALLBACK_OBJECT_NAME);

            AppLovin.LoadRewardedInterstitial();

			m_callbackListener.m_hidden = () => {
				AppLovin.LoadRewardedInterstitial();
			};
		}

		public bool Initialized()
		{
			return true;
		}

		/// <summary>
		/// Interstitials are not handled here; neither callback is ever invoked.
		/// </summary>
		public void OpenInterstitial(BomType.AD_LOCATION adLocation, Action onOpened, Action onFinish)
		{
		}

        public bool ShowVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
        {
			_DebugLog ("ShowVideo");

			// The callback is stored on the listener before the availability check, so it stays
			// set even when false is returned at once.
			m_callbackListener.m_finish = onFinish;
            if (IsADAvailable(adLocation))
            {
                AppLovin.ShowRewardedInterstitial();
                return true;
            }
            else
            {
                UnityEngine.Debug.LogWarning("AppLovin No ad is available.  Perform failover logic...");
                onFinish(false);
                return false;
            }
		}

		public bool IsADAvailable(BomType.AD_LOCATION location)
		{
			// Availability ignores the location and depends only on whether a rewarded video is
			// ready.
			return AppLovin.IsIncentInterstitialReady();
		}

        private void _DebugLog(string message)
        {
        }
	}
}
