using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
public class DummyNetGameSequence : BomBattleSequenceBase
{
    /// <summary>
    /// Each value is a task category, and OnUpdate runs them in this numeric order every frame, so
    /// the error check always runs before the UPDATE chain.
    /// </summary>
    enum TASK_TYPE
    {
        ERROR = 0,
        UPDATE,
        LATENCY_UI,
        CHAT_ICON,
        BOMB_UI,

        /// <summary>
        /// Only a loop bound for OnUpdate; no task is ever added under it.
        /// </summary>
        MAX_NUM,
    }

    TaskManager m_taskManager = new TaskManager(10, 50, 1000);


    BomUIController m_uiController;

    // UIパーツ
    LORBERIA.UICanvas m_gameUI;
    /// <summary>
    /// Kept after OnInitialize because Task_Main reads its press state and Task_UpdateBombUi,
    /// through the UI controller, governs whether it is shown.
    /// </summary>
    LORBERIA.UIComponent m_buttonBom;

    /// <summary>
    /// The four stamp buttons are clicked from pad X, Y, L1 and R1 in OnUpdate, each guarded
    /// against null.
    /// </summary>
    LORBERIA.UIComponent m_buttonChat1;
    LORBERIA.UIComponent m_buttonChat2;
    LORBERIA.UIComponent m_buttonChat3;
    LORBERIA.UIComponent m_buttonChat4;

    /// <summary>
    /// Polled every frame by OnUpdate, but only read for gameplay when m_useMfi was set in
    /// OnInitialize and a pad is connected.
    /// </summary>
    LORBERIA.MFiController m_MFiController = new LORBERIA.MFiController();
    bool m_useMfi;


    // constructer / destructer -------------------
    public DummyNetGameSequence() : base(null)
    {
    }

    public DummyNetGameSequence(System.Object tParam) : base(tParam)
    {
    }
        

    /// <summary>
    /// Dropping any queued CHAT_ICON task first keeps at most one chat icon task pending, so a
    /// quick second stamp press replaces the first instead of stacking.
    /// </summary>
    protected override void OnButtonStamp(int index)
    {        
        m_taskManager.RemoveCategory((int)TASK_TYPE.CHAT_ICON);
        // The index goes to Task_ChatIcon as tParam and picks which saved face is shown.
        m_taskManager.Add((int)TASK_TYPE.CHAT_ICON, this.Task_ChatIcon, index);
    }


