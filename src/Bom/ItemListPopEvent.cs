/*
 * Scatters items over a set of map cells in one pass and then removes its own game object. Awake
 * puts the inspector's own item list and counts in front of the configured difficulty levels as
 * entry 0. ResetSetting copies one entry into the active list and counts, and InitializeParam then
 * drops empty items and flattens the position objects. The first OnEventUpdate that finds the map
 * ready may switch level for random stages or network battles, then turns the position objects
 * into cells. It fills fixed cells first and random cells by lottery, drawing each item kind from
 * the shrinking stock in m_popList.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Bom
{
    //========================================================================================
    /*! イベント制御クラス */
    //========================================================================================
    public class ItemListPopEvent : UnitEvent
    {
        //------------------------------------------------------------
        /*! 定数設定クラス */
        [Serializable]
        private class ItemData
        {
            public BomType.ITEM_TYPE type = BomType.ITEM_TYPE.NON;      //!< アイテム種別
            /// <summary>
            /// Remaining stock of this kind; each placement takes one, and entries at 0 or below
            /// are passed over when an item is chosen.
            /// </summary>
            public int num = 1;                                         //!< 配置するアイテムの数
        }

        //------------------------------------------------------------
        /*! 定数設定クラス */
        [Serializable]
        private class LevelData
        {
            /// <summary>
            /// Becomes m_popList when this level is chosen; the ItemData objects are shared, not
            /// copied, so stock used up during placement is also gone from this entry.
            /// </summary>
            public ItemListPopEvent.ItemData[] innerBlockItemList = null;   //!< 中ブロックの中に入っているアイテム一覧
            /// <summary>
            /// ResetSetting only takes over this value and popNumMax when they are above 0, so 0
            /// keeps the count already in effect.
            /// </summary>
            public int popNumMin = 50;                                      //!< ブロックが除去された時に出現するアイテムの最小数
            public int popNumMax = 70;                                      //!< ブロックが除去された時に出現するアイテムの最大数

            public LevelData(ItemListPopEvent.ItemData[] item, int popMin, int popMax)
            {
                innerBlockItemList = item;
                popNumMin          = popMin;
                popNumMax          = popMax;
            }
        }

        //------------------------------------------------------------
        [SerializeField]
        private ItemListPopEvent.ItemData[] m_popList = null;               //!< 出現リスト
        /// <summary>
        /// Configured levels; after Awake the inspector settings sit at index 0, so a level n
        /// passed from outside is read from index n+1.
        /// </summary>
        [SerializeField]
        private ItemListPopEvent.LevelData[] m_settingLevelList = null;     //!< 難易度設定
        [SerializeField]
        private GameObject[] m_popPositionList = null;      //!< 配置場所リスト
        /// <summary>
        /// Objects for cells that are always filled, with no lottery; InitializeParam appends them
        /// behind m_popPositionList.
        /// </summary>
        [SerializeField]
        private GameObject[] m_fixPopPositionList = null;   //!< 配置場所リスト(固定したい場所)
        /// <summary>
        /// Percent chance that a randomly picked cell gets an item, tested against Random.Range(0,
        /// 100) (0 to 99): 100 or more always passes, 30 passes on rolls 0 to 29, and 0 or less
        /// never passes.
        /// </summary>
        [SerializeField]
        private int m_popLottery = 100;     //!< アイテムの出現率
        /// <summary>
        /// The placement loop keeps making passes until at least this many cells are counted; one
        /// pass can carry the count past it, up to m_popNumMax.
        /// </summary>
        [SerializeField]
        private int m_popNumMin = 100;      //!< ブロックが除去された時に出現するアイテムの最小数
        [SerializeField]
        private int m_popNumMax = 100;      //!< ブロックが除去された時に出現するアイテムの最大数
        /// <summary>
        /// Level handed to ResetSetting when the event starts; any value below 0 keeps the
        /// inspector settings.
        /// </summary>
        [SerializeField]
        private int m_settingLevel = -1;    //!< 難易度の設定

        [SerializeField]
        private Color m_editorColor = Color.yellow; //!< エディタ用の表示色

        /// <summary>
        /// InitializeParam can run more than once (at start and again on every ResetSetting), so
        /// this flag keeps the fixed positions from being appended twice.
        /// </summary>
        private bool m_isFixPopAppended = false;    //!< 固定設置リストを配置場所リストへ結合済みか

        //========================================
        /*! 生成時処理 */
        protected override void Awake()
        {
            base.Awake();

            //------------------------------------
            m_InitializeEvent = true;

            //------------------------------------
            // ブロック排出と難易度設定のリストを結合
            List<LevelData> levelList = new List<LevelData>();
            {
                // Entry 0 carries the inspector list and counts, which GetLevelData returns for
                // level -1.
                levelList.Add(new LevelData(m_popList, m_popNumMin, m_popNumMax));
                foreach (LevelData data in m_settingLevelList)
                    levelList.Add(data);
            }
            // The serialized array is replaced, so every configured level now sits one index later
            // than in the inspector.
            m_settingLevelList = levelList.ToArray();
        }

        //========================================
        /*! 開始時処理 */
        protected override void OnEventStart()
        {
            // ResetSetting runs InitializeParam itself when its level lookup succeeds, so only one
            // of the two paths is needed.
            if (0 <= m_settingLevel)
                ResetSetting(m_settingLevel);
            else
                InitializeParam();
        }

        //========================================
        /*! 更新時処理 */
        protected override void OnEventUpdate()
        {
            if (IsPause())
                return;

            //------------------------------------
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // Nothing is placed until the map and the scene block exist; the check repeats on each
            // update.
            if (commonWork == null || commonWork.Map == null || GetCurrentSceneBlock() == null)
                return;

            //------------------------------------
            // ランダムステージでの難易度設定
            if (BomGameEngine.GetCommonWork().PlayData.isRandomStage)
                ResetSetting(2);

            //------------------------------------
            NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
            {
                // In a network battle the battle's level is applied after the random-stage level
                // and so overrides it; placement is put off, update after update, until a matching
                // group is set.
                if (netManager != null && netManager.IsNetworkBattle())
                {
                    if (commonWork.PlayData.matchingGroup == null)
                        return;

                    ResetSetting(netManager.GetBattleInfo().Level);
                }
            }

            //------------------------------------
            Map map = commonWork.Map;

            // 配置場所リストを取得
            List<MapCell.Position> checkPositionList = map.ConvertCellPositionList(m_popPositionList);
            // With no cells to fill, the event ends at once.
            if (checkPositionList == null || checkPositionList.Count == 0)
            {
                DestroyUnitGameObject();
                return;
            }

            // アイテムを出現させない場所を取得
            List<MapCell.Position> ignorePositionList = map.ConvertCellPositionList(m_fixPopPositionList);

            // 固定設置リストの分だけインデックスを固定修正
            int posIndex = checkPositionList.Count - ignorePositionList.Count;

            //------------------------------------
            // アイテム出現開始
            int popCount = 0;
            // Fixed objects were appended last, so list entries from posIndex upward are fixed
            // cells and the ones below are random candidates. Each pass walks indices from the
            // end: fixed cells are taken in place with no lottery, then each step picks a random
            // remaining entry and rolls the lottery. Example: 10 cells with 2 fixed gives posIndex
            // 8; indices 9 and 8 are filled first, then steps 7 down to 0 each pick a random
            // entry.
            while (true)
            {
                // 最後から配置先を調べる
                for (int lastIndex = checkPositionList.Count - 1; 0 <= lastIndex; lastIndex--)
                {
                    // 設定した出現数をオーバー?
                    if (m_popNumMax <= popCount)
                        break;

                    // 固定位置か?
                    bool ignoreRandomPop = (posIndex <= lastIndex);
                    // Walking downward while removing at most one entry per step keeps lastIndex
                    // inside the shrinking list, since the count and the index each drop by one.
                    int index = lastIndex;

                    // 固定位置ではない
                    if (!ignoreRandomPop)
                    {
                        // ランダムに配置場所を決める
                        index = UnityEngine.Random.Range(0, checkPositionList.Count);
                    }

                    // 対象位置のセル情報を取得
                    MapCell cell = map.GetCell(checkPositionList[index]);

                    // ランダム位置配置?
                    if (!ignoreRandomPop && m_popLottery <= UnityEngine.Random.Range(0, 100))
                        continue;

                    //----------
                    ++popCount;
                    // The cell is used up and counted here even when no item kind has stock left,
                    // in which case nothing is created on it.
                    checkPositionList.RemoveAt(index);
                    
                    //----------
                    BomType.ITEM_TYPE visualType = BomType.ITEM_TYPE.NON;

                    // 出現リスト数
                    int itemKind = m_popList.Length;

                    // ランダムでリスト先頭位置を決める
                    int startRandom = UnityEngine.Random.Range(0, itemKind);
                    // Round robin from a random start: with 3 kinds and startRandom 2 the order is
                    // 2, 0, 1, and the first kind with stock wins. An empty list gives itemKind 0,
                    // Random.Range(0, 0) returns 0, the loop does not run and visualType stays
                    // NON.
                    for (int i = 0; i < itemKind; ++i)
                    {
                        // ランダムでリスト先頭位置を決めた後は順番に参照する(一巡したら終了)
                        int itemIndex = ((i + startRandom) % itemKind);

                        // アイテム情報を取得
                        ItemListPopEvent.ItemData data = m_popList[itemIndex];

                        // 対象アイテムはもう残っていない?
                        if (data.num <= 0)
                            continue;

                        // 配置アイテムを決めて残数を減らす
                        visualType = data.type;
                        // This writes into the shared ItemData, so the lower stock also shows in
                        // the level entry it came from.
                        data.num -= 1;
                        break;
                    }

                    // 配置アイテムが決まったら配置する
                    if (visualType != BomType.ITEM_TYPE.NON)
                        Item.CreateItemCell(visualType, cell.GetPosition(), 0);
                }

                // Another pass runs only while the count is under both the minimum and the
                // maximum, the lottery is positive and cells remain. With lottery 100 every step
                // places, so the first pass fills the smaller of the cell count and m_popNumMax;
                // with a lower lottery, later passes top up toward m_popNumMin.
                if (m_popNumMin <= popCount || m_popNumMax <= popCount || m_popLottery <= 0 || checkPositionList.Count == 0)
                    break;
            }

            // The event is single-shot: after one placement run it removes its own object.
            DestroyUnitGameObject();
        }

        //========================================
        /*! 配置可能なセル情報かを判断する処理 */
        protected virtual bool IsPopEnableCell(Block block, MapCell cell)
        {
            // Returns true only for a cell that passes IsMoveStatus(0) and has no block, item,
            // player or enemy at a cell length of 0 or less, checking each unit list in turn and
            // stopping at the first hit; the block argument is only tested for null.
            if (block == null || cell == null || !cell.IsMoveStatus(0))
                return false;

            CommonWork commonWork = BomGameEngine.GetCommonWork();
            MapCell.Position checkPos = cell.GetPosition();

            //----------
            // ブロック
            {
                IList<GameUnit> checkList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.BLOCK);
                foreach (Block unit in checkList)
                {
                    if (IsNearUnit(unit, checkPos, 0))
                        return false;
                }
            }

            //----------
            // アイテム
            {
                IList<GameUnit> checkList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ITEM);
                foreach(Item unit in checkList)
                {
                    if (IsNearUnit(unit, checkPos, 0))
                        return false;
                }
            }

            //----------
            // プレイヤー
            {
                IList<GameUnit> checkList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
                foreach(GameUnit unit in checkList)
                {
                    if (IsNearUnit(unit, checkPos, 0))
                        return false;
                }
            }
            
            //----------
            // 敵
            {
                IList<GameUnit> checkList = commonWork.UnitContainer.GetTypeList(BomType.UNIT_TYPE.ENEMY);
                foreach(GameUnit unit in checkList)
                {
                    if (IsNearUnit(unit, checkPos, 0))
                        return false;
                }
            }

            return true;
        }

        //========================================
        /*! レベル設定を行うフラグ処理 */
        public bool ResetSetting(int level)
        {
            //------------------------------------
            // 設定取得
            ItemListPopEvent.LevelData data = GetLevelData(level);
            // With no level table there is nothing to apply; otherwise the clamped entry from
            // GetLevelData is used.
            if (data == null)
                return false;

            // アイテム排出リスト再設定
            m_popList = data.innerBlockItemList;

            // アイテム最大出現数
            if (0 < data.popNumMax)
                m_popNumMax = data.popNumMax;

            // アイテム最小出現数
            if (0 < data.popNumMin)
                m_popNumMin = data.popNumMin;

            // 他セッティング
            InitializeParam();
            return true;
        }

        //========================================
        /*! アイテム放出リストを設定する処理 */
        public void ResetInnerItemList(List<BomType.ITEM_TYPE> itemList)
        {
            // 対象リストnull
            if (itemList == null || itemList.Count == 0)
            {
                // A null or empty input leaves nothing to place.
                m_popList = new ItemListPopEvent.ItemData[0];
                return;
            }

            //----------
            // リストを生成する為に同じアイテムの数をカウント
            Dictionary<BomType.ITEM_TYPE, int> itemContainer = new Dictionary<BomType.ITEM_TYPE, int>();
            // Duplicates become counts: [A, B, A] yields A with num 2 and B with num 1. NON
            // entries are kept here and only dropped when InitializeParam next runs.
            foreach (BomType.ITEM_TYPE type in itemList)
            {
                // まだ登録されていないアイテム
                if (!itemContainer.ContainsKey(type))
                    itemContainer.Add(type, 1);
                // すでに登録されているアイテム
                else
                    ++itemContainer[type];
            }

            //----------
            int i = 0;
            m_popList = new ItemListPopEvent.ItemData[itemContainer.Count];
            foreach(KeyValuePair<BomType.ITEM_TYPE, int> pair in itemContainer)
            {
                ItemListPopEvent.ItemData data = new ItemListPopEvent.ItemData();
                data.type = pair.Key;
                data.num = pair.Value;

                m_popList[i] = data;
                ++i;
            }
        }

        //========================================
        /*! 初期化設定を行う処理 */
        private void InitializeParam()
        {
            // 空データを除去
            if (m_popList != null)
            {
                List<ItemListPopEvent.ItemData> tempList = new List<ItemListPopEvent.ItemData>();
                foreach (ItemListPopEvent.ItemData data in m_popList)
                {
                    // Entries of type NON or with num 0 are dropped; negative counts stay but are
                    // skipped when items are drawn.
                    if (data.type == BomType.ITEM_TYPE.NON || data.num == 0)
                        continue;

                    tempList.Add(data);
                }

                // The new array still holds the same ItemData objects as before.
                m_popList = tempList.ToArray();
            }
            else
            {
                m_popList = new ItemListPopEvent.ItemData[0];
            }

            //----------
            // 階層化した場合の補正
            m_popPositionList = FilterObjectList(m_popPositionList);

            //----------
            if (m_fixPopPositionList != null)
            {
                // 階層リストを作成
                m_fixPopPositionList = FilterObjectList(m_fixPopPositionList);
            }
            else
            {
                // Unlike the main list, a missing fixed list stays empty instead of falling back
                // to this object.
                m_fixPopPositionList = new GameObject[0];
            }

            //----------
            // 固定設置リストが存在する場合は座標リストを補正
            if (!m_isFixPopAppended && 0 < m_fixPopPositionList.Length)
            {
                m_isFixPopAppended = true;
                // The result is the random positions followed by the fixed ones, the layout the
                // placement loop relies on to find fixed cells by index.
                int totalNum = m_popPositionList.Length + m_fixPopPositionList.Length;
                GameObject[] tempList = new GameObject[totalNum];
                int now = 0;

                for (int i = 0; i < m_popPositionList.Length; ++i, ++now)
                {
                    tempList[now] = m_popPositionList[i];
                }

                for (int i = 0; i < m_fixPopPositionList.Length; ++i, ++now)
                {
                    tempList[now] = m_fixPopPositionList[i];
                }

                m_popPositionList = tempList;
            }
        }

        //========================================
        /*! 階層の配列かを調べてオブジェクトリストを作る処理 */
        private GameObject[] FilterObjectList(GameObject[] posList)
        {
            // Each assigned object is replaced by what GetUtility.GetYoungestChildlenObject
            // returns for its transform, so one parent can stand for a group of position objects;
            // null slots are skipped.
            if (posList != null)
            {
                // 使用オブジェクトリスト
                List<GameObject> usePosList = new List<GameObject>();
 
                foreach (GameObject posObject in posList)
                {
                    if (posObject == null)
                        continue;

                    // 階層構造として扱う
                    GameObject[] result = GetUtility.GetYoungestChildlenObject(posObject.transform);
                    foreach (GameObject child in result)
                    {
                        usePosList.Add(child);
                    }
                }

                // 階層リストで更新
                posList = usePosList.ToArray();
            }
            else
            {
                // 何も設定していない場合は自分自身を配置先にする
                posList = new GameObject[1];
                // A null list makes this object's own position the single placement spot.
                posList[0] = this.gameObject;
            }

            return posList;
        }

        //========================================
        /*! 対象の難易度設定を取得する処理 */
        private ItemListPopEvent.LevelData GetLevelData(int level)
        {
            // level is shifted by one past entry 0 and then clamped: with 3 configured levels
            // (array length 4), level 5 becomes index 3, and level -1 or lower becomes index 0.
            if (m_settingLevelList == null || m_settingLevelList.Length == 0)
                return null;

            //------------------------------------
            // 補正
            level += 1;

            // 自力で出したリストの対策
            if (m_settingLevelList.Length <= level)
                level = (m_settingLevelList.Length - 1);

            // マイナス対策
            if (level < 0)
                level = 0;

            return m_settingLevelList[level];
        }

        //========================================
        /*! ハッシュが含まれているか検査する処理 */
        private bool IsContainsHash(int hash, List<int> hashList)
        {
            // Linear scan that stops at the first match; an empty list gives false.
            foreach(int check in hashList)
            {
                if (check == hash)
                    return true;
            }

            return false;
        }
        
        //========================================
        /*! ユニットが近くに存在しているか返す処理 */
        private bool IsNearUnit(GameUnit unit, MapCell.Position checkPos, int len = 1)
        {
            // True when the unit's cell length to checkPos is at most len; every caller here
            // passes 0.
            return (unit.GetCellLength(checkPos) <= len);
        }
    }
}
