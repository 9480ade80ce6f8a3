/*
 * Defines the integer identifiers and matching name tables for sound: masters, categories,
 * playable labels and audio clip assets. Each enum numbers its members from zero in declaration
 * order, and the string array or class beside it gives the text for each member, found by casting
 * the enum to int or, for labels, by field name. Master, Category and Label end with a _Max member
 * equal to their count, and Label also has NON at -1 outside that range, while AudioClip has no
 * end marker. Reordering or inserting members renumbers everything after them, so the string
 * arrays must be edited in step.
 */
using UnityEngine;

namespace USnd {
	/// <summary>
	/// Holds only static readonly tables and nested types and no instance state; callers reach them
	/// as USndDefine.Label, USndDefine.CategoryName and so on.
	/// </summary>
	public class USndDefine {
		/// <summary>
		/// マスターインデックス
		/// </summary>
		public static readonly string[] MasterName = {"BGM", "SE"};
		
		//****************************************************************
		/// <summary>
		/// カテゴリインデックスと名前
		/// </summary>
		public enum Category {
			/// <summary>
			/// Values are explicit and contiguous from 0 and match CategoryName entry for entry, so
			/// CategoryName[(int)Category.SE_BATTLE] is CategoryName[3], the text "SE_BATTLE".
			/// </summary>
			BGM = 0,
			JINGLE = 1,
			SE = 2,
			SE_BATTLE = 3,
			SE_COUNT = 4,
			/// <summary>
			/// DUCKING, 5, is the last named category and the last CategoryName entry; a new
			/// category goes before Category_Max, with its name appended to the array at the same
			/// index.
			/// </summary>
			DUCKING = 5,
			/// <summary>
			/// Category_Max takes the next value, 6, which equals CategoryName.Length and is usable
			/// as a loop bound or array size; it has no name entry, so indexing CategoryName with
			/// it throws IndexOutOfRangeException.
			/// </summary>
			Category_Max,
		};
		
		/// <summary>
		/// カテゴリインデックスと名前
		/// </summary>
		public static readonly string[] CategoryName = {"BGM", "JINGLE", "SE", "SE_BATTLE", "SE_COUNT", "DUCKING"};
		
		//****************************************************************
		/// <summary>
		/// マスターインデックス
		/// </summary>
		public enum Master {
			/// <summary>
			/// Parallels MasterName above, with BGM as 0 and SE as 1. The numbers differ from
			/// Category, where SE is 2, so casting Category.SE to Master gives 2, which is
			/// Master_Max and has no MasterName entry.
			/// </summary>
			BGM = 0,
			SE = 1,
			/// <summary>
			/// Equals 2, the count of masters and MasterName.Length.
			/// </summary>
			Master_Max,
		};

