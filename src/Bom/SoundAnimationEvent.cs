/*
 * Each public method plays or stops one fixed sound label through the game engine's sound engine.
 * Because they are public and parameterless on a component, Unity animation events can call them
 * by name.
 */
using UnityEngine;

namespace Bom
{
	public class SoundAnimationEvent : LORBERIA.ObjectBase
	{
		public SoundAnimationEvent()
		{
		}

		public void PlayBattleStart1()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BATTLE_START_01, 0.0f, 0);
		}

		public void PlayBattleStart2()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BATTLE_START_02, 0.0f, 0);
		}

		public void PlayBattleStart3()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BATTLE_START_03, 0.0f, 0);
		}

		public void PlayBattleStart4()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_BATTLE_START_04, 0.0f, 0);
		}

		/// <summary>
		/// Only battle-start 3 has a matching stop method.
		/// </summary>
		public void StopBattleStart3()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Stop(USnd.USndDefine.LabelString.SE_BATTLE_START_03, -1);
		}

		public void PlayCutIn()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.SE_CUTIN, 0.0f, 0);
		}

		public void PlayJinVs()
		{
			BomGameEngine.GetInstance().GetSoundEngine().Play(USnd.USndDefine.LabelString.BG_JIN_VS, 0.0f, 0);
		}
	}
}
