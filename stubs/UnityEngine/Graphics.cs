// Part of the stand-in for Unity: immediate drawing. Nothing is drawn: the calls are accepted and do nothing.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt) {}
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) {}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) {}
	}
}
