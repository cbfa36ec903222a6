/*
 * Hitscan ammo fired without a spawned projectile. OnStart draws a trail from the holder's
 * ShootTransform and casts a ray along its forward axis, up to Range, against the CollidesWith
 * layers. A struck player takes damage and gets a character impact effect and hit sound. Any other
 * struck collider gets a plain impact effect and sound. On a miss, the trail runs its full length
 * and a laser sound plays.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Ammo", menuName = "Ammo/Projectile: Laser", order = 10)]
public class ProjectileAmmoLaser : ProjectileAmmo
{
    public GameObject ImpactCharacterEffect;
    public GameObject ImpactEffect;
    public float Range = 15f;
    public LayerMask CollidesWith;
    public LineRenderer Trail;
    public float ExplosionForce = 20;
    public float ExplosionRadius = 100;
    public int DestructionPixelRadius = 5;
    public override void OnStart(WeaponHolder owner, GameObject projectile)
    {
        // The trail spawns at the muzzle, and its first point is pinned there.
        LineRenderer trail = Instantiate(Trail, owner.ShootTransform.position, owner.ShootTransform.rotation);
        trail.SetPosition(0, trail.transform.position);
        // Each shot's trail is removed after a second, the time a TrailFader takes by default.
        Destroy(trail.gameObject, 1f);

        Evvivio.RaycastHit hit;
        // The ray starts where the trail does, so the drawn line and the tested path match.
        if (Evvivio.Physics2D.Raycast(new Ray(trail.transform.position, owner.ShootTransform.forward), out hit, Range, CollidesWith))
        {
            // A player is recognised by its collider's shared material name, not by layer or tag.
            // The null test comes first because a collider may have no shared material.
            if (hit.Collider.sharedMaterial && hit.Collider.sharedMaterial.name == "Player")
            {
                // The holder's PlayerController is passed as the damage source, so PlayerHealth
                // can tell who dealt the 10 points.
                var attacker = owner.GetComponent<PlayerController>();
                hit.Collider.GetComponent<PlayerHealth>().TakeDamage(10, attacker);
                GameObject impact = Instantiate(ImpactCharacterEffect, hit.Point, Quaternion.identity);
                // Impact effects live half a second, as those of the other ammo do.
                Destroy(impact, 0.5f);

                // The integer overload excludes the upper bound, so rint is 1, 2 or 3, each
                // picking one of the three sounds. This applies to each switch below.
                int rint = Random.Range(1, 4);
                switch (rint)
                {
                    case 1:
                        AudioManager.Play(AudioManager.Sounds.HUMAN_HIT_1);
                        break;
                    case 2:
                        AudioManager.Play(AudioManager.Sounds.HUMAN_HIT_2);
                        break;
                    case 3:
                        AudioManager.Play(AudioManager.Sounds.HUMAN_HIT_3);
                        break;
                }

            }
            else
            {
                GameObject impact = Instantiate(ImpactEffect, hit.Point, Quaternion.identity);
                Destroy(impact, 0.5f);

                int rint = Random.Range(1, 4);
                switch (rint)
                {
                    case 1:
                        AudioManager.Play(AudioManager.Sounds.IMPACT_DAMAGE_1);
                        break;
                    case 2:
                        AudioManager.Play(AudioManager.Sounds.IMPACT_DAMAGE_2);
                        break;
                    case 3:
                        AudioManager.Play(AudioManager.Sounds.IMPACT_DAMAGE_3);
                        break;
                }
            }

            // On a hit, the trail ends exactly at the contact point.
            trail.SetPosition(1, hit.Point);
        }
        else
        {
            // On a miss, the trail ends Range units along forward. For example, a start of (2,0,0)
            // with forward (1,0,0) and Range 15 gives an end of (17,0,0).
            trail.SetPosition(1, trail.transform.position + Range * owner.ShootTransform.forward);

            int rint = Random.Range(1, 4);
            switch (rint)
            {
                case 1:
                    AudioManager.Play(AudioManager.Sounds.LASER_TYPE_1);
                    break;
                case 2:
                    AudioManager.Play(AudioManager.Sounds.LASER_TYPE_2);
                    break;
                case 3:
                    AudioManager.Play(AudioManager.Sounds.LASER_TYPE_3);
                    break;
            }
        }
    }
}
