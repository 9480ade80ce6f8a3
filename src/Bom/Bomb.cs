/*
 * Controls one bomb on the map grid as a pooled Unity component whose behaviour is a chain of
 * tasks run by a per-bomb TaskManager. Static helpers lazily load bomb and explosion prefabs into
 * a shared table, reserve PrefabPool copies and spawn bombs on a cell. Update runs the INITIALIZE
 * category until it is empty, then, unless paused, the STATE and SHADOW categories. Calls such as
 * Kick, Grasb, Throw, FallOut and SetBombPosition clear STATE and queue new tasks, and those tasks
 * queue their successors until ExecuteExplosion spawns the effect and Task_WaitDeleteExplosion
 * returns the object to the pool. In network battles several outcomes are sent through
 * NetBattleManager instead of being applied locally.
 */
#region "Namespace using"
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;
#endregion

namespace Bom
{
	/////<summary>
	///爆弾処理を行うクラスです.
	/////</summary>
	public class Bomb : MapGameUnit
	{
		#region "Varibale"
		#region "Static Variable"
		#region "Public"
		/// <summary>
		/// Mutable static read only by Task_Explosion, where EXPLOSION_TIME + 1 seconds (3.5 with
		/// the default) is the point after which an explosion is applied locally instead of being
		/// sent over the network.
		/// </summary>
		public static float EXPLOSION_TIME	= 2.5f;							//!< 爆発処理の基準時間です.
		#endregion

		#region "Private"
		/// <summary>
		/// Each entry is a reference-type PrefabData whose prefab starts null and is filled on
		/// first use by CacheBomb or CreateBomb. The loaded prefab then stays on the shared entry
		/// for every later call. UNKNOWN and NORMAL name the same prefab but are separate entries,
		/// so each loads it on its own. A type missing from the table makes the indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<BomType.BOMB_TYPE, PrefabData> s_prefabList = new Dictionary<BomType.BOMB_TYPE, PrefabData>() {
																										{ BomType.BOMB_TYPE.UNKNOWN,	new PrefabData("Bomb01_Regular",	null) },
																										{ BomType.BOMB_TYPE.NORMAL,		new PrefabData("Bomb01_Regular",	null) },
																										{ BomType.BOMB_TYPE.PENETRATE,	new PrefabData("Bomb01_Penetrate",	null) },
																										};
		#endregion
		#endregion
	
		#region "Public"
		/// <summary>
		/// Chooses the explosion prefab through LoadExplosionResource during initialization and on
		/// the retry in ExecuteExplosion.
		/// </summary>
		protected BomType.BOMB_TYPE			m_bombType		= BomType.BOMB_TYPE.UNKNOWN;		//!< 爆弾の種類です.
		#endregion

		#region "Private"
		#region "Member Data"
		private Animator					m_animator;											//!< 爆弾のアニメーターです.
		private bool						m_isExplosion;										//!< 爆発しているかどうかです.
		private bool						m_isFireRaderEnable;								//!< 爆発間隔を見るレーダーを描画するかどうかです.
		private bool						m_isGhost;											//!< 幽霊状態かどうかです.
		/// <summary>
		/// Seconds counted toward the blast. Task_ExplosionWait adds the time between its runs, and
		/// Task_Kick adds fExecSec. Task_Grasb and Task_Throw reset it to 0, so a held or flying
		/// bomb does not count down. ResetPow, GetExplosionTimeLimit and the kick tasks read it.
		/// </summary>
		private float						m_timeCount;										//!< 爆発までの経過時間です.
		/// <summary>
		/// Loaded once in Task_Initialize and shown only while Task_ThrowShadow runs.
		/// </summary>
		private UnitEffect					m_shadow;											//!< 爆弾の影です.
		[SerializeField]
		private Param						m_param			= new Param();						//!< 爆弾の情報です.
		[SerializeField]
		private Sound						m_soundParam	= new Sound();						//!< 爆弾の音情報です.
		#endregion

		/// <summary>
		/// Holds the INITIALIZE, STATE and SHADOW task categories that together make up the bomb's
		/// state machine; the constructor numbers are passed through unchanged.
		/// </summary>
		TaskManager							m_taskManager	= new TaskManager(10, 50, 1000);	//!< 爆弾の状態を管理するタスクマネージャです.
		private ResourceData				m_resourceData	= new ResourceData();				//!< 爆弾のリソース情報です.
		/// <summary>
		/// Pending kick override written by ChangeKickDir. Task_Kick uses it at the next cell
		/// boundary in place of the derived parameters. A default (IsEmpty) value means no
		/// override.
		/// </summary>
		private KickParam					m_changeKickParam	= new KickParam();				//!< 蹴る方向を変更する際の情報です.
		/// <summary>
		/// ResetGameUnit replaces this with a default NetInfo whose list is null, so the kick list
		/// exists only after SetNetInfo supplies one built with the parameterized constructor.
		/// </summary>
		private NetInfo						m_netInfo		= new NetInfo();					//!< ネットワーク情報です.
		#endregion
		#endregion

		#region "User Variable"
		#region "Public"
		public struct Param
		{
			public int			pow;			//!< 爆弾の威力です.
			public float		timeMax;		//!< 爆発までのタイマーのカウントです.
			public int			damage;			//!< 爆弾の攻撃力です.

			/// <summary>
			/// Only this constructor sets damage to 1. new Param(), as used in ResetGameUnit,
			/// leaves pow, timeMax and damage all at 0.
			/// </summary>
			public Param(int a_pow, float a_timeMax)
			{
				pow			= a_pow;
				timeMax		= a_timeMax;
				damage		= 1;
			}
		}

		public struct ThrowParam
		{
			public MapCell.Position	targetCellPos;		//!< 着地するマス座標です.
			public float			speed;				//!< 投げる速度です.
			public int				popNum;				//!< 跳ねる回数です.
			public float			throwPow;			//!< 投げる威力です.
			public Vector2			dir;				//!< 投げる方向です.

			/// <summary>
			/// Defaults give a 0.25 second hop, an arc strength of 0.5 and 10 landings before a
			/// bomb that cannot settle is destroyed.
			/// </summary>
			public ThrowParam(MapCell.Position throwTargetCellPos, Vector2 throwDir)
			{
				targetCellPos = throwTargetCellPos;
				dir = throwDir;
				popNum		= 10;
				speed		= 0.25f;
				throwPow	= 0.5f;
			}
		}

		public struct KickParam
		{
			public Bomb		bomb;		//!< 蹴る爆弾です.
			public int		pow;		//!< 蹴る強さです.
			public float	speed;		//!< 蹴る速度です.
			public Vector3	dir;		//!< 蹴る方向です.

			/// <summary>
			/// Default pow 100 and speed 1 give Task_Kick a step time of speed / pow = 0.01 seconds
			/// per cell.
			/// </summary>
			public KickParam(Bomb kickBomb, Vector3 kickDir)
			{
				bomb	= kickBomb;
				dir		= kickDir;
				pow		= 100;
				speed	= 1f;
			}

