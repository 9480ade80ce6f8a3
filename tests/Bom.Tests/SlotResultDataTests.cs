/*
 * Feeds SlotResultData either plain reel values or a ComBattleBeginData built from a begin-battle
 * JSON reply, then checks the slot type and the power-up counts it reports.
 */
using System.Collections.Generic;
using MiniJSON;
using Xunit;
using ITEM = BomType.ITEM_TYPE;

namespace Bom.Tests
{
	// The slot's result: each fire, bomb or speed reel of a battle slot is one power-up; a login slot's reels are gifts.
	public class SlotResultDataTests
	{
		/// <summary>
		/// Each SetData replaces the earlier result; the later assertions show no counts carried
		/// over.
		/// </summary>
		readonly SlotResultData m_slot = new SlotResultData();

		[Fact]
		public void BattleReelsCountPowerups_LoginReelsGiveNone()
		{
			m_slot.SetData(SlotResultData.SLOT_TYPE.SPECIAL, 11, 13, 11, null);	// fire, speed, fire
			Assert.Equal(SlotResultData.SLOT_TYPE.SPECIAL, m_slot.GetSlotType());
			Assert.Equal(new Dictionary<ITEM, int> { { ITEM.FIRE_UP, 2 }, { ITEM.SPEED_UP, 1 } }, m_slot.GetPowerupItems());

			m_slot.SetData(SlotResultData.SLOT_TYPE.NORMAL, 12, 14, 3, null);	// bomb, coin, a miss
			Assert.Equal(SlotResultData.SLOT_TYPE.NORMAL, m_slot.GetSlotType());
			Assert.Equal(new Dictionary<ITEM, int> { { ITEM.BOM_UP, 1 } }, m_slot.GetPowerupItems());

			// The overload with SLOT_PLACE.LOGIN_AD gives no power-ups, even from the fire, bomb
			// and speed reels 11, 12 and 13.
			m_slot.SetData(SlotResultData.SLOT_TYPE.NORMAL, SlotResultData.SLOT_PLACE.LOGIN_AD, 11, 12, 13, "login");
			Assert.Empty(m_slot.GetPowerupItems());
		}

		[Fact]
		public void BeginBattleReply_TheServersValuesElseTheReels()
		{
			// With use_spslot and slot_values, the server's values win over the reels: fire 3 and
			// speed 1, and bomb 0 leaves no entry even though reel3 is 12.
			m_slot.SetData(Begin("{\"use_spslot\":true,\"slot_result\":{\"reel1\":11,\"reel2\":11,\"reel3\":12},\"slot_values\":{\"fire\":3,\"bomb\":0,\"speed\":1}}"));
			Assert.Equal(SlotResultData.SLOT_TYPE.SPECIAL, m_slot.GetSlotType());
			Assert.Equal(new Dictionary<ITEM, int> { { ITEM.FIRE_UP, 3 }, { ITEM.SPEED_UP, 1 } }, m_slot.GetPowerupItems());

			// Without slot_values the reels are counted: 11, 11, 12 give fire 2 and bomb 1.
			m_slot.SetData(Begin("{\"use_spslot\":false,\"slot_result\":{\"reel1\":11,\"reel2\":11,\"reel3\":12}}"));
			Assert.Equal(SlotResultData.SLOT_TYPE.NORMAL, m_slot.GetSlotType());
			Assert.Equal(new Dictionary<ITEM, int> { { ITEM.FIRE_UP, 2 }, { ITEM.BOM_UP, 1 } }, m_slot.GetPowerupItems());
		}

		static ComBattleBeginData Begin(string json)
		{
			var begin = new ComBattleBeginData();
			begin.ImportDictionary((Dictionary<string, object>)Json.Deserialize(json));
			return begin;
		}
	}
}
