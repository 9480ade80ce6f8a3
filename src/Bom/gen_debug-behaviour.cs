/*
 * Unity component whose Awake hook is empty, so it adds no behaviour.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// デバッグ用ビヘイビア
	/// </summary>
	public class DebugBehaviour : MonoBehaviour
	{
		private void Awake()
		{

		}
	}
}
