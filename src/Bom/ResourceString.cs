namespace Bom
{
  /// <summary>
  /// リソース名の文字列定義 (RS)
  /// </summary>
  /// <remarks>
  /// アイテムとマップ部品のファイルが using RS = Bom.ResourceString; で参照しています。
  /// 現在は定義を持ちません。
  /// </remarks>
  public static class ResourceString
  {
  }
}
