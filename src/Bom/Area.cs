/*
 * An area unit whose 2D collider is kept disabled so it never takes part in collisions. The
 * collider is switched on only briefly when its bounds are read. Construction gives the unit the
 * AREA type when no type is passed.
 */
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// エリアユニット.
	/// </summary>
	public class Area : GameUnit
	{
		// ******************************************************************
		#region MonoBehaviour methods
		// --------------------------------------------------
		/// @brief	初期化.
		protected override void Start()
		{
			base.Start();
			// This runs right after base start-up. It leaves the collider off from the first
			// frame, and GetBounds relies on that state.
			GetCollider2D().enabled = false;
		}
		#endregion


		// ******************************************************************
		#region public method
		// --------------------------------------------------
		/// @brief	コライダーの範囲情報を取得.
		public Bounds GetBounds()
		{
			Collider2D col = GetCollider2D();
			// With no collider, a default Bounds with zero center and zero size is returned.
			if ( col == null ) return new Bounds();

			// Unity reports empty bounds for a disabled collider, so it is enabled only for this
			// read. It is then disabled again to restore the state set in Start.
			col.enabled = true;
			Bounds bounds = col.bounds;
			col.enabled = false;

			return bounds;
		}
		#endregion


		// ******************************************************************
		#region GameUnit パラメータアクセス
		protected override void Construct( BomType.UNIT_TYPE type )
		{
			// NONE means no type was given, so it falls back to AREA before base construction.
			if ( type == BomType.UNIT_TYPE.NONE ) type = BomType.UNIT_TYPE.AREA;
			base.Construct( type );
		}
		#endregion
	}
}
