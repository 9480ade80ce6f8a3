/*
 * One explosion piece (center, arm or tip) that registers itself on the map cell it occupies and
 * deals damage for the first part of its animation. InitGameUnit adds it to the map and queues
 * Task_Initialize. That task moves the registration if the piece's real cell differs, takes the
 * Animator from the graphics object and queues Task_DamageCollision. The damage task turns the
 * colliders on at its first run and off once the animation passes 0.8 normalized time, then ends.
 * ResetGameUnit unregisters the piece, switches damage off, shows the graphics again and clears
 * transparency. ExplosionEffect reads the type, direction and transparency to decide whether a
 * later flame may enter this cell.
 */
using UnityEngine;
using System.Xml.Serialization;
 
using LORBERIA;

namespace Bom
{
    public class ExplosionPartsEffect : UnitEffect
    {
        // 爆発パーツの種類.
        public enum PARTS_TYPE
        {
            ROAD = 0,      // 道.
            CORE = 1,      // 中心.
            END = 2,       // 終端.
        }
 
        // タスクタイプ.
        private enum TASK_TYPE
        {
            INITIALIZE = 0,       // 初期化.
            COLLISION,            // 衝突判定.
 
            MAX_NUM,           // 最大数.
        };
 
        [SerializeField]
        private ExplosionPartsEffect.PARTS_TYPE m_explosionType; // 爆発エフェクトの種類.
 
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);              // 処理タスク.
        /// <summary>
        /// (-1,-1) means the piece is not registered on any cell. It is kept when AddElement
        /// returns (-1,-1).
        /// </summary>
        private MapCell.Position m_cellPos = new MapCell.Position(-1, -1);  // 設置しているマップのセル位置座標.
 
        private Animator m_animCtrl;    // アニメーター.
 
        /// <summary>
        /// Set by ExplosionEffect on pieces in blocked cells. IsExplosionCell treats a transparent
        /// piece as passable.
        /// </summary>
        private bool m_isTransparency;  // 透過中かどうか.
 
        /// 毎Frame更新.
        protected override void Update()
        {
            base.Update();
 
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }
 
            if (IsPause())
            {
                return;
            }
 
            for (int i = (int)TASK_TYPE.COLLISION; i < (int)TASK_TYPE.MAX_NUM; i++)
            {
                m_taskManager.Execute((int)i);
            }
        }
 
        // 初期化.
        public override void InitGameUnit()
        {
          lock(this)
          {
            base.InitGameUnit();
 
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork != null && commonWork.Map != null)
            {
                var pos = commonWork.Map.AddElement(this);
                if (pos != new MapCell.Position(-1, -1))
                {
                    m_cellPos = pos;
                }
            }
 
            if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize);
            }
          }
        }
        /// ユニットの初期化を行う.
        public override void ResetGameUnit()
        {
          lock(this)
          {
            // マップから削除する.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork != null && commonWork.Map != null)
            {
                var succceeded = commonWork.Map.RemoveElement(this);
                if (!succceeded)
                {
                    // If removal by the stored cell fails, RemoveElementAll is tried instead.
                    commonWork.Map.RemoveElementAll(this, null);
                }
            }
            m_cellPos = new MapCell.Position(-1, -1);
 
            // A reused piece starts with damage off until Task_DamageCollision turns it on, and
            // with its graphics visible.
            SetDamageCollision( false);
            SetGraphicsEnable(true);
 
            m_isTransparency = false;
            base.ResetGameUnit();
          }
        }
        /// 消滅処理.
        public override void DestroyUnitGameObject()
        {
            PrefabPool.DestroyReuse(gameObject);
        }
 
        /// エフェクトの方向を取得する.
        public Vector2 GetDir()
        {
            // Direction comes from the z rotation that ExplosionEffect set when spawning.
            // ExplosionEffect normalizes it with GetUtility.GetLongDirNormal before comparing
            // axes.
            return Math2D.GetVectorAngle( transform.localRotation.eulerAngles.z);
        }
        /// 爆発エフェクトの種類を取得する.
        public PARTS_TYPE GetExplosionType()
        {
            return m_explosionType;
        }
        /// 透過処理を設定する.
        public void SetTransparency(bool enable)
        {
            m_isTransparency = enable;
            // Transparency and visible graphics are always opposite after this call.
            SetGraphicsEnable(!enable);
        }
        /// 透過処理かどうか.
        public bool IsTransparency()
        {
            return m_isTransparency;
        }
 
        /// ユニットの種類を設定する.
        protected override void Construct(BomType.UNIT_TYPE type)
        {
            if (type == BomType.UNIT_TYPE.NON)
            {
                type = BomType.UNIT_TYPE.EXPLOSION;
            }
            base.Construct(type);
        }
        // 当たり判定の有効無効を設定する.
        private void SetDamageCollision(bool enable)
        {
            GameObject collisionObj = GetUnitCollisionObject();
            if (collisionObj != null)
            {
                DamageCollision[] collisions = collisionObj.GetComponentsInChildren<DamageCollision>();
                foreach(DamageCollision collision in collisions)
                {
                    collision.SetCollisionEnable(enable);
                }
            }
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
            // セル位置を取得.
            MapCell.Position cellPos = map.GetCellPos(GetCorePosition());
            // The registration from InitGameUnit is moved when the piece's core position falls in
            // another cell.
            if (cellPos != m_cellPos)
            {
                map.RemoveElementAt(this, m_cellPos);
                m_cellPos = map.AddElement(this);
            }
 
            GameObject graphics = GetUnitGraphics2DObject();
            if (graphics != null)
            {
                m_animCtrl = graphics.GetComponent<Animator>();
            }
 
            m_taskManager.Add((int)TASK_TYPE.COLLISION, Task_DamageCollision);
 
            return true;
          }
        }
        // ダメージ判定.
        private bool Task_DamageCollision(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (nExecNum == 1)
            {
                SetDamageCollision(true);
            }
            // Without an Animator the task never ends, so the colliders turned on above stay on.
            if (m_animCtrl == null)
            {
                return false;
            }
            // Damage lasts until layer 0 reaches 0.8 normalized time. For a 1 second clip, that is
            // the first 0.8 seconds.
            if (m_animCtrl.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.8f)
            {
                return false;
            }
            SetDamageCollision(false);
            return true;
        }
        #endregion
    };
}
