using System;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using Jp.Garvetra.Unity;

namespace Bom
{
    /// <summary>
    /// Wraps the nested "UI.VideoAds" canvas as a rewarded-video button with two panels. The
    /// "before" panel offers the ad and the "after" panel shows the reward. Instances come only
    /// from Create, because the constructor is private. Call SetAdLocation before relying on item
    /// or visibility state.
    /// </summary>
    public class VideoADsButton
    {
        /// <summary>
        /// Sequence whose item UI is saved before a video plays and restored after a reward, and
        /// whose scene UI is refreshed when the video finishes.
        /// </summary>
        private BomSequenceBase m_sequence;
        private BomType.AD_LOCATION m_adLocation;
        private UICanvas m_parent;
        private UICanvas m_videoAds;
        private System.Action m_onADPlayed;
        /// <summary>
        /// Set once a reward is held, either from a played video or from a save flag found in
        /// UpdateGiftType. While it is set, the "after" panel wins and SetAdLocation and clicks are
        /// ignored.
        /// </summary>
        private bool m_isOpen;
        /// <summary>
        /// Ad manager's answer for the current location. It only matters while m_isOpen is false.
        /// </summary>
        private bool m_isVisibility;
        /// <summary>
        /// Item shown on the offer panel, taken from the server ad settings for m_adLocation.
        /// </summary>
        private BomType.GIFT.ItemID m_beforeItemID;
        /// <summary>
        /// Item shown on the reward panel. It comes from the reward callback or from the save-flag
        /// mapping in UpdateGiftType.
        /// </summary>
        private BomType.GIFT.ItemID m_afterItemID;
        private UIComponent m_button;
        private UIComponent m_before;
        private UIComponent m_imageBeforeItem;
        private UIComponent m_imageBeforePresent;
		private UIComponent m_imageBeforePresentG;
        private UIComponent m_after;
        private UIComponent m_imageAfterItem;
        private UIComponent m_textAfterItem;
        private UIComponent m_imageAfterPresent;
		private UIComponent m_imageAfterPresentG;

        /// <summary>
        /// Child components are looked up only when the nested canvas exists. If it is missing,
        /// every component field stays null and only the null-guarded methods are usable.
        /// </summary>
        private VideoADsButton(BomSequenceBase sequence, UICanvas parent, UICanvas videoAds, System.Action onADPlayed)
        {
            m_sequence = sequence;
            m_parent = parent;
            m_videoAds = videoAds;
            m_onADPlayed = onADPlayed;

            if (m_videoAds != null)
            {
                m_button = m_videoAds.GetUIComponent("button");
                m_before = m_videoAds.GetUIComponent("before");
                m_imageBeforeItem = m_videoAds.GetUIComponent("image.before.Item");
                m_imageBeforePresent = m_videoAds.GetUIComponent("image.before.Present");
				m_imageBeforePresentG = m_videoAds.GetUIComponent("image.before.Present.Gold");
                m_after = m_videoAds.GetUIComponent("after");
                m_imageAfterItem = m_videoAds.GetUIComponent("image.after.Item");
                m_textAfterItem = m_videoAds.GetUIComponent("text.after.Item");
                m_imageAfterPresent = m_videoAds.GetUIComponent("image.after.Present");
				m_imageAfterPresentG = m_videoAds.GetUIComponent("image.after.Present.Gold");

                // Both panels start hidden; InitVisibility later decides which one to show.
                m_before.SetVisibility(false);
                m_after.SetVisibility(false);

				// Starts with the normal present images rather than the gold ones.
				SetGoldBox(false);

                // Clicks on "button" go to OnButton, which handles the offline check and the open
                // state.
                m_button.AddDecideClickEventListener(OnButton);
            }
        }

        /// <summary>
        /// Looks up the nested canvas, puts it in front of the caller's canvas and calls
        /// SetClearDecide(false). A wrapper is returned even when the canvas is absent, and
        /// IsVisibility then reports false.
        /// </summary>
        public static VideoADsButton Create(BomSequenceBase sequence, UICanvas uiCanvas, System.Action onADPlayed)
        {
			UICanvas videoAds = uiCanvas.GetNestedPrefabUICanvas("UI.VideoAds");

            if (videoAds != null)
            {
                videoAds.FrontOf(uiCanvas, 5);
				videoAds.SetClearDecide(false);
            }

            return new VideoADsButton(sequence, uiCanvas, videoAds, onADPlayed);
        }

        /// <summary>
        /// Once a reward is held, the location is frozen so the reward panel keeps its item. A
        /// change of location replays the canvas by calling Disappeared then Appear, then item and
        /// visibility are reloaded.
        /// </summary>
        public void SetAdLocation(BomType.AD_LOCATION adLocation)
        {
            if (IsOpen)
                return;

            // On the first call m_adLocation still holds the enum's default value, so any other
            // location triggers the replay.
            if (m_adLocation != adLocation && m_videoAds != null)
            {
                m_videoAds.Disappeared();
                m_videoAds.Appear();
            }

            m_adLocation = adLocation;

            // InitItem must run before InitVisibility. It can set IsOpen from save flags, and
            // UpdateVisibility lets IsOpen override m_isVisibility.
            InitItem();
            InitVisibility();
        }

		/// <summary>
		/// Shows one of each pair of present images. True shows the gold variants on both panels,
		/// and false shows the plain ones.
		/// </summary>
		public void SetGoldBox(bool flag)
		{
			m_imageBeforePresent.SetVisibility(!flag);
			m_imageAfterPresent.SetVisibility(!flag);
			m_imageBeforePresentG.SetVisibility(flag);
			m_imageAfterPresentG.SetVisibility(flag);
		}

        /// <summary>
        /// A missing canvas gives false. An open button gives true whatever the ad manager said.
        /// Otherwise the cached ad manager answer is returned.
        /// </summary>
        public bool IsVisibility()
        {
            if (m_videoAds == null)
                return false;

            if (IsOpen)
                return true;

            return m_isVisibility;
        }

        public bool IsOpen
        {
            get
            {
                return m_isOpen;
            }
            // Every assignment refreshes the panels at once, so changes made through this property
            // need no separate UpdateVisibility call.
            protected set
            {
                m_isOpen = value;
                UpdateVisibility();
            }
        }

