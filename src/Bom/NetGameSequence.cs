/*
 * Runs one networked battle scene. OnInitialize builds the battle UI, sets the four chat-stamp
 * face icons and decides from the event switches whether an MFi pad may drive the player. When the
 * 1.2-second scene start finishes, OnStartScene queues tasks on a TaskManager, and OnUpdate runs
 * them every frame by numbered category. Category 0 watches for connection errors, category 1 runs
 * the ordered start-up chain and then the main loop, category 2 refreshes the latency indicator
 * and category 3 sends chat icons. Tasks return false while they still wait on a condition and
 * true once their step is done. PlayData.isGameStart, set in Task_StartGame, gates player input
 * both in Task_Main and in the pad handling in OnUpdate.
 */
using System;
using System.Collections.Generic;
using Garvetra.Bom.Net.Matching;
using LORBERIA;
using UnityEngine;
using USnd;

namespace Bom
{
	public class NetGameSequence : BomBattleSequenceBase
	{
		/// <summary>
		/// The category numbers passed to m_taskManager follow these values in order: ERROR 0,
		/// UPDATE 1, LATENCY_UI 2, CHAT_ICON 3, BOMB_UI 4. MAX_NUM, 5, matches the loop count in
		/// OnUpdate.
		/// </summary>
		private enum TASK_TYPE
		{
			ERROR,
			UPDATE,
			LATENCY_UI,
			CHAT_ICON,
			BOMB_UI,
			MAX_NUM
		}

		private BomUIController m_uiController;

		private UICanvas m_gameUI;

		private UIComponent m_buttonBom;

		private UIComponent m_buttonChat1;

		private UIComponent m_buttonChat2;

		private UIComponent m_buttonChat3;

		private UIComponent m_buttonChat4;

		/// <summary>
		/// Set only in OnInitialize. When true and the pad reports connected, OnUpdate maps pad
		/// input onto the player and the stamp buttons.
		/// </summary>
		private bool m_useMfi;

		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

		private MFiController m_MFiController = new MFiController();

		public NetGameSequence()
			: base(null)
		{
		}

		public NetGameSequence(object tParam)
			: base(tParam)
		{
		}

		/// <summary>
		/// Clearing category 3 first means a new stamp press replaces a chat task that has not run
		/// yet, rather than queueing behind it.
		/// </summary>
		protected override void OnButtonStamp(int index)
		{
			m_taskManager.RemoveCategory(3);
			m_taskManager.Add(3, Task_ChatIcon, index);
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			BomGameEngine instance = BomGameEngine.GetInstance();
			GameObject topGameObject = instance.GetTopGameObject();
			SaveData saveData = commonWork.SaveData;
			base.OnInitialize(tPreSeq);
			m_uiController = instance.GetUIController();
			m_gameUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.NGame"), topGameObject) as UICanvas;
			m_buttonBom = m_gameUI.GetUIComponent("Bom");
			m_buttonBom.SetInputEmulation("z");
			m_buttonChat1 = m_gameUI.GetUIComponent("button.Stamp1");
			m_buttonChat2 = m_gameUI.GetUIComponent("button.Stamp2");
			m_buttonChat3 = m_gameUI.GetUIComponent("button.Stamp3");
			m_buttonChat4 = m_gameUI.GetUIComponent("button.Stamp4");
			commonWork.GameUI = m_gameUI;
			MatchingGroup matchingGroup = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
			// Without a matching group the battle is set up with map level 0.
			int num = 0;
			if (matchingGroup != null)
			{
				num = matchingGroup.MapLevel;
			}
			InitializeBattleSequence(m_gameUI, false, num);
			// Player and character pop events stay off during the entry and ready phases;
			// Task_StartGame turns them back on.
			SetEventEnable<PlayerPopEvent>(false);
			SetEventEnable<CharacterPopEvent>(false);
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (commonWork.ClearCheckEvent != null)
			{
				int rule = netBattleManager.GetBattleInfo().Rule;
				commonWork.ClearCheckEvent.SetRuleType((BomType.RULE_TYPE)rule);
			}
			GetUtility.Vibrate(1000L, false);
			StageHeaderAssetData.StageHeaderData stageHeaderData = GetStageHeaderData();
			// A negative forceChatIcon means the stage does not override slot 0, so the saved
			// face1 is used. Task_ChatIcon applies the same rule when sending.
			if (stageHeaderData.forceChatIcon < 0)
			{
				m_uiController.SetFaceIcon(0, saveData.face1);
			}
			else
			{
				m_uiController.SetFaceIcon(0, stageHeaderData.forceChatIcon);
			}
			m_uiController.SetFaceIcon(1, saveData.face2);
			m_uiController.SetFaceIcon(2, saveData.face3);
			m_uiController.SetFaceIcon(3, saveData.face4);
			GameLevelFlow gameLevelFlow = instance.GetGameLevelFlow();
			BattleParameter nowLevelParameter = gameLevelFlow.GetNowLevelParameter<BattleParameter>();
			m_useMfi = false;
			if (nowLevelParameter != null)
			{
				// For Friend and Online battles, any switch whose value1 is "MfiOnline" enables
				// the pad. For any other battle type the first iteration breaks, so m_useMfi stays
				// false; it also stays false when the list is empty.
				foreach (CampaignData eventSwitch in commonWork.EventSwitchList)
				{
					string strA = eventSwitch.value1;
					if (nowLevelParameter.battleType == BattleParameter.BattleType.Friend)
					{
						if (!"MfiOnline".Equals(strA))
						{
							continue;
						}
					}
					else
					{
						if (nowLevelParameter.battleType != BattleParameter.BattleType.Online)
						{
							break;
						}
						if (!"MfiOnline".Equals(strA))
						{
							continue;
						}
					}
					m_useMfi = true;
					break;
				}
			}
			BomGameEngine.GetInstance().GetGAManager().LogBeginBattleEvent();
			BomGameEngine.GetInstance().GetGAManager().SetSending(false);
			BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume(USndDefine.Category.SE_BATTLE, 1.0f);
			// OnStartScene runs only after this scene start completes, so no task runs before
			// then.
			StartScene(1.2f, OnStartScene);
		}

