/*
 * Supplies fixed game-rule numbers and sprites of the equipped avatar as static members of the
 * partial BomUIComponent. The rule getters return literals, and GetBomCharaGetTutorialStageId
 * reuses GetCutinLow, so those two stages move together. Each avatar getter looks up the current
 * AvatarAssetData through GetCurrentAvatarAssetData and returns one sprite field from it, or null
 * when no asset data is found, so every caller has to accept a null sprite.
 */
using UnityEngine;

namespace Bom
{
	// BomUIComponent の残り: ゲームの決まった値と、装備中アバターの画像
	public partial class BomUIComponent
	{
		// アバターカットイン(ボンバー出現)が始まるステージ -------------------------------------------------------

		public static int GetCutinLow()
		{
			// Also drives GetBomCharaGetTutorialStageId, so changing 11 here moves that tutorial
			// stage too.
			return 11;
		}

		// ステージ選択のチュートリアルを出すステージ -------------------------------------------------------------

		public static int GetSingleTutorialStageId()
		{
			return 1;
		}

		public static int GetNextBattleTutorialStageId()
		{
			return 2;
		}

		public static int GetBomCharaGetTutorialStageId()
		{
			return GetCutinLow();
		}

		// クリアでおめでとう演出を出すステージ -------------------------------------------------------------------

		public static int GetStageNumForCongrats()
		{
			return 100;
		}

		public static int GetStageNumForCongratsNext()
		{
			return 200;
		}

		// 通信対戦でアイテムを消すまでの待ちフレーム -------------------------------------------------------------

		public static int GetLostWaitFrame()
		{
			// A wait of one frame; as a frame count, its real duration depends on the frame rate.
			return 1;
		}

		// ダミー対戦を続けて遊べる回数 ---------------------------------------------------------------------------

		public static int GetDummyContinueMax()
		{
			return 3;
		}

		// おまけダイヤがこの数以上なら「おトク」を出す -----------------------------------------------------------

		public static int GetDiamondNumForOtoku()
		{
			return 10;
		}

		// フレンド対戦の参加者だけで満員になったら抜ける ---------------------------------------------------------

		public static bool UseChildFull()
		{
			// Always true, so the leave-when-full behaviour cannot be switched off at run time
			// through this getter.
			return true;
		}

		// 装備中アバターの画像 -----------------------------------------------------------------------------------

		public static Sprite GetCurrentAvatarImage()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			// Null asset data gives a null sprite rather than a default image, and every getter
			// below repeats the same check.
			return ( ad != null ) ? ad.avatarImage : null;
		}

		public static Sprite GetCurrentAvatarImageLarge()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.largeAvatarImage : null;
		}

		public static Sprite GetCurrentAvatarImageWin()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarWinImage : null;
		}

		public static Sprite GetCurrentAvatarImageLose()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarLoseImage : null;
		}

		public static Sprite GetCurrentAvatarImageRankUp1()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarRankUp1Image : null;
		}

		public static Sprite GetCurrentAvatarImageRankDown1()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarRankDown1Image : null;
		}

		public static Sprite GetCurrentAvatarImageRankUp2()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarRankUp2Image : null;
		}

		public static Sprite GetCurrentAvatarImageRankDown2()
		{
			AvatarAssetData ad = GetCurrentAvatarAssetData();
			return ( ad != null ) ? ad.avatarRankDown2Image : null;
		}
	}
}
