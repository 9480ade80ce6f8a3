/*
 * Wraps one static ObjectPool shared by the whole game and forwards each public call to it
 * unchanged. The two callbacks given to the pool keep the stage's unit container in step with
 * pooled objects. Objects handed out get their GameUnit components registered and initialised, and
 * objects put back get them reset and unregistered.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
	//-----------------------------------------
	/// <summary>
	/// ゲーム全体で共有するプレハブのオブジェクトプール.
	/// トップオブジェクトの生成・更新・クリアは BomGameEngine が行う.
	/// </summary>
	//-----------------------------------------
	public static class PrefabPool
	{
		/// <summary>
		/// OnInstantiate and OnReserve are passed to the pool's constructor as its hooks for
		/// handing out and taking back objects.
		/// </summary>
		static ObjectPool m_objectPool = new ObjectPool(OnInstantiate, OnReserve);

		//-----------------------------------------
		/// <summary>
		/// プールから取り出したユニットを、ステージに戻す
		/// </summary>
		static void OnInstantiate(GameObject obj)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			// The true argument includes inactive children, so units under disabled child objects
			// are registered and initialised too.
			foreach (GameUnit unit in obj.GetComponentsInChildren<GameUnit>(true))
			{
				// When no CommonWork exists, the unit is still initialised but is not registered
				// in any container.
				if (commonWork != null)
				{
					commonWork.UnitContainer.Add(unit);
				}
				unit.InitGameUnit();
			}
		}

		//-----------------------------------------
		/// <summary>
		/// プールにしまったユニットは、ステージから外す
		/// </summary>
		static void OnReserve(GameObject obj)
		{
			CommonWork commonWork = BomGameEngine.GetCommonWork();
			foreach (GameUnit unit in obj.GetComponentsInChildren<GameUnit>(true))
			{
				// This is the reverse of the order in OnInstantiate: the unit is reset first and
				// only then removed from the container.
				unit.ResetGameUnit();
				if (commonWork != null)
				{
					commonWork.UnitContainer.Remove(unit);
				}
			}
		}

		//-----------------------------------------
		public static void CreateTopObject(GameObject parent = null)
		{
			m_objectPool.CreateTopObject(parent);
		}

		//-----------------------------------------
		public static void UpdateSystem()
		{
			m_objectPool.UpdateSystem();
		}

		//-----------------------------------------
		/// <summary>
		/// 非同期登録
		/// </summary>
		public static void ReserveAsync(GameObject obj, int num)
		{
			m_objectPool.ReserveAsync(obj, num);
		}

		//-----------------------------------------
		public static GameObject Instantiate(GameObject obj, Vector3 pos)
		{
			return m_objectPool.Instantiate(obj, pos);
		}

		//-----------------------------------------
		/// <summary>
		/// 再利用解除
		/// </summary>
		public static void DestroyReuse(GameObject obj)
		{
			m_objectPool.DestroyReuse(obj);
		}

		//-----------------------------------------
		/// <summary>
		/// 全破棄
		/// </summary>
		public static void Clear()
		{
			m_objectPool.Clear();
		}

		//-----------------------------------------
		public static void SetReserverReadSpeed(int speed)
		{
			m_objectPool.SetReserverReadSpeed(speed);
		}

		//-----------------------------------------
		public static bool IsReserveEmpty()
		{
			return m_objectPool.IsReserveEmpty();
		}
	}
}
