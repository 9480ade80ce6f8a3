/*
 * A stun collider that is forced to trigger mode in Awake. On entry it reports the other object
 * through SendUnitCollisionEnter2D when that object carries a BodyCollision. BodyCollision accepts
 * any StunCollision before checking damage types, so stun contacts reach every unit type.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// スタンタイプのコリジョン、Triggerタイプのコリジョンを所持しています.
	/// @note ユニットの実体本体に所持しない事が条件です.
	/// </summary>
	public class StunCollision : UnitCollision
	{
		// ******************************************************************
		#region MonoBehaviour methods
		// --------------------------------------------------
		/// @brief	初期化処理.
		protected override void Awake()
		{
			base.Awake();
			// SetupComponent runs after the base Awake, which switches the collider to trigger
			// mode before any trigger event can arrive.
			SetupComponent();
		}
		#endregion


		// ******************************************************************
		#region トリガーイベント.
		// --------------------------------------------------
		/// @brief	トリガーイベント（Enter).
		private void OnTriggerEnter2D( Collider2D col )
		{
			if ( !IsCollision( col ) ) return;

			SendUnitCollisionEnter2D( col.gameObject );
		}
		#endregion


		// ******************************************************************
		#region GameUnit method
		// --------------------------------------------------
		/// @brief	初期化.
		public override void ResetGameUnit()
		{
			// No stun-specific state is kept, so a reset only passes through to the base.
			base.ResetGameUnit();
		}
		#endregion


		// ******************************************************************
		#region コリジョンチェック.
		// --------------------------------------------------
		/// @brief	判定チェック.
		public virtual bool IsCollision( Collider2D col )
		{
			// This IsCollision is separate from DamageCollision's and applies the same
			// BodyCollision-only rule to stun contacts.
			GameObject obj = col.gameObject;

			// 対象オブジェクトがBodyコリジョンを保持していなければ判定から除外する.
			BodyCollision bodyCollision = obj.GetComponent<BodyCollision>();
			return ( bodyCollision != null );
		}
		#endregion


		// ******************************************************************
		#region protected method
		// --------------------------------------------------
		/// @brief	コリジョン情報のセットアップ.
		protected override bool SetupComponent()
		{
			base.SetupComponent();
			// Trigger mode is forced so contacts arrive through OnTriggerEnter2D regardless of the
			// prefab.
			GetCollider2D().isTrigger = true;
			return true;
		}
		#endregion
	}
}
