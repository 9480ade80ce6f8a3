/*
 * Runs the friend-room waiting screen: it builds the lobby UI, opens a MatchingSocketClient to the
 * lobby host and port in the room data, and mirrors the room's players, stage and fire-radar
 * setting as the server reports them. Socket events are handed to Invoke and then to handlers that
 * update m_matchingGroup and redraw through UpdateSceneUI. The host (isParent) pushes stage and
 * fire-radar changes with SendChangeMap and requests the battle start. Members adopt the values
 * that the server's entry and map-change events carry. m_state decides which actions may run: it
 * stays Connecting for the whole wait, becomes BeginBattle when a start is requested, and becomes
 * Connected only when the server confirms, which hands over to NetGameLoadingSequence; leaving
 * without a battle goes through GotoFriendMatchingPreparationSequence.
 */
using UnityEngine;
using LORBERIA;
using Jp.Garvetra.Unity;
using Garvetra.Bom.Net;
using Garvetra.Bom.Net.Matching;
using Garvetra.Bom.Net.Matching.Commands;

namespace Bom
{
	public class FriendMatchingSequence : BomSequenceBase
	{
		/// <summary>
		/// Arguments carried through the sequence manager: ChangeSequence fills them and
		/// OnInitialize reads them back with GetParam. lastMatchingGroup and isLastRandomStage let
		/// the host's first Matching call reuse an earlier group's stage and fire-radar values
		/// instead of the new group's.
		/// </summary>
		public class ParamsInfo
		{
			public bool isParent;
			public RoomData roomData;
			public FriendMatchingPreparationSequence.PrepareInfo prepareInfo;
			public MatchingGroup lastMatchingGroup;
			public bool isLastRandomStage;
		}

		/// <summary> 処理フェーズ 接続開始 </summary>
		public const int PHASE_CONNECTING = 1;
		/// <summary> 処理フェーズ マッチング中 </summary>
		public const int PHASE_MATCHING = 2;
		/// <summary> 処理フェーズ 接続完了 </summary>
		public const int PHASE_FINISHED = 3;
		/// <summary> 処理フェーズ 切断中 </summary>
		public const int PHASE_DISCONNECTING = 4;
		/// <summary> ランダムステージのシチュエーションID </summary>
		public const int RANDOM_SITUATION_ID = 0;

		enum State
		{
			/// <summary> 接続可 </summary>
			Connectable = 0,
			/// <summary> 接続中 </summary>
			Connecting,
			/// <summary> 接続完了 </summary>
			Connected,
			/// <summary> 切断中 </summary>
			Disconnecting,
			/// <summary> ゲーム開始要求中 </summary>
			BeginBattle,
		}

		/// <summary>
		/// Task slots run by OnUpdate, where MAX_NUM is the number of slots.
		/// </summary>
		enum TASK_TYPE : int
		{
			SYSTEM = 0,  ///< システムの終了
			MAX_NUM,
		}

		private ParamsInfo m_paramsInfo;

		private BomUIController m_uiController;

		// Prepare UI
		private UICanvas m_prepareUI;
		private UIComponent m_imageTitleHost;
		private UIComponent m_imageTitleMember;
		private UIComponent m_parent;
		private UIComponent m_child;
		private UIComponent m_textRoomNo;
		private UIComponent m_textRoomNumber;
		private UIComponent m_buttonChangeStage;
		private UIComponent m_toggleFlameGuide;
		private UIComponent m_imageStageParent;
		private UIComponent m_textStageParent;
		private UIComponent m_imageStage;
		private UIComponent m_textStage;
		private UIComponent m_flameGuideOn;
		private UIComponent m_flameGuideOff;
		private UIComponentList m_player;
		private UIComponentList m_imagePlayer;
		private UIComponentList m_imagePrizewinner;
		private UIComponentList m_textPlayerName;
		private UIComponentList m_textPlayerLevel;
		private UIComponent m_buttonOk;
		private UIComponent m_buttonBack;
		private UIComponent m_buttonShowPWParent;
		private UIComponent m_buttonShowPWChild;

		/// <summary>
		/// Decides whether connect, disconnect and battle-start actions may run; it stays
		/// Connecting from the socket connect until a battle start or a halt.
		/// </summary>
		private State m_state;

		private MatchingSocketClient m_socket;
		private TaskManager m_taskManager = new TaskManager(10, 50, 1000);
		private bool m_useFireRader;
		/// <summary>
		/// -1 means no stage has been chosen yet, and UpdateSceneUI hides the stage image and rule
		/// text while it is negative.
		/// </summary>
		private int m_situationId = -1;
		private bool m_isRandomStage;
		/// <summary>
		/// Latest group snapshot from the server. It is null until the first entry event and is
		/// cleared again by StartConnect.
		/// </summary>
		private MatchingGroup m_matchingGroup;

		/// <summary>
		/// Set when GotoFriendMatchingPreparationSequence starts leaving, so repeated halts or
		/// disconnect events cannot queue a second room clear and scene change.
		/// </summary>
		private bool m_isGone;

		#region 基本メソッド

