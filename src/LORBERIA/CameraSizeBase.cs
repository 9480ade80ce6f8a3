/*
 * Fits the attached camera to a target aspect ratio and a world width. Only orthographic cameras
 * are resized. It places a centred viewport with bars, sets the orthographic size, and makes every
 * UICanvas in the scene reset its size. AutoAdjustCamera is meant to be called repeatedly. It only
 * adjusts when the screen size, aspect or width has changed since the last adjustment.
 */
namespace LORBERIA
{
	using UnityEngine;

	/// <summary>
	/// An empty menu path hides this component from the Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	public class CameraSizeBase : ObjectBase
	{
		Camera cameraComponent;
	
		/// <summary>
		/// The last values used. They start at zero, so the first check normally adjusts.
		/// </summary>
		int		lastScreenWidth;
		int		lastScreenHeight;
		float	lastAspect;
		float	lastWidth;
	
		protected virtual void Awake()
		{
			cameraComponent = GetComponent<Camera>();
		}
	
		protected virtual void Start()
		{
		}

		// カメラのサイズを変更チェック
		protected bool AutoAdjustCamera(float aspect, float width)
		{
			if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height || lastAspect != aspect || lastWidth != width)
			{
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
				lastAspect = aspect;
				lastWidth = width;
				AdjustCamera(aspect ,width);

				return true;
			}
			return false;
		}

		// カメラのサイズを変更
		protected void AdjustCamera(float aspect, float width)
		{
			if (aspect <= 0)
			{
				// An aspect of zero or less means the screen's own aspect is used.
				aspect = (float)Screen.width / (float)Screen.height;
			}
			// Orthographic size is half the view height. For example, width 10 at aspect 4/3 gives
			// 10 / 1.333 / 2 = 3.75.
			float newCameraSize = width / aspect / 2;
			AdjustCameraViewPort(aspect);
			AdjustCameraSize(newCameraSize);
			AdjustUICanvases();
		}

		void AdjustCameraViewPort(float aspect)
		{
			if (cameraComponent == null)
			{
				return;
			}
			cameraComponent.rect = GetViewPortRect(aspect);
		}
	
		void AdjustCameraSize(float size)
		{
			if (cameraComponent == null)
			{
				return;
			}
			if (!cameraComponent.orthographic)
			{
				return;
			}
			cameraComponent.orthographicSize = size;
		}

		// カメラのサイズ変更の影響を受けるオブジェクトを再スケールする。
		void AdjustUICanvases()
		{
			// Searches the whole scene on every adjustment.
			UICanvas[] canvases = FindObjectsOfType(typeof(UICanvas)) as UICanvas[];
			foreach (var canvas in canvases)
			{
				canvas.ResetSize();
			}
		}

		// カメラをデバイスの解像度に合わせるためにビューポートを作る
		Rect GetViewPortRect(float aspect)
		{
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;
			float targetAspect = aspect;
			float currentAspect = screenWidth / screenHeight;
			// Within 0.0001 of the target, the whole screen is used.
			if (Mathf.Abs(currentAspect - targetAspect) > 0.0001f)
			{
				if (currentAspect < targetAspect)
				{
					// A narrower screen gets bars at the top and bottom. For example, 1080x1920 at
					// target 4/3 gives (1920 - 810) / 1920 ≈ 0.578, so the viewport height is
					// about 0.42 and it is centred.
					float newHeight = (screenHeight - (screenWidth / targetAspect)) / screenHeight;
					return new Rect(0, newHeight * 0.5f, 1, 1 - newHeight);
				}
				else
				{
					// A wider screen gets bars on the sides. For example, 1920x1080 at 4/3 gives
					// (1920 - 1440) / 1920 = 0.25, which is a rect at x 0.125 with width 0.75.
					float newWidth = (screenWidth - (screenHeight * targetAspect)) / screenWidth;
					return new Rect(newWidth * 0.5f, 0, 1 - newWidth, 1);
				}
			}
			else
			{
				return new Rect (0, 0, 1, 1);
			}
		}
	}
}
