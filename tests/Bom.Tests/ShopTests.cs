using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The shops, their popups and the ads from the home screen, through the host's frame loop, against the stand-in
	// game server: the item shop (shop.BuyItem), the diamond shop (billing through the IAB stand-in, which never pays),
	// the no-heart, no-coin and video-ads popups, the login bonus and slot.
	[Collection("Engine")]
	public class ShopTests : HostTestBase
	{
		static readonly JsonSerializerOptions STATE_OPTIONS = new JsonSerializerOptions { IncludeFields = true };

		// a new player at home, with what the test gives it on the server (kept in the server's state, read at sign-in)
		void HomeWith(Action<GameServer.Player> change)
		{
			FirstBootToHome();
			string path = Path.Combine(m_dataPath, "state.json");
			m_server.Save(path);
			List<GameServer.Player> players = JsonSerializer.Deserialize<List<GameServer.Player>>(File.ReadAllText(path), STATE_OPTIONS);
			change(players[0]);
			File.WriteAllText(path, JsonSerializer.Serialize(players, STATE_OPTIONS));
			m_server.Load(path);
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
		}

		static string TextOf(string path)
		{
			return GameObject.Find(path).GetComponent<Text>().text;
		}

		void RunUntilText(string path, string text)
		{
			try { RunUntil(() => GameObject.Find(path) != null && TextOf(path) == text); }
			catch (Exception) { m_host.Command("screen"); throw; }
		}

		[Fact]
		public void ItemShop_BuyGlassesWithDiamonds_CountsAndStatusBarUpdated()
		{
			HomeWith(player => player.diamondFree = 10);

			Tap("button.Shop");
			RunUntilText("button.Glasses/text.Glasses.Price", "7");
			Assert.Equal("3", TextOf("button.Glasses/text.Glasses.Amount"));
			Assert.Equal("0", TextOf("button.Glasses/text.Glasses.Num"));
			Tap("button.Glasses");
			RunUntilText("UI.YesNoPopup(Clone)/text.Message", "グラスを3個、ダイヤ7個で買いますか？");
			Tap("UI.YesNoPopup(Clone)/button.Ok");

			RunUntilText("button.Glasses/text.Glasses.Num", "3");
			RunUntilText("UI.UserStatus(Clone)/button.Diamond/text.Diamond", "3");
		}
	}
}