		public FriendMatchingSequence()
			: base(null)
		{
		}

		public FriendMatchingSequence(object tParam)
			: base(tParam)
		{
		}

		/// <summary>
		/// Starts this sequence with the given arguments packed into a ParamsInfo; the optional
		/// last-group values are read only on the host path in Matching.
		/// </summary>
		public static void ChangeSequence(bool isParent, RoomData roomData, FriendMatchingPreparationSequence.PrepareInfo prepareInfo = null, MatchingGroup lastMatchingGroup = null, bool isLastRandomStage = false)
		{
			ParamsInfo param = new ParamsInfo();
			param.isParent = isParent;
			param.roomData = roomData;
			param.prepareInfo = prepareInfo;
			param.lastMatchingGroup = lastMatchingGroup;
			param.isLastRandomStage = isLastRandomStage;

			// シーケンスの始まり
			BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingSequence(param));
		}

		public override void OnInitialize(Sequence tPreSeq)
		{
			var engine = BomGameEngine.GetInstance();

			// A missing or mistyped parameter falls back to a default ParamsInfo, which makes this
			// a member (isParent false) with no prepare info and no earlier group.
			m_paramsInfo = GetParam() as ParamsInfo;
			if(m_paramsInfo == null)
			{
				// No Param
				m_paramsInfo = new ParamsInfo();
			}

			base.OnInitialize(tPreSeq);

			SanityDestroyNGameUI();

			BomGameEngine.GetInstance().SetSleepEnable(false);

			// Empties the shared PlayData before this room is set up.
			BomGameEngine.GetCommonWork().PlayData.Clear();

			m_uiController = engine.GetUIController();

			// Preparation

			m_prepareUI = InstantiateSceneUI("UI.FMatching");

			m_imageTitleHost = m_prepareUI.GetUIComponent("image.Title_host");
			m_imageTitleMember = m_prepareUI.GetUIComponent("image.Title_member");

			m_parent = m_prepareUI.GetUIComponent("Parent");
			m_parent = m_prepareUI.GetUIComponent("Parent");
			m_child = m_prepareUI.GetUIComponent("Child");

			m_textRoomNo = m_prepareUI.GetUIComponent("text.RoomNo");
			m_textRoomNumber = m_prepareUI.GetUIComponent("text.RoomNumber");

			m_buttonChangeStage = m_prepareUI.GetUIComponent("button.ChangeStage");

			m_toggleFlameGuide = m_prepareUI.GetUIComponent("toggle.FlameGuide");

			m_imageStageParent = m_prepareUI.GetUIComponent("image.StageParent");
			m_textStageParent = m_prepareUI.GetUIComponent("text.StageParent");
			m_imageStage = m_prepareUI.GetUIComponent("image.Stage");
			m_textStage = m_prepareUI.GetUIComponent("text.Stage");

			m_flameGuideOn = m_prepareUI.GetUIComponent("FlameGuide.On");
			m_flameGuideOff = m_prepareUI.GetUIComponent("FlameGuide.Off");

			m_player = m_prepareUI.GetUIComponentList("player");
			m_imagePlayer = m_prepareUI.GetUIComponentList("image.player");
			m_imagePrizewinner = m_prepareUI.GetUIComponentList("image.Prizewinner");
			m_textPlayerName = m_prepareUI.GetUIComponentList("text.playerName");
			m_textPlayerLevel = m_prepareUI.GetUIComponentList("text.playerLevel");

			m_buttonOk = m_prepareUI.GetUIComponent("button.Ok");
			m_buttonBack = m_prepareUI.GetUIComponent("button.Back");
			m_buttonShowPWParent = m_prepareUI.GetUIComponent("button.ShowPasswordParent");
			m_buttonShowPWChild = m_prepareUI.GetUIComponent("button.ShowPasswordChild");

			// Both password buttons share one handler, which toasts the room's pass phrase.
			m_toggleFlameGuide.SetOnToggleValueChangedEvent(OnToggleFrameGuide);
			m_buttonChangeStage.AddDecideEventListener(OnButtonChangeStage);
			m_buttonOk.AddDecideEventListener(OnButtonOk);
			m_buttonBack.AddDecideEventListener(OnButtonBack);
			m_buttonShowPWParent.AddDecideEventListener(OnButtonShowPassWord);
			m_buttonShowPWChild.AddDecideEventListener(OnButtonShowPassWord);

			// SetItemFriendLock(true) is applied and the item UI is reset, then restored from
			// prepareInfo when one was passed; OnTerminate writes it back with SaveItemUI.
			InitializeItemUI(m_prepareUI);
			SetItemFriendLock(true);
			ResetItemUI();

			if (m_paramsInfo.prepareInfo != null)
			{
				var prepareInfo = m_paramsInfo.prepareInfo;
				SetItemUI(prepareInfo.useGlass, prepareInfo.useSuit, prepareInfo.useSlot);
			}

			// Player rows and stage widgets start blank; UpdateSceneUI fills them only once a
			// matching group exists.
			m_imagePlayer.Select(-1);
			m_imagePrizewinner.Select(-1);
			m_textPlayerName.SetText(string.Empty);
			m_textPlayerLevel.SetText(string.Empty);
			m_flameGuideOn.SetVisibility(false);
			m_flameGuideOff.SetVisibility(false);
			m_imageStageParent.SetVisibility(false);
			m_textStageParent.SetVisibility(false);
			m_imageStage.SetVisibility(false);
			m_textStage.SetVisibility(false);

			m_uiController.PlayBGM(USnd.USndDefine.Label.BG_MENU);

			// The socket is opened before the first redraw. With no group yet, that redraw only
			// sets the title, the parent/child panels and the room number.
			StartConnect();

			OnUpdateSceneUI();

			// After the scene starts, a host sees the friend tutorial unlock popup once; the flag
			// is set and saved before the popup opens.
			StartScene(delegate()
			{
				if (m_paramsInfo.isParent)
				{
					var saveData = BomGameEngine.GetCommonWork().SaveData;
					if (!saveData.friendTutorial)
					{
						saveData.friendTutorial = true;
						saveData.Save();
						PopupSequence.OpenUnlockPopup(UnlockAssetData.Id.FriendTutorial);
					}
				}
			});
		}

