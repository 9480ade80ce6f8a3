// Part of the stand-in for Unity UI: graphics hold their values and draw nothing.
using System;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		/// <summary>
		/// Gives null when no material is set; Unity's Graphic falls back to its default material.
		/// </summary>
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
	}

	public class Text : Graphic
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] TextAnchor m_Alignment;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
	}

	public class Image : Graphic
	{
		public enum Type
		{
			Simple,
			Tiled,
		}

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
	}

	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class CanvasScaler : MonoBehaviour
	{
		[SerializeField] float m_ScaleFactor = 1f;

		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
	}

	public class GraphicRaycaster : MonoBehaviour
	{
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing; Unity marks the layout to be rebuilt before the next render.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) {}
	}
}
