// Part of the stand-in for Unity: renderers hold their values and draw nothing. Bounds come from the sprite or mesh
// and the transform (position and scale; rotation is not applied).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>This renderer's material (a plain one made on first use when it has none).</summary>
		public Material material
		{
			get
			{
				if (m_Material == null) { m_Material = new Material(Shader.Find("Default")); }
				return m_Material;
			}
			set { m_Material = value; }
		}

		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 scale = transform.lossyScale;
				Vector3 size = Vector3.Scale(local.size, scale);
				return new Bounds(transform.TransformPoint(local.center), new Vector3(System.Math.Abs(size.x), System.Math.Abs(size.y), System.Math.Abs(size.z)));
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }

		internal override Bounds LocalBounds { get { return m_Sprite == null ? base.LocalBounds : m_Sprite.bounds; } }
	}

	public sealed class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter == null || filter.mesh == null ? base.LocalBounds : filter.mesh.m_bounds;
			}
		}
	}
}
