/*
 * Holds two inspector-editable link strings on a GameObject; per their tooltips, one opens in-app
 * and one in a browser.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 動画を開く UI に持たせるリンク
	/// </summary>
	public class BomUIVideoParameter : MonoBehaviour
	{
		[Tooltip( "アプリ内の WebView で開く動画ページ" )]
		public string bomLink = string.Empty;

		[Tooltip( "ブラウザで開く動画ページ" )]
		public string youtubeLink = string.Empty;
	}
}
