/*
 * Runs the result screen shown after a single battle in this sequence system: it picks a win, lose
 * or bonus layout, sends the battle result to the server, animates the returned stars and coins,
 * and then routes the player onward. OnInitialize wires the UI and ends by calling
 * RequestEndBattle. Its callback, OnRequestEndBattleEnd, stores the response, chooses the coin
 * canvas and queues presentation tasks that OnUpdate runs each frame. Task_Finish unlocks the
 * buttons. OnEscape, reached by the OK button or back input, may show an ad confirmation or a
 * review questionnaire before the stage select opens. Pending coin and heart display offsets on
 * the shared user profile are set here and cleared in OnTerminate.
 */
using System;
using System.Collections.Generic;
using Garvetra.Wt;
using UnityEngine;
using USnd;
using LORBERIA;

namespace Bom
{
	// コンバトバトル結果演出
	public class ComBattleResultSequence : BomSequenceBase
	{
		// コンバトバトルのコイン加算演出時間
		public const float COUNT_UP_COIN_TIME = 1.5f;
		// 星表示
		public const float COUNT_UP_STAR_TIME = 0.3f;

		// コンバトバトルのカウントループ回数
		public const float COUNT_LOOP_NUM = 10f;

		// 広告再生待機時間
		public const float AD_WAIT_SEC = 1.5f;

		// タスク
		enum TASK_TYPE
		{
			/// <summary>
			/// The only task channel. Every presentation step is queued on it.
			/// </summary>
			SYSTEM = 0,

			/// <summary>
			/// Channel count. OnUpdate executes every index below this value, so a new channel must
			/// be declared before MAX_NUM.
			/// </summary>
			MAX_NUM,
		}
		/// <summary>
		/// Holds the queued presentation steps. While it is not empty, OnEscape ignores back and OK
		/// input.
		/// </summary>
		private LORBERIA.TaskManager	m_taskManager = new LORBERIA.TaskManager (
			10
			, 50
			, 1000);

		// UI-Controller.
		private BomUIController		m_uiController	= null;

		// 広告-Manager.
		private AdManager			m_adManager	= null;

		// UI-Canvas.
		private LORBERIA.UICanvas		m_resultUI				= null;
		/// <summary>
		/// Star images. The number shown follows m_starCountUp.current through UpdateStarUI.
		/// </summary>
		private LORBERIA.UIComponentList m_imageClearRanks		= null;
		private LORBERIA.UIComponent	m_objectBest			= null;
		private LORBERIA.UIComponent	m_objectFirstPlay		= null;
		private LORBERIA.UIComponent	m_objectHeartEffect		= null;
		private LORBERIA.UIComponent	m_objectNoHeartEffect	= null;
		private LORBERIA.UIComponent	m_textStage				= null;
		private LORBERIA.UIComponent	m_textClearTime			= null;
		private LORBERIA.UIComponent	m_textRecordTime		= null;
		private LORBERIA.UICanvas		m_bonusUI				= null;
		private LORBERIA.UICanvas		m_noBonusUI				= null;
		/// <summary>
		/// The coin fields stay null until the server response picks the bonus or non-bonus canvas.
		/// UpdateCoinUI is reached only after that, because OnUpdateSceneUI returns early without
		/// end data.
		/// </summary>
		private LORBERIA.UIComponent	m_imageCoin				= null;
		private LORBERIA.UIComponent	m_textCoin				= null;
		private LORBERIA.UIComponent	m_particleCoin			= null;
		/// <summary>
		/// Null when the avatar coin-up power is zero. UpdateCoinUI touches it only when
		/// m_avatarPower is above zero.
		/// </summary>
		private LORBERIA.UIComponent	m_labelBomCharaBonus	= null;
		private LORBERIA.UIComponent	m_textBomCharaBonus		= null;
		private LORBERIA.UIComponent	m_buttonOnline			= null;
		private LORBERIA.UIComponent	m_buttonHint			= null;
		private LORBERIA.UIComponent	m_buttonOk				= null;
		private LORBERIA.UIComponent	m_buttonShare			= null;
		private LORBERIA.UIComponent	m_imagePresentBox		= null;

		// ステージデータ.
		private ComBattleEndData		m_comBattleEndData	= null;
		// アバター:コインアップ パラメータ
		private float					m_avatarPower		= 0f;
		// アバター:コインアップ ボーナス値
		private int						m_avatarBonus		= 0;
		// データがクリアか.
		private bool					m_isClear			= false;
		// データがボーナスか.
		private bool					m_isBonus			= false;
		// データが初回クリアか.
		private bool					m_isFirstClear		= false;
		// データがトレーニングか.
		private bool					m_isTraining		= false;

		// カウントアップ情報.
		private CountUpInfo	m_coinCountUp	= new CountUpInfo();
		/// <summary>
		/// Counts the stars from 0 to the returned grade. This runs only on a clear.
		/// </summary>
		private CountUpInfo	m_starCountUp	= new CountUpInfo();
		/// <summary>
		/// Stays "-" until the response supplies the coin-up skill text.
		/// </summary>
		private string		m_avatarPowerText	= "-";

		// データのステージID.
		private int			m_stageId	= 0;
		// AD Loading切り替え.
		private bool		m_isLoading	= false;
		// 戻るロック
		private bool		m_backLock	= false;
		// オンラインバトルロック
		private bool		m_onlineLock= true;

		// Requestに渡すGUID.
		private string		m_requestGuid	= null;


		// ハートを失ったかどうか（ビジュアル演出のため、画面演出時に初めて増減処理を走らせる）
		private bool		m_isLostHeart = false;
		// 使用ハート
		private int			m_useHeart = 0;

		// ヒントmovie url
		private string		m_hintUrl = null;

		// 動画最終確認
		private bool		m_isFinishAdConfirm = false;

		// クリアしたコンバトバトルのステージID
		private int m_clearStageId	= 0;
		// クリアしたコンバトバトルのクリアランク（クリア前）
		private int m_clearRankBefore	= 0;
		// クリアしたコンバトバトルのクリアランク（クリア後）
		private int m_clearRankAfter	= 0;

