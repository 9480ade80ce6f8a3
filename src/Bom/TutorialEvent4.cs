/*
 * Runs a scripted tutorial stage as per-frame task queues. An initialization task waits until the
 * map, player, UI and game start are ready, then fills an ordered STEP queue and starts death and
 * time-limit watchers. Each task returns false to be called again and true to finish, and sees
 * nExecNum 1 on its first call, when steps show their message and target once. The lesson covers
 * picking up a penetrate bomb item, placing it at a fixed cell, escaping, clearing block rows and
 * defeating enemies. Death and time-over handlers jump to the front of the STEP queue and later
 * restore the saved message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	public class TutorialEvent4 : TutorialEvent
	{
		//  追加実装型用
		private enum TASK_TYPE
		{
			/// <summary>
			/// Enum values are used as queue indices in the task manager, so their order is also
			/// the order in which OnEventUpdate runs the queues each frame.
			/// </summary>
			INITIALIZE = 0,						//	初期化
			STEP,								//	ステップ毎動作
			BLOCK_DESTROY_STEP1,				//	ブロック破壊
			BLOCK_DESTROY_STEP2,				//	ブロック破壊
			BLOCK_DESTROY_STEP3,				//	ブロック破壊
			DEAD_CHECK,							//	死亡確認
			TIMEOVER_CHECK,						//	タイムオーバー確認
			/// <summary>
			/// Upper bound for the update loop; only queues from STEP up to, but not including,
			/// this value are executed.
			/// </summary>
			MAX_NUM,
		}

		//	キャッシュ
		private Player				m_player			= null;
		/// <summary>
		/// Cached once in Task_Initialize; the step and check tasks read these without null checks,
		/// so they must only run after initialization has succeeded.
		/// </summary>
		private UnitContainer		m_unitContainer		= null;

		private LORBERIA.TaskManager	m_taskManager = new LORBERIA.TaskManager(10, 50, 1000); 

		public TutorialEvent4() : base() { }

		protected override void OnEventStart()
		{
			// Only the initialization task is queued here; every other queue is filled by
			// Task_Initialize once the game is ready.
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null);
		}

		protected override void OnEventUpdate()
		{
			base.OnEventUpdate();

			// While anything is left in the INITIALIZE queue it runs alone and the lesson queues
			// are not touched, so no step can see the null caches.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}
			// Pausing freezes all lesson, block, death and time-over tasks, but initialization
			// above still runs.
			if(IsPause()){
				return;
			}
			// Each frame runs one pass over STEP, the three block destroy queues, DEAD_CHECK and
			// TIMEOVER_CHECK, in that order, so these queues progress in parallel.
			for (int i = (int)TASK_TYPE.STEP, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
			{
				//	各タスク毎動作
				m_taskManager.Execute(i, true);
			}
		}

		//  初期化
		private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Returning false below keeps this task queued, so initialization retries every frame
			// until all prerequisites exist and the game has started.
			if (IsInitialized()) { return true; }
			//  共通処理
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork == null || CWork.Map == null)
			{
				return false;
			}
			if (CWork.Player == null || !CWork.Player.gameObject.activeSelf || CWork.BomController == null)
			{
				return false;
			}
			if (BomGameEngine.GetInstance().GetUIController() == null || BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock() == null)
			{
				return false;
			}
			if (!CWork.PlayData.isGameStart){
				return false;
			}

			//	キャッシュ更新
			m_player		= CWork.Player;
			// Input is turned off before the player is shown; the queued
			// Task_ChangeControllerEnable with true turns it back on right after Task_Step0, so
			// the player cannot act before appearing.
			m_unitContainer	= CWork.UnitContainer;
			
			//	操作無効
			BomGameEngine.GetInstance().SetInputEnable(false);
			//	死亡確認
			m_taskManager.Add((int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task(Task_DeadCheck), null);
			//	タイムオーバー確認
			m_taskManager.Add((int)TASK_TYPE.TIMEOVER_CHECK, new LORBERIA.TaskManager.Task(Task_TimeOverCheck), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step0), null);
			//	操作ON
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_ChangeControllerEnable), true);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step1), null);
			//	メッセージ・ターゲット削除
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_DeleteMessageAndTarget), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step2), null);
			//	メッセージ・ターゲット削除
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_DeleteMessageAndTarget), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step3), null);
			//	メッセージ・ターゲット削除
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_DeleteMessageAndTarget), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step4), null);
			//	メッセージ・ターゲット削除
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_DeleteMessageAndTarget), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step5), null);
			//	メッセージ・ターゲット削除
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_DeleteMessageAndTarget), null);
			//	ステップ毎動作
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Step6), null);
			//	ゲームクリア
			m_taskManager.Add((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_GameClear), null);
			
			// After this, IsInitialized returns true on any further call, so the task simply
			// finishes.
			InitializeFinished();
			return true;
		}


		//  待機
		private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// With no parameter the wait is zero and the task finishes on its first call; with
			// tParam 1.5f it keeps returning false until fExecSec reaches 1.5.
			float waitTime = 0.0f;
			if (tParam != null)
			{
				waitTime = (float)tParam;
			}
			if (fExecSec < waitTime)
			{
				return false;
			}
			return true;
		}

		//  死亡待機
		private bool Task_DeadWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			// Holds the DEAD_CHECK queue until the player is alive again, so Task_DeadCheck queued
			// after it cannot fire twice for the same death.
			if(m_player.IsDead()){
				return false;
			}
			return true;
		}

		//  メッセージ・ターゲット削除
		private bool Task_DeleteMessageAndTarget(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Queued between lesson steps to clear the previous step's target markers, message and
			// every pop message before the next step shows its own.
			DeleteTarget();
			DeleteMessage();
			DeletePopMessageAll();
			return true;
		}

		//  コントローラを操作可能にする
		private bool Task_ChangeControllerEnable(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool	enable = true;
			if(tParam != null){
				enable = (bool)tParam;
			}
			BomGameEngine.GetInstance().SetInputEnable(enable);
			return true;
		}
		
		//  ステップ動作
		private bool Task_Step0(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Re-activates the player object and its graphics so the player is visible when the
			// lesson begins.
			Player	player = BomGameEngine.GetCommonWork().Player;
			if(player != null){
				if(!player.gameObject.activeSelf){
					player.gameObject.SetActive(true);
				}
				player.SetGraphicsEnable(true);
			}
			return true;
		}
		
		//  ステップ動作
		private bool Task_Step1(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork	CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			IList<GameUnit>	list = m_unitContainer.GetTypeListFilter<PenetrateBombItem>(BomType.UNIT_TYPE.ITEM);

			string	msg = "lang:tutorial.4_1";
			// First call only shows the hint and waits one frame; later calls finish once at least
			// one PenetrateBombItem exists on the map.
			if(nExecNum == 1){
				SetPopMessage(msg, new MapCell.Position(2, 7));
				return false;
			}
			if(list.Count == 0){
				return false;
			}
			return true;
		}
		
		//  ステップ動作
		private bool Task_Step2(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork	CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			IList<GameUnit>	list = m_unitContainer.GetTypeListFilter<PenetrateBombItem>(BomType.UNIT_TYPE.ITEM);
			string	msg = "lang:tutorial.4_2";
			if(nExecNum == 1){
				SetPopMessage(msg, new MapCell.Position(2, 7));
				// Marks every penetrate bomb item as a target, then waits until the list is empty,
				// meaning all of them have been picked up.
				SetTarget(list);
				return false;
			}
			if(list.Count != 0){
				return false;
			}
			return true;
		}
		
		//  ステップ動作
		private bool Task_Step3(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork	CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			// If the player does not hold the penetrate bomb type, this placement step is skipped
			// rather than waiting forever.
			if(m_player.GetStatusData().bomType != BomType.BOMB_TYPE.PENETRATE){
				return true;
			}
			MapCell.Position	bombPos = new MapCell.Position(6, 8);
			string	msg = "lang:tutorial.4_3";
			if(nExecNum == 1){
				SetPopMessage(msg, bombPos);
				SetTarget(bombPos);
				return false;
			}
			bool	isExist = false;
			IList<GameUnit>	list = m_unitContainer.GetTypeListFilter<PenetrateBomb>(BomType.UNIT_TYPE.BOMB);
			foreach(var item in list){
				// The step finishes only when a PenetrateBomb sits exactly on the marked cell (6,
				// 8); a bomb on any other cell keeps the step waiting.
				if(item.GetCellPosition() != bombPos){
					continue;
				}
				isExist = true;
				break;
			}
			if(!isExist){
				return false;
			}
			return true;
		}
		//  ステップ動作
		private bool Task_Step4(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork	CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			if(m_player.GetStatusData().bomType != BomType.BOMB_TYPE.PENETRATE){
				return true;
			}
			MapCell.Position	bombPos = new MapCell.Position(6, 8);
			MapCell				cell = CWork.Map.GetCell(bombPos);
			// Waits while a bomb is still on cell (6, 8), so the escape hint appears only after
			// that bomb is gone.
			if(cell.IsUnit<Bomb>()){
				return false;
			}

			string	msg = "lang:tutorial.4_4";
			Vector3 basePos = CWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR;
			// The task's local data starts null and is set to true after the first display, so the
			// hint is created once and afterwards only moved.
			if(m_taskManager.GetLocalData(tThis) == null){
				SetPopMessage(msg, basePos);
				m_taskManager.SetLocalData(tThis, true);
			}
			// The hint is repositioned every frame to follow the player's core position.
			UpdatePopMessagePosition(msg, basePos);

			MapCell.Position	condPos = new MapCell.Position(6, 0);
			// The step ends once the player stands on cell (6, 0).
			if(m_player.GetCellPosition() != condPos){
				return false;
			}
			
			return true;
		}
		
		//  ステップ動作
		private bool Task_Step5(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			IList<GameUnit>	enemyList = m_unitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY);
			if(nExecNum == 1){
				// Block destroy tasks are started only for a penetrate bomb holder; each gets its
				// own queue so both rows are tracked at the same time as this step.
				if(m_player.GetStatusData().bomType == BomType.BOMB_TYPE.PENETRATE){
				m_taskManager.Add((int)TASK_TYPE.BLOCK_DESTROY_STEP1, new LORBERIA.TaskManager.Task(Task_BlockDestroyStep), new MapCell.Position(8, 6));
				m_taskManager.Add((int)TASK_TYPE.BLOCK_DESTROY_STEP3, new LORBERIA.TaskManager.Task(Task_BlockDestroyStep), new MapCell.Position(8, 2));
				}
				return false;
			}
			// Finishes when the enemy list is empty or when every enemy in it reports dead; any
			// living enemy keeps the step waiting.
			if(0 < enemyList.Count){
				bool 	isExist = true;
				foreach(Enemy enemy in enemyList){
					if(!enemy.IsDead()){
						isExist = false;
						break;
					}
				}
				if(!isExist){
					return false;
				}
			}else{
				return true;
			}
			return true;
		}

		//  ステップ動作
		private bool Task_Step6(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork	CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			BomUIController	UICon = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType	popType = BomUIController.BattlePopType.StageClear;
			if (nExecNum == 1)
			{
				// First call starts the clear sequence, stops the timer and marks the game as
				// ended, which also keeps Task_TimeOverCheck from reaching the time limit
				// afterwards.
				StartGameClear("lang:tutorial.4_clear");
				CWork.GameTimer.StopTimer();
				SetGameEndPause(true);
				CWork.PlayData.isGameEnd = true;
				return false;
			}
			// Waits for the stage-clear pop to finish and the clear message to end before removing
			// the message and passing on to Task_GameClear.
			if (UICon.IsStartBattlePop(popType) || !IsMessageEnd())
			{
				return false;
			}
			DeleteMessage();
			if (IsMessageDeleteEnd())
			{
				return false;
			}
			return true;
		}

		//  ブロック破壊ステップ
		private bool Task_BlockDestroyStep(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			// A task queued without a position has nothing to watch and ends at once.
			if(tParam == null){
				return true;
			}

			MapCell.Position	targetPos = (MapCell.Position)tParam;

			string	msg = "lang:tutorial.4_5";
			if(nExecNum == 1){
				GameObject[]	targetList = SetTarget(targetPos);
				// The pop message is keyed by this task's hash code, so the two block tasks
				// running at once can each remove only their own pop later.
				SetPopMessage(msg, targetPos, tThis.GetHashCode());
				//	ローカルデータ更新
				m_taskManager.SetLocalData(tThis, targetList);
				return false;
			}
			int	boxNum = 0;
			IList<GameUnit>	list = m_unitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
			foreach(var item in list){
				MapCell.Position itemPos = item.GetCellPosition();
				// Counts soft blocks on the target's row at or to the right of its x; for target
				// (8, 2) a block at (10, 2) counts, while (7, 2) or (10, 3) do not.
				if(targetPos.y != itemPos.y || targetPos.x > itemPos.x){
					continue;
				}
				++boxNum;
			}
			if(0 < boxNum){
				return false;
			}
			GameObject[]	obList = (GameObject[])m_taskManager.GetLocalData(tThis);
			DeleteTarget(obList);
			DeletePopMessage(tThis.GetHashCode());
			return true;
		}

		//  ゲームクリア
		private bool Task_GameClear(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			GotoGameClear();
			return true;
		}

		//  死亡チェック
		private bool Task_DeadCheck(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			// Does nothing while the player lives or while a Task_Dead is already in the STEP
			// queue.
			if(!m_player.IsDead() || m_taskManager.IsTaskType((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_Dead))){
				return false;
			}
			// Inserting at index 0 makes the death handler run before the current lesson step,
			// suspending the lesson; this check then ends and is re-queued by Task_DeadContinue.
			m_taskManager.Insert((int)TASK_TYPE.STEP, 0, new LORBERIA.TaskManager.Task(Task_DeadContinue), null);
			return true;
		}

		//  死亡復帰
		private bool Task_DeadContinue(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			if (nExecNum == 1)
			{
				//	 現状の説明のタグを保存
				m_taskManager.SetLocalData(tThis, GetMessageTag());
				DeleteMessage();
				// The death message depends on what killed the player: an enemy, an explosion, or
				// anything else.
				if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY){
					SetMessage("lang:tutorial.dead_enemy", BomUIController.MessageType.Long, true);
				}else if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION){
					SetMessage("lang:tutorial.dead_explosion", BomUIController.MessageType.Long, true);
				}else{
					SetMessage("lang:tutorial.dead", BomUIController.MessageType.Long, true);
				}
				return false;
			}
			if (!IsMessageEnd())
			{
				return false;
			}
			DeleteMessage();
			if (IsMessageDeleteEnd())
			{
				return false;
			}
			//	復帰処理
			m_player.Control((int)Player.STATUS_TYPE.REBIRTH);
			m_player.SetItem(BomType.ITEM_TYPE.BARRIER, new Item.Param(3f, 1), false);
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();
			//	元の説明を再開
			string	nowMsgTag = (string)m_taskManager.GetLocalData(tThis);
			// An empty saved tag means no message was shown before death, so nothing is restored.
			if(!nowMsgTag.Equals(string.Empty)){
				DeleteMessage();
				SetMessage(nowMsgTag, false);
			}
			//	死亡確認
			m_taskManager.Add((int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task(Task_DeadWait), null);
			m_taskManager.Add((int)TASK_TYPE.DEAD_CHECK, new LORBERIA.TaskManager.Task(Task_DeadCheck), null);
			return true;
		}
		
		//  タイムオーバー確認
		private bool Task_TimeOverCheck(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			// Pauses the check while a Task_TimeOver is in the STEP queue or the player has won.
			if(m_taskManager.IsTaskType((int)TASK_TYPE.STEP, new LORBERIA.TaskManager.Task(Task_TimeOver))){
				return false;
			}
			if(CWork.Player.IsWin()){
				return false;
			}

			//	残り30秒の表示
			string	msg = "lang:tutorial.hurry";
			// The hurry pop appears once below 30 seconds left; the saved message tag in local
			// data marks it as shown, and the current message is removed so the pop stands out.
			if(CWork.GameTimer.GetRemainingTime() < 30.0f && m_taskManager.GetLocalData(tThis) == null){
				LORBERIA.UIComponent	time = BomGameEngine.GetCommonWork().GameUI.GetReference<LORBERIA.UIComponent>("Time");
				if(time != null){
					Vector3 timePos = time.GetRectTransform().position;
					// Places the pop slightly above the on-screen "Time" UI element, if it is
					// found.
					SetPopMessage(msg, new Vector3(timePos.x, timePos.y + 0.4f, timePos.z));
				}
				//	 現状の説明のタグを保存
				m_taskManager.SetLocalData(tThis, GetMessageTag());
				DeleteMessage();
			}

			if(!CWork.GameTimer.IsTimeLimit()){
				return false;
			}
			//	 保存した説明のタグを取得
			string msgTag = (string)m_taskManager.GetLocalData(tThis);
			// The saved tag, null if the hurry branch never ran, is passed to the inserted handler
			// so it can restore the message after the time-over notice.
			m_taskManager.Insert((int)TASK_TYPE.STEP, 0, new LORBERIA.TaskManager.Task(Task_TimeOverContinue), msgTag);
			DeletePopMessage(msg);

			return true;
		}

		//  タイムオーバー復帰
		private bool Task_TimeOverContinue(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			if(CWork.Player.IsWin()){
				return false;
			}
			if (nExecNum == 1)
			{
				// First call pauses the player and replaces any message with the time-over
				// explanation.
				CWork.Player.SetPause(true);
				SetMessageChara(false);
				DeleteMessage();
				SetMessage("lang:tutorial.timeover", BomUIController.MessageType.Long, true);
				return false;
			}
			if (!IsMessageEnd())
			{
				return false;
			}
			DeleteMessage();
			if (IsMessageDeleteEnd())
			{
				return false;
			}
			// After the notice, restores the saved message if one was passed, then unpauses,
			// resets the timer, restarts the BGM and queues a fresh time-over check.
			if(tParam != null){
				string nowMsgTag = (string)tParam;
				if(!nowMsgTag.Equals(string.Empty)){
					DeleteMessage();
					SetMessage(nowMsgTag, false);
				}
			}
			CWork.Player.SetPause(false);
			CWork.GameTimer.ResetTimer();
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();
			//	タイムオーバー確認
			m_taskManager.Add((int)TASK_TYPE.TIMEOVER_CHECK, new LORBERIA.TaskManager.Task(Task_TimeOverCheck), null);
			return true;
		}

		//  死亡
		private bool Task_Dead(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			BomUIController	UICon = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType	popType = BomUIController.BattlePopType.GameOver;
			if (nExecNum == 1)
			{
				SetMessageChara(false);
				//	GameOverに遷移
				UICon.StartBattlePop(popType, () => {
					// The lambda runs as the callback of the game-over pop; it saves the current
					// message tag and shows the cause-specific death message.
					m_taskManager.SetLocalData(tThis, GetMessageTag());
					DeleteMessage();
					if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY){
						SetMessage("lang:tutorial.dead_enemy", BomUIController.MessageType.Long, true);
					}else if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION){
						SetMessage("lang:tutorial.dead_explosion", BomUIController.MessageType.Long, true);
					}else{
						SetMessage("lang:tutorial.dead", BomUIController.MessageType.Long, true);
					}
				});
				//	BGM停止
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USnd.USndDefine.Category.BGM, -1);
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(popType);
				return false;
			}
			if (UICon.IsStartBattlePop(popType) || !IsMessageEnd())
			{
				return false;
			}
			DeleteMessage();
			if (IsMessageDeleteEnd())
			{
				return false;
			}
			// All queues are cleared before leaving, so no lesson or check task runs after the
			// game-over transition.
			m_taskManager.RemoveAll();
			//	敗北指示へ
			GotoGameOver();
			return true;
		}
		
		//  タイムオーバー
		private bool Task_TimeOver(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork CWork = BomGameEngine.GetCommonWork();
			if (CWork.Player == null)
			{
				return false;
			}
			if(CWork.Player.IsWin()){
				return false;
			}
			BomUIController	UICon = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType	popType = BomUIController.BattlePopType.TimeUp;
			if (nExecNum == 1)
			{
				SetMessageChara(false);
				//	TimeUpに遷移
				UICon.StartBattlePop(popType, () => {
					DeleteMessage();
					SetMessage("lang:tutorial.timeover", BomUIController.MessageType.Long, true);
					// In the time-up pop callback the player is also switched to its wait status
					// while the message is shown.
					m_player.Control((int)Player.STATUS_TYPE.WAIT);
				});
				//	BGM停止
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USnd.USndDefine.Category.BGM, -1);
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(popType);
				return false;
			}
			if (UICon.IsStartBattlePop(popType) || !IsMessageEnd())
			{
				return false;
			}
			DeleteMessage();
			if (IsMessageDeleteEnd())
			{
				return false;
			}
			// Clears every queue before going to game over, as in Task_Dead.
			m_taskManager.RemoveAll();
			//	敗北指示へ
			GotoGameOver();
			return true;
		}
	}
}
