using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The on-screen joystick: a touch in its area centres it, a drag gives 1-4 = right, up, left, down; release gives 0.
	[Collection("Engine")]
	public class VirtualControllerTests
	{
		[Fact]
		public void Joystick_DragDirections_AndRelease()
		{
			PlayerLoop.Reset();
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.orthographic = true;
			camera.transform.position = new Vector3(0f, 0f, -10f);
			var joystick = new VirtualJoystick(camera, new GameObject("Stick"), new Rect(0f, 0f, 0.5f, 1f));

			// A touch at x 1000 falls outside the area and moves nothing.
			Assert.Equal(0, Drag(joystick, 1000f, 300f, 60f, 0f));
			Assert.Equal(1, Drag(joystick, 200f, 300f, 60f, 0f));
			Assert.Equal(2, Drag(joystick, 300f, 300f, 0f, 60f));
			Assert.Equal(4, Drag(joystick, 300f, 300f, 0f, -60f));
		}

		// a drag from neutral just either side of the edge between down and right still gives its direction
		[Fact]
		public void Joystick_DragBesideTheWrapEdge_GivesItsDirection()
		{
			PlayerLoop.Reset();
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.orthographic = true;
			camera.transform.position = new Vector3(0f, 0f, -10f);
			var joystick = new VirtualJoystick(camera, new GameObject("Stick"), new Rect(0f, 0f, 0.5f, 1f));

			// Right by 60 and down by 57 gives right (1). Down by 60 and right by 57 gives down
			// (4), on the edge where the states wrap from 4 to 1.
			Assert.Equal(1, Drag(joystick, 300f, 300f, 60f, -57f));
			Assert.Equal(4, Drag(joystick, 300f, 300f, 57f, -60f));
		}

		// touch at (x, y), move by (dx, dy): the state while held; after release it is neutral again
		static int Drag(VirtualJoystick joystick, float x, float y, float dx, float dy)
		{
			PlayerLoop.Touch(TouchPhase.Began, x, y);
			PlayerLoop.Touch(TouchPhase.Moved, x + dx, y + dy);
			// The joystick gets four frames to take the move.
			Run(joystick, 4);
			int state = joystick.GetInputState();
			PlayerLoop.Touch(TouchPhase.Ended, x + dx, y + dy);
			Run(joystick, 4);
			// Every drag ends in neutral, so the next one starts from it.
			Assert.Equal(0, joystick.GetInputState());
			return state;
		}

		static void Run(VirtualJoystick joystick, int frames)
		{
			for (int i = 0; i < frames; ++i)
			{
				PlayerLoop.RunFrame();
				joystick.SystemUpdate();
			}
		}
	}
}
