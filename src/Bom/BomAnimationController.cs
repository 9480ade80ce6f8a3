/*
 * Drives a sprite-based Animator in three ways. State changes go through a trigger or through
 * direct Play calls. Layer cross-fades run as a queued task that Update steps each frame.
 * LateUpdate swaps the sprites on child renderers for replacements looked up by a hash of the
 * sprite name. CreateChangeSprite and SetChangeSprite fill the replacement dictionary and refill
 * the renderer list through InitializeRenderer. The base class's state-changing methods take
 * lock(this) so they do not interleave with the Unity callbacks or the fade task, and m_isDirty
 * and m_isLock gate ChangeAnimation.
 */
using UnityEngine;
using LORBERIA;
using System.Collections.Generic;
using System.Linq;

namespace Bom
{
	public class BomAnimationController : LORBERIA.ObjectBase
	{
		//=========================================================================================
		// const, static
		//=========================================================================================

		//=========================================================================================
		// public
		//=========================================================================================
		
		//=========================================================================================
		// protected
		//=========================================================================================
		protected Animator m_animator;
		/// <summary>
		/// Starts true so the first ChangeAnimation call acts; a call that fires clears it until
		/// SetDirty or a subclass sets it again.
		/// </summary>
		protected bool m_isDirty = true;
		/// <summary>
		/// While true, ChangeAnimation returns without touching the animator; SetLock sets it.
		/// </summary>
		protected bool m_isLock = false;

		//=========================================================================================
		// private
		//=========================================================================================
		private int m_currentAnimationLayer = 0;
		/// <summary>
		/// Hashed once so each SetTrigger call passes an id instead of a string.
		/// </summary>
		private readonly int CHANGE_STATE_TRIGGER = Animator.StringToHash("ChangeStateTrigger");
		/// <summary>
		/// Holds the pending fade task; PlayFade adds to it and Update steps it.
		/// </summary>
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		/// <summary>
		/// Texture the current replacements were built from; CreateChangeSprite compares against it
		/// to reuse the set when called again with the same texture.
		/// </summary>
		private Texture2D m_spriteTexture;
		/// <summary>
		/// Replacement sprites keyed by the GetHashCode of the original sprite's name, the key
		/// LateUpdate uses for its lookups.
		/// </summary>
		private Dictionary<int, Sprite> m_spriteList = new Dictionary<int, Sprite>(50);
		/// <summary>
		/// Filled only by InitializeRenderer, so LateUpdate swaps nothing before CreateChangeSprite
		/// or SetChangeSprite has run.
		/// </summary>
		private List<SpriteRenderer> m_spriteRendererList = new List<SpriteRenderer>(3);

		/// <summary>
		/// Parameters of one layer fade, boxed into the task parameter by PlayFade and unboxed in
		/// Task_AnimChangeFade.
		/// </summary>
		private struct AnimationChangeInfo
		{
			public string name;
			public int preLayer;
			public int nextLayer;
			public float startNormalTime;
			public float fadeTime;

			public AnimationChangeInfo(string animName, int preLayerIndex, int nextLayerIndex, float start, float fade)
			{
				name = animName;
				preLayer = preLayerIndex;
				nextLayer = nextLayerIndex;
				startNormalTime = start;
				fadeTime = fade;
			}
		}
		
		//=========================================================================================
		// const, static
		//=========================================================================================
		private enum TASK_TYPE
		{
			ANIM_CHANGE_FADE = 0,

			/// <summary>
			/// Bounds the loop in Update, so any new task type must sit below it to be stepped.
			/// </summary>
			MAX_NUM = 1
		};
		
		/////////////////////////////////////////////////////////////////////////////////////////
		//=========================================================================================
		// public function (MonoBehavior)
		//=========================================================================================
		protected virtual void Awake()
		{
			// Without an Animator the component destroys itself, because most methods read
			// m_animator.
			m_animator = GetComponent<Animator>();
			if(m_animator == null)
			{
				Destroy(this);
				return;
			}
		}
    	
		protected virtual void Update()
		{
			lock(this)
			{
				// Steps each task category once per frame; with MAX_NUM at 1 that is only the
				// fade.
				for (int taskId = (int)TASK_TYPE.ANIM_CHANGE_FADE; taskId < (int)TASK_TYPE.MAX_NUM; taskId++)
				{
					m_taskManager.Execute(taskId, true);
				}
			}
		}
		
		protected virtual void LateUpdate()
		{
			lock(this)
			{
				// Runs after the Animator has written this frame's sprites, so replacements set
				// here override them every frame.
				if(m_spriteList == null || m_spriteList.Count <= 0) { return; }
				
				foreach (var renderer in m_spriteRendererList)
				{
					if (renderer == null || renderer.sprite == null)
					{
						continue;
					}

					Sprite replaceSprite = null;
					// A sprite whose name hash is not a key keeps the sprite the animator chose.
					bool isContain = m_spriteList.TryGetValue(renderer.sprite.name.GetHashCode(), out replaceSprite);
					if(isContain == false) { continue; }

					renderer.sprite = replaceSprite;
				}
			}
		}
		
