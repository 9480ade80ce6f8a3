/*
 * Shows a practice-continue popup that offers a video ad or cancel. A fully watched ad sets the
 * play data's continue flag and resets the battle elapsed time. It then plays the disappear
 * animation and calls continueCallback; cancel or escape plays the same animation and calls
 * cancelCallback. If a Fade or Blind UI lock is already active when the sequence initializes, it
 * removes itself at once and calls cancelCallback without building any UI. The ParamsInfo given to
 * the constructor supplies an optional existing canvas and both callbacks.
 */
using UnityEngine;
using System;

namespace Bom
{
	// 修行継続確認用ポップアップ.
	public class PracticeContinuePopupSequence : BomSequenceBase
	{
		// 組み込まれないと「強ロック」以外でこのポップアップを開くことが可能になってしまう.
		private static readonly BomUIController.Lock[] lockExcludes =
		{
			BomUIController.Lock.Fade,
			BomUIController.Lock.Blind,
		};

		private BomUIController m_uiController;
		private ServerData m_serverData;
		private ParamsInfo m_paramsInfo;

		private LORBERIA.UICanvas m_popupUI;
		private LORBERIA.UIComponent m_buttonCancel;
		private LORBERIA.UIComponent m_buttonAd;

		// =========================================================================================

		public class ParamsInfo
		{
			// NULL の場合は BootScene, Init から開く.
			public LORBERIA.UICanvas popupUI;
			public Action continueCallback;
			public Action cancelCallback;
		};

		// =========================================================================================

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public PracticeContinuePopupSequence() : base()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ</param>
		public PracticeContinuePopupSequence(ParamsInfo tParam) : base(tParam)
		{
		}

		/// <summary>
		/// シーケンスの初期化
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス</param>
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			this.m_uiController = BomGameEngine.GetInstance().GetUIController();
			this.m_serverData = BomGameEngine.GetCommonWork().ServerData;
			// A missing or wrongly typed parameter becomes an empty ParamsInfo. The callback null
			// checks then just skip, and a new canvas is instantiated.
			this.m_paramsInfo = this.GetParam() as ParamsInfo ?? new ParamsInfo();

			// UIロックされているときに生成されたとき.
			if(this.m_uiController.IsLocked(BomUIController.Lock.Fade) || this.m_uiController.IsLocked(BomUIController.Lock.Blind))
			{
				// 消えたことにする.
				EndSequenceWithClose();
				// Returning here leaves m_popupUI and both buttons null. Of the three exits,
				// EndSequenceWithClose is the one that never touches the canvas, which is why it
				// is used here.
				return;
			}

			// ポップアップシーンを生成.
			this.m_popupUI = this.m_paramsInfo.popupUI ?? this.InstantiateSceneUI("UI.PracticeContinuePopup");
			this.m_buttonCancel = this.m_popupUI.GetUIComponent("button.Cancel");
			this.m_buttonAd = this.m_popupUI.GetUIComponent("button.Practice.Video");

			// 表示イベント追加.
			this.m_buttonCancel.AddDecideEventListener(this.OnButtonCancel);
			this.m_buttonAd.AddDecideEventListener(this.OnButtonAd);

			// ポップアップをインタラクティブにする.
			this.m_popupUI.SetInteractableControl(true);

			//----------------

			// UI反映.
			this.OnUpdateSceneUI();
		}

		/// <summary>
		/// The continue flag and the elapsed-time reset are set before the disappear animation
		/// starts, so both are in place by the time continueCallback runs.
		/// </summary>
		private void EndSequenceWithContinue()
		{
			BomGameEngine.GetCommonWork().PlayData.isContinue = true;  // フラグ設定.

			// ゲームシーンで最初に一回だけ秒数計算が行われるように、初期化の値を -1 にしておく.
			BomGameEngine.GetInstance().GetUIController().UpdateBattleElapsedTime(-1);

			// 消えたら終了.
			this.m_popupUI.Disappear(() => {
				// UI1を終了.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// (遷移元側の) 終了コールバック呼び出し.
				if(this.m_paramsInfo.continueCallback != null)
				{
					this.m_paramsInfo.continueCallback();
				}
			});
		}

		private void EndSequenceWithCancel()
		{
			// 消えたら終了.
			this.m_popupUI.Disappear(() => {
				// UI1を終了.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// (遷移元側の) 終了コールバック呼び出し.
				if(this.m_paramsInfo.cancelCallback != null)
				{
					this.m_paramsInfo.cancelCallback();
				}
			});
		}

		/// <summary>
		/// Ends without a disappear animation because it can run before any canvas exists. The
		/// caller still receives cancelCallback, just as on a normal cancel.
		/// </summary>
		private void EndSequenceWithClose()
		{
			// UI1を終了.
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

			// (遷移元側の) 終了コールバック呼び出し.
			if(this.m_paramsInfo.cancelCallback != null)
			{
				this.m_paramsInfo.cancelCallback();
			}
		}

		/// <summary>
		/// スポンサー広告ボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonAd(LORBERIA.UIEventData data)
		{
			// On failure the error popup opens and this popup stays open, so the player can try
			// the video again or cancel. Only a successful view leads to EndSequenceWithContinue.
			BomGameEngine.GetInstance().GetAdManager().PlayVideo(BomType.AD_LOCATION.AdShugyoContinue, (bool success) => {
				if(!success)
				{
					// 視聴できませんでした.
					PopupSequence.OpenErrorPopup("lang:VideoAds.text.failed", null);
					return;
				}

				// 修行続行.
				EndSequenceWithContinue();
			});
		}

		/// <summary>
		/// 入力処理時のコールバック.
		/// </summary>
		public override void OnEscape()
		{
			// UIロック検査 (マルチ操作防止).
			if(!this.m_uiController.IsLockedExcludes(lockExcludes))
			{
				EndSequenceWithCancel();
			}
		}

		/// <summary>
		/// ボタンを押したとき.
		/// </summary>
		/// <param name="data">イベントデータ</param>
		private void OnButtonCancel(LORBERIA.UIEventData data)
		{
			// Routing through OnEscape makes the cancel button pass the same lock check as the
			// escape input.
			OnEscape();
		}
	}
}
