namespace Bom
{
	/// <summary>
	/// 通常爆弾
	/// </summary>
	public class NormalBomb : Bomb
	{
		/// <summary>
		/// 設定
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			m_bombType = BomType.BOMB_TYPE.NORMAL;
		}

		/// <summary>
		/// 起爆
		/// </summary>
		/// <param name="pow">Pow.</param>
		public override void Explosion(int pow,bool isSend = true)
		{
			// isSend is forwarded unchanged.
			ExecuteExplosion<NormalExplosionEffect>(pow,isSend);
		}
	}
}