		//=========================================================================================
		// public function
		//=========================================================================================
		public virtual void ChangeAnimation(bool useDirty = true)
		{
			lock(this)
			{
				// Locked or clean calls do nothing; the useDirty argument is not read here.
				if(m_isLock == true) { return; }
				if(m_isDirty == false) { return; }
				
				// A trigger stays set until a transition consumes it; clearing the flag stops
				// repeated calls from setting it again until the state is marked dirty.
				m_animator.SetTrigger(CHANGE_STATE_TRIGGER);
				m_isDirty = false;
			}
		}

		public void Play(string name, float timeRatio = 0.0f)
		{
			lock(this)
			{
				m_animator.Play(name, 0, timeRatio);
			}
			
		}
		
		// nameはPlayするアニメーション名
		// fadeTime 0-1
		public void PlayFade(string name, int nextLayer, float timeRatio = 0.0f, float fadeTime = 1.0f)
		{
			lock(this)
			{
				// Clears the fade category before adding the new fade.
				m_taskManager.RemoveCategory((int)TASK_TYPE.ANIM_CHANGE_FADE);
				m_taskManager.Add((int)TASK_TYPE.ANIM_CHANGE_FADE, Task_AnimChangeFade, new AnimationChangeInfo(name, m_currentAnimationLayer, nextLayer, timeRatio, fadeTime), false);
				// The current layer changes at once, not when the fade ends, so a second PlayFade
				// fades from the layer being faded in: 0 to 1, then 1 to 2, gives preLayer 1.
				m_currentAnimationLayer = nextLayer;
			}
		}
		
		public Dictionary<int, Sprite> CreateChangeSprite(Sprite[] baseSpriteList, Texture2D changeTexture)
		{
			lock(this)
			{
				// With no base sprites, nothing is changed.
				if(baseSpriteList == null || baseSpriteList.Length == 0) { return null; }
				
				if(m_spriteList == null) { m_spriteList = new Dictionary<int, Sprite>(); }

				// A null texture removes all replacements, so renderers keep whatever the animator
				// sets.
				if(changeTexture == null)
				{
					m_spriteList.Clear();
					m_spriteTexture = null;
					return null;
				}

				if(m_spriteTexture == changeTexture)
				{
					return m_spriteList;
				}

				// Clearing happens before loading, so a null load leaves no replacements and no
				// remembered texture.
				m_spriteList.Clear();
				m_spriteTexture = null;
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				
				Dictionary<int, Sprite> createdSpriteList = commonWork.SpriteContainer.LoadSprite(baseSpriteList, changeTexture);
				if(createdSpriteList == null) { return null; }

				m_spriteTexture = changeTexture;

				ClearCheckEvent clearEvent = commonWork.ClearCheckEvent;
				// In a practice battle the entries are copied into this component's own
				// dictionary; otherwise the returned object itself is kept, and later Clear calls
				// here empty that same object.
				if(clearEvent != null && clearEvent.IsPracticeBattle())
				{
					foreach(var pair in createdSpriteList)
					{
						m_spriteList.Add(pair.Key, pair.Value);
					}
				}
				else
				{
					m_spriteList = createdSpriteList;
				}

				InitializeRenderer();
				
				return m_spriteList;
			}
		}
		
		public void	SetChangeSprite(Dictionary<int, Sprite> spriteList)
		{
			lock(this)
			{
				// Null falls back to the base set loaded under this fixed name, then to an empty
				// dictionary; an empty set makes LateUpdate skip all swapping.
				if(spriteList == null)
				{
					CommonWork commonWork = BomGameEngine.GetCommonWork();
					if(commonWork != null)
					{
						spriteList = commonWork.SpriteContainer.LoadBaseSprite("pltxt_0000");
					}
				}

				if(spriteList == null)
				{
					spriteList = new Dictionary<int, Sprite>();
				}

				m_spriteList = spriteList;
				InitializeRenderer();
			}
		}

		public void	SetEnable(bool enable)
		{
			lock(this)
			{
				m_animator.enabled = enable;
			}
			
		}
		
		public void SetLock(bool flag)
		{
			lock(this)
			{
				m_isLock = flag;
			}
		}
		
		public void SetAnimationSpeed(float speed)
		{
			lock(this)
			{
				m_animator.speed = speed;
			}
		}


		public float GetAnimationSpeed()
		{
			return m_animator.speed;
		}
		
