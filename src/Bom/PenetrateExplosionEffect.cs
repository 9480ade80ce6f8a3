/*
 * Builds one cell of a piercing explosion. Awake loads the penetrate bomb resources. For each
 * cell, CreateExplosionEffect first checks cells that IsExplosionCell reports as not passable: it
 * forces other bombs there to explode and stops at hard blocks. It also stops where an existing
 * blast is not exactly perpendicular, or where no blast is present and the direction is nonzero.
 * For cells that pass, it knocks away an item, damages a soft block, spawns the effect facing dir,
 * and gives its damage colliders this effect's damage and owner. It then starts the effect's
 * animation in step with the core cell.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
public class PenetrateExplosionEffect : ExplosionEffect
{
	public PenetrateExplosionEffect() : base(){}

	// Use this for initialization
	protected override void Awake()
	{
		base.Awake();
		this.LoadExplosionResource( BomType.BOMB_TYPE.PENETRATE );
	}

	protected override bool CreateExplosionEffect( GameObject effectInstance, MapCell.Position effectPos, Vector3 dir )
	{
		// コモンワークチェック
		CommonWork common = BomGameEngine.GetCommonWork();
		if( common == null || common.Map == null )
		{
			return false;
		}

		// 貫通爆発エフェクトを作成するかのチェック
		Map map = common.Map;
		MapCell cell = map.GetCell( effectPos );
		if( cell == null ){ return false; }

		// 爆心地以外の探索の場合は、貫通不可能な条件を探索
		if( !IsExplosionCell( cell ) )
		{
			// ---------------------------
			// "貫通" 範囲上のボムの探索

			// 探索中の地点にボムがあれば、強制引火
			bool isForceFire = false;
			Bomb[] bomb = cell.GetUnitAll<Bomb>();
			if( bomb != null && 0 < bomb.Length )
			{
				foreach( Bomb val in bomb )
				{
					// Skipping the owner bomb stops it from being detonated again by its own
					// blast.
					if( val == m_ownerBomb ){ continue; }

					// The other bomb explodes with its own power.
					val.Explosion( val.GetParam().pow, true );
					isForceFire = true;
				}
			}

			// ---------------------------

			// ハードブロックの場合はスルー
			Block blk = cell.GetUnit<Block>( 0 );
			if( Block.IsHardBlock( blk ) ){ return false; }

			// 爆発エフェクトに引っかかっている場合スルー
			// 貫通以外の爆発エフェクトが含まれていれば強制終了
			ExplosionPartsEffect[] explosion = cell.GetUnitAll<ExplosionPartsEffect>();
			// If a bomb was forced to fire, existing blasts are not examined; the else-if then
			// returns false for any nonzero dir, so the spread ends at that cell.
			if( !isForceFire && explosion != null )
			{
				foreach( ExplosionPartsEffect val in explosion )
				{
					// 爆心地の爆発エフェクトがある場合は、終了
					if( val.GetExplosionType() == ExplosionPartsEffect.PARTS_TYPE.CORE ){ return false; }

					// 爆発エフェクトの方向ベクトルを取得
					Vector2 longv = val.GetDir();

					// ベクトルが完全に直交でなければ、終了
					longv = GetUtility.GetLongDirNormal( longv );
					// A dot product of zero means the directions are perpendicular. Example: an
					// existing (1,0) against dir (0,1) gives 0 and passes, while (-1,0) against
					// (1,0) gives 1 and stops.
					if( 0.0f < Mathf.Abs( longv.x * dir.x + longv.y * dir.y ) ){ return false; }
				}
			}
			else if( dir != Vector3.zero )
			{
				return false;
			}
		}

		// アイテムがあれば、はじく
		Item item = cell.GetUnit<Item>( 0 );
		if( item != null )
		{
			item.Lost( true, dir, true );
		}

		// ソフトブロックがあれば、破壊を指示
		SoftBlock sblock = cell.GetUnit<SoftBlock>( 0 );
		if( sblock != null )
		{
			sblock.SetDamage( GetOwner(), GetDamage() );
		}

		// 爆発エフェクトを作成
		GameObject effectObj = this.InstantiateChildCell( effectInstance, effectPos );
		if( effectObj != null )
		{
			// 影響を受けるものすべてに、ダメージを与える設定
			DamageCollision[] damage = effectObj.GetComponentsInChildren<DamageCollision>();
			foreach( DamageCollision val in damage )
			{
				val.SetDamage( GetDamage() );
				val.SetOwner( GetOwner() );
			}

			// 爆発先の方向を向かせる
			effectObj.transform.rotation = Quaternion.AngleAxis( Math2D.GetAngle( dir ), Vector3.forward );

			// エフェクトの処理
			UnitEffect tmpEffect = effectObj.GetComponent<UnitEffect>();
			if( tmpEffect != null )
			{
				// エフェクト情報を設定
				tmpEffect.SetOwner( GetOwner() );
				// Stored under the cell's hash code.
				m_nowEffectList.Add( cell.GetHashCode(), tmpEffect );

				// 爆発開始エフェクトと再生位置を同期する
				UnitEffect coreEffect = GetCoreCellEffect();
				if( coreEffect != null )
				{
					// Starts "Start" at the core effect's normalized time, so this part plays in
					// step with the blast centre.
					tmpEffect.PlayAnimation( "Start", coreEffect.GetNormalizedTime() );
				}
			}
		}

		return true;
	}

	// 爆発範囲を取得が "貫通の爆発が通過可能か" を判別する関数
	public override bool IsExplosionCell( MapCell cell )
	{
		if( cell == null ){ return false; }

		// 爆発エフェクトを検索
		ExplosionPartsEffect ef = cell.GetUnit<ExplosionPartsEffect>( 0 );
		// A cell is passable only when it has no explosion part or a transparent one, no hard
		// block, and no bomb.
		return	(ef == null || ef.IsTransparency()) &&
			! Block.IsHardBlock( cell.GetUnit<Block>( 0 ) ) &&
			! cell.IsUnit<Bomb>();
	}
}
}