        private void InitItem()
        {
            // The server settings are keyed by the location's enum name, for example
            // "AdSingleHeart". The numeric itemId is cast straight to ItemID.
            AdDisplayData adLocationSettings = BomGameEngine.GetCommonWork().ServerData.serverAdData.adDisplaySettings[m_adLocation.ToString()];

            m_beforeItemID = (BomType.GIFT.ItemID)adLocationSettings.itemId;

            UpdateGiftType();
        }

        private void InitVisibility()
        {
            m_isVisibility = BomGameEngine.GetInstance().GetAdManager().IsShowADVideoButton(m_adLocation);
            UpdateVisibility();
        }

        /// <summary>
        /// Sets the offer image first. A matching save flag can then open the button with a fixed
        /// reward, and the reward image and text are set from whatever m_afterItemID holds. Nothing
        /// is touched when the canvas is missing.
        /// </summary>
        private void UpdateGiftType()
        {
            if (m_videoAds != null)
            {
                SaveData saveData = BomGameEngine.GetCommonWork().SaveData;

                GiftAssetData.ItemData itemDataBefore = GiftAssetData.GetAsset(m_beforeItemID);
                if (itemDataBefore != null)
                    m_imageBeforeItem.SetImage(itemDataBefore.itemImage);

                if (m_beforeItemID == BomType.GIFT.ItemID.FIRE_RADAR)
                {
                    if (saveData.enableFireRadar == true)
                    {
                        IsOpen = true;
                        m_afterItemID = BomType.GIFT.ItemID.FIRE_RADAR;
                    }
                }


                // The flags are checked in priority order: barrier search, then item search, then
                // slot. With enableBarrierSearch and enableSlotOn both true, the reward is
                // BARRIER.
                if (m_beforeItemID == BomType.GIFT.ItemID.RANDOM_SHOT_ITEM)
                {
                    if (saveData.enableBarrierSearch == true)
                    {
                        IsOpen = true;
                        m_afterItemID = BomType.GIFT.ItemID.BARRIER;
                    }
                    else if (saveData.enableItemSearch)
                    {
                        IsOpen = true;
                        m_afterItemID = BomType.GIFT.ItemID.GLASSED;
                    }
                    else if (saveData.enableSlotOn == true)
                    {
                        IsOpen = true;
                        m_afterItemID = BomType.GIFT.ItemID.SPECIAL_SLOT_TICKET;
                    }
                }

                // If no asset exists for m_afterItemID, for example NONE, the reward image and
                // text keep their previous content.
                GiftAssetData.ItemData itemDataAfter = GiftAssetData.GetAsset(m_afterItemID);
                if (itemDataAfter != null)
                {
                    m_imageAfterItem.SetImage(itemDataAfter.itemImage);
                    m_textAfterItem.SetText(itemDataAfter.itemGet);
                }
            }
        }

        /// <summary>
        /// Hides both panels, then shows at most one, and the open state takes precedence. Open
        /// gives "after", offered gives "before", and neither leaves both hidden.
        /// </summary>
        private void UpdateVisibility()
        {
            if (m_videoAds != null)
            {
                m_before.SetVisibility(false);
                m_after.SetVisibility(false);

                if (m_isOpen)
                    m_after.SetVisibility(true);
                else if (m_isVisibility)
                    m_before.SetVisibility(true);
            }
        }

        private void OnButton(UIEventData data)
        {
            if (IsOpen == false)
            {
                // With no network the video is not requested. An OK popup is shown and placed five
                // steps in front of the parent canvas.
                if (NativeUtils.GetInternetReachability() == NetworkReachability.NotReachable)
                {
                    PopupSequence.OpenOkPopup("lang:text.network.error", null, null, (x) =>
                        {
                            x.FrontOf(m_parent, 5);
                        }, null);
                }
                else
                {
                    OnButtonVideoAds();
                }
            }
        }

        /// <summary>
        /// Checks location-specific preconditions, saves the item UI and asks the ad manager to
        /// play a reward video. The callback receives the rewarded item, or NONE when nothing was
        /// granted.
        /// </summary>
        private void OnButtonVideoAds()
        {
			switch (m_adLocation)
			{
			case BomType.AD_LOCATION.AdSingleHeart:
				// When hearts are already at maximum, a heart video would grant nothing, so a
				// message is shown and no video plays.
				if (BomUIComponent.IsMaxHeart() == true)
				{
					PopupSequence.OpenOkPopup("lang:MaxHeartPopup.Text.Message");
					return;
				}
				break;
			case BomType.AD_LOCATION.AdSingleStart:
			case BomType.AD_LOCATION.AdSingleItem:
			case BomType.AD_LOCATION.AdSingleResult:
			case BomType.AD_LOCATION.AdOnlineStart:
			case BomType.AD_LOCATION.AdOnlineItem:
			case BomType.AD_LOCATION.AdFriendsStart:
				break;
			}
            // Paired with SetItemUIBySave in the callback, which runs only when an item was
            // granted.
            m_sequence.SaveItemUI();

            BomGameEngine.GetInstance().GetAdManager().PlayRewardVideo(m_adLocation, (item) =>
            {
                m_afterItemID = item;

                // NONE leaves the button closed, so no save is written and the item UI is not
                // restored.
                if (m_afterItemID != BomType.GIFT.ItemID.NONE)
                {
                    IsOpen = true;

                    m_sequence.SetItemUIBySave();

                    // この時点でデータを保存しておく
                    SaveData saveData = BomGameEngine.GetCommonWork().SaveData;

                    // Written and saved inside the callback so the reward flag is stored even if
                    // the scene changes right after.
                    saveData.gotReward = true;
                    saveData.Save();
                }

                // Runs whether or not an item was granted, so the scene UI refresh and the
                // caller's callback always follow a finished video.
                UpdateGiftType();

                // 背景等のＵＩものを更新しておく
                m_sequence.OnUpdateSceneUI();

                // コールバックコール
                if (m_onADPlayed != null)
                {
                    m_onADPlayed();
                }
            }); 
        }
    }

