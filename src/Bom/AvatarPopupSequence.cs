/*
 * Shows a popup about one avatar and, for some kinds, lets the player pick it as their character
 * or extend its rental; the Type value picks the UI prefab, the sound and the character image.
 * Each StartSequence overload packs its arguments into a ParamsInfo and adds a new sequence to the
 * sequence manager. OnInitialize creates the popup, places it in front of an optional parent,
 * plays the sound and calls OnUpdateSceneUI, which fills texts and images and rewires every
 * button. Server-side actions go through RequestChoose with mode 0 (choose), 1 (coin) or 2
 * (diamond). On success they open a follow-up AvatarPopupSequence whose callback closes this one
 * with true. Closing removes the sequence from the manager, then passes the result to the caller's
 * callback.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	public class AvatarPopupSequence : BomSequenceBase
	{
		/// <summary>
		/// Each member selects a prefab key in OnInitialize and a sound label; LevelUp and the four
		/// rank members also select a specific character image.
		/// </summary>
		public enum Type
		{
			Get,
			GetGift,
			GetSetting,
			GetSettingTutorial,
			GetSettingRegist,
			LevelUp,
			RankUp1, 		// rankが上がった（スキルポイント1個獲得）
			RankDown1,		// rankが下がった（スキルポイント1個没収）
			RankUp2,		// rankが上がった（スキルポイント2個獲得）
			RankDown2,		// rankが下がった（スキルポイント2個没収）
			Expire,			// 有効期限切れでレンタル失効
			Extend,			// 有効期限延長
			RunAway,		// キャラクター逃亡
		}
		/// <summary>
		/// Filled only by the StartSequence overloads; a non-null popupUI is reused instead of
		/// instantiating a new canvas. The callback gets true only from the choose, extend and
		/// other-character success paths; Ok, cancel and escape pass false.
		/// </summary>
		public class ParamsInfo
		{
			public UICanvas popupUI;
			public Type type;
			public int avatarId;
			public AvatarData avatarData;
			public AvatarData avatarBefore;
			public int rankType;
			public int rankVar;
			public Action<bool> callback;
			public UICanvas parent;
		}
		BomUIController m_uiController;
		ParamsInfo m_paramsInfo;
		UICanvas m_popupUI;
		float m_shareButtonEnableTime = 1f;
		
		// ctor
		public AvatarPopupSequence() : base (null) {}
		// ctor
		public AvatarPopupSequence( ParamsInfo tParam ) : base (tParam) {}

		/// <summary>
		/// With no AvatarData given, OnUpdateSceneUI looks the avatar up by id in the user's server
		/// avatar data.
		/// </summary>
		public static void StartSequence(Bom.AvatarPopupSequence.Type type, int avatarId, Action<bool> callback, LORBERIA.UICanvas parent = null)
		{		
			var info = new ParamsInfo(){ type = type, avatarId = avatarId, callback = callback, parent = parent};
			var engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Add( new AvatarPopupSequence ( info ) );
		}

		public static void StartSequence(Bom.AvatarPopupSequence.Type type, AvatarData avatarData, AvatarData avatarBefore, Action<bool> callback, LORBERIA.UICanvas parent = null)
		{		
			// A null avatarData falls back to id 1; GetSetting and GetSettingTutorial requests
			// with null data still end at once in OnInitialize.
			int avatarId = avatarData == null ? 1 : avatarData.avatarId;
			var info = new ParamsInfo(){ type = type, avatarId = avatarId, avatarData = avatarData, avatarBefore = avatarBefore, callback = callback, parent = parent};
			var engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Add( new AvatarPopupSequence ( info ) );
		}

		/// <summary>
		/// rankType and rankVar only feed the text.Rank label through GetRankName.
		/// </summary>
		public static void StartSequence(Bom.AvatarPopupSequence.Type type, int avatarId, int rankType, int rankVar, Action<bool> callback, LORBERIA.UICanvas parent = null)
		{		
			var info = new ParamsInfo(){ type = type, avatarId = avatarId, rankType = rankType, rankVar = rankVar, callback = callback, parent = parent};
			var engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Add( new AvatarPopupSequence ( info ) );
		}

		public override void OnInitialize( Sequence tPreSeq )
		{
			// 各クラス初期化
			m_uiController = BomGameEngine.GetInstance().GetUIController();

			// パラメータ初期化
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

			// 親クラスの関数
			base.OnInitialize( tPreSeq );

			var avatarData = m_paramsInfo.avatarData;
			// The two setting kinds need present, unexpired data. Otherwise the sequence removes
			// itself before any UI exists and reports false. GetSettingRegist is not checked here
			// because it is started by id.
			if (m_paramsInfo.type == AvatarPopupSequence.Type.GetSetting || m_paramsInfo.type == AvatarPopupSequence.Type.GetSettingTutorial)
			{
				if (avatarData == null || avatarData.IsExpired())
				{
					EndSequenceWithoutDisappear();
					return;
				}
			}

			// Every member of Type is matched below, so this starting value is always replaced.
			string uiKey = "UI.AvatarGetPopup";
			switch (m_paramsInfo.type){
			case AvatarPopupSequence.Type.Get: 			uiKey = "UI.AvaterGetPopup"; 			break;
			case AvatarPopupSequence.Type.GetGift: 		uiKey = "UI.AvaterGetPopup";			break;
			case AvatarPopupSequence.Type.GetSetting: 	uiKey = "UI.AvaterGetSetting"; 			break;
			case AvatarPopupSequence.Type.GetSettingTutorial: 	uiKey = "UI.AvaterGetSettingTutorial"; 	break;
			case AvatarPopupSequence.Type.GetSettingRegist: 	uiKey = "UI.AvaterGetSettingRegist"; 	break;
			case AvatarPopupSequence.Type.LevelUp: 		uiKey = "UI.AvaterLevelUp"; 			break;
			case AvatarPopupSequence.Type.RankUp1: 		uiKey = "UI.RankUpPopup"; 				break;
			case AvatarPopupSequence.Type.RankDown1: 	uiKey = "UI.RankUpPopup"; 				break;
			case AvatarPopupSequence.Type.RankUp2: 		uiKey = "UI.RankUpPopup"; 				break;
			case AvatarPopupSequence.Type.RankDown2: 	uiKey = "UI.RankUpPopup"; 				break;
			case AvatarPopupSequence.Type.Expire: 		uiKey = "UI.CharacterSelect.LimitPopup";break;
			case AvatarPopupSequence.Type.Extend: 		uiKey = "UI.AvaterExtendPopup"; 		break;
			case AvatarPopupSequence.Type.RunAway: 		uiKey = "UI.AvaterExtendPopup"; 		break;
			}

			// A caller-supplied canvas takes priority, so no second popup is instantiated.
			m_popupUI = m_paramsInfo.popupUI ?? InstantiateSceneUI(uiKey);
			if (m_paramsInfo.parent != null)
			{
				// Extend popups pass this popup as parent, so they draw over it rather than behind
				// it.
				m_popupUI.FrontOf(m_paramsInfo.parent, 5);
			}

			// サウンドラベル
			var labelString = USnd.USndDefine.LabelString.NON;
			// Gains play SE_SPECIALLY_02, losses (rank down, run away) play SE_ZANNEN, and the
			// rest stay silent because NON is skipped below.
			switch (m_paramsInfo.type)
			{
			case AvatarPopupSequence.Type.Get: 				labelString = USnd.USndDefine.LabelString.SE_SPECIALLY_02;	break;
			case AvatarPopupSequence.Type.GetGift: 			labelString = USnd.USndDefine.LabelString.SE_SPECIALLY_02;	break;
			case AvatarPopupSequence.Type.GetSetting: 		labelString = USnd.USndDefine.LabelString.NON;				break;
			case AvatarPopupSequence.Type.GetSettingTutorial: 	labelString = USnd.USndDefine.LabelString.NON;			break;
			case AvatarPopupSequence.Type.GetSettingRegist: 	labelString = USnd.USndDefine.LabelString.NON;			break;
			case AvatarPopupSequence.Type.LevelUp: 			labelString = USnd.USndDefine.LabelString.SE_SPECIALLY_02;	break;
			case AvatarPopupSequence.Type.RankUp1: 			labelString = USnd.USndDefine.LabelString.SE_SPECIALLY_02;	break;
			case AvatarPopupSequence.Type.RankDown1: 		labelString = USnd.USndDefine.LabelString.SE_ZANNEN;		break;
			case AvatarPopupSequence.Type.RankUp2: 			labelString = USnd.USndDefine.LabelString.SE_SPECIALLY_02;	break;
			case AvatarPopupSequence.Type.RankDown2: 		labelString = USnd.USndDefine.LabelString.SE_ZANNEN;		break;
			case AvatarPopupSequence.Type.Expire: 			labelString = USnd.USndDefine.LabelString.NON;				break;
			case AvatarPopupSequence.Type.Extend: 			labelString = USnd.USndDefine.LabelString.NON;				break;
			case AvatarPopupSequence.Type.RunAway: 			labelString = USnd.USndDefine.LabelString.SE_ZANNEN;		break;
			}
			if (labelString != USnd.USndDefine.LabelString.NON)
			{
				BomGameEngine.GetInstance().GetSoundEngine().Play(labelString);
			}

			// Fills the popup right after creation; OnButtonOtherCharacter calls this again to
			// refresh it.
			OnUpdateSceneUI();
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			var avatarData = m_paramsInfo.avatarData;
			// Refetches when the stored data is for another id. For example, after
			// OnButtonOtherCharacter sets avatarId to 7 while avatarData still holds avatar 3,
			// avatar 7 is read from server data.
			if (avatarData == null || avatarData.avatarId != m_paramsInfo.avatarId)
			{
				avatarData = BomGameEngine.GetCommonWork().ServerData.userAvatarData.GetAvatarData(m_paramsInfo.avatarId);
			}
			// If the lookup fails, nothing is drawn and no buttons are wired, so only escape can
			// close the popup.
			if (m_popupUI == null || avatarData == null)
			{
				return;
			}
			m_popupUI.UpdateUI();

			// キャラクター画像
			var imageCharacter = m_popupUI.GetUIComponent("image.Character");
			var avatarAsset = AvatarAssetData.GetAsset(avatarData.assetId);
			if (imageCharacter != null && avatarAsset != null)
			{
				// Defaults to the catalogue's large image; only the level and rank kinds swap in
				// their dedicated sprite from the asset data.
				Sprite sprite = avatarData.GetAvatarCatalogueAssetData(true).largeAvatarImage;
				switch (m_paramsInfo.type){
				case AvatarPopupSequence.Type.LevelUp: 		sprite = avatarAsset.avatarLevelUpImage; 	break;
				case AvatarPopupSequence.Type.RankUp1: 		sprite = avatarAsset.avatarRankUp1Image; 	break;
				case AvatarPopupSequence.Type.RankDown1: 	sprite = avatarAsset.avatarRankDown1Image; 	break;
				case AvatarPopupSequence.Type.RankUp2: 		sprite = avatarAsset.avatarRankUp2Image; 	break;
				case AvatarPopupSequence.Type.RankDown2: 	sprite = avatarAsset.avatarRankDown2Image; 	break;
				}
				imageCharacter.SetImage(sprite);
			}

			// 名前、レベル、ランク、レンタル残り時間
			var textName = m_popupUI.GetUIComponent("text.Name");
			// Each prefab holds only some of these components, so a missing one is skipped rather
			// than treated as an error.
			if (textName != null) { textName.SetText(avatarData.name); }
			var textLevel = m_popupUI.GetUIComponent("text.Level");
			if (textLevel != null) { textLevel.SetFormatText("lang:format.AvatarLevel", avatarData.level); }
			var textLevelBefore = m_popupUI.GetUIComponent("text.LevelBefore");
			if (textLevelBefore != null && m_paramsInfo.avatarBefore != null) { textLevelBefore.SetFormatText("lang:format.AvatarLevel", m_paramsInfo.avatarBefore.level); }
			var textRank = m_popupUI.GetUIComponent("text.Rank");
			// Computed for every kind; kinds started without rank values pass the default zeros.
			if (textRank != null) { textRank.SetText(GetUtility.GetRankName(m_paramsInfo.rankType, m_paramsInfo.rankVar)); }
			var textRemainTimes = m_popupUI.GetUIComponent("text.RemainTimes");
			// Rental remaining time always comes from the current avatar data, so it reflects any
			// extension when redrawn.
			if (textRemainTimes != null) { textRemainTimes.SetText(avatarData.GetRentalRemainTimeString(true)); }

			// ボタン
			SetButtonListener("button.Ok", OnButtonOk);
			SetButtonListener("button.Cancel", OnButtonCancel);
			SetButtonListener("button.Choose", (data) => OnButtonChoose(data, avatarData.avatarId));
			SetButtonListener("button.Coin", (data) => OnButtonCoin(data, avatarData));
			SetButtonListener("button.Diamond", (data) => OnButtonDiamond(data, avatarData));
			SetButtonListener("button.OtherCharacter", OnButtonOtherCharacter);
			SetButtonListener("button.SettingOk", OnButtonAvatarSetttingOk);
			SetButtonListener("button.SettingCancel", OnButtonAvatarSetttingCancel);
		}

		void SetButtonListener(string name, Action<UIEventData> listener)
		{
			// Buttons absent from the current prefab are ignored.
			var button = m_popupUI.GetUIComponent(name);
			if (button != null)
			{
				button.ClearEventListeners();
				button.AddDecideEventListener(listener);
			}
		}

		/// <summary>
		/// The sequence is removed and the callback fired only after the disappear animation
		/// finishes.
		/// </summary>
		void EndSequence(bool isSuccess = false)
		{
			m_popupUI.Disappear( () => 
			{
				// remove it
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt ( this );
				if (m_paramsInfo.callback != null){
					m_paramsInfo.callback(isSuccess);
				}
			} );
		}
		/// <summary>
		/// Used when no popup was created, so there is nothing to animate out.
		/// </summary>
		void EndSequenceWithoutDisappear(bool isSuccess = false)
		{
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt ( this );
			if (m_paramsInfo.callback != null){
				m_paramsInfo.callback(isSuccess);
			}
		}

		/// <summary>
		/// On success this popup is hidden first, then a GetSettingRegist popup opens. Closing that
		/// popup ends this one with true. On failure nothing happens and this popup stays open.
		/// </summary>
		void OnButtonChoose(UIEventData data, int avatarId)
		{
			BomGameEngine.GetInstance().GetWebApiController().RequestChoose(avatarId, 0, (isSuccess) => 
			{
				if (isSuccess)
				{
					m_popupUI.Disappear( () => 
					{ 
						StartSequence(Type.GetSettingRegist, avatarId, 
							         (ok) => 
							         {
							EndSequence(true);
						}); 
					});
				}
			});
		}

		void OnButtonOk(UIEventData data)
		{
			EndSequence(false);
		}
		
		/// <summary>
		/// Ignored while the UI controller has everything locked, so the popup cannot close
		/// mid-transition.
		/// </summary>
		public override void OnEscape()
		{
			if( m_uiController.IsLockedAll() == false )
			{
				EndSequence(false);
			}
		}
		void OnButtonCancel(UIEventData data)
		{
			OnEscape();
		}
		void OnButtonCoin(UIEventData data, AvatarData avatarData)
		{
			// With too few coins no request is made. During stage selection only an OK notice is
			// shown in front; elsewhere a popup leading to the shop opens.
			if (BomUIComponent.GetCoinNum() < avatarData.rentPriceCoin)
			{
				if( this.IsOnSequence<ComBattleStageSelectSequence>() ){
					// ステージ選択中の場合はただのダイヤモンド不足ポップアップにだけ止める
					PopupSequence.OpenOkPopup("lang:CharacterSelect.NoCoin.Message", null, 
				                              null, 
				                              (popup) => {
						popup.FrontOf(this.m_popupUI, 5);
				                              }
					);
				}else{
					// ショップへ遷移するように（ブロック抜き）
					m_uiController.OpenNoCoinForRentalPopup();
				}
				return;
			}
			
			
			// The title shows the coin rental days and the message shows the coin price.
			string header = m_uiController.GetFormatText("lang:CharacterSelect.Extend.Title", avatarData.rentDaysCoin);
			
			string message = m_uiController.GetFormatText("lang:CharacterSelect.ExtendCoin.Message", avatarData.rentPriceCoin);
			
			PopupSequence.OpenYesNoPopup(message, header, () => 
			                             {
				// On a confirmed, successful coin extension, an Extend popup opens over this one.
				// This popup closes with true when that popup finishes.
				BomGameEngine.GetInstance().GetWebApiController().RequestChoose(avatarData.avatarId, 1, (isSuccess) =>
				                                                            {
					if (isSuccess)
					{
						StartSequence(AvatarPopupSequence.Type.Extend, avatarData.avatarId, (ok) => {
							EndSequence(true);
						}, this.m_popupUI);
					}
				} );
			},
			null, (uicanvas) => {
				// Keeps the confirmation in front of the canvas that owns the pressed button.
				uicanvas.FrontOf(data.sender.GetParentUICanvas() ,5);
			});

		}
		
		void OnButtonDiamond(UIEventData data, AvatarData avatarData)
		{
			// With too few diamonds the diamond shop opens directly, without an intermediate
			// notice.
			if (BomUIComponent.GetDiamondNum() < avatarData.rentPriceDiamond)
			{
				m_uiController.OpenDiamondShop();
				return;
			}
			
			string header = m_uiController.GetFormatText("lang:CharacterSelect.Extend.Title", avatarData.rentDaysDiamond);
			
			string message = m_uiController.GetFormatText("lang:CharacterSelect.ExtendDiamond.Message", avatarData.rentPriceDiamond);
			
			PopupSequence.OpenYesNoPopup(message, header, () => {
				// Same flow as the coin path but with request mode 2 and diamond days and price.
				BomGameEngine.GetInstance().GetWebApiController().RequestChoose(avatarData.avatarId, 2, (isSuccess) =>
				                                                            {
					if (isSuccess)
					{
						StartSequence(AvatarPopupSequence.Type.Extend, avatarData.avatarId, (ok) => {
							EndSequence(true);
						}, this.m_popupUI);
					}
				} );
			},
			null, (uicanvas) => {
				uicanvas.FrontOf(data.sender.GetParentUICanvas() ,5);
			});

		}

		void OnButtonOtherCharacter(UIEventData data)
		{
			// Character selection opens behind a blind transition.
			StartBlind(() => 
			{
				CharacterSelectSequence.StartSequence((avatarData) => 
				{
					// Picking an unexpired avatar finishes this popup with true. Picking an
					// expired one keeps the popup open and redraws it for that avatar.
					if (! avatarData.IsExpired())
					{
						EndSequence(true);
					}
					else
					{
						// Changing avatarId makes OnUpdateSceneUI refetch, because it no longer
						// matches avatarData.avatarId.
						m_paramsInfo.avatarId = avatarData.avatarId;
						OnUpdateSceneUI();
					}
				});
			});
		}
		
		void OnButtonAvatarSetttingOk(UIEventData data)
		{
			// Uses the id currently shown, which may have been changed by OnButtonOtherCharacter.
			OnButtonChoose(data, m_paramsInfo.avatarId);
		}
		
		void OnButtonAvatarSetttingCancel(UIEventData data)
		{
			// The sequence ends with false only after the player acknowledges the cancel notice.
			PopupSequence.OpenOkPopup("lang:avaterGetSettingCancel.lead", null, 
			                          () => {
				EndSequence(false);
			},
			(uiCanvas) => {
				uiCanvas.FrontOf(this.m_popupUI, 5);
			});
		}
	}
}
