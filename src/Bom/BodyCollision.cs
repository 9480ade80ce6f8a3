/*
 * A trigger collider on a unit's main body that holds hit points and an invincibility flag and
 * filters which attack colliders may hit it. On trigger entry, IsCollision accepts any
 * StunCollision and any plain DamageCollision. It accepts a DamageCollision subclass only when the
 * subclass matches this unit's main type. Accepted contacts are forwarded through
 * SendUnitCollisionEnter2D. Awake records the serialized hit points as the maximum. ResetGameUnit
 * restores that maximum, and Heal caps at it.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 自コリジョンを持つオブジェクトのコリジョン、Triggerタイプのコリジョンを所持しています.
	/// @note ユニットの実体本体が所持することを想定しています.
	/// </summary>
	public class BodyCollision : UnitCollision
	{
		// ******************************************************************
		#region Serialize Field
		[SerializeField] private bool			m_invincible	= false;
		/// <summary>
		/// This serialized value is both the starting hit points and, copied in Awake, the maximum.
		/// </summary>
		[SerializeField] private int			m_hitPoint		= 1;
		[SerializeField] private Sound			m_soundData		= new Sound();
		#endregion

		// ******************************************************************
		#region Private Field
		private int		m_maxHitPoint	= int.MaxValue;
		#endregion

		// ******************************************************************
		#region Public Class Define
		[System.Serializable]
		public class Sound
		{
			/// <summary>
			/// Both labels default to NON until set in the inspector.
			/// </summary>
			[SoundSelector.Label] public string	destroy		= USnd.USndDefine.LabelString.NON;
			[SoundSelector.Label] public string	damage		= USnd.USndDefine.LabelString.NON;
		}
		#endregion

		// ******************************************************************
		#region MonoBehaviour methods
		// --------------------------------------------------
		/// @brief	初期化処理.
		protected override void Awake()
		{
			base.Awake();
			// The maximum is captured before any damage can land. Until Awake runs, it stays at
			// int.MaxValue.
			m_maxHitPoint = m_hitPoint;
		}

		// --------------------------------------------------
		/// @brief	初期化処理.
		protected override void Start()
		{
			base.Start();
			// The body is forced to trigger mode so contacts arrive through OnTriggerEnter2D
			// rather than physics collisions.
			if ( GetCollider2D() != null )
			{
				// 本体はトリガーコリジョン
				GetCollider2D().isTrigger = true;
			}
		}

		// --------------------------------------------------
		/// @brief	トリガーイベント（Enter).
		private void OnTriggerEnter2D( Collider2D col )
		{
			// Colliders rejected by IsCollision are ignored entirely, so no collision event is
			// sent for them.
			if ( !IsCollision( col ) ) return;
			SendUnitCollisionEnter2D( col.gameObject );
		}

		// --------------------------------------------------
		/// @brief	トリガーイベント（Stay).
		private void OnTriggerStay2D( Collider2D col )
		{
		}

		// --------------------------------------------------
		/// @brief	トリガーイベント（Exit).
		private void OnTriggerExit2D( Collider2D col )
		{
		}
		#endregion


		// ******************************************************************
		#region GameUnit override
		// --------------------------------------------------
		/// @brief	ゲーム固有情報の初期化.
		public override void ResetGameUnit()
		{
			// Hit points are refilled before the base reset runs.
			m_hitPoint = m_maxHitPoint;
			base.ResetGameUnit();
		}
		#endregion


		// ******************************************************************
		#region public methods
		// --------------------------------------------------
		/// @brief	ダメージを受け取る.
		/// @param	point	ダメージ数値.
		/// @return	与えたダメージ値.
		public int Damage( int point )
		{
			// While invincible, hit points are untouched and 0 is reported as dealt.
			if ( m_invincible ) return 0;

			// ダメージを受け取る
			m_hitPoint -= point;

			// The overshoot is trimmed so the return value is the damage actually absorbed. With
			// hp 2 and point 5, hp becomes -3, point2 becomes 2, hp is clamped to 0, and 2 is
			// returned. Landing exactly on 0 returns the full point.
			if ( m_hitPoint < 0 )
			{
				// ダメージ数を限界値（0）に制限する
				int point2 = m_hitPoint + point;

				m_hitPoint = 0;
				return point2;
			}
			return point;
		}

		// --------------------------------------------------
		/// @brief	ヒットポイントを「0」にする.
		public void SetHitPointZero()
		{
			m_hitPoint = 0;
		}

		// --------------------------------------------------
		/// @brief	回復.
		/// @param	point	回復数値.
		public void Heal( int point )
		{
			m_hitPoint += point;
		
			// Healing never exceeds the maximum. With max 3 and hp 2, Heal(5) gives 7, which is
			// clamped to 3.
			if ( m_maxHitPoint < m_hitPoint ) m_hitPoint = m_maxHitPoint;
		}
		#endregion


		// ******************************************************************
		#region Inline methods
		// --------------------------------------------------
		/// @brief	ヒットポイントを取得.
		public int GetHitPoint()
		{
			return m_hitPoint;
		}

		// --------------------------------------------------
		/// @brief	最大ヒットポイントを取得.
		public int GetHitPointMax()
		{
			return m_maxHitPoint;
		}

		// --------------------------------------------------
		/// @brief	ヒットポイントの割合を取得.
		public float GetHitPointPercent()
		{
			// With hp 1 and max 4 this gives 0.25. A maximum of 0 makes the float division yield
			// NaN or infinity rather than throw.
			return ( (float)m_hitPoint / (float)m_maxHitPoint );
		}

		// --------------------------------------------------
		/// @brief	ヒットポイントは最大値か.
		public bool IsHitPointMax()
		{
			// This also counts hit points above the maximum as full.
			if ( m_hitPoint < m_maxHitPoint ) return false;
			return true;
		}

		// --------------------------------------------------
		/// @brief	無敵モードの設定.
		public void SetInvincible( bool enable )
		{
			m_invincible = enable;
		}

		// --------------------------------------------------
		/// @brief	無敵モードの状態を取得.
		public bool IsInvincible()
		{
			return m_invincible;
		}

		// --------------------------------------------------
		/// @brief	サウンド情報を取得.
		public Sound GetSoundInfo()
		{
			return m_soundData;
		}
		#endregion


		// ******************************************************************
		#region Other methods
		// --------------------------------------------------
		/// @brief	判定チェック.
		protected bool IsCollision( Collider2D col )
		{
			// スタン判定は常に対象とする
			StunCollision stunCol = col.gameObject.GetComponent<StunCollision>();
			// Stun colliders pass before any damage or unit-type filtering.
			if ( stunCol != null ) return true;

			DamageCollision damageCol = col.gameObject.GetComponent<DamageCollision>();
			// A collider with neither a stun nor a damage component never counts as a hit.
			if ( damageCol == null ) return false;

			// ------ 専用クラスのダメージ判定
			// 基本クラスは常に対象とする
			if ( damageCol.GetType() == typeof( DamageCollision ) ) return true;

			// 自分のユニットタイプ専用のダメージ判定のみ対象とする
			BomType.UNIT_TYPE type = GetMainUnitType();
			// PLAYER bodies accept only PlayerDamageCollision subclasses, and ENEMY bodies accept
			// only EnemyDamageCollision subclasses. Any other unit type accepts every subclass.
			switch( type )
			{
			case BomType.UNIT_TYPE.PLAYER: if ( !( damageCol is PlayerDamageCollision ) ) return false; break;
			case BomType.UNIT_TYPE.ENEMY: if ( !( damageCol is EnemyDamageCollision ) ) return false; break;
			}
			return true;
		}
		#endregion
	}
}
