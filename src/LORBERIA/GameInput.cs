/*
 * Collects up to five pointer positions each frame into a per-finger buffer that holds the current
 * and earlier frames; touches are used on mobile platforms and the left mouse button elsewhere.
 * SystemUpdate must run once per frame before any getter: it writes the new positions, drops every
 * cached conversion, then advances the buffer. The getters read buffer slot 1 as the current frame
 * and slot 2 as the previous one. Screen positions are converted to viewport or world space
 * through the camera, and each converted list is cached until the next update. Subclasses choose
 * which finger the single-value getters report through SetNowFingerIndex.
 */
using UnityEngine;

namespace LORBERIA{
	public class GameInput : SystemBase
	{
		/// <summary>
		/// Marks a finger slot that has no input. A real press exactly at the screen origin reads
		/// the same, so it is treated as empty too.
		/// </summary>
		public static readonly Vector2 INPUT_EMPTY = new Vector2(0.0f, 0.0f);
		/// <summary>
		/// Finger ids at or above this count are dropped, and every position list has exactly this
		/// many entries.
		/// </summary>
		protected const int INPUT_MAX_NUM = 5;

		/// <summary>
		/// Holds the converted position lists for one frame offset: entry 0 of m_cacheData is the
		/// current frame and entry 1 the previous one.
		/// </summary>
		protected struct CacheData
		{
			public Vector2[] posScreenList;
			public Vector2[] posViewportList;
			public Vector2[] posWorldList;

			public void Clear()
			{
				posScreenList = null;
				posViewportList = null;
				posWorldList = null;
			}
		}

		DataBuffer<Vector2> m_inputBuffer;
		Camera m_camera;
		/// <summary>
		/// Finger that the single-value getters report. A value of -1 means none, and those getters
		/// then return Vector2.zero.
		/// </summary>
		int m_nowFingerIndex = -1;
		CacheData[] m_cacheData;
		bool m_isInputed;

		//====================
		// システム更新.
		// 入力取得を行っている.
		//====================
		public virtual void SystemUpdate()
		{
			m_isInputed = false;

			//入力取得を行っている.
			//タッチ的な処理になっている.
			if (Application.isMobilePlatform == true)
			{
				// On mobile, any touch counts as input, even when its finger id is too large to be
				// stored.
				m_isInputed = (0 < Input.touchCount);
				var touches = Input.touches;
				foreach (var touch in touches)
				{
					var fingerId = touch.fingerId;
					if (fingerId < INPUT_MAX_NUM)
					{
						m_inputBuffer.Set(fingerId, touch.position);
					}
				}
			}
			else
			{
				// PCはクリックで.
				if (Input.GetMouseButton(0))
				{
					// The mouse always occupies finger slot 0.
					m_inputBuffer.Set(0, Input.mousePosition);
					m_isInputed = true;
				}
			}

			// Cached lists are dropped every frame so the next getter call rebuilds them from the
			// new buffer contents.
			ClearCacheAll();
			m_inputBuffer.UpdateSystem();
		}

		public virtual void Reset()
		{
			m_inputBuffer.Clear(-1);
			ClearCacheAll();
		}

		public virtual bool IsTouched()
		{
			return m_isInputed;
		}

