// The stand-in for the game's server: the settings. The nickname, a reissued take-over password, the push
// notification's device token, and the plain pages the settings open: the web-view pages (help, inquiry, other terms),
// the official site that a share links to, and the terms whose text TermsSequence fetches (terms of use, licences,
// settlement act, diamonds), each a path on the server's own address, handed out by system.GetSystemInfo.
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		private const int NICKNAME_MAX = 10;	// 文字数

		// system.GetSystemInfo の URL のキー(server_system_data)と、そのページ
		private static readonly string[][] TERMS_PAGES = {
			new[] { "eula_url", "terms/eula", "利用規約\n\nこのゲームを遊ぶ前にお読みください。" },
			new[] { "licence_url", "terms/licence", "ライセンス\n\nこのゲームが使っているソフトウェアのライセンスです。" },
			new[] { "shikin_url", "terms/shikin", "資金決済法に基づく表示\n\nダイヤは前払式支払手段です。" },
			new[] { "diamond_url", "terms/diamond", "ダイヤ利用規約\n\nダイヤの購入と利用についての規約です。" },
			new[] { "store_url", "store", "ストア\n\nこのゲームのストアのページです。" },
			new[] { "official_url", "official", "公式サイト\n\nこのゲームの公式サイトです。" },
		};

		// WebView で開くページ(BomType.WEB_API)
		private static readonly string[][] WEB_VIEW_PAGES = {
			new[] { "faq", "<html><body><h1>ヘルプ</h1><p>よくある質問</p></body></html>" },
			new[] { "faq/option_controller", "<html><body><h1>コントローラーの操作</h1></body></html>" },
			new[] { "inquiry", "<html><body><h1>お問い合わせ</h1></body></html>" },
			new[] { "terms/other", "<html><body><h1>その他の規約</h1></body></html>" },
		};

		partial void AddSettingsCommands()
		{
			m_sessionCommands["RegistNickname"] = RegistNickname;
			m_sessionCommands["account.ResetPassword"] = ResetPassword;
			m_sessionCommands["account.UnregistDeviceToken"] = UnregistDeviceToken;
			foreach (string[] page in TERMS_PAGES)
			{
				m_pages[page[1]] = page[2];
			}
			foreach (string[] page in WEB_VIEW_PAGES)
			{
				m_pages[page[0]] = page[1];
			}
		}

		// server_system_data に足す規約の URL
		private Dictionary<string, object> TermsUrls(Dictionary<string, object> systemData)
		{
			foreach (string[] page in TERMS_PAGES)
			{
				systemData[page[0]] = m_url + page[1];
			}
			return systemData;
		}

		private Dictionary<string, object> RegistNickname(Player player, Dictionary<string, string> p)
		{
			string nickname = (Get(p, "nickname") ?? string.Empty).Trim();
			if (nickname.Length == 0 || nickname.Length > NICKNAME_MAX)
			{
				return Error(ResultCode.USER_ERROR, "INVALID_NICKNAME", "ニックネームは1〜" + NICKNAME_MAX + "文字で入力してください。", "nickname: " + nickname);
			}
			player.nickname = nickname;
			return Ok(new Dictionary<string, object> {
				{ "user_profile_data", player.ExportProfile(RankingExpire()) },
				{ "command_result", new Dictionary<string, object> { { "nickname", nickname } } },
			});
		}

		// 新しい引き継ぎパスワード. 前のパスワードでは引き継げなくなる
		private Dictionary<string, object> ResetPassword(Player player, Dictionary<string, string> p)
		{
			player.password = NewPassword();
			return Ok(new Dictionary<string, object> {
				{ "command_result", new Dictionary<string, object> { { "password", player.password } } },
			});
		}

		private Dictionary<string, object> UnregistDeviceToken(Player player, Dictionary<string, string> p)
		{
			player.deviceToken = string.Empty;
			return Ok(new Dictionary<string, object>());
		}
	}
}
