/*
 * Runs one test battle from scene set-up to the result screen. OnInitialize builds the game and
 * pause canvases and wires their buttons. After a 1.2-second scene start, OnStartScene queues a
 * chain of step tasks: wait for sound, load sound, show the stage's start messages, the optional
 * slot step, the ready pop-up and the game start, ending in Task_Main. OnUpdate drives the task
 * manager each frame. The pause menu, the Escape key and application pause all lead to the
 * engine's Pause call. State shared between steps lives on CommonWork, such as
 * PlayData.isGameStart, which gates the application-pause handlers.
 */
using UnityEngine;
using System.Collections.Generic;

using LORBERIA;
using USnd;
using PlayerStd = Bom.Player;

namespace Bom
{
public class BomTestGameSequence : BomBattleSequenceBase
{
	
	/// <summary>
	/// The values double as task-manager queue indices: UPDATE is 0 and BOMB_UI is 1, the two
	/// queues OnUpdate runs.
	/// </summary>
	enum TASK_TYPE
	{
		UPDATE,
		BOMB_UI,
		MAX_NUM
	}

	private TaskManager				m_taskManager = new TaskManager( 10, 50, 1000 );

	private BomUIController			m_uiController = null;

	private UICanvas				m_gameUI			= null;
	private UIComponent				m_buttonPause		= null;
	private UIComponent				m_buttonBom			= null;

	private UICanvas				m_pauseUI			= null;
	private UIComponent				m_textPauseLead		= null;
	private UIComponent				m_buttonPauseOk		= null;
	private UIComponent				m_buttonPauseCancel	= null;

	public BomTestGameSequence() : base(null)
	{}

	public BomTestGameSequence( object tParam ) : base(tParam)
	{}

