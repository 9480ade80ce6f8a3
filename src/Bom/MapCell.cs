/*
 * Models one map grid cell: its integer position, its world-space rectangle, the game units placed
 * on it, and three integer status words keyed by STATE_TYPE. Units are kept in insertion order in
 * a list, and every change to that list clears m_isUnitCache, which IsUnit and IsUnitKey fill
 * lazily with yes/no answers per class key. IsMoveStatus, IsBombStatus and IsHardBlockDirStatus
 * read the status words as bit masks, and STATE_NO_MOVE_BIT and STATE_DIR_BIT supply values for
 * those masks. Accessors that touch the unit list or the status words take lock(this), so callers
 * that lock the same cell are serialised.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    public class MapCell : LORBERIA.SystemBase
    {
        /// <summary>
        /// Integer grid coordinate used as a cell address. Arithmetic with Unity vectors truncates
        /// their components toward zero, so Position(2,3) + Vector2(1.7f,-0.9f) gives (3,3).
        /// </summary>
        public struct Position
        {
            public int x;
            public int y;

            public Position(int posX, int posY)
            {
                this.x = posX;
                this.y = posY;
            }

            public Vector2 ToVector2() { return new Vector2((int)x, (int)y); }
            public Vector3 ToVector3() { return new Vector3((int)x, (int)y, 0); }

            /// <summary>
            /// Manhattan distance from the origin, so (-2,3) gives 2 + 3 = 5.
            /// </summary>
            public int Length() { return (x < 0 ? -x : x) + (y < 0 ? -y : y); }

            public override int GetHashCode() { return base.GetHashCode(); }
            /// <summary>
            /// Matches only another boxed Position with equal x and y; null or any other type gives
            /// false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is MapCell.Position))
                {
                    return false;
                }
                else
                {
                    MapCell.Position p = (MapCell.Position)obj;
                    return x == p.x && y == p.y;
                }
            }

            public static readonly Position zero = new Position(0, 0);
            public static readonly Position up = new Position(0, 1);
            public static readonly Position down = new Position(0, -1);
            public static readonly Position left = new Position(-1, 0);
            public static readonly Position right = new Position(1, 0);
            public static readonly Position one = new Position(1,1);
            public static readonly Position minus = new Position(-1,-1);

            //座標演算
            public static Position operator +(Position p1, Position p2) { return new Position(p1.x + p2.x, p1.y + p2.y); }
            public static Position operator +(Position p, Vector2 v) { return new Position(p.x + (int)v.x, p.y + (int)v.y);}
            public static Position operator +(Vector2 v, Position p) { return new Position(p.x + (int)v.x, p.y + (int)v.y); }
            public static Position operator +(Position p, Vector3 v) { return new Position(p.x + (int)v.x, p.y + (int)v.y); }
            public static Position operator +(Vector3 v, Position p) { return new Position(p.x + (int)v.x, p.y + (int)v.y); }
            public static Position operator -(Position p1, Position p2) { return new Position(p1.x - p2.x, p1.y - p2.y); }
            public static Position operator -(Position p, Vector2 v) { return new Position(p.x - (int)v.x, p.y - (int)v.y); }
            /// <summary>
            /// Vector-minus-Position subtracts the position from the truncated vector, so
            /// Vector2(5,5) - Position(2,1) gives (3,4).
            /// </summary>
            public static Position operator -(Vector2 v, Position p) { return new Position((int)v.x - p.x, (int)v.y - p.y); }
            public static Position operator -(Position p, Vector3 v) { return new Position(p.x - (int)v.x, p.y - (int)v.y); }
            public static Position operator -(Vector3 v, Position p) { return new Position((int)v.x - p.x, (int)v.y - p.y); }
            /// <summary>
            /// Field-wise comparison that agrees with Equals.
            /// </summary>
            public static bool operator ==(Position p1, Position p2) { return p1.x == p2.x && p1.y == p2.y; }
            public static bool operator !=(Position p1, Position p2) { return p1.x != p2.x || p1.y != p2.y; }
        }

        /// <summary>
        /// Keys of the status words in m_statusList. MAX_NUM only counts the real entries, and the
        /// constructor does not seed it.
        /// </summary>
        public enum STATE_TYPE
        {
            NO_MOVE = 0,
            NO_BOMB,
            HARD_LRUD,
            MAX_NUM
        }
        /// <summary>
        /// Single-bit masks that can be OR-ed into the NO_MOVE word or passed as an IsMoveStatus
        /// filter. NON is the empty mask.
        /// </summary>
        public class STATE_NO_MOVE_BIT
        {
            public static readonly int NON = 0;
            public static readonly int BOMB = 1 << 0;
            public static readonly int SOFT_BLOCK = 1 << 1;
            public static readonly int HARD_BLOCK = 1 << 2;
            public static readonly int FALL_BLOCK = 1 << 3;
        }
        /// <summary>
        /// Single-bit direction masks for the HARD_LRUD word, tested by IsHardBlockDirStatus.
        /// </summary>
        public class STATE_DIR_BIT
        {
            public static readonly int DOWN = 1 << 0;
            public static readonly int UP = 1 << 1;
            public static readonly int RIGHT = 1 << 2;
            public static readonly int LEFT = 1 << 3;
        }

        protected Position m_pos = new Position();
        protected Rect m_worldRect = new Rect();
        protected List<GameUnit> m_unitList;
        protected Dictionary<STATE_TYPE, int> m_statusList;
        /// <summary>
        /// Per-class-key answers from IsUnit and IsUnitKey. Every unit-list change empties it, so a
        /// cached answer never outlives the list it was computed from.
        /// </summary>
        protected Dictionary<int, bool> m_isUnitCache;

        // コンストラクタ
        public MapCell(int x, int y, Rect r)
        {
            m_pos.x = x;
            m_pos.y = y;
            m_worldRect = r;
            m_unitList = new List<GameUnit>(3);
            m_isUnitCache = new Dictionary<int, bool>(10);
            // GetStatus and the Is*Status checks read through the dictionary indexer, which throws
            // on a missing key, so each STATE_TYPE below MAX_NUM is seeded here with 0 (no flags).
            m_statusList = new Dictionary<STATE_TYPE, int>((int)STATE_TYPE.MAX_NUM);
            for (int i = 0; i < (int)STATE_TYPE.MAX_NUM; i++)
            {
                m_statusList.Add((STATE_TYPE)i, 0);
            }
        }

        // 情報取得
        public Position GetPosition() { return m_pos; }
        public Rect GetWorldRect() { return m_worldRect; }
        /// <summary>
        /// Maps a world point to its fraction of this cell's rect. With min (10,20), size (2,4) and
        /// point (11,23), the result is (0.5,0.75). Points outside the rect give values below 0 or
        /// above 1, and a zero-size rect yields infinity or NaN under float division.
        /// </summary>
        public Vector2 GetWorldPosRatio(Vector2 worldPos)
        {
            lock (this)
            {
                Vector2 v2 = worldPos - m_worldRect.min;
                return new Vector2(v2.x / m_worldRect.size.x, v2.y / m_worldRect.size.y);
            }
        }

        // マップでのオブジェクト管理（外部からは参照だけしてキャンセルなどはできないようにする）
        public bool AddUnit(GameUnit unit)
        {
            lock (this)
            {
                // A unit that is already present is rejected with false, and the cache is left
                // alone because the list has not changed.
                if (m_unitList.Contains(unit))
                {
                    return false;
                }
                m_isUnitCache.Clear();
                m_unitList.Add(unit);
                return true;
            }
        }

        public bool RemoveUnit(GameUnit unit)
        {
            lock (this)
            {
                // The cache is cleared even when the unit is absent; the result is List.Remove's
                // found flag.
                m_isUnitCache.Clear();
                return m_unitList.Remove(unit);
            }
        }

        public void RemoveUnitAt(int index)
        {
            lock (this)
            {
                // Out-of-range indices, including negative ones, are ignored without error.
                if (index < 0 || m_unitList.Count <= index)
                {
                    return;
                }
                m_isUnitCache.Clear();
                m_unitList.RemoveAt(index);
            }
        }

        public void ClearUnit()
        {
            lock (this)
            {
                m_unitList.Clear();
                m_isUnitCache.Clear();
            }
        }

        /// <summary>
        /// Returns a new array of every unit that is a T, subclasses included, in list order. An
        /// empty cell gives an empty array.
        /// </summary>
        public T[] GetUnitAll<T>() where T : GameUnit
        {
            lock (this)
            {
                List<T> resList = new List<T>();

                foreach (GameUnit unit in m_unitList)
                {
                    if (unit is T)
                    {
                        resList.Add((T)unit);
                    }
                }
                return resList.ToArray();
            }
        }

        /// <summary>
        /// Snapshot copy of the whole list, so callers can iterate it while units are added or
        /// removed.
        /// </summary>
        public GameUnit[] GetUnitAll()
        {
            lock (this)
            {
                List<GameUnit> resList = new List<GameUnit>();

                foreach (GameUnit unit in m_unitList)
                {
                    resList.Add(unit);
                }
                return resList.ToArray();
            }
        }

        /// <summary>
        /// index counts only matching units. With [bomb, player, bomb], GetUnit&lt;Bomb&gt;(1)
        /// skips the first bomb and returns the second. Too few matches, or a negative index (which
        /// never counts down to 0), give null.
        /// </summary>
        public T GetUnit<T>(int index = 0) where T : GameUnit
        {
            lock (this)
            {
                foreach (GameUnit unit in m_unitList)
                {
                    if (unit is T)
                    {
                        // index回数分は必ずスキップする
                        if (index == 0)
                        {
                            return (T)unit;
                        }
                        index--;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same skip-counting as GetUnit&lt;T&gt;, but a unit matches when its GetClassKey() equals
        /// classKey instead of passing a type test.
        /// </summary>
        public GameUnit GetUnitKey(int classKey, int index = 0)
        {
            lock (this)
            {
                foreach (GameUnit unit in m_unitList)
                {
                    if (unit.GetClassKey() == classKey)
                    {
                        // index回数分は必ずスキップする
                        if (index == 0)
                        {
                            return unit;
                        }
                        index--;
                    }
                }
                return null;
            }
        }

        public GameUnit GetUnitAt(int index = 0)
        {
            lock (this)
            {
                if (index < 0 || m_unitList.Count <= index)
                {
                    return null;
                }
                return m_unitList[index];
            }
        }

        public int GetUnitNum()
        {
            lock (this)
            {
                return m_unitList.Count;
            }
        }
        public int GetUnitNum<T>() where T : GameUnit
        {
            lock (this)
            {
                int count = 0;
                foreach (GameUnit unit in m_unitList)
                {
                    if (unit is T)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public bool IsUnit<T>() where T : GameUnit
        {
            lock (this)
            {
                bool isExist = false;
                // The cache entry under this key is shared with IsUnitKey, so whichever of the two
                // methods fills it first decides what both return until the list next changes.
                int classKey = GetUtility.GetClassKey<T>();

                // キャッシュから取り出せた場合はそのまま情報を返す
                if (m_isUnitCache.TryGetValue(classKey, out isExist))
                {
                    return isExist;
                }

                // 確認処理
                foreach (GameUnit unit in m_unitList)
                {
                    if (unit is T)
                    {
                        isExist = true;
                        break;
                    }
                }
                // キャッシュに格納
                m_isUnitCache.Add(classKey, isExist);

                return isExist;
            }
        }

        /// <summary>
        /// Key-based twin of IsUnit&lt;T&gt; that reads and fills the same cache. MapSearch calls
        /// it to price cells by the units on them.
        /// </summary>
        public bool IsUnitKey(int classKey)
        {
            lock (this)
            {
                bool isExist = false;

                // キャッシュから取り出せた場合はそのまま情報を返す
                if (m_isUnitCache.TryGetValue(classKey, out isExist))
                {
                    return isExist;
                }

                // 確認処理
                foreach (GameUnit unit in m_unitList)
                {
                    if (unit.GetClassKey() == classKey)
                    {
                        isExist = true;
                        break;
                    }
                }
                // キャッシュに格納
                m_isUnitCache.Add(classKey, isExist);

                return isExist;
            }
        }

        /// <summary>
        /// Looks for this exact unit using the == operator, not by type or key. Null is never
        /// reported as present.
        /// </summary>
        public bool IsUnitInstance(GameUnit unit)
        {
            lock (this)
            {
                if (unit == null)
                {
                    return false;
                }

                foreach (GameUnit myUnit in m_unitList)
                {
                    if (myUnit == unit)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // セルの状態管理
        public void SetStatus(STATE_TYPE type, int flag)
        {
            lock (this)
            {
                m_statusList[type] = flag;
            }
        }

        public int GetStatus(STATE_TYPE type)
        {
            lock (this)
            {
                return m_statusList[type];
            }
        }

        /// <summary>
        /// True when no NO_MOVE bit survives once the filter bits are masked out. With NO_MOVE =
        /// BOMB|SOFT_BLOCK (3), filter BOMB (1) leaves 2 and gives false, while filter 3 leaves 0
        /// and gives true. Filter 0 masks nothing.
        /// </summary>
        public bool IsMoveStatus(int filter = 0)
        {
            lock (this)
            {
                int flag = m_statusList[STATE_TYPE.NO_MOVE];
                if (filter != 0)
                {
                    flag &= ~filter;
                }
                return (flag == 0);
            }
        }

        /// <summary>
        /// Any non-zero NO_BOMB value, whatever its bits, makes this false.
        /// </summary>
        public bool IsBombStatus()
        {
            lock (this)
            {
                return m_statusList[STATE_TYPE.NO_BOMB] == 0;
            }
        }

        // 指定方向からのハードブロック侵入ができないかどうか
        public bool IsHardBlockDirStatus(int dir)
        {
            lock (this)
            {
                // With HARD_LRUD = UP|LEFT (10), dir LEFT (8) gives true and dir RIGHT (4) gives
                // false. A dir holding several bits is true if any one of them is set.
                return 0 < (m_statusList[STATE_TYPE.HARD_LRUD] & dir);
            }
        }
    }
}
