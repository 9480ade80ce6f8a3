namespace Garvetra.Wt
{
	// レスポンスのリザルトコード(サーバーが resultCode に入れる値)
	// 定義に無い値(クライアント側のエラー 951 など)は UNKNOWN として扱われる
	public enum WebApiResultCodes
	{
		/// <summary>
		/// These numbers must match the values the server puts in resultCode, so never renumber
		/// them.
		/// </summary>
		OK						= 0,		// 成功
		USER_ERROR				= 1,		// ユーザー操作によるエラー
		UNAUTHORIZED			= 2,		// 未認証(セッション切れ)
		REQUIRE_UPDATE			= 3,		// アプリの更新が必要
		SERVICE_UNAVAILABLE		= 4,		// メンテナンス中
		FATAL_ERROR				= 5,		// 続行できないエラー
		OTHER					= 98,		// resultCode が無い
		UNKNOWN					= 99,		// 定義に無いコード
	}
}
