/*
 * Makes a crown item warp around the map in a repeating cycle once the map exists and the game has
 * started. Initialization loads the warp effect and, in network battles, seeds a random generator
 * from the shared seed. It then queues a WARP sequence: wait m_warpOutWaitTime, wait while held,
 * warp out, wait m_warpInWaitTime, warp in. Warping out fades the crown and removes it from the
 * map. Warping in places it on a random cell and queues the same sequence again, so the cycle
 * repeats until ResetGameUnit clears the tasks.
 */
using System;

using UnityEngine;
using LORBERIA;
using USnd;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        王かんむりワープアイテムクラス.		   */
	/*-----------------------------------------------*/
	public class CrownWarpItem : CrownItem
	{
		/*===============================================*/
		/*              公開変数の宣言.                  */
		/*===============================================*/

		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		private enum TASK_TYPE
		{
			/// <summary>
			/// Category run on its own each frame until empty.
			/// </summary>
			INITIALIZE,	//初期化.
			/// <summary>
			/// Holds the whole warp sequence; Update runs it each unpaused frame.
			/// </summary>
			WARP,		//ワープチェック.

			MAX_NUM
		};

		/// <summary>
		/// Seconds the crown stays in place before the next warp out.
		/// </summary>
		[SerializeField]
		private float				m_warpOutWaitTime		= 10;
		/// <summary>
		/// Seconds the crown stays hidden between fading out and warping in.
		/// </summary>
		[SerializeField]
		private float				m_warpInWaitTime		= 1;

		/// <summary>
		/// Null when the asset is not a GameObject; the warp effect is then skipped but the warp
		/// still happens.
		/// </summary>
		private GameObject			m_warpEffect	= null;

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/// <summary>
		/// Stays null outside network battles; it is passed on as is to the random cell lookup.
		/// </summary>
		private System.Random		m_rand	= null;

		/*------------------------------------------------------------------------------------------*/
		/*		初期化. 																			*/
		/*------------------------------------------------------------------------------------------*/
		/** 初期化. */
		protected override void Awake()
		{
			base.Awake();

			InitializeParam( BomType.ITEM_TYPE.CROWN_WARP );
		}

		/*------------------------------------------------------------------------------------------*/
		/*		更新.																				*/
		/*------------------------------------------------------------------------------------------*/
		/** 更新. */
		protected override void Update()
		{
			base.Update();

			// 初期化.
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
			{
				// Unlike the other items, an initialization that finishes this frame lets the WARP
				// tasks run in the same frame.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );

				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					return;
				}
			}

			if( IsPause() )
			{
				return;
			}

			for( int i = (int)TASK_TYPE.WARP, ie = (int)TASK_TYPE.MAX_NUM; i < ie; ++i )
			{
				m_taskManager.Execute( (int)i, true );
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ゲームユニット初期化.																*/
		/*------------------------------------------------------------------------------------------*/
		/** ゲームユニットを初期化. */
		public override void InitGameUnit()
		{
			lock( this )
			{
				base.InitGameUnit();

				// The check prevents a second initialize task, which would queue a second warp
				// sequence.
				if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
				}
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ゲームユニットリセット.																*/
		/*------------------------------------------------------------------------------------------*/
		/** ゲームユニットをリセット. */
		public override void ResetGameUnit()
		{
			lock( this )
			{
				base.ResetGameUnit();

				// Clearing every task stops the warp cycle midway; graphics are shown again in
				// case the crown was faded out.
				m_taskManager.RemoveAll();
				SystemEffect.EndEffectAll( gameObject );

				SetGraphicsEnable( true );
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		タスク																				*/
		/*------------------------------------------------------------------------------------------*/
		private bool Task_ThrowWait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Holds the sequence in place while the crown is held, so it never warps out of a
			// hand.
			if( IsThrow() )
			{
				//持たれている場合は待機.
				return	false;
			}
			return	true;
		}

		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// A null duration ends the wait at once.
			if( tParam == null )
			{
				return	true;
			}

			float time = (float)tParam;
			// fExecSec is the time this wait has been running; for example, with 10 seconds it
			// returns false until 10 seconds have passed.
			if( fExecSec < time )
			{
				return	false;
			}
			return	true;
		}

		/*==========================================*/
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork	work	= BomGameEngine.GetCommonWork();
			if( work == null || work.Map == null )
			{
				return	false;
			}

			//ゲーム開始していないとき.
			if( !work.PlayData.isGameStart )
			{
				// Returning false retries each frame until the game has started.
				return	false;
			}

			/*------------------------------------------*/
			ResourceManager	rscMgr	= BomGameEngine.GetInstance().GetResourceManager();
			m_warpEffect		= rscMgr.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( "WarpEffect" ), null ) as GameObject;

			/*------------------------------------------*/
			NetBattleManager	netManager	= BomGameEngine.GetInstance().GetNetBattleManager();
			if( netManager != null && netManager.IsNetworkBattle() )
			{
				// With the shared seed, every client in a network battle draws the same warp
				// cells.
				m_rand	= new System.Random( netManager.GetRandomSeed() );
			}

			/*------------------------------------------*/
			//ワープタスク.
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_Wait),	m_warpOutWaitTime );
			// These five tasks run in the listed order within WARP, each starting after the one
			// before returns true.
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_ThrowWait),	null );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_WarpOut), null );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_Wait),	m_warpInWaitTime );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_WarpIn), null );

			return	true;
		}

		/** ワープアウト. */
		private bool Task_WarpOut( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// The first execution starts the effect, the fade out, the removal from the map and
			// the sound; later frames only wait.
			if( nExecNum == 1 )
			{
				//ワープ演出.
				if( m_warpEffect != null )
				{
					InstantiateCell( m_warpEffect, GetCellPosition() );
				}

				//消える.
				SystemEffect.StartFadeEffect( gameObject, FadeEffect.FADE_TYPE.FADE_OUT, 0.5f );

				// Removing the crown from the map frees its cell while it is hidden.
				CommonWork	work	= BomGameEngine.GetCommonWork();
				//マップ上から削除.
				work.Map.RemoveElement( this );

				/*-----------------------------------------*/
				//SE.
				BomGameEngine.GetInstance().GetSoundEngine().Play
				(
					USndDefine.LabelString.SE_CROWN_WARP_OUT,
					0.0f, 0
				);

				return false;
			}

			//エフェクトが終了するまで待機.
			if( SystemEffect.IsEffect<FadeEffect>( gameObject ) )
			{
				// The task finishes only after the fade-out effect has ended.
				return	false;
			}

			//タスクを戻す.
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_Wait),	m_warpInWaitTime );
			// This extra wait is appended after the already queued Task_WarpIn, so it runs before
			// the next cycle's m_warpOutWaitTime wait and lengthens that stay by m_warpInWaitTime.
			return	true;
		}

		/** ワープイン. */
		private bool Task_WarpIn( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//表示.
			SystemEffect.StartFadeEffect( gameObject, FadeEffect.FADE_TYPE.FADE_IN, 0.5f );
			SetGraphicsEnable( true );

			//ランダム位置に設置.
			MapCell.Position	pos		= GetUtility.GetRandomMapCellPosition( 0, true, m_rand );
			// The crown's item position is set to the randomly chosen cell before the effect is
			// spawned there.
			SetItemPosition( pos );

			//ワープ演出.
			if( m_warpEffect != null )
			{
				InstantiateCell( m_warpEffect, GetCellPosition() );
			}

			/*-----------------------------------------*/
			//SE.
			BomGameEngine.GetInstance().GetSoundEngine().Play
			(
				USndDefine.LabelString.SE_CROWN_WARP_IN,
				0.0f, 0
			);

			//タスクを戻す.
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_Wait),	m_warpOutWaitTime );
			// Re-queuing the full sequence behind the pending extra wait keeps the cycle going.
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_ThrowWait),	null );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_WarpOut), null );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_Wait),	m_warpInWaitTime );
			m_taskManager.Add( (int)TASK_TYPE.WARP, new LORBERIA.TaskManager.Task(Task_WarpIn), null );

			return	true;
		}
	};
};
