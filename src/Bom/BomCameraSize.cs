/*
 * Sizes the camera from a fixed width of 21.5 and an aspect of 0. It adjusts on Awake and Start,
 * then calls the base auto-adjust every frame, including in edit mode.
 */
using UnityEngine;
using LORBERIA;

namespace Bom{
	[ExecuteInEditMode]
	public class BomCameraSize : CameraSizeBase ,ICameraSize {

		//デフォルトは21.5f;決まり次第ここを変更すればカメラは修正されます。
		private const float width = 21.5f;

		public float CameraAspect
		{
			get { return 0f ;}
		}

		public float CameraWidth
		{
			get { return width; }
		}
			
		//オーバーライド==========================
		protected override void Awake() 
		{
			base.Awake ();
			AdjustCamera( CameraAspect ,CameraWidth );
		}

		protected override void Start ()
		{
			base.Start ();
			AdjustCamera( CameraAspect ,CameraWidth );
		}

		private void Update()
		{
			//自動でカメラを調整させるため、ここに記述しておく
			AutoAdjustCamera( CameraAspect ,CameraWidth );

		}
	}
}
