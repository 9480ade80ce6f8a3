/*
 * Shows the ranking reward table for either the current or the previous ranking period.
 * OnInitialize builds the canvas in its disappeared state and requests the reward list. When the
 * list arrives, AddItems creates one row per rank band, and only then does the popup appear. OK or
 * escape plays the disappear animation before calling okCallback. A failed request or an empty
 * reward list ends the sequence without the popup ever appearing. okCallback is still called in
 * both cases, after an OK popup in the empty case.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bom
{
	// ランキング報酬ポップアップ.
	public class RankingRewardPopupSequence : BomSequenceBase
	{
		private BomUIController m_uiController;
		private ParamsInfo m_paramsInfo;

		private LORBERIA.UICanvas m_popupUI;
		private LORBERIA.UIComponent m_imageInfCharenge;
		private LORBERIA.UIComponent m_imageInfBP;
		private LORBERIA.UIComponent m_content;
		private LORBERIA.UIComponent m_buttonOk;
		
		private RankingRewardList m_list;

		public class ParamsInfo
		{
			// NULL の場合は BootScene, Init から開く.
			public LORBERIA.UICanvas popupUI;
			public bool isBefore;  // 『前回の結果』かどうか.
			public Action okCallback;
		};

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public RankingRewardPopupSequence() : base()
		{
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tParam">パラメータ</param>
		public RankingRewardPopupSequence(ParamsInfo tParam) : base(tParam)
		{
		}

		/// <summary>
		/// ポップアップシーケンスのスタート.
		/// </summary>
		/// <param name="isBefore">true: 前回の結果で開く, false: 今回の結果で開く</param>
		/// <param name="okCallback">OK押下後のコールバック</param>
		public static void StartSequence(bool isBefore = false, Action okCallback = null)
		{
			RankingRewardPopupSequence.ParamsInfo paramsInfo = new ParamsInfo()
			{
				isBefore = isBefore,
				okCallback = okCallback,
			};

			BomGameEngine.GetInstance().GetSequenceManager().Add(new RankingRewardPopupSequence(paramsInfo));
		}

		/// <summary>
		/// シーケンスの初期化
		/// </summary>
		/// <param name="tPreSeq">前のシーケンス</param>
		public override void OnInitialize(LORBERIA.Sequence tPreSeq)
		{
			this.m_uiController = BomGameEngine.GetInstance().GetUIController();
			// An empty ParamsInfo means isBefore is false, so the current period is shown, and
			// there is no callback.
			this.m_paramsInfo = this.GetParam() as ParamsInfo ?? new ParamsInfo();

			//----------------

			// ポップアップシーンを生成.
			String uiName = "UI.RankingReward";
			this.m_popupUI = this.m_paramsInfo.popupUI ?? this.InstantiateSceneUI(uiName);

			this.m_imageInfCharenge = this.m_popupUI.GetUIComponent("Image.Inf.Charenge");
			this.m_imageInfBP = this.m_popupUI.GetUIComponent("Image.Inf.BP");
			this.m_content = this.m_popupUI.GetUIComponent("Content");
			this.m_buttonOk = this.m_popupUI.GetUIComponent("button.Ok");

			// 表示イベント追加.
			this.m_buttonOk.AddDecideEventListener(this.OnButtonOk);

			// 初期化.
			this.m_popupUI.Disappeared();
			this.m_imageInfCharenge.SetVisibility(false);
			this.m_imageInfBP.SetVisibility(false);

			//----------------

			this.RequestRankingRewardList();
			
			//----------------

			// UI反映.
			this.OnUpdateSceneUI();
		}

		/// <summary>
		/// シーン描画前に呼び出される更新処理.
		/// </summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			this.m_popupUI.UpdateUI();
		}

		/// <summary>
		/// Returns false when the chosen period has no reward list or an empty one, leaving the
		/// content untouched. Otherwise it removes all existing rows and builds new ones.
		/// </summary>
		private bool AddItems(RankingRewardList list, bool isBefore = false)
		{
			int rank = 0;
			List<RankingRewardData> rewards = null;

			if(isBefore)
			{
				rank = list.beforeRank;
				rewards = list.beforeRewards;
			}
			else
			{
				rank = list.currentRank;
				rewards = list.currentRewards;
			}

			//----------------

			// 報酬がない.
			if(rewards == null || rewards.Count <= 0)
			{
				return false;
			}

			//----------------

			// 報酬.
			m_content.RemoveChildren();
			foreach (RankingRewardData rewrad in rewards)
			{
				LORBERIA.UIComponent item = this.InstantiateComponentUI("UI.RankingRewordItem.01", this.m_content);
				LORBERIA.UIComponent textRank = item.GetUIComponent("text.Rank");
				LORBERIA.UIComponent imageYou = item.GetUIComponent("image.You");
				LORBERIA.UIComponentList itemReards = item.GetUIComponentList("object.Reward");
				LORBERIA.UIComponentList imageAmmo = item.GetUIComponentList("image.Item");
				LORBERIA.UIComponentList textAmount = item.GetUIComponentList("text.Amount");

				// Marks the band holding the player's rank, with both bounds inclusive: rank 15 in
				// a band of 11 to 20 shows the marker, rank 21 does not.
				imageYou.SetVisibility(rewrad.rankFrom <= rank && rank <= rewrad.rankTo);
				textRank.SetFormatValue(rewrad.rankFrom, rewrad.rankTo);

				// Slots beyond the band's reward count are hidden: with three slots and two
				// rewards, slots 0 and 1 show and slot 2 is hidden. The image and amount lists are
				// indexed with the same i as the slot list.
				for(int i = 0; i < itemReards.Count; i++)
				{
					bool itemVisible = (i < rewrad.rewards.Count);

					itemReards[i].SetVisibility(itemVisible);

					if(itemVisible)
					{
						int itemId = rewrad.rewards[i].itemId;
						int amount = rewrad.rewards[i].quantity;

						imageAmmo[i].SetImage(GetUtility.GetItemImage((BomType.GIFT.ItemID)itemId));
						textAmount[i].SetFormatValue(amount);
					}
				}
			}

			return true;
		}

		private void EndSequence()
		{
			// ポップアップシーンを終了.
			this.m_popupUI.Disappear(() => {
				// UIを終了.
				BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

				// OK時のコールバック.
				if(this.m_paramsInfo.okCallback != null)
				{
					this.m_paramsInfo.okCallback();
				}
			});
		}

		/// <summary>
		/// Skips the disappear animation because the popup has not appeared on the paths that call
		/// this.
		/// </summary>
		private void EndSequenceWithRequestError()
		{
			// UIを終了.
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);

			// OK時のコールバック.
			if(this.m_paramsInfo.okCallback != null)
			{
				this.m_paramsInfo.okCallback();
			}
		}

		/// <summary>
		/// 入力処理時のコールバック.
		/// </summary>
		public override void OnEscape()
		{
			// UIロック検査 (マルチ操作防止).
			if(!this.m_uiController.IsLockedAll())
			{
				EndSequence();
			}
		}

		private void OnButtonOk(LORBERIA.UIEventData data)
		{
			// 入力イベントと同じ.
			OnEscape();
		}
		
		/// <summary>
		/// ランキング報酬のリクエストを送信.
		/// </summary>
		private void RequestRankingRewardList()
		{
			BomGameEngine.GetInstance().GetWebApiController().RequestGetRankingRewardList(this.OnRequestRankingRewardListEnd);
		}

		/// <summary>
		/// ランキング報酬のリクエスト終了時のコールバック.
		/// </summary>
		/// <param name="data">取得したデータ</param>
		private void OnRequestRankingRewardListEnd(RankingRewardList data)
		{
			// 取得失敗.
			if(data == null)
			{
				EndSequenceWithRequestError();
				return;
			}

			//----------------

			// リストを作成.
			this.m_list = data;
			// When AddItems returns false the popup stays hidden, and the OK popup's callback ends
			// the sequence.
			if(!this.AddItems(this.m_list, this.m_paramsInfo.isBefore))
			{
				// 報酬がありません.
				PopupSequence.OpenOkPopup("lang:rankingRewards.noRewards",
					null,
					() => {
						// 終了.
						this.EndSequenceWithRequestError();
					});
					return;
			}

			//----------------

			// ポップアップの表示開始.
			this.m_popupUI.Appear();
		}
	}
}
