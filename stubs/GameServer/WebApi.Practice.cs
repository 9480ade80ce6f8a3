// The stand-in for the game's server: the practice battle (修行) that the home's practice button starts on every player's
// campaign 907 (CampaignData.KIND_EVENT_PRACTICE_BATTLE): stage.BeginBattle and stage.EndBattle for its scene
// (BomSequenceBase.StartPracticeBattle, PracticeResultPopupSequence); the other stages go to the stage commands.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class WebApi
	{
		private const int PRACTICE_STAGE = 10000;	// BomType.SCENE.STAGE_RUNNING_001

		partial void AddPracticeCommands()
		{
			Func<Player, Dictionary<string, string>, Dictionary<string, object>> beginBattle = m_sessionCommands["stage.BeginBattle"];
			Func<Player, Dictionary<string, string>, Dictionary<string, object>> endBattle = m_sessionCommands["stage.EndBattle"];
			m_sessionCommands["stage.BeginBattle"] = (player, p) => Int(p, "stage_id", 0) == PRACTICE_STAGE ? BeginPractice(player, p) : beginBattle(player, p);
			m_sessionCommands["stage.EndBattle"] = (player, p) => player.practice ? EndPractice(player, p) : endBattle(player, p);
		}

		// 修行はハートもアイテムも使わない
		private Dictionary<string, object> BeginPractice(Player player, Dictionary<string, string> p)
		{
			player.battle = null;
			player.practice = true;
			return StageOk(player, new Dictionary<string, object> { { "error_cd", 0 }, { "use_glass", false }, { "use_spslot", false } });
		}

		// 修行の終わり: 結果を読むだけ(コインも評価もない)
		private Dictionary<string, object> EndPractice(Player player, Dictionary<string, string> p)
		{
			int endStatus = Int(p, "end_status", 0);
			int playTime;
			Dictionary<string, int> items;
			if ((endStatus != END_CLEAR && endStatus != END_GAME_OVER && endStatus != END_RETIRE) || !ReadPlayData(Get(p, "play_data"), out playTime, out items))
			{
				return Error(ResultCode.USER_ERROR, "BAD_PARAMS", "バトルの結果を読めませんでした。", "end_status: " + endStatus + ", play_data: " + Get(p, "play_data"));
			}
			player.practice = false;
			return StageOk(player, new Dictionary<string, object> { { "error_cd", 0 }, { "play_time", playTime } });
		}
	}
}
