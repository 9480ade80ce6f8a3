/*
 * Holds one computer-battle stage from the server: its ids, rule, time limits and evaluation
 * times, heart cost, feature switches, difficulty, enemy settings and random seed. It also holds
 * the player's unlocked and new flags and a nested UserData with per-stage stats. GetStageName
 * builds a display name from a localized template and stageId, and IsRandomStage reads the seed.
 * Clear restores the same defaults as the initializers, including stageId 1, RULE_NORMAL and a
 * limitTime of 120.
 */
using System.Collections.Generic;

namespace Bom
{
		/// <summary>
		/// Com stage data.
		/// </summary>
		[System.Serializable]
		public class ComBattleStageDetailData : ServerDataBase
		{
				/// <summary>
				/// These rule codes are compared with the rule field, which defaults to RULE_NORMAL
				/// (1).
				/// </summary>
				public const int RULE_NORMAL = 1; //目的クリア☆なし通常
				public const int RULE_STAR = 2; //目的クリア☆あり
				public const int RULE_CROWN = 3; //王冠
				public const int RULE_ESCAPE = 4; //にげる
				public const int RULE_TUTORIAL = 5; //チュートリアルバトル
				public const int RULE_VSBOM = 6; //対ボム戦
				public const int RULE_BONUS = 7; //ボーナスステージ

				public enum Rule
				{
						/// <summary>
						/// TRAINING has the same value as RULE_TUTORIAL (5), so (int)Rule.TRAINING
						/// == RULE_TUTORIAL.
						/// </summary>
						TRAINING = RULE_TUTORIAL, //修行(チュートリアル)バトル
				}

				//難易度(difficulty の値. 0 が通常)
				public static class DIFFICULTY
				{
						/// <summary>
						/// The difficulty field holds 0 for normal and HARD (1) for hard.
						/// </summary>
						public const int HARD = 1;
				}

				//csv
				//-----------------------------------
				public int stageId = 1;
				public string stageName = string.Empty;
				public int sectionId = 0;
				public int sceneId = 0;
				public int rule = RULE_NORMAL;
				/// <summary>
				/// The default of 120 is also what ExecuteClear sets, so a missing "limit_time" key
				/// after a clear still leaves 120.
				/// </summary>
				public int limitTime = 120;
				public int evaluateTime3 = 0;
				public int evaluateTime2 = 0;
				public int evaluateTime1 = 0;
				public int heart = 0;
				public int slotEnable = 0;
				public int fireRadarEnable = 0;
				public int difficulty = 0;
				public int bomEnemyInt = 0;
				public int seed = 0;
				public int enemies = 0;
				//-----------------------------------
				public bool unlocked = false;
				public bool isNew = false;
				public UserData userData = null;

				public string GetStageName()
				{
					// The localized template receives stageId as its {0} argument; the imported
					// stageName field is not used here.
					string str = LORBERIA.UIController.GetLang("lang:stageName");
					return string.Format(str,stageId);
				}


				/// <summary>
				/// このステージがランダムステージであるかを返す.
				/// </summary>
				/// <returns>Whether the stage is random.</returns>
				public bool IsRandomStage()
				{
					// A non-zero seed marks a random stage, and 0 means a fixed layout.
					return this.seed != 0;
				}

				protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
				{
						TryImportInt (dict, "stage_id", ref stageId);						
						TryImportInt (dict, "section_id", ref sectionId);
						TryImportInt (dict, "scene_id", ref sceneId);
						TryImportInt (dict, "rule", ref rule);
						TryImportInt (dict, "limit_time", ref limitTime);
						TryImportInt (dict, "evaluate_time3", ref evaluateTime3);
						TryImportInt (dict, "evaluate_time2", ref evaluateTime2);
						TryImportInt (dict, "evaluate_time1", ref evaluateTime1);
						TryImportInt (dict, "heart", ref heart);
						TryImportInt (dict, "slot_enable", ref slotEnable);
						TryImportInt (dict, "fire_radar_enable", ref fireRadarEnable);
						TryImportInt (dict, "difficulty", ref difficulty);
						TryImportInt (dict, "bom_enemy_int", ref bomEnemyInt);
						TryImportInt (dict, "seed", ref seed);
						TryImportInt (dict, "enemies", ref enemies);
						TryImportString (dict, "stage_name", ref stageName);

						TryImportBool (dict, "unlocked", ref unlocked);
						// The key is spelled "is_New" with a capital N, so it must match the
						// server's spelling exactly.
						TryImportBool (dict, "is_New", ref isNew);
						// The per-stage stats come from the nested "stage_user_data" object;
						// userData stays null when that key is absent.
						TryImportObject<UserData> (dict, "stage_user_data", ref userData);
						
						base.ExecuteImportDictionary (dict);
				}
            
				protected override void ExecuteClear ()
				{
						stageId = 1;

						sectionId = 0;
						sceneId = 0;
						rule = RULE_NORMAL;
						limitTime = 120;
						evaluateTime3 = 0;
						evaluateTime2 = 0;
						evaluateTime1 = 0;
						heart = 0;
						slotEnable = 0;
						fireRadarEnable = 0;
						difficulty = 0;
						bomEnemyInt = 0;
						seed = 0;
						enemies = 0;
						stageName = string.Empty;
						//-----------------------------------
						unlocked = false;
						isNew = false;
						userData = null;
						base.ExecuteClear ();
				}

				protected override void OnImportDictionary ()
				{

				}
				
				protected override void OnClear ()
				{
						
				}
				
				[System.Serializable]
				public class UserData : ServerDataBase
				{
						/// <summary>
						/// These are the player's per-stage counters and records, each imported as
						/// an int and reset to 0 on clear.
						/// </summary>
						public int challenge;
						public int miss;
						public int clear;
						public int g1;
						public int g2;
						public int g3;
						public int clearRank;
						public int bestTime;

						protected override void ExecuteImportDictionary (Dictionary<string, System.Object> dict)
						{
								TryImportInt (dict, "challenge", ref challenge);
								TryImportInt (dict, "miss", ref miss);
								TryImportInt (dict, "clear", ref clear);
								TryImportInt (dict, "g1", ref g1);
								TryImportInt (dict, "g2", ref g2);
								TryImportInt (dict, "g3", ref g3);
								TryImportInt (dict, "clear_rank", ref clearRank);
								TryImportInt (dict, "best_time", ref bestTime);
	
								base.ExecuteImportDictionary (dict);
						}
            
						protected override void ExecuteClear ()
						{
								challenge = 0;
								miss = 0;
								clear = 0;
								g1 = 0;
								g2 = 0;
								g3 = 0;
								clearRank = 0;
								bestTime = 0;

								base.ExecuteClear ();
						}
				}
		}
}
