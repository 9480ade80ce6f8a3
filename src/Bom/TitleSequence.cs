using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>タイトルのシーケンス</summary>
	public class TitleSequence : LoginSequenceBase
	{
		#region Public Var & Enm & Stc
		#endregion Public Var & Enm & Stc



		#region Private Var & Enm & Stc
		/// <summary>BomUIController</summary>
		private BomUIController	m_uiController;

		/// <summary>タイトルUI</summary>
		private UICanvas	m_titleUI;

		/// <summary>バージョン</summary>
		private UIComponent	m_textAppVersion;

		/// <summary>キャラクターID</summary>
		private UIComponent	m_textUserId;

		/// <summary>ロゴ</summary>
		private UIComponent	m_logo;

		/// <summary>利用規約ボタン</summary>
		private UIComponent	m_buttonTerms;

		/// <summary>利用規約をよく読んで同意するボタン</summary>
		private UIComponent	m_buttonAgreeTerms;

		/// <summary>引き継ぎデータボタン</summary>
		private UIComponent	m_buttonTakeOverData;

		/// <summary>スタートボタン</summary>
		private UIComponent	m_buttonStart;

		/// <summary>キャッシュ削除ボタン</summary>
		private UIComponent	m_buttonClearCache;

		/// <summary>キャッシュ削除ポップアップUI</summary>
		private UICanvas	m_deleteCachePopupUI;

		/// <summary>キャッシュ削除「はい」ボタン</summary>
		private UIComponent	m_buttonDeleteCacheOk;

		/// <summary>キャッシュ削除「いいえ」ボタン</summary>
		private UIComponent	m_buttonDeleteCacheCancel;

		/// <summary>ボタン群</summary>
		private UIComponent	m_buttons;

		/// <summary>ゲームセンター選択ボタン</summary>
		private UIComponent	m_buttonGameCenter;

		/// <summary>Google選択ボタン</summary>
		private UIComponent	m_buttonGoogle;

		/// <summary>情報ボタン</summary>
		private UIComponent	m_buttonGarvetraInfo;

		/// <summary>情報ボタンのテキスト</summary>
		private UIComponent	m_textGarvetraInfo;

		/// <summary>Googleログアウトイメージ</summary>
		private UIComponent m_imageGoogleLogOff;

		/// <summary>Googleログイン状態イメージ</summary>
		private UIComponent m_imageGoogleLogIn;

		/// <summary>初回起動かどうか</summary>
		private bool		m_isFirstBoot;

		/// <summary>Googleローディング中かどうか</summary>
		private bool		m_isGoogleLogining;

		/// <summary>スタートボタンで起動し始めたかどうか</summary>
		bool				m_isStarted;
		#endregion Private Var & Enm & Stc



		/// <summary>コンストラクタ</summary>
		public TitleSequence() : base() {}
		public TitleSequence(System.Object tParam) : base(tParam) {}



		/// <summary>初期化</summary>
		public override void OnInitialize( Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();

			// 本シーケンスからはUnity側ではない何か危ない例外処理の監視を入れる
			engine.EnableApplicationExceptionHandler();

			// Web通信を行うために、リソースのトークンチェックは行わない
			BomWebApi.SetCheckResourceToken( false);

			base.OnInitialize( tPreSeq);
			BomGameEngine.GetInstance().SetSleepEnable(true);

			m_uiController = engine.GetUIController();

			// UIの取得
			m_titleUI = InstantiateBootUI("UI.Title");

			m_textAppVersion	= m_titleUI.GetUIComponent("text.AppVersion");
			m_textUserId		= m_titleUI.GetUIComponent("text.UserId");
			m_logo				= m_titleUI.GetUIComponent("Logo");
			m_buttonTerms		= m_titleUI.GetUIComponent("button.Terms");
			m_buttonAgreeTerms	= m_titleUI.GetUIComponent("button.AgreeTerms");

			m_buttonStart	 		 = m_titleUI.GetUIComponent("button.Start");
			m_buttonTakeOverData	 = m_titleUI.GetUIComponent("button.TakeOverData");
			m_buttonClearCache	 	 = m_titleUI.GetUIComponent("button.ClearCache");
			m_buttonGoogle			 = m_titleUI.GetUIComponent("button.GooglePlay");
			m_buttonGameCenter		 = m_titleUI.GetUIComponent("button.GameCenter");
			m_buttonGarvetraInfo		 = m_titleUI.GetUIComponent("button.GarvetraInfo");
			m_textGarvetraInfo		 = m_titleUI.GetUIComponent("text.GarvetraInfo");

			m_imageGoogleLogIn       = m_titleUI.GetUIComponent("Image.google.login");
			m_imageGoogleLogOff      = m_titleUI.GetUIComponent("Image.google.logoff");

			m_buttons 			 = m_titleUI.GetUIComponent("buttons");


			m_buttonTerms.AddDecideEventListener(OnButtonTerms);
			m_buttonAgreeTerms.AddDecideEventListener(OnButtonAgreeTerms, decideActionTime:0.01f, decideRestoreTime:5, interactionCallback: OnButtonPlayInteraction);
			m_buttonStart.AddDecideEventListener(OnButtonStart, decideActionTime:0.01f, decideRestoreTime:5, interactionCallback: OnButtonPlayInteraction);
			m_buttonTakeOverData.AddDecideEventListener(OnButtonTakeOverData);
			m_buttonClearCache.AddDecideEventListener(OnButtonClearCache);
			m_buttonGoogle.AddDecideEventListener(OnOSSystemLogin);      
			m_buttonGameCenter.AddDecideEventListener(OnOSSystemLogin);

			m_buttonGarvetraInfo.AddDecideEventListener(OnButtonGarvetraInfoJump);
			if ( Application.platform == RuntimePlatform.Android)
			{
				AndroidJavaClass aosBuildVersionClass = new AndroidJavaClass("android.os.Build$VERSION");
				int aosBuildVersionSdkInt = aosBuildVersionClass.GetStatic<int>("SDK_INT");
				if ( aosBuildVersionSdkInt < 21)
				{
					m_textGarvetraInfo.SetText( string.Empty);
					m_buttonGarvetraInfo.RemoveEventListener(OnButtonGarvetraInfoJump);
				}
			}

			// キャッシュ削除ポップアップ
			m_deleteCachePopupUI = InstantiateBootUI("UI.DeleteCachePopup");
			m_deleteCachePopupUI.SetVisibility(false);

			m_buttonDeleteCacheOk = m_deleteCachePopupUI.GetUIComponent("button.Ok");
			m_buttonDeleteCacheCancel = m_deleteCachePopupUI.GetUIComponent("button.Cancel");

			m_buttonDeleteCacheOk.AddDecideEventListener(OnButtonClearCacheOk);
			m_buttonDeleteCacheCancel.AddDecideEventListener(OnButtonClearCacheCancel);

			// サーバー情報でARフラグがONの時は、バナー広告を削除する
			if (BomGameEngine.GetCommonWork().ServerData.serverSystemData != null && BomGameEngine.GetCommonWork().ServerData.serverSystemData.isAr)
			{
				BomADComponent[] ads = m_titleUI.gameObject.GetComponentsInChildren<BomADComponent>();
				foreach (BomADComponent ad in ads)
				{
					UnityEngine.Object.Destroy(ad.gameObject);
				}
			}
#if UNITY_EDITOR
#else
			UIComponent debugButton = m_titleUI.GetUIComponent("button.DebugMenu");
			debugButton.SetVisibility(false);
#endif

			m_isFirstBoot		= !BomGameEngine.GetCommonWork().ServerData.userAuthData.HasPlayerId();

			// 初回利用規約
			m_buttonAgreeTerms.SetVisibility( m_isFirstBoot);
			// データ引き継ぎ
			m_buttonTakeOverData.SetVisibility( m_isFirstBoot);
			// ゲームスタート
			m_buttonStart.SetVisibility( !m_isFirstBoot );
			// キャッシュ削除
			m_buttonClearCache.SetVisibility( !m_isFirstBoot );
			// ログインボタン
			m_buttons.SetVisibility( !m_isFirstBoot);

			m_uiController.ClearClickEffect();
			OnUpdateSceneUI();

			// 無音で流す
			m_uiController.PlayBGM(USnd.USndDefine.Label.NON);

			if ( m_isFirstBoot || BomGameEngine.GetCommonWork().SaveData.pfLogined)
			{
				BomSocial.Login((bool flag)=>
				{
					BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence().OnUpdateSceneUI();
				});
			}

			// シーン開始
			StartScene(delegate(){
				StartEffect("Open");
                BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_OP_LOGO);
            });

            // サービス休止チェック
            ServerSystemData systemData = BomGameEngine.GetCommonWork().ServerData.serverSystemData;
            // サービス休止状態の場合、強制でポップアップを表示して本アプリを終了する
            if (systemData != null && systemData.serviceCloseFlag == 2)
            {
                PopupSequence.OpenOkPopup("lang:InformationPopup.text.Service", okCallback: QuitApplication);
            }
        }

        /// <summary>アプリケーションを終了させる</summary>
        public void QuitApplication()
        {
            BomGameEngine engine = BomGameEngine.GetInstance();
            engine.GetUIController().QuitApplication();
        }

		/// <summary>エスケープイベント</summary>
		public override void OnEscape()
		{
			if ( m_deleteCachePopupUI.GetVisibility() )
			{
				m_deleteCachePopupUI.SetVisibility(false);
				return;
			}

			base.OnEscape();
		}



		/// <summary>遷移でSleepになった時</summary>
		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep( tChildSeq);
		}



		/// <summary>戻ってきた時</summary>
		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn( tChildSeq);

			if ( tChildSeq is PopupSequence && m_isStarted)
			{
				StartEffectButton("Return");
			}
		}



		/// <summary>ゲーム用シーンのUI更新</summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			ServerData serverData	= BomGameEngine.GetCommonWork().ServerData;
			UserAuthData userData	= serverData.userAuthData;

			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			m_textAppVersion.SetFormatValue( GetUtility.GetVersionNameWithServerName() );
			if ( userData.HasPlayerId())
			{
				m_textUserId.SetFormatValue( userData.GetPlayerIdString());
			}
			else
			{
				m_textUserId.SetText( string.Empty);
			}

			// iOS(ゲームセンター)とAndroid(Google)で切り替える
