/*
 * Drives one bomber unit through a task manager. Update runs Task_Initialize alone until it
 * finishes, then each frame executes every other TASK_TYPE category in declared order; a task
 * returning true is done, and one returning false runs again. STATE holds the current state task,
 * and each state polls the Execute* methods, which compare current and previous control values to
 * start moves, bombs, catches, kicks and events. SetItem and LostItem apply and undo pickups,
 * keeping droppable ones in m_dropItemList for Task_DeadState to scatter. In network battles most
 * actions go to NetBattleManager instead of being applied locally.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
  public class Player : Character
  {
    /// <summary>
    /// Only the starting capacity of m_footBombList. Task_FootBomb scans nine cells and adds one
    /// entry per cell, so the dictionary can grow beyond four.
    /// </summary>
    private const int FOOT_BOMB_NUM = 4;
    /// <summary>
    /// Inspector-tuned values that this class only reads.
    /// </summary>
    [System.Serializable]
    public class SettingData
    {
      /// <summary>
      /// GetMoveSpeed divides this by 1.25 to the power of the speed level, and Task_UpdateSpeed
      /// divides frame time by that result, so a larger value makes the unit slower. At level 1 a
      /// cell takes 0.4 / 1.25 = 0.32 s.
      /// </summary>
      public float speed = 0.4f;      //秒間移動量
      /// <summary>
      /// Base of the exponent in GetMoveSpeed: each speed level multiplies the divisor by 1 + 0.25,
      /// so level 3 gives 0.4 / 1.953 ≈ 0.205 s per cell. Level 0 skips the exponent and uses a
      /// fixed divisor of 0.6.
      /// </summary>
      public float speedLevelRatio = 0.25f;      //スピードレベルによる移動量補正1.25 倍
      /// <summary>
      /// ExecuteGlove refuses to catch a bomb once m_playData.moveTime exceeds this. moveTime is
      /// zero while no move control is held and otherwise counts the running Task_Move's seconds,
      /// so a catch works standing still or within 0.3 s of starting to walk.
      /// </summary>
      public float moveThrowTime = 0.3f;      //移動直後の爆弾を投げられる時間
      /// <summary>
      /// ExecuteEvent passes this to Task_DeadWaitState only when it is at least 0.001; zero or
      /// negative values fall back to 3 s.
      /// </summary>
      public float deadWaitTime = 3f;       //死亡ステートの待機時間
    }
    /// <summary>
    /// Live stats of the unit. GetStatusData returns this object itself, not a copy. SetItem,
    /// LostItem and the infection and speed tasks are the writers in this class.
    /// </summary>
    [System.Serializable]
    public class StatusData
    {
      /// <summary>
      /// Changed by STAR pickups and losses without any clamp. In network star-rule games,
      /// Task_UiSetting pushes every change to the battle UI.
      /// </summary>
      public int star;
      /// <summary>
      /// Set by KEY and KEY_SKUL pickups and cleared by LostItem. Task_KeyEffect, Task_KeySkul and
      /// Task_InfectionKey all poll it every frame.
      /// </summary>
      public bool key = false;
      /// <summary>
      /// Only the DOOR pickup sets this, and nothing in this class clears it.
      /// </summary>
      public bool door = false;
      /// <summary>
      /// Covers all three crown kinds. Task_CrownEffect shows or removes the crown effect from this
      /// flag, and Task_InfectionCrown ends as soon as it turns false.
      /// </summary>
      public bool crown = false;
      /// <summary>
      /// ExecuteKick runs only with this set and equipBomPass clear.
      /// </summary>
      public bool equipKick = false;
      /// <summary>
      /// Gates ExecuteGlove; without it the attack control never catches or throws a bomb.
      /// </summary>
      public bool equipGlobe = false;
      /// <summary>
      /// True from a BARRIER pickup until Task_Barrier's last run clears it. While it is set,
      /// Task_WaitSkul ends early, Task_KeySkul keeps the controls normal, and other units' skull
      /// cannot infect this one.
      /// </summary>
      public bool equipBarrier = false;
      public bool equipBomPass = false;
      public bool equipBlockPass = false;
      /// <summary>
      /// REVERSE negates the direction used by Task_Move and ExecuteKick. SKUL pickups and
      /// Task_KeySkul set it; Task_SkulEnd and Task_KeySkul reset it to NON.
      /// </summary>
      public BomType.EQUIP_TYPE_SKUL  equipTypeSkul = BomType.EQUIP_TYPE_SKUL.NON;
      /// <summary>
      /// Character index used by ChangeCharacter's texture lookup; type 0 with color 0 keeps the
      /// base sprites.
      /// </summary>
      public int playerType = 0;
      /// <summary>
      /// SetPlayerColor keeps this within 0-7, or within 0-3 for non-zero types on player numbers 4
      /// and above. SetPlayerNo overwrites it with the player number directly.
      /// </summary>
      public int playerColor = 0;
      //network
      public bool useNetBonus = false;
      /// <summary>
      /// These bonuses are used only when useNetBonus has been set by SetNetPlayerStatus; otherwise
      /// SetItem reads the local avatar bonus. This one is added to 1 as a duration factor: a bonus
      /// of 0.2 on a 10 s barrier gives 12 s.
      /// </summary>
      public float netBarrierBonus = 0f;
      /// <summary>
      /// Selected the same way as netBarrierBonus but subtracted from 1: a bonus of 0.25 on an 8 s
      /// skull gives 6 s.
      /// </summary>
      public float netSkulBonus = 0f;

      /// <summary>
      /// Public and serialized, so the Inspector edits this field while code goes through
      /// powerLevel, which only forwards to it. Task_Attack passes the level into Bomb.Param, and
      /// Task_Kick passes it to ResetPow.
      /// </summary>
      public int _powerLevel = 1;
      public int powerLevel
      {
        get { return this._powerLevel; }
        set { this._powerLevel = value; }
      }
      /// <summary>
      /// Upper clamp for FIRE_UP and InitializeBaseStatus; SetBaseStatusMax keeps it at least 1.
      /// </summary>
      public int powerLevelMax = 5;
      /// <summary>
      /// Unlike the other levels, this may reach 0 through SPEED_DOWN or InitializeBaseStatus, and
      /// GetMoveSpeed handles 0 specially. LostItem of SPEED_UP floors it at 1 instead.
      /// </summary>
      public int speedLevel = 1;
      public int speedLevelMax = 5;
      /// <summary>
      /// Number of this unit's bombs that may exist at once: ExecuteAttack and IsBombSetNumEnable
      /// refuse when GetMyBombNum reaches it.
      /// </summary>
      public int bombLevel = 1;
      public int bombLevelMax = 5;
      /// <summary>
      /// Copied into Bomb.KickParam.pow by KickBomb.
      /// </summary>
      public int kickPow = 20;
      /// <summary>
      /// Throw distance in cells: GetBombThrowParam aims this many cells ahead of the bomb-set cell
      /// along the facing.
      /// </summary>
      public int throwPow = 3;
      /// <summary>
      /// PENETRATE while that item is held and NORMAL again after LostItem. ExecuteAttack passes it
      /// to Task_Attack as the bomb kind.
      /// </summary>
      public BomType.BOMB_TYPE bomType = BomType.BOMB_TYPE.NORMAL;
      /// <summary>
      /// SetPlayerName stores an empty string in place of null.
      /// </summary>
      public string playerName = string.Empty;
    }
    /// <summary>
    /// Runtime data for movement, speed and kills. GetPlayData returns this instance itself.
    /// </summary>
    public class PlayData
    {
      /// <summary>
      /// Updated at the end of SetItem only when setDrop is true. This happens for every handled
      /// item type, including types that are never added to the drop list.
      /// </summary>
      public BomType.ITEM_TYPE lastSetItem;
      /// <summary>
      /// Counts the same SetItem calls as lastSetItem; nothing here decreases it.
      /// </summary>
      public int itemSetNum;
      /// <summary>
      /// Hash of the killing unit, recorded by CallbackCharacterDead on the offline path; 0 when no
      /// killer was given.
      /// </summary>
      public int killerUnitHash;

      /// <summary>
      /// Direction type of the latest Task_Move step; a change of direction clears moveSlideDir.
      /// </summary>
      public BomType.DIR_TYPE lastInputDir;
      /// <summary>
      /// Direction of the step before the latest one. Task_MoveCollision passes it to
      /// GetMoveSlideDir as the side to favour.
      /// </summary>
      public BomType.DIR_TYPE lastInputPreDir;
      /// <summary>
      /// Sideways slip direction chosen the first time a slide is found. It is kept while sliding
      /// and cleared when Task_Move sees a new direction.
      /// </summary>
      public Vector3 moveSlideDir;
      /// <summary>
      /// Distance walked while the direction stays the same. Once this reaches one cell width,
      /// GetMoveSlideDir offers no slide to a unit exactly in line with a block.
      /// </summary>
      public float moveDirDistance;
      /// <summary>
      /// Core position before the latest Task_Move step. Task_MoveCollision uses it as the start of
      /// its straight-line snap, and Task_MoveSync compares its cell with the current one.
      /// </summary>
      public Vector3 preCorePosition;
      public bool isSlide = false;
      public bool isMoveSync = false;

      /// <summary>
      /// Per-frame step in world units, set by Task_UpdateSpeed: cell width times frame time
      /// divided by seconds per cell, capped at one cell. With a 1.0 cell, a 1/30 s frame and 0.32
      /// s per cell it is about 0.104.
      /// </summary>
      public float speed = 0f;   //移動量/秒
      /// <summary>
      /// Level-1 fraction of a cell per frame, set by Task_UpdateSpeed and replaced by 0.5 when the
      /// real step exceeds half a cell. GetAdjustMoveSpeed starts a walk from this value and blends
      /// toward speed.
      /// </summary>
      public float baseSpeed = 0f;   //SpeedLv.1基準の移動量/秒
      /// <summary>
      /// Blend factor from baseSpeed toward speed; it rises from 0 to 1 over the first 0.1 s of a
      /// walk.
      /// </summary>
      public float startAddSpeedRatio = 0f;
      /// <summary>
      /// Overall multiplier: 0.3 for the first three runs of Task_UpdateSpeedRatio and 1
      /// afterwards.
      /// </summary>
      public float startSpeedRatio = 0f;
      /// <summary>
      /// Game timer's remaining time when Task_DeadState first ran; Task_Initialize resets it to 0.
      /// </summary>
      public float deadTime = 0f;
      /// <summary>
      /// Seconds the current Task_Move has run; ExecuteMove sets it back to 0 whenever no move
      /// control is held.
      /// </summary>
      public float moveTime = 0f;
    }
    /// <summary>
    /// One droppable pickup with its parameters and network data. LostItem and GetDropInfo treat a
    /// zero-initialised value, whose type is the enum's default, as "none".
    /// </summary>
    public struct DropItemInfo
    {
      public BomType.ITEM_TYPE type;
      public Item.Param param;
      public Item.NetInfo netInfo;
      public DropItemInfo(BomType.ITEM_TYPE t, Item.Param p, Item.NetInfo net = default(Item.NetInfo))
      {
        this.type = t;
        this.param = p;
        this.netInfo = net;
      }
    }
    /// <summary>
    /// -1 means unassigned, and SetPlayerNo ignores such units when checking for duplicates. The
    /// number also sets z order (0.5 per number) and selects SetPlayerColor's modulus.
    /// </summary>
    [SerializeField]
    protected int m_playerNo = -1;
    [SerializeField]
    protected Player.SettingData m_settingData = new Player.SettingData();
    [SerializeField]
    protected Player.StatusData m_statusData = new Player.StatusData();
    [SerializeField]
    protected Player.PlayerPivotData m_playerPivotData = new Player.PlayerPivotData();
    [SerializeField]
    protected Player.PlayData m_playData = new Player.PlayData();

    /// <summary>
    /// Stored by SetPlayerRank and only returned by the rank getters.
    /// </summary>
    [SerializeField]
    protected int m_playerRank = 0;
    [SerializeField]
    protected int m_playerRankType = 0;
    [SerializeField]
    protected int m_playerRankVar = 0;
    [SerializeField]
    protected bool m_raise = false;
    [SerializeField]
    protected bool m_updateCharacter = false;

    /// <summary>
    /// Child anchors set on the prefab. bombSetPoint picks the cell for placing, catching and
    /// throwing bombs, with the core position as fallback when it is missing. bombHoldPoint becomes
    /// the parent of a held bomb, and iconPoint parents the chat icon.
    /// </summary>
    [System.Serializable]
    public class PlayerPivotData
    {
      public GameObject bombSetPoint;
      public GameObject bombHoldPoint;
      public GameObject iconPoint;
    }
    // 移動方向（CONTROL_TYPE.MOVE の値。MOVE_DIR_LIST の添字）
    public enum MOVE_DIR { LEFT = 1, RIGHT, UP, DOWN }
    /// <summary>
    /// Same values as MOVE_DIR (LEFT = 1 to DOWN = 4), which is also the index order of
    /// MOVE_DIR_LIST.
    /// </summary>
    public enum CONTROL_DIR { LEFT = 1, RIGHT, UP, DOWN }
    // CONTROL_TYPE の別名（通信・チュートリアルでの呼び名）
    public enum CTRL_TYPE
    {
      DIRECTION = (int)CONTROL_TYPE.MOVE,
      /// <summary>
      /// DETH and BARRIER share the KILL value, so they compare equal, and casting KILL to
      /// CTRL_TYPE cannot tell them apart.
      /// </summary>
      DETH = (int)CONTROL_TYPE.KILL,
      BARRIER = (int)CONTROL_TYPE.KILL,      // 死亡中（復活待ち）の間 ControlSwitch で続ける
      STUN = (int)CONTROL_TYPE.STUN,
      RECOVER = (int)CONTROL_TYPE.RAISE,
    }
    /// <summary>
    /// Further aliases of CONTROL_TYPE values, declared with a single member each or two.
    /// </summary>
    public enum CLIP_STATE { DRIVING = (int)CONTROL_TYPE.MOVE }
    public enum STATUS_TYPE { REBIRTH = (int)CONTROL_TYPE.RAISE, WAIT = (int)CONTROL_TYPE.TIMEUP }
    /// <summary>
    /// Category indices of m_taskManager. Update runs INITIALIZE first and alone, then every other
    /// category from 1 to MAX_NUM - 1 in this order each frame. Input and state handling therefore
    /// precede UPDATE_MOVE_SPEED, which precedes MOVE, which precedes MOVE_COLLISION. Reordering
    /// entries changes what each task sees within a frame.
    /// </summary>
    private enum TASK_TYPE : int
    {
      INITIALIZE = 0,
      CHANGE_CHARACTER,
      INPUT,
      STATE,
      ERASE,
      BARRIER,
      SKUL,
      SKUL_KEY,
      INFECTION_SKUL,
      INFECTION_KEY,
      INFECTION_CROWN,
      TEMP_SPEED,
      UPDATE_MOVE_SPEED,
      UPDATE_MOVE_SPEED_RATIO,
      ATTACK,
      FOOT_BOMB,
      MOVE,
      ADD_MOVE,
      MOVE_COLLISION,
      MOVE_SYNC,
      MOVE_END,
      FACE_CHAT,
      UI_SETTING,
      BOMB_SET_POINT_DRAW,
      CROWN_EFFECT,
      KEY_EFFECT,
      // 管理タスク
      POST_SYSTEM,
      /// <summary>
      /// Loop bound in Update, not a category.
      /// </summary>
      MAX_NUM,
    }
    /// <summary>
    /// Effect and gimmick prefabs loaded by LoadResource and pre-pooled by LoadCacheData.
    /// bombSetPointEffect is filled only in Task_Initialize, for the main player with the bomb
    /// guide on.
    /// </summary>
    private struct ResourceData
    {
      public GameObject sickEffect;
      public GameObject barrierEffect;
      public GameObject chatIcon;
      public GameObject bombSetPointEffect;
      public GameObject stunEffect;
      public GameObject hitEffect;
      public GameObject keyEffect;
      public GameObject crownEffect;
      public GameObject warpEffect;
      public GameObject graveGimmic;
    }

    
    /// <summary>
    /// Owns every per-frame behaviour of the unit. Each Task_* method is registered in one of its
    /// TASK_TYPE categories, and ResetGameUnit empties it.
    /// </summary>
    private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
    private Player.ResourceData m_resourceData = default(Player.ResourceData);
    private PlayerAnimationController m_animCtrl = null;
    /// <summary>
    /// Bomb held with the glove. GrasbBomb sets it and a throw clears it; if the unit dies holding
    /// it offline, Task_DeadState throws it.
    /// </summary>
    private Bomb m_grasbBomb = null;
    /// <summary>
    /// Base sprite set from the shared container. LoadBaseSprite loads it once, and every
    /// ChangeCharacter call reuses it.
    /// </summary>
    private Sprite[] m_baseSprite = null;
    /// <summary>
    /// Sprites produced by PlayerAnimationController.CreateChangeSprite for the current type and
    /// color.
    /// </summary>
    private Dictionary<int, Sprite> m_specialSpriteList = null;

    private ChatIconEffect m_chatIcon = null;
    private ChatIconEffect m_chatIconUi = null;

    /// <summary>
    /// Pickups to scatter on death; Awake replaces this list with one of capacity 10.
    /// </summary>
    private List<Player.DropItemInfo> m_dropItemList = new List<Player.DropItemInfo>();
    /// <summary>
    /// Target cells already used by item drops, so random drop positions avoid them.
    /// Task_ClearDropPositionList empties it.
    /// </summary>
    private List<MapCell.Position> m_dropPositionList = new List<MapCell.Position>();

    /// <summary>
    /// For the main player, Awake replaces this with the saved controller type.
    /// </summary>
    private BomController.INPUT_TYPE m_controllerType = BomController.INPUT_TYPE.PAD_TOUCH;
    /// <summary>
    /// Bomb-guide marker, present only on the main player with the guide enabled. It is hidden on
    /// death and erase and shown again by ExecuteRaise.
    /// </summary>
    private UnitEffect m_bomSetPointObj = null;

    /// <summary>
    /// Bombs the unit is standing on, keyed by the hash of their cell. IsFootBomb lets movement and
    /// collision treat those cells as open, so a unit can walk off a bomb it just set.
    /// </summary>
    private Dictionary<int, Bomb> m_footBombList = new Dictionary<int, Bomb>(FOOT_BOMB_NUM);
    /// <summary>
    /// Created on the first networked death from NetBattleManager's seed, so every terminal draws
    /// the same drop cells; it stays null offline.
    /// </summary>
    private System.Random m_itemDropRand = null;
    /// <summary>
    /// Indexed by the MOVE control value: 0 (no input) maps to zero, then 1 left, 2 right, 3 up and
    /// 4 down, as in MOVE_DIR.
    /// </summary>
    private readonly Vector3[] MOVE_DIR_LIST = {
      Vector3.zero, Vector3.left,   Vector3.right,
                      Vector3.up,   Vector3.down,
  };
    //アイテムドロップ範囲
    private readonly MapCell.Position DROP_AREA_SIZE = new MapCell.Position(6, 6);
    /// <summary>
    /// Empty; Unity initialisation happens in Awake, Start and InitGameUnit.
    /// </summary>
    public Player()
    {
    }
    /// <summary>
    /// Loads the character prefab named "Player" through the engine's resource manager. The result
    /// is null if the asset is not a GameObject.
    /// </summary>
    public static GameObject GetPlayerPrefab()
    {
      LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();
      return resManager.LoadAsset(
          BomType.ASSET_BUNDLES.CHARACTER.GetPrefabPath("Player")) as GameObject;
    }
    #region UnityMethods
    /// <summary>
    /// Registers the unit with CommonWork. The first unit that is not an EnemyBomberMan becomes
    /// common.Player and gets its name, level, saved controller type and a BomController; every
    /// other unit joins SubPlayer. Task_Initialize performs the same registration again while
    /// common.Player is still empty.
    /// </summary>
    protected override void Awake()
    {
      lock (this)
      {
        base.Awake();

        // Replaces the lists made by the field initializers with presized ones; 6 × 6 = 36
        // positions matches DROP_AREA_SIZE.
        this.m_dropItemList = new List<Player.DropItemInfo>(10);
        this.m_dropPositionList = new List<MapCell.Position>(
             this.DROP_AREA_SIZE.x * this.DROP_AREA_SIZE.y);

        CommonWork common = BomGameEngine.GetCommonWork();
        if (common != null)
        {
          // An existing main player, or this being an EnemyBomberMan, sends the unit to SubPlayer.
          // The Add here does not check for duplicates, while Task_Initialize does.
          if (null != common.Player || (this is EnemyBomberMan))
          {
            common.SubPlayer.Add(this);
          }
          else
          {
            common.Player = this;
            if (common.ServerData != null)
            {
              if (common.ServerData.userProfileData != null)
              {
                this.SetPlayerName(GetUtility.GetPlayerName());
              }
              if (common.ServerData.userAvatarData != null)
              {
                AvatarData avatarData = common.ServerData.userAvatarData.GetCurrentAvatarData();
                if (avatarData != null)
                {
                  this.SetLevel(avatarData.level);
                }
              }
            }
            if (common.SaveData != null)
            {
              // The saved type must be in place before CreateBomController, which builds the
              // controller for m_controllerType.
              this.m_controllerType = common.SaveData.controllerType;
            }
            this.CreateBomController();
          }
        }
      }
    }
    /// <summary>
    /// Runs after Awake, so the texture for the initial playerType and playerColor is applied after
    /// the unit has registered.
    /// </summary>
    protected override void Start()
    {
      base.Start();
      this.ChangeCharacter();
    }
    protected override void Update()
    {
      // Public entry points and most tasks lock on this instance as well, so Update's task pass
      // never interleaves with them.
      lock (this)
      {
        base.Update();

        //実行したいタスク
        if (!this.m_taskManager.IsEmpty(
        (int)Player.TASK_TYPE.INITIALIZE))
        {
          // While INITIALIZE holds a task, nothing else runs. Task_Initialize returns false when
          // CommonWork or the map is missing, so it is retried each frame.
          this.m_taskManager.Execute((int)Player.TASK_TYPE.INITIALIZE, true);
          return;
        }

        //ポーズチェック
        if (false != this.IsPause())
        {
          // Once initialised, a paused unit runs no other category. SetPause also pauses selected
          // categories inside the task manager.
          return;
        }

        // Starts at 1 to skip INITIALIZE (0); TASK_TYPE gives the order.
        for (int i = 1; i < (int)Player.TASK_TYPE.MAX_NUM; ++i)
        {
          this.m_taskManager.Execute(i, true);
        }  
      }
    }

    /// <summary>
    /// Unregisters from CommonWork and the map before the base class tears down.
    /// </summary>
    protected override void OnDestroy()
    {
      this.DestructGameUnit();
      base.OnDestroy();
    }
    #endregion

    #region VirtualMethods
    /// <summary>
    /// Skull spreads on body contact. When both colliders are BodyCollision parts and the other
    /// unit is a player with skull time left, this unit receives SKUL for that remaining time. With
    /// 5 s left on the other unit, param.time is 5, and SetItem then scales it by this unit's own
    /// skull factor.
    /// </summary>
    public override void OnUnitCollisionEnter2D(UnitCollisionData colData)
    {
      lock (this)
      {
        base.OnUnitCollisionEnter2D(colData);
        GameUnit col = colData.hitUnitCol.GetMainUnit();

        if (col.GetUnitType() == BomType.UNIT_TYPE.PLAYER &&
        colData.myUnitCol is BodyCollision &&
        colData.hitUnitCol is BodyCollision)
        {
          Player player = (Player)col;
          float skulTime = player.GetSkulTime();
          if (0 < skulTime)
          {
            this.SetItem(BomType.ITEM_TYPE.SKUL,
                 new Item.Param(skulTime, 1), true, default(Item.NetInfo));
          }
        }
      }
    }
    /// <summary>
    /// Ignored while the current state is already one of the three dying states. Debug
    /// invincibility heals the main player. A network battle reports the death and heals the body.
    /// Offline, the killer hash is stored, Control is called with the integer of TASK_TYPE.STATE,
    /// and the unit is moved to z -45.
    /// </summary>
    public override void CallbackCharacterDead(GameUnit killerUnit)
    {
      lock (this)
      {
        if (this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
             new LORBERIA.TaskManager.Task(this.Task_DeadState)) ||
             this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
             new LORBERIA.TaskManager.Task(this.Task_DeadWaitState)) ||
             this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
             new LORBERIA.TaskManager.Task(this.Task_DeadEndState)))
        {
          return;
        }

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        if (this == BomGameEngine.GetCommonWork().Player && BomGameEngine.GetCommonWork().DebugData.IsInvincible)
        {
          //無敵モード中、自分のプレイヤーは死なない
          this.GetMainBody().Heal(this.GetMainBody().GetHitPointMax());
        }
        else if (netBattle != null && netBattle.IsNetworkBattle())
        {
          netBattle.SendDeth(this, killerUnit);

          BodyCollision bodyCollision = this.GetMainBody();
          bodyCollision.Heal(bodyCollision.GetHitPointMax());
        }
        else
        {
          // Reset first, so a death without a killer reports 0 rather than a previous killer.
          this.m_playData.killerUnitHash = 0;
          if (null != killerUnit)
          {
            this.m_playData.killerUnitHash = killerUnit.GetHashCode();
          }
          this.Control((int)Player.TASK_TYPE.STATE, null);
          //レイアウトシフト用
          this.SetPositionZ(-45f);
        }
      }
    }
    #endregion

    #region OverrideMethods
    /// <summary>
    /// A default unit type is replaced with PLAYER, so subclasses passing the default still
    /// register as players.
    /// </summary>
    protected override void Construct(BomType.UNIT_TYPE type)
    {
      if (default(BomType.UNIT_TYPE) == type)
      {
        type = BomType.UNIT_TYPE.PLAYER;
      }
      base.Construct(type);
    }
    /// <summary>
    /// Queues Task_Initialize only when INITIALIZE is empty, so repeated calls do not stack
    /// initialisers. Units other than the main player get the dark-screen light turned off.
    /// </summary>
    public override void InitGameUnit()
    {
      base.InitGameUnit();
      //初期化タスク追加
      if (this.m_taskManager.IsEmpty(
      (int)Player.TASK_TYPE.INITIALIZE))
      {
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.INITIALIZE,
            new LORBERIA.TaskManager.Task(
                this.Task_Initialize));
      }
      CommonWork common = BomGameEngine.GetCommonWork();
      if (common.Player != this as Player)
      {
        this.SetDarkScreenLightEnable(false);
      }
    }
    /// <summary>
    /// Drops every task in every category; nothing runs again until InitGameUnit queues
    /// Task_Initialize.
    /// </summary>
    public override void ResetGameUnit()
    {
      base.ResetGameUnit();
      this.m_taskManager.RemoveAll();
    }
    /// <summary>
    /// Unregistering happens both here and in OnDestroy, so DestructGameUnit can run twice. A
    /// second run finds common.Player already cleared and only repeats the remove calls.
    /// </summary>
    public override void DestroyUnitGameObject()
    {
      this.DestructGameUnit();
      base.DestroyUnitGameObject();
    }

    /// <summary>
    /// The facing animation changes only when the base accepts the new direction, but the walk flag
    /// and animation refresh are applied either way.
    /// </summary>
    protected override bool ChangeCharacterDir(
        Vector3 dir, bool move = true)
    {
      bool ret = base.ChangeCharacterDir(dir, move);
      if (ret && this.m_animCtrl != null)
      {
        this.m_animCtrl.SetStateDir(dir);
      }
      //移動アニメ切り替えは向き変更成功前から行う
      if (this.m_animCtrl != null)
      {
        this.m_animCtrl.SetStateWalk(move);
        this.m_animCtrl.ChangeAnimation(true);
      }
      return ret;
    }

    /// <summary>
    /// Applies a pickup; unhandled types return false without changing any counter. setDrop both
    /// records the item in m_dropItemList, for the types that keep one, and updates lastSetItem and
    /// itemSetNum.
    /// </summary>
    public override bool SetItem(BomType.ITEM_TYPE type, Item.Param param, bool setDrop = true, Item.NetInfo netInfo = new Item.NetInfo())
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        switch (type)
        {
          // Level pickups use the absolute value of pow and clamp at the max: level 4 with pow 2
          // and max 5 becomes 5. The recorded drop still carries the original param.
          case BomType.ITEM_TYPE.FIRE_UP:
            {
              int pow = param.pow;
              if (pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.powerLevel += pow;
              if (this.m_statusData.powerLevelMax < this.m_statusData.powerLevel)
              {
                this.m_statusData.powerLevel = this.m_statusData.powerLevelMax;
              }

              if (setDrop)
              {
                this.m_dropItemList.Add(
                new DropItemInfo(type, param, netInfo));
              }
            }
            break;
          case BomType.ITEM_TYPE.SPEED_UP:
            {
              int pow = param.pow;
              if(pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.speedLevel += pow;
              if (this.m_statusData.speedLevelMax < this.m_statusData.speedLevel)
              {
                this.m_statusData.speedLevel = this.m_statusData.speedLevelMax;
              }

              if (setDrop)
              {
                this.m_dropItemList.Add(
                    new DropItemInfo(type, param, netInfo));
              }
            }
            break;
          case BomType.ITEM_TYPE.BOM_UP:
            {
              int pow = param.pow;
              if (pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.bombLevel += pow;
              if (this.m_statusData.bombLevelMax < this.m_statusData.bombLevel)
              {
                this.m_statusData.bombLevel = this.m_statusData.bombLevelMax;
              }

              if (setDrop)
              {
                this.m_dropItemList.Add(
                new DropItemInfo(type, param, netInfo));
              }
            }
            break;
          // Down items clamp power and bombs at 1 but speed at 0, and they are never recorded for
          // dropping.
          case BomType.ITEM_TYPE.FIRE_DOWN:
            {
              int pow = param.pow;
              if (pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.powerLevel -= pow;
              if (this.m_statusData.powerLevel < 1)
              {
                this.m_statusData.powerLevel = 1;
              }
            }
            break;
          // Speed may reach 0 here; GetMoveSpeed then uses its fixed 0.6 divisor, giving 0.4 / 0.6
          // ≈ 0.67 s per cell.
          case BomType.ITEM_TYPE.SPEED_DOWN:
            {
              int pow = param.pow;
              if (pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.speedLevel -= pow;
              if (this.m_statusData.speedLevel < 0)
              {
                this.m_statusData.speedLevel = 0;
              }
            }
            break;
          case BomType.ITEM_TYPE.BOM_DOWN:
            {
              int pow = param.pow;
              if (pow < 0)
              {
                pow = -pow;
              }
              this.m_statusData.bombLevel -= pow;
              if (this.m_statusData.bombLevel < 1)
              {
                this.m_statusData.bombLevel = 1;
              }
            }
            break;
          case BomType.ITEM_TYPE.PENETRATE:
            this.m_statusData.bomType = BomType.BOMB_TYPE.PENETRATE;
            if (setDrop)
            {
              this.m_dropItemList.Add(
                  new DropItemInfo(type, param, netInfo));
            }
            break;
          case BomType.ITEM_TYPE.KICK:
            this.m_statusData.equipKick = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
              new DropItemInfo(type, param, netInfo));
            }
            break;
          case BomType.ITEM_TYPE.GLOBE:
            this.m_statusData.equipGlobe = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
              new DropItemInfo(type, param, netInfo));
            }
            break;
          // Passes the negated time to the game timer and, if a PressureBlockEvent exists, adds
          // the same time to its wait. Nothing is recorded for dropping.
          case BomType.ITEM_TYPE.TIME:
            {
              float time = param.time;

              BomGameEngine.GetCommonWork().GameTimer.AddTimerAnimation(-time);
              PressureBlockEvent e = GetUtility.GetEvent<PressureBlockEvent>();
              if (null != e)
              {
                e.AddWait(time);
              }
            }
            break;
          // A new barrier replaces any running one: the old effect stops blinking and is
          // destroyed, the BARRIER category is cleared, and a fresh Task_Barrier starts with the
          // scaled duration. Barriers are not recorded for dropping.
          case BomType.ITEM_TYPE.BARRIER:
            this.m_statusData.equipBarrier = true;
            //エフェクト付与
            LORBERIA.TaskManager.ID id =
                    this.m_taskManager.GetTaskId(
                    (int)Player.TASK_TYPE.BARRIER,
                    new LORBERIA.TaskManager.Task(this.Task_Barrier), 0);
            if (id != null)
            {
              object local = this.m_taskManager.GetLocalData(id);
              if (local != null)
              {
                UnitEffect barrier = (UnitEffect)local;
                SystemEffect.EndEffect(barrier.gameObject, typeof(BlinkEffect));
                barrier.DestroyUnitGameObject();
              }
              this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.BARRIER);
            }
            // Duration factor is 1 plus the network or avatar bonus: a 10 s barrier with a 0.5
            // bonus lasts 15 s.
            float barrierTime = 1f;
            if (this.m_statusData.useNetBonus)
            {
              barrierTime += this.m_statusData.netBarrierBonus;
            }
            else
            {
              barrierTime += GetUtility.GetAvaterSkillBonus(BomType.SKIL_TYPE.BARRIER_TIME_UP);
            }
            this.m_taskManager.Add((int)Player.TASK_TYPE.BARRIER,
                new LORBERIA.TaskManager.Task(this.Task_Barrier), param.time * barrierTime);
            break;
          // Destroys any existing sick effect, reverses controls, and restarts both SKUL and
          // INFECTION_SKUL with the scaled time. A second skull therefore restarts the timer
          // rather than extending it.
          case BomType.ITEM_TYPE.SKUL:
            LORBERIA.TaskManager.ID skul = this.m_taskManager.GetTaskId(
                    (int)Player.TASK_TYPE.SKUL, new LORBERIA.TaskManager.Task(this.Task_WaitSkul), 0);
            if (skul != null)
            {
              object local = this.m_taskManager.GetLocalData(skul);
              if (local != null)
              {
                UnitEffect barrier = (UnitEffect)local;
                barrier.DestroyUnitGameObject();
              }
            }
            this.m_statusData.equipTypeSkul = BomType.EQUIP_TYPE_SKUL.REVERSE;
            // Factor is 1 minus the bonus: 10 s with a 0.3 bonus gives 7 s.
            float skulTime = 1f;
            if (this.m_statusData.useNetBonus)
            {
              skulTime -= this.m_statusData.netSkulBonus;
            }
            else
            {
              skulTime -= GetUtility.GetAvaterSkillBonus(BomType.SKIL_TYPE.SKUL_TIME_DOWN);
            }
            float skulWaitTime = param.time * skulTime;
            // Clearing SKUL also discards any queued Task_SkulEnd.
            this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.SKUL);
            this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.INFECTION_SKUL);

            this.m_taskManager.Add(
            (int)Player.TASK_TYPE.SKUL,
            new LORBERIA.TaskManager.Task(this.Task_WaitSkul), skulWaitTime);
            this.m_taskManager.Add(
                (int)Player.TASK_TYPE.INFECTION_SKUL,
                new LORBERIA.TaskManager.Task(this.Task_InfectionSkul), skulWaitTime);

            break;
          // Sets the BOMB bit in moveFilter, which IsMoveStatus consults; LostItem clears the bit
          // again.
          case BomType.ITEM_TYPE.BOMB_PASS:
            this.m_statusData.equipBomPass = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
                  new DropItemInfo(type, param, netInfo));
            }
            this.m_charaStatus.moveFilter |= MapCell.STATE_NO_MOVE_BIT.BOMB;
            break;
          // Same pattern with the SOFT_BLOCK bit.
          case BomType.ITEM_TYPE.BLOCK_PASS:
            this.m_statusData.equipBlockPass = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
                  new DropItemInfo(type, param, netInfo));
            }
            this.m_charaStatus.moveFilter |= MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK;
            break;
          // Adds pow without a clamp, so a negative pow lowers the count.
          case BomType.ITEM_TYPE.STAR:
            this.m_statusData.star += param.pow;
            if (setDrop)
            {
              this.m_dropItemList.Add(
              new DropItemInfo(type, param, netInfo));
            }
            break;
          // Both key kinds set the same flag.
          case BomType.ITEM_TYPE.KEY:
          case BomType.ITEM_TYPE.KEY_SKUL:
            this.m_statusData.key = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
              new DropItemInfo(type, param, netInfo));
            }


            // The skull-key and infection tasks start only when INFECTION_KEY is empty, so a
            // second key does not stack them. The item type travels as the task parameter, so the
            // same kind is handed over later.
            if (this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.INFECTION_KEY))
            {
              if (BomType.ITEM_TYPE.KEY_SKUL == type)
              {
                //スカル特殊タスク
                this.m_taskManager.Add(
                    (int)Player.TASK_TYPE.SKUL_KEY,
                new LORBERIA.TaskManager.Task(this.Task_KeySkul));
              }

              //感染タスク
              this.m_taskManager.Add(
              (int)Player.TASK_TYPE.INFECTION_KEY,
              new LORBERIA.TaskManager.Task(this.Task_InfectionKey), type);
            }
            break;
          case BomType.ITEM_TYPE.DOOR:
            this.m_statusData.door = true;
            break;
          // All three crown kinds share the flag and the infection task.
          case BomType.ITEM_TYPE.CROWN:
          case BomType.ITEM_TYPE.CROWN_WARP:
          case BomType.ITEM_TYPE.CROWN_SPEED:
            this.m_statusData.crown = true;
            if (setDrop)
            {
              this.m_dropItemList.Add(
                  new DropItemInfo(type, param, netInfo));
            }
            if (this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.INFECTION_CROWN))
            {
              this.m_taskManager.Add(
              (int)Player.TASK_TYPE.INFECTION_CROWN,
              new LORBERIA.TaskManager.Task(this.Task_InfectionCrown), type);
            }
            
            // Only CROWN_SPEED starts Task_PumaSpeed, with speedLevelMax as the level to force;
            // LostItem restores the saved old level.
            if (BomType.ITEM_TYPE.CROWN_SPEED == type && 
              this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.TEMP_SPEED))
            {
              this.m_taskManager.Add(
              (int)Player.TASK_TYPE.TEMP_SPEED,
              new LORBERIA.TaskManager.Task(this.Task_PumaSpeed), this.m_statusData.speedLevelMax);
            }
            break;
          // For the main player, coins go straight into the bonus total and are never dropped.
          // Other units record them, so they scatter on death.
          case BomType.ITEM_TYPE.COIN:
            if (null != common && common.Player == this)
            {
              //獲得文章に足すのみ
              common.PlayData.bonusCoin += param.pow;
            }
            else if (setDrop)
            {
              this.m_dropItemList.Add(
                     new DropItemInfo(type, param, netInfo));
            }
            break;
          case BomType.ITEM_TYPE.COIN_BIG:
            if (null != common && common.Player == this)
            {
              //獲得文章に足すのみ
              common.PlayData.bonusCoin += param.pow;
            }
            else if (setDrop)
            {
              this.m_dropItemList.Add(
                     new DropItemInfo(type, param, netInfo));
            }
            break;
          // Keeps the highest rarity seen: boxRare 2 stays 2 after a pow-1 box.
          case BomType.ITEM_TYPE.BOX:
          case BomType.ITEM_TYPE.BOX_GOLD:
            if (null != common && common.Player == this)
            {
              if (common.PlayData.boxRare < param.pow)
              {
                common.PlayData.boxRare = param.pow;
              }
            }
            else if (setDrop)
            {
              this.m_dropItemList.Add(
                     new DropItemInfo(type, param, netInfo));
            }
            break;
          case BomType.ITEM_TYPE.CONTINUE:
            if (null != common && common.Player == this)
            {
              common.PlayData.continueItem = true;
            }
            else if (setDrop)
            {
              this.m_dropItemList.Add(
                     new DropItemInfo(type, param, netInfo));
            }
            break;
          // Returning here skips lastSetItem and itemSetNum.
          default:
            return false;
        }

        if (setDrop)
        {
          this.m_playData.lastSetItem = type;
          ++this.m_playData.itemSetNum;
        }
        return true;
      }
    }
    /// <summary>
    /// Undoes a pickup and removes the first matching drop record. When throwCellPos lies inside
    /// the game area, it also spawns the item at the unit's cell and throws it there. Infection
    /// hand-overs pass Position.minus, so the item changes hands without appearing on the map.
    /// </summary>
    public override bool LostItem(
        BomType.ITEM_TYPE type, Item.Param param, MapCell.Position throwCellPos, Item.NetInfo netInfo)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        switch (type)
        {
          // Unlike SetItem, pow is subtracted as given, and all three levels floor at 1.
          case BomType.ITEM_TYPE.FIRE_UP:
            this.m_statusData.powerLevel -= param.pow;
            if (this.m_statusData.powerLevel < 1)
            {
              this.m_statusData.powerLevel = 1;
            }
            break;
          case BomType.ITEM_TYPE.SPEED_UP:
            this.m_statusData.speedLevel -= param.pow;
            if (this.m_statusData.speedLevel < 1)
            {
              this.m_statusData.speedLevel = 1;
            }
            break;
          case BomType.ITEM_TYPE.BOM_UP:
            this.m_statusData.bombLevel -= param.pow;
            if (this.m_statusData.bombLevel < 1)
            {
              this.m_statusData.bombLevel = 1;
            }
            break;
          case BomType.ITEM_TYPE.PENETRATE:
            this.m_statusData.bomType = BomType.BOMB_TYPE.NORMAL;
            break;
          case BomType.ITEM_TYPE.KICK:
            this.m_statusData.equipKick = false;
            break;
          case BomType.ITEM_TYPE.GLOBE:
            this.m_statusData.equipGlobe = false;
            break;
          case BomType.ITEM_TYPE.BOMB_PASS:
            this.m_statusData.equipBomPass = false;
            this.m_charaStatus.moveFilter &= ~(MapCell.STATE_NO_MOVE_BIT.BOMB);
            break;
          case BomType.ITEM_TYPE.BLOCK_PASS:
            this.m_statusData.equipBlockPass = false;
            this.m_charaStatus.moveFilter &= ~(MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK);
            break;
          case BomType.ITEM_TYPE.STAR:
            this.m_statusData.star -= param.pow;
            break;
          case BomType.ITEM_TYPE.KEY:
          case BomType.ITEM_TYPE.KEY_SKUL:
            this.m_statusData.key = false;
            break;
          case BomType.ITEM_TYPE.CROWN:
          case BomType.ITEM_TYPE.CROWN_WARP:
          case BomType.ITEM_TYPE.CROWN_SPEED:
            this.m_statusData.crown = false;
            // Offline, the speed level saved by Task_PumaSpeed is put back. In network battles
            // Task_PumaSpeed never saved one, so only the task is removed.
            if (BomType.ITEM_TYPE.CROWN_SPEED == type)
            {
              LORBERIA.TaskManager.ID id =
                      this.m_taskManager.GetTaskId(
                      (int)Player.TASK_TYPE.TEMP_SPEED,
                      new LORBERIA.TaskManager.Task(this.Task_PumaSpeed), 0);
              if (id != null)
              {
                NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
                bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle();
                if (false == isNetBattle)
                {
                  object local = this.m_taskManager.GetLocalData(id);
                  if (local != null)
                  {
                    // Level 2 before a crown-speed pickup with max 5 becomes 5 while the crown is
                    // held and 2 again here.
                    int saveSpeedLevel = (int)local;
                    this.m_statusData.speedLevel = saveSpeedLevel;
                  }
                }
                this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.TEMP_SPEED);
              }
            }
            break;
          // Rarity resets to 0 even if other boxes were collected.
          case BomType.ITEM_TYPE.BOX:
          case BomType.ITEM_TYPE.BOX_GOLD:
            if (null != common && common.Player == this)
            {
              common.PlayData.boxRare = 0;
            }
            break;
          case BomType.ITEM_TYPE.COIN:
          case BomType.ITEM_TYPE.COIN_BIG:
            if (null != common && common.Player == this)
            {
              common.PlayData.bonusCoin -= param.pow;
            }
            break;
          // Returns before the drop list and the map are touched.
          default:
            return false;
        }

        //Lv以外削除
        DropItemInfo drop = new DropItemInfo();
        // Removes at most one record, so level items gained several times keep their other
        // records.
        foreach (DropItemInfo info in this.m_dropItemList)
        {
          if (info.type != type)
          {
            continue;
          }
          drop = info;
          break;
        }
        // A zero-initialised drop means no record of this type was found.
        if (drop.type != default(BomType.ITEM_TYPE))
        {
          this.m_dropItemList.Remove(drop);
        }

        // Out-of-area targets such as Position.minus skip spawning entirely.
        if (common.Map.IsInnerGameArea(throwCellPos))
        {
          Item obj = Item.CreateItemCell(
               type, this.GetCellPosition());
          obj.SetItemParam(param);
          obj.SetNetInfo(netInfo);
          obj.Throw(throwCellPos, 0.2f, 2, 0.5f);
          // Remembered so that later random drops pick other cells.
          this.m_dropPositionList.Add(throwCellPos);

          //投擲位置リストを一定時間後にクリアするタスク
          if (!this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.POST_SYSTEM,
            new LORBERIA.TaskManager.Task(this.Task_ClearDropPositionList)))
          {
            // Task_ClearDropPositionList empties the list and finishes on its first run, so the
            // positions last only until POST_SYSTEM next executes. Only one such task is queued at
            // a time.
            this.m_taskManager.Add(
                (int)Player.TASK_TYPE.POST_SYSTEM,
                new LORBERIA.TaskManager.Task(this.Task_ClearDropPositionList));
          }
        }
        
      }
      return true;
    }

    /// <summary>
    /// Returns at once when IsCacheLoaded reports true. Otherwise it pre-creates ten normal and ten
    /// penetrating bombs and reserves one pooled instance of each effect prefab that loaded.
    /// </summary>
    public override void LoadCacheData()
    {
      if (this.IsCacheLoaded())
      {
        return;
      }

      base.LoadCacheData();
      Bomb.CacheBomb(BomType.BOMB_TYPE.NORMAL, 10);
      Bomb.CacheBomb(BomType.BOMB_TYPE.PENETRATE, 10);

      this.LoadResource();
      if (this.m_resourceData.sickEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.sickEffect, 1);
      if (this.m_resourceData.barrierEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.barrierEffect, 1);
      if (this.m_resourceData.chatIcon != null)
        PrefabPool.ReserveAsync(this.m_resourceData.chatIcon, 1);

      if (this.m_resourceData.stunEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.stunEffect, 1);
      if (this.m_resourceData.hitEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.hitEffect, 1);
      if (this.m_resourceData.keyEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.keyEffect, 1);
      if (this.m_resourceData.crownEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.crownEffect, 1);
      if (this.m_resourceData.warpEffect != null)
        PrefabPool.ReserveAsync(this.m_resourceData.warpEffect, 1);
      if (this.m_resourceData.graveGimmic != null)
        PrefabPool.ReserveAsync(this.m_resourceData.graveGimmic, 1);
    }
    #endregion OverrideMethods

    #region PublicMethods
    /// <summary>
    /// Refused when dead, when given null, or when already holding. Otherwise it clears STATE and
    /// ATTACK, takes the bomb out of the map so its cell frees up, and queues Task_BombHoldState
    /// and Task_Grasb, which parents the bomb to the hold point.
    /// </summary>
    public bool GrasbBomb(Bomb bomb)
    {
      lock (this)
      {
        if (this.IsDead() || null == bomb ||
        this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombHoldState)))
        {
          return false;
        }
        this.m_grasbBomb = bomb;

        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.ATTACK);

        CommonWork common = BomGameEngine.GetCommonWork();
        common.Map.RemoveElement(this.m_grasbBomb);

        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombHoldState));

        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task(this.Task_Grasb), bomb);

        return true;
      }
    }
    /// <summary>
    /// A dead unit still holding a bomb throws it immediately, without tasks. Otherwise the unit
    /// must be in the hold state. It turns to dir first, because Task_Throw aims with
    /// GetBombThrowParam, which reads the facing.
    /// </summary>
    public bool ThrowBomb(Vector2 dir)
    {
      lock (this)
      {
        if (this.IsDead() && null != this.m_grasbBomb)
        {
          Bomb.ThrowParam param = this.GetBombThrowParam();
          this.m_grasbBomb.Throw(param);
          this.m_grasbBomb = null;
          return true;
        }
        bool isBombHoldState = this.m_taskManager.IsTaskType(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombHoldState));

        if (this.IsDead() || isBombHoldState == false || null == this.m_grasbBomb)
        {
          return false;
        }

        this.ChangeCharacterDir(dir, false);

        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.ATTACK);
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task(this.Task_Throw), this.m_grasbBomb);
        // The throw state freezes movement for its wait, then finishes, and the Task_NeutralState
        // queued behind it takes over.
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombThrowState));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_NeutralState));
        return true;
      }
    }
    /// <summary>
    /// Refused while a kick is already in progress. The kick itself happens in Task_Kick; STATE
    /// becomes the short kick freeze followed by neutral.
    /// </summary>
    public bool KickBomb(Bomb bomb, Vector2 dir)
    {
      lock (this)
      {
        if (this.IsDead() || null == bomb ||
        this.m_taskManager.IsTaskType(
        (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombKickState)))
        {
          return false;
        }

        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.ATTACK);
        Bomb.KickParam param = new Bomb.KickParam();
        param.bomb = bomb;
        param.dir = dir;
        param.pow = this.m_statusData.kickPow;
        // Fixed kick speed; pow comes from kickPow.
        param.speed = 1f;

        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ATTACK, new LORBERIA.TaskManager.Task(this.Task_Kick), param);
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombKickState));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_NeutralState));
        return true;
      }
    }
    /// <summary>
    /// Kicks along the current facing.
    /// </summary>
    public bool KickBomb(Bomb bomb)
    {
      lock (this)
      {
        return this.KickBomb(bomb, this.GetCharacterDir());
      }
    }

    /// <summary>
    /// 顔チャット開始
    /// </summary>
    /// <param name="faceId"> 対象バルーンのid</param>
    public void StartFaceChat(int faceId)
    {
      lock (this)
      {
        // A new face replaces any icon still queued.
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.FACE_CHAT);
        this.m_taskManager.Add((int)Player.TASK_TYPE.FACE_CHAT, new LORBERIA.TaskManager.Task(this.Task_FaceChat), faceId);
      }
    }

    /// <summary>
    /// Delegates to the PlayerAi component when one is attached and does nothing otherwise.
    /// </summary>
    public override void ResetAI()
    {
      PlayerAi ai = this.GetComponent<PlayerAi>();
      if (null == ai)
      {
        return;
      }
      ai.ResetAI();
    }

    /// <summary>
    /// Queues two ERASE tasks. Task_WaitDeadEnd holds until the dead sequence reaches
    /// Task_DeadEndState, then Task_Erase hides the unit.
    /// </summary>
    public void ErasePlayer(float eraseTime = 3f, bool destroyFromAi = false)
    {
      lock (this)
      {
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ERASE,
            new LORBERIA.TaskManager.Task(this.Task_WaitDeadEnd));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ERASE,
            new LORBERIA.TaskManager.Task(this.Task_Erase), destroyFromAi);
      }
    }
    /// <summary>
    /// Each call queues its own Task_AddMove, which shifts the unit once by move and ends.
    /// </summary>
    public void AddMove(Vector3 move)
    {
      lock (this)
      {
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.ADD_MOVE,
            new LORBERIA.TaskManager.Task(this.Task_AddMove), move);
      }
    }
    /// <summary>
    /// Fails when CommonWork is missing or another numbered player already uses no. On success,
    /// color follows the number, the unit's z becomes no × 0.5, and its graphics z becomes no:
    /// number 2 gives 1.0 and 2.
    /// </summary>
    public bool SetPlayerNo(int no)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        if (null == common)
        {
          return false;
        }

        IList<GameUnit> players =
                    common.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
        foreach (Player player in players)
        {
          if (player.GetPlayerNo() < 0)
          {
            continue;
          }
          if (player != this &&
              player.GetPlayerNo() == no)
          {
            return false;
          }
        }

        this.m_playerNo = no;
        this.m_statusData.playerColor = this.m_playerNo;
        this.SetPositionZ(this.m_playerNo * 0.5f);
        GameObject gameObject = this.GetUnitGraphics2DObject();
        Vector3 pos = gameObject.transform.position;
        gameObject.transform.position = new Vector3(pos.x, pos.y, 0f + no);

        // Reapplies the sprites for the new color.
        this.ChangeCharacter();
      }

      return true;
    }

    public void SetPlayerRank(int rank, int rankType, int rankVar)
    {
      this.m_playerRank = rank;
      //対戦ランキングのランク算出に必要
      this.m_playerRankType = rankType;
      this.m_playerRankVar = rankVar;
    }

    public void SetPlayerType(int type)
    {
      lock (this)
      {
        this.m_statusData.playerType = type;
        // Reapplies the color, because SetPlayerColor's range depends on the type.
        this.SetPlayerColor(this.m_statusData.playerColor);
        this.ChangeCharacter();
      }
    }
    
    /// <summary>
    /// Switches SetItem to the battle player's skill bonuses instead of the local avatar's.
    /// </summary>
    public void SetNetPlayerStatus(Garvetra.Bom.Net.Battle.BattlePlayer battlePlayer)
    {
      this.m_statusData.useNetBonus = true;
      this.m_statusData.netBarrierBonus = GetUtility.GetBattlePlayerSkillBonus(BomType.SKIL_TYPE.BARRIER_TIME_UP, battlePlayer);
      this.m_statusData.netSkulBonus = GetUtility.GetBattlePlayerSkillBonus(BomType.SKIL_TYPE.SKUL_TIME_DOWN, battlePlayer);
    }

    /// <summary>
    /// Builds sprites for the given type and color without storing them in StatusData; -1 means the
    /// current value.
    /// </summary>
    public void CacheCharacter(int playerType, int colorType)
    {
      this.ChangeCharacter(playerType, colorType);
    }
    public void CacheCharacter(int playerType) { this.CacheCharacter(playerType, -1); }
    public void CacheCharacter(int playerType, BomberType.TYPE colorType) { this.CacheCharacter(playerType, (int)colorType); }

    /// <summary>
    /// Negative values are ignored. Non-zero types on player numbers 4 and up fold into 0-3, and
    /// all others into 0-7. Type 1 on player 5 with 6 gives 2; type 0 with 9 gives 1.
    /// </summary>
    public void SetPlayerColor(int type)
    {
      lock (this)
      {
        if (type < 0)
        {
          return;
        }
        if (this.m_statusData.playerType != 0 && this.m_playerNo >= 4)
        {
          m_statusData.playerColor = (type % 4);
        }
        else
        {
          m_statusData.playerColor = (type % 8);
        }
      }
    }
    /// <summary>
    /// Rebuilds the controller only on a real change; CreateBomController does nothing for units
    /// other than the main player.
    /// </summary>
    public void SetControllerType(BomController.INPUT_TYPE type)
    {
      lock (this)
      {
        if (this.m_controllerType == type)
        {
          return;
        }

        this.m_controllerType = type;

        this.CreateBomController();
      }
    }

    /// <summary>
    /// Each cap is floored at 1. Current levels are not clamped here; InitializeBaseStatus clamps
    /// them against these caps.
    /// </summary>
    public void SetBaseStatusMax(int pow, int speed, int bomb)
    {
      lock (this)
      {
        this.m_statusData.powerLevelMax = pow;
        if (this.m_statusData.powerLevelMax < 1)
        {
          this.m_statusData.powerLevelMax = 1;
        }
        this.m_statusData.speedLevelMax = speed;
        if (this.m_statusData.speedLevelMax < 1)
        {
          this.m_statusData.speedLevelMax = 1;
        }
        this.m_statusData.bombLevelMax = bomb;
        if (this.m_statusData.bombLevelMax < 1)
        {
          this.m_statusData.bombLevelMax = 1;
        }
      }
    }
    /// <summary>
    /// Reads the caps, so SetBaseStatusMax must come first. Power and bombs end in 1..max and speed
    /// in 0..max: pow 7 with max 5 gives 5, and pow 0 gives 1.
    /// </summary>
    public void InitializeBaseStatus(int pow, int speed, int bomb)
    {
      lock (this)
      {
        this.m_statusData.powerLevel = pow;
        if (this.m_statusData.powerLevel < 1)
        {
          this.m_statusData.powerLevel = 1;
        }
        else if (this.m_statusData.powerLevelMax < pow)
        {
          this.m_statusData.powerLevel = this.m_statusData.powerLevelMax;
        }

        this.m_statusData.speedLevel = speed;
        if (this.m_statusData.speedLevel < 0)
        {
          this.m_statusData.speedLevel = 0;
        }
        else if (this.m_statusData.speedLevelMax < speed)
        {
          this.m_statusData.speedLevel = this.m_statusData.speedLevelMax;
        }

        this.m_statusData.bombLevel = bomb;
        if (this.m_statusData.bombLevel < 1)
        {
          this.m_statusData.bombLevel = 1;
        }
        else if (this.m_statusData.bombLevelMax < bomb)
        {
          this.m_statusData.bombLevel = this.m_statusData.bombLevelMax;
        }
      }
    }
    public void SetPlayerName(string name)
    {
      lock (this)
      {
        if (null == name)
        {
          name = string.Empty;
        }
        this.m_statusData.playerName = name;
      }
    }

    /// <summary>
    /// Pausing the main player also disables engine input. Beyond the base pause, this pauses the
    /// barrier's blink effect and the BARRIER, SKUL and five movement categories, and sets
    /// animation speed to 0 until unpaused.
    /// </summary>
    public override void SetPause(bool enable)
    {
      lock (this)
      {
        base.SetPause(enable);
        //操作
        CommonWork common = BomGameEngine.GetCommonWork();
        if (common != null)
        {
          Player player = common.Player;
          if (this == player)
          {
            BomGameEngine.GetInstance().SetInputEnable(!enable);
          }
        }

        LORBERIA.TaskManager.ID id =
                this.m_taskManager.GetTaskId(
               (int)Player.TASK_TYPE.BARRIER,
               new LORBERIA.TaskManager.Task(this.Task_Barrier), 0);
        if (id != null)
        {
          object local = this.m_taskManager.GetLocalData(id);
          if (local != null)
          {
            UnitEffect barrier = (UnitEffect)local;

            SystemEffect.PauseEffect(enable, barrier.gameObject, typeof(BlinkEffect));
          }
        }
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.BARRIER, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.SKUL, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.UPDATE_MOVE_SPEED, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.ADD_MOVE, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.MOVE, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.MOVE_COLLISION, enable);
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.MOVE_END, enable);

        GameObject gameObject = this.GetUnitGraphics2DObject();
        if (null == this.m_animCtrl)
        {
          this.m_animCtrl = gameObject.GetComponent<PlayerAnimationController>();
        }

        if (enable)
        {
          if (null != this.m_animCtrl)
          {
            this.m_animCtrl.SetAnimationSpeed(0f);
          }
        }
        else
        {
          if (null != this.m_animCtrl)
          {
            this.m_animCtrl.SetAnimationSpeed(1f);
          }
        }
      }
    }

    public Vector3 SetBombSetPoint(Vector3 pos)
    {
      return this.m_playerPivotData.bombSetPoint != null ? 
          this.m_playerPivotData.bombSetPoint.transform.position : this.GetCorePosition();
    }

    public void SetChatIconGraphicsEnable(bool enable)
    {
      if (null != this.m_chatIcon)
      {
        this.m_chatIcon.SetGraphicsEnable(enable);
      }
    }
    #endregion PublicMethods

    #region Getter
    /// <summary>
    /// Falls back to the core position when the prefab has no bomb-set anchor.
    /// </summary>
    public Vector3 GetBombSetPoint()
    {
      return this.m_playerPivotData.bombSetPoint != null ? 
          this.m_playerPivotData.bombSetPoint.transform.position : this.GetCorePosition();
    }
    public int GetPlayerNo()
    {
      return this.m_playerNo;
    }
    public int GetPlayerRank()
    {
      return this.m_playerRank;
    }
    public int GetPlayerRankType()
    {
      return this.m_playerRankType;
    }
    public int GetPlayerRankVar()
    {
      return this.m_playerRankVar;
    }
    public int GetKillerUnitHash()
    {
      return this.m_playData.killerUnitHash;
    }
    public float GetMoveSpeed()
    {
      return this.GetMoveSpeed(this.m_statusData.speedLevel);
    }
    /// <summary>
    /// Seconds per cell: speed / 1.25^level, with level 0 using 0.6 as the divisor instead. Level 2
    /// gives 0.4 / 1.5625 = 0.256 s, and level 5 about 0.131 s.
    /// </summary>
    public float GetMoveSpeed(int speedLevel)
    {
      return this.m_settingData.speed / (speedLevel == 0 ? 0.6f :
       Mathf.Pow(1f + this.m_settingData.speedLevelRatio, (float)speedLevel));
    }
    public BomController.INPUT_TYPE GetContorollerType()
    {
      return this.m_controllerType;
    }
    public string GetPlayerName()
    {
      return m_statusData.playerName;
    }
    public int GetStarNum()
    {
      return this.m_statusData.star;
    }
    public Player.StatusData GetStatusData()
    {
      return this.m_statusData;
    }
    public Player.PlayData GetPlayData()
    {
      return this.m_playData;
    }
    /// <summary>
    /// Remaining skull seconds: the running Task_WaitSkul's duration minus its elapsed time, or -1
    /// when none runs. An 8 s skull after 3 s returns 5.
    /// </summary>
    public float GetSkulTime()
    {
      lock (this)
      {
        LORBERIA.TaskManager.ID id =
                this.m_taskManager.GetTaskId(
               (int)Player.TASK_TYPE.SKUL,
               new LORBERIA.TaskManager.Task(this.Task_WaitSkul), 0);
        if (id == null)
        {
          return -1f;
        }
        object param = this.m_taskManager.GetParam(id);
        if (param == null)
        {
          return -1f;
        }
        float waitTime = (float)param;
        float execTime = this.m_taskManager.GetTaskTime(id);

        return waitTime - execTime;
      }
    }
    public Sprite[] GetPlayerBaseSprite()
    {
      return this.m_baseSprite;
    }
    public Dictionary<int, Sprite> GetPlayerSpecialSprite()
    {
      return this.m_specialSpriteList;
    }
    /// <summary>
    /// Builds "pltxt_" followed by the type as three digits and the color as written: type 2, color
    /// 3 gives "pltxt_0023". Returns null without an engine instance.
    /// </summary>
    public Texture2D GetPlayerTexture(int type, int color)
    {
      lock (this)
      {
        if (null == BomGameEngine.GetInstance())
        {
          return null;
        }
        int charaType = type;
        int colorType = color;
        string resName = "pltxt_" + string.Format("{0:000}", charaType) + colorType;
        string resPath = BomType.ASSET_BUNDLES.CHARACTER.GetTexPath(resName);
        LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();
        return resManager.LoadAsset(resPath, typeof(Texture2D)) as Texture2D;
      }
    }
    /// <summary>
    /// The target cell is throwPow cells ahead of the bomb-set cell: from (4,5) facing right with 3
    /// it is (7,5), and dir is the normalised offset (1,0).
    /// </summary>
    public Bomb.ThrowParam GetBombThrowParam()
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      Map map = common.Map;
      Vector3 myDir = this.GetCharacterDir();
      MapCell.Position myPos = map.GetCellPos(this.GetBombSetPoint());
      Bomb.ThrowParam param = new Bomb.ThrowParam();
      param.popNum = 10;
      param.speed = 0.25f;
      param.throwPow = 0.5f;
      param.targetCellPos = myPos + myDir * (float)this.m_statusData.throwPow;
      param.dir = new Vector2(
          param.targetCellPos.x - myPos.x, param.targetCellPos.y - myPos.y).normalized;
      return param;
    }

    /// <summary>
    /// Counts records of one type, such as how many FIRE_UP pickups will drop.
    /// </summary>
    public int GetDropItemNum(BomType.ITEM_TYPE itemType)
    {
      int ret = 0;
      foreach (DropItemInfo info in this.m_dropItemList)
      {
        if (info.type != itemType)
        {
          continue;
        }
        ++ret;
      }
      return ret;
    }
    /// <summary>
    /// Zero-based index among records of the given type: for [FIRE_UP, BOM_UP, FIRE_UP], FIRE_UP
    /// index 1 is the third entry. An out-of-range index yields a zero-initialised record.
    /// </summary>
    public Player.DropItemInfo GetDropInfo(BomType.ITEM_TYPE itemType, int index)
    {
      foreach (DropItemInfo info in this.m_dropItemList)
      {
        if (info.type != itemType)
        {
          continue;
        }
        if (index <= 0)
        {
          return info;
        }
        --index;
      }
      return new DropItemInfo();
    }
    /// <summary>
    /// A cell is walkable if its state passes the move filter or it holds one of this unit's foot
    /// bombs; null is never walkable.
    /// </summary>
    public bool IsMoveEnableCell(MapCell cell)
    {
      const bool canFootBomb = true;
      return (null != cell) &&
      (cell.IsMoveStatus(this.GetMoveFilter()) ||
        this.IsFootBomb(cell) == canFootBomb);
    }
    /// <summary>
    /// True when the cell contains any bomb the unit is still standing over.
    /// </summary>
    public bool IsFootBomb(MapCell cell)
    {
      if (null == cell)
      {
        return false;
      }
      foreach (Bomb b in this.m_footBombList.Values)
      {
        if (null != b && cell.IsUnitInstance(b))
        {
          return true;
        }
      }
      return false;
    }
    public bool IsFootBombUnit(Bomb bomb)
    {
      if (null == bomb)
      {
        return false;
      }
      foreach (Bomb b in this.m_footBombList.Values)
      {
        if (b == bomb)
        {
          return true;
        }
      }
      return false;
    }
    public bool IsCrown()
    {
      return this.m_statusData.crown;
    }
    public bool IsKey()
    {
      return this.m_statusData.key;
    }
    public bool IsDoor()
    {
      return this.m_statusData.door;
    }
    public bool IsWin()
    {
      return this.m_taskManager.IsTaskType(
      (int)Player.TASK_TYPE.STATE,
      new LORBERIA.TaskManager.Task(this.Task_WinState));
    }
    public bool IsMove()
    {
      return !this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.MOVE);
    }
    public bool IsMoveSlide()
    {
      return this.m_playData.isSlide;
    }
    public bool IsSkul()
    {
      return !this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.SKUL);
    }
    public bool IsGrasb()
    {
      return this.m_taskManager.IsTaskType(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombHoldState));
    }
    /// <summary>
    /// Same bomb-count test as ExecuteAttack; the bomb guide uses it to choose its animation.
    /// </summary>
    public bool IsBombSetNumEnable()
    {
      return GetUtility.GetMyBombNum(this) < this.m_statusData.bombLevel;
    }
    public bool IsErase()
    {
      return this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.ERASE,
          0, new LORBERIA.TaskManager.Task(this.Task_Erase));
    }
    public bool IsDeadEnd()
    {
      return this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
        0, new LORBERIA.TaskManager.Task(this.Task_DeadEndState));
    }
    /// <summary>
    /// True for any of the three tasks queued by the KILL event.
    /// </summary>
    public bool IsDeadState()
    {
      return
      (false != this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
        new LORBERIA.TaskManager.Task(this.Task_DeadState))) ||
      (false != this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
        new LORBERIA.TaskManager.Task(this.Task_DeadWaitState))) ||
      (false != this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
        new LORBERIA.TaskManager.Task(this.Task_DeadEndState)));
    }

    /// <summary>
    /// True only in the blinking tail of a barrier: the barrier is equipped, its task still holds
    /// the effect, and a BlinkEffect is running on it.
    /// </summary>
    public bool IsBarrierBlink()
    {
      if(false == this.m_statusData.equipBarrier)
      {
        return false;
      }

      LORBERIA.TaskManager.ID id =
              this.m_taskManager.GetTaskId(
             (int)Player.TASK_TYPE.BARRIER,
             new LORBERIA.TaskManager.Task(this.Task_Barrier), 0);
      if (id == null)
      {
        return false;
      }
      object local = this.m_taskManager.GetLocalData(id);
      if (local == null)
      {
        return false;
      }

      UnitEffect barrier = (UnitEffect)local;
      return SystemEffect.IsEffect<BlinkEffect>(barrier.gameObject);
    }
    #endregion Getter

    /// <summary>
    /// For the main player, destroys the BomController component. Then it removes the unit from the
    /// container, clears common.Player or removes the unit from SubPlayer, and removes its map
    /// entries.
    /// </summary>
    protected void DestructGameUnit()
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      if (null != common)
      {
        if (this == common.Player)
        {
          UnityEngine.Object.Destroy(common.BomController);
        }
        common.UnitContainer.Remove(this);
        if (common.Player == this)
        {
          common.Player = null;
        }
        else
        {
          common.SubPlayer.Remove(this);
        }
        if (null != common.Map)
        {
          common.Map.RemoveElementAll(this, null);
        }
      }
    }
    /// <summary>
    /// -1 arguments fall back to the stored type and color. Type 0 with color 0 loads no texture,
    /// so CreateChangeSprite gets null; any other pair loads the matching texture.
    /// </summary>
    protected void ChangeCharacter(int charaType = -1, int colorType = -1)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();

        //子供のTagを使ってリソース読み込む　非アクティブだと子供のコンポーネントを参照できない
        bool isActive = this.gameObject.activeSelf;
        if (false == isActive)
        {
          this.gameObject.SetActive(true);
        }
        this.LoadBaseSprite();

        Texture2D newPlayer = null;
        if (charaType < 0)
        {
          charaType = this.m_statusData.playerType;
        }
        if (colorType < 0)
        {
          colorType = this.m_statusData.playerColor;
        }
        // The main player with type 0 switches to type 1 while CommonWork's event switch list
        // contains an entry whose value1 matches the name checked here.
        if (charaType == 0)
        {
          if (common.Player == this)
          {
            foreach (CampaignData campaingData in common.EventSwitchList)
            {
              string eventName = campaingData.value1;
              if (!"AprilFool".Equals(eventName))
              {
                continue;
              }
              charaType = 1;
              break;
            }
          }
        }
        if (charaType != 0 || colorType != 0)
        {
          newPlayer = this.GetPlayerTexture(
              charaType, colorType);
        }
        if (null == this.m_animCtrl)
        {
          GameObject gameObject = this.GetUnitGraphics2DObject();
          this.m_animCtrl = gameObject.GetComponent<PlayerAnimationController>();
        }

        if (null != this.m_animCtrl)
        {
          this.m_specialSpriteList =
                this.m_animCtrl.CreateChangeSprite(this.m_baseSprite, newPlayer);
          if (null == this.m_specialSpriteList)
          {
            if (charaType < 0)
            {
              this.m_statusData.playerType = 0;
            }
            if (colorType < 0)
            {
              this.m_statusData.playerColor = 0;
            }
          }
        }

        //子供のTagを使ってリソース読み込む　非アクティブだと子供のコンポーネントを参照できない
        if (this.gameObject.activeSelf != isActive)
        {
          this.gameObject.SetActive(isActive);
        }
      }

      
    }
    /// <summary>
    /// Edge detection on the MOVE control. Releasing queues Task_MoveEnd. Pressing or changing
    /// direction replaces the move task, notifies the network and starts the speed ramp. Holding
    /// only re-adds Task_Move when something removed it, as the throw and kick states do. Returns
    /// false only while idle.
    /// </summary>
    protected bool ExecuteMove()
    {
      lock (this)
      {
        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        int nowControl = this.GetNowControl(Character.CONTROL_TYPE.MOVE);
        int preControl = this.GetPreControl(Character.CONTROL_TYPE.MOVE);
        if (nowControl == 0)
        {
          //停止時設定
          this.m_playData.moveTime = 0f;

          bool isStopTrigger = (nowControl != preControl);
          if (isStopTrigger)
          {
            this.m_taskManager.Add(
                        (int)Player.TASK_TYPE.MOVE_END,
                        new LORBERIA.TaskManager.Task(this.Task_MoveEnd));

            return true;
          }
          return false;
        }

        bool isMoveTrigger = (nowControl != preControl);
        // nowControl 3 gives Vector3.up.
        Vector3 dir = this.MOVE_DIR_LIST[nowControl];
        if (isMoveTrigger)
        {
          //移動開始設定
          this.m_playData.isMoveSync = true;

          // Replacing rather than adding keeps a single Task_Move with the new direction.
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          if (netBattle != null && netBattle.IsNetworkBattle())
          {
            netBattle.SendMove(this, (BomType.DIR_TYPE)nowControl);
          }

          //継続移動設定
          this.m_taskManager.Add(
              (int)Player.TASK_TYPE.MOVE,
          new LORBERIA.TaskManager.Task(this.Task_Move), dir);

          //速度補正
          this.m_taskManager.Add(
        (int)Player.TASK_TYPE.UPDATE_MOVE_SPEED_RATIO,
        new LORBERIA.TaskManager.Task(this.Task_UpdateSpeedRatio));
        }
        else if (this.m_taskManager.IsEmpty((int)Player.TASK_TYPE.MOVE))
        {
          // Restores walking after a freeze state cleared MOVE while the control stayed held.
          this.m_taskManager.Add(
              (int)Player.TASK_TYPE.MOVE,
          new LORBERIA.TaskManager.Task(this.Task_Move), dir);
        }
        return true;
      }
    }
    /// <summary>
    /// Acts only on the frame the ATTACK control changes, but returns true whenever it is non-zero,
    /// even when nothing happens.
    /// </summary>
    protected bool ExecuteAttack()
    {
      lock (this)
      {
        int nowControl = this.GetNowControl(Character.CONTROL_TYPE.ATTACK);
        int preControl = this.GetPreControl(Character.CONTROL_TYPE.ATTACK);
        if (nowControl == 0)
        {
          return false;
        }

        bool isTrigger = (nowControl != preControl);
        if (isTrigger)
        {
          //発射可能な総数を超えていたら発射しない
          int nowBombNum = GetUtility.GetMyBombNum(this);
          // bombLevel 2 with two bombs already out refuses.
          if (this.m_statusData.bombLevel <= nowBombNum)
          {
            return false;
          }

          //爆弾を設置できない場合発射しない
          CommonWork common = BomGameEngine.GetCommonWork();
          // The target is the bomb-set cell, which must accept a bomb and contain no Warp.
          MapCell cell = common.Map.GetCell(
              common.Map.GetCellPos(this.GetBombSetPoint()));
          if (null == cell || !cell.IsBombStatus() 
              || cell.IsUnit<Warp> ()) 
          {
            return false;
          }

          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.ATTACK);
          this.m_taskManager.Add(
              (int)Player.TASK_TYPE.ATTACK,
              new LORBERIA.TaskManager.Task(this.Task_Attack), this.m_statusData.bomType);

          // Vibration is for the main player only.
          if (BomGameEngine.GetCommonWork().Player == this as Player)
          {
            GetUtility.Vibrate(10, true);
          }
        }
        return true;
      }
    }
    /// <summary>
    /// Needs the glove and a fresh ATTACK edge. While holding, the bomb is thrown along the facing,
    /// or reported in network battles. Otherwise a bomb on the bomb-set cell is caught, provided
    /// the unit is near the cell centre and has walked no longer than moveThrowTime.
    /// </summary>
    protected bool ExecuteGlove()
    {
      lock (this)
      {
        if (false == this.m_statusData.equipGlobe)
        {
          return false;
        }

        int nowControl = this.GetNowControl(Character.CONTROL_TYPE.ATTACK);
        int preControl = this.GetPreControl(Character.CONTROL_TYPE.ATTACK);
        if (nowControl == 0)
        {
          return false;
        }

        bool isTrigger = (nowControl != preControl);
        if (false == isTrigger)
        {
          return false;
        }

        CommonWork common = BomGameEngine.GetCommonWork();
        if (common == null || common.Map == null)
        {
          return false;
        }

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();

        bool isGrasbState = this.m_taskManager.IsTaskType(
            (int)Player.TASK_TYPE.STATE, new LORBERIA.TaskManager.Task(this.Task_BombHoldState));
        if (isGrasbState && null != this.m_grasbBomb)
        {
          if (netBattle != null && netBattle.IsNetworkBattle())
          {
            netBattle.SendBombThrow(
                this.m_grasbBomb, this.GetCellPosition(), this.GetCharacterDir());
          }
          else
          {
            this.ThrowBomb(this.GetCharacterDir());
          }
        }
        else
        {
          // Walking 0.5 s against a 0.3 s setting refuses the catch.
          if (this.m_playData.moveTime > this.m_settingData.moveThrowTime)
          {
            return false;
          }
          Map map = common.Map;
          Bomb bomb = null;
          Vector2 bomSetPos = this.GetBombSetPoint();
          MapCell cell = map.GetCell(map.GetCellPos(bomSetPos));
          if (null != cell)
          {
            bomb = cell.GetUnit<Bomb>(0);
          }
          if (null == bomb)
          {
            return false;
          }
          if (!this.IsCellCorePos())
          {
            return false;
          }
          if (netBattle != null && netBattle.IsNetworkBattle())
          {
            netBattle.SendBombCatch(bomb);
          }
          else
          {
            this.GrasbBomb(bomb);
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Runs every frame a MOVE control is held, not only on the edge. The bomb in the cell one
    /// world unit ahead must not already be kicked, must be far enough along the axis and not
    /// underfoot, and must have a free or item cell behind it. The unit must also be near its cell
    /// centre.
    /// </summary>
    protected bool ExecuteKick()
    {
      lock (this)
      {
        if (false == this.m_statusData.equipKick ||
            true == this.m_statusData.equipBomPass)
        {
          return false;
        }

        int nowControl = this.GetNowControl(Character.CONTROL_TYPE.MOVE);
        if (nowControl == 0)
        {
          return false;
        }

        CommonWork common = BomGameEngine.GetCommonWork();
        if (common == null || common.Map == null)
        {
          return false;
        }

        Map map = common.Map;
        Map.BaseInfo mapInfo = map.GetMapBaseInfo();
        float cellSizeX = mapInfo.cellSize.x;
        Vector2 nowDir = this.MOVE_DIR_LIST[nowControl];
        Vector2 myPos = this.GetCorePosition();

        // Reversed controls kick the opposite way, matching Task_Move's reversal.
        if (BomType.EQUIP_TYPE_SKUL.REVERSE == this.m_statusData.equipTypeSkul)
        {
          nowDir = -nowDir;
        }
        MapCell cell = map.GetCell(map.GetCellPos(myPos + nowDir));
        if (null == cell)
        {
          return false;
        }
        Bomb bomb = cell.GetUnit<Bomb>(0);
        if (null == bomb)
        {
          return false;
        }
        if (bomb.IsKick())
        {
          return false;
        }


        Vector2 shortDir = GetUtility.GetLongDirNormal(((Vector2)bomb.GetCorePosition()) - myPos);
        // Componentwise multiplication keeps only the part along the move axis; below 95% of a
        // cell width the bomb counts as too close to kick.
        float distance = new Vector2(shortDir.x * nowDir.x, shortDir.y * nowDir.y).magnitude;
        if (distance < cellSizeX * 0.95f)
        {
          return false;
        }

        if (IsFootBombUnit(bomb))
        {
          return false;
        }

        if (!this.IsCellCorePos())
        {
          return false;
        }

        MapCell.Position bombPos = bomb.GetCellPosition() + nowDir;
        MapCell checkCell = map.GetCell(bombPos);
        // The cell beyond the bomb must take a bomb or contain an item.
        if (null == checkCell || (!checkCell.IsBombStatus() && 
                                  !checkCell.IsUnit<Item>()))
        {
          return false;
        }

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        if (netBattle != null && netBattle.IsNetworkBattle())
        {
          // In network battles only the main player sends the kick; other units do nothing
          // locally.
          if (this as Player == common.Player)
          {
            netBattle.SendBombKick(bomb, nowDir);
          }
        }
        else
        {
          this.KickBomb(bomb, nowDir);
        }
        return true;
      }
    }

    /// <summary>
    /// Checks event controls in priority order. In a death or time-up state, only RAISE matters.
    /// WIN, DRAW, TIMEUP and KILL each replace MOVE and STATE, make the unit invincible, pause the
    /// main player's controller, and return true so the calling state task ends.
    /// </summary>
    protected bool ExecuteEvent()
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        if (this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DeadState)) ||
            this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
               new LORBERIA.TaskManager.Task(this.Task_DeadWaitState)) ||
            this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
               new LORBERIA.TaskManager.Task(this.Task_DeadEndState)) ||
            this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
               new LORBERIA.TaskManager.Task(this.Task_TimeUpState)))
        {
          // Raising moves straight to Task_RaiseState.
          if (0 != this.GetNowControl(Player.CONTROL_TYPE.RAISE))
          {
            this.ExecuteRaise();
            return true;
          }
          return false;
        }

        if (0 != this.GetNowControl(Player.CONTROL_TYPE.WIN) &&
            !this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_WinState)))
        {
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_WinState));
          this.SetInvincible(true);

          if (common.Player == this as Player)
          {
            BomGameEngine.GetCommonWork().BomController.SetPause(true);
          }
          return true;
        }
        if (0 != this.GetNowControl(Player.CONTROL_TYPE.DRAW) &&
            !this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DrawState)))
        {
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DrawState));
          this.m_animCtrl.PlayTimeup();
          this.m_animCtrl.SetLock(true);
          this.SetInvincible(true);

          if (common.Player == this)
          {
            BomGameEngine.GetCommonWork().BomController.SetPause(true);
          }
          return true;
        }
        if (0 != this.GetNowControl(Player.CONTROL_TYPE.TIMEUP) &&
            !this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_TimeUpState)))
        {
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_TimeUpState));
          this.m_animCtrl.PlayTimeup();
          this.m_animCtrl.SetLock(true);
          this.SetInvincible(true);

          if (common.Player == this)
          {
            BomGameEngine.GetCommonWork().BomController.SetPause(true);
          }
          return true;
        }
        if (0 != this.GetNowControl(Player.CONTROL_TYPE.KILL) &&
          !this.IsDeadState())
        {
          this.IsDeadEnd();
          float deadWaitTime = 3f;
          if (this.m_settingData != null && this.m_settingData.deadWaitTime >= 0.001f)
          {
            deadWaitTime = this.m_settingData.deadWaitTime;
          }
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
          // Queued to run in order: hit and drop handling, a timed wait, then an idle end state
          // that lasts until RAISE.
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DeadState));
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DeadWaitState), deadWaitTime);
          this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
              new LORBERIA.TaskManager.Task(this.Task_DeadEndState));
          this.SetInvincible(true);

          if (common.Player == this as Player)
          {
            BomGameEngine.GetCommonWork().BomController.SetPause(true);
          }
          return true;
        }
        if (0 != this.GetNowControl(Player.CONTROL_TYPE.STUN) &&
          !this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.STATE,
          new LORBERIA.TaskManager.Task(this.Task_StunState)))
        {

          float stunTime = 1;
          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
          // Inserted at position 0 for 1 s without clearing STATE, and ExecuteEvent still returns
          // false.
          this.m_taskManager.Insert((int)Player.TASK_TYPE.STATE,
          0, new LORBERIA.TaskManager.Task(this.Task_StunState), stunTime);
        }
        return false;
      }
    }
    /// <summary>
    /// Takes the core's x ratio inside its cell, places it on the axis picked by the facing,
    /// re-centres both components by 0.5, and fails if either lies beyond ±0.5. Facing right with
    /// ratio x 0.3 gives (0, 0.3), then (-0.5, -0.2), which passes.
    /// </summary>
    protected bool IsCellCorePos()
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      if (common == null || common.Map == null)
      {
        return false;
      }

      Map map = common.Map;
      MapCell cell = map.GetCell(map.GetCellPos(this.GetCorePosition()));
      Vector2 cellRatio = cell.GetWorldPosRatio(this.GetCorePosition());

      Vector2 charaDir = this.GetCharacterDir();
      cellRatio =
          new Vector2(cellRatio.x * Mathf.Abs(charaDir.y),
          cellRatio.x * Mathf.Abs(charaDir.x));
      const float posHalf = 0.5f;
      cellRatio.Set(cellRatio.x - posHalf,
          cellRatio.y - posHalf);

      const float cellArea = 0.5f;
      if (cellArea < Mathf.Abs(cellRatio.x) ||
      cellArea < Mathf.Abs(cellRatio.y))
      {
        return false;
      }
      return true;
    }
    #region PrivateMethods
    /// <summary>
    /// A missing or wrongly typed asset leaves its slot null; LoadCacheData skips null slots.
    /// </summary>
    private void LoadResource()
    {

      LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();
      this.m_resourceData.sickEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Sick1")) as GameObject;
      this.m_resourceData.barrierEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Invincible1")) as GameObject;
      this.m_resourceData.chatIcon = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("FaceIcon_Top")) as GameObject;
      this.m_resourceData.stunEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Stun")) as GameObject;
      this.m_resourceData.hitEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Hit")) as GameObject;
      this.m_resourceData.keyEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Get_Key")) as GameObject;
      this.m_resourceData.crownEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Get_Crown")) as GameObject;
      this.m_resourceData.warpEffect = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("WarpEffect")) as GameObject;
      this.m_resourceData.graveGimmic = resManager.LoadAsset(
          BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("PlayerGrave")) as GameObject;
    }
    /// <summary>
    /// Called from ExecuteEvent while dead. ControlSwitch gets the literal 7, the controller is
    /// unpaused for the main player, and the bomb guide is shown again.
    /// </summary>
    private void ExecuteRaise()
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      //Raiseステートに移行
      this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.STATE);
      this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
          new LORBERIA.TaskManager.Task(this.Task_RaiseState));
      this.ControlSwitch(7, false, null);
      if (common.Player == this)
      {
        BomGameEngine.GetCommonWork().BomController.SetPause(false);
      }
      if (null != this.m_bomSetPointObj)
      {
        this.m_bomSetPointObj.gameObject.SetActive(true);
      }
    }
    /// <summary>
    /// Only the main player owns a controller. An existing one is reused; otherwise the prefab is
    /// instantiated. Settings from SaveData are applied and it starts paused, and
    /// Task_BomControllerEnableWait unpauses it when the game starts.
    /// </summary>
    private void CreateBomController()
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      if (null == common || null == BomGameEngine.GetInstance() || common.Player != this)
      {
        return;
      }

      BomController bomController = common.BomController;
      if (null == bomController)
      {
        LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();
        GameObject image = resManager.LoadAsset(
            BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("BomController")) as GameObject;
        GameObject bomControlObj = this.Instantiate2D(image, Vector3.zero);
        bomController = bomControlObj.GetComponent<BomController>();
      }
      if (null != bomController)
      {
        bomController.ChangeController(this.m_controllerType);
        bomController.SetControlPadGraphicsEnable(common.SaveData.showFingerPad);
        bomController.SetInputSensitivity(common.SaveData.inputSensitivity);
        common.BomController = bomController;
        bomController.SetPause(true);
      }
    }
    /// <summary>
    /// Loads once per unit; sprite order follows the dictionary's enumeration.
    /// </summary>
    private void LoadBaseSprite()
    {
      lock (this)
      {
        if (null != this.m_baseSprite ||
            null == BomGameEngine.GetInstance())
        {
          return;
        }

        CommonWork common = BomGameEngine.GetCommonWork();

        Dictionary<int, Sprite> allChromeSprites = 
          common.SpriteContainer.LoadBaseSprite("pltxt_0000");
        this.m_baseSprite = new List<Sprite>(allChromeSprites.Values).ToArray();
      }
    }
    /// <summary>
    /// Blends from baseSpeed toward speed and scales the result. speed 0.1, baseSpeed 0.05, blend
    /// 0.5 and multiplier 0.3 give (0.05 + 0.025) × 0.3 = 0.0225. After 0.1 s and three runs both
    /// factors are 1, and the result is 0.1.
    /// </summary>
    float GetAdjustMoveSpeed()
    {
      return (this.m_playData.baseSpeed + (this.m_playData.speed - this.m_playData.baseSpeed) *
          this.m_playData.startAddSpeedRatio) *
          this.m_playData.startSpeedRatio;
    }
    /// <summary>
    /// True when cellPos overlaps a rectangle of one cell shrunk by the current step and centred on
    /// the core. A 1.0 cell with step 0.1 checks a 0.9 × 0.9 area, the same size Task_MoveCollision
    /// uses.
    /// </summary>
    bool IsFootArea(MapCell.Position cellPos)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        Map map = common.Map;
        Vector2 corePos = this.GetCorePosition();
        Map.BaseInfo mapInfo = map.GetMapBaseInfo();
        Vector2 footArea = mapInfo.cellSize;
        footArea = new Vector2(footArea.x - this.m_playData.speed,
             footArea.y - this.m_playData.speed);

        Rect footAreaRect = GetUtility.GetRect(corePos, footArea);
        MapCell.Position[,] posCheckList = map.GetRectCellPos(footAreaRect);
        if (null == posCheckList)
        {
          return false;
        }
        foreach (MapCell.Position pos in posCheckList)
        {
          if (cellPos == pos)
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Walks from the start cell along the facing for the start-to-end distance, stopping at the
    /// first cell that is neither walkable nor a foot bomb, then steps back one cell if it moved.
    /// If Length() gives 2, from (3,3) facing right with (4,3) blocked, it reaches (4,3) and
    /// returns (3,3).
    /// </summary>
    MapCell.Position GetLineMoveEndPosition(MapCell.Position startCellPos, MapCell.Position endCellPos)
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      Map map = common.Map;
      Vector2 moveDir = this.GetCharacterDir();


      //始点があるマスから目標到達点までループ
      MapCell.Position checkCellPos = startCellPos;
      MapCell.Position cellPosDistance = endCellPos - startCellPos;
      int checkNum = cellPosDistance.Length();
      for (int i = 0; i < checkNum; ++i)
      {
        //障害物がない場合そのマスを目標にする
        MapCell cell = map.GetCell(checkCellPos);
        if (cell != null)
        {
          bool canMove = cell.IsMoveStatus(this.m_charaStatus.moveFilter) ||
              this.IsFootBomb(cell);
          if (canMove != false)
          {
            checkCellPos += moveDir;
            continue;
          }
        }

        break;
      }

      //障害物の１個前のマスが進めるマスである場合
      if (startCellPos != checkCellPos)
      {
        //進行方向の反対に１マス戻して目標位置とする
        checkCellPos -= moveDir;
      }

      return checkCellPos;
    }
    /// <summary>
    /// For a unit blocked head-on by noMoveBlockPosition, returns a sideways unit direction that
    /// slips around the block's corner, or zero. The perpendicular offset from a point shifted 30%
    /// of a cell toward priorityDir picks the side. On the chosen side, both the cell beside the
    /// block and the one diagonally back toward the unit must be walkable.
    /// </summary>
    Vector3 GetMoveSlideDir(MapCell.Position noMoveBlockPosition, Vector2 priorityDir)
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      Map map = common.Map;
      Map.BaseInfo mapInfo = map.GetMapBaseInfo();
      Vector3 moveDir = this.GetCharacterDir();

      //障害物に正面ぶつかっている場合　右か左に進める場合そちらに進む

      //障害物の対角マス座標を算  
      Vector2 blockCellWorldPos = map.GetCellCenterWorldPos(noMoveBlockPosition);
      Vector2 pos = ((Vector2)this.GetCorePosition()) -
          (blockCellWorldPos - new Vector2(priorityDir.x * mapInfo.cellSize.x * 0.3f, priorityDir.y * mapInfo.cellSize.y * 0.3f));
      // Facing right, this keeps only the vertical offset.
      Vector3 nowDir = new Vector3(pos.x * Mathf.Abs(moveDir.y), pos.y * Mathf.Abs(moveDir.x), 0);

      Vector3 slideDir = nowDir.normalized;

      //完全に対角にいて斜め入力してない場合
      if (slideDir == Vector3.zero)
      {
        float distance = mapInfo.cellSize.x;
        // When exactly aligned with the block, no slide is offered once a full cell has been
        // walked in this direction.
        if (distance <= this.m_playData.moveDirDistance)
        {
          return Vector3.zero;
        }

        Vector3[] slideDirList = { new Vector3(moveDir.y, moveDir.x, 0),
                               new Vector3(-moveDir.y, -moveDir.x, 0),};
        // Both sides are tested; if both are open, the second one wins.
        foreach (Vector3 dir in slideDirList)
        {
          MapCell downTestCell = map.GetCell(noMoveBlockPosition + dir - moveDir);
          MapCell downWallCell = map.GetCell(noMoveBlockPosition + dir);

          //壁の方と対角の場所が歩ける、かつ、対角が2点進める場合そこを斜めに障害物を避けるようにする
          if ((null != downTestCell && (downTestCell.IsMoveStatus(this.m_charaStatus.moveFilter) || 
                                        this.IsFootBomb(downTestCell))) &&
              (null != downWallCell && (downWallCell.IsMoveStatus(this.m_charaStatus.moveFilter) || 
                                        this.IsFootBomb(downWallCell))))
          {
            slideDir = dir;
          }
        }

        //入力している方向を横に切り替えても一マス進めない場合
        if (slideDir == Vector3.zero)
        {
          return Vector3.zero;
        }
      }
      //通常斜め入力
      else
      {
        // The diagonal cell is beside the block one step back toward the unit; the wall cell is
        // beside the block itself.
        MapCell diagonalCell = map.GetCell(noMoveBlockPosition + slideDir - moveDir);
        MapCell wallCell = map.GetCell(noMoveBlockPosition + slideDir);

        //壁の方と対角の場所が歩ける、かつ、対角が2点進める場合そこを斜めに障害物を避けるようにする
        if ((null == diagonalCell ||
               (!diagonalCell.IsMoveStatus(this.m_charaStatus.moveFilter) && !this.IsFootBomb(diagonalCell))) ||
              (null == wallCell ||
               (!wallCell.IsMoveStatus(this.m_charaStatus.moveFilter) && !this.IsFootBomb(wallCell))))
        {
          return Vector3.zero;
        }
      }
      slideDir = new Vector3(slideDir.x, slideDir.y, 0);
      return slideDir;
    }
    #endregion PrivateMethods

    #region TaskMethods
    /// <summary>
    /// INITIALIZE task, retried while CommonWork or the map is missing. It registers the unit,
    /// loads resources, the chat icon and sprites, sets up the main player's bomb guide, destroys a
    /// block on the spawn cell, and queues the start wait, the neutral state and the per-frame
    /// tasks. Returning true lets Update move on to the other categories.
    /// </summary>
    bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const bool successNetBattle = true;
      lock (this)
      {
        //既に初期化済み
        if (true == this.IsInitialized())
        {
          return true;
        }
        CommonWork common = BomGameEngine.GetCommonWork();
        Map map = common.Map;
        if (null == common || null == map)
        {
          return false;
        }
        if (common.Player == null && !(this is EnemyBomberMan))
        {
          if (common.ServerData != null)
          {
            if (common.ServerData.userProfileData != null)
            {
              this.SetPlayerName(GetUtility.GetPlayerName());
            }
            if (common.ServerData.userAvatarData != null)
            {
              AvatarData avatarData = common.ServerData.userAvatarData.GetCurrentAvatarData();
              if (avatarData != null)
              {
                this.SetLevel(avatarData.level);
              }
            }
          }
          common.Player = this;
          this.CreateBomController();
        }
        else if (common.Player != this && !common.SubPlayer.Contains(this))
        {
          common.SubPlayer.Add(this);
        }

        // Fresh deadTime for the new life.
        this.GetPlayData().deadTime = 0f;

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == successNetBattle;

        if (common.BomController == null)
        {
          this.CreateBomController();
        }

        this.LoadResource();
        LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();

        if (this.m_resourceData.chatIcon != null)
        {
          GameObject chat = this.InstantiateChild2D(this.m_resourceData.chatIcon,
               Vector3.zero);
          if (this.m_playerPivotData.iconPoint != null)
          {
            chat.transform.parent = this.m_playerPivotData.iconPoint.transform;
          }
          chat.transform.localPosition = Vector3.zero;
          this.m_chatIcon = chat.GetComponent<ChatIconEffect>();
        }
        
        this.LoadBaseSprite();
        if (null == this.m_animCtrl)
        {
          GameObject gameObject = this.GetUnitGraphics2DObject();
          this.m_animCtrl =
                    gameObject.GetComponent<PlayerAnimationController>();
        }
        this.ChangeCharacter();
        this.m_playData.preCorePosition = this.GetCorePosition();

        //初期化完了時の処理
        if (this == common.Player)
        {
          if (common.SaveData.useBombGuide)
          {
            this.m_resourceData.bombSetPointEffect = resManager.LoadAsset(
                 BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("BombGuide")) as GameObject;
            // The guide sits at the cell under bombSetPoint.
            GameObject setPointObj = this.InstantiateCell(this.m_resourceData.bombSetPointEffect,
                map.GetCellPos((Vector2)this.m_playerPivotData.bombSetPoint.transform.position));
            if (setPointObj != null)
            {
              this.m_bomSetPointObj = setPointObj.GetComponent<UnitEffect>();
            }
          }
        }
        else
        {
          this.SetDarkScreenLightEnable(false);
        }

        //プレイヤー初期位置にブロックがあったら破壊
        MapCell cell = map.GetCell(this.GetCellPosition());
        if (null != cell)
        {
          Block block = cell.GetUnit<Block>();
          if (block != null)
          {
            // In a network battle the destruction is also reported.
            block.DestroyUnitGameObject();
            if (isNetBattle != false)
            {
              netBattle.SendDestroy(block);
            }  
          }
        }

        // Same z rule as SetPlayerNo.
        this.SetPositionZ(this.m_playerNo * 0.5f);

        // The start wait runs first, so Task_NeutralState begins only once the game starts.
        this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
            new LORBERIA.TaskManager.Task(this.Task_BomControllerEnableWait));
        this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
            new LORBERIA.TaskManager.Task(this.Task_NeutralState));
        // Task_BombSetPositionDraw ends at once when there is no guide. Every other task queued
        // from here returns false on each run and so keeps running every frame.
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.FOOT_BOMB,
            new LORBERIA.TaskManager.Task(this.Task_FootBomb));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.BOMB_SET_POINT_DRAW,
            new LORBERIA.TaskManager.Task(this.Task_BombSetPositionDraw));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.UPDATE_MOVE_SPEED,
            new LORBERIA.TaskManager.Task(this.Task_UpdateSpeed));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.MOVE_COLLISION,
            new LORBERIA.TaskManager.Task(this.Task_MoveCollision));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.MOVE_SYNC,
            new LORBERIA.TaskManager.Task(this.Task_MoveSync));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.CROWN_EFFECT,
            new LORBERIA.TaskManager.Task(this.Task_CrownEffect));
        this.m_taskManager.Add(
            (int)Player.TASK_TYPE.KEY_EFFECT,
            new LORBERIA.TaskManager.Task(this.Task_KeyEffect));
        // The star counter is driven only in network star-rule battles.
        if (isNetBattle && common.ClearCheckEvent.GetRuleType() == BomType.RULE_TYPE.STAR)
        {
          this.m_taskManager.Add(
              (int)Player.TASK_TYPE.UI_SETTING,
              new LORBERIA.TaskManager.Task(this.Task_UiSetting));
        }
        this.InitializeFinished();
        return true;
      }
    }
    /// <summary>
    /// Holds STATE until the game has started, so no input is handled before then; a missing
    /// controller does not block.
    /// </summary>
    bool Task_BomControllerEnableWait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      CommonWork common = BomGameEngine.GetCommonWork();
      if (null == common || false == common.PlayData.isGameStart)
      {
        return false;
      }

      if (null == common.BomController)
      {
        return true;
      }

      common.BomController.SetPause(false);

      return true;
    }
    /// <summary>
    /// Like the neutral state, but without bomb setting. The first run stores the current cell in
    /// local data; once the unit has left that cell, the neutral state is queued next and this task
    /// ends.
    /// </summary>
    bool Task_FirstMoveState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      //移動、グラブ、蹴り、イベント
      this.ExecuteMove();
      this.ExecuteGlove();
      this.ExecuteKick();
      if (false != this.ExecuteEvent())
      {
        return true;
      }

      if (nExecNum == 1)
      {
        this.m_taskManager.SetLocalData(
        tThis, this.GetCellPosition());
      }

      //移動していたら通常ステート
      MapCell.Position cellPos = (MapCell.Position)this.m_taskManager.GetLocalData(tThis);
      if (this.GetCellPosition() == cellPos)
      {
        //移動していない
        return false;
      }

      this.m_taskManager.AddNext(
                  (int)Player.TASK_TYPE.STATE,
                  new LORBERIA.TaskManager.Task(this.Task_NeutralState));
      return true;
    }
    /// <summary>
    /// Order matters: moving first, then setting a bomb, then the glove on the same ATTACK edge,
    /// then kicking. The task ends only when ExecuteEvent has already replaced STATE.
    /// </summary>
    bool Task_NeutralState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      //移動、爆弾、蹴り、イベント
      this.ExecuteMove();
      this.ExecuteAttack();
      this.ExecuteGlove();
      this.ExecuteKick();
      if (false != this.ExecuteEvent())
      {
        return true;
      }
      return false;
    }

    bool Task_BombHoldState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (nExecNum <= 2)
      {
        //グラブ毎に再設定が必要
        return false;
      }

      //移動、爆弾投げグラブ、イベント
      this.ExecuteMove();
      // No bomb setting or kicking while holding.
      this.ExecuteGlove();
      if (false != this.ExecuteEvent())
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Freezes movement for 0.25 s unless a float parameter is given, by clearing MOVE on every
    /// run. Once the wait ends, ExecuteMove resumes a held direction and the state ends.
    /// </summary>
    bool Task_BombThrowState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        //イベント
        if (false != this.ExecuteEvent())
        {
          return true;
        }

        float BOMB_THROW_WAIT = 0.25f;
        // The parameter must be a boxed float.
        if (tParam != null)
        {
          BOMB_THROW_WAIT = (float)tParam;
        }
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
        if (nExecNum == 1)
        {
          this.m_animCtrl.SetStateWalk(false);
          this.m_animCtrl.ChangeAnimation(true);
        }

        //指定時間まで移動不可
        if (fExecSec < BOMB_THROW_WAIT)
        {
          return false;
        }

        //移動再開
        this.ExecuteMove();
        return true;
      }
    }

    /// <summary>
    /// Same freeze pattern as the throw state, with 0.1 s.
    /// </summary>
    bool Task_BombKickState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        //イベント
        if (false != this.ExecuteEvent())
        {
          return true;
        }

        float KICK_WAIT = 0.1f;
        if (tParam != null)
        {
          KICK_WAIT = (float)tParam;
        }

        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
        if (nExecNum == 1)
        {
          this.m_animCtrl.SetStateWalk(false);
          this.m_animCtrl.ChangeAnimation(true);
        }

        //指定時間まで移動不可
        if (fExecSec < KICK_WAIT)
        {
          return false;
        }

        //移動再開
        this.ExecuteMove();

        return true;
      }
    }
    /// <summary>
    /// Waits the float parameter, which ExecuteEvent sets to 1 s. The first run locks the animation
    /// and plays the knock-down, the stun effect and a sound. At the end, or when an event
    /// interrupts, the animation state is cleared, the unit faces down and the effect is destroyed.
    /// </summary>
    bool Task_StunState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      float STUN_WAIT = 0f;
      if (tParam != null)
      {
        STUN_WAIT = (float)tParam;
      }

      if (false != this.ExecuteEvent())
      {
        if (null != this.m_animCtrl)
        {
          this.m_animCtrl.ClearState();
          this.ChangeCharacterDir(Vector3.down, false);
        }
        object local = this.m_taskManager.GetLocalData(tThis);
        if (local != null)
        {
          UnitEffect effect_local = (UnitEffect)local;
          effect_local.DestroyUnitGameObject();
        }
        return true;
      }

      //初回アニメ
      if (0f < STUN_WAIT && nExecNum == 1)
      {
        if (null != this.m_animCtrl)
        {
          this.m_animCtrl.SetLock(true);
          this.m_animCtrl.PlayKnok();
          this.m_animCtrl.ChangeAnimation(true);
        }
        GameObject resEffect = this.InstantiateChild2D(this.m_resourceData.stunEffect,
             this.GetCorePosition());
        if (resEffect != null)
        {
          this.m_taskManager.SetLocalData(tThis, resEffect.GetComponent<UnitEffect>());
        }

        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_STUN);
      }

      //指定時間待つ
      if (fExecSec < STUN_WAIT)
      {
        return false;
      }

      if (null != this.m_animCtrl)
      {
        this.m_animCtrl.ClearState();
        this.ChangeCharacterDir(Vector3.down, false);
      }
      object local_ = this.m_taskManager.GetLocalData(tThis);
      if (local_ != null)
      {
        UnitEffect effect_local = (UnitEffect)local_;
        effect_local.DestroyUnitGameObject();
      }

      return true;
    }
    /// <summary>
    /// First task of the dead sequence. The first run records the death, throws a held bomb, drops
    /// a coin for offline enemies, scatters held pickups, enlarges the unit, and stops collisions
    /// and the skull timer. Later runs shrink the unit back over 0.2 s and then end.
    /// </summary>
    bool Task_DeadState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const bool successNetBattle = true;
      lock (this)
      {
        //イベント
        if (false != this.ExecuteEvent())
        {
          return true;
        }

        const float SMALL_TIME = 0.2f;
        const float SHOW_SCALE = 2.5f;
        if (nExecNum == 1)
        {
          if (this.m_resourceData.hitEffect != null)
          {
            this.Instantiate2D(this.m_resourceData.hitEffect, this.GetCorePosition());
          }

          CommonWork common = BomGameEngine.GetCommonWork();
          // Remaining game time at death.
          this.GetPlayData().deadTime = common.GameTimer.GetRemainingTime();

          if (this as Player == common.Player)
          {
            GetUtility.Vibrate(1000, false);
          }

          if (null != this.m_bomSetPointObj)
          {
            this.m_bomSetPointObj.gameObject.SetActive(false);
          }
          BodyCollision body = this.GetMainBody();
          if (body != null)
          {
            body.SetHitPointZero();
          }
          this.SetPositionZ(-45f);

          this.m_animCtrl.PlayDead();
          this.m_animCtrl.SetLock(true);

          NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
          bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == successNetBattle;
          if (null != this.m_grasbBomb)
          {
            Bomb.ThrowParam param = this.GetBombThrowParam();
            // Reparented to the background so the bomb no longer follows the unit.
            this.m_grasbBomb.transform.parent = BomGameEngine.GetCommonWork().MainBackGround.transform;
            // In a network battle the throw is only reported, and m_grasbBomb keeps the bomb.
            if (isNetBattle)
            {
              netBattle.SendBombThrow(
                  this.m_grasbBomb, this.GetCellPosition(), this.GetCharacterDir());
            }
            else
            {
              this.m_grasbBomb.Throw(param);
              this.m_grasbBomb = null;
            }
          }

          // 敵が死んで、かつ、ダミー対戦でも練習対戦でもないなら、コイン
          if (!isNetBattle && this.IsEnemy() && !common.ClearCheckEvent.IsDummyNetBattle() 
                && !common.ClearCheckEvent.IsPracticeBattle())
          {
            Item item = Item.CreateItemCell(
                BomType.ITEM_TYPE.COIN_BIG, common.Map.GetCellPos(this.GetCorePosition()));
            if (item != null)
            {
              common.Map.RemoveElement(item);
              item.Throw(this.GetCellPosition(),
                  UnityEngine.Random.Range(0.2f, 0.5f), 2, 0.5f);
            }
          }

          //アイテムドロップ
          if (isNetBattle != false || common.Player != this)
          {
            // Items scatter in network battles, and offline for every unit other than the main
            // player.
            if (isNetBattle != false && null == this.m_itemDropRand)
            {
              this.m_itemDropRand = new System.Random(netBattle.GetRandomSeed());
            }

            int num = this.m_dropItemList.Count;
            // A snapshot, since LostItem removes records from m_dropItemList during the loop.
            Player.DropItemInfo[] infoList = this.m_dropItemList.ToArray();

            // The unit's own cell is excluded from targets.
            this.m_dropPositionList.Add(this.GetCellPosition());
            for (int i = 0; i < num; ++i)
            {
              Player.DropItemInfo info = infoList[i];

              //落下する位置
              MapCell.Position dropPos = MapCell.Position.minus;
              // Up to 20 tries, widening the area by one cell per axis each time: 6 × 6 first and
              // 25 × 25 on the last. Position.minus is what a failed try yields.
              for (int j = 0; j < 20; ++j)
              {
                //まずは特定の位置（外周は除外）に落とす
                dropPos = GetUtility.GetRandomAreaPosition(
                    this.GetCellPosition(), this.DROP_AREA_SIZE + new MapCell.Position(j, j),
                    this.m_dropPositionList.ToArray(), true, this.m_itemDropRand);
                if (dropPos != MapCell.Position.minus)
                {
                  break;
                }
              }
              // Last resort, with a 26 × 26 area and the flag set to false.
              if (dropPos == MapCell.Position.minus)
              {
                //本来落とすべき位置に落とせなかった場合は外周にランダムに落とす
                dropPos = GetUtility.GetRandomAreaPosition(
                    this.GetCellPosition(), this.DROP_AREA_SIZE + new MapCell.Position(20, 20),
                    this.m_dropPositionList.ToArray(), false, this.m_itemDropRand);
              }
              if (isNetBattle != false)
              {
                netBattle.SendItemThrow(this, info.netInfo, this.GetCellPosition(), dropPos);

                //対する相手との結果のズレを無くすため、ランダム位置を送信済みの場合は
                //送信端末だけでなく、受信端末も落下予定位置に設定されている位置を除外する
                this.m_dropPositionList.Add(dropPos);
              }
              else
              {
                // Offline, LostItem undoes the stat, spawns the item and records the cell.
                this.LostItem(info.type, info.param, dropPos, default(Item.NetInfo));
              }
            }
            // Network drops are not undone through LostItem, so here only the list is cleared.
            this.m_dropItemList.Clear();
          }

          this.transform.localScale = new Vector3(
                      SHOW_SCALE, SHOW_SCALE, 1f);
          // Keeps blocks from pushing the dead body; Task_RaiseState unpauses it.
          this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.MOVE_COLLISION, true);

          // Ending the skull timer makes GetSkulTime return -1, so body contact no longer spreads
          // skull.
          LORBERIA.TaskManager.ID skul = this.m_taskManager.GetTaskId(
                  (int)Player.TASK_TYPE.SKUL, new LORBERIA.TaskManager.Task(this.Task_WaitSkul), 0);
          if (skul != null)
          {
            this.m_taskManager.Remove(skul);
          }

          if (body != null)
          {
            BomGameEngine.GetInstance().GetSoundEngine().Play(body.GetSoundInfo().destroy);
          }
          if (false == isNetBattle && this == common.Player)
          {
            BomGameEngine.GetInstance().GetSoundEngine().StopCategory(
                USnd.USndDefine.Category.BGM, -1);
          }
          return false;
        }

        //小さくする
        float scaleRatio = fExecSec / SMALL_TIME;
        // At 0.1 s the ratio is 0.5 and the scale 1 + 1.5 × 0.5 = 1.75; at 0.2 s the ratio reaches
        // 1 and the task ends.
        if (1f <= scaleRatio)
        {
          this.transform.localScale = new Vector3(1f, 1f, 1f);
          return true;
        }
        float addScale = (SHOW_SCALE - 1f) * (1f - scaleRatio);
        this.transform.localScale = new Vector3(1f, 1f, 1f) + new Vector3(addScale, addScale, 0f);
        return false;
      }
    }
    /// <summary>
    /// Waits the float parameter (deadWaitTime). Its first run places a grave linked to the unit in
    /// network or dummy network battles under the NORMAL rule. With no ClearCheckEvent, the rule
    /// counts as NORMAL and the battle as not dummy.
    /// </summary>
    bool Task_DeadWaitState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const bool successNetBattle = true;
      float waitTime = 0f;
      if (tParam != null)
      {
        waitTime = (float)tParam;
      }
      if (nExecNum == 1)
      {
        //対戦なら墓石を置く

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == successNetBattle;
        ClearCheckEvent clearEvent = BomGameEngine.GetCommonWork().ClearCheckEvent;
        bool isNormalBattle = true;
        bool isDummyNetBattle = false;
        if (clearEvent != null)
        {
          isNormalBattle = clearEvent.GetRuleType() == BomType.RULE_TYPE.NORMAL;
          isDummyNetBattle = clearEvent.IsDummyNetBattle();
        }
        if (isNetBattle || isDummyNetBattle)
        {
          if (isNormalBattle)
          {
            GameObject gimmic = this.Instantiate2D(this.m_resourceData.graveGimmic, this.GetCorePosition());
            if (gimmic != null)
            {
              PlayerGrave grave = gimmic.GetComponent<PlayerGrave>();
              if (grave != null)
              {
                grave.SetPlayer(this);
              }
            }
          }
        }
      }

      if (false != this.ExecuteEvent())
      {
        return true;
      }

      //指定時間待つ
      if (fExecSec < waitTime)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Idles until ExecuteEvent sees RAISE. IsDeadEnd and Task_WaitDeadEnd detect this phase.
    /// </summary>
    bool Task_DeadEndState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      //現状イベントのみ
      if (false != this.ExecuteEvent())
      {
        return true;
      }

      return false;
    }
    /// <summary>
    /// Acts once, then stays queued forever, which keeps IsErase true. It hides the unit, disables
    /// collisions, hides the guide and unpauses the main player's controller. In practice battles
    /// with a true parameter, the GameObject is destroyed.
    /// </summary>
    bool Task_Erase(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (nExecNum == 1)
      {
        this.SetGraphicsEnableAll(false);
        this.SetCollisionEnableAll(false);
        if (null != this.m_bomSetPointObj)
        {
          this.m_bomSetPointObj.gameObject.SetActive(false);
        }

        CommonWork common = BomGameEngine.GetCommonWork();
        if (common.Player == this)
        {
          common.BomController.SetPause(false);
        }

        ClearCheckEvent clearEvent = common.ClearCheckEvent;
        if (clearEvent != null && clearEvent.IsPracticeBattle() && tParam is bool)
        {
          bool destroyFromAi = (bool)tParam;
          if (destroyFromAi)
          {
            UnityEngine.Object.Destroy(this.gameObject);
          }
        }
      }
      return false;
    }
    /// <summary>
    /// One-shot revival. It restores health, animation, scale, vulnerability, z order and a
    /// downward facing, moves off a cell that is missing or holds a block, queues the neutral state
    /// and resumes collisions.
    /// </summary>
    bool Task_RaiseState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const bool successNetBattle = true;

      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == successNetBattle;
        this.ControlSwitch((int)TASK_TYPE.STATE, false, null);

        BodyCollision body = this.GetMainBody();
        if (body != null)
        {
          body.Heal(body.GetHitPointMax());
        }
        if (null != this.m_animCtrl)
        {
          this.m_animCtrl.ClearState();
          this.m_animCtrl.SetLock(false);
        }

        this.transform.localScale = new Vector3(1f, 1f, 1f);
        this.SetInvincible(false);
        this.SetPositionZ(this.m_playerNo * 0.5f);
        this.ChangeCharacterDir(Vector3.down, false);
        if (null != this.m_animCtrl)
        {
          this.m_animCtrl.ChangeAnimation(false);
        }

        //死んだ場所にブロック物がある場合歩ける場所を探す
        MapCell cell = common.Map.GetCell(this.GetCellPosition());
        if (null == cell || cell.IsUnit<Block>())
        {
          MapCell.Position movePos = new MapCell.Position(7, 4);
          if (isNetBattle)
          {
            // Seeded with the battle's shared seed, so every terminal picks the same cell.
            movePos = GetUtility.GetRandomMapCellPosition(0, true, new System.Random(netBattle.GetRandomSeed()));
          }
          else
          {
            movePos = GetUtility.GetRandomMapCellPosition(0, true, null);
          }

          Vector3 pos =
               common.Map.GetCellCenterWorldPos(movePos);
          this.SetCorePosition(pos);
          if (this.m_resourceData.warpEffect != null)
          {
            InstantiateCell(this.m_resourceData.warpEffect, movePos);
          }
        }
        this.m_taskManager.Add((int)Player.TASK_TYPE.STATE,
            new LORBERIA.TaskManager.Task(this.Task_NeutralState));
        this.m_taskManager.PauseCategory((int)Player.TASK_TYPE.MOVE_COLLISION, false);
      }

      return true;
    }
    /// <summary>
    /// Generic timed wait on a boxed float; null ends at once.
    /// </summary>
    bool Task_Wait(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (null == tParam)
      {
        return true;
      }

      float waitTime = (float)tParam;
      if (fExecSec < waitTime)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Waits the given number of extra runs: 2 returns false on runs 1 and 2 and ends on run 3.
    /// </summary>
    bool Task_WaitFrame(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (null == tParam)
      {
        return true;
      }

      int waitFrame = (int)tParam;
      if (nExecNum - 1 < waitFrame)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Clears the category given as a boxed int.
    /// </summary>
    bool Task_RemoveCategoryTask(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (null == tParam)
      {
        return true;
      }

      int category = (int)tParam;

      this.m_taskManager.RemoveCategory(category);

      return true;
    }
    /// <summary>
    /// Keeps the rest of the ERASE queue waiting until the dead sequence reaches its end state.
    /// </summary>
    bool Task_WaitDeadEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (false == this.IsDeadEnd())
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Barrier lasting the float duration, with the unit invincible from the first run. At 70% the
    /// effect blinks at 0.08 s intervals; at 90% it shrinks. Afterwards the effect is destroyed
    /// with collision off for one run; then collision returns and equipBarrier clears. A negative
    /// duration never ends.
    /// </summary>
    bool Task_Barrier(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        float time = 0f;
        if (null != tParam)
        {
          time = (float)tParam;
        }
        BodyCollision body = this.GetMainBody();
        if (nExecNum == 1)
        {
          GameObject obj = this.InstantiateChild2D(
              this.m_resourceData.barrierEffect, this.GetCorePosition());
          // Without an effect the task ends straight away.
          if (null == obj)
          {
            return true;
          }
          UnitEffect eff = obj.GetComponent<UnitEffect>();
          if (null == eff)
          {
            return true;
          }
          eff.PlayAnimation("Invincible1_Wait");
          eff.SetGraphicsEnable(true);
          this.m_taskManager.SetLocalData(tThis, eff);
          this.SetInvincible(true);
        }

        object local = this.m_taskManager.GetLocalData(tThis);
        if (local != null)
        {
          const float BLINK_RATIO = 0.7f;
          float blinkStartTime = time * BLINK_RATIO;
          UnitEffect barrier = (UnitEffect)local;
          if (blinkStartTime <= fExecSec && !SystemEffect.IsEffect<BlinkEffect>(barrier.gameObject))
          {
            const float BLINK_INTERVAL = 0.08f;
            SystemEffect.StartBlinkEffect(barrier.gameObject, time, BLINK_INTERVAL);
          }

          const float TO_SMALL_TIME_RATIO = 0.9f;
          float smallTime = time * TO_SMALL_TIME_RATIO;
          if (smallTime <= fExecSec && time != 0f)
          {
            const float SMALL_SCALE = 7f;
            // With 10 s, at 9.5 s the ratio is 0.5 / 10 × 7 = 0.35 and the scale 0.65; at 10 s the
            // scale is 0.3.
            float toSmallRatio = ((fExecSec - smallTime)) / time * SMALL_SCALE;
            float toScale = (1f - toSmallRatio);
            barrier.transform.localScale = new Vector3(toScale, toScale, toScale);
          }
        }

        if (fExecSec < time || time < 0f)
        {
          return false;
        }

        if (null != local)
        {
          UnitEffect barrier = (UnitEffect)local;
          barrier.DestroyUnitGameObject();
          this.m_taskManager.SetLocalData(tThis, null);
          this.SetInvincible(false);

          if (null != body)
          {
            body.SetCollisionEnable(false);
          }
          return false;
        }
        else
        {
          if (null != body)
          {
            body.SetCollisionEnable(true);
          }
        }
        this.m_statusData.equipBarrier = false;

        return true;
      }
    }
    /// <summary>
    /// One-shot stop. It removes walking and the speed ramp, stops the walk animation, clears the
    /// slide and sync flags, and reports no direction in network battles.
    /// </summary>
    bool Task_MoveEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();

      this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
      this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.UPDATE_MOVE_SPEED_RATIO);
      this.m_animCtrl.SetStateWalk(false);
      this.m_animCtrl.ChangeAnimation(true);
      this.m_playData.isSlide = false;
      this.m_playData.isMoveSync = false;

      if (netBattle != null && netBattle.IsNetworkBattle())
      {
        netBattle.SendMove(this, BomType.DIR_TYPE.NON);
      }
      return true;
    }
    /// <summary>
    /// Runs every frame. diffTime is the time since the previous run, or 1/30 s on the first. The
    /// step is the fraction of a cell that time covers, capped at one cell: at 1/60 s and 0.32 s
    /// per cell it is about 0.052 of a cell width.
    /// </summary>
    bool Task_UpdateSpeed(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      Map map = BomGameEngine.GetCommonWork().Map;

      float diffTime = 0f;
      object local = this.m_taskManager.GetLocalData(tThis);
      if (local != null)
      {
        diffTime = fExecSec - (float)local;
        this.m_taskManager.SetLocalData(tThis, fExecSec);
      }
      else
      {
        this.m_taskManager.SetLocalData(tThis, fExecSec);
        const float MAX_TIME = 1.0f / 30f;
        diffTime = MAX_TIME;
      }

      //1秒間の移動距離（m）
      float cellSizeX = map.GetMapBaseInfo().cellSize.x;
      float sec = this.GetMoveSpeed();
      // Only a non-positive settings speed reaches this.
      if (sec <= 0f)
      {
        this.m_playData.speed = 0f;
        return false;
      }
      float oneSec = diffTime / this.GetMoveSpeed();
      if (oneSec > 1)
      {
        oneSec = 1;
      }
      this.m_playData.speed = cellSizeX * oneSec;
      // Level-1 fraction; replaced by 0.5 when the real step exceeds half a cell.
      float oneLvSec = diffTime / this.GetMoveSpeed(1);
      if (oneSec > 0.5f)
      {
        oneLvSec = 0.5f;
      }
      this.m_playData.baseSpeed = oneLvSec;
      return false;
    }
    /// <summary>
    /// Speed ramp for a new walk: the blend climbs to 1 over 0.1 s, and the multiplier is 0.3 for
    /// the first three runs. At run 3 and 0.05 s they are 0.5 and 0.3.
    /// </summary>
    bool Task_UpdateSpeedRatio(
        LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const float STOP_TIME = 0.1f;
      const float LOW_RATIO_NUM = 3;
      float addRatio = fExecSec / STOP_TIME;
      if (addRatio > 1)
      {
        addRatio = 1;
      }
      float speedRatio = 1;
      if (nExecNum <= LOW_RATIO_NUM)
      {
        speedRatio = 0.3f;
      }

      this.m_playData.startAddSpeedRatio = addRatio;
      this.m_playData.startSpeedRatio = speedRatio;

      return false;
    }
    /// <summary>
    /// Per-frame walking along the boxed Vector3 parameter. It records time and start position,
    /// faces the direction, moves the transform by the ramped step, and updates the direction
    /// bookkeeping used by sliding. Reversed controls negate the direction first.
    /// </summary>
    bool Task_Move(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (null == tParam)
        {
          return true;
        }
        Vector3 moveDir = (Vector3)tParam;
        Vector3 moveDir3D = moveDir;
        moveDir3D = new Vector3(moveDir3D.x, moveDir3D.y, 0);
        this.m_playData.moveTime = fExecSec;

        if (BomType.EQUIP_TYPE_SKUL.REVERSE == this.m_statusData.equipTypeSkul)
        {
          moveDir3D = -moveDir3D;
        }

        //移動前のcorePos記憶
        this.m_playData.preCorePosition = this.GetCorePosition();

        //向き
        this.ChangeCharacterDir(moveDir3D);

        float moveSpeed = this.GetAdjustMoveSpeed();
        // A zero step still keeps the task alive.
        if (moveSpeed <= 0)
        {
          return false;
        }

        //移動
        //PlayerPivotDataを使っているとdirの向きと座標が違っていても座標が動くので対処が必要
        this.transform.position = this.transform.position +
            moveDir3D * moveSpeed;

        //方向入力チェック
        if (this.m_playData.lastInputDir == GetUtility.GetDirType(moveDir3D))
        {
          this.m_playData.moveDirDistance += moveSpeed;
        }
        else
        {
          this.m_playData.moveSlideDir = Vector3.zero;
        }
        this.m_playData.lastInputPreDir = this.m_playData.lastInputDir;
        this.m_playData.lastInputDir = GetUtility.GetDirType(moveDir3D);
        this.m_playData.isSlide = false;

        return false;
      }
    }
    /// <summary>
    /// One-shot shift of the transform by the boxed Vector3.
    /// </summary>
    bool Task_AddMove(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (null == tParam)
        {
          return true;
        }

        Vector3 moveDir = (Vector3)tParam;
        moveDir = new Vector3(moveDir.x, moveDir.y, 0);

        //移動
        //PlayerPivotDataを使っているとdirの向きと座標が違っていても座標が動くので対処が必要
        this.transform.position = this.transform.position + moveDir;

        return true;
      }
    }
    /// <summary>
    /// Pushes the unit out of blocked cells after movement and handles corner sliding, using a test
    /// rectangle of one cell shrunk by the step. Off the map, or when the unit's own cell is
    /// blocked, it snaps to GetLineMoveEndPosition's cell centre. Each overlapping blocked cell
    /// sets a push on its shallower axis, and a later cell overwrites an earlier value on that
    /// axis.
    /// </summary>
    bool Task_MoveCollision(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (this.IsDead())
        {
          return false;
        }

        CommonWork common = BomGameEngine.GetCommonWork();
        Map map = common.Map;

        float moveSpeed = this.GetAdjustMoveSpeed();

        //移動判定矩形
        Vector2 pos = this.GetCorePosition();
        Vector2 size = map.GetMapBaseInfo().cellSize;
        size = new Vector2(size.x - moveSpeed, size.y - moveSpeed);
        Rect rect = GetUtility.GetRect(pos, size);
        Vector2 dir = this.GetCharacterDir();



        // Counts overlapping blocked cells; sliding needs exactly one.
        int touchNum = 0;
        MapCell.Position touchBlockCellPos = MapCell.Position.zero;
        Vector2 correctVec = Vector2.zero;

        {
          MapCell.Position[,] checkCellPosList = map.GetRectCellPos(rect);
          //マップ外なら停止
          if (null == checkCellPosList)
          {

            MapCell.Position moveEndPos = this.GetLineMoveEndPosition(
            map.GetCellPos(this.m_playData.preCorePosition), map.GetCellPos(pos));

            //セルの真ん中にスナップ
            this.SetCorePosition(map.GetCellCenterWorldPos(moveEndPos));

            return false;
          }


          //セルごとの判定チェック
          foreach (MapCell.Position checkCellPos in checkCellPosList)
          {
            MapCell checkCell = map.GetCell(checkCellPos);
            if (checkCell != null)
            {
              if (checkCell.IsMoveStatus(this.m_charaStatus.moveFilter) ||
                  this.IsFootBomb(checkCell))
              {
                continue;
              }
            }
            if (this.GetCellPosition() == checkCellPos)
            {
              //障害物セルにいるのは異常なので、直線移動減速させて強制マス位置へ
              MapCell.Position moveEndPos = this.GetLineMoveEndPosition(
            map.GetCellPos(this.m_playData.preCorePosition), map.GetCellPos(pos));

              //セルの真ん中にスナップ
              this.SetCorePosition(map.GetCellCenterWorldPos(moveEndPos));

              return false;
            }

            Rect blockRect = map.GetWorldRect(checkCellPos);
            Vector2 blockCenter = blockRect.center;

            // Overlap depth per axis: a 0.9-wide rectangle and a 1.0 block with centres 0.8 apart
            // give 0.95 - 0.8 = 0.15.
            Vector2 distance = new Vector2(
                   ((rect.width + blockRect.width) / 2) - Mathf.Abs(blockCenter.x - pos.x),
                   ((rect.height + blockRect.height) / 2) - Mathf.Abs(blockCenter.y - pos.y));

            //重なってないならスルー
            if (distance.x < 0 || distance.y < 0)
            {
              continue;
            }

            // Sign of the push, pointing away from the block.
            Vector2 shortDir = GetUtility.GetLongDirNormal(pos - blockCenter);

            //横から
            if (distance.x < distance.y)
            {
              //正面から衝突したことにする
              if (this.IsMove())
              {
                // While walking, half the step is added to the push.
                correctVec.Set(
                    (distance.x + moveSpeed / 2) * shortDir.x,
                    correctVec.y);
              }
              else
              {
                correctVec.Set(
                    distance.x * shortDir.x, correctVec.y);
              }
            }//上から
            else if (distance.y < distance.x)
            {
              //正面から衝突したことにする
              if (this.IsMove())
              {
                correctVec.Set(
                    correctVec.x,
                    (distance.y + moveSpeed / 2) * shortDir.y);
              }
              else
              {
                correctVec.Set(
                    correctVec.x,
                    distance.y * shortDir.y);
              }
            }

            touchBlockCellPos = checkCellPos;
            ++touchNum;
          }
        }//end of 判定矩形内のセルごとの判定

        //補正値が0 ならここまで
        if (correctVec == Vector2.zero)
        {
          return false;
        }

        //補正
        this.SetCorePosition(pos + correctVec);

        //スライド挙動

        //移動中＆ひとつのセルに衝突していたら
        if (touchNum != 1 || !this.IsMove())
        {
          // No slide when standing still or when several blocks touch.
          this.m_playData.isSlide = false;
          return false;
        }

        //入力方向から外れたセルとぶつかってるならスルー
        Vector2 inputDir = dir;
        // Perpendicular to the input: facing right, (1,0) gives (0,1).
        Vector2 yDir = new Vector2(inputDir.y, inputDir.x);//入力方向と直行するベクトル
        MapCell.Position collectPos = this.GetCellPosition() + inputDir;
        // Only a block straight ahead or diagonally ahead can start a slide.
        if (touchBlockCellPos != collectPos &&
            touchBlockCellPos != collectPos + yDir &&
            touchBlockCellPos != collectPos - yDir)
        {
          this.m_playData.isSlide = false;
          return false;
        }

        //移動停止時の入力も移動もなし
        if (inputDir == Vector2.zero)
        {
          this.m_playData.isSlide = false;
          return false;
        }

        //滑れる方向がない場合はここまで
        Vector3 slideDir = this.GetMoveSlideDir(touchBlockCellPos,
            GetUtility.GetDirVector(this.m_playData.lastInputPreDir));
        if (slideDir == Vector3.zero)
        {
          this.m_playData.isSlide = false;
          return false;
        }

        //移動滑り方向を記録
        if (this.m_playData.moveSlideDir == Vector3.zero)
        {
          // The first slide direction sticks until Task_Move sees a direction change.
          this.m_playData.moveSlideDir = slideDir;
        }

        //滑り先の中心点を算出
        MapCell.Position slidePos = touchBlockCellPos + this.m_playData.moveSlideDir - inputDir;
        // The target cell is beside the block on the slide side, one step back: block (5,3), slide
        // (0,1) and input (1,0) give (4,4).
        Vector2 slideTgPos = map.GetCellCenterWorldPos(slidePos);

        //現在位置とslideTgPosの距離が移動量の2倍未満なら中心点に合わせる
        Vector2 slideCenterDist =
            ((Vector2)this.GetCorePosition()) - (Vector2)slideTgPos;
        float slideCenterMagnitude = slideCenterDist.magnitude;
        const float DIVE_ADJUST_NUM = 2;
        // Within two steps of the target centre the unit snaps onto it: 0.15 away with step 0.1
        // gives -0.05, which snaps.
        float adjustSlideSpd = slideCenterMagnitude - moveSpeed * DIVE_ADJUST_NUM;
        if (adjustSlideSpd < 0)
        {
          this.SetCorePosition(slideTgPos);
        }
        else
        {
          this.transform.position += this.m_playData.moveSlideDir * moveSpeed;
        }

        this.m_playData.isSlide = true;
        return false;
      }
    }
    /// <summary>
    /// Network battles only. Whenever the cell under preCorePosition differs from the current cell,
    /// it reports the current direction, calls ControlSwitch with the literal 1, and clears MOVE
    /// and ADD_MOVE. ExecuteMove re-adds Task_Move if the direction is still held.
    /// </summary>
    bool Task_MoveSync(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
      if (netBattle == null || netBattle.IsNetworkBattle() == false)
      {
        return false;
      }

      CommonWork common = BomGameEngine.GetCommonWork();
      Map map = common.Map;

      //移動した場合、マス表示位置と中心点が同じかチェック
      MapCell.Position oldCellPos = map.GetCellPos(this.m_playData.preCorePosition);
      if (oldCellPos != this.GetCellPosition())
      {
        int nowControl = this.GetNowControl(Character.CONTROL_TYPE.MOVE);
        // With no move control held, this indexes the zero vector.
        Vector3 dir = this.MOVE_DIR_LIST[nowControl];
        BomType.DIR_TYPE dirType = GetUtility.GetDirType(dir);

        netBattle.SendMove(this, dirType);
        this.ControlSwitch(1, false, null);
        //移動まわりを停止
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.MOVE);
        this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.ADD_MOVE);
      }
      return false;
    }

    /// <summary>
    /// One-shot bomb placement with the boxed bomb kind. The target cell is re-checked. Network
    /// battles report the placement; offline, a bomb is created with the unit's power and
    /// Bomb.EXPLOSION_TIME. The main player's placements are counted in both cases.
    /// </summary>
    bool Task_Attack(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        if (null == common || common.Map == null)
        {
          return true;
        }
        Map map = common.Map;

        BomType.BOMB_TYPE setBombType = BomType.BOMB_TYPE.NORMAL;

        if (null != tParam)
        {
          setBombType = (BomType.BOMB_TYPE)(int)tParam;
        }

        Vector2 bomSetPos = ((Vector2)this.GetBombSetPoint());
        MapCell.Position pos = map.GetCellPos(bomSetPos);
        MapCell cell = map.GetCell(pos);

        //置けないなら実行しない
        if (null == cell || !cell.IsBombStatus())
        {
          return true;
        }

        NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
        if (netBattle != null && netBattle.IsNetworkBattle())
        {
          netBattle.SendBomb(this, pos, setBombType);

          //爆弾発射数カウント
          if (this as Player == common.Player)
          {
            common.PlayData.battleResult.CountBombSet(1);
          }
        }
        else
        {
          Bomb setBomb = Bomb.CreateBomb(this, setBombType, cell.GetPosition());
          if (null == setBomb)
          {
            return true;
          }
          float BOMB_TIME = Bomb.EXPLOSION_TIME;
          setBomb.Execute(new Bomb.Param(
              this.m_statusData.powerLevel, BOMB_TIME));

          //爆弾発射数カウント
          if (this as Player == common.Player)
          {
            common.PlayData.battleResult.CountBombSet(1);
          }
        }
        return true;
      }
    }
    /// <summary>
    /// One-shot pickup of the boxed bomb. Without a hold anchor, or when Bomb.Grasb fails, the
    /// neutral state is queued. On success the bomb is parented to the anchor and a sound plays.
    /// </summary>
    bool Task_Grasb(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (tParam == null)
        {
          return true;
        }

        Bomb bomb = (Bomb)tParam;

        if (null == this.m_playerPivotData.bombHoldPoint)
        {
          this.m_taskManager.Add(
          (int)Player.TASK_TYPE.STATE,
          new LORBERIA.TaskManager.Task(this.Task_NeutralState));
          return true;
        }

        bool ret = bomb.Grasb();

        if (ret == false)
        {
          //グラブ毎にリダイレクト、ローカルタスクも初期化される
          this.m_taskManager.AddNext(
              (int)Player.TASK_TYPE.STATE,
          new LORBERIA.TaskManager.Task(this.Task_NeutralState));
          return true;
        }

        Transform grasbPosition = this.m_playerPivotData.bombHoldPoint.transform;
        bomb.transform.parent = grasbPosition;
        bomb.SetCorePosition(grasbPosition.position);

        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_BOMB_HOLD_PLY);

        return true;
      }
    }
    /// <summary>
    /// One-shot release: reparents the bomb to the background, throws it with the current facing
    /// and forgets the held bomb.
    /// </summary>
    bool Task_Throw(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        CommonWork common = BomGameEngine.GetCommonWork();
        if (common == null || common.Map == null)
        {
          return true;
        }
        if (tParam == null)
        {
          return true;
        }
        Bomb bomb = (Bomb)tParam;

        Bomb.ThrowParam param = this.GetBombThrowParam();

        bomb.transform.parent = common.MainBackGround.gameObject.transform;
        bomb.Throw(param);
        this.m_grasbBomb = null;

        return true;
      }
    }
    /// <summary>
    /// One-shot kick. It faces the kick direction and resets the bomb's power to the kicker's level
    /// unless the bomb is already waiting to explode or warning, then kicks it.
    /// </summary>
    bool Task_Kick(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (null == tParam)
        {
          return true;
        }
        Bomb.KickParam param = (Bomb.KickParam)tParam;

        if (null == param.bomb)
        {
          return true;
        }

        if (1 == nExecNum)
        {
          this.ChangeCharacterDir(param.dir, false);
        }
        if (!param.bomb.IsExplosionWait() &&
        !param.bomb.IsExplosionWarning())
        {
          param.bomb.ResetPow(this.GetStatusData().powerLevel);
        }

        param.bomb.Kick(param);
        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_BOMB_KICK_PLY);

        return true;
      }
    }

    /// <summary>
    /// Skull timer for the float duration. The first run spawns the sick effect and queues
    /// Task_SkulEnd behind it with that effect. The task ends once the time passes or a barrier is
    /// equipped.
    /// </summary>
    bool Task_WaitSkul(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        float time = 0f;
        if (null != tParam)
        {
          time = (float)tParam;
        }
        if (1 == nExecNum)
        {
          GameObject obj = InstantiateChild2D(
              this.m_resourceData.sickEffect, this.GetCorePosition());
          if (null == obj)
          {
            return true;
          }
          UnitEffect eff = obj.GetComponent<UnitEffect>();
          if (null == eff)
          {
            return true;
          }

          //スカル終了時にeffを消すタスクを登録
          this.m_taskManager.SetLocalData(tThis, eff);
          this.m_taskManager.Add(
              (int)Player.TASK_TYPE.SKUL,
          new LORBERIA.TaskManager.Task(this.Task_SkulEnd), eff);

          return false;
        }
        if (!this.m_statusData.equipBarrier && fExecSec < time)
        {
          return false;
        }
        return true;
      }
    }
    /// <summary>
    /// Fades and destroys the sick effect: plays "Fade", waits two runs, then waits while the
    /// normalized time is strictly between 0 and 1 (0.4 waits, 1.0 destroys). Controls return to
    /// normal when it ends.
    /// </summary>
    bool Task_SkulEnd(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      UnitEffect eff = (UnitEffect)tParam;
      if (eff != null)
      {
        if (1 == nExecNum)
        {
          eff.PlayAnimation("Fade");
          return false;
        }
        if (2 >= nExecNum)
        {
          return false;
        }

        //アニメーションが終わり範囲外で数字が一定なのでアニメーションの数字を参照して消す　
        float animTime = eff.GetNormalizedTime();
        if (0 < animTime && animTime < 1)
        {
          return false;
        }
        eff.DestroyUnitGameObject();
      }

      this.m_statusData.equipTypeSkul = BomType.EQUIP_TYPE_SKUL.NON;

      return true;
    }
    /// <summary>
    /// Each frame while this unit has skull, it gives skull, for this unit's remaining time, to
    /// every living unit on the same cell without barrier or skull. Its own entry is skipped
    /// because IsSkul is true. It returns false on every path, so it stays queued until SetItem
    /// replaces it.
    /// </summary>
    bool Task_InfectionSkul(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const bool equipedSkul = true;
      if (equipedSkul != this.IsSkul())
      {
        return false;
      }
      float time = 0f;
      if (null != tParam)
      {
        time = (float)tParam;
      }
      CommonWork common = BomGameEngine.GetCommonWork();
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
      MapCell.Position myPos = this.GetCellPosition();
      List<Player> totalPlayer = new List<Player>(common.SubPlayer);
      if (null != common.Player)
      {
        totalPlayer.Add(common.Player);
      }
      foreach (Player p in totalPlayer)
      {
        if (null == p || myPos != p.GetCellPosition())
        {
          continue;
        }


        if (p.GetStatusData().equipBarrier || p.IsSkul() || p.IsDead())
        {
          continue;
        }

        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_ITEM_DOWN);

        if (netBattle != null && netBattle.IsNetworkBattle())
        {
          netBattle.SendSkul(this, p);
        }
        else
        {
          //スカル時間を算出
          float skulTime = this.GetSkulTime();

          p.SetItem(BomType.ITEM_TYPE.SKUL,
          new Item.Param(skulTime, 1), true, default(Item.NetInfo));
        }
      }

      //barrierないなら＆スカル時間が終了していない場合継続
      if (!this.m_statusData.equipBarrier && fExecSec < time)
      {
        return false;
      }
      return false;
    }
    /// <summary>
    /// Skull-key effect. The first run spawns a full-size sick effect; afterwards controls are
    /// reversed unless a barrier is equipped. When the key is gone, the effect is destroyed,
    /// controls return to normal, SKUL is cleared and the task ends.
    /// </summary>
    bool Task_KeySkul(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (nExecNum == 1)
        {
          //スカルを取りながらキー所持した時のエフェクト
          GameObject obj = InstantiateChild2D(
              this.m_resourceData.sickEffect, this.GetCorePosition());
          if (null == obj)
          {
            return true;
          }
          UnitEffect effect = obj.GetComponent<UnitEffect>();
          if (null == effect)
          {
            return true;
          }
          effect.transform.localScale = new Vector3(1, 1, 1);
          this.m_taskManager.SetLocalData(tThis, effect);
          return false;
        }

        if (this.m_statusData.equipBarrier)
        {
          this.m_statusData.equipTypeSkul = BomType.EQUIP_TYPE_SKUL.NON;
        }
        else
        {
          this.m_statusData.equipTypeSkul = BomType.EQUIP_TYPE_SKUL.REVERSE;
        }
        //スカルを取りながらキー所持した時のエフェクト
        //キーが消えたらエフェクトを消す
        {
          object local = this.m_taskManager.GetLocalData(tThis);
          UnitEffect effect = (UnitEffect)local;
          if (this.m_statusData.key)
          {
            return false;
          }
          effect.DestroyUnitGameObject();
          this.m_statusData.equipTypeSkul = BomType.EQUIP_TYPE_SKUL.NON;

          this.m_taskManager.RemoveCategory((int)Player.TASK_TYPE.SKUL);
          return true;
        }
      }
    }
    /// <summary>
    /// Key hand-over. It idles while keyless and during the first second of the task, then passes
    /// the key to the first living keyless unit on the same cell. Offline, this unit loses the key
    /// without spawning it and the other unit gains it, which queues that unit's own infection
    /// task. The task ends after one hand-over.
    /// </summary>
    bool Task_InfectionKey(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const float PENALTY_WAIT = 1f;
      const bool pickKey = true;
      if (pickKey != this.IsKey())
      {
        return false;
      }
      if (fExecSec < PENALTY_WAIT)
      {
        return false;
      }

      BomType.ITEM_TYPE keyType = (BomType.ITEM_TYPE)(int)tParam;
      if (keyType != BomType.ITEM_TYPE.KEY && keyType != BomType.ITEM_TYPE.KEY_SKUL)
      {
        return true;
      }
      CommonWork common = BomGameEngine.GetCommonWork();
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
      MapCell.Position myPos = this.GetCellPosition();
      List<Player> totalPlayer = new List<Player>(common.SubPlayer);
      if (null != common.Player)
      {
        totalPlayer.Add(common.Player);
      }
      foreach (Player p in totalPlayer)
      {
        if (null == p || myPos != p.GetCellPosition())
        {
          continue;
        }
        if (p.IsDead() || p.IsKey())
        {
          continue;
        }
        if (netBattle != null && netBattle.IsNetworkBattle())
        {
          netBattle.SendKey(this, p);
        }
        else
        {
          this.LostItem(keyType, new Item.Param(), MapCell.Position.minus, default(Item.NetInfo));
          p.SetItem(keyType, new Item.Param(), true, default(Item.NetInfo));
        }

        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_SPECIALLY_01);
        return true;
      }
      if (pickKey)
      {
        return false;
      }
      return false;
    }
    /// <summary>
    /// Crown hand-over like the key one, but it ends as soon as the crown is gone or the parameter
    /// is missing or not a crown type, and it skips itself explicitly.
    /// </summary>
    bool Task_InfectionCrown(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      const float PENALTY_WAIT = 1f;
      const bool pickCrown = true;
      if (pickCrown != this.IsCrown())
      {
        return true;
      }

      if (null == tParam)
      {
        return true;
      }
      BomType.ITEM_TYPE crownType = (BomType.ITEM_TYPE)(int)tParam;
      if (crownType != BomType.ITEM_TYPE.CROWN &&
        crownType != BomType.ITEM_TYPE.CROWN_WARP &&
        crownType != BomType.ITEM_TYPE.CROWN_SPEED)
      {
        return true;
      }

      if (fExecSec < PENALTY_WAIT)
      {
        return false;
      }
      CommonWork common = BomGameEngine.GetCommonWork();
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
      MapCell.Position myPos = this.GetCellPosition();
      List<Player> totalPlayer = new List<Player>(common.SubPlayer);
      if (null != common.Player)
      {
        totalPlayer.Add(common.Player);
      }
      foreach (Player p in totalPlayer)
      {
        if (null == p || this == p)
        {
          continue;
        }

        if (myPos != p.GetCellPosition())
        {
          continue;
        }
        if (p.IsDead() || p.IsCrown())
        {
          continue;
        }
        if (netBattle != null && netBattle.IsNetworkBattle())
        {
          netBattle.SendCrown(this, p);
        }
        else
        {
          this.LostItem(crownType, new Item.Param(), MapCell.Position.minus, default(Item.NetInfo));
          p.SetItem(crownType, new Item.Param(), true, default(Item.NetInfo));
        }

        BomGameEngine.GetInstance().GetSoundEngine().Play(
            USnd.USndDefine.LabelString.SE_SPECIALLY_01);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Offline only: the first run saves the current speed level as local data and forces the boxed
    /// level. The task then stays until LostItem removes it and restores the saved level. In
    /// network battles it only idles.
    /// </summary>
    bool Task_PumaSpeed(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (null == tParam)
      {
        return true;
      }

      const bool successNetBattle = true;
      NetBattleManager netBattle = BomGameEngine.GetInstance().GetNetBattleManager();
      bool isNetBattle = netBattle != null && netBattle.IsNetworkBattle() == successNetBattle;
      if (isNetBattle)
      {
        return false;
      }

      if (1 == nExecNum)
      {
        int newLevel = (int)tParam;
        this.m_taskManager.SetLocalData(tThis, this.m_statusData.speedLevel);
        this.m_statusData.speedLevel = newLevel;
      }
      return false;
    }

    /// <summary>
    /// Plays the win animation, and after 2 s switches once to the waiting pose, marking local data
    /// so the switch is not repeated.
    /// </summary>
    bool Task_WinState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (false != this.ExecuteEvent())
      {
        return true;
      }
      if (1 == nExecNum)
      {
        this.m_animCtrl.PlayWin();
        this.m_animCtrl.SetLock(true);
      }
      const float WIN_ANIMATION_TIME = 2f;
      if (fExecSec < WIN_ANIMATION_TIME)
      {
        return false;
      }
      if (null == this.m_taskManager.GetLocalData(tThis))
      {
        this.m_animCtrl.PlayWinWait();
        this.m_taskManager.SetLocalData(tThis, true);
      }
      return false;
    }
    /// <summary>
    /// ExecuteEvent checks only RAISE while this state is current.
    /// </summary>
    bool Task_TimeUpState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (false != this.ExecuteEvent())
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Draw is not in ExecuteEvent's dead or time-up list, so every event stays live here.
    /// </summary>
    bool Task_DrawState(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      if (false != this.ExecuteEvent())
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Empties the drop targets and ends.
    /// </summary>
    bool Task_ClearDropPositionList(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      this.m_dropPositionList.Clear();
      return true;
    }

    /// <summary>
    /// Keeps m_footBombList in step with the unit. Bombs in the 3 × 3 cells around the bomb-set
    /// cell are added while their cell overlaps the foot rectangle, and entries whose bomb cell no
    /// longer overlaps are removed. A bomb only joins while the unit overlaps it, so once the unit
    /// steps off, it blocks like any other bomb.
    /// </summary>
    bool Task_FootBomb(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        Map map = BomGameEngine.GetCommonWork().Map;

        //周囲9マスの爆弾をリストに入れる
        //各マスごとに、何かのbomから表示が切り替わったか、すでにリスト
        //に入ってるかを判別
        MapCell.Position centerPos = map.GetCellPos(this.GetBombSetPoint());
        for (int x = -1; x < 2; ++x)
        {
          for (int y = -1; y < 2; ++y)
          {
            MapCell.Position checkPos =
                new MapCell.Position(centerPos.x + x, centerPos.y + y);
            MapCell cell = map.GetCell(checkPos);
            if (cell == null)
            {
              continue;
            }
            Bomb instance = null;
            int hash = cell.GetHashCode();
            // One bomb per cell; a cell already recorded is skipped.
            this.m_footBombList.TryGetValue(hash, out instance);
            if (instance != null)
            {
              continue;
            }

            instance = cell.GetUnit<Bomb>();
            if (instance == null)
            {
              continue;
            }
            if (this.IsFootArea(checkPos))
            {
              this.m_footBombList[hash] = instance;
            }
          }
        }

        //足元爆弾リストに含まれている爆弾があり、
        //その爆弾のセル指定が足元範囲にないならリスト削除
        int num = this.m_footBombList.Count;
        if (0 < num)
        {
          List<int> removeList = new List<int>(this.m_footBombList.Count);
          foreach (KeyValuePair<int, Bomb> keyValue in this.m_footBombList)
          {
            Bomb b = keyValue.Value;
            if (this.IsFootArea(b.GetCellPosition()))
            {
              continue;
            }
            removeList.Add(keyValue.Key);
          }

          foreach (int key in removeList)
          {
            this.m_footBombList.Remove(key);
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Keeps the bomb guide on the bomb-set cell, showing "Default" when a bomb could be set there
    /// and "NoBomb" otherwise. The animation name is kept in local data, so the animation restarts
    /// only on a change. Ends at once for units without an anchor or guide.
    /// </summary>
    bool Task_BombSetPositionDraw(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (null == this.m_playerPivotData.bombSetPoint || null == this.m_bomSetPointObj)
        {
          return true;
        }

        CommonWork common = BomGameEngine.GetCommonWork();
        if (null == common || null == common.Map)
        {
          return false;
        }

        Map map = BomGameEngine.GetCommonWork().Map;
        MapCell.Position bombSetPos = map.GetCellPos(
          this.m_playerPivotData.bombSetPoint.transform.position);
        this.m_bomSetPointObj.transform.position = map.GetCellCenterWorldPos(bombSetPos);

        string prePlayAnimationString = string.Empty;
        object local = this.m_taskManager.GetLocalData(tThis);
        if (local != null)
        {
          prePlayAnimationString = (string)local;
        }
        MapCell cell = map.GetCell(bombSetPos);
        string playAnimationString = string.Empty;
        if (this.IsBombSetNumEnable() && cell != null && cell.IsBombStatus() &&
            !cell.IsUnit<Warp>()) 
        {
          playAnimationString = "Default";
        }
        else
        {
          playAnimationString = "NoBomb";
        }

        if (!prePlayAnimationString.Equals(playAnimationString))
        {
          this.m_bomSetPointObj.PlayAnimation(playAnimationString);
          this.m_taskManager.SetLocalData(tThis, playAnimationString);
        }
        return false;
      }
    }

    /// <summary>
    /// One-shot face balloon, shown on the chat icon or, once the unit is erased, on every grave
    /// linked to it.
    /// </summary>
    bool Task_FaceChat(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        if (null == tParam)
        {
          return true;
        }

        if (1 == nExecNum)
        {
          int faceId = (int)tParam;
          if (false == this.IsErase())
          {
            if (null != this.m_chatIcon)
            {
              this.m_chatIcon.PlayIcon(faceId);
            }
          }
          else
          {
            IList<GameUnit> graveList = BomGameEngine.GetCommonWork().
                UnitContainer.GetTypeListFilter<PlayerGrave>(
                BomType.UNIT_TYPE.GIMMICK);
            foreach (PlayerGrave grave in graveList)
            {
              if (null == grave || false == grave.IsPlayer(this))
              {
                continue;
              }
              grave.PlayIcon(faceId);
            }
          }
        }

        return true;
      }
    }




    /// <summary>
    /// Keeps one crown effect while the crown is held, and plays the alternate animation while
    /// Task_PumaSpeed runs. Once the crown is gone, the effect is hidden and destroyed, except
    /// during Task_DeadState, when it stays hidden and destruction is retried on a later frame.
    /// </summary>
    bool Task_CrownEffect(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        object local = this.m_taskManager.GetLocalData(tThis);
        if (this.m_statusData.crown)
        {
          if (local != null)
          {
            return false;
          }
          GameObject obj = this.InstantiateChild2D(
                this.m_resourceData.crownEffect, Vector3.zero);
          obj.transform.localPosition = Vector3.zero;
          UnitEffect eff = obj.GetComponent<UnitEffect>();
          if (null != eff)
          {
            if (this.m_taskManager.IsTaskType((int)Player.TASK_TYPE.TEMP_SPEED,
                 new LORBERIA.TaskManager.Task(this.Task_PumaSpeed)))
            {
              eff.PlayAnimation("Get_Crown_02");
            }
          }
          this.m_taskManager.SetLocalData(tThis, eff);
        }
        else
        {

          if (null == local)
          {
            return false;
          }
          UnitEffect unitEffect = (UnitEffect)local;
          unitEffect.SetGraphicsEnable(false);

          #region FixRTC21934 クラウン取得後に意図せず爆発して、クラウン紛失時にクラウンエフェクトが外れない
          bool deadState = this.m_taskManager.IsTaskType(
                (int)Player.TASK_TYPE.STATE,
                new LORBERIA.TaskManager.Task(this.Task_DeadState));
          
          //死んでる時に消すと非同期で消えるので待ち状態にしない
          if (!deadState)
          {
            //死にながら消すと挙動がおかしい
            unitEffect.DestroyUnitGameObject();
            this.m_taskManager.SetLocalData(tThis, null);
          }
          #endregion FixRTC21934 クラウン取得後に意図せず爆発して、クラウン紛失時にクラウンエフェクトが外れない
        }

        return false;
      }
    }

    /// <summary>
    /// Same show-and-remove pattern for the key effect.
    /// </summary>
    bool Task_KeyEffect(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        object local = this.m_taskManager.GetLocalData(tThis);
        if (this.m_statusData.key)
        {
          if (local != null)
          {
            return false;
          }
          GameObject obj = this.InstantiateChild2D(
                this.m_resourceData.keyEffect, Vector3.zero);
          obj.transform.localPosition = Vector3.zero;
          this.m_taskManager.SetLocalData(tThis, obj.GetComponent<UnitEffect>());
        }
        else
        {
          if (null == local)
          {
            return false;
          }
          UnitEffect unitEffect = (UnitEffect)local;
          unitEffect.SetGraphicsEnable(false);

          #region FixRTC21934 クラウン取得後に意図せず爆発して、クラウン紛失時にクラウンエフェクトが外れない
          bool deadState = this.m_taskManager.IsTaskType(
                (int)Player.TASK_TYPE.STATE,
                new LORBERIA.TaskManager.Task(this.Task_DeadState));

          //死んでる時に消すと非同期で消えるので待ち状態にしない
          if (!deadState)
          {
            //死にながら消すと挙動がおかしい
            unitEffect.DestroyUnitGameObject();
            this.m_taskManager.SetLocalData(tThis, null);
          }
          #endregion FixRTC21934 クラウン取得後に意図せず爆発して、クラウン紛失時にクラウンエフェクトが外れない
        }
        return false;
      }
    }

    /// <summary>
    /// Pushes the star count to the battle UI on the first run and whenever it changed since the
    /// previous run, for example from 3 to 4.
    /// </summary>
    bool Task_UiSetting(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
    {
      lock (this)
      {
        object local = this.m_taskManager.GetLocalData(tThis);
        BomUIController uiController = BomGameEngine.GetInstance().GetUIController();
        if (null == local || this.m_statusData.star != (int)local)
        {
          uiController.SetBattlePlayerItemNum(this.GetPlayerNo(), this.m_statusData.star);
        }
        this.m_taskManager.SetLocalData(tThis, this.m_statusData.star);
        return false;
      }
    }
    #endregion TaskMethod
  }
}
