/*
 * Implements a map item: static helpers turn an item type into a concrete type by rolling the
 * random types, load that type's prefab once into a shared static table, and use it to spawn
 * cells, pre-fill the pool, or read the pickup effect and sound. Each instance runs its behaviour
 * through a task manager whose categories are the TASK_TYPE values. Start and ResetGameUnit queue
 * initialization, and Update repeats it until its category is empty, then runs every other
 * category each frame unless the item is paused. Pickup is polled by a get-check task, while Lost
 * and the throw methods queue throw, shadow, fall or destroy-effect tasks that hand off to one
 * another. In network battles several of these paths send a message through the battle manager
 * instead of finishing the action locally.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garvetra.Bom.Net.Battle;
using LORBERIA;
using USnd;


namespace Bom
{
	/// <summary>
	/// アイテムクラス.
	/// </summary>
	public class Item : MapGameUnit {
		/// <summary>
		/// インスタンス作成.
		/// </summary>
		/// <param name="type">アイテム・タイプ.</param>
		/// <param name="cellPos">セルの位置.</param>
		/// <param name="netId">ネットワーク用ID.</param>
		public static Item CreateItemCell( BomType.ITEM_TYPE type, MapCell.Position cellPos, int netId = 0 ) {
			// Random types are resolved here before the prefab lookup, so the spawned item is
			// built from a concrete type's prefab.
			type = Item.FilterItemType( type );

			GameObject prefab = GetItemPrefab( type );
			if ( prefab == null ) { 
				return null;
			}

			CommonWork work = BomGameEngine.GetCommonWork();
			MainBackGround mapBG = work.MainBackGround;
			// The prefab is instantiated as a child cell of the main background at cellPos; if
			// that fails, or the result lacks an Item component, the whole call returns null.
			GameObject top = mapBG.InstantiateChildCell( prefab, cellPos );
			if ( top == null ) {
				return null;
			}

			Item item = top.GetComponent<Item>();
			if ( item == null ) {
				return null;
			}
			// netId defaults to 0 when the caller has no network identity to give.
			item.SetNetId( netId );
			return item;
		}


		/// <summary>
		/// アイテムの取得エフェクトの取得.
		/// </summary>
		public static GameObject GetItemGetEffect( BomType.ITEM_TYPE type ) {
			// Reads the effect from the prefab's own Item component, so it works before any
			// instance of this type exists; any failed step returns null.
			type = Item.FilterItemType( type );

			GameObject prefab = GetItemPrefab( type );
			if ( prefab == null ) { 
				return null;
			}
			Item item = prefab.GetComponent<Item>();
			if ( item == null ) {
				return null;
			}
			return item.GetItemGetEffect();
		}
	
	
		/// <summary>
		/// アイテムの取得音の取得.
		/// </summary>
		public static string GetItemGetSound( BomType.ITEM_TYPE type ) {
			// Same lookup path as GetItemGetEffect, but returns the prefab's pickup sound label.
			type = Item.FilterItemType( type );

			GameObject prefab = GetItemPrefab( type );
			if ( prefab == null ) { 
				return null;
			}
			Item item = prefab.GetComponent<Item>();
			if ( item == null ) {
				return null;
			}
			return item.GetItemGetSound();
		}


		/// <summary>
		/// プレハブを取得.
		/// </summary>
		public static GameObject GetItemPrefab( BomType.ITEM_TYPE type ) {
			// NON has no prefab, so it returns null before the background or the table is
			// consulted.
			type = Item.FilterItemType( type );
			if ( type == BomType.ITEM_TYPE.NON ) {
				return null;
			}
	
			CommonWork work = BomGameEngine.GetCommonWork();
			MainBackGround bg = work.MainBackGround;
			// The background decides between retro and normal prefabs; without it no prefab is
			// returned.
			if ( bg == null ) {
				return null;
			}

			PrefabData data = null;
			// A type with no entry in s_prefabList leaves data null and yields no prefab.
			s_prefabList.TryGetValue( type, out data );
			if ( data == null ) {
				return null;
			}

			GameObject prefab = null;
			ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();
			// In retro mode the asset named with a _Retro suffix is tried first. Its result is
			// stored in the shared entry even when the load returned null, so later calls try the
			// retro load again and then fall through to the normal prefab.
			if ( bg.IsRetro() ) {
				if ( data.prefabRetro == null ) {
					prefab = resManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( data.name + "_Retro" ) ) as GameObject;
					data.prefabRetro = prefab;
				}
				else {
					prefab = data.prefabRetro;
				}
			}
			// Reached outside retro mode or when no retro prefab was found. The normal prefab is
			// loaded on first use and cached in the shared entry; a failed load is not cached and
			// returns null.
			if ( prefab == null ) {
				if ( data.prefab == null ) {
					prefab = resManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( data.name ) ) as GameObject;
					if ( prefab == null ) {
						return null;
					}
					data.prefab = prefab;
				}
				else {
					prefab = data.prefab;
				}
			}
			return prefab;
		}


		/// <summary>
		/// アイテムのキャッシュを読み込みを行う.
		/// </summary>
		/// <param name="type">アイテム・タイプ.</param>
		/// <param name="num">数.</param>
		public static void CacheItem( BomType.ITEM_TYPE type, int num ) {
			// Resolving the prefab also fills the static cache. The prefab's Item component then
			// reserves its pickup effect, and the pool is asked to prepare num copies. A missing
			// prefab makes the call do nothing.
			GameObject prefab = GetItemPrefab( type );
			if ( prefab == null ) {
				return;
			}
			Item item = prefab.GetComponent<Item>();
			if ( item != null ){
				item.LoadCacheData();
			}
			PrefabPool.ReserveAsync( prefab, num );
		}


		/// <summary>
		/// アイテム・タイプの変換（２次元配置用）.
		/// </summary>
		public static BomType.ITEM_TYPE FilterItemType( BomType.ITEM_TYPE type ) {
			// Only the three random types are rewritten; every other value is returned unchanged.
			BomType.ITEM_TYPE out_type = type;
			switch ( type ) {
			case BomType.ITEM_TYPE.RANDOM_BASE_UP:
				// With int bounds, UnityEngine.Random.Range excludes the maximum, so this picks
				// enum value 1, 2 or 3 with equal chance on each call.
				out_type = (BomType.ITEM_TYPE)( 1 + UnityEngine.Random.Range( 0, 3 ) );
				break;

			case BomType.ITEM_TYPE.RANDOM_BASE_DOWN:
				// Same roll, offset to enum value 11, 12 or 13.
				out_type = (BomType.ITEM_TYPE)( 11 + UnityEngine.Random.Range( 0, 3 ) );
				break;

			case BomType.ITEM_TYPE.RANDOM_COIN:
				out_type = BomType.ITEM_TYPE.COIN;
				// Range(0, 100) yields 0 to 99, so only 0 to 9 pick the big coin: a 10% chance,
				// otherwise a plain coin.
				if ( UnityEngine.Random.Range( 0, 100 ) < 10 ) {
					out_type = BomType.ITEM_TYPE.COIN_BIG;
				}
				break;
			}
			return out_type;
		}


		/// <summary>
		/// アイテムは下位アイテムかを確認する.
		/// </summary>
		public static bool IsDownItem( BomType.ITEM_TYPE itemType ) {
			// The type is filtered first, so a random type is judged by a fresh roll rather than
			// by its own value.
			itemType = Item.FilterItemType( itemType );

			return ( itemType == BomType.ITEM_TYPE.BOM_DOWN ||
					 itemType == BomType.ITEM_TYPE.FIRE_DOWN ||
					 itemType == BomType.ITEM_TYPE.SPEED_DOWN ||
					 itemType == BomType.ITEM_TYPE.SKUL );
		}


		/// <summary>
		/// アイテムは不滅アイテムかを確認する.
		/// </summary>
		public static bool IsImotalItem( BomType.ITEM_TYPE itemType ) {
			// SKUL is both a down item and immortal. Immortal items are thrown away by Lost
			// instead of being destroyed.
			itemType = Item.FilterItemType( itemType );
	
			return ( itemType == BomType.ITEM_TYPE.SKUL ||
					 itemType == BomType.ITEM_TYPE.KEY ||
					 itemType == BomType.ITEM_TYPE.KEY_SKUL ||
					 itemType == BomType.ITEM_TYPE.CROWN ||
					 itemType == BomType.ITEM_TYPE.CROWN_WARP ||
					 itemType == BomType.ITEM_TYPE.CROWN_SPEED ||
					 itemType == BomType.ITEM_TYPE.DOOR ||
					 itemType == BomType.ITEM_TYPE.STAR );
		}


		/// <summary>
		/// アイテムはキーアイテムかを確認する.
		/// </summary>
		public static bool IsKeyItem( BomType.ITEM_TYPE itemType ) {
			// Same list as IsImotalItem without SKUL. When key items run out of bounces or leave
			// the game area, GetNextThrowParam sends them to an empty cell instead of ending the
			// throw.
			itemType = Item.FilterItemType( itemType );

			return ( itemType == BomType.ITEM_TYPE.KEY ||
					 itemType == BomType.ITEM_TYPE.KEY_SKUL ||
					 itemType == BomType.ITEM_TYPE.CROWN ||
					 itemType == BomType.ITEM_TYPE.CROWN_WARP ||
					 itemType == BomType.ITEM_TYPE.CROWN_SPEED ||
					 itemType == BomType.ITEM_TYPE.DOOR ||
					 itemType == BomType.ITEM_TYPE.STAR );
		}


		/// <summary>
		/// Awake.
		/// </summary>
		protected override void Awake() {
			base.Awake();
		}


		/// <summary>
		/// Start.
		/// </summary>
		protected override void Start() {
			base.Start();

			// Queues initialization; Update keeps running it, ahead of every other category, until
			// the category is empty.
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new TaskManager.Task( Task_Initialize ) );
		}


		/// <summary>
		/// Update.
		/// </summary>
		protected override void Update() {
			base.Update();

			// 初期化
			if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) {
				// If initialization is still queued after running, the frame ends here and no
				// other task runs.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
				if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) ) ) {
					return;
				}
			}

            // Pause halts every category from 1 upward, including get checks and throws, but never
            // initialization.
            if( IsPause() ) {
                return;
            }

			// Starts at 1 to skip INITIALIZE, which is handled above. Categories run in enum
			// order, so STATE runs before GET_CHECK and THROW before SHAKE within one frame.
			for ( int i = 1, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i ) {
				m_taskManager.Execute( i );
			}
		}


		/// <summary>
		/// コリジョン検知可能イベント.
		/// </summary>
		public override void OnUnitCollisionEnter2D( UnitCollisionData colData ) {
			base.OnUnitCollisionEnter2D( colData );
		}


		/// <summary>
		/// ユニット種別の判定用.
		/// </summary>
		protected override void Construct( BomType.UNIT_TYPE type ) {
			// A NON unit type is recorded as ITEM, so callers passing NON still register this unit
			// as an item.
			if ( type == BomType.UNIT_TYPE.NON ) {
				type = BomType.UNIT_TYPE.ITEM;
			}
			base.Construct( type );
		}


		/// <summary>
		/// リソースを含めたゲームオブジェクトの破棄開始.
		/// </summary>
		public override void DestroyUnitGameObject() {
			// The GameObject goes back to the prefab pool instead of being destroyed, which is why
			// ResetGameUnit has to restore all per-use state.
			PrefabPool.DestroyReuse( this.gameObject );
		}


		/// <summary>
		/// アプリ開始時のユニットの初期化イベント.
		/// </summary>
		public override void InitGameUnit() {
			base.InitGameUnit();
		}


		/// <summary>
		/// ゲームのリセット用.
		/// </summary>
		public override void ResetGameUnit() {
			// Restores a pooled instance: graphics and pickup are re-enabled, every queued task is
			// dropped, and initialization is queued again so the next Update sets the item up
			// afresh.
			lock( this ) {
				base.ResetGameUnit();

				SetGraphicsEnable( true );
				m_itemGetEnable = true;

				m_taskManager.RemoveAll();
				m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, new TaskManager.Task( Task_Initialize ) );

				// ネット用リセット
				m_netInfo = new NetInfo();

				// The shadow stays hidden until a throw's shadow task shows it.
				SetShadowEnable( false );
			}
		}


		/// <summary>
		/// キャッシュ・データを読み込み完了イベント.
		/// </summary>
		public override void LoadCacheData() {
			// Skips all work once the cache is marked loaded.
			if ( IsCacheLoaded() ) {
				return;
			}
			base.LoadCacheData();

			if ( m_getEffect != null ) {
				// One pooled copy of the pickup effect is reserved alongside the item itself.
				PrefabPool.ReserveAsync( m_getEffect, 1 );
			}
		}
	
	
		/// <summary>
		/// 投げるの向き取得.
		/// </summary>
		protected virtual Vector2 GetThrowDir( Vector2 forceDir, int length ) {
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
	
			// Without a generator from InitRandom, the method falls back to a right-pointing
			// direction.
			if ( m_throwRand == null ) {
				return Vector2.right;
			}
			forceDir = GetUtility.GetLongDirNormal( forceDir );

			Vector2[] dirList = null;
			// With no force, all four axis directions are candidates. Otherwise the candidates are
			// forceDir plus its two component-swapped forms, one of them negated. For forceDir (1,
			// 0) that gives (1, 0), (0, 1) and (0, -1): forward and both sides, never straight
			// back.
			if ( forceDir == Vector2.zero ) {
				dirList = new Vector2[]{
					Vector3.left,
					Vector2.right,
					Vector2.up,
					-Vector2.up
				};
			}
			else {
				dirList = new Vector2[]{
					new Vector2( forceDir.x, forceDir.y ),
					new Vector2( forceDir.y, forceDir.x ),
					new Vector2( -forceDir.y, -forceDir.x ),
				};
			}
	
			List<Vector2> enableDirList = new List<Vector2>( dirList.Length );
			List<Vector2> disableDirList = new List<Vector2>( dirList.Length );
			// Each candidate is tested at length cells from the cell under the item's core
			// position; candidates whose cell lies off the map are dropped from both lists.
			MapCell.Position playerPos = map.GetCellPos( GetCorePosition() );
			foreach ( Vector2 dir in dirList ) {
				MapCell.Position pos = playerPos + dir * length;
				MapCell cell = map.GetCell( pos );
				if ( cell == null ) {
					continue;
				}
				if ( !( IsUtility.IsThrowDownEnable( cell ) ) ) {
					disableDirList.Add( dir );
				}
				else {
					enableDirList.Add( dir );
				}
			}
	
			Vector2 out_dir = Vector2.zero;
			// A landable direction is always preferred. If none exists a blocked one is chosen, so
			// the item still flies and bounces on arrival. Zero comes back only when every
			// candidate cell was off the map.
			if ( enableDirList.Count == 0 ) {
				if ( 0 < disableDirList.Count ) {
					// m_throwRand is seeded from the network item ID when one exists, so the same
					// ID gives the same sequence of choices.
					int randomIndex = m_throwRand.Next( disableDirList.Count );
					out_dir = disableDirList[randomIndex];
				}
			}
			else {
				int randomIndex = m_throwRand.Next( enableDirList.Count );
				out_dir = enableDirList[randomIndex];
			}
	
			return out_dir;
		}


		/// <summary>
		/// 投げる情報.
		/// </summary>
		private struct ThrowParam {
			/// <summary>
			/// targetCellPos is the landing cell, and speed is the flight time in seconds, because
			/// Task_Throw divides elapsed seconds by it.
			/// </summary>
			public MapCell.Position targetCellPos;
			public float speed;

			/// <summary>
			/// popNum counts the remaining bounces; GetNextThrowParam decrements it, and at zero
			/// the chain ends or a key item is redirected.
			/// </summary>
			public int popNum;
			/// <summary>
			/// throwPow scales both the upward arc offset and the peak sprite scale in Task_Throw.
			/// </summary>
			public float throwPow;
			/// <summary>
			/// throwLen is the number of cells each bounce travels.
			/// </summary>
			public int throwLen;

			/// <summary>
			/// dir is the last flight direction; GetNextThrowParam passes it back to GetThrowDir as
			/// the force for the next bounce.
			/// </summary>
			public Vector2 dir;
		}


		/// <summary>
		/// アイテム・タイプの取得.
		/// </summary>
		public BomType.ITEM_TYPE GetItemType() {
			return m_itemType;
		}


		/// <summary>
		/// 不滅フラグの取得.
		/// </summary>
		public bool IsImmortal() {
			return m_isImmortal;
		}


		/// <summary>
		/// アイテム配置.
		/// </summary>
		public void SetItemPosition( MapCell.Position cellPos ) {
			// Cancels any flight and its shadow, then snaps the item to the centre of cellPos at
			// normal scale and z 0.
			lock( this ) {
				// 影削除
				m_taskManager.RemoveCategory( (int)TASK_TYPE.THROW );
				m_taskManager.RemoveCategory( (int)TASK_TYPE.SHADOW );
				if ( m_shadow != null ) {
					m_shadow.gameObject.SetActive( false );
				}

				CommonWork work = BomGameEngine.GetCommonWork();
				Vector2 put_pos = work.Map.GetCellCenterWorldPos( cellPos );

				this.SetCorePosition( put_pos );
				transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				this.SetPositionZ( 0.0f );

				if ( cellPos != this.GetCellPosition() ) {
					// アイテムの配置はすでにセルにアイテムが存在しているので、すべて削除
					work.Map.RemoveElementAll( this );
				}
				// Registers the item with the map again so that lookups by cell find it.
				work.Map.AddElement( this );

				// Pickup polling is only queued when it is not already running, so no duplicate
				// get-check task exists.
				if ( m_taskManager.IsEmpty( (int)TASK_TYPE.GET_CHECK ) ) { 
					m_taskManager.Add( (int)TASK_TYPE.GET_CHECK, new TaskManager.Task( Task_GetCheck ) );
				}
			}
		}


		/// <summary>
		/// ポーズ設定.
		/// </summary>
		public override void SetPause( bool enable ) {
			base.SetPause( enable );
			if ( m_animator != null ) {
				m_animator.speed = ( (enable)? 0.0f : 1.0f ); // アニメーション・ポーズ
			}
		}


		/// <summary>
		/// ネットワーク情報の設定.
		/// </summary>
		public void SetNetInfo( NetInfo info ) {
			m_netInfo = info;
			// Without battle item data, only the info is stored and the network ID is left
			// unchanged.
			if ( info.itemInfo == null ) {
				return;
			}
			this.SetNetId( info.itemInfo.ID );
		}


		/// <summary>
		/// ネットワーク情報の取得.
		/// </summary>
		public NetInfo GetNetInfo() {
			return m_netInfo;
		}


		/// <summary>
		/// アイテムの取得エフェクトの取得.
		/// </summary>
		public GameObject GetItemGetEffect() {
			return m_getEffect;
		}


		/// <summary>
		/// アイテムの取得音の取得.
		/// </summary>
		public string GetItemGetSound() {
			return m_soundParam.get;
		}


		/// <summary>
		/// アイテム取得音の変更.
		/// </summary>
		public void SetItemGetSound( string label ) {
			m_soundParam.get = label;
		}


		/// <summary>
		/// アイテムが消失するときに呼びます.
		/// </summary>
		public bool Lost( bool isDamage, Vector2 forceDir, bool isEffect = true ) {
			lock( this ) {
				// While the appear animation task is still queued, damage is refused and false
				// reports that nothing was lost.
				if ( isDamage ) {
					if ( m_taskManager.IsTaskType( (int)TASK_TYPE.ANIM, new TaskManager.Task( Task_AppearAnimation ) ) ) {
						return false;
					}
				}
				NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
				// Immortal items are thrown a default distance in a random direction instead of
				// being destroyed; a second Lost during the flight returns false.
				if ( m_isImmortal ) {
					if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) ) ) {
						return false;
					}
					CommonWork work = BomGameEngine.GetCommonWork();
					Map map = work.Map;
					MapCell.Position playerPos = map.GetCellPos( GetCorePosition() );
					// 投げテーブル設定
					InitRandom();
					// InitRandom reseeds from the network ID on each call, so an item with the
					// same ID repeats the same direction choice.
					ThrowParam throwParam;
					throwParam = new ThrowParam();
					throwParam.popNum = 10;
					throwParam.speed = 0.5f;
					throwParam.throwPow = 0.5f;
					// With THROW_LEN_DEFAULT of 2 and dir (1, 0), the target is two cells to the
					// right of the cell under the item.
					throwParam.throwLen = THROW_LEN_DEFAULT;
					throwParam.dir = GetThrowDir( forceDir, throwParam.throwLen );
					throwParam.targetCellPos = playerPos + throwParam.dir * THROW_LEN_DEFAULT;
					// A zero direction means every candidate cell was off the map, so the item is
					// destroyed instead and false is returned.
					if ( throwParam.dir == Vector2.zero ) {
						if ( netManager != null && netManager.IsNetworkBattle() ) {
							netManager.SendDestroy( this );
						}
						this.DestroyUnitGameObject();
						return false;
					}
					// In a network battle only the throw message is sent; no local throw task is
					// queued here.
					if ( netManager != null && netManager.IsNetworkBattle() ) {
						netManager.SendItemThrow( null, this.m_netInfo, this.GetCellPosition(), throwParam.targetCellPos );
					}
					else {
						m_taskManager.Add( (int)TASK_TYPE.THROW, new TaskManager.Task( Task_Throw ), throwParam );
					}
				}
				else if ( isEffect ) {
					// Mortal items play the Item_Destroy state through the effect task; a second
					// call while it runs returns false.
					if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.EFFECT ) ) ) {
						return false;
					}
					m_taskManager.Add( (int)TASK_TYPE.EFFECT, new TaskManager.Task( Task_DestroyEffect ), "Item_Destroy" );
				}
				else {
					// Without an effect, the item leaves at once after the network battle is
					// notified.
					if ( netManager != null && netManager.IsNetworkBattle() ) {
						netManager.SendDestroy( this );
					}
					this.DestroyUnitGameObject();
				}
				return true;
			}
		}


		/// <summary>
		/// ゲット処理.
		/// </summary>
		public bool ExecutePlayerGetItem( Player player ) {
			lock( this ) {
				// An item already playing its destroy effect cannot be collected again.
				if ( m_taskManager.IsTaskType( (int)TASK_TYPE.EFFECT, new TaskManager.Task( Task_DestroyEffect ) ) ) {
					return false;
				}

				// A door is skipped by players who do not hold a key, and a time item is skipped
				// by enemy bomber men.
				if ( m_itemType == BomType.ITEM_TYPE.DOOR && !( player.IsKey() ) ) {
					// ドアはキーアイテム持ち以外は無視
					return false;
				}

				if ( m_itemType == BomType.ITEM_TYPE.TIME && ( player is EnemyBomberMan ) ) {
					// 敵コンテニューは時計は無視
					return false;
				}

				CommonWork work = BomGameEngine.GetCommonWork();
				// The player receives the type, parameters and network info, the pickup sound
				// plays, and only the local main player's pickups are counted in the battle
				// result.
				player.SetItem( m_itemType, this.m_itemParam, true, m_netInfo );
				BomGameEngine.GetInstance().GetSoundEngine().Play( m_soundParam.get, 0.0f, 0 );
	
				if ( player == work.Player ) {
					BomGameEngine.GetCommonWork().PlayData.battleResult.CountItem( m_itemType, 1 ); // カウント
				}

				CreateGetEffect( player );
	
				if ( work != null && work.Map != null ) {
					// If the plain removal reports false, every map entry for this item is removed
					// instead.
					bool isRemove = work.Map.RemoveElement( this );
					if ( !( isRemove ) ) {
						work.Map.RemoveElementAll( this );
					}
				}
				// Queued without a state name, so Task_DestroyEffect returns the object to the
				// pool on its first run.
				m_taskManager.Add( (int)TASK_TYPE.EFFECT, new TaskManager.Task( Task_DestroyEffect ) );
				return true;
			}
		}


		/// <summary>
		/// 投げる.
		/// </summary>
		public bool Throw( MapCell.Position targetCellPos, float speed = 0.5f, int throwLen = 2, float throwPow = 0.5f ) {
			// Refused while a throw is already in flight.
			lock( this ) {
				// 投げテーブル設定
				if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) ) ) {
					return false;
				}
		
				CommonWork work = BomGameEngine.GetCommonWork();
				Map map = work.Map;
	
				InitRandom();
				ThrowParam throwParam;
				throwParam = new ThrowParam();
				throwParam.popNum = 10;
				throwParam.speed = speed;
				throwParam.throwPow = throwPow;
				throwParam.throwLen = throwLen;
				// dir is the unit vector from the item's world position to the target cell centre;
				// the flight path ignores it, and it only seeds the direction of later bounces.
				throwParam.dir = ( map.GetCellCenterWorldPos( targetCellPos ) - (Vector2)GetCorePosition() ).normalized;
				throwParam.targetCellPos = targetCellPos;
				m_taskManager.Add( (int)TASK_TYPE.THROW, new TaskManager.Task( Task_Throw ), throwParam );
	
				// The item leaves the map at launch; Task_Throw removes it again on its first
				// frame and re-adds it only when it lands on a cell that allows it.
				bool isRemove = work.Map.RemoveElement( this );
				if ( !( isRemove ) ) {
					work.Map.RemoveElementAll( this );
				}
				return true;
			}
		}


		/// <summary>
		/// ランダムに投げる.
		/// </summary>
		public void ThrowRandom( Vector2 forceDir, float speed = 0.5f, int throwLen = THROW_LEN_DEFAULT, float throwPow = 0.5f ) {
			lock( this ) {
				// 投げテーブル設定
				if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) ) ) {
					return;
				}
		
				CommonWork work = BomGameEngine.GetCommonWork();
				Map map = work.Map;
	
				// The start cell is the item's registered cell, and the target lies throwLen cells
				// away along the chosen direction.
				MapCell.Position itemPos = this.GetCellPosition();
				InitRandom();
				ThrowParam throwParam;
				throwParam = new ThrowParam();
				throwParam.popNum = 10;
				throwParam.speed = speed;
				throwParam.throwPow = throwPow;
				throwParam.throwLen = throwLen;
				throwParam.dir = GetThrowDir( forceDir, throwParam.throwLen );
				throwParam.targetCellPos = itemPos + throwParam.dir * throwLen;
				// A zero direction returns without throwing and leaves the item where it was.
				if ( throwParam.dir == Vector2.zero ) {
					return;
				}
				m_taskManager.Add( (int)TASK_TYPE.THROW, new TaskManager.Task( Task_Throw ), throwParam );
	
				bool isRemove = map.RemoveElement( this );
				if ( !( isRemove ) ) {
					map.RemoveElementAll( this );
				}
			}
		}


		/// <summary>
		/// 指定エリアにランダムで投げる.
		/// NOTE※movePosは回転方向に対して上下左右４方にのみ移動させる.
		/// </summary>
		public MapCell.Position ThrowRandomArea(
			MapCell.Position centerPos,
			MapCell.Position size,
			MapCell.Position[] noTargetPosList = null,
			float speed = 0.5f, int throwLen = THROW_LEN_DEFAULT, float throwPow = 0.5f
		) {
			lock( this ) {
				// 投げテーブル設定
				if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) ) ) {
					// Zero, not minus, is returned when a throw is already running.
					return MapCell.Position.zero;
				}
		
				MapCell.Position itemPos = this.GetCellPosition();
	
				MapCell.Position targetPos = GetUtility.GetRandomAreaPosition( centerPos, size, noTargetPosList, true );
				// A minus result from the area helper is passed straight back to the caller
				// without starting a throw.
				if ( targetPos == MapCell.Position.minus ) {
					return targetPos;
				}
				InitRandom();
				ThrowParam throwParam;
				throwParam = new ThrowParam();
				throwParam.popNum = 10;
				throwParam.speed = speed;
				throwParam.throwPow = throwPow;
				throwParam.throwLen = throwLen;
				throwParam.targetCellPos = targetPos;
	
				MapCell.Position diffPos = throwParam.targetCellPos - itemPos;
				// dir comes from the cell offset: a target two cells right and one up gives (2,
				// 1), normalized to about (0.894, 0.447).
				throwParam.dir = new Vector2( diffPos.x, diffPos.y ).normalized;
	
				// A target equal to the item's own cell gives a zero direction, and zero is
				// returned without throwing.
				if ( throwParam.dir == Vector2.zero ) {
					return MapCell.Position.zero;
				}
				m_taskManager.Add( (int)TASK_TYPE.THROW, new TaskManager.Task( Task_Throw ), throwParam );
	
				CommonWork work = BomGameEngine.GetCommonWork();
				bool isRemove = work.Map.RemoveElement( this );
				if ( !( isRemove ) ) {
					work.Map.RemoveElementAll( this );
				}
				return throwParam.targetCellPos;
			}
		}
		
	
		/// <summary>
		/// アイテムのゲット可能フラグの設定.
		/// </summary>
		public void SetItemGetEnable( bool enable ) {
			// While false, Task_GetCheck returns early every frame, so no player can collect the
			// item.
			m_itemGetEnable = enable;
		}


		/// <summary>
		/// アイテム・パラメタの設定.
		/// </summary>
		public void SetItemParam( Param param ) {
			m_itemParam = param;
		}
		public Param GetParam() {
			return m_itemParam;
		}


		/// <summary>
		/// 出現アニメーションの設定.
		/// </summary>
		public void PlayAnimationAppear() {
			// Graphics stay hidden until the first run of Task_AppearAnimation shows them and
			// starts the Item_Appear state.
			this.SetGraphicsEnable( false );
			m_taskManager.Add( (int)TASK_TYPE.ANIM, new TaskManager.Task( Task_AppearAnimation ) );
		}
		public bool IsAppearAnimation() {
			return m_taskManager.IsTaskType( (int)TASK_TYPE.ANIM, new TaskManager.Task( Task_AppearAnimation ) );
		}


		/// <summary>
		/// 破棄アニメーション.
		/// </summary>
		public bool IsDestroyAnimation() {
			return m_taskManager.IsTaskType( (int)TASK_TYPE.EFFECT, new TaskManager.Task( Task_DestroyEffect ) );
		}


		/// <summary>
		/// フォール確認.
		/// </summary>
		public bool IsFall() {
			// True while the fall task started by FallOut occupies the STATE category.
			return m_taskManager.IsTaskType( (int)TASK_TYPE.STATE, new TaskManager.Task( Task_Fall ) );
		}


		/// <summary>
		/// スロー確認.
		/// </summary>
		public bool IsThrow() {
			return !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) );
		}
		
 
		/// <summary>
		/// パラメタ設定.
		/// </summary>
		protected void InitializeParam( BomType.ITEM_TYPE itemType ) {
			// The immortal and key flags are cached from the type here; Lost and GetNextThrowParam
			// read the cached flags, so changing m_itemType without calling this leaves them
			// stale.
			m_itemType = itemType;
			m_isImmortal = Item.IsImotalItem( m_itemType );
			m_isKeyItem = Item.IsKeyItem( m_itemType );
		}


		/// <summary>
		/// 何もないセルを探して取得.
		/// </summary>
		protected MapCell GetEmptyCell() {
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
			MapCell.Position mapSize = map.GetMapSize();
			// Starts at a random cell and wraps in both axes, visiting every cell once. On a 3 by
			// 2 map starting at (2, 1), the order is (2,1), (2,0), (0,1), (0,0), (1,1), (1,0).
			// m_throwRand must already be set by InitRandom.
			int x = m_throwRand.Next( mapSize.x ); // 乱数で交差位置から探索
			int y = m_throwRand.Next( mapSize.y );
			for ( int i = 0; i < mapSize.x; ++i ) {
				for ( int j = 0; j < mapSize.y; ++j ) {
					MapCell cell = map.GetCell( new MapCell.Position( x, y ) );
					if ( IsUtility.IsThrowDownEnable( cell ) ) {
						return cell;
					}
					y = ( y + 1 ) % mapSize.y;
				}
				x = ( x + 1 ) % mapSize.x;
			}
			// Null means no cell on the map allows an item to land.
			return null;
		}


		/// <summary>
		/// ネットワーク用の初期化.
		/// </summary>
		protected void InitRandom() {
			// Without network item data the generator is created with no seed; with data, the item
			// ID is the seed, so every run with that ID draws the same directions.
			if ( m_netInfo.itemInfo == null ) {
				m_throwRand = new System.Random();
			}
			else {
				m_throwRand = new System.Random( (int)( m_netInfo.itemInfo.ID ) );
			}
		}


		/// <summary>
		/// 落下状態（マップ外）.
		/// </summary>
		protected void FallOut() {
			lock( this ) {
				// Any running state task is replaced, and the fall lasts 0.5 seconds.
				m_taskManager.RemoveCategory( (int)TASK_TYPE.STATE );
				float speed = 0.5f;
				m_taskManager.Add( (int)TASK_TYPE.STATE, new TaskManager.Task( Task_Fall ), speed );
			}
		}


		/// <summary>
		/// シャドーのActive設定.
		/// </summary>
		private void SetShadowEnable( bool enable ) {
			if ( m_shadow == null ) {
				return;
			}
			m_shadow.gameObject.SetActive( enable );
			GameObject root_2d = GetUnitGraphics2DObject();
			if ( root_2d != null ) {
				if ( enable ) {
					// While shown, the shadow sits one unit further along z than the 2D graphics
					// root; when hidden it is put back at z 0.
					m_shadow.SetPositionZ( root_2d.transform.position.z + 1.0f );
				}
				else {
					m_shadow.SetPositionZ( 0.0f );
				}
			}
		}


		/// <summary>
		/// ゲットエフェクトの作成.
		/// </summary>
		private void CreateGetEffect( Player p ) {
			// Falls back to the prefab's effect for this type when the instance has none; if
			// neither exists, no effect is created.
			if ( m_getEffect == null ) {
				m_getEffect = Item.GetItemGetEffect( m_itemType );
				if ( m_getEffect == null ) {
					return;
				}
			}
			// The copy is parented to the collecting player, so it follows that player as they
			// move.
			GameObject copy = Instantiate2D( m_getEffect, p.GetCorePosition() );
			copy.transform.parent = p.transform;
		}


		/// <summary>
		/// キー系アイテムで、投げるの方向と終了位置を設定.
		/// </summary>
		private ThrowParam GetEmptyCellThrowParam( ThrowParam throwParam, Vector2 targetPos ) {
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
			MapCell cell = this.GetEmptyCell();
			// When no landable cell exists, the map's middle cell is used; on a 15 by 13 map,
			// integer division makes that (7, 6).
			if ( cell == null ) {
				cell = map.GetCell( new MapCell.Position( map.GetMapSize().x / 2, map.GetMapSize().y / 2 ) );
			}
			// dir points from the last landing point to the chosen cell centre.
			throwParam.dir = ( cell.GetWorldRect().center - targetPos ).normalized;
			throwParam.targetCellPos = cell.GetPosition();
			return throwParam;
		}


		/// <summary>
		/// 次に投げるアイテムの方向や情報を取得.
		/// </summary>
		private ThrowParam GetNextThrowParam( ThrowParam throwParam, Vector2 targetPos ) {
			CommonWork work = BomGameEngine.GetCommonWork();
			Map map = work.Map;
	
			ThrowParam out_throwParam;
			out_throwParam = new ThrowParam();
			// Copies the incoming bounce, spends one bounce, and picks the next direction with the
			// previous one as force, so the item moves forward or sideways and never straight
			// back.
			out_throwParam = throwParam;
			out_throwParam.popNum--;
			out_throwParam.dir = GetThrowDir( throwParam.dir, throwParam.throwLen );
			// The next target is measured from the cell of the last landing point: landing in (4,
			// 5) with dir (0, 1) and throwLen 2 gives (4, 7).
			out_throwParam.targetCellPos = map.GetCellPos( targetPos ) + out_throwParam.dir * out_throwParam.throwLen;
			// Out of bounces: key items get one more flight to an empty cell with popNum 1, and
			// other items get popNum 0, which makes Task_Throw destroy them.
			if ( out_throwParam.popNum <= 0 ) {
				if ( m_isKeyItem ) {
					out_throwParam = GetEmptyCellThrowParam( out_throwParam, targetPos );
					out_throwParam.popNum = 1;
				}
				else {
					out_throwParam.popNum = 0;
				}
			}
			else {
				// A target outside the game area ends the chain in the same way as running out of
				// bounces.
				if ( !( map.IsInnerGameArea( out_throwParam.targetCellPos ) ) ) {
					if ( m_isKeyItem ) {
						out_throwParam = GetEmptyCellThrowParam( out_throwParam, targetPos );
						out_throwParam.popNum = 1;
					}
					else {
						out_throwParam.popNum = 0;
					}
				}
			}
			return out_throwParam;
		}


		/// <summary>
		/// 初期化.
		/// </summary>
		private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				// Returning false keeps this task queued, so Update retries it on the next frame
				// until the setup below completes.
				if ( IsInitialized() ) {
					return true;
				}
		
				if ( BomGameEngine.GetInstance() == null ) {
					return false;
				}
		
				CommonWork work = BomGameEngine.GetCommonWork();
				// Waits for the common work, the map and an active main player before anything
				// else is set up.
				if ( work == null || work.Map == null || work.Player == null || !( work.Player.gameObject.activeSelf ) ) {
					return false;
				}

				GameObject graph2d = GetUnitGraphics2DObject();
				// The animator comes from the 2D graphics object, which has to exist by this
				// point.
				m_animator = graph2d.GetComponent<Animator>();
				// The shadow is loaded once and kept across pool reuse; ResetGameUnit only hides
				// it.
				if ( m_shadow == null ) {
					m_shadow = LoadShadow();
				}
				SetShadowEnable( false );

				// アイテムのゲットエフェクトの初期化
				if ( this is HatenaItem ) {
					// Only HatenaItem instances refresh their pickup effect from the prefab table,
					// and only here.
					m_getEffect = GetItemGetEffect( this.m_itemType );
				}

				// ゲット確認処理の開始
				if ( m_taskManager.IsEmpty( (int)TASK_TYPE.GET_CHECK ) ) { 
					m_taskManager.Add( (int)TASK_TYPE.GET_CHECK, new TaskManager.Task( Task_GetCheck ) );
				}
		
				// おいてあるオブジェクトの場合
				if ( m_itemType == BomType.ITEM_TYPE.SKUL && m_taskManager.IsEmpty( (int)TASK_TYPE.SHAKE ) ) { 
					// Only skull items get the idle wait-and-shake loop.
					m_taskManager.Add( (int)TASK_TYPE.SHAKE, new TaskManager.Task( Task_AnimStartCheck ) );
				}
		
				// ネットワーク消失タイミング補正
				m_lostWaitFrame = 1; 
				// m_lostWaitFrame is the minimum number of runs of the appear task before it can
				// finish; temp data can raise it above 1 but never lower it.
				if ( work.TempData.lostWaitFrame > 1 ) {
					m_lostWaitFrame = work.TempData.lostWaitFrame;
				}
				this.InitializeFinished();
				return true;
			}
		}


		/// <summary>
		/// プレイヤーに取得されているのか確認を行う.
		/// </summary>
		private bool Task_GetCheck( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				// No pickup happens while pickup is disabled or the item is in flight; returning
				// false keeps the check polling.
				if ( !( m_itemGetEnable ) || !( m_taskManager.IsEmpty( (int)TASK_TYPE.THROW ) ) ) {
					return false;
				}

				CommonWork work = BomGameEngine.GetCommonWork();
				if ( work == null ) {
					return false;
				}
				Map map = work.Map;
				if (  map == null || work.Player == null || !( work.Player.gameObject.activeSelf ) ) {
					return false;
				}
		
				Player getPlayer = null;
				// The living main player on the item's cell collects first; otherwise the first
				// living sub player on that cell, in list order, collects.
				MapCell.Position itemPos = GetCellPosition();
				if ( work.Player != null ) {
					MapCell.Position playerPos = work.Player.GetCellPosition();
					if ( !( work.Player.IsDead() ) && playerPos == itemPos ) {
						getPlayer = work.Player;
					}
				}
				if ( getPlayer == null ) {
					foreach ( Player sub in work.SubPlayer ) {
						if ( sub == null || sub.IsDead() || sub.GetCellPosition() != itemPos ) {
							continue;
						}
						getPlayer = sub;
						break;
					}
				}
				if ( getPlayer != null ) {
					// バリアに当たった場合
					if ( getPlayer.GetStatusData().equipBarrier ) {
						// A player with a barrier knocks a skull away through Lost, and because
						// skulls are immortal it is thrown rather than collected.
						BomType.ITEM_TYPE type = m_itemType;
						switch ( type ) {
						// 消えるアイテム
						case BomType.ITEM_TYPE.SKUL:
							Lost( true, getPlayer.GetCharacterDir(), true );
							return true;
						}
					}

					// キーアイテムを守る場合
					if ( getPlayer.GetStatusData().key ) {
						// A player already holding a key knocks further KEY or KEY_SKUL items away
						// in the same way.
						if ( m_itemType == BomType.ITEM_TYPE.KEY || m_itemType == BomType.ITEM_TYPE.KEY_SKUL ) {
							this.Lost( true, getPlayer.GetCharacterDir(), true );
							return true;
						}
					}

					// ドア判定（取得していなければスルー）
					if ( m_itemType == BomType.ITEM_TYPE.DOOR && !( getPlayer.IsKey() ) ) {
						return false;
					}

					// ネットワーク対応
					NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
					// In a network battle the item leaves the map, is hidden and is reported;
					// ExecutePlayerGetItem is not called on this path.
					if ( netManager != null && netManager.IsNetworkBattle() ) {
						// ネットワークに削除通知
						if ( work != null && work.Map != null ) {
							bool isRemove = work.Map.RemoveElement( this );
							if ( !( isRemove ) ) {
								work.Map.RemoveElementAll( this );
							}
						}
	
						this.SetGraphicsEnable( false );
						netManager.SendItem( getPlayer, this );
					}
					else {
						// Locally the pickup runs at once; if it is refused, the check keeps
						// polling.
						bool isExecute = ExecutePlayerGetItem( getPlayer );
						if ( !( isExecute ) ) {
							return false;
						}
					}
					// Returning true ends this polling task after a pickup, a knock-away or a
					// network report.
					return true;
				}
				
				return false;
			}
		}


		/// <summary>
		/// @param tParam 破棄時のエフェクトアニメーションのステート名
		/// </summary>
		private bool Task_DestroyEffect( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
				// Without an animator or a state name there is nothing to play, so the item goes
				// back to the pool on the first run.
				if ( m_animator == null || tParam == null ) {
					if ( netManager != null && netManager.IsNetworkBattle() ) {
						netManager.SendDestroy( this );
					}
					this.DestroyUnitGameObject();
					return true;
				}

				// On the first run the network destroy is sent and the named state starts; later
				// runs wait for IsAnimationFinished.
				if ( nExecNum == 1 ) {
					SendNetDestroy();

					string animStateName = (string)tParam;
					if ( m_animator != null ) {
						m_animator.Play( animStateName );
					}
					return false;
				}
				if ( !( IsUtility.IsAnimationFinished( m_animator ) ) ) {
					return false;
				}
				// The object returns to the pool only after the animation has finished.
				if ( netManager != null && netManager.IsNetworkBattle() ) {
					netManager.SendDestroy( this );
				}
				this.DestroyUnitGameObject();
				return true;
			}
		}


		/// <summary>
		/// アイテム出現アニメーション.
		/// </summary>
		private bool Task_AppearAnimation( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				// The first run reveals the graphics hidden by PlayAnimationAppear and starts the
				// appear state.
				if ( nExecNum == 1 ) {
					SetGraphicsEnable( true );
					if ( m_animator != null ) {
						m_animator.Play( "Item_Appear" );
					}
					return false;
				}
				if ( m_animator != null ) {
					AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo( 0 );
					// Keeps waiting while normalized time is strictly between 0 and 1; a time of
					// exactly 0, or 1 and above, counts as done.
					if ( 0.0f < info.normalizedTime && info.normalizedTime < 1.0f ) {
						return false;
					}
				}
				// Even after the animation ends, the task lasts at least m_lostWaitFrame runs, and
				// damage from Lost is refused during that time.
				if ( nExecNum < m_lostWaitFrame ) {
					return false;
				}
				return true;
			}
		}


		/// <summary>
		/// 投げる処理.
		/// </summary>
		private bool Task_Throw( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				// A missing parameter ends the task at once.
				if ( tParam == null ) {
					return true;
				}
				ThrowParam throwParam = (ThrowParam)( tParam );

				CommonWork work = BomGameEngine.GetCommonWork();
				Map map = work.Map;
		
				// First frame: the item leaves the map, stores its launch position as task-local
				// data, lifts to z -50, and restarts the shadow task with the same parameters.
				if ( nExecNum == 1 ) {
					bool isRemove = work.Map.RemoveElement( this );
					if ( !( isRemove ) ) {
						work.Map.RemoveElementAll( this );
					}
					m_taskManager.SetLocalData( tThis, (Vector2)GetCorePosition() );
					this.SetPositionZ( -50.0f );

					m_taskManager.RemoveCategory( (int)TASK_TYPE.SHADOW );
					m_taskManager.Add( (int)TASK_TYPE.SHADOW, new TaskManager.Task( Task_ThrowShadow ), throwParam );
				}

				// t runs from 0 to 1 over throwParam.speed seconds; with speed 0.5 it reaches 1
				// after half a second.
				float t = fExecSec / throwParam.speed;
				Vector2 before_pos = (Vector2)( m_taskManager.GetLocalData( tThis ) );
				Vector2 target_pos = map.GetWorldRect( throwParam.targetCellPos ).center;
				if ( 1.0f <= t ) {
					NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
					// itemCell is read before the snap to the target, so it is the cell under the
					// item's last arc position.
					MapCell itemCell = map.GetCell( map.GetCellPos( GetCorePosition() ) );

					SetCorePosition( target_pos );
					transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
					this.SetPositionZ( 0.0f );
					// Landing on a FallBlock cell starts the fall task instead of any further
					// bounce.
					if ( itemCell != null && itemCell.IsUnit<FallBlock>() ) {
						this.FallOut();
						return true;
					}

					// On a landable cell, a local game re-registers the item and resumes pickup
					// polling. A network battle instead computes a next bounce and either pauses
					// the item and reports it, or destroys it when no bounces remain.
					if ( IsUtility.IsThrowDownEnable( itemCell ) ) {
						if ( netManager != null && netManager.IsNetworkBattle() ) {
							ThrowParam nextParam;
							nextParam = new ThrowParam();
							nextParam = GetNextThrowParam( throwParam, target_pos );
							if ( 0 < nextParam.popNum ) {
								SetPause( true );
								netManager.SendItemBound( this.m_netInfo, this.GetCellPosition(), nextParam.targetCellPos );
							}
							else {
								if ( netManager != null && netManager.IsNetworkBattle() ) {
									netManager.SendDestroy( this );
								}
								this.DestroyUnitGameObject();
							}
						}
						else {
							map.AddElement( this );
							if ( m_taskManager.IsEmpty( (int)TASK_TYPE.GET_CHECK ) ) {
								m_taskManager.Add( (int)TASK_TYPE.GET_CHECK, new TaskManager.Task( Task_GetCheck ) );
							}
						}
					}
					else {
						// On a blocked cell, the next bounce is queued with AddNext in the same
						// category, or the item is destroyed when no bounces remain.
						ThrowParam nextParam;
						nextParam = new ThrowParam();
						nextParam = GetNextThrowParam( throwParam, target_pos );
		
						if ( 0 < nextParam.popNum ) {
							m_taskManager.AddNext( (int)TASK_TYPE.THROW, new TaskManager.Task( Task_Throw ), nextParam );
						}
						else {
							if ( netManager != null && netManager.IsNetworkBattle() ) {
								netManager.SendDestroy( this );
							}
							this.DestroyUnitGameObject();
						}
					}
					return true;
				}
	
				// Scale y_slope grows from 1 to 1 + throwPow times the vertical part of the
				// direction at the midpoint and then shrinks back. With throwPow 0.5, a vertical
				// throw peaks at 1.5 and a horizontal one stays at 1.
				Vector2 tmp_dir = ( before_pos - target_pos ).normalized;
				float y_slope = 1.0f;
				float high = 0.0f;
				if ( t < 0.5f ) {
					high = t / 0.5f;
					y_slope = 1.0f + high * throwParam.throwPow * Mathf.Abs( tmp_dir.y );
				}
				else {
					float next_t = ( t - 0.5f ) / 0.5f;
					high = 1.0f + next_t;
					y_slope = 1.0f + ( 1.0f - next_t ) * throwParam.throwPow * Mathf.Abs( tmp_dir.y );
				}
				// high runs from 0 to 1 in the first half and from 1 to 2 in the second before
				// being passed through Mathf.Sin scaled by Math2D.R_PI_H.
				high = Mathf.Sin( Math2D.R_PI_H * high );
	
				// Position moves linearly from launch to target with t, plus an upward offset of
				// throwPow times that sine value; z is kept.
				Vector2 pow = Vector2.up * throwParam.throwPow * high;
				Vector2 dist = ( target_pos - before_pos ) * t;
				Vector2 next_pos = before_pos + dist + pow;
				SetCorePosition( new Vector3( next_pos.x, next_pos.y, transform.position.z ) );
				transform.localScale = new Vector3( y_slope, y_slope, 1.0f );
				return false;
			}
		}


		/// <summary>
		/// @ param tParam
		/// 0 : それ以外のタイプ、落ちる処理.
		/// float : 落ちるスピードを光にする.
		/// </summary>
		private bool Task_Fall( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				// -- speed -- //
				float speed = 1.0f;
				// tParam overrides the default one-second fall; FallOut passes 0.5.
				if ( tParam != null ) {
					speed = (float)( tParam );
				}
				// -- speed -- //
		
				float t = fExecSec / speed;
				// Immortal items skip the shrink and go straight to Lost, which throws them again.
				// Mortal items shrink over speed seconds and are then destroyed directly in a
				// network battle, or through Lost's Item_Destroy effect otherwise.
				if ( 1.0f <= t || m_isImmortal ) {
					NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
					if ( netManager != null && netManager.IsNetworkBattle() && !( m_isImmortal ) ) {
						netManager.SendDestroy( this );
						this.DestroyUnitGameObject();
						return true;
					}
					this.Lost( false, Vector2.zero );
					return true;
				}
				// Scale shrinks linearly; at t 0.25 it is 0.75.
				float y_slope = 1.0f - t;
				transform.localScale = new Vector3( y_slope, y_slope, 1.0f );
				return false;
			}
		}


		/// <summary>
		/// 影の表示処理.
		/// </summary>
		private bool Task_ThrowShadow( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			lock( this ) {
				CommonWork work = BomGameEngine.GetCommonWork();
				Map map = work.Map;
	
				if ( tParam == null || m_shadow == null  ) {
					return true;
				}
				ThrowParam throwParam = (ThrowParam)( tParam );
		
				if ( nExecNum == 1 ) {
					// The shadow starts at the centre of the item's registered cell, slides
					// linearly to the target cell centre in the same time as the throw, and then
					// hides.
					m_taskManager.SetLocalData( tThis, map.GetCellCenterWorldPos( GetCellPosition() ) );
					SetShadowEnable( true );
				}
				Vector3 before_pos = (Vector2)( m_taskManager.GetLocalData( tThis ) );

				float t = fExecSec / throwParam.speed;
				if ( 1.0f <= t ) {
					SetShadowEnable( false );
					return true;
				}
				Vector3 target_pos = (Vector3)( map.GetCellCenterWorldPos( throwParam.targetCellPos ) );
				m_shadow.SetCorePosition( before_pos + ( target_pos - before_pos ) * t );
				return false;
			}
		}


		/// <summary>
		/// ゆれる状態を効かせるための開始状態を確認するタスク.
		/// </summary>
		private bool Task_AnimStartCheck( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			// Waits until no appear animation runs, no throw is in flight, and this check has run
			// for 5 seconds, then hands over to a 0.5-second shake.
			if ( !( m_taskManager.IsEmpty( (int)TASK_TYPE.ANIM ) ) ) {
				return false;
			}
			if ( IsThrow() ) {
				return false;
			}
			if ( fExecSec < 5.0f ) {
				return false;
			}
			m_taskManager.Add( (int)TASK_TYPE.SHAKE, new TaskManager.Task( Task_ShakeAnim ), 0.5f );
			return true;
		}


		/// <summary>
		/// ゆれる状態を表現する処理.
		/// </summary>
		/// <param name="tParam">1.0fで1秒ごとに実行される</param>
		private bool Task_ShakeAnim( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam ) {
			Vector3 basePos = Vector3.zero;

			GameObject g = GetUnitGraphics2DObject();
			float execSpeedSecond = 1.0f;
			if ( tParam != null ) {
				execSpeedSecond = (float)( tParam );
			}
			
			// A throw interrupts the shake: the graphics are re-centred and the start check is
			// queued again, so the wait starts over.
			if ( IsThrow() ) {
				g.transform.localPosition = new Vector3( basePos.x, basePos.y, g.transform.localPosition.z );
				m_taskManager.Add( (int)TASK_TYPE.SHAKE, new TaskManager.Task( Task_AnimStartCheck ) );
				return true;
			}
			
			float t = fExecSec / execSpeedSecond;
			if ( 1.0f <= t ) {
				// When the shake ends, the graphics are re-centred and the start check is queued
				// again, forming a loop of waits and shakes.
				g.transform.localPosition = new Vector3( basePos.x, basePos.y, g.transform.localPosition.z );
				m_taskManager.Add( (int)TASK_TYPE.SHAKE, new TaskManager.Task( Task_AnimStartCheck ) );
				return true;
			}
			
			// ratio eases from 0 toward 1, and the x offset oscillates through a sine with loopNum
			// 10 and an amplitude of 0.1 times 1 minus ratio, so the wobble fades out as t
			// approaches 1.
			float ratio = Mathf.Sin( Math2D.R_PI_H * t );
			float ratioInv = 1.0f - ratio;
			int loopNum = 10;
			float sinX = Mathf.Sin( Math2D.R_PI_2 * ratio * loopNum );
			float posX = basePos.x + sinX * 0.1f * ratioInv;
			g.transform.localPosition = new Vector3( posX, basePos.y, g.transform.localPosition.z );
			return false;
		}
	
	
		/// <summary>
		/// アイテムのPrefabデータ
		/// </summary>
		private class PrefabData {
			/// <summary>
			/// name is the asset base name; prefab and prefabRetro are filled on first use by
			/// GetItemPrefab and, since the table is static, shared by every item.
			/// </summary>
			public string name;
			public GameObject prefab;
			public GameObject prefabRetro;
			public PrefabData( string prefabName, GameObject obj, GameObject objRetro ) {
				name = prefabName;
				prefab = obj;
				prefabRetro = objRetro;
			}
		}
	
	
		/// <summary>
		/// アイテムのネットワーク情報.
		/// </summary>
		public struct NetInfo {
			/// <summary>
			/// A null itemInfo means there is no network data; SetNetInfo and InitRandom both check
			/// for it.
			/// </summary>
			public BattleItem itemInfo;
			public NetInfo( BattleItem item ) {
				itemInfo = item;
			}
		}
	
	
		/// <summary>
		/// アイテムのパラメタ.
		/// </summary>
		[System.Serializable]
		public class Param {
			public float time = -1.0f;   // 時間
			public int pow = 1;       // 効果の強さ
			public Param() {
			}
			public Param( int effectPow ) {
				time = -1.0f;
				pow = effectPow;
			}
			public Param( float effectTime, int effectPow ) {
				time = effectTime;
				pow = effectPow;
			}
			/// <summary>
			/// Maps a type to defaults: the three down items get pow 2; TIME, BARRIER and SKUL get
			/// durations; the BOX types get pow counts; any other type gets time -1 and pow 1.
			/// </summary>
			public Param( BomType.ITEM_TYPE type ) {
				switch ( type ) {
				default: // ALL
					time = -1.0f;
					pow = 1;
					break;
	 
				// ARG : -1 == No Use
				case BomType.ITEM_TYPE.BOM_DOWN:
					time = -1.0f;
					pow = 2;
					break;
 
				case BomType.ITEM_TYPE.FIRE_DOWN:
					time = -1.0f;
					pow = 2;
					break;
	 
				case BomType.ITEM_TYPE.SPEED_DOWN:
					time = -1.0f;
					pow = 2;
					break;
		 
				case BomType.ITEM_TYPE.TIME:
					time = 30.0f;  // 30秒止まる
					pow = -1;      // Not Use
					break;
	 
				case BomType.ITEM_TYPE.BARRIER:
					time = 6.7f;    // 約7秒間、バリヤー状態
					pow = -1;       // Not Use
					break;
	 
				case BomType.ITEM_TYPE.SKUL:
					time = 6.7f;    // 約7秒間、どくろ状態
					pow = -1;       // Not Use
					break;

				case BomType.ITEM_TYPE.BOX:
					time = 0.0f;    // Not Use
					pow = 1;        // ボンバーマンの上位アイテム数
					break;

				case BomType.ITEM_TYPE.BOX_GOLD:
					time = 0.0f;    // Not Use
					pow = 2;        // ボンバーマンの上位アイテム数
					break;
				}
			}
		}
	
	
		/// <summary>
		/// サウンド定義.
		/// </summary>
		[System.Serializable]
		public class Sound {
			/// <summary>
			/// get is what GetItemGetSound returns, and the label played on pickup.
			/// </summary>
			[SoundSelector.Label]
			public string get = USndDefine.LabelString.SE_ITEM_UP;
			[SoundSelector.Label]
			public string destroy = USndDefine.LabelString.NON;
		}
	 
	 
		/// <summary>
		/// -- アイテムのタスク定義 --.
		/// </summary>
		private enum TASK_TYPE {
			/// <summary>
			/// These values double as task-manager category indices; Update runs INITIALIZE on its
			/// own and the rest in this order each frame, with MAX_NUM bounding that loop.
			/// </summary>
			INITIALIZE, // 初期化
			STATE,      // ステート変更
			GET_CHECK,  // ゲットイベントをチェックする
			ANIM,       // 出現アニメーション
			EFFECT,     // エフェクト再生
			SHADOW,     // 影表現
			THROW,      // 投げ、
			SHAKE,      // ゆれる（おいてあるオブジェクトアニメーション）

			MAX_NUM,
		}
		/// <summary>
		/// Cells travelled per bounce when no length is given.
		/// </summary>
		private const int THROW_LEN_DEFAULT = 2;
		
	
		// このアイテムが取得可能かどうか.
		private bool m_itemGetEnable = true;
	
		/// <summary>
		/// Can be set in the inspector; CreateGetEffect and HatenaItem initialization fill it from
		/// the prefab table when needed.
		/// </summary>
		[SerializeField]
		private GameObject m_getEffect;
	
		/// <summary>
		/// Selects the pickup rules, the skull shake, and the prefab table entry used for the
		/// pickup effect.
		/// </summary>
		[SerializeField]
		protected BomType.ITEM_TYPE m_itemType;
	
		/// <summary>
		/// Passed to Player.SetItem when the item is collected.
		/// </summary>
		[SerializeField]
		private Param m_itemParam = new Param();
	
		[SerializeField]
		private Sound m_soundParam = new Sound();
	
		/// <summary>
		/// Both flags are cached from m_itemType by InitializeParam.
		/// </summary>
		protected bool m_isImmortal;
	
		protected bool m_isKeyItem;
	
		// アニメーションコンポーネント.
		private Animator m_animator;

		// タスク.
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );
	
		// 投げ、のための影.
		private UnitEffect m_shadow;

		// ネットワーク用情報.
		private NetInfo m_netInfo = new NetInfo();

		// ネットワークのタイミング補正用情報.
		private int m_lostWaitFrame = 1;
		/// <summary>
		/// Null until InitRandom runs; GetThrowDir returns right while it is null, and GetEmptyCell
		/// needs it set.
		/// </summary>
		private System.Random m_throwRand;
		/// <summary>
		/// Shared by all items and keyed by concrete type; a type without an entry has no prefab.
		/// </summary>
		private static readonly Dictionary<BomType.ITEM_TYPE, PrefabData> s_prefabList = new Dictionary<BomType.ITEM_TYPE, PrefabData>(){
			{ BomType.ITEM_TYPE.NON,			new PrefabData( string.Empty, null, null )},
			{ BomType.ITEM_TYPE.FIRE_UP,		new PrefabData( "Item_FireUp", null, null )},
			{ BomType.ITEM_TYPE.SPEED_UP,		new PrefabData( "Item_SpeedUp", null, null )},
			{ BomType.ITEM_TYPE.BOM_UP,			new PrefabData( "Item_BombUp", null, null )},
			{ BomType.ITEM_TYPE.FIRE_DOWN,		new PrefabData( "Item_FireDown", null, null )},
			{ BomType.ITEM_TYPE.SPEED_DOWN,		new PrefabData( "Item_SpeedDown", null, null )},
			{ BomType.ITEM_TYPE.BOM_DOWN,		new PrefabData( "Item_BombDown", null, null )},
			{ BomType.ITEM_TYPE.GLOBE,			new PrefabData( "Item_Glove", null, null )},
			{ BomType.ITEM_TYPE.KICK,			new PrefabData( "Item_Kick", null, null )},
			{ BomType.ITEM_TYPE.PENETRATE,		new PrefabData( "Item_Penetrate", null, null )},
			{ BomType.ITEM_TYPE.SKUL,			new PrefabData( "Item_Dokuro", null, null )},
			{ BomType.ITEM_TYPE.HATENA,			new PrefabData( "Item_Hatena", null, null )},
			{ BomType.ITEM_TYPE.BOMB_PASS,		new PrefabData( "Item_BombPass", null, null )},
			{ BomType.ITEM_TYPE.BLOCK_PASS,		new PrefabData( "Item_WallPass", null, null )},
			{ BomType.ITEM_TYPE.TIME,			new PrefabData( "Item_Time", null, null )},
			{ BomType.ITEM_TYPE.BARRIER,		new PrefabData( "Item_Barrier", null, null )},

			{ BomType.ITEM_TYPE.COIN, new PrefabData( "Item_Coin1", null, null )},
			{ BomType.ITEM_TYPE.COIN_BIG, new PrefabData( "Item_Coin2", null, null )},
			{ BomType.ITEM_TYPE.CROWN, new PrefabData( "Item_Crown", null, null )},
			{ BomType.ITEM_TYPE.CROWN_WARP, new PrefabData( "Item_Crown_Warp", null, null )},
			{ BomType.ITEM_TYPE.CROWN_SPEED, new PrefabData( "Item_Crown_Speed", null, null )},
			{ BomType.ITEM_TYPE.STAR, new PrefabData( "Item_PPanel", null, null )},
			{ BomType.ITEM_TYPE.KEY, new PrefabData( "Item_Key", null, null )},
			{ BomType.ITEM_TYPE.KEY_SKUL, new PrefabData( "Item_Key_Skul", null, null )},
			{ BomType.ITEM_TYPE.DOOR, new PrefabData( "Escape_Door", null, null )},
			{ BomType.ITEM_TYPE.BOX, new PrefabData( "Item_Box", null, null )},
			{ BomType.ITEM_TYPE.BOX_GOLD, new PrefabData( "Item_Box_Gold", null, null )},

		};
	}
}
