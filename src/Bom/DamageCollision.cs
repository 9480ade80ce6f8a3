/*
 * A trigger collider that deals damage. It reports contacts only with objects carrying a
 * BodyCollision, and IsCollision is virtual so subclasses can narrow the targets further. Awake
 * saves the serialized damage so that ResetGameUnit can restore it and re-enable damage. GetDamage
 * combines the enabled and penetration flags to decide whether the stored value or 0 is returned.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 自コリジョンを持つオブジェクトのコリジョン、Triggerタイプのコリジョンを所持しています.
	/// @note ユニットの実体本体に所持しない事が条件です.
	/// </summary>
	public class DamageCollision : UnitCollision
	{
		// ******************************************************************
		#region Private Field
		[SerializeField]private bool			m_isPenetration		= false;	///< 攻撃が貫通するか？
		/// <summary>
		/// This is set in Awake from the serialized m_damage. SetDamage leaves it untouched, so a
		/// reset undoes any change.
		/// </summary>
		private int		m_originDamage;											///< オリジナルのダメージ.
		[SerializeField]private int				m_damage			= 1;		///< 現在のダメージ.
		private bool	m_isDamageEnable		= true;
		#endregion


		// ******************************************************************
		#region MonoBehaviour methods
		// --------------------------------------------------
		/// @brief	初期化処理.
		protected override void Awake()
		{
			base.Awake();
			// The original is saved before anything can call SetDamage.
			m_originDamage	= m_damage;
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

			// Accepted contacts are forwarded once, on entry only.
			SendUnitCollisionEnter2D( col.gameObject );
		}
		#endregion


		// ******************************************************************
		#region GameUnit method
		// --------------------------------------------------
		/// @brief	初期化.
		public override void ResetGameUnit()
		{
			// The damage value and enable flag are restored before the base reset, undoing
			// SetDamage and SetDamageEnable.
			m_damage			= m_originDamage;
			m_isDamageEnable	= true;
			base.ResetGameUnit();
		}
		#endregion


		// ******************************************************************
		#region コリジョンチェック.
		// --------------------------------------------------
		/// @brief	判定チェック.
		public virtual bool IsCollision( Collider2D col )
		{
			GameObject obj = col.gameObject;

			// 対象オブジェクトがBodyコリジョンを保持していなければ判定から除外する
			BodyCollision bodyCollision = obj.GetComponent<BodyCollision>();
			// GetComponent looks only on the other collider's own GameObject, so a BodyCollision
			// on a parent or child does not count.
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
			// Trigger mode is forced whatever the prefab set, so OnTriggerEnter2D fires.
			GetCollider2D().isTrigger = true;
			return true;
		}
		#endregion


		// ******************************************************************
		#region public method
		// --------------------------------------------------
		/// @brief	ダメージの有効化.
		public void SetDamageEnable( bool enable )
		{
			m_isDamageEnable = enable;
		}

		// --------------------------------------------------
		/// @brief	貫通攻撃の設定.
		public void SetDamagePenetration( bool enable )
		{
			m_isPenetration = enable;
		}
		// --------------------------------------------------
		/// @brief	ダメージ数値を取得.
		public int GetDamage()
		{
			// A penetrating attack returns its damage even while disabled. Damage drops to 0 only
			// when it is both disabled and not penetrating.
			if ( !m_isPenetration && !m_isDamageEnable ) return 0;
			return m_damage;
		}
		// --------------------------------------------------
		/// @brief	ダメージ数値を変更.
		public void SetDamage( int pow )
		{
			m_damage = pow;
		}
		#endregion
	}
}
