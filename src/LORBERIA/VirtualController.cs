/*
 * Turns touches that start inside a viewport rectangle into an on-screen pad, building on
 * GameInput's per-finger buffer. Each SystemUpdate first runs the base update, then locks onto the
 * first finger pressed inside the area and holds it until that finger lifts. It then asks the
 * overridable hooks for a pad position, a vector from the target object's screen position, and an
 * integer state. The state goes into its own three-frame buffer, so IsClicked, IsPressed and
 * IsReleased compare the latest frame with the one before.
 */
using UnityEngine;

namespace LORBERIA{
	public class VirtualController : GameInput
	{
		public enum INPUT
		{
			NEUTRAL = 0,
		}

		public class Param
		{
			public int partsNum;
			public float	inputDistance;
			public float	targetDistanceLimit;
			public Param(int a_partsNum, float a_inputDistance, float a_targetDistanceLimit)
			{
				partsNum = a_partsNum; inputDistance = a_inputDistance; targetDistanceLimit = a_targetDistanceLimit;
			}
		}

		public struct InputEmulateData
		{
			public KeyCode keyCode;
			public Vector2 nowPosition;
			public Vector2 nowVector;

			public InputEmulateData(KeyCode key, Vector2 pos, Vector2 vec)
			{
				keyCode = key; nowPosition = pos; nowVector = vec;
			}
		}
		protected Param m_param = new Param(
			     4,
			     30.0f,
			     40.0f
			     );

		/// <summary>
		/// A single slot holding the pad state; as in GameInput, slot 1 is read as the latest frame
		/// and slot 2 as the one before.
		/// </summary>
		private DataBuffer<int> m_inputStateBuffer;
		private GameObject m_targetObj;
		private Rect m_controllerArea;
		private Vector2 m_nowVector;
		private Vector2 m_nowPosition;
		private bool m_isAreaTouched;
		private float m_pixcelPerUnit;


		public VirtualController(Camera cam, GameObject targetObj, Rect controllerArea) : base(cam){
			m_inputStateBuffer	= new DataBuffer<int>(1, 3, 0);
			m_targetObj		= targetObj;
			m_controllerArea		= controllerArea;

			//1ユニットあたりのピクセルを算出しておく.
			var zero = cam.WorldToScreenPoint(new Vector3(0.0f, 0.0f, 0.0f));
			var one = cam.WorldToScreenPoint(new Vector3(1.0f, 0.0f, 0.0f));
			m_pixcelPerUnit = Mathf.Abs(one.x-zero.x);
		}

		protected virtual void OnPreUpdate()
		{
		}

		protected virtual int OnInputStateUpdate(Vector2 pos, Vector2 vector)
		{
			// The default returns 0, which IsPressed treats as no input, so a subclass must
			// override this hook for presses to be reported.
			return 0;
		}

		/// <summary>
		/// パッドの中心位置を算出する処理をオーバーライドすることで、バーチャルコントローラに機能を持たせることができる。
		/// </summary>
		protected virtual Vector2 OnPositionUpdate()
		{
			int nowFingerIndex = GetNowFingerIndex();
			if(nowFingerIndex < 0){ return Vector2.zero; }
			return GetScreenPosition();
		}

		/// <summary>
		/// タップ開始地点と現在地点から現在の入力ベクトルを算出する処理をオーバーライドすることで、バーチャルコントローラに機能を持たせることができる。
		/// </summary>
		protected virtual Vector2 OnVectorUpdate()
		{
			int nowFingerIndex = GetNowFingerIndex();
			if(nowFingerIndex < 0){ return Vector2.zero; }
			// The vector runs from the target object's screen position to the finger. For example,
			// a target at (100,100) and a finger at (130,90) gives (30,-10).
			Vector2 tapedPosition = GetCamera().WorldToScreenPoint(m_targetObj.transform.position);
			Vector2 tapPosition = GetScreenPosition();
			return  tapPosition - tapedPosition;
		}

