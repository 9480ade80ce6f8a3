/*
 * Collects UI events from any thread into a work queue and hands them to the game once per frame.
 * Initialize turns off every GameObject holding an EventSystem, TouchInputModule or
 * StandaloneInputModule and creates its own EventSystem with both modules; Clear destroys that
 * object and turns the saved ones back on. Each UpdateSystem call fakes key-driven button presses,
 * swaps the queues under the lock InputUIEvent uses, and lets senders update their frame state. It
 * then passes the swapped queue to the frame listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORBERIA
{
	/// <summary>UIイベントマネージャクラス</summary>
	/// <description>UIで発生するイベントを管理するクラスです</description>
	public class UIEventManager : SystemBase
	{
		/// <summary>UIイベントの排他的処理用の作業用キュー</summary>
		private Queue<UIEventData> m_workEventQueue = new Queue<UIEventData>();

		/// <summary>UIイベントの排他的処理用の処理待ちキュー</summary>
		private Queue<UIEventData> m_eventQueue = new Queue<UIEventData>();

		/// <summary>UIアクションのカメラ</summary>
		private Camera m_camera = null;

		/// <summary>ボタン擬似入力のマップ</summary>
		private Dictionary<string, UIComponent> m_inputMap = new Dictionary<string, UIComponent>();

		/// <summary>ボタン擬似入力のフレーム削除リスト</summary>
		private List<string> m_inputRemoveList = new List<string>();

		/// <summary>フレーム内で処理したコンポーネントのリスト</summary>
		/// <description>あるオブジェクトに対し、複数フレーム処理をするとフレーム内の状態更新となりません。</description>
		private List<UIComponent> m_inputList = new List<UIComponent>();

		/// <summary>フレーム内で入力が行われたかどうか</summary>
		private bool m_hasInput = false;

		/// <summary>フレーム処理するイベントリスナー</summary>
		private System.Action<Queue<UIEventData>> m_frameEventListener = null;

		/// <summary>現在有効なイベントシステム</summary>
		private GameObject m_currentEventSystem = null;

		/// <summary>Unity標準のイベントシステム</summary>
		private EventSystem m_eventSystem = null;

		/// <summary>待避したイベントシステム</summary>
		private List<GameObject> m_suspendedEventSystems = null;

		/// <summary>待避するイベントシステムの型</summary>
		private static readonly Type[] SuspendEventSystemTypes = new Type[] {
			typeof(EventSystem),
			typeof(TouchInputModule),
			typeof(StandaloneInputModule),
		};

		//-----------------------------------------------------------
		// public
		//-----------------------------------------------------------

		/// <summary>初期化処理</summary>
		public virtual bool Initialize(Camera camera, GameObject parent = null)
		{
			m_camera = camera;


			m_suspendedEventSystems = new List<GameObject>();
			foreach (Type type in SuspendEventSystemTypes) {
				Component[] components = UnityEngine.Object.FindObjectsOfType(type) as Component[];
				foreach (Component component in components) {
					GameObject go = component.gameObject;
					// One GameObject can hold several of these components, so it is disabled and
					// saved only once.
					int index = m_suspendedEventSystems.IndexOf(go);
					if (index < 0) {
						go.SetActive(false);
						m_suspendedEventSystems.Add(go);
					}
				}
			}

			m_currentEventSystem = new GameObject("EventSystem");
			// 作成するゲームオブジェクトの親を指定できるようにする。
			if( parent != null ) {
				m_currentEventSystem.transform.parent = parent.transform;
			}
			m_eventSystem = m_currentEventSystem.AddComponent<EventSystem>();

			// DPIからドラッグ逃げしきい値【ピクセル数】を引き出す
			float dragDistanceMM = (Screen.dpi / 25.4f) * 1.5f;
			m_eventSystem.pixelDragThreshold = (int)dragDistanceMM;

			m_currentEventSystem.AddComponent<TouchInputModule>();
			m_currentEventSystem.AddComponent<StandaloneInputModule>();

			return true;
		}

		/// <summary>クリア処理</summary>
		public virtual bool Clear()
		{
			if (m_currentEventSystem != null) {
				GameObject.Destroy(m_currentEventSystem);
			}

			// Saved objects that have been destroyed since are skipped.
			foreach (GameObject go in m_suspendedEventSystems) {
				if (go != null) {
					go.SetActive(true);
				}
			}

			return true;
		}

		/// <summary>更新処理</summary>
		/// <description>Unity環境上でキュー入れ替えを行います。</description>
		public virtual void UpdateSystem()
		{
			EmulateInput();

			FlipQueue();

			// The listener gets the events queued since the previous update.
			if (m_frameEventListener != null) {
				m_frameEventListener(m_eventQueue);
			}
		}

		/// <summary>UIイベントの登録</summary>
		/// <description>UIでイベントが発生したら、必ずこの関数を呼び出して集約してください。</description>
		public void InputUIEvent(UIEventData data)
		{
			// Uses the same lock as FlipQueue, so an enqueue never lands mid-swap.
			lock (this) {
				m_workEventQueue.Enqueue(data);
			}
		}

		/// <summary>ボタン押下があったかどうか</summary>
		public bool HasInput()
		{
			return m_hasInput;
		}

		//-----------------------------------------------------------

		/// <summary>カメラの取得</summary>
		public Camera GetCamera()
		{
			return m_camera;
		}

		/// <summary>フレーム内処理</summary>
		public void AddFrameEventListener(Action<Queue<UIEventData>> listener)
		{
			// Listeners are combined as a multicast delegate and all receive the same queue.
			m_frameEventListener += listener;
		}

		/// <summary>フレーム内処理の登録解除</summary>
		public void RemoveFrameEventListener(Action<Queue<UIEventData>> listener)
		{
			if (m_frameEventListener != null) {
				m_frameEventListener -= listener;
			}
		}

		/// <summary>ボタン擬似入力登録</summary>
		public void SetInputEmulation(string keyName, UIComponent uiComponent)
		{
			// A second registration under the same key replaces the earlier component.
			m_inputMap[keyName] = uiComponent;
		}

		/// <summary>ボタン擬似入力解除</summary>
		public void UnsetInputEmulation(string keyName)
		{
			m_inputMap.Remove(keyName);
		}

		/// <summary>UIのイベントシステムの取得</summary>
		public EventSystem GetEventSystem()
		{
			return m_eventSystem;
		}

		//-----------------------------------------------------------

		/// <summary>キー擬似入力を行う</summary>
		private void EmulateInput()
		{
			m_inputRemoveList.Clear();

			foreach (KeyValuePair<string, UIComponent> pair in m_inputMap) {
				var key = pair.Key;
				var ui = pair.Value;
				// Destroyed components compare equal to null in Unity; their keys are removed
				// after the loop because the dictionary cannot change during enumeration.
				if (ui == null) {
					m_inputRemoveList.Add(key);
					continue;
				}

				// 対象のキーが押下されたときの処理
				if (Input.GetKeyDown(key)) {
					// マウスが乗ったときの処理
					ui.Invoke(UIEvent.OnPointerEnter);
					// 押下状態になったときの処理
					ui.Invoke(UIEvent.OnPointerDown);
				}
				// 対象のキーが離されたときの処理
				if (Input.GetKeyUp(key)) {
					// 押下状態から話されたときの処理
					ui.Invoke(UIEvent.OnPointerUp);
					// マウスが離れたときの処理
					ui.Invoke(UIEvent.OnPointerExit);
					// クリックが行われたときの処理
					ui.Invoke(UIEvent.OnPointerClick);
				}
			}

			// 登録コンポーネントが削除されていたらマップから削除する
			foreach (string inputKey in m_inputRemoveList) {
				m_inputMap.Remove(inputKey);
			}
		}

		/// <summary>UIイベントキューを反転処理する</summary>
		/// <description>再描画ループ中にキューの中身を反転するため
		/// 事前にロックをかけて、クラス内部で処理キューに登録します。</description>
		private void FlipQueue()
		{
			// ロックを掛けてキュー差し替え
			lock (this) {
				// The queues swap, and the old processed queue is emptied to become the new work
				// queue.
				var tmpQueue = m_workEventQueue;
				m_workEventQueue = m_eventQueue;
				m_eventQueue = tmpQueue;
				m_workEventQueue.Clear();
			}

			// Components that changed state last frame are reset with null before this frame's
			// events are applied.
			foreach (var component in m_inputList) {
				component.OnUpdateFrameUIState(null);
			}
			m_inputList.Clear();

			m_hasInput = false;
			// Events without a sender are skipped. Any PointerDown sets the per-frame input flag,
			// and senders that report a change are kept for the reset on the next flip.
			foreach (UIEventData data in m_eventQueue) {
				if (data.sender == null) {
					continue;
				}

				if (data.ev == UIEvent.OnPointerDown) {
					m_hasInput = true;
				}

				if (data.sender.OnUpdateFrameUIState(data)) {
					m_inputList.Add(data.sender);
				}
			}
		}
	}// UIEventManager
}
