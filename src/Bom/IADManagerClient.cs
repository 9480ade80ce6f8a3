using System;

namespace Bom
{
	/// <summary>
	/// 広告ネットワークごとのマネージャが AdManager に提供する機能
	/// </summary>
	public interface IADManagerClient
	{
		/// <summary>SDK の初期化が済んでいるか</summary>
		bool Initialized();

		/// <summary>インタースティシャル広告を開く</summary>
		/// <param name="adLocation">広告の表示位置</param>
		/// <param name="onOpened">広告を開いた時に呼ばれる</param>
		/// <param name="onFinish">広告を閉じた時に呼ばれる</param>
		void OpenInterstitial(BomType.AD_LOCATION adLocation, Action onOpened, Action onFinish);

		/// <summary>動画広告を再生する</summary>
		/// <param name="adLocation">広告の表示位置</param>
		/// <param name="onFinish">再生の終了時に呼ばれる。最後まで見たら true</param>
		/// <returns>再生を始めたら true</returns>
		bool ShowVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish);

		/// <summary>広告を出せるか</summary>
		bool IsADAvailable(BomType.AD_LOCATION adLocation);
	}
}
