using System;
using LORBERIA;
using UnityEngine;
using System.Collections.Generic;
#if UNITY_ANDROID
using Jp.Garvetra.Unity;
#endif
using Bom;

namespace Bom {
	public class DebugMenuSequence : BomSequenceBase {

		//
		//	メニュー
		//
		private DebugColumnData m_debugColumnInitList;

		public DebugMenuSequence() : base( null ) {}

		public DebugMenuSequence( System.Object tParam ) : base( tParam ) {
		}

		//
		//	広告系
		//

		//
		//	ADColony
		//
		private void AddADColonyDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ADColony"; }, UpdateFolder );

			folder.AddEvent( () => {
				bool available = BomGameEngine.GetInstance().GetAdManager().GetAdColonyManager().IsADAvailable( BomType.AD_LOCATION.AdSingleStart );
				return "Available " + available;
			}, null );

			folder.AddEvent( () => {
				return "強制初期化";
			}, (f) => {
				var manager = BomGameEngine.GetInstance().GetAdManager().GetAdColonyManager();
				var method = manager.GetType().GetMethod( "Init", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
				method.Invoke( manager, null );
			} );
				
			addADColonyVideo( folder, BomType.AD_LOCATION.AdSingleStart );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdSingleItem );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdSingleHeart );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdSingleResult );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdOnlineStart );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdOnlineItem );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdFriendsStart );
			addADColonyVideo( folder, BomType.AD_LOCATION.AdSingleResultGolden );
		}

		private void addADColonyVideo( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return location.ToString(); }, (f) => {
				SetCaption( "ShowVideo" );
				BomGameEngine.GetInstance().GetAdManager().GetAdColonyManager().ShowVideo( location, delegate( bool flag ) {
					Invoke(delegate() {
						SetCaption( "動画 fin : " + flag );
					});
				});
			});
		}

		//
		//	ADMob
		//
		private void AddADMobDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ADMob"; }, UpdateFolder );

			folder.AddEvent( () => { return "バナーテスト"; }, (b) => {

				var component = m_ad.gameObject.GetComponent<ADBannerAdMobComponent>();

				if( component != null ) {
					GameObject.Destroy( component );
				}
				else {
					component = m_ad.gameObject.AddComponent<ADBannerAdMobComponent>();
					component.ADLocation = BomType.AD_LOCATION.AdBannerMin;
					component.IsDelete = false;
					component.SetSequenceVisibility( true );
				}
			});

			addADMobInterstitial( folder, BomType.AD_LOCATION.AdInterstitialDebug );
			addADMobInterstitial( folder, BomType.AD_LOCATION.AdInterstitialMin );
			addADMobInterstitial( folder, BomType.AD_LOCATION.AdResultOut );
			addADMobInterstitial( folder, BomType.AD_LOCATION.AdFriendsOut );
			addADMobInterstitial( folder, BomType.AD_LOCATION.AdOnlineOut );

			addADMobVideo( folder, BomType.AD_LOCATION.AdVideoMin, "AdVideoDebug" );
			addADMobVideo( folder, BomType.AD_LOCATION.AdSingleStart );
			addADMobVideo( folder, BomType.AD_LOCATION.AdSingleItem );
			addADMobVideo( folder, BomType.AD_LOCATION.AdSingleHeart );
			addADMobVideo( folder, BomType.AD_LOCATION.AdSingleResult );
			addADMobVideo( folder, BomType.AD_LOCATION.AdOnlineStart );
			addADMobVideo( folder, BomType.AD_LOCATION.AdOnlineItem );
			addADMobVideo( folder, BomType.AD_LOCATION.AdFriendsStart );
			addADMobVideo( folder, BomType.AD_LOCATION.AdSingleResultGolden );
			addADMobVideo( folder, BomType.AD_LOCATION.AdLoginSlot );
			addADMobVideo( folder, BomType.AD_LOCATION.AdShugyoContinue, "AdShugyoContinue" );
		}

		private void addADMobInterstitial( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return "全画面(" + location.ToString() + ") available:" + BomGameEngine.GetInstance().GetAdManager().GetADMobManager().IsADAvailable( location ); }, (b) => {
				SetCaption( "全画面 start..." );
				BomGameEngine.GetInstance().GetAdManager().GetADMobManager().OpenInterstitial( location,
					() => {
						SetCaption( "opened" );
					},
					() => {
						Invoke(delegate() {
							SetCaption( "全画面 fin..." );
						});
					});
			});
		}
		private void addADMobVideo( DebugColumnData folder, BomType.AD_LOCATION location, string name = null ) {
			if( name == null ) {
				name = location.ToString();
			}
			folder.AddEvent( () => { return "動画(" + name + ")"; }, (b) => {
				SetCaption( "動画開始..." );
				BomGameEngine.GetInstance().GetAdManager().GetADMobManager().ShowVideo( location, delegate( bool b_rewarded ) {
					Invoke(delegate() {
						SetCaption( "動画終了 リワード:" + b_rewarded );
					});
				});
			});
		}

		//
		//	AppLovin
		//
		private void AddAppLovinDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "AppLovin"; }, UpdateFolder );

			folder.AddLabel( "IsShowing " + AppLovin.IsInterstitialShowing() );
			folder.AddLabel( "isReady " + AppLovin.IsIncentInterstitialReady() );
			folder.AddLabel( "IsPreloaded " + AppLovin.IsPreloadedInterstitialVideo() );

			folder.AddLabel( "動画広告---------" );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdSingleStart );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdSingleItem );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdSingleHeart );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdSingleResult );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdOnlineStart );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdOnlineItem );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdFriendsStart );
			addAppLovinVideo( folder, BomType.AD_LOCATION.AdSingleResultGolden );
		}
		private void addAppLovinVideo( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return location.ToString() + " : " + BomGameEngine.GetInstance().GetAdManager().GetApplovinManager().IsADAvailable( location ); }, (f) => {
				SetCaption( "ShowVideo..." );
				BomGameEngine.GetInstance().GetAdManager().GetApplovinManager().ShowVideo( location, delegate(bool flag) {
					Invoke(delegate() {
						SetCaption( "動画 fin : " + flag );
					});
				});
			});
		}

		//
		//	Applilink
		//
		private void AddApplilinkDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "Applilink"; }, UpdateFolder );

			folder.AddEvent( () => {
				bool available = BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().Initialized();
				return "初期化 " + available;
			}, null );

			folder.AddEvent( () => {
				bool available = BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().IsADAvailable( BomType.AD_LOCATION.AdPopup );
				return "イチオシ " + available;
			}, (f) => {
				BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().OpenInterstitial( BomType.AD_LOCATION.AdPopup,
					() => {
						SetCaption( "opened" );
					},
					() => {
						Invoke(delegate() {
							SetCaption( "全画面 fin..." );
						});
					}
				);
			} );

			folder.AddEvent( () => { return "全画面広告 --------------"; }, null );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdInterstitialMin );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdResultOut );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdFriendsOut );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdOnlineOut );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdSingleToHome );
			addApplilinkInterstitial( folder, BomType.AD_LOCATION.AdOnlineToHome );

			folder.AddEvent( () => { return "動画 --------------"; }, null );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdSingleStart );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdSingleItem );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdSingleHeart );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdSingleResult );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdOnlineStart );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdOnlineItem );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdFriendsStart );
			addApplilinkVideo( folder, BomType.AD_LOCATION.AdSingleResultGolden );
		}
		private void addApplilinkInterstitial( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return location.ToString(); }, (f) => {
				SetCaption( "全画面 start..." );
				BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().OpenInterstitial( location,
					() => {
						SetCaption( "opened" );
					},
					() => {
						Invoke(delegate() {
							SetCaption( "全画面 fin..." );
						});
					});
			});
		}
		private void addApplilinkVideo( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return location.ToString() + " " + BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().IsADAvailable( location ); }, (f) => {
				SetCaption( "ShowVideo..." );
				BomGameEngine.GetInstance().GetAdManager().GetApplilinkManager().ShowVideo( location, delegate( bool flag ) {
					Invoke(delegate() {
						SetCaption( "動画 fin : " + flag );
					});
				});
			});
		}

		//
		//	ロケーション
		//
		private void AddADLocationDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ロケーションテスト"; }, UpdateFolder );

			// 全画面広告
			folder.AddEvent( () => { return "全画面広告 --------------"; }, null );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdInterstitialMin );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdResultOut );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdFriendsOut );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdOnlineOut );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdSingleToHome );
			addLocationInterstitial( folder, BomType.AD_LOCATION.AdOnlineToHome );

			// 動画広告
			folder.AddEvent( () => { return "動画 --------------"; }, null );
			addLocationVideo( folder, BomType.AD_LOCATION.AdSingleStart );
			addLocationVideo( folder, BomType.AD_LOCATION.AdSingleItem );
			addLocationVideo( folder, BomType.AD_LOCATION.AdSingleHeart );
			addLocationVideo( folder, BomType.AD_LOCATION.AdSingleResult );
			addLocationVideo( folder, BomType.AD_LOCATION.AdOnlineStart );
			addLocationVideo( folder, BomType.AD_LOCATION.AdOnlineItem );
			addLocationVideo( folder, BomType.AD_LOCATION.AdFriendsStart );
			addLocationVideo( folder, BomType.AD_LOCATION.AdSingleResultGolden );
		}

		private void addLocationInterstitial( DebugColumnData folder, BomType.AD_LOCATION location ) {
			folder.AddEvent( () => { return location.ToString(); }, (f) => {
				SetCaption( "全画面 start..." );
				BomGameEngine.GetInstance().GetAdManager().OpenInterstitial( location, delegate(bool flag) {
					SetCaption( "全画面 fin... " + flag );
				} );
			} );
		}

		private void addLocationVideo( DebugColumnData folder, BomType.AD_LOCATION adLocation ) {
			var adManager = BomGameEngine.GetInstance().GetAdManager();
			folder.AddEvent( () => {
				return adLocation.ToString() + "\n" + BomGameEngine.GetInstance().GetAdManager().IsShowADVideoButton( adLocation ) + " " +BomGameEngine.GetCommonWork().SaveData.GetVideoADRate( adLocation ) + "/" + AdManager.GetAdLocationData( adLocation ).rate;
			}, (f) => {

				SetCaption("動画 onclick...");
				adManager.PlayRewardVideo( adLocation, (BomType.GIFT.ItemID item) => {
					Invoke(delegate(){
						SetCaption( "動画 fin : " + item );
						m_taskManager.Add( (int)TASK_TYPE.SYSTEM, Task_Information, 32, false );
					});
				});
			});
		}

		private void AddADDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "広告"; }, UpdateFolder );

			AddADLocationDebug( folder );
			AddApplilinkDebug ( folder ); 
			AddADMobDebug ( folder ); 
			AddAppLovinDebug ( folder ); 

			folder.AddEvent(() => { return "広告表示確率による更新"; },(flag) => {
				BomGameEngine.GetInstance().GetAdManager().UpdateADShowInfo();
				OnUpdateSceneUI();
			});
		}

		/// <summary>
		/// AssetBundleデバッグ表示
		/// </summary>
		private void AddAssetBundleDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "アセットバンドル"; }, UpdateFolder );

			folder.AddEvent(() => { return "・ キャッシュ"; },(flag) => {});
			folder.AddEvent(() => { return "enable:" + Caching.enabled; },(flag) => {});
			folder.AddEvent(() => { return "ready:" + Caching.ready; },(flag) => {});
			folder.AddEvent(() => { return "expirationDelay:" + Caching.expirationDelay / (60 * 60 * 24) + "日"; },(flag) => {});
			long availableSize = Caching.maximumAvailableDiskSpace/1024/1024;
			folder.AddEvent(() => { return "maximumAvailableDiskSpace:" + availableSize + "MB"; },(flag) => {});
			long freeSize = Caching.spaceFree/1024/1024;
			folder.AddEvent(() => { return "spaceFree:" + freeSize + "MB"; },(flag) => {});
			long occupied = Caching.spaceOccupied/1024/1024;
			folder.AddEvent(() => { return "spaceOccupied:" + occupied + "MB"; },(flag) => {});
		}

		//
		//	キャラ
		//
		private void AddCharaDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "キャラ"; }, UpdateFolder );

			folder.AddEvent( OnStatusDrawUpdate, OnStatusDrawEvent );
			folder.AddEvent( OnIncChangeCharaButtonUpdate, OnIncChangeCharaButtonEvent );
			folder.AddEvent( OnInc10ChangeCharaButtonUpdate, OnInc10ChangeCharaButtonEvent );
			folder.AddEvent( OnDecChangeCharaButtonUpdate, OnDecChangeCharaButtonEvent );
			folder.AddEvent( OnDec10ChangeCharaButtonUpdate, OnDec10ChangeCharaButtonEvent );
			folder.AddEvent( OnIncChangeCharaColorButtonUpdate, OnIncChangeCharaColorButtonEvent );
			folder.AddEvent( OnInc10ChangeCharaColorButtonUpdate, OnInc10ChangeCharaColorButtonEvent );
			folder.AddEvent( OnDecChangeCharaColorButtonUpdate, OnDecChangeCharaColorButtonEvent );
			folder.AddEvent( OnDec10ChangeCharaColorButtonUpdate, OnDec10ChangeCharaColorButtonEvent );
		}

		private string OnStatusDrawUpdate() {
			var work = BomGameEngine.GetCommonWork();
			int chara = work.DebugData.CharacterIndex;
			int color = work.DebugData.CharacterColor;
			string spriteIndex = chara.ToString();
			string spriteColor = color.ToString();
			if ( chara < 0 && color < 0 ) {
				return "Debug OFF";
			}
			if ( chara < 0 ) {
				spriteIndex = "Debug OFF";
			}
			if ( color < 0 ) {
				spriteColor = "Debug OFF";
			}
			return "番号(" + spriteIndex + "), 色(" + spriteColor + ")";
		}

		private void OnStatusDrawEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterIndex = -1;
			work.DebugData.CharacterColor = -1;
			OnUpdateSceneUI();
		}

		private string OnIncChangeCharaButtonUpdate() {
			return "キャラ変更(+1)";
		}

		private void OnIncChangeCharaButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterIndex++;
			OnUpdateSceneUI();
		}

		private string OnInc10ChangeCharaButtonUpdate() {
			return "キャラ変更(+10)";
		}

		private void OnInc10ChangeCharaButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterIndex += 10;
			OnUpdateSceneUI();
		}

		private string OnDecChangeCharaButtonUpdate() {
			return "キャラ変更(-1)";
		}

		private void OnDecChangeCharaButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterIndex--;
			if ( work.DebugData.CharacterIndex < -1 ) {
				work.DebugData.CharacterIndex = -1;
			}
			OnUpdateSceneUI();
		}

		private string OnDec10ChangeCharaButtonUpdate() {
			return "キャラ変更(-10)";
		}

		private void OnDec10ChangeCharaButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterIndex -= 10;
			if ( work.DebugData.CharacterIndex < -1 ) {
				work.DebugData.CharacterIndex = -1;
			}
			OnUpdateSceneUI();
		}

		private string OnIncChangeCharaColorButtonUpdate() {
			return "色変更(+1)";
		}

		private void OnIncChangeCharaColorButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterColor++;
			OnUpdateSceneUI();
		}

		private string OnInc10ChangeCharaColorButtonUpdate() {
			return "色変更(+10)";
		}

		private void OnInc10ChangeCharaColorButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterColor += 10;
			OnUpdateSceneUI();
		}

		private string OnDecChangeCharaColorButtonUpdate() {
			return "色変更(-1)";
		}

		private void OnDecChangeCharaColorButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterColor--;
			if ( work.DebugData.CharacterColor < -1 ) {
				work.DebugData.CharacterColor = -1;
			}
			OnUpdateSceneUI();
		}

		private string OnDec10ChangeCharaColorButtonUpdate() {
			return "色変更(-10)";
		}

		private void OnDec10ChangeCharaColorButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			work.DebugData.CharacterColor -= 10;
			if ( work.DebugData.CharacterColor < -1 ) {
				work.DebugData.CharacterColor = -1;
			}
			OnUpdateSceneUI();
		}

		//
		//	コントローラ
		//
		private void AddCtrlDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "コントローラ"; }, UpdateFolder );

			folder.AddEvent( OnControllerButtonUpdate, OnControllerButtonEvent );
		}

		private string OnControllerButtonUpdate() {
			var work = BomGameEngine.GetCommonWork();
			string type = "エラー";
			if ( work != null && work.SaveData != null ) {
				type = work.SaveData.controllerType.ToString();
			}
			return "表示 : " + type;
		}

		private void OnControllerButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			if ( work == null || work.SaveData == null ) {
				return;
			}
			int n = ((int)work.SaveData.controllerType + 1) % 4;
			work.SaveData.controllerType = (BomController.INPUT_TYPE)n;
			work.SaveData.Save();
			OnUpdateSceneUI();
		}

		//
		//	セーブデータ削除
		//
		private void AddDeleteDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "削除"; }, UpdateFolder );

			folder.AddEvent( OnStageInitButtonUpdate, OnStageInitButtonEvent );
			folder.AddEvent( OnStageInitButtonUpdate2, OnStageInitButtonEvent2 );
			folder.AddEvent( OnTutorialButtonUpdate, OnTutorialButtonEvent );
		}

		private string OnStageInitButtonUpdate() {
			return "セーブデータ消去";
		}

		private void OnStageInitButtonEvent( bool flag ) {
			Debug.LogWarning( "BomAssetBundle.Initialize = false!" );
			BomGameEngine.GetCommonWork().SaveData.Clear();
			BomGameEngine.GetCommonWork().ServerData.Clear();
			GotoTitleSequence();
		}

		private string OnStageInitButtonUpdate2() {
			return "セーブデータ消去(IDのみ)";
		}

		private void OnStageInitButtonEvent2( bool flag ) {
			Debug.LogWarning( "BomAssetBundle.Initialize = false!" );
			BomGameEngine.GetCommonWork().SaveData.Reset( false );
			BomGameEngine.GetCommonWork().SaveData.ClearAuth();
			BomGameEngine.GetCommonWork().ServerData.userAuthData.Clear();
			GotoTitleSequence();
		}

		private string OnTutorialButtonUpdate() {
			return "チュートリアル復活";
		}

		private void OnTutorialButtonEvent( bool flag ) {
			SetCaption( "アプリを再起動して下さい!" );
			BomGameEngine.GetCommonWork().SaveData.Reset( false );
			BomGameEngine.GetCommonWork().SaveData.Save();
			GotoTitleSequence();
		}

		private void GotoTitleSequence() {
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
			BomGameEngine.GetInstance().GetSequenceManager().Change( new LogoSequence() );
			BomGameEngine.GetInstance().GetUIController().DisableBg();
			BomGameEngine.GetInstance().GetUIController().DisableUserStatus();
		}

		//
		//	GA
		//
		private void AddGADebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "Google Analytics"; }, UpdateFolder );
			
			folder.AddEvent( OnSendingButtonUpdate, (f) => {
			});
		}

		private string OnSendingButtonUpdate() {
			bool flag = BomGameEngine.GetInstance().GetGAManager().GetSending();
			return "Sending : " + flag;
		}

		//
		//	ニコニコ
		//
		private void AddNicoDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ニコニコ"; }, UpdateFolder );
			
			folder.AddEvent( OnIsPublishingButtonUpdate, (f) => {
			});
			folder.AddEvent( OnIsPausedButtonUpdate, OnIsPausedButtonEvent );
			folder.AddEvent( OnEnableButtonUpdate, OnEnableButtonEvent );
			folder.AddEvent( OnOpenPortalButtonUpdate, OnOpenPortalButtonEvent );
			folder.AddEvent( OnPauseButtonUpdate, OnPauseButtonEvent );
			folder.AddEvent( OnResumeButtonUpdate, OnResumeButtonEvent );
			folder.AddEvent( () => { return "kdeロゴ"; }, (f) => {
				NicoManager.ShowCopyRight();
			});
		}

		private string OnIsPublishingButtonUpdate() {
			bool flag = BomGameEngine.GetInstance().GetNicoManger().IsPublishing();
			return "Publishing : " + flag;
		}

		private string OnIsPausedButtonUpdate() {
			bool flag = BomGameEngine.GetInstance().GetNicoManger().IsPaused();
			return "IsPaused : " + flag;
		}

		private void OnIsPausedButtonEvent( bool flag ) {
			BomGameEngine.GetInstance().GetNicoManger().SetPause( !BomGameEngine.GetInstance().GetNicoManger().IsPaused() );
		}

		private string OnEnableButtonUpdate() {
			return "表示 : " + NicoManager.IsEnable();
		}

		private void OnEnableButtonEvent( bool flag ) {
			NicoManager.Enable = !NicoManager.Enable;
			OnUpdateSceneUI();
		}

		private string OnOpenPortalButtonUpdate() {
			return "ニコニコボタン";
		}

		private void OnOpenPortalButtonEvent( bool flag ) {
			BomGameEngine.GetInstance().GetNicoManger().OpenPortal();
		}

		private string OnPauseButtonUpdate() {
			return "ポーズ";
		}

		private void OnPauseButtonEvent( bool flag ) {
			BomGameEngine.GetInstance().GetNicoManger().SetPause( true );
			OnUpdateSceneUI();
		}

		private string OnResumeButtonUpdate() {
			return "復帰";
		}

		private void OnResumeButtonEvent( bool flag ) {
			BomGameEngine.GetInstance().GetNicoManger().SetPause( false );
			OnUpdateSceneUI();
		}

		//
		//	OS機能
		//
		private void AddOSDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "OS機能"; }, UpdateFolder );

