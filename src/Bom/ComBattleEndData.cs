/*
 * Holds the server's reply when a computer battle ends: error code, play and best times, grade,
 * and the coins earned with a nested CoinDetails breakdown. It also carries an online unlock flag,
 * an avatar state with avatar snapshots from before and after the battle, and a movie path. Import
 * reads the flat keys and then builds the nested objects. Clear resets the numbers and flags and
 * sets the nested objects back to null.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Com battle end data.
		/// </summary>
		[System.Serializable]
		public class ComBattleEndData : ServerDataBase
		{
				/// <summary>
				/// アバター状態フラグ
				/// </summary>
				public const int AVATAR_GET = 1;
				/// <summary>
				/// AVATAR_GET, AVATAR_LEVELUP and AVATAR_RUNAWAY are the values compared with
				/// avatarState; 0 means none of them applies.
				/// </summary>
				public const int AVATAR_LEVELUP = 2;
				public const int AVATAR_RUNAWAY = 3;

				//バトルエンド結果
				public int errorCode = 0;

				/// <summary>
				/// ミッションステージ開始からの経過時間(秒).
				/// </summary>
				public int playTime = 0;
        
				/// <summary>
				/// （記録更新時の）ベストタイム(秒).
				/// </summary>
				public int bestTime;

				/// <summary>
				/// 記録更新の有無. boolで取れる気がしなかったので、カラムだけ作っとく。
				/// </summary>
				public bool isBestTime;

				/// <summary>
				/// 評価.
				/// </summary>
				public int grade;
        
				/// <summary>
				/// ゲットした報酬コイン数.
				/// </summary>
				public int coin = 0;
				
				/// <summary>
				/// 記録更新の報酬を入れる前の所持ボムコイン数.
				/// </summary>
				public int coinBefore = 0;
				
				/// <summary>
				/// バトルでのコイン獲得明細データ.
				/// </summary> 
				public CoinDetails coinDetails = null;
				
				/// <summary>
				///  オンライン解放フラグ
				/// </summary>
				public bool onlineUnlock = false;

				/// <summary>
				/// アバター状態.
				///  1:獲得した
				///  2:レベルアップした
				///  3:敵銀は逃げた
				///  0:該当無し
				/// </summary>
				public int avatarState = 0;

				/// <summary>
				/// アバター入手・レベルアップ前のアバターデータ.
				/// </summary>
				public AvatarData avatarBefore = null;

				/// <summary>
				/// アバター入手・レベルアップ後のアバターデータ.
				/// 変わらない場合も同じデータが入る。
				/// </summary>
				public AvatarData avatarAfter = null;

				/// <summary>
				/// 動画パス.
				/// </summary>
				public string movieUrl = string.Empty;

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportInt (dict, "error_cd", ref errorCode);
						TryImportInt (dict, "play_time", ref playTime);
						// bestTime and isBestTime have no initializer, so they start at 0 and
						// false, the same values clear restores.
						TryImportInt (dict, "best_time", ref bestTime);
						TryImportBool (dict, "is_best_time", ref isBestTime);
						TryImportInt (dict, "grade", ref grade);
						TryImportInt (dict, "coin", ref coin);
						TryImportInt (dict, "coin_before", ref coinBefore);
						// coinDetails is null until an import supplies "coin_details" and again
						// after clear, so callers must check it before reading the breakdown.
						TryImportObject<CoinDetails> (dict, "coin_details", ref coinDetails);
						TryImportBool (dict, "online_unlock", ref onlineUnlock);
						TryImportInt (dict, "avatar_state", ref avatarState);
						TryImportObject<AvatarData> (dict, "avatar_before", ref avatarBefore);
						// avatarBefore and avatarAfter are separate nested objects; both are null
						// until imported.
						TryImportObject<AvatarData> (dict, "avatar_after", ref avatarAfter);
						TryImportString (dict, "movie_url", ref movieUrl);
            
						base.ExecuteImportDictionary (dict);
				}
        
				protected override void ExecuteClear ()
				{
						errorCode = 0;
						playTime = 0;
						bestTime = 0;
						isBestTime = false;
						grade = 0;
						coin = 0;
						coinBefore = 0;
						coinDetails = null;
						onlineUnlock = false;
						avatarState = 0;
						avatarBefore = null;
						avatarAfter = null;
						movieUrl = string.Empty;

						base.ExecuteClear ();
				}

				/// 結果画面用でバトル結果のボムコイン取得額明細.
				[System.Serializable]
				public class CoinDetails : ServerDataBase
				{
						/// <summary>
						/// スロット獲得.
						/// </summary>
						public int slot = 0;
            
						/// <summary>
						/// アイテムコイン獲得.
						/// </summary>
						public int item = 0;

						/// <summary>
						/// タイムボーナス獲得　
						/// 22日までのはゲットしてない.
						/// </summary>
						public int timeBonus = 0;

						/// <summary>
						/// アバター特殊能力によるボーナス.
						/// 22日までのはゲットしてない.
						/// </summary>
						public int avatarBonus = 0;

						/// <summary>
						/// These are the breakdown parts of the battle's coin reward, each imported
						/// as an int and reset to 0 on clear.
						/// </summary>
						protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
						{
								TryImportInt (dict, "slot", ref slot);
								TryImportInt (dict, "item", ref item);
								TryImportInt (dict, "time_bonus", ref timeBonus);
								TryImportInt (dict, "avatar_bonus", ref avatarBonus);
						
								base.ExecuteImportDictionary (dict);
						}
            
						protected override void ExecuteClear ()
						{
								slot = 0;
								item = 0;
								timeBonus = 0;
								avatarBonus = 0;
						
								base.ExecuteClear ();
						}
				}
		}
}
