using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using Garvetra.Bom.Net.Battle;

namespace Bom
{
	///
	/// Game unit
	/// 
	public class GameUnit : LORBERIA.ObjectBase
	{
		/// control (Character.CONTROL_TYPE)
		public enum CTRL_TYPE { TUTORIAL_CLEAR = (int)Character.CONTROL_TYPE.WIN }
		/// 
		/// structures
		///
		/// init unit data
		private class InitData
		{
			public Vector3		positon = Vector3.zero;					// position
			public Quaternion	rotate  = Quaternion.Euler(Vector3.zero);// rotation
			public Vector3		scale   = Vector3.one;					// scale
		}
		/// cache data
		private class CacheData
		{
			public BoundsCache graphicsWorldBoundsCache;
			public BoundsCache collisionWorldBoundsCache;
			public BoundsCache graphicsBoundsCache;
			public BoundsCache collisionBoundsCache;
			public Collider2D  collider2D;

			// bounds cache
			public class BoundsCache
			{
				public Rect    rect;
				public Vector3 transPosition = Vector3.zero;
			}
		}
		/// unit pivot data
		[Serializable]
		public class BasePivotData
		{
			public GameObject	corePosition;
		}


		/// 
		/// types
		///
		private delegate void InitDelegate();


		/// 
		/// static public members
		///
		// Get game object unit type
		static public BomType.UNIT_TYPE GetGameObjectUnitType(GameObject obj)
		{
			if (obj == null)
			{
				return BomType.UNIT_TYPE.UNKNOWN;
			}

			// Get game unit
			GameUnit component = obj.GetComponent<GameUnit>();
			if (component == null)
			{	// not game unit
				return BomType.UNIT_TYPE.UNKNOWN;
			}

			// Get main unit type
			return (component.GetMainUnitType());
		}

		// Create empty game unit
		static public UnitClass CreateEmptyGameUnit<UnitClass>(string objName, Transform parent = null) where UnitClass : GameUnit
		{
			GameObject gameUnit = null;

			// Create object
			gameUnit = new GameObject(objName, typeof(UnitClass));
			// This replaces any parent Initialize chose in Awake, including with null.
			gameUnit.transform.parent = parent;

			// Set collision root
			GameObject collisionRoot = null;
			collisionRoot = new GameObject("[Collision]");
			collisionRoot.transform.parent = gameUnit.transform;

			// Set graphics root
			GameObject renderingRoot = null;
			renderingRoot = new GameObject("[Graphics2D]");
			renderingRoot.transform.parent = gameUnit.transform;

			// Set pivot root
			GameObject pivotRoot = null;
			pivotRoot = new GameObject("[Pivot]");
			pivotRoot.transform.parent = gameUnit.transform;

			// Get unit class object
			return gameUnit.GetComponent<GameUnit>() as UnitClass;
		}


		// Instantiate empty owner 2d
		static public GameObject InstantiateEmptyOwner2D(GameObject obj, Vector3 pos)
		{
			if (obj == null)
			{
				return null;
			}

			// Instantiate player
			GameObject gameObj = PrefabPool.Instantiate(obj, new Vector3(pos.x, pos.y, obj.transform.position.z));
			GameUnit   gameUnit = gameObj.GetComponent<GameUnit>();
			if (gameUnit != null)
			{
				// Unlike Instantiate2D, no owner is set here.
				gameUnit.SetCorePosition(pos);
			}

			if (gameObj.transform.parent == null)
			{
				LORBERIA.SceneBlock sceneBlock = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock();
				if (sceneBlock != null)
				{
					gameObj.transform.parent = sceneBlock.transform;
				}
				else
				{
					gameObj.transform.parent = BomGameEngine.GetInstance().GetTopGameObject().transform;
				}
			}

			return gameObj;
		}

