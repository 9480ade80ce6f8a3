/*
 * Drives a falling block's setup through its own task queue. InitGameUnit queues one
 * initialization task, and Update runs that task every frame, even while paused, until the shared
 * common work has a map. Once the task succeeds, m_isFinished makes Update return at once, so
 * base.Update no longer runs either.
 */
using LORBERIA;
using UnityEngine;

namespace Bom
{
	public class FallBlock : Block
    {
		private bool				m_isFinished = false;
		private TaskManager			m_taskManager = new TaskManager();

		public FallBlock() : base()
		{
		}

		public static FallBlock CreateBlock(int stageType, MapCell.Position pos)
		{
			Block block = CreateBlock(BLOCK_TYPE.FALL, stageType, pos);
			// Returns null both when the base factory fails and when the object it built is not a
			// FallBlock, so callers need only a null check.
			if (block == null || (block is FallBlock) == false) {
				return null;
			}
			return (FallBlock)block;
		}

		protected override void Awake()
		{
			Initialize(BLOCK_TYPE.FALL);
			base.Awake();
		}

		protected override void Update()
		{
			if (m_isFinished) { return; }
			base.Update();
			
			//初期化用のタスクだけは止めずに動かす
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == false) {
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}

			if (IsPause()) { return; }
			
			for (int typeIndex = 1, maxType_ = (int)TASK_TYPE.MAX_NUM ; typeIndex < maxType_ ; ++typeIndex) {
				m_taskManager.Execute(typeIndex);
			}
		}

		public override void InitGameUnit()
		{
			base.InitGameUnit();
			
			// Queues the task only when none is pending, so repeated InitGameUnit calls do not
			// stack initialization tasks.
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Add((int)TASK_TYPE.INITIALIZE,  new TaskManager.Task(Task_Initialize));
			}
		}

		public override void ResetGameUnit() 
		{ 
			base.ResetGameUnit(); 
			m_taskManager.RemoveAll();			
		}

		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			MAX_NUM,
		}

		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// An already initialized block ends the task without setting m_isFinished, so Update
			// keeps calling base.Update.
			if (IsInitialized()) { return true; }

			CommonWork work = BomGameEngine.GetCommonWork();
			// Returns false until the common work and its map exist, which keeps the task pending
			// and retried on the next frame.
			if (work == null || work.Map == null) { return false; }
			
			m_isFinished = true;
			InitializeFinished();
			return true;
		}
	}
}
