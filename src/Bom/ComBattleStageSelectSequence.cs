/*
 * Drives the single-player stage map: it loads one page of stage sections from the server, lays
 * them out on a horizontal scroll view, and opens a detail popup from which a battle is started.
 * Loading is a fixed callback chain: LoadStageSection, RequestSectionData,
 * OnRequestSectionDataEnd, RequestStageData, then UpdateSection, and finally the LoadStageSection
 * callback sets m_isLoaded. OnUpdate does nothing beyond running tasks until that flag is set.
 * After that it handles L/R button visibility, eased auto-scrolling and section culling each
 * frame. m_battleParameter is shared between the popup, the item toggles and the battle start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LORBERIA;

namespace Bom
{
	public partial class ComBattleStageSelectSequence : BomSequenceBase
	{
		/// <summary>
		/// A page holds NUM_SECTION sections of NUM_STAGE stages, so one page spans 20 stage ids;
		/// all page and section id conversions below depend on these two values.
		/// </summary>
		public const int NUM_SECTION = 2;
		public const int NUM_STAGE = 10;

		/// <summary>
		/// Fractions of the select canvas height reserved above and below the route rows in
		/// GetStageItemHeight; SECTION_TOP_MARGIN is also reused as the delay in seconds between
		/// the steps of OnRequestSectionDataEnd.
		/// </summary>
		public const float SECTION_TOP_MARGIN = 0.2f;
		public const float SECTION_BOTTOM_MARGIN = 0.05f;
		/// <summary>
		/// Number of vertical route rows; it is also the number of exit routes stored after the
		/// NUM_STAGE stage routes in each section's route lists.
		/// </summary>
		public const int SECTION_ROUTE_DIV = 4;

		/// <summary>
		/// Default window, in sections, that RequestStageData looks before and after the requested
		/// section; SECTION_REQUEST_OFFSET is the narrower backward window used on the forced
		/// initial load.
		/// </summary>
		public const int SECTION_REQUEST_RANGE = 3;
		public const int SECTION_REQUEST_OFFSET = -2;
		public const int SECTION_REQUEST_NUM = 4;

		/// <summary>
		/// Sort order passed to StartLoading while a tutorial runs, so the loading display sits
		/// above the tutorial overlay; otherwise -1 is passed.
		/// </summary>
		private const int TUTORIAL_LOADING_ORDER = 10000;

		/// <summary>
		/// Duration of one eased auto-scroll; also the click interval given to the L and R buttons,
		/// so they cannot retrigger during a scroll.
		/// </summary>
		private const float AUTO_SCROLL_TIME = 0.35f;
		/// <summary>
		/// Normalized scroll positions treated as the right and left ends; SCROLL_LIMIT_PREV also
		/// serves as the threshold below which m_tapLockTime counts as expired.
		/// </summary>
		private const float SCROLL_LIMIT_NEXT = 0.999f;
		private const float SCROLL_LIMIT_PREV = 0.001f;
		/// <summary>
		/// Largest normalized distance an auto-scroll animates over: scrolls starting farther away
		/// first jump to this distance from the target.
		/// </summary>
		private const float SCROLL_IN_DELTA = 0.25f;
		private const float SCROLL_LIMIT_DELTA_L = 0.09f;
		private const float SCROLL_LIMIT_DELTA_R = 0.05f;
		/// <summary>
		/// Offsets, in sections, subtracted from the last unlocked stage's position to get
		/// m_latestPosition and m_latestPositionOver, the points the view is pulled back to when
		/// there is no next page.
		/// </summary>
		private const float LATEST_POSITION = 0.3f;
		private const float LATEST_POSITION_OVER = 0.5f;
		private const float EFFECT_STAR_INTERVAL = 0.5f;

		private enum TASK_TYPE
		{
			SYSTEM = 0,
			MAX_NUM
		};

		private enum TUTORIAL_TYPE
		{
			NONE = 0,
			FIRST,
			NEXT,
			BOM_CHAR_GET,
		}

		private enum VIDEOAD_TYPE
		{
			FIRE_RADAR = 0,
			HEART,
			ITEM,
			NON,
		}

		/// <summary>
		/// Arguments handed from ChangeSequence to OnInitialize through the sequence parameter; a
		/// missing parameter is replaced by a default instance.
		/// </summary>
		public class ParamsInfo
		{
			public int lastPlayedStageId = 0;
			public bool isStartOpen = false;
			public int clearStageId = 0;
			public int clearRankBefore = 0;
			public int clearRankAfter = 0;
		}
		private ParamsInfo m_paramsInfo = null;

		//------------------------------------
		// セーブデータ
		//------------------------------------
		private SaveData saveData = null;

		public enum SectionState
		{
			NeedLoad = 0,
			Loading,
			Loaded,
			Locked,
		}
		/// <summary>
		/// One section of NUM_STAGE stages on the map; state is advanced from NeedLoad by
		/// RequestStageData and UpdateSection.
		/// </summary>
		public class StageSection
		{
			public int sectionId;
			public int baseStageId;
			public int endStageId;
			public SectionState state = SectionState.NeedLoad;
			public UICanvas fgUI = null;
			public UICanvas bgUI = null;
			public UIComponentList routes = null;
			public UIComponentList routesOff = null;
			public List<StageItem> items = null;
		}
		/// <summary>
		/// UI handles and server data for one stage node; stageData stays null until a GetStageData
		/// response for its section arrives.
		/// </summary>
		public class StageItem
		{
			public int stageId = 0;
			public int sectionId = 0;
			public UIComponent stageItemUI = null;
			public UIComponent pointItemUI = null;
			public UIComponent bgUI = null;
			public UIComponent textStageName = null;
			public UIComponent imageNew = null;
			public UIComponent imageSpark = null;
			public UIComponentList imageBgList = null;
			public UIComponentList imageStarList = null;
			public UIComponent imageBgRule = null;
			public UIComponent imageRule = null;
			public UIComponent imageMessage = null;
			public UIComponent textMessage = null;
			public UIComponent objectRoute = null;
			public UIComponent objectRouteOff = null;
			public ComBattleStageDetailData stageData = null;
			public bool isNew = false;
			public bool isActive = false;
			public bool isCleared = false;

		}
		/// <summary>
		/// Background choices for a stage node: UpdateSection selects 1 to 3 for a cleared rank and
		/// 4 for any other rank value.
		/// </summary>
		public enum BgState
		{
			ClearRank1 = 1, 
			ClearRank2 = 2, 
			ClearRank3 = 3, 
			Enabled = 4, 
			Disabled = 5,
		}
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		private BomUIController m_uiController = null;
		private AdManager m_adManager = null;
		private UICanvas m_selectUI = null;
		private UIComponent m_scroll = null;
		private UIComponent m_container = null;
		private UIComponent m_objectLoading = null;
		private UIComponent m_buttonNext = null;
		private UIComponent m_buttonPrev = null;
		private UIComponent m_buttonL = null;
		private UIComponent m_buttonR = null;
		private UIComponent m_imageRader = null;
		private UIComponent m_buttonBack = null;
		private ScrollRect m_scrollRect = null;

		private UICanvas m_avatarCutinUI = null;
		private UIComponent m_textEncountPercent = null;
		private UIComponent m_imageFortune = null;
		private UIComponent m_imageCharacter = null;
		private UIComponent m_objectSelected = null;
		private UIComponent m_imageFinger = null;
		private UIComponentList m_starEffects = null;
		private GameObject m_avatarCutinGameObject = null;
		private int m_avatarCutinStageNr = 0;
		/// <summary>
		/// Local offset of the avatar cut-in relative to the stage node it is parented to;
		/// reapplied whenever CullingSection reshows a section.
		/// </summary>
		private Vector3 m_avatarCutinOffset = new Vector3(70, -90, 0);

		private UICanvas m_bonusUI = null;
		private UIComponent m_buttonBonusStage = null;

		private UICanvas m_stagePopupUI = null;
		private BomUIComponentList m_imageStageNumberChar = null;
		private UIComponent m_textStageEnemy = null;
		private UIComponent m_textStageAbout = null;
		private UIComponent m_imageRule = null;
		private UIComponent m_textRule = null;
		private UIComponent m_textStageBestTime = null;
		private UIComponentList m_imageStageClearRanks = null;
		private UIComponent m_buttonStagePlay = null;
		private UIComponent m_buttonStageClose = null;
		private UICanvas m_tutorialSingle = null;
		/// <summary>
		/// Header of the stage shown in the popup; null until GetStageHeaderDataResult succeeds,
		/// and the Play button stays non-interactable while it is null.
		/// </summary>
		private StageHeaderAssetData.StageHeaderData m_stageHeaderData = null;

		// 表示制御用情報
		private BattleParameter m_battleParameter = new BattleParameter();
		/// <summary>
		/// Sections of the loaded page in ascending sectionId order; GetStageSection and
		/// GetStageItem rely on that order for their range checks.
		/// </summary>
		private List<StageSection> m_stageSectionList = new List<StageSection>();
		/// <summary>
		/// Maps each clickable stage node to its item; only stages up to lastUnlockedStage are
		/// added, so taps on locked stages are ignored by OnButtonStageSelect.
		/// </summary>
		private Dictionary<UIComponent, StageItem> m_stageItemMap = new Dictionary<UIComponent, StageItem>();
		/// <summary>
		/// Section index under the scroll view at the last culling; -1 forces CullingSection to run
		/// on the next frame after a load.
		/// </summary>
		private int m_currentSectionIndex = -1;
		private bool m_isLoading = false;
		private bool m_isLoaded = false;
		private bool m_isErrorStop = false;
		private TUTORIAL_TYPE m_tutorial = TUTORIAL_TYPE.NONE;
		/// <summary>
		/// Normalized scroll position stored when sleeping into the diamond shop; negative means
		/// none was stored.
		/// </summary>
		private float m_sleepPosition = -1.0f;
		/// <summary>
		/// Normalized positions of the last unlocked stage minus LATEST_POSITION and
		/// LATEST_POSITION_OVER sections, clamped to 0..1; 1.0 when that stage has no item.
		/// </summary>
		private float m_latestPosition = 1.0f;
		private float m_latestPositionOver = 1.0f;
		private bool m_hasNextPage = false;
		private bool m_hasPrevPage = false;
		private float m_autoScrollFrom = 0;
		private float m_autoScrollTo = 0;
		private float m_autoScrollTime = 0;
		private bool m_initedNewStageOpend = false;
		/// <summary>
		/// Seconds during which stage taps and tutorial dismissal are ignored; counted down in
		/// OnUpdate.
		/// </summary>
		private float m_tapLockTime = 0f;
		private bool m_isBonusEnabled = true;
		private List<UIComponent> m_stagePops = new List<UIComponent>();
		/// <summary>
		/// Set when the user starts dragging; OnButtonL uses it to choose the looser pull-back
		/// check and then clears it.
		/// </summary>
		private bool m_isDragged = false;
		/// <summary>
		/// Cleared stage and its rank before and after the battle, kept for the star count task;
		/// zero when no rank change is to be shown.
		/// </summary>
		private int m_clearStageId = 0;
		private int m_clearRankBefore = 0;
		private int m_clearRankAfter = 0;
		private VideoADsButton m_VideoAds = null;
		private BomUIComponent.EncountPercentInfo m_encountPercentInfo = new BomUIComponent.EncountPercentInfo();
		private UIComponentList m_itemStars = null;
		private UIComponentList m_cutinStars = null;
		/// <summary>
		/// Index of the last star flashed by Task_CountStar.
		/// </summary>
		private int m_starCount = 0;
		/// <summary>
		/// Cleared while a tutorial overlay blocks scrolling so OnUpdate hides both arrow buttons.
		/// </summary>
		private bool m_isVisibleLR = true;

		public ComBattleStageSelectSequence() : base( null ) { }
		public ComBattleStageSelectSequence( System.Object tParam ) : base( tParam ) { }

		/// <summary>
		/// Entry point for switching to this screen; the values travel as a ParamsInfo parameter of
		/// the new sequence.
		/// </summary>
		public static void ChangeSequence(int lastPlayedStageId = 0, bool isStartOpen = false,
			int clearStageId = 0, int clearRankBefore = 0, int clearRankAfter = 0)
		{
			var paramsInfo = new ParamsInfo()
			{
				lastPlayedStageId = lastPlayedStageId,
				isStartOpen = isStartOpen,
				clearStageId = clearStageId,
				clearRankBefore = clearRankBefore,
				clearRankAfter = clearRankAfter,
			};
			BomGameEngine.GetInstance().GetSequenceManager().Change( new ComBattleStageSelectSequence( paramsInfo ) );
		}

		// 初期化
		public override void OnInitialize( Sequence tPreSeq )
		{
			BomGameEngine bomGameEngine = BomGameEngine.GetInstance();
			saveData = BomGameEngine.GetCommonWork().SaveData;
			m_adManager = bomGameEngine.GetAdManager();

			bomGameEngine.EnableApplicationExceptionHandler();

			// A wrong or missing parameter type falls back to default values, which means no last
			// stage, no start popup and no star count.
			m_paramsInfo = (GetParam() as ParamsInfo) ?? new ParamsInfo();

			base.OnInitialize( tPreSeq );

			BomGameEngine.GetCommonWork().PlayData.Clear();
			TempData tempData = BomGameEngine.GetCommonWork().TempData;
			// Without a last played stage the saved return position is dropped, so the map opens
			// at the last unlocked stage instead of a previous bonus battle position.
			if (m_paramsInfo.lastPlayedStageId <= 0) {
				tempData.lastStageId = 0;
				tempData.lastStagePosition = 0.0f;
			}

			m_uiController = bomGameEngine.GetUIController();
			m_selectUI = InstantiateSceneUI( "UI.ComBattleStageSelectScroll" );
			m_scroll = m_selectUI.GetUIComponent( "UI.StageSelect.Scroll" );
			m_container = m_selectUI.GetUIComponent( "UI.StageSelect.Container" );
			m_objectLoading = m_selectUI.GetUIComponent( "object.Loading" );
			m_buttonNext = m_selectUI.GetUIComponent( "button.NextStage" );
			m_buttonPrev = m_selectUI.GetUIComponent( "button.PrevStage" );
			m_buttonL = m_selectUI.GetUIComponent( "button.L" );
			m_buttonR = m_selectUI.GetUIComponent( "button.R" );
			m_imageRader = m_selectUI.GetUIComponent( "image.FlameGuide" );
			m_buttonBack = m_selectUI.GetUIComponent( "button.Back" );
			m_scrollRect = m_scroll.gameObject.GetComponent<ScrollRect>();
			m_buttonNext.AddDecideEventListener( OnButtonNext );
			m_buttonPrev.AddDecideEventListener( OnButtonPrev );
			// L and R use a click interval equal to AUTO_SCROLL_TIME, so a second press cannot
			// arrive while the previous scroll is still animating.
			m_buttonL.AddDecideClickEventListener( OnButtonL, 0, AUTO_SCROLL_TIME );
			m_buttonR.AddDecideClickEventListener( OnButtonR, 0, AUTO_SCROLL_TIME );
			m_buttonL.SetVisibility( false );
			m_buttonR.SetVisibility( false );
			m_scroll.AddBeginDragEventListener( OnDragScroll );
			m_bonusUI = InstantiateSceneUI( "UI.ComBattleStageSelect.ButtonBonus" );
			m_buttonBonusStage = m_bonusUI.GetUIComponent( "button.BonusStage" );
			m_buttonBonusStage.AddDecideEventListener( OnButtonBonusStage, 0.35f );
			m_buttonBack.AddDecideEventListener( OnButtonBack );
			m_objectLoading.SetVisibility( false );

			m_stagePopupUI = InstantiateSceneUI( "UI.ComBattleStageSelectPopup" );
			m_textStageEnemy = m_stagePopupUI.GetUIComponent( "text.Enemy" );
			m_textStageAbout = m_stagePopupUI.GetUIComponent( "text.About" );
			m_imageRule = m_stagePopupUI.GetUIComponent( "image.RuleIcon" );
			m_textRule = m_stagePopupUI.GetUIComponent( "text.Rule" );
			m_textStageBestTime = m_stagePopupUI.GetUIComponent( "text.BestTime" );
			m_imageStageClearRanks = m_stagePopupUI.GetUIComponentList( "image.ClearRank" );
			m_buttonStagePlay = m_stagePopupUI.GetUIComponent( "button.Play" );
			m_buttonStageClose = m_stagePopupUI.GetUICanvas( "UI.Popup" ).GetUIComponent( "base" );
			m_imageStageNumberChar = new BomUIComponentList();
			m_stagePopupUI.GetUIComponentList( m_imageStageNumberChar, "stageNumber_char" );
			InitializeItemUI( m_stagePopupUI );
			// Popup item toggles start enabled; the fourth flag is passed as false here and again
			// after each header load.
			ResetItemUI( true, true, true, false );
			m_buttonStagePlay.AddDecideEventListener( OnButtonStagePlay,
				0, 1,
				OnButtonStagePlayInteraction );
			m_buttonStageClose.AddDecideDownEventListener( OnButtonStageClose, 0, 1 );
			// The popup starts hidden and is shown only by OpenStagePopup.
			m_stagePopupUI.Disappeared();
			m_VideoAds = VideoADsButton.Create(this, m_stagePopupUI, OnFinishVideoAds);

			m_battleParameter = new BattleParameter();
			m_uiController.PlayBGM( USnd.USndDefine.Label.BG_MENU );
			m_uiController.ClearClickEffect();
			m_tutorial = CheckTutorial();

			// ロード開始クラス
			int sceneStageId = BomGameEngine.GetCommonWork().ServerData.userProfileData.lastUnlockedStage;
			if (tempData.lastStageId > 0) {
				sceneStageId = tempData.lastStageId;
			} else if (m_paramsInfo.lastPlayedStageId > 0) {
				sceneStageId = Mathf.Min(m_paramsInfo.lastPlayedStageId, sceneStageId);
			}
			int firstStageId = sceneStageId;
			// Any pending tutorial always starts at stage 1 regardless of the stored positions.
			if (m_tutorial != TUTORIAL_TYPE.NONE) {
				firstStageId = 1;
			}
			int clearStageId = 0;
			int clearRankBefore = 0;
			int clearRankAfter = 0;
			// The star count is kept only when the rank changed and at least one side is positive;
			// for example before 2 and after 2 is skipped, while before 0 and after 3 is kept.
			if (m_paramsInfo.clearStageId > 0 && m_paramsInfo.clearRankBefore != m_paramsInfo.clearRankAfter) {
				if (m_paramsInfo.clearRankBefore > 0 || m_paramsInfo.clearRankAfter > 0) {
					clearStageId = m_paramsInfo.clearStageId;
					clearRankBefore = m_paramsInfo.clearRankBefore;
					clearRankAfter = m_paramsInfo.clearRankAfter;
				}
			}
			OnUpdateSceneUI();
			LoadStageSection(firstStageId, clearStageId, clearRankBefore, clearRankAfter);
		}

		// 更新
		public override void OnUpdate()
		{
			// Only task type 0 (SYSTEM) is executed, since nMax is 1 and TASK_TYPE has that one
			// type.
			for (int kType = 0, nMax = 1  ; kType < nMax ; kType ++ ) {
				m_taskManager.Execute( kType, true );
			}

			// Tap lock counts down every frame, even while loading.
			if (m_tapLockTime > 0) {
				m_tapLockTime -= Time.deltaTime;
			}
			if (!m_isLoaded) {
				return;
			}

			// Arrows are shown only when there is room to scroll: left above 0.001, right below
			// 0.999 and at most 0.05 before m_latestPositionOver.
			float x = GetNormalizedScrollPosition();
			bool enableLeft = m_isVisibleLR && (x > SCROLL_LIMIT_PREV);
			bool enableRight = m_isVisibleLR && (x < SCROLL_LIMIT_NEXT && x <= m_latestPositionOver - SCROLL_LIMIT_DELTA_R);
			if (enableLeft != m_buttonL.GetVisibility()) {
				m_buttonL.SetVisibility(enableLeft);
			}
			if (enableRight != m_buttonR.GetVisibility()) {
				m_buttonR.SetVisibility(enableRight);
			}

			// Ease-out scroll: t runs 0 to 1 over AUTO_SCROLL_TIME and sin(pi/2*t) moves the view
			// quickly at first. Halfway, at t=0.5, sin(pi/4)=0.707, so the view is about 71
			// percent of the way to m_autoScrollTo.
			if (m_autoScrollTime > 0) {
				m_autoScrollTime = Mathf.Max(0, m_autoScrollTime - Time.deltaTime);
				float t = (AUTO_SCROLL_TIME - m_autoScrollTime) / AUTO_SCROLL_TIME;
				float t3 = Mathf.Sin((float)Math.PI / 2 * t);
				float value = (m_autoScrollTo - m_autoScrollFrom) * t3 + m_autoScrollFrom;
				SetNormalizedScrollPosition(value);
			}

			// Section index is the normalized position times the section count, truncated; with 2
			// sections, x=0.6 gives 1.2 and therefore index 1.
			int sectionIndex = (int)GetScrollPosition();
			if (m_currentSectionIndex != sectionIndex) {
				m_currentSectionIndex = sectionIndex;
				CullingSection(m_currentSectionIndex);
			}
		}

		// 終了
		public override void OnTerminate()
		{
			base.OnTerminate();
		}

		// 下位システムでシーケンス開始要求が出たので、司令塔システムが休眠に入った
		public override void OnSleep( Sequence tChildSeq )
		{
			// A tutorial overlay is destroyed when another sequence takes over, and scrolling, the
			// arrows and taps are re-enabled so nothing stays blocked on return.
			base.OnSleep( tChildSeq );
			if (m_tutorialSingle != null) {
				MonoBehaviour.Destroy(m_tutorialSingle.gameObject);
				m_tutorialSingle = null;
				m_scrollRect.enabled = true;
				m_isVisibleLR = true;
				m_tapLockTime = 0;
			}

			if (m_tutorial != TUTORIAL_TYPE.NONE) {
				m_uiController.ResetBlindOrder();
			}

			// Only the diamond shop saves the position here; FixSceneUI restores it after that
			// shop returns.
			if (tChildSeq is DiamondShopSequence) {
				m_sleepPosition = GetNormalizedScrollPosition();
			}
		}

		// 下位システムで終了要求が出たので、司令塔システムが復帰した
		public override void OnReturn( Sequence tChildSeq )
		{
			base.OnReturn( tChildSeq );
			// A popup caught mid-transition, neither appeared nor disappeared, is forced closed
			// and its item choices are saved.
			if (!m_stagePopupUI.IsDisappeared() && !m_stagePopupUI.IsAppeared()) {
				m_stagePopupUI.Disappeared();
				SaveItemUI();
			}
			m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

			if (tChildSeq is DiamondShopSequence) {
				FixSceneUI();
			}
			OnUpdateSceneUI();
		}

		/// <summary>
		/// Restores the scroll position after returning from the diamond shop. The position is
		/// first set 0.00001 off and then, 0.25 s later, to the stored value, so the final
		/// assignment always differs from the one before it. Without a stored position the current
		/// one is used.
		/// </summary>
		protected override void FixSceneUI()
		{
			if (m_sleepPosition < 0) {
				m_sleepPosition = GetNormalizedScrollPosition();
			}
			var nextPosition = m_sleepPosition;
			SetNormalizedScrollPosition(nextPosition - 0.00001f);
			Invoke(0.25f, () => {
				SetNormalizedScrollPosition(nextPosition);
			});
		}

		// シーンのUI情報を更新する
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			m_uiController.DisableBg();
			m_uiController.EnableUserStatus();
			UpdateItemUI();
			UpdateAvatarCutinUI();

			// UI情報を更新する
			m_imageStageNumberChar.SetNumberImageText(string.Empty);
			m_imageRule.SetImage(null);
			m_textRule.SetText("-");
			m_textStageBestTime.SetText("-");
			m_imageStageClearRanks.Select(-1);
			if (m_battleParameter.stageData != null) {
				var ruleId = m_battleParameter.stageData.rule;
				m_imageStageNumberChar.SetNumberImageText(m_battleParameter.stageData.stageId.ToString());
				var stageSituation = StageSituationAssetData.GetAsset(ruleId);
				if (stageSituation != null) {
					m_imageRule.SetVisibility(stageSituation.ruleIcon != null);
					if (stageSituation.ruleIcon != null) {
						m_imageRule.SetImage(stageSituation.ruleIcon);
					}
					m_textRule.SetText(stageSituation.ruleName);
				}
				if (m_battleParameter.stageData.userData != null) {
					var bestTime = m_battleParameter.stageData.userData.bestTime;
					var clearRank = m_battleParameter.stageData.userData.clearRank;
					m_textStageBestTime.SetText(GetUtility.FormatMicroSecondsBySecAndMSec(
						bestTime, "."));
					m_imageStageClearRanks.SetQuantity(clearRank);
				}
			}
			// Play becomes interactable only once the stage header has loaded.
			if (m_stageHeaderData != null) {
				m_textStageEnemy.SetText(m_stageHeaderData.numEnemy.ToString());
				m_textStageAbout.SetText(m_stageHeaderData.description);
				m_buttonStagePlay.SetComponentInteractable(true);
			}
			else {
				m_buttonStagePlay.SetComponentInteractable(false);
			}
			// Bonus button requires both the flag set by SetBonusBattleState and a positive bonus
			// count.
			if (m_buttonBonusStage != null) {
				if (m_isBonusEnabled) {
					m_buttonBonusStage.SetComponentInteractable(BomUIComponent.GetBonusNum() > 0);
				}
				else {
					m_buttonBonusStage.SetComponentInteractable(false);
				}
			}
		}

		/// <summary>
		/// Shows the fortune avatar when one is set, falling back to avatar 1 if the profile's id
		/// has no data; otherwise it hides the avatar and shows a pointing finger. The visibility
		/// checks keep the finger's looping animation from restarting on every refresh.
		/// </summary>
		private void UpdateAvatarCutinUI()
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			if (userProfileData.fortuneAvatarId != 0) {
				// アバター表示
				if (m_imageCharacter != null) {
					var avatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetAvatarData(userProfileData.fortuneAvatarId) ?? BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetAvatarData(1);
					m_imageCharacter.SetImage(avatarData.GetAvatarCatalogueAssetData().avatarImage);
				}
				if (m_objectSelected != null) {
					m_objectSelected.SetVisibility(true);
				}
				if (m_imageFinger != null && m_imageFinger.GetVisibility()) {
					m_imageFinger.SetVisibility(false);
				}
			}
			else {
				// タッチして占いアクションを促すUIを表示．アバターを非表示
				if (m_objectSelected != null) {
					m_objectSelected.SetVisibility(false);
				}
				if (m_imageFinger != null && !m_imageFinger.GetVisibility()) {
					m_imageFinger.SetVisibility(true);
					m_imageFinger.PlayAnimation("UI.Common.ScalingLoop_hand");
				}
			}
		}

		/// <summary>
		/// Chooses which rewarded-video location the popup's video button uses, testing in priority
		/// order and returning at the first match. The heart ad comes first, then item or start ads
		/// depending on saved search options, then ads for uncleared stages whose miss count has
		/// reached the configured count. If no case matches, the button's location is left
		/// unchanged.
		/// </summary>
		private void SetAdLocationToVideoButton()
		{
			// 広告から開いた際には他の条件を見ず広告へ
			if (m_adManager.IsShowADVideoButton(BomType.AD_LOCATION.AdSingleHeart)) {
				m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleHeart);
				return;
			}

			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			// On stages with fire radar built in, saved barrier, item or slot search options point
			// to the item ad; on other stages a saved fire radar option points to the start ad.
			if (m_battleParameter.stageData.fireRadarEnable != 0) {
				if ((saveData.enableBarrierSearch ||
						saveData.enableItemSearch ||
							saveData.enableSlotOn) == true) {
					m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleItem);
					return;
				}
			} else {
				if (saveData.enableFireRadar == true) {
					m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleStart);
					return;
				}
			}

			// バトル終了時にボムハートが残っているかはここでは判定の対象に含めない

			// バトル情報を取得
			if (m_battleParameter == null) {
				return;
			}
			if (m_battleParameter.stageData == null) {
				return;
			}
			if (m_battleParameter.stageData.userData == null) {
				return;
			}
			ComBattleStageDetailData.UserData userData = m_battleParameter.stageData.userData;

			if (userData.clear != 0) {
				// クリア済みは判定の対象に含めない
				return;
			}

			// Example: if AdManager.GetAdLocationCount gives 3 for the start ad, a stage without
			// fire radar and with 3 misses shows it, while one with 2 misses does not.
			if (m_battleParameter.stageData.fireRadarEnable != 0) {
				if (IsEnableShotItem()) {
					if (userData.miss >= AdManager.GetAdLocationCount(BomType.AD_LOCATION.AdSingleItem)) {
						if (m_adManager.IsShowADVideoButton(BomType.AD_LOCATION.AdSingleItem)) {
							m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleItem);
							return;
						}
					}
				}
			} else {
				if (userData.miss >= AdManager.GetAdLocationCount(BomType.AD_LOCATION.AdSingleStart)) {
					if (m_adManager.IsShowADVideoButton(BomType.AD_LOCATION.AdSingleStart)) {
						m_VideoAds.SetAdLocation(BomType.AD_LOCATION.AdSingleStart);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Applies a GetStageData response: marks sections loaded, makes unlocked stages clickable,
		/// sets the node background from the clear rank and shows rule icons. The summed miss
		/// counts of all received stages are stored in PlayData.nrLoses.
		/// </summary>
		private void UpdateSection(ComBattleStageData data)
		{
			int lastUnlockedStage = BomGameEngine.GetCommonWork().ServerData.userProfileData.lastUnlockedStage;
			int tutorialLoseNum = 0;
			for (int i = 0; i < data.stageData.Count; i++) {
				var stageData = data.stageData[i];
				ComBattleStageDetailData.UserData userData = null;
				// セクションのロード
				var section = GetStageSection(stageData.sectionId);
				if (section.state == SectionState.NeedLoad) {
					section.state = SectionState.Loaded;
				}

				// ステージアイテムの表示更新
				var stageItem = GetStageItem(stageData.stageId);
				if (stageItem == null) {
					continue;
				}
				if (stageData.stageId <= lastUnlockedStage) {
					// Listeners are cleared before adding so repeated updates of the same item do
					// not stack handlers; the 3 s interval blocks double taps.
					m_stageItemMap[stageItem.stageItemUI] = stageItem;
					stageItem.stageItemUI.ClearEventListeners();
					stageItem.stageItemUI.AddDecideClickEventListener(OnButtonStageSelect, 0, 3f);
				}
				stageItem.stageData = stageData;
				if (stageData.userData != null) {
					userData = stageData.userData;
					var clearRank = userData.clearRank;
					// Ranks 1 to 3 select the matching background; any other value, such as 0 for
					// uncleared, selects 4 (BgState.Enabled).
					if (clearRank < 1 || 3 < clearRank) {
						clearRank = 4;
					}
					stageItem.imageBgList.FixSelect(clearRank);
					tutorialLoseNum += userData.miss;
				}
				// Rule 1 gets no icon; other rules show one only if the situation asset has an
				// icon.
				if (stageItem.imageRule != null && stageItem.stageData.rule != 1) {
					StageSituationAssetData.SituationData stageSituation = StageSituationAssetData.GetAsset(stageItem.stageData.rule);
					if (stageSituation == null || stageSituation.ruleIcon == null) {
						stageItem.imageBgRule.FixVisibility(false);
						stageItem.imageRule.FixVisibility(false);
					} else {
						stageItem.imageBgRule.SetVisibility(true);
						stageItem.imageRule.SetVisibility(true);
						stageItem.imageRule.SetImage(stageSituation.ruleIcon);
					}
				}
			}
			BomGameEngine.GetCommonWork().PlayData.nrLoses = tutorialLoseNum;
		}

		/// <summary>
		/// Linear lookup guarded by a range check against the first and last section ids; returns
		/// null when the list is empty or the id is outside the page.
		/// </summary>
		private StageSection GetStageSection(int sectionId)
		{
			if (m_stageSectionList == null || m_stageSectionList.Count <= 0) {
				return null;
			}
			if (sectionId < m_stageSectionList[0].sectionId || sectionId > m_stageSectionList.Last().sectionId) {
				return null;
			}
			foreach (var section in m_stageSectionList) {
				if (section.sectionId == sectionId) {
					return section;
				}
			}
			return null;
		}

		private StageSection GetStageSectionOnPage(int index)
		{
			if (index >= 0 && index < m_stageSectionList.Count) {
				return m_stageSectionList[index];
			}
			return null;
		}

		/// <summary>
		/// Out-of-range ids are clamped to the first item of the first section or the last item of
		/// the last section. Otherwise the first section whose endStageId is at least stageId is
		/// searched, and the search stops there, returning null if that section lacks the id.
		/// </summary>
		private StageItem GetStageItem(int stageId)
		{
			if (m_stageSectionList == null || m_stageSectionList.Count <= 0) {
				return null;
			}
			if (stageId < m_stageSectionList.First().baseStageId) {
				return m_stageSectionList.First().items.First();
			}
			if (stageId > m_stageSectionList.Last().endStageId) {
				return m_stageSectionList.Last().items.Last();
			}
			foreach (var section in m_stageSectionList) {
				if (stageId <= section.endStageId) {
					foreach (var item in section.items) {
						if (item.stageId == stageId) {
							return item;
						}
					}
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Ids are 1-based, ten stages per section: stage 25 gives (24/10)+1 = 3, and section 3
		/// maps back to stage 21.
		/// </summary>
		private int StageIdToSectionId(int stageId)
		{
			return ((stageId - 1) / NUM_STAGE) + 1;
		}

		private int SectionIdToStageId(int sectionId)
		{
			return ((sectionId - 1) * NUM_STAGE) + 1;
		}

		/// <summary>
		/// Twenty stages per page, 0-based: stage 25 gives page 1, whose first stage is 21 and last
		/// stage 40; its sections are 3 and 4.
		/// </summary>
		private int StageIdToPageIndex(int stageId)
		{
			return ((stageId - 1) / (NUM_SECTION * NUM_STAGE));
		}

		private int PageIndexToStageId(int pageIndex)
		{
			return ((pageIndex * NUM_SECTION * NUM_STAGE) + 1);
		}

		private int SectionIdToPageIndex(int sectionId)
		{
			return ((sectionId - 1) / NUM_SECTION);
		}

		private int PageIndexToSectionId(int pageIndex)
		{
			return ((pageIndex * NUM_SECTION) + 1);
		}

		private int PageIndexToLastStageId(int pageIndex)
		{
			return ((pageIndex * NUM_SECTION * NUM_STAGE) + (NUM_SECTION * NUM_STAGE));
		}

		private int PageIndexToPageFirstSectionId(int pageIndex)
		{
			return ((pageIndex * NUM_SECTION) + 1);
		}

		private int PageIndexToPageLastSectionId(int pageIndex)
		{
			return ((pageIndex * NUM_SECTION) + (NUM_SECTION));
		}

		private int GetSectionCount()
		{
			return m_stageSectionList.Count;
		}

		private float GetNormalizedScrollPosition()
		{
			return m_scrollRect.normalizedPosition.x;
		}

		private void SetNormalizedScrollPosition(float x)
		{
			var normalizedPos = m_scrollRect.normalizedPosition;
			normalizedPos.x = x;
			m_scrollRect.normalizedPosition = normalizedPos;
		}

		/// <summary>
		/// Scroll position expressed in sections rather than 0..1.
		/// </summary>
		private float GetScrollPosition()
		{
			return GetNormalizedScrollPosition() * GetSectionCount();
		}

		/// <summary>
		/// Fraction of the scroll width at which the item's point lies; the width adds one
		/// background width to the container, and the offset adds the background's x to the point's
		/// local x.
		/// </summary>
		private float GetNormalizedSectionOffset(StageItem stageItem)
		{
			var scrollWidth = m_container.GetRectTransform().sizeDelta.x + stageItem.bgUI.GetRectTransform().sizeDelta.x;
			var sectionOffset = stageItem.pointItemUI.GetRectTransform().localPosition.x + stageItem.bgUI.GetRectTransform().localPosition.x;
			return sectionOffset / scrollWidth;
		}

		private float GetScrollPosition(StageItem stageItem)
		{
			return GetNormalizedSectionOffset(stageItem) * GetSectionCount();
		}

		/// <summary>
		/// Converts the item's section position plus sectionDelta into a normalized scroll value,
		/// dividing by count-1 because the rightmost position shows the last section. Example: 2
		/// sections, item at 1.5 and delta -0.3 gives 1.2, clamped to 1.0.
		/// </summary>
		private float GetNormalizedScrollPosition(StageItem stageItem, float sectionDelta = 0)
		{
			var sectionOffset = GetScrollPosition(stageItem);
			return Mathf.Clamp((sectionOffset + sectionDelta) / (GetSectionCount() - 1), 0.0f, 1.0f);
		}

		private void SetScrollPosition(float sectionOffset)
		{
			m_scrollRect.horizontalNormalizedPosition = Mathf.Clamp(sectionOffset / (GetSectionCount() - 1), 0.0f, 1.0f);
		}

		private void SetScrollPosition(StageItem stageItem)
		{
			var sectionOffset = GetScrollPosition(stageItem);
			// Places the stage LATEST_POSITION sections to the right of the view's left edge, so
			// it is not flush with the border.
			SetScrollPosition(sectionOffset - LATEST_POSITION);
		}

		private void SetScrollPosition(int stageId, int clearStageId = 0)
		{
			var stageItem = GetStageItem(stageId);
			if (stageItem == null) {
				return;
			}
			// When a clear stage is given, the view targets whichever of the two items lies
			// further left, so the cleared stage stays on screen for the star animation.
			if (clearStageId > 0) {
				var clearStageItem = GetStageItem(clearStageId);
				if (clearStageItem != null) {
					var pos = GetScrollPosition(stageItem);
					var clearPos = GetScrollPosition(clearStageItem);
					stageItem = (pos < clearPos) ? stageItem : clearStageItem;
				}
			}
			SetScrollPosition(stageItem);
		}

		private int GetFirstStageId()
		{
			// Returns 0 for an empty section list, otherwise the base stage id of the first loaded
			// section.
			if (m_stageSectionList != null && m_stageSectionList.Count <= 0) {
				return 0;
			}
			return m_stageSectionList[0].baseStageId;
		}

		private StageItem GetLastStageItem()
		{
			var stageId = BomGameEngine.GetCommonWork().ServerData.userProfileData.lastUnlockedStage;
			return GetStageItem(stageId);
		}

		private int GetLastStageId()
		{
			var lastStageItem = GetLastStageItem();
			if (lastStageItem == null) {
				return 0;
			}
			return lastStageItem.stageId;
		}

		private bool IsScrolling()
		{
			return (m_scrollRect.velocity.magnitude > 0.01f);
		}

		/// <summary>
		/// Returns the route row of a node counted from the top. Example: canvas height 1000 gives
		/// a top margin of 200, a bottom margin of 50 and rows of 187.5; y=300 gives row
		/// (250/187.5)=1, and the result is 4-1-1=2.
		/// </summary>
		private int GetStageItemHeight(UIComponent stageItem)
		{
			
			var scrollRectTransform = m_selectUI.GetRectTransform();
			var popupRectTransform = stageItem.GetRectTransform();
			var height = scrollRectTransform.sizeDelta.y;
			float topMargin = height * SECTION_TOP_MARGIN;
			float bottomMargin = height * SECTION_BOTTOM_MARGIN;
			float div = (height - topMargin - bottomMargin) / SECTION_ROUTE_DIV;
			var y = popupRectTransform.localPosition.y;
			var posIndex = (int)((y - bottomMargin) / div);
			var itemHeight = (SECTION_ROUTE_DIV - posIndex) - 1;
			return itemHeight;
		}

		/// <summary>
		/// Each section stores SECTION_ROUTE_DIV exit routes after its NUM_STAGE stage routes; only
		/// the one in the given row is kept, assigned to the last stage and shown in its on or off
		/// form by clear state, and the other rows are hidden.
		/// </summary>
		private void SetStageSectionExitRoute(StageSection section, int routeHeight)
		{
			var lastStage = section.items[section.items.Count - 1];
			for (var i = 0; i < SECTION_ROUTE_DIV; i++) {
				var route = section.routes[NUM_STAGE + i];
				var routeOff = section.routesOff[NUM_STAGE + i];
				if (i == routeHeight) {
					lastStage.objectRoute = route;
					lastStage.objectRouteOff = routeOff;
					lastStage.objectRoute.FixVisibility(lastStage.isCleared);
					lastStage.objectRouteOff.FixVisibility(!lastStage.isCleared);
				} else {
					route.FixVisibility(false);
					routeOff.FixVisibility(false);
				}
			}
		}

		/// <summary>
		/// Returns at most one tutorial per visit, checked in a fixed order, when the last unlocked
		/// stage equals that tutorial's stage. Its save flag is set and saved immediately, so it is
		/// shown only once.
		/// </summary>
		private TUTORIAL_TYPE CheckTutorial()
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			if (saveData.singleTutorial == false && userProfileData.lastUnlockedStage == BomUIComponent.GetSingleTutorialStageId()) {
				saveData.singleTutorial = true;
				saveData.Save();
				return TUTORIAL_TYPE.FIRST;
			}
			if (saveData.nextBattleTutorial == false && userProfileData.lastUnlockedStage == BomUIComponent.GetNextBattleTutorialStageId()) {
				saveData.nextBattleTutorial = true;
				saveData.Save();
				return TUTORIAL_TYPE.NEXT;
			}
			if (saveData.bomCharaGetTutorial == false && userProfileData.lastUnlockedStage == BomUIComponent.GetBomCharaGetTutorialStageId()) {
				saveData.bomCharaGetTutorial = true;
				saveData.Save();
				return TUTORIAL_TYPE.BOM_CHAR_GET;
			}
			return TUTORIAL_TYPE.NONE;
		}

		private void OnAutoLoad(BomWebApiError err)
		{
			// Shows the error popup only for the first failure; later errors are ignored once
			// m_isErrorStop is set.
			if (err != null) {
				if (m_isErrorStop) {
					return;
				}
				m_isErrorStop = true;
				PopupSequence.OpenErrorPopup(err, GotoHomeSequence);
				return;
			}
		}

		/// <summary>
		/// Loads the page containing stageId and rebuilds the map, remembering the clear data for
		/// the star task. The avatar cut-in UI is instantiated and reset on every call.
		/// </summary>
		private void LoadStageSection(int stageId, int clearStageId = 0, int clearRankBefore = 0, int clearRankAfter = 0)
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			m_clearStageId = clearStageId;
			m_clearRankBefore = clearRankBefore;
			m_clearRankAfter = clearRankAfter;
			m_avatarCutinUI = InstantiateSceneUI("UI.AvatarCutinNotice");
			if (m_avatarCutinUI != null)
			{
				m_avatarCutinStageNr = BomGameEngine.GetCommonWork().ServerData.userProfileData.lastUnlockedStage;
				var trn = m_avatarCutinUI.transform.Find("GameObject");
				if (trn != null)
				{
					m_avatarCutinGameObject = trn.gameObject;
				}
				m_textEncountPercent = m_avatarCutinUI.GetUIComponent("text.AvatarCutinNotice");
				m_imageFortune = m_avatarCutinUI.GetUIComponent("image.Fortune");
				m_imageCharacter = m_avatarCutinUI.GetUIComponent("image.Character");
				m_objectSelected = m_avatarCutinUI.GetUIComponent("object.Selected");
				m_imageFinger = m_avatarCutinUI.GetUIComponent("image.Finger");
				m_starEffects = m_avatarCutinUI.GetUIComponentList("GetStarEF");
				if (m_imageFortune != null)
				{
					m_imageFortune.AddPointerClickEventListener(OnButtonFortune);
				}
				m_starEffects.Select(-1);
				m_textEncountPercent.SetText("lang:Home.text.AvatarCutinNoticeCurrent");
				m_avatarCutinUI.SetVisibility(false);
			}
			// Clamped to 1..maxStage so page math never uses stage 0 or a stage beyond the game's
			// end.
			stageId = Mathf.Clamp(stageId, 1, userProfileData.maxStage);
			m_isLoading = true;
			m_isLoaded = false;
			// Loading display stays up while m_isLoading is true; the callback below clears it.
			m_uiController.StartLoading(() => m_isLoading, m_tutorial != TUTORIAL_TYPE.NONE ? TUTORIAL_LOADING_ORDER : -1);
			RequestSectionData(stageId, (BomWebApiError err) => {
				m_isLoading = false;
				if (err != null) {
					PopupSequence.OpenErrorPopup(err, GotoHomeSequence);
					return;
				}
				// After a successful load the saved return stage is used up, so later page changes
				// position by stage instead.
				TempData tempData = BomGameEngine.GetCommonWork().TempData;
				tempData.lastStageId = 0;
				tempData.lastStagePosition = 0.0f;

				var firstStageId = GetFirstStageId();
				// The fire guide image is shown only on pages whose first stage is below the
				// configured unlock stage.
				m_imageRader.SetVisibility(firstStageId < BomUIComponent.GetFireGuideDisableUnlockStageNum());
				var lastUnlockedStage = userProfileData.lastUnlockedStage;
				var maxStage = userProfileData.maxStage;
				var pageIndex = StageIdToPageIndex(firstStageId);
				var pageLastStageId = PageIndexToLastStageId(pageIndex);
				// Next page exists only if its stages are unlocked and within maxStage. Example:
				// first stage 1, page last stage 20, lastUnlocked 25 and max 100 gives true.
				m_hasNextPage = (pageLastStageId < lastUnlockedStage && pageLastStageId < maxStage);
				m_hasPrevPage = (pageIndex > 0);
				m_buttonNext.SetVisibility(m_hasNextPage);
				m_buttonPrev.SetVisibility(m_hasPrevPage);

				var stageItem = GetLastStageItem();
				if (stageItem != null) {
					m_latestPosition = GetNormalizedScrollPosition(stageItem, -LATEST_POSITION);
					m_latestPositionOver = GetNormalizedScrollPosition(stageItem, -LATEST_POSITION_OVER);
				} else {
					m_latestPosition = 1.0f;
					m_latestPositionOver = 1.0f;
				}
				if (stageItem != null) {
					stageItem.stageItemUI.SetTrigger("Unlock");
				}

				// The first tutorial cannot be dismissed here; it stays until OpenStagePopup or
				// OnSleep destroys it.
				if (m_tutorial == TUTORIAL_TYPE.FIRST) {
					m_tutorialSingle = InstantiateSceneUI("UI.TutorialComBattleStageSelect");
					m_tutorialSingle.SetComponentInteractable(false);
					m_scrollRect.enabled = false;
					m_isVisibleLR = false;
				} else if (m_tutorial == TUTORIAL_TYPE.NEXT || m_tutorial == TUTORIAL_TYPE.BOM_CHAR_GET) {
					string tutorialUI = "UI.TutorialNextBattle";
					switch(m_tutorial) {
						case TUTORIAL_TYPE.NEXT:
							tutorialUI = "UI.TutorialNextBattle";
							break;
						case TUTORIAL_TYPE.BOM_CHAR_GET:
							tutorialUI = "UI.TutorialComBattleStageSelect.BomCharGet";
							break;
					}
					m_tutorialSingle = InstantiateSceneUI(tutorialUI);
					m_tutorialSingle.SetComponentInteractable(false);
					m_uiController.DisableUserStatusInteractable("Tutorial");
					m_scrollRect.enabled = false;
					m_isVisibleLR = false;
					m_tapLockTime = 1.3f;
					m_tutorialSingle.AddPointerClickEventListener((UIEventData data) => {
						if (m_tutorialSingle.IsDisappearing()) {
							return;
						}
						if (m_tapLockTime > SCROLL_LIMIT_PREV) {
							return;
						}
						m_tutorialSingle.SetComponentInteractable(true);
						m_tutorialSingle.Disappear(() => {
							m_uiController.EnableUserStatusInteractable("Tutorial");
							m_scrollRect.enabled = true;
							m_isVisibleLR = true;
							AddInformationTasks(false);
						});
					});
				}
				OnUpdateSceneUI();

				// Information tasks are queued on scene start only without a tutorial; tutorials
				// queue them when their overlay is dismissed.
				StartScene(0.5f, ()=>{
					if (m_tutorial == TUTORIAL_TYPE.NONE) {
						DisableUserStatusInteractable();
						AddInformationTasks(true);
					}
				});

				// The cut-in is shown only when the encounter percent is positive and the player
				// has reached cutinLow.
				var cutinLow = BomUIComponent.GetCutinLow();
				if (m_avatarCutinUI != null && m_avatarCutinGameObject != null && userProfileData.avatarEncountPercent > 0 &&
					userProfileData.lastUnlockedStage >= cutinLow) {
					// Searches from the last unlocked stage, at least cutinLow, up to the first
					// stage of the next hundred for a node with the bomber background. Example:
					// stage 137 gives (236/100)*100+1 = 201, and stage 200 also gives 201.
					var nextAvatarStageNr = (m_avatarCutinStageNr+99) / 100 * 100 + 1;
					StageItem _stageItem = null;
					m_avatarCutinStageNr = Mathf.Max(cutinLow, m_avatarCutinStageNr);
					while (m_avatarCutinStageNr < nextAvatarStageNr) {
						_stageItem = GetStageItem(m_avatarCutinStageNr);
						if (_stageItem != null && _stageItem.stageItemUI != null && _stageItem.stageItemUI.GetUIComponent("object.bgVsBomber") != null) {
							break;
						}
						m_avatarCutinStageNr++;
					}
					// Reaching nextAvatarStageNr means no matching node was found, so the cut-in
					// stays hidden.
					if (m_avatarCutinStageNr != nextAvatarStageNr && _stageItem != null) {
						m_avatarCutinUI.SetVisibility(true);
						m_avatarCutinUI.transform.SetParent(_stageItem.stageItemUI.transform);
						m_avatarCutinUI.transform.localPosition = m_avatarCutinOffset;
						var section = GetStageSection(_stageItem.sectionId);
						m_avatarCutinUI.GetCanvas().overrideSorting = true;
						if (section != null) {
							m_avatarCutinUI.FrontOf(section.fgUI, 5);
						}
						UpdateAvatarCutinUI();
					}
				}

				// Reset forces CullingSection on the next frame, which runs now that m_isLoaded is
				// true.
				m_currentSectionIndex = -1;
				m_isLoaded = true;
			});
		}

		/// <summary>
		/// Queues the star count animation followed by a 0.75 s wait, only when a clear stage was
		/// recorded.
		/// </summary>
		private void AddEffectTasks()
		{
			if (m_clearStageId > 0) {
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_CountStar);
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Wait, 0.75f);
			}
		}

		private void AddInformationTasks(bool isAddInformation)
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			if (isAddInformation) {
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 16);
			}
			// The new stage popup is queued at most once per visit, and only while the last
			// unlocked stage is below maxStage.
			if (!m_initedNewStageOpend && m_paramsInfo.isStartOpen && GetLastStageId() < userProfileData.maxStage) {
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_OpenStage);
				m_initedNewStageOpend = true;
			}
		}

		/// <summary>
		/// Shows the section at the given index and its neighbours on each side and hides the rest.
		/// The cut-in's position and scale are reset whenever a section becomes visible again.
		/// </summary>
		private void CullingSection(int sectionId)
		{
			if (m_stageSectionList != null && m_stageSectionList.Count <= 0) {
				return;
			}
			sectionId = Mathf.Clamp(sectionId, 0, m_stageSectionList.Count - 1);
			for (int i = 0; i < m_stageSectionList.Count; i++) {
				var section = m_stageSectionList[i];
				if (((sectionId - 1) <= i) && (i <= (sectionId + 1))) {
					if (!section.fgUI.GetVisibility()) {
						section.fgUI.SetVisibility(true);
						if (m_avatarCutinUI != null) {
							m_avatarCutinUI.transform.localPosition = m_avatarCutinOffset;
							m_avatarCutinUI.transform.localScale = Vector3.one;
						}
					}
				} else {
					if (section.fgUI.GetVisibility()) {
						section.fgUI.SetVisibility(false);
					}
				}
			}
		}

		private void GotoStageSection(int stageId)
		{
			StartBlind(() => {
				LoadStageSection(stageId);
			});
		}

		/// <summary>
		/// After a played game, an interstitial ad is shown before going home; the switch happens
		/// whether or not the ad succeeded.
		/// </summary>
		private void GotoHomeSequence()
		{
			if (m_adManager.IsGamePlayed())
			{
				m_adManager.ClearGamePlayed();
				StartFadeOut(() =>
				{
					m_adManager.OpenInterstitial(BomType.AD_LOCATION.AdSingleToHome, (bool success) => {
						BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
					});
				});
			}
			else
			{
				StartFadeOut(() => {
					BomGameEngine.GetInstance().GetSequenceManager().Change(new HomeSequence());
				});
			}
		}

		private void GotoComBattleSequence()
		{
			// Item toggle states are copied from the popup into the battle parameter just before
			// starting.
			m_battleParameter.useGlass = GetUseGlass();
			m_battleParameter.useSuit = GetUseSuit();
			m_battleParameter.useSpecialSlot = GetUseSpecialSlot();

			SaveItemUI();
			StartComBattle(m_battleParameter, (string errMesg) => {
				StartScene(()=>{
					PopupSequence.OpenErrorPopup (errMesg);
				});
			});
		}

		/// <summary>
		/// Stores the page's first stage and the current scroll position so the map reopens at the
		/// same place after the bonus battle.
		/// </summary>
		private void GotoBonusBattleSequence()
		{
			var tempData = BomGameEngine.GetCommonWork().TempData;
			tempData.lastStageId = GetFirstStageId();
			tempData.lastStagePosition = GetNormalizedScrollPosition();
			StartBonusBattle();
		}

		/// <summary>
		/// Starts a battle on scene "Stage" 0 with fixed stage data: 3 enemies, 5 hearts, a 90
		/// limit time and rule 1. Glass, invincible and special slot items are disabled, and the
		/// explosion scope is enabled.
		/// </summary>
		private void GotoDummyBattleSequence()
		{
			string sceneName = "Stage";
			var sceneId = 0;
			StageHeaderAssetData.GetAsset(sceneName, sceneId, (bool isError, StageHeaderAssetData assetData) => {
				var stageData = new ComBattleStageDetailData();

				//ダミーを用いたときに必要な情報
				stageData.bomEnemyInt = 0;
				stageData.difficulty = 0;
				stageData.enemies = 3;
				stageData.evaluateTime1 = 0;
				stageData.evaluateTime2 = 0;
				stageData.evaluateTime3 = 0;
				stageData.fireRadarEnable = 1;
				stageData.heart = 5;
				stageData.isNew = false;
				stageData.limitTime = 90;
				stageData.rule = 1;
				stageData.stageId = 0;
				stageData.seed = 0;
				stageData.slotEnable = 1;
				stageData.stageId = 0;
				stageData.stageName = "オンラインバトル";
				stageData.unlocked = false;
				stageData.userData = new ComBattleStageDetailData.UserData();
				stageData.sectionId = 0;

				var battleParameter = new BattleParameter();
				battleParameter.sceneName = sceneName;
				battleParameter.sceneId = sceneId;
				battleParameter.stageData = stageData;
				battleParameter.stageHeaderData = assetData.stageHeaderData;

				var playData = BomGameEngine.GetCommonWork().PlayData;
				playData.canUseGlass = false;
				playData.canUseInvincible = false;
				playData.canUseSpSlot = false;
				playData.canUseExplosionScope = true;
				StartDummyBattle(battleParameter, (string errMesg) => {
					StartScene(()=>{
						PopupSequence.OpenErrorPopup (errMesg);
					});
				});
			});
			return;
		}

		/// <summary>
		/// Same fixed battle setup as GotoDummyBattleSequence but on scene "OStage" with the given
		/// scene id, started through StartOptionBattle.
		/// </summary>
		private void GotoOptionBattleSequence(int sceneId)
		{
			string sceneName = "OStage";
			StageHeaderAssetData.GetAsset(sceneName, sceneId, (bool isError, StageHeaderAssetData assetData) => {
				var stageData = new ComBattleStageDetailData();

				//ダミーを用いたときに必要な情報
				stageData.bomEnemyInt = 0;
				stageData.difficulty = 0;
				stageData.enemies = 3;
				stageData.evaluateTime1 = 0;
				stageData.evaluateTime2 = 0;
				stageData.evaluateTime3 = 0;
				stageData.fireRadarEnable = 1;
				stageData.heart = 5;
				stageData.isNew = false;
				stageData.limitTime = 90;
				stageData.rule = 1;
				stageData.stageId = 0;
				stageData.seed = 0;
				stageData.slotEnable = 1;
				stageData.stageId = 0;
				stageData.stageName = "オンラインバトル";
				stageData.unlocked = false;
				stageData.userData = new ComBattleStageDetailData.UserData();
				stageData.sectionId = 0;

				var battleParameter = new BattleParameter();
				battleParameter.sceneName = sceneName;
				battleParameter.sceneId = sceneId;
				battleParameter.stageData = stageData;
				battleParameter.stageHeaderData = assetData.stageHeaderData;

				var playData = BomGameEngine.GetCommonWork().PlayData;
				playData.canUseGlass = false;
				playData.canUseInvincible = false;
				playData.canUseSpSlot = false;
				playData.canUseExplosionScope = true;
				StartOptionBattle(battleParameter, null, (string errMesg) => {
					StartScene(()=>{
						PopupSequence.OpenErrorPopup (errMesg);
					});
				});
			});
			return;
		}

		/// <summary>
		/// Resets the shared battle parameter to the tapped stage and shows the popup before the
		/// header arrives. Clearing m_stageHeaderData keeps Play disabled until
		/// GetStageHeaderDataResult fills it.
		/// </summary>
		private void OpenStagePopup(StageItem stageItem)
		{
			m_battleParameter.stageData = stageItem.stageData;
			m_stageHeaderData = null;
			m_battleParameter.sceneName = null;
			m_battleParameter.sceneId = 0;
			m_battleParameter.useGlass = false;
			m_battleParameter.useGlass = false;
			m_battleParameter.useSuit = false;
			m_battleParameter.useSpecialSlot = false;
			m_battleParameter.useExplosionScope = ((m_battleParameter.stageData.fireRadarEnable != 0) || saveData.enableFireRadar);
			m_battleParameter.stageHeaderData = null;

			ResetItemUI( false, false );
			OnUpdateSceneUI();
			m_stagePopupUI.Appear();

			var stageData = stageItem.stageData;
			// Stages with a seed use the "RStage" scene set, others "Stage".
			var sceneName = stageData.seed != 0 ? "RStage" : "Stage";
			var sceneId = stageData.sceneId;
			var seed = stageData.seed;
			GetStageHeaderData(sceneName, sceneId, seed);

			// Opening a stage popup also ends the tutorial overlay and re-enables scrolling and
			// the arrows.
			if (m_tutorialSingle != null) {
				MonoBehaviour.Destroy(m_tutorialSingle.gameObject);
				m_tutorialSingle = null;
				m_scrollRect.enabled = true;
				m_isVisibleLR = true;
			}
		}

		public void SetBonusBattleState(bool isEnable)
		{
			m_isBonusEnabled = isEnable;
			OnUpdateSceneUI();
		}

		public void SetStagePopVisibility(bool isVisible)
		{
			if (m_stagePops != null) {
				foreach (var stagePop in m_stagePops) {
					if (stagePop != null) {
						if (isVisible) {
							stagePop.SetVisibility(true);
							stagePop.PlayAnimation("Appear");
						} else {
							stagePop.SetVisibility(false);
						}
					}
				}
			}
		}

		private void OnButtonStageSelect(UIEventData data)
		{
			if (!m_stageItemMap.ContainsKey(data.sender)) {
				return;
			}
			// Taps are ignored while the tap lock has more than 0.001 s left.
			if (m_tapLockTime > SCROLL_LIMIT_PREV) {
				return;
			}
			var stageItem = m_stageItemMap[data.sender];
			OpenStagePopup(stageItem);
		}

		private void GetStageHeaderData(string sceneName, int sceneId, int seed, int retry = 0)
		{
			StageHeaderAssetData.GetAsset(sceneName, sceneId, (bool isError, StageHeaderAssetData assetData) => {
				GetStageHeaderDataResult(isError, assetData, sceneName, sceneId, seed, retry);
			});
		}

		/// <summary>
		/// Loads the header with up to two fallbacks: first the stage's own scene id, then
		/// GetUtility.GetSceneId(0, seed), then scene 1. After a third failure the header stays
		/// null and Play stays disabled. On success rule 5 locks the item toggles.
		/// </summary>
		private void GetStageHeaderDataResult(bool isError, StageHeaderAssetData assetData, string sceneName, int sceneId, int seed, int retry)
		{
			if (isError) {
				if (retry == 0) {
					// 失敗時には他を探す
					sceneId = GetUtility.GetSceneId(0, seed);
					GetStageHeaderData(sceneName, sceneId, seed, retry+1);
				} else if (retry == 1) {
					// 失敗時には最終手段
					sceneId = 1;
					GetStageHeaderData(sceneName, sceneId, seed, retry+1);
				}
				return;
			}
			m_stageHeaderData = assetData.stageHeaderData;
			if (m_stageHeaderData != null && m_battleParameter != null && m_battleParameter.stageData != null) {
				m_battleParameter.sceneName = sceneName;
				m_battleParameter.sceneId = sceneId;
				m_battleParameter.seed = seed;
				m_battleParameter.useGlass = false;
				m_battleParameter.useSuit = false;
				m_battleParameter.useSpecialSlot = false;
				m_battleParameter.useExplosionScope = (m_battleParameter.stageData.fireRadarEnable != 0) || saveData.enableFireRadar;
				m_battleParameter.stageHeaderData = m_stageHeaderData;
				bool isEnable = m_battleParameter.stageData.rule != 5;
				SetItemTrainingLock(!isEnable);
				ResetItemUI(isEnable, isEnable, isEnable, false);
				OnUpdateSceneUI();
				SetAdLocationToVideoButton();
			}
		}

		private void OnButtonStagePlay(UIEventData data)
		{
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			TempData tempData = BomGameEngine.GetCommonWork().TempData;
			// The max coin warning appears once per TempData flag and then continues into the
			// battle.
			if (tempData.isCheckedMaxCoin == false && userProfileData.coin >= BomUIComponent.GetMaxCoinNum()) {
				tempData.isCheckedMaxCoin = true;
				PopupSequence.StartMaxCoin(GotoComBattleSequence);
			} else {
				GotoComBattleSequence();
			}
		}

		/// <summary>
		/// Gate for the Play button: it passes only with the popup fully shown and the avatar and
		/// heart checks passing, playing the start sound on success and the decide sound on
		/// refusal.
		/// </summary>
		private bool OnButtonStagePlayInteraction()
		{
			if (!m_stagePopupUI.IsAppeared()) {
				return false;
			}
			if (!m_uiController.CheckAvatar(null)) {
				m_uiController.PlaySE( USnd.USndDefine.Label.SE_DECIDE_01 );
				return false;
			}
			if (!m_uiController.CheckHeart()) {
				m_uiController.PlaySE( USnd.USndDefine.Label.SE_DECIDE_01 );
				return false;
			}
			m_uiController.PlaySE( USnd.USndDefine.Label.SE_START_02 );
			return true;
		}

		private void OnButtonBonusStage(UIEventData data)
		{
			if (!m_uiController.CheckAvatar(null)) {
				m_uiController.PlaySE(USnd.USndDefine.Label.SE_DECIDE_01);
				return;
			}
			UserProfileData userProfileData = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			// Unlike Play, the bonus button stops at the max coin popup every time.
			if (userProfileData.coin >= BomUIComponent.GetMaxCoinNum()) {
				PopupSequence.StartMaxCoin();
			} else {
				GotoBonusBattleSequence();
			}
		}

		private void OnButtonStageClose(UIEventData data)
		{
			m_stagePopupUI.Disappear();
			SaveItemUI();
		}

		/// <summary>
		/// Loads the next page at its first stage. Example: first stage 21 is page 1, so stage 41
		/// is loaded.
		/// </summary>
		private void OnButtonNext(UIEventData data)
		{
			var pageIndex = StageIdToPageIndex(GetFirstStageId());
			var firstStageId = PageIndexToStageId(pageIndex + 1);
			GotoStageSection(firstStageId);
		}

		/// <summary>
		/// Loads the previous page at its last stage. Example: page 1 goes to stage 20.
		/// </summary>
		private void OnButtonPrev(UIEventData data)
		{
			var pageIndex = StageIdToPageIndex(GetFirstStageId());
			var lastStageId = PageIndexToLastStageId(pageIndex - 1);
			GotoStageSection(lastStageId);
		}

		/// <summary>
		/// With no next page, a view right of the pull-back point is eased back to
		/// m_latestPositionOver. After a drag any position past it counts; otherwise it must exceed
		/// m_latestPosition by 0.09. Otherwise the view scrolls to 0, starting at most 0.25 away:
		/// from 0.8 it jumps to 0.25, then eases to 0.
		/// </summary>
		private void OnButtonL(UIEventData data)
		{
			if (m_autoScrollTime > 0) {
				return;
			}
			var before = GetNormalizedScrollPosition();
			var isDragged = m_isDragged;
			m_isDragged = false;
			if (isDragged) {
				if (before > m_latestPositionOver && !m_hasNextPage) {
					m_autoScrollFrom = Math.Min(m_latestPositionOver + SCROLL_IN_DELTA, before);
					m_autoScrollTo = m_latestPositionOver;
					m_autoScrollTime = AUTO_SCROLL_TIME;
					return;
				}
			} else {
				if (before > m_latestPosition + SCROLL_LIMIT_DELTA_L && !m_hasNextPage) {
					m_autoScrollFrom = Math.Min(m_latestPositionOver + SCROLL_IN_DELTA, before);
					m_autoScrollTo = m_latestPositionOver;
					m_autoScrollTime = AUTO_SCROLL_TIME;
					return;
				}
			}
			if (before > SCROLL_LIMIT_PREV) {
				m_autoScrollFrom = Mathf.Min(SCROLL_IN_DELTA, before);
				m_autoScrollTo = 0;
				m_autoScrollTime = AUTO_SCROLL_TIME;
				return;
			}
		}

		/// <summary>
		/// With no next page, a view left of m_latestPositionOver by more than 0.05 eases to it,
		/// starting from at most 0.25 away. Otherwise it scrolls to the right end, starting from at
		/// least 0.75.
		/// </summary>
		private void OnButtonR(UIEventData data)
		{
			if (m_autoScrollTime > 0) {
				return;
			}
			var before = GetNormalizedScrollPosition();
			m_isDragged = false;
			if (before < m_latestPositionOver - SCROLL_LIMIT_DELTA_R && !m_hasNextPage) {
				m_autoScrollFrom = Math.Max(m_latestPositionOver - SCROLL_IN_DELTA, before);
				m_autoScrollTo = m_latestPositionOver;
				m_autoScrollTime = AUTO_SCROLL_TIME;
				return;
			}
			if (before < SCROLL_LIMIT_NEXT) {
				m_autoScrollFrom = Mathf.Max(1 - SCROLL_IN_DELTA, before);
				m_autoScrollTo = 1.0f;
				m_autoScrollTime = AUTO_SCROLL_TIME;
				return;
			}
		}

		/// <summary>
		/// A drag cancels any running auto-scroll so the user's input is not overridden.
		/// </summary>
		private void OnDragScroll(UIEventData data)
		{
			m_autoScrollTime = 0;
			m_isDragged = true;
		}

		/// <summary>
		/// Ignored while the UI is fully locked; otherwise closes an open popup, saving item
		/// choices, or leaves for home.
		/// </summary>
		public override void OnEscape() {
			if (m_uiController.IsLockedAll() == false) {
				if (m_stagePopupUI.IsAppeared()) {
					m_stagePopupUI.Disappear();
					SaveItemUI();
				} else {
					GotoHomeSequence();
				}
			}
		}

		private void OnButtonBack(UIEventData data)
		{
			OnEscape();
		}

		private void OnButtonFortune(UIEventData data)
		{
			var title = m_uiController.GetFormatText("lang:fortune.title", new object[]{});
			var text = m_uiController.GetFormatText("lang:fortune.message", new object[]{BomUIComponent.GetFortuneCoinNum()});
			// Coins are checked only after the player confirms; the fortune result becomes the
			// profile's fortune avatar and the cut-in is refreshed.
			PopupSequence.OpenYesNoPopup(text, title, () => {
				if (BomUIComponent.GetCoinNum() < BomUIComponent.GetFortuneCoinNum()) {
					m_uiController.OpenNoCoinSimplePopup();
					return;
				}
				FortuneSequence.StartSequence((result) => {
					var userProfile = BomGameEngine.GetCommonWork().ServerData.userProfileData;
					userProfile.fortuneAvatarId = result;
					UpdateAvatarCutinUI();
				});
			}, () => {
				return;
			});
		}

		protected override void OnToggleGlass(UIEventData data)
		{
			base.OnToggleGlass(data);
			m_battleParameter.useGlass = data.sender.IsOn();
		}

		protected override void OnToggleSuit(UIEventData data)
		{
			base.OnToggleSuit(data);
			m_battleParameter.useSuit = data.sender.IsOn();
		}

		protected override void OnToggleSpecialSlot(UIEventData data)
		{
			base.OnToggleSpecialSlot(data);
			m_battleParameter.useSpecialSlot = data.sender.IsOn();
		}

		/// <summary>
		/// A finished video may change the fire radar option, so the explosion scope is recomputed
		/// before the information task is queued.
		/// </summary>
		private void OnFinishVideoAds()
		{
			m_battleParameter.useExplosionScope = ((m_battleParameter.stageData.fireRadarEnable != 0) || saveData.enableFireRadar);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Information, 32);
		}

		/// <summary>
		/// Requests the two sections of the page containing stageId. Example: stage 25 gives page
		/// 1, offset 2 and count 2.
		/// </summary>
		private void RequestSectionData(int stageId, Action<BomWebApiError> callback = null)
		{
			var pageIndex = StageIdToPageIndex(stageId);
			var sectionOffset = pageIndex * NUM_SECTION;
			var sectionNum = NUM_SECTION;
			object[] parameters = {
				"offset", sectionOffset,
				"count", sectionNum
			};
			BomWebApi.Request<ComBattleSectionData>("stage.GetSectionData", (BomWebApiError err, ComBattleSectionData data) => {
				OnRequestSectionDataEnd(err, data, stageId, callback);
			}, parameters);
		}

		private void OnRequestSectionDataEnd(BomWebApiError err, ComBattleSectionData data, int stageId, Action<BomWebApiError> callback)
		{
			if (err != null) {
				if (callback != null) {
					callback(err);
				}
				return;
			}
			// Rebuild, section setup, positioning and the stage request run 0.2 s apart in this
			// order; positioning needs the items created by InitializeSection.
			RebuildSceneUI();
			Invoke(SECTION_TOP_MARGIN, () => {
				InitializeSection(data);
				Invoke(SECTION_TOP_MARGIN, () => {
					TempData tempData = BomGameEngine.GetCommonWork().TempData;
					// A saved return position takes priority over positioning by stage.
					if (tempData.lastStageId > 0) {
						SetNormalizedScrollPosition(tempData.lastStagePosition);
					} else {
						SetScrollPosition(stageId, m_clearStageId);
					}
					var sectionId = StageIdToSectionId(stageId);
					// The first stage request is forced and spans two sections back and two
					// forward, clamped to the page.
					RequestStageData(sectionId, callback, true, SECTION_REQUEST_OFFSET, 2);
				});
			});
		}

		/// <summary>
		/// Requests stage data for unloaded sections around sectionId, clamped to its page.
		/// Example: section 3 with -2 and +2 gives 1..5, clamped to 3..4. Unforced calls skip the
		/// request when fewer than 3 sections need loading, which is always the case with two
		/// sections per page. The callback always fires, with null when nothing is requested.
		/// </summary>
		private void RequestStageData(int sectionId, Action<BomWebApiError> callback = null, bool isForceLoad = false, int before = -SECTION_REQUEST_RANGE, int after = SECTION_REQUEST_RANGE)
		{
			var pageIndex = SectionIdToPageIndex(sectionId);
			var pageFirstSectionId = PageIndexToPageFirstSectionId(pageIndex);
			var pageLastSectionId = PageIndexToPageLastSectionId(pageIndex);
			var rangeFirstSectionId = Mathf.Max(pageFirstSectionId, sectionId + before);
			var rangeLastSectionId = Mathf.Min(pageLastSectionId, sectionId + after);
			var needLoad = 0;
			for (var sectionId2 = rangeFirstSectionId; sectionId2 <= rangeLastSectionId; sectionId2++) {
				var section = GetStageSection(sectionId2);
				if (section != null && section.state != SectionState.NeedLoad) {
					continue;
				}
				needLoad++;
			}
			if (!isForceLoad && needLoad < 3) {
				if (callback != null) {
					callback(null);
				}
				return;
			}
			var sectionIdList = new List<int>();
			for (var sectionId2 = rangeFirstSectionId; sectionId2 <= rangeLastSectionId; sectionId2++) {
				var section = GetStageSection(sectionId2);
				// Requested sections are marked Loading so an overlapping call does not request
				// them again.
				if (section == null || section.state != SectionState.NeedLoad) {
					continue;
				}
				sectionIdList.Add(section.sectionId);
				section.state = SectionState.Loading;
			}
			if (sectionIdList == null || sectionIdList.Count <= 0) {
				if (callback != null) {
					callback(null);
				}
				return;
			}
			object[] parameters = {
				"section_id_list", sectionIdList
			};
			BomWebApi.Request<ComBattleStageData>("stage.GetStageData", (BomWebApiError err, ComBattleStageData data) => {
				OnRequestStageDataEnd(err, data, sectionIdList, callback);
			}, parameters);
		}

		private void OnRequestStageDataEnd(BomWebApiError err, ComBattleStageData data, List<int> sectionIdList, Action<BomWebApiError> callback)
		{
			if (err != null) {
				if (callback != null) {
					callback(err);
				}
				return;
			}
			UpdateSection(data);
			if (callback != null) {
				callback(null);
			}
		}

		/// <summary>
		/// Flashes one star every 0.5 s from the stored before rank up to the after rank on the
		/// stage node and the visible cut-in, and hides them once the last star's animation ends.
		/// Example: before 0, after 3 flashes stars 0, 1 and 2 at 0.5, 1.0 and 1.5 s and finishes
		/// after 2.0 s. Returning false keeps it running.
		/// </summary>
		protected bool Task_CountStar( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			if (nExecNum == 1) {
				var stageItem = GetStageItem(m_clearStageId);
				if (stageItem != null) {
					m_itemStars = stageItem.imageStarList;
				}
				if (m_avatarCutinUI != null && m_avatarCutinUI.GetVisibility() && m_starEffects != null) {
					m_cutinStars = m_starEffects;
				}
				if (m_clearStageId <= 0 || (m_itemStars == null && m_cutinStars == null)) {
					return true;
				}
				m_starCount = 0;
			}
			// The starting count is capped at 1, so with before 2 and after 3 the count starts at
			// 1 and star 0 flashes on the first call.
			var beforeRank = Mathf.Min(m_clearRankBefore, 1);
			var afterRank = m_clearRankAfter;
			var addingTime = (int)(fExecSec / 0.5f);
			var current = beforeRank + addingTime;
			if (current > afterRank) {
				var starIndex = afterRank - 1;
				if (m_itemStars != null) {
					if (m_itemStars[starIndex].GetAnimationNormalizedTime() < 1.0f) {
						return false;
					}
					m_itemStars.Select(-1);
					m_itemStars = null;
				}
				if (m_cutinStars != null) {
					if (m_cutinStars[starIndex].GetAnimationNormalizedTime() < 1.0f) {
						return false;
					}
					m_cutinStars.Select(-1);
					m_cutinStars = null;
				}
				return true;
			}
			if (m_starCount != current) {
				m_starCount = current;
				var starIndex = current - 1;
				bool isPlaySE = false;
				if (m_itemStars != null) {
					var stars = m_itemStars;
					if (starIndex < stars.Count && stars[starIndex] != null) {
						stars[starIndex].SetVisibility(true);
						stars[starIndex].PlayAnimation("flash");
						isPlaySE = true;
					}
				}
				if (m_cutinStars != null) {
					var stars = m_cutinStars;
					if (starIndex < stars.Count && stars[starIndex] != null) {
						stars[starIndex].SetVisibility(true);
						stars[starIndex].PlayAnimation("flash");
						isPlaySE = true;
					}
				}
				if (isPlaySE) {
					m_uiController.PlaySE( USnd.USndDefine.Label.SE_SPECIALLY_01 );
				}
			}
			return false;
		}

		/// <summary>
		/// One-shot task that opens the popup for the last unlocked stage.
		/// </summary>
		protected bool Task_OpenStage( TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam )
		{
			OpenStagePopup(GetStageItem(GetLastStageId()));
			return true;
		}
	};
}
