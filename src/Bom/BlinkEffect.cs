/*
 * Makes the enabled SpriteRenderers under an object flicker for a set time, then shows them again
 * and sets enabled to false. StartEffect collects the renderers, clears the task manager and
 * queues two channels: SYSTEM alternates hide, wait, show, wait, while CHECK waits out the total
 * time. Update executes both channels each frame, SYSTEM first. It takes the same lock on this
 * object that EndEffect, SetPause and the finishing check take, and enabled doubles as the running
 * flag.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// 点滅エフェクトクラス
	/// </summary>
	public class BlinkEffect : SystemEffect
	{
		//----------------------------------------
		// 変数 
		//----------------------------------------
		private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );	//タスクマネージャー
		/// <summary>
		/// Filled only on the first StartEffect call and never cleared, so later calls reuse these
		/// renderers even when passed a different object.
		/// </summary>
		private List<EffectData> m_effectDataList = new List<EffectData>(10);	//対象エフェクト情報
		private float m_blinkSpeed = 0.1f;	//点滅間隔

		private enum TASK_TYPE
		{
			SYSTEM,
			CHECK,
			MAX_NUM,
		}
		//-------------------------
		// 更新
		//-------------------------
		private void Update()
		{
			lock( this )
			{
				for ( int i=0, max=(int)TASK_TYPE.MAX_NUM;  i<max;  ++i )
				{
					m_taskManager.Execute( i );
				}
			}
		}
		//-------------------------
		// エフェクトの終了
		//-------------------------
		public override void EndEffect()
		{
			lock( this )
			{
				if ( enabled )
				{
					foreach( EffectData data in m_effectDataList )
					{
						if ( data.renderer == null ){ continue; }
						data.renderer.enabled = true;
					}

					// タスク全解除
					m_taskManager.RemoveAll();
					// 自分を停止する
					enabled = false;
				}
			}
		}
		//-------------------------
		// エフェクトの停止
		//-------------------------
		public override void SetPause( bool pause )
		{
			lock( this )
			{
				base.SetPause( pause );
				m_taskManager.PauseAll(pause);
			}
		}
		//-------------------------
		// エフェクトの開始
		//-------------------------
		public void StartEffect( GameObject mainObj, float time, float speed )
		{
			// Returns early only when there is no object and either the effect is running or no
			// renderers are cached; a null object with cached renderers on a stopped effect
			// restarts the blink on that list.
			if ( mainObj == null && ( IsStarted() || m_effectDataList.Count == 0 ) )
			{ // 何も出来ないので終了
				return;
			}

			// 終了
			EndEffect();
			m_blinkSpeed = speed;

			//初回のみ取得
			if( m_effectDataList.Count == 0 )
			{
				// 操作キャラを探索する
				SpriteRenderer[] renderers = mainObj.GetComponentsInChildren<SpriteRenderer>();
				foreach( SpriteRenderer r in renderers )
				{
					if ( r==null || !r.enabled ){ continue; }
					m_effectDataList.Add( new EffectData(r) );
				}
			}

			// 全削除
			m_taskManager.RemoveAll();
			// 最初の処理
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_BlinkOn), null );
			// 確認処理
			m_taskManager.Add( (int)TASK_TYPE.CHECK, new LORBERIA.TaskManager.Task(Task_CheckFinished), time );

			// 自分を動作
			enabled = true;
		}
		//-------------------------
		// 動作中であるか
		//-------------------------
		public bool IsStarted()
		{
			return enabled;
		}

		//-------------------
		// 点滅-ON
		//-------------------
		private bool Task_BlinkOn( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// ONにする
			foreach( EffectData data in m_effectDataList )
			{
				if ( data.renderer == null ){ continue; }
				// Hides every listed sprite, then queues a wait and Task_BlinkOff, which queues
				// the reverse, so the cycle runs until the check task removes all tasks.
				data.renderer.enabled = false;
			}
			// 待機
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Wait), m_blinkSpeed );
			// 点滅-OFFに
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_BlinkOff), null );

			return true;
		}

		//-------------------
		// 点滅-OFF
		//-------------------
		private bool Task_BlinkOff( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// OFFにする
			foreach( EffectData data in m_effectDataList )
			{
				if ( data.renderer == null ){ continue; }
				data.renderer.enabled = true;
			}
			// 待機
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Wait), m_blinkSpeed );
			// 点滅-ONに
			m_taskManager.Add( (int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_BlinkOn), null );
			return true;
		}

		//-------------------
		// 待機
		//-------------------
		private bool Task_Wait( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 待機時間
			float waitTime = (float)tParam;
			// With the default 0.1 as tParam, an fExecSec of 0.05 returns false and one of 0.1
			// returns true.
			if ( fExecSec < waitTime )
			{
				return false;
			}
			return true;
		}

		//-------------------
		// 終了の確認
		//-------------------
		private bool Task_CheckFinished( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 待機時間
			float time = (float)tParam;
			if ( fExecSec < time )
			{
				return false;
			}

			lock( this )
			{
				// 表示を元に戻す
				foreach( EffectData data in m_effectDataList )
				{
					if ( data.renderer == null ){ continue; }
					data.renderer.enabled = true;
				}
				
				// 全て解除
				m_taskManager.RemoveAll();
				// Sprites are shown and all tasks removed first so the cycle cannot hide them
				// again; Task_Destroy then sets enabled to false on its own CHECK step.
				m_taskManager.AddNext( (int)TASK_TYPE.CHECK, new LORBERIA.TaskManager.Task(Task_Destroy), 0.0f );
			}

			return true;
		}
		//-------------------
		// 破棄
		//-------------------
		private bool Task_Destroy( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			// 全て解除
			m_taskManager.RemoveAll();
			// 自分を停止する
			enabled = false;

			return true;
		}
	
		//-------------------
		// エフェクトデータ
		//-------------------
		private struct EffectData
		{
			/// <summary>
			/// A destroyed renderer compares equal to null through Unity's overloaded equality,
			/// which every null check on this field relies on.
			/// </summary>
			public SpriteRenderer		renderer;		//レンダラー

			public EffectData( SpriteRenderer r )
			{
				renderer = r;
			}
		}
	}
}