		public Vector2 GetScreenPosition(bool clearChache=false)
		{
			// An out-of-range finger index returns zero instead of indexing past the five-entry
			// list.
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateScreenPosition(0, clearChache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetViewportPosition(bool clearCache=false)
		{
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateViewportPosition(0, clearCache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetWorldPosition(bool clearCache=false)
		{
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateWorldPosition(0, clearCache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetPreScreenPosition(bool clearCache=false)
		{
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateScreenPosition(1, clearCache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetPreViewportPosition(bool clearCache=false)
		{
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateViewportPosition(1, clearCache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetPreWorldPosition(bool clearCache=false)
		{
			if(m_nowFingerIndex < 0 || INPUT_MAX_NUM <= m_nowFingerIndex){return Vector2.zero; }
			var list = CreateWorldPosition(1, clearCache);
			return list[m_nowFingerIndex];
		}

		public Vector2 GetScreenVector()
		{
			var now = GetScreenPosition();
			var pre = GetPreScreenPosition();

			// If either end is empty, the result is zero rather than a jump from the origin. For
			// example, on the frame a finger first touches down, the previous slot is still empty.
			if(now == GameInput.INPUT_EMPTY || pre == GameInput.INPUT_EMPTY){ return Vector2.zero; }
			return now-pre;
		}

		public Vector2 GetViewportVector()
		{
			var now = GetViewportPosition();
			var pre = GetPreViewportPosition();

			if(now == GameInput.INPUT_EMPTY || pre == GameInput.INPUT_EMPTY){ return Vector2.zero; }
			return now-pre;
		}

		public Vector2 GetWorldVector()
		{
			var now = GetWorldPosition();
			var pre = GetPreWorldPosition();

			// Emptiness is judged on the screen positions because ScreenToWorldPoint maps an empty
			// (0,0) slot to a world point that is generally not (0,0).
			if(GetScreenPosition() == GameInput.INPUT_EMPTY || GetPreScreenPosition() == GameInput.INPUT_EMPTY){ return Vector2.zero; }
			return now-pre;
		}

		public Camera GetCamera()
		{
			return m_camera;
		}

		protected void SetNowFingerIndex(int index)
		{
			m_nowFingerIndex = index;
		}

		protected int GetNowFingerIndex()
		{
			return m_nowFingerIndex;
		}

		protected bool IsFingerClicked(int fingerId)
		{
			if(fingerId < 0 || m_inputBuffer.GetBufferSize() <= fingerId){ return false; }
			// Clicked means pressed in the latest frame (slot 1) and empty in the frame before
			// (slot 2). Pressed and Released read the same two slots.
			return 	(m_inputBuffer.Get(fingerId, 1) != INPUT_EMPTY && m_inputBuffer.Get(fingerId, 2) == INPUT_EMPTY);
		}

		protected bool IsFingerPressed(int fingerId)
		{
			if(fingerId < 0 || m_inputBuffer.GetBufferSize() <= fingerId){ return false; }
			return (m_inputBuffer.Get(fingerId, 1) != INPUT_EMPTY);
		}

		protected bool IsFingerReleased(int fingerId)
		{
			if(fingerId < 0 || m_inputBuffer.GetBufferSize() <= fingerId){ return false; }
			return (m_inputBuffer.Get(fingerId, 1) == INPUT_EMPTY && m_inputBuffer.Get(fingerId, 2) != INPUT_EMPTY);
		}

		protected Vector2[] GetScreenPositionList(bool clearChache=false)
		{
			return CreateScreenPosition(0, clearChache);
		}

		protected Vector2[] GetViewportPositionList(bool clearCache=false)
		{
			return CreateViewportPosition(0, clearCache);
		}

		protected Vector2[] GetWorldPositionList(bool clearCache=false)
		{
			return CreateWorldPosition(0, clearCache);
		}

		protected Vector2[] GetPreScreenPositionList(bool clearCache=false)
		{
			return CreateScreenPosition(1, clearCache);
		}

		protected Vector2[] GetPreViewportPositionList(bool clearCache=false)
		{
			return CreateViewportPosition(1, clearCache);
		}

		//コンストラクタ.
		public GameInput(Camera cam){
			// Five finger slots with three frames each, all starting as INPUT_EMPTY.
			m_inputBuffer		= new DataBuffer<Vector2>(INPUT_MAX_NUM, 3, GameInput.INPUT_EMPTY);
			m_camera			= cam;
			m_nowFingerIndex = -1;
			m_cacheData = new CacheData[4];
		}

		private void ClearCacheAll()
		{
			for(int i = 0; i < m_cacheData.Length; i++)
			{
				m_cacheData[i].Clear();
			}
		}

		private Vector2[] CreateScreenPosition(int index, bool clearCache)
		{
			var list = m_cacheData[index].posScreenList;
			if(list != null && clearCache == true)
			{
				return list;
			}

			// Cache index 0 reads buffer slot 1 and cache index 1 reads slot 2, mapping the
			// current and previous frames onto the buffer.
			int bufferIndex = index+1;
			list = new Vector2[INPUT_MAX_NUM];
			for(int i = 0; i < INPUT_MAX_NUM; i++)
			{
				list[i] = m_inputBuffer.Get(i, bufferIndex);
			}
			m_cacheData[index].posScreenList = list;
			return list;
		}

		private Vector2[] CreateViewportPosition(int index, bool clearCache)
		{
			var list = m_cacheData[index].posViewportList;
			// A cached list is reused unless the caller passes clearCache = true, which forces a
			// rebuild from the buffer.
			if(list != null && clearCache == false)
			{
				return list;
			}

			int bufferIndex = index+1;
			list = new Vector2[INPUT_MAX_NUM];
			for(int i = 0; i < INPUT_MAX_NUM; i++)
			{
				// Empty slots are converted too, so an empty finger's entry is the camera's
				// viewport mapping of screen point (0,0).
				list[i] = m_camera.ScreenToViewportPoint(m_inputBuffer.Get(i, bufferIndex));
			}
			m_cacheData[index].posViewportList = list;
			return list;
		}

		private Vector2[] CreateWorldPosition(int index, bool clearCache)
		{
			var list = m_cacheData[index].posWorldList;
			if(list != null && clearCache == false)
			{
				return list;
			}

			int bufferIndex = index+1;
			list = new Vector2[INPUT_MAX_NUM];
			for(int i = 0; i < INPUT_MAX_NUM; i++)
			{
				list[i] = m_camera.ScreenToWorldPoint(m_inputBuffer.Get(i, bufferIndex));
			}
			m_cacheData[index].posWorldList = list;
			return list;
		}
	}
}//namespace
