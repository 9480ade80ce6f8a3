/*
 * Drives a computer-controlled Player in a grid bomb game as tasks grouped into TaskManager
 * categories and run from Update each frame that is not paused. Recurring tasks refresh the
 * visibility and warning maps and the lists of visible items, blocks and players, while the
 * CONDITION category holds the current behaviour. Task_MainCondition picks a behaviour (defence,
 * special action, attack or kick attack, item, capture, escape or approach) by a weighted lottery
 * over personality levels scaled by m_conditionRatio. Each behaviour plans a route by queuing
 * NTask_SearchPath and walks it through Task_MovePath in the MOVE category. A behaviour that
 * cannot proceed zeroes its ratio so the next draw skips it, and ChangeMainCondition queues the
 * return to a new draw.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using LORBERIA;

namespace Bom
{
//---------------------------------------------------------------------------
//キャラクター.
//---------------------------------------------------------------------------
public class PlayerAi : Ai
{
	//-----------------------------------------------------------------------
	//定数.
	//-----------------------------------------------------------------------
	//タスクリスト.
	private enum TASK_TYPE
	{
		/// <summary>
		/// Category 0: while any task remains here, Update runs only this category and returns, so
		/// nothing else runs until Task_Initialize succeeds.
		/// </summary>
		INITIALIZE,		//初期化.
		/// <summary>
		/// Update executes categories 1 to 8 in numeric order with the flag true, so the death
		/// check runs before the map refreshes, and those run before the behaviour and movement
		/// tasks.
		/// </summary>
		UPDATE_DETH,	//死亡更新.
		UPDATE_VISIBILITY,	//可視範囲更新.
		UPDATE_WARNING,		//警戒範囲更新.
		CONDITION,			//条件.
		/// <summary>
		/// MOVE holds the Task_Move or Task_MovePath steps that the behaviour tasks queue; they
		/// check IsEmpty on it to learn whether walking has finished, and clear it with
		/// RemoveCategory before planning again.
		/// </summary>
		MOVE,				//移動.
		/// <summary>
		/// CHAT is filled with Task_Wait and Task_StartChat pairs, so each face chat follows a
		/// short random delay.
		/// </summary>
		CHAT,				//チャット.
		CHAT_GAME_END,		//チャット(ゲーム終了).
		CHAT_PLAYER_NEAR,		//チャット(プレイヤー付近).
		/// <summary>
		/// MAX_NUM (9) only bounds the first loop in Update and is never run as a category itself;
		/// UPDATE_PATH is 10 and NO_CLEAR_MAX_NUM is 11, so the second loop runs only UPDATE_PATH.
		/// </summary>
		MAX_NUM,
		//以下タスク解除されないもの
		UPDATE_PATH = MAX_NUM + 1,	//パス更新.
		//
		NO_CLEAR_MAX_NUM,
	}
	//-----------------------------------------------------------------------
	//変数.
	//-----------------------------------------------------------------------
	private Player m_player;
	/// <summary>
	/// Set by Task_Initialize when either a dummy or a real network battle is detected; every chat
	/// task in this class is queued only when it is true.
	/// </summary>
	private bool m_isNetBattle = false;
	/// <summary>
	/// Serialized so the name of the first CONDITION task, written at the end of each Update, can
	/// be watched in the inspector.
	/// </summary>
	[SerializeField] protected string m_conditionDebug = string.Empty;
	/// <summary>
	/// All behaviour of this AI runs as tasks in this manager, grouped by TASK_TYPE category and
	/// executed from Update.
	/// </summary>
	private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
	/// <summary>
	/// Per-behaviour multipliers applied to the personality levels in Task_MainCondition; a failed
	/// behaviour sets its multiplier to 0 so it drops out of later draws until Reset restores all
	/// six to 1.
	/// </summary>
	private ConditionRatio m_conditionRatio = new ConditionRatio(1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Item, block and player targets in view, keyed by int and rebuilt from scratch by
	/// Task_UpdateVisibility; the behaviour tasks read their Count and values to choose goals.
	/// </summary>
	private Dictionary<int, SearchTarget> m_itemTargetList = new Dictionary<int, SearchTarget>(10);
	private Dictionary<int, SearchTarget> m_blockTargetList = new Dictionary<int, SearchTarget>(10);
	private Dictionary<int, SearchTarget> m_characterTargetList = new Dictionary<int, SearchTarget>(1);
	/// <summary>
	/// Extra route costs per unit class key, filled in Start and passed to every MapSearch so paths
	/// tend to avoid those units.
	/// </summary>
	private Dictionary<int, int> m_objCostList = new Dictionary<int, int>();
	//-----------------------------------------------------------------------
	//条件比率構造体.
	//-----------------------------------------------------------------------
	private struct ConditionRatio
	{
		/// <summary>
		/// The struct is held by value in m_conditionRatio, so Reset and the ratio writes in this
		/// class take effect only because they act on that field itself and not on a copy.
		/// </summary>
		public float defenceLevelRatio;		//防御レベル.
		public float specialLevelRatio;		//特殊レベル.
		public float attackLevelRatio;		//攻撃レベル.
		public float itemLevelRatio;		//アイテムレベル.
		public float containingLevelRatio;	//捕縛レベル.
		public float escapeLevelRatio;		//逃走レベル.
		//---------------------------------------------------------------------
		public ConditionRatio(float defence, float special, float attack, float item, float containing, float escape)
		{
			defenceLevelRatio = defence;
			specialLevelRatio = special;
			attackLevelRatio = attack;
			itemLevelRatio = item;
			containingLevelRatio = containing;
			escapeLevelRatio = escape;
		}
		//---------------------------------------------------------------------
		public void Reset()
		{
			// Restores every multiplier to 1 so Task_MainCondition again weighs all six behaviours
			// by the raw personality levels.
			defenceLevelRatio = 1.0f;
			specialLevelRatio = 1.0f;
			attackLevelRatio = 1.0f;
			itemLevelRatio = 1.0f;
			containingLevelRatio = 1.0f;
			escapeLevelRatio = 1.0f;
		}
	}
	//-----------------------------------------------------------------------
	//初期化.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected override void Start()
	{
		// Base setup runs first so GetOwner can supply the Player this AI drives; the cast assumes
		// the owner is a Player.
		base.Start();
		m_player = (Player)GetOwner();
		// The target dictionaries are replaced with empty ones here, discarding the capacities set
		// by the field initializers.
		m_blockTargetList = new Dictionary<int, SearchTarget>();
		m_itemTargetList = new Dictionary<int, SearchTarget>();
		m_characterTargetList = new Dictionary<int, SearchTarget>();
		//
		m_objCostList.Add(GetUtility.GetClassKey<SkulItem>(), 30);
		// Route costs keyed by class: the SkulItem entry above and Warp add 30, the three down
		// items and SandSpike add 15. Only the initialize task is queued afterwards; it adds the
		// rest.
		m_objCostList.Add(GetUtility.GetClassKey<BombDownItem>(), 15);
		m_objCostList.Add(GetUtility.GetClassKey<FireDownItem>(), 15);
		m_objCostList.Add(GetUtility.GetClassKey<SpeedDownItem>(), 15);
		m_objCostList.Add(GetUtility.GetClassKey<Warp>(), 30);
		m_objCostList.Add(GetUtility.GetClassKey<SandSpike>(), 15);
		//
		m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
	}
	//-----------------------------------------------------------------------
	//更新.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected override void Update()
	{
		// Base update runs even while paused; only the task processing below is skipped.
		base.Update();
		//-------------------------------------------------------------------
		//ポーズ中は何もしない.
		if (m_player.IsPause()) { return; }
		//-------------------------------------------------------------------
		if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
		{
			// Task_Initialize returns false until the game has started, so it stays queued and
			// this early return holds back every other category each frame until then.
			m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
			return;
		}
		//
		int tClearMax = (int)TASK_TYPE.MAX_NUM;
		// Runs categories 1 (UPDATE_DETH) through 8 (CHAT_PLAYER_NEAR) with the flag true; the map
		// refreshes in categories 2 and 3 run before CONDITION, so behaviours see the data
		// refreshed this frame.
		for (int i = 1; i < tClearMax; i++)
		{
			m_taskManager.Execute(i, true);
		}
		//
		int nMax = (int)TASK_TYPE.NO_CLEAR_MAX_NUM;
		// Starts at 10, past MAX_NUM, so it executes only UPDATE_PATH, with the flag false;
		// NTask_SearchPath ends itself through explicit Remove calls.
		for (int i = tClearMax + 1; i < nMax; i++)
		{
			m_taskManager.Execute(i, false);
		}
		//
		m_conditionDebug = m_taskManager.GetTaskName((int)TASK_TYPE.CONDITION, 0);
	}
	//-----------------------------------------------------------------------
	//AI再設定.
	//-----------------------------------------------------------------------
	//***********************************************************************
	public override void ResetAI()
	{
		// Clears the behaviour, any movement and any pending path searches, then starts a fresh
		// draw with all ratios back to 1; the recurring map, death and chat tasks stay queued.
		lock (this)
		{
			base.ResetAI();
			//
			m_conditionRatio.Reset();
			m_taskManager.RemoveCategory((int)TASK_TYPE.CONDITION);
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			m_taskManager.RemoveCategory((int)TASK_TYPE.UPDATE_PATH);
			//
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_MainCondition);
		}
	}
	//-----------------------------------------------------------------------
	//抽選アイテムセル取得.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected MapCell GetLotteryItemCell()
	{
		// Returns the cell of an item goal: the door when the player holds the key, otherwise one
		// item drawn with probability weighted by the AI status item priority; null when nothing
		// qualifies.
		Map tMap = BomGameEngine.GetCommonWork().Map;
		AiStatus tNowStatus = GetNowBaseAiStatus();
		//鍵所持時、出口を取る.
		if (m_player.IsKey())
		{
			//出口抽選.
			foreach (SearchTarget tTarget in m_itemTargetList.Values)
			{
				// Takes the first DOOR in dictionary order; with the key but no visible door, the
				// method falls through to the weighted draw.
				if (tTarget.targetUnit == null) { continue; }
				Item tItem = (Item)tTarget.targetUnit;
				if (tItem.GetItemType() != BomType.ITEM_TYPE.DOOR) { continue; }
				return tMap.GetCell(tItem.GetCellPosition());
			}
		}
		//
		int tItemLevelHabSum = 0;
		// Weights are stored by each item's hash code so the second pass reads the same values
		// that were summed.
		Dictionary<int, int> lotteryItemLevelList = new Dictionary<int, int>(m_itemTargetList.Count);
		//
		foreach (SearchTarget tTarget in m_itemTargetList.Values)
		{
			if (tTarget.targetUnit == null) { continue; }
			Item tItem = (Item)tTarget.targetUnit;
			int tItemLevel = tNowStatus.GetItemPriority(tItem.GetItemType());
			tItemLevelHabSum += tItemLevel;
			lotteryItemLevelList.Add(tItem.GetHashCode(), tItemLevel);
		}
		//
		List<Item> tLotteryList = new List<Item>(m_itemTargetList.Count);
		// E.g. weights A=5, B=10, C=5 (sum 20): a draw of 7 becomes 2 after A and -8 after B, so B
		// is picked. With a sum of 0 the draw is 0, never goes below 0, and null is returned.
		int tLotteryNum = UnityEngine.Random.Range(0, tItemLevelHabSum);
		//
		foreach (SearchTarget tTarget in m_itemTargetList.Values)
		{
			if (tTarget.targetUnit == null) { continue; }
			Item tItem = (Item)tTarget.targetUnit;
			int tItemLevel = 0;
			lotteryItemLevelList.TryGetValue(tItem.GetHashCode(), out tItemLevel);
			tLotteryNum -= tItemLevel;
			//
			BomType.ITEM_TYPE tItemType = tItem.GetItemType();
			// The first item that drives the value below 0 wins; if that item is a DOOR or TIME
			// the value stays negative, so the next non-DOOR, non-TIME item is taken instead, or
			// none if it was the last.
			if (0 <= tLotteryNum || tItemType == BomType.ITEM_TYPE.DOOR || tItemType == BomType.ITEM_TYPE.TIME) { continue; }
			tLotteryList.Add(tItem);
			break;
		}
		//
		if (tLotteryList.Count == 0) { return null; }
		//
		int nLotteryNum = UnityEngine.Random.Range(0, tLotteryList.Count);
		Item tNowItem = tLotteryList[nLotteryNum];
		return tMap.GetCell(tNowItem.GetCellPosition());
	}
	//-----------------------------------------------------------------------
	//抽選ブロックセル取得.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected MapCell GetLotteryBlockCell()
	{
		// Picks a uniformly random visible block by walking the dictionary values to the drawn
		// index: with 3 blocks and a draw of 2 the loop stops on the third; with none the loop
		// never runs and null is returned.
		int tBlockNum = m_blockTargetList.Count;
		int tBlockLotteryNum = UnityEngine.Random.Range(0, tBlockNum);
		SearchTarget tNowBlock = null;
		//
		foreach (SearchTarget tSearchTarget in m_blockTargetList.Values)
		{
			tNowBlock = tSearchTarget;
			if (tBlockLotteryNum <= 0) { break; }
			tBlockLotteryNum--;
		}
		//
		if (tNowBlock == null) { return null; }
		MapCell.Position tBlockPos = tNowBlock.target;
		return BomGameEngine.GetCommonWork().Map.GetCell(tBlockPos);
	}
	//-----------------------------------------------------------------------
	//キックセル取得.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected MapCell GetKickCell(MapCell.Position targetCellPos)
	{
		// Finds a cell to kick from: cells on the four straight lines out from the target that are
		// also in the visibility map, and whose own cell and both neighbours along the line pass
		// IsBombStatus; one is chosen at random, or null if none qualifies.
		Map tMap = BomGameEngine.GetCommonWork().Map;
		//4方向の直線上のセルを抽出.
		//視界外は対象にしないように、視界判定可能な範囲で.
		Dictionary<int, MapCell> tVictimCellList = new Dictionary<int, MapCell>();
		// The ray length is the larger map dimension, so each ray can span the whole map; e.g. a
		// 15 by 13 map gives 15.
		int tVisibiityMax = Mathf.Max(tMap.GetMapSize().x, tMap.GetMapSize().y);
		//
		Vector2[] tDirList = new Vector2[]
		{ 
			-Vector2.right, Vector2.right, Vector2.up, -Vector2.up,
		};
		//
		foreach (Vector2 tDir in tDirList)
		{
			// Each ray starts one cell away from the target, and all four rays collect into one
			// dictionary keyed by cell hash.
			tMap.GetLineCell(ref tVictimCellList, targetCellPos + tDir, tVisibiityMax);
		}
		//
		Dictionary<int, MapCell> tVisibilityCellList = GetVisibilityMap();
		Dictionary<int, MapCell> tKickCellcandidacyList = new Dictionary<int, MapCell>();
		//
		foreach (int tCellHash in tVictimCellList.Keys)
		{
			MapCell tNowVictimCell = null;
			// Keeps only cells whose hash is also a key of the visibility map, so cells out of
			// view are never chosen.
			tVisibilityCellList.TryGetValue(tCellHash, out tNowVictimCell);
			if (tNowVictimCell == null) { continue; }
			tKickCellcandidacyList.Add(tCellHash, tNowVictimCell);
		}
		//
		List<MapCell> tKickCellList = new List<MapCell>();
		//
		foreach (MapCell tKickCell in tKickCellcandidacyList.Values)
		{
			MapCell.Position tBasePos = tKickCell.GetPosition();
			MapCell.Position tDiffPos = targetCellPos - tBasePos;
			// The dominant axis of the vector toward the target gives the line direction;
			// tViewCell is the neighbour toward the target and tBackCell the one behind it, e.g. a
			// candidate 3 cells left of the target gets its right and left neighbours.
			Vector2 tLongDirVector = GetUtility.GetLongDirNormal(new Vector2(tDiffPos.x, tDiffPos.y));
			MapCell tViewCell = tMap.GetCell(tBasePos + tLongDirVector);
			MapCell tBackCell = tMap.GetCell(tBasePos - tLongDirVector);
			//
			if ((tKickCell != null && !tKickCell.IsBombStatus())
				 || (tViewCell != null && !tViewCell.IsBombStatus())
				 || (tBackCell != null && !tBackCell.IsBombStatus()))
			{
				// A candidate is dropped if any of the three cells that exist fails IsBombStatus;
				// a neighbour off the map (null) does not rule it out.
				continue;
			}
			tKickCellList.Add(tKickCell);
		}
		//
		int tKickCellNum = tKickCellList.Count;
		if (tKickCellNum <= 0) { return null; }
		//
		int tKickLotteryNum = UnityEngine.Random.Range(0, tKickCellList.Count);
		return tKickCellList[tKickLotteryNum];
	}
	//-----------------------------------------------------------------------
	//爆発安全時の設置処理.
	//-----------------------------------------------------------------------
	//***********************************************************************
	protected bool IsBombSafetySetting()
	{
		//爆発範囲に入ってしまう場合設置しない.
		if(m_player == null) { return false; }
		// Reports whether a bomb dropped here leaves somewhere to go: false if the player is gone
		// or already stands in an explosion; otherwise the cells on the lines through the player
		// are handed to GetSafetyCell, and a found cell means true.
		Map tMap = BomGameEngine.GetCommonWork().Map;
		MapCell.Position tNowPos = m_player.GetCellPosition();
		MapCell tNowMapCell = tMap.GetCell(tNowPos);
		if (tNowMapCell != null && tNowMapCell.IsUnit<ExplosionPartsEffect>())
		{
			//爆発中のセルにいる場合は設置しない.
			return false;
		}
		//
		Dictionary<int, MapCell> tMapCellList = new Dictionary<int, MapCell>();
		// The warning map is refreshed first so GetSafetyCell judges against current warning data.
		UpdateWarningMap();
		//
		if (m_player == null) { return false; }
		// Length is powerLevel + 1, e.g. 3 for power 2, the same reach Task_ContainingCondition
		// checks with IsFireLineEnable.
		tMap.GetLineCell(ref tMapCellList, m_player.GetCellPosition(), m_player.GetStatusData().powerLevel + 1);
		//
		int tCellNum = 0;
		MapCell.Position[] tCheckPosList = new MapCell.Position[tMapCellList.Count];
		//
		foreach (MapCell tNowMapCell2 in tMapCellList.Values)
		{
			tCheckPosList[tCellNum] = tNowMapCell2.GetPosition();
			tCellNum++;
		}
		//
		return GetSafetyCell(tCheckPosList, 1) != null;
	}
	//-----------------------------------------------------------------------
	//特殊行動実行.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private void ExecuteSpecialAction(Ai.SPECIAL_ACTION actionType)
	{
		//
		switch (actionType)
		{
			// Unlisted actions return to a new draw with all ratios reset; NON returns without
			// reset; each WAIT_ACTION value first queues a Task_Wait of 0.1, 0.5, 1, 2 or 3
			// seconds.
			default:
			// The reset happens later, inside Task_ChangeMainCondition, so it also undoes the
			// specialLevelRatio of 0 written at the end of this method; the other cases keep
			// special out of later draws until some reset.
			ChangeMainCondition(true);
			break;
			case Ai.SPECIAL_ACTION.NON:
			ChangeMainCondition(false);
			break;
			case Ai.SPECIAL_ACTION.WAIT_ACTION_05:
			ChangeMainCondition(false, 0.5f);
			break;
			case Ai.SPECIAL_ACTION.WAIT_ACTION_1:
			ChangeMainCondition(false, 1.0f);
			break;
			case Ai.SPECIAL_ACTION.WAIT_ACTION_2:
			ChangeMainCondition(false, 2.0f);
			break;
			case Ai.SPECIAL_ACTION.WAIT_ACTION_01:
			ChangeMainCondition(false, 0.1f);
			break;
			case Ai.SPECIAL_ACTION.WAIT_ACTION_3:
			ChangeMainCondition(false, 3.0f);
			break;
		}
		//
		m_conditionRatio.specialLevelRatio = 0.0f;
	}
	//-----------------------------------------------------------------------
	//メイン条件変更.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private void ChangeMainCondition(bool reset = true, float waitTime = -1.0f, bool moveWait = false)
	{
		// Queues the way back to Task_MainCondition instead of switching at once: a Task_Wait when
		// waitTime is above 0 (the default -1 adds none), a Task_MoveWait that holds until the
		// MOVE category is empty when moveWait is set, then Task_ChangeMainCondition carrying
		// reset.
		if(0.0f < waitTime)
		{
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_Wait, waitTime);
		}
		//
		if(moveWait)
		{
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_MoveWait);
		}
		else
		{
			// Without moveWait, pending movement is dropped at once so the next behaviour does not
			// inherit it.
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
		}
		//
		m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_ChangeMainCondition, reset);
	}
	//-----------------------------------------------------------------------
	//壊れたスケルの動きを返す.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private BomType.DIR_TYPE GetSkulReverseMoveDir(BomType.DIR_TYPE moveDirType, float fExecSec)
	{
		// Under the REVERSE skull effect, keeps the direction only during the first fRand of each
		// second of the task's run and reverses it the rest of the time; fRand is 1 -
		// intelligence/100, capped at 0.25. E.g. intelligence 90 gives 0.1, 50 gives 0.25, and 100
		// or more gives 0 or less, so the direction is always reversed.
		AiStatus tNowStatus = GetNowBaseAiStatus();
		float fSecDecimal = fExecSec - (int)fExecSec;
		float fRand = 1.0f - (tNowStatus.intelligence / 100.0f);
		fRand = Mathf.Min(fRand, 0.25f);
		bool bNormal = fSecDecimal < fRand;
		//
		if (!bNormal)
		{
			moveDirType = GetUtility.GetDirTypeReverse(moveDirType);
		}
		return moveDirType;
	}
	//-----------------------------------------------------------------------
	//初期化.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//-------------------------------------------------------------------
		//環境が出来上がっていなければタスクの終了はしないようにする.
		CommonWork tComWork = BomGameEngine.GetCommonWork();
		// Returning false keeps this task queued, and Update retries it each frame until the
		// shared work, map, player and a started game all exist.
		if (tComWork == null || tComWork.Map == null || m_player == null) { return false; }
		//
		if (tComWork.PlayData == null || !tComWork.PlayData.isGameStart) { return false; }
		//-------------------------------------------------------------------
		//
		if (tComWork.ClearCheckEvent != null)
		{
			// Either a dummy network battle reported by the clear-check event or a real one from
			// the NetBattleManager enables the chat tasks.
			m_isNetBattle = tComWork.ClearCheckEvent.IsDummyNetBattle();
		}
		//
		NetBattleManager tNetMgr = BomGameEngine.GetInstance().GetNetBattleManager();
		if (tNetMgr != null && tNetMgr.IsNetworkBattle())
		{
			m_isNetBattle = true;
		}
		//
		UpdateWarningMap();
		//
		UpdateVisibilityMap();
		//
		m_taskManager.Add((int)TASK_TYPE.UPDATE_VISIBILITY, Task_UpdateVisibility);
		// Task_UpdateWarning with no parameter refreshes at once and re-queues itself with 1.0, so
		// the warning map is rebuilt about once a second afterwards; the visibility task re-queues
		// itself on every run.
		m_taskManager.Add((int)TASK_TYPE.UPDATE_WARNING, Task_UpdateWarning);
		m_taskManager.Add((int)TASK_TYPE.UPDATE_DETH, Task_UpdateDeth);
		m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_MainCondition);
		//
		if (m_isNetBattle)
		{
			// The int Range excludes its upper bound, so 1 or 2 chats are queued, each after a 0.5
			// to 1.5 second wait; a 0 from 0..2 (one in three) gives type 5 for the last chat and
			// 3 otherwise, any other value type 2.
			int nChatCount = UnityEngine.Random.Range(1, 3);
			//
			for (int i = 0; i < nChatCount; i++)
			{
				//少し待機.
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.5f, 1.5f));
				//
				int nType = UnityEngine.Random.Range(0, 3);
				if (nType == 0)
				{
					//最後のチャットのみ.
					if(i == nChatCount - 1)
					{
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 5);
					}
					else
					{
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 3);
					}
				}
				else
				{
					m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 2);
				}
			}
		}
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//タスク機能待機.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// The parameter is the wait in seconds, measured on this task's own clock; a null
		// parameter means 0, so the task finishes on its first run.
		float waitTime = 0.0f;
		if (tParam != null) { waitTime = (float)tParam; }
		//
		if (fExecSec < waitTime) { return false; }
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//移動待機.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_MoveWait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//MOVEカテゴリのタスクが実行中の場合はまだ.
		if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return false; }
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//移動.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_Move(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Moves one cell in the direction passed as an int parameter; a missing player keeps the
		// task alive, while a null parameter or map ends it.
		if (m_player == null) { return false; }
		if(tParam == null) { return true; }
		//
		Map tMap = BomGameEngine.GetCommonWork().Map;
		if(tMap == null) { return true; }
		//
		BomType.DIR_TYPE nDirType = (BomType.DIR_TYPE)((int)tParam);
		//
		if (m_player.GetStatusData().equipTypeSkul == BomType.EQUIP_TYPE_SKUL.REVERSE)
		{
			// The reversal is applied before the first-run goal is computed, so the goal cell
			// itself may lie in the reversed direction.
			nDirType = GetSkulReverseMoveDir(nDirType, fExecSec);
		}
		//
		if(nExecNum == 1)
		{
			// On the first run the world centre of the neighbouring cell is stored as task-local
			// data and reused on every later run.
			MapCell.Position tMovePos = m_player.GetCellPosition() + GetUtility.GetDirVector(nDirType);
			Vector2 vMovePos = tMap.GetCellCenterWorldPos(tMovePos);
			m_taskManager.SetLocalData(tThis, vMovePos);
		}
		//
		m_player.Control((int)Character.CONTROL_TYPE.MOVE, (int)nDirType);
		Vector2 vTargetPos = (Vector2)m_taskManager.GetLocalData(tThis);
		// The step ends when the goal cell is off the map or not passable for this player's move
		// filter, or when the direction from the player's core to the goal centre is 0 or no
		// longer matches the move direction, meaning the centre has been reached or passed.
		MapCell.Position tTargetPos = tMap.GetCellPos(vTargetPos);
		MapCell tTargetCell = tMap.GetCell(tTargetPos);
		//
		if(tTargetCell == null || !tTargetCell.IsMoveStatus(m_player.GetMoveFilter())) { return true; }
		//
		BomType.DIR_TYPE tArriveDirType = GetUtility.GetDirType(vTargetPos - (Vector2)m_player.GetCorePosition());
		//
		if (tArriveDirType == 0 || tArriveDirType != nDirType) { return true; }
		//移動中.
		return false;
	}
	//-----------------------------------------------------------------------
	//パスを移動.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_MovePath(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Walks toward the path's current point in the direction captured on the first run; while
		// the live direction to that point still matches it, the player keeps moving and the task
		// stays alive.
		if (m_player == null) { return false; }
		if (tParam == null) { return true; }
		//
		MapPath tMapPath = (MapPath)tParam;
		MapPath.Info tNowInfo = tMapPath.GetNowInfo();
		//
		if(nExecNum == 1)
		{
			Vector2 vFirstDirVector = tNowInfo.coreWorldPos - m_player.GetCorePosition();
			// The first-run vector fixes the travel direction; e.g. for a point 2 cells to the
			// right it gives right, and once the player crosses the point the live vector points
			// left and the check below fires.
			m_taskManager.SetLocalData(tThis, vFirstDirVector);
		}
		//
		Vector2 vMoveVector = (Vector2)m_taskManager.GetLocalData(tThis);
		Vector2 vSameDirVector = tNowInfo.coreWorldPos - m_player.GetCorePosition();
		BomType.DIR_TYPE tMoveDirType = GetUtility.GetDirType(vMoveVector);
		BomType.DIR_TYPE tSameDirType = GetUtility.GetDirType(vSameDirVector);
		//方向が違った場合は次.
		if (tSameDirType == 0 || tMoveDirType != tSameDirType)
		{
			//到着.
			tMapPath.Next();
			// After Next, a null current point means the path is finished.
			bool bArrive = (tMapPath.GetNowInfo() == null);
			//終了の場合はここで終わる.
			if (bArrive) { return true; }
			//
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tMapPath);
			// The same path is queued again as a new Task_MovePath so the next point gets a fresh
			// first run and its own captured direction, and this task ends.
			return true;
		}
		//スケル壊れ状態..
		if(m_player.GetStatusData().equipTypeSkul == BomType.EQUIP_TYPE_SKUL.REVERSE)
		{
			// The stored direction may be flipped here by the skull effect; the arrival test above
			// still uses the unflipped one.
			tMoveDirType = GetSkulReverseMoveDir(tMoveDirType, fExecSec);
		}
		//
		m_player.Control((int)Character.CONTROL_TYPE.MOVE, (int)tMoveDirType);
		//移動中.
		return false;
	}
	//-----------------------------------------------------------------------
	//メイン条件変更.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_ChangeMainCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Clears every CONDITION task, this one and the behaviour that queued it included, then
		// queues a new draw; with reset true all six multipliers go back to 1 so no behaviour
		// stays excluded.
		bool bReset = false;
		if(tParam != null) { bReset = (bool)tParam; }
		//
		m_taskManager.RemoveCategory((int)TASK_TYPE.CONDITION);
		m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_MainCondition);
		if(bReset)
		{
			m_conditionRatio.Reset();
		}
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//死亡更新.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_UpdateDeth(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Returns false on every run while the player lives, so the check repeats each frame.
		if (m_player == null) { return false; }
		if (!m_player.IsDead()) { return false; }
		//
		m_taskManager.RemoveAll();
		// Tasks are cleared first so that, in a network battle, only the chat tasks queued below
		// carry on after death.
		m_player.ErasePlayer(3.0f, true);
		//
		if(m_isNetBattle)
		{
			m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 4);
			m_taskManager.Add((int)TASK_TYPE.CHAT_GAME_END, Task_GameEndChat);
			m_taskManager.Add((int)TASK_TYPE.CHAT_PLAYER_NEAR, Task_PlayerNearChat);
			m_taskManager.Add((int)TASK_TYPE.UPDATE_DETH, Task_UpdateDethChat);
		}
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//死亡更新チャット.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_UpdateDethChat(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//少し待機.
		if (fExecSec < 5.0f) { return false; }
		//
		CommonWork tComWork = BomGameEngine.GetCommonWork();
		// Never returns true, so after a 5 second delay it keeps polling; it acts only while the
		// human player exists and only on every 300th run, then with a 30% chance queues chat type
		// 3 (one in three) or 4.
		if (tComWork.Player == null || nExecNum % 300 != 0) { return false; }
		//
		if (UnityEngine.Random.Range(0, 100) < 30)
		{
			if (UnityEngine.Random.Range(0, 3) == 0)
			{
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 3);
			}
			else
			{
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 4);
			}
		}
		//
		return false;
	}
	//-----------------------------------------------------------------------
	//プレイヤー付近更新.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_PlayerNearChat(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//少し待機.
		if (fExecSec < 5.0f) { return false; }
		//
		CommonWork tComWork = BomGameEngine.GetCommonWork();
		// After 5 seconds, each run in which the human player is within 1 cell has a 50% chance to
		// queue chat type 3 (one in three) or 4; the first success ends the task, so it fires at
		// most once.
		if (tComWork.Player == null) { return false; }
		//距離が近いときに高確率で.
		if (tComWork.Player.GetCellLength(m_player.GetCellPosition()) <= 1 && UnityEngine.Random.Range(0, 100) < 50)
		{
			if (UnityEngine.Random.Range(0, 3) == 0)
			{
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 3);
			}
			else
			{
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 4);
			}
			//一回のみ.
			return true;
		}
		//
		return false;
	}
	//-----------------------------------------------------------------------
	//ゲーム終了チャット.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_GameEndChat(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Polls until PlayData reports the game end, then queues a wait of up to 1 second and chat
		// type 3 (one in three) or 4, and ends.
		CommonWork tComWork = BomGameEngine.GetCommonWork();
		if (tComWork == null || m_player == null) { return false; }
		//
		if (!tComWork.PlayData.isGameEnd) { return false; }
		//
		m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.0f, 1.0f));
		//
		if (UnityEngine.Random.Range(0, 3) == 0)
		{
			m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 3);
		}
		else
		{
			m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 4);
		}
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//削除待機.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_WaitDestroy(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Destroys the player's game object once this task has run for 3 seconds; with no player
		// it keeps waiting.
		if (m_player == null) { return false; }
		//
		float fDestroy = 3.0f;
		//
		if (fExecSec < fDestroy) { return false; }
		//
		m_player.DestroyUnitGameObject();
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//可視範囲情報の更新.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_UpdateVisibility(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//死亡時はやめる.
		if (m_player == null) { return false; }
		//
		MapCell.Position tNowMapCellPos = m_player.GetCellPosition();
		// The visibility map is refreshed before the target lists are rebuilt from it, and each
		// list is cleared first so targets that left view disappear.
		UpdateVisibilityMap();
		//
		m_itemTargetList.Clear();
		GetTargetList<Item>(ref m_itemTargetList, true);
		//
		m_characterTargetList.Clear();
		GetTargetList<Player>(ref m_characterTargetList, false);
		//
		m_blockTargetList.Clear();
		// After the rebuild the task queues itself again with AddNext and returns true, so the
		// refresh repeats on every pass.
		GetTargetList<SoftBlock>(ref m_blockTargetList, true);
		//
		m_taskManager.AddNext((int)TASK_TYPE.UPDATE_VISIBILITY, Task_UpdateVisibility, tNowMapCellPos);
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//警戒更新ボム情報の更新.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_UpdateWarning(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//---------------------------------------------------------------------
		float fNextExecSec = 0.0f;
		//
		if (tParam != null) { fNextExecSec = (float)tParam; }
		//
		if (fExecSec < fNextExecSec) { return false; }
		//---------------------------------------------------------------------
		UpdateWarningMap();
		//
		m_taskManager.AddNext((int)TASK_TYPE.UPDATE_WARNING, Task_UpdateWarning, 1.0f);
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//経路探
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool NTask_SearchPath(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Fills SearchTarget.path for a behaviour task that polls it: null means still searching,
		// an empty MapPath means no route, otherwise the route cells in order. Both tasks share
		// the same SearchTarget object, so the poller sees the result directly.
		if (m_player == null) { return false; }
		//
		if (tParam == null)
		{
			// The explicit Remove calls are what end this task, since the UPDATE_PATH category
			// runs with the flag false in Update.
			m_taskManager.Remove(tThis);
			return true;
		}
		//
		SearchTarget tTarget = (SearchTarget)tParam;
		//
		if(tTarget.target == MapCell.Position.minus)
		{
			// A target of Position.minus yields an empty path at once, which the pollers treat as
			// no route.
			m_taskManager.Remove(tThis);
			tTarget.path = new MapPath(BomGameEngine.GetCommonWork().Map, 10);
			return true;
		}
		//
		MapSearch tMapSearch = null;
		//
		//---------------------------------------------------------------------
		//初回.
		if (nExecNum == 1)
		{
			//なるべく警戒セルは通らないようにする.
			tTarget.path = null;
			// On the first run any earlier path is cleared and cells with warning 100 or more get
			// an extra cost of 100, so the search steers around danger through costs rather than
			// by blocking those cells.
			Dictionary<int, WarningMapData> tWarningMap = GetWarningMap();
			Dictionary<int, int> tAddCellCostTable = new Dictionary<int, int>(tWarningMap.Count);
			int nMin = 100;
			//
			foreach (WarningMapData tData in tWarningMap.Values)
			{
				if (tData.warning < nMin) { continue; }
				tAddCellCostTable.Add(tData.cell.GetHashCode(), 100);
			}
			// The limit 10, the target's move filter, m_objCostList, the warning cost table and
			// the targetCheck flag are all passed in MapSearch.Param.
			int nMaxLen = 10;
			tMapSearch = new MapSearch(BomGameEngine.GetCommonWork().Map);
			//
			tMapSearch.Start(m_player.GetCellPosition(), tTarget.target,
				new MapSearch.Param(nMaxLen, tTarget.moveFilter, m_objCostList, tAddCellCostTable, null, true, tTarget.targetCheck));
			//
			m_taskManager.SetLocalData(tThis, tMapSearch);
			// Later runs fetch this MapSearch from local data and step it with UpdateSystem until
			// IsRunning is false.
			return true;
		}
		//---------------------------------------------------------------------
		tMapSearch = (MapSearch)m_taskManager.GetLocalData(tThis);
		tMapSearch.UpdateSystem();
		//
		if (tMapSearch.IsRunning()) { return false; }
		//
		MapCell[] tNowPath = tMapSearch.GetRouteCell();
		// A path is built only if none was set meanwhile and the search returned route cells;
		// otherwise an empty path is stored.
		if (tTarget.path == null && tNowPath != null)
		{
			MapPath tPath = new MapPath(BomGameEngine.GetCommonWork().Map, 10);
			//
			foreach (MapCell tNowCell in tNowPath)
			{
				tPath.Add(tNowCell.GetPosition());
			}
			//
			tTarget.path = tPath;
		}
		else
		{
			tTarget.path = new MapPath(BomGameEngine.GetCommonWork().Map, 10);
		}
		m_taskManager.Remove(tThis);
		return true;
	}
	//-----------------------------------------------------------------------
	//メイン条件タスク.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_MainCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//===================================================================
		//死亡.
		if (m_player == null) { return false; }
		//===================================================================
		AiStatus tNowStatus = GetNowBaseAiStatus();
		//
		int nDefenceLevel = (int)(tNowStatus.personality.defenceLevel * m_conditionRatio.defenceLevelRatio);
		// Each level is the personality value times its ratio, truncated to int; a ratio of 0
		// removes that behaviour from the draw.
		int nSpecialLevel = (int)(tNowStatus.personality.specialLevel * m_conditionRatio.specialLevelRatio);
		int nAttackLevel = (int)(tNowStatus.personality.attackLevel * m_conditionRatio.attackLevelRatio);
		int nItemLevel = (int)(tNowStatus.personality.itemLevel * m_conditionRatio.itemLevelRatio);
		int nContaingLevel = (int)(tNowStatus.personality.containingLevel * m_conditionRatio.containingLevelRatio);
		int nEscapeLevel = (int)(tNowStatus.personality.escapeLevel * m_conditionRatio.escapeLevelRatio);
		//
		if (tNowStatus.specialAction == null || tNowStatus.specialAction.Length == 0) { nSpecialLevel = 0; }
		//
		int nSumRand = nDefenceLevel + nSpecialLevel + nAttackLevel + nItemLevel + nContaingLevel + nEscapeLevel;
		// The draw uses the sum before the defence boost below. E.g. defence 10, attack 20, item
		// 20, escape 10 (sum 60): normally 0-9 defends, 10-29 attacks, 30-49 takes items, 50-59
		// escapes; under warning defence becomes 50, so 0-49 defend, 50-59 attack, and escape
		// cannot be drawn.
		int nRandomValue = UnityEngine.Random.Range(0, nSumRand);
		//
		if (IsWarningNow(100, Vector3.zero))
		{
			nDefenceLevel *= 5;
		}
		//===================================================================
		int nSum = 0;
		//防御.
		nSum += nDefenceLevel;
		// Buckets are tested cumulatively; the 0 < nSum guard keeps a zero total from matching a
		// draw of 0, so with all levels 0 the fall-through approach branch is taken.
		if (0 < nSum && nRandomValue < nSum) 
		{
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
			return true;
		}
		//===================================================================
		//特殊.
		nSum += nSpecialLevel;
		if (0 < nSum && nRandomValue < nSum)
		{
			// nSpecialLevel is nonzero only when specialAction has entries, so this index is in
			// range.
			int nType = UnityEngine.Random.Range(0, tNowStatus.specialAction.Length);
			ExecuteSpecialAction(tNowStatus.specialAction[nType]);
			return true;
		}
		//===================================================================
		//攻撃.
		nSum += nAttackLevel;
		if (0 < nSum && nRandomValue < nSum)
		{
			bool bKickMode = false;
			//
			if (m_player.GetStatusData().equipKick)
			{
				int nRunNum = UnityEngine.Random.Range(0, 100);
				// With kick equipped, 30% of attack draws become kick attacks.
				bKickMode = nRunNum < 30;
			}
			//
			if (bKickMode)
			{
				m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_AttackKickCondition);
			}
			else
			{
				m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_AttackCondition);
			}
			// The chosen behaviour joins the CONDITION category and this drawing task ends.
			return true;
		}
		//===================================================================
		//アイテム.
		nSum += nItemLevel;
		if (0 < nSum && nRandomValue < nSum) 
		{
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_ItemCondition);
			return true;
		}
		//===================================================================
		//捕縛.
		nSum += nContaingLevel;
		if (0 < nSum && nRandomValue < nSum) 
		{
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_ContainingCondition);
			return true;
		}
		//===================================================================
		//逃走.
		nSum += nEscapeLevel;
		if (0 < nSum && nRandomValue < nSum) 
		{
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_EscapeCondition);
			return true;
		}
		//===================================================================
		//接近.
		m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_ApproachCondition);
		// Approach is the fall-through when no weighted bucket matched.
		return true;
		//===================================================================
	}
	//-----------------------------------------------------------------------
	//防御条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_DefenceCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//死亡.
		if (m_player == null) { return false; }
		//
		SearchTarget tTempTarget = null;
		// Task-local data holds the SearchTarget whose path NTask_SearchPath fills; it is null on
		// the first run.
		MapPath tTempPath = null;
		//
		object tLocalData = m_taskManager.GetLocalData(tThis);
		if (tLocalData != null)
		{
			tTempTarget = (SearchTarget)tLocalData;
			tTempPath = tTempTarget.path;
		}
		//
		if (tTempPath == null && !IsWarningNow(100, Vector3.zero))
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			m_conditionRatio.defenceLevelRatio = 0.0f;
			// Defence is abandoned when no route exists yet and the AI is not under warning level
			// 100, so on the first run it plans only when already threatened; zeroing the ratio
			// keeps the next draw from choosing defence again.
			ChangeMainCondition(false);
			return true;
		}
		//---------------------------------------------------------------------
		//パス作成.
		if (nExecNum == 1)
		{
			// Fresh warning data is needed before GetSafetyCell picks a destination.
			UpdateWarningMap();
			//
			MapCell tMapCell = GetSafetyCell(null, 1);
			//
			if (tMapCell != null)
			{
				//
				tTempTarget = new SearchTarget(tMapCell.GetPosition(), m_player.GetMoveFilter(), true);
				m_taskManager.Add((int)TASK_TYPE.UPDATE_PATH, NTask_SearchPath, tTempTarget);
				m_taskManager.SetLocalData(tThis, tTempTarget);
				//
				return false;
			}
			else
			{
				//安全な場所なし.
				ChangeMainCondition(true);
				// No safe cell: return to a draw with all ratios reset.
				return true;
			}
		}
		//---------------------------------------------------------------------
		//パスを探す.
		if (tTempPath == null) { return false; }
		//探索場所なし.
		if (tTempPath.GetPathNum() == 0)
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			m_conditionRatio.defenceLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		//
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		//失敗したらもう一度探索.
		if(tNowInfo == null) 
		{
			// A null current point, as after the path has been walked to its end, leads to a new
			// draw with ratios reset.
			ChangeMainCondition();
			return true;
		}
		//移動不可能になった場合、やり直し.
		if (tNowInfo != null && !tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
		{
			// The path is blocked: a fresh Task_DefenceCondition plans again from the start while
			// this one ends and movement stops.
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			return true;
		}
		//===================================================================
		//探索中の道中に警戒範囲が出来たので探索し直し.
		if (IsWarning(tNowInfo.cell.GetPosition(), 1000))
		{
			// Defence passes 1000 to IsWarning for its route point, where the attack and kick
			// behaviours pass 100.
			UpdateWarningMap();
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			return true;
		}
		//===================================================================
		//複合できないので、ここまで.
		if (m_taskManager.IsEmpty((int)TASK_TYPE.MOVE))
		{
			// Only one path walk is queued at a time; returning false keeps this task watching the
			// route each frame.
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tTempPath);
		}
		//===================================================================
		return false;
	}
	//-----------------------------------------------------------------------
	//攻撃条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_AttackCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//===================================================================
		//死亡.
		if (m_player == null) { return false; }
		//
		CommonWork tCommonWork = BomGameEngine.GetCommonWork();
		Map tMap = tCommonWork.Map;
		if(tMap == null) { return false; }
		//===================================================================
		//ライフがなくなったのでそっち方向はNG.
		Player tTargetPlayer = tCommonWork.Player;
		// Returning false while the human player is missing keeps the task waiting.
		if(tTargetPlayer == null) { return false; }
		//
		SearchTarget tTempTarget = null;
		MapPath tTempPath = null;
		//
		object tLocalData = m_taskManager.GetLocalData(tThis);
		if (tLocalData != null)
		{
			tTempTarget = (SearchTarget)tLocalData;
			tTempPath = tTempTarget.path;
		}
		//
		if (tTempPath == null && m_characterTargetList.Count == 0)
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			m_conditionRatio.attackLevelRatio = 0.0f;
			// No route yet and no player in view: attack is left out of the next draw.
			ChangeMainCondition(false);
			return true;
		}
		//---------------------------------------------------------------------
		//===================================================================
		if (nExecNum == 1)
		{
			// Any walk left from the previous behaviour is cancelled before planning toward the
			// target player's cell.
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			//
			MapCell tMapCell = tMap.GetCell(tTargetPlayer.GetCellPosition());
			//
			if (tMapCell != null)
			{
				tTempTarget = new SearchTarget(tMapCell.GetPosition(), m_player.GetMoveFilter(), true);
				//早くパス作成.
				m_taskManager.Add((int)TASK_TYPE.UPDATE_PATH, NTask_SearchPath, tTempTarget);
				m_taskManager.SetLocalData(tThis, tTempTarget);
				return false;
			}
			else
			{
				//攻撃できない.
				m_conditionRatio.attackLevelRatio = 0.0f;
				ChangeMainCondition(false);
				return true;
			}
		}
		//---------------------------------------------------------------------
		//パス作成.
		//パスを探す.
		if (tTempPath == null) { return false; }
		//探索場所なし.
		if (tTempPath.GetPathNum() == 0)
		{
			//攻撃できない.
			m_conditionRatio.attackLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		//射程内かチェック.
		{
			MapCell.Position tAttackPlayerPos = tTargetPlayer.GetCellPosition();
			MapCell.Position tMyPos = m_player.GetCellPosition();
			//同じ線上だったらいける.
			if (IsUtility.IsLinePosition(tAttackPlayerPos, tMyPos))
			{
				// When in line and within powerLevel cells, and IsBombSafetySetting finds a
				// retreat, the bomb is set and a new draw starts with ratios reset; e.g. power 3
				// with the target 2 cells away in the same row qualifies.
				int nLen = m_player.GetCellLength(tAttackPlayerPos);
				//射程内かつ設置できる状態.
				if(nLen <= m_player.GetStatusData().powerLevel && IsBombSafetySetting())
				{
					m_player.Control((int)Character.CONTROL_TYPE.ATTACK);
					//
					ChangeMainCondition();
					// In network battles 70% of these bomb drops add chat type 5 after up to 0.3
					// seconds.
					if (m_isNetBattle && UnityEngine.Random.Range(0, 100) < 70)
					{
						//少し待機.
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.0f, 0.3f));
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 5);
					}
					return true;
				}
			}
		}
		//===================================================================
		int nLength = tTargetPlayer.GetCellLength(tTempTarget.target);
		//離れている場合は、一定確率で再抽選.
		if (3 < nLength)
		{
			// If the target player is now more than 3 cells from the planned goal, a fresh
			// Task_AttackCondition is queued with a chance equal to agressive percent on each such
			// run; e.g. agressive 40 gives 40%.
			AiStatus tNowStatus = GetNowBaseAiStatus();
			if (UnityEngine.Random.Range(0, 100) < tNowStatus.agressive)
			{
				//一定確率で再抽選.
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackCondition);
				return false;
			}
		}
		//===================================================================
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		// A null next point means the current point is the last one of the path.
		MapPath.Info tTargetNowInfo = tTempPath.GetNextInfo();
		//
		if(tTargetNowInfo == null)
		{
			//一定確率で再抽選.
			AiStatus tNowStatus = GetNowBaseAiStatus();
			// At the last point, agressive percent of the time a new attack plan is queued;
			// otherwise walking stops and a new draw starts with ratios reset.
			if (UnityEngine.Random.Range(0, 100) < tNowStatus.agressive)
			{
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackCondition);
			}
			else
			{
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				ChangeMainCondition();
			}
			return true;
		}
		//===================================================================
		if (tNowInfo != null)
		{
			//探索中の道中が移動できない状態になったので探索し直し.
			if (!tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
			{
				// A blocked or newly warned route point triggers a fresh Task_AttackCondition to
				// plan again, and this one ends.
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//探索中の道中に警戒範囲が出来たので探索し直し.
			if (IsWarning(tNowInfo.cell.GetPosition(), 100))
			{
				UpdateWarningMap();
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
		}
		//===================================================================
		//複合できないので、ここまで.
		if(m_taskManager.IsEmpty((int)TASK_TYPE.MOVE))
		{
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tTempPath);
		}
		//===================================================================
		return false;
	}
	//-----------------------------------------------------------------------
	//キック攻撃条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_AttackKickCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//===================================================================
		//死亡.
		if (m_player == null) { return false; }
		//
		CommonWork tCommonWork = BomGameEngine.GetCommonWork();
		//===================================================================
		Player tTargetPlayer = tCommonWork.Player;
		//ライフがなくなったのでそっち方向はNG.
		if (tTargetPlayer == null) { return false; }
		//
		SearchTarget tTempTarget = null;
		MapPath tTempPath = null;
		//
		object tLocalData = m_taskManager.GetLocalData(tThis);
		if (tLocalData != null)
		{
			tTempTarget = (SearchTarget)tLocalData;
			tTempPath = tTempTarget.path;
		}
		//
		if ((tTempPath == null && m_characterTargetList.Count == 0) || !m_player.GetStatusData().equipKick)
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			m_conditionRatio.attackLevelRatio = 0.0f;
			// Kick attack drops out when nothing is in view and no route exists yet, or when the
			// kick equipment has been lost; both cases zero the attack ratio.
			ChangeMainCondition(false);
			return true;
		}
		//---------------------------------------------------------------------
		//===================================================================
		//パス作成.
		if (nExecNum == 1)
		{
			// The goal is a kick cell from GetKickCell rather than the target player's own cell.
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			//
			MapCell tMapCell = GetKickCell(tTargetPlayer.GetCellPosition());
			//
			if (tMapCell != null)
			{
				tTempTarget = new SearchTarget(tMapCell.GetPosition(), m_player.GetMoveFilter(), true);
				//早くパス作成.
				m_taskManager.Add((int)TASK_TYPE.UPDATE_PATH, NTask_SearchPath, tTempTarget);
				m_taskManager.SetLocalData(tThis, tTempTarget);
				return false;
			}
			else
			{
				//攻撃できない.
				m_conditionRatio.attackLevelRatio = 0.0f;
				ChangeMainCondition(false);
				return true;
			}
		}
		//---------------------------------------------------------------------
		//パス作成があるかどうか.
		if (tTempPath == null) { return false; }
		//探索場所なし.
		if (tTempPath.GetPathNum() == 0)
		{
			//攻撃できない.
			m_conditionRatio.attackLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		MapPath.Info tTargetNowInfo = tTempPath.GetNextInfo();
		//到着したら設置してキック移動へ.
		if (tTargetNowInfo == null)
		{
			// At the last point the bomb is set and Task_MoveKickCondition follows with a null
			// parameter, so it takes the player's own cell as the reference.
			m_player.Control((int)Character.CONTROL_TYPE.ATTACK);
			m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_MoveKickCondition, null);
			return true;
		}
		//
		if (tNowInfo != null)
		{
			//パスが経路の確認.
			if (!tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
			{
				// A blocked or warned route point triggers a fresh plan, as in
				// Task_AttackCondition.
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackKickCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//探索中の道中に警戒範囲が出来たので探索し直し.
			if (IsWarning(tNowInfo.cell.GetPosition(), 100))
			{
				UpdateWarningMap();
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_AttackKickCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
		}
		//===================================================================
		//複合できないので、ここまで.
		if (m_taskManager.IsEmpty((int)TASK_TYPE.MOVE))
		{
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tTempPath);
		}
		return false;
	}
	//-----------------------------------------------------------------------
	//キック攻撃実行後の移動.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_MoveKickCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//===================================================================
		//死亡.
		if (m_player == null) { return false; }
		//
		CommonWork tCommonWork = BomGameEngine.GetCommonWork();
		Map tMap = tCommonWork.Map;
		//===================================================================
		Player tTargetPlayer = tCommonWork.Player;
		//ライフがなくなったのでそっち方向はNG.
		if (tTargetPlayer == null) { return false; }
		//
		MapCell.Position tTargetPos = m_player.GetCellPosition();
		// Without a parameter the reference cell is the player's current cell, read again on each
		// run.
		if (tParam != null) { tTargetPos = (MapCell.Position)tParam; }
		//
		SearchTarget tTempTarget = null;
		MapPath tTempPath = null;
		//
		object tLocalData = m_taskManager.GetLocalData(tThis);
		if (tLocalData != null)
		{
			tTempTarget = (SearchTarget)tLocalData;
			tTempPath = tTempTarget.path;
		}
		//途中でキック発動不可になる場合があるので.
		if(!m_player.GetStatusData().equipKick)
		{
			// Kick equipment can be lost partway, so each run checks it and returns to a reset
			// draw.
			ChangeMainCondition();
			return true;
		}
		//---------------------------------------------------------------------
		//===================================================================
		//パス作成.
		if (nExecNum == 1)
		{
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			//
			MapCell tMapCell = tMap.GetCell(tTargetPos);
			//
			if (tMapCell != null)
			{
				// The dominant axis from the reference cell to the target decides the side; the
				// goal is one cell past the reference on the opposite side, e.g. a target 4 cells
				// right gives a goal one cell left of the reference.
				MapCell.Position tAttackPlayerPos = tTargetPlayer.GetCellPosition() - tTargetPos;
				Vector2 tLongDirVector = GetUtility.GetLongDirNormal(new Vector2(tAttackPlayerPos.x, tAttackPlayerPos.y));
				//ターゲットと反対側の一つ奥へ.
				tTempTarget = new SearchTarget(tTargetPos - tLongDirVector, m_player.GetMoveFilter(), true);
				//早くパス作成.
				m_taskManager.Add((int)TASK_TYPE.UPDATE_PATH, NTask_SearchPath, tTempTarget);
				m_taskManager.SetLocalData(tThis, tTempTarget);
				//
				return false;
			}
			else
			{
				ChangeMainCondition();
				return true;
			}
		}
		//---------------------------------------------------------------------
		//パスを探す.
		if (tTempPath == null) { return false; }
		//探索場所なし.
		if (tTempPath.GetPathNum() == 0)
		{
			ChangeMainCondition();
			return true;
		}
		//
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		//経路チェック.
		if (tNowInfo != null && !tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
		{
			ChangeMainCondition();
			return true;
		}
		//===================================================================
		//複合できないので、ここまで.
		if (m_taskManager.IsEmpty((int)TASK_TYPE.MOVE))
		{
			// Once a route exists and no walk runs, a two-point path is built from the route's
			// current point back to the reference cell.
			MapPath tNewTempPath = new MapPath(tMap, 10);
			//
			tNewTempPath.Add(tTempPath.GetNowInfo().cell.GetPosition());
			tNewTempPath.Add(tTargetPos);
			//先頭しか設定していないので、2以上の場合は移動する.
			if (1 < tTempPath.GetPathNum())
			{
				// The found route is walked first only when it has more than one point; the return
				// path is queued after it.
				m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tTempPath);
			}
			// ChangeMainCondition with moveWait true makes the new draw wait until the MOVE
			// category is empty, and this task ends.
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tNewTempPath);
			//移動後にメイン条件に戻るため.
			ChangeMainCondition(false, -1.0f, true);
			return true;
		}
		//===================================================================
		return false;
	}
	//-----------------------------------------------------------------------
	//捕縛条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_ContainingCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//===================================================================
		//死亡.
		if (m_player == null) { return false; }
		//
		CommonWork tCommonWork = BomGameEngine.GetCommonWork();
		Map tMap = tCommonWork.Map;
		if(tMap == null) { return false; }
		//===================================================================
		Player tTargetPlayer = tCommonWork.Player;
		//ライフがなくなったのでそっち方向はNG.
		if (tTargetPlayer == null) { return false; }
		//
		MapCell.Position tTargetPos = tTargetPlayer.GetCellPosition();
		// Acts once: sets a bomb if IsFireLineEnable finds the target on a fire line from here
		// within powerLevel + 1 along the GAME_BASE_PARAM directions and a retreat exists, then
		// hands over to defence; otherwise capture is left out of the next draw.
		MapCell.Position tNowPos = m_player.GetCellPosition();
		Player.StatusData tStatus = m_player.GetStatusData();
		//同じ線上だったらいける.
		if (IsUtility.IsFireLineEnable(tNowPos, tTargetPos, BomType.GAME_BASE_PARAM.DIR_LIST, tStatus.powerLevel + 1) && IsBombSafetySetting())
		{
			// A pending ATTACK input (nonzero GetPreControl) skips both the input and the chat,
			// but defence is still queued.
			if (m_player.GetPreControl(Character.CONTROL_TYPE.ATTACK) == 0)
			{
				//入力の先行入力.
				m_player.Control((int)Character.CONTROL_TYPE.ATTACK);
				if (m_isNetBattle && UnityEngine.Random.Range(0, 100) < 70)
				{
					//少し待機.
					m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.0f, 0.3f));
					m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 5);
				}
			}
			//移動防御条件.
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
		}
		else
		{
			//捕縛できない.
			m_conditionRatio.containingLevelRatio = 0.0f;
			ChangeMainCondition(false);
		}
		//===================================================================
		return true;
	}
	//-----------------------------------------------------------------------
	//アイテム取得条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_ItemCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Plans toward an item, falling back to a soft block, and walks there; at a block it sets
		// a bomb and hands over to defence.
		SearchTarget tTempTarget = null;
		MapPath tTempPath = null;
		//
		object tLocalData = m_taskManager.GetLocalData(tThis);
		if (tLocalData != null)
		{
			tTempTarget = (SearchTarget)tLocalData;
			tTempPath = tTempTarget.path;
		}
		//
		if (tTempPath == null && m_itemTargetList.Count == 0 && m_blockTargetList.Count == 0)
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			//アイテム検索.
			m_conditionRatio.itemLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		//---------------------------------------------------------------------
		if (nExecNum == 1)
		{
			m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
			//
			MapCell tMapCell = null;
			//
			if (0 < m_itemTargetList.Count)
			{
				// The item lottery runs first; when it yields no cell, a random visible block is
				// used instead.
				tMapCell = GetLotteryItemCell();
				//
				if (tMapCell != null && m_isNetBattle)
				{
					// In network battles 20% of found items add chat type 3 after up to 1 second.
					if (m_isNetBattle && UnityEngine.Random.Range(0, 100) < 20)
					{
						//アイテム発見.
						//少し待機.
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.0f, 1.0f));
						m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 3);
					}
				}
			}
			if (tMapCell == null && 0 < m_blockTargetList.Count)
			{
				tMapCell = GetLotteryBlockCell();
			}
			//
			if (tMapCell != null)
			{
				// The third SearchTarget argument is false here, where the other behaviours pass
				// true.
				tTempTarget = new SearchTarget(tMapCell.GetPosition(), m_player.GetMoveFilter(), false);
				m_taskManager.Add((int)TASK_TYPE.UPDATE_PATH, NTask_SearchPath, tTempTarget);
				m_taskManager.SetLocalData(tThis, tTempTarget);
				//
				return false;
			}
			else
			{
				//アイテムなし.
				m_conditionRatio.itemLevelRatio = 0.0f;
				ChangeMainCondition(false);
				return true;
			}
		}
		//---------------------------------------------------------------------
		//パスを探す.
		if (tTempPath == null) { return false; }
		//探索場所なし.
		if (tTempPath.GetPathNum() == 0)
		{
			//探索場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
			//アイテム検索.
			m_conditionRatio.itemLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		//
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		MapPath.Info tTargetNowInfo = tTempPath.GetNextInfo();
		//目的地に到着.
		if(tTargetNowInfo == null)
		{
			// At the last point, a Block on the current point means the goal is a block to blow up
			// rather than an item to collect.
			if(tNowInfo != null && tNowInfo.cell.IsUnit<Block>())
			{
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				//
				if (!m_player.IsBombSetNumEnable())
				{
					// With no bomb available it waits, unless its own cell is under warning, in
					// which case defence takes over.
					if(IsWarning(m_player.GetCellPosition()))
					{
						//警戒範囲にいるので、防御開始.
						m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
						m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
						return true;
					}
					//
					return false;
				}
				//壊す場所に立っていて問題ないか.
				if (!IsBombSafetySetting())
				{
					//爆発に巻き込まれるので、別の方法.
					ChangeMainCondition();
					// Not safe to bomb here: return to a draw with ratios reset.
					return true;
				}
				else
				{
					//設置して条件を防御に.
					m_player.Control((int)Character.CONTROL_TYPE.ATTACK);
					// Bomb set; defence follows to get clear of the blast.
					m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
					return true;
				}
			}
			//初期位置の場合.
			if (tNowInfo == null)
			{
				// At the last point with no current point, the walk is over and a new draw starts.
				ChangeMainCondition();
				return true;
			}
		}
		//===================================================================
		//経路チェック.
		if(tNowInfo != null)
		{
			//探索中の道中が移動できない状態になったので探索し直し.
			if (!tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
			{
				// Blocked route point: plan again through a fresh Task_ItemCondition.
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_ItemCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//自分位置に警戒範囲が出来たので防御.
			if (IsWarning(m_player.GetCellPosition()))
			{
				// Danger at the AI's own cell switches straight to defence.
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//探索中の道中に警戒範囲が出来たので探索し直し.
			if (IsWarning(tNowInfo.cell.GetPosition()))
			{
				// Danger on the next route point only triggers a new plan, after refreshing the
				// warning map.
				UpdateWarningMap();
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_ItemCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//デバフアイテムは壊す.
			if(tNowInfo.cell.IsUnit<DebuffItem>() && IsBombSafetySetting())
			{
				// A DebuffItem on the route is bombed when a retreat exists, then defence takes
				// over.
				m_player.Control((int)Character.CONTROL_TYPE.ATTACK);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
				return true;
			}
		}
		//===================================================================
		//複合できないので、ここまで.
		if (m_taskManager.IsEmpty((int)TASK_TYPE.MOVE))
		{
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tTempPath);
		}
		//===================================================================
		return false;
	}
	//-----------------------------------------------------------------------
	//逃走条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_EscapeCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		//死亡.
		if (m_player == null) { return false; }
		//
		CommonWork tCommonWork = BomGameEngine.GetCommonWork();
		//===================================================================
		Player tTargetPlayer = tCommonWork.Player;
		//ライフがなくなったのでそっち方向はNG.
		if (tTargetPlayer == null) { return false; }
		//---------------------------------------------------------------------
		if (nExecNum == 1)
		{
			// Planning happens only on the first run; that same run then continues into the
			// monitoring code below.
			AiStatus tNowStatus = GetNowBaseAiStatus();
			//探索場所.
			int nTargetLength = tTargetPlayer.GetCellLength(m_player.GetCellPosition());
			//
			Vector2 vLongEscapVector = tTargetPlayer.GetCorePosition() - m_player.GetCorePosition();
			//
			if (vLongEscapVector == Vector2.zero)
			{
				// When both characters share a core position, GetEmptyDir supplies a direction
				// instead; a zero result aborts below.
				vLongEscapVector = GetEmptyDir(m_player.GetCellPosition());
			}
			//視界外.
			if (tNowStatus.visibility < nTargetLength || vLongEscapVector == Vector2.zero)
			{
				//逃走場所を見つけ次第、他の条件を実行(一度も走らないのはまずいので).
				m_conditionRatio.escapeLevelRatio = 0.0f;
				// Escape is dropped when the target is beyond the AI's visibility or no direction
				// could be found.
				ChangeMainCondition(false);
				return true;
			}
			//===================================================================
			//逃走場所が近いか判定して一番近いほうに逃げる.
			Vector2 vLongDirVector = GetUtility.GetLongDirNormal(vLongEscapVector);
			Vector2 vShortDirVector = GetUtility.GetShortDirNormal(vLongEscapVector);
			MapPath tPath = null;
			//ターゲットと反対方向に逃げる.
			Vector2[] vDirList = new Vector2[]
			{
				-vLongDirVector,
				-vShortDirVector,
			};
			//
			foreach (Vector2 vNowDirVector in vDirList)
			{
				// Tries straight-line paths away from the target along the major and the minor
				// axis and keeps the one with fewer points; e.g. a target mostly right and a
				// little up gives tries to the left and down.
				MapPath tNowPath = CreateLineMovePath(vNowDirVector);
				if (tNowPath == null) { continue; }
				if (tPath == null || tNowPath.GetPathNum() < tPath.GetPathNum())
				{
					tPath = tNowPath;
				}
			}
			//道がなかった場合は逃げれない.
			if (tPath == null)
			{
				m_conditionRatio.escapeLevelRatio = 0.0f;
				ChangeMainCondition(false);
				return true;
			}
			//移動.
			m_taskManager.SetLocalData(tThis, tPath);
			// The chosen path is kept as local data for monitoring and is also walked through
			// Task_MovePath.
			m_taskManager.Add((int)TASK_TYPE.MOVE, Task_MovePath, tPath);
		}
		//---------------------------------------------------------------------
		//パスを探す.
		object tLocalData = m_taskManager.GetLocalData(tThis);
		// Reached only when the first run stored no path.
		if (tLocalData == null)
		{
			//探索場所なし.
			m_conditionRatio.escapeLevelRatio = 0.0f;
			ChangeMainCondition(false);
			return true;
		}
		MapPath tTempPath = (MapPath)tLocalData;
		//
		MapPath.Info tNowInfo = tTempPath.GetNowInfo();
		if (tNowInfo != null)
		{
			//パスが経路の確認.
			if (!tNowInfo.cell.IsMoveStatus(m_player.GetMoveFilter()))
			{
				m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_EscapeCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//===================================================================
			//自分位置に警戒範囲が出来たので防御.
			if (IsWarning(m_player.GetCellPosition()))
			{
				// Danger at the AI's cell or on the route switches to defence, added with Add
				// rather than AddNext.
				m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
			//探索中の道中に警戒範囲が出来たので防御.
			if (IsWarning(tNowInfo.cell.GetPosition()))
			{
				UpdateWarningMap();
				m_taskManager.Add((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
				m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
				return true;
			}
		}
		//===================================================================
		//移動が終わったかどうか.
		if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return false; }
		// An empty MOVE category means the escape walk has finished, and a draw with ratios reset
		// follows.
		ChangeMainCondition();
		return true;
	}
	//-----------------------------------------------------------------------
	//接近条件.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_ApproachCondition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		// Takes one step toward the human player and, once that step is done, starts a new draw
		// with ratios reset but special excluded.
		CommonWork tComWork = BomGameEngine.GetCommonWork();
		//死亡.
		if (m_player == null) { return false; }
		//===================================================================
		Player tTargetPlayer = tComWork.Player;
		//ライフがなくなったのでそっち方向はNG.
		if (tTargetPlayer == null) { return false; }
		//
		Map tMap = tComWork.Map;
		// When sharing a cell with the target the first run returns false; the second run then
		// finds MOVE empty and goes straight to the redraw at the end.
		if (nExecNum == 1)
		{
			//後ろ方向.
			Vector2 vBackDir = (Vector2)(-m_player.GetCharacterDir());
			//
			if (tTargetPlayer.GetCellPosition() == m_player.GetCellPosition())
			{
				//同じセル.
				return false;
			}
			//追跡方向を探索.
			Vector2 vLongDirVector = tTargetPlayer.GetCorePosition() - m_player.GetCorePosition();
			//
			if (vLongDirVector == Vector2.zero)
			{
				vLongDirVector = GetEmptyDir(m_player.GetCellPosition());
			}
			//
			if (vLongDirVector != Vector2.zero)
			{
				//なるべく直線でこちらに近づける.
				//移動先が安全かチェック.
				Vector2 vLongDirNormal = GetUtility.GetLongDirNormal(vLongDirVector);
				Vector2 vShortDirNormal = GetUtility.GetShortDirNormal(vLongDirVector);
				//===================================================================
				//ターゲットの方向から探す.
				int nMoveFilter = m_player.GetMoveFilter();
				// Candidates in order: toward the target on the major axis, toward it on the minor
				// axis, then away on each; the direction behind the character is then moved last.
				// E.g. target right and slightly up while facing right: right, up, down, left.
				List<Vector2> vCheckVectList = new List<Vector2>(new Vector2[]
				{
					vLongDirNormal,
					vShortDirNormal,
					-vShortDirNormal,
					-vLongDirNormal,
				});
				//真後ろは最後に.
				vCheckVectList.Remove(vBackDir);
				// Remove drops only an exact match; if the back direction is not among the four,
				// it is still appended as an extra candidate.
				vCheckVectList.Add(vBackDir);
				//
				foreach (Vector2 vCheckVector in vCheckVectList)
				{
					// The first neighbour that exists, is passable for the move filter and is not
					// under warning gets a one-cell Task_Move.
					MapCell tCheckCell = tMap.GetCell(m_player.GetCellPosition() + vCheckVector);
					//
					if (tCheckCell == null || !tCheckCell.IsMoveStatus(nMoveFilter) || IsWarning(tCheckCell.GetPosition())) { continue; }
					//===================================================================
					m_taskManager.Add((int)TASK_TYPE.MOVE, Task_Move, GetUtility.GetDirType(vCheckVector));
					// The task stays alive to wait for the step; if no candidate qualifies,
					// defence is queued instead, and in network battles with no chat pending a 70%
					// chance adds chat type 4.
					return false;
				}
			}
			//接近方向がない.
			m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_DefenceCondition);
			//
			//一定確率でチャット.
			if (m_isNetBattle && m_taskManager.IsEmpty((int)TASK_TYPE.CHAT) && UnityEngine.Random.Range(0, 100) < 70)
			{
				//少し待機.
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_Wait, UnityEngine.Random.Range(0.0f, 1.0f));
				m_taskManager.Add((int)TASK_TYPE.CHAT, Task_StartChat, 4);
			}
			//
			return true;
		}
		//===================================================================
		//移動が終わったら再抽選.
		if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return false; }
		//===================================================================
		m_taskManager.RemoveCategory((int)TASK_TYPE.MOVE);
		// Clears movement and the whole CONDITION category, this task included, before queuing the
		// draw.
		m_taskManager.RemoveCategory((int)TASK_TYPE.CONDITION);
		m_taskManager.AddNext((int)TASK_TYPE.CONDITION, Task_MainCondition);
		//
		m_conditionRatio.Reset();
		// Special is zeroed after the reset, so the draw right after an approach step never picks
		// a special action.
		m_conditionRatio.specialLevelRatio = 0.0f;
		//
		return true;
	}
	//-----------------------------------------------------------------------
	//チャット開始.
	//-----------------------------------------------------------------------
	//***********************************************************************
	private bool Task_StartChat(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam = null)
	{
		if (m_player == null) { return false; }
		//
		int nType = 0;
		// The int parameter is the face chat type, 0 when none is given; a missing player keeps
		// the task queued.
		if(tParam != null) { nType = (int)tParam; }
		//
		m_player.StartFaceChat(nType);
		//
		return true;
	}
}
//---------------------------------------------------------------------------
}	//!namespace Bom
