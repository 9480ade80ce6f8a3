/*
 * Declares LabelAttribute, an empty Unity PropertyAttribute subclass nested in SoundSelector.
 */
using UnityEngine;

namespace Bom {
	/// <summary>
	/// 定数値選択拡張
	/// </summary>
	public class SoundSelector {
		public class LabelAttribute : PropertyAttribute {
		}
	}
}
