/*
 * Provides the shared base for player and enemy characters: a per-type control buffer, per-frame
 * tasks, collision-driven damage and stun, and pop-in animations. Callers set controls through
 * Control or through persistent ControlSwitch entries; each unpaused frame Task_UpdateControl
 * replays the enabled switches and then advances the buffer that GetNowControl and GetPreControl
 * read. InitGameUnit registers the control and map tasks, and OnUnitCollisionEnter2D queues damage
 * and stun tasks. StartPopAnimation queues an animation plus a timer that later turns graphics and
 * collisions back on. Update runs every task slot in order under a lock, and ResetGameUnit clears
 * the controls, the map entries and all tasks.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// プレイヤー・エネミー・ボンバーマン共有クラス
    /// </summary>
    public class Character : MapGameUnit
    {
        /// <summary>制御タイプ</summary>
        public enum CONTROL_TYPE
        {
            /// <summary>リセット</summary>
            RESET           = 0,

            /// <summary>移動</summary>
            MOVE,
            /// <summary>攻撃</summary>
            ATTACK,
            /// <summary>死亡</summary>
            KILL,
            /// <summary>スタン（気絶）する</summary>
            STUN,
            /// <summary>勝利</summary>
            WIN,
            /// <summary>制限時間経過</summary>
            TIMEUP,
            /// <summary>昇格</summary>
            RAISE,
            /// <summary>引き分け</summary>
            DRAW,
            /// <summary>最大数</summary>
            MAX_NUM,

            // 別名（呼び出し側での呼び名）
            NONE            = RESET,
            /// <summary>
            /// Aliases reuse the values of the main entries, so MAX_NUM stays 9. Each alias
            /// therefore writes the same buffer and switch slot as its target: DEAD, DEAD_FORCE,
            /// DRIVE, EVENT and GAME_OVER all equal KILL (3), and GetNowControl can't tell them
            /// apart.
            /// </summary>
            BOMB            = ATTACK,
            DEAD            = KILL,
            DEAD_FORCE      = KILL,
            DRIVE           = KILL,
            EVENT           = KILL,
            GAME_OVER       = KILL,
            WIN_WAIT        = WIN,
            /// <summary>
            /// LOSE, TIME_UP and TIMEOVER equal TIMEUP (6), while REBORN, RESURRECTION,
            /// RESERVE_DEAD_CANCEL and APPEAR equal RAISE (7).
            /// </summary>
            TIME_UP         = TIMEUP,
            TIMEOVER        = TIMEUP,
            LOSE            = TIMEUP,
            REBORN          = RAISE,
            RESURRECTION    = RAISE,
            RESERVE_DEAD_CANCEL = RAISE,
            APPEAR          = RAISE,
        }

        /// <summary>ポップアニメーションタイプ</summary>
        public enum POP_ANIM_TYPE
        {
            /// <summary>無し</summary>
            NON,
            /// <summary>煙</summary>
            SMOKE,
            /// <summary>スケール</summary>
            SCALE,
        }

        /// <summary>タスクタイプ</summary>
        private enum TASK_TYPE
        {
            /// <summary>制御更新</summary>
            UPDATE_CONTROL  = 0,

            /// <summary>ポップアニメーション</summary>
            POP_ANIMATION,
            /// <summary>ポップタイマー</summary>
            POP_TIMER,
            /// <summary>ダメージ</summary>
            DAMAGE,
            /// <summary>スタン</summary>
            STUN,
            /// <summary>マップ更新</summary>
            UPDATE_MAP,

            /// <summary>最大数</summary>
            MAX_NUM,

        }

        /// <summary>リソースデータ構造体</summary>
        private struct ResourceData
        {
            /// <summary>「プロパティエフェクト」プレハブ</summary>
            public GameObject   popEffect;
        }


        /// <summary>
        /// 制御型情報
        /// </summary>
        public struct ControlSwitchInfo
        {
            /// <summary>
            /// enable marks the entry for replay by Task_UpdateControl on every frame; param is the
            /// value handed to Control on each replay.
            /// </summary>
            public bool     enable;
            public object   param;
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ControlSwitchInfo( bool e, object p )
            {
                enable  = e;
                param   = p;
            }
        }

        /// <summary>
        /// キャラクター状態データ型
        /// </summary>
        public class CharacterStatusData
        {
            /// <summary>「メインボディ」当たり判定に使用するコリジョン</summary>
            public BodyCollision    mainBody            = null;

            /// <summary>「無敵フラグ」trueで有効</summary>
            public bool             invincible          = false;

            /// <summary>移動フィルター</summary>
            public int              moveFilter          = 0;


            /// <summary>「インスタンス」キャラクターの姿勢を管理するための変数</summary>
            public Vector3          characterDir        = Vector3.zero;

            /// <summary>「レベル」強さの値。バトル開始時にパワーアップ情報から決まる</summary>
            public int              level               = 1;
        }

        /// <summary>制御タスク管理バッファ</summary>
        protected DataBuffer<int>   m_controlBuffer             = new DataBuffer<int>( (int)CONTROL_TYPE.MAX_NUM, 3, 0 );

        /// <summary>「インスタンス」状態管理変数</summary>
        protected CharacterStatusData   m_charaStatus           = new CharacterStatusData();
        
        /// <summary>「プロパティ」制御更新変更用タスク</summary>
        private bool                m_isControlSwitch           = false;

        /// <summary>「プロパティ」制御</summary>
        private ControlSwitchInfo[] m_controlSwitchList         = new ControlSwitchInfo[ (int)CONTROL_TYPE.MAX_NUM ];


        /// <summary>タスク管理</summary>
        private TaskManager             m_taskManager           = new TaskManager( 10, 50, 1000 );


        /// <summary>「プロパティ」リソースデータ構造体</summary>
        private ResourceData    m_resourceData  = new ResourceData();


        /// <summary>「プロパティ」キャラクターの状態Dead原因タイプ</summary>
        private BomType.UNIT_TYPE       m_causeOfDethUnitType       = BomType.UNIT_TYPE.UNKNOWN;
        

        /// <summary>
        /// 「メソッド」アウェイク
        /// MonoBehaviourのメソッド
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // mainBody stays null when there is no unit collision object or no BodyCollision under
            // it. In that case IsDead returns false and GetMainBody returns null.
            GameObject  unitCollision   = GetUnitCollisionObject();
            if( unitCollision != null )
            {
                m_charaStatus.mainBody          = unitCollision.GetComponentInChildren<BodyCollision>();
            }
            // GetDefaultMoveFilter is virtual, so a subclass override sets the starting filter
            // here; this class returns 0.
            m_charaStatus.moveFilter            = GetDefaultMoveFilter();
        }

        /// <summary>
        /// 「メソッド」更新
        /// MonoBehaviourのメソッド
        /// ポーズ中は制御更新タスクは動かないようにしている
        /// </summary>
        protected override void Update()
        {
            lock( this )
            {
                base.Update();

                // Slots run in TASK_TYPE order each frame. Only UPDATE_CONTROL is skipped while
                // paused, so pop animation, damage, stun and map updates keep running during a
                // pause.
                for( int i = (int)TASK_TYPE.UPDATE_CONTROL; i < (int)TASK_TYPE.MAX_NUM; i++ )
                {
                    if( i == (int)TASK_TYPE.UPDATE_CONTROL )
                    {   // ポーズ中は何もしない
                        if( IsPause() == true )
                        {
                            continue;
                        }
                    }
                    m_taskManager.Execute( i );
                }
            }
        }

        /// <summary>
        /// 「メソッド」ゲームユニット初期化
        /// </summary>
        public override void InitGameUnit()
        {
            base.InitGameUnit();

            // タスク登録
            if( m_taskManager.IsEmpty( (int)TASK_TYPE.UPDATE_CONTROL ) == true )
            {
                // Each task is added only when its slot is empty, so repeated InitGameUnit calls
                // don't register duplicates. Both tasks return false and stay until ResetGameUnit
                // removes them.
                m_taskManager.Add( (int)TASK_TYPE.UPDATE_CONTROL, Task_UpdateControl );
            }

            if( m_taskManager.IsEmpty( (int)TASK_TYPE.UPDATE_MAP ) == true )
            {
                m_taskManager.Add( (int)TASK_TYPE.UPDATE_MAP, Task_UpdateMap );
            }
        }

        /// <summary>
        /// 「メソッド」プレイデータのリセット
        /// </summary>
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();

            // This is the same buffer reset that ClearControl performs.
            m_controlBuffer.Clear( -1 );

            var map     = BomGameEngine.GetCommonWork().Map;
            map.RemoveElementAll( this );

            // The death cause returns to UNKNOWN. The RemoveAll below also drops the control and
            // map tasks, so they run again only after InitGameUnit registers them again.
            m_causeOfDethUnitType   = BomType.UNIT_TYPE.UNKNOWN;


            // タスク停止
            m_taskManager.RemoveAll();
        }

        /// <summary>
        /// 「メソッド」コンポーネント作成
        /// </summary>
        protected override bool SetupComponent()
        {
            // リジッドボディ追加
            base.SetupComponent();
            // A kinematic Rigidbody2D is ensured so the trigger colliders report contacts without
            // physics moving the character.
            Rigidbody2D   rigidBody     = gameObject.GetComponent<Rigidbody2D>();
            if( rigidBody == null )
            {
                rigidBody   = gameObject.AddComponent<Rigidbody2D>();
            }
            rigidBody.isKinematic       = true;

            // コリジョンは判定だけに使用する。内部で作成したリジッドボディを使ったシミュレーションはしないので伝達率は意味なし
            Collider2D[]        colliderList    = gameObject.GetComponentsInChildren<Collider2D>();
            // Every child Collider2D becomes a trigger, so contacts only feed the collision
            // callbacks and never push bodies apart.
            foreach( var collider in colliderList )
            {
                collider.isTrigger  = true;
            }

            // Returns true no matter what base.SetupComponent returned.
            return  true;
        }



        /// <summary>
        /// 「メソッド」強さの値を設定する
        /// 「パブリック」
        /// </summary>
        public void SetLevel( int level )
        {
            // Zero or negative levels become 1, so SetLevel(0) and SetLevel(-3) both store 1.
            // Task_PopAnimationSmoke uses the level to pick its Smoke asset.
            if( level <= 0 )
            {   // 不正値
                level   = 1;
            }

            // 強さの値を設定
            m_charaStatus.level = level;
        }


        /// <summary>
        /// 「メソッド」キャラクターの向きを変更する
        /// 「プロトタイプ」
        /// </summary>
        protected virtual bool ChangeCharacterDir( Vector3 dir, bool move = true )
        {
            // 移動方向変化チェック
            bool    isChange    = false;

            // The X test runs first and the Y test may overwrite its result, so a diagonal dir
            // ends as up or down. A zero dir changes nothing and returns false.
            if( dir.x < 0.0f )
            {   // X- 左
                if( 0.0f <= m_charaStatus.characterDir.x )
                {   // 左じゃなかった
                    isChange    = true;
                }
                m_charaStatus.characterDir  = Vector3.left;
            }
            else if( 0.0f < dir.x )
            {   // X+ 右
                if( m_charaStatus.characterDir.x <= 0.0f )
                {   // 右じゃなかった
                    isChange    = true;
                }
                m_charaStatus.characterDir  = Vector3.right;
            }

            // Example: facing left (-1,0) with dir (1,1), the X branch flags a change and sets
            // right (1,0). Then Y sees y 0 ≤ 0, flags a change again and leaves up (0,1). Facing
            // up with dir (0,1) keeps up and returns false.
            if( dir.y < 0.0f )
            {   // Y- 下
                if( 0.0f <= m_charaStatus.characterDir.y )
                {   // 下じゃなかった
                    isChange    = true;
                }
                m_charaStatus.characterDir  = Vector3.down;
            }
            else if( 0.0f < dir.y )
            {   // Y+ 上
                if( m_charaStatus.characterDir.y <= 0.0f )
                {   // 上じゃなかった
                    isChange    = true;
                }
                m_charaStatus.characterDir  = Vector3.up;
            }
            return  isChange;
        }

        /// <summary>
        /// 「メソッド」キャラクターにアイテム設定
        /// 「プロトタイプ」
        /// </summary>
        public virtual bool SetItem( BomType.ITEM_TYPE type, Item.Param param, bool setDrop = true,
            Item.NetInfo netInfo = new Item.NetInfo() )
        {
            // This class accepts no item and returns false; subclasses override it.
            return  false;
        }

        /// <summary>
        /// 「メソッド」キャラクターからアイテムロスト
        /// 「プロトタイプ」
        /// </summary>
        public virtual bool LostItem( BomType.ITEM_TYPE type, Item.Param param,
            MapCell.Position throwCellPos, Item.NetInfo netInfo = new Item.NetInfo() )
        {
            return  false;
        }

        /// <summary>
        /// 制御
        /// 「パブリック」
        /// </summary>
        public virtual void Control( int type, object param = null )
        {
            lock( this )
            {
                // Every type except MOVE, including RESET and the values that alias to it, stores
                // 1 in its slot as a request flag.
                switch( type )
                {
                    default:
                    case (int)CONTROL_TYPE.RESET:   // 制御データリクエスト
                        m_controlBuffer.Set( type, 1 );
                        break;

                    case (int)CONTROL_TYPE.MOVE:    // 移動
                        // MOVE stores its param, which must be a boxed int; any other type throws
                        // InvalidCastException. A null param leaves the MOVE slot unchanged.
                        if( param  == null )
                        {
                            break;
                        }
                        m_controlBuffer.Set( type, (int)param );
                        break;
                }
            }
        }

        /// <summary>
        /// Enum overload; an alias arrives here already as its shared int value.
        /// </summary>
        public void Control( CONTROL_TYPE type, object param = null ) { Control( (int)type, param ); }

        /// <summary>
        /// 共通制御
        /// 「パブリック」
        /// </summary>
        public virtual void ControlSwitch( int type, bool enable, object param = null )
        {
            lock( this )
            {
                // A type at or past the list length (MAX_NUM, 9) is ignored.
                if( m_controlSwitchList.Length <= type )
                {
                    return;
                }
                m_controlSwitchList[ type ] = new ControlSwitchInfo( enable, param );

                // Enabling sets the replay flag at once. Disabling clears it only if a scan finds
                // no entry still enabled: with MOVE and ATTACK on, turning MOVE off keeps replay
                // running for ATTACK.
                if( enable == true )
                {   // 常に制御する
                    m_isControlSwitch   = true;
                }
                else
                {   // 常に制御有無検索
                    foreach( var s in m_controlSwitchList )
                    {
                        if( s.enable == true )
                        {
                            return;
                        }
                    }
                    m_isControlSwitch   = false;
                }
            }
        }

        /// <summary>
        /// 制御クリア
        /// 「パブリック」
        /// </summary>
        public virtual void ClearControl()
        {
            lock( this )
            {
                // Same reset that ResetGameUnit applies, without touching the tasks or the map.
                m_controlBuffer.Clear( -1 );
            }
        }

        /// <summary>
        /// AIリセット
        /// 「パブリック」
        /// </summary>
        public virtual void ResetAI()
        {

        }

        /// <summary>
        /// キャッシュデータのロード
        /// </summary>
        public override void LoadCacheData()
        {
            // The guard makes the smoke load and pool reservation happen once. Once popEffect is
            // set here, Task_PopAnimationSmoke reuses it and skips its level-based Smoke lookup.
            if( IsCacheLoaded() == true )
            {
                return;
            }
            base.LoadCacheData();

            var resourceManager     = BomGameEngine.GetInstance().GetResourceManager();
            m_resourceData.popEffect    = resourceManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( "Smoke1" ) ) as GameObject;

            // プールにストック
            if( m_resourceData.popEffect != null )
            {
                PrefabPool.ReserveAsync( m_resourceData.popEffect, 1 );
            }
        }

        /// <summary>
        /// キャラクターが死亡した時に呼ばれるコールバック
        /// </summary>
        /// <param name="killerUnit">攻撃したユニット 管理者（エネミーなのか、バトルマネージャーなのか）はまだ判定しない</param>
        public virtual void CallbackCharacterDead( GameUnit killerUnit )
        {

        }

        /// <summary>
        /// キャラクターが被弾した時に呼ばれるコールバック
        /// </summary>
        /// <param name="damageUnit">攻撃したユニット 管理者（エネミーなのか、バトルマネージャーなのか）はまだ判定しない</param>
        public virtual void CallbackCharacterDamage( GameUnit damageUnit )
        {

        }

        /// <summary>
        /// 衝突コールバック
        /// </summary>
        public override void OnUnitCollisionEnter2D( UnitCollisionData colData )
        {
            // sw only feeds the network test below, which reduces to IsNetworkBattle() returning
            // true.
            bool    sw  = true;
            lock( this )
            {
                // 無敵中
                if( ( colData.hitUnitCol.GetMainUnitType() != BomType.UNIT_TYPE.BLOCK )
                &&  ( m_charaStatus.invincible == true ) )
                {   // ブロック以外からダメージを受けない
                    // While invincible, only a collision whose hit unit's main type is BLOCK
                    // reaches the damage and stun checks.
                    return;
                }

                // 被ダメージ処理
                if( ( colData.myUnitCol is BodyCollision )
                &&  ( colData.hitUnitCol  is DamageCollision ) )
                {
                    var commonWork  = BomGameEngine.GetCommonWork();

                    // ネット攻撃判定
                    var netMgr  = BomGameEngine.GetInstance().GetNetBattleManager();
                    // In a network battle, a character other than the common work's Player ignores
                    // damage from a collision it owns itself. That player, and every other
                    // combination, queues damage.
                    bool    isNetwork   = ( netMgr != null && netMgr.IsNetworkBattle() == sw  );
                    if( isNetwork == true )
                    {   // プレイヤー以外のキャラクターが、自分の爆弾に当たった場合はダメージを受けない
                        if( ( this != commonWork.Player )
                        &&  ( colData.hitUnitCol.GetOwner() == this ) )
                        {
                        }
                        else
                        {
                            // Only one damage task may exist, and hits that arrive while it runs
                            // are dropped. Task_Damage lives for at least 1 s and 10 executions,
                            // which makes that window a no-damage period.
                            if( m_taskManager.IsEmpty( (int)TASK_TYPE.DAMAGE ) == true )
                            {
                                m_taskManager.Add( (int)TASK_TYPE.DAMAGE, Task_Damage, colData );
                            }
                        }
                    }
                    else
                    {   // シングルモード
                        // Offline, every body-versus-damage hit queues damage under the same
                        // one-task rule.
                        if( m_taskManager.IsEmpty( (int)TASK_TYPE.DAMAGE ) == true )
                        {
                            m_taskManager.Add( (int)TASK_TYPE.DAMAGE, Task_Damage, colData );
                        }
                    }
                }

                // スタン
                if( ( colData.myUnitCol is BodyCollision )
                &&  ( colData.hitUnitCol  is StunCollision ) )
                {   // スタン
                    // A stun is queued only when none is pending. Task_Stun ends after one run, so
                    // a later StunCollision can queue a new one.
                    if( m_taskManager.IsEmpty( (int)TASK_TYPE.STUN ) == true )
                    {
                        m_taskManager.Add( (int)TASK_TYPE.STUN, Task_Stun );
                    }
                }
            }
        }

        /// <summary>
        /// 「メソッド」移動フィルタ取得
        /// </summary>
        public virtual int GetDefaultMoveFilter()
        {
            return 0;
        }

        /// <summary>
        /// 「メソッド」無敵の設定
        /// </summary>
        public void SetInvincible( bool enable )
        {
            lock( this )
            {
                m_charaStatus.invincible    = enable;
            }
        }

        /// <summary>
        /// 「メソッド」無敵中？
        /// </summary>
        public bool IsInvincible()
        {
            lock( this )
            {
                return  m_charaStatus.invincible;
            }
        }

        /// <summary>
        /// 「メソッド」キャラクターの登場アニメーション
        /// </summary>
        /// <param name="type">ポップアニメーションタイプ</param>
        /// <param name="animTime">アニメーション時間</param>
        public void StartPopAnimation( POP_ANIM_TYPE type, float animTime )
        {
            // 登場中は何もしない
            if( m_taskManager.IsEmpty( (int)TASK_TYPE.POP_ANIMATION ) == false )
            {
                // A pop already in progress makes the call do nothing, and the running animation
                // keeps its own time.
                return;
            }

            // The character stays hidden and can't be hit until Task_PopTimer reaches animTime and
            // turns both back on.
            SetGraphicsEnable( false );
            SetCollisionEnableAll( false );

            // NON and any unlisted type fall to the default label with SMOKE. Both branches queue
            // a timer with the same animTime, so visibility returns even if the animation task
            // ends early.
            switch( type )
            {
            case POP_ANIM_TYPE.SMOKE:
            default:
                m_taskManager.Add( (int)TASK_TYPE.POP_ANIMATION, Task_PopAnimationSmoke, animTime );
                m_taskManager.Add( (int)TASK_TYPE.POP_TIMER, Task_PopTimer, animTime );
                break;

            case POP_ANIM_TYPE.SCALE:
                m_taskManager.Add( (int)TASK_TYPE.POP_ANIMATION, Task_PopAnimationScale, animTime );
                m_taskManager.Add( (int)TASK_TYPE.POP_TIMER, Task_PopTimer, animTime );
                break;
            }
        }

        /// <summary>
        /// 「メソッド」キャラの向きを取得
        /// </summary>
        public Vector3 GetCharacterDir()
        {
            return  m_charaStatus.characterDir;
        }

        /// <summary>
        /// 「メソッド」キャラの向きをマップセル座標で取得
        /// </summary>
        public MapCell.Position GetCharacterCellDir()
        {
            // characterDir only ever holds a unit axis or zero, so truncation gives exact cells:
            // left (-1,0,0) becomes (-1,0).
            return  new MapCell.Position( (int)m_charaStatus.characterDir.x, (int)m_charaStatus.characterDir.y );
        }

        /// <summary>
        /// 「メソッド」移動フィルタを取得
        /// </summary>
        public int  GetMoveFilter()
        {
            return  m_charaStatus.moveFilter;
        }

        /// <summary>
        /// 「メソッド」メインボディを取得
        /// 「パブリック」
        /// </summary>
        public BodyCollision GetMainBody()
        {
            return  m_charaStatus.mainBody;
        }

        /// <summary>
        /// 「メソッド」制御取得
        /// </summary>
        public int GetNowControl( CONTROL_TYPE type )
        {
            // Reads index 1 of this type's buffer entry; GetPreControl reads index 2 of the same
            // entry.
            return  m_controlBuffer.Get( (int)type, 1 );
        }
        public int GetPreControl( CONTROL_TYPE type )
        {
            return  m_controlBuffer.Get( (int)type, 2 );
        }

        /// <summary>
        /// 「メソッド」キャラクターの状態Dead原因タイプを取得
        /// </summary>
        public BomType.UNIT_TYPE    GetCauseOfDethUnitType()
        {
            return  m_causeOfDethUnitType;
        }

        /// <summary>
        /// 「メソッド」死亡状態？
        /// 「パブリック」
        /// </summary>
        /// <returns>true:死亡</returns>
        public virtual bool IsDead()
        {
            lock( this )
            {
                BodyCollision   mainBody    = m_charaStatus.mainBody;
                if( mainBody == null )
                {
                    return  false;
                }
                // Only a hit point of exactly 0 counts as dead here, while Task_Damage treats any
                // value at or below 0 as a kill.
                return  ( mainBody.GetHitPoint() == 0 );
            }
        }

        /// <summary>
        /// 「メソッド」ジャンプ中かどうか調べる
        /// 「パブリック」
        /// </summary>
        public virtual bool IsJump()
        {
            return  false;
        }

        /// <summary>
        /// 「メソッド」登場アニメーション中ではない？
        /// 登場アニメーション中はfalse
        /// </summary>
        public bool IsPoped()
        {
            return  ( m_taskManager.IsEmpty( (int)TASK_TYPE.POP_TIMER ) == true );
        }

        /// <summary>
        /// 「メソッド」ボディが有効？
        /// </summary>
        public bool IsBodyEnable()
        {
            lock( this )
            {
                GameObject  unitCollision   = GetUnitCollisionObject();
                if( unitCollision == null )
                {
                    return  false;
                }
                // Returns true when any BodyCollision under the collision object is enabled; if
                // every body is disabled, the result is false.
                BodyCollision[]     bodyColList     = unitCollision.GetComponentsInChildren<BodyCollision>();
                if( bodyColList == null )
                {
                    return  false;
                }
                foreach( var bodyCol in bodyColList )
                {
                    if( bodyCol.enabled == true )
                    {
                        return  true;
                    }
                }
                return  false;
            }
        }

        /// <summary>
        /// 「パブリック」敵キャラか？
        /// </summary>
        public bool IsEnemy()
        {
            // Any character that isn't a Player is an enemy, and so is an EnemyBomberMan even when
            // it is also a Player.
            if( ( this as Player ) == null
            ||  ( this as EnemyBomberMan ) != null )
            {   // プレイヤーじゃない or ネット対戦の敵ボンバーマン
                return  true;
            }
            return  false;
        }

        /// <summary>
        /// 「メソッド」オブジェクト構築
        /// 「プロトタイプ」
        /// </summary>
        /// <param name="type">ユニットタイプ</param>
        protected override void Construct( BomType.UNIT_TYPE type )
        {
            // UNKNOWN becomes CHARACTER, so the base always receives a concrete unit type.
            if( type == BomType.UNIT_TYPE.UNKNOWN )
            {
                type    = BomType.UNIT_TYPE.CHARACTER;
            }

            base.Construct( type );
        }



        /// <summary>
        /// 「メソッド」タスク：制御更新
        /// </summary>
        private bool Task_UpdateControl( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // 制御即時反映
            if( m_isControlSwitch == true )
            {
                // Each enabled switch is replayed through the virtual Control before the buffer
                // update. For example, an enabled MOVE switch with param 3 writes 3 to the MOVE
                // slot every frame until it is disabled.
                for( int i = 0; i < m_controlSwitchList.Length; i++ )
                {
                    var s   = m_controlSwitchList[ i ];
                    if( s.enable == false )
                    {
                        continue;
                    }
                    Control( i, s.param );
                }
            }
            // UpdateSystem runs after this frame's requests are written. Returning false keeps the
            // task alive, so it never ends on its own.
            m_controlBuffer.UpdateSystem();

            return  false;
        }

        /// <summary>
        /// 「メソッド」タスク：無敵モードON/OFF
        /// </summary>
        private bool Task_SetInvincible( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            bool    enable  = false;
            if( tParam != null )
            {
                enable  = (bool)tParam;
            }

            SetInvincible( enable );
            return  true;
        }

        /// <summary>
        /// 「メソッド」タスク：ポップアニメーション：煙
        /// </summary>
        private bool Task_PopAnimationSmoke( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Without a parameter the smoke lasts 0.5 s.
            float   animTime    = 0.5f;
            if( tParam != null )
            {
                animTime    = (float)tParam;
            }

            // Setup happens only on the first execution; later frames only wait for animTime.
            if( nExecNum == 1 )
            {
                var resourceManager     = BomGameEngine.GetInstance().GetResourceManager();

                if( m_resourceData.popEffect == null )
                {   // レベルに応じた煙
                    // Tries Smoke<level> from the current level down to 1 and stops at the first
                    // asset found; level 3, for example, tries Smoke3, Smoke2, then Smoke1. The
                    // result stays cached for later pops.
                    for( int level = m_charaStatus.level; ( 0 < level ) && ( m_resourceData.popEffect == null ); level-- )
                    {
                        m_resourceData.popEffect    = resourceManager.LoadAsset( BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath( "Smoke" + level ) ) as GameObject;
                    }
                    if( m_resourceData.popEffect == null )
                    {   // 無いエフェクト
                        // With no smoke asset the task ends at once; Task_PopTimer still turns
                        // graphics and collisions back on after animTime.
                        return  true;
                    }
                }

                GameObject  effectObj   = InstantiateCell( m_resourceData.popEffect, GetCellPosition() );
                if( effectObj == null )
                {
                    return  true;
                }

                // 煙エフェクト作成
                var     effect  = effectObj.GetComponent<UnitEffect>();
                if( effect == null )
                {   // スクリプトがアタッチされていない
                    // The object is destroyed when it has no UnitEffect, because this task can
                    // only end effects through UnitEffect.EffectEnd.
                    GameObject.Destroy( effectObj );
                    return  true;
                }
                // The effect is kept as task-local data so that the frame reaching animTime can
                // end it.
                m_taskManager.SetLocalData( tThis, effect );
            }

            // 遅延
            if( fExecSec < animTime )
            {
                // fExecSec is used as time since the task started: with animTime 0.5, every frame
                // before 0.5 s returns false.
                return  false;
            }

            // 煙エフェクト終了
            var     sEffect    = (UnitEffect)m_taskManager.GetLocalData( tThis );
            // When the local data is null, EffectEnd is skipped and the task still ends.
            if( sEffect != null )
            {   // 対象エフェクトの終了
                sEffect.EffectEnd();
            }

            return  true;
        }

        /// <summary>
        /// 「メソッド」タスク：ポップアニメーション：スケール
        /// </summary>
        private bool Task_PopAnimationScale( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Defaults to 0.5 s, as in the smoke animation.
            float   animTime    = 0.5f;
            if( tParam != null )
            {
                animTime    = (float)tParam;
            }

            var     graphics    = GetUnitGraphics2DObject();
            if( nExecNum == 1 )
            {
                // The first execution shows the graphics at once, stores the current local scale
                // as the target and starts a fade-in over animTime.
                SetGraphicsEnable( true );

                // 登場状態では拡大縮小
                // 既存のスケールを記憶
                m_taskManager.SetLocalData( tThis, graphics.transform.localScale );
                SystemEffect.StartFadeEffect( this.gameObject, FadeEffect.FADE_TYPE.FADE_IN, animTime );
            }

            // 記憶したスケール
            var     baseScale   = (Vector3)m_taskManager.GetLocalData( tThis );

            // スケール更新
            float   scale   = fExecSec / animTime;
            // Only X scales, linearly with time. With animTime 0.5 and fExecSec 0.25, scale is 0.5
            // and X is half the stored value. At or past 1, the stored scale is restored exactly
            // and the task ends.
            if( 1.0f <= scale )
            {
                SetGraphicsScale( baseScale );
                return  true;
            }
            SetGraphicsScale( new Vector3( baseScale.x * scale, baseScale.y, baseScale.z ) );

            // アニメーションが進行中
            return  false;
        }

        /// <summary>
        /// 「メソッド」タスク：ポップタイマー
        /// </summary>
        private bool Task_PopTimer( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Without a parameter the delay is 0, so the first execution ends the pop.
            float   animTime    = 0.0f;
            if( tParam != null )
            {
                animTime    = (float)tParam;
            }

            // 遅延
            if( fExecSec < animTime )
            {
                return  false;
            }

            // Ending this task empties POP_TIMER, so IsPoped returns true from here on.
            SetGraphicsEnable( true );
            SetCollisionEnableAll( true );
            return  true;
        }

        /// <summary>
        /// 「メソッド」タスク：マップ更新
        /// </summary>
        private bool Task_UpdateMap( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            var     map     = BomGameEngine.GetCommonWork().Map;
            // A missing map skips the update, and the task still stays alive.
            if( map != null )
            {
                map.UpdateRectElement( this );
            }
            return  false;
        }

        /// <summary>
        /// 「メソッド」タスク：ダメージ
        /// リクエストが集まった時点でこのスレッド（タスク）を開始
        /// </summary>
        private bool Task_Damage( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // The task stays alive while fExecSec < 1.0 or nExecNum < 10, so it ends only once
            // both limits are reached: around the 60th run at 60 frames per second, and on the
            // 10th run (about 2 s) at 5 frames per second. While it lives, OnUnitCollisionEnter2D
            // drops new damage.
            lock( this )
            {
                // A null tParam ends the task at once; OnUnitCollisionEnter2D always passes its
                // collision data.
                if( tParam == null )
                {   // 不正値
                    return  true;
                }


                // Damage is applied on the first execution only. The casts hold because only
                // BodyCollision-versus-DamageCollision hits queue this task.
                if( nExecNum == 1 )
                {   // ダメージ
                    UnitCollisionData   colData         = (UnitCollisionData)tParam;
                    BodyCollision       myBody          = (BodyCollision)colData.myUnitCol;
                    DamageCollision     hitDamageCol    = (DamageCollision)colData.hitUnitCol;

                    myBody.Damage( hitDamageCol.GetDamage() );

                    var     mainUnit    = hitDamageCol.GetMainUnit();
                    // When the hit's main unit is a DamageCollision or ExplosionPartsEffect, its
                    // owner is credited, or the owner's owner when that owner is an
                    // ExplosionEffect. Any other main unit is credited directly. The cause of
                    // death then records the main unit's type.
                    if( myBody.GetHitPoint() <= 0 )
                    {   // ヒットポイントがゼロになったら、ヒットしたダメージコリジョンの持ち主からの因果関係を探る
                        if( ( mainUnit is DamageCollision )
                        ||  ( mainUnit as ExplosionPartsEffect )    != null )
                        {   // 爆弾にあたった
                            var     killerUnit      = mainUnit.GetOwner();
                            if( ( killerUnit != null ) && ( killerUnit as ExplosionEffect ) != null )
                            {   // 爆発にあたった「ユーザー爆弾 → 時限爆弾 → 爆発」の影響を受けると、どの爆弾で死んだかわからないので、ここでリカバリを取る
                                CallbackCharacterDead( killerUnit.GetOwner() );
                            }
                            else
                            {   // 時限爆弾に当った「ユーザー爆弾 → 時限爆弾」
                                CallbackCharacterDead( killerUnit );
                            }
                        }
                        else
                        {   // 直接爆発エフェクトにあたった
                            CallbackCharacterDead( mainUnit );
                        }

                        // ゲームマネージャーに自キャラが死亡したことをリクエストする
                        var     commonWork      = BomGameEngine.GetCommonWork();
                        // Unless this character is the common work's Player, an Enemy's death adds
                        // to the kill tally under its enemy type, and an EnemyBomberMan's death
                        // adds to it under UNKNOWN. Either death raises deadEnemyCount by 1. The
                        // Enemy test comes first, so a unit that is both is counted once.
                        if( ( this as Enemy ) != null )
                        {   // 今サバイバル限定
                            Enemy   enemy   = (Enemy)this;
                            if( this != commonWork.Player )
                            {   // プレイヤーが敵を倒した数のカウントは、プレイヤーが倒した数にカウントする
                                commonWork.PlayData.battleResult.CountEnemyKill( enemy.GetEnemyType(), 1 );
                            }
                            commonWork.PlayData.deadEnemyCount += 1;
                        }
                        else if( ( this as EnemyBomberMan ) != null )
                        {   // 今サバイバル限定
                            if( this != commonWork.Player )
                            {   // プレイヤーが倒した敵ボンバーマンの数は、プレイヤーが撃破したことにする
                                commonWork.PlayData.battleResult.CountEnemyKill( BomType.ENEMY_TYPE.UNKNOWN, 1 );
                            }
                            commonWork.PlayData.deadEnemyCount += 1;
                        }

                        // キャラクター死亡原因更新
                        m_causeOfDethUnitType   = mainUnit.GetUnitType();
                    }
                    else
                    {   // ダメージ処理は、「死亡時」は出さないことにする
                        // A hit that doesn't kill makes the character blink and reports the main
                        // unit's owner to CallbackCharacterDamage. The damage sound comes from
                        // this character's main body, not from the body that was hit.
                        SystemEffect.StartBlinkEffect( this.gameObject, 1.0f, 0.08f );

                        // ダメージ被弾
                        CallbackCharacterDamage( mainUnit.GetOwner() );

                        // ダメージ音再生先はプレイヤーキャラのメインボディ
                        BomGameEngine.GetInstance().GetSoundEngine()
                            .Play( GetMainBody().GetSoundInfo().damage, 0.0f, 0 );
                    }
                }

                // 最小値
                if( ( fExecSec < 1.0f )
                ||  ( nExecNum < 10 ) )
                {   // 1秒 は攻撃で発生させた爆発を保証するために、意図的に止めている
                    // また、若干の空白時間を作るために止める。連続で攻撃を食らわないように
                    return  false;
                }

                // タスク終了
                return  true;
            }
        }

        /// <summary>
        /// 「メソッド」タスク：スタン
        /// </summary>
        private bool Task_Stun( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // On the first run, a network battle sends the stun only when this is a Player and
            // ignores it for other characters. Offline, it requests STUN through the virtual
            // Control, which in this class stores 1 in that slot. The task ends after this single
            // run.
            bool    sw  = true;
            if( nExecNum == 1 )
            {
                var     netMgr      = BomGameEngine.GetInstance().GetNetBattleManager();
                bool    isNetwork   = ( ( netMgr != null ) && ( netMgr.IsNetworkBattle() == sw ) );
                if( isNetwork == true )
                {   // ネットワーク通信スタン
                    if( ( this as Player ) != null )
                    {   // プレイヤーだけが受け取る（ターン制のゲームではないため）
                        netMgr.SendStun( (Player)this );
                    }
                }
                else
                {
                    Control( (int)CONTROL_TYPE.STUN );
                }
            }
            return  true;
        }
    }
}
