/*
 * Moves a fire shot across the map. The shot bursts on leaving the map or striking a solid block,
 * and sets off the first unexploded bomb it reaches. INITIALIZE runs alone until Task_Initialize
 * registers Task_Move under SYSTEM and Task_Collision under COLLISION. The burst prefab comes from
 * LoadCacheData, or from Task_Initialize if it is still missing, and Task_Collision spawns it at
 * the bullet's centre before destroying the bullet.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// 弾
	/// </summary>
	public class FireBullet : Bullet
	{
		
		/// <summary>
		/// 初期化処理の状態
		/// </summary>
		private enum TASK_TYPE
		{
			INITIALIZE = 0,
			SYSTEM,
			COLLISION,

			MAX_NUM
		}

		/// <summary>
		/// 演出データ
		/// </summary>
		private class ResourceData
		{
			public GameObject prefabBurstEffect;	//	バーストエフェクトのプレハブ
		}

		/// <summary>
		/// Grouped behaviour tasks: Update drains INITIALIZE first, then runs SYSTEM and COLLISION
		/// each unpaused frame.
		/// </summary>
		private TaskManager m_taskManager = new TaskManager(10,50,1000);		//	動作タスク登録用
		
		//	演出系データ
		private ResourceData m_resourceData = new ResourceData();
		
		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			m_bulletType = BomType.BULLET_TYPE.FIRE;
		}
		
		/// <summary>
		/// 更新
		/// </summary>
		protected override void Update()
		{
			base.Update();
			
			if(!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
				m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
				return;
			}

			if(IsPause()) {
				return;
			}

			for(int tNo = (int)TASK_TYPE.SYSTEM; tNo < (int)TASK_TYPE.MAX_NUM; ++tNo) {
				m_taskManager.Execute(tNo);
			}
		}
		
		/// <summary>
		/// ゲーム動作の初期化処理
		/// 内部のメンバを次回のゲーム動作用に初期化する
		/// </summary>
		public override void InitGameUnit() {
			lock(this) {
				base.InitGameUnit();

				if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
					m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize));
				}
			}
		}
		
		/// <summary>
		/// 全ての遷移時のメモリを解放する事
		/// マップを使い回すのでその時のために全部リセットする
		/// </summary>
		public override void ResetGameUnit() {
			lock(this) {
				base.ResetGameUnit();

				m_taskManager.RemoveAll();

				SetGraphicsEnable (true);
			}
		}

		/// <summary>
		/// Loads the burst prefab once per cache load; when the load succeeds, one instance is
		/// reserved in the pool ahead of use.
		/// </summary>
		public override void LoadCacheData()
		{
			if(IsCacheLoaded()) {
				return;
			}

			base.LoadCacheData();
			
			ResourceManager res = BomGameEngine.GetInstance().GetResourceManager();

			var loadedObj = res.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("FireBurst1")) as GameObject;
			m_resourceData.prefabBurstEffect = loadedObj;

			if (loadedObj != null) {
				PrefabPool.ReserveAsync (m_resourceData.prefabBurstEffect, 1);
			}
		}
		/// <summary>
		/// 初期化処理
		/// </summary>
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			if(IsInitialized()) {
				return	true;
			}
			
			CommonWork	common = BomGameEngine.GetCommonWork();
			if(common == null || common.Map == null) {
				return	false;
			}
			
			m_taskManager.Add((int)TASK_TYPE.SYSTEM,	new TaskManager.Task(Task_Move));
			m_taskManager.Add((int)TASK_TYPE.COLLISION,	new TaskManager.Task(Task_Collision));
			
			//	読込
			ResourceManager res = BomGameEngine.GetInstance().GetResourceManager();
			// Loads the prefab here only when LoadCacheData has not supplied it.
			if(m_resourceData.prefabBurstEffect == null) {
				m_resourceData.prefabBurstEffect = res.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("FireBurst1")) as GameObject;
			}

			InitializeFinished();
			
			return	true;
		}

		/// <summary>
		/// 移動
		/// </summary>
		private bool Task_Move(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			float	delta = 0.0f;
			object local = m_taskManager.GetLocalData(tThis);
			if(local != null) {
				// delta is the time since this task's previous run, which is kept in its local
				// data; the first run only records the time.
				delta = fExecSec - (float)local;
				m_taskManager.SetLocalData(tThis, fExecSec);
			} else {
				m_taskManager.SetLocalData(tThis, fExecSec);
				return false;
			}
			
			Bullet.Param parameter = GetParam();
			if(parameter.dir == Vector3.zero) {
				//	待機のままなので移動しない
				return false;
			}
			
			//	マップがない時は動作を起動しない
			CommonWork	common = BomGameEngine.GetCommonWork();
			Map	map = common.Map;
			
			//	移動量計算の作成
			float	cellsize_x, par, trans;
			Map.BaseInfo mapBaseInfo = map.GetMapBaseInfo();
			cellsize_x	= mapBaseInfo.cellSize.x;
			// Fraction of a cell covered, capped at 1 so a long frame never skips past a cell;
			// speed 0.2 with delta 0.05 gives a quarter-cell step.
			par			= (delta / parameter.speed);
			if(1.0f < par) {
				par = 1.0f;
			}
			trans		= cellsize_x * par;
			
			//	移動
			transform.position += parameter.dir * trans;
			
			return false;
		}

		/// <summary>
		/// 衝突判定
		/// </summary>
		private bool Task_Collision(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			
			//	衝突判定
			CommonWork	common = BomGameEngine.GetCommonWork();
			Map	map = common.Map;
			MapCell.Position	pos = GetCellPosition();
			MapCell	cell = map.GetCell(pos);
			if(cell == null) {
				// Off the map: a burst effect at the bullet's centre, then the bullet is removed.
				Instantiate2D(m_resourceData.prefabBurstEffect, GetCorePosition());
				DestroyUnitGameObject();
				return	true;
			}
			
			//	ブロックには当たったら消す
			if(cell.IsUnit<Block>() && !cell.IsUnit<FallBlock>()) {
				//  穴
				Instantiate2D(m_resourceData.prefabBurstEffect, GetCorePosition());
				// Only blocks that aren't falling blocks stop the shot; a falling block lets it go
				// on to the bomb check.
				DestroyUnitGameObject();
				return	true;
			}
			
			


			//	爆弾には誘爆させる(火力は引数で決める)
			Bomb bomb = cell.GetUnit<Bomb>();
			// A bomb already exploding is ignored. Otherwise the bomb gets WarningExplosion with
			// its own power, and the shot is consumed without a burst effect.
			if(bomb != null && bomb.IsExplosion() == false) {
				//  誘爆
				bomb.WarningExplosion(bomb.GetParam().pow);
				DestroyUnitGameObject();
				return	true;
			}


			return false;
		}
	}
}
