/*
 * Static 2D angle helpers in radians (R_ values) and degrees (A_ values), plus planar vector
 * lengths and axis-aligned rectangle tests. Most angle functions first call FilterRadian or
 * FilterAngle, which strip whole turns by truncating toward zero, so the sign is kept and the
 * result lies strictly between -2π and 2π, or -360 and 360. Range functions then shift that value
 * into [0, 2π) or [-π, π).
 */
using UnityEngine;

namespace LORBERIA
{
	public class Math2D : SystemBase
	{
		public Math2D ()
		{
		}
		
		public static readonly float R_PI	= Mathf.PI;
		public static readonly float R_PI_2 = Mathf.PI * 2f;

		public static readonly float R_PI_H = Mathf.PI / 2;

		public static readonly float A_PI	= 180.0f;
		public static readonly float A_PI_2 = A_PI * 2f;

		public static readonly float A_PI_H = A_PI / 2;
		
		
		public static float GetRotateRadian ( Vector2 from, Vector2 to )
		{
			float fFrom = GetRadian ( from );
			float fTo = GetRadian ( to );
			
			float fRotate = fTo - fFrom;

			return GetAcuteRadian ( fRotate );
		}

		public static float GetRotateAngle ( Vector2 from, Vector2 to )
		{
			return ConvertRadianToAngle  ( GetRotateRadian ( from, to ) );
		}


		public static Vector2 GetVectorRadian ( float radian )
		{
			float fX = Mathf.Cos ( radian );
			float fY = Mathf.Sin ( radian );

			return new Vector2 ( fX, fY );
		}

		public static Vector2 GetVectorAngle ( float angle )
		{
			float fRadian = ConvertAngleToRadian ( angle );

			return GetVectorRadian ( fRadian );
		}

		public static float GetRadian ( Vector2 vec )
		{
			return Mathf.Atan2 ( vec.normalized.y, vec.normalized.x );
		}

		public static float GetAngle ( Vector2 vec )
		{
			return ConvertRadianToAngle ( GetRadian ( vec.normalized ) );
		}


		/// <summary>
		/// Maps into about [-π, π). For example, 3π/2 gives nQuadrant 1 and 3π/2 - 2π = -π/2, and
		/// exactly π becomes -π.
		/// </summary>
		public static float GetAcuteRadian ( float radian )
		{
			radian = FilterRadian ( radian );
			
			int nQuadrant = (int)( radian / R_PI );
			
			return radian - R_PI_2 * nQuadrant;
		}

		public static float GetAcuteAngle ( float angle )
		{
			angle = FilterAngle ( angle );
			
			int nQuadrant = (int)( angle / A_PI );
			
			return angle - A_PI_2 * nQuadrant;
		}


		/// <summary>
		/// The input is wrapped first, so 3π becomes π and returns 180.
		/// </summary>
		public static float ConvertRadianToAngle ( float radian )
		{
			radian = FilterRadian ( radian );

			return ( radian / R_PI * A_PI );
		}

		public static float ConvertAngleToRadian ( float angle )
		{
			angle = FilterAngle ( angle );

			return ( angle / A_PI * R_PI );
		}


		public static float ConvertRadianRangePI2 ( float radian )
		{			
			radian = FilterRadian ( radian );

			return ( radian < 0 ) ? radian + R_PI_2 : radian;
		}

		public static float ConvertAngleRangePI2 ( float angle )
		{		
			angle = FilterAngle ( angle );

			return ( angle < 0 ) ? angle + A_PI_2 : angle;
		}


		public static float ConvertRadianRangePI ( float radian )
		{		
			radian = ConvertRadianRangePI2 ( radian );

			return ( radian < R_PI ) ? radian : radian - R_PI_2;
		}

		public static float ConvertAngleRangePI ( float angle )
		{	
			angle = ConvertAngleRangePI2 ( angle );

			return ( angle < A_PI ) ? angle : angle - A_PI_2;
		}

		public static float FilterRadian ( float radian )
		{
			// The cast truncates toward zero: 7 gives 7 - 2π ≈ 0.717, and -7 gives ≈ -0.717.
			int nQuadrant = (int)( radian / R_PI_2 );
			
			return radian - R_PI_2 * nQuadrant;
		}

		public static float FilterAngle ( float angle )
		{
			int nQuadrant = (int)( angle / A_PI_2 );
			
			return angle - A_PI_2 * nQuadrant;
		}
		
		public static bool IsFlaotEqual ( float f1, float f2, float accuracy = 0.0001f )
		{
			// Values count as equal when they fall in the same accuracy-wide bucket. 0.00009 and
			// 0.00011 land in buckets 0 and 1, so they are unequal, while ±0.00005 both land in 0.
			return	( (int)( f1 / accuracy )) == ( (int)( f2 / accuracy ) );
		}

	
		public static float Magnitude ( Vector3 vec )
		{
			// vec is a struct parameter, so zeroing z affects only the local copy and measures
			// length in the xy plane.
			vec.Set ( vec.x, vec.y, 0.0f );
			return vec.magnitude;
		}

		public static Vector3 Normalized ( Vector3 vec )
		{
			vec.Set ( vec.x, vec.y, 0.0f );
			return vec.normalized;
		}

		public static float Magnitude ( Vector3 vec1, Vector3 vec2 )
		{
			vec1.Set ( vec1.x, vec1.y, 0.0f ); 
			vec2.Set ( vec2.x, vec2.y, 0.0f ); 

			return ( vec1 - vec2 ).magnitude;
		}

		public static Vector3 Normalized ( Vector3 vec1, Vector3 vec2 )
		{
			vec1.Set ( vec1.x, vec1.y, 0.0f );
			vec2.Set ( vec2.x, vec2.y, 0.0f );

			return ( vec1 - vec2 ).normalized;
		}


		//////////////////////////////////////////////////////////////////////////////
		////////////////////////////// AABB Collision
		public static bool IsRectInPoint	( Rect rect, Vector3 pos, Vector2 adjust )
		{
			Vector2 center = rect.center;

			// Scales the size about the centre. For a 10×10 rect centred at 0 with adjust
			// (0.5,0.5), xMax becomes 2.5, so the point (3,0) is outside. Edges count as inside.
			rect.size = new Vector2 ( rect.size.x * adjust.x, rect.size.y * adjust.y );
			rect.center = center;

			return	( rect.xMin <= pos.x && pos.x <= rect.xMax &&
					rect.yMin <= pos.y && pos.y <= rect.yMax );
		}

		public static bool IsRectInRect ( Rect rect1, Rect rect2 )
		{
			Vector2 delta_center = rect1.center - rect2.center ;
			Vector2 add_size = ( rect1.size + rect2.size ) / 2.0f ;

			// Overlap test on centre distance against half the summed sizes; touching edges count
			// as overlapping.
			return ( Mathf.Abs ( delta_center.x ) <= add_size.x && 
					Mathf.Abs ( delta_center.y ) <= add_size.y );
		}

	}
}
