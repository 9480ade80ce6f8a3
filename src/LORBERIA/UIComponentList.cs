/*
 * A list of UIComponents whose visibility is set by position, where each element's logical index
 * is baseIndex plus its list position. SetQuantity shows a leading run of elements, while Select
 * and FixSelect show exactly one. The optional callback gets the component, its list position and
 * its new state, but only when that state actually changed.
 */
using System.Collections.Generic;

namespace LORBERIA
{
	/// <summary>UIComponentリストクラス</summary>
	/// <description>同じプレハブのUIの集合に便利なユーティリティです</description>
	public class UIComponentList : List<UIComponent>
	{
		/// <summary>ベースインデックス</summary>
		private int baseIndex;

		/// <summary>コンストラクタ</summary>
		public UIComponentList()
		{
		}

		//-----------------------------------------------------------

		/// <summary>ベースインデックスの設定</summary>
		/// <description>リストはインデックス位置などの情報を持たないため、ベースインデックスの設定の基準とで調整をします</description>
		public void SetBaseIndex(int index)
		{
			// With base 1, list position 0 counts as index 1 for SetQuantity, Select and
			// FixSelect.
			baseIndex = index;
		}

		/// <summary>表示数の設定</summary>
		/// <description>先頭から数をそろえて表示する機能です</description>
		public void SetQuantity(int quantity)
		{
			SetQuantity(quantity, null);
		}

		/// <summary>表示数の設定</summary>
		/// <description>先頭から数をそろえて表示する機能です</description>
		public void SetQuantity(int quantity, System.Action<UIComponent, int, bool> stateChangeCallback)
		{
			var count = this.Count;
			for (var i = 0; i < count; ++i) {
				// An element shows when its logical index is at most quantity; with base 1,
				// quantity 3 and five items, positions 0 to 2 show and 3 to 4 hide.
				var state = (baseIndex + i <= quantity);
				if (state != this[i].GetVisibility()) {
					this[i].SetVisibility(state);
					if (stateChangeCallback != null) {
						stateChangeCallback(this[i], i, state);
					}
				}
			}
		}

		//-----------------------------------------------------------

		/// <summary>選択インデックスの設定</summary>
		public void Select(int index)
		{
			Select(index, null);
		}

		/// <summary>選択インデックスの設定</summary>
		public void Select(int index, System.Action<UIComponent, int, bool> stateChangeCallback)
		{
			var count = this.Count;
			for (var i = 0; i < count; ++i) {
				// Only the element whose logical index equals index is shown; an index outside the
				// range hides them all.
				var state = (baseIndex + i == index);
				if (state != this[i].GetVisibility()) {
					this[i].SetVisibility(state);
					if (stateChangeCallback != null) {
						stateChangeCallback(this[i], i, state);
					}
				}
			}
		}

		/// <summary>選択インデックスの強制設定</summary>
		public void FixSelect(int index)
		{
			FixSelect(index, null);
		}

		/// <summary>選択インデックスの強制設定</summary>
		public void FixSelect(int index, System.Action<UIComponent, int, bool> stateChangeCallback)
		{
			var count = this.Count;
			for (var i = 0; i < count; ++i) {
				var component = this[i];
				// Null entries are skipped here, while Select and SetQuantity do not check for
				// them.
				if (component == null) {
					continue;
				}
				// 要求された状態
				var state = (baseIndex + i == index);
				// 変更前の状態
				var oldstate = component.GetVisibility();
				// FixVisibility is applied even when the state is unchanged, but the callback
				// compares against the state read beforehand.
				component.FixVisibility(state);
				// コールバック
				if (state != oldstate) {
					if (stateChangeCallback != null) {
						stateChangeCallback(component, i, state);
					}
				}
			}
		}

		//-----------------------------------------------------------

		/// <summary>文字設定</summary>
		/// <description>リストの要素一つずつに同じ文字を設定します。</description>
		public void SetText(
			string text
		)
		{
			var count = this.Count;
			for (var i = 0; i < count; ++i) {
				this[i].SetText(text);
			}
		}
	} // UIComponentList
}
