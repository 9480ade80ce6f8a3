/*
 * A warp pad linked to a target Warp set in the inspector. After initialization it polls its cell:
 * living players and eligible bombs on it are faded out over 0.3 seconds, then handed to the
 * target's WarpIn. WarpIn moves each unit onto the target's center, re-registers it on the map and
 * fades it in over 0.3 seconds before restoring pause, collision, AI and any kick. Each pad keeps
 * m_noWarpList of unit hash codes; the target adds arriving units to its own list so they are not
 * sent straight back. A hash is dropped only once that unit is no longer on the pad's cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LORBERIA;

using Map = Bom.Map;

namespace Bom
{
  /// <summary>
  /// ワープ装置
  /// </summary>
  public class Warp : Gimmick
  {
    //------------------------------------------------
    // STATIC
    /// <summary>
    /// 種類
    /// </summary>
    private enum TASK_TYPE
    {
      INITIALIZE = 0, ///< 初期化処理
      UPDATE_CELL, ///< セルの更新
      CHECK, ///< ワープチェック
      WARP_OUT, ///< ワープ処理
      WARP_IN, ///< ワープ処理
      /// <summary>
      /// Update executes UPDATE_CELL, CHECK, WARP_OUT and WARP_IN in this order each frame, up to
      /// MAX_NUM.
      /// </summary>
      MAX_NUM,
    }

    [System.Serializable]
    private class WarpParam
    {
      /// <summary>
      /// The paired pad; a warp is queued only when this target reports IsWarpEnable.
      /// </summary>
      public Warp warpTarget = null;
    }

    // STATIC
    //------------------------------------------------

    //------------------------------------------------
    // DATA

    /// <summary> アニメーションコンポーネント </summary>
    private Animator m_animCtrl = null;

    /// <summary> 発生セル </summary>
    private MapCell m_myCell = null;

    [SerializeField]
    private WarpParam m_warpParam = new WarpParam();

    /// <summary> ゲーム情報  </summary>
    private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

    private List<int> m_noWarpList = new List<int>(4);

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
      lock (this)
      {
        base.Update();

        if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
        {
          // Execute is called with false here, and the warp tasks remove themselves with
          // Remove(tThis) when they finish.
          m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, false);
          return;
        }

        if (IsPause() == true) { return; }

        int typeMax = (int)TASK_TYPE.MAX_NUM;
        for (int taskType = (int)TASK_TYPE.UPDATE_CELL; taskType < typeMax; ++taskType)
        {
          m_taskManager.Execute(taskType, false);
        }
      }
    }


    /// <summary>
    /// ワープさせる
    /// </summary>
    public void WarpIn(GameUnit unit)
    {
      lock (this)
      {
        if (unit == null) { return; }

        // 要素登録解除
        Map map = BomGameEngine.GetCommonWork().Map;
        // The unit is removed from all map entries before its position changes and added back
        // afterward, so the map lists it at its new cell.
        map.RemoveElementAll(unit);

        // 位置セット
        unit.SetCorePosition(GetCorePosition());

        // 要素登録
        map.AddElement(unit);

        // ワープ禁止処理
        m_noWarpList.Add(unit.GetHashCode());

        // ワープ処理
        m_taskManager.Add((int)(TASK_TYPE.WARP_IN), Task_WarpIn, unit);
      }
    }


    public bool IsWarpEnable()
    {
      lock (this)
      {
        CommonWork commonWork = BomGameEngine.GetCommonWork();
        Map map = commonWork.Map;
        MapCell.Position pos = GetCellPosition();
        MapCell cell = map.GetCell(pos);
        // Returns false when this pad's cell is missing; otherwise the result is whether the cell
        // has MOVE_TYPE.HIT move status.
        if (cell == null) { return false; }

        return (cell.IsMoveStatus(Map.MOVE_TYPE.HIT));
      }
    }

    public MapCell.Position GetWarpPosition()
    {
      // Requires warpTarget to be set, since it reads the target pad's cell position.
      return m_warpParam.warpTarget.GetCellPosition();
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

      // 座標設定
      MapCell.Position pos = GetCellPosition();
      SetCorePosition(map.GetCellCenterWorldPos(pos));

      // 発生させたセルの取得
      m_myCell = map.GetCell(pos);
      // When the cell is missing, the task returns false before anything is registered or queued.
      if (m_myCell == null) { return false; }

      // 自分をセルに登録
      m_myCell.AddUnit(this);

      // アニメーション系セット
      GameObject gameunit = GetUnitGraphics2DObject();
      m_animCtrl = gameunit.GetComponent<Animator>();

      m_taskManager.RemoveAll();

      // プレイヤー取得&セット処理
      m_taskManager.Add((int)TASK_TYPE.CHECK, Task_WarpCheck);
      // セルの情報更新
      m_taskManager.Add((int)TASK_TYPE.UPDATE_CELL, Task_UpdateCell);

      InitializeFinished();

      return true;
    }

    /// <summary>
    /// ワープチェック
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_WarpCheck(
     TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
     )
    {
      lock (this)
      {
        #region プレイヤー
        Player[] players = m_myCell.GetUnitAll<Player>();
        foreach (Player player in players)
        {
          // Null and dead players are never warped.
          if (player == null || player.IsDead()) { continue; }

          // セルに
          if (player.GetCellPosition() != m_myCell.GetPosition()) { continue; }

          int hashCode = player.GetHashCode();

          if (m_noWarpList.Contains(hashCode)) { continue; }

          // The target is checked per unit. If it is not enabled, the unit is skipped without
          // being added to m_noWarpList, so it is tried again on the next check.
          if (!m_warpParam.warpTarget.IsWarpEnable()) { continue; }

          // ワープ処理
          m_taskManager.Add((int)(TASK_TYPE.WARP_OUT), Task_WarpOut, player);

          // ワープ済登録
          m_noWarpList.Add(hashCode);
        }
        #endregion  プレイヤー

        #region 爆弾

        // Bombs come from the global unit container rather than the cell, so each one is first
        // filtered by cell position.
        var bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
        foreach (Bomb bomb in bombs)
        {
          if (bomb.GetCellPosition() != m_myCell.GetPosition()) { continue; }

          int hashCode = bomb.GetHashCode();

          if (m_noWarpList.Contains(hashCode)) { continue; }

          if (bomb.IsThrow() || bomb.IsExplosion()) { continue; }

          // A bomb that is not being kicked must also be registered in this cell's units; a kicked
          // one needs only the matching cell position.
          if (!bomb.IsKick() && !m_myCell.IsUnitInstance(bomb)) { continue; }

          if (!m_warpParam.warpTarget.IsWarpEnable()) { continue; }

          // ワープ処理
          m_taskManager.Add((int)(TASK_TYPE.WARP_OUT), Task_WarpOut, bomb);

          // ワープ済登録
          m_noWarpList.Add(hashCode);
        }

        #endregion 爆弾

        #region NG

        int checkMax = m_noWarpList.Count;
        // Walks backward so that RemoveAt is safe. A hash stays while it belongs to a player in
        // the cell's array or to a bomb still on this cell, so a unit must step off before it can
        // warp again.
        for (int check = (checkMax - 1); 0 <= check; --check)
        {
          int hashCode = 0;
          hashCode = m_noWarpList[check];

          // プレイヤー側
          if (IsUtility.ContainsUnityHashArray(players, hashCode)) { continue; }

          // 爆弾側
          bool isBombOnCell = false;
          foreach (Bomb bomb in bombs)
          {
            if (bomb.GetHashCode() == hashCode && bomb.GetCellPosition() == m_myCell.GetPosition())
            {
              isBombOnCell = true;
              break;
            }
          }
          if (isBombOnCell) { continue; }

          m_noWarpList.RemoveAt(check);
        }
        #endregion NG

        return true;
      }
    }

    private bool Task_UpdateCell(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
   )
    {
      // CommonWork取得
      CommonWork commonWork = BomGameEngine.GetCommonWork();
      if (commonWork == null || commonWork.Map == null) { return false; }

      // Updates the cell state only on every fifth execution count, e.g. counts 5, 10 and 15.
      if ((nExecNum % 5) != 0) { return false; }

      Map map = commonWork.Map;
      map.UpdateTargetCellState(m_myCell);

      return true;
    }


    /// <summary>
    /// ワープ処理
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_WarpOut(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
      )
    {
      lock (this)
      {
        Warp warp = m_warpParam.warpTarget;
        if (warp == null || tParam == null)
        {
          // A missing target or unit removes the task at once.
          m_taskManager.Remove(tThis);
          return true;
        }

        GameUnit unit = (GameUnit)tParam;

        /// 演出準備
        if (nExecNum == 1)
        {
          // ワープ対象を一時停止
          unit.SetPause(true);

          // Setup happens on the first execution only: the unit is paused and, if it is a
          // character, its collision stays off until the target's Task_WarpIn turns it back on.
          if (unit is Character)
          {
            Character chara = (Character)unit;
            chara.SetCollisionEnableAll(false);
          }

          // アニメ
          m_animCtrl.Play("Flash");
          BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_WARP);
        }

        float fDivisionTime = 0.3f;
        // For example, 0.15 s elapsed gives trate 0.5 and alpha 0.5; at 0.3 s the unit is handed
        // to the target.
        float trate = fExecSec / fDivisionTime;

        // After warp.WarpIn, the unit's hash is removed from this pad's list; the target pad has
        // already added it to its own.
        if (1.0f <= trate)
        {
          // ワープ移動
          warp.WarpIn(unit);

          // ワープ終了
          m_taskManager.Remove(tThis);
          // 解除
          m_noWarpList.Remove(unit.GetHashCode());
          return true;
        }

        // ワープ！ 消える...
        unit.SetGraphicsAlpha(1.0f - trate);

        return true;
      }
    }

    /// <summary>
    /// ワープイン
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_WarpIn(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
      )
    {
      bool net = true;

      lock (this)
      {
        if (tParam == null)
        {
          m_taskManager.Remove(tThis);
          return true;
        }

        GameUnit unit = (GameUnit)tParam;

        // ワープイン
        float fDivisionTime = 0.3f;
        // The fade-in mirrors the fade-out, with alpha equal to trate: e.g. 0.5 after 0.15 s, then
        // 1.0 at the end.
        float trate = fExecSec / fDivisionTime;
        if (1.0f <= trate)
        {
          // ポーズ解除
          unit.SetPause(false);

          if (unit is Character)
          {
            Character chara = (Character)unit;
            // 当たり判定リセット
            chara.SetCollisionEnableAll(true);
            // AIリセット
            chara.ResetAI();
          }

          if (unit is Bomb)
          {
            Bomb bomb = (Bomb)unit;

            // In a network battle, an arriving bomb is sent with SendMoveObject.
            NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
            bool isNet = (netBattleManager != null && netBattleManager.IsNetworkBattle() == net);
            if (isNet == true)
            {
              // 移動中の爆弾を送る
              netBattleManager.SendMoveObject(bomb);
            }


            // A kicked bomb has its kick parameters saved, is placed on the destination cell, and
            // is then kicked again with the same parameters so it keeps moving off the target pad.
            if (bomb.IsKick())
            {
              Bomb.KickParam param = bomb.GetNowKickParam();

              // 蹴り停止
              bomb.SetBombPosition(m_myCell.GetPosition(), true);

              // そして再開
              bomb.Kick(param);
            }
          }

          // 表示を戻す
          unit.SetGraphicsAlpha(1.0f);

          // 終わり
          m_taskManager.Remove(tThis);
          return true;
        }

        // ワープイン中
        unit.SetGraphicsAlpha(trate);

        return true;
      }
    }


  }    // class Warp
}    // namespace Bom
