/*
 * Runs one tutorial step that introduces item units on the field. Stages with a stageId above 100
 * destroy the event at start. Otherwise the INITIALIZE task waits for the map, an active player,
 * the controller, the UI controller, the current scene block and the game-start flag. It then
 * caches the player and unit container and starts Task_Step1 in the STEP slot. On its first
 * execution, Step1 attaches a pop message to every SkulItem. It finishes, clearing all pop
 * messages, once any listed item is thrown or the item count changes. The other small tasks are
 * reusable building blocks with the same signature for the STEP slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;
using BomType;

namespace Bom
{
	/// <summary>
	/// チュートリアルのイベント
	/// </summary>
	public class TutorialEvent76:TutorialEvent
	{
		private enum TASK_TYPE
		{
			INITIALIZE,
			STEP,
			
			MAX_NUM,
		}

		private Player m_player;
		private UnitContainer m_unitContainer;

		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		/// <summary>
		/// イベント開始直後に呼び出される関数
		/// </summary>
		protected override void OnEventStart()
		{
			// 100より大きいステージの場合は飛ばす
			BattleParameter battleParameter =
				BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			// The event removes itself for stages numbered above 100, so no tasks are ever queued
			// for those stages.
			if (battleParameter != null && battleParameter.stageData != null && 100 < battleParameter.stageData.stageId) {
				DestroyUnitGameObject();
				return;
			}

			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}

		/// <summary>
		/// イベント更新直前に呼び出される関数
		/// </summary>
		protected override void OnEventUpdate()
		{
			// Only INITIALIZE runs until it empties. After that, pause stops all step tasks, and
			// slots 1 to MAX_NUM-1 run in order.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
			}
			else
			if(this.IsPause()){//ポーズ中は停止
				return;
			}
			else{
				for( int i = 1, max = (int)TASK_TYPE.MAX_NUM; i < max; i++ ){
					m_taskManager.Execute( i, true );
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if(this.IsInitialized()){
				return true;
			}

			// プレイヤー生成を待つ
			CommonWork work = BomGameEngine.GetCommonWork();
			if(	(work == null) ||
				(work.Map == null) ||
				(work.Player == null) ||
				(!work.Player.gameObject.activeSelf) ||
				(work.BomController == null)){
				// Returning false keeps retrying every frame until all of these shared objects
				// exist.
				return false;
			}

			// UI初期化を待つ
			if( ( BomGameEngine.GetInstance().GetUIController() == null ) ||
				( BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock() == null )){
				return false;
			}

			//ゲーム開始まで待つ
			if( true != work.PlayData.isGameStart ){
				// Steps start only after the game-start flag turns true, so the messages never
				// appear before play begins.
				return false;
			}

			// Playerの参照
			m_player = work.Player;
			m_unitContainer = work.UnitContainer;

			m_taskManager.Add( (int)TASK_TYPE.STEP, Task_Step1 );
			InitializeFinished();
			return true;
		}

		private bool Task_Wait( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			float wait = 0;
			// tParam must be a boxed float: unboxing a boxed int as float throws. With no
			// parameter the wait is 0, so the task finishes on its first run.
			if( tParam != null ) {
				wait = (float)tParam;
			}
			if(fExecSec < wait) {
				return false;
			}
			return true;
		}

		private bool Task_DeadWait( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			if(work.Player == null){
				return false;
			}

			// Holds while the cached player is dead and finishes once it is alive.
			if(m_player.IsDead()){
				return false;
			}

			return true;
		}

		private bool Task_DeleteMessageAndTarget( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			DeleteTarget(null);
			DeleteMessage();
			base.DeletePopMessageAll();
			return true;
		}

		private bool Task_ChangeControllerEnable( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			bool enable = true;
			// With no parameter, input is enabled.
			if(tParam!= null){
				enable = (bool)tParam;
			}

			BomGameEngine.GetInstance().SetInputEnable(enable);
			
			return true;
		}

		private bool Task_Step0( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{

			return true;
		}

		//〇アイテムを説明
		private bool Task_Step1( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			if(work.Player == null){
				return false;
			}

			IList<GameUnit> itemList = m_unitContainer.GetTypeListFilter<SkulItem>(UNIT_TYPE.ITEM);
			string message1 = "lang:tutorial.76_1";
			// Runs only on the first execution: it places one message per item and stores the
			// starting item count as task-local data.
			if(nExecNum == 1){
				foreach(GameUnit item in itemList){
					//メッセージを取得する配置キャラクタがいないため、アイテムの座標を指定する
					SetPopMessage( message1, item.GetCellPosition(), 0 );
				}
				m_taskManager.SetLocalData(tThis, itemList.Count);
				return false;
			}

			bool enable = false;
			foreach(Item item in itemList){
				if(!item.IsThrow()){
					continue;
				}
				enable = true;
				break;
			}

			// A count change also ends the step. For example, if 3 items were stored and one is
			// gone, the list holds 2, which differs from 3.
			int itemNum = (int)m_taskManager.GetLocalData(tThis);
			if(itemNum != itemList.Count){
				enable = true;
			}

			if(enable == false){
				return false;
			}

			//メッセージ吹き出しを一括Off
			base.DeletePopMessageAll();
			// Returning true ends the step. No further step is queued here.
			return true;
		}
	}
}
