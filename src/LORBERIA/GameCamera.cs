/*
 * Sets the camera background to black on Awake and gives the world rect seen by the orthographic
 * camera, cached until ClearCache runs or the parent changes.
 */
namespace LORBERIA
{
	using UnityEngine;
	
	public class GameCamera : ObjectBase
	{
		private Camera m_camera;
		private CameraRectCache m_cameraRectCache = new CameraRectCache();

		private struct CameraRectCache
		{
			public Rect rect;
			public bool cached;
		}

		protected virtual void Awake()
		{
			m_camera = GetComponent<Camera>();
			if ( m_camera != null)
			{
				m_camera.backgroundColor = Color.black;
			}
		}

		protected virtual void OnTransformParentChanged()
		{
			ClearCache();
		}

		// 画面サイズを基に、カメラのRectを返す。
		public Rect GetCameraRect()
		{
			// The cached rect is kept even when the transform moves or the camera size changes,
			// until ClearCache is called. Example: position (0,0), orthographicSize 5 and aspect
			// 1.6 give the rect (-8, -5, 16, 10).
			if(m_cameraRectCache.cached == false)
			{
				float cameraPositionX = transform.position.x;
				float cameraPositionY = transform.position.y;
				float cameraHalfSizeY = m_camera.orthographicSize;
				float cameraHalfSizeX = cameraHalfSizeY * m_camera.aspect;
				m_cameraRectCache.rect = new Rect(cameraPositionX - cameraHalfSizeX, cameraPositionY - cameraHalfSizeY, cameraHalfSizeX * 2, cameraHalfSizeY * 2);
				m_cameraRectCache.cached = true;
			}
			return m_cameraRectCache.rect;
		}

		public void ClearCache()
		{
			m_cameraRectCache.cached = false;
		}
	}
}