	/// <summary>
	/// AIクラス
	/// </summary>
	/// <title>AIクラス</title>
	/// <description>
	/// -----------------------------------------------
	/// <para>                                           </para>
	/// <para>コンピュータもプレイヤーと同様の操作を求められます。</para>
	/// <para>プレイヤーとの攻防を成立させるために、</para>
	/// <para>動作アルゴリズムを考えましょう。</para>
	/// <para>                                           </para>
	/// <para>ex)【操作指示】敵を見つけて爆弾回避しつつ攻撃</para>
	/// </description>
	/// -----------------------------------------------
	public class Ai : ObjectBase
	{
		/// <summary>
		/// AIのプレイヤー側の性格の値が上がるほどプレイヤー側の性格に反する行動率を上げる。
		/// </summary>
		[System.Serializable]
		public class Personality
		{
			/// <summary>
			/// プレイヤーの特別な行動に対する行動率
			/// </summary>
			public int specialLevel = 0;
			/// <summary>
			/// アイテムを多く取る事に対する行動率
			/// </summary>
			public int defenceLevel = 100;
			/// <summary>
			/// プレイヤー側の性格の攻撃することに対する行動率
			/// </summary>
			public int attackLevel = 100;
			/// <summary>
			/// プレイヤー側の性格のアイテムを多く取る事に対する行動率
			/// </summary>
			public int itemLevel = 100;
			/// <summary>
			/// プレイヤー側の性格の複数人に囲まれる事に対する行動率
			/// </summary>
			public int containingLevel = 100;
			/// <summary>
			/// プレイヤー側の性格の生き残る事に対する行動率
			/// </summary>
			public int escapeLevel = 100;
		}

		/// <summary>
		/// アイテムの優先順位を司る。
		/// <para>＊プレイヤーに攻撃をしない代わりにアイテムを絶対に取るための重要設定＊</para>
		/// </summary>
		[System.Serializable]
		public class ItemPriority
		{
			/// <summary>
			/// Item type this entry applies to. GetItemPriority takes the first entry with a
			/// matching type.
			/// </summary>
			public BomType.ITEM_TYPE item; 
			public int priority; // 1~100 の間で優先順位を決める。＊最優先＊
		}

		/// <summary>
		/// AI動作で全体枠に影響するステータス
		/// </summary>
		[System.Serializable]
		public class AiStatus
		{
			/// <summary>
			/// ---------------------------------------------
			/// <para>                                                </para>
			/// <para>賢さ値。アルゴリズム上の動きを賢くする値 </para>
			/// <para>                                                </para>
			/// <para>さっきの行動など、記録を残してその上で考えた場合。</para>
			/// <para>常に取っていたアイテムが長く使われていないなど。</para>
			/// <para>                                                </para>
			/// <para>見つられたかなど、行動が露見した場合も考慮。</para>
			/// ---------------------------------------------
			/// </summary>
			public int intelligence = 50; 
			/// <summary>
			/// 攻撃性。爆弾でプレイヤーを攻撃することを行ったり来たりする値 
			/// <para> ＊bombClipに影響します＊</para>
			/// </summary>
			public int agressive = 50; 
			/// <summary>
			/// 可視範囲。この値を下げるほどプレイヤー発見が困難になるが本当に少なくすると致命的。
			/// </summary>
			public int visibility = 5; 
			/// <summary>
			/// AIごとの性格
			/// </summary>
			public Personality personality = new Ai.Personality(); // 性格
			/// <summary>
			/// アイテムの優先順位。必ずこの優先順位に沿ってアイテムを取りに動きます。
			/// </summary>
			public Ai.ItemPriority[] itemPriority;
			/// <summary>
			/// 特殊行動の行われ具合。
			/// </summary>
			public Ai.SPECIAL_ACTION[] specialAction;


			/// <summary>
			/// Clamps intelligence and agressive into 1..100 and raises visibility to at least 1.
			/// Visibility has no upper bound.
			/// </summary>
			public AiStatus()
			{
				if (intelligence < 1)
				{
					intelligence = 1;
				}
				else if (100 < intelligence)
				{
					intelligence = 100;
				}

				if (agressive < 1)
				{
					agressive = 1;
				}
				else if (100 < agressive)
				{
					agressive = 100;
				}

				if (visibility < 1)
				{
					visibility = 1;
				}
			}
			
			/// <summary>
			/// 優先順位に設定されているアイテム情報
			/// </summary>
			/// <returns>デフォルトは１</returns>
			/// <param name="type">Type.</param>
			public int GetItemPriority(BomType.ITEM_TYPE type)
			{
				// Requires itemPriority to be non-null, since foreach over a null array throws. A
				// type listed twice uses its first entry.
				foreach(Ai.ItemPriority itemPriority in this.itemPriority)
				{
					if (itemPriority.item == type)
					{
						return itemPriority.priority;
					}
				}

				// Unlisted down items and the skull score 0, below the default of 1, so any listed
				// or neutral item ranks above them.
				if ((type == BomType.ITEM_TYPE.SKUL)
					|| (type == BomType.ITEM_TYPE.BOM_DOWN)
					|| (type == BomType.ITEM_TYPE.FIRE_DOWN)
					|| (type == BomType.ITEM_TYPE.SPEED_DOWN))
				{
					return 0;
				}

				return 1;
			}
		}

		/// <summary>
		/// 設定された経過時間ごとのＡＩ情報
		/// </summary>
		[System.Serializable]
		public class AiStatusInfo
		{
			/// <summary>
			/// 経過時間：この時間宣言からゲーム終了までＡＩの動作を変える。
			/// <para>中盤から敵が現れるなどの処理が可能になる。</para>
			/// </summary>
			public float activeTimeRatio; 
			/// <summary>
			/// ＡＩステータス
			/// </summary>
			public Ai.AiStatus activeStatus = new  AiStatus(); 
		}

		/// <summary>
		/// One entry per AI type or level, selected by index in ChangeAiType. Each holds
		/// time-ordered status phases.
		/// </summary>
		[System.Serializable]
		public class AiStatusInfoLevel
		{
            /// <summary>
            /// Holds one null element until Unity serialization fills it.
            /// </summary>
            public AiStatusInfo[] aiStatusList = new AiStatusInfo[1];
		}

		/// <summary>
		/// フレームごとのキャッシュデータ
		/// </summary>
		private class CacheData
		{
			/// <summary>
			/// 現在のステータス
			/// </summary>
			public AiStatus nowStatus;

			/// <summary>
			/// Called every Update, so GetNowBaseAiStatus recomputes the status at most once per
			/// frame and reuses it within the frame.
			/// </summary>
			public void Clear()
			{
				nowStatus = null;
			}
		}

