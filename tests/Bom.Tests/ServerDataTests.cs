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

		Dictionary<string, object> Call(string command, string ssid = "", string dataType = "0")
		{
			string reply = m_server.Execute("{\"command_name\":\"" + command + "\",\"ssid\":\"" + ssid + "\",\"params\":{\"data_type\":\"" + dataType + "\"}}");
			var result = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(reply))["result"];
			ServerData.Instance.ImportDictionary(result);
			return result;
		}

		[Fact]
		public void LoginRepliesFillTheParts_APartialReplyLeavesTheRest()
		{
			Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bom-" + Path.GetRandomFileName())).FullName;
			SaveData.instance = null;
			ServerData data = ServerData.Instance;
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
			Call("home.GetData", ssid, "1");	// the home screen's update: profile, home, campaign and play modes only

			Assert.Equal(token, data.userAuthData.token);
			Assert.Equal(1, data.serverSystemData.aggver);
			Assert.Equal(1, data.userAvatarData.GetCurrentAvatarData().avatarId);
			Assert.Equal(5, data.serverParams.comSlotUls);
		}
	}
}
