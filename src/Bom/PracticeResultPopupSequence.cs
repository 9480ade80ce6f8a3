/*
 * Shows the practice result popup. It first reports the finished battle to the server, then
 * records any new practice high score and animates the enemy kill count. OnInitialize builds the
 * canvas with its buttons disabled and sends the EndBattle request. The response, after any
 * retries, calls StartScene, which adds a chain of tasks to the SYSTEM queue that OnUpdate
 * executes each frame. Those tasks wait, make the popup appear, count up the kill number with
 * sounds and high-score effects, show game information and finally enable the buttons. Retry and
 * quit both close the popup and then call the matching callback once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bom
{
	// 修行結果ポップアップ.
	public class PracticeResultPopupSequence : BomSequenceBase
	{
		// 各種操作イベント設定.
		public BomUIController.Lock[] lockExcludes =
		{
			BomUIController.Lock.EscapeButton,
		};

		private BomUIController m_uiController;
		private ParamsInfo m_paramsInfo;

		private LORBERIA.UICanvas m_popupUI;
		private LORBERIA.UIComponent m_textUpdateHighScore;
		private LORBERIA.UIComponent m_textHighScore;
		private LORBERIA.UIComponent m_imageBomGuideOFF;
		private LORBERIA.UIComponent m_imageBomGuideON;
		private LORBERIA.UIComponent m_imageHaloEffect;
		private LORBERIA.UIComponent m_imageFlashEffect;
		private LORBERIA.UIComponent m_imagePribon;
		private BomUIComponentList m_imageKillChars;
		private LORBERIA.UIComponent m_effectHighScore;
		private LORBERIA.UIComponent m_effectHeart;
		private LORBERIA.UIComponent m_buttonQuit;
		private LORBERIA.UIComponent m_buttonRetry;
		private LORBERIA.UIComponent m_buttonShare;

		// イベント起動トリガータスク管理.
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
		/// <summary>
		/// Shared state for the count: StartScene fills in its range and callback, Task_CountUp
		/// receives it, and the two sound tasks read its end value to decide what to play.
		/// </summary>
		private BomSequenceBase.CountUpInfo m_countUp = new BomSequenceBase.CountUpInfo();

		private bool m_isConnecting;

		/// <summary>
		/// Its enableEmission also records whether the high-score effect has already fired during
		/// this count.
		/// </summary>
		private ParticleSystem m_particleHighScore = null;

		// =========================================================================================

		public class ParamsInfo
		{
			public Action retryCallback;
			public Action quitCallback;
		};

		/// <summary>
		/// OnUpdate executes every queue index below MAX_NUM, so a value added before MAX_NUM
		/// becomes another queue. Only SYSTEM exists now.
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM,
		};

		// =========================================================================================

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public PracticeResultPopupSequence() :
			base()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ</param>
		public PracticeResultPopupSequence(object tParam) :
			base(tParam)
		{
		}

		/// <summary>
		/// ポップアップシーケンスのスタート.
		/// </summary>
		/// <param name="battleResult"></param>
		/// <param name="retryCallback"></param>
		/// <param name="quitCallback"></param>
		public static void StartSequence(BattleResultData battleResult, Action retryCallback, Action quitCallback)
		{
			// リトライ押下でリトライ、バックキーまたはEXTRAボタンで戻る.
			PracticeResultPopupSequence.ParamsInfo paramsInfo = new PracticeResultPopupSequence.ParamsInfo()
			{
				retryCallback = retryCallback,
				quitCallback = quitCallback,
			};

			BomGameEngine.GetInstance().GetSequenceManager().Add(new PracticeResultPopupSequence(paramsInfo));
		}

		/// <summary>
		/// シーケンスの初期化
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス</param>
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			this.m_uiController = BomGameEngine.GetInstance().GetUIController();

			//----------------

			base.OnInitialize(tPreSeq);

			this.m_paramsInfo = this.GetParam() as ParamsInfo ?? new ParamsInfo();

			//----------------

			// ポップアップシーンを生成.
			this.m_popupUI = this.InstantiateSceneUI("UI.Practice.Result");

			this.m_textUpdateHighScore = this.m_popupUI.GetUIComponent("text.UpdateHiscore");
			this.m_textHighScore = this.m_popupUI.GetUIComponent("text.HiscoreNum");
			this.m_imageBomGuideOFF = this.m_popupUI.GetUIComponent("image.bomguideOFF");
			this.m_imageBomGuideON = this.m_popupUI.GetUIComponent("image.bomguideON");
			this.m_imageHaloEffect = this.m_popupUI.GetUIComponent("image.halo.effect");
			this.m_imageFlashEffect = this.m_popupUI.GetUIComponent("image.flash.effect");
			this.m_imagePribon = this.m_popupUI.GetUIComponent("image.pribon");
			this.m_effectHighScore = this.m_popupUI.GetUIComponent("Particle System.Hiscore");
			this.m_effectHeart = this.m_popupUI.GetUIComponent("image.base.anime");

			this.m_buttonQuit = this.m_popupUI.GetUIComponent("button.Quit");
			this.m_buttonRetry = this.m_popupUI.GetUIComponent("button.Retry");
			this.m_buttonShare = this.m_popupUI.GetUIComponent("button.Share");
			
			this.m_imageKillChars = new BomUIComponentList();
			// Collects the components matching "image.Num", which SetNumberImageFormatText then
			// drives together as one number display.
			this.m_popupUI.GetUIComponentList(this.m_imageKillChars, "image.Num", 1);

			this.m_particleHighScore = this.m_effectHighScore.GetComponent<ParticleSystem>();

			//----------------

			// 表示イベント追加.
			this.m_buttonQuit.AddDecideEventListener(this.OnButtonQuit);
			this.m_buttonRetry.AddDecideEventListener(this.OnButtonRetry);
			this.m_buttonShare.AddDecideEventListener(this.OnButtonShare);

			// 初期化.
			this.m_buttonQuit.SetComponentInteractable(false);
			this.m_buttonRetry.SetComponentInteractable(false);
			this.m_buttonShare.SetComponentInteractable(false);
			// The "{0,4}" format right-aligns the value in four characters; for example, 37
			// becomes "  37".
			this.m_imageKillChars.SetNumberImageFormatText("{0,4}", 0);
			this.m_textHighScore.SetText("0");
			this.m_textUpdateHighScore.SetVisibility(false);
			this.m_imageHaloEffect.SetVisibility(false);
			this.m_imageFlashEffect.SetVisibility(false);
			// Starting with emission off is what lets UpdateEnemyKillCountUI fire the high-score
			// effect at most once.
			this.m_particleHighScore.enableEmission = false;
			this.m_effectHeart.SetVisibility(false);

			// Puts the canvas into its disappeared state, so that Task_AppearPopup can play the
			// appear animation later.
			this.m_popupUI.Disappeared();

			//----------------

			RequestEndBattle();
		}

		/// <summary>
		/// 更新処理.
		/// </summary>
		public override void OnUpdate()
		{
			// タスク管理の実行.
			for(int i = 0; i < (int)TASK_TYPE.MAX_NUM; i++)
			{
				// StartScene adds every task to the SYSTEM queue, so this loop is what drives the
				// whole result animation.
				this.m_taskManager.Execute(i);
			}

			if(this.m_uiController.HasInput())
			{
				this.CancelTaskWait();
			}
		}

		/// <summary>
		/// Called back during the count with m_countUp.current. Example with m_lastHighScore 5
		/// counting to 8: values up to 5 change only the kill count. At 6 the high-score text
		/// becomes 6, and because 5 &gt; 0 and emission is still off, the sound and effects start.
		/// At 7 and 8 only the text changes. With m_lastHighScore 0 the text still follows the
		/// count, but no effect plays.
		/// </summary>
		private void UpdateEnemyKillCountUI()
		{
			// 真ん中のカウント表示.
			this.m_imageKillChars.SetNumberImageFormatText("{0,4}", this.m_countUp.current);

			// ビジュアルエフェクト.
			if(!this.m_fireRadar && this.m_countUp.current > 0)
			{
				// The heart effect appears only when the explosion ring was unavailable and at
				// least one kill has been counted. The visibility check avoids setting it again on
				// later callbacks.
				if(!this.m_effectHeart.GetVisibility())
				{
					this.m_effectHeart.SetVisibility(true);
				}
			}

			if(this.m_countUp.current > this.m_lastHighScore)
			{
				this.m_textHighScore.SetText(this.m_countUp.current.ToString());

				// 効果音とエフェクトを再生.
				//--『前の最高記録』があり、『最高記録更新』にエフェクトを一度も出したことがない.
				if(this.m_lastHighScore > 0 && !this.m_particleHighScore.enableEmission)
				{
					BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SPECIALLY_02);

					this.m_textUpdateHighScore.SetVisibility(true);
					this.m_imageHaloEffect.SetVisibility(true);
					this.m_imageFlashEffect.SetVisibility(true);
					this.m_particleHighScore.enableEmission = true;
				}
			}
		}

		/// <summary>
		/// The default false takes the quit path. RemoveAt runs before the callback, and the
		/// callback is nulled after it runs, so a second pass through here finds null and calls
		/// nothing.
		/// </summary>
		private void GotoLastSequence(bool isRetry = false)
		{
			this.m_effectHeart.SetVisibility(false);

			// UIを終了.
			this.m_popupUI.Disappear(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// リトライされた場合.
				if(isRetry)
				{
					// コールバック呼び出し.
					if(this.m_paramsInfo.retryCallback != null)
					{
						this.m_paramsInfo.retryCallback();
						this.m_paramsInfo.retryCallback = null;
					}
				}
				// そうでない場合.
				else
				{
					// コールバック呼び出し.
					if(this.m_paramsInfo.quitCallback != null)
					{
						this.m_paramsInfo.quitCallback();
						this.m_paramsInfo.quitCallback = null;
					}
				}
			});
		}

		/// <summary>
		/// UI表示タスク.
		/// </summary>
		/// <param name="tThis">タスクのＩＤ</param>
		/// <param name="nExecNum">実行された回数</param>
		/// <param name="fExecSec">実行されてからの秒数</param>
		/// <param name="tParam">引数</param>
		/// <returns>タスク処理状態</returns>
		private bool Task_AppearPopup(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// 1回目の処理.
			if(nExecNum == 1)
			{
				// ポップアップの表示開始.
				this.m_popupUI.Appear();
			}

			// Appear is called only on the first execution. Later runs just poll, and the task
			// returns false until the canvas has finished appearing.
			return this.m_popupUI.IsAppeared();
		}

		/// <summary>
		/// カウント中効果音の開始タスク.
		/// </summary>
		/// <param name="tThis">タスクのＩＤ</param>
		/// <param name="nExecNum">実行された回数</param>
		/// <param name="fExecSec">実行されてからの秒数</param>
		/// <param name="tParam">引数</param>
		/// <returns>タスク処理状態</returns>
		private bool Task_StartCountSound(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// The loop sound needs an end above 1. An end of 1 gets only the single sound from
			// Task_StopCountSound, and an end of 0 gets neither.
			if(this.m_countUp.end > 1)  // カンストしていないか.
			{
				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_COUNT_01_LP);
			}

			return true;
		}

		/// <summary>
		/// カウント中効果音の終了タスク.
		/// </summary>
		/// <param name="tThis">タスクのＩＤ</param>
		/// <param name="nExecNum">実行された回数</param>
		/// <param name="fExecSec">実行されてからの秒数</param>
		/// <param name="tParam">引数</param>
		/// <returns>タスク処理状態</returns>
		private bool Task_StopCountSound(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Mirrors Task_StartCountSound: the loop is stopped only when it was started (end >
			// 1), then the single count sound plays for any end above 0. For an end of 0 this task
			// plays nothing.
			if(this.m_countUp.end > 0)  // バグ防止.
			{
				if(this.m_countUp.end > 1)  // カンストしていないか.
				{
					BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_COUNT_01_LP);
				}

				BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_COUNT_01);
			}

			return true;
		}

		/// <summary>
		/// ゲーム終了処理終了タスク.
		/// </summary>
		/// <param name="tThis">タスクのＩＤ</param>
		/// <param name="nExecNum">実行された回数</param>
		/// <param name="fExecSec">実行されてからの秒数</param>
		/// <param name="tParam">引数</param>
		/// <returns>タスク処理状態</returns>
		private bool Task_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// The buttons stay disabled from OnInitialize until this last queued task, so retry,
			// quit and share are not interactable while the result is still animating.
			this.m_buttonQuit.SetComponentInteractable(true);
			this.m_buttonRetry.SetComponentInteractable(true);
			this.m_buttonShare.SetComponentInteractable(true);
			return true;
		}

		/// <summary>
		/// 入力処理時のコールバック.
		/// </summary>
		public override void OnEscape()
		{
			// UIロック検査 (マルチ操作防止).
			if(!this.m_uiController.IsLockedExcludes(this.lockExcludes))
			{
				// ゲーム終了画面へ進む.
				GotoLastSequence();
			}
		}

		/// <summary>
		/// ボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonQuit(LORBERIA.UIEventData data)
		{
			// 入力イベントと同じ.
			OnEscape();
		}

		/// <summary>
		/// リトライボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonRetry(LORBERIA.UIEventData data)
		{
			// UIロック検査 (マルチ操作防止).
			if(!this.m_uiController.IsLockedExcludes(this.lockExcludes))
			{
				// ゲーム終了画面へ進む.（※リトライフラグ = trueで進む）
				GotoLastSequence(true);
			}
		}

		/// <summary>
		/// シェアボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonShare(LORBERIA.UIEventData data)
		{
			string title = LORBERIA.UIController.GetLang("lang:share.title");
			string message = LORBERIA.UIController.GetLang("lang:share.messageScreenshot");

			// The yes callback shares, and there is no callback for no. The last callback places
			// the confirmation canvas in front of this popup.
			PopupSequence.OpenYesNoPopup(message, title,
				() => {
					// Banner 情報と説明を文言を分けて入力.
					string messageScreenshot = LORBERIA.UIController.GetLang("lang:share.messageScreenshot");
					BomSocial.SNSShare(LORBERIA.UIController.GetLang(messageScreenshot));
				}, null, (LORBERIA.UICanvas canvas) => {
					canvas.FrontOf(this.m_popupUI);
				});
		}

		// =========================================================================================

		// サーバにゲーム終了要求.
		private void RequestEndBattle()
		{
			// UUID は一度だけ生成してリクエストごとに使い回す.
			if(string.IsNullOrEmpty(this.m_requestGuid))
			{
				this.m_requestGuid = Guid.NewGuid().ToString();
			}

			// WebAPI の「EndBattle」要求.
			//
			// @request
			//  {end_status}		自動進行の終了ステータス
			//  {play_data}			プレイ時データ
			//  {request_guid}		リクエストパラメータ識別 ID（リトライ処理用）
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			int endStatus = playData.battleResult.ExportEndStatus();
			Dictionary<string, object> play_data = playData.battleResult.ExportComBattleResult();

			// ローディング開始.
			this.m_isLoading = true;
			// The loading display polls this lambda, and m_isLoading stays true until
			// OnRequestEndBattleEnd clears it.
			this.m_uiController.StartLoading(() => { return this.m_isLoading; });

			// リクエスト.
			BomWebApi.Request<ComBattleEndData>("stage.EndBattle", this.OnRequestEndBattleEnd, new object[]{
				"end_status", endStatus,
				"play_data", play_data,
				"request_guid", this.m_requestGuid
			});
		}
		/// <summary>
		/// Success, and pressing retry on a USER_ERROR, both lead to StartScene(true). Any other
		/// error code resends with the same request_guid and comes back here. Cancelling leads to
		/// StartScene(false), which counts from 0 to 0 and leaves the saved high score untouched.
		/// </summary>
		private void OnRequestEndBattleEnd(BomWebApiError err, ComBattleEndData data)
		{
			// ローディング終了.
			this.m_isLoading = false;

			// エラーが発生した場合.
			if(err != null)
			{
				// ポップアップ表示.
				PopupSequence.OpenRetryPopup(err.Message, String.Empty, "lang:RetryPopup.Text.Attention.BattleEnd",
					() => {
						// 再試行.
						if(err.ResultCode != Garvetra.Wt.WebApiResultCodes.USER_ERROR)
						{
							// レアアイテム再抽選防止を想定してリトライ時も同じ UUID で要求する.
							RequestEndBattle();
						}
						// 続行.
						else
						{
							this.StartScene(true);
						}
					},
					() => {
						this.StartScene(false);  // キャンセルリクエスト.
					});
				return;
			}

			//----------------

			this.StartScene(true);
		}

		// =========================================================================================

		private int m_enemyKillCount;  // 倒した数.

		private int m_lastHighScore;  // 最後のハイスコア.

		private string m_requestGuid;  // リクエストに使い回す.

		// 修行追加情報.
		private bool m_fireRadar;  // 起爆リングが使えるか.

		private bool m_isLoading;

		/// <summary>
		/// Runs once the server exchange is over. With requestSucceeded false the kill count is
		/// neither counted up nor saved, but the stored high score is still shown.
		/// </summary>
		private void StartScene(bool requestSucceeded)
		{
            
            m_fireRadar = false;
            m_enemyKillCount = 0;

            // 倒した数を取得.
            m_lastHighScore = 0;

            // With no common work, both the kill count and the high score stay 0, so the popup
            // shows 0 and queues no count-up.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork != null)
            {
                BomGameEngine gameInstance = BomGameEngine.GetInstance();
				if(gameInstance != null)
				{
					GameLevelFlow gameLevelFlow = gameInstance.GetGameLevelFlow();
					if(gameLevelFlow != null)
					{
						BattleParameter battleParameter = gameLevelFlow.GetNowLevelParameter<BattleParameter>();
						// Kills count only when the level parameter's sceneId is at or above
						// STAGE_RUNNING_001; otherwise m_enemyKillCount stays 0.
						if(battleParameter != null && battleParameter.sceneId >= BomType.SCENE.STAGE_RUNNING_001)
						{
							m_enemyKillCount = commonWork.PlayData.deadEnemyCount;
						}

						m_fireRadar = battleParameter != null && battleParameter.useExplosionScope;
					}
				}

				// 最大記録を確認 + 更新.
				SaveData saveData = commonWork.SaveData;
                // The old record is kept in m_lastHighScore before any save, so the count-up
                // compares against it. Example: stored 12, request succeeded, 15 kills. Then 15 is
                // saved, while m_lastHighScore stays 12 for the animation.
                m_lastHighScore = saveData.practiceHighScore;
                if (requestSucceeded && m_enemyKillCount > m_lastHighScore)
                {
					// 最大記録更新.
					saveData.practiceHighScore = m_enemyKillCount;
					saveData.Save();
                }
            }

			// 起爆リングのON/OFF判定.
			this.m_imageBomGuideON.SetVisibility(m_fireRadar);
			this.m_imageBomGuideOFF.SetVisibility(!m_fireRadar);

			// ビジュアルエフェクト.
			if(!this.m_fireRadar)
			{
				AvatarAssetData avatarData = AvatarAssetData.GetAsset(BomType.PLAYER_TYPE.SKIRT);
				this.m_imagePribon.SetImage(avatarData.avatarLevelUpImage);
			}

			this.m_textHighScore.SetText(m_lastHighScore.ToString());

			//----------------

			// カウントタスクの生成.
			this.m_countUp.start = 0;
			this.m_countUp.end = (requestSucceeded ? m_enemyKillCount : 0);  // 失敗はすなわち獲得BPなし.
			this.m_countUp.countTime = 3.0f;
			this.m_countUp.countTick = 0.07f;
			this.m_countUp.callback = this.UpdateEnemyKillCountUI;

			//----------------

			// 開始時に「SystemTask」に積むタスク.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_Wait, DEFAULT_BLIND_TIME, false);  // 開幕ちょいウェイト.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_AppearPopup, null, false);  // UI表示.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_Wait, 0.2f, false);  // 少し待つ.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_CancelStop, null, false);  // 以降のキャンセル無視.

			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_StartCountSound, null, false);  // カウント完了トリガーよりも反応が早いのでここに挿入.
			// With an end of 0 no count-up task is queued, so the number display keeps the 0 set
			// in OnInitialize.
			if(m_countUp.end > 0)  // 失敗はすなわち獲得BPなし.
			{
				this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_CountUp, this.m_countUp, false);  // 倒した数うねうね表示アップ.
			}
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_StopCountSound, null, false);  // カウント完了トリガー.

			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_Wait, 0.5f, false);  // ちょいウェイト.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_Information, (int)BomTipStatus.Condition.GAME_END, false);  // ゲーム情報表示.
			this.m_taskManager.Add((int)TASK_TYPE.SYSTEM, this.Task_Finish, null, false);  // ボタン入力補助チェック開始.
		}
	}
}
