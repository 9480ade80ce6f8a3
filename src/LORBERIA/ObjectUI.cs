/*
 * Holds the camera the UI is shown with: Initialize stores it, Clear drops it, and UpdateSystem
 * does nothing here, leaving derived classes to override these virtual methods.
 */
using UnityEngine;

namespace LORBERIA
{
	//------------------------------------------------
	/// <summary>
	/// UAGS用UIマネージャー
	/// GameEngine が初期化・毎フレームの更新・クリアを行います。
	/// </summary>
	public class ObjectUI : SystemBase
	{
		/// <summary>
		/// Null until Initialize and again after Clear.
		/// </summary>
		protected UnityEngine.Camera	m_camera;

		//------------------------------------------------
		/// <summary>
		/// UIを表示するカメラを設定します
		/// </summary>
		public virtual void Initialize(UnityEngine.Camera camera)
		{
			m_camera = camera;
		}

		//------------------------------------------------
		/// <summary>
		/// 毎フレームの更新です
		/// </summary>
		public virtual void UpdateSystem()
		{
		}

		//------------------------------------------------
		/// <summary>
		/// カメラの参照を外します
		/// </summary>
		public virtual void Clear()
		{
			m_camera = null;
		}
	}
}
