/*
 * Row tint colors shared by list screens: default rows, the player's own row, and loading rows.
 */
using UnityEngine;

namespace BomType
{
	/// <summary>UI の表示データ</summary>
	public static class DATA
	{
		public static readonly Color COLOR_DEFAULT	= Color.white;						// リストの行
		public static readonly Color COLOR_ME		= new Color( 1.0f, 0.9f, 0.5f );	// 自分の行
		public static readonly Color COLOR_LOADING	= Color.gray;						// 読み込み中の行
	}
}
