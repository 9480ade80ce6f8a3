// Part of the stand-in for Unity UI: controls hold their values; a Toggle answers a click (PlayerLoop.Tap).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		/// <summary>
		/// Only the normal and pressed colors are kept; Unity's ColorBlock also has highlighted and
		/// disabled colors, a color multiplier and a fade duration.
		/// </summary>
		public Color normalColor { get; set; }
		public Color pressedColor { get; set; }
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
		}

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] Color m_NormalColor = Color.white;
		[SerializeField] Color m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
		[SerializeField] Sprite m_PressedSprite;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		/// <summary>
		/// Falls back to this object's own Graphic when none is assigned; Unity returns only the
		/// assigned one.
		/// </summary>
		public Graphic targetGraphic { get { return m_TargetGraphic ?? GetComponent<Graphic>(); } set { m_TargetGraphic = value; } }
		public Image image { get { return targetGraphic as Image; } set { m_TargetGraphic = value; } }

		public ColorBlock colors
		{
			get { return new ColorBlock { normalColor = m_NormalColor, pressedColor = m_PressedColor }; }
			set { m_NormalColor = value.normalColor; m_PressedColor = value.pressedColor; }
		}

		public SpriteState spriteState
		{
			get { return new SpriteState { pressedSprite = m_PressedSprite }; }
			set { m_PressedSprite = value.pressedSprite; }
		}

		/// <summary>
		/// Only this object's own flag counts here; Unity also requires every parent CanvasGroup to
		/// allow interaction.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }
	}

	public class Button : Selectable
	{
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> {}

		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) { return; }
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// eventData is ignored, so a click with any button toggles; Unity's Toggle acts only
			// on the left button.
			if (isActiveAndEnabled && IsInteractable()) { isOn = !isOn; }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> {}

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

		/// <summary>Clamped to the range; a change is announced to onValueChanged.</summary>
		public float value
		{
			get { return m_Value; }
			set
			{
				float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == clamped) { return; }
				m_Value = clamped;
				onValueChanged.Invoke(clamped);
			}
		}
	}

	public class InputField : Selectable
	{
		public enum InputType
		{
			Standard,
			Password,
		}

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] InputType m_InputType;

		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
	}

	/// <summary>Holds its positions (0 to 1) and content; it never scrolls by itself, so its velocity is zero.</summary>
	public class ScrollRect : MonoBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] float m_HorizontalNormalizedPosition;
		[SerializeField] float m_VerticalNormalizedPosition = 1f;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public float horizontalNormalizedPosition { get { return m_HorizontalNormalizedPosition; } set { m_HorizontalNormalizedPosition = Mathf.Clamp01(value); } }
		public float verticalNormalizedPosition { get { return m_VerticalNormalizedPosition; } set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}

		public Vector2 velocity { get { return Vector2.zero; } }

		public void StopMovement() {}
	}
}
