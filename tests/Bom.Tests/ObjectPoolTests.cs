/*
 * Checks that ObjectPool recycles prefab copies. A released copy is deactivated and parked under
 * the pool's top object, and the next Instantiate of that prefab reactivates and moves it. Copies
 * reserved ahead are built over several UpdateSystem calls before use.
 */
using LORBERIA;
using UnityEngine;
using Xunit;

namespace Bom.Tests
{
	// Pooled copies of a prefab: a released object is handed back instead of a new copy.
	[Collection("Engine")]
	public class ObjectPoolTests
	{
		public ObjectPoolTests() { PlayerLoop.Reset(); }

		[Fact]
		public void InstantiateAfterDestroyReuse_HandsBackTheReleasedObject()
		{
			var pool = new ObjectPool();
			// Released and reserved copies are parented to the "PrefabPoolTop" object this
			// creates, so it must exist first.
			pool.CreateTopObject();
			var prefab = new GameObject("Bomb");

			GameObject first = pool.Instantiate(prefab, new Vector3(1f, 2f, 0f));
			pool.DestroyReuse(first);
			Assert.False(first.activeSelf);
			Assert.Equal("PrefabPoolTop", first.transform.parent.name);

			GameObject second = pool.Instantiate(prefab, new Vector3(3f, 4f, 0f));
			Assert.Same(first, second);
			Assert.True(second.activeSelf);
			Assert.Equal(new Vector3(3f, 4f, 0f), second.transform.position);
			// The single released copy is already taken, so this call must build a fresh one.
			Assert.NotSame(first, pool.Instantiate(prefab, Vector3.zero));
		}

		[Fact]
		public void ReserveAsync_MakesCopiesOverUpdates_ThenInstantiateUsesThem()
		{
			var pool = new ObjectPool();
			pool.CreateTopObject();
			var prefab = new GameObject("Fire");
			pool.ReserveAsync(prefab, 3);
			Assert.False(pool.IsReserveEmpty());

			// The loop is capped at three updates so that a stalled reserve fails the assert
			// rather than looping forever.
			for (int i = 0; i < 3 && !pool.IsReserveEmpty(); ++i) { pool.UpdateSystem(); }
			Assert.True(pool.IsReserveEmpty());

			for (int i = 0; i < 3; ++i) { Assert.Equal("PrefabPoolTop", pool.Instantiate(prefab, Vector3.zero).transform.parent.name); }
			// Only three copies were reserved, so the fourth is built new and has no pool parent.
			Assert.Null(pool.Instantiate(prefab, Vector3.zero).transform.parent);
		}
	}
}
