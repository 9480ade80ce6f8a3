/*
 * Drives the loading step before the network test battle. On initialize it hides any SceneBlock
 * and queues five tasks in the SYSTEM category of its own TaskManager, which OnUpdate executes
 * every frame. The tasks show the loading screen, load the next level and wait for stage events,
 * connect to the battle server, collect garbage and then change to BomNetTestGameSequence.
 * m_isFinished links the loading screen's finish callback to the last task, so the loading UI ends
 * only once the sequence change starts. A connection error clears the queue and replaces it with a
 * task that opens an error popup leading back to HomeSequence.
 */
using System.Collections.Generic;

using UnityEngine;
using LORBERIA;

namespace Bom
{
	// 開発チーム用
	public class BomNetTestGameLoadingSequence : BomSequenceBase 
	{
		public class PoolInfo
		{
			public int		stageNumber;
			public string	path;
			public int		num;
		}

//---------------------------------------------------------------------------
// 定数
//---------------------------------------------------------------------------
		/// <summary>
		/// ローカルタスク
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM		= 0,

			UPDATE		= 1,

			//---------------
			MAX_NUM,
		}
	
//---------------------------------------------------------------------------
// メンバ変数
//---------------------------------------------------------------------------
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );
		/// <summary>
		/// Read by the loading screen's finish callback and set only in Task_NextSequence.
		/// </summary>
		private bool m_isFinished;
		/// <summary>
		/// Looked up once at initialize and may be null when the scene has none, so every use
		/// checks it first.
		/// </summary>
		private SceneBlock m_sceneBlock;

//---------------------------------------------------------------------------
// 初期化処理
//---------------------------------------------------------------------------
		public BomNetTestGameLoadingSequence() : base()
		{

		}

		public BomNetTestGameLoadingSequence( object tParam ) : base( tParam )
		{

		}

		public override void OnInitialize( Sequence tPreSeq )
		{
			// Hidden here and shown again on the first call of Task_LevelLoad, so it stays off
			// until level loading starts.
			m_sceneBlock = GameObject.FindObjectOfType<SceneBlock>();
			if ( m_sceneBlock != null )
			{
				m_sceneBlock.gameObject.SetActive( false );
			}

			// The order of these adds is the loading order; Task_Connect can drop the rest of them
			// and queue Task_Error instead.
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_StartLoading );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_LevelLoad );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Connect, null, false );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_GC, null, false );
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_NextSequence );

		}

		public override void OnUpdate()
		{
			int num = (int)TASK_TYPE.MAX_NUM;
			// Runs every category in enum order, from 0 to MAX_NUM - 1, once per frame.
			for( int i = 0; i < num; ++i )
			{
				m_taskManager.Execute(i);
			}
		}

		public override void OnParallelUpdate()
		{
		}

		public override void OnGUI()
		{
		}

		public override void OnParallelOnGUI()
		{
		}

		public override void OnTerminate()
		{
		}

		public override void OnSleep( Sequence tChildSeq )
		{
			base.OnSleep( tChildSeq );
		}

		public override void OnReturn( Sequence tChildSeq )
		{
			base.OnReturn( tChildSeq );
		}

		public override void OnMessage( object tMes )
		{
		}

