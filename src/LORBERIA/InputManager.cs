/*
 * Tracks presses on a registered set of UI buttons, each a GameObject with a 3D or 2D collider,
 * using only the first touch or the left mouse button. Initialize must be called with a camera
 * before any button is added, and UpdateSystem must be called once per frame; after Terminate,
 * calls fail or do nothing until Initialize runs again. Each frame the pointer becomes a viewport
 * position, which is raycast against every button's collider. Each hit result is pushed onto that
 * button's two-entry log, which IsPushed, IsClicked and IsReleased read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA{
	/// <summary>
	/// インプットマネージャー(UI用)
	/// </summary>
	public class InputManager : SystemBase 
	{

		/// <summary>
		/// インプット情報
		/// </summary>
		private class InputInfo
		{
			public GameObject	tButtonObject;	//	対象オブジェクト
			public Collider		tButtonCollider;//	対象コライダー
			public Collider2D	tButtonCollider2D;//	対象コライダー

			/// <summary>入力状態のログ</summary>
			public List<bool> lstInputLog = new List<bool>();

			public InputInfo(GameObject tButtonObj)
			{
				tButtonCollider		= tButtonObj.GetComponent<Collider>();
				tButtonCollider2D	= tButtonObj.GetComponent<Collider2D>();
				tButtonObject		= tButtonObj;
				// Starting with two false entries lets IsClicked and IsReleased index the log from
				// the very first frame.
				lstInputLog.Add(false);
				lstInputLog.Add(false);
			}
		}

		Camera	m_tCamera;
		/// <summary>
		/// When true, a button reports a hit whenever the pointer is over it, even if the press
		/// began elsewhere.
		/// </summary>
		bool	m_bSlideOn;
		Vector2	m_vecNowPosition;
		/// <summary>
		/// Set when a press begins over a registered button and cleared on release. It is one flag
		/// shared by all buttons, so after a press starts on one button, moving onto another also
		/// counts.
		/// </summary>
		bool	m_bIsClickHit;		//	入力が済んでいるかのフラグ
		/// <summary>
		/// Viewport position reported when nothing is pressed. Its negative x is how UpdateSystem
		/// tells no input from input.
		/// </summary>
		readonly Vector2 ERROR_VECTOR2 = new Vector2(-1000,-1000);


		/// <summary>押下の監視情報リスト</summary>
		List<InputInfo> m_lstInputInfo;

		/// <summary>
		/// 初期化
		/// </summary>
		public bool Initialize(Camera tCamera)
		{
			// Fails if already initialized or if no camera is given, so a second Initialize cannot
			// discard the registered buttons.
			if(null != m_lstInputInfo || null == tCamera)
			{
				return false;
			}

			m_tCamera		= tCamera;
			m_lstInputInfo	= new List<InputInfo>();

			return true;
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public bool Terminate()
		{
			if(null == m_lstInputInfo)
			{
				return false;
			}

			m_tCamera		= null;
			// Setting the list to null is what makes the other public methods return false or do
			// nothing after termination.
			m_lstInputInfo	= null;

			return true;
		}

		/// <summary>
		/// インプット更新 ※1フレームに一度呼ぶ必要あり
		/// </summary>
		public void UpdateSystem()
		{
			if(null == m_lstInputInfo)
			{
				return;
			}

			// クリックリリースフラグ更新
			if (IsInputReleased())
			{
				m_bIsClickHit = false;
			}

			// 座標取得
			int unButtonNum = m_lstInputInfo.Count;
			m_vecNowPosition = GetInputPosition();

			for(int i = 0; i < unButtonNum; i++)
			{
				// 押下されたかを判定   (※ビューポートタップ)
				if(0f > m_vecNowPosition.x)
				{
					PushInputInfo(false, i);
				}
				else
				{
					bool bHitFlag = false;

					// 対象コライダーの取得
					InputInfo tInputInfo = m_lstInputInfo[i];

					// 2D
					if(null == tInputInfo.tButtonCollider)
					{
						Collider2D tTarget2D = tInputInfo.tButtonCollider2D;
						if(null != tTarget2D)
						{
							// The viewport point is turned back into screen pixels and then into a
							// world point at the camera's distance from z = 0. For example, a
							// camera at z = -10 gives a depth of 10, so the point lands on the z =
							// 0 plane.
							Vector3 vecScreenPosition = m_tCamera.ViewportToScreenPoint(m_vecNowPosition);
							Vector3 vecWorldPosition = m_tCamera.ScreenToWorldPoint(new Vector3(vecScreenPosition.x, vecScreenPosition.y,-m_tCamera.transform.position.z));

							// A 2D raycast with zero direction reports a collider at that point;
							// only a hit on this button's own collider counts.
							RaycastHit2D raycastHit2D = Physics2D.Raycast(vecWorldPosition, Vector2.zero);
							if(raycastHit2D && tTarget2D == raycastHit2D.collider)
							{
								bHitFlag = true;
							}
						}
					}
					else
					{
						// 対象コライダーの取得
						Collider tTarget = tInputInfo.tButtonCollider;
				
						// タッチ座標からRayを生成
						Ray tRay = m_tCamera.ViewportPointToRay(new Vector3(m_vecNowPosition.x, m_vecNowPosition.y, 0.0f));
						RaycastHit tHit = new RaycastHit();

						// Rayが当たっているかを判定(対象コライダーとRayが当たっていたら検知)
						if(tTarget.Raycast(tRay, out tHit, 1000))
						{
							bHitFlag = true;
						}
					}

					// スライドオンの場合はそのまま入力を通知する (※スライドOFFは一度押下を検知しリリースで戻るまで受け付けない)
					bool bHitInputFlag = false;
					if(true == bHitFlag)
					{
						if(true == m_bSlideOn)
						{
							bHitInputFlag = true;
						}
						else
						{
							// クリック判定が有効 
							if(IsInputClicked())
							{
								m_bIsClickHit = true;
							}

							// クリックが行われていたらボタンを許可
							if(true == m_bIsClickHit)
							{
								bHitInputFlag = true;
							}
						}
					}

					// 入力情報を更新(一番先頭に押下情報を追加)
					PushInputInfo(bHitInputFlag, i);
				}
			}
		}

		/// <summary>
		/// 対象ボタンの追加
		/// </summary>
		public bool AddButton(GameObject tObj)
		{
			// Requires a 3D or 2D collider and an initialized manager. Because && binds tighter
			// than ||, the two collider tests form one group.
			if(null == tObj || null == tObj.GetComponent<Collider>() && null == tObj.GetComponent<Collider2D>() || null == m_lstInputInfo)
			{
				return false;
			}

			// 既にリストに渡されていたらfalseを返す
			if(null != GetInputInfo(tObj))
			{
				return false;
			}

			// Buttons are identified by their list position, so ids from GetButtonId shift when an
			// earlier button is removed.
			m_lstInputInfo.Add(new InputInfo(tObj));
			return true;
		}

		/// <summary>
		/// 対象ボタンの削除
		/// </summary>
		public bool RemoveButton(GameObject tObj)
		{
			if(null == tObj || null == m_lstInputInfo)
			{
				return false;
			}

			InputInfo tInputInfo = GetInputInfo(tObj);
			if(null == tInputInfo)
			{
				return false;
			}

			return m_lstInputInfo.Remove(tInputInfo);
		}

		/// <summary>
		/// 対象ボタンの現在リストをクリア
		/// </summary>
		public bool ClearButton()
		{
			if (null == m_lstInputInfo)
			{
				return false;
			}

			m_lstInputInfo.Clear();

			return true;
		}

		/// <summary>
		/// スライドオンフラグの設定
		/// </summary>
		public void SetSlideOn(bool bFlag)
		{
			m_bSlideOn = bFlag;
		}

		/// <summary>
		/// スライドオンフラグの取得
		/// </summary>
		public bool GetSlideOn()
		{
			return m_bSlideOn;
		}


		/// <summary>
		/// タッチ座標を取得(ビューポート)
		/// 何もタッチしていなかったら(-1000,-1000)
		/// </summary>
		public Vector2 GetTouchPosition()
		{
			return m_vecNowPosition;
		}

		/// <summary>
		/// インデックスを取得
		/// </summary>
		public int GetButtonId(GameObject tButton)
		{
			if(null == m_lstInputInfo || null == tButton)
			{
				return -1;
			}
			
			int nIndex = -1;
			foreach(InputInfo tInputInfo in m_lstInputInfo)
			{
				nIndex++;
				if(tInputInfo.tButtonObject == tButton)
				{
					return nIndex;
				}
			}
			return -1;
		}

		public bool IsPushed(int nId)
		{
			if(null == m_lstInputInfo)
			{
				return false;
			}
			if(0 > nId || m_lstInputInfo.Count <= nId)
			{
				return false;
			}

			return m_lstInputInfo[nId].lstInputLog[0];
		}

		public bool IsClicked(int nId)
		{
			if(null == m_lstInputInfo)
			{
				return false;
			}
			if(0 > nId || m_lstInputInfo.Count <= nId)
			{
				return false;
			}

			// Clicked means hit now but not hit last frame. For example, a log of [true,false]
			// gives true, while [true,true] gives false.
			return m_lstInputInfo[nId].lstInputLog[0] && false == m_lstInputInfo[nId].lstInputLog[1];
		}

		public bool IsReleased(int nId)
		{
			bool bPreFlag = true;

			if(null == m_lstInputInfo)
			{
				return false;
			}
			if(0 > nId || m_lstInputInfo.Count <= nId)
			{
				return false;
			}

			// Released means not hit now but hit last frame, that is, a log of [false,true].
			return false == m_lstInputInfo[nId].lstInputLog[0] && m_lstInputInfo[nId].lstInputLog[1] == bPreFlag;
		}

		//================================================================================
		// ↓↓↓ 以下プライベート ↓↓↓
		//================================================================================

		/// <summary>
		/// タッチ座標を取得(ビューポート)
		/// </summary>
		private Vector3 GetInputPosition()
		{
			Vector3 vecInput;

			// プラットフォーム別に入力位置を取得
			if (IsPlatformPC())
			{
				if (Input.GetMouseButton(0))
				{
					Vector3 vecViewport = m_tCamera.ScreenToViewportPoint(Input.mousePosition);
					// Only the x and y of the viewport point are kept.
					vecInput = new Vector2(vecViewport.x, vecViewport.y);
				}
				else
				{
					vecInput = ERROR_VECTOR2;
				}
			}
			else
			{
				// Only the first touch is used, and only while it is in the Began, Moved or
				// Stationary phase.
				if(0 < Input.touchCount && IsInputPressed())
				{
					Vector3 vecViewport = m_tCamera.ScreenToViewportPoint(Input.GetTouch(0).position);
					vecInput = new Vector2(vecViewport.x, vecViewport.y);
				}
				else
				{
					vecInput = ERROR_VECTOR2;
				}
			}

			return vecInput;
		}

		/// <summary>
		/// 入力情報の格納
		/// </summary>
		private void PushInputInfo(bool bInputFlag, int unButtonIndex)
		{
			List<bool> lstInputLog =  m_lstInputInfo[unButtonIndex].lstInputLog;
			if(null == lstInputLog)
			{
				return;
			}

			// Shifts entries one place toward the end, starting from the last, then writes the new
			// value at index 0. With two entries this copies [0] into [1], so the oldest value is
			// dropped.
			for(int i = 1; i < lstInputLog.Count; i++)
			{
				int nNumber = lstInputLog.Count - (i + 1);
				lstInputLog[nNumber + 1] = lstInputLog[nNumber];
			}
			lstInputLog[0] = bInputFlag;
		}

		/// <summary>
		/// プラットフォームがPCかどうか
		/// </summary>
		private bool IsPlatformPC()
		{
			// The editor counts as PC, so mouse input is used there regardless of the build
			// target.
			if (Application.platform == RuntimePlatform.WindowsPlayer ||
				Application.platform == RuntimePlatform.WindowsWebPlayer ||
				Application.platform == RuntimePlatform.OSXPlayer ||
				Application.platform == RuntimePlatform.OSXWebPlayer ||
				Application.isEditor == true)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// 入力されているかどうか
		/// </summary>
		private bool IsInputPressed()
		{
			if(IsPlatformPC())
			{
				return Input.GetMouseButton(0);
			}
			else
			{
				if(0 == Input.touchCount)
				{
					return false;
				}
				else
				{
					return (TouchPhase.Began == Input.GetTouch(0).phase)  ||
						   (TouchPhase.Moved == Input.GetTouch(0).phase)  ||
						   (TouchPhase.Stationary == Input.GetTouch(0).phase);
				}
			}
		}

		/// <summary>
		/// クリックされたかどうか
		/// </summary>
		private bool IsInputClicked()
		{
			if(IsPlatformPC())
			{
				return Input.GetMouseButtonDown(0);
			}
			else
			{
				if(0 == Input.touchCount)
				{
					return false;
				}
				else
				{
					return (TouchPhase.Began == Input.GetTouch(0).phase);
				}
			}
		}

		/// <summary>
		/// 離されたかどうか
		/// </summary>
		private bool IsInputReleased()
		{
			if(IsPlatformPC())
			{
				return Input.GetMouseButtonUp(0);
			}
			else
			{
				if(0 == Input.touchCount)
				{
					return false;
				}
				else
				{
					return (TouchPhase.Canceled == Input.GetTouch(0).phase)  ||
						   (TouchPhase.Ended == Input.GetTouch(0).phase);
				}
			}
		}

		/// <summary>
		/// インプット情報の取得
		/// </summary>
		private InputInfo GetInputInfo(GameObject tObj)
		{
			foreach(InputInfo tInputInfo in m_lstInputInfo)
			{
				if(tInputInfo.tButtonObject == tObj)
				{
					return tInputInfo;
				}
			}
			return null;
		}
	}
}//namespace
