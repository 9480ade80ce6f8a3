/*
 * Turns the switch on once a unit of the configured type stands on any map cell covered by the
 * configured area objects. StartCheck queues an initialize task, and Update runs only that
 * category until it empties, then runs the SYSTEM category each frame unless paused.
 * Initialization turns the area objects into a list of cell positions. It queues the polling task
 * only when that list has at least one cell. The polling task calls IsCollision each frame and
 * sets the switch once a match is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        エリアスイッチクラス. 					   */
	/*-----------------------------------------------*/
	public class AreaSwitch : Switch
	{
		/*===============================================*/
		/*		 	　 型定義. 					   */
		/*===============================================*/
		[Serializable]
		private class Param
		{
			/// <summary>
			/// Objects whose cells form the trigger area; they are converted once into
			/// m_positionList during initialization.
			/// </summary>
			public GameObject[]			areaList	= null;

			/// <summary>
			/// Selects which unit list IsCollision reads from the common work's unit container.
			/// </summary>
			public BomType.UNIT_TYPE	targetUnit	= BomType.UNIT_TYPE.PLAYER;	/* チェックするユニット. */
		};

		/*===============================================*/
		/*              公開変数の宣言.                  */
		/*===============================================*/

		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		private enum TASK_TYPE
		{
			/// <summary>
			/// Enum values double as task category numbers; Update runs this category on its own
			/// before any later one.
			/// </summary>
			INITIALIZE,	//初期化.
			/// <summary>
			/// Update runs every category from this value up to MAX_NUM, so a new category inserted
			/// before MAX_NUM is executed without touching Update.
			/// </summary>
			SYSTEM,		//システム.

			MAX_NUM
		};

		[SerializeField]
		private Param 								m_param	= new Param();

		/// <summary>
		/// Stays null until Task_Initialize runs; if it is still null or empty after that, no
		/// switch task is ever queued.
		/// </summary>
		private List<MapCell.Position>				m_positionList	= null;

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/*------------------------------------------------------------------------------------------
			@brief	開始.
		------------------------------------------------------------------------------------------*/
		protected override void Start()
		{
			base.Start();
		}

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
				// The return that follows keeps SYSTEM tasks from running in the same frame as an
				// unfinished initialization.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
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
				// While any task is queued, StartCheck has already run, so a repeated call adds no
				// second initialize task.
				return;
			}

			base.StartCheck();

			//タスク開始.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
		}


		/*------------------------------------------------------------------------
			@brief エリアの衝突判定.
		------------------------------------------------------------------------*/
		protected bool	IsCollision()
		{
			// Compares every unit's cell with every area cell and returns true on the first equal
			// pair, so the cost is units times area cells per call.
			CommonWork	work	= BomGameEngine.GetCommonWork();

			//ユニットリスト.
			IList<GameUnit>	unitList	= work.UnitContainer.GetTypeList( m_param.targetUnit );

			//ユニットがスイッチを踏んだかチェック.
			foreach( GameUnit gUnit in unitList )
			{
				//ユニットのセル位置.
				MapCell.Position	uPos	= gUnit.GetCellPosition();

				//ユニットがスイッチのマップ上にいるかどうか.
				foreach( MapCell.Position post in m_positionList )
				{
					//ユニットがスイッチのマップ上にいる.
					if( uPos == post )
					{
						//踏んだ.
						return	true;
					}
				}
			}
			//踏んでない.
			return	false;
		}

		//==========================================
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//初期化済み.
			if( IsInitialized() )
			{
				// An already initialized switch ends this task without queuing Task_Switch again.
				return	true;
			}


			CommonWork	work	= BomGameEngine.GetCommonWork();
			if( work == null || work.Map == null )
			{
				// Returning false leaves the task queued, so it is retried each frame until the
				// common work and map exist.
				return	false;
			}

			/*-----------------------------------------*/
			//マップ上のポジションコレクション.
			m_positionList	= GetUtility.CreateCellPositionList( m_param.areaList );

			//判定配置はされているか.
			if( m_positionList !=null && 0 < m_positionList.Count )
			{
				//タスク開始.
				m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Switch), null );
			}

			//完了通知.
			InitializeFinished();
			// Initialization completes even with no area cells; the switch then simply never turns
			// on.
			return	true;
		}

		/** スイッチ. */
		private bool Task_Switch( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			//ユニットが範囲内にいるかどうか.
			if( !IsCollision() )
			{
				//外れ.
				return	false;
			}

			//衝突したのでスイッチON.
			SetSwitch( true );
			// Before a hit the task returns false and polls again next frame; after the hit it
			// returns true, so the switch is set only once.
			return	true;
		}
	};
};
