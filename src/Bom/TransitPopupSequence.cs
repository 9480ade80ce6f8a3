/*
 * Handles entering a transfer code to move an account onto this device. The player code from three
 * input fields and a password go to the account.Transit request, with the password sent as an
 * uppercase hex SHA-1 digest. On success the save data's transit settings are reset. After an OK
 * popup, the logo sound stops and the game fades out and restarts at LogoSequence. Errors show an
 * error popup and leave this popup open for another attempt. Cancel or escape just closes it, and
 * the inquiry button closes it and opens the inquiry page.
 */
using UnityEngine;
using System;

namespace Bom
{
	// 引き継ぎコードポップアップ.
	public class TransitPopupSequence : BomSequenceBase
	{
		/// <summary>
		/// Polled by the StartConnecting lambda; set when the request goes out and cleared in
		/// OnRequestTransitEnd.
		/// </summary>
		private bool m_isConnecting;

		private BomUIController m_uiController;

		private LORBERIA.UICanvas m_popupUI;
		private LORBERIA.UIComponentList m_inputPlayerCode;
		private LORBERIA.UIComponent m_inputCode;
		private LORBERIA.UIComponent m_buttonCancel;
		private LORBERIA.UIComponent m_buttonOk;
		private LORBERIA.UIComponent m_buttonInquiry;

		//----------------

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public TransitPopupSequence() : base()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ</param>
		public TransitPopupSequence(object tParam) : base(tParam)
		{
		}

		/// <summary>
		/// ポップアップシーケンスのスタート.
		/// </summary>
		public static void StartSequence()
		{
			BomGameEngine.GetInstance().GetSequenceManager().Add(new TransitPopupSequence());
		}

		/// <summary>
		/// シーケンスの初期化
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス</param>
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			this.m_uiController = BomGameEngine.GetInstance().GetUIController();

			// ポップアップシーンを生成.
			this.m_popupUI = this.InstantiateBootUI("UI.TransitPopup");
			this.m_inputPlayerCode = this.m_popupUI.GetUIComponentList("input.PlayerCode");
			this.m_inputCode = this.m_popupUI.GetUIComponent("input.Code");
			this.m_buttonCancel = this.m_popupUI.GetUIComponent("button.Cancel");
			this.m_buttonOk = this.m_popupUI.GetUIComponent("button.Ok");
			this.m_buttonInquiry = this.m_popupUI.GetUIComponent("button.Inquiry");

			//----------------

			// 表示イベント追加.
			this.m_buttonCancel.AddDecideEventListener(this.OnButtonCancel);
			this.m_buttonOk.AddDecideEventListener(this.OnButtonOk);
			this.m_buttonInquiry.AddDecideEventListener(this.OnButtonInquiry);
		}

		private void GotoLastSequence()
		{
			// UIを終了.
			this.m_popupUI.Disappear(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			});
		}

		/// <summary>
		/// RemoveAt comes first. The fade-out and the Change to LogoSequence run only after the
		/// disappear animation ends.
		/// </summary>
		private void GotoLogoSequence()
		{
			// UIを終了.
			this.m_popupUI.Disappear(() => {
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// フェードアウト後にロゴ画面へ切り替える.
				this.StartFadeOut(() => {
					BomGameEngine.GetInstance().GetSequenceManager().Change(new LogoSequence());
				});
			});
		}

		/// <summary>
		/// 入力処理時のコールバック.
		/// </summary>
		public override void OnEscape()
		{
			// UIロック検査 (マルチ操作防止).
			if(!this.m_uiController.IsLockedAll())
			{
				this.GotoLastSequence();
			}
		}

		/// <summary>
		/// ボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonCancel(LORBERIA.UIEventData data)
		{
			// 入力イベントと同じ.
			this.OnEscape();
		}

		/// <summary>
		/// OKボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonOk(LORBERIA.UIEventData data)
		{
			int platform = 2;

			string playerCode1 = this.m_inputPlayerCode[0].GetInputText();
			string playerCode2 = this.m_inputPlayerCode[1].GetInputText();
			string playerCode3 = this.m_inputPlayerCode[2].GetInputText();
			// The three parts are joined with hyphens; for example, "123", "456" and "789" give
			// "123-456-789".
			string playerCode = playerCode1 + "-" + playerCode2 + "-" + playerCode3;

			string password = this.m_inputCode.GetInputText();

			// 何か入力されていない.
			if(String.IsNullOrEmpty(playerCode1) || String.IsNullOrEmpty(playerCode2) || String.IsNullOrEmpty(playerCode3) || String.IsNullOrEmpty(password))
			{
				// All four fields must be non-empty before anything is hashed or sent.
				PopupSequence.OpenBootErrorPopup("lang:TransitPopup.text.Lead");
				return;
			}

			// 暗証コードをサーバ形式のハッシュに入れ替える.
			System.Security.Cryptography.SHA1 SHA1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] bytes = (new System.Text.UTF8Encoding()).GetBytes(password);
			byte[] hashBytes = SHA1.ComputeHash(bytes);

			String hashPassword = String.Empty;
			foreach(var hashByte in hashBytes)
			{
				// Each byte becomes two lowercase hex digits, so the 20-byte SHA-1 result gives 40
				// characters. A byte of 10 adds "0a", which ToUpper then turns into "0A".
				hashPassword += String.Format("{0,0:x2}", hashByte);
			}
			hashPassword = hashPassword.ToUpper();

			//----------------

			// ローディング開始.
			this.m_isConnecting = true;
			this.m_uiController.StartConnecting(() => { return this.m_isConnecting; });

			// 引き継ぎコード認証API にアクセス.
			BomWebApi.Request("account.Transit", this.OnRequestTransitEnd, new object[]{
				"player_id", playerCode,
				"password", hashPassword,
				"platform", platform,
			});
		}

		/// <summary>
		/// お問い合わせボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonInquiry(LORBERIA.UIEventData data)
		{
			// UIを終了.
			this.m_popupUI.Disappear(() => {
				// The inquiry page opens only after this sequence has been removed.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// 外部ブラウザでオープン.
				BomUIComponent.GotoWebView(BomType.WEB_API.INQUIRY_URL, false);
			});
		}

		/// <summary>
		/// 引き継ぎ認証要求のリクエスト終了時リスナー.
		/// </summary>
		private void OnRequestTransitEnd(BomWebApiError err)
		{
			// ローディング終了.
			this.m_isConnecting = false;

			//----------------

			// エラーが発生した場合.
			if(err != null)
			{
				// Returning here keeps this popup open, so the player can correct the input and
				// press OK again.
				PopupSequence.OpenBootErrorPopup(err);
				return;
			}

			//----------------

			// アプリ内データをリセット.
			BomGameEngine.GetCommonWork().SaveData.ResetTransitSettings();

			// 正常にデータを使用し始めた.
			PopupSequence.OpenOkPopup("データの引き継ぎが正常に完了しました", null, () => {
				// SE 停止.
				BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_OP_LOGO);

				// ロゴシーケンスに進む.
				this.GotoLogoSequence();
			});
		}
	}
}
