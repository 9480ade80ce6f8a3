using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The characters played from GameMain through the host, against the stand-in game server: the character screen
	// opened from the user status bar's character element.
	[Collection("Engine")]
	public class CharacterTests : HostTestBase
	{
		const string ITEMS = "UI.CharacterSelect(Clone)/UI.CharacterSelect.Scroll/UI.CharacterSelect.Scroll.Container";
		const string AVATAR = "UI.UserStatus(Clone)/button.Character/image.CurrentAvatar";

		// the avatar's row of the character screen (in the catalogue's order), once the screen is ready
		static Transform Item(int index)
		{
			GameObject items = GameObject.Find(ITEMS);
			// A row counts only once all three catalogue rows exist and the loading screen is
			// gone. Before then it is null.
			return items != null && items.transform.childCount == 3 && GameObject.Find("UI.Loading(Clone)") == null ? items.transform.GetChild(index) : null;
		}

		// the screen lists the whole catalogue; the gifted avatar's detail popup changes to it (avatar.Choose), the
		// status bar follows, the screen goes back home, and shows it selected when opened again
		[Fact]
		public void CharacterScreen_FromTheStatusBar_ChoosesTheGiftedAvatar()
		{
			FirstBootToHome();
			// The avatar is given on the server side. The boot after it makes the client load it.
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).avatars.Add(GameServer.Player.NewAvatar(2, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			PassHomePopups();
			Assert.Equal("Avatar.0000", GameObject.Find(AVATAR).GetComponent<Image>().sprite.name);

			Tap("UI.UserStatus(Clone)/button.Character");
			RunUntil(() => Item(1) != null);
			// After the row appears, 30 frames, one second, run before it is tapped.
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }
			PlayerLoop.Tap(Item(1).gameObject);
			Tap("UI.CharacterDetailPopup(Clone)/button.Change");
			RunUntil(() => IsHome() && GameObject.Find("UI.CharacterSelect(Clone)") == null);
			// The server data changes first. The status bar's sprite follows later, on its timer.
			Assert.Equal(2, ServerData.Instance.userAvatarData.GetCurrentAvatarData().avatarId);
			RunUntil(() => GameObject.Find(AVATAR).GetComponent<Image>().sprite.name == "Avatar.0001");	// on the status bar's timer

			Tap("UI.UserStatus(Clone)/button.Character");
			// Reopened, the screen marks only the new avatar's row as selected.
			RunUntil(() => Item(1) != null && Item(1).Find("object.Selected").gameObject.activeInHierarchy && !Item(0).Find("object.Selected").gameObject.activeInHierarchy);
		}
	}
}
