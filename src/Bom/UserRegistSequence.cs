/*
 * Shows a registration screen with the player ID, password and nickname, register or change
 * buttons for each, and a popup for entering a nickname. OnInitialize builds both canvases, hides
 * the popup and picks a starting nickname. OnUpdateSceneUI redraws the screen from the shared
 * ServerData plus the locally held m_nickname. Nickname requests go through BomWebApi, and their
 * completion rereads the nickname, redraws the screen and then runs the caller's callback.
 * Starting the game registers the held nickname first when the server has none, then changes to
 * the loading sequence. Back and escape change to the home sequence. OnUpdate steps the task
 * manager.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>パスワードとニックネーム登録のシーケンス
	///
	///	キャラクターIDパスワードに依存する
	///	ゲーム内での名称がニックネーム
	///
	/// </summary>
	public class UserRegistSequence : BomSequenceBase
	{
		#region Public Var & Enm & Stc

		/// <summary>タスクID</summary>
		private enum TASK_TYPE
		{
			/// <summary>システムタスク</summary>
			SYSTEM,

			/// <summary>最大数</summary>
			MAX_NUM,
		}

		#endregion Public Var & Enm & Stc



		#region Private Var & Enm & Stc

		/// <summary>タスク用のマネージャ</summary>
		private TaskManager			m_taskManager = new TaskManager( 10, 50, 1000);

		/// <summary>BomUIController</summary>
		private BomUIController	m_uiController;

		/// <summary>ユーザー登録UI</summary>
		private UICanvas	m_userRegistUI;

		/// <summary>キャラクターIDテキスト</summary>
		private UIComponent			m_textUserId;

		/// <summary>パスワードテキスト</summary>
		private UIComponent			m_textPassword;

		/// <summary>ニックネームテキスト</summary>
		private UIComponent			m_textNickname;

		/// <summary>パスワード登録ボタン</summary>
		private UIComponent			m_buttonRegistPassword;

		/// <summary>パスワード変更ボタン</summary>
		private UIComponent			m_buttonChangePassword;

		/// <summary>ニックネーム登録ボタン</summary>
		private UIComponent			m_buttonRegistNickname;

		/// <summary>ニックネーム変更ボタン</summary>
		private UIComponent			m_buttonChangeNickname;

		/// <summary>ゲームスタートボタン</summary>
		private UIComponent			m_buttonGameStart;

		/// <summary>戻るボタン</summary>
		private UIComponent			m_buttonBack;

		/// <summary>ニックネーム登録・変更ポップアップUI</summary>
		private UICanvas			m_userRegistPopup;

		/// <summary>ニックネーム入力テキスト</summary>
		private UIComponent			m_inputNickname;

		/// <summary>ニックネーム登録・変更ポップアップOKボタン</summary>
		private UIComponent			m_buttonNicknameOK;

		/// <summary>ニックネーム登録・変更ポップアップキャンセルボタン</summary>
		private UIComponent			m_buttonNicknameCancel;

		/// <summary>ゲーム開始時のニックネーム</summary>
		private string				m_nickname;
		#endregion Private Var & Enm & Stc



		/// <summary>コンストラクタ</summary>
		public UserRegistSequence() : base() {}
		public UserRegistSequence(System.Object tParam) : base(tParam) {}



		/// <summary>初期化</summary>
		public override void OnInitialize( Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			// The base initialization runs before any UI is instantiated or read.
			base.OnInitialize( tPreSeq);

			m_uiController = engine.GetUIController();
			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			m_userRegistUI = InstantiateSceneUI("UI.UserRegist");

			m_textUserId		   = m_userRegistUI.GetUIComponent("text.UserID");
			m_textPassword		   = m_userRegistUI.GetUIComponent("text.Password");
			m_textNickname		   = m_userRegistUI.GetUIComponent("text.Nickname");
			m_buttonRegistPassword = m_userRegistUI.GetUIComponent("button.RegistPassword");
			m_buttonChangePassword = m_userRegistUI.GetUIComponent("button.ChangePassword");
			m_buttonRegistNickname = m_userRegistUI.GetUIComponent("button.RegistNickname");
			m_buttonChangeNickname = m_userRegistUI.GetUIComponent("button.ChangeNickname");
			m_buttonRegistNickname = m_userRegistUI.GetUIComponent("button.RegistNickname");
			m_buttonChangeNickname = m_userRegistUI.GetUIComponent("button.ChangeNickname");
			m_buttonGameStart	   = m_userRegistUI.GetUIComponent("button.gameStart");
			m_buttonBack		   = m_userRegistUI.GetUIComponent("button.back");

			// Listeners are attached on pointer down, so each action fires at the moment of the
			// press rather than on a completed decide.
			m_buttonRegistPassword.AddPointerDownEventListener(OnButtonRegistPassword);
			m_buttonChangePassword.AddPointerDownEventListener(OnButtonChangePassword);
			m_buttonRegistNickname.AddPointerDownEventListener(OnButtonRegistNickname);
			m_buttonChangeNickname.AddPointerDownEventListener(OnButtonChangeNickname);
			m_buttonGameStart.AddPointerDownEventListener(OnButtonGameStart);
			m_buttonBack.AddPointerDownEventListener(OnButtonBack);

			m_userRegistPopup = InstantiateSceneUI("UI.UserRegistPopup");

			m_inputNickname 	 = m_userRegistPopup.GetUIComponent("input.Nickname");
			m_buttonNicknameOK   = m_userRegistPopup.GetUIComponent("button.Ok");
			m_buttonNicknameCancel = m_userRegistPopup.GetUIComponent("button.Cancel");

			m_buttonNicknameOK.AddPointerDownEventListener(OnButtonNicknameOK);
			m_buttonNicknameCancel.AddPointerDownEventListener(OnButtonNicknameCancel);
			// The popup stays hidden until RegistNickname calls Appear on it.
			m_userRegistPopup.Disappeared();

			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			// m_nickname starts as the server nickname or, when none exists, a fixed default name;
			// the start button registers this value if the server still has no nickname.
			if ( serverData.userProfileData.HasNickname())
			{
				m_nickname = serverData.userProfileData.nickname;
			}
			else
			{
				m_nickname = "しろぼん";
			}

			OnUpdateSceneUI();
			StartScene();
		}



		/// <summary>更新</summary>
		public override void OnUpdate()
		{
			// With tasksPerFrame at 1, the loop executes the SYSTEM task slot, index 0, once per
			// frame; raising the constant runs more Execute calls each frame.
			const int	tasksPerFrame	= 1;	// フレーム毎に何個のタスクを実行するかの指定
			for ( int i = 0; i < tasksPerFrame; i ++)
			{
				m_taskManager.Execute( (int)TASK_TYPE.SYSTEM, true);
			}
		}



		/// <summary>ゲーム用シーンのUI更新</summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;

			// Each of these flags picks which one of a register/change button pair is shown, so
			// exactly one button per field is visible.
			bool isPasswordSet = serverData.userAuthData.HasPassword();
			bool isNicknameSet = serverData.userProfileData.HasNickname();
			m_textUserId.SetText(serverData.userAuthData.GetPlayerIdString());
			// A fixed placeholder label is shown when no password exists.
			m_textPassword.SetText(isPasswordSet	? serverData.userAuthData.password
												  	: "未登録");
			// The local m_nickname is shown rather than the server value, so the default name
			// appears before any nickname is registered.
			m_textNickname.SetText( m_nickname);

			m_buttonChangePassword.SetVisibility(isPasswordSet);
			m_buttonRegistPassword.SetVisibility(!isPasswordSet);
			m_buttonChangeNickname.SetVisibility(isNicknameSet);
			m_buttonRegistNickname.SetVisibility(!isNicknameSet);
		}



		/// <summary>パスワード登録</summary>
		private void RegistPassword()
		{
		}



		/// <summary>ニックネーム登録</summary>
		private void RegistNickname()
		{
			m_userRegistPopup.Appear();
			// The popup is prefilled with the currently held nickname, so an empty server nickname
			// shows the default.
			m_inputNickname.SetInputText( m_nickname);
		}



		/// <summary>ゲーム開始</summary>
		private void GotoGameSequence()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			// Change replaces this sequence instead of stacking on top of it.
			engine.GetSequenceManager().Change( new NetGameLoadingSequence());
		}



		/// <summary>ホームに戻る</summary>
		private void GotoHomeSequence()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Change( new HomeSequence());
		}



		/// <summary>パスワードの登録ボタンが押された時の処理</summary>
		private void OnButtonRegistPassword ( UIEventData data)
		{
			RegistPassword();
		}



		/// <summary>パスワードの変更ボタンが押された時の処理</summary>
		private void OnButtonChangePassword ( UIEventData data)
		{
			RegistPassword();
		}



		/// <summary>ニックネームの登録ボタンが押された時の処理</summary>
		private void OnButtonRegistNickname ( UIEventData data)
		{
			RegistNickname();
		}



		/// <summary>ニックネームの変更ボタンが押された時の処理</summary>
		private void OnButtonChangeNickname ( UIEventData data)
		{
			RegistNickname();
		}



		/// <summary>ゲームスタートボタンが押された時の処理</summary>
		private void OnButtonGameStart ( UIEventData data)
		{
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			// ゲームスタート
			if ( !serverData.userProfileData.HasNickname())
			{
				// On a first start, the held nickname is registered first; GotoGameSequence,
				// passed as the callback, runs only after the completion handler has redrawn the
				// screen.
				RequestRegistNickname( m_nickname, GotoGameSequence);
			}
			else
			{
				GotoGameSequence();
			}
		}



		/// <summary>エスケープボタンが押された時の処理</summary>
		public override void OnEscape()
		{
			// Both escape and the back button leave only when the UI controller reports no full
			// lock.
			if ( !m_uiController.IsLockedAll() )
			{
				GotoHomeSequence();
			}
		}



		/// <summary>戻るボタンが押された時の処理</summary>
		private void OnButtonBack( UIEventData data)
		{
			OnEscape();
		}



		/// <summary>ニックネームの登録・変更ポップアップOKボタンが押された時の処理</summary>
		private void OnButtonNicknameOK( UIEventData data)
		{
			string nickname = m_inputNickname.GetInputText();
			// The popup closes only once the request has completed, because Disappear is passed as
			// the callback rather than called here.
			RequestRegistNickname( nickname, m_userRegistPopup.Disappear);
		}



		/// <summary>ニックネームの登録・変更ポップアップキャンセルボタンが押された時の処理</summary>
		private void OnButtonNicknameCancel( UIEventData data)
		{
			m_userRegistPopup.Disappear();
		}



		/// <summary>ニックネームの登録リクエストを送る</summary>
		private void RequestRegistNickname( string nickname, Action callback = null)
		{
			// Sends the RegistNickname request with a single key/value pair, nickname, and routes
			// the completion to OnRequestRegistNicknameEnd.
			BomWebApi.Request( "RegistNickname",
				(BomWebApiError err)=>
				{
					OnRequestRegistNicknameEnd( err, callback);
				}, "nickname", nickname);
		}



		/// <summary>ニックネームの登録リクエストの完了コールバック</summary>
		private void OnRequestRegistNicknameEnd( BomWebApiError err, Action callback = null)
		{
			ServerData serverData = BomGameEngine.GetCommonWork().ServerData;
			// The nickname is reread from the shared server data, so the screen shows whatever
			// that data holds after the request.
			m_nickname = serverData.userProfileData.nickname;
			OnUpdateSceneUI();
			if ( callback != null )
			{
				callback();
			}
		}
	}
}
