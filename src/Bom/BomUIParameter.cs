using UnityEngine;

namespace Bom
{
	/// <summary>
	/// UI に持たせる文字列パラメータ (開く URL など)
	/// </summary>
	public class BomUIParameter : MonoBehaviour
	{
		/// <summary>
		/// Starts as an empty string rather than null, so a component added from code still reads
		/// as empty.
		/// </summary>
		[Tooltip( "BomUIComponent の OpenParameterURL / OpenWebSequenceURL などで使う値です。" )]
		public string value = string.Empty;
	}
}
