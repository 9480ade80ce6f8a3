/*
 * Spawns characters from an ordered list onto map cells while a unit event runs. At event start,
 * InitializeParam compacts the list and expands the pop-position objects to their youngest
 * children. Each update then walks the list from m_nowIndex. It stops when the units it has
 * spawned and that are still alive reach m_popNum, when an ALL_KILL_WAIT entry finds such units
 * alive, or when no usable cell is found. Spawned units are tracked by hash code in
 * m_popInstanceContainer, which the counting methods match against the unit container's player and
 * enemy lists. ChangeLastBomCharacter queues type overrides that are applied to later enemy bomber
 * spawns. ChacheMainPlayer creates an inactive player ahead of time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Bom;

namespace Bom
{
    /// <summary>
    /// キャラクター出現イベント処理
    /// </summary>
    public class CharacterPopEvent : UnitEvent
    {
        public enum COMMAND
        {
            /// <summary>
            /// Default: the entry uses its own position if that cell is usable, otherwise a random
            /// cell from the pop-position list.
            /// </summary>
            NON,
            ALL_KILL_WAIT,  // 所有しているキャラクター全滅後出現
            POP_FAILE_WAIT, // 出現失敗時は待機
        }

        /// <summary>
        /// One spawn entry, serializable so it can be edited in the inspector; AddPopList and
        /// InsertPopList also build entries at runtime through the constructor.
        /// </summary>
        [System.Serializable]
        private class PopData
        {
            public GameObject   character;
            public GameObject   position;
            public COMMAND      command;
            [HideInInspector]
            public Character    unit;

            public PopData( GameObject c, GameObject p, COMMAND cd )
            {
                character   = c;
                position    = p;
                command     = cd;

                //------
                if ( c != null )
                {
                    // A null prefab leaves unit null; InitializeParam recomputes unit for every
                    // kept entry, and GetBomCharacterNum reads this cached value.
                    unit = c.GetComponent<Character>();
                }
            }
        }

        // 出現させるキャラクターリスト
        [SerializeField]
        private PopData[]       m_popList;
        // キャラクター出現地点
        [SerializeField]
        private GameObject[]    m_popPositionList;
        // 最大出現キャラクター数
        [SerializeField]
        private int             m_popNum = 5;
        // NPCカラーを使用するか
        [SerializeField]
        private bool            m_useNpcColor = true;
        // エディタ処理用色
        [SerializeField]
        private Color           m_editorColor = Color.cyan;

        // 現在の進行度
        private int                         m_nowIndex;
        // キャラクター管理
        private Dictionary<int, GameUnit>   m_popInstanceContainer = new Dictionary<int, GameUnit>( 5 );
        // 直前の出現位置
        private MapCell                     m_prevPopCell;
        // ボンキャラ生成技情報
        private List<BomCharaData>          m_bomCharaData = new List<BomCharaData>();
        // 生成したボンキャラ数
        private int                         m_bomCharaPopCount;

        /// <summary>
        /// A pending override: type is the player type to assign, and index is the value of
        /// m_bomCharaPopCount (the zero-based count of enemy bombers spawned while overrides are
        /// pending) at which it applies.
        /// </summary>
        struct BomCharaData
        {
            public int type;
            public int index;

            public BomCharaData( int t, int i )
            {
                type    = t;
                index   = i;
            }
        }

        // イベント開始時
        protected override void OnEventStart()
        {
            // Runs before any update, so the update loop can rely on m_popList being non-null and
            // on m_popPositionList already being expanded.
            InitializeParam();
        }

        // イベント更新時
        protected override void OnEventUpdate()
        {
            // ChacheMainPlayer takes the same lock on this instance, so the two cannot interleave.
            lock ( this )
            {
                if ( IsPause() )
                {
                    return;
                }

                // Returning here leaves m_nowIndex untouched, so the same entry is retried on the
                // next update.
                var work = BomGameEngine.GetCommonWork();
                if ( work == null || work.Map == null || GetCurrentSceneBlock() == null )
                {
                    return;
                }

                // マップ情報取得
                Map     map = work.Map;

                // Resuming at m_nowIndex keeps already placed entries from spawning again; several
                // entries can be placed in a single update.
                for ( int i = m_nowIndex; i < m_popList.Length; i++ )
                {
                    // Recounted on every iteration. For example, with m_popNum 5 and five tracked
                    // units alive, the loop stops and the entry waits for a later update.
                    int     popNum = GetPopCharacterNum();
                    if ( m_popNum <= popNum )
                    {
                        // 最大値を超えているので中断
                        break;
                    }

                    // 出現キャラクター情報取得
                    PopData character = m_popList[i];

                    // 移動可能情報を取得
                    int     moveFilter = 0;
                    // A prefab without a Character gives filter 0.
                    var     unit = character.character.GetComponent<Character>();
                    if ( unit != null )
                    {
                        moveFilter = unit.GetDefaultMoveFilter();
                    }

                    // Because the loop breaks without advancing m_nowIndex, every later entry also
                    // waits until this one spawns, so the list order is strict.
                    if ( character.command == COMMAND.ALL_KILL_WAIT && 0 < popNum )
                    {
                        // 現在出現キャラクターが出ているので停止する
                        break;
                    }

                    // 出現位置チェック
                    MapCell     cell = null;

                    // An entry without a position leaves cell null and goes straight to the random
                    // selection below.
                    if ( character.position != null )
                    {
                        cell = map.GetCell( map.GetCellPos( character.position.transform.position ) );

                        // Unlike NON and ALL_KILL_WAIT, this command never falls back to a random
                        // position; it waits until its own cell becomes usable.
                        if ( character.command == COMMAND.POP_FAILE_WAIT && !IsPopEnableCell( cell, moveFilter ) )
                        {
                            // 配置失敗状態
                            break;
                        }
                    }

                    // Reached when there is no own position, or the own cell is blocked for a
                    // non-POP_FAILE_WAIT entry.
                    if ( !IsPopEnableCell( cell, moveFilter ) )
                    {
                        // ランダムに決める
                        int     popPos = m_popPositionList.Length;
                        // With a single position, the previous-cell rule is not applied, so the
                        // same cell may be reused on consecutive spawns.
                        if ( popPos == 1 )
                        {
                            // 出現地点が一つならその地点だけをチェックする
                            GameObject      posObj = m_popPositionList[0];
                            MapCell         checkCell = map.GetCell( map.GetCellPos( posObj.transform.position ) );

                            if ( IsPopEnableCell( checkCell, moveFilter ) )
                            {
                                cell = checkCell;
                            }
                        }
                        else
                        {
                            // Scans every position once, starting at a random offset. For example,
                            // with 4 positions and start 2, it checks 2, 3, 0, 1. With zero
                            // positions the loop does not run and cell stays null.
                            int     startIndex = UnityEngine.Random.Range( 0, popPos );
                            for ( int idx = 0; idx < popPos; idx++ )
                            {
                                int         nowIndex = ( startIndex + idx ) % popPos;
                                GameObject  posObj = m_popPositionList[nowIndex];
                                MapCell     checkCell = map.GetCell( map.GetCellPos( posObj.transform.position ) );

                                if ( IsPopEnableCell( checkCell, moveFilter ) )
                                {
                                    // 直前と同じはだめ
                                    if ( m_prevPopCell == checkCell )
                                    {
                                        // If the only usable cell is the previous one, cell stays
                                        // null and spawning stops for this update.
                                        continue;
                                    }
                                    cell = checkCell;
                                    // Only random picks from multiple positions update
                                    // m_prevPopCell; placements at an entry's own position do not.
                                    m_prevPopCell = cell;
                                    break;
                                }
                            }
                        }
                    }

                    // Breaking without advancing m_nowIndex keeps this entry pending for the next
                    // update.
                    if ( cell == null )
                    {
                        // これ以上は出現不可
                        break;
                    }

                    // 位置を決める
                    MapCell.Position    pos = cell.GetPosition();
                    // The character is placed at the center of the chosen cell's world rectangle.
                    Vector3     createPos = ( Vector3 )map.GetWorldRect( pos ).center;

                    // 出現
                    Character   pchara = null;
                    // Same Character lookup as above, now used to decide between reusing the
                    // existing player and instantiating a new one.
                    Character   chara = character.character.GetComponent<Character>();

                    // An entry whose prefab is a Player but not an enemy bomber reuses work.Player
                    // and reactivates it instead of creating a new instance.
                    if ( !( chara is Bom.EnemyBomberMan ) && chara is Player )
                    {
                        pchara = work.Player;
                        if ( pchara != null )
                        {
                            pchara.gameObject.SetActive( true );
                        }
                    }

                    // Instantiates when the entry is not such a player entry, or when no
                    // work.Player exists.
                    if ( pchara == null )
                    {
                        pchara = InstantiateSceneBlockChild<Character>( character.character, createPos);
                    }

                    if ( pchara != null )
                    {
                        // The position is applied to a reused player as well, moving it to the
                        // chosen cell.
                        pchara.SetCorePosition( createPos );

                        // The stage data supplies the AI level for enemy bombers and the level for
                        // plain enemies.
                        var     stage = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>().stageData;

                        if ( pchara is Player )
                        {
                            // 生成キャラクター用処理
                            Player  player = ( Player )pchara;

                            // IsEnemy players are treated as EnemyBomberMan from here on.
                            if ( player.IsEnemy() )
                            {
                                var enemy = (EnemyBomberMan)player;
                                enemy.SetUseNpcColor( m_useNpcColor );

                                // Ai 取得
                                Ai     ai = player.GetComponent<Ai>();

                                if ( ai != null && stage != null )
                                {
                                    // Skipped when either the Ai component or the stage data is
                                    // missing, so the AI keeps its existing level.
                                    ai.SetLevel( stage.bomEnemyInt );
                                }

                                // 必要なら時のタイプを変える
                                if ( 0 < m_bomCharaData.Count )
                                {
                                    // Applies the override whose index equals the current spawn
                                    // count. For example, with a single pending override (type 3,
                                    // index 1), the first bomber (count 0) is left unchanged and
                                    // the second bomber receives type 3.
                                    bool endCheck = false;
                                    foreach ( var data in m_bomCharaData )
                                    {
                                        if ( m_bomCharaPopCount != data.index )
                                        {
                                            continue;
                                        }


                                        // 呼び出し側のキャラクター番号を取得
                                        int     myNo = 0;
                                        // Without a main player myNo stays 0, so a type-0 override
                                        // counts as matching.
                                        if ( work.Player != null )
                                        {
                                            myNo = work.Player.GetStatusData().playerType;
                                        }

                                        // NPCカラーを使用できるかチェック
                                        bool    useNpcColor = ( data.type == 0 || data.type == 1 );

                                        // カラーチェック
                                        if ( !useNpcColor && myNo != data.type )
                                        {
                                            // 色被りは回避する
                                            player.SetPlayerNo( 9 );
                                            player.SetPlayerColor( 0 );
                                        }
                                        else
                                        {
                                            // 色をなるべく分散させて選ぶ
                                            int     hitType = GetUtility.GetEmptyPlayerColor( player.GetStatusData().playerColor, ( useNpcColor && m_useNpcColor ) );
                                            // Reached for types 0 and 1, or when the type equals
                                            // the caller's playerType. NPC colors are offered only
                                            // when the type allows them and m_useNpcColor is set.
                                            // For example, type 4 with myNo 4 picks a color
                                            // without NPC colors, while type 4 with myNo 2 takes
                                            // the fixed-number branch above.
                                            player.SetPlayerNo( hitType );
                                        }

                                        // In both branches the type is set after the number and
                                        // color.
                                        player.SetPlayerType( data.type );
                                        endCheck = true;
                                        break;
                                    }

                                    if ( endCheck )
                                    {
                                        // After an override has been applied, the front entry of
                                        // the pending list is dropped.
                                        m_bomCharaData.RemoveAt( 0 );
                                    }

                                    // Advances for every enemy bomber spawned while overrides are
                                    // pending, whether or not one matched; it stops advancing once
                                    // the list is empty.
                                    m_bomCharaPopCount++;
                                }
                            }
                            else
                            {
                                // 自分
                                AvatarData  avatar = work.PlayData.avatarData;
                                // In the TEST game a missing avatar stays null, and the type and
                                // status setup below is skipped.
                                if ( avatar == null && BomGameEngine.GetInstance().GetGameName() != BomType.GAME_TITLE.TEST )
                                {
                                    // 取得できなかったなら最弱セットをつかう
                                    avatar = new AvatarData();
                                }

                                if ( avatar != null )
                                {
                                    player.SetPlayerType( avatar.assetId );
                                    // Base values are set first and their caps second.
                                    player.InitializeBaseStatus( avatar.defaultFire, avatar.defaultSpeed, avatar.defaultBomb );
                                    player.SetBaseStatusMax( avatar.maxFire, avatar.maxSpeed, avatar.maxBomb );
                                }
                            }

                            // 演出追加
                            player.StartPopAnimation( Character.POP_ANIM_TYPE.SCALE, 0.3f );
                        }
                        else
                        {
                            // 演出追加
                            pchara.StartPopAnimation( Character.POP_ANIM_TYPE.SMOKE, 1.5f );

                            // 生成キャラクター用処理
                            if ( pchara is Enemy )
                            {
                                // 敵キャラクター
                                Enemy       enemy = ( Enemy )pchara;
                                // Plain enemies take their level from the stage difficulty.
                                enemy.SetEnemyLevel( stage.difficulty );
                            }
                        }

                        // 生成キャラクター管理に追加
                        int     key = pchara.GetHashCode();
                        // Keyed by hash code; a reused work.Player that is already registered is
                        // not added twice.
                        if ( !m_popInstanceContainer.ContainsKey( key ) )
                        {
                            // まだ登録されていないので追加
                            m_popInstanceContainer.Add( pchara.GetHashCode(), pchara );
                        }
                    }

                    // 次の対象へ
                    m_nowIndex++;
                }
            }
        }

        // キャラクター配置完了
        public virtual bool IsPopFinished()
        {
            // True once every entry has been placed; an empty list reports finished immediately.
            return m_popList.Length <= m_nowIndex;
        }

        // 出現キャラクター数を取得
        protected virtual int GetPopCharacterNum()
        {
            // Only units registered in m_popInstanceContainer are counted, so units spawned by
            // other sources do not count toward m_popNum.
            var     work = BomGameEngine.GetCommonWork();

            int     popNum = 0;
            IList<GameUnit> list = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );
            // Each element of the player list is cast to Player by the foreach.
            foreach ( Player player in list )
            {
                int     key = player.GetHashCode();
                if ( !m_popInstanceContainer.ContainsKey( key ) )
                {
                    continue;
                }
                popNum++;
            }

            // Enemies are counted the same way and added to the player total.
            IList<GameUnit> eList = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
            foreach ( GameUnit gUnit in eList )
            {
                int     key = gUnit.GetHashCode();
                if ( !m_popInstanceContainer.ContainsKey( key ) )
                {
                    continue;
                }
                popNum++;
            }

            return popNum;
        }

        // 出現エネミー数を取得
        protected virtual int GetPopEnemyNum()
        {
            // Same matching as GetPopCharacterNum, but over enemies only.
            var     work = BomGameEngine.GetCommonWork();

            int     popNum = 0;

            IList<GameUnit> eList = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
            foreach ( GameUnit gUnit in eList )
            {
                int     key = gUnit.GetHashCode();
                if ( !m_popInstanceContainer.ContainsKey( key ) )
                {
                    continue;
                }
                popNum++;
            }

            return popNum;
        }

        // 出現可能なセルかをチェック
        protected virtual bool IsPopEnableCell( MapCell cell, int moveFilter = 0 )
        {
            // The cell must exist and allow movement for the given filter before distances are
            // checked.
            if ( cell == null || !cell.IsMoveStatus( moveFilter ) )
            {
                // 出現候補にもならない
                return false;
            }

            // プレイヤのチェック
            var     work = BomGameEngine.GetCommonWork();
            MapCell.Position    pos = cell.GetPosition();

            IList<GameUnit> pList = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );
            foreach ( GameUnit gUnit in pList )
            {
                // Rejects any cell within 3 cells of a player, counting distance 3 itself.
                if ( IsNearUnit( gUnit, pos, 3 ) )
                {
                    return false;
                }
            }

            // 敵のチェック
            IList<GameUnit> eList = work.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
            foreach ( GameUnit gUnit in eList )
            {
                // Enemies block only within 1 cell, a looser distance than for players.
                if ( IsNearUnit( gUnit, pos, 1 ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// キャラクターを取得
        /// </summary>
        public Character[]  GetPopCharacterList()
        {
            // Returns the prefab Characters from the list, not spawned instances; entries without
            // a prefab or Character are skipped.
            List<Character> list = new List<Character>();

            foreach ( var popData in m_popList )
            {
                if ( popData == null || popData.character == null )
                {
                    continue;
                }

                var chara = popData.character.GetComponent<Character>();
                if ( chara == null )
                {
                    continue;
                }

                list.Add( chara );
            }

            return list.ToArray();
        }

        // 出現ポジションを追加
        public void     AddPopList( GameObject charaPrefab, GameObject position, COMMAND command = COMMAND.NON )
        {
            // Copies the list into a new array one element longer; m_popList must already be
            // non-null.
            PopData[] addList = new PopData[m_popList.Length + 1];

            for ( int i = 0; i < m_popList.Length; i++ )
            {
                addList[i] = m_popList[i];
            }

            // The new entry goes last, so during a running event it spawns after every current
            // entry.
            addList[m_popList.Length] = new PopData( charaPrefab, position, command );
            m_popList = addList;
        }

        /// <summary>
        /// 出現キャラクターを登録
        /// </summary>
        public void InsertPopList( int index, GameObject charaPrefab, GameObject position, COMMAND command )
        {
            // Rebuilds the list so the entry can be inserted at any index from 0 to Length.
            var list = new List<PopData>();
            foreach ( var data in m_popList )
            {
                list.Add( data );
            }
            // List.Insert throws for an index outside that range. While the event runs, inserting
            // below m_nowIndex shifts an already spawned entry to m_nowIndex, so that entry is
            // spawned again.
            list.Insert( index, new PopData( charaPrefab, position, command ) );

            m_popList = list.ToArray();
        }

        /// <summary>
        /// 出現キャラクターを削除
        /// </summary>
        public void RemovePopList( int index )
        {
            var list = new List<PopData>();
            foreach ( var data in m_popList )
            {
                list.Add( data );
            }

            // List.RemoveAt throws for an out-of-range index; removing below m_nowIndex makes the
            // next pending entry skip.
            list.RemoveAt( index );

            m_popList = list.ToArray();
        }

        /// <summary>
        /// ボンキャラ数を返す
        /// </summary>
        public int GetBomCharacterNum()
        {
            int         bomNum = 0;
            foreach ( var data in m_popList )
            {
                // Relies on the cached unit, so entries whose prefab lacks a Character are not
                // counted.
                if ( data.unit is Bom.EnemyBomberMan )
                {
                    bomNum++;
                }
            }

            return bomNum;
        }

        /// <summary>
        /// エネミー数を返す
        /// </summary>
        public int GetEnemyNum()
        {
            if ( m_popList == null )
            {
                return 0;
            }

            int     enemyNum = 0;
            foreach ( var data in m_popList )
            {
                // Counts every entry that is not a plain player: enemy bombers, non-Player
                // characters, and prefabs with no Player component at all.
                if ( data.character == null )
                {
                    continue;
                }

                var player = data.character.GetComponent<Player>();
                if ( player != null && !( player is Bom.EnemyBomberMan ) )
                {
                    // プレイヤー
                    continue;
                }

                enemyNum++;
            }

            return enemyNum;
        }

        /// <summary>
        /// 最後のボンキャラのタイプを変更する。
        /// </summary>
        public void ChangeLastBomCharacter( int type, int index )
        {
            // A negative index is ignored, and a negative type is raised to 0, which allows NPC
            // colors when the override is applied.
            if ( index < 0 )
            {
                return;
            }

            if ( type < 0 )
            {
                type = 0;
            }

            // データを追加する
            m_bomCharaData.Add( new BomCharaData( type, index ) );
        }

        /// <summary>
        /// キャラクターポジションを取得
        /// </summary>
        public List<MapCell.Position> GetPopPositionList()
        {
            // Expands the stored positions again on each call; a null list yields only this
            // object's position.
            var   posList = FilterObjectList( m_popPositionList );

            var   list = new List<MapCell.Position>( posList.Length );

            // マップ情報取得
            var     work = BomGameEngine.GetCommonWork();
            Map     map = work.Map;

            foreach ( var obj in posList )
            {
                // Stores the cell coordinates of each position object.
                list.Add( map.GetCellPos( obj.transform.position ) );
            }

            return list;
        }

        /// <summary>
        /// 主人公だけ設定
        /// </summary>
        public void ChacheMainPlayer()
        {
            lock ( this )
            {
                var work = BomGameEngine.GetCommonWork();
                // Does nothing once a main player exists, or when the map is not ready.
                if ( work == null || work.Player != null || work.Map == null )
                {
                    return;
                }
                var map = work.Map;

                // 出現位置をランダムに選択
                var posList = FilterObjectList( m_popPositionList );
                // Picks one expanded position uniformly; Random.Range with ints excludes its upper
                // bound.
                var startIndex = Random.Range( 0, posList.Length );
                var entryPos = posList[startIndex];
                if ( entryPos == null )
                {
                    return;
                }

                // 出現キャラクター生成
                var prefab = Player.GetPlayerPrefab();
                // Created at the origin and moved to the cell center below.
                var player = InstantiateSceneBlockChild<Player>( prefab, Vector3.zero );

                // 位置調整
                var pos = entryPos.transform.position;
                // Snaps the position to the center of the cell that contains the chosen object.
                player.SetCorePosition( map.GetCellCenterWorldPos( map.GetCellPos( pos ) ) );

                // 登録は後で行うので今は非表示
                player.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// プレイヤーパターンの出現かどうかを返す
        /// </summary>
        public bool IsPopPlayer()
        {
            foreach ( var data in m_popList )
            {
                // Only the first entry with a Player component decides the result: true if that
                // entry is not an enemy bomber.
                var player = data.character.GetComponent<Player>();
                if ( player == null )
                {
                    continue;
                }

                return !( player is Bom.EnemyBomberMan );
            }

            return false;
        }

        // パラメータを初期化
        private void InitializeParam()
        {
            // プレイヤーを整理
            if ( m_popList != null )
            {
                var pList = new List<PopData>();
                foreach ( var data in m_popList )
                {
                    if ( data.character == null )
                    {
                        continue;
                    }

                    // The cached unit is refreshed here, so entries added earlier through the
                    // constructor are checked again.
                    data.unit = data.character.GetComponent<Character>();

                    if ( data.unit == null )
                    {
                        continue;
                    }

                    // Only the exact Player type moves to the front; subclasses such as
                    // EnemyBomberMan keep their place in the order. Each Insert at 0 reverses the
                    // relative order of players, for example A, B becomes B, A.
                    if ( data.unit.GetType() == typeof( Player ) )
                    {
                        pList.Insert( 0, data );
                    }
                    else
                    {
                        pList.Add( data );
                    }
                }

                m_popList = pList.ToArray();
            }
            else
            {
                // A null list becomes empty, so the update loop and IsPopFinished need no null
                // check.
                m_popList = new PopData[0];
            }

            // 出現場所の確定
            m_popPositionList = FilterObjectList( m_popPositionList );
        }

        /// <summary>
        /// オブジェクトリストを取得する
        /// </summary>
        private GameObject[] FilterObjectList( GameObject[] posList )
        {
            if ( posList != null )
            {
                var   pList = new List<GameObject>();
                foreach ( var obj in posList )
                {
                    if ( obj == null )
                    {
                        continue;
                    }
                    // Each non-null root contributes its youngest children as positions; a null
                    // array falls back to this object alone.
                    var     list = GetUtility.GetYoungestChildlenObject( obj.transform );

                    foreach ( var o in list )
                    {
                        pList.Add( o );
                    }
                }

                posList = pList.ToArray();
            }
            else
            {
                posList = new GameObject[1] { this.gameObject };
            }

            return posList;
        }

        // hashが登録されているかを返す
        private bool IsContainsHash( int hash, List<int> hashList )
        {
            // Performs a linear search for an exact match.
            foreach ( int value in hashList )
            {
                if ( value == hash )
                {
                    return true;
                }
            }

            return false;
        }

        // 近くのキャラクターかどうかのチェック
        private bool IsNearUnit( GameUnit unit, MapCell.Position checkPos, int len = 1 )
        {
            // Inclusive comparison: a unit exactly len cells away counts as near.
            return ( unit.GetCellLength( checkPos ) <= len );
        }
    }
}
