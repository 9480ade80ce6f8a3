using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bom.Tests
{
	// The tutorial stages (TutorialEvent1-4 in stages 1-4) and the item lessons in the normal stages that first hold the
	// item (TutorialEvent36, 61, 76), each reached as a new player reaches it (home, stage select, the stage's popup)
	// and played through the host's touch controller and Bom button to its end.
	[Collection("Engine")]
	public class TutorialTests : HostTestBase
	{
		// the way to the stage: the stage select from home, the stage's popup, play
		void PlayStage(int stageId)
		{
			FirstBootToHome();
			if (stageId > 1)
			{
				// the player who has cleared the stages before it, a star each, at home again
				m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = stageId;
				m_server.FindSession(Garvetra.Wt.WebApi.SessionID).bonusStarTotal = stageId - 1;
				// The reboot goes through the title's Start, as a later boot does.
				Boot();
				Tap("button.Start");
				RunUntil(IsHome);
				PassHomePopups();
			}
			Tap("button.comBattle");
			// The stage button can exist while loading is still on screen, so both are waited for.
			RunUntil(() => StageButton(stageId) != null && GameObject.Find("UI.Loading(Clone)") == null);
			// These frames give a popup that opens after loading (the error or the next stage's
			// notice) time to appear before the checks.
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }
			Assert.Null(GameObject.Find("UI.BootErrorPopup(Clone)"));
			if (GameObject.Find("UI.TutorialNextBattle(Clone)") != null)
			{
				// the next stage's notice goes on a tap
				LORBERIA.UICanvas notice = GameObject.Find("UI.TutorialNextBattle(Clone)").GetComponent<LORBERIA.UICanvas>();
				Tap("UI.TutorialNextBattle(Clone)/image.Touch");
				RunUntil(() => notice.IsDisappeared());
			}
			// The button is looked up again after the notice has gone.
			PlayerLoop.Tap(StageButton(stageId));
			Tap("UI.ComBattleStageSelectPopup(Clone)/button.Play");
			// The sequence alone is not enough: the play must have started before the player can
			// walk.
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is GameSequence && BomGameEngine.GetCommonWork().PlayData.isGameStart);
		}

		// the stage's button: in each section of ten stages, the one whose name is the stage's number
		static GameObject StageButton(int stageId)
		{
			foreach (Text text in Object.FindObjectsOfType<Text>())
			{
				// Only an active text counts, so a text with the same number in a hidden section
				// is never taken.
				if (text.name == "text.StageName" && text.text == stageId.ToString() && text.gameObject.activeInHierarchy) { return text.transform.parent.gameObject; }
			}
			return null;
		}

		static CommonWork Work() { return BomGameEngine.GetCommonWork(); }

		static MapCell.Position Cell() { return Work().Player.GetCellPosition(); }

		// the texts of the tutorial's pop messages on the screen
		static List<string> Plates()
		{
			List<string> texts = new List<string>();
			GameObject plates = GameObject.Find("UI.MessagePlate(Clone)");
			// With no plate container on screen the list is empty.
			if (plates == null) { return texts; }
			foreach (Transform plate in plates.transform)
			{
				// Inactive plates are not on screen and are left out.
				if (plate.gameObject.activeInHierarchy) { texts.Add(plate.GetComponent<Text>().text); }
			}
			return texts;
		}

		// drags the touch controller from the screen's left part along one axis until the player stands on (x, y)
		void Walk(int x, int y)
		{
			MapCell.Position cell = Cell();
			// Sign gives -1, 0 or 1 per axis, so the target must differ from the player's cell on
			// one axis only. For example, from (4, 1) to (4, 4): dx 0, dy 1, and the drag goes to
			// (300, 460).
			int dx = System.Math.Sign(x - cell.x), dy = System.Math.Sign(y - cell.y);
			m_host.Command("touch down 300 360");
			m_host.RunFrame();
			m_host.Command("touch move " + (300 + dx * 100) + " " + (360 + dy * 100));
			// The touch is lifted even when the wait fails, so the next walk starts from a
			// released stick.
			try { RunUntil(() => Cell().x == x && Cell().y == y); }
			finally { m_host.Command("touch up " + (300 + dx * 100) + " " + (360 + dy * 100)); m_host.RunFrame(); }
		}

		// walks through the cells (x, y, x, y, ...), one axis at a time
		void Go(params int[] cells)
		{
			// Cells come in pairs; an odd count throws at cells[i + 1].
			for (int i = 0; i < cells.Length; i += 2) { Walk(cells[i], cells[i + 1]); }
		}

		// sets a bomb, walks away through the cells and waits for its fire to go out
		void BombAndFlee(params int[] cells)
		{
			Bomb();
			Go(cells);
			WaitFireOut();
		}

		void Bomb()
		{
			PlayerLoop.Tap(GameObject.Find("UI.Game(Clone)/Bom"));
			// The tap counts only once a bomb unit exists on the field.
			RunUntil(() => Work().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count > 0);
		}

		// until the bombs have gone off and their fire is out
		void WaitFireOut()
		{
			RunUntil(() => Work().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 0 && Work().UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0);
			for (int i = 0; i < 15; ++i) { m_host.RunFrame(); }
		}

		// the clear's message, read to its end, leads to the result
		void ClearToResult(string message)
		{
			RunUntil(() => GameObject.Find("UI.Message(Clone)/window.Long/text.Message") != null
				&& GameObject.Find("UI.Message(Clone)/window.Long/text.Message").GetComponent<Text>().text == message);
			Tap("UI.Message(Clone)/button.Input");
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is ComBattleResultSequence);
		}

		// the Barom of the item stages, bombed from the right column: the stage clears to its result
		void BombTheBaromToResult()
		{
			// The player goes up the right column to (12, 3), bombs, then leaves by (12, 2) to
			// (10, 2), out of the fire.
			Go(12, 1, 12, 3);
			Bomb();
			Go(12, 2, 10, 2);
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is ComBattleResultSequence);
		}

		[Fact]
		public void Stage1()
		{
			PlayStage(1);
			RunUntil(() => Plates().Contains("画面をスライドして歩いてみよう！"));
			Walk(5, 1);
			// At (5, 1) only the first message is up; the next one comes after the walk to (6, 1).
			Assert.Equal(new List<string> { "画面をスライドして歩いてみよう！" }, Plates());
			Walk(6, 1);
			RunUntil(() => Plates().Contains("ここまで歩こう！"));
			Walk(12, 1);
			RunUntil(() => GameObject.Find("UI.Game(Clone)/Bom") != null);
			Bomb();
			RunUntil(() => Plates().Contains("爆弾からはなれよう！"));
			Walk(8, 1);
			WaitFireOut();
			RunUntil(() => Plates().Contains("のこりのブロックも爆弾でこわそう！"));
			Go(12, 1, 12, 2);
			BombAndFlee(12, 1, 11, 1);
			Go(12, 1, 12, 4);
			RunUntil(() => Plates().Contains("敵を爆弾でたおそう！"));
			Walk(12, 5);
			Bomb();
			Walk(12, 2);
			ClearToResult("ステージクリア！歩く・爆弾をおく・敵をたおす、これで基本はばっちり！");
		}

		[Fact]
		public void Stage2()
		{
			PlayStage(2);
			RunUntil(() => Plates().Contains("スピードアップ！とると足が速くなるよ"));
			Walk(3, 1);
			RunUntil(() => Plates().Contains("足が速くなった！"));
			RunUntil(() => Plates().Contains("ファイアーアップ！とると爆風がのびるよ"));
			Walk(5, 1);
			RunUntil(() => Plates().Contains("爆風がのびた！"));
			RunUntil(() => Plates().Contains("ボムアップ！とると爆弾をおける数がふえるよ"));
			Walk(7, 1);
			RunUntil(() => Plates().Contains("爆弾をおける数がふえた！"));
			Go(12, 1, 12, 3);
			Bomb();
			Go(12, 2, 10, 2);
			ClearToResult("ステージクリア！アイテムをとって強くなろう！");
		}

		[Fact]
		public void Stage3()
		{
			PlayStage(3);
			RunUntil(() => Plates().Contains("ブロックをこわしてみよう"));
			Walk(4, 1);
			BombAndFlee(3, 1, 3, 0, 2, 0);
			Go(11, 0, 11, 4);
			BombAndFlee(10, 4, 10, 3);
			RunUntil(() => Plates().Contains("バリアが出た！とってみよう"));
			Go(10, 4, 13, 4);
			RunUntil(() => Plates().Contains("バリアがあると一度だけ攻撃をふせげるよ"));
			Walk(14, 4);
			Bomb();
			Go(13, 4, 13, 3);
			ClearToResult("ステージクリア！カメもバリアでへっちゃらだね！");
		}

		[Fact]
		public void Stage4()
		{
			PlayStage(4);
			RunUntil(() => Plates().Contains("ブロックをこわして貫通ボムを見つけよう"));
			BombAndFlee(0, 8, 1, 8);
			RunUntil(() => Plates().Contains("貫通ボムだ！とってみよう"));
			Go(2, 8, 2, 7);
			RunUntil(() => Plates().Contains("ここに爆弾をおこう！"));
			Go(2, 8, 6, 8);
			BombAndFlee(5, 8, 5, 7);
			RunUntil(() => Plates().Contains("貫通ボムの爆風はブロックをつらぬいてのびるよ！"));
			Go(6, 7, 6, 0);
			RunUntil(() => Plates().Contains("ならんだブロックを貫通ボムでまとめてこわそう！"));
			Go(12, 0, 12, 2);
			Bomb();
			Go(12, 0, 11, 0);
			ClearToResult("ステージクリア！貫通ボムをつかいこなしたね！");
		}

		// the skull's lesson
		[Fact]
		public void Stage76()
		{
			PlayStage(76);
			RunUntil(() => Plates().Contains("ドクロはとると悪いことがおきるよ！爆風でとばしてしまおう"));
			BombTheBaromToResult();
		}

		// the kick's lesson: taken, then one of the three bombs staged in the middle row kicked
		[Fact]
		public void Stage36_TheKickSendsAStagedBombAlong()
		{
			PlayStage(36);
			RunUntil(() => Plates().Contains("キックだ！とってみよう"));
			Walk(3, 1);
			RunUntil(() => Plates().Contains("爆弾にむかって歩くとキックできるよ！"));
			Go(4, 1, 4, 4, 5, 4);
			Assert.Contains("爆弾にむかって歩くとキックできるよ！", Plates());
			Walk(6, 4);
			// The kicked bomb lies at (7, 4), the cell past the player standing at (6, 4).
			Assert.Contains(Work().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB), unit => unit.GetCellPosition().x == 7 && unit.GetCellPosition().y == 4);
			Assert.Empty(Plates());
			Go(6, 2);
			WaitFireOut();
			Go(6, 1);
			BombTheBaromToResult();
		}

		// the glove's lesson: taken, then a bomb of the player's own lifted and thrown
		[Fact]
		public void Stage61_TheGloveLiftsAndThrowsABomb()
		{
			PlayStage(61);
			RunUntil(() => Plates().Contains("パワーグローブだ！とってみよう"));
			Walk(3, 1);
			RunUntil(() => Plates().Contains("爆弾の上でもう一度ボムボタンを押すと持ちあげられるよ"));
			Bomb();
			PlayerLoop.Tap(GameObject.Find("UI.Game(Clone)/Bom"));
			RunUntil(() => Work().Player.IsGrasb());
			RunUntil(() => Plates().Contains("もう一度ボムボタンを押すと爆弾を投げられるよ"));
			PlayerLoop.Tap(GameObject.Find("UI.Game(Clone)/Bom"));
			RunUntil(() => !Work().Player.IsGrasb());
			RunUntil(() => Plates().Count == 0);
			// The thrown bomb lands on row 1 at x 5 or further.
			RunUntil(() => new List<GameUnit>(Work().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB)).Exists(unit => unit.GetCellPosition().x >= 5 && unit.GetCellPosition().y == 1));
			Walk(1, 1);
			WaitFireOut();
			BombTheBaromToResult();
		}

		// stage 136 plays stage 36's level again: its kick lesson (for the first round of stages) ends itself
		[Fact]
		public void Stage136_TheKickLessonOfStage36SkipsItself()
		{
			PlayStage(136);
			// The event object removes itself without showing a message.
			RunUntil(() => Object.FindObjectsOfType<TutorialEvent36>().Length == 0);
			for (int frame = 0; frame < 30; ++frame) { m_host.RunFrame(); }
			Assert.Empty(Plates());
			// The kick item still lies on the stage, exactly once.
			Assert.Single(Work().UnitContainer.GetTypeListFilter<KickItem>(BomType.UNIT_TYPE.ITEM));
		}

		// a death in the tutorial: the event tells its cause, and after it has been read the player is back
		[Fact]
		public void Stage1_DeathByTheBomb_TheEventsMessageThenThePlayerIsBack()
		{
			PlayStage(1);
			RunUntil(() => Plates().Contains("画面をスライドして歩いてみよう！"));
			Go(6, 1, 12, 1);
			RunUntil(() => GameObject.Find("UI.Game(Clone)/Bom") != null);
			Bomb();
			RunUntil(() => Work().Player.IsDead());
			RunUntil(() => GameObject.Find("UI.Message(Clone)/window.Long/text.Message") != null
				&& GameObject.Find("UI.Message(Clone)/window.Long/text.Message").GetComponent<Text>().text == "爆風にあたるとやられてしまうよ！爆弾からはなれよう");
			Tap("UI.Message(Clone)/button.Input");
			// The player returns with the barrier on.
			RunUntil(() => !Work().Player.IsDead() && Work().Player.GetStatusData().equipBarrier);
		}
	}
}
