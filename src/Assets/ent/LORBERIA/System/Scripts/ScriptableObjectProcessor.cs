using UnityEngine;
using System;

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
	}
}
