/*
 * Makes a skull item shake its graphic about every five seconds while it is not being held. Start
 * queues initialization, which waits for the map and then queues the start check. The check waits
 * until no shake is running, the skull is not held and five seconds have passed. It then re-queues
 * itself and queues a 0.5-second shake.
 */
using System;

using UnityEngine;
using LORBERIA;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        ドクロアイテムクラス.					   */
	/*-----------------------------------------------*/
	public class SkulItem : DebuffItem
	{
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
			/// Holds the single looping start check.
			/// </summary>
			ANIM_CHECK,	//アニメチェック.
			/// <summary>
			/// Holds a shake while it runs; the start check reads this category's emptiness to
			/// avoid overlapping shakes.
			/// </summary>
			ANIM,		//アニメーション.

			MAX_NUM
		};

		private LORBERIA.TaskManager	m_taskManager	= new LORBERIA.TaskManager( 10, 50, 1000 );

		/*------------------------------------------------------------------------------------------*/
		/*		初期化. 																			*/
		/*------------------------------------------------------------------------------------------*/
		/** 初期化. */
		protected override void Awake()
		{
			base.Awake();

			//パラメータの設定のみ.
			InitializeParam( BomType.ITEM_TYPE.SKUL );
		}

		/** 開始. */
		protected override void Start()
		{
			base.Start();

			// Queued in Start rather than Awake, so initialization begins one step later than in
			// the other items.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize), null );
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
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
				return;
			}

			if( IsPause() )
			{
				return;
			}

			// Runs ANIM_CHECK and then ANIM each unpaused frame.
			for( int i = (int)TASK_TYPE.ANIM_CHECK, ie = (int)TASK_TYPE.MAX_NUM; i < ie; ++i )
			{
				m_taskManager.Execute( (int)i, true );
			}
		}

		/*===============================================*/
		/*              タスク.				   */
		/*===============================================*/
		/** 初期化. */
		private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			CommonWork	work	= BomGameEngine.GetCommonWork();
			if( work == null || work.Map == null )
			{
				return	false;
			}

			// The emptiness check avoids queuing a second start check.
			if( m_taskManager.IsEmpty( (int)TASK_TYPE.ANIM_CHECK ) )
			{
				m_taskManager.Add( (int)TASK_TYPE.ANIM_CHECK, new LORBERIA.TaskManager.Task(Task_AnimStartCheck), null );
			}

			return	true;
		}

		/** アニメ開始チェック. */
		private bool Task_AnimStartCheck( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if(!m_taskManager.IsEmpty( (int)TASK_TYPE.ANIM ) )
			{
				return	false;
			}

			if( IsThrow() )
			{
				return	false;
			}

			// fExecSec counts from when this check instance started, so each new check waits a
			// fresh five seconds.
			if( fExecSec < 5.0f )
			{
				return	false;
			}

			// A new check is queued before this one returns true, which keeps the loop going with
			// a reset elapsed time.
			m_taskManager.Add( (int)TASK_TYPE.ANIM_CHECK, new LORBERIA.TaskManager.Task( Task_AnimStartCheck ), null );
			m_taskManager.Add( (int)TASK_TYPE.ANIM, new LORBERIA.TaskManager.Task(Task_ShakeAnim), 0.5f );
			return	true;
		}

		/** アニメ. */
		private bool Task_ShakeAnim( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			// The shake is centred on the graphics object's local origin, so its local x and y go
			// back to 0 at the end, while z is kept.
			Vector3	orgPos	= Vector3.zero;
			GameObject	obj	= GetUnitGraphics2DObject();

			float	time	= 1.0f;
			if( tParam != null )
			{
				time	= (float)tParam;
			}

			// Being picked up mid-shake recentres the graphic and ends the shake.
			if( IsThrow() )
			{
				obj.transform.localPosition	= new Vector3( orgPos.x, orgPos.y, obj.transform.localPosition.z );
				return	true;
			}

			float	ratio	= fExecSec / time;
			if( 1.0f <= ratio )
			{
				obj.transform.localPosition	= new Vector3( orgPos.x, orgPos.y, obj.transform.localPosition.z );
				return	true;
			}

			//減衰.
			float	t		= Mathf.Sin( Math2D.R_PI_H *ratio );
			// t is the sine of ratio times Math2D.R_PI_H, and 1 - t shrinks the shake amplitude as
			// the shake runs out.
			float	ratio2	= 1.0f -t;

			//小刻みに振る.
			int	count	= 10;
			// The sine of Math2D.R_PI_2 times t times count gives the swing; for example, at ratio
			// 0 the amplitude factor is 0.1.
			float	s	= Mathf.Sin( Math2D.R_PI_2 * t * count );
			float	w	= orgPos.x + s*0.1f *ratio2;
			obj.transform.localPosition	= new Vector3( w, orgPos.y, obj.transform.localPosition.z );
			return	false;
		}
	};
};
