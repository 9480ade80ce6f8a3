// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api), written from the game's callers.
// Banners show nothing. An ad loads on the next frame (OnAdLoaded); an interstitial or a rewarded video, when shown,
// reports on the next frame that it opened and closed (a rewarded video also that it started and rewarded).
using System;
using Plugins;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public enum AdPosition
	{
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	}

	/// <summary>An ad's size in density-independent pixels (dp); SmartBanner is the screen's width.</summary>
	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);
		public static readonly AdSize MediumRectangle = new AdSize(300, 250);
		public static readonly AdSize IABBanner = new AdSize(468, 60);
		public static readonly AdSize SmartBanner = new AdSize(-1, 50);

		readonly int m_width;
		readonly int m_height;

		AdSize(int width, int height) { m_width = width; m_height = height; }

		public int Width { get { return m_width < 0 ? (int)(Screen.width / Density) : m_width; } }
		public int Height { get { return m_height; } }

		public float GetWidthInPixels() { return Width * Density; }
		public float GetHeightInPixels() { return Height * Density; }

		static float Density { get { return Screen.dpi / 160f; } }
	}

	/// <summary>
	/// Every method here has an empty body and no events are declared, so nothing is requested or
	/// drawn, where the plugin loads a banner and shows it at the given position.
	/// </summary>
	public class BannerView
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {}

		public void LoadAd(AdRequest request) {}
		public void Show() {}
		public void Hide() {}
		public void Destroy() {}
	}

	public class InterstitialAd
	{
		readonly string m_adUnitId;
		bool m_loaded;
		bool m_destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId) { m_adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			NativeCallbacks.Post(() =>
			{
				if (m_destroyed) return;
				m_loaded = true;
				Raise(OnAdLoaded);
			});
		}

		public bool IsLoaded() { return m_loaded; }

		public void Show()
		{
			if (!m_loaded) return;
			m_loaded = false;
			Debug.Log("GoogleMobileAds: interstitial shown: " + m_adUnitId);
			NativeCallbacks.Post(() =>
			{
				if (m_destroyed) return;
				Raise(OnAdOpening);
				Raise(OnAdClosed);
			});
		}

		public void Destroy() { m_destroyed = true; m_loaded = false; }

		void Raise(EventHandler<EventArgs> handler)
		{
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}

	public class RewardBasedVideoAd
	{
		static readonly RewardBasedVideoAd s_instance = new RewardBasedVideoAd();

		bool m_loaded;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		/// <summary>
		/// These events take plain EventArgs and are raised with EventArgs.Empty, so a handler gets
		/// no reward type or amount, unlike the plugin, whose OnAdRewarded carries a Reward.
		/// </summary>
		public event EventHandler<EventArgs> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		RewardBasedVideoAd() {}

		public static RewardBasedVideoAd Instance { get { return s_instance; } }

		public void LoadAd(AdRequest request, string adUnitId)
		{
			NativeCallbacks.Post(() =>
			{
				m_loaded = true;
				Raise(OnAdLoaded);
			});
		}

		public bool IsLoaded() { return m_loaded; }

		public void Show()
		{
			if (!m_loaded) return;
			m_loaded = false;
			Debug.Log("GoogleMobileAds: rewarded video shown");
			NativeCallbacks.Post(() =>
			{
				Raise(OnAdOpening);
				Raise(OnAdStarted);
				Raise(OnAdRewarded);
				Raise(OnAdClosed);
			});
		}

		void Raise(EventHandler<EventArgs> handler)
		{
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}
}
