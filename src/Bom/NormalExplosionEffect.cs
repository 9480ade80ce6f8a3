/*
 * Explosion effect that, after the base wake-up, loads its explosion resources for the normal bomb
 * type.
 */
using UnityEngine;
using LORBERIA;

namespace Bom{
/* ************************************************ */
/*! NormalExplosionEffect
 *   @brief 通常爆発エフェクト
 *   @date 2016.02.05
 */
/* ************************************************ */
public class NormalExplosionEffect : ExplosionEffect{

	//! 初期化
	protected override void Awake(){
		base.Awake();

		//! リソースの読み込み
		LoadExplosionResource(BomType.BOMB_TYPE.NORMAL);
	}
}

}
