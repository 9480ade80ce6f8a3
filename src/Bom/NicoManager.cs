/*
 * Holds placeholders for a live-broadcast mode. Apart from a static Enable flag that starts as
 * true and a popup flag reset by the constructor, every method either returns false or does
 * nothing.
 */
using UnityEngine;
using LORBERIA;

namespace Bom {

	/// <summary>
	/// ニコ生互換マネージャ
	/// </summary>
	public class NicoManager : SystemBase
	{
		public enum CameraPosition
		{
			TopLeft, TopRight, 
			BottomLeft, BottomRight,
		}

		/// <summary>
		/// ニコ生モードの有無を保持するフラグ.
		/// </summary>
		private static bool m_enable = true;
		public static bool Enable {
			get {
				return m_enable;
			}
			set {
				m_enable = value;
			}
		}

		/// <summary>
		/// ポータルが開かれていることを表すフラグ.
		/// </summary>
		private static bool m_isOpenedNicoPopup;

		/// <summary>
		/// Initializes a new instance of the <see cref="NicoManager"/> class.
		/// </summary>
		public NicoManager ()
		{
			// The flag is static, so constructing any instance resets it for all instances.
			m_isOpenedNicoPopup = false;
		}

		private void InitializeCameraPreview ()
		{
		}


		public static bool IsEnable ()
		{
			// Returns false regardless of the Enable property, so callers checking IsEnable treat
			// the mode as off.
			return false;
		}

		public void OpenPortal ()
		{
		}

		private void DoOpenPortal ()
		{
		}


		public bool IsPaused ()
		{
			// Paused and publishing states are always reported as false.
			return false;
		}

		public bool IsPublishing ()
		{
			return false;
		}

		public void SetCameraPos (CameraPosition pos)
		{
		}

		public void SetCameraPos (float x, float y)
		{
		}

		public void SetCameraSize (float width, float hight)
		{
		}

		public void SetPause (bool flag)
		{
		}

		public void OnApplicationPause (bool flag)
		{
		}

		/// <summary>
		/// ニコ生判定を終了した際に呼び出されます。
		/// </summary>
		private void OnStartedPublishing ()
		{
			// DebugLog is empty, so these publishing callbacks have no effect.
			DebugLog ("OnStartedPublishing");
		}

		/// <summary>
		/// ニコ生中の前面遷移を検知した際に呼び出されます。
		/// </summary>
		private void OnPausedPublishing ()
		{
			DebugLog ("OnPausedPublishing");
		}

		/// <summary>
		/// ニコ生判定が終了した際に呼び出されます。
		/// </summary>
		private void OnStoppedPublishing ()
		{
			DebugLog ("OnStoppedPublishing");
		}

		/// <summary>
		/// 画面上に表示されている広告プレビューの著作権表記を表示させます.
		/// </summary>
		public static void ShowCopyRight ()
		{
		}

		private void UpdateAD ()
		{
		}

		private void DebugLog (string message)
		{
		}

	}

}
