/*
 * Debug component that gives the local player the item chosen in the inspector, once for each tick
 * of m_getItem.
 */
using UnityEngine;

using Bom;

public class ItemTest : MonoBehaviour {

	[SerializeField]
	private BomType.ITEM_TYPE m_itemType;

	[SerializeField]
	private bool m_getItem;

//-----------------------------------------------------------------------------------
// 更新処理関数
//-----------------------------------------------------------------------------------
	// Update is called once per frame
	void Update () 
	{
		CommonWork eng = BomGameEngine.GetCommonWork();
		if ( eng == null || eng.Player == null )
		{
			return;
		}

		// The flag stays set while there is no player, so the item is given as soon as a player
		// exists.
		if ( m_getItem == false )
		{
			return;
		}

		m_getItem = false;

		Player player = eng.Player;

		// The item gets its default parameters and an empty NetInfo.
		player.SetItem( m_itemType, new Item.Param(m_itemType), true, new Item.NetInfo() );


	}
}