		/// <summary>
		/// Layer 0 only; for looping states the integer part counts completed loops.
		/// </summary>
		public float GetNormalizedTime()
		{
			return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		
		public bool GetAnimationParamBool(string name)
		{
			return m_animator.GetBool(name);
		}
		
		public bool GetAnimationParamBool(int id)
		{
			return m_animator.GetBool(id);
		}
		
		public int GetAnimationParamInteger(string name)
		{
			return m_animator.GetInteger(name);
		}
		
		public int GetAnimationParamInteger(int id)
		{
			return m_animator.GetInteger(id);
		}
		
		public float GetAnimationParamFloat(string name)
		{
			return m_animator.GetFloat(name);
		}
		
		public float GetAnimationParamFloat(int id)
		{
			return m_animator.GetFloat(id);
		}

		public bool	IsLock()
		{
			return m_isLock;
		}
		
		public bool IsAnimationFinished(bool lastAnimation = false)
		{
			lock(this)
			{
				if(m_animator == null)
				{
					return true;
				}

				// なぜかstandとかstandbackの時にNextにfullPathHash0が入る時があるためチェックしない
				if(lastAnimation)
				{
					// A pending transition on layer 0 counts as unfinished.
					AnimatorStateInfo nextInfo = m_animator.GetNextAnimatorStateInfo(0);
					if(nextInfo.fullPathHash != 0)
					{
						return false;
					}
				}
				
				AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
				// Looping states always count as finished; others finish once normalized time
				// reaches 1, so 0.98 is unfinished and 1.02 is finished.
				if(info.loop == true)
				{
					return true;
				}
				
				return info.normalizedTime >= 1;
			}
		}
		
		public bool IsAnimationName(string name)
		{
			lock(this)
			{
				AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
				// Checks only the current state on layer 0, so a transition target does not match.
				return info.IsName(name);
			}
		}
		
		public bool IsAnimationFadeChange()
		{
			lock(this)
			{
				return !m_taskManager.IsEmpty((int)TASK_TYPE.ANIM_CHANGE_FADE);
			}
		}

		//=========================================================================================
		// protected function
		//=========================================================================================
		protected void InitializeRenderer()
		{
			// Rebuilt from scratch; GetComponentsInChildren includes this object and by default
			// only active renderers, so ones added or activated later need another call.
			m_spriteRendererList.Clear();

			SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
			foreach (var renderer in spriteRenderers)
			{
				m_spriteRendererList.Add(renderer);
			}
		}

		protected void SetDirty()
		{
			m_isDirty = true;
		}

		// 角度を angleNum 当分割した角度にフィルタする
		protected float FilterAttackAngle(float angle, int angleNum)
		{
			// Truncates toward zero to two decimals, e.g. 37.456 becomes 37.45.
			float power = 100;
			angle = (int)(angle * power)/power;
			float halfDir = 180 * 0.5f;

			// Splits 90 degrees into angleNum steps; with angleNum 4 the centres fall every 22.5
			// degrees from -90 to 90, each catching ±11.25.
			float degreeAnimationThreshold = halfDir / angleNum;
			float halfDirAnimationThreshold = degreeAnimationThreshold / 2.0f;
			// The first matching bucket wins, so the boundary 11.25 maps to 0; 37.45 falls in
			// 33.75 to 56.25 and returns 45.
			for(int i = -angleNum; i <= angleNum; i++)
			{
				var centerDegree = i * degreeAnimationThreshold;
				var min = centerDegree - halfDirAnimationThreshold;
				var max = centerDegree + halfDirAnimationThreshold;
				if(min <= angle && angle <= max)
				{
					return centerDegree;
				}
			}

			// Beyond the outer buckets, e.g. 120 with angleNum 4, the result clamps to ±90 by
			// sign.
			if(angle < 0)
			{
				return -halfDir;
			}

			return halfDir;
		}
		
		//=========================================================================================
		// private function
		//=========================================================================================
		
		private void ClearLayerWeight()
		{
			lock(this)
			{
				int layerNum = m_animator.layerCount;
				// Zeroes every layer above 0 and gives the base layer full weight, so a fade
				// starts from a known state.
				for(int layerIndex = 1; layerIndex < layerNum; layerIndex++)
				{
					m_animator.SetLayerWeight(layerIndex, 0);
				}
				
				m_animator.SetLayerWeight(0, 1);
			}
		}
		
		private bool Task_AnimChangeFade(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
		{
			lock(this)
			{
				// Reports done without touching weights when there is nothing to fade.
				if(m_animator == null || tParam == null)
				{
					return true;
				}
				
				AnimationChangeInfo info = (AnimationChangeInfo)tParam;
								
				// First step only. If neither preLayer nor nextLayer is 0, layer 0 stays at weight
				// 1 alongside them for the whole fade.
				if(nExecNum == 1)
				{
					ClearLayerWeight();				
					m_animator.SetLayerWeight(info.preLayer, 1.0f);	
				}
				
				// Linear blend, e.g. fadeTime 0.5 and fExecSec 0.2 give rate 0.4, so preLayer gets
				// 0.6 and nextLayer gets 0.4.
				float rate = fExecSec / info.fadeTime;
				// Once the rate reaches 1, the weights snap to exactly 0 and 1 and true marks the
				// fade done; false means it continues.
				if(1 <= rate)
				{
					m_animator.SetLayerWeight(info.preLayer, 0);
					m_animator.SetLayerWeight(info.nextLayer, 1);
									
					return true;
				}
				
				m_animator.SetLayerWeight(info.preLayer, 1.0f - rate);
				m_animator.SetLayerWeight(info.nextLayer, rate);
								
				return false;
			}
		}
	}
}
