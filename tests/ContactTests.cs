/*
 * Checks how pixel colliders report and resolve contacts with ordinary 2D colliders and with each
 * other, using Recorder components to log the custom contact and pool messages each object
 * receives. Scene builds most fixtures: a pixel square "A" at the origin, 0.4 units wide and so
 * spanning -0.2 to 0.2, facing either a ball of radius 0.1 or a second square "C" at a given x.
 * Tests step the world with Host.Frame and then compare message logs, contact points, positions
 * and velocities. The last three tests call GenerateCollision, the collision registry and the
 * CollisionSolver directly, with no frames.
 */
using System.Collections.Generic;
using System.Linq;
using Evvivio;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Records the custom contact and pool messages its object receives.
/// </summary>
public class Recorder : MonoBehaviour {
	public readonly List<string> Messages = new List<string>();
	public readonly List<CustomCollision2D> Collisions = new List<CustomCollision2D>();

	/// <summary>
	/// Messages and Collisions grow together only for the collision messages; trigger and pool
	/// messages go to Messages alone, so Collisions[i] matches Messages[i] only while no such
	/// message came first.
	/// </summary>
	private void Record(string message, CustomCollision2D collision) { Messages.Add(message); Collisions.Add(collision); }
	private void OnCustomCollisionEnter2D(CustomCollision2D collision) { Record("Enter", collision); }
	private void OnCustomCollisionStay2D(CustomCollision2D collision) { Record("Stay", collision); }
	private void OnCustomCollisionExit2D(CustomCollision2D collision) { Record("Exit", collision); }
	private void OnCustomTriggerEnter2D(Collider2D collider) { Messages.Add("TriggerEnter " + collider.gameObject.name); }
	private void OnCustomTriggerStay2D(Collider2D collider) { Messages.Add("TriggerStay " + collider.gameObject.name); }
	private void OnCustomTriggerExit2D(Collider2D collider) { Messages.Add("TriggerExit " + collider.gameObject.name); }
	private void PoolReset() { Messages.Add("PoolReset"); }
	private void PoolRelease() { Messages.Add("PoolRelease"); }
}

public class ContactTests {
	private static GameObject Find(string name) { return GameObject.Find(name); }
	private static List<string> Messages(string name) { return Find(name).GetComponent<Recorder>().Messages; }

	/// <summary>
	/// A Bounds-mode pixel square "A" (40x40 pixels, 0.4 units) at the origin, and either a ball of
	/// radius 0.1 at ballX or a second pixel square "C" there.
	/// </summary>
	private static void Scene(float x, Vector2 velocity, bool pixelOther = false, System.Action<EvvivioCollider> setup = null) {
		World.Load(() => {
			var a = World.Pixels("A", Vector3.zero, World.Solid(40, 40), ColliderType.Bounds);
			a.AddComponent<Recorder>();
			if (setup != null) {
				setup(a.GetComponent<EvvivioCollider>());
			}
			var other = pixelOther ? World.Pixels("C", new Vector3(x, 0, 0), World.Solid(40, 40), ColliderType.Bounds)
				: World.Add("Ball", new Vector3(x, 0, 0), typeof(CircleCollider2D));
			other.AddComponent<Recorder>();
			// Only the second object gets a Rigidbody2D, so A stays without one unless a test adds
			// it.
			other.AddComponent<Rigidbody2D>().velocity = velocity;
			if (!pixelOther) {
				other.GetComponent<CircleCollider2D>().radius = 0.1f;
			}
		});
	}

