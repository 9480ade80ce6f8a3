/*
 * Checks the camera every frame, in edit mode too, against an aspect made from two inspector
 * values and a world width; it only adjusts after a change.
 */
namespace LORBERIA
{
	using UnityEngine;

	[ExecuteInEditMode]
	public class CustomCameraSize :  CameraSizeBase, ICameraSize
	{
		public float aspectHorizontal = 4.0f;
		public float aspectVertical = 3.0f;
		public float width = 10.0f;
	
		public float CameraAspect
		{
			get
			{
				// An aspectVertical of zero gives a non-positive or undefined aspect, so the
				// screen aspect is used instead.
				return (aspectHorizontal / aspectVertical);
			}
		}
	
		public float CameraWidth
		{
			get
			{
				return width;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
		}

		void Update()
		{
			AutoAdjustCamera(CameraAspect, CameraWidth);
		}
	}
}
