/*
 * Shows a terms-agreement popup as its own sequence. StartSequence wraps a close callback in
 * ParamsInfo and adds a new instance to the engine's sequence manager. OnInitialize then loads the
 * UI.NicoPopup canvas, wires five buttons and plays the appear animation. Three buttons open terms
 * pages and leave the popup open. Ok removes the sequence after the disappear animation and then
 * runs the callback, while Cancel and escape remove it without running the callback.
 */
using System;
using UnityEngine;

namespace Bom
{
	///////////////////////////////////////////////////////////////////////////////////////
	///
	/// @class NicoPopupSequence
	/// @brief ニコ生専用ダイアログシーケンス.
	///
	///////////////////////////////////////////////////////////////////////////////////////
	public class NicoPopupSequence : BomSequenceBase
	{
		// パラメーター
		private ParamsInfo m_infoParams = null;

		// UI
		private LORBERIA.UICanvas m_popupUI = null;
		private LORBERIA.UIComponent m_buttonTermsOfContent = null;
		private LORBERIA.UIComponent m_buttonTermsOfNico = null;
		private LORBERIA.UIComponent m_buttonTermsOfNicoNama = null;
		private LORBERIA.UIComponent m_buttonOk = null;
		private LORBERIA.UIComponent m_buttonCancel = null;

		//======================================================================
		//
		//      サブクラス
		//
		//======================================================================
		/**
		* @brief パラメータ格納クラス.
		*/
		public class ParamsInfo
		{
			/// <summary>
			/// Runs only when the popup is closed with Ok; if it is null, closing does nothing
			/// more.
			/// </summary>
			public System.Action _onClose = null;
		};

		//======================================================================
		//
		//      メインフロー
		//
		//======================================================================

		/**
		* デフォルトコンストラクタ.
		*/
		public NicoPopupSequence()
		: base(null)
		{
			return;
		}


		/**
		* コンストラクタ.
		* @param[in] システム情報
		*/
		public NicoPopupSequence(ParamsInfo tParam)
		: base(tParam)
		{
			// Kept so EndSequence can reach the close callback; the default constructor leaves it
			// null, so Ok then only closes the popup.
			m_infoParams = tParam;
			return;
		}

		/**
		* @brief シーケンスコントローラへ自身と共に登録する為のメソッド.
		*/
		public static void StartSequence(System.Action callback)
		{
			ParamsInfo param = new ParamsInfo() {
				_onClose = callback,
			};

			BomGameEngine engine = BomGameEngine.GetInstance();
			engine.GetSequenceManager().Add(new NicoPopupSequence(param));
		}

		/**
		* 初期化.
		* @param[in]  tPreSeq 前のシーケンスへのポインタ
		*/
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			// UI読み込み
			m_popupUI = InstantiateSceneUI("UI.NicoPopup");
			// All five components must exist in the canvas, because listeners are added to them
			// directly below.
			m_buttonTermsOfContent = m_popupUI.GetUIComponent("button.TermsOfContent");
			m_buttonTermsOfNico = m_popupUI.GetUIComponent("button.TermsOfNico");
			m_buttonTermsOfNicoNama = m_popupUI.GetUIComponent("button.TermsOfNicoNama");
			m_buttonOk = m_popupUI.GetUIComponent("button.Ok");
			m_buttonCancel = m_popupUI.GetUIComponent("button.Cancel");
			// ボタンコールバック登録
			m_buttonTermsOfContent.AddDecideEventListener(OnButtonTermsOfContent);
			m_buttonTermsOfNico.AddDecideEventListener(OnButtonTermsOfNico);
			m_buttonTermsOfNicoNama.AddDecideEventListener(OnButtonTermsOfNicoNama);
			m_buttonOk.AddDecideEventListener(OnButtonOk);
			m_buttonCancel.AddDecideEventListener(OnButtonCancel);

			// 初期出現
			m_popupUI.Appear();
		}

		/**
		* @brief 終了
		*/
		private void EndSequence()
		{
			// Removal and the callback run inside the disappear completion, so the animation
			// finishes before the sequence leaves the manager and before the caller is notified.
			m_popupUI.Disappear(() => {
			//シーケンスの破棄
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			if( m_infoParams != null && m_infoParams._onClose != null )
			{
				m_infoParams._onClose();
			}
			});
		}

		/**
		* 抜ける
		*/
		private void GotoLastSequence()
		{
			m_popupUI.Disappear(() => {
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
			});
		}

		/// <summary>
		/// Escape is ignored while the UI controller reports everything locked; otherwise it closes
		/// the popup like Cancel, without the close callback.
		/// </summary>
		override public void OnEscape()
		{
			if(BomGameEngine.GetInstance().GetUIController().IsLockedAll() == false)
			{
				GotoLastSequence();
			}
		}

		private void OnButtonTermsOfContent(LORBERIA.UIEventData data)
		{
			BomUIComponent.GotoEula();
		}

		private void OnButtonTermsOfNico(LORBERIA.UIEventData data)
		{
			// Opens the external page and keeps the popup and its sequence in place.
			Application.OpenURL("https://account.nicovideo.jp/rules/account");
		}


		private void OnButtonTermsOfNicoNama(LORBERIA.UIEventData data)
		{
			Application.OpenURL("http://live.nicovideo.jp/static/rule.html");
		}

		private void OnButtonOk(LORBERIA.UIEventData data)
		{
			EndSequence();
		}

		private void OnButtonCancel(LORBERIA.UIEventData data)
		{
			// Cancel uses the same path as escape but skips the lock check.
			GotoLastSequence();
		}
	}
}
