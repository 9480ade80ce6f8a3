/*
 * Breakable map block that takes damage, plays its break animation and leaves behind an item
 * chosen from a list. Awake draws the drop from the serialized list and queues Task_Initialize,
 * which waits for the map, play data and block pop event, then fetches the animator and loads the
 * glass and barrier effect prefabs; until then Update runs only that task. SetDamage lowers hit
 * points and queues Task_Damage, which at zero sends the network destroy, drops the item and
 * removes the block once its lost animation ends. ResetGameUnit clears all state for reuse.
 */
using UnityEngine;
using LORBERIA;
using Garvetra.Bom.Net.Battle;

namespace Bom
{
	/// <summary>
	/// 消えるブロック
	/// </summary>
	public class SoftBlock : Block {
		#region declaration

		/// <summary>
		/// 初期化処理の状態
		/// </summary>
		private enum TASK_TYPE {
			INITIALIZE = 0,
			SYSTEM,
			
			MAX_NUM
		}

		/// <summary>
		/// Wraps this block's network battle record; SetNetInfo and GetNetInfo swap it as a whole
		/// under the lock.
		/// </summary>
		public struct NetInfo
		{
			public Garvetra.Bom.Net.Battle.SoftBlock blockInfo;

			public NetInfo(Garvetra.Bom.Net.Battle.SoftBlock block)
			{
				blockInfo = block;
			}
		};

		private struct ResourceData
		{
			public GameObject glassEffect;
			public GameObject barrierThroughEffect;
		}

		#endregion declaration

		#region field

		/// <summary>
		/// 引き継ぎ用アイテム
		/// 引き継ぎ時は読み込み前に取りうるパターンを格納する
		/// 以下のUnityエディタで格納される
		/// </summary>
		[SerializeField]
		private BomType.ITEM_TYPE[] m_itemList;	//	消した時に取りうる可能性のあるアイテムの種類

		/// <summary>
		/// 引き継ぎ用アイテム
		/// このアイテムは多重引き継ぎを行う必要がない
		/// 内部で抽選された結果が格納されるため
		/// Randomが変質した時点で変質先を抽選し、格納する
		/// 消滅時に抽選を行い、抽選された物をドロップする
		/// また描画する際はこちらを参照する
		/// 以下のUnityエディタで格納される
		/// </summary>
		[SerializeField]
		private BomType.ITEM_TYPE m_dropItem;	//	消えた時に必ず落とすアイテム

		private TaskManager m_taskManager = new TaskManager(10,50,1000);	//	動作タスク登録用
		private Animator	m_animator;

		private Item.NetInfo m_itemNetInfo = new Item.NetInfo();	//	ネットワークアイテムデータ
		private bool m_isHatena;	//	はてなボックスか？
		/// <summary>
		/// Set only by Task_Initialize; Update reads this flag, not the task queue, to decide
		/// whether initialization is done.
		/// </summary>
		private bool m_initializeFinished;	//	初期化処理が終了しているか
		private ResourceData m_resourceData = new ResourceData();
		/// <summary>
		/// Live effect instances: non-null means the effect is shown, and the Start/End methods and
		/// Task_Damage rely on that.
		/// </summary>
		private UnitEffect m_glassEffect;
		private UnitEffect m_barrierThroughEffect;
		private SoftBlock.NetInfo m_netInfo = new SoftBlock.NetInfo();
		/// <summary>
		/// Starts at 1, so any positive damage breaks the block in one hit.
		/// </summary>
		private int m_hitPoint = 1;

		#endregion field


		#region system

		/// <summary>
		/// 生成
		/// </summary>
		public static SoftBlock	CreateBlock(int stageType, MapCell.Position pos, int netId) {
			// Returns null when the shared factory fails or builds a block of another class.
			Block	block = Block.CreateBlock(BLOCK_TYPE.SOFT, stageType, pos, netId);
			if(block == null || !(block is SoftBlock)) {
				return	null;
			}

			return	(SoftBlock)block;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Awake() {

			// The block type is set before base.Awake runs; the drop item is then drawn from the
			// list serialized on the object.
			Initialize(BLOCK_TYPE.SOFT);

			base.Awake();

			LotteryItem();

			m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize));
		}

		/// <summary>
		/// 更新
		/// </summary>
		protected override void Update() {
			lock(this) {
				base.Update();

				// Until Task_Initialize sets the flag, only INITIALIZE runs, without even a pause
				// check.
				if(!m_initializeFinished) {
					m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
					return;
				}

				if(IsPause()) {
					return;
				}

				for(int tNo = (int)TASK_TYPE.SYSTEM; tNo < (int)TASK_TYPE.MAX_NUM; ++tNo) {
					m_taskManager.Execute(tNo);
				}
			}
		}

