/*
 * Base UI controller that holds the event and resource managers, builds UI prefabs and wires them
 * to itself. It also keeps a one-shot input flag and runs a timed button "decide" effect.
 * Initialize must run before Instantiate, Preload or SetInputEmulation, and UpdateSystem should
 * run every frame to advance the decide timer. Events come in through InputUIEvent, which queues
 * them on the event manager and then calls the overridable OnUIEvent. The language manager is
 * static, so GetLang is shared by every instance and any instance's Clear empties it.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

namespace LORBERIA
{
	/// <summary>UIコントローラクラス</summary>
	/// <description>ゲーム中のUIアクションに関する制御を担当するクラスです</description>
	public class UIController : SystemBase
	{
		/// <summary>UIイベントを管理するマネージャ</summary>
		private UIEventManager m_uiEventManager = null;

		/// <summary>リソースを管理するマネージャ</summary>
		private ResourceManager m_resourceManager = null;

		/// <summary>継承してUIを管理するゲームオブジェクト</summary>
		private GameObject m_topGameObject = null;

		/// <summary>入力をまたいだ複数フレームの可否</summary>
		/// <description>ゲーム側からの入力要求をのちのフレームに持ち越すことはできないのでフラグで処理を回避する。</description>
		private bool m_hasInput = false;

		/// <summary>
		/// Decide UIオブジェクト
		/// </summary>
		private UIComponent m_decideUIComponent = null;

		/// <summary>
		/// DecideAction発動時間
		/// </summary>
		private float m_decideActionTime = 0f;

		/// <summary>
		/// Decide解除後復帰時間
		/// </summary>
		private float m_decideRestoreTime = 0f;

		/// <summary>
		/// Decide経過時間
		/// </summary>
		private float m_decideTime = 0f;

		/// <summary>
		/// DecideAction
		/// </summary>
		private Action m_decideAction = null;

		/// <summary>
		/// DecideAction発動時間のデフォルト値
		/// </summary>
		public const float DEFAULT_DECIDE_ACTION_TIME = 0.3f;

		/// <summary>
		/// Decide解除後復帰時間のデフォルト値
		/// </summary>
		public const float DEFAULT_DECIDE_RESTORE_TIME = 1f;

		/// <summary>言語設定マネージャ</summary>
		private static LanguageManager m_languageManager = null;


		/// <summary>コンストラクタ</summary>
		public UIController()
		{
		}

		/// <summary>初期化処理</summary>
		public virtual bool Initialize(
			UIEventManager uiEventManager,
			ResourceManager resourceManager,
			LanguageManager languageManager,
			GameObject topGameObject
		)
		{
			m_uiEventManager = uiEventManager;
			m_resourceManager = resourceManager;
			m_topGameObject = topGameObject;

			InitializeLanguage(languageManager);

			// Starts with no decide in progress.
			InitializeDecide();

			return true;
		}

		/// <summary>更新処理</summary>
		public virtual bool UpdateSystem()
		{
			UpdateDecide();

			return true;
		}

		/// <summary>クリア処理</summary>
		public virtual void Clear()
		{
			// After Clear, the Instantiate overloads that use the managers and SetInputEmulation
			// need Initialize to run again.
			m_uiEventManager = null;
			m_resourceManager = null;
			m_topGameObject = null;

			ClearLanguage();
		}

		/// <summary>UIPrefab生成</summary>
		public virtual UIComponent Instantiate(string resourcesPath, GameObject parent = null)
		{
			// Returns null when the resource cannot be instantiated; a scale near zero is reset to
			// one first.
			GameObject prefab = m_resourceManager.Instantiate(resourcesPath, parent);
			if (prefab == null) {
				return null;
			}
			if (prefab.transform.localScale.magnitude < 0.0001f) {
				prefab.transform.localScale = Vector3.one;
			}

			// UIPrefab取得
			UIComponent ui = prefab.GetComponent<UIComponent>();
			if (ui != null) {
				ui.AttachUIController(this);
				// Canvases get the event manager's camera and a cleared decide, and are left at
				// zero scale despite the reset above; then they load background settings and
				// nested prefabs.
				if (ui is UICanvas) {
					(ui as UICanvas).AttachCamera(m_uiEventManager.GetCamera());
					(ui as UICanvas).SetClearDecide(true);
					(ui as UICanvas).transform.localScale = Vector3.zero;
					(ui as UICanvas).LoadBackgroundObjectSettings();
					(ui as UICanvas).LoadNestedPrefab();
				}
			}
			return ui;
		}

		/// <summary>UIPrefab生成</summary>
		public virtual void Instantiate(string resourcesPath, Action<UIComponent> callback, GameObject parent = null)
		{
			// Async version: the callback gets null on failure and the wired component on success;
			// a null callback is allowed.
			m_resourceManager.Instantiate(resourcesPath, (gobj) => {
				if (gobj == null) {
					if (callback != null) {
						callback(null);
					}
					return;
				}
				if (gobj.transform.localScale.magnitude < 0.0001f) {
					gobj.transform.localScale = Vector3.one;
				}
				// UIPrefab取得
				UIComponent ui = gobj.GetComponent<UIComponent>();
				if (ui != null) {
					ui.AttachUIController(this);
					if (ui is UICanvas) {
						(ui as UICanvas).AttachCamera(m_uiEventManager.GetCamera());
						(ui as UICanvas).SetClearDecide(true);
						(ui as UICanvas).transform.localScale = Vector3.zero;
						(ui as UICanvas).LoadBackgroundObjectSettings();
						(ui as UICanvas).LoadNestedPrefab();
					}
				}
				if (callback != null) {
					callback(ui);
				}
			}, parent);
		}


		/// <summary>UIPrefab生成</summary>
		public virtual UIComponent Instantiate(GameObject prefab, GameObject parent = null)
		{
			// Prefab version: reparenting keeps local values and resets scale to one only when a
			// parent is given, and a canvas is still set to zero scale afterward.
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			UIComponent ui = go.GetComponent<UIComponent>();
			if (ui != null) {
				ui.AttachUIController(this);
				if (parent != null) {
					ui.transform.SetParent(parent.transform, false);
					ui.transform.localScale = Vector3.one;
				}
				if (ui is UICanvas) {
					(ui as UICanvas).AttachCamera(m_uiEventManager.GetCamera());
					(ui as UICanvas).SetClearDecide(true);
					(ui as UICanvas).transform.localScale = Vector3.zero;
					(ui as UICanvas).LoadBackgroundObjectSettings();
					(ui as UICanvas).LoadNestedPrefab();
				}
			}
			return ui;
		}

		/// <summary>UI Prefabの先読みを行います</summary>
		public virtual void Preload(string resourcesPath)
		{
			// Instantiates with no parent and destroys the instance at once; nothing is returned.
			GameObject prefab = m_resourceManager.Instantiate(resourcesPath, (GameObject)null);
			if (prefab != null) {
				GameObject.Destroy(prefab.gameObject);
			}
		}

		/// <summary>参照エラー時動作</summary>
		public virtual UIComponent OnReferenceError(UIComponent sender, string name)
		{
			// The default returns null; subclasses may override it to supply a replacement
			// component.
			return null;
		}

		//------------------------------------------------------------------
		// 以下、各プロジェクトで継承して使用する

		/// <summary>UIイベント入力処理</summary>
		/// <description>UIEventでなく一度UICompnentに送っているのは、
		/// メッセージボックスなどでサイズ変更を行っている場合にボタンのオフセット座標をずらす必要があるため。
		/// </description>
		public virtual void OnUIEvent(UIEventData data)
		{
		}

		//------------------------------------------------------------------

		/// <summary>UIEventManagerインスタンスの取得</summary>
		public UIEventManager GetUIEventManager()
		{
			return m_uiEventManager;
		}

		/// <summary>UIControllerの親のゲームオブジェクトの取得</summary>
		public GameObject GetTopGameObject()
		{
			return m_topGameObject;
		}

		/// <summary>ResourceManagerインスタンスの取得</summary>
		public ResourceManager GetResourceManager()
		{
			return m_resourceManager;
		}

		//------------------------------------------------------------------

		/// <summary>ゲームプログラムからの入力</summary>
		public void SetInput()
		{
			// Set by the game side and used up by the next HasInput call.
			m_hasInput = true;
		}

		/// <summary>ゲームプログラムからの入力有無</summary>
		public bool HasInput(bool useDevice = false)
		{
			// この値は決定時にOnPointerDownでのみ設定されますが
			// 単純なクリック時にゲームの処理が位置情報を要求することが前提となっているため
			// フレーム終了時にクリアされる必要がある
			bool use_device = true;

			// Reading clears the flag, so only the first HasInput call after SetInput sees it.
			bool ret = m_hasInput;
			m_hasInput = false;

			use_device = useDevice;
			// With useDevice, a left-click press or a first-touch begin that lands over a UI
			// object also counts, checked directly each call.
			if (use_device) {
				// Unity上での入力
				if (Input.GetMouseButtonDown(0) && EventSystem.current.IsPointerOverGameObject()) {
					ret |= use_device;
				}

				// シミュレータ上での入力
				if (Input.touchCount > 0) {
					if (Input.GetTouch(0).phase == TouchPhase.Began) {
						if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) {
							ret |= use_device;
						}
					}
				}
			}

			return ret;
		}

		/// <summary>ゲーム本体からの入力情報の強制クリア</summary>
		public void ClearInput()
		{
			m_hasInput = false;
		}

		/// <summary>UIイベントの登録</summary>
		/// <description>UIでイベントが発生したら、必ずこの関数を呼び出して集約してください。</description>
		public void InputUIEvent(UIEventData data)
		{
			// The event is dropped silently when no event manager is set, for example after Clear.
			if (m_uiEventManager != null) {
				m_uiEventManager.InputUIEvent(data);
				OnUIEvent(data);
			}
		}

		//------------------------------------------------------------------

		/// <summary>言語変換</summary>
		public static string GetLang(string key)
		{
			// Returns the key unchanged when no language manager is set.
			if (m_languageManager != null) {
				return m_languageManager.GetLang(key);
			} 
			return key;
		}

		/// <summary>言語変換インスタンスの取得</summary>
		public LanguageManager GetLanguageManager()
		{
			return m_languageManager;
		}
		//------------------------------------------------------------------
		
		/// <summary>言語設定マネージャの初期化</summary>
		private void InitializeLanguage(LanguageManager languageManager)
		{
			m_languageManager = languageManager;
		}

		/// <summary>言語設定マネージャの開放</summary>
		private void ClearLanguage()
		{
			m_languageManager = null;
		}

		/// <summary>
		/// Decide設定開始
		/// </summary>
		public void Decide(UIComponent uiComponent, Action action = null, float actionTime = -1f, float restoreTime = -1f)
		{
			// While a decide is active, new requests are ignored, so the first one holds until it
			// finishes. Negative times select the defaults, but 0 is kept, so actionTime 0 fires
			// the action on the next update.
			if (m_decideUIComponent != null) {
				return;
			}
			m_decideUIComponent = uiComponent;
			m_decideActionTime = (actionTime >= 0f) ? actionTime : DEFAULT_DECIDE_ACTION_TIME;
			m_decideRestoreTime = (restoreTime >= 0f) ? restoreTime : DEFAULT_DECIDE_RESTORE_TIME;
			m_decideTime = 0f;
			m_decideAction = action;
		}

		/// <summary>
		/// Decide初期化
		/// </summary>
		public void InitializeDecide()
		{
			ClearDecide();
		}

		/// <summary>
		/// Decideクリア
		/// </summary>
		public void ClearDecide()
		{
			m_decideUIComponent = null;
			m_decideActionTime = 0f;
			m_decideRestoreTime = 0f;
			m_decideTime = 0f;
			m_decideAction = null;
		}

		/// <summary>
		/// Decide中のUIComponent取得
		/// </summary>
		public UIComponent GetDecidedComponent()
		{
			return m_decideUIComponent;
		}

		/// <summary>
		/// Decide更新
		/// </summary>
		public void UpdateDecide()
		{
			// With the defaults the button stays highlighted from the start. The first update at
			// or past 0.3 s runs the action once, and at 1.3 s in total the button returns to
			// normal and the decide ends.
			if (m_decideUIComponent == null) {
				return;
			}
			m_decideTime += Time.deltaTime;
			if (m_decideTime >= m_decideActionTime + m_decideRestoreTime) {
				m_decideUIComponent.SetButtonNormal();
				// 全ての処理が終わったらDecideクリア
				m_decideUIComponent = null;
				m_decideActionTime = 0f;
				m_decideRestoreTime = 0f;
				m_decideAction = null;
			} else {
				if (m_decideTime >= m_decideActionTime) {
					m_decideUIComponent.SetButtonHighlight();
					// 最初の１回だけActionを呼ぶ
					if (m_decideAction != null) {
						// The action is cleared after it runs, so later updates in the highlight
						// window only re-highlight.
						m_decideAction();
						m_decideAction = null;
					}
				} else {
					m_decideUIComponent.SetButtonHighlight();
				}
			}
		}

		/// <summary>UI擬似入力の登録</summary>
		public void SetInputEmulation(string keyName, UIComponent uiComponent)
		{
			m_uiEventManager.SetInputEmulation(keyName, uiComponent);
		}
	} // UIController
}
