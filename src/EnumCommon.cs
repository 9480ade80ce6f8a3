using System;

/// <summary>
/// 列挙型の共通処理
/// </summary>
public static class EnumCommon
{
	/// <summary>
	/// 文字列を列挙値に変換する(大文字小文字は区別しない)
	/// </summary>
	public static bool TryParse<T>(string value, out T result) where T : struct
	{
		// Matching ignores case. Numeric strings also succeed, even for values the enum does not
		// define.
		return Enum.TryParse<T>(value, true, out result);
	}
}
