/*
 * Binds one UI element to game state. An inspector-chosen VariableType (plus an optional second
 * one) selects what the element shows or does. On start, and on each UI-controller timer tick when
 * m_UpdateTimer is set, OnUpdateUI passes the chosen value to SetVariable. SetVariable's switch
 * either writes text, a format value, a slider value, an image or a visibility flag taken from a
 * static getter, or replaces the click or pointer-down listener with a scene jump, URL open or
 * animation trigger. The static getters read the server data held in the engine's common work,
 * such as server parameters, the user profile, avatar data, limited items and shop items. When the
 * needed data object is missing, most of them return a fixed fallback instead of failing. The
 * scene-jump helpers run a blind or fade-out on the current sequence and then change to, or add,
 * the next sequence from its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections.Generic;
using LORBERIA;
using USnd;

namespace Bom
{
	public partial class BomUIComponent : UIComponent
	{
		/// <summary>
		/// Nested settings block that is serialized with the component, so the inspector shows the
		/// number asset as a foldout under m_assetSettings.
		/// </summary>
		[Serializable]
		public class AssetSettings
		{
			[Tooltip( "UI Image に適用する数字アセットデータを設定します。最初の桁 (オブジェクト名の番号1) の Image にある UIComponent への設定だけで問題ありません。" )]
			public NumberAssetData m_numberAsset;
		}
		public AssetSettings	m_assetSettings;

		/// <summary>
		/// Primary binding. OnUpdateUI applies it before m_subVariableType, so if both act on the
		/// same property (for example both set visibility), the sub binding's result is the one
		/// that remains.
		/// </summary>
		public VariableType	m_variableType;
		/// <summary>
		/// Second binding applied after the primary one on every refresh. NON skips it, so one
		/// element can, for example, show a count and also hide itself by another rule.
		/// </summary>
		public VariableType	m_subVariableType;

		/// <summary>
		/// Sound played by OnInteraction. The NON label and the string "-1" are both treated as
		/// unset and replaced by the default decide sound.
		/// </summary>
		[SoundSelector.Label]
		public string		m_soundLabel = USnd.USndDefine.LabelString.NON;

		/// <summary>
		/// Read only in OnAwake to decide whether to subscribe OnUpdateUI to the UI controller's
		/// timer. Changing it after Awake does not add or remove that subscription.
		/// </summary>
		public bool m_UpdateTimer = false;

 		/// <summary>
 		/// When true, OnInteraction returns before any sound is chosen or played.
 		/// </summary>
 		public bool m_noSound = false;

		/// <summary>
		/// Unity serializes enum fields by their integer value, so the explicit numbers here are
		/// what existing scenes and prefabs store. Renumbering a member changes which binding those
		/// objects select. Members are grouped by range: counts and prices below 100, stage and
		/// avatar data from 100, sliders at 900, visibility rules at 1000 and 1100, images at 2000,
		/// scene jumps at 3000, touch triggers at 5000, URL opens at 6000 and skill or premium
		/// bindings from 9999.
		/// </summary>
		public enum VariableType
		{
			NON = 0,
			/* General functions */
			Text_LifeUpIntervalMinutes = 1,
			Format_LifeUpIntervalMinutes,
			Text_DiamondNumForFillHeart = 3,
			Format_DiamondNumForFillHeart,
			Text_DiamondNumForContinue = 5,
			Format_DiamondNumForContinue,
			Format_CoinFillRate,
			Format_AdMovieTimesInHour,
			Text_CoinNumForOnlineBattle = 9,
			Format_CoinNumForOnlineBattle,
			Text_CoinNumForOnlineBattleTicket = 11,
			Format_CoinNumForOnlineBattleTicket,

			Text_HeartNum = 13,
			Format_HeartNum,
			Text_CoinNum = 15,
			Format_CoinNum,
			Text_DiamondNum = 17,
			Format_DiamondNum,
			Text_GlassesNum = 19,
			Format_GlassesNum,
			Text_BarrierNum = 21,
			Format_BarrierNum,
			Text_SpecialSlotNum = 23,
			Format_SpecialSlotNum,
			Text_FriendBattleTicketNum = 25,
			Format_FriendBattleTicketNum,
			Text_OnlineBattleTicketNum = 27,
			Format_OnlineBattleTicketNum,
			Text_AvatarRentalTicketNum = 29,
			Format_AvatarRentalTicketNum,
			Text_BonusStageTotalNum = 31,
			Format_BonusStageTotalNum,
			Text_OnlineBattleTicketNumForOnlineBattle = 33,
			Format_OnlineBattleTicketNumForOnlineBattle,
			Text_FriendBattleTicketNumForFriendBattle = 35,
			Format_FriendBattleTicketNumForFriendBattle,
			Text_CoinNumForFriendBattle = 37,
			Format_CoinNumForFriendBattle,
			Text_GochiCoinNumForFriendBattle = 39,
			Format_GochiCoinNumForFriendBattle,
			Text_GochiFriendBattleTicketNumForFriendBattle = 41,
			Format_GochiFriendBattleTicketNumForFriendBattle,
			Text_DiamondNumForBarrier = 43,
			Format_DiamondNumForBarrier,
			Text_DiamondNumForGlasses = 45,
			Format_DiamondNumForGlasses,
			Text_DiamondNumForSpecialSlot = 47,
			Format_DiamondNumForSpecialSlot,
			Text_DiamondNumForOnlineBattlTicket = 49,
			Format_DiamondNumForOnlineBattleTicket,
			Text_DiamondNumForFriendBattlTicket = 51,
			Format_DiamondNumForFriendBattleTicket,
			Text_BarrierNumForSale = 53,
			Format_BarrierNumForSale,
			Text_GlassesNumForSale = 55,
			Format_GlassesNumForSale,
			Text_SpecialSlotNumForSale = 57,
			Format_SpecialSlotNumForSale = 59,
			Text_OnlineBattleTicketNumForSale = 60,
			Format_OnlineBattleTicketNumForSale,
			Text_FriendBattleTicketNumForSale = 62,
			Format_FriendBattleTicketNumForSale,
			Text_GochiTicketCoinNumForFriendBattle = 64,
			Format_GochiTicketCoinNumForFriendBattle,
			Text_FortuneCoinNum = 66,
			Format_FortuneCoinNum,
			Text_RareMedalNum = 68,
			Format_RareMedalNum,

			/// <summary>
			/// The values from here count up by one from 100. Text_FrindBattleUnlockStage is 100
			/// and Format_FireGuideDisableUnlockStage ends at 111.
			/// </summary>
			Text_FrindBattleUnlockStage = 100,
			Format_FriendBattleUnlockStage,
			Text_OnlineBattleUnlockStage,
			Format_OnlineBattleUnlockStage,
			Text_SlotUnlockStage,
			Format_SlotUnlockStage,
			Text_ItemSearchUnlockStage,
			Format_ItemSearchUnlockStage,
			Text_BarrierUnlockStage,
			Format_BarrierUnlockStage,
			Text_FireGuideDisableUnlockStage,
			Format_FireGuideDisableUnlockStage,
			/// <summary>
			/// This is set to 111, the same value Format_FireGuideDisableUnlockStage reaches by
			/// counting up from 100. The two names are therefore one value, and a field set to
			/// either one runs the same switch case in SetVariable.
			/// </summary>
			Text_BonusStar = 111,
			Format_BonusStar,
			Slider_BonusStar,
			Text_BonusNum = 114,
			Format_BonusNum,
			Text_RentDaysCoin = 116,
			Format_RentDaysCoin,
			Text_RentPriceCoin = 118,
			Format_RentPriceCoin,
			Text_RentDaysDiamond = 120,
			Format_RentDaysDiamond,
			Text_RentPriceDiamond = 122,
			Format_RentPriceDiamond,
			Text_AvatarName = 124,
			Format_AvatarName,
			Text_AvatarLevel = 126,
			Format_AvatarLevel,
			Text_AvatarBP = 128,
			Format_AvatarBP,
			Text_AvatarNextBP = 130,
			Format_AvatarNextBP,
			/// <summary>
			/// Explicitly 132. Text_AvatarRentalRemainTimes follows as 133.
			/// </summary>
			Slider_AvatarBP = 132,
			Text_AvatarRentalRemainTimes,

			/// <summary>
			/// Makes the element's slider non-interactive. It does not write a value.
			/// </summary>
			Disable_Slider = 900,

			/// <summary>
			/// Visibility rules from 1000 come in positive and negated pairs. Each negated member
			/// runs the inverse of its partner's check.
			/// </summary>
			Visible_HasHeart = 1000,
			Visible_HasNoHeart,
			Visible_HasCoinForOnlineBattle,
			Visible_HasNoCoinForOnlineBattle,
			Visible_HasDiamondForContinue,
			Visible_HasNoDiamondForContinue,
			Visible_HasGlasses,
			Visible_HasNoGlasses,
			Visible_HasBarrier,
			Visible_HasNoBarrier,
			Visible_HasSpecialSlot,
			Visible_HasNoSpecialSlot,
			Visible_HasOnlineBattleTicket,
			Visible_HasNoOnlineBattleTicket,
			Visible_HasFriendBattleTicket,
			Visible_HasNoFriendBattleTicket,
			Visible_HasAvatarRentalTicket,
			Visible_HasNoAvatarRentalTicket,
			Visible_CanUseAvatar,
			Visible_CanNotUseAvatar,
			Visible_HasGochiFriendBattleTicket,
			Visible_HasNoGochiFriendBattleTicket,
			Visible_HasCoinForFriendBattle,
			Visible_HasNoCoinForFriendBattle,
			Visible_HasGochiCoinForFriendBattle,
			Visible_HasNoGochiCoinForFriendBattle,
			Visible_HasGochiTicketCoinForFriendBattle,
			Visible_HasNoGochiTicketCoinForFriendBattle,
			Visible_ExistGochiTicketCoinForFriendBattle,
			Visible_ExistNoGochiTicketCoinForFriendBattle,

			Visible_IsFriendBattleUnlocked = 1100,
			Visible_IsFriendBattleLocked,
			Visible_IsOnlineBattleUnlocked,
			Visible_IsOnlineBattleLocked,
			Visible_IsSlotUnlocked,
			Visible_IsSlotLocked,
			Visible_IsItemSearchUnlocked,
			Visible_IsItemSearchLocked,
			Visible_IsBarrierUnlocked,
			Visible_IsBarrierLocked,
			Visible_IsFireGuideDisableUnlocked,
			Visible_IsFireGuideDisableLocked,
			/// <summary>
			/// The condition members compare against the parent canvas's condition parameter with
			/// the fixed numbers 0, 1 and 2 (see IsCondition).
			/// </summary>
			Visible_IsCondition0,
			Visible_IsNotCondition0,
			Visible_IsCondition1,
			Visible_IsNotCondition1,
			Visible_IsCondition2,
			Visible_IsNotCondition2,
			Visible_IsBonusStageAvailable,
			Visible_IsNoBonusStageAvailable,

			Image_CurrentAvatar = 2000,
			Image_CurrentAvatarLarge,
			Image_CurrentAvatarWin,
			Image_CurrentAvatarLose,
			Image_CurrentAvatarRankUp1,
			Image_CurrentAvatarRankDown1,
			Image_CurrentAvatarRankUp2,
			Image_CurrentAvatarRankDown2,

			/* Scene Jump */

			Goto_Logo = 3000,
			Goto_Title,
			Goto_Home,
			Goto_Eula,
			Goto_License,
			Goto_Shikin,
			Goto_Tokutei,
			Goto_Diamond,
			Goto_ItemShop,
			Goto_DiamondShop,
			Goto_Information,
			Goto_Gift,
			Goto_Achievement,
			Goto_GotoSetting,
			Goto_Ranking,
			Goto_ComBattle,
			Goto_Online,
			Goto_CharacterSelect,
			Goto_GoogleAnalytics,
			Goto_PrivacyPolicy,
			Goto_AdServices,

			/* Touch trigger */

			TouchTrigger_Start = 5000,
			TouchTrigger_Interact,

			/* URL Open */

			OpenParameterURL = 6000,
			OpenWebSequenceURL,
			OpenVideoURL,

			/* Avatar Skill */

			Visible_HasSkill = 9999,
			Visible_HasNoSkill,
			Visible_HasSkill1,
			Visible_HasSkill2,
			Visible_HasSkill3,
			Visible_HasSkill4,
			Visible_HasSkill5,
			Image_Skill1 = 10101,
			Image_Skill2,
			Image_Skill3,
			Image_Skill4,
			Image_Skill5,
			Text_SkillEffect1 = 10201,
			Format_SkillEffect1,
			Text_SkillEffect2,
			Format_SkillEffect2,
			Text_SkillEffect3,
			Format_SkillEffect3,
			Text_SkillEffect4,
			Format_SkillEffect4,
			Text_SkillEffect5,
			Format_SkillEffect5,

			Visible_IsPremium = 10301,
			Visible_IsEncountUp,
			Visible_IsCoinUp,
			Visible_IsAvatarExpUp,
			Text_PremiumPower = 10401,
			Format_PremiumPower,
			Text_EncountUpPower,
			Format_EncountUpPower,
			Text_CoinUpPower,
			Format_CoinUpPower,
			Text_AvatarExpUpPower,
			Format_AvatarExpUpPower,

			Text_PremiumRemainTimes = 10501,
			Text_EncountUpRemainTimes,
			Text_CoinUpRemainTimes,
			Text_AvatarExpUpRemainTimes
		}

		/// <summary>
		/// Blind order passed to StartBlind by GotoComBattle. The tutorial value is used only when
		/// its isHomeTutorial argument is true.
		/// </summary>
		private const int DEFAULT_BLIND_ORDER = -1;
		private const int TUTORIAL_BLIND_ORDER = 10000;

		// ========================================

		protected override void OnAwake()
		{
			base.OnAwake();

			// Subscribes only when the flag is set in the inspector. Components without it refresh
			// only once, from OnStarted, unless SetVariable is called directly.
			if( m_UpdateTimer )
			{
				BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
				if( uiController != null )
				{
					uiController.AddTimerListener( OnUpdateUI );
				}
			}

			return;
		}

		/// <summary>
		/// Removes the timer listener whether or not OnAwake added one. The engine instance is
		/// checked first because the engine can already be gone when the component is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if( BomGameEngine.GetInstance() != null )
			{
				BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
				if( uiController != null )
				{
					uiController.RemoveTimerListener( OnUpdateUI );
				}
			}

			return;
		}

		/// <summary>
		/// Performs the first refresh, so bindings take effect even on components that never
		/// subscribe to the timer.
		/// </summary>
		protected override void OnStarted()
		{
			OnUpdateUI();
		}

		/// <summary>
		/// Plays the interaction sound unless m_noSound is set. An unset label falls back to the
		/// default decide sound.
		/// </summary>
		protected override void OnInteraction()
		{
			if( m_noSound)
			{
				return;
			}

			string soundLabel = m_soundLabel;

			// The string "-1" is handled like NON, so a field holding either one still plays the
			// default sound instead of an unknown label.
			if( soundLabel == USndDefine.LabelString.NON || soundLabel == "-1" )
			{
				soundLabel = USndDefine.LabelString.SE_DECIDE_01;
			}

			BomGameEngine.GetInstance().GetSoundEngine().Play( soundLabel );
		}

		/// <summary>
		/// Applies the primary binding and then the secondary one. NON on either one skips that
		/// call. SetVariable is otherwise stateless, so calling this repeatedly simply rewrites the
		/// same properties.
		/// </summary>
		protected override void OnUpdateUI()
		{
			if( m_variableType != VariableType.NON )
			{
				SetVariable( m_variableType );
			}

			if( m_subVariableType != VariableType.NON )
			{
				SetVariable( m_subVariableType );
			}
		}

		/// <summary>
		/// Dispatches one binding. Text_ members pass a string to SetText. Format_ members pass the
		/// value to SetFormatValue: some pass an int and some pass a string, depending on the case.
		/// Goto_, TouchTrigger_ and Open members replace the event listeners instead of writing a
		/// value. Any value without a case, NON included, leaves the element unchanged.
		/// </summary>
		public void SetVariable( VariableType variableType )
		{
			switch( variableType )
			{
				// 一般関数 -------------------------------------------------------------------------

				case VariableType.Text_LifeUpIntervalMinutes:
					// Concatenating with "" turns the int into its decimal text, for example 30
					// becomes "30".
					SetText( "" + GetLifeUpIntervalMinutes() );
					break;
				case VariableType.Format_LifeUpIntervalMinutes:
					SetFormatValue( GetLifeUpIntervalMinutes() );
					break;
				case VariableType.Text_DiamondNumForFillHeart:
					SetText( "" + GetDiamondNumForFillHeart() );
					break;
				case VariableType.Format_DiamondNumForFillHeart:
					SetFormatValue( GetDiamondNumForFillHeart() );
					break;
				case VariableType.Text_DiamondNumForContinue:
					SetText( "" + GetDiamondNumForContinue() );
					break;
				case VariableType.Format_DiamondNumForContinue:
					SetFormatValue( GetDiamondNumForContinue() );
					break;
				case VariableType.Format_CoinFillRate:
					{
						// Passes three arguments, interval then amount then maximum, in that
						// order. With no profile loaded, the values are 48, 1 and 300.
						int coinFillIntervel = GetCoinFillInterval();
						int coinFillNum		= GetCoinFillNum();
						int coinFillMax		= GetCoinFillMax();
						SetFormatValue( coinFillIntervel, coinFillNum, coinFillMax );
					}
					break;
				case VariableType.Format_AdMovieTimesInHour:
					// GetAdMovieTimesInHour always returns 20, so this format value never changes
					// at runtime.
					SetFormatValue( GetAdMovieTimesInHour() );
					break;

				// Coin 数 -------------------------------------------------------------------------

				case VariableType.Text_CoinNumForOnlineBattle:
					SetText( "" + GetCoinNumForOnlineBattle() );
					break;
				case VariableType.Format_CoinNumForOnlineBattle:
					SetFormatValue( GetCoinNumForOnlineBattle() );
					break;
				case VariableType.Text_CoinNumForOnlineBattleTicket:
					SetText( "" + GetCoinNumForOnlineBattleTicket() );
					break;
				case VariableType.Format_CoinNumForOnlineBattleTicket:
					SetFormatValue( GetCoinNumForOnlineBattleTicket() );
					break;
				case VariableType.Text_CoinNumForFriendBattle:
					SetText( "" + GetCoinNumForFriendBattle() );
					break;
				case VariableType.Format_CoinNumForFriendBattle:
					SetFormatValue( GetCoinNumForFriendBattle() );
					break;
				case VariableType.Text_GochiCoinNumForFriendBattle:
					SetText( "" + GetGochiCoinNumForFriendBattle() );
					break;
				case VariableType.Format_GochiCoinNumForFriendBattle:
					SetFormatValue( GetGochiCoinNumForFriendBattle() );
					break;

				case VariableType.Text_HeartNum:
					// Display counts come from the profile's GetDisplay* accessors, while the Has*
					// checks further down read GetHeart, GetCoin and GetDiamond. Text and checks
					// can therefore use different sources.
					SetText( "" + GetHeartNum() );
					break;
				case VariableType.Format_HeartNum:
					SetFormatValue( GetHeartNum().ToString() );
					break;
				case VariableType.Text_CoinNum:
					SetText( "" + GetCoinNum() );
					break;
				case VariableType.Format_CoinNum:
					SetFormatValue( GetCoinNum().ToString() );
					break;
				case VariableType.Text_DiamondNum:
					SetText( "" + GetDiamondNum() );
					break;
				case VariableType.Format_DiamondNum:
					SetFormatValue( GetDiamondNum().ToString() );
					break;
				case VariableType.Text_GlassesNum:
					SetText( "" + GetGlassesNum() );
					break;
				case VariableType.Format_GlassesNum:
					SetFormatValue( GetGlassesNum().ToString() );
					break;
				case VariableType.Text_BarrierNum:
					SetText( "" + GetBarrierNum() );
					break;
				case VariableType.Format_BarrierNum:
					SetFormatValue( GetBarrierNum().ToString() );
					break;
				case VariableType.Text_SpecialSlotNum:
					SetText( "" + GetSpecialSlotNum() );
					break;
				case VariableType.Format_SpecialSlotNum:
					SetFormatValue( GetSpecialSlotNum().ToString() );
					break;
				case VariableType.Text_FriendBattleTicketNum:
					SetText( "" + GetFriendBattleTicketNum() );
					break;
				case VariableType.Format_FriendBattleTicketNum:
					SetFormatValue( GetFriendBattleTicketNum().ToString() );
					break;
				case VariableType.Text_OnlineBattleTicketNum:
					SetText( "" + GetOnlineBattleTicketNum() );
					break;
				case VariableType.Format_OnlineBattleTicketNum:
					SetFormatValue( GetOnlineBattleTicketNum().ToString() );
					break;
				case VariableType.Text_AvatarRentalTicketNum:
					SetText( "" + GetAvatarRentalTicketNum() );
					break;
				case VariableType.Format_AvatarRentalTicketNum:
					SetFormatValue( GetAvatarRentalTicketNum().ToString() );
					break;
				case VariableType.Text_BonusStageTotalNum:
					SetText( "" + GetBonusStageTotalNum() );
					break;
				case VariableType.Format_BonusStageTotalNum:
					SetFormatValue( GetBonusStageTotalNum().ToString() );
					break;
				case VariableType.Text_OnlineBattleTicketNumForOnlineBattle:
					SetText( "" + GetOnlineBattleTicketNumForOnlineBattle() );
					break;
				case VariableType.Format_OnlineBattleTicketNumForOnlineBattle:
					SetFormatValue( GetOnlineBattleTicketNumForOnlineBattle().ToString() );
					break;
				case VariableType.Text_FriendBattleTicketNumForFriendBattle:
					SetText( "" + GetFriendBattleTicketNumForFriendBattle() );
					break;
				case VariableType.Format_FriendBattleTicketNumForFriendBattle:
					SetFormatValue( GetFriendBattleTicketNumForFriendBattle().ToString() );
					break;
				case VariableType.Text_GochiFriendBattleTicketNumForFriendBattle:
					SetText( "" + GetGochiFriendBattleTicketNumForFriendBattle() );
					break;
				case VariableType.Format_GochiFriendBattleTicketNumForFriendBattle:
					SetFormatValue( GetGochiFriendBattleTicketNumForFriendBattle().ToString() );
					break;

				case VariableType.Text_DiamondNumForBarrier:
					SetText( "" + GetDiamondNumForBarrier() );
					break;
				case VariableType.Format_DiamondNumForBarrier:
					SetFormatValue( GetDiamondNumForBarrier().ToString() );
					break;
				case VariableType.Text_DiamondNumForGlasses:
					SetText( "" + GetDiamondNumForGlasses() );
					break;
				case VariableType.Format_DiamondNumForGlasses:
					SetFormatValue( GetDiamondNumForGlasses().ToString() );
					break;
				case VariableType.Text_DiamondNumForSpecialSlot:
					// The special-slot price and sale-amount cases call GetDiamondNumForSlot and
					// GetSlotNumForSale, which look up the SPECIAL_SLOT_TICKET shop item.
					SetText( "" + GetDiamondNumForSlot() );
					break;
				case VariableType.Format_DiamondNumForSpecialSlot:
					SetFormatValue( GetDiamondNumForSlot().ToString() );
					break;
				case VariableType.Text_DiamondNumForOnlineBattlTicket:
					SetText( "" + GetDiamondNumForOnlineBattlTicket() );
					break;
				case VariableType.Format_DiamondNumForOnlineBattleTicket:
					SetFormatValue( GetDiamondNumForOnlineBattlTicket().ToString() );
					break;
				case VariableType.Text_DiamondNumForFriendBattlTicket:
					SetText( "" + GetDiamondNumForFriendBattlTicket() );
					break;
				case VariableType.Format_DiamondNumForFriendBattleTicket:
					SetFormatValue( GetDiamondNumForFriendBattlTicket().ToString() );
					break;
				case VariableType.Text_BarrierNumForSale:
					SetText( "" + GetBarrierNumForSale() );
					break;
				case VariableType.Format_BarrierNumForSale:
					SetFormatValue( GetBarrierNumForSale().ToString() );
					break;
				case VariableType.Text_GlassesNumForSale:
					SetText( "" + GetGlassesNumForSale() );
					break;
				case VariableType.Format_GlassesNumForSale:
					SetFormatValue( GetGlassesNumForSale().ToString() );
					break;
				case VariableType.Text_SpecialSlotNumForSale:
					SetText( "" + GetSlotNumForSale() );
					break;
				case VariableType.Format_SpecialSlotNumForSale:
					SetFormatValue( GetSlotNumForSale().ToString() );
					break;
				case VariableType.Text_OnlineBattleTicketNumForSale:
					SetText( "" + GetOnlineBattleTicketNumForSale() );
					break;
				case VariableType.Format_OnlineBattleTicketNumForSale:
					SetFormatValue( GetOnlineBattleTicketNumForSale().ToString() );
					break;
				case VariableType.Text_FriendBattleTicketNumForSale:
					SetText( "" + GetFriendBattleTicketNumForSale() );
					break;
				case VariableType.Format_FriendBattleTicketNumForSale:
					SetFormatValue( GetFriendBattleTicketNumForSale().ToString() );
					break;
				case VariableType.Text_GochiTicketCoinNumForFriendBattle:
					SetText( "" + GetGochiTicketCoinNumForFriendBattle() );
					break;
				case VariableType.Format_GochiTicketCoinNumForFriendBattle:
					SetFormatValue( GetGochiTicketCoinNumForFriendBattle().ToString() );
					break;
				case VariableType.Text_FortuneCoinNum:
					SetText( "" + GetFortuneCoinNum() );
					break;
				case VariableType.Format_FortuneCoinNum:
					SetFormatValue( GetFortuneCoinNum().ToString() );
					break;
				case VariableType.Text_RareMedalNum:
					SetText( "" + GetRareMedalNum() );
					break;
				case VariableType.Format_RareMedalNum:
					SetFormatValue( GetRareMedalNum().ToString() );
					break;

				// アンロック関連 -------------------------------------------------------------------------

				case VariableType.Text_ItemSearchUnlockStage:
					SetText( "" + GetItemSearchUnlockStageNum() );
					break;
				case VariableType.Format_ItemSearchUnlockStage:
					SetFormatValue( "" + GetItemSearchUnlockStageNum() );
					break;
				case VariableType.Text_BarrierUnlockStage:
					SetText( "" + GetBarrierUnlockStageNum() );
					break;
				case VariableType.Format_BarrierUnlockStage:
					SetFormatValue( "" + GetBarrierUnlockStageNum() );
					break;
				case VariableType.Text_SlotUnlockStage:
					SetText( "" + GetSlotUnlockStageNum() );
					break;
				case VariableType.Format_SlotUnlockStage:
					SetFormatValue( "" + GetSlotUnlockStageNum() );
					break;
				// Because Text_BonusStar has the same value, 111, this case also runs for it. It
				// writes the stars left toward the next bonus battle over the stars each battle
				// costs, for example "20 / 100".
				case VariableType.Format_FireGuideDisableUnlockStage:
					SetText( GetStarNum() + " / " + GetStarNumForBonusBattle() );
					break;

				// ボーナスバトルスター数 -------------------------------------------------------------------------
				case VariableType.Format_BonusStar:
					// Passes the star count and the per-battle requirement as two format
					// arguments. GetStarNum is already reduced modulo the requirement, so the
					// first value stays below the second whenever the requirement is positive.
					SetFormatValue( GetStarNum(), GetStarNumForBonusBattle() );
					break;
				// Drives a slider instead of text. Value and maximum are set one after the other
				// from the same getters used by Format_BonusStar.
				case VariableType.Slider_BonusStar:
					SetValue( GetStarNum() );
					SetMaxValue( GetStarNumForBonusBattle() );
					break;
				case VariableType.Text_BonusNum:
					SetText( "" + GetBonusNum() );
					break;
				case VariableType.Format_BonusNum:
					SetFormatValue( "" + GetBonusNum() );
					break;

				// 現在装備中のアバター情報 -------------------------------------------------------------------------

				case VariableType.Text_RentDaysCoin:
					SetText( "" + GetCurrentAvatarRentDaysCoin() );
					break;
				case VariableType.Format_RentDaysCoin:
					SetFormatValue( GetCurrentAvatarRentDaysCoin().ToString() );
					break;
				case VariableType.Text_RentPriceCoin:
					SetText( "" + GetCurrentAvatarRentPriceCoin() );
					break;
				case VariableType.Format_RentPriceCoin:
					SetFormatValue( GetCurrentAvatarRentPriceCoin().ToString() );
					break;
				case VariableType.Text_RentDaysDiamond:
					SetText( "" + GetCurrentAvatarRentDaysDiamond() );
					break;
				case VariableType.Format_RentDaysDiamond:
					SetFormatValue( GetCurrentAvatarRentDaysDiamond().ToString() );
					break;
				case VariableType.Text_RentPriceDiamond:
					SetText( "" + GetCurrentAvatarRentPriceDiamond() );
					break;
				case VariableType.Format_RentPriceDiamond:
					SetFormatValue( GetCurrentAvatarRentPriceDiamond().ToString() );
					break;
				case VariableType.Text_AvatarName:
					SetText( "" + GetCurrentAvatarName() );
					break;
				case VariableType.Format_AvatarName:
					SetFormatValue( GetCurrentAvatarName().ToString() );
					break;
				case VariableType.Text_AvatarLevel:
					SetText( "" + GetCurrentAvatarLevel() );
					break;
				case VariableType.Format_AvatarLevel:
					SetFormatValue( GetCurrentAvatarLevel().ToString() );
					break;
				case VariableType.Text_AvatarBP:
					SetText( "" + GetCurrentAvatarBP() );
					break;
				case VariableType.Format_AvatarBP:
					SetFormatValue( GetCurrentAvatarBP().ToString() );
					break;
				case VariableType.Text_AvatarNextBP:
					SetText( "" + GetCurrentAvatarNextBP() );
					break;
				case VariableType.Format_AvatarNextBP:
					SetFormatValue( GetCurrentAvatarNextBP().ToString() );
					break;
				// The slider runs from the avatar's level-start BP. With startBp 100, bp 150 and
				// nextBp 300, the value is 50 and the maximum is 200.
				case VariableType.Slider_AvatarBP:
					SetValue( GetCurrentAvatarBP() );
					SetMaxValue( GetCurrentAvatarNextBP() );
					break;
				case VariableType.Text_AvatarRentalRemainTimes:
					// Passes the string from AvatarData.GetRentalRemainTimeString directly,
					// without a format step. With no current avatar, the text is empty.
					SetText( GetCurrentAvatarRentalRemainTimes() );
					break;

				// Disable -------------------------------------------------------------------------

				case VariableType.Disable_Slider:
					// Only affects elements that have a slider. Elements without one are left as
					// they are.
					Slider slider = GetSlider();
					if( slider != null )
					{
						slider.interactable = false;
					}
					break;

				// Visible が True -------------------------------------------------------------------------

				case VariableType.Visible_HasHeart:
					// Each visibility case passes one boolean check to SetVisibility. When the
					// needed data is missing, the checks' own fallbacks decide whether the element
					// shows.
					SetVisibility( HasHeart() );
					break;
				case VariableType.Visible_HasNoHeart:
					SetVisibility( HasNoHeart() );
					break;
				case VariableType.Visible_HasCoinForOnlineBattle:
					SetVisibility( HasCoinForOnlineBattle() );
					break;
				case VariableType.Visible_HasNoCoinForOnlineBattle:
					SetVisibility( HasNoCoinForOnlineBattle() );
					break;
				case VariableType.Visible_HasDiamondForContinue:
					SetVisibility( HasDiamondForContinue() );
					break;
				case VariableType.Visible_HasNoDiamondForContinue:
					SetVisibility( HasNoDiamondForContinue() );
					break;
				case VariableType.Visible_HasGlasses:
					SetVisibility( HasGlasses() );
					break;
				case VariableType.Visible_HasNoGlasses:
					SetVisibility( HasNoGlasses() );
					break;
				case VariableType.Visible_HasBarrier:
					SetVisibility( HasBarrier() );
					break;
				case VariableType.Visible_HasNoBarrier:
					SetVisibility( HasNoBarrier() );
					break;
				case VariableType.Visible_HasSpecialSlot:
					SetVisibility( HasSpecialSlot() );
					break;
				case VariableType.Visible_HasNoSpecialSlot:
					SetVisibility( HasNoSpecialSlot() );
					break;
				case VariableType.Visible_HasOnlineBattleTicket:
					SetVisibility( HasOnlineBattleTicket() );
					break;
				case VariableType.Visible_HasNoOnlineBattleTicket:
					SetVisibility( HasNoOnlineBattleTicket() );
					break;
				case VariableType.Visible_HasFriendBattleTicket:
					SetVisibility( HasFriendBattleTicket() );
					break;
				case VariableType.Visible_HasNoFriendBattleTicket:
					SetVisibility( HasNoFriendBattleTicket() );
					break;
				case VariableType.Visible_HasGochiFriendBattleTicket:
					SetVisibility( HasGochiFriendBattleTicket() );
					break;
				case VariableType.Visible_HasNoGochiFriendBattleTicket:
					SetVisibility( HasNoGochiFriendBattleTicket() );
					break;
				case VariableType.Visible_HasCoinForFriendBattle:
					SetVisibility( HasCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasNoCoinForFriendBattle:
					SetVisibility( HasNoCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasGochiCoinForFriendBattle:
					SetVisibility( HasGochiCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasNoGochiCoinForFriendBattle:
					SetVisibility( HasNoGochiCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasGochiTicketCoinForFriendBattle:
					SetVisibility( HasGochiTicketCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasNoGochiTicketCoinForFriendBattle:
					SetVisibility( HasNoGochiTicketCoinForFriendBattle() );
					break;
				case VariableType.Visible_ExistGochiTicketCoinForFriendBattle:
					SetVisibility( ExistGochiTicketCoinForFriendBattle() );
					break;
				case VariableType.Visible_ExistNoGochiTicketCoinForFriendBattle:
					SetVisibility( ExistNoGochiTicketCoinForFriendBattle() );
					break;
				case VariableType.Visible_HasAvatarRentalTicket:
					SetVisibility( HasAvatarRentalTicket() );
					break;
				case VariableType.Visible_HasNoAvatarRentalTicket:
					SetVisibility( HasNoAvatarRentalTicket() );
					break;
				case VariableType.Visible_CanUseAvatar:
					SetVisibility( CanUseAvatar() );
					break;
				case VariableType.Visible_CanNotUseAvatar:
					SetVisibility( CanNotUseAvatar() );
					break;

				case VariableType.Visible_IsFriendBattleUnlocked:
					SetVisibility( IsFriendBattleUnlocked() );
					break;
				case VariableType.Visible_IsFriendBattleLocked:
					SetVisibility( IsFriendBattleLocked() );
					break;
				case VariableType.Visible_IsOnlineBattleUnlocked:
					SetVisibility( IsOnlineBattleUnlocked() );
					break;
				case VariableType.Visible_IsOnlineBattleLocked:
					SetVisibility( IsOnlineBattleLocked() );
					break;
				case VariableType.Visible_IsSlotUnlocked:
					SetVisibility( IsSlotUnlocked() );
					break;
				case VariableType.Visible_IsSlotLocked:
					SetVisibility( IsSlotLocked() );
					break;
				case VariableType.Visible_IsItemSearchUnlocked:
					SetVisibility( IsItemSearchUnlocked() );
					break;
				case VariableType.Visible_IsItemSearchLocked:
					SetVisibility( IsItemSearchLocked() );
					break;
				case VariableType.Visible_IsBarrierUnlocked:
					SetVisibility( IsBarrierUnlocked() );
					break;
				case VariableType.Visible_IsBarrierLocked:
					SetVisibility( IsBarrierLocked() );
					break;
				case VariableType.Visible_IsFireGuideDisableUnlocked:
					SetVisibility( IsFireGuideDisableUnlocked() );
					break;
				case VariableType.Visible_IsFireGuideDisableLocked:
					SetVisibility( IsFireGuideDisableLocked() );
					break;
				// IsCondition is an instance method because it reads this element's parent canvas,
				// unlike the static checks around it.
				case VariableType.Visible_IsCondition0:
					SetVisibility(IsCondition(0));
					break;
				case VariableType.Visible_IsNotCondition0:
					SetVisibility(IsNotCondition(0));
					break;
				case VariableType.Visible_IsCondition1:
					SetVisibility(IsCondition(1));
					break;
				case VariableType.Visible_IsNotCondition1:
					SetVisibility(IsNotCondition(1));
					break;
				case VariableType.Visible_IsCondition2:
					SetVisibility(IsCondition(2));
					break;
				case VariableType.Visible_IsNotCondition2:
					SetVisibility(IsNotCondition(2));
					break;
				case VariableType.Visible_IsBonusStageAvailable:
					SetVisibility( IsBonusStageAvailable() );
					break;
				case VariableType.Visible_IsNoBonusStageAvailable:
					SetVisibility( IsNotBonusStageAvailable() );
					break;

				// 画像 -------------------------------------------------------------------------

				case VariableType.Image_CurrentAvatar:
					// Image cases pass a sprite from the current avatar to SetImage. The getters
					// called here are not shown in this part of the class.
					SetImage( GetCurrentAvatarImage() );
					break;
				case VariableType.Image_CurrentAvatarLarge:
					SetImage( GetCurrentAvatarImageLarge() );
					break;
				case VariableType.Image_CurrentAvatarWin:
					SetImage( GetCurrentAvatarImageWin() );
					break;
				case VariableType.Image_CurrentAvatarLose:
					SetImage( GetCurrentAvatarImageLose() );
					break;
				case VariableType.Image_CurrentAvatarRankUp1:
					SetImage( GetCurrentAvatarImageRankUp1() );
					break;
				case VariableType.Image_CurrentAvatarRankDown1:
					SetImage( GetCurrentAvatarImageRankDown1() );
					break;
				case VariableType.Image_CurrentAvatarRankUp2:
					SetImage( GetCurrentAvatarImageRankUp2() );
					break;
				case VariableType.Image_CurrentAvatarRankDown2:
					SetImage( GetCurrentAvatarImageRankDown2() );
					break;
				// Each jump case clears the existing listeners and then adds one decide listener.
				// OnUpdateUI can run again from the timer, so clearing first keeps a single jump
				// handler per element. The jump itself happens only when the element is decided,
				// not during refresh.
				case VariableType.Goto_Logo:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoLogo();
						} );
					break;
				case VariableType.Goto_Title:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoTitle();
						} );
					break;
				case VariableType.Goto_Home:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoHome();
						} );
					break;
				case VariableType.Goto_Eula:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoEula();
						} );
					break;
				case VariableType.Goto_License:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoLicense();
						} );
					break;
				case VariableType.Goto_Shikin:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoShikin();
						} );
					break;
				case VariableType.Goto_Tokutei:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoTokutei();
						} );
					break;
				case VariableType.Goto_Diamond:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoDiamond();
						} );
					break;
				case VariableType.Goto_ItemShop:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoItemShop();
						} );
					break;
				case VariableType.Goto_DiamondShop:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoDiamondShop();
						} );
					break;
				case VariableType.Goto_Information:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoInformation();
						} );
					break;
				case VariableType.Goto_Gift:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoGift();
						} );
					break;
				case VariableType.Goto_Achievement:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoAchievement();
						} );
					break;
				case VariableType.Goto_GotoSetting:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoSetting();
						} );
					break;
				case VariableType.Goto_Ranking:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoRanking();
						} );
					break;
				case VariableType.Goto_ComBattle:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoComBattle();
						} );
					break;
				case VariableType.Goto_Online:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoOnline();
						} );
					break;
				case VariableType.Goto_CharacterSelect:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoCharacterSelect();
						} );
					break;
				case VariableType.Goto_GoogleAnalytics:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoGoogleAnalytics();
						} );
					break;
				case VariableType.Goto_PrivacyPolicy:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoPrivacyPolicy();
						} );
					break;
				case VariableType.Goto_AdServices:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
						{
							GotoAdServices();
						} );
					break;

				// Uses pointer-down instead of decide, so the animator trigger fires as soon as
				// the element is pressed.
				case VariableType.TouchTrigger_Start:
					ClearEventListeners();
					AddPointerDownEventListener( (UIEventData data) =>
						{
							SetTrigger( "Start" );
						} );
					break;

				case VariableType.TouchTrigger_Interact:
					ClearEventListeners();
					AddPointerDownEventListener( (UIEventData data) =>
						{
							// Sets the trigger only while the current animation is below 98
							// percent of its normalized time, so a press near or after the end of
							// the clip does nothing.
							if( GetAnimationNormalizedTime() < 0.98f )
							{
								SetTrigger( "Interact" );
							}
						} );
					break;

				// Reads the BomUIParameter on the same GameObject when the element is decided, not
				// at refresh time. A missing component or an empty value opens nothing.
				case VariableType.OpenParameterURL:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
					{
						BomUIParameter parameter = GetComponent<BomUIParameter>();
						if( parameter != null && !string.IsNullOrEmpty( parameter.value ) )
						{
							Application.OpenURL( parameter.value );
						}
					} );
					break;

				case VariableType.OpenWebSequenceURL:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
					{
						OpenWebSequenceURL();
					} );
					break;
					
				case VariableType.OpenVideoURL:
					ClearEventListeners();
					AddDecideEventListener( (UIEventData data) =>
					{
						OpenVideoURL();
					} );
					break;

				// Skill cases read the current avatar's five skill slots through GetSkillId. Slots
				// 1 to 5 are fixed by the case.
				case VariableType.Visible_HasSkill:
					SetVisibility( HasSkill() );
					break;
				case VariableType.Visible_HasNoSkill:
					SetVisibility( HasNoSkill() );
					break;
				case VariableType.Visible_HasSkill1:
					SetVisibility( HasSkill(1) );
					break;
				case VariableType.Visible_HasSkill2:
					SetVisibility( HasSkill(2) );
					break;
				case VariableType.Visible_HasSkill3:
					SetVisibility( HasSkill(3) );
					break;
				case VariableType.Visible_HasSkill4:
					SetVisibility( HasSkill(4) );
					break;
				case VariableType.Visible_HasSkill5:
					SetVisibility( HasSkill(5) );
					break;
				case VariableType.Image_Skill1:
					SetImage( GetSkillIcon(1) );
					break;
				case VariableType.Image_Skill2:
					SetImage( GetSkillIcon(2) );
					break;
				case VariableType.Image_Skill3:
					SetImage( GetSkillIcon(3) );
					break;
				case VariableType.Image_Skill4:
					SetImage( GetSkillIcon(4) );
					break;
				case VariableType.Image_Skill5:
					SetImage( GetSkillIcon(5) );
					break;
				case VariableType.Text_SkillEffect1:
					SetText( GetSkillEffectText(1) );
					break;
				case VariableType.Format_SkillEffect1:
					// Passes the already formatted effect string, so a Format_ element receives
					// text such as "15" for a percentage skill or "-" when the slot is empty.
					SetFormatValue( GetSkillEffectText(1) );
					break;
				case VariableType.Text_SkillEffect2:
					SetText( GetSkillEffectText(2) );
					break;
				case VariableType.Format_SkillEffect2:
					SetFormatValue( GetSkillEffectText(2) );
					break;
				case VariableType.Text_SkillEffect3:
					SetText( GetSkillEffectText(3) );
					break;
				case VariableType.Format_SkillEffect3:
					SetFormatValue( GetSkillEffectText(3) );
					break;
				case VariableType.Text_SkillEffect4:
					SetText( GetSkillEffectText(4) );
					break;
				case VariableType.Format_SkillEffect4:
					SetFormatValue( GetSkillEffectText(4) );
					break;
				case VariableType.Text_SkillEffect5:
					SetText( GetSkillEffectText(5) );
					break;
				case VariableType.Format_SkillEffect5:
					SetFormatValue( GetSkillEffectText(5) );
					break;

				case VariableType.Visible_IsPremium:
					// Premium flags and powers come from the user's limited-item list. They are
					// false or 0 while that list is not loaded.
					SetVisibility( IsPremium() );
					break;
				case VariableType.Visible_IsEncountUp:
					SetVisibility( IsEncountUp() );
					break;
				case VariableType.Visible_IsCoinUp:
					SetVisibility( IsCoinUp() );
					break;
				case VariableType.Visible_IsAvatarExpUp:
					SetVisibility( IsAvatarExpUp() );
					break;
				case VariableType.Text_PremiumPower:
					SetText( "" + GetPremiumPower() );
					break;
				case VariableType.Format_PremiumPower:
					SetFormatValue( GetPremiumPower().ToString() );
					break;
				case VariableType.Text_EncountUpPower:
					SetText( "" + GetEncountUpPower() );
					break;
				case VariableType.Format_EncountUpPower:
					SetFormatValue( GetEncountUpPower().ToString() );
					break;
				case VariableType.Text_CoinUpPower:
					SetText( "" + GetCoinUpPower() );
					break;
				case VariableType.Format_CoinUpPower:
					SetFormatValue( GetCoinUpPower().ToString() );
					break;
				case VariableType.Text_AvatarExpUpPower:
					SetText( "" + GetAvatarExpUpPower() );
					break;
				case VariableType.Format_AvatarExpUpPower:
					SetFormatValue( GetAvatarExpUpPower().ToString() );
					break;

				case VariableType.Text_PremiumRemainTimes:
					// Remaining-time text comes from the limited-item list, built with the same
					// language key for all four item types. It is empty when the list is missing.
					SetText( GetPremiumRemainTimes() );
					break;
				case VariableType.Text_EncountUpRemainTimes:
					SetText( GetEncountUpRemainTimes() );
					break;
				case VariableType.Text_CoinUpRemainTimes:
					SetText( GetCoinUpRemainTimes() );
					break;
				case VariableType.Text_AvatarExpUpRemainTimes:
					SetText( GetAvatarExpUpRemainTimes() );
					break;
				// Covers NON and every member without a case. Nothing is written, so the element
				// keeps its authored content.
				default:
					break;
			}
		}

		// ハートの回復間隔 -------------------------------------------------------------------------

		public static int GetLifeUpIntervalMinutes()
		{
			// Integer division by 60 truncates, so a stored interval of 1800 gives 30 and 90 gives
			// 1. With no profile loaded, the result is 60.
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.heartRestoreInterval / 60;
			}

			return 60;
		}

		// ハートの回復にはダイヤがいる -------------------------------------------------------------------------

		public static int GetDiamondNumForFillHeart()
		{
			// Price and requirement getters read ServerParams. When those are not loaded, they
			// return the fixed fallback shown at the end of each one.
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				return sp.heartDiamond;
			}

			return 1;
		}

		public static int GetDiamondNumForContinue()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				return sp.continueDiamond;
			}

			return 9;
		}

		public static int GetCoinFillInterval()
		{
			// Reads the interval from the user profile rather than the server parameters. The
			// fallback is 48.
			UserProfileData sp = GetUserProfileData();
			if(sp != null)
			{
				return sp.coinRestoreInterval;
			}

			return 48;
		}

		public static int GetAdMovieTimesInHour()
		{
			// Fixed value with no data lookup.
			return 20;
		}

		// コインの回復量 -------------------------------------------------------------------------

		public static int GetCoinFillNum()
		{
			// Fixed amount of 1 with no data lookup. It is the middle argument of
			// Format_CoinFillRate.
			return 1;
		}

		public static int GetCoinFillMax()
		{
			// Coin refill limit from the profile, or 300 without one. GetMaxCoinNum reads a
			// different profile field, coinMax.
			UserProfileData sp = GetUserProfileData();
			if(sp != null)
			{
				return sp.coinRestoreLimit;
			}

			return 300;
		}


		// 対戦を行うのに必要なコイン数 -------------------------------------------------------------------------

		public static int GetCoinNumForOnlineBattle()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				return sp.onCoin;
			}

			return 200;
		}

		// 対戦チケット * 1 と交換する場合のコイン数 -------------------------------------------------------------------

		public static int GetCoinNumForOnlineBattleTicket()
		{
			// Fixed 200 with no server lookup, unlike GetCoinNumForOnlineBattle, whose fallback is
			// the same number.
			return 200;
		}

		public static int GetCoinNumForFriendBattle()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.frCoin;
			}

			return 100;
		}

		public static int GetGochiCoinNumForFriendBattle()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				// This value also feeds GetGochiTicketCoinNumForFriendBattle as the full coin
				// price of a complete ticket set.
				return sp.ftCoin;
			}

			return 300;
		}


		// ハートの残数 -------------------------------------------------------------------------

		public static int GetHeartNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Returns the profile's display value. Count getters return 0 when no profile is
				// loaded.
				return sp.GetDisplayHeart();
			}

			return 0;
		}

		/// <summary>
		/// 現在のコイン数取得
		/// </summary>
		/// <returns></returns>
		public static int GetCoinNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.GetDisplayCoin();
			}

			return 0;
		}


		// レアメダルの残数 -------------------------------------------------------------------------

		/// <summary>
		/// 現在のレアメダル数取得
		/// </summary>
		/// <returns></returns>
		public static int GetRareMedalNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Reads GetRareMedal, not a display accessor like the heart, coin and diamond
				// getters above.
				return sp.GetRareMedal();
			}

			return 0;
		}


		/// <summary>
		/// 現在のダイヤ数取得
		/// </summary>
		/// <returns></returns>
		public static int GetDiamondNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.GetDisplayDiamond();
			}

			return 0;
		}



		// めがねの残数 -------------------------------------------------------------------------

		public static int GetGlassesNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.glasses;
			}

			return 0;
		}

		// 防壁の残数 -------------------------------------------------------------------------

		public static int GetBarrierNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.barrier;
			}

			return 0;
		}


		// 特殊スロットの残数 -------------------------------------------------------------------------

		public static int GetSpecialSlotNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.specialSlotTicket;
			}

			return 0;
		}


		// 対戦チケットの残数 -------------------------------------------------------------------------

		public static int GetOnlineBattleTicketNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.battleTicket;
			}

			return 0;
		}

		// なかよしチケットの残数 -------------------------------------------------------------------------

		public static int GetFriendBattleTicketNum()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return sp.friendTicket;
			}

			return 0;
		}

		// アバターレンタルチケットの残数 -------------------------------------------------------------------------

		public static int GetAvatarRentalTicketNum()
		{
			// Always 0, so HasAvatarRentalTicket is always false and
			// Visible_HasNoAvatarRentalTicket always shows.
			return 0;
		}

		/// <summary>
		/// Maps a gift item id to the current count getter. Both diamond ids return the same
		/// display diamond total. Any id not listed returns -1, which callers can tell apart from a
		/// real count of 0.
		/// </summary>
		public static int GetItemNum( BomType.GIFT.ItemID itemId )
		{
			int result = -1;
			switch( itemId )
			{
				case BomType.GIFT.ItemID.DIA_FREE:
				case BomType.GIFT.ItemID.DIA_COMP:
					result = GetDiamondNum();
					break;
				case BomType.GIFT.ItemID.COIN:
					result = GetCoinNum();
					break;
				case BomType.GIFT.ItemID.GLASSED:
					result = GetGlassesNum();
					break;
				case BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET:
					result = GetSpecialSlotNum();
					break;
				case BomType.GIFT.ItemID.BARRIER:
					result = GetBarrierNum();
					break;
				case BomType.GIFT.ItemID.HEART:
					result = GetHeartNum();
					break;
				case BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET:
					result = GetOnlineBattleTicketNum();
					break;
				case BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET:
					result = GetFriendBattleTicketNum();
					break;
				case BomType.GIFT.ItemID.RARE_MEDAL:
					result = GetRareMedalNum();
					break;
				default:
					break;
			}

			return result;
		}

		// それぞれのアイテムの所持制限数 -------------------------------------------------------------------------

		public static int GetItemMaxNum( BomType.GIFT.ItemID itemId )
		{
			// The server's limit table is keyed by the item id's integer value as a decimal
			// string, so an id whose value is 5 is looked up as "5". A server entry takes priority
			// over the defaults below.
			Dictionary<string, int> itemLimit = BomGameEngine.GetCommonWork().ServerData.serverParams.itemLimit;
			string itemIdStr = ((int)itemId).ToString();
			if( itemLimit.ContainsKey( itemIdStr ) )
			{
				return itemLimit[ itemIdStr ];
			}

			// なかったら以下のデフォルト値を返す
			switch( itemId )
			{
				// Coin falls back to the profile's coinMax through GetMaxCoinNum, and heart falls
				// back to the profile's GetHeartMax. Every other id, listed or not, is treated as
				// unlimited with int.MaxValue.
				case BomType.GIFT.ItemID.COIN:
					return GetMaxCoinNum();
				case BomType.GIFT.ItemID.HEART:
					return BomGameEngine.GetCommonWork().ServerData.userProfileData.GetHeartMax();
				case BomType.GIFT.ItemID.DIA_FREE:
				case BomType.GIFT.ItemID.DIA_COMP:
				case BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET:
				case BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET:
				case BomType.GIFT.ItemID.RANDOM_BUTTLE_TICKET:
				case BomType.GIFT.ItemID.AVATAR:
				case BomType.GIFT.ItemID.OLIFANT:
				case BomType.GIFT.ItemID.FIRE_RADAR:
				case BomType.GIFT.ItemID.RARE_MEDAL:
				case BomType.GIFT.ItemID.DUMMY3:
				case BomType.GIFT.ItemID.DUMMY4:
				default:
					return int.MaxValue;
			}
		}

		// ボーナスバトルの挑戦可能回数 ---------------------------------------------------------------------------

		public static int GetBonusStageTotalNum()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				// Server maximum of bonus stages, or 8 without server parameters.
				return sp.bonusStageMax;
			}

			return 8;
		}


		// オンラインバトルに必要な対戦チケット数 -------------------------------------------------------------------

		public static int GetOnlineBattleTicketNumForOnlineBattle()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				// Ticket requirements are compared against owned tickets by HasOnlineBattleTicket,
				// HasFriendBattleTicket and HasGochiFriendBattleTicket.
				return sp.onTicket;
			}

			return 1;
		}

		// なかよしバトルに必要な残高チケット数 -------------------------------------------------------------------

		public static int GetFriendBattleTicketNumForFriendBattle()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				return sp.frTicket;
			}

			return 1;
		}

		// ごちバトルに必要なチケット数 -------------------------------------------------------------------

		public static int GetGochiFriendBattleTicketNumForFriendBattle()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				return sp.ftTicket;
			}

			// The gochi requirement of 3 is the fallback divisor in
			// GetGochiTicketCoinNumForFriendBattle.
			return 3;
		}

		// 対戦に ADがアンロック -------------------------------------------------------------------------

		public static int GetComBattleADUnlockStageNum()
		{
			// Unlock getters return the server stage threshold. The Is*Unlocked checks need
			// lastUnlockedStage to be strictly greater than it, so a threshold of 4 is met from
			// stage 5.
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comAdUls;
			}

			return 4;
		}

		// 友達対戦がアンロック -------------------------------------------------------------------------

		public static int GetFriendBattleUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comFriendUls;
			}

			return 4;
		}

		/// <summary>
		/// Besides IsOnlineBattleUnlocked, IsHomeButtonPop also uses this threshold, plus one.
		/// </summary>
		public static int GetOnlineBattleUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comOnlineUls;
			}

			return 10;
		}

		public static int GetSlotUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comSlotUls;
			}

			return 9;
		}

		public static int GetItemSearchUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comGlassesUls;
			}

			return 14;
		}

		public static int GetBarrierUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comBarrierUls;
			}

			return 19;
		}

		public static int GetFireGuideDisableUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comFireRadarUls;
			}

			return 100;
		}

		/// <summary>
		/// Item unlock stages from server parameters, with different fixed fallbacks per item. The
		/// block and bomb-through items share the fallback 201.
		/// </summary>
		public static int GetKickItemUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comKickUls;
			}

			return 36;
		}

		public static int GetGroveItemUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comGloveUls;
			}

			return 61;
		}
		public static int GetBlockItemUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comWallThroughUls;
			}

			return 201;
		}
		public static int GetBombThroughItemUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comBombThroughUls;
			}

			return 201;
		}
		public static int GetNegativeItemUnlockStageNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.comSkulUls;
			}

			return 76;
		}
		/// <summary>
		/// Level-based thresholds read the onXxxUll fields, separate from the stage-based comXxxUls
		/// fields above.
		/// </summary>
		public static int GetKickItemUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onKickUll;
			}

			return 2;
		}
		public static int GetGroveItemUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onGloveUll;
			}

			return 2;
		}
		public static int GetBlockThroughItemUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onWallThroughUll;
			}

			return 4;
		}
		public static int GetBombThroughItemUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onBombThroughUll;
			}

			return 4;
		}
		public static int GetNegativeItemUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onSkulUll;
			}

			return 3;
		}
		public static int GetFireRaderUnlockLevelNum()
		{
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.onFireRadarUll;
			}

			return 3;
		}

		// ボーナスバトルに必要なスター数 -------------------------------------------------------------------

		public static int GetStarNumForBonusBattle()
		{
			// Stars needed for one bonus battle. GetStarNum, GetBonusNum and IsBonusStageAvailable
			// all divide or compare by this value.
			ServerParams sp = GetServerParams();
			if(sp != null)
			{
				return sp.bonusStageStar;
			}

			return 100;
		}

		public static int GetMaxCoinNum()
		{
			// Coin cap from the profile, or 99999 without one. It is the COIN default in
			// GetItemMaxNum.
			UserProfileData sp = GetUserProfileData();
				if(sp != null)
				{
					return sp.coinMax;
				}

			return 99999;
		}

		// ボーナスバトルのスター残高数 -------------------------------------------------------------------

		public static int GetStarNum()
		{
			UserProfileData sp = GetUserProfileData();
			if(sp != null)
			{
				// Unspent stars are clamped at 0 and then reduced modulo the per-battle cost. With
				// a total of 250, 30 used and a cost of 100, the 220 unspent stars give 20 toward
				// the next battle.
				int star = Mathf.Max( sp.bonusStarTotal - sp.bonusStarUsed, 0 );
				return ( star % GetStarNumForBonusBattle() );
			}

			return 0;
		}

		// ボーナスバトル挑戦回数 -----------------------------------------------------------------

		public static int GetBonusNum()
		{
			UserProfileData sp = GetUserProfileData();
			if(sp != null)
			{
				// Whole bonus battles available. With the same 220 unspent stars and a cost of
				// 100, this gives 2. The difference is not clamped here, and C# integer division
				// truncates toward zero, so a small negative difference still yields 0.
				return (sp.bonusStarTotal - sp.bonusStarUsed) / GetStarNumForBonusBattle();
			}

			return 0;
		}

		// 一応、サーバーに残っている総獲得スターの数を -----------------------------------------------------------

		public static int GetAllStarNum()
		{
			UserProfileData sp = GetUserProfileData();
			if(sp != null)
			{
				// The raw lifetime star total, with nothing spent subtracted.
				return sp.bonusStarTotal;
			}

			return 0;
		}


		public static bool HasHeart()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Needs at least one heart by GetHeart. Without a profile it returns true, so
				// heart-gated elements stay shown before data loads.
				return ( sp.GetHeart() >= 1 );
			}

			return true;
		}

		public static bool HasNoHeart()
		{
			return !HasHeart();
		}

		public static bool IsMaxHeart()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Compares GetHeart against GetItemMaxNum for HEART, so a server limit entry
				// overrides the profile's GetHeartMax. It is false without a profile.
				return ( sp.GetHeart() >= GetItemMaxNum( BomType.GIFT.ItemID.HEART ) );
			}

			return false;
		}

		// 対戦に必要なコインを持っているか -----------------------------------------------------------------------

		public static bool HasCoinForOnlineBattle()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Owned coins by GetCoin against the online battle cost. It is true without a
				// profile.
				return ( sp.GetCoin() >= GetCoinNumForOnlineBattle() );
			}

			return true;
		}

		public static bool HasNoCoinForOnlineBattle()
		{
			return !HasCoinForOnlineBattle();
		}

		// ハートを回復するのに必要なダイヤを持っているか -------------------------------------------------------------------------

		public static bool HasDiamondForFillHeart()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				// Unlike the continue check below, this one returns false when no profile is
				// loaded.
				return ( sp.GetDiamond() >= GetDiamondNumForFillHeart() );
			}

			return false;
		}

		public static bool HasNoDiamondForFillDiamond()
		{
			return !HasDiamondForFillHeart();
		}

		public static bool HasDiamondForContinue()
		{
			UserProfileData sp = GetUserProfileData();
			if( sp != null )
			{
				return ( sp.GetDiamond() >= GetDiamondNumForContinue() );
			}

			return true;
		}

		public static bool HasNoDiamondForContinue()
		{
			return !HasDiamondForContinue();
		}

		public static bool HasGlasses()
		{
			// Owned-item checks need more than 0 of the item. The ticket checks below instead
			// compare against the server's required count.
			return ( GetGlassesNum() > 0 ); 
		}

		public static bool HasNoGlasses()
		{
			return !HasGlasses();
		}

		public static bool HasBarrier()
		{
			return ( GetBarrierNum() > 0 );
		}

		public static bool HasNoBarrier()
		{
			return !HasBarrier();
		}

		public static bool HasSpecialSlot()
		{
			return ( GetSpecialSlotNum() > 0 );
		}

		public static bool HasNoSpecialSlot()
		{
			return !HasSpecialSlot();
		}

		public static bool HasOnlineBattleTicket()
		{
			// With onTicket 2 and one ticket owned, this is false, even though
			// GetOnlineBattleTicketNum is above 0.
			return ( GetOnlineBattleTicketNum() >= GetOnlineBattleTicketNumForOnlineBattle() );
		}

		public static bool HasNoOnlineBattleTicket()
		{
			return !HasOnlineBattleTicket();
		}

		public static bool HasFriendBattleTicket()
		{
			return ( GetFriendBattleTicketNum() >= GetFriendBattleTicketNumForFriendBattle() );
		}

		public static bool HasNoFriendBattleTicket()
		{
			return !HasFriendBattleTicket();
		}

		public static bool HasGochiFriendBattleTicket()
		{
			// Compares friend-battle tickets against the gochi requirement, not the normal
			// friend-battle requirement.
			return(GetFriendBattleTicketNum() >= GetGochiFriendBattleTicketNumForFriendBattle() );
		}

		public static bool HasNoGochiFriendBattleTicket()
		{
			return !HasGochiFriendBattleTicket();
		}

		public static bool HasCoinForFriendBattle()
		{
			return ( GetCoinNum() >= GetCoinNumForFriendBattle() );
		}

		public static bool HasNoCoinForFriendBattle()
		{
			return !HasCoinForFriendBattle();
		}

		public static bool HasGochiCoinForFriendBattle()
		{
			return ( GetCoinNum() >= GetGochiCoinNumForFriendBattle() );
		}

		public static bool HasNoGochiCoinForFriendBattle()
		{
			return !HasGochiCoinForFriendBattle();
		}

		public static bool HasGochiTicketCoinForFriendBattle()
		{
			// Compares display coins against the shortfall price from
			// GetGochiTicketCoinNumForFriendBattle. With enough tickets that price is 0, so this
			// is true.
			return ( GetCoinNum() >= GetGochiTicketCoinNumForFriendBattle() );
		}

		public static bool HasNoGochiTicketCoinForFriendBattle()
		{
			return !HasGochiTicketCoinForFriendBattle();
		}

		public static bool ExistGochiTicketCoinForFriendBattle()
		{
			// True only when the computed shortfall price is above 0, which needs fewer tickets
			// than required and a shortfall large enough to survive the integer division.
			return ( 0 < GetGochiTicketCoinNumForFriendBattle() );
		}

		public static bool ExistNoGochiTicketCoinForFriendBattle()
		{
			return !ExistGochiTicketCoinForFriendBattle();
		}

		public static bool HasAvatarRentalTicket()
		{
			return ( GetAvatarRentalTicketNum() > 0 );
		}

		public static bool HasNoAvatarRentalTicket()
		{
			return !HasAvatarRentalTicket();
		}

		public static bool CanUseAvatar()
		{
			// Expiry of the currently selected avatar decides whether it can be used.
			UserAvatarData ad = GetUserAvatarData();
			AvatarData curAvatarData = ad.GetCurrentAvatarData();

			return !curAvatarData.IsExpired();
        }

		public static bool CanNotUseAvatar()
        {
			return !CanUseAvatar();
        }

		public static bool IsFriendBattleUnlocked()
		{
			// Strictly greater than: with an unlock stage of 4, lastUnlockedStage 4 is still
			// locked and 5 is unlocked.
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage > GetFriendBattleUnlockStageNum() );
		}

		public static bool IsFriendBattleLocked()
		{
			return !IsFriendBattleUnlocked();
		}

		public static bool IsOnlineBattleUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage > GetOnlineBattleUnlockStageNum() );
		}

		public static bool IsOnlineBattleLocked()
		{
			return !IsOnlineBattleUnlocked();
		}

		public static bool IsComBattleADUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage >  GetComBattleADUnlockStageNum() );
		}

		public static bool IsComBattleADlocked()
		{
			return !IsComBattleADUnlocked();
		}

		public static bool IsSlotUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage >  GetSlotUnlockStageNum() );
		}

		public static bool IsSlotLocked()
		{
			return !IsSlotUnlocked();
		}

		public static bool IsItemSearchUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage >  GetItemSearchUnlockStageNum() );
		}

		public static bool IsItemSearchLocked()
		{
			return !IsItemSearchUnlocked();
		}

		public static bool IsBarrierUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage >  GetBarrierUnlockStageNum() );
		}

		public static bool IsBarrierLocked()
		{
			return !IsBarrierUnlocked();
		}

		public static bool IsFireGuideDisableUnlocked()
		{
			UserProfileData sp = GetUserProfileData();
			return ( sp.lastUnlockedStage >  GetFireGuideDisableUnlockStageNum() );
		}

		public static bool IsFireGuideDisableLocked()
		{
			return !IsFireGuideDisableUnlocked();
		}

		/// <summary>
		/// Reads the condition parameter from this element's parent canvas. It is false when there
		/// is no canvas, so the IsNotCondition variants are true in that case.
		/// </summary>
		public bool IsCondition(int condition)
		{
			UICanvas canvas = GetParentUICanvas();
			if( canvas != null )
			{
				return (canvas.GetConditionParameter() == condition);
			}

			return false;
		}

		public bool IsNotCondition(int condition)
		{
			return !IsCondition(condition);
		}

		public bool IsBonusStageAvailable()
		{
			UserProfileData up = GetUserProfileData();
			if( up != null )
			{
				// Unspent stars must reach the per-battle cost. With 120 total, 30 used and a cost
				// of 100, the 90 stars give false. It is false without a profile.
				int starTotal = ( up.bonusStarTotal - up.bonusStarUsed );

				return ( starTotal >= GetStarNumForBonusBattle() );
			}

			return false;
		}

		public bool IsNotBonusStageAvailable()
		{
			return !IsBonusStageAvailable();
		}

		// パワーアップアイテムの判定 -------------------------------------------------------------------------

		private static UserLimitItemList GetUserLimitItemList()
		{
			// Follows CommonWork, then ServerData, then the limited-item list, and returns null if
			// any link is missing. The premium getters below treat null as not active, with power
			// 0 and empty time text.
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.userLimitItemList != null )
			{
				return cw.ServerData.userLimitItemList;
			}

			return null;
		}

		public static bool IsPremium()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.IsEnableItem( UserLimitItemList.LimitItemType.Premium );
			}

			return false;
		}
		
		public static bool IsEncountUp()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.IsEnableItem( UserLimitItemList.LimitItemType.EncountUp );
			}

			return false;
		}

		public static bool IsCoinUp()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.IsEnableItem( UserLimitItemList.LimitItemType.CoinUp );
			}

			return false;
		}

		public static bool IsAvatarExpUp()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.IsEnableItem( UserLimitItemList.LimitItemType.AvatarExpUp );
			}

			return false;
		}

		public static int GetPremiumPower()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetItemPower( UserLimitItemList.LimitItemType.Premium );
			}

			return 0;
		}

		public static int GetEncountUpPower()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetItemPower( UserLimitItemList.LimitItemType.EncountUp );
			}

			return 0;
		}

		public static int GetCoinUpPower()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetItemPower( UserLimitItemList.LimitItemType.CoinUp );
			}

			return 0;
		}

		public static int GetAvatarExpUpPower()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetItemPower( UserLimitItemList.LimitItemType.AvatarExpUp );
			}

			return 0;
		}

		public static string GetPremiumRemainTimes()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				// All four remaining-time getters pass the same language key and differ only in
				// the item type.
				return item.GetRemainTimesString( UserLimitItemList.LimitItemType.Premium, "lang:premium.timeleft" );
			}

			return string.Empty;
		}

		public static string GetEncountUpRemainTimes()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetRemainTimesString( UserLimitItemList.LimitItemType.EncountUp, "lang:premium.timeleft" );
			}

			return string.Empty;
		}

		public static string GetCoinUpRemainTimes()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetRemainTimesString( UserLimitItemList.LimitItemType.CoinUp, "lang:premium.timeleft" );
			}

			return string.Empty;
		}

		public static string GetAvatarExpUpRemainTimes()
		{
			UserLimitItemList item = GetUserLimitItemList();
			if( item != null )
			{
				return item.GetRemainTimesString( UserLimitItemList.LimitItemType.AvatarExpUp, "lang:premium.timeleft" );
			}

			return string.Empty;
		}

		// 現在装備中のアバター情報 ------------------------------------------------------------

		public static int GetCurrentAvatarRentDaysCoin()
		{
			// Current-avatar getters return fallback values when no avatar is selected or avatar
			// data is not loaded: 1 rent day, price 500, 7 days, price 9, an empty name and level
			// 1.
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.rentDaysCoin;
			}

			return 1;
		}

		public static int GetCurrentAvatarRentPriceCoin()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.rentPriceCoin;
			}

			return 500;
		}

		public static int GetCurrentAvatarRentDaysDiamond()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.rentDaysDiamond;
			}

			return 7;
		}

		public static int GetCurrentAvatarRentPriceDiamond()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.rentPriceDiamond;
			}

			return 9;
		}

		public static string GetCurrentAvatarName()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.name;
			}

			return string.Empty;
		}

		public static int GetCurrentAvatarLevel()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.level;
			}

			return 1;
		}

		public static int GetCurrentAvatarBP()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				// BP is measured from the level's starting BP, which keeps the slider at 0 at the
				// start of each level.
				return ( ad.bp - ad.startBp );
			}

			return 0;
		}

		public static int GetCurrentAvatarNextBP()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				// Span of the current level. It is 0 without an avatar, so a slider driven by it
				// gets a maximum of 0.
				return ( ad.nextBp - ad.startBp );
			}

			return 0;
		}

		public static string GetCurrentAvatarRentalRemainTimes()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				return ad.GetRentalRemainTimeString( true );
			}

			return string.Empty;
		}

		// 画面遷移関連 ----------------------------------------------------------------------------

		public static void GotoLogo()
		{
			// Replace-style jumps start a blind on the current sequence and change to the new
			// sequence inside its callback, so the switch happens only after the blind finishes.
			// Nothing happens if either the sequence manager or the current sequence is missing.
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new LogoSequence() );

					} );
			}
		}

		public static void GotoTitle()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new TitleSequence() );

					} );
			}
		}

		public static void GotoHome()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new HomeSequence() );

					} );
			}
		}

		public static void GotoEula()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			// Document jumps also need server system data, which supplies the page address. They
			// fade out and then add a TermsSequence on top of the current one instead of replacing
			// it.
			if( sequence != null && current != null && ssd != null )
			{
				current.StartFadeOut( () =>
					{
						// The address is read from server system data inside the callback, at the
						// time the fade finishes.
						TermsSequence.ParamsInfo pi = new TermsSequence.ParamsInfo();
						pi.url = ssd.GetEulaUrl();
						sequence.Add( new TermsSequence( pi ) );

					} );
			}
		}

		public static void GotoLicense()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			if( sequence != null && current != null && ssd != null )
			{
				current.StartFadeOut( () =>
					{
						TermsSequence.ParamsInfo pi = new TermsSequence.ParamsInfo();
						pi.url = ssd.GetLicenceUrl();
						sequence.Add( new TermsSequence( pi ) );

					} );
			}
		}

		public static void GotoShikin()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			if( sequence != null && current != null && ssd != null )
			{
				current.StartFadeOut( () =>
					{
						TermsSequence.ParamsInfo pi = new TermsSequence.ParamsInfo();
						pi.url = ssd.GetShinkinUrl();
						sequence.Add( new TermsSequence( pi ) );

					} );
			}
		}

		public static void GotoTokutei()
		{
			// Opens a fixed external page directly with no sequence change or fade.
			Application.OpenURL("http://license.publisher.example/TOKUSHO/license/index.html");
		}

		public static void GotoDiamond()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			if( sequence != null && current != null && ssd != null )
			{
				current.StartFadeOut( () =>
					{
						TermsSequence.ParamsInfo pi = new TermsSequence.ParamsInfo();
						pi.url = ssd.GetDiamondUrl();
						sequence.Add( new TermsSequence( pi ) );

					} );
			}
		}

		public static void GotoGoogleAnalytics()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			if( sequence != null && current != null && ssd != null )
			{
				current.StartFadeOut( () =>
					{
						TermsSequence.ParamsInfo pi = new TermsSequence.ParamsInfo();
						pi.url = ssd.GetGoogleAnalyticsUrl();
						sequence.Add( new TermsSequence( pi ) );

					} );
			}
		}

		public static void GotoPrivacyPolicy()
		{
			Application.OpenURL("https://www.publisher.example/games/privacy/");
		}

		public static void GotoAdServices()
		{
			Application.OpenURL("http://www.publisher.example/game/terms/use_of_ad_services.html");
		}

		public static void GotoItemShop()
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			if(uiController != null)
			{
				// Shop jumps open the shop through the UI controller without changing the
				// sequence, and pass null for the first argument.
				uiController.OpenItemShop( null );
			}
		}

		public static void GotoDiamondShop()
		{
			BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
			if(uiController != null)
			{
				uiController.OpenDiamondShop( null, false );
			}
		}

		public static void GotoInformation()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new InformationListSequence() );

					} );
			}
		}

		public static void GotoGift()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new GiftSequence() );

					} );
			}
		}

		public static void GotoAchievement()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						// The achievement sequence is started through its own static StartSequence
						// instead of through sequence.Change.
						AchievementSequence.StartSequence( null );

					} );
			}
		}

		public static void GotoSetting()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new SettingsSequence() );

					} );
			}
		}

		public static void GotoRanking()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						sequence.Change( new RankingSequence() );

					} );
			}
		}

		public static void GotoComBattle(bool isHomeTutorial = false)
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				// The blind order chosen by isHomeTutorial is passed as the second argument of
				// StartBlind. The decide handler in SetVariable calls this with the default false.
				current.StartBlind( () =>
					{
						sequence.Change( new ComBattleStageSelectSequence() );

					} ,isHomeTutorial ? TUTORIAL_BLIND_ORDER : DEFAULT_BLIND_ORDER);
			}
		}

		public static void GotoOnline()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				current.StartBlind( () =>
					{
						// Two steps: after the blind, a notice sequence is shown, and the matching
						// sequence replaces the current one only from the notice's callback.
						NetGameNoticeSequence.StartSequence( () =>
							{
								sequence.Change( new NetMatchingSequence() );
							} );

					} );
			}
		}

		public static void GotoCharacterSelect()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				// Fades out and then starts character selection through its static entry point
				// with a true flag. The new sequence is not added through the manager here.
				current.StartFadeOut( () =>
					{
						CharacterSelectSequence.StartSequence( null, true );

					} );
			}

		}

		/// <summary>
		/// A url that does not start with "http" is treated as relative and prefixed with a fixed
		/// base address. The adjusted url is captured by setAction, so the web view opens the
		/// prefixed form. isFadeOut chooses a fade-out instead of a blind before the
		/// WebViewSequence is added on top.
		/// </summary>
		public static void GotoWebView( string url, bool isFadeOut = false )
		{
			if( !url.StartsWith( "http" ) )
			{
				url = "https://atl.publisher.example/atl/main/" + url;
			}

			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();

			if( sequence != null && current != null )
			{
				Action setAction = () =>
				{
					WebViewSequence.ParamsInfo pi = new WebViewSequence.ParamsInfo();
					pi.initURL = url;
					sequence.Add( new WebViewSequence( pi ));
				};
				if( isFadeOut )
				{
					current.StartFadeOut( () =>
					{
						setAction();
					} );
				}
				else
				{
					current.StartBlind( () =>
					{
						setAction();
					} );
				}
			}
		}

		public void OpenWebSequenceURL()
		{
			// Reads the BomUIParameter on the same GameObject. An empty or missing value opens
			// nothing, and a relative value is completed by GotoWebView.
			BomUIParameter param = GetComponent<BomUIParameter>();
			if( param != null && !string.IsNullOrEmpty( param.value ) )
			{
				GotoWebView( param.value );
			}
		}

		public void OpenVideoURL()
		{
			BomUIVideoParameter videoParameter = GetComponent<BomUIVideoParameter>();
			if( videoParameter != null )
			{
				// The OS version string is parsed as an integer. Above 18 the in-app web view
				// opens bomLink with a fade, and otherwise youtubeLink is opened externally.
				if ( int.Parse(Jp.Garvetra.Unity.NativeUtils.GetOSVersion()) > 18 )
				{
					GotoWebView(videoParameter.bomLink, true);
				}
				else
				{
					Application.OpenURL(videoParameter.youtubeLink);
				}
			}
		}

		public static void GotoEscape()
		{
			SequenceManager sequence = GetSequenceManager();
			BomSequenceBase current = GetCurrentSequence();
			ServerSystemData ssd = GetServerSystemData();

			// OnEscape reaches the current sequence only when the manager, the current sequence
			// and server system data are all present.
			if( sequence != null && current != null && ssd != null )
			{
				current.OnEscape();
			}
		}

		static public bool HasSkill()
		{
			// Defined as the negation of HasNoSkill. Without avatar data HasNoSkill is true, so
			// this is false.
			return !HasNoSkill();
		}

		static public bool HasNoSkill()
		{
			AvatarData avatarData = GetCurrentAvatarData();
			if( avatarData != null )
			{
				// An avatar has no skill only when all five skill ids are 0. A single non-zero
				// slot makes HasSkill true.
				return ( avatarData.skill1 == 0 )
					&& ( avatarData.skill2 == 0 )
					&& ( avatarData.skill3 == 0 )
					&& ( avatarData.skill4 == 0 )
					&& ( avatarData.skill5 == 0 );
			}

			return true;
		}

		static public int GetSkillId(int num)
		{
			AvatarData avatarData = GetCurrentAvatarData();
			if( avatarData != null )
			{
				// Slots are numbered 1 to 5. Any other number, or a missing avatar, gives 0, which
				// every caller treats as no skill.
				switch( num )
				{
					case 1:
						return avatarData.skill1;
					case 2:
						return avatarData.skill2;
					case 3:
						return avatarData.skill3;
					case 4:
						return avatarData.skill4;
					case 5:
						return avatarData.skill5;
					default:
						break;
				}
			}

			return 0;
		}

		static public float GetSkillEffect(int num)
		{
			AvatarData avatarData = GetCurrentAvatarData();
			if( avatarData != null )
			{
				// Effect values follow the same 1 to 5 numbering, with 0.0 for other numbers or
				// when there is no avatar.
				switch( num )
				{
					case 1:
						return avatarData.skill1Effect;
					case 2:
						return avatarData.skill2Effect;
					case 3:
						return avatarData.skill3Effect;
					case 4:
						return avatarData.skill4Effect;
					case 5:
						return avatarData.skill5Effect;
					default:
						break;
				}
			}

			return 0.0f;
		}

		static public bool HasSkill(int num)
		{
			return(GetSkillId( num ) != 0);
		}

		static public Sprite GetSkillIcon(int num)
		{
			// Looks up the skill asset by id. Returns null when the slot is empty or the asset is
			// missing, so SetImage receives null.
			int skillId = GetSkillId( num );
			if( skillId != 0 )
			{
				SkillAssetData.SkillData skillData = SkillAssetData.GetAsset( skillId );
				if( skillData != null )
				{
					return skillData.skillIcon;
				}
			}

			return null;
		}

		static public string GetSkillEffectText(int num)
		{
			int skillId = GetSkillId( num );
			if( skillId != 0 )
			{
				SkillAssetData.SkillData skillData = SkillAssetData.GetAsset( skillId );
				if( skillData != null )
				{
					float effect = GetSkillEffect( num );
					switch( skillData.skillUnit )
					{
						case SkillAssetData.SkillUnit.Percentage:
							// Percentage skills are scaled by 100 before formatting, so an effect
							// of 0.15 is passed as 15 to the asset's format string. Other units
							// pass the raw effect.
							return string.Format(skillData.skillFormat, effect*100.0f);
						case SkillAssetData.SkillUnit.None:
						default:
							return string.Format(skillData.skillFormat, effect);
					}
				}
			}

			// "-" stands in for an empty slot or a missing asset, here and in the type-based
			// overload.
			return "-";
		}

		static public int GetSkillIndex(BomType.SKIL_TYPE type)
		{
			AvatarData avatarData = GetCurrentAvatarData();
			if( avatarData != null )
			{
				// Compares the skill type's integer value with each slot in order and returns the
				// first matching slot number, so a type present in two slots resolves to the lower
				// one. 0 means not found.
				int t = (int)type;

				if( t == avatarData.skill1 )
				{
					return 1;
				}
				else if( t == avatarData.skill2 )
				{
					return 2;
				}
				else if( t == avatarData.skill3 )
				{
					return 3;
				}
				else if( t == avatarData.skill4 )
				{
					return 4;
				}
				else if( t == avatarData.skill5 )
				{
					return 5;
				}
			}

			return 0;
		}

		static public float GetSkillEffect(BomType.SKIL_TYPE type)
		{
			// Resolves the skill type to a slot and reads that slot's effect. It is 0.0 when the
			// avatar does not have the skill.
			int index = GetSkillIndex( type );
			if( index > 0 )
			{
				return GetSkillEffect( index );
			}

			return 0.0f;
		}

		static public string GetSkillEffectText(BomType.SKIL_TYPE type)
		{
			int index = GetSkillIndex( type );
			if( index > 0 )
			{
				return GetSkillEffectText( index );
			}

			return "-";
		}

		// 購入価格とセール時間  -------------------------------------------------------------------------

		public static int GetDiamondNumForBarrier()
		{
			// Shop getters read the shop item for the given gift id. vmPrice is used as the
			// diamond price and amount as the quantity sold. Fixed fallbacks apply when the shop
			// list or the item is missing.
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.BARRIER );
			if( shopItem != null )
			{
				return shopItem.vmPrice;
			}

			return 7;
		}

		public static int GetDiamondNumForGlasses()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.GLASSED );
			if( shopItem != null )
			{
				return shopItem.vmPrice;
			}

			return 7;
		}

		public static int GetDiamondNumForSlot()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET );
			if( shopItem != null )
			{
				return shopItem.vmPrice;
			}

			return 7;
		}

		public static int GetDiamondNumForOnlineBattlTicket()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET );
			if( shopItem != null )
			{
				return shopItem.vmPrice;
			}

			return 9;
		}

		public static int GetDiamondNumForFriendBattlTicket()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET );
			if( shopItem != null )
			{
				return shopItem.vmPrice;
			}

			return 9;
		}

		public static int GetBarrierNumForSale()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.BARRIER );
			if( shopItem != null )
			{
				return shopItem.amount;
			}

			return 3;
		}

		public static int GetGlassesNumForSale()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.GLASSED );
			if( shopItem != null )
			{
				return shopItem.amount;
			}

			return 3;
		}

		public static int GetSlotNumForSale()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET );
			if( shopItem != null )
			{
				return shopItem.amount;
			}

			return 3;
		}

		public static int GetOnlineBattleTicketNumForSale()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET );
			if( shopItem != null )
			{
				return shopItem.amount;
			}

			return 9;
		}

		public static int GetFriendBattleTicketNumForSale()
		{
			ShopItem shopItem = GetShopItem( BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET );
			if( shopItem != null )
			{
				return shopItem.amount;
			}

			return 9;
		}

		// ごちチケットの不足分に必要なコイン数 -------------------------------------------------------------------------

		public static int GetGochiTicketCoinNumForFriendBattle()
		{
			int freindTickets = GetFriendBattleTicketNum();
			int gochiTickets = GetGochiFriendBattleTicketNumForFriendBattle();
			int gochiCoins = GetGochiCoinNumForFriendBattle();
			int coin = 0;
			// A coin price is charged only for the missing share of the gochi ticket requirement.
			// With 1 ticket owned, 3 required and a full price of 300, the result is 300 * 2 / 3 =
			// 200. The multiplication comes before the integer division, so 100 * 2 / 3 gives 66
			// rather than 0.
			if( freindTickets < gochiTickets )
			{
				coin = gochiCoins * (gochiTickets - freindTickets) / gochiTickets;
			}
			return coin;
		}

		// 大吉お守りコイン単価 -------------------------------------------------------------------------

		public static int GetFortuneCoinNum()
		{
			ServerParams sp = GetServerParams();
			if( sp != null )
			{
				// Server unit price, or 500 without server parameters.
				return sp.fortuneCoin;
			}

			return 500;
		}


		// アバター出現率 -------------------------------------------------------------------------

		public class EncountPercentInfo
		{
			/// <summary>
			/// The -1 starts mean a first GetEncountPercent call reports a change for any
			/// percentage other than -1. The same info object must be passed back on later calls so
			/// that changes are detected.
			/// </summary>
			public int starPercent = -1;
			public int bonusPercent = -1;
			public int totalPercent = -1;
			public bool isHorn;
		}

		/// <summary>
		/// Recomputes the encounter values, copies each one into info only if it differs, and
		/// returns whether anything changed, so a caller can redraw only on change. The total is
		/// capped at 100: a star percent of 80 with a bonus of 30 gives 100.
		/// </summary>
		public static bool GetEncountPercent( EncountPercentInfo info )
		{
			UserProfileData up = BomGameEngine.GetCommonWork().ServerData.userProfileData;
			UserLimitItemList piu = BomGameEngine.GetCommonWork().ServerData.userLimitItemList;
			int starParcent = up.avatarEncountPercent;
			int bonusParcent = piu.GetItemPower( UserLimitItemList.LimitItemType.EncountUp );
			int totalParcent = Mathf.Min( 100, starParcent + bonusParcent );
			bool isHorn = (up.avatarHorn > 0);
			bool isChange = false;

			if( info.starPercent != starParcent )
			{
				info.starPercent = starParcent;
				isChange = true;
			}
			if( info.bonusPercent != bonusParcent )
			{
				info.bonusPercent = bonusParcent;
				isChange = true;
			}
			if( info.totalPercent != totalParcent )
			{
				info.totalPercent = totalParcent;
				isChange = true;
			}
			if( info.isHorn != isHorn )
			{
				info.isHorn = isHorn;
				isChange = true;
			}

			return isChange;
		}

		public static string GetEncountPercentString(EncountPercentInfo info, int starDummyCount = 0)
		{
			// While the horn count is above 0, the text always shows 100 plus the horn suffix,
			// ignoring the stored percentages.
			if( info.isHorn )
			{
				return string.Format( UIController.GetLang( "lang:Home.text.AvatarCutinPercent" ), 100 ) +
					UIController.GetLang( "lang:Home.text.AvatarCutinPercent.Horn" );
			}

			string perText = null;
			// Returns null when the total is 0 or below and there is no horn. starDummyCount is
			// subtracted from the total only when it is under 100, and also from the star part,
			// each clamped at 0. With total 30, star 20, bonus 10 and a dummy count of 5, the
			// shown values are 25, 15 and 10.
			if( info.totalPercent > 0 )
			{
				int total = info.totalPercent;
				if( total < 100 )
				{
					total = Mathf.Max(0, total - Mathf.Max(0, starDummyCount));
				}

				perText = string.Format( UIController.GetLang( "lang:Home.text.AvatarCutinPercent" ), total );
				if( info.starPercent > 0 )
				{
					perText += string.Format( UIController.GetLang( "lang:Home.text.AvatarCutinPercent.Star" ), Mathf.Max(0, info.starPercent - Mathf.Max(0, starDummyCount)) );
				}
				if( info.bonusPercent > 0 )
				{
					perText += string.Format( UIController.GetLang( "lang:Home.text.AvatarCutinPercent.Bonus" ), info.bonusPercent );
				}
			}

			return perText;
		}

		public static bool IsHomeButtonPop()
		{
			UserProfileData up = GetUserProfileData();

			// True only at the first stage past the online unlock threshold. With a threshold of
			// 10, stage 11 gives true while 12 gives false, although IsOnlineBattleUnlocked holds
			// for both.
			return ( up.lastUnlockedStage == GetOnlineBattleUnlockStageNum() + 1 );
		}

		public static bool GetAdPracticeContinue()
		{
			ServerParams param = GetServerParams();
			if( param != null )
			{
				// Both ad flags read the same server field and are true only when it is 0. They
				// are false without server parameters.
				return ( param.adPopupFlag == 0 ) ? true : false;
			}
			return false;
		}

		public static bool GetAdHeartZero()
		{
			ServerParams param = GetServerParams();
			if( param != null )
			{
				return ( param.adPopupFlag == 0 ) ? true : false;
			}

			return false;
		}

		// Bom専用の関数たち ----------------------------------------------------------------------------

		private static ServerSystemData GetServerSystemData()
		{
			// Private accessors follow CommonWork, then ServerData, then the named field, and
			// return null when any link is missing. The public getters then fall back to their
			// fixed defaults.
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.serverSystemData != null )
			{
				return cw.ServerData.serverSystemData;
			}

			return null;
		}

		private static ServerParams GetServerParams()
		{
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.serverParams != null )
			{
				return cw.ServerData.serverParams;
			}

			return null;
		}

		private static SequenceManager GetSequenceManager()
		{
			BomGameEngine gameEngine = BomGameEngine.GetInstance();
			if( gameEngine != null )
			{
				return gameEngine.GetSequenceManager();
			}
			
			return null;
		}

		public static BomSequenceBase GetCurrentSequence()
		{
			SequenceManager sequence = GetSequenceManager();
			if( sequence != null )
			{
				// The current sequence is cast with as, so a sequence that is not a
				// BomSequenceBase yields null, and the jump helpers then do nothing.
				return sequence.GetNowSequence() as BomSequenceBase;
			}
			
			return null;
		}

		private static UserAvatarData GetUserAvatarData()
		{
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.userAvatarData != null )
			{
				return cw.ServerData.userAvatarData;
			}

			return null;
		}

		private static AvatarData GetCurrentAvatarData()
		{
			UserAvatarData ud = GetUserAvatarData();
			if( ud != null )
			{
				return ud.GetCurrentAvatarData();
			}

			return null;
		}

		private static AvatarAssetData GetCurrentAvatarAssetData()
		{
			AvatarData ad = GetCurrentAvatarData();
			if( ad != null )
			{
				// Passes false to GetAvatarAssetData for the current avatar, and returns null
				// without one.
				return ad.GetAvatarAssetData( false );
			}

			return null;
		}

		private static UserProfileData GetUserProfileData()
		{
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.userProfileData != null )
			{
				return cw.ServerData.userProfileData;
			}

			return null;
		}

		private static ShopItemList GetShopItemList()
		{
			CommonWork cw = BomGameEngine.GetCommonWork();
			if( cw != null && cw.ServerData != null && cw.ServerData.shopItemList != null )
			{
				return cw.ServerData.shopItemList;
			}

			return null;
		}

		private static ShopItem GetShopItem( BomType.GIFT.ItemID itemId )
		{
			ShopItemList shopItems = GetShopItemList();
			if( shopItems != null )
			{
				// Returns null when the shop list is not loaded. Otherwise it is whatever the
				// list's lookup returns for the id.
				return shopItems.GetShopItem( itemId );
			}

			return null;
		}

		public void SetPlayerIconImage(int iconId)
		{
			// An icon id of 0 hides the element without looking up an asset. A missing asset or
			// image also hides it, so only a resolved sprite makes it visible.
			if( iconId == 0 )
			{
				SetVisibility( false );
				return;
			}

			PlayerIconAssetData.IconData data = PlayerIconAssetData.GetAsset( iconId );
			if( data != null && data.iconImage != null )
			{
				SetVisibility(true);
				SetImage( data.iconImage );
			}
			else
			{
				SetVisibility(false);
			}
		}
	}
}
