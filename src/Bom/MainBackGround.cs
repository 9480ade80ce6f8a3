/*
 * Builds the game map when the background wakes. It finds the GameMainArea under the unit's
 * collision object, turns that area's bounds into a world rectangle, creates a Map of m_cellNumX
 * by m_cellNumY cells over it, and registers both the map and itself in the shared CommonWork.
 * Both destroy paths clear those two CommonWork entries again, so other units find no map once
 * this background is gone.
 */
using UnityEngine;

namespace Bom
{
  /// <summary>
  /// メインのバックグラウンド
  /// </summary>
  public class MainBackGround : Ground
  {
    /// <summary> リトロ風にしてみるかどうか </summary>
    [SerializeField]
    private bool m_retro = false;

    /// <summary>
    /// ゲームエリア
    /// </summary>
    private GameMainArea m_mainArea;

    /// <summary> マップ座標系の幅設定 </summary>
    [SerializeField]
    private int m_cellNumX = 1;

    /// <summary> マップ座標系の高さ設定 </summary>
    [SerializeField]
    private int m_cellNumY = 1;

    /// <summary>
    /// 起動時
    /// </summary>
    protected override void Awake()
    {
      // 初期化
      base.Awake();

      // メインエリアと呼ばれるものにバインド
      GameObject baseMainArea = GetUnitCollisionObject();

      // With no collision object, no map is created and m_mainArea stays null.
      if (baseMainArea == null) { return; }

      m_mainArea = baseMainArea.GetComponentInChildren<GameMainArea>();

      // ゲーム用情報をセット
      CommonWork work = BomGameEngine.GetCommonWork();
      if (work != null)
      {
        // メインエリアの範囲を取得してマップ情報セット
        Bounds bounds = m_mainArea.GetBounds();
        // The rectangle takes the bounds' minimum corner and size; e.g. min (-5,-3) and size
        // (10,6) give Rect(-5,-3,10,6), which the Map splits into the configured cell counts.
        Rect baseRect = new Rect(
          bounds.min.x,
          bounds.min.y,
          bounds.size.x, bounds.size.y
        );

        // 地形情報作成
        work.Map = new Map(m_cellNumX, m_cellNumY, baseRect);

        // バックグラウンド登録
        work.MainBackGround = this;
      }
    }

    /// <summary>
    /// オブジェクト破棄
    /// </summary>
    protected override void OnDestroy()
    {
      DestructGameUnit();
      base.OnDestroy();
    }


    public Area GetMainArea()
    {
      return m_mainArea;
    }

    public bool IsRetro()
    {
      return m_retro;
    }
    /////////////////////////////////////////////////////////

    /// <summary>
    /// コンストラクト
    /// </summary>
    /// <param name="type"></param>
    protected override void Construct(BomType.UNIT_TYPE type)
    {
      // A NON type falls back to MAINBACKGROUND, so the base always receives a concrete unit type.
      if (type == BomType.UNIT_TYPE.NON)
      {
        type = BomType.UNIT_TYPE.MAINBACKGROUND;
      }

      base.Construct(type);
    }

    public override void DestroyUnitGameObject()
    {
      // エレメント破棄
      DestructGameUnit();

      // オブジェクト削除
      base.DestroyUnitGameObject();
    }

    /// <summary>
    /// Shared by OnDestroy and DestroyUnitGameObject; it does nothing when no CommonWork exists.
    /// </summary>
    protected void DestructGameUnit()
    {
      CommonWork work = BomGameEngine.GetCommonWork();
      if (work != null)
      {
        // 地形情報削除
        work.Map = null;

        // バックグラウンド削除
        work.MainBackGround = null;
      }
    }
  }
}
