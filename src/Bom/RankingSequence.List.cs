/*
 * Draws a single ranking row: rank, name, rank title, BP digits, avatar image and highlight
 * colour. The player's own row is tinted and the top three ranks are marked.
 */
using System.Collections.Generic;

namespace Bom
{
	public partial class RankingSequence
	{
		//================================================================================
		// リストの行
		//================================================================================

		// 行にランキングデータを表示する (null なら省略枠)
		private void SetRankingListData(List<RankingItem> rankingList, int index, RankingData rankingData) {
			// An out-of-range index is ignored silently, so callers may pass positions beyond the
			// rows that exist.
			if (index < 0 || index >= rankingList.Count) {
				return;
			}
			RankingItem rankingItem = rankingList[index];

			if (rankingData == null) {
				rankingItem.ResetContent();
				rankingItem.textRank.SetText(string.Empty);
				rankingItem.itemImage.color = BomType.DATA.COLOR_DEFAULT;
				rankingItem.abridgement.SetVisibility(true);
				return;
			}

			// The row belongs to the player when its playerId equals m_playerId; that row gets
			// COLOR_ME and every other row gets COLOR_DEFAULT.
			bool isPlayer = (rankingData.playerId == m_playerId);

			rankingItem.textRank.SetText(rankingData.rank.ToString());
			rankingItem.textPlayerName.SetText(rankingData.name);
			rankingItem.textPlayerLevel.SetText(GetUtility.GetRankName(rankingData.userRankType, rankingData.userRankVar));
			rankingItem.imageChars.SetNumberImageText(rankingData.bp.ToString());
			rankingItem.itemImage.color = isPlayer ? BomType.DATA.COLOR_ME : BomType.DATA.COLOR_DEFAULT;

			AvatarAssetData avatarAsset = AvatarAssetData.GetAsset(rankingData.avatarAssetId);
			rankingItem.playerImage.enabled = (avatarAsset != null);
			if (avatarAsset != null) {
				rankingItem.imagePlayer.SetImage(avatarAsset.smallAvatarImage);
			}

			// 上位入賞
			rankingItem.prizeWinnerImage.enabled = (rankingData.rank >= 1 && rankingData.rank <= 3);
			rankingItem.bpImage.enabled = true;
		}
	}
}
