/*
 * Draws the online battle result rows. OnUpdateSceneUI finds the local player's index by matching
 * the authenticated player id against m_users. It then fills one row per slot in m_player: empty
 * slots get a black background, and filled ones get a rank image, avatar, title icon, name and
 * rank name.
 */
namespace Bom
{
    /**
     * 対戦結果シーケンス(リザルトUIの表示)
     */
    public partial class NetBattleResultSequence
    {
        /**
         * 対戦結果の種類(サーバーの result_type)
         */
        enum ONLINE_BATTLE_RESULT_TYPE
        {
            /// 投了結果
            CONCEDE_RESULT = 1,
            /// アウトゲーム結果
            OUTGAME_RESULT,
            /// 引き分け結果
            DRAW_RESULT,
            /// 凍結結果
            FREEZE_RESULT,
        }

        /**
         * リザルトUIを更新
         */
        public override void OnUpdateSceneUI()
        {
            base.OnUpdateSceneUI();

            m_uiController.EnableBg();
            m_uiController.EnableUserStatus();

            m_resultUI.UpdateUI();

            // 動画の共有はなし
            m_buttonShareVideos.SetVisibility(false);

            // 自分のプレイヤー番号
            long myPlayerId = BomGameEngine.GetCommonWork().ServerData.userAuthData.GetPlayerIdLong();
            // Stays −1 when there is no user list or the local player isn't in it, so no row is
            // marked as self.
            int myPlayerIndex = -1;
            if (null != m_users)
            {
                OnlineBattleUser me = m_users.Find(u => u.playerId == myPlayerId);
                if (null != me)
                {
                    myPlayerIndex = me.playerIndex;
                }
            }
            bool useOnlineName = BomGameEngine.GetCommonWork().SaveData.useOnlineName;

            // 順位順のプレイヤー
            for (int i = 0; i < m_player.Count; i++)
            {
                // Rows past the end of m_users are shown empty.
                bool isIn = (null != m_users && i < m_users.Count);
                m_playerIn[i].SetVisibility(isIn);
                if (!isIn)
                {
                    m_playerBgBlack[i].SetVisibility(true);
                    m_playerBgRed[i].SetVisibility(false);
                    m_playerBgBlue[i].SetVisibility(false);
                    continue;
                }

                OnlineBattleUser user = m_users[i];
                bool isWinner = (user.battleRank == 1);
                bool isMe = (user.playerIndex == myPlayerIndex);

                // 背景 (優勝は赤、自分は青)
                m_playerBgRed[i].SetVisibility(isWinner);
                // The winner takes precedence, so a winning self row is red, not blue. Exactly one
                // background is visible per row.
                m_playerBgBlue[i].SetVisibility(!isWinner && isMe);
                m_playerBgBlack[i].SetVisibility(!isWinner && !isMe);

                // 順位
                if (null != m_numberAssetData && user.battleRank < m_numberAssetData.characters.Length)
                {
                    m_imageNRanks[i].SetImage(m_numberAssetData.characters[user.battleRank]);
                }

                // キャラクター
                AvatarAssetData avatarAsset = user.GetAvatarAssetData();
                if (null != avatarAsset)
                {
                    // The winner shows the win image and everyone else the small avatar.
                    m_imagePlayers[i].SetImage(isWinner ? avatarAsset.avatarWinImage : avatarAsset.smallAvatarImage);
                }

                // 認定称号
                BomUIComponent winner = m_imageWinners[i] as BomUIComponent;
                if (null != winner)
                {
                    winner.SetPlayerIconImage(user.iconId);
                }

                // 名前 (対戦中と同じく、設定があれば自分以外は隠す)
                string name = user.name;
                if (useOnlineName)
                {
                    name = GetUtility.GetHidedOnlineName(name, user.playerIndex, myPlayerIndex);
                }
                m_textPlayerNames[i].SetText(name);
                m_textPlayerLevels[i].SetText(GetUtility.GetRankName(user.rankType, user.rankVar));
            }
        }
    }
}
