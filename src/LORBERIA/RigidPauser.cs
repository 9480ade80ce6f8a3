/*
 * Pausing records the linear and angular velocity of every Rigidbody2D under a parent and puts
 * each body to sleep; unpausing writes those values back, wakes the bodies and empties the shared
 * list, so pause and unpause calls are meant to alternate.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace LORBERIA
{
	/// <summary>
	/// Rigidbodyポーザークラス
	/// </summary>
	public class RigidPauser : SystemBase
	{
		private class PauseData
		{
			public Rigidbody2D	rigid;
			public Vector2		velocity;
			public float		angular;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public PauseData( Rigidbody2D rigidbody2d )
			{
				rigid	= rigidbody2d;
				velocity= rigidbody2d.velocity;
				angular	= rigidbody2d.angularVelocity;
			}
		}

		/// <summary>
		/// メンバ定義
		/// </summary>
		private List<PauseData>		m_pauseDataList = new List<PauseData>();

		/// <summary>
		/// ポーズ
		/// </summary>
		public void Pause( GameObject parent, bool enable )
		{
			// While a snapshot is held, further pause calls do nothing, so the first saved
			// velocities are kept.
			if( enable && m_pauseDataList.Count == 0 )
			{
				Rigidbody2D[] rigidbodyArray = parent.GetComponentsInChildren<Rigidbody2D>();

				foreach (Rigidbody2D rigid in rigidbodyArray) {
					m_pauseDataList.Add( new PauseData( rigid ) );
					rigid.Sleep();
				}
			}
			else if( !enable )
			{
				// Unpausing with nothing saved simply clears an already empty list.
				foreach( PauseData data in m_pauseDataList )
				{
					data.rigid.velocity			= data.velocity;
					data.rigid.angularVelocity	= data.angular;
					data.rigid.WakeUp();
				}

				m_pauseDataList.Clear();
			}
		}
	}
}