		// ビデオ広告
		private VideoADsButton m_VideoAds;

		// ビデオ広告チュートリアルを起動するか
		private bool m_hasVideoAdsTutorialTask = false;

		//==============================================================
		// Function.

		// Constructor
		public ComBattleResultSequence() : base( null ) {}
		/// <summary>
		/// Passes the parameter through to the base sequence.
		/// </summary>
		public ComBattleResultSequence( object tParam ) : base( tParam ) {}

		// ステージのクリアパラメータ更新（報酬×2解放条件カウント含む）を行ったあと、
		// シーン演出を開始する
		public static void StartStageClearSequence()
		{
			// Before the normal result, a clear on either of the two congratulation stage numbers
			// plays a demo sequence. StartSequence is passed to the demo as its continuation.
			BomGameEngine	gameEngine			= BomGameEngine.GetInstance ();
			GameLevelFlow	gameLevelFlow		= gameEngine.GetGameLevelFlow ();
			BattleParameter battleParameter		= gameLevelFlow.GetNowLevelParameter <BattleParameter> ();

			BattleResultData battleResult = BomGameEngine.GetCommonWork().PlayData.battleResult;
			if (battleResult.endStatus == BomType.END_STATUS.CLEAR)
			{
				if (battleParameter.stageData.stageId == BomUIComponent.GetStageNumForCongrats())
				{
					DemoSequence.StartStage100ClearSequence(StartSequence);
					return;
				}
				else if (battleParameter.stageData.stageId == BomUIComponent.GetStageNumForCongratsNext())
				{
					DemoSequence.StartStage200ClearSequence(StartSequence);
					return;
				}
			}

			// Any other outcome, including a loss on those stages, opens the result immediately.
			StartSequence();
		}

		public static void StartSequence()
		{
			// Replaces the current sequence with a fresh instance, so each result screen starts
			// with default field values.
			BomGameEngine.GetInstance().GetSequenceManager().Change(new ComBattleResultSequence());
		}

		// 初期化
		public override void OnInitialize( LORBERIA.Sequence tPreSeq )
		{
			// Reads the current battle parameters before the level is unloaded inside the blind
			// callback below.
			BomGameEngine	gameEngine			= BomGameEngine.GetInstance ();
			GameLevelFlow	gameLevelFlow		= gameEngine.GetGameLevelFlow ();
			BattleParameter	battleParameter		= gameLevelFlow.GetNowLevelParameter <BattleParameter> ();

			m_adManager	= gameEngine.GetAdManager();

			gameEngine.EnableApplicationExceptionHandler ();

			BomGameEngine.GetInstance ().GetGAManager ().SetSending (true);
			base.OnInitialize (tPreSeq);

			// Records on the ad manager that a game was played.
			m_adManager.SetGamePlayed();

			// シーン
			StartBlind(0.5f, () =>
			{
				// レベル破棄.
				GameLevelFlow	levelFlow	= BomGameEngine.GetInstance().GetGameLevelFlow();
				// Unloads the level only inside the blind callback.
				LORBERIA.LevelPlayer	levelPlayer	= levelFlow.GetLevelPlayer();
				levelPlayer.Unload ();
			});

			// UI
			m_uiController = gameEngine.GetUIController();

			// 結果データ.
			BomType.END_STATUS tEndStatus		= BomGameEngine.GetCommonWork().PlayData.battleResult.endStatus;
			m_isClear	= ( tEndStatus == BomType.END_STATUS.CLEAR );
			m_isBonus	= ( battleParameter.battleType == BattleParameter.BattleType.Bonus );
			// A first clear is a clear where the stage either has no stored user record or its
			// clear field equals COMBAT_CLEAR.FIRST.
			m_isFirstClear	= (m_isClear && (battleParameter.stageData.userData == null || battleParameter.stageData.userData.clear == (int)BomType.COMBAT_CLEAR.FIRST));
			m_isTraining	= ( battleParameter.stageData.rule == (int)BomType.STAGE_RULE.STAGE_RULE_TRAINING );
			m_stageId		= battleParameter.stageData.stageId;
			m_useHeart		= battleParameter.stageData.heart;
			// リザルト情報を取得
			string uiName;
			// Bonus battles always use the bonus layout, whatever the outcome. Other battles pick
			// the win or lose layout.
			if (m_isBonus)
			{
				uiName = "UI.BonusStageResult";
			}
			else
			{
				uiName = m_isClear ? "UI.ComBattleResult" : "UI.ComBattleLoseResult";
			}
			// Some of the components looked up below may be absent from a layout. The heart
			// effects, hint button and present box are null-checked before use.
			m_resultUI = InstantiateSceneUI( uiName );

			m_imageClearRanks		= m_resultUI.GetUIComponentList( "image.ClearRank" );
			m_objectBest			= m_resultUI.GetUIComponent( "object.Best" );
			m_objectFirstPlay		= m_resultUI.GetUIComponent( "object.FirstPlay" );
			m_objectHeartEffect		= m_resultUI.GetUIComponent( "object.HeartEffect" );
			m_objectNoHeartEffect	= m_resultUI.GetUIComponent( "object.NoHeartEffect" );
			m_textStage				= m_resultUI.GetUIComponent( "text.Stage" );
			m_textClearTime			= m_resultUI.GetUIComponent( "text.ClearTime" );
			m_textRecordTime		= m_resultUI.GetUIComponent( "text.RecordTime" );
			m_bonusUI				= m_resultUI.GetUIComponent( "BomCharaBonus" ) as LORBERIA.UICanvas;
			m_noBonusUI				= m_resultUI.GetUIComponent( "NoBomCharaBonus" ) as LORBERIA.UICanvas;
			// The coin components are set later, in OnRequestEndBattleEnd.
			m_imageCoin				= null;
			m_textCoin				= null;
			m_labelBomCharaBonus	= null;
			m_textBomCharaBonus		= null;
			m_buttonOnline			= m_resultUI.GetUIComponent("button.Online");
			m_buttonHint			= m_resultUI.GetUIComponent("button.Hint");
			m_buttonOk				= m_resultUI.GetUIComponent("button.Ok");
			m_buttonShare			= m_resultUI.GetUIComponent("button.Share");
			m_imagePresentBox		= m_resultUI.GetUIComponent("image.PrsentBox");

			// Share stays disabled for the first 1f passed to Invoke.
			m_buttonShare.SetButtonInteractive(false);
			Invoke(1f, ()=>{
				m_buttonShare.SetButtonInteractive(true);
			});
			
			// OK stays non-interactable until Task_Finish, so the result cannot be dismissed
			// mid-animation.
			m_buttonOk.SetComponentInteractable(false);
			
			if (m_objectHeartEffect != null)
			{
				m_objectHeartEffect.SetVisibility(false);
			}
			if (m_objectNoHeartEffect != null)
			{
				m_objectNoHeartEffect.SetVisibility(false);
			}
			m_buttonOk.AddDecideEventListener (this.OnButtonOk);
			m_buttonShare.AddDecideEventListener (this.OnButtonShare);

			// The video ad button is kept only on a clear with boxRare 1 (normal box) or 2 (golden
			// box). Otherwise the reference is dropped to null, and the present box, OnEscape and
			// Task_VideoAdsTutorial all treat null as "no video ad".
			m_VideoAds = VideoADsButton.Create(this, m_resultUI, OnFinishVideoAds);
			if(m_isClear && BomGameEngine.GetCommonWork().PlayData.boxRare == 1 )
			{
				m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleResult);
				m_VideoAds.SetGoldBox(false);
			}
			else if(m_isClear && BomGameEngine.GetCommonWork().PlayData.boxRare == 2 )
			{
				m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleResultGolden);
				m_VideoAds.SetGoldBox(true);
			}
			else
			{
				m_VideoAds = null;
			}

