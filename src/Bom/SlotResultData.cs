/*
 * Records one slot spin: its type, its place, the three stopped reel ids, an optional message, and
 * the power-ups it grants. Every SetData overload ends in the six-argument one, which replaces all
 * state. The battle-begin overload then overwrites the power-ups with the server's values when it
 * sent any. The display getters for the non-result reels draw random ids from the item set of the
 * given place.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// スロットの結果(３つのリールに止まるスロットアイテムと、バトルで得るパワーアップ).
	/// スロットアイテムID 10 以下ははずれ. バトルのスロットでは炎・ボム・スピード・コイン、
	/// ログインスロットではコイン(14)・ダイヤ・ハート・グラス・バリア・スペシャルスロット(19)がリールに並ぶ.
	/// </summary>
	public class SlotResultData
	{
		public enum SLOT_TYPE
		{
			NORMAL,
			SPECIAL,	// スペシャルスロット(チケット使用)
		}

		public enum SLOT_PLACE
		{
			DEFAULT,	// シングルバトル
			FRIEND,
			ONLINE,
			LOGIN,
			LOGIN_AD,	// 広告を見て回すログインスロット
		}

		// バトルのスロットアイテムID
		private const int ITEM_FIRE = 11;
		private const int ITEM_BOMB = 12;
		private const int ITEM_SPEED = 13;
		private const int ITEM_COIN = 14;

		private static readonly int[] BATTLE_ITEMS = { ITEM_FIRE, ITEM_BOMB, ITEM_SPEED, ITEM_COIN };
		private static readonly int[] LOGIN_ITEMS = { ITEM_COIN, 15, 16, 17, 18, 19 };

		private SLOT_TYPE m_slotType = SLOT_TYPE.NORMAL;
		private SLOT_PLACE m_slotPlace = SLOT_PLACE.DEFAULT;
		private int[] m_reels = new int[3];
		private string m_message;
		private Dictionary<BomType.ITEM_TYPE, int> m_powerupItems = new Dictionary<BomType.ITEM_TYPE, int>();

		/// <summary>
		/// stage.BeginBattle の結果から(パワーアップはサーバーの値)
		/// </summary>
		public void SetData(ComBattleBeginData data)
		{
			// A missing slot result becomes a default SlotData, so the reel reads below do not
			// dereference null.
			ComBattleBeginData.SlotData reels = data.slotResult ?? new ComBattleBeginData.SlotData();
			SetData(data.useSpecialSlot ? SLOT_TYPE.SPECIAL : SLOT_TYPE.NORMAL, SLOT_PLACE.DEFAULT, reels.reel1, reels.reel2, reels.reel3, null);
			// The power-ups counted from the reels by the call above stay unless the server sent
			// slot values, in which case its dictionary replaces them.
			if (data.slotValues != null)
			{
				m_powerupItems = data.GetPowerupItems();
			}
		}

		/// <summary>
		/// リールの結果から(オンラインバトル)
		/// </summary>
		public void SetData(SLOT_TYPE slotType, int reel1, int reel2, int reel3, string message)
		{
			SetData(slotType, SLOT_PLACE.DEFAULT, reel1, reel2, reel3, message);
		}

		/// <summary>
		/// リールの結果から. バトルのスロットなら止まったアイテムの数だけパワーアップする
		/// </summary>
		public void SetData(SLOT_TYPE slotType, SLOT_PLACE slotPlace, int reel1, int reel2, int reel3, string message)
		{
			m_slotType = slotType;
			m_slotPlace = slotPlace;
			m_reels = new int[] { reel1, reel2, reel3 };
			m_message = message;

			// A new dictionary rather than Clear, so a dictionary handed out earlier by
			// GetPowerupItems is left unchanged.
			m_powerupItems = new Dictionary<BomType.ITEM_TYPE, int>();
			if (IsLoginPlace(slotPlace))
			{
				return;
			}
			foreach (int reel in m_reels)
			{
				BomType.ITEM_TYPE itemType;
				switch (reel)
				{
					case ITEM_FIRE:  itemType = BomType.ITEM_TYPE.FIRE_UP;  break;
					case ITEM_BOMB:  itemType = BomType.ITEM_TYPE.BOM_UP;   break;
					case ITEM_SPEED: itemType = BomType.ITEM_TYPE.SPEED_UP; break;
					// Coin (14), misses and any other id add nothing; for example, reels 11, 11,
					// 14 give FIRE_UP = 2.
					default: continue;
				}
				int num;
				m_powerupItems.TryGetValue(itemType, out num);
				m_powerupItems[itemType] = num + 1;
			}
		}

		public SLOT_TYPE GetSlotType()
		{
			return m_slotType;
		}

		public SLOT_PLACE GetSlotPlace()
		{
			return m_slotPlace;
		}

		public string GetMessage()
		{
			return m_message;
		}

		public Dictionary<BomType.ITEM_TYPE, int> GetPowerupItems()
		{
			return m_powerupItems;
		}

		public int GetSlotResultLeft()
		{
			return m_reels[0];
		}

		public int GetSlotResultCenter()
		{
			return m_reels[1];
		}

		public int GetSlotResultRight()
		{
			return m_reels[2];
		}

		// 結果以外のリールの絵柄(その場所のスロットに並ぶアイテムから)
		public int GetSlotItemLeft(SLOT_PLACE slotPlace)
		{
			return GetReelItem(slotPlace);
		}

		public int GetSlotItemCenter(SLOT_PLACE slotPlace)
		{
			return GetReelItem(slotPlace);
		}

		public int GetSlotItemRight(SLOT_PLACE slotPlace)
		{
			return GetReelItem(slotPlace);
		}

		private static int GetReelItem(SLOT_PLACE slotPlace)
		{
			int[] items = IsLoginPlace(slotPlace) ? LOGIN_ITEMS : BATTLE_ITEMS;
			// Range with int bounds excludes the upper bound, so the index runs from 0 to Length -
			// 1. Each call draws anew, so the three reels are independent and may repeat.
			return items[UnityEngine.Random.Range(0, items.Length)];
		}

		private static bool IsLoginPlace(SLOT_PLACE slotPlace)
		{
			return slotPlace == SLOT_PLACE.LOGIN || slotPlace == SLOT_PLACE.LOGIN_AD;
		}
	}
}
