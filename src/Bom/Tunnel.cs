/*
 * Lays out a tunnel on the map once the map exists. The tunnel centers itself on its cell,
 * registers in each cell under the tunnelArea objects, and places a hidden hard block plus itself
 * in each cell under the noMoveArea objects. The tunnelParts objects are indexed by name, and the
 * cell under the part named "Tunnel00" becomes the origin from which per-cell part names are
 * built. SetTunnelPartsGraphicEnable uses those names to show or hide the renderers of one cell's
 * part.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using LORBERIA;

using Map = Bom.Map;

namespace Bom
{
  /// <summary>
  /// トンネル
  /// </summary>
  public class Tunnel : Gimmick
  {
    //------------------------------------------------
    // STATIC
    private enum TASK_TYPE
    {
      INITIALIZE = 0,   ///< 初期化処理
      MAX_NUM,
    }

    [System.Serializable]
    private class TunnelParam
    {
      public GameObject[] noMoveArea = null;
      public GameObject[] tunnelArea = null;
      /// <summary>
      /// Part objects are looked up by the name PARTS_NAME followed by their x and y cell offset
      /// from the "Tunnel00" part.
      /// </summary>
      public GameObject[] tunnelParts = null;
    }

    // STATIC
    //------------------------------------------------

    //------------------------------------------------
    // DATA

    private MapCell[] m_tunnelAreaCellList = null;
    private MapCell[] m_noMoveAreaCellList = null;

    [SerializeField]
    private TunnelParam m_tunnelParam = new TunnelParam();

    /// <summary> ゲーム情報  </summary>
    private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

    private readonly string PARTS_NAME = "Tunnel";

    private Dictionary<string, GameObject> m_partsList = new Dictionary<string, GameObject>();

    private MapCell.Position m_partsOrijinCellPos = MapCell.Position.zero;
    // DATA
    //------------------------------------------------

    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      // 初期化まち
      m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    protected override void Update()
    {
      base.Update();

      // Only initialization runs here; pause is not checked, and the tunnel has no other per-frame
      // task.
      m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
    }

    /// <summary>
    /// 指定セルの通路画像を排除
    /// </summary>
    /// <param name="pos"></param>
    public bool SetTunnelPartsGraphicEnable(MapCell.Position pos, bool enable)
    {
      GameObject parts = null;
      m_partsList.TryGetValue(GetPartsName(pos), out parts);
      // Returns false when no part has the name for that cell, leaving all renderers unchanged.
      if (parts == null) { return false; }

      Renderer[] renderers = parts.GetComponentsInChildren<Renderer>();
      foreach (Renderer renderer in renderers)
      {
        renderer.enabled = enable;
      }

      return true;
    }

    protected string GetPartsName(MapCell.Position pos)
    {
      // For example, pos (7,4) with origin (5,3) gives offset (2,1) and the name "Tunnel21".
      MapCell.Position p = pos - m_partsOrijinCellPos;
      return PARTS_NAME + p.x + p.y;
    }

    /////////////////////////////////////////////////////////

    /// <summary>
    /// 初期化Task
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Initialize(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      // 制作できるかどうか確認
      if (IsInitialized() == true) { return true; }

      CommonWork commonWork = BomGameEngine.GetCommonWork();
      if (commonWork == null || commonWork.Map == null) { return false; }

      Map map = commonWork.Map;

      // 中心位置セット
      MapCell.Position pos = GetCellPosition();
      SetCorePosition(map.GetCellCenterWorldPos(pos));

      #region エリア

      // Both tunnelArea and noMoveArea must be assigned arrays, because their Length is read
      // without a null check.
      int count = m_tunnelParam.tunnelArea.Length;
      m_tunnelAreaCellList = new MapCell[count];

      for (int i = 0; i < count; i++)
      {
        GameObject stopper = m_tunnelParam.tunnelArea[i];

        MapCell.Position basePos = map.GetCellPos(stopper.transform.position);
        MapCell basedCell = map.GetCell(basePos);
        basedCell.AddUnit(this);
        m_tunnelAreaCellList[i] = basedCell;
      }

      count = m_tunnelParam.noMoveArea.Length;
      m_noMoveAreaCellList = new MapCell[count];
      for (int i = 0; i < count; i++)
      {
        GameObject stopper = m_tunnelParam.noMoveArea[i];

        MapCell.Position basePos = map.GetCellPos(stopper.transform.position);
        MapCell basedCell = map.GetCell(basePos);
        // 通路移動不可能
        Block block = HardBlock.CreateBlock(1, basePos);
        block.SetGraphicsEnable(false);
        basedCell.AddUnit(block);
        basedCell.AddUnit(this);
        m_noMoveAreaCellList[i] = basedCell;
      }

      #endregion

      #region 見た目

      // 画像のセット
      if (m_tunnelParam.tunnelParts != null && 0 < m_tunnelParam.tunnelParts.Length)
      {
        foreach (GameObject parts in m_tunnelParam.tunnelParts)
        {
          if (parts == null) { continue; }

          // Part names must be unique, because Dictionary.Add throws on a repeated key.
          m_partsList.Add(parts.name, parts);
        }

        GameObject orijin = null;
        m_partsList.TryGetValue(PARTS_NAME + "00", out orijin);
        if (orijin != null)
        {
          // Without a "Tunnel00" part, the origin stays MapCell.Position.zero.
          m_partsOrijinCellPos = map.GetCellPos(orijin.transform.position);
        }

      }
      #endregion


      InitializeFinished();
      return true;
    }

  }    // class Tunnel
}    // namespace Bom
