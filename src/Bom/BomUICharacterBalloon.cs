/*
 * Makes the character expiration-date element of this object's UI canvas visible: Awake finds the
 * canvas and looks up the element by name, and Start, which Unity runs after Awake, shows it.
 */
using LORBERIA;
using UnityEngine.UI;

namespace Bom
{
	public class BomUICharacterBalloon : UnityEngine.MonoBehaviour
	{
		protected UICanvas				m_canvas;
		protected UIComponent			m_characterExpirationDate;

		private void Awake()
		{
			// UICanvasコンポーネントを取得
			m_canvas = GetComponent<UICanvas>();
			if (m_canvas == null) {
				// nullなのでreturn
				return;
			}

			m_characterExpirationDate = m_canvas.GetUIComponent("object.CharacterExpirationDate");
		}

		private void Start()
		{
			m_characterExpirationDate.SetVisibility(true);
		}
	}
}
