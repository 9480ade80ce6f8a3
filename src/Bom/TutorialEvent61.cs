/*
 * Runs a short tutorial on the globe item as one STEP queue filled after the game is ready. Each
 * task returns false to be called again and true to move to the next, and uses its first call
 * (nExecNum 1) to show its hint. The steps wait for a globe item to be picked up, then for the
 * player to grab and release, clearing messages and targets between steps. For stages with id
 * above 100 nothing is queued and the unit game objects are destroyed instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	public class TutorialEvent61 : TutorialEvent
	{
		//  追加実装型用
		private enum TASK_TYPE
		{
			INITIALIZE = 0,						//	初期化
			STEP,								//	ステップ毎動作
			MAX_NUM,
		}

		//	キャッシュ
		private Player				m_player			= null;
		private UnitContainer		m_unitContainer		= null;

		private LORBERIA.TaskManager	m_taskManager = new LORBERIA.TaskManager(10, 50, 1000); 

		public TutorialEvent61() : base() { }
		
		protected override void OnEventStart()
		{
			BattleParameter 	param = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			// With stage id 101 or more the tutorial units are destroyed and no task is queued;
			// stage 100 or below runs the lesson, as does a missing parameter.
			if(param != null && param.stageData != null && 100 < param.stageData.stageId){
				DestroyUnitGameObject();
				return;
			}
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null);
		}
		
		protected override void OnEventUpdate()
		{
			// Initialization runs alone until its queue is empty; only then do the lesson steps
			// run, and only when not paused.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}
			if(IsPause()){
				return;
			}
			for (int i = (int)TASK_TYPE.STEP, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
			{
				//	各タスク毎動作
				m_taskManager.Execute(i, true);
			}
		}

		//  初期化
		private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Returns false until the map, player, UI, scene block and game start are all ready,
			// so initialization retries every frame.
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
			// Unlike the bomb tutorial, no death or time-over watchers are queued; only the three
			// lesson steps and the clearing tasks between them.
			m_unitContainer	= CWork.UnitContainer;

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
			
			InitializeFinished();
			return true;
		}


		//  待機
		private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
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
			if(m_player.IsDead()){
				return false;
			}
			return true;
		}

		//  メッセージ・ターゲット削除
		private bool Task_DeleteMessageAndTarget(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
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
			IList<GameUnit>	list = m_unitContainer.GetTypeListFilter<GlobeItem>(BomType.UNIT_TYPE.ITEM);

			string	msg = "lang:tutorial.61_1";
			if(nExecNum == 1){
				foreach(var item in list){
					SetPopMessage(msg, item.GetCellPosition());
				}
				// The number of globe items at the first call is stored so later calls can detect
				// when one has disappeared.
				m_taskManager.SetLocalData(tThis, list.Count);
				return false;
			}
			foreach(Item item in list){
				if(!item.IsDestroyAnimation()){
					continue;
				}
				DeletePopMessageAll();
				SetPopMessage("ぎゃああ", item.GetCellPosition());
			}

			int	num = (int)m_taskManager.GetLocalData(tThis);
			// Finishes as soon as the item count differs from the stored one; for example two
			// items stored and one picked up leaves one, ending the step.
			if(num == list.Count){
				return false;
			}
			DeletePopMessageAll();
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
			// Both grab steps are skipped when the player has no globe equipped.
			if(!CWork.Player.GetStatusData().equipGlobe){
				return true;
			}
			string	msg = "lang:tutorial.61_2";
			if(nExecNum == 1){
				SetPopMessage(msg, CWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR);
				return false;
			}
			UpdatePopMessagePosition(msg, CWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR);
			// The hint follows the player each frame until IsGrasb becomes true.
			if(!CWork.Player.IsGrasb()){
				return false;
			}
			DeletePopMessageAll();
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
			if(!CWork.Player.GetStatusData().equipGlobe){
				return true;
			}
			string	msg = "lang:tutorial.61_3";
			if(nExecNum == 1){
				SetPopMessage(msg, CWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR);
				return false;
			}
			UpdatePopMessagePosition(msg, CWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR);
			// Mirror of the previous step: it waits for IsGrasb to become false, then clears the
			// pop.
			if(CWork.Player.IsGrasb()){
				return false;
			}
			DeletePopMessageAll();
			return true;
		}
	}
}
