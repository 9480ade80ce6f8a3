/*
 * Spawns soft blocks carrying chosen items on random cells taken from the configured positions,
 * all within one update, then destroys itself. OnEventStart keeps only the pop entries whose block
 * prefab has a SoftBlock component, caching that component in PopData.unit, and expands the
 * position objects into their deepest descendants. OnEventUpdate repeatedly sweeps the candidate
 * cells. A cell is removed once it is rejected or used. Sweeping stops when at least m_popNumMin
 * blocks exist, m_popNumMax is reached, no candidates remain, or the pop rate is zero or less.
 * IsPopEnableCell keeps blocks off occupied cells and away from players.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// ブロックをポップさせるイベント.
    /// <remarks>
    /// 現在1フレーム前のシーン上にアイテムポップさせるときに使う.
    /// </remarks>
    /// </summary>
    public class ItemBlockPopEvent : UnitEvent
    {
        /// <summary>
		/// エディタで設置可能な親オブジェクト.
        /// </summary>
		[SerializeField]
        private PopData[] m_popList;

        /// <summary>
        /// ポップする座標.
        /// </summary>
        [SerializeField]
        private GameObject[] m_popPositionList;

        /// <summary>
        /// アイテムのポップ率.
        /// </summary>
        [SerializeField]
        private int m_popLottery = 50;

        /// <summary>
        /// アイテムポップの最小数.
        /// </summary>
        [SerializeField]
        private int m_popNumMin = 50;

        /// <summary>
        /// アイテムポップの最大値.
        /// </summary>
        [SerializeField]
        private int m_popNumMax = 70;

        /// <summary>
        /// エディタで見やすくするための矩形の色.
        /// </summary>
        [SerializeField]
        private Color m_editorColor = new Color ( 1, 0, 1 );

		#region override

		/// <summary>
		/// 作成時処理.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			m_InitializeEvent = true;
		}

        protected override void OnEventStart()
        {
            InitializeParam();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        protected override void OnEventUpdate()
        {
			// ポーズの場合は何もしない
			if ( IsPause() ){ return; }

			//  ロジックスキップ
			CommonWork cWork = BomGameEngine.GetCommonWork();
			if( cWork == null || cWork.Map == null || GetCurrentSceneBlock() == null ){ return; }

        	Map map = cWork.Map;
			List<MapCell.Position> cellPosList = map.ConvertCellPositionList( m_popPositionList );
			// With no usable cells or pop entries, the event removes itself without spawning
			// anything.
			if( cellPosList == null || cellPosList.Count == 0 || m_popList.Length == 0 )
			{
				DestroyUnitGameObject();
				return;
			}

			int num = 0;
            while( true )
            {
                // A sweep makes as many attempts as there were candidate cells when it began. Each
                // attempt draws a random entry and a random cell index from the list's current
                // size, because RemoveAt keeps shrinking the list.
                for( int cellCnt = cellPosList.Count - 1; 0 <= cellCnt; --cellCnt )
                {
                    //  設定数を超えたらアウト
                    if ( m_popNumMax <= num ){ break; }

                    int rand = UnityEngine.Random.Range( 0, m_popList.Length );
                    PopData pData = m_popList[rand];
                    int cellIndex = UnityEngine.Random.Range( 0, cellPosList.Count );
                    MapCell cell = map.GetCell( cellPosList[cellIndex] );

                    // 空中や移動セルじゃない,移動系アイテムの隣にはポップさせず,ポップするハズだった場所のリストを1つ取り除く.
                    if( ! this.IsPopEnableCell( pData.unit, cell ) )
                    {
                        // A cell rejected for the drawn entry is removed for good, even though
                        // another entry might have used it.
                        cellPosList.RemoveAt(cellIndex);
                        continue;
                    }

                    // ポップ確率.
                    if( m_popLottery <= UnityEngine.Random.Range( 0, 100 ) ){ continue; }

                    // アイテムポップ.
                    SoftBlock blobk = this.InstantiateSceneBlockChild<SoftBlock>( pData.block, cell.GetWorldRect().center );
                    // The cell is removed even when instantiation returns null, so each cell gets
                    // at most one placement try.
                    cellPosList.RemoveAt( cellIndex );
                    if( blobk != null )
                    {
                        ++num;
                        // Overwrites the spawned block's item list with this entry's item.
                        blobk.ResetItemList( pData.item, 0 );
                    }
                }

                // The lottery above skips an attempt when Range(0,100), which yields 0 to 99, is
                // at least m_popLottery; at 50 that gives 50 of 100 values passing. With
                // m_popLottery at 0 or below no attempt can pass, so that case ends the loop. For
                // example, with min 50 and max 70, a sweep that leaves 50 to 69 placed stops the
                // loop, while 30 placed with cells left starts another sweep.
                if ( m_popNumMin <= num || m_popNumMax <= num || cellPosList.Count == 0 || m_popLottery <= 0 )
                {
                    break;
                }
            }

			DestroyUnitGameObject();
        }

        /// <summary>
        /// アイテムポップの対象チェック.
        /// </summary>
        protected virtual bool IsPopEnableCell( Block block, MapCell cell )
        {
            // Rejects a null block, a null cell, and any cell failing IsMoveStatus(0).
            if ( block == null || cell == null || ! cell.IsMoveStatus( 0 ) ){ return false; }
            bool isHard = block is HardBlock;

            CommonWork cWork = BomGameEngine.GetCommonWork();
            MapCell.Position cPos = cell.GetPosition();

            // ブロックのチェック.
            IList<GameUnit> blockList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.BLOCK );
            foreach( Block b in blockList )
            {
                // Distance 0 means the same cell, so only a block already on this cell rejects it;
                // the item and enemy checks below work the same way.
                if( IsNearUnit( b, cPos, 0 ) )
                {
                    return false;
                }
            }

            // アイテムのチェック.
            IList<GameUnit> itemList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ITEM );
            foreach( Item i in itemList )
            {
                if( IsNearUnit( i, cPos, 0 ) )
                {
                    return false;
                }
            }

            // ソフトブロックなら
            int playerPopLen = isHard ? 0 : 1;

            // プレイヤーのチェック.
            IList<GameUnit> playerList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.PLAYER );
            // A HardBlock is only kept off a player's own cell, while any other block needs at
            // least two cells of distance. For example, a player one cell away rejects a soft
            // block but not a hard block.
            foreach ( GameUnit player in playerList )
            {
                if ( IsNearUnit( player, cPos, playerPopLen ) )
                {
                    return false;
                }
            }

            // 敵のチェック.
            IList<GameUnit> enemyList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ENEMY );
            foreach( GameUnit enemy in enemyList )
            {
                if( IsNearUnit( enemy, cPos, 0 ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ブロックが所持しているアイテムリストを返す.
        /// </summary>
        public BomType.ITEM_TYPE[] GetPopItemList()
        {
            // Reads m_popList as it currently stands. Before OnEventStart runs, that is the raw
            // serialized list, including entries without a block.
            List<BomType.ITEM_TYPE> result = new List<BomType.ITEM_TYPE>( m_popList.Length );

            foreach( PopData data in m_popList )
            {
                result.Add( data.item );
            }

            return( result.ToArray() );
        }

		#endregion
		#region private
		/// <summary>
        /// パラメータの初期化.
		/// </summary>
		private void InitializeParam()
		{
            if( m_popList != null )
            {
                List<PopData> resultList = new List<PopData>();

                foreach( PopData data in m_popList )
                {
                    //  ブロックを取得できなかった
                    if( data.block == null )
                    { continue; }

                    // Entries whose prefab lacks a SoftBlock are dropped, so every kept entry has
                    // a non-null unit, which IsPopEnableCell is given.
                    data.unit = data.block.GetComponent<SoftBlock>();
                    if ( data.unit == null ){ continue; }
                    
                    //  結果に追加
                    resultList.Add( data );
                }

                //  置き換え
                m_popList =  resultList.ToArray();
            }
            else
            {
                //  要素数０
                m_popList = new PopData[ 0 ];
            }

			//  ポップリスト
			m_popPositionList = FilterObjectList( m_popPositionList );
		}

		/// <summary>
		/// Null entries are skipped, and each remaining object contributes the objects
		/// GetYoungestChildlenObject finds under it. A null array falls back to this event's own
		/// GameObject as the single position.
		/// </summary>
		private GameObject[] FilterObjectList( GameObject[] posList )
		{
			if( posList != null )
			{
				//  適切な子オブジェクトを取得し。解析する
				List<GameObject> parentList = new List<GameObject>();

				foreach( GameObject childObj in posList )
				{
					if( childObj == null )
					{ continue; }

					GameObject[] foundObj = GetUtility.GetYoungestChildlenObject( childObj.transform );
					foreach( GameObject app in foundObj )
					{ parentList.Add( app ); }
				}

				posList = parentList.ToArray();
			}
			else
			{
				//  トランスフォームを持っているヤツを探す
				posList = new GameObject[1];
				posList[ 0 ] = this.gameObject;
			}
			return( posList );
		}

		private bool IsContainsHash( int hash, List<int> hashList )
		{
			// Linear search that returns true as soon as an element equals hash.
			foreach( int app in hashList )
			{
				if ( app == hash ) { return ( true ); }
			}
			return ( false );
		}
        #endregion

        /// <summary>
        /// 近くにいるか.
        /// </summary>
        private bool IsNearUnit( GameUnit unit, MapCell.Position checkPos, int len = 1 )
        {
            // True when the unit's cell distance to checkPos is at most len; passing 0 means the
            // unit is on that very cell.
            return ( unit.GetCellLength( checkPos ) <= len );
        }

        /// <summary>
        /// ブロックとアイテムの情報.
        /// </summary>
        [Serializable]
        private class PopData
        {
            /// <summary>
            /// 出現させるブロック.
            /// </summary>
            public GameObject block;

            /// <summary>
            /// ブロック.
            /// </summary>
            [UnityEngine.HideInInspector]
            public SoftBlock unit;
            
            /// <summary>
            /// 持たせるアイテム.
            /// </summary>
            public BomType.ITEM_TYPE item = BomType.ITEM_TYPE.COIN;
        }
    }
}
