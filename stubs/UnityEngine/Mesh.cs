// Part of the stand-in for Unity: meshes are named placeholders with bounds (GameObject.CreatePrimitive makes them).
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		internal Bounds m_bounds;
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}
}