		/// <summary>
		/// 爆弾予測のキャッシュデータ
		/// </summary>
		public struct WarningMapData
		{
			/// <summary>
			/// マップ上のセル情報
			/// </summary>
			public MapCell cell;
			/// <summary>
			/// 爆弾予測レベル(デフォルト０は安全圏)
			/// </summary>
			public int warning;

			public WarningMapData(MapCell c, int w)
			{
				cell = c;
				warning = w;
			}
		}

		/// <summary>
		/// AIの基本ステートデータ
		/// </summary>
		[SerializeField]
		private AiStatusInfoLevel[] m_baseAiStatusLevelList = new AiStatusInfoLevel[1];
		// 現在の行動データ番号
		private int m_nowIndex; 
		// 行動データ（レベル反映後のステータス）
		private AiStatusInfo[] m_baseAiStatusList;
		/// <summary>
		/// Per-frame memo of the current status. It is cleared in Update.
		/// </summary>
		private CacheData m_cacheData = new CacheData();
		/// <summary>
		/// Filled by GetMoveMap and keyed by each cell's hash code. It holds passable cells within
		/// visibility range plus the non-hard obstacles on their borders.
		/// </summary>
		private Dictionary<int, MapCell> m_visibilityMap = new Dictionary<int, MapCell>(100); // 可視範囲：AIが認識したセルの情報
		/// <summary>
		/// Keyed like m_visibilityMap, but only cells under threat have entries. A cell with no
		/// entry is treated as warning 0.
		/// </summary>
		private Dictionary<int, WarningMapData> m_warningMap = new Dictionary<int, WarningMapData>(100); // 爆弾予測：爆弾が起爆した時に影響を受けそうなマスの予想

		/// <summary>
		/// AIが考えられる行動基点
		/// </summary>
		public enum WARNING_LEVEL
		{
			/// <summary>
			/// 問題なし
			/// </summary>
			SAFE = 0, 
			/// <summary>
			/// 問題ない
			/// </summary>
			WARNING = 1, 
			/// <summary>
			/// 不利益な場合に回避を行う
			/// </summary>
			DISADVANTAGE = 20, 
			/// <summary>
			/// ＤＯＷＮアイテム回避
			/// </summary>
			DOWN_ITEM = 30, 
			/// <summary>
			/// スカル回避
			/// </summary>
			SKUL_ITEM = 50, 
			/// <summary>
			/// 死
			/// </summary>
			DETH = 100,

			/// <summary>
			/// 爆弾警戒：爆弾設置時に予測盤面に反映させる
			/// </summary>
			BOMB_BASE = 200,
			/// <summary>
			/// 爆弾予測内にマスを移動できない。
			/// </summary>
			BOMB_MAX = 300,
			/// <summary>
			/// 爆弾中心
			/// </summary>
			BOMB_CORE = 400,

			/// <summary>
			/// 爆弾起爆
			/// </summary>
			EXPLOSION = 1000,
			/// <summary>
			/// 圧迫警戒＝範囲内は移動できないので基本以上に警戒する
			/// </summary>
			PRESSURE = 2000
		};
		/// <summary>
		/// 特別行動
		/// </summary>
		public enum SPECIAL_ACTION
		{
			/// <summary>
			/// 通常行動
			/// </summary>
			NON = 0,
			/// <summary>
			/// ＊ブルブル震えるフラグ＊
			/// </summary>
			WAIT_ACTION_05 = 1,
			/// <summary>
			/// ＊ブルブル震えるフラグ＊
			/// </summary>
			WAIT_ACTION_1 = 2,
			/// <summary>
			/// ＊ブルブル震えるフラグ＊
			/// </summary>
			WAIT_ACTION_2 = 3,
			/// <summary>
			/// ＊ブルブル震えるフラグ＊
			/// </summary>
			WAIT_ACTION_01 = 4,
			/// <summary>
			/// 圧迫時のブルブル震えるフラグ
			/// </summary>
			WAIT_ACTION_3 = 5
		};

		/// <summary>
		/// AIが認識する対象ﾃﾞｰﾀ
		/// </summary>
		protected class SearchTarget
		{
			// 認識した対象
			public GameUnit targetUnit;
			// 対象の位置
			public MapCell.Position target;
			// 移動フィルター情報
			public int moveFilter;
			// 対象までの経路情報
			public MapPath path;
			// 対象中にマスをチェックするか
			public bool targetCheck;

			/// <summary>
			/// Targets a map position with no unit, using the caller's move filter.
			/// </summary>
			public SearchTarget(MapCell.Position targetCell, int filter, bool isTargetCheck)
			{
				targetUnit = null;
				target = targetCell;
				moveFilter = filter;
				path = null;

				targetCheck = isTargetCheck;
			}

			/// <summary>
			/// A null unit yields target minus with moveFilter 0 and targetCheck false. Those
			/// fields are left at their defaults, and isTargetCheck is ignored. Non-characters also
			/// get filter 0.
			/// </summary>
			public SearchTarget(GameUnit unit, bool isTargetCheck = false)
			{
				if (unit == null)
				{
					targetUnit = null;
					target = MapCell.Position.minus;

					return;
				}

				targetUnit = unit;
				target = unit.GetCellPosition();

				if (unit is Character)
				{
					moveFilter = ((Character)unit).GetMoveFilter();
				}
				else
				{
					moveFilter = 0;
				}

				path = null;
				targetCheck = isTargetCheck;
			}
		}

		/// <summary>
		/// Level 0 becomes the default phase list until ChangeAiType or SetLevel picks another.
		/// </summary>
		protected virtual void Awake()
		{
			if (m_baseAiStatusLevelList != null && 0 < m_baseAiStatusLevelList.Length)
			{
				// The array is shared with the serialized level data, not copied, so SetAiState
				// edits that level's configuration.
				m_baseAiStatusList = m_baseAiStatusLevelList[0].aiStatusList;
			}
		}

		protected virtual void Start()
		{
			// The controlled character must sit on the same object. GetOwner, the map updates and
			// the path helpers all use it.
			m_owner = GetComponent<Character>();
		}

