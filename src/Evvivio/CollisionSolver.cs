using System.Collections.Generic;
using UnityEngine;

namespace Evvivio {
	/// <summary>
	/// Resolves the solid contacts registered during a physics step: each pair is pushed apart
	/// along the contact normal by the penetration depth and stops closing in along it. Only
	/// non-kinematic bodies move, shared by their inverse masses.
	/// </summary>
	public class CollisionSolver {
		public class CollisionInfo {
			public Collider2D Collider;
			public Rigidbody2D Rigidbody;
			public Collider2D OtherCollider;
			public Rigidbody2D OtherRigidbody;
			public GenerateCollisionResult Collision;
		}

		public static readonly CollisionSolver Instance = new CollisionSolver();

		private readonly List<CollisionInfo> collisions = new List<CollisionInfo>();

		public void RegisterCollision(CollisionInfo collisionInfo) {
			collisions.Add(collisionInfo);
		}

		public void Solve() {
			var solved = new HashSet<GenerateCollisionResult>();
			foreach (var info in collisions) {
				// Two pixel colliders register the same result, once from each side; it is solved
				// once, from the side that computed it. The normal points from self to other.
				var self = Movable(info.Rigidbody);
				var other = Movable(info.OtherRigidbody);
				if (!solved.Add(info.Collision) || (self == null && other == null)) {
					continue;
				}
				var selfShare = self ? 1f / self.mass : 0f;
				var otherShare = other ? 1f / other.mass : 0f;
				var normal = info.Collision.Normal;
				var push = normal * info.Collision.PenetrationDepth / (selfShare + otherShare);
				var closing = Vector2.Dot((self ? self.velocity : Vector2.zero) - (other ? other.velocity : Vector2.zero), normal);
				var stop = normal * Mathf.Max(0f, closing) / (selfShare + otherShare);
				if (self) {
					self.transform.position -= (Vector3)(push * selfShare);
					self.velocity -= stop * selfShare;
				}
				if (other) {
					other.transform.position += (Vector3)(push * otherShare);
					other.velocity += stop * otherShare;
				}
			}
			collisions.Clear();
		}

		private static Rigidbody2D Movable(Rigidbody2D body) {
			return body && !body.isKinematic ? body : null;
		}
	}
}
