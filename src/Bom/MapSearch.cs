/*
 * Finds a four-neighbour route between two map cells with an A*-style search. InitializeNode
 * clears earlier results and seeds the open list with the start node. Each ExecuteSearch step
 * opens the current node's passable, unvisited neighbours, closes the current node, and makes the
 * lowest-scoring open node current; it stops when the open list empties or the target becomes
 * current. SyncStart runs this loop to completion in one call, while Start queues Task_Search on
 * the task manager, which re-queues itself and only advances while UpdateSystem is called.
 * GetRouteCell then returns the route, or null when none was found.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// A*アルゴリズムをつかった経路探索を行う情報
    /// </summary>
    public class MapSearch : LORBERIA.SystemBase
    {
        public struct Param
        {
            /// <summary>
            /// Search steps per task run for Start, passed to Task_Search as its parameter; 0 or
            /// less means unlimited. SyncStart does not use it.
            /// </summary>
            public int speed;
            public int moveFilter;
            public bool startMoveCheck;  // スタート地点移動可能確認
            public bool targetMoveCheck; // 目的地点移動可能確認
            public Dictionary<int, int> objMoveCostList;  // 移動のコストオブジェクトにより変える場合（KはClassのHashKey、Vは移動コスト）
            public Dictionary<int, int> cellMoveCostList; // 移動のコストオブジェクトにより変える場合（KはCellのHashKey、Vは移動コスト）
            /// <summary>
            /// Only the keys are checked, against each cell's GetHashCode; the values are not read.
            /// </summary>
            public Dictionary<int, int> noMoveCellList; // 移動不可能なセルのリスト

            public Param(int execSpeed)
            {
                speed = execSpeed;
                moveFilter = 0;
                objMoveCostList = null;
                cellMoveCostList = null;
                noMoveCellList = null;
                targetMoveCheck = true;
                startMoveCheck = true;
            }
            public Param(int execSpeed, int filter, Dictionary<int, int> objCostList, Dictionary<int, int> cellCostList, Dictionary<int, int> noMoveList, bool startCheck, bool targetCheck)
            {
                speed = execSpeed;
                moveFilter = filter;
                objMoveCostList = objCostList;
                cellMoveCostList = cellCostList;
                targetMoveCheck = targetCheck;
                startMoveCheck = startCheck;
                noMoveCellList = noMoveList;
            }
        }

        private enum NODE_STATUS
        {
            NON = 0,
            OPEN,
            CLOSE
        }
        private class Node
        {
            public MapCell cell;
            public NODE_STATUS status;
            public int cost;
            public int heuristicCost;
            public Node parentNode;

            /// <summary>
            /// cost is the parent's cost plus a step price. The price sums the objMoveCostList
            /// entries whose key IsUnitKey finds on the cell and the cellMoveCostList entries
            /// matching the cell's hash, and uses 1 when that sum is 0. A cell matching extra costs
            /// 2 and 3 costs parent + 5. The start node has no parent and keeps cost 0.
            /// </summary>
            public Node(MapCell myCell, MapCell startCell, MapCell targetCell, Node parent, Param param)
            {
                cell = myCell;
                parentNode = parent;

                MapCell.Position p = (targetCell.GetPosition()) - myCell.GetPosition();
                // Chebyshev distance to the target, so an offset of (4,-2) gives max(4,2) = 4.
                heuristicCost = Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.y));

                int dc = 0;
                if (parent != null)
                {
                    // オブジェクトの種類によって変わるコストを探索
                    if (param.objMoveCostList != null)
                    {
                        foreach (KeyValuePair<int, int> pair in param.objMoveCostList)
                        {
                            if (!myCell.IsUnitKey(pair.Key))
                            {
                                continue;
                            }
                            dc += pair.Value;
                        }
                    }
                    // セルの種類によって変わるコストを探索
                    if (param.cellMoveCostList != null)
                    {
                        foreach (KeyValuePair<int, int> pair in param.cellMoveCostList)
                        {
                            if (myCell.GetHashCode() != pair.Key)
                            {
                                continue;
                            }
                            dc += pair.Value;
                        }
                    }
                    if (dc == 0)
                    {
                        dc = 1;
                    }

                    cost = dc + parent.cost;
                }
                status = NODE_STATUS.NON;
            }

            public int GetScore() { return cost + heuristicCost; }
        }

        private enum TASK_TYPE
        {
            SYSTEM = 0,
            MAX_NUM
        }

        TaskManager m_taskManager = new TaskManager(10, 50, 1000);
        Map m_map;
        Param m_param;
        MapCell m_startCell;
        MapCell m_targetCell;
        MapCell[] m_routeCellList;
        Node m_topNode;
        Node m_nowNode;
        /// <summary>
        /// One node per cell, keyed by cell hash, for the whole search. This map is what stops a
        /// cell from being opened twice.
        /// </summary>
        Dictionary<int, Node> m_nodeMap = new Dictionary<int, Node>(4);
        List<Node> m_openList = new List<Node>(4); // 未探索ノードリスト
        
        /// <summary>
        /// A null map leaves m_map unset.
        /// </summary>
        public MapSearch(Map map)
        {
            if (map == null)
            {
                return;
            }
            m_map = map;
        }

        /// <summary>
        /// Runs each task type's queue once. A search begun with Start only makes progress while
        /// this is called.
        /// </summary>
        public void UpdateSystem()
        {
            for (int i = 0, num = (int)TASK_TYPE.MAX_NUM; i < num; i++)
            {
                m_taskManager.Execute(i, true);
            }
        }

        /// <summary>
        /// Does nothing if a search is already queued or InitializeNode refuses. When start equals
        /// target, the one-cell route is ready at once and no task is queued.
        /// </summary>
        public void Start(MapCell.Position startPos, MapCell.Position targetPos, Param param)
        {
            lock (this)
            {
                if (IsRunning())
                {
                    return;
                }
                bool isInit = InitializeNode(startPos, targetPos, param);
                if (isInit == false)
                {
                    return;
                }

                m_taskManager.Add((int)TASK_TYPE.SYSTEM, Task_Search, param.speed, false);
            }
        }

        /// <summary>
        /// Runs the whole search within this call without taking the lock. Like Start, it does
        /// nothing while a queued search is running.
        /// </summary>
        public void SyncStart(MapCell.Position startPos, MapCell.Position targetPos, Param param)
        {
            if (IsRunning())
            {
                return;
            }
            bool isInit = InitializeNode(startPos, targetPos, param);
            if (isInit == false)
            {
                return;
            }
            ExecuteSearch();
        }

        public MapCell[] GetRouteCell() { return m_routeCellList; }

        public bool IsRunning() { return !m_taskManager.IsEmpty((int)TASK_TYPE.SYSTEM); }

        // リストの初期化
        private bool InitializeNode(MapCell.Position startPos, MapCell.Position targetPos, Param param)
        {
            // The route is cleared first, so every refused start except start-equals-target leaves
            // GetRouteCell returning null.
            m_routeCellList = null;
            m_openList.Clear();
            m_nodeMap.Clear();

            // 起点・終点の指定
            m_startCell = m_map.GetCell(startPos);
            m_targetCell = m_map.GetCell(targetPos);

            // 始点or終点が指定されていない
            if (m_targetCell == null || m_startCell == null)
            {
                return false;
            }

            // ゴール地点が通れない場合は探索しない
            if (param.targetMoveCheck && !m_targetCell.IsMoveStatus(param.moveFilter))
            {
                return false;
            }

            // スタート場所＝ゴール場所は探索済みでゴールする
            if (m_startCell == m_targetCell)
            {
                m_routeCellList = new MapCell[] { m_startCell };
                return false;
            }

            // リストの初期化
            m_topNode = CreateNode(m_startCell, null);
            // The start node was built by CreateNode before m_param is updated below. It has no
            // parent, so the cost code that reads param is never reached, and it becomes the first
            // current node.
            OpenNode(m_topNode);
            m_nowNode = m_topNode;

            // パラメータほかリストの初期化
            m_param = param;

            return true;
        }

        /// <summary>
        /// The node is built before the duplicate check, and a cell already in m_nodeMap gets null.
        /// The first path found to a cell is therefore kept, even if a cheaper one turns up later.
        /// </summary>
        private Node CreateNode(MapCell cell, Node parent)
        {
            Node newNode = new Node(cell, m_startCell, m_targetCell, parent, m_param);
            int hash = cell.GetHashCode();
            if (m_nodeMap.ContainsKey(hash))
            {
                return null;
            }
            m_nodeMap.Add(hash, newNode);
            return newNode;
        }

        private bool UpdateNowNode()
        {
            int openNum = m_openList.Count;
            if (openNum <= 0)
            {
                return false;
            }

            // openリストの中からコストが最も低いものに更新する
            Node lowNode = m_openList[0];
            // Linear scan for the lowest cost + heuristic. On a tie the earlier open entry stays,
            // because an equal score is skipped.
            for (int i = 1; i < m_openList.Count; i++)
            {
                Node checkNode = m_openList[i];
                if (lowNode.GetScore() <= checkNode.GetScore())
                {
                    continue;
                }
                lowNode = checkNode;
            }
            m_nowNode = lowNode;
            return true;
        }

        // 経由Listの更新
        private void UpdateRouteCell(Node targetNode)
        {
            // The walk stops at the node with no parent, so the start cell is left out: a search S
            // -> A -> T yields [A, T].
            List<MapCell> routeNodeList = new List<MapCell>();
            // 設定済みのparentNodeをたどりながらリストに記録していく
            for (Node n = targetNode; n.parentNode != null; n = n.parentNode)
            {
                routeNodeList.Add(n.cell);
            }

            // 始点->終点になるように逆順にしてリストとして格納する
            routeNodeList.Reverse();

            m_routeCellList = routeNodeList.ToArray();
        }

        // 未探索ノードを追加（現在のノードが通った道なので、routeNodeListに追加予定）
        private void OpenNode(Node node)
        {
            node.status = NODE_STATUS.OPEN;
            m_openList.Add(node);
        }

        // 探索済みノードを追加（現在のノードが通った道の訳ではないので、routeNodeListには追加しない）
        private void CloseNode(Node node)
        {
            node.status = NODE_STATUS.CLOSE;
            m_openList.Remove(node);
        }

        // 探索処理
        private bool ExecuteSearch(int num = 0)
        {
            // num is the step budget, and 0 or less means run until finished. Returns true once
            // the search has ended, whether or not a route was found, and false when the budget
            // ran out first.
            if (num <= 0)
            {
                num = int.MaxValue;
            }

            for (int i = 0; i < num; i++)
            {
                // 現在位置から進めそうなセルを抽出（上下左右）
                Vector3[] dirVecs = new Vector3[]
                {
                    Vector3.up,
                    Vector3.down,
                    Vector3.left,
                    Vector3.right
                };

                Node nowNode = m_nowNode;
                MapCell.Position nowCellPos = nowNode.cell.GetPosition();

                foreach (Vector3 vec in dirVecs)
                {
                    MapCell cell = m_map.GetCell(nowCellPos + vec);
                    if (cell == null)
                    {
                        continue;
                    }

                    // 移動不可能なら進めないのでスキップ
                    bool isMoveCheck = true;
                    // The target and start cells are checked for passability only when their Param
                    // flags ask for it. Every other cell is always checked, against both
                    // moveFilter and noMoveCellList.
                    if(m_targetCell == cell)
                    {
                        isMoveCheck = m_param.targetMoveCheck;
                    }
                    else if(m_startCell == cell)
                    {
                        isMoveCheck = m_param.startMoveCheck;
                    }

                    // 引数のパラメータで設定した移動不可能なセルはスキップ
                    if (isMoveCheck && ((!cell.IsMoveStatus(m_param.moveFilter)) || ((m_param.noMoveCellList != null) && m_param.noMoveCellList.ContainsKey(cell.GetHashCode()))))
                    {
                        continue;
                    }

                    // 逆戻り防止
                    if (nowNode.parentNode != null && cell == nowNode.parentNode.cell)
                    {
                        // Only the node just come from is skipped here; other revisits are caught
                        // when CreateNode returns null.
                        continue;
                    }

                    // nodeの作成（重複時、新しいものは破棄）（Openにしながら全探索ノードに格納）
                    Node addNode = CreateNode(cell, nowNode);
                    if (addNode == null)
                    {
                        continue;
                    }

                    // オープンリストへの追加
                    OpenNode(addNode);
                }

                // 現在ノードはクローズ
                CloseNode(nowNode);

                // openの中の最小score（今いる場所から終点に向けて近くの場所を通るべき進行方向ノード）を探して、現在nodeをそのnodeに変更
                UpdateNowNode();

                // 経路探索失敗（open0 == 全滅しても終点なしなので詰み）
                if (m_openList.Count == 0)
                {
                    // No open nodes remain, so UpdateNowNode left m_nowNode unchanged and
                    // m_routeCellList stays null.
                    return true;
                }

                // ゴールだった場合（現在ノードが目的地）
                if (m_nowNode.cell == m_targetCell)
                {
                    // 通ったノードになるためにcurrentからopen/closeのリストを登り、リストに格納、最後に登ったopenを使って逆引き
                    UpdateRouteCell(m_nowNode);
                    // The target is recognised when it becomes the cheapest open node, not when it
                    // is first opened.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// tParam carries Param.speed from Start. While ExecuteSearch reports the search
        /// unfinished, the same task and step budget are queued again with AddNext.
        /// </summary>
        private bool Task_Search(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            int searchNum = 0;
            if(tParam != null)
            {
                searchNum = (int)tParam;
            }
            bool isEnd = ExecuteSearch(searchNum);
            if(isEnd == false)
            {
                m_taskManager.AddNext((int)TASK_TYPE.SYSTEM, Task_Search, searchNum, false);
            }
            return true;
        }
    }
}
