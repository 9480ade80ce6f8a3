/*
 * Gives each ScriptableObject subclass T static helpers to load its own asset, from Resources or
 * through a ResourceManager, and to cache that asset and lookups into its items. T names the
 * subclass itself, so Load and LoadAsync return that type directly. LoadCache and FindItem keep
 * results in storage the caller owns, FindItem in an AssetCache that ResourceManager empties
 * whenever it unloads assets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LORBERIA
{
	//-----------------------------------------
	public class ScriptableObjectProcessor<T> : ScriptableObject where T : ScriptableObjectProcessor<T>
	{
		//-----------------------------------------
		///<summary>
		///名前を指定してアセットを読みこみ。
		///</summary>
		//-----------------------------------------
		public static T Load (string path,ResourceManager resourceManager = null)
		{
			System.Object asset = null;
			if (resourceManager == null) {
				asset = Resources.Load(path,typeof(T));
			} else {
				// No callback, so the asset comes back synchronously; as T gives null when the
				// loaded object is of another type.
				asset = resourceManager.LoadAsset(path,typeof(T)) as T;
			}

			T inst = null;

			if (asset != null) {
				inst = (T)asset;
			}

			return inst;
		}


		//-----------------------------------------
		/// <summary>
		/// アセットを読み込み(非同期)
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="resourceManager">Resource manager.</param>
		/// <param name="callback">Callback.</param>
		public static void LoadAsync(string path,ResourceManager resourceManager,Action<bool,T> callback = null)
		{
			// resourceManager must not be null here. The callback may run before this returns, on
			// a cache hit or Resources load, or later from ResourceManager.UpdateSystem; it gets
			// true and null whenever no asset came back, including a bundle not yet downloaded.
			resourceManager.LoadAsset(path,typeof(T),
				(bool isError, UnityEngine.Object asset) => 
				{
					T inst = null;

					if (asset != null)
					{
						inst = (T)asset;
					}

					if(inst == null)
					{
						if(callback != null)
						{
							callback(true,null);
						}

						return;
					}

					if(callback != null)
					{
						callback(false,inst);
					}
				}
			);
		}


		//-----------------------------------------
		/// <summary>
		/// まだ読んでいなければアセットを読み込んで cache に置き、cache を返す
		/// </summary>
		/// <param name="cache">読んだアセットの置き場所.</param>
		/// <param name="path">Path.</param>
		/// <param name="gameEngine">読み込みに使う ResourceManager を持つエンジン.</param>
		protected static T LoadCache(ref T cache, string path, GameEngine gameEngine)
		{
			// A null result is not remembered, so each call tries again until the asset loads.
			if (cache == null) {
				cache = Load(path, gameEngine.GetResourceManager());
			}

			return cache;
		}


		//-----------------------------------------
		/// <summary>
		/// key の項目を表から探す(一度探したらキャッシュ, 無ければ null)
		/// </summary>
		/// <param name="cache">探した結果のキャッシュ.</param>
		/// <param name="key">Key.</param>
		/// <param name="items">表の項目(キャッシュに無いときだけ読む).</param>
		/// <param name="keyOf">項目の key.</param>
		protected static TItem FindItem<TKey,TItem>(ResourceManager.AssetCache<TKey,TItem> cache, TKey key, Func<TItem[]> items, Func<TItem,TKey> keyOf) where TItem : class
		{
			// キャッシュがあればそちらを返して終了
			if (cache.ContainsKey(key)) {
				return cache[key];
			}

			TItem result = null;
			// items() is only called on a cache miss. The scan does not stop at a match, so with
			// duplicate keys the last item wins.
			foreach (var item in items()) {
				if (EqualityComparer<TKey>.Default.Equals(keyOf(item), key)) {
					result = item;
				}
			}

			// キャッシュの保存
			cache[key] = result;

			// A missing key is cached as null too, so it is not searched again until the cache is
			// cleared.
			return result;
		}
	}
}
