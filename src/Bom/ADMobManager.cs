/*
 * Serves interstitial and rewarded video ads through Google Mobile Ads for callers that use the
 * IADManagerClient interface. Interstitials are kept per location in a dictionary. Rewarded video
 * uses the library's single shared instance, whose event handlers are wired when user auth data
 * updates. A video request flows from ShowVideo to a load or an immediate show, then through
 * OnAdLoaded to OnAdClosed or OnAdFailedToLoad, and ends in _onVideoFinish, which clears the
 * in-progress flags so the next request is accepted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using LORBERIA;

namespace Bom
{
	public class ADMobManager : SystemBase, IADManagerClient
	{
		private Dictionary<BomType.AD_LOCATION, InterstitialAd> m_interstitialList;
		private string m_adColonyAppId = string.Empty;
		private string m_adColonyAppVer = string.Empty;
		private Action<bool> m_onVideoFinish;
		private bool m_bInited;
		private bool m_bRewarded;
		private volatile bool m_bVideoShowing; // ビデオ要求中 or 表示中
		private volatile bool m_bVideoShow; // ビデオ表示中
		/// <summary>
		/// Guards m_bVideoShow so that ShowVideo and the OnAdLoaded handler cannot both call Show
		/// for one request.
		/// </summary>
		private readonly object m_bVideoShowLocker = new object();
		private AdMobManagerListener m_rewardListener;
		public ADMobManager()
		{
			m_interstitialList = new Dictionary<BomType.AD_LOCATION, InterstitialAd>
			{
				{ BomType.AD_LOCATION.AdInterstitialMin, _MakeInterstitial( BomType.AD_LOCATION.AdInterstitialMin )},
				{ BomType.AD_LOCATION.AdResultOut, _MakeInterstitial( BomType.AD_LOCATION.AdResultOut )}
			};
			// The video event handlers are only wired once this listener fires, so Initialized()
			// returns false until then.
			BomGameEngine.GetCommonWork().ServerData.userAuthData.AddUpdateListener(_OnUpdateUserAuthData);
		}

		/// <summary>
		/// Static because RewardBasedVideoAd.Instance is shared: the handlers are added by the
		/// first manager to run _OnUpdateUserAuthData, and their lambdas refer to that instance's
		/// fields; later calls only set m_bInited.
		/// </summary>
		private static bool ms_bRewardBasedEventHandlerSet = false;
		private void _OnUpdateUserAuthData()
		{
			AppLovin.InitializeSdk();
			var video = RewardBasedVideoAd.Instance;
				if (!ms_bRewardBasedEventHandlerSet)
				{
					video.OnAdLoaded += (sender, args) =>
					{
						// Shows only when a request is pending; a load started by IsADAvailable
						// does not show by itself.
						if (m_bVideoShowing)
						{
							_showVideo(video);
						}
					};
					video.OnAdFailedToLoad += (sender, args) =>
					{
						_onVideoFinish(false);
					};
					video.OnAdOpening += (sender, args) =>
					{
					};
					video.OnAdStarted += (sender, args) =>
					{
					};
					video.OnAdRewarded += (sender, args) =>
					{
						m_bRewarded = true;

						if( m_rewardListener != null)
						{
							m_rewardListener.setRewarded();
						}
					};
					video.OnAdClosed += (sender, args) =>
						{
							// When no reward has arrived yet, the finish callback is handed to a
							// new AdMobManagerListener instead of being called now; OnAdRewarded
							// then calls setRewarded on that listener.
							if( m_bRewarded == true)
							{
								_onVideoFinish(true);
							}
							else
							{
								GameObject mgrObj = new GameObject("AdmobManagerListener");
								m_rewardListener = mgrObj.AddComponent<AdMobManagerListener>();
								m_rewardListener.init(_onVideoFinish);
							}
					};
					video.OnAdLeavingApplication += (sender, args) =>
					{

					};
					ms_bRewardBasedEventHandlerSet = true;
				}

			m_bInited = true;
		}

		public bool Initialized()
		{
			return m_bInited;
		}

		public void OpenInterstitial(BomType.AD_LOCATION adLocation, Action onOpened, Action onFinish)
		{
			if (m_interstitialList.ContainsKey(adLocation) == false)
			{
				m_interstitialList[adLocation] = _MakeInterstitial(adLocation);
			}
			// Each call replaces the location's interstitial with a freshly created one that is
			// already loading, so handlers attached by earlier calls are not on this object.
			m_interstitialList.Remove(adLocation);
			m_interstitialList.Add(adLocation, _MakeInterstitial(adLocation));
			var interstitial = m_interstitialList[adLocation];
			interstitial.OnAdFailedToLoad += (sender, args) =>
			{
				onFinish();
				interstitial.Destroy();
			};
			interstitial.OnAdOpening += (sender, args) =>
			{
				onOpened();
			};
			interstitial.OnAdClosed += (sender, args) =>
			{
				onFinish();
				interstitial.Destroy();
			};
			if (interstitial.IsLoaded())
			{
				interstitial.Show();
			}
			else
			{
				interstitial.OnAdLoaded += (sender, args) =>
				{
					interstitial.Show();
				};
			}
		}

		public bool ShowVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
		{
			// A second request while one is pending is refused without calling onFinish.
			if (m_bVideoShowing == true)
			{
				return false;
			}
			m_bRewarded = false;
			m_onVideoFinish = onFinish;

			var video = _MakeMovie(adLocation);
			if (video == null)
			{
				onFinish(false);
				return false;
			}
			// When the video is not yet loaded, _MakeMovie has started the load and the OnAdLoaded
			// handler shows it, relying on m_bVideoShowing, set below, being true by then.
			if (video.IsLoaded())
			{
				_showVideo(video);
			}

			m_bVideoShowing = true;
			return true;
		}

		private void _showVideo(RewardBasedVideoAd video)
		{
			lock (m_bVideoShowLocker)
			{
				if (m_bVideoShow == false)
				{
					video.Show();
					m_bVideoShow = true;
				}
			}
		}

		private void _onVideoFinish(bool bRewarded)
		{
			// The callback is cleared before it is invoked, so a second finish event does nothing.
			var onFinish = m_onVideoFinish;
			m_onVideoFinish = null;
			if (onFinish != null)
			{
				onFinish(bRewarded);
			}
			lock (m_bVideoShowLocker)
			{
				m_bVideoShow = false;
			}
			m_bVideoShowing = false;
		}

		public bool IsADAvailable(BomType.AD_LOCATION adLocation)
		{
			// A location with an interstitial unit ID is checked only as an interstitial, even if
			// it also has a video ID.
			if (BomType.AdMob.GetInterstitialUnitID(adLocation) != null)
			{
				if (m_interstitialList.ContainsKey(adLocation) == false)
				{
					m_interstitialList[adLocation] = _MakeInterstitial(adLocation);
				}
				var interstitial = m_interstitialList[adLocation];
				return interstitial.IsLoaded();
			}
			else if (BomType.AdMob.GetVideoUnitID(adLocation) != null)
			{
				var video = _MakeMovie(adLocation);
				if (video == null)
				{
					return false;
				}
				return video.IsLoaded();
			}
			return false;
		}

		private InterstitialAd _MakeInterstitial(BomType.AD_LOCATION adLocation)
		{
			var unit_id = BomType.AdMob.GetInterstitialUnitID(adLocation);
			if (unit_id == null)
			{
				return null;
			}
			var interstitial = new InterstitialAd(unit_id);
			var request = new AdRequest.Builder().Build();
			interstitial.LoadAd(request);
			return interstitial;
		}

		private RewardBasedVideoAd _MakeMovie(BomType.AD_LOCATION adLocation)
		{
			var unit_id = BomType.AdMob.GetVideoUnitID(adLocation);
			if (unit_id == null)
			{
				return null;
			}
			var video = RewardBasedVideoAd.Instance;
			// An already loaded video is reused and no new request is made, whatever unit ID the
			// location has.
			if (video.IsLoaded())
			{
				return video;
			}
			var request = new AdRequest.Builder().Build();
			video.LoadAd(request, unit_id);
			return video;
		}

		/// <summary>
		/// Calls to these methods are removed at compile time unless BOM_DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("BOM_DEBUG")]
		private static void _DebugLog(string msg)
		{
			Debug.Log(msg);
		}

		[System.Diagnostics.Conditional("BOM_DEBUG")]
		private static void _DebugLogWarning(string msg)
		{
			Debug.LogWarning(msg);
		}

		[System.Diagnostics.Conditional("BOM_DEBUG")]
		private static void _Assert(bool expr, string msg)
		{
		}
	}
}
