/*
 * Gives a time item a limited life once the map exists and the game has started. After three
 * quarters of m_timeLimit it blinks for the rest of the limit. When the blink ends, it sends a
 * network destroy notice and removes its game object. Lifecycle methods take lock(this); the task
 * bodies do not.
 */
using System;

using UnityEngine;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        時間アイテムクラス.					   */
	/*-----------------------------------------------*/
	public class TimeItem : Item
	{
		/*===============================================*/
		/*              公開変数の宣言.                  */
		/*===============================================*/
		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		private enum TASK_TYPE
		{
			INITIALIZE,	//初期化.
			SYSTEM,		//システム.

			MAX_NUM
		};

		private struct PositionAnimParam
		{
			public PositionAnimParam( Vector3 p, float t )
			{
				pos = p;
				time = t;
			}
			public Vector3	pos;
			public float		time;
		};

		/// <summary>
		/// Lifetime in seconds from when Task_UpdateTimeLimit starts; with 15, blinking starts at
		/// 11.25 seconds.
		/// </summary>
		[SerializeField]
		private float				m_timeLimit	= 15.0f;

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/*------------------------------------------------------------------------------------------*/
		/*		初期化. 																			*/
		/*------------------------------------------------------------------------------------------*/
		/** 初期化. */
		protected override void Awake()
		{
			base.Awake();

			//パラメータの設定のみ.
			InitializeParam( BomType.ITEM_TYPE.TIME );

			// Queued in Awake; InitGameUnit re-queues it only if this category is empty.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
		}

		/*------------------------------------------------------------------------------------------*/
		/*		更新.																				*/
		/*------------------------------------------------------------------------------------------*/
		/** 更新. */
		protected override void Update()
		{
			lock( this )
			{
				base.Update();

				// 初期化.
				if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
				{
					m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
					// No SYSTEM task runs until initialization has finished.
					return;
				}

				if( IsPause() )
				{
					return;
				}

				for( int i = (int)TASK_TYPE.SYSTEM, ie = (int)TASK_TYPE.MAX_NUM; i < ie; ++i )
				{
					m_taskManager.Execute( (int)i, true );
				}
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

				// Clears the lifetime timer too, so the item waits for InitGameUnit before
				// counting down again.
				m_taskManager.RemoveAll();
				SystemEffect.EndEffectAll( gameObject );
			}
		}

		/*------------------------------------------------------------------------------------------*/
		/*		ポーズ設定.																			*/
		/*------------------------------------------------------------------------------------------*/
		/**
		@brief	ポーズ設定.
		*/
		public override void SetPause( bool enable )
		{
			lock( this )
			{
				base.SetPause( enable );

				// Pausing also pauses the queued tasks.
				m_taskManager.PauseAll( enable );
			}
		}

		/*===============================================*/
		/*              タスク.           */
		/*===============================================*/
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork	work	= BomGameEngine.GetCommonWork();
			// Returning false retries each frame until the map exists and the game has started.
			if( work == null || work.Map == null || !work.PlayData.isGameStart )
			{
				return	false;
			}

			//制限時間.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.SYSTEM ) )
			{
				// The check stops a re-initialization from adding a second timer.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_UpdateTimeLimit), null );
			}

			//完了通知.
			InitializeFinished();
			return	true;
		}

		/** 制限時間. */
		private bool Task_UpdateTimeLimit( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// Null until the blink starts, true afterwards; fExecSec is the time this task has
			// been running.
			System.Object	blinking	= m_taskManager.GetLocalData( tThis );
			if( blinking == null && m_timeLimit*3.0f / 4.0f <= fExecSec )
			{
				// The blink lasts the rest of the limit; for example, with 15 seconds starting at
				// 11.25, it runs for about 3.75.
				SystemEffect.StartBlinkEffect( gameObject, m_timeLimit-fExecSec, 0.08f );
				m_taskManager.SetLocalData( tThis, (System.Object)(bool)true );
			}

			// Since the local data was read before being set, the frame that starts blinking also
			// returns false here.
			if( blinking == null )
			{
				//点滅開始時間になっていない場合.
				return	false;
			}

			if( SystemEffect.IsEffect<BlinkEffect>( gameObject ) )
			{
				//まだ点滅中です.
				return	false;
			}

			/*-----------------------------------------*/
			{
				// Task_Destroy is appended behind this task, which ends by returning true.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Destroy), null );
			}

			return	true;
		}

		/** 削除. */
		private bool Task_Destroy( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//ネットワーク削除通知.
			SendNetDestroy();

			//ゲームユニット削除.
			DestroyUnitGameObject();

			// Nothing here runs after the game object is destroyed; the task simply reports
			// completion.
			return	true;
		}
	};
};
