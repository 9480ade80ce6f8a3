/*
 * Chooses which ad network serves each ad placement and drives the app-side flow around
 * interstitials and rewarded videos. Per-location settings come from server data keyed by the
 * location name. A location is admitted either by a percent roll (videos and buttons) or by a call
 * counter (interstitials). A weighted draw over its ad-type list then picks a network, and
 * ConvetADType maps that to a client registered by Start. Interstitial and video flows silence
 * sound, show a connecting indicator and queue a fallback that ends them if the network never
 * reports back; completion reaches callers through the web API controller's response queue.
 */
using System;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using Bom;
using GoogleMobileAds.Api;


namespace Bom
{
	public class AdManager : SystemBase
	{
		public enum ADType
		{
			AppliLink,
			AdMob,
			AdColony,
			AppLovin,
			NULL
		};

		/// <summary>
		/// Filled by Start; GetADManager indexes it directly, so any lookup before Start throws
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<ADType, IADManagerClient> m_admanagers;
		private bool m_interstitialGamePlayedFlag;
		/// <summary>
		/// Per-location interstitial call counters, held in memory only and seeded from the
		/// location's cnt on first use.
		/// </summary>
		Dictionary<BomType.AD_LOCATION,int> m_adCounter;

		public AdManager()
		{
			m_adCounter = new Dictionary<BomType.AD_LOCATION, int>();
			m_admanagers = new Dictionary<ADType, IADManagerClient>();
		}

		public void Start()
		{
                        m_admanagers[ADType.AppliLink] = ApplilinkManager.Create();
			m_admanagers[ADType.AdMob] = new ADMobManager();
			m_admanagers[ADType.AdColony] = new AdColonyManager();
			m_admanagers[ADType.AppLovin] = new ApplovinManager();
			m_admanagers[ADType.NULL] = new DummyADManager("Dummy", true);
		}

		public static ADType ConvetADType(ADTypeData.ADType adType)
		{
			switch (adType)
			{
			case ADTypeData.ADType.NULL:
			case ADTypeData.ADType.DELETE:
			case ADTypeData.ADType.Common_banner:
				return ADType.NULL;
			case ADTypeData.ADType.Applilink_Asset:
			case ADTypeData.ADType.Applilink_Ichioshi:
			case ADTypeData.ADType.Applilink_icon4:
			case ADTypeData.ADType.Applilink_banner:
			case ADTypeData.ADType.Applilink_interstitial:
			case ADTypeData.ADType.Applilink_video:
				return ADType.AppliLink;
			case ADTypeData.ADType.AdMob_banner:
			case ADTypeData.ADType.AdMob_interstitial:
			case ADTypeData.ADType.AdMob_video:
				return ADType.AdMob;
			case ADTypeData.ADType.AdColony_video:
				return ADType.AdColony;
			case ADTypeData.ADType.AppLovin_video:
				return ADType.AppLovin;
			}
			// Unlisted values also end here, and NULL resolves to the dummy manager.
			return ADType.NULL;
		}

		/// <summary>
		/// One generator shared by every static and instance draw in this class; ResetRandomSeed
		/// swaps it for a seeded one so the sequence of rolls can be reproduced.
		/// </summary>
		private static System.Random m_random = new System.Random();

		public IADManagerClient GetADManager(ADType adtype)
		{
			return m_admanagers[adtype];
		}
		public IADManagerClient GetApplilinkManager()
		{
			return GetADManager(ADType.AppliLink);
		}
		public IADManagerClient GetADMobManager()
		{
			return GetADManager(ADType.AdMob);
		}
		public IADManagerClient GetAdColonyManager()
		{
			return GetADManager(ADType.AdColony);
		}
		public IADManagerClient GetApplovinManager()
		{
			return GetADManager(ADType.AppLovin);
		}


