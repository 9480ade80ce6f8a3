using UnityEngine;


using RS = Bom.ResourceString;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// 爆弾通過アイテム
  /// </summary>
  public class BombPassItem : Item
  {
    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      // Base Awake runs first so InitializeParam acts on an already set-up item.
      base.Awake();

      // 能力の初期化
      InitializeParam(BomType.ITEM_TYPE.BOMB_PASS);
    }


  }    // class BombPassItem
}    // namespace Bom
