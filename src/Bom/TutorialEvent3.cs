/*
 * Drives a scripted tutorial stage as task queues run each frame. An INITIALIZE task waits until
 * the map, player, controller, UI and game start are ready, then fills the STEP queue with story
 * steps and sets up two watcher queues for death and time-out. A task that returns false stays
 * queued for another frame, and one that returns true lets the next task in its queue run;
 * nExecNum 1 marks a task's first run, used for setup. The watchers insert recovery tasks at the
 * front of STEP, and those tasks re-queue the watchers when they finish.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// チュートリアル: タートル戦
	/// </summary>
	public class TutorialEvent3 : TutorialEvent
	{
		/// <summary>
		/// Queue indices for the task manager. OnEventUpdate runs the queues from STEP up to, but
		/// not including, MAX_NUM in this order, so story steps run before the death and time-out
		/// checks each frame.
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			STEP,
			DEAD_CHECK,
			TIMEOVER_CHECK,
			MAX_NUM
		}

		/// <summary>
		/// Both fields are set in Task_Initialize once the common work is ready, and later tasks
		/// read them without their own null checks.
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
		public TutorialEvent3()
		{
		}

		/// <summary>
		/// イベント開始直後処理.
		/// </summary>
		protected override void OnEventStart()
		{
			// Only the initialization task is queued here. The story and watcher tasks are added
			// by Task_Initialize once the scene is ready.
			m_taskManager.Add(
				(int)TASK_TYPE.INITIALIZE,
				Task_Initialize
			);
		}

		/// <summary>
		/// チュートリアルイベント処理.
		/// </summary>
		protected override void OnEventUpdate()
		{
			base.OnEventUpdate();

			// 初期化が完了するまで、通常処理を無視.
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
			{
				/****************************************/
				// 初期化タスク実行.
				/****************************************/
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				// Returning here keeps the story and watchers from running until Task_Initialize
				// returns true and the INITIALIZE queue is empty.
				return;
			}

			// While paused, none of the story or watcher queues runs this frame. The
			// initialization queue above is not affected by the pause.
			if(IsPause())
			{
				// ポーズ中.
				return;
			}

			// 通常タスク実行.
			int num = (int)TASK_TYPE.MAX_NUM;
			// Runs STEP, DEAD_CHECK and TIMEOVER_CHECK in enum order. A recovery task that a
			// watcher inserts into STEP is therefore first executed on the following frame.
			for(int i = (int)TASK_TYPE.STEP ; i < num ; i++)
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
			// Any missing object, or an inactive player, keeps this task queued so the same checks
			// repeat next frame.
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

			// The task completes from here on, so every prerequisite above has been confirmed
			// before the fields are stored.
			m_player = common.Player;
			m_unitContainer = common.UnitContainer;

			// Input stays off until the ChangeControllerEnable task queued right after Step0 turns
			// it back on.
			BomGameEngine.GetInstance().SetInputEnable(false);

			/************************************************/
			// 常時稼動処理（死亡チェックなど）
			/************************************************/
			m_taskManager.Add(
				(int)(TASK_TYPE.DEAD_CHECK),
				Task_DeadCheck
			);
			// When a check fires it finishes and removes itself; the recovery task it inserts
			// re-adds the check afterwards.
			m_taskManager.Add(
				(int)(TASK_TYPE.TIMEOVER_CHECK),
				Task_TimeOverCheck
			);

			/************************************************/
			// ストーリ.
			/************************************************/
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step0
			);
			// The ternary always yields true, so this task re-enables the input disabled above
			// once Step0 has shown the player.
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_ChangeControllerEnable ,
				(TASK_TYPE.STEP != TASK_TYPE.STEP)? false : true
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step1
			);
			// Each story step is followed by a cleanup task that drops targets, the message and
			// all pop messages, so the next step starts without the previous step's balloons.
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_DeleteMessageAndTarget
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step2
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_DeleteMessageAndTarget
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step3
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_DeleteMessageAndTarget
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step4
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_DeleteMessageAndTarget
			);
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_Step5
			);
			// GameClear comes last and only runs after Step5 has finished its clear message.
			m_taskManager.Add(
				(int)(TASK_TYPE.STEP),
				Task_GameClear
			);

			// Marks initialization as done, so a later run of this task returns true at once
			// through IsInitialized.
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
			// tParam is the wait in seconds and must be a boxed float for the unbox to work. With
			// null the wait is zero and the task finishes on its first run. Example: 1.5f keeps
			// returning false while fExecSec is below 1.5 and finishes once it reaches 1.5.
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
			// Holds its queue while the player is still dead. Task_DeadContinue queues it ahead of
			// a new Task_DeadCheck so the same death is not detected twice.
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
			// Completes on its first run, so it adds no frame delay between two story steps.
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
			// Defaults to enabling input when no parameter is given. A non-null tParam must be a
			// boxed bool.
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
			// プレイヤーをアクティブ化.
			Player player = BomGameEngine.GetCommonWork().Player;
			// Shows the player object and its graphics when a player exists. The task completes on
			// its first run either way, even when there is no player.
			if(player != null)
			{
				if(!player.gameObject.activeSelf)
				{
					player.gameObject.SetActive(true);
				}
				player.SetGraphicsEnable(true);
			}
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

			// The list is counted on every run; the first run's count is the baseline that later
			// runs compare against.
			System.Collections.Generic.IList<GameUnit> list = m_unitContainer.GetTypeListFilter<SoftBlock>(
				BomType.UNIT_TYPE.BLOCK
			);

			int num = list.Count;

			string key = "lang:tutorial.3_1";
			if(nExecNum == 1)
			{
				// Two balloons at fixed cells, with keys 1 and 2. The cleanup task that follows
				// this step removes them.
				SetPopMessage(key, new MapCell.Position(6, 1), 1);
				SetPopMessage(key, new MapCell.Position(6, 3), 2);

				m_taskManager.SetLocalData(tThis, num);
				return false;
			}
			else
			{
				// Example: 8 soft blocks at the start store 8. The step waits while the count
				// stays 8 and finishes on the frame it differs, such as 7.
				int value = (int)m_taskManager.GetLocalData(tThis);
				if(value == num)
				{
					return false;
				}

				return true;
			}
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

			// Balloon keys are the items' hash codes, so each item gets at most one balloon and
			// each balloon can be matched back to its item.
			string key = "lang:tutorial.3_2";
			// The first run only spends a frame. Later runs finish as soon as at least one
			// BarrierItem exists; until then they keep the item balloons in sync.
			if(nExecNum == 1)
			{
				return false;
			}
			else
			{
				// バリアアイテムが０個か.
				System.Collections.Generic.IList<GameUnit> list = m_unitContainer.GetTypeListFilter<BarrierItem>(
					BomType.UNIT_TYPE.ITEM
				);

				// バリアアイテムが０個か.
				if(list.Count == 0)
				{
					// アイテム群取得.
					System.Collections.Generic.IList<GameUnit> itemList = m_unitContainer.GetTypeList(
						BomType.UNIT_TYPE.ITEM
					);

					// アイテム数分作成.
					foreach(Item item in itemList)
					{
						// キー値生成.
						int hashCode = item.GetHashCode();

						// 作成されていなかった場合.
						if(!IsPopMessageKeys(hashCode))
						{
							// 吹き出しメッセージを作成します.
							SetPopMessage(
								key,
								item.GetCorePosition(),
								hashCode
							);
						}
					}

					// 削除チェック.
					System.Collections.Generic.List<int> checkHashCodes = GetPopMessageKeys();

					// Removes balloons whose key matches no current item. hasItem stays true only
					// when no item in itemList has that hash code.
					foreach(int checkHashCode in checkHashCodes)
					{
						bool hasItem = true;	// 持っているか.

						// 生成されている情報でループ.
						foreach(Item item in itemList)
						{
							// キーが違ったら次.
							if(item.GetHashCode() != checkHashCode)
							{
								continue;
							}

							// 持っている.
							hasItem = false;
							break;
						}

						// 持っていない.
						if(hasItem)
						{
							DeletePopMessage(checkHashCode);
							continue;
						}
					}

					// アイテムが残っているので、もうちょっと操作を促す.
					return false;
				}

				// 完了.
				return true;
			}
		}

		/// <summary>
		/// タスク: ストーリ3.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step3(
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

			// The first run places one balloon at cell (13, 4) with key 0. Later runs finish once
			// no BarrierItem is left in the ITEM list.
			if(nExecNum == 1)
			{
				// 新アイテム情報の操作を促す.
				SetPopMessage(
					"lang:tutorial.3_3",
					new MapCell.Position(13 , 4),
					0
				);

				return false;
			}
			else
			{
				// バリアアイテムが０個か.
				System.Collections.Generic.IList<GameUnit> list = m_unitContainer.GetTypeListFilter<BarrierItem>(
					BomType.UNIT_TYPE.ITEM
				);
				// バリアアイテムが０個か.
				if(list.Count == 0)
				{
					// 完了.
					return true;
				}

				// アイテムが残っているので、もうちょっと操作を促す.
				return false;
			}
		}

		/// <summary>
		/// タスク: ストーリ4.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step4(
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

			// While the player has a barrier equipped, a balloon follows the player. Without one,
			// every balloon is removed on each run.
			if(commonWork.Player.GetStatusData().equipBarrier)
			{
				// プレイヤー吹き出しメッセージ.
				string key = "lang:tutorial.3_4";
				// The offset comes from the base class and places the balloon relative to the
				// player's core position.
				Vector3 playerVec = commonWork.Player.GetCorePosition() + PLAYER_POP_MSG_VECTOR;
				// The first run with a barrier returns before the enemy check, so the balloon is
				// created before any completion test.
				if(nExecNum == 1)
				{
					// 使い方ヘルプ説明.
					SetPopMessage(
						key,
						playerVec,
						0
					);

					// ポップメッセージが変更されないよう.
					// 処理終了.
					return false;
				}
				else
				{
					// プレイヤー追従.
					UpdatePopMessagePosition(
						key,
						playerVec,
						0
					);
				}
			}
			else
			{
				DeletePopMessageAll();
			}

			// 敵群取得.
			System.Collections.Generic.IList<GameUnit> list = m_unitContainer.GetTypeList(
				BomType.UNIT_TYPE.ENEMY
			);

			// The step finishes only when the ENEMY list is empty. Any living enemy keeps it
			// waiting, and a list holding only dead enemies falls through to the final false.
			if(0 < list.Count)
			{
				// 敵0チェック.
				bool empty = true;
				foreach(Enemy enemy in list)
				{
					// 死んでいたらスルー.
					if(enemy.IsDead())
					{
						continue;
					}

					// 生きている.
					empty = false;
					break;
				}

				// 生きている敵が居る.
				if(!empty)
				{
					// 次ストーリー移行不可.
					return false;
				}
			}
			else
			{
				// 敵0チェック.
				return true;
			}

			return false;
		}

		/// <summary>
		/// タスク: ストーリ5.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Step5(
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

			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType battlePopType = BomUIController.BattlePopType.StageClear;
			// The first run starts the clear sequence, stops the timer, and sets the end pause and
			// isGameEnd. Later runs wait for the StageClear pop and the message to end, then for
			// the message deletion.
			if(nExecNum == 1)
			{
				// ステージクリアー決めゼリフ.
				StartGameClear("lang:tutorial.3_clear");
				commonWork.GameTimer.StopTimer();

				// ゲーム終了ポーズ.
				SetGameEndPause(true);

				// ゲーム終了.
				commonWork.PlayData.isGameEnd = true;

				return false;
			}
			else if(
					uiController.IsStartBattlePop(battlePopType)
					|| !IsMessageEnd()
				)
			{
				// まだメッセージ再生中.
				return false;
			}
			else
			{
				// タグメッセージの削除を通知.
				// ※全メッセージが削除完了すると見ておく.
				DeleteMessage();

				// While IsMessageDeleteEnd returns true the step keeps returning false. It
				// finishes on the first frame that call returns false.
				if(IsMessageDeleteEnd())
				{
					// 削除中.
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// タスク: ゲームクリア.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_GameClear(
			LORBERIA.TaskManager.ID tThis,
			int nExecNum,
			float fExecSec,
			object tParam
		)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			// ゲームクリア祝福アイテム.
			System.Collections.Generic.IList<GameUnit> itemList = commonWork.UnitContainer.GetTypeListFilter<CoinItem>(
				BomType.UNIT_TYPE.ITEM
			);

			// Waits while any CoinItem remains in the ITEM list. GotoGameClear is called once, on
			// the run that finds none.
			if(0 < itemList.Count)
			{
				// 祝福中.
				return false;
			}

			GotoGameClear();

			return true;
		}

		/// <summary>
		/// プレイヤー死亡チェック.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_DeadCheck(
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

			// Stays queued while the player is alive, so it is polled on every unpaused frame.
			if(!m_player.IsDead())
			{
				return false;
			}

			// No recovery is inserted while Task_Dead is in the STEP queue; the check keeps
			// waiting.
			if(m_taskManager.IsTaskType((int)(TASK_TYPE.STEP) , Task_Dead))
			{
				return false;
			}

			// Inserted at index 0 so the recovery runs before the current story step. That step
			// stays queued and resumes once the recovery finishes. Returning true removes this
			// check until Task_DeadContinue re-adds it.
			m_taskManager.Insert(
				(int)(TASK_TYPE.STEP),
				0,
				Task_DeadContinue
			);

			return true;
		}

		/// <summary>
		/// タスク: プレイヤー死亡復活チェック.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_DeadContinue(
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

			// The first run saves the tag of the message on screen in local data. It then replaces
			// that message with a death message chosen by the cause unit type: ENEMY, EXPLOSION,
			// or anything else.
			if(nExecNum == 1)
			{
				// 現在表示中のメッセージのタグを保存.
				m_taskManager.SetLocalData(tThis, GetMessageTag());

				// メッセージ切り替え.
				DeleteMessage();

				// プレイヤーチェック.
				if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY)
				{
					// 敵
					SetMessage("lang:tutorial.dead_enemy" , BomUIController.MessageType.Long, true);
				}
				else if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION)
				{
					// 爆発
					SetMessage("lang:tutorial.dead_explosion" , BomUIController.MessageType.Long, true);
				}
				else
				{
					// 不明
					SetMessage("lang:tutorial.dead" , BomUIController.MessageType.Long, true);
				}

				return false;
			}
			else if(!IsMessageEnd())
			{
				return false;
			}


			// 復活チェック.
			DeleteMessage();
			// Waits while IsMessageDeleteEnd returns true before reviving the player.
			if(IsMessageDeleteEnd())
			{
				return false;
			}// 消されていない

			// プレイヤー復活.
			m_player.Control(
				(int)(Player.CONTROL_TYPE.RESERVE_DEAD_CANCEL),
				null
			);

			// バリアアイテム追加.
			m_player.SetItem(
				BomType.ITEM_TYPE.BARRIER,
				new Item.Param(3.0f, 1),
				false,
				new Item.NetInfo()
			);

			// Restarts the current BGM after the player has been revived and given a barrier item.
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();

			// 元のメッセージ表示.
			string next = (string)m_taskManager.GetLocalData(tThis);
			// An empty saved tag restores nothing. Otherwise the message shown before the death is
			// set again.
			if(!next.Equals(string.Empty))
			{
				DeleteMessage();
				SetMessage(next , false);
			}

			// 死亡復帰チェックを追加.
			m_taskManager.Add(
				(int)(TASK_TYPE.DEAD_CHECK),
				Task_DeadWait
			);

			// DeadWait goes first so the new DeadCheck only starts polling once the player is no
			// longer dead. Without it, the check could see the same death again.
			m_taskManager.Add(
				(int)(TASK_TYPE.DEAD_CHECK),
				Task_DeadCheck
			);

			return true;
		}


		/// <summary>
		/// タスク: タイムオーバーチェック.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_TimeOverCheck(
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

			// すでにタイムアップチェック済み.
			if(m_taskManager.IsTaskType((int)(TASK_TYPE.STEP) , Task_TimeOver))
			{
				// No time-out handling happens while Task_TimeOver is in the STEP queue or while
				// the player has won; the check stays queued.
				return false;
			}

			// プレイヤー勝利.
			if(commonWork.Player.IsWin())
			{
				return false;
			}

			// 警告メッセージ.
			string key = "lang:tutorial.hurry";

			// タイムオーバー警告チェック.
			if(commonWork.GameTimer.GetRemainingTime() < 30.0f && m_taskManager.GetLocalData(tThis) == null)
			{
				// 警告吹き出し表示.
				LORBERIA.UIComponent uiTime = BomGameEngine.GetCommonWork().GameUI.GetReference<LORBERIA.UIComponent>("Time");
				// Local data is null until the tag is saved below, which gates the warning. The
				// balloon sits 0.4 units above the Time UI element's position.
				if(uiTime != null)
				{
					Vector3 vector = uiTime.GetRectTransform().position;
					SetPopMessage(
						key,
						new Vector3(vector.x, vector.y + 0.4f, vector.z),
						0
					);
				}

				// 現在表示中のメッセージのタグを保存.
				m_taskManager.SetLocalData(tThis, GetMessageTag());
				// The current message is saved so it can be restored after a time-out, then
				// removed while the warning shows.
				DeleteMessage();
			}

			// タイムオーバーチェック.
			if(!commonWork.GameTimer.IsTimeLimit())
			{
				// Until the timer reaches its limit, the check only watches.
				return false;
			}

			// 保存していたメッセージタグ.
			string next = (string)m_taskManager.GetLocalData(tThis);

			// The saved tag travels as the parameter of Task_TimeOverContinue, which restores it.
			// The recovery runs ahead of the current story step.
			m_taskManager.Insert(
				(int)(TASK_TYPE.STEP),
				0,
				Task_TimeOverContinue,
				next
			);

			// ヒントタグ削除.
			DeletePopMessage(key);
			
			// Returning true removes this check; Task_TimeOverContinue queues a new one.
			return true;
		}

		/// <summary>
		/// タスク: タイムオーバー復帰チェック.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_TimeOverContinue(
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

			// プレイヤー勝利.
			if(commonWork.Player.IsWin())
			{
				// If the player has won, the task keeps waiting without touching the timer.
				return false;
			}

			// The first run pauses the player, hides the message character and shows the time-over
			// message. Later runs wait for that message to end and be deleted.
			if(nExecNum == 1)
			{
				// タイムアップ中はプレイヤー停止中.
				commonWork.Player.SetPause(true);

				SetMessageChara(false);

				DeleteMessage();
				SetMessage("lang:tutorial.timeover" ,BomUIController.MessageType.Long, true);

				return false;
			}
			else if(!IsMessageEnd())
			{
				return false;
			}

			// 復活チェック.
		 	DeleteMessage();
			if(IsMessageDeleteEnd())
			{
				return false;
			}// 消されていない

			// tParam is the tag saved by Task_TimeOverCheck. A null or empty tag restores nothing.
			if(tParam != null)
			{
				string next = (string)tParam;
				if(!next.Equals(string.Empty))
				{
					DeleteMessage();
					SetMessage(next , false);
				}
			}

			// プレイヤー復活.
			commonWork.Player.SetPause(false);

			// タイムを元に戻す.
			commonWork.GameTimer.ResetTimer();

			// The player is unpaused and the timer reset before the check is re-queued, so the new
			// check starts from the reset timer.
			BomGameEngine.GetCommonWork().BgmPlayer.StartNowBGM();

			// 次のタイムアップチェックを追加.
			m_taskManager.Add(
				(int)(TASK_TYPE.TIMEOVER_CHECK),
				Task_TimeOverCheck
			);

			return true;
		}

		/// <summary>
		/// タスク: プレイヤー死亡.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_Dead(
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

			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType battlePopType = BomUIController.BattlePopType.GameOver;
			// The first run starts the GameOver battle pop, stops the BGM category and plays the
			// pop sound right away. The pop's callback saves the message tag and sets the death
			// message for the cause.
			if(nExecNum == 1)
			{
				SetMessageChara(false);

				// ゲームオーバー(PLバトルキャラ).
				uiController.StartBattlePop(
					battlePopType,
					() => {
						// 現在表示中のメッセージのタグを保存.
						m_taskManager.SetLocalData(tThis, GetMessageTag());

						// メッセージ切り替え.
						DeleteMessage();

						// プレイヤーチェック.
						if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.ENEMY)
						{
							// 敵
							SetMessage("lang:tutorial.dead_enemy" , BomUIController.MessageType.Long, true);
						}
						else if(m_player.GetCauseOfDethUnitType() == BomType.UNIT_TYPE.EXPLOSION)
						{
							// 爆発
							SetMessage("lang:tutorial.dead_explosion" , BomUIController.MessageType.Long, true);
						}
						else
						{
							// 不明
							SetMessage("lang:tutorial.dead" , BomUIController.MessageType.Long, true);
						}
					},
					0
				);

				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(
					USnd.USndDefine.Category.BGM,
					-1
				);

				// ゲームオーバー音.
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(
					battlePopType
				);

				return false;
			}
			else if(uiController.IsStartBattlePop(battlePopType)
				|| !IsMessageEnd()
			){
				// まだメッセージ再生中.
				return false;
			}
			else
			{
				// タグメッセージの削除を通知.
				// ※全メッセージが削除完了すると見ておく.
				DeleteMessage();

				if(IsMessageDeleteEnd())
				{
					// 削除中.
					return false;
				}
			}

			// All queues are cleared before leaving for game over, so no story or watcher task
			// runs again.
			m_taskManager.RemoveAll();

			GotoGameOver();

			return true;
		}

		/// <summary>
		/// タスク: プレイヤータイムアップ.
		/// </summary>
		/// <param name="nExecNum"></param>
		/// <param name="fExecSec"></param>
		/// <param name="tLocalData"></param>
		/// <returns></returns>
		private bool Task_TimeOver(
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

			// プレイヤー勝利.
			if(commonWork.Player.IsWin())
			{
				return false;
			}

			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			BomUIController.BattlePopType battlePopType = BomUIController.BattlePopType.TimeUp;
			// Follows the same flow as Task_Dead but with the TimeUp pop. Its callback shows the
			// time-over message and sends GAME_OVER to the player.
			if(nExecNum == 1)
			{
				SetMessageChara(false);

				// タイムアップ.
				uiController.StartBattlePop(
					battlePopType,
					() => {
						// メッセージ切り替え.
						DeleteMessage();
						SetMessage("lang:tutorial.timeover" ,BomUIController.MessageType.Long, true);

						// プレイヤー死亡.
						m_player.Control(
							(int)(Player.CONTROL_TYPE.GAME_OVER),
							null
						);
					},
					0
				);

				BomGameEngine.GetInstance().GetSoundEngine().StopCategory(
					USnd.USndDefine.Category.BGM,
					-1
				);

				// ゲームオーバー音.
				BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(
					battlePopType
				);

				return false;
			}
			else if(uiController.IsStartBattlePop(battlePopType)
				|| !IsMessageEnd()
			){
				// まだメッセージ再生中.
				return false;
			}
			else
			{
				// タグメッセージの削除を通知.
				// ※全メッセージが削除完了すると見ておく.
				DeleteMessage();

				if(IsMessageDeleteEnd())
				{
					// 削除中.
					return false;
				}
			}

			// Clears every queue, then leaves for game over once the messages are gone.
			m_taskManager.RemoveAll();

			GotoGameOver();

			return true;
		}
	}
}
