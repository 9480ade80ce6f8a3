/*
 * Defines the shared names and numbers of the game: top object names, the asset bundle tables, Web
 * API page URLs, ad placement keys and ad unit IDs, and the gameplay and protocol enums. Many
 * enums carry values that are sent to or read from the server, so their numbers, not only their
 * names, must stay fixed. AD_LOCATION member names serve as keys in two places: the recommend-ad
 * dictionary filled by a static constructor, and the AdMob unit lookups. The server URL comes from
 * an environment variable, falls back to a local default, and is normalized to end in one slash.
 */
using System;
using System.Collections.Generic;
using Bom;
using Garvetra.Wt;

// ゲーム全体で使う種類・定数の定義
// （GAME_BASE_PARAM, DATA, LANGUAGE はエンジン側の型を使うので別ファイル）
namespace BomType
{
	/// <summary>タイトル名（トップのゲームオブジェクト名）</summary>
	public static class GAME_TITLE
	{
		public const string MAIN	= "Bom";
		public const string TEST	= "BomTest";
		public const string SDK		= "SDK";		// SDK のオブジェクトをまとめる親
	}

	/// <summary>アセットバンドル</summary>
	public static class ASSET_BUNDLES
	{
		/// <summary>登録するアセットバンドル（NAME: ダウンロード時のファイル名, PATH: 登録パス）</summary>
		public class INFO
		{
			public readonly string NAME;
			public readonly string PATH;

			public INFO( string name, AssetPath path )
			{
				NAME = name;
				PATH = path.GetPath();
			}
		}

		public const string STREAMING_ASSETS_BASE_PATH	= "AssetBundle";
		public const string DOWNLOAD_BASE_URL			= null;		// ダウンロードせず Resources から読む

		public static readonly AssetPath BOOT		= new AssetPath( "AssetBundle/Boot" );		// アプリ内（ダウンロードしない）
		public static readonly AssetPath SOUND		= new AssetPath( "AssetBundle/Sound" );
		public static readonly AssetPath CHARACTER	= new AssetPath( "AssetBundle/Character" );
		public static readonly AssetPath STAGE		= new AssetPath( "AssetBundle/Stage" );
		public static readonly AssetPath UI			= new AssetPath( "AssetBundle/UI" );
		public static readonly AssetPath UITEX01	= new AssetPath( "AssetBundle/UITex01" );
		public static readonly AssetPath UITEX02	= new AssetPath( "AssetBundle/UITex02" );
		public static readonly AssetPath UITEX03	= new AssetPath( "AssetBundle/UITex03" );
		public static readonly AssetPath UITEX04	= new AssetPath( "AssetBundle/UITex04" );
		public static readonly AssetPath UITEX05	= new AssetPath( "AssetBundle/UITex05" );
		public static readonly AssetPath UITEX06	= new AssetPath( "AssetBundle/UITex06" );
		public static readonly AssetPath UITEX07	= new AssetPath( "AssetBundle/UITex07" );
		public static readonly AssetPath UITEX08	= new AssetPath( "AssetBundle/UITex08" );
		public static readonly AssetPath UITEX09	= new AssetPath( "AssetBundle/UITex09" );
		public static readonly AssetPath UITEX10	= new AssetPath( "AssetBundle/UITex10" );
		public static readonly AssetPath EFFECT		= new AssetPath( "AssetBundle/Effect" );
		public static readonly AssetPath GIMMICK	= new AssetPath( "AssetBundle/Gimmick" );
		public static readonly AssetPath DATA		= new AssetPath( "AssetBundle/Data" );
		public static readonly AssetPath AD			= new AssetPath( "AssetBundle/AD" );

