/*
 * Shakes a camera around a remembered base position by queuing tasks in the engine's shared global
 * task manager under one category. StartEffect records the base position, queues one shake task
 * for the chosen axis followed by a finish task, and sets enabled, which serves as the running
 * flag. Each shake task moves the camera on every call until its elapsed time reaches the
 * duration, then removes itself. The finish task puts the camera back at the base position and
 * clears the data. EndEffect only queues that finish task, so stopping is left to the task
 * manager.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Bom
{
	public class CameraShakeEffect : SystemEffect
	{
		//--------------
		//!	@brief	エフェクトデータ
		//--------------
		private class EffectData
		{
			public Camera	camera;
			public float	time;
			public float	power;
			public int		shakeNum;
			/// <summary>
			/// Position the camera returns to when the effect finishes; every shake offset is added
			/// to it.
			/// </summary>
			public Vector3	basePos;
			//コンストラクタ
			public EffectData(Camera cam, float t, float pow, int shake, Vector3 pos)
			{
				camera		= cam;
				time		= t;
				power		= pow;
				shakeNum	= shake;
				basePos		= pos;
			}
		}
		//--------------
		//!	@brief	揺れタイプ
		//--------------
		public enum SHAKE_TYPE
		{
			VERTICAL	=0,	//!< 上下に揺れる
			HORIZONTAL	,	//!< 左右に揺れる
			RANDOM		,	//!< ランダムに揺れる
		}

		//グローバルタスクのエフェクト用カテゴリ
		private const int				EFFECT_TASK_CATEGORY	= 2;

		//=============================
		//---------メンバー変数----------
		//=============================
		private EffectData				m_effectData	= null;

		//コンストラクタ
		public CameraShakeEffect()
		{
		}

		//=============================
		//---------基本処理--------------
		//=============================
		//--------------
		//!	@brief	エフェクト終了処理
		//--------------
		public override void EndEffect()
		{
			lock (this)
			{
				// Only a running effect queues a finish task, and the lookup stops a second one
				// being added when one is already queued.
				if (base.enabled)
				{
					var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();
					if ( globalTaskManager.GetTaskId(EFFECT_TASK_CATEGORY, GlobalTask_Finish, 0) != null	) return;
					globalTaskManager.Add(EFFECT_TASK_CATEGORY, new LORBERIA.TaskManager.Task(GlobalTask_Finish));
				}
			}
		}

		//--------------
		//!	@brief	開始
		//--------------
		public void StartEffect(SHAKE_TYPE type, Camera cam, float time, float pow, int shakeNum)
		{
			if ( cam == null	) return;
			// Ending first means a running shake already has its finish task queued before the
			// checks below.
			EndEffect();
			
			// Read before the running check; during a shake this can be an offset position, which
			// is why the running case below replaces it.
			Vector3 basePos= cam.transform.position;

			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();
			if ( IsStarted()	)
			{
				// When the category reports the finish task, a second component is added to the
				// camera and started there; SystemEffect.Awake leaves it disabled, so it takes the
				// fresh-start path.
				if ( globalTaskManager.IsTaskType(EFFECT_TASK_CATEGORY, GlobalTask_Finish)	)
				{
					CameraShakeEffect newEffect= cam.gameObject.AddComponent<CameraShakeEffect>();
					newEffect.StartEffect(type, cam, time, pow, shakeNum);
					return;
				}
				// Otherwise the running tasks are dropped and the old base position is kept, so
				// the camera later returns to its unshaken spot rather than to a mid-shake offset.
				globalTaskManager.RemoveCategory(EFFECT_TASK_CATEGORY);
				basePos= m_effectData.basePos;
			}
			
			//エフェクトデータ作成
			m_effectData= new EffectData(cam, time, pow, shakeNum, basePos);
			// Preset to the vertical task, so a type value outside the switch still shakes
			// vertically.
			var task= new LORBERIA.TaskManager.Task(GlobalTask_ShakeVertical);
			switch ( type	)
			{
				case SHAKE_TYPE.VERTICAL:
					task= new LORBERIA.TaskManager.Task(GlobalTask_ShakeVertical);
					break;
				case SHAKE_TYPE.HORIZONTAL:
					task= new LORBERIA.TaskManager.Task(GlobalTask_ShakeHorizontal);
					break;
				case SHAKE_TYPE.RANDOM:
					task= new LORBERIA.TaskManager.Task(GlobalTask_ShakeRandom);
					break;
			}
			if ( globalTaskManager == null	) return;
			// The shake task goes in before the finish task, and that order matters: the finish
			// task nulls the data the shake task reads.
			globalTaskManager.Add(EFFECT_TASK_CATEGORY, task);
			globalTaskManager.Add(EFFECT_TASK_CATEGORY, new LORBERIA.TaskManager.Task(GlobalTask_Finish));
			
			enabled= true;
		}

		//--------------
		//!	@brief	エフェクトが実行中かを取得
		//--------------
		public bool IsStarted()
		{
			return enabled;
		}
		
		//=============================
		//---------タスク--------------
		//=============================
		//--------------
		//!	@brief	振動(縦)タスク
		//--------------
		private bool GlobalTask_ShakeVertical(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();

			// Elapsed fraction of the duration, so time must be positive. Example: a time of 0.5
			// with 0.25 s elapsed gives a ratio of 0.5.
			float ratio= fExecSec / m_effectData.time;
			if ( 1.0f <= ratio	)
			{
				globalTaskManager.Remove(tThis);
				return true;
			}

			// dampRatio grows from 0 as ratio grows, and its complement shrinks the amplitude. The
			// swing phase advances with dampRatio times shakeNum, so a higher shakeNum gives more
			// swings in the same duration.
			float dampRatio= Mathf.Sin((float)LORBERIA.Math2D.R_PI_H * ratio);
			float dampCurveLerp= 1.0f - dampRatio;
			int shake= m_effectData.shakeNum;
			float shakeCurveLerp= Mathf.Sin((float)LORBERIA.Math2D.R_PI_2 * (float)dampRatio * (float)shake);
			// Only Y moves. At ratio 0 both sines are 0, so the shake starts exactly at the base
			// position.
			float shakeY= m_effectData.basePos.y + shakeCurveLerp * m_effectData.power * dampCurveLerp;
			m_effectData.camera.transform.position= new Vector3(m_effectData.basePos.x, shakeY, m_effectData.basePos.z);
			return false;
		}
		
		//--------------
		//!	@brief	振動(横)タスク
		//--------------
		private bool GlobalTask_ShakeHorizontal(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();

			float ratio= fExecSec / m_effectData.time;
			if ( 1.0f <= ratio	)
			{
				globalTaskManager.Remove(tThis);
				return true;
			}
			
			float dampRatio= Mathf.Sin((float)LORBERIA.Math2D.R_PI_H * ratio);
			float dampCurveLerp= 1.0f - dampRatio;
			int shake= m_effectData.shakeNum;
			float shakeCurveLerp= Mathf.Sin((float)LORBERIA.Math2D.R_PI_2 * (float)dampRatio * (float)shake);
			// Same curve as the vertical task, applied to X only.
			float shakeX= m_effectData.basePos.x + shakeCurveLerp * m_effectData.power * dampCurveLerp;
			m_effectData.camera.transform.position= new Vector3(shakeX, m_effectData.basePos.y, m_effectData.basePos.z);
			return false;
		}
		
		//--------------
		//!	@brief	振動(ランダム)タスク
		//--------------
		private bool GlobalTask_ShakeRandom(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();

			// Two wave counts are drawn on the first call only and stored as the task's local
			// data. The integer Random.Range excludes its upper bound, so a shakeNum of 10 gives a
			// count from 10 to 19 on each axis.
			if ( nExecNum == 1	)
			{
				// 波の回数のランダム決定
				int shakeMax= m_effectData.shakeNum;
				int shakeRandom= 10;
				globalTaskManager.SetLocalData(tThis,
					new Vector2(Random.Range(shakeMax, shakeMax + shakeRandom), Random.Range(shakeMax, shakeMax + shakeRandom))
				);
			}
			
			Vector2 shake= (Vector2)globalTaskManager.GetLocalData(tThis);
			float ratio= fExecSec / m_effectData.time;
			if ( 1.0f <= ratio	)
			{
				globalTaskManager.Remove(tThis);
				return true;
			}

			float dampRatio= Mathf.Sin((float)LORBERIA.Math2D.R_PI_H * ratio);
			float dampCurveLerp= 1.0f - dampRatio;
			float shakeCurveLerpX= Mathf.Sin((float)LORBERIA.Math2D.R_PI_2 * (float)dampRatio * shake.x);
			// Y uses cosine, so at ratio 0 the camera sits a full power above the base on Y while
			// X starts at the base. Example: a power of 1 gives base.y + 1.
			float shakeCurveLerpY= Mathf.Cos((float)LORBERIA.Math2D.R_PI_2 * (float)dampRatio * shake.y);

			float shakeX= m_effectData.basePos.x + shakeCurveLerpX * m_effectData.power * dampCurveLerp;
			float shakeY= m_effectData.basePos.y + shakeCurveLerpY * m_effectData.power * dampCurveLerp;
			m_effectData.camera.transform.position= new Vector3(shakeX, shakeY, m_effectData.basePos.z);
			return false;
		}
		
		//--------------
		//!	@brief	指定秒数待機タスク
		//--------------
		private bool GlobalTask_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// The parameter must be a boxed float; the task stays until that many seconds have
			// passed, then removes itself.
			float second= (float)tParam;
			if ( fExecSec < second )
			{
				return false;
			}
			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();
			globalTaskManager.Remove(tThis);
			return true;
		}

		//--------------
		//!	@brief	終了しているかのチェック
		//--------------
		private bool GlobalTask_Finish(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			var globalTaskManager = BomGameEngine.GetInstance().GetGlobalTaskManager();

			//位置を戻す
			m_effectData.camera.transform.position	= m_effectData.basePos;
			// Clearing enabled and the data makes IsStarted report false and lets a later
			// StartEffect begin fresh.
			enabled= false;
			m_effectData= null;

			globalTaskManager.Remove(tThis);
			return true;
		}
	}
}
