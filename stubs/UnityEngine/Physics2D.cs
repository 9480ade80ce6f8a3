// Part of the stand-in for Unity: 2D physics as box bounds. Each fixed step, overlaps of active trigger colliders
// (one side with a Rigidbody2D, the pair not ignored) send OnTriggerEnter2D/Stay2D/Exit2D; Raycast tests the same bounds.
// Rigidbody2D holds its values; bodies are not moved (forces are not applied).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] bool m_IsTrigger;
		[SerializeField] Vector2 m_Offset;

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }

		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				Vector2 size = LocalSize;
				Vector3 center = transform.TransformPoint(m_Offset);
				// The box stays axis-aligned here: the transform's rotation is ignored and only
				// lossyScale sizes it, while Unity's BoxCollider2D turns with its transform.
				return new Bounds(new Vector3(center.x, center.y, transform.position.z), new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
			}
		}

	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
		internal override Vector2 LocalSize { get { return m_Size; } }
	}

	public sealed class Rigidbody2D : Component
	{
		[SerializeField] Vector2 m_Velocity;
		[SerializeField] float m_AngularVelocity;
		[SerializeField] bool m_IsKinematic;
		[SerializeField] float m_GravityScale = 1f;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }

		/// <summary>
		/// Forces and torque are dropped here, where Unity adds them to the body.
		/// </summary>
		public void AddForce(Vector2 force) {}
		public void AddTorque(float torque) {}

		// 剛体は動かないので、眠りも目覚めも何も変えない
		public void Sleep() {}
		public void WakeUp() {}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		static readonly HashSet<long> s_contacts = new HashSet<long>();
		static readonly HashSet<long> s_ignored = new HashSet<long>();
		static readonly Dictionary<long, KeyValuePair<Collider2D, Collider2D>> s_pairs = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();

		static List<Collider2D> ActiveColliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Object o in PlayerLoop.FindObjects(typeof(Collider2D)))
			{
				if (((Collider2D)o).enabled) { list.Add((Collider2D)o); }
			}
			return list;
		}

		/// <summary>The first collider whose bounds the ray meets (a zero direction tests the point).</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity); }

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
		{
			RaycastHit2D best = new RaycastHit2D();
			float bestDistance = float.PositiveInfinity;
			foreach (Collider2D collider in ActiveColliders())
			{
				float d;
				if (!Intersect(collider.bounds, origin, direction.normalized, out d) || d > distance || d >= bestDistance) { continue; }
				bestDistance = d;
				best = new RaycastHit2D { collider = collider, point = origin + direction.normalized * d, distance = d };
			}
			return best;
		}

		// 2D: depth (z) plays no part, as for the raycast
		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
		}

		static bool Intersect(Bounds b, Vector2 origin, Vector2 direction, out float distance)
		{
			float tMin = 0f;
			float tMax = float.PositiveInfinity;
			distance = 0f;
			float[] o = { origin.x, origin.y };
			float[] d = { direction.x, direction.y };
			float[] min = { b.min.x, b.min.y };
			float[] max = { b.max.x, b.max.y };
			for (int i = 0; i < 2; ++i)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < min[i] || o[i] > max[i]) { return false; }
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i];
				float t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) { return false; }
			}
			distance = tMin;
			return true;
		}

		/// <summary>The pair gets no trigger messages while ignored.</summary>
		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) { return; }
			if (ignore) { s_ignored.Add(Key(collider1, collider2)); }
			else { s_ignored.Remove(Key(collider1, collider2)); }
		}

		static long Key(Collider2D a, Collider2D b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		// PlayerLoop: 固定ステップごとのトリガー判定
		internal static void Step(float deltaTime)
		{
			List<Collider2D> colliders = ActiveColliders();
			Rigidbody2D[] bodies = colliders.ConvertAll(c => c.attachedRigidbody).ToArray();
			Bounds[] bounds = colliders.ConvertAll(c => c.bounds).ToArray();
			HashSet<long> now = new HashSet<long>();
			for (int i = 0; i < colliders.Count; ++i)
			{
				for (int j = i + 1; j < colliders.Count; ++j)
				{
					Collider2D a = colliders[i], b = colliders[j];
					// Pairs in which neither collider is a trigger are skipped, so
					// OnCollisionEnter2D, OnCollisionStay2D and OnCollisionExit2D are never sent
					// here; Unity sends them for solid colliders that touch.
					if (!a.isTrigger && !b.isTrigger) { continue; }
					Rigidbody2D ra = bodies[i], rb = bodies[j];
					if ((ra == null && rb == null) || ra == rb) { continue; }
					long key = Key(a, b);
					if (s_ignored.Contains(key) || !Overlap(bounds[i], bounds[j])) { continue; }
					now.Add(key);
					s_pairs[key] = new KeyValuePair<Collider2D, Collider2D>(a, b);
					string message = s_contacts.Contains(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
					Send(a, b, message);
				}
			}
			foreach (long key in s_contacts)
			{
				if (now.Contains(key)) { continue; }
				KeyValuePair<Collider2D, Collider2D> pair = s_pairs[key];
				s_pairs.Remove(key);
				Send(pair.Key, pair.Value, "OnTriggerExit2D");
			}
			s_contacts.Clear();
			s_contacts.UnionWith(now);
		}

		static void Send(Collider2D a, Collider2D b, string message)
		{
			if (a != null && b != null) { Messages.Send(a.gameObject, message, b); }
			if (a != null && b != null) { Messages.Send(b.gameObject, message, a); }
		}

		internal static void Reset()
		{
			s_contacts.Clear();
			s_pairs.Clear();
			s_ignored.Clear();
		}
	}
}