		//****************************************************************
		/// <summary>
		/// ラベル
		/// </summary>
		public enum Label {
			/// <summary>
			/// NON is pinned to -1 so the first real label, SE_OP_LOGO, gets 0 and every later
			/// member counts up by one; -1 stands for no label and can never index a zero-based
			/// table.
			/// </summary>
			NON = -1,
			SE_OP_LOGO,												// OP190_ロゴ
			SE_OP_START,											// OP100_ペンギンキャラクター
			SE_SELECT_01,											// SE001_リストレベル移動
			SE_DECIDE_01,											// SE002_キャラ系の選択等（メニュー画面など)
			SE_DECIDE_02,											// SE021_戻るときに常にいつでも鳴らす音(カーソルのみ)
			SE_CANCEL_01,											// SE024_キャンセルの時
			/// <summary>
			/// BG_MENU is the seventh real label, value 6: SE_OP_LOGO 0, SE_OP_START 1,
			/// SE_SELECT_01 2, SE_DECIDE_01 3, SE_DECIDE_02 4, SE_CANCEL_01 5.
			/// </summary>
			BG_MENU,												// MN6200_BGM_メニュー
			/// <summary>
			/// Removing or inserting any member, this one included, shifts the value of every label
			/// after it, so integers stored or sent elsewhere would then name a different sound.
			/// </summary>
			BG_PRE_BATTLE,											// MN6201_BGM_戦闘前(制御用に必要なので絶対に消さないでください)
			BG_BATTLE_COM,											// SY3401_BGM_戦闘_COM
			BG_BATTLE_COM_UP,										// SY3501_BGM_戦闘_COM_盛り上がり
			BG_BATTLE_ONLINE,										// SY3601_BGM_戦闘_ONLINE
			BG_BATTLE_ONLINE_UP,									// SY3701_BGM_戦闘_ONLINE_盛り上がり
			BG_BATTLE_EVENT,										// SY3801_BGM_戦闘_EVENT
			BG_BATTLE_EVENT_UP,										// SY4201_BGM_戦闘_EVENT_盛り上がり
			BG_BATTLE_ANIV,											// MN6202_BGM_周年祭
			BG_BATTLE_ANIV_UP,										// MN6203_BGM_周年祭上がり
			BG_RESULT,												// OP5001_BGM_戦闘リザルト
			BG_JIN_VS,												// OP3601_人間訓_対戦中
			BG_JIN_WIN,												// OP3701_人間訓_敗北
			BG_JIN_LOSE,											// OP3801_人間訓_勝利
			BG_JIN_CLEAR,											// OP3901_人間訓_クリア
			SE_CONFIG,												// SE154_ワープして画面に登場する
			SE_SPECIALLY_01,										// SE229_マイナス要素
			SE_SPECIALLY_02,										// SE022_部屋の解放時、エンディングスロール終了時、能力のアップ時、隠しキャラのロック解除時、日替わりボス発生時
			SE_ZANNEN,												// SE068_必要数満たさず
			SE_CUTIN,												// SE017_バトル開始前の演出中
			SE_COUNT_01,											// SE014_3,2,1部分
			/// <summary>
			/// Each _LP member sits right after its base label, so the pair differs by exactly one,
			/// for example SE_COUNT_01 at 26 and SE_COUNT_01_LP at 27, and SE_COUNT_03 at 29 with
			/// SE_COUNT_03_LP at 30.
			/// </summary>
			SE_COUNT_01_LP,											// GWなし:3,2,1部分リピート
			SE_COUNT_02,											// SE015_スタート部分
			SE_COUNT_03,											// SE237_3,2,1 スタート部分
			SE_COUNT_03_LP,											// GWなし:3,2,1 スタート部分
			SE_PAGE,												// SE000_ページ切り替え時
			SE_FACE_STOP,											// SE019_「まわす」を押して止まる時（メニュー画面）
			SE_NEWS_PAGE,											// SE118_やったね、ダメでした、おしい、等のお知らせ文字出す時
			SE_SLOT_START,											// SE120_スロット（全員）
			SE_SLOT_START_ONE,										// SE121_スロット（自分のみ）
			SE_SLOT_STOP,											// SE122_スロット止まる時
			SE_SLOT_STOP_02,										// SE123_スロット停止（最終）
			SE_URANAI,												// SE070_デスティニー（ロレットの代わり）
			SE_BATTLE_START_01,										// SE016_メインバトルスタート
			SE_BATTLE_START_02,										// SE025_メインバトルスタート2
			SE_BATTLE_START_03,										// GWなし:メインバトルスタート3
			SE_BATTLE_START_04,										// SE026_勝利（プレイヤー）
			SE_ALERT_TIME,											// SE028_アラートタイム
			SE_START_02,											// GWなし:スタート部分2
			SE_GONG,												// SE029_戦闘終了
			SE_PRESSURE,											// SE056_ゲージMAX時
			SE_BOMB_PUT_01,											// SE030_爆弾（プレイヤー・敵ボスすべて）
			SE_BOMB_KICK_PLY,										// SE006_プレイヤーの爆弾キック
			SE_BOMB_HOLD_PLY,										// SE007_プレイヤー爆弾持ち上げ時
			/// <summary>
			/// Members without explicit values follow their predecessor by one, so SE_RESPAWN is
			/// 50.
			/// </summary>
			SE_RESPAWN,												// SE228_リスポーン（キャラ登場）
			SE_P_DAMAGE,											// SE020_プレイヤー被ダメージ
			SE_OUT_PLY_01,											// SE116_プレイヤー・敵ボスすべて 退場
			SE_WARP,												// SE110_ワープ　難破船
			SE_TRAP_TOGE,											// SE225_罠（画鋲bなど）
			SE_ITEM_UP,												// SE260_アイテム獲得_能力値高
			SE_ITEM_DOWN,											// SE261_アイテム獲得_能力値低
			SE_COIN_GET_01,											// SE052_コイン獲得
			SE_COIN_GET_02,											// SE018_コイン獲得後
			SE_ITEM_TIME,											// SE222_アイテム時効時（スリムアップ、怪体、撒きびし）
			SE_BOX_OPEN,											// SE026_ぼーなすぼっくす発生時
			SE_CROWN_WARP_OUT,										// SE062_特別なボーナスアイテム消滅時 ワープ退場
			SE_CROWN_WARP_IN,										// SE063_特別なボーナスアイテム出現時　ワープ登場
			SE_BOMB_EXP_01,											// SE235_プレイヤー・敵ボスすべて　爆発
			SE_BOMB_EXP_02,											// SE117_プレイヤー・敵ボスすべて　火力１上昇爆発
			SE_BOMB_JUMP,											// SE051_バランス
			SE_STUN,												// SE256_攻撃を受けて硬直（スタン、バランス失敗押し戻される、火柱に当たって止まる）
			SE_BITE,												// SE265_アゴ
			SE_BOMB_EAT,											// SE267_アイアンマン
			SE_BUBBLE,												// SE268_ソーダ
			SE_BOMB_DSPR,											// SE253_ドラキュラ
			SE_SPARK_TAME,											// SE259_ビリビリ（ため）
			SE_SPARK,												// SE055_ビリビリ（出す）
			SE_SPARK_02,											// SE215_ビリビリ（敵が出す）
			SE_FUSE,												// SE115_五右衛門（ため）
			SE_ENE_BOMB_EXP_01,										// SE225_基本キック３サークル
			SE_ENE_BOMB_EXP_02,										// SE024_
			SE_TANK_TAME,											// SE065_戦車（ため）
			SE_TANK_SHOT,											// SE064_戦車（発射）
			SE_TANK_FIRE,											// SE226_戦車（着弾）
			SE_MOUSE_RED,											// SE265_ハツカネズミ（発光）
			SE_MOUSE_MOVE,											// SE224_ﾊﾂｶﾈｽﾞﾐ（移動）
			SE_SPIN,												// SE255_カッターマン（回転中）
			SE_SHV_HIT,												// SE071_移動シールド（能力）
			SE_BLOCK_BREAK,											// SE110_ブロック破壊
			SE_DRILL,												// SE258_ドリル
			SE_BOBO_FIRE,											// SE216_放火児 炎軽い
			SE_BOBO_FIRE_02,										// SE070_ボボボーボ　（強ver）
			SE_METALX_WARP_OUT,										// SE066_メタルエックス（お皿）（ワープ退場成功時）
			SE_METALX_WARP_IN,										// SE067_メタルエックス（登場）
			SE_METALX_SPARK,										// SE269_メタルエックス（スパーク）
			SE_DOKURO_SPITOUT,										// SE266_ドクロ（毒吐き）
			SE_BOMB_THROW,											// SE230_操作可能な爆弾の投げ
			SE_ENE_DAMAGE,											// SE264_味方・敵ボスすべて 被ダメージ
			SE_MCH_DAMAGE,											// SE051_機械系　被ダメージ
			SE_ENE_OUT,												// SE025_味方・敵ボスすべて　退場
			SE_MCH_OUT,												// SE255_機械系　退場
			/// <summary>
			/// SY_DUCKING_01 to SY_DUCKING_04 hold values 97 to 100, the last four real labels.
			/// </summary>
			SY_DUCKING_01,											// SY_DUCKING_01
			SY_DUCKING_02,											// SY_DUCKING_02
			SY_DUCKING_03,											// SY_DUCKING_03
			SY_DUCKING_04,											// SY_DUCKING_04
			/// <summary>
			/// Label_Max is 101, the number of real labels from SE_OP_LOGO to SY_DUCKING_04; NON is
			/// not counted, so a table indexed by label needs 101 slots and valid values run from 0
			/// to 100.
			/// </summary>
			Label_Max,
		};
		/// <summary>
		/// ラベルの文字列
		/// </summary>
		public class LabelString {
			/// <summary>
			/// Each string is the member's identifier as returned by Enum.ToString, so
			/// LabelString.BG_MENU is "BG_MENU" and LabelString.NON is "NON". The fields are set
			/// once by the type initializer. Because they derive from the enum, renaming a Label
			/// member changes the text, and a new member needs its own line here.
			/// </summary>
			public static readonly string NON					= Label.NON.ToString();
			public static readonly string SE_OP_LOGO			= Label.SE_OP_LOGO.ToString();
			public static readonly string SE_OP_START			= Label.SE_OP_START.ToString();
			public static readonly string SE_SELECT_01			= Label.SE_SELECT_01.ToString();
			public static readonly string SE_DECIDE_01			= Label.SE_DECIDE_01.ToString();
			public static readonly string SE_DECIDE_02			= Label.SE_DECIDE_02.ToString();
			public static readonly string SE_CANCEL_01			= Label.SE_CANCEL_01.ToString();
			public static readonly string BG_MENU				= Label.BG_MENU.ToString();
			public static readonly string BG_PRE_BATTLE			= Label.BG_PRE_BATTLE.ToString();
			public static readonly string BG_BATTLE_COM			= Label.BG_BATTLE_COM.ToString();
			public static readonly string BG_BATTLE_COM_UP		= Label.BG_BATTLE_COM_UP.ToString();
			public static readonly string BG_BATTLE_ONLINE		= Label.BG_BATTLE_ONLINE.ToString();
			public static readonly string BG_BATTLE_ONLINE_UP	= Label.BG_BATTLE_ONLINE_UP.ToString();
			public static readonly string BG_BATTLE_EVENT		= Label.BG_BATTLE_EVENT.ToString();
			public static readonly string BG_BATTLE_EVENT_UP	= Label.BG_BATTLE_EVENT_UP.ToString();
			public static readonly string BG_BATTLE_ANIV		= Label.BG_BATTLE_ANIV.ToString();
			public static readonly string BG_BATTLE_ANIV_UP		= Label.BG_BATTLE_ANIV_UP.ToString();
			public static readonly string BG_RESULT				= Label.BG_RESULT.ToString();
			public static readonly string BG_JIN_VS				= Label.BG_JIN_VS.ToString();
			public static readonly string BG_JIN_WIN			= Label.BG_JIN_WIN.ToString();
			public static readonly string BG_JIN_LOSE			= Label.BG_JIN_LOSE.ToString();
			public static readonly string BG_JIN_CLEAR			= Label.BG_JIN_CLEAR.ToString();
			public static readonly string SE_CONFIG				= Label.SE_CONFIG.ToString();
			public static readonly string SE_SPECIALLY_01		= Label.SE_SPECIALLY_01.ToString();
			public static readonly string SE_SPECIALLY_02		= Label.SE_SPECIALLY_02.ToString();
			public static readonly string SE_ZANNEN				= Label.SE_ZANNEN.ToString();
			public static readonly string SE_CUTIN				= Label.SE_CUTIN.ToString();
			public static readonly string SE_COUNT_01			= Label.SE_COUNT_01.ToString();
			public static readonly string SE_COUNT_01_LP		= Label.SE_COUNT_01_LP.ToString();
			public static readonly string SE_COUNT_02			= Label.SE_COUNT_02.ToString();
			public static readonly string SE_COUNT_03			= Label.SE_COUNT_03.ToString();
			public static readonly string SE_COUNT_03_LP		= Label.SE_COUNT_03_LP.ToString();
			public static readonly string SE_PAGE				= Label.SE_PAGE.ToString();
			public static readonly string SE_FACE_STOP			= Label.SE_FACE_STOP.ToString();
			public static readonly string SE_NEWS_PAGE			= Label.SE_NEWS_PAGE.ToString();
			public static readonly string SE_SLOT_START			= Label.SE_SLOT_START.ToString();
			public static readonly string SE_SLOT_START_ONE		= Label.SE_SLOT_START_ONE.ToString();
			public static readonly string SE_SLOT_STOP			= Label.SE_SLOT_STOP.ToString();
			public static readonly string SE_SLOT_STOP_02		= Label.SE_SLOT_STOP_02.ToString();
			public static readonly string SE_URANAI				= Label.SE_URANAI.ToString();
			/// <summary>
			/// Field order mirrors the enum for reading but carries no meaning, since each value is
			/// bound by name rather than by position.
			/// </summary>
			public static readonly string SE_BATTLE_START_01	= Label.SE_BATTLE_START_01.ToString();
			public static readonly string SE_BATTLE_START_02	= Label.SE_BATTLE_START_02.ToString();
			public static readonly string SE_BATTLE_START_03	= Label.SE_BATTLE_START_03.ToString();
			public static readonly string SE_BATTLE_START_04	= Label.SE_BATTLE_START_04.ToString();
			public static readonly string SE_ALERT_TIME			= Label.SE_ALERT_TIME.ToString();
			public static readonly string SE_START_02			= Label.SE_START_02.ToString();
			public static readonly string SE_GONG				= Label.SE_GONG.ToString();
			public static readonly string SE_PRESSURE			= Label.SE_PRESSURE.ToString();
			public static readonly string SE_BOMB_PUT_01		= Label.SE_BOMB_PUT_01.ToString();
			public static readonly string SE_BOMB_KICK_PLY		= Label.SE_BOMB_KICK_PLY.ToString();
			public static readonly string SE_BOMB_HOLD_PLY		= Label.SE_BOMB_HOLD_PLY.ToString();
			public static readonly string SE_RESPAWN			= Label.SE_RESPAWN.ToString();
			public static readonly string SE_P_DAMAGE			= Label.SE_P_DAMAGE.ToString();
			public static readonly string SE_OUT_PLY_01			= Label.SE_OUT_PLY_01.ToString();
			public static readonly string SE_WARP				= Label.SE_WARP.ToString();
			public static readonly string SE_TRAP_TOGE			= Label.SE_TRAP_TOGE.ToString();
			public static readonly string SE_ITEM_UP			= Label.SE_ITEM_UP.ToString();
			public static readonly string SE_ITEM_DOWN			= Label.SE_ITEM_DOWN.ToString();
			public static readonly string SE_COIN_GET_01		= Label.SE_COIN_GET_01.ToString();
			public static readonly string SE_COIN_GET_02		= Label.SE_COIN_GET_02.ToString();
			public static readonly string SE_ITEM_TIME			= Label.SE_ITEM_TIME.ToString();
			public static readonly string SE_BOX_OPEN			= Label.SE_BOX_OPEN.ToString();
			public static readonly string SE_CROWN_WARP_OUT		= Label.SE_CROWN_WARP_OUT.ToString();
			public static readonly string SE_CROWN_WARP_IN		= Label.SE_CROWN_WARP_IN.ToString();
			public static readonly string SE_BOMB_EXP_01		= Label.SE_BOMB_EXP_01.ToString();
			public static readonly string SE_BOMB_EXP_02		= Label.SE_BOMB_EXP_02.ToString();
			public static readonly string SE_BOMB_JUMP			= Label.SE_BOMB_JUMP.ToString();
			public static readonly string SE_STUN				= Label.SE_STUN.ToString();
			public static readonly string SE_BITE				= Label.SE_BITE.ToString();
			public static readonly string SE_BOMB_EAT			= Label.SE_BOMB_EAT.ToString();
			public static readonly string SE_BUBBLE				= Label.SE_BUBBLE.ToString();
			public static readonly string SE_BOMB_DSPR			= Label.SE_BOMB_DSPR.ToString();
			public static readonly string SE_SPARK_TAME			= Label.SE_SPARK_TAME.ToString();
			public static readonly string SE_SPARK				= Label.SE_SPARK.ToString();
			public static readonly string SE_SPARK_02			= Label.SE_SPARK_02.ToString();
			public static readonly string SE_FUSE				= Label.SE_FUSE.ToString();
			public static readonly string SE_ENE_BOMB_EXP_01	= Label.SE_ENE_BOMB_EXP_01.ToString();
			public static readonly string SE_ENE_BOMB_EXP_02	= Label.SE_ENE_BOMB_EXP_02.ToString();
			public static readonly string SE_TANK_TAME			= Label.SE_TANK_TAME.ToString();
			public static readonly string SE_TANK_SHOT			= Label.SE_TANK_SHOT.ToString();
			public static readonly string SE_TANK_FIRE			= Label.SE_TANK_FIRE.ToString();
			public static readonly string SE_MOUSE_RED			= Label.SE_MOUSE_RED.ToString();
			public static readonly string SE_MOUSE_MOVE			= Label.SE_MOUSE_MOVE.ToString();
			public static readonly string SE_SPIN				= Label.SE_SPIN.ToString();
			public static readonly string SE_SHV_HIT			= Label.SE_SHV_HIT.ToString();
			public static readonly string SE_BLOCK_BREAK		= Label.SE_BLOCK_BREAK.ToString();
			public static readonly string SE_DRILL				= Label.SE_DRILL.ToString();
			public static readonly string SE_BOBO_FIRE			= Label.SE_BOBO_FIRE.ToString();
			public static readonly string SE_BOBO_FIRE_02		= Label.SE_BOBO_FIRE_02.ToString();
			public static readonly string SE_METALX_WARP_OUT	= Label.SE_METALX_WARP_OUT.ToString();
			public static readonly string SE_METALX_WARP_IN		= Label.SE_METALX_WARP_IN.ToString();
			public static readonly string SE_METALX_SPARK		= Label.SE_METALX_SPARK.ToString();
			public static readonly string SE_DOKURO_SPITOUT		= Label.SE_DOKURO_SPITOUT.ToString();
			public static readonly string SE_BOMB_THROW			= Label.SE_BOMB_THROW.ToString();
			public static readonly string SE_ENE_DAMAGE			= Label.SE_ENE_DAMAGE.ToString();
			public static readonly string SE_MCH_DAMAGE			= Label.SE_MCH_DAMAGE.ToString();
			public static readonly string SE_ENE_OUT			= Label.SE_ENE_OUT.ToString();
			public static readonly string SE_MCH_OUT			= Label.SE_MCH_OUT.ToString();
			public static readonly string SY_DUCKING_01			= Label.SY_DUCKING_01.ToString();
			public static readonly string SY_DUCKING_02			= Label.SY_DUCKING_02.ToString();
			public static readonly string SY_DUCKING_03			= Label.SY_DUCKING_03.ToString();
			/// <summary>
			/// There is one field per Label member, 102 counting NON, but none for Label_Max.
			/// </summary>
			public static readonly string SY_DUCKING_04			= Label.SY_DUCKING_04.ToString();
		};

