using UnityEngine;


using RS = Bom.ResourceString;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// 爆弾数ダウンアイテム
  /// </summary>
  public class BombDownItem : DebuffItem
  {
    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      // Base DebuffItem setup runs first, then the item type's parameters are applied.
      base.Awake();

      // 能力の初期化
      InitializeParam(BomType.ITEM_TYPE.BOM_DOWN);
    }
  }    // class BombDownItem
}    // namespace Bom
