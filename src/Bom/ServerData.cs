/*
 * Gathers the user and system data sent by the server into one lazily created shared instance.
 * ImportDictionary hands each known key of a response to the matching sub-object. Sub-objects are
 * reused rather than recreated, so references to them and their update listeners survive every
 * import. Each sub-object notifies its own listeners while it is imported, before the listeners on
 * ServerData itself are notified at the end.
 */
using System.Collections.Generic;

namespace Bom
{
	/// <summary>
	/// サーバーから受け取ったユーザーとシステムのデータ.
	/// 全ての API の応答の result をそのまま取り込み、含まれているキーのデータだけを更新する.
	/// </summary>
	[System.Serializable]
	public class ServerData : ServerDataBase
	{
		private static ServerData instance;

		public static ServerData Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ServerData();
				}
				return instance;
			}
		}

		public UserAuthData userAuthData = new UserAuthData();
		public UserProfileData userProfileData = new UserProfileData();
		public UserAvatarData userAvatarData = new UserAvatarData();
		public UserLimitItemList userLimitItemList = new UserLimitItemList();
		public ServerSystemData serverSystemData = new ServerSystemData();
		public ServerParams serverParams = new ServerParams();
		public ServerAdData serverAdData = new ServerAdData();
		public ShopItemList shopItemList = new ShopItemList();
		public HomeData homeData = new HomeData();
		public CampaignData campaignData = new CampaignData();
		public GiftListData giftListData = new GiftListData();
		public PlayModeData playModeData = new PlayModeData();
		public List<NotifyData> notifyList = new List<NotifyData>();

		protected override void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
			// Because these fields start non-null, TryImportObject updates the existing object in
			// place instead of creating a new one.
			TryImportObject<UserAuthData>(dict, "user_auth_data", ref userAuthData);
			TryImportObject<UserProfileData>(dict, "user_profile_data", ref userProfileData);
			TryImportObject<UserAvatarData>(dict, "user_avatar_data", ref userAvatarData);
			TryImportObject<UserLimitItemList>(dict, "user_limit_item_list", ref userLimitItemList);
			TryImportObject<ServerSystemData>(dict, "server_system_data", ref serverSystemData);
			TryImportObject<ServerParams>(dict, "server_params", ref serverParams);
			TryImportObject<ServerAdData>(dict, "server_ad_data", ref serverAdData);
			TryImportObject<ShopItemList>(dict, "shop_item_list", ref shopItemList);
			TryImportObject<HomeData>(dict, "home_data", ref homeData);
			TryImportObject<CampaignData>(dict, "campaign_data", ref campaignData);
			TryImportObject<GiftListData>(dict, "gift_list_data", ref giftListData);
			TryImportObject<PlayModeData>(dict, "play_mode_data", ref playModeData);
			// Unlike the keys above, notify_list replaces the list's contents with new NotifyData
			// objects instead of updating existing ones.
			TryImportObjectList<NotifyData>(dict, "notify_list", ref notifyList);

			base.ExecuteImportDictionary(dict);
		}

		protected override void ExecuteClear()
		{
			// Each sub-object is cleared in place; Clear does not notify update listeners, so
			// anything watching these objects is not told.
			userAuthData.Clear();
			userProfileData.Clear();
			userAvatarData.Clear();
			userLimitItemList.Clear();
			serverSystemData.Clear();
			serverParams.Clear();
			serverAdData.Clear();
			shopItemList.Clear();
			homeData.Clear();
			campaignData.Clear();
			giftListData.Clear();
			playModeData.Clear();
			notifyList.Clear();

			base.ExecuteClear();
		}
	}
}