		/// <summary>ゲーム本体のアセットバンドル</summary>
		public static readonly List<INFO> LIST = new List<INFO>() {
			new INFO( "sound",		SOUND ),
			new INFO( "character",	CHARACTER ),
			new INFO( "stage",		STAGE ),
			new INFO( "ui",			UI ),
			new INFO( "uitex01",	UITEX01 ),
			new INFO( "uitex02",	UITEX02 ),
			new INFO( "uitex03",	UITEX03 ),
			new INFO( "uitex04",	UITEX04 ),
			new INFO( "uitex05",	UITEX05 ),
			new INFO( "uitex06",	UITEX06 ),
			new INFO( "uitex07",	UITEX07 ),
			new INFO( "uitex08",	UITEX08 ),
			new INFO( "uitex09",	UITEX09 ),
			new INFO( "uitex10",	UITEX10 ),
			new INFO( "effect",		EFFECT ),
			new INFO( "gimmick",	GIMMICK ),
			new INFO( "data",		DATA ),
		};

		/// <summary>広告のアセットバンドル</summary>
		public static readonly List<INFO> AD_LIST = new List<INFO>() {
			new INFO( "ad",			AD ),
		};
	}

	public static class SOUND_INFO
	{
		public const string XML_NAME_DL	= "LabelSettings_dl";	// ダウンロードしたサウンドのラベル設定
	}

	/// <summary>
	/// Web API サーバー
	/// サーバーの URL は環境変数 BOM_WEB_API_URL で与える（未設定ならこのマシン）
	/// </summary>
	public static class WEB_API
	{
		private const string SERVER_URL_ENV		= "BOM_WEB_API_URL";
		private const string DEFAULT_SERVER_URL	= "http://127.0.0.1:8080/";

		// WebView で開くページ
		public static readonly string FAQ_URL						= GetServerUrl() + "faq";
		/// <summary>
		/// These static fields are computed once, when WEB_API is initialized, so a later change to
		/// the environment variable does not reach them, while Initialize and GetServerName read it
		/// again on each call.
		/// </summary>
		public static readonly string FAQ_OPTION_CONTROLLER_URL	= GetServerUrl() + "faq/option_controller";
		public static readonly string INQUIRY_URL					= GetServerUrl() + "inquiry";
		public static readonly string TERMS_OTHER					= GetServerUrl() + "terms/other";
		public static readonly string RECORD_URL					= GetServerUrl() + "record";
		public static readonly string WEBVIEW_DEBUG				= GetServerUrl() + "debug/webview";

		/// <summary>Web API クライアントの接続先を設定する</summary>
		public static void Initialize()
		{
			WebApiClientConfig.Url = GetServerUrl();
		}

		/// <summary>接続先サーバー（デバッグ表示用）</summary>
		public static string GetServerName()
		{
			return GetServerUrl();
		}

		private static string GetServerUrl()
		{
			string url = Environment.GetEnvironmentVariable( SERVER_URL_ENV );
			if( string.IsNullOrEmpty( url ) ) {
				url = DEFAULT_SERVER_URL;
			}
			// TrimEnd removes every trailing slash and one is appended, so a value ending in no
			// slash or in two slashes ends in exactly one, and the page paths above join without a
			// doubled slash.
			return url.TrimEnd( '/' ) + "/";
		}
	}

	/// <summary>Applilink の広告枠</summary>
	public static class APPLILINK
	{
		/// <summary>広告枠キー（表示位置の名前をそのままキーにする）</summary>
		public static readonly Dictionary<AD_LOCATION, string> RECOMMEND_ADS = new Dictionary<AD_LOCATION, string>();

		/// <summary>
		/// Runs before RECOMMEND_ADS is first used and adds one entry per AD_LOCATION value,
		/// VIDEO_ADS_0, VIDEO_ADS_10 and COUNT included, each keyed to its own member name.
		/// </summary>
		static APPLILINK()
		{
			foreach( AD_LOCATION location in Enum.GetValues( typeof( AD_LOCATION ) ) ) {
				RECOMMEND_ADS[ location ] = location.ToString();
			}
		}
	}

