// Part of the stand-in for Unity: cameras (orthographic or perspective projection between world, viewport and screen).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] bool m_orthographic;
		[SerializeField] float m_orthographicSize = 5f;
		[SerializeField] float m_fieldOfView = 60f;
		[SerializeField] Rect m_rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] float m_depth;
		/// <summary>
		/// A new camera clears to a solid colour in this stub, while a camera added in Unity clears
		/// to the skybox by default.
		/// </summary>
		[SerializeField] CameraClearFlags m_clearFlags = CameraClearFlags.SolidColor;
		[SerializeField] int m_cullingMask = -1;
		[SerializeField] Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		[SerializeField] float m_nearClipPlane = 0.3f;
		[SerializeField] float m_farClipPlane = 1000f;

		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
		public Rect rect { get { return m_rect; } set { m_rect = value; } }
		public float depth { get { return m_depth; } set { m_depth = value; } }
		public CameraClearFlags clearFlags { get { return m_clearFlags; } set { m_clearFlags = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
		public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }

		public Rect pixelRect { get { return new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.height == 0f ? 1f : r.width / r.height;
			}
		}

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.gameObject.tag == "MainCamera") { return camera; }
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Object o in PlayerLoop.FindObjects(typeof(Camera)))
				{
					if (((Camera)o).enabled) { list.Add((Camera)o); }
				}
				return list.ToArray();
			}
		}

		/// <summary>Takes the other camera's values (projection, viewport, depth, clearing, culling, background).</summary>
		public void CopyFrom(Camera other)
		{
			bool wasEnabled = enabled;
			SerializedData.CopyFields(other, this, new Dictionary<object, object>());
			enabled = wasEnabled;
		}

		// ワールドからカメラ空間へ: カメラの位置・回転の逆。カメラは -z を向く (z を反転)
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Quaternion inverse = Quaternion.Inverse(transform.rotation);
				Matrix4x4 view = Matrix4x4.TRS(inverse * -transform.position, inverse, Vector3.one);
				Matrix4x4 flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return flip * view;
			}
		}

		// カメラ空間から -1..1 の立方体へ (正射影または透視投影)
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float n = m_nearClipPlane, f = m_farClipPlane;
				Matrix4x4 m = new Matrix4x4();
				if (m_orthographic)
				{
					m.m00 = 1f / (m_orthographicSize * aspect);
					m.m11 = 1f / m_orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float cot = 1f / (float)Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = cot / aspect;
					m.m11 = cot;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
		}

		// 距離 distance における視野の半分の高さ
		float HalfHeight(float distance)
		{
			return m_orthographic ? m_orthographicSize : distance * (float)Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeight(local.z);
			if (halfHeight == 0f) { return new Vector3(0.5f, 0.5f, local.z); }
			return new Vector3(local.x / (2f * halfHeight * aspect) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
			if (m_orthographic) { return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.rotation * Vector3.forward); }
			// In this stub the perspective ray starts at the camera position, and the orthographic
			// ray starts at depth 0. In Unity both rays start on the near clip plane. The
			// direction is the same in both.
			return new Ray(transform.position, near - transform.position);
		}
	}
}
