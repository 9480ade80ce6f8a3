/*
 * A damage collider that hits only enemies. It keeps the base requirement of a BodyCollision on
 * the other object and also requires that object's unit type to be ENEMY. BodyCollision on an
 * ENEMY unit accepts this subclass, while PLAYER bodies reject it.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 敵キャラ専用の攻撃判定
	/// / 敵キャラの主なメソッドを保持しています.
	/// </summary>
	public class EnemyDamageCollision : DamageCollision
	{
		// ******************************************************************
		#region トリガーイベント.
		// --------------------------------------------------
		/// @brief	トリガーイベント（Enter).
		private void OnTriggerEnter2D( Collider2D col )
		{
			// IsCollision is virtual, so this call reaches the enemy-only override below.
			if ( !IsCollision( col ) ) return;

			SendUnitCollisionEnter2D( col.gameObject );
		}
		#endregion


		// ******************************************************************
		#region コリジョンチェック.
		// --------------------------------------------------
		/// @brief	判定チェック.
		public override bool IsCollision( Collider2D col )
		{
			if ( !base.IsCollision( col ) ) return false;

			// 対象オブジェクトが敵ユニットでなければ判定から除外する
			GameObject obj = col.gameObject;
			// The BodyCollision check has already passed, so only the unit type remains to test.
			if ( GameUnit.GetGameObjectUnitType( obj ) != BomType.UNIT_TYPE.ENEMY ) return false;
			return true;
		}
		#endregion
	}
}