		// Instantiate empty owner 2d
		static public GameObject InstantiateCellEmptyOwner2D(GameObject obj, MapCell.Position cellPos)
		{
			// Instantiate a effect
			Vector3 pos = BomGameEngine.GetCommonWork().Map.GetCellCenterWorldPos(cellPos);

			return InstantiateEmptyOwner2D(obj, pos);
		}


		/// 
		/// Public inspector members
		///
		// pivot
		[SerializeField]private BasePivotData	m_basePivotData = new BasePivotData();
		/// <summary>
		/// Serialized so that a unit can start paused from the inspector.
		/// </summary>
		[SerializeField]private bool			m_isPause;

		[SerializeField]private DarkScreenLight.Param	m_darkLightParam = new DarkScreenLight.Param();


		/// 
		/// public members
		///

		/// MonoBehaviour interfaces
		// [Awake]
		// Called as soon as the script is loaded
		//<LORBERIA.ObjectBase>
		virtual protected void Awake()
		{
			// Captured before Initialize may reparent the unit; ResetGameUnit restores these
			// values. Position is in world space, rotation and scale are local.
			m_initData.positon = base.transform.position;				// position
			m_initData.rotate  = base.transform.localRotation;			// rotation
			m_initData.scale   = base.transform.localScale;				// scale

			// Set cache core position
			if (m_basePivotData.corePosition == null)
			{
				m_corePosition = base.transform;
			}
			else
			{
				m_corePosition = m_basePivotData.corePosition.transform;
			}

			// Initialize
			Initialize();

			InitGameUnit();
		}

		// [Start]
		//<LORBERIA.ObjectBase>
		virtual protected void Start()
		{
			// Setup component
			SetupComponent();
		}

		// [Update]
		//<LORBERIA.ObjectBase>
		virtual protected void Update()
		{
			if (m_initDelegateList.Count == 0)
			{
				return;
			}

			// Runs every delegate queued since the last frame, once, then drops them. Delegates
			// must not queue more work from inside this loop: the list throws if it is changed
			// during enumeration.
			foreach (InitDelegate deletgate in m_initDelegateList)
			{
				deletgate();
			}

			m_initDelegateList.Clear();
		}

		// When the Script is destroyed
		//<LORBERIA.ObjectBase>
		virtual protected void OnDestroy()
		{
			// Remove dark screen light
			TerminateDarkScreenLight();

			// Get common work
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// Undoes the registration made in Initialize.
			if (commonWork != null)
			{
				commonWork.UnitContainer.Remove(this);
			}
		}

		/// others
		// Initialize
		virtual public void InitGameUnit()
		{
			// Initialize dark screen light
			m_initDelegateList.Add(InitializeDarkScreenLight);
		}

		// Reset
		virtual public void ResetGameUnit()
		{
			// Remove dark screen light
			TerminateDarkScreenLight();

			// Callers must call InitializeFinished again after a reset. The dark light is not
			// recreated here; InitGameUnit queues it again.
			m_isInitialized    = false;
			m_isPause          = false;

			// Reset position and rotation and size
			this.transform.position   = m_initData.positon;				// position
			this.transform.localRotation   = m_initData.rotate;			// rotation
			this.transform.localScale = m_initData.scale;				// scale

			m_owner = null;

			m_netMoveObject = null;
		}

		/// collision
		// (message) [OnUnitCollisionEnter2D]
		virtual public void OnUnitCollisionEnter2D(UnitCollisionData colData)
		{
		}

		// (message) [OnUnitCollisionStay2D]
		virtual public void OnUnitCollisionStay2D(UnitCollisionData colData)
		{
		}

		// (message) [OnUnitCollisionExit2D]
		virtual public void OnUnitCollisionExit2D(UnitCollisionData colData)
		{
		}

		// Destroy unit
		virtual public void DestroyUnit() { Destroy(this); }
		// Destroy game object unit
		virtual public void DestroyUnitGameObject() { Destroy(gameObject); }

		// Set owner
		virtual public void SetOwner(GameUnit unit) { m_owner = unit; }