		/// <summary>
		/// Inside USndDefine this name shadows UnityEngine.AudioClip, so code in this class that
		/// means the Unity type must write it fully qualified. Members are numbered implicitly from
		/// 0, bg_battle_aniv, up to 90, se_zannen, with no _Max member; AudioClipName.Length, 91,
		/// gives the count.
		/// </summary>
		public enum AudioClip {
			bg_battle_aniv,
			bg_battle_aniv_up,
			bg_battle_com,
			bg_battle_com_up,
			bg_battle_online,
			bg_battle_online_up,
			bg_jin_clear,
			bg_jin_lose,
			bg_jin_vs,
			bg_jin_win,
			bg_menu,
			/// <summary>
			/// blank has value 11, and AudioClipName[11] is "blank".
			/// </summary>
			blank,
			blank_lp,
			BMbgm01edt2,
			BMbgm04edt,
			/// <summary>
			/// Nothing here links this enum to Label: labels such as BG_RESULT and SE_SELECT_01
			/// have no clip of the same lowercase name, and clips such as BMSE_01 have no label.
			/// </summary>
			BMSE_01,
			BMSE_02,
			BMSE_03,
			BMSE_04,
			BMSE_05,
			BMSE_09,
			BMSE_10,
			BMSE_11,
			BMSE_12,
			BMSE_13,
			BMSE_16B,
			BMSE_17,
			BMSE_18,
			BMSE_21,
			BMSE_22,
			BMSE_23,
			BMSE_23b,
			BMSE_24,
			BMSE_24b,
			BMSE_26,
			BMSE_27,
			BMSE_29,
			se_battle_start_01,
			se_battle_start_02,
			se_battle_start_03,
			se_battle_start_04,
			se_bite,
			se_block_break,
			se_bobo_fire,
			se_bobo_fire_02,
			se_bomb_dspr,
			se_bomb_eat,
			se_bomb_exp_02,
			se_bomb_throw,
			se_box_open,
			se_bubble,
			se_coin_get_01,
			se_coin_get_02,
			se_crown_warp_in,
			se_crown_warp_out,
			se_cutin,
			se_dokuro_spitout,
			se_drill,
			se_ene_bomb_exp_01,
			se_ene_bomb_exp_02,
			se_ene_damage,
			se_ene_out,
			se_face_stop,
			se_fuse,
			se_item_time,
			se_mch_damage,
			se_mch_out,
			se_metalx_spark,
			se_metalx_warp_in,
			se_metalx_warp_out,
			se_mouse_move,
			se_mouse_red,
			se_news_page,
			se_op_logo,
			se_op_start,
			se_p_damage,
			se_shv_hit,
			se_slot_start,
			se_slot_start_one,
			se_slot_stop,
			se_spark,
			se_spark_02,
			se_spark_tame,
			se_specially_02,
			se_spin,
			se_tank_fire,
			se_tank_shot,
			se_tank_tame,
			se_uranai,
			se_warp,
			/// <summary>
			/// Last member, 90; a clip added after it takes 91 and needs its string appended as the
			/// 92nd AudioClipName entry, while one inserted earlier renumbers all that follow.
			/// </summary>
			se_zannen,
		};

