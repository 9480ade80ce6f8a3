/*
 * Drives the home screen: it builds the home UI, wires its buttons to navigation, and keeps
 * badges, buttons and labels in step with server data. OnInitialize looks up the UI parts, applies
 * running campaigns, and registers listeners that re-run OnUpdateSceneUI whenever home or profile
 * data changes; OnTerminate removes those same listeners. Startup work is queued as tasks on one
 * task slot, and OnUpdate runs that slot every frame. Each task returns true once it is finished,
 * using a flag that its async callback clears. A first-time tutorial path queues only the
 * scene-start task and removes ad banners.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LORBERIA;


namespace Bom
{
    /// <summary>
    /// ホーム画面シーケンスクラス
    /// </summary>
    /// <remarks>
    /// ホーム画面シーケンスクラス
    /// </remarks>
	public class HomeSequence : BomSequenceBase
	{
        /// <summary>
        /// シーン開始のタイムアウト(1分)
        /// </summary>
		private const float START_SCENE_TIMER = 60.0f;

        /// <summary>
        /// UI コントローラ
        /// </summary>
		private BomUIController m_uiController;

        /// <summary>
        /// セーブデータ
        /// </summary>
		private SaveData m_saveData;

        /// <summary>
        /// ホーム UI
        /// </summary>
		private UICanvas m_homeUI;

        /// <summary>
        /// 追加 UIオブジェクト[ステージ番号]
        /// </summary>
		private UIComponent m_textStageNum;

        /// <summary>
        /// 追加 UIオブジェクト[ランキングの期限残り時間]
        /// </summary>
		private UIComponent m_textRankingRemainingTime;

		/// <summary>
		/// オンラインバトル使用不可バッジ
		/// </summary>
		private UIComponent m_imageOnlineDisabledBadge;

		/// <summary>
		/// フレンドバトル使用不可バッジ
		/// </summary>
		private UIComponent m_imageFriendDisabledBadge;

		/// <summary>
		/// インフォメーションボタンバッジ
		/// </summary>
		private UIComponent m_imageInformationBadge;

		/// <summary>
		/// プレゼントボタンバッジ
		/// </summary>
		private UIComponent m_imagePresentBadge;

		/// <summary>
		/// 実績ボタンバッジ
		/// </summary>
		private UIComponent m_imageAchievementBadge;

		/// <summary>
		/// 設定ボタンバッジ
		/// </summary>
		private UIComponent m_imageSettingsBadge;

		/// <summary>
		/// ショップボタンバッジ
		/// </summary>
		private UIComponent m_imageShopSaleBadge;

		/// <summary>
		/// ランキングボタンバッジ
		/// </summary>
		private UIComponent m_imageRankingBadge;

		/// <summary>
		/// イベントボタンバッジ
		/// </summary>
		private UIComponent m_imageOnlineBattleBadge;

		/// <summary>
		/// singleボタンNEW
		/// </summary>
		private UIComponent m_objSingleNotice;

		/// <summary>
		/// freindボタンNEW
		/// </summary>
		private UIComponent m_objFriendNotice;

		/// <summary>
		/// onlineボタンNEW
		/// </summary>
		private UIComponent m_objOnlineNotice;

        /// <summary>
        /// ボタンオブジェクト[メダルのポイント]
        /// </summary>
		private UIComponent m_objectMedalPoint;

		/// <summary>
		/// ボタン[アバターカットインお知らせ]
		/// </summary>
		private UIComponent m_objectAvatarCutinNotice;

        /// <summary>
        /// text
        /// </summary>
		private UIComponent m_textAvatarCutinNotice;



        /// <summary>
        /// ボタン[インフォメーション]
        /// </summary>
		private UIComponent m_buttonInformation;

        /// <summary>
        /// ボタン[プレゼント]
        /// </summary>
		private UIComponent m_buttonGift;

        /// <summary>
        /// ボタン[実績]
        /// </summary>
		private UIComponent m_buttonAchievement;

        /// <summary>
        /// ボタン[設定]
        /// </summary>
		private UIComponent m_buttonSettings;

        /// <summary>
        /// ボタン[アイテムショップ]
        /// </summary>
		private UIComponent m_buttonItemShop;

        /// <summary>
        /// ボタン[ランキング]
        /// </summary>
		private UIComponent m_buttonRanking;

        /// <summary>
        /// ボタン[コンピュータ対戦]
        /// </summary>
		private UIComponent m_buttonComBattle;

        /// <summary>
        /// ボタン[オンライン対戦]
        /// </summary>
		private UIComponent m_buttonOnlineBattle;

        /// <summary>
        /// ボタン[フレンド対戦]
        /// </summary>
		private UIComponent m_buttonFriendBattle;

        /// <summary>
        /// ボタン[イベント]
        /// </summary>
		private UIComponent m_buttonEvent;

        /// <summary>
        /// ボタン[練習]
        /// </summary>
		private UIComponent m_buttonPractice;

        /// <summary>
        /// メダル
        /// </summary>
		private UIComponent m_medal;

        /// <summary>
        /// チュートリアル UI
        /// </summary>
		private UIComponent m_tutorialHome;

        /// <summary>
        /// ホーム画面チュートリアル中かどうか
        /// </summary>
		private bool m_isHomeTutorial;

        /// <summary>
        /// ホーム情報の取得に接続中かどうか
        /// </summary>
		private bool m_isGetHomeDataConnectiong;

        /// <summary>
        /// インフォメーション情報取得に接続中かどうか
        /// </summary>
		private bool m_isInformationConnectiong;

        /// <summary>
        /// 現在開催中のキャンペーン情報
        /// </summary>
        private CampaignData m_nowCampaignData;

        /// <summary>
        /// シーン開始タスク中かどうか
        /// </summary>
		private bool m_hasTaskStartScene;

        /// <summary>
        /// インフォメーションポップアップタスク中かどうか
        /// </summary>
		private bool m_hasTaskShowInformationPopUp;

        /// <summary>
        /// 引き継ぎ確認表示 UI
        /// </summary>
        private UICanvas m_transitNoticePopupUI;

        /// <summary>
		/// インタースティシャル広告表示タスク中かどうか
		/// </summary>
		private bool m_hasShowInterstitial;

        /// <summary>
        /// ホームAPI取得タスク中かどうか
        /// </summary>
        private bool m_hasGetHomeData;

        /// <summary>
        /// BomberNews表示タスク中かどうか
        /// </summary>
        private bool m_hasBomberNews;

		/// <summary>
		/// 処理タスク管理クラスのインスタンス.
		/// TASK_TYPE の数だけ確保しておくことで、並列実行や、必要に応じて任意の順番で実行することができる
		/// </summary>
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		/// <summary>
		/// 処理タスクの種類
		/// </summary>
		private enum TASK_TYPE
		{
			/// <summary>
			/// Every task in this class is queued on this single index, so they all share one slot
			/// in the task manager.
			/// </summary>
			SYSTEM = 0,	//!< [制御]
			/// <summary>
			/// ExecuteTask loops from 0 up to this value, so any new task type must be declared
			/// above MAX_NUM or it will never be executed.
			/// </summary>
			MAX_NUM,	//!< [制御]ループ処理用の最大数
		}

        /// <summary>
        /// 現在のエンカウント確率情報
        /// </summary>
	    private BomUIComponent.EncountPercentInfo m_encountPercentInfo = new BomUIComponent.EncountPercentInfo();

		/// <summary>
		/// ホーム画面シーケンスを構築する
		/// </summary>
        public HomeSequence()
            : base(null)
        {

        }

		/// <summary>
		/// ホーム画面シーケンスを構築する
		/// </summary>
		/// <param name="tParam">処理引数</param>
		public HomeSequence(object tParam)
            : base(tParam)
        {

        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// 
        /// <remarks>
        /// 継承クラスは必要に応じて実装すること
        /// </remarks>
        /// 
        /// <param name="tPreSeq">ひとつ前に実行していたシーケンスクラス。存在しない場合は null(=連続性なし)</param>
		/// 
		public override void OnInitialize(Sequence tPreSeq)
		{
			// Both the engine singleton and the shared work object are fetched once here and used
			// throughout initialization.
			BomGameEngine engine = BomGameEngine.GetInstance();
			CommonWork commonWork = BomGameEngine.GetCommonWork();

			// アプリケーション例外ハンドラを有効にする
			engine.EnableApplicationExceptionHandler();
			// ローディングからロビー画面に戻ってきた際に、GAを送信させる判定フラグを立てる
			BomGameEngine.GetInstance().GetGAManager().SetSending(true);

			base.OnInitialize(tPreSeq);

			// Other methods use the UI controller and save data cached here, so these two
			// assignments must happen before any of the UI or task setup below.
			m_uiController = engine.GetUIController();
			m_saveData = BomGameEngine.GetCommonWork().SaveData;

			BomGameEngine.GetInstance().SetSleepEnable(true);

			// ユーザーステータスの使用コイン・ハートを初期化
			BomGameEngine.GetCommonWork().ServerData.userProfileData.SetUseCoin(0);
			BomGameEngine.GetCommonWork().ServerData.userProfileData.SetUseHeart(0);

			//ここから先は操作可能とする
			m_uiController.EnableUserStatusInteractable("DiamondShop");

			// シーン UI の破棄状態を確認
			SanityDestroyGameUI();

			// シーン UI のインスタンス化
			m_homeUI = InstantiateSceneUI("UI.Home");
            // Components are looked up by their names in the home UI prefab. OnUpdateSceneUI
            // dereferences many of these fields when it runs near the end of this method, so every
            // lookup must come before that call.
            m_textStageNum = m_homeUI.GetUIComponent("text.stageNum");
            m_textRankingRemainingTime = m_homeUI.GetUIComponent("text.RankingRemainingTime");

			m_buttonInformation = m_homeUI.GetUIComponent("button.Information");
			m_buttonGift = m_homeUI.GetUIComponent("button.Present");
			m_buttonAchievement = m_homeUI.GetUIComponent("button.Achievement");
			m_buttonSettings = m_homeUI.GetUIComponent("button.Settings");
			m_buttonItemShop = m_homeUI.GetUIComponent("button.Shop");
			m_buttonRanking = m_homeUI.GetUIComponent("button.Ranking");
			m_buttonComBattle = m_homeUI.GetUIComponent("button.comBattle");
			m_buttonOnlineBattle = m_homeUI.GetUIComponent("button.onlineBattle");
			m_buttonFriendBattle = m_homeUI.GetUIComponent("button.friendBattle");
			m_buttonPractice = m_homeUI.GetUIComponent("UI.Home.EventButton_Practice");
			m_objectMedalPoint = m_homeUI.GetUIComponent("object.MedalPoint");
			m_objectAvatarCutinNotice = m_homeUI.GetUIComponent("AvatarCutinNotice");
			m_textAvatarCutinNotice = m_homeUI.GetUIComponent("text.AvatarCutinNotice");

			m_imageOnlineDisabledBadge = m_homeUI.GetUIComponent("image.onlineDisabledBadge");
			m_imageFriendDisabledBadge = m_homeUI.GetUIComponent("image.friendDisabledBadge");
			m_imageInformationBadge = m_homeUI.GetUIComponent("image.InformationBadge");
			m_imagePresentBadge = m_homeUI.GetUIComponent("image.PresentBadge");
			m_imageAchievementBadge = m_homeUI.GetUIComponent("image.AchievementBadge");
			m_imageSettingsBadge = m_homeUI.GetUIComponent("image.SettingsBadge");
			m_imageShopSaleBadge = m_homeUI.GetUIComponent("image.ShopSaleBadge");
			m_imageRankingBadge = m_homeUI.GetUIComponent("image.RankingBadge");
			m_imageOnlineBattleBadge = m_homeUI.GetUIComponent("image.onlineBattleBadge");

			m_objSingleNotice = m_homeUI.GetUIComponent("text.single.Notice");
			m_objFriendNotice = m_homeUI.GetUIComponent("text.friend.Notice");
			m_objOnlineNotice = m_homeUI.GetUIComponent("text.online.Notice");

			//ボタンイベントハンドラの登録
			if (m_buttonInformation != null)
			{
				// A handler is registered only when its button was found, so a missing button
				// disables just that action and does not stop initialization.
				m_buttonInformation.AddDecideEventListener(OnButtonInformation);
			}
			if (m_buttonGift != null)
			{
				m_buttonGift.AddDecideEventListener(OnButtonGift);
			}
			if (m_buttonAchievement != null)
			{
				m_buttonAchievement.AddDecideEventListener(OnButtonAchievement);
			}
			if (m_buttonSettings != null)
			{
				m_buttonSettings.AddDecideEventListener(OnButtonSettings);
			}
			if (m_buttonItemShop != null)
			{
				m_buttonItemShop.AddDecideEventListener(OnButtonItemShop);
			}
			if (m_buttonRanking != null)
			{
				m_buttonRanking.AddDecideEventListener(OnButtonRanking);
			}
			if (m_buttonComBattle != null)
			{
				m_buttonComBattle.AddDecideEventListener(OnButtonComBattle);
			}
			if (m_buttonOnlineBattle != null)
			{
				m_buttonOnlineBattle.AddDecideEventListener(OnButtonOnlineBattle);
			}
            if (m_buttonFriendBattle != null)
            {
                m_buttonFriendBattle.AddDecideEventListener(OnButtonFriendBattle);
            }
			if (m_buttonPractice != null)
			{
				m_buttonPractice.AddDecideEventListener(OnButtonPractice);
			}

			//メダル表示
			UserProfileData userProfileData = commonWork.ServerData.userProfileData;
			// The rank asset id and variation select which medal graphic CreateMedal builds.
			int rankAssetId = userProfileData.rankAssetId;
			int rankVar = userProfileData.rankVar;
			if (m_objectMedalPoint != null)
			{
				// The medal is created as a child of the medal-point object and starts hidden.
				// OnUpdateSceneUI later shows it only when online battle is unlocked.
				m_medal = m_uiController.CreateMedal(rankAssetId, rankVar, m_objectMedalPoint.gameObject);
				m_objectMedalPoint.GetImage().enabled = false; // 元の画像は表示しない
				m_medal.SetVisibility(false);
			}

			// メダル UI を真ん中に配置する
			if (m_medal != null)
			{
				// The anchors and position are reset so the medal sits at the center of its
				// parent, whatever layout the created prefab carried.
				RectTransform rect = m_medal.GetRectTransform();
				// parent は HomeUI.MedalPoint であることを想定している
				rect.anchoredPosition = Vector2.zero;  // parent の真ん中に子の位置を補正
				rect.anchorMin = new Vector2(0.5f, 0.5f); // parent の真ん中にアンカーを置く
				rect.anchorMax = new Vector2(0.5f, 0.5f); // parent の真ん中にアンカーを置く
			}

			// 開催中のイベントキャンペーン情報を取得する
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			// Only the first running campaign of kind 901 is used. Its value1 selects the
			// background, value2 the web view URL, and value3 the event button prefab.
			List<CampaignData> eventCampaigns = serverData.campaignData.GetRunningCampaign(901);
			if (eventCampaigns.Count > 0) // キャンペーンがあれば保存する
			{
				m_nowCampaignData = eventCampaigns[0]; // キャンペーンは１つなので
			}

			//イベントボタンアセットの切り替え
			if (m_nowCampaignData != null)
			{
				//アセットの切り替え
				string eventButtonAssetPath = BomType.ASSET_BUNDLES.UI.GetPrefabPath(m_nowCampaignData.value3);
				// The event button exists only while such a campaign is running. For that reason
				// OnButtonEvent can read m_nowCampaignData without a null check.
				m_buttonEvent = m_uiController.Instantiate(eventButtonAssetPath, m_homeUI.gameObject);

				//ボタンイベントハンドラの登録
				if (m_buttonEvent != null)
				{
					m_buttonEvent.AddDecideEventListener(OnButtonEvent);
				}

				//ホームの背景アセットの切り替え
				m_uiController.ChangeBg(m_nowCampaignData.value1);
			}
			else
			{
				//ホームのデフォルトの背景に戻す
				m_uiController.ChangeBg("UI.Common.Bg");
			}

            //練習ボタンの切り替え
            List<CampaignData> practiceCampaigns = serverData.campaignData.GetRunningCampaign(907);
            if (m_buttonPractice != null)
            {
                // The practice button is shown only while at least one campaign of kind 907 is
                // running, and is hidden otherwise.
                m_buttonPractice.SetVisibility(practiceCampaigns.Count > 0);
            }

			//イベントスイッチキャンペーンの取得
			List<CampaignData> eventSwitchCampaigns = serverData.campaignData.GetRunningCampaign(902);
			// When no kind-902 campaign is running, commonWork.EventSwitchList is left exactly as
			// it was before this sequence started.
			if (0 < eventSwitchCampaigns.Count)
			{
				commonWork.EventSwitchList = eventSwitchCampaigns;
                // While friend battle is still locked, the entry whose value1 is "AprilFool" is
                // removed from the event switch list.
                if (!BomUIComponent.IsFriendBattleUnlocked())
				{
					// フレンド対戦未解禁なら AprilFool を除外する

                    CampaignData removeCampaignData = null;

                    // The loop stops at the first match, so only one matching entry is removed
                    // even if the list holds duplicates.
                    foreach (CampaignData data in commonWork.EventSwitchList)
                    {
                        string systemName = data.value1;
                        if (!"AprilFool".Equals(systemName))
                        {
                            continue;
                        }

                        removeCampaignData = data;
                        break;
                    }

                    if (removeCampaignData != null)
                    {
                        // Removal happens after the foreach has ended, because removing an item
                        // while iterating the same list would throw.
                        commonWork.EventSwitchList.Remove(removeCampaignData);
                    }
				}
			}

			// シーン UI を更新
			OnUpdateSceneUI();

			// 一時データの初期化
			TempData tempData = BomGameEngine.GetCommonWork().TempData;
			// These temporary values are reset on every entry to the home screen.
			tempData.isCheckedMaxCoin = false;
			tempData.lostWaitFrame = BomUIComponent.GetLostWaitFrame();

            // タイマーループ中に呼び出してもらう処理を登録
            m_uiController.AddTimerListener(UpdateRankingExpirationDateUI);

			// データ更新時にシーン UI を更新する
			BomGameEngine.GetCommonWork().ServerData.homeData.AddUpdateListener(OnUpdateSceneUI);
			// These two update listeners are paired with the RemoveUpdateListener calls in
			// OnTerminate. Adding one without removing it would keep refreshing this sequence
			// after it ends.
			BomGameEngine.GetCommonWork().ServerData.userProfileData.AddUpdateListener(OnUpdateSceneUI);

			//BGM
			m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

			//ホーム画面チュートリアル関係の処理
			m_isHomeTutorial = CheckHomeTutorial();

			//チュートリアル UI
			if (m_isHomeTutorial)
			{
				// The tutorial overlay is created non-interactable and stays until OnSleep
				// destroys it, which happens when a child sequence takes over.
				m_tutorialHome = InstantiateSceneUI("UI.TutorialHome");
				m_tutorialHome.SetComponentInteractable(false);
			}

			//チュートリアルならバナーを表示しない.
			if (m_isHomeTutorial)
			{
				// During the tutorial, every BomADComponent under the home UI is destroyed, so no
				// ad banner appears on that screen.
				BomADComponent[] bomADComponents = m_homeUI.gameObject.GetComponentsInChildren<BomADComponent>();
				foreach (BomADComponent bomADComponent in bomADComponents)
				{
					Object.Destroy(bomADComponent);
				}
			}

            // インフォメーションポップアップはゲームシーケンスからも開けるのでロード状態をキープ
            InformationPopupSequence.PreLoad();

            //キャラ詳細画面に遷移できるよう設定
            m_uiController.EnableUserStatusInteractable("CharacterDetail");

			//処理開始
            if (!m_isHomeTutorial)
            {
                // The tasks below run in the order they were added, each finishing before the
                // next. In order: home data fetch, scene start, news popup, transfer notice,
                // interstitial ad, news screen, information task, and URL scheme.
                DisableUserStatusInteractable();
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_GetHomeData);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartScene);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ShowInformationPopUp);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ShowTransitNoticePopUp);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ShowInterstitial);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_BomberNews);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 1);
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_URLScheme);
            }
            else
            {
                // The tutorial path only starts the scene; it skips the network fetch, popups and
                // ads.
                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartScene);
            }
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// 
		/// <remarks>
		/// 継承クラスは必要に応じて実装すること
		/// </remarks>
		public override void OnUpdate()
		{
			ExecuteTask();
		}

		/// <summary>
		/// 処理タスクを実行する
		/// </summary>
        public void ExecuteTask()
		{
			for (int i = 0, max = (int)TASK_TYPE.MAX_NUM; i < max; ++i)
			{
				// Each frame this advances the tasks queued on every type index below MAX_NUM. In
				// practice that means only SYSTEM.
				m_taskManager.Execute(i, true);
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		/// 
		/// <remarks>
		/// 継承クラスは必要に応じて実装すること
		/// </remarks>
		public override void OnTerminate()
        {
            // タイマーループ中に呼び出してもらう処理を登録から除外
            m_uiController.RemoveTimerListener(UpdateRankingExpirationDateUI);

			// データ更新リスナーを解除
			BomGameEngine.GetCommonWork().ServerData.homeData.RemoveUpdateListener(OnUpdateSceneUI);
			// Listener removal mirrors OnInitialize. The base termination runs only after this
			// sequence's own hooks are detached.
			BomGameEngine.GetCommonWork().ServerData.userProfileData.RemoveUpdateListener(OnUpdateSceneUI);

            base.OnTerminate();
        }

		/// <summary>
		/// 子シーケンスクラスに処理を移した時の追加工程
		/// </summary>
		/// <remarks>
		/// 子シーケンスクラスに処理を移した時の追加工程
		/// </remarks>
		/// 
		/// <param name="tChildSeq">子シーケンスクラス</param>
		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);

			//チュートリアルの削除
			if (m_tutorialHome != null)
			{
				// The tutorial overlay is destroyed once any child sequence starts, so it is shown
				// at most until the first screen change.
				Object.Destroy(m_tutorialHome.gameObject);
				m_tutorialHome = null;

				// The blind ordering is reset once the tutorial overlay is gone.
				m_uiController.ResetBlindOrder();
			}
		}

        /// <summary>
        /// 子シーケンスクラスから処理が戻ってきた時の追加工程
        /// </summary>
        /// <remarks>
        /// 子シーケンスクラスから処理が戻ってきた時の追加工程
        /// </remarks>
        /// 
        /// <param name="tChildSeq">子シーケンスクラス</param>
        public override void OnReturn(Sequence tChildSeq)
        {
            base.OnReturn(tChildSeq);

            // When control comes back from a child sequence, the home canvas is re-enabled and the
            // blind is ended. If the canvas is null, the blind is left as it is.
            Canvas canvas = m_homeUI.GetCanvas();
            if (canvas != null)
            {
                canvas.enabled = true;
                EndBlind(null);
            }
        }

		/// <summary>
		/// シーン UI に含まれる各コンポーネントの Update 処理
		/// </summary>
		/// <remarks>
		/// シーン UI に含まれる各コンポーネントの Update 処理
		/// </remarks>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			UserProfileData userProfileData = serverData.userProfileData;
			HomeData homeData = serverData.homeData;
			PlayModeData playModeData = serverData.playModeData;

 			// The user-status and background resets run only while this sequence is the current
 			// one. Data listeners can fire while a child sequence is in front, and those refreshes
 			// must not pull the shared UI back.
 			if(BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() == this)
			{
				// ユーザステータスのアクティブ表示リセット
				m_uiController.ClearClickEffect();

				//シーケンスから戻ってきた際のクリーンアップ処理
				m_uiController.EnableBg();

				//ロビーに戻ってきた際にユーザーステータスを持ってくる
				// GameSequence からは OnUpdateSceneUI() が飛んでこないので
				m_uiController.EnableUserStatus();
			}

			// ステージ番号
			m_textStageNum.SetText(userProfileData.lastUnlockedStage.ToString());

			// UI の表示が変わるたびにランキングの残り時間を更新する
			UpdateRankingExpirationDateUI();

			// フレンド対戦の状態
			bool friendBattleEnabled = playModeData.friendBattle == null ? false : playModeData.friendBattle.enabled > 0;

			// オンライン対戦の状態
			bool onlineBattleEnabled = playModeData.onlineBattle.enabled > 0;

            // フレンド対戦解禁済か
            bool isFriendBattleUnlocked = BomUIComponent.IsFriendBattleUnlocked();
            bool isOnlineBattleUnlocked = BomUIComponent.IsOnlineBattleUnlocked();

			// 状態に応じて各ボタンのインタラクティブを切り替える
            m_buttonFriendBattle.SetComponentInteractable(friendBattleEnabled && isFriendBattleUnlocked);
            // A battle button is interactable only when the server enables that mode (enabled > 0)
            // and the player has unlocked it. For example, enabled 1 with the mode still locked
            // leaves the button disabled.
            m_buttonOnlineBattle.SetComponentInteractable(onlineBattleEnabled && isOnlineBattleUnlocked);

			// オンライン対戦解禁状態に応じてメダル表示を切り替え
			m_medal.SetVisibility(isOnlineBattleUnlocked);

            // 各バッジ更新
            bool isShowNewBadge = BomUIComponent.IsHomeButtonPop();
            // All three NEW labels share one flag, so they are always shown or hidden together.
            m_objSingleNotice.SetVisibility(isShowNewBadge);
            m_objFriendNotice.SetVisibility(isShowNewBadge);
            m_objOnlineNotice.SetVisibility(isShowNewBadge);

            // The disabled badges are the inverse of the unlock checks, so a locked mode shows its
            // badge.
            m_imageOnlineDisabledBadge.SetVisibility(!isOnlineBattleUnlocked);
            m_imageFriendDisabledBadge.SetVisibility(!isFriendBattleUnlocked);
			// A badge is shown when the server count under its key is above zero; a count of 0, or
			// anything lower, hides it.
			m_imageInformationBadge.SetVisibility(homeData.GetBadge("notice") > 0);
			m_imagePresentBadge.SetVisibility(homeData.GetBadge("gift") > 0);
			m_imageAchievementBadge.SetVisibility(homeData.GetBadge("achievement") > 0);
			m_imageSettingsBadge.SetVisibility(homeData.GetBadge("settings") > 0);
			m_imageShopSaleBadge.SetVisibility(homeData.GetBadge("shop") > 0);
			m_imageRankingBadge.SetVisibility(homeData.GetBadge("ranking") > 0);
			m_imageOnlineBattleBadge.SetVisibility(homeData.GetBadge("event") > 0);

			// アバターカットインお知らせ
			int avatarEncountPercent = userProfileData.avatarEncountPercent;
			int cutinLow = BomUIComponent.GetCutinLow();
			if (m_objectAvatarCutinNotice != null)
			{
				// The cut-in notice needs both a positive encounter percent and a last unlocked
				// stage of at least the cut-in threshold. For example, with percent 5, stage 10
				// and threshold 8 it is shown; with stage 7 it is hidden.
				if ((avatarEncountPercent > 0) && (userProfileData.lastUnlockedStage >= cutinLow))
				{
					m_objectAvatarCutinNotice.SetVisibility(true);

					// テキスト
					if (m_textAvatarCutinNotice)
					{
						// 現在の確率表示
						m_textAvatarCutinNotice.SetText("lang:Home.text.AvatarCutinNoticeCurrent");
					}
				}
				else
				{
					m_objectAvatarCutinNotice.SetVisibility(false);
				}
			}
		}

        #region ランキング対象期間（年月）残り時間
        /// <summary>
        /// UIにランキングの集計期間期限の残りを反映させる
        /// </summary>
        private void UpdateRankingExpirationDateUI()
        {
            ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
            UserProfileData userProfileData = serverData.userProfileData;
            // This runs on every timer tick through the timer listener, and on every scene UI
            // refresh, so the remaining-time text stays current.
            m_textRankingRemainingTime.SetText(userProfileData.GetRankingRemainTimeString(true));
        }
        #endregion

		/// <summary>
		/// ホーム画面チュートリアルの状態確認および設定
		/// </summary>
		/// <returns>ホーム画面チュートリアルの是非</returns>
		private bool CheckHomeTutorial()
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			// The tutorial is skipped when its save flag is already set or the player has passed
			// stage 1. For example, a player on stage 2 with no flag set still skips it.
			if (m_saveData.homeTutorial || userProfileData.lastUnlockedStage > 1)
			{
				// Whenever the home tutorial is skipped, the single-play tutorial flag is also
				// forced on and saved.
				if (!m_saveData.singleTutorial)
				{
					m_saveData.singleTutorial = true;
					m_saveData.Save();
				}
				return false;
			}
			else
			{
				// The flag is saved before the tutorial is shown, so the home tutorial appears
				// only on the first entry, even if the app quits during it.
				m_saveData.homeTutorial = true;
				m_saveData.Save();
				return true;
			}
		}

		/// <summary>
		/// アイテムショップシーケンスに移行する
		/// </summary>
		private void GotoItemShopSequence()
		{
			// ブラインド表示開始
			this.StartBlind
			(
				delegate()
				{
					// The item shop starts inside the blind callback, so it begins only once the
					// blind is shown.
					ItemShopSequence.StartSequence(null);
				}
				, -1
			);
		}
  
		/// <summary>
		/// コンピュータ対戦シーケンスに移行する
		/// </summary>
		private void GotoComBattleStageSelectSequenceObsolated()
		{
			this.StartFadeOut
			(
				delegate()
				{
					// Change is used after the fade-out, so the home sequence is replaced instead
					// of having a child pushed on top of it.
					BomGameEngine.GetInstance().GetSequenceManager().Change(new ComBattleStageSelectSequenceObsolated());
				}
			);
		}
        
        /// <summary>
        /// フレンドバトルシーケンスに移行する
        /// </summary>
        private void GotoFriendBattleSequence()
        {
			// ブラインド表示開始
			this.StartBlind
			(
				delegate()
				{
					// Friend battle shows the network-game notice first. The matching preparation
					// sequence replaces this one only from that notice's callback.
					NetGameNoticeSequence.StartSequence
					(
						delegate()
						{
							BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingPreparationSequence());
						}
					);
				}
				, -1
			);
        }

		/// <summary>
		/// ユーザー登録シーケンスに移行(引き継ぎコードを登録する直前に連れてく)
		/// </summary>
		private void GotoUserRegistSequence()
		{
			this.StartFadeOut
			(
				delegate()
				{
					// After the fade-out, this switches to user registration through Change.
					BomGameEngine.GetInstance().GetSequenceManager().Change(new UserRegistSequence());
				}
			);
		}

        /// <summary>
        /// WEBビューアシーケンスに移行する
        /// </summary>
        /// <param name="url">URL</param>
		private void GotoWebviewSequence(string url)
        {
			// ブラインド表示開始
			this.StartBlind
            (
                delegate()
                {
                    WebViewSequence.ParamsInfo pInfo = new WebViewSequence.ParamsInfo();
                    pInfo.initURL = url;
                    // The web view is pushed with Add instead of Change, so the home sequence
                    // stays underneath it.
                    BomGameEngine.GetInstance().GetSequenceManager().Add(new WebViewSequence(pInfo));
                }
				, -1
			);
        }

		/// <summary>
		/// 練習シーケンスに移行する
		/// </summary>
		private void GotoPracticeBattleSequence(int sceneId)
		{
            // 練習案内ポップアップ
            PopupSequence.OpenPracticeInfoPopup(null, null);
		}

		/// <summary>
		/// Escapeキーが押された際の処理
		/// </summary>
		/// <remarks>
		/// Escapeキーが押された際の処理
		/// </remarks>
		public override void OnEscape()
		{
			// While the transfer notice popup is open, Escape dismisses the popup instead of
			// running the base Escape behavior.
			if (m_transitNoticePopupUI != null)
			{
                // ポップアップ終了トランジション中は無視
                if (!m_transitNoticePopupUI.IsDisappearing())
				{
                    m_transitNoticePopupUI.Disappear
					(
						delegate()
						{
                            m_transitNoticePopupUI = null;
                            // Saving this flag on close makes Task_ShowTransitNoticePopUp return
                            // true on its next call, and the popup is never shown again.
                            m_saveData.bTransitNotice = true;
                            m_saveData.Save();
						}
					);
				}
			}
			else
			{
                base.OnEscape();
			}
		}

        #region ボタンイベントハンドラ
		/// <summary>
		/// ホーム画面に戻った際の追加処理.
		/// </summary>
		private void OnEnterHome()
		{
		}

		/// <summary>
		/// インフォメーションボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonInformation(UIEventData data)
		{
			BomUIComponent.GotoInformation();
		}

        /// <summary>
        /// プレゼントボタン押下
        /// </summary>
        /// <param name="data">イベントデータ</param>
		private void OnButtonGift(UIEventData data)
        {
			BomUIComponent.GotoGift();
        }

        /// <summary>
        /// 実績ボタン押下
        /// </summary>
        /// <param name="data">イベントデータ</param>
		private void OnButtonAchievement(UIEventData data)
        {
			BomUIComponent.GotoAchievement();
        }

		/// <summary>
		/// アイテムショップボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonItemShop(UIEventData data)
		{
			GotoItemShopSequence();
		}

		/// <summary>
		/// ランキングボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonRanking(UIEventData data)
		{
			BomUIComponent.GotoRanking();
		}

		/// <summary>
		/// 設定ボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonSettings(UIEventData data)
		{
			BomUIComponent.GotoSetting();
		}

		/// <summary>
		/// コンピュータ対戦ボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonComBattle(UIEventData data)
		{
			// The tutorial flag is passed along, so computer battle can tell whether it was
			// entered from the home tutorial.
			BomUIComponent.GotoComBattle(m_isHomeTutorial);
		}

		/// <summary>
		/// オンライン対戦ボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonOnlineBattle(UIEventData data)
		{
			BomUIComponent.GotoOnline();
		}

        /// <summary>
        /// フレンド対戦ボタン押下
        /// </summary>
        /// <param name="data">イベントデータ</param>
        private void OnButtonFriendBattle(UIEventData data)
        {
            GotoFriendBattleSequence();
		}

        /// <summary>
        /// イベントボタン押下
        /// </summary>
        /// <param name="data">イベントデータ</param>
        private void OnButtonEvent(UIEventData data)
        {
            // イベントウェブビューへ飛ばす
            if (!string.IsNullOrEmpty(m_nowCampaignData.value2))
            {
                // Nothing happens when the campaign has no URL in value2.
                GotoWebviewSequence(m_nowCampaignData.value2);
            }
		}

		/// <summary>
		/// 練習ボタン押下
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonPractice(UIEventData data)
		{
			GotoPracticeBattleSequence(10000);
		}
        #endregion

		/// <summary>
		/// シーン開始タスク
		/// </summary>
		/// <param name="tThis">タスク実行管理用クラス</param>
		/// <param name="nExecNum">呼ばれた回数</param>
		/// <param name="fExecSec">経過時間</param>
		/// <param name="tParam">ユーザーパラメータ</param>
		/// <returns>終了したかどうか</returns>
		private bool Task_StartScene(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// nExecNum is 1 on the first call, so StartScene is called once and later calls only
			// poll the flag its callback clears.
			if (nExecNum == 1)
			{
				m_hasTaskStartScene = true;
				StartScene (
					delegate()
					{
						m_hasTaskStartScene = false;
					}
				);
			}

			return !m_hasTaskStartScene;
        }

        /// <summary>
        /// Task_ShowInformationPopUp 処理のタスク
        /// </summary>
        /// <param name="tThis">タスク実行管理用クラス</param>
        /// <param name="nExecNum">呼ばれた回数</param>
        /// <param name="fExecSec">経過時間</param>
        /// <param name="tParam">ユーザーパラメータ</param>
        /// <returns>終了したかどうか</returns>
		private bool Task_ShowInformationPopUp(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
	    {
		    if( nExecNum == 1 )
		    {
				// The flag starts cleared, so with no notice badge the task finishes on its first
				// call without any request.
				m_hasTaskShowInformationPopUp = false;

				// NEW マークが表示されているか
				ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
				HomeData homeData = serverData.homeData;
				if (homeData.GetBadge("notice") > 0)
				{
					// m_isInformationConnectiong is set here and cleared in
					// OnGetNewsListRequestEnd; nothing else reads it.
					m_isInformationConnectiong = true;
					BomWebApi.Request<NewsListData> ("home.GetNewsList",
						 delegate (BomWebApiError error, NewsListData datas)
						{
							OnGetNewsListRequestEnd(error, datas);
						});
					// The task stays unfinished until OnGetNewsListRequestEnd clears this flag,
					// either at once on an error or an empty list, or when the popup closes.
					m_hasTaskShowInformationPopUp = true;
				}
		    }

		    return !m_hasTaskShowInformationPopUp;
	    }


        /// <summary>
        /// 引き継ぎ確認ポップアップ表示タスク
        /// </summary>
        /// <param name="tThis">タスク実行管理用クラス</param>
        /// <param name="nExecNum">呼ばれた回数</param>
        /// <param name="fExecSec">経過時間</param>
        /// <param name="tParam">ユーザーパラメータ</param>
        /// <returns>終了したかどうか</returns>
        private bool Task_ShowTransitNoticePopUp(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // 表示しているか
            if (m_saveData.bTransitNotice)
            {
                // Once the notice has been dismissed and saved, this task finishes at once on
                // every later entry.
                return true;
            }

            if (nExecNum == 1)
            {
                 // The popup is built only on the first call. Every later call returns false,
                 // which holds the task queue until OnEscape saves bTransitNotice.
                 m_transitNoticePopupUI = InstantiateBootUI("UI.TransitNoticePopup");

                m_transitNoticePopupUI.GetUIComponent("text.Message2").SetTextAlignment(TextAnchor.MiddleCenter);

                m_transitNoticePopupUI.GetUIComponent("button.Ok").AddDecideEventListener(OnButtonTransitNoticeOk);

                // 強調色
                Color chokeColor = new Color(1.0f, 0.7f, 0.2f, 1.0f);

                // 引き継ぎコード ラベル
                UIComponent label = m_transitNoticePopupUI.GetUIComponent("label.PlayerCode");
                label.SetTextColor(chokeColor);

                // ラベル
                label = m_transitNoticePopupUI.GetUIComponent("text.PlayerCode");
                label.SetTextColor(chokeColor);
                // The code text shows the saved player id, in the same highlight color as its
                // label.
                label.SetText(m_saveData.playerId);

                // 引き継ぎパスワード ラベル
                label = m_transitNoticePopupUI.GetUIComponent("label.TakeOverCode");
                label.SetTextColor(chokeColor);

                // ラベル
                label = m_transitNoticePopupUI.GetUIComponent("text.TakeOverCode");
                label.SetTextColor(chokeColor);

                // While publishing is reported, the password text is masked with asterisks;
                // otherwise the saved password is shown.
                if (BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
                {
                    label.SetText("*****");
                }
                else
                {
                    label.SetText(m_saveData.password);
                }

                // ポップアップ表示開始
                m_transitNoticePopupUI.Appear();
            }

            return false;
        }

        /// <summary>
        /// 引き継ぎポップアップ OK押下
        /// </summary>
        /// <param name="data">イベントデータ</param>
        private void OnButtonTransitNoticeOk(UIEventData data)
        {
            // The OK button takes the same path as Escape, so both close the popup and save the
            // flag the same way.
            OnEscape();
        }

		/// <summary>
		/// インタースティシャル広告表示タスク
		/// </summary>
		/// <param name="tThis">タスク実行管理用クラス</param>
		/// <param name="nExecNum">呼ばれた回数</param>
		/// <param name="fExecSec">経過時間</param>
		/// <param name="tParam">ユーザーパラメータ</param>
		/// <returns>終了したかどうか</returns>
		private bool Task_ShowInterstitial(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (nExecNum == 1)
			{
				// コイン・ハートが 0 の場合しか広告は出さない
				if (!BomUIComponent.HasCoinForFriendBattle() &&
				    !BomUIComponent.HasCoinForOnlineBattle() &&
				    !BomUIComponent.HasHeart())
				{
                    m_hasShowInterstitial = true;
					BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(BomType.AD_LOCATION.AdInterstitialMin,
						delegate(bool success)
						{
							// The task waits for the ad callback, whether or not the ad succeeded,
							// before letting later tasks run.
							m_hasShowInterstitial = false;
						});
				}
				else
				{
					m_hasShowInterstitial = false;
				}
			}

			return !m_hasShowInterstitial;
		}

		/// <summary>
		/// ホームAPI情報取得タスク
		/// </summary>
		/// <param name="tThis">タスク実行管理用クラス</param>
		/// <param name="nExecNum">呼ばれた回数</param>
		/// <param name="fExecSec">経過時間</param>
		/// <param name="tParam">ユーザーパラメータ</param>
		/// <returns>終了したかどうか</returns>
		private bool Task_GetHomeData(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (nExecNum == 1)
			{
				m_hasGetHomeData = true;
				m_isGetHomeDataConnectiong = true;
				// StartConnecting gets a lambda rather than a value, so it can keep polling the
				// field and stop once the request callback clears it.
				this.m_uiController.StartConnecting(() => m_isGetHomeDataConnectiong);
				// The request is sent with data_type set to "1". The callback clears both flags
				// even when error is non-null, so a failed fetch does not stall the task queue.
				BomWebApi.Request("home.GetData",
					delegate (BomWebApiError error)
					{
						m_isGetHomeDataConnectiong = false;
						m_hasGetHomeData = false;
					},
						"data_type", "1");
			}

			return !m_hasGetHomeData;
		}

        /// <summary>
        /// BomberNewsが有るなら表示するタスク
        /// </summary>
        /// <param name="tThis">タスク実行管理用クラス</param>
        /// <param name="nExecNum">呼ばれた回数</param>
        /// <param name="fExecSec">経過時間</param>
        /// <param name="tParam">ユーザーパラメータ</param>
        /// <returns>終了したかどうか</returns>
		private bool Task_BomberNews(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (nExecNum == 1)
            {
                m_hasBomberNews = false;
				ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
				// The "bomber_news" badge value serves as a version. The news screen opens when it
				// differs from the saved one.
				int bomberNewVersion = serverData.homeData.GetBadge("bomber_news");
				if (m_saveData.bomberNewVersion != bomberNewVersion)
                {
                    m_hasBomberNews = true;
					// The new version is saved before the screen opens, so each value is shown
					// once. For example, saved 3 and server 4 shows the screen and stores 4; the
					// next entry with 4 skips it.
					m_saveData.bomberNewVersion = bomberNewVersion;
                    m_saveData.Save();

					BomberNewsSequence.StartSequence
					(	false
						, delegate()
						{
							m_hasBomberNews = false;
							// The home UI is refreshed after the news screen closes, since the
							// badges may have changed while it was open.
							OnUpdateSceneUI();
						}
					);
                }
            }

            return !m_hasBomberNews;
        }

        /// <summary>
        /// URLScheme起動時のURLが有るなら処理するタスク
        /// </summary>
        /// <param name="tThis">タスク実行管理用クラス</param>
        /// <param name="nExecNum">呼ばれた回数</param>
        /// <param name="fExecSec">経過時間</param>
        /// <param name="tParam">ユーザーパラメータ</param>
        /// <returns>終了したかどうか</returns>
        private bool Task_URLScheme(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // When the server disables URL schemes, the task finishes without popping the stored
            // URL.
            if (!BomGameEngine.GetCommonWork().ServerData.serverParams.urlSchemeEnable)
            {
                return true;
            }

            // The URL is popped, so it is handled on only one home entry.
            string url = BomSocial.PopURLScheme();
            if (!string.IsNullOrEmpty(url))
            {
                BomURLScheme.Run(url,
                                 delegate(System.Action onFinish, bool closeFlag)
                                 {
                                     // The action goes ahead only when the player answers yes,
                                     // which calls onFinish; any other answer leaves it undone.
                                     PopupSequence.OpenYesNoPopup("lang:urlScheme.change", "lang:text.check",
                                     delegate()
                                     {
                                                     onFinish();
                                     },
                                     null, null, null, null);
                                 }
                    );
            }

            // The task finishes right after handing off the URL and does not wait for the
            // confirmation popup.
            return true;
        }

        /// <summary>
        /// インフォーメーション情報取得完了時の処理
        /// </summary>
        /// <param name="error">エラー</param>
        /// <param name="datas">ポップアップ表示の必要なニュースリスト</param>
        private void OnGetNewsListRequestEnd(BomWebApiError error, NewsListData datas)
        {
            m_isInformationConnectiong = false;

            // On error, no popup is shown and the pending information task is released.
            if (error != null)
            {
                m_hasTaskShowInformationPopUp = false;
                return;
            }

            // NEWマークと同じ条件
            List<NewsData> newsDatas = datas.newsList.Where(
                news =>
                    {
                        // Only unread news of kind 99 or 2 is kept; this matches the rule for the
                        // NEW mark.
                        return 
                            !news.read
							&&
								(news.kind == 99 ||
								 news.kind == 2)
							;}).ToList();

            // If no news passes the filter, the task is released without a popup.
            if (!newsDatas.Any())
            {
                m_hasTaskShowInformationPopUp = false;
                return;
            }

            // ポップアップシーケンス
            m_homeUI.SetInteractable(false); // ポップアップ表示中はボタン操作を無効化
            // The popup is pushed with Add, and home buttons stay disabled until onClose. onClose
            // restores them, releases the information task and refreshes the badges.
            BomGameEngine.GetInstance().GetSequenceManager().Add(
                new InformationPopupSequence(
                    new InformationPopupSequence.ParamsInfo
                    {
                        newsDatas = newsDatas,
                        onClose = () =>
                        {
                            m_homeUI.SetInteractable(true);
                            m_hasTaskShowInformationPopUp = false;
							OnUpdateSceneUI();
                        }
                    }));
        }
	}
}