//---------------------------------------------------------------------------
// ソース
//---------------------------------------------------------------------------
		/// <summary>
		/// ゲームシーケンスへ
		/// </summary>
		private void GotoGameSequence()
		{
			BomGameEngine eng = BomGameEngine.GetInstance();
			eng.GetSequenceManager().Change( new BomNetTestGameSequence() );
		}

		private bool Task_StartLoading( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// nExecNum is 1 only on the first call, so the loading screen starts once; its
			// callback polls m_isFinished.
			if ( nExecNum == 1 )
			{
				BomGameEngine.GetInstance().GetUIController().StartLoading( delegate{ return m_isFinished; } , -1 );
				return false;
			}

			// Keeps this task unfinished until its own run time reaches one second.
			if ( fExecSec < 1f )
			{
				return false;
			}

			return true;
		}

		private bool Task_Connect( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();

			// Connect is issued only on the first call; later calls only poll the connection
			// state.
			if ( nExecNum == 1 )
			{
				manager.Connect();
			}

			NetBattleManager.ConnectInfo info = manager.GetConnectInfo();

			// Every state at or after ERROR in the enum counts as a failure. Exactly ERROR leaves
			// message null, so Task_Error falls back to its default text, and any later state gets
			// the retry-later text.
			if ( NetBattleManager.CONNECT_STATE.ERROR <= info.connectState )
			{
				//エラー
				string message = null;
				if ( info.connectState != NetBattleManager.CONNECT_STATE.ERROR )
				{
					message = "バトルルームの準備がまだ整っていません\n15秒後くらいに再接続してください";
				}
				// Clears all queued tasks, including GC and the sequence change, so the game does
				// not start after a failure; Task_Error is then queued in category 0.
				m_taskManager.RemoveAll();
				m_taskManager.Add( 0, Task_Error, message );
				return true;
			}

			// Either of these states counts as connected; every other state keeps the task
			// polling.
			if ( info.connectState == NetBattleManager.CONNECT_STATE.START_WAIT || info.connectState == NetBattleManager.CONNECT_STATE.GAME )
			{
				return true;
			}
			return false;
		}

		private bool Task_LevelLoad( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			BomGameEngine eng = BomGameEngine.GetInstance();
			GameLevelFlow flow = eng.GetGameLevelFlow();

			// The first call shows the scene block again and asks the level flow to advance; the
			// finished load is checked on later calls.
			if ( 1 == nExecNum )
			{
				if ( m_sceneBlock != null )
				{
					m_sceneBlock.gameObject.SetActive( true );
				}
				flow.Next();
				return false;
			}

			if ( !flow.IsLoaded() )
			{
				return false;
			}

			// ゲームイベントが終わるまで待機(ステージギミック用)
			CommonWork c = BomGameEngine.GetCommonWork();
			// Any unit under the main background that is still running its initialize event keeps
			// the task waiting; an empty list passes at once.
			IList< GameUnit > unitList = c.MainBackGround.GetComponentsInChildren<UnitEvent>();
			foreach( UnitEvent unit in unitList )
			{
				if ( unit.IsInitializeEvent() == true )
				{
					return false;
				}
			}


			return true;
		}

		private bool Task_GC( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Runs once and finishes in the same call.
			System.GC.Collect();
			return true;
		}

		private bool Task_WaitNetwork( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();

			NetBattleManager.ConnectInfo info = manager.GetConnectInfo();

			if ( info.connectState == NetBattleManager.CONNECT_STATE.ERROR )
			{
				m_taskManager.RemoveAll();
				m_taskManager.Add( 0, Task_Error );
				return true;
			}
			if ( info.connectState == NetBattleManager.CONNECT_STATE.GAME )
			{
				return true;
			}

			return false;
		}

		private bool Task_NextSequence( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Set before the sequence change, so from this frame on the loading screen callback
			// reports finished.
			m_isFinished = true;

			// プレイヤーの画像を非表示にしておく
			List< Player > playerList = BomGameEngine.GetCommonWork().SubPlayer;
			foreach( Player p in playerList )
			{
				p.SetGraphicsEnable( false );
			}


			GotoGameSequence();
			return true;
		}

		private bool Task_Error( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// Used when no message is passed, as happens when the state is exactly ERROR.
			string message = "NetworkError";
			if ( tParam != null )
			{
				message = (string)tParam;
			}

			// Runs when the popup button is pressed: it starts a blind whose callback disconnects
			// (if a manager exists) and changes to HomeSequence.
			System.Action btnAction = delegate()
			{
				BomGameEngine.GetInstance().GetUIController().StartBlind(
					delegate()
					{
						NetBattleManager manager = BomGameEngine.GetInstance().GetNetBattleManager();
						if ( manager != null )
						{
							manager.DisConnect();
						}

						SequenceManager sm = BomGameEngine.GetInstance().GetSequenceManager();
						sm.Change( new HomeSequence() );
					} , -1);
			};

			PopupSequence.OpenErrorPopup( message, btnAction );

			// Finishes as soon as the popup is open; the return to home depends only on the button
			// action.
			return true;
		}
	}
}
