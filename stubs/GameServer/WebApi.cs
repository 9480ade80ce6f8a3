// The stand-in for the game's server: the web API's envelope and commands.
// A request is {"command_name", "ssid", "request_guid", "params"} (Garvetra.Wt.WebApi, unencrypted JSON);
// a reply is what WebApiCommandResult and BomWebApi read: resultCode, errorCode, errorMessage, commandName,
// currentServerTime, asset_bundles_ver, ga, and result (imported whole into ServerData) with command_result
// (the typed reply of BomWebApi.Request<T>). Each reply is computed from the request and the players' state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	// Garvetra.Wt.WebApiResultCodes: the numbers the client reads from resultCode
	public enum ResultCode
	{
		OK = 0,
		USER_ERROR = 1,			// 呼び出し元のコールバックにエラーが渡る
		UNAUTHORIZED = 2,		// セッション切れ: クライアントは account.SignIn をしてやり直す
		FATAL_ERROR = 5,		// 続行できない
	}

	public partial class WebApi
	{
		// The asset bundles are the plain assets under src/Assets: the stand-in engine's WWW.LoadFromCacheOrDownload
		// answers any bundle URL at once with that folder, so nothing is downloaded and nothing takes space.
		private const string ASSET_BUNDLES_VER = "1";
		private const long ASSET_BUNDLES_SIZE = 0;
		private const int TERMS_VERSION = 1;	// aggver: 初回は利用規約の同意画面を通る

		// ServerParams: prices, costs and the stages that unlock each mode (stand-in values)
		private static readonly Dictionary<string, object> SERVER_PARAMS = new Dictionary<string, object> {
			{ "heart_diamond", 5 }, { "continue_diamond", 5 },
			{ "on_coin", 100 }, { "fr_coin", 100 }, { "ft_coin", 300 },
			{ "on_ticket", 1 }, { "fr_ticket", 1 }, { "ft_ticket", 3 },
			{ "bonus_stage_max", 1 }, { "bonus_stage_star", 3 }, { "fortune_coin", 100 },
			{ "ad_popup_flag", 0 }, { "ad_alwaze_when_noexist", 0 }, { "on_ostage2_rank", 10 },
			{ "com_ad_uls", 3 }, { "com_friend_uls", 10 }, { "com_online_uls", 20 }, { "com_slot_uls", 5 },
			{ "com_glasses_uls", 15 }, { "com_barrier_uls", 25 }, { "com_fire_radar_uls", 30 },
			{ "com_kick_uls", 40 }, { "com_glove_uls", 50 }, { "com_wall_through_uls", 60 },
			{ "com_bomb_through_uls", 70 }, { "com_skul_uls", 80 },
			{ "on_kick_ull", 2 }, { "on_glove_ull", 3 }, { "on_wall_through_ull", 4 },
			{ "on_bomb_through_ull", 5 }, { "on_skul_ull", 6 }, { "on_fire_radar_ull", 7 },
			{ "url_scheme_enable", true }, { "item_limit", new Dictionary<string, object>() },
		};

		private const string PASSWORD_CHARS = "abcdefghjkmnpqrstuvwxyz23456789";
		private const int PASSWORD_LENGTH = 6;

		private readonly string m_url;
		private readonly Random m_random = new Random();
		private static readonly JsonSerializerOptions STATE_OPTIONS = new JsonSerializerOptions { IncludeFields = true };

		private readonly Dictionary<string, Player> m_players = new Dictionary<string, Player>();	// player_id ごと
		private readonly Dictionary<string, Player> m_sessions = new Dictionary<string, Player>();	// ssid ごと
		private readonly List<News> m_news = new List<News>();
		private readonly Dictionary<string, Func<Dictionary<string, string>, Dictionary<string, object>>> m_commands;
		private readonly Dictionary<string, Func<Player, Dictionary<string, string>, Dictionary<string, object>>> m_sessionCommands;
		private readonly Dictionary<string, string> m_pages = new Dictionary<string, string>();	// GET で返すページ(パスごと)

		public WebApi(string url)
		{
			m_url = url;
			m_news.Add(new News {
				id = "1", kind = News.INFORMATION, startTime = Now(), endTime = Now() + 10L * 365 * 24 * 60 * 60,
				subject = "お知らせ", body = "このサーバーはゲームサーバーのスタンドインです。",
			});
			m_commands = new Dictionary<string, Func<Dictionary<string, string>, Dictionary<string, object>>> {
				{ "system.GetSystemInfo", GetSystemInfo },
				{ "account.Regist", Regist },
				{ "account.SignIn", SignIn },
				{ "account.Transit", Transit },
			};
			m_sessionCommands = new Dictionary<string, Func<Player, Dictionary<string, string>, Dictionary<string, object>>> {
				{ "home.GetData", GetData },
				{ "home.GetNewsList", GetNewsList },
				{ "account.RegistDeviceToken", RegistDeviceToken },
			};
			// each area's commands, in its own file (WebApi.<Area>.cs)
			AddSettingsCommands();
			AddHomeCommands();
			AddShopCommands();
			AddStageCommands();
			AddBattleCommands();
			AddFriendCommands();
			AddDebugCommands();
			AddPracticeCommands();
		}

		partial void AddSettingsCommands();
		partial void AddHomeCommands();
		partial void AddShopCommands();
		partial void AddStageCommands();
		partial void AddBattleCommands();
		partial void AddFriendCommands();
		partial void AddDebugCommands();
		partial void AddPracticeCommands();

		/// <summary>The players kept in a file between runs: read at start, written after each request</summary>
		public void Load(string path)
		{
			if (!File.Exists(path)) { return; }
			foreach (Player player in JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(path), STATE_OPTIONS))
			{
				m_players[player.playerId] = player;
			}
		}

		public void Save(string path)
		{
			File.WriteAllText(path, JsonSerializer.Serialize(m_players.Values, STATE_OPTIONS));
		}

		/// <summary>Answers one request body with the reply's JSON</summary>
		public string Execute(string requestJson)
		{
			string command = string.Empty;
			Dictionary<string, object> reply;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(requestJson))
				{
					JsonElement request = document.RootElement;
					command = Text(request, "command_name");
					reply = Run(command, Text(request, "ssid"), Params(request));
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException)
			{
				reply = Error(ResultCode.FATAL_ERROR, "BAD_REQUEST", "リクエストを読めませんでした。", e.Message);
			}
			reply["commandName"] = command;
			reply["currentServerTime"] = Now();
			Console.WriteLine("GameServer: " + command + " -> " + reply["resultCode"]);
			return JsonSerializer.Serialize(reply);
		}

		private Dictionary<string, object> Run(string command, string ssid, Dictionary<string, string> p)
		{
			Func<Dictionary<string, string>, Dictionary<string, object>> run;
			if (m_commands.TryGetValue(command, out run))
			{
				return run(p);
			}
			Func<Player, Dictionary<string, string>, Dictionary<string, object>> runWithSession;
			if (!m_sessionCommands.TryGetValue(command, out runWithSession))
			{
				return Error(ResultCode.FATAL_ERROR, "UNKNOWN_COMMAND", "このコマンドはありません。", command);
			}
			Player player;
			if (ssid == null || !m_sessions.TryGetValue(ssid, out player))
			{
				return Error(ResultCode.UNAUTHORIZED, "INVALID_SESSION", "セッションが切れました。", "ssid: " + ssid);
			}
			return runWithSession(player, p);
		}

		//---------------- system

		private Dictionary<string, object> GetSystemInfo(Dictionary<string, string> p)
		{
			string assetBundlesUrl = m_url + "assetbundles";
			return Ok(new Dictionary<string, object> {
				{ "server_system_data", TermsUrls(new Dictionary<string, object> {
					{ "aggver", TERMS_VERSION },
					{ "is_ar", false },
					{ "service_close_flag", 0 },
					{ "asset_bundles_url", assetBundlesUrl },
					{ "asset_bundles_ver", ASSET_BUNDLES_VER },
					{ "asset_bundles_size", ASSET_BUNDLES_SIZE },
				}) },
				{ "server_ad_data", new Dictionary<string, object> {
					{ "ad_asset_bundles_url", assetBundlesUrl },
					{ "ad_display_settings", AdDisplaySettings() },
				} },
			});
		}

		//---------------- account

		private Dictionary<string, object> Regist(Dictionary<string, string> p)
		{
			string playerId;
			do
			{
				playerId = m_random.Next(100000000, 1000000000).ToString();
			}
			while (m_players.ContainsKey(playerId));
			int platform;
			int.TryParse(Get(p, "platform"), out platform);

			Player player = new Player(playerId, NewId(), NewPassword(), platform, Now());
			m_players[playerId] = player;
			return Ok(new Dictionary<string, object> {
				{ "ssid", NewSession(player) },
				{ "user_auth_data", player.ExportAuth() },
			});
		}

		private Dictionary<string, object> SignIn(Dictionary<string, string> p)
		{
			string token = Get(p, "token");
			foreach (Player player in m_players.Values)
			{
				if (token != null && player.token == token)
				{
					return Ok(new Dictionary<string, object> {
						{ "ssid", NewSession(player) },
						{ "user_auth_data", player.ExportAuth() },
					});
				}
			}
			return Error(ResultCode.UNAUTHORIZED, "INVALID_TOKEN", "ログインできませんでした。", "token: " + token);
		}

		// 引き継ぎ: 3 桁ずつ "-" で区切ったプレイヤー ID と、パスワードの SHA1(大文字の16進)
		private Dictionary<string, object> Transit(Dictionary<string, string> p)
		{
			string playerId = (Get(p, "player_id") ?? string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
			string hash = Get(p, "password") ?? string.Empty;
			Player player;
			if (!m_players.TryGetValue(playerId, out player)
			 || !string.Equals(Sha1(player.password), hash, StringComparison.OrdinalIgnoreCase))
			{
				return Error(ResultCode.USER_ERROR, "TRANSIT_FAILED", "プレイヤーIDまたはパスワードが違います。", "player_id: " + playerId);
			}
			int.TryParse(Get(p, "platform"), out player.platform);
			// 引き継ぎ元の端末のトークンは使えなくなる
			player.token = NewId();
			Dictionary<string, object> auth = player.ExportAuth();
			auth["ssid"] = NewSession(player);
			return Ok(new Dictionary<string, object> { { "user_auth_data", auth } });
		}

		private Dictionary<string, object> RegistDeviceToken(Player player, Dictionary<string, string> p)
		{
			player.deviceToken = Get(p, "device_token") ?? string.Empty;
			return Ok(new Dictionary<string, object>());
		}

		//---------------- home

		// data_type "1" はホーム画面の更新に使う分だけ
		private Dictionary<string, object> GetData(Player player, Dictionary<string, string> p)
		{
			long rankingExpire = RankingExpire();
			Dictionary<string, object> result = new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(rankingExpire) },
				{ "home_data", HomeData(player, rankingExpire) },
				{ "campaign_data", Campaigns() },
				{ "play_mode_data", new Dictionary<string, object> {
					{ "online_battle", new Dictionary<string, object> { { "enabled", 1 } } },
					{ "friend_battle", new Dictionary<string, object> { { "enabled", 1 } } },
				} },
			};
			if (Get(p, "data_type") != "1")
			{
				result["user_avatar_data"] = player.ExportAvatars();
				result["user_limit_item_list"] = new List<object>();
				result["server_params"] = SERVER_PARAMS;
				result["shop_item_list"] = ShopItemList();
				result["gift_list_data"] = player.ExportGifts();
			}
			return Ok(result);
		}

		// 掲載中のお知らせ. 返した後は既読になる
		private Dictionary<string, object> GetNewsList(Player player, Dictionary<string, string> p)
		{
			List<object> list = new List<object>();
			foreach (News news in ShownNews())
			{
				list.Add(news.Export(player.readNews.Contains(news.id)));
				player.readNews.Add(news.id);
			}
			return Ok(new Dictionary<string, object> {
				{ "home_data", HomeData(player, RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "news_list", list } } },
			});
		}

		private Dictionary<string, object> HomeData(Player player, long rankingExpire)
		{
			int unread = 0;
			foreach (News news in ShownNews())
			{
				if (!player.readNews.Contains(news.id))
				{
					unread++;
				}
			}
			int achievements = 0;
			UpdateAchievements(player);
			foreach (Achievement achievement in player.achievements.Values)
			{
				if (achievement.rank > achievement.receivedRank)
				{
					achievements++;
				}
			}
			return new Dictionary<string, object> {
				{ "badge_info", new Dictionary<string, object> {
					{ "notice", unread },
					{ "gift", player.gifts.Count },
					{ "achievement", achievements },
					{ "bomber_news", BomberNewsVersion() },
					{ "event", 1 },
					{ "ranking", 0 },
					{ "settings", 0 },
					{ "shop", 0 },
				} },
				{ "ranking_expire", rankingExpire },
			};
		}

		private List<News> ShownNews()
		{
			long now = Now();
			return m_news.FindAll(news => news.startTime <= now && now < news.endTime);
		}

		private string NewPassword()
		{
			char[] password = new char[PASSWORD_LENGTH];
			for (int i = 0; i < password.Length; i++)
			{
				password[i] = PASSWORD_CHARS[m_random.Next(PASSWORD_CHARS.Length)];
			}
			return new string(password);
		}

		/// <summary>The plain page at that path of the server (without the leading "/"), or null</summary>
		public string Page(string path)
		{
			string page;
			return m_pages.TryGetValue(path, out page) ? page : null;
		}

		//---------------- envelope

		private static Dictionary<string, object> Ok(Dictionary<string, object> result)
		{
			if (!result.ContainsKey("command_result"))
			{
				result["command_result"] = new Dictionary<string, object>();
			}
			return new Dictionary<string, object> {
				{ "resultCode", (int)ResultCode.OK },
				{ "asset_bundles_ver", ASSET_BUNDLES_VER },
				{ "ga", 1 },
				{ "result", result },
			};
		}

		private static Dictionary<string, object> Error(ResultCode code, string errorCode, string message, string debugMessage)
		{
			return new Dictionary<string, object> {
				{ "resultCode", (int)code },
				{ "errorCode", errorCode },
				{ "errorMessage", message },
				{ "debugMessage", debugMessage ?? string.Empty },
				{ "result", new Dictionary<string, object>() },
			};
		}

		// 新しいセッション. そのプレイヤーの前のセッションは切れる
		private string NewSession(Player player)
		{
			List<string> old = new List<string>();
			foreach (KeyValuePair<string, Player> session in m_sessions)
			{
				if (session.Value == player)
				{
					old.Add(session.Key);
				}
			}
			foreach (string ssid in old)
			{
				m_sessions.Remove(ssid);
			}
			string newSsid = NewId();
			m_sessions[newSsid] = player;
			return newSsid;
		}

		private static Dictionary<string, string> Params(JsonElement request)
		{
			Dictionary<string, string> p = new Dictionary<string, string>();
			JsonElement parameters;
			if (request.TryGetProperty("params", out parameters) && parameters.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty property in parameters.EnumerateObject())
				{
					p[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
				}
			}
			return p;
		}

		private static string Text(JsonElement request, string name)
		{
			JsonElement value;
			return request.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
		}

		private static string Get(Dictionary<string, string> p, string name)
		{
			string value;
			return p.TryGetValue(name, out value) ? value : null;
		}

		private static string Sha1(string text)
		{
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		// ランキングの集計は月ごと: 来月の初め(UTC)
		private static long RankingExpire()
		{
			DateTime now = DateTime.UtcNow;
			return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1).ToUnixTimeSeconds();
		}
	}

	public class News
	{
		public const int INFORMATION = 1;	// NewsData.INFORMATION

		public string id;
		public int kind;
		public string subject;
		public string body;
		public long startTime;
		public long endTime;

		public Dictionary<string, object> Export(bool read)
		{
			return new Dictionary<string, object> {
				{ "id", id },
				{ "kind", kind },
				{ "order_no", 0 },
				{ "subject", subject },
				{ "body", body },
				{ "start_time", startTime },
				{ "end_time", endTime },
				{ "modified", startTime },
				{ "read", read },
			};
		}
	}
}
