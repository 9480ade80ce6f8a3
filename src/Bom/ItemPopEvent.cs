/*
 * Places one randomly chosen item prefab on each usable cell from a set of position objects, then
 * removes its own game object. OnEventStart drops entries with no prefab and flattens the position
 * objects. The first OnEventUpdate that finds the map and scene block turns them into cells and
 * filters each cell through IsPopEnableCell. It then instantiates the chosen prefab at the cell's
 * world centre. Each placement is an independent, equal-weight draw with no stock, so the same
 * prefab can land on any number of cells.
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
    public class ItemPopEvent : UnitEvent
    {
        //------------------------------------------------------------
        /*! 定数設定クラス */
        [Serializable]
        private class PopData
        {
            /// <summary>
            /// Prefab instantiated as an Item; entries left null are removed at start.
            /// </summary>
            public GameObject item = null;          //!< 配置するアイテムデータ
        }

        //------------------------------------------------------------
        [SerializeField]
        private PopData[] m_popList = null;                 //!< 配置リスト
        /// <summary>
        /// Position objects, or parents of them; InitializeParam replaces the array with its
        /// flattened form.
        /// </summary>
        [SerializeField]
        private GameObject[] m_popPositionList = null;      //!< 配置場所リスト

        [SerializeField]
        private Color m_editorColor = Color.yellow; //!< エディタ用の表示色

        //========================================
        /*! 生成時処理 */
        protected override void Awake()
        {
            base.Awake();

            //------------------------------------
            m_InitializeEvent = true;
        }

        //========================================
        /*! 開始時処理 */
        protected override void OnEventStart()
        {
            // 初期化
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
            // Placement is put off, update after update, until the map and the scene block exist.
            if (commonWork == null || commonWork.Map == null || GetCurrentSceneBlock() == null)
                return;

            //------------------------------------
            Map map = commonWork.Map;

            // 配置場所リストを取得
            List<MapCell.Position> popPositionList = GetUtility.CreateCellPositionList(m_popPositionList);
            // No cells means nothing to do, so the event ends at once.
            if (popPositionList == null || popPositionList.Count == 0)
            {
                DestroyUnitGameObject();
                return;
            }

            //------------------------------------
            foreach (MapCell.Position checkPos in popPositionList)
            {
                // 対象位置のセル情報を取得
                MapCell cell = map.GetCell(checkPos);
                // Cells that fail IsPopEnableCell are skipped, not retried, so fewer items than
                // positions may appear.
                if (m_popList.Length == 0 || !IsPopEnableCell(cell))
                    continue;

                // ランダムインデックスで抽選して特定アイテムを配置
                int randomIndex = UnityEngine.Random.Range(0, m_popList.Length);
                // Every entry has the same chance: with 4 entries Random.Range(0, 4) yields 0 to
                // 3.
                ItemPopEvent.PopData data = m_popList[randomIndex];
                
                // アイテム配置
                this.InstantiateSceneBlockChild<Item>(data.item, cell.GetWorldRect().center);
            }

            // Single-shot: the object is removed after one placement pass.
            DestroyUnitGameObject();
        }

        //========================================
        /*! 配置可能なセル情報かを判断する処理 */
        protected virtual bool IsPopEnableCell(MapCell cell)
        {
            // A cell qualifies only if it passes IsMoveStatus(0) and no block, item or player is
            // at a cell length of 0 or less from it; enemies are not checked here.
            if (cell == null || !cell.IsMoveStatus(0))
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
                foreach(Player unit in checkList)
                {
                    if (IsNearUnit(unit, checkPos, 0))
                        return false;
                }
            }

            return true;
        }

        //========================================
        /*! 初期化設定を行う処理 */
        private void InitializeParam()
        {
            // 空データを除去
            if (m_popList != null)
            {
                List<ItemPopEvent.PopData> tempList = new List<ItemPopEvent.PopData>();
                foreach (ItemPopEvent.PopData data in m_popList)
                {
                    // Entries with no prefab are dropped so the random draw never lands on one.
                    if (data.item == null)
                        continue;

                    tempList.Add(data);
                }

                m_popList = tempList.ToArray();
            }
            else
            {
                // A null list becomes empty, which makes OnEventUpdate skip every cell.
                m_popList = new ItemPopEvent.PopData[0];
            }

            //----------
            // 階層化した場合の補正
            m_popPositionList = FilterObjectList(m_popPositionList);
        }

        //========================================
        /*! 階層の配列かを調べてオブジェクトリストを作る処理 */
        private GameObject[] FilterObjectList(GameObject[] posList)
        {
            if (posList != null)
            {
                // 使用オブジェクトリスト
                List<GameObject> usePosList = new List<GameObject>();
 
                foreach (GameObject posObject in posList)
                {
                    // Null slots are skipped; every other object is replaced by the objects
                    // GetUtility.GetYoungestChildlenObject returns for its transform.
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
                // With no list assigned, this object itself is the only placement spot.
                posList[0] = this.gameObject;
            }

            return posList;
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
            // True when the unit's GetCellLength to checkPos is at most len; every caller here
            // passes 0.
            return (unit.GetCellLength(checkPos) <= len);
        }
    }
}