		// Set collision enable all
		virtual public void SetCollisionEnableAll(bool enable)
		{
			// Get unit collision
			GameObject unitCollision = GetUnitCollisionObject();
			// Includes the collision root itself. Inactive objects are skipped by the default
			// GetComponentsInChildren.
			Collider2D[] colliders = unitCollision.GetComponentsInChildren<Collider2D>();
			foreach (Collider2D col in colliders)
			{
				col.enabled = enable;
			}
		}

		// Set graphics enable
		virtual public void SetGraphicsEnable(bool enable)
		{
			// ignore
			if (GetMainUnit() is DarkScreenLight)
			{
				return;
			}

			// Get unit graphics
			GameObject unitCollision = GetUnitGraphics2DObject();
			if (unitCollision == null)
			{
				return;
			}

			Renderer[] renderers = unitCollision.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				renderer.enabled = enable;
			}	
		}

		// Set graphics enable all
		virtual public void SetGraphicsEnableAll(bool enable)
		{
			// Set self graphics enable
			SetGraphicsEnable(enable);

			// Set children graphics enable
			GameUnit[] children = GetComponentsInChildren<GameUnit>();
			foreach (GameUnit child in children)
			{
				if (child == null || child.GetMainUnit() is DarkScreenLight)
				{
					continue;
				}

				// Set graphics enable
				child.SetGraphicsEnable(enable);
			}
		}