		public static int GetAdLocationCount(BomType.AD_LOCATION adLocation)
		{
			var kAdLocationData = GetAdLocationData(adLocation);
			if (kAdLocationData == null)
			{
				return 0;
			}
			return kAdLocationData.cnt;
		}
		public static AdDisplayData GetAdLocationData(BomType.AD_LOCATION adLocation)
		{
			var kAdDisplayDictionary = BomGameEngine.GetCommonWork().ServerData.serverAdData.adDisplaySettings;
			// Keys are the enum member names, so renaming an AD_LOCATION member breaks the match
			// with the server's settings.
			if (kAdDisplayDictionary.ContainsKey(adLocation.ToString()))
			{
				return kAdDisplayDictionary[adLocation.ToString()];
			}
			return null;
		}
		private static AdDisplayData GetAdLocationDataByRate(BomType.AD_LOCATION adLocation)
		{
			var kAdLocationData = GetAdLocationData(adLocation);
			if (kAdLocationData == null)
			{
				return null;
			}
			var kSaveData = BomGameEngine.GetCommonWork().SaveData;
			// A saved roll (0–99) from UpdateADShowInfo is used when present, with -1 meaning
			// none, so the outcome stays fixed until the next update; otherwise a fresh roll is
			// drawn.
			var kResult = kSaveData.GetVideoADRate(adLocation) != -1 ? kSaveData.GetVideoADRate(adLocation) : m_random.Next(100);
			// Rejected only when roll > rate: with rate 30, a roll of 30 passes and 31 fails,
			// unless IsLessItem reports that the player has run out of the item for this location.
			if (kResult > kAdLocationData.rate && !IsLessItem(adLocation))
			{
				kAdLocationData = null;
			}
			return kAdLocationData;
		}
		private static bool IsLessItem(BomType.AD_LOCATION adLocation)
		{
			// A server parameter equal to 1 turns the out-of-item override off for every location.
			if (BomGameEngine.GetCommonWork().ServerData.serverParams.adAlwazeWhenNoexist == 1)
			{
				return false;
			}
			switch (adLocation)
			{
			case BomType.AD_LOCATION.AdSingleHeart:
				if (BomUIComponent.GetHeartNum() <= 0)
				{
					return true;
				}
				break;

			case BomType.AD_LOCATION.AdOnlineStart:
				if (BomUIComponent.GetOnlineBattleTicketNum() <= 0)
				{
					return true;
				}
				break;

			case BomType.AD_LOCATION.AdFriendsStart:
				if (BomUIComponent.GetFriendBattleTicketNum() <= 0)
				{
					return true;
				}
				break;
			}
			return false;
		}
		public static ADTypeData GetADTypeDataByRate(BomType.AD_LOCATION adLocation)
		{
			var kAdLocationData = GetAdLocationDataByRate(adLocation);
			if (kAdLocationData == null || !kAdLocationData.enable || kAdLocationData.limitOver)
			{
				return null;
			}
			// Weighted pick by cumulative typeRate: with rates 60 and 40, a draw of 59 selects the
			// first entry and 60 the second; if the rates sum to less than 100, high draws select
			// nothing.
			var kAdTypeRandomValget = m_random.Next(100);
			var kAdTypeRandomSum = 0;
			foreach (ADTypeData addata in kAdLocationData.adTypeDataList)
			{
				kAdTypeRandomSum += addata.typeRate;
				if (kAdTypeRandomValget < kAdTypeRandomSum)
				{
					return addata;
				}
			}
			return null;
		}
		public static void SetAllHidden()
		{
			// Calls the static SetHidden of both banner component types; the AdMob one hides and
			// destroys every banner it has created.
			ADBannerComponent.SetHidden();
			ADBannerAdMobComponent.SetHidden();
		}
		public static  void ResetRandomSeed(int seed)
		{
			m_random = new System.Random(seed);
		}

		public void SetGamePlayed()
		{
			m_interstitialGamePlayedFlag = true;
		}

		public void ClearGamePlayed()
		{
			m_interstitialGamePlayedFlag = false;
		}

		public bool IsGamePlayed()
		{
			return m_interstitialGamePlayedFlag;
		}

		#region OpenInterstitial