	[Fact]
	public void PixelObjectGetsAProxyTriggerChildThatStaysOnItAndFollowsItsLayer() {
		Scene(3, Vector2.zero);
		Host.Frame();
		var a = Find("A");
		var proxy = a.transform.FindChild("Evvivio.ProxyCollider");
		Assert.True(proxy.GetComponent<Rigidbody2D>().isKinematic);
		Assert.True(proxy.GetComponent<CircleCollider2D>().isTrigger);
		// The expected radius is half the diagonal of the 40x40 texture at 100 pixels per unit:
		// sqrt(3200) ≈ 56.57 pixels, halved and divided by 100, gives about 0.283.
		Assert.Equal(Mathf.Sqrt(3200) / 200, proxy.GetComponent<CircleCollider2D>().radius, 5);
		Assert.Same(a.GetComponent<EvvivioCollider>(), proxy.GetComponent<ProxyColliderTransmitter>().Target);

		// The proxy is knocked off to a local x of 0.5 while the parent moves and changes layer;
		// one frame later the proxy sits back on the parent's position and shares its layer 3.
		a.transform.position = new Vector3(1, 1, 0);
		proxy.localPosition = new Vector3(0.5f, 0, 0);
		a.layer = 3;
		Host.Frame();
		Assert.Equal(new Vector3(1, 1, 0), proxy.position);
		Assert.Equal(3, proxy.gameObject.layer);
	}

	[Fact]
	public void ABallTouchingThePixelsGetsEnterStayAndExitWithContactPointsAndIsPushedOut() {
		// The ball's left edge, at 0.28 - 0.1 = 0.18, is already 0.02 inside A's right edge at
		// 0.2, and the ball is well within reach of A's proxy circle of radius 0.283.
		Scene(0.28f, new Vector2(-1, 0));
		var ball = Find("Ball");
		Host.Frame();
		Assert.Equal(new[] { "Enter" }, Messages("A"));
		Assert.Equal(new[] { "Enter" }, Messages("Ball"));
		var enter = Find("A").GetComponent<Recorder>().Collisions[0];
		Assert.Same(ball.GetComponent<CircleCollider2D>(), enter.Collider);
		Assert.NotEmpty(enter.Contacts);
		Assert.True(enter.Contacts.All(c => c.Normal.x < 0 && c.Point.x < 0.2f));
		Assert.True(Find("Ball").GetComponent<Recorder>().Collisions[0].Contacts.All(c => c.Point.x <= 0.2f));

		// A has no Rigidbody2D and stays put; the ball is pushed back out so that its left edge
		// ends between 0.185 and 0.2, and it loses its x velocity.
		Assert.Equal(Vector3.zero, Find("A").transform.position);
		Assert.InRange(ball.transform.position.x, 0.285f, 0.3f);
		Assert.Equal(0, ball.GetComponent<Rigidbody2D>().velocity.x, 3);
		Host.Frame();
		Assert.Equal("Stay", Messages("Ball").Last());

		// At 0.33 the ball's edge is at 0.23, clear of the pixels but still within the proxy's
		// reach of 0.283 + 0.1 = 0.383, so this Exit comes from the pixel test.
		ball.transform.position = new Vector3(0.33f, 0, 0);
		Host.Frame();
		Assert.Equal(new[] { "Enter", "Stay", "Exit" }, Messages("A"));
		Assert.Equal(new[] { "Enter", "Stay", "Exit" }, Messages("Ball"));

		// Back in contact, then out of the capture circle in one step.
		ball.transform.position = new Vector3(0.28f, 0, 0);
		Host.Frame();
		// (0.5, 0.5) is about 0.71 from A, beyond 0.383, so the proxies no longer touch; Exit is
		// expected straight after the Enter, with no Stay between them.
		ball.transform.position = new Vector3(0.5f, 0.5f, 0);
		Host.Frame();
		Assert.Equal(new[] { "Enter", "Stay", "Exit", "Enter", "Exit" }, Messages("Ball"));
	}