		/// <summary>
		/// Overrides that skip base.Update keep returning a stale status from GetNowBaseAiStatus.
		/// </summary>
		protected virtual void Update()
		{
			// キャッシュデータをクリアしておく
			m_cacheData.Clear();
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void ResetAI()
		{
		}

		/// <summary>
		/// ++++++++++++
		/// <para>AIのステータスを指定タイプのものに変更する</para>
		/// ++++++++++++
		/// </summary>
		/// <param name="type">Type.</param>
		public void ChangeAiType(int type)
		{
			if (m_baseAiStatusLevelList == null || (type < 0 || m_baseAiStatusLevelList.Length <= type))
			{
				return;
			}

			AiStatusInfo[] newStatusList = m_baseAiStatusLevelList[type].aiStatusList;

			// This checks the list already held, not newStatusList. It returns early when no list
			// was set up in Awake.
			if (m_baseAiStatusList == null || m_baseAiStatusList.Length <= 0)
			{
				return;
			}

			GameTimer gameTimer = BomGameEngine.GetCommonWork().GameTimer;
			float ratio = gameTimer.GetNowTimeRatio();

			m_baseAiStatusList = newStatusList;
			m_nowIndex = 0;

			// Assumes activeTimeRatio ascends. With ratios [0, 0.3, 0.6] and a ratio of 0.45,
			// index 0 continues because 0.3 ≤ 0.45, and index 1 stops because 0.6 > 0.45, so
			// m_nowIndex is 1. A ratio of 0.7 runs to the last index, 2.
			for (; m_nowIndex < m_baseAiStatusList.Length; ++m_nowIndex)
			{
				int index = (m_nowIndex + 1);
				if (m_baseAiStatusList.Length <= index)
				{
					break;
				}

				AiStatusInfo statusInfo = m_baseAiStatusList[index];

				// 開始時間と比較。
				if (statusInfo.activeTimeRatio <= ratio)
				{
					continue;
				}


				break;
			}
		}

		/// <summary>
		/// -----------------
		/// <para>AI難易度調整</para>
		/// -----------------
		/// </summary>
		/// <param name="level">Level.</param>
		public void SetLevel(int level)
		{
			// The level is used directly as the type index, so an out-of-range level leaves the AI
			// unchanged.
			ChangeAiType(level);
		}

		/// <summary>
		/// 指定番号の行動データを設定する
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="status">Status.</param>
		/// <param name="activeTimeRatio">Active time ratio.</param>
		public void SetAiState(int index, AiStatus status, float activeTimeRatio = 0.0f)
		{
			// Indices outside the current phase list are ignored. The list must exist, which Awake
			// or ChangeAiType arranges.
			if (index < 0 || m_baseAiStatusList.Length <= index)
			{
				// 範囲外
				return;
			}

			AiStatusInfo setInfo = m_baseAiStatusList[index];

			// Writes into the shared AiStatusInfo object, so the change persists for this level's
			// data and not just for this instance.
			setInfo.activeTimeRatio = activeTimeRatio;
			setInfo.activeStatus = status;
		}

		/// <summary>
		/// 渡されたステータスをもとに返却
		/// </summary>
		/// <returns>The now base ai status.</returns>
		public AiStatus GetNowBaseAiStatus()
		{
			// Memoized per frame. If GetNowStatus returns null for an empty list, nothing is
			// cached and each call retries.
			if (m_cacheData.nowStatus != null)
			{
				return m_cacheData.nowStatus;
			}

			// まだ情報がなかったら更新
			m_cacheData.nowStatus = GetNowStatus();

			return m_cacheData.nowStatus;
		}
		
		/// <summary>
		/// Warnings the specified cellPos and warningLevel.
		/// </summary>
		/// <returns><c>true</c>, if cell is warning, <c>false</c> otherwise.</returns>
		/// <param name="cellPos">Cell position.</param>
		/// <param name="warningLevel">Warning level.</param>
		public bool IsWarning(MapCell.Position cellPos, int warningLevel)
		{
			// Levels of 0 or below never warn. Cells outside the map or absent from the warning
			// map count as safe. Otherwise the stored warning must reach the level: a bomb arm
			// cell at 298 against DETH (100) returns true.
			if (warningLevel <= 0)
				return false;

			Map map = BomGameEngine.GetCommonWork().Map;
			MapCell targetCell = map.GetCell(cellPos);
			if (targetCell == null)
			{
				return false;
			}

			Dictionary<int, Ai.WarningMapData> warningMap = GetWarningMap();
			Ai.WarningMapData warningMapData;
			bool isEx = warningMap.TryGetValue(targetCell.GetHashCode(), out warningMapData);

			if (!isEx)
			{
				return false;
			}

			return(warningLevel <= warningMapData.warning);
		}

		/// <summary>
		/// Warnings the specified dir and warningLevel.
		/// </summary>
		/// <returns><c>true</c> if this instance is warning now the specified warningLevel dir; otherwise, <c>false</c>.</returns>
		/// <param name="dir">Dir.</param>
		/// <param name="warningLevel">Warning level.</param>
		public bool IsWarning(MapCell.Position cellPos) { return IsWarning(cellPos, (int)WARNING_LEVEL.WARNING); }
		/// <summary>
		/// Checks the cell one step in dir from the owner's current cell.
		/// </summary>
		public bool IsWarningNow(int warningLevel, Vector3 dir)
		{
			MapCell.Position nowPosition = m_owner.GetCellPosition();

			return IsWarning(nowPosition + dir, warningLevel);
		}

		/// <summary>
		/// 可視範囲内で警戒レベル未満の、方向ごとに最も近いセルのうち最も近いセルを返す。
		/// </summary>
		/// <returns></returns>
		/// <param name="warningFilterList"></param>
		/// <param name="warningLevel"></param>
		public MapCell GetSafetyCell(MapCell.Position[] warningFilterList = null, int warningLevel = (int)WARNING_LEVEL.WARNING)
		{
			// Holds the nearest candidate per direction bucket from GetDirType, so that type must
			// map into 0..4.
			MapCell[] nearList = new MapCell[5];
			int[] lengthList = new int[5];

			MapCell.Position myCellPos = m_owner.GetCellPosition();

			foreach (MapCell cell in m_visibilityMap.Values)
			{
				// Impassable cells can still be in the visibility map as border obstacles, so they
				// are dropped here.
				if (!cell.IsMoveStatus(m_owner.GetMoveFilter()))
				{
					continue;
				}

				Ai.WarningMapData warningData;
				bool isEx = m_warningMap.TryGetValue(cell.GetHashCode(), out warningData);

				// 警戒レベル以上のセルは除外する
				if ((isEx) && (warningLevel <= warningData.warning))
				{
					continue;
				}

				// セルの位置が上書きしている判定に当てはまる場合だけ判定を調整する
				if (IsUtility.ContainsArray(warningFilterList, cell.GetPosition()))
				{
					// The threshold is 200 + 100 × 0.3 = 230. A filtered cell at 230 or above,
					// such as a bomb arm at 300 − i for i ≤ 70, a core at 400, an explosion or
					// pressure, makes the whole search return null.
					int WarningThreshold = (int)WARNING_LEVEL.DETH;
					float LevelRate = 0.3f;

					// 危険予測の第２範囲外だったら許可する
					if ((int)((int)WARNING_LEVEL.BOMB_BASE + (WarningThreshold * LevelRate)) <= warningData.warning)
					{
						// 禁止判定
						return null;
					}

				}
				else
				{
					// Cells in the filter list never become candidates, even when they are below
					// the cutoff.
					MapCell.Position diff = myCellPos - cell.GetPosition();

					int mapLength = diff.Length();
					int dirIndex = (int)GetUtility.GetDirType(diff);

					MapCell nearCell = nearList[dirIndex];
					int nearLength = lengthList[dirIndex];

					// A tie keeps the cell found first.
					if (mapLength < nearLength || nearCell == null)
					{
						nearList[dirIndex] = cell;
						lengthList[dirIndex] = mapLength;
					}
				}
			}

			int bestLength = 0;
			MapCell best = null;

			// Picks the nearest bucket winner. On equal lengths the lower direction index wins,
			// for example two candidates at length 2 in buckets 1 and 3 resolve to bucket 1.
			for (int i = 0; i < lengthList.Length; ++i)
			{
				MapCell cell = nearList[i];

				if (cell == null)
				{
					continue;
				}

				int length = lengthList[i];
				if (length < bestLength || best == null)
				{
					best = nearList[i];
					bestLength = length;
				}
			}

			return best;
		}

		protected Character GetOwner()
		{
			return m_owner;
		}

		/// <summary>
		/// Returns the live dictionary that UpdateVisibilityMap clears and refills, not a copy.
		/// </summary>
		protected Dictionary<int, MapCell> GetVisibilityMap()
		{
			return m_visibilityMap;
		}

		/// <summary>
		/// Returns the live dictionary that UpdateWarningMap and AddWarningBombArea clear and
		/// refill, not a copy.
		/// </summary>
		protected Dictionary<int, WarningMapData> GetWarningMap()
		{
			return m_warningMap;
		}

		/// <summary>
		/// Rebuilds the reachable area from the owner's cell. UpdateWarningMap reads only cells
		/// found here, so call this first.
		/// </summary>
		protected virtual void UpdateVisibilityMap()
		{
			lock (this)
			{
				Map map = BomGameEngine.GetCommonWork().Map;
				if (map == null || m_owner == null)
				{
					return;
				}

				MapCell.Position cellPos = m_owner.GetCellPosition();

				m_visibilityMap.Clear();
				GetMoveMap(map.GetCell(cellPos), ref m_visibilityMap);
			}
		}

		/// <summary>
		/// Rebuilds the threat map from bombs and explosions seen in m_visibilityMap, then overlays
		/// pressure and explosion parts. Later writes replace earlier ones, so the order of the
		/// passes decides which value a cell ends with.
		/// </summary>
		protected virtual void UpdateWarningMap()
		{
			lock (this)
			{
				if (m_owner == null)
				{
					return;
				}

				CommonWork commonWork = BomGameEngine.GetCommonWork();

				if (commonWork == null)
				{
					return;
				}

				PressureBlockEvent pressurebBlockEvent = commonWork.PressureBlockEvent;

				m_warningMap.Clear();

				AiStatus nowBaseAiStatus = GetNowBaseAiStatus();

				// A player with a blinking barrier loses invincibility here, so threats are still
				// tracked. While invincible, bombs, explosions and explosion parts are skipped,
				// but pressure is still recorded.
				bool isInvincible = m_owner.IsInvincible();
				// 無敵リスト判定
				if (isInvincible == true
				    && m_owner is Player)
				{
					Player player = (Player)m_owner;
					isInvincible = !player.IsBarrierBlink();
				}

				List<ExplosionEffect> explosionList = new List<ExplosionEffect>(m_visibilityMap.Count);
				List<Bomb> bombList = new List<Bomb>(m_visibilityMap.Count);
				foreach (MapCell cell in m_visibilityMap.Values)
				{
					if (isInvincible == true)
					{
						continue;
					}

					ExplosionEffect explosionEffect = cell.GetUnit<ExplosionEffect>(0);
					if (explosionEffect != null)
					{
						explosionList.Add(explosionEffect);
					}

					{
						Bomb bomb = cell.GetUnit<Bomb>(0);
						if (bomb != null)
						{
							// プレイヤーのボムはある程度近づいて初めて判定される。
							if (commonWork.Player != null
								&& bomb.GetOwner() == commonWork.Player)
							{
								int pLength = m_owner.GetCellLength(bomb.GetCellPosition());
								if (pLength <= 0)
								{
									pLength = 1;
								}

								// Integer chance that the player's bomb is noticed, which falls
								// with squared distance. At intelligence 50 and distance 2, prob
								// 25 gives 75, so rolls 75..99 from Random.Range(0, 100) ignore
								// it, 25% of the time. At distance 1 it is always seen, and at
								// distance 11 or more prob is 0.
								int prob = 100 / (pLength * pLength);
								if (nowBaseAiStatus.intelligence + prob <= UnityEngine.Random.Range(0, 100))
								{
									continue;
								}
							}

							// Keeps bombList in descending GetBombTimeCount order. A bomb with the
							// same count goes after existing ones, and later bombs overwrite
							// earlier arm values.
							int index = 0;
							foreach (Bomb tempBomb in bombList)
							{
								if (tempBomb.GetBombTimeCount() < bomb.GetBombTimeCount())
								{
									break;
								}

								++index;
							}

							bombList.Insert(index, bomb);
						}
					}
				}

				// 危険範囲に入っているか
				for (int i = 0, max = bombList.Count; i < max; ++i)
				{
					Bomb bomb = bombList[i];
					Bomb.Param bombParam = bomb.GetParam();
					bool isPenetrate = (bomb is PenetrateBomb);

					// Bombs are processed before explosions, so an active explosion's arm values
					// replace a bomb's on shared cells.
					AddWarningBombArea(bomb, bombParam.pow, isPenetrate);
				}

				// すでに爆風が出ているもの
				for (int i = 0, max = explosionList.Count; i < max; ++i)
				{
					ExplosionEffect explosion = explosionList[i];
					int pow = explosion.GetPow();
					bool isPenetrate = (explosion is PenetrateExplosionEffect);

					AddWarningBombArea(explosion, pow, isPenetrate);
				}

				// 上記を横取りして入れている可能性があるもの＝＞ブロック崩落＝＞爆弾玉
				foreach (MapCell cell in m_visibilityMap.Values)
				{
					Ai.WarningMapData setData;
					ExplosionPartsEffect nowWarningCell = null;

					// 爆風も玉もここでこの範囲内にあると判定することを重要視する。
					if (isInvincible == false)
					{
						nowWarningCell = cell.GetUnit<ExplosionPartsEffect>(0);
					}
					
					// Pressure (2000) takes precedence over explosion parts (1000), and both
					// replace any bomb or explosion value already on the cell.
					if ((pressurebBlockEvent != null)
					    && (pressurebBlockEvent.IsWarning(cell.GetPosition())))
					{
						setData = new Ai.WarningMapData(cell, (int)Ai.WARNING_LEVEL.PRESSURE);
					}
					else if (nowWarningCell != null)
					{
						setData = new Ai.WarningMapData(cell, (int)Ai.WARNING_LEVEL.EXPLOSION);
					}
					else
					{
						continue;
					}

					int hash = cell.GetHashCode();

					if (!m_warningMap.ContainsKey(hash))
					{
						m_warningMap.Add(hash, setData);
					}
					else
					{
						m_warningMap[hash] = setData;
					}
				}
			}
		}

		/// <summary>
		/// 指定の画面範囲内の探索ターゲットリストを作成し、追加する
		/// </summary>
		/// <returns>The target list.</returns>
		/// <param name="result">Result.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		protected bool GetTargetList<T>(ref Dictionary<int, Ai.SearchTarget> result, bool noWarning = true) where T : GameUnit
		{
			// Adds every unit of type T in visible cells, skipping the owner and units already
			// keyed in result. Existing entries are kept. With noWarning, any cell with a warning
			// entry is skipped. Returns whether anything was added.
			if (result == null || m_visibilityMap == null)
			{
				return false;
			}
			bool changeFlag = false;

			foreach (MapCell cell in m_visibilityMap.Values)
			{
				if (cell == null)
				{
					continue;
				}

				if ((noWarning == true) && (m_warningMap.ContainsKey(cell.GetHashCode())))
				{
					continue;
				}

				T[] unitList = cell.GetUnitAll<T>();
				foreach (T unit in unitList)
				{
					if (unit == null || unit == m_owner)
					{
						continue;
					}

					int hash = unit.GetHashCode();

					// 登録済みなら追加しない
					if (result.ContainsKey(hash))
					{
						continue;
					}

					result.Add(hash, new Ai.SearchTarget(unit));
					changeFlag = true;
				}
			}

			return changeFlag;
		}

		/// <summary>
		/// 指定の画面範囲内の探索ターゲットリストを作成し、追加する
		/// </summary>
		/// <returns>The target list.</returns>
		/// <param name="result">Result.</param>
		protected bool GetTargetList(ref Dictionary<int, Ai.SearchTarget> result, int classKey)
		{
			// Takes one unit per visible cell by class key and applies no warning filter. Result
			// must not already hold any of these units, since Dictionary.Add throws on a duplicate
			// key.
			if (result == null || m_visibilityMap == null)
			{
				return false;
			}

			bool changeFlag = false;

			foreach (MapCell cell in m_visibilityMap.Values)
			{
				if (cell == null)
				{
					continue;
				}

				GameUnit unit = cell.GetUnitKey(classKey);

				// 対象がいないか自分だったら集計しない。
				if (unit == null || unit == m_owner)
				{
					continue;
				}

				result.Add(unit.GetHashCode(), new Ai.SearchTarget(unit));
				changeFlag = true;
			}

			return changeFlag;
		}

		/// <summary>
		/// 指定の方向に向かって移動できるところまで動き、移動経路を構築
		/// </summary>
		/// <returns>The line move path.</returns>
		/// <param name="dir">Dir.</param>
		protected MapPath CreateLineMovePath(Vector2 dir)
		{
			// Walks from the owner's cell in one direction until the map ends or a cell is
			// impassable for the owner. If dir is (1,0) and the next two cells are open but the
			// third is blocked, the path has three entries.
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;
			MapPath path = new MapPath(map, 10);
			MapCell temp = map.GetCell(m_owner.GetCellPosition());

			path.Add(temp.GetPosition());

			while (true)
			{
				MapCell next = map.GetCell(temp.GetPosition() + dir);
				if (next == null || !next.IsMoveStatus(m_owner.GetMoveFilter()))
				{
					break;
				}

				path.Add(next.GetPosition());
				temp = next;
			}

			// Only the start cell means no step is possible, which gives null rather than an empty
			// path.
			if (path.GetPathNum() == 1)
			{
				return null;
			}

			return path;
		}

		/// <summary>
		/// 指定の位置から移動できる空いている方向を返す
		/// </summary>
		/// <returns>The empty dir.</returns>
		/// <param name="nowCellPos">Position.</param>
		protected Vector2 GetEmptyDir(MapCell.Position nowCellPos)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Vector3[] dirList = BomType.GAME_BASE_PARAM.DIR_LIST;

			// Returns the first open neighbour in DIR_LIST order, or zero when boxed in. The
			// Vector3 direction is converted to Vector2, dropping z.
			foreach (Vector3 dir in dirList)
			{
				MapCell cell = commonWork.Map.GetCell(nowCellPos + dir);

				if (cell == null || !cell.IsMoveStatus(m_owner.GetMoveFilter()))
				{
					continue;
				}

				return dir;
			}

			return Vector2.zero;
		}

