/*
 * Builds uGUI objects from code. CreateBackground makes a Canvas in screen-space-camera mode for
 * the given camera and gives it one full-stretch black tiled Image child. Each Create helper makes
 * a GameObject through CreateGameObject, adds its components in a fixed order, and hands each
 * component to its optional callback as soon as it is added, so a callback runs before the later
 * components exist.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORBERIA
{
	public class UIBuilder
	{
		/// <summary>
		/// Returns the canvas object, not the image child. OnBackgroundImage runs after the black
		/// and tiled defaults are set, so any value it sets replaces them.
		/// </summary>
		public static GameObject CreateBackground(string name, Camera camera, GameObject parent = null, System.Action<Image> OnBackgroundImage = null)
		{
			// This callback runs right after the Canvas is added, while the CanvasScaler and
			// GraphicRaycaster are not yet on the object.
			GameObject canvasObj = CreateCanvas(name, parent, null, delegate(Canvas c) {
				c.renderMode = RenderMode.ScreenSpaceCamera;
				c.worldCamera = camera;
			});

			System.Action<Image> OnImage = (Image img) =>
			{
				img.type = Image.Type.Tiled;
				img.color = Color.black;
				if (OnBackgroundImage != null)
				{
					OnBackgroundImage(img);
				}
			};

			// Anchors from (0,0) to (1,1) tie the image's edges to the canvas, so it follows the
			// canvas size.
			CreateImage("bgImage", canvasObj, (RectTransform rt) => {
				rt.anchoredPosition3D = Vector3.zero;
				rt.anchorMin = new Vector2(0.0f, 0.0f);
				rt.anchorMax = new Vector2(1.0f, 1.0f);
			}, null, OnImage);

			return canvasObj;
		}

		/// <summary>
		/// Components are added as RectTransform, Canvas, CanvasScaler, GraphicRaycaster, each with
		/// its callback. Adding the RectTransform first gives the new object rect layout before the
		/// Canvas is added.
		/// </summary>
		static GameObject CreateCanvas(string name, GameObject parent = null, System.Action<RectTransform> OnRectTransform = null, System.Action<Canvas> OnCanvas = null, System.Action<CanvasScaler> OnCanvasScaler = null, System.Action<GraphicRaycaster> OnGraphicRaycaster = null)
		{
			GameObject obj = CreateGameObject(name, parent);

			RectTransform rt = obj.AddComponent<RectTransform>();
			if (OnRectTransform != null)
			{
				OnRectTransform(rt);
			}

			Canvas cvs = obj.AddComponent<Canvas>();
			if (OnCanvas != null)
			{
				OnCanvas(cvs);
			}

			CanvasScaler cs = obj.AddComponent<CanvasScaler>();
			if (OnCanvasScaler != null)
			{
				OnCanvasScaler(cs);
			}

			GraphicRaycaster gr = obj.AddComponent<GraphicRaycaster>();
			if (OnGraphicRaycaster != null)
			{
				OnGraphicRaycaster(gr);
			}

			return obj;
		}

		static GameObject CreateImage(string name, GameObject parent = null, System.Action<RectTransform> OnRectTransform = null, System.Action<CanvasRenderer> OnCanvasRenderer = null, System.Action<Image> OnImage = null)
		{
			GameObject obj = CreateGameObject(name, parent);

			RectTransform rt = obj.AddComponent<RectTransform>();
			if (OnRectTransform != null)
			{
				OnRectTransform(rt);
			}

			CanvasRenderer cr = obj.AddComponent<CanvasRenderer>();
			if (OnCanvasRenderer != null)
			{
				OnCanvasRenderer(cr);
			}

			Image img = obj.AddComponent<Image>();
			if (OnImage != null)
			{
				OnImage(img);
			}

			return obj;
		}

		static GameObject CreateText(string name, GameObject parent = null, System.Action<RectTransform> OnRectTransform = null, System.Action<CanvasRenderer> OnCanvasRenderer = null, System.Action<Text> OnText = null)
		{
			GameObject obj = CreateGameObject(name, parent);

			RectTransform rt = obj.AddComponent<RectTransform>();
			if (OnRectTransform != null)
			{
				OnRectTransform(rt);
			}

			CanvasRenderer cr = obj.AddComponent<CanvasRenderer>();
			if (OnCanvasRenderer != null)
			{
				OnCanvasRenderer(cr);
			}

			Text text = obj.AddComponent<Text>();
			if (OnText != null)
			{
				OnText(text);
			}

			return obj;
		}

		/// <summary>
		/// A null parent leaves the object at the scene root. Assigning transform.parent keeps the
		/// object's world position rather than its local one.
		/// </summary>
		public static GameObject CreateGameObject(string name, GameObject parent = null)
		{
			GameObject obj = new GameObject(name);
			if (parent != null)
			{
				obj.transform.parent = parent.transform;
			}
			return obj;
		}
	}
}
