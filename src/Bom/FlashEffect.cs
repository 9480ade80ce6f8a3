/*
 * Flashes every sprite under a target object a set number of times by switching its material
 * colour and a _Brightness shader value. StartEffect caches the renderers once. It then queues,
 * for each flash, a task that applies the effect colour, a wait of effectTime and a task that
 * restores the base colour, followed by a finish task that clears enabled. Update runs the
 * component's own task manager each frame, and EndEffect restores the base colour at once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace Bom
{
	public class FlashEffect : SystemEffect
	{
		//--------------
		//!	@brief	エフェクトに使用するデータ
		//--------------
		private class EffectData
		{
			public SpriteRenderer	renderer;
			/// <summary>
			/// Always white as built here, so restoring sets white rather than any colour the
			/// sprite had before.
			/// </summary>
			public Color			originColor;
			public Color			effectColor;
			public float			brightness;
			//コンストラクタ
			public EffectData(SpriteRenderer r, Color origin, Color effect, float bright)
			{
				renderer		= r;
				originColor		= origin;
				effectColor		= effect;
				brightness		= bright;
			}
		}
		private enum TASK_TYPE : int
		{
			SYSTEM		= 0,
			MAX_NUM
		}
		
		//=============================
		//---------メンバー変数----------
		//=============================
		private LORBERIA.TaskManager			m_taskManager		= new LORBERIA.TaskManager(10, 50, 1000);
		/// <summary>
		/// EffectData is a class, so a later start can update colour and brightness on the stored
		/// entries in place.
		/// </summary>
		private List<EffectData>			m_effectDataList	= new List<EffectData>(10);
		
		//コンストラクタ
		public FlashEffect()
		{
		}

		private void Update()
		{
			lock (this)
			{
				for ( int i= 0, tMax= (int)TASK_TYPE.MAX_NUM; i < tMax; ++i	)
				{
					m_taskManager.Execute(i, true);
				}
			}
		}
		
		//=============================
		//---------基本処理--------------
		//=============================
		override
		public void EndEffect()
		{
			lock(this)
			{
				// Undoes a flash that was cut short by restoring the base colour and zero
				// brightness.
				foreach ( var data in m_effectDataList )
				{
					if ( data.renderer == null	) continue;
					data.renderer.material.color	= data.originColor;
					data.renderer.material.SetFloat("_Brightness", 0.0f);
				}
				base.EndEffect();
			}
		}

		override
		public void SetPause(bool pause)
		{
			lock(this)
			{
				base.SetPause(pause);
				m_taskManager.PauseAll(pause);
			}
		}

		//--------------
		//!	@brief	開始
		//--------------
		public void StartEffect(GameObject mainObj, Color color, float brightness, int flashNum, float effectTime)
		{
			// A null target is accepted only when nothing is running and renderers are already
			// cached.
			if ( mainObj == null && ( IsStarted() || m_effectDataList.Count == 0 ) ) return;
			EndEffect();
			// At least one flash is queued.
			if ( flashNum < 1 ) flashNum= 1;
			
			//エフェクト用SpriteRendererをすべて追加
			if ( m_effectDataList.Count == 0	)
			{
				SpriteRenderer[] renderers= mainObj.GetComponentsInChildren<SpriteRenderer>();
				foreach ( var renderer in renderers )
				{
					if ( renderer == null	) continue;
					m_effectDataList.Add(new EffectData(renderer, Color.white, color, brightness));
				}
			}
			else
			{
				for ( int i= 0; i < m_effectDataList.Count; ++i	)
				{
					var effectData= m_effectDataList[i];
					effectData.effectColor	= color;
					effectData.brightness	= brightness;
				}
			}

			//タスク追加
			m_taskManager.RemoveAll();
			// Three tasks per flash plus the finish task, so a flashNum of 2 queues seven tasks.
			for ( int i= 0; i < flashNum; ++i	)
			{
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ChangeEffectColor);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, effectTime);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ChangeOriginColor);
			}
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Finish);

			enabled= true;
		}

		//--------------
		//!	@brief	エフェクトが実行中かを取得
		//--------------
		public bool IsStarted()
		{
			return enabled;
		}

		//--------------
		//!	@brief	エフェクトが終わっているかを取得
		//--------------
		public bool IsFinished()
		{
			return ( !IsStarted() && m_taskManager.IsEmpty((int)TASK_TYPE.SYSTEM) == true	);
		}
		
		//=============================
		//---------タスク--------------
		//=============================
		//--------------
		//!	@brief	エフェクトカラーに変える
		//--------------
		private bool Task_ChangeEffectColor(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			foreach ( var effectData in m_effectDataList	)
			{
				if ( effectData.renderer == null	) continue;
				effectData.renderer.material.color	= effectData.effectColor;
				effectData.renderer.material.SetFloat("_Brightness", effectData.brightness);
			}
			return true;
		}

		//--------------
		//!	@brief	元のカラーに戻す
		//--------------
		private bool Task_ChangeOriginColor(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			foreach ( var effectData in m_effectDataList	)
			{
				if ( effectData.renderer == null	) continue;
				effectData.renderer.material.color	= effectData.originColor;
				effectData.renderer.material.SetFloat("_Brightness", 0.0f);
			}
			return true;
		}
		//--------------
		//!	@brief	指定時間待機するタスク
		//--------------
		private bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The parameter is the boxed effectTime. The flash holds until that time has passed
			// and never ends on the first call, so even an effectTime of 0 keeps the colour for
			// one more call.
			float second= (float)tParam;
			if ( fExecSec < second )
			{
				return false;
			}
			//初回実行では終了しない
			if ( nExecNum == 1	) { return false; }
			return true;
		}

		//--------------
		//!	@brief	エフェクトタスク終了処理
		//--------------
		private bool Task_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The last restore task has already put the colours back, so this only clears the
			// running flag.
			enabled= false;
			return true;
		}
	}
}
