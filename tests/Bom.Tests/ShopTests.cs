using Xunit;

namespace Bom.Tests
{
	// The shops, their popups and the ads from the home screen, through the host's frame loop, against the stand-in
	// game server: the item shop (shop.BuyItem), the diamond shop (billing through the IAB stand-in, which never pays),
	// the no-heart, no-coin and video-ads popups, the login bonus and slot.
	[Collection("Engine")]
	public class ShopTests : HostTestBase
	{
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
