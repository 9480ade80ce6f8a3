/*
 * Redirects kicked bombs that pass over an arrow panel so that they travel in the panel's set
 * direction. Update runs the INITIALIZE slot until it empties, which happens only after the shared
 * map exists. Initialization then snaps the panel to its cell and starts a CHECK task that runs
 * every frame. The CHECK task notes each bomb that enters the panel's cell and, if the bomb is
 * kicked, queues a one-shot STATUS_SET task that rewrites its kick direction. m_disableList
 * ensures this happens once per visit to the cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;
using BomType;

namespace Bom
{
	/// <summary>
	/// 矢印
	/// </summary>
	public class ArrowPanel:Gimmick
	{
		private enum TASK_TYPE
		{
			INITIALIZE,
			CHECK,
			STATUS_SET,

			MAX_NUM,
		}

		private enum STATUS_TYPE
		{
			NON,
			SPEED,
			FIRE,
			BOM,
		}

		[Serializable]
		private class AllowPanelParam
		{
			public BomType.DIR_TYPE type;
		}

		/// <summary>
		/// Set during initialization; Task_Check compares bomb cell positions against this cell's
		/// position.
		/// </summary>
		private MapCell m_myCell; //自身のセル
		[SerializeField]
		private	AllowPanelParam	m_allowPanelParam = new AllowPanelParam();	//編集パラメータ
		/// <summary>
		/// Bombs already handled while standing on this cell, so a bomb resting here is redirected
		/// only once rather than every frame.
		/// </summary>
		private List<GameUnit> m_disableList = new List<GameUnit>(4); //無効化中爆弾リスト
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		
		protected override void Awake()
		{
			base.Awake();
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
		}

		protected override void Update()
		{
			lock(this){//ポーズ解除時の更新停止中にUI操作があった場合に処理が重なるのを防ぐ
				base.Update();
				if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
				}
				else
				if(IsPause()){//ポーズはさむ
					return;
				}
				else{
					// Slots from 1 up to MAX_NUM-1 run in enum order, so CHECK runs before
					// STATUS_SET, where the redirect tasks it queues live.
					for( int i = 1, max = (int)TASK_TYPE.MAX_NUM; i < max; i++ ){
						m_taskManager.Execute( i, true );
					}
				}
			}
		}

		
		/// <summary>
		/// 矢印ユニット用の初期化
		/// </summary>
		public override void InitGameUnit()
		{
			base.InitGameUnit();
			//更新再開
			if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)){
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
			}
		}

		/// <summary>
		/// 設定されている矢印の向きベクトルを取得
		/// </summary>
		/// <returns>矢印のベクトル</returns>
		public Vector2 GetArrowDir()
		{
			return GetUtility.GetDirVector(m_allowPanelParam.type);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if(IsInitialized()){
				return true;
			}

			// 必要なオブジェの初期化を確認する。
			CommonWork work = BomGameEngine.GetCommonWork();
			if(	(work == null) ||
				(work.Map == null)){
				// Returning false keeps the task queued, so it retries on the next frame until the
				// map exists.
				return false;
			}
			// マップ参照取得
			Map map = work.Map;
			// 初期位置指定
			MapCell.Position basePos = this.GetCellPosition();
			// Snaps the panel to its cell's world center before registering in that cell.
			SetCorePosition( map.GetCellCenterWorldPos(basePos) );
			m_myCell = map.GetCell(basePos);
			m_myCell.AddUnit(this);

			// CHECK is started only after the cell reference exists, and it never finishes because
			// it always returns false.
			m_taskManager.Add( (int)TASK_TYPE.CHECK, Task_Check );
			InitializeFinished();
			return true;
		}

		/// <summary>
		/// アイテムのチェック処理
		/// </summary>
		private bool Task_Check( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//爆弾リストの更新
			IList<GameUnit> uList = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(UNIT_TYPE.BOMB);
			// Every entry in the bomb list is cast to Bomb, so a non-Bomb entry would throw
			// InvalidCastException.
			foreach(Bomb bomb in uList){
				if(m_disableList.Contains(bomb)){ //無効化リストに入っている場合
					continue;
				}
				if( bomb.GetCellPosition() != m_myCell.GetPosition() ){ //みたのは同じセルか？
					continue;
				}
				m_disableList.Add(bomb);
				
				if( bomb.IsKick() ){ //蹴られている場合

					//矢印の向きに変更
					m_taskManager.Add( (int)TASK_TYPE.STATUS_SET, Task_ChangeKickDir, bomb );
				}
			}

			//矢印がへ移動した爆弾のフラグを解除
			int count = m_disableList.Count;

			// Iterates backwards so that RemoveAt does not shift unvisited entries. For example,
			// with [A,B] where only A has left, i=1 keeps B and i=0 removes A.
			for(int i = count-1; 0 <= i; i--){
				GameUnit bomb = m_disableList[i];
				if(m_myCell.GetPosition() == bomb.GetCellPosition()){ //まだ爆弾が上にいたら無視
					continue;
				}
				m_disableList.RemoveAt(i); //削除
			}

			return false;
		}

		/// <summary>
		/// 爆弾の射出方向を矢印と平行になるように変更
		/// </summary>
		/// <param name="tThis">タスクID</param>
		/// <param name="nExecNum">処理回数</param>
		/// <param name="fExecSec">実行時間</param>
		/// <param name="tParam">任意のデータ</param>
		/// <returns>常にtrue</returns>
		private bool Task_ChangeKickDir( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if(tParam == null){ //爆弾情報が存在しない場合
				return true; //処理終了
			}
			Bomb bomb = (Bomb)tParam;
			// The Vector2 arrow direction converts implicitly to a Vector3 with z = 0.
			Vector3 starttVec3 = GetArrowDir();
			//爆弾の射出方向を矢印の向きに変更
			bomb.ChangeKickDir(starttVec3);
			return true;
		}
	}
}
