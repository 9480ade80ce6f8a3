/*
 * Measures real time while started. UpdateSystem must be called repeatedly to advance it, adding
 * the elapsed time to both the resettable time and the total.
 */
using UnityEngine;


namespace LORBERIA
{
	public class Timewatch : SystemBase
	{
		float m_preTime;
		float m_nowTime;
		float m_deltaTime = 1.0f / 30.0f;

		float m_totalTime = 0.0f;

		bool m_start = false;


		public void UpdateSystem ()
		{
			if ( ! m_start ) return;

			float fRealTime = Time.realtimeSinceStartup;

			float fDelta = fRealTime - m_preTime;
			// Negative deltas are clamped to 0.
			m_deltaTime = ( fDelta < 0 ) ? 0f : fDelta ;

			m_nowTime += m_deltaTime;
			m_preTime = fRealTime;

			m_totalTime += m_deltaTime;
			
		}

		public void Start ()
		{

			if ( m_start ) return;

			m_start = true;
			// Start does not reset m_nowTime, so a Stop and Start resumes from the previous value.
			m_preTime = Time.realtimeSinceStartup;
		}

		public void Stop ()
		{
			m_start = false;
		}

		public void Reset ()
		{
			// Reset leaves the total time and the running state unchanged.
			m_preTime = Time.realtimeSinceStartup;
			m_nowTime = 0f;
		}

		public void Reset ( float resetTime )
		{
			m_preTime = Time.realtimeSinceStartup;
			m_nowTime = resetTime;
		}

		public void ResetTotalTime ( )
		{
			m_totalTime = 0f;
		}

		public void AddTime ( float time )
		{
			m_nowTime += time;
		}


		public double GetTime () { return m_nowTime; }

		public float GetDeltaTime () { return m_deltaTime; }
	

		public float GetTotalTime () { return m_totalTime; }

	}

}
