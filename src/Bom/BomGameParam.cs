/*
 * Game start parameters, plus nested string keys naming values supplied from outside the game,
 * grouped as app, asset bundle, sound and SNS settings.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// This class declares no fields, so gameTitle and gameCallback, which GameMain sets, come from
	/// GameStartParam.
	/// </summary>
	public class BomGameParam
		: GameStartParam
	{
		/// <summary>
		/// 外部から設定するパラメータ
		/// 定数にする理由：　System.Object value = BomGameParam.GetParam(EXTERNAL.APP.USER_ID);
		/// </summary>
		public class EXTERNAL
		{
			/// <summary>
			/// Keys for identity, language, startup time and logo settings; each comment gives the
			/// type expected for the stored value.
			/// </summary>
			public class APP
			{
				public const string USER_ID			= "EXTERNAL_APP_USER_ID";	// ユーザーID（文字列）
				public const string USER_NAME		= "EXTERNAL_APP_USER_NAME";	// ニックネーム（文字列）
				public const string LANGUAGE		= "EXTERNAL_APP_LANGUAGE";	// 言語ID（BomType.LANGUAGE_TYPE）
				public const string STARTUP_TIME	= "EXTERNAL_APP_STARTUP_TIME";	// ゲーム起動時間(DateTime)
				public const string LOGO_CHANGE		= "EXTERNAL_APP_LOGO_CHANGE";	// ロゴの変更をするのか(bool)
			}

			/// <summary>
			/// Keys for where asset bundles are fetched from and which bundle version to use, both
			/// as strings.
			/// </summary>
			public class ASSETBUNDLE
			{
				public const string URL		= "EXTERNAL_ASSETBUNDLE_URL";		// アセットバンドルを取りにいく参照先(string)
				public const string VERSION	= "EXTERNAL_ASSETBUNDLE_VERSION";	// アセットバンドルのバージョン(string)
			}

			/// <summary>
			/// Keys for the BGM and sound-effect volumes, stored as floats.
			/// </summary>
			public class SOUND
			{
				public const string VOLUME_BGM			= "EXTERNAL_SOUND_VOLUME_BGM";	// BGMの音量(float)
				public const string VOLUME_SE			= "EXTERNAL_SOUND_VOLUME_SE";		// SEの音量(float)
			}

			/// <summary>
			/// Keys for sharing: landing pages, texts and pictures per difficulty, plus Facebook
			/// and Twitter settings. Several Facebook keys only apply to one sharing route, as
			/// their comments state.
			/// </summary>
			public class SNS
			{
				public const string LANDING_PAGE_NORMAL			= "EXTERNAL_SNS_LANDING_PAGE_NORMAL";	// NORMALのランディングページのURL(string)
				public const string LANDING_PAGE_HARD			= "EXTERNAL_SNS_LANDING_PAGE_HARD";		// HARDのランディングページのURL(string)
				public const string TEXT_NORMAL					= "EXTERNAL_SNS_TEXT_NORMAL";			// NORMALのときのツイートに含めるテキスト(string)
				public const string TEXT_HARD					= "EXTERNAL_SNS_TEXT_HARD";				// HARDのときのツイートに含めるテキスト(string)
				public const string PICTURE_NORMAL				= "EXTERNAL_SNS_PICTURE_NORMAL";		// NORMALのときの画像名(string)
				public const string PICTURE_HARD				= "EXTERNAL_SNS_PICTURE_HARD";			// HARDのときの画像名(string)
				public const string PICTURE_BASE_URL			= "EXTERNAL_SNS_PICTURE_BASE_URL";		// 共有する画像のURL
				public const string HTML_BASE_URL				= "EXTERNAL_SNS_HTML_BASE_URL";			// Dリンク経由のランディングページ
				public const string FB_APP_ID					= "EXTERNAL_SNS_FB_APP_ID";				// Facebook ログイン/Dリンク経由で共有したとき 共通で使用するFacebookのアプリケーションID(string)
				public const string FB_CAPTION					= "EXTERNAL_SNS_FB_CAPTION";			// Flylinkで飛んで共有する場合のみ有効
				public const string FB_NAME						= "EXTERNAL_SNS_FB_NAME";				// Flylinkで飛んで共有する場合のみ有効(string)
				public const string FB_LINK						= "EXTERNAL_SNS_FB_LINK";				// Flylinkで飛んで共有する場合のみ有効(string)
				public const string FB_DESCRIPTION				= "EXTERNAL_SNS_FB_DESCRIPTION";		// Flylinkで飛んで共有する場合のみ有効(string)
				public const string FB_REDIRECT_URI				= "EXTERNAL_SNS_FB_REDIRECT_URI";		// Dリンク経由で共有する場合のみ有効(string)
				public const string FB_SHARE_URL				= "EXTERNAL_SNS_FB_SHARE_URL";			// Facebook共有のShare URL(string)
				public const string TW_TEXT						= "EXTERNAL_SNS_TW_TEXT";				// ツイート用の文字列(string)
				public const string TW_LINK						= "EXTERNAL_SNS_TW_LINK";				// アプリリンク連携する際に使用する、ランディングページ(string)
				public const string TW_SHARE_URL				= "EXTERNAL_SNS_TW_SHARE_URL";			// ツイート画面のURL(string)
			}
		}
	}
}
