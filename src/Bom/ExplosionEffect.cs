/*
 * Spreads a bomb blast over map cells outward from the cell it sits on. Execute stores the power
 * and damage and queues Task_Explosion in the STATE slot. That task calls Explosion once per
 * execution with the execution count as reach, so the flame grows one cell per unpaused frame in
 * the four directions until it reaches the power. CreateExplosionEffect decides for each cell
 * whether a core, road or end prefab is spawned; sets off other bombs, items and soft blocks; and
 * reports whether the flame may continue, which Explosion records per direction in
 * m_allowExplosionLength. Spawned effects are kept in m_nowEffectList by cell hash to avoid
 * duplicates and to sync their animation to the core. Afterwards Task_WaitDelete waits for all
 * child parts to disappear, then marks the end and returns the object to PrefabPool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
 
using LORBERIA;

namespace Bom
{
    public class ExplosionEffect : MapGameUnit
    {
        // タスクタイプ.
        private enum TASK_TYPE
        {
            INITIALIZE = 0,       // 初期化.
            STATE,                // 挙動状態.
 
            MAX_NUM,           // 最大数.
        };
 
        // リソースデータ.
        private struct ResourceData
        {
            public GameObject explotionCore;
            public GameObject explotionRoad;
            public GameObject explotionEnd;
        }
 
        /// <summary>
        /// The Bomb on the parent object, set in Task_Initialize. CreateExplosionEffect skips it
        /// when setting off bombs in a cell.
        /// </summary>
        protected Bomb m_ownerBomb;
        private bool m_isExplosion = false;     // 爆発中かどうか.
        private bool m_isExplosionEnd = false;  // 爆発終了したかどうか.
 
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);    // 処理タスク.
        private ResourceData m_resourceData = new ResourceData();             // リソースデータ.
 
        private int m_damage = 1;           // 爆発ダメージ.
        private int m_pow = 1;              // 爆発の大きさ.
        private MapCell.Position m_cellPos = MapCell.Position.zero;     // 設置しているマップのセル位置座標.
 
        /// <summary>
        /// Per-direction reach in the order left, right, up, down, matching direArray in Explosion.
        /// Execute sets every entry to pow. A blocked direction is lowered to the distance of its
        /// blocking cell.
        /// </summary>
        private int[] m_allowExplosionLength; // ブロックで止まるまでの長さ.
 
        /// <summary>
        /// Keyed by MapCell.GetHashCode, so a cell that already holds an effect from this explosion
        /// is found and skipped instead of getting a second one.
        /// </summary>
        protected Dictionary<int, UnitEffect> m_nowEffectList = new Dictionary<int, UnitEffect>();      // 現在設置しているエフェクトリスト.
 
        // リソースキャッシュ.
        public static void CacheExplosion(BomType.BOMB_TYPE type, int num)
        {
            GameObject core = null;
            GameObject road = null;
            GameObject end = null;
 
            GetExplosionPrefab(type, out core, out road, out end);
 
            if (core != null)
            {
                PrefabPool.ReserveAsync(core, 1 * num);
            }
            if (road != null)
            {
                PrefabPool.ReserveAsync(road, 500 / 10);
            }
            if (end != null)
            {
                PrefabPool.ReserveAsync(end, 4 * num);
            }
        }
        // 爆発プレハブを取得.
        public static void GetExplosionPrefab( BomType.BOMB_TYPE type, out GameObject effectCore, out GameObject effectRoad, out GameObject effectEnd)
        {
            var resourceManager= BomGameEngine.GetInstance().GetResourceManager();
 
            switch (type)
            {
                default: // とりあえず、現在のデフォルトは、爆発１.
                    effectCore = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_01"), null) as GameObject;
                    effectRoad = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_03"), null) as GameObject;
                    effectEnd = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_02"), null) as GameObject;
                    break;
                case BomType.BOMB_TYPE.NORMAL:
                    effectCore = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_01"), null) as GameObject;
                    effectRoad = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_03"), null) as GameObject;
                    effectEnd = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire1_02"), null) as GameObject;
                    break;
                case BomType.BOMB_TYPE.PENETRATE:
                    effectCore = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire2_01"), null) as GameObject;
                    effectRoad = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire2_03"), null) as GameObject;
                    effectEnd = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombFire2_02"), null) as GameObject;
                    break;
            }
        }
 
        protected override void Awake()
        {
            base.Awake();
        }
 
        /// 毎Frame更新.
        protected override void Update()
        {
            base.Update();
 
            // While initialization is queued, nothing else runs and the pause check is skipped.
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                //初期化.
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }
 
            if (IsPause())
            {
                return;
            }
            // タスクを実行する.
            for (int i = (int)TASK_TYPE.INITIALIZE + 1; i < (int)TASK_TYPE.MAX_NUM; i++)
            {
                m_taskManager.Execute((int)i);
            }
        }
 
        // 初期化.
        public override void InitGameUnit()
        {
            base.InitGameUnit();
 
            // Guard keeps repeated InitGameUnit calls from queuing a second initialization.
            if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
            }
        }
        /// ユニットの初期化を行う.
        public override void ResetGameUnit()
        {
            // Returns counters and flags to their start values for reuse. m_resourceData and
            // m_ownerBomb are left as they are, and Task_Initialize sets the owner again.
            base.ResetGameUnit();
 
            m_taskManager.RemoveAll();
 
            m_isExplosion = false;
            m_isExplosionEnd = false;
 
            m_damage = 1;
            m_pow = 1;
            m_cellPos = MapCell.Position.zero;
   
            m_allowExplosionLength = null;
 
            m_nowEffectList.Clear();
        }
        /// 消滅処理.
        public override void DestroyUnitGameObject()
        {
            PrefabPool.DestroyReuse(gameObject);
        }
 
        /// ユニットの種類を設定する.
        protected override void Construct(BomType.UNIT_TYPE type)
        {
            // Units built with no type become EXPLOSION units.
            if (type == BomType.UNIT_TYPE.NON)
            {
                type = BomType.UNIT_TYPE.EXPLOSION;
            }
            base.Construct(type);
        }
 
        /// 爆発処理を実行する.
        public void Execute(int pow, int damage)
        {
          // Runs once per use: a second call is ignored until ResetGameUnit clears m_isExplosion.
          // For example, Execute(3, 0) stores damage 1, sets all four reaches to 3 and queues
          // Task_Explosion with the boxed 3.
          lock(this)
          {
            if (m_isExplosion == true)
            {
                return;
            }
            m_isExplosion = true;
            m_pow = pow;
            m_damage = (damage == 0) ? 1 : damage;
            m_allowExplosionLength = new int[]{ pow, pow, pow, pow };
            m_taskManager.Add((int)TASK_TYPE.STATE, Task_Explosion, m_pow);
          }
        }
 
        /// 爆発の大きさを取得する.
        public int GetPow()
        {
            return m_pow;
        }
        /// 爆発ダメージを取得する.
        public int GetDamage()
        {
            return m_damage;
        }
 
        /// 衝突したら爆発するかどうか.
        public virtual bool IsExplosionCell(MapCell cell)
        {
            if (cell == null)
            {
                return false;
            }
            Item item = cell.GetUnit<Item>(0);
            ExplosionPartsEffect parts = cell.GetUnit<ExplosionPartsEffect>(0);
            return ((parts == null || parts.IsTransparency() == true)         // エフェクト無し or エフェクトの透過時.
                    && ((cell.IsUnit<Block>() == false)|| cell.IsUnit<FallBlock>())           // ブロック無し or 落下ブロック？.
                    && (item == null || item.IsAppearAnimation())             // アイテム無し or アイテムの出現アニメーション中.
                    && !cell.IsUnit<Bomb>());                                 // 爆弾無し.
        }
        /// 爆発が終了したかどうか.
        public bool IsExplosionEnd()
        {
            return m_isExplosionEnd;
        }
 
        // 爆発する.
        protected virtual void Explosion(int pow)
        {
          lock(this)
          {
            // Zero or negative reach draws nothing, not even the core.
            if (pow < 1)
            {
                return;
            }
 
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork == null || commonWork.Map == null)
            {
                return;
            }
            Map map = commonWork.Map;
 
            UnitEffect effect = GetCoreCellEffect();
            // The core is created only on the first call. Later calls find it through
            // GetCoreCellEffect.
            if (effect == null)
            {
                CreateExplosionEffect(m_resourceData.explotionCore, m_cellPos, Vector3.zero);
            }
 
            int direNo = 0;
            Vector3[] direArray = {Vector3.left, Vector3.right, Vector3.up, Vector3.down};
            foreach(Vector3 dire in direArray)
            {
                bool isMax = true;
                int len = m_allowExplosionLength[direNo];
                // Clamp to both the requested reach and any earlier block. The loop starts at 1
                // because distance 0 is the core, and it stops before len because distance len is
                // left for the end piece.
                len = (len < pow) ? len : pow;
                for (int i = 1; i < len; i++)
                {
                    MapCell.Position pos = m_cellPos + dire * i;
                    MapCell nextCell = map.GetCell(pos);
                    if (nextCell == null)
                    {
                        // Cells outside the map are skipped without shortening the reach.
                        continue;
                    }
                    m_nowEffectList.TryGetValue(nextCell.GetHashCode(), out effect);
                    if (effect != null)
                    {
                        //既にエフェクトが生成されている.
                        continue;
                    }
 
                    bool isCreate = CreateExplosionEffect(m_resourceData.explotionRoad, pos, dire);
                    if (isCreate == false)
                    {
                        // Storing i as the new reach means later calls stop before this cell, and
                        // the end piece is never placed in this direction.
                        isMax = false;
                        m_allowExplosionLength[direNo] = i;
                        break;
                    }
                }
 
                // The end goes on only when this call reaches the full power and the direction was
                // never blocked, at distance pow from the center.
                if (isMax == true  && m_allowExplosionLength[direNo] == pow)
                {
                    CreateExplosionEffect(m_resourceData.explotionEnd, m_cellPos + dire * m_allowExplosionLength[direNo], dire);
                }
                ++direNo;
            }    
          }
        }
 
        // 爆発エフェクトを生成する.
        protected virtual bool CreateExplosionEffect(GameObject effectInstance, MapCell.Position effectPos, Vector3 dir)
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork == null || commonWork.Map == null)
            {
                return false;
            }
            Map map = commonWork.Map;
 
            MapCell cell = map.GetCell(effectPos);
            if (cell == null)
            {
                return false;
            }
            bool isBreak = true;
            if (!IsExplosionCell(cell)){
                bool isBreakCell = false;
                // 爆弾を誘爆させる.
                Bomb[] bombs = cell.GetUnitAll<Bomb>();
                if (bombs != null && 0 < bombs.Length)
                {
                    foreach (Bomb bObj in bombs)
                    {
                        if (bObj == m_ownerBomb)
                        {
                            continue;
                        }
 
                        // Sets off each other bomb in the cell with its own power, which chains
                        // explosions.
                        bObj.Explosion(bObj.GetParam().pow, true);
                        isBreakCell = true;
                    }
                }
                // アイテムを削除させる.
                Item item = cell.GetUnit<Item>(0);
                if (item != null)
                {
                    item.Lost(true, dir, true);
                    isBreakCell = true;
                }
                // 柔らかいブロックにダメージを与える.
                SoftBlock softBlock = cell.GetUnit<SoftBlock>(0);
                if (softBlock != null)
                {
                    softBlock.SetDamage(GetOwner(), m_damage);
                    isBreakCell = true;
                }
                // ブロックを取得.
                Block block = cell.GetUnit<Block>(0);
                // Hard blocks stop the flame before anything is spawned in their cell.
                if (Block.IsHardBlock(block))
                {
                    return false;
                }
 
                // 爆発エフェクトがあれば、削除を待つ.
                ExplosionPartsEffect[] parts = cell.GetUnitAll<ExplosionPartsEffect>();
                if (isBreakCell == false && parts != null)
                {
                    // 爆発エフェクト以外で破壊したオブジェクトがない場合は、既存のエフェクトのパーツを確認する.
                    foreach(ExplosionPartsEffect obj in parts)
                    {
                        if (obj.GetExplosionType() == ExplosionPartsEffect.PARTS_TYPE.CORE)
                        {
                            return false;
                        }
                        Vector2 objDir = obj.GetDir();
                        objDir =  GetUtility.GetLongDirNormal(objDir);
                        // Dot product of two axis-aligned directions. Existing (1,0) against dir
                        // left (-1,0) gives -1, so the flame stops. Against dir up (0,1) it gives
                        // 0, so the perpendicular flame crosses the existing line.
                        if (0.0f<  Mathf.Abs(objDir.x * dir.x + objDir.y * dir.y))
                        {
                            return false;
                        }
                    }
                }
                else if (dir != Vector3.zero)
                {
                    isBreak = false;
                }
            }
 
            GameObject core = InstantiateChildCell(effectInstance, effectPos);
            if (core != null)
            {
                // ダメージ設定.
                DamageCollision[] collisions = core.GetComponentsInChildren<DamageCollision>();
                // Each damage collider in the spawned piece deals this explosion's damage on
                // behalf of the same owner.
                foreach(DamageCollision collision in collisions){
                    collision.SetDamage(m_damage);
                    collision.SetOwner(GetOwner());
                }
                if (dir != Vector3.zero){
                    // 方向回転.
                    core.transform.rotation = Quaternion.AngleAxis(Math2D.GetAngle(dir), Vector3.forward); 
                }
 
                UnitEffect objEffect = core.GetComponent<UnitEffect>();
                if (objEffect != null)
                {
                    objEffect.SetOwner(GetOwner());
                    m_nowEffectList.Add(cell.GetHashCode(), objEffect);
                    UnitEffect coreEffect = GetCoreCellEffect();
                    if (coreEffect != null)
                    {// アニメーションを中心と同期させる.
                        // Pieces spawned on later frames start at the core's current normalized
                        // time, so all parts play in phase.
                        objEffect.PlayAnimation("Start", coreEffect.GetNormalizedTime());
                    }
                }
            }
            ExplosionPartsEffect parent = (core != null) ? core.GetComponent<ExplosionPartsEffect>() : null;
            // A piece in a blocked cell stays registered but hidden, and IsExplosionCell treats
            // such transparent parts as passable.
            if (isBreak == false && parent != null)
            {
                parent.SetTransparency(true);
            }
 
            return isBreak;
        }
 
        // 中心のエフェクトを取得する.
        protected UnitEffect GetCoreCellEffect()
        {
            // Returns null until the core piece has been added to m_nowEffectList for the center
            // cell.
            UnitEffect effect = null;
            MapCell cell = BomGameEngine.GetCommonWork().Map.GetCell(m_cellPos);
            if (cell == null)
            {
                return null;
            }
            m_nowEffectList.TryGetValue( cell.GetHashCode(), out effect);
            return effect;
        }
 
        /// リソースを取得する.
        protected void LoadExplosionResource(BomType.BOMB_TYPE type)
        {
            GetExplosionPrefab(type, out m_resourceData.explotionCore, out m_resourceData.explotionRoad, out m_resourceData.explotionEnd);
        }
        #region タスク処理.
        // 初期化.
        private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
          lock(this)
          {
            if (IsInitialized() == true)
            {
                return true;
            }
 
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork == null || commonWork.Map == null)
            {
                return false;
            }
            //マップデータを取得.
            Map map = commonWork.Map;
            // The center cell comes from the unit's core position at initialization time.
            // Explosion builds every direction from it.
            m_cellPos = map.GetCellPos(GetCorePosition());
 
            // Requires a parent object. Its Bomb component becomes the owner that chain detonation
            // skips.
            m_ownerBomb = transform.parent.gameObject.GetComponent<Bomb>();
    
            InitializeFinished();
            return true;
          }
        }
        // 待ち.
        private bool Task_Wait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
          lock(this)
          {
            // Finishes once elapsed time reaches a float parameter. Any other parameter means no
            // wait, so the task ends on its first run.
            float waitTime = 0.0f;
            if (tParam is float)
            {
                waitTime = (float)tParam;
            }
            if (fExecSec < waitTime)
            {
                return false;
            }
            return true;
          }
        }
 
        // 爆発.
        private bool Task_Explosion(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
          lock(this)
          {
            int pow = 1;
            if (tParam != null)
            {
                pow = (int)tParam;
            }
 
            // The execution count doubles as the current reach. With pow 3 the task runs three
            // times before moving on.
            int num = nExecNum;
            Explosion(num);
            if (num < pow)
            {
                return false;
            }
 
            // Once the full reach is drawn, every piece is restarted at the core's normalized
            // time.
            foreach(UnitEffect effect in m_nowEffectList.Values)
            {
                UnitEffect coreEffect = GetCoreCellEffect();
                if (coreEffect != null)
                {// アニメーションを中心と同期させる.
                    effect.PlayAnimation("Start", coreEffect.GetNormalizedTime());
                }
            }
 
            // Leaves the STATE slot to Task_WaitDelete, which starts from the next execution.
            m_taskManager.Add((int)TASK_TYPE.STATE, Task_WaitDelete);
            return true;
          }
        }
 
        // 削除の待機.
        private bool Task_WaitDelete(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // 爆発エフェクトがあれば、削除を待つ.
            if (GetComponentInChildren<ExplosionPartsEffect>() != null)
            {
                // Keeps waiting while any child ExplosionPartsEffect is still found.
                return false;
            }
            // IsExplosionEnd turns true here, just before the object goes back to the pool.
            m_isExplosionEnd = true;
            DestroyUnitGameObject();
            return true;
        }
        #endregion
    };
}
