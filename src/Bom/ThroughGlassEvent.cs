/*
 * Once the player is active, the map exists and block placement has finished, starts the glass
 * effect on every SoftBlock that holds an item to drop, then destroys the event so this happens
 * only once.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// 透明化ガラスイベント
	/// </summary>
	public class ThroughGlassEvent : UnitEvent
	{
		/// <summary>
		/// 更新処理
		/// </summary>
		protected override void OnEventUpdate()
		{
			if( IsPause() )
			{
				return;
			}

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			if( null == commonWork ||
				null == commonWork.Player ||
				!commonWork.Player.gameObject.activeSelf ||	// 自立しているか
				null == commonWork.Map ||
				!IsUtility.IsBlockPopEventFinished() )
			{
				return;
			}

			// 透明化ガラス処理実行
			ExecuteThroughGlass();

			// ガラス破壊処理実行
			DestroyUnitGameObject();
		}

		/// <summary>
		/// 透明化ガラス処理実行
		/// </summary>
		private static void ExecuteThroughGlass()
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			// ブロック情報を取得
			IList<GameUnit> units = commonWork.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK);
			foreach (var unit in units)
			{
				SoftBlock block = unit as SoftBlock;
				
				// ブロックが含んでいるアイテムを取得
				BomType.ITEM_TYPE itemType = block.GetDropItem();
				// Blocks without an item keep their normal look.
				if (BomType.ITEM_TYPE.NONE == itemType)
				{
					continue;
				}
				// 透明化ガラスエフェクト再生
				block.StartThroughGlassEffect();
			}
		}
	}
}
