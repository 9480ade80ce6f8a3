/*
 * Holds a UI prefab and, on LoadPrefab, creates one UICanvas instance of it as a child of this
 * object, kept for GetUICanvas.
 */
using UnityEngine;

namespace LORBERIA
{
	/// <summary>UI入れ子プレハブクラス</summary>
	public class UINestedPrefab : ObjectBase
	{
		/// <summary>ネスト対象のプレハブ</summary>
		public GameObject m_prefab = null;
		/// <summary>ネスト対象のプレハブから生成されたインスタンス</summary>
		[System.NonSerialized]
		public UICanvas m_instance = null;

		/// <summary>コンストラクタ</summary>
		public UINestedPrefab()
		{
		}

		/// <summary>プレハブ読み込み</summary>
		/// <description>登録されているプレハブインスタンスを生成して保持します。</description>
		public void LoadPrefab(UIController controller)
		{
			// Runs only once; later calls keep the existing instance.
			if (m_instance == null) {
				if (controller == null) {
					m_instance = (GameObject.Instantiate(m_prefab) as GameObject).GetComponent<UICanvas>();
				} else {
					// Through a controller the canvas comes back wired but at zero scale, so its
					// scale is set to one after parenting, and its name copies the prefab's.
					m_instance = controller.Instantiate(m_prefab, this.gameObject) as UICanvas;
				}

				if (m_instance != null) {
					m_instance.transform.SetParent(this.transform, false);
					m_instance.name = m_prefab.name;
					m_instance.transform.localScale = Vector3.one;
				} else {
					Debug.LogError("GameObject == null");
				}
			}
		}

		/// <summary>UIキャンパスの取得</summary>
		/// <description>登録されているプレハブから生成されたインスタンスを返却します。</description>
		public UICanvas GetUICanvas()
		{
			return m_instance;
		}
	} // UINestedPrefab
}
