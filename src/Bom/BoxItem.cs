using UnityEngine;


using RS = Bom.ResourceString;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// ボックスアイテム
  /// </summary>
  public class BoxItem : Item
  {


    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      // Base Awake runs first so InitializeParam acts on an already set-up item.
      base.Awake();

      // 能力の初期化
      InitializeParam(BomType.ITEM_TYPE.BOX);
    }

    /// <summary>
    /// レアリティの種類
    /// </summary>
    public enum RARE_TYPE
    {
      /// <summary>
      /// NON is zero, so a default RARE_TYPE value means no rarity.
      /// </summary>
      NON = 0,      ///< なし
      NORMAL,       ///< ノーマル
      GOLD,         ///< ゴールド
    }

  }    // class BoxItem
}    // namespace Bom