			if(m_imagePresentBox != null)
			{
				// The present box shows only when a video ad button exists and is visible.
				bool bVisible = (m_VideoAds != null && m_VideoAds.IsVisibility());
				m_imagePresentBox.SetVisibility(bVisible);
			}

			m_buttonOnline.AddDecideEventListener(this.OnButtonOnline);
			// The online button starts hidden and locked. UpdateCoinUI may reveal it, and
			// Task_FinishA clears m_onlineLock so it becomes pressable.
			m_buttonOnline.SetComponentInteractable(false);

			m_buttonOnline.SetVisibility(false);

			m_onlineLock = true;

			if (m_buttonHint != null)
			{
				m_buttonHint.AddDecideEventListener(this.OnButtonHint);
				m_buttonHint.SetComponentInteractable(false);
				m_buttonHint.SetVisibility(false);
			}

			m_uiController.PlayBGM (USndDefine.Label.BG_RESULT);

			// クリアしていない場合ハートを失うのでそのチェック
			m_isLostHeart = (m_useHeart > 0 && !m_isClear && !m_isBonus && !m_isTraining && m_objectHeartEffect != null);
			// アニメーションのためUIに影響があることだけ更新（増減処理はあとで実行する）
			BomGameEngine.GetCommonWork().ServerData.userProfileData.SetUseHeart(-m_useHeart);

