/*
 * Runs the loading screen between choosing a stage and starting GameSequence. OnInitialize reads
 * the error callback, classifies the next battle as an option game or a practice game, disconnects
 * any leftover network battle and queues an ordered chain of tasks on the SYSTEM priority, which
 * OnUpdate runs every frame. The tasks prepare PlayData, show the loading screen and tips, load
 * the level, preload prefabs, ask the server to begin the battle and check the loaded stage. Tasks
 * that run before Task_LevelLoad read the next level's BattleParameter, and later ones read the
 * current one. Failures leave through GotoLastSequence or through an error popup that returns to
 * the home screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Garvetra.Bom.Net.Battle;

namespace Bom
{
	/// <summary>
	/// ゲームのロード中のシーケンス.
	/// </summary>
	public class GameLoadingSequence : BomSequenceBase
	{
		/// <summary>
		/// 汎用的なパラメータ.
		/// </summary>
		public class Param
		{
			/// <summary>
			/// エラー時(強制退出)の処理.
			/// </summary>
			public System.Action<string> errorCallback;

		}

		/// <summary>
		/// ステージデータと対応するロードパス
		/// </summary>
		public class PoolInfo
		{
			/// <summary>
			/// ステージ番号.
			/// </summary>
			public int stageNumber;

			/// <summary>
			/// キャッシュするパス.
			/// </summary>
			public string path;

			/// <summary>
			/// キャッシュ数.
			/// </summary>
			public int num;
		}

		/// <summary>
		/// タスクの種類.
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM,
			/// <summary>
			/// Only SYSTEM lies below MAX_NUM, so OnUpdate drives a single priority.
			/// </summary>
			MAX_NUM,
		}

		/// <summary>
		/// エラー時(強制退出)の処理.
		/// </summary>
		private System.Action<string> m_errorCallback = null;

		/// <summary>
		/// ロードシーンのプレハブは有効にする.
		/// </summary>
		private bool m_isLoading;

		/// <summary>
		/// バトル開始のリクエスト中.
		/// </summary>
		private bool m_isRequesting;

		/// <summary>
		/// オプションゲーム.
		/// </summary>
		private bool m_isOptionGame;

		/// <summary>
		/// 練習試合.
		/// </summary>
		private bool m_isPracticeGame;

		/// <summary>
		/// ロード開始時のタイム.
		/// </summary>
		private float m_loadStartTime;

		/// <summary>
		/// タスクマネージャー.
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public GameLoadingSequence():base()
		{
			// 処理なし.
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ.</param>
		public GameLoadingSequence(System.Object tParam) :
			base( tParam )
		{
			// 処理なし.
		}

		/// <summary>
		/// シーケンスの開始時に呼ばれます.
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス.</param>
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			// Param is optional; without it m_errorCallback stays null and GotoLastSequence
			// reports nothing to the caller.
			Param param = GetParam() as Param;
			if(param != null)
			{
				m_errorCallback = param.errorCallback;
			}

			BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNextLevelParameter<BattleParameter>();
			if(battleParameter != null)
			{
				// sceneName OStage marks an option game, and sceneName Stage with a sceneId of
				// 10000 or more marks a practice game, so 10003 counts as practice and 9999 does
				// not. Without a BattleParameter, both flags are false.
				m_isOptionGame = (battleParameter.sceneName == "OStage");
				if(battleParameter.sceneName == "Stage" && battleParameter.sceneId >= 10000)
				{
					m_isPracticeGame = true;
				}
				else
				{
					m_isPracticeGame = false;
				}
			}
			else
			{
				m_isOptionGame = false;
				m_isPracticeGame = false;
			}

			// 次のステージのデータは消す.
			ClearStageData();

			// アプリケーションの例外処理を無効にする.
			BomGameEngine.GetInstance().DisableApplicationExceptionHandler();

			// ゲーム開始前は、広告非表示.
			AdManager.SetAllHidden();

			// 通信対戦接続中があれば、切断.
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (netBattleManager != null)
			{
				// メモ: 通常は戦闘終了時に切断しているが、仲裁エラー等で、
				// 切断されていない場合があるので、ここでキャッシュに保持している情報を破壊しないように注意が必要.
				netBattleManager.DisConnect(true);
			}

			// The start time is recorded before any task runs, so Task_WaitMin measures from the
			// start of the whole sequence, not from when it begins waiting. The tasks below are
			// queued in the order they are meant to run; for option games, preloading, the load
			// check and both battle-begin steps are left out.
			m_loadStartTime = Time.realtimeSinceStartup;

			// PlayDataの初期化.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_InitializePlayData);

			// ロード開始.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartLoading);

			// ステージ用のチップス.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LoadTips);

			// ステージ用のチップス.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_OpenTips);

			// レベルの読み込み.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LevelLoad);

			// レベルを読みこめたら、何フレームか待つ.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_WaitFrame, 60);

			// オプションゲームの場合は、プレロードをしない.
			if (!m_isOptionGame)
			{
				// プレロード.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_PreLoad);
			}

			// パラメータの設定.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ParameterSetting);

			// CG.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_GC);

			// オプションゲームの場合は、成功チェックをしない.
			if (!m_isOptionGame)
			{
				// 正常にロードが成功したか確認する.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CheckLoadSuccess);

				// com 開始をリクエスト.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RequestComBattleBegin);

				// com 開始後、準備したキャッシュのロードを開始する.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_PreLoadBattleBegin);
			}

			// Practice games keep the loading screen up until 3 seconds have passed since
			// m_loadStartTime; the 3f is handed to Task_WaitMin as its parameter, which casts it
			// back to float.
			if (m_isPracticeGame)
			{
				// 最低3秒はローディングを表示し続ける.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_WaitMin, 3f);
			}

			// タスクを次に進める.
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_NextSequence);
		}

		/// <summary>
		/// 毎フレーム呼ばれます.
		/// </summary>
		public override void OnUpdate()
		{
			// With MAX_NUM fixed at 1, this executes the SYSTEM priority once per frame.
			for (int j = (int)TASK_TYPE.MAX_NUM, priority = (int)TASK_TYPE.SYSTEM; priority < j; ++priority)
			{
				m_taskManager.Execute(priority);
			}
		}

		/// <summary>
		/// 並列処理での更新処理
		/// </summary>
		public override void OnParallelUpdate()
		{
			// 現在は何もしない
		}

		/// <summary>
		/// 描画処理.
		/// </summary>
		public override void OnGUI()
		{
			// 現在は何もしない.
		}

		/// <summary>
		/// 並列処理での描画処理
		/// </summary>
		public override void OnParallelOnGUI()
		{
			// 現在は何もしない
		}

		/// <summary>
		/// シーケンス終了時に呼ばれます.
		/// </summary>
		public override void OnTerminate()
		{
		}

		/// <summary>
		/// 自身がスタックされる際に呼ばれます.
		/// </summary>
		/// <param name="tChildSeq">次のシーケンス.</param>
		public override void OnSleep(LORBERIA.Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);
		}

		/// <summary>
		/// 子シーケンスが終了になる際に呼ばれます.
		/// </summary>
		/// <param name="tChildSeq">終了になる子シーケンス.</param>
		public override void OnReturn(LORBERIA.Sequence tChildSeq)
		{
			base.OnReturn(tChildSeq);
		}

		/// <summary>
		/// シーケンスにメッセージを送る.
		/// </summary>
		/// <param name="tMes">送りたいメッセージ.</param>
		public override void OnMessage(System.Object tMes)
		{
		}

		/// <summary>
		/// 端末の戻るボタンなどで抜ける処理をした時の振る舞い.
		/// </summary>
		public override void OnEscape()
		{
			// 何もしない. 重要.
		}

		/// <summary>
		/// ゲームシーケンスに遷移します.
		/// </summary>
		private void GotoGameSequence()
		{
			// Every game other than an option game starts GameSequence from an empty sequence
			// stack.
			BomGameEngine engine = BomGameEngine.GetInstance();

			// オプションゲームの場合は、キャラクター選択画面で使用してるデータを残しておく必要があるので、クリアしない.
			if (!m_isOptionGame)
			{
				// シーケンスを全削除.
				engine.GetSequenceManager().RemoveAll();
			}

			// ゲームへ.
			engine.GetSequenceManager().Change(new GameSequence());
		}

		/// <summary>
		/// 最後のシーケンスに戻ります。現在はホーム画面(通常プレイ)かステージ選択画面(練習モード).
		/// </summary>
		/// <param name="errorMessage">エラーメッセージ.</param>
		private void GotoLastSequence(string errorMessage = null)
		{
			// ロードのシーンを無効にする.
			m_isLoading = false;
			// m_isLoading is set to false first, which ends the loading screen that polls it
			// through the lambda given in Task_StartLoading.
			BomGameEngine engine = BomGameEngine.GetInstance();
			BomUIController uiController = engine.GetUIController();
			uiController.CloseTips();

			// Practice games show the error in a popup and go home once it closes. Other games
			// remove this sequence at once and pass the message to m_errorCallback, but only when
			// both the callback and a non-empty message exist.
			if (m_isPracticeGame)
			{
				PopupSequence.OpenErrorPopup(errorMessage, () =>
				{
					BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
					BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
				});
			}
			else
			{
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				if (m_errorCallback != null && !string.IsNullOrEmpty(errorMessage))
				{
					m_errorCallback(errorMessage);
				}
			}
		}

		/// <summary>
		/// 現在のステージデータを返す.
		/// </summary>
		/// <returns>現在のステージデータ</returns>
		private ComBattleStageDetailData GetStageData()
		{
			// This reads the current level parameter, not the next one, so it gives the loaded
			// stage only after Task_LevelLoad has advanced the level flow.
			BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			return battleParameter.stageData;
		}

		/// <summary>
		/// バトル開始のリクエストの結果がボムエネミーなら true.
		/// </summary>
		/// <returns></returns>
		private bool IsHitBomEnemy()
		{
			BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
			ComBattleBeginData data = battleParameter.beginData;
			// Returns false when the begin request has not yet stored beginData.
			if (data == null) return false;
			return data.IsBomEnemy();
		}

		/// <summary>
		/// com 用リクエスト.
		/// </summary>
		/// <param name="finishCallback">終了コールバック.</param>
		private void RequestBeginComBattle(System.Action<BomWebApiError> finishCallback)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			GameLevelFlow levelFlow = engine.GetGameLevelFlow();
			BattleParameter battleParameter = levelFlow.GetNowLevelParameter<BattleParameter>();
			// Without a parameter no request is sent, and the callback gets an error holding the
			// lang key singleBattleSelect.Failed.
			if (battleParameter == null)
			{
				if (finishCallback != null)
				{
					finishCallback(new BomWebApiError("lang:singleBattleSelect.Failed"));
				}
				return;
			}

			var stageId = battleParameter.stageData.stageId;
			var useGlass = battleParameter.useGlass;
			var useSuit = battleParameter.useSuit;
			var useSpecialSlot = battleParameter.useSpecialSlot;
			// Sends the stage id and the three item flags: useSuit travels as use_barrier and
			// useSpecialSlot as use_spslot. finishCallback reaches the response handler through
			// the closure.
			BomWebApi.Request<ComBattleBeginData>("stage.BeginBattle", (err, data)=>
			{
				this.OnRequestBeginComBattleEnd(err, data, finishCallback);
			},
				"stage_id", stageId,
				"use_glasses", useGlass,
				"use_barrier", useSuit,
				"use_spslot", useSpecialSlot);
		}

		/// <summary>
		/// com 用リクエストのレスポンス.
		/// </summary>
		/// <param name="err">エラー情報.</param>
		/// <param name="data">レスポンスデータ.</param>
		/// <param name="finishCallback">終了コールバック.</param>
		private void OnRequestBeginComBattleEnd(BomWebApiError err, ComBattleBeginData data, System.Action<BomWebApiError> finishCallback)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			// PreGameStart on the save data runs for every response, success or failure.
			BomGameEngine.GetCommonWork().SaveData.PreGameStart();
			if (err == null)
			{
				// A response without a transport error can still carry a server errorCode.
				// Non-zero codes map to lang keys: 1 gives NO_HEART, 2 to 4 give NO_ITEM, 5 gives
				// EXPIRED_AVATAR, 6 gives NO_STAR and any other value gives the generic ERROR, so
				// code 3 becomes NO_ITEM. The key is wrapped in a new BomWebApiError so that the
				// caller handles it like a network error.
				if (data.errorCode != 0)
				{
					string message = "lang:StageSelect.Text.ERROR";
					switch(data.errorCode)
					{
					case 1:
						message = "lang:StageSelect.Text.NO_HEART";
						break;
					case 2:
					case 3:
					case 4:
						message = "lang:StageSelect.Text.NO_ITEM";
						break;
					case 5:
						message = "lang:StageSelect.Text.EXPIRED_AVATAR";
						break;
					case 6:
						message = "lang:StageSelect.Text.NO_STAR";
						break;
					default:
						break;
					}

					// エラー内容を返す.
					err = new BomWebApiError(message);
				}
			}
			// On any error the method stops here, and nothing is written to BattleParameter or
			// PlayData.
			if (err != null)
			{
				if (finishCallback != null)
				{
					finishCallback(err);
				}
				return;
			}

			GameLevelFlow levelFlow = engine.GetGameLevelFlow();
			BattleParameter battleParameter = levelFlow.GetNowLevelParameter<BattleParameter>();
			if (battleParameter != null)
			{
				// beginData is stored on the current level parameter, where IsHitBomEnemy and
				// Task_PreLoadBattleBegin read it.
				battleParameter.beginData = data;
			}

			// The response is also written into PlayData's slot result before the callback reports
			// success with null.
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;

			// プレイスロットを消費する.
			playData.slotResult.SetData(data);

			if (finishCallback != null)
			{
				finishCallback(null);
			}
		}

		/// <summary>
		/// 何フレームか待つ.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_WaitFrame(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The frame count comes from tParam as an int or a float, and a float is truncated
			// (2.9f waits as 2). A null or any other type gives 0, so the task ends on its first
			// run.
			int waitFrame = 0;
			if (tParam != null)
			{
				if(tParam is int)
				{
					waitFrame = (int)tParam;
				}
				else if(tParam is float)
				{
					waitFrame = (int)(float)tParam;
				}
			}

			// Returns false while the run count is below the target. Queued with 60, and with
			// counting from 1 as the first-run checks here assume, runs 1 to 59 return false and
			// run 60 returns true.
			if (nExecNum < waitFrame)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// 次のゲームに渡すパラメータの初期化.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_InitializePlayData(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// サーバーのデータ取得
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// Without a CommonWork the task returns false and tries again on a later run.
			if (commonWork == null)
			{
				return false;
			}

			// This is still the next level parameter, because Task_LevelLoad has not called Next
			// yet.
			BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNextLevelParameter<BattleParameter>();
			ComBattleStageDetailData stageData = battleParameter.stageData;

			PlayData playData = commonWork.PlayData;
			// ステージをランダムか判定.
			playData.isRandomStage = stageData.IsRandomStage();
			// The battle's item flags are copied under new names; useSuit becomes
			// canUseInvincible.
			playData.canUseGlass = battleParameter.useGlass;
			playData.canUseInvincible = battleParameter.useSuit;
			playData.canUseExplosionScope = battleParameter.useExplosionScope;
			// アバターの取得.
			playData.avatarData = commonWork.ServerData.userAvatarData.GetCurrentAvatarData();

			return true;
		}

		/// <summary>
		/// ロードのタスク.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_StartLoading(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// On the first run the loading screen is started and kept up while m_isLoading is
			// true; GotoLastSequence, Task_NextSequence and the load-failure popup are the places
			// that clear the flag.
			if (nExecNum == 1)
			{
				m_isLoading = true;
				BomGameEngine.GetInstance().GetUIController().StartLoading(()=>{ return m_isLoading; });
				return false;
			}

			// Later runs hold the task until 0.25 seconds have passed since it started.
			if (fExecSec < 0.25f)
			{
				// 最低でも 0.25 秒はロード画面を表示させたい.
				return false;
			}

			return true;
		}

		/// <summary>
		/// ロード用のチップスのロード.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_LoadTips(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if (nExecNum == 1)
			{
				BomGameEngine engine = BomGameEngine.GetInstance();
				GameLevelFlow levelFlow = engine.GetGameLevelFlow();
				BattleParameter battleParameter = levelFlow.GetNextLevelParameter<BattleParameter>();
				// Bonus battles load no stage tips, but the 0.25-second minimum still applies.
				if(battleParameter.battleType != BattleParameter.BattleType.Bonus)
				{
					engine.GetUIController().LoadStageTips(battleParameter.stageData.stageId);
				}
				return false;
			}

			if (fExecSec < 0.25f)
			{
				// 最低でも 0.25 秒はロード画面を表示させたい.
				return false;
			}

			return true;
		}

		/// <summary>
		/// ロード用のチップスを出現させる.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_OpenTips(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if (nExecNum == 1)
			{
				// Practice games open tip index 0, and other games pass -1.
				int index = m_isPracticeGame ? 0 : -1;
				BomGameEngine engine = BomGameEngine.GetInstance();
				engine.GetUIController().OpenTips(index);
				return false;
			}

			// The task ends on its second run.
			return true;
		}

		/// <summary>
		/// com をリクエスト.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_RequestComBattleBegin(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if (nExecNum == 1)
			{
				PlayData playData = BomGameEngine.GetCommonWork().PlayData;

				// 即リトライの場合は、 com 開始リクエストはリトライ前に済んでいる.
				if(playData.isQuickRetry && !m_isPracticeGame)
				{
					// On a quick retry the begin request was already made before the retry, so the
					// task ends at once; practice games send the request every time.
					return true;
				}

				// m_isRequesting holds the task open until the callback clears it. On error the
				// stage data is cleared and GotoLastSequence removes this sequence, while
				// m_isRequesting stays true and this task keeps returning false.
				m_isRequesting = true;

				RequestBeginComBattle((err)=>
				{
					if (err != null)
					{
						ClearStageData();
						GotoLastSequence(err.Message);
						return;
					}

					m_isRequesting = false;
				});

				return false;
			}

			return !m_isRequesting;
		}

		/// <summary>
		/// レベルの読み込み.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_LevelLoad(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			GameLevelFlow levelFlow = engine.GetGameLevelFlow();

			// レベルを読み込む.
			if (nExecNum == 1)
			{
				// Next is called only on the first run. After it, the current level parameter is
				// the battle being loaded, which is why later tasks read GetNowLevelParameter
				// instead of GetNextLevelParameter.
				levelFlow.Next();
			}

			// The task waits run by run until the level flow reports the level loaded.
			if (!levelFlow.IsLoaded())
			{
				return false;
			}

			// Once the level is loaded, player pop, character pop and tutorial events are
			// disabled.
			this.SetEventEnable<PlayerPopEvent>(false);
			this.SetEventEnable<CharacterPopEvent>(false);
			this.SetEventEnable<TutorialEvent>(false);

			return true;
		}

		/// <summary>
		/// ゲーム側のステージセッティング.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_StageSetting(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// ランダムステージなら.
			if (BomGameEngine.GetCommonWork().PlayData.isRandomStage)
			{
				;
			}

			return true;
		}

		/// <summary>
		/// プレハブのプレロードを行う.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_PreLoad(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			if (nExecNum == 1)
			{
				// Only the first run empties the sprite cache and registers the stage's preload
				// requests; later runs wait for the reserve to drain.
				commonWork.SpriteContainer.ClearCache();

				BomController.CacheData();

				DarkScreenLight.CacheLoad(50);

				// キャラクターの管理クラス.
				GameObject playerPrefab = Player.GetPlayerPrefab();
				// The player prefab's cache and the current avatar's character are loaded only
				// when both the prefab and PlayData.avatarData exist.
				if (playerPrefab != null && commonWork.PlayData.avatarData != null)
				{
					Player player = playerPrefab.GetComponent<Player>();
					if (player != null)
					{
						player.LoadCacheData();
						player.CacheCharacter(commonWork.PlayData.avatarData.assetId);
					}
				}

				IList<GameUnit> playerPopEvents = commonWork.UnitContainer.GetTypeListFilter<PlayerPopEvent>(BomType.UNIT_TYPE.EVENT);
				IList<GameUnit> characterPopEvents = commonWork.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
				// The main player is cached through PlayerPopEvent units when the stage has any,
				// and through CharacterPopEvent units otherwise, never through both.
				if (0 < playerPopEvents.Count)
				{
					foreach (PlayerPopEvent popEvent in playerPopEvents)
					{
						popEvent.ChacheMainPlayer();
					}
				}
				else
				{
					foreach (CharacterPopEvent popEvent in characterPopEvents)
					{
						popEvent.ChacheMainPlayer();
					}
				}

				// Ten coins of each size are cached. Item block events add one of every item they
				// can drop, and block pop events add each item type with its own count.
				Item.CacheItem( BomType.ITEM_TYPE.COIN, 10);
				Item.CacheItem( BomType.ITEM_TYPE.COIN_BIG, 10);
				IList<GameUnit> itemBlockPopEvents = commonWork.UnitContainer.GetTypeListFilter<ItemBlockPopEvent>(BomType.UNIT_TYPE.EVENT);
				foreach (ItemBlockPopEvent itemBlockPopEvent in itemBlockPopEvents)
				{
					// アイテムのプレロード.
					BomType.ITEM_TYPE[] items = itemBlockPopEvent.GetPopItemList();
					foreach (BomType.ITEM_TYPE item in items)
					{
						Item.CacheItem(item, 1);
					}
				}

				IList<GameUnit> BlockPopEvents = commonWork.UnitContainer.GetTypeListFilter<BlockPopEvent>(BomType.UNIT_TYPE.EVENT);
				foreach (BlockPopEvent blockPopEvent in BlockPopEvents)
				{
					// アイテムのプレロード.
					BlockPopEvent.ItemData[] data = blockPopEvent.GetItemData();
					foreach (BlockPopEvent.ItemData itemData in data)
					{
						Item.CacheItem(itemData.type, itemData.num);
					}
				}

				// The reserve read speed is set to 8, and the task finishes once PrefabPool
				// reports its reserve empty.
				PrefabPool.SetReserverReadSpeed(8);
			}

			if (PrefabPool.IsReserveEmpty() == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// パラメータの設定.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_ParameterSetting(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// 敵の数を取得.
			CommonWork work = BomGameEngine.GetCommonWork();
			// GetEnemyNum is summed over every CharacterPopEvent, so events with 2, 0 and 5
			// enemies give 7, which is stored in battleResult.enemyNum.
			IList<GameUnit> CharacterPopEvents = work.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
			int enemyNum = 0;
			foreach(CharacterPopEvent event_char in CharacterPopEvents)
			{
				enemyNum += event_char.GetEnemyNum();
			}

			// BattleResultに敵の数を保存しておく.
			BattleResultData battleResul = BomGameEngine.GetCommonWork().PlayData.battleResult;
			battleResul.enemyNum = enemyNum;

			return true;
		}

		/// <summary>
		/// CG.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_GC(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Forces a full garbage collection after preloading and before the game starts.
			System.GC.Collect();
			return true;
		}

		/// <summary>
		/// ロードが成功しているか確認する。失敗していたならば、404のエラー画面を表示して抜ける.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_CheckLoadSuccess(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			IList<GameUnit> playerPopEvents = work.UnitContainer.GetTypeListFilter<PlayerPopEvent>(BomType.UNIT_TYPE.EVENT);
			IList<GameUnit> characterPopEvents = work.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
			IList<GameUnit> blockGameUnits = work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK);
			IList<GameUnit> itemGameUnits = work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);

			// プレイヤーが配置されているか.
			bool enablePlayer = 0 < playerPopEvents.Count;
			// A player counts as placed if any PlayerPopEvent exists or, failing that, if any
			// CharacterPopEvent reports IsPopPlayer.
			if (!enablePlayer)
			{
				foreach (CharacterPopEvent popEvent in characterPopEvents)
				{
					if (!popEvent.IsPopPlayer())
					{
						continue;
					}

					enablePlayer = true;
					break;
				}
			}

			// オブジェクトの配置数.
			int objectCount = blockGameUnits.Count + itemGameUnits.Count;

			// Success also needs Player, Map and MainBackGround to be set and at least 20 blocks
			// and items together; 15 blocks and 4 items give 19 and fail.
			bool isSuccess =
				work != null &&
				work.Player != null &&
				work.Map != null &&
				work.MainBackGround != null &&
				enablePlayer &&
				objectCount >= 20;
			// A failing check is repeated while nExecNum is below 30. From run 30 on, RemoveAll is
			// called on the task manager and an error popup is shown.
			if (!isSuccess)
			{
				// 存在するかわからないので、短い待機しながら、ロードの整合感をチェックする.
				if (nExecNum < 30)
				{
					return false;
				}

				// 失敗したので、タスクを削除.
				m_taskManager.RemoveAll();

				LORBERIA.LanguageManager languageManager = BomGameEngine.GetInstance().GetLanguageManager();
				string message = "ステージの読み込みに失敗しました。";
				// The localized lang:stageLoadError text is used when the language manager has it;
				// otherwise the built-in Japanese message is kept.
				if (languageManager != null && languageManager.HasLang("lang:stageLoadError"))
				{
					message = languageManager.GetLang("lang:stageLoadError");
				}
				// 404の画面を開く.
				PopupSequence.OpenErrorPopup(message, () =>
				{
					// When the popup closes, the loading screen and tips are shut, the stage data
					// is cleared and the sequence stack is emptied before changing to
					// HomeSequence.
					m_isLoading = false;
					BomGameEngine.GetInstance().GetUIController().CloseTips();

					LORBERIA.SequenceManager sequenceManager = BomGameEngine.GetInstance().GetSequenceManager();

					ClearStageData();

					sequenceManager.Remove();
					sequenceManager.RemoveAll();
					sequenceManager.Change(new HomeSequence());
				});

				return true;
			}

			return true;
		}

		/// <summary>
		/// 開始の API からの返答待ちの間にリクエストしたものをキャッシュに保存しておく.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_PreLoadBattleBegin(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			if (nExecNum == 1)
			{
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
				ComBattleBeginData beginData = battleParameter.beginData;
				// Walks the characters of every CharacterPopEvent. playerIndex counts Player
				// instances, so only the first player found triggers caching of the other
				// combatants.
				IList<GameUnit> playerPopEvents = commonWork.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
				int playerIndex = 0;
				foreach (CharacterPopEvent popEvent in playerPopEvents)
				{
					Character[] charcters = popEvent.GetPopCharacterList();

					foreach (Character character in charcters)
					{
						if (character is Player)
						{
							Player player = (Player)character;

							if (playerIndex == 0)
							{
								// メインプレイヤー以外のキャラクターのロード.
								int maxPlayerNum = 4;
								// bomEnemyId from beginData decides how many slots are cached:
								// when it is 0, slots 0 to 7 are cached, otherwise slots 0 to 3,
								// each through CacheCharacter(bomEnemyId, count).
								int bomEnemyId = beginData.GetBomEnemy();
								bool isBomEnemy = (bomEnemyId == 0);
								if (isBomEnemy)
								{
									maxPlayerNum = 8;
								}
								for (int count = 0; count < maxPlayerNum; count++)
								{
									player.CacheCharacter(bomEnemyId, count);
								}
							}
							++playerIndex;
						}

						// When CommonWork already has a Player, only EnemyBomberMan characters get
						// their cache data loaded and one prefab reserved; without a Player every
						// character is reserved.
						if(commonWork.Player != null && (character is EnemyBomberMan) == false)
						{
							continue;
						}

						character.LoadCacheData();
						PrefabPool.ReserveAsync(character.gameObject, 1);
					}
				}
			}

			// The task finishes once PrefabPool reports that no reserved reads are left.
			if (PrefabPool.IsReserveEmpty() == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ある程度の時間までは待てる.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_WaitMin(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Without a parameter the task ends at once.
			if(tParam == null)
			{
				return true;
			}

			// tParam must be a boxed float, as queued with 3f. Elapsed time is measured from
			// m_loadStartTime, and a negative value also ends the wait. Example: a load that
			// started at 10.0 s gives 2.4 at 12.4 s, which is below 3, so the task keeps waiting.
			float waitSec = (float)tParam;
			float nowSec = Time.realtimeSinceStartup - m_loadStartTime;
			if(nowSec < 0.0f || nowSec >= waitSec)
			{
				// 指定の時間を超えたら終了.
				return true;
			}

			return false;
		}

		/// <summary>
		/// 次のシーンへ遷移.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_NextSequence(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// ロードのシーンを無効にする.
			m_isLoading = false;
			// Closes the loading screen and tips and turns the exception handler off again, as
			// OnInitialize did, before changing to GameSequence.
			BomGameEngine.GetInstance().GetUIController().CloseTips();

			// アプリケーションの例外処理を無効にする.
			BomGameEngine.GetInstance().DisableApplicationExceptionHandler();

			// ゲームシーンへ遷移.
			GotoGameSequence();

			return true;
		}
	}
}
