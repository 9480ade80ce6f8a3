/*
 * Fades every sprite under a target object, either out to zero alpha or in to its original alpha,
 * over a given time. StartEffect caches each SpriteRenderer with the alpha it has at the first
 * start. It then queues the chosen fade task and a finish task in the component's own task
 * manager, which Update runs each frame. The fade tasks set the material alpha from the elapsed
 * time. The finish task writes the exact end alpha and clears enabled, the flag that IsStarted and
 * IsFinished read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bom
{
	public class FadeEffect : SystemEffect
	{
		//--------------
		//!	@brief	エフェクトに使用するデータ
		//--------------
		private struct EffectData
		{
			public SpriteRenderer	renderer;
			public float			originAlpha;
			//コンストラクタ
			public EffectData(SpriteRenderer r, float origin)
			{
				renderer		= r;
				originAlpha		= origin;
			}
		}
		public enum FADE_TYPE
		{
			FADE_IN,
			FADE_OUT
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
		private List<EffectData>			m_effectDataList	= new List<EffectData>(10);
		

		/// <summary>
		/// Kept so EndEffect removes only the fade task by this ID, leaving the finish task queued.
		/// </summary>
		private LORBERIA.TaskManager.ID			m_fadeTaskId;

		//コンストラクタ
		public FadeEffect()
		{
		}

		private void Update()
		{
			lock ( this	)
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
			lock (this)
			{
				m_taskManager.Remove(m_fadeTaskId);
			}
		}

		override
		public void SetPause(bool pause)
		{
			lock (this)
			{
				base.SetPause(pause);
				m_taskManager.PauseAll(pause);
			}
		}

		//--------------
		//!	@brief	開始
		//--------------
		public void StartEffect(GameObject mainObj, FADE_TYPE fadeType, float time)
		{
			// A null target is accepted only when no fade is running and renderers are already
			// cached from an earlier start.
			if ( mainObj == null && ( IsStarted() || m_effectDataList.Count == 0 ) ) return;
			
			//フェード可能なオブジェクトを準備
			if ( m_effectDataList.Count == 0	)
			{
				SpriteRenderer[] renderers= mainObj.GetComponentsInChildren<SpriteRenderer>();
				foreach ( var renderer in renderers )
				{
					if ( renderer == null	) continue;
					m_effectDataList.Add(new EffectData(renderer, renderer.color.a));
				}
			}

			LORBERIA.TaskManager.Task task= null;
			switch ( fadeType )
			{
				// Any unlisted type falls back to fading in.
				default:
				case FADE_TYPE.FADE_IN:		task=Task_FadeIn;		break;
				case FADE_TYPE.FADE_OUT:	task=Task_FadeOut;		break;
			}
			
			// Clearing first means a new start replaces any fade still in progress.
			m_taskManager.RemoveAll();
			// The duration and the fade type reach the tasks as their parameters.
			m_fadeTaskId= m_taskManager.Add((int)TASK_TYPE.SYSTEM, task, time);	
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Finish, fadeType);	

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
			// True only after the finish task has cleared enabled and no task is left in the
			// category.
			return ( !IsStarted() && m_taskManager.IsEmpty((int)TASK_TYPE.SYSTEM) == true	);
		}
		
		//=============================
		//---------タスク--------------
		//=============================
		//--------------
		//!	@brief	指定した時間でアルファを0にしていく
		//--------------
		private bool Task_FadeOut(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Half a second is used when no duration is given.
			float enableTime= 0.5f;	//emergency
			if ( tParam != null ) { enableTime= (float)tParam; }

			// At ratio 1 the task ends without writing; the finish task sets the exact end value.
			float ratio= fExecSec / enableTime;
			if ( 1.0f <= ratio )
			{
				return true;
			}
			
			foreach ( var data in m_effectDataList	)
			{
				if ( data.renderer == null	) continue;
				float fromAlpha= data.originAlpha;
				float toAlpha= 0.0f;
				float diffAlpha= toAlpha - fromAlpha;
				Material material= data.renderer.material;
				// Alpha moves linearly from originAlpha to 0 while RGB is kept. Example: an origin
				// of 0.8, a time of 1 and 0.25 s elapsed give 0.6.
				material.color= new Color(material.color.r, material.color.g, material.color.b, fromAlpha + diffAlpha * ratio);
			}

			return false;
		}

		//--------------
		//!	@brief	指定した時間でアルファを元の値に戻していく
		//--------------
		private bool Task_FadeIn(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			float enableTime= 0.5f;	//emergency
			if ( tParam != null ) { enableTime= (float)tParam; }

			float ratio= fExecSec / enableTime;
			if ( 1.0f <= ratio )
			{
				return true;
			}
		
			foreach ( var data in m_effectDataList	)
			{
				if ( data.renderer == null	) continue;
				float fromAlpha= 0.0f;
				float toAlpha= data.originAlpha;

				float diffAlpha= toAlpha - fromAlpha;
				Material material= data.renderer.material;
				// Linear rise from 0 to originAlpha; the same example gives 0.2.
				material.color= new Color(material.color.r, material.color.g, material.color.b, fromAlpha + diffAlpha * ratio);
			}

			return false;
		}

		//--------------
		//!	@brief	エフェクトタスク終了処理
		//--------------
		private bool Task_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			FADE_TYPE fadeType= FADE_TYPE.FADE_IN;
			if ( tParam != null	)
			{
				// The parameter is the boxed fade type. Fading out ends at 0, and fading in ends
				// at each cached original alpha.
				fadeType= (FADE_TYPE)tParam;
			}

			foreach ( var effectData in m_effectDataList	)
			{
				if ( effectData.renderer == null	) continue;
				Material material= effectData.renderer.material;
				float alpha= 0.0f;
				switch ( fadeType	)
				{
					default:
					case FADE_TYPE.FADE_IN:		alpha= effectData.originAlpha;			break;
					case FADE_TYPE.FADE_OUT:	alpha= 0.0f;								break;
				}
				material.color= new Color(material.color.r, material.color.g, material.color.b, alpha);
			}
			enabled= false;
			return true;
		}
	}
}
