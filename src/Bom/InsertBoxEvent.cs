/*
 * After the game starts, picks one soft block and, depending on boxRare in the current level's
 * BattleParameter, changes that block's drop to a box or a gold box. The event then destroys
 * itself, so this happens once per event.
 */
using System.Collections.Generic;

namespace Bom
{
    /// <summary>
    /// ゲーム開始時に箱を配置するイベント.
    /// </summary>
	public class InsertBoxEvent : UnitEvent
	{
        /// <summary>
        /// 敵にもバリアを張るかどうか.
        /// </summary>
		[UnityEngine.SerializeField]
		private bool m_isEnemyBarrier = false;

        /// <summary>
        /// バリアを張る時間.
        /// </summary>
		[UnityEngine.SerializeField]
		private float m_barrierTime = 10f;

		#region override

		/// <summary>
		/// 更新.
		/// </summary>
        protected override void OnEventUpdate()
        {
            // ポーズの場合は何もしない
            if( IsPause() ){ return; }

            //  ロジックスキップ
            CommonWork cWork = BomGameEngine.GetCommonWork();
            // Returns and retries on the next update until the game has started and the player,
            // map and scene block are all present.
            if( cWork == null || cWork.Player == null || cWork.Map == null || ! cWork.PlayData.isGameStart || GetCurrentSceneBlock() == null ){ return; }

            // Prefers a block that drops nothing and falls back to one that drops SPEED_UP. If
            // neither exists, no block is changed, but the event is still destroyed below.
            SoftBlock box = SearchSoftBlock( BomType.ITEM_TYPE.NON );
            if( box == null ){ box = SearchSoftBlock( BomType.ITEM_TYPE.SPEED_UP ); }
            if( box != null )
            {
                BattleParameter param = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
                // boxRare 0 leaves the block unchanged, 1 gives BOX and 2 gives BOX_GOLD. Any
                // other value matches no case and also changes nothing.
                switch( param.beginData.boxRare )
                {
                case 0:
                break;
                
                case 1:
                    box.ResetItemList( BomType.ITEM_TYPE.BOX, 0 );
                break;

                case 2:
                    box.ResetItemList( BomType.ITEM_TYPE.BOX_GOLD, 0 );
                break;
                }
            }

            // 用事が済んだので，完了
            DestroyUnitGameObject();
        }

        #endregion

        /// <summary>
        /// Returns the first soft block, in container order, whose drop item equals filterType, or
        /// null when none matches.
        /// </summary>
        private SoftBlock SearchSoftBlock( BomType.ITEM_TYPE filterType )
        {
            CommonWork cWork = BomGameEngine.GetCommonWork();

            IList<GameUnit> list = cWork.UnitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );
            foreach( SoftBlock app in list )
            {
                if( app.GetDropItem() != filterType ){ continue; }
                return ( app );
            }

            return ( null );
        }
    }
}
