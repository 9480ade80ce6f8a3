namespace Bom
{
    /// <summary>
    /// 表示用文字列のユーティリティ
    /// </summary>
    public static class GraphUtil
    {
        /// <summary>
        /// 書式に値を埋め込んだ文字列を返す
        /// </summary>
        /// <param name="format">書式</param>
        /// <param name="args">埋め込む値</param>
        /// <returns>文字列</returns>
        public static string Format(string format, params object[] args)
        {
            // As with string.Format, a placeholder index beyond args throws FormatException.
            return string.Format(format, args);
        }
    }
}
