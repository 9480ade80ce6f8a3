using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// The replies of the stand-in server, imported into ServerData.Instance as BomWebApi imports every reply's result.
	[Collection("Engine")]
	public class ServerDataTests
	{
		readonly GameServer.WebApi m_server = new GameServer.WebApi("http://127.0.0.1/");

		Dictionary<string, object> Call(string command, string ssid = "", string dataType = "0", string parameters = "")
		{
			// When parameters are given they must end with a comma, because data_type is appended
			// after them.
			string reply = m_server.Execute("{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{" + parameters + "\"data_type\":\"" + dataType + "\"}}");
			var result = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(reply))["result"];
			// Every result is merged into the static ServerData.Instance, so its state carries
			// over from call to call.
			ServerData.Instance.ImportDictionary(result);
			return result;
		}

		[Fact]
		public void LoginRepliesFillTheParts_APartialReplyLeavesTheRest()
		{
			// A new folder and a null SaveData instance make the token check read a fresh save.
			Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bom-" + Path.GetRandomFileName())).FullName;
			SaveData.instance = null;
			ServerData data = ServerData.Instance;
			// ServerData.Instance is static and may hold earlier data, so it is cleared first.
			data.Clear();

			string ssid = (string)Call("account.Regist")["ssid"];
			Call("system.GetSystemInfo");
			Call("home.GetData", ssid);

			Assert.True(data.userAuthData.HasPlayerId());
			Assert.Equal(data.userAuthData.token, SaveData.Instance.token);	// kept for the next start
			Assert.Equal(1, data.serverSystemData.aggver);
			Assert.Equal("1", data.serverSystemData.assetBundlesVer);
			Assert.Equal(100, data.userProfileData.coin);
			Assert.Equal(5, data.userProfileData.GetHeart());
			Assert.Equal(1, data.userAvatarData.GetCurrentAvatarData().avatarId);
			Assert.Equal(5, data.serverParams.comSlotUls);

			string token = data.userAuthData.token;
			// data_type 1 returns only some parts, and the asserts that follow check that the
			// other parts keep their earlier values.
			Call("home.GetData", ssid, "1");	// the home screen's update: profile, home, campaign and play modes only

			Assert.Equal(token, data.userAuthData.token);
			Assert.Equal(1, data.serverSystemData.aggver);
			Assert.Equal(1, data.userAvatarData.GetCurrentAvatarData().avatarId);
			Assert.Equal(5, data.serverParams.comSlotUls);
		}

		// avatar.Choose: an expired rental extended with coins pays its price once and runs its rent time from now, with
		// diamonds from its expiry; an avatar of the catalogue not had (undiscovered) is refused
		[Fact]
		public void AvatarChoose_ExtendPaysOnce_UndiscoveredRefused()
		{
			ServerData data = ServerData.Instance;
			string ssid = (string)Call("account.Regist")["ssid"];
			GameServer.Player player = m_server.FindSession(ssid);
			GameServer.Avatar rental = GameServer.Player.NewAvatar(2, 0);
			player.avatars.Add(rental);
			player.coin = 500;
			player.diamondFree = 20;
			long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

			// choose_type 1 extends with coins: 500 to 300 is 200 paid, and expiry lands three
			// days from now, with five seconds allowed for the call.
			Call("avatar.Choose", ssid, "0", "\"avatar_id\":\"2\",\"choose_type\":\"1\",");
			Assert.Equal(300, data.userProfileData.coin);
			Assert.InRange(rental.expire - now, 3 * 86400, 3 * 86400 + 5);
			// choose_type 2 extends with diamonds: 20 to 15, coins unchanged, and seven days are
			// added from the expiry, giving ten days from now.
			Call("avatar.Choose", ssid, "0", "\"avatar_id\":\"2\",\"choose_type\":\"2\",");
			Assert.Equal(300, player.coin);
			Assert.Equal(15, player.diamondFree);
			Assert.InRange(rental.expire - now, 10 * 86400, 10 * 86400 + 5);
			Assert.Equal(2, data.userAvatarData.GetCurrentAvatarData().avatarId);

			Assert.False(data.userAvatarData.GetAvatarData(3).isDiscovered);
			// The refusal leaves avatar 2 selected.
			Call("avatar.Choose", ssid, "0", "\"avatar_id\":\"3\",\"choose_type\":\"0\",");
			Assert.True(rental.selected);
			Assert.Equal(2, data.userAvatarData.GetCurrentAvatarData().avatarId);
		}

		// stage.BeginBattle's present box comes only on a stage cleared before: the same draw (its Random seeded 35 draws
		// 1 first: a gold box) gives none on the stage not cleared yet
		[Fact]
		public void BeginBattle_PresentBoxOnlyOnAStageClearedBefore()
		{
			string ssid = (string)Call("account.Regist")["ssid"];
			System.Reflection.FieldInfo random = typeof(GameServer.WebApi).GetField("m_random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			System.Func<object> boxRare = () => {
				// The private m_random is replaced before each call, so both calls make the same
				// draw.
				random.SetValue(m_server, new System.Random(35));
				return ((Dictionary<string, object>)Call("stage.BeginBattle", ssid, "0", "\"stage_id\":\"1\",")["command_result"])["box_rare"];
			};
			// The uncleared stage gives 0, and the same draw gives 2 once the stage is marked
			// cleared.
			Assert.Equal(0L, boxRare());
			m_server.FindSession(ssid).stages[1].clear = 1;
			Assert.Equal(2L, boxRare());
		}

		// stage.BeginBattle meets a bomber only on a versus-bomber stage (each section's tenth), by the stars' percent: none
		// with no star, none on another stage, and with 100 stars the roulette's avatar (3 here) while no fortune has drawn one
		[Fact]
		public void BeginBattle_BomberMetOnlyOnTheVsBomberStagesByTheStarsPercent()
		{
			string ssid = (string)Call("account.Regist")["ssid"];
			GameServer.Player player = m_server.FindSession(ssid);
			// Stage 20 is unlocked and there are enough hearts for the three battles below.
			player.lastUnlockedStage = 20;
			player.heart = 10;
			System.Func<string, object> bomEnemy = stageId => ((Dictionary<string, object>)Call("stage.BeginBattle", ssid, "0", "\"stage_id\":\"" + stageId + "\",")["command_result"])["bom_enemy"];
			// With no bonus stars, no bomber appears even on stage 20.
			Assert.Equal(0L, bomEnemy("20"));
			player.bonusStarTotal = 100;
			Assert.Equal(0L, bomEnemy("19"));
			Assert.Equal(3L, bomEnemy("20"));
		}

		// stage.FortuneUsed draws from the roulette's avatars (not the first; discovered, or of bom_group 2 undiscovered):
		// a player with only the first avatar gets the undiscovered avatar 3, not 0
		[Fact]
		public void FortuneUsed_OnlyTheFirstAvatar_DrawsTheUndiscoveredOfBomGroup2()
		{
			string ssid = (string)Call("account.Regist")["ssid"];
			Call("stage.FortuneUsed", ssid);
			Assert.Equal(3, ServerData.Instance.userProfileData.fortuneAvatarId);
			Assert.Equal(0, m_server.FindSession(ssid).coin);
		}
	}
}
