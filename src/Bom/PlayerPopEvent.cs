/*
 * Places the single-player character on a spawn point taken from serialized groups of position
 * objects and plays its pop-in animation once; during network battles it does nothing.
 * InitializeData copies the position objects' world positions into m_positionGroup, keyed by group
 * number. GetPlayerPopPosition picks a random remaining group and a random position inside it,
 * records the choice in m_playerContainer, and removes the whole group so no other player spawns
 * from it. OnEventUpdate and ChacheMainPlayer both go through GetPlayerPopPosition and snap the
 * result to a cell center, so a player whose spot was reserved earlier lands on the same cell
 * later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
	public class PlayerPopEvent : UnitEvent
	{
        [SerializeField]
        private InitializeParam[] m_initializeParam = null;

        [SerializeField]
        private Color m_editorColor = Color.cyan;

        /// <summary>
        /// Spawn world positions grouped by InitializeParam.groupNo. A group is removed as soon as
        /// any one of its positions is handed out.
        /// </summary>
        private Dictionary<int, List<Vector3>> m_positionGroup = new Dictionary<int, List<Vector3>>();

        /// <summary>
        /// Position given to each player, keyed by the player object's hash code, so asking again
        /// for the same player returns the same spot.
        /// </summary>
        private Dictionary<int, Vector3> m_playerContainer = new Dictionary<int, Vector3>(4);

        // !<初期化フラグ
        private bool m_initialized = false;

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void OnEventStart()
        {
            base.OnEventStart();

            if (null == m_initializeParam)
            {
                // 実行しない場合はイベント削除
                Object.Destroy(gameObject);
                return;
            }

            // Filled only when empty, because GetPlayerPopPosition may already have built the
            // groups. InitializeData appends rather than replaces, so a second run would add
            // duplicate positions.
            if (0 == m_positionGroup.Count)
            {
                InitializeData();
            }
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        protected override void OnEventUpdate()
        {
            // Runs once. m_initialized is set only after a player has been placed, and every
            // earlier return leaves it false, so the attempt repeats on the next update.
            if (IsPause() || m_initialized)
            {
                return;
            }

            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // Waits for the map, which the cell snapping below needs, and for the current scene
            // block.
            if (null == commonWork.Map ||
                null == GetCurrentSceneBlock())
            {
                return;
            }

            // ネットワークマッチならスキップ
            NetBattleManager netManager = BomGameEngine.GetInstance().GetNetBattleManager();
            if (null != netManager && netManager.IsNetworkBattle())
            {
                // ネットワークマッチなら接続先のプレイヤーが初期出現位置に現れるのでスキップ
                return;
            }

            // コモンワークに登録済みのプレイヤーがみつからなかったら
            // 新しいプレイヤーを出現させる
            Map map = commonWork.Map;
            Player player = commonWork.Player;
            // Falls back to a new instance of the player prefab at the origin; its real position
            // is set further down.
            if (null == player)
            {
                var prefabObject = Player.GetPlayerPrefab();
                player = InstantiateSceneBlockChild<Player>(prefabObject, Vector3.zero);
            }
            if (null == player)
            {
                return;
            }

            // プレイヤーの表示オンと位置設定をする
            if (!player.gameObject.activeSelf)
            {
                // The player can arrive inactive, as ChacheMainPlayer leaves it.
                player.gameObject.SetActive(true);
            }

            // 使用している場合はユーザー設定を適用
            if (player == commonWork.Player)
            {
                var avatarData = commonWork.PlayData.avatarData;
                if (null != avatarData)
                {
                    player.SetPlayerType(avatarData.assetId);
                    player.InitializeBaseStatus(avatarData.defaultFire, avatarData.defaultSpeed, avatarData.defaultBomb);
                    player.SetBaseStatusMax(avatarData.maxFire, avatarData.maxSpeed, avatarData.maxBomb);
                }
            }

            // プレイヤー初期位置を取得する
            Vector2 initPos = GetPlayerPopPosition(player, true);

            // initPos is turned into a cell index and back again, so the player stands on the
            // center of the cell that holds the spawn point rather than on the raw object
            // position.
            player.SetCorePosition(map.GetCellCenterWorldPos(map.GetCellPos(initPos)));

            // プレイヤー出現演出を開始
            player.StartPopAnimation(Character.POP_ANIM_TYPE.SCALE, 0.3f);

            m_initialized = true;
        }

        /// <summary>
        /// メインプレイヤーを出現させないで初期位置に生成する
        /// ネットワークマッチ中に呼ばれる
        /// </summary>
        public void ChacheMainPlayer()
        {
            // Creates the main player ahead of time at its spawn cell but leaves it inactive. It
            // returns without doing anything when CommonWork already holds a player or the map is
            // missing. Because the spot is recorded in m_playerContainer under this instance, a
            // later GetPlayerPopPosition call for it returns the same cell.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork == null || commonWork.Player != null || commonWork.Map == null)
            {
                return;
            }
            Map map = commonWork.Map;

            var prefabObject = Player.GetPlayerPrefab();
            Player player = InstantiateSceneBlockChild<Player>(prefabObject, Vector3.zero);

            // プレイヤー初期位置を取得する
            Vector2 initPos = GetPlayerPopPosition(player, false);
            player.SetCorePosition(map.GetCellCenterWorldPos(map.GetCellPos(initPos)));
            player.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the spawn already reserved for p, or reserves a new one. Groups are built lazily
        /// when empty. A null player, or no groups at all, yields zero. The stored Vector3 is
        /// narrowed to Vector2, dropping z.
        /// </summary>
        public Vector2 GetPlayerPopPosition(Player p, bool posLock)
        {
            lock (this)
            {
                if (null == p)
                {
                    return Vector2.zero;
                }

                if (null == m_positionGroup ||
                    0 == m_positionGroup.Count)
                {
                    InitializeData();
                    if (null == m_positionGroup ||
                        0 == m_positionGroup.Count)
                    {
                        return Vector2.zero;
                    }
                }

                Vector3 initPos = Vector3.zero;
                // A repeat call for the same player object returns the earlier choice and leaves
                // the groups untouched.
                bool foundPos = m_playerContainer.TryGetValue(p.GetHashCode(), out initPos);
                if (foundPos)
                {
                    return initPos;
                }

                // 残りがない場所を削除
                List<int> deleteGroupIndex = new List<int>();
                // Strips from every group any position already assigned to some player, then drops
                // groups left empty, so the random pick below sees only free positions.
                foreach (var iter in m_positionGroup)
                {
                    List<Vector3> objects = new List<Vector3>();
                    foreach (var pos in iter.Value)
                    {
                        foreach (Vector3 checkPos in m_playerContainer.Values)
                        {
                            if (pos.Equals(checkPos))
                            {
                                objects.Add(pos);
                            }
                        }
                    }

                    foreach (Vector3 deleteObject in objects)
                    {
                        iter.Value.Remove(deleteObject);
                    }

                    if (0 == iter.Value.Count)
                    {
                        deleteGroupIndex.Add(iter.Key);
                    }
                }

                // 残りがない場所を削除
                foreach (var index in deleteGroupIndex)
                {
                    m_positionGroup.Remove(index);
                }

                int groupCount = m_positionGroup.Count;

                // The integer Random.Range excludes its upper bound, so groupIndex falls in
                // 0..groupCount-1. The loop skips that many groups in dictionary enumeration
                // order; for example, with three groups and groupIndex 2 it skips two and picks
                // from the third. With no groups left, the loop visits nothing and zero is
                // returned.
                int groupIndex = Random.Range(0, groupCount);
                foreach (var iter in m_positionGroup)
                {
                    if (0 < groupIndex)
                    {
                        --groupIndex;
                        continue;
                    }

                    int index = iter.Key;
                    List<Vector3> positionList = iter.Value;

                    if (0 == positionList.Count)
                    {
                        continue;
                    }

                    int popPosIndex = Random.Range(0, positionList.Count);
                    initPos = positionList[popPosIndex];
                    // The key is known to be new here, because the TryGetValue above has already
                    // returned for any registered player.
                    m_playerContainer.Add(p.GetHashCode(), initPos);   // 位置情報登録
                    // The whole group becomes unavailable, not just the chosen position. The break
                    // that follows ends the enumeration before the changed dictionary is
                    // enumerated again.
                    m_positionGroup.Remove(index);

                    break;
                }

                return initPos;
            }
        }

        /// <summary>
        /// プレイヤー出現位置リスト(単位:セル座標)を取得する
        /// </summary>
        public List<MapCell.Position> GetPopPositionList()
        {
            // Reads each object's current transform position and converts it to cell coordinates,
            // independently of m_positionGroup. Positions already handed out are therefore still
            // listed. Entries without an object are skipped.
            List<MapCell.Position> cellPositionList = new List<MapCell.Position>(m_initializeParam.Length);
            Map map = BomGameEngine.GetCommonWork().Map;

            for (int i = 0; i < m_initializeParam.Length; ++i)
            {
                if (null == m_initializeParam[i].positionObject)
                {
                    continue;
                }
                cellPositionList.Add(
                    map.GetCellPos(m_initializeParam[i].positionObject.transform.position) );
            }

            return cellPositionList;
        }

		/// <summary>
		/// 位置情報初期化
		/// </summary>
		private void InitializeData()
        {
            // Positions are appended, never replaced. With no params, the event's own position
            // becomes the only spawn, in group 0.
            if (null != m_initializeParam)
            {
                for (int i = 0; i < m_initializeParam.Length; ++i)
                {
                    InitializeParam param = m_initializeParam[i];

                    if (null == param.positionObject)
                    {
                        continue;
                    }

                    int groupIndex = param.groupNo;
                    if (!m_positionGroup.ContainsKey(groupIndex))
                    {
                        m_positionGroup.Add(groupIndex, new List<Vector3>(2));
                    }

                    m_positionGroup[groupIndex].Add(param.positionObject.transform.position);
                }
            }
            else
            {
                int groupIndex = 0;
                if (!m_positionGroup.ContainsKey(groupIndex))
                {
                    m_positionGroup.Add(groupIndex, new List<Vector3>(1));
                }

                m_positionGroup[groupIndex].Add(this.transform.position);
            }
        }

		/// <summary>
		/// 指定されたGameObjectの子供の出現位置情報を取得する
		/// </summary>
		private GameObject[] FilterObjectList(InitializeParam[] paramList)
        {
            // Collects the objects that GetUtility.GetYoungestChildlenObject returns for each
            // parameter's position object, skipping entries without one. With no params, the
            // event's own GameObject is the only entry.
            GameObject[] posObjectList = null;
            if (null != paramList)
            {
                var posObjects = new List<GameObject>();
                foreach (var param in paramList)
                {
                    GameObject posObject = param.positionObject;
                    if (null == posObject)
                    {
                        continue;
                    }
                    var childObjects = GetUtility.GetYoungestChildlenObject(posObject.transform);
                    foreach (var childObject in childObjects)
                    {
                        posObjects.Add(childObject);
                    }
                }
                posObjectList = posObjects.ToArray();
            }
            else
            {
                posObjectList = new GameObject[ 1 ];
                posObjectList[0] = gameObject;
            }

            return posObjectList;
        }

        // ====================================================
        // 内部構造体(Inspector表示用)
        // ====================================================

        [System.Serializable]
        private class InitializeParam
        {
            /// <summary>
            /// Positions sharing a groupNo form one group, and only one player can spawn from a
            /// group.
            /// </summary>
            public int groupNo = 0;
            public GameObject positionObject = default(GameObject);

            [HideInInspector]
            public bool isFinished = false;
        }
    }
}