			/// <summary>
			/// Any of a zero strength, zero speed or zero direction counts as empty, so a
			/// default-constructed KickParam always reports empty. Task_Kick relies on this to
			/// detect a missing direction change.
			/// </summary>
			public bool IsEmpty()
			{
				if(pow == 0 || speed == 0f || dir == Vector3.zero)
				{
					return true;
				}
				return false;
			}
		}

		public struct NetInfo
		{
			public Garvetra.Bom.Net.Battle.Bomb	bombInfo;			//!< 通信用の爆弾情報です.
			public List<MapCell.Position>		kickMovePosList;	//!< 蹴られて移動したマス座標のリストです.

			public NetInfo(Garvetra.Bom.Net.Battle.Bomb bomb)
			{
				bombInfo		= bomb;
				kickMovePosList	= new List<MapCell.Position>();
			}

			/// <summary>
			/// Tolerates the null list left by a default NetInfo. Because the list is a reference,
			/// clearing it through a copied struct also clears the list held in m_netInfo.
			/// </summary>
			public void ClearKickMovePosList()
			{
				if(kickMovePosList == null)
				{
					return;
				}
				kickMovePosList.Clear();
			}
		}
		#endregion

		#region "Private"
		[System.Serializable]
		public class Sound
		{
			[SoundSelector.LabelAttribute]
			public string explosion	= USnd.USndDefine.LabelString.SE_BOMB_EXP_01;	//!< 爆発時の音です.
			[SoundSelector.LabelAttribute]
			public string set		= USnd.USndDefine.LabelString.SE_BOMB_PUT_01;	//!< 敷いた際の音です.
		}

		private class PrefabData
		{
			public string		name;
			public GameObject	prefab;
			public PrefabData(string prefabName, GameObject obj)
			{
				name	= prefabName;
				prefab	= obj;
			}
		}

		private struct ResourceData
		{
			public GameObject	explosionEffect;	//!< 爆発エフェクトのプレハブです.
		}

		/// <summary>
		/// Categories used as TaskManager indices: Update runs INITIALIZE by itself first, then
		/// every index from STATE up to MAX_NUM - 1. A category added before MAX_NUM is picked up
		/// automatically.
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			STATE,

			SHADOW,

