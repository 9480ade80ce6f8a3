/*
 * Places a Google Mobile Ads banner over the screen rectangle held by the base component, picking
 * a size and an anchor that fit it, and starts loading it once the ad layer initializes. Each
 * banner it creates also goes into a static list, so SetHidden can hide and destroy all of them at
 * once while OnDestroy removes only its own. OnUpdateVisibility mirrors the component's visibility
 * onto the native view.
 */
using System;
using Bom;
using GoogleMobileAds.Api;
using System.Collections.Generic;
using LORBERIA;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bom
{
	public class ADBannerAdMobComponent : AdMobComponentBase
	{
		/// <summary>
		/// Shared by all instances; OnDestroy checks membership, so a banner already torn down by
		/// SetHidden is not hidden or destroyed a second time.
		/// </summary>
		private static List<BannerView> bannerList = new List<BannerView>();
		private BannerView bannerView;

		protected override void OnADInitialize()
		{
			base.OnADInitialize();

			// A component that already owns a banner, or has m_isDeleted set, removes its whole
			// GameObject instead of creating another banner.
			if (bannerView != null || m_isDeleted)
			{
				Destroy(gameObject);
				return;
			}

			var unit_id = BomType.AdMob.GetBannerUnitID(ADLocation);
			if (unit_id == null)
			{
				Destroy(gameObject);
				return;
			}

			bannerView = _CreateBannerView(unit_id);
			bannerList.Add(bannerView);
			var request = new AdRequest.Builder().Build();
			bannerView.LoadAd(request);
		}

		protected BannerView _CreateBannerView(string unit_id)
		{
			// A smart banner is used only when the rect spans nearly the full width and is tall
			// enough; with width 1080 that means x < 108 and x + width > 972.
			bool banner_left = (m_screenRect.x < Screen.width * 0.1f);
			bool maybe_use_smart = ( m_screenRect.x + m_screenRect.width > Screen.width * 0.9f );
			if ( banner_left && maybe_use_smart && m_screenRect.height >= AdSize.SmartBanner.Height)
			{
				return new BannerView(unit_id, AdSize.SmartBanner, AdPosition.Bottom);
			}
			else
			{
				BannerView bannerView = null;

				// Sizes are tried largest first, and the first one that both fits and finds an
				// anchor wins; if none does, the code falls back to a standard banner at the
				// bottom.
				bannerView = _CreateBannerView(unit_id, AdSize.IABBanner);
				if ( bannerView != null)
				{
					_DebugLog("\tsize IABBanner");
					return bannerView;
				}
				bannerView = _CreateBannerView(unit_id, AdSize.MediumRectangle);
				if ( bannerView != null)
				{
					_DebugLog("\tsize MediumRectangle");
					return bannerView;
				}
				bannerView = _CreateBannerView(unit_id, AdSize.Banner);
				if ( bannerView != null)
				{
					_DebugLog("\tsize Banner");
					return bannerView;
				}
			}
			return new BannerView(unit_id, AdSize.Banner, AdPosition.Bottom);
		}


		protected BannerView _CreateBannerView(string unit_id, AdSize size)
		{
			_DebugLog("CreateBannerView " + unit_id);
			// 画面に収まらない場合は、バナーを作成しない
			if ( size.Width != AdSize.Banner.Width || size.Height != AdSize.Banner.Height)
			{
				if ( m_screenRect.height < size.GetHeightInPixels() )
				{
					return null;
				}
			}

			bool banner_left		= (m_screenRect.x < Screen.width * 0.1f);
			bool banner_right	= (m_screenRect.x + m_screenRect.width > Screen.width * 0.9f);
			bool banner_top		= (m_screenRect.y < Screen.height * 0.1f),
			     banner_bottom	= (m_screenRect.y + m_screenRect.height > Screen.height * 0.9f);


			// 両サイドにはみ出ない場合は、上下に
			if  ( m_screenRect.x <= (Screen.width - size.GetWidthInPixels())/2 &&
			      (Screen.width + size.GetWidthInPixels())/2 <= ( m_screenRect.x + m_screenRect.width) )
			{
				// Reached only when the banner's centered span fits inside the rect: with screen
				// width 1080 and a 640 px banner, x must be at most 220 and x + width at least
				// 860; bottom is preferred over top.
				if ( banner_bottom)
				{
					return new BannerView(unit_id, size, AdPosition.Bottom);
				}
				if ( banner_top)
				{
					return new BannerView(unit_id, size, AdPosition.Top);
				}
			}
			// 左横が幅に入る場合は、左下か左上
			if ( banner_left &&
			     size.GetWidthInPixels() <= m_screenRect.width )
			{
				if ( banner_bottom)
				{
					return new BannerView(unit_id, size, AdPosition.BottomLeft);
				}
				if ( banner_top)
				{
					return new BannerView(unit_id, size, AdPosition.TopLeft);
				}
			}
			// 右横が幅に入る場合は、右下か右上
			if ( banner_right &&
			     m_screenRect.x <= size.GetWidthInPixels())
			{
				// Right-anchored only when the rect ends past 90% of the screen width and its left
				// edge x is no greater than the banner's pixel width.
				if ( banner_bottom)
				{
					return new BannerView(unit_id, size, AdPosition.BottomRight);
				}
				if ( banner_top)
				{
					return new BannerView(unit_id, size, AdPosition.TopRight);
				}
			}
			// Null tells the caller to try the next size.
			return null;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (bannerView != null && bannerList.Contains(bannerView))
			{
				bannerList.Remove(bannerView);
				bannerView.Hide();
				bannerView.Destroy();
				bannerView = null;
			}
		}
		public override void OnUpdateVisibility()
		{
			base.OnUpdateVisibility();

			if ( bannerView == null )
			{
				return;
			}

			if (IsVisibility())
			{
				bannerView.Show();
			}
			else
			{
				bannerView.Hide();
			}
		}

		public static void SetHidden()
		{ 
			_DebugLog("SetHidden");
			foreach (BannerView view in bannerList)
			{
				view.Hide();
				view.Destroy();
			}
			bannerList.Clear();
		}

		static void _DebugLog(string message)
		{
		}
	}
}