		public override void OnUpdate()
		{
			// Executes every task slot below MAX_NUM in order each frame.
			int tTaskNum = (int)TASK_TYPE.MAX_NUM;
			for (int i = 0; i < tTaskNum; i++)
			{
				m_taskManager.Execute(i);
			}
		}

		public override void OnTerminate()
		{
			base.OnTerminate();

			SaveItemUI();

			// ResetSocket keeps one live client for the sequence's whole life, so that client is
			// disposed here.
			m_socket.Dispose();
		}

		protected override void OnApplicationPauseTrue()
		{
		}

		protected override void OnApplicationPauseFalse()
		{
		}

		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();
			UpdateSceneUI(false);
		}

		/// <summary>
		/// Redraws the lobby from m_paramsInfo and m_matchingGroup. UpdateMatching and Connected
		/// pass true, which leaves the stage image and rule text as they were; the entry and
		/// map-change paths go through ChangeMap with false, so the stage is redrawn.
		/// </summary>
		public void UpdateSceneUI(bool isUpdateWhenConnected)
		{
			m_uiController.EnableBg();
			m_uiController.DisableUserStatus();

			UpdateItemUI();

			// A member still shows the host title when any player in the group has IsDealer set;
			// with no group yet, a member sees the member title.
			bool isHost = false;
			if (m_paramsInfo.isParent)
			{
				isHost = true;
			}
			else
			{
				if (m_matchingGroup != null)
				{
					foreach (var player in m_matchingGroup.Players)
					{
						if (player.IsDealer)
						{
							isHost = true;
							break;
						}
					}
				}
			}
			m_imageTitleHost.SetVisibility(isHost);
			m_imageTitleMember.SetVisibility(!isHost);

			m_parent.SetVisibility(m_paramsInfo.isParent);
			m_child.SetVisibility(!m_paramsInfo.isParent);

			// While GetNicoManger reports publishing, the pass phrase is hidden and the
			// show-password buttons reveal it as a toast on demand.
			if (!BomGameEngine.GetInstance().GetNicoManger().IsPublishing())
			{
				m_textRoomNo.SetVisibility(true);
				m_textRoomNumber.SetVisibility(true);
				m_textRoomNo.SetText(m_paramsInfo.roomData.passPhrase);
				m_textRoomNumber.SetText(m_paramsInfo.roomData.passPhrase);
				m_buttonShowPWParent.SetVisibility(false);
				m_buttonShowPWChild.SetVisibility(false);
			}
			else
			{
				m_textRoomNo.SetVisibility(false);
				m_textRoomNumber.SetVisibility(false);
				m_buttonShowPWParent.SetVisibility(true);
				m_buttonShowPWChild.SetVisibility(true);
			}

			// Without a group there is nothing to list, and the OK button keeps the state that
			// Connect gave it.
			if (m_matchingGroup == null)
			{
				return;
			}

			var players = m_matchingGroup.Players;
			// This device's own player ID, used to colour its slot with COLOR_ME.
			long myPlayerId = BomGameEngine.GetCommonWork().ServerData.userAuthData.GetPlayerIdLong();

			// プレイヤー
			for (var i = 0; i < m_player.Count; i++)
			{
				UnityEngine.UI.Image image = m_player[i].GetImage();
				if (image != null)
				{
					if (i < players.Count)
					{
						image.color = (myPlayerId == players[i].BasicParams.PlayerID) ? BomType.DATA.COLOR_ME : BomType.DATA.COLOR_DEFAULT;
					}
					else
					{
						image.color = BomType.DATA.COLOR_DEFAULT;
					}
				}
			}

			// プレイヤーアイコン
			for (var i = 0; i < m_imagePlayer.Count; i++)
			{
				if (i < players.Count)
				{
					var asset = AvatarAssetData.GetAsset(players[i].Status.AvatarAssetID);
					m_imagePlayer[i].SetVisibility(true);
					m_imagePlayer[i].SetImage(asset.smallAvatarImage);
				}
				else
				{
					m_imagePlayer[i].SetVisibility(false);
				}
			}

			// プレイヤー認定称号
			for (var i = 0; i < m_imagePrizewinner.Count; i++)
			{
				if (i < players.Count)
				{
					var comp = m_imagePrizewinner[i] as BomUIComponent;
					if (comp != null)
					{
						int iconID = players[i].BasicParams.IconID;

						comp.SetPlayerIconImage(iconID);

					}
				}
				else
				{
					m_imagePrizewinner[i].SetVisibility(false);
				}
			}

			// プレイヤー名前
			for (var i = 0; i < m_textPlayerName.Count; i++)
			{
				if (i < players.Count)
				{
					var name = players[i].BasicParams.Name;
					m_textPlayerName[i].SetVisibility(true);
					m_textPlayerName[i].SetText(name);
				}
				else
				{
					m_textPlayerName[i].SetVisibility(false);
				}
			}

			// プレイヤーレベル
			for (var i = 0; i < m_textPlayerLevel.Count; i++)
			{
				if (i < players.Count)
				{
					// The rank text is built from rank type and value by GetUtility.GetRankName.
					var rankType = players[i].BasicParams.RankType;
					var rankVar = players[i].BasicParams.RankVar;
					m_textPlayerLevel[i].SetVisibility(true);
					m_textPlayerLevel[i].SetText(GetUtility.GetRankName(rankType, rankVar));
				}
				else
				{
					m_textPlayerLevel[i].SetVisibility(false);
				}
			}

			// ミックスルール
			if (!isUpdateWhenConnected)
			{
				// The asset lookup runs before the range check, so it also runs for the initial
				// -1; a negative ID or a null asset hides all four stage widgets. The parent and
				// child widgets show the same thumbnail and rule name.
				var battleSituationData = BattleSituationAssetData.GetAsset(m_situationId);
				if (m_situationId >= 0 && battleSituationData != null)
				{
					m_imageStageParent.SetVisibility(true);
					m_textStageParent.SetVisibility(true);
					m_imageStage.SetVisibility(true);
					m_textStage.SetVisibility(true);

					m_imageStageParent.SetImage(battleSituationData.stageThumbnail);
					m_textStageParent.SetText(battleSituationData.ruleName);
					m_imageStage.SetImage(battleSituationData.stageThumbnail);
					m_textStage.SetText(battleSituationData.ruleName);
				}
				else
				{
					m_imageStageParent.SetVisibility(false);
					m_textStageParent.SetVisibility(false);
					m_imageStage.SetVisibility(false);
					m_textStage.SetVisibility(false);
				}
			}

			// フレームガイド
			m_flameGuideOn.SetVisibility(m_useFireRader);
			m_flameGuideOff.SetVisibility(!m_useFireRader);

			// Starting needs at least two players, so a player alone in the room leaves OK
			// disabled.
			m_buttonOk.SetComponentInteractable(players.Count > 1);
		}

		#endregion

		#region Connect / Disconnect

		/// <summary>
		/// Replaces any socket and starts a fresh join. With isReconnect, a socket that exists and
		/// is not disconnected is kept, and nothing else happens.
		/// </summary>
		void StartConnect(bool isReconnect = false)
		{
			if (isReconnect && m_socket != null && !m_socket.IsDisconnected)
			{
				return;
			}

			ResetSocket();

			m_state = State.Connectable;
			// With the group dropped, the redraw below stops before the player rows, stage and OK
			// button, and the next entry event supplies a fresh group.
			m_matchingGroup = null;

			OnUpdateSceneUI();

			Connect();
		}

		void Connect()
		{
			// Only a Connectable sequence connects. OK stays disabled until UpdateSceneUI sees
			// more than one player.
			if (m_state != State.Connectable)
			{
				return;
			}

			m_buttonOk.SetComponentInteractable(false);

			Connecting();
		}

		void Connecting()
		{
			// The state moves to Connecting before the connect call, so an exception thrown here
			// still reaches HaltConnect, which ignores a Connectable state. The web session ID is
			// used as the lobby key.
			m_state = State.Connecting;

			var lobbyHost = m_paramsInfo.roomData.lobbyHost;
			var lobbyPort = (ushort)m_paramsInfo.roomData.lobbyPort;
			var lobbyKey = Garvetra.Wt.WebApi.SessionID;

			try
			{
				// isTreat 0 selects FRIEND_NORMAL and any other value selects FRIEND_TREAT;
				// GotoNetGameLoadingSequence makes the same choice.
				var battleType = m_paramsInfo.roomData.isTreat == 0 ? BattleType.FRIEND_NORMAL : BattleType.FRIEND_TREAT;
				m_socket.JoinParams.BattleType = battleType;
				m_socket.JoinParams.PassCode = (uint)m_paramsInfo.roomData.passCode;
				m_socket.Connect(lobbyHost, lobbyPort, lobbyKey);
			}
			catch (System.Exception ex)
			{
				// マッチング処理中
				HaltConnectWithMessage("lang:matching.exception", ex.ToString());
			}
		}

		/// <summary>
		/// Handles an entry event. The host answers every entry by resending its stage and
		/// fire-radar choice through SendChangeMap, while a member adopts the group's map only when
		/// the player who entered is itself.
		/// </summary>
		void Matching(MatchingGroup matchingGroup, MatchingPlayer player)
		{
			m_matchingGroup = matchingGroup;

			if (m_paramsInfo.isParent)
			{
				var situationId = (int)matchingGroup.MapSituationID;
				var fireRader = matchingGroup.FireRadar;
				// An earlier group's settings are used once: the field is cleared, so later
				// entries resend the values the group reports. When isLastRandomStage is set, the
				// ID becomes RANDOM_SITUATION_ID instead of that group's MapSituationID.
				if (m_paramsInfo.lastMatchingGroup != null)
				{
					var lastMatchingGroup = m_paramsInfo.lastMatchingGroup;
					m_paramsInfo.lastMatchingGroup = null;

					situationId = (int)lastMatchingGroup.MapSituationID;
					fireRader = lastMatchingGroup.FireRadar;
					if (m_paramsInfo.isLastRandomStage)
					{
						situationId = RANDOM_SITUATION_ID;
					}
				}
				SendChangeMap(situationId, fireRader);
			}
			else if (player.BasicParams.PlayerID == BomGameEngine.GetCommonWork().ServerData.userAuthData.GetPlayerIdLong())
			{
				ChangeMap(m_matchingGroup);

				// When UseChildFull is on and the room has four or more players but none of them
				// is the dealer, the member leaves with ENTRY_FAILED before any redraw.
				if (BomUIComponent.UseChildFull())
				{
					var players = m_matchingGroup.Players;
					if ((players != null) && (players.Count >= 4))
					{
						//　誰かホストなら中断
						bool isDealer = false;
						for (int i = 0; i < players.Count; i++)
						{
							isDealer |= players[i].IsDealer;
						}
						if (!isDealer)
						{
							DisconnectWithError("lang:matching.ENTRY_FAILED");
							return;
						}
					}
				}
			}
			OnUpdateSceneUI();
		}

		/// <summary>
		/// Runs when the server confirms the battle start. The group is applied with
		/// isUpdateWhenConnected true, so the stage widgets keep their last drawing while the
		/// loading transition begins.
		/// </summary>
		void Connected(MatchingGroup matchingGroup)
		{
			if (m_paramsInfo.isParent)
			{
				BomSocial.Unlocking("ACHIEVEMENT_ID_PLACEHOLDER");
			}

			m_state = State.Connected;
			m_matchingGroup = matchingGroup;

			ChangeMap(m_matchingGroup, true);

			GotoNetGameLoadingSequence();
		}

		/// <summary> エラーメッセージを表示して通信を中断します </summary>
		void HaltConnectWithMessage(EntryFailState state)
		{
			// Only FULL has its own message; every other failure state maps to ENTRY_FAILED.
			string message = "lang:matching.ENTRY_FAILED";

			switch (state)
			{
				case EntryFailState.FULL:
					message = "lang:matching.ROOM_FULL";
					break;
			}

			HaltConnectWithMessage(message, null);
		}

		/// <summary> エラーメッセージを表示して通信を中断します </summary>
		void HaltConnectWithMessage(string message, string debugMessage = null)
		{
			// A null message means a silent halt with no popup. A lang: key is resolved to text,
			// and a key that resolves to null falls back to the matching.exception text.
			if (message != null)
			{
				if (message.StartsWith("lang:"))
				{
					message = UIController.GetLang(message);
					if (message == null)
					{
						message = UIController.GetLang("lang:matching.exception");
					}
				}
				var webApiError = new BomWebApiError(message);
				webApiError.DebugMessage = debugMessage;

				HaltConnect(webApiError);
			}
			else
			{
				HaltConnect(null);
			}
		}

		/// <summary> 通信を中断します </summary>
		void HaltConnect(BomWebApiError err)
		{
			// Connectable means the socket was already reset or never used, so a second halt from
			// a later callback does nothing.
			if (m_state == State.Connectable)
			{
				return;
			}

			// An error outside Disconnecting shows a popup first and resets only when the popup
			// closes; the preparation sequence is then requested with isShowError false.
			if (m_state != State.Disconnecting && err != null)
			{
				PopupSequence.OpenBootErrorPopup(err, delegate()
				{
					ResetSocket();

					m_state = State.Connectable;

					GotoFriendMatchingPreparationSequence(false);
				});
				return;
			}

			// Without an error, or during an intended disconnect, the socket is reset and the
			// sequence leaves at once.
			ResetSocket();

			m_state = State.Connectable;

			GotoFriendMatchingPreparationSequence();
		}

		/// <summary>
		/// Leaves the room on back or escape. From Connectable it leaves directly, and from
		/// Connected, Disconnecting or BeginBattle it does nothing, so a start already in progress
		/// is not abandoned here.
		/// </summary>
		void Disconnect()
		{
			if (m_state == State.Connectable)
			{
				GotoFriendMatchingPreparationSequence();
				return;
			}
			if (m_state != State.Connecting)
			{
				return;
			}

			m_state = State.Disconnecting;

			// The host closes the friend battle and a member unenters. Because the state is now
			// Disconnecting, HaltConnect(null) then resets the socket and leaves without a popup.
			if (m_paramsInfo.isParent)
			{
				m_socket.CloseFriendBattle();
			}
			else
			{
				m_socket.Unentry();
			}

			HaltConnect(null);
		}

		/// <summary>
		/// Leaves after the member rule check fails: the server is told first, the socket is reset,
		/// and the preparation sequence opens only after the error popup closes.
		/// </summary>
		void DisconnectWithError(string message)
		{
			if (m_paramsInfo.isParent)
			{
				m_socket.CloseFriendBattle();
			}
			else
			{
				m_socket.Unentry();
			}
			ResetSocket();

			m_state = State.Connectable;

			PopupSequence.OpenErrorPopup(message, delegate()
			{
				GotoFriendMatchingPreparationSequence();
			});
		}

		/// <summary>
		/// Handles an unentry event. Another player leaving only redraws the list; this device's
		/// own unentry completes a leave while the state is Disconnecting and is ignored in any
		/// other state.
		/// </summary>
		void Disconnected(MatchingGroup matchingGroup, MatchingPlayer player)
		{
			m_matchingGroup = matchingGroup;
			OnUpdateSceneUI();

			if (player.BasicParams.PlayerID == BomGameEngine.GetCommonWork().ServerData.userAuthData.GetPlayerIdLong())
			{
				if (m_state != State.Disconnecting)
				{
					return;
				}

				m_state = State.Connectable;

				ResetSocket();

				GotoFriendMatchingPreparationSequence();
			}
		}

		void DisconnectedBySocket()
		{
			// A socket drop during an intended disconnect halts silently; any other drop reports
			// DISCONNECTED_BY_SOCKET.
			if (m_state == State.Disconnecting)
			{
				HaltConnectWithMessage(null);
			}
			else
			{
				HaltConnectWithMessage("lang:matching.DISCONNECTED_BY_SOCKET");
			}
		}

		/// <summary>
		/// Disposes any previous client and creates a new one with all twelve handlers attached.
		/// Its join parameters are filled in later by Connecting.
		/// </summary>
		void ResetSocket()
		{
			if (m_socket != null)
			{
				m_socket.Dispose();
				m_socket = null;
			}

			m_socket = new MatchingSocketClient();
			m_socket.OnError += OnError;
			m_socket.OnReceive += OnReceive;
			m_socket.OnSend += OnSend;
			m_socket.OnStateChanged += OnStateChanged;
			m_socket.OnReceiveJoinResponse += OnReceiveJoinResponse;
			m_socket.OnEntry += OnEntry;
			m_socket.OnEntryFailed += OnEntryFailed;
			m_socket.OnUnentry += OnUnentry;
			m_socket.OnMatchingComplete += OnMatchingComplete;
			m_socket.OnMatchingFailed += OnMatchingFailed;
			m_socket.OnBeginBattle += OnBeginBattle;
			m_socket.OnMapChange += OnMapChange;
		}

		/// <summary>
		/// 戦闘マップ変更通知
		/// </summary>
		void SendChangeMap(int situationId, bool useFireRader)
		{
			// The choice is stored even when it cannot be sent yet, so the redraw still shows it;
			// an ID equal to RANDOM_SITUATION_ID marks a random stage.
			m_situationId = situationId;
			m_useFireRader = useFireRader;
			m_isRandomStage = (m_situationId == RANDOM_SITUATION_ID);

			// Sending needs a group, which exists only after the first entry event. The room's
			// maxLevel is sent as the signed-byte cross level, and the toggle is set to match the
			// fire value sent.
			if (m_socket != null && m_matchingGroup != null)
			{
				// ソケット通信
				var map = (uint)m_situationId;
				var crossLevel = (sbyte)m_paramsInfo.roomData.maxLevel;
				var fire = m_useFireRader;
				m_socket.ChangeMap(map, crossLevel, fire);

				// フレームガイドトグル同期
				m_toggleFlameGuide.SetOn(fire);
			}

			OnUpdateSceneUI();
		}

		/// <summary>
		/// 戦闘マップ変更処理
		/// </summary>
		void ChangeMap(MatchingGroup matchingGroup, bool isUpdateWhenConnected = false)
		{
			// Adopts the stage and fire radar reported in the server's group without sending
			// anything back.
			m_situationId = (int)matchingGroup.MapSituationID;
			m_useFireRader = matchingGroup.FireRadar;

			UpdateSceneUI(isUpdateWhenConnected);
		}

		/// <summary>
		/// マッチング情報更新
		/// </summary>
		void UpdateMatching(MatchingGroup matchingGroup)
		{
			// Stores a completed group and redraws with isUpdateWhenConnected true, so the stage
			// widgets are left as drawn.
			m_matchingGroup = matchingGroup;

			UpdateSceneUI(true);
		}

		/// <summary>
		/// 戦闘開始要求
		/// </summary>
		void BeginBattle()
		{
			// A start is sent only while Connecting and with a non-empty group. The BeginBattle
			// state then keeps the connecting indicator up until Connected or a halt changes it,
			// and it makes Disconnect ignore back presses.
			if (m_socket != null && m_state != State.Connecting)
			{
				return;
			}
			if (m_matchingGroup == null || m_matchingGroup.Players.Count <= 0)
			{
				return;
			}

			m_socket.BeginBattle();
			m_state = State.BeginBattle;
			m_uiController.StartConnecting(() =>
			{
				return m_state == State.BeginBattle;
			});
		}

		/// <summary>
		/// Behind a blind, loads the "NStage" header for the confirmed map. On a load error the
		/// background and user status come back and the halt carries the asset's error text when
		/// there is one; on success the battle parameters go to NetGameLoadingSequence.
		/// </summary>
		void GotoNetGameLoadingSequence()
		{
			StartBlind(delegate()
			{
				// A missing group ends the session without a popup.
				if (m_matchingGroup == null)
				{
					HaltConnect(null);
					return;
				}

				var sceneName = "NStage";
				var sceneId = (int)m_matchingGroup.MapSituationID;

				StageHeaderAssetData.GetAsset(sceneName, sceneId, (bool isError, StageHeaderAssetData asset) =>
				{
					if (isError)
					{
						var errMesg = StageHeaderAssetData.CheckError();

						m_uiController.EnableBg();
						m_uiController.EnableUserStatus();

						if (!string.IsNullOrEmpty(errMesg))
						{
							HaltConnect(new BomWebApiError(errMesg));
						}
						else
						{
							HaltConnect(null);
						}

						return;
					}

					var prepareInfo = new NetGameLoadingSequence.PrepareInfo();
					if (m_paramsInfo.isParent)
					{
						prepareInfo.playerType = NetGameType.PlayerType.FRIEND_HOST;
					}
					else
					{
						prepareInfo.playerType = NetGameType.PlayerType.FRIEND_MEMBER;
					}
					prepareInfo.assetPathName = asset.GetAssetPathName();
					prepareInfo.stageType = StageType.RANDOM;
					prepareInfo.battleType = m_paramsInfo.roomData.isTreat == 0 ? BattleType.FRIEND_NORMAL : BattleType.FRIEND_TREAT;
					prepareInfo.situationId = sceneId;
					prepareInfo.matchingGroup = m_matchingGroup;
					prepareInfo.roomData = m_paramsInfo.roomData;
					prepareInfo.fireRader = m_useFireRader;

					NetGameLoadingSequence.ChangeSequence(prepareInfo);
				});
			});
		}

		/// <summary>
		/// Clears the friend room on the server, then behind a blind shows an interstitial ad.
		/// Whatever the ad result, it then replaces the whole sequence stack with a new preparation
		/// sequence. isShowError is passed on to the room-clear request.
		/// </summary>
		void GotoFriendMatchingPreparationSequence(bool isShowError = true)
		{
			// Only the first caller proceeds; later halts and disconnect events return here.
			if (m_isGone)
			{
				return;
			}
			m_isGone = true;

			BomGameEngine.GetInstance().GetWebApiController().RequestClearFriendRoom(delegate()
			{
				StartBlind(delegate()
				{
					BomGameEngine.GetInstance().GetAdManager().OpenInterstitial(BomType.AD_LOCATION.AdFriendsOut, delegate(bool success)
					{
						BomGameEngine.GetInstance().GetSequenceManager().RemoveAll();
						BomGameEngine.GetInstance().GetSequenceManager().Change(new FriendMatchingPreparationSequence());
					});
				});
			}, isShowError);
		}

		public override void OnEscape()
		{
			// Ignored while the UI controller reports everything locked.
			if (!m_uiController.IsLockedAll())
			{
				Disconnect();
			}
		}

		#endregion

		#region ButtonActoin

		/// <summary>
		/// 戻るボタンを押したときのコールバック
		/// </summary>
		protected void OnButtonBack(UIEventData data)
		{
			// Clearing the flag lets the back button start a leave again even after an earlier
			// leave was begun.
			m_isGone = false;
			OnEscape();
		}


		/// <summary>
		/// パスワード表示ボタンを押したときのコールバック
		/// </summary>
		protected void OnButtonShowPassWord(UIEventData data)
		{
			NativeUtils.Toast(m_paramsInfo.roomData.passPhrase, true);
		}

		/// <summary>
		/// 決定ボタンを押したときのコールバック
		/// </summary>
		protected void OnButtonOk(UIEventData data)
		{
			// Same guard as BeginBattle: OK does nothing unless the socket is Connecting.
			if (m_socket != null && m_state != State.Connecting)
			{
				return;
			}

			var memberCount = m_matchingGroup.Players.Count;
			// With fewer than four players, a confirmation popup opens with BeginBattle as its
			// callback; with four or more, the start is sent at once.
			if (memberCount < 4)
			{
				// 人数が足りないなら確認
				var title = "lang:FMatchingStart.Text.Title";
				var message = "lang:FMatchingStart.Text.Message";
				PopupSequence.OpenYesNoPopup(message, title, BeginBattle);
				return;
			}

			// ゲーム開始したいよ
			BeginBattle();
		}

		/// <summary>
		/// ステージ変更ボタンを押したときのコールバック
		/// </summary>
		private void OnButtonChangeStage(UIEventData data)
		{
			// Opens stage select with the current ID after a fade-out; a changed choice is sent
			// with the fire radar unchanged.
			StartFadeOut(delegate()
			{
				BattleStageSelectSequence.StartSequence(m_situationId, m_paramsInfo.roomData, (bool isChanged, int situationId) =>
				{
					if (isChanged)
					{
						SendChangeMap(situationId, m_useFireRader);
					}
				});
			});
		}

		/// <summary>
		/// フレームガイドボタンを押したときのコールバック
		/// </summary>
		void OnToggleFrameGuide(bool isOn)
		{
			bool nextUseFireRader = isOn;
			// Only a real change is sent. When SendChangeMap sets the toggle itself,
			// m_useFireRader already holds that value, so a resulting toggle event does not send
			// again.
			if (nextUseFireRader != m_useFireRader)
			{
				SendChangeMap(m_situationId, nextUseFireRader);
			}

			var engine = BomGameEngine.GetInstance();
			// SE
			engine.GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_SELECT_01, 0, 0);
		}

		#endregion

		#region Socket Callback

		/// <summary>
		/// Each socket handler below hands its work to Invoke instead of acting directly inside the
		/// socket callback.
		/// </summary>
		void OnError(System.Object sender, Garvetra.Absoc.SocketErrorEventArgs e)
		{
			Invoke(() =>
			{
				HaltConnectWithMessage("lang:matching.exception", e.ErrorMessage);
			});
		}

		void OnReceive(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<Garvetra.Absoc.SocketCommand> e)
		{
		}

		void OnSend(System.Object sender, Garvetra.Absoc.SocketSendEventArgs e)
		{
		}

		/// <summary>
		/// Intermediate connect states are ignored. Refusal states halt with a message key built
		/// from the state's name, so TIMEOUT gives "lang:matching.TIMEOUT"; DISCONNECTED and any
		/// unlisted state go through DisconnectedBySocket.
		/// </summary>
		void OnStateChanged(System.Object sender, System.EventArgs e)
		{
			switch (m_socket.State)
			{
				case Garvetra.Absoc.SocketClientState.CONNECTING:
				case Garvetra.Absoc.SocketClientState.CONNECTED:
				case Garvetra.Absoc.SocketClientState.ACCEPTED:
				case Garvetra.Absoc.SocketClientState.ROOM_JOINED:
					break;

				case Garvetra.Absoc.SocketClientState.TIMEOUT:
				case Garvetra.Absoc.SocketClientState.BUSY:
				case Garvetra.Absoc.SocketClientState.MAINTENANCE:
				case Garvetra.Absoc.SocketClientState.REJECTED:
				case Garvetra.Absoc.SocketClientState.ROOM_REJECTED:
					Invoke(() =>
					{
						HaltConnectWithMessage("lang:matching." + m_socket.State);
					});
					break;

				case Garvetra.Absoc.SocketClientState.DISCONNECTED:
				default:
					Invoke(() =>
					{
						DisconnectedBySocket();
					});
					break;
			}
		}

		void OnReceiveJoinResponse(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<JoinCommand> e)
		{
		}

		void OnEntry(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<EntryCommand> e)
		{
			Invoke(() =>
			{
				// The entry command carries both the updated group and the player who entered.
				Matching(e.Command.Group, e.Command.Player);
			});
		}

		void OnEntryFailed(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<EntryCommand> e)
		{
			Invoke(() =>
			{
				HaltConnectWithMessage(e.Command.State);
			});
		}

		void OnUnentry(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<UnentryCommand> e)
		{
			Invoke(() =>
			{
				Disconnected(e.Command.Group, e.Command.Player);
			});
		}

		void OnMatchingComplete(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<CompleteCommand> e)
		{
			Invoke(() =>
			{
				// A completed match refreshes the group without touching the stage widgets.
				UpdateMatching(e.Command.Group);
			});
		}

		void OnMatchingFailed(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<FailedCommand> e)
		{
			Invoke(() =>
			{
				HaltConnectWithMessage("lang:matching.MATCHING_FAILED");
			});
		}

		void OnBeginBattle(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<BeginBattleCommand> e)
		{
			Invoke(() =>
			{
				// The server's battle start moves the sequence to Connected and on to loading.
				Connected(e.Command.Group);
			});
		}

		void OnMapChange(System.Object sender, Garvetra.Absoc.SocketReceiveEventArgs<ChangeMapCommand> e)
		{
			Invoke(() =>
			{
				// A map change from the server is applied locally through ChangeMap, which redraws
				// the stage.
				ChangeMap(e.Command.Group);
			});
		}

		#endregion
	}
}
