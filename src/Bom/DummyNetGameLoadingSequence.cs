using UnityEngine;
using LORBERIA;
using USnd;
using System.Collections;
using System.Collections.Generic;

namespace Bom
{
	public class DummyNetGameLoadingSequence : BomSequenceBase 
	{
		/// <summary>
		/// Task lanes, executed by OnUpdate in numeric order, so SYSTEM work runs before UI work
		/// within a frame; nothing here is queued on UPDATE.
		/// </summary>
		private enum TASK_TYPE
		{
			SYSTEM,
			UPDATE,
			UPDATE_UI,

			/// <summary>
			/// Used as the loop bound in OnUpdate, so any new lane must be declared above it to be
			/// executed.
			/// </summary>
			MAX_NUM,
		}

		public class PoolInfo
		{
			public int		stageNumber;
			public string	path;
			public int		num;
		}

		private BomUIController		m_uiController;
		private UICanvas			m_matchingUI;
		private UIComponentList		m_players;
		private UIComponentList		m_imagePlayers;
		private UIComponentList		m_textPlayerNames;
		private UIComponentList		m_textPlayerLevels;
		private UIComponentList		m_imagePrizeWinners;
		private UIComponent			m_imageRemainingTime;
		private UIComponent			m_textRemainingTime;

		private SceneBlock	m_sceneBlock;

		private TaskManager		m_taskManager = new TaskManager(10, 50, 1000);
		/// <summary>
		/// A negative value means the remaining-time widgets are hidden; SetRemainingTime compares
		/// against it to decide when to toggle visibility.
		/// </summary>
		private int				m_remainingTime = -1;

		/// <summary>
		/// Holds four names: index 0 is the local player, 1 to 3 are entries 1, 2 and 3 of the
		/// dummy NPC name list.
		/// </summary>
		private List<string>	m_nickNameList = new List<string>(4);

		/////////////////////////////////////////////////////////////////////////////
		//
		// public メソッド
		//
		/////////////////////////////////////////////////////////////////////////////

		// コンストラクタ
		public DummyNetGameLoadingSequence() : base(null) {}
		public DummyNetGameLoadingSequence(object tParam) : base(tParam)
		{
		}


		/////////////////////////////////////////////////////////////////////////////
		//
		// オーバーライド メソッド
		//
		/////////////////////////////////////////////////////////////////////////////

