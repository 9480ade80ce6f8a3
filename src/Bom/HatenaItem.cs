/*
 * Turns a random item type, drawn in Awake, into the item's parameters and pickup sound;
 * SetItemType can swap the type later in the same way.
 */
using System;

using UnityEngine;
using LORBERIA;
using USnd;

namespace Bom
{
	/*-----------------------------------------------*/
	/*        はてなアイテムクラス.					   */
	/*-----------------------------------------------*/
	public class HatenaItem : Item
	{
		/*===============================================*/
		/*              非公開変数の宣言.                */
		/*===============================================*/
		/*------------------------------------------------------------------------------------------*/
		/*		初期化. 																			*/
		/*------------------------------------------------------------------------------------------*/
		/** 初期化. */
		protected override void Awake()
		{
			base.Awake();

			//ランダムで、アイテムの種類を決める.
			BomType.ITEM_TYPE	type	= (BomType.ITEM_TYPE)( UnityEngine.Random.Range( 0, 15 ));

			// Random.Range with int bounds excludes the upper bound, so the cast covers item type
			// values 0 through 14.
			SetItemType(type);
		}

		/*------------------------------------------------------------------------------------------
			@brief	アイテム差し替え.
			@param	type		アイテムタイプ.
			@return	なし.
		------------------------------------------------------------------------------------------*/
		public void	SetItemType( BomType.ITEM_TYPE type )
		{
			//パラメーター取得して差し替える.
			InitializeParam( type );
			// The parameters and sound are built from m_itemType read after InitializeParam(type),
			// so this order must be kept.
			SetItemParam( new Item.Param(m_itemType) );
			string	se	= Item.GetItemGetSound( m_itemType );
			SetItemGetSound( se );
		}
	};
};
