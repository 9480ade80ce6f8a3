using UnityEngine;


using RS = Bom.ResourceString;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// バリアアイテム
  /// </summary>
  public class BarrierItem : Item
  {
    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      // Base Awake runs first so InitializeParam acts on an already set-up item.
      base.Awake();

      // 能力の初期化
      InitializeParam(BomType.ITEM_TYPE.BARRIER);
    }


  }    // class BarrierItem
}    // namespace Bom
