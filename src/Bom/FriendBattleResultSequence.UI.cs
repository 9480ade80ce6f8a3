/*
 * Refreshes the friend battle result screen. Each player slot is filled in rank order from
 * m_netBattleResults; slots beyond the result count show only a black background. A filled slot
 * gets its background colour, rank image, avatar, title icon, name, rank name and wins in this
 * room. After the slots, the local player's time, kills, earned coins and friend battle ticket
 * count are shown.
 */
namespace Bom
{
	/// <summary>
	/// フレンド戦の対戦結果のシーケンス(リザルトUIの表示).
	/// </summary>
	public partial class FriendBattleResultSequence
	{
		/// <summary>
		/// リザルトUIを更新します.
		/// </summary>
		public override void OnUpdateSceneUI()
		{
			base.OnUpdateSceneUI();

			m_uiController.EnableBg();
			m_uiController.EnableUserStatus();

			m_resultUI.UpdateUI();

			// 順位順のプレイヤー.
			for (int i = 0; i < m_player.Count; i++)
			{
				bool isIn = (i < m_netBattleResults.Count);
				m_playerIn[i].SetVisibility(isIn);
				m_objectWins[i].SetVisibility(isIn);
				if (!isIn)
				{
					m_playerBgBlack[i].SetVisibility(true);
					m_playerBgRed[i].SetVisibility(false);
					m_playerBgBlue[i].SetVisibility(false);
					continue;
				}

				Garvetra.Bom.Net.Battle.BattleResult result = m_netBattleResults[i];
				// The winner gets red even when the winner is the local player. Blue is only for
				// the local player when not first, and everyone else gets black.
				bool isWinner = (result.Rank == 1);
				bool isMe = (result.PlayerIndex == m_battleResult.myPlayerNo);

				// 背景 (優勝は赤、自分は青)
				m_playerBgRed[i].SetVisibility(isWinner);
				m_playerBgBlue[i].SetVisibility(!isWinner && isMe);
				m_playerBgBlack[i].SetVisibility(!isWinner && !isMe);

				// 順位.
				if (m_numberAssetData != null && result.Rank < m_numberAssetData.characters.Length)
				{
					m_imageNRanks[i].SetImage(m_numberAssetData.characters[result.Rank]);
				}

				// キャラクター.
				AvatarAssetData avatarAsset = AvatarAssetData.GetAsset(result.AvatarAssetID);
				if (avatarAsset != null)
				{
					// The winner gets the winning avatar image; other players get the small
					// avatar.
					m_imagePlayers[i].SetImage(isWinner ? avatarAsset.avatarWinImage : avatarAsset.smallAvatarImage);
				}

				// 認定称号.
				OnlineBattleUser user = GetOnlineBattleUser(result.PlayerIndex);
				BomUIComponent winner = m_imageWinners[i] as BomUIComponent;
				if (winner != null)
				{
					// When no online user matches the player index, icon id 0 is used.
					winner.SetPlayerIconImage((user != null) ? user.iconId : 0);
				}

				m_textPlayerNames[i].SetText(result.Name);
				m_textPlayerLevels[i].SetText(GetUtility.GetRankName(result.PlayerRankType, result.PlayerRankVar));

				// この部屋での勝ち数.
				m_imagePlayerWins[i].SetNumberImageText(result.FriendWins.ToString());
			}

			// 自分の結果.
			m_textTime.SetText(GetUtility.FormatMicroSecondsBySecAndMSec(m_netBattleResult.PlayTime, "."));
			m_textEnemy.SetText(m_netBattleResult.Kills.ToString());

			// 手に入れたコインと、持っているフレンド対戦チケット.
			m_imageCoin.SetVisibility(m_netBattleResult.Coin > 0);
			m_textCoin.SetVisibility(m_netBattleResult.Coin > 0);
			m_textCoin.SetText(m_netBattleResult.Coin.ToString());
			int ticketNum = BomUIComponent.GetFriendBattleTicketNum();
			m_imageTicket.SetVisibility(ticketNum > 0);
			m_textTicket.SetVisibility(ticketNum > 0);
			m_textTicket.SetText(ticketNum.ToString());
		}
	}
}
