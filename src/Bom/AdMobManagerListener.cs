/*
 * Waits for a volatile rewarded flag and reports the outcome once through the callback given to
 * init, then destroys its own object.
 */
using UnityEngine;
using System;

namespace Bom
{
	public class AdMobManagerListener : MonoBehaviour
	{

		const float TIMEOUT = 10.0f;
		private Action<bool> m_onVideoFinish;
		private volatile bool m_bRewarded;
		private float m_time;

		public void init( System.Action<bool> action)
		{
			m_onVideoFinish = action;
			m_bRewarded = false;
			m_time = 0;
		}

        public void setRewarded()
        {
            m_bRewarded = true;
        }

		void Update()
		{

            if (m_bRewarded)
            {
                m_onVideoFinish(true);
                GameObject.Destroy(gameObject);
                return;
            }

			m_time += Time.deltaTime;

			// If no reward arrives within 10 seconds of accumulated frame time, the callback gets
			// false.
			if( TIMEOUT < m_time )
			{
                m_onVideoFinish(false);
                GameObject.Destroy( gameObject );
				return;
			}

		}


	}


}
