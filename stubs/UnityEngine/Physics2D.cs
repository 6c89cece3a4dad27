// Stand-in for Unity's 2D physics and mouse messages: bodies integrate velocity and gravity, dynamic
// bodies are pushed out of solid colliders, overlaps send trigger/collision messages. Axis-aligned shapes only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public float drag;
		public bool isKinematic;
		public bool simulated = true;
		public bool freezeRotation;
		public RigidbodyInterpolation2D interpolation;
		internal Vector2 force;

		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse) velocity += force / Math.Max(mass, 1e-4f);
			else this.force += force;
		}

		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	/// <summary>A 3D box; only mouse messages use it (seen along the camera's view).</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal bool Contains(Vector2 p)
		{
			Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
			return Math.Abs(p.x - c.x) <= Math.Abs(size.x * s.x) / 2f && Math.Abs(p.y - c.y) <= Math.Abs(size.y * s.y) / 2f;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal Vector2 Scale { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }

		internal Vector2 Center { get { return transform.TransformPoint(offset); } }

		/// <summary>The shape's axis-aligned box in world space.</summary>
		internal virtual Rect Box { get { Vector2 c = Center; return new Rect(c.x, c.y, 0, 0); } }

		internal virtual bool Contains(Vector2 p) { Rect b = Box; return p.x >= b.xMin && p.x <= b.xMax && p.y >= b.yMin && p.y <= b.yMax; }

		internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

		public Bounds bounds { get { Rect b = Box; return new Bounds(b.center, b.size); } }

		public bool IsTouching(Collider2D collider) { return Physics2D.Touching(this, collider); }

		public bool OverlapPoint(Vector2 point) { return Contains(point); }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		/// <summary>
		/// Only scale is applied to the size, not rotation, so a rotated box still collides, is hit
		/// by rays and reports bounds as if unrotated, whereas Unity uses the oriented box.
		/// </summary>
		internal override Rect Box
		{
			get
			{
				Vector2 c = Center, s = Vector2.Scale(size, Scale);
				return new Rect(c.x - s.x / 2f, c.y - s.y / 2f, s.x, s.y);
			}
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal float WorldRadius { get { return radius * Math.Max(Scale.x, Scale.y); } }

		internal override Rect Box { get { Vector2 c = Center; float r = WorldRadius; return new Rect(c.x - r, c.y - r, 2 * r, 2 * r); } }

		internal override bool Contains(Vector2 p) { return (p - Center).sqrMagnitude <= WorldRadius * WorldRadius; }
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

		internal override Rect Box
		{
			get
			{
				Vector2[] w = points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
				float x0 = w.Min(p => p.x), x1 = w.Max(p => p.x), y0 = w.Min(p => p.y), y1 = w.Max(p => p.y);
				return new Rect(x0, y0, x1 - x0, y1 - y0);
			}
		}
	}

	public class Collision2D
	{
		internal Collider2D other, self;
		public Collider2D collider { get { return other; } }
		public Collider2D otherCollider { get { return self; } }
		public GameObject gameObject { get { return other.gameObject; } }
		public Transform transform { get { return other.transform; } }
		public Rigidbody2D rigidbody { get { return other.attachedRigidbody; } }
		/// <summary>
		/// Deliver in this stub never sets this, so it reads zero in collision messages, whereas
		/// Unity fills in the relative velocity of the two bodies.
		/// </summary>
		public Vector2 relativeVelocity { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public class Physics2D
	{
		public static Vector2 gravity = new Vector2(0f, -9.81f);
		public const int DefaultRaycastLayers = ~(1 << 2);
		const float Touch = 0.002f;
		static readonly HashSet<Tuple<Collider2D, Collider2D>> ignored = new HashSet<Tuple<Collider2D, Collider2D>>();
		static HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();
		static readonly GameObject[] mouseDownOn = new GameObject[2];

		internal static void Reset() { ignored.Clear(); contacts.Clear(); mouseDownOn[0] = mouseDownOn[1] = null; }

		static List<Collider2D> All() { return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList(); }

		static bool Ignored(Collider2D a, Collider2D b) { return ignored.Contains(Tuple.Create(a, b)) || ignored.Contains(Tuple.Create(b, a)); }

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
		{
			if (ignore) ignored.Add(Tuple.Create(collider1, collider2));
			else { ignored.Remove(Tuple.Create(collider1, collider2)); ignored.Remove(Tuple.Create(collider2, collider1)); }
		}

		internal static bool Touching(Collider2D a, Collider2D b) { return contacts.Contains(Tuple.Create(a, b)) || contacts.Contains(Tuple.Create(b, a)); }

		static bool Overlap(Collider2D a, Collider2D b, float margin)
		{
			if (a is CircleCollider2D && b is CircleCollider2D)
			{
				float r = ((CircleCollider2D)a).WorldRadius + ((CircleCollider2D)b).WorldRadius + margin;
				return (a.Center - b.Center).sqrMagnitude <= r * r;
			}
			if (a is CircleCollider2D || b is CircleCollider2D)
			{
				CircleCollider2D c = (CircleCollider2D)(a is CircleCollider2D ? a : b);
				Rect box = (c == a ? b : a).Box;
				Vector2 p = c.Center;
				Vector2 q = new Vector2(Mathf.Clamp(p.x, box.xMin, box.xMax), Mathf.Clamp(p.y, box.yMin, box.yMax));
				float r = c.WorldRadius + margin;
				return (p - q).sqrMagnitude <= r * r;
			}
			Rect x = a.Box, y = b.Box;
			return x.xMin <= y.xMax + margin && y.xMin <= x.xMax + margin && x.yMin <= y.yMax + margin && y.yMin <= x.yMax + margin;
		}

		/// <summary>One fixed step: move bodies, push dynamic ones out of solids, send contact messages.</summary>
		internal static void Step(float dt)
		{
			List<Rigidbody2D> bodies = Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.simulated).ToList();
			foreach (Rigidbody2D b in bodies)
			{
				if (!b.isKinematic)
				{
					b.velocity += gravity * b.gravityScale * dt + b.force / Math.Max(b.mass, 1e-4f) * dt;
					if (b.drag > 0f) b.velocity *= 1f / (1f + b.drag * dt);
				}
				b.force = Vector2.zero;
				if (b.velocity != Vector2.zero) b.transform.position += (Vector3)(b.velocity * dt);
				if (!b.freezeRotation && b.angularVelocity != 0f) b.transform.Rotate(0f, 0f, b.angularVelocity * dt);
			}
			List<Collider2D> all = All();
			foreach (Rigidbody2D b in bodies)
			{
				if (b.isKinematic || b.destroyed) continue;
				foreach (Collider2D mine in all.Where(c => !c.isTrigger && c.attachedRigidbody == b))
					foreach (Collider2D other in all)
						if (!other.isTrigger && other.attachedRigidbody != b && !Ignored(mine, other) && Overlap(mine, other, 0f)) PushOut(b, mine, other);
			}
			HashSet<Tuple<Collider2D, Collider2D>> now = new HashSet<Tuple<Collider2D, Collider2D>>();
			for (int i = 0; i < all.Count; i++)
			{
				Rigidbody2D ra = all[i].attachedRigidbody;
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider2D a = all[i], b = all[j];
					Rigidbody2D rb = b.attachedRigidbody;
					if (ra == null && rb == null || ra == rb || Ignored(a, b)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					if (Overlap(a, b, trigger ? 0f : Touch)) now.Add(Tuple.Create(a, b));
				}
			}
			HashSet<Tuple<Collider2D, Collider2D>> before = contacts;
			contacts = now;
			foreach (Tuple<Collider2D, Collider2D> p in now)
				Contact(p.Item1, p.Item2, before.Contains(p) ? "Stay" : "Enter");
			foreach (Tuple<Collider2D, Collider2D> p in before)
				if (!now.Contains(p)) Contact(p.Item1, p.Item2, "Exit");
		}

		static void PushOut(Rigidbody2D body, Collider2D mine, Collider2D other)
		{
			Rect a = mine.Box, b = other.Box;
			float left = a.xMax - b.xMin, right = b.xMax - a.xMin, down = a.yMax - b.yMin, up = b.yMax - a.yMin;
			float dx = left < right ? -left : right, dy = down < up ? -down : up;
			Vector2 v = body.velocity;
			if (Math.Abs(dx) < Math.Abs(dy))
			{
				body.transform.position += new Vector3(dx, 0f, 0f);
				if (v.x * dx < 0f) v.x = 0f;
			}
			else
			{
				body.transform.position += new Vector3(0f, dy, 0f);
				if (v.y * dy < 0f) v.y = 0f;
			}
			body.velocity = v;
		}

		static void Contact(Collider2D a, Collider2D b, string phase)
		{
			bool trigger = a.isTrigger || b.isTrigger;
			Deliver(a, b, trigger, phase);
			Deliver(b, a, trigger, phase);
		}

		static void Deliver(Collider2D self, Collider2D other, bool trigger, string phase)
		{
			if (self.destroyed || self.gameObject.destroyed || other.destroyed) return;
			object arg = trigger ? (object)other : new Collision2D { self = self, other = other };
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			SendEnabled(self.gameObject, message, arg);
			Rigidbody2D rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) SendEnabled(rb.gameObject, message, arg);
		}

		/// <summary>
		/// Only enabled behaviours receive contact messages here, whereas Unity also sends
		/// collision and trigger messages to disabled MonoBehaviours.
		/// </summary>
		static void SendEnabled(GameObject go, string message, object arg)
		{
			foreach (Component c in go.GetComponents<MonoBehaviour>())
				if (!c.destroyed && ((Behaviour)c).enabled && go.activeInHierarchy) Engine.Call(c, message, arg);
		}

		// ---- queries ----

		static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

		public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }

		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return All().FirstOrDefault(c => InMask(c, layerMask) && c.Contains(point)); }

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
		{
			return All().Where(c => InMask(c, layerMask) && CircleHits(c, point, radius)).ToArray();
		}

		static bool CircleHits(Collider2D c, Vector2 p, float r)
		{
			if (c is CircleCollider2D) { float s = r + ((CircleCollider2D)c).WorldRadius; return (c.Center - p).sqrMagnitude <= s * s; }
			Rect b = c.Box;
			Vector2 q = new Vector2(Mathf.Clamp(p.x, b.xMin, b.xMax), Mathf.Clamp(p.y, b.yMin, b.yMax));
			return (p - q).sqrMagnitude <= r * r;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			Vector2 d = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			float bestT = float.PositiveInfinity;
			foreach (Collider2D c in All())
			{
				if (!InMask(c, layerMask)) continue;
				// Rays are tested against each collider's axis-aligned box, so a ray can hit a
				// circle at its bounding square, earlier than Unity would or where Unity reports
				// no hit at all.
				Rect b = c.Box;
				float t0 = 0f, t1 = distance;
				if (!Slab(origin.x, d.x, b.xMin, b.xMax, ref t0, ref t1) || !Slab(origin.y, d.y, b.yMin, b.yMax, ref t0, ref t1)) continue;
				// Where several colliders hold the ray at the same distance (its start), the one nearest the camera comes first.
				if (t0 < bestT || t0 == bestT && c.transform.position.z < best.collider.transform.position.z) { bestT = t0; best = new RaycastHit2D { collider = c, distance = t0, point = origin + d * t0 }; }
			}
			return best;
		}

		static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
		{
			if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
			float a = (min - o) / d, b = (max - o) / d;
			if (a > b) { float t = a; a = b; b = t; }
			t0 = Math.Max(t0, a);
			t1 = Math.Min(t1, b);
			return t0 <= t1;
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end) { return Linecast(start, end, DefaultRaycastLayers); }

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) { return Raycast(start, end - start, (end - start).magnitude, layerMask); }

		// ---- mouse messages ----

		/// <summary>The topmost collider under a screen point, through the camera that renders its layer.</summary>
		public static Collider2D UnderMouse(Vector3 screen)
		{
			Camera[] cameras = Camera.allCameras.OrderByDescending(c => c.depth).ToArray();
			foreach (Camera cam in cameras)
			{
				Vector2 world = cam.ScreenToWorldPoint(screen);
				Collider2D hit = All().Where(c => c.gameObject.layer != 2 && (cam.cullingMask & (1 << c.gameObject.layer)) != 0 && c.Contains(world))
					.OrderBy(c => c.transform.position.z).FirstOrDefault();
				if (hit != null) return hit;
			}
			return null;
		}

		static GameObject BoxUnderMouse(Vector3 screen)
		{
			foreach (Camera cam in Camera.allCameras.OrderByDescending(c => c.depth))
			{
				Vector2 world = cam.ScreenToWorldPoint(screen);
				BoxCollider hit = Object.FindObjectsOfType<BoxCollider>().FirstOrDefault(b => b.enabled && b.gameObject.layer != 2 && (cam.cullingMask & (1 << b.gameObject.layer)) != 0 && b.Contains(world));
				if (hit != null) return hit.gameObject;
			}
			return null;
		}

		/// <summary>As Unity: the 3D hit and the 2D hit under the mouse each get the messages.</summary>
		internal static void MouseMessages()
		{
			Collider2D over = UnderMouse(Input.mousePosition);
			MouseMessages(0, BoxUnderMouse(Input.mousePosition));
			MouseMessages(1, over == null ? null : over.gameObject);
		}

		/// <summary>
		/// Only over, down, drag and up messages are sent from this method, whereas Unity also
		/// sends OnMouseEnter, OnMouseExit and OnMouseUpAsButton.
		/// </summary>
		static void MouseMessages(int i, GameObject go)
		{
			if (go != null) Engine.Send(go, "OnMouseOver", null);
			if (Input.GetMouseButtonDown(0) && go != null) { mouseDownOn[i] = go; Engine.Send(go, "OnMouseDown", null); }
			else if (Input.GetMouseButton(0) && mouseDownOn[i] != null && !mouseDownOn[i].destroyed) Engine.Send(mouseDownOn[i], "OnMouseDrag", null);
			if (Input.MouseReleasedThisFrame(0) && mouseDownOn[i] != null)
			{
				if (!mouseDownOn[i].destroyed) Engine.Send(mouseDownOn[i], "OnMouseUp", null);
				mouseDownOn[i] = null;
			}
		}
	}
}