		/// <summary>
		/// 呼び出し先が管理するキャラクター
		/// </summary>
		private Character m_owner;

		/// <summary>
		/// <para>経過時間に応じた現在のＡＩステータスを返却</para>
		/// </summary>
		/// <returns>AIのステータス</returns>
		private AiStatus GetNowStatus()
		{
			// Advances at most one phase per call. Since the result is cached per frame, a time
			// jump past several thresholds takes that many frames to catch up.
			if (m_baseAiStatusList.Length == 0) return null; // 基本ステータスが無い

			int nextIndex = (m_nowIndex + 1);

			if (m_baseAiStatusList.Length <= nextIndex)
			{
				return m_baseAiStatusList[m_baseAiStatusList.Length - 1].activeStatus;
			}

			GameTimer gameTimer = BomGameEngine.GetCommonWork().GameTimer;
			float ratio = gameTimer.GetNowTimeRatio();

			AiStatusInfo statusInfo = m_baseAiStatusList[nextIndex];
			float time = statusInfo.activeTimeRatio;

			// 開始時間と比較。
			if (ratio < time)
			{
				// Until the next phase's ratio is reached, the current phase stays. With phases at
				// 0 and 0.5, a ratio of 0.4 keeps index 0.
				return m_baseAiStatusList[m_nowIndex].activeStatus;
			}

			m_nowIndex = nextIndex;

			return statusInfo.activeStatus;
		}

