// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D and its boxes): motion with damping and trigger messages; no gravity, no solid collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Rigidbody2D : Component {
		public float mass = 1f;
		/// <summary>
		/// Defaults to 3 here; Unity's linear drag on a new Rigidbody2D is 0.
		/// </summary>
		public float drag = 3f;
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;

		static Rigidbody2D() {
			EngineLoop.PhysicsStep += Step;
		}

		// A force acts for one fixed step of 0.02 s (as Unity's ForceMode2D.Force applied once).
		public void AddForce(Vector2 force) {
			if(!isKinematic) velocity += force / mass * 0.02f;
		}

		/// <summary>
		/// Divides by mass and applies no time step, whereas Unity turns torque into angular
		/// velocity through the body's inertia over the step.
		/// </summary>
		public void AddTorque(float torque) {
			if(!isKinematic) angularVelocity += torque / mass;
		}

		static void Step() {
			float dt = Time.deltaTime;
			foreach(Rigidbody2D b in FindObjectsOfType<Rigidbody2D>()) {
				if(b.isKinematic) continue;
				float k = Mathf.Max(0f, 1f - b.drag * dt);
				if(b.velocity.x != 0f || b.velocity.y != 0f) b.transform.position += (Vector3)(b.velocity * dt);
				if(b.angularVelocity != 0f) b.transform.eulerAngles += new Vector3(0f, 0f, b.angularVelocity * dt);
				b.velocity *= k;
				b.angularVelocity *= k;
				if(b.velocity.sqrMagnitude < 1e-4f) b.velocity = Vector2.zero;
			}
		}
	}

	// World boxes are the axis-aligned bounds of the shape's points through the transform; rotation widens them.
	public abstract class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;
		static HashSet<(int, int)> touching = new HashSet<(int, int)>();

		static Collider2D() {
			EngineLoop.PhysicsStep += Step;
		}

		internal abstract Vector2[] Shape();

		void Box(out Vector2 lo, out Vector2 hi) {
			lo = new Vector2(float.MaxValue, float.MaxValue);
			hi = new Vector2(float.MinValue, float.MinValue);
			foreach(Vector2 p in Shape()) {
				Vector3 w = transform.TransformPoint(p + offset);
				lo = new Vector2(Mathf.Min(lo.x, w.x), Mathf.Min(lo.y, w.y));
				hi = new Vector2(Mathf.Max(hi.x, w.x), Mathf.Max(hi.y, w.y));
			}
		}

		public Bounds bounds {
			get {
				Vector2 lo, hi;
				Box(out lo, out hi);
				return new Bounds((lo + hi) / 2f, hi - lo);
			}
		}

		// Unity's rule: a pair sends trigger messages when one is a trigger and they are on different bodies (at least one).
		static void Step() {
			List<Collider2D> cs = new List<Collider2D>();
			foreach(Collider2D c in FindObjectsOfType<Collider2D>()) {
				if(c.enabled) cs.Add(c);
			}
			int n = cs.Count;
			Vector2[] lo = new Vector2[n], hi = new Vector2[n];
			Rigidbody2D[] rb = new Rigidbody2D[n];
			for(int i = 0; i < n; i++) {
				cs[i].Box(out lo[i], out hi[i]);
				rb[i] = cs[i].GetComponentInParent<Rigidbody2D>();
			}
			HashSet<(int, int)> now = new HashSet<(int, int)>();
			for(int i = 0; i < n; i++) {
				for(int j = i + 1; j < n; j++) {
					Collider2D a = cs[i], b = cs[j];
					if(!a.isTrigger && !b.isTrigger || rb[i] == rb[j]) continue;
					if(lo[i].x > hi[j].x || lo[j].x > hi[i].x || lo[i].y > hi[j].y || lo[j].y > hi[i].y) continue;
					int x = a.GetInstanceID(), y = b.GetInstanceID();
					(int, int) key = x < y ? (x, y) : (y, x);
					now.Add(key);
					string m = touching.Contains(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
					a.gameObject.SendMessage(m, b, SendMessageOptions.DontRequireReceiver);
					b.gameObject.SendMessage(m, a, SendMessageOptions.DontRequireReceiver);
				}
			}
			// Pairs that stopped overlapping are just dropped, so OnTriggerExit2D is never sent,
			// unlike Unity.
			touching = now;
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		internal override Vector2[] Shape() {
			return new Vector2[] { size / -2f, size / 2f, new Vector2(size.x, -size.y) / 2f, new Vector2(-size.x, size.y) / 2f };
		}
	}

	public class PolygonCollider2D : Collider2D {
		public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, 0.5f) };
		internal override Vector2[] Shape() {
			return points;
		}
	}

	public class EdgeCollider2D : Collider2D {
		public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
		internal override Vector2[] Shape() {
			return points;
		}
	}
}