	/// <summary>AdMob の広告ユニット（その種類の広告がない表示位置は null）</summary>
	public static class AdMob
	{
		/// <summary>
		/// A placement absent from an array gets null from that array's getter, so a new
		/// AD_LOCATION member has no unit of a kind until it is listed here.
		/// </summary>
		private static readonly AD_LOCATION[] BANNER_LOCATIONS = {
			AD_LOCATION.AdBannerMin,
		};
		private static readonly AD_LOCATION[] INTERSTITIAL_LOCATIONS = {
			AD_LOCATION.AdInterstitialMin, AD_LOCATION.AdInterstitialDebug,
			AD_LOCATION.AdResultOut, AD_LOCATION.AdFriendsOut, AD_LOCATION.AdOnlineOut,
			AD_LOCATION.AdSingleToHome, AD_LOCATION.AdOnlineToHome, AD_LOCATION.AdShugyoToHome,
		};
		private static readonly AD_LOCATION[] VIDEO_LOCATIONS = {
			AD_LOCATION.AdVideoMin,
			AD_LOCATION.AdSingleStart, AD_LOCATION.AdSingleItem, AD_LOCATION.AdSingleHeart,
			AD_LOCATION.AdSingleResult, AD_LOCATION.AdSingleResultGolden,
			AD_LOCATION.AdOnlineStart, AD_LOCATION.AdOnlineItem, AD_LOCATION.AdFriendsStart,
			AD_LOCATION.AdLoginSlot, AD_LOCATION.AdShugyoContinue,
		};

		public static string GetBannerUnitID( AD_LOCATION location )
		{
			return GetUnitID( BANNER_LOCATIONS, location );
		}

		public static string GetInterstitialUnitID( AD_LOCATION location )
		{
			return GetUnitID( INTERSTITIAL_LOCATIONS, location );
		}

		public static string GetVideoUnitID( AD_LOCATION location )
		{
			return GetUnitID( VIDEO_LOCATIONS, location );
		}

		private static string GetUnitID( AD_LOCATION[] locations, AD_LOCATION location )
		{
			// A hit returns the member name as the unit ID: AdSingleStart gives "AdSingleStart"
			// from GetVideoUnitID but null from GetBannerUnitID.
			return ( Array.IndexOf( locations, location ) >= 0 ) ? location.ToString() : null;
		}
	}

	/// <summary>
	/// ユニットの種類
	/// GameUnit は UNKNOWN で構築し、派生クラスは NON / NONE / CORE を見て自分の種類に置き換えるので、この４つは同じ値
	/// BOMB, ITEM は通信（MoveObject.UnitType）にもそのまま書く
	/// </summary>
	public enum UNIT_TYPE
	{
		UNKNOWN = 0,
		NON = UNKNOWN,
		NONE = UNKNOWN,
		CORE = UNKNOWN,
		/// <summary>
		/// BOMB is 1 and ITEM is 2 because the four aliases all hold 0 and counting resumes after
		/// it; Garvetra.Absoc.UnitType repeats those two numbers, so reordering these members
		/// breaks the match.
		/// </summary>
		BOMB,
		ITEM,
		CHARACTER,
		PLAYER,
		ENEMY,
		BULLET,
		BLOCK,
		EXPLOSION,
		EVENT,
		GIMMICK,
		EFFECT,
		COLLISION,
		SOUND,
		AREA,
		GROUND,
		MAINBACKGROUND,
	}

	/// <summary>
	/// アイテムの種類（値はサーバーとの通信にも使う）
	/// 基礎能力アップは POWER + 0..2、ダウンは SLOW_DOWN + 0..2、はてなは 0..14 から選ぶ
	/// </summary>
	public enum ITEM_TYPE
	{
		NON = 0,
		NONE = NON,
		FIRE_UP = 1,
		BOM_UP,
		SPEED_UP,
		/// <summary>
		/// POWER aliases 1, so POWER + 0, 1 and 2 give FIRE_UP, BOM_UP and SPEED_UP.
		/// </summary>
		POWER = FIRE_UP,
		GLOBE = 4,
		KICK,
		PENETRATE,
		BOMB_PASS,
		BLOCK_PASS,
		TIME,
		BARRIER,
		SPEED_DOWN = 11,
		FIRE_DOWN,
		BOM_DOWN,
		/// <summary>
		/// SLOW_DOWN aliases 11, so SLOW_DOWN + 0, 1 and 2 give SPEED_DOWN, FIRE_DOWN and BOM_DOWN.
		/// </summary>
		SLOW_DOWN = SPEED_DOWN,
		/// <summary>
		/// SKUL is pinned at 14, right after BOM_DOWN at 13, so the values 0 to 14 run from NON to
		/// SKUL, and HATENA starts at 15.
		/// </summary>
		SKUL = 14,
		HATENA,
		COIN,
		COIN_BIG,
		CROWN,
		CROWN_WARP,
		CROWN_SPEED,
		STAR,
		KEY,
		KEY_SKUL,
		DOOR,
		BOX,
		BOX_GOLD,
		CONTINUE,
		RANDOM_BASE_UP,
		RANDOM_BASE_DOWN,
		RANDOM_COIN,
	}

