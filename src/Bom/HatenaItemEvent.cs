/*
 * Turns the existing items and soft-block drops on the field into hatena items. Initialization
 * waits until the map and background exist and no BlockPopEvent or ItemBlockPopEvent is still
 * enabled, so the blocks and items those events create are included. It then marks every soft
 * block hatena-enabled and replaces every item with a hatena item that carries the old item's
 * data. The shared OnEventUpdate pattern runs INITIALIZE until it empties, then runs the DESTROY
 * slot, where Task_Destroy removes the event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Bom
{
    /// <summary>
    /// アイテムをハテナ→アイテムに変化させるイベント
    /// ※これはゲーム開始時に発生させるべき挙動.
    /// </summary>
    public class HatenaItemEvent : UnitEvent
    {
        /// <summary>
        /// タスク管理用.
        /// </summary>
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager( 10, 50, 1000 );

        /// <summary>
        /// タスク定義.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,
            DESTROY,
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
            if ( ! m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
            {
                m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE );
                return;
            }

            // ポーズ
            if ( IsPause() ){ return; }

            // ビジーループの制限
            for ( int execNum = (int)TASK_TYPE.MAX_NUM, i = (int)TASK_TYPE.INITIALIZE + 1; i < execNum; ++i ){ m_taskManager.Execute( i ); }
        }

		#region public
		/// <summary>
		/// ブロックのアイテムをハテナにリセットする.
		/// </summary>
        public void ResetBlockItemHatena()
        {
            lock( this )
            {
                CommonWork cWork = BomGameEngine.GetCommonWork();
                IList<GameUnit> blockList = cWork.UnitContainer.GetTypeListFilter<SoftBlock>( BomType.UNIT_TYPE.BLOCK );
                foreach( SoftBlock block in blockList )
                {
                    // Every soft block in the BLOCK list gets hatena enabled, whatever item it
                    // drops.
                    block.SetHatenaEnable( true );
                }
            }
        }

        /// <summary>
		/// アイテムをハテナにリセットする.
        /// </summary>
        public void ResetItemHatena()
        {
            lock( this )
            {
                CommonWork cWork = BomGameEngine.GetCommonWork();
                IList<GameUnit> itemList = cWork.UnitContainer.GetTypeList( BomType.UNIT_TYPE.ITEM );
                foreach( Item item in itemList )
                {
                    // The replacement is created at the old item's cell with the old item's net
                    // id.
                    Item newItem = Item.CreateItemCell( BomType.ITEM_TYPE.HATENA, item.GetCellPosition(), item.GetNetId() );
                    // Param, item type and net info are copied, and the original is destroyed,
                    // only when the new item really is a HatenaItem. Otherwise the original item
                    // stays as it is.
                    if ( newItem != null && ( newItem is HatenaItem ) )
                    {
                        HatenaItem hItem = (HatenaItem)newItem;
                        hItem.SetItemParam( item.GetParam() );
                        hItem.SetItemType( item.GetItemType() );
                        hItem.SetNetInfo( item.GetNetInfo() );
                        item.DestroyUnitGameObject();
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
            if( cWork == null || cWork.Map == null || cWork.MainBackGround == null ){ return( false ); }

            // An enabled pop event means blocks may still be spawning, so initialization returns
            // false and retries on the next update.
            IList<GameUnit> blockList = cWork.UnitContainer.GetTypeListFilter<BlockPopEvent>( BomType.UNIT_TYPE.EVENT );
            foreach( BlockPopEvent b in blockList )
            {
                if( b.enabled )
                {
                    return ( false );
                }
            }

            blockList = cWork.UnitContainer.GetTypeListFilter<ItemBlockPopEvent>( BomType.UNIT_TYPE.EVENT );
            foreach( ItemBlockPopEvent b in blockList )
            {
                if( b.enabled )
                {
                    return ( false );
                }
            }

            // Both resets run once, on the same update that initialization completes.
            ResetBlockItemHatena();
            ResetItemHatena();
            
            // さぁ準備はいいか？
            InitializeFinished();

            return( true );
        }

		/// <summary>
        /// 終了.
        /// </summary>
        private bool Task_Destroy( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            DestroyUnitGameObject();
            return ( true );
        }
		#endregion

    }
}
