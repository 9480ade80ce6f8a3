/*
 * Switch that turns on once no unit of any configured class remains. StartCheck queues
 * Task_Initialize, and Update runs only that task until its slot empties. The task waits for
 * CommonWork and its Map, then queues Task_Switch when params exist. Update runs Task_Switch while
 * not paused, and it sets the switch once CheckUnit finds none of the classes alive.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Bom
{
	public class UnitDestroySwitch : Switch
	{
		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			SYSTEM,

			MAX_NUM
		};

		public enum CONDITION
		{
			EQUAL = 0,		// 完全に消滅
			APPER,			// 出現
			LOWER,			// 低下
		};

		[SerializeField]
		private Param[] m_paramList = null;		// パラメータ

		[Serializable]
		private class Param
		{
			public GameUnit unit = null;		// ユニット
		}

		private struct UnitInfo
		{
			public BomType.UNIT_TYPE	type;
			public int instanceHash;		

			public UnitInfo(Param param)
			{
				type = param.unit.GetUnitType();
				instanceHash = param.unit.GetHashCode();
			}
		};


		
		private UnitInfo[] m_unitInfoList = null;		// ユニットの有無などを調べるやつ

		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		protected override void Start()
		{
	
			base.Start();

			// Records each param's unit type and hash. Start throws if m_paramList is null.
			m_unitInfoList = new UnitInfo[m_paramList.Length];
			for (int i = m_paramList.Length, j = 0; j < i; j++)
			{
				m_unitInfoList[j] = new UnitInfo(m_paramList[j]);
			}
		}

		protected override void Update()
		{
			base.Update();

			// Initialization runs before the pause check, so it proceeds even while paused.
			if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}

			if (IsPause())
			{
				return;
			}

			for (int i = (int)TASK_TYPE.MAX_NUM, j = (int)TASK_TYPE.SYSTEM; j < i; j++)
			{
				m_taskManager.Execute(j, true);
			}
		}

		public override void StartCheck()
		{
			// While any task is queued in any slot, further calls do nothing.
			if (!m_taskManager.IsEmpty())
			{
				// 実行中
				return;
			}
			base.StartCheck();
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}

		/// <summary>
		/// Looks up the units of each param's unit type and compares exact runtime classes. A
		/// single live match returns false at once; an empty param list returns true.
		/// </summary>
		protected bool CheckUnit()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Param[] paramList = m_paramList;
			foreach (Param param in paramList)
			{

				// ユニットを調べる
				IList<GameUnit> list = commonWork.UnitContainer.GetTypeList(param.unit.GetUnitType());
				foreach (var unit in list)
				{
					if (unit.GetType() == param.unit.GetType())
					{
						// あつたー!!!
						return false;
					}
				}
			}
			return true;
		}
		
		private	bool Task_Initialize(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			System.Object tParam
			)
		{
			if (IsInitialized()) {
				return true;
			}

			CommonWork work = BomGameEngine.GetCommonWork();

			// Returning false here means the task waits for the map to exist.
			if (work == null || work.Map == null) {
				return false;
			}
			
			if (m_paramList != null && 0 < m_paramList.Length)
			{
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Switch);
			}
			
			InitializeFinished();
			return true;
		}



		private	bool Task_Switch(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			System.Object tParam
			)
		{
			if (!CheckUnit()) {
				return false;
			}
			SetSwitch(true);
			return true;
		}
	}
}
