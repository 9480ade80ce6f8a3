/*
 * Shows marker effects on target objects once a linked switch turns on, with each entry of
 * m_targetList pairing targets with switches. An initialize task waits for the map, queues one
 * Task_Target per entry and loads the marker prefab. OnEventUpdate runs SYSTEM tasks only after
 * the INITIALIZE category is empty, so the prefab is loaded before any marker is made. Each
 * Task_Target polls its switches. On the first enabled one it either spawns markers on its targets
 * or, for an entry without targets, removes every marker made so far, and then ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    public class TargetMarkerEvent : UnitEvent
    {
		// ================================================================ //
		// 内部構造体
		// ================================================================ //
		private enum TASK_TYPE
        {
            INITIALIZE = 0,     // !< 初期化処理
            SYSTEM,

            MAX_NUM
        }

        [System.Serializable]
        public class TargetData
        {
            /// <summary>
            /// Objects that get a marker once a switch is enabled. An empty array turns the entry
            /// into a command that clears all markers.
            /// </summary>
            public GameObject[] target = default(GameObject[]);

            public Switch[] eventSwitch = default(Switch[]);
        }

		// ================================================================ //
		// インスタンス変数
		// ================================================================ //
		[SerializeField]
        TargetData[] m_targetList = null;

        /// <summary>
        /// Loaded in Task_Initialize; every marker is an instance of this prefab.
        /// </summary>
        GameObject m_targetPrefab = null;

        // 時間間隔で生成するタスク管理
        private LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);

        /// <summary>
        /// Markers created by all entries, kept in one shared list so that an entry without targets
        /// can remove them.
        /// </summary>
        List<GameObject> m_targetObjectList = new List<GameObject>();

		// ================================================================ //
		// 関数
		// ================================================================ //
		/// <summary>
		/// スタート processing
		/// </summary>
		protected override void OnEventStart()
        {
            // The initialize task is queued here, at event start, and OnEventUpdate keeps running
            // it until it succeeds.
            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
        }

        /// <summary>
        /// 更新 processing
        /// </summary>
        protected override void OnEventUpdate()
        {
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }

            if (IsPause())
            {
                return;
            }

            // ゲーム中 タスク
            for (int i = (int)TASK_TYPE.SYSTEM,
                     iMax = (int)TASK_TYPE.MAX_NUM;
                     i < iMax; ++i)
            {
                m_taskManager.Execute(i);
            }
        }

        // 初期化
        private bool Task_Initialize(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (IsInitialized())
            {
                return true;
            }

			// コモンワーク取得
			CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (null == commonWork ||
                null == commonWork.Map)
            {
                // まだコモンワークの初期化ができてないので再度初期化待ちを行う
                return false;
            }

            // One task per entry, each receiving its TargetData as tParam.
            foreach(TargetData targetData in m_targetList)
            {
                m_taskManager.Add((int)TASK_TYPE.SYSTEM,Task_Target, targetData);
            }

            // リソースマネージャ取得
            LORBERIA.ResourceManager resManager = BomGameEngine.GetInstance().GetResourceManager();

            // ターゲットマーカープレハブロード
            m_targetPrefab = resManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("Tutorial_Focus"), null) as GameObject;

            // 初期化終了
            InitializeFinished();

            return true;
        }

        private bool Task_Target(LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (tParam == null)
            {
                return true;
            }

            TargetData targetData = (TargetData)tParam;

            // An entry without switches can never fire, so its task ends at once.
            if (targetData.eventSwitch == null || targetData.eventSwitch.Length == 0 )
            {
                return true;
            }

            // Switches are told to start checking only on the task's first run.
            if (nExecNum == 1)
            {
                foreach (Switch eventSwitch in targetData.eventSwitch)
                {
                    eventSwitch.StartCheck();
                }
            }

            foreach (Switch eventSwitch in targetData.eventSwitch)   // スイッチ抜けたら消す
            {
                // Only the first enabled switch matters: the entry acts once and the task ends.
                // With no switch enabled, the task returns false and polls again on the next
                // update.
                if (!eventSwitch.IsSwitchEnable())
                    continue;

                if (targetData.target != null && 0 < targetData.target.Length )   // スイッチ抜けたら消す
                {
                    foreach (GameObject target in targetData.target)
                    {
                        if (null == target)
                        {
                            continue;
                        }

                        GameUnit component = target.GetComponent<GameUnit>();
                        GameObject createdMarkerObject = null;

                        // コンポーネントがアタッチされていなかったらそのオブジェクトに対して無理やりエミッタを指す
                        if (null == component){
                            if (target.activeSelf)
                            {
                                createdMarkerObject = GameUnit.InstantiateEmptyOwner2D(m_targetPrefab, target.transform.position);
                                createdMarkerObject.transform.parent = target.transform;
                            }
                        }
                        else if (component.gameObject.activeSelf)
                        {
                            // A GameUnit target gets a child marker at its core position, fitted
                            // to the unit when the marker carries a TargetMarker component.
                            createdMarkerObject = component.InstantiateChild2D(m_targetPrefab, component.GetCorePosition());

                            var markerComponent = createdMarkerObject.GetComponent<TargetMarker>();
                            if (null != markerComponent)
                            {
                                markerComponent.FitSize(component, 0.5f);
                            }
                        }

                        if (null != createdMarkerObject)
                        {
                            m_targetObjectList.Add(createdMarkerObject);
                        }
                    }
                }
                else
                {
                    // 静止対象がない場合は生成したポインタを削除
                    foreach (GameObject o in m_targetObjectList)
                    {
                        // Markers are handed back through PrefabPool.DestroyReuse rather than
                        // destroyed directly.
                        PrefabPool.DestroyReuse(o);
                    }

                    m_targetObjectList.Clear();
                }

                return true;
            }

            return false;
        }
    }
}