			// RequestEndBattle is the last step; the rest of the setup waits for its callback. The
			// negative heart offset set just above stays only when m_isLostHeart is true.
			// Otherwise the response handler clears it, and in the loss case Task_HeartLost clears
			// it during the animation.
			RequestEndBattle();
		}

		// 更新.
		public override void OnUpdate( )
		{
			// タスク実行.
			int nTaskNum	= (int)TASK_TYPE.MAX_NUM;
			// Runs every task channel once per frame.
			for( int i=0; i<nTaskNum; i++ )
			{
				m_taskManager.Execute( i );
			}

			if( m_uiController.HasInput() ){
				// Any UI input is passed to the base CancelTaskWait every frame.
				CancelTaskWait();
			}
		}

		public override void OnSleep( LORBERIA.Sequence tChildSeq )
		{
			base.OnSleep( tChildSeq );
			
			// ダイヤショップベースで一部にしか表示が出来ないので、ダイヤショップ起動時は全て非表示に
			if( tChildSeq is DiamondShopSequence )
			{
				// The diamond shop can only show part of the screen, so both coin canvases are
				// hidden while it is the child sequence. Any other child leaves them as they are.
				if (m_bonusUI != null)
				{
					UnityEngine.Canvas	canvas	= m_bonusUI.GetCanvas();
					if( canvas != null )
					{
						canvas.enabled = false;
					}
				}
				if (m_noBonusUI != null)
				{
					UnityEngine.Canvas	canvas	= m_noBonusUI.GetCanvas();
					if( canvas != null )
					{
						canvas.enabled = false;
					}
				}
			}
		}

		public override void OnReturn( LORBERIA.Sequence tChildSeq )
		{
			// Mirrors OnSleep: the two canvases are re-enabled only when returning from
			// DiamondShopSequence.
			base.OnReturn( tChildSeq );
			
			// ダイヤショップベースで一部にしか表示が出来ないので、ダイヤショップ起動時は全て非表示に
			if( tChildSeq is DiamondShopSequence )
			{
				if (m_bonusUI != null)
				{
					UnityEngine.Canvas	canvas	= m_bonusUI.GetCanvas();
					if( canvas != null )
					{
						canvas.enabled = true;
					}
				}
				if (m_noBonusUI != null)
				{
					UnityEngine.Canvas	canvas	= m_noBonusUI.GetCanvas();
					if( canvas != null )
					{
						canvas.enabled = true;
					}
				}
			}
		}
		
		/// 終了
		public override void OnTerminate()
		{
			//--------------------------------------------
			// 親.

			base.OnTerminate ();

			// Removes the timer listener that Task_Finish added, so UpdateCoinUI stops running
			// after this sequence ends.
			m_uiController.RemoveTimerListener (UpdateCoinUI);

			// パーティクル非表示.
			m_uiController.SetParticleCoin( false );

			// 減算終了.
			UserProfileData tUser = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			// Clears the pending coin and heart offsets so the profile display shows the real
			// totals again.
			tUser.SetUseCoin( 0 );
			tUser.SetUseHeart( 0 );
		}
		
		// インフォメーション登録完了後の（ステージ選択シーケンスへ戻る前の）処理
		protected override void OnAddInformationsLast(int place)
		{
			// place is a bit mask; only the COM_RESULT bit triggers these entries.
			if ((place & (int)InformationPlace.COM_RESULT) != 0)
			{
				// クリア時、オンラインバトル開放条件を満たしたら、オンラインバトル開放の演出表示
				if (m_isFirstClear) 
				{
					// The online battle unlock notice appears only on the first clear of the
					// unlock stage.
					if (m_stageId == BomUIComponent.GetOnlineBattleUnlockStageNum())
					{
						AddUnlockInformation(UnlockAssetData.Id.OnlineBattle);
					}
				}
				UserProfileData userData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
				// The max-coin notice needs the coin total to cross the maximum during this
				// battle. For example, coinBefore at max minus 10 and the profile now at max
				// passes. Already being at max before the battle does not, nor does
				// lastUnlockedStage not beyond the online unlock stage.
				if (m_comBattleEndData != null && m_comBattleEndData.coinBefore < BomUIComponent.GetMaxCoinNum()
					&& userData.coin >= BomUIComponent.GetMaxCoinNum()
					&& userData.lastUnlockedStage > BomUIComponent.GetOnlineBattleUnlockStageNum())
				{
					AddMaxCoinInformation();
				}
			}
		}

		// UIの情報更新処理
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI ();
			
			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			// Nothing battle-specific can be drawn before the server response arrives.
			if( m_comBattleEndData == null )
			{
				return;
			}

			//--------------------------------------------

			BomGameEngine	gameEngine			= BomGameEngine.GetInstance();
			GameLevelFlow	gameLevelFlow		= gameEngine.GetGameLevelFlow();
			ComBattleEndData	comBattleEndData	= m_comBattleEndData;

			// レベルパラメータ.
			BattleParameter	battleParameter 	= gameLevelFlow.GetNowLevelParameter<BattleParameter>();
			ComBattleStageDetailData	detailData	= battleParameter.stageData;

			// Stage name and times are filled only for a non-bonus clear. The lose and bonus
			// layouts do not use these texts.
			if( m_isClear && !m_isBonus )
			{
				m_textStage.SetText ( detailData.GetStageName() );
				// With no stored record, the first-play marker replaces the best-time marker.
				if( detailData.userData == null )
				{
					m_objectBest.SetVisibility(false);
					m_objectFirstPlay.SetVisibility(true);
				}
				else
				{
					m_objectBest.SetVisibility ( comBattleEndData.isBestTime );
					m_objectFirstPlay.SetVisibility( false );
				}

				// Play and best times go through FormatMicroSecondsBySecAndMSec with "." between
				// the seconds and milliseconds.
				string	strClearTime	= GetUtility.FormatMicroSecondsBySecAndMSec( comBattleEndData.playTime, "." );
				string	strRecordTime	= GetUtility.FormatMicroSecondsBySecAndMSec( comBattleEndData.bestTime, "." );
				m_textClearTime.SetText ( strClearTime );
				m_textRecordTime.SetText( strRecordTime );
			}

			//--------------------------------------------

			// コインUI.
			UpdateCoinUI ();
			// スターＵＩ
			UpdateStarUI ();
		}

		// コインUI更新
		void UpdateCoinUI()
		{
			// The code treats values in (0,1) as counting in progress and 0 or below as not
			// started.
			float	fNormalizedTime	= m_coinCountUp.normalizedTime;

			// 演出中
			bool	bTempFlg	= ( fNormalizedTime > 0.0f && fNormalizedTime < 1.0f );

			// Coin image and count stay hidden until the count-up starts.
			if( fNormalizedTime <= 0.0f )
			{
				m_imageCoin.SetVisibility( false );
				m_textCoin.SetVisibility( false );
			}
			else
			{
				m_imageCoin.SetVisibility( true );
				m_textCoin.SetVisibility( true );
				m_textCoin.SetText( m_coinCountUp.current.ToString() );

				// COUNT_UP_STAR_TIME (0.3) is reused here as a normalized-time threshold. The
				// bonus label appears once 30% of the coin count has elapsed, and only when a
				// coin-up bonus exists.
				if( m_avatarPower > 0.0f && fNormalizedTime >= COUNT_UP_STAR_TIME )
				{
					// ボーナス情報表示.
					m_labelBomCharaBonus.SetVisibility( true );
					m_textBomCharaBonus.SetVisibility( true );
				}
			}
			// コインパーティクル表示.
			if( m_particleCoin != null ){
				// Coin particles show only while the count is running.
				m_particleCoin.SetVisibility( bTempFlg );
			}
			m_uiController.SetParticleCoin( bTempFlg );

			// 減算.
			UserProfileData tUser = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			// The part of the reward not yet counted is passed to SetUseCoin, so the displayed
			// profile coins rise in step with the count.
			int nCoin = m_coinCountUp.end - m_coinCountUp.current;
			if( tUser.coin >= BomUIComponent.GetMaxCoinNum() ){
				// When the profile is at or over the maximum, the overflow is removed from the
				// pending amount. For example, with a max of 1000, coinBefore 990 and a reward of
				// 30, nAddCoin is 20. At current 0, the pending amount is 10; at current 15, it is
				// max(0, 15-20) = 0.
				int nAddCoin = (m_comBattleEndData.coinBefore + m_coinCountUp.end) - BomUIComponent.GetMaxCoinNum();
				nCoin = Mathf.Max( 0, nCoin - nAddCoin );
			}
			tUser.SetUseCoin( nCoin );

			//--------------------------------------------

			// 適用後.
			UserProfileData	tUserAfter	= BomGameEngine.GetCommonWork().ServerData.userProfileData;

			// クリアー
			//	コインが200以上を持っている＆ステージ10をクリア済み
			if( tUser.GetDisplayCoin() >= 200  &&
				tUserAfter.lastUnlockedStage > 10 ){

				// オンラインバトルボタン表示.
				m_buttonOnline.SetVisibility( true );

				// ロックされていなければ選択可能にする.
				m_buttonOnline.SetComponentInteractable(!m_onlineLock);
			}
		}

		// スターＵＩ更新
		void UpdateStarUI()
		{
			// Shows as many star images as the star count-up has reached, calling
			// UpdateStarVisibility for each star.
			m_imageClearRanks.SetQuantity (m_starCountUp.current, this.UpdateStarVisibility);
		}

		void UpdateStarVisibility(UIComponent star, int index, bool isVisible)
		{
			if (isVisible == false)
				return;
			// A visible star at index 2 gets the trigger "grade2". Hidden stars get no trigger.
			star.SetTrigger("grade" + index.ToString ());
		}

		// オンラインバトル開始処理へ遷移
		void GotoOnlineBattleSequence()
		{
			// Locks back input, then runs the blind, an interstitial ad and the online notice in
			// turn before switching to NetMatchingSequence.
			m_uiController.StopBGM();

			// 戻るロック
			m_backLock = true;

			// フェードアウト
			StartBlind( () =>
			{
				// 広告を開く
				OpenAD(() =>
				{
					// Runs only after OpenAD has called its continuation.
					NetGameNoticeSequence.StartSequence(() =>
					{
						// オンラインバトル開始.
						BomGameEngine.GetInstance().GetSequenceManager().Change(new NetMatchingSequence());
					});
				});
			});
		}

		// コンバトバトルステージセレクトへ遷移
		void GotoComBattleStageSelectSequence( bool bAd=true )
		{
			// Stops the BGM and locks back input so repeated presses cannot start a second
			// transition during the fade.
			m_uiController.StopBGM();
			
			// 戻るロック
			m_backLock = true;
			
			// フェードアウト
			StartFadeOut(() =>
			{
				// With bAd false, the interstitial is skipped. This happens after opening the
				// store review link.
				if (bAd)
				{
					OpenAD(() =>
					{
						// 遷移開始.
						int targetStage = m_stageId + (m_isFirstClear ? 1 : 0);
						// After a first clear, the selection opens on the next stage, for example
						// 12 → 13; otherwise it opens on the same stage. The Ban button is
						// disabled for bonus battles. The clear-rank values let stage select show
						// the rank change.
						bool IsBan = true;
						if (m_isBonus) IsBan = false;//Banボタンは無効
						ComBattleStageSelectSequence.ChangeSequence(targetStage, IsBan, m_clearStageId, m_clearRankBefore, m_clearRankAfter);
						});
				}
				else
				{
					// 遷移開始.
					int targetStage = m_stageId + (m_isFirstClear ? 1 : 0);
					// Same target and Ban rules as the ad path above.
					bool IsBan = true;
					if (m_isBonus) IsBan = false;//Banボタンは無効
					ComBattleStageSelectSequence.ChangeSequence(targetStage, IsBan, m_clearStageId, m_clearRankBefore, m_clearRankAfter);
				}
			});
		}

		// 広告を開く
		void OpenAD(Action next)
		{
			//ハートゼロまたは広告ロックされている場合に広告を表示しない
			if (!BomUIComponent.HasHeart() || BomUIComponent.IsComBattleADlocked())
			{
				// With no heart or with the ad lock set, the continuation runs at once and no ad
				// opens.
				next();
				next = null;
				return;
			}

			AdManager	adManager	= m_adManager;
			// The result flag is ignored, so the flow continues whether the ad succeeded or not.
			// Nulling next makes it run at most once even if the callback fires again.
			adManager.OpenInterstitial(BomType.AD_LOCATION.AdResultOut, (bool success) =>
			{
				if (next != null)
				{
					next();
					next = null;
				}
			});
		}
		
		void OnFinishVideoAds()
		{
			// After a video ad finishes, a stage-select information task is queued.
			m_taskManager.Add(
				(int)TASK_TYPE.SYSTEM
				, Task_Information
				, (int)InformationPlace.STAGE_SELECT
			);
		}

		// 戻るボタンが押された時
		public override void OnEscape()
		{			
			//--------------------------------------------
			
			// ロック＆タスクチェック.
			if (m_uiController.IsLockedAll() || !m_taskManager.IsEmpty() || m_backLock)
			{
				// Input is ignored while the UI is locked, any task is queued, or the back lock is
				// set. This covers the whole presentation until Task_Finish.
				return;
			}

			SaveData	saveData	= BomGameEngine.GetCommonWork().SaveData;
			ServerData	serverData	= BomGameEngine.GetCommonWork().ServerData;
			List<CampaignData> campaignList = serverData.campaignData.GetRunningCampaign((int)BomType.CampaignID.RAKU_FLIP_REVIEW);

			//広告の起動中でなければ広告最終確認画面を開く
			if(!m_isFinishAdConfirm && m_VideoAds != null && m_VideoAds.IsVisibility() && !m_VideoAds.IsOpen)
			{
				// On the first escape with a visible, unopened video ad, a confirmation popup
				// appears instead of leaving. The yes callback re-enters OnEscape, which now skips
				// this branch because of the flag.
				m_isFinishAdConfirm = true;
				PopupSequence.OpenYesNoPopup(
					"lang:VideoAds.text.Confirm",
					"lang:text.check",
					() => {
						//動画を再生
						OnEscape();
					}, null, null, null, null);
				return;
			}

			// キャンペーンを取得
			if (campaignList == null || campaignList.Count <= 0)
			{
				GotoComBattleStageSelectSequence();
				return;
			}

			// キャンペーンパラメーター
			int campaignStageId;
			// value2 holds the campaign stage and value3 the required loss count. Unparsable
			// values become 0 and -1, which fail the check below and lead straight to stage
			// select.
			if (!int.TryParse(campaignList[0].value2, out campaignStageId)) { campaignStageId = 0; }
			int campaignLossCount;
			if (!int.TryParse(campaignList[0].value3, out campaignLossCount)) { campaignLossCount = -1; }
			if (campaignStageId <= 0 || campaignLossCount < 0)
			{
				GotoComBattleStageSelectSequence();
				return;
			}

			// クリアしてなかったら、敗北回数をカウント
			int loseCount = BomGameEngine.GetCommonWork().PlayData.nrLoses;
			if (!m_isClear)
			{
				loseCount++;
			}

			int stageNum = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().stageData.stageId;
			// Stage ids at or above this value are replaced with lastUnlockedStage - 1 for the
			// campaign comparison.
			if (1000000000 <= stageNum)
			{
				// 醒獅子用の改変
				stageNum = BomGameEngine.GetCommonWork().ServerData.userProfileData.lastUnlockedStage - 1;
			}
			// 発動するか
			if (loseCount < campaignLossCount ||
					stageNum != campaignStageId ||
					!m_isFirstClear ||
					saveData.bQuestionnaire)
			{
				// The questionnaire opens only when all of these hold: the loss count reaches the
				// campaign count, the stage matches, this is a first clear, and it was never asked
				// before. For example, value3 "3" with 3 stored losses on a first clear of the
				// campaign stage passes.
				GotoComBattleStageSelectSequence();
				return;
			}

			// キャンペーン発動
			PopupSequence.OpenYesNoPopup(
					UIController.GetLang("lang:Questionnaire.Text.AreYouHavingFun"),
					UIController.GetLang("lang:Questionnaire.Text.ThankyouForPlaying"),
					() => {
						// "Yes" leads to a second popup asking for a store review. "No" shows an
						// apology and then goes to stage select.
						PopupSequence.OpenYesNoPopup(
								UIController.GetLang("lang:Questionnaire.Text.PleaseReview"),
								UIController.GetLang("lang:Questionnaire.Text.ThankYou"),
								() => {
									ServerSystemData systemData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
									// Opens the store page from server system data, then leaves
									// without an interstitial ad.
									Application.OpenURL(systemData.storeUrl);
									GotoComBattleStageSelectSequence(false);
								},
								() => {
									GotoComBattleStageSelectSequence();
								}, null,
								UIController.GetLang("lang:StoreReviewPopup.Button.Ok"),
								UIController.GetLang("lang:Questionnaire.Text.Back"));
					},
					() => {
						PopupSequence.OpenOkPopup(
								UIController.GetLang("lang:Questionnaire.Text.Apologize"),
								null,
								() => {
									GotoComBattleStageSelectSequence();
								}, null, null);
					}, null,
					UIController.GetLang("lang:Questionnaire.Text.Yes"),
					UIController.GetLang("lang:Questionnaire.Text.No"));
			// The flag is saved as soon as the popup opens, before any answer, so the
			// questionnaire appears at most once per save data.
			saveData.bQuestionnaire = true;
			saveData.Save();
		}

		// オンラインボタン押下時の処理
		void OnButtonOnline(LORBERIA.UIEventData data)
		{
			// Reachable only once Task_Finish clears m_onlineLock and UpdateCoinUI makes the
			// button interactable.
			GotoOnlineBattleSequence();
		}

		// ヒントボタン押下時の処理
		void OnButtonHint(LORBERIA.UIEventData data)
		{
			// m_hintUrl is set only when the response carried a movie URL.
			if( !string.IsNullOrEmpty( m_hintUrl ) )
			{
				Application.OpenURL( m_hintUrl );
			}
		}
		
		// Okボタン押下時の処理
		void OnButtonOk(LORBERIA.UIEventData data)
		{
			// Shares the same locks and branches as back input.
			OnEscape();
		}
		
		//これまでのプレイ結果をシェアボタン
		void OnButtonShare(LORBERIA.UIEventData data)
		{
			// The popup canvas is placed in front of the result UI through FrontOf.
			PopupSequence.OpenYesNoPopup(
				UIController.GetLang("lang:share.messageScreenshot"),
				UIController.GetLang("lang:share.title"),
				()=>{
					BomSocial.SNSShare(UIController.GetLang("lang:share.com.result"));
				}, null, (canvas)=>{
					canvas.FrontOf( m_resultUI, 5 );
				});
		}

		// バトル終了リクエスト
		void RequestEndBattle()
		{
			// 倉庫.
			PlayData tPlayData			= BomGameEngine.GetCommonWork().PlayData;

			// Cleared so OnUpdateSceneUI draws nothing battle-specific while a retry is in flight.
			m_comBattleEndData = null;

			// The GUID is generated once per sequence, so every retry sends the same request_guid.
			if( string.IsNullOrEmpty( m_requestGuid ) )
			{
				m_requestGuid = Guid.NewGuid().ToString();
			}

			// The end status lets the server tell a clear apart from a retry, as noted at the
			// request below.
			int endStatus = tPlayData.battleResult.ExportEndStatus ();
			Dictionary<string,object> playData = tPlayData.battleResult.ExportComBattleResult ();

			// Loadingを開始する。
			m_isLoading = true;
			// The loading indicator stays up while the predicate returns true, which holds until
			// the response callback clears m_isLoading.
			m_uiController.StartLoading (() =>
			{
				return m_isLoading;
			});

			// WebAPIリクエストを投げる。
			// ステージクリアとステージリトライを判別するためendStatusを渡す。
			BomWebApi.Request<ComBattleEndData> (
				"stage.EndBattle", this.OnRequestEndBattleEnd
				, "end_status", endStatus
				, "play_data", playData
				, "request_guid", m_requestGuid);
		}

		// バトル終了リクエスト成功
		void OnRequestEndBattleEnd(BomWebApiError err, ComBattleEndData data)
		{
			// Loading ends on both success and error.
			m_isLoading = false;

			if (err != null) {
				PopupSequence.OpenRetryPopup (err.Message, string.Empty, "lang:RetryPopup.Text.Attention.BattleEnd", () =>
				{
					// Retry resends the request unless the error is USER_ERROR; in that case it
					// goes to stage select. Cancel always goes to stage select.
					if (err.ResultCode != WebApiResultCodes.USER_ERROR)
					{
						this.RequestEndBattle();
					}
					else
					{
						this.GotoComBattleStageSelectSequence();
					}
				}, () =>
				{
					this.GotoComBattleStageSelectSequence();
				});
				return;
			}

			// レスポンス解析.
			this.m_comBattleEndData = data;
			
			//--------------------------------------------

			//クリアランク更新の情報を保持
			if(m_isClear && !m_isBonus)
			{
				// The rank before is the stage's stored clearRank, or 0 when the stage has no user
				// record. The rank after is the grade returned by the server.
				m_clearStageId	= m_stageId;
				m_clearRankBefore	= 0;
				m_clearRankAfter	= m_comBattleEndData.grade;

				
				BomGameEngine		gameEngine		= BomGameEngine.GetInstance ();
				GameLevelFlow		gameLevelFlow	= gameEngine.GetGameLevelFlow ();
				BattleParameter	battleParameter	= gameLevelFlow.GetNowLevelParameter <BattleParameter> ();
	
				if(battleParameter != null &&
					battleParameter.stageData != null &&
					battleParameter.stageData.userData != null)
				{
					m_clearRankBefore	= battleParameter.stageData.userData.clearRank;
				}
			}
		

			// ビジュアル演出
			// ヘルプボタン.

			if (m_buttonHint != null && !string.IsNullOrEmpty(m_comBattleEndData.movieUrl))
			{
				// The hint button appears only when the response supplies a movie URL.
				m_buttonHint.SetVisibility(true);
				m_hintUrl = m_comBattleEndData.movieUrl;
			}

			// アニメーションのためUIに影響があることだけ更新（増減処理はあとで実行する）
			if (m_isLostHeart == false)
			{
				// Without a heart loss, the negative heart offset from OnInitialize is removed at
				// once.
				BomGameEngine.GetCommonWork().ServerData.userProfileData.SetUseHeart(0);
			}
			// アバター とりエフェクトが上がる.
			m_avatarPower		= BomUIComponent.GetSkillEffect( BomType.SKIL_TYPE.COIN_UP );
			m_avatarPowerText	= BomUIComponent.GetSkillEffectText( BomType.SKIL_TYPE.COIN_UP );
			m_avatarBonus		= m_comBattleEndData.coinDetails.avatarBonus;
			// A positive coin-up power selects the bonus canvas and its label components.
			// Otherwise the non-bonus canvas is used and the bonus label fields stay null.
			if (m_avatarPower > 0)
			{
				m_bonusUI.SetVisibility (true);
				m_noBonusUI.SetVisibility (false);
				m_imageCoin				= m_bonusUI.GetUIComponent( "image.Coin" );
				m_textCoin				= m_bonusUI.GetUIComponent( "text.Coin" );
				m_particleCoin			= m_bonusUI.GetUIComponent( "particle.Coin" );
				m_labelBomCharaBonus	= m_bonusUI.GetUIComponent( "label.BomCharaBonus" );
				m_textBomCharaBonus		= m_bonusUI.GetUIComponent( "text.BomCharaBonus" );
				m_labelBomCharaBonus.SetFormatText( "lang:ComBattleResult.label.BomCharaBonus", m_avatarPowerText );
				m_textBomCharaBonus.SetFormatText( "lang:ComBattleResult.text.BomCharaBonus", m_avatarBonus );
				if( m_particleCoin != null ){
					m_particleCoin.SetVisibility( false );
				}
				m_labelBomCharaBonus.SetVisibility( false );
				m_textBomCharaBonus.SetVisibility( false );
			}
			else
			{
				m_bonusUI.SetVisibility (false);
				m_noBonusUI.SetVisibility (true);
				m_imageCoin				= m_noBonusUI.GetUIComponent( "image.Coin" );
				m_textCoin				= m_noBonusUI.GetUIComponent( "text.Coin" );
				m_particleCoin			= m_noBonusUI.GetUIComponent( "particle.Coin" );
				m_particleCoin.SetVisibility( false );
				m_labelBomCharaBonus	= null;
				m_textBomCharaBonus		= null;
			}
			// カウントアップ情報.
			m_coinCountUp.start				= 0;
			// Coins count from 0 to the rewarded amount over COUNT_UP_COIN_TIME.
			m_coinCountUp.end				= m_comBattleEndData.coin;
			m_coinCountUp.countTime			= COUNT_UP_COIN_TIME;
			m_coinCountUp.callback			= UpdateCoinUI;

			m_starCountUp.start				= 0;
			m_starCountUp.end				= m_comBattleEndData.grade;
			// Star time scales with the grade. For example, grade 3 takes 3 × 0.3 = 0.9.
			m_starCountUp.countTime			= m_comBattleEndData.grade * COUNT_UP_STAR_TIME;
			m_starCountUp.countTick			= 0.0f;
			m_starCountUp.callback			= UpdateStarUI;
			m_starCountUp.countSound		= USndDefine.LabelString.SE_COUNT_02;

			// UIへアサインするためのインスタンスは変わっていないのでUpdateUIをコールする必要がある.
			m_resultUI.UpdateUI ();
			// The UI instances are unchanged, so the UI must be refreshed explicitly to show the
			// new data.
			OnUpdateSceneUI();

			AddInformations();

			SanityDestroyGameUI();

			// シーン
			StartScene( delegate()
			                   {
				// Everything queued here runs in the order added on the SYSTEM channel: a 0.1
				// wait, stars (clear only), heart loss (when lost), coin count with its sounds,
				// information, the video ad tutorial, and finally Task_Finish. This releases the
				// back lock.
				m_backLock = true;

				DisableUserStatusInteractable();
				
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_Wait
					, 0.1f
				);
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_CancelStop
				);

				if (m_isClear)
				{
					m_taskManager.Add(
						(int)TASK_TYPE.SYSTEM
						, Task_CountUp
						, m_starCountUp
					);
				}

				if( m_isLostHeart )
				{
					// ハート減少UIをアクティブにする
					m_taskManager.Add(
						(int)TASK_TYPE.SYSTEM
						, Task_HeartLost
					);
				}
				
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_StartCountSound
				);

				// コイン増加
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_CountUp
					, m_coinCountUp
				);

				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_StopCountSound
				);

				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_CancelStop
				);

				// インフォメーション.
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_Information
					, (int)InformationPlace.COM_RESULT
				);

				// ビデオ広告チュートリアルを起動するか確認する
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_VideoAdsTutorial
				);

				// 終了
				m_taskManager.Add(
					(int)TASK_TYPE.SYSTEM
					, Task_Finish
				);
			});
		}

		/// コインカウント開始サウンド
		private bool Task_StartCountSound( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// The looping count sound plays only for rewards above 1.
			if (m_coinCountUp.end > 1)
			{
				BomGameEngine.GetInstance().GetSoundEngine().Play( USndDefine.LabelString.SE_COUNT_01_LP );
			}

			return true;
		}

		/// コインカウント終了サウンド
		private bool Task_StopCountSound( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// A reward of 0 plays nothing. A reward of 1 plays only the single count sound. Larger
			// rewards also stop the loop that Task_StartCountSound started.
			if (m_coinCountUp.end > 0)
			{
				if (m_coinCountUp.end > 1)
				{
					BomGameEngine.GetInstance().GetSoundEngine().Stop( USndDefine.LabelString.SE_COUNT_01_LP );
				}
				BomGameEngine.GetInstance().GetSoundEngine().Play( USndDefine.LabelString.SE_COUNT_01 );
			}

			return true;
		}
		
		/// ハート減少タスク
		private bool Task_HeartLost( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			//--------------------------------------------
			
			//DispayHeartが0になった場合のみエフェクトを表示
			var	userData	= BomGameEngine.GetCommonWork().ServerData.userProfileData;

			// アニメーションのためUIに影響があることだけ更新（増減処理はすでに終わっている）
			userData.SetUseHeart (0);
			// The offset is cleared first, so GetHeart reflects the loss. Hearts left show the
			// heart effect; none left shows the no-heart effect that Task_Finish waits on.
			if (userData.GetHeart () > 0) {
				if (m_objectHeartEffect)
					m_objectHeartEffect.SetVisibility(true);
			} else {
				if (m_objectNoHeartEffect)
					m_objectNoHeartEffect.SetVisibility(true);
			}
			// Notifies the UI controller that a heart was lost.
			m_uiController.SendLostHeart();

			return true;
		}

		// ビデオ広告チュートリアルを起動するか
		private bool Task_VideoAdsTutorial( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// The check and popup happen only on the first execution. Afterwards, the task returns
			// false until the popup's close callback clears m_hasVideoAdsTutorialTask.
			if (nExecNum == 1)
			{
				SaveData	saveData	= BomGameEngine.GetCommonWork().SaveData;
				if (m_VideoAds != null && m_VideoAds.IsVisibility() && !saveData.videoadsTutorial)
				{
					m_hasVideoAdsTutorialTask = true;
					PopupSequence.OpenUnlockPopup(UnlockAssetData.Id.VideoADTutorial,
							() =>
							{
								// 終了処理
								m_hasVideoAdsTutorialTask = false;
								// The tutorial is marked seen and saved, so it opens at most once
								// per save data.
								saveData.videoadsTutorial = true;
								saveData.Save();
							});
				}
			}
			return !m_hasVideoAdsTutorialTask;
		}

		/// 終了待ちタスク
		private bool Task_Finish( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			//--------------------------------------------

			if( m_objectNoHeartEffect != null )
			{
				// While the no-heart effect is visible, the task returns false until 1.5 has
				// passed in fExecSec, giving the effect time to play.
				if( m_objectNoHeartEffect.GetVisibility() )
				{
					if( fExecSec < 1.5f )
					{
						return false;	// ハートなしの演出が再生されている場合は少しだけ待つ.
					}
				}
			}

			//--------------------------------------------
			
			// ボタン押下できるように.
			m_buttonOk.SetComponentInteractable( true );
			if( m_buttonHint != null )
			{
				m_buttonHint.SetComponentInteractable( true );
				// Hint becomes usable alongside OK, even if it remained hidden because no URL
				// arrived.
				m_buttonHint.enabled = true;
			}
			
			// 戻るロック
			m_backLock = false;
			// Releasing both locks allows back input and the online button from here on.
			m_onlineLock = false;

			// From now on, UpdateCoinUI runs on the controller timer; OnTerminate removes it.
			m_uiController.AddTimerListener( UpdateCoinUI );

			OnUpdateSceneUI();

			// The heart video ad popup opens only when its setting is on, no publishing is active,
			// a heart was lost in this battle and none remain.
			if(BomUIComponent.GetAdHeartZero() && !BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
			{
				var	userData	= BomGameEngine.GetCommonWork().ServerData.userProfileData;
				if( m_isLostHeart && userData.GetHeart() <= 0 ){
					m_uiController.OpenVideoAdsPopup(
						"lang:VideoAds.text.heartMessage",
						"lang:VideoAds.text.heartTitle",
						BomType.GIFT.ItemID.HEART,
						BomType.AD_LOCATION.AdSingleResult,
						OnFinishVideoAds
					);
				}
			}
			// Returning true finishes the last task, so the task manager becomes empty and
			// OnEscape accepts input.
			return true;
		}
	}
}