		/// <summary>
		/// 行動経路（たどれるパス盤面.これをパスファインダ（あらゆる環境において最短ルートを見つけるルーチン）に渡すとよりよいルートが出る）
		/// </summary>
		/// <param name="cell"></param>
		/// <param name="result"></param>
		private void GetMoveMap(MapCell cell, ref Dictionary<int, MapCell> result)
		{
			// Depth-first expansion over the four neighbours. Passable cells within visibility are
			// added and expanded. Non-hard obstacles are added as borders but not expanded. Hard
			// blocks are left out. Recursion depth is bounded by the cells in range.
			if (cell == null)
			{
				return;
			}

			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;
			Ai.AiStatus baseAiStatus = GetNowBaseAiStatus();
			if (baseAiStatus == null)
				return;

			int moveFilter = m_owner.GetMoveFilter();

			MapCell.Position[] dirList = new MapCell.Position[]
			{
				MapCell.Position.left, 
				MapCell.Position.right,
				MapCell.Position.up,
				MapCell.Position.down
			};

			foreach (MapCell.Position dir in dirList)
			{
				MapCell nextCell = map.GetCell(cell.GetPosition() + dir);
				if (nextCell == null)
				{
					continue;
				}

				int hash = nextCell.GetHashCode();
				// 登録済みのセルは除外する
				if (nextCell == null
				    || result.ContainsKey(hash))
				{
					continue;
				}

				// 可視範囲も反映
				if ((nextCell.IsMoveStatus(moveFilter)))
				{
					// レンジよりも離れているか
					if (baseAiStatus.visibility < m_owner.GetCellLength(nextCell.GetPosition()))
					{
						continue;
					}

					// レンジ内の範囲を範囲マップに反映させる。※展開作業。
					result.Add(hash, nextCell);
					GetMoveMap(nextCell, ref result);
				}
				else
				{
					// ブロックがHardなら通さない。
					Block block = nextCell.GetUnit<Block>(0);

					if (block != null && block.GetBlockType() == Block.BLOCK_TYPE.HARD)
					{
						continue;
					}

					// Soft obstacles such as bricks or bombs are recorded so their units are found
					// by the warning and target scans, but nothing past them is explored.
					result.Add(hash, nextCell);
				}
			}
		}