		/// <summary>
		/// Lists the 91 clip names in the same order and spelling as the AudioClip enum, so
		/// AudioClipName[(int)AudioClip.se_warp] is "se_warp". The strings are written out
		/// literally rather than produced by ToString, so any edit to the enum must be repeated
		/// here or lookups return the wrong text.
		/// </summary>
		public static readonly string[] AudioClipName = {"bg_battle_aniv",
		   "bg_battle_aniv_up",
		   "bg_battle_com",
		   "bg_battle_com_up",
		   "bg_battle_online",
		   "bg_battle_online_up",
		   "bg_jin_clear",
		   "bg_jin_lose",
		   "bg_jin_vs",
		   "bg_jin_win",
		   "bg_menu",
		   "blank",
		   "blank_lp",
		   "BMbgm01edt2",
		   "BMbgm04edt",
		   "BMSE_01",
		   "BMSE_02",
		   "BMSE_03",
		   "BMSE_04",
		   "BMSE_05",
		   "BMSE_09",
		   "BMSE_10",
		   "BMSE_11",
		   "BMSE_12",
		   "BMSE_13",
		   "BMSE_16B",
		   "BMSE_17",
		   "BMSE_18",
		   "BMSE_21",
		   "BMSE_22",
		   "BMSE_23",
		   "BMSE_23b",
		   "BMSE_24",
		   "BMSE_24b",
		   "BMSE_26",
		   "BMSE_27",
		   "BMSE_29",
		   "se_battle_start_01",
		   "se_battle_start_02",
		   "se_battle_start_03",
		   "se_battle_start_04",
		   "se_bite",
		   "se_block_break",
		   "se_bobo_fire",
		   "se_bobo_fire_02",
		   "se_bomb_dspr",
		   "se_bomb_eat",
		   "se_bomb_exp_02",
		   "se_bomb_throw",
		   "se_box_open",
		   "se_bubble",
		   "se_coin_get_01",
		   "se_coin_get_02",
		   "se_crown_warp_in",
		   "se_crown_warp_out",
		   "se_cutin",
		   "se_dokuro_spitout",
		   "se_drill",
		   "se_ene_bomb_exp_01",
		   "se_ene_bomb_exp_02",
		   "se_ene_damage",
		   "se_ene_out",
		   "se_face_stop",
		   "se_fuse",
		   "se_item_time",
		   "se_mch_damage",
		   "se_mch_out",
		   "se_metalx_spark",
		   "se_metalx_warp_in",
		   "se_metalx_warp_out",
		   "se_mouse_move",
		   "se_mouse_red",
		   "se_news_page",
		   "se_op_logo",
		   "se_op_start",
		   "se_p_damage",
		   "se_shv_hit",
		   "se_slot_start",
		   "se_slot_start_one",
		   "se_slot_stop",
		   "se_spark",
		   "se_spark_02",
		   "se_spark_tame",
		   "se_specially_02",
		   "se_spin",
		   "se_tank_fire",
		   "se_tank_shot",
		   "se_tank_tame",
		   "se_uranai",
		   "se_warp",
		   "se_zannen"};
	}
}
