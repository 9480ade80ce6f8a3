/*
 * Draws a blinking overlay on the map cells that live bombs are about to blast. Initialization
 * builds a material from the Bom/Blink shader and creates one hidden quad tile per non-hard-block
 * cell, keyed by the cell's hash code, then queues the drawing task in the SYSTEM slot. On every
 * update that task does one of two things: it rebuilds m_warningMap from the current bombs, or it
 * clears the map once the game has ended. It then enables exactly those tiles whose key is present
 * in the map. m_warningMap and m_tileRenderList share the cell hash code as their key, so a cell
 * can only light up if a tile was created for it at initialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// 爆発範囲警戒表示イベント.
    /// </summary>
    public class FireRadarEvent : UnitEvent
    {
        /// <summary>
        /// アイテムマップ.
        /// </summary>
        private Dictionary<int, MapCell> m_mapCell = null;

        /// <summary>
        /// タスク管理用.
        /// </summary>
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );
    
        /// <summary>
        /// 点滅する警戒マップ.
        /// </summary>
        private Dictionary<int, MapCell> m_warningMap = new Dictionary<int, MapCell>( 100 );

        /// <summary>
        /// ブリンクさせるための描画リスト.
        /// </summary>
        private Dictionary<int, Renderer> m_tileRenderList = new Dictionary<int, Renderer>();

        /// <summary>
        /// ブリンクさせるタイルのカラー.
        /// </summary>
        [SerializeField]
        private Color m_color = Color.red;

        /// <summary>
        /// 警戒マップ描画用のマテリアル.
        /// </summary>
        private Material m_material = null;
        
        /// <summary>
        /// タスク定義.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            SYSTEM,
            MAX_NUM,
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void OnEventStart()
        {
            // Task初期化
            m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null );
        }

        /// <summary>
        /// 更新.
        /// </summary>
        protected override void OnEventUpdate()
        {
            // 初期化
            if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }

            // ポーズ
            if ( IsPause() ){ return; }

            // ビジーループの制限
            for ( int execNum = (int)TASK_TYPE.MAX_NUM, i = (int)TASK_TYPE.INITIALIZE + 1; i < execNum; ++i ){ m_taskManager.Execute( i ); }
        }

        /// <summary>
        /// 警戒エリアの色変更.
        /// </summary>
        /// <param name="c"></param>
        public void SetColor( Color c )
        {
            // The color is stored even while the material does not exist yet. Task_Initialize
            // later applies m_color to the new material, so a call made before initialization
            // still takes effect.
            m_color = c;

            // 描画マテリアルに設定（マテリアルがあれば）
            if( m_material != null )
            {
                m_material.SetColor( "_Tint", m_color );
            }
        }

        /// <summary>
        /// 警戒エリアの色変更.
        /// </summary>
        /// <param name="c"></param>
        public void SetColor( BomType.RADAR_COLOR c )
        {
            // Any RADAR_COLOR value not listed in the switch falls back to red.
            Color newColor = Color.red;
            switch ( c )
            {
            case BomType.RADAR_COLOR.RED:       newColor = Color.red; break;
            case BomType.RADAR_COLOR.BLUE:      newColor = Color.blue; break;
            case BomType.RADAR_COLOR.GREEN:     newColor = Color.green; break;
            case BomType.RADAR_COLOR.YELLOW:    newColor = Color.yellow; break;
            // The red channel is 0xF1 / 255 ≈ 0.945, green is 0 and blue is 1.
            case BomType.RADAR_COLOR.PERPLE:    newColor = new Color ( (float)0xF1/255f, 0, 1 ); break;
            }

            m_color = newColor;

            // 描画マテリアルに設定（マテリアルがあれば）
            if( m_material != null )
            {
                m_material.SetColor( "_Tint", m_color );
            }
        }

        /// <summary>
        /// 描画用のタイル.
        /// </summary>
        /// <returns></returns>
        private Renderer CreateBlinkTile( MapCell.Position cellPos )
        {
            CommonWork cWork = BomGameEngine.GetCommonWork();
            MainBackGround bg = cWork.MainBackGround;
            
            // Each tile is a Unity Quad primitive parented to the main background and centered on
            // the cell's world position. It uses the shared m_material, so SetColor recolors every
            // tile at once.
            GameObject tileObj = GameObject.CreatePrimitive(PrimitiveType.Quad);
            
            //  名前
            tileObj.name   = "blinkTile" + cellPos.x  +  cellPos.y;

            //  親
            tileObj.transform.parent = bg.transform;

            //  座標設定
            tileObj.transform.position = cWork.Map.GetCellCenterWorldPos( cellPos );
            
            //  レンダラー
            Renderer render = tileObj.GetComponent<Renderer>();

            //  マテリアル
            if( render != null ){ render.material = m_material; }

            return( render );
        }

        #region 警戒エリア更新
        /// <summary>
        /// 表示を更新するために、警戒マップを作成し直す.
        /// </summary>
        private void UpdateWarningMap()
        {
            lock( this )
            {
                CommonWork cWork = BomGameEngine.GetCommonWork();
                Map map = cWork.Map;

                // The map is rebuilt from scratch on each call, so it reflects only the bombs that
                // exist during this update.
                m_warningMap.Clear();

                // 警戒エリアのもととなる爆弾リスト
                List<Bomb> warningBombList = new List<Bomb>( m_mapCell.Count );
                

                // 警戒エリア表示対象外となるが警戒エリアに影響する可能性のある爆弾リスト
                List<Bomb> effctBombList = new List<Bomb>( m_mapCell.Count );

                IList<GameUnit> unitList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.BOMB );
                // The foreach casts each unit in the BOMB list to Bomb. An element of any other
                // type would throw InvalidCastException.
                foreach ( Bomb bomb in unitList )
                {
                    // 蹴られてどこかに行ってるもの、爆発中となっている爆弾は警戒エリア表示対象外（それ以外のものはすべて表示）.
                    if( bomb.IsThrow() || bomb.IsExplosion() ){ continue; }

                    // 蹴られたものはすべて警戒エリアを表示
                    if( bomb.IsKick() )
                    {
                        // A kicked bomb always shows its range, with no further checks.
                        warningBombList.Add( bomb );
                        continue;
                    }

                    // プレイヤーが設置した爆弾以外は表示対象外
                    if( !map.IsDuplicateUnit( bomb ) ){ continue; }

                    // This condition pairs with the loop below. A bomb that sits inside another
                    // bomb's range gets FireRadarEnable set there, so on the next update it lands
                    // in warningBombList and its own range is drawn as well. The warning therefore
                    // spreads one chain link per update.
                    if( !bomb.IsExplosionWait() && !bomb.IsFireRadarEnable() && !bomb.IsExplosionWarning() )
                    {
                        // 爆発まで時間が十分にある爆弾 → 表示対象外だが、警戒エリアに影響を与えるリストに追加.
                        effctBombList.Add( bomb );
                    }
                    else
                    {
                        // 対象
                        warningBombList.Add( bomb );
                    }
                }
            
                // 警戒マップ更新
                AddWarningMap( warningBombList );

                // For each bomb that is not yet due to warn, the flag is cleared and then set
                // again only if its cell is inside the freshly built warning map. A bomb that has
                // moved out of range loses the flag.
                foreach ( Bomb bomb in effctBombList )
                {
                    // 警戒表示を一旦無効にする
                    bomb.SetFireRadarEnable( false );

                    // 爆発範囲警戒マップを検索し、爆弾の存在するセルに誘爆マーカーをセットする
                    foreach ( MapCell cell in m_warningMap.Values )
                    {
                        if( cell.GetPosition() == bomb.GetCellPosition() )
                        {
                            bomb.SetFireRadarEnable( true );
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 爆発範囲警戒マップ作成.
        /// </summary>
        /// <param name="bombList"></param>
        private void AddWarningMap( List<Bomb> bombList )
        {
            lock( this )
            {
                // Each bomb contributes its own cell, plus a ray of up to pow cells in each
                // direction from DIR_LIST, using the x and y of each direction vector as cell
                // offsets.
                Map map = BomGameEngine.GetCommonWork().Map;

                Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;

                for( int i = 0, bombCounnt = bombList.Count; i < bombCounnt; ++i )
                {
                    Bomb bomb = bombList[i];

                    Bomb.Param bombParam = bomb.GetParam();
                    // A PenetrateBomb uses different rules for when a ray continues past a cell.
                    bool isPenetrate = bomb is PenetrateBomb;
                    MapCell.Position cellPos = bomb.GetCellPosition();
                    
                    // 自分の位置は必ず加える
                    MapCell sCell = map.GetCell( cellPos );
                    // A bomb whose cell is off the map contributes nothing.
                    if( sCell == null ){ continue; }
                    if( !m_warningMap.ContainsKey( sCell.GetHashCode() ) )
                    {
                        m_warningMap.Add( sCell.GetHashCode(), sCell );
                    }

                    
                    foreach( Vector3 dir in dirList )
                    {
                        // For example, a bomb at (3,3) with pow 2 and direction (1,0) checks (4,3)
                        // and then (5,3), unless the ray stops earlier.
                        for( int j = 1; j <= bombParam.pow; j++ )
                        {
                            MapCell.Position checkPos = new MapCell.Position( (int)( cellPos.x + (dir.x * j) ), (int)( cellPos.y + (dir.y * j) ) );

                            MapCell cell = map.GetCell( checkPos );
                            // Leaving the map ends this direction.
                            if ( cell == null ){ break; }

                            bool isContinue    = false;                    // 警戒マップ外への警告継続フラグ

                            bool isHardBlock = Block.IsHardBlock( cell.GetUnit<Block>( 0 ) );
                            if( ! isPenetrate )
                            {
                                // For a normal bomb, the ray continues only through cells that
                                // have no block (or only a FallBlock) and no item or bomb. A soft
                                // block, item or bomb cell is still marked, but it stops the ray
                                // there.
                                bool isWarningUnit = ( !cell.IsUnit<Block>() || cell.IsUnit<FallBlock>() ) && ! cell.IsUnit<Item>() && ! cell.IsUnit<Bomb>();
                                isContinue = isWarningUnit;
                            }
                            else
                            {
                                // For a penetrating bomb, the ray continues through soft blocks
                                // and items and stops only at hard blocks and bombs.
                                bool isWarningUnit = ! isHardBlock && ! cell.IsUnit<Bomb>();
                                isContinue = isWarningUnit;
                            }

                            // ソフトブロックのときは対象のマップに加えるが、それ以上外側へは加えない.
                            if( !isHardBlock )
                            {
                                int mapHash = cell.GetHashCode();
                                if( !m_warningMap.ContainsKey( mapHash ) )
                                {
                                    // 爆発可能警戒マップ作成
                                    m_warningMap.Add( mapHash, cell );
                                }
                                else
                                {
                                    // The key already exists, so this only stores the same cell
                                    // again and the map size does not change.
                                    m_warningMap[mapHash] = cell;
                                }
                            }

                            // This break ends only the current direction; the remaining directions
                            // and bombs are still processed.
                            if( !isContinue )
                            {
                                // 外側への警戒を止める.
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Task

        /// <summary>
        /// 初期化.
        /// </summary>
        private bool Task_Initialize( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // 初期化終了してたら
            if ( IsInitialized() ){ return ( true ); }
            CommonWork cWork = BomGameEngine.GetCommonWork();
            // Returns false so the task retries until the map and background exist, because
            // CreateBlinkTile reads both.
            if( cWork == null || cWork.Map == null || cWork.MainBackGround == null ){ return( false ); }

            // リソースロード

            Shader shader = Shader.Find( "Bom/Blink" );
            // If the shader cannot be found, m_material stays null and the tiles are created
            // without this material.
            if( shader != null )
            {
                m_material = new Material( shader );
                if( m_material != null )
                {
                    m_material.SetColor( "_Tint", m_color );
                    m_material.SetFloat( "_MaxAlpha", 0.8f );
                    m_material.SetFloat( "_MinAlpha", 0.6f );
                    m_material.SetFloat( "_Speed", 3 );
                }
            }

            // ハードブロック以外のセルにタイルを配置
            m_mapCell = cWork.Map.GetNoHardBlockCellList();
            // GetNoHardBlockCellList decides which cells can ever show a tile. A cell added to
            // m_warningMap that is missing from this list has no renderer to switch on.
            foreach ( MapCell cell in m_mapCell.Values )
            {
                // タイル配置
                Renderer renderer = this.CreateBlinkTile( cell.GetPosition() );
                // Tiles start hidden; only Task_DrawWarning turns them on.
                renderer.enabled = false;

                // ブリンク用タイル
                m_tileRenderList.Add( cell.GetHashCode(), renderer );
            }

            // SYSTEM is the only slot above INITIALIZE that OnEventUpdate runs, so the draw task
            // starts on the update after initialization completes.
            m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_DrawWarning, null );

            // さぁ準備はいいか？
            InitializeFinished();

            return( true );
        }

        /// <summary>
        /// 警戒エリア表示.
        /// </summary>
        private bool Task_DrawWarning( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Once isGameEnd is set, the cleared map hides every tile on this update and on every
            // later one.
            if( BomGameEngine.GetCommonWork().PlayData.isGameEnd )
            {
                //  ゴール終了したら表示を消す
                m_warningMap.Clear();
            }
            else
            {
                // 警戒マップ更新
                UpdateWarningMap();
            }

            // タイル描画用レンダラーを警戒マップをチェックし、表示非表示の設定
            foreach ( KeyValuePair<int, Renderer> keyValue in m_tileRenderList )
            {
                int cellHashKey     = keyValue.Key;
                Renderer renderer = keyValue.Value;

                // Each tile's visibility is set on every update, so tiles for cells that left the
                // map switch off without separate tracking.
                if( m_warningMap.ContainsKey( cellHashKey ) )
                {
                    renderer.enabled = true;
                }
                else
                {
                    renderer.enabled = false;
                }
            }

            // Returning false keeps the task queued, so the overlay is recomputed on every
            // unpaused update.
            return( false );
        }
        #endregion
    }
}
