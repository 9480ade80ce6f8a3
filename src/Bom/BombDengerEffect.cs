/*
 * Adds nothing to UnitEffect; all of its behavior, including the start sound and removal when its
 * animation ends, is inherited.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 爆弾の警告エフェクト
	/// </summary>
	public class BombDengerEffect : UnitEffect
	{
		public BombDengerEffect()
		{
		}
	}
}
