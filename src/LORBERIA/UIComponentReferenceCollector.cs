using UnityEngine;

namespace LORBERIA
{
	/// <summary>UIComponent参照コレクタ</summary>
	/// <description>UIコンポーネント内に持つ参照用オブジェクトへの参照情報を管理するクラスです</description>
	[ExecuteInEditMode]
	public class UIComponentReferenceCollector : MonoBehaviour
	{
	}
}
