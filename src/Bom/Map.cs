/*
 * Divides a world rectangle into a grid of MapCell and tracks which game units stand in each cell,
 * along with per-cell status words. HARD_LRUD holds direction bits for hard walls next to a cell,
 * NO_MOVE holds bits for blocking units on it, and NO_BOMB is a flag. Units enter through
 * AddElement, follow their movement through UpdateRectElement, and leave through the RemoveElement
 * methods. Each change recomputes the cell's status through UpdateCellState, which, for hard
 * blocks, also marks the four neighbours. World positions map to cells by their offset from the
 * rect minimum divided by the cell size, and back through cell rectangles. The rest answers area,
 * line and square queries and searches for cells without pressure blocks, and most of it locks on
 * the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// @file Map.cs
	/// @brief ゲームマップ系クラス.

	/// <summary>
	/// マップ.
	/// </summary>
	public class Map : SystemBase
	{
		/// 移動判定の種類（MapCell.IsMoveStatus の filter。HIT: すべての障害物に当たる）
		public static class MOVE_TYPE { public const int HIT = 0; }

		/// <summary>
		/// Inclusive cell bounds, ordered whatever the argument order. Size is max minus min, so a
		/// one-cell rect has size (0,0). For example, (5,2) and (3,7) give x 3..5, y 2..7 and size
		/// (2,5).
		/// </summary>
		public struct CellRect
		{
			public int xMin;
			public int xMax;
			public int yMin;
			public int yMax;
			public MapCell.Position size;

			public CellRect(MapCell.Position pos1, MapCell.Position pos2)
			{
				xMin = Mathf.Min(pos1.x, pos2.x);
				yMin = Mathf.Min(pos1.y, pos2.y);
				xMax = Mathf.Max(pos1.x, pos2.x);
				yMax = Mathf.Max(pos1.y, pos2.y);
				size = new MapCell.Position(xMax - xMin, yMax - yMin);
			}
		}

		/// <summary>
		/// Filled once in the constructor and returned by value from GetMapBaseInfo.
		/// </summary>
		public struct BaseInfo
		{
			public int cellNumX;
			public int cellNumY;
			public Vector2 cellSize;
			/// <summary>
			/// Holds the full diagonal of a cell, for example about 1.414 for a 1x1 cell.
			/// </summary>
			public float cellRadius;
			public Rect rect;
		}

		/// <summary>
		/// Indexed [x, y], with x growing rightwards and y growing upwards from the rect minimum,
		/// following CreateCellRect.
		/// </summary>
		private MapCell[,] m_cellList;
		/// <summary>
		/// Cached, and recomputed from the camera every time it is read through
		/// GetFullScreenCellRect or IsInnerCameraArea.
		/// </summary>
		private CellRect m_screenCellRect;
		private BaseInfo m_mapBaseInfo = default(BaseInfo);

		/// @brief コンストラクタ.
		/// @param [in] cellNumX   横方向のセル数.
		/// @param [in] cellNumY   縦方向のセル数.
		/// @param [in] worldRect  ゲーム矩形情報.
		public Map(int cellNumX, int cellNumY, Rect worldRect)
		{
			m_mapBaseInfo.cellNumX = cellNumX;
			m_mapBaseInfo.cellNumY = cellNumY;
			// For example, a world rect 15 wide split into 15 cells gives a cell width of 1.0.
			m_mapBaseInfo.cellSize.x = worldRect.width / cellNumX;
			m_mapBaseInfo.cellSize.y = worldRect.height / cellNumY;
			m_mapBaseInfo.rect = worldRect;
			m_mapBaseInfo.cellRadius = Mathf.Sqrt(m_mapBaseInfo.cellSize.x * m_mapBaseInfo.cellSize.x + 
				m_mapBaseInfo.cellSize.y * m_mapBaseInfo.cellSize.y);
			m_cellList = new MapCell[cellNumX, cellNumY];

			int x = m_cellList.GetLength(0);
			int y = m_cellList.GetLength(1);
			for (int nowX = 0; nowX < x; nowX++)
			{
				for (int nowY = 0; nowY < y; nowY++)
				{
					// セルの作成.
					Rect cellRect = CreateCellRect(nowX, nowY);
					MapCell cell = new MapCell(nowX, nowY, cellRect);
					// Edge cells get the direction bit of the outer wall; corner (0,0) gets
					// LEFT|DOWN. Because of the else-if, a grid one cell wide gets only LEFT, and
					// one cell tall only DOWN.
					int status = 0;

					// 端っこのセルに対して、外側にあるハードブロック情報を埋め込む.
					if (nowX == 0)
					{
						status |= MapCell.STATE_DIR_BIT.LEFT;
					} else if (nowX == x - 1)
					{
						status |= MapCell.STATE_DIR_BIT.RIGHT;
					}

					if (nowY == 0)
					{
						status |= MapCell.STATE_DIR_BIT.DOWN;
					} else if (nowY == y - 1)
					{
						status |= MapCell.STATE_DIR_BIT.UP;
					}

					// Written once after all bits are gathered, replacing whatever the new cell
					// held.
					cell.SetStatus(MapCell.STATE_TYPE.HARD_LRUD, status);
					m_cellList[nowX, nowY] = cell;
				}
			}

			// Computed once here so m_screenCellRect is set before any query.
			UpdateFullScreenRect();
		}

		/// @brief ユニット要素を更新する.
		///		   ユニットの現在位置のセルに登録し、以前に登録されていたセルから削除する.
		/// @param [in] unit  ユニットのインスタンス.
		public void UpdateRectElement(GameUnit unit)
		{
			bool isSuccess = false;

			// 現在のユニットの位置を算出する.
			MapCell nowCell = GetCell(GetCellPos(unit.GetCorePosition()));
			// A unit standing off the grid is ignored, and its earlier registration stays where it
			// was.
			if (nowCell == null)
			{
				return;
			}
			// Only a successful AddUnit leads to removing the old registration; otherwise nothing
			// else changes.
			bool res = nowCell.AddUnit(unit);

			// 登録に成功した場合, 以前の登録位置のセルから削除する.
			if (res) {
				isSuccess = true;
				UpdateCellState(nowCell, unit);
			}

			if (isSuccess)
			{
				// 移動後のセル情報から上下左右のセルを算出して、もしマッチしたらそのセルから削除する.
				MapCell.Position nowCellPos = nowCell.GetPosition();
				// Checked in the order left, right, up, down, stopping at the first neighbour that
				// held the unit, since one step of movement usually crosses one edge.
				Vector3[] dirs = new Vector3[] 
				{
					Vector3.left, 
					Vector3.right, 
					Vector3.up, 
					Vector3.down
				};

				bool isRemoved = false;
				foreach (Vector3 dir in dirs)
				{
					isRemoved = RemoveElementAt(unit, nowCellPos + dir);
					if (isRemoved == true)
					{
						break;
					}
				}

				// 上下左右にみつからなかった場合は、全探査をして対応付けをなくす.
				if (isRemoved == false)
				{
					// The full scan skips the new cell, so only the new registration survives.
					RemoveElementAll(unit, new [] { nowCell });
				}
			}
		}

		/// @brief ユニット要素を追加する.
		/// @param [in] unit  ユニットのインスタンス.
		/// @return セル位置.
		public MapCell.Position AddElement(GameUnit unit)
		{
			lock (this)
			{
				// ユニットが登録されているかを検査し、登録されているのならば登録しない.
				if ( IsDuplicateUnit( unit ) )
				{
					// (-1,-1) marks failure both for a duplicate and for a position off the grid.
					return new MapCell.Position(-1, -1);
				}

				MapCell.Position bombCellPos = GetCellPos(unit.GetCorePosition());

				// 無効な位置にユニットがいる場合, 登録を行わない.
				if( IsInnerGameArea( bombCellPos ) == false )
				{
					return new MapCell.Position(-1, -1);
				}

				// The indices are valid here because IsInnerGameArea was checked just above.
				MapCell cell = m_cellList[bombCellPos.x, bombCellPos.y];
				cell.AddUnit(unit);
				UpdateCellState(cell, unit);

				return cell.GetPosition();
			}
		}

		/// @brief ユニット要素を削除する.
		/// @param [in] unit       ゲームユニット情報.
		/// @return Trueで削除処理を行った.
		public bool RemoveElement(GameUnit unit)
		{
			lock (this)
			{
				// The cell comes from the unit's current position, so a unit that has moved since
				// it was registered is not found, and false is returned.
				MapCell.Position bombCellPos = GetCellPos(unit.GetCorePosition());
				MapCell cell = GetCell(bombCellPos);
				if (cell == null) return false;

				bool isResult = cell.RemoveUnit(unit);
				if (isResult == true)
				{
					// Status is recomputed only when something was actually removed.
					UpdateCellState(cell, unit);
				}

				return isResult;
			}
		}

		/// @brief 指定した位置のセルからユニット要素を削除する.
		/// @param [in] unit       ゲームユニット.
		/// @param [in] at         指定するセル位置.
		/// @return Trueで成功.
		public bool RemoveElementAt(GameUnit unit, MapCell.Position at)
		{
			lock (this)
			{
				MapCell cell = GetCell(at);
				if (cell == null) return false;

				bool isResult = cell.RemoveUnit(unit);
				if (isResult == true)
				{
					UpdateCellState(cell, unit);
				}

				return isResult;
			}
		}

		/// @brief マップ上、探査可能な領域からユニットを削除する. 
		/// @param [in] unit			ゲームユニット.
		/// @param [in] filter          探査から除外するセルのフィルター.
		public void RemoveElementAll(GameUnit unit, MapCell[] filter = null)
		{
			lock (this)
			{
				int x = m_cellList.GetLength(0);
				int y = m_cellList.GetLength(1);
				for (int nowX = 0; nowX < x; ++nowX)
				{
					for (int nowY = 0; nowY < y; ++nowY)
					{
						MapCell cell = m_cellList[nowX, nowY];

						// フィルターに含まれていないか見る
						if (filter != null && IsUtility.ContainsArray(filter, cell))
						{
							continue;
						}

						if (cell.IsUnitInstance(unit))
						{
							// 削除結果に関係なく、全削除を行う必要がある.
							cell.RemoveUnit(unit);
							UpdateCellState(cell, unit);
						}
					}
				}
			}
		}
		
		/// @brief 指定したセルに影響があるセルの状態を更新する.
		/// @param [in] cell    ゲームマップのセル.
		public void UpdateTargetCellState(MapCell cell)
		{
			lock(this)
			{
				if (cell == null) return;

				// Unlike UpdateCellState, this always adds the neighbours' hard-wall bits,
				// whatever stands in the cell.
				UpdateNearCellHardState(cell);
				UpdateCellMoveState(cell);
				UpdateCellBombState(cell);
			}
		}

		/// @brief ワールド座標からマップ上の位置を算出する.
		/// @param [in] worldPos 変換するワールド座標.
		/// @return ワールド座標が変換されたマップ上の位置.
		public MapCell.Position GetCellPos(Vector2 worldPos)
		{
			lock (this)
			{
				// Example with rect min (-7.5,-6.5) and 1x1 cells: world (-8,0) gives offset
				// (-0.5,6.5). x becomes -1.5 and truncates to -1 instead of 0, and y gives 6.
				Vector2 offsetPos = worldPos - m_mapBaseInfo.rect.min;

				// 負の値の場合はintへの変換で0方向に切り捨てられてしまう. それを補正.
				if (offsetPos.x < 0.0f) offsetPos.x -= 1.0f;
				if (offsetPos.y < 0.0f) offsetPos.y -= 1.0f;

				// For non-negative offsets, the int cast truncates, which floors the value.
				int cellPosX = (int)(offsetPos.x / m_mapBaseInfo.cellSize.x);
				int cellPosY = (int)(offsetPos.y / m_mapBaseInfo.cellSize.y);
				return new MapCell.Position(cellPosX, cellPosY);
			}
		}

		/// @brief メインカメラに収まっているセルの矩形情報を取得する.
		/// @return カメラに登録されているセルの座標情報.
		public CellRect GetFullScreenCellRect()
		{
			UpdateFullScreenRect();
			return m_screenCellRect;
		}

		/// @brief ゲームオブジェクトの配列から, マップ上のセル位置のリストを作る.
		/// @param [in] gameObjectList  ゲームオブジェクトの配列.
		/// @return マップ上のセル位置のリスト.
		public List<MapCell.Position> ConvertCellPositionList(GameObject[] gameObjectList)
		{
			// Null or empty input gives an empty list rather than null.
			if (gameObjectList == null || gameObjectList.Length == 0)
			{
				return new List<MapCell.Position>(0);
			}
				
			List<MapCell.Position> cellPosList = new List<MapCell.Position>(gameObjectList.Length);
			foreach (GameObject obj in gameObjectList)
			{
				// Unity's GetComponentsInChildren also returns the object's own colliders.
				BoxCollider2D[] colliders = obj.GetComponentsInChildren<BoxCollider2D>();
				// 子にコライダーを持たないオブジェクト. 中心座標からそのまま変換する.
				if (colliders == null || colliders.Length == 0)
				{
					MapCell.Position cellPos = GetCellPos(obj.transform.position);
					// The List.Contains check removes duplicates while keeping the order in which
					// positions were first seen.
					if (cellPosList.Contains(cellPos))
					{
						continue;
					}
					cellPosList.Add(cellPos);
				}
				else
				{
					// 配下にコライダーを持つオブジェクト. コライダーの枠で囲われるセルすべてを変換する.
					foreach (BoxCollider2D collider in colliders)
					{
						Bounds colliderBounds = collider.bounds;
						// Cells covered by the collider bounds, clamped to the grid; null when the
						// range is empty.
						MapCell[,] cellList = GetRectCell( GetUtility.ConvertRect(colliderBounds) );
						if (cellList == null)
						{
							continue;
						}

						// 探査したセルを順に登録していく.
						int x = cellList.GetLength(0);
						int y = cellList.GetLength(1);
						for (int nowX = 0; nowX < x; nowX++)
						{
							for (int nowY = 0; nowY < y; nowY++)
							{
								MapCell cell = cellList[nowX, nowY];
								MapCell.Position cellPos = cell.GetPosition();
								if (cellPosList.Contains(cellPos))
								{
									continue;
								}
								cellPosList.Add(cellPos);
							}
						}
					}
				}
			}

			return cellPosList;
		}

		/// @brief ゲームマップ上のセル位置から、その中央のワールド座標を算出する.
		/// @param [in] cellPos     ゲームマップ上のセル位置.
		/// @return セルの中心座標.
		public Vector2 GetCellCenterWorldPos(MapCell.Position cellPos)
		{
			// セルの領域を算出して、その中心座標を返す.
			Rect nowCellRect = GetWorldRect(cellPos);

			return nowCellRect.center;
		}

		/// @brief ゲームマップ上のセル位置から、その中央のボトムのワールド座標を算出する.
		/// @param [in] cellPos     ゲームマップ上のセル位置.
		/// @return セルの中央ボトムのワールド座標.
		public Vector2 GetCellCenterBottomWorldPos(MapCell.Position cellPos)
		{
			Rect nowCellRect = GetWorldRect(cellPos);
			// Uses yMin because y grows upwards, so this is the bottom edge.
			return new Vector2( nowCellRect.center.x, nowCellRect.yMin );
		}

		/// @brief ゲームマップ上のセル位置に該当する領域を取得する.
		/// @param [in] cellPos     ゲームマップ上のセル位置.
		/// @return セル情報に当てはまるワールド座標平面の矩形情報.
		public Rect GetWorldRect(MapCell.Position cellPos)
		{
			lock (this)
			{
				// セルが無効な場合はマップのセルサイズを使用して計算する.
				if (IsInnerGameArea(cellPos) == false)
				{
					// Off-grid positions still get a rect from the base info; for example, cell
					// (-1,0) lies one cell width left of the rect minimum.
					return CreateCellRect(cellPos.x, cellPos.y);
				}


				MapCell beforeCell = m_cellList[cellPos.x, cellPos.y];
				Rect rect = beforeCell.GetWorldRect();

				return rect;
			}
		}

		/// @brief ゲームマップ上のセル位置とセル位置の値から, ゲームマップ座標に該当する矩形情報を取得する.
		/// @param [in] cellPos     ゲームマップ上のセル位置.
		/// @param [in] cellSize    ゲームマップ上に変換したい大きさを指したセル位置.
		/// @return セル情報に当てはまるワールド座標平面の矩形情報.
		public Rect GetWorldRect(MapCell.Position cellPos, MapCell.Position cellSize)
		{
			lock (this)
			{
				Rect rect;
				// 指定したセルが無い場合は、指定セルのマップサイズを仮定して計算する.
				if (IsInnerGameArea(cellPos) == false)
				{
					// マップに登録されてないセルの場合は、追加前の仮定セル経由で算出するしかない.
					rect = CreateCellRect(cellPos.x, cellPos.y);
				}
				else
				{
					rect = m_cellList[cellPos.x, cellPos.y].GetWorldRect();
				}

				// Grows right and up from the cell's lower-left corner; cellSize (3,2) with 1x1
				// cells gives a 3 by 2 rect.
				return new Rect(rect.xMin, rect.yMin, rect.width * cellSize.x, rect.height * cellSize.y);
			}
		}

		/// @brief ワールド座標のポイントからそれがマップのセルサイズの何割位置にいるかを算出する.
		/// @param [in] cellPos     ゲームマップ座標のセル位置.
		/// @param [in] worldPos    割合を算出したいワールド座標.
		/// @return セル情報の矩形に対するワールド座標の割合情報.
		public Vector2 GetWorldPosRatio(MapCell.Position cellPos, Vector2 worldPos)
		{
			lock (this)
			{
				Rect rect = GetWorldRect(cellPos);
				Vector2 offsetWorldPos = worldPos - rect.min;

				// (割合) = 左端からのポイント距離 / ポイント距離.
				return new Vector2(offsetWorldPos.x / rect.size.x, offsetWorldPos.y / rect.size.y);
			}
		}

		/// @brief マップの基本情報を取得する.
		/// @return マップのベースの情報.
		public BaseInfo GetMapBaseInfo()
		{
			return m_mapBaseInfo;
		}

		/// @brief ゲームマップ座標からセル情報を取得する.
		/// @param [in] cellPos マップ座標のセル位置.
		/// @return マップ座標情報.
		public MapCell GetCell(MapCell.Position cellPos)
		{
			// Returns null off the grid, which many callers use as their bounds check.
			if (IsInnerGameArea(cellPos) == false)
			{
				return null;
			}
			return m_cellList[cellPos.x, cellPos.y];
		}
		
        /// @brief ゲームマップのセルの二次元配列から矩形で囲われている情報を取得する.
        /// @param [in] rect：取得したいワールド座標平面の矩形情報.
        /// @return 引数のワールド座標平面情報に対応するマップ座標の二次元情報.
        public MapCell[,] GetRectCell(Rect rect)
        {
            // The top-left corner and the bottom-right corner are both clamped into the grid.
            // result[x,y] runs rightwards in x and downwards in y from the top row. For example,
            // cells x 2..4 and y 5..3 give size (3,3), with result[0,0] at cell (2,5) and
            // result[2,2] at cell (4,3).
            MapCell.Position leftUp     = FilterInnerCellPos ( GetCellPos(new Vector2(rect.xMin, rect.yMax)) );
            MapCell.Position rightDown  = FilterInnerCellPos ( GetCellPos(new Vector2(rect.xMax, rect.yMin)) );

            // 左端から右端までの要素数.
            MapCell.Position size = new MapCell.Position
            (
                rightDown.x - leftUp.x + 1,
                leftUp.y - rightDown.y + 1
            );

            // Non-positive only when the rect's max edge lies left of or below its min edge.
            if (size.x <= 0 || size.y <= 0)
            {
                return null;
            }

            // 画面内に登録されているセルの範囲を検出し、そのセルへの参照をリストに記録していく.
            MapCell[,] result = new MapCell[size.x, size.y];
            // 参照する順番は配列に合わせて、整列させるように格納する.
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    result[x, y] = GetCell(new MapCell.Position(leftUp.x + x, leftUp.y - y));
                }
            }
            return result;
        }

		/// @brief ゲームマップのセル座標の二次元配列から矩形で囲われている情報を取得する.
		/// @param [in] rect：取得したいワールド座標平面の矩形情報.
        /// @return 引数のワールド座標平面情報に対応するマップ座標の二次元情報.
        public MapCell.Position[,] GetRectCellPos(Rect rect)
        {
			// Unlike GetRectCell this does not clamp, so the positions may lie outside the grid.
			MapCell.Position leftUp = GetCellPos( new Vector2(rect.xMin, rect.yMax) );
			MapCell.Position rightDown = GetCellPos( new Vector2(rect.xMax, rect.yMin) );
			
			// 左端から右端までの要素数.
			MapCell.Position size = new MapCell.Position
			(
				rightDown.x - leftUp.x + 1,
				leftUp.y - rightDown.y + 1
			);
			
			if (size.x <= 0 || size.y <= 0)
			{
				return null;
			}
			
			// 指定した矩形領域の範囲を求め、そのセル位置を記録する.
			MapCell.Position[,] result = new MapCell.Position[size.x, size.y];
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					result[x, y] = new MapCell.Position(leftUp.x + x, leftUp.y - y);
				}
			}
			return result;
        }

		/// @brief セル位置からプレイヤーのアイテムの長さを考慮した縦横にあるセルを返す.
		/// @param [out] result           返却用のセルのコンテナ.
        /// @param [in]  baseCellPos      基点とするマップ上のセル位置.
        /// @param [in]  length           伸ばしたい大きさ.
		/// @note ファイアーボムアイテムに使用する.
		public void GetLineCell(ref Dictionary<int, MapCell> result, MapCell.Position baseCellPos, int length)
		{
			// Step 0 is the base cell in every direction, and the dictionary keeps it once. A
			// direction stops at its first off-grid cell, not at blocks. Length 2 from a central
			// cell gives 9 cells.
			Vector2[] dirs = new []
			{ 
				Vector2.right,  -Vector2.right, 
				Vector2.up, 	-Vector2.up 
			};

			foreach (Vector2 dir in dirs)
			{
				// Inclusive, so length counts cells beyond the base cell.
				for (int lenNow = 0; lenNow <= length; lenNow++)
				{
					MapCell cell = GetCell(baseCellPos + (dir * lenNow));
					if (cell == null)
					{
						break;
					}

					int hash = cell.GetHashCode();
					// Entries already present, including ones from earlier calls with the same
					// dictionary, are skipped.
					if (result.ContainsKey(hash))
					{
						continue;
					}

					result.Add(hash, cell);
				}
			}
		}

		/// @brief セル位置から指定したサイズにあるマップのセル情報を返す
		/// @param [in]  cellPos  二次元配列上のセル位置.
		/// @param [in]  len      セルの縦横の境界数.
		/// @param [out] output   サイズ確保済みの配列.
		/// @return Trueでセル情報の取得に成功.
		public bool GetLengthCell(MapCell.Position cellPos, int len, ref Dictionary<int, MapCell> output)
		{
			bool isCalculated = false;
			// A len by len square with cellPos as its lower-left corner, each column read
			// top-down. For example, (3,4) with len 2 gives (3,5), (3,4), (4,5), (4,4). Off-grid
			// cells are skipped, and len <= 0 returns false.
			for(int nowX = 0; nowX < len; ++nowX)
			{
				for(int nowY = len - 1; 0 <= nowY; --nowY)
				{
					MapCell cell = GetCell(new MapCell.Position(cellPos.x + nowX, cellPos.y + nowY));
					if (cell == null)
					{
						continue;
					}
					
					// Dictionary.Add throws on an existing key, so output must not already hold
					// any of these cells.
					output.Add(cell.GetHashCode(), cell);
					isCalculated = true;
				}
			}
			return isCalculated;
		}

		/// @brief 全てのセルを返す.
		/// @return セル情報.
		public MapCell[,] GetCellAll()
		{
			return m_cellList;
		}

		/// @brief ハードブロック設置不可、ボム設置不可、ソフトブロック設置不可である
		///        ゲーム画面内に存在し且つ設置可能なゲームマップのセル情報を取得する.
		/// @note [!] ※スキャン処理が入るため、高コストであることに注意してください.
		/// @return ゲームマップのセル情報.
		public Dictionary<int, MapCell> GetNoHardBlockCellList()
		{
			Dictionary<int, MapCell> result = new Dictionary<int, MapCell>( GetMapCellNum() );
			// Cells are kept where IsMoveStatus returns true for these three bits. The whole grid
			// is scanned on every call.
			int filter = (MapCell.STATE_NO_MOVE_BIT.BOMB | MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK | MapCell.STATE_NO_MOVE_BIT.FALL_BLOCK);
			int x = m_cellList.GetLength(0);
			int y = m_cellList.GetLength(1);
			for (int nowX = 0; nowX < x; ++nowX)
			{
				for (int nowY = 0; nowY < y; ++nowY)
				{
					MapCell cell = m_cellList[nowX, nowY];
					if (cell.IsMoveStatus(filter) == false) continue;
					result.Add(cell.GetHashCode(), cell);
				}
			}

			return result;
		}

		/// @brief マップのサイズを取得する.
		/// @return ゲームマップのサイズ.
		public MapCell.Position GetMapSize()
		{
			return new MapCell.Position(m_cellList.GetLength(0), m_cellList.GetLength(1));
		}

		/// @brief マップの要素数を取得する.
		/// @return ゲームマップのセルの総数.
		public int GetMapCellNum()
		{
			return (m_cellList.GetLength(0) * m_cellList.GetLength(1));
		}

		/// @brief 左下を原点として、プレッシャーによる加圧が一切ないゲームマップのセルサイズを取得する.
		/// @param [in] originCellPos	ゲームマップ座標の原点になるセル位置.
		/// @return プレッシャーによる加圧がないセルサイズ.
		public MapCell.Position GetNoPressureMapSize(MapCell.Position originCellPos)
		{
			// Scans the rightmost column from the top down, then each column to its left; the
			// first cell without a PressureBlock is the top-right free corner.
			int x = m_cellList.GetLength(0);
			int y = m_cellList.GetLength(1);

			// 右上から探索していき、プレッシャー圧がないセル情報を見つけ次第、そのセルのマップ座標を返す.
			for (int nowX = x - 1; 0 <= nowX; --nowX)
			{
				for (int nowY = y - 1; 0 <= nowY; --nowY)
				{
					MapCell cell = m_cellList[nowX, nowY];
					if (cell.IsUnit<PressureBlock>())
					{
						continue;
					}

					MapCell.Position cellPos = cell.GetPosition();
					cellPos.x++;
					cellPos.y++;
					// One is added to turn the corner index into a count. Example: a 15x13 grid
					// with no pressure and origin (0,0) returns (15,13).
					return cellPos - originCellPos;
				}
			}

			// サイズを見つけられないようなら失敗.
			return new MapCell.Position( -1, -1 );
		}

		/// @brief プレッシャーが加わっていないゲームマップセルの原点を取得する.
		/// @return プレッシャーが加わっていないゲームマップセルの原点.
		public MapCell.Position GetNoPressureOriginPos()
		{
			int x = m_cellList.GetLength(0);
			int y = m_cellList.GetLength(1);

			// Scans from (0,0) upwards, column by column; paired with GetNoPressureMapSize it
			// gives the free area's origin and size.
			for (int nowX = 0; nowX < x; ++nowX)
			{
				for (int nowY = 0; nowY < y; ++nowY)
				{
					MapCell cell = m_cellList[nowX, nowY];
					if (cell.IsUnit<PressureBlock>())
					{
						continue;
					}

					return cell.GetPosition();
				}
			}

			// 原点を見つけられないようなら失敗.
			return new MapCell.Position(-1, -1);
		}

		/// @brief ゲーム領域の内側かをチェックする.
		/// @param [in] cellPos  マップ座標のセル位置.
		public bool IsInnerGameArea(MapCell.Position cellPos)
		{
			int x = m_cellList.GetLength(0);
			int y = m_cellList.GetLength(1);
			// Half-open bounds: valid x runs from 0 to width-1 and valid y from 0 to height-1.
			return (0 <= cellPos.x && cellPos.x < x) && (0 <= cellPos.y && cellPos.y < y);
		}

		/// @brief ワールド座標のセルがゲーム内カメラ内に入っているか.
		/// @param [in] cellPos     チェック対象のセル座標情報.
		/// @return カメラに入っている場合はTrue.
		public bool IsInnerCameraArea(MapCell.Position cellPos)
		{
			UpdateFullScreenRect();
			// Inclusive on both ends, matching CellRect.
			return m_screenCellRect.xMin <= cellPos.x && cellPos.x <= m_screenCellRect.xMax
				&& m_screenCellRect.yMin <= cellPos.y && cellPos.y <= m_screenCellRect.yMax;
		}

		/// @brief 指定したセルをマップ内に収まるように調節する.
		/// @param [in] cellPos     調節するセルの情報.
		/// @return セルが調整した後の位置情報.
		public MapCell.Position FilterInnerCellPos(MapCell.Position cellPos)
		{
			int cellMaxX = m_cellList.GetLength(0);
			int cellMaxY = m_cellList.GetLength(1);

			// Each axis is clamped on its own; on a 15x13 grid, (-2,20) becomes (0,12).
			if (cellPos.x < 0)
			{
				cellPos.x = 0;
			}
			else if (cellMaxX <= cellPos.x)
			{
				cellPos.x = cellMaxX - 1;
			}

			if (cellPos.y < 0)
			{
				cellPos.y = 0;
			}
			else if (cellMaxY <= cellPos.y)
			{
				cellPos.y = cellMaxY - 1;
			}


			return cellPos;
		}

		/// @brief 指定セルの移動状態を返す.
		/// @param [in] cellPos     マップ座標のセル位置.
		/// @param [in] filter      移動可不可の状態から除きたいユニットの移動状態.
		/// @return 移動可能ならTrue.
		public bool IsMove(MapCell.Position cellPos, int filter = 0)
		{
			lock (this)
			{
				// セルがマップ内に存在しているかの検査.
				if ( IsInnerGameArea( cellPos ) == false ) return false;

				MapCell cell = m_cellList[cellPos.x, cellPos.y];
				// Off-grid cells already returned false. Filter bits are ignored: with status
				// HARD_BLOCK|BOMB and filter BOMB, HARD_BLOCK remains, so the result is false.
				int status = cell.GetStatus(MapCell.STATE_TYPE.NO_MOVE);
				if (filter != 0)
				{
					status &= ~filter; // 引数で渡された分は非検査状態に整形する.
				}
				
				return status == 0 ? true : false;
			}
		}

		/// @brief 指定セルのボム状態を返す.
		/// @param [in] cellPos マップ座標のセル位置.
		/// @return ボム情報は設置されようとしているか.
		public bool IsBomb( MapCell.Position cellPos )
		{
			lock (this)
			{
				// セルがマップ内に存在しているかの検査.
				if ( IsInnerGameArea( cellPos ) == false ) return false;
				
				MapCell cell = m_cellList[cellPos.x, cellPos.y];
				// Off-grid cells report false, not blocked.
				return cell.IsBombStatus();
			}
		}

		/// @brief ユニットが重複して登録されているかどうかを返す.
		/// @param [in] unit        ゲームユニット.
		/// @param [in] checkAll    マップ全体を探索するかどうか.
		/// @return 既に同じユニットインスタンスが登録されていることを示す.
		public bool IsDuplicateUnit(GameUnit unit, bool checkAll = true)
		{
			lock (this)
			{
				if (unit == null)
				{
					return false;
				}

				// With checkAll false, only the cell under the core position is tested, so a
				// registration left in another cell goes unnoticed.
				if (checkAll)
				{
					// マップ全体を検査するフラグだった場合は、マップ内を全部回って
					// 同じユニットインスタンスが登録されているかを検査する.
					int x = m_cellList.GetLength(0);
					int y = m_cellList.GetLength(1);
					for (int nowX = 0; nowX < x; ++nowX)
					{
						for (int nowY = 0; nowY < y; ++nowY)
						{
							MapCell cell = m_cellList[nowX, nowY];
							if (cell.IsUnitInstance(unit))
							{
								return true;
							}
						}
					}
				}
				else
				{
					// ユニットの中心位置からセル位置を算出する.
					MapCell.Position cellPos = GetCellPos(unit.GetCorePosition());
					MapCell cell = GetCell(cellPos);
					if (cell == null)
					{
						return false;
					}
					return cell.IsUnitInstance(unit);
				}

				return false;
			}
		}

		/// @brief ゲームマップのセル状態を更新する.
		/// @param [in] cell     マップ座標.
		/// @param [in] unit     対象のユニット.
		void UpdateCellState(MapCell cell, GameUnit unit)
		{
			lock (this)
			{
				// ハードブロックならば、周囲のセルもハードブロック情報を更新する.
				if ( Block.IsHardBlock(unit) )
				{
					UpdateNearCellHardState(cell);
				}
				
				// 移動情報を更新する.
				UpdateCellMoveState(cell);
				UpdateCellBombState(cell);
			}
		}

		/// @brief ハードブロック状態に変更があった場合、周囲のセルのハードセル情報を更新する.
		/// @param [in] cell     マップ座標.
		void UpdateNearCellHardState(MapCell cell)
		{
			lock (this)
			{
				MapCell.Position nowPos = cell.GetPosition();
				MapCell.Position[] nearPoss = new[] 
				{ 
					new MapCell.Position(nowPos.x - 1, nowPos.y), // 左.
					new MapCell.Position(nowPos.x + 1, nowPos.y), // 右.
					new MapCell.Position(nowPos.x, nowPos.y - 1), // 下.
					new MapCell.Position(nowPos.x, nowPos.y + 1), // 上.
				};
				
				// Matches nearPoss by index: the left neighbour gets RIGHT, the right neighbour
				// LEFT, the one below UP and the one above DOWN, each marking the wall on the side
				// facing this cell.
				int[] flagTable = new[] 
				{ 
					MapCell.STATE_DIR_BIT.RIGHT, MapCell.STATE_DIR_BIT.LEFT, 
					MapCell.STATE_DIR_BIT.UP, MapCell.STATE_DIR_BIT.DOWN 
				};
				
				MapCell.STATE_TYPE stype = MapCell.STATE_TYPE.HARD_LRUD;
				int length = nearPoss.Length;
				for (int i = 0; i < length; ++i)
				{
					MapCell.Position pos = nearPoss[i];
					if ( IsInnerGameArea( pos ) == false )
					{
						continue;
					}
					
					// ハードブロック情報を格納する.
					int flag = flagTable[i];
					MapCell nearCell = m_cellList[pos.x, pos.y];
					int code = nearCell.GetStatus(stype);
					nearCell.SetStatus(stype, code | flag);
				}
			}
		}

		/// @brief セルの上にいるユニットのタイプから、移動可状態を判定して疑似ハードブロック情報に格納する.
		/// @param [in] cell     マップ座標.
		void UpdateCellMoveState(MapCell cell)
		{
			lock (this)
			{
				// Cleared and rebuilt from all current units, so a removed unit's bit disappears
				// here.
				cell.SetStatus(MapCell.STATE_TYPE.NO_MOVE, 0);
				GameUnit[] units = cell.GetUnitAll();
				foreach (GameUnit unit in units)
				{
					BomType.UNIT_TYPE type = unit.GetUnitType();
					if (type == BomType.UNIT_TYPE.BLOCK)
					{
						// Any block type other than HARD or FALL counts as SOFT_BLOCK.
						Block block = unit as Block;
						if (block.GetBlockType() == Block.BLOCK_TYPE.HARD)
						{
							cell.SetStatus(MapCell.STATE_TYPE.NO_MOVE, 
							               cell.GetStatus(MapCell.STATE_TYPE.NO_MOVE) | MapCell.STATE_NO_MOVE_BIT.HARD_BLOCK);
						}
						else if (block.GetBlockType() == Block.BLOCK_TYPE.FALL)
						{
							cell.SetStatus(MapCell.STATE_TYPE.NO_MOVE, 
							               cell.GetStatus(MapCell.STATE_TYPE.NO_MOVE) | MapCell.STATE_NO_MOVE_BIT.FALL_BLOCK);
						}
						else
						{
							cell.SetStatus(MapCell.STATE_TYPE.NO_MOVE,
							               cell.GetStatus(MapCell.STATE_TYPE.NO_MOVE) | MapCell.STATE_NO_MOVE_BIT.SOFT_BLOCK);
						}
					}
					else if (type == BomType.UNIT_TYPE.BOMB)
					{
						cell.SetStatus(MapCell.STATE_TYPE.NO_MOVE, 
						               cell.GetStatus(MapCell.STATE_TYPE.NO_MOVE) | MapCell.STATE_NO_MOVE_BIT.BOMB);
					}
				}
			}
		}

		/// @brief セルの上にいるユニットのタイプから、ボム設置可能かを判定して疑似ハードブロック情報に格納する.
		/// @param [in] cell     マップ座標.
		void UpdateCellBombState(MapCell cell)
		{
			lock (this)
			{
				GameUnit[] units = cell.GetUnitAll();
				foreach (GameUnit unit in units)
				{
					BomType.UNIT_TYPE type = unit.GetUnitType();
					// Any block, bomb or item sets NO_BOMB to 1 and ends the scan; a cell with
					// none of them gets 0.
					if (type == BomType.UNIT_TYPE.BLOCK || type == BomType.UNIT_TYPE.BOMB || type == BomType.UNIT_TYPE.ITEM)
					{
						cell.SetStatus(MapCell.STATE_TYPE.NO_BOMB, 1);
						return;
					}
				}
				cell.SetStatus(MapCell.STATE_TYPE.NO_BOMB, 0);
			}
		}

		/// @brief セル情報の座標情報を,ワールド座標系矩形で返す.
		/// @param [in] cellX  マップ座標の横座標.
		/// @param [in] cellY  マップ座標の縦座標.
		/// @return 指定したセルのワールド座標系矩形情報.
		Rect CreateCellRect(int cellX, int cellY)
		{
			// Example: with rect min (-7.5,-6.5) and 1x1 cells, cell (2,3) gives
			// Rect(-5.5,-3.5,1,1).
			return new Rect( m_mapBaseInfo.rect.min.x + m_mapBaseInfo.cellSize.x * cellX, 
			                 m_mapBaseInfo.rect.min.y + m_mapBaseInfo.cellSize.y * cellY,
			                 m_mapBaseInfo.cellSize.x, m_mapBaseInfo.cellSize.y );
		}

		/// @brief メインカメラの画面に収まっているマップ座標のセルを更新する.
		void UpdateFullScreenRect()
		{
			Rect worldRect = GetUtility.GetFullScreenWorldRect();
			// Takes the screen's bottom-left and top-right corners without clamping, so the result
			// can extend past the grid.
			MapCell.Position minPos = GetCellPos( new Vector2(worldRect.xMin, worldRect.yMin) );
			MapCell.Position maxPos = GetCellPos( new Vector2(worldRect.xMax, worldRect.yMax) );
			m_screenCellRect = new CellRect(minPos, maxPos);
		}
	}
}
