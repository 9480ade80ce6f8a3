/*
 * Shows a string as a row of number sprites, one list element per character position. The sprite
 * table comes from the first BomUIComponent in the list that has a number asset, and GetCharacter
 * maps each character to a slot of that table.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// 数字画像を並べた UIComponent のリスト
	/// </summary>
	/// <remarks>
	/// 1桁目(オブジェクト名の番号1)の BomUIComponent に設定した数字アセット(NumberAssetData)の画像で、
	/// 文字列を先頭から1文字ずつ表示します。
	/// </remarks>
	public class BomUIComponentList : UIComponentList
	{
		/// <summary>区切り文字(カンマなど)の画像番号</summary>
		private const int CHARACTER_SEPARATOR = 10;

		/// <summary>空白の画像番号</summary>
		private const int CHARACTER_BLANK = 11;

		/// <summary>数字画像で文字列を表示します</summary>
		/// <param name="text">数字の文字列。足りない桁は空白になります。</param>
		public void SetNumberImageText( string text )
		{
			NumberAssetData numberAsset = GetNumberAsset();
			// Without a sprite table the call changes nothing, and the previous images stay.
			if( numberAsset == null || numberAsset.characters == null ) {
				return;
			}
			if( text == null ) {
				text = string.Empty;
			}

			int count = this.Count;
			for( int i = 0; i < count; ++i ) {
				UIComponent component = this[i];
				if( component == null ) {
					continue;
				}
				// Text is left-aligned onto the slots: "12" on four slots shows 1, 2, blank,
				// blank, and characters past Count are dropped.
				char c = ( i < text.Length ) ? text[i] : ' ';
				component.SetImage( GetCharacter( numberAsset, c ) );
			}
		}

		/// <summary>書式に値を埋め込んで数字画像で表示します</summary>
		/// <param name="format">書式 ("{0,4}" など)</param>
		/// <param name="args">埋め込む値</param>
		public void SetNumberImageFormatText( string format, params object[] args )
		{
			SetNumberImageText( string.Format( format ?? string.Empty, args ) );
		}

		/// <summary>1桁目に設定された数字アセットを返します</summary>
		private NumberAssetData GetNumberAsset()
		{
			foreach( UIComponent component in this ) {
				BomUIComponent bomComponent = component as BomUIComponent;
				if( bomComponent != null && bomComponent.m_assetSettings != null && bomComponent.m_assetSettings.m_numberAsset != null ) {
					return bomComponent.m_assetSettings.m_numberAsset;
				}
			}
			return null;
		}

		/// <summary>文字に対応する画像を返します</summary>
		private static Sprite GetCharacter( NumberAssetData numberAsset, char c )
		{
			// Digits map to 0-9, ',', '.' and ':' to 10, everything else, space included, to 11;
			// an index past the table's end gives a null sprite.
			int index = CHARACTER_BLANK;
			if( '0' <= c && c <= '9' ) {
				index = c - '0';
			} else if( c == ',' || c == '.' || c == ':' ) {
				index = CHARACTER_SEPARATOR;
			}
			if( index < numberAsset.characters.Length ) {
				return numberAsset.characters[index];
			}
			return null;
		}
	}
}
