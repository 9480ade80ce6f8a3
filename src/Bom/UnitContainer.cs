/*
 * Registers GameUnit objects by unit type, keying each unit inside its type bucket by its
 * GetHashCode, and hands out read-only list snapshots per type. Snapshots are cached per type:
 * slot 0 holds the full list, and each GetTypeListFilter<T> result sits in a slot keyed by the
 * hash of T's name. Add and Remove call SetDirty, which raises the type's dirty flag and drops
 * that type's cached snapshots, so the next Get builds fresh ones; the flag stays up until
 * ClearDirty or Clear. Every member locks this instance, and the nested calls into SetDirty
 * re-enter the same lock.
 */
using System;
using System.Collections.Generic;

namespace Bom
{
    /// <summary>
    /// GameUnit用のコンテナクラス
    /// </summary>
    public class UnitContainer : LORBERIA.SystemBase
    {
        /// <summary>
        /// 格納用データ
        /// </summary>
        private Dictionary<int, Dictionary<int, GameUnit>> m_container = new Dictionary<int, Dictionary<int, GameUnit>>();
        /// <summary>
        /// ダーティフラグ
        /// </summary>
        private Dictionary<int, bool> m_dirtyFlagList = new Dictionary<int, bool>();
        /// <summary>
        /// コレクションのキャッシュをキャッシュ
        /// </summary>
        private Dictionary<int, Dictionary<int, IList<GameUnit>>> m_readonlyDataListCache = new Dictionary<int, Dictionary<int, IList<GameUnit>>>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UnitContainer(){
        }



        /// <summary>
        /// 空のデータリストの場合に返却する
        /// </summary>
        private static readonly List<GameUnit> EMPTY_DATA_LIST = new List<GameUnit>();

        /// <summary>
        /// 格納する
        /// </summary>
        /// <param name="unit">格納データ</param>
        public void Add(GameUnit unit)
        {
            lock (this)
            {
                // Keyを取得
                int typekey = (int)unit.GetUnitType();

                Dictionary<int, GameUnit> itemList = null;
                // Identity within a type is GetHashCode, so adding the same unit twice, or a
                // different unit with an equal hash, leaves the bucket unchanged.
                int code = unit.GetHashCode();
                m_container.TryGetValue(typekey, out itemList);
                // なかったら作る
                if (itemList == null)
                {
                    // 存在しない
                    itemList = new Dictionary<int, GameUnit>();
                    // The first unit of a type creates its bucket; SetDirty then flags the type
                    // and discards any snapshot cached for it.
                    itemList.Add(code, unit);
                    m_container.Add(typekey, itemList);
                    SetDirty(typekey);
                    return;
                }
                // すでに存在しているなら抜ける
                if (itemList.ContainsKey(code))
                {
                    // A duplicate returns without dirtying, so existing snapshots stay valid.
                    return;
                }

                itemList.Add(code, unit);
                SetDirty(typekey);
            }
        }

        /// <summary>
        /// 格納情報を削除する
        /// </summary>
        /// <param name="unit">削除対象ユニット</param>
        public void Remove(GameUnit unit)
        {
            lock (this)
            {
                // Keyを取得
                int typekey = (int)unit.GetUnitType();

                Dictionary<int, GameUnit> itemList = null;

                m_container.TryGetValue(typekey, out itemList);

                // A type with no bucket has nothing to remove, and no dirty flag is raised.
                if (itemList == null)
                {
                    // 存在しない
                    return;
                }

                // The type is dirtied even when the unit was not in the bucket. An emptied bucket
                // stays in m_container, so GetTypeList then caches and returns an empty list of
                // its own instead of the shared empty list.
                itemList.Remove(unit.GetHashCode());
                SetDirty(typekey);
            }
        }