		/// <summary>
		/// Adds the warning bomb area.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="pow">Pow.</param>
		/// <param name="isPenetrate">Is penetrate.</param>
		private void AddWarningBombArea(GameUnit unit, int pow, bool isPenetrate)
		{
			// Marks the source cell as core and projects the blast arms along DIR_LIST up to pow
			// cells. Warning falls by one per step: pow 3 gives 299, 298 and 297.
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Map map = commonWork.Map;
			Vector3[] dirlist = BomType.GAME_BASE_PARAM.DIR_LIST;
			MapCell.Position basePos = unit.GetCellPosition();

			MapCell baseCell = map.GetCell(basePos);
			// The core value is added only if the cell has no entry, so it never replaces an
			// existing value.
			if (!m_warningMap.ContainsKey(baseCell.GetHashCode()))
			{
				m_warningMap.Add(baseCell.GetHashCode(), new Ai.WarningMapData(baseCell, (int)Ai.WARNING_LEVEL.BOMB_CORE));
			}

			int MyBombStateFromColfbombCenter = (int)Ai.WARNING_LEVEL.BOMB_MAX;

			foreach (Vector3 dir in dirlist)
			{
				for (int i = 1; i <= pow; ++i)
				{
					int warning = MyBombStateFromColfbombCenter - i;
					MapCell.Position cell = new MapCell.Position((int)(basePos.x + (dir.x * i)), (int)(basePos.y + (dir.y * i)));
					MapCell nowCell = map.GetCell(cell);
					if (nowCell == null)
					{
						break;
					}

					bool isNextCreate = false;
					bool isHardBlock = Block.IsHardBlock(nowCell.GetUnit<Block>(0));

					if (!isPenetrate)
					{
						// A normal blast continues only through empty cells or falling blocks. It
						// stops at the first block, item or bomb, which is still marked unless it
						// is a hard block.
						isNextCreate = (nowCell.IsUnit<Block>() == false || nowCell.IsUnit<FallBlock>() == true) && nowCell.IsUnit<Item>() == false && nowCell.IsUnit<Bomb>() == false;
					}
					else
					{
						// A penetrating blast passes soft blocks and items and stops only at a
						// hard block or a bomb.
						isNextCreate = isHardBlock == false && nowCell.IsUnit<Bomb>() == false;
					}

					// Hard block cells are never marked. Other arm cells replace any existing
					// entry, including another bomb's core value.
					if (!isHardBlock)
					{
						int hash = nowCell.GetHashCode();
						Ai.WarningMapData writeWarning = new Ai.WarningMapData(nowCell, warning);

						if (!m_warningMap.ContainsKey(hash))
						{
							m_warningMap.Add(hash, writeWarning);
						}
						else
						{
							m_warningMap[hash] = writeWarning;
						}
					}

					if (!isNextCreate)
					{
						break;
					}
				}
			}
		}
	}
}
