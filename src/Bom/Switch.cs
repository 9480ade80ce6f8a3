using UnityEngine;

namespace Bom
{
	/// <summary>
	/// スイッチ
	/// </summary>
	public class Switch : GameUnit
	{
		/// <summary>
		/// スイッチ
		/// </summary>
		private bool m_switch;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Switch()
		{
		}

		/// <summary>
		/// スイッチの状態を取得
		/// </summary>
		/// <returns>スイッチの状態</returns>
		public virtual bool IsSwitchEnable()
		{
			return m_switch;
		}

		/// <summary>
		/// スイッチ判定開始
		/// </summary>
		/// <remarks>スイッチの状態を初期化する</remarks>
		public virtual void StartCheck()
		{
			// Each check starts from off; subclasses turn it on through SetSwitch while the check
			// runs.
			m_switch = false;
		}

		/// <summary>
		/// スイッチの状態を設定
		/// </summary>
		/// <param name="enable">スイッチの状態</param>
		protected void SetSwitch(bool enable)
		{
			m_switch = enable;
		}
	}
}
