/*
 * Shows a stage's best clear time as number images after a result, with a share button and a close
 * button. StartSequence packs the stage id, play time and a continuation into ParamsInfo and adds
 * the sequence to the manager. OnInitialize builds the UI, caches its components, keeps sharing
 * disabled for a short delay, wires the buttons, fills the display, plays the appear animation and
 * a sound. Closing, through the button or escape when the UI is not locked, removes the sequence
 * after the disappear animation and then runs NextInformation.
 */
using UnityEngine;
using LORBERIA;
using System;


namespace Bom
{
	public class BestTimePopupSequence : BomSequenceBase
	{
		public class ParamsInfo
		{
			public int stageId;
			public int playTime;
			public Action NextInformation;
		}
		BomUIController m_uiController;
		BestTimePopupSequence.ParamsInfo m_paramsInfo;
		UICanvas m_bestTimeUI;
		BomUIComponentList m_imageBestTimeChars; // タイム文字
		UIComponent m_textBattleName; 			// バトル名
		UIComponent m_buttonBestTimeClose;
		UIComponent m_buttonBestTimeShare;
		
		// ctor
		public BestTimePopupSequence() : base (null) {}
		// ctor
		public BestTimePopupSequence( ParamsInfo tParam ) : base (tParam) {}
		
		public static void StartSequence(int stageId, int playTime, Action NextInformation)
		{		
			var info = new ParamsInfo(){stageId = stageId, playTime = playTime, NextInformation = NextInformation};
			var engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Add( new BestTimePopupSequence ( info ) );
		}
		
		public override void OnInitialize( Sequence tPreSeq )
		{
			// 各クラス初期化
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			
			// パラメータ初期化
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();
			
			string uiKey = "UI.BestTimePopup";
			m_bestTimeUI = InstantiateSceneUI ( uiKey );
			
			// コンポーネント
			m_imageBestTimeChars = new BomUIComponentList();
			// Collects the components whose names start with char_, numbered from 1, into one list
			// that draws the time as number images.
			m_bestTimeUI.GetUIComponentList(m_imageBestTimeChars ,"char_" ,1);
			m_textBattleName = m_bestTimeUI.GetUIComponent("text.BattleName");
		
			m_buttonBestTimeClose = m_bestTimeUI.GetUIComponent("button.Close");
			m_buttonBestTimeShare = m_bestTimeUI.GetUIComponent("button.Share");

			// Sharing stays disabled until the Invoke below re-enables it after the delay value 1.
			m_buttonBestTimeShare.SetButtonInteractive(false);
			Invoke(1, 
			       () =>
			       {
				m_buttonBestTimeShare.SetButtonInteractive(true);	
			});
			
			// ボタン登録
			m_buttonBestTimeShare.AddDecideEventListener(OnButtonBestTimeShare);
			m_buttonBestTimeClose.AddDecideEventListener(OnButtonBestTimeClose);
			
			// 表示更新
			OnUpdateSceneUI();
			
			// アピアー
			m_bestTimeUI.Appear();
			
			// サウンド
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SPECIALLY_02);
		}
		
		public override void OnUpdateSceneUI()
		{
			// 各クラスUIのアップデート
			base.OnUpdateSceneUI();
			
			m_bestTimeUI.UpdateUI();
			
			// ステージ番号
			m_textBattleName.SetFormatValue(m_paramsInfo.stageId);
			
			// ベストタイム
			string bestTimeChars = GetUtility.FormatMicroSecondsBySecAndMSec(m_paramsInfo.playTime);
			// The play time is formatted by GetUtility into seconds and fraction, and each
			// character of that text is drawn by the matching image.
			m_imageBestTimeChars.SetNumberImageFormatText(bestTimeChars);
		}
		
		public override void OnEscape()
		{
			if( m_uiController.IsLockedAll() == false )
			{
				m_bestTimeUI.Disappear( () => 
				{
					BomGameEngine.GetInstance().GetSequenceManager().RemoveAt ( this );
					// Invoked without a null check, so StartSequence callers must pass a non-null
					// NextInformation.
					m_paramsInfo.NextInformation();
				} );
			}
		}
		
		void OnButtonBestTimeClose(UIEventData data)
		{
			OnEscape();
		}
		
		void OnButtonBestTimeShare(UIEventData data)
		{
			// A language key, resolved only when the player confirms the share.
			string message = "lang:share.com.result.hight";
			
			PopupSequence.OpenYesNoPopup(
				UIController.GetLang("lang:share.messageScreenshot"),
				UIController.GetLang("lang:share.title"),
				() => 
				{
				BomSocial.SNSShare(UIController.GetLang(message));
			},
			null,(canvas) => {
				canvas.FrontOf(this.m_bestTimeUI ,5);
			});
		}
		
	}
}
