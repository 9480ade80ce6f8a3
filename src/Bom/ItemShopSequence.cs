/*
 * Runs the item shop over the previous screen. StartSequence adds it with a callback. OnInitialize
 * suspends the last sequence and binds each shop button to its item, and each purchase goes
 * through the UI controller's BuyShopItem. Leaving resumes the previous sequence and reports
 * whether anything was bought.
 */
using System;
using LORBERIA;

namespace Bom
{
	/// <summary>
	/// アイテムショップ画面のシーケンス (ダイヤでアイテムやチケットを買う)
	/// </summary>
	public class ItemShopSequence : BomSequenceBase
	{
		/// <summary>
		/// アイテムショップ画面のパラメータ情報
		/// </summary>
		public class ParamsInfo
		{
			/// <summary>
			/// 戻るときのコールバック (何か買ったか)
			/// </summary>
			public Action<bool> callback;
		}

		/// <summary>
		/// 売り場のボタン名とアイテム
		/// </summary>
		private static readonly string[] BUTTON_NAMES = new string[]
		{
			"button.Glasses",
			"button.Barrier",
			"button.Slot",
			"button.OnlineTicket",
			"button.FriendTicket",
		};
		/// <summary>
		/// Matches BUTTON_NAMES by index, so both arrays must keep the same length and order.
		/// </summary>
		private static readonly BomType.GIFT.ItemID[] ITEM_IDS = new BomType.GIFT.ItemID[]
		{
			BomType.GIFT.ItemID.GLASSED,
			BomType.GIFT.ItemID.BARRIER,
			BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET,
			BomType.GIFT.ItemID.ONLINE_BATTLE_TICKET,
			BomType.GIFT.ItemID.FRIEND_BUTTLE_TICKET,
		};

		private ParamsInfo m_paramsInfo;
		private BomUIController m_uiController;

		/// <summary>
		/// ショップ画面
		/// </summary>
		private UICanvas m_shopUI;

		/// <summary>
		/// 戻るボタン
		/// </summary>
		private UIComponent m_buttonBack;

		/// <summary>
		/// 何か買ったか
		/// </summary>
		private bool m_isBought;

		public ItemShopSequence() : base(null)
		{
		}

		public ItemShopSequence(object tParam) : base(tParam)
		{
		}

		/// <summary>
		/// アイテムショップを開く
		/// </summary>
		public static void StartSequence(Action<bool> callback)
		{
			ParamsInfo paramsInfo = new ParamsInfo();
			paramsInfo.callback = callback;
			BomGameEngine.GetInstance().GetSequenceManager().Add(new ItemShopSequence(paramsInfo));
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		public override void OnInitialize(Sequence tPreSeq)
		{
			m_uiController = BomGameEngine.GetInstance().GetUIController();
			// Without a ParamsInfo the callback is null, and leaving reports nothing.
			m_paramsInfo = GetParam() as ParamsInfo ?? new ParamsInfo();

			base.OnInitialize(tPreSeq);

			// 最上位のシーケンスを中断し、下のシーケンスに入る
			InterruptLastSequence();

			m_shopUI = InstantiateSceneUI("UI.ItemShop");
			m_buttonBack = m_shopUI.GetUIComponent("button.Back");
			m_buttonBack.AddDecideEventListener(OnButtonBack);

			for (int i = 0; i < BUTTON_NAMES.Length; i++)
			{
				UIComponent button = m_shopUI.GetUIComponent(BUTTON_NAMES[i]);
				// A button missing from the prefab is skipped, and its item is simply not offered.
				if (button != null)
				{
					// Copying into a loop-local gives each listener its own item. Reading
					// ITEM_IDS[i] inside the lambda would see the final value of i.
					BomType.GIFT.ItemID itemId = ITEM_IDS[i];
					button.AddDecideEventListener((data) => OnButtonBuy(itemId));
				}
			}

			OnUpdateSceneUI();

			StartScene();
		}

		/// <summary>
		/// シーンのUI情報を更新する
		/// </summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			m_shopUI.UpdateUI();
		}

		public override void OnEscape()
		{
			if (m_uiController.IsLockedAll())
			{
				return;
			}

			GotoLastSequence();
		}

		/// <summary>
		/// 前のシーケンスに戻る
		/// </summary>
		private void GotoLastSequence()
		{
			// The callback is handed to ResumeLastSequence and receives the accumulated
			// m_isBought.
			ResumeLastSequence(() => {
				if (m_paramsInfo.callback != null) {
					m_paramsInfo.callback(m_isBought);
				}
			});
		}

		private void OnButtonBack(UIEventData data)
		{
			OnEscape();
		}

		/// <summary>
		/// アイテムを買う
		/// </summary>
		private void OnButtonBuy(BomType.GIFT.ItemID itemId)
		{
			m_uiController.BuyShopItem(itemId, (isBought) => {
				// OR keeps the flag true once any purchase succeeded, so a later purchase that
				// fails does not reset it.
				m_isBought |= isBought;
				OnUpdateSceneUI();
			}, m_shopUI);
		}
	}
}
