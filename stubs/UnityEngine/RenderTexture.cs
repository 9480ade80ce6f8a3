// Part of the stand-in for Unity: render targets hold their size and settings; nothing is drawn into them.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		readonly int m_width;
		readonly int m_height;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
		}

		public override int width { get { return m_width; } }
		public override int height { get { return m_height; } }
		public bool useMipMap { get; set; }
		public bool generateMips { get; set; }
		public bool enableRandomWrite { get; set; }

		public bool Create() { return true; }
		public void Release() {}
	}
}
