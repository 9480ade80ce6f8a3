// Part of the stand-in for Unity UI: layout settings are held as values; nothing is laid out.
namespace UnityEngine.UI
{
	public class LayoutElement : MonoBehaviour
	{
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;

		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}
}
