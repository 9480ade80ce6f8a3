/*
 * Breaks an object apart by letting physics throw each of its sprite pieces. StartEffect gives
 * every child SpriteRenderer a randomised direction and strength and a non-kinematic Rigidbody2D.
 * It then queues a one-shot impact task and a repeating fall check in the component's own task
 * manager, which Update runs category by category each frame. The check destroys pieces that drop
 * below the current scene block and destroys the whole object once none remain.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace Bom
{
	public class DestructionEffect : SystemEffect
	{
		//--------------
		//!	@brief	エフェクトに使用するデータ
		//--------------
		private struct EffectData
		{
			public SpriteRenderer	renderer;
			public Vector3			direction;
			public float			power;
			//コンストラクタ
			public EffectData(SpriteRenderer r, Vector3 dir, float pow)
			{
				renderer	= r;
				direction	= dir;
				power		= pow;
			}
		}
		private enum TASK_TYPE : int
		{
			SYSTEM			= 0,
			CHECK			= 1,	
			MAX_NUM
		}
		

		//=============================
		//---------メンバー変数----------
		//=============================
		private LORBERIA.TaskManager			m_taskManager			= new LORBERIA.TaskManager(10, 50, 1000);
		/// <summary>
		/// One entry per sprite piece; the fall check shrinks it as pieces are destroyed.
		/// </summary>
		private List<EffectData>			m_effectDataList		= new List<EffectData>(10);

		private GameObject					m_mainObject			= null;

		//コンストラクタ
		public DestructionEffect()
		{
		}
		private void Update()
		{
			lock ( this	)
			{
				// Runs every category from SYSTEM up to but not including MAX_NUM on each frame.
				for ( int i= 0, tMax= (int)TASK_TYPE.MAX_NUM; i < tMax; ++i	)
				{
					m_taskManager.Execute(i, true);
				}
			}
		}

		//=============================
		//---------基本処理------------
		//=============================
		override
		public void EndEffect()
		{
			lock ( this )
			{
				m_taskManager.RemoveAll();
				// Stopping early destroys the target object as well as clearing the tasks.
				Destroy(m_mainObject);
				base.EndEffect();
			}
		}

		override
		public void SetPause(bool pause)
		{
			lock ( this)
			{
				base.SetPause(pause);
				m_taskManager.PauseAll(pause);
			}
		}

		//--------------
		//!	@brief	開始
		//--------------
		public void StartEffect(GameObject mainObj, Vector3 dir, float angleRange, float pow)
		{
			if ( mainObj == null ) return;

			//対象を保存
			m_mainObject = mainObj;
			
			//エフェクト用SpriteRendererをすべて追加
			SpriteRenderer[] renderers= mainObj.GetComponentsInChildren<SpriteRenderer>();
			foreach ( var renderer in renderers )
			{
				// Each piece leaves within plus or minus angleRange degrees of dir, rotated about
				// Z; the default of 60 gives a 120-degree spread. Its strength is pow times a
				// random factor between 1 and 2.
				float		randomRangeNorm	= UnityEngine.Random.Range(-1.0f, 1.0f);
				float		powMax			= 2.0f;
				float		powCoef			= UnityEngine.Random.Range(1.0f, powMax);
				Vector3		direction		= Quaternion.AngleAxis(angleRange * randomRangeNorm, Vector3.forward) * LORBERIA.Math2D.Normalized(dir);
				m_effectDataList.Add(new EffectData(renderer, direction, pow * powCoef));

				var rigidBody= renderer.gameObject.GetComponent<Rigidbody2D>();
				if ( renderer.gameObject.GetComponent<Rigidbody2D>() == null	)
				{
					rigidBody= renderer.gameObject.AddComponent<Rigidbody2D>();
				}
				// Doubled gravity and non-kinematic bodies, so the pieces fall under physics after
				// the impact.
				rigidBody.gravityScale= 2.0f;
				rigidBody.isKinematic= false;
			}

			//タスク追加
			m_taskManager.RemoveAll();
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, new LORBERIA.TaskManager.Task(Task_Impact));
			m_taskManager.Add((int)TASK_TYPE.CHECK, new LORBERIA.TaskManager.Task(Task_CheckFinished));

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
		private bool Task_Impact(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// Applied once, because the task returns true. Example: with pow 1 and a factor of
			// 1.5, the force is direction times 600 and the torque is 300.
			float impactPower= 400.0f;
			float torquePower= 200.0f;
			foreach ( var obj in m_effectDataList	)
			{
				Rigidbody2D rigidBody= obj.renderer.gameObject.GetComponent<Rigidbody2D>();
				rigidBody.AddForce( obj.direction * (impactPower * obj.power));
				rigidBody.AddTorque( torquePower * obj.power);
			}
			return true;
		}

		private bool Task_CheckFinished(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			// With no engine instance yet, the check returns false and runs again later.
			if ( !BomGameEngine.GetInstance()	)
			{
				return false;
			}
			LORBERIA.LevelPlayer player= BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer();
			LORBERIA.SceneBlock sceneBlock= player.GetCurrentSceneBlock();
			if ( sceneBlock != null	)
			{
				Rect rectScene= sceneBlock.GetRect();
				for ( int i= 0; i < m_effectDataList.Count; ++i	)
				{
					EffectData eff= m_effectDataList[i];
					//下にシーン外に落ちたらオブジェクトを消す.
					if ( eff.renderer.gameObject.transform.position.y < rectScene.yMin - 3.0f	)
					{
						Destroy(eff.renderer.gameObject);
						m_effectDataList.Remove(eff);
						--i;
					}
				}
				if ( 0 < m_effectDataList.Count )
				{
					return false;
				}
			}
			
			// Reached when no pieces remain or there is no current scene block; either way the
			// target object is destroyed.
			m_taskManager.RemoveAll();

			Destroy(m_mainObject);
			return true;
		}
	}
}
