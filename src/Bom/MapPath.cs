/*
 * Holds a route as an ordered list of Info entries plus a cursor, m_nowIndex, that marks the
 * current step. Each Info keeps its cell's world centre and the grid and world offsets to the
 * previous and next entries, so those offsets must be rebuilt with Info.Reset whenever an entry's
 * neighbours change. Add, Combine and Reverse do that rebuilding for the entries they touch. Next
 * and Back move the cursor, while GetNowInfo, GetNextInfo and GetBackInfo read around it and
 * return null past either end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    public class MapPath : LORBERIA.SystemBase
    {
        /// <summary>
        /// One route step. A missing neighbour is stored as zero offsets, not as null.
        /// </summary>
        public class Info
        {
            public MapCell cell;
            public MapCell.Position nextCellVec;
            public MapCell.Position backCellVec;
            public Vector3 nextWorldVec;
            public Vector3 backWorldVec;
            public Vector3 coreWorldPos;

            public Info(MapCell b, MapCell c, MapCell n)
            {
                cell = c;
                Reset(b, n);
            }
            /// <summary>
            /// Copies every field. The cell reference is shared, while the positions and vectors
            /// are structs and so become independent copies.
            /// </summary>
            public Info(Info copy)
            {
                cell = copy.cell;
                nextCellVec = copy.nextCellVec;
                backCellVec = copy.backCellVec;
                nextWorldVec = copy.nextWorldVec;
                backWorldVec = copy.backWorldVec;
                coreWorldPos = copy.coreWorldPos;
            }

            public void Reset(Info b, Info n)
            {
                MapCell n2 = n != null ? n.cell : null;
                MapCell b2 = b != null ? b.cell : null;
                Reset(b2, n2);
            }

            /// <summary>
            /// Offsets point from this cell to the neighbour. A cell at (3,4) with next at (4,4)
            /// gives nextCellVec (1,0), and nextWorldVec is the difference between the two rect
            /// centres.
            /// </summary>
            public void Reset(MapCell b, MapCell n)
            {
                coreWorldPos = cell.GetWorldRect().center;
                MapCell.Position cp = cell.GetPosition();

                if (n != null)
                {
                    Vector3 pos = n.GetWorldRect().center;
                    nextWorldVec = pos - coreWorldPos;
                    nextCellVec = n.GetPosition() - cp;
                }
                else
                {
                    nextWorldVec = Vector3.zero;
                    nextCellVec = MapCell.Position.zero;
                }

                if (b != null)
                {
                    Vector3 pos = b.GetWorldRect().center;
                    backWorldVec = pos - coreWorldPos;
                    backCellVec = b.GetPosition() - cp;
                }
                else
                {
                    backWorldVec = Vector3.zero;
                    backCellVec = MapCell.Position.zero;
                }
            }
        };

        List<Info> m_pathList;
        Map m_map;
        int m_nowIndex;

        public MapPath(Map map, int capacity = 10)
        {
            if (map == null)
            {
            }
            m_map = map;
            m_pathList = new List<Info>(capacity);
        }

        public bool Add(MapCell.Position cellPos)
        {
            lock (this)
            {
                // Cells outside the game area are refused, and the path stays unchanged.
                if (m_map.IsInnerGameArea(cellPos) == false)
                {
                    return false;
                }

                // 古い後方セルを弾く
                MapCell backCell = null;
                MapCell cell = m_map.GetCell(cellPos);
                Info info = GetInfo(m_pathList.Count - 1);
                if (info != null)
                {
                    // The current tail takes the new cell as its next neighbour and keeps the
                    // entry before it as its back. On an empty path there is no tail, so the new
                    // entry starts with no back.
                    info.Reset(GetInfoCell(m_pathList.Count - 2), cell);
                    backCell = info.cell;
                }

                Info newInfo = new Info(backCell, cell, null);
                m_pathList.Add(newInfo);
                return true;
            }
        }

        /// <summary>
        /// Splices in copies of addPath's entries. With toLast, entries after index are dropped and
        /// the copies are appended, so 5 entries with index 2 keep entries 0 to 2 and then append.
        /// Otherwise, entries before index are dropped, the copies are prepended in order, and the
        /// cursor is shifted so it stays on the same entry.
        /// </summary>
        public void Combine(MapPath addPath, bool toLast = true, int index = 0)
        {
            lock (this)
            {
                if (addPath == null)
                {
                    return;
                }
                int startIndex = 0;
                int addNum = addPath.GetPathNum();
                if (toLast == true)
                {
                    for (int i = m_pathList.Count - 1; index < i; i--)
                    {
                        m_pathList.RemoveAt(i);
                    }

                    startIndex = m_pathList.Count;
                    for (int i = 0; i < addNum; i++)
                    {
                        Info copyInfo = addPath.GetInfo(i);
                        m_pathList.Add(new Info(copyInfo));
                    }
                }
                else
                {
                    for (int i = index - 1; 0 <= i; i--)
                    {
                        m_pathList.RemoveAt(i);
                    }

                    startIndex = addPath.GetPathNum();
                    for (int i = addNum - 1; 0 <= i; i--)
                    {
                        Info copyInfo = addPath.GetInfo(i);
                        m_pathList.Insert(0, new Info(copyInfo));
                    }
                    // Example: with cursor 3, index 2 and four added entries, removing two entries
                    // moves the cursor's entry to 1 and inserting four moves it to 5, which
                    // matches 3 + 4 - 2 = 5.
                    m_nowIndex += startIndex - index;
                }
                // Relinks the seam: startIndex is the first entry after the join and startIndex -
                // 1 is the last entry before it. The bounds checks cover joins at either end of
                // the list.
                if (startIndex < m_pathList.Count)
                {
                    m_pathList[startIndex].Reset(GetInfo(startIndex - 1), GetInfo(startIndex + 1));
                }
                startIndex--;
                if (0 <= startIndex)
                {
                    m_pathList[startIndex].Reset(GetInfo(startIndex - 1), GetInfo(startIndex + 1));
                }
            }
        }

        /// <summary>
        /// List.RemoveAt throws for an out-of-range index. The cursor is clamped to the new count,
        /// or moved back one when the removed entry sat before it.
        /// </summary>
        public void Remove(int index)
        {
            lock (this)
            {
                m_pathList.RemoveAt(index);
                if (m_pathList.Count < m_nowIndex)
                {
                    m_nowIndex = m_pathList.Count;
                }
                else if (index < m_nowIndex)
                {
                    m_nowIndex--;
                }
            }
        }

        /// <summary>
        /// After the order is reversed, every entry is Reset so that its back and next offsets swap
        /// to match.
        /// </summary>
        public void Reverse()
        {
            m_pathList.Reverse();
            int num = m_pathList.Count;
            for(int i = 0; i < num; i++)
            {
                int back = i - 1;
                int next = i + 1;
                Info backInfo = null;
                Info nextInfo = null;
                if (0 <= back)
                {
                    backInfo = m_pathList[back];
                }
                if(next < num)
                {
                    nextInfo = m_pathList[next];
                }
                Info myInfo = m_pathList[i];
                myInfo.Reset(backInfo, nextInfo);
            }
        }

        /// <summary>
        /// Rewinds the cursor only; the entries are kept.
        /// </summary>
        public void Reset()
        {
            m_nowIndex = 0;
        }

        public void Clear()
        {
            lock (this)
            {
                m_pathList.Clear();
                m_nowIndex = 0;
            }
        }

        /// <summary>
        /// Returns true only if the new cursor still has a next entry, and advances either way.
        /// With 4 entries, cursor 1 gives true and moves to 2, then cursor 2 gives false and moves
        /// to 3. The cursor can move past the end, where GetNowInfo returns null.
        /// </summary>
        public bool Next()
        {
            bool isMove = m_nowIndex < (GetPathNum() - 2);
            m_nowIndex++;
            return isMove;
        }

        /// <summary>
        /// Returns whether the cursor was past the first entry. The cursor stops at -1, where
        /// GetNowInfo returns null and GetNextInfo returns the first entry.
        /// </summary>
        public bool Back()
        {
            bool isMove = 0 < m_nowIndex;
            m_nowIndex--;
            if(m_nowIndex < 0)
            {
                m_nowIndex = -1;
            }
            return isMove;
        }

        // 情報取得
        public Info GetInfo(int index)
        {
            lock (this)
            {
                if (index < 0 || m_pathList.Count <= index)
                {
                    return null;
                }
                return m_pathList[index];
            }
        }

        public Info GetNowInfo() { { return GetInfo(m_nowIndex); } }
        public Info GetNextInfo() { return GetInfo(m_nowIndex + 1); }
        public Info GetBackInfo() { return GetInfo(m_nowIndex - 1); }

        public int GetNowIndex()
        {
            lock (this)
            {
                return m_nowIndex;
            }
        }
        
        public int GetPathNum()
        {
            lock (this)
            {
                return m_pathList.Count;
            }
        }

        private MapCell GetInfoCell(int index)
        {
            lock (this)
            {
                if (index < 0 || m_pathList.Count <= index)
                {
                    return null;
                }
                return m_pathList[index].cell;
            }
        }
    }
}
