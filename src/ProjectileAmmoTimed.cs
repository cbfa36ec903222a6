/*
 * Fuse ammo. Once thrown, the projectile waits Countdown seconds, then is removed and replaced by
 * an impact effect, with one of three explosion sounds.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "Ammo", menuName = "Ammo/Projectile: Timed", order = 11)]
public class ProjectileAmmoTimed : ProjectileAmmo
{
    public GameObject ImpactEffect;
    public float Countdown = 3f;
    public float ExplosionForce = 20;
    public float ExplosionRadius = 100;
    public int DestructionPixelRadius = 5;

    public override void OnStart(WeaponHolder owner, GameObject projectile)
    {
        // The coroutine runs on the holder, because the asset cannot run coroutines. If the holder
        // is destroyed or deactivated before the countdown ends, the explosion never happens.
        owner.StartCoroutine(Logic(projectile));
    }

    private IEnumerator Logic(GameObject projectile)
    {
        yield return new WaitForSeconds(Countdown);
        Destroy(projectile);

        // Destroy takes effect at the end of the frame, so the projectile's transform can still be
        // read here for the blast position.
        GameObject Impact = Instantiate(ImpactEffect, projectile.gameObject.transform.position, projectile.gameObject.transform.rotation);
        // The blast effect lingers six seconds, longer than other impacts.
        Destroy(Impact, 6);

        int rint = Random.Range(1, 4);
        switch (rint)
        {
            case 1:
                AudioManager.Play(AudioManager.Sounds.EXPLOSION_1);
                break;
            case 2:
                AudioManager.Play(AudioManager.Sounds.EXPLOSION_2);
                break;
            case 3:
                AudioManager.Play(AudioManager.Sounds.EXPLOSION_3);
                break;
        }
    }
}
