/*
 * Block units placed on map cells. CreateBlock builds a prefab name from the block type and a
 * two-digit stage number, loads it through the resource manager and falls back to stage 01 when
 * that load fails. It then instantiates the prefab on a cell and tags the instance with a network
 * id. IsHardBlock and IsSoftBlock check a unit's type before reading its block type. Released
 * blocks go back to PrefabPool for reuse rather than being destroyed.
 */
using UnityEngine;

namespace Bom
{
	public class Block : MapGameUnit
	{
		public enum BLOCK_TYPE
		{
			UNKNOWN = 0,
			SOFT,
			HARD,
			FALL,
			MAX_NUM,
		};


		#region public class define
		/// @brief	ブロックプレハブテーブルのパラメータ.
		private class PrefabData
		{
			public string		name = null;
			public GameObject	prefab = null;
			public PrefabData( string prefabName, GameObject obj )
			{
				name	= prefabName;
				prefab	= obj;
			}
		};
		#endregion








		#region private field
		private BLOCK_TYPE m_blockType;
		#endregion




		#region public method
		public Block()
		{
		}

		/// @brief	ブロック作成メソッド.
		public static Block CreateBlock( BLOCK_TYPE blockType, int stageType, MapCell.Position pos, int netId = 0 )
		{
			// ステージ別のブロックプレハブ取得
			string keyParam = string.Empty;
			// UNKNOWN and MAX_NUM match no case and leave keyParam empty. The name then ends in a
			// bare underscore, as in "Stage03_".
			switch ( blockType )
			{
			case BLOCK_TYPE.SOFT:	keyParam = "SB"; break;
			case BLOCK_TYPE.HARD:	keyParam = "HB"; break;
			case BLOCK_TYPE.FALL:	keyParam = "Fall"; break;
			}

			// The stage number is zero-padded to two digits, so 3 gives "03" and 12 gives "12".
			// SOFT on stage 3 therefore loads "Stage03_SB".
			string param = string.Format( "{0:00}", stageType );
			var rm = BomGameEngine.GetInstance().GetResourceManager();
			GameObject blockPrefab = (GameObject)rm.LoadAsset( BomType.ASSET_BUNDLES.STAGE.GetPrefabPath("Stage" + param + "_" + keyParam), null );

			// ステージ別のブロックプレハブ取得に失敗したら、デフォルトのブロックプレハブ取得.
			if ( blockPrefab == null ) blockPrefab = (GameObject)rm.LoadAsset( BomType.ASSET_BUNDLES.STAGE.GetPrefabPath("Stage01_" + keyParam), null );

			// ブロックインスタンス作成.
			var go			= InstantiateCellEmptyOwner2D( blockPrefab, pos );
			// An instance whose prefab has no Block component is destroyed, and null is returned
			// instead of a half-made block.
			var block		= go.GetComponent<Block>();

			if ( block == null )
			{
				UnityEngine.Object.Destroy( go );
				return null;
			}
			// netId defaults to 0 when the caller gives none.
			block.SetNetId( netId );
			return block;
		}
		/// @brief	ブロック作成メソッド.
		public static Block CreateBlock( GameObject prefab, MapCell.Position pos, int netId = 0 )
		{
			// This overload skips the stage lookup and uses the given prefab as is. A null prefab
			// returns null at once.
			if ( prefab == null ) return null;

			// ブロックインスタンス作成.
			var go_	= InstantiateCellEmptyOwner2D( prefab, pos );
			if ( go_ == null ) return null;

			// Blockコンポーネント取得.
			var block_		= go_.GetComponent<Block>();
			if ( block_ == null ) return null;

			// ネットId.
			block_.SetNetId( netId );

			return block_;
		}


		// --------------------------------------------------
		/// @brief	ハードブロック判定.
		public static bool IsHardBlock( GameUnit unit )
		{
			if ( unit == null ) return false;
			// The unit type is checked before the cast, so only BLOCK units are cast. A null unit
			// or any other type gives false.
			if ( unit.GetUnitType() == BomType.UNIT_TYPE.BLOCK )
			{
				var block = (Block)unit;
				return ( block.GetBlockType() == BLOCK_TYPE.HARD );
			}
			return false;
		}
		public static bool IsSoftBlock ( GameUnit unit )
		{
			if ( unit == null ) return false;
			// This has the same guard as IsHardBlock but compares against SOFT, so FALL and
			// UNKNOWN blocks count as neither.
			if ( unit.GetUnitType() == BomType.UNIT_TYPE.BLOCK )
			{
				var block = (Block)unit;
				return ( block.GetBlockType() == BLOCK_TYPE.SOFT );
			}
			return false;
		}
		#endregion




		#region GameUnit オーバーライド.
		/// @brief	ユニット情報の破棄処理.
		public override void DestroyUnitGameObject()
		{
			// The GameObject goes back to PrefabPool for reuse instead of being destroyed,
			// matching how blocks are pooled.
			PrefabPool.DestroyReuse( this.gameObject );
		}

		/// @brief	初期化.
		public override void InitGameUnit()
		{
			base.InitGameUnit();
		}

		/// @brief	状態を初期状態に戻す.
		public override void ResetGameUnit()
		{
			base.ResetGameUnit();
		}

		/// @brief	ブロックのタイプ読み出しINLINE.
		public BLOCK_TYPE GetBlockType()
		{
			return m_blockType;
		}
		#endregion




		#region GameUnit<パラメータアクセス>
		protected override void Construct( BomType.UNIT_TYPE type )
		{
			// NONE falls back to BLOCK, the type that IsHardBlock and IsSoftBlock check before
			// casting.
			if ( type == BomType.UNIT_TYPE.NONE ) type = BomType.UNIT_TYPE.BLOCK;
			base.Construct( type );
		}

		protected void Initialize( BLOCK_TYPE type )
		{
			// This is the only place that sets the block type read by GetBlockType and by the hard
			// and soft checks.
			m_blockType = type;
		}
		#endregion
    }
}
