using System.Collections.Generic;
using LORBERIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// Single-player from the home screen: the stage select with the sections and stages of the stand-in server's
	// player progress (stage.GetSectionData, stage.GetStageData), its stage popup, and the stages played from it.
	[Collection("Engine")]
	public class StageSelectTests : HostTestBase
	{
		const string FG = "UI.ComBattleStageSelect.Fg1(Clone)/";
		const string POPUP = "UI.ComBattleStageSelectPopup(Clone)/";

		[Fact]
		public void NewPlayer_StageSelectOpensStageOneOnly_ItsPopupShowsTheRule()
		{
			FirstBootToHome();
			Tap("button.comBattle");
			RunUntil(() => GameObject.Find(FG + "button.Stage1/text.StageName") != null && GameObject.Find("UI.Loading(Clone)") == null);

			Assert.Equal("1", Text(FG + "button.Stage1/text.StageName"));
			Assert.True(Stage(1).GetComponentInteractable());
			Assert.False(Stage(2).GetComponentInteractable());
			Assert.NotNull(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));

			Tap(FG + "button.Stage1");
			RunUntil(() => GameObject.Find(POPUP + "button.Play") != null);
			Assert.Equal("てきをぜんぶたおせ", Text(POPUP + "text.Rule"));
			Assert.Equal("-", Text(POPUP + "text.BestTime"));
			Assert.Null(GameObject.Find("UI.TutorialComBattleStageSelect(Clone)"));
		}

		static UIComponent Stage(int stageId)
		{
			return GameObject.Find(FG + "button.Stage" + stageId).GetComponent<UIComponent>();
		}

		static string Text(string path)
		{
			return GameObject.Find(path).GetComponent<Text>().text;
		}
	}
}