	[Fact]
	public void TwoPixelObjectsAreComputedOnceAndTheSecondReadsTheSidesSwapped() {
		// C spans 0.21 to 0.61, just 0.01 from A's right edge, and with A moving at +1 and C at -1
		// they meet within the first frame.
		Scene(0.41f, new Vector2(-1, 0), true);
		Find("A").AddComponent<Rigidbody2D>().velocity = new Vector2(1, 0);
		Host.Frame();
		var a = Find("A").GetComponent<Recorder>();
		var c = Find("C").GetComponent<Recorder>();
		Assert.Equal(new[] { "Enter" }, a.Messages);
		Assert.Equal(new[] { "Enter" }, c.Messages);
		Assert.Same(Find("C"), a.Collisions[0].Collider.gameObject);
		Assert.Same(Find("A"), c.Collisions[0].Collider.gameObject);
		// The summed normals point opposite ways on the two sides: negative x for A and positive x
		// for C.
		Assert.True(a.Collisions[0].Contacts.Sum(p => p.Normal.x) < 0);
		Assert.True(c.Collisions[0].Contacts.Sum(p => p.Normal.x) > 0);
		// Each approach has been slowed: A's +1 ends below 0.1 and C's -1 ends above -0.1.
		Assert.True(Find("A").GetComponent<Rigidbody2D>().velocity.x < 0.1f);
		Assert.True(Find("C").GetComponent<Rigidbody2D>().velocity.x > -0.1f);

		// Out of each other's capture circles in one step, then back.
		Find("C").transform.position = new Vector3(0.5f, 0.5f, 0);
		Host.Frame();
		Find("C").transform.position = new Vector3(0.35f, 0, 0);
		Host.Frame();
		Assert.Equal(new[] { "Enter", "Exit", "Enter" }, a.Messages);
		Assert.Equal(new[] { "Enter", "Exit", "Enter" }, c.Messages);
	}

	[Fact]
	public void ATriggerOnEitherSideSendsTriggerMessagesWithoutContactPointsOrPushing() {
		// Making A a trigger turns the contact into TriggerEnter messages that name the other
		// object, and the ball keeps its velocity of -1.
		Scene(0.28f, new Vector2(-1, 0), false, a => a.IsTrigger = true);
		Host.Frame();
		Assert.Equal(new[] { "TriggerEnter Ball" }, Messages("A"));
		Assert.Equal(new[] { "TriggerEnter A" }, Messages("Ball"));
		Assert.Equal(new Vector2(-1, 0), Find("Ball").GetComponent<Rigidbody2D>().velocity);

		// Called directly, GenerateCollision still detects the trigger pair but returns no contact
		// point arrays.
		var result = Find("A").GetComponent<EvvivioCollider>().GenerateCollision(Find("Ball").GetComponent<Collider2D>());
		Assert.True(result.DetectedCollision);
		Assert.Null(result.SelfContactPoints);
		Assert.Null(result.OtherContactPoints);
	}

	[Fact]
	public void TextureModeKeepsOneContactPoint() {
		Scene(0.28f, new Vector2(-1, 0), false, a => a.Mode = PixelColliderMode.Texture);
		Host.Frame();
		// Texture mode gives a single contact point on each side of the same ball contact.
		Assert.Single(Find("A").GetComponent<Recorder>().Collisions[0].Contacts);
		Assert.Single(Find("Ball").GetComponent<Recorder>().Collisions[0].Contacts);
	}

	[Fact]
	public void NormalAndDepthComeFromTheContactPointsOrElseFromTheVelocities() {
		// The ball at 0.26 has its left edge at 0.16, 0.04 inside A, and moves straight down, so a
		// normal along x can only come from the contact points; the expected depth lies between
		// 0.02 and 0.04.
		Scene(0.26f, new Vector2(0, -1));
		var collider = Find("A").GetComponent<EvvivioCollider>();
		var ball = Find("Ball").GetComponent<Collider2D>();
		var options = new GenerateCollisionOptions {
			GenerateSelfCollisionObject = true, GenerateOtherCollisionObject = true, OtherAccuracy = NormalAccuracy.Normal
		};
		var result = collider.GenerateCollision(ball, options);
		Assert.Equal(1, result.Normal.x, 2);
		Assert.InRange(result.PenetrationDepth, 0.02f, 0.04f);

		// With OtherAccuracy set to Zero the normal is expected as (0, 1), the reverse of the
		// ball's (0, -1) velocity.
		options.OtherAccuracy = NormalAccuracy.Zero;
		result = collider.GenerateCollision(ball, options);
		Assert.Equal(new Vector2(0, 1), result.Normal);
	}

