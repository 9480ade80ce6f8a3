/*
 * Parses JSON with MiniJSON and imports the result into ServerDataBase subclasses. It checks
 * numeric conversion, defaults kept for keys that are absent or empty, nested lists of objects,
 * and string lists and dictionaries. It also checks that a nested object is updated in place.
 */
using System.Collections.Generic;
using MiniJSON;
using Xunit;

namespace Bom.Tests
{
	// Replies as MiniJSON gives them, imported into the game's ServerDataBase classes.
	public class ServerDataBaseTests
	{
		/// <summary>
		/// MiniJSON returns a JSON object as Dictionary&lt;string, object&gt;, which is the shape
		/// ImportDictionary takes.
		/// </summary>
		static Dictionary<string, object> Reply(string json)
		{
			return (Dictionary<string, object>)Json.Deserialize(json);
		}

		[Fact]
		public void NumbersArriveAsLongAndDouble()
		{
			var bet = new BetInfo();
			// MiniJSON gives 7 as long, 2.0 as double and null as null. The import is expected to
			// turn these into 7, 2 and 0.
			bet.ImportDictionary(Reply("{\"bet_id\":7,\"coin\":2.0,\"scale\":1.5,\"rank_from\":null}"));

			Assert.Equal(7, bet.betId);
			Assert.Equal(2, bet.coin);
			Assert.Equal(1.5f, bet.scale);
			Assert.Equal(0, bet.rankFrom);
		}

		[Fact]
		public void MissingKeyKeepsItsDefault()
		{
			var playMode = new PlayModeData();
			// An empty nested object leaves enabled at its default of 1, and the absent
			// friend_battle stays null.
			playMode.ImportDictionary(Reply("{\"online_battle\":{}}"));

			Assert.Equal(1, playMode.onlineBattle.enabled);
			Assert.Null(playMode.friendBattle);
		}

		[Fact]
		public void NestedListOfObjects()
		{
			var display = new AdDisplayData();
			display.ImportDictionary(Reply("{\"rate\":30,\"enable\":true,\"type\":[{\"type_name\":\"admob_video\",\"type_rate\":70},{\"type_name\":\"Premium\",\"type_rate\":30}]}"));

			Assert.Equal(30, display.rate);
			Assert.True(display.enable);
			Assert.Equal(2, display.adTypeDataList.Count);
			// The string "admob_video" is expected to map to the AdMob_video enum value.
			Assert.Equal(ADTypeData.ADType.AdMob_video, display.adTypeDataList[0].GetADType());
			Assert.Equal(30, display.adTypeDataList[1].typeRate);

			display.Clear();
			Assert.Empty(display.adTypeDataList);
		}

		[Fact]
		public void StringListsAndDictionaries()
		{
			var nico = new NicoSetting();
			nico.ImportDictionary(Reply("{\"default_tags\":[\"a\",\"b\"]}"));
			Assert.Equal(new[] { "a", "b" }, nico.defaultTags);

			var config = new AdConfig();
			// After the import, "old" is gone, so a dictionary field is expected to be replaced
			// and not merged.
			config.android["old"] = "x";
			config.ImportDictionary(Reply("{\"android\":{\"app\":\"id-1\"}}"));
			Assert.Equal(new Dictionary<string, string> { { "app", "id-1" } }, config.android);
		}

		[Fact]
		public void NestedObjectIsImportedInPlaceAndListenersHearOfIt()
		{
			var playMode = new PlayModeData();
			playMode.ImportDictionary(Reply("{\"online_battle\":{\"enabled\":1}}"));
			var online = playMode.onlineBattle;
			int updates = 0;
			online.AddUpdateListener(() => updates++);

			// This second import updates the existing onlineBattle instead of replacing it, and
			// fires its listener exactly once.
			playMode.ImportDictionary(Reply("{\"online_battle\":{\"enabled\":0}}"));

			Assert.Same(online, playMode.onlineBattle);
			Assert.Equal(0, online.enabled);
			Assert.Equal(1, updates);
		}
	}
}
