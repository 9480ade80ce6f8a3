/*
 * Fills the map's free area with PressureBlock cells on a schedule driven by the remaining game
 * time, following the Param entries in order. A one-off initialize task waits for the map and for
 * game start, then queues Task_CheckStart for entry 0. That task waits until the remaining time
 * drops to startSec, builds m_createList in the chosen pattern, and queues
 * Task_CreatePressureBlock. Task_CreatePressureBlock creates blocks gradually until endSec, then
 * queues Task_CheckStart for the next entry. AddWait and RemoveWait delay creation with timed wait
 * tasks, IsWarning reports whether a cell is listed for creation, and the event keeps itself
 * registered in CommonWork while it exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 爆発待ち地面生成イベント
	/// </summary>
	public class PressureBlockEvent : UnitEvent
	{
		/// <summary>
		/// タスクタイプ
		/// </summary>
		private enum TASK_TYPE
		{
			/// <summary>
			/// INITIALIZE tasks run alone until none remain. After that, OnEventUpdate runs every
			/// category from SYSTEM up to MAX_NUM on each unpaused update.
			/// </summary>
			INITIALIZE = 0,     // 初期化処理
			SYSTEM,             // インゲーム時処理

			MAX_NUM
		}

		/// <summary>
		/// 爆発待ち地面生成タイプ
		/// </summary>
		public enum PRESSURE_TYPE
		{
			ROTATE_NORMAL = 0,      // 渦依存
			ROTATE_REVERSE,         // 反渦巻依存

			LINE_ROW,               // 縦伸ばし
			LINE_COL,               // 横伸ばし

			CROSS_LINE_ROW,         // 交差ライン縦
			CROSS_LINE_COL,         // 交差ライン横

			MAX_NUM
		}

		/// <summary>
		/// 初期化時に必要なパラメータ
		/// </summary>
		[System.Serializable]
		public class Param
		{
			public PRESSURE_TYPE type = default(PRESSURE_TYPE);
			/// <summary>
			/// A negative value is replaced in InitPressureBlockList by the longer side of the free
			/// area, and the result is written back into this Param.
			/// </summary>
			public int lineNum = -1;			// 生成時に残るコントロール不能の線の総数
			public float startSec = 30.0f;      // 開始時間
			/// <summary>
			/// Creation is spread between startSec and endSec of remaining game time, so startSec
			/// has to be the larger of the two. With the defaults, blocks appear from 30 s left
			/// until 15 s left.
			/// </summary>
			public float endSec = 15.0f;        // 終了時間
		}

		/// <summary>
		/// イベント初期化時に使用するパラメータ
		/// </summary>
		[SerializeField]
		private Param[] m_param = null;

		/// <summary>
		/// 作成するセルリスト
		/// </summary>
		private MapCell.Position[] m_createList = null;

		// 時間間隔で生成するタスク管理
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		// 現在実行しているPid
		private int m_nowIndex = -1;


		/// <summary>
		/// スタート処理
		/// </summary>
		protected override void OnEventStart()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			// Registers this event in CommonWork so other code can reach it; OnDestroy and
			// ResetGameUnit clear the reference.
			if( commonWork != null )
			commonWork.PressureBlockEvent = this;
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		protected override void OnEventUpdate()
		{
			// Until Task_Initialize has finished, only the INITIALIZE category runs, and it runs
			// even while paused; game tasks wait behind it.
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}

			if( IsPause() )
			{
				return;
			}

			// ゲーム中タスク
			for (int i = (int)TASK_TYPE.SYSTEM,
					iMax = (int)TASK_TYPE.MAX_NUM;
					i < iMax; ++i)
			{
				m_taskManager.Execute(i);
			}
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		protected override void OnDestroy()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			if ( commonWork != null){
				commonWork.PressureBlockEvent = null;
			}

			base.OnDestroy();
		}

		/// <summary>
		/// ゲームエンジンに登録された時に呼び出されます
		/// </summary>
		public override void InitGameUnit()
		{
			base.InitGameUnit();

			// Prevents a second initialize task from being queued if the unit is registered again
			// before the first one has finished.
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
			}
		}

		/// <summary>
		/// ゲームエンジンに登録されなくなった時に呼び出されます
		/// </summary>
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
			// Drops every queued task, so a later InitGameUnit restarts from Task_Initialize.
			m_taskManager.RemoveAll();

			CommonWork commonWork = BomGameEngine.GetCommonWork();

			if ( commonWork != null){
				commonWork.PressureBlockEvent = null;
			}
		}

		/// <summary>
		/// 爆破ブロックを指定する
		/// </summary>
		/// <param name="param">バトルアイテムを呼び出した際に使用されるパラメータ</param>
		public void SetPressureBlock(Param[] param)
		{
			lock (this)
			{
				// Once initialized, the parameters are fixed and later calls are ignored.
				if (IsInitialized())
				{
					return;
				}

				m_param = param;
			}
		}

		public void AddWait(float time)
		{
			lock (this) {
				// With no creation task running, there is nothing to delay. Otherwise the creation
				// task is paused and a Task_Wait holding the given seconds goes to the front of
				// SYSTEM. An unpause task is inserted only if none exists yet and only when the
				// creation task sits at index 0. It then lands ahead of the creation task, and the
				// wait inserted next pushes it to index 1.
				LORBERIA.TaskManager.ID taskID = m_taskManager.GetTaskId( (int)TASK_TYPE.SYSTEM, Task_CreatePressureBlock, 0 );

				if( taskID == null ){
					return;
				}

				m_taskManager.Pause( taskID, true );

				if( !m_taskManager.IsTaskType( (int)TASK_TYPE.SYSTEM, Task_UnpausePressureBlock ) )
				{
					int taskIndex = m_taskManager.GetTaskIndex( taskID );

					if( taskIndex == 0 )
					{
						m_taskManager.Insert( (int)TASK_TYPE.SYSTEM, taskIndex, Task_UnpausePressureBlock );
					}
				}

				m_taskManager.Insert( (int)TASK_TYPE.SYSTEM, 0, Task_Wait, time );
			}
		}

		public void RemoveWait()
		{
			// Removes every pending Task_Wait from SYSTEM; any queued unpause task is left in
			// place.
			m_taskManager.RemoveCategoryTask( (int)TASK_TYPE.SYSTEM, Task_Wait );
		}

		/// <summary>
		/// 爆発待ち地面を作成するようアナウンスされているかを取得
		/// </summary>
		public bool IsWarning(MapCell.Position cellPos)
		{
			// Stays null until the first pattern list is built, so no cell is announced before
			// then.
			if (null == m_createList)
			{
				return false;
			}

			// Linear scan, bounded by the number of cells in the free area.
			foreach (var checkPos in m_createList)
			{
				if(checkPos == cellPos)
				{
					return true;
				}
			}

			return false;
		}

		// =================================================
		// 内部処理
		// =================================================
		/// <summary>
		/// 世界地図と今回の設定情報から生成リストを作成します
		/// </summary>
		private bool InitPressureBlockList(PRESSURE_TYPE type, int paramIndex)
		{
			// Each entry builds its list at most once and in increasing index order. Indexes past
			// the array, or not beyond the last built one, leave m_createList as it was.
			if( m_param.Length <= paramIndex )
			{
				return false;
			}
			else if( paramIndex <= m_nowIndex )
			{
				return false;
			}

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;
			Param param = m_param[ paramIndex ];

			var originPos = map.GetNoPressureOriginPos();   // コントロール不能で自由に置ける領域の左下開始位置
			var sizePos = map.GetNoPressureMapSize(originPos);  // コントロール不能で自由に置ける領域のマス目サイズ

			if (param.lineNum < 0)
			{
				// Example: a free area of 9 by 7 gives lineNum 9. The pattern methods stop on
				// their own once they run out of rings or lines.
				param.lineNum = Mathf.Max(sizePos.x, sizePos.y);
			}

			switch (type)
			{
			// Values outside the listed cases use the ROTATE_NORMAL pattern.
			default:
			case PRESSURE_TYPE.ROTATE_NORMAL:
				CreatePressureBlockListRotateNormal(param.lineNum, originPos, sizePos);
				break;

			case PRESSURE_TYPE.ROTATE_REVERSE:
				CreatePressureBlockListRotateReverse(param.lineNum, originPos, sizePos);
				break;

			case PRESSURE_TYPE.LINE_ROW:
				CreatePressureBlockListLineRow(param.lineNum, originPos, sizePos);
				break;

			case PRESSURE_TYPE.LINE_COL:
				CreatePressureBlockListLineCol(param.lineNum, originPos, sizePos);
				break;

			case PRESSURE_TYPE.CROSS_LINE_ROW:
				CreatePressureBlockListCrossLineRow(param.lineNum, originPos, sizePos);
				break;

			case PRESSURE_TYPE.CROSS_LINE_COL:
				CreatePressureBlockListCrossLineCol(param.lineNum, originPos, sizePos);
				break;
			}

			// Task_CreatePressureBlock reads m_nowIndex to queue the next entry.
			m_nowIndex = paramIndex;
			return true;
		}

		/// <summary>
		/// 爆発待ちブロックリストを渦巻上に伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListRotateNormal(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			// maxNum caps the list at one entry per cell of the free area.
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				// Ring i is inset i cells from each side; w and h are the steps walked along each
				// side, so a ring adds 2w+2h cells. Example, 5 by 5: ring 0 has w=h=4 and adds 16
				// cells. Ring 1 has w=h=2 and adds 8. Ring 2 has w=h=0 and ends the loop, so 24
				// cells are listed and the center cell is not.
				int w = spaceCellSize.x - i * 2 - 1;
				int h = spaceCellSize.y - i * 2 - 1;

				if (w < 0)
				{
					w = 0;
				}
				if (h < 0)
				{
					h = 0;
				}

				// When only one of w and h is zero, the ring collapses to a line that two of the
				// loops below walk out and back.
				if (w == 0 && h == 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				// Each ring starts at its corner with the largest x and y and walks, in order,
				// decreasing y, decreasing x, increasing y and increasing x, returning to the
				// start.
				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x - i, originCellPos.y + workPos.y - i);

				// 左下から上
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.y;
				}

				// 上から右
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.x;
				}

				//右上から下
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.y;
				}

				//下から左下
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.x;
				}
			}

			m_createList = list.ToArray();
		}

		// <summary>
		/// 爆発待ちブロックリストを反時計回りに伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListRotateReverse(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				int w = spaceCellSize.x - i * 2 - 1;
				int h = spaceCellSize.y - i * 2 - 1;

				if (w < 0)
				{
					w = 0;
				}
				if (h < 0)
				{
					h = 0;
				}

				if (w == 0 && h == 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				// Same rings and start corner as ROTATE_NORMAL, walked in the other order:
				// decreasing x first, then decreasing y, increasing x and increasing y.
				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x - i, originCellPos.y + workPos.y - i);

				// 右上から左
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.x;
				}

				// 左から左下へ
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.y;
				}

				//左下から右
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.x;
				}

				//右から右上
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.y;
				}
			}

			m_createList = list.ToArray();
		}

		// <summary>
		/// 爆発待ちブロックリストを縦ラインとして伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListLineRow(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				// Pass i lists two full-height columns, each i cells in from one side in x, walked
				// from the top y downward; passes stop once 2i+1 exceeds the width. Example, 5 by
				// 5: i=0 gives columns 4 and 0, i=1 gives 3 and 1, and i=2 adds column 2 and
				// reaches the 25-entry cap.
				int w = spaceCellSize.x - i * 2 - 1;
				int h = spaceCellSize.y;

				if (w < 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x - i, originCellPos.y + workPos.y);

				// 左下から上
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.y;
				}

				cellPos = new MapCell.Position(originCellPos.x + i, originCellPos.y + workPos.y);

				// 右下から上
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.y;
				}
			}

			m_createList = list.ToArray();
		}

		/// <summary>
		/// 爆発待ちブロックリストを横ラインとして伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListLineCol(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				// Same as LineRow but over rows: pass i lists the rows i cells in from the top and
				// bottom, each walked from the largest x down to origin.x.
				int w = spaceCellSize.x;
				int h = spaceCellSize.y - i * 2 - 1;

				if (h < 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x, originCellPos.y + workPos.y - i);

				// 右下から左
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.x;
				}

				cellPos = new MapCell.Position(originCellPos.x + workPos.x, originCellPos.y + i);

				// 右したから左
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.x;
				}
			}

			m_createList = list.ToArray();
		}

		/// <summary>
		/// 爆発待ちブロックリストを縦ラインとして伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListCrossLineRow(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				int w = spaceCellSize.x - i * 2 - 1;
				int h = spaceCellSize.y;

				if (w < 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				// As in LineRow, except the column near origin.x is walked from origin.y upward
				// while the other goes down from the top, so each pair grows from opposite ends.
				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x - i, originCellPos.y + workPos.y);

				// 左上から下
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.y;
				}

				cellPos = new MapCell.Position(originCellPos.x + i, originCellPos.y);

				// 左した下から上
				for (int j = 0; j < h && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.y;
				}
			}

			m_createList = list.ToArray();
		}

		/// <summary>
		/// 爆発待ちブロックリストを横ラインとして伸ばして生成する
		/// </summary>
		private void CreatePressureBlockListCrossLineCol(int lineNum, MapCell.Position originCellPos, MapCell.Position spaceCellSize)
		{
			int maxNum = spaceCellSize.x * spaceCellSize.y;
			List<MapCell.Position> list = new List<MapCell.Position>(maxNum);

			for (int i = 0; i < lineNum; ++i)
			{
				int w = spaceCellSize.x;
				int h = spaceCellSize.y - i * 2 - 1;

				if (h < 0)
				{
					break;
				}

				MapCell.Position workPos = new MapCell.Position(spaceCellSize.x - 1, spaceCellSize.y - 1);

				// As in LineCol, except the row near origin.y is walked from origin.x toward
				// larger x while the other row goes down from the largest x.
				MapCell.Position cellPos = new MapCell.Position(originCellPos.x + workPos.x, originCellPos.y + workPos.y - i);

				// 右上から左
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					--cellPos.x;
				}

				cellPos = new MapCell.Position(originCellPos.x , originCellPos.y + i);

				// 左したから右
				for (int j = 0; j < w && list.Count < maxNum; ++j)
				{
					list.Add(cellPos);
					++cellPos.x;
				}
			}

			m_createList = list.ToArray();
		}

		// =================================================
		// タスク処理系
		// =================================================
		/// <summary>
		/// 初期化本体
		/// </summary>
		private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock (this)
			{
				if (IsInitialized())
				{
					return true;
				}

				// コモンワーク取得
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if (null == commonWork ||
					null == commonWork.Map)
				{
					// まだコモンワークの初期化ができてないので再度初期化待ちを行う
					return false;
				}

				// ゲームシーンが開始しているかチェック
				if (null == commonWork.PlayData ||
					!commonWork.PlayData.isGameStart)
				{
					return false;
				}

				// With no parameters, a single default Param is used: ROTATE_NORMAL, lineNum taken
				// from the map, 30 s to 15 s.
				if (null == m_param || m_param.Length == 0)
				{
					m_param = new Param[1];
					m_param[0] = new Param();
				}

				m_nowIndex = -1;

				// tParam 0 is the first Param index; Task_CheckStart treats a null or out-of-range
				// index as finished.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckStart, 0 );

				// 初期化終了
				InitializeFinished();
			}

			return true;
		}

		// extend用
		private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// tParam carries the wait in seconds from AddWait, and a null parameter ends the task
			// at once. Returning false keeps the task until fExecSec reaches the wait.
			float startWaitTime = 0;

			if( tParam != null ){
				startWaitTime = (float)tParam;
			}

			if( fExecSec < startWaitTime )
			{
				return false;
			}

			return true;
		}

		private bool Task_CheckStart(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if( tParam == null ){
				return true;
			}

			int paramIndex = (int)tParam;

			if( paramIndex < 0 || m_param.Length <= paramIndex )
			{
				return true;
			}

			// 各パラメータの周り方を決定
			Param param = m_param[ paramIndex ];

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// While more than startSec of game time remains, returns false and tries again on a
			// later update.
			if( param.startSec < commonWork.GameTimer.GetRemainingTime() )
			{
				return false;
			}

			// Builds m_createList. The creation task is then handed the Param itself rather than
			// its index.
			InitPressureBlockList( param.type, paramIndex );

			// 平行してブロックを生成するタスク生成
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CreatePressureBlock, param);
			

			return true;
		}

		private bool Task_CreatePressureBlock(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (tParam == null)
			{
				return true;
			}

			// コモンワーク取得
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			Param param = (Param)tParam;

			// On the first run, the task's local data (the index of the next list entry to create)
			// starts at 0.
			if( nExecNum == 1 ){
				m_taskManager.SetLocalData( tThis, 0 );
			}

			int createListCount = m_createList != null ? m_createList.Length : 0;
			if( 0 != createListCount )
			{
				// 作成カウント, と残り時間から生成すべき数を取得する
				float endTime = param.startSec - param.endSec;  // 今回処理が終了する開始位置からの残り時間

				// Example: startSec 30, endSec 15 and 60 listed cells give one cell per 0.25 s.
				// With 27 s left, 3 s have passed, so 12 cells should exist, and entries from the
				// stored index up to 11 are created.
				float oneCreateTime = endTime / createListCount;
				float nowCreateTimeOffset = param.startSec - commonWork.GameTimer.GetRemainingTime();
				int createShouldCount = Mathf.RoundToInt( nowCreateTimeOffset / oneCreateTime );

				int checkIndex = (int)m_taskManager.GetLocalData( tThis );
				int i = checkIndex;
				for( ; i < createShouldCount && i < m_createList.Length; ++i )
				{
					MapCell.Position pos = m_createList[ i ];

					MapCell cell = commonWork.Map.GetCell(pos);
					// Cells missing from the map or already holding a PressureBlock are skipped
					// but still count as done.
					if( null == cell ||
						cell.IsUnit<PressureBlock>() )
					{
						continue;
					}
					PressureBlock.CreateBlock(pos);
				}

				// While the list is unfinished, the reached index is stored and false keeps the
				// task for the next update. Once the elapsed time covers the whole list,
				// createShouldCount reaches the count and the method falls through.
				if( createShouldCount < createListCount )
				{
					if( checkIndex < createShouldCount ){
						m_taskManager.SetLocalData( tThis, i );
					}
					return false;
				}
			}

			// Queues the start check for the entry after the one just built. Past the last entry,
			// Task_CheckStart finishes immediately.
			if( m_nowIndex < m_param.Length )
			{
				m_taskManager.AddNext( (int)TASK_TYPE.SYSTEM, Task_CheckStart, m_nowIndex + 1 );
			}

			return true;
		}

		private bool Task_UnpausePressureBlock(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Resumes the creation task that AddWait paused; with no creation task, it simply
			// ends.
			LORBERIA.TaskManager.ID taskID = m_taskManager.GetTaskId( (int)TASK_TYPE.SYSTEM, Task_CreatePressureBlock, 0 );

			if( taskID == null ){
				return true;
			}

			m_taskManager.Pause( taskID, false );

			return true;
		}
	}
}
