/*
 * Holds the server's reply to starting a computer battle: an error code, glasses and special-slot
 * flags, the nested slot result and slot values, an enemy id and a box rarity. The helper methods
 * turn these into a reel array, a power-up dictionary, and an enemy asset id found through the
 * user's avatar data in the common work object. Until an import supplies them, slotResult and
 * slotValues stay null, and they are set back to null on clear.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// Com battle begin data.
	/// </summary>
	[System.Serializable]
	public class ComBattleBeginData : ServerDataBase
	{
		/// <summary>
		/// These codes are compared with errorCode; 0 means the battle may begin.
		/// </summary>
		public const int SUCCESS = 0; //成功
		public const int ERROR_NO_HEART = 1; //ハート不足
		public const int ERROR_NO_GLASSES = 2; //メガネ不足
		public const int ERROR_NO_SLOT = 3; //スロット回数オーバー
		public const int ERROR_NO_BARRIER = 4; //障害物アイテム使用時、所持数が０
		public const int ERROR_EXPIRED_AVATAR = 5; //使用中のアバターが有効けげん外
		public const int ERROR_NO_STAR = 6; //ボーナスステージ星不足

		//開始結果
		public int errorCode = 0;
		//メガネ使用フラグ
		public bool useGlass = false;
		//特殊スロット使用フラグ
		public bool useSpecialSlot = false;
		//スロット結果
		public SlotData slotResult = null;
		//スロットアイテム対応数値
		public SlotValues slotValues = null;
		//敵ボム
		public int bomEnemy = 0;
		//ボス撃破アバターレアリティ 20160916 追加
		public int boxRare = 0;

		public ComBattleBeginData ()
		{
		}

		protected override void ExecuteImportDictionary (Dictionary<string, object> dict)
		{
			TryImportInt(dict, "error_cd", ref errorCode);
			TryImportBool(dict, "use_glass", ref useGlass);
			TryImportBool(dict, "use_spslot", ref useSpecialSlot);
			// The nested objects are built from their own sub-dictionaries by SlotData and
			// SlotValues below.
			TryImportObject<SlotData>(dict, "slot_result", ref slotResult);
			TryImportObject<SlotValues>(dict, "slot_values", ref slotValues);
			TryImportInt(dict, "bom_enemy", ref bomEnemy);
			TryImportInt(dict, "box_rare", ref boxRare);
			
			base.ExecuteImportDictionary (dict);
		}

		protected override void ExecuteClear ()
		{
			errorCode = 0;
			useGlass = false;
			useSpecialSlot = false;
			slotResult = null;
			slotValues = null;
			bomEnemy = 0;
			boxRare = 0;
			
			base.ExecuteClear ();
		}
		
		/// <summary>
		/// スロット結果を取得.
		/// </summary>
		public int[] GetSlotItems()
		{
			// This reads slotResult without a null check, so it must only be called after an
			// import that included "slot_result".
			return new int[]{
				slotResult.reel1,
				slotResult.reel2,
				slotResult.reel3,
			};
		}
		
		/// <summary>
		/// スロットアイテムでゲット可能なものをリターン.
		/// </summary>
		public Dictionary<BomType.ITEM_TYPE, int> GetPowerupItems()
		{
			// Only positive counts are added, and coin is never included. For example, fire 2,
			// bomb 0, speed 1 gives {FIRE_UP: 2, SPEED_UP: 1}. slotValues must have been imported.
			var items = new Dictionary<BomType.ITEM_TYPE, int>();
			if (slotValues.fire > 0) items[BomType.ITEM_TYPE.FIRE_UP] = slotValues.fire;
			if (slotValues.bomb > 0) items[BomType.ITEM_TYPE.BOM_UP] = slotValues.bomb;
			if (slotValues.speed > 0) items[BomType.ITEM_TYPE.SPEED_UP] = slotValues.speed;
			return items;
		}

		/// <summary>
		/// 戦う相手のアセットID を取得.
		/// </summary>
		/// <returns>The bom enemy.</returns>
		public int GetBomEnemy()
		{
			// bomEnemy is an avatar id, looked up in the user's avatar data. The method returns 0
			// when that data or that avatar is missing, and otherwise the avatar's assetId.
			var userAvatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData;
			if (userAvatarData == null)
			{
				return 0;
			}
			var enemyData = userAvatarData.GetAvatarData(bomEnemy);
			if (enemyData == null)
			{
				return 0;
			}
			return enemyData.assetId;
		}

		/// <summary>
		/// 戦う相手がボムであるか.
		/// </summary>
		/// <returns><c>true</c>, if bom enemy was ised, <c>false</c> otherwise.</returns>
		public bool IsBomEnemy()
		{
			// True only for a positive asset id. A missing lookup gives 0 and so counts as not a
			// bomb enemy.
			return 0 < GetBomEnemy();
		}

		/// <summary>
		/// Raises the import dictionary event.
		/// </summary>
		protected override void OnImportDictionary ()
		{
		}

		/// <summary>
		/// Raises the clear event.
		/// </summary>
		protected override void OnClear ()
		{
		}

		/// バトル報酬のアイテム獲得データ. 
		[System.Serializable]
		public class SlotData : ServerDataBase 
		{
			/// <summary>
			/// 1リール目.
			/// </summary>
			public int reel1 = 0;
			
			/// <summary>
			/// 2リール目.
			/// </summary>
			public int reel2 = 0;
			
			/// <summary>
			/// 3リール目.
			/// </summary>
			public int reel3 = 0;
			

			protected override void ExecuteImportDictionary (Dictionary<string, object> dict)
			{					
				// Each reel holds one value imported as an int; GetSlotItems returns them in order
				// reel1, reel2, reel3.
				TryImportInt(dict, "reel1", ref reel1);
				TryImportInt(dict, "reel2", ref reel2);
				TryImportInt(dict, "reel3", ref reel3);
				
				base.ExecuteImportDictionary (dict);
			}
			
			protected override void ExecuteClear ()
			{
				reel1 = 0;
				reel2 = 0;
				reel3 = 0;
				
				base.ExecuteClear ();
			}
			
		}
		
		/// バトル報酬のアイテム獲得データに対応する値. 
		[System.Serializable]
		public class SlotValues : ServerDataBase 
		{
			/// <summary>
			/// コイン数
			/// </summary>
			public int coin = 0;
			
			/// <summary>
			/// 爆発力アップ数
			/// </summary>
			public int fire = 0;
			
			/// <summary>
			/// 爆弾数アップ数
			/// </summary>
			public int bomb = 0;
			
			/// <summary>
			/// 移動速度アップ数
			/// </summary>
			public int speed = 0;
			

			protected override void ExecuteImportDictionary (Dictionary<string, object> dict)
			{					
				// coin is stored but is not used by GetPowerupItems, which reads only fire, bomb
				// and speed.
				TryImportInt(dict, "coin", ref coin);
				TryImportInt(dict, "fire", ref fire);
				TryImportInt(dict, "bomb", ref bomb);
				TryImportInt(dict, "speed", ref speed);

				base.ExecuteImportDictionary (dict);
			}
			
			protected override void ExecuteClear ()
			{
				coin = 0;
				fire = 0;
				bomb = 0;
				speed = 0;

				base.ExecuteClear ();
			}
			
		}
	}
}
