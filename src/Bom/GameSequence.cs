/*
 * Runs one battle stage as a sequence. OnInitialize builds the game and pause screens, mutes
 * battle sound effects and starts the scene. The scene's callback, OnStartScene, then queues the
 * stage tasks on m_taskManager. OnUpdate executes the task slots every frame: the UPDATE slot
 * carries the intro steps (start messages, bomb enemy pop, slot, ready pop, game start) followed
 * by Task_Main, which turns controller input into player moves and bombs. The pause screen, the
 * Escape key, an optional MFi controller and app suspend all go through the same engine pause and
 * resume calls. Quitting or retrying first closes the pause screen, then changes or removes the
 * sequence behind a blind.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;
using USnd;

namespace Bom
{
	/// <summary>
	/// ステージ進行のシーケンス
	/// プレイヤーの初期化などもここで行います
	/// </summary>
	public class GameSequence : BomBattleSequenceBase
	{
		/// <summary>
		/// Task slot indices. OnUpdate executes slots from 0 up to MAX_NUM minus one in this order
		/// each frame, so MAX_NUM must stay last because it serves as the slot count.
		/// </summary>
		private enum TASK_TYPE
		{
			UPDATE = 0,
			PLAYER_INIT,
			BOMB_UI,
			MAX_NUM,
		}

		public class ParamsInfo
		{
			public int	baseScene;
			public int	inGameScene;
		}
		
		/// <summary>
		/// Holds the per-frame tasks of this sequence. Tasks are registered in OnStartScene and run
		/// only through OnUpdate.
		/// </summary>
		private TaskManager		m_taskManager	= new TaskManager(
			10						,
			50						,
			1000
		);
		
		private BomUIController	m_uiController;
		
		private UICanvas		m_gameUI;
		private UIComponent		m_buttonBom;	// ボム敵選択ボタン
		private UIComponent		m_buttonPause;	// ポーズボタン
		
		// ポーズ画面
		private UICanvas		m_pauseUI;				// ポーズ画面
		private UIComponent		m_textPauseLead;		// ポーズ案内
		private UIComponent		m_buttonPauseOk;		// ポーズ終了ボタン
		private UIComponent		m_buttonPauseRetry;	// ポーズリトライボタン
		private UIComponent		m_buttonPauseCancel;// ポーズキャンセルボタン
		
		private MFiController	m_MFiController	= new MFiController();
		/// <summary>
		/// True only when some EventSwitchList entry has value1 "MfiSingle". Otherwise OnUpdate
		/// ignores MFi input and only reports the connection as disabled.
		/// </summary>
		private bool			m_useMfi;

		public GameSequence() : base( null ){

		}
		public GameSequence( object tParam ) : base( tParam ){

		}
		
		/// <summary>
		/// Must run before any task or handler, because it caches the UI controller and the buttons
		/// and screens that OnEscape and the tasks later use directly.
		/// </summary>
		public override void OnInitialize( Sequence tPreSeq ){
			CommonWork		oCommon	= BomGameEngine.GetCommonWork();
			BomGameEngine	oEngine	= BomGameEngine.GetInstance();
			
			base.OnInitialize( tPreSeq );

			// キャッシュ
			m_uiController	= oEngine.GetUIController();
			
			// ゲーム画面UI構築
			m_gameUI			= InstantiateSceneUI( "UI.Game" );
			m_buttonBom			= m_gameUI.GetUIComponent( "Bom" );
			m_buttonPause		= m_gameUI.GetUIComponent( "Pause" );
			m_buttonPause.AddPointerDownEventListener( OnPause );
			
			// ボタンに入力エミュレートの設定
			m_buttonBom.SetInputEmulation( "z" );
			
			// Stays hidden until Task_StartGame shows it, so pausing is not offered during the
			// intro pop-ups.
			m_buttonPause.SetVisibility( false );
			
			m_uiController.SetPauseButton( m_buttonPause );
			m_uiController.SetLock( BomUIController.Lock.EscapeButton, m_buttonPause.gameObject, true );
			
			oCommon.GameUI		= m_gameUI;
			
			// ポーズ画面UI構築
			m_pauseUI			= InstantiateSceneUI( "UI.Pause" );
			m_textPauseLead		= m_pauseUI.GetUIComponent( "text.Lead" );
			m_buttonPauseOk		= m_pauseUI.GetUIComponent( "button.Ok" );
			m_buttonPauseRetry	= m_pauseUI.GetUIComponent( "button.Retry" );
			m_buttonPauseCancel	= m_pauseUI.GetUIComponent( "button.Cancel" );
			
			m_buttonPauseOk.AddPointerClickEventListener( OnPauseQuit );
			m_buttonPauseCancel.AddPointerClickEventListener( OnPauseCancel );
			
			m_buttonPauseOk.SetInputEmulation( "return" );

			m_pauseUI.Disappeared();	// 最初は非表示
			
			m_uiController.SetLock( BomUIController.Lock.Escape, m_pauseUI.gameObject, false );
			
			bool	bOptionGame;
			bool	bRetry;
			
			// ポーズ文言
			{
				GameLevelFlow			oFlow	= BomGameEngine.GetInstance().GetGameLevelFlow();
				BattleParameter			param	= oFlow.GetNowLevelParameter<BattleParameter>();
				ComBattleStageDetailData data	= param.stageData;

				// Example: sceneName "Stage" with sceneId 10000 enables retry, while sceneId 9999
				// or sceneName "OStage" does not. The two flags can never both be true because
				// they require different scene names.
				bOptionGame	= ( param.sceneName == "OStage" );
				bRetry		= ( param.sceneName == "Stage" && param.sceneId >= 10000 );

				if( !bRetry ){
					m_buttonPauseRetry.SetVisibility( false );
				}
				else
				{
					m_buttonPauseRetry.SetVisibility( true );
					m_buttonPauseRetry.AddPointerClickEventListener( OnPauseRetry );
				}
				
				// The lead text is chosen by the first match: rule 7, then a heart of zero or
				// less, then an option game, then retry. If none matches, the text is not set
				// here.
				if( data.rule == 7 ){
					// エクストラボーナス
					m_textPauseLead.SetText( "lang:Pause.text.LeadBonus" );
				}
				else
				if( data.heart <= 0 ){
					// ROOKIEはノコル
					m_textPauseLead.SetText( "lang:Pause.text.LeadTraining" );
				}
				else
				if( bOptionGame ){
					// ボンバマンはやめる？つづける？
					m_textPauseLead.SetText( "lang:Pause.text.LeadOptionGame" );
					
					UIComponent	uiOkText	= m_pauseUI.GetUIComponent( "text.Ok" );
					UIComponent	uiCancelText= m_pauseUI.GetUIComponent( "text.Cancel" );

					// The buttons are swapped only when both labels exist: Ok then reads No and
					// resumes play, and Cancel reads Yes and quits. ClearEventListeners drops the
					// listeners added earlier, so each button keeps a single action.
					if( uiOkText != null && uiCancelText != null ){
						uiOkText.SetText( "lang:text.No" );
						m_buttonPauseOk.ClearEventListeners();
						m_buttonPauseOk.AddPointerClickEventListener( OnPauseCancel );
						
						uiCancelText.SetText( "lang:text.Yes" );
						m_buttonPauseCancel.ClearEventListeners();
						m_buttonPauseCancel.AddPointerClickEventListener( OnPauseQuit );
					}
				}
				else
				if( bRetry ){
					// シュガクレンシュウはやめる？つづける？
					m_textPauseLead.SetText( "lang:Pause.text.LeadPraceticeGame" );
				}
			}
			
			// データの準備
			InitializeBattleSequence( m_gameUI, true, 0 );
			
			// OptionStageはルール非表示
			if( bOptionGame ){
				UIComponent uiRule = m_gameUI.GetUIComponent( "Rule" );
				if( uiRule != null ){
					uiRule.gameObject.SetActive( false );
				}
			}
			
			// ボンバマン、修行ではクリアランク表示とメダルはないらしいので消す
			if( bOptionGame || bRetry ){
				UIComponent	uiClearRank = m_gameUI.GetUIComponent( "object.ClearRank" );
				if( uiClearRank != null ){
					uiClearRank.gameObject.SetActive( false );
				}
			}

			// イベント発生停止
			SetEventEnable<PlayerPopEvent>( false );
			SetEventEnable<CharacterPopEvent>( false );
			SetEventEnable<TutorialEvent>( false );
			
			// バトル直後のアイテムゲットのポップアップ用に、この時点では無音にしておく
			BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume( USndDefine.Category.SE_BATTLE, 0.0f );
			
			// Battle sound effects, muted just above, return to full volume in Task_StartGame. In
			// bonus rule stages the BGM is also stopped here.
			if( oCommon.ClearCheckEvent != null
			&&	oCommon.ClearCheckEvent.GetRuleType() == BomType.RULE_TYPE.BONUS ){
				// エクストラボーナスで出現時にBGMを止める
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
			}
			
			m_useMfi = false;
			// Stops at the first entry whose value1 is "MfiSingle". Calling Equals on the literal
			// gives false for a null value1 instead of throwing.
			foreach( CampaignData data in oCommon.EventSwitchList ){
				string value1 = data.value1;
				if( !"MfiSingle".Equals( value1 ) ) continue;
				m_useMfi = true;
				break;
			}
			
			BomGameEngine.GetInstance().GetGAManager().LogBeginBattleEvent();
			BomGameEngine.GetInstance().GetGAManager().SetSending( false );

			// ゲーム開始
			StartScene( 1.2f, OnStartScene );
		}
		
		public override void OnUpdate(){
			// Runs every slot once per frame, with UPDATE before PLAYER_INIT.
			for( int i = 0 ; i < (int)TASK_TYPE.MAX_NUM ; i++ ){
				m_taskManager.Execute( i );
			}

			CommonWork oCommon = BomGameEngine.GetCommonWork();
			
			// MFi
			this.m_MFiController.SystemUpdate();
			if( this.m_useMfi && this.m_MFiController.IsConnected() )
			{
				Player oPlayer = oCommon.Player;
				if( this.m_uiController != null ){
					this.m_uiController.SetMfiConnectEnable( true );
				}
				
				MFiController.MOVE_STATE eMoveState = this.m_MFiController.GetMoveState();
				// Movement and bomb input are accepted only after the game has started and while
				// the player is not paused. The first matching direction wins, in the order up,
				// down, left, right, and either the button or the move state counts.
				if( oCommon.PlayData.isGameStart
				&&	!oCommon.Player.IsPause() )
				{
					if( this.m_MFiController.GetButton( MFiController.INPUT_STATE.UP )
					||	eMoveState == MFiController.MOVE_STATE.UP
					){
						oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.UP );
					}
					else
					if( this.m_MFiController.GetButton( MFiController.INPUT_STATE.DOWN )
					||	eMoveState == MFiController.MOVE_STATE.DOWN
					){
						oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.DOWN );
					}
					else
					if( this.m_MFiController.GetButton( MFiController.INPUT_STATE.LEFT )
					||	eMoveState == MFiController.MOVE_STATE.LEFT
					){
						oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.LEFT );
					}
					else
					if( this.m_MFiController.GetButton( MFiController.INPUT_STATE.RIGHT )
					||	eMoveState == MFiController.MOVE_STATE.RIGHT
					){
						oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.RIGHT );
					}
					
					// GetButtonDown fires only on the press. The bomb is refused while the
					// on-screen bomb button is inactive.
					if( this.m_MFiController.GetButtonDown( MFiController.INPUT_STATE.B )
					&&	m_buttonBom.gameObject.activeSelf
					){
						oPlayer.Control( Player.CONTROL_TYPE.BOMB, null );
					}
				}
				if( this.m_MFiController.GetButtonDown( MFiController.INPUT_STATE.A ) )
				{
					if( this.m_uiController != null )
					{
						this.m_uiController.Click();
					}
				}
				// START clicks the pause button when it is visible, then clicks the pause cancel
				// button. The handlers bound to the cancel button return at once unless the pause
				// screen is shown.
				if( this.m_MFiController.GetButtonDown( MFiController.INPUT_STATE.START ) ){
					if( this.m_buttonPause != null && this.m_buttonPause.gameObject.activeSelf )
					{
						this.m_buttonPause.Click();
					}
					if( this.m_buttonPauseCancel != null ){
						this.m_buttonPauseCancel.Click();
					}
				}
			}
			else
			{
				if( this.m_uiController != null )
				{
					this.m_uiController.SetMfiConnectEnable( false );
				}
			}
		}
		
		public override void OnFixedUpdate(){
			
		}
		
		public override void OnParallelUpdate(){
			
		}
		
		public override void OnGUI(){
			
		}
		
		public override void OnParallelOnGUI(){
		
		}
		
		public override void OnTerminate(){			
			// バトル処理の終了
			TerminateBattleSequence();
			
			// Battle state is torn down before the base sequence terminates.
			base.OnTerminate();
		}	
		
		public override void OnSleep( Sequence tChildSeq ){
					
			base.OnSleep( tChildSeq );
		}
		
		public override void OnReturn( Sequence tChildSeq ){

			base.OnReturn( tChildSeq );
		}
		
		// 戻るボタンを押された
		public override void OnEscape(){
			// ポーズ中なら復帰させる
			if( m_pauseUI.IsAppeared() ){
				OnPauseCancel( null );
				return;
			}
			
			// メッセージ表示中は消さない
			if( m_uiController.IsMessageBegan() ){
				m_uiController.OnMessageInput( null );
				return;
			}
			
			// アバターカットインを消す
			if( m_uiController.IsStartBattlePop( BomUIController.BattlePopType.AvaterCutin ) )
			{
				// Ending the avatar cut-in does not return, so the checks below still decide
				// whether the pause screen opens on the same key press.
				m_uiController.EndBattlePop( BomUIController.BattlePopType.AvaterCutin );
			}
			
			// ロック中でない、ポップアップ中でない、メッセージ中でないならポーズ出現
			if( !m_uiController.IsLockedAll() 
			&&	!m_uiController.IsStartBattlePop()
			&&	!m_uiController.IsMessageBegan()
			){
				if( m_pauseUI.IsAppeared() ){
					OnPauseCancel( null );
				}
				else
				{
					// OnPause still refuses when the Escape lock is set.
					OnPause( null );
				}
			}
		}
		
		public override void OnUpdateSceneUI(){
			// Hides the shared background and user status while this scene's UI is up.
			m_uiController.DisableBg();
			m_uiController.DisableUserStatus();
		}
		
		/// <summary>
		/// Pauses the engine on app suspend only during active play: pause screen closed, messages
		/// finished, game started and not ended. OnApplicationPauseFalse uses the same guards, so
		/// resuming never lifts a pause that was opened from the pause screen.
		/// </summary>
		protected override void OnApplicationPauseTrue(){
			// ポーズ中は復帰させない
			if( m_pauseUI.IsAppeared() ){
				return;
			}
			
			// ポップアップ中も復帰させない
			BomUIController	oUIController = BomGameEngine.GetInstance().GetUIController();
			if( !oUIController.IsMessageWaitEnd() ){
				return;
			}
			
			CommonWork oCommon = BomGameEngine.GetCommonWork();
			
			// ゲーム中でないなら復帰させない
			if( oCommon.PlayData.isGameStart == false
			||	oCommon.PlayData.isGameEnd == true
			){
				return;
			}
			
			BomGameEngine.GetInstance().Pause( true );
		}
		
		protected override void OnApplicationPauseFalse(){
			// ポーズ中は復帰させない
			if( m_pauseUI.IsAppeared() ){
				return;
			}
			
			// ポップアップ中も復帰させない
			BomUIController	oUIController = BomGameEngine.GetInstance().GetUIController();
			if( !oUIController.IsMessageWaitEnd() ){
				return;
			}
			
			CommonWork oCommon = BomGameEngine.GetCommonWork();
			
			// ゲーム中でないなら復帰させない
			if( oCommon.PlayData.isGameStart == false
			||	oCommon.PlayData.isGameEnd == true
			){
				return;
			}
			
			BomGameEngine.GetInstance().Pause( false );
		}
		
		// ゲーム終了
		private void AbortGame(){
			// 練習ステージの終わった際のBGM対応
			if( IsPracticeBattle() ){
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
			}
			
			// The branch runs inside the blind callback. Option battles remove the current
			// sequence and stop the BGM. Practice battles remove this sequence and show an
			// interstitial, then go home whatever success reports. All other battles record a
			// retire.
			StartBlind( delegate(){
				if( IsOptionBattle() )
				{
					// オプションなら削除
					BomGameEngine.GetInstance().GetSequenceManager().Remove();
					BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
				}
				else
				// 練習ならホーム画面へ飛ぶ
				if( IsPracticeBattle() ){
					BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
					
					// 練習ブルームが終わった際にインタースティシャル
					BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(
						BomType.AD_LOCATION.AdShugyoToHome,
						(success) => {
							GotoHomeSequence();
						}
					);
				}
				else
				{
					// 強制終了
					BattleResultData oResult = BomGameEngine.GetCommonWork().PlayData.battleResult;
					oResult.SetEndStatus( BomType.END_STATUS.RETIRE );
					// Total time is multiplied by 1000 and rounded up, e.g. a total time of
					// 83.4501 gives 83450.1 and is stored as 83451.
					oResult.SetPlayTime( (int)System.Math.Ceiling( BomGameEngine.GetCommonWork().GameTimer.GetTotalTime() * 1000.0f ) );
					
					GotoResultSequence();
				}
			});
		}
		
		// リトライ
		private void RetryGame(){
			
			// 練習ステージの終わった際のBGM対応
			if( IsPracticeBattle() ){
				BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
			}
			
			// Menu BGM starts before the sequence manager changes to a new QuickRetryGameSequence.
			StartBlind( delegate(){
				// リトライのときBGMが誤動作するので、メニューのBGMに切り替える
				BomGameEngine.GetInstance().GetUIController().PlayBGM( USnd.USndDefine.Label.BG_MENU );

				BomGameEngine.GetInstance().GetSequenceManager().Change( new QuickRetryGameSequence() ); 
			});
		}
		
		private void GotoResultSequence(){
			BomGameEngine.GetInstance().GetSequenceManager().Change( new ComBattleResultSequence() );
		}
		
		private void GotoHomeSequence(){
			BomGameEngine.GetInstance().GetSequenceManager().Change( new HomeSequence() );
		}
		
		// メイン処理
		bool Task_Main( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Returns false on every path, so it stays queued for the rest of the battle.
			// UpdateBattleSequence runs before the guards, so battle flags update even while the
			// player is absent, inactive or not yet popped.
			CommonWork	oCommon = BomGameEngine.GetCommonWork();
			
			// フラグ更新
			UpdateBattleSequence();
			
			// プレイヤーがいないならメイン処理を止める
			Player oPlayer = oCommon.Player;
			if( oPlayer == null
			|| !oPlayer.gameObject.activeSelf
			){
				return false;
			}
			
			// playDataが準備できていないなら何もしない
			if( oCommon.PlayData == null || !oCommon.PlayData.isGameStart )
			{
				return false;
			}
			
			// プレイヤーがポップ出現状態でないなら何もしない
			if( oPlayer.IsPoped() == false ){
				return false;
			}

			// Controller directions follow the same precedence as the MFi path (up, down, left,
			// right). A bomb is placed on any frame the on-screen bomb button reports down.
			BomController oInputer = oCommon.BomController;
			if( oInputer != null ){
				if( oInputer.IsInputed( BomController.INPUT_STATE.UP ) ){				
					oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.UP );
				}
				else
				if( oInputer.IsInputed( BomController.INPUT_STATE.DOWN ) ){
					oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.DOWN );
				}
				else
				if( oInputer.IsInputed( BomController.INPUT_STATE.LEFT ) ){
					oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.LEFT );
				}
				else
				if( oInputer.IsInputed( BomController.INPUT_STATE.RIGHT ) ){
					oPlayer.Control( Player.CONTROL_TYPE.MOVE, Player.CONTROL_DIR.RIGHT );
				}
				
				// ボタンを押したかを確認する
				if( m_buttonBom.IsDown() ){
					oPlayer.Control( Player.CONTROL_TYPE.BOMB, null );
				}
			}
			
			return false;
		}
		
		// チュートリアルポップアップチェック
		bool Task_TutorialPopup( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// On the first call of a non-option battle it queues every start message for the
			// stage. Later calls, and every call in option battles, wait for the message to end,
			// then stop the BGM and close the message.
			BomUIController	oUIController = BomGameEngine.GetInstance().GetUIController();
			
			// オプションでなく、初回の実行ならステージ開始メッセージを流す
			if( !IsOptionBattle()
			&&	nExecNum == 1 ){
				// ステージIDを取得
				ComBattleStageDetailData	oStageData = GetStageData();
				int	nStageId = oStageData.stageId;
				
				// ステージ開始メッセージを取得
				bool bStart = false;
				LanguageManager oLangMana = BomGameEngine.GetInstance().GetLanguageManager(); 
				// Keys are numbered from 1 up to the first missing one, e.g. stage 12 queues
				// StartMessage.12_1, 12_2 and so on, and stops at the first index HasLang does not
				// know. The message box opens only before the first line, and each line waits for
				// input and then flushes. With no line at all, bStart stays false and the task
				// ends at once.
				for( int i = 1 ; i < 10000 ; i++ ){
					string	aMessage = "lang:StartMessage." + nStageId + "_" + i;
					string	aText    = oLangMana.GetLang( aMessage );
					
					if( !oLangMana.HasLang( aMessage ) ){
						break;
					}
					
					if( i == 1 ){
						oUIController.EndMessageChara();
						oUIController.BeginMessage( BomUIController.MessageType.Long );
					}
					oUIController.AddMessage( aText );
					oUIController.AddMessageWaitInput();
					oUIController.AddMessageFlush( null, null );
					
					bStart = true;
				}
				
				// なかったら抜ける
				if( !bStart ){
					return true;
				}
				
				return false;
			}
			
			// 最初の一文が表示中なので何もしない
			if( !oUIController.IsMessageEnd() ){
				return false;
			}
			BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
			
			oUIController.EndMessage();
			
			// 待機が終わっていなければ続ける
			if( oUIController.IsMessageWaitEnd() ){
				return false;
			}
			
			oUIController.EndMessageChara();
			
			return true;
		}
		
		// スロット
		bool Task_StartSlot( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			return true;
		}
		
		// ボム敵セットのチェック
		bool Task_EntryBomEnemy( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Case 1 runs only on the first call, and a stage with no bomb enemy hit ends the task
			// right there. After that, every call waits while the avatar cut-in pop is shown.
			BomUIController.BattlePopType	eBattlePop = BomUIController.BattlePopType.AvaterCutin;
			
			switch( nExecNum ){
			// ボムキャラクターの切り替え
			case 1:
				{
					bool bHite = ChangeBomCharacter();
					
					// ぶつかってない場合は抜ける
					if( !bHite ){
						return true;
					}
					
					// ポップを出す
					m_uiController.StartBattlePop( eBattlePop, null, GetHitBomEnemyNo() );
				}
				break;
			}
			
			if( m_uiController.IsStartBattlePop( eBattlePop ) ){
				return false;
			}
			
			return true;
		}
		
		// ゲーム開始準備
		bool Task_StartReady( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			BomUIController.BattlePopType	eBattlePop = BomUIController.BattlePopType.StageStart;
			
			CommonWork	oCommon = BomGameEngine.GetCommonWork();
			// Bonus rule stages use the BonusStart pop instead of StageStart.
			if( oCommon.ClearCheckEvent != null
			&&	oCommon.ClearCheckEvent.GetRuleType() == BomType.RULE_TYPE.BONUS
			){
				eBattlePop = BomUIController.BattlePopType.BonusStart;
			}
			
			switch( nExecNum ){
			// First call only: decides glass and suit use, re-enables pop events, adds the
			// CharacterPauseUpdater that Task_StartGame later finishes, then starts the pop and
			// stops the BGM.
			case 1:
				{
					// ステージの情報からガラスにするかどうかを決める
					PlayData oPlayData = oCommon.PlayData;
					oPlayData.canUseGlass = UseGlass();
					oPlayData.canUseInvincible = UseSuit();
					
					// プレイヤーのポップイベントを再開
					SetEventEnable<PlayerPopEvent>( true );
					SetEventEnable<CharacterPopEvent>( true );
					
					var	oTopObject	= BomGameEngine.GetInstance().GetTopGameObject();
					oTopObject.AddComponent<CharacterPauseUpdater>();
					
					m_uiController.StartBattlePop( eBattlePop, null, 0 );
					BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USndDefine.Category.BGM );
				}
				break;
			}
			
			// The task waits while the pop runs and its time is under 0.870, so the game starts
			// before the pop has fully ended. If fExecSec passes 5 while still waiting, the pop is
			// ended and the task finishes.
			if( m_uiController.IsStartBattlePop( eBattlePop )
			&&	m_uiController.GetBattlePopTime( eBattlePop ) < 0.870
			){
				// 5秒越えたら何かあったと判断して抜ける
				if( fExecSec > 5.0f )
				{
					m_uiController.EndBattlePop( eBattlePop );
					return true;
				}
				
				return false;
			}
			
			return true;
		}
		
		// ゲーム開始
		bool Task_StartGame( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){			
			// Reactivates and shows the player on each call. Nothing else happens until the
			// PLAYER_INIT slot is empty, that is, until Task_InitializePlayer has returned true.
			CommonWork	oCommon = BomGameEngine.GetCommonWork();
			// プレイヤーの再出現
			Player oPlayer = oCommon.Player;
			if( oPlayer != null ){
				if( !oPlayer.gameObject.activeSelf ){
					oPlayer.gameObject.SetActive( true );
				}
				if( !oPlayer.IsPoped() ){
					oPlayer.SetGraphicsEnable( true );
				}
			}
	
			// プレイヤー初期化が動作中は始めない
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.PLAYER_INIT ) ){
				return false;
			}
			
			var	oTopObject	= BomGameEngine.GetInstance().GetTopGameObject();
			var	oUpdater	= oTopObject.GetComponent<CharacterPauseUpdater>();
			
			if( oUpdater != null ){
				oUpdater.Finish();
			}
			
			// チュートリアルのポップアップが残っていたら、ゲーム開始できない
            IList<GameUnit> oTutorialEventList = oCommon.UnitContainer.GetTypeListFilter<TutorialEvent1>( BomType.UNIT_TYPE.EVENT );
            // The pause button stays hidden while any TutorialEvent1 unit remains.
            if( 0 < oTutorialEventList.Count ) {
            }
            else {
				// ポーズ出現
				m_buttonPause.SetVisibility( true );
			}
            
            SetEventEnable<TutorialEvent>( true );
			
			// BGM再生開始
			PlayBgm();

			// タイマー計測開始
			oCommon.GameTimer.StartTimer();
			
			// フラグ書き換え
			oCommon.PlayData.isGameStart = true;
			
			// プレイヤーのコントロールを消す
			oCommon.Player.ClearControl();
			
			// ミュート解除
			BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume( USndDefine.Category.SE_BATTLE, 1.0f );
			
			// Setting isGameStart above is what lets Task_Main, the MFi input and the app suspend
			// handlers act. SE_BATTLE returns to 1.0 here, ending the mute set in OnInitialize.
			return true;
		}
		
		// プレイヤー初期化
		bool Task_InitializePlayer( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ){
			// Keeps waiting until the player exists and is active. Then, in a single call, it
			// applies the slot power-ups and creates the effect event objects, and returns true.
			CommonWork	oCommon = BomGameEngine.GetCommonWork();
			
			// プレイヤーの再出現待ち
			Player oPlayer = oCommon.Player;
			PlayData oPlayData = oCommon.PlayData;
			if( oPlayer == null
			|| !oPlayer.gameObject.activeSelf
			){
				return false;
			}
			
			// 背景からステージヘッダデータを取得
			StageHeaderAssetData.StageHeaderData	oHeaderData = GetStageHeaderData();
			
			// スロットを使用するなら威力アップを付ける
			if( CanUseSlot() && oPlayer != null ){
				// パラメータを反映
				SlotResultData res = GetSlotData();
				// Each power-up item from the slot result is set on the player at the level stored
				// with it.
				foreach( KeyValuePair<BomType.ITEM_TYPE, int> item in res.GetPowerupItems() ){
					int level = (int)item.Value;
					oPlayer.SetItem( item.Key, new Item.Param( level ), false, default(Item.NetInfo) );
				}
				// アイテム関係のステータスをリロードさせる
				m_uiController.UpdateBattlePlayerStatus( null );
			}
			
			// 演出用のイベントオブジェクトを作る
			GameObject		oUnitEventObject = oCommon.MainBackGround.GetUnitEventObject();
			GameObject		oObject;
			
			// Event objects are made only when the background has a unit event parent. Each
			// PlayData flag that is set adds one child object with its event component.
			if( oUnitEventObject != null ){
				if( oPlayData.canUseInvincible ){
					oObject	= new GameObject( "BarrierThroughEvent" );
					oObject.transform.parent	= oUnitEventObject.transform;
					oObject.AddComponent<BarrierThroughEvent>();
				}
				if( oPlayData.canUseGlass ){
					oObject	= new GameObject( "ThroughGlassEvent" );
					oObject.transform.parent	= oUnitEventObject.transform;
					oObject.AddComponent<ThroughGlassEvent>();
				}
				if( oPlayData.canUseExplosionScope ){
					oObject	= new GameObject( "FireRadarEvent" );
					oObject.transform.parent	= oUnitEventObject.transform;
					FireRadarEvent oFireRadar	= oObject.AddComponent<FireRadarEvent>();
					oFireRadar.SetColor( oHeaderData.raderColor );
				}
				
				// ミッション「ボックス破壊時にカードがまれにはいっている」が機能しているか？
				{
					ComBattleBeginData oBattleBeginData = GetBeginData();
					
					// バトル開始データ中にはいっているか？
					if( oBattleBeginData != null && 0 < oBattleBeginData.boxRare && 5 < m_battleParameter.sceneId ){	// バトル開始データで判定
						oObject	= new GameObject( "InsertBoxEvent" );
						oObject.transform.parent	= oUnitEventObject.transform;
						oObject.AddComponent<InsertBoxEvent>();
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Queues the intro and main tasks on UPDATE in the order they should happen, skipping the
		/// bomb enemy and slot steps when they do not apply. Player init goes on its own slot so
		/// that Task_StartGame can wait for it.
		/// </summary>
		private void OnStartScene(){
			// チュートリアルチェック
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_TutorialPopup );
			
			// ボム敵ヒットチェック
			if( IsHitBomEnemy() )
			{
				m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_EntryBomEnemy );
			}
			
			// スロットチェック
			if( CanUseSlot() )
			{
				m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartSlot );
			}
			
			// ゲーム開始準備
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartReady );

			// ゲーム開始
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_StartGame );
			
			// メイン処理開始
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, Task_Main );
			
			// プレイヤー初期化
			m_taskManager.Add( (int)TASK_TYPE.PLAYER_INIT, Task_InitializePlayer );
		}
		
		/// <summary>
		/// Opens the pause screen unless the Escape lock is set. The engine pauses only when the
		/// Appear callback runs.
		/// </summary>
		private void OnPause( UIEventData data ){
			// 可能ならポーズ
			if( !m_uiController.IsLocked( BomUIController.Lock.Escape ) ){
				m_pauseUI.Appear(() => {
					BomGameEngine.GetInstance().Pause( true );
				});
			}
		}
		
		/// <summary>
		/// Each pause button handler does nothing unless the pause screen is shown. It then
		/// unpauses the engine and hides the screen before acting, so quit and retry start from an
		/// unpaused engine.
		/// </summary>
		private void OnPauseQuit( UIEventData data ){
			if( !m_pauseUI.IsAppeared() ){
				return;
			}
			
			BomGameEngine.GetInstance().Pause( false );
			m_pauseUI.Disappear();
			
			AbortGame();
		}
		
		private void OnPauseRetry( UIEventData data ){
			if( !m_pauseUI.IsAppeared() ){
				return;
			}
			
			BomGameEngine.GetInstance().Pause( false );
			m_pauseUI.Disappear();
			
			RetryGame();
		}
		
		private void OnPauseCancel( UIEventData data ){	
			if( !m_pauseUI.IsAppeared() ){
				return;
			}
			
			BomGameEngine.GetInstance().Pause( false );
			m_pauseUI.Disappear();
			
			// ポーズするために取っていた上下左右キーを無効にする
			Player oPlayer = BomGameEngine.GetCommonWork().Player;
			if( oPlayer != null ){
				oPlayer.ClearControl();
			}
		}
	}
}