		//====================
		// システム更新
		//
		// [Overrider]
		//====================
		public override void SystemUpdate()
		{
			base.SystemUpdate();
			//入力取得を行っている.
			int nowFingerIndex = GetNowFingerIndex();	
			if(m_isAreaTouched)
			{
				//指離したかみる.
				if(0 <= nowFingerIndex){
					// The locked finger is kept for as long as it stays pressed, even if it moves
					// outside the area.
					if(IsFingerPressed(nowFingerIndex) == false)
					{
						SetNowFingerIndex(-1);
						m_isAreaTouched = false;
					}

				}
			}
			else
			if(IsTouched())
			{
				// This search runs only while no finger is locked; the first pressed finger inside
				// the area, in id order, is taken.
				Vector2[] inputPositionList = GetViewportPositionList();
				for(int id = 0; id < inputPositionList.Length; id++)
				{
					//入力状態のビューポート座標を特得.
					Vector2 vp = inputPositionList[id];
					if(vp == GameInput.INPUT_EMPTY || IsFingerPressed(id) == false)
					{
						continue;
					}
					//指のViewPortPointがControllerAreaに含まれるかをみる。
					if(m_controllerArea.xMin <= vp.x && vp.x <= m_controllerArea.xMax
					   && m_controllerArea.yMin <= vp.y && vp.y <= m_controllerArea.yMax)
					{//入っていたら、NowでとっておいてあるFingerIndexへ格納.
						SetNowFingerIndex(id);
						m_isAreaTouched = true;
						break;
					}
				}
			}


			//現在のパッドの座標を算出する
			m_nowPosition = OnPositionUpdate();
			m_nowVector = OnVectorUpdate();
			int pad = OnInputStateUpdate(m_nowPosition, m_nowVector);
			// The new state is written before the buffer is advanced, following the same
			// Set-then-UpdateSystem order as GameInput.
			m_inputStateBuffer.Set(0, pad);
			
			m_inputStateBuffer.UpdateSystem();

		}

		//====================
		// Setter系
		//====================
		public void SetParam(Param param)
		{
			m_param = param;
		}

		public void SetControllerAreaRect(Rect rect)
		{
			m_controllerArea = rect;
		}

		//====================
		// Getter系
		//====================
		public int GetInputState()
		{
			return m_inputStateBuffer.Get(0, 1);
		}

		public Vector2 GetInputPosition()
		{
			return m_nowPosition;
		}

		public Vector2 GetInputAreaRatio()
		{
			// A zero-size area returns zero instead of dividing by zero below.
			if(m_controllerArea.width == 0.0f || m_controllerArea.height == 0.0f){
				return Vector2.zero;
			}
			var vp = GetViewportPosition();
			var vpDist = vp - m_controllerArea.center;
			// Gives the offset from the area's center in half-widths, from -1 to 1 inside the
			// area. For example, a center x of 0.25, a width of 0.5 and a touch x of 0.5 give 1.
			return new Vector2(vpDist.x/(m_controllerArea.width/2.0f), vpDist.y/(m_controllerArea.height/2.0f));
		}

		public Vector2 GetInputVector()
		{
			return m_nowVector;
		}

		public Vector2 GetControllerPosition()
		{
			return GetCamera().WorldToScreenPoint(m_targetObj.transform.position);
		}

		public void SetControllerPosition(Vector2 pos)
		{
			var cam = GetCamera();
			// The depth is the camera's distance from z = 0, so the object is placed on the z = 0
			// plane.
			m_targetObj.transform.position = GetCamera().ScreenToWorldPoint(new Vector3(pos.x, pos.y, -cam.transform.position.z));
		}

		public Param GetParam()
		{
			return m_param;
		}

		public float GetPixcelPerUnit()
		{
			return m_pixcelPerUnit;
		}

		public GameObject GetTargetObject()
		{
			return m_targetObj;
		}

		public Rect GetControllerAreaRect()
		{
			return m_controllerArea;
		}

		public virtual bool IsClicked()
		{
			return 	(m_inputStateBuffer.Get(0, 1) != 0 && m_inputStateBuffer.Get(0, 2) == 0);
		}

		public virtual bool IsPressed()
		{
			return (m_inputStateBuffer.Get(0, 1) != 0);
		}

		public virtual bool IsReleased()
		{
			return (m_inputStateBuffer.Get(0, 1) == 0 && m_inputStateBuffer.Get(0, 2) != 0);
		}

		public virtual bool IsAreaTouched()
		{
			return m_isAreaTouched;
		}
	}
}//LORBERIA
