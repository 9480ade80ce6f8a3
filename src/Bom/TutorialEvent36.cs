/*
 * Runs a short kick tutorial as task queues executed each frame. An initialization task waits for
 * the map, player, controller, UI and game start, then queues Step1, a cleanup task and Step2 on
 * the STEP queue. Step1 shows balloons over the kick items and waits until their count changes.
 * Step2 waits for the player to kick one of three live bombs, or for the live bomb count to differ
 * from three. Stages with an id above 100 destroy this event's unit object at start instead.
 */
namespace Bom
{
	/// <summary>
	/// チュートリアルイベント36：キック.
	/// </summary>
	public class TutorialEvent36 : TutorialEvent
	{
		/// <summary>
		/// タスクタイプ.
		/// </summary>
		private enum TASK_TYPE
		{
			/// <summary>
			/// DEAD_CHECK sits before STEP here, so each frame the death queue runs before the
			/// story steps.
			/// </summary>
			INITIALIZE = 0,
			DEAD_CHECK,
			STEP,
			MAX_NUM
		}

		/// <summary>
		/// Both fields are set by Task_Initialize and read by the story steps.
		/// </summary>
		private Player m_player;						// プレイヤー.
		private UnitContainer m_unitContainer;			// ユニットコンテナ.

		// タスクマネージャ.
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(
			10,
			50,
			1000
		);


		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public TutorialEvent36()
		{
		}

		/// <summary>
		/// イベント開始時の処理.
		/// </summary>
		protected override void OnEventStart()
		{
			// 追加ステージの場合は削除する.
			BattleParameter param = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			if(param != null)
			{
				if(param.stageData != null)
				{
					// Example: stageId 101 destroys the object and queues nothing. An id of 100 or
					// lower, or a null parameter or stageData, starts the initialization task.
					if(100 < param.stageData.stageId)
					{
						DestroyUnitGameObject();
						return;
					}
				}
			}

			// 初期処理タスクを開始.
			m_taskManager.Add(
				(int)(TASK_TYPE.INITIALIZE),
				Task_Initialize
			);
		}

		/// <summary>
		/// フレーム更新処理.
		/// </summary>
		protected override void OnEventUpdate()
		{
			// 初期化が完了するまで、通常処理を無視.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				/****************************************/
				// 初期化タスク実行.
				/****************************************/
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				// Returning here keeps the story steps from running until Task_Initialize returns
				// true and the INITIALIZE queue is empty.
				return;
			}

			if(IsPause())
			{
				// ポーズ中.
				return;
			}

			// 通常タスク実行.
			int num = (int)TASK_TYPE.MAX_NUM;
			// Loops over DEAD_CHECK and STEP, skipping the INITIALIZE queue handled above.
			for(int i = (int)TASK_TYPE.INITIALIZE + 1 ; i < num ; i++)
			{
				// タスクを実行.
				m_taskManager.Execute(i);
			}
		}

		/// <summary>
		/// イベント初期化処理.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_Initialize(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			// 初期化完了チェック.
			if(IsInitialized())
			{
				// 初期化が完了していた.
				return true;
			}

			// チュートリアルスクリプトに必要なオブジェクトチェック.
			CommonWork common = BomGameEngine.GetCommonWork();
			// Any missing object, or an inactive player, keeps the task queued for a retry next
			// frame.
			if(common == null
					|| common.Map == null
					|| common.Player == null
					|| !common.Player.gameObject.activeSelf
					|| common.BomController == null
					)
			{
				// チュートリアルスクリプトの実行に必要なオブジェクトが準備されていない.
				// 初期化処理は、このまま各済みを続ける.
				return false;
			}

			// コントローラに必要な情報がセットされているかチェック.
			if(BomGameEngine.GetInstance().GetUIController() == null
					|| BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock() == null
					)
			{
				// コントローラの表示に必要な情報がまだ生成されていない.
				// 初期化処理は、このまま各済みを続ける.
				return false;
			}

			// ゲーム開始チェック.
			if(!common.PlayData.isGameStart)
			{
				// ゲーム開始操作がまだされていない.
				// 初期化処理は、このまま各済みを続ける.
				return false;
			}

			// Only stored after every readiness check above has passed.
			m_player = common.Player;
			m_unitContainer = common.UnitContainer;

