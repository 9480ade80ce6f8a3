/*
 * Spawns one randomly chosen gimmick prefab on each configured cell within a single update, then
 * destroys itself. OnEventStart seeds the random generator and cleans the serialized lists. In a
 * network battle the seed comes from NetBattleManager.GetRandomSeed, so the same seed gives the
 * same picks. Pop entries without a gimmick are dropped. Each position object is replaced by its
 * deepest descendants. OnEventUpdate converts those objects to cell positions, spawns on every
 * cell that IsPopEnableCell accepts, and ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// ギミックをポップさせるイベント.
	/// <remarks>
	/// 現在1フレーム前のシーン上にギミックがポップする.
	/// </remarks>
	/// </summary>
	public class GimmickPopEvent : UnitEvent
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

		#region システム
		/// <summary>
		/// エディタで見やすくするための矩形の色.
		/// </summary>
		[SerializeField]
		private Color m_editorColor = Color.black;
		#endregion

		/// <summary>
		/// 抽選機.
		/// </summary>
		private System.Random m_rand;

		#region override

		/// <summary>
		/// 作成時処理.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			m_InitializeEvent = true;
		}

	    /// <summary>
	    /// 初期化.
	    /// </summary>
        protected override void OnEventStart()
        {
			// バトルマネージャーがあるならそれを使って乱数を設定する.
			NetBattleManager mgr = BomGameEngine.GetInstance().GetNetBattleManager();
			if( mgr != null && mgr.IsNetworkBattle())
			{
				int t_seed = mgr.GetRandomSeed();
				// System.Random produces the same sequence for the same seed, so the choice made
				// for each cell repeats.
				m_rand = new System.Random( t_seed );
			}
			else
			{
				// Outside network battles the generator uses the default seed.
				m_rand = new System.Random();
			}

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
			List<MapCell.Position> cellPosList = GetUtility.CreateCellPositionList( m_popPositionList );
			// With no usable positions, the event removes itself without spawning anything.
			if( cellPosList == null || cellPosList.Count == 0 )
			{
				DestroyUnitGameObject();
				return;
			}

            foreach ( MapCell.Position pos in cellPosList )
			{
				MapCell cell = map.GetCell( pos );
    			if ( ! this.IsPopEnableCell( cell ) ){ continue; }

				// ランダム.
				int rand = m_rand.Next( 0, m_popList.Length );
				// Next(0, Length) returns an index from 0 to Length − 1; with 3 entries that is 0,
				// 1 or 2. Each cell draws on its own, so one gimmick can appear on several cells.
				PopData pData = m_popList[rand];

				// ギミックポップ.
				this.InstantiateSceneBlockChild<Gimmick>( pData.gimmick, cell.GetWorldRect().center );
			}

			// Runs after a single pass however many gimmicks were spawned, so the event acts once.
			DestroyUnitGameObject();
        }

		/// <summary>
		/// ポップの対象チェック.
		/// </summary>
		protected virtual bool IsPopEnableCell( MapCell cell )
		{
			// A null cell is rejected. Subclasses can override this method to add further
			// conditions.
			if ( cell == null ){ return false; }
			return true;
		}
		#endregion

		/// <summary>
        /// パラメータの初期化.
		/// </summary>
		private void InitializeParam()
		{
            // A null pop list becomes an empty array, so later code can read Length.
            if( m_popList != null )
            {
                List<PopData> resultList = new List<PopData>();

                foreach( PopData data in m_popList )
                {
                    //  ギミックを取得できなかった
                    if( data.gimmick == null )
                    { continue; }
                    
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

		/// <summary>
		/// Linear search that returns true as soon as an element equals hash.
		/// </summary>
		private bool IsContainsHash( int hash, List<int> hashList )
		{
			foreach( int app in hashList )
			{
				if ( app == hash ) { return ( true ); }
			}
			return ( false );
		}

		private bool IsNearUnit( GameUnit unit, MapCell.Position checkPos, int len = 1 )
		{
            // True when the unit's cell distance to checkPos is at most len, which defaults to 1.
            return ( unit.GetCellLength( checkPos ) <= len );
		}

		/// <summary>
		/// ポップさせるギミックの情報.
		/// </summary>
		[Serializable]
		private class PopData
		{
			/// <summary>
			/// 出現させるギミック.
			/// </summary>
			public GameObject gimmick;
		}
	}
}
