/*
 * Spawns bombs once, at every valid anchor cell, and then removes its own game object.
 * OnEventStart cleans the prefab list and expands the anchors into their deepest children. The
 * first unpaused update with a ready map spawns a random bomb on each cell and destroys the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    public class BombPopEvent : UnitEvent
    {
        //========================================================
        // SerializeField Parameters
        [SerializeField]
        private PopData[] m_popList = null;
        [SerializeField]
        private GameObject[] m_popPositionList = null;
        [SerializeField]
        private Color m_editorColor = Color.green;

        //========================================================
        // MonoBehaviour Methods
        //========================================================
        public BombPopEvent()
        { }

        #region Unity Events

        protected override void Awake()
        {
            base.Awake();
            this.m_InitializeEvent = true;
        }

        protected override void OnEventStart()
        {
            InitializeParam();
        }

        protected override void OnEventUpdate()
        {
            if (IsPause())
            {
                return;
            }
            CommonWork comwork = BomGameEngine.GetCommonWork();
            // Returns without destroying, so the spawn retries next frame until the map and scene
            // block exist.
            if (comwork == null || comwork.Map == null || GetCurrentSceneBlock() == null)
            {
                return;
            }

            Map map = comwork.Map;
            List<MapCell.Position> placeList = GetUtility.CreateCellPositionList(m_popPositionList);
            // With nowhere to spawn or nothing to spawn, the event removes itself at once.
            if (placeList == null || placeList.Count == 0 || m_popList.Length == 0)
            {
                DestroyUnitGameObject();
                return;
            }
            // Each listed cell gets its own random bomb, with no lottery or count limit.
            foreach (MapCell.Position pos in placeList)
            {
                MapCell cell = map.GetCell(pos);
                if (!IsPopEnableCell(cell))
                {
                    continue;
                }
                int index = UnityEngine.Random.Range(0, m_popList.Length);
                PopData data = m_popList[index];
                Bomb block = this.InstantiateSceneBlockChild<Bomb>(data.bomb, cell.GetWorldRect().center);
                // The power comes from the chosen entry and the timer is always
                // Bomb.EXPLOSION_TIME.
                block.SetParam(new Bomb.Param(data.pow, Bomb.EXPLOSION_TIME));
            }
            // Destroying the object after one pass makes the event one-shot.
            DestroyUnitGameObject();
        }

        /// <summary>
        /// Accepts any non-null cell; subclasses can override this to add conditions.
        /// </summary>
        protected virtual bool IsPopEnableCell(MapCell cell)
        {
            if (cell == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        //========================================================
        // Private Methods
        private void InitializeParam()
        {
            // ポップデータ
            if (m_popList != null)
            {
                List<PopData> list = new List<PopData>();
                foreach (PopData data in m_popList)
                {
                    // Drops entries without a prefab so that the random pick in OnEventUpdate
                    // never lands on an empty slot.
                    if (data.bomb == null)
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

            // ポップ位置
            m_popPositionList = FilterObjectList(m_popPositionList);
        }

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
                // Unlike the block version, a null list defaults to this event's own position
                // instead of an empty one.
                posList = new GameObject[1];
                posList[0] = this.gameObject;
            }
            return posList;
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
        /// True when GetCellLength to checkPos is at most len, default 1.
        /// </summary>
        private bool IsNearUnit(GameUnit unit, MapCell.Position checkPos, int len = 1)
        {
            return unit.GetCellLength(checkPos) <= len;
        }

        //========================================================
        // structure
        //========================================================
        [Serializable]
        class PopData
        {
            public GameObject bomb = null;
            public int pow = 1;
        }
    }
}
