// Part of the stand-in for Unity: a particle system holds its settings and plays nothing (it never has a particle).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] bool m_EnableEmission = true;

		public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
		public int particleCount { get { return 0; } }

		public void Play() {}
		public void Stop() {}
	}
}
