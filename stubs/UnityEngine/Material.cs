// Part of the stand-in for Unity: materials and shaders. A material holds its shader and the values set on it;
// a shader is a placeholder named after its name. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		Shader() {}

		public static Shader Find(string name)
		{
			if (name == null) { return null; }
			lock (s_shaders)
			{
				Shader shader;
				if (!s_shaders.TryGetValue(name, out shader))
				{
					shader = new Shader();
					shader.name = name;
					s_shaders[name] = shader;
				}
				return shader;
			}
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		Material() {}

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader == null ? string.Empty : shader.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string name, float value) { m_values[name] = value; }
		public void SetColor(string name, Color value) { m_values[name] = value; }
		public void SetVector(string name, Vector4 value) { m_values[name] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { m_values[name] = value; }
		public void SetTexture(string name, Texture value) { m_values[name] = value; }

		public float GetFloat(string name) { object v; return m_values.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public Color GetColor(string name) { object v; return m_values.TryGetValue(name, out v) && v is Color ? (Color)v : Color.white; }
		public Texture GetTexture(string name) { object v; return m_values.TryGetValue(name, out v) ? v as Texture : null; }

		/// <summary>False: the stand-in has no shader passes to draw with.</summary>
		public bool SetPass(int pass) { return false; }
	}
}
