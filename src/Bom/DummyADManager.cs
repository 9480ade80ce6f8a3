/*
 * Logs each request and answers it from an availability flag fixed at construction, whatever the
 * location.
 */
using LORBERIA;
using System;
using UnityEngine;

namespace Bom
{
    public class DummyADManager : SystemBase,IADManagerClient
    {
        string m_dummyADName;
        bool m_isAvailable;

        public DummyADManager(string adName, bool isAvailable)
        {
            m_dummyADName = adName;
            m_isAvailable = isAvailable;
        }

        /// <summary>
        /// Always reports ready, so callers never wait on initialization.
        /// </summary>
        public bool Initialized()
        {
            return true;
        }

        public void OpenInterstitial(BomType.AD_LOCATION adLocation, Action onOpened, Action onFinish)
        {
            Debug.Log("OpenInterstitial : t=" + m_dummyADName + ", l" + adLocation);
            // When unavailable, neither callback runs, unlike ShowVideo, which always calls
            // onFinish.
            if ( IsADAvailable(adLocation) )
            {
                onOpened();
                onFinish();
            }
		}

        /// <summary>
        /// Calls onFinish synchronously with the same value it returns.
        /// </summary>
        public bool ShowVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
        {
            Debug.Log("ShowVideo : t=" + m_dummyADName + ", l=" + adLocation);
            if (IsADAvailable(adLocation))
            {
                onFinish(true);
                return true;
            }
            onFinish(false);
            return false;
        }

        public bool IsADAvailable(BomType.AD_LOCATION adLocation)
		{
			return m_isAvailable;
		}
    }
}
