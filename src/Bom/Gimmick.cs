/*
 * Defaults a game unit's type to gimmick when construction passes the unknown type.
 */
using UnityEngine;

namespace Bom
{
	///
	/// ギミックオブジェクトクラス
	/// 
	public class Gimmick : GameUnit
	{
		// Constructor
		public Gimmick()
		{

		}

		// Construct
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// Set unit type
			if (type == BomType.UNIT_TYPE.UNKNOWN)
			{
				type = BomType.UNIT_TYPE.GIMMICK;
			}
			// Base stores this type and a hash of the class name.
			base.Construct(type);
		}
	}
}
