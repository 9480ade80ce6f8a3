/*
 * Loads the UI/UI.Test prefab from the TestAssets folder through a ResourceManager and checks its
 * UI canvas. Named child components can be found right after Instantiate. Start runs on the first
 * frame and sets up texts, input, the background canvas and nested prefabs. The appear and
 * disappear states run over later frames.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// A UI prefab instantiated through the ResourceManager: its components wake, find their named children and appear.
	[Collection("Engine")]
	public class UICanvasTests
	{
		public UICanvasTests()
		{
			// Each test starts from a reset loop and loads assets from the TestAssets folder.
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
		}

		static void RunFrames(int count)
		{
			for (int i = 0; i < count; ++i) { PlayerLoop.RunFrame(); }
		}

		[Fact]
		public void Instantiate_FindsNamedChildren_AwakeThenStart()
		{
			var language = new LanguageManager();
			language.SetLanguageData(LanguageData.Load("Lang/LanguageData"));
			language.SetCurrentLanguage(SystemLanguage.English);
			var controller = new UIController();
			controller.Initialize(null, null, language, null);
			GameObject go = new ResourceManager().Instantiate("UI/UI.Test");
			UICanvas canvas = go.GetComponent<UICanvas>();

			UIComponent button = canvas.GetUIComponent("button.Start");
			UIComponent title = canvas.GetUIComponent("label.Title");
			Assert.Equal("button.Start", button.name);
			Assert.Same(canvas, title.GetParentUICanvas());
			Assert.Null(canvas.GetUIComponent("button.None"));
			Assert.True(title.enabled);

			// This first frame runs Start. Until it does, the title is still enabled and its
			// "lang:" text is not yet resolved.
			PlayerLoop.RunFrame();

			// Start: a component with a text takes no input; "lang:" texts go through the language manager
			Assert.False(title.enabled);
			Assert.True(button.enabled);
			Assert.Equal("Start", title.GetText());
			controller.Clear();
		}

		[Fact]
		public void Start_InstantiatesTheBackgroundAndNestedPrefabs()
		{
			UICanvas canvas = new ResourceManager().Instantiate("UI/UI.Test").GetComponent<UICanvas>();
			PlayerLoop.RunFrame();

			UICanvas background = canvas.GetBackgroundUICanvas("UI.Header");
			UICanvas nested = canvas.GetNestedPrefabUICanvas("nested.Header");
			// The background canvas becomes the first child of the canvas's transform, and the
			// nested prefab goes under its named placeholder.
			Assert.Same(background.transform, canvas.transform.GetChild(0));
			Assert.Equal("nested.Header", nested.transform.parent.name);
			Assert.NotSame(background, nested);
		}

		[Fact]
		public void Appear_LastsWhileTheAppearStatePlays()
		{
			UICanvas canvas = new ResourceManager().Instantiate("UI/UI.Test").GetComponent<UICanvas>();
			Assert.True(canvas.IsAppearing());

			// After 25 frames the appear state is still playing, and after 35 it has ended.
			// Disappear also takes effect within 35 frames: it calls back and deactivates the
			// object.
			RunFrames(25);
			Assert.True(canvas.IsAppearing());

			RunFrames(10);
			Assert.True(canvas.IsAppeared());

			bool disappeared = false;
			canvas.Disappear(() => disappeared = true);
			RunFrames(35);
			Assert.True(disappeared);
			Assert.False(canvas.gameObject.activeSelf);
		}
	}
}
