using UnityEngine;


using RS = Bom.ResourceString;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// 爆弾数アップアイテム
  /// </summary>
  public class BombUpItem : Item
  {
    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      // Base Awake runs first so InitializeParam acts on an already set-up item.
      base.Awake();

      // 能力の初期化
      InitializeParam(BomType.ITEM_TYPE.BOM_UP);
    }

  }    // class BombUpItem
}    // namespace Bom