		public void OpenInterstitial(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
		{
			var kAdTypeData = GetADTypeDataByCounter(adLocation);
			// Checked after GetADTypeDataByCounter, so a request refused here or by the premium
			// check still advances the location's counter.
			if (kAdTypeData == null || BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
			{
				onFinish(false);
				return;
			}
			if (BomGameEngine.GetCommonWork().ServerData.userLimitItemList.IsEnableItem(UserLimitItemList.LimitItemType.Premium))
			{
				onFinish(false);
				return;
			}

			// bConnecting feeds the connecting indicator's predicate; bFinished makes overFinish
			// act only once, whichever of the close, failure or fallback paths arrives first.
			var bConnecting = true;
			var bFinished = false;

			// Reports true to onFinish on every path that ends the flow, including a failed load,
			// because the client calls its onFinish in both cases.
			Action overFinish = () =>
			{
				if (bFinished)
				{
					return;
				}
				bConnecting = false;
				bFinished = true;
				BomWebApiController kWebApi = BomGameEngine.GetInstance().GetWebApiController();
				kWebApi.AddResponseAction(() =>
				{
					BomGameEngine.GetInstance().GetSoundEngine().SetSilent(false);
					onFinish(true);
				}
				, 0);
			};

			Action kOnOpen = () =>
			{
				bConnecting = true;
				BomGameEngine.GetInstance().GetUIController().StartConnecting(() =>
				{
					return bConnecting;
				}
				);

				BomGameEngine.GetInstance().GetSoundEngine().SetSilent(true);

				BomWebApiController kApi = BomGameEngine.GetInstance().GetWebApiController();
				// Fallback queued with argument 10: if bConnecting is still true when it runs, the
				// flow is ended as finished.
				kApi.AddResponseAction(() =>
				{
					if (bConnecting)
					{
						overFinish();
					}
				}, 10);

			};

			// Passed as the client's onOpened argument, so the indicator predicate turns false
			// once the ad opens.
			Action kOnFailed = () =>
			{
				bConnecting = false;
			};
			// Runs before the client call, so the indicator and silence are in place even if the
			// client finishes at once.
			kOnOpen();
			GetADManager(ConvetADType(kAdTypeData.GetADType())).OpenInterstitial(adLocation, kOnFailed, overFinish);
		}

		private AdDisplayData GetAdLocationDataByCounter(BomType.AD_LOCATION adLocation)
		{
			var kAdLocationData = GetAdLocationData(adLocation);
			if (kAdLocationData == null)
			{
				return null;
			}
			// A rate of 0 disables the location; otherwise rate is the interval, in calls, between
			// interstitials.
			if (kAdLocationData.rate == 0)
			{
				return null;
			}
			if (m_adCounter.ContainsKey(adLocation) == false)
			{
				m_adCounter[adLocation] = kAdLocationData.cnt;
			}
			// With cnt 1 and rate 3, the first call makes the counter 2 (no ad), the second makes
			// it 3 (ad, reset to 0), and after that every third call shows one.
			m_adCounter[adLocation] ++;
			if (m_adCounter[adLocation] >= kAdLocationData.rate)
			{
				m_adCounter[adLocation] = 0;
				return kAdLocationData;
			}

			return null;
		}

		private ADTypeData GetADTypeDataByCounter(BomType.AD_LOCATION adLocation)
		{
			var kAdLocationData = GetAdLocationDataByCounter(adLocation);
			if (kAdLocationData == null || !kAdLocationData.enable || kAdLocationData.limitOver)
			{
				return null;
			}

			var kAdTypeRandomValget = m_random.Next(100);
			var kAdTypeRandomSum = 0;
			foreach (ADTypeData addata in kAdLocationData.adTypeDataList)
			{
				kAdTypeRandomSum += addata.typeRate;
				if (kAdTypeRandomValget < kAdTypeRandomSum)
				{
					return addata;
				}
			}
			return null;
		}

		#endregion


		#region PlayVideo
		public ADTypeData.ADType PlayVideo(BomType.AD_LOCATION adLocation, Action<bool> onFinish)
		{
			// Shared by the finish action, the indicator predicate and the timeout, so whichever
			// runs first ends the video flow and the rest do nothing.
			bool b_playing = true;
			var action_on_finish = new Action<bool>(
				(bool success) =>
				{
					if (!b_playing)
					{
						return;
					}
					b_playing = false;
					BomGameEngine.GetInstance().GetSoundEngine().SetSilent(false);
					var kSequence = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;
					if (kSequence != null)
					{
						kSequence.SetADSequenceVisivility(true);
					}
					var kFinishApi = BomGameEngine.GetInstance().GetWebApiController();
					// onFinish is deferred through the response queue with argument 0 rather than
					// called directly.
					kFinishApi.AddResponseAction(() =>
					{
						onFinish(success);
					}, 0);
				});
			var adTypeData = _GetAdTypeDataByVideo(adLocation);

			// In this case onFinish is never called; the caller only sees the NULL return.
			if (adTypeData == null)
			{
				PopupSequence.OpenErrorPopup("lang:VideoAds.text.Disabled", () =>{});
				return ADTypeData.ADType.NULL;
			}

			BomGameEngine.GetInstance().GetUIController().StartConnecting(
				() =>
				{
					return b_playing;
				});
			BomGameEngine.GetInstance().GetSoundEngine().SetSilent(true);
			BomSequenceBase kSequenceBase = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() as BomSequenceBase;
			if (kSequenceBase != null)
			{
				kSequenceBase.SetADSequenceVisivility(false);
			}
			BomWebApiController kApi = BomGameEngine.GetInstance().GetWebApiController();

			// Fallback queued with argument 90 that reports failure if no finish has arrived; it
			// also ends the flow when ShowVideo refuses a request without calling back.
			kApi.AddResponseAction(() =>
			{
				if (b_playing)
				{
					action_on_finish(false);
				}
			}, 90);


			ADTypeData.ADType admangerType = adTypeData.GetADType();
			ADType type = ConvetADType(admangerType);
			GetADManager(type).ShowVideo(adLocation, action_on_finish);



			return admangerType;
		}


		public ADTypeData.ADType PlayRewardVideo(BomType.AD_LOCATION adLocation, Action<BomType.GIFT.ItemID> onFinish)
		{
			ADTypeData.ADType ad_type = ADTypeData.ADType.NULL;

			// ad_type is captured by the lambda and read when the callback runs, not when the
			// lambda is created.
			ad_type = PlayVideo(
				adLocation,
				new Action<bool>(
				(bool success) =>
				{
					if (success)
					{
						// On success the server is asked which item was granted; a NON item shows
						// the no-item popup before NON is reported.
						RequestRecognize(adLocation, ad_type.ToString(),
							new Action<BomType.GIFT.ItemID>(
							(BomType.GIFT.ItemID item) =>
							{
								if (item == BomType.GIFT.ItemID.NON)
								{
									PopupSequence.OpenErrorPopup("lang:VideoAds.text.noItem", () => { onFinish(BomType.GIFT.ItemID.NON); });
								}
								else
								{
									onFinish(item);
								}
							}
							)
							);
					}
					else
					{
						PopupSequence.OpenErrorPopup("lang:errorPopup.DefaultMessage", () => { onFinish(BomType.GIFT.ItemID.NON);
						});
					}
				}
				));
			return ad_type;
		}

		private ADTypeData _GetAdTypeDataByVideo(BomType.AD_LOCATION adLocation)
		{
			// Apart from the publishing check, every location gets AdMob video data; the
			// location's server settings are not read.
			if (BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
			{
				return null;
			}
			var kDebugData =new ADTypeData();
			kDebugData.SetADType (ADTypeData.ADType.AdMob_video);

			return kDebugData;
		}
		#endregion

		public void UpdateADShowInfo()
		{
			var kSaveData = BomGameEngine.GetCommonWork().SaveData;
			// Stores fresh 0–99 rolls that GetAdLocationDataByRate reuses, so button visibility
			// for these locations stays stable between updates.
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdSingleStart, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdSingleItem, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdSingleHeart, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdSingleResult, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdOnlineStart, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdOnlineItem, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdFriendsStart, m_random.Next(100));
			kSaveData.SetVideoADRate(BomType.AD_LOCATION.AdSingleResultGolden, m_random.Next(100));
			kSaveData.Save();
		}

		public bool IsShowADVideoButton(BomType.AD_LOCATION adLocation)
		{
			if (BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
			{
				return false;
			}

			// Uses the same saved roll as the rate gate, then requires at least one listed network
			// to report an ad ready.
			var kAdLocationData = GetAdLocationDataByRate(adLocation);
			if (kAdLocationData == null ||
			     !kAdLocationData.enable ||
			     kAdLocationData.limitOver)
			{
				return false;
			}

			bool bChk = false; 
			foreach (ADTypeData addata in kAdLocationData.adTypeDataList)
			{
				if (GetADManager(ConvetADType(addata.GetADType())).IsADAvailable(adLocation))
				{
					bChk = true;
					break;
				}
			}
			if (!bChk)
			{
				return false;
			}

			var kSaveData = BomGameEngine.GetCommonWork().SaveData;
			switch (adLocation)
			{
			case BomType.AD_LOCATION.AdSingleHeart:
				// For heart and ticket locations, the button shows only when the player's count is
				// at or below the location's cnt and gotReward is false.
				if (BomUIComponent.GetHeartNum() > GetAdLocationCount(adLocation))
				{
					return false;
				}
				if (kSaveData.gotReward)
				{
					return false;
				}
				break;
			case BomType.AD_LOCATION.AdOnlineStart:
				if (BomUIComponent.GetOnlineBattleTicketNum() > GetAdLocationCount(adLocation))
				{
					return false;
				}
				if (kSaveData.gotReward)
				{
					return false;
				}
				break;
			case BomType.AD_LOCATION.AdFriendsStart:
				if (BomUIComponent.GetFriendBattleTicketNum() > GetAdLocationCount(adLocation))
				{
					return false;
				}
				if (kSaveData.gotReward)
				{
					return false;
				}
				break;

			case BomType.AD_LOCATION.AdSingleStart:
			case BomType.AD_LOCATION.AdSingleItem:
			case BomType.AD_LOCATION.AdOnlineItem:
				// Any active item flag shows the button before gotReward is checked.
				if (kSaveData.enableBarrierSearch || kSaveData.enableFireRadar || kSaveData.enableItemSearch || kSaveData.enableSlotOn)
				{
					return true;
				}
				if (kSaveData.gotReward)
				{
					return false;
				}
				break;
			case BomType.AD_LOCATION.AdSingleResult:
			case BomType.AD_LOCATION.AdSingleResultGolden:
				return true;
			case BomType.AD_LOCATION.AdLoginSlot:
				return true;
			// Locations not listed here never show a video button.
			default:
				return false;
			}
			return true;
		}

		public void RequestRecognize(BomType.AD_LOCATION adLocation, string adType, Action<BomType.GIFT.ItemID> callbackf)
		{
			var rewardLoading = true;
			BomGameEngine.GetInstance().GetUIController().StartConnecting(
				() =>
				{
					return rewardLoading;
				});
			BomWebApi.Request<RecognizeData>("ad.Recognize", new Action<BomWebApiError, RecognizeData>(
				(error, resultData) =>
				{ 
					rewardLoading = false;
					if (error != null)
					{
						// Retry calls this method again with the same arguments; cancel reports
						// NON.
						PopupSequence.OpenRetryPopup(error.Message, string.Empty
							, "lang:RetryPopup.Text.Attention.Ad", () =>
							{
								RequestRecognize(adLocation, adType, callbackf);
							}, () =>
							{
								callbackf(BomType.GIFT.ItemID.NON);
							});
						return;
					}
					// Only the first reward entry is used.
					var kRewardItemData = resultData.GetRewordItemData(0);

					if (kRewardItemData == null)
					{
						callbackf(BomType.GIFT.ItemID.NON);
						return;
					}

					var kSaveData = BomGameEngine.GetCommonWork().SaveData;
					if ( adLocation == BomType.AD_LOCATION.AdOnlineItem || 
						 adLocation == BomType.AD_LOCATION.AdSingleItem || 
						 adLocation == BomType.AD_LOCATION.AdSingleStart)
					{
						// Flags are OR-ed, so earlier grants stay set; each received item also
						// sets its matching use flag, except FIRE_RADAR, which has none.
						kSaveData.enableBarrierSearch |= (kRewardItemData.itemId == BomType.GIFT.ItemID.BARRIER);
						kSaveData.useSuit |= (kRewardItemData.itemId == BomType.GIFT.ItemID.BARRIER);
						kSaveData.enableSlotOn |= (kRewardItemData.itemId == BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET);
						kSaveData.useSlot |= (kRewardItemData.itemId == BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET);
						kSaveData.enableItemSearch |= (kRewardItemData.itemId == BomType.GIFT.ItemID.GLASSED);
						kSaveData.useGlass |= (kRewardItemData.itemId == BomType.GIFT.ItemID.GLASSED);
						kSaveData.enableFireRadar |= (kRewardItemData.itemId == BomType.GIFT.ItemID.FIRE_RADAR);
						kSaveData.Save();
					}

					callbackf(kRewardItemData.itemId);
				}),
				 "zone", adLocation,
				 "type", adType);
		}
	}
}