        /// <summary>
        /// すべての格納ユニットを削除する
        /// </summary>
        public void DestroyAllUnit()
        {
            lock (this)
            {
                // 現メンバ処理用のkeyを保存
                List<int> keyList = new List<int>(m_container.Count);
                // Keys at both levels are copied into lists first, so the loops never enumerate a
                // live dictionary while units are being deactivated and destroyed.
                foreach (int typekey in m_container.Keys)
                {
                    keyList.Add(typekey);
                }

                foreach (int code in keyList)
                {
                    var itemList = m_container[code];

                    // 現メンバ処理用のkeyを保存
                    List<int> metuboukeyList = new List<int>(m_container.Count);
                    foreach (int key in itemList.Keys)
                    {
                        metuboukeyList.Add(key);
                    }

                    foreach (int key in metuboukeyList)
                    {
                        GameUnit unit = itemList[key];
                        // Deactivation takes effect at once, while Unity carries out the destroy
                        // later in the frame.
                        unit.gameObject.SetActive(false);
                        UnityEngine.Object.DestroyObject(unit.gameObject);
                    }

                }

                // コンテナクリア
                Clear();
            }
        }

        /// <summary>
        /// 格納情報をクリアする
        /// </summary>
        public void Clear()
        {
            // Dirty flags go along with the units, so GetDirty reports false for every type
            // afterwards, even right after DestroyAllUnit.
            lock (this)
            {
                m_container.Clear();
                m_readonlyDataListCache.Clear();
                m_dirtyFlagList.Clear();
            }
        }