		public override void OnUpdate()
		{
			// Categories run 0 to 4 in order each frame, so the error check in category 0 runs
			// before the category 1 chain in the same frame.
			int num = 5;
			for (int i = 0; i < num; i++)
			{
				m_taskManager.Execute(i, true);
			}
			// The pad is polled every frame even when m_useMfi is false, so its connection state
			// stays current.
			m_MFiController.SystemUpdate();
			if (m_useMfi && m_MFiController.IsConnected())
			{
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				Player player = commonWork.Player;
				if (m_uiController != null)
				{
					m_uiController.SetMfiConnectEnable(true);
				}
				// Only one direction is applied per frame, with priority UP, DOWN, LEFT, RIGHT.
				// Button or stick state both count. Control(1, n) uses 3 for up, 4 for down, 1 for
				// left and 2 for right, the same codes Task_Main uses.
				MFiController.MOVE_STATE moveState = m_MFiController.GetMoveState();
				// Movement and bombs need a started, unpaused game. The A, X, Y, L1 and R1
				// handling below is not gated this way.
				if (commonWork.PlayData.isGameStart && !commonWork.Player.IsPause())
				{
					if (m_MFiController.GetButton(MFiController.INPUT_STATE.UP) || moveState == MFiController.MOVE_STATE.UP)
					{
						player.Control(1, 3);
					}
					else if (m_MFiController.GetButton(MFiController.INPUT_STATE.DOWN) || moveState == MFiController.MOVE_STATE.DOWN)
					{
						player.Control(1, 4);
					}
					else if (m_MFiController.GetButton(MFiController.INPUT_STATE.LEFT) || moveState == MFiController.MOVE_STATE.LEFT)
					{
						player.Control(1, 1);
					}
					else if (m_MFiController.GetButton(MFiController.INPUT_STATE.RIGHT) || moveState == MFiController.MOVE_STATE.RIGHT)
					{
						player.Control(1, 2);
					}
					// The bomb is placed only on the press frame, and only while the on-screen
					// bomb button is active.
					if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.B) && m_buttonBom.gameObject.activeSelf)
					{
						player.Control(2, null);
					}
				}
				if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.A))
				{
					m_uiController.Click();
				}
				// X, Y, L1 and R1 click stamp buttons 1 to 4, so pad stamps go through the same UI
				// path as touch presses.
				if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.X) && m_buttonChat1 != null)
				{
					m_buttonChat1.Click();
				}
				if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.Y) && m_buttonChat2 != null)
				{
					m_buttonChat2.Click();
				}
				if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.L1) && m_buttonChat3 != null)
				{
					m_buttonChat3.Click();
				}
				if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.R1) && m_buttonChat4 != null)
				{
					m_buttonChat4.Click();
				}
			}
			else if (m_uiController != null)
			{
				// When the pad is disabled or disconnected, the connect indicator is switched off
				// every frame.
				m_uiController.SetMfiConnectEnable(false);
			}
		}

		public override void OnFixedUpdate()
		{
		}

		public override void OnParallelUpdate()
		{
		}

		public override void OnGUI()
		{
		}

		public override void OnParallelOnGUI()
		{
		}

		public override void OnTerminate()
		{
			// The network session is closed before the battle sequence is torn down.
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (netBattleManager != null)
			{
				netBattleManager.DisConnect(true);
			}
			TerminateBattleSequence();
			base.OnTerminate();
		}

		public override void OnSleep(Sequence tChildSeq)
		{
			base.OnSleep(tChildSeq);
		}

		public override void OnReturn(Sequence tChildSeq)
		{
			base.OnReturn(tChildSeq);
		}

		public override void OnEscape()
		{
		}

		protected override void OnApplicationPauseTrue()
		{
			base.OnApplicationPauseTrue();
		}

		protected override void OnApplicationPauseFalse()
		{
			base.OnApplicationPauseFalse();
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (netBattleManager != null)
			{
				// After the app resumes, a full sync is sent to the network session.
				netBattleManager.SendAllSync();
			}
		}

		private void OnStartScene()
		{
			// Category 1 tasks run one after another in the order added, so this list defines the
			// start-up order. The slot steps are present only when m_canUseSlot is set.
			m_taskManager.Add(0, Task_CheckError);
			m_taskManager.Add(1, Task_PlayerIn);
			m_taskManager.Add(1, Task_PlayerInWait);
			m_taskManager.Add(1, Task_Wait, 3f);
			if (m_canUseSlot)
			{
				m_taskManager.Add(1, Task_StartSlot);
				m_taskManager.Add(1, Task_WaitSlot);
			}
			m_taskManager.Add(1, Task_StartReady);
			m_taskManager.Add(1, Task_StartBattleWait);
			m_taskManager.Add(1, Task_StartBattleEnd);
			m_taskManager.Add(1, Task_StartGame);
			m_taskManager.Add(1, Task_SetBarrier);
			m_taskManager.Add(1, Task_Main);
			m_taskManager.Add(2, Task_UpdateLatencyUi);
		}

		private bool Task_PlayerIn(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			List<Player> subPlayer = commonWork.SubPlayer;
			GameObject unitEventObject = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();
			// nExecNum is 1 only on the first run, so the start-target event and the local
			// player's name plate are created once.
			if (nExecNum == 1 && unitEventObject != null)
			{
				GameObject gameObject = null;
				GameObject obj = new GameObject("GameStartTargetEvent");
				obj.transform.parent = unitEventObject.transform;
				obj.AddComponent<GameStartTargetEvent>();
				gameObject = new GameObject("GameStartNamePlateEvent_this");
				gameObject.transform.parent = unitEventObject.transform;
				PlayerNameEvent playerNameEvent = gameObject.AddComponent<PlayerNameEvent>();
				playerNameEvent.SetPlayer(commonWork.Player, PlayerNameEvent.WAIT_TYPE.PLAYER_ERASE);
			}
			// The task returns false until fExecSec reaches 3.0. After that it pops every sub
			// player with a smoke animation and gives each a name plate.
			if (fExecSec < 3.0f)
			{
				return false;
			}
			foreach (Player item in subPlayer)
			{
				item.StartPopAnimation(Character.POP_ANIM_TYPE.SMOKE, 3f);
				if (unitEventObject != null)
				{
					GameObject gameObject2 = new GameObject("GameStartNamePlateEvent");
					gameObject2.transform.parent = unitEventObject.transform;
					PlayerNameEvent playerNameEvent2 = gameObject2.AddComponent<PlayerNameEvent>();
					playerNameEvent2.SetPlayer(item, PlayerNameEvent.WAIT_TYPE.PLAYER_ERASE);
				}
			}
			return true;
		}

		private bool Task_PlayerInWait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			List<Player> subPlayer = BomGameEngine.GetCommonWork().SubPlayer;
			// Any sub player not yet popped holds the chain. An empty list finishes at once.
			foreach (Player item in subPlayer)
			{
				if (!item.IsPoped())
				{
					return false;
				}
			}
			return true;
		}

		private bool Task_StartSlot(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			return true;
		}

		private bool Task_WaitSlot(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			// Stops the BGM category before the ready phase; Task_StartGame starts the music again
			// through PlayBgm.
			BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USndDefine.Category.BGM);
			return true;
		}

		private bool Task_StartReady(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// The first run sends ready, shows the waiting-player pop and adds the optional
			// barrier-through, glass and fire-radar events.
			if (nExecNum == 1)
			{
				netBattleManager.SendReady();
				m_uiController.StartBattlePop(BomUIController.BattlePopType.WaitingPlayer);
				CommonWork commonWork = BomGameEngine.GetCommonWork();
				PlayData playData = commonWork.PlayData;
				StageHeaderAssetData.StageHeaderData stageHeaderData = GetStageHeaderData();
				GameObject unitEventObject = commonWork.MainBackGround.GetUnitEventObject();
				if (unitEventObject != null)
				{
					GameObject gameObject = null;
					if (playData.canUseInvincible)
					{
						gameObject = new GameObject("BarrierThroughEvent");
						gameObject.transform.parent = unitEventObject.transform;
						gameObject.AddComponent<BarrierThroughEvent>();
					}
					if (playData.canUseGlass)
					{
						gameObject = new GameObject("ThroughGlassEvent");
						gameObject.transform.parent = unitEventObject.transform;
						gameObject.AddComponent<ThroughGlassEvent>();
					}
					// The radar flag comes from the battle info, but in Online battles it is
					// replaced by playData.canUseExplosionScope.
					bool useFireRadar = netBattleManager.GetBattleInfo().UseFireRadar;
					BattleParameter nowLevelParameter = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
					if (nowLevelParameter.battleType == BattleParameter.BattleType.Online)
					{
						useFireRadar = playData.canUseExplosionScope;
					}
					if (useFireRadar)
					{
						gameObject = new GameObject("FireRadarEvent");
						gameObject.transform.parent = unitEventObject.transform;
						FireRadarEvent fireRadarEvent = gameObject.AddComponent<FireRadarEvent>();
						fireRadarEvent.SetColor(stageHeaderData.raderColor);
					}
				}
				foreach (Player subPlayer in commonWork.SubPlayer)
				{
					if (subPlayer == null)
					{
						continue;
					}
					subPlayer.SetGraphicsEnable(true);
				}
			}
			else if (nExecNum % 30 == 0)
			{
				// Ready is sent again on every 30th run (30, 60, 90 ...) until the connection
				// state advances.
				netBattleManager.SendReady();
			}
			NetBattleManager.ConnectInfo connectInfo = netBattleManager.GetConnectInfo();
			// This compares against the enum's order, so GAME_READY and every later state,
			// including GAME, pass.
			if (connectInfo.connectState < NetBattleManager.CONNECT_STATE.GAME_READY)
			{
				return false;
			}
			BomUIController.BattlePopType tBattlePopType = BomUIController.BattlePopType.StageStart;
			// If the state has already reached GAME, only the waiting pop is closed. Otherwise the
			// stage-start pop also begins, and Task_StartBattleWait holds it.
			if (connectInfo.connectState == NetBattleManager.CONNECT_STATE.GAME)
			{
				m_uiController.EndBattlePop(BomUIController.BattlePopType.WaitingPlayer);
			}
			else
			{
				m_uiController.EndBattlePop(BomUIController.BattlePopType.WaitingPlayer);
				m_uiController.StartBattlePop(tBattlePopType);
			}
			return true;
		}

		private bool Task_StartBattleWait(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BomUIController.BattlePopType tBattlePopType = BomUIController.BattlePopType.StageStart;
			// The task finishes at once if the stage-start pop is not running or the state is
			// already GAME.
			if (!m_uiController.IsStartBattlePop(tBattlePopType))
			{
				return true;
			}
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			if (netBattleManager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.GAME)
			{
				return true;
			}
			// Once the pop animation reaches 0.87, its speed is set to 0, freezing it until the
			// state becomes GAME. Task_StartBattleEnd restores speed 1.
			if (m_uiController.GetBattlePopTime(tBattlePopType) >= 0.87f)
			{
				m_uiController.SetBattlePopAnimationSpeed(tBattlePopType, 0f);
			}
			return false;
		}

		private bool Task_StartBattleEnd(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			BomUIController.BattlePopType tBattlePopType = BomUIController.BattlePopType.StageStart;
			m_uiController.SetBattlePopAnimationSpeed(tBattlePopType, 1f);
			return true;
		}

		private bool Task_StartGame(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			Player player = commonWork.Player;
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// Slot power-up items are applied only when the slot is usable and a local player
			// exists. Each entry maps an item type to its Item.Param value.
			if (CanUseSlot() && player != null)
			{
				SlotResultData slotData = GetSlotData();
				Dictionary<BomType.ITEM_TYPE, int> powerupItems = slotData.GetPowerupItems();
				foreach (KeyValuePair<BomType.ITEM_TYPE, int> item in powerupItems)
				{
					player.SetItem(item.Key, new Item.Param(item.Value));
				}
				m_uiController.UpdateBattlePlayerStatus(null);
			}
			// Pop events disabled in OnInitialize are enabled again here.
			SetEventEnable<PlayerPopEvent>(true);
			SetEventEnable<CharacterPopEvent>(true);
			GameObject topGameObject = BomGameEngine.GetInstance().GetTopGameObject();
			topGameObject.AddComponent<CharacterPauseUpdater>();
			CharacterPauseUpdater component = topGameObject.GetComponent<CharacterPauseUpdater>();
			if (component != null)
			{
				component.Finish();
			}
			PlayBgm();
			foreach (Player subPlayer in commonWork.SubPlayer)
			{
				if (subPlayer == null)
				{
					continue;
				}
				subPlayer.SetGraphicsEnable(true);
			}
			IList<GameUnit> typeList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
			// Any block found in layer 0 of a player's cell is destroyed locally. When the network
			// manager exists, the destroy is also sent.
			foreach (Player item2 in typeList)
			{
				MapCell cell = commonWork.Map.GetCell(item2.GetCellPosition());
				if (cell == null)
				{
					continue;
				}
				Block unit = cell.GetUnit<Block>(0);
				if (!(unit == null))
				{
					unit.DestroyUnitGameObject();
					if (netBattleManager != null)
					{
						netBattleManager.SendDestroy(unit);
					}
				}
			}
			BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume(USndDefine.Category.SE_BATTLE, 1.0f);
			// From here Task_Main and the pad handling accept input. ClearControl drops any
			// control left over from before the start.
			commonWork.PlayData.isGameStart = true;
			commonWork.Player.ClearControl();
			return true;
		}

		private bool Task_SetBarrier(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			IList<GameUnit> typeList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
			Item.Param param = new Item.Param(BomType.ITEM_TYPE.BARRIER);
			// The barrier's default time minus the elapsed game time gives its remaining length.
			// For example, a default time of 5 and an elapsed time of 2 give every player a 3
			// barrier at the default power. If the result is not positive, no barrier is set.
			float num = param.time - (float)commonWork.GameTimer.GetNowTime();
			if (0f < num)
			{
				foreach (Player item in typeList)
				{
					item.SetItem(BomType.ITEM_TYPE.BARRIER, new Item.Param(num, param.pow));
				}
			}
			return true;
		}

		private bool Task_Main(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// The battle sequence is updated every frame, even when the checks below return early.
			UpdateBattleSequence();
			Player player = commonWork.Player;
			// Returning false keeps this task running for the rest of the scene; it never
			// finishes.
			if (player == null || !player.gameObject.activeSelf)
			{
				return false;
			}
			// A null PlayData is treated as started.
			if (commonWork.PlayData != null && !commonWork.PlayData.isGameStart)
			{
				return false;
			}
			BomController bomController = commonWork.BomController;
			if (bomController != null)
			{
				if (bomController.IsInputed(BomController.INPUT_STATE.UP))
				{
					player.Control(1, 3);
				}
				else if (bomController.IsInputed(BomController.INPUT_STATE.DOWN))
				{
					player.Control(1, 4);
				}
				else if (bomController.IsInputed(BomController.INPUT_STATE.LEFT))
				{
					player.Control(1, 1);
				}
				else if (bomController.IsInputed(BomController.INPUT_STATE.RIGHT))
				{
					player.Control(1, 2);
				}
				if (m_buttonBom.IsDown())
				{
					player.Control(2, null);
				}
			}
			foreach (Player subPlayer in commonWork.SubPlayer)
			{
				// Every frame, graphics are turned back on for each sub player that is neither
				// erased nor dead.
				if (subPlayer.IsErase() || subPlayer.IsDead())
				{
					continue;
				}
				subPlayer.SetGraphicsEnable(true);
			}
			return false;
		}

		private bool Task_CheckError(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			string message = string.Empty;
			BomUIController.BattleNetworkState networkState = BomUIController.BattleNetworkState.Bad;
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			NetBattleManager.ConnectInfo connectInfo = netBattleManager.GetConnectInfo();
			if (connectInfo.connectState == NetBattleManager.CONNECT_STATE.ERROR)
			{
				message = connectInfo.errorMessage;
				networkState = BomUIController.BattleNetworkState.Bad;
			}
			// The message stays empty unless the state is ERROR. An ERROR state with an empty
			// errorMessage is therefore treated as no error.
			if (message.Equals(string.Empty))
			{
				return false;
			}
			// Every queued task is removed, including the start chain and the main loop, so the
			// battle stops updating while the popup is shown.
			m_taskManager.RemoveAll();
			BomUIController instance = BomGameEngine.GetInstance().GetUIController();
			instance.SetBattleNetworkState(networkState);
			// Closing the popup starts the blind, and when the blind finishes the sequence changes
			// to HomeSequence.
			PopupSequence.OpenErrorPopup(message, delegate
			{
				StartBlind(delegate
				{
					SequenceManager instance2 = BomGameEngine.GetInstance().GetSequenceManager();
					instance2.Change(new HomeSequence());
				});
			});
			return true;
		}

		private bool Task_ChatIcon(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			int num = 0;
			if (tParam != null)
			{
				num = (int)tParam;
			}
			int value = 0;
			SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
			int num2 = saveData.face1;
			StageHeaderAssetData.StageHeaderData stageHeaderData = GetStageHeaderData();
			if (0 <= stageHeaderData.forceChatIcon)
			{
				num2 = stageHeaderData.forceChatIcon;
			}
			if (saveData != null)
			{
				// Index 0 and any out-of-range index send face1, or the stage's forced icon when
				// that is 0 or more. Indexes 1 to 3 send face2 to face4; for example, index 2
				// sends face3.
				switch (num)
				{
				default:
					value = num2;
					break;
				case 0:
					value = num2;
					break;
				case 1:
					value = saveData.face2;
					break;
				case 2:
					value = saveData.face3;
					break;
				case 3:
					value = saveData.face4;
					break;
				}
			}
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			// The icon is sent only during a network battle.
			if (netBattleManager != null && netBattleManager.IsNetworkBattle())
			{
				netBattleManager.SendChatIcon(value);
			}
			return true;
		}

		private bool Task_UpdateLatencyUi(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
		{
			NetBattleManager netBattleManager = BomGameEngine.GetInstance().GetNetBattleManager();
			NetBattleManager.LATENCY_STATE latencyState = netBattleManager.GetLatencyState();
			// The task always returns false, so it keeps refreshing for the whole scene.
			// NO_CONNECT or ERROR shows Disconnected.
			if (netBattleManager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.NO_CONNECT || netBattleManager.GetConnectInfo().connectState == NetBattleManager.CONNECT_STATE.ERROR)
			{
				m_uiController.SetBattleNetworkState(BomUIController.BattleNetworkState.Disconnected);
				return false;
			}
			// WARNING shows Bad. NORMAL and any other latency state show Good.
			switch (latencyState)
			{
			default:
				m_uiController.SetBattleNetworkState(BomUIController.BattleNetworkState.Good);
				break;
			case NetBattleManager.LATENCY_STATE.NORMAL:
				m_uiController.SetBattleNetworkState(BomUIController.BattleNetworkState.Good);
				break;
			case NetBattleManager.LATENCY_STATE.WARNING:
				m_uiController.SetBattleNetworkState(BomUIController.BattleNetworkState.Bad);
				break;
			}
			return false;
		}
	}
}
