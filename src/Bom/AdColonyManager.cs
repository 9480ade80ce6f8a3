/*
 * Implements IADManagerClient with no ad behaviour: it reports itself initialized, reports no ad
 * as available, refuses to show video and does nothing for interstitials. The debug helpers log
 * with a class prefix.
 */
using System;
using UnityEngine;
using LORBERIA;
using System.Diagnostics;

namespace Bom
{
	/// <summary>
	/// AdColony管理クラス
	/// </summary>
	public class AdColonyManager : SystemBase , IADManagerClient
	{
		void _OnUpdateUserAuthData()
		{
			
		}
		
		// 初期化
		public bool Initialized()
		{
			return true;
		}

		// インターステッシャル広告を開く
		public void OpenInterstitial(BomType.AD_LOCATION adLocation, Action onOpened, Action onFinish)
		{
			
		}

		// ビデオ再生
		public bool ShowVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
		{
			return false;
		}
		
		public bool IsADAvailable(BomType.AD_LOCATION adLocation)
		{
			return false;
		}
		
		// 初期化
		private void _Init()
		{
		}

		//動画終了後に呼び出される処理
		void _OnVideoFinished(bool bAdShown)
		{

		}
		
		//-------------------
		// デバッグ表示
		//-------------------
		[Conditional("BOM_DEBUG")] 
		private void _DebugLog(string message)
		{
			// Because of the Conditional attribute, calls to these helpers are removed unless
			// BOM_DEBUG is defined.
			UnityEngine.Debug.Log("AdColonyManager : " + message);	
		}

		//-------------------
		// デバッグ表示
		//-------------------
		[Conditional("BOM_DEBUG")] 
		private void _DebugWarningLog(string message)
		{
	
			UnityEngine.Debug.LogWarning("AdColonyManager : " + message);	
		}
	}
}
