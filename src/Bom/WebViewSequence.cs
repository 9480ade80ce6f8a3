/*
 * Hosts a WebView component on a boot UI canvas while the previous sequence is interrupted. When
 * the view is created, it adds a session header and loads initURL if the URL starts with "http". A
 * connecting indicator stays up until loading ends and the scene has started. Navigation requests
 * go through BomURLScheme, and a failed load or a non-http URL raises an error popup, which is
 * shown once the scene has started. Escape detaches the handlers, blanks the page, and then either
 * resumes the previous sequence or runs the supplied endAction.
 */
using System;
using UnityEngine;
using LORBERIA;
using jp.garvetra.unity.utils;

namespace Bom
{
	/// <summary>WebViewのシーケンス</summary>
	public class WebViewSequence : BomSequenceBase
	{
		#region Public Var & Enm & Stc

		/// <summary>外部から渡せるパラメータ定義</summary>
		public class ParamsInfo
		{
			/// <summary>表示アドレス</summary>
			public string initURL = string.Empty;
		}

		#endregion Public Var & Enm & Stc



		#region Private Var & Enm & Stc

		/// <summary>シーケンスの外部パラメータ情報</summary>
		private ParamsInfo		m_infoParams;

		/// <summary>接続中フラグ</summary>
		private bool			m_isConnecting;

		/// <summary>処理が開始されたかどうか</summary>
		private bool			m_started;

		/// <summary>エラーが起きたかどうか</summary>
		private bool			m_isError;

		/// <summary>開始後にアクション</summary>
		private System.Action	m_startedAction;

		/// <summary>通信後・イベント後のアクション</summary>
		private System.Action	m_endAction;

		/// <summary>BomUIController</summary>
		private BomUIController	m_uiController;

		/// <summary>WebViewスクリーンUI</summary>
		private UICanvas	m_webviewCanvas;

		/// <summary>戻るボタン</summary>
		private UIComponent			m_buttonBack;

		/// <summary>WebView</summary>
		private WebView			m_webview;

		#endregion Private Var & Enm & Stc



		/// <summary>コンストラクタ</summary>
		public WebViewSequence(ParamsInfo tParam) : base( tParam) { m_infoParams = tParam; }
		/// <summary>
		/// Passing an endAction makes OnEscape run it instead of resuming the previous sequence.
		/// </summary>
		public WebViewSequence(ParamsInfo tParam, Action endAction) : base( tParam) { m_infoParams = tParam; m_endAction = endAction; }



		/// <summary>初期化</summary>
		public override void OnInitialize( Sequence tPreSeq)
		{
			base.OnInitialize( tPreSeq);
			// The previous sequence is paused here and resumed later through ResumeLastSequence in
			// OnEscape or when a URL-scheme close request arrives.
			InterruptLastSequence();

			m_uiController = BomGameEngine.GetInstance().GetUIController();
			m_webviewCanvas = InstantiateBootUI("UI.WebView");
			m_webview = m_webviewCanvas.GetUIComponent("webView").GetComponent<WebView>();

			m_buttonBack = m_webviewCanvas.GetUIComponent("button.Back");
			m_webview.WebViewCamera = BomGameEngine.GetInstance().GetGameCamera();
			m_webview.m_webviewCreated += () =>
				{
					// The view stays hidden until m_didFinishLoading reports success.
					m_webview.setVisibility(false);
					m_webview.AddExtraHeader("x-ssid", Garvetra.Wt.WebApi.SessionID);
					// A URL not starting with "http", including the empty default initURL, goes
					// straight to SetError.
					if ( m_infoParams.initURL.StartsWith( "http") )
					{
						Invoke(()=>
						{
							m_isConnecting = true;
							m_uiController.StartConnecting(()=>
							{
								// The indicator stays up while the page is loading or while
								// StartScene has not yet completed.
								return m_isConnecting || !m_started;
							});
							m_webview.loadURL(m_infoParams.initURL);
						});
					}
					else
					{
						SetError();
					}
				};
			m_buttonBack.AddDecideEventListener(OnButtonBack);

			OnUpdateSceneUI();

			m_webview.m_shouldStartLoading += (url) =>
				{
					// Returning !handled lets the view load only URLs that BomURLScheme did not
					// take; for a close request, the view hides and the previous sequence resumes
					// unless the UI is fully locked, and onFinish runs in every branch.
					bool handled = BomURLScheme.Run(url, (System.Action onFinish, bool closeFlag)=>
					{
						if ( closeFlag)
						{
							if ( !m_uiController.IsLockedAll() )
							{
								m_webview.setVisibility(false);
								ResumeLastSequence( ()=>
								{
									onFinish();
								});
							}
							else
							{
								onFinish();
							}
						}
						else
						{
							onFinish();
						}
					});

					// 接続を許可するならtrue
					return !handled;
				};

			m_webview.m_didFinishLoading += (url) =>
				{
					m_isConnecting = false;
					// m_isError keeps the view hidden if a finish event arrives after an error has
					// been set.
					if ( !m_isError)
					{
						m_webview.setVisibility(true);
					}
				};

			m_webview.m_didFailLoading += (errorCode, url) =>
				{
					m_isConnecting = false;
					m_webview.setVisibility(false);
					SetError();
				};

			// シーン開始
			StartScene( ()=>
			{
				// An error raised before start is stored in m_startedAction and shown here once,
				// then cleared.
				m_started = true;
				if ( m_startedAction != null)
				{
					m_startedAction();
					m_startedAction = null;
				}
			});
		}



