/*
 * Reads a game controller through Unity's legacy Input class. It maps named buttons to fixed
 * KeyCodes and the Horizontal and Vertical axes to one of four directions. SystemUpdate should run
 * each frame to refresh the connected flag from the joystick name list. While no non-empty
 * joystick name is present, every query reports nothing pressed.
 */
using UnityEngine;

namespace LORBERIA
{
	public class MFiController : SystemBase
	{
		public enum MOVE_STATE
		{
			NON = 0,
			RIGHT,
			UP,
			LEFT,
			DOWN,
			MAX_NUM
		}

		public enum INPUT_STATE
		{
			RIGHT = 0,
			UP,
			LEFT,
			DOWN,
			A,
			B,
			X,
			Y,
			L1,
			R1,
			L2,
			R2,
			START,
			SELECT,
			MAX_NUM,
		}

		bool m_isConnected;
		KeyCode[] m_keyCodeList;

		public MFiController()
		{
			m_isConnected = false;
			// SELECT is not assigned here, so it keeps the default KeyCode.None.
			m_keyCodeList = new KeyCode[(int)INPUT_STATE.MAX_NUM];
			m_keyCodeList[(int)INPUT_STATE.A]		= KeyCode.JoystickButton0;
			m_keyCodeList[(int)INPUT_STATE.B]		= KeyCode.JoystickButton1;
			m_keyCodeList[(int)INPUT_STATE.X]		= KeyCode.JoystickButton13;
			m_keyCodeList[(int)INPUT_STATE.Y]		= KeyCode.JoystickButton2;
			m_keyCodeList[(int)INPUT_STATE.L1]		= KeyCode.JoystickButton3;
			m_keyCodeList[(int)INPUT_STATE.R1]		= KeyCode.JoystickButton14;
			m_keyCodeList[(int)INPUT_STATE.L2]		= KeyCode.JoystickButton4;
			m_keyCodeList[(int)INPUT_STATE.R2]		= KeyCode.JoystickButton5;
			m_keyCodeList[(int)INPUT_STATE.START]	= KeyCode.Menu;
			m_keyCodeList[(int)INPUT_STATE.RIGHT]	= KeyCode.RightArrow;
			m_keyCodeList[(int)INPUT_STATE.UP]		= KeyCode.UpArrow;
			m_keyCodeList[(int)INPUT_STATE.LEFT]	= KeyCode.LeftArrow;
			m_keyCodeList[(int)INPUT_STATE.DOWN]	= KeyCode.DownArrow;
		}

		public static bool CheckConnected()
		{
			var list = Input.GetJoystickNames();
			if(null == list){ return false; }
			for(int i = 0, length = list.Length; i < length; i++)
			{
				// Empty names are treated as no controller; one non-empty name is enough to report
				// a connection.
				if(list[i] != string.Empty)
				{
					return true;
				}
			}

			return false;
		}

		public void SystemUpdate()
		{
			//入力取得を行っている.
			int jCount = 0;
			string[] nameList = Input.GetJoystickNames();

			foreach(var name in nameList){
				if(name == string.Empty){ 
					continue;
				}
				jCount++;
			}

			// The flag follows the count: it is set when at least one named joystick is present
			// and cleared when none are.
			if(false == m_isConnected && 0 < jCount)
			{
				m_isConnected = true;
			}
			else
			if(true == m_isConnected && 0 == jCount)
			{
				m_isConnected = false;
			}

		}

		public MOVE_STATE GetMoveState()
		{
			if(false == m_isConnected){ return MFiController.MOVE_STATE.NON; }

			float x = Input.GetAxis("Horizontal");
			float y = Input.GetAxis("Vertical");
			if(0 == x && 0 == y)
			{
				return MOVE_STATE.NON;
			}
			else
			if(Mathf.Abs(x) < Mathf.Abs(y))
			{
				if(0 < y)
				{
					return MOVE_STATE.UP;
				}
				return MOVE_STATE.DOWN;
			}
			else
			{
				if(0 < x)
				{
					return MOVE_STATE.RIGHT;
				}
				return MOVE_STATE.LEFT;
			}
		}

		public bool GetButton(INPUT_STATE key)
		{
			if(false == m_isConnected){ return false; }

			// The enum value indexes m_keyCodeList, so it must be below MAX_NUM.
			return Input.GetKey(m_keyCodeList[(int)key]);
		}

		public bool GetButtonDown(INPUT_STATE key)
		{
			if(false == m_isConnected){ return false; }

			return Input.GetKeyDown(m_keyCodeList[(int)key]);
		}

		public bool IsConnected()
		{
			return m_isConnected;
		}
	}

}//LORBERIA
