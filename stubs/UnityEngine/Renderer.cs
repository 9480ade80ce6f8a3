// Part of the stand-in for Unity: renderers hold their values and draw nothing. Bounds come from the sprite or mesh
// and the transform (position and scale; rotation is not applied).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		// false while m_Material is shared (from the asset or the original of an Instantiate)
		bool m_ownMaterial;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>This renderer's own material: on first use a copy of the shared one (or a plain one when it has none);
		/// a material set here is used as it is.</summary>
		public Material material
		{
			get
			{
				if (!m_ownMaterial)
				{
					m_Material = m_Material == null ? new Material(Shader.Find("Default")) : m_Material.Copy();
					m_ownMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_ownMaterial = true;
			}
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
