/*
 * Penetrating bomb that explodes with the penetrating effect and changes its sprite to suit its
 * owner. SetOwner calls ChangeBomb, which passes the owning Player to ChangeTexture, or null for
 * any other owner.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 貫通爆弾
	/// </summary>
	public class PenetrateBomb : Bomb
	{
		BombAnimationController m_animCtrl = null;

		/// <summary>
		/// 設定
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			m_bombType = BomType.BOMB_TYPE.PENETRATE;
		}

		/// <summary>
		/// 所有者のセット
		/// </summary>
		/// <param name="unit">Unit.</param>
		public override void SetOwner(GameUnit unit)
		{
			base.SetOwner(unit);
			ChangeBomb();
		}

		/// <summary>
		/// 起爆
		/// </summary>
		/// <param name="pow">威力</param>
		public override void Explosion(int pow, bool isSend = true)
		{
			ExecuteExplosion<PenetrateExplosionEffect>(pow,isSend);
		}

		public void ChangeTexture(Player player)
		{
			// The animation controller is looked up among the graphics object's children on first
			// use, then cached.
			if(m_animCtrl == null)
			{
				GameObject gameObj = GetUnitGraphics2DObject();
				m_animCtrl = gameObj.GetComponentInChildren<BombAnimationController>();
			}

			// A player's special sprite replaces the bomb's; without a player, null is passed
			// instead.
			if(player != null)
			{
				m_animCtrl.SetChangeSprite(player.GetPlayerSpecialSprite());
			}
			else
			{
				m_animCtrl.SetChangeSprite(null);
			}
		}

		private void ChangeBomb()
		{
			GameUnit owner = this.GetOwner();
			if(owner != null && owner is Player)
			{
				ChangeTexture((Player)owner);
			}
			else
			{
				ChangeTexture(null);
			}
		}
	}
}