	/// <summary>向き（Player の移動方向リストの並び）</summary>
	public enum DIR_TYPE
	{
		NON = 0,
		/// <summary>
		/// GAME_BASE_PARAM.DIR_LIST holds these four in the same order from index 0, so the
		/// matching index is the value minus one: LEFT (1) is index 0 and DOWN (4) is index 3.
		/// </summary>
		LEFT,
		RIGHT,
		UP,
		DOWN,
	}

	/// <summary>移動方向（Player.Control の MOVE に渡す値。DIR_TYPE と同じ）</summary>
	public enum DIRECTION
	{
		/// <summary>
		/// DIRECTION has no member for 0, so default(DIRECTION) has no name.
		/// </summary>
		LEFT	= (int)DIR_TYPE.LEFT,
		RIGHT	= (int)DIR_TYPE.RIGHT,
		UP		= (int)DIR_TYPE.UP,
		DOWN	= (int)DIR_TYPE.DOWN,
	}

	/// <summary>敵の種類（並びは Enemy のプレハブ名リストと同じ。名前は撃破数の集計キー）</summary>
	public enum ENEMY_TYPE
	{
		BAROM = 0,
		PASS,
		DARU,
		DOGUN,
		HANDY,
		MATANGO,
		GASIN,
		SHOBERUN,
		SPARKY,
		BAKUDA,
		BAKUDA_RED,
		KURURIN,
		SENSHAN,
		SENSHAN2,
		DORIMOGURA,
		KONDORIA,
		BOBO,
		NEZURA,
		METAL_X,
		DOGUN2,
		SUPER_SPARKY,
		BONUS,
		/// <summary>
		/// UNKNOWN comes last here, unlike in the other enums, so default(ENEMY_TYPE) is BAROM.
		/// </summary>
		UNKNOWN,
	}

	public enum BOMB_TYPE
	{
		UNKNOWN = 0,
		NORMAL,
		PENETRATE,
	}

	public enum BULLET_TYPE
	{
		UNKNOWN = 0,
		FIRE,
		ENERGY,
		BUBBLE,
	}

	/// <summary>クリア条件（値はステージのルール番号 ComBattleStageDetailData.RULE_*。通信対戦ではサーバーのルール値をそのまま使う）</summary>
	public enum RULE_TYPE
	{
		NORMAL	= 1,
		STAR	= 2,
		CROWN	= 3,
		ESCAPE	= 4,
		/// <summary>
		/// Value 5 has no member here and appears as STAGE_RULE.STAGE_RULE_TRAINING; 6 has no
		/// member anywhere in this file.
		/// </summary>
		BONUS	= 7,
	}

	/// <summary>バトルの終了状態（サーバーへ送る）</summary>
	public enum END_STATUS
	{
		NON = 0,
		CLEAR,
		GAME_OVER,
		RETIRE,
	}

	/// <summary>アバターのスキル（サーバーのスキル番号。0 はスキルなし）</summary>
	public enum SKIL_TYPE
	{
		/// <summary>
		/// No member holds 0, so default(SKIL_TYPE) is the unnamed no-skill value.
		/// </summary>
		COIN_UP = 1,
		RANKING_UP,
		BARRIER_TIME_UP,
		SKUL_TIME_DOWN,
	}

