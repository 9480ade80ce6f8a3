/*
 * Shared setup, per-frame refresh and teardown for battle sequences, driven by subclasses on a
 * battle UI canvas. InitializeBattleSequence reads the current level's BattleParameter and the
 * common play data into protected fields. It also works out which items the stage rule allows,
 * subscribes OnLevelPlayerEvent to the level player, loads the battle UI pieces and starts the
 * game timer. UpdateBattleSequence then sends elapsed time, remaining time and enemy count to the
 * UI controller only when a cached value changes. TerminateBattleSequence removes the listener and
 * unloads the same UI pieces, so it must follow a matching Initialize call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;
using Garvetra.Bom.Net.Matching;

namespace Bom
{
	public class BomBattleSequenceBase : BomSequenceBase
	{
		/// <summary>
		/// Canvas passed to InitializeBattleSequence; TerminateBattleSequence destroys its
		/// GameObject and sets this back to null.
		/// </summary>
		protected UICanvas m_battleUI = null;

		/// <summary>
		/// Chooses between the COM path (stage-data time limit, stage and enemy display, message
		/// UI) and the other path (matching-group time limit, player status, stamps, exit UI).
		/// </summary>
		protected bool m_isComBattle = false;

		protected BattleParameter m_battleParameter = null;

		protected ComBattleStageDetailData m_stageData = null;

		protected ComBattleBeginData m_beginData = null;

		protected StageHeaderAssetData.StageHeaderData m_stageHeaderData = null;

		/// <summary>
		/// Slot result taken from the common play data; may be null, in which case no special slot
		/// is used.
		/// </summary>
		protected SlotResultData m_slotData;

		/// <summary>
		/// Request flags copied from the battle parameter or slot result; the Use* getters combine
		/// each with its m_canUse* permission.
		/// </summary>
		protected bool m_useGlass = false;

		protected bool m_useSuit = false;

		protected bool m_useSpecialSlot = false;

		protected bool m_useExplosionScope = false;

		protected bool m_isOptionGame = false;

		protected bool m_isPracticeGame = false;

		/// <summary>
		/// Last values sent to the UI, compared on each update so the UI is refreshed only when a
		/// value changes.
		/// </summary>
		protected int m_nowElapsedTime = 0;

		protected int m_nowTime = 0;

		protected int m_nowEnemyNum = 0;

		/// <summary>
		/// Permission flags derived from the stage rule and header; they stay true until
		/// InitializeBattleSequence runs.
		/// </summary>
		protected bool m_canUseGlass = true;

		protected bool m_canUseSuit = true;

		protected bool m_canUseSlot = true;

		protected bool m_canUseExplosionScope = true;

		public BomBattleSequenceBase()
			: base(null)
		{
		}

		public BomBattleSequenceBase( object tParam )
			: base( tParam )
		{
		}

		/// <summary>対戦用スタンプ押下時アクション</summary>
		protected virtual void OnButtonStamp(int index)
		{
		}

		/// <summary>イベントリスナー</summary>
		protected virtual void OnLevelPlayerEvent(LevelPlayer.EventType ev, SceneBlock sceneBlock)
		{
		}
		
		/// <summary>対戦シーケンス共通初期化</summary>
		protected void InitializeBattleSequence( UICanvas battleUI, bool isComBattle, int battleLevel = 0 )
		{
			CommonWork		workCommon		= BomGameEngine.GetCommonWork() ;
			BomGameEngine	gameEngine		= BomGameEngine.GetInstance() ;
			BomUIController	uiController	= gameEngine.GetUIController() ;
			GameLevelFlow	gameLevelFlow	= gameEngine.GetGameLevelFlow() ;
			LevelPlayer		levelPlayer		= gameLevelFlow.GetLevelPlayer() ;
			PlayData		workPlayData	= workCommon.PlayData;

			m_battleUI = battleUI;

			m_isComBattle = isComBattle;

			// Paired with RemoveEventListener in TerminateBattleSequence.
			levelPlayer.AddEventListener( OnLevelPlayerEvent );

			// The current level must carry a BattleParameter; its stage, begin and header data are
			// cached here for the getters below.
			m_battleParameter = gameLevelFlow.GetNowLevelParameter<BattleParameter>();

			m_stageData = m_battleParameter.stageData;

			m_beginData = m_battleParameter.beginData;

			m_stageHeaderData = m_battleParameter.stageHeaderData;

			m_slotData = workPlayData.slotResult;

			// オプション対戦だけ、練習だけ”1人プレイ”としている
			m_isOptionGame = m_battleParameter.sceneName == "OStage";
			// Practice means the "Stage" scene with a scene id of 10000 or more, so id 10005
			// counts and id 9999 does not.
			m_isPracticeGame = ( ( m_battleParameter.sceneName == "Stage" ) &&
			!( m_battleParameter.sceneId < 10000 ) );

			// Beginから取得されたルール情報を取得する
			bool isBossByRule = ( m_battleParameter.stageData.rule == 5 );
			// Rule values 5 and 7 are used as the boss and rush rules; either one locks out glass,
			// suit and slot.
			bool isRushByRule = ( m_battleParameter.stageData.rule == 7 );

			m_canUseGlass = ( !isBossByRule && !isRushByRule );
			m_canUseSuit = ( !isBossByRule && !isRushByRule );
			// The slot is also off in option and practice games, even when the rule allows it.
			m_canUseSlot = ( !isBossByRule && !isRushByRule
							&& !m_isOptionGame && !m_isPracticeGame );
			// The explosion scope depends only on the stage header flag, not on the rule.
			m_canUseExplosionScope = !m_battleParameter.stageHeaderData.disableFireRadar ;

			// These record only what was requested, so a request made under a forbidding rule has
			// no effect through UseGlass or UseSuit.
			m_useGlass = m_battleParameter.useGlass ;
			m_useSuit = m_battleParameter.useSuit ;

			// A special slot counts only when a slot result exists and its type is SPECIAL.
			m_useSpecialSlot = ( ( m_slotData != null ) &&
			( m_slotData.GetSlotType() == SlotResultData.SLOT_TYPE.SPECIAL ) );

			m_useExplosionScope = m_battleParameter.useExplosionScope ;

			BattleParameter.BattleType	battleType	= m_battleParameter.battleType ;

			// For a COM battle with no explicit level, the stage id becomes the battle level, so
			// stage 12 passes 12 to LoadBattleUI.
			if ( ( battleLevel == 0 ) && ( isComBattle ) )
			{
				battleLevel = m_stageData.stageId;
			}

			int		enemyNum	= BomGameEngine.GetCommonWork().PlayData.battleResult.enemyNum;

			// In kill mode the counter starts at 0 and counts kills upward instead of showing
			// enemies left.
			if ( m_stageHeaderData.enemyKillMode )
			{
				enemyNum = 0 ;
			}

			uiController.DisableBg();
			uiController.DisableUserStatus();

			uiController.LoadBattlePops( battleType, isBossByRule, isRushByRule );

			uiController.LoadBattleUI( m_battleUI, battleType, battleLevel );
			uiController.LoadMessagePlateUI();

			// The exit and system message UIs are loaded only outside COM battles, and
			// TerminateBattleSequence unloads them under the same test.
			if ( !m_isComBattle )
			{
				uiController.LoadExitUI();
				uiController.LoadSystemMessageUI();
			}

			uiController.SetClickEffect( false );

			uiController.SetRecordBattle( gameEngine.GetNicoManger().IsPublishing() );

			if ( m_isComBattle )
			{
				uiController.UpdateBattleStage( m_stageData.stageId );
				uiController.UpdateBattleEnemy( enemyNum );
				uiController.UpdateBattleKillMode( m_stageHeaderData.enemyKillMode );

				uiController.LoadMessageUI();
				// The three evaluation times, in stage-data order, become the clear-rank time
				// thresholds.
				uiController.SetBattleClearRankTimes(
				new int[]
				{
					m_stageData.evaluateTime1,
					m_stageData.evaluateTime2,
					m_stageData.evaluateTime3,
				} );
			}
			else
			{
				uiController.UpdateAllBattlePlayerStatus();
				uiController.SetBattleNetworkState( BomUIController.BattleNetworkState.Disconnected );
				uiController.SetBattleStampEventListener( this.OnButtonStamp );

				// ローカルでの対戦なので特別に吹き出しのダミー行を追加
				if ( this is DummyNetGameSequence) {
					uiController.LoadMessageUI();
				}
			}

			InitializeBattleInfoUI( battleUI, m_isComBattle );

			// This must come after m_isComBattle and m_stageData are set, because GetTimeLimit
			// reads them.
			workCommon.GameTimer.ResetTimer();
			workCommon.GameTimer.ResetTotalTime();
			workCommon.GameTimer.SetTimeLimit( GetTimeLimit() );

			// Starting values go straight to the UI while the m_now* caches stay 0, so the first
			// UpdateBattleSequence resends any nonzero value.
			int totalTime = (int)Mathf.Ceil( workCommon.GameTimer.GetTotalTime() );
			uiController.UpdateBattleElapsedTime( totalTime );

			// Remaining time is rounded up and clamped at 0, so 0.2 seconds left shows as 1 and an
			// overrun never shows a negative number.
			int nowTime = (int)Mathf.Max( 0, Mathf.Ceil( workCommon.GameTimer.GetRemainingTime() ) );
			uiController.UpdateBattleTime( nowTime );
		}

		/// <summary>対戦シーケンス共通更新</summary>
		protected void UpdateBattleSequence()
		{
			CommonWork		workCommon		= BomGameEngine.GetCommonWork() ;
			BomGameEngine	gameEngine		= BomGameEngine.GetInstance() ;
			BomUIController	uiController	= gameEngine.GetUIController() ;

			BattleResultData	battleResult	= workCommon.PlayData.battleResult ;

			// Each value is rounded up to whole seconds, so the UI is called at most once per
			// changed second, not every frame.
			int totalTime = (int)Mathf.Ceil( workCommon.GameTimer.GetTotalTime() );
			if( m_nowElapsedTime != totalTime )
			{
				m_nowElapsedTime = totalTime;
				uiController.UpdateBattleElapsedTime( m_nowElapsedTime );
			}

			int		nowTime		= (int)Mathf.Max( 0, Mathf.Ceil( workCommon.GameTimer.GetRemainingTime() ) );
			if ( m_nowTime != nowTime )
			{
				m_nowTime = nowTime;
				uiController.UpdateBattleTime( m_nowTime );
			}

			// Kill mode shows kills so far; otherwise it shows enemies left, so 10 enemies with 3
			// dead shows 7, and 12 dead is clamped to 0.
			int		nowEnemyNum		= 0;
			if ( m_stageHeaderData.enemyKillMode )
			{
				nowEnemyNum = workCommon.PlayData.deadEnemyCount;
			}
			else
			{
				nowEnemyNum = Mathf.Max( battleResult.enemyNum - workCommon.PlayData.deadEnemyCount, 0 );
			}

			if ( m_nowEnemyNum != nowEnemyNum )
			{
				m_nowEnemyNum = nowEnemyNum;
				uiController.UpdateBattleEnemy( m_nowEnemyNum );
			}

			// Player status has no change check and is resent on every call while a player exists.
			Player	player	= workCommon.Player;
			if ( player != null )
			{
				uiController.UpdateBattlePlayerStatus( player );
			}
		}

		/// <summary>対戦シーケンス共通終了処理</summary>
		protected void TerminateBattleSequence()
		{
			BomGameEngine		gameEngine		= BomGameEngine.GetInstance() ;
			GameLevelFlow		gameLevelFlow	= gameEngine.GetGameLevelFlow() ;
			LevelPlayer			levelPlayer		= gameLevelFlow.GetLevelPlayer() ;
			BomUIController		uiController	= gameEngine.GetUIController() ;

			// Stage data is cleared before any UI is torn down.
			ClearStageData();

			// The owned canvas is destroyed here and UnloadBattleUI runs later, so both the canvas
			// and the controller-loaded battle UI go away.
			if ( m_battleUI != null )
			{
				GameObject.Destroy( m_battleUI.gameObject );
			}

			m_battleUI = null;

			levelPlayer.RemoveEventListener( OnLevelPlayerEvent );

			// The message UI is unloaded only for COM battles, matching the COM branch of
			// InitializeBattleSequence.
			if ( m_isComBattle )
			{
				uiController.EndMessage();
				uiController.UnloadMessageUI();
			}

			// This turns the click effect back on after InitializeBattleSequence turned it off.
			uiController.SetClickEffect( true );

			uiController.UnloadBattlePops();
			uiController.UnloadBattleUI();
			uiController.UnloadMessagePlateUI();

			if ( !m_isComBattle )
			{
				uiController.UnloadExitUI();
				uiController.UnloadSystemMesageUI();
			}
		}

		/// <summary>バトルUIの取得</summary>
		protected UICanvas GetBattleUI()
		{
			return m_battleUI;
		}

		/// <summary>対戦モードかどうかの取得</summary>
		protected bool IsComBattle()
		{
			return m_isComBattle;
		}

		/// <summary>オプション対戦かどうかの取得</summary>
		protected bool IsOptionBattle()
		{
			return m_isOptionGame;
		}

		/// <summary>練習かどうかの取得</summary>
		protected bool IsPracticeBattle()
		{
			return m_isPracticeGame;
		}

		/// <summary>対戦開始条件の取得</summary>
		protected BattleParameter GetBattleParameter()
		{
			return m_battleParameter;
		}

		/// <summary>対戦ステージ情報の取得</summary>
		protected ComBattleStageDetailData GetStageData()
		{
			return m_stageData;
		}

		/// <summary>対戦開始条件の取得</summary>
		protected ComBattleBeginData GetBeginData()
		{
			return m_beginData;
		}

		/// <summary>対戦ステージヘッダ情報の取得</summary>
		protected StageHeaderAssetData.StageHeaderData GetStageHeaderData()
		{
			return m_stageHeaderData;
		}

		/// <summary>スロット結果情報 取得</summary>
		protected SlotResultData GetSlotData()
		{
			return m_slotData;
		}

		/// <summary>対戦ステージＩＤの取得</summary>
		protected int GetStageId()
		{
			// Returns 0 before initialization or when no stage data was given.
			if ( m_stageData != null )
			{
				return m_stageData.stageId;
			}

			return 0;
		}

		/// <summary>バトル用BGMについて</summary>
		protected void PlayBgm()
		{
			// With no BGM player yet, one is built from a prefab chosen by battle kind and placed
			// under the main background; otherwise the existing player restarts its current BGM.
			CommonWork workCommon = BomGameEngine.GetCommonWork();
			if (workCommon.BgmPlayer == null)
			{
				// ネットモードはプレイヤー数が増えるのでNetBattle専用のBGMになる。
				var bgmPath = string.Empty;
				// 対戦方式で分岐
				NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
				// A network battle or a dummy net battle wins over the option-battle check; every
				// other battle uses the COM battle player.
				if ((netBattleManager != null && netBattleManager.IsNetworkBattle()) || 
					(workCommon.ClearCheckEvent != null && workCommon.ClearCheckEvent.IsDummyNetBattle())) {
					bgmPath = "NetBattleBgmPlayer";
				} else if (IsOptionBattle()) {
					bgmPath = "OptionBattleBgmPlayer";
				} else {
					bgmPath = "ComBattleBgmPlayer";
				}
				GameObject prefab = (GameObject)BomGameEngine.GetInstance().GetResourceManager().LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath(bgmPath), null);
				// If the prefab fails to load, no player is created and nothing plays.
				if (prefab != null)
				{
					workCommon.MainBackGround.InstantiateChild2D(prefab, Vector3.zero);
				}
			}
			else
			{
				workCommon.BgmPlayer.StartNowBGM();
			}
		}

		/// <summary>制限時間の取得</summary>
		protected int GetTimeLimit()
		{
			// Seconds come from the stage data for COM battles and from the matching group
			// otherwise. A zero, negative or missing value falls back to 120 for COM and 90 for
			// others, so a matching group with BattleTime 0 gives 90.
			var timeLimit = 0;
			if (m_isComBattle) {
				timeLimit = m_stageData.limitTime;
			} else {
				// 時間を通信情報から取得
				MatchingGroup matchingGroup = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
				if (matchingGroup != null) {
					timeLimit = matchingGroup.BattleTime;
				}
			}
			if (timeLimit <= 0) {
				if (m_isComBattle) {
					timeLimit = 2 * 60;
				} else {
					timeLimit = 90;
				}
			}
			return timeLimit;
		}

		/// <summary>アイテム使用の可否</summary>
		protected bool CanUseGlass()
		{
			return m_canUseGlass;
		}

		/// <summary>アイテム使用の可否</summary>
		protected bool CanUseSuit()
		{
			return m_canUseSuit;
		}

		/// <summary>ボムキャラ有無の取得</summary>
		protected bool IsHitBomEnemy()
		{
			// With no begin data there is no bom character, and GetHitBomEnemyNo returns 0 in that
			// case.
			var comBeginData = GetBeginData();
			if (comBeginData == null) {
				return false;
			}
			return comBeginData.IsBomEnemy();
		}

		/// <summary>ボムキャラ番号の取得</summary>
		public int GetHitBomEnemyNo()
		{
			var comBeginData = GetBeginData();
			if (comBeginData == null) {
				return 0;
			}
			return comBeginData.GetBomEnemy();
		}

		/// <summary>特殊スロットの可否</summary>
		protected bool CanUseSlot()
		{
			return m_canUseSlot;
		}

		/// <summary>爆発スコープの可否</summary>
		protected bool CanUseExplosionScope()
		{
			return m_canUseExplosionScope;
		}

		/// <summary>グラス使用有無の取得</summary>
		protected bool UseGlass()
		{
			// True only when the rule allows the item and the battle parameter asked for it;
			// UseSuit, UseSpecialSlot and UseExplosionScope follow the same pattern.
			return m_canUseGlass && m_useGlass;
		}

		/// <summary>スーツ使用有無の取得</summary>
		protected bool UseSuit()
		{
			return m_canUseSuit && m_useSuit;
		}

		/// <summary>特殊スロット使用有無の取得</summary>
		protected bool UseSpecialSlot()
		{
			return m_canUseSlot && m_useSpecialSlot;
		}

		/// <summary>爆発スコープ使用有無の取得</summary>
		protected bool UseExplosionScope()
		{
			return m_canUseExplosionScope && m_useExplosionScope;
		}

		/// <summary>ボムキャラスロットによるキャラ使用数変化</summary>
		protected bool ChangeBomCharacter()
		{
			// Puts the begin data's bom enemy in place of the last bom character (index count
			// minus 1) of the first pop event that has any. Returns false when there is no begin
			// data or no such event.
			ComBattleBeginData comBeginData = GetBeginData();

			// 使用ボム情報が取得できない時終了
			if ( comBeginData == null )
			{
				return false;
			}

			CommonWork		workCommon		= BomGameEngine.GetCommonWork() ;

			// キャラクターポップイベント全取得
			IList<GameUnit> popEvents = workCommon.UnitContainer.GetTypeListFilter<CharacterPopEvent>( BomType.UNIT_TYPE.EVENT ) ;

			// Events are walked in container order and only the first match is changed; later
			// events are left as they are.
			foreach ( CharacterPopEvent popEvent in popEvents )
			{
				int bomCharaNum = popEvent.GetBomCharacterNum() ;

				// このイベントが任意キャラを持っていない時、
				// 任意キャラを持つイベントを検出するまで次のイベントへ
				if ( bomCharaNum <= 0 )
				{
					continue ;
				}

				// キャラ変更適用
				popEvent.ChangeLastBomCharacter( comBeginData.GetBomEnemy(), bomCharaNum - 1 ) ;

				return true;
			}

			return	false ;
		}
	}
}