		/// <summary>シーケンス名取得</summary>
		public override string ToString()
		{
			string selfName	= base.ToString();
			if ( m_infoParams != null && m_infoParams.initURL != null)
			{
				string prmName = m_infoParams.initURL;
				// Keeps the last 20 characters; Mathf.Max keeps the start index at 0 for shorter
				// URLs, so a 12-character URL is shown whole.
				return string.Format( "{0}[{1}]", selfName, prmName.Substring(Mathf.Max(0, prmName.Length-20)));
			}

			return selfName;
		}



		/// <summary>ゲーム用シーンのUI更新</summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.ClearClickEffect();
			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();
		}



		/// <summary>遷移でSleepになった時</summary>
		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep( tChildSeq);
			// The view is hidden while a child sequence is on top and shown again in OnReturn.
			m_webview.setVisibility(false);
		}



		/// <summary>戻ってきた時</summary>
		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn( tChildSeq);
			m_webview.setVisibility(true);
		}



		/// <summary>エラー有効</summary>
		private void SetError()
		{
			m_isError = true;

			// エラーダイアログを表示するアクション
			m_startedAction = () =>
				{
					Invoke( ()=>
					{
						m_webview.setVisibility(false);
						PopupSequence.OpenOkPopup("lang:webview.Failed", okCallback:()=>
						{
							OnEscape();
						});
					});
				};
			// If the scene has already started, the error popup opens now; otherwise it waits for
			// the StartScene callback.
			if ( m_started)
			{
				m_startedAction();
				m_startedAction = null;
			}
		}



		/// <summary>エスケープイベント</summary>
		public override void OnEscape()
		{
			if ( !m_uiController.IsLockedAll() )
			{
				// リンクアドレスへのイベントをリセットする(前のページに戻る時にURLスキームを含んでリンクが切れる為)
				m_webview.m_shouldStartLoading = null;
				// Clearing the handlers stops the blank-page load below from triggering finish,
				// fail or URL-scheme logic.
				m_webview.m_onLoadStarted = null;
				m_webview.m_didFinishLoading = null;
				m_webview.m_didFailLoading = null;
				// 現在のページを開放する為、空白ページに変更しておく
				m_webview.loadURL("about:blank");
				m_webview.setVisibility(false);
				if ( m_endAction == null)
				{
					// The previous sequence is resumed only when no endAction was given; otherwise
					// the endAction takes over that step.
					ResumeLastSequence( ()=>{}, 0.5f);
				}
				else
				{
					m_endAction();
				}
			}
		}



		/// <summary>戻るボタンで呼ばれる</summary>
		private void OnButtonBack( UIEventData data)
		{
			OnEscape();
		}
	}
}
