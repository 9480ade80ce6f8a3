/*
 * Turns the switch on once m_param.time seconds have passed since its timing task started.
 * StartCheck queues initialization only while no task is queued. Initialization waits for the map,
 * then queues Task_Switch with the time as its parameter and reports completion. Update runs
 * initialization alone until it empties, then the SYSTEM category each unpaused frame.
 */
using System;

using UnityEngine;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        時間によって、スイッチを作動させる スイッチクラス. 					   */
	/*-----------------------------------------------*/
	public class TimeSwitch : Switch
	{
		/*===============================================*/
		/*		 	　 型定義. 					   */
		/*===============================================*/
		[Serializable]
		private class Param
		{
			/// <summary>
			/// Measured from the first run of Task_Switch; a value of 0 or less turns the switch on
			/// during that first run.
			/// </summary>
			public float		time;				/* スイッチ発動時間. */
		};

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

		[SerializeField]
		private Param 				m_param	= new Param();

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/*------------------------------------------------------------------------------------------
			@brief	更新.																				
		------------------------------------------------------------------------------------------*/
		protected override void Update()
		{
			base.Update();

			/*-----------------------------------------*/
			// 初期化.
			if( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
			{
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
				// SYSTEM tasks do not run in the frame that is still initializing.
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

		/*------------------------------------------------------------------------------------------
			@brief	開始チェック.
		------------------------------------------------------------------------------------------*/
		public override void StartCheck()
		{
			//初期化済み.
			if( !m_taskManager.IsEmpty() )
			{
				// Any queued task means StartCheck already ran, so no duplicate initialization is
				// added.
				return;
			}

			base.StartCheck();

			//タスク開始.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
		}

		//==========================================
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//初期化済み.
			if( IsInitialized() )
			{
				// An already initialized switch ends without queuing another timer.
				return	true;
			}

			CommonWork	work	= BomGameEngine.GetCommonWork();
			if( work == null || work.Map == null )
			{
				// Retries each frame until the common work and map exist.
				return	false;
			}

			//タスク開始.
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Switch), m_param.time );

			//完了通知.
			InitializeFinished();
			return	true;
		}

		/** スイッチ. */
		private bool Task_Switch( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// With no parameter the threshold is 0, so the switch turns on during the first run.
			float time	= 0.0f;
			if( tParam != null )
			{
				time	= (float)tParam;
			}

			// fExecSec is the time this task has been running; for example, with 3 it returns
			// false until 3 seconds have passed, then sets the switch once and ends.
			if( fExecSec < time )
			{
				return	false;
			}
			SetSwitch( true );
			return	true;
		}
	};
};
