/*
 * Spawns blocks at random onto map cells at the start of a stage, up to a configured count. Each
 * level entry in m_settingLevelList holds an inner item list and a min/max spawn count. Awake puts
 * the inspector values in front of that list. OnEventStart, and OnEventUpdate for random or
 * network stages, pick a level through ResetSetting. ResetSetting then calls InitializeParam,
 * which cleans the pop prefabs, items and positions and collects the cells where characters and
 * players appear. OnEventUpdate runs one spawning pass and then disables the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    public class BlockPopEvent : UnitEvent
    {
        //========================================================
        // SerializeField Parameters
        [SerializeField]
        private PopData[] m_popList = null;
        [SerializeField]
        private ItemData[] m_innerBlockItemList = null;
        [SerializeField]
        private LevelData[] m_settingLevelList = null;
        [SerializeField]
        private GameObject[] m_popPositionList = null;
        [SerializeField]
        private int m_popLottery = 50;
        [SerializeField]
        private int m_popNumMin = 50;
        [SerializeField]
        private int m_popNumMax = 70;
        [SerializeField]
        private int m_settingLevel = -1;
        [SerializeField]
        private Color m_editorColor = Color.white;
        [SerializeField]
        private GameObject[] m_fixPopPositionList = null;

        //========================================================
        // private Fields
        //========================================================
        private List<MapCell.Position> m_noPopCellPosList = new List<MapCell.Position>();
        /// <summary>
        /// Guards the append of the fixed positions so that repeated InitializeParam calls (each
        /// ResetSetting) add them only once.
        /// </summary>
        private bool m_isFixPopPositionMerged = false;

        //========================================================
        // MonoBehaviour Methods
        //========================================================
        public BlockPopEvent()
        { }

        #region Unity Events

        protected override void Awake()
        {
            base.Awake();

            this.m_InitializeEvent = true;
            //========================================================
            // 1レベル目のデータを追加
            List<LevelData> list = new List<LevelData>();
            // Built from the inspector values so that GetLevelData(-1) returns it at index 0,
            // ahead of the designer-defined levels.
            list.Add(new LevelData(
                m_innerBlockItemList,
                m_popNumMin, m_popNumMax
                ));
            foreach (LevelData data in m_settingLevelList)
            {
                list.Add(data);
            }
            m_settingLevelList = list.ToArray();
        }

        protected override void OnEventStart()
        {
            // ResetSetting also runs InitializeParam; the else branch keeps the inspector values
            // and only cleans them.
            if (0 <= m_settingLevel)
            {
                ResetSetting(m_settingLevel);
            }
            else
            {
                InitializeParam();
            }
        }

        protected override void OnEventUpdate()
        {
            if (IsPause())
            {
                return;
            }
            CommonWork comwork = BomGameEngine.GetCommonWork();
            // Waits without disabling until the map, play data and scene block exist, so the spawn
            // retries next frame.
            if (comwork == null || comwork.Map == null || comwork.PlayData == null || GetCurrentSceneBlock() == null)
            {
                return;
            }

            if (BomGameEngine.GetCommonWork().PlayData.isRandomStage)
            {
                // Random stages always use level 2, which is stored at index 3 or clamped to the
                // last entry.
                ResetSetting(2);
            }

            NetBattleManager network = BomGameEngine.GetInstance().GetNetBattleManager();
            if (network != null && network.IsNetworkBattle())
            {
                // In a network battle, nothing happens until a matching group is known; then its
                // map level overrides any earlier choice.
                if (comwork.PlayData.matchingGroup == null) return;
                ResetSetting(comwork.PlayData.matchingGroup.MapLevel);
            }

            Map map = comwork.Map;
            // The fixed positions were appended last in InitializeParam, so their cells are
            // expected at the tail of this list.
            List<MapCell.Position> placeList = map.ConvertCellPositionList(m_popPositionList);
            if (placeList == null || placeList.Count == 0)
            {
                DestroyUnitGameObject();
                return;
            }

            // 固定位置
            List<MapCell.Position> fixPopPosList = map.ConvertCellPositionList(m_fixPopPositionList);
            // Indices at or above this count are treated as fixed positions, e.g. 10 places with 3
            // fixed gives 7, so i = 7..9 count as fixed.
            int unFixPopPosNum = placeList.Count - fixPopPosList.Count;

            int popNum = 0;
            // Repeats whole passes over the remaining places until one of the exit checks below is
            // met.
            while (0 < m_popList.Length)
            {
                for (int i = placeList.Count - 1; 0 <= i; i--)
                {
                    if (m_popNumMax <= popNum)
                    {
                        break;
                    }
                    // Random.Range with int arguments excludes the upper bound, so this picks any
                    // pop entry.
                    int index = UnityEngine.Random.Range(0, m_popList.Length);
                    PopData data = m_popList[index];
                    bool isFixPos = unFixPopPosNum <= i;
                    int placeIndex = i;
                    if (!isFixPos)
                    {
                        placeIndex = UnityEngine.Random.Range(0, placeList.Count);
                    }
                    MapCell cell = map.GetCell(placeList[placeIndex]);
                    // A cell that can't take this block is dropped from the list, so it is not
                    // tried again in later passes.
                    if (!IsPopEnableCell(data.unit, cell))
                    {
                        placeList.RemoveAt(placeIndex);
                        continue;
                    }
                    // With m_popLottery 50, a roll of 0–49 spawns and 50–99 skips, a 50% chance;
                    // the cell stays in the list for the next pass.
                    if (!isFixPos && m_popLottery <= UnityEngine.Random.Range(0, 100))
                    {
                        continue;
                    }
                    Block block = this.InstantiateSceneBlockChild<Block>(data.block, cell.GetWorldRect().center);
                    if (block != null)
                    {
                        ++popNum;
                        // Only a cell that got a block is removed here, so each cell receives at
                        // most one block.
                        placeList.RemoveAt(placeIndex);

                        if (block.GetBlockType() == Block.BLOCK_TYPE.SOFT)
                        {
                            SoftBlock sb = (SoftBlock)block;
                            // 確率でベースアイテムを配置する
                            BomType.ITEM_TYPE baseItem = BomType.ITEM_TYPE.NON;
                            int length = m_innerBlockItemList.Length;
                            // Starting at a random index and wrapping spreads the items, e.g.
                            // length 3 with startIdx 2 checks 2, 0, 1 and takes the first with num
                            // left.
                            int startIdx = UnityEngine.Random.Range(0, length);
                            for (int idx = 0; idx < length; ++idx)
                            {
                                int itemIdx = (idx + startIdx) % length;
                                ItemData item = m_innerBlockItemList[itemIdx];
                                if (item.num <= 0)
                                {
                                    continue;
                                }
                                baseItem = item.type;
                                // Because ItemData is a class, this spends the budget in
                                // m_innerBlockItemList itself; once every num reaches 0, blocks
                                // get NON.
                                --item.num;
                                break;
                            }
                            sb.ResetItemList(baseItem, 0);
                        }
                    }
                }

                // 配置したかチェック
                if (m_popNumMin <= popNum || m_popNumMax <= popNum || m_popLottery <= 0 || placeList.Count == 0)
                {
                    break;
                }
            }

            // Disabling stops further OnEventUpdate calls, so the spawn happens once per start.
            this.enabled = false;

            this.m_InitializeEvent = false;
        }

        /// <summary>
        /// Rejects a cell if the block or cell is null, if IsMoveStatus(0) fails, or if it is a
        /// reserved appearance cell. It also rejects a cell where a block, item, player or enemy is
        /// within a cell length of 0.
        /// </summary>
        protected virtual bool IsPopEnableCell(Block block, MapCell cell)
        {
            if (block == null || cell == null || !cell.IsMoveStatus(0))
            {
                return false;
            }

            if (m_noPopCellPosList != null && m_noPopCellPosList.Contains(cell.GetPosition()))
            {
                return false;
            }

            CommonWork comwork = BomGameEngine.GetCommonWork();
            MapCell.Position checkPos = cell.GetPosition();

            // 固定ブロックのチェック
            IList<GameUnit> blockList = comwork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK);
            // The foreach casts each entry to Block, and the item loop below casts to Item, so the
            // lists are expected to hold only those types.
            foreach (Block unit in blockList)
            {
                if (IsNearUnit(unit, checkPos, 0))
                {
                    return false;
                }
            }
            // アイテムのチェック
            IList<GameUnit> itemList = comwork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
            foreach (Item unit in itemList)
            {
                if (IsNearUnit(unit, checkPos, 0))
                {
                    return false;
                }
            }
            // プレイヤー
            IList<GameUnit> playerList = comwork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
            foreach (GameUnit unit in playerList)
            {
                if (IsNearUnit(unit, checkPos, 0))
                {
                    return false;
                }
            }
            // エネミー
            IList<GameUnit> enemyList = comwork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY);
            foreach (GameUnit unit in enemyList)
            {
                if (IsNearUnit(unit, checkPos, 0))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns false only when GetLevelData finds no levels. It always copies the item list,
        /// but min/max are copied only when positive, so a level can leave them at their current
        /// values.
        /// </summary>
        public bool ResetSetting(int level)
        {
            LevelData data = GetLevelData(level);
            if (data == null)
            {
                return false;
            }
            this.m_innerBlockItemList = data.innerBlockItemList;
            if (0 < data.popNumMax)
            {
                this.m_popNumMax = data.popNumMax;
            }
            if (0 < data.popNumMin)
            {
                this.m_popNumMin = data.popNumMin;
            }
            InitializeParam();
            return true;
        }

        /// <summary>
        /// Collapses duplicates into counts, e.g. [A, A, B] becomes A×2 and B×1; null or empty
        /// clears the list so that soft blocks get no items.
        /// </summary>
        public void ResetInnerItemList(List<BomType.ITEM_TYPE> itemList)
        {
            if (itemList == null || itemList.Count == 0)
            {
                this.m_innerBlockItemList = new ItemData[0];
                return;
            }
            Dictionary<BomType.ITEM_TYPE, int> workItemList = new Dictionary<BomType.ITEM_TYPE, int>();
            foreach (BomType.ITEM_TYPE item in itemList)
            {
                if(!workItemList.ContainsKey(item))
                {
                    workItemList.Add(item, 1);
                }
                else
                {
                    ++workItemList[item];
                }
            }
            int index = 0;
            this.m_innerBlockItemList = new ItemData[workItemList.Count];
            foreach (KeyValuePair<BomType.ITEM_TYPE, int> item in workItemList)
            {
                ItemData data = new ItemData();
                data.type = item.Key;
                data.num = item.Value;
                this.m_innerBlockItemList[index] = data;
                ++index;
            }
        }

        /// <summary>
        /// Returns the component T from the first pop prefab that has one, or null if none does.
        /// </summary>
        public T GetBlockPrefab<T>() where T : Block
        {
            if (m_popList.Length == 0)
            {
                return null;
            }
            foreach (PopData popData in m_popList)
            {
                if (popData.block == null)
                {
                    continue;
                }
                T unit = popData.block.GetComponent<T>();
                if (unit != null)
                {
                    return unit;
                }
            }
            return null;
        }

        public ItemData[] GetItemData()
        {
            return this.m_innerBlockItemList;
        }

        #region Private Methods

        /// <summary>
        /// Drops pop entries that have no prefab or no Block component and caches the Block in
        /// unit. Drops items typed NON or with num 0. Expands the positions, appends the fixed
        /// positions once, and rebuilds the reserved cells.
        /// </summary>
        private void InitializeParam()
        {
            // ポップデータ
            if (m_popList != null)
            {
                List<PopData> list = new List<PopData>();
                foreach (PopData data in m_popList)
                {
                    if (data.block == null)
                    {
                        continue;
                    }
                    data.unit = data.block.GetComponent<Block>();
                    if (data.unit == null)
                    {
                        continue;
                    }
                    list.Add(data);
                }
                m_popList = list.ToArray();
            }
            else
            {
                m_popList = new PopData[0];
            }

            // 中に含むアイテムデータ
            if (m_innerBlockItemList != null)
            {
                List<ItemData> list = new List<ItemData>();
                foreach (ItemData data in m_innerBlockItemList)
                {
                    // Only num == 0 is filtered, so negative counts stay in the list; spawning
                    // treats them as already spent.
                    if (data.type == BomType.ITEM_TYPE.NON || data.num == 0)
                    {
                        continue;
                    }
                    list.Add(data);
                }
                m_innerBlockItemList = list.ToArray();
            }
            else
            {
                m_innerBlockItemList = new ItemData[0];
            }

            // ポップ位置
            m_popPositionList = FilterObjectList(m_popPositionList);

            // 固定位置
            if (m_fixPopPositionList != null)
            {
                m_fixPopPositionList = FilterObjectList(m_fixPopPositionList);
            }
            else
            {
                m_fixPopPositionList = new GameObject[0];
            }

            if (!m_isFixPopPositionMerged && 0 < m_fixPopPositionList.Length)
            {
                m_isFixPopPositionMerged = true;
                int len = m_popPositionList.Length + m_fixPopPositionList.Length;
                GameObject[] setList = new GameObject[len];
                int index = 0;
                for (int i = 0; i < m_popPositionList.Length; i++)
                {
                    setList[index] = m_popPositionList[i];
                    ++index;
                }
                for (int i = 0; i < m_fixPopPositionList.Length; i++)
                {
                    setList[index] = m_fixPopPositionList[i];
                    ++index;
                }
                m_popPositionList = setList;
            }

            //========================================================
            // 出現禁止にする場所を取得する
            GameObject backGround = BomGameEngine.GetCommonWork().MainBackGround.GetUnitEventObject();
            m_noPopCellPosList = new List<MapCell.Position>();
            if (backGround != null)
            {
                CharacterPopEvent cpop = backGround.GetComponentInChildren<CharacterPopEvent>();
                if (cpop != null)
                {
                    m_noPopCellPosList = cpop.GetPopPositionList();
                }
                PlayerPopEvent ppop = backGround.GetComponentInChildren<PlayerPopEvent>();
                if (ppop != null)
                {
                    List<MapCell.Position> posList = ppop.GetPopPositionList();
                    foreach (MapCell.Position pos in posList)
                    {
                        m_noPopCellPosList.Add(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each non-null object with its deepest children as returned by GetUtility; null
        /// input gives an empty array.
        /// </summary>
        private GameObject[] FilterObjectList(GameObject[] posList)
        {
            if (posList != null)
            {
                List<GameObject> list = new List<GameObject>();
                foreach (GameObject v in posList)
                {
                    if (v == null)
                    {
                        continue;
                    }
                    GameObject[] objList = GetUtility.GetYoungestChildlenObject(v.transform);
                    foreach (GameObject o in objList)
                    {
                        list.Add(o);
                    }
                }
                posList = list.ToArray();
            }
            else
            {
                posList = new GameObject[0];
            }
            return posList;
        }

        /// <summary>
        /// Shifts level by one to skip the Awake entry and clamps into range, e.g. with 3 entries,
        /// level -1 maps to 0, level 0 to 1, and level 5 to 2.
        /// </summary>
        private LevelData GetLevelData(int level)
        {
            if (m_settingLevelList == null || m_settingLevelList.Length == 0)
            {
                return null;
            }
            ++level;
            if (m_settingLevelList.Length <= level)
            {
                level = m_settingLevelList.Length - 1;
            }
            if (level < 0)
            {
                level = 0;
            }
            return m_settingLevelList[level];
        }

        private bool IsContainsHash(int hash, List<int> hashList)
        {
            foreach (int hashCode in hashList)
            {
                if (hashCode == hash)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when GetCellLength to checkPos is at most len; the callers here pass 0, meaning the
        /// same cell.
        /// </summary>
        private bool IsNearUnit(GameUnit unit, MapCell.Position checkPos, int len = 1)
        {
            return unit.GetCellLength(checkPos) <= len;
        }

        #endregion

        //========================================================
        // structure
        //========================================================
        [Serializable]
        class PopData
        {
            public GameObject block = null;
            /// <summary>
            /// Hidden because InitializeParam fills it from the prefab; entries left null there are
            /// dropped.
            /// </summary>
            [HideInInspector]
            public Block unit = null;
        }
        [Serializable]
        public class ItemData
        {
            public BomType.ITEM_TYPE type = BomType.ITEM_TYPE.NON;
            /// <summary>
            /// Counts down as soft blocks take this item.
            /// </summary>
            public int num = 1;
        }
        [Serializable]
        class LevelData
        {
            public ItemData[] innerBlockItemList = null;
            /// <summary>
            /// ResetSetting ignores these unless they are positive.
            /// </summary>
            public int popNumMin = 50;
            public int popNumMax = 70;

            public LevelData(ItemData[] item, int popMin, int popMax)
            {
                innerBlockItemList = item;
                popNumMin = popMin;
                popNumMax = popMax;
            }
        }
    }
}
