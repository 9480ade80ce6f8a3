/*
 * Runs the boot sequence as one SYSTEM queue of steps in a task manager, which OnUpdate advances
 * every frame. OnInitialize queues three steps in order: wait for the sound engine to stop
 * loading, wait one second, then switch the sequence manager to LogoSequence. Each step is a
 * TaskManager.Task that returns false while it must keep waiting and true when it is done, which
 * lets the next step run.
 */
#define SEQUENCE_UNIT //多重起動禁止機能の有効化

using LORBERIA;
using UnityEngine;

namespace Bom
{
	// ==============================================================================
	//!	ブートシーケンス
	/*!
	 *
	 */
	// ==============================================================================
	public class BootSequence : BomSequenceBase
	{
		//! タスク識別定数
		enum TASK_TYPE
		{
			SYSTEM = 0,
			/// <summary>
			/// Counts the task types and bounds the loop in OnUpdate; with only SYSTEM defined it
			/// is 1.
			/// </summary>
			MAX_NUM,	// 管理タスク数
		}

		// ---------------------------------------------------------- variable

		//! タスクマネージャ
		private TaskManager				m_taskManager = new TaskManager();



		// ---------------------------------------------------------- function

		//======================================================================
		// public

		// --------------------------------------------------
		//! コンストラクタ
		/*!
		 * デフォルトコンストラクタです。
		 *
		 * @param[in] なし
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public BootSequence() : base()
		{

		}

		public BootSequence(object tParam) : base(tParam)
		{

		}



		// --------------------------------------------------
		//! 初期化関数
		/*!
		 * シーケンスの初期化時、呼ばれます。
		 *
		 * @param[in] tPreSeq 前方のシーケンス
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public override void OnInitialize(Sequence tPreSeq)
		{
			// Passed as the parameter of Task_Wait, so the switch to the logo sequence comes one
			// second after sound loading ends.
			const float FADE_IN_TIME = 1.0f;

			// タスクを登録
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_SoundInitWait));
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Wait), FADE_IN_TIME);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_NextSequence));
		}



		// --------------------------------------------------
		//! 更新関数
		/*!
		 * オーバーライドして下さい。
		 *
		 * @param[in] なし
		 *
		 * @return なし
		 */
		// --------------------------------------------------
		public override void OnUpdate()
		{
			// タスクを実行
			for (int typeIndex = 0, maxType_ = (int)TASK_TYPE.MAX_NUM ; typeIndex < maxType_ ; ++typeIndex) {
				// A task returning false stays current, so a waiting step such as
				// Task_SoundInitWait is called again on later frames.
				m_taskManager.Execute(typeIndex);
			}
		}

		//---------------------------------------------------------------------------
		/*!
			サウンド初期化完了待ち
		*/
		//---------------------------------------------------------------------------
		private bool Task_SoundInitWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			if (soundEngine.IsLoading() == true)
			{
				// Still loading, so this step stays pending and the wait and sequence change
				// queued after it do not run yet.
				return false;
			}
			return true;
		}

		//---------------------------------------------------------------------------
		/*!
			初回SEの読み込み開始
		*/
		//---------------------------------------------------------------------------
		private bool Task_LoadSound(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			// Starts loading sound resources from the SOUND asset bundle without waiting, so the
			// step ends on its first call.
			soundEngine.LoadSoundResource(BomType.ASSET_BUNDLES.SOUND, null, null, BomType.SOUND_INFO.XML_NAME_DL);
			return true;
		}

		//! ロゴシーケンスへ
		private bool Task_NextSequence(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Hands control to the sequence manager; returning true ends the last queued step.
			BomGameEngine.GetInstance().GetSequenceManager().Change(new LogoSequence());
			return true;
		}
	}
}
