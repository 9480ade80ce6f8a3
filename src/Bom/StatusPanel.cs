/*
 * A floor panel on one map cell that changes the stats of players who step on it. Once the map
 * exists, initialization snaps the panel to its cell's center, registers it in the cell and queues
 * two jobs. One scans the cell for players and queues a status change for each new arrival; the
 * other watches for an explosion on the cell and flips the sign of the panel's value. The sign
 * picks an up or a down item for the configured stat and also selects the "_Max" or "_Min"
 * animation. m_disableList holds the hash codes of players already served, so standing on the
 * panel triggers it once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LORBERIA;

using Map = Bom.Map;

namespace Bom
{
  /// <summary>
  /// ステータスパネル
  /// </summary>
  public class StatusPanel : Gimmick
  {
    //------------------------------------------------
    // STATIC
    private enum TASK_TYPE
    {
      INITIALIZE = 0, ///< 初期化処理
      CHECK, ///< プレイヤーのチェック準備
      STATUS_SET, ///< ステータス更新
      CHECK_DAMAGE, ///< ダメージ確認＆予約
      /// <summary>
      /// MAX_NUM bounds the per-frame loop in Update, and the order of the other values is the
      /// order their tasks run each frame.
      /// </summary>
      MAX_NUM,
    }

    private enum STATUS_TYPE
    {
      NON = 0,  ///< なし
      SPEED,    ///< スピード
      FIRE,     ///< 火力
      BOM,      ///< 爆弾数

    }

    [System.Serializable]
    private class StatusPanelParam
    {
      public StatusPanel.STATUS_TYPE type = STATUS_TYPE.NON;
      /// <summary>
      /// This is the signed amount applied to the chosen stat. A positive value gives an up item, a
      /// negative value gives a down item, and zero gives neither but still counts as "_Min" for
      /// animations.
      /// </summary>
      public int value = 99;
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
    private StatusPanelParam m_statusPanelParam = new StatusPanelParam();

    /// <summary> ゲーム情報  </summary>
    private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
    /// <summary>
    /// Holds the GetHashCode values of players that already received this panel's effect. An entry
    /// is dropped once that player is no longer among the cell's players.
    /// </summary>
    private List<int> m_disableList = new List<int>(4);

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

        // Until initialization finishes, only the INITIALIZE task runs, and pause is not checked.
        if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
        {
          m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
          return;
        }

        if (IsPause() == true) { return; }

        int typeMax = (int)TASK_TYPE.MAX_NUM;
        // Runs CHECK, STATUS_SET and CHECK_DAMAGE in enum order, so a status change queued by the
        // check can run in the same frame.
        for (int taskType = (int)TASK_TYPE.CHECK; taskType < typeMax; ++taskType)
        {
          m_taskManager.Execute(taskType);
        }
      }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void InitGameUnit()
    {
      base.InitGameUnit();

      // Requeues initialization only when none is pending, so repeated calls do not stack it.
      if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
      {
        m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
      }
    }

    private string GetValueTypeAnimName()
    {
      // For example, a value of 2 gives "_Max", while -2 and 0 give "_Min".
      if (0 < m_statusPanelParam.value)
      {
        return "_Max";
      }

      return "_Min";
    }

    /////////////////////////////////////////////////////////

    /// <summary>
    /// Taskの初期化
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Initialize(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      lock (this)
      {
        // 制作できるかどうか確認
        if (IsInitialized() == true) { return true; }

        CommonWork commonWork = BomGameEngine.GetCommonWork();
        // Returns false while there is no map yet, leaving the task pending for a later frame.
        if (commonWork == null || commonWork.Map == null) { return false; }

        Map map = commonWork.Map;

        // 座標設定
        MapCell.Position pos = GetCellPosition();
        SetCorePosition(map.GetCellCenterWorldPos(pos));

        m_myCell = map.GetCell(pos);

        // Adds the panel to the same cell whose unit list Task_Check reads players from.
        m_myCell.AddUnit(this);

        // アニメーション系セット
        GameObject gameunit = GetUnitGraphics2DObject();
        m_animCtrl = gameunit.GetComponent<Animator>();

        // Drops anything still queued before queuing the check and damage jobs.
        m_taskManager.RemoveAll();

        // チェック
        m_taskManager.Add((int)TASK_TYPE.CHECK, Task_Check);
        // ダメージ確認
        m_taskManager.Add((int)TASK_TYPE.CHECK_DAMAGE, Task_CheckDamage);

        InitializeFinished();
        return true;
      }
    }

    /// <summary>
    /// セル上のプレイヤーをチェックしてステータス更新を割り込み
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Check(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      lock (this)
      {
        Player[] players = m_myCell.GetUnitAll<Player>();

        foreach (Player player in players)
        {
          // Only players whose own cell position equals the panel's cell count as standing on it.
          if (player.GetCellPosition() != m_myCell.GetPosition()) { continue; }

          int hasCode = player.GetHashCode();
          if (m_disableList.Contains(hasCode)) { continue; }

          // The player is passed as the task parameter, and Task_StatusSet casts it back.
          m_taskManager.Add((int)TASK_TYPE.STATUS_SET, Task_StatusSet, player);

          m_disableList.Add(hasCode);
        }

        // 無効化リストのクリーンナップ
        int addListNum = m_disableList.Count;
        // Walks backward so that RemoveAt does not shift entries not yet visited. A hash is
        // dropped once no player in this frame's cell array has it, so leaving and coming back
        // triggers the panel again.
        for (int i = (addListNum - 1); 0 <= i; --i)
        {
          int hashCode = m_disableList[i];
          if (IsUtility.ContainsUnityHashArray(players, hashCode)) { continue; }

          m_disableList.RemoveAt(i);
        }

        // Always returns false, unlike the one-shot tasks in this class, which return true.
        return false;
      }
    }

    /// <summary>
    /// セル上のプレイヤーのステータスセット
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_StatusSet(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      lock (this)
      {
        if (tParam == null) { return true; }

        Player player = (Player)tParam;
        CommonWork commonWork = BomGameEngine.GetCommonWork();

        NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
        bool isNet = (netBattleManager != null && netBattleManager.IsNetworkBattle() == true);
        // In a network battle, only the local player (commonWork.Player) is changed here, and the
        // change is then sent with SendStatus.
        if (isNet == true)
        {
          // 自分のプレイヤーではない所は処理しない
          if (commonWork.Player != player) { return true; }
        }

        int value = m_statusPanelParam.value;

        // For example, type FIRE with value 3 sets FIRE_UP with a param built from 10.0f and 3,
        // while value -3 sets FIRE_DOWN with -3. Type NON, or a value of 0, sets no item, yet the
        // flash animation still plays.
        switch (m_statusPanelParam.type)
        {
          case STATUS_TYPE.SPEED:
            if (0 < value)
            {
              player.SetItem(
                BomType.ITEM_TYPE.SPEED_UP,
                new Item.Param(10.0f, value)
              );
            }
            else if (value < 0)
            {
              player.SetItem(
                BomType.ITEM_TYPE.SPEED_DOWN,
                new Item.Param(10.0f, value)
              );
            }
            break;

          case STATUS_TYPE.FIRE:
            if (0 < value)
            {
              player.SetItem(
                BomType.ITEM_TYPE.FIRE_UP,
                new Item.Param(10.0f, value)
              );
            }
            else if (value < 0)
            {
              player.SetItem(
                BomType.ITEM_TYPE.FIRE_DOWN,
                new Item.Param(10.0f, value)
              );
            }
            break;

          case STATUS_TYPE.BOM:
            if (0 < value)
            {
              player.SetItem(
                BomType.ITEM_TYPE.BOM_UP,
                new Item.Param(10.0f, value)
              );
            }
            else if (value < 0)
            {
              player.SetItem(
                BomType.ITEM_TYPE.BOM_DOWN,
                new Item.Param(10.0f, value)
              );
            }
            break;
        }

        if (isNet == true)
        {
          // ネットワーク
          netBattleManager.SendStatus(player);
        }

        // アニメ
        m_animCtrl.Play("Flash" + GetValueTypeAnimName());
        // SE
        if (0 < value)
        {
          // A value of 0 plays neither sound effect.
          BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_ITEM_UP);
        }
        else if (value < 0)
        {
          BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_ITEM_DOWN);
        }

        return true;
      }
    }

    /// <summary>
    /// ダメージ確認
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_CheckDamage(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      lock (this)
      {
        // Returns false on every frame with no ExplosionPartsEffect on the cell.
        if (m_myCell.IsUnit<ExplosionPartsEffect>() == false) { return false; }

        // ステータス値を反転
        m_statusPanelParam.value = (-m_statusPanelParam.value);

        // アニメーションを点滅に
        m_animCtrl.Play("Wait" + GetValueTypeAnimName());

        // クールタイム
        m_taskManager.Add((int)TASK_TYPE.CHECK_DAMAGE, Task_Wait, 2.0f);
        // ダメージ確認
        m_taskManager.Add((int)TASK_TYPE.CHECK_DAMAGE, Task_CheckDamage);

        // After a hit the value is negated; e.g. 2 becomes -2 and the animation becomes
        // "Wait_Min". The CHECK_DAMAGE slot then holds a 2-second Task_Wait followed by a fresh
        // Task_CheckDamage, so an explosion lasting several frames flips the value once per
        // cooldown.
        return true;
      }
    }

    /// <summary>
    /// 確認準備
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Wait(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      lock (this)
      {
        if (tParam == null) { return true; }

        float cool = (float)tParam;
        // fExecSec is compared with the cooldown passed in tParam; with 2.0f the task returns
        // false until two seconds have passed. A null param ends the wait at once.
        if (fExecSec < cool) { return false; }

        return true;
      }
    }

  }    // class StatusPanel
}    // namespace Bom
