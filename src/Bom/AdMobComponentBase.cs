/*
 * Pass-through base for AdMob ad components; both overrides only defer to ADComponentBase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

namespace Bom
{
	public class AdMobComponentBase : ADComponentBase
	{
		protected override void OnADInitialize()
		{
			base.OnADInitialize();
		}

		protected override void Awake()
		{
			base.Awake();
		}
	}
}
