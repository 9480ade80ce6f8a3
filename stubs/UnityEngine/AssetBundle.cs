// Part of the stand-in for Unity: an asset bundle is the plain assets folder; a name is a file name in it, or an "Assets/..." path.
using System;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		internal AssetBundle() {}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type) { return AssetLoader.LoadFromBundle(name, type); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object asset = LoadAsset(name, type);
			return new AssetBundleRequest(asset, asset == null ? new Object[0] : new Object[] { asset });
		}

		public Object[] LoadAssetWithSubAssets(string name, Type type)
		{
			Object asset = LoadAsset(name, type);
			return AssetLoader.Typed(asset == null ? new Object[0] : new Object[] { asset }, type);
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type)
		{
			Object[] assets = LoadAssetWithSubAssets(name, type);
			return new AssetBundleRequest(assets.Length > 0 ? assets[0] : null, assets);
		}

		public void Unload(bool unloadAllLoadedObjects) {}
	}

	/// <summary>Done when made: the plain files are read at once.</summary>
	public sealed class AssetBundleRequest : AsyncOperation
	{
		readonly Object m_asset;
		readonly Object[] m_allAssets;

		internal AssetBundleRequest(Object asset, Object[] allAssets)
		{
			m_asset = asset;
			m_allAssets = allAssets;
			m_isDone = true;
		}

		public Object asset { get { return m_asset; } }
		public Object[] allAssets { get { return m_allAssets; } }
	}
}