		// シーン初期化
		public override void OnInitialize(Sequence tPreSeq)
		{
			BomGameEngine engine = BomGameEngine.GetInstance();
			CommonWork work = BomGameEngine.GetCommonWork();

			ClearStageData();

			engine.DisableApplicationExceptionHandler();

			base.OnInitialize(tPreSeq);

			// The scene block stays inactive while the loading UI is up and is reactivated by
			// Task_LevelLoad on its first call.
			m_sceneBlock = Object.FindObjectOfType<SceneBlock>();
			if (m_sceneBlock != null)
			{
				m_sceneBlock.gameObject.SetActive(false);
			}

			string myName = GetUtility.GetPlayerName();

			m_nickNameList.Add(myName);
			m_nickNameList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[1]);
			m_nickNameList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[2]);
			m_nickNameList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[3]);

			PlayData playData = BomGameEngine.GetCommonWork().PlayData;

			// SYSTEM tasks run in the order added; the number after Task_WaitFrame reaches it as
			// tParam and sets how many calls it holds.
			m_taskManager.Add((int)TASK_TYPE.UPDATE_UI, Task_UpdateUI);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_InitializePlayData);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_StartLoading);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_RequestLog);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_WaitFrame, 10);	// 一瞬で終わらないように余裕をもたせる
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_LevelLoad);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_WaitFrame, 5);	// ロード終了の余裕
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_PreLoad);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_ParameterSetting);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_GC);
			m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_NextSequence);

			m_uiController =       engine.GetUIController();
			// The event-battle flag picks which matching-result UI prefab is instantiated; both
			// must expose the component names looked up below.
			m_matchingUI =         InstantiateSceneUI((BomGameEngine.GetCommonWork().PlayData.bEventOnlineBattleEnterd) ? "UI.NEventMatchingResult" : "UI.NMatchingResult");
			m_players =            m_matchingUI.GetUIComponentList("player",            1);
			m_imagePlayers =       m_matchingUI.GetUIComponentList("image.player",      1);
			m_textPlayerNames =    m_matchingUI.GetUIComponentList("text.playerName",   1);
			m_textPlayerLevels =   m_matchingUI.GetUIComponentList("text.playerLevel",  1);
			m_imagePrizeWinners =  m_matchingUI.GetUIComponentList("image.Prizewinner", 1);
			m_imageRemainingTime = m_matchingUI.GetUIComponent("image.remaining_time");
			m_textRemainingTime =  m_matchingUI.GetUIComponent("text.remaining_time");

			// Both widgets start hidden to match m_remainingTime being -1.
			m_imageRemainingTime.SetVisibility(false);
			m_textRemainingTime.SetVisibility(false);

			m_imagePrizeWinners.Select(0);

			InitializeItemConditionUI(m_matchingUI);
			InitializeBattleInfoUI(m_matchingUI, false);

			OnUpdateSceneUI();

			work.SpriteContainer.ClearCache();

			AdManager.SetAllHidden();

			m_uiController.EnableBg();
			m_uiController.PlayBGM(USndDefine.Label.BG_MENU);

			StartScene();
		}

		// シーン更新
		public override void OnUpdate()
		{
			// Every lane is executed on every frame, so the UI task keeps running alongside
			// whichever SYSTEM task is current.
			for (int i = 0, num = (int)TASK_TYPE.MAX_NUM; i < num; i ++)
			{
				m_taskManager.Execute(i, true);
			}
		}

		// シーン並行描画更新
		public override void OnParallelUpdate()
		{
		}

		// シーン描画
		public override void OnGUI()
		{
		}

		// シーン並行描画
		public override void OnParallelOnGUI()
		{
		}

		// シーン終了
		public override void OnTerminate()
		{
			base.OnTerminate();
		}

		// スリープ
		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);
		}

		// スリープ復帰
		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn(tChildSeq);
		}

		// メッセージ受信
		public override void OnMessage(object tMes)
		{
		}

		// 脱出
		public override void OnEscape()
		{
		}

		/// <summary>
		/// Example: from -1, a call with 30 shows both widgets, sets the text to "30" and fires
		/// "Tick"; a second call with 30 returns early, so Tick fires once per change. Going from
		/// 30 to -1 hides both and skips the text update.
		/// </summary>
		private void SetRemainingTime(int time)
		{
			if (m_remainingTime == time)
			{
				return;
			}

			if (m_remainingTime < 0  &&  0 <= time)
			{
				m_textRemainingTime.SetVisibility(true);
				m_imageRemainingTime.SetVisibility(true);
			}
			else
			if (0 <= m_remainingTime  &&  time < 0)
			{
				m_textRemainingTime.SetVisibility(false);
				m_imageRemainingTime.SetVisibility(false);
			}

			m_remainingTime = time;

			if (0 <= m_remainingTime)
			{
				m_textRemainingTime.SetText(m_remainingTime.ToString());
				m_imageRemainingTime.SetTrigger("Tick");
			}
		}

		private void GotoGameSequence()
		{
			BomGameEngine engine = BomGameEngine.GetInstance();

			engine.GetSequenceManager().Change(new DummyNetGameSequence());
		}

		/// <summary>
		/// Returns false when CommonWork is missing so the task is retried next frame; otherwise
		/// fills the next level's BattleParameter with fixed values: three enemies, five hearts, a
		/// 90 limit time and rule 1.
		/// </summary>
		private bool Task_InitializePlayData(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork work = BomGameEngine.GetCommonWork();

			if (work == null)
			{
				return false;
			}
			BomGameEngine engine = BomGameEngine.GetInstance();
			GameLevelFlow gameLevelFlow = engine.GetGameLevelFlow();
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			BattleParameter battleParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNextLevelParameter<BattleParameter>();
			battleParameter.battleType = BattleParameter.BattleType.Online;

			// 本来は GameWebAPI から受け取るが、簡易作成の為に、ここに処理を記述
			ComBattleBeginData beginData = new ComBattleBeginData();
			beginData.bomEnemy = 0;
			beginData.errorCode = 0;
			beginData.slotResult = new ComBattleBeginData.SlotData();
			beginData.slotResult.reel1 = 0;
			beginData.slotResult.reel2 = 0;
			beginData.slotResult.reel3 = 0;
			beginData.slotValues = new ComBattleBeginData.SlotValues();
			beginData.slotValues.bomb = 0;
			beginData.slotValues.speed = 0;
			beginData.slotValues.fire = 0;
			beginData.useGlass = false;
			beginData.useSpecialSlot = false;
			battleParameter.beginData = beginData;
			ComBattleStageDetailData stageData = new ComBattleStageDetailData();
			stageData.bomEnemyInt = 0;
			stageData.difficulty = 0;
			stageData.enemies = 3;
			stageData.evaluateTime1 = 0;
			stageData.evaluateTime2 = 0;
			stageData.evaluateTime3 = 0;
			stageData.fireRadarEnable = 1;
			stageData.heart = 5;
			stageData.isNew = false;
			stageData.limitTime = 90;
			stageData.rule = 1;
			stageData.stageId = 0;
			stageData.seed = 0;
			stageData.slotEnable = 1;
			stageData.stageId = 0;
			stageData.stageName = "いつもの";
			stageData.unlocked = false;
			stageData.userData = new ComBattleStageDetailData.UserData();
			stageData.sectionId = 0; //進行度オープン型ステージのセクションIDをステージデータに追加
			battleParameter.stageData = stageData;

			// Must follow the beginData assignment, since the slot result is read back from
			// battleParameter.beginData.
			playData.slotResult.SetData(battleParameter.beginData);
			playData.avatarData = work.ServerData.userAvatarData.GetCurrentAvatarData();

			return true;
		}

		/// <summary>
		/// Holds the pipeline until fExecSec reaches 1.0, so the loading screen stays up for at
		/// least that long.
		/// </summary>
		private bool Task_StartLoading(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			if (fExecSec < 1.0f)
			{
				return false;
			}

			return true;
		}

		private bool Task_RequestLog(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			PlayData playData = BomGameEngine.GetCommonWork().PlayData;
			var webApiController = BomGameEngine.GetInstance().GetWebApiController();
			
			// The log label is "Training" followed by the continue count, for example count 2
			// gives "Training2".
			webApiController.RequestLog("Training" + playData.dummyBattleContinueCount);

			return true;
		}

		/// <summary>
		/// The first call reactivates the scene block, starts the level with Next() and returns
		/// false; later calls return false until IsLoaded() is true and no UnitEvent under
		/// MainBackGround still reports an initialize event.
		/// </summary>
		private bool Task_LevelLoad(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BomGameEngine bomge = BomGameEngine.GetInstance();
			GameLevelFlow gameLevelFlow = bomge.GetGameLevelFlow();

			// レベルロードを指示する
			if (nExecNum == 1)
			{
				if (m_sceneBlock != null)
				{
					m_sceneBlock.gameObject.SetActive(true);
				}
				gameLevelFlow.Next();

				return false;
			}
			else
			// レベルが読み込めているか確認する
			if (!gameLevelFlow.IsLoaded())
			{
				return false;
			}

			CommonWork work = BomGameEngine.GetCommonWork();
			var list = work.MainBackGround.GetComponentsInChildren<UnitEvent>();

			foreach (UnitEvent e in list)
			{
				if (e.IsInitializeEvent())
				{
					return false;
				}
			}

			// Player and character pop events are switched off only after every unit event has
			// finished initializing.
			SetEventEnable<PlayerPopEvent>(false);
			SetEventEnable<CharacterPopEvent>(false);

			return true;
		}

		private bool Task_PreLoad(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork work = BomGameEngine.GetCommonWork();

			// All caching is requested on the first call only; later calls just poll the prefab
			// pool until its reserve drains.
			if (nExecNum == 1)
			{
				work.SpriteContainer.ClearCache();

				BomController.CacheData();			// ボムコントローラのキャッシュを作成
				DarkScreenLight.CacheLoad(50);		// 視界暗転のライトオブジェクトをキャッシュ作成
		
				GameObject prefab = Player.GetPlayerPrefab();
				if (prefab != null  &&  work.PlayData.avatarData != null)
				{
					Player p = prefab.GetComponent<Player>();
					if (p != null)
					{
						p.LoadCacheData();
						p.CacheCharacter(work.PlayData.avatarData.assetId, BomberType.TYPE.NORMAL);
					}
				}

				IList<GameUnit> list1 = work.UnitContainer.GetTypeListFilter<PlayerPopEvent>(BomType.UNIT_TYPE.EVENT);
				IList<GameUnit> list2 = work.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
				
				// Main-player caching uses PlayerPopEvent when any exist and falls back to
				// CharacterPopEvent only when there are none.
				if (0 < list1.Count)
				{
					foreach (PlayerPopEvent e in list1)
					{
						e.ChacheMainPlayer();			// メインプレイヤーをキャッシュ作成
					}
				}
				else
				{
					foreach (CharacterPopEvent e in list2)
					{
						e.ChacheMainPlayer();
					}
				}

				Item.CacheItem(BomType.ITEM_TYPE.COIN, 10);		// キャッシュ数は、とりあえず10
				Item.CacheItem(BomType.ITEM_TYPE.COIN_BIG, 10);	// Item.cs内で、キャッシュ数上限が設定されているので注意。

				IList<GameUnit> list4 = work.UnitContainer.GetTypeListFilter<ItemBlockPopEvent>(BomType.UNIT_TYPE.EVENT);
				foreach (ItemBlockPopEvent e in list4)
				{
					BomType.ITEM_TYPE [] popItem = e.GetPopItemList();
					foreach (BomType.ITEM_TYPE i in popItem)
					{
						// One cache request per listed item, so an item type listed twice is
						// requested twice.
						Item.CacheItem(i, 1);
					
					}
				}

				IList<GameUnit> list5 = work.UnitContainer.GetTypeListFilter<BlockPopEvent>(BomType.UNIT_TYPE.EVENT);
				foreach (BlockPopEvent e in list5)
				{
					BlockPopEvent.ItemData [] items = e.GetItemData();
					foreach (BlockPopEvent.ItemData item in items)
					{
						Item.CacheItem(item.type, item.num);
					}
				}

				PrefabPool.SetReserverReadSpeed(8);
			}

			// The task finishes only once the prefab pool has no reserved prefabs left to read.
			if (!PrefabPool.IsReserveEmpty())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sums enemies over all character pop events, for example events reporting 2 and 1 give
		/// enemyNum 3 in the shared battle result.
		/// </summary>
		private bool Task_ParameterSetting(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork work = BomGameEngine.GetCommonWork();

			IList<GameUnit> list = work.UnitContainer.GetTypeListFilter<CharacterPopEvent>(BomType.UNIT_TYPE.EVENT);
			int enemyNum = 0;
			foreach (CharacterPopEvent e in list)
			{
				enemyNum += e.GetEnemyNum();
			}

			BattleResultData result = BomGameEngine.GetCommonWork().PlayData.battleResult;
			result.enemyNum = enemyNum;

			return true;
		}

		private bool Task_GC(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Runs after pre-loading and before the fade, so garbage from loading is collected
			// while the loading screen is still shown.
			System.GC.Collect();

			return true;
		}

		private bool Task_NextSequence(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Waits until the UI controller reports it is not blinded before hiding dummies and
			// starting the fade.
			if (!m_uiController.IsNotBlinded())
			{
				return false;
			}

			// プレイヤーダミーの表示抑制
			List<Player> sub_players = BomGameEngine.GetCommonWork().SubPlayer;
			// Null entries in the sub-player list are skipped rather than removed.
			foreach (Player p in sub_players)
			{
				if (p == null)
				{
					continue;
				}

				p.SetGraphicsEnable(false);
			}

			// The task completes at once; the sequence change to DummyNetGameSequence happens only
			// in the fade-out callback after 0.5 seconds.
			StartFadeOut(0.5f, () => 
			{
				GotoGameSequence();
			});
			return true;
		}

		/// <summary>
		/// Always returns false, so this task never finishes and updates the countdown on every
		/// frame the sequence is active.
		/// </summary>
		private bool Task_UpdateUI(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// The cast truncates, so a limit time of 4.7 shows as 4; a truncated value of 0 skips
			// the update and the last shown value remains.
			int remainingTime = (int)netBattleManager.GetConnectLimitTime();
			if (remainingTime == 0)
			{
				return false;
			}
			SetRemainingTime(remainingTime);

			return false;
		}

		/// <summary>
		/// Without tParam it waits one call; with tParam 10 calls 1 through 10 return false and
		/// call 11 returns true.
		/// </summary>
		private bool Task_WaitFrame(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			int frame = 1;

			if (tParam != null)
			{
				frame = (int)tParam;
			}
			if (nExecNum <= frame)
			{
				return false;
			}

			return true;
		}
	}
}