			MAX_NUM
		}
		#endregion
		#endregion

		#region "Static Method"
		#region "Public"
		/// <summary>
		/// Loads the bomb prefab if needed, lets its Bomb component preload data, and reserves num
		/// pooled copies of the bomb and of its explosion prefabs. If the bomb prefab cannot be
		/// loaded, nothing is reserved.
		/// </summary>
		public static void CacheBomb(BomType.BOMB_TYPE type, int num)
		{
			PrefabData prefabData = s_prefabList[type];
			if(prefabData.prefab == null)
			{
				ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
				prefabData.prefab = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath(prefabData.name), null) as GameObject;
				if(prefabData.prefab == null)
				{
					return;
				}
			}

			Bomb bomb = prefabData.prefab.GetComponent<Bomb>();
			if(bomb != null)
			{
				bomb.LoadCacheData();
			}

			PrefabPool.ReserveAsync(prefabData.prefab, num);
			ExplosionEffect.CacheExplosion(type, num);
			CacheExplosion(type, num);
		}

		/// <summary>
		/// The explosion prefab is reserved only when GetExplosionPrefab returns one.
		/// </summary>
		public static void CacheExplosion(BomType.BOMB_TYPE type, int num)
		{
			GameObject effectObj = GetExplosionPrefab(type);
			if(effectObj != null)
			{
				PrefabPool.ReserveAsync(effectObj, num);
			}
		}

		/// <summary>
		/// Loads from the effect bundle on every call with no caching here. PENETRATE gets its own
		/// explosion prefab, and NORMAL and every other type fall back to the normal one.
		/// </summary>
		public static GameObject GetExplosionPrefab(BomType.BOMB_TYPE type)
		{
			GameObject retObj = null;
			ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
			switch(type)
			{
				default:
				{
					retObj = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("ExplosionNormal"), null) as GameObject;
				}break;

				case BomType.BOMB_TYPE.NORMAL:
				{
					retObj = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("ExplosionNormal"), null) as GameObject;
				}break;

				case BomType.BOMB_TYPE.PENETRATE:
				{
					retObj = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("ExplosionPenetrate"), null) as GameObject;
				}break;
			}
			return retObj;
		}

		public static string GetBombPrefabName(BomType.BOMB_TYPE type)
		{
			PrefabData prefabData = s_prefabList[type];
			if(prefabData == null)
			{
				return string.Empty;
			}
			return prefabData.name;
		}

		/// <summary>
		/// Uses the same lazy prefab load as CacheBomb and places the instance through the owner's
		/// InstantiateCell. Returns null when loading, instantiation or the Bomb component lookup
		/// fails, so callers must check the result.
		/// </summary>
		public static Bomb CreateBomb(GameUnit owner, BomType.BOMB_TYPE type, MapCell.Position cellPos)
		{
			PrefabData prefabData = s_prefabList[type];
			if(prefabData.prefab == null)
			{
				ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
				prefabData.prefab = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath(prefabData.name), null) as GameObject;
				if(prefabData.prefab == null)
				{
					return null;
				}
			}

			GameObject bombObj = owner.InstantiateCell(prefabData.prefab, cellPos);
			if(bombObj == null)
			{
				return null;
			}

			Bomb bomb = bombObj.GetComponent<Bomb>();
			if(bomb == null)
			{
				return null;
			}
			return bomb;
		}
		#endregion
		#endregion

		#region "Method"
		#region "Public"
		public Bomb()
		{
		}

		/////<summary>
		///!< BaseClassGameUnitにて使われる関数です.
		/////</summary>
		protected override void Update()
		{
			// Every public entry point and task locks the same instance. Because C# monitors are
			// re-entrant, nested calls such as Task_Explosion into Explosion into ExecuteExplosion
			// do not block themselves.
			lock(this)
			{
				base.Update();

				// Gameplay categories are held back until Task_Initialize reports it is finished,
				// which empties INITIALIZE. Until then a bomb spawned before the map exists does
				// nothing.
				if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
				{
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE, true);
				}
				else
				{
					// Pause is checked only after initialization, so setup can finish while the
					// game is paused.
					if(IsPause())
					{
						return;
					}

					for(int i = (int)TASK_TYPE.STATE, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
					{
						m_taskManager.Execute(i, true);
					}
				}
			}
		}


		/////<summary>
		///!< クラスの初期化をする関数.
		/////</summary>
		public override void InitGameUnit()
		{
			lock(this)
			{
				base.InitGameUnit();

				// The guard keeps repeated InitGameUnit calls from stacking a second initialize
				// task.
				if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
				{
					m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize), null, false);
				}
			}
		}


		/////<summary>
		///!< ゲームユニットが持つパラメータを消去する関数です.
		/////</summary>
		public override void ResetGameUnit()
		{
			// Restores the pooled object to a fresh state before reuse. All tasks are removed, so
			// a reused bomb stays idle until Execute or SetBombPosition queues new ones. Note that
			// m_param becomes the zeroed default, so pow and timeMax must be set again.
			lock(this)
			{
				base.ResetGameUnit();

				SystemEffect.EndEffectAll(gameObject);
				m_taskManager.RemoveAll();
				m_isExplosion 		= false;
				m_isFireRaderEnable	= false;
				m_isGhost			= false;
				m_timeCount			= 0;
				m_param				= new Param();
				m_changeKickParam	= new KickParam();

				SetGraphicsColor(Color.white);
				if(m_animator != null)
				{
					m_animator.speed = 1.0f;
				}

				m_netInfo = new NetInfo();

				SetGraphicsEnable(true);
				SetGraphicsAlpha(1.0f);

				SetShadowEnable(false);

				m_taskManager.RemoveAll();
			}
		}
		
		
		/////<summary>
		///!< ゲームユニットが持つゲームオブジェクトを削除する関数です.
		/////</summary>
		public override void DestroyUnitGameObject()
		{
			lock(this)
			{
				// Returns the object to PrefabPool instead of destroying it, so ResetGameUnit is
				// what clears the state carried over to the next use.
				PrefabPool.DestroyReuse(gameObject);
			}
		}
		
		
		/////<summary>
		///!< ゲームユニットの情報を構築する関数です.
		/////</summary>
		/////<param name="type">ゲームユニットの種類です.</param>
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			if(type == BomType.UNIT_TYPE.UNKNOWN)
			{
				// A bomb built without a type is registered as BOMB.
				type = BomType.UNIT_TYPE.BOMB;
			}
			base.Construct(type);			
		}
		
		
		/////<summary>
		///!< ポーズ状態にするかどうかを設定する関数です.
		/////</summary>
		/////<param name="enable">ポーズ状態.</param>
		public override void SetPause(bool enable)
		{
			lock(this)
			{
				base.SetPause(enable);
				m_taskManager.PauseAll(enable);
				if(m_animator != null)
				{
					// The animator speed follows the pause because the Animator runs apart from
					// TaskManager pausing.
					m_animator.speed = enable ? 0.0f : 1.0f;
				}
			}
		}


		/////<summary>
		///!< 爆発間隔を見るレーダーを描画するかどうかを設定する関数です.
		/////</summary>
		/////<param name="enable">レーダーを描画するかどうか.</param>
		public void SetFireRadarEnable(bool enable)
		{
			m_isFireRaderEnable = enable;
		}


		/////<summary>
		///!< 爆弾に威力を再設定します.
		/////</summary>
		/////<param name="pow">威力です.</param>
		public void ResetPow(int pow)
		{
			lock(this)
			{
				if(IsExplosion())
				{
					return;
				}
			
				// A power of 0 becomes 1. Negative values are kept here, and ExecuteExplosion
				// later clamps them to at least 1.
				if(pow == 0)
				{
					pow = 1;
				}
			
				m_param.pow = pow;
				// Rebuilds the pending wait with the time left. For example, timeMax 2.5 with
				// m_timeCount 1.0 re-adds Task_ExplosionWait with a 1.5 second limit. The
				// explosion task is swapped only if one exists, so it carries the new pow.
				if(IsExplosionWait() || IsExplosionWarning())
				{
					float timerFramCount = m_param.timeMax - m_timeCount;
					if(0.0f < timerFramCount)
					{
						TaskManager.ID taskId = m_taskManager.GetTaskId((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait), 0);
						if(taskId != null)
						{
							m_taskManager.Remove(taskId);
						}

						m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait), timerFramCount);
					}

					TaskManager.ID explosionTaskId = m_taskManager.GetTaskId((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), 0);
					if(explosionTaskId != null)
					{
						m_taskManager.Remove(explosionTaskId);
						m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
					}
				}
			}
		}

		/////<summary>
		///!< ネットワーク情報を更新する関数です.
		/////</summary>
		/////<param name="info">ネットワーク情報です.</param>
		public void SetNetInfo(NetInfo info)
		{
			lock(this)
			{
				m_netInfo = info;
			}
		}
		
		
		/////<summary>
		///!< 爆弾の蹴る状態を変更する関数です.
		/////</summary>
		/////<param name="dir">蹴る方向です.</param>
		public void ChangeKickDir(Vector3 dir)
		{
			lock(this)
			{
				// Changes direction only while a kick is in progress. The running kick's
				// parameters are copied with the new direction and kept until Task_Kick finishes
				// its current cell step.
				TaskManager.ID taskId = m_taskManager.GetTaskId((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Kick), 0);
				if(taskId == null)
				{
					return;
				}
			
				object taskParam = m_taskManager.GetParam(taskId);
				if(taskParam == null)
				{
					return;
				}

				KickParam kickParam = (KickParam)taskParam;
				m_changeKickParam 	= kickParam;
				m_changeKickParam.dir = dir;
			}
		}


		/////<summary>
		///!< 爆弾を動作させる関数です.
		/////</summary>
		/////<param name="param">爆弾のパラメータです.</param>
		public void Execute(Param param)
		{
			lock(this)
			{
				PlayDefaultAnimation();
				m_param = param;
				m_taskManager.PauseAll(false);

				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait));
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
			}
		}

		/////<summary>
		///!< 爆弾の動作を終了させる関数です.
		/////</summary>
		public void RemoveExecute()
		{
			lock(this)
			{
				// Once the bomb has exploded, its remaining tasks, such as the pending pool
				// return, are left in place.
				if(m_isExplosion)
				{
					return;
				}
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
			}
		}
		
		
		/////<summary>
		///!< 爆弾を落とす状態にする関数です.
		/////</summary>
		public void FallOut()
		{
			lock(this)
			{
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);

				// Task_Fall shrinks the bomb to nothing over this many seconds and then removes
				// it.
				float fallTime = 0.5f;
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Fall), fallTime);
			}
		}


		/////<summary>
		///!< 爆弾を掴む状態にする関数です.
		/////</summary>
		/////<return>掴むことができたかどうか.</return>
		public bool Grasb()
		{
			lock(this)
			{
				if(!IsAlive() || IsThrow() || IsGhost() || m_isExplosion)
				{
					return false;
				}
				
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				commonWork.Map.RemoveElementAll(this);
				
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Grasb));
				return true;
			}
		}


		/////<summary>
		///!< 爆弾を投げる状態にする関数です.
		/////</summary>
		/////<param name="param">爆弾を投げるパラメータです.</param>
		public bool Throw(ThrowParam param)
		{
			lock(this)
			{
				// A throw is only accepted from the held state, so Grasb must succeed first.
				if(m_isExplosion
				 || !m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Grasb)))
				{
					return false;
				}
				
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				commonWork.Map.RemoveElementAll(this);
				
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Throw), param);
				
				return true;
			}
		}


		/////<summary>
		///!< 爆弾を蹴る状態にする関数です.
		/////</summary>
		/////<param name="param">爆弾を蹴るパラメータです.</param>
		public bool Kick(KickParam param)
		{
			lock(this)
			{
				// A ghost bomb, or one whose fuse is not running, first gets a new fuse from
				// Execute. If the kick then goes ahead, those tasks are cleared again. If the kick
				// is refused, the fuse keeps running.
				if(IsGhost() || !m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait)))
				{
					Execute(m_param);
				}
				
				MapCell kickMapCell = BomGameEngine.GetCommonWork().Map.GetCell(GetCellPosition() + param.dir);
				// The kick starts only when the adjacent cell in the kick direction exists and is
				// passable or holds a FallBlock. Otherwise false is returned and the bomb stays
				// put.
				bool kickMoveEnable = kickMapCell != null && (kickMapCell.IsMoveStatus() || kickMapCell.IsUnit<FallBlock>());
				if(kickMoveEnable == false)
				{
					return false;
				}
				
				// Drops any direction change left over from an earlier kick so it cannot steer
				// this one.
				m_changeKickParam = new KickParam();
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Kick), param);
				
				return true;
			}
		}
		
		
		/////<summary>
		///!< 爆弾の位置を設定する関数です.
		/////</summary>
		/////<param name="cellPos">マス座標です.</param>
		public void SetBombPosition(MapCell.Position cellPos, bool resetBombTimer = true)
		{
			lock(this)
			{
				if(m_isExplosion)
				{
					return;
				}
			
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
				
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_SetBombPosition), cellPos);
				// With resetBombTimer the fuse restarts at the full timeMax. Without it, the wait
				// uses timeMax - m_timeCount; for example 2.5 - 0.8 gives 1.7 seconds. The
				// explosion task always follows with the current pow.
				if(resetBombTimer)
				{
					m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait));
				}
				else
				{
					m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait), GetExplosionTimeLimit());
				}
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
			}
		}
		
		
		/////<summary>
		///!< 爆弾を爆発させる関数です.
		/////</summary>
		/////<param name="pow">爆弾の威力.</param>
		/////<param name="isSend">爆弾を起動させることを通知するかどうか.</param>
		public virtual void Explosion(int pow, bool isSend = true)
		{
			lock(this)
			{
				// Subclasses can override Explosion to spawn a different ExplosionEffect type
				// through ExecuteExplosion.
				ExecuteExplosion<NormalExplosionEffect>(pow, isSend);
			}
		}


		/////<summary>
		///!< 爆弾が警告を促す爆発をする関数です.
		/////</summary>
		/////<param name="pow">爆弾の威力.</param>
		public virtual void WarningExplosion(int pow)
		{
			lock(this)
			{
				if(IsExplosion())
				{
					return;
				}
				// Replaces whatever the bomb was doing with a 0.5 second red flash that ends in a
				// real explosion.
				m_taskManager.RemoveCategory((int)TASK_TYPE.STATE);
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_WarningExplosion), pow);
			}
		}
		
		
		/////<summary>
		///!< 爆弾情報を設定する関数です.
		/////</summary>
		/////<param name="param">爆弾の情報です.</param>
		public void SetParam(Param param)
		{
			lock(this)
			{
				m_param = param;
			}
		}


		/////<summary>
		///!< 爆弾情報を返す関数です.
		/////</summary>
		/////<return>爆弾情報情報.</return>
		public Param GetParam()
		{
			lock(this)
			{
				return m_param;
			}
		}
		
		
		/////<summary>
		///!< 今現在の爆弾が蹴られている情報を取得する関数です.
		/////</summary>
		/////<return>爆弾が蹴られている情報.</return>
		public KickParam GetNowKickParam()
		{
			lock(this)
			{
				TaskManager.ID taskId = m_taskManager.GetTaskId((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Kick), 0);
				if(taskId == null)
				{
					return new KickParam();
				}
				
				object taskParam = m_taskManager.GetParam(taskId);
				if(taskParam == null || !(taskParam is KickParam))
				{
					return new KickParam();
				}
				
				KickParam kickParam = (KickParam)taskParam;
				return kickParam;
			}
		}
		
		
		/////<summary>
		///!< 爆弾が爆発までどのぐらい時間が経過しているかを返す関数です.
		/////</summary>
		/////<return>爆発までどのぐらい時間が経過しているか.</return>
		public float GetBombTimeCount()
		{
			return m_timeCount;
		}
		
		
		/////<summary>
		///!< 爆弾が爆発するまでの時間を返す関数です.
		/////</summary>
		/////<return>爆発するまでの時間.</return>
		public float GetExplosionTimeLimit()
		{
			return m_param.timeMax - m_timeCount;
		}
		
		
		/////<summary>
		///!< ネットワーク情報を返す関数です.
		/////</summary>
		/////<return>ネットワーク情報.</return>
		public NetInfo GetNetInfo()
		{
			return m_netInfo;
		}


		/////<summary>
		///!< 幽霊状態にするかどうかを設定する関数です.
		/////</summary>
		/////<param name="enable">幽霊状態にするかどうか.</param>
		public void SetGhost(bool enable)
		{
			m_isGhost = enable;

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if(enable)
			{
				commonWork.Map.RemoveElement(this);
				SetGraphicsAlpha(0.7f);
				PlayDefaultAnimation();
			}
			else
			{
				commonWork.Map.AddElement(this);
				SetGraphicsAlpha(1.0f);
			}
		}
		
		
		/////<summary>
		///!< 幽霊状態なのかを返す関数です.
		/////</summary>
		/////<return>幽霊状態か.</return>
		public bool IsGhost()
		{
			return m_isGhost;
		}


		/////<summary>
		///!< 爆発しているかを返す関数です.
		/////</summary>
		/////<return>爆発しているか.</return>
		public bool IsExplosion()
		{
			return m_isExplosion;
		}
		

		/////<summary>
		///!< 爆発を待っている最中かを返す関数です.
		/////</summary>
		/////<return>爆発を待っている最中か.</return>
		public bool IsExplosionWait()
		{
			return m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait));
		}
		
		
		/////<summary>
		///!< 警告を促す爆発の状態かを返す関数です.
		/////</summary>
		/////<return>警告を促す爆発の状態か.</return>
		public bool IsExplosionWarning()
		{
			return m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_WarningExplosion));
		}
		
		
		/////<summary>
		///!< 蹴られている状態かを返す関数です.
		/////</summary>
		/////<return>蹴られている状態か.</return>
		public bool IsKick()
		{
			// Also true while Task_KickFix is waiting to restart the fuse after the bomb has
			// stopped.
			return m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Kick)) || m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_KickFix));
		}
		
		
		/////<summary>
		///!< 投げられている状態かを返す関数です.
		/////</summary>
		/////<return>投げられている状態か.</return>
		public bool IsThrow()
		{
			// Held (Task_Grasb) counts as thrown, as does the landing step Task_ThrowFix.
			return m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Grasb)) || m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Throw)) || m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ThrowFix));
		}
		
		
		/////<summary>
		///!< 爆発間隔を見るレーダーを描画するかどうかを返す関数です.
		/////</summary>
		/////<return>爆発間隔を見るレーダーを描画するかどうかです.</return>
		public bool IsFireRadarEnable()
		{
			return m_isFireRaderEnable;
		}
		
		
		/////<summary>
		///!< 落ちているかを返す関数です.
		/////</summary>
		/////<return>落ちているかどうか.</return>
		public bool IsFall()
		{
			return m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Fall));
		}
		#endregion

		#region "Private"
		/////<summary>
		///!< 爆弾のデフォルトのアニメーションをさせる関数です.
		/////</summary>
		protected void PlayDefaultAnimation()
		{
			if(m_animator != null)
			{
				m_animator.Play("Wait");
			}
		}
		
		
		/////<summary>
		///!< 爆弾の表示用のアニメーションをさせる関数です.
		/////</summary>
		protected void PlayPoseAnimation()
		{
			if(m_animator != null)
			{
				m_animator.Play("Pose");
			}
		}


		/////<summary>
		///!< 爆発をする関数です.
		/////</summary>
		/////<param name="pow">威力です.</param>
		/////<param name="isSend">ネットワーク通信で爆発した旨を送信するかどうか.</param>
		protected void ExecuteExplosion<T>(int pow, bool isSend = true)where T : ExplosionEffect
		{
			lock(this)
			{
				CommonWork commonWork = BomGameEngine.GetCommonWork();

				NetBattleManager net = BomGameEngine.GetInstance().GetNetBattleManager();
				
				if(isSend 
				 && net != null 
				 && net.IsNetworkBattle())
				{
					net.SendExplosion(this);
				}
				else
				{
					if(pow < 1)
					{
						pow = 1;
					}
					
					if(m_isExplosion)
					{
						return;
					}

					if(m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_WaitDeleteExplosion)))
					{
						return;
					}
					
					// The flag is set before the effect is spawned, so the failure paths below
					// that return the object to the pool still block any further explosion until
					// ResetGameUnit.
					m_isExplosion = true;
				
					GameObject effect = InstantiateCell(m_resourceData.explosionEffect, GetCellPosition());
					if(effect == null)
					{
						LoadExplosionResource(m_bombType);
						effect = InstantiateCell(m_resourceData.explosionEffect, GetCellPosition());
						if(effect == null)
						{
							DestroyUnitGameObject();
							return;
						}
					}

					T explosionEffect = effect.GetComponent<T>();
					if(explosionEffect == null)
					{
						GameObject.Destroy(effect.gameObject);
						DestroyUnitGameObject();
						return;
					}
					explosionEffect.transform.position = GetCorePosition();

					explosionEffect.SetOwner(GetOwner());
					explosionEffect.Execute(pow, m_param.damage);
					SetGraphicsEnable(false);
					// Removing every category also stops any shadow task, leaving only the
					// pool-return task added below.
					m_taskManager.RemoveAll();
					
					// The 100 vibration is skipped when the local player is missing or dead.
					if(commonWork.Player != null && !commonWork.Player.IsDead())
					{
						GetUtility.Vibrate(100);
					}
					BomGameEngine.GetInstance().GetSoundEngine().Play(m_soundParam.explosion);
					m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_WaitDeleteExplosion));
				}
			}
		}
		
		
		/////<summary>
		///!< 爆発のリソースを読み込みする関数です.
		/////</summary>
		/////<param name="type">爆弾の種類です.</param>
		protected void LoadExplosionResource(BomType.BOMB_TYPE type)
		{
			m_resourceData.explosionEffect = GetExplosionPrefab(type);
		}

		#endregion

		#region "Private"
		/////<summary>
		///!< 影を設定する関数です.
		/////</summary>
		/////<param name="enable">影を有効にするか.</param>
		private void SetShadowEnable(bool enable)
		{
			// Does nothing before the shadow is loaded. When shown, the shadow's Z is placed 1.0
			// above the bomb graphic's Z, and hiding it resets Z to 0.
			if(m_shadow == null)
			{
				return;
			}

			m_shadow.SetGraphicsEnable(enable);

			GameObject graphicsOBJ = GetUnitGraphics2DObject();
			if(graphicsOBJ != null)
			{
				if(enable)
				{
					m_shadow.SetPositionZ(graphicsOBJ.transform.position.z + 1.0f);
				}
				else
				{
					m_shadow.SetPositionZ(0.0f);
				}
			}
		}
		
		
		
		/////<summary>
		///!< クラスを初期化するタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// Returning true marks initialization finished for the task manager, and returning
				// false retries on the next Update. The map check therefore keeps the bomb waiting
				// until CommonWork and its Map exist.
				if(IsInitialized())
				{
					return true;
				}

				if(m_isExplosion)
				{
					return true;
				}

				CommonWork commonWork = BomGameEngine.GetCommonWork();
				if(commonWork == null || commonWork.Map == null)
				{
					return false;
				}

				m_isExplosion	= false;


				GameObject graphicsOBJ = GetUnitGraphics2DObject();
				if(graphicsOBJ != null)
				{
					m_animator = graphicsOBJ.GetComponent<Animator>();
				}
				
				if(m_animator != null)
				{
					PlayPoseAnimation();
				}
				SetGraphicsEnable(true);

				LoadExplosionResource(m_bombType);

				if(m_shadow == null)
				{
					m_shadow = LoadShadow(null);
				}
				SetShadowEnable(false);
				
				// The placing sound is skipped for ghost bombs.
				if(IsGhost() == false)
				{
					BomGameEngine.GetInstance().GetSoundEngine().Play(m_soundParam.set);
				}

				InitializeFinished();
				return true;
			}
		}


		/////<summary>
		///!< 爆弾のマス座標位置を再設定するタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_SetBombPosition(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				if(tParam == null)
				{
					return true;
				}
				MapCell.Position cellPos = (MapCell.Position)tParam;

				CommonWork commonWork = BomGameEngine.GetCommonWork();
				Vector2 pos = commonWork.Map.GetCellCenterWorldPos(cellPos);
				SetCorePosition(pos);

				// Registrations are cleared only when the target differs from the current cell, so
				// repositioning onto the same cell keeps the existing entry before AddElement.
				if(cellPos != GetCellPosition())
				{
					commonWork.Map.RemoveElementAll(this);
				}
				commonWork.Map.AddElement(this);
				GetNetInfo().ClearKickMovePosList();
				return true;
			}
		}
		
		
		/////<summary>
		///!< 爆弾が爆発するまでのタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_ExplosionWait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				if(m_isExplosion)
				{
					return true;
				}

				// A float task parameter replaces timeMax as the limit; ResetPow, SetBombPosition
				// and Task_KickFix use it to run only the time left.
				float limit = m_param.timeMax;
				if(tParam is float)
				{
					limit = (float)tParam;
				}

				if(nExecNum == 1 && m_animator != null)
				{
					m_animator.Play("Wait");
					m_animator.speed = 1.0f;
				}
				// The local data holds fExecSec from the previous run, so the difference is the
				// time since that run. The first run adds 0, and the sum accumulates in
				// m_timeCount.
				float elapsedTime = 0.0f;
				object localData = m_taskManager.GetLocalData(tThis);
				if(localData != null)
				{
					elapsedTime = fExecSec - (float)localData;
				}

				m_taskManager.SetLocalData(tThis, fExecSec);

				m_timeCount += elapsedTime;

				
				// The wait animation plays 5 times faster in the last 0.5 seconds. For example,
				// with limit 2.5 it speeds up once fExecSec passes 2.0, and the task ends at 2.5.
				if(limit - 0.5f < fExecSec && m_animator != null)
				{
					m_animator.speed = 5.0f;
				}
				
				if(fExecSec < limit)
				{
					return false;
				}

				return true;
			}
		}
		
		
		/////<summary>
		///!< 爆発をするタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Explosion(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// A bomb that is exploding or being held or thrown lets this task finish without
				// detonating.
				if(m_isExplosion || IsThrow())
				{
					return true;
				}
				
				int pow = 1;
				if(tParam != null)
				{
					pow = (int)tParam;
				}
				
				// Before 3.5 seconds (EXPLOSION_TIME + 1) have passed, a network battle only sends
				// a request. Because the task returns false, it runs again each update until
				// m_isExplosion is set. After that point the explosion is applied locally without
				// sending.
				if(EXPLOSION_TIME + 1.0f < fExecSec)
				{
					Explosion(pow, false);
					return false;
				}

				Explosion(pow, true);
				return false;
			}
		}


		/////<summary>
		///!< 爆弾を掴んだ際のタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Grasb(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// Holding keeps the timer at 0 on every run. The task never finishes by itself and
				// is replaced by Throw or another state change.
				m_timeCount = 0.0f;
				
				if(nExecNum == 1)
				{
					if(m_isExplosion)
					{
						return true;
					}
					CommonWork commonWork = BomGameEngine.GetCommonWork();
					commonWork.Map.RemoveElementAll(this);
					
					if(m_animator != null)
					{
						m_animator.speed = 1.0f;
					}
					// Z of -50 is also used while flying; landing in Task_Throw sets it back to 0.
					SetPositionZ(-50.0f);
				}
				
				return false;
			}
		}
		
		
		/////<summary>
		///!< 爆弾を投げた際のタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Throw(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// Each hop resets the timer, so the fuse restarts from timeMax only through
				// Task_ThrowFix once the bomb settles.
				m_timeCount	= 0.0f;

				if(tParam == null)
				{
					return true;
				}
				
				ThrowParam throwParam	= (ThrowParam)tParam;
				CommonWork commonWork	= BomGameEngine.GetCommonWork();
				Map map					= commonWork.Map;
				if(nExecNum == 1)
				{
					// The start position of the hop is stored as local data on the first run. The
					// shadow task is restarted so it tracks this hop's target.
					m_taskManager.SetLocalData(tThis, (Vector2)(GetCorePosition()));

					SetPositionZ(-50.0f);

					m_taskManager.RemoveCategory((int)TASK_TYPE.SHADOW);
					m_taskManager.Add((int)TASK_TYPE.SHADOW, new TaskManager.Task(Task_ThrowShadow), throwParam);
				}
				
				// Progress over the hop: with speed 0.25, percent reaches 1 at 0.25 seconds and
				// the landing branch runs.
				float percent = fExecSec / throwParam.speed;
				Vector2 basePos = (Vector2)m_taskManager.GetLocalData(tThis);
				Vector2 endPos = map.GetWorldRect(throwParam.targetCellPos).center;
				if(1.0f <= percent)
				{
					NetBattleManager net = BomGameEngine.GetInstance().GetNetBattleManager();

					SetCorePosition(endPos);
					SetPositionZ(0.0f);
					
					// On landing, any item in the cell is lost. Unless the cell holds a Tunnel,
					// every player there is stunned, or a stun is sent in a network battle.
					MapCell stopMapCell = map.GetCell(map.GetCellPos((Vector2)GetCorePosition()));
					if(stopMapCell != null)
					{
						Item item = stopMapCell.GetUnit<Item>();
						if(item != null)
						{
							item.Lost(false, Vector2.zero);
						}

						if(!stopMapCell.IsUnit<Tunnel>())
						{
							Player[] players = stopMapCell.GetUnitAll<Player>();
							if(players != null)
							{
								foreach(Player player in players)
								{
									if(net != null && net.IsNetworkBattle())
									{
										net.SendStun(player);
									}
									else
									{
										player.Control(Character.CONTROL_TYPE.STUN, null);	
									}
								}
							}
						}
					}
					

					// A cell that accepts the bomb ends the flight. In a network battle the
					// landing is only sent. Otherwise Task_ThrowFix registers the bomb and starts
					// a full fuse.
					if(IsUtility.IsThrowDownEnable(stopMapCell))
					{
						m_timeCount = 0.0f;

						if(net != null && net.IsNetworkBattle())
						{
							net.SendBombBound(this, GetCellPosition(), throwParam.dir);
						}
						else
						{
							m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ThrowFix));
						}
					}
					else
					{
						if(stopMapCell != null && stopMapCell.IsUnit<FallBlock>())
						{
							FallOut();
							return true;
						}

						Map.BaseInfo infoBase	= map.GetMapBaseInfo();
						// Moving 1.01 cell radii from the landing cell centre crosses into the
						// next cell in the throw direction, which becomes the next hop's target.
						Vector2 fixPos			= endPos + throwParam.dir * (infoBase.cellRadius * 1.01f);
						MapCell.Position cellPos	= map.GetCellPos(fixPos);

						ThrowParam next;
						next				= new ThrowParam();
						next.popNum			= throwParam.popNum - 1;
						next.speed			= throwParam.speed;
						next.throwPow		= throwParam.throwPow;
						next.dir			= throwParam.dir;
						next.targetCellPos	= cellPos;

						// Each failed landing uses one popNum. With the default 10, nine bounces
						// are attempted and the bomb is destroyed on the tenth failed landing.
						if(next.popNum <= 0)
						{
							if(net != null && net.IsNetworkBattle())
							{
								net.SendDestroy(this);
							}
							DestroyUnitGameObject();
							return true;
						}
						
						// Leaving the camera area wraps the bomb: it is moved just outside the
						// opposite camera edge and aimed at the far map edge, and popNum is not
						// used. For example, a LEFT throw appears at xMax+1 and targets x =
						// cellNumX - 1.
						if(!map.IsInnerCameraArea(next.targetCellPos))
						{
							next.popNum				= throwParam.popNum;
							Map.CellRect cameraRect	= map.GetFullScreenCellRect();
							BomType.DIR_TYPE		dirType	= GetUtility.GetDirType(next.dir);
							MapCell.Position	moveCellPos = MapCell.Position.zero;
							switch(dirType)
							{
								default:
								break;

								case BomType.DIR_TYPE.LEFT:
								{
									moveCellPos			= new MapCell.Position(cameraRect.xMax+1, next.targetCellPos.y);
									cellPos				= new MapCell.Position(infoBase.cellNumX - 1, next.targetCellPos.y);
								}break;
								
								case BomType.DIR_TYPE.RIGHT:
								{
									moveCellPos			= new MapCell.Position(cameraRect.xMin-1, next.targetCellPos.y);
									cellPos				= new MapCell.Position(0, next.targetCellPos.y);
								}break;
								
								case BomType.DIR_TYPE.UP:
								{
									moveCellPos			= new MapCell.Position(next.targetCellPos.x, cameraRect.yMin-1);
									cellPos				= new MapCell.Position(next.targetCellPos.x, 0);
								}break;

								case BomType.DIR_TYPE.DOWN:
								{
									moveCellPos			= new MapCell.Position(next.targetCellPos.x, cameraRect.yMax+1);
									cellPos				= new MapCell.Position(next.targetCellPos.x, infoBase.cellNumY - 1);
								}break;
							}
							SetCorePosition(map.GetCellCenterWorldPos(moveCellPos));
							next.targetCellPos		= cellPos;
							m_taskManager.AddNext((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Throw), next);
						}
						else if(!map.IsInnerGameArea(next.targetCellPos))
						{
							next.popNum				= throwParam.popNum;
							Map.CellRect cameraRect	= map.GetFullScreenCellRect();
							BomType.DIR_TYPE		dirType	= GetUtility.GetDirType(next.dir);
							switch(dirType)
							{
								default:
								break;

								case BomType.DIR_TYPE.LEFT:
								{
									cellPos				= new MapCell.Position(cameraRect.xMin-1, next.targetCellPos.y);
								}break;
								
								case BomType.DIR_TYPE.RIGHT:
								{
									cellPos				= new MapCell.Position(cameraRect.xMax+1, next.targetCellPos.y);
								}break;
								
								case BomType.DIR_TYPE.UP:
								{
									cellPos				= new MapCell.Position(next.targetCellPos.x, cameraRect.yMax+1);
								}break;
								
								case BomType.DIR_TYPE.DOWN:
								{
									cellPos				= new MapCell.Position(next.targetCellPos.x, cameraRect.yMin-1);
								}break;
							}
							next.targetCellPos		= cellPos;
							m_taskManager.AddNext((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Throw), next);
						}
						else
						{
							m_taskManager.AddNext((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Throw), next);
						}
					}

					
					BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BOMB_JUMP);
					return true;
				}
				
				// The bomb's size scales with the vertical part of the throw direction only. For
				// example, with throwPow 0.5 on a straight vertical throw, percent 0.25 gives
				// heightRate 0.5 and scale 1.25, and scale peaks at 1.5 at mid-flight. A
				// horizontal throw keeps scale 1.
				Vector2 dir = (basePos - endPos).normalized;

				float scaleRate 	= 1.0f;
				float heightRate	= 0.0f;
				if(percent < 0.5f)
				{
					heightRate	= percent / 0.5f;
					scaleRate	= 1.0f + heightRate * throwParam.throwPow * Mathf.Abs(dir.y);
				}
				else
				{
					float durationRate	= (percent - 0.5f) / 0.5f	;
					heightRate	= 1.0f + durationRate;
					scaleRate	= 1.0f + (1.0f - durationRate) * throwParam.throwPow * Mathf.Abs(dir.y);
				}
				
				// heightRate climbs from 0 to 1 over the first half and from 1 to 2 over the
				// second. It is then scaled by Math2D.R_PI_H and passed through Mathf.Sin to lift
				// the bomb along Vector2.up by up to throwPow.
				heightRate	= Mathf.Sin(Math2D.R_PI_H * heightRate);
				
				Vector2 heightDir = Vector2.up * throwParam.throwPow * heightRate;
				
				Vector2 nextPos = (endPos - basePos) * percent;
				Vector2 pos		= basePos + nextPos + heightDir;
				SetCorePosition(new Vector3(pos.x, pos.y, transform.position.z));
				transform.localScale = new Vector3(scaleRate, scaleRate, 1.0f);
				
				return false;
			}
		}
		
		
		/////<summary>
		///!< 爆弾を蹴る際のタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Kick(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			bool ENABLE_USE = true;

			lock(this)
			{
				if(tParam == null)
				{
					return true;
				}
				KickParam kickParam	= (KickParam)tParam;

				// The time left, timerFram, is derived from m_timeCount after fExecSec is added.
				// It is passed to Task_KickFix so the fuse resumes with what remains.
				m_timeCount += fExecSec;
				float timerFram		= m_param.timeMax - m_timeCount;

				// speed / pow is the seconds per cell. Defaults 1 / 100 give 0.01 seconds. Each
				// step passes on pow - 1 and speed minus that step, for example 99 and 0.99, which
				// keeps the per-cell time at 0.01.
				float speed			= kickParam.speed / kickParam.pow;
				float percent		= fExecSec / speed;

				CommonWork commonWork	= BomGameEngine.GetCommonWork();
				Map map					= commonWork.Map;
				if(nExecNum == 1)
				{
					// A zero strength or speed stops at once with the fuse resumed by
					// Task_KickFix.
					if(kickParam.pow == 0 || kickParam.speed == 0.0f)
					{
						m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_KickFix), timerFram);
						return true;
					}
					
					commonWork.Map.RemoveElementAll(this);
					// The starting cell is stored as local data, and every run of this task moves
					// from it toward the next cell in the kick direction.
					m_taskManager.SetLocalData(tThis, map.GetCellPos(GetCorePosition()));
				}
				MapCell.Position cellPos 		= (MapCell.Position)m_taskManager.GetLocalData(tThis);
				MapCell.Position targetCellPos	= cellPos + kickParam.dir;
				
				MapCell basePanel = map.GetCell(cellPos);
				MapCell targetPanel = map.GetCell(targetCellPos);
				
				bool isChange = 1.0f <= percent;
				
				// Decision point, reached when the step is complete or the path is blocked.
				if(isChange || basePanel == null || targetPanel == null || !targetPanel.IsBombStatus())
				{
					NetBattleManager net = BomGameEngine.GetInstance().GetNetBattleManager();
					if(targetPanel != null)
					{
						// アイテムロスト
						Item item = targetPanel.GetUnit<Item>();
						if(item != null)
						{
							item.Lost(false, Vector2.zero);
						}

						// A running explosion in the target cell sets the bomb off immediately.
						if(targetPanel.GetUnit<ExplosionPartsEffect>() != null)
						{
							m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
							return true;
						}

						// When the target no longer accepts a bomb, the bomb snaps back to its
						// current cell and stops.
						if(!targetPanel.IsBombStatus())
						{
							SetCorePosition(map.GetCellCenterWorldPos(cellPos));
						
							if(net != null && net.IsNetworkBattle())
							{
								MapCell.Position pos= GetCellPosition();
								m_netInfo.kickMovePosList.Add(pos);
								// Coordinates are cast to sbyte, so cell positions must fit in
								// -128 to 127.
								m_netInfo.bombInfo.Position.X = (sbyte)pos.x;
								m_netInfo.bombInfo.Position.Y = (sbyte)pos.y;
							}

							if(net != null && net.IsNetworkBattle())
							{
								net.SendBombKickStop(this);
							}
							else
							{
								m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_KickFix), timerFram);
							}

							return true;
						}

						SetCorePosition(targetPanel.GetWorldRect().center);
					}
					else
					{
						SetCorePosition(map.GetCellCenterWorldPos(cellPos));
					}

					if(net != null && net.IsNetworkBattle())
					{
						MapCell.Position pos= GetCellPosition();
						
						if(m_netInfo.kickMovePosList != null)
						{
							m_netInfo.kickMovePosList.Add(pos);
						}

						if(m_netInfo.bombInfo != null)
						{
							m_netInfo.bombInfo.Position.X = (sbyte)pos.x;
							m_netInfo.bombInfo.Position.Y = (sbyte)pos.y;
						}
					}

					if(targetPanel != null && targetPanel.IsUnit<FallBlock>())
					{
						FallOut();
						return true;
					}

					// The kick stops before a living character in the next cell, or on a living
					// character in the target cell.
					MapCell nextTargetPanel 	= map.GetCell(targetCellPos + kickParam.dir);
					bool isHitPlayer = false;
					if(nextTargetPanel != null)
					{
						Character player = nextTargetPanel.GetUnit<Character>();
						isHitPlayer = player != null && !player.IsDead();
					}
					if(!isHitPlayer && targetPanel != null && targetPanel.IsUnit<Character>())
					{
						Character player = targetPanel.GetUnit<Character>();
						isHitPlayer = player != null && !player.IsDead();
					}


					bool isArrowPanel	= targetPanel != null && targetPanel.IsUnit<ArrowPanel>() == ENABLE_USE;
					bool isMoveEnable	= nextTargetPanel != null && (nextTargetPanel.IsMoveStatus() || nextTargetPanel.IsUnit<FallBlock>() == ENABLE_USE);

					// Sliding continues only onto an arrow panel or a passable or FallBlock cell.
					// It also stops when no living character blocks the way but the fuse has
					// expired or pow has dropped to 1 or less.
					if((!isArrowPanel && !isMoveEnable) || isHitPlayer || timerFram <= 0.0f || kickParam.pow <= 1)
					{
						if(net != null && net.IsNetworkBattle())
						{
							net.SendBombKickStop(this);
						}
						else
						{
							m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_KickFix), timerFram);
						}
						return true;
					}
					
					if(isChange)
					{
						// A direction set by ChangeKickDir replaces the derived step parameters
						// once and is then cleared.
						KickParam nextParam = m_changeKickParam;
						if(nextParam.IsEmpty())
						{
							nextParam		= new KickParam();
							nextParam.dir	= kickParam.dir;
							nextParam.pow	= kickParam.pow - 1;
							nextParam.speed	= kickParam.speed - speed;
						}
						else
						{
							m_changeKickParam = new KickParam();
						}
						m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Kick), nextParam);
						return true;
					}
				}
				
				// The bomb is drawn between the two cell centres, for example halfway across at
				// percent 0.5.
				Vector2 startPos = basePanel.GetWorldRect().center;
				Vector2 toPos = targetPanel.GetWorldRect().center - startPos;
				
				SetCorePosition(startPos + toPos * percent);
				return false;
			}
		}
		
		
		/////<summary>
		///!< 投げている状態でゲーム座標を修正する関数です.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_ThrowFix(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				CommonWork commonWork	= BomGameEngine.GetCommonWork();
				commonWork.Map.AddElement(this);
				
				// No time parameter is passed, so the fuse restarts at the full timeMax.
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait));
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
				
				return true;	
			}
		}
		
		
		/////<summary>
		///!< 蹴られている状態でゲーム座標を修正する関数です.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_KickFix(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				float timerFram = 0.0f;
				if(tParam != null)
				{
					timerFram = (float)tParam;
				}
				
				CommonWork commonWork	= BomGameEngine.GetCommonWork();
				commonWork.Map.AddElement(this);
				
				// The wait is queued only while time remains. With none left, only the explosion
				// task follows.
				if(0.0f < timerFram)
				{
					m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_ExplosionWait), timerFram);
				}
				m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Explosion), m_param.pow);
				
				return true;	
			}
		}


		/////<summary>
		///!< 爆発エフェクトが動いている最中にゲームオブジェクトを破棄させないためのタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_WaitDeleteExplosion(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// Runs once on the next update after the explosion and returns the object to the
				// pool.
				DestroyUnitGameObject();
				return true;
			}
		}


		/////<summary>
		///!< 落下する際のタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_Fall(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				// Defaults to 1 second when no duration is given. FallOut passes 0.5, so at 0.25
				// seconds the scale is 0.5. At the end the bomb is removed, with a destroy message
				// sent in a network battle.
				float timeLimit = 1.0f;
				if(tParam != null)
				{
					timeLimit = (float)tParam;
				}

				float percent = fExecSec / timeLimit;
				if(1.0f <= percent)
				{
					NetBattleManager net = BomGameEngine.GetInstance().GetNetBattleManager();
					if(net != null && net.IsNetworkBattle())
					{
						net.SendDestroy(this);
					}

					DestroyUnitGameObject();
					return true;
				}

				float scale = 1.0f - percent;
				transform.localScale = new Vector3(scale, scale, 1.0f);
				return false;
			}
		}
		
		
		/////<summary>
		///!< 爆発される警告を促す爆発を行うタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_WarningExplosion(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				int pow = 1;
				if(tParam != null)
				{
					pow = (int)tParam;
				}

				float time = 0.5f;
				float percent = fExecSec / time;
				
				if(1.0f <= percent)
				{
					Explosion(pow);
					return true;
				}

				
				// The green and blue channels fall from 1 to 0 over 0.5 seconds, for example (1,
				// 0.5, 0.5) at 0.25 seconds, before Explosion runs with sending enabled.
				SetGraphicsColor(new Color(1.0f, 1.0f - percent, 1.0f - percent));
				return false;
			}
		}


		/////<summary>
		///!< 影を飛ばす際のタスクです.
		/////</summary>
		/////<return>処理が終了したか.</return>
		private bool Task_ThrowShadow(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			lock(this)
			{
				CommonWork commonWork	= BomGameEngine.GetCommonWork();
				Map map					= commonWork.Map;
				if(tParam == null || m_shadow == null)
				{
					return true;
				}
				ThrowParam throwParam	= (ThrowParam)tParam;
				
				if(nExecNum == 1)
				{
					// The start is the centre of the bomb's current cell, and the shadow slides in
					// a straight line to the target cell centre over the same hop time while the
					// bomb itself arcs.
					m_taskManager.SetLocalData(tThis, map.GetCellCenterWorldPos(GetCellPosition()));

					SetShadowEnable(true);
				}
				
				Vector3 nowPos		= (Vector3)(Vector2)m_taskManager.GetLocalData(tThis);
				float percent				= fExecSec / throwParam.speed;


				if(1.0f <= percent)
				{
					SetShadowEnable(false);
					return true;
				}

				Vector3 targetPos	= (Vector3)map.GetCellCenterWorldPos(throwParam.targetCellPos);
				m_shadow.SetCorePosition(nowPos + (targetPos - nowPos) * percent);
				return false;
			}
		}
		#endregion
		#endregion
	}
}
