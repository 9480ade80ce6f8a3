/*
 * Handles projectile units built from effect prefabs chosen by bullet type. A static table maps
 * each BULLET_TYPE to a prefab name and holds the loaded prefab, which CacheBullet and
 * CreateBullet both fill on first use. CacheBullet prepares the prefab and reserves copies in
 * PrefabPool, and CreateBullet instantiates one through the owning unit. Each instance runs its
 * own TaskManager in Update: the one-shot initialize task registered by InitGameUnit must finish
 * before any other task runs, and those other tasks stop while paused. Fire stores direction and
 * speed and turns the sprite; DestroyUnitGameObject releases the object through
 * PrefabPool.DestroyReuse.
 */
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// 弾クラス
    /// </summary>
    public class Bullet : GameUnit
    {
        /// <summary>
        /// プレハブ情報型
        /// </summary>
        private class PrefabData
        {
            /// <summary>名前</summary>
            public string   name = null;
            /// <summary>プレハブ</summary>
            public GameObject   prefab = null;
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public PrefabData( string prefabName, GameObject obj )
            {
                name    = prefabName;
                prefab  = obj;
            }
        }

        /// <summary>プレハブリスト</summary>
        private static readonly Dictionary<BomType.BULLET_TYPE,PrefabData>     s_prefabList
            = new Dictionary<BomType.BULLET_TYPE, PrefabData>()
        {
            {   BomType.BULLET_TYPE.UNKNOWN,            new PrefabData( "Bullet1", null )   },
            {   BomType.BULLET_TYPE.FIRE,               new PrefabData( "Bullet1", null )   },
            {   BomType.BULLET_TYPE.ENERGY,             new PrefabData( "Bullet2", null )   },
            {   BomType.BULLET_TYPE.BUBBLE,             new PrefabData( "Bubble1", null )   },
        };

        /// <summary>タスク管理</summary>
        private TaskManager     m_taskManager   = new TaskManager( 10, 50, 1000 );

        /// <summary>弾タイプ</summary>
        protected BomType.BULLET_TYPE   m_bulletType;

        /// <summary>パラメータ</summary>
        private Param       m_param     = new Param();

        /// <summary>「プロパティ」パラメータ構造体</summary>
        public struct Param
        {
            /// <summary>進行方向</summary>
            public Vector3      dir;
            /// <summary>速度</summary>
            public float        speed;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public Param( Vector3 d, float spd )
            {
                dir     = d;
                speed   = spd;
            }
        }

        /// <summary>
        /// タスクタイプ
        /// </summary>
        private enum TASK_TYPE
        {
            /// <summary>初期化（イベント：ワンショット）</summary>
            INITIALIZE          = 0,
            /// <summary>ゲーム領域外チェック</summary>
            AREA_OUT_CHECK      = 1,

            /// <summary>最大数</summary>
            MAX_NUM,
        }
        
        /// <summary>
        /// キャッシュロードする
        /// </summary>
        public static void CacheBullet( BomType.BULLET_TYPE type, int num )
        {
            // プレハブがなかったらロード
            var prefabData  = s_prefabList[ type ];
            // s_prefabList is static and PrefabData is a class, so a prefab loaded here stays in
            // the table for every later call and every Bullet. A type with no entry makes the
            // dictionary indexer throw KeyNotFoundException. FIRE and UNKNOWN both name Bullet1
            // but hold separate entries, so each keeps its own reference.
            if( prefabData.prefab == null )
            {
                var resourceManager     = BomGameEngine.GetInstance().GetResourceManager();
                prefabData.prefab       = resourceManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( prefabData.name ) ) as GameObject;
                // When the asset can't be loaded the entry stays null, so the next CacheBullet or
                // CreateBullet for this type tries the load again.
                if( prefabData.prefab == null )
                {
                    return;
                }
            }

            // LoadCacheData is called on the prefab asset's component, not on an instance; a
            // prefab without a Bullet component is still reserved in the pool.
            Bullet  cmp     = prefabData.prefab.GetComponent<Bullet>();
            if( cmp != null )
            {
                cmp.LoadCacheData();
            }

            // プールにストック
            PrefabPool.ReserveAsync( prefabData.prefab, num );
        }
        /// <summary>
        /// 作成
        /// </summary>
        public static Bullet CreateBullet( GameUnit owner, BomType.BULLET_TYPE type, Vector3 pos )
        {
            // プレハブがなかったらロード
            var prefabData  = s_prefabList[ type ];
            // Same lazy load as CacheBullet, except that a failed load returns null to the caller.
            if( prefabData.prefab == null )
            {
                var resourceManager     = BomGameEngine.GetInstance().GetResourceManager();
                prefabData.prefab       = resourceManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( prefabData.name ) ) as GameObject;
                if( prefabData.prefab == null )
                {
                    return null;
                }
            }

            // The owner instantiates at pos. The caller gets null when instantiation fails or the
            // prefab has no Bullet component, so the result must be checked before calling Fire.
            GameObject  bulletObject    = owner.Instantiate2D( prefabData.prefab, pos );
            if( bulletObject == null )
            {
                return null;
            }

            Bullet  bullet  = bulletObject.GetComponent<Bullet>();
            if( bullet == null )
            {
                return null;
            }

            return bullet;
        }

        /// <summary>
        /// 更新処理
        /// MonoBehaviourのメソッド
        /// ポーズ中はシステムタスクは動かないようにしている
        /// </summary>
        protected override void Update()
        {
            base.Update();
            
            // While the INITIALIZE slot still holds a task, only that task runs and the method
            // returns, so no other task runs before Task_Initialize reports done. The pause check
            // below doesn't apply to it.
            if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) == false )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }
            if( IsPause() )
            {
                return;
            }
            // Runs every slot after INITIALIZE up to MAX_NUM in index order, so a TASK_TYPE entry
            // added before MAX_NUM is picked up without changing the loop.
            for( int i = (int)TASK_TYPE.AREA_OUT_CHECK; i < (int)TASK_TYPE.MAX_NUM; i++ )
            {
                m_taskManager.Execute( i );
            }
        }

        /// <summary>
        /// キャラクター初期化
        /// </summary>
        public override void InitGameUnit()
        {
            lock( this )
            {
                base.InitGameUnit();

                // タスク登録
                if( m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) == true )
                {
                    // Added only when the slot is empty, so calling InitGameUnit again before the
                    // task ends doesn't queue a second initializer.
                    m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize );
                }
            }
        }

        /// <summary>
        /// プレイデータのリセット
        /// </summary>
        public override void ResetGameUnit()
        {
            lock( this )
            {
                base.ResetGameUnit();

                // Drops every task, including an unfinished initializer, so nothing gates Update
                // until InitGameUnit registers one again. Graphics are turned back on for the next
                // use.
                m_taskManager.RemoveAll();
                SetGraphicsEnable( true );
            }
        }

        /// <summary>
        /// キャラオブジェクト破棄
        /// </summary>
        public override void DestroyUnitGameObject()
        {
            lock( this )
            {
                PrefabPool.DestroyReuse( this.gameObject );
            }
        }

        /// <summary>
        /// オブジェクト構築
        /// </summary>
        /// <param name="type">ユニットタイプ</param>
        protected override void Construct( BomType.UNIT_TYPE type )
        {
            // An UNKNOWN unit type is replaced by BULLET, so the base always receives a concrete
            // type.
            if( type == BomType.UNIT_TYPE.UNKNOWN )
            {
                type    = BomType.UNIT_TYPE.BULLET;
            }

            base.Construct( type );
        }


        /// <summary>
        /// 発射
        /// </summary>
        public virtual void Fire( Vector3 dir, float speed )
        {
            // The whole Param is replaced. Fire(Vector3.zero, s) leaves IsFire false and keeps the
            // current rotation.
            m_param     = new Param( dir, speed );

            // 角度更新
            if( dir != Vector3.zero )
            {   // xに向かってるドット絵なので、x軸と考える角度を出す
                // The angle from Math2D.GetAngle is passed as degrees about Z, turning a sprite
                // drawn facing +X toward dir.
                transform.rotation  = Quaternion.AngleAxis( Math2D.GetAngle( dir ), Vector3.forward );
            }
        }

        /// <summary>
        /// ポーズ設定
        /// </summary>
        /// <param name="enable">true:ポーズオン false:ポーズオフ</param>
        public override void SetPause( bool enable )
        {
            base.SetPause( enable );
            m_taskManager.PauseAll( enable );
        }

        /// <summary>
        /// パラメータの取得
        /// </summary>
        public Bullet.Param GetParam()
        {
            return  m_param;
        }

        /// <summary>
        /// 弾のタイプを取得
        /// </summary>
        public BomType.BULLET_TYPE GetBulletType()
        {
            return  m_bulletType;
        }

        /// <summary>発射しているときは有効</summary>
        public bool IsFire()
        {
            // Only the direction decides this; speed isn't checked, so a bullet fired with speed 0
            // and a non-zero direction still counts as fired.
            return  m_param.dir != Vector3.zero;
        }


        /// <summary>
        /// タスク：初期化
        /// </summary>
        private bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            lock( this )
            {
                // Returning true ends this one-shot task. Returning false keeps it in the
                // INITIALIZE slot, so Update keeps running only this task on later frames until
                // the common work and its Map exist.
                if( IsInitialized() == true )
                {   // 初期化済み
                    return true;
                }
                var commonWork  = BomGameEngine.GetCommonWork();
                if( commonWork == null || commonWork.Map == null )
                {   // ステージの情報まで初期化が終わるのを待つ
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// タスク：ゲーム領域外チェック
        /// ゲーム領域外に出たら消滅する
        /// </summary>
        private bool Task_GameAreaOutCheck( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            var commonWork  = BomGameEngine.GetCommonWork();
            var map         = commonWork.Map;
            if( map.IsInnerGameArea( GetCellPosition() ) )
            {
                return false;
            }

            // 画面外になった
            DestroyUnitGameObject();
            return  true;
        }
    }
}
