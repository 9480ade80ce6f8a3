/*
 * Runs cooperative tasks in numbered categories: each category is an ordered list whose first task
 * is the only one Execute calls, and a task returning true is removed so the next becomes the
 * head. Each ID carries one task's run count, elapsed seconds, pause flag, local data and owning
 * category, which Remove clears so repeated removal does nothing. List changes and task calls
 * happen under the reentrant lock(this), so a running task may add or remove tasks. One counter
 * caps tasks across all categories.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA
{
	//------------------------------------------------
	/// <summary>
	/// カテゴリ別の協調タスク管理
	/// カテゴリごとにタスクを登録順に並べ、Execute のたびに先頭のタスクだけを実行します。
	/// タスクが true を返すと終了とみなして外し、次の Execute から次のタスクが動きます。
	/// </summary>
	public class TaskManager
	{
		/// <summary>
		/// タスク処理
		/// </summary>
		/// <param name="tThis">実行中のタスク</param>
		/// <param name="nExecNum">実行回数 (初回が 1)</param>
		/// <param name="fExecSec">タスク開始からの経過秒 (初回が 0)</param>
		/// <param name="tParam">登録時のパラメータ</param>
		/// <returns>true で終了</returns>
		public delegate bool Task(ID tThis, int nExecNum, float fExecSec, object tParam);

		//------------------------------------------------
		/// <summary>
		/// 登録したタスクの識別子
		/// </summary>
		public class ID
		{
			/// <summary>
			/// Compared with == in RemoveCategoryTask, IsTaskType and GetTaskId, so delegates for
			/// the same method and target match.
			/// </summary>
			internal Task		m_tTask;
			internal object		m_tParam;
			/// <summary>
			/// Only stored for the caller through SetLocalData and GetLocalData; the manager never
			/// reads it.
			/// </summary>
			internal object		m_tLocalData;
			internal int		m_nExecNum;
			/// <summary>
			/// Gains Time.deltaTime only from the second run on and only when the task actually
			/// runs; with 0.02 s frames the calls see 0, 0.02, 0.04.
			/// </summary>
			internal float		m_fExecSec;
			/// <summary>
			/// A paused head makes ExecuteTask return early, so the whole category stalls behind
			/// it.
			/// </summary>
			internal bool		m_bPause;
			internal Category	m_tCategory;		// 外されたら null

			internal ID(Task tTask, object tParam)
			{
				m_tTask = tTask;
				m_tParam = tParam;
			}
		}

		//------------------------------------------------
		/// <summary>
		/// カテゴリ (タスクの実行待ち行列)
		/// </summary>
		internal class Category
		{
			/// <summary>
			/// Index 0 is the head, the only task Execute runs.
			/// </summary>
			internal List<ID>	m_lstTask;
			internal bool		m_bPause;
			/// <summary>
			/// With m_tLastNext, lets consecutive AddNext calls under the same head line up in call
			/// order.
			/// </summary>
			internal ID			m_tNextHead;		// AddNext した時の先頭
			internal ID			m_tLastNext;		// 最後に AddNext したタスク

			internal Category(int nTaskNum)
			{
				m_lstTask = new List<ID>(nTaskNum);
			}
		}

		//----------------------------------------------
		private static bool		s_bGlobalPause	= false;		// 全タスクマネージャーの一時停止

		private List<Category>	m_lstCategory;
		private int				m_nTaskNum;			// カテゴリごとの初期容量
		/// <summary>
		/// Limit on m_nTaskCount, the total over all categories, not per category.
		/// </summary>
		private int				m_nTaskMax;			// 同時に持てるタスク数
		private int				m_nTaskCount	= 0;
		private bool			m_bPauseAll		= false;

		/// <summary>
		/// Defaults: 10 categories, room for 50 tasks each, at most 1000 tasks in all.
		/// </summary>
		public TaskManager() : this(10, 50, 1000)
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="nCategoryNum">最初に用意するカテゴリ数 (足りなければ増やします)</param>
		/// <param name="nTaskNum">カテゴリごとの初期容量</param>
		/// <param name="nTaskMax">同時に持てるタスク数</param>
		public TaskManager(int nCategoryNum, int nTaskNum, int nTaskMax)
		{
			m_nTaskNum = nTaskNum;
			m_nTaskMax = nTaskMax;
			m_lstCategory = new List<Category>(nCategoryNum);
			for ( int i = 0; i < nCategoryNum; ++i ) {
				m_lstCategory.Add(new Category(nTaskNum));
			}
		}

		//-------------------------------------
		// 登録
		//-------------------------------------
		/// <summary>
		/// カテゴリの最後にタスクを登録します。
		/// </summary>
		/// <param name="bExecute">true なら先頭になった時にその場で一度実行します</param>
		/// <returns>タスクの ID (登録できなければ null)</returns>
		public ID Add(int nCategory, Task tTask, object tParam = null, bool bExecute = false)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory);
				// Inserting at Count appends; a negative category gives null from GetCategory and
				// so from InsertTask.
				return InsertTask(tCategory, tCategory == null ? 0 : tCategory.m_lstTask.Count, tTask, tParam, bExecute);
			}
		}

		/// <summary>
		/// 先頭のタスクの次にタスクを登録します。
		/// 同じ先頭の間に続けて登録したものは呼んだ順に並びます。
		/// </summary>
		public ID AddNext(int nCategory, Task tTask, object tParam = null, bool bExecute = false)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory);
				if ( tCategory == null ) {
					return null;
				}
				List<ID> lstTask = tCategory.m_lstTask;
				// Example: with [A, B, C], AddNext X gives [A, X, B, C]; AddNext Y while A is
				// still head goes after X, giving [A, X, Y, B, C]; once B is head, the next
				// AddNext goes to index 1 again.
				int nIndex = 0;
				if ( lstTask.Count > 0 ) {
					nIndex = 1;
					// The category check makes sure m_tLastNext is still listed; a removed task
					// would give IndexOf -1 and an insert at 0, ahead of the running head.
					if ( tCategory.m_tNextHead == lstTask[0] && tCategory.m_tLastNext != null && tCategory.m_tLastNext.m_tCategory == tCategory ) {
						nIndex = lstTask.IndexOf(tCategory.m_tLastNext) + 1;
					}
				}
				ID tID = InsertTask(tCategory, nIndex, tTask, tParam, bExecute);
				// If bExecute ran a task put into an empty list and it finished at once, the list
				// is empty again and nothing is recorded.
				if ( tID != null && lstTask.Count > 0 ) {
					tCategory.m_tNextHead = lstTask[0];
					tCategory.m_tLastNext = tID;
				}
				return tID;
			}
		}

		/// <summary>
		/// カテゴリの指定位置にタスクを登録します。0 なら実行中のタスクの前に割り込みます。
		/// </summary>
		public ID Insert(int nCategory, int nIndex, Task tTask, object tParam = null)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory);
				if ( tCategory == null ) {
					return null;
				}
				// Clamped: with 3 tasks, 7 becomes 3 (append) and -2 becomes 0.
				nIndex = System.Math.Max(0, System.Math.Min(nIndex, tCategory.m_lstTask.Count));
				// Never runs at insertion; a displaced head keeps its run count and elapsed time
				// on its ID and resumes when it is head again.
				return InsertTask(tCategory, nIndex, tTask, tParam, false);
			}
		}

		//-------------------------------------
		// 実行
		//-------------------------------------
		/// <summary>
		/// カテゴリの先頭のタスクを一度実行します。
		/// </summary>
		/// <param name="bRemoveFinished">true なら true を返したタスクを外します。false ならタスクは Remove するまで残ります</param>
		public void Execute(int nCategory, bool bRemoveFinished = true)
		{
			lock ( this ) {
				// Passing false means Execute never creates a category; an unknown one is skipped.
				Category tCategory = GetCategory(nCategory, false);
				if ( tCategory == null || IsPause(tCategory) || tCategory.m_lstTask.Count == 0 ) {
					return;
				}
				// With bRemoveFinished false, a finished head stays at index 0 and runs again on
				// the next call.
				ExecuteTask(tCategory.m_lstTask[0], bRemoveFinished);
			}
		}

		//-------------------------------------
		// 削除
		//-------------------------------------
		/// <summary>
		/// タスクを外します。実行中のタスク自身からも呼べます。
		/// </summary>
		public void Remove(ID tID)
		{
			lock ( this ) {
				if ( tID == null || tID.m_tCategory == null ) {
					return;
				}
				tID.m_tCategory.m_lstTask.Remove(tID);
				tID.m_tCategory = null;
				--m_nTaskCount;
			}
		}

		/// <summary>
		/// カテゴリから指定の種類のタスクをすべて外します。
		/// </summary>
		public void RemoveCategoryTask(int nCategory, Task tTask)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory, false);
				if ( tCategory == null ) {
					return;
				}
				// ToArray takes a copy because Remove changes the list, and changing a List while
				// enumerating it throws.
				foreach ( ID tID in tCategory.m_lstTask.ToArray() ) {
					if ( tID.m_tTask == tTask ) {
						Remove(tID);
					}
				}
			}
		}

		/// <summary>
		/// カテゴリのタスクをすべて外します。
		/// </summary>
		public void RemoveCategory(int nCategory)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory, false);
				if ( tCategory == null ) {
					return;
				}
				foreach ( ID tID in tCategory.m_lstTask.ToArray() ) {
					Remove(tID);
				}
			}
		}

		/// <summary>
		/// すべてのタスクを外します。
		/// </summary>
		public void RemoveAll()
		{
			lock ( this ) {
				for ( int i = 0; i < m_lstCategory.Count; ++i ) {
					RemoveCategory(i);
				}
			}
		}

		//-------------------------------------
		// 一時停止
		//-------------------------------------
		/// <summary>
		/// タスクを一時停止します。先頭のタスクが停止中ならそのカテゴリは進みません。
		/// </summary>
		public void Pause(ID tID, bool bPause = true)
		{
			// Set without the lock; the flag matters only while this task is the head.
			if ( tID == null ) {
				return;
			}
			tID.m_bPause = bPause;
		}

		/// <summary>
		/// カテゴリを一時停止します。
		/// </summary>
		public void PauseCategory(int nCategory, bool bPause)
		{
			lock ( this ) {
				// Unlike Execute, this creates missing categories, so a category can be paused
				// before any task is added.
				Category tCategory = GetCategory(nCategory);
				if ( tCategory != null ) {
					tCategory.m_bPause = bPause;
				}
			}
		}

		/// <summary>
		/// このタスクマネージャーのすべてのカテゴリを一時停止します。
		/// </summary>
		public void PauseAll(bool bPause)
		{
			// Checked by IsPause together with the static s_bGlobalPause, which pauses every
			// instance.
			m_bPauseAll = bPause;
		}

		/// <summary>
		/// すべてのタスクマネージャーを一時停止します。
		/// </summary>
		public static void GlobalPause(bool bPause)
		{
			s_bGlobalPause = bPause;
		}

		//-------------------------------------
		// 参照
		//-------------------------------------
		/// <summary>
		/// カテゴリ (省略時はすべて) にタスクが無いか
		/// </summary>
		public bool IsEmpty()
		{
			return m_nTaskCount == 0;
		}
		public bool IsEmpty(int nCategory)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory, false);
				return tCategory == null || tCategory.m_lstTask.Count == 0;
			}
		}

		/// <summary>
		/// カテゴリの先頭 (実行中) のタスクが指定の種類か
		/// </summary>
		public bool IsTaskType(int nCategory, Task tTask)
		{
			return IsTaskType(nCategory, 0, tTask);
		}
		/// <summary>
		/// カテゴリの nIndex 番目のタスクが指定の種類か
		/// </summary>
		public bool IsTaskType(int nCategory, int nIndex, Task tTask)
		{
			ID tID = GetTask(nCategory, nIndex);
			return tID != null && tID.m_tTask == tTask;
		}

		/// <summary>
		/// カテゴリの中で nNo 番目 (0 から) に見つかった指定の種類のタスク
		/// </summary>
		/// <returns>無ければ null</returns>
		public ID GetTaskId(int nCategory, Task tTask, int nNo)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory, false);
				if ( tCategory == null ) {
					return null;
				}
				foreach ( ID tID in tCategory.m_lstTask ) {
					// Post-decrement counts matches down: nNo 1 skips the first match and returns
					// the second; a negative nNo matches nothing.
					if ( tID.m_tTask == tTask && nNo-- == 0 ) {
						return tID;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// タスクのカテゴリ内の位置 (外れていれば -1)
		/// </summary>
		public int GetTaskIndex(ID tID)
		{
			lock ( this ) {
				if ( tID == null || tID.m_tCategory == null ) {
					return -1;
				}
				return tID.m_tCategory.m_lstTask.IndexOf(tID);
			}
		}

		/// <summary>
		/// カテゴリの nIndex 番目のタスクの名前 (デバッグ表示用)
		/// </summary>
		public string GetTaskName(int nCategory, int nIndex)
		{
			ID tID = GetTask(nCategory, nIndex);
			return tID == null ? string.Empty : tID.m_tTask.Method.Name;
		}

		/// <summary>
		/// 登録時のパラメータ
		/// </summary>
		public object GetParam(ID tID)
		{
			return tID == null ? null : tID.m_tParam;
		}

		/// <summary>
		/// タスク開始からの経過秒
		/// </summary>
		public float GetTaskTime(ID tID)
		{
			return tID == null ? 0.0f : tID.m_fExecSec;
		}

		/// <summary>
		/// タスクごとに持てるデータ
		/// </summary>
		public object GetLocalData(ID tID)
		{
			return tID == null ? null : tID.m_tLocalData;
		}
		public void SetLocalData(ID tID, object tData)
		{
			if ( tID == null ) {
				return;
			}
			tID.m_tLocalData = tData;
		}

		//-------------------------------------
		// 内部処理
		//-------------------------------------
		private Category GetCategory(int nCategory, bool bCreate = true)
		{
			if ( nCategory < 0 ) {
				return null;
			}
			if ( nCategory >= m_lstCategory.Count ) {
				if ( bCreate == false ) {
					return null;
				}
				// Adds every missing category up to the requested one: with 10 categories, asking
				// for 12 adds 10, 11 and 12.
				while ( m_lstCategory.Count <= nCategory ) {
					m_lstCategory.Add(new Category(m_nTaskNum));
				}
			}
			return m_lstCategory[nCategory];
		}

		private ID GetTask(int nCategory, int nIndex)
		{
			lock ( this ) {
				Category tCategory = GetCategory(nCategory, false);
				if ( tCategory == null || nIndex < 0 || nIndex >= tCategory.m_lstTask.Count ) {
					return null;
				}
				return tCategory.m_lstTask[nIndex];
			}
		}

		private ID InsertTask(Category tCategory, int nIndex, Task tTask, object tParam, bool bExecute)
		{
			if ( tCategory == null || tTask == null ) {
				return null;
			}
			// At the cap the task is not added; an error is logged and null goes back to the
			// caller.
			if ( m_nTaskCount >= m_nTaskMax ) {
				Debug.LogError("TaskManager: task count is over " + m_nTaskMax + " (" + tTask.Method.Name + ")");
				return null;
			}
			ID tID = new ID(tTask, tParam);
			tID.m_tCategory = tCategory;
			tCategory.m_lstTask.Insert(nIndex, tID);
			++m_nTaskCount;

			// Runs at once only when the new task became the head and no pause level applies, and
			// always removes it if it finishes.
			if ( bExecute && nIndex == 0 && IsPause(tCategory) == false ) {
				ExecuteTask(tID, true);
			}
			return tID;
		}

		private bool IsPause(Category tCategory)
		{
			return s_bGlobalPause || m_bPauseAll || tCategory.m_bPause;
		}

		private void ExecuteTask(ID tID, bool bRemoveFinished)
		{
			if ( tID.m_bPause ) {
				return;
			}
			if ( tID.m_nExecNum > 0 ) {
				tID.m_fExecSec += Time.deltaTime;
			}
			++tID.m_nExecNum;

			// The task runs inside the lock, so it may remove itself or insert ahead of itself
			// through this manager.
			bool bFinished = tID.m_tTask(tID, tID.m_nExecNum, tID.m_fExecSec, tID.m_tParam);

			// タスクの中で外されていても、割り込みで先頭でなくなっていても、このタスクだけを外す
			if ( bFinished && bRemoveFinished ) {
				// Removing by ID, not index 0, removes only this task even if it already removed
				// itself (then a no-op) or another task was inserted at the head.
				Remove(tID);
			}
		}
	}
}