#if UNITY_ANDROID
			m_buttonGoogle.SetVisibility( true);
			m_buttonGameCenter.SetVisibility( false);

			m_imageGoogleLogIn.SetVisibility( !BomSocial.Authenticated);
			m_imageGoogleLogOff.SetVisibility( BomSocial.Authenticated);

#elif UNITY_IOS
			m_buttonGoogle.SetVisibility( false);
			m_buttonGameCenter.SetVisibility( true);
#endif
		}



		/// <summary>開始時効果発生</summary>
		private void StartEffect( string triggerName)
		{
			if ( m_logo != null)
			{
				m_logo.SetTrigger(triggerName);
			}
			if ( m_buttonAgreeTerms != null && m_buttonAgreeTerms.gameObject.activeSelf )
			{
				m_buttonAgreeTerms.SetTrigger(triggerName);
			}
			if ( m_buttonStart != null )
			{
				m_buttonStart.SetTrigger(triggerName);
			}
		}

		/// <summary>開始時効果発生</summary>
		private void StartEffectButton( string triggerName)
		{
			if ( m_buttonStart != null )
			{
				m_buttonStart.SetTrigger(triggerName);
			}
		}



		/// <summary>利用規約
		/// 利用規約同意シーケンスに遷移する
		/// 本クラスでシーンのライフサイクルは終了する</summary>
		private void GotoTermsAgreementSequence()
		{
			StartBlind(delegate(){
				BomGameEngine engine = BomGameEngine.GetInstance();
				engine.GetSequenceManager().Change( new TermsAgreementSequence());
			});
		}



		/// <summary>データ引き継ぎ開始</summary>
		private void OpenTransitPopup()
		{
			TransitPopupSequence.StartSequence();
		}



		/// <summary>利用規約ボタンでのイベント</summary>
		private void OnButtonTerms( UIEventData data)
		{
		}



		/// <summary>利用規約をよく読んで同意するボタンでのイベント</summary>
		private void OnButtonAgreeTerms( UIEventData data)
		{
			Invoke( 0.65f, GotoTermsAgreementSequence);
		}



		/// <summary>引き継ぎデータボタンでのイベント</summary>
		private void OnButtonTakeOverData( UIEventData data)
		{
			OpenTransitPopup();
		}



		/// <summary>情報ボタンでのイベント</summary>
		private void OnButtonGarvetraInfoJump( UIEventData data)
		{
			Application.OpenURL( "https://www.publisher.example/ja");
		}



		/// <summary>スタートボタンでのイベント</summary>
		private void OnButtonStart( UIEventData data)
		{
			m_isStarted = true;
			Invoke( 0.65f, Boot);
		}



		/// <summary>キャッシュ削除ボタンでのイベント</summary>
		private void OnButtonClearCache( UIEventData data)
		{
			m_deleteCachePopupUI.SetVisibility(true);
		}



		/// <summary>OSのシステムのログイン</summary>
		private void OnOSSystemLogin( UIEventData data)
		{
			if (!BomSocial.Authenticated)
			{
				m_isGoogleLogining = true;

				// 通信中表示開始
				m_uiController.StartConnecting( delegate()
				{
					return m_isGoogleLogining;
				});

				// ログインを試みる
				BomSocial.Login(delegate(bool flag)
				{
					m_isGoogleLogining = false;

					// googleのログイン状態を描画更新する
					BomGameEngine engine = BomGameEngine.GetInstance();
					engine.GetSequenceManager().GetNowSequence().OnUpdateSceneUI();
				});
			}
			else
			{
				// googleのログイン状態を描画更新する
				BomSocial.Logout();
				OnUpdateSceneUI();
			}
		}


		private bool OnButtonPlayInteraction()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_OP_LOGO);
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_OP_START);
			StartEffect("Start");
			return true;
		}

		private void OnButtonClearCacheOk( UIEventData data )
		{
			BomAssetBundle.CleanCache();

			// ポップアップメッセージ
			string local = "lang:popup.cacheRemoved.message";
			PopupSequence.OpenOkPopup(local, okCallback:() =>
			{
				m_deleteCachePopupUI.SetVisibility(false);
			});
		}

		private void OnButtonClearCacheCancel( UIEventData data )
		{
			m_deleteCachePopupUI.SetVisibility(false);
		}
	}
}
