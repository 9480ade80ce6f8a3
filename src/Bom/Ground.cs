/*
 * Defaults a game unit's type to ground when construction passes the unknown type.
 */
using UnityEngine;

namespace Bom
{
	///
	/// 大地オブジェクトクラス
	/// 
	public class Ground : GameUnit
	{
		// Constructor
		public Ground()
		{

		}

		// Construct
		protected override void Construct(BomType.UNIT_TYPE type)
		{
			// Set unit type
			if (type == BomType.UNIT_TYPE.UNKNOWN)
			{
				type = BomType.UNIT_TYPE.GROUND;
			}
			// Base stores this type and a hash of the class name.
			base.Construct(type);
		}
	}
}
