/*
 * Static checks used by game code: array and list lookups that accept null, animation completion
 * on layer 0, whether block-placing events are still initializing, and map queries for dropping
 * items, fire reach, nearby bombs and unit overlap. The map queries use the shared map from
 * BomGameEngine.GetCommonWork().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// 判定系のユーティリティ
	/// </summary>
	public static class IsUtility {
		/// <summary>
		/// 配列に値が含まれているか（配列が null なら false）
		/// </summary>
		public static bool ContainsArray<T>( this T[] array, T value ) {
			// Array.IndexOf compares with Equals, so a null value matches a null element.
			return ( array != null ) && ( Array.IndexOf( array, value ) >= 0 );
		}

		/// <summary>
		/// ハッシュ値（GetHashCode）が同じオブジェクトが配列にあるか
		/// </summary>
		public static bool ContainsUnityHashArray( UnityEngine.Object[] array, int hashCode ) {
			return ContainsUnityHashIList( array, hashCode );
		}

		/// <summary>
		/// ハッシュ値（GetHashCode）が同じオブジェクトがリストにあるか
		/// </summary>
		public static bool ContainsUnityHashIList<T>( IList<T> list, int hashCode ) where T : UnityEngine.Object {
			if ( list == null ) {
				return false;
			}
			foreach ( T obj in list ) {
				// Unity's == treats destroyed objects as null, so they are skipped. Apart from
				// that, equal hash codes are the only thing compared.
				if ( obj != null && obj.GetHashCode() == hashCode ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// アニメーションが終わったか（ループするステートは終わったものとする）
		/// lastAnimation なら次のステートへの遷移中は終わっていない
		/// </summary>
		public static bool IsAnimationFinished( Animator animator, bool lastAnimation = false ) {
			if ( animator == null ) {
				// A missing animator counts as finished, so callers waiting on it don't wait.
				return true;
			}
			// A non-zero next-state hash means a transition on layer 0 is in progress.
			if ( lastAnimation && animator.GetNextAnimatorStateInfo( 0 ).fullPathHash != 0 ) {
				return false;
			}
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo( 0 );
			// normalizedTime keeps counting across plays, so 1.0 or more means at least one full
			// play has passed.
			return info.loop || ( 1.0f <= info.normalizedTime );
		}

		/// <summary>
		/// ブロックを配置するイベントがすべて配置を終えたか
		/// </summary>
		public static bool IsBlockPopEventFinished() {
			UnitContainer container = BomGameEngine.GetCommonWork().UnitContainer;
			foreach ( UnitEvent e in container.GetTypeListFilter<BlockPopEvent>( BomType.UNIT_TYPE.EVENT ) ) {
				// A single event of either type still initializing is enough to return false.
				if ( e.IsInitializeEvent() ) {
					return false;
				}
			}
			foreach ( UnitEvent e in container.GetTypeListFilter<ItemBlockPopEvent>( BomType.UNIT_TYPE.EVENT ) ) {
				if ( e.IsInitializeEvent() ) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 投げたボム・アイテムを落とせるセルか（ブロックもボムも無い）
		/// </summary>
		public static bool IsThrowDownEnable( MapCell cell ) {
			return ( cell != null ) && cell.IsMoveStatus();
		}

		/// <summary>
		/// 同じ行か列にあるか
		/// </summary>
		public static bool IsLinePosition( MapCell.Position pos1, MapCell.Position pos2 ) {
			return ( pos1.x == pos2.x ) || ( pos1.y == pos2.y );
		}

		/// <summary>
		/// from から dirList の向きに range マス（from を含む）の中に target があるか
		/// ブロックのあるセルで止まる（ボムでは止まらない）
		/// </summary>
		public static bool IsFireLineEnable( MapCell.Position from, MapCell.Position target, Vector3[] dirList, int range ) {
			Map map = BomGameEngine.GetCommonWork().Map;
			foreach ( Vector3 dir in dirList ) {
				for ( int i = 0; i < range; ++i ) {
					// i starts at 0, so from itself is the first cell checked: range 3 to the east
					// covers from, from+1 and from+2.
					MapCell.Position pos = from + dir * i;
					if ( pos == target ) {
						return true;
					}
					MapCell cell = map.GetCell( pos );
					// A missing cell, or one blocked by anything other than a bomb, ends this
					// direction. A target in that cell has already been matched above.
					if ( cell == null || !cell.IsMoveStatus( MapCell.STATE_NO_MOVE_BIT.BOMB ) ) {
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 今いるセルか向いている先のセルにボムがあるか
		/// </summary>
		public static bool IsNearBomb( Vector3 position, Vector3 dir ) {
			Map map = BomGameEngine.GetCommonWork().Map;
			MapCell.Position pos = map.GetCellPos( position );
			MapCell cell = map.GetCell( pos );
			MapCell front = map.GetCell( pos + GetUtility.GetLongDirNormal( dir ) );
			return ( cell != null && cell.IsUnit<Bomb>() ) || ( front != null && front.IsUnit<Bomb>() );
		}

		/// <summary>
		/// unit を position に動かすと cell にある T（unit 以外）と range 未満まで近づくか
		/// </summary>
		public static bool IsCellUnitCollision<T>( Vector3 position, MapCell cell, float range, GameUnit unit ) where T : GameUnit {
			if ( cell == null ) {
				return false;
			}
			foreach ( T other in cell.GetUnitAll<T>() ) {
				if ( other == unit ) {
					continue;
				}
				// The cast to Vector2 drops z, so only the x and y distance counts.
				if ( ( (Vector2)( position - other.GetCorePosition() ) ).magnitude < range ) {
					return true;
				}
			}
			return false;
		}
	}
}
