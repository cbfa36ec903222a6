/*
 * Base MonoBehaviour for colliders whose contacts are computed by a subclass's GenerateCollision
 * rather than by Unity. CreateCollider sets up a trigger circle of boundsRadius on a child
 * "Evvivio.ProxyCollider" whose ProxyColliderTransmitter targets this component. Trigger events
 * passed to the OnTransmitterTrigger methods are filtered by CanCollide, then HandleCollision maps
 * the other collider, asks for contacts, and uses per-collider counts to send Enter, Stay or Exit
 * messages. Solid contacts are handed to CollisionSolver, whose Solve runs after each physics
 * step. Results between two custom colliders are shared through Collisions, which is purged each
 * FixedUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Evvivio.Core;

namespace Evvivio {
	public abstract class CustomCollider : MonoBehaviour {
		/// <summary>
		/// Accuracy used for this side's normals, and for the other side when it is not a custom
		/// collider; triggers always use Zero.
		/// </summary>
		public NormalAccuracy NormalAccuracy = NormalAccuracy.Normal;

		public bool IsTrigger;
		public PhysicsMaterial2D Material;
		/// <summary>
		/// Only set when the proxy child is created by CreateCollider.
		/// </summary>
		[SerializeField] private Collider2D outerCaptureCollider;
		public Collider2D OuterCaptureCollider {
			get {
				return this.outerCaptureCollider;
			}
			private set {
				this.outerCaptureCollider = value;
			}
		}
		/// <summary>
		/// Starts at -1 so that the first FixedUpdate always copies the object's layer to the
		/// proxy.
		/// </summary>
		[SerializeField][HideInInspector] private int lastLayer = -1;
		[SerializeField] protected CircleCollider2D proxyCollider;
		[SerializeField] private GameObject proxyGO;
		[SerializeField] protected float boundsRadius = 0.5f;
		/// <summary>
		/// When another custom collider has this set, HandleCollision treats it like a plain
		/// collider and skips the shared Collisions cache.
		/// </summary>
		[SerializeField] protected bool useNativeUnityCollider;

		/// <summary>
		/// Number of consecutive detections per mapped collider; a missing key means zero, i.e. not
		/// touching.
		/// </summary>
		private Dictionary<Collider2D, int> collisionCount = new Dictionary<Collider2D, int>();

		/// <summary>
		/// CreateCollider must run before UpdateInertia, which reads the proxy circle's radius.
		/// </summary>
		protected virtual void Start() {
			CreateCollider();
			StartCoroutine(this.LateFixedUpdate());
			UpdateInertia();
		}

		/// <summary>
		/// Uses the inertia of a solid disc, ½·m·r²: mass 2 and radius 0.5 give 0.25.
		/// </summary>
		protected virtual void UpdateInertia() {
			var rb = GetComponent<Rigidbody2D>();
			if (rb && proxyCollider) {
				float r = proxyCollider.radius;
				rb.inertia = 0.5f * rb.mass * Mathf.Pow(r, 2f);
			}
		}

		/// <summary>
		/// WaitForFixedUpdate resumes after each physics step, so Solve sees the collisions
		/// registered during that step.
		/// </summary>
		private IEnumerator LateFixedUpdate() {
			while(true) {
				yield return new WaitForFixedUpdate();
				CollisionSolver.Instance.Solve();
			}
		}

		/// <summary>
		/// Reuses an existing circle on this object, or adds one, then finds or builds the proxy
		/// child; reruns only refresh radii.
		/// </summary>
		protected virtual void CreateCollider() {
			if (this.proxyCollider == null) {
				this.proxyCollider = GetComponent<CircleCollider2D>();
			}

			if (this.proxyCollider == null) {
				this.proxyCollider = this.gameObject.AddComponent<CircleCollider2D>();
				this.proxyCollider.isTrigger = true;
				this.proxyCollider.sharedMaterial = this.Material;
				// A circle added here stays a disabled trigger, used only for its radius and as
				// the collider that plain colliders are handed in their messages.
				this.proxyCollider.enabled = false;
				this.proxyCollider.radius = this.boundsRadius;
			}

			// A child with this exact name is taken over and given this object's layer.
			if (this.proxyGO == null) {
				var candidate = this.transform.FindChild("Evvivio.ProxyCollider");
				this.proxyGO = candidate ? candidate.gameObject : null;
				if (this.proxyGO != null) {
					this.proxyGO.layer = this.gameObject.layer;
				}
			}
			
			// The new child carries a kinematic Rigidbody2D, a trigger circle and the transmitter,
			// and is placed at this object's origin.
			if (this.proxyGO == null) {
				this.proxyGO = new GameObject("Evvivio.ProxyCollider", new Type[] {
						typeof(Rigidbody2D),
						typeof(CircleCollider2D),
						typeof(ProxyColliderTransmitter)
					});
				this.proxyGO.transform.parent = this.transform;
				this.proxyGO.transform.localPosition = Vector3.zero;
				this.proxyGO.layer = this.gameObject.layer;
				var proxyCollider = (CircleCollider2D)(this.proxyGO.GetComponent<Collider2D>());
				proxyCollider.isTrigger = true;
				proxyCollider.sharedMaterial = this.Material;
				proxyCollider.radius = this.boundsRadius;
				proxyCollider.name = "Evvivio.ProxyCollider";
				this.OuterCaptureCollider = proxyCollider;
				var rb = this.proxyGO.GetComponent<Rigidbody2D>();
				// Kinematic, so physics forces and gravity do not move the proxy, while its body
				// still lets trigger events fire.
				rb.isKinematic = true;
				this.proxyGO.GetComponent<ProxyColliderTransmitter>().Target = this;

			} else {
				// For an existing proxy only the radius is updated from boundsRadius.
				var proxyCollider = (CircleCollider2D)(this.proxyGO.GetComponent<Collider2D>());
				proxyCollider.radius = this.boundsRadius;
			}
		}

		protected virtual void OnDestroy() {
			DestroyProxyData();
		}

		/// <summary>
		/// The child object is always destroyed immediately; the circle on this object follows the
		/// editor/runtime rule used elsewhere.
		/// </summary>
		protected void DestroyProxyData() {
			if (this.proxyGO != null) {
				DestroyImmediate(this.proxyGO);
			}

			if (this.proxyCollider != null) {
				if (Application.isEditor) {
					DestroyImmediate(this.proxyCollider);
				} else {
					Destroy(this.proxyCollider);
				}
			}

		}

		/// <summary>
		/// Rejects pairs that Physics2D has been told to ignore, and pairs where neither object has
		/// a Rigidbody2D.
		/// </summary>
		private bool CanCollide(Collider2D collider) {
			if (UnityEngine.Physics2D.GetIgnoreCollision(collider, GetComponent<Collider2D>())) {
				return false;
			}

			if (collider.GetComponent<Rigidbody2D>() == null
				&& GetComponent<Rigidbody2D>() == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Enter and Stay both go to HandleCollision, which picks Enter or Stay from its own count,
		/// not from the event type.
		/// </summary>
		internal void OnTransmitterTriggerEnter2D(Collider2D collider) {
			if (!this.CanCollide(collider)) {
				return;
			}

			HandleCollision(collider);
		}

		internal void OnTransmitterTriggerStay2D(Collider2D collider) {
			if (!this.CanCollide(collider)) {
				return;
			}

			HandleCollision(collider);
		}

		internal void OnTransmitterTriggerExit2D(Collider2D collider) {
			// Counts are kept under the mapped collider, as in HandleCollision.
			var targetCustomCollider = collider.gameObject.GetComponentInParent<CustomCollider>();
			var convertedCollider = (targetCustomCollider) ? targetCustomCollider.GetComponent<Collider2D>() : collider;
			// Exit is only sent if an Enter was sent before, i.e. the count is nonzero.
			if (this.GetCollisionCount(convertedCollider) != 0) {
				var isTriggerCollision = this.IsTrigger || (targetCustomCollider && targetCustomCollider.IsTrigger
					|| (!targetCustomCollider && convertedCollider.isTrigger));

				this.DispatchOnCollisionExit(this.gameObject, isTriggerCollision, this.GenerateCollision2D(convertedCollider, null));
				if (!targetCustomCollider) {
					this.DispatchOnCollisionExit(collider.gameObject, isTriggerCollision, this.GenerateCollision2D(proxyCollider, null));
				}
				this.collisionCount.Remove(convertedCollider);
			}
		}

		private int AddCollisionCount(Collider2D collider) {
			var count = this.GetCollisionCount(collider);
			count++;
			this.collisionCount[collider] = count;
			return count;
		}

		private int GetCollisionCount(Collider2D collider) {
			int count;
			this.collisionCount.TryGetValue(collider, out count);
			return count;
		}

		/// <summary>
		/// Maps the other collider, decides trigger or solid, gets contacts and sends messages
		/// according to the count.
		/// </summary>
		private void HandleCollision(Collider2D otherCollider) {
			var targetCustomCollider = otherCollider.gameObject.GetComponentInParent<CustomCollider>();

			// A collider anywhere under another CustomCollider is replaced by that component's own
			// Collider2D, so all parts count as one.
			otherCollider = (targetCustomCollider) ? targetCustomCollider.GetComponent<Collider2D>() : otherCollider;

			// The pair is a trigger if this side, the other custom collider, or a plain other
			// collider is a trigger.
			var isTriggerCollision = this.IsTrigger || (targetCustomCollider && targetCustomCollider.IsTrigger
				|| (!targetCustomCollider && otherCollider.isTrigger));

			var collision = new GenerateCollisionResult();

			// The lookup uses this object's ID first. A miss computes the result and registers it
			// with the IDs swapped, so the other collider's own lookup matches it.
			if (targetCustomCollider && !targetCustomCollider.useNativeUnityCollider) {
				if (!Collisions.TryGet(this.gameObject.GetInstanceID(), otherCollider.gameObject.GetInstanceID(), out collision)) {
					collision = this.GenerateCollision(targetCustomCollider,
														new GenerateCollisionOptions {
															GenerateOtherCollisionObject = !isTriggerCollision,
															GenerateSelfCollisionObject = !isTriggerCollision,
															SelfAccuracy = (isTriggerCollision) ? NormalAccuracy.Zero : this.NormalAccuracy,
															OtherAccuracy = (isTriggerCollision) ? NormalAccuracy.Zero : targetCustomCollider.NormalAccuracy
														});
					Collisions.Register(otherCollider.gameObject.GetInstanceID(), this.gameObject.GetInstanceID(), collision);
				} else {
					// A cached hit was computed from the other side, so self and other contact
					// points are swapped to this side's view.
					var cachedPoints = collision.OtherContactPoints;
					collision.OtherContactPoints = collision.SelfContactPoints;
					collision.SelfContactPoints = cachedPoints;
				}
			} else {
				// Plain colliders, and custom ones using native Unity colliders, are passed
				// straight to GenerateCollision with this side's accuracy for both.
				collision = this.GenerateCollision(otherCollider,
													new GenerateCollisionOptions {
														GenerateOtherCollisionObject = !isTriggerCollision,
														GenerateSelfCollisionObject = !isTriggerCollision,
														SelfAccuracy = (isTriggerCollision) ? NormalAccuracy.Zero : this.NormalAccuracy,
														OtherAccuracy = (isTriggerCollision) ? NormalAccuracy.Zero : this.NormalAccuracy
													});
			}

			// No contact ends a touch: the count is cleared and Exit sent, so the next detection
			// sends Enter again.
			if (!collision.DetectedCollision) {
				var collisionsCount = this.GetCollisionCount(otherCollider);
				if (collisionsCount != 0) {
					this.collisionCount.Remove(otherCollider);
					this.DispatchOnCollisionExit(this.gameObject, isTriggerCollision, this.GenerateCollision2D(otherCollider, null));

					if (!targetCustomCollider) {
						this.DispatchOnCollisionExit(otherCollider.gameObject, isTriggerCollision, this.GenerateCollision2D(proxyCollider, null));
					}
				}

				return;
			}

			// Detections in three steps give counts 1, 2, 3 and send Enter, Stay, Stay. Plain
			// colliders also get the message, with the proxy circle as their collider.
			if (this.AddCollisionCount(otherCollider) == 1) {
				this.DispatchOnCollisionEnter(this.gameObject, isTriggerCollision, this.GenerateCollision2D(otherCollider, collision.OtherContactPoints));

				if (!targetCustomCollider) {
					this.DispatchOnCollisionEnter(otherCollider.gameObject, isTriggerCollision, this.GenerateCollision2D(proxyCollider, collision.SelfContactPoints));
				}
			} else {
				this.DispatchOnCollisionStay(this.gameObject, isTriggerCollision, this.GenerateCollision2D(otherCollider, collision.OtherContactPoints));

				if (!targetCustomCollider) {
					this.DispatchOnCollisionStay(otherCollider.gameObject, isTriggerCollision, this.GenerateCollision2D(proxyCollider, collision.SelfContactPoints));
				}
			}
			// Only solid contacts with points on both sides go to the solver; triggers and empty
			// results do not.
			if (collision.DetectedCollision
				&& !isTriggerCollision
				&& collision.SelfContactPoints.Length > 0
				&& collision.OtherContactPoints.Length > 0) {
				this.HandleCollisionAftermath(otherCollider, targetCustomCollider, collision);
			}
		}

		private void HandleCollisionAftermath(Collider2D otherCollider, CustomCollider otherCustomCollider, GenerateCollisionResult collision) {
			var solver = CollisionSolver.Instance;
			var collisionInfo = new CollisionSolver.CollisionInfo {
				Collider = this.GetComponent<Collider2D>(),
				Rigidbody = this.GetComponent<Rigidbody2D>(),
				OtherCollider = otherCollider,
				OtherRigidbody = otherCollider.GetComponent<Rigidbody2D>(),
				Collision = collision
			};
			solver.RegisterCollision(collisionInfo);
		}

		/// <summary>
		/// Trigger messages carry only the collider, collision messages the full CustomCollision2D;
		/// neither fails without a receiver.
		/// </summary>
		private void DispatchOnCollisionEnter(GameObject target, bool isTrigger, CustomCollision2D collision) {
			if (isTrigger) {
				target.SendMessage("OnCustomTriggerEnter2D", collision.Collider, SendMessageOptions.DontRequireReceiver);
			} else {
				target.SendMessage("OnCustomCollisionEnter2D", collision, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void DispatchOnCollisionStay(GameObject target, bool isTrigger, CustomCollision2D collision) {
			if (isTrigger) {
				target.SendMessage("OnCustomTriggerStay2D", collision.Collider, SendMessageOptions.DontRequireReceiver);
			} else {
				target.SendMessage("OnCustomCollisionStay2D", collision, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void DispatchOnCollisionExit(GameObject target, bool isTrigger, CustomCollision2D collision) {
			if (isTrigger) {
				target.SendMessage("OnCustomTriggerExit2D", collision.Collider, SendMessageOptions.DontRequireReceiver);
			} else {
				target.SendMessage("OnCustomCollisionExit2D", collision, SendMessageOptions.DontRequireReceiver);
			}
		}


		/// <summary>
		/// The layer check lets the proxy follow layer changes made at runtime.
		/// </summary>
		protected virtual void FixedUpdate() {
			Collisions.Purge();

			if (lastLayer != this.gameObject.layer) {
				ChangeChildLayers();
			}
		}

		private void ChangeChildLayers() {
			this.lastLayer = this.gameObject.layer;
			if (proxyGO) {
				this.proxyGO.layer = this.lastLayer;
				// Iterating a Transform visits only direct children, so deeper descendants keep
				// their layers.
				foreach (Transform child in this.proxyGO.transform) {
					child.gameObject.layer = this.lastLayer;
				}
			}
		}

		/// <summary>
		/// A null contact list becomes an empty array, so receivers never see null Contacts.
		/// </summary>
		private CustomCollision2D GenerateCollision2D(Collider2D other, CustomContactPoint2D[] contactPoints) {
			if (contactPoints == null) {
				contactPoints = new CustomContactPoint2D[] { };
			}
			return new CustomCollision2D {
				Contacts = contactPoints,
				Collider = other
			};
		}

		/// <summary>
		/// Subclasses compute contacts against the given component; the default options are used
		/// when none are passed.
		/// </summary>
		public abstract GenerateCollisionResult GenerateCollision(Component otherCollider, GenerateCollisionOptions options = new GenerateCollisionOptions());

		protected virtual void OnDrawGizmosSelected() {
			if (!this.proxyCollider) return;

			Gizmos.color = Color.green;
			// Points every 0.1 radians give about 63 vertices; the modulo joins the last one back
			// to the first.
			Vector3[] vertexes = this.GetCircle(this.boundsRadius, 0.1f).ToArray();
			for (int i = 0; i < vertexes.Length; i++)
				Gizmos.DrawLine(transform.position + vertexes[i], transform.position + vertexes[(i + 1) % vertexes.Length]);
		}

		private IEnumerable<Vector3> GetCircle(float r, float theta_scale = 0.1f) {
			for (float theta = 0; theta < 2f * Mathf.PI; theta += theta_scale) {
				var x = r * Mathf.Cos(theta);
				var y = r * Mathf.Sin(theta);

				var pos = new Vector3(x, y, 0);
				yield return pos;
			}
		}

		/// <summary>
		/// Subclasses answer ray queries against their own shape.
		/// </summary>
		public abstract bool Raycast(Ray ray, out RaycastHit hit, float distance);
	}
}