		/// <summary>
		/// ゲーム動作の初期化処理
		/// 内部のメンバを次回のゲーム動作用に初期化する
		/// </summary>
		public override void InitGameUnit() {
			lock(this) {
				base.InitGameUnit();

				// A reinitialized block has full hit points again.
				m_hitPoint = 1;

				if(m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE)) {
					m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new TaskManager.Task(Task_Initialize));
				}
			}
		}

		/// <summary>
		/// 全ての遷移時のメモリを解放する事
		/// マップを使い回すのでその時のために全部リセットする
		/// </summary>
		public override void ResetGameUnit() {
			lock(this) {
				base.ResetGameUnit();

				m_hitPoint = 1;
				m_itemNetInfo = new Item.NetInfo();
				m_isHatena = false;
				// Clearing the flag makes Update run INITIALIZE again, so InitGameUnit must queue
				// Task_Initialize after a reset before the block can act.
				m_initializeFinished = false;
				m_netInfo = new SoftBlock.NetInfo();
				m_dropItem = BomType.ITEM_TYPE.NON;
				m_itemList = null;

				// Effect objects are destroyed, not just forgotten, before the tasks are cleared.
				if (m_glassEffect != null) {
					m_glassEffect.DestroyUnitGameObject();
					m_glassEffect = null;
				}

				if (m_barrierThroughEffect != null) {
					m_barrierThroughEffect.DestroyUnitGameObject();
					m_barrierThroughEffect = null;
				}

				m_taskManager.RemoveAll();
			}
		}
		#endregion system

		#region behavior control

		/// <summary>
		/// ガラス抜けエフェクト出現
		/// </summary>
		public void StartThroughGlassEffect() {
			lock(this) {
				// An effect already on screen isn't spawned twice; m_glassEffect is set only when
				// the queued task runs.
				if(m_glassEffect != null) {
					return;
				}

				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DrawGlassEffect));
			}
		}

		/// <summary>
		/// バリア抜けエフェクト出現
		/// </summary>
		public void StartBarrierThroughEffect() {
			lock (this) {
				if (m_barrierThroughEffect != null) {
					return;
				}

				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DrawBarrierThroughEffect));
			}
		}


		/// <summary>
		/// ガラス抜けエフェクト終了
		/// </summary>
		public void EndThroughGlassEffect() {
			lock(this) {
				if(m_glassEffect == null) {
					return;
				}

				// Removes the draw task if it is still registered, then destroys the effect.
				TaskManager.ID tID = m_taskManager.GetTaskId((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DrawGlassEffect), 0);
				if(tID != null) {
					m_taskManager.Remove(tID);
				}

				m_glassEffect.DestroyUnitGameObject();
				m_glassEffect = null;
			}
		}

		/// <summary>
		/// バリア抜けエフェクト終了
		/// </summary>
		public void EndBarrierThroughEffect() {
			lock(this) {
				if(m_barrierThroughEffect == null) {
					return;
				}

				TaskManager.ID tID = m_taskManager.GetTaskId((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_DrawBarrierThroughEffect), 0);
				if(tID != null) {
					m_taskManager.Remove(tID);
				}

				m_barrierThroughEffect.DestroyUnitGameObject();
				m_barrierThroughEffect = null;
			}
		}

		/// <summary>
		/// ポーズ動作
		/// </summary>
		/// <param name="enable"></param>
		public override void SetPause(bool enable) {
			base.SetPause(enable);
			if(m_animator != null) {
				// The animator is frozen while paused and runs at normal speed otherwise.
				m_animator.speed = (enable)? 0.0f : 1.0f;
			}
		}
		#endregion behavior control

		#region function
		/// <summary>
		/// ネットワーク上のデータを設定する
		/// </summary>
		/// <param name="info"></param>
		public void SetNetInfo(SoftBlock.NetInfo info)
		{
			lock(this)
			{
				m_netInfo = info;
			}
		}

		/// <summary>
		/// ネットワーク上のデータを取得する
		/// </summary>
		/// <returns></returns>
		public SoftBlock.NetInfo GetNetInfo()
		{
			lock(this)
			{
				return m_netInfo;
			}
		}

		/// <summary>
		/// 抽選したドロップアイテム情報を返す
		/// </summary>
		/// <returns></returns>
		public Item.NetInfo GetDropItemNetInfo()
		{
			lock(this)
			{
				return m_itemNetInfo;
			}
		}
		/// <summary>
		/// ダメージ通知
		/// </summary>
		///<param name="damageOwner"></param>
		///<param name="damage"></param>
		public void SetDamage(GameUnit damageOwner, int damage) {
			lock(this) {

				// Zero or negative damage, and damage to a block already broken, do nothing.
				if(damage <= 0) {
					return;
				}

				if(m_hitPoint == 0) {
					return;
				}

				// Hit points are clamped at 0. For example, 1 hit point and 3 damage give 0, which
				// counts one erase when the damage came from the player held in the common work.
				m_hitPoint -= damage;
				if(m_hitPoint < 0) {
					m_hitPoint = 0;
				}

				if(m_hitPoint <= 0) {
					CommonWork work = BomGameEngine.GetCommonWork();
					if(damageOwner == work.Player) {
						work.PlayData.battleResult.CountSoftBlockErase(1);
					}
				}

				// Task_Damage is queued with the remaining hit points even when they are still
				// above zero; in that case it ends on its first run.
				m_taskManager.Add((int)TASK_TYPE.SYSTEM, new TaskManager.Task(Task_Damage), m_hitPoint);
			}
		}

		/// <summary>
		/// ドロップアイテムを取得する
		/// </summary>
		/// <returns></returns>
		public BomType.ITEM_TYPE[] GetItemList()
		{
			return m_itemList;
		}

		/// <summary>
		/// 決定済みのドロップアイテムを取得する
		/// </summary>
		/// <returns></returns>
		public BomType.ITEM_TYPE GetDropItem()
		{
			return m_dropItem;
		}

		/// <summary>
		/// ネットのゲーム動作用アイテム登録
		/// </summary>
		/// <param name="itemInfo"></param>
		public void ResetItemList(Garvetra.Bom.Net.Battle.BattleItem itemInfo)
		{
			lock(this)
			{
				BomType.ITEM_TYPE itemType = BomType.ITEM_TYPE.NON;
				// No item unless the record exists and has a non-zero ID; the type, filtered by
				// Item.FilterItemType, becomes both the single list entry and the drop.
				if(itemInfo != null && itemInfo.ID != 0) {
					itemType = (BomType.ITEM_TYPE)itemInfo.ItemType;
				}
				itemType = Item.FilterItemType(itemType);

				m_itemList = new BomType.ITEM_TYPE[1];
				m_itemList[0] = itemType;
				m_dropItem = itemType;

				// The network record is kept even when null, and DropItem uses its ID in network
				// battles.
				m_itemNetInfo = new Item.NetInfo(itemInfo);
			}
		}

		/// <summary>
		/// アイテムリストをマップチップの__itemTypeの値に応じて変更する
		/// 引継ぎ時及び、ランダムで落ちる可能性のあるアイテムの設定に使う
		/// データテーブルのアイテム編集で__itemTypeの初期値を変えられる
		/// </summary>
		/// <param name="type"></param>
		public void ResetItemList(BomType.ITEM_TYPE type, int itemID = 0)
		{
			lock(this)  {
				switch(type)
				{
				// Random.Range with ints excludes the upper bound, so this picks POWER or one of
				// the two enum values after it.
				case BomType.ITEM_TYPE.RANDOM_BASE_UP:		//	基礎能力アップランダム
					type = (BomType.ITEM_TYPE)(BomType.ITEM_TYPE.POWER + Random.Range(0, 3));
					break;

				case BomType.ITEM_TYPE.RANDOM_BASE_DOWN:	//	基礎能力ダウンランダム
					// Likewise SLOW_DOWN plus 0, 1 or 2.
					type = (BomType.ITEM_TYPE)(BomType.ITEM_TYPE.SLOW_DOWN + Random.Range(0, 3));
					break;

				case BomType.ITEM_TYPE.RANDOM_COIN:			//	コインランダム
					type = BomType.ITEM_TYPE.COIN;			//	コイン
					// Ten of the 100 possible values (0 to 9) give the big coin.
					if(Random.Range(0, 100) < 10) {			//	10％で大コイン
						type = BomType.ITEM_TYPE.COIN_BIG;
					}
					break;
				}
				// Any other type is kept as given; the list then holds just that entry, which is
				// also the drop.
				m_itemList = new BomType.ITEM_TYPE[1];
				m_itemList[0] = type;
				m_dropItem = type;
			}
		}

		/// <summary>
		/// アイテムリストをマップチップの__itemListの値に応じて変更する
		/// 引継ぎ時に使う
		/// データテーブルのアイテム編集で__itemListの初期値を変えられる
		/// </summary>
		/// <param name="types"></param>
		public void ResetItemList(BomType.ITEM_TYPE[] types, int itemID = 0)
		{
			lock(this)  {
				// アイテムがnullなら空にする
				if(types == null) {
					// A null list empties the list and returns without drawing, so m_dropItem
					// keeps its previous value.
					m_itemList = new BomType.ITEM_TYPE[0];
					return;
				}

				int	length = types.Length;;
				m_itemList = new BomType.ITEM_TYPE[types.Length];
				// Each random entry is resolved on its own, so two RANDOM_COIN entries can become
				// different coins.
				for (int i=0; i<length; i++) {
					
					BomType.ITEM_TYPE type = types[i];

					switch(type)
					{
					case BomType.ITEM_TYPE.RANDOM_BASE_UP:		//	基礎能力アップランダム
						type = (BomType.ITEM_TYPE)(BomType.ITEM_TYPE.POWER + Random.Range(0, 3));
						break;

					case BomType.ITEM_TYPE.RANDOM_BASE_DOWN:	//	基礎能力ダウンランダム
						type = (BomType.ITEM_TYPE)(BomType.ITEM_TYPE.SLOW_DOWN + Random.Range(0, 3));
						break;

					case BomType.ITEM_TYPE.RANDOM_COIN:			//	コインランダム
						type = BomType.ITEM_TYPE.COIN;			//	コイン
						if(Random.Range(0, 100) < 10) {			//	10％で大コイン
							type = BomType.ITEM_TYPE.COIN_BIG;
						}

						break;
					}

					m_itemList[i] = type;
				}

				// Draws the drop from the resolved list; C# locks are re-entrant, so the nested
				// lock in LotteryItem doesn't block.
				LotteryItem();
			}
		}

		/// <summary>
		/// はてなブロックかどうかを設定する
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public void SetHatenaEnable(bool enable) {
			m_isHatena = enable;
		}

		/// <summary>
		/// 消滅済みか確認
		/// クライアントが消滅させた時に使用
		/// </summary>
		/// <returns><c>true</c>, if destroyed, <c>false</c> otherwise.</returns>
		public bool IsDead() {
			// Broken once hit points reach 0; SetDamage never lets them fall below that.
			return (m_hitPoint <= 0);
		}

		/// <summary>
		/// バリア抜けエフェクトが設定されているか
		/// </summary>
		/// <returns><c>true</c>, if the effect is set, <c>false</c> otherwise.</returns>
		public bool IsBarrierThrowEffect() {
			return (m_barrierThroughEffect != null);
		}
		#endregion function

		#region	private method

		/// <summary>
		/// アイテム抽選
		/// </summary>
		protected void LotteryItem() {
			lock(this) {
				if(m_itemList != null && 0 < m_itemList.Length) {	//	消滅時にドロップするアイテムを抽選する
					// Uniform pick: a three-entry list gives index 0, 1 or 2 with equal odds. A
					// null or empty list gives NON.
					int		idx = Random.Range(0, m_itemList.Length);
					m_dropItem = m_itemList[idx];
				} else {
					m_dropItem = BomType.ITEM_TYPE.NON;
				}
			}
		}

		/// <summary>
		/// アイテムドロップ
		/// </summary>
		protected void DropItem() {
			bool isNetworkBattle = true;
			lock(this) {
				//	自身のマスにアイテムを生成する
				CommonWork work = BomGameEngine.GetCommonWork();
				if(work == null) {
					return;
				}

				int itemID = 0;
				NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
				// isNetMatch is true only when a battle manager exists and reports a network
				// battle.
				bool isNetMatch = (netBattleManager != null && netBattleManager.IsNetworkBattle() == isNetworkBattle);

				BomType.ITEM_TYPE itemType = m_dropItem;
				if(itemType == BomType.ITEM_TYPE.NON) {
					return;
				}

				// In a network battle the item needs the non-zero ID from m_itemNetInfo; without
				// one, nothing drops.
				if(isNetMatch) {
					if(m_itemNetInfo.itemInfo != null) {
						itemID = m_itemNetInfo.itemInfo.ID;
					}
					if(itemID == 0) {
						return;
					}
				}

				// A hatena block drops a HATENA item at its cell, and the drawn type is stored
				// inside that item.
				if(m_isHatena) {
					itemType = BomType.ITEM_TYPE.HATENA;
				}

				Item item = Item.CreateItemCell(itemType, work.Map.GetCellPos(GetCorePosition()), itemID);
				if(item != null) {
					if(m_isHatena) {
						HatenaItem hatena = (HatenaItem)item;
						hatena.SetItemType(m_dropItem);
					}

					item.SetNetInfo(m_itemNetInfo);
					item.PlayAnimationAppear();
				}
			}
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam){
			lock(this) {

				if(m_initializeFinished) {
					return true;
				}

				CommonWork	work = BomGameEngine.GetCommonWork();
				// Returning false retries every frame until the map, play data and block pop event
				// are ready.
				if(work == null || work.Map == null || work.PlayData == null || !IsUtility.IsBlockPopEventFinished()) {
					return false;
				}

				GameObject obj = GetUnitGraphics2DObject();
				m_animator	= obj.GetComponent<Animator>();
				// The animator is taken from the 2D graphics object and set to its wait state
				// before the block is marked initialized.
				m_animator.Play("wait");

				//	読込
				ResourceManager res = BomGameEngine.GetInstance().GetResourceManager();
				m_resourceData.glassEffect  = res.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("ThroughGlass")) as GameObject;
				m_resourceData.barrierThroughEffect = res.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("ThroughBarrier")) as GameObject;

				// From the next frame, Update runs the SYSTEM tasks instead.
				m_initializeFinished = true;
				return true;
			}
		}

		/// <summary>
		/// ダメージ処理
		/// </summary>
		private bool Task_Damage(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			lock(this) {
				// Without an animator or a hit point value the break animation can't play, so the
				// block drops its item and is removed at once.
				if(m_animator == null || tParam == null) {
					//	念の為に消滅処理
					DropItem();
					DestroyUnitGameObject();
					return true;
				}

				// tParam is the hit point count boxed by SetDamage; positive values end the task
				// straight away.
				int	hitPoint = (int)tParam;
				if(hitPoint <= 0) {
					//	消滅待ち
					if(nExecNum == 1) {		//	最初に1回だけ、動作をさせる

						//	ネットバトル時、ソフトブロック削除メッセージを送る
						SendNetDestroy();
						
						DropItem();

						m_animator.Play("lost");

						if (m_barrierThroughEffect != null) {
							m_barrierThroughEffect.DestroyUnitGameObject();
							m_barrierThroughEffect = null;
						}

						if (m_glassEffect != null) {
							m_glassEffect.DestroyUnitGameObject();
							m_glassEffect = null;
						}
						// False keeps the task alive; later runs wait for the lost animation to
						// finish before removing the block.
						return false;							//	この時しか動かさないのでfalse

					} else {
						if(!IsUtility.IsAnimationFinished(m_animator, true)) {
							return false;
						}

						DestroyUnitGameObject();
					}
				}

				return true;
			}
		}

		/// <summary>
		/// ガラス抜けの演出をかける
		/// </summary>
		private bool Task_DrawGlassEffect(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			lock(this) {
				// Spawns the effect once, under this block's cell, and every path returns true, so
				// the task ends after one run. A missing prefab, object or UnitEffect leaves
				// m_glassEffect null. Blocks holding a down item play Glass_Wait_No.
				if(nExecNum == 1) {		//	最初に1回だけ、動作をさせる

					if (m_resourceData.glassEffect == null) {
						return true;
					}

					GameObject effect = InstantiateChildCell(m_resourceData.glassEffect, GetCellPosition());
					if (effect == null) {
						return true;
					}

					UnitEffect effectCmp = effect.GetComponent<UnitEffect>();
					if (effectCmp == null) {
						return true;
					}

					if (Item.IsDownItem(m_dropItem))
					{
						effectCmp.PlayAnimation("Glass_Wait_No");
					}
					else
					{
						effectCmp.PlayAnimation("Glass_Wait");
					}
					m_glassEffect = effectCmp;
				}
				return true;
			}
		}

		/// <summary>
		/// バリア抜けの演出をかける
		/// </summary>
		private bool Task_DrawBarrierThroughEffect(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam) {
			lock (this) {
				// The same one-shot pattern as the glass effect, without the choice of animation.
				if (nExecNum == 1) {		//	最初に1回だけ、動作をさせる

					if (m_resourceData.barrierThroughEffect == null) {
						return true;
					}

					GameObject effect = InstantiateChildCell(m_resourceData.barrierThroughEffect, GetCellPosition());
					if (effect == null) {
						return true;
					}

					UnitEffect effectCmp = effect.GetComponent<UnitEffect>();
					if (effectCmp == null) {
						return true;
					}
					m_barrierThroughEffect = effectCmp;
				}
				return true;
			}
		}
		#endregion private method
	}
}
