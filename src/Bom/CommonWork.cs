/*
 * Acts as the game-wide shared work area, holding references to the engine, the main and sub
 * players, controllers, UI canvas, BGM player, screen effects, map, background, stage events, data
 * stores, external parameters and timers. Most members are plain get/set properties that stay null
 * until other code assigns them, so readers must allow for null before setup. EventSwitchList
 * starts as an empty list and is read by AvatarAssetData to detect the "AprilFool" switch.
 * UserData, UnitContainer, SpriteContainer and SystemTimer have no setter and create their object
 * on first read.
 */
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// ゲーム全体で共通的に使用できるワークエリアを保持する
    /// </summary>
    public class CommonWork : SystemBase
    {
        /** BomGameEngineの参照 */
        private BomGameEngine _gameEngine;
        /// <summary>
        /// Plain backing-field accessors like this one hold no logic and return whatever was last
        /// assigned, null included.
        /// </summary>
        public BomGameEngine GameEngine { get { return _gameEngine; } set { _gameEngine = value; } }
        /** プレイヤーの参照 */
        private Player _Player;
        /// <summary>
        /// Main player; sub players are kept separately in SubPlayer.
        /// </summary>
        public Player Player { get { return _Player; } set { _Player = value; } }
        /** サブプレイヤーの参照リスト */
        private List<Player> _SubPlayer = new List<Player>(3);
        /// <summary>
        /// Get-only, so the list object itself cannot be replaced and callers add or remove sub
        /// players directly on it; the initial capacity of 3 only sizes the list and sets no limit.
        /// </summary>
        public List<Player> SubPlayer { get { return _SubPlayer; } }
        /** BomControllerの参照 */
        private BomController _BomController;
        public BomController BomController { get { return _BomController; } set { _BomController = value; } }
        /** ゲーム画面のUIを保持するCanvasGameObjectの参照 */
        private LORBERIA.UICanvas _GameUI;
        public LORBERIA.UICanvas GameUI { get { return _GameUI; } set { _GameUI = value; } }
        /** BGMプレイヤーの参照 */
        private BgmPlayer _BgmPlayer;
        public BgmPlayer BgmPlayer { get { return _BgmPlayer; } set { _BgmPlayer = value; } }
        /** ダークスクリーンの参照 */
        private DarkScreenRender _DarkScreenRender;
        public DarkScreenRender DarkScreenRender { get { return _DarkScreenRender; } set { _DarkScreenRender = value; } }
        /** マップの参照 */
        private Map _Map;
        public Map Map { get { return _Map; } set { _Map = value; } }
        /** メイン背景の参照 */
        private MainBackGround _MainBackGround;
        public MainBackGround MainBackGround { get { return _MainBackGround; } set { _MainBackGround = value; } }
        /** クリア判定の参照 */
        private ClearCheckEvent _ClearCheckEvent;
        public ClearCheckEvent ClearCheckEvent { get { return _ClearCheckEvent; } set { _ClearCheckEvent = value; } }
        /** プレッシャーブロックイベント参照 */
        private PressureBlockEvent _PressureBlockEvent;
        /// <summary>
        /// Stage event references such as ClearCheckEvent and PressureBlockEvent are assigned from
        /// outside; CommonWork neither creates nor clears them.
        /// </summary>
        public PressureBlockEvent PressureBlockEvent { get { return _PressureBlockEvent; } set { _PressureBlockEvent = value; } }
        /// <summary>
        /// プレイデータへの参照
        /// </summary>
        private PlayData _playData;
        /// <summary>
        /// プレイデータへの参照を取得
        /// </summary>
        public PlayData PlayData { get { return _playData; } set { _playData = value; } }
        /// <summary>
        /// セーブデータへの参照
        /// </summary>
        private SaveData _saveData;
        /// <summary>
        /// セーブデータへの参照を取得
        /// </summary>
        public SaveData SaveData { get { return _saveData; } set { _saveData = value; } }
        /// <summary>
        /// サーバーデータへの参照
        /// </summary>
        private ServerData _serverData;
        /// <summary>
        /// サーバーデータへの参照を取得
        /// </summary>
        public ServerData ServerData { get { return _serverData; } set { _serverData = value; } }
        /// <summary>
        /// シナリオページ表示して良いかのフラグ参照
        /// </summary>
        private List<CampaignData> _eventSwitchList = new List<CampaignData>();
        /// <summary>
        /// シナリオページ表示して良いかのフラグ参照を取得
        /// </summary>
        public List<CampaignData> EventSwitchList { get { return _eventSwitchList; } set { _eventSwitchList = value; } }
        /// <summary>
        /// テンポラリデータへの参照
        /// </summary>
        private TempData _tempData;
        /// <summary>
        /// テンポラリデータへの参照を取得
        /// </summary>
        public TempData TempData { get { return _tempData; } set { _tempData = value; } }
        /// <summary>
        /// デバッグデータへの参照
        /// </summary>
        private DebugData _debugData;
        /// <summary>
        /// デバッグデータへの参照を取得
        /// </summary>
        public DebugData DebugData { get { return _debugData; } set { _debugData = value; } }
        /// <summary>
        /// 外部パラメータ
        /// </summary>
		private Dictionary<string, object> _externalParam;
        /// <summary>
        /// 外部パラメータを取得する
        /// </summary>
        public Dictionary<string, object> ExternalParam { get { return _externalParam; } set { _externalParam = value; } }
        /// <summary>
        /// ゲームタイマー
        /// </summary>
		private GameTimer _gameTimer;
        /// <summary>
        /// ゲームタイマーを取得
        /// </summary>
        public GameTimer GameTimer { get { return _gameTimer; } set { _gameTimer = value; } }
        
        /// <summary>
        /// ユーザーデータ
        /// </summary>
        private UserData _userData;
        /// <summary>
        /// Created on first read and never replaced, since there is no setter, so every caller
        /// sharing this CommonWork sees the same UserData for as long as the CommonWork lives.
        /// </summary>
        public UserData UserData
        {
            get
            {
                if (_userData == null)
                {
                    _userData = new UserData();
                }

                return _userData;
            }
        }
        /// <summary>
        /// GameUnit用のコンテナ
        /// </summary>
        private UnitContainer _unitContainer;
        /// <summary>
        /// The UnitContainer that groups game units by type is also created on first read and kept
        /// for this CommonWork's lifetime.
        /// </summary>
        public UnitContainer UnitContainer
        {
            get
            {
                if (_unitContainer == null)
                {
                    _unitContainer = new UnitContainer();
                }

                return _unitContainer;
            }
        }
        /// <summary>
        /// Sprite用のコンテナ
        /// </summary>
        private SpriteContainer _spriteContainer;
        /// <summary>
        /// Lazily created sprite cache; because the instance is never replaced, its cached sprite
        /// sets last until its own ClearCache runs or this CommonWork is dropped.
        /// </summary>
        public SpriteContainer SpriteContainer
        {
            get
            {
                if (_spriteContainer == null)
                {
                    _spriteContainer = new SpriteContainer();
                }

                return _spriteContainer;
            }
        }
        /// <summary>
        /// システムタイマー
        /// </summary>
        private Timewatch _systemTimer;
        /// <summary>
        /// Lazily created Timewatch; unlike GameTimer, which callers must assign, this one exists
        /// as soon as it is read.
        /// </summary>
        public Timewatch SystemTimer
        {
            get
            {
                if (_systemTimer == null)
                {
                    _systemTimer = new Timewatch();
                }

                return _systemTimer;
            }
        }

    }

}
