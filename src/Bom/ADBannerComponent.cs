/*
 * Opens a native recommend ad area over this component's screen rectangle when Applilink setup
 * runs. It mirrors this component's visibility to the plugin, closes the area on destroy, and
 * reopens it when the plugin reports it closed.
 */
using System.Diagnostics;

namespace Bom
{
	public class ADBannerComponent : ApplilinkComponentBase
	{
		readonly Stopwatch m_sw = new Stopwatch();
		/// <summary>
		/// Widest width-to-height ratio allowed for the ad; a wider rectangle is narrowed and
		/// centered.
		/// </summary>
		private static readonly float APPLILINK_ASPECT = 6.4f;

		protected override void ApplilinkInitialize()
		{
			base.ApplilinkInitialize();

            string adsKey = BomType.APPLILINK.RECOMMEND_ADS[ADLocation];
            var rect = m_screenRect;

            // Example: a 1280x100 rect has ratio 12.8, so width becomes 640 and x moves right by
            // (1280-640)/2 = 320.
            if (rect.width / rect.height > APPLILINK_ASPECT)
            {
				rect.width = rect.height* APPLILINK_ASPECT;
                rect.x = (m_screenRect.width - rect.width) / 2 + m_screenRect.x;
            }

            UnityApplilinkPlugin.IsEnableRecommendBanner(UnityApplilinkPlugin.AdModel.Sandbox, "ApplilinkManager", "IsEnableRecommendBannerResult");
            // Width and height are turned into margins from the rect's right and bottom edges to
            // the screen edges before being passed on.
            rect.width = UnityEngine.Screen.width - (int)rect.width - (int)rect.x;
            rect.height = UnityEngine.Screen.height - (int)rect.height - (int)rect.y;
            m_sw.Reset();
			m_sw.Start();
            UnityApplilinkPlugin.OpenRecommendAdArea(UnityApplilinkPlugin.AdModel.Production, adsKey, (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height, UnityApplilinkPlugin.AdVerticalAlign.Bottom, name, "OpenRecommendAdAreaResult");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
			UnityApplilinkPlugin.CloseRecommendAdArea();
		}

        public override void OnUpdateVisibility()
        {
            base.OnUpdateVisibility();
            UnityApplilinkPlugin.SetRecommendAdAreaVisible(IsVisibility() ? 1 : 0);
        }


        void OpenRecommendAdAreaResult(string result)
		{

			if (result == "opened")
			{
			}
			else if (result == "closed")
			{
				// The stopwatch restarts at every open, so a close reported within 100 ms of the
				// last open is ignored instead of reopened.
				if (m_sw.ElapsedMilliseconds > 100)
				{
                    UnityApplilinkPlugin.CloseRecommendAdArea();
					ApplilinkInitialize();
					m_sw.Reset();
					m_sw.Start();
				}
			}
		}



        public static void SetHidden()
        {
            UnityApplilinkPlugin.SetRecommendAdAreaVisible(0);
        }

    }
}