        /// <summary>
        /// 該当の型の格納情報に更新があるか
        /// </summary>
        /// <param name="type">取得したいユニット型</param>
        /// <returns>格納情報に更新があるかどうか</returns>
        public bool GetDirty(BomType.UNIT_TYPE type)
        {
            lock (this)
            {
                int code = (int)type;

                // A present flag means Add or Remove touched the type since the last ClearDirty or
                // Clear; stored values are always true, so only presence matters.
                if (m_dirtyFlagList.ContainsKey(code) == false)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 格納情報のダーティフラグをクリアする
        /// </summary>
        public void ClearDirty()
        {
            lock (this)
            {
                // Clears the flags of all types at once but keeps the cached snapshots, which stay
                // valid because only Add and Remove change contents.
                m_dirtyFlagList.Clear();
            }
        }

        /// <summary>
        /// ユニットコンテナからユニットリストを取得する
        /// </summary>
        /// <param name="type">取得したいユニット型</param>
        /// <returns>ユニットリスト</returns>
        public IList<GameUnit> GetTypeList(BomType.UNIT_TYPE type)
        {
            lock (this)
            {
                int code = (int)type;

                Dictionary<int, GameUnit> collection = null;
                m_container.TryGetValue(code, out collection);

                if (collection == null)
                {
                    // A type that was never added gets a new read-only wrapper over the shared
                    // static empty list.
                    return EMPTY_DATA_LIST.AsReadOnly();
                }

                IList<GameUnit> readonlyDataList = null;

                Dictionary<int, IList<GameUnit>> readonlyDataListCacheMap = null;

                if (m_readonlyDataListCache.ContainsKey(code))
                {
                    m_readonlyDataListCache.TryGetValue(code, out readonlyDataListCacheMap);

                    if (readonlyDataListCacheMap != null)
                    {
                        // Slot 0 of the per-type map holds the unfiltered list; the other slots
                        // hold filtered ones.
                        readonlyDataListCacheMap.TryGetValue(0, out readonlyDataList);
                    }
                }

                if(readonlyDataList == null){
                    if (readonlyDataListCacheMap == null)
                    {
                        // The per-type map is created on first use, or rebuilt here after SetDirty
                        // has removed it.
                        readonlyDataListCacheMap = new Dictionary<int, IList<GameUnit>>();
                        m_readonlyDataListCache.Add(code, readonlyDataListCacheMap);
                    }

                    // NOTE: linqとかBeginInvoke使うと上手くいかないのでわざわざ書いています。
                    readonlyDataList = new List<GameUnit>(collection.Values).AsReadOnly();

                    // The snapshot copies the values as they are now, so a list already handed out
                    // does not change on later Add or Remove calls. For example, after Add(A) a
                    // call returns [A]; after Add(B) that list still holds only A, and the next
                    // call builds and caches [A, B].
                    readonlyDataListCacheMap.Add(0, readonlyDataList);
                }
              

                if (readonlyDataList == null)
                {
                    return EMPTY_DATA_LIST.AsReadOnly();
                }

                return readonlyDataList;
            }
        }

        /// <summary>
        /// ユニットリストから、指定のサブタイプのユニットを取得する
        /// </summary>
        /// <param name="type">取得したいユニット型</param>
        /// <typeparam name="T">取得したいサブクラス</typeparam>
        /// <returns>変更タイミングごとのユニットリスト</returns>
        public IList<GameUnit> GetTypeListFilter<T>(BomType.UNIT_TYPE type) where T : GameUnit
        {
            lock (this)
            {
                int code = (int)type;

                Dictionary<int, GameUnit> collection = null;
                m_container.TryGetValue(code, out collection);

                if (collection == null)
                {
                    return EMPTY_DATA_LIST.AsReadOnly();
                }

                // サブクラスの型判定コード
                int classcode = typeof(T).ToString().GetHashCode();

                // This filter's cache slot is the hash of T's type name computed just above, kept
                // beside slot 0 in the same per-type map.
                IList<GameUnit> readonlyDataList = null;
                
                Dictionary<int, IList<GameUnit>> readonlyDataListCacheMap = null;

                if (m_readonlyDataListCache.ContainsKey(code))
                {
                    m_readonlyDataListCache.TryGetValue(code, out readonlyDataListCacheMap);

                    if (readonlyDataListCacheMap != null)
                    {
                        readonlyDataListCacheMap.TryGetValue(classcode, out readonlyDataList);
                    }
                }

                if (readonlyDataList == null)
                {
                    List<GameUnit> unitList = new List<GameUnit>();

                    foreach (var pair in collection)
                    {
                        GameUnit unit = pair.Value as GameUnit;
                        

                        // The is test also accepts subclasses of T, so a filter on a base class
                        // includes its derived units.
                        if (unit is T)
                        {
                            unitList.Add(unit);
                        }
                    }

                    readonlyDataList = unitList.AsReadOnly();
                    
                    if (readonlyDataListCacheMap == null)
                    {
                        readonlyDataListCacheMap = new Dictionary<int, IList<GameUnit>>();
                        m_readonlyDataListCache.Add(code, readonlyDataListCacheMap);
                    }

                    // Stays cached for this T until an Add or Remove of this unit type drops the
                    // whole per-type map.
                    readonlyDataListCacheMap.Add(classcode, readonlyDataList);
                }

                if (readonlyDataList == null)
                {
                    return EMPTY_DATA_LIST.AsReadOnly();
                }

                return readonlyDataList;
            }
        }

        /// <summary>
        /// ダーティフラグを設定する
        /// </summary>
        /// <param name="type">ユニット型</param>
        /// <param name="classType">ユニットサブクラス型</param>
        private void SetDirty(int type, int classType = 0)
        {
            lock (this)
            {
                if (m_dirtyFlagList.ContainsKey(type) == false)
                {
                    // The flag stays true until ClearDirty or Clear; repeated changes add nothing.
                    m_dirtyFlagList.Add(type, true);
                }

                // With classType 0 the whole per-type map is dropped, unfiltered and filtered
                // snapshots alike; with a class hash, only that slot and slot 0 are removed, and
                // other filters stay cached.
                if (classType == 0)
                {
                    // 同じ型のキャッシュはクリアしておく
                    m_readonlyDataListCache.Remove(type);
                }
                else
                {
                    // classtypeがある場合はそのキャッシュをクリアとALLを初期化しておく
                    Dictionary<int, IList<GameUnit>> readonlyDataListCacheMap = null;

                    m_readonlyDataListCache.TryGetValue(type, out readonlyDataListCacheMap);

                    if (readonlyDataListCacheMap != null)
                    {
                        readonlyDataListCacheMap.Remove(classType);
                        readonlyDataListCacheMap.Remove(0);
                    }
                }
            }
        }
    }
}
