/*
 * Restarts a battle right away. On initialize it unloads the current level, clears the play data
 * and marks it as a quick retry. It then queues a 1-second wait and a loading task in category 0,
 * the only category OnUpdate runs. The loading task starts either a dummy battle or a COM battle
 * with the current level's battle parameter, chosen by the bool passed to the constructor.
 */
using LORBERIA;
using UnityEngine;
using USnd;

namespace Bom
{
	public class QuickRetryGameSequence : BomBattleSequenceBase
	{
		private enum TASK_TYPE
		{
			SYSTEM,
			MAX_NUM
		}

		private bool m_dummyBattle;

		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		public QuickRetryGameSequence()
			: base(null)
		{
		}

		public QuickRetryGameSequence(object tParam)
			: base(tParam)
		{
			// A non-null parameter must be a boxed bool; the unboxing cast throws for any other
			// type. Null leaves m_dummyBattle false.
			if (tParam != null)
			{
				m_dummyBattle = (bool)tParam;
			}
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			LevelPlayer levelPlayer = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
			levelPlayer.Unload();
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			playData.Clear(false);
			playData.isQuickRetry = true;
			// Task_Wait runs before Task_GotoLoading in the same category, so loading starts only
			// after the wait.
			m_taskManager.Add(0, Task_Wait, 1f);
			m_taskManager.Add(0, Task_GotoLoading);
		}

		public override void OnUpdate()
		{
			int num = 1;
			for (int i = 0; i < num; i++)
			{
				m_taskManager.Execute(i, true);
			}
		}

		public override void OnFixedUpdate()
		{
		}

		public override void OnParallelUpdate()
		{
		}

		public override void OnGUI()
		{
		}

		public override void OnParallelOnGUI()
		{
		}

		public override void OnTerminate()
		{
		}

		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);
		}

		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn(tChildSeq);
		}

		public override void OnEscape()
		{
		}

		private bool Task_GotoLoading(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BattleParameter nowLevelParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			// Both paths receive the battle parameter of the level that was current when the retry
			// started.
			if (m_dummyBattle)
			{
				StartDummyBattle(nowLevelParameter);
			}
			else
			{
				StartComBattle(nowLevelParameter);
			}
			return true;
		}
	}
}
