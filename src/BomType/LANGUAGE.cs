/*
 * Supplies the Japanese texts the app needs before the full language data is loaded, mostly error,
 * download and startup messages, as a LanguageData built when the type is initialized. Each row is
 * an object array of key, language ID and text produced by Japanese, so every built-in entry is
 * tagged with SystemLanguage.Japanese cast to int. APPEND_LANGUAGE_DATA is an empty array, so no
 * extra language files are named.
 */
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;

namespace BomType
{
	/// <summary>言語データ</summary>
	public static class LANGUAGE
	{
		/// <summary>
		/// アプリ内の言語データ（DATA の LanguageData を読むまでに出す文言）
		/// </summary>
		public static readonly LanguageData BUILTIN_DATA = new LanguageData() {
			items = new List<object[]>() {
				Japanese( "text.check",						"確認" ),
				Japanese( "WebApi.connectionError",			"通信に失敗しました。通信環境をご確認ください。" ),
				Japanese( "bootErrorPopup.DefaultTitle",		"エラー" ),
				Japanese( "bootErrorPopup.DefaultMessage",	"起動に失敗しました。" ),
				Japanese( "errorPopup.DefaultTitle",			"エラー" ),
				Japanese( "errorPopup.DefaultMessage",		"エラーが発生しました。" ),
				Japanese( "fatalErrorPopup.DefaultTitle",		"エラー" ),
				Japanese( "fatalErrorPopup.DefaultMessage",	"エラーが発生しました。タイトルに戻ります。" ),
				Japanese( "exceptionPopup.DefaultTitle",		"エラー" ),
				Japanese( "exceptionPopup.DefaultMessage",	"予期しないエラーが発生しました。タイトルに戻ります。" ),
				Japanese( "ParentalConsent.text.Message",		"未成年の方は保護者の同意を得てからご利用ください。" ),
				Japanese( "InformationPopup.text.Service",	"現在サービスを休止しています。" ),
				Japanese( "popup.cacheRemoved.message",		"キャッシュを削除しました。" ),
				Japanese( "Escape.text.Title",				"確認" ),
				Japanese( "Escape.text.Message",				"ゲームを終了しますか？" ),
				Japanese( "panic.resource",					"エラーが発生しました。アプリを再起動してください。" ),
				Japanese( "Title.text.BootErrorTitle",		"エラー" ),
				Japanese( "Title.text.CacheError",			"キャッシュの準備に失敗しました。" ),
				Japanese( "Title.text.DownloadError",			"データのダウンロードに失敗しました。" ),
				Japanese( "Title.text.DownloadTimeout",		"データのダウンロードがタイムアウトしました。通信環境をご確認ください。" ),
				Japanese( "MobileDevice.NotSupported",		"この端末には対応していません。" ),
				Japanese( "MobileDevice.OutOfDiskSpace",		"端末の空き容量が足りません。" ),
				Japanese( "downloading_first",				"初回データをダウンロードしています {0}%" ),
				Japanese( "downloading",						"データをダウンロードしています {0}%" ),
				Japanese( "downloaded",						"ダウンロードが完了しました" ),
				Japanese( "TransitPopup.text.Lead",			"プレイヤーIDと引き継ぎパスワードを入力してください。" ),
			},
		};

		/// <summary>DATA から追加で読む言語データのファイル名</summary>
		public static readonly string[] APPEND_LANGUAGE_DATA = new string[0];

		private static object[] Japanese( string key, string text )
		{
			// The cast stores the enum's numeric value boxed as int, so code reading items must
			// compare it with (int)SystemLanguage values, not with the enum itself.
			return new object[] { key, (int)SystemLanguage.Japanese, text };
		}
	}
}
