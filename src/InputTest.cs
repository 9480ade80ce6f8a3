/*
 * Debug display for the virtual joystick. Start builds it on the engine's game camera with
 * targetObj and a 0.7 by 1 rect. Update steps it each frame, and OnGUI prints its state, screen
 * position, input vector and world position in two button boxes.
 */
using UnityEngine;

using LORBERIA;

public class InputTest : MonoBehaviour {

	[SerializeField]
	private GameObject		targetObj;


	private VirtualController m_controller;

	// Use this for initialization
	void Start () 
	{
		Rect rect = new Rect(0,0,0.7f, 1f);
		m_controller = new VirtualJoystick( Bom.BomGameEngine.GetInstance().GetGameCamera(), targetObj, rect);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Steps the controller each frame; OnGUI reads the values it leaves.
		m_controller.SystemUpdate();         
	}

	void OnGUI()
	{
		int state = m_controller.GetInputState();
		Vector2 pos = m_controller.GetInputPosition();
		Vector2 vec = m_controller.GetInputVector();


        string text = "state = " + state + "\n" + ", pos = " + pos.x + ", " + pos.y + "\n" 
						+ ", pos = " + vec.x + ", " + vec.y;

		GUI.Button(new Rect(0f,0f,300f,150f), text);

		Vector2 posWorld = m_controller.GetWorldPosition();

        text = "state = " + state + "\n" + ", pos = " + posWorld.x + ", " + posWorld.y + "\n";

		GUI.Button(new Rect(0f, 310f, 300f, 150f), text);
	}
}