			/************************************************/
			// ストーリ.
			/************************************************/
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step1
			);
			// Clears targets, the message and all balloons between Step1 and Step2 in a single
			// frame.
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_DeleteMessageAndTarget
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step2
			);

			// Marks initialization as done, so a later run of this task returns true at once.
			InitializeFinished();

			return true;
		}

		/// <summary>
		/// タスク: ウエイト.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_Wait(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			// tParam must be a boxed float giving seconds. With null the wait is zero and the task
			// finishes on its first run.
			float time = 0.0f;
			if(tParam != null)
			{
				time = (float)tParam;
			}

			if(fExecSec < time)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// タスク: ウエイト.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_DeadWait(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if(commonWork.Player == null)
			{
				return false;
			}

			// Holds its queue while the player is still dead.
			if(m_player.IsDead())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// タスク: ターゲットとメッセージの削除.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_DeleteMessageAndTarget(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			// Completes on its first run, adding no delay between steps.
			DeleteTarget(null);
			DeleteMessage();
			DeletePopMessageAll();

			return true;
		}

		/// <summary>
		/// タスク: 入力可否の変更.
		/// </summary>
		/// <param name="tThis"></param>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tParam"></param>
		/// <returns></returns>
		private bool Task_ChangeControllerEnable(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			// Defaults to enabling input. A non-null tParam must be a boxed bool.
			bool enable = true;
			if(tParam != null)
			{
				enable = (bool)tParam;
			}

			BomGameEngine.GetInstance().SetInputEnable(enable);

			return true;
		}

		/// <summary>
		/// タスク: ストーリ0.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step0(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{

			// Completes immediately without doing anything.
			return true;
		}

		/// <summary>
		/// タスク: ストーリ1.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step1(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if(commonWork.Player == null)
			{
				return false;
			}

			// The kick items are read on every run so the current count can be compared with the
			// first run's.
			System.Collections.Generic.IList<GameUnit> list = m_unitContainer.GetTypeListFilter<KickItem>(BomType.UNIT_TYPE.ITEM);

			string key = "lang:tutorial.36_1";
			if(nExecNum == 1)
			{
				// 演出設定.
				foreach (GameUnit unit in list)
				{
					SetPopMessage(key, unit.GetCellPosition(), 0);
				}

				// Example: 2 kick items store 2. The step waits while 2 remain and finishes on the
				// run where the count differs.
				m_taskManager.SetLocalData(tThis, list.Count);
				return false;
			}

			// ゲーム本編のステージで、アイテム破壊時(アニメーション開始時）に、吹き出し変更.
			foreach(Item item in list)
			{
				// Any item playing its destroy animation replaces every balloon with a fixed
				// literal balloon at that item's cell.
				if(!item.IsDestroyAnimation())
				{
					continue;
				}// アニメーションしていないものは無視

				DeletePopMessageAll();
				SetPopMessage("ぎゃああ", item.GetCellPosition(), 0);
			}

			// 演出設定ここまで.
			int value = (int)(m_taskManager.GetLocalData(tThis));
			if(value == list.Count)
			{
				return false;
			}

			// Clears the balloons before finishing, so Step2 starts with none.
			DeletePopMessageAll();

			return true;
		}

		/// <summary>
		/// タスク: ストーリ2.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step2(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if(commonWork.Player == null)
			{
				return false;
			}

			// Without equipKick the step finishes at once, on whichever run sees it.
			if(!commonWork.Player.GetStatusData().equipKick)
			{
				// キックアイテムを装備していない場合、終了.
				return true;
			}

			// 配置したい爆弾群取得.
			System.Collections.Generic.IList<GameUnit> bombList = m_unitContainer.GetTypeList(
				BomType.UNIT_TYPE.BOMB
			);

			// メッセージ生成.
			string key = "lang:tutorial.36_2";
			if(nExecNum == 1)
			{
				// 使い方説明.
				SetPopMessage(
					key,
					commonWork.Map.GetCellCenterWorldPos(new MapCell.Position(7, 4)),
					0
				);

				return false;
			}
			else
			{
				// 爆弾を置いているかカウント.
				int count = 0;
				// Counts the bombs that are neither waiting to explode nor exploding.
				foreach(Bomb bomb in bombList)
				{
					// 爆発済みの物はスルー.
					if(bomb.IsExplosionWait() || bomb.IsExplosion())
					{
						// 処理しない.
						continue;
					}

					++count;
				}

				// 全部の爆弾を置いた.
				if(count != 3)
				{
					// Any live count other than 3 ends the step. With 2 live bombs, or none, it
					// finishes here.
					DeletePopMessageAll();
					return true;
				}

				// 蹴ったかチェック.
				foreach(Bomb bomb in bombList)
				{
					// With exactly 3 live bombs, the step finishes on the first bomb found kicked;
					// otherwise it keeps waiting.
					if(!bomb.IsKick())
					{
						continue;
					}
					DeletePopMessageAll();
					return true;
				}

				return false;
			}
		}
	}
}
