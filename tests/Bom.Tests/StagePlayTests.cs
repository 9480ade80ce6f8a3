using System.Reflection;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// A stage played through GameLoadingSequence and GameSequence from the home screen, by the game's own start
	// (BomSequenceBase.StartComBattle with the stage's header, as stage select does), with the player's hand on the
	// Bom button and the touch controller.
	[Collection("Engine")]
	public class StagePlayTests : HostTestBase
	{
		static CommonWork Work { get { return BomGameEngine.GetCommonWork(); } }

		void StartStage(string sceneName, int sceneId, int limitTime = 180)
		{
			// only numbered stages are unlocked on the server first; the NStage and OStage battles
			// are started as they are.
			if (sceneName == "Stage") { m_server.FindSession(Garvetra.Wt.WebApi.SessionID).lastUnlockedStage = sceneId; }
			ComBattleStageDetailData stageData = new ComBattleStageDetailData();
			stageData.stageId = sceneId;
			stageData.sceneId = sceneId;
			stageData.limitTime = limitTime;
			stageData.userData = new ComBattleStageDetailData.UserData();
			BattleParameter param = new BattleParameter();
			param.sceneName = sceneName;
			param.sceneId = sceneId;
			param.stageData = stageData;
			// the home sequence; its private StartComBattle is called by reflection, with null as
			// its second argument.
			object home = BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence();
			bool started = false;
			// the header comes in a callback, and started lets the test wait for it; isError isn't
			// read.
			StageHeaderAssetData.GetAsset(sceneName, sceneId, (isError, header) => {
				param.stageHeaderData = header.stageHeaderData;
				typeof(BomSequenceBase).GetMethod("StartComBattle", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(home, new object[] { param, null });
				started = true;
			});
			RunUntil(() => started);
			RunUntil(() => Work.PlayData.isGameStart);
		}

		void RunFrames(int frames)
		{
			for (int i = 0; i < frames; ++i) { m_host.RunFrame(); }
		}

		[Fact]
		public void Stage9_TheBomButtonSetsABombThatBreaksSoftBlocks()
		{
			FirstBootToHome();
			StartStage("Stage", 9);
			// stage 9 has two enemies.
			Assert.Equal(2, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY).Count);
			int blocks = Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count;

			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 1);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK).Count < blocks);
		}

		// a touch held on the left of the screen and moved from where it began: the joystick's direction
		void Walk(float dx, float dy, System.Func<Vector3, bool> arrived)
		{
			// the touch begins, a frame runs, and then it moves: the joystick takes its centre
			// from where the touch began.
			PlayerLoop.Touch(TouchPhase.Began, 300, 300);
			m_host.RunFrame();
			PlayerLoop.Touch(TouchPhase.Moved, 300 + dx, 300 + dy);
			RunUntil(() => arrived(Work.Player.GetCorePosition()));
			PlayerLoop.Touch(TouchPhase.Ended, 300 + dx, 300 + dy);
			// a few frames after the release let the player come to rest before the next walk.
			RunFrames(10);
		}

		[Fact]
		public void Stage10_WalkBombTheEnemyAndEscape_Clear()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			// in cells (world x − 2, y − 1): right to column 2, the bomb, back to column 0, then
			// up to row 1, out of the bomb's row and column.
			Walk(100, 0, p => p.x >= -0.05f);
			Tap("UI.Game(Clone)/Bom");
			Walk(-100, 0, p => p.x <= -1.95f);
			Walk(0, 100, p => p.y >= -0.05f);
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			BattleResultData result = Work.PlayData.battleResult;
			Assert.Equal(BomType.END_STATUS.CLEAR, result.endStatus);
			Assert.Equal(1, result.enemyKillNum);
			// exactly one bomb set: the Bom tap.
			Assert.Equal(1, result.bombSetCount);
			RunUntil(() => BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence() is ComBattleResultSequence);
		}

		[Fact]
		public void Stage10_StayingOnTheBomb_GameOver()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.True(Work.Player.IsDead());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, Work.PlayData.battleResult.endStatus);
		}

		// the debug menu's invincibility (無敵モード), kept for the game that follows in the process: staying on its own
		// bomb, the player lives through the fire and the stage goes on
		[Fact]
		public void Stage10_InvincibleFromTheDebugMenu_StayingOnTheBomb_ThePlayerLives()
		{
			FirstBootToHome();
			Boot("DebugMenuSequence");
			Tap("UI.Debug.Check(Clone)");
			// reset in finally, else the invincibility would carry into the tests that follow in
			// the process.
			try
			{
				Boot();
				Tap("button.Start");
				RunUntil(IsHome);
				PassHomePopups();
				StartStage("Stage", 10);
				Tap("UI.Game(Clone)/Bom");
				// waits for the fire to come and then go, so the player has stood in all of it.
				RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
				RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0);
				Assert.False(Work.Player.IsDead());
				Assert.Equal(BomType.END_STATUS.NON, EndStatus());
			}
			finally { DebugData.Instance.IsInvincible = false; }
		}

		// the explosion parts come back from the pool once those it holds from the start (ten cores for the player's bombs)
		// are used: they hurt as new ones do (six bombs a round, off the player's row and column)
		[Fact]
		public void Stage10_StayingOnTheBombAfterManyExplosions_GameOver()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			for (int round = 0; round < 2; ++round)
			{
				// two rounds of six, twelve explosions, more than the ten cores held from the
				// start, so the last bomb uses parts back from the pool.
				foreach (int[] cell in new[] { new[] { 1, 2 }, new[] { 2, 1 }, new[] { 2, 2 }, new[] { 3, 2 }, new[] { 4, 1 }, new[] { 4, 2 } }) { SetBomb(cell[0], cell[1]); }
				RunUntil(() => FireCells().Count > 0);
				RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0);
			}
			Tap("UI.Game(Clone)/Bom");
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.True(Work.Player.IsDead());
		}

		[Fact]
		public void Stage10_TheTimeRunsOut_TimeUp()
		{
			FirstBootToHome();
			// a 5 second limit, so the time runs out before anything else ends the stage.
			StartStage("Stage", 10, 5);
			RunUntil(() => Work.PlayData.battleResult.endStatus != BomType.END_STATUS.NON);

			Assert.False(Work.Player.IsDead());
			Assert.True(Work.GameTimer.IsTimeLimit());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, Work.PlayData.battleResult.endStatus);
		}

		// the battle stages of the online and friend battles (NStage 1) and of the lobby's CPU training (OStage 1, 2): each
		// start and the cells beside it free, with no block there as loaded and none of the block pop's places there
		[Theory]
		[InlineData("NStage", 1)]
		[InlineData("OStage", 1)]
		[InlineData("OStage", 2)]
		public void BattleStages_EachStartAndTheCellsBesideItAreFree(string sceneName, int sceneId)
		{
			FirstBootToHome();
			StartStage(sceneName, sceneId);
			PlayerPopEvent players = Object.FindObjectOfType<PlayerPopEvent>();
			// a stage has either a PlayerPopEvent or a CharacterPopEvent for its starts.
			var starts = players != null ? players.GetPopPositionList() : Object.FindObjectOfType<CharacterPopEvent>().GetPopPositionList();
			// the block pop's places are private, so they are read by reflection.
			var places = Work.Map.ConvertCellPositionList((GameObject[])typeof(BlockPopEvent).GetField("m_popPositionList", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(Object.FindObjectOfType<BlockPopEvent>()));
			Assert.NotEmpty(starts);
			foreach (MapCell.Position start in starts)
			{
				Assert.True(Work.Map.GetCell(start).IsMoveStatus());
				foreach (MapCell.Position beside in new[] { start + new MapCell.Position(1, 0), start + new MapCell.Position(-1, 0), start + new MapCell.Position(0, 1), start + new MapCell.Position(0, -1) })
				{
					// a neighbour off the map is skipped.
					if (Work.Map.GetCell(beside) == null) { continue; }
					Assert.True(Work.Map.GetCell(beside).IsMoveStatus(), sceneName + sceneId + ": a block at " + beside.x + "," + beside.y);
					Assert.DoesNotContain(beside, places);
				}
			}
		}

		//---------------- the rules the play rests on (Stage10: 5 x 3 cells, hard blocks at (1,1) and (3,1))

		static MapCell.Position Cell(int x, int y) { return Work.Map.GetCellPos(new Vector2(x - 2f, y - 1f)); }

		// a bomb of the player's power set at the cell, as the player's attack does
		static void SetBomb(int x, int y)
		{
			Bomb.CreateBomb(Work.Player, BomType.BOMB_TYPE.NORMAL, Cell(x, y)).Execute(new Bomb.Param(Work.Player.GetStatusData().powerLevel, Bomb.EXPLOSION_TIME));
		}

		// the cells the fire of the explosions now on the map covers
		static System.Collections.Generic.HashSet<MapCell.Position> FireCells()
		{
			var cells = new System.Collections.Generic.HashSet<MapCell.Position>();
			foreach (GameUnit unit in Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION))
			{
				// only the parts effects mark cells; other explosion units are left out.
				if (unit is ExplosionPartsEffect) { cells.Add(Work.Map.GetCellPos(unit.GetCorePosition())); }
			}
			return cells;
		}

		[Fact]
		public void Explosion_StopsAtHardBlocksAndBreaksTheFirstSoftBlock()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			// a soft block above the bomb at (2, 1); the hard blocks at (1, 1) and (3, 1) stop the
			// fire sideways, so (0, 1) stays out.
			Block.CreateBlock(Block.BLOCK_TYPE.SOFT, 1, Cell(2, 2));
			SetBomb(2, 1);

			var fire = new System.Collections.Generic.HashSet<MapCell.Position>();
			RunUntil(() => FireCells().Count > 0);
			// cells are gathered over every frame until the explosions end, since parts come and
			// go.
			RunUntil(() => { fire.UnionWith(FireCells()); return Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count == 0; });

			Assert.Contains(Cell(2, 1), fire);
			Assert.Contains(Cell(2, 0), fire);
			Assert.Contains(Cell(2, 2), fire);
			Assert.DoesNotContain(Cell(1, 1), fire);
			Assert.DoesNotContain(Cell(3, 1), fire);
			Assert.DoesNotContain(Cell(0, 1), fire);
			// the hard block is still there after the fire.
			Assert.False(Work.Map.GetCell(Cell(1, 1)).IsMoveStatus(0));
			RunUntil(() => !Work.Map.GetCell(Cell(2, 2)).IsUnit<SoftBlock>());
			Assert.Equal(1, Work.PlayData.battleResult.softBlockEraseCount);
		}

		[Fact]
		public void Explosion_SetsOffABombInItsFireAtOnce()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			SetBomb(4, 2);
			// the first bomb, set 30 frames earlier, is not yet due; the second's fire reaching
			// (4, 2) sets it off, and both are gone in under 10 frames.
			RunFrames(30);
			SetBomb(2, 2);
			RunUntil(() => FireCells().Count > 0);

			int frames = 0;
			RunUntil(() => { ++frames; return Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count == 0; });
			Assert.True(frames < 10);
		}

		[Fact]
		public void Items_TakenByThePlayerChangeItsStatus()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			Player.StatusData status = Work.Player.GetStatusData();
			int power = status.powerLevel;
			int bombs = status.bombLevel;

			// each item is put on the player's start cell, so it is taken without a step.
			Item.CreateItemCell(BomType.ITEM_TYPE.FIRE_UP, Cell(0, 0));
			RunUntil(() => status.powerLevel == power + 1);
			Item.CreateItemCell(BomType.ITEM_TYPE.BOM_UP, Cell(0, 0));
			RunUntil(() => status.bombLevel == bombs + 1);
			Item.CreateItemCell(BomType.ITEM_TYPE.FIRE_DOWN, Cell(0, 0));
			RunUntil(() => status.powerLevel == power);
			Item.CreateItemCell(BomType.ITEM_TYPE.KICK, Cell(0, 0));
			RunUntil(() => status.equipKick);
			// all four were taken; none is left on the map.
			Assert.Equal(0, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM).Count);
		}

		[Fact]
		public void MapSearch_FindsARouteAroundHardBlocksAndNoneThroughAWall()
		{
			FirstBootToHome();
			StartStage("Stage", 10);
			MapSearch search = new MapSearch(Work.Map);
			search.SyncStart(Cell(0, 0), Cell(4, 2), new MapSearch.Param(100));
			MapCell[] route = search.GetRouteCell();
			Assert.NotNull(route);
			Assert.Equal(Cell(4, 2), route[route.Length - 1].GetPosition());
			foreach (MapCell cell in route) { Assert.False(cell.IsUnit<HardBlock>()); }

			// a soft block on every row of column 2 walls the map in two; two frames let the map
			// take them.
			for (int y = 0; y < 3; ++y) { Block.CreateBlock(Block.BLOCK_TYPE.SOFT, 1, Cell(2, y)); }
			RunFrames(2);
			search.SyncStart(Cell(0, 0), Cell(4, 2), new MapSearch.Param(100));
			route = search.GetRouteCell();
			// either no route, or one that doesn't end at the goal.
			Assert.True(route == null || route.Length == 0 || route[route.Length - 1].GetPosition() != Cell(4, 2));
		}
	
		//---------------- the end of a stage by its rule (ClearCheckEvent)

		static BomType.END_STATUS EndStatus() { return Work.PlayData.battleResult.endStatus; }

		[Fact]
		public void Rules_StarAndCrownAreDecidedAtTimeUpByWhatThePlayerHolds()
		{
			FirstBootToHome();
			// stage 11 is a star stage; with a 6 second limit, the time up decides it on the star
			// held.
			StartStage("Stage", 11, 6);
			Assert.Equal(BomType.RULE_TYPE.STAR, Work.ClearCheckEvent.GetRuleType());
			Item.CreateItemCell(BomType.ITEM_TYPE.STAR, Work.Player.GetCellPosition());
			RunUntil(() => EndStatus() != BomType.END_STATUS.NON);
			Assert.Equal(1, Work.Player.GetStarNum());
			Assert.Equal(BomType.END_STATUS.CLEAR, EndStatus());

			Boot();
			Tap("button.Start");
			RunUntil(IsHome);
			// stage 5 is a crown stage; with no crown held at time up, it is game over.
			StartStage("Stage", 5, 3);
			Assert.Equal(BomType.RULE_TYPE.CROWN, Work.ClearCheckEvent.GetRuleType());
			RunUntil(() => EndStatus() != BomType.END_STATUS.NON);
			Assert.False(Work.Player.IsCrown());
			Assert.Equal(BomType.END_STATUS.GAME_OVER, EndStatus());
		}

		[Fact]
		public void Rules_Escape_TheDoorTakenWithTheKeyIsAClear()
		{
			FirstBootToHome();
			StartStage("Stage", 12);
			Assert.Equal(BomType.RULE_TYPE.ESCAPE, Work.ClearCheckEvent.GetRuleType());
			Item.CreateItemCell(BomType.ITEM_TYPE.DOOR, Work.Player.GetCellPosition());
			// the door without the key: 60 frames and nothing ends.
			RunFrames(60);
			Assert.Equal(BomType.END_STATUS.NON, EndStatus());
			Item.CreateItemCell(BomType.ITEM_TYPE.KEY, Work.Player.GetCellPosition());
			RunUntil(() => EndStatus() != BomType.END_STATUS.NON);
			Assert.True(Work.Player.IsDoor());
			Assert.Equal(BomType.END_STATUS.CLEAR, EndStatus());
		}

		[Fact]
		public void BonusStage_FromHomeWithTheStars_TheBonusCharactersCome()
		{
			FirstBootToHome();
			// set before the bonus battle starts, so the stars are there for it.
			m_server.FindSession(Garvetra.Wt.WebApi.SessionID).bonusStarTotal = 3;
			((BomSequenceBase)BomGameEngine.GetInstance().GetSequenceManager().GetNowSequence()).StartBonusBattle();
			RunUntil(() => Work.PlayData.isGameStart);
			Assert.Equal(BomType.RULE_TYPE.BONUS, Work.ClearCheckEvent.GetRuleType());
			RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY).Count > 0);
			Assert.IsType<Bonus>(Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY)[0]);
		}

		//---------------- enemies other than Barom: each moves by its own code and kills the player where its code says so:
		// Sparky by contact (the player kept on it), Bakuda by the bomb it sets off on its own cell (the player kept a cell
		// beside it once the bomb is set: killed by Bakuda while its fire is out). Stage 5's other enemies are held still,
		// out of touch.

		[Theory]
		[InlineData("Sparky", false)]
		[InlineData("Bakuda", true)]
		public void Enemy_MovesByItsOwnCodeAndKillsThePlayer(string kind, bool byItsBomb)
		{
			FirstBootToHome();
			StartStage("Stage", 5);
			GameUnit enemy = null;
			foreach (GameUnit unit in Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY))
			{
				// every other enemy paused and with no collision, so only this one can kill.
				if (unit.GetType().Name == kind) { enemy = unit; } else { unit.SetPause(true); unit.SetCollisionEnableAll(false); }
			}
			// the soft blocks the stage drops at random broken without their items (as Dorimogura breaks them): no enemy walled in
			foreach (SoftBlock block in Work.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK))
			{
				block.ResetItemList(BomType.ITEM_TYPE.NON, 0);
				// 100 damage breaks each soft block.
				block.SetDamage(Work.Player, 100);
			}
			Vector3 start = enemy.GetCorePosition();
			// it must first move a unit on its own.
			RunUntil(() => (enemy.GetCorePosition() - start).magnitude >= 1f);

			Vector3 offset = Vector3.zero;
			if (byItsBomb)
			{
				// beside it on an open cell, where the fire goes
				RunUntil(() => Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB).Count > 0);
				foreach (Vector3 dir in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down })
				{
					MapCell cell = Work.Map.GetCell(Work.Map.GetCellPos(enemy.GetCorePosition() + dir));
					// the first open side, tried in the order right, left, up, down.
					if (offset == Vector3.zero && cell != null && cell.IsMoveStatus(0)) { offset = dir; }
				}
			}
			RunUntil(() => {
				// the player is put back on the enemy (plus the offset) every frame until it dies.
				if (!Work.Player.IsDead()) { Work.Player.SetCorePosition(enemy.GetCorePosition() + offset); }
				return Work.Player.IsDead();
			});
			// the killer is this enemy, by its hash.
			Assert.Equal(enemy.GetHashCode(), Work.Player.GetKillerUnitHash());
			// an explosion still on the map only when the bomb was the kill.
			Assert.Equal(byItsBomb, Work.UnitContainer.GetTypeList(BomType.UNIT_TYPE.EXPLOSION).Count > 0);
		}

		// a stage cleared before may hide the present box in a soft block (stage.BeginBattle's box_rare from the server's
		// Random: seeded 3, its draw after the slot's reels is a box): broken and taken, the stage cleared (a star held at
		// time up), the result shows the box and its video, whose reward (AdSingleResult's heart) the server gives
		[Fact]
		public void PresentBox_BrokenOutAndTaken_TheClearResultsVideoGivesItsReward()
		{
			FirstBootToHome();
			GameServer.Player server = m_server.FindSession(Garvetra.Wt.WebApi.SessionID);
			server.stages[11] = new GameServer.StageRecord { clear = 1 };
			server.heart = 3;
			// the server's private m_random replaced by one seeded 3, so the box always comes in
			// the same soft block.
			typeof(GameServer.WebApi).GetField("m_random", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_server, new System.Random(3));
			RunUntil(() => BomGameEngine.GetInstance().GetAdManager().IsShowADVideoButton(BomType.AD_LOCATION.AdSingleResult));	// loaded, as by the stage's popup
			StartStage("Stage", 11, 10);
			SoftBlock box = null;
			RunUntil(() => {
				foreach (SoftBlock block in Work.UnitContainer.GetTypeListFilter<SoftBlock>(BomType.UNIT_TYPE.BLOCK))
				{
					if (block.GetDropItem() == BomType.ITEM_TYPE.BOX) { box = block; }
				}
				return box != null;
			});
			Vector3 cell = box.GetCorePosition();
			// broken so the box drops.
			box.SetDamage(Work.Player, 1);
			RunUntil(() => {
				// the player is kept on the box's cell until it is taken (boxRare 1).
				if (!Work.Player.IsDead()) { Work.Player.SetCorePosition(cell); }
				return Work.PlayData.boxRare == 1;
			});
			// a star held at time up (a 10 second limit) clears the stage.
			Item.CreateItemCell(BomType.ITEM_TYPE.STAR, Work.Player.GetCellPosition());

			const string VIDEO = "UI.ComBattleResult(Clone)/UI.VideoAds/UI.VideoAds/";
			RunUntil(() => GameObject.Find(VIDEO + "before/button") != null);
			Assert.NotNull(GameObject.Find("UI.ComBattleResult(Clone)/image.PrsentBox"));
			Tap(VIDEO + "before/button");
			RunUntil(() => GameObject.Find(VIDEO + "after/text.after.Item") != null);
			RunUntil(() => server.heart == 4);	// 3, the stage's heart given back at the clear, and the video's
			Assert.NotEqual("", GameObject.Find(VIDEO + "after/text.after.Item").GetComponent<UnityEngine.UI.Text>().text);
		}
	}
}