	public enum PLAYER_TYPE
	{
		NORMAL = 0,
		DOT,
		SKIRT,
	}

	/// <summary>プレイヤーカラー（NON 以外は色番号）</summary>
	public enum PLAYER_COLOR
	{
		/// <summary>
		/// Only NON is named, so any actual color number is an int cast to this type.
		/// </summary>
		NON = -1,
	}

	public enum RADAR_COLOR
	{
		RED = 0,
		BLUE,
		GREEN,
		YELLOW,
		PERPLE,
	}

	public enum EQUIP_TYPE_SKUL
	{
		NON = 0,
		REVERSE,
	}

	public enum GAME_MOVE_INPUT_TYPE
	{
		FOLLOW = 0,
	}

	/// <summary>
	/// 広告の表示位置（名前はサーバーの広告設定のキー）
	/// VIDEO_ADS_0 から VIDEO_ADS_10 までは動画広告の表示率をセーブデータに持つ範囲
	/// </summary>
	public enum AD_LOCATION
	{
		AdPopup = 0,
		AdBannerMin,
		AdInterstitialMin,
		AdInterstitialDebug,
		AdResultOut,
		AdFriendsOut,
		AdOnlineOut,
		AdSingleToHome,
		AdOnlineToHome,
		AdShugyoToHome,
		AdLoginSlot,
		AdShugyoContinue,
		/// <summary>
		/// Counting from AdPopup at 0, VIDEO_ADS_0 is 12 and VIDEO_ADS_10 is 22; inserting a member
		/// above either one shifts these numbers and what the saved range covers.
		/// </summary>
		VIDEO_ADS_0,
		AdVideoMin,
		AdSingleStart,
		AdSingleItem,
		AdSingleHeart,
		AdSingleResult,
		AdSingleResultGolden,
		AdOnlineStart,
		AdOnlineItem,
		AdFriendsStart,
		VIDEO_ADS_10,
		/// <summary>
		/// COUNT is 23, the number of members before it.
		/// </summary>
		COUNT,
	}

	public static class GIFT
	{
		/// <summary>ギフト・報酬のアイテム番号（サーバーのアイテム番号）</summary>
		public enum ItemID
		{
			NON = 0,
			NONE = NON,
			NULL = NON,
			DIA_FREE = 1,
			DIA_COMP,
			/// <summary>
			/// DUMMY3 and DUMMY4 hold 3 and 4, so COIN stays at 5 and the later IDs keep their
			/// server numbers.
			/// </summary>
			DUMMY3,
			DUMMY4,
			COIN,
			HEART,
			GLASSED,
			BARRIER,
			SPECIAL_SLOT_TICKET,
			FIRE_RADAR,
			ONLINE_BATTLE_TICKET,
			FRIEND_BUTTLE_TICKET,
			RANDOM_BUTTLE_TICKET,
			AVATAR,
			OLIFANT,
			RARE_MEDAL,
			RANDOM_SHOT_ITEM,
		}
	}

	/// <summary>ステージのルール（ComBattleStageDetailData.rule）</summary>
	public enum STAGE_RULE
	{
		STAGE_RULE_TRAINING = 5,	// チュートリアルバトル（ComBattleStageDetailData.RULE_TUTORIAL）
	}

	/// <summary>ステージのクリア回数（ComBattleStageDetailData.UserData.clear）</summary>
	public enum COMBAT_CLEAR
	{
		FIRST = 1,
	}

	/// <summary>シーン番号</summary>
	public static class SCENE
	{
		public const int STAGE_RUNNING_001	= 10000;	// 修行（練習バトル）のステージ
	}

	/// <summary>キャンペーンの種類（CampaignData.kind）</summary>
	public enum CampaignID
	{
		RAKU_FLIP_REVIEW = 908,		// レビュー依頼
	}

	public enum EVENT_NO_CAMPAIGN_RANGE
	{
		QUESTIONNARE = 903,			// アンケート（CampaignData.KIND_ENQUETE）
	}
}