		// Set graphics color
		virtual public void SetGraphicsColor(Color color)
		{
			// Get unit graphics
			GameObject unitGraphics = GetUnitGraphics2DObject();

			SpriteRenderer[] spRenderers = unitGraphics.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spRenderer in spRenderers)
			{
				spRenderer.color = color;
			}
		}

		// Set graphics alpha
		virtual public void SetGraphicsAlpha(float alpha)
		{
			// Get unit graphics
			GameObject unitGraphics = GetUnitGraphics2DObject();

			SpriteRenderer[] spRenderers = unitGraphics.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spRenderer in spRenderers)
			{
				spRenderer.color      = new Color(spRenderer.color.r, spRenderer.color.g, spRenderer.color.b, alpha);
				// Reading .material gives this renderer its own material instance, and the alpha
				// is written there as well as to the sprite color.
				spRenderer.material.color = new Color(spRenderer.color.r, spRenderer.color.g, spRenderer.color.b, alpha);
			}
		}

		// Set graphics scale
		virtual public void SetGraphicsScale(Vector3 scale)
		{
			// Get unit graphics
			GameObject unitGraphics = GetUnitGraphics2DObject();

			Renderer[] renderers = unitGraphics.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				// Every renderer gets the same local scale; the value is assigned, not multiplied.
				renderer.transform.localScale = scale;
			}
		}

		// Set pause
		virtual public void SetPause(bool enable) { m_isPause = enable; }

		// Load cache data
		virtual public void LoadCacheData() { m_isCacheLoaded = true; }


		/// 
		/// protected members
		///

		/// others
		// Setup components
		virtual protected bool SetupComponent() { return true; }

		// Instantiate child 2d
		public GameObject InstantiateChild2D(GameObject obj, Vector3 pos)
		{
			// Instantiate
			GameObject operateObj = Instantiate2D(obj, pos);
			if (operateObj == null)
			{
				return null;
			}

			// Set parent
			operateObj.transform.parent = this.transform;

			// Set owner
			GameUnit gameUnit = operateObj.GetComponent<GameUnit>();
			if (gameUnit != null)
			{
				gameUnit.SetCorePosition(pos);
				gameUnit.SetOwner(this);
			}

			return operateObj;
		}

		// Instantiate 2d
		public GameObject Instantiate2D(GameObject obj, Vector3 pos)
		{
			if (obj == null)
			{
				return null;
			}

			// Instantiate player
			GameObject gameObj = PrefabPool.Instantiate(obj, new Vector3(pos.x, pos.y, obj.transform.position.z));
			if (gameObj == null)
			{
				return null;
			}

			// Set owner
			GameUnit gameUnit = gameObj.GetComponent<GameUnit>();
			if (gameUnit != null)
			{
				gameUnit.SetCorePosition(pos);
				gameUnit.SetOwner(this);
			}

			// Pooled objects that already have a parent keep it. Unparented ones go under the
			// current scene block, or under the top object when there is none.
			if (gameObj.transform.parent == null)
			{
				LORBERIA.SceneBlock sceneBlock = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock();
				if (sceneBlock != null)
				{
					gameObj.transform.parent = sceneBlock.transform;
				}
				else
				{
					gameObj.transform.parent = BomGameEngine.GetInstance().GetTopGameObject().transform;
				}
			}

			return gameObj;
		}

		// Instantiate child cell
		public GameObject InstantiateChildCell(GameObject obj, MapCell.Position pos)
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			if (work == null || work.Map == null)
			{
				return null;
			}

			return InstantiateChild2D(obj, work.Map.GetWorldRect(pos).center);
		}

		// Instantiate cell
		public GameObject InstantiateCell(GameObject obj, MapCell.Position pos)
		{
			CommonWork work = BomGameEngine.GetCommonWork();
			if (work == null || work.Map == null)
			{
				return null;
			}

			return Instantiate2D(obj, work.Map.GetWorldRect(pos).center);
		}

		// Set initialize finished
		public void InitializeFinished()
		{
			m_isInitialized = true;
		}

		// Check whether game object unit is initialized
		public bool IsInitialized()
		{
			return m_isInitialized;
		}

		// Set dark screen light enable
		public void SetDarkScreenLightEnable(bool enable)
		{
			if (m_darkScreenLight == null)
			{
				return;
			}

			m_darkScreenLight.enabled = enable;
		}

		// Set net id
		public void SetNetId(int id) { m_netId = id; }

		// Get  net id
		public int GetNetId() { return (m_netId); }

		// Set net move object
		public void SetNetMoveObject(MoveObject obj) { m_netMoveObject = obj; }

		// Get  net move object
		public MoveObject GetNetMoveObject() { return m_netMoveObject; }

		// Get owner
		public GameUnit GetOwner() { return m_owner; }

		// Get collider 2d
		public Collider2D GetCollider2D()
		{
			if (m_cacheData.collider2D == null)
			{
				// Looks only on this object, not on the "[Collision]" children. A destroyed
				// collider compares equal to null in Unity, so it is fetched again.
				m_cacheData.collider2D = GetComponent<Collider2D>();
			}

			return m_cacheData.collider2D;
		}


		// Get main unit
		public GameUnit GetMainUnit() { return m_mainUnit; }

		// Get class key
		public int GetClassKey() { return m_classKey; }

		// Get pivot data
		public BasePivotData	GetBasePivotData() { return m_basePivotData; }

		// Get unit core object
		public GameObject GetUnitMainObject()
		{
			if (m_mainUnit == null)
			{
				return null;
			}

			return m_mainUnit.gameObject;
		}

		// Get unit collision object
		public GameObject GetUnitCollisionObject() { return GetUnitObject("[Collision]"); }
		// Get unit graphics 2d object
		public GameObject GetUnitGraphics2DObject() { return GetUnitObject("[Graphics2D]"); }
		// Get unit pivot object
		public GameObject GetUnitPivotObject() { return GetUnitObject("[Pivot]"); }
		// Get unit event object
		public GameObject GetUnitEventObject() { return GetUnitObject("[Event]"); }
		// Get unit attribute object
		public GameObject GetUnitAttributeObject() { return GetUnitObject("[Attribute]"); }
		// Get unit ref
		public GameObject GetUnitRefObject() { return GetUnitObject("[Ref]"); }

		// Get core transform
		public Transform GetCoreTransform() { return(m_corePosition); }

		// Get core position
		public Vector3 GetCorePosition() { return m_corePosition.position; }

		// Set core posision
		public void SetCorePosition(Vector3 pos)
		{
			// Moves the whole transform so the core point lands on pos in x and y, leaving z
			// alone. Example: transform (5,5,1) with core at (6,7,1) and pos (0,0) gives transform
			// (-1,-2,1), and the core then lies at (0,0,1).
			transform.position = transform.position + new Vector3(pos.x - m_corePosition.position.x, pos.y - m_corePosition.position.y, 0.0f);
		}

		// Set core posision
		public void SetCorePosition(Vector2 pos)
		{
			transform.position = transform.position + new Vector3(pos.x - m_corePosition.position.x, pos.y - m_corePosition.position.y, 0.0f);
		}

		// Set position z
		public void SetPositionZ(float z)
		{
			Vector3 pos = base.transform.position;
			base.transform.position = new Vector3(pos.x, pos.y, z);
		}

		// Get cell length
		public int GetCellLength(MapCell.Position pos)
		{
			Map         map     = BomGameEngine.GetCommonWork().Map;
			MapCell.Position dist = pos - map.GetCellPos(GetCorePosition());

			// Manhattan distance in cells. Example: core cell (2,3) and pos (5,1) give 3+2=5.
			return Mathf.Abs(dist.x) + Mathf.Abs(dist.y);
		}

		// Get cell position
		public MapCell.Position GetCellPosition()
		{ 
			Map map = BomGameEngine.GetCommonWork().Map;
			return map.GetCellPos(GetCorePosition());
		}

		// Get unit type
		public BomType.UNIT_TYPE GetUnitType () { return m_unitType; }
		// Get main unit type
		public BomType.UNIT_TYPE GetMainUnitType () { return m_mainUnit.GetUnitType(); }

		// Chech whether unit is pause
		public bool IsPause () { return m_isPause; }
		public bool IsCacheLoaded() { return m_isCacheLoaded; }

		// Check whether is camera-inner
		public bool IsInnerCamera()
		{
			// Get graphics world bounds
			Rect rectGraphics = GetUnitGraphics2DWorldBounds();
			Rect rectScreen   = GetUtility.GetFullScreenWorldRect();

			// Get merged rect
			float fMergedXMax = Mathf.Max(rectGraphics.xMax, rectScreen.xMax);
			float fMergedYMax = Mathf.Max(rectGraphics.yMax, rectScreen.yMax);
			float fMergedXMin = Mathf.Min(rectGraphics.xMin, rectScreen.xMin);
			float fMergedYMin = Mathf.Min(rectGraphics.yMin, rectScreen.yMin);

			float fMergedWidth  = fMergedXMax - fMergedXMin;
			float fMergedHeight = fMergedYMax - fMergedYMin;

			// Hit check
			return fMergedWidth < (rectGraphics.width+rectScreen.width) && fMergedHeight < (rectGraphics.height+rectScreen.height);
		}

		// Get unit graphics 2d world bounds
		public Rect GetUnitGraphics2DWorldBounds(bool refrash = false)
		{
			// The rect is measured once and later calls only shift it by how far the transform has
			// moved since then. Rotation, scale or sprite changes show up only with refrash.
			// Example: cached center (3,4) at position (0,0) becomes (4,2) once the unit is at
			// (1,-2).
			if (m_cacheData.graphicsWorldBoundsCache == null || refrash)
			{
				m_cacheData.graphicsWorldBoundsCache = new CacheData.BoundsCache();

				GameObject unit     = GetUnitGraphics2DObject();
				Renderer[] renders  = unit.GetComponentsInChildren<Renderer>();
				Bounds[]   bounds   = renders.Select (i => i.bounds).ToArray();

				m_cacheData.graphicsWorldBoundsCache.rect = GetUtility.GetMaxBounds(bounds, Vector3.zero);
				m_cacheData.graphicsWorldBoundsCache.transPosition = transform.position;
			}

			// Get rect
			Rect rect = m_cacheData.graphicsWorldBoundsCache.rect;

			// Transform
			Vector3 dist = gameObject.transform.position - m_cacheData.graphicsWorldBoundsCache.transPosition;
			rect.center = new Vector2(rect.center.x+dist.x, rect.center.y+dist.y);

			return rect;
		}

		// Get unit collision world bounds
		public Rect GetUnitCollisionWorldBounds(bool refrash = false)
		{
			if (m_cacheData.collisionWorldBoundsCache == null || refrash)
			{
				m_cacheData.collisionWorldBoundsCache = new CacheData.BoundsCache();

				GameObject unit     = GetUnitCollisionObject();
				Collider2D[]  bounds   = unit.GetComponentsInChildren<Collider2D>();
				Bounds[]   b   = bounds.Select (i => i.bounds).ToArray();

				m_cacheData.collisionWorldBoundsCache.rect = GetUtility.GetMaxBounds(b, Vector3.zero);
				m_cacheData.collisionWorldBoundsCache.transPosition = transform.position;
			}

			// Get rect
			Rect rect = m_cacheData.collisionWorldBoundsCache.rect;

			// Transform
			Vector3 dist = gameObject.transform.position - m_cacheData.collisionWorldBoundsCache.transPosition;
			rect.center = new Vector2(rect.center.x+dist.x, rect.center.y+dist.y);

			return rect;
		}

		// Get unit graphics 2d bounds
		public Rect GetUnitGraphics2DBounds(bool refrash = false)
		{
			// The rect is relative to the graphics root's position when it was cached and is never
			// shifted afterwards.
			if (m_cacheData.graphicsBoundsCache == null || refrash)
			{
				m_cacheData.graphicsBoundsCache = new CacheData.BoundsCache();

				GameObject unit     = GetUnitGraphics2DObject();
				Renderer[] renders  = unit.GetComponentsInChildren<Renderer>();
				Bounds[]   bounds   = renders.Select (i => i.bounds).ToArray();

				m_cacheData.graphicsBoundsCache.rect = GetUtility.GetMaxBounds(bounds, unit.transform.position);
			}

			return m_cacheData.graphicsBoundsCache.rect;
		}

		// Get unit collision bounds
		public Rect GetUnitCollisionBounds(bool refrash = false)
		{
			if (m_cacheData.collisionBoundsCache == null || refrash)
			{
				m_cacheData.collisionBoundsCache = new CacheData.BoundsCache();

				GameObject unit     = GetUnitCollisionObject();
				Collider2D[]  bounds   = unit.GetComponentsInChildren<Collider2D>();
				Bounds[]   b   = bounds.Select (i => i.bounds).ToArray();

				m_cacheData.collisionBoundsCache.rect = GetUtility.GetMaxBounds(b, unit.transform.position);
			}

			return m_cacheData.collisionBoundsCache.rect;
		}


		/// 
		/// private members
		///

		/// others
		// Construct
		virtual protected void Construct( BomType.UNIT_TYPE type = BomType.UNIT_TYPE.UNKNOWN )
		{
			// Set unit type
			m_unitType       = type;
			// Must stay the same formula as GetUtility.GetClassKey<T>(). String hash codes are
			// only comparable within one process, so keys should not be stored or sent.
			m_classKey       = GetType().ToString().GetHashCode();
		}

		// Send net destroy
		protected void SendNetDestroy()
		{
			//ネットバトルかチェックし、ネットバトルならば送信
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (netBattleManager != null &&
				netBattleManager.IsNetworkBattle())
			{
				netBattleManager.SendDestroy(this);
			}
		}


		/// 
		/// work variable
		///
		// unit
		[SerializeField]private int					m_netId;
		private BomType.UNIT_TYPE					m_unitType; 			// Unit type (don't change after initialize)
		private GameUnit							m_mainUnit;				// Main unit (don't change after initialize）
		private bool								m_isInitialized;
		private bool								m_isCacheLoaded;

		private int									m_classKey;				// Class key (not use runtime type, don't change after initialize)

		private GameUnit							m_owner;				// owner

		private List<InitDelegate>					m_initDelegateList = new List<InitDelegate>();

		private InitData							m_initData = new InitData();// init unit data
		private CacheData							m_cacheData = new CacheData();// cache data

		private Transform				m_corePosition;

		// dark screen light
		private DarkScreenLight.Param				m_darkLightParamInit = new DarkScreenLight.Param();
		private DarkScreenLight						m_darkScreenLight;

		// net
		private MoveObject							m_netMoveObject;

		///
		/// game object member function
		///
		// Load shadow
		protected UnitEffect LoadShadow(string prefabName = null)
		{
			// Set prefab name
			if (String.IsNullOrEmpty(prefabName))
			{
				// Used whenever no prefab name, or an empty one, is given.
				prefabName = "Shadow2"; //シャドウ2を常に使うように変更
			}

			// Get asset
			LORBERIA.ResourceManager resMgr = BomGameEngine.GetInstance().GetResourceManager();
			GameObject		objEffect  = resMgr.LoadAsset (BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath(prefabName), null) as GameObject;

			// Instantiate shadow
			GameObject obj;
			obj = InstantiateChild2D(objEffect, GetCorePosition());

			// Get unit effect
			UnitEffect shadow = null;
			if (obj != null)
			{
				shadow = obj.GetComponent<UnitEffect>();
			}

			return shadow;
		}

		// Load dark screen light
		protected DarkScreenLight LoadDarkScreenLight(float size = 1.0f, GameObject parent = null)
		{
			if (BomGameEngine.GetInstance() == null)
			{
				return null;
			}

			// Get asset
			LORBERIA.ResourceManager resMgr = BomGameEngine.GetInstance().GetResourceManager();
			GameObject		objEffect  = resMgr.LoadAsset (BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("DarkScreenLight"), null) as GameObject;

			if (objEffect == null)
			{
				return null;
			}

			// Instantiate dark screen light
			Vector3 pos = GetCorePosition();
			GameObject obj = Instantiate2D(objEffect, pos);
			if (parent != null)
			{
				obj.transform.parent = parent.transform;
			}

			// Get unit effect
			DarkScreenLight darkScreenLight = obj.GetComponent<DarkScreenLight>();
			if (darkScreenLight == null)
			{
				return null;
			}

			// Set size
			darkScreenLight.gameObject.transform.localScale = new Vector3(size, size, 1.0f);

			return darkScreenLight;
		}


		/// 
		/// game object private member function
		///
		// Initialize
		private void Initialize()
		{
			if (this.transform == null)
			{
				return;
			}

			CommonWork commonwork = BomGameEngine.GetCommonWork();
			if (commonwork != null)
			{
				// Construct
				Construct(BomType.UNIT_TYPE.UNKNOWN);

				// Regist container
				if (commonwork.UnitContainer != null)
				{
					commonwork.UnitContainer.Add(this);
				}

				BomGameEngine instance = BomGameEngine.GetInstance();
				if (this.transform.parent == null && instance != null && instance.GetTopGameObject() != null)
				{
					this.transform.parent = instance.GetTopGameObject().transform;
				}
			}

			// Initialize unit main object
			InitializeUnitMainObject();
		}

		// Get unit object
		private GameObject GetUnitObject(string tag)
		{
			// FindChild looks at direct children only, so a root must sit directly under this
			// object.
			Transform child = this.gameObject.transform.FindChild(tag);
			if (child != null)
			{
				return child.gameObject;
			}

			// Get sibling or parent unit object
			if (this.gameObject.transform.parent == null)
			{
				return null;
			}
			// Walks up the ancestors and returns the first whose name starts with the tag, so a
			// unit nested inside another unit's "[Graphics2D]" or other root resolves to that
			// root. The loop stops at the scene root, which is never returned.
			for (GameObject parent = this.gameObject.transform.parent.gameObject; parent != null; parent = parent.transform.parent.gameObject)
			{
				if (parent.name.IndexOf(tag) == 0)
				{
					return parent;
				}

				if (parent.transform.parent == null)
				{
					break;
				}
			}

			return null;
		}

		// Initialize unit main object
		private void InitializeUnitMainObject()
		{
			// Get unit object
			GameObject unit = GetUnitObject("[Collision]");
			if (unit == null)
			{
				unit = GetUnitObject("[Graphics2D]");
			}
			if (unit == null)
			{
				unit = GetUnitObject("[Pivot]");
			}
			if (unit == null)
			{
				unit = GetUnitObject("[Event]");
			}
			if (unit == null)
			{
				unit = GetUnitObject("[Attribute]");
			}
			if (unit == null)
			{
				unit = GetUnitObject("[Ref]");
			}

			// Get main object
			if (unit == null || unit.transform.parent == null)
			{
				m_mainUnit = this;
				return;
			}

			GameObject mainObj = unit.transform.parent.gameObject;
			m_mainUnit = mainObj.GetComponent<GameUnit>();
		}

		// Set component enable all
		private void SetComponentEnableAll(Transform objTrans, bool enable)
		{
			int count = objTrans.childCount;
			for (int i = 0; i < count; ++i)
			{
				Transform child = objTrans.GetChild(i);
				
				// Set scirpt component enable
				MonoBehaviour[] components = child.GetComponentsInChildren<MonoBehaviour>();
				foreach (MonoBehaviour component in components)
				{
					component.enabled = enable;
				}
				
				Renderer[] renderers = child.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = enable;
				}
				
				Collider2D[] colliders = child.GetComponentsInChildren<Collider2D>();
				foreach (Collider2D col in colliders)
				{
					col.enabled = enable;
				}
				
				SetComponentEnableAll(child,enable);
			}
		}

		// Initialize dark screen light
		private void InitializeDarkScreenLight()
		{
			// A DarkScreenLight unit never spawns a light of its own. If a light already exists it
			// is only re-enabled.
			if (m_darkLightParam.lightType != DarkScreenLight.LIGHT_TYPE.NON && this is DarkScreenLight == false)
			{
				if (m_darkScreenLight == null)
				{
					m_darkScreenLight = LoadDarkScreenLight(m_darkLightParam.scale, gameObject);
					if (m_darkScreenLight == null)
					{
						return;
					}

					// Set param
					m_darkScreenLight.SetLightType(m_darkLightParam.lightType);
					m_darkScreenLight.SetSize(m_darkLightParam.size);
					m_darkScreenLight.SetGlowSize(m_darkLightParam.glowSize);

					// Keeps the inspector values so TerminateDarkScreenLight can restore them.
					m_darkLightParamInit.Copy(m_darkLightParam);
				}

				SetDarkScreenLightEnable(true);
			}
		}

		// Terminate dark screen light
		private void TerminateDarkScreenLight()
		{
			if (m_darkScreenLight != null)
			{
				// Update delete animation
				if (0.0f < m_darkLightParam.deleteAnimTime)
				{
					if (BomGameEngine.GetInstance() == null)
					{
						return;
					}

					LORBERIA.SceneBlock sceneBlock = BomGameEngine.GetInstance().GetGameLevelFlow().GetLevelPlayer().GetCurrentSceneBlock();
					if (sceneBlock != null)
					{
						m_darkScreenLight.gameObject.transform.parent = sceneBlock.transform;
					}
					else
					{
						m_darkScreenLight.gameObject.transform.parent = BomGameEngine.GetInstance().GetTopGameObject().transform;
					}
					m_darkScreenLight.StartStrengthAnimation(0.0f, m_darkLightParam.deleteAnimTime, true);
				}
				else
				{
					m_darkScreenLight.DestroyUnitGameObject();
				}

				m_darkScreenLight = null;

				// Reset param
				m_darkLightParam.Copy(m_darkLightParamInit);
			}
		}
	}
}
