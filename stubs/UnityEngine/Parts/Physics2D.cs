// Part of the stand-in of the Unity engine: 2D physics components and queries (simulated by Physics2DWorld).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class PhysicsMaterial2D : Object
	{
		public PhysicsMaterial2D() { }
		public PhysicsMaterial2D(string name) { this.name = name; }
		public float bounciness { get; set; }
		public float friction { get; set; } = 0.4f;
	}

	/// <summary>
	/// Unlike Unity, where a dynamic body falls under Physics2D.gravity scaled by its gravityScale,
	/// this stub's body has no gravity setting and nothing pulls it.
	/// </summary>
	public class Rigidbody2D : Component
	{
		internal Vector2 vel, force, simPos, startPos;
		internal Vector2? moveTarget;

		public Vector2 velocity { get { return vel; } set { vel = value; } }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		/// <summary>
		/// Reading and writing go straight to the Transform here, so a new position shows on the
		/// object at once; in Unity, setting Rigidbody2D.position moves the body and the Transform
		/// follows after the next physics step.
		/// </summary>
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

		public void MovePosition(Vector2 position) { moveTarget = position; }
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (mode == ForceMode2D.Impulse)
				vel += force / Mathf.Max(mass, 0.0001f);
			else
				this.force += force;
		}
		// no rotation is simulated, so the force acts as at the centre
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) { AddForce(force, mode); }

		internal override void OnEngineEnable() { base.OnEngineEnable(); Physics2DWorld.Add(Physics2DWorld.bodies, this); }
		internal override void OnEngineDisable() { base.OnEngineDisable(); Physics2DWorld.bodies.Remove(this); }
		internal override void OnEngineDestroy() { base.OnEngineDestroy(); Physics2DWorld.bodies.Remove(this); }
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				var s = Physics2DWorld.Shape.Of(this, null);
				Vector2 e = s.Extents();
				return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), new Vector3(2 * e.x, 2 * e.y, 0));
			}
		}

		public bool OverlapPoint(Vector2 point)
		{
			return Physics2DWorld.Overlap(Physics2DWorld.Shape.Circle(point, 0), Physics2DWorld.Shape.Of(this, null), out _);
		}

		internal override void OnEngineEnable() { base.OnEngineEnable(); Physics2DWorld.Add(Physics2DWorld.colliders, this); }
		internal override void OnEngineDisable() { base.OnEngineDisable(); Physics2DWorld.colliders.Remove(this); }
		internal override void OnEngineDestroy() { base.OnEngineDestroy(); Physics2DWorld.colliders.Remove(this); }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
	}

	/// <summary>
	/// What one side of a touching pair is told: collider/rigidbody/gameObject are the other's; relativeVelocity is this side's velocity minus the other's before the bounce; the contact
	/// normal points from the other collider to this one.
	/// </summary>
	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Vector2 relativeVelocity { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }

		internal override void OnEngineEnable() { base.OnEngineEnable(); Physics2DWorld.Add(Physics2DWorld.joints, this); }
		internal override void OnEngineDisable() { base.OnEngineDisable(); Physics2DWorld.joints.Remove(this); }
		internal override void OnEngineDestroy() { base.OnEngineDestroy(); Physics2DWorld.joints.Remove(this); }
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
		public Vector2 connectedAnchor { get; set; }
	}

	public class DistanceJoint2D : AnchoredJoint2D
	{
		public float distance { get; set; } = 1f;
		public bool maxDistanceOnly { get; set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		internal static readonly int[] layerCollisionMasks = NewMasks();
		internal static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();

		static int[] NewMasks() { var m = new int[32]; for (int i = 0; i < 32; i++) m[i] = -1; return m; }

		public static bool raycastsHitTriggers { get; set; } = true;

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) {
				layerCollisionMasks[layer1] &= ~(1 << layer2);
				layerCollisionMasks[layer2] &= ~(1 << layer1);
			} else {
				layerCollisionMasks[layer1] |= 1 << layer2;
				layerCollisionMasks[layer2] |= 1 << layer1;
			}
		}

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
		{
			if (ignore) {
				ignoredPairs.Add((collider1, collider2));
			} else {
				ignoredPairs.Remove((collider1, collider2));
				ignoredPairs.Remove((collider2, collider1));
			}
		}

		internal static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
		{
			return ignoredPairs.Contains((collider1, collider2)) || ignoredPairs.Contains((collider2, collider1));
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) { return First(Physics2DWorld.Query(Physics2DWorld.Shape.Circle(point, radius), layerMask)); }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) { return Physics2DWorld.Query(Physics2DWorld.Shape.Circle(point, radius), layerMask).ToArray(); }
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) { return Fill(Physics2DWorld.Query(Physics2DWorld.Shape.Circle(point, radius), layerMask), results); }
		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) { return First(Physics2DWorld.Query(Physics2DWorld.Shape.Area(pointA, pointB), layerMask)); }
		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers) { return Fill(Physics2DWorld.Query(Physics2DWorld.Shape.Area(pointA, pointB), layerMask), results); }

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Physics2DWorld.Cast(origin, radius, direction, distance, layerMask).ToArray(); }

		static T First<T>(List<T> list) { return list.Count > 0 ? list[0] : default(T); }
		static int Fill(List<Collider2D> list, Collider2D[] results) { int n = System.Math.Min(list.Count, results.Length); list.CopyTo(0, results, 0, n); return n; }
	}
}
