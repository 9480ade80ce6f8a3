/*
 * Shows the result screen after a friend battle and lets the player rematch in the same room or
 * leave it. OnInitialize binds the UI, reads the battle result from the shared PlayData and sends
 * it to the server. The response fills m_users, and StartResultScene then queues the result tasks
 * on the SYSTEM priority that OnUpdate runs every frame. Task_Finish enables the continue button
 * and arms m_timer, and OnUpdate then counts TIMEOUT seconds before taking the continue path by
 * itself. Both buttons, and the timeout itself, reset m_timer to -1 so the automatic continue
 * cannot fire a second time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garvetra.Bom.Net.Battle;

namespace Bom
{
	/// <summary>
	/// フレンド戦の対戦結果のシーケンス.
	/// </summary>
	public partial class FriendBattleResultSequence : BomSequenceBase
	{
		/// <summary>
		/// タスクの種類.
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM,
			/// <summary>
			/// MAX_NUM is the number of priorities: OnUpdate runs every value from SYSTEM up to but
			/// not including it, so a new priority added before MAX_NUM is executed without other
			/// changes.
			/// </summary>
			MAX_NUM,
		}

		/// <summary>
		/// 画面を抜けるまでの猶予の時間(秒).
		/// </summary>
		public const float TIMEOUT = 35.0f;

		/// <summary>
		/// UIコントローラ.
		/// </summary>
		private BomUIController m_uiController = null;

		/// <summary>
		/// タスクマネージャー.
		/// </summary>
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

		/// <summary>
		/// 画面を抜けるまでの猶予の時間チェック用.
		/// </summary>
		private float m_timer = -1.0f;

		//-------------------------------------------------------------------
		// UI のステータス
		
		/// <summary>
		/// リザルトUI.
		/// </summary>
		private LORBERIA.UICanvas m_resultUI = null;

		/// <summary>
		/// プレイヤーの参加枠.
		/// </summary>
		private LORBERIA.UIComponentList m_player = null;

		/// <summary>
		/// プレイヤーの参加枠.
		/// </summary>
		private LORBERIA.UIComponentList m_playerIn = null;

		/// <summary>
		/// プレイヤーの背景黒.
		/// </summary>
		private LORBERIA.UIComponentList m_playerBgBlack = null;

		/// <summary>
		/// プレイヤーの背景赤.
		/// </summary>
		private LORBERIA.UIComponentList m_playerBgRed = null;

		/// <summary>
		/// プレイヤーの背景青.
		/// </summary>
		private LORBERIA.UIComponentList m_playerBgBlue = null;

		/// <summary>
		/// プレイヤーのNRANK表示.
		/// </summary>
		private LORBERIA.UIComponentList m_imageNRanks = null;

		/// <summary>
		/// プレイヤーのキャラクター.
		/// </summary>
		private LORBERIA.UIComponentList m_imagePlayers = null;

		/// <summary>
		/// プレイヤーの優勝.
		/// </summary>
		private LORBERIA.UIComponentList m_imageWinners = null;

		/// <summary>
		/// プレイヤーの名前.
		/// </summary>
		private LORBERIA.UIComponentList m_textPlayerNames = null;

		/// <summary>
		/// プレイヤーのレベル.
		/// </summary>
		private LORBERIA.UIComponentList m_textPlayerLevels = null;

		/// <summary>
		/// プレイヤーの勝ち数の親.
		/// </summary>
		private LORBERIA.UIComponentList m_objectWins = null;

		/// <summary>
		/// プレイヤーの勝ち数.
		/// </summary>
		private List<BomUIComponentList> m_imagePlayerWins = null;

		/// <summary>
		/// 残りプレイ時間.
		/// </summary>
		private LORBERIA.UIComponent m_textTime = null;

		/// <summary>
		/// 対戦敵.
		/// </summary>
		private LORBERIA.UIComponent m_textEnemy = null;

		/// <summary>
		/// コインの画像.
		/// </summary>
		private LORBERIA.UIComponent m_imageCoin = null;

		/// <summary>
		/// チケットの画像.
		/// </summary>
		private LORBERIA.UIComponent m_imageTicket = null;

		/// <summary>
		/// コインの数.
		/// </summary>
		private LORBERIA.UIComponent m_textCoin = null;

		/// <summary>
		/// チケットの数.
		/// </summary>
		private LORBERIA.UIComponent m_textTicket = null;

		/// <summary>
		/// 続けるボタン.
		/// </summary>
		private LORBERIA.UIComponent m_buttonContinue = null;

		/// <summary>
		/// 抜けるボタン.
		/// </summary>
		private LORBERIA.UIComponent m_buttonBack = null;

		//-------------------------------------------------------------------
		// リザルトのステータス

		/// <summary>
		/// 対戦結果.
		/// </summary>
		private BattleResultData m_battleResult = null;

		/// <summary>
		/// 対戦結果.
		/// </summary>
		private Garvetra.Bom.Net.Battle.BattleResult m_netBattleResult;

		/// <summary>
		/// 対戦結果.
		/// </summary>
		private List<Garvetra.Bom.Net.Battle.BattleResult> m_netBattleResults = null;

		/// <summary>
		/// 通信対戦ユーザー情報.
		/// </summary>
		private List<OnlineBattleUser> m_users;

		/// <summary>
		/// ナンバーアセットデータ.
		/// </summary>
		private NumberAssetData m_numberAssetData;

		/// <summary>
		/// サーバーと応答待ちかどうか.
		/// </summary>
		private bool m_isConnecting = false;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public FriendBattleResultSequence():base()
		{
			// 処理なし.
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ.</param>
		public FriendBattleResultSequence(object tParam) :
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
			// Reporting through the application exception handler is switched back on here;
			// GameLoadingSequence turns it off before a game starts.
			BomGameEngine engine = BomGameEngine.GetInstance();
			engine.EnableApplicationExceptionHandler();
			base.OnInitialize(tPreSeq);
			Bom.BomGameEngine.GetInstance().GetAdManager().SetGamePlayed();
			BomGameEngine.GetInstance().SetSleepEnable(true);

			// Behind a 0.5-second blind, the level player of the finished battle is unloaded, so
			// the game level is released while the result screen comes up.
			StartBlind(0.5f, new Action(() =>
			{
				LORBERIA.LevelPlayer levelPlayer = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
				levelPlayer.Unload();
			}), -1);

			m_uiController = engine.GetUIController();

			// リザルト画面.
			m_resultUI = this.InstantiateSceneUI("UI.FGameResult");
			// Each lookup below uses an element name of the UI.FGameResult canvas; renaming an
			// element in that layout breaks the matching lookup here.
			m_player = m_resultUI.GetUIComponentList("player");
			m_playerIn = m_resultUI.GetUIComponentList("player-in");
			m_playerBgBlack = m_resultUI.GetUIComponentList("image.playerBg.Black");
			m_playerBgRed = m_resultUI.GetUIComponentList("image.playerBg.Red");
			m_playerBgBlue = m_resultUI.GetUIComponentList("image.playerBg.Blue");
			m_imageNRanks = m_resultUI.GetUIComponentList("image.NRank");
			m_imagePlayers = m_resultUI.GetUIComponentList("image.player");
			m_imageWinners = m_resultUI.GetUIComponentList("image.Prizewinner");
			m_textPlayerNames = m_resultUI.GetUIComponentList("text.playerName");
			m_textPlayerLevels = m_resultUI.GetUIComponentList("text.playerLevel");
			m_textTime = m_resultUI.GetUIComponent("text.Time");
			m_textEnemy = m_resultUI.GetUIComponent("text.Enemy");
			m_imageCoin = m_resultUI.GetUIComponent("image.Coin");
			m_imageTicket = m_resultUI.GetUIComponent("image.Ticket");
			m_textCoin = m_resultUI.GetUIComponent("text.Coin");
			m_textTicket = m_resultUI.GetUIComponent("text.Ticket");
			m_buttonContinue = m_resultUI.GetUIComponent("button.Continue");
			m_buttonBack = m_resultUI.GetUIComponent("button.Back");
			// These two handlers are the same exits that the timeout in OnUpdate and the device
			// back key reach, so changes to the leave or continue flow belong in them.
			m_buttonContinue.AddDecideEventListener(this.OnButtonContinue);
			m_buttonBack.AddDecideEventListener(this.OnButtonBack);

			// 続けるは押せない状態にしておく.
			m_buttonContinue.SetComponentInteractable(false);

			m_objectWins = m_resultUI.GetUIComponentList("Win");
			m_imagePlayerWins = new List<BomUIComponentList>();
			// Builds one list per player slot, numbered from 1: with four entries in m_player this
			// reads Win.player1.Char to Win.player4.Char, so index 0 of m_imagePlayerWins belongs
			// to player1.
			for (int i = 1; i <= m_player.Count; i++)
			{
				var list = new BomUIComponentList();
				m_resultUI.GetUIComponentList(list, "Win.player" + i + ".Char");
				m_imagePlayerWins.Add(list);
			}

			BattleResultData battleResult = BomGameEngine.GetCommonWork().PlayData.battleResult;
			List<Garvetra.Bom.Net.Battle.BattleResult> netBattleResults = battleResult.netBattleResult;
			// Without a network result list, empty objects are created instead, so the UI update
			// code does not meet null fields.
			if (netBattleResults != null)
			{
				m_battleResult = battleResult;
				// Find picks this client's own entry by matching PlayerIndex against myPlayerNo;
				// if no entry matches, it yields the type's default value.
				m_netBattleResult = netBattleResults.Find(i => i.PlayerIndex == m_battleResult.myPlayerNo);
				// Sorted by ascending Rank for display, e.g. ranks 3, 1, 2 become 1, 2, 3; OrderBy
				// keeps the received order for equal ranks.
				m_netBattleResults = netBattleResults.OrderBy(i => i.Rank).ToList();
			}
			else
			{
				m_battleResult = new BattleResultData();
				m_netBattleResult = new Garvetra.Bom.Net.Battle.BattleResult();
				m_netBattleResults = new List<Garvetra.Bom.Net.Battle.BattleResult>();
			}

			m_numberAssetData = NumberAssetData.GetAsset("NRank");

			// 勝利BGMを流す.
			m_uiController.PlayBGM(USnd.USndDefine.Label.BG_RESULT);

			//-------UI初期化系はここまでにとどめておく--------
			OnUpdateSceneUI();

			BomSocial.Unlocking("ACHIEVEMENT_ID_PLACEHOLDER");

			// リクエスト.
			this.RequestGetFriendResult();
		}

		/// <summary>
		/// 毎フレーム呼ばれます.
		/// </summary>
		public override void OnUpdate()
		{
			// j is fixed at MAX_NUM, so with only SYSTEM defined this executes priority 0 once per
			// frame.
			for (int j = (int)TASK_TYPE.MAX_NUM, priority = (int)TASK_TYPE.SYSTEM; priority < j; ++priority)
			{
				m_taskManager.Execute(priority);
			}

			// A negative m_timer means the countdown is off, and Task_Finish starts it at 0.
			// Example: at 34.99 seconds, a 0.02-second frame brings the timer to 35.01, the
			// continue handler runs and sets it back to -1, and counting stops even if that
			// handler returns early.
			if (0f <= m_timer && m_timer < TIMEOUT)
			{
				m_timer += Time.deltaTime;
				if (TIMEOUT <= m_timer)
				{
					// 猶予時間が経ったので、抜ける.
					this.OnButtonContinue(null);
				}
			}
		}

		/// <summary>
		/// プレイヤーナンバーから通信対戦ユーザー情報を取得.
		/// </summary>
		/// <returns>通信対戦ユーザー情報.</returns>
		/// <param name="playerIndex">プレイヤーナンバー.</param>
		public OnlineBattleUser GetOnlineBattleUser(int playerIndex)
		{
			// m_users stays null until the friend-result response succeeds, so lookups made before
			// that, or after a failed request, return null.
			if (m_users != null)
			{
				// This is a linear scan: if several users share a playerIndex the first one wins,
				// and an index that no user has also returns null.
				for (int i = 0; i < m_users.Count; i++)
				{
					OnlineBattleUser user = m_users[i];
					if (user.playerIndex == playerIndex)
					{
						return user;
					}
				}
			}

			return null;
		}

		private void GotoHomeSequence()
		{
			StartBlind(() =>
			{
				BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
			});
		}

		private void GotoFriendMatchingPreparationSequence()
		{
			StartBlind(() =>
			{
				// The interstitial ad is opened first, and the change to the preparation sequence
				// runs in its callback whatever the success flag says.
				BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(BomType.AD_LOCATION.AdFriendsOut, (success) =>
				{
					BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingPreparationSequence());
				});
			});
		}

		private void GotoFriendMatchingSequence(bool isParent, RoomData roomData, Garvetra.Bom.Net.Matching.MatchingGroup lastMatchingGroup, bool isLastRandomStage)
		{
			StartBlind(() =>
			{
				// The third argument is passed as null; the room data, matching group and
				// random-stage flag come from the finished battle's PlayData.
				FriendMatchingSequence.ChangeSequence(isParent, roomData, null, lastMatchingGroup, isLastRandomStage);
			});
		}

		/// <summary>
		/// ユーザが「抜ける」を選択した時。サーバと通信.
		/// </summary>
		public override void OnEscape()
		{
			// The back request is ignored while the UI controller reports everything locked.
			if (m_uiController.IsLockedAll())
			{
				return;
			}

			// ルームデータ削除.
			BomGameEngine.GetInstance().GetWebApiController().RequestClearFriendRoom(() =>
			{
				// The move to the preparation screen waits until the room-clear request has called
				// back.
				GotoFriendMatchingPreparationSequence();
			});
		}

		/// <summary>
		/// ▼「抜ける」を押した時のコールバック.
		/// </summary>
		/// <param name="data">UIから送られてくる情報を持つ構造体.</param>
		private void OnButtonBack(LORBERIA.UIEventData data)
		{
			// Stops the countdown so that the timeout cannot also trigger the continue path once
			// leaving has begun.
			m_timer = -1f;
			this.OnEscape();
		}

		/// <summary>
		/// ▼「続ける」を押した時のコールバック.
		/// </summary>
		/// <param name="data">UIから送られてくる情報を持つ構造体.</param>
		private void OnButtonContinue(LORBERIA.UIEventData data)
		{
			// All four values come from the PlayData of the battle just played, so continuing
			// reuses the same room, parent role and matching group.
			var isParent = BomGameEngine.GetCommonWork().PlayData.isFriendRoomParent;
			var roomData = BomGameEngine.GetCommonWork().PlayData.friendRoomData;
			var lastMatchingGroup = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
			var isLastRandomStage = BomGameEngine.GetCommonWork().PlayData.isFriendRandomStage;
			// The timer is cleared before the checks, so a failed check, including one reached
			// through the timeout call, leaves the countdown off instead of firing again.
			m_timer = -1f;

			// アバターの選択状態を確認.
			if (!m_uiController.CheckAvatar())
			{
				return;
			}

			// Any non-zero isTreat counts as true; the room creator (isParent) goes through the
			// create-room coin check and a joiner through the join-room check.
			var isTreat = roomData.isTreat != 0;
			if (isParent)
			{
				// ルームを作成できるか.
				if (!m_uiController.CheckCreateFriendRoomCoin(isTreat))
				{
					return;
				}
			}
			else
			{
				// ルームに参加できるか.
				if (!m_uiController.CheckJoinFriendRoomCoin(isTreat))
				{
					return;
				}
			}

			// マッチングが結成で、プレイヤー数が足りている.
			this.GotoFriendMatchingSequence(isParent, roomData, lastMatchingGroup, isLastRandomStage);
		}

		/// <summary>
		/// サーバーにフレンド対戦結果のリクエスト.
		/// </summary>
		private void RequestGetFriendResult()
		{
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			// The locally recorded battle result is exported into a dictionary and sent as the
			// play_data argument.
			Dictionary<string, object> battleResults = playData.battleResult.ExportComBattleResult();

			// The connecting indicator polls this flag through the lambda and stays up until
			// OnRequestGetFriendResultEnd clears it.
			m_isConnecting = true;
			m_uiController.StartConnecting(() => { return m_isConnecting; });
			BomWebApi.Request<FriendBattleEvidence>("onlinebattle.GetFriendResult", this.OnRequestGetFriendResultEnd,
				"play_data", battleResults);
		}

		/// <summary>
		/// フレンド対戦結果のサーバーからのレスポンス.
		/// </summary>
		/// <param name="err">エラー情報.</param>
		/// <param name="data">レスポンスデータ.</param>
		private void OnRequestGetFriendResultEnd(BomWebApiError err, FriendBattleEvidence data)
		{
			// The flag is cleared before anything else so that the indicator closes on both
			// success and error.
			m_isConnecting = false;
			if (err != null)
			{
				// On error a retry popup is shown. Its first action repeats the request unless the
				// server reported USER_ERROR, in which case the result scene starts anyway. Its
				// second action starts the result scene without user data, so m_users stays null.
				PopupSequence.OpenRetryPopup(err.Message, string.Empty, "lang:RetryPopup.Text.Attention.BattleEnd",
					new Action(() =>
					{
						if (err.ResultCode != Garvetra.Wt.WebApiResultCodes.USER_ERROR)
						{
							RequestGetFriendResult();
						}
						else
						{
							StartResultScene();
						}
					}),
					new Action(() =>
					{
						StartResultScene();
					}));
				return;
			}

			// m_users is stored before StartResultScene so that the UI update it performs can find
			// each user through GetOnlineBattleUser.
			m_users = data.friendBattleUsers;
			// ユーザー情報取れた!
			StartResultScene();
		}

		/// <summary>
		/// リザルトシーンの開始.
		/// </summary>
		private void StartResultScene()
		{
			this.SanityDestroyGameUI();
			// The scene UI is refreshed a second time because m_users may now be set; the refresh
			// in OnInitialize ran before any response.
			OnUpdateSceneUI();

			// The tasks are queued only once the scene has started. Task_Information is queued
			// with 8 as its parameter, ahead of Task_Finish, on the same SYSTEM priority.
			this.StartScene(() =>
			{
				DisableUserStatusInteractable();

				// リザルトのインフォメーション実行.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 8);

				// 勝利処理の終了タスク.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Finish);
			});
		}

		/// <summary>
		/// 勝利処理が終わったら続けるボタンを押せるようにする.
		/// </summary>
		/// <param name="tThis">タスクの実行者.</param>
		/// <param name="nExecNum">実行回数.</param>
		/// <param name="fExecSec">実行開始してからの時間.</param>
		/// <param name="tParam">パラメータ.</param>
		/// <returns>継続する場合はtrue、終了する場合はfalse.</returns>
		private bool Task_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Starts the TIMEOUT countdown and unlocks the continue button, which OnInitialize
			// disabled. Returning true ends the task after this one run; the tasks in this code
			// use true to mean done and false to mean run again.
			m_timer = 0f;
			m_buttonContinue.SetComponentInteractable(true);
			return true;
		}
	}
}
