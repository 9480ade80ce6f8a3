/*
 * Base behaviour for UI elements. It turns Unity pointer enter, exit, down, up and click
 * callbacks, drag begin and end, emulated clicks and messages into UIEventData. Each event passes
 * through an optional UIController, then this component's OnDispatch hook, then its listener
 * chain, then up the chain of ancestor UICanvas objects. Awake finds the nearest ancestor UICanvas
 * and builds a name-keyed map of referenced components; Start localizes "lang:" text and may
 * disable the behaviour. Thin wrappers read or write sibling Text, Image, Toggle, Slider,
 * ScrollRect, Button, CanvasGroup and Animator components, skipping or returning a default when
 * that sibling is absent. Hover and press flags are kept by UpdateUIState, driven from outside
 * through OnUpdateFrameUIState.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace LORBERIA
{
    /// <summary>
    /// UAGSで使用するすべてのUIコンポーネントの基底クラスになります。
    /// </summary>
    public class UIComponent : ObjectBase , IPointerUpHandler , IPointerDownHandler , IPointerClickHandler , IPointerEnterHandler , IPointerExitHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Inspector switches read at startup: defaultDisabled is checked at the end of Awake, and
        /// nonInteractable is checked in Start, which may also force it on.
        /// </summary>
        [Serializable]
        public class UserInterfaceSettings {
            /// <summary>
            /// When true, Awake deactivates the GameObject only after canvas lookup, reference
            /// loading and the OnAwake event, so a hidden component is still fully set up.
            /// </summary>
            [Tooltip("チェックを入れるとこのコンポーネント起動時に非表示になります。デバッグアイテムの表示に利用できます。")]
            public bool defaultDisabled = false; // 初期状態で表示off
            /// <summary>
            /// Read only in Start. A Text sibling with non-empty text sets it to true whatever the
            /// inspector says, and SetButtonEnable rewrites it.
            /// </summary>
            [Tooltip("チェックを入れるとこのコンポーネントはユーザ入力に反応しないようになります。下にあるボタンに入力を通過させる場合にチェックを入れて下さい。")]
            public bool nonInteractable = false; // イベント発行不可
        };

        /// <summary>
        /// Animator parameter names used by UpdateUIState on pointer enter and exit; each empty
        /// string skips its step.
        /// </summary>
        [Serializable]
        public class AnimationTriggerSettingsInfo {
            /// <summary>
            /// Fired as a trigger on pointer exit.
            /// </summary>
            [Tooltip("通常状態の場合に発行するアニメーショントリガです。空文字列の場合は何も発行しません。")]
            public string onNormal = string.Empty; // 通常状態
            /// <summary>
            /// Fired as a trigger on pointer enter.
            /// </summary>
            [Tooltip("ボタンに対してカーソルをホバーした場合に発行するアニメーショントリガです。空文字列の場合は何も発行しません。")]
            public string onHover = string.Empty; // カーソルが上にある時
            /// <summary>
            /// Used as an Animator bool, not a trigger: set true on enter and false on exit.
            /// </summary>
            [Tooltip("ボタンを押した場合に発行するアニメーショントリガです。空文字列の場合は何も発行しません。")]
            public string onPress = string.Empty; // 押されている時
        };

        public UserInterfaceSettings userInterfaceSettings = new UserInterfaceSettings();

        /// <summary>
        /// Turned into m_referenceMap by LoadReferenceSettings, keyed by each referenced
        /// GameObject's name, and then set to null.
        /// </summary>
        [Tooltip("この UI コンポーネントが保持している UI への参照です。この情報はプログラマが使用します。")]
        [SerializeField]
        private UIComponent[] m_referenceSettings = new UIComponent[0];

        /// <summary>
        /// Nearest UICanvas above this transform, never this object itself; events bubble to it.
        /// Refreshed in Awake and whenever the parent changes, cleared in OnDestroy.
        /// </summary>
        private UICanvas					m_parentUICanvas = null;
        /// <summary>
        /// Multicast delegate of every listener added here. If this object is a UICanvas, it also
        /// runs for events bubbled up from components below it.
        /// </summary>
        private Action<UIEventData>			m_eventListeners = null;
        /// <summary>
        /// Filled in Awake; the Animator wrappers read this field directly, so before Awake they do
        /// nothing.
        /// </summary>
        private Animator					m_animator = null;
        private RectTransform				m_rectTransform = null;
        /// <summary>
        /// Raw template text, such as a "lang:" key, kept so each formatting pass starts from it
        /// instead of from the already formatted display text.
        /// </summary>
        private string						m_langText = null;
        /// <summary>
        /// Last parameters given to SetFormatValue; Start reuses them if they arrived before it
        /// ran.
        /// </summary>
        private object[]					m_langParameters = null;
        /// <summary>
        /// Name-to-component map built in LoadReferenceSettings and handed out live by
        /// GetUIComponents.
        /// </summary>
        private Dictionary<string, UIComponent> m_referenceMap = new Dictionary<string, UIComponent>();
        public AnimationTriggerSettingsInfo m_animationTriggerSettings;
        /// <summary>
        /// Optional controller; when set it sees every dispatched event before anything else, and
        /// the Decide listener helpers require it.
        /// </summary>
        protected UIController				m_uiController = null;
        /// <summary>
        /// m_isPressed, m_isReleased and m_isDown are set by UpdateUIState and cleared together
        /// when it receives null data.
        /// </summary>
        private bool						m_isPressed = false;
        private bool						m_isReleased = false;
        private bool						m_isDown = false;
        /// <summary>
        /// 1 after pointer enter, 0 after pointer exit or a change of interactability; IsPressing
        /// tests it above zero.
        /// </summary>
        private int							m_pressingCount = 0;
        private Button						m_button = null;
        /// <summary>
        /// Button image sprite remembered so SetButtonNormal can restore it after
        /// SetButtonHighlight swapped in the pressed sprite.
        /// </summary>
        private Sprite						m_buttonNormalSprite = null;

        #region イベント
        /// <summary>
        /// IPointerDownHandler
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Only a real pointer down reaches SetInput; the emulated sequence in Click dispatches
            // OnPointerDown without it.
            Dispatch(UIEvent.OnPointerDown, this, null,eventData);
            if (m_uiController != null)
            {
                m_uiController.SetInput();
            }
        }

        /// <summary>
        /// IPointerUpHandler
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerUp(PointerEventData eventData)
        {
            // The sender is always this component and the Unity event data rides along in
            // baseEventData.
            Dispatch(UIEvent.OnPointerUp, this, null,eventData);
        }

        /// <summary>
        /// IPointerClickHandler
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            Dispatch(UIEvent.OnPointerClick, this, null,eventData);
        }

        /// <summary>
        /// IPointerEnterHandler
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            Dispatch(UIEvent.OnPointerEnter, this, null,eventData);
        }

        /// <summary>
        /// IPointerExitHandler
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerExit(PointerEventData eventData)
        {
            Dispatch(UIEvent.OnPointerExit, this, null,eventData);
        }

        /// <summary>
        /// ドラッグが開始した場合に発生するイベントです。
        /// </summary>
        /// <param name="eventData">イベントデータ</param>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Drag events have no interactability gate here, and the drag listener helpers add
            // none either.
            Dispatch(UIEvent.OnBeginDrag, this, null, eventData);
        }

        /// <summary>
        /// ドラッグが終了した場合に発生するイベントです。
        /// </summary>
        /// <param name="eventData">イベントデータ</param>
        public void OnEndDrag(PointerEventData eventData)
        {
            Dispatch(UIEvent.OnEndDrag, this, null, eventData);
        }
        #endregion

        /// <summary>
        /// 起動時に呼び出されます。
        /// </summary>
        protected virtual void Awake()
        {
            // Caches are filled first so OnAwake overrides and OnAwake listeners can rely on them.
            m_animator = GetAnimator();
            m_rectTransform = GetRectTransform();
            // The parent canvas must be known before the first dispatch, or the OnAwake event
            // would not bubble upward.
            AttachToParentCanvas();
            // The base OnAwake builds the reference map, so GetReference works from here on.
            OnAwake();
            // Goes through Dispatch like input, so it reaches the controller if one is already
            // set, this component's listeners and the ancestor canvases.
            Invoke(UIEvent.OnAwake);

            // Hidden last, after all setup. Unity runs Start only once the object is active, so a
            // default-disabled component reaches Start when first shown.
            if (userInterfaceSettings.defaultDisabled) {
                SetVisibility(false);
            }
        }

        /// <summary>
        /// 起動開始時に呼び出されます。
        /// </summary>
        protected virtual void Start()
        {
            // OnStart runs before text and button handling, OnStarted after, once interactability
            // has been settled.
            OnStart();
            Invoke(UIEvent.OnStart);

            // Non-null only with a Text sibling; empty text leaves interactability and
            // localization untouched.
            var text = GetText();
            if(!string.IsNullOrEmpty(text))
            {
                // Any component showing text becomes non-interactable, which further down disables
                // this behaviour.
                if (!userInterfaceSettings.nonInteractable) {
                    // テキストを保持している場合は自動で非インタラクティブ
                    userInterfaceSettings.nonInteractable = true;
                }

                // 多言語対応
                if (text.StartsWith("lang:"))
                {
                    // A "lang:" text is kept as the template and replaced by its lookup through
                    // UIController.GetLang, formatted with any parameters SetFormatValue stored
                    // earlier.
                    m_langText = text;
                    if (m_langParameters != null)
                    {
                        SetFormatText(m_langText, m_langParameters);
                    }
                    else
                    {
                        SetText(m_langText);
                    }
                }
            }

            // 入力イベントステート
            m_button = GetComponent<Button>();
            // Remembers the button's starting sprite; if the Button had no image here,
            // SetButtonHighlight fills it in on first use.
            if( m_button != null && m_button.image != null ){
                m_buttonNormalSprite = m_button.image.sprite;
            }

            // 非インタラクティブなら動作不要
            if (userInterfaceSettings.nonInteractable) {
                // Disabling the behaviour makes GetComponentInteractable false, so Click does
                // nothing until SetComponentInteractable(true) or a button helper re-enables it.
                this.enabled = false;
            }

            // Runs after nonInteractable may have disabled the behaviour, so overrides see the
            // final state.
            OnStarted();
            Invoke( UIEvent.OnStarted );
        }

        /// <summary>
        /// 削除された場合に呼び出されます。
        /// </summary>
        protected virtual void OnDestroy()
        {
            // The canvas link is dropped before the event fires, so OnDestroy reaches the
            // controller and this component's own listeners but no ancestor canvas.
            DetachFromParentCanvas();
            Invoke(UIEvent.OnDestroy);
        }

        /// <summary>
        /// 親オブジェクトが変更された場合に呼び出されます。
        /// </summary>
        protected virtual void OnTransformParentChanged()
        {
            // Attach detaches first anyway; the point is a fresh ancestor search so bubbling
            // follows the new hierarchy before the parent-changed event fires.
            DetachFromParentCanvas();
            AttachToParentCanvas();
            OnParentChanged();
            Invoke(UIEvent.OnParentChanged);
        }

        /// <summary>
        /// アプリケーションに中断状態が変化した場合に呼び出されます。
        /// </summary>
        /// <param name="isPaused">アプリケーションの中断状態です。true時：中断</param>
        protected virtual void OnApplicationPause(bool isPaused)
        {
            // Uses the Button cached in Start; with none, pause changes nothing. On resume the
            // button is enabled even if it was disabled before the pause.
            if (m_button != null)
            {
                if (isPaused)
                {
                    m_button.enabled = false;
                }
                else
                {
                    m_button.enabled = true;
                }
            }
        }

        /// <summary>
        /// 起動時に呼び出されます。
        /// </summary>
        protected virtual void OnAwake()
        {
            // Overrides must call base.OnAwake, otherwise m_referenceMap stays empty and every
            // GetReference falls through to OnReferenceError.
            LoadReferenceSettings();
        }

        /// <summary>
        /// 起動開始時に呼び出されます。
        /// </summary>
        protected virtual void OnStart()
        {
        }

        protected virtual void OnStarted() { }

        /// <summary>
        /// このコンポーネントに対するイベントが発行された時に呼び出されます。
        /// </summary>
        /// <param name="data">発行したイベントのデータ。</param>
        protected virtual void OnDispatch(UIEventData data)
        {
        }

        /// <summary>
        /// 親オブジェクトが変更された場合に呼び出されます。
        /// </summary>
        protected virtual void OnParentChanged()
        {
        }

        /// <summary>
        /// このコンポーネントへのインタラクションイベント発行時に呼び出されます。
        /// </summary>
        protected virtual void OnInteraction()
        {
        }

        /// <summary>
        /// 情報のUI表示を更新します。
        /// </summary>
        protected virtual void OnUpdateUI()
        {
        }

        /// <summary>
        /// クリック操作をエミュレートします。表示中かつ入力可能な場合のみイベントを発行します。
        /// </summary>
        public void Click()
        {
            // Gate uses activeInHierarchy and this behaviour's enabled flag; the parent canvas's
            // interactability is checked later, inside the listener helpers.
            if (GetVisibility() && GetComponentInteractable())
            {
                // Emulates the full down, up, click sequence with null Unity event data, so
                // listeners must not assume baseEventData is set.
                Dispatch(UIEvent.OnPointerDown, this, null, null);
                Dispatch(UIEvent.OnPointerUp, this, null, null);
                Dispatch(UIEvent.OnPointerClick, this, null, null);
            }
        }

        /// <summary>
        /// 指定したイベントを発行します。
        /// </summary>
        /// <param name="ev">発行するイベント。</param>
        public void Invoke(UIEvent ev)
        {
            // The event carries no message and no Unity event data.
            Dispatch(ev, this, null, null);
        }

        /// <summary>
        /// メッセージイベントを発行します。
        /// </summary>
        /// <param name="message">送信するメッセージ。</param>
        public void Message(string message)
        {
            // The text travels in UIEventData.message and bubbles like any event;
            // AddMessageEventListener filters for it.
            Dispatch(UIEvent.OnMessage, this, message, null);
        }

        /// <summary>
        /// この UI の子コンポーネントを含むすべてのコンポーネントの表示を更新します。
        /// </summary>
        public void UpdateUI()
        {
            // Updates this component, then recurses into each referenced component other than
            // itself and nulls. With no visited set, references must not form a cycle of two or
            // more components.
            OnUpdateUI();
            foreach( KeyValuePair<string,UIComponent> e in GetUIComponents() )
            {
                if (e.Value != this && e.Value != null) {
                    e.Value.UpdateUI();
                }
            }
        }

        /// <summary>
        /// アタッチしている親の UICanvas を返します。
        /// </summary>
        /// <returns>アタッチしている親の UICanvas</returns>
        public UICanvas GetParentUICanvas()
        {
            return m_parentUICanvas;
        }

        /// <summary>
        /// 親の UICanvas にアタッチする。
        /// </summary>
        private void AttachToParentCanvas()
        {
            DetachFromParentCanvas();
            // Re-searched every time instead of kept, so the link always reflects the current
            // hierarchy.
            m_parentUICanvas = FindParentUICanvas();
        }

        /// <summary>
        /// 親の UICanvas から切り離す。
        /// </summary>
        private void DetachFromParentCanvas()
        {
            if (m_parentUICanvas != null)
            {
                m_parentUICanvas = null;
            }
        }

        /// <summary>
        /// 親の UICanvas を見つける。
        /// </summary>
        /// <returns>見つかった UICanvas。</returns>
        private UICanvas FindParentUICanvas()
        {
            // Starts at the parent so a UICanvas never finds itself; returns the closest ancestor
            // UICanvas, or null after passing the root.
            var transform = base.transform.parent;
            while (transform != null)
            {
                var uicanvas = transform.gameObject.GetComponent<UICanvas>();
                if (uicanvas != null)
                {
                    return uicanvas;
                }
                transform = transform.transform.parent;
            }
            return null;
        }

        /// <summary>
        /// 親の Canvas component を返す。
        /// </summary>
        /// <returns>親の Canvas component。</returns>
        private Canvas GetParentCanvas()
        {
            // Null without a parent UICanvas; otherwise that canvas supplies its Canvas.
            if (m_parentUICanvas == null)
            {
                return null;
            }
            return m_parentUICanvas.GetCanvas();
        }

		#region イベント制御
        /// <summary>
        /// このコンポーネントに対するイベントを発行します。
        /// </summary>
        /// <param name="ev">発行するイベント。</param>
        /// <param name="sender">発行するイベントの送信者。</param>
        /// <param name="message">発行するイベントの追加メッセージ。</param>
        private void Dispatch(UIEvent ev, UIComponent sender, string message, BaseEventData baseEventData)
        {
            // Sender stays the originating component all the way up, so ancestor listeners can
            // tell which child raised the event.
            var data = new UIEventData{
                ev = ev,
                sender = sender,
                message = message,
                baseEventData = baseEventData
            };
            // Order is controller, this component's OnDispatch, then listeners and ancestors.
            // Anything a listener changes in the controller happens after the controller already
            // saw the event.
            if (m_uiController != null)
            {
                m_uiController.InputUIEvent( data );
            }
            OnDispatch( data );
            DispatchUpwards(data);
        }

        /// <summary>
        /// 上位の UI に対してイベントを発行します。
        /// </summary>
        /// <param name="data">イベントデータ。</param>
        private void DispatchUpwards(UIEventData data)
        {
            // Listeners of this component first, then the parent canvas repeats just these two
            // steps with the same data; ancestors' controller hook and OnDispatch are not called.
            if (m_eventListeners != null)
            {
                m_eventListeners.Invoke(data);
            }
            if (m_parentUICanvas != null)
            {
                // 親で継続してイベント発行
                m_parentUICanvas.DispatchUpwards(data);
            }
        }

        /// <summary>
        /// 子のコンポーネントを削除します。
        /// </summary>
        public void RemoveChildren()
        {
            // Destroy is deferred to the end of the frame, so the child list does not change while
            // this loop runs and the children still exist until then.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }
		#endregion

		#region ユーザ入力制御
        /// <summary>
        /// UI 用のコントローラを設定します。
        /// </summary>
        /// <param name="controller">UI 用のコントローラ</param>
        public void SetUIController( UIController controller ){
            // Sets only this component; AttachUIController also covers referenced ones.
            m_uiController = controller;
        }

        /// <summary>
        /// UI 用のコントローラを各コンポーネントに渡します。
        /// </summary>
        /// <param name="controller">UI 用のコントローラ</param>
        public void AttachUIController(UIController controller)
        {
            // Reaches this component and the entries of its reference map, one level deep;
            // components referenced only by those entries keep their old controller.
            var components = GetUIComponents();
            SetUIController(controller);
            foreach (var com in components)
            {
                com.Value.SetUIController(controller);
            }
        }

        /// <summary>
        /// 入力のエミュレートを設定します。
        /// </summary>
        /// <param name="keyName">入力の名前。</param>
        public void SetInputEmulation(string keyName)
        {
            // Ignored until a controller is set.
            if (m_uiController == null)
            {
                return;
            }
            m_uiController.SetInputEmulation(keyName, this);
        }
		#endregion

        /// <summary>
        /// この UIComponent が UICanvas かを判定します。
        /// </summary>
        /// <returns>判定結果。</returns>
        public bool IsCanvas()
        {
            return this is UICanvas;
        }

        /// <summary>
        /// Animator を返します。
        /// </summary>
        /// <returns>Animator。</returns>
        public Animator GetAnimator()
        {
            // Looked up once and cached; while no Animator exists the field stays null and each
            // call looks it up again.
            return m_animator ?? (m_animator = GetComponent<Animator>());
        }


        /// <summary>
        /// RectTransform を返します。
        /// </summary>
        /// <returns>RectTransform。</returns>
        public RectTransform GetRectTransform()
        {
            // Same caching as GetAnimator.
            return m_rectTransform ?? (m_rectTransform = GetComponent<RectTransform>());
        }

        /// <summary>
        /// ワールド座標系上の矩形を返します。
        /// </summary>
        /// <returns>ワールド座標系上の矩形。</returns>
        /// <param name="cam">ワールド矩形を算出するカメラ情報。</param>
        public Rect GetWorldRect(Camera cam)
        {
            var rectTransform = GetRectTransform();
            if (rectTransform == null || cam == null)
            {
                return new Rect(0, 0, 0, 0);
            }
            // The rect comes from anchorMin and anchorMax read as viewport fractions of the camera
            // view; pivot, offsets and size are ignored.
            var anchorMax = rectTransform.anchorMax;
            var anchorMin = rectTransform.anchorMin;
            // z is the distance from the camera, so -cam.z puts the points on the world z = 0
            // plane for a camera looking down +z. min is the top-left corner (anchorMin.x,
            // anchorMax.y), max the bottom-right.
            var min = cam.ViewportToWorldPoint(new Vector3(anchorMin.x, anchorMax.y, -cam.transform.position.z));
            var max = cam.ViewportToWorldPoint(new Vector3(anchorMax.x, anchorMin.y, -cam.transform.position.z));
            // Example: anchors (0,0) to (1,1), orthographic camera at the origin with size 5 and
            // aspect 2: top-left (-10,5), bottom-right (10,-5), giving Rect(-10,-5,20,10).
            return new Rect(min.x, max.y, max.x - min.x, min.y - max.y);
        }

        /// <summary>
        /// 座標を返します。
        /// </summary>
        public Vector2 GetPosition()
        {
            var rectTransform = GetRectTransform();
            if (rectTransform != null)
            {
                // World position; converting the Vector3 to Vector2 drops z.
                return rectTransform.position;
            }
            return Vector2.zero;
        }

        /// <summary>
        /// 座標を変更します。
        /// </summary>
        /// <param name="pos">変更する座標。</param>
        public void SetPosition(Vector2 pos)
        {
            var rectTransform = GetRectTransform();
            if (rectTransform != null)
            {
                // The Vector2 converts to a Vector3 with z = 0, so any existing z is overwritten.
                rectTransform.position = pos;
            }
        }

        /// <summary>
        /// テキストを返します。
        /// </summary>
        /// <returns>The text.</returns>
        public string GetText()
        {
            // Null without a Text sibling, which Start and SetFormatValue treat as having no text.
            var uitext = GetComponent<Text>();
            if (uitext != null)
            {
                return uitext.text;
            }
            return null;
        }

        /// <summary>
        /// テキストを設定します。
        /// </summary>
        /// <param name="text">設定する文字列。</param>
        public void SetText(string text)
        {
            var uitext = GetComponent<Text>();
            if (uitext != null)
            {
                // Every string passes through UIController.GetLang, so plain text and "lang:" keys
                // take the same path.
                var lang = UIController.GetLang(text);
                uitext.text = lang;
            }
        }

        /// <summary>
        /// テキストのフォントカラーを設定します。
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetTextColor(Color color)
        {
            var uitext = GetComponent<Text>();
            if (uitext != null)
            {
                uitext.color = color;
            }
        }

        /// <summary>
        /// テキストを設定します。
        /// </summary>
        /// <param name="text">設定する文字列。</param>
        /// <param name="parameters">テキストに使用するパラメータ</param>
        public void SetFormatText(string text, params object[] parameters)
        {
            // Lookup comes first, so placeholders are counted in the translated string.
            var lang = UIController.GetLang(text);
            var length = parameters.Length;
            // With zero parameters nothing is stripped, so the text must then contain no
            // placeholders.
            if (0 < length)
            {
                // Removes {n}, {n+1}, ... with n the parameter count, stopping at the first one
                // absent, so string.Format is not handed an index beyond its arguments. Example:
                // "{0}/{1} {2}{3}" with two parameters strips {2} and {3}, then stops at {4}. A
                // gap ends it: "{0} {3}" with two parameters strips nothing.
                int i = length;
                while (true)
                {
                    var ph = "{" + i + "}";
                    if (!(lang.Contains(ph)))
                    {
                        break;
                    }
                    lang = lang.Replace(ph, string.Empty);
                    i++;
                }
            }
            // The formatted result goes through SetText, so GetLang is applied a second time.
            SetText(string.Format(lang, parameters));
        }

        /// <summary>
        /// フォーマットテキスト情報を設定します。
        /// </summary>
        /// <param name="parameters">パラメータ群</param>
        public void SetFormatValue(params object[] parameters)
        {
            // Stored before anything else, so a call made before Start still takes effect when
            // Start localizes.
            m_langParameters = parameters;
            // The template is captured once; later calls format from it. Example: template "HP
            // {0}": SetFormatValue(5) shows "HP 5", then SetFormatValue(7) shows "HP 7" instead of
            // formatting "HP 5" again.
            if (string.IsNullOrEmpty(m_langText))
            {
                m_langText = GetText();
            }
            // Without a Text sibling m_langText stays null and nothing is formatted.
            if (m_langText != null)
            {
                SetFormatText(m_langText, parameters);
            }
        }

        /// <summary>
        /// テキストのアラインメントを設定します。
        /// </summary>
        /// <param name="anchor">TextAnchor.UpperCenter など。</param>
        public void SetTextAlignment(TextAnchor anchor)
        {
            var uitext = GetComponent<Text>();
            if (uitext != null)
            {
                uitext.alignment = anchor;
            }
        }

        #region CanvasGroup
        /// <summary>
        /// CanvasGroup を返します。
        /// </summary>
        /// <returns>CanvasGroup</returns>
        public CanvasGroup GetCanvasGroup()
        {
            return GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// CanvasGroup のアルファ値を設定します。
        /// </summary>
        /// <param name="a">設定する値 [0.0 ~ 1.0]</param>
        public void SetCanvasGroupAlpha(float a)
        {
            var group = GetCanvasGroup();
            if (group != null)
            {
                // Clamped into [0,1]: 1.5 becomes 1 and -0.2 becomes 0.
                if (a > 1.0f)
                {
                    a = 1.0f;
                }else{
                    if( a < 0.0f ){
                        a = 0.0f;
                    }
                }

                group.alpha = a;
            }
        }

        /// <summary>
        /// CanvasGroup のアルファ値を取得します。
        /// </summary>
        /// <returns>値 [0.0 ~ 1.0]</returns>
        public float GetCanvasGroupAlpha()
        {
            var group = GetCanvasGroup();
            if (group != null)
            {
                return group.alpha;
            }
            // 0 without a CanvasGroup, which cannot be told apart from a fully transparent group.
            return 0.0f;
        }
        #endregion CanvasGroup

        #region InputField
        /// <summary>
        /// 入力テキストを返します。
        /// </summary>
        /// <returns>The input text.</returns>
        public string GetInputText()
        {
            var input = GetComponent<InputField>();
            if (input != null)
            {
                return input.text;
            }
            // Null without an InputField, so callers can tell no field from an empty field.
            return null;
        }

        /// <summary>
        /// 入力用テキストを設定します。
        /// </summary>
        /// <param name="text">Text.</param>
        public void SetInputText(string text)
        {
            var input = GetComponent<InputField>();
            if (input != null)
            {
                input.text = text;
            }
        }
        #endregion InputField

        #region Image
        /// <summary>
        /// Image を返します。
        /// </summary>
        /// <returns>The image.</returns>
        public Image GetImage()
        {
            return GetComponent<Image>();
        }

        /// <summary>
        /// Imageスプライトを設定します。
        /// </summary>
        /// <param name="sprite">スプライト</param>
        public void SetImage(Sprite sprite)
        {
            var image = GetComponent<Image>();
            if (image != null)
            {
                // Replaces only the sprite; colour and other Image settings stay.
                image.sprite = sprite;
            }
        }

        /// <summary>
        /// Imageの色を設定します。
        /// </summary>
        /// <param name="color">色</param>
        public void SetImageColor(Color color)
        {
            var image = GetComponent<Image>();
            if (image != null)
            {
                image.color = color;
            }
        }

        /// <summary>
        /// RawImageテクスチャを設定します。
        /// </summary>
        /// <param name="text">Texture</param>
        public void SetRawImage(Texture text)
        {
            var image = GetComponent<RawImage>();
            if (image != null)
            {
                // Affects a RawImage sibling, not the Image used by SetImage.
                image.texture = text;
            }
        }
        #endregion Image

        #region Toggle
        /// <summary>
        /// トグルを返します。
        /// </summary>
        /// <returns>The toggle.</returns>
        public Toggle GetToggle()
        {
            return GetComponent<Toggle>();
        }

        /// <summary>
        /// Toggleのチェック状態を取得します。
        /// </summary>
        /// <returns>オン表示かを示すフラグ</returns>
        public bool IsOn()
        {
            var toggle = GetToggle();
            if (toggle != null)
            {
                // False without a Toggle, the same as an unchecked one.
                return toggle.isOn;
            }
            return false;
        }

        /// <summary>
        /// Toggleを設定します。
        /// </summary>
        /// <param name="on">チェック状態</param>
        public void SetOn(bool on)
        {
            var toggle = GetToggle();
            if (toggle != null)
            {
                toggle.isOn = on;
            }
        }

        /// <summary>
        /// Toggleのチェック状態が変更された時のイベント処理を行うUnityActionを設定します。
        /// </summary>
        /// <param name="OnValueChanged">チェック状態変更時に呼び出される UnityAction。</param>
        public void SetOnToggleValueChangedEvent(UnityEngine.Events.UnityAction<bool> OnValueChanged)
        {
            var toggle = GetToggle();
            if (toggle != null)
            {
                // Listeners accumulate on the Toggle's event; nothing here removes them.
                toggle.onValueChanged.AddListener(OnValueChanged);
            }
        }
        #endregion Toggle

        #region Slider
        /// <summary>
        /// スライダーを返します。
        /// </summary>
        /// <returns>The slider.</returns>
        public Slider GetSlider()
        {
            return GetComponent<Slider>();
        }

        /// <summary>
        /// スライダーの値を返します。
        /// </summary>
        /// <returns>The value.</returns>
        public float GetValue()
        {
            var slider = GetSlider();
            if (slider != null)
            {
                return slider.value;
            }
            // 0 without a Slider, the same as a slider at zero.
            return 0.0f;
        }

        /// <summary>
        /// スライダーの値を設定します。
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(float value)
        {
            var slider = GetSlider();
            if (slider != null)
            {
                slider.value = value;
            }
        }

        /// <summary>
        /// スライダーの最大値を設定します。
        /// </summary>
        /// <param name="value">値</param>
        public void SetMaxValue(float value)
        {
            var slider = GetSlider();
            if (slider != null)
            {
                // Only the upper bound changes; minValue is left as it was.
                slider.maxValue = value;
            }
        }
        #endregion Slider

        #region ScrollRect
        /// <summary>
        /// ScrollRectを返します。
        /// </summary>
        /// <returns>The scroll rect.</returns>
        public ScrollRect GetScrollRect()
        {
            return GetComponent<ScrollRect>();
        }

        /// <summary>
        /// スクロール位置を返します。
        /// </summary>
        /// <returns>スクロール位置の値</returns>
        public float GetScrollPosition()
        {
            var scrollRect = GetScrollRect();
            if (scrollRect != null)
            {
                // Vertical axis only; 1 is the top of the content and 0 the bottom.
                return scrollRect.verticalNormalizedPosition;
            }
            // Without a ScrollRect, reports 1, the top position.
            return 1.0f;
        }

        /// <summary>
        /// スクロール位置の設定。
        /// </summary>
        /// <param name="pos">スクロール位置を設定する値</param>
        public void SetScrollPosition(float pos)
        {
            var scrollRect = GetScrollRect();
            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = pos;
            }
        }
        #endregion

        #region Button
        /// <summary>
        /// ボタンの有効化無効化を切り替えます
        /// </summary>
        /// <param name="isInteractive">true 有効 false 無効</param>
        public void SetButtonInteractive(bool isInteractive)
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                // Differs from SetButtonEnable only in leaving
                // userInterfaceSettings.nonInteractable unchanged; both also toggle this
                // behaviour.
                button.interactable = isInteractive;
                this.enabled = isInteractive;
            }
        }

        /// <summary>
        /// ハイライトさせます。(UIControllerに利用)
        /// </summary>
        public void SetButtonHighlight()
        {
            var button = GetComponent<Button>();
            if( button != null ){
                // Writes the pressed look straight onto the image instead of through the
                // Selectable transition; other transition modes see no change.
                switch( button.transition ){
                    case Selectable.Transition.ColorTint: {
                        button.image.color = button.colors.pressedColor;
                        break;
                    }
                    case Selectable.Transition.SpriteSwap: {
                        if( m_buttonNormalSprite == null ){
                            // Caches the normal sprite if Start could not, so SetButtonNormal can
                            // put it back.
                            m_buttonNormalSprite = button.image.sprite;
                        }
                        button.image.sprite = button.spriteState.pressedSprite;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ハイライトを削除します。(UIControllerに利用)
        /// </summary>
        public void SetButtonNormal()
        {
            var button = GetComponent<Button>();
            // Skipped while the button is not interactable, so a highlight applied before
            // disabling stays until this runs again on an interactable button.
            if( button != null && button.IsInteractable() ){
                switch( button.transition ){
                    case Selectable.Transition.ColorTint: {
                        button.image.color = button.colors.normalColor;
                        break;
                    }
                    case Selectable.Transition.SpriteSwap: {
                        // Without a cached sprite the pressed sprite stays in place.
                        if( m_buttonNormalSprite != null ){
                            button.image.sprite = m_buttonNormalSprite;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ボタンを有効化・無効化します。
        /// </summary>
        /// <param name="flag">有効にするならtrueを指定</param>
        public void SetButtonEnable(bool flag)
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.interactable = flag;
                // Keeps the inspector flag in step with the button and this behaviour's enabled
                // state.
                userInterfaceSettings.nonInteractable = !flag;
                this.enabled = flag;
            }
        }
        #endregion Button

        #region Visibility & Interactive
        /// <summary>
        /// 表示状態を返します。
        /// </summary>
        /// <returns>表示状態</returns>
        public bool GetVisibility()
        {
            // activeInHierarchy, so false while any ancestor is inactive, even after
            // SetVisibility(true).
            return gameObject.activeInHierarchy;
        }

        /// <summary>
        /// 表示状態を設定します。
        /// </summary>
        /// <param name="isVisible">表示フラグ true で表示する</param>
        public void SetVisibility(bool isVisible)
        {
            // Acts on activeSelf, the object's own flag; showing a child of a hidden parent sets
            // the flag but GetVisibility stays false.
            if(gameObject != null && gameObject.activeSelf != isVisible)
            {
                gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// 表示状態を設定します。非表示の場合は削除されます。
        /// </summary>
        /// <param name="isVisible">表示フラグ false の場合は削除されます。</param>
        public void FixVisibility(bool isVisible)
        {
            if (!isVisible)
            {
                // Destroy is deferred to the end of the frame; OnDestroy then drops the canvas
                // link and fires its event.
                Destroy(gameObject);            
            }else{
                SetVisibility(true);
            }
        }

        /// <summary>
        /// このコンポーネントへの入力の状態を返します。
        /// </summary>
        public bool GetComponentInteractable()
        {
            return enabled;
        }

        /// <summary>
        /// 入力状態を設定します。
        /// </summary>
        /// <param name="isInteractable">入力可能かを示すフラグ true で入力可能になる</param>
        public void SetComponentInteractable(bool isInteractable)
        {
            // Acts only on a change. Press flags and count are reset so a component re-enabled
            // mid-hover starts clean, while m_isDown is left as is.
            if (this.enabled != isInteractable)
            {
                this.enabled = isInteractable;
                m_isPressed = false;
                m_isReleased = false;
                m_pressingCount = 0;

                // Every Selectable on this GameObject, such as a Button, Toggle or Slider, follows
                // the same flag.
                var uiselectable = GetComponents<Selectable>();
                foreach (var selectable in uiselectable)
                {
                    selectable.interactable = isInteractable;
                }
            }
        }

        /// <summary>
        /// この UI コンポーネント以下のすべてのコンポーネントに対して、コンポーネントへの入力状態を設定します。
        /// </summary>
        /// <param name="isInteractive">入力可能かを示すフラグ。true で入力可能になる。</param>
        public void SetAllComponentInteractable(bool isInteractive)
        {
            // Applies to referenced components only, one level deep; this component is included
            // only if it appears in its own map.
            foreach (var entry in GetUIComponents())
            {
                if (entry.Value != null)
                {
                    entry.Value.SetComponentInteractable(isInteractive);
                }
            }
        }

        #endregion Visibility & Interactive

        #region Animation
        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="paramName">Animator パラメータ名。</param>
        /// <param name="value">値</param>
        public void SetInteger(string paramName, int value)
        {
            // These three setters need only the Animator; unlike SetTrigger they also run while
            // the object is inactive.
            if (m_animator != null)
            {
                m_animator.SetInteger(paramName, value);
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="paramName">Animator パラメータ名。</param>
        /// <param name="value">値</param>
        public void SetFloat(string paramName, float value)
        {
            if (m_animator != null)
            {
                m_animator.SetFloat(paramName, value);
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="paramName">Animator パラメータ名。</param>
        /// <param name="value">値</param>
        public void SetBool(string paramName, bool value)
        {
            if (m_animator != null)
            {
                m_animator.SetBool(paramName, value);
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="value">Animator パラメータ名。</param>
        public void SetTrigger( string value )
        {
            if (m_animator != null)
            {
                // Skipped while the object is inactive in the hierarchy.
                if( this.gameObject.activeInHierarchy ){
                    m_animator.SetTrigger(value);
                }
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="value">Animator パラメータ名。</param>
        /// <param name="num">値</param>
        public void SetTrigger(string value, int num)
        {
            // Despite the name, these overloads set an int, float or bool parameter, not a
            // trigger; they share only the inactive-object check.
            if (m_animator != null)
            {
                if (this.gameObject.activeInHierarchy)
                {
                    m_animator.SetInteger(value, num);
                }
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="value">Animator パラメータ名。</param>
        /// <param name="num">値</param>
        public void SetTrigger(string value, float num)
        {
            if (m_animator != null)
            {
                if (this.gameObject.activeInHierarchy)
                {
                    m_animator.SetFloat(value, num);
                }
            }
        }

        /// <summary>
        /// Animator パラメータを設定します。
        /// </summary>
        /// <param name="value">Animator パラメータ名。</param>
        /// <param name="flag">値</param>
        public void SetTrigger(string value, bool flag)
        {
            if (m_animator != null)
            {
                if (this.gameObject.activeInHierarchy)
                {
                    m_animator.SetBool(value, flag);
                }
            }
        }

        /// <summary>
        /// リピートされた Animator の再生開始位置を 0.0f から 1.0f の間で設定します。例として 0.5f を設定すると、アニメーションの再生位置は最初から半分の位置になります。
        /// </summary>
        /// <param name="normalizedTime">アニメーションの再生開始位置。</param>
        public void SetAnimationNormalizedTime(float normalizedTime)
        {
            if (m_animator != null)
            {
                // Passes a null state name and layer -1 with the given time; 0.5 starts halfway
                // through.
                m_animator.Play(null, -1, normalizedTime);
            }
        }

        /// <summary>
        /// リピートされた Animator の再生時間を [0,1] の範囲で取得できます。
        /// </summary>
        /// <returns>0.0 から 1.0 の間のアニメ再生の時間。</returns>
        public float GetAnimationNormalizedTime()
        {
            if (m_animator != null)
            {
                // Layer 0 only. Unity counts loops in the integer part, so a looping state can
                // report 2.25: a quarter into its third pass.
                return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            }
            return 0.0f;
        }

        /// <summary>
        /// AnimatorStateInfo のタグによるハッシュ値を返します。タグの名前は Animator ウィンドウ で設定されます。
        /// </summary>
        /// <returns>ハッシュ値。</returns>
        public int GetAnimationTagHash()
        {
            if (m_animator != null)
            {
                return m_animator.GetCurrentAnimatorStateInfo(0).tagHash;
            }
            return 0;
        }

        /// <summary>
        /// AnimatorStateInfo の完全な名前のハッシュ値を返します。 完全なパスには、現在の状態に対するパスが含まれます。AnimatorStateMachines 内の AnimatorState でパスを確認できます。
        /// </summary>
        /// <returns>ハッシュ 値。</returns>
        public int GetAnimationShortNameHash()
        {
            if (m_animator != null)
            {
                // Returns fullPathHash of layer 0's current state, so callers must compare against
                // a full-path hash.
                return m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            }
            return 0;
        }

        /// <summary>
        /// 指定されたレイヤー内で指定された状態を参照しているかをチェックします。
        /// </summary>
        /// <param name="stateNameHash">ハッシュ 名。</param>
        /// <param name="layer">レイヤーインデックス。</param>
        /// <returns>参照していたかどうか。</returns>
        public bool HasState(int stateNameHash, int layer = 0)
        {
            if (m_animator != null)
            {
                // Animator takes (layer, hash), the reverse of this method's parameter order.
                return m_animator.HasState(layer, stateNameHash);
            }
            return false;
        }

        /// <summary>
        /// ハッシュを使って再生するアニメーションを指定します。
        /// </summary>
        /// <param name="stateNameHash">状態名のハッシュ。</param>
        /// <param name="layer">レイヤーインデックス。</param>
        /// <param name="normalizedTime">再生する時間 [ 0 ~ 1 ]</param>
        public void PlayAnimation(int stateNameHash, int layer = -1, float normalizedTime = Mathf.NegativeInfinity)
        {
            if (m_animator != null)
            {
                // Defaults hand on Unity's own sentinels: layer -1 and negative infinity for the
                // time.
                m_animator.Play(stateNameHash, layer, normalizedTime);
            }
        }

        /// <summary>
        /// 名前を使って再生するアニメーションを指定します。
        /// </summary>
        /// <param name="stateName">Name of the state.</param>
        /// <param name="layer">レイヤーインデックス。</param>
        /// <param name="normalizedTime">再生する時間 [ 0 ~ 1 ]</param>
        public void PlayAnimation(string stateName, int layer = -1, float normalizedTime = Mathf.NegativeInfinity)
        {
            if (m_animator != null)
            {
                m_animator.Play(stateName, layer, normalizedTime);
            }
        }

        /// <summary>
        /// アニメーションを再生します。
        /// </summary>
        public void PlayAnimation()
        {
            if (m_animator != null)
            {
                m_animator.Play(0);
            }
        }

        /// <summary>
        /// アニメーションを再生中かどうかを返します。
        /// </summary>
        /// <returns>アニメーションを再生しているか</returns>
        /// <param name="name">状態名。</param>
        public bool IsPlayingAnimation(string name)
        {
            if (m_animator != null)
            {
                // Compares against layer 0's current state only.
                return m_animator.GetCurrentAnimatorStateInfo(0).IsName(name);
            }
            return false;
        }

        /// <summary>
        /// Animator の有効状態を設定します。
        /// </summary>
        /// <param name="enable">Animator を有効にするかを示すフラグ true で有効にする</param>
        public void SetAnimatorEnable(bool enable)
        {
            if (m_animator != null)
            {
                // Disabling the Animator stops its updates; parameters set through the wrappers
                // are still accepted.
                m_animator.enabled = enable;
            }
        }
        #endregion Animation

        #region イベントリスナ
        /// <summary>
        /// 入力可能な状態かを判定します。
        /// </summary>
        /// <returns>入力可能な状態か。</returns>
        public bool IsInteractable()
        {
            // Without a parent UICanvas input is always allowed; otherwise the parent canvas
            // decides.
            var parent = GetParentUICanvas();
            if (parent == null)
            {
                return true;
            }
            return parent.GetInteractable();
        }

        /// <summary>
        /// ポインターを押した時のイベントリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddPointerDownEventListener(Action<UIEventData> listener)
        {
            // Wrapped in a filtering lambda, so RemoveEventListener with the original listener
            // cannot remove it; only ClearEventListeners does. The gate checks this component's
            // parent canvas, even when the event was bubbled up from a child.
            AddEventListener( (data) =>
            {
                if (data.ev == UIEvent.OnPointerDown)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    listener(data);
                    // Runs on the component that owns the listener, after the listener.
                    OnInteraction();
                }
            } );
        }

        /// <summary>
        /// ポインターを離した時のイベントリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddPointerUpEventListener(Action<UIEventData> listener)
        {
            AddEventListener((data) =>
            {
                if (data.ev == UIEvent.OnPointerUp)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    listener(data);
                    OnInteraction();
                }
            });
        }

        /// <summary>
        /// ポインターのクリックイベントリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddPointerClickEventListener(Action<UIEventData> listener)
        {
            AddEventListener((data) =>
            {
                if (data.ev == UIEvent.OnPointerClick)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    listener(data);
                    OnInteraction();
                }
            });
        }

        /// <summary>
        /// 決定イベントのリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddDecideEventListener(Action<UIEventData> listener,float decideActionTime = -1.0f,float decideRestoreTime = -1.0f, Func<bool> interactionCallback = null)
        {
            // Click is the trigger used for a plain decision.
            AddDecideClickEventListener(listener, decideActionTime, decideRestoreTime, interactionCallback);
        }

        /// <summary>
        /// 決定イベントリスナ(ポインターを押した時)を追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddDecideDownEventListener(Action<UIEventData> listener, float decideActionTime = -1.0f, float decideRestoreTime = -1.0f, Func<bool> interactionCallback = null)
        {
            AddEventListener((data) =>
            {
                if (data.ev == UIEvent.OnPointerDown)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    // m_uiController must be set before the event arrives, since it is used
                    // without a null check. While another component is decided, further events are
                    // dropped.
                    if (m_uiController.GetDecidedComponent() == null)
                    {
                        // OnInteraction fires even when interactionCallback then vetoes the
                        // decision.
                        OnInteraction();

                        if (interactionCallback != null && !interactionCallback())
                        {
                            return;
                        }

                        // Hands the controller the original sender, possibly a child when this is
                        // a canvas, plus the timing values unchanged (-1 by default); the listener
                        // is wrapped and the controller calls it.
                        m_uiController.Decide(data.sender, () =>
                        {
                            listener(data);
                        },decideActionTime,decideRestoreTime);
                    }
                }
            });
        }

        /// <summary>
        /// 決定イベントリスナ(ポインターを離した時)のイベントリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddDecideUpEventListener(Action<UIEventData> listener, float decideActionTime = -1.0f, float decideRestoreTime = -1.0f, Func<bool> interactionCallback = null)
        {
            AddEventListener((data) =>
            {
                // Same flow as the pointer-down variant, triggered by pointer up.
                if (data.ev == UIEvent.OnPointerUp)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    if (m_uiController.GetDecidedComponent() == null)
                    {
                        OnInteraction();

                        if (interactionCallback != null && !interactionCallback())
                        {
                            return;
                        }

                        m_uiController.Decide(data.sender, () =>
                        {
                            listener(data);
                        }, decideActionTime, decideRestoreTime);
                    }
                }
            });
        }

        /// <summary>
        /// 決定イベントリスナ(クリック時)のイベントリスナを追加します。
        /// </summary>
        /// <param name="listener">イベントリスナ。</param>
        public void AddDecideClickEventListener(Action<UIEventData> listener, float decideActionTime = -1.0f, float decideRestoreTime = -1.0f, Func<bool> interactionCallback = null)
        {
            AddEventListener((data) =>
            {
                // Same flow as the pointer-down variant, triggered by a click, real or emulated.
                if (data.ev == UIEvent.OnPointerClick)
                {
                    if (!IsInteractable())
                    {
                        return;
                    }
                    if (m_uiController.GetDecidedComponent() == null)
                    {
                        OnInteraction();

                        if (interactionCallback != null && !interactionCallback())
                        {
                            return;
                        }

                        m_uiController.Decide(data.sender, () =>
                        {
                            listener(data);
                        }, decideActionTime, decideRestoreTime);
                    }
                }
            });
        }

        /// <summary>
        /// ドラッグ開始イベントリスナを追加します。
        /// </summary>
        /// <param name="listener">リスナ</param>
        public void AddBeginDragEventListener(Action<UIEventData> listener)
        {
            AddEventListener((data) =>
            {
                // No interactability or decision check for drag events.
                if (data.ev == UIEvent.OnBeginDrag)
                {
                    listener(data);
                }
            });
        }

        /// <summary>
        /// ドラッグ終了イベントリスナを追加します。
        /// </summary>
        /// <param name="listener">リスナ</param>
        public void AddEndDragEventListener(Action<UIEventData> listener)
        {
            AddEventListener((data) =>
            {
                if (data.ev == UIEvent.OnEndDrag)
                {
                    listener(data);
                }
            });
        }

        /// <summary>
        /// Message受信イベントリスナを追加します。
        /// </summary>
        /// <param name="listener">リスナ</param>
        public void AddMessageEventListener(Action<UIEventData> listener)
        {
            AddEventListener((data) =>
            {
                // No interactability check; messages pass whatever the canvas state.
                if (data.ev == UIEvent.OnMessage)
                {
                    listener(data);
                }
            });
        }

        /// <summary>
        /// ボタンの押されていう状態かを返す。
        /// </summary>
        /// <returns>押されているかどうか</returns>
        public bool IsPressed()
        {
            // Set by pointer enter, that is hover, not by pointer down; IsDown reports pointer
            // down.
            return m_isPressed;
        }

        /// <summary>
        /// ボタンが押されている状態かを返す。
        /// </summary>
        /// <returns>押されているかどうか</returns>
        public bool IsPressing()
        {
            return m_pressingCount > 0;
        }

        /// <summary>
        /// ボタンの放された状態かを返す。
        /// </summary>
        /// <returns>放されたかどうか</returns>
        public bool IsReleased()
        {
            // Set on pointer exit; cleared by UpdateUIState(null) or a change of interactability.
            return m_isReleased;
        }

        /// <summary>
        /// ボタンが押されたかを返す。
        /// </summary>
        /// <returns>押されたかどうか</returns>
        public bool IsDown()
        {
            // Set on pointer down; cleared only by UpdateUIState(null).
            return m_isDown;
        }

        /// <summary>
        /// リスナを追加します。
        /// </summary>
        /// <param name="listener">リスナ。</param>
        public void AddEventListener(Action<UIEventData> listener)
        {
            // Multicast add; the same delegate added twice runs twice.
            m_eventListeners += listener;
        }

        /// <summary>
        /// リスナを削除します。
        /// </summary>
        /// <param name="listener">リスナ。</param>
        public void RemoveEventListener(Action<UIEventData> listener)
        {
            // Removes one matching occurrence of the given delegate.
            m_eventListeners -= listener;
        }

        /// <summary>
        /// すべてのイベントリスナを削除します。
        /// </summary>
        public void ClearEventListeners()
        {
            // Drops every listener, including those the helper methods wrapped.
            m_eventListeners = null;
        }
        #endregion

        /// <summary>
        /// この UI をデシジョンから除外します。
        /// </summary>
        public void ClearDecide()
        {
            // Acts only when another component is decided: its button look is restored and the
            // controller's decision cleared. If this component is the decided one, nothing
            // changes.
            if (m_uiController != null)
            {
                var uiCom = m_uiController.GetDecidedComponent();
                if( uiCom != null && uiCom != this ){
                    uiCom.SetButtonNormal();
                    m_uiController.ClearDecide();                    
                }
            }
        }

        /// <summary>
        /// フレームごとに UI の状態を更新します。
        /// </summary>
        /// <param name="data">イベントデータ。</param>
        public bool OnUpdateFrameUIState( UIEventData data ){
            // Returns whether the data was an event UpdateUIState handles.
            return UpdateUIState(data);
        }

        /// <summary>
        /// UIの状態を更新する。
        /// </summary>
        /// <returns>状態を更新したかどうか</returns>
        /// <param name="data">イベントデータ。</param>
        private bool UpdateUIState(UIEventData data)
        {
            // Null data resets the three flags and counts as handled; m_pressingCount is kept, so
            // IsPressing survives the reset.
            if (data == null)
            {
                m_isPressed = false;
                m_isReleased = false;
                m_isDown = false;
                return true;
            }
            switch (data.ev)
            {
                case UIEvent.OnPointerDown:
                {
                    m_isDown = true;
                    break;
                }
                // Enter is treated as the press state: count and m_isPressed set, hover trigger
                // fired, press bool raised.
                case UIEvent.OnPointerEnter:
                {
                    m_pressingCount = 1;
                    m_isPressed = true;

                    if (!string.IsNullOrEmpty(m_animationTriggerSettings.onHover))
                    {
                        SetTrigger(m_animationTriggerSettings.onHover);
                    }
                    if (!string.IsNullOrEmpty(m_animationTriggerSettings.onPress))
                    {
                        SetBool(m_animationTriggerSettings.onPress, true);
                    }
                    break;
                }
                case UIEvent.OnPointerExit:
                {
                    // Exit undoes enter: count to 0, released flag set, normal trigger fired,
                    // press bool lowered; m_isPressed stays true until a null reset.
                    m_pressingCount = 0;
                    m_isReleased = true;
                    if (!string.IsNullOrEmpty(m_animationTriggerSettings.onNormal))
                    {
                        SetTrigger(m_animationTriggerSettings.onNormal);
                    }
                    if (!string.IsNullOrEmpty(m_animationTriggerSettings.onPress))
                    {
                        SetBool(m_animationTriggerSettings.onPress, false);
                    }
                    break;
                }
                default:
                {
                    // Other events leave state untouched and report false.
                    return false;
                }
            }
            return true;
        }

        #region リファレンス
        /// <summary>
        /// UI コンポーネントへの参照エラーが検出された時に呼び出されます。
        /// </summary>
        /// <param name="name">UI コンポーネントへの参照に使用された名前。</param>
        /// <returns>UI コンポーネント。</returns>
        protected virtual UIComponent OnReferenceError(string name)
        {
            // Falls back to the controller's resolver; without a controller a missing name yields
            // null.
            if (m_uiController != null)
            {
                return m_uiController.OnReferenceError(this, name);
            }
            return null;
        }

        /// <summary>
        /// UI コンポーネントへの参照を取得します。
        /// </summary>
        /// <param name="name">UI コンポーネントへの参照に使用する名前。</param>
        /// <returns>UI コンポーネント。</returns>
        public UIComponent GetReference(string name)
        {
            // Keys are GameObject names as loaded from the inspector list.
            if (m_referenceMap.ContainsKey(name))
            {
                return m_referenceMap[name];
            }
            return OnReferenceError(name);
        }

        /// <summary>
        /// UI コンポーネントへの参照を取得します。
        /// </summary>
        /// <param name="name">UI コンポーネントへの参照に使用する名前。</param>
        /// <typeparam name="TUIComponent">コンポーネントタイプ。</typeparam>
        /// <returns>UI コンポーネント。</returns>
        public TUIComponent GetReference<TUIComponent>(string name) where TUIComponent : UIComponent
        {
            // A wrong type yields null without calling OnReferenceError.
            return GetReference(name) as TUIComponent;
        }

        /// <summary>
        /// UI コンポーネントへの参照を取得します。
        /// </summary>
        /// <param name="name">UI コンポーネントへの参照に使用する名前。</param>
        /// <returns>UI コンポーネント。</returns>
        public UIComponent GetUIComponent(string name)
        {
            return GetReference(name);
        }

        /// <summary>
        /// UICanvasへの参照を取得します。
        /// </summary>
        /// <param name="name">UI への参照に使用する名前。</param>
        /// <returns>UICanvas</returns>
        public UICanvas GetUICanvas(string name)
        {
            return GetReference(name) as UICanvas;
        }

        /// <summary>
        /// 子の UI コンポーネント群への参照をすべて取得します。
        /// </summary>
        public Dictionary<string, UIComponent> GetUIComponents()
        {
            // The live map, not a copy; changes made by callers change later lookups.
            return m_referenceMap;
        }

        /// <summary>
        /// 指定した接頭辞をもつコンポーネント群から、コンポーネントリストを返します。
        /// </summary>
        /// <param name="namePrefix">指定した接頭辞。</param>
        /// <param name="startIndex">番号の開始インデックス。(初期値: 1)</param>
        /// <returns>コンポーネントリスト。</returns>
        public UIComponentList GetUIComponentList(string namePrefix, int startIndex = 1)
        {
            var uiComponentList = new UIComponentList();
            GetUIComponentList(uiComponentList, namePrefix, startIndex);
            return uiComponentList;
        }

        /// <summary>
        /// UIコンポーネントリストを設定する。
        /// </summary>
        /// <param name="uiComponentList">設定対象</param>
        /// <param name="namePrefix">接頭辞名</param>
        /// <param name="startIndex">開始インデックス</param>
        public void GetUIComponentList(UIComponentList uiComponentList, string namePrefix, int startIndex=1)
        {
            // The list is told where numbering starts before any entry is added.
            uiComponentList.SetBaseIndex(startIndex);
            const int max = 1024;
            // Collects prefix plus index from startIndex upward, stopping at the first null result
            // or after 1024. Example: prefix "Item", start 1, with Item1, Item2 and Item4 yields
            // two entries, unless OnReferenceError supplies Item3.
            for (int i = startIndex; i <= max; i++)
            {
                var com = GetReference<UIComponent>( namePrefix+i );
                if (com == null)
                {
                    break;
                }
                uiComponentList.Add(com);
            }
        }

        /// <summary>
        /// UI コンポーネントへの参照情報をセットアップします。
        /// </summary>
        public void LoadReferenceSettings()
        {
            foreach (var component in m_referenceSettings)
            {
                if (component != null)
                {
                    // component.name is the GameObject's name; a later entry with the same name
                    // replaces an earlier one.
                    m_referenceMap[component.name] = component;
                }
            }
            // The array is released after loading, so this can run only once per component.
            m_referenceSettings = null;
        }
        #endregion リファレンス
    }
}
