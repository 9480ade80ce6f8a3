/*
 * Decides when a battle stage has ended and drives everything after that: pausing units, showing
 * the result pop and stage messages, offering a continue or retry, and changing to the next
 * sequence. All work runs as tasks in category queues of m_taskManager, which OnEventUpdate steps
 * each frame. INITIALIZE runs on its own until it is empty; after that, SYSTEM through PAUSE run
 * unless the event is paused. Task_Initialize queues one detection task chosen by rule, network
 * and dummy mode. When a detection task sees the end, it hands off to GoToFinish or
 * Task_NetFinish, and each step in that chain queues the next one into SYSTEM. A task returns
 * false to run again next frame and true to leave its queue; state is shared through CommonWork
 * and the mode fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using USnd;

using Garvetra.Bom.Net.Battle;

namespace Bom
{
	// クリア判定イベント
	public class ClearCheckEvent : UnitEvent
	{
		// 通信対戦でのルールの呼び名（TIME: 制限時間内の生き残り戦。死んだら決着）
		public static class RULE_TYPE { public const BomType.RULE_TYPE TIME = BomType.RULE_TYPE.NORMAL; }

		/// <summary>
		/// Task categories of m_taskManager. Their numeric order is the order OnEventUpdate runs
		/// them each frame, so a new category must sit before MAX_NUM or it is never run.
		/// </summary>
		enum TASK_TYPE
		{
			/// <summary>
			/// Runs on its own: while this queue holds a task, no other category is executed.
			/// </summary>
			INITIALIZE		= 0,
			SYSTEM			,
			BATTLE_SE		,
			BATTLE_GRAPHICS	,
			RAISE			,
			HURRY			,
			DEAD_UI			,
			EXIT			,
			PAUSE			,
			/// <summary>
			/// A count of categories, not a category. The loop in OnEventUpdate stops just before
			/// it.
			/// </summary>
			MAX_NUM			,
		}

		/// <summary>
		/// Chooses which detection task Task_Initialize queues. To change it at runtime, call
		/// SetRuleType so the queues are rebuilt.
		/// </summary>
		[SerializeField]
		private BomType.RULE_TYPE m_ruleType;					//! ゲームモード
		/// <summary>
		/// When set, offline NORMAL battles use Task_CheckClearNormalDummyNet, a loss leads to the
		/// quick-retry popup, and GoToResult builds a local result instead of using a server
		/// result.
		/// </summary>
		[SerializeField]
		private bool m_dummyNetBattle;							//! ダミー通信対戦
		/// <summary>
		/// When set, the Hurry pop can be skipped, a continue keeps the running timer and shortens
		/// the barrier, and the battle ends in GoToPracticeResult.
		/// </summary>
		[SerializeField]
		private bool m_practiceBattle;							//! 修行バトル

		/// <summary>
		/// One queue per TASK_TYPE. Each Task_Wait-then-action pair added below relies on the tasks
		/// of one category running one after another. Different categories advance side by side in
		/// the same frame.
		/// </summary>
		private LORBERIA.TaskManager m_taskManager			// タスクマネージャー
			= new LORBERIA.TaskManager( (int)TASK_TYPE.MAX_NUM + 1, 50, 1000 );
		/// <summary>
		/// Every button of the popups opened in Task_QuickRetryConfirm sets this to true. That task
		/// only finishes once it is true.
		/// </summary>
		private bool m_isPopupEnd;

		///////////////////////////////////////////////////////////////////////////////////////////////

		// 更新
		protected override void OnEventUpdate()
		{
			// Nothing else runs until Task_Initialize has returned true, so detection, Hurry and
			// Pause tasks never see a battle that is only half set up.
			if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == false) {
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				return;
			}

			// ポーズ中ならチェックしない
			if (this.IsPause() == true) {
				return;
			}

			// Steps SYSTEM through PAUSE in enum order, once each per frame. For example, a result
			// step in SYSTEM and the pause-button hiding in PAUSE both advance in the same frame.
			for (int i = 1, max = (int)TASK_TYPE.MAX_NUM; i<max; ++i) {
				m_taskManager.Execute(i, true);
			}
		}

		// 破棄時
		protected override void OnDestroy()
		{
			// Drops the shared reference so CommonWork does not keep pointing at a destroyed
			// event. DestroyUnitGameObject does the same.
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if (commonWork != null) {
				commonWork.ClearCheckEvent = null;
			}
			base.OnDestroy();
		}

        /// <summary>
        /// ユニット初期化実行
        /// </summary>
        public override void InitGameUnit()
        {
            base.InitGameUnit();
            // The check keeps repeated init calls from queuing Task_Initialize twice.
            if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
                m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
            }
        }

        /// <summary>
        /// ユニットリセット実行
        /// </summary>
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();
            // Empties every category, including any end sequence already under way.
            m_taskManager.RemoveAll();
        }

		/// <summary>
		/// ユニット破棄実行
		/// </summary>
		public override void DestroyUnitGameObject()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if (commonWork != null) {
				commonWork.ClearCheckEvent = null;
			}

			base.DestroyUnitGameObject();
		}

		/// <summary>
		/// ゲームモード取得
		/// </summary>
		public BomType.RULE_TYPE GetRuleType()
		{
			return m_ruleType;
		}

		/// <summary>
		/// ゲームモード設定
		/// </summary>
		/// <param name="type">対象のゲームモード</param>
		public void SetRuleType( BomType.RULE_TYPE type )
		{
			m_ruleType = type;
			// Clearing first drops the detection task that was chosen for the old rule. The
			// re-queued Task_Initialize then picks one for the new rule.
			m_taskManager.RemoveAll();
			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
		}

		public bool IsDummyNetBattle() { return m_dummyNetBattle; }
		public bool IsPracticeBattle() { return m_practiceBattle; }

		// ゲーム終了時のポーズ化
		private void SetGameEndPause( bool enable, bool isEnemyPause = true )
		{
			// Called with true at the end of a battle and with false on a continue. GoToFinish
			// passes isEnemyPause false, so enemies keep moving until Task_StopSystem pauses them
			// as well.
			var commonWork = BomGameEngine.GetCommonWork();

			// ボム
			var bombs = commonWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.BOMB );
			foreach (Bomb bomb in bombs) {
				bomb.SetPause( enable );
			}

			// Only the first PressureBlockEvent found under the main background is paused.
			PressureBlockEvent pressureBlock
				= commonWork.MainBackGround.GetComponentInChildren<PressureBlockEvent>();
			if (pressureBlock != null) {
				pressureBlock.SetPause( enable );
			}

			// 敵
			if (isEnemyPause == true) {
				var enemys = commonWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
				foreach (var enemy in enemys) {
					enemy.SetPause( enable );
				}
			}
		}

		// イベント停止
		private void StopEvent()
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork != null) {
				// Every event unit except this one has its component disabled, so their updates
				// stop while this event's own tasks keep running through to the result.
				var events = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.EVENT );
				foreach (var e in events) {
					if (e == this) {
		                continue;
		            }

					e.enabled = false;
				}
			}
		}

		private BomUIController.BattlePopType GetRankBattlePop( int rank )
		{
			// Maps ranks 1 to 4 onto their result pops. Any other rank, such as 0 or 5, keeps
			// StageClear.
			var battlePop = BomUIController.BattlePopType.StageClear;
			switch (rank)
			{
			default:		break;
							case	1:	battlePop = BomUIController.BattlePopType.GameResult1;	break;
							case	2:	battlePop = BomUIController.BattlePopType.GameResult2;	break;
							case	3:	battlePop = BomUIController.BattlePopType.GameResult3;	break;
							case	4:	battlePop = BomUIController.BattlePopType.GameResult4;	break;
			}
			return battlePop;
		}

		// ポーズ、グラフィック無効化
		private void SetGameEndGraphicsEnable( bool enable )
		{
			{
				// 敵
				var commonWork = BomGameEngine.GetCommonWork();
				// Enemies. Dead EnemyBomberMan units stay hidden when graphics are turned back on,
				// and their chat icon is hidden in both directions.
				var list = commonWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
				foreach (var unit in list) {
					if (unit is EnemyBomberMan) {
						var enemy = unit as EnemyBomberMan;

						if ((enable == true) && (enemy.IsDead() == true)) {
							continue;
						}

						unit.SetGraphicsEnableAll( enable );
						enemy.SetChatIconGraphicsEnable(false);

					}
					else {
						unit.SetGraphicsEnableAll( enable );
					}
				}
			}

			{
				// プレイヤー
				var commonWork = BomGameEngine.GetCommonWork();
				// Players. The foreach casts each unit to Player, and only units that are also
				// EnemyBomberMan are changed. Any other player unit's graphics are left as they
				// are.
				var list = commonWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );
				foreach (Player unit in list) {

					if ((!(unit is EnemyBomberMan)))
					{
						continue;
					}

					if ((enable == true) && (unit.IsDead() == true)) {
						continue;
					}

					unit.SetGraphicsEnableAll( enable );
					unit.SetChatIconGraphicsEnable(false);
				}
			}
		}

		// 終了処理へ
		private void GoToFinish( Bom.Character.CONTROL_TYPE finishType, float waitTime=0 )
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// isGameEnd is raised at once, so other code sees the end before any of the queued
			// steps below run.
			commonWork.PlayData.isGameEnd = true;
			commonWork.GameTimer.StopTimer();

			// Bombs and pressure blocks stop now. Enemies keep moving until Task_StopSystem runs.
			SetGameEndPause( true, false );

			// プレイヤーが死んだら、コイン、タイムスコアUIはポーズ化する
			if (finishType == Bom.Character.CONTROL_TYPE.KILL) {

				// Coin and time items are frozen only on a player death. Task_ExecuteContinue
				// unfreezes them.
				var itemList = commonWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ITEM );
				foreach (Item item in itemList) {
					if ((item is CoinItem) || (item is TimeItem)) {
						item.SetPause( true );
					}
				}
			}

			// ちょっと待つ
			if (0 < waitTime) {
				// Any positive waitTime queues the same one-second wait; its value only decides
				// whether the wait is queued. For example, GoToFinish(WIN, 1) delays StopSystem by
				// 1 s, while GoToFinish(WIN) does not.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Wait, 1f, false );
			}

			// These go into SYSTEM behind the detection task that called this method, so they
			// start after that task returns true.
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_StopSystem );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Finish, finishType );
		}

		// リザルトへ
		private void GoToResult()
		{
			var cgEngine = BomGameEngine.GetInstance();
			var gameLevelFlow = cgEngine.GetGameLevelFlow();
			var levelParam = gameLevelFlow.GetNowLevelParameter<BattleParameter>();
			var sequenceMng = cgEngine.GetSequenceManager();

			// A dummy battle has no server result, so an OnlineBattleEvidence is filled in locally
			// and handed to the net result sequence.
			if (m_dummyNetBattle == true) {
				// 対戦終了証明
				var cwork = BomGameEngine.GetCommonWork();

				long playerID = cwork.ServerData.userAuthData.GetPlayerIdLong();
				var evidence = new OnlineBattleEvidence();
				evidence.onlineBattleResult = new OnlineBattleResult();

				var playerList = new List<Player>(4);
				playerList.Add( cwork.Player );
				// The local player comes first, then the sub players by ascending deadTime. The
				// list index becomes the rank, so the local player always gets rank 1.
				playerList.AddRange( cwork.SubPlayer.OrderBy( p => p.GetPlayData().deadTime ).ToList() );

				int playerNo = 0;
				foreach (var player in playerList) {
					// 結果
					var user = new OnlineBattleUser();
					user.avatarAssetId = player.GetStatusData().playerType;	// 「アバターの種類」アバターリストのtype
					user.avatarId = 0;
					user.battleRank = playerNo + 1 ;
					// The first entry gets 4; every other entry gets 2.
					user.battleResult = (playerNo == 0) ? 4 : 2;
					user.iconId = 0;
					user.kills = 0;
					user.level = 1;
					user.name = player.GetPlayerName();
					// Only the unit with playerColor 0 carries the logged-in player's ID; all
					// others get 0.
					user.playerId = (player.GetStatusData().playerColor == 0) ? (int)playerID : 0;
					user.playerIndex = player.GetStatusData().playerColor;
					// Milliseconds between the time limit and the death time. For example, a limit
					// of 180 and a deadTime of 45.5 give (180 - 45.5) * 1000 = 134500.
					user.playTime = (int)( ( cwork.GameTimer.GetTimeLimit() - player.GetPlayData().deadTime ) * 1000 );
					user.rank = 0;
					user.rankType = 0;
					user.rankVar = 0;

					evidence.onlineBattleUsers.Add( user );

					playerNo++;
				}

				// 取得獲得BP
				var requireBp = new RequireBp();
				// Fixed BP values, and the rank values below are fixed too; nothing here depends
				// on how the battle went.
				requireBp.rank = 0;
				requireBp.min = 0;
				requireBp.max = 90;

				evidence.onlineBattleResult.requireBpList.Add( requireBp );
				evidence.onlineBattleResult.afterBpTotal = 90;
				evidence.onlineBattleResult.bpTotal = 90;

				// ランク
				evidence.onlineBattleResult.beforeRank = 0;
				evidence.onlineBattleResult.beforeRankType = 1;
				evidence.onlineBattleResult.beforeRankVar = 11;	// 旧
				evidence.onlineBattleResult.afterRank = 1;
				evidence.onlineBattleResult.afterRankType = 1;
				evidence.onlineBattleResult.afterRankVar = 10;	// 新

				// リザルトへ
				sequenceMng.Change( new NetBattleResultSequence(evidence) );
			}
			else
			if (m_practiceBattle) {
				sequenceMng.Change( new HomeSequence() );
			}
			else
			if ((levelParam == null) || (levelParam.battleType != BattleParameter.BattleType.Friend)) {
				sequenceMng.Change( new NetBattleResultSequence() );
			}
			else {
				sequenceMng.Change( new FriendBattleResultSequence() );
			}
		}

		// 修行結果へ
		private void GoToPracticeResult()
		{
			var sequenceMng = BomGameEngine.GetInstance().GetSequenceManager();

			// ゲーム中でないとそもそも無効?
			if ( sequenceMng.GetNowSequence() is HomeSequence ||
				 BomGameEngine.GetInstance().GetUIController().IsLocked(BomUIController.Lock.Blind) ) {
				// Leaves when already at home or while the blind lock is held, so a second call
				// does not open the result popup again.
				return;
			}

			var playData = BomGameEngine.GetCommonWork().PlayData;

			BomGameEngine.GetInstance().GetUIController().StopBGM();

			// 修行結果表示
			BomGameEngine.GetInstance().GetUIController().PlayBGM( USnd.USndDefine.Label.BG_RESULT );

			// BattlePopを停止させるためにエフェクトを無効化
			BomGameEngine.GetInstance().GetUIController().DisableBattlePopParticles();
			// The retry callback restarts through QuickRetryGameSequence. The end callback shows
			// an interstitial and goes home whether or not the ad succeeded.
			PracticeResultPopupSequence.StartSequence(
				playData.battleResult,
				() => {
					// 「もう1度」
					BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
						BomGameEngine.GetInstance().GetUIController().StopBGM();
						BomGameEngine.GetInstance().GetUIController().PlayBGM( USnd.USndDefine.Label.BG_MENU );
						sequenceMng.Change( new QuickRetryGameSequence() );
					});
				},
				() => {
					// 「おわる」
					BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
						BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(BomType.AD_LOCATION.AdShugyoToHome, (bool success) => {
							sequenceMng.Change( new HomeSequence() );
						});
					});
				}
			);
		}

		///////////////////////////////////////////////////////////////////////////////////////////////

		// ゲーム終了検知 タスク：初期化
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Returning true here removes the task at once, so an already initialized event queues
			// nothing new.
			if( IsInitialized() == true ){ return true; }

			var cwork = BomGameEngine.GetCommonWork();

			if (cwork == null) {

				return false;
			}

			// Registers itself only when no other ClearCheckEvent is set. OnDestroy and
			// DestroyUnitGameObject clear the reference again.
			if (cwork.ClearCheckEvent == null) {
				cwork.ClearCheckEvent = this;
			}

			// Retries every frame until a player exists and the game has started.
			if ((cwork.Player == null) || (cwork.PlayData.isGameStart == false)) {
				return false;
			}


			var netBattleMng = BomGameEngine.GetInstance().GetNetBattleManager();

			switch (m_ruleType)
			{
			// Any rule not listed below falls through to the NORMAL handling.
			default:
			case BomType.RULE_TYPE.NORMAL:	// デフォルト
				if (netBattleMng.IsNetworkBattle() == true) {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetCheckClearNormal );	// ネットワーク対戦検知
				}
				else
				if (m_dummyNetBattle == true) {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearNormalDummyNet );
				}
				else {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearNormal );
				}
				break;
			case BomType.RULE_TYPE.STAR:	// スター
				if (netBattleMng.IsNetworkBattle() == true) {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetCheckClearStar );	// ネットワーク対戦検知
				}
				else {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearStar );
				}
				break;
			case BomType.RULE_TYPE.ESCAPE:	// にげる
				if (netBattleMng.IsNetworkBattle() == true) {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetCheckClearEscape );	// ネットワーク対戦検知
				}
				else {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearEscape );
				}
				break;
			case BomType.RULE_TYPE.CROWN:	// 王冠
				if (netBattleMng.IsNetworkBattle() == true) {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetCheckClearCrown );	// ネットワーク対戦検知
				}
				else {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearCrown );
				}
				break;
			case BomType.RULE_TYPE.BONUS:	// ボーナス
				if (netBattleMng.IsNetworkBattle() == true) {
					// Online BONUS reuses the NORMAL network check, which only waits for the
					// server's game-end state and opens the death UI.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetCheckClearNormal );	// ネットワーク対戦検知
				}
				else {
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_CheckClearBonus );
				}
				break;
			}

			// BONUS gets neither the Hurry pop nor the pause-button hiding. Online battles get
			// Hurry but no Pause task.
			if (m_ruleType != BomType.RULE_TYPE.BONUS) {
				m_taskManager.Add( (int)TASK_TYPE.HURRY, Task_Hurry );

				if (netBattleMng.IsNetworkBattle() == false) {
					m_taskManager.Add( (int)TASK_TYPE.PAUSE, Task_Pause );
				}
			}

			// Returning true after this removes the task, which lets OnEventUpdate move on to the
			// other categories.
			InitializeFinished();
			return true;
		}

		// 飛ばされプレイヤーの起こし
		private bool Task_RaisePlayer( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			// Waits while the player object is inactive, then sends APPEAR once and finishes.
			if ((cwork.Player == null) || (cwork.Player.gameObject.activeSelf == false)) {
				return false;
			}

			cwork.Player.Control( (int)Bom.Character.CONTROL_TYPE.APPEAR );

			return true;
		}

		// 焦りを促す
		private bool Task_Hurry( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			// Practice only: if the first run already finds 42 s or less left, the task ends
			// without a pop. This happens after a continue that kept the timer at, say, 30 s.
			if ((m_practiceBattle == true) && (nExecNum == 1) && ( cwork.GameTimer.GetRemainingTime() <= 42f ) ) {
				return true;
			}

			// Polls until 42 s or less remain. The Hurry pop and its sound then play once and the
			// task ends.
			if (cwork.GameTimer.GetRemainingTime() > 42f) {
				return false;
			}

			var popType = BomUIController.BattlePopType.Hurry;

			BomGameEngine.GetInstance().GetUIController().StartBattlePop( popType );
			BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( popType );
			return true;
		}

		// 残り時間が2秒を切ったらポーズボタンを隠す
		private bool Task_Pause( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null || cwork.GameUI == null) {
				return false;
			}

			float remaining = cwork.GameTimer.GetRemainingTime();
			// Returns false in every branch, so this task stays queued for the whole battle and
			// only goes away when the queues are cleared.
			if (remaining <= 0f) {
				return false;
			}

			// Hides the button while 0 < remaining <= 2, for example at 1.5 s. Task_ContinueCheck
			// and Task_ExecuteContinue show it again.
			var willReturn= (2f < remaining);
			if (!willReturn) {
				var button = cwork.GameUI.GetUIComponent("Pause");
				if (button != null) {
					button.SetVisibility(false);
				}
			}

			return false;
		}

		// 時間経過
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// A null parameter means no wait: the first run, with fExecSec 0, already passes. The
			// parameter must be a boxed float such as 1f, because it is unboxed as float.
			float waitTime = 0f;
			if (tParam != null) {
				waitTime = (float)tParam;
			}

			// まだ待機しないと行けない
			if (fExecSec < waitTime) {
				return false;
			}

			return true;
		}

		// コインを待つ
		private bool Task_WaitCoin( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			// Finishes only once no CoinItem units are left in the item list.
			var list = cwork.UnitContainer.GetTypeListFilter<CoinItem>( BomType.UNIT_TYPE.ITEM );

			// まだ存在していたら待機
			if (0 < list.Count) {
				return false;
			}

			return true;
		}

		// ゲーム終了検知 通常
		private bool Task_CheckClearNormal( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			// No decision while any explosion unit exists, so a death or kill from a blast in
			// progress is judged only after it has settled.
			var expUnits = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.EXPLOSION );
			if (expUnits.Count != 0) {
				return false;
			}

			// Death is checked before the time limit, so dying just as time runs out ends as KILL,
			// not TIMEUP.
			if (playerUnit.IsDead() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.KILL );
				return true;
			}

			if (cwork.GameTimer.IsTimeLimit() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.TIMEUP );
				return true;
			}

			// The enemy checks wait until every CharacterPopEvent has finished, so an empty enemy
			// list between spawns is not read as a win.
			var eventList = cwork.UnitContainer.GetTypeListFilter<CharacterPopEvent>( BomType.UNIT_TYPE.EVENT );
			foreach (CharacterPopEvent e in eventList) {
				if (e.IsPopFinished() == false) { return false; }
			}

			var enemyList = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
			// No enemies at all: the win comes at once.
			if (enemyList.Count == 0) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN );
				return true;
			}

			bool isAllDeadEnemy = true;
			foreach (Character enemyPlayer in enemyList) {
				if (enemyPlayer.IsDead() == true) { continue; }

				isAllDeadEnemy = false;
				break;
			}

			// Enemies exist but all are dead: the win comes with the one-second wait in
			// GoToFinish.
			if (isAllDeadEnemy == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN, 1 );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 スター
		private bool Task_CheckClearStar( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			// On death, a 5 s wait and a revive are queued once. The RAISE check keeps them from
			// being queued again on every frame the player stays dead.
			if ((playerUnit.IsDead() == true) && (m_taskManager.IsEmpty((int)TASK_TYPE.RAISE) == true)) {

				// 復帰
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_Wait, 5f );
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_RaisePlayer );

				return false;
			}

			if (cwork.GameTimer.IsTimeLimit() == true) {
				// 自分のスター数
				var starNum = playerUnit.GetStarNum();

				// CPUの最大スター数
				int highNum = 0;
				// Finds the highest star count among the sub players. With no sub players it stays
				// 0.
				foreach (var cpu in cwork.SubPlayer) {
					if (highNum < cpu.GetStarNum()) {
						highNum = cpu.GetStarNum();
					}
				}

				// Player 4 against best CPU 3 gives WIN, 3 against 3 gives DRAW, and 2 against 3
				// gives KILL.
				if (highNum < starNum) {
					GoToFinish( Bom.Character.CONTROL_TYPE.WIN );
				}
				else
				if (highNum == starNum) {
					GoToFinish( Bom.Character.CONTROL_TYPE.DRAW );
				}
				else {
					GoToFinish( Bom.Character.CONTROL_TYPE.KILL );
				}
				return true;
			}

			return false;
		}

		// ゲーム終了検知 にげる
		private bool Task_CheckClearEscape( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			if ((playerUnit.IsDead() == true) && (m_taskManager.IsEmpty((int)TASK_TYPE.RAISE) == true)) {

				// 復帰
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_Wait, 5f );
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_RaisePlayer );

				return false;
			}

			// The player's door is checked before any CPU, so if both reach a door on the same
			// frame the player wins.
			if (playerUnit.IsDoor() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN );
				return true;
			}

			foreach (var cpu in cwork.SubPlayer) {
				if (cpu.IsDoor() == true) {
					GoToFinish( Bom.Character.CONTROL_TYPE.KILL );
					return true;
				}
			}

			// Nobody escaped before time ran out, so the result is DRAW.
			if (cwork.GameTimer.IsTimeLimit() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.DRAW );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 王冠
		private bool Task_CheckClearCrown( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			// Reads cwork without the null check the other detection tasks make.
			var playerUnit = cwork.Player;

			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			if ((playerUnit.IsDead() == true) && (m_taskManager.IsEmpty((int)TASK_TYPE.RAISE) == true)) {

				// 復帰
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_Wait, 5f );
				m_taskManager.Add( (int)TASK_TYPE.RAISE, Task_RaisePlayer );

				return false;
			}

			if (cwork.GameTimer.IsTimeLimit() == true) {

				// At time up, holding the crown wins; anything else ends as TIMEUP.
				if (playerUnit.IsCrown() == true) {
					GoToFinish( Bom.Character.CONTROL_TYPE.WIN, 0f );
				}
				else {
					GoToFinish( Bom.Character.CONTROL_TYPE.TIMEUP );
				}

				return true;
			}

			return false;
		}

		// ゲーム終了検知 ボーナス
		private bool Task_CheckClearBonus( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();

			// Bonus stages only end by time, and always as WIN.
			if (cwork.GameTimer.IsTimeLimit() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 ダミーネット対戦
		private bool Task_CheckClearNormalDummyNet( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			// 爆発が残っている場合はまだ判定しない
			var expUnits = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.EXPLOSION );
			if (expUnits.Count != 0) {
				return false;
			}

			// 悪魔襲来イベントが発生中か
			var eventList = cwork.UnitContainer.GetTypeListFilter<CharacterPopEvent>( BomType.UNIT_TYPE.EVENT );
			foreach (CharacterPopEvent e in eventList) {
				if (e.IsPopFinished() == false) { return false; }
			}

			// CPU終了
			var enemyList = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
			// Unlike Task_CheckClearNormal, this check has no time-limit branch.
			if (enemyList.Count == 0) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN );
				return true;
			}

			// 相手が死ぬと勝ちになるので
			bool isAllDeadEnemy = true;
			foreach (Character enemyPlayer in enemyList) {
				if (enemyPlayer.IsDead() == true) { continue; }

				isAllDeadEnemy = false;
				break;
			}

			// Enemies are checked before the player, so if both die in the same blast the result
			// is WIN.
			if (isAllDeadEnemy == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.WIN, 1 );
				return true;
			}

			// プレイヤー終了
			if (playerUnit.IsDead() == true) {
				GoToFinish( Bom.Character.CONTROL_TYPE.KILL );
				return true;
			}

			return false;
		}

		// ゲーム終了停止
		private bool Task_StopSystem( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			// Now the full pause, enemies included. GoToFinish only paused bombs and pressure
			// blocks.
			cwork.GameTimer.StopTimer();
			SetGameEndPause(true);

			// 各種グラフを無効化
			SetGameEndGraphicsEnable( false );

			// SEを無効化
			m_taskManager.Add( (int)TASK_TYPE.BATTLE_SE, Task_Wait, 1f );
			m_taskManager.Add( (int)TASK_TYPE.BATTLE_SE, Task_BattleSoundEnable, false );
			m_taskManager.Add( (int)TASK_TYPE.BATTLE_GRAPHICS, Task_PlayerKillerUnitGraphicsEnable, true );
			m_taskManager.Add( (int)TASK_TYPE.BATTLE_GRAPHICS, Task_Wait, 1f );
			m_taskManager.Add( (int)TASK_TYPE.BATTLE_GRAPHICS, Task_PlayerKillerUnitGraphicsEnable, false );
			return true;
		}

		// バトルサウンド有効化
		private bool Task_BattleSoundEnable( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool enable = false;
			if (tParam != null) {
				enable = (bool)tParam;
			}

			// Volume is set to either 1 or 0, nothing in between.
			var hash = USnd.USndDefine.Category.SE_BATTLE;

			if (enable == true) {
				BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume( hash, 1 );
			}
			else {
				BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume( hash, 0 );
			}

			return true;
		}

		// プレイヤーの倒した相手のグラフィックを停止
		private bool Task_PlayerKillerUnitGraphicsEnable( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			bool enable = true;
			if (tParam != null) {
				enable = (bool)tParam;
			}

			// プレイヤーの死を受けた敵を特定
			var cwork = BomGameEngine.GetCommonWork();
			// Nothing to do without an active player. The task still returns true so the rest of
			// its queue goes on.
			if (cwork == null ||cwork.Player == null || cwork.Player.gameObject.activeSelf == false) {
				return true;
			}

			int myHash = cwork.Player.GetKillerUnitHash();

			// 終了処理を加味していないので全検知でいいかもしれない
			var list = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
			foreach (var unit in list) {
				// The killer is found by comparing each enemy's GetHashCode with the value the
				// player stored. Only the first match is changed.
				if (unit.GetHashCode() != myHash) {
					continue;
				}

				unit.SetGraphicsEnable( enable );

				break;
			}
			return true;
		}

		// 終了処理へ移行
		private bool Task_Finish( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Defaults to KILL when no type is passed.
			var finishType = Bom.Character.CONTROL_TYPE.KILL;
			if (tParam != null) {
				finishType = (Bom.Character.CONTROL_TYPE)tParam;
			}

			var cwork = BomGameEngine.GetCommonWork();
			var playerUnit = cwork.Player;

			if (playerUnit != null) {
				var type = (int)finishType;
				// BONUS always plays the WIN action, stops all BGM and plays the gong, whatever
				// finishType is.
				if (m_ruleType == BomType.RULE_TYPE.BONUS) {
					type = (int)Bom.Character.CONTROL_TYPE.WIN;
					BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM );	// 結果用に残したいのでここでBGMを全停止する
					BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_GONG, 0, 0 );
				}
				playerUnit.Control( type );
			}

			BomUIController.BattlePopType battlePop = BomUIController.BattlePopType.StageClear;

			var battleResult = cwork.PlayData.battleResult;
			// Total time in milliseconds, rounded up. For example, 59.9421 s gives 59942.1, which
			// becomes 59943.
			battleResult.SetPlayTime( (int)Math.Ceiling(cwork.GameTimer.GetTotalTime() * 1000) );
			// Any other finish type leaves the end status unchanged and pops StageClear.
			if (finishType == Character.CONTROL_TYPE.WIN) {
				battleResult.SetEndStatus( BomType.END_STATUS.CLEAR );
				battlePop = BomUIController.BattlePopType.StageClear;
			}
			else if (finishType == Character.CONTROL_TYPE.KILL) {
				battleResult.SetEndStatus( BomType.END_STATUS.GAME_OVER );
				battlePop = BomUIController.BattlePopType.GameOver;
			}
			else if (finishType == Character.CONTROL_TYPE.DRAW) {
				battleResult.SetEndStatus( BomType.END_STATUS.GAME_OVER );
				battlePop = BomUIController.BattlePopType.Draw;
			}
			else if (finishType == Character.CONTROL_TYPE.TIMEUP) {
				battleResult.SetEndStatus( BomType.END_STATUS.GAME_OVER );
				battlePop = BomUIController.BattlePopType.TimeUp;
			}

			// Queues StopSystem again, then a 1.5 s wait, then the result pop.
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_StopSystem );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Wait, 1.5f );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_FinishPop, battlePop );

			return true;
		}

		// 結果表示へ
        private bool Task_FinishPop( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			BomUIController.BattlePopType battlePop = BomUIController.BattlePopType.StageClear;

			if (tParam != null) {
				battlePop = (BomUIController.BattlePopType)tParam;
			}

			BomUIController UI = BomGameEngine.GetInstance().GetUIController();

			// First run: hide the unit graphics and start the pop and its sound. Later runs keep
			// returning false until the pop has ended.
			if (nExecNum == 1) {

				SetGameEndGraphicsEnable( false );

				if (m_ruleType == BomType.RULE_TYPE.BONUS) {
					// ボーナスステージならポップはなし
				}
				else {
					// BGMはここで止めないと次に入るポップの曲が止まってしまうので止めざるをえない
					{
						// ステージ結果表示
						UI.StartBattlePop( battlePop );
						BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM ); // 結果用に残したいのでここで一度BGMを全停止する
							UI.PlayBattlePopSound( battlePop );
						if (m_dummyNetBattle) {
							// In dummy battles the pop does not block touches.
							UI.SetBattlePopTouchBlock( battlePop, false );
						}
					}
				}

				return false;
			}

	        // Waits here while the pop is still playing.
	        if (UI.IsStartBattlePop( battlePop )) {
				return false;
			}

			//戦闘終了時のメッセージを追加
			string messageHeader = string.Empty;
			// Only StageClear and GameOver have stage messages. Draw and TimeUp go straight on
			// with no message.
			switch(battlePop)
			{
				case BomUIController.BattlePopType.StageClear:	//プレイヤーの勝利
					messageHeader = "EndMessage";break;
				case BomUIController.BattlePopType.GameOver:	//プレイヤーの死
					messageHeader = "FailMessage";break;
			}

			if (string.IsNullOrEmpty(messageHeader) == false)
			{
				BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
				ComBattleStageDetailData stageData = battleParameter.stageData;

				int stageId = stageData.stageId;
				LORBERIA.LanguageManager langMgr = BomGameEngine.GetInstance().GetLanguageManager();

				int messageIndex = 1;
				while(messageIndex < 10000)
				{
					// Keys run from index 1. For example, stage 12 gives lang:EndMessage.12_1,
					// then lang:EndMessage.12_2, and so on until a key is missing or index 10000
					// is reached.
					string key = "lang:"+messageHeader+"."+stageId+"_"+messageIndex;
					string str = langMgr.GetLang(key);
					if(langMgr.HasLang(key) == false)
					{
						break;
					}
					// Before the first message only, the character message is closed and a long
					// message box opened. A stage with no key _1 opens no box at all.
					if(messageIndex == 1)
					{
						UI.EndMessageChara();
						UI.BeginMessage(BomUIController.MessageType.Long);
					}

					// Each line waits for input before the next one is flushed.
					UI.AddMessage(str);
					UI.AddMessageWaitInput();
					UI.AddMessageFlush();
					messageIndex++;
				}
			}

	        // コンテニューさせない
	        if (battlePop == BomUIController.BattlePopType.StageClear || m_ruleType == BomType.RULE_TYPE.BONUS) {
				// Wins and bonus stages never offer a continue. A non-bonus win first waits until
				// no coins are left.
				if (m_ruleType != BomType.RULE_TYPE.BONUS) {
					// コイン自爆処理待ち
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_WaitCoin );
				}
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
			}
			else
			if (m_dummyNetBattle) {
				// Dummy battles get a quick-retry offer in place of a continue.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_QuickRetryCheck, battlePop );
			}
			else {
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_ContinueCheck, battlePop );
			}

			return true;
		}

		// 「もう一度たたかう」への移動検知
		private bool Task_QuickRetryCheck(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			var UI = BomGameEngine.GetInstance().GetUIController();

			// メッセージ表示を抜ける
			if ( UI.IsMessageEnd() == false ) { return false; }

			// EndMessage is called again on every frame until the message has fully closed.
			UI.EndMessage();

			// 表示しきるのを待つ
			if ( UI.IsMessageWaitEnd() == true ) { return false; }

			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_QuickRetryConfirm );

			return true;
		}

		// 「もう一度たたかう」確認
		private bool Task_QuickRetryConfirm(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// 初回ポップアップ表示
			if ( nExecNum == 1 ) {
				var playData = BomGameEngine.GetCommonWork().PlayData;
				// Reset on the first run. Every popup button sets it to true, and later runs
				// return it.
				m_isPopupEnd = false;

				// ダミー対戦継続上限数になっていたら、再戦不可ポップを出す
				if( playData.dummyBattleContinueCount >= BomUIComponent.GetDummyContinueMax() ){
					m_isPopupEnd = false;
					var titleText = LORBERIA.UIController.GetLang("lang:dummyNetBattleRetry.homeTitle");
					var messageText = LORBERIA.UIController.GetLang("lang:dummyNetBattleRetry.homeMessage");
					PopupSequence.OpenOkPopup(
						messageText,
						titleText,
						() => {
							m_isPopupEnd = true;
							BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
								BomGameEngine.GetInstance().GetUIController().StopBGM();
								BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
							});
						},
						null,
						"lang:text.Ok!"
					);
					return false;
				}

				// 再戦不可数になってなければ、再戦ポップを出す
				var title = LORBERIA.UIController.GetLang("lang:dummyNetBattleRetry.title");
				var message = LORBERIA.UIController.GetLang("lang:dummyNetBattleRetry.message");
				PopupSequence.OpenYesNoPopup(
					message,
					title,
					() => {
						m_isPopupEnd = true;
						BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
							var dummyMode = true;
							BomGameEngine.GetInstance().GetUIController().StopBGM();
							BomGameEngine.GetInstance().GetSequenceManager().Change( new QuickRetryGameSequence( dummyMode ) );
							// The count goes up only when the player chooses to battle again.
							playData.dummyBattleContinueCount+=1;
						});

					},
					() => {
						m_isPopupEnd = true;
						BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
							BomGameEngine.GetInstance().GetUIController().StopBGM();
							BomGameEngine.GetInstance().GetSequenceManager().Change( new HomeSequence() );
						});

					},
					null,
					"lang:text.Battle",
					"lang:text.Later"
				);
				return false;
			}

			// Later runs finish once any button has been pressed.
			return m_isPopupEnd;
		}

		// 「つづける」への移動検知
		private bool Task_ContinueCheck( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var UI = BomGameEngine.GetInstance().GetUIController();

			// メッセージ表示を抜ける
			if ( UI.IsMessageEnd() == false ) { return false; }

			UI.EndMessage();

			// 表示しきるのを待つ
			if ( UI.IsMessageWaitEnd() == true ) { return false; }

			// Shows the pause button again, since Task_Pause may have hidden it.
			var pauseUI = BomGameEngine.GetCommonWork().GameUI.GetUIComponent( "Pause" );
			if (pauseUI != null) {
				pauseUI.SetVisibility( true );
			}

			UI.EndMessageChara();

			//キャラクターメッセージがアドバイス中の場合はTRUEに
			bool isVsCharaMessageStatus = false;
			var currentSequence = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomBattleSequenceBase;
			if(currentSequence != null)
			{
				// A nonzero GetHitBomEnemyNo is passed to the continue popup as the advice flag.
				isVsCharaMessageStatus = ( currentSequence.GetHitBomEnemyNo() != 0 );
			}

			// 修行バトル以外のバトルならココで継続検知
			if (m_practiceBattle == false)
			{
				// 次の遊び方へ
				UI.OpenContinuePopup( isVsCharaMessageStatus,
					delegate {
						// The popup callbacks queue either Task_ExecuteContinue or
						// Task_NextSequence. This task has already returned true, so SYSTEM stays
						// idle until one of them is picked.
						m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_ExecuteContinue );
					},
					delegate {
						m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
					}
				);
			}
			// 修行バトルの場合
			else
			{
				// 継続が許されないケースなら即抜け
				if( BomUIComponent.GetAdPracticeContinue() == false || BomGameEngine.GetInstance().GetNicoManger().IsPublishing() ){
					// Practice skips the offer when GetAdPracticeContinue is false or
					// GetNicoManger reports publishing.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
					return true;
				}

				// 継続してるか
				var playData = BomGameEngine.GetCommonWork().PlayData;
				if( playData.isContinue ){
					// Only one continue per practice battle: once isContinue is set, the battle
					// goes to the result.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
					return true;
				}

				// 時間がなければ即抜け（Draw判定になったとき用だが、タイムアップと同期しないのでほぼ正しくは動かない・・・・）
				var timer = BomGameEngine.GetCommonWork().GameTimer;
				if (timer.GetRemainingTime() <= 0.001f){
					// With practically no time left, a continue would end again at once, so the
					// battle goes to the result.
					m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
					return true;
				}

				// 広告動画出すかどうか検知
				UI.OpenPracticeContinuePopup( delegate {
						m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_ExecuteContinue );
					},
					delegate {
						m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
					}
				);
			}


			return true;
		}

		// コンテニュー実行
		private bool Task_ExecuteContinue( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var UI = BomGameEngine.GetInstance().GetUIController();

			var cwork = BomGameEngine.GetCommonWork();
			var playerUnit = cwork.Player;

			// バトルポップを途中で抜けて実行した場合に、
			// まだポップで使われている可能性のあるものを停止する
			if (playerUnit != null) {

				// Stops pops that are still running, in case the continue was picked while one was
				// showing.
				UI.EndBattlePopAll();

				playerUnit.ControlSwitch( (int)Character.CONTROL_TYPE.APPEAR, false );
				playerUnit.Control( (int)Character.CONTROL_TYPE.APPEAR );
				playerUnit.SetPause( false );

				// The barrier lasts the default item time times 2, or times 0.6 in practice.
				float time = 2f;
				if (m_practiceBattle == true) {
					time = 0.6f;
				}

				Item.Param param = new Item.Param( BomType.ITEM_TYPE.BARRIER );
				param.time *= time;
				playerUnit.SetItem( BomType.ITEM_TYPE.BARRIER, param );


				// 修行バトル以外はタイマーをリセットする
				if(!m_practiceBattle){
					// Practice keeps the remaining time; other battles restart the full timer.
					cwork.GameTimer.ResetTimer();
				}


				cwork.GameTimer.StartTimer();
				cwork.PlayData.isGameEnd = false;

				var pauseUI = cwork.GameUI.GetUIComponent("Pause");
				if (pauseUI != null) {
					pauseUI.SetVisibility( true );
				}

				var battleResult = cwork.PlayData.battleResult;
				battleResult.SetEndStatus( BomType.END_STATUS.NON );

				// コインはゲーム再開
				var itemList = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ITEM );
				foreach (Item item in itemList) {
					if ((item is CoinItem) || (item is TimeItem)) {
						item.SetPause( false );
					}
				}

				// Unpauses bombs, pressure blocks and enemies.
				SetGameEndPause( false );

				// Drops the pending hide of the killer unit so it does not run after the battle
				// has resumed.
				m_taskManager.RemoveCategory( (int)TASK_TYPE.BATTLE_GRAPHICS );

				SetGameEndGraphicsEnable( true );
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM );

				// BGMを元に戻す
				cwork.BgmPlayer.StartNowBGM();

				// サウンド音量復旧
				var hash = USnd.USndDefine.Category.SE_BATTLE;
				// ResetGameUnit, called just below, empties every queue, including this SYSTEM
				// queue and the Hurry and Pause tasks. Only the Task_Initialize re-queued after it
				// can set up detection again.
				BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume( hash, 1 );

				// 倒したユニットを無効化していた場合に備えて復帰しておく
				ResetGameUnit();

				// ゲーム終了検知を再開する
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
			}
			else {
				// Without a player there is nothing to resume, so the battle goes to the result.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );
			}

			return true;
		}

		// 次のシーケンスへ
        private bool Task_NextSequence( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var UI = BomGameEngine.GetInstance().GetUIController();

			// メッセージ表示を抜ける
			if ( UI.IsMessageEnd() == false ) { return false; }

			// Same two-step message close as in Task_QuickRetryCheck.
			UI.EndMessage();

			// メッセージ表示をボタンなどで抜けた時は1行しか抜けず、
			// 結果ポップ表示に処理を抜けてしまうので、表示しきるのを待つ
			if ( UI.IsMessageWaitEnd() == true ) { return false; }

			UI.EndMessageChara();

			// Stops the other events before leaving the stage.
			StopEvent();

			if (m_practiceBattle == true) {
				GoToPracticeResult();
				return true;
			}

			// ブラインド処理
			BomGameEngine.GetInstance().GetUIController().StartBlind(() => {

				// This runs inside the blind callback, so the sequence changes once the screen is
				// covered.
				if (m_dummyNetBattle) {
					// リザルトへ
					GoToResult();
				}
				else {
					ComBattleResultSequence.StartStageClearSequence();
				}
			});

			return true;
		}

		// ゲーム終了検知 通常 対戦
		private bool Task_NetCheckClearNormal( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			// Queues the exit UI once on death. Task_DeadUi never finishes, so the IsEmpty check
			// stays false and the UI is not opened again.
			if ((playerUnit.IsDead() == true) && (m_taskManager.IsEmpty((int)TASK_TYPE.DEAD_UI) == true)) {
				m_taskManager.Add( (int)TASK_TYPE.DEAD_UI, Task_DeadUi );
			}


			var netBattleMng = BomGameEngine.GetInstance().GetNetBattleManager();
			var connectState = netBattleMng.GetConnectInfo().connectState;
			// Online results come from the server; this only waits for the connection to report
			// game end.
			if (connectState == NetBattleManager.CONNECT_STATE.GAME_END) {
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetFinish );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 スター 対戦
		private bool Task_NetCheckClearStar( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			var netBattleMng = BomGameEngine.GetInstance().GetNetBattleManager();
			var connectState = netBattleMng.GetConnectInfo().connectState;
			if (connectState == NetBattleManager.CONNECT_STATE.GAME_END) {
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetFinish );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 にげる 対戦
		private bool Task_NetCheckClearEscape( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			var netBattleMng = BomGameEngine.GetInstance().GetNetBattleManager();
			var connectState = netBattleMng.GetConnectInfo().connectState;
			if (connectState == NetBattleManager.CONNECT_STATE.GAME_END) {
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetFinish );
				return true;
			}

			return false;
		}

		// ゲーム終了検知 王冠 対戦
		private bool Task_NetCheckClearCrown( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			if (cwork == null) {
				return false;
			}

			var playerUnit = cwork.Player;
			if ((playerUnit == null) || (playerUnit.gameObject.activeSelf == false)) {
				return false;
			}

			var netBattleMng = BomGameEngine.GetInstance().GetNetBattleManager();
			var connectState = netBattleMng.GetConnectInfo().connectState;
			if (connectState == NetBattleManager.CONNECT_STATE.GAME_END) {
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetFinish );
				return true;
			}

			return false;
		}

		// 終了時検知
		private bool Task_NetFinish( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			var cwork = BomGameEngine.GetCommonWork();
			var playerList = cwork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );

			// Set on every run, even while still waiting for results.
			cwork.PlayData.isGameEnd = true;

			var battleResult = cwork.PlayData.battleResult.netBattleResult;
			if (battleResult == null) {
				return false;
			}

			// 結果未確定のプレイヤーがいれば待つ
			foreach (var result in battleResult) {
				// 生きている
				if (result.ResultType == Garvetra.Bom.Net.Battle.BattleResultType.EMPTY &&
					result.PlayerID != 0 ) {
					// Waits while any slot with a nonzero PlayerID still has an EMPTY result.
					// Slots with PlayerID 0 are ignored.
					return false;
				}
			}

			// 情報を入れる
			var levelParam = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();

			// バトルポップ
			var popUp = BomUIController.BattlePopType.GameOver;
			foreach (Player player in playerList) {
				// Results are indexed by each player's GetPlayerNo.
				var result = battleResult[player.GetPlayerNo()];
				var type = result.ResultType;
				switch (type)
				{
					case Garvetra.Bom.Net.Battle.BattleResultType.DEAD:
					case Garvetra.Bom.Net.Battle.BattleResultType.LOSE:
						if (cwork.Player == player) {
							// && binds before ||. The result is GameOver for any non-NORMAL rule,
							// or for a non-friend battle with PlayerRankType above 1; otherwise it
							// is the rank pop. For example, a friend battle with NORMAL rule and
							// rank 2 shows GameResult2.
							if (1 < result.PlayerRankType && levelParam.battleType != BattleParameter.BattleType.Friend || m_ruleType != BomType.RULE_TYPE.NORMAL) {
								popUp = BomUIController.BattlePopType.GameOver;
							}
							else {
								popUp = GetRankBattlePop( result.Rank );
							}
						}

						player.Control( (int)Bom.Character.CONTROL_TYPE.LOSE );
						break;

					case Garvetra.Bom.Net.Battle.BattleResultType.DRAW:
						if (cwork.Player == player) {
							popUp = BomUIController.BattlePopType.Draw;
						}

						player.Control( (int)Bom.Character.CONTROL_TYPE.DRAW );
						break;

					case Garvetra.Bom.Net.Battle.BattleResultType.WIN:
						if (cwork.Player == player) {

							// Same condition as the loss branch, with StageClear in place of
							// GameOver.
							if (1 < result.PlayerRankType && levelParam.battleType != BattleParameter.BattleType.Friend || m_ruleType != BomType.RULE_TYPE.NORMAL) {
								popUp = BomUIController.BattlePopType.StageClear;
							}
							else {
								popUp = GetRankBattlePop( result.Rank );
							}
						}

						player.Control( (int)Bom.Character.CONTROL_TYPE.WIN );
						break;
				}
			}

			// タイマーストップ
			cwork.GameTimer.StopTimer();

			// Dims the screen to the same alpha that Task_DeadUi uses.
			if (cwork.DarkScreenRender != null)
			{
				cwork.DarkScreenRender.SetScreenAlpha(0.39215687f);
			}

			// ちょっと待つ
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Wait, 1.5f );

			// 検知タスク：次のシーケンスへ
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NetNextSequence, popUp );

			return true;
		}

		// タスク：次のシーケンスへ
        private bool Task_NetNextSequence( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Falls back to StageClear when no pop type is passed.
			var popUp = BomUIController.BattlePopType.StageClear;

			if (tParam != null) {
				popUp = (BomUIController.BattlePopType)tParam;
			}

			// ステージ結果表示
            BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USnd.USndDefine.Category.BGM); // 結果用に残したいのでここで一度BGMを全停止する
			BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound( popUp );
			// When the pop completes, the callback stops the other events and starts the blind.
			// The result sequence starts only if the connection did not end in ERROR.
			BomGameEngine.GetInstance().GetUIController().StartBattlePop( popUp, () => {
				StopEvent();
				BomGameEngine.GetInstance().GetUIController().StartBlind(() => {
					// ネットワーク接続エラーを検出した場合
					var netEngine = BomGameEngine.GetInstance().GetNetBattleManager();

					if (netEngine.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.ERROR) {
						return;
					}

					// リザルトへ
					GoToResult();
				});
			} );

			// Touch blocking is turned off so the pop can be tapped.
			BomGameEngine.GetInstance().GetUIController().SetBattlePopTouchBlock( popUp, false );
			return true;
		}

		/// <summary>
		/// Online death UI. The first run dims the screen and opens the exit UI. The task keeps
		/// returning false, so this is never repeated.
		/// </summary>
		private bool Task_DeadUi( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			if (nExecNum == 1)
			{
				var cwork = BomGameEngine.GetCommonWork();
				if (cwork.DarkScreenRender != null)
				{
					cwork.DarkScreenRender.SetScreenAlpha(0.39215687f);
				}
				BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
				uiController.OpenExitUI(
					() =>
					{
						// Leaving sends the result, then queues Task_ExitNextSequence in EXIT once
						// the blind has covered the screen.
						NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
						netBattle.SendResult();
						BomGameEngine.GetInstance().GetUIController().StartBlind(
							() =>
							{
								m_taskManager.Add( (int)TASK_TYPE.EXIT, Task_ExitNextSequence );
							});
					}
				);
			}

			return false;
		}

		private bool Task_ExitNextSequence( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Waits for the server result list before going to the result.
			var battleResult = BomGameEngine.GetCommonWork().PlayData.battleResult.netBattleResult;
			if (battleResult == null) {
				return false;
			}

			StopEvent();
			GoToResult();
			return true;
		}
	}
}
