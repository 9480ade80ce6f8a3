/*
 * Checks CustomCameraSize on an orthographic camera, together with the CanvasScaler of a UI
 * prefab, over two screen sizes. Each RunFrame applies the current screen size to the camera's
 * viewport rect and orthographic size and to the canvas scale.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The camera keeps a fixed world width at its aspect (letterboxed), and the UI canvases follow the screen width.
	[Collection("Engine")]
	public class CameraTests
	{
		[Fact]
		public void CustomCameraSize_LetterboxesToItsAspect_AndRescalesCanvases()
		{
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
			GameObject go = new GameObject("GameCamera");
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			go.AddComponent<CustomCameraSize>();
			CanvasScaler scaler = new ResourceManager().Instantiate("UI/UI.Test").GetComponent<CanvasScaler>();

			PlayerLoop.RunFrame();
			// At the starting screen size the viewport is a centred band 0.75 of the screen wide,
			// with 0.125 bars on each side.
			Assert.Equal(new Rect(0.125f, 0f, 0.75f, 1f), camera.rect);
			Assert.Equal(3.75f, camera.orthographicSize, 4);
			Assert.Equal(1f, scaler.scaleFactor);

			// At 1024x768 the viewport fills the screen and the canvas scale falls to 0.8.
			PlayerLoop.SetScreenSize(1024, 768);
			PlayerLoop.RunFrame();
			Assert.Equal(new Rect(0f, 0f, 1f, 1f), camera.rect);
			Assert.Equal(0.8f, scaler.scaleFactor, 4);
		}
	}
}
