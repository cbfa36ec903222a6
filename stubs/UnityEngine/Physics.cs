// Stand-in for the Unity engine, not the real one: 2D colliders as shapes in the world, queries
// over them, and a physics step that only moves bodies by their velocity (no gravity, forces or
// contact response) and reports trigger and collision contacts as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine {
	public sealed class PhysicsMaterial2D : Object {
		public PhysicsMaterial2D(string name) { this.name = name; }
	}

	public sealed class Rigidbody2D : Component {
		[SerializeField] private Vector2 m_Velocity;
		[SerializeField] private float m_AngularVelocity;
		[SerializeField] private float m_Mass = 1f;
		[SerializeField] private float m_Inertia;
		[SerializeField] private bool m_IsKinematic;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		/// <summary>Degrees per second.</summary>
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public float mass { get { return m_Mass; } set { m_Mass = value; } }
		public float inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
	}

	/// <summary>
	/// Only collider is filled in by this stub, whereas Unity's Collision2D also carries the
	/// contact points, the relative velocity and the other rigidbody.
	/// </summary>
	public sealed class Collision2D {
		public Collider2D collider;
	}

	public struct RaycastHit2D {
		public Vector2 point;
		public Vector2 normal;
		public float distance;
		public Collider2D collider;
		public Transform transform { get { return collider.transform; } }
	}

	public abstract class Collider2D : Behaviour {
		[SerializeField] private bool m_IsTrigger;
		[SerializeField] private PhysicsMaterial2D m_Material;
		[SerializeField] private Vector2 m_Offset;

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public PhysicsMaterial2D sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public Bounds bounds { get { return WorldShape().Bounds(); } }

		/// <summary>
		/// A disabled collider is out of the physics world and overlaps nothing.
		/// </summary>
		public bool OverlapPoint(Vector2 point) { return enabled && gameObject.activeInHierarchy && WorldShape().Contains(point); }

		internal abstract Shape2D WorldShape();

		internal Rigidbody2D Body() { return GetComponentInParent<Rigidbody2D>(); }

		internal Vector2[] ToWorld(IEnumerable<Vector2> points) {
			return points.Select(p => (Vector2)transform.TransformPoint(offset + p)).ToArray();
		}
	}

	public sealed class CircleCollider2D : Collider2D {
		[SerializeField] private float m_Radius = 0.5f;
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		/// <summary>
		/// The radius is used as set here, ignoring the transform's scale, while Unity multiplies
		/// it by the larger of the absolute x and y scale.
		/// </summary>
		internal override Shape2D WorldShape() {
			return new Shape2D { Center = transform.TransformPoint(offset), Radius = radius };
		}
	}

	public sealed class BoxCollider2D : Collider2D {
		[SerializeField] private Vector2 m_Size = new Vector2(1, 1);
		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		internal override Shape2D WorldShape() {
			var h = size / 2;
			var corners = new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
			return new Shape2D { Loops = { ToWorld(corners) } };
		}
	}

	public sealed class PolygonCollider2D : Collider2D {
		[SerializeField] private Vector2[][] m_Paths = new Vector2[0][];

		public int pathCount {
			get { return m_Paths.Length; }
			set { Array.Resize(ref m_Paths, value); }
		}

		public Vector2[] GetPath(int index) { return (Vector2[])m_Paths[index].Clone(); }
		public void SetPath(int index, Vector2[] points) { m_Paths[index] = (Vector2[])points.Clone(); }

		internal override Shape2D WorldShape() {
			var shape = new Shape2D();
			shape.Loops.AddRange(m_Paths.Where(p => p != null && p.Length > 2).Select(p => ToWorld(p)));
			return shape;
		}
	}

	public sealed class EdgeCollider2D : Collider2D {
		[SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
		public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = (Vector2[])value.Clone(); } }

		internal override Shape2D WorldShape() {
			return new Shape2D { Chains = { ToWorld(m_Points) } };
		}
	}

	/// <summary>
	/// A circle, or closed loops (inside by the even-odd rule) and open chains of segments.
	/// </summary>
	internal sealed class Shape2D {
		public Vector2 Center;
		public float Radius = -1;
		public readonly List<Vector2[]> Loops = new List<Vector2[]>();
		public readonly List<Vector2[]> Chains = new List<Vector2[]>();

		private bool IsCircle { get { return Radius >= 0; } }

		public IEnumerable<Vector2[]> Segments() {
			foreach (var loop in Loops) {
				for (var i = 0; i < loop.Length; i++) {
					yield return new[] { loop[i], loop[(i + 1) % loop.Length] };
				}
			}
			foreach (var chain in Chains) {
				for (var i = 0; i + 1 < chain.Length; i++) {
					yield return new[] { chain[i], chain[i + 1] };
				}
			}
		}

		private IEnumerable<Vector2> Points() { return Loops.Concat(Chains).SelectMany(p => p); }

		public Bounds Bounds() {
			if (IsCircle) {
				return new Bounds(Center, new Vector3(Radius * 2, Radius * 2, 0));
			}
			var points = Points().ToArray();
			if (points.Length == 0) {
				return new Bounds();
			}
			var min = new Vector2(points.Min(p => p.x), points.Min(p => p.y));
			var max = new Vector2(points.Max(p => p.x), points.Max(p => p.y));
			return new Bounds((min + max) / 2, max - min);
		}

		public bool Contains(Vector2 p) {
			if (IsCircle) {
				return (p - Center).sqrMagnitude <= Radius * Radius;
			}
			var inside = false;
			foreach (var loop in Loops) {
				for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++) {
					if ((loop[i].y > p.y) != (loop[j].y > p.y) &&
						p.x < (loop[j].x - loop[i].x) * (p.y - loop[i].y) / (loop[j].y - loop[i].y) + loop[i].x) {
						inside = !inside;
					}
				}
			}
			return inside;
		}

		/// <summary>
		/// Distance from the segment a-b to the shape; 0 when they touch or overlap.
		/// </summary>
		public float Distance(Vector2 a, Vector2 b) {
			if (IsCircle) {
				return Math.Max(0, PointToSegment(Center, a, b) - Radius);
			}
			if (Contains(a) || Contains(b)) {
				return 0;
			}
			var best = float.MaxValue;
			foreach (var s in Segments()) {
				if (Intersect(a, b, s[0], s[1])) {
					return 0;
				}
				best = Math.Min(best, Math.Min(Math.Min(PointToSegment(a, s[0], s[1]), PointToSegment(b, s[0], s[1])),
					Math.Min(PointToSegment(s[0], a, b), PointToSegment(s[1], a, b))));
			}
			return best;
		}

		public bool Overlaps(Shape2D other) {
			if (IsCircle && other.IsCircle) {
				return (Center - other.Center).magnitude <= Radius + other.Radius;
			}
			if (IsCircle || other.IsCircle) {
				var circle = IsCircle ? this : other;
				var shape = IsCircle ? other : this;
				return shape.Contains(circle.Center) || shape.Segments().Any(s => PointToSegment(circle.Center, s[0], s[1]) <= circle.Radius);
			}
			return Segments().Any(s => other.Segments().Any(o => Intersect(s[0], s[1], o[0], o[1])))
				|| Points().Any(other.Contains) || other.Points().Any(Contains);
		}

		/// <summary>
		/// Distance along the unit direction to where the ray first meets the shape; a ray that
		/// starts inside meets it at once, with the normal against the ray.
		/// </summary>
		public bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal) {
			distance = float.MaxValue;
			normal = -direction;
			if (Contains(origin)) {
				distance = 0;
				return true;
			}
			if (IsCircle) {
				var f = origin - Center;
				var b = Vector2.Dot(f, direction);
				var disc = b * b - (f.sqrMagnitude - Radius * Radius);
				if (disc >= 0) {
					distance = -b - (float)Math.Sqrt(disc);
					normal = (origin + direction * distance - Center).normalized;
				}
			} else {
				foreach (var s in Segments()) {
					var edge = s[1] - s[0];
					var denominator = Cross(direction, edge);
					if (Math.Abs(denominator) < 1e-9f) {
						continue;
					}
					var t = Cross(s[0] - origin, edge) / denominator;
					var u = Cross(s[0] - origin, direction) / denominator;
					if (t >= 0 && t < distance && u >= 0 && u <= 1) {
						distance = t;
						normal = new Vector2(-edge.y, edge.x).normalized;
						if (Vector2.Dot(normal, direction) > 0) {
							normal = -normal;
						}
					}
				}
			}
			return distance >= 0 && distance <= maxDistance && distance < float.MaxValue;
		}

		private static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

		private static float PointToSegment(Vector2 p, Vector2 a, Vector2 b) {
			var ab = b - a;
			var t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0;
			return (a + ab * t - p).magnitude;
		}

		private static bool Intersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d) {
			float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
			if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) {
				return true;
			}
			return PointToSegment(c, a, b) < 1e-6f || PointToSegment(d, a, b) < 1e-6f
				|| PointToSegment(a, c, d) < 1e-6f || PointToSegment(b, c, d) < 1e-6f;
		}
	}

	public static class Physics2D {
		private static Dictionary<KeyValuePair<Collider2D, Collider2D>, bool> contacts = new Dictionary<KeyValuePair<Collider2D, Collider2D>, bool>();

		private static IEnumerable<Collider2D> Colliders(int layerMask) {
			return Host.SceneObjects().Where(go => (layerMask & (1 << go.layer)) != 0)
				.SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled);
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5) {
			direction = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (var collider in Colliders(layerMask)) {
				float d;
				Vector2 normal;
				if (collider.WorldShape().Raycast(origin, direction, distance, out d, out normal)) {
					hits.Add(new RaycastHit2D { point = origin + direction * d, normal = normal, distance = d, collider = collider });
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -5) {
			var circle = new Shape2D { Center = point, Radius = radius };
			return Colliders(layerMask).Where(c => c.WorldShape().Overlaps(circle)).ToArray();
		}

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = -5) {
			var area = new Shape2D { Loops = { new[] {
				pointA, new Vector2(pointB.x, pointA.y), pointB, new Vector2(pointA.x, pointB.y) } } };
			return Colliders(layerMask).Where(c => c.WorldShape().Overlaps(area)).ToArray();
		}

		/// <summary>
		/// Colliders the circle touches on its way from origin along direction for distance.
		/// </summary>
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask = -5) {
			// Every collider within radius of the swept segment counts as a hit here, but point is
			// the collider's bounds centre, distance is the straight distance from origin to that
			// centre, and normal is left zero; Unity instead reports the contact point, how far
			// the circle travels before touching, and the surface normal.
			var end = origin + direction.normalized * distance;
			return Colliders(layerMask).Where(c => c.WorldShape().Distance(origin, end) <= radius)
				.Select(c => new RaycastHit2D { collider = c, point = c.bounds.center, distance = Vector2.Distance(origin, c.bounds.center) })
				.OrderBy(h => h.distance).ToArray();
		}

		/// <summary>
		/// Nothing in the project calls IgnoreCollision, so no pair is ever ignored.
		/// </summary>
		public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) { return false; }

		internal static void Reset() { contacts.Clear(); }

		/// <summary>
		/// Moves non-kinematic bodies, then sends OnTriggerEnter2D/Stay2D/Exit2D, or
		/// OnCollisionEnter2D, to both objects of each overlapping pair where a body is involved.
		/// </summary>
		internal static void Step(float deltaTime) {
			foreach (var body in Host.SceneObjects().SelectMany(go => go.GetComponents<Rigidbody2D>()).Where(b => !b.isKinematic)) {
				body.transform.position = body.transform.position + (Vector3)(body.velocity * deltaTime);
				if (body.angularVelocity != 0) {
					body.transform.rotation = Quaternion.Euler(0, 0, body.angularVelocity * deltaTime) * body.transform.rotation;
				}
			}
			var colliders = Colliders(-1).ToArray();
			var shapes = colliders.Select(c => c.WorldShape()).ToArray();
			var current = new Dictionary<KeyValuePair<Collider2D, Collider2D>, bool>();
			for (var i = 0; i < colliders.Length; i++) {
				for (var j = i + 1; j < colliders.Length; j++) {
					Collider2D a = colliders[i], b = colliders[j];
					Rigidbody2D bodyA = a.Body(), bodyB = b.Body();
					var trigger = a.isTrigger || b.isTrigger;
					if (a.gameObject == b.gameObject || (bodyA == null && bodyB == null) || (bodyA != null && bodyA == bodyB)
						|| (!trigger && (bodyA == null || bodyA.isKinematic) && (bodyB == null || bodyB.isKinematic))
						|| !shapes[i].Overlaps(shapes[j])) {
						continue;
					}
					current[new KeyValuePair<Collider2D, Collider2D>(a, b)] = trigger;
				}
			}
			var previous = contacts;
			contacts = current;
			foreach (var contact in current) {
				var known = previous.ContainsKey(contact.Key);
				// Collision pairs only ever get OnCollisionEnter2D in this stub: there is no
				// OnCollisionStay2D while they keep touching and no OnCollisionExit2D when they
				// part, both of which Unity sends.
				if (contact.Value) {
					SendBoth(contact.Key, known ? "OnTriggerStay2D" : "OnTriggerEnter2D", false);
				} else if (!known) {
					SendBoth(contact.Key, "OnCollisionEnter2D", true);
				}
			}
			foreach (var contact in previous) {
				if (contact.Value && !current.ContainsKey(contact.Key)) {
					SendBoth(contact.Key, "OnTriggerExit2D", false);
				}
			}
		}

		private static void SendBoth(KeyValuePair<Collider2D, Collider2D> pair, string message, bool collision) {
			Send(pair.Key, pair.Value, message, collision);
			Send(pair.Value, pair.Key, message, collision);
		}

		private static void Send(Collider2D self, Collider2D other, string message, bool collision) {
			if (!self || !other) {
				return;
			}
			object argument = collision ? new Collision2D { collider = other } : (object)other;
			var targets = new List<GameObject> { self.gameObject };
			var body = self.Body();
			if (body && body.gameObject != self.gameObject) {
				targets.Add(body.gameObject);
			}
			foreach (var target in targets) {
				foreach (var mono in target.GetComponents<MonoBehaviour>()) {
					if (mono) {
						Host.Call(mono, message, argument);
					}
				}
			}
		}
	}
}
