/*
 * Keeps inactive copies of prefabs in lists keyed by the hash of the prefab's name, so Instantiate
 * can hand one back instead of creating a new object. Copies arrive in three ways: ReserveSync
 * makes them at once, ReserveAsync queues a request that UpdateSystem turns into copies a few per
 * call, and DestroyReuse returns a used instance to its prefab's list. Every pooled object is
 * deactivated, moved to the origin and, once CreateTopObject has run, parented under one shared
 * root. The two optional delegates let the owner react when an object enters or leaves the pool.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORBERIA
{
    //-----------------------------------------
    /// <summary>
    /// オブジェクトプールクラス
    /// </summary>
	//----------------------------------------
	public class ObjectPool : SystemBase
	{
		/// <summary>
		/// Called on an object taken back out of the pool by Instantiate; freshly created objects
		/// don't trigger it.
		/// </summary>
		public delegate void InstantiateDelegate(GameObject obj);
		/// <summary>
		/// Called on each object AddContainer puts in the pool, whether a new copy or a returned
		/// instance.
		/// </summary>
		public delegate void ReserveDelegate(GameObject obj);

		InstantiateDelegate m_instantiateDelegate;
		ReserveDelegate m_reserveDelegate;

		/// <summary>
		/// Pooled, inactive objects per key; the key is string.GetHashCode of the prefab name, so
		/// prefabs with equal names share one list.
		/// </summary>
		Dictionary<int, List<GameObject>> m_objectContainer = new Dictionary<int, List<GameObject>>();

		List<ReserveData> m_reserveContainer = new List<ReserveData>();
		/// <summary>
		/// Maximum number of passes UpdateSystem makes per call; change it with
		/// SetReserverReadSpeed.
		/// </summary>
		int m_reserveReadSpeed = 4;

		GameObject m_prefabPoolTop;

		//-----------------------------------------
		public ObjectPool()
		{}

		//-----------------------------------------
		public ObjectPool(InstantiateDelegate instantiateDel, ReserveDelegate reserveDel)
		{
			m_instantiateDelegate = instantiateDel;
			m_reserveDelegate = reserveDel;
		}


		//-----------------------------------------
		/// <summary>
		/// Updates the system.
		/// </summary>
		public void UpdateSystem()
		{
			if( m_reserveContainer.Count == 0 )
				return;

			// Each pass makes one copy from the head entry and drops that entry once its count
			// reaches zero; the loop stops after m_reserveReadSpeed passes or when i reaches the
			// number of entries still queued.
			for( int i = 0; i < m_reserveContainer.Count && i < m_reserveReadSpeed; i++ )
			{
				ReserveData data = m_reserveContainer[0];

				AddContainer(data.keyName.GetHashCode(),data.copyObject);

				data.copyNum--;
				if(data.copyNum <= 0)
				{
					m_reserveContainer.RemoveAt(0);
				}
			}

		}


		//-----------------------------------------
		public void CreateTopObject(GameObject parent = null)
		{
			// Only one root is created; later calls, even with another parent, change nothing.
			if(m_prefabPoolTop != null) return;

			m_prefabPoolTop = new GameObject("PrefabPoolTop");
			if(parent != null)
				m_prefabPoolTop.transform.parent = parent.transform;

		}


		//-----------------------------------------
		/// <summary>
		/// 非同期登録
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="num">Number.</param>
		public void ReserveAsync(GameObject obj,int num)
		{
			// Null objects and ones named "New Game Object", Unity's default name for a GameObject
			// created without one, are ignored.
			if(obj == null || obj.name.Equals("New Game Object")) return;

			ReserveData findData = null;

			// A request for a name already queued is merged by adding to its count.
			foreach(ReserveData data in m_reserveContainer)
			{
				if(data.keyName != obj.name) continue;

				findData = data;
				break;
			}

			if(findData != null)
			{
				findData.copyNum += num;
			}
			else
			{
				m_reserveContainer.Add(new ReserveData(obj.name,obj,num));
			}
		}


		//-----------------------------------------
		/// <summary>
		/// 即時登録
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="num">Number.</param>
		public void ReserveSync(GameObject obj,int num)
		{
			if(obj == null || obj.name.Equals("New Game Object")) return;

			for(int i = 0; i < num; i++)
			{
				AddContainer(obj.name.GetHashCode(),obj);
			}
		}


		//-----------------------------------------
		public GameObject Instantiate(GameObject obj,Vector3 pos)
		{
			// ヌルチェック
			if(obj == null)
			{
				return null;
			}

			GameObject newObj = null;

			// Looked up by the name of the object passed in, which matches the key the reserve
			// methods and DestroyReuse use for that prefab.
			int keyName = obj.name.GetHashCode();

			// 登録オブジェクトが残っているなら取得
			if(m_objectContainer.ContainsKey(keyName))
			{
				List<GameObject> list = m_objectContainer[keyName];
				if(0 < list.Count)
				{
					newObj = list[0];
					newObj.SetActive(true);

					list.RemoveAt(0);


					if(m_instantiateDelegate != null)
					{
						m_instantiateDelegate(newObj);
					}

				}
			}

			// Nothing pooled: a new object is created with no rotation. In both branches x and y
			// come from pos while z is kept from the prefab's position.
			if(newObj == null)
			{
				newObj = (GameObject)UnityEngine.Object.Instantiate(obj,new Vector3(pos.x,pos.y,obj.transform.position.z),Quaternion.Euler(Vector3.zero));
			}
			else
			{
				newObj.transform.position = new Vector3(pos.x,pos.y,obj.transform.position.z);
			}

			return newObj;
		}


		//-----------------------------------------
		/// <summary>
		/// 再利用解除
		/// </summary>
		public void DestroyReuse(GameObject obj)
		{
			// Unity names instances "Name(Clone)"; cutting at that marker makes "Bullet(Clone)"
			// key as "Bullet", the list Instantiate looks up for the Bullet prefab.
			string s = obj.name;

			int idx = s.IndexOf("(Clone)");
			if(0 <= idx)
			{
				s = s.Substring(0,idx);
			}

			// isCopy false: the instance itself goes into the pool, not a copy.
			AddContainer(s.GetHashCode(),obj,false);
		}


		//-----------------------------------------
		/// <summary>
		/// 全破棄
		/// </summary>
		public void Clear()
		{
			// Destroys only objects sitting in the pool; objects already handed out and the pool
			// root stay.
			foreach(KeyValuePair<int,List<GameObject>> pairs in m_objectContainer)
			{
				List<GameObject> list = pairs.Value;

				foreach(GameObject obj in list)
				{
					UnityEngine.Object.Destroy(((UnityEngine.Object)obj));
				}
			}

			m_objectContainer.Clear();



			m_reserveContainer.Clear();
		}


		//-----------------------------------------
		public void SetDelegate(InstantiateDelegate instantiateDel, ReserveDelegate reserveDel)
		{
			m_instantiateDelegate = instantiateDel;
			m_reserveDelegate = reserveDel;
		}


		//-----------------------------------------
		public void SetReserverReadSpeed(int speed)
		{
			m_reserveReadSpeed = speed;
		}


		//-----------------------------------------
		public bool IsReserveEmpty()
		{
			return (m_reserveContainer.Count == 0);
		}


		//-----------------------------------------
		void AddContainer(int keyName, GameObject targetObj,bool isCopy = true)
		{
			if(m_objectContainer.ContainsKey(keyName) == false)
				m_objectContainer.Add(keyName ,new List<GameObject>());

			List<GameObject> list = m_objectContainer[keyName];

			// When isCopy is true a new instance of targetObj is stored and targetObj itself is
			// left untouched.
			GameObject newObj = targetObj;

			// コピーして追加
			if(isCopy)
				newObj = UnityEngine.Object.Instantiate(targetObj) as GameObject;

			if(m_prefabPoolTop != null)
				newObj.transform.parent = m_prefabPoolTop.transform;

			newObj.transform.position = Vector3.zero;
			newObj.SetActive(false);

			list.Add(newObj);

			if(m_reserveDelegate != null)
			{
				m_reserveDelegate(newObj);
			}
		}


		/// <summary>
		/// One queued ReserveAsync request: its key name, the object to copy and how many copies
		/// are still to make.
		/// </summary>
		class ReserveData
		{
			public string keyName;
			public GameObject copyObject;
			public int copyNum;

			//-----------------------------------------
			public ReserveData(string name,GameObject obj,int num)
			{
				keyName = name;
				copyObject = obj;
				copyNum = num;
			}


		}




    }
}
