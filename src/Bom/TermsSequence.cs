/*
 * Shows terms-of-use text on a boot UI canvas, optionally downloading it from the URL passed in
 * ParamsInfo. OnInitialize builds the canvas, hides the previous scene's UI and starts the
 * download. OnUpdate polls the download each frame and handles the result exactly once, either
 * showing the text or opening an error popup. The back button, escape and the error popup all go
 * through GotoLastSequence, which fades out, removes this sequence and then runs the caller's
 * callback. OnTerminate disposes the download and shows the previous UI again.
 */
using System;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>利用規約のシーケンス</summary>
	public class TermsSequence : BomSequenceBase
	{
		#region Public Var & Enm & Stc
		/// <summary>外部から渡せるパラメータ定義</summary>
		public class ParamsInfo
		{
			/// <summary>URL：設定された場合、このURLから取得した文字列を表示する</summary>
			public string url;

			/// <summary>終了時のコールバック：利用規約を閉じた時にこのコールバックが実行される</summary>
			public System.Action callback;
		}
		#endregion Public Var & Enm & Stc



		#region Private Var & Enm & Stc
		/// <summary>シーケンスの外部パラメータ情報</summary>
		private ParamsInfo m_paramsInfo;

		/// <summary>BomUIController</summary>
		private BomUIController	m_uiController;

		/// <summary>利用規約UI</summary>
		private UICanvas m_termsUI;

		/// <summary>利用規約テキスト</summary>
		private UIComponent 	m_textTerms;

		/// <summary>戻るボタン</summary>
		private UIComponent		m_buttonBack;

		/// <summary>リソースのダウンローダ</summary>
		private WWW m_www;

		/// <summary>リソースのダウンロード終了フラグ</summary>
		private bool			m_isDone = false;
		#endregion Private Var & Enm & Stc



		/// <summary>コンストラクタ</summary>
		public TermsSequence() : base() {}
		public TermsSequence(System.Object tParam) : base(tParam) {}



		/// <summary>初期化</summary>
		public override void OnInitialize( Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			// A missing or wrong-typed parameter becomes an empty ParamsInfo, so later reads of
			// url and callback never hit null; with no url, no download starts.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();
			base.OnInitialize( tPreSeq);
			// Hidden here and made visible again both in GotoLastSequence and in OnTerminate.
			SetLastSceneUIVisibility(false);

			m_uiController = engine.GetUIController();

			m_termsUI = InstantiateBootUI("UI.Terms");

			m_textTerms	= m_termsUI.GetUIComponent("text.Terms");
			m_buttonBack = m_termsUI.GetUIComponent("button.back");

			m_textTerms.SetText(string.Empty);
			m_buttonBack.AddDecideEventListener(OnButtonBack);

			m_termsUI.Appeared();

			// With an empty url, m_www stays null, OnUpdate returns at once and the text stays
			// empty.
			if ( !string.IsNullOrEmpty( m_paramsInfo.url ) )
			{
				m_www = new WWW( m_paramsInfo.url);
			}

			OnUpdateSceneUI();

			StartScene();
		}



		/// <summary>更新</summary>
		public override void OnUpdate()
		{
			// isDone stays true on every later frame, so m_isDone is what limits handling to a
			// single pass.
			if ( m_www == null || !m_www.isDone || m_isDone )
			{
				return;
			}
			m_isDone = true;

			// A non-null error string takes the popup path instead of showing text.
			if ( m_www.error != null )
			{
				OnDownloadError( m_www);
				return;
			}

			OnDownloadEnd( m_www);
		}



		/// <summary>終了：遷移時に必ず呼ばれる</summary>
		public override void OnTerminate()
		{
			base.OnTerminate();
			if ( m_www != null )
			{
				m_www.Dispose();
				m_www = null;
			}
			SetLastSceneUIVisibility(true);
		}



		/// <summary>シーケンス名取得</summary>
		public override string ToString()
		{
			string selfName	= base.ToString();
			if ( m_paramsInfo != null && m_paramsInfo.url != null)
			{
				string prmName = m_paramsInfo.url;

				int	lastSlashPos	= prmName.LastIndexOf("/");
				if ( lastSlashPos >= 0)
				{
					return string.Format( "{0}[{1}]", selfName, prmName.Substring(lastSlashPos).Trim(new char[]{'/'}));
				}
			}

			return selfName;
		}



		/// <summary>ゲーム用シーンのUI更新</summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();
		}



		/// <summary>この前のSequenceに戻る</summary>
		private void GotoLastSequence()
		{
			// The steps run only after the fade-out completes: restore the old UI, remove this
			// sequence, then start the scene, whose completion runs the callback.
			StartFadeOut(delegate(){
				SetLastSceneUIVisibility(true);

				BomGameEngine engine = BomGameEngine.GetInstance();
				engine.GetSequenceManager().RemoveAt( this);

				StartScene(delegate(){
					if ( m_paramsInfo.callback != null)
					{
						m_paramsInfo.callback();
					}
				});
			});
		}



		/// <summary>エスケープボタンでのイベント</summary>
		public override void OnEscape()
		{
			// Going back is skipped while IsLockedExcludes reports a lock for the EscapeButton
			// lock kind.
			if ( !m_uiController.IsLockedExcludes(BomUIController.Lock.EscapeButton) )
			{
				GotoLastSequence();
			}
		}



		/// <summary>戻るボタンで呼ばれる</summary>
		protected void OnButtonBack( UIEventData data)
		{
			OnEscape();
		}



		/// <summary>利用規約のダウンロードの終了</summary>
		protected void OnDownloadEnd( WWW www)
		{
			// A body under 4 characters, including an empty response, is treated as a failed
			// download.
			if ( www.text.Length < 4)
			{
				OnDownloadError( www);
				return;
			}

			m_textTerms.SetText( www.text);
		}



		/// <summary>利用規約のダウンロードのエラー</summary>
		protected void OnDownloadError( WWW www)
		{
			PopupSequence.OpenBootErrorPopup( "lang:terms.DownloadError", delegate(){
				GotoLastSequence();
			});
		}
	}
}
