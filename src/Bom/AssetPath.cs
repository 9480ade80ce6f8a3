/*
 * Builds asset locations for one registered folder: each getter joins the stored folder, a fixed
 * subfolder (Prefab, Material, Texture or Data) and the given name, such as folder + "/Prefab/" +
 * name.
 */
namespace Bom
{
	/// <summary>
	/// アセット（アセットバンドルまたは Resources）のフォルダと、その中の種類別のパス
	/// 同じフォルダかどうかはインスタンスで比べる（BomType.ASSET_BUNDLES の各値）
	/// </summary>
	public class AssetPath
	{
		private readonly string m_path;

		public AssetPath( string path )
		{
			m_path = path;
		}

		/// <summary>フォルダ（アセットバンドルの登録パス）</summary>
		public string GetPath()
		{
			return m_path;
		}

		public string GetPrefabPath( string name )
		{
			return m_path + "/Prefab/" + name;
		}

		public string GetMaterialPath( string name )
		{
			return m_path + "/Material/" + name;
		}

		public string GetTexPath( string name )
		{
			return m_path + "/Texture/" + name;
		}

		public string GetDataPath( string name )
		{
			return m_path + "/Data/" + name;
		}
	}
}
