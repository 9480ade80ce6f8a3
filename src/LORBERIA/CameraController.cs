/*
 * Each UpdateSystem call moves a camera in x and y so that a box around a target object stays
 * inside an allowed region of the viewport. The camera's z stays the same. Both the box and the
 * region are in viewport units, where 0 to 1 spans the screen. The box is an offset from the
 * target's viewport point. The camera, target and rects can be replaced through setters between
 * updates.
 */
using UnityEngine;

namespace LORBERIA
{
	public class CameraController : SystemBase
	{
		protected Camera		m_camera;
		protected GameObject	m_atObject;
		/// <summary>
		/// Offsets added to the target's viewport position to give the edges of the box that must
		/// stay visible.
		/// </summary>
		protected Rect			m_atRect		= new Rect(0,0,0,0);
		/// <summary>
		/// A width or height of zero turns off following on that axis, which is the state after
		/// construction and after Clear.
		/// </summary>
		protected Rect			m_atMovableScope= new Rect(0,0,0,0);

		public CameraController( Camera cam, GameObject atObject )
		{
			m_camera		= cam;
			m_atObject		= atObject;
		}

		public virtual void Clear()
		{
			m_camera		= null;
			m_atObject		= null;
			m_atRect		= new Rect(0,0,0,0);
			m_atMovableScope= new Rect(0,0,0,0);
		}

		public virtual void UpdateSystem()
		{
			if( IsEnable() == false )return;
			
			Vector3 atPos = m_atObject.transform.position;

			Vector3 camViewPos	= m_camera.WorldToViewportPoint(atPos);	// カメラビューポート
			float myLeft	= camViewPos.x + m_atRect.min.x;
			float myRight	= camViewPos.x + m_atRect.max.x;
			float myBottom	= camViewPos.y + m_atRect.min.y;
			float myTop		= camViewPos.y + m_atRect.max.y;
			
			float MoveViewScopeY	= 0;
			float MoveViewScopeX	= 0;
			if( 0.0f < m_atMovableScope.width )
			{
				if( myLeft < m_atMovableScope.min.x )
				{
					// The overshoot is negative on the left or bottom side, so the camera shifts
					// that way.
					MoveViewScopeX	= myLeft	- m_atMovableScope.min.x;
				}
				else if( m_atMovableScope.max.x < myRight )
				{
					// Example: target at viewport x 0.9, box xMax 0.05 and scope xMax 0.8 give an
					// overshoot of 0.95 - 0.8 = 0.15. After the move the target sits at 0.75, so
					// the right edge of the box lands on 0.8.
					MoveViewScopeX	= myRight	- m_atMovableScope.max.x;
				}
				else
				{
					// 動かさなくてOK
				}
			}

			if( 0.0f < m_atMovableScope.height )
			{
				if( myBottom < m_atMovableScope.min.y )
				{
					MoveViewScopeY	= myBottom	- m_atMovableScope.min.y;
				}
				else if( m_atMovableScope.max.y < myTop )
				{
					MoveViewScopeY	= myTop		- m_atMovableScope.max.y;
				}
				else
				{
					// 動かさなくてOK
				}
			}

			// Converts the shifted viewport centre back into a world point. The depth used is the
			// z distance from the camera to the target.
			Vector3 nextCamViewPos			= m_camera.ViewportToWorldPoint(
												new Vector3(
													0.5f + MoveViewScopeX,
													0.5f + MoveViewScopeY,
													atPos.z - m_camera.transform.position.z
												)
											);
			
			Vector3 nextCamPos			= new Vector3(
												nextCamViewPos.x,
												nextCamViewPos.y,
												m_camera.transform.position.z
											);
			m_camera.transform.position	= nextCamPos;
		}

		public void SetCamera( Camera cam )
		{
			m_camera		= cam;
		}
		
		public void SetAtObject( GameObject obj )
		{
			m_atObject		= obj;
		}

		public void SetAtRect( Rect rect )
		{
			m_atRect		= Rect.MinMaxRect(
								rect.xMin,
								rect.yMin,
								rect.xMax,
								rect.yMax
							);
		}
		
		public void SetAtMovableScope( Rect rect )
		{
			m_atMovableScope= Rect.MinMaxRect(
								rect.xMin,
								rect.yMin,
								rect.xMax,
								rect.yMax
							);
		}
		
		/// <summary>
		/// UpdateSystem does nothing until both the camera and the target object are set.
		/// </summary>
		protected virtual bool IsEnable()
		{
			if( m_camera == null ||
				m_atObject == null
			)
			{
				return false;
			}
			return true;
		}
	}
}
