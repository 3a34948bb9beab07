// Part of the stand-in of the Unity engine: the 2D physics world, stepped by the engine core once per fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Plain 2D physics: circles and (oriented) boxes, linear motion only, no gravity (the arena is seen from
	/// above). Each step integrates the dynamic bodies (forces, drag as Box2D damps: v *= 1/(1+dt*drag)), pushes overlapping pairs apart
	/// with an impulse using the larger bounciness of the two, holds distance joints, then tells both sides of
	/// each touching pair (OnCollision*2D / OnTrigger*2D, to the collider's object and its body's object).
	/// Colliders without a body are static walls; kinematic bodies move by their velocity and are not pushed.
	/// </summary>
	internal static class Physics2DWorld
	{
		internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static readonly List<Collider2D> colliders = new List<Collider2D>();
		internal static readonly List<Joint2D> joints = new List<Joint2D>();
		static Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

		internal static void Add<T>(List<T> list, T item) { if (!list.Contains(item)) list.Add(item); }

		/// <summary>Back to the project's settings (for EngineHost.Reset).</summary>
		internal static void Reset()
		{
			touching.Clear();
			Physics2D.ignoredPairs.Clear();
			for (int i = 0; i < 32; i++)
				Physics2D.layerCollisionMasks[i] = -1;
			Physics2D.raycastsHitTriggers = true;
		}

		internal sealed class Shape
		{
			public Collider2D collider;
			public Rigidbody2D body;
			public bool circle;
			public Vector2 rel;        // centre relative to the body's start position (or the centre, without a body)
			public float radius;
			public Vector2 half, u;    // box: half size, x axis (y axis is u turned left)

			public Vector2 center { get { return body != null ? body.simPos + rel : rel; } }
			public Vector2 v { get { return new Vector2(-u.y, u.x); } }

			public Vector2 Extents()
			{
				if (circle) return new Vector2(radius, radius);
				Vector2 w = v;
				return new Vector2(Math.Abs(u.x) * half.x + Math.Abs(w.x) * half.y, Math.Abs(u.y) * half.x + Math.Abs(w.y) * half.y);
			}

			public static Shape Circle(Vector2 c, float r) { return new Shape { circle = true, rel = c, radius = r }; }

			public static Shape Area(Vector2 a, Vector2 b)
			{
				return new Shape { rel = (a + b) / 2, half = new Vector2(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y)) / 2, u = Vector2.right };
			}

			public static Shape Of(Collider2D c, Rigidbody2D body)
			{
				Transform t = c.transform;
				float sx = 1, sy = 1;
				for (Transform p = t; p != null; p = p.parent) {
					sx *= p.localScale.x;
					sy *= p.localScale.y;
				}
				sx = Math.Abs(sx); sy = Math.Abs(sy);
				// The centre is the transform's position only; Unity also adds the collider's
				// offset, which is never read here.
				Vector2 center = t.position;
				var s = new Shape { collider = c, body = body, rel = body != null ? center - body.simPos : center };
				var circle = c as CircleCollider2D;
				if (circle != null) {
					s.circle = true;
					s.radius = circle.radius * Math.Max(sx, sy);
				} else {
					Vector2 size = ((BoxCollider2D)c).size;
					s.half = new Vector2(size.x * sx, size.y * sy) / 2;
					Vector2 axis = t.rotation * Vector3.right;
					s.u = axis.sqrMagnitude > 1e-8f ? axis.normalized : Vector2.right;
				}
				return s;
			}
		}

		internal struct Contact
		{
			public Vector2 normal;  // from the first shape to the second
			public float depth;
			public Vector2 point;
		}

		internal static bool Overlap(Shape a, Shape b, out Contact c)
		{
			if (a.circle && b.circle) {
				Vector2 d = b.center - a.center;
				float dist = d.magnitude, r = a.radius + b.radius;
				c = new Contact { normal = dist > 1e-6f ? d / dist : Vector2.right, depth = r - dist };
				c.point = a.center + c.normal * a.radius;
				return dist < r || (dist == 0 && r == 0);
			}
			if (!a.circle && b.circle)
				return BoxCircle(a, b, out c);
			if (a.circle) {
				bool hit = BoxCircle(b, a, out c);
				c.normal = -c.normal;
				return hit;
			}
			// two boxes: by their axis-aligned extents
			Vector2 ea = a.Extents(), eb = b.Extents(), dc = b.center - a.center;
			// With the extents, a rotated box reaches further than its real shape, so two turned
			// boxes touch sooner than in Unity, which tests the oriented shapes.
			float ox = ea.x + eb.x - Math.Abs(dc.x), oy = ea.y + eb.y - Math.Abs(dc.y);
			c = ox < oy
				? new Contact { normal = new Vector2(dc.x < 0 ? -1 : 1, 0), depth = ox }
				: new Contact { normal = new Vector2(0, dc.y < 0 ? -1 : 1), depth = oy };
			c.point = a.center + dc / 2;
			return ox > 0 && oy > 0;
		}

		// normal from the box to the circle
		static bool BoxCircle(Shape box, Shape circle, out Contact c)
		{
			Vector2 d = circle.center - box.center, u = box.u, v = box.v;
			Vector2 p = new Vector2(Vector2.Dot(d, u), Vector2.Dot(d, v));
			Vector2 q = new Vector2(Mathf.Clamp(p.x, -box.half.x, box.half.x), Mathf.Clamp(p.y, -box.half.y, box.half.y));
			Vector2 n;
			float depth;
			if (p == q) {
				// centre inside the box: out through the nearest side
				float dx = box.half.x - Math.Abs(p.x), dy = box.half.y - Math.Abs(p.y);
				if (dx < dy) { n = new Vector2(p.x < 0 ? -1 : 1, 0); q.x = box.half.x * n.x; depth = circle.radius + dx; }
				else { n = new Vector2(0, p.y < 0 ? -1 : 1); q.y = box.half.y * n.y; depth = circle.radius + dy; }
			} else {
				Vector2 off = p - q;
				float dist = off.magnitude;
				n = off / dist;
				depth = circle.radius - dist;
			}
			c = new Contact {
				normal = u * n.x + v * n.y,
				depth = depth,
				point = box.center + u * q.x + v * q.y
			};
			return depth > 0 || (p == q);
		}

		static bool Dynamic(Rigidbody2D b) { return b != null && !b.isKinematic; }
		static float InvMass(Rigidbody2D b) { return Dynamic(b) ? 1f / Math.Max(b.mass, 0.0001f) : 0f; }
		static int LayerOf(Collider2D c) { return c.gameObject.layer; }

		static bool Filtered(Shape a, Shape b)
		{
			if (a.body == b.body)
				return true;
			if ((Physics2D.layerCollisionMasks[LayerOf(a.collider)] & (1 << LayerOf(b.collider))) == 0)
				return true;
			return Physics2D.GetIgnoreCollision(a.collider, b.collider);
		}

		internal static void Step(float dt)
		{
			if (dt <= 0)
				return;
			var bodyList = bodies.ToArray();
			foreach (Rigidbody2D b in bodyList)
				b.simPos = b.startPos = b.position;
			var shapes = new List<Shape>();
			foreach (Collider2D c in colliders.ToArray()) {
				Rigidbody2D rb = c.attachedRigidbody;
				shapes.Add(Shape.Of(c, rb != null && bodies.Contains(rb) ? rb : null));
			}

			Integrate(bodyList, dt);

			// joined bodies do not collide with each other (Unity's default)
			var joined = new HashSet<(Rigidbody2D, Rigidbody2D)>();
			foreach (Joint2D j in joints)
				joined.Add((j.GetComponent<Rigidbody2D>(), j.connectedBody));

			var now = new Dictionary<(Collider2D, Collider2D), bool>();
			var events = new List<(Shape, Shape, Contact, Vector2, bool)>();
			for (int i = 0; i < shapes.Count; i++)
				for (int k = i + 1; k < shapes.Count; k++) {
					Shape a = shapes[i], b = shapes[k];
					if (Filtered(a, b) || joined.Contains((a.body, b.body)) || joined.Contains((b.body, a.body)))
						continue;
					bool trigger = a.collider.isTrigger || b.collider.isTrigger;
					if (trigger ? a.body == null && b.body == null : !Dynamic(a.body) && !Dynamic(b.body))
						continue;
					Contact c;
					if (!Overlap(a, b, out c))
						continue;
					var key = (a.collider, b.collider);
					now[key] = trigger;
					Vector2 relative = Velocity(a.body) - Velocity(b.body);
					if (!trigger)
						Resolve(a.body, b.body, c, Math.Max(Bounciness(a.collider), Bounciness(b.collider)));
					events.Add((a, b, c, relative, touching.ContainsKey(key)));
				}

			foreach (Joint2D j in joints)
				HoldJoint(j);

			foreach (Rigidbody2D b in bodyList)
				if (b.simPos != b.startPos)
					b.position = b.simPos;

			var before = touching;
			touching = now;
			foreach (var (a, b, c, relative, stay) in events)
				Tell(a.collider, b.collider, now[(a.collider, b.collider)], stay ? "Stay2D" : "Enter2D", c, relative);
			foreach (var kv in before)
				if (!now.ContainsKey(kv.Key) && colliders.Contains(kv.Key.Item1) && colliders.Contains(kv.Key.Item2)) {
					Rigidbody2D ra = kv.Key.Item1.attachedRigidbody, rb = kv.Key.Item2.attachedRigidbody;
					Tell(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit2D", null, Velocity(ra) - Velocity(rb));
				}
		}

		static Vector2 Velocity(Rigidbody2D b) { return b != null ? b.velocity : Vector2.zero; }
		static float Bounciness(Collider2D c) { return c.sharedMaterial != null ? c.sharedMaterial.bounciness : 0f; }

		static void Integrate(Rigidbody2D[] bodyList, float dt)
		{
			foreach (Rigidbody2D b in bodyList) {
				if (b.moveTarget.HasValue) {
					b.simPos = b.moveTarget.Value;
					b.moveTarget = null;
					if (b.isKinematic)
						continue;
				}
				if (b.isKinematic) {
					b.simPos += b.velocity * dt;
					continue;
				}
				// No torque or angular velocity is kept, so a body never turns on an impact,
				// unlike a Unity dynamic body whose rotation is not frozen.
				Vector2 v = b.vel + b.force * (dt / Math.Max(b.mass, 0.0001f));
				b.force = Vector2.zero;
				b.vel = v *= 1f / (1f + dt * b.drag);
				b.simPos += v * dt;
			}
		}

		// normal from a to b
		static void Resolve(Rigidbody2D a, Rigidbody2D b, Contact c, float restitution)
		{
			float ia = InvMass(a), ib = InvMass(b), sum = ia + ib;
			if (sum <= 0)
				return;
			if (ia > 0) a.simPos -= c.normal * (c.depth * ia / sum);
			if (ib > 0) b.simPos += c.normal * (c.depth * ib / sum);
			// Only a normal impulse is applied; the materials' friction is never used, while Unity
			// also slows bodies along the contact.
			float vn = Vector2.Dot(Velocity(b) - Velocity(a), c.normal);
			if (vn >= 0)
				return;
			float j = -(1 + restitution) * vn / sum;
			if (ia > 0) a.velocity -= c.normal * (j * ia);
			if (ib > 0) b.velocity += c.normal * (j * ib);
		}

		static void HoldJoint(Joint2D joint)
		{
			var dj = joint as DistanceJoint2D;
			Rigidbody2D a = joint.GetComponent<Rigidbody2D>(), b = joint.connectedBody;
			if (dj == null || a == null)
				return;
			Vector2 pa = a.simPos + dj.anchor, pb = b != null ? b.simPos + dj.connectedAnchor : dj.connectedAnchor;
			Vector2 d = pb - pa;
			float len = d.magnitude, ia = InvMass(a), ib = InvMass(b), sum = ia + ib;
			if ((dj.maxDistanceOnly && len <= dj.distance) || len < 1e-6f || sum <= 0)
				return;
			Vector2 n = d / len;
			float err = len - dj.distance;
			if (ia > 0) a.simPos += n * (err * ia / sum);
			if (ib > 0) b.simPos -= n * (err * ib / sum);
			float vn = Vector2.Dot(Velocity(b) - Velocity(a), n);
			if (dj.maxDistanceOnly && vn < 0)
				return;
			if (ia > 0) a.velocity += n * (vn * ia / sum);
			if (ib > 0) b.velocity -= n * (vn * ib / sum);
		}

		// Both sides of the pair hear of it; c is null for an exit. normal in c is from a to b.
		static void Tell(Collider2D a, Collider2D b, bool trigger, string phase, Contact? c, Vector2 relative)
		{
			if (trigger) {
				Send(a, "OnTrigger" + phase, b);
				Send(b, "OnTrigger" + phase, a);
				return;
			}
			var ca = new Collision2D { collider = b, relativeVelocity = relative, contacts = new ContactPoint2D[0] };
			var cb = new Collision2D { collider = a, relativeVelocity = -relative, contacts = new ContactPoint2D[0] };
			if (c.HasValue) {
				ca.contacts = new[] { new ContactPoint2D { point = c.Value.point, normal = -c.Value.normal } };
				cb.contacts = new[] { new ContactPoint2D { point = c.Value.point, normal = c.Value.normal } };
			}
			Send(a, "OnCollision" + phase, ca);
			Send(b, "OnCollision" + phase, cb);
		}

		// to the collider's object, and to its body's object when that is another one
		static void Send(Collider2D c, string message, object arg)
		{
			if (c == null)
				return;
			GameObject go = c.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody2D body = c.attachedRigidbody;
			if (body != null && body.gameObject != go)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static bool Queried(Collider2D c, int layerMask)
		{
			return (layerMask & (1 << LayerOf(c))) != 0 && (Physics2D.raycastsHitTriggers || !c.isTrigger);
		}

		internal static List<Collider2D> Query(Shape area, int layerMask)
		{
			var found = new List<Collider2D>();
			foreach (Collider2D c in colliders)
				if (Queried(c, layerMask) && Overlap(area, Shape.Of(c, null), out _))
					found.Add(c);
			return found;
		}

		// A circle swept along direction; hits sorted by distance, one starting inside a
		// collider hits it at distance 0.
		internal static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			var hits = new List<RaycastHit2D>();
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in colliders) {
				if (!Queried(c, layerMask))
					continue;
				Shape s = Shape.Of(c, null);
				float t;
				Vector2 n;
				if (!CastAt(s, origin, radius, dir, out t, out n) || t > distance)
					continue;
				hits.Add(new RaycastHit2D { collider = c, distance = t, normal = n });
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		static bool CastAt(Shape s, Vector2 o, float radius, Vector2 d, out float t, out Vector2 n)
		{
			t = 0;
			n = -d;
			if (Overlap(Shape.Circle(o, radius), s, out _))
				return true;
			if (s.circle) {
				float r = s.radius + radius;
				Vector2 m = o - s.center;
				float bq = Vector2.Dot(m, d), cq = m.sqrMagnitude - r * r, disc = bq * bq - cq;
				if (disc < 0 || bq > 0)
					return false;
				t = -bq - (float)Math.Sqrt(disc);
				n = (m + d * t).normalized;
				return t >= 0;
			}
			// box grown by the radius, in its own frame
			Vector2 u = s.u, v = s.v, rel = o - s.center;
			float[] po = { Vector2.Dot(rel, u), Vector2.Dot(rel, v) }, pd = { Vector2.Dot(d, u), Vector2.Dot(d, v) }, h = { s.half.x + radius, s.half.y + radius };
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = 0;
			for (int i = 0; i < 2; i++) {
				if (Math.Abs(pd[i]) < 1e-9f) {
					if (Math.Abs(po[i]) > h[i]) return false;
					continue;
				}
				float t1 = (-h[i] - po[i]) / pd[i], t2 = (h[i] - po[i]) / pd[i];
				if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); axis = i; }
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (tmin > tmax || tmin < 0)
				return false;
			t = tmin;
			float sign = pd[axis] > 0 ? -1 : 1;
			n = axis == 0 ? u * sign : v * sign;
			return true;
		}
	}
}
