/*
 * Checks ResourceManager loading: a callback instance is made for each request even when the asset
 * is cached. Assets are read from a registered bundle once its download finishes over UpdateSystem
 * calls.
 */
using System;
using System.IO;
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// Assets from the plain folder, through Resources or a registered asset bundle.
	[Collection("Engine")]
	public class ResourceManagerTests
	{
		readonly ResourceManager m_manager = new ResourceManager();

		public ResourceManagerTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.assetsPath = Path.Combine(AppContext.BaseDirectory, "TestAssets");
		}

		[Fact]
		public void InstantiateWithCallback_SecondTimeFromTheCache_StillGivesAnInstance()
		{
			GameObject first = null, second = null;
			// Both callbacks are asserted right after these calls, so the test expects them to run
			// synchronously, including the cached second call.
			m_manager.Instantiate("UI/UI.Test", go => first = go);
			m_manager.Instantiate("UI/UI.Test", go => second = go);

			Assert.NotNull(first);
			Assert.NotNull(second);
			Assert.NotSame(first, second);
		}

		[Fact]
		public void DownloadedBundle_AssetsAreLoadedFromIt()
		{
			m_manager.AddAssetBundleInfo("UI", "http://127.0.0.1/bundles/ui", 1);
			int remain = -1;
			// The callback reports the downloads still pending, and the test expects this to reach
			// 0.
			m_manager.Download("UI", (info, count) => remain = count);
			// The loop is capped at five updates so that a download which never finishes fails the
			// asserts.
			for (int i = 0; i < 5 && !m_manager.IsDone; ++i) { m_manager.UpdateSystem(); }

			Assert.Equal(0, remain);
			Assert.True(m_manager.IsDownloaded("UI"));
			Assert.Equal("UI.Test", m_manager.LoadAsset("UI/UI.Test").name);
			Assert.Null(m_manager.LoadAsset("UI/UI.None"));
		}
	}
}