    // シーケンス遷移コールバック関数 ---------------
    public override void OnInitialize(LORBERIA.Sequence tPreSeq)
    {
        CommonWork cw = BomGameEngine.GetCommonWork();
        BomGameEngine engine = BomGameEngine.GetInstance();
        GameObject rootObject = engine.GetTopGameObject();
        SaveData save = cw.SaveData;

        // The base initializer runs after the engine and save references are taken but before any
        // UI is built.
        base.OnInitialize(tPreSeq);

        m_uiController = engine.GetUIController();

        // UIパーツを設定
        // 格納場所を決めとかないとシーケンス切り替えで削除されてしまう
        m_gameUI = m_uiController.Instantiate(BomType.ASSET_BUNDLES.UI.GetPrefabPath("UI.NGame"), rootObject) as LORBERIA.UICanvas;
        m_buttonBom = m_gameUI.GetUIComponent("Bom");
        // Binds the z key to the bomb button as an input emulation.
        m_buttonBom.SetInputEmulation("z");

        m_buttonChat1 = m_gameUI.GetUIComponent("button.Stamp1");
        m_buttonChat2 = m_gameUI.GetUIComponent("button.Stamp2");
        m_buttonChat3 = m_gameUI.GetUIComponent("button.Stamp3");
        m_buttonChat4 = m_gameUI.GetUIComponent("button.Stamp4");
        
        // Published to CommonWork so that code outside this sequence can reach the battle canvas.
        cw.GameUI = m_gameUI;


        // 部屋の情報を取得する
        Garvetra.Bom.Net.Matching.MatchingGroup group = BomGameEngine.GetCommonWork().PlayData.matchingGroup;
        // With no matching group, level 0 is passed to InitializeBattleSequence.
        int level = 0;
        if (group != null)
        {
            level = group.MapLevel;
        }


        InitializeBattleSequence(m_gameUI, false, level);


        // Slot 0 is the local player; slots 1 to 3 take entries 1 to 3 of the dummy NPC name list.
        List<string> wakuList = new List<string>();
        wakuList.Add(GetUtility.GetPlayerName());
        wakuList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[1]);
        wakuList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[2]);
        wakuList.Add(EnemyBomberMan.DUMMY_NPC_NAME_LIST[3]);

        

        // Caps the loop at four HUD slots. With the four names added above, playerNum is 4.
        int playerNum = Mathf.Min(wakuList.Count, 4);
        bool useOnlineName = save.useOnlineName;
        for (int i = 0; i < playerNum; i++)
        {
            string name = wakuList[i];
            if (useOnlineName)
            {
                // With useOnlineName set, each shown name is passed through GetHidedOnlineName
                // with its slot index, so the HUD may show a masked name.
                name = GetUtility.GetHidedOnlineName(name, i, 0);
            }
            
            // プレイヤー名の設定
            m_uiController.SetBattlePlayerName(i, name);  
        }

        // Pop events stay off during the entrance and countdown; Task_StartGame turns both back
        // on.
        this.SetEventEnable<PlayerPopEvent>(false);
        this.SetEventEnable<CharacterPopEvent>(false);

        if (cw.ClearCheckEvent != null)
        {
            cw.ClearCheckEvent.SetRuleType(BomType.RULE_TYPE.NORMAL);
        }

        // ゲームスタートの振動(バトルに入っていない場合はない)
        GetUtility.Vibrate(1000);

        // The four saved faces fill HUD slots 0 to 3, in the same order Task_ChatIcon uses for
        // stamp indexes.
        m_uiController.SetFaceIcon(0, save.face1);
        m_uiController.SetFaceIcon(1, save.face2);
        m_uiController.SetFaceIcon(2, save.face3);
        m_uiController.SetFaceIcon(3, save.face4);


        GameLevelFlow flow = engine.GetGameLevelFlow();
        BattleParameter param = flow.GetNowLevelParameter<BattleParameter>();

        // mfiの利用判定
        m_useMfi = false;
        // MFi stays off unless a level parameter exists, the battle type is Friend or Online, and
        // some event switch has value1 equal to "MfiOnline". Any other battle type leaves the loop
        // at once, and an empty switch list leaves it false.
        if (param != null)
        {
            List<CampaignData> dataList = cw.EventSwitchList;
            foreach(CampaignData data in dataList)
            {
                const string MFI_STR = "MfiOnline";
                string s = data.value1;
                if (param.battleType == BattleParameter.BattleType.Friend)
                {
                    if (MFI_STR.Equals(s) == false)
                    {
                        continue;
                    }
                }
                else if (param.battleType == BattleParameter.BattleType.Online)
                {
                    if (MFI_STR.Equals(s) == false)
                    {
                        continue;
                    }
                }
                else
                {
                    break;
                }
                // Reached only when the current entry matched for a Friend or Online battle.
                m_useMfi = true;
                break;
            }
        }


        // バトル開始ログを送信
        BomGameEngine.GetInstance().GetGAManager().LogBeginBattleEvent();

        // ロジックレイヤーが送信を行わないように
        BomGameEngine.GetInstance().GetGAManager().SetSending(false);

        // バトルではゲーム内ボリュームを最大にしておく
        BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume(USnd.USndDefine.Category.SE_BATTLE, 1.0f);

        // シーンの演出を開始
        StartScene(1.2f, OnStartScene);
    }

    /// <summary>
    /// The task categories run before pad handling, so a stamp task queued by a pad click in this
    /// frame first executes on the next frame.
    /// </summary>
    public override void OnUpdate()
    {
        // Runs categories 0 up to MAX_NUM - 1: ERROR, UPDATE, LATENCY_UI, CHAT_ICON, then BOMB_UI.
        for(int i = 0; i < (int)TASK_TYPE.MAX_NUM; i++)
        {
            m_taskManager.Execute(i);
        }

        // ボタンエミュレータ更新
        m_MFiController.SystemUpdate();

        // MFiの処理
        if (m_useMfi && m_MFiController.IsConnected())
        {
            CommonWork cw = BomGameEngine.GetCommonWork();
            Player localPlayer = cw.Player;

            // mfiの有効化
            if (m_uiController != null)
            {
                // Each frame flags whether a pad is usable, so the flag turns off on the first
                // frame after a disconnect.
                m_uiController.SetMfiConnectEnable(true);
            }

            // Read outside the game-start check, so the D-pad buttons and the move state are
            // merged in one place.
            MFiController.MOVE_STATE moveState = m_MFiController.GetMoveState();

            // 入力はゲーム中のみ
            if (cw.PlayData.isGameStart && cw.Player.IsPause() == false)
            {
                // 上下左右
                if (m_MFiController.GetButton(MFiController.INPUT_STATE.UP) ||
                    moveState == MFiController.MOVE_STATE.UP)
                {
                    // Directions use Control(1, n) with up 3, down 4, left 1, right 2. The else-if
                    // chain applies only one direction per frame, favoring up, then down, left and
                    // right.
                    localPlayer.Control(1, 3);
                }
                else if (m_MFiController.GetButton(MFiController.INPUT_STATE.DOWN) ||
                         moveState == MFiController.MOVE_STATE.DOWN)
                {
                    localPlayer.Control(1, 4);
                }
                else if (m_MFiController.GetButton(MFiController.INPUT_STATE.LEFT) ||
                         moveState == MFiController.MOVE_STATE.LEFT)
                {
                    localPlayer.Control(1, 1);
                }
                else if (m_MFiController.GetButton(MFiController.INPUT_STATE.RIGHT) ||
                         moveState == MFiController.MOVE_STATE.RIGHT)
                {
                    localPlayer.Control(1, 2);
                }

                // ボム
                if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.B))
                {
                    // A pad bomb press is ignored while the on-screen bomb button is hidden.
                    if (m_buttonBom.gameObject.activeSelf)
                    {
                        localPlayer.Control(2);
                    }
                }
            }

            // サブメニューUI
            if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.A))
            {
                // A, X, Y, L1 and R1 are handled even before the game starts or while paused, so
                // menus and stamps stay usable then.
                m_uiController.Click();
            }
            if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.X))
            {
                if (m_buttonChat1 != null)
                {
                    m_buttonChat1.Click();
                }
            }
            if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.Y))
            {
                if (m_buttonChat2 != null)
                {
                    m_buttonChat2.Click();
                }
            }
            if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.L1))
            {
                if (m_buttonChat3 != null)
                {
                    m_buttonChat3.Click();
                }
            }
            if (m_MFiController.GetButtonDown(MFiController.INPUT_STATE.R1))
            {
                if (m_buttonChat4 != null)
                {
                    m_buttonChat4.Click();
                }
            }
        }
        else
        {
            if (m_uiController != null)
            {
                m_uiController.SetMfiConnectEnable(false);
            }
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
        // Battle teardown runs before the base sequence's own termination.
        TerminateBattleSequence();

        base.OnTerminate();
    }

    public override void OnSleep(LORBERIA.Sequence tChildSeq)
    {
        base.OnSleep(tChildSeq);
    }

    public override void OnReturn(LORBERIA.Sequence tChildSeq)
    {
        base.OnReturn(tChildSeq);
    }
    public override void OnEscape()
    {
        // Back/escape only feeds a null input to a message that has already begun; it does nothing
        // otherwise.
        if (m_uiController.IsMessageBegan())
        {
            m_uiController.OnMessageInput(null);
        }
    }


    // BomGameEngineの機能追加用コールバック関数 ----
    protected override void OnApplicationPauseTrue()
    {
        base.OnApplicationPauseTrue();
    }

    protected override void OnApplicationPauseFalse()
    {
        base.OnApplicationPauseFalse();
    }

    // 内部処理 -------------------------------------

    // シーンが始まったタイミング
    void OnStartScene()
    {
        // 基本
        m_taskManager.Add((int)TASK_TYPE.ERROR,   Task_CheckError);
        // UPDATE tasks run as a chain, each staying active while it returns false and handing over
        // when it returns true: entrance, wait for all pops, a 3 second wait, optional slot, ready
        // pops, pop wait, game start, barrier, then Task_Main.
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_PlayerIn);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_PlayerInWait);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_Wait, 3f);
        // The slot step, which only stops the BGM, is queued only when a slot can be used.
        if (m_canUseSlot)
        {
            m_taskManager.Add((int)TASK_TYPE.UPDATE, Task_StartSlot);
        }
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_StartReady);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_StartBattleWait);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_StartGame);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_SetBarrier);
        m_taskManager.Add((int)TASK_TYPE.UPDATE,  Task_Main);

        // BOMB_UI and LATENCY_UI tasks return false each run, so they refresh the HUD every frame
        // for the whole battle.
        m_taskManager.Add((int)TASK_TYPE.BOMB_UI,     Task_UpdateBombUi);
        m_taskManager.Add((int)TASK_TYPE.LATENCY_UI,  Task_UpdateLatencyUi);
    }

    // プレイヤー登場描画
    bool Task_PlayerIn(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // On its first run it places a start target and the local player's name plate. It then
        // waits until it has run 3 seconds before popping each sub player in with smoke, adding
        // their name plates, and finishing.
        CommonWork cw = BomGameEngine.GetCommonWork();
        List<Player> playerList = cw.SubPlayer;

        // プレイヤー設定
        GameObject backGroundEvent = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();
        
        // ゲーム開始演出イベント生成
        if (nExecNum == 1 && backGroundEvent != null)
        {
            // ターゲットポイント
            GameObject gobjTarget = new GameObject("GameStartTargetEvent");
            gobjTarget.transform.parent = backGroundEvent.transform;
            gobjTarget.AddComponent<GameStartTargetEvent>();

            // 自分
            GameObject ownerSet = new GameObject("GameStartNamePlateEvent_this");
            ownerSet.transform.parent = backGroundEvent.transform;
            PlayerNameEvent nameEvent = ownerSet.AddComponent<PlayerNameEvent>();
            nameEvent.SetPlayer(cw.Player, PlayerNameEvent.WAIT_TYPE.PLAYER_ERASE);
        }

        // Until 3 seconds have passed since the task started, only the first-run setup above has
        // happened.
        if (fExecSec < 3f)
        {
            return false;
        }

        // NPC及び相手
        foreach(Player player in playerList)
        {
            player.StartPopAnimation(Character.POP_ANIM_TYPE.SMOKE, 3f);

            // ゲーム開始演出パーツ
            if (backGroundEvent != null)
            {
                GameObject gobj = new GameObject("GameStartNamePlateEvent");
                gobj.transform.parent = backGroundEvent.transform;
                PlayerNameEvent nameEvent = gobj.AddComponent<PlayerNameEvent>();
                nameEvent.SetPlayer(player, PlayerNameEvent.WAIT_TYPE.PLAYER_ERASE);
            }
        }

        return true;
    }

    /// <summary>
    /// Finishes once every sub player reports IsPoped; an empty sub player list finishes on the
    /// first run.
    /// </summary>
    bool Task_PlayerInWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        List<Player> playerList = BomGameEngine.GetCommonWork().SubPlayer;

        foreach(Player player in playerList)
        {
            if (!player.IsPoped())
            {
                return false;
            }
        }

        return true;
    }

    bool Task_StartSlot(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // Stopping the BGM category here lets PlayBgm in Task_StartGame start the battle music.
        BomGameEngine.GetInstance().GetSoundEngine().StopCategory(USnd.USndDefine.Category.BGM);

        return true;
    }

    /// <summary>
    /// On its first run it shows the waiting-for-players pop and, when explosion scope is allowed,
    /// a fire radar tinted with the stage header's colour. After 2 seconds it swaps that pop for
    /// the stage start pop and finishes.
    /// </summary>
    bool Task_StartReady(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // 通信処理
        if (nExecNum == 1)
        {
            m_uiController.StartBattlePop(BomUIController.BattlePopType.WaitingPlayer);

            // 最大火力
            CommonWork cw = BomGameEngine.GetCommonWork();
            PlayData playData = cw.PlayData;
            StageHeaderAssetData.StageHeaderData stageHeaderData = GetStageHeaderData();
            GameObject backGroundEvent = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();

            // The radar needs both PlayData and the background event object; without either, the
            // step goes on without it.
            if (playData != null && backGroundEvent != null && playData.canUseExplosionScope)
            {
                GameObject gobj = new GameObject("FireRadarEvent");
                gobj.transform.parent = backGroundEvent.transform;
                FireRadarEvent radarEvent = gobj.AddComponent<FireRadarEvent>();
                radarEvent.SetColor(stageHeaderData.raderColor);
            }
        }


        const float EACH_TIME = 2f;
        if (fExecSec < EACH_TIME)
        {
            return false;
        }
        
        // STAGE STARTの場合
        m_uiController.EndBattlePop(BomUIController.BattlePopType.WaitingPlayer);
        m_uiController.StartBattlePop(BomUIController.BattlePopType.StageStart);         

        return true;
    }

    /// <summary>
    /// Waits while the stage start pop is shown and has run under 0.87 seconds. If this task has
    /// itself run over 5 seconds by then, the pop is ended and the step finishes anyway; for
    /// example, pop time 0.5 with fExecSec 6 forces the end. If the pop has not started, or has
    /// reached 0.87, the step finishes at once.
    /// </summary>
    bool Task_StartBattleWait(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {      
        BomUIController.BattlePopType battlePopType = BomUIController.BattlePopType.StageStart;
        if (m_uiController.IsStartBattlePop(battlePopType))
        {
            const float POP_SKIP_TIME = 0.87f;
            if (m_uiController.GetBattlePopTime(battlePopType) < POP_SKIP_TIME)
            {
                // プレイヤー確認の処理が早すぎる場合
                const float POP_MIN_TIME = 5f;  
                if (POP_MIN_TIME < fExecSec)
                {
                    m_uiController.EndBattlePop(battlePopType);
                    return true;// 強制終了
                }
            return false;
            }
        }
 
        return true;
    }

    bool Task_StartGame(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        CommonWork cw = BomGameEngine.GetCommonWork();
        Player player = cw.Player;


        // スロットのアイテムを自分に設定
        if (CanUseSlot() && player != null)
        {
            SlotResultData slotData = GetSlotData();
            
            // アイテム
            Dictionary<BomType.ITEM_TYPE, int> itemDic = slotData.GetPowerupItems();
            foreach(KeyValuePair<BomType.ITEM_TYPE, int> it in itemDic)
            {
                player.SetItem(it.Key, new Item.Param(it.Value));
            }

            // 変更したのでUIを更新
            m_uiController.UpdateBattlePlayerStatus();
        }
        
        BomSequenceBase targetSeq = this;
        
        // Re-enables the pop events that OnInitialize turned off.
        targetSeq.SetEventEnable<PlayerPopEvent>(true);
        targetSeq.SetEventEnable<CharacterPopEvent>(true);

        GameObject rootObject = BomGameEngine.GetInstance().GetTopGameObject();

        // The updater is added and then looked up again, and Finish is called on whichever
        // instance GetComponent returns.
        rootObject.AddComponent<CharacterPauseUpdater>();

        CharacterPauseUpdater pauseUpdater = rootObject.GetComponent<CharacterPauseUpdater>();
        if (pauseUpdater != null)
        {
            pauseUpdater.Finish();
        }

        // ゲーム開始
        PlayBgm();
            
        // NPC出現
        List<Player> playerList = cw.SubPlayer;
        foreach(Player subPlayer in playerList)
        {
            if (subPlayer == null)
            {
                continue;
            }
            subPlayer.SetGraphicsEnable(true);
        }

        // プレイヤー重なり解除処理
        IList<GameUnit> playerUnitList = cw.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
        // Any block sitting on a player's cell has its game object destroyed, so no player starts
        // inside a block. Cells outside the map come back null and are skipped.
        foreach (Player playerUnit in playerUnitList)
        {
            MapCell cell = cw.Map.GetCell(playerUnit.GetCellPosition());
            if (cell == null)
            {
                continue;
            }
            Block block = cell.GetUnit<Block>();
            if (block != null)
            {
                block.DestroyUnitGameObject();
            }
        }

        // ゲーム再開でSE用ボリュームを戻す
        BomGameEngine.GetInstance().GetSoundEngine().SetCategoryVolume(USnd.USndDefine.Category.SE_BATTLE, 1.0f);

        // タイマー計測開始
        cw.GameTimer.StartTimer();

        // 入力を制御可能に
        cw.PlayData.isGameStart = true;     // pauseの機能も含んでいるのでこちらで制御をする
        cw.Player.ClearControl(); // 開始前の入力で行動してしまわないように

        return true;
    }

    /// <summary>
    /// The start barrier lasts the barrier item's default time minus elapsed game time: if the
    /// default were 3 and the timer read 0.2, each player would get 2.8 at the default power.
    /// Nothing is given once that time is used up.
    /// </summary>
    bool Task_SetBarrier(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        CommonWork cw = BomGameEngine.GetCommonWork();
        IList<GameUnit> playerUnitList = cw.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);

        // ゲームスタート時には無敵時間を存在させる
        Item.Param barrierParam = new Item.Param(BomType.ITEM_TYPE.BARRIER);
        float barrierTime = barrierParam.time - (float)cw.GameTimer.GetNowTime();
        if (0 < barrierTime)
        {
            foreach (Player playerUnit in playerUnitList)
            {
                playerUnit.SetItem(BomType.ITEM_TYPE.BARRIER, new Item.Param(barrierTime, barrierParam.pow));
            }
        }

        return true;
    }

    // ゲーム中UI関係更新
    bool Task_Main(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        CommonWork cw = BomGameEngine.GetCommonWork();

        // Shared battle update runs before the exit checks, so it keeps running when the local
        // player is gone or the game has not started.
        UpdateBattleSequence();

        // プレイヤーが破壊されていたらゲーム終了
        Player player = cw.Player;
        // A missing or inactive player skips input and sub player syncing for this frame.
        if (player == null || !player.gameObject.activeSelf)
        {
            return false;
        }

        // ゲーム中
        if (cw.PlayData != null && !cw.PlayData.isGameStart)
        {
            return false;
        }

        // 移動入力
        BomController bombController = cw.BomController;
        if (bombController != null)
        {
            // オートコンティニュー機能で上下左右入力が反転する関係で、
            // BomControllerから入力を受け取る形に変更してあります

            // 上下左右
            if (bombController.IsInputed(BomController.INPUT_STATE.UP))
            {
                // Same direction codes and priority as the pad path in OnUpdate.
                player.Control(1, 3);
            }
            else if (bombController.IsInputed(BomController.INPUT_STATE.DOWN))
            {
                player.Control(1, 4);
            }
            else if (bombController.IsInputed(BomController.INPUT_STATE.LEFT))
            {
                player.Control(1, 1);
            }
            else if (bombController.IsInputed(BomController.INPUT_STATE.RIGHT))
            {
                player.Control(1, 2);
            }

            // ボム
            if (m_buttonBom.IsDown())
            {
                // Reads the on-screen bomb button directly, while directions come from
                // BomController.
                player.Control(2);
            }
        }

        // 同期
        List<Player> dummyPlayerList = cw.SubPlayer;
        foreach(Player dummyPlayer in dummyPlayerList)
        {
            // Erased or dead sub players keep their graphics state; all others are shown again
            // every frame.
            if (dummyPlayer.IsErase() || dummyPlayer.IsDead())
            {
                continue;
            }
            dummyPlayer.SetGraphicsEnable(true);
        }
        return false;
    }
    
    /// <summary>
    /// エラー描画
    /// </summary>
    bool Task_CheckError(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // エラー確認
        string message = string.Empty;
        BomUIController.BattleNetworkState networkState = BomUIController.BattleNetworkState.Bad;

        NetBattleManager netMgr = BomGameEngine.GetInstance().GetNetBattleManager();
        NetBattleManager.ConnectInfo connectInfo = netMgr.GetConnectInfo();
        if (connectInfo.connectState == NetBattleManager.CONNECT_STATE.ERROR)
        {
            message = connectInfo.errorMessage;
            networkState = BomUIController.BattleNetworkState.Bad;
        }

        // An ERROR state with an empty message is treated as no error, and the task keeps polling.
        if (message.Equals(string.Empty))
        {
            return false;
        }

        // Clearing every task stops the UPDATE chain and the HUD tasks before the popup appears.
        m_taskManager.RemoveAll();


        BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
        uiController.SetBattleNetworkState(networkState);

        PopupSequence.OpenErrorPopup(message, delegate ()
        {                
            StartBlind(delegate ()
            {
                SequenceManager seqMan = BomGameEngine.GetInstance().GetSequenceManager();
                seqMan.Change(new HomeSequence());
            });
        });
        
        return true;
    }

    // chatアイコン表示
    bool Task_ChatIcon(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        int index = 0;
        if (tParam != null)
        {
            index = (int)tParam;
        }

        int iconId = 0;
        SaveData save = BomGameEngine.GetCommonWork().SaveData;
        int faceIcon = save.face1;

        // チャットアイコン強制上書き
        StageHeaderAssetData.StageHeaderData headerData = GetStageHeaderData();
        // A non-negative forceChatIcon in the stage header replaces face1, but only for index 0
        // and out-of-range indexes; indexes 1 to 3 always use face2 to face4.
        if (0 <= headerData.forceChatIcon)
        {
            faceIcon = headerData.forceChatIcon;
        }

        if (save != null)
        {
            switch(index)
            {
            default:
                iconId = faceIcon;
                break;
                
            case 0:
                iconId = faceIcon;
                break;

            case 1:
                iconId = save.face2;
                break;

            case 2:
                iconId = save.face3;
                break;

            case 3:
                iconId = save.face4;
                break;
            }
        }

        Player p = BomGameEngine.GetCommonWork().Player;
        p.StartFaceChat(iconId);

        return true;
    }

    // ボムの付け替え出来る場合見た目を変える
    bool Task_UpdateBombUi(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // 取得できない場合はスキップ
        if (BomGameEngine.GetCommonWork() == null || 
            BomGameEngine.GetCommonWork().Player == null)
        {
            return false;
        }
        
        // セット可能判定
        CommonWork cw = BomGameEngine.GetCommonWork();
        // A null cell, such as a position off the map, counts as not standing on a bomb.
        MapCell cell = cw.Map.GetCell(cw.Player.GetCellPosition());
        bool stayBomb = cell != null && cell.GetUnit<Bomb>() != null;
        bool available = cw.Player.IsBombSetNumEnable() || cw.Player.IsGrasb() || 
            (cw.Player.GetStatusData().equipGlobe && stayBomb == true);
        m_uiController.SetBomButton(available);

        return false;
    }

    // 通信状況のアイコン
    bool Task_UpdateLatencyUi(TaskManager.ID tThis, int nExecNum, float fExecSec, System.Object tParam)
    {
        // The state is set locally to NORMAL, so each run shows Good.
        NetBattleManager.LATENCY_STATE latencyState = NetBattleManager.LATENCY_STATE.NORMAL;
        switch(latencyState)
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
