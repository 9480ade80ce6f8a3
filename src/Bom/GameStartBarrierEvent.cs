/*
 * Once the game has started, gives the main player and the sub players a barrier item lasting
 * m_startBarrierTime. Enemy-type sub players are skipped unless m_isEnemyBarrier is set. The event
 * then destroys itself, so the grant happens once.
 */
namespace Bom
{
    /// <summary>
    /// ゲーム開始時のバリアを張るイベント.
    /// </summary>
	public class GameStartBarrierEvent : UnitEvent
	{
        /// <summary>
        /// 敵にもバリアを張るかどうか.
        /// </summary>
		[UnityEngine.SerializeField]
		private bool m_isEnemyBarrier = false;

        /// <summary>
        /// バリアをはる時間.
        /// </summary>
		[UnityEngine.SerializeField]
		private float m_startBarrierTime = 6.7f;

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
            // Each update that finds a missing piece simply returns, and the checks run again on
            // the next update.
            if( cWork == null || cWork.Player == null || cWork.Map == null || !cWork.PlayData.isGameStart || GetCurrentSceneBlock() == null ){ return; }
            
            // プレイヤーの準備がまだ完全に終わっていないなら処理をしない
            if( ! cWork.Player.IsPoped() ){ return; }

            // 味方の人の準備がまだ完全に終わっていないなら処理をしない
            foreach( Player player in cWork.SubPlayer )
            {
                // A single sub player that has not popped delays the whole grant. Every barrier is
                // therefore handed out on the same update.
                if( ! player.IsPoped() ){ return; }
            }

            // 通常プレイヤーのバリア設定
            cWork.Player.SetItem( BomType.ITEM_TYPE.BARRIER, new Item.Param( m_startBarrierTime, -1 ) );

            // 味方プレイヤーのバリア設定
            foreach( Player player in cWork.SubPlayer )
            {
                //  敵バリア設定タイプでないなら敵にはバリアを設定しない
                if( ! m_isEnemyBarrier &&
                    player.GetUnitType() == BomType.UNIT_TYPE.ENEMY )
                { continue; }

                player.SetItem( BomType.ITEM_TYPE.BARRIER, new Item.Param( m_startBarrierTime, -1 ) );
            }

            // 用事が済んだので，完了
            DestroyUnitGameObject();
        }

        #endregion
    }
}
