namespace Bom
{
  /// <summary>ボンバーマンの種類</summary>
  public static class BomberType
  {
    /// <summary>色（Player.CacheCharacter の colorType。NORMAL は基本色）</summary>
    public enum TYPE
    {
      /// <summary>
      /// Numbers are read as colorType, so existing values must stay fixed.
      /// </summary>
      NORMAL = 0,
    }
  }
}
