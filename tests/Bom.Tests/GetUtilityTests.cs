/*
 * Checks GetUtility's static helpers. It turns vectors into directions and back. On a small map
 * placed in the engine's common work, it picks random cells under block and unit rules and finds
 * the nearest soft block.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using DIR = BomType.DIR_TYPE;

namespace Bom.Tests
{
	// Directions from vectors (the longer axis, a tie going sideways), and picking cells on a stage map of 5 x 3 cells of 1 unit.
	[Collection("Engine")]
	public class GetUtilityTests
	{
		/// <summary>
		/// (3, 1) gives RIGHT because |3| &gt; |1|. (-2, 2) is a tie and gives LEFT from the sign
		/// of x. (0, 0) gives NON.
		/// </summary>
		[Theory]
		[InlineData(3f, 1f, DIR.RIGHT)]
		[InlineData(-3f, -1f, DIR.LEFT)]
		[InlineData(1f, 3f, DIR.UP)]
		[InlineData(-1f, -3f, DIR.DOWN)]
		[InlineData(2f, 2f, DIR.RIGHT)]
		[InlineData(-2f, 2f, DIR.LEFT)]
		[InlineData(0f, 0f, DIR.NON)]
		public void GetDirType_TheLongerAxisWins(float x, float y, DIR expected)
		{
			Assert.Equal(expected, GetUtility.GetDirType(new Vector2(x, y)));
		}

		[Fact]
		public void GetDirVector_FollowsTheDirTypes()
		{
			Assert.Equal(Vector2.zero, GetUtility.GetDirVector(DIR.NON));
			Assert.Equal(new Vector2(-1f, 0f), GetUtility.GetDirVector(DIR.LEFT));
			Assert.Equal(Vector2.right, GetUtility.GetDirVector(DIR.RIGHT));
			Assert.Equal(Vector2.up, GetUtility.GetDirVector(DIR.UP));
			Assert.Equal(new Vector2(0f, -1f), GetUtility.GetDirVector(DIR.DOWN));
			Assert.Equal(DIR.UP, GetUtility.GetDirTypeReverse(DIR.DOWN));
		}

		[Fact]
		public void MapCells_RandomCellKeepsToMovableEmptyCells_NearBlockIsTheClosest()
		{
			using (new BomEngineFixture(new BomSequenceBase()))
			{
				// GetUtility's calls take no map, so this 5 x 3 map is set in the engine's common
				// work while the fixture lives.
				Map map = new Map(5, 3, new Rect(0f, 0f, 5f, 3f));
				BomGameEngine.GetCommonWork().Map = map;
				int soft = MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK;
				for (int x = 0; x < 5; ++x)
				{
					for (int y = 0; y < 3; ++y)
					{
						// Cells with x 0 to 3 and y 0 to 1 get the soft-block state, which is 8 of
						// the 15 cells.
						if (x != 4 && y != 2) { map.GetCell(new MapCell.Position(x, y)).SetStatus(MapCell.STATE_TYPE.NO_MOVE, soft); }
					}
				}
				// the free cells: the top row and the right column; a unit stands on (4, 0)
				SoftBlock near = Block(1.5f, 1.5f), far = Block(3.5f, 0.5f), tie = Block(0.5f, 2.5f);
				map.GetCell(new MapCell.Position(4, 0)).AddUnit(far);

				for (int i = 0; i < 20; ++i)
				{
					MapCell.Position pos = GetUtility.GetRandomMapCellPosition(0, true);
					// With 0 and true, only the free cells may come up, minus (4, 0), which holds
					// far: six cells in all.
					Assert.True(pos.y == 2 || (pos.x == 4 && pos.y == 1), pos.x + "," + pos.y);
				}
				Assert.Equal(GetUtility.GetRandomMapCellPosition(soft, false, new System.Random(7)), GetUtility.GetRandomMapCellPosition(soft, false, new System.Random(7)));
				var picked = new HashSet<MapCell.Position>();
				var rand = new System.Random(1);
				for (int i = 0; i < 100; ++i) { picked.Add(GetUtility.GetRandomMapCellPosition(soft, false, rand)); }
				// With the soft-block bits and false, 100 draws reach all 15 cells, including the
				// blocked ones and (4, 0).
				Assert.Equal(15, picked.Count);
				// Read as a start and a 2 x 2 size, the area covers (1,0) to (2,1). All four of
				// those cells are blocked, so Position.minus comes back.
				Assert.Equal(MapCell.Position.minus, GetUtility.GetRandomAreaPosition(new MapCell.Position(1, 0), new MapCell.Position(2, 2), null, false));
				var taken = new[] { new MapCell.Position(3, 2), new MapCell.Position(4, 2), new MapCell.Position(4, 0) };
				for (int i = 0; i < 20; ++i)
				{
					// From (4,1), only (4,1) and (4,2) lie on the map, and (4,2) is taken, so
					// every draw gives (4,1).
					Assert.Equal(new MapCell.Position(4, 1), GetUtility.GetRandomAreaPosition(new MapCell.Position(4, 1), new MapCell.Position(2, 2), taken, false));
				}

				var blocks = new List<SoftBlock> { far, near, tie };
				// Counted along the axes from (0,0), near and tie are both two away (1+1 and 0+2)
				// and far is three. With false only near comes back; with true either of the two
				// may.
				Assert.Same(near, GetUtility.GetNearBlock(MapCell.Position.zero, blocks, false));
				Assert.Contains(GetUtility.GetNearBlock(MapCell.Position.zero, blocks, true), new[] { near, tie });
				Assert.Null(GetUtility.GetNearBlock(MapCell.Position.zero, new List<SoftBlock>(), false));
			}
		}

		static SoftBlock Block(float x, float y)
		{
			var block = new GameObject("SoftBlock");
			block.transform.position = new Vector3(x, y, 0f);
			return block.AddComponent<SoftBlock>();
		}
	}
}
