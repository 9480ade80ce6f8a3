// Part of the stand-in for Unity: asset objects. Art is a blank placeholder named after its path.
using System;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];

		public string text { get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return m_bytes; } }

		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		public virtual int width { get { return 1; } }
		public virtual int height { get { return 1; } }
		public FilterMode filterMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		int m_width = 1;
		int m_height = 1;

		public Texture2D(int width, int height) { m_width = width; m_height = height; }

		public override int width { get { return m_width; } }
		public override int height { get { return m_height; } }
	}

	/// <summary>A part of a texture: rect in pixels, pivot as a fraction of the rect, pixelsPerUnit for world size.</summary>
	public sealed class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect = new Rect(0f, 0f, 1f, 1f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		float m_pixelsPerUnit = 100f;

		Sprite() {}

		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }
		public float pixelsPerUnit { get { return m_pixelsPerUnit; } }

		/// <summary>In local units, around the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0f);
				Vector3 center = new Vector3((0.5f - m_pivot.x) * size.x, (0.5f - m_pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.m_texture = texture;
			sprite.m_rect = rect;
			sprite.m_pivot = pivot;
			sprite.m_pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}

		internal static Sprite Placeholder(string name)
		{
			Sprite sprite = new Sprite();
			sprite.name = name;
			sprite.m_texture = new Texture2D(1, 1);
			sprite.m_texture.name = name;
			return sprite;
		}
	}
}
