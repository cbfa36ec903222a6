/*
 * Checks the weapons end to end: a laser shot, a timed grenade, a rocket that explodes on contact,
 * a dropped mine, and the impact effect that carves terrain. Each test first calls Scene, which
 * loads a player carrying a WeaponHolder and a muzzle, and an impact prefab. Laser and Thrown then
 * build weapon assets that use that prefab, so they must run after Scene. The test calls Fire with
 * the holder, then advances the scene with Host.Run or Host.Frame and checks the spawned clones,
 * sounds and log entries.
 */
using System;
using System.Linq;
using Evvivio;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WeaponTests {
	/// <summary>
	/// Set by Scene and read by the helpers, so it stays null until Scene has run.
	/// </summary>
	private WeaponHolder holder;
	private GameObject impactPrefab;

	/// <summary>
	/// A player at the origin whose muzzle, at (1, 0), points along +x; the impact effect prefab.
	/// </summary>
	private void Scene(Action more = null) {
		World.Load(() => {
			World.Audio();
			var player = World.Add("Player", Vector3.zero, typeof(WeaponHolder), typeof(PlayerController), typeof(PlayerHealth), typeof(BoxCollider2D));
			// Each target player in these tests is given a material with this same name.
			player.GetComponent<BoxCollider2D>().sharedMaterial = new PhysicsMaterial2D("Player");
			var muzzle = World.Add("Muzzle", new Vector3(1, 0, 0));
			muzzle.transform.rotation = Quaternion.Euler(0, 90, 0);
			muzzle.transform.parent = player.transform;
			holder = player.GetComponent<WeaponHolder>();
			holder.ShootTransform = holder.throwTransform = muzzle.transform;
			// Each impact clone, "Impact(Clone)", is a kinematic trigger circle of radius 0.2
			// carrying ImpactDestruction; the carving test later enlarges this radius.
			impactPrefab = Host.Prefab(World.Add("Impact", Vector3.zero, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(ImpactDestruction)));
			impactPrefab.GetComponent<CircleCollider2D>().isTrigger = true;
			impactPrefab.GetComponent<CircleCollider2D>().radius = 0.2f;
			impactPrefab.GetComponent<Rigidbody2D>().isKinematic = true;
			if (more != null) {
				more();
			}
		});
		Host.Frame();
	}

	private WeaponShoot Laser() {
		var ammo = ScriptableObject.CreateInstance<ProjectileAmmoLaser>();
		// -1 sets every bit of the mask, so the laser is tested against all layers.
		ammo.CollidesWith = -1;
		ammo.ImpactEffect = impactPrefab;
		ammo.ImpactCharacterEffect = Host.Prefab(new GameObject("CharacterImpact"));
		ammo.Trail = Host.Prefab(new GameObject("Trail", typeof(LineRenderer))).GetComponent<LineRenderer>();
		var weapon = ScriptableObject.CreateInstance<WeaponShoot>();
		weapon.Ammo = ammo;
		return weapon;
	}

	/// <summary>
	/// The launch force becomes the initial speed: a force of 2 gives a velocity of (2, 0) in the
	/// grenade test.
	/// </summary>
	private WeaponThrown Thrown(ProjectileAmmo ammo, GameObject projectile, float launchForce) {
		ammo.Projectile = Host.Prefab(projectile).GetComponent<Rigidbody2D>();
		var weapon = ScriptableObject.CreateInstance<WeaponThrown>();
		weapon.Ammo = ammo;
		weapon.LaunchForce = launchForce;
		return weapon;
	}

	[Fact]
	public void LaserHitOnAPlayerDamagesItForTheShooterAndEndsTheTrailThere() {
		// The target's default unit box spans x 2.5 to 3.5, so a ray from the muzzle at x 1 hits
		// its near face at x 2.5.
		Scene(() => {
			var target = World.Add("Target", new Vector3(3, 0, 0), typeof(BoxCollider2D), typeof(PlayerHealth));
			target.GetComponent<BoxCollider2D>().sharedMaterial = new PhysicsMaterial2D("Player");
		});
		Laser().Fire(holder);

		var health = GameObject.Find("Target").GetComponent<PlayerHealth>();
		// A single hit takes health from 100 to 90 and records the shooter's PlayerController as
		// the attacker.
		Assert.Equal(90, health.Health);
		Assert.Same(holder.GetComponent<PlayerController>(), health.LastAttacker);
		Assert.Equal(new Vector3(2.5f, 0, 0), GameObject.Find("CharacterImpact(Clone)").transform.position);
		Assert.True(World.Played("HUMAN_HIT_"));
		var trail = Object.FindObjectOfType<LineRenderer>();
		Assert.Equal(new Vector3(1, 0, 0), trail.GetPosition(0));
		Assert.Equal(new Vector3(2.5f, 0, 0), trail.GetPosition(1));
		// The character impact effect is gone within half a second.
		Host.Run(0.5f);
		Assert.Null(GameObject.Find("CharacterImpact(Clone)"));
	}

	[Fact]
	public void LaserMissEndsAtRangeAndAnOtherHitSpawnsTheImpactEffect() {
		// The wall's bottom face is at y 2.5, off the first shot's path along +x.
		Scene(() => World.Add("Wall", new Vector3(1, 3, 0), typeof(BoxCollider2D)));
		var laser = Laser();
		laser.Fire(holder);
		// A miss stops at x 16, which is 15 units past the muzzle at x 1.
		Assert.Equal(new Vector3(16, 0, 0), Object.FindObjectOfType<LineRenderer>().GetPosition(1));
		Assert.True(World.Played("LASER_TYPE_"));
		Assert.Null(GameObject.Find("Impact(Clone)"));

		// By 1.1 seconds the trail has been removed, so the second shot's trail is the only
		// LineRenderer.
		Host.Run(1.1f);
		Assert.Null(Object.FindObjectOfType<LineRenderer>());
		// Euler(-90, 0, 0) turns the muzzle to point along +y, toward the wall.
		holder.ShootTransform.rotation = Quaternion.Euler(-90, 0, 0);
		laser.Fire(holder);
		Assert.Equal(new Vector3(1, 2.5f, 0), Object.FindObjectOfType<LineRenderer>().GetPosition(1));
		Assert.Equal(new Vector3(1, 2.5f, 0), GameObject.Find("Impact(Clone)").transform.position);
		Assert.True(World.Played("IMPACT_DAMAGE_"));
		// A wall hit does not damage the shooter.
		Assert.Equal(100, holder.GetComponent<PlayerHealth>().Health);
		Host.Run(0.5f);
		Assert.Null(GameObject.Find("Impact(Clone)"));
	}

	[Fact]
	public void GrenadeFliesAndExplodesAfterItsCountdown() {
		Scene();
		var ammo = ScriptableObject.CreateInstance<ProjectileAmmoTimed>();
		ammo.ImpactEffect = impactPrefab;
		var weapon = Thrown(ammo, new GameObject("Grenade", typeof(Rigidbody2D)), 2);

		weapon.Fire(holder);
		var grenade = GameObject.Find("Grenade(Clone)");
		// Spawns at the muzzle at (1, 0); the fuse ends between 2.9 and 3.1 seconds, when x is
		// about 1 + 2 × 3 = 7.
		Assert.Equal(new Vector3(1, 0, 0), grenade.transform.position);
		Assert.Equal(new Vector2(2, 0), grenade.GetComponent<Rigidbody2D>().velocity);
		Assert.True(World.Played("WEAPON_THROWN_1"));
		Host.Run(2.9f);
		Assert.True(grenade);
		Host.Run(0.2f);
		Assert.False(grenade);
		var impact = GameObject.Find("Impact(Clone)");
		Assert.InRange(impact.transform.position.x, 6.9f, 7.1f);
		Assert.True(World.Played("EXPLOSION_"));
		// The explosion outlasts 5.8 seconds and is gone by 6.1 seconds.
		Host.Run(5.8f);
		Assert.True(impact);
		Host.Run(0.3f);
		Assert.False(impact);
	}

	[Fact]
	public void ThrowsWithinHalfASecondOfTheLastAreIgnored() {
		Scene();
		var weapon = Thrown(ScriptableObject.CreateInstance<ProjectileAmmoTimed>(), new GameObject("Grenade", typeof(Rigidbody2D)), 2);
		weapon.Fire(holder);
		// The immediate repeat and the throw at 0.4 seconds are ignored; at 0.5 seconds a second
		// throw is accepted.
		weapon.Fire(holder);
		Host.Run(0.4f);
		weapon.Fire(holder);
		Assert.Single(Host.Log, l => l == "Sound WEAPON_THROWN_1");
		Host.Run(0.1f);
		weapon.Fire(holder);
		Assert.Equal(2, Host.Log.Count(l => l == "Sound WEAPON_THROWN_1"));
	}

	private GameObject Rocket(ProjectileAmmoCollision ammo) {
		var rocket = new GameObject("Rocket", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(ProjectileCollisionBehaviour));
		rocket.GetComponent<CircleCollider2D>().radius = 0.1f;
		rocket.GetComponent<ProjectileCollisionBehaviour>().projectile = ammo;
		return rocket;
	}

	[Fact]
	public void ImpactProjectileIsReplacedByTheImpactEffectWhenItHitsEvenWithTheShooterGone() {
		Scene(() => World.Add("Wall", new Vector3(3, 0, 0), typeof(BoxCollider2D)));
		var ammo = ScriptableObject.CreateInstance<ProjectileAmmoCollision>();
		ammo.ImpactEffect = impactPrefab;
		// The wall's near face is at x 2.5, and the rocket's radius of 0.1 stops it just short of
		// that. Destroying the holder right after the throw checks that the hit does not depend on
		// the shooter.
		Thrown(ammo, Rocket(ammo), 20).Fire(holder);
		var rocket = GameObject.Find("Rocket(Clone)");
		Object.Destroy(holder.gameObject);

		Host.Run(0.1f);
		Assert.False(rocket);
		var impact = GameObject.Find("Impact(Clone)");
		Assert.InRange(impact.transform.position.x, 2.3f, 2.7f);
		// The impact stays for about half a second: still there at 0.5 seconds, gone at 0.6.
		Host.Run(0.4f);
		Assert.True(impact);
		Host.Run(0.1f);
		Assert.False(impact);
	}

	[Fact]
	public void MineIsDroppedAtTheOwnerAndExplodesAfterItsCountdown() {
		Scene();
		var weapon = ScriptableObject.CreateInstance<WeaponDropped>();
		weapon.Mine = Host.Prefab(new GameObject("Mine"));
		weapon.ImpactEffect = impactPrefab;
		// Moving the holder first shows that the mine is dropped at the owner's position, not at
		// the muzzle.
		holder.transform.position = new Vector3(4, 2, 0);

		weapon.Fire(holder);
		var mine = GameObject.Find("Mine(Clone)");
		Assert.Equal(new Vector3(4, 2, 0), mine.transform.position);
		Host.Run(4.9f);
		Assert.True(mine);
		Host.Run(0.2f);
		Assert.False(mine);
		var impact = GameObject.Find("Impact(Clone)");
		Assert.Equal(new Vector3(4, 2, 0), impact.transform.position);
		// The holder is removed before the impact expires, so the impact's own timer must end it.
		Object.Destroy(holder.gameObject);
		Host.Run(0.5f);
		Assert.False(impact);
	}

	[Fact]
	public void ImpactEffectCarvesWhatItTouchesAndItsChildrenAndHurtsPlayers() {
		Scene(() => {
			World.Pixels("Ground", Vector3.zero, World.Solid(100, 100));
			var player = World.Add("Other", new Vector3(0.9f, 0, 0), typeof(BoxCollider2D), typeof(PlayerHealth));
			player.GetComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
			player.GetComponent<BoxCollider2D>().sharedMaterial = new PhysicsMaterial2D("Player");
		});
		// Debris is added to the prefab after Scene, so every impact instance carries a carvable
		// child.
		World.Pixels("Debris", Vector3.zero, World.Solid(10, 10)).transform.parent = impactPrefab.transform;
		// The carve radius of 0.3 is smaller than the hurt trigger of 0.6, which reaches the other
		// player 0.4 away.
		impactPrefab.GetComponent<ImpactDestruction>().impactRadius = 0.3f;
		impactPrefab.GetComponent<CircleCollider2D>().radius = 0.6f;
		var ground = GameObject.Find("Ground");
		var polygon = ground.GetComponent<PolygonCollider2D>();

		var impact = Object.Instantiate(impactPrefab, new Vector3(0.5f, 0, 0), Quaternion.identity);
		Host.Frame();
		var texture = ground.GetComponent<EvvivioTexture>();
		var collider = ground.GetComponent<EvvivioCollider>();
		Assert.Equal(0, texture.GetPixel(90, 50).a);
		Assert.Equal(0, collider.GetPixel(90, 50));
		Assert.Equal(255, texture.GetPixel(30, 50).a);
		Assert.Equal(255, collider.GetPixel(30, 50));
		Assert.Equal(0, impact.GetComponentInChildren<EvvivioTexture>().GetPixel(5, 5).a);
		Assert.Equal(0, GameObject.Find("Other").GetComponent<PlayerHealth>().Health);
		Assert.True(World.Played("HUMAN_HIT_1"));
		// The pixels are carved within one frame, but the polygon collider still covers x 0.4
		// until the next frame.
		Assert.True(polygon.OverlapPoint(new Vector2(0.4f, 0)));

		Host.Frame();
		Assert.False(polygon.OverlapPoint(new Vector2(0.4f, 0)));
		Assert.True(polygon.OverlapPoint(new Vector2(-0.3f, 0)));
		Assert.True(impact.GetComponent<CircleCollider2D>().enabled);
		// The damage trigger stays enabled for two frames and is disabled on the third.
		Host.Frame();
		Assert.False(impact.GetComponent<CircleCollider2D>().enabled);
	}
}