	public override void OnInitialize( Sequence tPreSeq )
	{
		CommonWork				cw   = BomGameEngine.GetCommonWork();
		BomGameEngine			bcsys = BomGameEngine.GetInstance();

		GameObject				topGO = bcsys.GetTopGameObject();

		m_uiController = bcsys.GetUIController();

		// This canvas is also stored as cw.GameUI below, so code that reads CommonWork can reach
		// it.
		m_gameUI = m_uiController.Instantiate( BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.Game"), topGO ) as UICanvas;

		m_buttonBom   = m_gameUI.GetUIComponent("Bom");
		m_buttonPause = m_gameUI.GetUIComponent("Pause");
		m_buttonPause.AddPointerDownEventListener( OnPause );

		// The bomb button also answers the "z" key. The pause button stays hidden until
		// Task_StartGame shows it, so it can't be pressed before the battle begins.
		m_buttonBom.SetInputEmulation( "z" );
		m_buttonPause.SetVisibility( false );
		
		m_uiController.SetPauseButton( m_buttonPause );
		m_uiController.SetLock( BomUIController.Lock.EscapeButton, m_buttonPause.gameObject, true );

		cw.GameUI = m_gameUI;

		m_pauseUI = m_uiController.Instantiate( BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.Pause"), topGO ) as UICanvas;

		m_textPauseLead    = m_pauseUI.GetUIComponent("text.Lead");
		m_buttonPauseOk    = m_pauseUI.GetUIComponent("button.Ok");
		m_buttonPauseCancel= m_pauseUI.GetUIComponent("button.Cancel");

		m_buttonPauseOk.AddPointerDownEventListener( OnPauseQuit );
		m_buttonPauseCancel.AddPointerDownEventListener( OnPauseCancel );

		{
			m_buttonPauseOk.SetInputEmulation( "return" );
		}

		// The pause canvas starts hidden. OnEscape, OnPauseQuit and OnPauseCancel branch on
		// IsAppeared, so starting hidden makes the first Escape open the menu rather than close
		// it.
		m_pauseUI.Disappeared();

		m_uiController.SetLock( BomUIController.Lock.Escape, m_pauseUI.gameObject, false );
		
		// Training stages swap in a different pause lead text. With no level parameter, the
		// prefab's own text stays.
		BattleParameter				bparam = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
		if( bparam != null )
		{
			ComBattleStageDetailData	sd = bparam.stageData;
			if( sd.rule == (int)ComBattleStageDetailData.Rule.TRAINING )
			{
				m_textPauseLead.SetText("lang:Pause.text.LeadTraining");
			}
		}

		InitializeBattleSequence( m_gameUI, true );

		// Pop events stay off until Task_StartReady turns them back on, and tutorial events stay
		// off until Task_StartGame does.
		SetEventEnable<PlayerPopEvent>(false);	// 一時的にオフ
		SetEventEnable<CharacterPopEvent>(false);
		SetEventEnable<TutorialEvent>(false);

		// OnStartScene, which queues the start-up tasks, is the callback run once the scene starts
		// after this delay.
		const float	START_DELAY = 1.2f;
		StartScene( START_DELAY, OnStartScene );
	}

	public override void	OnUpdate()
	{
		// Runs queue 0 (UPDATE) and then queue 1 (BOMB_UI), once each per frame.
		const int	MAX_GO_THROUGH = 2;

		for( int i = 0; i < MAX_GO_THROUGH; ++i )
		{
			m_taskManager.Execute( i, true );
		}
	}

	public override void	OnFixedUpdate()
	{}

	public override void	OnParallelUpdate()
	{}

	public override void	OnGUI()
	{}

	public override void	OnParallelOnGUI()
	{}

	public override void	OnTerminate()
	{
		TerminateBattleSequence();
	}

	public override void	OnSleep( Sequence tChildSeq )
	{
		base.OnSleep( tChildSeq );
        
    }

	public override void	OnReturn( Sequence tChildSeq )
	{
		base.OnReturn( tChildSeq );
        
    }

	public override void	OnEscape()
	{
		// Escape toggles the pause menu only while no UI lock is held. An open menu is closed
		// through the same method as its Cancel button.
		if( m_uiController.IsLockedAll() == false )
		{
			if( m_pauseUI.IsAppeared() )
			{
				OnPauseCancel( null );
			}
			else
			{
				OnPause( null );
			}
		}
	}

	// Event

	protected override void OnApplicationPauseTrue()
	{
		BomUIController		ui = BomGameEngine.GetInstance().GetUIController();

		// While the pause menu is showing, OnPause has already paused the engine, so the menu's
		// own buttons are left to undo it. The same skip applies while a message is still waiting.
		if( m_pauseUI.IsAppeared() || !ui.IsMessageWaitEnd() )
		{
			return;
		}

		CommonWork			cw = BomGameEngine.GetCommonWork();

		if( !cw.PlayData.isGameStart || cw.PlayData.isGameEnd )
		{
			// 始まっていないか、終了後は止めない
			return;
		}

		BomGameEngine.GetInstance().Pause( true );
	}

	protected override void OnApplicationPauseFalse()
	{
		BomUIController		ui = BomGameEngine.GetInstance().GetUIController();

		// These are the same guards as in OnApplicationPauseTrue, so a resume never lifts the
		// pause set by the pause menu.
		if( m_pauseUI.IsAppeared() || !ui.IsMessageWaitEnd() )
		{
			return;
		}

		CommonWork			cw = BomGameEngine.GetCommonWork();

		if( !cw.PlayData.isGameStart || cw.PlayData.isGameEnd )
		{
			// 始まっていないか、終了後は止めない
			return;
		}

		BomGameEngine.GetInstance().Pause( false );
	}

	private void	AbortGame()
	{
		// Once the blind's callback runs, the battle result is marked RETIRE before the sequence
		// manager switches to the result sequence.
		StartBlind( ()=>
		{
			CommonWork							cw    = BomGameEngine.GetCommonWork();

			BattleResultData					br = cw.PlayData.battleResult;

			br.SetEndStatus( BomType.END_STATUS.RETIRE );
			GotoResultSequence();
		}, -1 );
	}

	private void	GotoResultSequence()
	{
		BomGameEngine						bcsys = BomGameEngine.GetInstance();

		bcsys.GetSequenceManager().Change( new ComBattleResultSequence() );
	}

	/// <summary>
	/// Never returns true, so it keeps running once reached. The battle update runs even when there
	/// is no player, because that check comes after it.
	/// </summary>
	private bool	Task_Main( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		CommonWork				cw = BomGameEngine.GetCommonWork();

		UpdateBattleSequence();

		Player					player = cw.Player;

		if( player == null )
		{
			return false;
		}

        BomController			contr = cw.BomController;

		if( contr != null )
		{
			// The else-if chain allows one move per frame, with priority up, down, left, right:
			// holding up and right together moves up.
			if( contr.IsInputed( BomController.INPUT_STATE.UP   ) )
			{
				player.Control( (int) PlayerStd.CONTROL_TYPE.MOVE, (int) BomType.DIRECTION.UP );
			}
			else
			if( contr.IsInputed( BomController.INPUT_STATE.DOWN ) )
			{
				player.Control( (int) PlayerStd.CONTROL_TYPE.MOVE, (int) BomType.DIRECTION.DOWN );
			}
			else
			if( contr.IsInputed( BomController.INPUT_STATE.LEFT ) )
			{
				player.Control( (int) PlayerStd.CONTROL_TYPE.MOVE, (int) BomType.DIRECTION.LEFT );
			}
			else
			if( contr.IsInputed( BomController.INPUT_STATE.RIGHT) )
			{
				player.Control( (int) PlayerStd.CONTROL_TYPE.MOVE, (int) BomType.DIRECTION.RIGHT );
			}

			// The bomb check sits outside the direction chain, so a bomb can be placed in the same
			// frame as a move.
			if( m_buttonBom.IsDown() )
			{
				player.Control( (int) PlayerStd.CONTROL_TYPE.BOMB, null );
			}
		}

		return false;
	}

	private bool	Task_TutorialPopup( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		BomUIController			ui = BomGameEngine.GetInstance().GetUIController();

		// The first call queues every start message for the stage into one long message box. Keys
		// run lang:StartMessage.<stageId>_1, _2 and so on, and stop at the first missing key. For
		// stage 3 with keys 3_1 and 3_2, two pages are queued; a gap after 3_1 would hide any
		// later pages.
		if( nExecNum == 1 )
		{
			ComBattleStageDetailData	sd = GetStageData();
			int						stageId = sd.stageId;
			bool					exist = false;

			LanguageManager			lang = BomGameEngine.GetInstance().GetLanguageManager();

			for( int i = 1; ; ++i )
			{
				string				path = "lang:StartMessage." + stageId + "_" + i;
				string				text = lang.GetLang(path);

				if( !lang.HasLang( path ) )
				{
					break;
				}

				// Only before the first page is the character message ended and a long message
				// opened.
				if( i == 1 )
				{
					ui.EndMessageChara();

					ui.BeginMessage( BomUIController.MessageType.Long );
				}

				ui.AddMessage( text, null );
				ui.AddMessageWaitInput( null );
				ui.AddMessageFlush( null );
				exist = true;
			}

			// With no start messages, the step reports done on its first call.
			if( exist == false )
			{
				return true;
			}

			return false;
		}

		// Later calls wait for the messages to end. They then call EndMessage each frame until the
		// wait state clears, and only then end the character message and report done.
		if( ui.IsMessageEnd() == false )
		{
			return false;
		}

		ui.EndMessage();

		if( ui.IsMessageWaitEnd() )
		{
			return false;
		}
	
		ui.EndMessageChara();

		return true;
	}

	/// <summary>
	/// Queued only when CanUseSlot is true. It does no work of its own, because the slot power-ups
	/// are applied in Task_StartReady.
	/// </summary>
	private bool	Task_StartSlot( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		return true;
	}

	private bool	Task_StartReady( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		BomUIController.BattlePopType		bpt = BomUIController.BattlePopType.StageStart;

		// All set-up happens on the first call; later calls only wait on the stage-start pop-up.
		if( nExecNum == 1 )
		{
			CommonWork	cw       = BomGameEngine.GetCommonWork();
			PlayData	pd     = cw.PlayData;

			Player		player   = cw.Player;
			StageHeaderAssetData.StageHeaderData
						stageData= GetStageHeaderData();

			// Each power-up in the slot result is given to the player, then the status display is
			// refreshed once.
			if( CanUseSlot() && player != null )
			{
				SlotResultData				slot = GetSlotData();

				foreach( KeyValuePair<BomType.ITEM_TYPE,int> it in slot.GetPowerupItems() )
				{
					player.SetItem( it.Key, new Item.Param(it.Value), false, new Item.NetInfo() );
				}

				m_uiController.UpdateBattlePlayerStatus();
			}

			// Radar

			pd.canUseGlass     = UseGlass();
			pd.canUseInvincible= UseSuit();

			var		mbg    = cw.MainBackGround;
			GameObject	eventObj = mbg.GetUnitEventObject();

			// The radar object is created only when the background has an event object. It takes
			// the stage header's radar colour.
			if( eventObj != null )
			{
				GameObject	go = null;
				go = new GameObject("FireRadarEvent");
				go.transform.parent = eventObj.transform;
			
				FireRadarEvent	fr = go.AddComponent<FireRadarEvent>();

				fr.SetColor( stageData.raderColor );
			}

			SetEventEnable<PlayerPopEvent>(true);
			SetEventEnable<CharacterPopEvent>(true);

			// ポーズ時間加算開始
			GameObject			topGO = BomGameEngine.GetInstance().GetTopGameObject();

			// The CharacterPauseUpdater added here is looked up and finished by Task_StartGame, so
			// these two tasks must keep this order.
			topGO.AddComponent<CharacterPauseUpdater>();

			m_uiController.StartBattlePop( bpt );
		}

		// The step stays pending while the pop-up is reported as started and its time is below
		// 0.87. If the pop-up isn't reported as started, the step finishes at once.
		if( m_uiController.IsStartBattlePop( bpt ) && m_uiController.GetBattlePopTime( bpt ) < 0.87f )
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Does all its work in one call and reports done immediately.
	/// </summary>
	private bool	Task_StartGame( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		CommonWork				cw = BomGameEngine.GetCommonWork();

		// タイマースタート

		GameObject	topGO = BomGameEngine.GetInstance().GetTopGameObject();

		// The null check covers the case where Task_StartReady never added the updater.
		CharacterPauseUpdater	cpu = topGO.GetComponent<CharacterPauseUpdater>();

		if( cpu != null )
		{
			cpu.Finish();
		}

		m_buttonPause.SetVisibility( true );

		SetEventEnable<TutorialEvent>(true);

		PlayBgm();

		cw.GameTimer.StartTimer();

		// Setting isGameStart lets OnApplicationPauseTrue and OnApplicationPauseFalse act from
		// here on.
		cw.PlayData.isGameStart = true;
		BomGameEngine.GetInstance().GetSoundEngine().Play( USndDefine.LabelString.SE_START_02, 0.0f, 0 );

		return true;
	}

	private bool	Task_UpdateBombUi( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		bool				kEnable = true;

		CommonWork			cw = BomGameEngine.GetCommonWork();

		if( cw == null || cw.Player == null )
		{
			return false;	// Playerはステージによってはいない。
		}

		MapCell				mapCell = cw.Map.GetCell( cw.Player.GetCellPosition() );
		bool				isBomb = mapCell != null && mapCell.GetUnit<Bomb>() != null;

		// The button is enabled when the player can set another bomb, when IsGrasb is true, or
		// when equipGlobe is set and a Bomb sits on the player's cell. Because kEnable is true,
		// the last test reduces to isBomb.
		bool				isEnableBom = cw.Player.IsBombSetNumEnable() || cw.Player.IsGrasb() || (cw.Player.GetStatusData().equipGlobe && isBomb == kEnable);

		m_uiController.SetBomButton( isEnableBom );

		// Never reports done, so the button state keeps being recomputed.
		return false;
	}

	private bool	Task_SoundInitWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		SoundEngine				snd = BomGameEngine.GetInstance().GetSoundEngine();

		// Waits for any sound load already running before Task_LoadSoundWait starts its own.
		if( snd.IsLoading() )
		{
			return false;
		}

		return true;
	}

	private bool	Task_LoadSoundWait( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
	{
		SoundEngine				snd = BomGameEngine.GetInstance().GetSoundEngine();

		if( nExecNum == 1 )
		{
			// The load starts once, on the first call; later calls only poll IsLoading.
			snd.LoadSoundResource( BomType.ASSET_BUNDLES.SOUND, null, null, BomType.SOUND_INFO.XML_NAME_DL );
		}

		if( snd.IsLoading() )
		{
			return false;
		}

		return true;
	}

	// Callback

	private void	OnStartScene()
	{
		// The tasks are written to run in this order. Task_Main never returns true, so it is added
		// last.
		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_SoundInitWait ) );
		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_LoadSoundWait ) );
		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_TutorialPopup ) );

		if( CanUseSlot() )
		{
			m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_StartSlot ) );
		}

		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_StartReady ) );

		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_StartGame ) );

		m_taskManager.Add( (int)TASK_TYPE.UPDATE, new TaskManager.Task( Task_Main ) );
	}

	private void	OnPause( LORBERIA.UIEventData data )
	{
		if( m_uiController.IsLocked( BomUIController.Lock.Escape ) == false )
		{
			// The engine is paused in the appear callback, only once the menu has appeared, not at
			// the moment of the press.
			m_pauseUI.Appear( ()=>
			{
				BomGameEngine.GetInstance().Pause( true );
			} );
		}
	}

	private void	OnPauseQuit( LORBERIA.UIEventData data )
	{
		if( m_pauseUI.IsAppeared() == false )
		{
			return;
		}

		// The engine is unpaused before the menu hides and the blind starts, so the abort runs
		// with the game unpaused. A press while the menu isn't showing is ignored by the check
		// above.
		BomGameEngine.GetInstance().Pause( false );

		m_pauseUI.Disappear();
		AbortGame();
	}

	private void	OnPauseCancel( LORBERIA.UIEventData data )
	{
		if( m_pauseUI.IsAppeared() == false )
		{
			return;
		}

		BomGameEngine.GetInstance().Pause( false );

		m_pauseUI.Disappear();
	}
}

}
