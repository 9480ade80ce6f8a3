/*
 * Drives a uGUI canvas through an appear and disappear cycle whose flags, counters and callbacks
 * live in appearSettings, playing Animator states when they exist. Appear or Disappear marks a
 * transition and starts its state; LateUpdateAppear watches the Animator each frame and, once the
 * state ends or is left, waits a few frames and calls Appeared or Disappeared. Those settle the
 * flags, fire UI events, run the stored callback and set the GameObject active or inactive.
 * Background canvases made from prefabs and nested prefabs found among the children get the same
 * calls, so they follow this canvas. The canvas also sets its scale factor from screen width,
 * plays an aspect-ratio state, and keeps its background canvases one sorting order below itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace LORBERIA
{
	public class UICanvas : UIComponent
	{
#region アニメーションロック数
		/// <summary>
		/// Number of LateUpdates a transition waits for the Animator to enter the requested state
		/// before a different current state counts as finished.
		/// </summary>
		public const int ANIMATION_LOCK_FRAMES = 5;
		/// <summary>
		/// Frames between detecting the end of an animation and calling Appeared or Disappeared.
		/// With 2, the counter is set on frame N, drops to 1 on N+1 and reaches 0 on N+2, where
		/// completion runs.
		/// </summary>
		public const int ANIMATED_LOCK_FRAMES_APPEARING = 2;
		public const int ANIMATED_LOCK_FRAMES_DISAPPEARING = 2;
#endregion
#region 基準となる解像度
		/// <summary>
		/// The scale factor is Screen.width divided by this, so a 1920 px wide screen gives 1.5.
		/// Screen height is not used.
		/// </summary>
		public const int TARGET_WIDTH_PX = 1280;
#endregion

#region アスペクト比
		/// <summary>
		/// Used as upper bounds. An aspect up to 1.333 picks the 4:3 state, up to 1.6 the 16:10
		/// state, and anything wider, including ultra-wide, the 16:9 state.
		/// </summary>
		const float ASPECT4x3 = 4.0f / 3.0f;
		const float ASPECT16x10 = 16.0f / 10.0f;

		[System.Serializable]
		public class AspectInfo
		{
			[Tooltip("画面アスペクト比 4:3 の場合のアニメーション状態名です。空文字列の場合は状態 '4:3' を再生します。アニメーションが無ければ何もおきません。")]
			public string aspect4x3 = string.Empty;
			[Tooltip("画面アスペクト比 16:10 の場合のアニメーション状態名です。空文字列の場合は状態 '16:10' を再生します。アニメーションが無ければ何もおきません。")]
			public string aspect16x10 = string.Empty;
			[Tooltip("画面アスペクト比 16:9 の場合のアニメーション状態名です。空文字列の場合は状態 '16:9' を再生します。アニメーションが無ければ何もおきません。")]
			public string aspect16x9 = string.Empty;
		}
#endregion

#region UI 出現関連処理
		[System.Serializable]
		public class AppearInfo
		{
			[Tooltip("チェックを入れると、キャンバスが非表示の状態で読み込まれます。")]
			public bool disappearedOnStart = false;
			[Tooltip("チェック入れると出現後の CPU 負荷がさがります。")]
			public bool isSmartAppear = false;
			[Tooltip("キャンバスが出現するときのアニメーション状態名です。空文字列の場合は状態 'Appear' を再生します。アニメーションが無ければ即座に出現します。")]
			public string appearStateName = string.Empty;
			[Tooltip("キャンバスが非表示になるときのアニメーション状態名です。空文字列の場合は状態 'Disppear' を再生します。アニメーションが無ければ即座に非表示になります。")]
			public string disappearStateName = string.Empty;

			/// <summary>
			/// Filled by LoadAppearSettings. The default hashes are copied back after every
			/// completed transition, so a state name passed to Appear or Disappear lasts for that
			/// one transition.
			/// </summary>
			[HideInInspector]
			public int appearStateNameHash = 0;
			[HideInInspector]
			public int disappearStateNameHash = 0;
			[HideInInspector]
			public int defaultAppearStateNameHash = 0;
			[HideInInspector]
			public int defaultDisappearStateNameHash = 0;
			[HideInInspector]
			public bool isAppearing = false;
			[HideInInspector]
			public bool isDisappearing = false;
			[HideInInspector]
			public bool isAppeared = false;
			[HideInInspector]
			public bool isDisappeared = false;
			/// <summary>
			/// animationLock counts down only while the Animator has not yet reached the target
			/// state. animatedLock counts down after the end has been seen.
			/// </summary>
			[HideInInspector]
			public int animationLock = 0;
			[HideInInspector]
			public int animatedLock = 0;
			[HideInInspector]
			public System.Action appearedCallback = null;
			[HideInInspector]
			public System.Action disappearedCallback = null;
			/// <summary>
			/// The GameObject's active state is synced to this value. Only Disappeared sets it to
			/// false.
			/// </summary>
			[HideInInspector]
			public bool isActive = true;
		}
		private int m_conditionParameter = 0;
		#endregion
		#region UI インタラクション処理
		[System.Serializable]
		public class InteractionInfo
		{
			[HideInInspector]
			public bool isInteractableControl = false;
			/// <summary>
			/// Seconds, reduced by Time.deltaTime in Update only while isInteractableControl is
			/// true. It can end slightly below zero.
			/// </summary>
			[HideInInspector]
			public float interactionDelay = 0.0f;
			[HideInInspector]
			public bool isInteractable = true;
		};
#endregion
		[System.Serializable]
		public class BackgroundObjectInfo
		{
			public GameObject[] prefabs;
		}

		private Canvas m_canvas;
		private CanvasScaler m_canvasScaler;
		private UICanvas m_frontCanvas;
		private UICanvas m_behindCanvas;
		private bool m_isClearDecide;

		public  AspectInfo aspectSettings;
		private float lastAspect = 0.0f;

		public  AppearInfo appearSettings;
		public  InteractionInfo interactionSettings;
		public  BackgroundObjectInfo backgroundObjectSettings;

		private bool isLoadedBackGround = false;
		/// <summary>
		/// Keyed by the instance name, which is set to the prefab's name. Two prefabs with the same
		/// name make Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, UICanvas> backgroundObjects = new Dictionary<string, UICanvas> ();

		private bool isLoadedNestedPrefab = false;
		private Dictionary<string, UINestedPrefab> m_nestedPrefabs = new Dictionary<string, UINestedPrefab>();

		/// <summary>
		/// The Canvas and CanvasScaler are fetched first, because the appear and scale setup that
		/// follows reads them. That setup runs before base.OnAwake.
		/// </summary>
		protected override void OnAwake()
		{
			m_canvas = GetComponent<Canvas> ();
			m_canvasScaler = GetComponent<CanvasScaler>();

			LoadAppearSettings();
			LoadScaleFactorSettings ();
			LoadAspectSettings ();

			base.OnAwake ();
		}

		/// <summary>
		/// Background and nested prefabs are loaded only here, after Awake. So the first Appear or
		/// Disappeared run from OnAwake does not reach them.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart ();

			LoadBackgroundObjectSettings ();
			LoadNestedPrefab ();
		}

		protected override void OnUpdateUI ()
		{
			base.OnUpdateUI ();
			// Each nested prefab's instance is updated after this canvas's own update.
			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.m_instance.UpdateUI ();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void Update()
		{
			UpdateInteraction();
		}

		/// <summary>
		/// The appear state is advanced in LateUpdate, after the Animator has updated for the
		/// frame, so the state and normalized time it reads are current.
		/// </summary>
		protected virtual void LateUpdate()
		{
			LateUpdateAppear();
		}

		public Canvas GetCanvas()
		{
			return m_canvas;
		}

		public CanvasScaler GetCanvasScaler()
		{
			return m_canvasScaler;
		}

		public int GetSortingOrder ()
		{
			if (m_canvas != null) {
				return m_canvas.sortingOrder;
			}
			return 0;
		}

		public void SetSortingOrder (int order)
		{
			if (m_canvas != null) {
				m_canvas.sortingOrder = order;
				ResetbackgroundObjectsSortingOrder ();
			}
		}

		/// <summary>
		/// With a Canvas, this canvas is sorted offset above the other one and both canvases are
		/// linked. For example, an order of 10 gives 15 here and 14 for this canvas's background
		/// canvases. Without a Canvas, only the sibling index changes.
		/// </summary>
		public void FrontOf (UICanvas uiCanvas, int offset = 5)
		{
			if (m_canvas != null) {
				SetSortingOrder (uiCanvas.GetSortingOrder () + offset);
				uiCanvas.m_frontCanvas = this;
				m_behindCanvas = uiCanvas;
			} else {
				gameObject.transform.SetSiblingIndex (uiCanvas.gameObject.transform.childCount - 1);
			}
		}

		public UICanvas GetFrontCanvas ()
		{
			return m_frontCanvas;
		}

		public UICanvas GetBehindCanvas ()
		{
			return m_behindCanvas;
		}

		/// <summary>
		/// Marks the layout for rebuild and recomputes the scale factor. The aspect state is not
		/// replayed.
		/// </summary>
		public void Rebuild ()
		{
			LayoutRebuilder.MarkLayoutForRebuild (GetRectTransform ());
			ResetScaleFactor();
		}

		public void ResetSize ()
		{
			ResetScaleFactor();
			ResetAspect();
		}

		public void AttachCamera (Camera camera)
		{
			if (m_canvas != null) {
				m_canvas.worldCamera = camera;
			}
		}

		public void SetClearDecide (bool isClearDecide)
		{
			m_isClearDecide = isClearDecide;
		}

		public void ResetScaleFactor()
		{
			if (m_canvasScaler != null) 
			{
				m_canvasScaler.scaleFactor = (float)(Screen.width) / (float)TARGET_WIDTH_PX;
			}
		}

		protected void LoadScaleFactorSettings()
		{
			ResetScaleFactor ();
		}

		/// <summary>
		/// For example, 1920x1080 gives 1.778, which picks the 16:9 state; 1024x768 gives 1.333,
		/// which still falls in the 4:3 branch because the test is less than or equal.
		/// </summary>
		public void ResetAspect()
		{
			float aspect = (float)Screen.width / (float)Screen.height;

			// lastAspect starts at 0, so the first call always continues. After that, changes
			// below 0.003 are ignored, so calls at the same resolution do not replay the state.
			if (Mathf.Abs (lastAspect - aspect) < 0.003f) {
				return;
			}
			// Stored before the state check, so a canvas that lacks the state does not retry until
			// the aspect changes again.
			lastAspect = aspect;

			string animationStateName = null;
			if (aspect <= ASPECT4x3) {
				animationStateName = string.IsNullOrEmpty (aspectSettings.aspect4x3) ? "4:3" : aspectSettings.aspect4x3;
			} else if (aspect <= ASPECT16x10) {
				animationStateName = string.IsNullOrEmpty (aspectSettings.aspect16x10) ? "16:10" : aspectSettings.aspect16x10;
			} else {
				animationStateName = string.IsNullOrEmpty (aspectSettings.aspect16x9) ? "16:9" : aspectSettings.aspect16x9;
			}

			int nameHash = Animator.StringToHash (animationStateName);

			// Only layer 0 is checked for the state.
			if (HasState (nameHash, 0) == false) {
				return;
			}

			PlayAnimation (nameHash, -1, float.NegativeInfinity);
		}

		protected void LoadAspectSettings()
		{
			ResetAspect ();
		}

		/// <summary>
		/// First settles any running transition: an appearing canvas completes, running its old
		/// callback, and a disappearing one finishes hiding. An already appeared canvas has its
		/// flags reset, and Appeared then runs the full completion path at once, with the
		/// OnAppeared event and the new callback but no animation.
		/// </summary>
		public virtual void Appear(string appearStateName, System.Action appearedCallback)
		{
			AppearInfo settings = appearSettings;
			bool isInstantApper = false;

			if (settings.isAppeared) {
				isInstantApper = true;
			} else if (settings.isAppearing) {
				Appeared ();
			} else if (settings.isDisappearing) {
				Disappeared ();
			}

			settings.isAppearing = true;
			settings.isDisappearing = false;
			settings.isAppeared = false;
			settings.isDisappeared = false;
			settings.animationLock = 0;
			settings.animatedLock = 0;
			settings.appearedCallback = appearedCallback;
			settings.disappearedCallback = null;
			settings.isActive = true;

			if (isInstantApper) {
				Appeared ();
				return;
			}

			// Disappeared deactivates the GameObject, so the GameObject is turned back on here
			// before the animation plays.
			if (settings.isActive != gameObject.activeInHierarchy) {
				gameObject.SetActive (settings.isActive);
			}

			// Background and nested canvases get the same state name but no callback.
			foreach (UICanvas child in backgroundObjects.Values) {
				child.Appear (appearStateName);
			}

			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.GetUICanvas().Appear (appearStateName);
			}

			if (string.IsNullOrEmpty (appearStateName) == false) {
				settings.appearStateNameHash = Animator.StringToHash (appearStateName);
			}

			int nameHash = settings.appearStateNameHash;

			// If the state is missing, animationLock stays 0. LateUpdateAppear then sees a state
			// mismatch on its first frame and completes two frames later.
			if (HasState (nameHash, 0)) {
				if (settings.isSmartAppear) {
					SetAnimatorEnable (true);
				}

				PlayAnimation (nameHash, -1, float.NegativeInfinity);
				settings.animationLock = ANIMATION_LOCK_FRAMES;
			}

			// Input stays off during the transition until Appeared turns it back on.
			// GetInteractable only uses this flag when interaction control is on.
			SetInteractable (false);

			Invoke (UIEvent.OnAppear);
		}

		/// <summary>
		/// Mirrors Appear, with two differences: OnDisappear fires before the animation starts, and
		/// isActive stays true, so the object is visible until Disappeared.
		/// </summary>
		public virtual void Disappear (string disappearStateName, System.Action disappearedCallback)
		{
			AppearInfo settings = appearSettings;
			bool isInstantDisappear = false;

			// On an already disappeared canvas, the reset flags make the following Disappeared
			// call run its full path again, with the event, the callback and deactivation.
			if (settings.isDisappeared) {
				isInstantDisappear = true;
			} else if (settings.isAppearing) {
				Appeared ();
			} else if (settings.isDisappearing) {
				Disappeared ();
			}

			settings.isAppearing = false;
			settings.isDisappearing = true;
			settings.isAppeared = false;
			settings.isDisappeared = false;
			settings.animationLock = 0;
			settings.animatedLock = 0;
			settings.appearedCallback = null;
			settings.disappearedCallback = disappearedCallback;
			settings.isActive = true;

			if (isInstantDisappear) {
				Disappeared ();
				return;
			}

			SetInteractable (false);

			Invoke (UIEvent.OnDisappear);

			if (string.IsNullOrEmpty (disappearStateName) == false) {
				settings.disappearStateNameHash = Animator.StringToHash (disappearStateName);
			}

			int nameHash = settings.disappearStateNameHash;

			if (HasState (nameHash, 0)) {
				if (settings.isSmartAppear) {
					SetAnimatorEnable (true);
				}

				PlayAnimation (nameHash, -1, float.NegativeInfinity);
				settings.animationLock = ANIMATION_LOCK_FRAMES;
			}

			if (settings.isActive != gameObject.activeInHierarchy) {
				gameObject.SetActive (settings.isActive);
			}

			foreach (UICanvas child in backgroundObjects.Values) {
				child.Disappear (disappearStateName);
			}

			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.GetUICanvas().Disappear (disappearStateName);
			}
		}

		/// <summary>
		/// The callback is taken and all state is cleared before it runs, so the callback may start
		/// a new Appear or Disappear without losing its own state. When the canvas was already
		/// appeared, only the callback runs, without events or an input change.
		/// </summary>
		public virtual void Appeared()
		{
			AppearInfo settings = appearSettings;

			bool isInstant = false;
			if (settings.isAppeared) {
				isInstant = true;
			}

			System.Action callback = null;

			if (settings.appearedCallback != null) {
				callback = settings.appearedCallback;
			}

			settings.appearStateNameHash = settings.defaultAppearStateNameHash;
			settings.disappearStateNameHash = settings.defaultDisappearStateNameHash;
			settings.isAppearing = false;
			settings.isDisappearing = false;
			settings.isAppeared = true;
			settings.isDisappeared = false;
			settings.animationLock = 0;
			settings.animatedLock = 0;
			settings.appearedCallback = null;
			settings.disappearedCallback = null;
			settings.isActive = true;

			foreach (UICanvas child in backgroundObjects.Values) {
				child.Appeared ();
			}

			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.GetUICanvas().Appeared ();
			}

			// With isSmartAppear, the Animator is off while the canvas is shown. Appear, Disappear
			// and Disappeared turn it back on.
			if (settings.isSmartAppear) {
				SetAnimatorEnable (false);
			}

			if (isInstant) {
				if (callback != null) {
					callback ();
				}
				return;
			}

			SetInteractable (true);

			Invoke (UIEvent.OnAppeared);

			// Background canvases have this set to false when they are loaded.
			if (m_isClearDecide) {
				ClearDecide ();
			}

			if (callback != null) {
				callback ();
			}

			if (settings.isActive != gameObject.activeInHierarchy) {
				gameObject.SetActive (settings.isActive);
			}
		}

		/// <summary>
		/// Sets isActive to false, so after the callback the GameObject is deactivated and its
		/// Canvas disabled. LateUpdateAppear enables the Canvas again on the next transition.
		/// </summary>
		public virtual void Disappeared()
		{
			AppearInfo settings = appearSettings;

			bool isInstant = false;
			if (settings.isDisappeared) {
				isInstant = true;
			}

			System.Action callback = null;

			if (settings.disappearedCallback != null) {
				callback = settings.disappearedCallback;
			}

			settings.appearStateNameHash = settings.defaultAppearStateNameHash;
			settings.disappearStateNameHash = settings.defaultDisappearStateNameHash;
			settings.isAppearing = false;
			settings.isDisappearing = false;
			settings.isAppeared = false;
			settings.isDisappeared = true;
			settings.animationLock = 0;
			settings.animatedLock = 0;
			settings.appearedCallback = null;
			settings.disappearedCallback = null;
			settings.isActive = false;

			foreach (UICanvas child in backgroundObjects.Values) {
				child.Disappeared ();
			}

			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.GetUICanvas().Disappeared ();
			}

			if (settings.isSmartAppear) {
				SetAnimatorEnable (true);
			}

			if (isInstant) {
				if (callback != null) {
					callback ();
				}
				return;
			}

			SetInteractable (false);

			Invoke (UIEvent.OnDisappeared);

			if (callback != null) {
				callback ();
			}

			if (settings.isActive != gameObject.activeInHierarchy) {
				gameObject.SetActive (settings.isActive);
			}

			if (m_canvas != null && m_canvas.enabled) {
				m_canvas.enabled = false;
			}
		}

		public void Appear()
		{
			Appear (null, null);
		}

		public void Disappear()
		{
			Disappear (null, null);
		}

		public void Appear(string appearStateName)
		{
			Appear (appearStateName, null);
		}

		public void Disappear(string disappearStateName)
		{
			Disappear (disappearStateName, null);
		}

		public void Appear(System.Action appearedCallback)
		{
			Appear (null, appearedCallback);
		}

		public void Disappear(System.Action disappearedCallback)
		{
			Disappear (null, disappearedCallback);
		}

		public bool IsAppeared()
		{
			return appearSettings.isAppeared;
		}

		public bool IsDisappeared()
		{
			return appearSettings.isDisappeared;
		}

		public bool IsAppearing()
		{
			return appearSettings.isAppearing;
		}

		public bool IsDisappearing()
		{
			return appearSettings.isDisappearing;
		}

		/// <summary>
		/// Defaults to the full paths "Base Layer.Appear" and "Base Layer.Disappear", hashed and
		/// kept as the defaults to restore. It then starts either hidden, through Disappeared, or
		/// by playing Appear.
		/// </summary>
		protected void LoadAppearSettings()
		{
			AppearInfo settings = appearSettings;

			string showStateName    = "Base Layer.Appear";
			if (string.IsNullOrEmpty (settings.appearStateName) == false) {
				showStateName = settings.appearStateName;
			}
			string disappearStateName = "Base Layer.Disappear";
			if (string.IsNullOrEmpty (settings.disappearStateName) == false) {
				disappearStateName = settings.disappearStateName;
			}

			settings.appearStateNameHash = Animator.StringToHash (showStateName);
			settings.disappearStateNameHash = Animator.StringToHash (disappearStateName);
			settings.defaultAppearStateNameHash = settings.appearStateNameHash;
			settings.defaultDisappearStateNameHash = settings.disappearStateNameHash;
			settings.isAppearing = false;
			settings.isDisappearing = false;
			settings.appearedCallback = null;
			settings.disappearedCallback = null;
			settings.isActive = true;

			if (settings.disappearedOnStart) {
				Disappeared ();
			} else {
				Appear ();
			}
		}

		/// <summary>
		/// Each phase first counts down animatedLock and completes when it hits zero. Otherwise it
		/// keeps the Canvas enabled, waits through animationLock, and arms animatedLock once the
		/// state has ended.
		/// </summary>
		protected void LateUpdateAppear()
		{
			AppearInfo settings = appearSettings;

			if (settings.isAppearing) {
				if (settings.animatedLock > 0) {
					--settings.animatedLock;
					if (settings.animatedLock <= 0) {
						settings.animatedLock = 0;
						Appeared ();
					}
					return;
				}

				if (m_canvas != null) {
					if (!m_canvas.enabled) {
						m_canvas.enabled = true;
					}
				}

				int animStateNameHash = GetAnimationShortNameHash ();
				float animNormalizedTime = GetAnimationNormalizedTime ();

				// Waits up to ANIMATION_LOCK_FRAMES frames for the Animator to enter the state,
				// and clears the lock as soon as it does. With a lock of 5 and no entry, frames 1
				// to 5 return early and frame 6 falls through, where the mismatch counts as
				// finished.
				if (settings.animationLock > 0) {
					if (animStateNameHash != settings.appearStateNameHash) {
						--settings.animationLock;
						return;
					}
					settings.animationLock = 0;
				}

				// The animation counts as done when it reaches the end or the Animator has moved
				// to another state.
				if (animStateNameHash != settings.appearStateNameHash || animNormalizedTime >= 1.0f) {
					settings.animatedLock = ANIMATED_LOCK_FRAMES_APPEARING;
				}
			} else if (settings.isDisappearing) {
				if (settings.animatedLock > 0) {
					--settings.animatedLock;
					if (settings.animatedLock <= 0) {
						settings.animatedLock = 0;
						Disappeared ();
					}
					return;
				}

				if (m_canvas != null) {
					if (!m_canvas.enabled) {
						m_canvas.enabled = true;
					}
				}

				int animStateNameHash = GetAnimationShortNameHash ();
				float animNormalizedTime = GetAnimationNormalizedTime ();

				if (settings.animationLock > 0) {
					if (animStateNameHash != settings.disappearStateNameHash) {
						--settings.animationLock;
						return;
					}
					settings.animationLock = 0;
				}

				if (animStateNameHash != settings.disappearStateNameHash || animNormalizedTime >= 1.0f) {
					settings.animatedLock = ANIMATED_LOCK_FRAMES_DISAPPEARING;
				}
			}
		}

		private void UpdateInteraction()
		{
			InteractionInfo settings = interactionSettings;

			if (settings.isInteractableControl) {
				if (settings.interactionDelay > 0.0f) {
					settings.interactionDelay -= Time.deltaTime;
				}
			}
		}

		/// <summary>
		/// Runs once. Without a controller, the prefab is instantiated and parented with its local
		/// values kept; otherwise the controller creates it under this object.
		/// </summary>
		public void LoadBackgroundObjectSettings()
		{
			if (isLoadedBackGround) {
				return;
			}
			isLoadedBackGround = true;

			foreach (GameObject settingsPrefab in backgroundObjectSettings.prefabs) {
				if (settingsPrefab != null) {
					UICanvas prefab;
					if (m_uiController == null) {
						prefab = Instantiate (settingsPrefab).GetComponent<UICanvas> ();
						prefab.transform.SetParent (transform, false);
					} else {
						prefab = m_uiController.Instantiate (settingsPrefab, gameObject) as UICanvas;
					}
					// Sibling index 0 draws it first among its siblings, and its own sorting order
					// is set one below this canvas at the end.
					prefab.gameObject.transform.SetSiblingIndex (0);
					prefab.SetVisibility (true);
					// Renamed to the prefab's name, which drops the "(Clone)" suffix so
					// GetBackgroundUICanvas can find it by prefab name.
					prefab.name = settingsPrefab.name;
					prefab.gameObject.transform.localScale = Vector3.one;
					prefab.SetClearDecide (false);
					backgroundObjects.Add (prefab.name, prefab);
				}
			}

			ResetbackgroundObjectsSortingOrder ();
		}

		public void LoadNestedPrefab ()
		{
			if (isLoadedNestedPrefab) {
				return;
			}
			isLoadedNestedPrefab = true;

			// By default GetComponentsInChildren returns only active objects and includes this
			// object itself. Entries are keyed by GameObject name, so duplicate names make Add
			// throw.
			UINestedPrefab[] nestedPrefabs = GetComponentsInChildren<UINestedPrefab> ();
			m_nestedPrefabs.Clear ();
			for (int i = 0; i < nestedPrefabs.Length; ++i) {
				m_nestedPrefabs.Add (nestedPrefabs [i].gameObject.name, nestedPrefabs [i]);
			}

			foreach (UINestedPrefab nestedPrefab in m_nestedPrefabs.Values) {
				nestedPrefab.LoadPrefab (m_uiController);
			}
		}

		/// <summary>
		/// Each background canvas is set one below this canvas. Its own SetSortingOrder in turn
		/// moves its backgrounds one lower still.
		/// </summary>
		private void ResetbackgroundObjectsSortingOrder ()
		{
			int myOrder = GetSortingOrder ();

			foreach (UICanvas child in backgroundObjects.Values) {
				child.SetSortingOrder (myOrder - 1);
			}
		}

		public UICanvas GetBackgroundUICanvas (string name)
		{
			if (backgroundObjects.ContainsKey (name)) {
				return backgroundObjects [name];
			}
			return null;
		}

		public UICanvas GetNestedPrefabUICanvas (string name)
		{
			if (m_nestedPrefabs.ContainsKey (name)) {
				return m_nestedPrefabs [name].GetUICanvas ();
			}
			Debug.LogWarning ("BomSequenceBase::GetNestedPrefabUICanvas " + name + " is not found...");
			Debug.LogWarning ("  keys...");
			foreach (string key in m_nestedPrefabs.Keys) {
				Debug.LogWarning ("  " + key);
			}
			return null;
		}

		public void SetConditionParameter(int condition)
		{
			m_conditionParameter = condition;
		}

		public int GetConditionParameter()
		{
			return m_conditionParameter;
		}

		public void SetInteractableControl(bool isInteractableControl)
		{
			interactionSettings.isInteractableControl = isInteractableControl;
		}

		public void SetInteractable(bool isInteractable)
		{
			var	interactionSettings = this.interactionSettings;
			interactionSettings.isInteractable = isInteractable;
		}

		public void SetInteractionDelay(float time)
		{
			var interactionSettings = this.interactionSettings;
			interactionSettings.interactionDelay = time;
		}

		/// <summary>
		/// With interaction control off, this always returns true. With it on, it returns false
		/// while the delay is still positive, then the stored flag; for example,
		/// SetInteractionDelay(0.5f) blocks input for about half a second of Updates.
		/// </summary>
		public bool GetInteractable()
		{
			var	interactionSettings = this.interactionSettings;

			if (interactionSettings.isInteractableControl) {
				if (interactionSettings.interactionDelay > 0.0f) {
					return false;
				}
				return interactionSettings.isInteractable;
			}
			return true;
		}
	}
}