	[Fact]
	public void ContactPointsOnABoxLieOnItsFacesWhereItsOffsetPutsThem() {
		World.Load(() => {
			World.Pixels("A", Vector3.zero, World.Solid(40, 40), ColliderType.Bounds);
			// The box is centred at 0.3 - 0.05 = 0.25 and is 0.2 wide, so its left face is at 0.15
			// and overlaps A up to A's edge at 0.2; without the offset that face would be at 0.2.
			var box = World.Add("Box", new Vector3(0.3f, 0, 0), typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
			box.size = new Vector2(0.2f, 0.2f);
			box.offset = new Vector2(-0.05f, 0);
		});
		var result = Find("A").GetComponent<EvvivioCollider>().GenerateCollision(Find("Box").GetComponent<Collider2D>(),
			new GenerateCollisionOptions { GenerateOtherCollisionObject = true });
		// The lowest contact x is that left face, and the highest lies inside the overlap, between
		// 0.15 and 0.2.
		Assert.Equal(0.15f, result.OtherContactPoints.Min(p => p.Point.x), 3);
		Assert.InRange(result.OtherContactPoints.Max(p => p.Point.x), 0.15f, 0.2f);
	}

	[Fact]
	public void CollisionsAreLookedUpByIssuerThenOther() {
		var result = new GenerateCollisionResult();
		// The registry is shared across tests, so it is purged first; keys are ordered, so looking
		// up (2, 1) does not find (1, 2).
		Collisions.Purge();
		Collisions.Register(1, 2, result);
		GenerateCollisionResult found;
		Assert.False(Collisions.TryGet(2, 1, out found));
		Assert.True(Collisions.TryGet(1, 2, out found));
		Assert.Same(result, found);
		Collisions.Purge();
		Assert.False(Collisions.TryGet(1, 2, out found));
	}

	[Fact]
	public void SolverSeparatesAlongTheNormalAndLeavesKinematicBodiesWhereTheyAre() {
		World.Load(() => {
			World.Add("Self", Vector3.zero, typeof(Rigidbody2D)).GetComponent<Rigidbody2D>().velocity = new Vector2(1, 0);
			World.Add("Other", Vector3.zero, typeof(Rigidbody2D)).GetComponent<Rigidbody2D>().isKinematic = true;
		});
		var self = Find("Self").GetComponent<Rigidbody2D>();
		var other = Find("Other").GetComponent<Rigidbody2D>();
		var collision = new GenerateCollisionResult { Normal = new Vector2(1, 0), PenetrationDepth = 0.1f };
		var info = new CollisionSolver.CollisionInfo { Rigidbody = self, OtherRigidbody = other, Collision = collision };
		// The same info registered twice still moves Self only 0.1, as the expected -0.1 shows, so
		// one Solve applies the duplicate once; the kinematic Other stays put and Self's velocity
		// is zeroed.
		CollisionSolver.Instance.RegisterCollision(info);
		CollisionSolver.Instance.RegisterCollision(info);
		CollisionSolver.Instance.Solve();
		Assert.Equal(new Vector3(-0.1f, 0, 0), self.transform.position);
		Assert.Equal(Vector2.zero, self.velocity);
		Assert.Equal(Vector3.zero, other.transform.position);

		// With both bodies dynamic and of the stub's default mass 1, the depth of 0.1 is split:
		// Self goes from -0.1 to -0.15 and Other from 0 to 0.05, and velocities of 2 and 0 end at
		// a common 1.
		other.isKinematic = false;
		self.velocity = new Vector2(2, 0);
		CollisionSolver.Instance.RegisterCollision(info);
		CollisionSolver.Instance.Solve();
		Assert.Equal(new Vector3(-0.15f, 0, 0), self.transform.position);
		Assert.Equal(new Vector3(0.05f, 0, 0), other.transform.position);
		Assert.Equal(new Vector2(1, 0), self.velocity);
		Assert.Equal(new Vector2(1, 0), other.velocity);
		// A Solve with nothing newly registered leaves Other at 0.05, so registrations do not
		// carry over to the next Solve.
		CollisionSolver.Instance.Solve();
		Assert.Equal(new Vector3(0.05f, 0, 0), other.transform.position);
	}
}