#if UNITY_ANDROID
			folder.AddEvent( () => { return "ストレージ:" + NativeUtils.GetStorageAvailableSize(); }, (f) => {});
#endif

			folder.AddEvent( () => { return "webview test"; }, (f) => {
				GotoBack();
				var info = new WebViewSequence.ParamsInfo();
				info.initURL = BomType.WEB_API.WEBVIEW_DEBUG;
				BomGameEngine.GetInstance().GetSequenceManager().Add( new WebViewSequence( info ) );
			});

			folder.AddEvent( OnVibrateButtonUpdate, OnVibrateButtonEvent );
			folder.AddEvent( OnToastButtonUpdate, OnToastButtonEvent );
			folder.AddEvent( OnGameServiceButtonUpdate, OnGameServiceButtonEvent );
			folder.AddEvent( () => { return "reset"; }, (flag) => {
				BomSocial.Reset( (success) => {
					SetCaption( success ? "成功！" : "失敗..." );
				});	
			} );
			folder.AddEvent( OnLogoutButtonUpdate, OnLogoutButtonEvent );
			folder.AddEvent( OnShowAchievementsButtonUpdate, OnShowAchievementsButtonEvent );
			folder.AddEvent( OnAchievement1ButtonUpdate, OnAchievement1ButtonEvent );
			folder.AddEvent( OnAchievement2ButtonUpdate, OnAchievement2ButtonEvent );
			folder.AddEvent( OnAchievement3ButtonUpdate, OnAchievement3ButtonEvent );
			folder.AddEvent( OnAchievement4ButtonUpdate, OnAchievement4ButtonEvent );
			folder.AddEvent( OnAchievement5ButtonUpdate, OnAchievement5ButtonEvent );
		}

		private string OnVibrateButtonUpdate() {
			return "振動(50ms)";
		}

		private void OnVibrateButtonEvent( bool flag ) {
			GetUtility.Vibrate( 50, false );
		}

		private string OnToastButtonUpdate() {
			return "ショートメッセージ";
		}

		private void OnToastButtonEvent( bool flag ) {
#if UNITY_ANDROID
			NativeUtils.Toast( "test message", true );
#endif
		}

		private string OnGameServiceButtonUpdate() {
			return "Game Serviceログイン";
		}

		private void OnGameServiceButtonEvent( bool flag ) {
			SetCaption( "ログイン中..." );
			BomSocial.Login( (success) => {
				if( success ) {
					SetCaption( "ログイン成功！" );
				}
				else {
					SetCaption( "ログイン失敗..." );
				}
			});
		}
		
		private string OnLogoutButtonUpdate() {
			return "ログアウト";
		}

		private void OnLogoutButtonEvent( bool flag ) {
			BomSocial.Logout();
		}
		
		private string OnShowAchievementsButtonUpdate() {
			return "アチーブメントリスト表示";
		}

		private void OnShowAchievementsButtonEvent( bool flag ) {
			BomSocial.ShowAchievementsUI( null );
		}
		
		private string OnAchievement1ButtonUpdate() {
			return "初めてのボンバーマン 開放";
		}

		private void OnAchievement1ButtonEvent( bool flag ) {
			BomSocial.Unlocking( "YOUR_ACHIEVEMENT_ID_1", (success) => {
				if( success ) {
					SetCaption( "初めてのボンバーマン 開放！" );
				}
				else {
					SetCaption( "初めてのボンバーマン 開放失敗..." );
				}
			});
		}
		
		private string OnAchievement2ButtonUpdate() {
			return "ルーキー 開放";
		}

		private void OnAchievement2ButtonEvent( bool flag ) {
			BomSocial.Unlocking( "YOUR_ACHIEVEMENT_ID_2", (success) => {
				if( success ) {
					SetCaption( "ルーキー 開放！" );
				}
				else {
					SetCaption( "ルーキー 開放失敗..." );
				}
			});
		}
		
		private string OnAchievement3ButtonUpdate() {
			return "オンラインバトルデビュー 開放";
		}

		private void OnAchievement3ButtonEvent( bool flag ) {
			BomSocial.Unlocking( "YOUR_ACHIEVEMENT_ID_3", (success) => {
				if( success ) {
					SetCaption( "オンラインバトルデビュー 開放！" );
				}
				else {
					SetCaption( "オンラインバトルデビュー 開放失敗..." );
				}
			});
		}
		
		private string OnAchievement4ButtonUpdate() {
			return "オフレンドバトルデビュー 開放";
		}

		private void OnAchievement4ButtonEvent( bool flag ) {
			BomSocial.Unlocking( "YOUR_ACHIEVEMENT_ID_4", (success) => {
				if( success ) {
					SetCaption( "フレンドバトルデビュー 開放！" );
				}
				else {
					SetCaption( "フレンドバトルデビュー 開放失敗..." );
				}
			});
		}
		
		private string OnAchievement5ButtonUpdate() {
			return "ルームオーナー 開放";
		}

		private void OnAchievement5ButtonEvent( bool flag ) {
			BomSocial.Unlocking( "YOUR_ACHIEVEMENT_ID_5", (success) => {
				if( success ) {
					SetCaption( "ルームオーナー 開放！" );
				}
				else {
					SetCaption( "ルームオーナー 開放失敗..." );
				}
			});
		}

		/// <summary>
		/// アンケートデバッグ関係
		/// </summary>
		private void AddQuestionnaireDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "アンケート"; }, UpdateFolder );
			folder.AddEvent( OnQuestionnaireServerValue1ButtonUpdate, OnQuestionnaireServerButtonEvent );
			folder.AddEvent( OnQuestionnaireServerValue23ButtonUpdate, OnQuestionnaireServerButtonEvent );
			folder.AddEvent( OnQuestionnaireFinishedButtonUpdate, OnQuestionnaireFinishedButtonEvent );
			folder.AddEvent( OnQuestionnaireLosesButtonUpdate, OnQuestionnaireLosesButtonEvent );
			folder.AddEvent( OnQuestionnaireWinsButtonUpdate, OnQuestionnaireWinsButtonEvent );
		}

		private string OnQuestionnaireServerValue1ButtonUpdate() {
			var server = BomGameEngine.GetCommonWork().ServerData;
			var campaignData = server.campaignData.GetRunningCampaign( 903 );
			string value = "なし";
			if( campaignData != null && 0 < campaignData.Count ) {
				value = campaignData[0].value1;
			}
			return "オンライン バトル\n" + "アンケート" + " 勝数(変更不可):" + value;
		}

		private string OnQuestionnaireServerValue23ButtonUpdate() {
			var server = BomGameEngine.GetCommonWork().ServerData;
			var campaignData = server.campaignData.GetRunningCampaign( 903 );
			string value2 = "なし";
			string value3 = "なし";
			if( campaignData != null && 0 < campaignData.Count ) {
				value2 = campaignData[0].value2;
				value3 = campaignData[0].value3;
			}
			return "シングル バトル\n" + "アンケート" + " ステージ/敗数(変更不可):" + value2 + "/" + value3;
		}

		private void OnQuestionnaireServerButtonEvent( bool flag ) {
			
		}

		private string OnQuestionnaireFinishedButtonUpdate() {
			var work = BomGameEngine.GetCommonWork();
			var save = work.SaveData;
			string text = "アンケート終了フラグ:";
			if( save == null ) {
				return text + "null";
			}
			return text + save.bQuestionnaire;
		}

		private void OnQuestionnaireFinishedButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			var save = work.SaveData;
			if( save != null ) {
				save.bQuestionnaire = !save.bQuestionnaire;
				save.Save();
				OnUpdateSceneUI();
			}
		}

		private string OnQuestionnaireLosesButtonUpdate() {
			var work = BomGameEngine.GetCommonWork();
			string text = "シングル バトル\n現在の敗数(変更不可):";
			int n = work.PlayData.nrLoses;
			return text + n;
		}

		private void OnQuestionnaireLosesButtonEvent( bool flag ) {
			
		}

		private string OnQuestionnaireWinsButtonUpdate() {
			var work = BomGameEngine.GetCommonWork();
			var save = work.SaveData;
			string text = "オンライン バトル\n現在の勝数(0-30):";
			if( save == null ) {
				return text + "null";
			}
			return text + save.nrOnlineWins;
		}

		private void OnQuestionnaireWinsButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			var save = work.SaveData;
			if( save != null ) {
				save.nrOnlineWins++;
				save.nrOnlineWins %= 31;
				save.Save();
				OnUpdateSceneUI();
			}
		}

		//
		//	シーン
		//
		private void AddSequenceDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "シーン遷移"; }, UpdateFolder );

			folder.AddEvent( () => { return "タイトルに戻る"; }, (f) => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
				BomGameEngine.GetInstance().GetSequenceManager().Change( new TitleSequence() );
			} );
			folder.AddEvent( () => { return "ボンバーニュースを開く"; }, (f) => {
				BomGameEngine.GetInstance().GetSequenceManager().Add( new BomberNewsSequence() );
			} );
		}

		//
		//	サーバーデータ
		//
		private void AddServerDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "パラメータ"; }, UpdateFolder );

			AddSaveDataDebug( folder );
			AddCoinDebug( folder );
			AddRereMedalDebug( folder );
			AddHeartDebug( folder );
			AddStarDebug( folder );
			AddRankDebug( folder );
			AddTicketDebug( folder );
			AddAvaterItemDebug( folder );
			AddDIADebug( folder );

			folder.AddEvent( OnGetAllPresentButtonUpdate, OnGetAllGiftButtonEvent );
			folder.AddEvent( OnFillHeartButtonUpdate, OnFillHeartButtonEvent );
			folder.AddEvent( OnAvatarGetAllButtonUpdate, OnAvatarGetAllButtonEvent );
		}

		private string OnGetAllPresentButtonUpdate() {
			return "プレゼントを全て貰う";
		}

		private void OnGetAllGiftButtonEvent( bool flag ) {
			RequestGiftAcceptAll();
			OnUpdateSceneUI();
		}

		private string OnFillHeartButtonUpdate() {
			return "ハート全回復 (要ダイヤ1)";
		}

		private void OnFillHeartButtonEvent( bool flag ) {
			RequestFillHeart();
			OnUpdateSceneUI();
		}

		private string OnAvatarGetAllButtonUpdate() {
			return "ボンキャラ全解放";
		}

		private void OnAvatarGetAllButtonEvent( bool flag ) {
			RequestAvatarGetAll();
			OnUpdateSceneUI();
		}

		private void RequestGiftAcceptAll() {
			SetCaption( "ギフトを受け取っています..." );
			SetBusy( true );
			BomWebApi.Request( "gift.Accept", OnRequestEnd, "gift_id", 0 );
		}

		private void RequestFillHeart() {
			SetCaption( "ハートを全回復しています..." );
			SetBusy( true );
			BomWebApi.Request( "profile.FillHeart", OnRequestEnd );
		}

		private void RequestAvatarGetAll() {
			SetCaption( "アバタ全取得中..." );
			SetBusy( true );
			BomWebApi.Request( "debug.avatar.GetAll", OnRequestEnd );
		}

		//
		//	ステージ
		//
		private int m_stage = 10;
		private void AddStageDebug( DebugColumnData parent ) {
			var profileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			m_stage = Mathf.Max( profileData.lastUnlockedStage + 1, 10 );
			
			var folder = parent.AddFolder( () => { return "ステージ"; }, UpdateFolder );

			folder.AddEvent( OnStageOpenButtonUpdate, OnStageOpenButtonEvent );
			folder.AddEvent( OnStageAddButtonUpdate, OnStageAddButtonEvent );
			folder.AddEvent( OnStageSubButtonUpdate, OnStageSubButtonEvent );
			folder.AddEvent( OnStageAdd10ButtonUpdate, OnStageAdd10ButtonEvent );
			folder.AddEvent( OnStageSub10ButtonUpdate, OnStageSub10ButtonEvent );
			folder.AddEvent( OnStageAdd100ButtonUpdate, OnStageAdd100ButtonEvent );
			folder.AddEvent( OnStageSub100ButtonUpdate, OnStageSub100ButtonEvent );
		}

		private string OnStageOpenButtonUpdate() {
			return string.Format( "ステージ {0} まで開放", m_stage );
		}

		private void OnStageOpenButtonEvent( bool flag ) {
			RequestDebugStageUnlock( m_stage );
			OnUpdateSceneUI();
		}

		private string OnStageAddButtonUpdate() {
			return string.Format( "+ ステージ", m_stage );
		}

		private void OnStageAddButtonEvent( bool flag ) {
			m_stage++;
			OnUpdateSceneUI();
		}

		private string OnStageSubButtonUpdate() {
			return string.Format( "- ステージ", m_stage );
		}

		private void OnStageSubButtonEvent( bool flag ) {
			m_stage--;
			OnUpdateSceneUI();
		}

		private string OnStageAdd10ButtonUpdate() {
			return string.Format( "+10 ステージ", m_stage );
		}

		private void OnStageAdd10ButtonEvent( bool flag ) {
			m_stage = Mathf.Max( m_stage + 10, 1 );
			OnUpdateSceneUI();
		}

		private string OnStageSub10ButtonUpdate() {
			return string.Format( "-10 ステージ", m_stage );
		}

		private void OnStageSub10ButtonEvent( bool flag ) {
			m_stage = Mathf.Max( m_stage - 10, 0 );
			OnUpdateSceneUI();
		}

		private string OnStageAdd100ButtonUpdate() {
			return string.Format( "+100 ステージ", m_stage );
		}

		private void OnStageAdd100ButtonEvent( bool flag ) {
			m_stage = Mathf.Max( m_stage + 100, 1 );
			OnUpdateSceneUI();
		}

		private string OnStageSub100ButtonUpdate() {
			return string.Format( "-100 ステージ", m_stage );
		}

		private void OnStageSub100ButtonEvent( bool flag ) {
			m_stage = Mathf.Max( m_stage - 100, 0 );
			OnUpdateSceneUI();
		}

		private void RequestDebugStageUnlock( int stage ) {
			SetCaption( "ステージを開放しています (" + stage + ") ..." );
			SetBusy( true );
			BomWebApi.Request( "debug.stage.Unlock", OnRequestEnd, "stage", stage );
		}

		//
		//	Tips
		//
		private void AddTipsDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "Tips"; }, UpdateFolder );

			folder.AddEvent( OnCloseTipsButtonUpdate, OnCloseTipsButtonEvent );
			folder.AddEvent( OnNextTipsButtonUpdate, OnNextTipsButtonEvent );
			folder.AddEvent( OnOpenTipsButtonUpdate, OnOpenTipsButtonEvent );
		}

		private string OnNextTipsButtonUpdate() {
			return "次の Tips を表示する";
		}

		private void OnNextTipsButtonEvent( bool flag ) {
			m_uiController.NextTips();
		}

		private string OnOpenTipsButtonUpdate() {
			return "Tips を開く";
		}

		private void OnOpenTipsButtonEvent( bool flag ) {
			m_uiController.LoadTips( 10 );
			m_uiController.OpenTips( -1 );
		}

		private string OnCloseTipsButtonUpdate() {
			return "Tips を閉じる";
		}

		private void OnCloseTipsButtonEvent( bool flag ) {
			m_uiController.CloseTips();
		}

		//
		//	ボンキャラ
		//
		public const int avatarMax = 36;

		public int avatarId;
		private void AddAvaterItemDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "アバター"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "配布アバタ: " + GetAvatarName( avatarId ) + " (" + avatarId + ")" ;
			}, (flag) => {
				avatarId = ( avatarId + 1 ) % avatarMax;
				OnUpdateSceneUI();
			} );
			folder.AddEvent( () => {
				return "配布";
			}, (flag) => {
				// アバタプレゼント
				RequestAvaterGiftItem( avatarId, 1 );
			} );
			folder.AddEvent( () => {
				return "全アバタ配布";
			}, (flag) => {
				// アバタプレゼント
				RequestAvaterGiftItem( 10 );
			} );
		}

		private void RequestAvaterGiftItem( int id, int num ) {
			SetCaption( "アバターを<color=red>プレゼントボックスに</color>入れています...");
			SetBusy( true );
			
			BomWebApi.Request( "debug.gift.Distribute", (BomWebApiError err) => {
				if( err != null ) {
					OnRequestEnd( err );
					return;
				}
				OnRequestEnd( null );
			}, "detail_id", id, "item_id", (int)BomType.GIFT.ItemID.AVATAR, "quantity", num );
		}

		private void RequestAvaterGiftItem( int num ) {
			SetCaption( "アバターを<color=red>プレゼントボックスに</color>入れています...");
			SetBusy( true );
			RequestAvaterGiftItemRecursive( avatarMax );
		}

		private void RequestAvaterGiftItemRecursive( int num ) {
			if( num <2 ) {
				OnRequestEnd( null );
				return;
			}
			BomWebApi.Request( "debug.gift.Distribute", (BomWebApiError err) => {
				if( err != null ) {
					OnRequestEnd( err );
					return;
				}
				
				RequestAvaterGiftItemRecursive( num - 1 );
			}, "detail_id", num, "item_id", (int)BomType.GIFT.ItemID.AVATAR, "quantity", 1 );
		}

		private string GetAvatarName( int id ) {
			var profile = BomGameEngine.GetCommonWork().ServerData.userAvatarData;
			if( profile.avatarList.ContainsKey( id ) ) {
				return profile.avatarList[id].name;
			}
			return "不明";
		}

		//
		//	バトルポイント
		//
		private void AddBattlePointDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "バトル ポイント"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "バトル ポイント : " + 0;
			}, (flag) => {});
			folder.AddEvent( () => { return "-1"; }, (flag) => { RequestAddBattlePoint( -1 ); } );
			folder.AddEvent( () => { return "-10"; }, (flag) => { RequestAddBattlePoint( -10 ); } );
			folder.AddEvent( () => { return "-100"; }, (flag) => { RequestAddBattlePoint( -100 ); } );
			folder.AddEvent( () => { return "-1000"; }, (flag) => { RequestAddBattlePoint( -1000 ); } );
			folder.AddEvent( () => { return "+1"; }, (flag) => { RequestAddBattlePoint( 1 ); } );
			folder.AddEvent( () => { return "+10"; }, (flag) => { RequestAddBattlePoint( 10 ); } );
			folder.AddEvent( () => { return "+100"; }, (flag) => { RequestAddBattlePoint( 100 ); } );
			folder.AddEvent( () => { return "+1000"; }, (flag) => { RequestAddBattlePoint( 1000 ); } );
		}

		private void RequestAddBattlePoint( int n ) {
			SetCaption( "バトル ポイントを加算しています..." );
		}

		//
		//	コイン
		//
		private void AddCoinDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "コイン"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "-10000コイン";
			}, (flag) => { RequestCoin( -10000 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "-1000コイン";
			}, (flag) => { RequestCoin( -1000 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "-100コイン";
			}, (flag) => { RequestCoin( -100 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "-10コイン";
			}, (flag) => { RequestCoin( -10 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return " 0コイン";
			}, (flag) => { RequestCoin( 0 ); } );
			folder.AddEvent( () => {
				return "+10コイン";
			}, (flag) => { RequestCoin( 10 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "+100コイン";
			}, (flag) => { RequestCoin( 100 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "+1000コイン";
			}, (flag) => { RequestCoin( 1000 + BomUIComponent.GetCoinNum() ); } );
			folder.AddEvent( () => {
				return "+10000コイン";
			}, (flag) => { RequestCoin( 10000 + BomUIComponent.GetCoinNum() ); } );

			folder.AddEvent( OnFillHeartButtonUpdate, OnFillHeartButtonEvent );
			folder.AddEvent( OnAvatarGetAllButtonUpdate, OnAvatarGetAllButtonEvent );
		}

		private void RequestCoin( int coin ) {
			SetCaption( "コインを受け取っています..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetCoin", OnRequestEnd, "value", coin );
		}

		//
		//	ダイア
		//
		private void AddDIADebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ダイア"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "ダイア : " + BomGameEngine.GetCommonWork().ServerData.userProfileData.diamond;
			}, (flag) => {});
			folder.AddEvent( () => { return "-1"; }, (flag) => { RequestUseDia( 1 ); } );
			folder.AddEvent( () => { return "-10"; }, (flag) => { RequestUseDia( 10 ); } );
			folder.AddEvent( () => { return "-100"; }, (flag) => { RequestUseDia( 100 ); } );
			folder.AddEvent( () => { return "-1000"; }, (flag) => { RequestUseDia( 1000 ); } );
			
			folder.AddEvent( () => { return "+1(有償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_COMP, 1 ); } );
			folder.AddEvent( () => { return "+10(有償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_COMP, 10 ); } );
			folder.AddEvent( () => { return "+100(有償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_COMP, 100 ); } );
			folder.AddEvent( () => { return "+1000(有償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_COMP, 1000 ); } );
			
			folder.AddEvent( () => { return "+1(無償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_FREE, 1 ); } );
			folder.AddEvent( () => { return "+10(無償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_FREE, 10 ); } );
			folder.AddEvent( () => { return "+100(無償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_FREE, 100 ); } );
			folder.AddEvent( () => { return "+1000(無償)"; }, (flag) => { RequestGiftItem( BomType.GIFT.ItemID.DIA_FREE, 1000 ); } );
		}

		private void RequestUseDia( int num ) {
			SetCaption( "ダイアを消費しています..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.ConsumeDiamond", OnRequestEnd, "value", num );
		}

		private void RequestGiftItem( BomType.GIFT.ItemID itemID, int num ) {
			SetCaption( "ダイアを<color=red>プレゼントボックスに</color>入れています...");
			SetBusy( true );
			BomWebApi.Request( "debug.gift.Distribute", OnRequestEnd, "detail_id", 0, "item_id", (int)itemID, "quantity", num );
		}

		//
		//	ランク
		//
		private void AddRankDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ランク"; }, UpdateFolder );
			folder.AddEvent( () => {
				UserProfileData profile = BomGameEngine.GetCommonWork().ServerData.userProfileData;
				int Rank = profile.rank;
				return "現在：" + Rank;
			}, (flag) => {
			});
			folder.AddEvent( () => { return "+1ランク"; }, (flag) => { RequestAddRank( 1 ); } );
			folder.AddEvent( () => { return "-1ランク"; }, (flag) => { RequestAddRank( -1 ); } );
			folder.AddEvent( () => { return "+5ランク"; }, (flag) => { RequestAddRank( 5 ); } );
			folder.AddEvent( () => { return "-5ランク"; }, (flag) => { RequestAddRank( -5 ); } );
			folder.AddEvent( () => { return "+10ランク"; }, (flag) => { RequestAddRank( 10 ); } );
			folder.AddEvent( () => { return "-10ランク"; }, (flag) => { RequestAddRank( -10 ); } );
			folder.AddEvent( () => { return "+50ランク"; }, (flag) => { RequestAddRank( 50 ); } );
			folder.AddEvent( () => { return "-50ランク"; }, (flag) => { RequestAddRank( -50 ); } );
			folder.AddEvent( () => { return "+100ランク"; }, (flag) => { RequestAddRank( 100 ); } );
			folder.AddEvent( () => { return "-100ランク"; }, (flag) => { RequestAddRank( -100 ); } );
			folder.AddEvent( () => { return "+500ランク"; }, (flag) => { RequestAddRank( 500 ); } );
			folder.AddEvent( () => { return "-500ランク"; }, (flag) => { RequestAddRank( -500 ); } );
		}

		private void RequestAddRank( int AddRank ) {
			UserProfileData profile = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			int Rank = profile.rank;
			SetCaption("ランクを設定してます...");
			SetBusy(true);
			BomWebApi.Request("debug.profile.SetPlayerRank", OnRequestEnd, "new_rank", AddRank + Rank);
		}

		//
		//	レアメダル
		//
		private void AddRereMedalDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "メダル " + BomUIComponent.GetRareMedalNum(); }, UpdateFolder );
			folder.AddEvent( () => {
				return " 0メダル";
			}, (flag) => { RequestRareMedal( 0 ); } );
			folder.AddEvent( () => {
				return "+1メダル";
			}, (flag) => { RequestRareMedal( 1+BomUIComponent.GetRareMedalNum() ); } );
			folder.AddEvent( () => {
				return "+10メダル";
			}, (flag) => { RequestRareMedal( 10+BomUIComponent.GetRareMedalNum() ); } );
			folder.AddEvent( () => {
				return "+100メダル";
			}, (flag) => { RequestRareMedal( 100+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "+1000メダル";
			}, (flag) => { RequestRareMedal( 1000+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "+10000メダル";
			}, (flag) => { RequestRareMedal( 10000+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "-1メダル";
			}, (flag) => { RequestRareMedal( -1+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "-10メダル";
			}, (flag) => { RequestRareMedal( -10+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "-100メダル";
			}, (flag) => { RequestRareMedal( -100+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "-1000メダル";
			}, (flag) => { RequestRareMedal( -1000+BomUIComponent.GetRareMedalNum()  ); } );
			folder.AddEvent( () => {
				return "-10000メダル";
			}, (flag) => { RequestRareMedal( -10000+BomUIComponent.GetRareMedalNum()  ); } );
		}

		private void RequestRareMedal( int medal ) {
			SetCaption( "レアメダルを受け取っています..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetRareMedal", OnRequestEnd, "value", medal );
		}

		//
		//	セーブデータ関係
		//
		private void AddSaveDataDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "セーブデータ"; }, UpdateFolder );			
			var save = BomGameEngine.GetCommonWork().SaveData;
			
			folder.AddLabel( "--- 全体 ---" );
			folder.AddCheck( () => { return "コナミロゴを一度見たか"; }, (flag) => {
				save.garvetraLogo = flag;
				save.Save();
			}, save.garvetraLogo );
			folder.AddCheck( () => { return "初回の利用規約"; }, (flag) => {
				save.agreement = flag;
				save.Save();
			}, save.agreement );
			folder.AddCheck( () => { return "初回の持ち方が表示済"; }, (flag) => {
				save.handTutorial = flag;
				save.Save();
			}, save.handTutorial );
			folder.AddCheck( () => { return "初回のアプリ説明"; }, (flag) => {
				save.appTutorial = flag;
				save.Save();
			}, save.appTutorial );
			folder.AddCheck( () => { return "ホームTutorial済"; }, (flag) => {
				save.homeTutorial = flag;
				save.Save();
			}, save.homeTutorial );
			folder.AddCheck( () => { return "シングルTutorial済"; }, (flag) => {
				save.singleTutorial = flag;
				save.Save();
			}, save.singleTutorial );
			folder.AddCheck( () => { return "フレンド初親Tutorial"; }, (flag) => {
				save.friendTutorial = flag;
				save.Save();
			}, save.friendTutorial );
			folder.AddCheck( () => { return "オンラインTutorial"; }, (flag) => {
				save.onlineTutorial = flag;
				save.Save();
			}, save.onlineTutorial );
			folder.AddCheck( () => { return "オンライン注意点表示済"; }, (flag) => {
				save.netGameNotice = flag;
				save.Save();
			}, save.netGameNotice );
			folder.AddCheck( () => { return "ステージ100演出済"; }, (flag) => {
				save.stage100Clear = flag;
				save.Save();
			}, save.stage100Clear );
			folder.AddCheck( () => { return "ステージ200演出済"; }, (flag) => {
				save.stage200Clear = flag;
				save.Save();
			}, save.stage200Clear );
			folder.AddCheck( () => { return "レビュー済かどうか"; }, (flag) => {
				save.review = flag;
				save.Save();
			}, save.review );
			folder.AddCheck( () => { return "OSログイン済"; }, (flag) => {
				save.pfLogined = flag;
				save.Save();
			}, save.pfLogined );
			folder.AddCheck( () => { return "画面外へ入力を入れた時の警告メッセージを出したか"; }, (flag) => {
				save.inputWarningMessage = flag;
				save.Save();
			}, save.inputWarningMessage );
			folder.AddCheck( () => { return "アンケートした"; }, (flag) => {
				save.bQuestionnaire = flag;
				save.Save();
			}, save.bQuestionnaire );
			folder.AddCheck( () => { return "引継ぎ案内を表示した"; }, (flag) => {
				save.bTransitNotice = flag;
				save.Save();
			}, save.bTransitNotice );
			folder.AddCheck( () => { return "動画広告チュートリアル"; }, (flag) => {
				save.videoadsTutorial = flag;
				save.Save();
			}, save.videoadsTutorial );
			folder.AddCheck( () => { return "リワードを受け取り済"; }, (flag) => {
				save.gotReward = flag;
				save.Save();
			}, save.gotReward );
			folder.AddCheck( () => { return "ステージ2チュートリアル"; }, (flag) => {
				save.nextBattleTutorial = flag;
				save.Save();
			}, save.nextBattleTutorial );
			folder.AddCheck( () => { return "ステージ4チュートリアル"; }, (flag) => {
				save.bomCharaGetTutorial = flag;
				save.Save();
			}, save.bomCharaGetTutorial );

			folder.AddLabel( "--- アイテム ---" );
			folder.AddCheck( () => { return "大当たり利用"; }, (flag) => {
				save.useSlot = flag;
				save.Save();
			}, save.useSlot );
			folder.AddCheck( () => { return "ここにアイテム利用"; }, (flag) => {
				save.useGlass = flag;
				save.Save();
			}, save.useGlass );
			folder.AddCheck( () => { return "近くにバリア利用"; }, (flag) => {
				save.useSuit = flag;
				save.Save();
			}, save.useSuit );
			folder.AddCheck( () => { return "爆炎ガイド強制利用"; }, (flag) => {
				save.enableFireRadar = flag;
				save.Save();
			}, save.enableFireRadar );
			folder.AddCheck( () => { return "近くにバリア強制利用"; }, (flag) => {
				save.enableBarrierSearch = flag;
				save.Save();
			}, save.enableBarrierSearch );
			folder.AddCheck( () => { return "ここにアイテム強制利用"; }, (flag) => {
				save.enableItemSearch = flag;
				save.Save();
			}, save.enableItemSearch );
			folder.AddCheck( () => { return "大当たり強制利用"; }, (flag) => {
				save.enableSlotOn = flag;
				save.Save();
			}, save.enableSlotOn );

			folder.AddLabel( "--- リセット ---" );
			folder.AddEvent( () => { return "ボンバーニュース"; }, (flag) => {
				save.bomberNewVersion = 0;
				save.Save();
			} );
		}

		//
		//	スター
		//
		private void AddStarDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "スター"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "現在：" + BomUIComponent.GetAllStarNum() + "スター";
			}, (flag) => {
			});
			folder.AddEvent( () => { return "+1スター"; }, (flag) => { RequestStar( 1+BomUIComponent.GetAllStarNum() ); } );
			folder.AddEvent( () => { return "+5スター"; }, (flag) => { RequestStar( 5+BomUIComponent.GetAllStarNum() ); } );
			folder.AddEvent( () => { return "+10スター"; }, (flag) => { RequestStar( 10+BomUIComponent.GetAllStarNum() ); } );
			folder.AddEvent( () => { return "+100スター"; }, (flag) => { RequestStar( 100+BomUIComponent.GetAllStarNum()  ); } );
		}

		private void RequestStar( int coin ) {
			SetCaption( "スターを受け取っています..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetStar", OnRequestEnd, "value", coin );
		}

		//
		//	チケット
		//
		private void AddTicketDebug( DebugColumnData parent ) {			
			var folder = parent.AddFolder( () => { return "チケット"; }, UpdateFolder );
			
			folder.AddEvent( () => {
				return "オンラインバトルチケット : " + BomGameEngine.GetCommonWork().ServerData.userProfileData.battleTicket;
			}, (flag) => {
			});
			folder.AddEvent( () => { return "0枚"; }, (flag) => { RequestBattleTicket( 0 ); } );
			folder.AddEvent( () => { return "10枚"; }, (flag) => { RequestBattleTicket( 10 ); } );
			folder.AddEvent( () => { return "99枚"; }, (flag) => { RequestBattleTicket( 99 ); } );
			
			folder.AddEvent( () => { return ""; }, (flag) => {
			});
			folder.AddEvent( () => {
				return "フレンドバトルチケット : " + BomGameEngine.GetCommonWork().ServerData.userProfileData.friendTicket;
			}, (flag) => {
			});
			folder.AddEvent( () => { return "0枚"; }, (flag) => { RequestFRIENDTicket( 0 ); } );
			folder.AddEvent( () => { return "10枚"; }, (flag) => { RequestFRIENDTicket( 10 ); } );
			folder.AddEvent( () => { return "99枚"; }, (flag) => { RequestFRIENDTicket( 99 ); } );
		}

		private void RequestBattleTicket( int num ) {
			SetCaption( "バトルチケットを設定してます..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetBattleTicket", OnRequestEnd, "value", num );
		}

		private void RequestFRIENDTicket( int num ) {
			SetCaption( "フレンドチケットを設定してます..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetFriendTicket", OnRequestEnd, "value", num );
		}

		//
		//	ハート
		//
		private void AddHeartDebug( DebugColumnData parent ) {
			var folder = parent.AddFolder( () => { return "ハート"; }, UpdateFolder );
			folder.AddEvent( () => {
				return "5ハート";
			}, (flag) => { RequestHeart( 5 ); } );
			folder.AddEvent( () => {
				return "4ハート";
			}, (flag) => { RequestHeart( 4 ); } );
			folder.AddEvent( () => {
				return "3ハート";
			}, (flag) => { RequestHeart( 3 ); } );
			folder.AddEvent( () => {
				return "2ハート";
			}, (flag) => { RequestHeart( 2 ); } );
			folder.AddEvent( () => {
				return "1ハート";
			}, (flag) => { RequestHeart( 1 ); } );
			folder.AddEvent( () => {
				return "0ハート";
			}, (flag) => { RequestHeart( 0 ); } );
			folder.AddEvent( OnFillHeartButtonUpdate, OnFillHeartButtonEvent );
			folder.AddEvent( OnAvatarGetAllButtonUpdate, OnAvatarGetAllButtonEvent );
		}

		private void RequestHeart( int Heart ) {
			SetCaption( "ハートを設定しています..." );
			SetBusy( true );
			BomWebApi.Request( "debug.profile.SetHeart", OnRequestEnd, "value", Heart );
		}




		//
		//	スタート時
		//
		public override void OnInitialize( LORBERIA.Sequence tPreSeq ) {
			base.OnInitialize( tPreSeq );

			var engine = BomGameEngine.GetInstance();
			m_uiController = engine.GetUIController();

			m_debugMenuUI = InstantiateBootUI( "UI.DebugMenu2" );

			m_debugCaption = m_debugMenuUI.GetUIComponent( "Caption" );
			m_buttonBack = m_debugMenuUI.GetUIComponent( "button.Back" );
			m_content = m_debugMenuUI.GetUIComponent( "UI.Content" );
			m_ad = m_debugMenuUI.GetUIComponent( "UI.AD" );
			
			m_buttonBack.AddDecideEventListener( OnButtonBack, 0f, 0.1f, null );
			m_debugMenuUI.Appear();

			m_debugColumnInitList = DebugColumnData.CreateFolder( () => { return "root"; }, UpdateFolder );

			AddServerDebug( m_debugColumnInitList );
			AddStageDebug( m_debugColumnInitList );
			AddSequenceDebug( m_debugColumnInitList );
			AddADDebug( m_debugColumnInitList );
			AddGADebug( m_debugColumnInitList );
			AddNicoDebug( m_debugColumnInitList );
			AddTipsDebug( m_debugColumnInitList );
			AddOSDebug( m_debugColumnInitList );
			AddCharaDebug( m_debugColumnInitList );
			AddAssetBundleDebug( m_debugColumnInitList );
			AddDeleteDebug( m_debugColumnInitList );
			AddCtrlDebug( m_debugColumnInitList );
			AddQuestionnaireDebug( m_debugColumnInitList );

			m_debugColumnInitList.AddEvent( OnSoundTestButtonUpdate, OnSoundTestButtonEvent );
			m_debugColumnInitList.AddCheck( OnInvincibleButtonUpdate, OnInvincibleButtonEvent, BomGameEngine.GetCommonWork().DebugData.IsInvincible );
			
			UpdateFolder( m_debugColumnInitList ); 

			SetCaption( BomType.WEB_API.GetServerName() );
		}

		private enum TASK_TYPE : int {
			SYSTEM = 0,
			MAX_NUM
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void OnUpdate() {
			for (int i = 0, n = (int)TASK_TYPE.MAX_NUM; i < n; i++) {
				m_taskManager.Execute( (int)i, true );
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void OnTerminate() {
			base.OnTerminate();
			
			//
			//	UIの破棄
			//
			if( m_debugMenuUI != null ) {
				GameObject.Destroy( m_debugMenuUI.gameObject );	
			}
		}

		//
		//	フォルダ更新
		//
		private void UpdateFolder( DebugColumnData folderData ) {
			// 親のデータに遡って作る
			var lookForwardFolder = new List<DebugColumnData>();

			m_existColumList.Clear();

			for( DebugColumnData data = folderData; data != null; data = data._parent ) {
				lookForwardFolder.Add( data );
			}
			lookForwardFolder.Reverse();

			// 表示されているUIを一気に削除して、作り直す。
			// 非効率だけどしょうがない
			m_content.RemoveChildren();
			foreach( var folder in lookForwardFolder ) {

				// 内容表示用
				string colPath = BomType.ASSET_BUNDLES.BOOT.GetPrefabPath( "UI.Debug.LineColumn" );
				UICanvas colCanvas = m_uiController.Instantiate( colPath, m_content.gameObject ) as UICanvas;
				var contents = colCanvas.GetUIComponent( "UI.Content" );
				colCanvas.transform.localScale = Vector3.one;

				// 現在のフォルダの全ての子要素をUI化
				foreach( var data in folder._list ) {
					data.InstantiateData( contents );
					m_existColumList.Add( data );
				}
			}
			OnUpdateSceneUI();
		}

		/// <summary>
		/// 必要ならば派生させてください
		/// </summary>
		public override void OnUpdateSceneUI() {
			base.OnUpdateSceneUI();
			
			foreach( var data in m_existColumList ) {
				data.UpdateUI();
			}
		}

		//
		//	その他
		//
		private void SetCaption( string caption ) {
			m_debugCaption.SetText( caption );
		}

		private void SetBusy( bool isBusy ) {
			m_isBusy = isBusy;
		}

		private bool IsBusy() {
			return m_isBusy;
		}

		private void GotoBack() {
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt( this );
		}

		private string OnInvincibleButtonUpdate() {
			return "無敵モード";
		}

		private void OnInvincibleButtonEvent( bool flag ) {
			var work = BomGameEngine.GetCommonWork();
			// OFF <-> ONを切り替えて終了
			var data = work.DebugData;
			data.IsInvincible = flag;
			OnUpdateSceneUI();
		}

		private string OnSoundTestButtonUpdate() {
			return "サウンドテスト";
		}

		private void OnSoundTestButtonEvent( bool flag ) {
			BomGameEngine.GetInstance().GetSequenceManager().Add( new SoundTestSequence() );
		}

		private void OnButtonBack( UIEventData data ) {
			OnEscape();
		}
		
		public override void OnEscape() {
			if( m_uiController.IsLockedAll() == false ) {
				if( IsBusy() == false ) {
					GotoBack();
				}
				else {
					SetCaption( "処理中です!" );
				}
			}
		}

		/// <summary>
		/// リクエスト終了時の処理
		/// </summary>
		private void OnRequestEnd( BomWebApiError err ) {
			if( err != null ) {
				string message = err.Message;
				string dbgMessage = err.DebugMessage;
				if( !string.IsNullOrEmpty( dbgMessage ) ) {
					message = (string.IsNullOrEmpty( message ) ? dbgMessage : message + "(" + dbgMessage + ")" );
				}
				SetCaption( "失敗: " + message );
				SetBusy( false );
				OnUpdateSceneUI();
				return;
			}
			SetCaption( "成功!" );
			SetBusy( false );
			OnUpdateSceneUI();
		}

		//
		//	メンバー
		//
		private BomUIController m_uiController;
		private UICanvas m_debugMenuUI;
		private UIComponent m_content;
		private UIComponent m_debugCaption;
		private UIComponent m_buttonBack;
		private UIComponent m_ad;
		private bool m_isBusy;
		private List<DebugColumnData> m_existColumList = new List<DebugColumnData>();
		private TaskManager m_taskManager = new TaskManager( 10, 50, 1000 );
	}
}
