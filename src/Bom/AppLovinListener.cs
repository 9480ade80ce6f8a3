/*
 * Receives AppLovin event strings as Unity messages and forwards each recognised event to the
 * matching public Action field that its owner assigns.
 */
using UnityEngine;
using System;

namespace Bom
{
	public class AppLovinListener : MonoBehaviour
    {
        private void onAppLovinEventReceived(string ev)
        {
            // Reward-approval events are matched first by prefix and ignored, so they never reach
            // the substring checks below.
            if (ev.StartsWith("REWARDAPPROVEDINFO"))
            {
            }
            else
            {
                // Matching is by substring in this order, so a string that contains several names
                // fires only the first matching branch; for example, one with both LOADEDREWARDED
                // and CLICKED runs the load branch.
                if (ev.Contains("LOADEDREWARDED"))
                {
                    // A rewarded video was successfully loaded
                    Log("LOADEDREWARDED");
                    if (m_loaded != null)
                    {
                        m_loaded();
                    }
                }
                else if (ev.Contains("LOADREWARDEDFAILED"))
                {
                    // A rewarded video failed to load
                    Log("LOADREWARDEDFAILED");
					if (m_loadedFailed != null)
					{
						m_loadedFailed();
					}
                }
                else if (ev.Contains("DISPLAYEDREWARDED"))
                {
                    // A rewarded video was successfully displayed
                    Log("DISPLAYEDREWARDED");
					if (m_displayed != null)
					{
						m_displayed();
					}
                }
                else if (ev.Contains("HIDDENREWARDED"))
                {
                    // A rewarded video was closed.  Preload the next rewarded video.
                    Log("HIDDENREWARDED");
					// A hidden video always reports true to m_finish, and this happens before
					// m_hidden runs.
					if (m_finish != null)
					{
						m_finish(true);
					}
					if (m_hidden != null)
					{
						m_hidden();
					}
                }
                else if (ev.Contains("CLICKED"))
                {
                    // The rewarded video was clicked
                    Log("CLICKED");
					if (m_clicked != null)
					{
						m_clicked();
					}
                }
            }
        }

        private void Log(string message)
        {
        }

		public Action m_loaded;
		public Action m_loadedFailed;
		public Action m_displayed;
		public Action m_hidden;
		public Action m_clicked;
        public Action<bool> m_finish;
	}
}
